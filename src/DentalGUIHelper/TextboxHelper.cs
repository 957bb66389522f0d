using System.Windows;
using System.Windows.Input;

namespace DentalGUIHelper
{
	/// <summary>
	/// Attached settings that text box styles read: whether the clear-text button is shown, the
	/// command that button runs, and whether the hint (watermark) is shown.
	/// </summary>
	public static class TextboxHelper
	{
		public static readonly DependencyProperty ClearTextButtonProperty = DependencyProperty.RegisterAttached(
			"ClearTextButton", typeof(bool), typeof(TextboxHelper), new FrameworkPropertyMetadata(false));

		public static void SetClearTextButton(DependencyObject obj, bool value)
		{
			obj.SetValue(ClearTextButtonProperty, value);
		}

		public static readonly DependencyProperty ButtonCommandProperty = DependencyProperty.RegisterAttached(
			"ButtonCommand", typeof(ICommand), typeof(TextboxHelper), new FrameworkPropertyMetadata(null));

		public static void SetButtonCommand(DependencyObject obj, ICommand value)
		{
			obj.SetValue(ButtonCommandProperty, value);
		}

		public static readonly DependencyProperty HintIsVisibleProperty = DependencyProperty.RegisterAttached(
			"HintIsVisible", typeof(bool), typeof(TextboxHelper), new FrameworkPropertyMetadata(true));

		public static void SetHintIsVisible(DependencyObject obj, bool value)
		{
			obj.SetValue(HintIsVisibleProperty, value);
		}
	}
}
