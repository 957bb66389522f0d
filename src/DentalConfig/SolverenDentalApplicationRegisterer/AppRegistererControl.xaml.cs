/*
 * Shows one checkbox per file extension and reflects whether each extension is mapped to the
 * current program group and executable, read through AppRegisterer. Each time the user toggles an
 * item, a per-item counter goes up. Apply uses those counters to pick which items to unregister or
 * register, then raises ButtonClicked. Cancel reloads the checked states from the mapping and also
 * raises ButtonClicked. The checked states are only meaningful once Extensions, ExecutablePath and
 * ProgramGroupName have all been set, because each refresh reads whatever values are current at
 * that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows;

namespace DentalConfig.SolverenDentalApplicationRegisterer
{
    /// <summary>
    /// Interaction logic for AppRegistererControl.xaml
    /// </summary>
    public partial class AppRegistererControl : UserControl
    {
        private ObservableCollection<ExtensionItem> _availableExtensionObjects;
        /// <summary>
        /// Counts toggles, not net changes, so an item checked and then unchecked again has a count
        /// of 2 and still counts as modified.
        /// </summary>
        public bool WasModifiedByUser
        {
            get
            {
                return
                    (from KeyValuePair<ExtensionItem, int> pair in _extensionItemClickCount
                     where pair.Value > 0
                     select pair).Count() > 0; 
            }
        }
        /// <summary>
        /// Holds one toggle counter per item. Nothing shown resets the counters after Apply or
        /// Cancel, so earlier toggles keep counting.
        /// </summary>
        private Dictionary<ExtensionItem, int> _extensionItemClickCount = new Dictionary<ExtensionItem, int>();

        /// <summary>
        /// The ContainsKey check is needed because the Extensions setter clears this table without
        /// seeding new items, so indexing an unseen item would throw KeyNotFoundException. Results
        /// follow the collection's order.
        /// </summary>
        private List<ExtensionItem> GetUserModifiedExtension()
        {
            return (from ExtensionItem item in _availableExtensionObjects
                    where _extensionItemClickCount.ContainsKey(item) && _extensionItemClickCount[item] > 0 
                    select item).ToList();
        }

        public ObservableCollection<ExtensionItem> AvailableExtensionObjects
        {
            get { return _availableExtensionObjects; }
            // The old collection is unsubscribed before it is replaced, so it can no longer change
            // IsHelperButtonVisible. Each item is seeded with a count of 0, and Dictionary.Add
            // throws ArgumentException if the same key appears twice.
            set 
            {
                _extensionItemClickCount.Clear();
                if (_availableExtensionObjects != null)
                {
                    _availableExtensionObjects.CollectionChanged -= _availableExtensionObjects_CollectionChanged;
                }
                _availableExtensionObjects = value;
                if (_availableExtensionObjects != null)
                {
                    foreach (var item in _availableExtensionObjects)
                    {
                        _extensionItemClickCount.Add(item, 0);
                    }
                }
                if (_availableExtensionObjects != null)
                {
                    _availableExtensionObjects.CollectionChanged += _availableExtensionObjects_CollectionChanged;
                }
            }
        }

        /// <summary>
        /// The button is visible only with more than two items, for example 3 items gives true and
        /// 2 gives false. The value is recalculated only when the collection changes, not when a
        /// new collection is assigned.
        /// </summary>
        void _availableExtensionObjects_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            IsHelperButtonVisible = _availableExtensionObjects.Count > 2;
        }

        public bool IsHelperButtonVisible
        {
            get { return (bool)GetValue(IsHelperButtonVisibleProperty); }
            set { SetValue(IsHelperButtonVisibleProperty, value); }
        }
        /// <summary>
        /// The property is registered through RegisterAttached but read and written like a normal
        /// instance property, and it starts as false.
        /// </summary>
        public static readonly DependencyProperty IsHelperButtonVisibleProperty  = DependencyProperty.RegisterAttached("IsHelperButtonVisible", typeof(bool), typeof(AppRegistererControl));

        public bool IsActionsPanelVisible
        {
            get { return (bool)GetValue(IsActionsPanelVisibleProperty); }
            set { SetValue(IsActionsPanelVisibleProperty, value); }
        }
        public static readonly DependencyProperty IsActionsPanelVisibleProperty = DependencyProperty.RegisterAttached("IsActionsPanelVisible", typeof(bool), typeof(AppRegistererControl));

        public event ButtonClickedEventHandler ButtonClicked;

        private IList<string> _extensions;
        public IList<string> Extensions
        {
            get { return _extensions;}
            // Relies on _availableExtensionObjects being non-null, which the parameterless
            // constructor guarantees. Clearing the collection raises CollectionChanged, so the
            // helper button visibility is recalculated. A null value leaves the list empty and
            // skips the refresh.
            set
            {
                _extensions = value;
                _availableExtensionObjects.Clear();
                _extensionItemClickCount.Clear();
                if (value != null)
                {
                    foreach (var ext in _extensions)
                    {
                        _availableExtensionObjects.Add(new ExtensionItem() { Name = ext });
                    }
                    UpdateCheckedState();
                }
            }
        }

        /// <summary>
        /// Returns the items that are checked right now, whether or not they have been applied.
        /// </summary>
        public IList<string> CheckedExtensionsNames
        {
            get
            {
                return (from o in AvailableExtensionObjects
                        where o.IsChecked
                        select o.Name).ToList();
            }
        }

        /// <summary>
        /// Overwrites any toggles the user has not applied with the mapping state for the current
        /// ProgramGroupName and ExecutablePath. Cancel relies on this to revert the list.
        /// </summary>
        private void UpdateCheckedState()
        {
            foreach (var ext in AvailableExtensionObjects)
            {
                bool ischecked = AppRegisterer.ContainsProgram2FileExtMapping(ext.Name, ProgramGroupName, ExecutablePath);
                ext.IsChecked = ischecked;
            }
        }

        private string _programGroupName = "";
        public string ProgramGroupName
        {
            get { return _programGroupName; }
            set
            {
                _programGroupName = value;
                UpdateCheckedState();
            }
        }

        public string ExecutablePath
        {
            get { return (string)GetValue(ExecutablePathProperty); }
            set { SetValue(ExecutablePathProperty, value); }
        }
        public static readonly DependencyProperty ExecutablePathProperty = DependencyProperty.RegisterAttached("ExecutablePath", typeof(string), typeof(AppRegistererControl));

        /// <summary>
        /// Constructor.
        /// </summary>
        public AppRegistererControl()
        {
            // This must run before any constructor that sets Extensions, because that setter
            // clears this collection.
            AvailableExtensionObjects = new ObservableCollection<ExtensionItem>();
            IsActionsPanelVisible = true;
            InitializeComponent();
            // Makes the XAML bindings resolve against this control's own properties.
            this.DataContext = this;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }
        
        /// <summary>
        /// Constructor for the default visibility - IsActionsPanelVisible true.
        /// </summary>
        public AppRegistererControl(List<string> extensions, string programGroupName, string executablePath)
            : this()
        {
            // ProgramGroupName is set last so that its refresh runs with ExecutablePath already
            // set. The refresh triggered by Extensions runs while ExecutablePath is still unset.
            Extensions = extensions;
            ExecutablePath = executablePath;
            ProgramGroupName = programGroupName;
        }

        /// <summary>
        /// Constructor for defining the visibility of the 'Apply'- and 'Cancel'-Button.
        /// </summary>
        public AppRegistererControl(List<string> extensions, string programGroupName, string executablePath, bool isActionsPanelVisible)
            : this()
        {
            Extensions = extensions;
            ExecutablePath = executablePath;
            ProgramGroupName = programGroupName;
            // Overrides the true value set by the parameterless constructor.
            IsActionsPanelVisible = isActionsPanelVisible;
        }

        /// <summary>
        /// Calls the apply command programatically.
        /// </summary>
        public void Apply(bool onlyIfModifiedByUser)
        {
            // Apply(true) with no toggles does nothing and raises no event. Apply(false) always
            // applies.
            if (onlyIfModifiedByUser && !WasModifiedByUser)
            {
                return;
            }
            // The handler does not use its sender or its arguments, so passing nulls is harmless.
            bApply_Click(null, null);
        }

        /// <summary>
        /// Calls the cancel command programatically.
        /// </summary>
        public void Cancel()
        {
            bCancel_Click(null, null);
        }

        /// <summary>
        /// Only toggled items are considered. For example, if the user checks A and unchecks B and
        /// leaves C alone, B is unregistered on its own and Register receives [A]. Register is
        /// called even when no item ended up checked.
        /// </summary>
        private void bApply_Click(object sender, RoutedEventArgs e)
        {
            List<string> checkedExtensions = new List<string>();
            List<string> uncheckedExtensions = new List<string>();
            bool changesApplied;

            foreach (var ei in GetUserModifiedExtension())
            {
                if (ei.IsChecked)
                {
                    checkedExtensions.Add(ei.Name);
                }
                else
                {
                    uncheckedExtensions.Add(ei.Name);
                    AppRegisterer.UnregisterSingle(ei.Name, ProgramGroupName);
                }
            }

            changesApplied = AppRegisterer.Register(checkedExtensions, ExecutablePath, ProgramGroupName);
            // ChangesApplied reflects only the result of Register, not the single unregistrations.
            OnButtonClicked(new AppRegistererEventArgs(AppRegistererButtons.Apply, changesApplied));
        }

        private void bCancel_Click(object sender, RoutedEventArgs e)
        {
            UpdateCheckedState();
            // Cancel always reports that no changes were applied. The toggle counters stay as they
            // are.
            OnButtonClicked(new AppRegistererEventArgs(AppRegistererButtons.Cancel, false));
        }

        /// <summary>
        /// Only items whose state actually changes are counted, so items that were already checked
        /// are not treated as modified.
        /// </summary>
        private void bSelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (ExtensionItem ei in AvailableExtensionObjects)
            {
                if (ei.IsChecked == false)
                {
                    ei.IsChecked = true;
                    UpdateModifiedExtensionsTable(ei);
                }
            }
        }

        private void bClearAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (ExtensionItem ei in AvailableExtensionObjects)
            {
                if (ei.IsChecked)
                {
                    ei.IsChecked = false;
                    UpdateModifiedExtensionsTable(ei);
                }
            }
        }

        protected void OnButtonClicked(AppRegistererEventArgs e)
        {
            if (ButtonClicked != null)
            {
                ButtonClicked.Invoke(e);
            }
        }

        /// <summary>
        /// Counts a toggle only when the sender is a CheckBox whose DataContext is an
        /// ExtensionItem. Any other sender is ignored.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox)
            {
                CheckBox checkBox = sender as CheckBox;
                if (checkBox.DataContext is ExtensionItem)
                {
                    UpdateModifiedExtensionsTable(checkBox.DataContext as ExtensionItem);
                }
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox)
            {
                CheckBox checkBox = sender as CheckBox;
                if (checkBox.DataContext is ExtensionItem)
                {
                    UpdateModifiedExtensionsTable(checkBox.DataContext as ExtensionItem);
                }
            }
        }

        /// <summary>
        /// Adds a counter for items that were never seeded, such as items created through the
        /// Extensions setter, and then increments it.
        /// </summary>
        private void UpdateModifiedExtensionsTable(ExtensionItem ei)
        {
            if (!_extensionItemClickCount.ContainsKey(ei))
            {
                _extensionItemClickCount.Add(ei, 0);
            }

            _extensionItemClickCount[ei]++;            
        }
    }

    /// <summary>
    /// Tells ButtonClicked subscribers which button caused the event and whether registration
    /// reported applied changes.
    /// </summary>
    public class AppRegistererEventArgs : EventArgs
    {
        public AppRegistererButtons ClickedButton { get; set; }
        public bool ChangesApplied { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public AppRegistererEventArgs(AppRegistererButtons clickedButton, bool changesApplied)
        {
            ClickedButton = clickedButton;
            ChangesApplied = changesApplied;
        }
    }
}
