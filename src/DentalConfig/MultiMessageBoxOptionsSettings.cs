/*
 * Holds the configuration for one option-list message box: the items to offer, how they are
 * templated and styled, which buttons need a selection, and how selection behaves. Each
 * constructor except the parameterless one ends in the seven-parameter one. Values a caller leaves
 * out become an empty header, no template, default(T), single selection and no list style.
 * Properties that no constructor takes, such as PreselectedItemIds or PresentationOnly, are set
 * afterwards through their setters. SelectionOption and SelectionOptionWithTag are small item
 * types with a selected flag, a description and, in the generic one, a tag.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DentalConfig
{
    public class MultiMessageBoxOptionsSettings<T>
    {
        public string OptionHeader { get; set; }
        public List<T> Options { get; set; }
        /// <summary>
        /// Button numbers that the window refuses while nothing is selected. With a ListViewStyle,
        /// or with DisableButtonRequiringUserSelectionWhenNoSelection set, these buttons are also
        /// enabled only while an item is selected.
        /// </summary>
        public List<int> MessageBoxButtonIdsRequiringUserSelection { get; set; }
        public DataTemplate ItemPresentationTemplate { get; set; }
        /// <summary>
        /// When true, the window neither sets the selection mode nor attaches its selection-changed
        /// and double-click handlers.
        /// </summary>
        public bool PresentationOnly { get; set; }
        public ItemsPanelTemplate ItemsPanelTemplate { get; set; }
        public Style ItemContainerStyle { get; set; }
        /// <summary>
        /// Assigned as the list's SelectedItem after first render whenever it is not null. Test
        /// handlers also return it as the result's SelectedOption.
        /// </summary>
        public T UseAsDefaultValue { get; set; }
        public bool DisableButtonRequiringUserSelectionWhenNoSelection { get; set; }
        public bool AllowMultipleSelection { get; set; }
        public bool AllowDeselectByClick { get; set; }
        public Style ListViewStyle { get; set; }
        public bool DefaultSelectAll { get; set; }
        /// <summary>
        /// Zero-based positions in the list, not ids. Each matching item container is selected when
        /// the list loads or its items change.
        /// </summary>
        public IEnumerable<int> PreselectedItemIds { get; set; }
        public ScrollBarVisibility? HorizontalScrollBarVisibilityOfParentScrollViewer { get; set; }
        public ScrollBarVisibility? VerticalScrollBarVisibilityOfParentScrollViewer { get; set; }
        /// <summary>
        /// Leaves every property at its type default: null lists and templates, and false flags.
        /// </summary>
        public MultiMessageBoxOptionsSettings()
        {

        }

        public MultiMessageBoxOptionsSettings(string optionHeader, DataTemplate itemPresentationTemplate, List<T> options, List<int> messageBoxButtonIdsRequiringUserSelection)
            : this(optionHeader, itemPresentationTemplate, options, messageBoxButtonIdsRequiringUserSelection, default(T))
        {
        }

        public MultiMessageBoxOptionsSettings(string optionHeader, DataTemplate itemPresentationTemplate,
            List<T> options, List<int> messageBoxButtonIdsRequiringUserSelection, T valueUseAsDefault)
            : this(optionHeader, itemPresentationTemplate, options, messageBoxButtonIdsRequiringUserSelection, valueUseAsDefault, false)
        {
        }

        public MultiMessageBoxOptionsSettings(List<T> options, List<int> messageBoxButtonIdsRequiringUserSelection, Style listViewStyle)
            : this(string.Empty, null, options, messageBoxButtonIdsRequiringUserSelection, default(T), false, listViewStyle)
        {
        }

        public MultiMessageBoxOptionsSettings(string optionHeader, DataTemplate itemPresentationTemplate,
            List<T> options, List<int> messageBoxButtonIdsRequiringUserSelection, T valueUseAsDefault, bool allowMultipleSelection, Style listViewStyle = null)
        {
            OptionHeader = optionHeader;
            ItemPresentationTemplate = itemPresentationTemplate;
            Options = options;
            MessageBoxButtonIdsRequiringUserSelection = messageBoxButtonIdsRequiringUserSelection;
            UseAsDefaultValue = valueUseAsDefault;
            AllowMultipleSelection = allowMultipleSelection;
            ListViewStyle = listViewStyle;
        }
        /// <summary>
        /// When set, this view replaces the default PlainView, and the window applies the
        /// "GridView" style resource if it finds one.
        /// </summary>
        public GridView UseThisGridViewInsteadOfPlainView { get; set; }
    }
    public class SelectionOption
    {
        public bool IsSelected { get; set; }
        public string Description { get; set; }
    }

    public class SelectionOptionWithTag<T> : SelectionOption
    {
        public T Tag { get; set; }
    }
}
