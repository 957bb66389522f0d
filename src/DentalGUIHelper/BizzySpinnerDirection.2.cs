/*
 * Spinner rotation: Clockwise, the zero default, or CounterClockwise.
 */
namespace DentalGUIHelper
{
	public enum BizzySpinnerDirection
	{
		Clockwise,
		CounterClockwise
	}
}
