/*
 * Names the four corners, top or bottom combined with left or right.
 */
namespace DentalGUIHelper
{
    public enum CornerPosition
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }
}
