namespace DentalConfig.Utils
{
	/// <summary>
	/// The kind of DPI that GetDpiForMonitor (shcore.dll) reports, as its MONITOR_DPI_TYPE.
	/// </summary>
	public enum DpiScaleType
	{
		/// <summary>
		/// The effective DPI, with the user's scaling applied.
		/// </summary>
		Effective = 0,

		/// <summary>
		/// The angular DPI.
		/// </summary>
		Angular = 1,

		/// <summary>
		/// The raw DPI of the screen.
		/// </summary>
		Raw = 2,

		/// <summary>
		/// The default, the effective DPI.
		/// </summary>
		Default = Effective
	}
}
