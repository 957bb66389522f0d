/*
 * Pins an element to the top of a ScrollViewer's visible area by translating it down by however
 * far its layout position has scrolled above the viewport. Setting AttachToControl climbs
 * ParentLevel visual parents to the element that actually moves, raises its z-order and subscribes
 * to ScrollChanged of the ScrollViewer found from the attached control. Each scroll measures that
 * element against the viewer's ScrollContentPresenter and replaces its TranslateTransform.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DentalGUIHelper
{
    /// <summary>
    /// Sticky scrolling header with diffrent parent level support
    /// </summary>
    public static class StickyScrollHeader
    {
        /// <summary>
        /// ParentLevel is read only inside this callback, so it must hold its value before
        /// AttachToControl changes; changing ParentLevel later does not re-pick the moved element.
        /// </summary>
        public static readonly DependencyProperty AttachToControlProperty = DependencyProperty.RegisterAttached(
            "AttachToControl",
            typeof(FrameworkElement),
            typeof(StickyScrollHeader),
            new PropertyMetadata(default(FrameworkElement), (s, e) =>
            {
                var targetControl = (FrameworkElement)s;

                // Get the parent presenter
                int level = GetParentLevel(targetControl);

                // make sure it's rendered at the top
                for (int i = 0; i < level; i++)
                {
                    // Climbing past the tree root, or through a parent that is not a
                    // FrameworkElement, yields null and ends the setup below.
                    targetControl = VisualTreeHelper.GetParent(targetControl) as FrameworkElement;
                }

                if (targetControl == null)
                {
                    return;
                }

                // Keeps the pinned element drawn above siblings that scroll underneath it.
                Panel.SetZIndex(targetControl, 1000);

                // Only the first assignment subscribes; replacing the attached control adds no
                // second ScrollChanged handler.
                if (e.OldValue is FrameworkElement)
                {
                    return;
                }

                if (e.NewValue is FrameworkElement parent)
                {
                    var scrollHost = UIHelper.FindParentScrollViewer(parent);

                    if (scrollHost == null)
                    {
                        return;
                    }

                    scrollHost.ScrollChanged += (sender, args) =>
                    {
                        if (!parent.IsVisible)
                        {
                            return;
                        }

                        var scrollContentPresenter = FindChildScrollContentPresenter(sender as FrameworkElement);

                        var transform = targetControl.TransformToAncestor(scrollContentPresenter);

                        // ignore the previous offset
                        var yOffset = targetControl.RenderTransform is TranslateTransform translateFilter
                            ? -translateFilter.Y
                            : 0;
                        // The current translation is already part of the transform, so starting
                        // the rectangle at minus its Y measures the untranslated position.
                        // Example: layout top -30 with current Y 20 maps (0,-20) to -30, giving a
                        // new Y of 30; a non-negative top resets Y to 0.
                        var visibleParentRect = transform.TransformBounds(new Rect(new Point(0, yOffset), targetControl.RenderSize));
                        targetControl.RenderTransform = new TranslateTransform
                        {
                            Y = visibleParentRect.Top < 0 ? visibleParentRect.Top * -1 : 0,
                        };
                    };
                }
            }));

        public static FrameworkElement GetAttachToControl(FrameworkElement obj)
        {
            return (FrameworkElement)obj.GetValue(AttachToControlProperty);
        }

        public static void SetAttachToControl(FrameworkElement obj, FrameworkElement value)
        {
            obj.SetValue(AttachToControlProperty, value);
        }

        public static readonly DependencyProperty ParentLevelProperty = DependencyProperty.RegisterAttached(
            "ParentLevel",
            typeof(int),
            typeof(StickyScrollHeader));

        public static int GetParentLevel(FrameworkElement obj)
        {
            return (int)obj.GetValue(ParentLevelProperty);
        }

        public static void SetParentLevel(FrameworkElement obj, int value)
        {
            obj.SetValue(ParentLevelProperty, value);
        }

        /// <summary>
        /// Checks every immediate child before recursing into each child in order, returning the
        /// first ScrollContentPresenter found or null.
        /// </summary>
        private static ScrollContentPresenter FindChildScrollContentPresenter(FrameworkElement frameworkElement)
        {
            // Search immediate children first
            var childrenCount = VisualTreeHelper.GetChildrenCount(frameworkElement);
            for (int i = 0; i < childrenCount; i++)
            {
                if (VisualTreeHelper.GetChild(frameworkElement, i) is ScrollContentPresenter scrollContentPresenter)
                {
                    return scrollContentPresenter;
                }
            }

            for (var i = 0; i < childrenCount; i++)
            {
                var scrollContentPresenter = FindChildScrollContentPresenter(VisualTreeHelper.GetChild(frameworkElement, i) as FrameworkElement);

                if (scrollContentPresenter != null)
                {
                    return scrollContentPresenter;
                }
            }

            return null;
        }
    }
}
