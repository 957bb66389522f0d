/*
 * Thumb movement: Forward, the zero default, or Backward.
 */
namespace DentalGUIHelper
{
	public enum ThumbDirection
	{
		Forward,
		Backward
	}
}
