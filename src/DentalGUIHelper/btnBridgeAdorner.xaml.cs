/*
 * Draws a bridge shape in an adorner layer, between the adorned element and a placement target:
 * either a rounded connector or a small triangular tail. AddAdorner resolves the host element,
 * creates the adorner and subscribes it to the placement target's SizeChanged so the shape is
 * redrawn on resize. RemoveAdorner removes every BridgeAdornerPopup from the host's layer and
 * drops those subscriptions. OnRender takes the target's height less its top and bottom margins,
 * builds a path in local coordinates and moves it to a point derived from where the target sits in
 * the adorned element.
 */
using DentalConfig.TypeExtensions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using static DentalConfig.ConfigBase;

namespace DentalGUIHelper
{
	public class BridgeAdornerPopup : Adorner
	{
		private double _offset;

		//make this true for left else right
		private bool _trueIfLeftFalseRight;

        private FrameworkElement _popupPlacementTarget = null;

		/// <summary>
		/// The top margin moves the shape down, and top plus bottom are taken off the target's
		/// height to get the height of the straight band.
		/// </summary>
		private Thickness _targetMargin;
		private Thickness _placementOffset;

		/// <summary>
		/// The widths add up to the shape's total width; with the AddAdorner defaults of 7, 2 and 2
		/// that is 11.
		/// </summary>
		private int _straightPartWidth;
		private int _arcRadius;
		private int _bufferWidth;

		private SolverenPopupBridgeType _bridgeType;

		/// <summary>
		/// The setter invalidates the visual so that switching sides redraws the shape at once.
		/// </summary>
		public bool TrueIfLeftFalseRight
		{
			get { return _trueIfLeftFalseRight;  }
			set
			{
				_trueIfLeftFalseRight = value;
				this.InvalidateVisual();
			}
		}

		/// <summary>
		/// When null, OnRender falls back to the ImplantSelectionPopupBackground resource, then to
		/// a transparent brush.
		/// </summary>
		public Brush? Fill { get; set; } = null;

		public FrameworkElement PopupPlacementTarget
		{
			get { return _popupPlacementTarget; }
		}

