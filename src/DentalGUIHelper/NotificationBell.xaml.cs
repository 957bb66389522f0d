/*
 * Shows a bell button whose badge counts unseen items from two shared notification collections,
 * and opens a notification history window when the bell is pressed. The constructor takes both
 * collections and sets the first badge. Loaded subscribes to their changes and to the left mouse
 * press, and registers the bell in the static list of loaded bells. Unloaded undoes each of these
 * steps, so a bell reacts only while it is in the visual tree. A press opens a history tool window
 * placed next to the bell, and closing that window updates the seen status of both kinds of
 * notification.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DentalConfig;

namespace DentalGUIHelper
{
    /// <summary>
    ///     Interaction logic for NotificationBell.xaml
    /// </summary>
    public partial class NotificationBell : UserControl
    {
        /// <summary>
        /// Defaults to white, but the constructor replaces this with the application's
        /// ButtonBackgroundBrush resource, or with null when that resource is not found.
        /// </summary>
        public static readonly DependencyProperty NotificationBorderBackgroundProperty =
            DependencyProperty.Register("NotificationBorderBackground", typeof(Brush), typeof(NotificationBell),
                new PropertyMetadata(new SolidColorBrush(Colors.White)));
        /// <summary>
        /// Only this property has a change callback, and it pushes the new brush into the
        /// notificationIconFill shape. WPF does not call the callback for the black default, so
        /// that shape keeps its XAML fill until a value is set.
        /// </summary>
        public static readonly DependencyProperty NotificationIconFillProperty =
            DependencyProperty.Register("NotificationIconFill", typeof(Brush), typeof(NotificationBell),
                new PropertyMetadata(new SolidColorBrush(Colors.Black), NotificationIconFillPropertyChanged));

        /// <summary>
        /// The getter reports the border width only. The setter keeps the border and the button
        /// square and the same size, so 32 gives both a 32 by 32 box.
        /// </summary>
        [Description("Notification icon border height and width")]
        public double NotificationBorderHeightWidth
        {
            get
            {
                return notificationBorder.Width;
            }
            set
            {
                notificationBorder.Width = value;
                notificationBorder.Height = value;
                notificationBellButton.Width = value;
                notificationBellButton.Height = value;
            }
        }

        /// <summary>
        /// Setting this property recomputes the badge at once.
        /// </summary>
        [Description("Notification icon is in the tool bar")]
        public bool ToolBarMode
        {
            get
            {
                return _toolBarMode;
            }
            set
            {
                _toolBarMode = value;
                UpdateBadge();
            }
        }

        [Description("Notification icon that is displayed in the app")]
        public ImageSource NotificationIcon
        {
            get
            {
                return notificationIcon.Source;
            }
            set
            {
                notificationIcon.Source = value;
            }
        }

        [Description("Style of the button")]
        public Style ButtonStyle
        {
            get
            {
                return notificationBellButton.Style;
            }
            set
            {
                notificationBellButton.Style = value;
            }
        }

        [Description("Brush color of the rounded background of notification icon")]
        public Brush NotificationBorderBackground
        {
            get
            {
                return (Brush)GetValue(NotificationBorderBackgroundProperty);
            }
            set
            {
                SetValue(NotificationBorderBackgroundProperty, value);
            }
        }

        [Description("Fill color of the notification icon")]
        public Brush NotificationIconFill
        {
            get
            {
                return (Brush)GetValue(NotificationIconFillProperty);
            }
            set
            {
                SetValue(NotificationIconFillProperty, value);
            }
        }

        /// <summary>
        /// This value is only stored; a left press passes it to ShowHistoryBox as
        /// acceptImportStatus.
        /// </summary>
        [Description("Showing Import Tab in the HistoryWindow")]
        public bool ShowImportStatus {
            get {
                return _importStatus;
            }
            set
            {
                _importStatus = value;
            }
        }

        private void NotificationIconFillPropertyChanged(Brush fill)
        {
            notificationIconFill.Fill = fill;
        }

        /// <summary>
        /// Static callback required by the property metadata. It forwards to the instance overload
        /// and ignores objects that are not bells.
        /// </summary>
        private static void NotificationIconFillPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var bell = d as NotificationBell;
            if (bell != null)
            {
                bell.NotificationIconFillPropertyChanged((Brush)e.NewValue);
            }
        }

        private readonly ObservableCollection<Notification> _notificationCollection;
        private readonly ObservableCollection<FrameworkElement> _importNotificationCollection;
        private bool _toolBarMode;
        private bool _importStatus;
        /// <summary>
        /// Every constructor sets this, so it refers to the most recently created bell, even after
        /// that bell has unloaded.
        /// </summary>
        public static NotificationBell InstanceBell;
        /// <summary>
        /// The bells that are loaded now; UpdateAllBadges refreshes each of them.
        /// </summary>
        private static readonly List<NotificationBell> LoadedBells = new List<NotificationBell>();

        public NotificationBell()
        {
            NotificationBorderBackground = Application.Current.TryFindResource("ButtonBackgroundBrush") as Brush;

            InitializeComponent();
            InstanceBell = this;
            // Both collections are kept for the bell's lifetime; only the change subscriptions
            // come and go with Loaded and Unloaded.
            _notificationCollection = SolverenNotification.GetNotifications();
            _importNotificationCollection = SolverenNotification.ImportNotifications;
            // Gives a correct badge before the first Loaded, since no change events arrive until
            // then.
            UpdateBadge();
            Loaded += NotificationBell_Loaded;
            Unloaded += NotificationBell_Unloaded;
        }

        private void NotificationBell_Unloaded(object sender, RoutedEventArgs e)
        {
            // Each removal here matches an addition in NotificationBell_Loaded. WPF can raise
            // Loaded again when the bell returns to the tree, and this pairing keeps each handler
            // attached once.
            _notificationCollection.CollectionChanged -= NotificationBuffer_CollectionChanged;
            _importNotificationCollection.CollectionChanged -= NotificationBuffer_CollectionChanged;
            PreviewMouseLeftButtonDown -= NotificationBell_PreviewMouseLeftButtonDown;
            LoadedBells.Remove(this);

            //hack: clear out references in Tooltip to avoid memory leaks (tooltip is not tied to visual tree since it opens in a separate window and we do not close that window manually, therefore UserControl.Unloaded is not raised when NotificationBell is cleared from visual tree, the GarbageCollector gets the UserControl though, so if we do not clear the reference later, there might be memory leaks)
            ToolTip = null;
        }

        private void NotificationBell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShowHistoryBox(this, _importStatus);
        }

        private void NotificationBell_Loaded(object sender, RoutedEventArgs e)
        {
            _notificationCollection.CollectionChanged += NotificationBuffer_CollectionChanged;
            _importNotificationCollection.CollectionChanged += NotificationBuffer_CollectionChanged;
            PreviewMouseLeftButtonDown += NotificationBell_PreviewMouseLeftButtonDown;
            LoadedBells.Add(this);
            // The tooltip text is looked up again on each load, replacing the null set on unload.
            ToolTip = ConfigBase.Translation["NotificationBell.ToolTip"];
        }

        public void UpdateBadge()
        {
            int unseenCount = _notificationCollection.Count(item => !item.NotificationSeen);
            // An import element counts only when its Tag is a dictionary holding NotificationSeen
            // with a bool false. Any other Tag, a missing key or a non-bool value is treated as
            // seen.
            int sizeimportNotification = _importNotificationCollection.Count(
                item => item.Tag is Dictionary<string, object> elemDict &&
                elemDict.ContainsKey("NotificationSeen") && elemDict["NotificationSeen"] is bool b && !b);
            int totalIssues = unseenCount + sizeimportNotification;
            // For example, 7 unseen notifications and 4 unseen imports give 11, shown as 9+. A
            // total of 0 hides the badge and removes the mask.
            notificationNumber.Text = totalIssues <= 9 ? totalIssues.ToString() : "9+";
            notificationBellBadge.Visibility = totalIssues == 0 ? Visibility.Collapsed : Visibility.Visible;
            if (!_toolBarMode)
            {
                OpacityMask = totalIssues == 0 ? null : AddMask();
            }
            else
            {
                OpacityMask = totalIssues == 0 ? null : AddMask();
            }
        }

        private DrawingBrush AddMask()
        {
            // With FillRule.EvenOdd, a point is painted only when it lies inside an odd number of
            // the three shapes. (5,5) is in the rectangle only and stays opaque. (29,3) is 10 from
            // the centre, inside the outer circle but not the inner one, so it is transparent.
            // (29,13) lies in all three and stays opaque. The result is a transparent ring 3 units
            // wide around (29,13).
            Geometry backRect = new RectangleGeometry(new Rect(0, 0, 40, 40));
            Geometry outerCircle = new EllipseGeometry(new Point(29, 13), 11, 11);
            Geometry innerCircle = new EllipseGeometry(new Point(29, 13), 8, 8);
            var bb = new SolidColorBrush(Colors.Black);
            var mask = new GeometryGroup { FillRule = FillRule.EvenOdd };
            mask.Children.Add(backRect);
            mask.Children.Add(outerCircle);
            mask.Children.Add(innerCircle);
            var painter = new GeometryDrawing(bb, new Pen(bb, 0), mask);
            // The brush's default Stretch spreads the drawing's 40 by 40 bounds over the whole
            // control, so the ring scales with the bell's size.
            return new DrawingBrush { Drawing = painter };
        }

        /// <summary>
        /// Refreshes the badge of every loaded bell, e.g. after a notification was marked seen,
        /// which changes no collection.
        /// </summary>
        public static void UpdateAllBadges()
        {
            // Iterates a copy, so the loop is not disturbed if a bell joins or leaves the list
            // while badges update.
            foreach (NotificationBell bell in LoadedBells.ToList())
            {
                bell.UpdateBadge();
            }
        }

        private void NotificationBuffer_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateBadge();
        }

        public static void ShowHistoryBox(NotificationBell bell, bool acceptImportStatus = false)
        {
            // This first request, made with false, is used only to find an owner and to close any
            // HistoryWindow already open there before the second request below.
            var history = SolverenNotification.Default.SolverenNotificationsHistoryWindow(false, acceptImportStatus);

            //hack: close history window if tool window is already open
            if (history?.HistoryWindowOwner != null)
            {
                var tryGetHistoryBox = DentalToolWindowBase.IsToolWindowOpen(typeof(HistoryWindow), history.HistoryWindowOwner);
                if (tryGetHistoryBox is OptionalCloseButtonWindow historyWindowBase)
                {
                    historyWindowBase.Close(); //the closed window is replaced with a new one below
                }
            }

            // Requested again with true; the tool window is built only when the owner is a Window.
            history = SolverenNotification.Default.SolverenNotificationsHistoryWindow(true, acceptImportStatus);
            if (history.HistoryWindowOwner is Window owner)
            {
                // Starts fully transparent at the owner's centre.
                // TryMoveHistoryBoxToNotificationBell makes it visible once it is placed beside
                // the bell, or where it is if placing fails.
                var historyWindow = new DentalToolWindowBase(
                    history.HistoryWindowOwner as Window, history,
                    ConfigBase.Translation["NotificationHistory"])
                {
                    Opacity = 0,
                    Owner = history.HistoryWindowOwner as Window,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };

                // Removing before adding leaves exactly one Closing handler on this new window.
                historyWindow.Closing -= HistoryWindow_Closing;
                historyWindow.Closing += HistoryWindow_Closing;
                historyWindow.Show();

                TryMoveHistoryBoxToNotificationBell(historyWindow, bell);
            }
        }

        private static void TryMoveHistoryBoxToNotificationBell(OptionalCloseButtonWindow historyWindowBase,
            NotificationBell bell)
        {
            try
            {
                // The actual size is read after Show has laid the window out. It is passed with
                // the Left, Bottom and Outside anchor flags so the helper can compute a position
                // relative to the bell.
                Point bottomRight = new Point(historyWindowBase.ActualWidth, historyWindowBase.ActualHeight);
                WindowPositionToken ret = UIHelper.GetWindowPositionRelativeToFrameworkElement(bell,
                    AnchorPositon.Left | AnchorPositon.Bottom | AnchorPositon.Outside, bottomRight);
                if (historyWindowBase.IsVisible)
                {
                    historyWindowBase.Left = ret.Left;
                    historyWindowBase.Top = ret.Top;
                    historyWindowBase.Opacity = 1;
                }
            }
            catch
            {
                // Any failure while placing still makes the window visible at its CenterOwner
                // position.
                if (historyWindowBase != null)
                {
                    historyWindowBase.Opacity = 1;
                }
            }
        }

        private static void HistoryWindow_Closing(object sender, CancelEventArgs e)
        {
            SolverenNotification.UpdateNotificationsSeenStatus();
            SolverenNotification.UpdateImportNotificationsSeenStatus();
        }

        /// <summary>
        /// On mouse up, the HistoryWindow tool window of the owner returned by
        /// SetSolverenNotificationsWindowOrMainWindowAsOwner is brought to the foreground if it
        /// exists.
        /// </summary>
        private void NotificationBell_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            var owner = SolverenNotification.Default.SetSolverenNotificationsWindowOrMainWindowAsOwner();
            DentalToolWindowBase.BringToolWindowToForegroundIfExistsAndReturn(typeof(HistoryWindow), owner);
        }

        /// <summary>
        /// leftMostPosition gathers the smallest left edge for a box of the given width placed left
        /// of the bell's host window, and NaN means no value yet. For example, a host Left of 500
        /// and a width of 300 give 200, while a prior value of 150 is kept. Nothing changes when
        /// the host window is missing or hidden.
        /// </summary>
        public void do_LeftAnchorPositionCalculator(ref double leftMostPosition, double width)
        {
            Window win = Window.GetWindow(this);
            if (win != null && win.IsVisible)
            {
                if (double.IsNaN(leftMostPosition))
                {
                    //Take the position of the window hosting the bell
                    leftMostPosition = win.Left - width;
                }
                else
                {
                    leftMostPosition = Math.Min((win.Left - width), leftMostPosition);
                }
            }
        }
    }
}
