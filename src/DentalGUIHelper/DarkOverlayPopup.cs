/*
 * Dims a popup's placement target with an adorner and lays the popup's content over that target.
 * OnOpened attaches a DarkenAdorner to the resolved target, where a Window resolves to its
 * outermost AdornerDecorator. It also follows the parent window's move, size and DPI events to
 * reposition the native popup window, and binds stretched children to the target's size. With
 * OverlayAsPopupMode set, the child is wrapped in a DarkOverlayContentControl painted with
 * TargetOverlayBrush, the adorner is drawn transparent, and the wrapper is moved into a borderless
 * modal DarkOverlayContentWindow at the target's screen position. OnClosed, or clearing the mode,
 * reverses these steps and puts the content back into Child.
 */
using DentalConfig.Converters;
using DentalConfig.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Runtime.InteropServices;
using System.Xml;
using System.Windows.Interop;

namespace DentalGUIHelper
{
    public class DarkOverlayPopup : Popup
    {          
        /// <summary>
        /// Default for TargetOverlayBrush is black at half opacity. It is static, so every popup
        /// without its own brush shares this one instance.
        /// </summary>
        private static SolidColorBrush _defaultHostOverlayBrush = new SolidColorBrush(Colors.Black) { Opacity = 0.5 };
        /// <summary>
        /// In normal mode the adorner paints this brush over the target. In overlay mode it is
        /// bound as the background of the wrapping content control instead.
        /// </summary>
        public static readonly DependencyProperty TargetOverlayBrushProperty = DependencyProperty.Register("TargetOverlayBrush", typeof(Brush), typeof(DarkOverlayPopup), new PropertyMetadata(_defaultHostOverlayBrush));
		public static readonly DependencyProperty OverlayAsPopupModeProperty = DependencyProperty.Register("OverlayAsPopupMode", typeof(bool), typeof(DarkOverlayPopup), new PropertyMetadata()
		{
			PropertyChangedCallback = new PropertyChangedCallback((o, e) =>
			{
				var popup = o as DarkOverlayPopup;
				if (popup is null)
				{ return; }

				var overlayAsPopupMode = (bool)e.NewValue;

				// An open popup gets its adorner replaced at once. Overlay mode uses a transparent
				// adorner because the dimming then comes from the content control's background.
				if (popup.IsOpen)
                {
					DarkenAdorner.Attach(GetActualTarget(popup.PlacementTarget, overlayAsPopupMode), overlayAsPopupMode ? Brushes.Transparent : popup.TargetOverlayBrush, popup.OverlayAsPopupMode);
				}

				if(overlayAsPopupMode)
                {
					// With no resolvable target yet, for example a null PlacementTarget, setup
					// waits for the next Opened event. Removing the handler before adding it keeps
					// at most one subscription.
					if(GetActualTarget(popup.PlacementTarget, overlayAsPopupMode) is null)
                    {
						popup.Opened -= OverlayAsPopupMode_InitialOpened;
						popup.Opened += OverlayAsPopupMode_InitialOpened;
					}
					else
					{
						SetupOverlayAsPopupWindow(popup);
					}
				}
				else
                {
					// Turning the mode off unwraps the original child from the content control
					// before it is put back as Child.
					if(popup.Child is not null && popup.Child is DarkOverlayContentControl overlayControl)
                    {
						var child = overlayControl.Content as UIElement;
						overlayControl.Content = null;
						popup.Child = child;
					}

					popup.Opened -= OverlayAsPopupMode_InitialOpened;
					popup.Opened -= ResetContentControlSizeBindingsOnOpened;
					// CanClose must be set first or OnClosing cancels the close. Content is
					// detached from the window before it becomes Child again, because a WPF
					// element can have only one logical parent.
					if (popup.OverlayAsPopupWindow is not null)
					{
						popup.OverlayAsPopupWindow.CanClose = true;
						popup.OverlayAsPopupWindow.Close();
						var content = popup.OverlayAsPopupWindow.Content as UIElement;
						popup.OverlayAsPopupWindow.Content = null;
						popup.Child = content;
						popup.OverlayAsPopupWindow = null;
					}
				}
			})
		});
        public Brush TargetOverlayBrush
        {
            get => (Brush)GetValue(TargetOverlayBrushProperty);
            set => SetValue(TargetOverlayBrushProperty, value);
        }

