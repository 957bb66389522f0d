/*
 * Chooses a combo box template by placement: content with a ComboBoxItem ancestor, as in the
 * drop-down list, gets DropDownTemplate, and anything else, such as the selected item in the
 * closed box, gets SelectedTemplate.
 */
using System.Windows;
using System.Windows.Controls;

namespace DentalConfig.UI;

public class ComboboxItemTemplateSelector : DataTemplateSelector
{
	public DataTemplate SelectedTemplate { get; set; }
	public DataTemplate DropDownTemplate { get; set; }

	public override DataTemplate SelectTemplate(object item, DependencyObject container)
	{
		var parentCombobox = container.GetVisualParent<ComboBoxItem>();
		return parentCombobox == null ? SelectedTemplate : DropDownTemplate;
	}
}
