/*
 * Shows a borderless, non-resizable wait window with an optional message and a cancel button, and
 * keeps it placed beside an anchor element, centred over its owner, or over an external cancel
 * button. Every constructor chains to the parameterless one, which sets the window chrome and
 * hooks Loaded, SizeChanged and Closed. Loaded, SizeChanged and any move, resize or state change
 * of the owner all re-run the positioning. After the anchor or owner placement, subscribers to the
 * static OnLeftAnchorPositionCalculation event may still shift Left. The handlers are detached
 * again on Closed or on Dispose.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using DentalConfig;
using DentalConfig.Utils;

namespace DentalGUIHelper;

public class PleaseWaitWindow : DockableWindow
{
    /// <summary>
    /// When set, positioning uses this element's top-left screen point and ignores the
    /// Owner-centred placement.
    /// </summary>
    public FrameworkElement AnchorElement
    {
        get => (FrameworkElement)GetValue(AnchorElementProperty);
        set => SetValue(AnchorElementProperty, value);
    }

    /// <summary>
    /// A delegate that is responsible for taking the a given left-anchor from
    /// an other functional background that affects the left-most 
    /// PleaseWaitWindow-position and changing it when other non-PleaseWaitWindow
    /// elements need to be responsive to affine the shown overlay
    /// </summary>
    /// <param name="leftMostPositon">
    /// A reference to the left-most attachment-point that will be adapted in
    /// background before rectifying the PleaseWaitWindow location
    /// </param>
    /// <param name="width">
    /// Anticipated width of the window for structural reasons
    /// </param>
    public delegate void LeftAnchorPositionCalculator(ref double leftMostPositon, double width);

    /// <summary>
    /// Static, so its handlers affect every PleaseWaitWindow. The value is passed by ref, so each
    /// handler in the invocation list sees the value the previous handler left.
    /// </summary>
    public static event LeftAnchorPositionCalculator? OnLeftAnchorPositionCalculation;

    /// <summary>
    /// Recomputed from ShowingMessage on every change of that property, so a value set here
    /// directly lasts only until the message changes.
    /// </summary>
    public bool MessageTextVisible
    {
        get => (bool)GetValue(MessageTextVisibleProperty);
        set => SetValue(MessageTextVisibleProperty, value);
    }

    public bool CancelButtonVisible
    {
        get => (bool)GetValue(CancelButtonVisibleProperty);
        set => SetValue(CancelButtonVisibleProperty, value);
    }

    public string? CancelButtonContent
    {
        get => (string?)GetValue(CancelButtonContentProperty);
        set => SetValue(CancelButtonContentProperty, value);
    }

    public string? ShowingMessage
    {
        get => (string?)GetValue(ShowingMessageProperty);
        set => SetValue(ShowingMessageProperty, value);
    }

    /// <summary>
    /// Plain CLR property, not a dependency property. When true, ActualWidth is subtracted from
    /// Left so the window's right edge lands at the anchor's left edge, before the X offset is
    /// added.
    /// </summary>
    public bool PositionLeftFromAnchorElement { get; set; }

    /// <summary>
    /// Added to Left in the anchor branch, and subtracted from the width passed to
    /// OnLeftAnchorPositionCalculation.
    /// </summary>
    public double XOffsetForTopLeftPosition
    {
        get => (double)GetValue(XOffsetForTopLeftPositionProperty);
        set => SetValue(XOffsetForTopLeftPositionProperty, value);
    }

    public double YOffsetForTopLeftPosition
    {
        get => (double)GetValue(YOffsetForTopLeftPositionProperty);
        set => SetValue(YOffsetForTopLeftPositionProperty, value);
    }

    #region DependencyPropertys

    /// <summary>
    /// The translated default is read once, when the static field is initialised, and is then
    /// shared by all instances.
    /// </summary>
    public static readonly DependencyProperty CancelButtonContentProperty =
        DependencyProperty.Register("CancelButtonContent", typeof(string),
            typeof(PleaseWaitWindow), new PropertyMetadata(ConfigBase.Translation["Cancel"]));

    public static readonly DependencyProperty CancelButtonVisibleProperty =
        DependencyProperty.Register("CancelButtonVisible", typeof(bool),
            typeof(PleaseWaitWindow), new PropertyMetadata(true));

    public static readonly DependencyProperty ShowingMessageProperty =
        DependencyProperty.Register("ShowingMessage", typeof(string),
            typeof(PleaseWaitWindow), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty
        MessageTextVisibleProperty = DependencyProperty.Register("MessageTextVisible", typeof(bool),
            typeof(PleaseWaitWindow), new PropertyMetadata(false));

    public static readonly DependencyProperty AnchorElementProperty =
        DependencyProperty.Register("AnchorElement", typeof(FrameworkElement),
            typeof(PleaseWaitWindow), new PropertyMetadata(null));

    public static readonly DependencyProperty XOffsetForTopLeftPositionProperty =
        DependencyProperty.Register("XOffsetForTopLeftPosition", typeof(double),
            typeof(PleaseWaitWindow), new PropertyMetadata(0.0));

    public static readonly DependencyProperty YOffsetForTopLeftPositionProperty =
        DependencyProperty.Register("YOffsetForTopLeftPosition", typeof(double),
            typeof(PleaseWaitWindow), new PropertyMetadata(0.0));

    #endregion

    #region WindowLifecycle

    /// <summary>
    /// Makes the event cleanup in Dispose run only on the first call.
    /// </summary>
    private bool _Disposed = false;
    private const string PART_CancelButton = "PART_CancelButton";
    private Button? externalCancelButton;
    /// <summary>
    /// Clone of the external button, built through a XAML save-and-parse round trip and shown as
    /// the window content.
    /// </summary>
    private Button? externalCancelButtonCopy;

    static PleaseWaitWindow()
    {
        // Points the default style key at this type, so the theme style for PleaseWaitWindow
        // supplies the template that may contain PART_CancelButton.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(PleaseWaitWindow),
            new FrameworkPropertyMetadata(typeof(PleaseWaitWindow)));
    }

    /// <summary>
    /// Events are detached only on the first managed dispose, and base.Dispose is called every
    /// time.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_Disposed)
        {
            if (disposing)
                CleanupEvents();

            _Disposed = true;
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Also runs from Closed, so it can run twice. Removing a handler that is no longer attached
    /// has no effect on a .NET event.
    /// </summary>
    private void CleanupEvents()
    {
        if (Owner != null)
        {
            Owner.LocationChanged -= Owner_Changed;
            Owner.StateChanged -= Owner_Changed;
            Owner.SizeChanged -= Owner_Changed;
        }

        SizeChanged -= PleaseWaitWindow_SizeChanged;
        Loaded -= PleaseWaitWindow_Loaded;
        Closed -= PleaseWaitWindow_Closed;
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // If the template has no Button named PART_CancelButton, nothing is wired, and neither the
        // cancel delegate nor the external button can be triggered.
        if (Template.FindName(PART_CancelButton, this) is Button cancelButton)
            cancelButton.Click += cancelButton_Click;
    }

    #endregion

    #region WindowBusyIndicator

    private Action? _cancelDelegate;
    private bool _cancelPressed = false;

    /// <summary>
    /// Message rules: null or empty leaves ShowingMessage empty. A leading "@" shows the rest
    /// literally, so "@" or "@  " gives an empty message and "@ x" gives " x". Any other text is
    /// wrapped, so "Saving" becomes the translated prefix followed by " (Saving) ...".
    /// </summary>
    public PleaseWaitWindow(string? additionalOperationInformation, Action cancelDelegate) : this()
    {
        _cancelDelegate = cancelDelegate;

        // A null delegate hides the cancel button.
        if (cancelDelegate == null)
            CancelButtonVisible = false;

        if (!string.IsNullOrEmpty(additionalOperationInformation))
        {
            if (additionalOperationInformation.StartsWith("@"))
            {
                if (additionalOperationInformation.Trim().Length <= 1)
                    ShowingMessage = "";
                else
                    ShowingMessage = additionalOperationInformation.Substring(1);
            }
            else
            {
                ShowingMessage =
                    ConfigBase.Translation["PleaseWaitUntilTheOperationFinishes"]
                    + " ("
                    + additionalOperationInformation
                    + ") ...";
            }
        }

        // Also covers the case where ShowingMessage was never assigned, so no change notification
        // reached OnPropertyChanged.
        SetMessageTextVisible();
    }

    private void SetMessageTextVisible()
    {
        if (!string.IsNullOrEmpty(ShowingMessage))
            MessageTextVisible = true;
        else
            MessageTextVisible = false;
    }

    /// <summary>
    /// Keeps MessageTextVisible in step with ShowingMessage for every kind of change, including
    /// bindings and styles.
    /// </summary>
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);

        if (e.Property == ShowingMessageProperty)
            SetMessageTextVisible();
    }

    /// <summary>
    /// Hides Window.Owner rather than overriding it, so the owner events are hooked only when Owner
    /// is assigned through a PleaseWaitWindow-typed reference.
    /// </summary>
    public new Window? Owner
    {
        get => base.Owner;
        set
        {
            // Detaches from the previous owner first, so reassigning Owner does not leave the old
            // window still triggering repositioning.
            if (base.Owner != null)
            {
                base.Owner.LocationChanged -= Owner_Changed;
                base.Owner.StateChanged -= Owner_Changed;
                base.Owner.SizeChanged -= Owner_Changed;
            }

            base.Owner = value;

            if (base.Owner != null)
            {
                base.Owner.LocationChanged += Owner_Changed;
                base.Owner.StateChanged += Owner_Changed;
                base.Owner.SizeChanged += Owner_Changed;
            }
        }
    }

    private void Owner_Changed(object? sender, EventArgs e)
    {
        SetPositionRelativeToTheLeftOfAnchorElement();
    }

    /// <summary>
    /// Anchor example: anchor at screen X 300 px with DpiScaleX 1.5 gives 200. With
    /// PositionLeftFromAnchorElement true, ActualWidth 120 and XOffsetForTopLeftPosition 10, Left =
    /// 200 - 120 + 10 = 90.
    /// </summary>
    protected void SetPositionRelativeToTheLeftOfAnchorElement()
    {
        // Moves the window onto its owner's screen first, when it is on a different one, before
        // the new coordinates are computed.
        FixScreenPosition();

        // The DPI scale always comes from the main window's screen, not from the owner's or the
        // anchor's screen.
        WPFScreen screen = WPFScreen.GetScreenFrom(Application.Current?.MainWindow);

        if (AnchorElement != null)
        {
            // PointToScreen returns device pixels, so both coordinates are divided by the DPI
            // scale to get WPF units.
            var p = AnchorElement.PointToScreen(new Point(0, 0));

            Left = p.X / screen.DpiScaleFactor.DpiScaleX
                   - (PositionLeftFromAnchorElement ? ActualWidth : 0)
                   + XOffsetForTopLeftPosition;
            
            Top = p.Y / screen.DpiScaleFactor.DpiScaleY
                   + YOffsetForTopLeftPosition;
        }
        else if (Owner != null)
        {
            // Centres horizontally. Vertically the bottom edge goes to the owner's midline, moved
            // down by the caption height. Example: owner top 100, height 600, window height 80,
            // caption 30 gives Top = 100 + 300 - 80 + 30 = 350.
            var p = Owner!.PointToScreen(new Point(0, 0));
            double titleBarHeight = 0;
            // The caption height is added only for custom window chrome and only when the owner is
            // not maximized.
            if (WindowTitleBarHelper.GetWindowedCustomChrome(Owner) is { } customChrome
                && Owner.WindowState != WindowState.Maximized)
            {
                titleBarHeight = customChrome.CaptionHeight;
            }
            Left = p.X / screen.DpiScaleFactor.DpiScaleX + (Owner.ActualWidth / 2) - (ActualWidth / 2);
            Top = p.Y / screen.DpiScaleFactor.DpiScaleY + Owner.ActualHeight / 2 - ActualHeight + titleBarHeight;
        }

        // We can get the OnLeftAnchorPositionCalculation event 
        // to influence the screen position with additional offsets, for example
        // when we have horizontal data grids with special elements
        if (OnLeftAnchorPositionCalculation is not null)
        {
            double pos = Left;
            // Handlers receive the width minus the X offset, for example 120 - 10 = 110.
            OnLeftAnchorPositionCalculation(ref pos, ActualWidth - XOffsetForTopLeftPosition);
            Left = pos;
        }
    }

    #endregion

    #region ExternalCancelButtonPopup

    /// <summary>
    /// The copy made by XamlWriter and XamlReader carries none of the original's Click handlers, so
    /// its Click is forwarded to the original. Its Style is also assigned again from the original.
    /// </summary>
    public PleaseWaitWindow(Button cancelButton) : this()
    {
        externalCancelButton = cancelButton;

        externalCancelButtonCopy =
            XamlReader.Parse(XamlWriter.Save(cancelButton)) as Button;

        Content = externalCancelButtonCopy;

        externalCancelButtonCopy.Click += externalCancelButtonCopy_Click;
        externalCancelButtonCopy.Style = cancelButton.Style;

        // This first placement uses raw PointToScreen pixels without DPI scaling. Loaded later
        // recomputes the position with scaling.
        var p = externalCancelButton.PointToScreen(new Point(0, 0));

        WindowStartupLocation = WindowStartupLocation.Manual;
        Left = p.X;
        Top = p.Y;
    }

    private void externalCancelButtonCopy_Click(object sender, RoutedEventArgs e)
    {
        // Raises ClickEvent on the original button, so the handlers attached there run as if the
        // user had clicked it.
        externalCancelButton!.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
    }

    #endregion

    #region CommonConfig

    public PleaseWaitWindow()
    {
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        Title = ConfigBase.Translation["PleaseWaitUntilTheOperationFinishes"];
        WindowStyle = WindowStyle.None;
        ShowInTaskbar = false;
        ResizeMode = ResizeMode.NoResize;
        SizeToContent = SizeToContent.WidthAndHeight;

        // Uses the fixed automation name "PleaseWaitWindow" when Name is empty.
        AutomationProperties.SetName(this, !string.IsNullOrEmpty(Name) ? Name : "PleaseWaitWindow");
        VisualTreeConfigurator.Walk(this);
        OnClosing_Check_CancelCloseOrReEmitClosingEventWhenDoWPFRedrawEventsActive = false;
        
        // These three handlers are removed again in CleanupEvents.
        Loaded += PleaseWaitWindow_Loaded;
        SizeChanged += PleaseWaitWindow_SizeChanged;
        Closed += this.PleaseWaitWindow_Closed;

        DetachLocationChangedEvent();
    }

    private void PleaseWaitWindow_Closed(object? sender, EventArgs e)
    {
        CleanupEvents();
    }

    private void PleaseWaitWindow_Loaded(object? sender, RoutedEventArgs e)
    {
        SetPositionRelativeToTheLeftOfAnchorElementWithCancelElement();
    }

    private void PleaseWaitWindow_SizeChanged(object? sender, SizeChangedEventArgs e)
    {
        // ActualWidth and ActualHeight feed the positioning formulas, so a size change from
        // SizeToContent moves the window again. For example, a wider window shifts further left
        // when PositionLeftFromAnchorElement is set.
        UpdateAnchorFromWindowPosition(false);
        SetPositionRelativeToTheLeftOfAnchorElementWithCancelElement();
    }

    private void FixScreenPosition()
    {
        // Without an Owner it falls back to the window hosting AnchorElement. With neither, the
        // position is left unchanged.
        Window? owner = this.Owner ?? (AnchorElement is not null ? Window.GetWindow(AnchorElement) : null);
        if (owner == null)
        {
            return;
        }
        WPFScreen currentScreen = WPFScreen.GetScreenFrom(this);
        WPFScreen ownerScreen = WPFScreen.GetScreenFrom(owner); 
        if (currentScreen != ownerScreen)
        {
            WPFScreen.SetToScreenPosition(this, ownerScreen, Left, Top);
        }
    }

    /// <summary>
    /// First puts the window at the external button's top-left in scaled units. The general
    /// positioning then overrides this when an anchor or Owner is set, and otherwise only the
    /// left-anchor event can adjust it.
    /// </summary>
    private void SetPositionRelativeToTheLeftOfAnchorElementWithCancelElement()
    {
        if (externalCancelButton != null)
        {
            var p = externalCancelButton.PointToScreen(new Point(0, 0));
            WPFScreen screen = WPFScreen.GetScreenFrom(Application.Current?.MainWindow);

            Left = p.X / screen.DpiScaleFactor.DpiScaleX;
            Top = p.Y / screen.DpiScaleFactor.DpiScaleY;
        }

        SetPositionRelativeToTheLeftOfAnchorElement();
    }

    /// <summary>
    /// The flag is set before the callback runs. The cancel delegate takes precedence, and the
    /// external button is clicked only when there is no delegate.
    /// </summary>
    private void cancelButton_Click(object sender, RoutedEventArgs e)
    {
        _cancelPressed = true;

        if (_cancelDelegate != null)
            _cancelDelegate();
        else if (externalCancelButton != null)
            externalCancelButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
    }

    /// <summary>
    /// Once set to true it is never reset.
    /// </summary>
    public bool CancelPressed
    {
        get => _cancelPressed;
    }

    #endregion
}