		public bool OverlayAsPopupMode
		{
			get => (bool)GetValue(OverlayAsPopupModeProperty);
			set => SetValue(OverlayAsPopupModeProperty, value);
		}

		/// <summary>
		/// Set only while overlay mode has its content window open; null otherwise.
		/// </summary>
		private DarkOverlayContentWindow OverlayAsPopupWindow
		{
			get => (DarkOverlayContentWindow)GetValue(OverlayAsPopupWindowProperty);
			set => SetValue(OverlayAsPopupWindowProperty, value);
		}
		private static readonly DependencyProperty OverlayAsPopupWindowProperty = DependencyProperty.Register("OverlayAsPopupWindow", typeof(DarkOverlayContentWindow), typeof(DarkOverlayPopup), new PropertyMetadata());
		/// <summary>
		/// Window containing PlacementTarget while the popup is open. It is kept so OnClosed can
		/// unsubscribe the same handlers.
		/// </summary>
		private Window _parentWindow;

		public DarkOverlayPopup()
		{
			// StaysOpen keeps outside clicks from closing the popup. Custom placement routes all
			// WPF positioning through PlacePopup. The Topmost value set here is read back by
			// RefreshPopupPosition.
			StaysOpen = true;
			AllowsTransparency = true;
			Placement = PlacementMode.Custom;
			CustomPopupPlacementCallback = new CustomPopupPlacementCallback(PlacePopup);
			PopupService.SetMoveWithParentWindow(this, true);
			PopupService.SetTopmost(this, false);
		}

		public DarkOverlayPopup(FrameworkElement content) : this()
		{
			Child = content;
		}

		/// <summary>
		/// One-shot handler: it unsubscribes itself, then builds the overlay window only if a
		/// target can be resolved by then.
		/// </summary>
		static void OverlayAsPopupMode_InitialOpened(object sender, EventArgs e)
		{
			if (!(sender is DarkOverlayPopup darkOverlayPopup))
			{ return; }
			darkOverlayPopup.Opened -= OverlayAsPopupMode_InitialOpened;

			if (GetActualTarget(darkOverlayPopup.PlacementTarget, darkOverlayPopup.OverlayAsPopupMode) is null)
			{ return; }

			SetupOverlayAsPopupWindow(darkOverlayPopup);
		}

		/// <summary>
		/// Wraps Child in a DarkOverlayContentControl. The wrapper's background follows
		/// TargetOverlayBrush, and its content alignment follows the child's alignment, so the
		/// child keeps its placement inside the dimmed area. ResetAutoSizeChild runs before
		/// re-parenting so it clears bindings from the old Child. AutoSizeChild runs after it so
		/// the new wrapper is sized. ApplyTemplate forces the parsed template to be built at once.
		/// </summary>
		static void SetDarkOverlayContentControl(DarkOverlayPopup popup)
		{
			if (popup is null)
			{ return; }

			Binding backgroundBinding = new Binding
			{
				Source = popup,
				Path = new PropertyPath(DarkOverlayPopup.TargetOverlayBrushProperty),
			};

			DarkOverlayContentControl contentControl = new DarkOverlayContentControl(popup.DataContext);

			popup.Opened -= ResetContentControlSizeBindingsOnOpened;
			popup.Opened += ResetContentControlSizeBindingsOnOpened;
			DarkOverlayContentControlResetAlignmentBindings(ref contentControl, popup.Child as FrameworkElement);
			contentControl.SetBinding(ContentControl.BackgroundProperty, backgroundBinding);
			popup.ResetAutoSizeChild();
			contentControl.Content = popup.Child;
			popup.Child = contentControl;
			popup.AutoSizeChild();
			contentControl.ApplyTemplate();
		}

