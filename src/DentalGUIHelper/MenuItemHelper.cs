using System.Windows;
using System.Windows.Media;

namespace DentalGUIHelper
{
	/// <summary>
	/// Attached background that menu item styles use while the item is checked.
	/// </summary>
	public static class MenuItemHelper
	{
		public static readonly DependencyProperty CheckedBackgroundBrushProperty = DependencyProperty.RegisterAttached(
			"CheckedBackgroundBrush", typeof(Brush), typeof(MenuItemHelper),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Inherits));

		public static void SetCheckedBackgroundBrush(DependencyObject obj, Brush value)
		{
			obj.SetValue(CheckedBackgroundBrushProperty, value);
		}
	}
}
