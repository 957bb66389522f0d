using DentalConfig;
using ExtensionMethods;
using DentalConfig.MathUtils;
using DentalConfig.Utils;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;
using System.Windows.Threading;

namespace DentalGUIHelper
{
    /// <summary>
    /// Base class for window that can be "docked" to another window.
    /// Uses simple coordinate math to calculate new position relative to other specified window (owner).
    /// </summary>
    public class DockableWindow : PositionRememberingWindow, IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// Offset of this window's top-left from the owner's top-left, written by
        /// OverwriteDockingPositionRelativeToOwner. Axes with no anchored edge are placed from it.
        /// </summary>
        private Point _ownerPositionRelative;
        /// <summary>
        /// Sum of the pixels the snap logic has moved the window away from where the drag put it,
        /// per axis. Once one axis exceeds DockableToolWindowUnsnapMovementDistance, the drag
        /// handler releases that axis's anchor. It is reset when a drag starts and when the left
        /// button is up.
        /// </summary>
        private Vector _windowSnapPositionAdjustmentVectorCumulative;

        private bool _mouseIsDragging;
        private bool _wasMinimized;
        /// <summary>
        /// Moving the window raises LocationChanged, which can call back into
        /// UpdateAnchorFromWindowPosition. This flag makes that nested call return.
        /// </summary>
        private bool m_UpdateAnchorFromWindowPositionActive = false;

        public bool? IsStickyChildWindowOnOwnerLeft { get; set; }
        private int? _originalXOffet = null;

        private DentalConfig.AnchorPositon _AnchorPositonData = AnchorPositon.None;
        /// <summary>
        /// This is a nesting counter, not a lock. The drag handler raises it to 1 before calling
        /// UpdateAnchorFromWindowPosition, which may still move the window. Any LocationChanged
        /// raised by that move sees a value above 1 and returns.
        /// </summary>
        private int _DockableWindow_LocationChangedReentrantLock = 0;

        /// <summary>
        /// Added when snapping inside the left, right or bottom edge.
        /// </summary>
        private double _borderWidth = SystemParameters.BorderWidth + SystemParameters.ThickVerticalBorderWidth;
        private bool m_DockingAllowed = true;

        /// <summary>
        /// Empty constructor for use in xaml
        /// </summary>
        public DockableWindow() : base()
        {
            // This constructor subscribes only to LocationChanged. Owner events are attached when
            // Owner is assigned.
            WindowState = WindowState.Normal;
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.ToolWindow;
            ShowInTaskbar = false;
            LocationChanged += DockableWindow_LocationChanged;
        }

        public DockableWindow(
                Window owner = null, // if not specified then <code>Application.Current.MainWindow</code> is the owner,
                string keywordWindowPositionFile_if_ends_with_exclamation_mark_the_file_is_reacreated_on_program_start = null)
        {
            // Falls back to the main window unless it is null or this window.
            if (owner == null)
            {
                Window mw = Application.Current.MainWindow;
                if (mw != null && mw != this)
                {
                    owner = mw;
                }
            }
            WindowState = WindowState.Normal;
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.ToolWindow;
            ShowInTaskbar = false;
            LocationChanged += DockableWindow_LocationChanged;
            KeywordWindowPosition = keywordWindowPositionFile_if_ends_with_exclamation_mark_the_file_is_reacreated_on_program_start;

            // If setting Owner throws, the error is ignored and the window stays ownerless, and
            // the docking code then exits early.
            try
            {
                Owner = owner;
            }
            catch { }

            StateChanged += DockableWindow_StateChanged;
            OverwriteDockingPositionRelativeToOwner();
        }

        /// <summary>
        /// Only the AnchorPositon setter writes this. The docking logic reads the backing field, so
        /// this is an observable copy.
        /// </summary>
        public static readonly DependencyProperty
            AnchorPositonProperty = DependencyProperty.Register(
                    "AnchorPositon",
                    typeof(DentalConfig.AnchorPositon),
                    typeof(DentalToolWindowBase),
                    new PropertyMetadata(DentalConfig.AnchorPositon.None));

        /// <summary>
        /// Per-axis progress from 0 to 1 toward releasing the anchor, derived whenever the
        /// cumulative vector is set.
        /// </summary>
        private static readonly DependencyProperty UnsnapNormalizedProgressProperty = DependencyProperty.Register(
                "UnsnapNormalizedProgress",
                typeof(Vector),
                typeof(DentalToolWindowBase),
                new PropertyMetadata(default(Vector)));