		/// <summary>
		/// If the popup is closed, this only wraps the child. If it is open, it also sizes the
		/// wrapper to the target and moves the wrapper out of the popup into a new content window.
		/// </summary>
		static void SetupOverlayAsPopupWindow(DarkOverlayPopup popup)
		{
			if (popup is null)
			{ return; }

			// Change child to dark overlay content control to enable setting the host adorner to transparent
			if(popup.Child is not null && popup.Child is not DarkOverlayContentControl)
            {
				SetDarkOverlayContentControl(popup);
			}

			if (popup.IsOpen)
			{
				var target = GetActualTarget(popup.PlacementTarget, popup.OverlayAsPopupMode);
				if (target is null)
				{ return; }
				var contentControl = popup.Child as DarkOverlayContentControl;

				// The wrapper is bound to the target's actual size so its background covers the
				// whole target.
				DarkOverlayContentControlResetSizeBindings(ref contentControl, target);

				// Child is cleared before the wrapper becomes the window's content, because the
				// wrapper cannot have two parents.
				popup.Child = null;

				// Get the location of the target control
				var targetLoc = target.PointToScreen(new Point(0d, 0d));

				// Get the DPI scaling factor, because PointToScreen returns the physical device coordinates. The fancy
				// WPFScreen class is just to get the DPI factor from the screen on which the window the target control
				// is in is currently displayed on
				var window = Window.GetWindow(target);
				if (window != null)
				{
					var screen = DentalConfig.Utils.WPFScreen.GetScreenFrom(window);
					if (screen != null)
					{
						var dpiSF = DentalConfig.Utils.WPFScreen.GetDpiScaleFactor(screen);
						// Dividing by the scale factor turns the physical point into the units
						// Window.Left/Top use. For example, a factor of 1.5 on each axis turns
						// (300, 210) into (200, 140).
						targetLoc.X /= dpiSF.X;
						targetLoc.Y /= dpiSF.Y;
					}
				}

				// Set the position of the content window relative to the target control
				var contentWindow = new DarkOverlayContentWindow(popup.DataContext);
				contentWindow.Left = targetLoc.X;
				contentWindow.Top = targetLoc.Y;
				contentWindow.Owner = Window.GetWindow(target);
				contentWindow.Content = contentControl;
				popup.OverlayAsPopupWindow = contentWindow;

				// ShowDialog is modal and does not return until the window is closed. Closing
				// happens through OnClosed or by clearing OverlayAsPopupMode, and both set
				// CanClose first.
				contentWindow.ShowDialog();
			}
		}

		/// <summary>
		/// Re-binds the wrapper's size on each Opened event. The placement target may have changed
		/// since the popup was last open.
		/// </summary>
		private static void ResetContentControlSizeBindingsOnOpened(object sender, EventArgs e)
		{
			if (!(sender is DarkOverlayPopup popup))
			{ return; }
			if (!(popup.Child is DarkOverlayContentControl contentControl))
			{ return; }

			DarkOverlayContentControlResetSizeBindings(ref contentControl, GetActualTarget(popup.PlacementTarget, popup.OverlayAsPopupMode));
		}

		/// <summary>
		/// Binds the wrapper's Width and Height to the target's ActualWidth and ActualHeight. Old
		/// bindings are cleared and the wrapper is measured unconstrained before the new bindings
		/// are set. Returns without changes when either argument is null.
		/// </summary>
		static void DarkOverlayContentControlResetSizeBindings(ref DarkOverlayContentControl contentControl, UIElement placementTarget)
		{
			if (contentControl is null || placementTarget is null)
			{ return; }

			BindingOperations.ClearBinding(contentControl, DarkOverlayContentControl.WidthProperty);
			BindingOperations.ClearBinding(contentControl, DarkOverlayContentControl.HeightProperty);

			contentControl.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

			Binding ActualWidthBinding = new Binding("ActualWidth")
			{
				Source = placementTarget
			};

			Binding ActualHeightBinding = new Binding("ActualHeight")
			{
				Source = placementTarget
			};

			contentControl.SetBinding(DarkOverlayContentControl.WidthProperty, ActualWidthBinding);
			contentControl.SetBinding(DarkOverlayContentControl.HeightProperty, ActualHeightBinding);
		}

