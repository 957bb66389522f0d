namespace DentalGUIHelper
{
	/// <summary>
	/// Hourglass for work that runs in the background while the user may go on working: the
	/// arrow-with-hourglass cursor (see HourGlassHolder).
	/// </summary>
	public class BackgroundHourGlassHolder : HourGlassHolder
	{
		public BackgroundHourGlassHolder() : base(true)
		{
		}
	}
}
