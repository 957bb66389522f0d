/*
 * Draws a rounded badge with short text at the top-right corner of any element whose attached
 * Active property is true. Setting Active either adds the adorner at once or waits for the
 * element's Loaded event. Turning it off deletes every BadgeIndicatorAdorner from the element's
 * adorner layer. Changes to content, brushes or visibility redraw by removing the adorner and
 * adding a new instance, not by invalidating the existing one. All badge data lives in attached
 * properties on the adorned element, so each new adorner reads the same values, and the static
 * isApplyingDefaultBrushes flag is shared by all instances.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Data;

namespace DentalGUIHelper
{
    public class BadgeIndicatorAdorner : Adorner
    {
        /// <summary>
        /// Changes to content and to both brushes go through the reattach callback, while a change
        /// to Active goes through its own callback that adds or removes the badge.
        /// </summary>
        public static readonly DependencyProperty BadgeContentProperty = DependencyProperty.RegisterAttached("BadgeContent", typeof(string), typeof(BadgeIndicatorAdorner), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender) { PropertyChangedCallback = new PropertyChangedCallback(BadgeIndicatorAdornerOnPropertyChanged) });
        public static readonly DependencyProperty BadgeBackgroundProperty = DependencyProperty.RegisterAttached("BadgeBackground", typeof(Brush), typeof(BadgeIndicatorAdorner), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender) { PropertyChangedCallback = new PropertyChangedCallback(BadgeIndicatorAdornerOnPropertyChanged) });
        public static readonly DependencyProperty BadgeForegroundProperty = DependencyProperty.RegisterAttached("BadgeForeground", typeof(Brush), typeof(BadgeIndicatorAdorner), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender) { PropertyChangedCallback = new PropertyChangedCallback(BadgeIndicatorAdornerOnPropertyChanged) });
        public static readonly DependencyProperty ActiveProperty = DependencyProperty.RegisterAttached("Active", typeof(bool), typeof(BadgeIndicatorAdorner), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender) { DefaultValue = false, PropertyChangedCallback = new PropertyChangedCallback(AdornerActive_PropertyChanged) });

        /// <summary>
        /// BADGE_MARGIN shrinks the badge radius and shifts the badge left of the element's right
        /// edge; half of it is the top offset of both the badge and its text.
        /// </summary>
        private const Double BADGE_MARGIN = 4d;
        private const Double BADGE_MARGIN_HALFSIZE = BADGE_MARGIN / 2;
        private const Double BADGE_COUNT_FONTSIZE = 12d;

        // True while a constructor writes the default brushes, so the change callback does not reattach.
        private static bool isApplyingDefaultBrushes;

        /// <summary>
        /// Brushes are read and, when unset, written on the adorned element rather than on the
        /// adorner, so later adorners for the same element find them already set.
        /// </summary>
        public BadgeIndicatorAdorner(UIElement host) : base(host)
        {
            // Hit testing is off so clicks reach the element under the badge.
            IsHitTestVisible = false;

            // Bind the visibility property of this added adorner to the adorned element
            Binding binding = new Binding("IsVisible");
            binding.Source = AdornedElement;
            binding.Converter = new BooleanToVisibilityConverter();
            SetBinding(VisibilityProperty, binding);

            // Without the flag, each default write would fire the change callback while Active is
            // true, removing and re-adding adorners from inside this constructor.
            isApplyingDefaultBrushes = true;
            try
            {
            if (GetBadgeBackground(AdornedElement) == null)
            {
                // The key is looked up from this adorner; if it is missing or is not a Brush, the
                // fallback colour is used.
                SetBadgeBackground(AdornedElement, GetResourceBrush(TryFindResource("SolverenNotificationBadgeBackgroundBrush") as Brush, Brushes.Red));
            }

            if (GetBadgeForeground(AdornedElement) == null)
            {
                SetBadgeForeground(AdornedElement, GetResourceBrush(TryFindResource("SolverenNotificationBadgeForegroundBrush") as Brush, Brushes.White));
            }
            }
            finally
            {
                isApplyingDefaultBrushes = false;
            }
        }

        public static string GetBadgeContent(DependencyObject obj)
        {
            string content = (string)obj.GetValue(BadgeContentProperty);

            // Limit to 99+
            if (!string.IsNullOrWhiteSpace(content) && content.Length > 2)
            {
                // Example: "150" has three characters and parses to 150, so "99+" is returned;
                // "99" is too short to be checked, "abc" fails to parse and "-500" is not above
                // 99, so all three come back unchanged.
                if (int.TryParse(content, out int intContent) && intContent > 99)
                {
                    content = "99+";
                }
            }
            return content;
        }

        [Description("Content is shown inside badge. Currently only string of an integer is supported")]
        public static void SetBadgeContent(DependencyObject obj, string value)
        {
            obj.SetValue(BadgeContentProperty, value);
        }

        public static Brush GetBadgeBackground(DependencyObject obj)
        {
            return (Brush)obj.GetValue(BadgeBackgroundProperty);
        }

        [Description("Default background is SolverenNotificationBadgeBackgroundBrush / Red")]
        public static void SetBadgeBackground(DependencyObject obj, Brush value)
        {
            obj.SetValue(BadgeBackgroundProperty, value);
        }

        public static Brush GetBadgeForeground(DependencyObject obj)
        {
            return (Brush)obj.GetValue(BadgeForegroundProperty);
        }

        [Description("Default foreground is SolverenNotificationBadgeForegroundBrush / White")]
        public static void SetBadgeForeground(DependencyObject obj, Brush value)
        {
            obj.SetValue(BadgeForegroundProperty, value);
        }

        /// <summary>
        /// Runs for content and brush changes and for visibility changes of the element; it does
        /// nothing for elements that are not FrameworkElements or whose Active is false.
        /// </summary>
        private static void BadgeIndicatorAdornerOnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // We have to reattach the adorner to force update the adorner layer and it to redraw the adornment
            if (!isApplyingDefaultBrushes && d is FrameworkElement fe && GetActive(d))
            {
                // Remove any existing badge indicators and then add the fresh one
                RemoveBadgeIndicator(fe);
                // The new adorner reads every badge value from the element in OnRender, so a fresh
                // instance shows the current content and brushes.
                AddBadgeIndicatorAdorner(fe);
            }
        }

        public static bool GetActive(DependencyObject obj)
        {
            return (bool)obj.GetValue(ActiveProperty);
        }

        [Description("Badge is only shown when it is set to active")]
        public static void SetActive(DependencyObject obj, bool value)
        {
            obj.SetValue(ActiveProperty, value);
        }

        private static void AdornerActive_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool active = (bool)e.NewValue;
            // Only a real transition acts; turning Active off removes badges at once without
            // waiting for Loaded.
            if (d is FrameworkElement fe && active != (bool)e.OldValue)
            {
                // Wait with attaching the adorner if the control is not yet loaded
                if (active)
                {
                    if (fe.IsLoaded)
                    {
                        AddBadgeIndicator(fe);
                    }
                    else
                    {
                        // Removing first keeps the handler from being subscribed twice when Active
                        // flips on, off and on again before the element loads.
                        fe.Loaded -= BadgeIndicatorAdornerActive_Loaded;    // First remove already existing eventhandler if somehow still there
                        fe.Loaded += BadgeIndicatorAdornerActive_Loaded;    // Add eventhandler
                    }
                }
                else
                {
                    RemoveBadgeIndicator(fe);
                }
            }
        }

        /// <summary>
        /// Runs once per subscription and checks Active again, because it may have been turned off
        /// after the handler was attached.
        /// </summary>
        private static void BadgeIndicatorAdornerActive_Loaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is FrameworkElement target))
            {
                return;
            }
            // Remove eventhandler, no need for it anymore
            target.Loaded -= BadgeIndicatorAdornerActive_Loaded;

            // Add indicator if active
            if (GetActive(target))
            {
                AddBadgeIndicator(target);
            }
            else
            {
                RemoveBadgeIndicator(target);
            }
        }

        private static void AddBadgeIndicator(FrameworkElement frameworkElement)
        {
            // Attach IsVisibleChange eventhandler so if the badge is added while the control is hidden gets removed from the adorner layer
            frameworkElement.IsVisibleChanged -= AddBadgeIndicator_IsVisibleChanged;    // First remove already existing eventhandler if somehow still there
            // RemoveBadgeIndicator does not detach this handler; once Active is false, the Active
            // check in the change callback makes it do nothing.
            frameworkElement.IsVisibleChanged += AddBadgeIndicator_IsVisibleChanged;    // Add eventhandler

            // Attach the BadgeIndicatorAdorner so it shows up on screen
            AddBadgeIndicatorAdorner(frameworkElement);
        }

        /// <summary>
        /// Adds one more adorner without removing earlier ones, so callers that redraw remove
        /// first.
        /// </summary>
        private static void AddBadgeIndicatorAdorner(FrameworkElement frameworkElement)
        {
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(frameworkElement);
            // When no adorner layer is found above the element, for example before it is in a
            // visual tree, the badge is skipped without error.
            if (adornerLayer == null)
            {
                return;
            }

            BadgeIndicatorAdorner badgeIndicationAdorner = new BadgeIndicatorAdorner(frameworkElement);

            // Attach the badge indicator adorner to the element's adorner layer
            adornerLayer.Add(badgeIndicationAdorner);
        }

        /// <summary>
        /// Forwards to the reattach callback, which rebuilds the badge whenever visibility flips
        /// while Active is true.
        /// </summary>
        private static void AddBadgeIndicator_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is FrameworkElement senderFrameworkElement))
            {
                return;
            }

            // Method to take care of badges for invisile elements
            BadgeIndicatorAdornerOnPropertyChanged(senderFrameworkElement, e);
        }

        /// <summary>
        /// Removes every BadgeIndicatorAdorner on the element, so duplicates left by repeated adds
        /// are cleared too.
        /// </summary>
        private static void RemoveBadgeIndicator(FrameworkElement frameworkElement)
        {
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(frameworkElement);
            if (adornerLayer == null)
            {
                return;
            }

            // Remove any existing instance of the BadgeIndicatorAdorner
            Adorner[] adorners = adornerLayer.GetAdorners(frameworkElement);
            if (adorners == null)
            {
                return;
            }

            foreach (Adorner adorner in adorners)
            {
                if (adorner is BadgeIndicatorAdorner)
                {
                    adornerLayer.Remove(adorner);
                }
            }
        }

        /// <summary>
        /// Sizes everything from the element's DesiredSize height. The badge starts 4 pixels left
        /// of the right edge and 2 from the top, partly outside the element. The text is drawn
        /// left-aligned at the right edge itself, 4 pixels into the badge, at size 12.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            Rect area = new Rect(AdornedElement.DesiredSize);
            // A brush that is not a SolidColorBrush becomes null here, and the rectangle is then
            // drawn without fill.
            SolidColorBrush backgroundBrush = GetBadgeBackground(AdornedElement) as SolidColorBrush;

            // A transparent zero-width pen means the badge has no visible outline.
            Pen pen = new Pen(new SolidColorBrush(Colors.Transparent), 0);

            /** Calculate ellipse sizes and position **/
            Double ellipseRadiusX = (AdornedElement.DesiredSize.Height / 2) - BADGE_MARGIN;
            // Example: a 32-pixel-high element gives a radius of 32 / 2 − 4 = 12.
            Double ellipseRadiusY = (AdornedElement.DesiredSize.Height / 2) - BADGE_MARGIN;

            // In that example width and height both start at 24, and with corner radii of 12 the
            // shape is a circle.
            Double ellipseSizeWidth = ellipseRadiusX * 2;
            Double ellipseSizeHeight = ellipseRadiusX * 2;
            Double radiusX = ellipseRadiusY;
            Double radiusY = ellipseRadiusY;

            // Detect extra length content and extend the ellipse size
            if (int.TryParse(GetBadgeContent(AdornedElement), out int badgeNumber))
            {
                // Capped content "99+" does not parse, so it reaches the else branch; 99 itself
                // parses and is handled here.
                if (badgeNumber >= 99)
                {
                    // For the 32-pixel example the width grows by 13 to 37 and the corner radius
                    // becomes 37 / 4 = 9.25, giving a pill shape while the height stays 24.
                    ellipseSizeWidth += (3 * 4 + 1);
                    radiusX = ellipseSizeWidth / 4;
                    radiusY = ellipseSizeWidth / 4;
                }
                else if (badgeNumber > 9)
                {
                    // Two-digit counts from 10 to 98 widen the badge by 6, so 24 becomes 30 with
                    // corner radius 10; single digits, negative numbers and text without a plus
                    // keep the circle.
                    ellipseSizeWidth += (3 * 2 + 0);
                    radiusX = ellipseSizeWidth / 3;
                    radiusY = ellipseSizeWidth / 3;
                }
            }
            // Extra length detection fail-safe for the limited "99+" content
            else if ((GetBadgeContent(AdornedElement) ?? "").Contains("+"))
            {
                ellipseSizeWidth += (3 * 4 + 1);
                radiusX = ellipseSizeWidth / 4;
                radiusY = ellipseSizeWidth / 4;
            }

            // Decide badge size and place it inside the host element
            drawingContext.DrawRoundedRectangle(
            backgroundBrush,
            pen,
            new Rect(new Point(area.TopRight.X - BADGE_MARGIN, BADGE_MARGIN_HALFSIZE), new Size(ellipseSizeWidth, ellipseSizeHeight)), radiusX, radiusY);

            /** Count numberText **/
            drawingContext.DrawText(new FormattedText(
            GetBadgeContent(AdornedElement) ?? "",
            System.Globalization.CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            new Typeface(SystemFonts.CaptionFontFamily, SystemFonts.CaptionFontStyle, SystemFonts.CaptionFontWeight, FontStretches.UltraExpanded),
            BADGE_COUNT_FONTSIZE,
            GetBadgeForeground(AdornedElement),
            VisualTreeHelper.GetDpi(this).PixelsPerDip),
            new Point(area.TopRight.X, BADGE_MARGIN_HALFSIZE));
        }

        /// <summary>
        /// Returns the found resource brush, or the given fallback when the lookup gave null.
        /// </summary>
        private Brush GetResourceBrush(Brush resource, SolidColorBrush fallback)
        {
            return resource != null ? resource : fallback;
        }
    }
}
