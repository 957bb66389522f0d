/*
 * Shows a dialog that adds a list of selectable options, and optionally a set of checkboxes, to
 * the multi-button message box it inherits from. Every constructor ends in
 * ConfigureMultiMessageBoxWithOptionsWindow, which builds the list and checkboxes from the
 * settings object, subscribes the handlers and inserts the controls into ItemContainer. The
 * selection, load and collection-change handlers then keep preselected items, automation ids and
 * the enabled state of buttons that need a selection up to date. When a button is pressed,
 * OnButtonClicked copies the list selection into SelectedOption/SelectedOptions and the checkbox
 * states into _selectedBooleans. It returns false when the pressed button needs a selection and
 * nothing is selected.
 */
using DentalGUIHelper;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;



namespace DentalConfig
{
    /// <summary>
    /// Generic over the option type T; OnButtonClicked treats T = ListBoxItem specially by wrapping
    /// selected values instead of casting them.
    /// </summary>
    public class MultiMessageBoxWithOptionsWindow<T> : MultiMessageBoxWindow
    {
        private ListView _optionSelector;
        /// <summary>
        /// Stays null unless at least one checkbox text was passed, so null means "no checkboxes"
        /// throughout the class.
        /// </summary>
        private List<CheckBox> _booleanOptionSelector;
        private GroupBox _gb;
        public T SelectedOption;
        public List<T> SelectedOptions;
        /// <summary>
        /// Filled only in OnButtonClicked, one entry per checkbox in creation order; an unchecked
        /// or indeterminate box yields false.
        /// </summary>
        public List<bool> _selectedBooleans;
        /// <summary>
        /// Ids of the buttons that must not complete the dialog without a selected option; taken
        /// from the settings' MessageBoxButtonIdsRequiringUserSelection.
        /// </summary>
        private List<int> _optionSelectionRequiredChecker;
        private List<T> Options { get;set; }
        private MultiMessageBoxOptionsSettings<T> _optionSettings;

        public MultiMessageBoxWithOptionsWindow(string title, string description, string iconKeyword, List<MultiMessageBoxItemData> selectionKeywords, MultiMessageBoxOptionsSettings<T> optionSettings, List<string> boolCheckboxes = null):base(title, description, selectionKeywords, MessageBoxImage.None)
        {
            // The base constructor was given MessageBoxImage.None, so the icon here comes only
            // from the keyword lookup.
            messageIcon.Source = ConfigBase.Icon[iconKeyword];
            ConfigureMultiMessageBoxWithOptionsWindow(optionSettings, boolCheckboxes);
        }

        public MultiMessageBoxWithOptionsWindow(string title, string description, List<string> selectionKeywords, MultiMessageBoxOptionsSettings<T> optionSettings, List<string> boolCheckboxes = null) : base(title, description, selectionKeywords)
        {
            ConfigureMultiMessageBoxWithOptionsWindow(optionSettings, boolCheckboxes);
        }

