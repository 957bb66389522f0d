using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;


namespace DentalGUIHelper
{
    /// <summary>
    /// Adorner which displays a status indicator for the affected element
    /// </summary>
    public class StatusIndicatorAdorner : Adorner
    {
        #region Private Fields

        private const double DEFAULT_ICON_SIZE = 24.0;
        private const double DEFAULT_ICON_HALFSIZE = 12.0;
        private const double ICON_MARGIN = 2.0;
        private const double DEFAULT_SIZE_FACTOR = 0.4;
        private const double DEFAULT_MARGIN_SIZE_FACTOR = 0.3;
        private const double MIN_SIZE = 12.0;

        #endregion Private Fields

        #region Private Static Fields

        /// <summary>
        /// This flag records whether the current OpacityMask belongs to this adorner, so removal
        /// clears only masks that it created itself.
        /// </summary>
        private static readonly DependencyProperty IsUsingCustomMaskProperty = DependencyProperty.RegisterAttached(nameof(IsUsingCustomMask), typeof(bool), typeof(StatusIndicatorAdorner), new PropertyMetadata(false));

        public static readonly DependencyProperty IconMarginProperty = DependencyProperty.RegisterAttached(nameof(IconMargin), typeof(double?), typeof(StatusIndicatorAdorner), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(RefreshStatusIndicatorOnPropertyChanged)));

        public static readonly DependencyProperty ContentTypeProperty = DependencyProperty.RegisterAttached(nameof(ContentType), typeof(ContentType), typeof(StatusIndicatorAdorner), new FrameworkPropertyMetadata(ContentType.Checkmark, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(RefreshStatusIndicatorOnPropertyChanged)));

        public static readonly DependencyProperty IndicatorHorizontalAlignmentProperty = DependencyProperty.RegisterAttached(nameof(IndicatorHorizontalAlignment), typeof(HorizontalAlignment), typeof(StatusIndicatorAdorner), new FrameworkPropertyMetadata(HorizontalAlignment.Right, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(RefreshStatusIndicatorOnPropertyChanged)));

        public static readonly DependencyProperty IndicatorVerticalAlignmentProperty = DependencyProperty.RegisterAttached(nameof(IndicatorVerticalAlignment), typeof(VerticalAlignment), typeof(StatusIndicatorAdorner), new FrameworkPropertyMetadata(VerticalAlignment.Bottom, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(RefreshStatusIndicatorOnPropertyChanged)));

