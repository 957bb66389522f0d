/*
 * Popup connector style: Normal, the zero default, or TriangleTail.
 */
namespace DentalGUIHelper
{
	public enum SolverenPopupBridgeType
	{
		Normal,
		TriangleTail
	}
}
