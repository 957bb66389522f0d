/*
 * Picks one of two checkbox templates from the global light-mode setting and ignores the item
 * itself; the setting is read on each selection, so a change only affects templates chosen
 * afterwards.
 */
using System.Windows;
using System.Windows.Controls;

namespace DentalConfig.UI;

public class CheckboxTemplateSelector : DataTemplateSelector
{
	public DataTemplate ColorfulTemplate { get; set; }
	public DataTemplate LightModeTemplate { get; set; }

	public override DataTemplate SelectTemplate(object item, DependencyObject container)
	{
		var useLightMode = ConfigBase.ApplicationSettings.GroupSelectorLightMode;

		return useLightMode ? LightModeTemplate : ColorfulTemplate;
	}
}
