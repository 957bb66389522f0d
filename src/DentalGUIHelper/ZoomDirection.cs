/*
 * Two zoom directions: in and out.
 */
namespace DentalGUIHelper
{
    public enum ZoomDirection
    {
        ZoomIn,
        ZoomOut
    }
}