        /// <summary>
        /// Must run after the base constructor, because it inserts into ItemContainer and looks up
        /// buttons and styles that the base window provides.
        /// </summary>
        private void ConfigureMultiMessageBoxWithOptionsWindow(MultiMessageBoxOptionsSettings<T> optionSettings, List<string> boolCheckboxes = null)
        {
            _optionSettings = optionSettings;
            Options = optionSettings.Options;
            _optionSelectionRequiredChecker = optionSettings.MessageBoxButtonIdsRequiringUserSelection;

            // An empty list behaves like null: no checkbox is created and _booleanOptionSelector
            // stays null.
            if (boolCheckboxes != null)
            {
                var i = 0;
                foreach (var boolCheckboxText in boolCheckboxes)
                {
                    CheckBox cb = new CheckBox();
                    cb.IsEnabled = true;
                    // Checkboxes start checked, so the value recorded for an untouched box is
                    // true.
                    cb.IsChecked = true;
                    cb.Content = boolCheckboxText;
                    cb.ToolTip = boolCheckboxText;
                    cb.FontSize = 11;
                    cb.Margin = new System.Windows.Thickness(0, 0, 0, 10);
                    cb.Unchecked += cb_Unchecked;
                    cb.Checked += cb_Checked;
                    if (_booleanOptionSelector == null)
                    {
                        _booleanOptionSelector = new List<CheckBox>();
                    }

                    if (_selectedBooleans==null)
                    {
                        _selectedBooleans = new List<bool>();
                    }

                    _booleanOptionSelector.Add(cb);
                    // A checkbox with empty text is hidden but keeps its layout space, still
                    // counts in checkedChanged and still produces an entry in _selectedBooleans.
                    if (boolCheckboxText == "")
                    {
                        cb.Visibility = Visibility.Hidden;
                    }

                    // A fresh copy per iteration is captured by the Loaded lambda; capturing i
                    // itself would give every checkbox the final count, e.g. "3" for three boxes.
                    var checkboxIndex = i;
                    cb.Loaded += (o, e) =>
                    {
                        Binding myBinding = new Binding();
                        myBinding.RelativeSource = RelativeSource.Self;
                        myBinding.Converter = new ControlToParentWindowNameConverter();
                        myBinding.ConverterParameter = ".Checkbox" + checkboxIndex;
                        cb.SetBinding(AutomationProperties.AutomationIdProperty, myBinding);
                    };

                    i++;
                }
            }

            //Create option Container
            _optionSelector = new ListView();

            #region optionSelection related subscriptions
            ((INotifyCollectionChanged)_optionSelector.Items).CollectionChanged -= OptionSelector_CollectionChanged;
            ((INotifyCollectionChanged)_optionSelector.Items).CollectionChanged += OptionSelector_CollectionChanged;
            // Removing before adding keeps exactly one subscription per handler; removing a
            // handler that was never added does nothing.
            _optionSelector.Loaded -= OptionSelector_Loaded;
            _optionSelector.Loaded += OptionSelector_Loaded;
            _optionSelector.PreviewMouseLeftButtonDown -= _optionSelector_PreviewMouseLeftButtonDown;
            _optionSelector.PreviewMouseLeftButtonDown += _optionSelector_PreviewMouseLeftButtonDown;
            _optionSelector.PreviewKeyDown -= _optionSelector_PreviewKeyDown;
            _optionSelector.PreviewKeyDown += _optionSelector_PreviewKeyDown;
            #endregion
            
            // A supplied GridView gets the "GridView" style and anything else gets a PlainView; if
            // the style resource is not found, the ListView keeps its default style.
            if (_optionSettings.UseThisGridViewInsteadOfPlainView != null)
            {
                var gridViewStyle = this.TryFindResource("GridView") as Style;
                if (gridViewStyle != null)
                {
                    _optionSelector.Style = gridViewStyle;
                }

                _optionSelector.View = _optionSettings.UseThisGridViewInsteadOfPlainView;
            }
            else
            {
                var listviewStyle = this.TryFindResource("PlainView") as Style;
                if (listviewStyle != null)
                {
                    _optionSelector.Style = listviewStyle;
                }
                _optionSelector.View = new PlainView();
            }

            if (_optionSettings.HorizontalScrollBarVisibilityOfParentScrollViewer != null)
            {
                ScrollViewer.SetHorizontalScrollBarVisibility(_optionSelector,
                    _optionSettings.HorizontalScrollBarVisibilityOfParentScrollViewer.Value);
            }

            if (_optionSettings.VerticalScrollBarVisibilityOfParentScrollViewer != null)
            {
                ScrollViewer.SetVerticalScrollBarVisibility(_optionSelector, _optionSettings.VerticalScrollBarVisibilityOfParentScrollViewer.Value);
            }

            if ((optionSettings.ItemPresentationTemplate != null))
            {
                _optionSelector.ItemTemplate = optionSettings.ItemPresentationTemplate;
            }

            _gb = new GroupBox();

            _gb.Header = ConfigBase.Translation[optionSettings.OptionHeader];
            _gb.Content = _optionSelector;
            _gb.Margin = new Thickness(0, 20, 0, 20);
            // A ListViewStyle overrides any style set above and shows only the options that are
            // strings, so non-string options are dropped from display. The immediate call sets the
            // required buttons' enabled state before the user has selected anything.
            if (optionSettings.ListViewStyle != null)
            {
                _optionSelector.Style = optionSettings.ListViewStyle;
                _optionSelector.ItemsSource = Options.OfType<string>();
                _optionSelector.SelectionChanged -= ListBoxButton_SelectionChanged;
                _optionSelector.SelectionChanged += ListBoxButton_SelectionChanged;
                ListBoxButton_SelectionChanged(_optionSelector, null);

                // A translated header that is blank switches to the header-less group box style.
                if (String.IsNullOrWhiteSpace(_gb.Header.ToString()))
                    _gb.Style = TryFindResource("NoHeaderItemGroupBox") as Style;
            }
            else
            {
                _optionSelector.ItemsSource = Options;
            }

            if (_optionSettings.ItemsPanelTemplate != null)
            {
                _optionSelector.ItemsPanel = _optionSettings.ItemsPanelTemplate;
            }

            if (_optionSettings.ItemContainerStyle != null)
            {
                _optionSelector.ItemContainerStyle = _optionSettings.ItemContainerStyle;
            }

            if (_optionSettings.AllowPixelUnitScrolling != null)
            {
                // CanContentScroll false makes the ScrollViewer scroll by pixels rather than by
                // whole items, so true in the settings turns item scrolling off.
                ScrollViewer.SetCanContentScroll(_optionSelector, !_optionSettings.AllowPixelUnitScrolling.GetValueOrDefault());
            }
            

            // The group box is inserted only when there are no checkboxes; with checkboxes, only
            // the checkboxes are added to ItemContainer.
            int insertIndex = 0;
            if (_booleanOptionSelector == null)
            {
                ItemContainer.Children.Insert(insertIndex, _gb);
                insertIndex++;
            }
            // insertIndex is still 0 here, so every checkbox is inserted at the front. They appear in
            // reverse order of boolCheckboxes.
            if (_booleanOptionSelector != null)
            {
                foreach (var b in _booleanOptionSelector)
                {
                    ItemContainer.Children.Insert(insertIndex, b);
                }
            }
            
            //Set Name/Automationid Database-Wide
            VisualTreeConfigurator.Walk(this);

            // In presentation-only mode no selection mode is set and neither the selection nor the
            // double-click handler is attached. SelectAll runs before the SelectionChanged
            // subscription, so it does not trigger the last-item rule below.
            if (!optionSettings.PresentationOnly)
            {
                _optionSelector.SelectionMode = optionSettings.AllowMultipleSelection ? SelectionMode.Multiple : SelectionMode.Single;
                if (optionSettings.DefaultSelectAll)
                {
                    _optionSelector.SelectAll();
                }
                _optionSelector.SelectionChanged += _optionSelector_SelectionChanged;
                _optionSelector.MouseDoubleClick += _optionSelector_MouseDoubleClick;
            }
            // Default value, window state and button states are applied only after the window has
            // rendered.
            ContentRendered+=MultiMessageBoxWithOptionsWindow_ContentRendered;
        }

