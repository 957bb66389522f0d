/*
 * Keeps its content visible inside the nearest ancestor ScrollViewer. While IsSticky is true, it
 * listens to that viewer's ScrollChanged, and on each scroll it shifts the content with a
 * TranslateTransform so its bounds stay within the viewport, using a ZIndex of 1000 to draw above
 * siblings. The viewer is kept in a private attached property so the handler can be detached when
 * IsSticky turns false or the control unloads. Loaded repeats the lookup for a control that became
 * sticky before it was in a tree with a viewer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DentalGUIHelper
{
    public class StickyScrollContentControl : ContentControl
    {
        public StickyScrollContentControl()
        {
            // Hooked for the control's whole lifetime, so unloading always detaches from the
            // stored viewer.
            Loaded += StickyScrollContentControl_Loaded;
            Unloaded += StickyScrollContentControl_Unloaded;
        }

        public bool IsSticky
        {
            get => (bool)GetValue(IsStickyProperty);
            set => SetValue(IsStickyProperty, value);
        }

        public static readonly DependencyProperty IsStickyProperty =
            DependencyProperty.Register("IsSticky", typeof(bool), typeof(StickyScrollContentControl),
                new PropertyMetadata { PropertyChangedCallback = Sticky_Changed });

        /// <summary>
        /// Holds the viewer that was subscribed to, so Sticky_Changed and Unloaded unsubscribe from
        /// that same instance.
        /// </summary>
        private static readonly DependencyProperty StickyParentScrollViewerProperty =
            DependencyProperty.RegisterAttached("StickyParentScrollViewer", typeof(ScrollViewer), typeof(ScrollViewerHelper), new PropertyMetadata());

        private static ScrollViewer? GetStickyParentScrollViewer(DependencyObject obj)
        {
            return (ScrollViewer?)obj.GetValue(StickyParentScrollViewerProperty);
        }

        private static void SetStickyParentScrollViewer(DependencyObject obj, ScrollViewer? value)
        {
            obj.SetValue(StickyParentScrollViewerProperty, value);
        }

        private static void Sticky_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not StickyScrollContentControl view || e.NewValue.Equals(e.OldValue))
                return;

            // On turning off, this undoes the subscription, transform and ZIndex, but only if a
            // viewer was stored.
            if ((e.OldValue is bool && (bool)e.OldValue) == true)
            {
                var parentScrollViewer = GetStickyParentScrollViewer(view);
                if (parentScrollViewer != null)
                {
                    parentScrollViewer.ScrollChanged -= view.Sticky_ScrollChanged;
                    if (view.Content is FrameworkElement fe)
                        fe.ClearValue(UIElement.RenderTransformProperty);

                    view.ClearValue(Panel.ZIndexProperty);
                }
            }

            if ((e.NewValue is bool && (bool)e.NewValue) == true)
            {
                // The viewer is looked up when IsSticky turns true and again when the control loads;
                // if none is found, nothing is subscribed.
                var parentScrollViewer = UIHelper.FindParentScrollViewer(view);
                if (parentScrollViewer != null)
                {
                    SetStickyParentScrollViewer(view, parentScrollViewer);

                    // Removing before adding prevents a second subscription if Loaded already
                    // subscribed or IsSticky is turned on again.
                    parentScrollViewer.ScrollChanged -= view.Sticky_ScrollChanged;
                    parentScrollViewer.ScrollChanged += view.Sticky_ScrollChanged;

                    Panel.SetZIndex(view, 1000);
                }
            }
        }

        private void StickyScrollContentControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The viewer is looked up only if none is stored yet, e.g. after Unloaded cleared it
            // or when the earlier lookup found none.
            if (IsSticky && GetStickyParentScrollViewer(this) == null)
            {
                var parentScrollViewer = UIHelper.FindParentScrollViewer(this);
                if (parentScrollViewer != null)
                {
                    SetStickyParentScrollViewer(this, parentScrollViewer);
                    parentScrollViewer.ScrollChanged -= Sticky_ScrollChanged;
                    parentScrollViewer.ScrollChanged += Sticky_ScrollChanged;
                    Panel.SetZIndex(this, 1000);
                }
            }
        }

        private void StickyScrollContentControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // The transform and ZIndex are kept here; on reload the viewer is looked up again if
            // IsSticky is still true.
            var parentScrollViewer = GetStickyParentScrollViewer(this);
            if (parentScrollViewer != null)
            {
                parentScrollViewer.ScrollChanged -= Sticky_ScrollChanged;
                SetStickyParentScrollViewer(this, null);
            }
        }

        private void Sticky_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (sender is ScrollViewer sv &&
                UIHelper.FindChild<ScrollContentPresenter>(sv) is ScrollContentPresenter scp &&
                Content is FrameworkElement fe)
            {
                // Bounds come from this control rather than the transformed content, so the
                // previous shift does not feed into the next one; values outside 0 to the viewport
                // size mean the content is partly scrolled out.
                var rect = this.TransformToVisual(scp).TransformBounds(new Rect(0, 0, fe.ActualWidth, fe.ActualHeight));

                double x = 0, y = 0;
                // Left overflow takes priority over right; e.g. rect.Left of -40 gives x = 40,
                // moving the content back to the left edge.
                if (rect.Left < 0)
                    x = -rect.Left;
                else if (rect.Right > sv.ViewportWidth)
                    x = sv.ViewportWidth - rect.Right;
                // E.g. content scrolled 30 above the top gives rect.Top = -30 and y = 30; a bottom
                // at 520 in a 500-high viewport gives y = -20.
                if (rect.Top < 0)
                    y = -rect.Top;
                else if (rect.Bottom > sv.ViewportHeight)
                    y = sv.ViewportHeight - rect.Bottom;

                // With the content fully in view, the transform is cleared rather than set to
                // zero.
                if (x != 0 || y != 0)
                {
                    fe.RenderTransform = new TranslateTransform(x, y);
                }
                else
                {
                    fe.ClearValue(RenderTransformProperty);
                }
            }
        }
    }

}