		/// <summary>
		/// Mirrors the child's own HorizontalAlignment and VerticalAlignment onto the wrapper's
		/// content alignment, which the wrapper's template applies to its ContentPresenter.
		/// </summary>
		static void DarkOverlayContentControlResetAlignmentBindings(ref DarkOverlayContentControl contentControl, FrameworkElement child)
        {
			if (contentControl is null || child is null)
			{ return; }

			BindingOperations.ClearBinding(contentControl, DarkOverlayContentControl.HorizontalContentAlignmentProperty);
			BindingOperations.ClearBinding(contentControl, DarkOverlayContentControl.VerticalContentAlignmentProperty);

			Binding horizontalAlignmentBinding = new Binding("HorizontalAlignment")
			{
				Source = child
			};

			Binding verticalAlignmentBinding = new Binding("VerticalAlignment")
			{
				Source = child
			};
			contentControl.SetBinding(DarkOverlayContentControl.HorizontalContentAlignmentProperty, horizontalAlignmentBinding);
			contentControl.SetBinding(DarkOverlayContentControl.VerticalContentAlignmentProperty, verticalAlignmentBinding);
		}

		/// <summary>
		/// A Window target is replaced by the outermost AdornerDecorator above its content. If none
		/// exists, the content itself is used, or null when the content is not a UIElement. Any
		/// other target is returned unchanged.
		/// </summary>
		static UIElement GetActualTarget(UIElement target, bool overlayAsPopupMode)
        {
			if (target is null)
			{ return null; }

			if (target is Window window)
            {
				target = GetHighestVisualAdornerDecorator(window.Content as UIElement);
			}

			return target;
		}

		/// <summary>
		/// Walks every visual ancestor up to the root and keeps the last AdornerDecorator it meets,
		/// so the one nearest the root wins. Returns the target itself when none is found.
		/// </summary>
		static UIElement GetHighestVisualAdornerDecorator(UIElement target)
        {
			if (target is null)
			{ return null; }

			AdornerDecorator attachedAdornerDecorator = null;

			UIElement currParent = VisualTreeHelper.GetParent(target) as UIElement;
			while(currParent is not null)
            {
				if(currParent is AdornerDecorator adornerDecorator)
                {
					attachedAdornerDecorator = adornerDecorator;
				}

				currParent = VisualTreeHelper.GetParent(currParent) as UIElement;
			}

			if(attachedAdornerDecorator is not null)
            {
				return attachedAdornerDecorator;
            }

			return target;
        }

		/// <summary>
		/// The adorner is attached first and the overlay window is set up last. In overlay mode
		/// ShowDialog blocks, so base.OnOpened, and with it the Opened handlers, runs only after
		/// the content window has closed.
		/// </summary>
		protected override void OnOpened(EventArgs e)
		{
			DarkenAdorner.Attach(GetActualTarget(PlacementTarget, OverlayAsPopupMode), OverlayAsPopupMode ? Brushes.Transparent : TargetOverlayBrush, OverlayAsPopupMode);

			if (PlacementTarget is not null)
			{
				_parentWindow = Window.GetWindow(PlacementTarget);

				if (_parentWindow is not null)
				{
					// Unsubscribing before subscribing prevents duplicate handlers across repeated
					// opens.
					_parentWindow.LocationChanged -= ParentWindow_LocationChanged;
					_parentWindow.LocationChanged += ParentWindow_LocationChanged;
					_parentWindow.SizeChanged -= ParentWindow_SizeChanged;
					_parentWindow.SizeChanged += ParentWindow_SizeChanged;
					_parentWindow.DpiChanged -= ParentWindow_DpiChanged;
					_parentWindow.DpiChanged += ParentWindow_DpiChanged;
				}

				// Positions the popup at once, without waiting for the first window event.
				RefreshPopupPosition();
			}

			AutoSizeChild();

			if (OverlayAsPopupMode)
			{
				SetupOverlayAsPopupWindow(this);
			}

			base.OnOpened(e);
		}

		/// <summary>
		/// Attached flags mark a Width or Height that AutoSizeChild bound itself.
		/// ResetAutoSizeChild then clears only those values and leaves sizes set by the caller
		/// alone.
		/// </summary>
		private static readonly DependencyProperty IsAutoSizingWidthProperty = DependencyProperty.RegisterAttached("IsAutoSizingWidth", typeof(bool), typeof(DarkOverlayPopup), new PropertyMetadata());

		private static bool GetIsAutoSizingWidth(DependencyObject obj)
		{
			return (bool)obj.GetValue(IsAutoSizingWidthProperty);
		}

