/*
 * Four sides an icon can sit on: left, right, top or bottom.
 */
namespace DentalGUIHelper
{
    public enum IconAndTextButtonIconPosition
    {
        Left,
        Right,

        Top,
        Bottom
    }
}
