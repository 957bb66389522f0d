/*
 * Button behaviours: Split, the zero default, then Dropdown or Button.
 */
namespace DentalGUIHelper
{
	public enum SplitButtonMode
	{
		Split,
		Dropdown,
		Button
	}
}