		private static void SetIsAutoSizingWidth(DependencyObject obj, bool value)
		{
			obj.SetValue(IsAutoSizingWidthProperty, value);
		}

		private static readonly DependencyProperty IsAutoSizingHeightProperty = DependencyProperty.RegisterAttached("IsAutoSizingHeight", typeof(bool), typeof(DarkOverlayPopup), new PropertyMetadata());

		private static bool GetIsAutoSizingHeight(DependencyObject obj)
		{
			return (bool)obj.GetValue(IsAutoSizingHeightProperty);
		}

		private static void SetIsAutoSizingHeight(DependencyObject obj, bool value)
		{
			obj.SetValue(IsAutoSizingHeightProperty, value);
		}

		/// <summary>
		/// This converter chain receives the child's summed margins as its parameter, so the bound
		/// size takes those margins into account.
		/// </summary>
		static readonly SequentialValueConverter SubtractAndClampPositiveConverter = new SequentialValueConverter()
        {
			new AdditionConverter(){ParamFactor = -1d },
			new ClampToPositiveConverter()
		};
		/// <summary>
		/// In overlay mode the child lives in the content window, so that content is used instead
		/// of Child. An explicit size is left as is. A stretched child with no explicit size, or
		/// one already flagged as auto-sized, gets its size bound to the target.
		/// </summary>
		private void AutoSizeChild()
        {
			var target = GetActualTarget(PlacementTarget, OverlayAsPopupMode);
			var child = Child as FrameworkElement;

			if(child is null && OverlayAsPopupWindow is not null)
            {
				child = OverlayAsPopupWindow.Content as FrameworkElement;
			}

			if (target is null || child is null) 
			{
				return;
			}

			// A width flagged as auto-sized is re-bound, which also refreshes the margin
			// parameter.
			if(!double.IsNaN(child.Width) && !GetIsAutoSizingWidth(child))
            {
				// Non overlay2popup will always have it's child's width set
            }
			else
            {
				if(child.HorizontalAlignment == HorizontalAlignment.Stretch)
				{
					Binding widthBinding = new Binding("ActualWidth")
					{
						Source = target,
						Converter = SubtractAndClampPositiveConverter,
						ConverterParameter = child.Margin.Left + child.Margin.Right
					};

					child.SetBinding(FrameworkElement.WidthProperty, widthBinding);

					SetIsAutoSizingWidth(child, true);
				}
            }

			if (!double.IsNaN(child.Height) && !GetIsAutoSizingHeight(child))
			{
				// Non overlay2popup will always have it's child's height set
			}
			else
			{
				if (child.VerticalAlignment == VerticalAlignment.Stretch)
				{
					Binding heightBinding = new Binding("ActualHeight")
					{
						Source = target,
						Converter = SubtractAndClampPositiveConverter,
						ConverterParameter = child.Margin.Top + child.Margin.Bottom
					};

					child.SetBinding(FrameworkElement.HeightProperty, heightBinding);

					SetIsAutoSizingHeight(child, true);
				}
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			// Detach resolves the target in the same way Attach did, so it finds the adorner that
			// was added.
			DarkenAdorner.Detach(PlacementTarget, OverlayAsPopupMode);

			if (_parentWindow is not null)
			{
				_parentWindow.LocationChanged -= ParentWindow_LocationChanged;
				_parentWindow.SizeChanged -= ParentWindow_SizeChanged;
				_parentWindow.DpiChanged -= ParentWindow_DpiChanged;
				_parentWindow = null;
			}

			// Auto-size bindings are cleared so the next open can compute them again against the
			// target of that open.
			ResetAutoSizeChild();

			// Closing the content window and restoring Child lets the popup reopen with the same
			// content.
			if (OverlayAsPopupWindow is not null)
			{
				OverlayAsPopupWindow.CanClose = true;
				OverlayAsPopupWindow.Close();
				var child = OverlayAsPopupWindow.Content as UIElement;
				OverlayAsPopupWindow.Content = null;
				OverlayAsPopupWindow = null;

				Child = child;
			}

			base.OnClosed(e);
		}

		/// <summary>
		/// Clears only a Width or Height that AutoSizeChild bound, together with its flag. Does
		/// nothing if Child is not a FrameworkElement.
		/// </summary>
		void ResetAutoSizeChild()
        {
			if(!(Child is FrameworkElement child)) { return; }

			if(GetIsAutoSizingWidth(child))
            {
				child.ClearValue(FrameworkElement.WidthProperty);
				child.ClearValue(IsAutoSizingWidthProperty);
			}

			if (GetIsAutoSizingHeight(child))
			{
				child.ClearValue(FrameworkElement.HeightProperty);
				child.ClearValue(IsAutoSizingHeightProperty);
			}
		}

		void ParentWindow_LocationChanged(object sender, EventArgs e)
		{
			RefreshPopupPosition();
		}

		void ParentWindow_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			RefreshPopupPosition();
		}

