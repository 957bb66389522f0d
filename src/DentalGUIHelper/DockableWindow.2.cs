/*
 * Keeps a tool window docked to its owner window. While the user drags it, it snaps magnetically
 * to the owner's edges, records those edges as anchor flags, and re-applies the flags whenever the
 * owner moves, resizes or changes state. Owner events, this window's own state changes, becoming
 * visible, DPI changes and the DockingAllowed setter all lead into UpdateAnchorFromWindowPosition.
 * That method either derives new flags (updateAnchorMode true) or moves the window to match the
 * stored flags (false). DockableWindow_LocationChanged handles user drags: it accumulates how far
 * snapping has shifted the window and drops anchors once that passes the unsnap distance. A shared
 * counter and a flag stop recursion, because moving the window raises LocationChanged again.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Threading.Tasks;
using DentalConfig;

using DentalGUIHelper;

using DentalConfig.ConfigBase;
using DentalConfig.MathUtils;
using ExtensionMethods;

namespace DentalGUIHelper;

public class DockableWindow : PositionRememberingWindow, IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Sets up a non-resizable tool window kept out of the taskbar. LocationChanged is hooked here
    /// so every constructor path gets drag handling; Dispose and DetachLocationChangedEvent remove
    /// it again.
    /// </summary>
    public DockableWindow()
    {
        WindowState = WindowState.Normal;
        ResizeMode = ResizeMode.NoResize;
        WindowStyle = WindowStyle.ToolWindow;
        ShowInTaskbar = false;
        LocationChanged += DockableWindow_LocationChanged;
    }

    // Using a DependencyProperty as the backing store for AnchorPositon.  This enables animation, styling, binding, etc.

    public static readonly DependencyProperty AnchorPositonProperty =
        DependencyProperty.Register("AnchorPositon", typeof(DentalConfig.AnchorPositon), typeof(DentalToolWindowBase), new PropertyMetadata(DentalConfig.AnchorPositon.None));

    /// <summary>
    /// This window's offset from the owner's top-left corner, refreshed by
    /// OverwriteDockingPositionRelativeToOwner. When the owner moves,
    /// UpdateAnchorFromWindowPosition uses it to place the axis that has no edge anchor.
    /// </summary>
    private Point _ownerPositionRelative;
    /// <summary>
    /// Write this through the WindowSnapPositionAdjustmentVectorCumulative property so that
    /// UnsnapNormalizedProgress stays in step.
    /// </summary>
    private Vector _windowSnapPositionAdjustmentVectorCumulative;
    private bool _mouseIsDragging = false;
    /// <summary>
    /// Inset used when docking inside the owner on the Left, Right or Bottom edge.
    /// </summary>
    private double _borderWidth = SystemParameters.BorderWidth + SystemParameters.ThickVerticalBorderWidth;
    /// <summary>
    /// Set while this window is minimized. The first state event after a restore then skips
    /// re-applying anchors and only records the current offset.
    /// </summary>
    private bool _wasMinimized = false;
    private bool m_DockingAllowed = true;
    /// <summary>
    /// Makes UpdateAnchorFromWindowPosition non-reentrant; its finally block clears it.
    /// </summary>
    private bool m_UpdateAnchorFromWindowPositionActive = false;
    /// <summary>
    /// Depth counter shared by DockableWindow_LocationChanged and UpdateAnchorFromWindowPosition.
    /// Example during a drag: the handler raises it to 1, and UpdateAnchorFromWindowPosition raises
    /// it to 2 before moving the window. The nested LocationChanged then sees 3 and returns at
    /// once. When the owner moves instead (depth 0), the snap move raises it to 2, so the handler
    /// does not treat that move as a user drag.
    /// </summary>
    private int _DockableWindow_LocationChangedReentrantLock;

    /// <summary>
    /// Bindable, externally read-only view of the snap progress; only the setter of
    /// WindowSnapPositionAdjustmentVectorCumulative writes it.
    /// </summary>
    private static readonly DependencyProperty UnsnapNormalizedProgressProperty =
        DependencyProperty.Register("UnsnapNormalizedProgress", typeof(Vector), typeof(DentalToolWindowBase),
                                    new PropertyMetadata(default(Vector)));
    /// <param name="owner">
    /// if null -> will take Application.MainWindow (unless this is the MainWindow) 
    /// </param>
    public DockableWindow(Window owner, string keywordWindowPositionFile_if_ends_with_exclamation_mark_the_file_is_reacreated_on_program_start) : this()
    {
        // A null owner falls back to the main window unless that is this window. If it stays null,
        // the handler wiring below fails on the null Owner and the empty catch skips it, leaving
        // the window without owner tracking.
        if (owner == null)
        {
            var mainwindow = Application.Current.MainWindow;
            if (mainwindow != null && mainwindow != this)
                owner = mainwindow;
        }

        this.KeywordWindowPosition = keywordWindowPositionFile_if_ends_with_exclamation_mark_the_file_is_reacreated_on_program_start;
        try
        {
            this.Owner = owner;

            // The Owner setter already subscribed, so the handlers are removed first and each
            // owner event reaches its handler once.
            Owner.LocationChanged -= Owner_LocationChanged;
            Owner.StateChanged -= Owner_StateChanged;
            Owner.SizeChanged -= Owner_SizeChanged;
            Owner.LocationChanged += Owner_LocationChanged;
            Owner.StateChanged += Owner_StateChanged;
            Owner.SizeChanged += Owner_SizeChanged;
        }
        catch { }

        // State changes of this window take the same path as owner events.
        StateChanged += DockableWindow_StateChanged;

        // Records the starting offset from the owner, so the unanchored axis has a baseline before
        // the first move.
        OverwriteDockingPositionRelativeToOwner();
    }

    /// <summary>
    /// UpdateAnchorFromWindowPosition returns early while the window is not visible, so anchors are
    /// applied again at the moment it becomes visible.
    /// </summary>
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        if (e.Property == UIElement.VisibilityProperty)
        {
            if (Visibility == System.Windows.Visibility.Visible)
                UpdateAnchorFromWindowPosition(false);
        }
    }

    /// <summary>
    /// Enabling docking snaps the window back to its stored anchors at once. Disabling it leaves
    /// the window where it is and makes DockingActivated false.
    /// </summary>
    public bool DockingAllowed
    {
        set
        {
            m_DockingAllowed = value;
            if (m_DockingAllowed)
                UpdateAnchorFromWindowPosition(false);
        }
        get => m_DockingAllowed;
    }

    /// <summary>
    /// True even when only Inside or Outside is set without an edge flag, because it only compares
    /// against None.
    /// </summary>
    public bool DockingActivated => IsLoaded && DockingAllowed && AnchorPositon != AnchorPositon.None;

    private DentalConfig.AnchorPositon _AnchorPositonData;

    /// <summary>
    /// Flags enum; the field is the value every method reads. The dependency property only mirrors
    /// it for binding, and writing that dependency property directly does not update the field.
    /// </summary>
    public DentalConfig.AnchorPositon AnchorPositon
    {
        get => _AnchorPositonData;
        set
        {
            if (_AnchorPositonData != value)
            {
                _AnchorPositonData = value;
                SetValue(AnchorPositonProperty, value);
            }
        }
    }

    /// <summary>
    /// Per-axis ratio of the accumulated snap shift to the unsnap distance, for example to show how
    /// close a drag is to breaking the dock.
    /// </summary>
    public Vector UnsnapNormalizedProgress
    {
        get => (Vector)GetValue(UnsnapNormalizedProgressProperty);
        private set => SetValue(UnsnapNormalizedProgressProperty, value);
    }

    /// <summary>
    /// The setter divides each axis by DockableToolWindowUnsnapMovementDistance and applies
    /// Clamp(0, 1) to the absolute value. Example: distance 40 and cumulative (-10, 60) give 0.25
    /// and 1.5 before clamping, and the clamp turns 1.5 into 1.
    /// </summary>
    private Vector WindowSnapPositionAdjustmentVectorCumulative
    {
        get => _windowSnapPositionAdjustmentVectorCumulative;
        set
        {
            _windowSnapPositionAdjustmentVectorCumulative = value;

            double threshold = ApplicationSettings.DockableToolWindowUnsnapMovementDistance;

            UnsnapNormalizedProgress = new Vector(
                (Math.Abs(_windowSnapPositionAdjustmentVectorCumulative.X / threshold)).Clamp<double>(0, 1),
                (Math.Abs(_windowSnapPositionAdjustmentVectorCumulative.Y / threshold)).Clamp<double>(0, 1)
                );
        }
    }

    /// <summary>
    /// Added after snapping, but only in some directions: X when anchored Left with a positive
    /// offset or Right with a negative one; Y when anchored Top (either sign) or Bottom with a
    /// negative one. AllowOffsetBeyondAnchoredPosition applies both offsets regardless.
    /// </summary>
    public int XOffset { get; set; }
    public int YOffset { get; set; }
    public bool AllowOffsetBeyondAnchoredPosition { get; set; }
    /// <summary>
    /// window used instead of the owner when calculating the docked position
    /// </summary>
    public Window UseThisWindowForPlacementCalculation { get; set; }

    /// <summary>
    /// Caption height of the owner, not of this window. It tries the helper's custom chrome chosen
    /// by the owner's maximized state, then WindowChrome, then returns 0 for no owner or a
    /// borderless owner, and otherwise uses the system caption plus border sizes. It is used for
    /// the Top inset and for the title-bar hit band when dragging.
    /// </summary>
    private double TitleBarHeight
    {
        get
        {
            if (this.Owner != null)
            {
                if (this.Owner.WindowState != WindowState.Maximized)
                {
                    var v1 = WindowTitleBarHelper.GetWindowedCustomChrome(Owner);
                    if (v1 != null)
                        return v1.CaptionHeight;
                }
                else
                {
                    var v2 = WindowTitleBarHelper.GetFullscreenCustomChrome(Owner);
                    if (v2 != null)
                        return v2.CaptionHeight;
                }

                var chrome = System.Windows.Shell.WindowChrome.GetWindowChrome(Owner);
                if (chrome != null)
                    return chrome.CaptionHeight;
            }

            if (this.Owner == null || this.Owner.WindowStyle == WindowStyle.None)
                return 0;

            return SystemParameters.WindowCaptionHeight + SystemParameters.BorderWidth + SystemParameters.ThickHorizontalBorderHeight;
        }
    }

    /// <summary>
    /// Moves the three owner handlers from the old owner to the new one. It hides Window.Owner
    /// rather than overriding it, so an assignment through a Window-typed reference skips this
    /// rewiring.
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
                base.Owner.LocationChanged += Owner_LocationChanged;
                base.Owner.StateChanged += Owner_StateChanged;
                base.Owner.SizeChanged += Owner_SizeChanged;
            }
        }
    }


    #region Dispose pattern

    public void Dispose()
    {
        Dispose(disposing: true);
    }

    /// <summary>
    /// Removes every handler this class added, so the owner's events no longer reach this window or
    /// move it. The window itself is not closed.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (this.Owner != null)
        {
            this.Owner.LocationChanged -= Owner_LocationChanged;
            this.Owner.StateChanged -= Owner_StateChanged;
            this.Owner.SizeChanged -= Owner_SizeChanged;
        }

        LocationChanged -= DockableWindow_LocationChanged;
        StateChanged -= DockableWindow_StateChanged;
    }

    /// <summary>
    /// Runs the overridable async hook first, then the same handler removal.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await DisposeAsyncCore();

        Dispose(disposing: false);
        GC.SuppressFinalize(this);
    }

    protected virtual ValueTask DisposeAsyncCore()
    {
        return default;
    }
    #endregion

    /// <summary>
    /// Lets subclasses stop drag and snap handling while the window keeps following its owner.
    /// </summary>
    protected void DetachLocationChangedEvent()
    {
        LocationChanged -= DockableWindow_LocationChanged;
    }

    /// <summary>
    /// Requires docking to be active and any bit of pos to be set. The static overload below skips
    /// the docking check; UpdateAnchorFromWindowPosition uses it to test its local anchor value
    /// before that value is stored.
    /// </summary>
    public bool AnchorActivated(DentalConfig.AnchorPositon pos)
    {
        return (DockingActivated && (AnchorPositon & pos) != 0);
    }

    public static bool AnchorActivated(DentalConfig.AnchorPositon currentAnchorPositon, DentalConfig.AnchorPositon pos)
    {
        return (currentAnchorPositon & pos) != 0;
    }

    /// <summary>
    /// Owner moves, owner resizes and this window's own state changes all run the same handler
    /// below.
    /// </summary>
    private void DockableWindow_StateChanged(object sender, EventArgs e)
    {
        Owner_StateChanged(sender, e);
    }

    private void Owner_LocationChanged(object sender, EventArgs e)
    {
        Owner_StateChanged(sender, e);
    }

    /// <summary>
    /// Does nothing until this window has a presentation source. While this window is minimized it
    /// only remembers that. Otherwise it re-applies anchors and then records the new offset, so the
    /// stored offset matches the snapped position.
    /// </summary>
    private void Owner_StateChanged(object sender, EventArgs e)
    {
        if (Owner == null)
            return;

        var xx = PresentationSource.FromVisual(this);
        if (xx == null)
            return; // not yet initialized?

        if (PositionRememberingWindowMinimized)
        {
            _wasMinimized = true;

            return;
        }

        if (DockingActivated && this._wasMinimized == false)
            UpdateAnchorFromWindowPosition(false);

        _wasMinimized = false;

        OverwriteDockingPositionRelativeToOwner();
    }

    private void Owner_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        Owner_StateChanged(sender, e);
    }

    /// <summary>
    /// Stores this window's top-left minus the owner's top-left. Skipped while the owner is
    /// minimized or far off-screen, so a minimized owner's parking position is never recorded.
    /// </summary>
    public void OverwriteDockingPositionRelativeToOwner()
    {
        if (Owner == null)
            return;

        if (Owner.WindowState == WindowState.Minimized || Owner.ActualTop() < -20000 || Owner.ActualLeft() < -20000)
            return; // you are minimized, do not move

        var deltaVector = this.ActualLeftTop(Owner) - Owner.ActualLeftTop();

        // Example: a maximized owner and an Outside anchor with the window 30 units above the
        // owner store Y as 0 instead of -30.
        if (Owner.WindowState == WindowState.Maximized && this.AnchorPositon.HasFlag(DentalConfig.AnchorPositon.Outside)) // we need this to not allow the ToolWindow to place below the owner visible area
        if (deltaVector.Y < 0)
            deltaVector.Y = 0;

        _ownerPositionRelative = new Point(deltaVector.X, deltaVector.Y);
    }

    /// <summary>
    /// With updateAnchorMode true, it derives edge flags by testing each of this window's edges
    /// against the owner's within the magnetic threshold. With false, it keeps the stored flags and
    /// computes the snapped position from them. In both modes it then moves the window if any edge
    /// flag is set.
    /// </summary>
    public void UpdateAnchorFromWindowPosition(bool updateAnchorMode)
    {
        if (PositionRememberingWindowMinimized)
            return;

        if (Owner != null && this.IsModal)
            return; //do not dock to main window when modals appear

        if (Visibility != Visibility.Visible)
            return;

        if (m_UpdateAnchorFromWindowPositionActive)
            return;

        try
        {
            m_UpdateAnchorFromWindowPositionActive = true;

            if (Owner != null && DockingAllowed)
            {
                var anchor = DentalConfig.AnchorPositon.None;
                //not updating anchor: use current flags as-is
                if (updateAnchorMode == false)
                {
                    //if not calculating the anchor explicitly, keep this flags if anchoring is still chosen to Left, Right, Top, Bottom
                    anchor = this.AnchorPositon;
                }

                // Keeps the current Inside/Outside choice; this matters in derive mode, where the
                // edge flags start empty.
                anchor |= (DentalConfig.AnchorPositon.Outside | DentalConfig.AnchorPositon.Inside) & this.AnchorPositon;

                var rectOwner = Owner.ActualLeftTop();

                if (Owner.WindowState == WindowState.Minimized || rectOwner.Y < -20000 || rectOwner.X < -20000)
                    return; // you are minimized, do not move

                // A maximized owner has no outside room, so Outside becomes Inside.
                if (Owner.WindowState == WindowState.Maximized && anchor != DentalConfig.AnchorPositon.None)
                    anchor = (anchor | AnchorPositon.Inside) & ~AnchorPositon.Outside; //if you are maximized do not allow to position outside

                int threshold = ApplicationSettings.DockableToolWindowMagneticThreshold;

                // With UseThisWindowForPlacementCalculation set, this window's position is
                // measured against that window instead of the owner.
                var rectThisWindow_Base = this.ActualLeftTop(UseThisWindowForPlacementCalculation ?? Owner);

                // t and r hold this window's bottom and right edges; b and l hold the owner's
                // bottom and right edges. The branches below run in order, and a later match
                // overwrites x or y from an earlier one, while derive mode ORs every matched edge
                // flag together.
                var t = rectThisWindow_Base.Y + ActualHeight;
                var r = rectThisWindow_Base.X + this.ActualWidth;
                var b = rectOwner.Y + Owner.ActualHeight;
                var l = rectOwner.X + Owner.ActualWidth;


                double x = rectThisWindow_Base.X;
                double y = rectThisWindow_Base.Y;


                // Inside-left: the left edges lie within the threshold and the window fits
                // vertically within the owner. Example: owner X 100, window X 112, threshold 20:
                // |100-112| = 12 < 20, so x becomes 100 plus the border width.
                if ((updateAnchorMode == true && Math.Abs(rectOwner.X - x) < threshold && y > rectOwner.Y && t < b) ||
                    (updateAnchorMode == false && AnchorActivated(DentalConfig.AnchorPositon.Left) && !AnchorActivated(anchor, DentalConfig.AnchorPositon.Outside))
                   ) //left
                {
                    x = rectOwner.X + _borderWidth;
                    if (updateAnchorMode == true)
                    {
                        anchor = (anchor | AnchorPositon.Inside) & ~AnchorPositon.Outside;
                        anchor |= DentalConfig.AnchorPositon.Left;
                    }
                }
                // Outside-left: this window's right edge is near the owner's left edge, so the
                // window is placed flush beside the owner.
                if ((updateAnchorMode == true && Math.Abs(rectOwner.X - r) < threshold) ||
                    (updateAnchorMode == false && AnchorActivated(DentalConfig.AnchorPositon.Left) && AnchorActivated(anchor, DentalConfig.AnchorPositon.Outside)))
                {
                    x = rectOwner.X - ActualWidth;

                    if (updateAnchorMode == true)
                    {
                        anchor = (anchor | AnchorPositon.Outside) & ~AnchorPositon.Inside;
                        anchor |= DentalConfig.AnchorPositon.Left;
                    }
                }
                // The title bar height is added to the measured gap. Example: owner Y 200, caption
                // 30, window y 228: |200-228+30| = 2. y snaps to the owner's top here, and the
                // caption is added back further down.
                if ((updateAnchorMode == true && Math.Abs(rectOwner.Y - y + TitleBarHeight) < threshold && x > rectOwner.X && r < l) ||
                    (updateAnchorMode == false && AnchorActivated(DentalConfig.AnchorPositon.Top))
                   )
                {
                    y = rectOwner.Y;

                    if (updateAnchorMode == true)
                    {
                        anchor = (anchor | AnchorPositon.Inside) & ~AnchorPositon.Outside;
                        anchor |= DentalConfig.AnchorPositon.Top;
                    }
                }
                // Inside-bottom: the bottom edges are within the threshold, and the window is
                // inset by the border width.
                if ((updateAnchorMode == true && Math.Abs(b - t) < threshold && x > rectOwner.X && r < l) ||
                    (updateAnchorMode == false && AnchorActivated(DentalConfig.AnchorPositon.Bottom))
                   )
                {
                    y = b - ActualHeight - _borderWidth;
                    if (updateAnchorMode == true)
                    {
                        anchor |= DentalConfig.AnchorPositon.Bottom;
                        anchor = ((anchor | AnchorPositon.Inside) & ~AnchorPositon.Outside);
                    }
                }
                // Inside-right: the right edges are within the threshold; Outside-right below
                // places the window's left edge on the owner's right edge.
                if ((updateAnchorMode == true && Math.Abs(l - r) < threshold && y > rectOwner.Y && t < b) ||
                    (updateAnchorMode == false && AnchorActivated(DentalConfig.AnchorPositon.Right) && !AnchorActivated(anchor, DentalConfig.AnchorPositon.Outside))
                   )
                {
                    x = l - ActualWidth - _borderWidth;
                    if (updateAnchorMode == true)
                    {
                        anchor |= DentalConfig.AnchorPositon.Right;
                        anchor = (anchor | AnchorPositon.Inside) & ~AnchorPositon.Outside;
                    }
                }
                if ((updateAnchorMode == true && Math.Abs(l - x) < threshold) ||
                    (updateAnchorMode == false && AnchorActivated(DentalConfig.AnchorPositon.Right) && AnchorActivated(anchor, DentalConfig.AnchorPositon.Outside))
                    )
                {
                    x = l;

                    if (updateAnchorMode == true)
                    {
                        anchor = (anchor | AnchorPositon.Outside) & ~AnchorPositon.Inside;
                        anchor |= DentalConfig.AnchorPositon.Right;
                    }
                }

                // CenterHorizontal is only honoured in apply mode; both branches centre the window
                // on the reference window, whether Inside or Outside is set.
                if ((updateAnchorMode == false && AnchorActivated(DentalConfig.AnchorPositon.CenterHorizontal))
                    &&
                    !AnchorActivated(anchor, DentalConfig.AnchorPositon.Outside)
                   )
                {
                    x = ((UseThisWindowForPlacementCalculation ?? Owner).ActualWidth - ActualWidth) / 2 + (UseThisWindowForPlacementCalculation ?? Owner).ActualLeft();
                    if (updateAnchorMode == true)
                    {
                        anchor |= DentalConfig.AnchorPositon.CenterHorizontal;
                        anchor = (anchor | AnchorPositon.Inside) & ~AnchorPositon.Outside;
                    }
                }

                if ((updateAnchorMode == false && AnchorActivated(DentalConfig.AnchorPositon.CenterHorizontal))
                    &&
                    AnchorActivated(anchor, DentalConfig.AnchorPositon.Outside)
                   )
                {
                    x = ((UseThisWindowForPlacementCalculation ?? Owner).ActualWidth - ActualWidth) / 2 + (UseThisWindowForPlacementCalculation ?? Owner).ActualLeft();
                    if (updateAnchorMode == true)
                    {
                        anchor |= DentalConfig.AnchorPositon.CenterHorizontal;
                        anchor = (anchor | AnchorPositon.Outside) & ~AnchorPositon.Inside;
                    }
                }

                if (updateAnchorMode)
                {
                    AnchorPositon = anchor;
                }

                // With only Inside or Outside set and no edge flag, nothing is moved.
                if ((anchor & ~(DentalConfig.AnchorPositon.Inside | DentalConfig.AnchorPositon.Outside)) != 0)
                {
                    // An axis without an edge anchor follows the owner by the recorded offset, so
                    // moving the owner carries the window along. If the offset is NaN, the window
                    // keeps its current coordinate.
                    if ((anchor & (DentalConfig.AnchorPositon.Left | DentalConfig.AnchorPositon.Right | DentalConfig.AnchorPositon.CenterHorizontal)) == 0)
                    {
                        if (!double.IsNaN(_ownerPositionRelative.X))
                            x = _ownerPositionRelative.X + rectOwner.X;
                        else
                            x = rectThisWindow_Base.X;
                    }

                    if ((anchor & (DentalConfig.AnchorPositon.Top | DentalConfig.AnchorPositon.Bottom)) == 0)
                    {
                        if (!double.IsNaN(_ownerPositionRelative.Y))
                            y = _ownerPositionRelative.Y + rectOwner.Y;
                        else
                            y = rectThisWindow_Base.Y;
                    }

                    if ((anchor & DentalConfig.AnchorPositon.Left) == DentalConfig.AnchorPositon.Left && this.XOffset > 0
                        ||
                        ((anchor & DentalConfig.AnchorPositon.Right) == DentalConfig.AnchorPositon.Right && XOffset < 0)
                        || this.AllowOffsetBeyondAnchoredPosition
                       )
                    {
                        x += this.XOffset;
                    }
                    if (((anchor & DentalConfig.AnchorPositon.Top) == DentalConfig.AnchorPositon.Top
                        ||
                        ((anchor & DentalConfig.AnchorPositon.Bottom) == DentalConfig.AnchorPositon.Bottom && YOffset < 0))
                        || this.AllowOffsetBeyondAnchoredPosition
                       )
                    {
                        y += this.YOffset;
                    }

                    if ((anchor & DentalConfig.AnchorPositon.Top) == DentalConfig.AnchorPositon.Top)
                    {
                        // Places a Top-docked window below the owner's caption instead of over it.
                        y += TitleBarHeight;
                    }

                    // Accumulates how far snapping shifted the window on each anchored axis and
                    // zeroes axes without an anchor. Example: a drag to x 112 snapped to 104 adds
                    // -8. Once the absolute total passes the unsnap distance, the drag handler
                    // drops Left/Right.
                    if ((anchor & (DentalConfig.AnchorPositon.Left | DentalConfig.AnchorPositon.Right)) == 0)
                    {
                        WindowSnapPositionAdjustmentVectorCumulative = WindowSnapPositionAdjustmentVectorCumulative with { X = 0 };
                    }
                    else
                    {
                        WindowSnapPositionAdjustmentVectorCumulative = WindowSnapPositionAdjustmentVectorCumulative with { X = WindowSnapPositionAdjustmentVectorCumulative.X + (x - rectThisWindow_Base.X) };
                    }

                    if ((anchor & (DentalConfig.AnchorPositon.Top | DentalConfig.AnchorPositon.Bottom)) == 0)
                    {
                        WindowSnapPositionAdjustmentVectorCumulative = WindowSnapPositionAdjustmentVectorCumulative with { Y = 0 };
                    }
                    else
                    {
                        WindowSnapPositionAdjustmentVectorCumulative = WindowSnapPositionAdjustmentVectorCumulative with { Y = WindowSnapPositionAdjustmentVectorCumulative.Y + (y - rectThisWindow_Base.Y) };
                    }

                    // Only moves the window when at most one LocationChanged handler is active;
                    // see the counter field.
                    if (this._DockableWindow_LocationChangedReentrantLock <= 1)
                        try
                        {
                            this._DockableWindow_LocationChangedReentrantLock++;
                            this.SetActualLeftTop(x,
                                               y,
                                               true,
                                               UseThisWindowForPlacementCalculation ?? Owner
                                                  );
                            InvalidateVisual();
                        }
                        finally
                        {
                            this._DockableWindow_LocationChangedReentrantLock--;
                        }
                }
            }
        }
        finally
        {
            // Also runs after the early return for a minimized owner inside the try, so the flag
            // is always cleared and the offset re-recorded.
            m_UpdateAnchorFromWindowPositionActive = false;
            this.OverwriteDockingPositionRelativeToOwner();
        }
    }

    protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
    {
        base.OnDpiChanged(oldDpi, newDpi);

        if (this.Dispatcher != null)
        {
            try
            {
                this.Dispatcher.BeginInvoke(() =>
                {
                    // changing the position on high DPI is unreliable and depends on when the ToolWindow has been moved to the other screen
                    // the window is repositioned afterwards in DIP units, so the position is recalculated in a delayed call

                    UpdateAnchorFromWindowPosition(false);
                }, System.Windows.Threading.DispatcherPriority.Input);
            }
            catch { }
        }
    }

    /// <summary>
    /// Ends the drag and clears the accumulated snap shift, so the unsnap distance counts from zero
    /// for each drag.
    /// </summary>
    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        base.OnMouseUp(e);

        if (e.ChangedButton == MouseButton.Left)
        {
            _mouseIsDragging = false;
            WindowSnapPositionAdjustmentVectorCumulative = default;
        }
    }


    /// <summary>
    /// Treats a location change as a user drag only when the left button is pressed and the mouse
    /// is over or captured by this window. It decides from the cursor position whether to derive
    /// anchors, drop them, or unsnap after enough accumulated resistance. It then hands over to
    /// UpdateAnchorFromWindowPosition.
    /// </summary>
    private void DockableWindow_LocationChanged(object sender, EventArgs e)
    {
        if (PresentationSource.FromVisual(this) == null)
            return; //is not yet initialized, but got a callback

        try
        {

            // Every path after this increment, including the early returns, reaches the decrement
            // in the finally block.
            _DockableWindow_LocationChangedReentrantLock++;
            if (_DockableWindow_LocationChangedReentrantLock > 1)
                return;

            // Forces layout so that ActualWidth and ActualHeight are current for the calculations
            // below.
            UpdateLayout();
            InvalidateVisual();
            InvalidateArrange();
            InvalidateMeasure();

            if (PositionRememberingWindowMinimized)
                return;

            if (Mouse.LeftButton == MouseButtonState.Released)
            {
                _mouseIsDragging = false;
                WindowSnapPositionAdjustmentVectorCumulative = default;
            }

            if (IsMouseCaptured || IsMouseOver)
            {
                if (Mouse.LeftButton == MouseButtonState.Pressed)
                {
                    var pos = CursorPosOnWindow; // mouse position relative to Dockable ToolWindow

                    if (Double.IsNaN(pos.X) || double.IsNaN(pos.Y))
                        return; //this is NaN right after the window has been moved between multiple screens +/- some mouse trouble

                    var threshold = ApplicationSettings.DockableToolWindowMagneticThreshold;

                    // Two hit zones, each widened by the threshold on every side: the whole
                    // window, and a band as high as TitleBarHeight at its top.
                    bool insideClientAreaWithMagneticThreshold = pos.X > -threshold &&
                                                                 pos.Y > -threshold &&
                                                                 pos.X < (ActualWidth + threshold) &&
                                                                 pos.Y < (ActualHeight + threshold);

                    bool cursorInTitleBarWithMagneticThreshold = pos.X > -threshold &&
                                                                 pos.Y > -threshold &&
                                                                 pos.X < (ActualWidth + threshold) &&
                                                                 pos.Y < (TitleBarHeight + threshold);

                    // Example: threshold 10, TitleBarHeight 30, height 200. A cursor at (50, 15)
                    // is in the title band, so anchors are derived. A cursor at (50, 80) is only
                    // in the client zone, so dragging from there removes all anchors. When
                    // TitleBarHeight is 0, no reset happens.
                    bool setAnchorMode = false; //if the mouse moves around the window we may want to change the anchor

                    if (this._mouseIsDragging == false)
                    {
                        _mouseIsDragging = true;
                        WindowSnapPositionAdjustmentVectorCumulative = default;
                    }

                    bool clientAreaAnchorReset = false;
                    //check if we have an anchor and mouse exceeds threshold

                    if (insideClientAreaWithMagneticThreshold || cursorInTitleBarWithMagneticThreshold)
                    {
                        setAnchorMode = true;

                        if (cursorInTitleBarWithMagneticThreshold == false && TitleBarHeight > 0)
                        {
                            clientAreaAnchorReset = true; //if we are in client area we can remove the anchor if mouse moves elsewhere !
                        }
                    }
                    else
                    {
                        if (insideClientAreaWithMagneticThreshold == false && cursorInTitleBarWithMagneticThreshold == false && TitleBarHeight > 0)
                        {
                            clientAreaAnchorReset = true;
                        }
                    }

                    bool _changedAnchorPosition = false;

                    if (_mouseIsDragging == true)
                    {
                        //check if inital anchor was set and mouse position has moved more than a certain distance away)

                        var distance = ApplicationSettings.DockableToolWindowUnsnapMovementDistance;

                        // Once the accumulated horizontal snap shift passes the unsnap distance,
                        // Left/Right are dropped and the window is moved back by that shift.
                        // Example: -50 with distance 40 moves it 50 to the right, where the mouse
                        // actually dragged it.
                        if (Math.Abs(WindowSnapPositionAdjustmentVectorCumulative.X) > distance &&
                            (this.AnchorPositon & (AnchorPositon.Left | AnchorPositon.Right)) != 0)
                        {
                            this.AnchorPositon = this.AnchorPositon & ~(AnchorPositon.Left | AnchorPositon.Right);

                            setAnchorMode = false;
                            clientAreaAnchorReset = false;

                            this.SetActualLeftTop(this.ActualLeft() - WindowSnapPositionAdjustmentVectorCumulative.X, this.ActualTop() , true, null);
                            _changedAnchorPosition = true;

                            WindowSnapPositionAdjustmentVectorCumulative = WindowSnapPositionAdjustmentVectorCumulative with { X = 0 };
                        }

                        if (Math.Abs(WindowSnapPositionAdjustmentVectorCumulative.Y) > distance &&
                            (this.AnchorPositon & (AnchorPositon.Top | AnchorPositon.Bottom)) != 0)
                        {
                            this.AnchorPositon &= ~(AnchorPositon.Top | AnchorPositon.Bottom);

                            setAnchorMode = false;
                            clientAreaAnchorReset = false;

                            this.SetActualLeftTop(this.ActualLeft(), this.ActualTop() - WindowSnapPositionAdjustmentVectorCumulative.Y, true, null);
                            _changedAnchorPosition = true;

                            WindowSnapPositionAdjustmentVectorCumulative = WindowSnapPositionAdjustmentVectorCumulative with { Y = 0 };
                        }
                    }

                    //mouse in client area or titlebar area: remove anchoring if already anchored
                    if (clientAreaAnchorReset && AnchorPositon != AnchorPositon.None)
                    {
                        //do not allow to drag the client area: this disables all anchored settings for this dockable window, preventing docking
                        AnchorPositon = AnchorPositon.None; // anchor must be removed, otherwise dragging the window over client area does not remove docking

                        setAnchorMode = false;

                        _changedAnchorPosition = true;
                    }

                    // After anchors change, the window moves by however far the cursor lies beside
                    // it or below the title band. Example: pos.X = -15 shifts the window 15 to the
                    // left.
                    if (_changedAnchorPosition)
                    {
                        setAnchorMode = false;

                        double deltaOffsetX = 0, deltaOffsetY = 0;
                        if (pos.X < 0)
                        {
                            deltaOffsetX = pos.X;
                        }
                        else if (pos.X > ActualWidth)
                        {
                            deltaOffsetX = pos.X - ActualWidth;
                        }

                        if (pos.Y < 0)
                        {
                            deltaOffsetY = pos.Y;
                        }
                        else if (pos.Y > TitleBarHeight)
                        {
                            deltaOffsetY = pos.Y - TitleBarHeight;
                        }

                        if (deltaOffsetX != 0 || deltaOffsetY != 0)
                            this.SetActualLeftTop(this.ActualLeft() + deltaOffsetX, this.ActualTop() + deltaOffsetY, true, null); // keep distance where the mouse was moved away from the anchored position
                    }

                    // The offset is recorded before the anchor update, so axes without an anchor
                    // keep the position the user dragged to.
                    OverwriteDockingPositionRelativeToOwner();
                    UpdateAnchorFromWindowPosition(setAnchorMode);
                }
            }
        }
        finally
        {
            _DockableWindow_LocationChangedReentrantLock--;
        }
    }
}
