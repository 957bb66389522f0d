namespace DentalConfig.SolverenDentalApplicationRegisterer
{
	/// <summary>
	/// Buttons of the application registerer.
	/// </summary>
	public enum AppRegistererButtons
	{
		/// <summary>
		/// Apply button.
		/// </summary>
		Apply,

		/// <summary>
		/// Cancel button.
		/// </summary>
		Cancel
	}
}