		void ParentWindow_DpiChanged(object sender, DpiChangedEventArgs e)
		{
			RefreshPopupPosition();
		}

		/// <summary>
		/// Moves the popup's native window straight to the computed screen position. It uses the
		/// window hosting Child, or the overlay window's content when Child was moved there.
		/// Returns when no handle is found. SWP_NOSIZE keeps the current size, so the zero cx and
		/// cy are ignored, and SWP_NOACTIVATE leaves focus where it is.
		/// </summary>
		private void RefreshPopupPosition()
		{
			if (IsOpen)
			{
				bool topmost = PopupService.GetTopmost(this);
				var currentWindowHandle = IntPtr.Zero;

				if(Child is not null)
                {
					currentWindowHandle = ((HwndSource)PresentationSource.FromVisual(Child)).Handle;
				}
				else if(OverlayAsPopupWindow is not null && OverlayAsPopupWindow.IsLoaded && OverlayAsPopupWindow.IsVisible && OverlayAsPopupWindow.Content is UIElement)
                {
					currentWindowHandle = ((HwndSource)PresentationSource.FromVisual((UIElement)OverlayAsPopupWindow.Content)).Handle;
				}

				if (currentWindowHandle == IntPtr.Zero) return;

				Point newPosition = GetDesiredPopupPosition(true);

				SetWindowPos(currentWindowHandle, topmost ? WindowHandlePlacement.HWND_TOPMOST : WindowHandlePlacement.HWND_NOTOPMOST,
								(int)newPosition.X, (int)newPosition.Y, 0, 0, SWP_NOSIZE | SWP_NOACTIVATE);
			}
		}

		[DllImport("user32.dll")]
		static extern int SetWindowPos(IntPtr hWnd, int hwndInsertAfter, int x, int y, int cx, int cy, int wFlags);

		private const int SWP_NOSIZE = 0x0001;
		private const int SWP_NOACTIVATE = 0x0010;

		/// <summary>
		/// WPF calls this custom placement callback. It returns a single placement whose offset is
		/// taken relative to the target.
		/// </summary>
		public CustomPopupPlacement[] PlacePopup(Size popupSize, Size targetSize, Point offset)
		{
			var desiredPosition = GetDesiredPopupPosition(false);

			var placements = new CustomPopupPlacement[]
			{
				new CustomPopupPlacement(desiredPosition, PopupPrimaryAxis.None),
			};

			return placements;
		}