        /// <summary>
        /// With LockSelection, every key except Tab is swallowed, so focus can still leave the list
        /// but the keyboard cannot change the selection.
        /// </summary>
        private void _optionSelector_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (_optionSettings.LockSelection && e.Key != Key.Tab)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Only presses over the items area are swallowed, so with LockSelection the rest of the
        /// list, such as its scroll bars, still reacts to the mouse.
        /// </summary>
        private void _optionSelector_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_optionSettings.LockSelection)
            {
                var listBox = sender as ItemsControl;
                if (listBox != null)
                {
                    var itemsPresenter = listBox.FindChild<ItemsPresenter>();
                    if (itemsPresenter != null && itemsPresenter.IsMouseOver)
                    {
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Item containers do not exist before the list is loaded, so automation ids are deferred
        /// to Loaded. Once loaded, a change in items reapplies both preselection and ids at once.
        /// </summary>
        private void OptionSelector_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!_optionSelector.IsLoaded)
            {
                _optionSelector.Loaded -= OptionSelectorSetAutomationIds_Loaded;
                _optionSelector.Loaded += OptionSelectorSetAutomationIds_Loaded;
            }
            else
            {
                SelectPreselectedItems();
                OptionSelectorSetAutomationIds();
            }
        }

        private void OptionSelectorSetAutomationIds_Loaded(object sender, RoutedEventArgs e)
        {
            OptionSelectorSetAutomationIds();
        }

        /// <summary>
        /// The base id comes from the binding converter with the ".OptionSelector" suffix and is
        /// read back from the helper property. If it resolves to B, item 2 gets "B.Option2". Items
        /// whose container has not been generated are skipped, and an empty base id skips all of
        /// them.
        /// </summary>
        private void OptionSelectorSetAutomationIds()
        {
            Binding myBinding = new Binding();
            myBinding.RelativeSource = RelativeSource.Self;
            myBinding.Converter = new ControlToParentWindowNameConverter();
            myBinding.ConverterParameter = ".OptionSelector";
            _optionSelector.SetBinding(ControlService.AutomationIdHelperProperty, myBinding);

            string baseAutomationId = _optionSelector.GetValue(ControlService.AutomationIdHelperProperty) as string;

            if (string.IsNullOrEmpty(baseAutomationId))
                return;

            for (int i = 0; i < _optionSelector.Items.Count; i++)
            {
                if (_optionSelector.ItemContainerGenerator.ContainerFromIndex(i) is FrameworkElement container)
                {
                    container.SetValue(AutomationProperties.AutomationIdProperty, baseAutomationId + ".Option" + i);
                }
            }
        }

        private void OptionSelector_Loaded(object sender, RoutedEventArgs e)
        {
            SelectPreselectedItems();
        }

        /// <summary>
        /// PreselectedItemIds are item indexes, not values. If a container is missing, UpdateLayout
        /// forces generation and the lookup is tried once more. An index that still yields no
        /// container, for example one past the end, is ignored.
        /// </summary>
        private void SelectPreselectedItems()
        {
            if (_optionSettings.PreselectedItemIds != null && _optionSettings.PreselectedItemIds.Any() &&
                _optionSelector.ItemContainerGenerator != null)
            {
                foreach (int preselectedItemId in _optionSettings.PreselectedItemIds)
                {
                    var lbi = _optionSelector.ItemContainerGenerator.ContainerFromIndex(preselectedItemId) as ListViewItem;

                    if (lbi == null)
                    {
                        //Generate Items
                        _optionSelector.UpdateLayout();
                        lbi = _optionSelector.ItemContainerGenerator.ContainerFromIndex(preselectedItemId) as ListViewItem;
                    }
                    if (lbi != null)
                        lbi.IsSelected = true;
                }
            }
        }

        public MultiMessageBoxWithOptionsWindow(string title, string description, string iconKeyword, List<string> selectionKeywords, MultiMessageBoxOptionsSettings<T> optionSettings, List<string> boolCheckboxes = null) : this(title,  description,  selectionKeywords,  optionSettings, boolCheckboxes)
        {
            messageIcon.Source = ConfigBase.Icon[iconKeyword];
        }

        public MultiMessageBoxWithOptionsWindow(string title, string description, List<string> selectionKeywords, MultiMessageBoxOptionsSettings<T> optionSettings, MessageBoxImage icon, List<string> boolCheckboxes = null) : this(title, description, selectionKeywords, optionSettings, boolCheckboxes)
        {
            UpdateIcon(icon);
        }

        public MultiMessageBoxWithOptionsWindow(string description, List<string> selectionKeywords, MultiMessageBoxOptionsSettings<T> optionSettings, MessageBoxImage icon, List<string> boolCheckboxes = null) : this(null, description, selectionKeywords, optionSettings, boolCheckboxes)
        {
        }

        /// <summary>
        /// Attached only when a ListViewStyle is given. Each listed button is enabled exactly while
        /// at least one item is selected, and the loop stops at the first id with no matching
        /// button.
        /// </summary>
        private void ListBoxButton_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (_optionSelectionRequiredChecker == null)
            {
                return;
            }
            foreach (var resultButtonId in _optionSelectionRequiredChecker)
            {
                var targetButton = GetButtonById(resultButtonId);
                if (targetButton == null || _optionSelector == null)
                {
                    return;
                }


                targetButton.IsEnabled = _optionSelector.SelectedItems.Count > 0;
            }
        }

