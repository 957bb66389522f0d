/*
 * Builds the body of an option-list message box on top of the base window's buttons, configured by
 * MultiMessageBoxOptionsSettings. The body is either a group box holding the option list or a set
 * of checkboxes. The constructors build everything up front, and the remaining behaviour runs
 * through event handlers. Loading and item changes apply preselection and automation ids.
 * Selection changes enable or disable dependent buttons and keep the last item from being
 * deselected. A double-click on an item finishes the dialog with the default button. First render
 * applies the default value and sizes the group box. OnButtonClicked copies the selection and
 * checkbox states into the public fields that the static Show reads after ShowDialog returns, and
 * it refuses buttons that need a selection while none exists.
 */
using DentalConfig.Xml.Configuration;
using DentalConfig.Xml.Implantation;
using DentalConfig.Xml.Resource;
using DentalGUIHelper;

using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace DentalConfig
{
    public class MultiMessageBoxWithOptionsWindow<T> : MultiMessageBoxWindow
    {
        /// <summary>
        /// Same list as the settings' Options. It becomes the ItemsSource directly unless a
        /// ListViewStyle is given.
        /// </summary>
        private List<T> Options { get; set; }
        private ListView _optionSelector;
        private List<CheckBox> _booleanOptionSelector;
        private GroupBox _gb;
        /// <summary>
        /// SelectedOption, SelectedOptions and _selectedBooleans are filled by OnButtonClicked and
        /// read by the static Show once the dialog has closed.
        /// </summary>
        public T SelectedOption;
        public List<T> SelectedOptions;
        /// <summary>
        /// Stays null when no checkbox was created. Otherwise it receives one entry per checkbox,
        /// in creation order, on an accepted click.
        /// </summary>
        public List<bool> _selectedBooleans;
        private List<int> _optionSelectionRequiredChecker;
        private MultiMessageBoxOptionsSettings<T> _optionSettings;


        /// <summary>
        /// Main constructor; the other constructors run it first and then set the icon. It builds
        /// the optional checkboxes, the list view and its view, style and template, and the group
        /// box, inserts one of the two into ItemContainer, and then wires the selection handlers.
        /// </summary>
        public MultiMessageBoxWithOptionsWindow(string title, string description,
            List<string> selectionKeywords, MultiMessageBoxOptionsSettings<T> optionSettings, List<string> boolCheckboxes = null) : base(title, description, selectionKeywords)
        {
            _optionSettings = optionSettings;
            Options = optionSettings.Options;
            _optionSelectionRequiredChecker = optionSettings.MessageBoxButtonIdsRequiringUserSelection;
            // Each caption becomes a checkbox that starts checked. An empty caption still gets a
            // checkbox, only collapsed, so its value is still reported in order with the others.
            if (boolCheckboxes != null)
            {
                int i = 0;
                foreach (string option in boolCheckboxes)
                {
                    var cb = new CheckBox();
                    cb.IsEnabled = true;
                    cb.IsChecked = true;
                    cb.Content = option;
                    cb.ToolTip = option;
                    cb.FontSize = 11;
                    cb.Margin = new Thickness(0, 0, 0, 10);
                    // Any toggle re-evaluates whether button 0 stays visible.
                    cb.Unchecked += cb_Unchecked;
                    cb.Checked += cb_Checked;
                    if (_booleanOptionSelector == null)
                    {
                        _booleanOptionSelector = new List<CheckBox>();
                    }
                    if (_selectedBooleans == null)
                    {
                        _selectedBooleans = new List<bool>();
                    }
                    _booleanOptionSelector.Add(cb);
                    if (option == "")
                    {
                        cb.Visibility = Visibility.Collapsed;
                    }
                    // Copied on each pass so every Loaded lambda keeps its own number. For
                    // example, the third checkbox gets the parameter ".Checkbox2".
                    int checkboxIndex = i;
                    // The automation id is bound on Loaded through
                    // ControlToParentWindowNameConverter, which is given the checkbox itself and
                    // the suffix.
                    cb.Loaded += (object o, RoutedEventArgs e) =>
                    {

                        Binding binding = new Binding();
                        binding.RelativeSource = RelativeSource.Self;
                        binding.Converter = new ControlToParentWindowNameConverter();
                        binding.ConverterParameter = ".Checkbox" + checkboxIndex.ToString();
                        cb.SetBinding(AutomationProperties.AutomationIdProperty, binding);
                    };
                    i++;
                }
            }
            // Item-collection changes re-apply preselection and automation ids. Removing each
            // handler before adding it keeps it attached only once.
            _optionSelector = new ListView();
            ((INotifyCollectionChanged)_optionSelector.Items).CollectionChanged -= OptionSelector_CollectionChanged;
            ((INotifyCollectionChanged)_optionSelector.Items).CollectionChanged += OptionSelector_CollectionChanged;
            _optionSelector.Loaded -= OptionSelector_Loaded;
            _optionSelector.Loaded += OptionSelector_Loaded;
            // A supplied GridView takes precedence over PlainView. Each view looks up its matching
            // style resource and keeps the default style if none is found.
            if (_optionSettings.UseThisGridViewInsteadOfPlainView != null)
            {
                var gridStyle = TryFindResource("GridView") as Style;
                if (gridStyle != null)
                    _optionSelector.Style = gridStyle;
                _optionSelector.View = _optionSettings.UseThisGridViewInsteadOfPlainView;
            }
            else
            {
                var view = TryFindResource("PlainView") as Style;
                if (view != null)
                    _optionSelector.Style = view;
                var newView = new PlainView();
                _optionSelector.View = newView;
            }

            // Scroll bar settings are applied only when the settings give a value.
            if (_optionSettings.HorizontalScrollBarVisibilityOfParentScrollViewer != null)
                ScrollViewer.SetHorizontalScrollBarVisibility(_optionSelector, _optionSettings.HorizontalScrollBarVisibilityOfParentScrollViewer.Value);
            if (_optionSettings.VerticalScrollBarVisibilityOfParentScrollViewer != null)
                ScrollViewer.SetVerticalScrollBarVisibility(_optionSelector, _optionSettings.VerticalScrollBarVisibilityOfParentScrollViewer.Value);
            if (optionSettings.ItemPresentationTemplate != null)
            {
                _optionSelector.ItemTemplate = optionSettings.ItemPresentationTemplate;
            }
            // The header is the translation looked up with OptionHeader as the key.
            _gb = new GroupBox
            {
                Header = ConfigBase.Translation[optionSettings.OptionHeader],
            };
            _gb.Content = _optionSelector;
            _gb.Margin = new Thickness(0, 20, 0, 20);
            // A ListViewStyle replaces the style chosen above, and the list then shows only the
            // string members of Options. Required buttons are set from the current selection at
            // once; it is empty at this point, so they start disabled.
            if (optionSettings.ListViewStyle != null)
            {
                _optionSelector.Style = optionSettings.ListViewStyle;
                _optionSelector.ItemsSource = Options.OfType<string>();
                _optionSelector.SelectionChanged -= ListBoxButton_SelectionChanged;
                _optionSelector.SelectionChanged += ListBoxButton_SelectionChanged;
                ListBoxButton_SelectionChanged(_optionSelector, null);

                // Only on this path, an empty or whitespace header switches the group box to the
                // NoHeaderItemGroupBox style.
                if (string.IsNullOrWhiteSpace(_gb.Header.ToString()))
                {
                    _gb.Style = TryFindResource("NoHeaderItemGroupBox") as Style;
                }
            }
            else
            {
                _optionSelector.ItemsSource = Options;

            }

            if (optionSettings.ItemsPanelTemplate != null)
            {
                _optionSelector.ItemsPanel = optionSettings.ItemsPanelTemplate;
            }
            if (optionSettings.ItemContainerStyle != null)
            {
                _optionSelector.ItemContainerStyle = optionSettings.ItemContainerStyle;
            }
            // Only one of the two is added: the group box when no checkbox was created, otherwise
            // the checkboxes.
            int idx = 0;
            if (_booleanOptionSelector == null)
            {
                ItemContainer.Children.Insert(0, _gb);
                idx++;
            }
            if (_booleanOptionSelector != null)
            {
                foreach (CheckBox checkbox in _booleanOptionSelector)
                {
                    ItemContainer.Children.Insert(idx, checkbox);
                }
            }

            VisualTreeConfigurator.Walk(this);
            // PresentationOnly leaves the list's default selection mode and attaches neither the
            // selection-changed nor the double-click handler.
            if (!optionSettings.PresentationOnly)
            {
                _optionSelector.SelectionMode = optionSettings.AllowMultipleSelection ? SelectionMode.Multiple : SelectionMode.Single;
                // SelectAll runs before the SelectionChanged handler is attached, so it does not
                // run the dependent-button update here.
                if (optionSettings.DefaultSelectAll)
                    _optionSelector.SelectAll();
                _optionSelector.SelectionChanged += _optionSelector_SelectionChanged;
                _optionSelector.MouseDoubleClick += _optionSelector_MouseDoubleClick;
            }
            // Default value, focus and sizing wait for ContentRendered, because the group box
            // width is taken from the rendered default button.
            ContentRendered += MultiMessageBoxWithOptionsWindow_ContentRendered;
        }

        /// <summary>
        /// Before the list is loaded, automation ids are deferred to its Loaded event, where
        /// OptionSelector_Loaded also handles preselection. After loading, both are re-applied at
        /// once.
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
        /// Binds AutomationIdHelper on the list through the converter and reads back the resulting
        /// prefix. Each item container that already exists then gets the prefix plus ".Option" plus
        /// its position; for a prefix P, the first item gets "P.Option0".
        /// </summary>
        private void OptionSelectorSetAutomationIds()
        {
            Binding binding = new Binding();
            binding.RelativeSource = RelativeSource.Self;
            binding.Converter = new ControlToParentWindowNameConverter();
            binding.ConverterParameter = ".OptionSelector";
            _optionSelector.SetBinding(ControlService.AutomationIdHelperProperty, binding);
            var automationIdPrefix = _optionSelector.GetValue(ControlService.AutomationIdHelperProperty) as string;
            if (string.IsNullOrEmpty(automationIdPrefix))
            {
                //even binding false setting AutomationIdHelper to empty string while loading window instead of setting null
                return;
            }

            // Items whose container has not been generated yet are skipped and get no id.
            for (int i = 0; i < _optionSelector.Items.Count; i++)
            {
                var container = _optionSelector.ItemContainerGenerator.ContainerFromIndex(i) as FrameworkElement;
                if (container != null)
                {
                    container.SetValue(AutomationProperties.AutomationIdProperty, automationIdPrefix + ".Option" + i);
                }
            }
        }

        private void OptionSelector_Loaded(object sender, RoutedEventArgs e)
        {
            SelectPreselectedItems();
        }

        /// <summary>
        /// Selects each preselected position through its container. If a container is missing, one
        /// forced layout pass generates it and it is looked up again; a position that still has no
        /// container is skipped.
        /// </summary>
        private void SelectPreselectedItems()
        {
            if (_optionSettings.PreselectedItemIds != null && _optionSettings.PreselectedItemIds.Any() && _optionSelector.ItemContainerGenerator != null)
            {
                foreach (var idx in _optionSettings.PreselectedItemIds)
                {
                    //the container is only present if the content is already rendered, hence we just renderer the content manually without waiting
                    var container = _optionSelector.ItemContainerGenerator.ContainerFromIndex(idx) as ListViewItem;
                    if (container == null)
                    {
                        _optionSelector.UpdateLayout();
                        container = _optionSelector.ItemContainerGenerator.ContainerFromIndex(idx) as ListViewItem;
                    }
                    if (container != null)
                        container.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Used by the static Show. It loads the icon image by keyword after the main constructor
        /// has built the body.
        /// </summary>
        public MultiMessageBoxWithOptionsWindow(string title, string description, string iconKeyword,
            List<string> selectionKeywords, MultiMessageBoxOptionsSettings<T> optionSettings, List<string> boolCheckboxes = null) : this(title, description, selectionKeywords, optionSettings, boolCheckboxes)
        {
            messageIcon.Source = ConfigBase.Icon[iconKeyword];
        }
        public MultiMessageBoxWithOptionsWindow(string title, string description, List<string> selectionKeywords, MultiMessageBoxOptionsSettings<T> optionSettings, MessageBoxImage icon, List<string> boolCheckboxes = null)
            : this(title, description, selectionKeywords, optionSettings, boolCheckboxes)
        {
            UpdateIcon(icon);
        }

        public MultiMessageBoxWithOptionsWindow(string description, List<string> selectionKeywords, MultiMessageBoxOptionsSettings<T> optionSettings, MessageBoxImage icon, List<string> boolCheckboxes = null)
            : this(null, description, selectionKeywords, optionSettings, boolCheckboxes)
        {
            UpdateIcon(icon);
        }

        /// <summary>
        /// Used only on the ListViewStyle path. Each listed button is enabled only while at least
        /// one item is selected, and the loop stops at the first id that has no button.
        /// </summary>
        private void ListBoxButton_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (_optionSelectionRequiredChecker == null)
                return;
            foreach (int buttonId in _optionSelectionRequiredChecker)
            {
                var button = GetButtonById(buttonId);
                if (button == null || _optionSelector == null)
                    return;
                button.IsEnabled = _optionSelector.SelectedItems.Count > 0;
            }
        }

        void cb_Unchecked(object sender, RoutedEventArgs e)
        {
            checkedChanged();
        }

        void cb_Checked(object sender, RoutedEventArgs e)
        {
            checkedChanged();
        }

        /// <summary>
        /// Button 0 is visible while any checkbox is checked and collapsed once all are unchecked.
        /// An indeterminate checkbox counts as checked here.
        /// </summary>
        void checkedChanged()
        {
            Button button = GetButtonById(0);
            if (button == null || _booleanOptionSelector == null)
                return;
            button.Visibility = _booleanOptionSelector
                .Any(cb => cb.IsChecked.GetValueOrDefault(true) == true)
                ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Result is set to the default button position on any double-click, even on empty space.
        /// The dialog finishes only when the hit element, or one of its visual parents below the
        /// list, is a ListViewItem.
        /// </summary>
        private void _optionSelector_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Result = DefaultButtonPosition;

            var uiElem = _optionSelector.InputHitTest(e.GetPosition(_optionSelector)) as UIElement;
            while (uiElem != _optionSelector && uiElem != null)
            {
                var listViewItem = uiElem as ListViewItem;
                if (listViewItem != null)
                {
                    FinishDialog(DefaultButton);
                    break;
                }
                uiElem = VisualTreeHelper.GetParent(uiElem) as UIElement;
            }
        }

        /// <summary>
        /// Unless AllowDeselectByClick is set, a change that leaves nothing selected is undone by
        /// reselecting the first removed item. For example, deselecting the only selected item
        /// gives 0 added and 1 removed, so that item is selected again.
        /// </summary>
        private void _optionSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ActivateDeactiveDependentButtons();
            var list = sender as ListView;
            if (list == null)
                return;
            if (_optionSettings != null && _optionSettings.AllowDeselectByClick)
                return;

            if (list.SelectedItems.Count <= 0 && e.AddedItems.Count < e.RemovedItems.Count)
                list.SelectedItem = e.RemovedItems[0];
        }

        /// <summary>
        /// Acts only when DisableButtonRequiringUserSelectionWhenNoSelection is set and required
        /// ids exist. Each required button that exists is then enabled exactly when something is
        /// selected.
        /// </summary>
        private void ActivateDeactiveDependentButtons()
        {
            if (_optionSettings != null && _optionSettings.DisableButtonRequiringUserSelectionWhenNoSelection && _optionSettings.MessageBoxButtonIdsRequiringUserSelection != null)
            {
                bool selection = _optionSelector.SelectedItems != null && _optionSelector.SelectedItems.Count > 0;
                foreach (int buttonId in _optionSettings.MessageBoxButtonIdsRequiringUserSelection)
                {
                    var button = GetButtonById(buttonId);
                    if (button != null)
                        button.IsEnabled = selection;
                }
            }
        }

        /// <summary>
        /// After first render, the window activates and focuses itself, and the group box takes the
        /// default button's width. It then selects UseAsDefaultValue whenever that is not null,
        /// which includes value-type defaults such as 0, and updates dependent buttons for that
        /// selection.
        /// </summary>
        private void MultiMessageBoxWithOptionsWindow_ContentRendered(object sender, System.EventArgs e)
        {
            this.Activate();
            Focus();
            _gb.Width = DefaultButton.ActualWidth;
            if (_optionSettings != null && _optionSettings.UseAsDefaultValue != null)
            {
                _optionSelector.SelectedItem = _optionSettings.UseAsDefaultValue;
            }
            ActivateDeactiveDependentButtons();
            VisualTreeConfigurator.Walk(this);
        }

        /// <summary>
        /// Captures the selection for the clicked button. Returns false, after a translated
        /// message, when that button requires a selection and none exists.
        /// </summary>
        protected override bool OnButtonClicked(Button button)
        {
            base.OnButtonClicked(button);
            // When T is ListBoxItem, each selected item is wrapped in a new ListBoxItem. The
            // single selection is used as content unchanged, while each multiple selection is used
            // only as a string, so other items get null content.
            if (typeof(T) == typeof(ListBoxItem))
            {
                object selectedOption = new ListBoxItem
                {
                    Content = _optionSelector.SelectedItem
                };
                SelectedOption = (T)selectedOption;
                List<ListBoxItem> selectedOptions = new List<ListBoxItem>();
                foreach (var item in _optionSelector.SelectedItems)
                {
                    var value = new ListBoxItem
                    {
                        Content = item as string
                    };
                    selectedOptions.Add(value);

                };
                SelectedOptions = _optionSelector.SelectedItems == null ? null : selectedOptions.Cast<T>().ToList();
            }
            else
            {
                SelectedOption = _optionSelector.SelectedItem == null ? default(T) : (T)_optionSelector.SelectedItem;
                SelectedOptions = _optionSelector.SelectedItems == null ? null : _optionSelector.SelectedItems.Cast<T>().ToList();

            }
            // Result, compared after the base call, must be one of the required ids for the check
            // to apply. SelectedIndex -1 means no item is selected.
            int selectedIndex = _optionSelector.SelectedIndex;
            if (_optionSelectionRequiredChecker != null && _optionSelectionRequiredChecker.Contains(Result) && selectedIndex == -1)
            {
                SolverenMessageBox.Show(ConfigBase.Translation["MultiMessageBoxWithOptions.SelectionRequired"]);
                return false;
            }
            // Checkbox states are appended in list order only on an accepted click. Unchecked and
            // indeterminate boxes are both recorded as false.
            if (_booleanOptionSelector != null)
            {
                foreach (CheckBox checkbox in _booleanOptionSelector)
                {
                    if (_selectedBooleans != null)
                        _selectedBooleans.Add(checkbox.IsChecked.GetValueOrDefault(false));
                }
            }
            return true;
        }
    }
}
