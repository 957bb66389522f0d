/*
 * A Popup that places itself beside its PlacementTarget through a custom placement callback and
 * draws a bridge adorner linking the two. The callback chooses left or right of the target from
 * the space in a restricting window or the screen working area, which AlwaysShowRightOfTarget or
 * AlwaysShowLeftOfTarget can override. It sets a vertical offset that keeps the popup within the
 * target window and working area, and caps MaxWidth to the room on the chosen side. The chosen
 * side is kept in Left, which raises PropertyChanged and updates the adorner. Opening adds a
 * BridgeAdornerPopup and watches the target's size to redraw it, closing removes it and resets
 * MaxWidth, and load and unload set up and release a focus handler and PopupService bindings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace DentalGUIHelper
{
    public class SolverenPopup : Popup, INotifyPropertyChanged
    {
        /// <summary>
        /// The bridge currently drawn for this popup; AddBridgeAdorner replaces it, and the Left
        /// setter keeps its side in step.
        /// </summary>
        BridgeAdornerPopup adorner;
        /// <summary>
        /// Created from the factory service in OnLoaded and disposed and cleared in OnUnloaded.
        /// </summary>
        private DentalConfig.UI.PopupFocusHandler? _popupFocusHandler;

        /// <summary>Empty space between popup and target.</summary>
        public Thickness TargetMargin { get { return _targetMargin; } set { _targetMargin = value; } }
        /// <summary>Manual offset of bridge start point</summary>
        public Thickness BridgePlacementOffset { get { return _bridgePlacementOffset; } set { _bridgePlacementOffset = value; } }
        /// <summary>Length of last bridge part</summary>
        public int StraightPartWidth { get { return _straightPartWidth; } set { _straightPartWidth = value; } }
        /// <summary>Radius for arcs on both sides of last bridge part</summary>
        public int ArcRadius { get { return _arcRadius; } set { _arcRadius = value; } }
        /// <summary>Width of extra buffer around popup needed in some cases</summary>
        public int BufferWidth { get { return _bufferWidth; } set { _bufferWidth = value; } }
        /// <summary>
        /// Left becomes HorizontalOffset when the popup sits left of the target, and Right when it
        /// sits right; Top becomes VerticalOffset. Bottom shifts the default vertical margin in the
        /// placement callback and is passed to the bridge adorner.
        /// </summary>
        public Thickness PopupPlacementOffset
        {
            get { return _popupPlacementOffset; }
            set { _popupPlacementOffset = value; HorizontalOffset = Left ? _popupPlacementOffset.Left : _popupPlacementOffset.Right; VerticalOffset = _popupPlacementOffset.Top; }
        }
        /// <summary>
        /// Extra space kept clear of the working area's top and bottom when the popup is clamped
        /// vertically; setting it makes placement run again.
        /// </summary>
        public Thickness WorkAreaPlacementMargin
        {
            get { return _workAreaPlacementMargin; }
            set { _workAreaPlacementMargin = value; ForcePlacementCalculation(); }
        }
        public SolverenPopupBridgeType BridgeType
        {
            get { return (SolverenPopupBridgeType)GetValue(BridgeTypeProperty); }
            set { SetValue(BridgeTypeProperty, value); }
        }
        /// <summary>
        /// Checked before AlwaysShowLeftOfTarget, so it wins when both are true; it also lets
        /// MaxWidth span the whole working-area width.
        /// </summary>
        public bool AlwaysShowRightOfTarget
        {
            get { return (bool)GetValue(AlwaysShowRightOfTargetProperty); }
            set { SetValue(AlwaysShowRightOfTargetProperty, value); }
        }
        public bool AlwaysShowLeftOfTarget
        {
            get { return (bool)GetValue(AlwaysShowLeftOfTargetProperty); }
            set { SetValue(AlwaysShowLeftOfTargetProperty, value); }
        }
        public Brush? BridgeFill
        {
            get { return (Brush?)GetValue(BridgeFillProperty); }
            set { SetValue(BridgeFillProperty, value); }
        }
        private bool _left;
        /// <summary>
        /// The side chosen by the last placement run: true means left of the target. A change is
        /// pushed to the live adorner and announced through PropertyChanged.
        /// </summary>
        public bool Left
        {
            get { return _left; }
            private set
            {
                if (_left == value) return;
                _left = value;
                if (adorner != null) adorner.TrueIfLeftFalseRight = Left;
                RaisePropertyChanged();
            }
        }
        /// <summary>Restrict popup to screen of this window</summary>
        public Window? RestrictToThisWindow { get; set; }

        /// <summary>
        /// Resolved from the dependency locator as each instance is constructed; OnLoaded uses it
        /// to create the focus handler.
        /// </summary>
        internal DentalConfig.Services.UI.IPopupFocusHandlerFactoryService PopupFocusHandlerFactoryService { get; set; } =
            DentalConfig.Ioc.DependencyLocator.GetDependency<DentalConfig.Services.UI.IPopupFocusHandlerFactoryService>();

        public static readonly DependencyProperty BridgeTypeProperty = DependencyProperty.Register("BridgeType", typeof(SolverenPopupBridgeType), typeof(SolverenPopup), new PropertyMetadata(SolverenPopupBridgeType.Normal));
        public static readonly DependencyProperty AlwaysShowRightOfTargetProperty = DependencyProperty.Register("AlwaysShowRightOfTarget", typeof(bool), typeof(SolverenPopup), new PropertyMetadata(false));
        public static readonly DependencyProperty AlwaysShowLeftOfTargetProperty = DependencyProperty.Register("AlwaysShowLeftOfTarget", typeof(bool), typeof(SolverenPopup), new PropertyMetadata(false));
        public static readonly DependencyProperty BridgeFillProperty = DependencyProperty.Register("BridgeFill", typeof(Brush), typeof(SolverenPopup), new PropertyMetadata(null));
        /// <summary>
        /// Sum of the left and right non-client frame and resize border thicknesses, read once per
        /// process. It is subtracted from the room right of the target when the restricting window
        /// is not maximized.
        /// </summary>
        private static readonly double NON_CLIENT_AREA_WIDTH = SystemParameters.WindowNonClientFrameThickness.Left + SystemParameters.WindowNonClientFrameThickness.Right + SystemParameters.WindowResizeBorderThickness.Left + SystemParameters.WindowResizeBorderThickness.Right;
        #region Fields

        private Thickness _targetMargin = new Thickness(0);
        private Thickness _bridgePlacementOffset = new Thickness(0);
        private int _straightPartWidth = 7;
        private int _arcRadius = 3;
        private int _bufferWidth = 2;
        private Thickness _popupPlacementOffset = new Thickness(0);
        private Thickness _workAreaPlacementMargin = new Thickness(0);
        #endregion

        #region Constructors
        public SolverenPopup()
        {
            // Custom placement sends every positioning pass through
            // CustomPopupPlacementCallbackFnc.
            AllowsTransparency = true;
            Placement = PlacementMode.Custom;
            CustomPopupPlacementCallback = CustomPopupPlacementCallbackFnc;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }
        #endregion

        #region Events
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // While loaded, Topmost is turned off through PopupService, and three PopupService
            // settings follow this popup's StaysOpen through one shared binding. OnUnloaded undoes
            // each of these.
            PopupService.SetTopmost(this, false);

            Binding popupNotActivateOnMessageBoxBinding = new Binding()
            {
                Source = this,
                Path = new PropertyPath(Popup.StaysOpenProperty),
            };
            SetBinding(PopupService.StateChangeWithParentWindowManuallyProperty, popupNotActivateOnMessageBoxBinding);
            SetBinding(PopupService.MoveWithParentWindowProperty, popupNotActivateOnMessageBoxBinding);
            SetBinding(PopupService.AutoCloseOnMessageBoxOpenProperty, popupNotActivateOnMessageBoxBinding);
            // A handler left from an earlier load is kept, not replaced.
            if (_popupFocusHandler != null)
                return;

            _popupFocusHandler = PopupFocusHandlerFactoryService.Create(this);
        }
        /// <summary>
        /// Reverses OnLoaded, so a later load starts again with a new focus handler and fresh
        /// bindings.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _popupFocusHandler?.Dispose();
            _popupFocusHandler = null;
            PopupService.SetTopmost(this, true);
            BindingOperations.ClearBinding(this, PopupService.StateChangeWithParentWindowManuallyProperty);
            BindingOperations.ClearBinding(this, PopupService.MoveWithParentWindowProperty);
            BindingOperations.ClearBinding(this, PopupService.AutoCloseOnMessageBoxOpenProperty);
        }

        /// <summary>
        /// Redraws the bridge in place while the adorner still points at the current
        /// PlacementTarget. If the target has changed, the bridge is rebuilt against the new
        /// element. Does nothing when no bridge exists.
        /// </summary>
        public void ForceBridgePlacementCalculation()
        {
            if (adorner == null) return;
            if (adorner.PopupPlacementTarget == PlacementTarget)
            {
                adorner.InvalidateVisual();
            }
            else
            {
                RemoveBridgeAdorner(); AddBridgeAdorner();
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns one placement. Its point is the popup's top-left relative to the target, with x
        /// set by the chosen side and y by popupMarginY. It also sets MaxWidth and Left as side
        /// effects.
        /// </summary>
        private CustomPopupPlacement[] CustomPopupPlacementCallbackFnc(Size popupSize, Size targetSize, Point offset)
        {
            List<CustomPopupPlacement> placements = new List<CustomPopupPlacement>();
            // PointToScreen needs a target connected to a presentation source; without one, the
            // popup is placed at the target's origin with no axis preference.
            if (PlacementTarget is not FrameworkElement targetElement || PresentationSource.FromVisual(targetElement) == null)
            {
                placements.Add(new CustomPopupPlacement(new Point(), PopupPrimaryAxis.None));
                return placements.ToArray();
            }
            // Uses the side from the previous run, because Left is updated only further down.
            HorizontalOffset = Left ? _popupPlacementOffset.Left : _popupPlacementOffset.Right;

            // Falls back to the main window when the target has no window. That window's DPI ratio
            // converts between screen and layout units below.
            Window? targetWindow = Window.GetWindow(targetElement) ?? Application.Current?.MainWindow;
            double zoomRatio = DentalConfig.SolverenSystemHelper.GetDPIScalingForFrameworkElement(targetWindow);
            DentalConfig.Utils.WPFScreen targetScreen = targetWindow == null ? DentalConfig.Utils.WPFScreen.Primary : DentalConfig.Utils.WPFScreen.GetScreenFrom(targetWindow);

            Point topRightTarget = PlacementTarget.PointToScreen(new Point(targetElement.ActualWidth, 0));
            Point topLeftTarget = PlacementTarget.PointToScreen(new Point(0, 0));

            bool showLeftOfTarget = false;

            // Null when no restricting window is set, and otherwise whether that window is on the
            // target's screen. The window-based side choice and width caps apply only when this is
            // true.
            bool? isSameScreen = null;

            if (RestrictToThisWindow != null)
            {
                isSameScreen = Equals(DentalConfig.Utils.WPFScreen.GetScreenFrom(RestrictToThisWindow), targetScreen);
            }
            if (RestrictToThisWindow != null && isSameScreen.GetValueOrDefault())
            {
                Point topLeftWindow = RestrictToThisWindow.PointToScreen(new Point());
                Point topRightWindow = RestrictToThisWindow.PointToScreen(new Point(RestrictToThisWindow.ActualWidth, 0));
                // A target left of the window's left edge opens to the right, and one beyond the
                // window's right edge opens to the left; otherwise the wider gap wins, with ties
                // going right. For example, with a window spanning 0 to 1000 and a target spanning
                // 700 to 800, the left gap is 700 and the right gap 200, so the popup opens left.
                if (topLeftTarget.X < topLeftWindow.X)
                {
                    showLeftOfTarget = false;
                }
                else if (topRightWindow.X < topLeftTarget.X)
                {
                    showLeftOfTarget = true;
                }
                else if (topLeftTarget.X - topLeftWindow.X > topRightWindow.X - topRightTarget.X)
                {
                    showLeftOfTarget = true;
                }
                else
                {
                    showLeftOfTarget = false;
                }
            }
            else
            {
                // The same wider-gap rule, measured against the screen working area: the room left
                // of the target against the room right of it.
                showLeftOfTarget = topLeftTarget.X - targetScreen.WorkingArea.Left > targetScreen.WorkingArea.Width + targetScreen.WorkingArea.Left - topRightTarget.X;
            }
            if (AlwaysShowRightOfTarget)
            {
                showLeftOfTarget = false;
            }
            else if (AlwaysShowLeftOfTarget)
            {
                showLeftOfTarget = true;
            }
            // Default: raised by one target height plus the Bottom offset. It is kept only when
            // the popup is taller than the target window.
            double popupMarginY = -targetSize.Height + PopupPlacementOffset.Bottom;
            double popupHeight = popupSize.Height / zoomRatio;
            if (targetWindow!.ActualHeight >= popupHeight)
            {
                double coveringWindowTopPosition = targetWindow.PointToScreen(new Point()).Y;
                double coveringWindowBottomPosition = targetWindow.PointToScreen(new Point(0, targetWindow.ActualHeight)).Y;
                // If the space from the window top to the target bottom is at most the popup
                // height, the popup's top is aligned with the window top. Else, if the space from
                // the target top to the window bottom is at most the popup height, its bottom is
                // aligned with the window bottom. Otherwise its bottom sits half a target height
                // below the target. For example, with a window top of 100, a target top of 150, a
                // target height of 30 and a popup height of 400: 80 ≤ 400, so the margin is -50
                // and the popup top is at 100.
                if (topLeftTarget.Y - coveringWindowTopPosition + targetSize.Height <= popupHeight)
                {
                    popupMarginY = coveringWindowTopPosition - topLeftTarget.Y;
                }
                else if (coveringWindowBottomPosition - topLeftTarget.Y <= popupHeight)
                {
                    popupMarginY = -popupSize.Height + coveringWindowBottomPosition - topLeftTarget.Y;
                }
                else
                {
                    popupMarginY = -popupSize.Height + 1.5 * targetSize.Height;
                }
            }
            // Screen extents widened by WorkAreaPlacementMargin. Overshooting the working-area top
            // pushes the popup down by the overshoot; otherwise, overshooting the bottom pulls it
            // up. Only one edge is corrected.
            double popupFullTopPosition = topLeftTarget.Y + popupMarginY - WorkAreaPlacementMargin.Top;
            double popupFullBottomPosition = topLeftTarget.Y + popupMarginY + popupHeight * zoomRatio + WorkAreaPlacementMargin.Bottom;

            if (popupFullTopPosition < targetScreen.WorkingArea.Top)
            {
                popupMarginY = popupMarginY + (targetScreen.WorkingArea.Top - popupFullTopPosition);
            }
            else if (popupFullBottomPosition > targetScreen.WorkingArea.Bottom)
            {
                popupMarginY = popupMarginY - (popupFullBottomPosition - targetScreen.WorkingArea.Bottom);
            }
            if (showLeftOfTarget)
            {
                // An x of minus the popup width puts the popup's right edge at the target's left
                // edge. MaxWidth is the room from the working-area left to the target, in layout
                // units, less 2 and never negative.
                placements.Add(new CustomPopupPlacement(new Point(-popupSize.Width, popupMarginY), PopupPrimaryAxis.Vertical));
                MaxWidth = Math.Max(0, ((topLeftTarget.X - targetScreen.WorkingArea.Left) / zoomRatio) - 2);
                // Inside a restricting window on the same screen, the width is capped further by
                // the distance from the window's left edge to the target; a zero distance keeps
                // the screen cap.
                if (RestrictToThisWindow != null && isSameScreen.GetValueOrDefault())
                {
                    double baseWidth = 0;
                    double sharedWidth = Math.Max(baseWidth, Math.Abs(RestrictToThisWindow.PointToScreen(new Point()).X - topLeftTarget.X) / zoomRatio);
                    if (sharedWidth > 0) MaxWidth = Math.Min(sharedWidth, MaxWidth);
                }
                Left = true;
            }
            else
            {
                // An x of the target width puts the popup's left edge at the target's right edge.
                CustomPopupPlacement placement = new CustomPopupPlacement(new Point(targetSize.Width, popupMarginY), PopupPrimaryAxis.Vertical);
                placements.Add(placement);
                if (AlwaysShowRightOfTarget)
                {
                    MaxWidth = Math.Abs((targetScreen.WorkingArea.Width) / zoomRatio);
                }
                else
                {
                    // For example, with a working area from 0 to 1920, a target right edge at 1500
                    // and a zoom of 1.25: (1920 - 1500 + 0) / 1.25 = 336.
                    MaxWidth = Math.Max(0, (targetScreen.WorkingArea.Width - topRightTarget.X + targetScreen.WorkingArea.Left) / zoomRatio);
                }
                Left = false;
                if (RestrictToThisWindow != null && isSameScreen.GetValueOrDefault())
                {
                    double baseWidth = 0;
                    // The window cap on the right: from the target's right edge to the window's
                    // right edge, less the non-client width unless the window is maximized.
                    double sharedWidth = Math.Max(baseWidth, ((RestrictToThisWindow.PointToScreen(new Point(RestrictToThisWindow.ActualWidth, 0)).X - topRightTarget.X) / zoomRatio) - (RestrictToThisWindow.WindowState == WindowState.Maximized ? 0 : NON_CLIENT_AREA_WIDTH));
                    if (sharedWidth > 0) MaxWidth = Math.Min(sharedWidth, MaxWidth);
                }
            }
            if (Child != null)
            {
                // Updating the child's adorner layer redraws the bridge against the new placement.
                AdornerLayer? layer = AdornerLayer.GetAdornerLayer(Child);

                if (layer != null)
                    layer.Update();
            }
            return placements.ToArray();
        }

        /// <summary>
        /// Moving VerticalOffset and back changes the property twice with no net change, which
        /// makes the popup run its placement again, custom callback included.
        /// </summary>
        private void ForcePlacementCalculation()
        {
            VerticalOffset += 1;
            VerticalOffset -= 1;
        }

        /// <summary>
        /// The bridge is added once the popup has opened; AddBridgeAdorner does nothing if the
        /// child has no adorner layer.
        /// </summary>
        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            AddBridgeAdorner();
        }

        /// <summary>
        /// Removes the bridge and lifts the width cap set by the placement callback before the base
        /// class handles the close.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            RemoveBridgeAdorner();
            MaxWidth = double.PositiveInfinity;
            base.OnClosed(e);
        }

        /// <summary>
        /// The element whose SizeChanged is hooked for the current bridge, tracked so the handler
        /// can be detached from that same element later.
        /// </summary>
        FrameworkElement? _eventAttachedToThisElement;
        /// <summary>
        /// Acts only under Custom placement with a FrameworkElement target and a child that has an
        /// adorner layer. It swaps any existing bridge for a new one built from the current side,
        /// offsets, sizes and bridge type, then moves the SizeChanged hook to the current target.
        /// </summary>
        private void AddBridgeAdorner()
        {
            if (Placement == PlacementMode.Custom)
            {
                HorizontalOffset = Left ? _popupPlacementOffset.Left : _popupPlacementOffset.Right;
                if (PlacementTarget is FrameworkElement element && Child != null)
                {
                    AdornerLayer? layer = AdornerLayer.GetAdornerLayer(Child);

                    if (layer != null)
                    {
                        if (adorner != null)
                            layer.Remove(adorner);
                        adorner = new BridgeAdornerPopup(Child, element, PopupPlacementOffset.Bottom, Left, TargetMargin, BridgePlacementOffset, StraightPartWidth, ArcRadius, BufferWidth, BridgeType);
                        adorner.Fill = BridgeFill;
                        layer.Add(adorner);

                        if (_eventAttachedToThisElement != null)
                        {
                            _eventAttachedToThisElement.SizeChanged -= PlacementTarget_SizeChanged;
                            _eventAttachedToThisElement = null;
                        }
                        // Removing before adding keeps a single subscription even when this
                        // element is the one just detached above.
                        element.SizeChanged -= PlacementTarget_SizeChanged;
                        element.SizeChanged += PlacementTarget_SizeChanged;
                        _eventAttachedToThisElement = element;
                    }
                }
            }
        }

        /// <summary>
        /// Detaches the size hook, then removes every BridgeAdornerPopup on the child's adorner
        /// layer, not only the tracked one. It stops early when there is no layer or no adorners.
        /// </summary>
        private void RemoveBridgeAdorner()
        {
            if (_eventAttachedToThisElement != null)
            {
                _eventAttachedToThisElement.SizeChanged -= PlacementTarget_SizeChanged;
                _eventAttachedToThisElement = null;
            }
            if (Placement == PlacementMode.Custom)
            {
                UIElement adornedElement = Child;
                AdornerLayer? layer = AdornerLayer.GetAdornerLayer(adornedElement);
                if (layer == null) return;
                Adorner[]? adorners = layer.GetAdorners(adornedElement);
                if (adorners == null) return;
                foreach (Adorner adornerNext in adorners)
                {
                    if (adornerNext is BridgeAdornerPopup)
                    {
                        layer.Remove(adornerNext);
                        if (adorner != null && adorner.PopupPlacementTarget != null)
                        {
                            adorner.PopupPlacementTarget.SizeChanged -= PlacementTarget_SizeChanged;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A resize of the target redraws or rebuilds the bridge.
        /// </summary>
        private void PlacementTarget_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ForceBridgePlacementCalculation();
        }
        #endregion
        #region Notify Property Changed

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the Left setter reports
        /// "Left". The handler is copied to a local first, so it cannot become null between the
        /// check and the call.
        /// </summary>
        protected virtual void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChangedEventHandler? handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
