/*
 * Provides a control of rectangular size grips that resize and move a separate target window by
 * mouse drag. Grips on edges where the hosting window extends past the target window, beyond the
 * target's resize border thickness, are hidden so that only shared edges can be dragged. A drag
 * runs as init, move, then end: the fields hold the progress flag and the last screen mouse
 * position. Each move turns the mouse change into position and size deltas chosen by the grip's
 * name, converts them to device pixels and applies them through the Win32 MoveWindow call. The
 * control hides itself while the target window is minimized, and Dispose detaches that state
 * handler.
 */
using DentalConfig.Utils;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DentalGUIHelper
{
    /// <summary>
    /// Interaction logic for DockedSecondaryWindowResizeBorderHelper.xaml
    /// </summary>
    public partial class DockedSecondaryWindowResizeBorderHelper : UserControl, IDisposable
    {
        /// <summary>
        /// True from a grip's mouse-down until its mouse-up; move and end events are ignored while
        /// this is false.
        /// </summary>
        private bool resizeInProgress;
        /// <summary>
        /// Screen position in scaled units from the previous init or move event, so each move
        /// applies only the change since the last event.
        /// </summary>
        private Point resizeLastMousePos;

        public static readonly DependencyProperty TargetWindowProperty =
            DependencyProperty.Register(nameof(TargetWindow), typeof(Window), typeof(DockedSecondaryWindowResizeBorderHelper),
            new PropertyMetadata()
            {
                PropertyChangedCallback = (s, e) =>
                {
                    var helper = (DockedSecondaryWindowResizeBorderHelper)s;
                    // Detaches from the previous window so that an old target no longer changes
                    // this control's visibility.
                    if (e.OldValue is Window ow)
                        ow.StateChanged -= helper.TargetWindow_StateChanged;
                    if (e.NewValue is Window nw)
                    {
                        // Removing before adding keeps at most one subscription on the new window,
                        // even if it was already attached.
                        nw.StateChanged -= helper.TargetWindow_StateChanged;
                        nw.StateChanged += helper.TargetWindow_StateChanged;
                    }
                }
            });

        public Window TargetWindow
        {
            get { return (Window)GetValue(TargetWindowProperty); }
            set { SetValue(TargetWindowProperty, value); }
        }

        private void TargetWindow_StateChanged(object sender, EventArgs e)
        {
            if (sender is not Window window)
                return;
            // Hidden rather than Collapsed, so the control keeps its layout space while the target
            // window is minimized.
            Visibility = window.WindowState == WindowState.Minimized ? Visibility.Hidden : Visibility.Visible;
        }

        public void RemoveTargetWindowStateChangedHandler()
        {
            if (TargetWindow != null)
                TargetWindow.StateChanged -= TargetWindow_StateChanged;
        }

        public void AddTargetWindowStateChangedHandler()
        {
            if (TargetWindow != null)
            {
                TargetWindow.StateChanged -= TargetWindow_StateChanged;
                TargetWindow.StateChanged += TargetWindow_StateChanged;
            }
        }

        /// <summary>
        /// MoveWindow takes device pixels, which is why MoveTargetWindow multiplies WPF units by
        /// the DPI scale factor.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

        /// <summary>
        /// Computed once from the all-direction border thickness and used as the default for
        /// TargetWindowResizeBorderThickness.
        /// </summary>
        private static readonly Thickness _defaultResizeBorderThickness = (Thickness)new SplittedMainWindowResizeBorderThicknessExtension(SplittedDefaultResizeBorderThicknessExtension.Direction.All).ProvideValue(null);

        // Using a DependencyProperty as the backing store for TargetWindowResizeBorderThickness.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TargetWindowResizeBorderThicknessProperty =
            DependencyProperty.Register(nameof(TargetWindowResizeBorderThickness), typeof(Thickness), typeof(DockedSecondaryWindowResizeBorderHelper),
            new PropertyMetadata(_defaultResizeBorderThickness));

        /// <summary>
        /// Receive the proper resize border thickness from external bindings, to allow only the correct borders
        /// </summary>
        public Thickness TargetWindowResizeBorderThickness
        {
            get { return (Thickness)GetValue(TargetWindowResizeBorderThicknessProperty); }
            set { SetValue(TargetWindowResizeBorderThicknessProperty, value); }
        }

        public static readonly DependencyProperty ShowDebugProperty =
            DependencyProperty.Register(nameof(ShowDebug), typeof(bool), typeof(DockedSecondaryWindowResizeBorderHelper),
            new PropertyMetadata(false));

        public bool ShowDebug
        {
            get { return (bool)GetValue(ShowDebugProperty); }
            set { SetValue(ShowDebugProperty, value); }
        }

        public static readonly DependencyProperty AllowAllDirectionsProperty =
            DependencyProperty.Register(nameof(AllowAllDirections), typeof(bool), typeof(DockedSecondaryWindowResizeBorderHelper),
            new PropertyMetadata(false));

        public bool AllowAllDirections
        {
            get { return (bool)GetValue(AllowAllDirectionsProperty); }
            set { SetValue(AllowAllDirectionsProperty, value); }
        }

        public DockedSecondaryWindowResizeBorderHelper()
        {
            InitializeComponent();
            // Removing before adding keeps a single Loaded subscription, so the grips are updated
            // once each time the control loads.
            Loaded -= UpdateResizeBorder_Loaded;
            Loaded += UpdateResizeBorder_Loaded;
        }

        private void UpdateResizeBorder_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateResizeBorder();
        }

        public void Dispose()
        {
            RemoveTargetWindowStateChangedHandler();
        }

        /// <summary>
        /// Adjusts the displayed window border elements depending on the size of the owning window and the transition to them
        /// </summary>
        public void UpdateResizeBorder()
        {
            Window ownerWindow = Window.GetWindow(this);
            // When AllowAllDirections is true, or either window is missing, the grip visibilities
            // are left exactly as they are.
            if (ownerWindow == null || TargetWindow == null || AllowAllDirections)
                return;
            // Every grip is made visible first so that edges no longer outside the target window
            // get their grips back before the checks below hide the others.
            sizeGripTopLeft.Visibility = Visibility.Visible;
            sizeGripTop.Visibility = Visibility.Visible;
            sizeGripTopRight.Visibility = Visibility.Visible;
            sizeGripLeft.Visibility = Visibility.Visible;
            sizeGripRight.Visibility = Visibility.Visible;
            sizeGripBottomLeft.Visibility = Visibility.Visible;
            sizeGripBottom.Visibility = Visibility.Visible;
            sizeGripBottomRight.Visibility = Visibility.Visible;
            // For example, an owner Left of 120 against a target Left of 100 with a left border of
            // 8 gives 120 > 108, so the three left-side grips are hidden.
            if (ownerWindow.Left > (TargetWindow.Left + TargetWindowResizeBorderThickness.Left))
            {
                sizeGripTopLeft.Visibility = Visibility.Hidden;
                sizeGripLeft.Visibility = Visibility.Hidden;
                sizeGripBottomLeft.Visibility = Visibility.Hidden;
            }
            if (ownerWindow.Top > (TargetWindow.Top + TargetWindowResizeBorderThickness.Top))
            {
                sizeGripTopLeft.Visibility = Visibility.Hidden;
                sizeGripTop.Visibility = Visibility.Hidden;
                sizeGripTopRight.Visibility = Visibility.Hidden;
            }
            if ((ownerWindow.Left + ownerWindow.ActualWidth) > (TargetWindow.Left + TargetWindow.ActualWidth + TargetWindowResizeBorderThickness.Right))
            {
                sizeGripTopRight.Visibility = Visibility.Hidden;
                sizeGripRight.Visibility = Visibility.Hidden;
                sizeGripBottomRight.Visibility = Visibility.Hidden;
            }
            if ((ownerWindow.Top + ownerWindow.ActualHeight) > (TargetWindow.Top + TargetWindow.ActualHeight + TargetWindowResizeBorderThickness.Bottom))
            {
                sizeGripBottomLeft.Visibility = Visibility.Hidden;
                sizeGripBottom.Visibility = Visibility.Hidden;
                sizeGripBottomRight.Visibility = Visibility.Hidden;
            }
        }

        // beim start des resize die start position merken und später diffs abrufen und zur ziel position/größe zusammenrechnen
        private void sizeGrip_ResizeInit(object sender, MouseButtonEventArgs e)
        {
            // Ignored while a drag is already running or the target is missing or minimized, so a
            // second press cannot restart the drag.
            if (resizeInProgress || TargetWindow == null || TargetWindow.WindowState == WindowState.Minimized)
                return;
            if (sender is Rectangle rect)
            {
                resizeInProgress = true;
                resizeLastMousePos = GetCurrentMousePositionOnScreen();
                // Capturing the mouse keeps move and up events coming to this grip when the
                // pointer leaves the thin rectangle.
                rect.CaptureMouse();
            }
        }

        // restlichen state wieder zurücksetzen
        private void sizeGrip_ResizeEnd(object sender, MouseButtonEventArgs e)
        {
            if (!resizeInProgress || TargetWindow == null || TargetWindow.WindowState == WindowState.Minimized)
                return;
            if (sender is Rectangle rect)
            {
                resizeInProgress = false;
                // Clears the flag before releasing capture, so a move event raised by the release
                // is ignored.
                rect.ReleaseMouseCapture();
            }
        }

        // während des resize die change zum vorherigen loop berechnen und dann das zielfenster entsprechend resizen
        private void sizeGrip_ResizeMove(object sender, MouseEventArgs e)
        {
            if (!resizeInProgress || TargetWindow == null || TargetWindow.WindowState == WindowState.Minimized)
                return;
            if (sender is Rectangle rect)
            {
                Point currentMousePos = GetCurrentMousePositionOnScreen();
                // This is an incremental delta: the stored position is replaced at once, so the
                // next event measures from here.
                Vector positionDifference = currentMousePos - resizeLastMousePos;
                resizeLastMousePos = currentMousePos;
                // Capture is taken again on every move, so the drag keeps receiving events if
                // capture was lost.
                rect.CaptureMouse();

                Point positionDelta = default;
                Point sizeDelta = default;
                // Matching is by case-insensitive substring of the grip's XAML name, so a corner
                // such as TopRight sets both axes. Right and bottom only change size; left and top
                // move the window by the delta and shrink it by the same amount. For example,
                // dragging a left grip by -10 gives a position X of -10 and a size X of +10, which
                // keeps the right edge in place.
                if (rect.Name.Contains("right", StringComparison.InvariantCultureIgnoreCase))
                {
                    sizeDelta.X = positionDifference.X;
                }
                else if (rect.Name.Contains("left", StringComparison.InvariantCultureIgnoreCase))
                {
                    positionDelta.X = positionDifference.X;
                    sizeDelta.X = -positionDifference.X;
                }

                if (rect.Name.Contains("bottom", StringComparison.InvariantCultureIgnoreCase))
                {
                    sizeDelta.Y = positionDifference.Y;
                }
                else if (rect.Name.Contains("top", StringComparison.InvariantCultureIgnoreCase))
                {
                    positionDelta.Y = positionDifference.Y;
                    sizeDelta.Y = -positionDifference.Y;
                }

                MoveTargetWindow(positionDelta, sizeDelta);
            }
        }

        /// <summary>
        /// Converts the Windows Forms mouse position to scaled units by dividing by the scale
        /// factor of the hosting window's screen; for example, a factor of 1.5 turns 300 into 200.
        /// A factor of zero or below leaves the raw value unchanged.
        /// </summary>
        private Point GetCurrentMousePositionOnScreen()
        {
            // System.Windows.Forms.MousePosition returns coordinates relative to the current "initial" screen which is usually 100% scaled.
            // Moving the mouse to a different scaled monitor causes inexact mouse coordinates.
            // For that reason the scale factor of the current "kind-of-real" screen position is fetched and used to calculate correct mouse coordinates.
            Point dpiScaleFactor = WPFScreen.GetDpiScaleFactor(WPFScreen.GetScreenFrom(Window.GetWindow(this)));
            System.Drawing.Point mousePosition = System.Windows.Forms.Control.MousePosition;
            Point screenPosition = new(dpiScaleFactor.X > 0 ? mousePosition.X / dpiScaleFactor.X : mousePosition.X,
                dpiScaleFactor.Y > 0 ? mousePosition.Y / dpiScaleFactor.Y : mousePosition.Y);
            return screenPosition;
        }

        private void MoveTargetWindow(Point positionDelta, Point sizeDelta)
        {
            // ignore wrong argument values
            if (positionDelta.X == 0 && positionDelta.Y == 0 && sizeDelta.X == 0 && sizeDelta.Y == 0)
                return;

            if (TargetWindow == null)
                return;
            // The handle is zero until the target window has been created natively, and nothing is
            // moved in that case.
            IntPtr handle = new System.Windows.Interop.WindowInteropHelper(TargetWindow).Handle;       //this.TargetWindow.Handle but as .net won't see handle it needs to be done this way
            if (handle == IntPtr.Zero)
                return;
            // If the control is owned by a window and the window is scaled, the position and the size of the window have to be adjusted to the new screen.
            Point dpiScaleFactor = WPFScreen.GetDpiScaleFactor(WPFScreen.GetScreenFrom(Window.GetWindow(this)));
            // Position and size are in WPF units and are multiplied by the hosting window's screen
            // scale factor to get the device pixels MoveWindow expects.
            double newLeft = (TargetWindow.Left + positionDelta.X) * dpiScaleFactor.X;
            double newTop = (TargetWindow.Top + positionDelta.Y) * dpiScaleFactor.Y;
            double newWidth = TargetWindow.ActualWidth + sizeDelta.X;
            // A width that would reach zero or go below MinWidth is rejected for this axis: both
            // left and width keep their current values, so dragging the left edge does not move
            // the window without resizing it. For example, an ActualWidth of 300, a MinWidth of
            // 250 and a delta of -60 give 240, which is rejected.
            if (newWidth <= 0 || newWidth < TargetWindow.MinWidth)
            {
                newLeft = TargetWindow.Left * dpiScaleFactor.X;
                newWidth = TargetWindow.ActualWidth;
            }
            newWidth *= dpiScaleFactor.X;
            double newHeight = TargetWindow.ActualHeight + sizeDelta.Y;
            // Same rule as for width: a height at or below zero, or below MinHeight, keeps the
            // current top and height.
            if (newHeight <= 0 || newHeight < TargetWindow.MinHeight)
            {
                newTop = TargetWindow.Top * dpiScaleFactor.Y;
                newHeight = TargetWindow.ActualHeight;
            }
            newHeight *= dpiScaleFactor.Y;
            // The int casts drop the fractional part of each value, and the repaint flag is set to
            // true.
            MoveWindow(handle, (int)newLeft, (int)newTop, (int)newWidth, (int)newHeight, true);
        }
    }
}
