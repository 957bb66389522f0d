/*
 * Draws a coloured status badge (a filled circle with an icon) over a WPF element, turned on and
 * configured through attached properties on that element. Setting Active to true adds a
 * StatusIndicatorAdorner to the element's adorner layer, deferring until Loaded if needed. It also
 * cuts a transparent ring into the element through an OpacityMask so the badge stands out.
 * Changing any appearance property removes and re-adds the adorner. Size and visibility changes
 * rebuild the mask or the adorner. Rendering resolves brushes from an override, then a resource
 * lookup, then a built-in fallback, and places an icon path into the computed circle.
 */
using static DentalConfig.ConfigBase;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace DentalGUIHelper
{
	public class StatusIndicatorAdorner : Adorner
	{
		/// <summary>
		/// Circle fill and icon fill resolved together by GetIconBrushes for one render pass.
		/// </summary>
		private struct IconBrushes
		{
			public Brush BrushCircle { get; set; }
			public Brush BrushIcon { get; set; }
		}

		public enum ContentType
		{
			Checkmark,
			Warning,
			Error,
			Question,
			Info,
			InfoAccent,
			Lock,
			PartiallyDone
		}

		/// <summary>
		/// Private flag marking that the element's OpacityMask was created by AddMarginMask, so
		/// RemoveMarginMask clears only a mask it owns and never one set by other code.
		/// </summary>
		private static readonly System.Windows.DependencyProperty IsUsingCustomMaskProperty = System.Windows.DependencyProperty.RegisterAttached(
			"IsUsingCustomMask", typeof(bool), typeof(StatusIndicatorAdorner),
			new System.Windows.PropertyMetadata(false));
		/// <summary>
		/// Every appearance property shares RefreshStatusIndicatorOnPropertyChanged, so a change
		/// tears down the current adorner and mask and rebuilds them, but only while Active is
		/// true.
		/// </summary>
		public static readonly System.Windows.DependencyProperty IconMarginProperty = System.Windows.DependencyProperty.RegisterAttached(
			"IconMargin", typeof(double?), typeof(StatusIndicatorAdorner),
			new System.Windows.FrameworkPropertyMetadata(null, System.Windows.FrameworkPropertyMetadataOptions.AffectsRender, RefreshStatusIndicatorOnPropertyChanged));
		public static readonly System.Windows.DependencyProperty ContentTypeProperty = System.Windows.DependencyProperty.RegisterAttached(
			"ContentType", typeof(ContentType), typeof(StatusIndicatorAdorner),
			new System.Windows.FrameworkPropertyMetadata(ContentType.Checkmark, System.Windows.FrameworkPropertyMetadataOptions.AffectsRender, RefreshStatusIndicatorOnPropertyChanged));
		public static readonly System.Windows.DependencyProperty CircleBrushOverrideProperty = System.Windows.DependencyProperty.RegisterAttached(
			"CircleBrushOverride", typeof(Brush), typeof(StatusIndicatorAdorner),
			new System.Windows.FrameworkPropertyMetadata(null, System.Windows.FrameworkPropertyMetadataOptions.AffectsRender, RefreshStatusIndicatorOnPropertyChanged));
		public static readonly System.Windows.DependencyProperty IconBrushOverrideProperty = System.Windows.DependencyProperty.RegisterAttached(
			"IconBrushOverride", typeof(Brush), typeof(StatusIndicatorAdorner),
			new System.Windows.FrameworkPropertyMetadata(null, System.Windows.FrameworkPropertyMetadataOptions.AffectsRender, RefreshStatusIndicatorOnPropertyChanged));
		public static readonly System.Windows.DependencyProperty IndicatorHorizontalAlignmentProperty = System.Windows.DependencyProperty.RegisterAttached(
			"IndicatorHorizontalAlignment", typeof(HorizontalAlignment), typeof(StatusIndicatorAdorner),
			new System.Windows.FrameworkPropertyMetadata(HorizontalAlignment.Right, System.Windows.FrameworkPropertyMetadataOptions.AffectsRender, RefreshStatusIndicatorOnPropertyChanged));
		public static readonly System.Windows.DependencyProperty IndicatorVerticalAlignmentProperty = System.Windows.DependencyProperty.RegisterAttached(
			"IndicatorVerticalAlignment", typeof(VerticalAlignment), typeof(StatusIndicatorAdorner),
			new System.Windows.FrameworkPropertyMetadata(VerticalAlignment.Bottom, System.Windows.FrameworkPropertyMetadataOptions.AffectsRender, RefreshStatusIndicatorOnPropertyChanged));
		/// <summary>
		/// Entry point: only a real change of this value adds or removes the indicator, through
		/// StatusIndicatorAdornerActive_PropertyChanged.
		/// </summary>
		public static readonly System.Windows.DependencyProperty ActiveProperty = System.Windows.DependencyProperty.RegisterAttached(
			"Active", typeof(bool), typeof(StatusIndicatorAdorner), new System.Windows.FrameworkPropertyMetadata(false,
				System.Windows.FrameworkPropertyMetadataOptions.AffectsRender, StatusIndicatorAdornerActive_PropertyChanged) { DefaultValue = false });
		/// <summary>
		/// Explicit badge diameter; when null, GetRenderSize derives it from the element's smaller
		/// side.
		/// </summary>
		public static readonly System.Windows.DependencyProperty SizeProperty = System.Windows.DependencyProperty.RegisterAttached(
			"Size", typeof(double?), typeof(StatusIndicatorAdorner),
			new System.Windows.FrameworkPropertyMetadata(null, System.Windows.FrameworkPropertyMetadataOptions.AffectsRender, RefreshStatusIndicatorOnPropertyChanged));

		/// <summary>
		/// Icon path data is drawn in a 24-unit box centred on (12,12); DrawAdorner scales about
		/// that centre.
		/// </summary>
		private const double DEFAULT_ICON_SIZE = 24;
		private const double DEFAULT_ICON_HALFSIZE = 12;
		private const double ICON_MARGIN = 2;
		private const double DEFAULT_SIZE_FACTOR = 0.4;
		private const double DEFAULT_MARGIN_SIZE_FACTOR = 0.3;
		/// <summary>
		/// Lower bound of 12 for the derived diameter, so tiny elements still get a visible badge.
		/// </summary>
		private const double MIN_SIZE = DEFAULT_ICON_SIZE / 2;

		public StatusIndicatorAdorner(System.Windows.UIElement host) : base(host)
		{
			// Clicks pass through the badge to the element, and the badge's Visibility follows the
			// adorned element's IsVisible.
			IsHitTestVisible = false;
			var binding = new System.Windows.Data.Binding("IsVisible")
			{
				Source = AdornedElement,
				Converter = new System.Windows.Controls.BooleanToVisibilityConverter()
			};
			SetBinding(VisibilityProperty, binding);
		}

		private static bool GetIsUsingCustomMask(System.Windows.DependencyObject obj) => (bool)obj.GetValue(IsUsingCustomMaskProperty);
		private static void SetIsUsingCustomMask(System.Windows.DependencyObject obj, bool value) => obj.SetValue(IsUsingCustomMaskProperty, value);

		public static double? GetIconMargin(System.Windows.DependencyObject obj) => (double?)obj.GetValue(IconMarginProperty);
		public static void SetIconMargin(System.Windows.DependencyObject obj, double? value) => obj.SetValue(IconMarginProperty, value);

		public static ContentType GetContentType(System.Windows.DependencyObject obj) => (ContentType)obj.GetValue(ContentTypeProperty);
		public static void SetContentType(System.Windows.DependencyObject obj, ContentType value) => obj.SetValue(ContentTypeProperty, value);

		public static Brush GetCircleBrushOverride(System.Windows.DependencyObject obj) => obj.GetValue(CircleBrushOverrideProperty) as Brush;
		public static void SetCircleBrushOverride(System.Windows.DependencyObject obj, Brush value) => obj.SetValue(CircleBrushOverrideProperty, value);

		public static Brush GetIconBrushOverride(System.Windows.DependencyObject obj) => obj.GetValue(IconBrushOverrideProperty) as Brush;
		public static void SetIconBrushOverride(System.Windows.DependencyObject obj, Brush value) => obj.SetValue(IconBrushOverrideProperty, value);

		public static HorizontalAlignment GetIndicatorHorizontalAlignment(System.Windows.DependencyObject obj) => (HorizontalAlignment)obj.GetValue(IndicatorHorizontalAlignmentProperty);
		public static void SetIndicatorHorizontalAlignment(System.Windows.DependencyObject obj, HorizontalAlignment value) => obj.SetValue(IndicatorHorizontalAlignmentProperty, value);

		public static VerticalAlignment GetIndicatorVerticalAlignment(System.Windows.DependencyObject obj) => (VerticalAlignment)obj.GetValue(IndicatorVerticalAlignmentProperty);
		public static void SetIndicatorVerticalAlignment(System.Windows.DependencyObject obj, VerticalAlignment value) => obj.SetValue(IndicatorVerticalAlignmentProperty, value);

		/// <summary>
		/// Full rebuild: always removes first, so repeated changes never stack adorners. It calls
		/// AddStatusIndicatorAdorner rather than AddStatusIndicator, so the IsVisibleChanged
		/// subscription is not renewed here.
		/// </summary>
		private static void RefreshStatusIndicatorOnPropertyChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			if (d is not System.Windows.FrameworkElement fe)
				return;

			RemoveStatusIndicator(fe);

			if (GetActive(d))
				AddStatusIndicatorAdorner(fe);
		}

		public static bool GetActive(System.Windows.DependencyObject obj) => (bool)obj.GetValue(ActiveProperty);
		public static void SetActive(System.Windows.DependencyObject obj, bool value) => obj.SetValue(ActiveProperty, value);
		private static void StatusIndicatorAdornerActive_PropertyChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			bool value = (bool)e.NewValue;
			// Ignores non-FrameworkElements and set calls that leave the value unchanged.
			if (d is not System.Windows.FrameworkElement fe || value == (bool)e.OldValue)
				return;

			if (value)
			{
				// if framework element is not loaded yet, defer
				if (!fe.IsLoaded)
				{
					// Unsubscribing before subscribing keeps a single Loaded handler when Active
					// toggles several times before load.
					fe.Loaded -= StatusIndicatorAdornerActive_Loaded;
					fe.Loaded += StatusIndicatorAdornerActive_Loaded;
				}
				else
				{
					// if the framework element is already loaded
					AddStatusIndicator(fe);
				}
			}
			else
			{
				RemoveStatusIndicator(fe);
			}
		}

		public static double? GetSize(System.Windows.DependencyObject obj) => (double?)obj.GetValue(SizeProperty);
		public static void SetSize(System.Windows.DependencyObject obj, double? value) => obj.SetValue(SizeProperty, value);
		private static void StatusIndicatorAdornerActive_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			if (sender is not System.Windows.FrameworkElement fe)
				return;

			// One-shot handler: detaches itself, then re-reads Active because it may have been
			// reset to false before the element loaded.
			fe.Loaded -= StatusIndicatorAdornerActive_Loaded;

			if (GetActive(fe))
				AddStatusIndicator(fe);
			else
				RemoveStatusIndicator(fe);
		}

		#region Events wire-up and cleanup

		private static void AddStatusIndicator(System.Windows.FrameworkElement frameworkElement)
		{
			// Visibility changes trigger a full refresh, for example re-adding the badge after the
			// element reappears.
			frameworkElement.IsVisibleChanged -= AddStatusIndicator_IsVisibleChanged;
			frameworkElement.IsVisibleChanged += AddStatusIndicator_IsVisibleChanged;

			AddStatusIndicatorAdorner(frameworkElement);
		}

		private static void AddStatusIndicatorAdorner(System.Windows.FrameworkElement frameworkElement)
		{
			var adornerLayer = AdornerLayer.GetAdornerLayer(frameworkElement);
			// Without an adorner layer in the ancestry nothing is drawn and no SizeChanged handler
			// is attached.
			if (adornerLayer is null)
				return;

			var statusIndicatorAdorner = new StatusIndicatorAdorner(frameworkElement);

			adornerLayer.Add(statusIndicatorAdorner);

			// The mask depends on ActualWidth and ActualHeight, so it is rebuilt on every resize.
			frameworkElement.SizeChanged -= CheckmarkAdornerAddMarginMask_SizeChanged;
			frameworkElement.SizeChanged += CheckmarkAdornerAddMarginMask_SizeChanged;

			// Before the first measure the size is unknown; the mask is then created by the first
			// SizeChanged instead.
			if (frameworkElement.IsMeasureValid)
				AddMarginMask(frameworkElement);
		}

		private static void AddStatusIndicator_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			if (sender is not System.Windows.FrameworkElement fe)
				return;

			// The refresh ignores the event args, so passing the visibility args through is
			// harmless.
			RefreshStatusIndicatorOnPropertyChanged(fe, e);
		}

		private static void CheckmarkAdornerAddMarginMask_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (sender is not System.Windows.FrameworkElement fe)
				return;

			// Removing first lets AddMarginMask's null-OpacityMask check pass again and rebuild
			// with the new size.
			RemoveMarginMask(fe);
			AddMarginMask(fe);
		}

		private static void AddMarginMask(System.Windows.FrameworkElement frameworkElement)
		{
			double? iconMargin = GetIconMargin(frameworkElement);

			// An existing OpacityMask from elsewhere is left untouched, and then no ring is cut.
			if (frameworkElement.OpacityMask == null)
			{
				SetIsUsingCustomMask(frameworkElement, true);

				RectangleGeometry rectangle = new(new System.Windows.Rect(new System.Windows.Size(frameworkElement.ActualWidth, frameworkElement.ActualHeight)));
				double radius = GetRadius(frameworkElement);
				double finalMargin = GetFinalIconMargin(frameworkElement);
				System.Windows.Point center = GetCircleCenter(frameworkElement);
				EllipseGeometry elipse = new(center, radius + finalMargin, radius + finalMargin);

				// EvenOdd makes the area where the ellipse overlaps the full-size rectangle
				// unfilled, so the mask is opaque everywhere except a transparent disc of radius +
				// margin behind the badge. Example: radius 12, margin 3.6 gives a hole of radius
				// 15.6.
				GeometryGroup group = new() { FillRule = FillRule.EvenOdd };
				group.Children.Add(rectangle);
				group.Children.Add(elipse);

				GeometryDrawing drawing = new() { Brush = Brushes.White, Geometry = group };
				// Stretch None with Left/Top alignment keeps the drawing in the element's own
				// coordinates, so the hole lines up with GetCircleCenter.
				frameworkElement.OpacityMask = new DrawingBrush() { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Top, Drawing = drawing };
			}
		}

		/// <summary>
		/// Clears the mask before the layer lookup, so the mask is removed even when no adorner
		/// layer is found.
		/// </summary>
		private static void RemoveStatusIndicator(System.Windows.FrameworkElement frameworkElement)
		{
			RemoveMarginMask(frameworkElement);

			var adornerLayer = AdornerLayer.GetAdornerLayer(frameworkElement);
			if (adornerLayer == null)
				return;

			var adorners = adornerLayer.GetAdorners(frameworkElement);
			if (adorners == null)
				return;

			foreach (var adorner in adorners)
			{
				// Only this type's adorners are removed; other adorners on the same element stay.
				if (adorner is StatusIndicatorAdorner)
					adornerLayer.Remove(adorner);
			}

			frameworkElement.SizeChanged -= CheckmarkAdornerAddMarginMask_SizeChanged;
		}

		private static void RemoveMarginMask(System.Windows.FrameworkElement frameworkElement)
		{
			// ClearValue rather than setting null, so a styled or inherited OpacityMask value is
			// not overridden.
			if (GetIsUsingCustomMask(frameworkElement))
			{
				frameworkElement.ClearValue(System.Windows.UIElement.OpacityMaskProperty);
				frameworkElement.ClearValue(IsUsingCustomMaskProperty);
			}
		}

		#endregion

		protected override void OnRender(DrawingContext drawingContext)
		{
			// An unrecognised ContentType value falls to default and draws nothing.
			switch (GetContentType(AdornedElement))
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
				case ContentType.PartiallyDone:
					DrawPartiallyDone(drawingContext);
					break;
				default:
					break;
			}
		}

		private void DrawCheckmark(DrawingContext drawingContext)
		{
			string geometryData = "M9,20.42L2.79,14.21L5.62,11.38L9,14.77L18.88,4.88L21.71,7.71L9,20.42Z";
			var brushes = GetIconBrushes("PositiveFeedbackBrush", Brushes.YellowGreen, "MaterialDesignDarkForeground", Brushes.White);
			DrawAdorner(drawingContext, geometryData, brushes.BrushCircle, brushes.BrushIcon);
		}

		private void DrawWarning(DrawingContext drawingContext)
		{
			string geometryData = "M10 3H14V14H10V3M10 21V17H14V21H10Z";
			var brushes = GetIconBrushes("MidContrastPrimaryBrush", Brushes.Yellow, "MidContrastPrimaryForegroundBrush", Brushes.Black);
			DrawAdorner(drawingContext, geometryData, brushes.BrushCircle, brushes.BrushIcon);
		}

		private void DrawError(DrawingContext drawingContext)
		{
			string geometryData = "M20 6.91L17.09 4L12 9.09L6.91 4L4 6.91L9.09 12L4 17.09L6.91 20L12 14.91L17.09 20L20 17.09L14.91 12L20 6.91Z";
			var brushes = GetIconBrushes("ValidationErrorBrush", Brushes.Red, "MaterialDesignDarkForeground", Brushes.White);
			DrawAdorner(drawingContext, geometryData, brushes.BrushCircle, brushes.BrushIcon);
		}

		private void DrawQuestion(DrawingContext drawingContext)
		{
			string geometryData = "M10,19H13V22H10V19M12,2C17.35,2.22 19.68,7.62 16.5,11.67C15.67,12.67 14.33,13.33" +
				" 13.67,14.17C13,15 13,16 13,17H10C10,15.33 10,13.92 10.67,12.92C11.33,11.92 12.67,11.33 13.5,10.67C15.92," +
				"8.43 15.32,5.26 12,5A3,3 0 0,0 9,8H6A6,6 0 0,1 12,2Z";
			var brushes = GetIconBrushes("MidContrastPrimaryBrush", Brushes.Yellow, "MidContrastPrimaryForegroundBrush", Brushes.Black);
			DrawAdorner(drawingContext, geometryData, brushes.BrushCircle, brushes.BrushIcon);
		}

		private void DrawInfo(DrawingContext drawingContext)
		{
			string geometryData = "M10 3H14V7H10V3M10 21V10H14V21H10Z";
			var brushes = GetIconBrushes("MidContrastPrimaryBrush", Brushes.Blue, "MidContrastPrimaryForegroundBrush", Brushes.White);
			DrawAdorner(drawingContext, geometryData, brushes.BrushCircle, brushes.BrushIcon);
		}

		private void DrawInfoAccent(DrawingContext drawingContext)
		{
			string geometryData = "M10 3H14V7H10V3M10 21V10H14V21H10Z";
			var brushes = GetIconBrushes("SecondaryAccentBrush", Brushes.Orange, "SecondaryAccentForegroundBrush", Brushes.Black);
			DrawAdorner(drawingContext, geometryData, brushes.BrushCircle, brushes.BrushIcon);
		}

		private void DrawLock(DrawingContext drawingContext)
		{
			string geometryData = "M12,17A2,2 0 0,0 14,15C14,13.89 13.1,13 12,13A2,2 0 0,0 10,15A2,2 0 0,0" +
				" 12,17M18,8A2,2 0 0,1 20,10V20A2,2 0 0,1 18,22H6A2,2 0 0,1 4,20V10C4,8.89 4.9,8 6,8H7V6A5,5 0 0,1 12,1A5,5 0 0,1 17,6V8H18M12,3A3,3 0 0,0 9,6V8H15V6A3,3 0 0,0 12,3Z";
			var brushes = GetIconBrushes("MidContrastPrimaryBrush", Brushes.Yellow, "MidContrastPrimaryForegroundBrush", Brushes.Black);
			DrawAdorner(drawingContext, geometryData, brushes.BrushCircle, brushes.BrushIcon);
		}

		private void DrawPartiallyDone(DrawingContext drawingContext)
		{
			string geometryData = "M16,12A2,2 0 0,1 18,10A2,2 0 0,1 20,12A2,2 0 0,1 18,14A2,2 0 0,1" +
				" 16,12M10,12A2,2 0 0,1 12,10A2,2 0 0,1 14,12A2,2 0 0,1 12,14A2,2 0 0,1 10,12M4,12A2,2 0 0,1 6,10A2,2 0 0" +
				",1 8,12A2,2 0 0,1 6,14A2,2 0 0,1 4,12Z";
			var brushes = GetIconBrushes("MidContrastPrimaryBrush", Brushes.Yellow, "MidContrastPrimaryForegroundBrush", Brushes.Black);
			DrawAdorner(drawingContext, geometryData, brushes.BrushCircle, brushes.BrushIcon);
		}

		private IconBrushes GetIconBrushes(string circleResourceKey, Brush circleFallback, string iconResourceKey, Brush iconFallback)
		{
			// Priority per brush, independently: attached override, then a resource lookup by key,
			// then the hard-coded fallback.
			return new IconBrushes
			{
				// Override has top priority
				BrushCircle = GetCircleBrushOverride(AdornedElement) ?? GetResourceBrush(circleResourceKey, circleFallback),
				BrushIcon = GetIconBrushOverride(AdornedElement) ?? GetResourceBrush(iconResourceKey, iconFallback)
			};
		}

		private Brush GetResourceBrush(string resourceKey, Brush fallback)
		{
			// Uses the fallback whenever the ColorParams lookup reports failure.
			var brush = ColorParams.TryGetBrushFromXamlOrConfig(resourceKey, out Brush b) ? b : fallback;
			return brush;
		}

		/// <summary>
		/// The geometry is built, scaled and moved on every render. The circle is filled first, so
		/// the icon is painted over it.
		/// </summary>
		private void DrawAdorner(DrawingContext drawingContext, string geometryData, Brush brushCircle, Brush brushIcon)
		{
			var pathGeometry = new GeometryGroup();
			pathGeometry.Children.Add(Geometry.Parse(geometryData));

			double radius = GetRadius();
			double iconScale = GetIconScale(radius);

			var center = GetCircleCenter(AdornedElement);
			// Scaling about (12,12) keeps the icon centred. Example: radius 12 gives scale (12 −
			// 2) / 12 ≈ 0.83, leaving ICON_MARGIN between the icon and the circle edge.
			var iconScaleTransform = new ScaleTransform(iconScale, iconScale, DEFAULT_ICON_HALFSIZE, DEFAULT_ICON_HALFSIZE);
			// Moves the icon's centre (12,12) onto the circle centre. Example: centre (88,48)
			// gives an offset of (76,36).
			var iconTranslateTransform = new TranslateTransform(center.X - DEFAULT_ICON_HALFSIZE, center.Y - DEFAULT_ICON_HALFSIZE);

			var geometryTransformGroup = new TransformGroup();
			geometryTransformGroup.Children.Add(iconScaleTransform);
			geometryTransformGroup.Children.Add(iconTranslateTransform);

			pathGeometry.Transform = geometryTransformGroup;

			// A zero-width transparent pen means only the fills are visible, with no outline.
			var transparentPen = new Pen(Brushes.Transparent, 0);
			drawingContext.DrawEllipse(brushCircle, transparentPen, center, radius, radius);
			drawingContext.DrawGeometry(brushIcon, transparentPen, pathGeometry);
		}

		private static double GetRadius(System.Windows.UIElement uiElement)
		{
			if (uiElement == null)
				return double.NaN;

			// Radius is half the diameter from GetRenderSize; a null element yields NaN.
			return GetRenderSize(uiElement) / 2;
		}

		private double GetRadius()
		{
			return GetRadius(AdornedElement);
		}

		private static double GetIconScale(double radius)
		{
			// The icon's 12-unit half-size is fitted into the radius minus a 2-unit inner margin.
			// A radius under 2 gives a negative scale, which mirrors the icon.
			return (radius - ICON_MARGIN) / DEFAULT_ICON_HALFSIZE;
		}

		private static System.Windows.Point GetCircleCenter(System.Windows.UIElement uiElement)
		{
			if (uiElement == null)
				return default;

			double radius = GetRadius(uiElement);
			var alignmentHorz = GetIndicatorHorizontalAlignment(uiElement);
			var alignmentVert = GetIndicatorVerticalAlignment(uiElement);
			var elementRect = new System.Windows.Rect(uiElement.RenderSize);

			// The margin is applied only for Left (and Stretch) alignment. Right and Bottom put
			// the circle edge flush against the element edge without it.
			double horizontalMargin = radius + GetFinalIconMargin(uiElement);
			// Example: a 100×60 element with default Right/Bottom alignment and radius 12 gives x
			// = 88 and y = 48. Center uses half the width or height.
			double x = alignmentHorz == HorizontalAlignment.Right
				? elementRect.Right - radius
				: alignmentHorz == HorizontalAlignment.Center
					? elementRect.Right / 2
					: horizontalMargin;

			double verticalMargin = radius + GetFinalIconMargin(uiElement);
			double y = alignmentVert == VerticalAlignment.Bottom
				? elementRect.Bottom - radius
				: alignmentVert == VerticalAlignment.Center
					? elementRect.Bottom / 2
					: verticalMargin;

			return new System.Windows.Point(x, y);
		}

		private static double GetFinalIconMargin(System.Windows.UIElement uiElement)
		{
			if (uiElement == null)
				return double.NaN;

			double? initialMargin = GetIconMargin(uiElement);

			// An explicit margin wins even when it is 0; otherwise it is 30% of the radius.
			// Negative results are clamped to 0.
			return Math.Max(0, initialMargin.HasValue ? initialMargin.Value : GetRadius(uiElement) * DEFAULT_MARGIN_SIZE_FACTOR);
		}

		private static double GetRenderSize(System.Windows.UIElement adornedElement)
		{
			// An explicit Size is used as is, with no MIN_SIZE clamp.
			double? size = GetSize(adornedElement);
			if (size != null)
				return size.Value;

			// Example: 100×60 gives min 60 × 0.4 = 24, so the radius is 12. A 20×20 element gives
			// 8, which is raised to 12, so the radius is 6.
			return Math.Max(Math.Min(adornedElement.RenderSize.Width, adornedElement.RenderSize.Height) * DEFAULT_SIZE_FACTOR, MIN_SIZE);
		}
	}
}
