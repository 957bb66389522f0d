/*
 * Draws a text ribbon aligned to the top right of any FrameworkElement, with every setting held as
 * an attached property on that element. Setting Active to true adds a RibbonAdorner to the
 * element's adorner layer, waiting for the element's Loaded event first if needed, and setting it
 * to false removes the adorner. While Active is true, a change to any ribbon property or to the
 * element's visibility removes every RibbonAdorner on the element and adds a fresh one, so each
 * adorner only shows the values present when it was built. Each adorner builds its own visuals (a
 * colored band with centered text above a small triangular shadow) once the element has a valid
 * layout and a non-zero desired size. On its Loaded event it fills any unset brushes from
 * resources.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DentalGUIHelper
{
    /// <summary>
    /// One instance draws one ribbon for its AdornedElement. Instances are created by the static
    /// Active and property-change handlers rather than reused, and removal finds them among the
    /// element's adorners by their type.
    /// </summary>
    public class RibbonAdorner : ControlAdorner
    {
        /// <summary>
        /// Default for RibbonOverflow. The overflow is added to the band width, used as the panel's
        /// left margin, and doubled to give the shadow width.
        /// </summary>
        private const double RIBBON_OVERFLOW = 4;
        /// <summary>
        /// Fixed height of the shadow triangle below the band; unlike the other sizes it has no
        /// attached property.
        /// </summary>
        private const double SHADOW_HEIGHT = 5;

        /// <summary>
        /// Every ribbon attached property shares RibbonAdornerOnPropertyChanged, which rebuilds the
        /// ribbon only when Active is true on the same element. AffectsRender alone would not
        /// update the ribbon, because each adorner copies the values into its child elements when
        /// it is built.
        /// </summary>
        public static readonly DependencyProperty RibbonTextProperty =
            DependencyProperty.RegisterAttached("RibbonText", typeof(string), typeof(RibbonAdorner), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender) { PropertyChangedCallback = RibbonAdornerOnPropertyChanged });
        public static readonly DependencyProperty RibbonPaddingProperty =
            DependencyProperty.RegisterAttached("RibbonPadding", typeof(Thickness), typeof(RibbonAdorner), new FrameworkPropertyMetadata(new Thickness(4), FrameworkPropertyMetadataOptions.AffectsRender) { PropertyChangedCallback = RibbonAdornerOnPropertyChanged });
        public static readonly DependencyProperty RibbonOverflowProperty =
            DependencyProperty.RegisterAttached("RibbonOverflow", typeof(double), typeof(RibbonAdorner), new FrameworkPropertyMetadata(RIBBON_OVERFLOW, FrameworkPropertyMetadataOptions.AffectsRender) { PropertyChangedCallback = RibbonAdornerOnPropertyChanged });
        /// <summary>
        /// The default is written as 4.0 because WPF requires a metadata default of the property's
        /// exact type; an int 4 would make registration throw.
        /// </summary>
        public static readonly DependencyProperty RibbonTopMarginProperty =
            DependencyProperty.RegisterAttached("RibbonTopMargin", typeof(double), typeof(RibbonAdorner), new FrameworkPropertyMetadata(4.0, FrameworkPropertyMetadataOptions.AffectsRender) { PropertyChangedCallback = RibbonAdornerOnPropertyChanged });
        /// <summary>
        /// The brush defaults are null so RibbonAdorner_Loaded can tell an unset brush from a
        /// chosen one and fill it from resources.
        /// </summary>
        public static readonly DependencyProperty RibbonBackgroundProperty =
            DependencyProperty.RegisterAttached("RibbonBackground", typeof(Brush), typeof(RibbonAdorner), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender) { PropertyChangedCallback = RibbonAdornerOnPropertyChanged });
        public static readonly DependencyProperty RibbonForegroundProperty =
            DependencyProperty.RegisterAttached("RibbonForeground", typeof(Brush), typeof(RibbonAdorner), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender) { PropertyChangedCallback = RibbonAdornerOnPropertyChanged });
        public static readonly DependencyProperty RibbonShadowProperty =
            DependencyProperty.RegisterAttached("RibbonShadow", typeof(Brush), typeof(RibbonAdorner), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender) { PropertyChangedCallback = RibbonAdornerOnPropertyChanged });
        /// <summary>
        /// Active has its own callback that adds or removes the ribbon instead of rebuilding it.
        /// </summary>
        public static readonly DependencyProperty ActiveProperty =
            DependencyProperty.RegisterAttached("Active", typeof(bool), typeof(RibbonAdorner), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender) { DefaultValue = false, PropertyChangedCallback = AdornerActive_PropertyChanged });

        public RibbonAdorner(UIElement host) : base(host)
        {
            // Not hit-testable, so mouse input passes through the ribbon to whatever lies beneath
            // it.
            IsHitTestVisible = false;

            // Visibility follows the adorned element's IsVisible, and the converter maps false to
            // Collapsed, so the ribbon disappears whenever the element is not shown.
            var binding = new Binding(nameof(AdornedElement.IsVisible));
            binding.Source = AdornedElement;
            binding.Converter = new BooleanToVisibilityConverter();

            SetBinding(VisibilityProperty, binding);

            // Removing the handler before adding it keeps it from being attached twice.
            Loaded -= RibbonAdorner_Loaded;
            Loaded += RibbonAdorner_Loaded;

            // With a valid layout the child is built now; otherwise building waits for the first
            // LayoutUpdated in which the element's measure and arrange are both valid.
            if (host.IsMeasureValid && host.IsArrangeValid)
            {
                RenderAdornedElementToChild();
            }
            else
            {
                host.LayoutUpdated -= OnLayoutUpdated;
                host.LayoutUpdated += OnLayoutUpdated;
            }
        }

        private void RibbonAdorner_Loaded(object sender, RoutedEventArgs e)
        {
            // Each brush the element leaves null is filled with the named resource, or with a
            // fixed color if the resource is absent. Each Set call fires
            // RibbonAdornerOnPropertyChanged, which replaces this adorner with a new one while
            // Active is true. That new adorner finds the brush already set and leaves it alone.
            if (GetRibbonBackground(AdornedElement) is null)
            {
                SetRibbonBackground(AdornedElement, GetResourceBrush((Brush)TryFindResource("SolverenRibbonBackgroundColor"), Brushes.Orange));
            }

            if (GetRibbonForeground(AdornedElement) is null)
            {
                SetRibbonForeground(AdornedElement, GetResourceBrush((Brush)TryFindResource("SolverenRibbonForegroundColor"), Brushes.White));
            }

            if (GetRibbonShadow(AdornedElement) is null)
            {
                SetRibbonShadow(AdornedElement, GetResourceBrush((Brush)TryFindResource("SolverenRibbonShadowColor"), Brushes.DarkOrange));
            }
        }

        public static string GetRibbonText(DependencyObject obj)
        {
            return (string)obj.GetValue(RibbonTextProperty);
        }

        [DescriptionAttribute("Text is shown inside the ribbon")]
        public static void SetRibbonText(DependencyObject obj, string value)
        {
            obj.SetValue(RibbonTextProperty, value);
        }

        public static Thickness GetRibbonPadding(DependencyObject obj)
        {
            return (Thickness)obj.GetValue(RibbonPaddingProperty);
        }

        public static void SetRibbonPadding(DependencyObject obj, Thickness value)
        {
            obj.SetValue(RibbonPaddingProperty, value);
        }

        public static double GetRibbonOverflow(DependencyObject obj)
        {
            return (double)obj.GetValue(RibbonOverflowProperty);
        }

        public static void SetRibbonOverflow(DependencyObject obj, double value)
        {
            obj.SetValue(RibbonOverflowProperty, value);
        }

        public static double GetRibbonTopMargin(DependencyObject obj)
        {
            return (double)obj.GetValue(RibbonTopMarginProperty);
        }

        public static void SetRibbonTopMargin(DependencyObject obj, double value)
        {
            obj.SetValue(RibbonTopMarginProperty, value);
        }

        public static Brush GetRibbonBackground(DependencyObject obj)
        {
            return (Brush)obj.GetValue(RibbonBackgroundProperty);
        }

        [DescriptionAttribute("Default background is SolverenRibbonBackgroundColor / Orange")]
        public static void SetRibbonBackground(DependencyObject obj, Brush? value)
        {
            obj.SetValue(RibbonBackgroundProperty, value);
        }

        public static Brush GetRibbonForeground(DependencyObject obj)
        {
            return (Brush)obj.GetValue(RibbonForegroundProperty);
        }

        [DescriptionAttribute("Default foreground is SolverenRibbonForegroundColor / White")]
        public static void SetRibbonForeground(DependencyObject obj, Brush? value)
        {
            obj.SetValue(RibbonForegroundProperty, value);
        }

        public static Brush GetRibbonShadow(DependencyObject obj)
        {
            return (Brush)obj.GetValue(RibbonShadowProperty);
        }

        [DescriptionAttribute("Default shadow is SolverenRibbonShadowColor / DarkOrange")]
        public static void SetRibbonShadow(DependencyObject obj, Brush? value)
        {
            obj.SetValue(RibbonShadowProperty, value);
        }

        private static void RibbonAdornerOnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only FrameworkElements with Active true are handled. The rebuild removes every
            // RibbonAdorner first, so the stale adorner is not kept beside the new one.
            if (d is not FrameworkElement frameworkElement || !GetActive(d))
            {
                return;
            }

            RemoveRibbon(frameworkElement);
            AddRibbonAdorner(frameworkElement);
        }

        public static bool GetActive(DependencyObject obj)
        {
            return (bool)obj.GetValue(ActiveProperty);
        }

        [DescriptionAttribute("Ribbon is only shown when it is set to active")]
        public static void SetActive(DependencyObject obj, bool value)
        {
            obj.SetValue(ActiveProperty, value);
        }

        private static void AdornerActive_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var value = (bool)e.NewValue;

            // An unchanged value is ignored here, so setting true twice adds one adorner, not two.
            if (d is not FrameworkElement frameworkElement || value == (bool)e.OldValue)
            {
                return;
            }

            if (value)
            {
                // While the element is not loaded, adding is deferred to its Loaded event;
                // AddRibbonAdorner does nothing when no adorner layer is found.
                if (!frameworkElement.IsLoaded)
                {
                    frameworkElement.Loaded -= RibbonAdornerActive_Loaded;
                    frameworkElement.Loaded += RibbonAdornerActive_Loaded;
                }
                else
                {
                    AddRibbon(frameworkElement);
                }
            }
            else
            {
                RemoveRibbon(frameworkElement);
            }
        }

        private static void RibbonAdornerActive_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is not FrameworkElement frameworkElement)
            {
                return;
            }

            // The handler detaches itself so it runs once. Active is read again because it may
            // have been set back to false before the element loaded.
            frameworkElement.Loaded -= RibbonAdornerActive_Loaded;

            if (!GetActive(frameworkElement))
            {
                RemoveRibbon(frameworkElement);

                return;
            }

            AddRibbon(frameworkElement);
        }

        private static void AddRibbon(FrameworkElement frameworkElement)
        {
            // Visibility changes are routed to the rebuild path, so the ribbon is rebuilt each
            // time the element is shown or hidden while Active is true. The handler stays attached
            // after Active goes false, but then does nothing.
            frameworkElement.IsVisibleChanged -= AddRibbon_IsVisibleChanged;
            frameworkElement.IsVisibleChanged += AddRibbon_IsVisibleChanged;

            AddRibbonAdorner(frameworkElement);
        }

        private static void AddRibbonAdorner(FrameworkElement frameworkElement)
        {
            // Without an adorner layer above the element nothing is added, until a later property
            // or visibility change calls this again.
            var adornerLayer = AdornerLayer.GetAdornerLayer(frameworkElement);

            if (adornerLayer is null)
            {
                return;
            }

            var adorner = new RibbonAdorner(frameworkElement);
            adornerLayer.Add(adorner);
            // The child is built again once the adorner has joined the layer, whether the
            // constructor's build already ran or was deferred to LayoutUpdated.
            adorner.RenderAdornedElementToChild();
        }

        private static void AddRibbon_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is not FrameworkElement frameworkElement)
            {
                return;
            }

            // Reuses the property-change path: if Active is true, the element's ribbon is removed
            // and added again.
            RibbonAdornerOnPropertyChanged(frameworkElement, e);
        }

        private static void RemoveRibbon(FrameworkElement frameworkElement)
        {
            var adornerLayer = AdornerLayer.GetAdornerLayer(frameworkElement);

            if (adornerLayer is null)
            {
                return;
            }

            // GetAdorners returns null when the element has no adorners at all.
            var adorners = adornerLayer.GetAdorners(frameworkElement);

            if (adorners is null)
            {
                return;
            }

            foreach (var adorner in adorners)
            {
                // Only RibbonAdorner instances are removed; other adorners on the element stay.
                if (adorner is RibbonAdorner)
                {
                    adornerLayer.Remove(adorner);
                }
            }
        }

        private void OnLayoutUpdated(object sender, EventArgs e)
        {
            // LayoutUpdated fires for layout passes anywhere in the tree, so this keeps waiting
            // until this element is measured and arranged. It then unsubscribes, so the child is
            // built from here only once.
            if (!AdornedElement.IsMeasureValid || !AdornedElement.IsArrangeValid)
            {
                return;
            }

            AdornedElement.LayoutUpdated -= OnLayoutUpdated;

            RenderAdornedElementToChild();
        }

        private void RenderAdornedElementToChild()
        {
            // An element with no desired size gets no child, leaving the adorner empty.
            if (AdornedElement.DesiredSize.Width <= 0 || AdornedElement.DesiredSize.Height <= 0)
            {
                return;
            }

            // Left margin is the overflow and top margin is RibbonTopMargin; the band is stacked
            // on top and the shadow beneath it.
            var stackpanel = new StackPanel
            {
                Orientation = Orientation.Vertical,
                Margin = new Thickness(GetRibbonOverflow(AdornedElement), GetRibbonTopMargin(AdornedElement), 0, 0)
            };

            var border = new Grid();
            border.Background = GetRibbonBackground(AdornedElement);
            var text = new TextBlock();
            text.Style = TryFindResource("DefaultTextBlock") as Style;

            var fontFamily = TryFindResource("MaterialDesignFont") as FontFamily;
            if (!(fontFamily is null))
            {
                text.FontFamily = fontFamily;
            }

            text.Foreground = GetRibbonForeground(AdornedElement);
            // The text is measured with the TextBlock after its style, font and foreground are
            // set, but before Text is assigned.
            var textSize = UIHelper.MeasureString(GetRibbonText(AdornedElement), text);
            // Example: text measuring 40 by 16, with overflow 4 and the default padding of 4 on
            // every side, gives a band 40 + 4 + 4 + 4 = 52 wide and 16 + 4 + 4 = 24 tall.
            border.Width = textSize.Width + GetRibbonOverflow(AdornedElement) + GetRibbonPadding(AdornedElement).Left + GetRibbonPadding(AdornedElement).Right;
            border.Height = textSize.Height + GetRibbonPadding(AdornedElement).Top + GetRibbonPadding(AdornedElement).Bottom;
            text.Text = GetRibbonText(AdornedElement);
            text.HorizontalAlignment = HorizontalAlignment.Center;
            text.VerticalAlignment = VerticalAlignment.Center;

            border.Children.Add(text);

            // The shadow sits right-aligned under the band, twice the overflow wide (8 with the
            // default) and SHADOW_HEIGHT tall.
            var shadow = new Grid();
            shadow.Width = GetRibbonOverflow(AdornedElement) * 2;
            shadow.Height = SHADOW_HEIGHT;
            shadow.VerticalAlignment = VerticalAlignment.Top;
            shadow.HorizontalAlignment = HorizontalAlignment.Right;

            var polygon = new Polygon();
            polygon.Fill = GetRibbonShadow(AdornedElement);

            // With the defaults the points are (0,0), (8,0) and (0,5). The filled triangle runs
            // the full width along the band's lower edge and narrows to a point at the lower left.
            var polygonPoints = new PointCollection();
            polygonPoints.Add(new Point(0, 0));
            polygonPoints.Add(new Point(shadow.Width, 0));
            polygonPoints.Add(new Point(0, shadow.Height));
            polygon.Points = polygonPoints;

            shadow.Children.Add(polygon);
            stackpanel.Children.Add(border);
            stackpanel.Children.Add(shadow);

            // Replacing Child discards any content built earlier; the adorner itself is aligned to
            // the top right.
            Child = stackpanel;
            HorizontalAlignment = HorizontalAlignment.Right;
            VerticalAlignment = VerticalAlignment.Top;
        }

        /// <summary>
        /// Returns the looked-up resource brush, or the fallback when the lookup found nothing.
        /// </summary>
        private Brush GetResourceBrush(Brush? resource, SolidColorBrush fallback)
        {
            if (resource is null)
            {
                return fallback;
            }
            else
            {
                return resource;
            }
        }
    }
}