		/// <summary>
		/// When absolute is true, the result starts at the target's screen origin in physical
		/// pixels, for SetWindowPos. Otherwise it starts at (0,0), for the placement callback.
		/// Overlay mode adds no offset. For example, with a scale of 1, a target 400 wide, a child
		/// 300 wide and margins of 10 and 10: Right adds 400-300-20=80, and Center adds
		/// (400-300)/2-10=40.
		/// </summary>
		Point GetDesiredPopupPosition(bool absolute)
		{
			Point result = absolute ? PlacementTarget.PointToScreen(new Point(0, 0)) : new Point(0, 0);

			if (!OverlayAsPopupMode)
			{
				// Find the window the target control is in
				Window targetWindow = Window.GetWindow(PlacementTarget);
				if (targetWindow is null)
				{
					return result;
				}

				// Get the screen the target window is in
				var screen = DentalConfig.Utils.WPFScreen.GetScreenFrom(targetWindow);
				if (screen is null)
				{
					return result;
				}

				// Get the DPI scale-factor of the screen
				var dpiSF = WPFScreen.GetDpiScaleFactor(screen);

				// Find ideal desired position of popup to fit the target exactly
				if (PlacementTarget is not FrameworkElement targetFE || Child is not FrameworkElement childFE)
				{
					return result;
				}

				switch (childFE.HorizontalAlignment)
				{
					case HorizontalAlignment.Left:
						// This is the default
						break;
					case HorizontalAlignment.Right:
						result.X += (targetFE.ActualWidth * dpiSF.X) - (childFE.ActualWidth * dpiSF.X) - ((childFE.Margin.Left * dpiSF.X) + (childFE.Margin.Right * dpiSF.X));
						break;
					case HorizontalAlignment.Stretch:
					case HorizontalAlignment.Center:
					default:
						result.X += ((targetFE.ActualWidth * dpiSF.X) - (childFE.ActualWidth * dpiSF.X)) / 2 - (childFE.Margin.Left * dpiSF.X);
						break;
				}

				switch (childFE.VerticalAlignment)
				{
					case VerticalAlignment.Top:
						// This is the default
						break;
					case VerticalAlignment.Bottom:
						result.Y += (targetFE.ActualHeight * dpiSF.Y) - (childFE.ActualHeight * dpiSF.Y) - ((childFE.Margin.Top * dpiSF.Y) + (childFE.Margin.Bottom * dpiSF.Y));
						break;
					case VerticalAlignment.Stretch:
					case VerticalAlignment.Center:
					default:
						result.Y += ((targetFE.ActualHeight * dpiSF.Y) - (childFE.ActualHeight * dpiSF.Y)) / 2 - (childFE.Margin.Top * dpiSF.Y);
						break;
				}
			}

			return result;
		}

		/// <summary>
		/// Adorner that fills the adorned element's bounds with a single brush.
		/// </summary>
		class DarkenAdorner : Adorner
		{
			private Brush _brush;

			public DarkenAdorner(UIElement adornedElement, Brush overlayBrush, bool overlayAsPopup) : base(adornedElement)
			{
				_brush = overlayBrush;
			}

			protected override void OnRender(DrawingContext drawingContext)
			{
				if (_brush is null || AdornedElement is null)
				{ return; }

				// A zero-thickness pen means only the fill is drawn.
				Pen transparentPen = new Pen(_brush, 0);

				Rect adornedElementRect;

				if (AdornedElement is FrameworkElement)
				{
					adornedElementRect = new Rect(0, 0, (AdornedElement as FrameworkElement).ActualWidth, (AdornedElement as FrameworkElement).ActualHeight);
				}
				else
				{
					// Elements that are not FrameworkElements have no ActualWidth, so their
					// desired size is used instead.
					adornedElementRect = new Rect(AdornedElement.DesiredSize);
				}

				drawingContext.DrawRectangle(_brush, transparentPen, adornedElementRect);
			}

			/// <summary>
			/// Existing DarkenAdorners are removed first, so repeated opens never stack dimming
			/// layers. GetAdornerLayer replaces target with the resolved element, and Detach then
			/// receives that element.
			/// </summary>
			public static void Attach(UIElement target, Brush overlayBrush, bool overlayAsPopup)
			{
				var layer = GetAdornerLayer(ref target, overlayAsPopup);
				Detach(target, overlayAsPopup);

				if (target is null || layer is null) { return; }

				DarkenAdorner adorner = new DarkenAdorner(target, overlayBrush, overlayAsPopup);

				layer.Add(adorner);
			}

			public static void Detach(UIElement target, bool overlayAsPopup)
			{
				var layer = GetAdornerLayer(ref target, overlayAsPopup);

				if (target is null || layer is null) { return; }

				// Only DarkenAdorners are removed; other adorners on the element stay.
				Adorner[] adorners = layer.GetAdorners(target);
				if (adorners is null) { return; }

				foreach (Adorner adorner in adorners)
				{
					if (adorner is DarkenAdorner)
					{
						layer.Remove(adorner);
					}
				}
			}

			/// <summary>
			/// Resolves the target the same way the popup does. An AdornerDecorator is swapped for
			/// its Child, so the adorner covers the decorator's content and lives in the nearest
			/// adorner layer above it.
			/// </summary>
			private static AdornerLayer GetAdornerLayer(ref UIElement target, bool overlayAsPopup)
			{
				target = DarkOverlayPopup.GetActualTarget(target, overlayAsPopup);

				if (target is AdornerDecorator targetAd)
				{
					target = targetAd.Child;
				}

				return AdornerLayer.GetAdornerLayer(target);
			}
		}

