/*
 * A WPF popup that positions itself beside its placement target and draws a bridge adorner between
 * the two. The custom placement callback picks the left or right side of the target by comparing
 * free space, either inside RestrictToThisWindow (when it shares the owner's screen) or on the
 * screen work area. It then sets the vertical position from the owner window and work area bounds,
 * and caps MaxWidth to the space on the chosen side. OnOpened builds the adorner from the current
 * settings and the side stored in Left. OnClosed removes it and resets MaxWidth.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using DentalConfig;
using DentalConfig.Utils;

namespace DentalGUIHelper {

	public class SolverenPopup : Popup, INotifyPropertyChanged {

		/// <summary>
		/// Like BridgeFill and the plain settings below, this is only read when OnOpened builds the
		/// adorner, so a change while open shows at the next open.
		/// </summary>
		public static readonly DependencyProperty BridgeTypeProperty = DependencyProperty.Register("BridgeType", typeof(SolverenPopupBridgeType), typeof(SolverenPopup),
			new PropertyMetadata((SolverenPopupBridgeType)SolverenPopupBridgeType.Normal)
		);

		public static readonly DependencyProperty AlwaysShowRightOfTargetProperty = DependencyProperty.Register("AlwaysShowRightOfTarget", typeof(bool), typeof(SolverenPopup),
			new PropertyMetadata(false)
		);

		public static readonly DependencyProperty BridgeFillProperty = DependencyProperty.Register("BridgeFill", typeof(System.Windows.Media.Brush), typeof(SolverenPopup),
			new PropertyMetadata(null)
		);

		/// <summary>
		/// Total horizontal frame plus resize-border width, subtracted from the right-side width
		/// limit when the restricting window is not maximized.
		/// </summary>
		private static readonly double NON_CLIENT_AREA_WIDTH = SystemParameters.WindowNonClientFrameThickness.Left + SystemParameters.WindowNonClientFrameThickness.Right + SystemParameters.WindowResizeBorderThickness.Left + SystemParameters.WindowResizeBorderThickness.Right;

		private BridgeAdornerPopup adorner;

		private Thickness _targetMargin = new Thickness(0);
		public Thickness TargetMargin {
			get { return this._targetMargin; }
			set { this._targetMargin = value; }
		}

		private Thickness _bridgePlacementOffset = new Thickness(0);
		public Thickness BridgePlacementOffset {
			get { return this._bridgePlacementOffset; }
			set { this._bridgePlacementOffset = value; }
		}

		/// <summary>
		/// StraightPartWidth, ArcRadius and BufferWidth go unchanged to the BridgeAdornerPopup
		/// constructor and do not affect placement.
		/// </summary>
		private int _straightPartWidth = 7;
		public int StraightPartWidth {
			get { return this._straightPartWidth; }
			set { this._straightPartWidth = value; }
		}

		private int _arcRadius = 3;
		public int ArcRadius {
			get { return this._arcRadius; }
			set { this._arcRadius = value; }
		}

		private int _bufferWidth = 2;
		public int BufferWidth {
			get { return this._bufferWidth; }
			set { this._bufferWidth = value; }
		}

		/// <summary>
		/// Left is the horizontal offset when the popup sits left of the target, Right when it sits
		/// right, and Top becomes VerticalOffset; Bottom shifts y in the callback and is passed to
		/// the adorner.
		/// </summary>
		private Thickness _popupPlacementOffset = new Thickness(0);
		public Thickness PopupPlacementOffset {
			get { return this._popupPlacementOffset; }
			set {
				this._popupPlacementOffset = value;
				this.HorizontalOffset = this.Left ? this._popupPlacementOffset.Left : this._popupPlacementOffset.Right;
				this.VerticalOffset = this._popupPlacementOffset.Top;
			}
		}

		private Thickness _workAreaPlacementMargin = new Thickness(0);
		public Thickness WorkAreaPlacementMargin {
			get { return this._workAreaPlacementMargin; }
			set {
				this._workAreaPlacementMargin = value;

				// The new margins only matter once placement is recalculated, so the offset is
				// nudged to trigger that.
				this.ForcePlacementCalculation();
			}
		}

		public SolverenPopupBridgeType BridgeType {
			get { return (SolverenPopupBridgeType)GetValue(BridgeTypeProperty); }
			set { SetValue(BridgeTypeProperty, value); }
		}

		public bool AlwaysShowRightOfTarget {
			get { return (bool)GetValue(AlwaysShowRightOfTargetProperty); }
			set { SetValue(AlwaysShowRightOfTargetProperty, value); }
		}

		public System.Windows.Media.Brush BridgeFill {
			get { return (System.Windows.Media.Brush)GetValue(BridgeFillProperty); }
			set { SetValue(BridgeFillProperty, value); }
		}

		private bool _left;
		/// <summary>
		/// The private setter is called only from the placement callback; unchanged values return
		/// early so neither the adorner nor listeners are notified twice.
		/// </summary>
		public bool Left {
			get { return this._left; }
			private set {
				if (this._left == value)
					return;
				this._left = value;
				if (this.adorner != null)
					this.adorner.TrueIfLeftFalseRight = this.Left;
				this.RaisePropertyChanged("Left");
			}
		}

		/// <summary>
		/// Only used when it lies on the same screen as the target's owner window.
		/// </summary>
		public Window RestrictToThisWindow { get; set; }

		public SolverenPopup() {
			this.AllowsTransparency = true;
			// Custom placement sends every positioning pass through
			// CustomPopupPlacementCallbackFnc.
			this.Placement = PlacementMode.Custom;
			this.CustomPopupPlacementCallback = new CustomPopupPlacementCallback(this.CustomPopupPlacementCallbackFnc);
			PopupService.SetTopmost(this, false);
			// One binding feeds both PopupService attached properties, so each follows StaysOpen.
			System.Windows.Data.Binding b = new System.Windows.Data.Binding {
				Source = this,
				Path = new PropertyPath(StaysOpenProperty)
			};
			this.SetBinding(PopupService.StateChangeWithParentWindowManuallyProperty, b);
			this.SetBinding(PopupService.MoveWithParentWindowProperty, b);
		}

		/// <summary>
		/// Returns exactly one placement, and as side effects sets MaxWidth and Left, which
		/// OnOpened later reads.
		/// </summary>
		private CustomPopupPlacement[] CustomPopupPlacementCallbackFnc(Size popupSize, Size targetSize, Point offset) {
			FrameworkElement target = this.PlacementTarget as FrameworkElement;
			var ret = new List<CustomPopupPlacement>();

			// Without a FrameworkElement target the popup sits at the origin and no side or width
			// is computed.
			if (target == null) {
				ret.Add(new CustomPopupPlacement(new Point(0, 0), PopupPrimaryAxis.None));
				return ret.ToArray();
			}

			// Uses the side chosen on the previous pass, since Left is only updated further down.
			this.HorizontalOffset = this.Left ? this._popupPlacementOffset.Left : this._popupPlacementOffset.Right;

			Window ownerWindow = Window.GetWindow(target);
			// PointToScreen returns device pixels while MaxWidth is in device-independent units,
			// so dpi is used to convert between them.
			double dpi = SolverenSystemHelper.GetDPIScalingForFrameworkElement(ownerWindow);

			WPFScreen screen = ownerWindow == null ? WPFScreen.Primary : WPFScreen.GetScreenFrom(ownerWindow);
			Point targetRightPoint = target.PointToScreen(new Point(target.ActualWidth, 0));
			// Despite its name this is the target's top-left corner in screen coordinates.
			Point targetBottomPoint = target.PointToScreen(new Point(0, 0));
			bool isLeft = false;
			bool? inSameScreen = null;
			if (this.RestrictToThisWindow != null)
				inSameScreen = Equals(WPFScreen.GetScreenFrom(this.RestrictToThisWindow), screen);

			// Target starting left of the window puts the popup on the right; starting past the
			// window's right edge puts it on the left; otherwise the wider gap wins, e.g. window
			// 100–900 and target 600–700 give 500 versus 200, so left.
			if (this.RestrictToThisWindow != null && inSameScreen.GetValueOrDefault()) {
				var windowOrigin = this.RestrictToThisWindow.PointToScreen(new Point(0, 0));
				var windowOriginRight = this.RestrictToThisWindow.PointToScreen(new Point(this.RestrictToThisWindow.ActualWidth, 0));

				if (targetBottomPoint.X < windowOrigin.X)
					isLeft = false;
				else if (windowOriginRight.X < targetBottomPoint.X)
					isLeft = true;
				else if (targetBottomPoint.X - windowOrigin.X > windowOriginRight.X - targetRightPoint.X)
					isLeft = true;
				else
					isLeft = false;
			} else {
				// Same wider-gap rule against the work area edges.
				isLeft = targetBottomPoint.X - screen.WorkingArea.Left > screen.WorkingArea.Width + screen.WorkingArea.Left - targetRightPoint.X;
			}

			if (this.AlwaysShowRightOfTarget)
				isLeft = false;

			double y = -targetSize.Height + this.PopupPlacementOffset.Bottom;

			double contentsHeight = popupSize.Height / dpi;
			// Window alignment applies only when the owner window is at least as tall as the
			// contents.
			if (ownerWindow != null && ownerWindow.ActualHeight >= contentsHeight) {
				double windowTopBorderPos = ownerWindow.PointToScreen(new Point()).Y;
				double windowBottomBorderPos = ownerWindow.PointToScreen(new Point(0, ownerWindow.ActualHeight)).Y;
				// Near the window top, the popup top aligns with the window top; near the bottom,
				// the popup bottom aligns with the window bottom; otherwise the popup ends one and
				// a half target heights below the target's top.
				if (targetBottomPoint.Y - windowTopBorderPos + targetSize.Height <= contentsHeight) {
					y = windowTopBorderPos - targetBottomPoint.Y;
				} else if (windowBottomBorderPos - targetBottomPoint.Y <= contentsHeight) {
					y = -popupSize.Height + windowBottomBorderPos - targetBottomPoint.Y;
				} else {
					y = -popupSize.Height + 1.5 * targetSize.Height;
				}
			}

			// Clamp into the work area including the margins; when the top overflows only the top
			// is corrected, even if the bottom then overflows.
			double topBorder = targetBottomPoint.Y + y - this.WorkAreaPlacementMargin.Top;
			double bottomBorder = targetBottomPoint.Y + y + (contentsHeight * dpi) + this.WorkAreaPlacementMargin.Bottom;

			if (topBorder < screen.WorkingArea.Top)
				y += screen.WorkingArea.Top - topBorder;
			else if (bottomBorder > screen.WorkingArea.Bottom)
				y -= bottomBorder - screen.WorkingArea.Bottom;

			if (isLeft) {
				// Capping the shift at the target's X keeps the left edge from being placed past
				// screen X 0.
				double w = Math.Min(popupSize.Width, targetBottomPoint.X);
				ret.Add(new CustomPopupPlacement(new Point(-w, y), PopupPrimaryAxis.Horizontal));
				// Space between the work area's left edge and the target, less two units.
				this.MaxWidth = (targetBottomPoint.X - screen.WorkingArea.Left) / dpi - 2;

				if (this.RestrictToThisWindow != null && inSameScreen.GetValueOrDefault()) {
					double minW = 0;
					var windowOrigin = this.RestrictToThisWindow.PointToScreen(new Point(0, 0));
					// A non-positive result leaves the work-area limit in place.
					double newMaxWidth = Math.Max(minW, Math.Abs(windowOrigin.X - targetBottomPoint.X) / dpi);
					if (newMaxWidth > 0)
						this.MaxWidth = Math.Min(newMaxWidth, this.MaxWidth);
				}
				this.Left = true;
			} else {
				// Starts at the target's right edge.
				var hoge = new CustomPopupPlacement(new Point(targetSize.Width, y), PopupPrimaryAxis.Horizontal);
				ret.Add(hoge);
				// When the right side is forced, the full work area width is allowed rather than
				// only the space right of the target.
				if (this.AlwaysShowRightOfTarget)
					this.MaxWidth = Math.Abs(screen.WorkingArea.Width / dpi);
				else
					this.MaxWidth = Math.Max(0, (screen.WorkingArea.Width - targetRightPoint.X + screen.WorkingArea.Left) / dpi);
				this.Left = false;

				if (this.RestrictToThisWindow != null && inSameScreen.GetValueOrDefault()) {
					Point windowRightBottomPoint = this.RestrictToThisWindow.PointToScreen(new Point(this.RestrictToThisWindow.ActualWidth, 0));
					double newMaxWidth = Math.Max(0, (windowRightBottomPoint.X - targetRightPoint.X) / dpi - (this.RestrictToThisWindow.WindowState != System.Windows.WindowState.Maximized ? NON_CLIENT_AREA_WIDTH : 0));
					if (newMaxWidth > 0)
						this.MaxWidth = Math.Min(newMaxWidth, this.MaxWidth);
				}

			}

			// Refreshing the child's adorner layer lets the bridge follow the new position.
			if (this.Child != null) {
				var layer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(this.Child);
				if (layer != null)
					layer.Update();
			}

			return ret.ToArray();
		}

		/// <summary>
		/// Changing VerticalOffset makes the popup reposition, which reruns the callback; the net
		/// offset stays the same.
		/// </summary>
		private void ForcePlacementCalculation() {
			this.VerticalOffset += 1;
			this.VerticalOffset -= 1;
		}

		protected override void OnOpened(EventArgs e) {
			base.OnOpened(e);

			// The bridge is only built for custom placement, where Left has been computed.
			if (this.Placement == PlacementMode.Custom) {
				this.HorizontalOffset = this.Left ? this._popupPlacementOffset.Left : this._popupPlacementOffset.Right;
				FrameworkElement placementTarget = this.PlacementTarget as FrameworkElement;
				if (placementTarget != null && this.Child != null) {
					var adonerLayer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(this.Child);
					if (adonerLayer != null) {
						// Drops an adorner from an earlier opening so only one bridge is attached.
						if (this.adorner != null) adonerLayer.Remove(this.adorner);
                        this.adorner = new BridgeAdornerPopup(
							this.Child,
							placementTarget,
							this.PopupPlacementOffset.Bottom,
							this.Left,
							this.TargetMargin,
							this.BridgePlacementOffset,
							this.StraightPartWidth,
							this.ArcRadius,
							this.BufferWidth,
							this.BridgeType
						);
						this.adorner.Fill = this.BridgeFill;
						adonerLayer.Add(this.adorner);
						// Paired with the unsubscribe in OnClosed, which runs when a bridge
						// adorner is removed.
						placementTarget.SizeChanged += this.PlacementTarget_SizeChanged;
					}
				}
			}
		}

		protected override void OnClosed(EventArgs e) {
			if (this.Placement == PlacementMode.Custom) {
				var vis = this.Child;
				var adonerLayer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(vis);
				// Every BridgeAdornerPopup on the child is removed, not only the one in the
				// adorner field.
				System.Windows.Documents.Adorner[] adorners = adonerLayer == null ? null : adonerLayer.GetAdorners(vis);

				if (adorners != null)
					foreach (var a in adorners)
						if (a is BridgeAdornerPopup) {
							adonerLayer.Remove(a);
							if (this.adorner != null && this.adorner.PopupPlacementTarget != null)
								this.adorner.PopupPlacementTarget.SizeChanged -= this.PlacementTarget_SizeChanged;
						}
			}
			// Resets the width cap so the next placement pass is not limited by the old side.
			this.MaxWidth = Double.PositiveInfinity;
			base.OnClosed(e);
		}

		private void PlacementTarget_SizeChanged(object sender, SizeChangedEventArgs sc_e) {
			// The bridge is redrawn when the target resizes so it keeps matching the target.
			if (this.adorner == null) return;
			this.adorner.InvalidateVisual();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// CallerMemberName fills in the calling property's name when none is passed.
		/// </summary>
		protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null) {
			PropertyChangedEventHandler pc = this.PropertyChanged;
			if (pc != null)
				pc(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
