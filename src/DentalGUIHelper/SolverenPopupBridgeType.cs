/*
 * Two popup bridge styles: Normal or TriangleTail.
 */
namespace DentalGUIHelper
{
    public enum SolverenPopupBridgeType
    {
        Normal,
        TriangleTail
    }
}