        public static readonly DependencyProperty ActiveProperty = DependencyProperty.RegisterAttached(nameof(Active), typeof(bool), typeof(StatusIndicatorAdorner), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender)
        {

            DefaultValue = false,
            PropertyChangedCallback = new PropertyChangedCallback(StatusIndicatorAdornerActive_PropertyChanged)
        });

        public static readonly DependencyProperty SizeProperty = DependencyProperty.RegisterAttached(nameof(Size), typeof(double?), typeof(StatusIndicatorAdorner), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(RefreshStatusIndicatorOnPropertyChanged)));

        #endregion Private Static Fields

        #region Enumerations

        public enum ContentType
        {
            Checkmark, Warning, Error, Question, Info, InfoAccent, Lock
        }

        #endregion

        #region Public Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="host">The adorned element</param>
        public StatusIndicatorAdorner(UIElement host) : base(host)
        {
            // Input passes through the badge to the control underneath.
            IsHitTestVisible = false;

            //Bind to the host visibility to make sure we're always in a valid state
            Binding visibilityBinding = new Binding("IsVisible");
            visibilityBinding.Source = AdornedElement;
            visibilityBinding.Converter = new BooleanToVisibilityConverter();
            // The adorner follows the host's visibility, so a hidden control doesn't leave a
            // floating badge behind.
            SetBinding(VisibilityProperty, visibilityBinding);

        }
        #endregion Public Constructors

        #region Public Static Methods

        /// <summary>
        /// Returns boolean value indicating if the Opacity Mask on the target element is
        /// being customized by the StatusIndicatorAdorner.
        /// </summary>
        private static bool GetIsUsingCustomMask(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsUsingCustomMaskProperty);
        }

        /// <summary>
        /// Updates the value indicating if the Opacity Mask on the target element is currently
        /// being customized by the StatusIndicatorAdorner.
        /// </summary>
        private static void SetIsUsingCustomMask(DependencyObject obj, bool value)
        {
            obj.SetValue(IsUsingCustomMaskProperty, value);
        }

        /// <summary>
        /// Gets the margin to be applied on the mask used on hiding the bits on the target control.
        /// </summary>
        public static double? GetIconMargin(DependencyObject obj)
        {
            return (double?)obj.GetValue(IconMarginProperty);
        }

        /// <summary>
        /// Sets the margin to be applied on the mask used on hiding the bits on the target control.
        /// Default value = 0.3 of target control area size.
        /// </summary>
        public static void SetIconMargin(DependencyObject obj, double? value)
        {
            obj.SetValue(IconMarginProperty, value);
        }

        /// <summary>
        /// Gets the indicator type displayed by the StatusIndicatorAdorner.
        /// </summary>
        public static ContentType GetContentType(DependencyObject obj)
        {
            return (ContentType)obj.GetValue(ContentTypeProperty);
        }

        /// <summary>
        /// Sets the indicator type to be displayed by the StatusIndicatorAdorner.
        /// </summary>
        public static void SetContentType(DependencyObject obj, ContentType value)
        {
            obj.SetValue(ContentTypeProperty, value);
        }

        /// <summary>
        /// Gets the desired horizontal alignment of the StatusIndicatorAdorner.
        /// </summary>
        public static HorizontalAlignment GetIndicatorHorizontalAlignment(DependencyObject obj)
        {
            return (HorizontalAlignment)obj.GetValue(IndicatorHorizontalAlignmentProperty);
        }

        /// <summary>
        /// Sets the desired horizontal alignment of the StatusIndicatorAdorner.
        /// </summary>
        public static void SetIndicatorHorizontalAlignment(DependencyObject obj, HorizontalAlignment value)
        {
            obj.SetValue(IndicatorHorizontalAlignmentProperty, value);
        }

        /// <summary>
        /// Gets the desired vertical alignment of the StatusIndicatorAdorner.
        /// </summary>
        public static VerticalAlignment GetIndicatorVerticalAlignment(DependencyObject obj)
        {
            return (VerticalAlignment)obj.GetValue(IndicatorVerticalAlignmentProperty);
        }

        /// <summary>
        /// Sets the desired vertical alignment of the StatusIndicatorAdorner.
        /// </summary>
        public static void SetIndicatorVerticalAlignment(DependencyObject obj, VerticalAlignment value)
        {
            obj.SetValue(IndicatorVerticalAlignmentProperty, value);
        }

        /// <summary>
        /// Refresh status indicator if it was active already.
        /// </summary>
        private static void RefreshStatusIndicatorOnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement frameworkElement = d as FrameworkElement;
            if (frameworkElement == null)
                return;

            // Every property change tears the adorner down and rebuilds it, because OnRender reads
            // the attached properties only when it renders. Removing first also keeps the layer
            // from holding two badges.
            StatusIndicatorAdorner.RemoveStatusIndicator(frameworkElement);
            if (StatusIndicatorAdorner.GetActive(d))
                StatusIndicatorAdorner.AddStatusIndicatorAdorner(frameworkElement);
        }
        /// <summary>
        /// Gets a boolean indicating if the StatusIndicatorAdorner is active in the current
        /// control.
        /// </summary>
        public static bool GetActive(DependencyObject obj)
        {
            return (bool)obj.GetValue(ActiveProperty);
        }

        /// <summary>
        /// Sets a boolean indicating if the StatusIndicatorAdorner is active in the current
        /// control.
        /// </summary>
        public static void SetActive(DependencyObject obj, bool value)
        {
            obj.SetValue(ActiveProperty, value);
        }

        /// <summary>
        /// Actions taken when the StatusIndicatorAdorner activation state is changed.
        /// </summary>
        private static void StatusIndicatorAdornerActive_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool newValue = (bool)e.NewValue;
            FrameworkElement frameworkElement = d as FrameworkElement;

            // Changes that don't actually change the value, or targets that are not
            // FrameworkElements, are ignored.
            if (frameworkElement == null || newValue == (bool)e.OldValue)
                return;

            if (newValue)
            {
                //The StatusIndicatorAdorner can only be created on loaded controls
                if (!frameworkElement.IsLoaded)
                {
                    //In case the Active property was set programmatically we need to ensure the Visibility
                    //binding is made only once the framework element is loaded
                    frameworkElement.Loaded -= new RoutedEventHandler(StatusIndicatorAdornerActive_Loaded);
                    frameworkElement.Loaded += new RoutedEventHandler(StatusIndicatorAdornerActive_Loaded);
                }
                else
                {
                    AddStatusIndicator(frameworkElement);
                }
            }
            else
            {
                RemoveStatusIndicator(frameworkElement);
            }
        }

        /// <summary>
        /// Gets the size of the StatusIndicatorAdorner
        /// </summary>
        public static double? GetSize(DependencyObject obj)
        {
            return (double?)obj.GetValue(SizeProperty);
        }

        /// <summary>
        /// Sets the size of the StatusIndicatorAdorner
        /// </summary>
        public static void SetSize(DependencyObject obj, double? value)
        {
            obj.SetValue(SizeProperty, value);
        }
        #endregion Public Static Methods

        #region Private Static Methods

        /// <summary>
        /// Actions to be taken once the target control is loaded and the StatusIndicatorAdorner
        /// can be added to it.
        /// </summary>
        private static void StatusIndicatorAdornerActive_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement frameworkElement = sender as FrameworkElement;

            if (frameworkElement == null)
                return;

            // This is a one-shot handler. Active is read again here because it may have been
            // cleared before the element loaded.
            frameworkElement.Loaded -= new RoutedEventHandler(StatusIndicatorAdornerActive_Loaded);
            if (StatusIndicatorAdorner.GetActive(frameworkElement))
                StatusIndicatorAdorner.AddStatusIndicator(frameworkElement);
            else
                StatusIndicatorAdorner.RemoveStatusIndicator(frameworkElement);
        }

        /// <summary>
        /// Adds the StatusIndicatorAdorner to the adorned element.
        /// </summary>
        private static void AddStatusIndicator(FrameworkElement frameworkElement)
        {
            // The handler is removed and then added again, so calling this more than once leaves
            // exactly one subscription.
            frameworkElement.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(StatusIndicatorAdorner.AddStatusIndicator_IsVisibleChanged);
            frameworkElement.IsVisibleChanged += new DependencyPropertyChangedEventHandler(StatusIndicatorAdorner.AddStatusIndicator_IsVisibleChanged);
            StatusIndicatorAdorner.AddStatusIndicatorAdorner(frameworkElement);
        }

        /// <summary>
        /// Actions to be taken in order to add the StatusIndicatorAdorner to the adorned element.
        /// </summary>
        private static void AddStatusIndicatorAdorner(FrameworkElement frameworkElement)
        {
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(frameworkElement);
            // Without an adorner layer nothing is added, and no SizeChanged handler or mask is set
            // up either.
            if (adornerLayer == null)
                return;

            StatusIndicatorAdorner statusIndicator = new StatusIndicatorAdorner(frameworkElement);


            adornerLayer.Add(statusIndicator);
            frameworkElement.SizeChanged -= new SizeChangedEventHandler(CheckmarkAdornerAddMarginMask_SizeChanged);
            frameworkElement.SizeChanged += new SizeChangedEventHandler(CheckmarkAdornerAddMarginMask_SizeChanged);

            // Before the first measure, ActualWidth and ActualHeight are not valid yet. The mask
            // is then built by the SizeChanged handler once layout runs.
            if (frameworkElement.IsMeasureValid)
            {
                AddMarginMask(frameworkElement);
            }
        }

        /// <summary>
        /// Refreshes the adorned element by removing the StatusIndicatorAdorner in case it's not visible, or adding
        /// the StatusIndicatorAdorner in case it's visible and it was not visible before.
        /// </summary>
        private static void AddStatusIndicator_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement frameworkElement = sender as FrameworkElement;

            if (frameworkElement == null)
                return;

            // This goes through the refresh path, so the adorner is rebuilt whenever visibility
            // changes. It removes the badge when hidden and re-adds it while Active is still set.
            StatusIndicatorAdorner.RefreshStatusIndicatorOnPropertyChanged(frameworkElement, e);
        }

        /// <summary>
        /// Refreshes the adorned element so that the margin mask stays proportional with its size.
        /// </summary>
        private static void CheckmarkAdornerAddMarginMask_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            FrameworkElement frameworkElement = sender as FrameworkElement;

            if (frameworkElement == null)
                return;

            // The mask is built from a fixed-size rectangle, so it has to be rebuilt on every
            // resize; it does not scale on its own.
            RemoveMarginMask(frameworkElement);
            AddMarginMask(frameworkElement);
        }

        /// <summary>
        /// Adds mask to the specific frameworkElement, so that the area corresponding to the 
        /// StatusIndicatorAdorner is 'cleaned up' and does not create nasty overlaps. To achieve
        /// it, the <see cref="GeometryGroup"/> was used in the mask.
        /// </summary>
        private static void AddMarginMask(FrameworkElement frameworkElement)
        {
            var margin = StatusIndicatorAdorner.GetIconMargin(frameworkElement);
            // Any OpacityMask that is already present is left untouched, and IsUsingCustomMask
            // stays false. The badge then draws over the control without a hole, and
            // RemoveMarginMask will not clear someone else's mask.
            if (frameworkElement.OpacityMask != null)
                return;

            StatusIndicatorAdorner.SetIsUsingCustomMask(frameworkElement, true);

            RectangleGeometry whiteArea = new RectangleGeometry(new Rect(new Size(frameworkElement.ActualWidth, frameworkElement.ActualHeight)));

            double radius = GetRadius(frameworkElement);
            double icon = GetFinalIconMargin(frameworkElement);
            // The hole is larger than the badge by the icon margin, which leaves a visible ring
            // between the badge and the control content.
            EllipseGeometry emptyCircle = new EllipseGeometry(GetCircleCenter(frameworkElement), radius + icon, radius + icon);

            GeometryGroup group = new GeometryGroup();
            // EvenOdd makes the area where the circle overlaps the rectangle unfilled. White then
            // only covers the part of the rectangle outside the circle, so the control is
            // transparent under the badge.
            group.FillRule = FillRule.EvenOdd;
            group.Children.Add(whiteArea);
            group.Children.Add(emptyCircle);

            GeometryDrawing drawing = new GeometryDrawing() { Brush = Brushes.White, Geometry = group };
            // Stretch None, anchored top-left, keeps mask coordinates in element pixels. A
            // stretched brush would resize the geometry to its bounds and move the hole.
            frameworkElement.OpacityMask = new DrawingBrush() { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Top, Drawing = drawing };
        }

        /// <summary>
        /// Removes the StatusIndicatorAdorner from the adorned element.
        /// </summary>
        private static void RemoveStatusIndicator(FrameworkElement frameworkElement)
        {
            // The mask is cleared before the adorner layer is looked up, so it is removed even
            // when no layer exists.
            StatusIndicatorAdorner.RemoveMarginMask(frameworkElement);
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(frameworkElement);
            if (adornerLayer == null)
                return;

            Adorner[] adorners = adornerLayer.GetAdorners(frameworkElement);
            if (adorners == null)
                return;

            // All StatusIndicatorAdorner instances on the element are removed, covering
            // duplicates. Adorners of other types are left alone.
            for (int i = 0; i < (int)adorners.Length; i++)
            {
                if (adorners[i] is StatusIndicatorAdorner)
                {
                    adornerLayer.Remove(adorners[i]);
                }
            }

            // Removing the handler keeps a later resize from bringing the mask back on an element
            // whose badge has been removed.
            frameworkElement.SizeChanged -= new SizeChangedEventHandler(CheckmarkAdornerAddMarginMask_SizeChanged);
        }

        /// <summary>
        /// If the OpacityMask for the element was customized by the StatusIndicatorAdorner, removes
        /// the opacity mask from the target framework element.
        /// </summary>
        private static void RemoveMarginMask(FrameworkElement frameworkElement)
        {
            if (GetIsUsingCustomMask(frameworkElement))
            {
                // ClearValue restores any inherited or styled OpacityMask instead of setting it to
                // null.
                frameworkElement.ClearValue(FrameworkElement.OpacityMaskProperty);
                frameworkElement.ClearValue(StatusIndicatorAdorner.IsUsingCustomMaskProperty);
            }
        }
        #endregion Private Static Methods

        #region Protected Methods
        /// <summary>
        /// Main adorner method, detects the type of indicator to be displayed and draws it.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            ContentType contentType = GetContentType(AdornedElement);

            //Draw the adorner based on the desired content type
            switch (contentType)
            {

                case ContentType.Checkmark:
                    DrawCheckmark(drawingContext);
                    break;
                case ContentType.Warning:
                    DrawWarning(drawingContext);
                    break;
                case ContentType.Error:
                    DrawError(drawingContext);
                    break;
                case ContentType.Question:
                    DrawQuestion(drawingContext);
                    break;
                case ContentType.Info:
                    DrawInfo(drawingContext);
                    break;
                case ContentType.InfoAccent:
                    DrawInfoAccent(drawingContext);
                    break;
                case ContentType.Lock:
                    DrawLock(drawingContext);
                    break;
            }
        }

        /// <summary>
        /// Adorner actions to be performed when the ContentType is Checkmark.
        /// </summary>
        private void DrawCheckmark(DrawingContext drawingContext)
        {
            //Thanks to https://materialdesignicons.com for all the included icons

            //MaterialDesignIcons.com mdi-check-bold
            string geometryData = "M9,20.42L2.79,14.21L5.62,11.38L9,14.77L18.88,4.88L21.71,7.71L9,20.42Z";

            //The brushes to be used
            Brush brushCircle = GetResourceBrush("PositiveFeedbackBrush", Brushes.YellowGreen);
            Brush brushIcon = GetResourceBrush("MaterialDesignDarkForeground", Brushes.White);

            DrawAdorner(drawingContext, geometryData, brushCircle, brushIcon);
        }

        /// <summary>
        /// Adorner actions to be performed when the ContentType is Warning.
        /// </summary>
        private void DrawWarning(DrawingContext drawingContext)
        {
            //Thanks to https://materialdesignicons.com for all the included icons

            //MaterialDesignIcons.com mdi-exclamation
            string geometryData = "M10 3H14V14H10V3M10 21V17H14V21H10Z";

            Brush brushCircle = GetResourceBrush("MidContrastPrimaryBrush", Brushes.Yellow);
            Brush brushIcon = GetResourceBrush("MidContrastPrimaryForegroundBrush", Brushes.Black);

			DrawAdorner(drawingContext, geometryData, brushCircle, brushIcon);
        }

        /// <summary>
        /// Adorner actions to be performed when the ContentType is Error.
        /// </summary>
        private void DrawError(DrawingContext drawingContext)
        {
            //Thanks to https://materialdesignicons.com for all the included icons

            //MaterialDesignIcons.com mdi-close-thick
            string geometryData = "M20 6.91L17.09 4L12 9.09L6.91 4L4 6.91L9.09 12L4 17.09L6.91 20L12 14.91L17.09 20L20 17.09L14.91 12L20 6.91Z";

            Brush brushCircle = GetResourceBrush("ValidationErrorBrush", Brushes.Red);
            Brush brushIcon = GetResourceBrush("MaterialDesignDarkForeground", Brushes.White);

			DrawAdorner(drawingContext, geometryData, brushCircle, brushIcon);
        }

        /// <summary>
        /// Adorner actions to be performed when the ContentType is Question.
        /// </summary>
        private void DrawQuestion(DrawingContext drawingContext)
        {
            //Thanks to https://materialdesignicons.com for all the included icons

            //MaterialDesignIcons.com mdi-help 
            string geometryData = "M10,19H13V22H10V19M12,2C17.35,2.22 19.68,7.62 16.5,11.67C15.67,12.67 14.33,13.33 13.67,14.17C13,15 13,16 13,17H10C10,15.33 10,13.92 10.67,12.92C11.33,11.92 12.67,11.33 13.5,10.67C15.92,8.43 15.32,5.26 12,5A3,3 0 0,0 9,8H6A6,6 0 0,1 12,2Z";

            Brush brushCircle = GetResourceBrush("MidContrastPrimaryBrush", Brushes.Yellow);
            Brush brushIcon = GetResourceBrush("MidContrastPrimaryForegroundBrush", Brushes.Black);

			DrawAdorner(drawingContext, geometryData, brushCircle, brushIcon);
        }

        /// <summary>
        /// Adorner actions to be performed when the ContentType is Info.
        /// </summary>
        private void DrawInfo(DrawingContext drawingContext)
        {
            //Thanks to https://materialdesignicons.com for all the included icons

            //MaterialDesignIcons.com mdi-information-outline
            string geometryData = "M10 3H14V7H10V3M10 21V10H14V21H10Z";

            Brush brushCircle = GetResourceBrush("MidContrastPrimaryBrush", Brushes.Blue);
            Brush brushIcon = GetResourceBrush("MidContrastPrimaryForegroundBrush", Brushes.White);

			DrawAdorner(drawingContext, geometryData, brushCircle, brushIcon);
        }

        /// <summary>
        /// Adorner actions to be performed when the ContentType is Info with SecondaryAccent color.
        /// </summary>
        private void DrawInfoAccent(DrawingContext drawingContext)
        {
            //Thanks to https://materialdesignicons.com for all the included icons

            //MaterialDesignIcons.com mdi-information-outline
            string geometryData = "M10 3H14V7H10V3M10 21V10H14V21H10Z";

            Brush brushCircle = GetResourceBrush("SecondaryAccentBrush", Brushes.Orange);
            Brush brushIcon = GetResourceBrush("SecondaryAccentForegroundBrush", Brushes.Black);

			DrawAdorner(drawingContext, geometryData, brushCircle, brushIcon);
        }

        /// <summary>
        /// Adorner actions to be performed when the ContentType is Lock.
        /// </summary>
        private void DrawLock(DrawingContext drawingContext)
        {
            //Thanks to https://materialdesignicons.com for all the included icons

            //MaterialDesignIcons.com mdi-lock
            string geometryData = "M12,17A2,2 0 0,0 14,15C14,13.89 13.1,13 12,13A2,2 0 0,0 10,15A2,2 0 0,0 12,17M18,8A2,2 0 0,1 20,10V20A2,2 0 0,1 18,22H6A2,2 0 0,1 4,20V10C4,8.89 4.9,8 6,8H7V6A5,5 0 0,1 12,1A5,5 0 0,1 17,6V8H18M12,3A3,3 0 0,0 9,6V8H15V6A3,3 0 0,0 12,3Z";

            Brush brushCircle = GetResourceBrush("MidContrastPrimaryBrush", Brushes.Yellow);
            Brush brushIcon = GetResourceBrush("MidContrastPrimaryForegroundBrush", Brushes.Black);

			DrawAdorner(drawingContext, geometryData, brushCircle, brushIcon);
        }


		private Brush GetResourceBrush(string resourceKey, SolidColorBrush fallback)
		{
            // The lookup goes through the configuration colors first; the fallback brush is used
            // only when no brush is found.
            if (DentalConfig.ConfigBase.ColorParams.TryGetBrushFromXamlOrConfig( resourceKey, out    var b))
			    return b;

			//We don't have access to an existing Brush resource:
			//This scenario probably means that the Theme resources were not included properly.
			//Let's use a fallback brush to ensure the StatusIndicatorAdorner can be used nonetheless.
			return fallback;
		}

        /// <summary>
        /// Render the adorner with the desired shape, color and size.
        /// </summary>
        /// <param name="drawingContext">The <see cref="DrawingContext"/></param>
        /// <param name="geometryData">The vector geometry data to be drawn</param>
        /// <param name="brushCircle">The <see cref="Brush"/> to be used on the circle</param>
        /// <param name="brushIcon">The <see cref="Brush"/> to be used on the geometry</param>
        private void DrawAdorner(DrawingContext drawingContext, string geometryData, Brush brushCircle, Brush brushIcon)
        {
            GeometryGroup geometryGroup = new GeometryGroup();
            geometryGroup.Children.Add(Geometry.Parse(geometryData));

            //Get the icon size
            double radius = this.GetRadius();
            double iconScale = GetIconScale(radius);

            Point center = GetCircleCenter(AdornedElement);

            TransformGroup transformGroup = new TransformGroup();
            // Scale around the middle of the 24x24 box first, then move that middle onto the
            // circle center; reversing the order would scale the translation too.
            transformGroup.Children.Add(new ScaleTransform(iconScale, iconScale, DEFAULT_ICON_HALFSIZE, DEFAULT_ICON_HALFSIZE));
            transformGroup.Children.Add(new TranslateTransform(center.X - DEFAULT_ICON_HALFSIZE, center.Y - DEFAULT_ICON_HALFSIZE));

            geometryGroup.Transform = transformGroup;

            // A zero-width transparent pen draws fills only, with no outline.
            Pen nopen = new Pen(Brushes.Transparent, 0);
            drawingContext.DrawEllipse(brushCircle, nopen, center, radius, radius);

            drawingContext.DrawGeometry(brushIcon, nopen, geometryGroup);
        }

        /// <summary>
        /// Gets the radius of the StatusIndicatorAdorner circle.
        /// </summary>
        private double GetRadius()
        {
            return GetRadius(this.AdornedElement);
        }

        /// <summary>
        /// Gets the radius of the StatusIndicatorAdorner circle.
        /// </summary>
        private static double GetRadius(UIElement uiElement)
        {
            // A null element gives NaN, and NaN carries through every calculation that uses it.
            if (uiElement == null)
                return Double.NaN;

            return GetRenderSize(uiElement) / 2.0;
        }

        /// <summary>
        /// Gets the scale by which the StatusIndicatorAdorner icon should be scaled.
        /// </summary>
        private static double GetIconScale(double radius)
        {
            //Using DEFAULT_ICON_SIZE = 24, scale on 50% -> diameter = 24, radius = 12, scale = (12 - 2) / 12 (scale to keep 2px of ICON_MARGIN).
            //Using DEFAULT_ICON_SIZE = 16, scale on 50% -> diameter = 16, radius = 8, scale = (8 - 2) / 12 (scale to keep 2px of ICON_MARGIN).
            return (radius - ICON_MARGIN) / DEFAULT_ICON_HALFSIZE;
        }

        /// <summary>
        /// Gets the center for the StatusIndicatorAdorner circle.
        /// </summary>
        private static Point GetCircleCenter(UIElement uiElement)
        {
            if (uiElement == null)
                return new Point(0.0, 0.0);

            double radius = GetRadius(uiElement);
            var horizontalAlignment = GetIndicatorHorizontalAlignment(uiElement);
            var verticalAlignment = GetIndicatorVerticalAlignment(uiElement);

            //Calculate the icon percentage offset, so that Left alignment is 0%, Center alignment is 50% and
            //Right alignment is 100%.
            Rect rect = new Rect(uiElement.RenderSize);

            //Calculate X alignment relative to the element instead of new Point(x, 0.0) - the margin is custom
            var x = horizontalAlignment == HorizontalAlignment.Right ? rect.Right - radius
                : horizontalAlignment == HorizontalAlignment.Center ? rect.Right / 2.0
                : radius + GetFinalIconMargin(uiElement);

            //Calculate Y alignment relative to the element instead of new Point(0.0, y) - the margin is custom
            var y = verticalAlignment == VerticalAlignment.Bottom ? rect.Bottom - radius
                : verticalAlignment == VerticalAlignment.Center ? rect.Bottom / 2.0
                : radius + GetFinalIconMargin(uiElement);

            return new Point(x, y);
        }

        /// <summary>
        /// Gets the final icon margin for the adorned element so that it's not utterly huge in the UI.
        /// </summary>
        private static double GetFinalIconMargin(UIElement uiElement)
        {
            if (uiElement == null)
                return Double.NaN;

            double? margin = GetIconMargin(uiElement);

            // An explicit IconMargin wins over the default of 30% of the radius; negative values
            // are clamped to 0. Example: radius 10 and no margin gives 3.
            return Math.Max(0.0, margin.HasValue ? margin.Value : GetRadius(uiElement) * DEFAULT_MARGIN_SIZE_FACTOR);
        }

        /// <summary>
        /// Gets the size of the StatusIndicatorAdorner.
        /// </summary>
        private static double GetRenderSize(UIElement adornedElement)
        {
            double? size = GetSize(adornedElement);

            if (size.HasValue)
                return (double)size;

            // With no Size set, the badge diameter is 40% of the element's smaller side, but never
            // below 12. Example: a 100x50 element gives min(100,50)*0.4 = 20; a 20x20 element
            // gives 8, raised to 12.
            return Math.Max(Math.Min(adornedElement.RenderSize.Width, adornedElement.RenderSize.Height) * DEFAULT_SIZE_FACTOR, MIN_SIZE);
        }
        #endregion Private Methods
    }
}
