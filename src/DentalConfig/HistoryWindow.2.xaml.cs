/*
 * Shows notification history in a grouped, newest-first, filterable list. When built with
 * acceptImportStatus true, it also adds a second tab that lists import notifications, filtered by
 * the import state stored in each item's Tag. The constructor wraps the SolverenNotification
 * collections in their default collection views, attaches the filter predicates and subscribes to
 * CollectionChanged. PopulateFilter then fills the combo boxes, whose SelectedIndex picks a case
 * in each predicate. Collection changes re-run the zero-state check, import changes also refresh
 * the bell badge and unseen count, and Dispose detaches both collection handlers.
 */
using DentalGUIHelper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace DentalConfig
{
    public partial class HistoryWindow : UserControl, INotifyPropertyChanged, IComponentConnector
    {
        /// <summary>
        /// Backing list for HistoryFilters; PopulateFilter replaces it with the four options whose
        /// order fixes the indices tested in FilterNotificationHistory.
        /// </summary>
        private List<HistoryFilter> _historyFilters = new();
        /// <summary>
        /// Default view over GetNotifications(); sorting, grouping and the filter predicate are
        /// attached to it in the constructor.
        /// </summary>
        private ICollectionView _notificationsCollectionView;
        /// <summary>
        /// Assigned only in import mode; otherwise it stays null, and
        /// ImportHistoryFilter_SelectionChanged, the only method that refreshes it, is never
        /// attached.
        /// </summary>
        private ICollectionView _importNotificationsCollectionView;
        /// <summary>
        /// Set in the constructor before PopulateFilter runs, because PopulateFilter reads it to
        /// decide whether to build the import filter list.
        /// </summary>
        private bool _importNotificationMode;
        private DependencyObject _historyWindowOwner;

        /// <summary>
        /// Counts import notifications whose Tag is a Dictionary&lt;string, object&gt; holding a
        /// bool false under "NotificationSeen"; e.g. tags {false}, {true} and no tag give 1. The
        /// getter recomputes on every read and raises nothing itself, so callers raise
        /// PropertyChanged after changes.
        /// </summary>
        public int SolverenNotificationImportBadgeCount
        {
            get
            {
                return SolverenNotification.ImportNotifications.Count(item =>
                {
                    if (item.Tag is Dictionary<string, object> dic)
                    {
                        if (dic.ContainsKey("NotificationSeen"))
                        {
                            // A value that is not a bool, such as the string "false", falls
                            // through and is counted as seen.
                            if (dic["NotificationSeen"] is bool seen)
                            {
                                return !seen;
                            }
                        }
                    }
                    return false;
                });
            }
        }

        /// <summary>
        /// acceptImportStatus decides whether the import tab, its view, its filter and its
        /// seen-status handling exist at all.
        /// </summary>
        public HistoryWindow(bool acceptImportStatus = false)
        {
            InitializeComponent();
            if (ConfigBase.ApplicationSettings.AutoStyleTextBlock)
            {
                // A resource reference rather than a fixed brush, so Foreground follows
                // "BlackBrush" if that resource is replaced later.
                SetResourceReference(ForegroundProperty, "BlackBrush");
            }
            // XAML bindings such as HistoryFilters and SolverenNotificationImportBadgeCount
            // resolve against this control.
            DataContext = this;
            // GetDefaultView returns the view WPF keeps for that collection, so the sort, grouping
            // and filter set below apply to that shared view.
            _notificationsCollectionView = CollectionViewSource.GetDefaultView(SolverenNotification.GetNotifications());
            _notificationsCollectionView.SortDescriptions.Add(new SortDescription("Timestamp", ListSortDirection.Descending));
            // Cleared first so grouping left on the default view from earlier use is not doubled.
            _notificationsCollectionView.GroupDescriptions.Clear();
            _notificationsCollectionView.GroupDescriptions.Add(new PropertyGroupDescription("SolverenNotificationEnvironment"));
            // The predicate only admits items for SelectedIndex 0 to 3, so what is shown depends
            // on the filter selection PopulateFilter sets later.
            _notificationsCollectionView.Filter = FilterNotificationHistory;
            _notificationsCollectionView.Refresh();
            HistoryListView.ItemsSource = _notificationsCollectionView;
            // Keeps the zero state in step with additions and removals; Dispose detaches this
            // handler.
            SolverenNotification.GetNotifications().CollectionChanged += Notification_CollectionChanged;
            // Both tabs stay collapsed unless import mode makes them visible below.
            NotificationsTab.Visibility = Visibility.Collapsed;
            ImportTab.Visibility = Visibility.Collapsed;
            if (acceptImportStatus)
            {
                _importNotificationMode = true;
                NotificationsTab.Visibility = Visibility.Visible;
                ImportTab.Visibility = Visibility.Visible;
                _importNotificationsCollectionView = CollectionViewSource.GetDefaultView(SolverenNotification.ImportNotifications);
                // Items are FrameworkElements, so "Name" is their element name, sorted descending.
                _importNotificationsCollectionView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Descending));
                _importNotificationsCollectionView.Filter = FilterImportNotificationHistory;
                _importNotificationsCollectionView.Refresh();
                SolverenNotification.ImportNotifications.CollectionChanged += ImportNotification_CollectionChanged;
                ImportNotificationHistoryListView.ItemsSource = _importNotificationsCollectionView;
                // Removing before adding ensures the handler is attached only once.
                NotificationTabControl.SelectionChanged -= HistoryWindowTab_SelectionChanged;
                NotificationTabControl.SelectionChanged += HistoryWindowTab_SelectionChanged;
                NotificationTabControl.SelectedIndex = 0;
            }
            else
            {
                SolverenNotification.UpdateNotificationsSeenStatus();
            }
            // Runs before PopulateFilter, so list and filter visibility are already set when the
            // first filter selection chooses its zero-state text.
            NotificationZeroStateCheck();
            PopulateFilter();
        }

        /// <summary>
        /// Each list is checked against its own collection count, including the import list while
        /// its tab is collapsed.
        /// </summary>
        private void NotificationZeroStateCheck()
        {
            if (SolverenNotification.GetNotifications().Count == 0)
            {
                ShowZeroState(true, false);
            }
            else
            {
                ShowZeroState(false, false);
            }

            if (SolverenNotification.ImportNotifications.Count == 0)
            {
                ShowZeroState(true, true);
            }
            else
            {
                ShowZeroState(false, true);
            }
        }

        /// <summary>
        /// Fetches the default view again, then updates zero state, badge and unseen count for the
        /// changed import collection.
        /// </summary>
        private void ImportNotification_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            _importNotificationsCollectionView = CollectionViewSource.GetDefaultView(SolverenNotification.ImportNotifications);
            NotificationZeroStateCheck();
            // The badge count depends on the import collection, so the bell and any binding to
            // SolverenNotificationImportBadgeCount are refreshed here.
            NotificationBell.InstanceBell.UpdateBadge();
            OnPropertyChanged(nameof(SolverenNotificationImportBadgeCount));
        }

        /// <summary>
        /// Regular notifications only need the zero-state check; the bell badge is not touched
        /// here.
        /// </summary>
        private void Notification_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            _notificationsCollectionView = CollectionViewSource.GetDefaultView(SolverenNotification.GetNotifications());
            NotificationZeroStateCheck();
        }

        /// <summary>
        /// showZeroState true collapses a list and its filter, false shows them; importZeroState
        /// chooses the import controls. E.g. (true, true) collapses
        /// ImportNotificationHistoryListView and ImportHistoryFilter.
        /// </summary>
        private void ShowZeroState(bool showZeroState = true, bool importZeroState = false)
        {
            if (importZeroState == false)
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
        /// Method used to determine which notification should be displayed depending on the selected notification filter history
        /// </summary>
        private bool FilterNotificationHistory(object obj)
        {
            // Items that are not Notification objects are always hidden.
            if (obj is Notification notification)
            {
                switch (HistoryFilter.SelectedIndex)
                {
                    case 0:
                        return true;
                    // Information option: shows items that are neither Warning nor Notification
                    // type and whose lower-cased title contains neither the translated "Warning"
                    // nor the translated "Error" word.
                    case 1:
                        if (!(notification.MessageType == Notification.NotificationType.Warning ||
                            notification.MessageType == Notification.NotificationType.Notification ||
                            notification.Title.ToLowerInvariant().Contains(ConfigBase.Translation["Warning"].ToLowerInvariant()) ||
                            notification.Title.ToLowerInvariant().Contains(ConfigBase.Translation["Error"].ToLowerInvariant()))
                            )
                        {
                            return true;
                        }
                        break;
                    // Warning option: matches by message type or by the translated "Warning" word
                    // in the title.
                    case 2:
                        if (notification.MessageType == Notification.NotificationType.Warning ||
                            notification.Title.ToLowerInvariant().Contains(ConfigBase.Translation["Warning"].ToLowerInvariant())
                            )
                        {
                            return true;
                        }
                        break;
                    // Error option: the Notification message type counts as an error here, as does
                    // a title containing the translated "Error" word.
                    case 3:
                        if (notification.MessageType == Notification.NotificationType.Notification ||
                            notification.Title.ToLowerInvariant().Contains(ConfigBase.Translation["Error"].ToLowerInvariant()))
                        {
                            return true;
                        }
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// Method used to determine which import notification should be displayed depending on the selected notification filter history
        /// </summary>
        private bool FilterImportNotificationHistory(object obj)
        {
            // Import items carry their state in a Tag dictionary under "ImportState"; a missing,
            // null or blank state hides the item even under "All".
            if (obj is FrameworkElement notification && notification != null)
            {
                var tagDic = notification.Tag as Dictionary<string, object>;
                string importState = "";
                if ((tagDic != null && tagDic.ContainsKey("ImportState")) && tagDic["ImportState"] != null)
                {
                    importState = tagDic["ImportState"]?.ToString();
                }
                if (string.IsNullOrWhiteSpace(importState))
                {
                    return false;
                }
                // Cases follow the importFilterList order in PopulateFilter: all, success, action
                // required, error.
                switch (ImportHistoryFilter.SelectedIndex)
                {
                    case 0:
                        return true;
                    case 1:
                        // Matching is a case-insensitive substring test against enum member names,
                        // so a state text of "success" matches ImportState.Success.
                        if (importState.ToLowerInvariant().Contains(nameof(ImportState.Success).ToLowerInvariant()))
                        {
                            return true;
                        }

                        break;
                    case 2:
                        // Any of the three states that need user follow-up falls under the
                        // action-required option.
                        if (importState.ToLowerInvariant().Contains(nameof(ImportState.OverwriteConfirmationRequired).ToLowerInvariant())
                            || importState.ToLowerInvariant().Contains(nameof(ImportState.DataTransferIncomplete).ToLowerInvariant())
                            || importState.ToLowerInvariant().Contains(nameof(ImportState.ConflictResolvingRequired).ToLowerInvariant()))
                        {
                            return true;
                        }
                        break;
                    case 3:
                        if (importState.ToLowerInvariant().Contains(nameof(ImportState.Error).ToLowerInvariant()))
                        {
                            return true;
                        }
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// After re-filtering, only an empty result sets zero-state text; a visible filter means
        /// notifications exist but none match, while a collapsed one means the collection is empty.
        /// </summary>
        private void HistoryFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _notificationsCollectionView.Refresh();
            if (!_notificationsCollectionView.Cast<object>().Any())
            {
                if (HistoryFilter.Visibility == Visibility.Visible)
                {
                    ZeroStateTitle.Text = ConfigBase.Translation["NoNotificationFilterResultTitle"];
                    ZeroStateSubtitle.Text = ConfigBase.Translation["NoNotificationFilterResultSubtitle"];
                }
                else
                {
                    ZeroStateTitle.Text = ConfigBase.Translation["NoNotificationTitle"];
                    ZeroStateSubtitle.Text = ConfigBase.Translation["NoNotificationText"];
                }
            }
        }

        /// <summary>
        /// Same logic as HistoryFilter_SelectionChanged, applied to the import view and its
        /// zero-state texts.
        /// </summary>
        private void ImportHistoryFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _importNotificationsCollectionView.Refresh();
            if (!_importNotificationsCollectionView.Cast<object>().Any())
            {
                if (ImportHistoryFilter.Visibility == Visibility.Visible)
                {
                    ImportZeroStateTitle.Text = ConfigBase.Translation["NoNotificationFilterResultTitle"];
                    ImportZeroStateSubtitle.Text = ConfigBase.Translation["NoNotificationFilterResultSubtitle"];
                }
                else
                {
                    ImportZeroStateTitle.Text = ConfigBase.Translation["NoNotificationTitle"];
                    ImportZeroStateSubtitle.Text = ConfigBase.Translation["NoNotificationText"];
                }
            }
        }

        /// <summary>
        /// Populate the filter list
        /// </summary>
        private void PopulateFilter()
        {
            // The "All" and error options are shared by both filter lists; each list's order must
            // match the switch cases in its predicate.
            var all = new HistoryFilter(ConfigBase.Translation["All"], null);

            var information = new HistoryFilter(ConfigBase.Translation["NotificationInfoFilterOption"], ConfigBase.Icon["Asterix.SolverenNotification"]);

            var warning = new HistoryFilter(ConfigBase.Translation["Warning"], ConfigBase.Icon["Exclamation.SolverenNotification.MaterialIcon"]);

            var error = new HistoryFilter(ConfigBase.Translation["Error"], ConfigBase.Icon["Error.SolverenNotification"]);

            List<HistoryFilter> filterList = new() { all, information, warning, error };
            HistoryFilters = filterList;
            HistoryFilter.ItemsSource = HistoryFilters;
            // Subscribed before SelectedIndex is set, so the initial selection refreshes the view
            // and sets the zero-state text.
            HistoryFilter.SelectionChanged += this.HistoryFilter_SelectionChanged;
            HistoryFilter.SelectedIndex = 0;

            // Outside import mode the import combo box gets no items and no handler.
            if (_importNotificationMode)
            {
                var success = new HistoryFilter(ConfigBase.Translation["Success"], ConfigBase.Icon["Check.Circle.MaterialIcon"]);

                var actionRequired = new HistoryFilter(ConfigBase.Translation["NotificationFilter.ActionRequired"], ConfigBase.Icon["Exclamation.SolverenNotification.MaterialIcon"]);

                List<HistoryFilter> importFilterList = new() { all, success, actionRequired, error };
                ImportHistoryFilter.ItemsSource = importFilterList;
                ImportHistoryFilter.SelectionChanged += this.ImportHistoryFilter_SelectionChanged;
                ImportHistoryFilter.SelectedIndex = 0;
            }
        }

        public List<HistoryFilter> HistoryFilters
        {
            get => _historyFilters;
            // CallerMemberName passes "HistoryFilters" to OnPropertyChanged.
            set { _historyFilters = value; this.OnPropertyChanged(); }
        }

        public DependencyObject HistoryWindowOwner
        {
            get => _historyWindowOwner;
            set { _historyWindowOwner = value; this.OnPropertyChanged(); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no argument, the compiler supplies the calling member's name.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Dispose the control
        /// </summary>
        public void Dispose()
        {
            // Detaches both collection handlers so the collections stop calling into this control.
            SolverenNotification.GetNotifications().CollectionChanged -= Notification_CollectionChanged;
            SolverenNotification.ImportNotifications.CollectionChanged -= ImportNotification_CollectionChanged;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Tab 0 marks regular notifications seen; any other tab marks import notifications seen
        /// and then refreshes the bell badge and the unseen import count binding.
        /// </summary>
        private void HistoryWindowTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (NotificationTabControl.SelectedIndex == 0)
            {
                SolverenNotification.UpdateNotificationsSeenStatus();
            }
            else
            {
                SolverenNotification.UpdateImportNotificationsSeenStatus();
                NotificationBell.InstanceBell.UpdateBadge();
                OnPropertyChanged(nameof(SolverenNotificationImportBadgeCount));
            }
        }
    }

}
