/*
 * Zoom direction: ZoomIn, the zero default, or ZoomOut.
 */
namespace DentalGUIHelper;
public enum ZoomDirection
{
    ZoomIn,
    ZoomOut
}
