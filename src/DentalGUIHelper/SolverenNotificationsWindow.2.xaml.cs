/*
 * Shows a stack of notification popups beside the application's main window, or below a bell
 * element when one is configured. A notification is visible once it passes duplicate and
 * consolidation checks and the focus-mode filter, and only four fit, so later ones wait in a
 * buffer. Removing a visible notification promotes the oldest buffered one. A static _instance is
 * set in the constructor, and every static handler and the main-window subscriptions act on it.
 * The first instance must be built on the UI thread. Add and remove calls from other threads are
 * queued onto the dispatcher. The window hides when its list empties or the main window is
 * minimized or hidden.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Markup;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using DentalConfig;

namespace DentalGUIHelper
{
    using ExtensionMethods;

    public partial class SolverenNotificationsWindow : Window, INotifyPropertyChanged
    {
        #region properties
        /// <summary>
        /// Visible-list cap used by AddNotificationOrConsolidate: with four already shown, (4 + 1)
        /// &gt; 4 sends the fifth notification to _buffer.
        /// </summary>
        private const byte MAX_NOTIFICATIONS = 4;
        /// <summary>
        /// Attached bool property, false by default, wrapped by
        /// IsSolverenNotificationsWindowVisible. The IsVisibleChanged handler keeps it in step with
        /// IsVisible, and RemoveNotification clears it when the list empties.
        /// </summary>
        public static readonly DependencyProperty IsSolverenNotificationsWindowVisibleProperty =
        DependencyProperty.RegisterAttached("IsSolverenNotificationsWindowVisible", typeof(bool), typeof(SolverenNotificationsWindow), new PropertyMetadata(false));

        /// <summary>
        /// The most recently constructed window. Static handlers, the static properties and
        /// UpdateXYOffsetSetLeftTop read it without regard to which instance they were reached
        /// through.
        /// </summary>
        private static SolverenNotificationsWindow _instance = null;
        /// <summary>
        /// Only set when SolverenNotificationsHistoryWindow is called with createNew; until then it
        /// stays null.
        /// </summary>
        private static HistoryWindow _historyWindow = null;
        /// <summary>
        /// The visible notifications, bound as the DataContext of NotificationsControl.
        /// </summary>
        private ObservableCollection<Notification> _notifications = new ObservableCollection<Notification>();
        /// <summary>
        /// Overflow queue in arrival order. Promotion always takes index 0, so the oldest waiting
        /// notification is shown first.
        /// </summary>
        private readonly ObservableCollection<Notification> _buffer = new ObservableCollection<Notification>();
        /// <summary>
        /// Source of notification Ids; the first accepted notification gets 0. It grows for each
        /// notification that reaches the Id step, including ones the focus mode keeps off screen.
        /// </summary>
        int count;
        /// <summary>
        /// Without a bell, these are margins: x is measured inward from the main window's right
        /// edge, y down from its top, with the Maximized pair used when the main window is
        /// maximized. With a bell, UpdateXYOffset overwrites _xOff and _yOff with absolute Left/Top
        /// values.
        /// </summary>
        private double _xOff = 20f;
        private double _yOff = 40f;
        private double _xOffMaximized = 20f;
        private double _yOffMaximized = 40f;
        /// <summary>
        /// Set when a notification arrives while the main window is minimized, hidden or absent. It
        /// is consumed by ShowNotificationFromInactiveWindowState, which shows the window later.
        /// </summary>
        private bool _anyNotificationWhileMainWindowIsInactive = false;
        private FrameworkElement _notificationBell = null;
        private SolverenNotificationEnvironment _solverenNotificationEnvironment = null;
        /// <summary>
        /// Ensures the ContentRendered reposition runs once per shown period. RemoveNotification
        /// resets it when the window hides.
        /// </summary>
        private bool SolverenNotificationsWindow_ContentRendered_DoneOnce = false;
        /// <summary>
        /// Extra distance subtracted from the computed x in main-window-relative placement,
        /// shifting the popups further left.
        /// </summary>
        public static double AdditionalRightBorderOffset = 0;
        public static double AdditionalTopBorderOffset = 0;
        #endregion

        #region constructors
        public SolverenNotificationsWindow()
        {
            InitializeComponent();
            NotificationsControl.DataContext = _notifications;
            // Must be set before AssignEventsToMainWindow, because that method ends by calling
            // parentWindow_SizeOrLocationChanged, which dereferences _instance.
            _instance = this;

            ContentRendered += SolverenNotificationsWindow_ContentRendered;
            // Application.Current.MainWindow must exist here; its size, location, state,
            // visibility, Loaded and Closed events drive placement and lifetime.
            AssignEventsToMainWindow();

            IsVisibleChanged += (sender, args) =>
            {
                this.IsSolverenNotificationsWindowVisible = IsVisible;
            };

            AutomationProperties.SetName(this, nameof(SolverenNotificationsWindow));
            // Runs with defaults, so a new window starts with the BubbleWithoutTail template and
            // 20/40 offsets. The guard inside passes because _instance was just set to this open
            // window.
            Configure();
        }
        #endregion

        #region properties
        public bool IsSolverenNotificationsWindowVisible
        {
            get { return (bool)GetValue(IsSolverenNotificationsWindowVisibleProperty); }
            set { SetValue(IsSolverenNotificationsWindowVisibleProperty, value); }
        }

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region configure
        /// <summary>
        /// Configures the SolverenNotification with custown XYOffset and XYOffsetMaximized Values. Also configure the NotificationBell with its own SolverenNotificationEnvironment
        /// </summary>
        /// <param name="useNotificationBubbleWithTailTemplate">if true the NotificationItemTemplate "BubbleWithTail" will be used, otherwise the NotificationItemTemplate "BubbleWithoutTail" will be used</param>
        public void Configure(bool useNotificationBubbleWithTailTemplate = false, FrameworkElement notificationBell = null, int xOffset = 20, int yOffset = 40, int xOffsetMaximized = 20, int yOffsetMaximized = 40)
        {
            //if Application.Current.MainWindow == null then this is a external windows service, so dispatcher can be null as well
            //prepare for multithreaded access
            if (_instance == null || (_instance?.IsClosingOrWasClosed == true))
            {
                // The throw applies only when no usable instance exists, so the first instance has
                // to be configured from the UI thread. Once it exists, later calls skip this
                // check.
                if (Application.Current == null || !Application.Current.Dispatcher.CheckAccess())
                {
                    ////initialize the Solveren on mainthread once on startup of the application, if you need Solveren on external applications
                    throw new Exception("Dear developer, please make sure Application.Current is not null and " +
                                       " to initialize the SolverenNotificationsWindow Instance from Main Thread once at the beginning of the application, if you plan to use multithreaded notifications");
                }
            }

            // TryFindResource returns null when the key is missing, and the as-cast then leaves
            // ItemTemplate null.
            if (useNotificationBubbleWithTailTemplate)
            {
                NotificationsControl.ItemTemplate = this.TryFindResource("BubbleWithTail") as DataTemplate;
            }
            else
            {
                NotificationsControl.ItemTemplate = this.TryFindResource("BubbleWithoutTail") as DataTemplate;
            }

            // Plain offsets are stored only when no bell is given. With a bell, they are
            // recomputed from the bell's position instead.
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

                // Removing the handler before adding it keeps a single subscription when Configure
                // is called repeatedly with the same bell window.
                if (_notificationBell is Window w)
                {
                    w.LocationChanged -= _notificationBell_LocationChanged;
                    w.LocationChanged += _notificationBell_LocationChanged;
                }

                UpdateXYOffset();
            }

            // When no bell is passed but the current static instance holds one, that bell is kept.
            // Configuring without a bell therefore does not drop bell-based placement.
            if (_instance?._notificationBell != null  && notificationBell == null)
            {
                _notificationBell = _instance._notificationBell;
            }
        }

        /// <summary>
        /// A bell that is itself a Window moves the popups along with it.
        /// </summary>
        private void _notificationBell_LocationChanged(object? sender, EventArgs e)
        {
            UpdateXYOffsetSetLeftTop();
        }

        /// <summary>
        /// if you want to change the notificationBell after you configured it e.g. for a ribbontaskbar to change after a Tab Switch
        /// </summary>
        public static void UpdateNotificationBell(FrameworkElement notificationBell)
        {
            // Does nothing before the first window exists. Otherwise it swaps the bell on the live
            // instance and repositions at once through the main window.
            if (_instance != null)
            {
                _instance._notificationBell = notificationBell;
                if (notificationBell is Window w)
                {
                    w.LocationChanged -= _instance._notificationBell_LocationChanged;
                    w.LocationChanged += _instance._notificationBell_LocationChanged;
                }
                parentWindow_SizeOrLocationChanged(Application.Current.MainWindow,null);
            }
        }
        /// <summary>
        /// Leaves the offsets unchanged while the bell is not attached to a presentation source,
        /// since its screen position cannot be measured yet.
        /// </summary>
        private void UpdateXYOffset()
        {
            if (PresentationSource.FromVisual(_notificationBell) == null)
                return;

            var notificationBellPosition = UIHelper.GetWindowPositionRelativeToFrameworkElement(_notificationBell, AnchorPositon.ForSolverenNotifications, new System.Windows.Point(_instance.Width, _instance.Height));
            // Places the window 8 units left of the anchor and 8 below the bell's bottom edge. For
            // example, anchor Left 500, Top 30 and a bell height of 24 give _xOff 492 and _yOff
            // 62.
            _xOff = notificationBellPosition.Left - 8;
            _yOff = notificationBellPosition.Top + _notificationBell.ActualHeight + 8;

            // When the bell sits on another screen, the notification window is moved to that
            // screen before SetLeftTop applies the coordinates.
            if (DentalConfig.Utils.WPFScreen.GetScreenFrom(Window.GetWindow(_notificationBell)) != DentalConfig.Utils.WPFScreen.GetScreenFrom(Window.GetWindow(_instance)))
                DentalConfig.Utils.WPFScreen.SetWindowScreen(Window.GetWindow(_instance), DentalConfig.Utils.WPFScreen.GetScreenFrom(Window.GetWindow(_notificationBell)), true);
        }
        private void SetLeftTop()
        {
            _instance.Left = _instance._xOff;
            _instance.Top = _instance._yOff;
        }
        /// <summary>
        /// Returns true only when a bell is set and both offsets are numbers, after moving the
        /// window to the bell. A false result tells parentWindow_SizeOrLocationChanged to use
        /// main-window-relative placement.
        /// </summary>
        private bool UpdateXYOffsetSetLeftTop()
        {
            if (_instance._notificationBell != null && !Double.IsNaN(_instance._xOff) && !Double.IsNaN(_instance._yOff))
            {
                _instance.UpdateXYOffset();
                _instance.SetLeftTop();

                return true;
            }
            return false;
        }

        private void SolverenNotificationsWindow_ContentRendered(object? sender, EventArgs e)
        {
            // Repositions after the first render of a shown period, only when the window has an
            // owner and something to show. At that point ActualWidth, used in the right-edge
            // calculation, reflects the rendered content.
            if (SolverenNotificationsWindow_ContentRendered_DoneOnce == false && Owner != null && _notifications != null && _notifications.Count > 0)
            {
                SolverenNotificationsWindow_ContentRendered_DoneOnce = true;
                parentWindow_SizeOrLocationChanged(Owner, null);
            }
        }

        /// <summary>
        /// returns the historyWindow and creates a new instance before
        /// </summary>
        public HistoryWindow SolverenNotificationsHistoryWindow(bool createNew = false, bool acceptImportStatus = false)
        {
            // Without createNew, the previously created history window is returned, which is null
            // if none was ever created.
            if (createNew)
            {
                _historyWindow = new HistoryWindow(acceptImportStatus);
                _historyWindow.HistoryWindowOwner = _instance.SetSolverenNotificationsWindowOrMainWindowAsOwner();
            }
            return _historyWindow;
        }

        /// <summary>
        /// the Configuration which SolverenNotificationEnvironment should be shown
        /// </summary>
        public static SolverenNotificationEnvironment SolverenNotificationEnvironment
        {
            // Reads as null and ignores writes while no instance exists. The value lives on the
            // instance, so a newly constructed window starts with null.
            get
            {
                if (_instance == null)
                    return null;

                return _instance?._solverenNotificationEnvironment;
            }
            internal set
            {
                if (_instance == null)
                    return;

                _instance._solverenNotificationEnvironment = value;
            }
        }
        #endregion
        #region methods

        /// <summary>
        /// Every subscription is removed before it is added, so the repeated calls from
        /// ShowNotificationFromInactiveWindowState and AddNotificationOrConsolidate never stack
        /// handlers.
        /// </summary>
        private void AssignEventsToMainWindow()
        {
            var window = Application.Current.MainWindow;
            // Loaded does not fire again for a window that is already loaded, so the handler is
            // called directly in that case.
            if (window.IsLoaded)
            {
                parentWindow_Loaded(window, null);
            }
            else
            {
                window.Loaded -= parentWindow_Loaded;
                window.Loaded += parentWindow_Loaded;
            }
            window.SizeChanged -= parentWindow_SizeOrLocationChanged;
            window.SizeChanged += parentWindow_SizeOrLocationChanged;
            window.LocationChanged -= parentWindow_SizeOrLocationChanged;
            window.LocationChanged += parentWindow_SizeOrLocationChanged;
            window.Closed -= parentWindow_Closed;
            window.Closed += parentWindow_Closed;
            window.StateChanged -= parentWindow_StateChanged;
            window.StateChanged += parentWindow_StateChanged;
            window.IsVisibleChanged -= parentWindow_IsVisibleChanged;
            window.IsVisibleChanged += parentWindow_IsVisibleChanged;
            // Positions the window immediately instead of waiting for the first size or location
            // event.
            parentWindow_SizeOrLocationChanged(window, null);
        }

        /// <summary>
        /// Shows the window only for a pending flag set while the main window was unavailable. This
        /// requires a visible, non-minimized main window that is not itself a
        /// SolverenNotificationsWindow, and at least one visible notification.
        /// </summary>
        public void ShowNotificationFromInactiveWindowState()
        {
            if (Application.Current.MainWindow != null && !Application.Current.MainWindow.GetType().IsEquivalentTo(typeof(SolverenNotificationsWindow)) && Application.Current.MainWindow.WindowState != WindowState.Minimized && _anyNotificationWhileMainWindowIsInactive == true && _notifications.Count > 0 && Application.Current.MainWindow.IsVisible)
            {
                UpdateXYOffsetSetLeftTop();
                AssignEventsToMainWindow();
                this.Opacity = 1d;
                this.Show();
                _anyNotificationWhileMainWindowIsInactive = false;
            }
        }
        /// <summary>
        /// Restoring the main window first gives pending notifications a chance to appear.
        /// Minimizing with an empty list makes the window transparent and then hides it.
        /// </summary>
        private void parentWindow_StateChanged(object sender, EventArgs e)
        {
            if (Application.Current.MainWindow == null)
                return;

            ShowNotificationFromInactiveWindowState();

            if (Application.Current.MainWindow.WindowState == WindowState.Minimized && _notifications.Count == 0)
            {
                Opacity = 0d;
                Dispatcher.Invoke(() => { Hide(); }, DispatcherPriority.Input);
            }
        }

        /// <summary>
        /// Opacity mirrors the main window's visibility, so the popups disappear with it without
        /// being closed.
        /// </summary>
        private void parentWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ShowNotificationFromInactiveWindowState();
            if (Application.Current?.MainWindow != null)
                Opacity = Application.Current.MainWindow.IsVisible ? 1d : 0d;
        }

        /// <summary>
        /// With a bell, the bell path is tried first. The loaded window then becomes the owner
        /// unless it is this window itself, which happens when the notification window is the
        /// application's main window.
        /// </summary>
        private void parentWindow_Loaded(object sender, System.EventArgs e)
        {
            var window = sender as Window;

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
        /// Closing the main window also closes the notification window.
        /// </summary>
        private static void parentWindow_Closed(object sender, System.EventArgs e)
        {
            if (_instance != null)
                _instance.Close();
        }

        /// <summary>
        /// Static and public so other code can request a reposition. It dereferences _instance, so
        /// it must not run before a window exists.
        /// </summary>
        public static void parentWindow_SizeOrLocationChanged(object? sender, EventArgs e)
        {
            var window = sender as Window;

            // A non-Window sender, such as a bell element, or a bell of type NotificationBell uses
            // bell-based placement only, with no fallback to the main window.
            if (window == null || _instance._notificationBell?.GetType() == typeof(NotificationBell))
            {
                _instance.UpdateXYOffsetSetLeftTop();
                return;
            }

            // The main-window-relative fallback below runs only when bell placement did not apply.
            if (_instance.UpdateXYOffsetSetLeftTop())
                return;

            var isMaximized = window.WindowState == WindowState.Maximized;
            // Aligns the popups' right edge inside the main window's right edge. For example,
            // ActualLeft 100, ActualWidth 1200, popup width 300, extra offset 0 and _xOff 20 give
            // an x of -320, so Left = 100 + 1200 - 320 = 980 and Top = ActualTop + 40.
            var xCalculated = -_instance.ActualWidth - AdditionalRightBorderOffset - _instance._xOff;
            var yCalculated = _instance._yOff;

            var xCalculatedMaximized = -_instance.ActualWidth - AdditionalRightBorderOffset - _instance._xOffMaximized;
            var yCalculatedMaximized = _instance._yOffMaximized;

            if (isMaximized)
            {
                // A NaN result leaves the window where it is.
                if (Double.IsNaN(xCalculatedMaximized))
                    return;

                _instance.SetActualLeftTop(window.ActualLeft() + window.ActualWidth + xCalculatedMaximized,
                                           window.ActualTop() + yCalculatedMaximized,
                                           relativeToMainWindow: true,
                                           window: window); ; ;
            }
            else
            {
                if (Double.IsNaN(xCalculated))
                    return;

                _instance.SetActualLeftTop(window.ActualLeft() + window.ActualWidth + xCalculated,
                                           window.ActualTop() + yCalculated,
                                           relativeToMainWindow: true,
                                           window: window); ;
            }
        }

       /// <summary>
       /// if Mainwindow is null then this is WindowsService App
       /// </summary>
       /// <param name="notification"></param>
        public void AddNotification(Notification notification)
        {
            // Turns consolidation off, so only the duplicate check can stop the notification from
            // being added.
            AddNotificationOrConsolidate(notification, allowConsolidationKeyword: false, consolidationMode: SolverenNotification.ConsolidationMode.Default);
        }
        /// <summary>
        /// Processing order: switch to the UI thread, check for duplicates, consolidate, assign an
        /// Id, apply the focus filter and the cap, record in history, then show. Calls from other
        /// threads are queued with BeginInvoke and return before the notification is added.
        /// </summary>
        public void AddNotificationOrConsolidate(Notification notification, bool allowConsolidationKeyword, SolverenNotification.ConsolidationMode consolidationMode = SolverenNotification.ConsolidationMode.Default)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(() => AddNotificationOrConsolidate(notification, allowConsolidationKeyword, consolidationMode));
                return;
            }

            //Check for Duplicates
            var duplicatesTimeBlocked = SolverenNotification.FindForDuplicates(notification);

            // A duplicate clears this flag. When FindForDuplicates returned true, processing
            // continues through consolidation, Id and history, but the notification is never
            // placed in either list.
            bool addNotification = true;
            foreach (var not in _notifications)
            {
                // Duplicates match on equal Title and Message. A visible match gets FadeIn set and
                // cleared instead of a second copy.
                if (not.Title == notification.Title && not.Message == notification.Message)
                {
                    not.FadeIn = true;
                    not.FadeIn = false;
                    addNotification = false;
                    if (!duplicatesTimeBlocked)
                        return;
                }
            }

            // Buffered duplicates are matched the same way but get no FadeIn pulse, since they are
            // not on screen.
            foreach (var not in _buffer)
            {
                if (not.Title == notification.Title && not.Message == notification.Message)
                {
                    addNotification = false;
                    if (!duplicatesTimeBlocked)
                        return;
                }
            }

            // Consolidation needs both the caller's permission and a non-blank keyword. The first
            // entry with the same keyword and Image absorbs the new text, and the call ends
            // without an Id or a history entry.
            if (allowConsolidationKeyword && !string.IsNullOrWhiteSpace(notification.ConsolidationKeyword))
            {
                foreach (var not in _notifications)
                {
                    if (not.ConsolidationKeyword == notification.ConsolidationKeyword && not.Image == notification.Image)
                    {
                        not.CombineNotificationTextWith(notification, consolidationMode);
                        not.FadeIn = true;
                        not.FadeIn = false;
                        return;
                    }
                }

                foreach (var not in _buffer)
                {
                    if (not.ConsolidationKeyword == notification.ConsolidationKeyword && not.Image == notification.Image)
                    {
                        not.CombineNotificationTextWith(notification, consolidationMode);
                        return;
                    }
                }
            }

            // Every notification that reaches this point gets an Id, even if the focus filter
            // below keeps it off screen.
            notification.Id = count++;

            //Focus Mode Check
            if (!ConfigBase.ApplicationSettings.SolverenNotificationFocusMode || (ConfigBase.ApplicationSettings.SolverenNotificationFocusMode && (notification.MessageType == Notification.NotificationType.Error || notification.MessageType == Notification.NotificationType.Warning || notification.ForceShow == true)))
            {
                // In focus mode, only Error, Warning or ForceShow notifications pass. Passing ones
                // go to _buffer once four are visible, and to the visible list otherwise.
                if ((_notifications.Count + 1) > MAX_NOTIFICATIONS)
                {
                    if (addNotification)
                        _buffer.Add(notification);
                }
                else if (addNotification)
                {
                    _notifications.Add(notification);
                }
            }


            // A count of -1 means unlimited history. For any other count, the oldest entry is
            // dropped once the limit is reached: with a limit of 50 and 50 stored, index 0 is
            // removed and the new one added, keeping 50.
            if (ConfigBase.ApplicationSettings.SolverenNotificationCount > -1)
            {
                if (SolverenNotification.GetNotifications()?.Count > 0 && SolverenNotification.GetNotifications()?.Count >= ConfigBase.ApplicationSettings.SolverenNotificationCount)
                    SolverenNotification.GetNotifications()?.RemoveAt(0);
            }

            // A count of 0 records nothing, and the trimming above has already removed one
            // existing entry.
            if (ConfigBase.ApplicationSettings.SolverenNotificationCount != 0)
                SolverenNotification.GetNotifications()?.Add(notification);
            
                // Showing is attempted only while there is something visible and the window is not
                // active.
                if (_notifications.Count > 0 && !IsActive)
                {
                    Topmost = false;
                    //needed in case we reset the notification-opacity by hovering before
                    Opacity = 1d;
                    try
                    {
                        UpdateXYOffsetSetLeftTop();


                        // The main window must be visible, not minimized, and not a
                        // SolverenNotificationsWindow. Otherwise the show is deferred through
                        // _anyNotificationWhileMainWindowIsInactive.
                        if (Application.Current.MainWindow != null && !Application.Current.MainWindow.GetType().IsEquivalentTo(typeof(SolverenNotificationsWindow)) && Application.Current.MainWindow.WindowState != WindowState.Minimized && Application.Current.MainWindow.IsVisible)
                        {
                            AssignEventsToMainWindow();
                            Show();
                        }
                        else
                        {
                            _anyNotificationWhileMainWindowIsInactive = true;
                            return;
                        }
                        
                        //Synchronize HistoryWindow with solverenNotificationsWindow
                        if (DentalToolWindowBase.IsToolWindowOpen(typeof(HistoryWindow), Application.Current.MainWindow) is Window historyWindow)
                        {
                            // An open history window is re-owned by this window and brought to the
                            // front, so it stays attached to the popups that were just shown.
                            _historyWindow.HistoryWindowOwner = this;
                            historyWindow.Owner = this;
                            historyWindow.Show();
                            historyWindow.Activate();
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure while showing is reported wrapped with a fixed message, and
                        // the notification stays in the list.
                        ErrorReporting.HandleException(new Exception("SolverenNotificationCrashOnShow", e), true);
                    }
                }
            
        }

        /// <summary>
        /// checks if SolverenNotificationInstance should be disposed or has been disposed
        /// </summary>
        public bool IsClosingOrWasClosed { get => _notificationWindowClosing || _notificationWindowWasClosed; }
        bool _notificationWindowWasClosed = false;
        bool _notificationWindowClosing = false;
        /// <summary>
        /// Together with OnClosing, this makes IsClosingOrWasClosed true once closing starts. A
        /// cancelled close still leaves _notificationWindowClosing set.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            _notificationWindowWasClosed = true;

            base.OnClosed(e);
        }
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            _notificationWindowClosing = true;

            base.OnClosing(e);

            // An uncancelled close counts as closed right away, before OnClosed runs.
            if (!e.Cancel)
            {
                _notificationWindowWasClosed = true;
            }
        }
        /// <summary>
        /// Remove all Notifications. 
        /// </summary>
        public void RemoveNotificationAll()
        {
            // Clearing the buffer first stops each removal below from promoting a buffered item
            // back onto the screen. An empty visible list returns without hiding the window.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(() => RemoveNotificationAll());
                return;
            }

            //no foreach loop because of InvalidOperationException
            _buffer.Clear();

            // A snapshot, because RemoveNotification changes _notifications while the loop runs.
            List<Notification> list = _notifications.ToList();

            if (list.Count == 0)
                return;

            foreach (var n in list)
            {
                RemoveNotification(n, false);
            }
        }

        /// <summary>
        /// A null Title or Message acts as a wildcard, so passing both as null removes everything.
        /// </summary>
        public void RemoveNotification(string Message, string Title)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(() => RemoveNotification(Message, Title));
                return;
            }

            //no foreach loop because of InvalidOperationException
            var _bufferList = _buffer.Where(n => ((Title == null || (n.Title == Title)) && (Message == null || (n.Message == Message)))).ToList();

            // Matching buffered items are removed before the visible ones, so none of them can be
            // promoted by the removals that follow.
            foreach (var n in _bufferList)
            {
                _buffer.Remove(n);
            }

            List<Notification> list = _notifications.Where(n => ((Title == null || (n.Title == Title)) && (Message == null || (n.Message == Message)))).ToList();

            if (list.Count == 0)
                return;

            foreach (var n in list)
            {
                RemoveNotification(n, false);
            }
        }
        /// <summary>
        /// Each call promotes the oldest buffered item, whether or not the given notification was
        /// visible. When the last visible item goes, the window is hidden.
        /// </summary>
        public void RemoveNotification(Notification notification, bool alsoRemoveAllNotificationsWithSameTitleAndMessage)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(() => RemoveNotification(notification, alsoRemoveAllNotificationsWithSameTitleAndMessage));
                return;
            }

            // The inner removal also takes out this notification, since it matches its own Title
            // and Message. Each removal inside it promotes from the buffer, and the promotion
            // below adds one more.
            if (alsoRemoveAllNotificationsWithSameTitleAndMessage)
            {
                RemoveNotification(notification.Message, notification.Title);
            }

            if (_notifications.Contains(notification))
                _notifications.Remove(notification);

            // The promoted item is added at the end of the visible list.
            if (_buffer.Count > 0)
            {
                _notifications.Add(_buffer[0]);
                _buffer.RemoveAt(0);
            }
            // Hiding is skipped once a hard shutdown has started. The rendered flag is reset so
            // the next shown period repositions again.
            if (_notifications.Count < 1 && (Dispatcher) != null && !ConfigBase.HasHardShutdownStarted)
            {
                Opacity = 0d;
                Dispatcher.Invoke(() => { Hide(); }, DispatcherPriority.Input);

                SolverenNotificationsWindow_ContentRendered_DoneOnce = false;
                IsSolverenNotificationsWindowVisible = false;
            }
        }

        /// <summary>
        /// Returns the current Notifications as a ObservableCollection
        /// </summary>
        public ObservableCollection<Notification> Notifications()
        {
            // Returns the live collection bound to the display, so changes made through it show up
            // on screen.
            return _notifications;
        }

        /// <summary>
        /// An open SolverenNotificationsWindow is preferred as owner; otherwise the main window is
        /// returned.
        /// </summary>
        public Window SetSolverenNotificationsWindowOrMainWindowAsOwner()
        {
            // Only returns the preferred owner; assigning it is left to the caller, as
            // SolverenNotificationsHistoryWindow does.
            if (DentalToolWindowBase.IsToolWindowOpen(typeof(SolverenNotificationsWindow), Application.Current.MainWindow) is Window newOwner_SolverenNotificationsWindow)
            {
                return newOwner_SolverenNotificationsWindow;
            }
            else
            {
                return Application.Current.MainWindow;
            }
        }
        #endregion

    }
}
