/*
 * Shows the notification history, and optionally a second tab of import results, as filtered and
 * sorted views over two static collections held by SolverenNotification. The constructor builds
 * the default collection views with sort order, grouping and filter predicates, binds them to the
 * list views, subscribes to collection changes, and then fills the filter selectors, whose
 * selection events refresh the views. Collection changes and tab switches re-run the zero-state
 * check, mark notifications as seen and raise the unseen import badge count for bindings. Dispose
 * detaches the handlers and filters this instance attached, so the shared collections stop
 * referring to it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using DentalGUIHelper;
using EnumerableExtensions;
using QRCoder;
using File = System.IO.File;

namespace DentalConfig
{
    /// <summary>
    /// Interaction logic for HistoryWindow.xaml
    /// </summary>
    public partial class HistoryWindow : UserControl, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Default views over the static collections. WPF hands out one default view per source
        /// collection, so other code reading the same view sees the sort order, grouping and filter
        /// set here. The import view stays null unless the window was built in import mode.
        /// </summary>
        private ICollectionView _notificationsCollectionView;
        private ICollectionView _importNotificationsCollectionView;
        /// <summary>
        /// Set once in the constructor. PopulateFilter reads it to decide whether the import filter
        /// selector gets any entries.
        /// </summary>
        private bool _importNotificationMode;
        private DependencyObject _historyWindowOwner;

        /// <summary>
        /// Starts at 0 and becomes 1 on the first Dispose call. It is an int so that
        /// Interlocked.Exchange can flip it atomically.
        /// </summary>
        private int _disposed;

        /// <summary>
        /// Counts import notifications whose Tag is a dictionary holding a bool false under
        /// NotificationSeen. Items without a dictionary Tag, without the key or with a non-bool
        /// value are not counted. The count is recomputed on every read, so callers raise
        /// PropertyChanged for it after the seen flags change.
        /// </summary>
        public int SolverenNotificationImportBadgeCount
        {
            get
            {
                return
                    DentalGUIHelper.SolverenNotification.ImportNotifications.Count(item =>
                    {
                        if (item.Tag is Dictionary<string, object> tagDictionary && tagDictionary.ContainsKey("NotificationSeen"))
                        {
                            if (tagDictionary["NotificationSeen"] is bool seen)
                            {
                                return seen is not true;
                            }
                        }

                        return false;
                    }
                  );
            }
        }

        public string SoftwareVersionDisplayString => ConfigBase.ApplicationSettings.SolverenNotificationSoftwareVersionTitle;

        private List<HistoryFilter> _historyFilters = new List<HistoryFilter>();

        /// <summary>
        /// With acceptImportStatus set, both tabs become visible and the import view is wired.
        /// Otherwise both tabs stay collapsed, only the regular history is used, and its
        /// notifications are marked seen at once.
        /// </summary>
        public HistoryWindow(bool acceptImportStatus = false)
        {
            InitializeComponent();

            if (ConfigBase.ApplicationSettings.AutoStyleTextBlock)
            {
                SetResourceReference(ForegroundProperty, "BlackBrush");
            }

            DataContext = this;

            // Sort order, grouping and filter are set before the view becomes the ItemsSource, so
            // the list first renders in its final shape. Grouping by
            // SolverenNotificationEnvironment produces the CollectionViewGroup values that the
            // environment converters receive.
            _notificationsCollectionView = CollectionViewSource.GetDefaultView(DentalGUIHelper.SolverenNotification.HistoryWindowNotificationCollection);

            _notificationsCollectionView.SortDescriptions.Clear();
            _notificationsCollectionView.SortDescriptions.Add(
                new SortDescription("Timestamp", ListSortDirection.Descending));

            _notificationsCollectionView.GroupDescriptions.Clear();
            _notificationsCollectionView.GroupDescriptions.Add(
                new PropertyGroupDescription("SolverenNotificationEnvironment"));

            // The predicate reads HistoryFilter.SelectedIndex. Until PopulateFilter selects an
            // entry, any index outside 0 to 3 makes it hide every item.
            _notificationsCollectionView.Filter = FilterNotificationHistory;

            _notificationsCollectionView.Refresh();

            HistoryListView.ItemsSource = _notificationsCollectionView;

            // The static collection holds on to this handler until Dispose removes it.
            DentalGUIHelper.SolverenNotification.HistoryWindowNotificationCollection.CollectionChanged += Notification_CollectionChanged;

            //Hide Tabs at first and decide what we show later on
            NotificationsTab.Visibility = Visibility.Collapsed;
            ImportTab.Visibility = Visibility.Collapsed;

            if (acceptImportStatus)
            {
                _importNotificationMode = true;

                NotificationsTab.Visibility = Visibility.Visible;
                ImportTab.Visibility = Visibility.Visible;

                _importNotificationsCollectionView = CollectionViewSource.GetDefaultView(DentalGUIHelper.SolverenNotification.ImportNotifications);

                _importNotificationsCollectionView.SortDescriptions.Clear();
                _importNotificationsCollectionView.SortDescriptions.Add(
                    new SortDescription("Name", ListSortDirection.Descending));

                _importNotificationsCollectionView.Filter = FilterImportNotificationHistory;

                _importNotificationsCollectionView.Refresh();

                DentalGUIHelper.SolverenNotification.ImportNotifications.CollectionChanged += ImportNotification_CollectionChanged;

                ImportNotificationHistoryListView.ItemsSource = _importNotificationsCollectionView;
                // Removing the handler before adding it keeps a single subscription even if it was
                // already attached.
                NotificationTabControl.SelectionChanged -= HistoryWindowTab_SelectionChanged;
                NotificationTabControl.SelectionChanged += HistoryWindowTab_SelectionChanged;

                // When this changes the index, selecting the first tab goes through
                // HistoryWindowTab_SelectionChanged and marks regular notifications as seen, as
                // the else branch does directly.
                NotificationTabControl.SelectedIndex = 0;
            }
            else
            {
                DentalGUIHelper.SolverenNotification.UpdateNotificationsSeenStatus();
            }

            // Runs after all the wiring, so both list views and both selectors start hidden or
            // shown according to whether their collections hold anything.
            NotificationZeroStateCheck();

            PopulateFilter();
        }

        /// <summary>
        /// Collapses a list and its filter selector when the source collection is empty and shows
        /// them otherwise, checking the regular and the import collection separately. It tests the
        /// raw collections, not the filtered views, so a filter that matches nothing leaves the
        /// list visible.
        /// </summary>
        private void NotificationZeroStateCheck()
        {
            if(!DentalGUIHelper.SolverenNotification.HistoryWindowNotificationCollection.Any())
            {
                ShowZeroState(true);
            } else
            {
                ShowZeroState(false);
            }

            // Also runs outside import mode, where it only toggles controls inside a tab that
            // stays collapsed.
            if (!DentalGUIHelper.SolverenNotification.ImportNotifications.Any())
            {
                ShowZeroState(true, true);
            }
            else
            {
                ShowZeroState(false, true);
            }
        }

        /// <summary>
        /// Fetches the default view again, which WPF returns as the same instance for that
        /// collection. It then re-runs the zero-state check and pushes the changed unseen count to
        /// the bell badges and to bindings of SolverenNotificationImportBadgeCount.
        /// </summary>
        private void ImportNotification_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _importNotificationsCollectionView = CollectionViewSource.GetDefaultView(DentalGUIHelper.SolverenNotification.ImportNotifications);

            NotificationZeroStateCheck();

            DentalGUIHelper.NotificationBell.UpdateAllBadges();

            OnPropertyChanged(nameof(SolverenNotificationImportBadgeCount));
        }

        private void Notification_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _notificationsCollectionView = CollectionViewSource.GetDefaultView(DentalGUIHelper.SolverenNotification.HistoryWindowNotificationCollection);

            NotificationZeroStateCheck();
        }

        /// <summary>
        /// importZeroState picks which pair of controls to toggle: false for the history list and
        /// its filter, true for the import list and its filter.
        /// </summary>
        private void ShowZeroState(bool showZeroState = true, bool importZeroState = false)
        {
            if (!importZeroState)
            {
                if (showZeroState)
                {
                    HistoryListView.Visibility = Visibility.Collapsed;
                    HistoryFilter.Visibility = Visibility.Collapsed;
                }
                else
                {
                    HistoryListView.Visibility = Visibility.Visible;
                    HistoryFilter.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (showZeroState)
                {
                    ImportNotificationHistoryListView.Visibility = Visibility.Collapsed;
                    ImportHistoryFilter.Visibility = Visibility.Collapsed;
                }
                else
                {
                    ImportNotificationHistoryListView.Visibility = Visibility.Visible;
                    ImportHistoryFilter.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Filter predicate for the regular history. Index 0 passes every Notification. Indexes 1
        /// to 3 classify by MessageType first, then fall back to a case-insensitive search of the
        /// title for the translated words for Warning and Error. Example: a notification whose type
        /// is neither Warning nor Error, but whose title contains the translated Error word, is
        /// hidden under Info and shown under Error. Items that are not Notifications, and any other
        /// index, are hidden.
        /// </summary>
        private bool FilterNotificationHistory(object obj)
        {
            Notification notification = obj as Notification;
            if (notification == null)
            {
                return false;
            }

            switch (HistoryFilter.SelectedIndex)
            {
                case 0://All
                    {
                        return true;
                    }
                case 1://Info
                    {
                        switch(notification.MessageType)
                        {
                            case Notification.NotificationType.Warning:
                            case Notification.NotificationType.Error:
                                return false;
                            default:
                                break;
                        }

                        // The title is checked as well as the type, so Info also excludes items
                        // typed otherwise but titled as warnings or errors.
                        if(notification.Title.ToLowerInvariant().Contains(ConfigBase.Translation["Warning"].ToLowerInvariant()) ||
                           notification.Title.ToLowerInvariant().Contains(ConfigBase.Translation["Error"].ToLowerInvariant()))
                        {
                            return false;
                        }

                        return true;
                    }
                case 2://Warning
                    {
                        switch(notification.MessageType)
                        {
                            case Notification.NotificationType.Warning:
                                return true;
                            default:
                                break;
                        }

                        if (notification.Title.ToLowerInvariant().Contains(ConfigBase.Translation["Warning"].ToLowerInvariant()))
                        {
                            return true;
                        }

                        break;
                    }
                case 3://Error
                    {
                        switch(notification.MessageType)
                        {
                            case Notification.NotificationType.Error:
                                return true;
                            default:
                                break;
                        }

                        if (notification.Title.ToLowerInvariant().Contains(ConfigBase.Translation["Error"].ToLowerInvariant()))
                        {
                            return true;
                        }

                        break;
                    }
            }

            return false;
        }

        /// <summary>
        /// Filter predicate for import results, driven by the ImportState entry in each element's
        /// Tag dictionary and matched case-insensitively by substring. An element without a Tag
        /// dictionary, or with a missing, null or blank state, is hidden even under All. Example: a
        /// state of OverwriteConfirmationRequired lowercases to overwriteconfirmationrequired and
        /// passes under index 2, while a state containing error passes under index 3.
        /// </summary>
        private bool FilterImportNotificationHistory(object obj)
        {
            FrameworkElement notification = obj as FrameworkElement;
            if (notification == null)
            {
                return false;
            }

            Dictionary<string, object> notificationInfo = notification.Tag as Dictionary<string, object>;

            string importState = "";

            if (notificationInfo != null && notificationInfo.ContainsKey("ImportState") && notificationInfo["ImportState"] != null)
            {
                importState = notificationInfo["ImportState"].ToString();
            }

            if (string.IsNullOrWhiteSpace(importState))
            {
                return false;
            }

            switch (ImportHistoryFilter.SelectedIndex)
            {
                case 0://All
                    {
                        return true;
                    }
                case 1://Success
                    {
                        if (importState.ToLowerInvariant().Contains("success"))
                        {
                            return true;
                        }

                        break;
                    }
                case 2://ActionRequired
                    {
                        if (importState.ToLowerInvariant().Contains("overwriteconfirmationrequired") ||
                            importState.ToLowerInvariant().Contains("datatransferincomplete") ||
                            importState.ToLowerInvariant().Contains("conflictresolvingrequired"))
                        {
                            return true;
                        }

                        break;
                    }
                case 3://Error
                    {
                        if (importState.ToLowerInvariant().Contains("error"))
                        {
                            return true;
                        }

                        break;
                    }
            }

            return false;
        }

        /// <summary>
        /// Refreshes the filtered view. When nothing remains, the zero-state texts say either that
        /// the filter has no match or that no notifications exist. The first case applies when the
        /// selector is visible, meaning the collection holds items; the second when the zero-state
        /// check has collapsed the selector.
        /// </summary>
        private void HistoryFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _notificationsCollectionView.Refresh();

            if (!_notificationsCollectionView.Cast<object>().Any())
            {
                if(HistoryFilter.Visibility == Visibility.Visible)
                {
                    ZeroStateTitle.Text = ConfigBase.Translation["NoNotificationFilterResultTitle"];
                    ZeroStateSubtitle.Text = ConfigBase.Translation["NoNotificationFilterResultSubtitle"];
                } else
                {
                    ZeroStateTitle.Text = ConfigBase.Translation["NoNotificationTitle"];
                    ZeroStateSubtitle.Text = ConfigBase.Translation["NoNotificationText"];
                }
            }
        }

        /// <summary>
        /// Does the same as HistoryFilter_SelectionChanged, for the import list and its zero-state
        /// texts.
        /// </summary>
        private void ImportHistoryFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _importNotificationsCollectionView.Refresh();

            if (!_importNotificationsCollectionView.Cast<object>().Any())
            {
                if(ImportHistoryFilter.Visibility == Visibility.Visible)
                {
                    ImportZeroStateTitle.Text = ConfigBase.Translation["NoNotificationFilterResultTitle"];
                    ImportZeroStateSubtitle.Text = ConfigBase.Translation["NoNotificationFilterResultSubtitle"];
                } else
                {
                    ImportZeroStateTitle.Text = ConfigBase.Translation["NoNotificationTitle"];
                    ImportZeroStateSubtitle.Text = ConfigBase.Translation["NoNotificationText"];
                }
            }
        }

        /// <summary>
        /// The order of entries must match the index cases in FilterNotificationHistory (All, Info,
        /// Warning, Error) and FilterImportNotificationHistory (All, Success, ActionRequired,
        /// Error). Reordering a list changes which filter a selection applies. The All entry has no
        /// icon, so its HasIcon stays false. The all and error objects are shared by both lists.
        /// </summary>
        private void PopulateFilter()
        {
            HistoryFilter all = new HistoryFilter(ConfigBase.Translation["All"]);
            HistoryFilter info = new HistoryFilter(ConfigBase.Translation["NotificationInfoFilterOption"], ConfigBase.Icon["Asterix.SolverenNotification"]);
            HistoryFilter warning = new HistoryFilter(ConfigBase.Translation["Warning"], ConfigBase.Icon["Exclamation.SolverenNotification.MaterialIcon"]);
            HistoryFilter error = new HistoryFilter(ConfigBase.Translation["Error"], ConfigBase.Icon["Error.SolverenNotification"]);

            HistoryFilters = new List<HistoryFilter>() { all, info, warning, error };

            HistoryFilter.ItemsSource = HistoryFilters;

            // Subscribing before setting the index means that, when the assignment changes the
            // selection, the handler runs and refreshes the view under All.
            HistoryFilter.SelectionChanged += HistoryFilter_SelectionChanged;
            HistoryFilter.SelectedIndex = 0;//All Items

            if (_importNotificationMode)
            {
                HistoryFilter success = new HistoryFilter(ConfigBase.Translation["Success"], ConfigBase.Icon["Check.Circle.MaterialIcon"]);
                HistoryFilter actionRequired = new HistoryFilter(ConfigBase.Translation["NotificationFilter.ActionRequired"], ConfigBase.Icon["Exclamation.SolverenNotification.MaterialIcon"]);

                List<HistoryFilter> importHistoryFilters = new List<HistoryFilter>() { all, success, actionRequired, error };

                ImportHistoryFilter.ItemsSource = importHistoryFilters;

                ImportHistoryFilter.SelectionChanged += ImportHistoryFilter_SelectionChanged;
                ImportHistoryFilter.SelectedIndex = 0;//All Items
            }
        }

        /// <summary>
        /// Raises PropertyChanged so that bindings pick up a replaced list instance.
        /// </summary>
        public List<HistoryFilter> HistoryFilters
        {
            get { return _historyFilters; }
            set
            {
                _historyFilters = value;
                OnPropertyChanged(nameof(HistoryFilters));
            }
        }

        public DependencyObject HistoryWindowOwner
        {
            get { return _historyWindowOwner; }
            set { _historyWindowOwner = value; OnPropertyChanged(nameof(HistoryWindowOwner)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Only the first call does any work: Interlocked.Exchange returns the previous flag, so
        /// repeated or concurrent calls return at once. Handlers are removed from the static
        /// collections because they would otherwise keep referring to this window. Any exception
        /// inside the try block is wrapped and passed to ErrorReporting instead of escaping
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) != 0)
            {
                return;
            }

            try
            {
                HistoryFilter.SelectionChanged -= HistoryFilter_SelectionChanged;
                ImportHistoryFilter.SelectionChanged -= ImportHistoryFilter_SelectionChanged;
                NotificationTabControl.SelectionChanged -= HistoryWindowTab_SelectionChanged;

                DentalGUIHelper.SolverenNotification.HistoryWindowNotificationCollection.CollectionChanged -= Notification_CollectionChanged;
                // The import collection is unsubscribed only when it exists.
                if (DentalGUIHelper.SolverenNotification.ImportNotifications != null)
                {
                    DentalGUIHelper.SolverenNotification.ImportNotifications.CollectionChanged -= ImportNotification_CollectionChanged;
                }

                HistoryListView.ItemsSource = null;
                ImportNotificationHistoryListView.ItemsSource = null;
                HistoryFilter.ItemsSource = null;
                ImportHistoryFilter.ItemsSource = null;

                // Default views are shared per collection, so a filter is cleared only when its
                // delegate targets this instance. A filter set by another instance is left in
                // place.
                ClearFilterIfOwnedByThisWindow(_notificationsCollectionView);
                ClearFilterIfOwnedByThisWindow(_importNotificationsCollectionView);

                HistoryWindowOwner = null;

                _notificationsCollectionView = null;
                _importNotificationsCollectionView = null;
            }
            catch (Exception e)
            {
                ErrorReporting.HandleException(new Exception("HistoryWindowDisposeFailed", e), true);
            }
        }

        private void ClearFilterIfOwnedByThisWindow(ICollectionView view)
        {
            if (view != null)
            {
                if (view.Filter?.Target == this)
                {
                    view.Filter = null;
                }
            }
        }

        /// <summary>
        /// Marks the selected tab's items as seen. Index 0 handles regular notifications; any other
        /// index handles imports, then refreshes the bell badges and the binding for the unseen
        /// import count.
        /// </summary>
        private void HistoryWindowTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (NotificationTabControl.SelectedIndex == 0)
            {
                DentalGUIHelper.SolverenNotification.UpdateNotificationsSeenStatus();
            }
            else
            {
                DentalGUIHelper.SolverenNotification.UpdateImportNotificationsSeenStatus();

                DentalGUIHelper.NotificationBell.UpdateAllBadges();

                OnPropertyChanged(nameof(SolverenNotificationImportBadgeCount));
            }
        }

        /// <summary>
        /// When a history bubble loads, the command list of its notification is filtered to drop
        /// actions flagged HideInHistoryWindow, and the result is assigned back to
        /// NotificationCommands.
        /// </summary>
        private void SolverenNotificationBubble_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is SolverenNotificationBubble notificationBubble)
            {
                if (notificationBubble.DataContext is Notification notification)
                {
                    if (!notification.NotificationCommands.IsNullOrEmpty())
                    {
                        List<SolverenNotificationAction> actionCollection = notification.NotificationCommands;
                        actionCollection.RemoveAll(item => item.HideInHistoryWindow);
                        notification.NotificationCommands = actionCollection;
                    }
                }
            }
        }
    } //end class HistoryWindow
}//end namespace DentalConfig
