/*
 * Makes an element stay pinned to the top of a scrolling area. Setting AttachToControl on an
 * element picks a target: that element, or the ancestor ParentLevel steps above it. It then hooks
 * the ScrollChanged event of the ScrollViewer that UIHelper.FindParentScrollViewer returns for the
 * attached value. On each scroll the handler measures where the target would sit without its
 * current shift, relative to the viewer's ScrollContentPresenter. It then moves the target down
 * with a TranslateTransform just far enough to keep its top at the presenter's top edge. The hook
 * is added only on the first assignment.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DentalGUIHelper
{
    public static class StickyScrollHeader
    {
        public static readonly DependencyProperty AttachToControlProperty =
            DependencyProperty.RegisterAttached("AttachToControl", typeof(FrameworkElement), typeof(StickyScrollHeader), new PropertyMetadata(null, (s, e) =>
            {
                FrameworkElement targetControl = (FrameworkElement)s;

                // ParentLevel is read only here, when AttachToControl changes, so it has to be set
                // first. The default 0 keeps the element itself. A climb that reaches a parent
                // which is not a FrameworkElement yields null, and the setup ends.
                int parentLevel = GetParentLevel(targetControl);

                for (int i = 0; i < parentLevel; i++)
                    targetControl = VisualTreeHelper.GetParent(targetControl) as FrameworkElement;

                if (targetControl == null)
                    return;

                // The high Z index keeps the shifted target drawn above siblings that scroll
                // beneath it; it is applied again on every re-assignment, before the early return
                // below.
                Panel.SetZIndex(targetControl, 1000);

                if (e.OldValue is FrameworkElement)
                    return; // If is it re-setting by value, avoid duplicated event registration

                // Header
                if (e.NewValue is FrameworkElement parent)
                {
                    ScrollViewer scrollViewer = UIHelper.FindParentScrollViewer(parent);

                    if (scrollViewer == null)
                        return;

                    scrollViewer.ScrollChanged += (sender, args) =>
                    {
                        if (!parent.IsVisible)
                            return;

                        // Determine relative position to the ScrollViewer
                        ScrollContentPresenter presenter = FindChildScrollContentPresenter(sender as FrameworkElement);
                        GeneralTransform relative = targetControl.TransformToAncestor(presenter);

                        // Calc sticky position
                        double targetY = (targetControl.RenderTransform as TranslateTransform)?.Y * -1 ?? 0;
                        Rect relativeSpaceRect = relative.TransformBounds(new Rect(new Point(0, targetY), targetControl.RenderSize));

                        targetControl.RenderTransform = new TranslateTransform() { Y = relativeSpaceRect.Top < 0 ? relativeSpaceRect.Top * -1 : 0 };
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

        public static readonly DependencyProperty ParentLevelProperty =
            DependencyProperty.RegisterAttached("ParentLevel", typeof(int), typeof(StickyScrollHeader));

        public static int GetParentLevel(FrameworkElement obj)
        {
            return (int)obj.GetValue(ParentLevelProperty);
        }

        public static void SetParentLevel(FrameworkElement obj, int value)
        {
            obj.SetValue(ParentLevelProperty, value);
        }

        /// <summary>
        /// Checks all direct children for a ScrollContentPresenter before descending into any of
        /// them, then recurses child by child in order; returns the first match, or null when none
        /// is found.
        /// </summary>
        private static ScrollContentPresenter FindChildScrollContentPresenter(FrameworkElement frameworkElement)
        {
            int count = VisualTreeHelper.GetChildrenCount(frameworkElement);

            for (int i = 0; i < count; i++)
                if (VisualTreeHelper.GetChild(frameworkElement, i) is ScrollContentPresenter presenter)
                    return presenter;

            for (int i = 0; i < count; i++)
            {
                ScrollContentPresenter p = FindChildScrollContentPresenter(VisualTreeHelper.GetChild(frameworkElement, i) as FrameworkElement);

                if (p != null)
                    return p;
            }

            return null;
        }
    }
}
