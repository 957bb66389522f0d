/*
 * Extends IconAndTextToggleButton so that hovering and checking are attributed to one of four
 * quadrants. On each mouse enter or move, the pointer position is compared with half the height
 * and half the width, producing a plain top flag and a tri-state left flag. When either flag
 * changes, one of four MouseEnter events is raised, and on Checked the same flags pick one of four
 * Checked events. Four quadrant rectangles are added to the adorner layer on Loaded and removed on
 * Unloaded, and each layout pass re-sizes and re-positions them. With UseMaskMode on and a
 * ContentPresenter found, each rectangle is rebuilt as a fill clipped to the button's content
 * instead of an outline. While a stylus is down, the mouse left-button-down is swallowed, and a
 * MouseDown event is raised when the stylus lifts.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DentalGUIHelper {
public class IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide : IconAndTextToggleButton {
	public delegate void thisChecked(object sender, RoutedEventArgs e);
	public delegate void thisMouseEnter(object sender, MouseEventArgs e);
	public event thisChecked CheckedTopLeft = null;
	public event thisChecked CheckedBottomLeft = null;
	public event thisChecked CheckedTopRight = null;
	public event thisChecked CheckedBottomRight = null;
	public event thisMouseEnter MouseEnterTopLeft = null;
	public event thisMouseEnter MouseEnterBottomLeft = null;
	public event thisMouseEnter MouseEnterTopRight = null;
	public event thisMouseEnter MouseEnterBottomRight = null;
	SolidColorBrush highlightBrush;
	SolidColorBrush HighlightBrush {
		get {
			// Looked up once and cached; the constructor first reads it through InitRectangle, so
			// the resource is resolved at construction. It is the SecondaryAccentBrush resource,
			// or DarkViolet when that resource is not found.
			if (highlightBrush == null)
				this.highlightBrush = (SolidColorBrush?)TryFindResource("SecondaryAccentBrush") ?? Brushes.DarkViolet;
			return highlightBrush;
		}
	}

	ContentPresenter contentPresenter;
	ContentPresenter ContentPresenter {
		get {
			// Cached only once a ContentPresenter child is found; while none is found, each access
			// searches again.
			if (contentPresenter == null)
				contentPresenter = UIHelper.FindChild<ContentPresenter>(this);
			return contentPresenter;
		}
	}

	/// <summary>
	/// Top flag and its value before the latest pointer update; the left-side setter compares the
	/// two so a move that only crosses the horizontal midline still redraws.
	/// </summary>
	bool _mouseCurosrWithinButtonTopSide = false;
	bool _mouseCurosrWithinButtonTopSideOld = false;
	private bool? _mouseCurosrWithinButtonLeftSide = null;
	private bool? MouseCurosrWithinButtonLeftSide {
		get { return _mouseCurosrWithinButtonLeftSide; }
		set {
			// Besides the rules of the side flag (redraw when it was null or changes), a change of
			// the top half since the last update also forces a redraw. This is why MouseEnter must
			// set the top flag before assigning this property.
			if (_mouseCurosrWithinButtonLeftSide == null || _mouseCurosrWithinButtonLeftSide != value || _mouseCurosrWithinButtonTopSide != _mouseCurosrWithinButtonTopSideOld) {
				_mouseCurosrWithinButtonLeftSide = value;
				if (!_showMouseCurosrButtonSide || _mouseCurosrWithinButtonLeftSide == null) {
					// SetRectangleVisibility takes its arguments in the order top-right,
					// bottom-right, top-left, bottom-left, so each branch lists the visible
					// quadrant in that position.
					SetRectangleVisibility(System.Windows.Visibility.Hidden, System.Windows.Visibility.Hidden, System.Windows.Visibility.Hidden, System.Windows.Visibility.Hidden);
				} else if (_mouseCurosrWithinButtonLeftSide == true && _mouseCurosrWithinButtonTopSide == true) { //top left
					SetRectangleVisibility(System.Windows.Visibility.Hidden, System.Windows.Visibility.Hidden, System.Windows.Visibility.Visible, System.Windows.Visibility.Hidden);

				} else if (_mouseCurosrWithinButtonLeftSide == true && _mouseCurosrWithinButtonTopSide == false) { //bottom left
					SetRectangleVisibility(System.Windows.Visibility.Hidden, System.Windows.Visibility.Hidden, System.Windows.Visibility.Hidden, System.Windows.Visibility.Visible);
				} else if (_mouseCurosrWithinButtonTopSide == true) {
					SetRectangleVisibility(System.Windows.Visibility.Visible, System.Windows.Visibility.Hidden, System.Windows.Visibility.Hidden, System.Windows.Visibility.Hidden);
				} else { //bottom right
					SetRectangleVisibility(System.Windows.Visibility.Hidden, System.Windows.Visibility.Visible, System.Windows.Visibility.Hidden, System.Windows.Visibility.Hidden);
				}
			}
		}
	}
	/// <summary>
	/// Public switch read on each layout pass; setting it to false after masks were applied does
	/// not remove them.
	/// </summary>
	public Boolean UseMaskMode = true;
	Rectangle rectTopLeft = new Rectangle();
	Rectangle rectBottomLeft = new Rectangle();
	Rectangle rectTopRight = new Rectangle();
	Rectangle rectBottomRight = new Rectangle();
	private bool _showMouseCurosrButtonSide = true;
	AdornerContentPresenter objecttl, objectbl, objecttr, objectbr;
	AdornerLayer addedAdornerLayer;
	public IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide() {
		InitRectangle(rectTopLeft);
		InitRectangle(rectBottomLeft);
		InitRectangle(rectTopRight);
		InitRectangle(rectBottomRight);
		this.Loaded += IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_Loaded;
		this.Unloaded += IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_Unloaded;
		this.LayoutUpdated += IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_LayoutUpdated;
		this.Checked += IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_Checked;
		this.Unchecked += IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_Unchecked;
		this.MouseEnter += IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_MouseEnter;
		this.MouseLeave += IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_MouseLeave;
		this.MouseMove += IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_MouseMove;
		this.IsEnabledChanged += IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_IsEnabledChanged;
		this.PreviewStylusDown += IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_PreviewStylusDown;
		this.PreviewStylusUp += IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_PreviewStylusUp;
	}
	/// <summary>
	/// Sized from ActualWidth and ActualHeight, which are 0 during construction, so the real size
	/// is set in the LayoutUpdated handler.
	/// </summary>
	private void InitRectangle(Rectangle rect) {
		// Not hit-testable, so the rectangles never take mouse events from the button underneath.
		rect.IsHitTestVisible = false;
		rect.Visibility = System.Windows.Visibility.Hidden;
		rect.Fill = Brushes.Transparent;
		rect.Opacity = 1;
		rect.StrokeThickness = 2;
		rect.Stroke = HighlightBrush;
		// Left/Top alignment turns the margins set in LayoutUpdated into offsets from the button's
		// top-left corner.
		rect.HorizontalAlignment = HorizontalAlignment.Left;
		rect.VerticalAlignment = VerticalAlignment.Top;
		rect.Height = ActualHeight / 2;
		rect.Width = ActualWidth / 2;
	}
	private void SetRectangleVisibility(System.Windows.Visibility topRight, System.Windows.Visibility bottomRight, System.Windows.Visibility topLeft, System.Windows.Visibility bottomLeft) {
		this.rectTopRight.Visibility = topRight;
		this.rectBottomRight.Visibility = bottomRight;
		this.rectTopLeft.Visibility = topLeft;
		this.rectBottomLeft.Visibility = bottomLeft;
	}


	/// <summary>
	/// Attached only between stylus down and stylus up; marking the event handled stops the
	/// left-button-down that comes with the stylus press from reaching the button.
	/// </summary>
	private void IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
		e.Handled = true;
	}
	private void IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_PreviewStylusUp(object sender, StylusEventArgs e) {
		// Detaches the suppressor so later mouse input reaches the button again, then raises a
		// MouseDown routed event for the left button on this control.
		this.PreviewMouseLeftButtonDown -= IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_PreviewMouseLeftButtonDown;
		MouseButtonEventArgs eventArgs = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left);
		eventArgs.RoutedEvent = Mouse.MouseDownEvent;
		this.RaiseEvent(eventArgs);
	}
	private void IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_PreviewStylusDown(object sender, StylusDownEventArgs e) {
		// Removing before adding keeps at most one subscription if several stylus-down events
		// arrive without an up.
		this.PreviewMouseLeftButtonDown -= IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_PreviewMouseLeftButtonDown;
		this.PreviewMouseLeftButtonDown += IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_PreviewMouseLeftButtonDown;
	}
	private void IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e) {
		if (!(sender is IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide)) return;
		IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide obj = sender as IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide;

		// Both branches set the side to null so every rectangle hides immediately; they differ
		// only in whether later hovering may highlight a quadrant.
		if (obj.IsEnabled) {
			_showMouseCurosrButtonSide = true;
			MouseCurosrWithinButtonLeftSide = null;
		} else {
			_showMouseCurosrButtonSide = false;
			MouseCurosrWithinButtonLeftSide = null;
		}
	}
	private void IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_LayoutUpdated(object sender, EventArgs e) {
		Thickness m_tr = rectTopRight.Margin;
		Thickness m_bl = rectBottomLeft.Margin;
		Thickness m_br = rectTopRight.Margin;
		// For a 120x80 button, every rectangle is 60x40, top-right sits at (60,0), bottom-left at
		// (0,40) and bottom-right at (60,40).
		m_tr.Left = ActualWidth / 2;
		m_bl.Top = ActualHeight / 2;
		m_br.Left = ActualWidth / 2;
		m_br.Top = ActualHeight / 2;
		rectTopRight.Margin = m_tr;
		rectBottomLeft.Margin = m_bl;
		rectBottomRight.Margin = m_br;
		rectTopLeft.Width = ActualWidth / 2;
		rectBottomLeft.Width = ActualWidth / 2;
		rectTopRight.Width = ActualWidth / 2;
		rectBottomRight.Width = ActualWidth / 2;
		rectTopLeft.Height = ActualHeight / 2;
		rectBottomLeft.Height = ActualHeight / 2;
		rectTopRight.Height = ActualHeight / 2;
		rectBottomRight.Height = ActualHeight / 2;

		// Runs after the margins are updated because InitMaskMode reads rect.Margin to align each
		// mask with its quadrant.
		if (UseMaskMode)
			if (ContentPresenter != null) {
				InitMaskMode(ref rectTopLeft);
				InitMaskMode(ref rectBottomLeft);
				InitMaskMode(ref rectTopRight);
				InitMaskMode(ref rectBottomRight);
			}
	}
	private void InitMaskMode(ref Rectangle rect) {
		// The VisualBrush is bound to the ContentPresenter so it follows the content's current
		// rendering, and it is rebuilt on every layout pass so the viewport matches the current
		// size.
		var binding = new System.Windows.Data.Binding();
		binding.Source = ContentPresenter;
		VisualBrush mybrush = new VisualBrush();
		System.Windows.Data.BindingOperations.SetBinding(mybrush, VisualBrush.VisualProperty, binding);
		mybrush.Stretch = Stretch.None; // Don't stretch the brush outside of the Viewport
		mybrush.ViewportUnits = BrushMappingMode.Absolute;
		// A full-size viewport moved back by the rectangle's own offset makes each quadrant show
		// its own part of the content. For a 120x80 button, bottom-right (margin 60,40) gets
		// viewport (-60,-40,120,80).
		mybrush.Viewport = new Rect(-1 * rect.Margin.Left, -1 * rect.Margin.Top, ActualWidth, ActualHeight);
		// The content's opacity acts as a mask, so the highlight colour is painted only where the
		// content is drawn; the stroke is made transparent so no outline remains.
		rect.OpacityMask = mybrush;
		rect.Fill = HighlightBrush;
		rect.Stroke = Brushes.Transparent;
	}

	private void IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_Checked(object sender, RoutedEventArgs e) {
		// A null or false side falls to the right branch, and within each side a missing top
		// subscriber falls to the bottom event (if subscribed). A check with no known pointer
		// position therefore reports as bottom-right, or top-right if the top flag is still set.
		if (MouseCurosrWithinButtonLeftSide == true) {
			if (_mouseCurosrWithinButtonTopSide == true && CheckedTopLeft != null)
				CheckedTopLeft(sender, e);
			else if (CheckedBottomLeft != null)
				CheckedBottomLeft(sender, e);
		} else {
			if (_mouseCurosrWithinButtonTopSide == true && CheckedTopRight != null)
				CheckedTopRight(sender, e);
			else if (CheckedBottomRight != null)
				CheckedBottomRight(sender, e);
		}
		// Stops highlighting after a check; assigning null through the property hides all four
		// rectangles at once.
		_showMouseCurosrButtonSide = false;
		MouseCurosrWithinButtonLeftSide = null;
	}
	private void IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_Unchecked(object sender, RoutedEventArgs e) {
		IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide obj = sender as IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide;
		// Away from the pointer, flags are reset without the setter, leaving the rectangles hidden
		// as the Checked handler left them. Under the pointer, highlighting is re-enabled for the
		// next mouse move.
		if (obj == null || obj.IsMouseOver == false)
			ResetToInitialState();
		else {
			_showMouseCurosrButtonSide = true;
			MouseCurosrWithinButtonLeftSide = null;
		}
	}
	private void IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_MouseEnter(object sender, MouseEventArgs e) {
		var mouseCurosrWithinButtonLeftSideOld = MouseCurosrWithinButtonLeftSide;
		var coord = e.GetPosition(this);
		// The previous top flag is saved and the new one computed before the left property is
		// assigned, so the setter sees both and redraws when only the vertical half changed.
		_mouseCurosrWithinButtonTopSideOld = _mouseCurosrWithinButtonTopSide;
		// Strict less-than puts the midline in the bottom and right halves: with a 100x60 button,
		// point (49,29) is top-left and (50,30) is bottom-right.
		if (coord.Y < ActualHeight / 2)
			_mouseCurosrWithinButtonTopSide = true;
		else
			_mouseCurosrWithinButtonTopSide = false;
		if (coord.X < ActualWidth / 2)
			MouseCurosrWithinButtonLeftSide = true;
		else
			MouseCurosrWithinButtonLeftSide = false;

		// Raises an event only when the quadrant changes, including first entry from a null side,
		// so moving within one quadrant raises nothing.
		if (mouseCurosrWithinButtonLeftSideOld != MouseCurosrWithinButtonLeftSide || _mouseCurosrWithinButtonTopSideOld != _mouseCurosrWithinButtonTopSide) {
			if (MouseCurosrWithinButtonLeftSide == true) {
				if (_mouseCurosrWithinButtonTopSide == true && MouseEnterTopLeft != null)
					MouseEnterTopLeft(sender, e);
				else if (MouseEnterBottomLeft != null)
					MouseEnterBottomLeft(sender, e);
			} else {
				if (_mouseCurosrWithinButtonTopSide == true && MouseEnterTopRight != null)
					MouseEnterTopRight(sender, e);
				else if (MouseEnterBottomRight != null)
					MouseEnterBottomRight(sender, e);
			}
		}
	}
	private void IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_MouseLeave(object sender, MouseEventArgs e) {
		MouseCurosrWithinButtonLeftSide = null;
	}
	private void IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_MouseMove(object sender, MouseEventArgs e) {
		// Reusing the enter logic makes the quadrant events fire when the pointer crosses a
		// midline without leaving the button.
		IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_MouseEnter(sender, e);
	}
	/// <summary>
	/// Writes fields directly, bypassing the setter, so rectangle visibility is not changed here.
	/// </summary>
	private void ResetToInitialState() {
		_showMouseCurosrButtonSide = true;
		_mouseCurosrWithinButtonTopSide = false;
		_mouseCurosrWithinButtonTopSideOld = false;
		_mouseCurosrWithinButtonLeftSide = null;
	}
	private void IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_Unloaded(object sender, RoutedEventArgs e) {
		ResetToInitialState();
		// Removing the adorners and clearing addedAdornerLayer lets the next Loaded add the same
		// adorners again.
		if (addedAdornerLayer != null) {
			addedAdornerLayer.Remove(objecttl);
			addedAdornerLayer.Remove(objectbl);
			addedAdornerLayer.Remove(objecttr);
			addedAdornerLayer.Remove(objectbr);
			addedAdornerLayer = null;
		}
	}
	private void IconAndTextToggleButtonWithLogicalLeftRightTopBottomSide_Loaded(object sender, RoutedEventArgs e) {
		AdornerLayer myAdornerLayer = AdornerLayer.GetAdornerLayer(this);

		// Skipping when addedAdornerLayer is set stops the adorners from being added twice; with
		// no adorner layer above the button, no highlight is shown.
		if (myAdornerLayer != null && addedAdornerLayer == null) {
			if (objecttl == null) objecttl = new AdornerContentPresenter(this, rectTopLeft);
			myAdornerLayer.Add(objecttl);

			if (objectbl == null) objectbl = new AdornerContentPresenter(this, rectBottomLeft);
			myAdornerLayer.Add(objectbl);

			if (objecttr == null) objecttr = new AdornerContentPresenter(this, rectTopRight);
			myAdornerLayer.Add(objecttr);

			if (objectbr == null) objectbr = new AdornerContentPresenter(this, rectBottomRight);
			myAdornerLayer.Add(objectbr);

			addedAdornerLayer = myAdornerLayer;
		}
	}

}
}
