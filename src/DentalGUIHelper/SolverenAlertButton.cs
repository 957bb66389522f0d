/*
 * Alert buttons: None, the zero default, then Ok or Cancel.
 */
namespace DentalGUIHelper
{
	public enum SolverenAlertButton
	{
		None,
		Ok,
		Cancel
	}
}
