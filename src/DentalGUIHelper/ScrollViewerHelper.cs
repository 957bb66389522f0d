namespace DentalGUIHelper;

/// <summary>
/// Owner type of the attached properties that controls keep on the scroll viewers they follow
/// (e.g. the viewer a sticky StickyScrollContentControl has subscribed to).
/// </summary>
public static class ScrollViewerHelper
{
}
