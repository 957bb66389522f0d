namespace DentalConfig.SolverenDentalApplicationRegisterer
{
	/// <summary>
	/// Handler for a clicked button of the application registerer.
	/// </summary>
	/// <param name="e">The event arguments.</param>
	public delegate void ButtonClickedEventHandler(AppRegistererEventArgs e);
}