        private void cb_Unchecked(object sender, RoutedEventArgs e)
        {
            checkedChanged();
        }

        private void cb_Checked(object sender, RoutedEventArgs e)
        {
            checkedChanged();
        }

        /// <summary>
        /// Button 0 is shown while any checkbox is checked or indeterminate (IsChecked null counts
        /// as checked). Unchecking all of them hides it, and the hidden button keeps its space.
        /// </summary>
        private void checkedChanged()
        {
            var targetButton = GetButtonById(0);
            if (targetButton == null || _booleanOptionSelector == null)
            {
                return;
            }

            targetButton.Visibility = _booleanOptionSelector.Any(cb => cb.IsChecked ?? true) ? Visibility.Visible : Visibility.Hidden;
        }


        /// <summary>
        /// Result is set to the default button position first. The dialog finishes only if the
        /// double-click landed inside a ListViewItem, found by walking visual parents from the hit
        /// element up to the list itself, so double-clicking empty space or the header does
        /// nothing.
        /// </summary>
        private void _optionSelector_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Result = DefaultButtonPosition;
            for (UIElement ele =
                    (UIElement)_optionSelector.InputHitTest(e.GetPosition(_optionSelector));
                ele != _optionSelector && ele != null;
                ele = (UIElement)VisualTreeHelper.GetParent(ele))
            {
                if (ele is ListViewItem)
                {
                    this.FinishDialog(DefaultButton);
                    break;
                }
            }
        }


        /// <summary>
        /// Unless deselecting the last item is allowed, emptying the selection is undone. Example:
        /// in Multiple mode, clicking the only selected item gives 0 selected, 0 added and 1
        /// removed, so that removed item is selected again.
        /// </summary>
        private void _optionSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ActivateDeactiveDependentButtons();
            var listView = sender as ListView;
            if (listView == null)
            {
                return;
            }

            if (_optionSettings != null && _optionSettings.AllowDeselectLastSelectedItemByClick)
            {
                return;
            }
            if ((listView.SelectedItems.Count <= 0) && (e.AddedItems.Count < e.RemovedItems.Count))
                listView.SelectedItem = e.RemovedItems[0];
        }
        /// <summary>
        /// Runs only when the settings enable it and list button ids; each found button is enabled
        /// exactly when something is selected.
        /// </summary>
        private void ActivateDeactiveDependentButtons()
        {
            if (_optionSettings != null && (_optionSettings.DisableButtonRequiringUserSelectionWhenNoSelection && _optionSettings.MessageBoxButtonIdsRequiringUserSelection != null))
            {
                bool selectionExists = _optionSelector.SelectedItems != null && _optionSelector.SelectedItems.Count > 0;
                foreach (int buttonId in _optionSettings.MessageBoxButtonIdsRequiringUserSelection)
                {
                    var targetButton = GetButtonById(buttonId);
                    if (targetButton != null)
                        targetButton.IsEnabled = selectionExists;
                }
            }
        }

        private void MultiMessageBoxWithOptionsWindow_ContentRendered(object sender, EventArgs e)
        {
            if (Owner!=null && Owner.WindowState != WindowState.Minimized)
            {
                // A moveable window is restored to Normal; otherwise it copies the owner's state
                // unless the owner is minimized.
                WindowState = IsMoveable ? WindowState.Normal : Owner.WindowState;
            }
            Activate();
            Focus();
            // The option group box is sized to the default button's rendered width, which is known
            // only after rendering.
            _gb.Width = DefaultButton.ActualWidth;
            if (_optionSettings != null && _optionSettings.UseAsDefaultValue != null)
            {
                // The default value is matched against the items themselves, and its
                // SelectionChanged may in turn change the dependent buttons.
                _optionSelector.SelectedItem = _optionSettings.UseAsDefaultValue;
            }

            ActivateDeactiveDependentButtons();


            //Set Name/Automationid Database-Wide
            VisualTreeConfigurator.Walk(this);
        }

        /// <summary>
        /// Copies the selection before the required-selection check, so SelectedOption and
        /// SelectedOptions are set even when false is returned.
        /// </summary>
        protected override bool OnButtonClicked(Button button)
        {
            base.OnButtonClicked(button);

            if (typeof(T) == typeof(ListBoxItem))
            {
                // For ListBoxItem, each selected value is wrapped as new Content. In
                // SelectedOptions the content is the value as a string, so non-string items give
                // null content.
                var item = new ListBoxItem { Content = _optionSelector.SelectedItem };
                SelectedOption = (T)(object)item;

                System.Collections.Generic.List<ListBoxItem> itemList = new();
                foreach (var selectedOption in _optionSelector.SelectedItems)
                {
                    itemList.Add(new ListBoxItem { Content = selectedOption as string });
                }

                SelectedOptions = _optionSelector.SelectedItems == null ? null : itemList.Cast<T>().ToList();
            }
            else
            {
                SelectedOption = _optionSelector.SelectedItem == null ? default(T) : (T)_optionSelector.SelectedItem;
                SelectedOptions = _optionSelector.SelectedItems == null ? null : _optionSelector.SelectedItems.Cast<T>().ToList();
            }

            var selectedIndex = _optionSelector.SelectedIndex;
            
            // Result was set by the base call. If the pressed button's id is in the required list
            // and SelectedIndex is -1 (nothing selected), a message is shown and false is
            // returned.
            if (_optionSelectionRequiredChecker != null && _optionSelectionRequiredChecker.Contains(this.Result) && selectedIndex == -1)
            {
                SolverenMessageBox.Show(ConfigBase.Translation["MultiMessageBoxWithOptions.SelectionRequired"]);
                return false;
            }
            if (_booleanOptionSelector != null)
            {
                // Booleans are appended in checkbox creation order, giving one entry per checkbox
                // for this call.
                foreach (var b in _booleanOptionSelector)
                {
                    if (_selectedBooleans != null)
                    {
                        _selectedBooleans.Add((b.IsChecked ?? false));
                    }
                }
            }
            return true;
        }
    }
}
