/*
 * The icon position has four sides. The content position adds corner variants and Center, for nine
 * values in all.
 */
using System.Windows;
using System.Windows.Controls;

namespace DentalGUIHelper
{
    public enum IconAndTextButtonIconPosition
    {
        Left,
        Right,
        Top,
        Bottom
    }
    public enum IconAndTextButtonContentPosition
    {
        Left, //left top|bottom
        LeftTop,
        LeftBottom,
        Right, //right top|bottom
        RightTop,
        RightBottom,
        Top, //top left|right
        Bottom, //bottom left|right
        Center
    }
}
