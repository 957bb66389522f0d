/*
 * Lets an editable ComboBox filter its items by what the user types and bolds the typed text
 * inside item TextBlocks. Once the template is applied, typing in the template's text box runs
 * EditableTextBox_TextChanged. That handler stores the text in MyFilter and installs an
 * Items.Filter predicate, then opens or closes the drop-down and raises this control's own
 * TextChanged. Opening or closing the drop-down clears the filter again. The start/length fields
 * carry the caret range across the opening of the drop-down, so that opening it does not change
 * what the user has selected in the text box.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace DentalGUIHelper;

public class FilterableComboBox : VirtualizingComboBox
{
    #region Properties

    #region Filtered Inlines

    public static DependencyProperty FilteredInlinesProperty = DependencyProperty.RegisterAttached("FilteredInlines", typeof(string), typeof(FilterableComboBox), new PropertyMetadata(null, OnFilteredInlinesChanged));

    public static void SetFilteredInlines(TextBlock element, string value)
    {
        element.SetValue(FilteredInlinesProperty, value);
    }

    public static string GetFilteredInlines(TextBlock element)
    {
        return (string)element.GetValue(FilteredInlinesProperty);
    }

    /// <summary>
    /// Splits the TextBlock's current text around every case-insensitive occurrence of the new
    /// value and rebuilds it as inlines, with each occurrence in a bold Run. Example: text "Molar
    /// Mo" with value "mo" gives fragments "", "Mo", "lar ", "Mo", "", so both "Mo" parts are bold.
    /// A null or whitespace value returns before anything is touched, so the TextBlock keeps its
    /// current content.
    /// </summary>
    private static void OnFilteredInlinesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not TextBlock textBlock)
        {
            return;
        }

        string text = textBlock.Text;

        if (e.NewValue is not string filteredInlines || string.IsNullOrWhiteSpace(filteredInlines))
        {
            return;
        }

        // The capturing group makes Regex.Split keep the matched parts in the result, and Escape
        // makes characters such as "." match literally.
        Regex regex = new("(" + Regex.Escape(filteredInlines) + ")", RegexOptions.IgnoreCase);

        // Text is read first and then cleared so the inlines built below replace it rather than
        // being added after it.
        textBlock.Text = null;
        textBlock.Inlines.Clear();

        string[] fragments = regex.Split(text);

        foreach (string fragment in fragments)
        {
            if (regex.Match(fragment).Success)
            {
                Run newRun = new(fragment)
                {
                    FontWeight = FontWeights.Bold,
                };
                textBlock.Inlines.Add(newRun);
            }
            else
            {
                textBlock.Inlines.Add(fragment);
            }
        }
    }

    #endregion

    #region EditableTextBox

    /// <summary>
    /// Null until a template has been applied; a template part with this name that is not a TextBox
    /// makes the cast throw.
    /// </summary>
    public TextBox EditableTextBox
    {
        get
        {
            return (TextBox)GetTemplateChild("PART_EditableTextBox");
        }
    }

    #endregion

    #endregion

    #region Registered Events

    #region TextChanged

    /// <summary>
    ///     TextChanged event
    /// </summary>
    public event TextChangedEventHandler TextChanged;

    #endregion

    #endregion

    #region Contructors

    static FilterableComboBox()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(FilterableComboBox), new FrameworkPropertyMetadata(typeof(FilterableComboBox)));
    }

    #endregion

    #region Methods

    /// <summary>
    /// Handlers are attached only when the control is editable at the time the template is applied.
    /// </summary>
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        if (!IsEditable || EditableTextBox is null)
        {
            return;
        }

        EditableTextBox.SelectionChanged += EditableTextBox_SelectionChanged;
        EditableTextBox.TextChanged += EditableTextBox_TextChanged;
        DropDownOpened += FilterableComboBox_DropDownChanged;
        DropDownClosed += FilterableComboBox_DropDownChanged;
    }

    /// <summary>
    /// Runs on both opening and closing, removing the filter so the full list shows and resetting
    /// MyFilter to an empty string.
    /// </summary>
    private void FilterableComboBox_DropDownChanged(object sender, EventArgs e)
    {
        Items.Filter = null;
        SetValue(MyFilterProperty, "");
    }

    /// <summary>
    /// The handler unsubscribes itself at the start, and the finally block subscribes it again.
    /// Without this, writing Text further down would re-enter the handler.
    /// </summary>
    private void EditableTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        try
        {
            EditableTextBox.TextChanged -= EditableTextBox_TextChanged;

            int selectionLength = EditableTextBox.SelectionLength;
            int selectionStart = EditableTextBox.SelectionStart;

            // Returns without filtering while text is selected, or while the caret is at position
            // 0 and the box is not blank. The finally block still re-subscribes the handler.
            if (EditableTextBox.SelectionLength > 0 || EditableTextBox.SelectionStart == 0 && !string.IsNullOrWhiteSpace(EditableTextBox.Text))
            {
                return;
            }

            string filter = EditableTextBox.Text;
            SetValue(MyFilterProperty, filter);

            // TextSearch.TextPath names the item property whose text is matched against the
            // filter.
            string textPath = GetValue(TextSearch.TextPathProperty) != null ? (string)GetValue(TextSearch.TextPathProperty) : null;
            SelectedItem = null;

            // The predicate captures filter and textPath. Strings are matched directly. Other
            // items use the TextPath property, or ToString when the type lacks that property.
            // Items that yield no text, or any item when the filter is blank, are kept. Matching
            // is a case-insensitive substring test: filter "mo" keeps "Molar" and drops "Incisor".
            Items.Filter = o =>
            {
                string itemValue = null;
                if (o is string)
                {
                    itemValue = o as string;
                }
                else
                {
                    if (textPath != null)
                    {
                        PropertyInfo propInfo = o.GetType().GetProperty(textPath);
                        if (propInfo != null)
                        {
                            object value = propInfo.GetValue(o);
                            if (value != null)
                            {
                                if (value is string)
                                {
                                    itemValue = value as string;
                                }
                                else
                                {
                                    itemValue = value.ToString();
                                }
                            }
                        }
                        else
                        {
                            itemValue = o.ToString();
                        }
                    }
                }

                return itemValue is null || string.IsNullOrWhiteSpace(filter) || itemValue.ToLowerInvariant().Contains(filter.ToLowerInvariant());
            };

            // Clearing SelectedItem and refiltering can alter the text box, so the typed text and
            // the caret range saved earlier are written back.
            EditableTextBox.Text = filter;

            EditableTextBox.SelectionStart = selectionStart;
            EditableTextBox.SelectionLength = selectionLength;

            // The drop-down is opened only when items remain after filtering and the filter is not
            // blank; otherwise it is closed.
            if (e is not null)
            {
                if (Items.Count >= 1 && !string.IsNullOrWhiteSpace(filter))
                {
                    OpenDropDownWithoutChangingSelection();
                }
                else if (Items.Count == 0 || string.IsNullOrWhiteSpace(filter))
                {
                    IsDropDownOpen = false;
                }
            }

            SelectedValue = filter;

            TextChanged?.Invoke(this, e);
        }
        finally
        {
            EditableTextBox.TextChanged += EditableTextBox_TextChanged;
        }
    }

    /// <summary>
    /// Normally records the caret range. When a drop-down opening has set the flag, it restores the
    /// recorded range once and then clears the flag.
    /// </summary>
    private void EditableTextBox_SelectionChanged(object sender, RoutedEventArgs e)
    {
        if (!ignoreNextSelectionChange)
        {
            start = EditableTextBox.SelectionStart;
            length = EditableTextBox.SelectionLength;
        }
        else
        {
            ignoreNextSelectionChange = false;

            EditableTextBox.SelectionStart = start;
            EditableTextBox.SelectionLength = length;
        }
    }

    private bool ignoreNextSelectionChange = false;
    private int start = 0;
    private int length = 0;

    /// <summary>
    /// Saves the caret range and sets the flag, then opens the drop-down with the DropDownOpened
    /// handler detached. Without detaching, opening would clear the filter that was just applied.
    /// </summary>
    private void OpenDropDownWithoutChangingSelection()
    {
        if (!IsDropDownOpen)
        {
            start = EditableTextBox.SelectionStart;
            length = EditableTextBox.SelectionLength;

            ignoreNextSelectionChange = true;

            DropDownOpened -= FilterableComboBox_DropDownChanged;
            IsDropDownOpen = true;
            DropDownOpened += FilterableComboBox_DropDownChanged;
        }
    }

    #endregion

    #region Dependency Properties

    /// <summary>
    /// Holds the current filter text: set while typing, reset to an empty string when the drop-down
    /// opens or closes.
    /// </summary>
    public static readonly DependencyProperty MyFilterProperty =

        DependencyProperty.Register("MyFilter", typeof(string),
        typeof(FilterableComboBox));

    #endregion
}
