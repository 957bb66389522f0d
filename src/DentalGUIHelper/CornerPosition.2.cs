/*
 * Names the four corners; TopLeft is the zero default.
 */
namespace DentalGUIHelper;
public enum CornerPosition
{
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight
}
