namespace DentalConfig.Utils
{
	/// <summary>
	/// The kind of DPI that GetDpiForMonitor (shcore.dll) reports, as its MONITOR_DPI_TYPE.
	/// </summary>
	public enum DpiScaleType
	{
		/// <summary>
		/// The default, the effective DPI (MDT_EFFECTIVE_DPI), with the user's scaling applied.
		/// </summary>
		Default = 0
	}
}
