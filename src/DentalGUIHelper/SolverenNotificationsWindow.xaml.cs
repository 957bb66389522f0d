/*
 * Shows transient notification bubbles in a single borderless window that stays attached to the
 * application's main window, or to a notification bell element if one is set. The constructor
 * stores the new window in a static field, so the static members (bell handling, positioning, the
 * environment property) act on that last-created window. Notifications come in through
 * AddNotificationOrConsolidate and each is either dropped as a duplicate, merged into an existing
 * bubble by keyword, shown, or queued. When bubbles are removed, queued ones are promoted, and the
 * window hides once none are left. The main window's load, size, location, state, visibility and
 * close events move, show, hide or close this window.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Markup;
using DentalConfig;
using DentalConfig.Utils;
using ExtensionMethods;
using Application = System.Windows.Application;
using Cursors = System.Windows.Input.Cursors;
using Trace = System.Diagnostics.Trace;
using Window = System.Windows.Window;


namespace DentalGUIHelper
{
    /// <summary>
    /// This notification class is kind of a singleton: It can have only one instance per application (but can open more than one without allowing them to cross the screen border).
    /// </summary>
    public partial class SolverenNotificationsWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The most recently constructed window; all static methods read and change this one, and
        /// it stays set after that window closes, which is why most paths also check
        /// IsClosingOrWasClosed.
        /// </summary>
        private static SolverenNotificationsWindow _instance = null;
        private static HistoryWindow _historyWindow = null;
        /// <summary>
        /// At most this many bubbles are visible at once; any further notifications wait in _buffer
        /// in arrival order.
        /// </summary>
        private const byte MAX_NOTIFICATIONS = 4;
        /// <summary>
        /// Source of Notification.Id, incremented once for every notification that gets past the
        /// duplicate and consolidation checks.
        /// </summary>
        private int count;

        /// <summary>
        /// Upper bound for a synchronous hide on the dispatcher; after it runs out, HideWhen queues
        /// the hide instead.
        /// </summary>
        private const int HIDE_INVOKE_TIMEOUT_MILLISECONDS = 250;

        /// <summary>
        /// Registered as an attached property but used here as a plain flag that follows IsVisible,
        /// so XAML bindings can watch the window's visibility.
        /// </summary>
        public static readonly DependencyProperty IsSolverenNotificationsWindowVisibleProperty = 
              DependencyProperty.RegisterAttached("IsSolverenNotificationsWindowVisible", typeof(bool), typeof(SolverenNotificationsWindow), new PropertyMetadata(false));
        public bool IsSolverenNotificationsWindowVisible
        {
            get => (bool)GetValue(IsSolverenNotificationsWindowVisibleProperty);
            set => SetValue(IsSolverenNotificationsWindowVisibleProperty, value);
        }

        /// <summary>
        /// Extra distance kept from the main window's right edge when no bell position is in use;
        /// it is subtracted along with the window width and _xOff.
        /// </summary>
        public static double AdditionalRightBorderOffset = 0;
        public static double AdditionalTopBorderOffset = 0;
        /// <summary>
        /// Set when a notification arrives while the main window is minimized or hidden;
        /// ShowNotificationFromInactiveWindowState checks it to show the window later and then
        /// clears it.
        /// </summary>
        private bool _anyNotificationWhileMainWindowIsInactive;
        private FrameworkElement _notificationBell;
        /// <summary>
        /// Offsets used while the main window is not maximized: _xOff is the gap to its right edge
        /// and _yOff the distance below its top. With a bell, UpdateXYOffset replaces both with
        /// screen coordinates.
        /// </summary>
        private double _xOff = 20;
        private double _yOff = 40;
        private double _xOffMaximized = 20;
        private double _yOffMaximized = 40;
        /// <summary>
        /// Makes the first-render positioning run once; RemoveNotification clears it when the
        /// window hides, so the next render positions it again.
        /// </summary>
        private bool SolverenNotificationsWindow_ContentRendered_DoneOnce;
        /// <summary>
        /// Counts calls only so that trace lines can be matched to each other.
        /// </summary>
        private int _SolverenNotificationAddNotificationOrConsolidateCallCount;
        /// <summary>
        /// _notificationWindowClosing is set in OnClosing and _notificationWindowWasClosed once
        /// closing goes ahead; together they keep late events and queued hides away from a closing
        /// window.
        /// </summary>
        private bool _notificationWindowWasClosed;
        private bool _notificationWindowClosing;

        public SolverenNotificationsWindow() : base()
        {
            InitializeComponent();

            // Binds the item control to the live list of visible bubbles, so adding to or removing
            // from _notifications changes the display directly.
            NotificationsControl.DataContext = _notifications;

            // Must be set before AssignEventsToMainWindow and Configure, because both work through
            // _instance.
            _instance = this;
            ContentRendered += SolverenNotificationsWindow_ContentRendered;
            AssignEventsToMainWindow();
            // Keeps the dependency property in step with real visibility, whether the window is
            // shown or hidden by Show, Hide or HideWhen.
            IsVisibleChanged += (sender, args) => IsSolverenNotificationsWindowVisible = IsVisible;
            System.Windows.Automation.AutomationProperties.SetName(this, "SolverenNotificationsWindow");
            // Applies the default setup: bubbles without a tail and offsets 20/40 for both normal
            // and maximized states.
            Configure();
        }

        /// <summary>
        /// Raises PropertyChanged using the name of the calling member when no name is given.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private ObservableCollection<Notification> _notifications =
            new ObservableCollection<Notification>();
        /// <summary>
        /// Notifications that arrived while MAX_NOTIFICATIONS were already visible;
        /// RemoveNotification moves them one at a time from index 0 into _notifications.
        /// </summary>
        private readonly ObservableCollection<Notification> _buffer =
            new ObservableCollection<Notification>();

        /// <summary>
        /// Chooses the bubble template and how the window is positioned: with fixed offsets when
        /// notificationBell is null, or relative to the bell element otherwise. It can be called
        /// again later to switch between the two.
        /// </summary>
        public void Configure(bool useNotificationBubbleWithTailTemplate = false,
            FrameworkElement notificationBell = null,
            int xOffset = 20,
            int yOffset = 40,
            int xOffsetMaximized = 20,
            int yOffsetMaximized = 40)
        {
            // When no live window exists, the caller must be on the UI thread of a running
            // Application; later calls from other threads rely on Application.Current.Dispatcher
            // to move work onto that thread.
            if (_instance == null || _instance.IsClosingOrWasClosed)
            {
                if (Application.Current == null || !Application.Current.Dispatcher.CheckAccess())
                {
                    throw new Exception("Dear developer, please make sure Application.Current is not null and " +
                        " to initialize the SolverenNotificationsWindow Instance from Main Thread once at the beginning of the application, " +
                        "if you plan to use multithreaded notifications");
                }
            }
            // TryFindResource returns null when the key is missing, and the as-cast also gives
            // null for a resource that is not a DataTemplate; in either case the control has no
            // item template.
            if (useNotificationBubbleWithTailTemplate)
                NotificationsControl.ItemTemplate = TryFindResource("BubbleWithTail") as DataTemplate;
            else
                NotificationsControl.ItemTemplate = TryFindResource("BubbleWithoutTail") as DataTemplate;

            // Fixed offsets are only stored when there is no bell; with a bell they are computed
            // from its position, so any offset arguments passed with a bell are ignored.
            if (notificationBell == null)
            {
                _xOff = xOffset;
                _yOff = yOffset;
                _xOffMaximized = xOffsetMaximized;
                _yOffMaximized = yOffsetMaximized;
            }
            else
            {
                _notificationBell = notificationBell;
                // A bell that is a whole Window can move on its own, so its LocationChanged is
                // followed. The handler is removed before it is added, so calling Configure again
                // does not attach it twice.
                if (_notificationBell is Window bellWindow)
                {
                    bellWindow.LocationChanged -= _notificationBell_LocationChanged;
                    bellWindow.LocationChanged += _notificationBell_LocationChanged;
                }
                UpdateXYOffset();
            }

            // When the current window already has a bell and none is passed, the existing bell is
            // kept.
            if (_instance?._notificationBell != null && notificationBell == null)
            {
                _notificationBell = _instance._notificationBell;
            }
        }

        /// <summary>
        /// Moves the notification window with a bell window as that window is dragged.
        /// </summary>
        private void _notificationBell_LocationChanged(object sender, EventArgs e)
        {
            UpdateXYOffsetSetLeftTop();
        }

        /// <summary>
        /// Moves to replacement only when leaving is the bell currently in use and replacement is a
        /// different, non-null element; every other case leaves the current bell unchanged.
        /// </summary>
        public static void ReleaseNotificationBellIfCurrent(FrameworkElement leaving, FrameworkElement replacement)
        {
            if (_instance == null || leaving == null)
                return;
            if (!ReferenceEquals(_instance._notificationBell, leaving))
                return;
            if (replacement == null || ReferenceEquals(replacement, leaving))
                return;
            UpdateNotificationBell(replacement);
        }

        /// <summary>
        /// Switches the bell of the current window and positions it right away against the main
        /// window. Passing null clears the bell, which sends positioning back to the main-window
        /// offsets.
        /// </summary>
        public static void UpdateNotificationBell(FrameworkElement notificationBell)
        {
            if (_instance != null)
            {
                _instance._notificationBell = notificationBell;
                if (_instance._notificationBell is Window bellWindow)
                {
                    bellWindow.LocationChanged -= _instance._notificationBell_LocationChanged;
                    bellWindow.LocationChanged += _instance._notificationBell_LocationChanged;
                }
                // Called with the main window as sender; with the new bell set,
                // UpdateXYOffsetSetLeftTop places the window by the bell.
                parentWindow_SizeOrLocationChanged(Application.Current.MainWindow, null);
            }
        }


        /// <summary>
        /// Converts the bell's on-screen position into _xOff/_yOff as absolute screen coordinates,
        /// then moves the notification window onto the bell's monitor if it is on another one.
        /// </summary>
        private void UpdateXYOffset()
        {
            if (_notificationBell == null)
                return;

            // A bell that is not connected to a presentation source has no screen position yet, so
            // the previous offsets stay in place.
            if (PresentationSource.FromVisual(_notificationBell) == null)
                return;

            var bellPosition = UIHelper.GetWindowPositionRelativeToFrameworkElement(_notificationBell, AnchorPositon.Bottom, new Point(_instance.Width, _instance.Height));
            // The window sits 8 units left of the computed anchor and 8 below the bell. For
            // example, an anchor at Left 300, Top 10 and a bell 32 high give _xOff 292 and _yOff
            // 10 + 32 + 8 = 50.
            _xOff = bellPosition.Left - 8;
            _yOff = bellPosition.Top + _notificationBell.ActualHeight + 8;

            var firstScreen = WPFScreen.GetScreenFrom(Window.GetWindow(_notificationBell));
            var currentScreen = WPFScreen.GetScreenFrom(Window.GetWindow(_instance));

            if (firstScreen != currentScreen)
            {
                WPFScreen.SetWindowScreen(Window.GetWindow(_instance), firstScreen, true);
            }
        }

        /// <summary>
        /// Uses the offsets directly as screen coordinates, which only holds when they come from
        /// UpdateXYOffset.
        /// </summary>
        private void SetLeftTop()
        {
            _instance.Left = _instance._xOff;
            _instance.Top = _instance._yOff;
        }

        /// <summary>
        /// Returns true when the bell set the position, so callers can skip placing the window
        /// against the main window; returns false when there is no bell or an offset is NaN.
        /// </summary>
        private bool UpdateXYOffsetSetLeftTop()
        {
            if (_instance._notificationBell != null &&
                 !Double.IsNaN(_instance._xOff) && !Double.IsNaN(_instance._yOff))
            {
                _instance.UpdateXYOffset();
                _instance.SetLeftTop();
                return true;
            }
            return false;
        }

        /// <summary>
        /// The first render with an owner and at least one notification positions the window
        /// against its owner; renders before any notification arrives are skipped so that the first
        /// real one is placed.
        /// </summary>
        private void SolverenNotificationsWindow_ContentRendered(object sender, EventArgs e)
        {
            // Execute Only Once
            if (!SolverenNotificationsWindow_ContentRendered_DoneOnce && Owner != null &&    // Do not execute twice
                _notifications != null && _notifications.Count > 0)      // Roll out notification window only if there is a notification               
            {
                SolverenNotificationsWindow_ContentRendered_DoneOnce = true;
                parentWindow_SizeOrLocationChanged(Owner, null);    // Trigger positioning the window
            }
        }

        /// <summary>
        /// With createNew, replaces the shared history window: the old one is disposed only if it
        /// has no owner or no HistoryWindow tool window is found open for that owner, and the new
        /// one gets this window or the main window as its owner. Without createNew, returns the
        /// current one, which may be null.
        /// </summary>
        public HistoryWindow SolverenNotificationsHistoryWindow(bool createNew = false, bool acceptImportStatus = false)
        {
            if (createNew)
            {
                HistoryWindow oldHistoryWindow = _historyWindow;
                if (oldHistoryWindow != null)
                {
                    if (oldHistoryWindow.HistoryWindowOwner is null || DentalToolWindowBase.IsToolWindowOpen(typeof(HistoryWindow), oldHistoryWindow.HistoryWindowOwner) is null)
                    {
                        oldHistoryWindow.Dispose();
                    }
                }
                _historyWindow = new HistoryWindow(acceptImportStatus);
                _historyWindow.HistoryWindowOwner = _instance.SetSolverenNotificationsWindowOrMainWindowAsOwner();
            }
            return _historyWindow;
        }

        private SolverenNotificationEnvironment _solverenNotificationEnvironment = null;
        /// <summary>
        /// Static access to the environment of the current window: it reads null and ignores writes
        /// when no window has been constructed.
        /// </summary>
        public static SolverenNotificationEnvironment SolverenNotificationEnvironment
        {
            get => _instance == null ? null : _instance?._solverenNotificationEnvironment;

            internal set
            {
                if (_instance == null)
                    return;
                _instance._solverenNotificationEnvironment = value;
            }
        }

        /// <summary>
        /// Connects this window to the main window's lifecycle. Each handler is removed before it
        /// is added because this method runs again on every show, and the final call positions the
        /// window at once.
        /// </summary>
        private void AssignEventsToMainWindow()
        {
            Window parentWindow = Application.Current.MainWindow;
            // Loaded has already fired for a loaded main window, so the handler is called directly
            // to set Owner and position.
            if (parentWindow.IsLoaded)
            {
                parentWindow_Loaded(parentWindow, null);
            }
            else
            {
                parentWindow.Loaded -= parentWindow_Loaded;
                parentWindow.Loaded += parentWindow_Loaded;
            }

            parentWindow.SizeChanged -= parentWindow_SizeOrLocationChanged;
            parentWindow.SizeChanged += parentWindow_SizeOrLocationChanged;

            parentWindow.LocationChanged -= parentWindow_SizeOrLocationChanged;
            parentWindow.LocationChanged += parentWindow_SizeOrLocationChanged;

            parentWindow.Closed -= parentWindow_Closed;
            parentWindow.Closed += parentWindow_Closed;

            parentWindow.StateChanged -= parentWindow_StateChanged;
            parentWindow.StateChanged += parentWindow_StateChanged;

            parentWindow.IsVisibleChanged -= parentWindow_IsVisibleChanged;
            parentWindow.IsVisibleChanged += parentWindow_IsVisibleChanged;

            parentWindow_SizeOrLocationChanged(parentWindow, null);
        }

        /// <summary>
        /// Shows notifications that came in while the main window was minimized or hidden, once the
        /// main window is visible and not minimized. The flag is cleared afterwards, so the
        /// deferred show happens once per inactive period.
        /// </summary>
        public void ShowNotificationFromInactiveWindowState()
        {
            if (Application.Current.MainWindow != null && Application.Current.MainWindow.GetType() != typeof(SolverenNotificationsWindow) // if the main window is not the notification window
                && Application.Current.MainWindow.WindowState != WindowState.Minimized
                && _anyNotificationWhileMainWindowIsInactive
                && _notifications.Count > 0
                && Application.Current.MainWindow.IsVisible)
            {
                UpdateXYOffsetSetLeftTop();
                this.AssignEventsToMainWindow();
                this.Opacity = 1;
                this.Show();
                _anyNotificationWhileMainWindowIsInactive = false;
            }
        }

        /// <summary>
        /// On every state change, first tries the deferred show; then, if the main window is
        /// minimized and nothing is showing, fades this window out and hides it.
        /// </summary>
        private void parentWindow_StateChanged(object sender, EventArgs e)
        {
            if (Application.Current.MainWindow == null)
                return;
            ShowNotificationFromInactiveWindowState();
            // Checked again when the queued hide runs, because a notification that arrives before
            // then must keep the window visible.
            Func<bool> shouldHideMinimizedWithoutNotifications = () =>
                Application.Current?.MainWindow?.WindowState == WindowState.Minimized && _notifications.Count == 0;

            if (shouldHideMinimizedWithoutNotifications())
            {
                this.Opacity = 0;
                this.HideWhen(shouldHideMinimizedWithoutNotifications, deferHide: true);
            }
        }
        /// <summary>
        /// Hides the window only when shouldHide still holds when the hide runs and the window is
        /// not closing. With deferHide the hide is queued at Input priority; otherwise it runs
        /// synchronously, with the timeout, and falls back to queueing it.
        /// </summary>
        private void HideWhen(Func<bool> shouldHide, bool deferHide)
        {
            Action hideAction = () =>
            {
                if (!IsClosingOrWasClosed && shouldHide())
                    this.Hide();
            };

            if (deferHide)
            {
                Dispatcher.BeginInvoke(hideAction, System.Windows.Threading.DispatcherPriority.Input);
            }
            else
            {
                try
                {
                    Dispatcher.Invoke(hideAction, System.Windows.Threading.DispatcherPriority.Input, System.Threading.CancellationToken.None,
                        TimeSpan.FromMilliseconds(HIDE_INVOKE_TIMEOUT_MILLISECONDS));
                }
                catch (TimeoutException)
                {
                    Dispatcher.BeginInvoke(hideAction, System.Windows.Threading.DispatcherPriority.Input);
                }
            }
        }
        /// <summary>
        /// Follows the main window's visibility with opacity only, so the window does not need to
        /// be shown again when the main window comes back.
        /// </summary>
        private void parentWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ShowNotificationFromInactiveWindowState();

            if (Application.Current?.MainWindow != null)
                this.Opacity = Application.Current.MainWindow.IsVisible ? 1 : 0;
        }

        /// <summary>
        /// Positions by the bell first if there is one, then makes the loaded window the owner,
        /// skipping this window so that it never owns itself.
        /// </summary>
        private void parentWindow_Loaded(object sender, EventArgs e)
        {
            Window window = sender as Window;

            if (_instance != null && _instance._notificationBell != null)
            {
                parentWindow_SizeOrLocationChanged(_instance._notificationBell, null);
            }

            if (_instance != null && window != null && window != _instance)
            {
                _instance.Owner = window;
                parentWindow_SizeOrLocationChanged(window, null);
            }
        }

        /// <summary>
        /// Closing the main window closes the notification window too, which sets the closing flags
        /// that make later positioning calls return early.
        /// </summary>
        private static void parentWindow_Closed(object sender, EventArgs e)
        {
            if (_instance != null)
                _instance.Close();
        }

        /// <summary>
        /// Public and static so that bell and other owner code can trigger a reposition. A sender
        /// that is not a Window, or a bell of type NotificationBell, uses bell positioning only;
        /// otherwise the bell is tried first and the main-window offsets are used when it returns
        /// false.
        /// </summary>
        public static void parentWindow_SizeOrLocationChanged(object sender, EventArgs e)
        {
            if (_instance == null || _instance.IsClosingOrWasClosed)
                return;

            Window window = sender as Window;
            if (window == null || _instance._notificationBell?.GetType() == typeof(NotificationBell))
            {
                _instance.UpdateXYOffsetSetLeftTop();
                return;
            }

            if (_instance.UpdateXYOffsetSetLeftTop())
                return;

            var winIsMaximized = window.WindowState == WindowState.Maximized;
            // Places the window's right edge _xOff in from the main window's right edge. For
            // example, main Left 100 and Width 1200, this window 300 wide, extra offset 0 and
            // _xOff 20 give Left = 100 + 1200 − 300 − 0 − 20 = 980.
            var location = -_instance.ActualWidth - AdditionalRightBorderOffset - _instance._xOff;
            var top = _instance._yOff;

            var locationMaximized = -_instance.ActualWidth - AdditionalRightBorderOffset - _instance._xOffMaximized;
            var topMaximized = _instance._yOffMaximized;

            if (winIsMaximized)
            {
                // A NaN here, for example from a NaN offset, leaves the window where it is rather
                // than moving it to an undefined position.
                if (double.IsNaN(locationMaximized))
                    return;
                _instance.SetActualLeftTop(window.ActualLeft() + window.ActualWidth + locationMaximized, window.ActualTop() + topMaximized, true, window);
            }
            else
            {
                if (double.IsNaN(location))
                    return;
                _instance.SetActualLeftTop(window.ActualLeft() + window.ActualWidth + location, window.ActualTop() + top, true, window);
            }
        }

        /// <summary>
        /// Adds without keyword consolidation; only exact title and message matches are treated as
        /// duplicates.
        /// </summary>
        public void AddNotification(Notification notification)
        {
            AddNotificationOrConsolidate(notification, false);
        }

        /// <summary>
        /// Routes one notification. Calls from other threads are queued to the UI thread and return
        /// at once. A title and message already shown or buffered restarts that bubble instead of
        /// adding a new one. With a keyword, a matching shown or buffered notification absorbs the
        /// text. Anything else gets an Id, is shown or buffered subject to focus mode, and goes
        /// into the history.
        /// </summary>
        public void AddNotificationOrConsolidate(Notification notification, bool allowConsolidationKeyword, SolverenNotification.ConsolidationMode consolidationMode = SolverenNotification.ConsolidationMode.Default)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => AddNotificationOrConsolidate(notification, allowConsolidationKeyword, consolidationMode)));
                return;
            }

            // The counter is increased before the trace check, so its numbers keep counting even
            // while tracing is off.
            int callCount = _SolverenNotificationAddNotificationOrConsolidateCallCount++;
            string traceStart = null, traceEnd = null;
            // traceStart stays null when tracing is off, and every trace step below is guarded by
            // that null.
            if (ConfigBase.ApplicationSettings.LogMessageBoxesAndNotificationsToTrace)
            {
                traceEnd = "";
                // Line breaks and double quotes are replaced so that the message stays on one
                // trace line inside its quoted field.
                string message = notification.Message?.ReplaceLineEndings("<newline>").Replace("\"", "'") ?? "";
                if (allowConsolidationKeyword && !string.IsNullOrWhiteSpace(notification.ConsolidationKeyword))
                {
                    traceStart = $"SolverenNotification.AddNotificationOrConsolidate(CallCount={callCount}, " +
                        $"ConsolidationKeyword=\"{notification.ConsolidationKeyword}\", ";
                }
                else
                {
                    traceStart = $"SolverenNotification.AddNotification(CallCount={callCount}, ";
                }
                traceStart += $"Title=\"{notification?.Title}\", MessageType={notification.MessageType}, Message=\"{message}\", ";
            }

            // Fixed to true here, so a consolidated notification is added to the history whenever
            // a previous one with the same content exists.
            bool allowDuplicateNotifications = true;
            bool previousNotificationWithSameContentExists =
                SolverenNotification.PreviousNotificationWithSameContentExists(notification, allowDuplicateNotifications);

            bool noneWithSameTitleAndMessage = true;

            // Every matching visible bubble has its animation restarted. The early return applies
            // only when no earlier notification with the same content exists; otherwise execution
            // continues, and noneWithSameTitleAndMessage then stops it from being shown a second
            // time.
            foreach (Notification shownNotification in _notifications)
            {
                if (shownNotification.Title == notification.Title
                    && shownNotification.Message == notification.Message)
                {
                    shownNotification.StopAndRestartAnimation();
                    noneWithSameTitleAndMessage = false;

                    if (traceEnd != null)
                        traceEnd += "FoundWithSameTitleAndMessageSoFadeBackIn";

                    if (!previousNotificationWithSameContentExists)
                    {
                        if (traceStart != null)
                            Trace.WriteLine(traceStart + $"Action=\"{traceEnd}AndReturn\")");

                        return; // do not add the notification twice, but show the animation again
                    }
                }
            }

            // Same check against queued notifications, but without an animation restart, since
            // buffered items have no visible bubble.
            foreach (Notification bufferedNotification in _buffer)
            {
                if (bufferedNotification.Title == notification.Title
                    && bufferedNotification.Message == notification.Message)
                {
                    noneWithSameTitleAndMessage = false;
                    if (traceEnd != null)
                        traceEnd += "FoundInBufferWithSameTitleAndMessage";

                    if (!previousNotificationWithSameContentExists)
                    {
                        if (traceStart != null)
                            Trace.WriteLine(traceStart + $"Action=\"{traceEnd}AndReturn\")");

                        return; // do not add the notification twice, but show the animation again
                    }
                }
            }

            // Consolidation needs the same keyword, the same Image and the same environment; a
            // notification with a blank keyword is never merged.
            if (allowConsolidationKeyword && !string.IsNullOrWhiteSpace(notification.ConsolidationKeyword))
            {
                foreach (Notification notificationToCombine in _notifications)
                {
                    if (notificationToCombine.ConsolidationKeyword == notification.ConsolidationKeyword
                        && notificationToCombine.Image == notification.Image
                        && notificationToCombine.SolverenNotificationEnvironment == notification.SolverenNotificationEnvironment)
                    {
                        notificationToCombine.CombineNotificationTextWith(notification, consolidationMode);
                        int index = _notifications.IndexOf(notificationToCombine);
                        // The merged bubble moves to the top of the visible list and of the
                        // history, so the newest text appears first.
                        if (index > 0)
                        {
                            _notifications.Move(index, 0);
                        }

                        int indexOld = SolverenNotification.HistoryWindowNotificationCollection.IndexOf(notificationToCombine);
                        if (indexOld > 0)
                        {
                            SolverenNotification.HistoryWindowNotificationCollection.Move(indexOld, 0);
                        }

                        notificationToCombine.StopAndRestartAnimation();

                        if (traceEnd != null)
                            traceEnd += "ConsolidatedAndFadeBackIn";

                        if (previousNotificationWithSameContentExists && allowDuplicateNotifications)
                        {
                            if (traceEnd != null)
                                traceEnd += "AddedToOldNotifications";

                            SolverenNotification.HistoryWindowNotificationCollection.Add(notification);
                        }

                        if (traceStart != null)
                            Trace.WriteLine(traceStart + $"Action=\"{traceEnd}AndReturn\")");

                        // update SolverenNotificationBubble to reflect changes in the notification
                        var container = NotificationsControl.ItemContainerGenerator.ContainerFromItem(notificationToCombine);
                        var bubble = container != null ? UIHelper.FindChild<SolverenNotificationBubble>(container) : null;
                        if (bubble != null)
                            bubble.UpdateNotificationCommandsAndShowReadMoreButton();

                        return; // Do not add this notification twice as new notification but combine the notifications since they have the same Consolidation key
                    }
                }

                // A match in the buffer is merged and moved to the front of the queue, which makes
                // it the next one promoted when a visible bubble goes away.
                foreach (Notification notificationToCombine in _buffer)
                {
                    if (notificationToCombine.ConsolidationKeyword == notification.ConsolidationKeyword
                        && notificationToCombine.Image == notification.Image
                        && notificationToCombine.SolverenNotificationEnvironment == notification.SolverenNotificationEnvironment)
                    {
                        notificationToCombine.CombineNotificationTextWith(notification, consolidationMode);
                        _buffer.Move(_buffer.IndexOf(notificationToCombine), 0);
                        if (traceStart != null)
                            Trace.WriteLine(traceStart + $"Action=\"{traceEnd}AndConsolidatedAndReturn\")");

                        return; // Do not add this notification twice as new notification but combine the notifications since they have the same Consolidation key
                    }
                }

                // No existing match was found, so with ReplaceInWholeHistory every history entry
                // with the same keyword, Image and environment is removed before the new one is
                // added below.
                if (consolidationMode == SolverenNotification.ConsolidationMode.ReplaceInWholeHistory)
                {
                    if (SolverenNotification.HistoryWindowNotificationCollection?.Count > 0)
                    {
                        // Iterates over a copy, because entries are removed from the history
                        // collection during the loop.
                        var oldNotificationsToRemove = SolverenNotification.HistoryWindowNotificationCollection.ToList();
                        foreach (Notification oldNotification in oldNotificationsToRemove)
                        {
                            if (oldNotification.ConsolidationKeyword == notification.ConsolidationKeyword
                                    && oldNotification.Image == notification.Image
                                    && oldNotification.SolverenNotificationEnvironment == notification.SolverenNotificationEnvironment)
                            {
                                SolverenNotification.HistoryWindowNotificationCollection.Remove(oldNotification);

                                if (traceEnd != null)
                                    traceEnd += "RemoveFromOldHistory";
                            }
                        }
                    }
                }
            }

            // Only notifications that reach this point get an Id; duplicates and merged ones
            // returned earlier.
            notification.Id = count++;

            // In focus mode only Error, Warning or ForceShow notifications are displayed.
            // The others still go to the history below.
            if (!ConfigBase.ApplicationSettings.SolverenNotificationFocusMode || (ConfigBase.ApplicationSettings.SolverenNotificationFocusMode
                && (notification.MessageType == Notification.NotificationType.Error
                    || notification.MessageType == Notification.NotificationType.Warning
                    || notification.ForceShow)))
            {
                // With MAX_NOTIFICATIONS at 4, a fifth notification (4 + 1 > 4) goes to the
                // buffer. A notification whose title and message are already present is neither
                // shown nor buffered, but it still reaches the history below.
                if (_notifications.Count + 1 > MAX_NOTIFICATIONS && noneWithSameTitleAndMessage)
                {
                    _buffer.Add(notification);
                    if (traceEnd != null)
                        traceEnd += "AddedToBuffer";
                }
                else if (noneWithSameTitleAndMessage) // some code sometimes adds the same notification twice, but does not want to see the notification twice
                {
                    if (traceEnd != null)
                        traceEnd += "AddedToNotifications";

                    _notifications.Add(notification);
                }
            }

            // A limit of -1 disables the cap. Otherwise one oldest entry is removed per call once
            // the history is at or over the limit: with a limit of 50 and 50 entries, one is
            // removed and one is added, leaving 50.
            if (ConfigBase.ApplicationSettings.SolverenNotificationCount > -1)
            {
                if (SolverenNotification.HistoryWindowNotificationCollection?.Count > 0
                    && SolverenNotification.HistoryWindowNotificationCollection?.Count >= ConfigBase.ApplicationSettings.SolverenNotificationCount)
                {
                    if (traceEnd != null)
                        traceEnd += "RemovedOldestNotificationDueToLimitSolverenNotificationCount";

                    SolverenNotification.HistoryWindowNotificationCollection?.RemoveAt(0);
                }
            }
            // A limit of 0 keeps new notifications out of the history; the check above still
            // removes one existing entry per call.
            if (ConfigBase.ApplicationSettings.SolverenNotificationCount != 0)
            {
                SolverenNotification.HistoryWindowNotificationCollection?.Add(notification);
                if (traceEnd != null)
                    traceEnd += "AddedToOldNotifications";
            }
            // Topmost is cleared before Show, so the window follows its owner's z-order instead of
            // staying above other applications.
            if (_notifications.Count > 0 && !IsActive)
            {
                Topmost = false;
                Opacity = 1;

                try
                {
                    UpdateXYOffsetSetLeftTop();

                    // With the main window minimized or hidden, the window is not shown; the flag
                    // leaves the show to ShowNotificationFromInactiveWindowState.
                    if (Application.Current.MainWindow != null
                        && Application.Current.MainWindow.GetType() != typeof(SolverenNotificationsWindow)  // if the main window is not the notification window
                        && Application.Current.MainWindow.WindowState != WindowState.Minimized
                        && Application.Current.MainWindow.IsVisible)
                    {
                        if (traceEnd != null)
                            traceEnd += "ShowAction";

                        this.AssignEventsToMainWindow();
                        this.Show();
                    }
                    else
                    {
                        if (traceEnd != null)
                            traceEnd += "NoShowActionDueToMainWindowInactive";
                        _anyNotificationWhileMainWindowIsInactive = true;
                        return;
                    }

                    // An open history window is given this window as its owner and brought
                    // forward, so it stays above the notification window that has just been shown.
                    Window window = DentalToolWindowBase.IsToolWindowOpen(typeof(HistoryWindow), Application.Current.MainWindow);
                    if (window != null)
                    {
                        if (traceEnd != null)
                            traceEnd += "ShowAndActivateHistoryWindow";
                        if (_historyWindow != null)
                            _historyWindow.HistoryWindowOwner = this;

                        window.Owner = this;
                        window.Show();
                        window.Activate();
                    }
                }
                catch (System.Exception exception)
                {
                    if (traceEnd != null)
                        traceEnd += "CrashWithException" + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(exception);

                    ErrorReporting.HandleException(new System.Exception("SolverenNotificationCrashOnShow", exception), true);
                }
            }

            if (traceStart != null)
                Trace.WriteLine(traceStart + $"Action=\"{traceEnd}AndReturn\")");
        }

        public bool IsClosingOrWasClosed => _notificationWindowClosing || _notificationWindowWasClosed;

        /// <summary>
        /// Marks the window as closed before the base class raises Closed, so handlers reached from
        /// there already see IsClosingOrWasClosed as true.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            _notificationWindowWasClosed = true;
            base.OnClosed(e);
        }
        /// <summary>
        /// The closing flag is set before the base class raises Closing, so queued hides and
        /// repositioning stop at once; the closed flag is set only if no handler cancelled the
        /// close.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            _notificationWindowClosing = true;
            base.OnClosing(e);
            if (!e.Cancel)
            {
                _notificationWindowWasClosed = true;
            }
        }

        /// <summary>
        /// Empties the queue first, so removing each visible bubble does not promote buffered ones
        /// into view; the last removal then hides the window.
        /// </summary>
        public void RemoveNotificationAll()
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => RemoveNotificationAll()));
                return;
            }

            _buffer.Clear();
            var notifications = _notifications.ToList();
            if (notifications.Count == 0)
                return;
            foreach (Notification notification in notifications)
            {
                this.RemoveNotification(notification, alsoRemoveAllNotificationsWithSameTitleAndMessage: false);
            }
        }

        /// <summary>
        /// Null for Title or Message matches any value, so two nulls remove every queued and
        /// visible notification.
        /// </summary>
        public void RemoveNotification(string Message, string Title)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => RemoveNotification(Message, Title)));
                return;
            }

            // The matches are copied with ToList before removal, because the collection cannot
            // change while it is being enumerated.
            foreach (Notification notification in _buffer
                .Where(n => (Title == null || n.Title == Title) && (Message == null || n.Message == Message)).ToList())
            {
                _buffer.Remove(notification);
            }

            var notifications = _notifications
                .Where(n => (Title == null || n.Title == Title) && (Message == null || n.Message == Message)).ToList();

            if (notifications.Count == 0)
                return;
            foreach (Notification notification in notifications)
            {
                this.RemoveNotification(notification, alsoRemoveAllNotificationsWithSameTitleAndMessage: false);
            }
        }

        public void RemoveNotification(Notification notification, bool alsoRemoveAllNotificationsWithSameTitleAndMessage)
        {
            RemoveNotification(notification, alsoRemoveAllNotificationsWithSameTitleAndMessage, deferHide: false);
        }
        /// <summary>
        /// Removes one bubble and promotes the oldest queued notification. The promotion happens
        /// whenever the buffer is not empty, even when the given notification was not visible. With
        /// no bubbles left, the window fades out and is hidden.
        /// </summary>
        public void RemoveNotification(Notification notification, bool alsoRemoveAllNotificationsWithSameTitleAndMessage, bool deferHide)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => RemoveNotification(notification, alsoRemoveAllNotificationsWithSameTitleAndMessage, deferHide)));
                return;
            }

            if (alsoRemoveAllNotificationsWithSameTitleAndMessage)
            {
                // Clears other matching entries first; the matches from this call may include
                // notification itself, so the Contains check below guards its own removal.
                RemoveNotification(notification.Message, notification.Title);
            }

            if (_notifications.Contains(notification))
            {
                _notifications.Remove(notification);
                notification.StopAndDetachAnimation();
            }
            if (_buffer.Count > 0)
            {
                _notifications.Add(_buffer[0]);
                _buffer.RemoveAt(0);
            }

            // Re-evaluated when the hide runs; during a hard shutdown the window is not hidden.
            Func<bool> shouldHide = () =>
                _notifications.Count < 1 && Dispatcher != null && !ConfigBase.HasHardShutdownStarted;

            if (shouldHide())
            {
                // Opacity goes to 0 at once, so the window disappears right away even when the
                // real Hide runs later.
                Opacity = 0;
                HideWhen(shouldHide, deferHide);

                SolverenNotificationsWindow_ContentRendered_DoneOnce = false;
                IsSolverenNotificationsWindowVisible = false;
            }
        }

        /// <summary>
        /// Returns the same collection the item control is bound to, not a copy, so changes callers
        /// make to it show up on screen.
        /// </summary>
        public ObservableCollection<Notification> Notifications()
        {
            return _notifications;
        }



        /// <summary>
        /// Determines the owner window for tool windows and returns the owner window.
        /// </summary>
        public Window SetSolverenNotificationsWindowOrMainWindowAsOwner()
        {
            // Returns the notification window when the tool-window lookup finds one for the main
            // window, and the main window otherwise.
            Window solverenNotificationWindow = DentalToolWindowBase.IsToolWindowOpen(typeof(SolverenNotificationsWindow), Application.Current.MainWindow);
            if (solverenNotificationWindow != null)
            {
                // If the HistoryWindow Item was clicked, a new History Window is created and the Tool windows are opened. 
                // Important: The Owner of these Tool windows are the History Window since they are created from it. Therefore, an existing Tool window would not be closed when the HistoryWindow is created new on demand!
                return solverenNotificationWindow;
            }
            else
            {
                return Application.Current.MainWindow;
            }
        }
    }
}