        /// <inheritdoc />
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == VisibilityProperty && Visibility == Visibility.Visible)
            {
                // After visibility change, update the anchored position of the window, based on whether position was adjusted away
                UpdateAnchorFromWindowPosition(false);
            }
        }

        /// <summary>
        /// If set to true, docking is evaluated and the window is docked to the edges of other defined windows.
        /// Set to false to disable this behaviour and set the anchor to none.</br>
        /// This can be used to temporarily disable docking, such as during a tool transition.
        /// </summary>
        public bool DockingAllowed
        {
            get => m_DockingAllowed;
            set
            {
                m_DockingAllowed = value;
                // Only enabling re-evaluates. Disabling leaves the position and AnchorPositon as
                // they are and stops later updates.
                if (m_DockingAllowed)
                    UpdateAnchorFromWindowPosition(false);
            }
        }

        /// <summary>
        /// True if the dockable window is loaded, DockingAllowed set to true and anchor position is non-zero
        /// </summary>
        public bool DockingActivated => IsLoaded && DockingAllowed && AnchorPositon != AnchorPositon.None;

        /// <summary>
        /// Indicates how this dockable window is anchored to the other window (the toolWindow)
        /// </summary>
        public DentalConfig.AnchorPositon AnchorPositon
        {
            get { return _AnchorPositonData; }
            set
            {
                // Only a real change is pushed to the dependency property.
                if (_AnchorPositonData != value)
                {
                    _AnchorPositonData = value;
                    SetValue(AnchorPositonProperty, value);
                }
            }
        }

        public Vector UnsnapNormalizedProgress
        {
            get { return (Vector)GetValue(UnsnapNormalizedProgressProperty); }
            private set { SetValue(UnsnapNormalizedProgressProperty, value); }
        }

        /// <summary>
        /// Offset position in x-axis. Positive offset means the window should move right (or left when anchores on the right).
        /// This can be used to design custom margins.
        /// </summary>
        public int XOffset { get; set; }
            = 0;
        /// <summary>
        /// Offset position in y-axis. Positive offset means the window should move down (or up when anchores on the bottom).
        /// This can be used to design custom margins.
        /// </summary>
        public int YOffset { get; set; }
            = 0;

        /// <summary>
        /// If true, offsets will be applied when window anchored position is.
        /// In such case, if window is anchored to the right, making XOffset positive pushes the window left outside the anchored position.
        /// If false (default), when anchored to the right, XOffset is only factored in when it makes the window closer to the owner.
        /// </summary>
        public bool AllowOffsetBeyondAnchoredPosition { get; set; }
            = false;

        private Vector WindowSnapPositionAdjustmentVectorCumulative
        {
            get => _windowSnapPositionAdjustmentVectorCumulative;
            set
            {
                _windowSnapPositionAdjustmentVectorCumulative = value;
                double totalUnsnapApplyToDockableWindowMovementDistanceInPixels = ConfigBase.ApplicationSettings.DockableToolWindowUnsnapMovementDistance;
                // Example: unsnap distance 40 and vector (-10, 60) give (0.25, 1.0).
                UnsnapNormalizedProgress = new(
                    MathExtensions.Clamp(Math.Abs(_windowSnapPositionAdjustmentVectorCumulative.X / totalUnsnapApplyToDockableWindowMovementDistanceInPixels), 0.0, 1.0),
                    MathExtensions.Clamp(Math.Abs(_windowSnapPositionAdjustmentVectorCumulative.Y / totalUnsnapApplyToDockableWindowMovementDistanceInPixels), 0.0, 1.0));
            }
        }

        /// <summary>
        /// Use this window for calculating position if not null. If null uses owner. Used primarily for calculating placement beside
        /// another window when owner is full-screen.
        /// </summary>
        public Window UseThisWindowForPlacementCalculation { get; set; }
            = null;

        /// <summary>
        /// Preference order: the owner's custom chrome for its current state, then plain
        /// WindowChrome, then 0 for no owner or a borderless owner, otherwise the system caption
        /// plus border heights.
        /// </summary>
        private double TitleBarHeight
        {
            get
            {
                if (Owner != null)
                {
                    WindowChrome ch;
                    if (Owner.WindowState != WindowState.Maximized)
                    {
                        if ((ch = WindowTitleBarHelper.GetWindowedCustomChrome(Owner)) != null)
                        {
                            return ch.CaptionHeight;
                        }
                    }
                    else
                    {
                        if ((ch = WindowTitleBarHelper.GetFullscreenCustomChrome(Owner)) != null)
                        {
                            return ch.CaptionHeight;
                        }
                    }
                    if ((ch = WindowChrome.GetWindowChrome(Owner)) != null)
                    {
                        return ch.CaptionHeight;
                    }
                }
                if (Owner == null || Owner.WindowStyle == WindowStyle.None)
                {
                    return 0;
                }
                return SystemParameters.WindowCaptionHeight + SystemParameters.BorderWidth + SystemParameters.ThickHorizontalBorderHeight;
            }
        }

        /// <summary>
        /// This hides Window.Owner with new, so only assignments made through a
        /// DockableWindow-typed reference move the event subscriptions. The old owner is
        /// unsubscribed first so it stops repositioning this window.
        /// </summary>
        public new Window Owner
        {
            get => base.Owner;
            set
            {
                if (base.Owner != null)
                {
                    base.Owner.LocationChanged -= Owner_LocationChanged;
                    base.Owner.StateChanged -= Owner_StateChanged;
                    base.Owner.SizeChanged -= Owner_SizeChanged;
                }
                base.Owner = value;

                if (base.Owner != null)
                {
                    Owner.LocationChanged += Owner_LocationChanged;
                    Owner.StateChanged += Owner_StateChanged;
                    Owner.SizeChanged += Owner_SizeChanged;
                }
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }

        /// <summary>
        /// disposing is not consulted, so Dispose and DisposeAsync detach the same handlers. The
        /// window is not closed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (Owner != null)
            {
                Owner.LocationChanged -= Owner_LocationChanged;
                Owner.StateChanged -= Owner_StateChanged;
                Owner.SizeChanged -= Owner_SizeChanged;
            }
            LocationChanged -= DockableWindow_LocationChanged;
            StateChanged -= DockableWindow_StateChanged;
        }

        public async ValueTask DisposeAsync()
        {
            await DisposeAsyncCore();

            Dispose(false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Override this to make dispose operation async (await any async method etc.)
        /// </summary>
        /// <returns></returns>
        protected virtual ValueTask DisposeAsyncCore()
            => default;

        /// <summary>
        /// Detaches LocationChanged handler from this window.
        /// Used when manually changing position of the window and adjusting anchor position calculation.
        /// </summary>
        protected void DetachLocationChangedEvent()
        {
            // After this, dragging no longer snaps or unsnaps, while owner moves still reposition
            // the window.
            LocationChanged -= DockableWindow_LocationChanged;
        }

        public bool AnchorActivated(DentalConfig.AnchorPositon pos)
        {
            // Requires DockingActivated. The static overload tests the flags only, and any shared
            // bit counts.
            return DockingActivated && (AnchorPositon & pos) != 0;
        }
        public static bool AnchorActivated(
            DentalConfig.AnchorPositon currentAnchorPositon,
            DentalConfig.AnchorPositon pos)
        {
            return (currentAnchorPositon & pos) != 0;
        }

        /// <summary>
        /// Own state changes, owner moves and owner resizes all funnel into Owner_StateChanged.
        /// </summary>
        private void DockableWindow_StateChanged(object sender, EventArgs e)
        {
            Owner_StateChanged(sender, e);
        }

        private void Owner_LocationChanged(object sender, EventArgs e)
        {
            Owner_StateChanged(sender, e);
        }

        private void Owner_StateChanged(object sender, EventArgs e)
        {
            if (Owner == null)
            {
                return;
            }

            // Prevent window locking up if window is opened during application startup
            if (PresentationSource.FromVisual(this) == null)
            {
                return;
            }

            // The first event after a restore only records the offset and does not re-anchor.
            if (PositionRememberingWindowMinimized == true)
            {
                _wasMinimized = true;
                return;
            }

            // Update window position anchored flag and anchored location only if the owner was not just restored from minimized state
            if (DockingActivated && !_wasMinimized)
            {
                // This runs before the offset is re-recorded below, so the move uses the offset
                // from before the owner changed. That is what makes unanchored axes follow the
                // owner. When docking is off, the recording below makes the window keep its screen
                // position and stores a fresh offset.
                UpdateAnchorFromWindowPosition(false);
            }
            _wasMinimized = false;

            // Positions window relative to owner.
            OverwriteDockingPositionRelativeToOwner();
        }

        private void Owner_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Owner_StateChanged(sender, e);
        }

        /// <summary>
        /// Record the relative position of this window to the owning window, regardless of the docking status    
        /// </summary>
        public void OverwriteDockingPositionRelativeToOwner()
        {
            if (Owner == null)
            {
                return;
            }
            if(Owner.WindowState == WindowState.Minimized)
            {
                return;
            }
            // Coordinates this far negative belong to a hidden, minimized owner, per the comment
            // in UpdateAnchorFromWindowPosition.
            if(Owner.ActualTop() < -20000 || Owner.ActualLeft() < -20000)
            {
                return;
            }
            Vector difference = WindowExtensions.ActualLeftTop(this, Owner) - Owner.ActualLeftTop();

            // Owner are positioned outside the screen and we're top-docked.
            // It is custom title bar, but it moves outside when maximizing.
            // So let's prevent it from moving with owner
            if (Owner.WindowState == WindowState.Maximized &&
                AnchorPositon.HasFlag(AnchorPositon.Outside) &&
                difference.Y < 0)
            {
                difference.Y = 0;
            }
            _ownerPositionRelative = new Point(difference.X, difference.Y);
        }

        /// <summary>
        /// Update anchored window settings
        /// </summary>
        /// <param name="updateAnchorMode">if true, the window position is updated and unanchored if the window is moved far from the current anchored position.</param>
        public void UpdateAnchorFromWindowPosition(bool updateAnchorMode)
        {
            // Hidden, minimized or owned-modal windows are skipped. Becoming visible reapplies the
            // anchor through OnPropertyChanged.
            if (PositionRememberingWindowMinimized == true || (Owner != null && IsModal == true) || Visibility != Visibility.Visible)
            {
                return;
            }
            if (m_UpdateAnchorFromWindowPositionActive == true)
            {
                //Prevent possible circular reference during initialization
                return;
            }
            try
            {
                m_UpdateAnchorFromWindowPositionActive = true;
                if (Owner != null && DockingAllowed)
                {
                    // make edges sticky, if the left edges are close to left edge of owner window
                    DentalConfig.AnchorPositon anchor = AnchorPositon.None;

                    //Dont applay the anchorlogic
                    if (updateAnchorMode == false)
                    {
                        anchor = AnchorPositon;
                    }

                    // In snapping mode the anchor starts empty except for the current
                    // Inside/Outside bit. If no edge matches, AnchorPositon is left holding only
                    // that bit and the window is not moved.
                    anchor |= DentalConfig.AnchorPositon.Inside & AnchorPositon;
                    anchor |= DentalConfig.AnchorPositon.Outside & AnchorPositon;

                    Point ownerWindowPos = Owner.ActualLeftTop();

                    // Completely ignore owner window's position if the owner is minimized or one of the coordinates
                    // has invalid value (used by system to hide windows when minimizing). Get mad, .Net
                    if (Owner.WindowState == WindowState.Minimized || ownerWindowPos.Y < -20000 || ownerWindowPos.X < -20000)
                    {
                        return;
                    }

                    // force inside when maximized
                    if (Owner.WindowState == WindowState.Maximized && (ushort)anchor != 0)
                    {
                        anchor = (anchor | AnchorPositon.Inside) & ~AnchorPositon.Outside;
                    }
                    int magneticThreshold = DentalConfig.ConfigBase.ApplicationSettings.DockableToolWindowMagneticThreshold;
                    // The window's own position is measured against
                    // UseThisWindowForPlacementCalculation when set, but the owner edges always
                    // come from Owner.
                    Point currentWindowPos = WindowExtensions.ActualLeftTop(this, UseThisWindowForPlacementCalculation ?? Owner);

                    double currentWindowBottom = currentWindowPos.Y + base.ActualHeight;
                    double currentWindowRight = currentWindowPos.X + base.ActualWidth;
                    double ownerWindowBottom = ownerWindowPos.Y + Owner.ActualHeight;
                    double ownerWindowRight = ownerWindowPos.X + Owner.ActualWidth;
                    double currentWindowPosX = currentWindowPos.X;
                    double currentWindowPosY = currentWindowPos.Y;

                    // The edge checks run in a fixed order: left inside, left outside, top,
                    // bottom, right inside, right outside, then centering. A later match
                    // overwrites the X or Y set by an earlier one, and in snapping mode it also
                    // decides whether the anchor ends up Inside or Outside. Example: threshold 20,
                    // owner left 100, window left 112 and vertically within the owner gives X =
                    // 100 plus the border width.
                    if ((updateAnchorMode && Math.Abs(ownerWindowPos.X - currentWindowPosX) < magneticThreshold
                        && currentWindowPosY > ownerWindowPos.Y
                        && currentWindowBottom < ownerWindowBottom)
                        || (updateAnchorMode == false && AnchorActivated(AnchorPositon.Left) &&
                        AnchorActivated(anchor, AnchorPositon.Outside) == false))
                    {
                        currentWindowPosX = ownerWindowPos.X + _borderWidth;

                        if (updateAnchorMode)
                        {
                            anchor |= DentalConfig.AnchorPositon.Inside;
                            anchor &= ~AnchorPositon.Outside;
                            anchor |= AnchorPositon.Left;
                        }
                    }
                    // && binds tighter than ||, so the Outside test applies only to the reapply
                    // branch. When snapping, only the window's right edge being near the owner's
                    // left edge counts, with no vertical range check.
                    if ((updateAnchorMode && Math.Abs(ownerWindowPos.X - currentWindowRight) < magneticThreshold)
                        || (!updateAnchorMode && AnchorActivated(AnchorPositon.Left)) && AnchorActivated(anchor, AnchorPositon.Outside))
                    {
                        currentWindowPosX = ownerWindowPos.X - base.ActualWidth;

                        if (updateAnchorMode)
                        {
                            anchor |= DentalConfig.AnchorPositon.Outside;
                            anchor &= ~AnchorPositon.Inside;
                            anchor |= AnchorPositon.Left;
                        }
                    }
                    // The window top is compared with the owner top plus the title bar height.
                    // Example: owner top 50, title bar 30, window top 85, threshold 20 gives |50 -
                    // 85 + 30| = 5, so it snaps. Y is set to the owner top here, and the title bar
                    // height is added back further down, after the offsets.
                    if ((updateAnchorMode && Math.Abs(ownerWindowPos.Y - currentWindowPosY + TitleBarHeight) < magneticThreshold
                        && currentWindowPosX > ownerWindowPos.X
                        && currentWindowRight < ownerWindowRight)
                        || (updateAnchorMode == false && AnchorActivated(AnchorPositon.Top)))
                    {
                        currentWindowPosY = ownerWindowPos.Y;

                        if (updateAnchorMode)
                        {
                            anchor &= ~AnchorPositon.Outside;
                            anchor |= AnchorPositon.Inside;
                            anchor |= AnchorPositon.Top;
                        }
                    }
                    if ((updateAnchorMode && Math.Abs(ownerWindowBottom - currentWindowBottom) < magneticThreshold
                        && currentWindowPosX > ownerWindowPos.X
                        && currentWindowRight < ownerWindowRight)
                        || (updateAnchorMode == false && AnchorActivated(AnchorPositon.Bottom)))
                    {
                        currentWindowPosY = ownerWindowBottom - base.ActualHeight - _borderWidth;

                        if (updateAnchorMode)
                        {
                            anchor |= AnchorPositon.Bottom;
                            anchor |= DentalConfig.AnchorPositon.Inside;
                            anchor &= ~AnchorPositon.Outside;
                        }
                    }
                    if ((updateAnchorMode && Math.Abs(ownerWindowRight - currentWindowRight) < magneticThreshold
                        && currentWindowPosY > ownerWindowPos.Y
                        && currentWindowBottom < ownerWindowBottom)
                        || (updateAnchorMode == false && AnchorActivated(AnchorPositon.Right) &&
                        AnchorActivated(anchor, AnchorPositon.Outside) == false))
                    {
                        currentWindowPosX = ownerWindowRight - base.ActualWidth - _borderWidth;

                        if (updateAnchorMode)
                        {
                            anchor |= AnchorPositon.Right;
                            anchor |= DentalConfig.AnchorPositon.Inside;
                            anchor &= ~AnchorPositon.Outside;
                        }
                    }
                    if ((updateAnchorMode && Math.Abs(ownerWindowRight - currentWindowPosX) < magneticThreshold) ||
                        (updateAnchorMode == false && AnchorActivated(AnchorPositon.Right) &&
                        AnchorActivated(anchor, AnchorPositon.Outside)))
                    {
                        currentWindowPosX = ownerWindowRight;

                        if (updateAnchorMode)
                        {
                            anchor |= DentalConfig.AnchorPositon.Outside;
                            anchor &= ~AnchorPositon.Inside;
                            anchor |= AnchorPositon.Right;
                        }
                    }

                    // center window horizontally
                    if (updateAnchorMode == false && AnchorActivated(AnchorPositon.CenterHorizontal) &&
                        AnchorActivated(anchor, AnchorPositon.Outside) == false)
                    {
                        currentWindowPosX =
                            ((UseThisWindowForPlacementCalculation ?? Owner).ActualWidth - base.ActualWidth)/2 +
                            (UseThisWindowForPlacementCalculation ?? Owner).ActualLeft();
                    }
                    if (updateAnchorMode == false && AnchorActivated(AnchorPositon.CenterHorizontal) &&
                        AnchorActivated(anchor, AnchorPositon.Outside))
                    {
                        currentWindowPosX =
                            ((UseThisWindowForPlacementCalculation ?? Owner).ActualWidth - base.ActualWidth) /2 +
                            (UseThisWindowForPlacementCalculation ?? Owner).ActualLeft();
                    }
                    // reset anchor edge when not dockable to any position
                    if (updateAnchorMode)
                    {
                        AnchorPositon = anchor;
                    }
                    AnchorPositon comparedFlags = AnchorPositon.Left | AnchorPositon.Right | AnchorPositon.Top | AnchorPositon.Bottom;
                    // Only edge or centre bits count as docked. Inside or Outside alone moves
                    // nothing.
                    if ((anchor & ~(AnchorPositon.Inside | AnchorPositon.Outside)) != AnchorPositon.None) // only if window is docked to any edge(s)
                    {
                        // With no left, right or centre edge, X follows the owner by the recorded
                        // offset, so a window anchored only to the top still moves sideways with
                        // its owner.
                        if ((anchor & ((comparedFlags & ~(AnchorPositon.Top | AnchorPositon.Bottom)) | AnchorPositon.CenterHorizontal)) == AnchorPositon.None)  // no horizontal edge
                        {
                            if (!double.IsNaN(_ownerPositionRelative.X))
                                currentWindowPosX = _ownerPositionRelative.X + ownerWindowPos.X;
                            else
                                currentWindowPosX = currentWindowPos.X;
                        }

                        if ((anchor & (comparedFlags & ~(AnchorPositon.Left | AnchorPositon.Right))) == AnchorPositon.None) // no vertical edge
                        {
                            if (!double.IsNaN(_ownerPositionRelative.Y))
                                currentWindowPosY = _ownerPositionRelative.Y + ownerWindowPos.Y;
                            else
                                currentWindowPosY = currentWindowPos.Y;
                        }

                        // apply offsets so that they make window closer to the owner.
                        // e.g. if left-anchored (outside), only positive X-offset will take place,
                        // as it will make window farther from the owner.
                        // to force this behaviour, or when anchored to two sides, set AllowOffsetBeyondAnchoredPosition to true.
                        if ((((anchor & AnchorPositon.Left) == AnchorPositon.Left && XOffset > 0) ||
                             ((anchor & AnchorPositon.Right) == AnchorPositon.Right && XOffset < 0)) ||
                             AllowOffsetBeyondAnchoredPosition == true)
                        {
                            currentWindowPosX += XOffset; // apply X offset if not anchored to top/bottom edge, or offset is negative
                        }

                        if ((((anchor & AnchorPositon.Top) == AnchorPositon.Top) ||
                             ((anchor & AnchorPositon.Bottom) == AnchorPositon.Bottom && YOffset < 0)) ||
                             AllowOffsetBeyondAnchoredPosition == true)
                        {
                            currentWindowPosY += YOffset; // apply Y offset if not anchored to left/right edge, or offset is negative
                        }

                        // Added after the Y offset, so a top-anchored window sits below the
                        // owner's caption.
                        if ((anchor & AnchorPositon.Top) == AnchorPositon.Top)
                        {
                            // move vertically by title bar height
                            currentWindowPosY += TitleBarHeight;
                        }

                        // adjust movement offset based on new and previous anchor
                        if ((anchor & (AnchorPositon.Left | AnchorPositon.Right)) == AnchorPositon.None)
                        {
                            // Not left/right anchored at all, reset the X offset
                            WindowSnapPositionAdjustmentVectorCumulative = new()
                            {
                                X = 0,
                                Y = WindowSnapPositionAdjustmentVectorCumulative.Y
                            };
                        }
                        else
                        {
                            // Is left or right anchored, will adjust offset
                            WindowSnapPositionAdjustmentVectorCumulative = new()
                            {
                                X = WindowSnapPositionAdjustmentVectorCumulative.X + currentWindowPosX - currentWindowPos.X,
                                Y = WindowSnapPositionAdjustmentVectorCumulative.Y
                            };
                        }

                        if ((anchor & (AnchorPositon.Top | AnchorPositon.Bottom)) == AnchorPositon.None)
                        {
                            // Not top/bottom anchored at all, reset the Y offset
                            WindowSnapPositionAdjustmentVectorCumulative = new()
                            {
                                X = WindowSnapPositionAdjustmentVectorCumulative.X,
                                Y = 0
                            };
                        }
                        else
                        {
                            WindowSnapPositionAdjustmentVectorCumulative = new()
                            {
                                // Is top or bottom anchored, will adjust offset
                                X = WindowSnapPositionAdjustmentVectorCumulative.X,
                                Y = WindowSnapPositionAdjustmentVectorCumulative.Y + currentWindowPosY - currentWindowPos.Y
                            };
                        }

                        // The window is moved only when this runs at most one LocationChanged
                        // level deep. Raising the counter around the move makes the
                        // LocationChanged that the move raises return at once instead of
                        // re-entering.
                        if (_DockableWindow_LocationChangedReentrantLock <= 1)
                        {
                            try
                            {
                                _DockableWindow_LocationChangedReentrantLock++;
                                WindowExtensions.SetActualLeftTop(this, currentWindowPosX, currentWindowPosY, true, UseThisWindowForPlacementCalculation ?? Owner);
                                InvalidateVisual();
                            }
                            finally
                            {
                                _DockableWindow_LocationChangedReentrantLock--;
                            }
                        }
                    }
                }
            }
            finally
            {
                // The flag is cleared and the offset recorded after every pass, including the
                // early return for a minimized or parked owner, so the next owner move starts from
                // the final position.
                m_UpdateAnchorFromWindowPositionActive = false;
                OverwriteDockingPositionRelativeToOwner();
            }
        }

        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            base.OnDpiChanged(oldDpi, newDpi);

            try
            {
                // Input priority is below Render and Loaded, so this runs after layout has been
                // done for the new DPI.
                Dispatcher?.BeginInvoke(() => UpdateAnchorFromWindowPosition(false), DispatcherPriority.Input);
            }
            catch
            {
                // This might not work on close, which is fine
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            if (e.ChangedButton == MouseButton.Left)
            {
                // This clears the pull-back so the next drag starts at zero. The LocationChanged
                // handler also resets it when it finds the button released.
                _mouseIsDragging = false;
                WindowSnapPositionAdjustmentVectorCumulative = default;
            }
        }

        private void DockableWindow_LocationChanged(object sender, EventArgs e)
        {
            // Prevent window locking up if window is opened during application startup
            if (PresentationSource.FromVisual(this) == null)
            {
                return;
            }
            try
            {
                // Incremented before the check and decremented in finally, so every early return
                // keeps it balanced.
                _DockableWindow_LocationChangedReentrantLock++;
                if (_DockableWindow_LocationChangedReentrantLock > 1)
                {
                    //Prevent circular event call leading to recursion. 
                    return;
                }
                // Brings ActualWidth and ActualHeight up to date before the edge math.
                UpdateLayout();
                InvalidateVisual();
                InvalidateArrange();
                InvalidateMeasure();
                if(PositionRememberingWindowMinimized == true)
                {
                    return;
                }
                if (Mouse.LeftButton != MouseButtonState.Pressed)
                {
                    _mouseIsDragging = false;
                    WindowSnapPositionAdjustmentVectorCumulative = new Vector();
                }

                // A move counts as a drag only when the left button is down and the mouse is over
                // or captured by the window. Moves caused by the owner arrive nested and return
                // earlier.
                if ((IsMouseCaptured || IsMouseOver) // the window is being dragged
                    && Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    Point cursorPosOnWindow = CursorPosOnWindow;
                    if (double.IsNaN(cursorPosOnWindow.X) || double.IsNaN(cursorPosOnWindow.Y))
                    {
                        return;
                    }

                    int magneticThreshold = DentalConfig.ConfigBase.ApplicationSettings.DockableToolWindowMagneticThreshold;

                    // cursor position on window
                    bool isOnTheWindow = cursorPosOnWindow.X > -magneticThreshold &&
                        cursorPosOnWindow.Y > -magneticThreshold &&
                        cursorPosOnWindow.X < ActualWidth + magneticThreshold &&
                        cursorPosOnWindow.Y < ActualHeight + magneticThreshold;

                    bool isOnTopEdgePlusThreshold = cursorPosOnWindow.X > -magneticThreshold &&
                        cursorPosOnWindow.Y > -magneticThreshold &&
                        cursorPosOnWindow.X < ActualWidth + magneticThreshold &&
                        cursorPosOnWindow.Y < this.TitleBarHeight + magneticThreshold;

                    // local state changing flags. 
                    // This is necesasry to avoid displaying unanchored windows as anchored in event processing
                    bool evaluateAnchorFromWindowPositionValue = false;

                    if (!_mouseIsDragging)
                    {
                        _mouseIsDragging = true;
                        WindowSnapPositionAdjustmentVectorCumulative = new Vector();
                    }

                    bool setAnchorToNoneOnNextWindowMove = false;

                    // Cursor inside the title-bar band: snapping is evaluated and the anchor kept.
                    // Anywhere else, when the owner has a caption, the anchor is dropped further
                    // down and no snapping is done on this move. With a title bar height of 0 the
                    // anchor is never dropped this way.
                    if (isOnTheWindow || isOnTopEdgePlusThreshold)
                    {
                        evaluateAnchorFromWindowPositionValue = true;
                        if(!isOnTopEdgePlusThreshold && TitleBarHeight > 0)
                        {
                            setAnchorToNoneOnNextWindowMove = true;
                        }
                    }
                    else if (!isOnTheWindow && !isOnTopEdgePlusThreshold && TitleBarHeight > 0)
                    {
                        setAnchorToNoneOnNextWindowMove = true;
                    }
                    bool changedOwnerRelativeWindowPosition = false;

                    if (_mouseIsDragging)
                    {
                        double applyToDockableWindowMovementDistancePx = DentalConfig.ConfigBase.ApplicationSettings.DockableToolWindowUnsnapMovementDistance;
                        // check if moving explicitely one way too much
                        if (Math.Abs(WindowSnapPositionAdjustmentVectorCumulative.X) > applyToDockableWindowMovementDistancePx &&
                            (AnchorPositon & (AnchorPositon.Left | AnchorPositon.Right)) != AnchorPositon.None)
                        {
                            AnchorPositon &= ~(AnchorPositon.Left | AnchorPositon.Right);
                            setAnchorToNoneOnNextWindowMove = false;
                            evaluateAnchorFromWindowPositionValue = false;
                            WindowExtensions.SetActualLeftTop(this, this.ActualLeft() - WindowSnapPositionAdjustmentVectorCumulative.X, this.ActualTop(), true);
                            changedOwnerRelativeWindowPosition = true;
                            WindowSnapPositionAdjustmentVectorCumulative = new()
                            {
                                X = 0,
                                Y = WindowSnapPositionAdjustmentVectorCumulative.Y
                            };
                        }
                        if (Math.Abs(WindowSnapPositionAdjustmentVectorCumulative.Y) > applyToDockableWindowMovementDistancePx &&
                            (AnchorPositon & (AnchorPositon.Top | AnchorPositon.Bottom)) != AnchorPositon.None)
                        {
                            AnchorPositon &= ~(AnchorPositon.Bottom | AnchorPositon.Top);
                            setAnchorToNoneOnNextWindowMove = false;
                            evaluateAnchorFromWindowPositionValue = false;
                            WindowExtensions.SetActualLeftTop(this, this.ActualLeft(), this.ActualTop() - WindowSnapPositionAdjustmentVectorCumulative.Y, true);
                            changedOwnerRelativeWindowPosition = true;
                            WindowSnapPositionAdjustmentVectorCumulative = new()
                            {
                                X = WindowSnapPositionAdjustmentVectorCumulative.X,
                                Y = 0
                            };
                        }
                    }
                    if (setAnchorToNoneOnNextWindowMove  && AnchorPositon != AnchorPositon.None)
                    {
                        AnchorPositon = AnchorPositon.None;
                        changedOwnerRelativeWindowPosition = true;
                    }
                    // After a release, the window is shifted by the amount the cursor lies outside
                    // it horizontally or outside the title-bar band vertically, so the cursor is
                    // back on the title bar. Example: cursor x = -15 moves the window 15 left;
                    // title bar 30 and cursor y = 45 move it 15 down.
                    if (changedOwnerRelativeWindowPosition)
                    {
                        evaluateAnchorFromWindowPositionValue = false;
                        double dockableWindowMoveXDistance = 0;
                        if (cursorPosOnWindow.X < 0)
                        {
                            // Cursor is on the left of top of window. let's move the window left to compensate
                            dockableWindowMoveXDistance = cursorPosOnWindow.X;

                        }
                        else if (cursorPosOnWindow.X > ActualWidth)
                        {// Cursor is on the right of top of window. let's move the window right to compensate

                            dockableWindowMoveXDistance = cursorPosOnWindow.X - ActualWidth;
                        }

                        double dockableWindowMoveYDistance = 0;
                        if (cursorPosOnWindow.Y < 0)
                        {
                            dockableWindowMoveYDistance = cursorPosOnWindow.Y;

                        }
                        else if (cursorPosOnWindow.Y > TitleBarHeight)
                        {
                            dockableWindowMoveYDistance = cursorPosOnWindow.Y - TitleBarHeight;
                        }

                        if (dockableWindowMoveXDistance != 0 || dockableWindowMoveYDistance != 0)
                        {
                            WindowExtensions.SetActualLeftTop(
                                this, 
                                this.ActualLeft() + dockableWindowMoveXDistance, 
                                this.ActualTop() + dockableWindowMoveYDistance, 
                                true);
                        }
                    }

                    // The offset is recorded before snapping is evaluated, so an axis without an
                    // anchored edge stays where the drag left it instead of jumping to an older
                    // offset.
                    OverwriteDockingPositionRelativeToOwner();
                    UpdateAnchorFromWindowPosition(evaluateAnchorFromWindowPositionValue);
                }
            }
            finally
            {
                _DockableWindow_LocationChangedReentrantLock--;
            }
        }

        /// <summary>
        /// Anchoring as "StickyChildWindow=LEFT".
        /// Make new DockableWindow as a child of owner DockblePanel. When owner DockableWindow are over the Multimonitor boundaries - perfomed multimonitor logic.
        /// When new DockableWindow are over the boundaries - simple moving and anchoring.
        /// Inspired by Visual Studio styles child windows.
        /// PUBLIC METHODS - CalculateAndPositionAsStickyChildWindow().
        /// </summary>
        public void CalculateAndPositionAsStickyChildWindow()
        {
            // Find the owner window
            Window window = Window.GetWindow(this);
            if (window == null)
            {
                return;
            }

            // DentalConfig.Utils.WPFScreen.GetScreenFrom(window) is only reliable if we're the owner window, so find it here
            if (window == this && Owner != null)
            {
                window = Owner;
            }

            // Captured once, so later side flips mirror the same value instead of compounding.
            // Example: 8 becomes -8.
            if (!_originalXOffet.HasValue)
            {
                _originalXOffet = XOffset;
            }
            if (!IsStickyChildWindowOnOwnerLeft.HasValue)
            {
                IsStickyChildWindowOnOwnerLeft = false;
            }

            Rect screen = WindowExtensions.GetScreenRect(this);
            WPFScreen childWindowMonitor = WPFScreen.GetScreenFrom(this);
            WPFScreen ownerWindowMonitor = WPFScreen.GetScreenFrom(window);

            // Different monitors: only Left and the anchor are set. If Left equals the screen's
            // left, nothing changes.
            if (!childWindowMonitor.Equals(ownerWindowMonitor))
            {
                // child window is on another monitor: place it beside the owner on the side it was moved to
                if (Left < screen.Left)
                {
                    Left = WindowExtensions.GetWindowRect(window).Left - ActualWidth;
                    AnchorPositon = AnchorPositon.Left | AnchorPositon.Top | AnchorPositon.Outside;
                    return;
                }
                if (Left > screen.Left)
                {
                    Left = WindowExtensions.GetWindowRect(window).Right;
                    AnchorPositon = AnchorPositon.Right | AnchorPositon.Top | AnchorPositon.Outside;
                }
                return;
            }

            // dockableWindow is on the left bound of current window
            if (Left < screen.Left || (Left <= window.Left && (IsStickyChildWindowOnOwnerLeft == null || (IsStickyChildWindowOnOwnerLeft != null && IsStickyChildWindowOnOwnerLeft.Value == false))))

            {
                Left = WindowExtensions.GetWindowRect(window).Right;
                XOffset = _originalXOffet.GetValueOrDefault();
                AnchorPositon = AnchorPositon.Right | AnchorPositon.Top | AnchorPositon.Outside;
                IsStickyChildWindowOnOwnerLeft = false;
            }

            // dockableWindow is on the right bound of current window
            if ((Left + ActualWidth > screen.Right || (window.Left > Left && (IsStickyChildWindowOnOwnerLeft == null ||
                (IsStickyChildWindowOnOwnerLeft != null && IsStickyChildWindowOnOwnerLeft.Value == true)))))
            {
                Left = window.Left - ActualWidth;
                XOffset = -1 * _originalXOffet.GetValueOrDefault();
                AnchorPositon = AnchorPositon.Left | AnchorPositon.Top | AnchorPositon.Outside;
                IsStickyChildWindowOnOwnerLeft = true;
            }

            // dockableWindow is under/above the upper/bottom bound of current window
            if (Top < screen.Top)
            {
                Top = screen.Top;
            }

            if (Top + ActualHeight > screen.Bottom)
            {
                Top = screen.Bottom - Height;
            }
        }
    }
}
