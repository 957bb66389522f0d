/*
 * Tracks which busy indicator shows: None, FullHourGlassIsShown or BackgroundHourGlassIsShown.
 */
namespace DentalGUIHelper
{
	public enum HourGlassHolderState
	{
		None,
		FullHourGlassIsShown,
		BackgroundHourGlassIsShown
	}
}
