/*
 * Backs a notification bubble control that takes its Notification either from the property setter
 * or from a DataContext that is a Notification. When read-more is enabled, it limits the message
 * text block to a fixed number of lines, and it adds a read-more action once the text is found to
 * be trimmed. Size-change, load, mouse and window-state handlers drive the fade storyboard, which
 * starts once and only while the main window isn't minimized. This happens on a size change or on
 * a later StateChanged from that window. Hovering pauses the fade, a click collapses the bubble
 * and marks it seen, and a copy handler builds a formatted text for the clipboard. A value
 * converter picks major or normal theme brushes from the notification's flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DentalGUIHelper;
using EnumerableExtensions;

namespace DentalConfig
{
    /// <summary>
    /// UserControl that displays a <see cref="Notification"/> as a speech-bubble with a fade-out animation.
    /// Supports optional action buttons (e.g. "Read more"), mouse-hover-pause, click-to-dismiss, and copying to the clipboard.
    /// The <see cref="Notification"/> can be set directly or wired automatically via the parent <c>DataContext</c>.
    /// </summary>
    public partial class SolverenNotificationBubble
    {
        /// <summary>
        /// Backing field for Notification; it stays null until it is set directly or taken from the
        /// DataContext by CheckForDataContext.
        /// </summary>
        private Notification _notification;

        /// <summary>
        /// The bubble tail visibility
        /// </summary>
        [Description("Visibility of the bubble tail")]
        public Visibility BubbleTailVisibility
        {
            // Passes straight through to the BubbleTail element, so nothing is stored here; as a
            // plain CLR property it can't be the target of a binding.
            get { return this.BubbleTail.Visibility; }
            set { this.BubbleTail.Visibility = value; }
        }

        /// <summary>
        /// Corner radius of <see cref="BubbleBorder" />. This is a dependency property.
        /// </summary>
        public static readonly DependencyProperty BubbleBorderCornerRadiusProperty =
            DependencyProperty.Register("BubbleBorderCornerRadius", typeof(CornerRadius), typeof(SolverenNotificationBubble),
                new PropertyMetadata(new CornerRadius(0), OnBubbleBorderCornerRadiusPropertyChanged));

        /// <summary>
        /// Corner radius of <see cref="BubbleBorder" />. This is a dependency property.
        /// </summary>
        [Description("Corner radius of the bubble border")]
        public CornerRadius BubbleBorderCornerRadius
        {
            get { return (CornerRadius)GetValue(BubbleBorderCornerRadiusProperty); }
            set { SetValue(BubbleBorderCornerRadiusProperty, value); }
        }

        /// <summary>
        /// Setting true detaches the handlers; setting false later only changes this flag and
        /// attaches nothing again.
        /// </summary>
        private bool _disableAllMouseAndLoadedEvents;

        /// <summary>
        /// Disable mouse over, mouse leave, mouse enter and loaded event which consists if the fade in/out and hide
        /// effect
        /// </summary>
        [Description(
            "Disable mouse over, mouse leave, mouse enter and loaded event which consists if the fade in/out and hide effect")]
        public bool DisableAllMouseAndLoadedEvents
        {
            get => _disableAllMouseAndLoadedEvents;

            set
            {
                _disableAllMouseAndLoadedEvents = value;
                // The window StateChanged handler is detached too, so the main window no longer
                // holds a reference to this bubble through its event.
                if (_disableAllMouseAndLoadedEvents)
                {
                    SizeChanged -= this.NotificationGrid_OnSizeChanged;
                    Loaded -= this.NotificationGrid_OnLoaded;
                    MouseEnter -= this.NotificationGrid_OnMouseEnter;
                    MouseLeave -= this.NotificationGrid_OnMouseLeave;
                    MouseDown -= this.NotificationGrid_OnMouseDown;
                    Unloaded -= this.NotificationGrid_OnUnloaded;
                    this.DetachParentWindowStateChanged();
                }
            }
        }

        /// <summary>Determines if the read more button visible or not</summary>
        public static readonly DependencyProperty EnableReadMoreButtonProperty =
            DependencyProperty.RegisterAttached("EnableReadMoreButton", typeof(bool), typeof(SolverenNotificationBubble),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender)
                {
                    DefaultValue = false,
                    PropertyChangedCallback = EnableReadMoreButton_PropertyChanged
                });

        /// <summary>
        /// CLR wrapper; changes go through EnableReadMoreButton_PropertyChanged, which recalculates
        /// the message's MaxHeight.
        /// </summary>
        public bool EnableReadMoreButton
        {
            get { return (bool)GetValue(EnableReadMoreButtonProperty); }
            set { SetValue(EnableReadMoreButtonProperty, value); }
        }

        /// <summary>
        /// Set when the fade storyboard is started, by either the size-changed or the window-state
        /// handler, so the storyboard is started at most once.
        /// </summary>
        private bool _initStoryBoardCalled;

        /// <summary>The notification rendered by this bubble. Setting this property triggers a max-line recalculation and refreshes command/read-more button state.</summary>
        public Notification Notification
        {
            get { return _notification; }
            set
            {
                // Assigning the same value again returns early, without a MaxHeight recalculation
                // or a command refresh.
                if (_notification == value)
                    { return; }

                _notification = value;
                // A null notification counts as not ignoring the read-more line limit.
                this.CalculateMaxLine(this.EnableReadMoreButton, _notification?.IgnoreReadMoreMaxLineCount ?? false);
                this.UpdateNotificationCommandsAndShowReadMoreButton();
            }
        }

        /// <summary>
        /// <see cref="DependencyProperty.PropertyChangedCallback" /> for
        /// <see cref="EnableReadMoreButtonProperty " />.
        /// </summary>
        private static void EnableReadMoreButton_PropertyChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Recalculates only on a real change of the value on a bubble; setting the same value
            // does nothing.
            var isEnabled = (bool)e.NewValue;
            if (d is SolverenNotificationBubble bubble && isEnabled != (bool)e.OldValue)
            {
                // The ignore flag is read from the DataContext, not from the Notification
                // property; if the DataContext isn't a Notification, the line limit is applied.
                var ignoreReadMoreMaxLineCount = false;
                if (bubble.DataContext is Notification notification)
                {
                    ignoreReadMoreMaxLineCount = notification.IgnoreReadMoreMaxLineCount;
                }

                bubble.CalculateMaxLine(isEnabled, ignoreReadMoreMaxLineCount);
            }
        }

        /// <summary>
        /// Limits the height only when read-more is enabled and not ignored; otherwise MaxHeight
        /// becomes PositiveInfinity with the MaxHeight stacking strategy, which removes the limit.
        /// </summary>
        private void CalculateMaxLine(bool enabledReadMoreButton, bool ignoreReadMoreMaxLineCount = false)
        {
            if (enabledReadMoreButton && !ignoreReadMoreMaxLineCount)
            {
                // BlockLineHeight makes line height follow the LineHeight value, so the MaxHeight
                // derived from one line height matches a count of lines.
                this.NotificationMessageTextBlock.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
                var lineHeight = this.NotificationMessageTextBlock.LineHeight;
                // LineHeight is NaN when it is unset, so one line is estimated as FontSize times
                // the family's LineSpacing, e.g. 12 × 1.33 = 15.96.
                if (double.IsNaN(lineHeight))
                {
                    lineHeight = this.NotificationMessageTextBlock.FontSize *
                                 this.NotificationMessageTextBlock.FontFamily.LineSpacing;
                }

                if (this.Notification == null)
                {
                    // Allows one line more than SolverenNotificationMaxDisplayLineCount, rounded to 2
                    // decimals, plus 0.5. Example: line height 15.96 and a count of 3 give 15.96 *
                    // 4 = 63.84, so MaxHeight is 64.34.
                    this.NotificationMessageTextBlock.MaxHeight =
                        Math.Round((lineHeight * (ConfigBase.ApplicationSettings.SolverenNotificationMaxDisplayLineCount + 1)), 2) + 0.5;
                }
                else
                {
                    // With a QR code image, the text may be as tall as the image; without one, the
                    // same line-count formula as above applies.
                    this.NotificationMessageTextBlock.MaxHeight = this.Notification.HasQRCodeImage ? this.Notification.QRCodeImage.Height : (Math.Round(
                        (lineHeight * (ConfigBase.ApplicationSettings.SolverenNotificationMaxDisplayLineCount + 1)), 2) + 0.5);
                }
            }
            else
            {
                this.NotificationMessageTextBlock.LineStackingStrategy = LineStackingStrategy.MaxHeight;
                this.NotificationMessageTextBlock.MaxHeight = double.PositiveInfinity;
            }
        }

        /// <summary>Initializes a new instance of the <see cref="SolverenNotificationBubble" /> class.</summary>
        public SolverenNotificationBubble()
        {
            // InitializeComponent has to run first, because CheckForDataContext may set
            // Notification, whose setter uses NotificationMessageTextBlock.
            this.InitializeComponent();
            // Later handlers call CheckForDataContext again, so a DataContext that arrives after
            // construction is still picked up.
            this.CheckForDataContext();
        }

        /// <summary>
        /// Check for data context as a <see cref="Notification" /> and if that is true and <see cref="Notification" />
        /// is null, it sets current DataContext to <see cref="Notification" />
        /// </summary>
        private bool CheckForDataContext()
        {
            // Returns true when Notification is already set or can be taken from a Notification
            // DataContext. Once set, it wins over any later DataContext.
            if (this.Notification != null) { return true; }
            if (this.Notification == null)
            {
                if (this.DataContext is Notification notification)
                {
                    this.Notification = notification;
                    return true;
                }
            }

            return false;
        }

        private void NotificationGrid_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Does nothing without a notification or a running Application.
            if (!this.CheckForDataContext() || this.Notification == null || Application.Current == null) { return; }
            var notificationsWindow = SolverenNotification.Default;
            // Continues only while a notification with this Id is still in the
            // SolverenNotification.Default list.
            var notification = notificationsWindow?.Notifications().FirstOrDefault(n => n.Id == this.Notification.Id);
            if (notification == null)
            {
                return;
            }

            var mainWindow = Application.Current.MainWindow;

            // A zero height means the bubble has collapsed. It is hidden, and only this
            // notification is removed, without deferring the hide.
            if (e != null && e.NewSize.Height == 0)
            {
                this.Visibility = Visibility.Hidden;
                var solverenWindow = SolverenNotification.Default;
                solverenWindow?.RemoveNotification(notification, alsoRemoveAllNotificationsWithSameTitleAndMessage: false, deferHide: false);
            }
            else if (sender is FrameworkElement  fe)
            {
                // Starts the storyboard on the sender element only once and never while the main
                // window is minimized; the StateChanged subscription below handles a later
                // restore.
                if (!this._initStoryBoardCalled && mainWindow != null && mainWindow.WindowState != WindowState.Minimized)
                {
                    this._initStoryBoardCalled = true;
                    this.Notification.InitFadeStoryboard(fe);
                }
            }

            // Runs after either branch, so the subscription follows the current main window even
            // after a removal.
            this.AttachParentWindowStateChanged(mainWindow);
        }

        private Window _stateChangedWindow;

        /// <summary>
        /// Keeps at most one StateChanged subscription. The same window returns early, a new window
        /// first detaches the old one, and null leaves none attached.
        /// </summary>
        private void AttachParentWindowStateChanged(Window parentWindow)
        {
            if (_stateChangedWindow == parentWindow) { return; }
            this.DetachParentWindowStateChanged();
            if (parentWindow == null) { return; }

            parentWindow.StateChanged += this.ParentWindow_OnStateChanged;
            _stateChangedWindow = parentWindow;
        }

        private void DetachParentWindowStateChanged()
        {
            // The field is cleared before unsubscribing, so a repeated call finds nothing to
            // detach.
            var previousWindow = _stateChangedWindow;
            _stateChangedWindow = null;
            if (previousWindow != null)
            {
                previousWindow.StateChanged -= this.ParentWindow_OnStateChanged;
            }
        }

        /// <summary>
        /// Drops the window subscription; a later SizeChanged calls AttachParentWindowStateChanged
        /// again.
        /// </summary>
        private void NotificationGrid_OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.DetachParentWindowStateChanged();
        }

        private void ParentWindow_OnStateChanged(object sender, EventArgs e)
        {
            // Falls back to the stored window when the sender isn't a Window.
            var mainWindow = sender as Window ?? _stateChangedWindow;
            if (mainWindow is null) { return; }
            // Same start-once rule as the size-changed handler, but here the storyboard is started
            // on the whole bubble instead of the sender element.
            if (!this._initStoryBoardCalled && mainWindow.WindowState != WindowState.Minimized)
            {
                this._initStoryBoardCalled = true;
                this.Notification.InitFadeStoryboard(this);
            }
        }

        private void NotificationGrid_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Rounds only the action bar's bottom corners, copying BubbleBorder's bottom-right and
            // bottom-left radii so the bar fits the bubble's lower edge.
            this.ActionBarItemsControlBackgroundBorder.CornerRadius = new CornerRadius(0, 0
                , this.BubbleBorder.CornerRadius.BottomRight, this.BubbleBorder.CornerRadius.BottomLeft);
            // The corner radius is set even when events are disabled; only the command refresh is
            // skipped.
            if (this._disableAllMouseAndLoadedEvents)
                { return; }

            if (this.CheckForDataContext())
            {
                this.UpdateNotificationCommandsAndShowReadMoreButton();
            }
        }

        /// <summary>
        /// Set when the read-more action is added; it is never cleared, so the add branch runs at
        /// most once per bubble.
        /// </summary>
        private bool _isReadMoreButtonVisible;
        /// <summary>
        /// Prevents the LayoutUpdated handler from being attached more than once.
        /// </summary>
        private bool _isLayoutUpdatedEventAttached;

        /// <summary>Re-evaluates whether the message text is trimmed and adds or removes the <c>SolverenNotificationAction</c> "Read more" button accordingly.</summary>
        public void UpdateNotificationCommandsAndShowReadMoreButton()
        {
            if (!this.CheckForDataContext()) { return; }
            // Runs later on the dispatcher at Normal priority, so the data context is checked
            // again inside the callback.
            this.Dispatcher.BeginInvoke(() =>
            {
                if (!this.CheckForDataContext()) { return; }
                // Drops any clip from an earlier run; only the trimmed-with-button branch sets it
                // again.
                this.NotificationMessageTextBlock.Clip = null;
                // If the text isn't arranged yet, the trimming result may be stale. The
                // LayoutUpdated handler recomputes it and calls this method again, while this run
                // goes on with the current value.
                if (!this.NotificationMessageTextBlock.IsArrangeValid && !this._isLayoutUpdatedEventAttached)
                {
                    this.NotificationMessageTextBlock.LayoutUpdated += this.NotificationMessageTextBlock_LayoutUpdated;
                    this._isLayoutUpdatedEventAttached = true;
                }

                var isTextTrimmed = TextBlockService.GetIsTextTrimmed(this.NotificationMessageTextBlock);

                // Four cases follow: trimmed with no button adds read-more; trimmed with the
                // button clips the text; not trimmed and no commands hides the bar; not trimmed
                // with commands removes read-more.
                if (isTextTrimmed && !this._isReadMoreButtonVisible)
                {
                    // Read more opens the bell's history box, passing ShowImportStatus when a bell
                    // instance exists and false otherwise.
                    var command = new RelayCommand(param =>
                    {
                        var bell = NotificationBell.InstanceBell;
                        NotificationBell.ShowHistoryBox(bell, bell?.ShowImportStatus ?? false);
                    });
                    var readMoreAction = new SolverenNotificationAction(ConfigBase.Translation["SolverenNotification.ReadMore.Text"], command, true);
                    // Read-more goes first, followed by any existing commands, and the result is
                    // assigned as a new list.
                    var actions = new List<SolverenNotificationAction>()
                    {
                        readMoreAction
                    };
                    if (!this.Notification.NotificationCommands.IsNullOrEmpty())
                    {
                        actions.AddRange(this.Notification.NotificationCommands);
                    }

                    this.Notification.NotificationCommands = actions;
                    this.ActionBarItemsControlBackgroundBorder.Visibility = Visibility.Visible;
                    this._isReadMoreButtonVisible = true;
                }
                // Update the Clip Geometry in the collapsed view if isTextTrimmed is still true and read more button
                // is visible to make sure the message textBlock won't overlap it
                else if (isTextTrimmed && this._isReadMoreButtonVisible)
                {
                    this.ActionBarItemsControlBackgroundBorder.Visibility = Visibility.Visible;
                    // Ensure the geometry's width - gets updated properly
                    var clipWidth = this.NotificationMessageTextBlock.ActualWidth;

                    // The clip ends 8 units above MaxHeight; e.g. a MaxHeight of 64.34 gives a
                    // clip height of 56.34.
                    var clipHeight = this.NotificationMessageTextBlock.MaxHeight - 8;
                    var clipGeometry = new RectangleGeometry();
                    clipGeometry.Rect = new Rect(0, 0, clipWidth, clipHeight);
                    this.NotificationMessageTextBlock.Clip = clipGeometry;

                    // Negative margins extend the bar background 12 units left and right, 8 up and
                    // 10 down past its layout slot.
                    this.ActionBarItemsControlBackgroundBorder.Margin = new Thickness(-(12), -(8), -(12), -(10));
                }
                else if (!isTextTrimmed && this.Notification.NotificationCommands.IsNullOrEmpty())
                {
                    this.ActionBarItemsControlBackgroundBorder.Visibility = Visibility.Collapsed;
                }
                else if (!isTextTrimmed && !this.Notification.NotificationCommands.IsNullOrEmpty())
                {
                    // The read-more action is found by its translated text, and only the first
                    // match is removed.
                    var readMoreCommand = this.Notification.NotificationCommands.Where(item =>
                            item.Text == ConfigBase.Translation["SolverenNotification.ReadMore.Text"])
                        .FirstOrDefault();
                    if (readMoreCommand != null)
                    {
                        this.Notification.NotificationCommands.Remove(readMoreCommand);
                    }

                    // The bar stays visible for the remaining commands.
                    this.ActionBarItemsControlBackgroundBorder.Visibility = Visibility.Visible;
                }
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Waits until the text block is arranged, then detaches itself, recomputes the trimmed
        /// state and runs the update again.
        /// </summary>
        private void NotificationMessageTextBlock_LayoutUpdated(object sender, EventArgs e)
        {
            if (!this.NotificationMessageTextBlock.IsArrangeValid)
            { return; }
            this.NotificationMessageTextBlock.LayoutUpdated -= this.NotificationMessageTextBlock_LayoutUpdated;
            TextBlockService.DoCalculateIsTextTrimmed(this.NotificationMessageTextBlock);
            // Cleared before the update call, so that call can attach the handler again if the
            // layout is still invalid.
            this._isLayoutUpdatedEventAttached = false;
            this.UpdateNotificationCommandsAndShowReadMoreButton();
        }

        private void NotificationGrid_OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.CheckForDataContext())
            {
                // Pausing on enter and resuming on leave keeps the bubble from fading while the
                // pointer is over it.
                this.Notification.PauseFade();
            }
        }

        private void NotificationGrid_OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.CheckForDataContext())
            {
                this.Notification.ResumeFade();
            }
        }

        private void NotificationGrid_OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.CheckForDataContext() && this.Notification != null)
            {
                // A click collapses the bubble, marks it seen and refreshes the bell badges so
                // they reflect the change.
                this.Notification.StartCollapseAnimation();
                this.Notification.NotificationSeen = true;
                NotificationBell.UpdateAllBadges();
            }
        }

        private void CopyToClipboard(object sender, RoutedEventArgs e)
        {
            if (this.CheckForDataContext())
            {
                var notification = this.Notification;
                // The text is built from a start line, the title (prefixed Error or Warning unless
                // the type is Other), a divider, and the message. After that come the optional
                // local and UTC time, the application start time with StartGuid, the optional QR
                // content, and an end line.
                var border = Environment.NewLine +
                             "----------------------------------------------------------------------" +
                             Environment.NewLine;
                var message = "========================= Notification-Start ====================" +
                              Environment.NewLine;


                if (notification.MessageType == Notification.NotificationType.Other)
                {
                    message += notification.Title + border + notification.Message;
                }
                else
                {
                    // Every type other than Error and Other gets the Warning prefix.
                    var messageTypeTitle = notification.MessageType == Notification.NotificationType.Error ?
                                                                        ConfigBase.Translation["Error"] + " | " + notification.Title :
                                                                        ConfigBase.Translation["Warning"] + " | " + notification.Title;
                    message += messageTypeTitle + border + notification.Message;
                }

                // A timestamp of DateTime.MinValue counts as unset, so the time line is left out.
                if (notification.Timestamp > DateTime.MinValue)
                {
                    message +=
                        $"{Environment.NewLine}{ConfigBase.Translation["Time"]}: {notification.Timestamp.ToLocalTime()} (Time-Utc: {notification.Timestamp.ToUniversalTime().ToString(ErrorReporting.DateTimeStampStringFormat, System.Globalization.CultureInfo.InvariantCulture)} ){Environment.NewLine}";
                }
                message +=
                    $"{ConfigBase.Translation["StartTime"]}: {ErrorReporting.StartTime.ToLocalTime()} (StartTime-Utc: {ErrorReporting.StartTime.ToString(ErrorReporting.DateTimeStampStringFormat, System.Globalization.CultureInfo.InvariantCulture)}, StartGuid={ErrorReporting.StartGuid}){Environment.NewLine}";

                if (!string.IsNullOrWhiteSpace(notification.QRCodeContent))
                {
                    message += Environment.NewLine + "QR-Code: " + notification.QRCodeContent + Environment.NewLine;
                }
                message += Environment.NewLine + "========================= Notification-End =========================" +
                           Environment.NewLine;

                ClipboardHelper.SetClipboardText(message, true);
            }
        }

        /// <summary>
        /// <see cref="DependencyProperty.PropertyChangedCallback" /> for
        /// <see cref="BubbleBorderCornerRadiusProperty " />.
        /// </summary>
        private static void OnBubbleBorderCornerRadiusPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            // Copies the value to BubbleBorder; the loaded handler later reads the bottom radii
            // from there for the action bar.
            if (source is SolverenNotificationBubble bubble)
            {
                if (e.NewValue is CornerRadius cornerRadius)
                {
                    bubble.BubbleBorder.CornerRadius = cornerRadius;
                }
            }
        }
    }

    /// <summary>
    /// Value converter that returns the border or background brush for a notification bubble, based on
    /// <c>Notification.AdditionalFlag</c> and <see cref="IsBorder"/>.
    /// </summary>
    public class NotificationBorderBackgroundBrushConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// True returns a border brush; false returns a background brush.
        /// </summary>
        public bool IsBorder { get; set; }

        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The four theme brushes are looked up on each call; a missing resource or one that
            // isn't a SolidColorBrush gives null.
            var mjBackgroundThemeColor = Application.Current.TryFindResource(
                "SolverenNotificationMajorBackgroundBrush") as SolidColorBrush;
            var mjBorderThemeColor =
                Application.Current.TryFindResource("SolverenNotificationMajorBorderBrush") as SolidColorBrush;

            var backgroundThemeColor =
                Application.Current.TryFindResource("SolverenNotificationBackgroundBrush") as SolidColorBrush;
            var borderThemeColor =
                Application.Current.TryFindResource("SolverenNotificationBorderBrush") as SolidColorBrush;
            // When a normal brush is missing, the matching major brush becomes gray. When only the
            // major brush is missing, it falls back to the normal brush.
            if (backgroundThemeColor == null)
            {
                mjBackgroundThemeColor = new SolidColorBrush(Colors.Gray);
            }

            if (borderThemeColor == null)
            {
                mjBorderThemeColor = new SolidColorBrush(Colors.Gray);
            }

            if (mjBackgroundThemeColor == null)
            {
                mjBackgroundThemeColor = backgroundThemeColor;
            }

            if (mjBorderThemeColor == null)
            {
                mjBorderThemeColor = borderThemeColor;
            }

            // Only a Notification with the MajorNotification flag gets the major brushes; null or
            // any other value gets the normal ones.
            if (value != null)
            {
                if (value is Notification notification)
                {
                    if (notification.AdditionalFlag.HasFlag(Notification.NotificationFlag.MajorNotification))
                    {
                        if (this.IsBorder)
                        {
                            return mjBorderThemeColor;
                        }
                        else
                        {
                            return mjBackgroundThemeColor;
                        }
                    }
                }
            }

            if (this.IsBorder)
            {
                return borderThemeColor;
            }
            else
            {
                return backgroundThemeColor;
            }
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Conversion is one-way; the binding source is never updated.
            return System.Windows.Data.Binding.DoNothing;
        }
    }
}
