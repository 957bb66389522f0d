/*
 * Draws a labelled ribbon in the top-right corner of any element whose attached Active property is
 * set to true. Attached properties hold the ribbon's text, padding, overflow, top margin and three
 * brushes, all read back from the adorned element at render time. Turning Active on adds a
 * RibbonAdorner to the element's adorner layer, waiting for the element's Loaded event if it is
 * not loaded yet. While Active is true, a change to any ribbon property or to the element's
 * visibility removes every RibbonAdorner from the element and adds a new one. Each adorner fills
 * in brushes that are still null when it loads, then draws the background rectangle, the text and
 * a small triangular shadow under the part that sticks out past the element's right edge.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace DentalGUIHelper
{
    /// <summary>
    /// Describes an Adorner to be used to display a Ribbon in the corner of an element
    /// </summary>
    public class RibbonAdorner : Adorner
    {
        #region #### PRIVATE REGION ####

        #region ==== CONSTANTS ====
        /// <summary>
        /// Default for the RibbonOverflow property: how many pixels the ribbon extends past the
        /// adorned element's right edge, which is also the width of the shadow triangle.
        /// </summary>
        private const Double RIBBON_OVERFLOW = 8;
        /// <summary>
        /// Extra depth added to the lowest point of the shadow triangle in OnRender.
        /// </summary>
        private const Double SHADOW_HEIGHT = 5;
        #endregion ==== CONSTANTS ====

        #region ==== VARIABLES ====
        /// <summary>
        /// Font size used for the drawn text; the constructor replaces the 12 with the
        /// NormalFontSize resource when that lookup finds a Double.
        /// </summary>
        private Double _ribbonFontSize = 12;
        #endregion ==== VARIABLES ====

        #endregion #### PRIVATE REGION ####

        #region #### CONSTRUCTORS ####

        /// <summary>
        /// Initializes a new instance of the <see cref="RibbonAdorner"/> class.
        /// </summary>
        /// <param name="host">The host.</param>
        public RibbonAdorner(UIElement host)
            : base(host)
        {
            // Not Hit-Test visible
            this.IsHitTestVisible = false;

            //BINDINGS

            // Visibility to Adorned Element
            Binding visualBinding = new Binding("IsVisible");
            // The source is the adorned element, so the ribbon shows and hides with its host;
            // BooleanToVisibilityConverter maps false to Collapsed.
            visualBinding.Source = this.AdornedElement;
            visualBinding.Converter = new BooleanToVisibilityConverter();
            this.SetBinding(VisibilityProperty, visualBinding);
            
            // Removing the handler before adding it means the handler is attached exactly once.
            this.Loaded -= RibbonAdorner_Loaded;
            this.Loaded += RibbonAdorner_Loaded;

            // set the FontSize, if available from the main appResource
            if (this.TryFindResource("NormalFontSize") is Double normalFontSize) this._ribbonFontSize = normalFontSize;
        }
        #endregion #### CONSTRUCTORS ####

        // -------------- RIBBON LOADED --> SET COLORS
        /// <summary>
        /// Sets the default colors
        /// </summary>
        private void RibbonAdorner_Loaded(Object sender, RoutedEventArgs e)
        {
            // Each brush is filled only while it is still null, so a brush set on the element
            // explicitly is kept. Setting it here fires RibbonAdornerOnPropertyChanged, which
            // replaces this adorner; the new adorner's Loaded handler then finds the brush set, so
            // this does not loop.
            if (RibbonAdorner.GetRibbonBackground(this.AdornedElement) == null)
                RibbonAdorner.SetRibbonBackground(this.AdornedElement, 
                    GetResourceBrush(this.TryFindResource("SolverenRibbonBackgroundColor") as Brush, Brushes.Orange));

            // Same pattern for the text brush, with white as the fallback.
            if (RibbonAdorner.GetRibbonForeground(this.AdornedElement) == null)
                RibbonAdorner.SetRibbonForeground(this.AdornedElement, 
                    GetResourceBrush(this.TryFindResource("SolverenRibbonForegroundColor") as Brush, Brushes.White));

            // Same pattern for the shadow brush. OnRender uses this brush only if it is a
            // SolidColorBrush.
            if (RibbonAdorner.GetRibbonShadow(this.AdornedElement) == null)
                RibbonAdorner.SetRibbonShadow(this.AdornedElement, 
                    GetResourceBrush(this.TryFindResource("SolverenRibbonShadowColor") as Brush, Brushes.DarkOrange));
        }

        // -------------- GETTERS AND SETTERS

        #region ==== RIBBON TEXT ====
        /// <summary>
        /// Text to be shown in the Ribbon
        /// </summary>
        public static readonly DependencyProperty RibbonTextProperty 
            = DependencyProperty.RegisterAttached("RibbonText", typeof(String), typeof(RibbonAdorner), 
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender) 
                { PropertyChangedCallback = RibbonAdornerOnPropertyChanged });

        /// <summary>
        /// Reads the ribbon text from the adorned element. The registered default is an empty
        /// string.
        /// </summary>
        public static String GetRibbonText(DependencyObject obj)
        {
            return (String) obj.GetValue(RibbonTextProperty);
        }
        /// <summary>
        /// Setting the text while Active is true rebuilds the adorner through
        /// RibbonAdornerOnPropertyChanged.
        /// </summary>
        [Description("Text is shown inside the ribbon")]
        public static void SetRibbonText(DependencyObject obj, String value)
        {
            obj.SetValue(RibbonTextProperty, value);
        }
        #endregion ==== RIBBON TEXT ====

        #region ==== RIBBON PADDING ====
        /// <summary>
        /// Padding of the Ribbon text
        /// </summary>
        public static readonly DependencyProperty RibbonPaddingProperty
            = DependencyProperty.RegisterAttached("RibbonPadding", typeof(Thickness), typeof(RibbonAdorner),
                new FrameworkPropertyMetadata(new Thickness(4), FrameworkPropertyMetadataOptions.AffectsRender) 
                { PropertyChangedCallback = RibbonAdornerOnPropertyChanged });
        /// <summary>
        /// Default is 4 on every side. Left and right padding are added to the ribbon width, top
        /// and bottom padding to its height, and the left padding also offsets the text inside the
        /// rectangle.
        /// </summary>
        public static Thickness GetRibbonPadding(DependencyObject obj)
        {
            return (Thickness)obj.GetValue(RibbonPaddingProperty);
        }
        public static void SetRibbonPadding(DependencyObject obj, Thickness value)
        {
            obj.SetValue(RibbonPaddingProperty, value);
        }
        #endregion ==== RIBBON PADDING ====

        #region ==== RIBBON OVERFLOW ====
        /// <summary>
        /// the Part of the ribbon the will overflow the host element
        /// </summary>
        public static readonly DependencyProperty RibbonOverflowProperty
            = DependencyProperty.RegisterAttached("RibbonOverflow", typeof(Double), typeof(RibbonAdorner),
                new FrameworkPropertyMetadata(RIBBON_OVERFLOW, FrameworkPropertyMetadataOptions.AffectsRender) 
                { PropertyChangedCallback = RibbonAdornerOnPropertyChanged });
        /// <summary>
        /// Default is RIBBON_OVERFLOW (8). The value is added to the ribbon width and then added
        /// back to the rectangle's left edge, so the text area stays inside the element and only
        /// this many pixels stick out past the right edge.
        /// </summary>
        public static Double GetRibbonOverflow(DependencyObject obj)
        {
            return (Double)obj.GetValue(RibbonOverflowProperty);
        }
        public static void SetRibbonOverflow(DependencyObject obj, Double value)
        {
            obj.SetValue(RibbonOverflowProperty, value);
        }
        #endregion ==== RIBBON OVERFLOW ====

        #region ==== RIBBON TOP-MARGIN ====
        /// <summary>
        /// the top margin of the ribbon 
        /// </summary>
        public static readonly DependencyProperty RibbonTopMarginProperty
            = DependencyProperty.RegisterAttached("RibbonTopMargin", typeof(Double), typeof(RibbonAdorner),
                new FrameworkPropertyMetadata(4d, FrameworkPropertyMetadataOptions.AffectsRender)
                { PropertyChangedCallback = RibbonAdornerOnPropertyChanged });
        /// <summary>
        /// Default is 4. It is the y position of the ribbon rectangle's top, and it shifts the text
        /// and shadow down by the same amount.
        /// </summary>
        public static Double GetRibbonTopMargin(DependencyObject obj)
        {
            return (Double)obj.GetValue(RibbonTopMarginProperty);
        }
        public static void SetRibbonTopMargin(DependencyObject obj, Double value)
        {
            obj.SetValue(RibbonTopMarginProperty, value);
        }
        #endregion ==== RIBBON TOP-MARGIN ====

        #region ==== RIBBON BACKGROUND ====
        /// <summary>
        /// Background brush of the Ribbon / default Orange
        /// </summary>
        public static readonly DependencyProperty RibbonBackgroundProperty
            = DependencyProperty.RegisterAttached("RibbonBackground", typeof(Brush), typeof(RibbonAdorner),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender)
                { PropertyChangedCallback = RibbonAdornerOnPropertyChanged });
        /// <summary>
        /// The registered default is null; RibbonAdorner_Loaded replaces null with a resource brush
        /// or orange.
        /// </summary>
        public static Brush GetRibbonBackground(DependencyObject obj)
        {
            return (Brush)obj.GetValue(RibbonBackgroundProperty);
        }
        [Description("Default background is SolverenRibbonBackgroundColor / Orange")]
        public static void SetRibbonBackground(DependencyObject obj, Brush value)
        {
            obj.SetValue(RibbonBackgroundProperty, value);
        }
        #endregion ==== RIBBON BACKGROUND ====

        #region ==== RIBBON FOREGROUND ====
        /// <summary>
        /// Foreground brush of the Ribbon / White
        /// </summary>
        public static readonly DependencyProperty RibbonForegroundProperty
            = DependencyProperty.RegisterAttached("RibbonForeground", typeof(Brush), typeof(RibbonAdorner),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender)
                { PropertyChangedCallback = RibbonAdornerOnPropertyChanged });
        public static Brush GetRibbonForeground(DependencyObject obj)
        {
            return (Brush)obj.GetValue(RibbonForegroundProperty);
        }
        [Description("Default foreground is SolverenRibbonForegroundColor / White")]
        public static void SetRibbonForeground(DependencyObject obj, Brush value)
        {
            obj.SetValue(RibbonForegroundProperty, value);
        }
        #endregion ==== RIBBON FOREGROUND ====

        #region ==== RIBBON SHADOW ====
        /// <summary>
        /// Shadow brush of the Ribbon / DarkOrange
        /// </summary>
        public static readonly DependencyProperty RibbonShadowProperty
            = DependencyProperty.RegisterAttached("RibbonShadow", typeof(Brush), typeof(RibbonAdorner),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender) 
                { PropertyChangedCallback = RibbonAdornerOnPropertyChanged });
        /// <summary>
        /// The registered default is null; RibbonAdorner_Loaded replaces null with a resource brush
        /// or dark orange.
        /// </summary>
        public static Brush GetRibbonShadow(DependencyObject obj)
        {
            return (Brush)obj.GetValue(RibbonShadowProperty);
        }
        [Description("Default shadow is SolverenRibbonShadowColor / DarkOrange")]
        public static void SetRibbonShadow(DependencyObject obj, Brush value)
        {
            obj.SetValue(RibbonShadowProperty, value);
        }
        #endregion ==== RIBBON SHADOW ====

        // -------------- ON PROPERTY CHANGED / LOADED / RENDER
        private static void RibbonAdornerOnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Callback shared by every ribbon property and by visibility changes. It only acts on
            // FrameworkElements.
            if (d is not FrameworkElement frameworkElement) return;
            // While the ribbon is inactive, property changes are only stored. They take effect
            // when Active turns true and AddRibbon creates an adorner.
            if (!GetActive(d)) return;
            // Removes and then adds, so the element always ends up with one new RibbonAdorner that
            // reads the current property values.
            RemoveRibbon(frameworkElement);
            AddRibbonAdorner(frameworkElement);
        }

        #region ==== ACTIVE PROPERTY ====
        /// <summary>
        /// Determines if the Ribbon is active
        /// </summary>
        public static readonly DependencyProperty ActiveProperty
            = DependencyProperty.RegisterAttached("Active", typeof(bool), typeof(RibbonAdorner),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender) 
                { DefaultValue = false, PropertyChangedCallback = AdornerActive_PropertyChanged });
        /// <summary>
        /// Default false: no adorner exists until this is set to true on an element.
        /// </summary>
        public static bool GetActive(DependencyObject obj)
        {
            return (bool)obj.GetValue(ActiveProperty);
        }
        [Description("Ribbon is only shown when it is set to active")]
        public static void SetActive(DependencyObject obj, bool value)
        {
            obj.SetValue(ActiveProperty, value);
        }

        // -------------- ACTIVE CHANGED
        private static void AdornerActive_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            // The new value is read before the type check; a non-FrameworkElement target is then
            // ignored.
            bool active = (bool) e.NewValue;
            if (d is not FrameworkElement frameworkElement) return;
            // Returns early when the value did not change.
            if (active == (bool) e.OldValue) return;

            if (active)
            {
                // An element that is not loaded may not have an adorner layer yet, so adding the
                // ribbon is postponed to its Loaded event.
                if (!frameworkElement.IsLoaded)
                {
                    // Removing the handler before adding it stops repeated activations before load
                    // from attaching it more than once.
                    frameworkElement.Loaded -= RibbonAdornerActive_Loaded;
                    frameworkElement.Loaded += RibbonAdornerActive_Loaded;
                    return;
                }
                AddRibbon(frameworkElement);
            }
            else
            {
                RemoveRibbon(frameworkElement);
            }
        }

        /// <summary>
        /// Runs at most once per postponed activation, because it detaches itself first. It checks
        /// Active again, because Active may have been turned off before the element loaded.
        /// </summary>
        private static void RibbonAdornerActive_Loaded(Object sender, RoutedEventArgs e)
        {
            if (sender is not FrameworkElement frameworkElement) return;
            frameworkElement.Loaded -= RibbonAdornerActive_Loaded;

            if (GetActive(frameworkElement) == true)
                AddRibbon(frameworkElement);
            else
                RemoveRibbon(frameworkElement);
        }
        #endregion ==== ACTIVE PROPERTY ====

        /// <summary>
        /// Adds the Ribbon to the controll
        /// </summary>
        /// <param name="frameworkElement">Element to add the ribbon to</param>
        private static void AddRibbon(FrameworkElement frameworkElement)
        {
            // Removing the handler before adding it means repeated activations leave one
            // visibility handler. The handler stays attached after deactivation, but then does
            // nothing, because RibbonAdornerOnPropertyChanged checks Active.
            frameworkElement.IsVisibleChanged -= AddRibbon_IsVisibleChanged;
            frameworkElement.IsVisibleChanged += AddRibbon_IsVisibleChanged;
            AddRibbonAdorner(frameworkElement);
        }

        /// <summary>
        /// Creates and attaches one adorner without removing existing ones. Callers that may
        /// already have an adorner call RemoveRibbon first.
        /// </summary>
        private static void AddRibbonAdorner(FrameworkElement frameworkElement)
        {
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(frameworkElement);
            // When no adorner layer is found above the element, nothing is added and no error is
            // raised.
            if (adornerLayer == null)
                return;
            RibbonAdorner ribbonAdorner = new(frameworkElement);
            adornerLayer.Add(ribbonAdorner);
        }

        /// <summary>
        /// Sends a visibility change through the same rebuild path as a property change. The event
        /// args are passed on but are not read there.
        /// </summary>
        private static void AddRibbon_IsVisibleChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is not FrameworkElement frameworkElement) return;
            RibbonAdornerOnPropertyChanged(frameworkElement, e);
        }

        /// <summary>
        /// Removes the Ribbon to the controll
        /// </summary>
        /// <param name="frameworkElement">Element to remove from</param>
        private static void RemoveRibbon(FrameworkElement frameworkElement)
        {
            // Does nothing when the element has no adorner layer.
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(frameworkElement);
            if (adornerLayer == null) return;
            // GetAdorners returns null when the element has no adorners at all.
            Adorner[] adorners = adornerLayer.GetAdorners(frameworkElement);
            if (adorners == null) return;

            //Remove all RibbonAdorners from the Element
            foreach (Adorner adorner in adorners)
            {
                // Only RibbonAdorners are removed, so adorners of other types on the same element
                // stay. Duplicates, if any exist, are all removed.
                if (adorner is RibbonAdorner)
                    adornerLayer.Remove(adorner);
            }
        }

        // -------------- DRAWING BEHAVIOUR
        protected override void OnRender(DrawingContext drawingContext)
        {
            // calculate Dimensions of the actual bounds :
            Rect adornedElementRect = new Rect(this.AdornedElement.RenderSize);

            // Colors / Pens
            Brush ribbonBackgroundBrush = RibbonAdorner.GetRibbonBackground(this.AdornedElement);
            // The "as" cast gives null for any brush that is not a SolidColorBrush, and a null
            // brush leaves the shadow triangle unfilled.
            SolidColorBrush ribbonShadowBrush = RibbonAdorner.GetRibbonShadow(this.AdornedElement) as SolidColorBrush;

            // A zero-width transparent pen is passed wherever a pen is required, so no outline is
            // drawn.
            Pen invisiblePen = new Pen(new SolidColorBrush(Colors.Transparent), 0);

            //Calculate the Text-Size
            TextBlock textBlock = new TextBlock(); // to get to default style-TextBlock
            // Text size is measured against a new TextBlock. The width and height drive every
            // later position, and the same string (or an empty one if null) is drawn below.
            Size textSize = UIHelper.MeasureString(RibbonAdorner.GetRibbonText(this.AdornedElement), textBlock);

            // calculate the Ribbon bounds
            double ribbonWidth = textSize.Width + RibbonAdorner.GetRibbonOverflow(this.AdornedElement) 
                                 + RibbonAdorner.GetRibbonPadding(this.AdornedElement).Left 
                                 + RibbonAdorner.GetRibbonPadding(this.AdornedElement).Right;
            // Worked example: text 40x16, padding 4, overflow 8 and an element 200 wide give width
            // 40+8+4+4=56 and height 16+4+4=24. The rectangle then starts at x=200-56+8=152 and
            // ends at 208, which is 8 px past the right edge, with y at the top margin of 4.
            double ribbonHeight = textSize.Height 
                                  + RibbonAdorner.GetRibbonPadding(this.AdornedElement).Top 
                                  + RibbonAdorner.GetRibbonPadding(this.AdornedElement).Bottom;
            
            // Uses the application's MaterialDesignFont resource when it is a FontFamily,
            // otherwise the system caption font. The style and weight always come from the caption
            // font.
            var tf = new Typeface(Application.Current.Resources["MaterialDesignFont"] as FontFamily ?? SystemFonts.CaptionFontFamily, SystemFonts.CaptionFontStyle, SystemFonts.CaptionFontWeight, FontStretches.UltraExpanded);

            // DRAW RIBBON
            drawingContext.DrawRectangle(ribbonBackgroundBrush, invisiblePen,
                new Rect(new Point(adornedElementRect.TopRight.X - ribbonWidth 
                                   + RibbonAdorner.GetRibbonOverflow(this.AdornedElement), 
                         RibbonAdorner.GetRibbonTopMargin(this.AdornedElement)), new Size(ribbonWidth, ribbonHeight)));
            // DRAW TEXT
            drawingContext.DrawText(
                new FormattedText(RibbonAdorner.GetRibbonText(this.AdornedElement) ?? String.Empty,
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight, 
                    tf, 
                    _ribbonFontSize,
                    RibbonAdorner.GetRibbonForeground(this.AdornedElement),
                    VisualTreeHelper.GetDpi(this).PixelsPerDip),
                new Point(
                    adornedElementRect.TopRight.X - ribbonWidth 
                    + RibbonAdorner.GetRibbonOverflow(this.AdornedElement) 
                    + RibbonAdorner.GetRibbonPadding(this.AdornedElement).Left, 
                    ribbonHeight / 2 - (textSize.Height / 2)
                        + RibbonAdorner.GetRibbonTopMargin(this.AdornedElement))
            );

            // Shadow 
            var rightSidePos = adornedElementRect.TopRight.X;

            // Triangle under the overflowing strip. With the example above (top margin 4), it runs
            // from (200, 28) right to (208, 28), down to (200, 24+5+8+4=41) and back to (200, 28).
            var path = new PathGeometry(new[]
            {
                new PathFigure(new Point(rightSidePos, ribbonHeight + RibbonAdorner.GetRibbonTopMargin(this.AdornedElement)), new PathSegment[]
                {
                    // to the right
                    new LineSegment(new Point(rightSidePos + RibbonAdorner.GetRibbonOverflow(this.AdornedElement),
                        ribbonHeight + RibbonAdorner.GetRibbonTopMargin(this.AdornedElement)), true),
                    // to the bottom
                    new LineSegment(new Point(rightSidePos,
                        ribbonHeight + SHADOW_HEIGHT + RibbonAdorner.GetRibbonPadding(this.AdornedElement).Bottom
                            + RibbonAdorner.GetRibbonPadding(this.AdornedElement).Top
                            + RibbonAdorner.GetRibbonTopMargin(this.AdornedElement)), true),
                    // back to the start
                    new LineSegment(new Point(rightSidePos,
                        ribbonHeight + RibbonAdorner.GetRibbonTopMargin(this.AdornedElement)), true),
                }, true)
            });
            
            // shadow
            drawingContext.DrawGeometry(ribbonShadowBrush, invisiblePen, path);
        }

        /// <summary>
        /// Gets the resource brush or creates one, if we can't find the theme brush
        /// </summary>
        /// <param name="resource">The resource to to check or cast</param>
        /// <param name="fallback">the brush to use, if we can not find the resource</param>
        private Brush GetResourceBrush(Brush resource, SolidColorBrush fallback)
        {
            // Returns the resource brush found by TryFindResource, or the fixed fallback color
            // when the lookup found no Brush.
            if (resource == null)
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