		/// <summary>
		/// Its template is a Grid carrying Background with a ContentPresenter inside. The
		/// Background fills the whole control, while the content keeps its own alignment.
		/// </summary>
		class DarkOverlayContentControl : ContentControl
		{
			public DarkOverlayContentControl(object dataContext)
			{
				this.DataContext = dataContext;

				StringReader sr = new StringReader(CreateControlTemplate());
				XmlReader xr = XmlReader.Create(sr);
				this.Template = System.Windows.Markup.XamlReader.Load(xr) as ControlTemplate;
			}

			private string CreateControlTemplate()
			{
				StringBuilder controlTemplate = new StringBuilder();
				controlTemplate.Append("<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' ");
				controlTemplate.Append("xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' ");
				controlTemplate.Append("TargetType='ContentControl'>");
				controlTemplate.Append("<Grid Background='{TemplateBinding Background}'>");
				controlTemplate.Append("<ContentPresenter Content='{TemplateBinding ContentControl.Content}' HorizontalAlignment='{TemplateBinding ContentControl.HorizontalContentAlignment}' VerticalAlignment='{TemplateBinding ContentControl.VerticalContentAlignment}'/>");
				controlTemplate.Append("</Grid>");
				controlTemplate.Append("</ControlTemplate>");
				return controlTemplate.ToString();
			}
		}

		/// <summary>
		/// Borderless, transparent window that sizes itself to its content. It is placed manually
		/// and kept out of the taskbar.
		/// </summary>
		class DarkOverlayContentWindow : Window
		{
			/// <summary>
			/// OnClosing cancels every close request while this is false.
			/// </summary>
			public bool CanClose;

			public DarkOverlayContentWindow(object dataContext)
			{
				DataContext = dataContext;
				ResizeMode = ResizeMode.NoResize;
				AllowsTransparency = true;
				WindowStyle = WindowStyle.None;
				Background = Brushes.Transparent;
				SizeToContent = SizeToContent.WidthAndHeight;
				WindowStartupLocation = WindowStartupLocation.Manual;
				ShowInTaskbar = false;
			}

			/// <summary>
			/// Besides enforcing CanClose, this installs the WndProc hook at once, or once the
			/// window's source is initialized.
			/// </summary>
			protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
			{
				e.Cancel = !CanClose;

				if(PresentationSource.FromVisual(this) as HwndSource is null)
                {
					SourceInitialized += Window_SourceInitialized;
				}
                else
                {
					((HwndSource)PresentationSource.FromVisual(this)).AddHook(WndProc);
				}
			}

			private void Window_SourceInitialized(object sender, EventArgs e)
			{
				((HwndSource)PresentationSource.FromVisual(this)).AddHook(WndProc);
			}

            private const int WM_WINDOWPOSCHANGING = 0x46;
            /// <summary>
            /// On WM_WINDOWPOSCHANGING it adds the no-move and no-size flags to the WINDOWPOS in
            /// place, so later position or size requests leave the window where it is. It leaves
            /// handled false and returns zero.
            /// </summary>
            public IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
            {
				switch (msg)
				{
					case WM_WINDOWPOSCHANGING:
						WINDOWPOS structure = System.Runtime.InteropServices.Marshal.PtrToStructure<WINDOWPOS>(lParam);
						const int SWP_NOMOVE = 0x0002;
						structure.flags |= SWP_NOMOVE | SWP_NOSIZE;
						System.Runtime.InteropServices.Marshal.StructureToPtr(structure, lParam, false);
						break;
				}
				return IntPtr.Zero;
			}

            /// <summary>
            /// Fields follow the Win32 WINDOWPOS order so that PtrToStructure and StructureToPtr
            /// map them correctly.
            /// </summary>
            public struct WINDOWPOS
            {
                public IntPtr hwnd;
                public IntPtr hwndInsertAfter;
                public int x;
                public int y;
                public int cx;
                public int cy;
                public int flags;
            }
        }
    }
}