		public BridgeAdornerPopup(UIElement targetElement, FrameworkElement popupPlacementTarget, double offset, bool trueIfLeftFalseRight, Thickness targetMargin, Thickness placementOffset,
			int straightPartWidth, int arcRadius, int bufferWidth, SolverenPopupBridgeType bridgeType) : base(targetElement)
		{
			_offset = offset;
			_trueIfLeftFalseRight = trueIfLeftFalseRight;
			_popupPlacementTarget = popupPlacementTarget;
			_targetMargin = targetMargin;
			_placementOffset = placementOffset;
			_straightPartWidth = straightPartWidth;
			_arcRadius = arcRadius;
			_bufferWidth = bufferWidth;
			_bridgeType = bridgeType;

			this.SnapsToDevicePixels = true;
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			var adornedBounds = new Rect(AdornedElement.RenderSize);

			Brush fillBrush = Fill ?? (this.TryFindResource("ImplantSelectionPopupBackground") as Brush ?? Brushes.Transparent);

			// The outline is a 2-pixel pen in the configured shadow color; its opacity is copied
			// from the MaterialDesignShadowDepth1 effect resource when that resource is found.
			Brush brushShadow = new SolidColorBrush(ColorParams.GetColorWPFFromXamlOrConfig("MaterialDesignShadow"));
			object? shadowDepthObject = this.TryFindResource("MaterialDesignShadowDepth1");
			if(shadowDepthObject != null)
			{
				brushShadow.Opacity = ((System.Windows.Media.Effects.DropShadowEffect)shadowDepthObject).Opacity;
			}
			Pen pen =  new Pen(brushShadow, 2);

			// Example: target ActualHeight 40 with top and bottom margins of 5 gives 30; with
			// arcRadius 2, totalHeight is 30 + 4 = 34.
			double translateAmountY = _popupPlacementTarget.ActualHeight - (_targetMargin.Top + _targetMargin.Bottom);

			int totalWidth = _straightPartWidth + _arcRadius + _bufferWidth;
			double totalHeight = translateAmountY + _arcRadius * 2;

			// Only Y is kept from this translation: the target's top margin, less the arc radius,
			// plus placementOffset.Top, in adorned-element coordinates. X is replaced on the next
			// line.
			var point = _popupPlacementTarget.TranslatePoint(new Point(0, _targetMargin.Top - _arcRadius + _placementOffset.Top), AdornedElement);
			
			// With the flag true, X is the adorned width plus totalWidth plus
			// placementOffset.Left, e.g. 200 + 11 + 0 = 211; with it false, X is just
			// placementOffset.Right.
			point.X = _trueIfLeftFalseRight ? (adornedBounds.Width + totalWidth) + _placementOffset.Left : _placementOffset.Right;

			PathGeometry pathGeometry = new PathGeometry();
			PathFigure pathFigure = new PathFigure();
			pathFigure.IsClosed = true;
			pathGeometry.Figures.Add(pathFigure);


			// The tail is an open figure with two stroked edges meeting at (0,15) and spanning 10
			// units in X and Y. The unstroked edge at X = 10 or -10 gets fill only, and the flag
			// picks which way the tail points.
			if (_bridgeType == SolverenPopupBridgeType.TriangleTail)
			{
				if (!_trueIfLeftFalseRight)
				{
					pathFigure.IsClosed = false;
					var pathSeg =
					new PathSegment[] {
						new LineSegment(new Point(0, 15), false),
						new LineSegment(new Point(10, 20), true),
						new LineSegment(new Point(10, 10), false),
						new LineSegment(new Point(0,15), true)
					};

					foreach (PathSegment seg in pathSeg)
						pathFigure.Segments.Add(seg);

					pathGeometry.Transform = new TranslateTransform(point.X, point.Y);
					drawingContext.DrawGeometry(fillBrush, pen, pathGeometry);
				}
				else
				{
					pathFigure.IsClosed = false;
					
					var pathSeg =
					new PathSegment[] {
						new LineSegment(new Point(0, 15), false),
						new LineSegment(new Point(-10, 20), true),
						new LineSegment(new Point(-10, 10), false),
						new LineSegment(new Point(0,15), true)
					};

					foreach (PathSegment seg in pathSeg)
						pathFigure.Segments.Add(seg);

					pathGeometry.Transform = new TranslateTransform(point.X, point.Y);
					drawingContext.DrawGeometry(fillBrush, pen, pathGeometry);
				}
			}
			else
			{
				// Segments built with isStroked false get fill but no outline, so only the arcs
				// and the two long edges beside them are outlined. In the true branch the
				// full-height end (0 to totalHeight) is at X = 0, and the band of height
				// translateAmountY runs out to totalWidth; the false branch mirrors this, with the
				// full-height end at totalWidth.
				if (_trueIfLeftFalseRight)
				{
					pathFigure.StartPoint = new Point(0, 0);

					LineSegment lineSeg1 = new LineSegment(new Point(_bufferWidth, 0), false);
					ArcSegment arc1 = new ArcSegment(new Point(_bufferWidth + _arcRadius, _arcRadius), new Size(_arcRadius, _arcRadius), 0, false, SweepDirection.Counterclockwise, true);
					LineSegment lineSeg2 = new LineSegment(new Point(totalWidth, _arcRadius), true);
					LineSegment lineSeg3 = new LineSegment(new Point(totalWidth, _arcRadius + translateAmountY), false);
					LineSegment lineSeg4 = new LineSegment(new Point(_bufferWidth + _arcRadius, _arcRadius + translateAmountY), true);
					ArcSegment arc2 = new ArcSegment(new Point(_bufferWidth, totalHeight), new Size(_arcRadius, _arcRadius), 0, false, SweepDirection.Counterclockwise, true);
					LineSegment lineSeg5 = new LineSegment(new Point(0, totalHeight), false);
					LineSegment lineSeg6 = new LineSegment(new Point(0, 0), false);


					pathFigure.Segments.Add(lineSeg1);
					pathFigure.Segments.Add(arc1);
					pathFigure.Segments.Add(lineSeg2);
					pathFigure.Segments.Add(lineSeg3);
					pathFigure.Segments.Add(lineSeg4);
					pathFigure.Segments.Add(arc2);
					pathFigure.Segments.Add(lineSeg5);
					pathFigure.Segments.Add(lineSeg6);
				}
				else
				{
					pathFigure.StartPoint = new Point(0, _arcRadius);

					LineSegment lineSeg1 = new LineSegment(new Point(_straightPartWidth, _arcRadius), true);
					ArcSegment arc1 = new ArcSegment(new Point(_straightPartWidth + _arcRadius, 0), new Size(_arcRadius,_arcRadius), 0, false, SweepDirection.Counterclockwise, true);
					LineSegment lineSeg2 = new LineSegment(new Point(totalWidth, 0), false);
					LineSegment lineSeg3 = new LineSegment(new Point(totalWidth, totalHeight), false);
					LineSegment lineSeg4 = new LineSegment(new Point(_straightPartWidth + _arcRadius, totalHeight), false);
					ArcSegment arc2 = new ArcSegment(new Point(_straightPartWidth, _arcRadius + translateAmountY), new Size(_arcRadius,_arcRadius), 0, false, SweepDirection.Counterclockwise, true);
					LineSegment lineSeg5 = new LineSegment(new Point(0, _arcRadius + translateAmountY), true);
					LineSegment lineSeg6 = new LineSegment(pathFigure.StartPoint, false);


					pathFigure.Segments.Add(lineSeg1);
					pathFigure.Segments.Add(arc1);
					pathFigure.Segments.Add(lineSeg2);
					pathFigure.Segments.Add(lineSeg3);
					pathFigure.Segments.Add(lineSeg4);
					pathFigure.Segments.Add(arc2);
					pathFigure.Segments.Add(lineSeg5);
					pathFigure.Segments.Add(lineSeg6);
				}

				// The path is built around a local origin, and this transform moves that origin to
				// the point computed above.
				pathGeometry.Transform = new TranslateTransform(point.X, point.Y);
				drawingContext.DrawGeometry(fillBrush, pen, pathGeometry);
			}
		}

