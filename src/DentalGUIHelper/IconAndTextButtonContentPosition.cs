/*
 * Nine placements: left and right, each with top and bottom variants, then top, bottom and center.
 */
namespace DentalGUIHelper
{
    public enum IconAndTextButtonContentPosition
    {
        Left,
        LeftTop,
        LeftBottom,

        Right,
        RightTop,
        RightBottom,

        Top,
        Bottom,

        Center
    }
}
