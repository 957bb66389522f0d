/*
 * Extends IconAndTextToggleButton so that hovering and checking are attributed to the left or
 * right half of the button. Mouse enter and move handlers compare the pointer's X with half of
 * ActualWidth and store the result in a tri-state side flag. When the side changes they raise
 * MouseEnterLeft or MouseEnterRight, and the Checked handler reads the same flag to choose between
 * CheckedLeft and CheckedRight. Two outline rectangles, added to the adorner layer on Loaded,
 * removed on Unloaded and resized on every layout pass, mark the hovered half. While a stylus is
 * down, the mouse left-button-down is swallowed, and a MouseDown event is raised when the stylus
 * lifts.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DentalGUIHelper {
public class IconAndTextToggleButtonWithLogicalLeftRightSide : IconAndTextToggleButton {
	public delegate void thisChecked(object sender, RoutedEventArgs e);
	public delegate void thisMouseEnter(object sender, MouseEventArgs e);
	public event thisChecked CheckedLeft = null;
	public event thisChecked CheckedRight = null;
	public event thisMouseEnter MouseEnterLeft = null;
	public event thisMouseEnter MouseEnterRight = null;

	/// <summary>
	/// Tri-state hover side: true for the left half, false for the right, null when the pointer is
	/// outside, the button is disabled, or it has just been checked.
	/// </summary>
	private bool? _mouseCurosrWithinButtonLeftSide = null;
	private bool? MouseCurosrWithinButtonLeftSide {
		get { return _mouseCurosrWithinButtonLeftSide; }
		set {
			// Redraws only when the stored side was null or the new value differs. Assigning null
			// while already null still hides both rectangles, but repeating the same side does
			// nothing, so MouseMove does not touch visibility on every pixel.
			if (_mouseCurosrWithinButtonLeftSide == null || _mouseCurosrWithinButtonLeftSide != value) {
				_mouseCurosrWithinButtonLeftSide = value;
				if (!_showMouseCurosrButtonSide || _mouseCurosrWithinButtonLeftSide == null) {
					rectRight.Visibility = System.Windows.Visibility.Hidden;
					rectLeft.Visibility = System.Windows.Visibility.Hidden;
				} else if (_mouseCurosrWithinButtonLeftSide == true) {
					rectRight.Visibility = System.Windows.Visibility.Hidden;
					rectLeft.Visibility = System.Windows.Visibility.Visible;
				} else {
					rectRight.Visibility = System.Windows.Visibility.Visible;
					rectLeft.Visibility = System.Windows.Visibility.Hidden;
				}
			}
		}
	}
	/// <summary>
	/// Outline rectangles for the hovered half; they sit in the adorner layer, not in the button's
	/// own visual tree.
	/// </summary>
	Rectangle rectLeft = new Rectangle();
	Rectangle rectRight = new Rectangle();
	/// <summary>
	/// Cleared after a check and while disabled so no half is outlined; set again on enable,
	/// uncheck or reset.
	/// </summary>
	private bool _showMouseCurosrButtonSide = true;
	/// <summary>
	/// Created once and reused across Loaded/Unloaded cycles; addedAdornerLayer is the layer they
	/// are currently in, or null when they are not added.
	/// </summary>
	AdornerContentPresenter objectLeft, objectRight;
	AdornerLayer addedAdornerLayer;
	public IconAndTextToggleButtonWithLogicalLeftRightSide() {
		// ActualWidth and ActualHeight are still 0 during construction, so the rectangles start
		// with zero size until the LayoutUpdated handler sizes them.
		InitRectangle(rectLeft);
		InitRectangle(rectRight);
		this.Loaded += IconAndTextToggleButtonWithLogicalLeftRightSide_Loaded;
		this.Unloaded += IconAndTextToggleButtonWithLogicalLeftRightSide_Unloaded;
		this.LayoutUpdated += IconAndTextToggleButtonWithLogicalLeftRightSide_LayoutUpdated;
		this.Checked += IconAndTextToggleButtonWithLogicalLeftRightSide_Checked;
		this.Unchecked += IconAndTextToggleButtonWithLogicalLeftRightSide_Unchecked;
		this.MouseEnter += IconAndTextToggleButtonWithLogicalLeftRightSide_MouseEnter;
		this.MouseLeave += IconAndTextToggleButtonWithLogicalLeftRightSide_MouseLeave;
		this.MouseMove += IconAndTextToggleButtonWithLogicalLeftRightSide_MouseMove;
		this.IsEnabledChanged += IconAndTextToggleButtonWithLogicalLeftRightSide_IsEnabledChanged;
		this.PreviewStylusDown += IconAndTextToggleButtonWithLogicalLeftRightSide_PreviewStylusDown;
		this.PreviewStylusUp += IconAndTextToggleButtonWithLogicalLeftRightSide_PreviewStylusUp;
	}
	private void InitRectangle(Rectangle rect) {
		// Not hit-testable, so the outline never takes mouse events from the button, which would
		// break the side tracking.
		rect.IsHitTestVisible = false;
		rect.Visibility = System.Windows.Visibility.Hidden;
		rect.Fill = Brushes.Transparent;
		rect.Opacity = 1;
		rect.StrokeThickness = 2;
		rect.Stroke = Brushes.DarkViolet;
		rect.HorizontalAlignment = HorizontalAlignment.Left;
		rect.VerticalAlignment = VerticalAlignment.Top;
		rect.Height = ActualHeight;
		rect.Width = ActualWidth / 2;
	}

	/// <summary>
	/// Attached only between stylus down and stylus up; marking the event handled stops the
	/// left-button-down that comes with the stylus press from reaching the button.
	/// </summary>
	private void IconAndTextToggleButtonWithLogicalLeftRightSide_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
		e.Handled = true;
	}
	private void IconAndTextToggleButtonWithLogicalLeftRightSide_PreviewStylusUp(object sender, StylusEventArgs e) {
		this.PreviewMouseLeftButtonDown -= IconAndTextToggleButtonWithLogicalLeftRightSide_PreviewMouseLeftButtonDown;
		MouseButtonEventArgs eventArgs = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left);
		eventArgs.RoutedEvent = Mouse.MouseDownEvent;
		this.RaiseEvent(eventArgs);
	}
	private void IconAndTextToggleButtonWithLogicalLeftRightSide_PreviewStylusDown(object sender, StylusDownEventArgs e) {
		// Removing before adding keeps at most one subscription if several stylus-down events
		// arrive without an up.
		this.PreviewMouseLeftButtonDown -= IconAndTextToggleButtonWithLogicalLeftRightSide_PreviewMouseLeftButtonDown;
		this.PreviewMouseLeftButtonDown += IconAndTextToggleButtonWithLogicalLeftRightSide_PreviewMouseLeftButtonDown;
	}
	private void IconAndTextToggleButtonWithLogicalLeftRightSide_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e) {
		if (!(sender is IconAndTextToggleButtonWithLogicalLeftRightSide)) return;
		IconAndTextToggleButtonWithLogicalLeftRightSide obj = sender as IconAndTextToggleButtonWithLogicalLeftRightSide;

		// Both branches set the side to null so the rectangles hide at once; they differ only in
		// whether later hovering may outline a half.
		if (obj.IsEnabled) {
			_showMouseCurosrButtonSide = true;
			MouseCurosrWithinButtonLeftSide = null;
		} else {
			_showMouseCurosrButtonSide = false;
			MouseCurosrWithinButtonLeftSide = null;
		}
	}
	private void IconAndTextToggleButtonWithLogicalLeftRightSide_LayoutUpdated(object sender, EventArgs e) {
		// Thickness is a struct, so the margin is copied, changed and written back. For a 120x40
		// button each rectangle becomes 60x40, with the right one offset 60 from the left edge.
		Thickness m_right = rectRight.Margin;
		m_right.Left = ActualWidth / 2;
		rectRight.Margin = m_right;
		rectLeft.Width = ActualWidth / 2;
		rectRight.Width = ActualWidth / 2;
		rectLeft.Height = ActualHeight;
		rectRight.Height = ActualHeight;
	}
	private void IconAndTextToggleButtonWithLogicalLeftRightSide_Checked(object sender, RoutedEventArgs e) {
		// When the side is null or false, or CheckedLeft has no subscriber, CheckedRight is raised
		// instead (if subscribed), so a check made without a known pointer side is reported as
		// right.
		if (MouseCurosrWithinButtonLeftSide == true && CheckedLeft != null)
			CheckedLeft(sender, e);
		else if (CheckedRight != null)
			CheckedRight(sender, e);
		_showMouseCurosrButtonSide = false;
		MouseCurosrWithinButtonLeftSide = null;
	}
	private void IconAndTextToggleButtonWithLogicalLeftRightSide_Unchecked(object sender, RoutedEventArgs e) {
		IconAndTextToggleButtonWithLogicalLeftRightSide obj = sender as IconAndTextToggleButtonWithLogicalLeftRightSide;
		// Away from the pointer, state is reset without the setter, leaving both rectangles hidden
		// as the Checked handler left them. Under the pointer, highlighting is re-enabled and the
		// next mouse move outlines a side.
		if (obj == null || obj.IsMouseOver == false)
			ResetToInitialState();
		else {
			_showMouseCurosrButtonSide = true;
			MouseCurosrWithinButtonLeftSide = null;
		}
	}
	private void IconAndTextToggleButtonWithLogicalLeftRightSide_MouseEnter(object sender, MouseEventArgs e) {
		var mouseCurosrWithinButtonLeftSideOld = MouseCurosrWithinButtonLeftSide;
		// Strict less-than puts the exact midpoint on the right: with ActualWidth 100, X 49.9 is
		// left and X 50 is right.
		if (e.GetPosition(this).X < ActualWidth / 2)
			MouseCurosrWithinButtonLeftSide = true;
		else
			MouseCurosrWithinButtonLeftSide = false;

		// Events fire only on a side change, including from null on first entry, so moving within
		// one half raises nothing.
		if (mouseCurosrWithinButtonLeftSideOld != MouseCurosrWithinButtonLeftSide) {
			if (MouseCurosrWithinButtonLeftSide == true && MouseEnterLeft != null)
				MouseEnterLeft(sender, e);
			else if (MouseEnterRight != null)
				MouseEnterRight(sender, e);
		}
	}
	private void IconAndTextToggleButtonWithLogicalLeftRightSide_MouseLeave(object sender, MouseEventArgs e) {
		MouseCurosrWithinButtonLeftSide = null;
	}
	private void IconAndTextToggleButtonWithLogicalLeftRightSide_MouseMove(object sender, MouseEventArgs e) {
		// Reusing the enter logic makes the side events fire when the pointer crosses the midline
		// without leaving the button.
		IconAndTextToggleButtonWithLogicalLeftRightSide_MouseEnter(sender, e);
	}
	private void ResetToInitialState() {
		_showMouseCurosrButtonSide = true;
		// Writes the backing field directly, so unlike the setter it does not change rectangle
		// visibility.
		_mouseCurosrWithinButtonLeftSide = null;
	}
	private void IconAndTextToggleButtonWithLogicalLeftRightSide_Unloaded(object sender, RoutedEventArgs e) {
		ResetToInitialState();
		if (addedAdornerLayer != null) {
			addedAdornerLayer.Remove(objectLeft);
			addedAdornerLayer.Remove(objectRight);
			addedAdornerLayer = null;
		}
	}
	private void IconAndTextToggleButtonWithLogicalLeftRightSide_Loaded(object sender, RoutedEventArgs e) {
		AdornerLayer myAdornerLayer = AdornerLayer.GetAdornerLayer(this);

		// Skipping when addedAdornerLayer is set avoids adding the adorners twice; with no adorner
		// layer above the button, no outline is shown.
		if (myAdornerLayer != null && addedAdornerLayer == null) {
			if (objectLeft == null) objectLeft = new AdornerContentPresenter(this, rectLeft);
			myAdornerLayer.Add(objectLeft);

			if (objectRight == null) objectRight = new AdornerContentPresenter(this, rectRight);
			myAdornerLayer.Add(objectRight);

			addedAdornerLayer = myAdornerLayer;
		}
	}
}
}