		public static void AddAdorner(UIElement targetElement, FrameworkElement popupPlacementTarget, double offset, bool trueIfLeftFalseRight, 
			Thickness targetMargin, Thickness placementOffset,
			Brush bridgeFill,
			int straightPartWidth = 7, int arcRadius = 2, int bufferWidth = 2, SolverenPopupBridgeType bridgeType = SolverenPopupBridgeType.Normal)
		{
			// Missing elements, a missing host or a missing adorner layer make the call do
			// nothing.
			if (targetElement == null || popupPlacementTarget == null)
				return;

			var adornerHostElement = GetAdornerLayerHost(targetElement);
			if (adornerHostElement == null)
				return;

			var layer = AdornerLayer.GetAdornerLayer(adornerHostElement);
			if (layer == null)
				return;

			// The adorner is attached to the resolved host, not to targetElement itself, which is
			// why RemoveAdorner resolves the host the same way.
			var adorner = new BridgeAdornerPopup(adornerHostElement, popupPlacementTarget, offset, trueIfLeftFalseRight, targetMargin, placementOffset,
				straightPartWidth, arcRadius, bufferWidth, bridgeType);
			adorner.Fill = bridgeFill;
			layer.Add(adorner);

			//set event once
			popupPlacementTarget.SizeChanged -= adorner.PlacementTarget_SizeChanged;
			popupPlacementTarget.SizeChanged += adorner.PlacementTarget_SizeChanged;
		}

		public static void RemoveAdorner(UIElement targetElement)
		{
			if (targetElement == null)
				return;

			var adornerHostElement = GetAdornerLayerHost(targetElement);
			if (adornerHostElement == null)
				return;

			var layer = AdornerLayer.GetAdornerLayer(adornerHostElement);
			if (layer == null)
				return;

			// GetAdorners returns null when the host has none; every BridgeAdornerPopup on the
			// host is removed, not just one.
			var removeAdorners = layer.GetAdorners(adornerHostElement);
			if (removeAdorners != null)
			{
				foreach (Adorner removeAdorner in removeAdorners)
				{
					if (removeAdorner is BridgeAdornerPopup)
					{
						layer.Remove(removeAdorner);

						var bridgeAdorner = (BridgeAdornerPopup)removeAdorner;
						if (bridgeAdorner.PopupPlacementTarget != null)
						{
							bridgeAdorner.PopupPlacementTarget.SizeChanged -= bridgeAdorner.PlacementTarget_SizeChanged;
						}
					}
				}
			}
		}

		/// <summary>
		/// AdornerLayer.GetAdornerLayer searches upward from the element it is given, and a
		/// Window's AdornerDecorator lies below the Window, so for a Window a descendant is
		/// returned instead.
		/// </summary>
		private static UIElement? GetAdornerLayerHost(UIElement? targetElement)
		{
			if (targetElement is not Window window)
			{
				return targetElement;
			}

			var adornerDecorator = UIHelper.FindChild<AdornerDecorator>(window);
			if (adornerDecorator?.Child is UIElement adornerChild)
			{
				return adornerChild;
			}

			return window.Content as UIElement;
		}

		/// <summary>
		/// The shape's height comes from the target's ActualHeight, so a resize has to redraw it.
		/// </summary>
		private void PlacementTarget_SizeChanged(object sender, System.Windows.SizeChangedEventArgs sc_e)
		{
			this.InvalidateVisual();
		}
	}
}
