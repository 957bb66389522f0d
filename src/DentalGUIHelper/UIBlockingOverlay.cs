/*
 * Declares a templated overlay control that carries a message text and an icon as dependency
 * properties for its style to display. ShowingMessage starts as an empty string and ShowingIcon
 * starts as null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DentalGUIHelper
{

	public class UIBlockingOverlay : Control    
	{
		public static readonly DependencyProperty ShowingMessageProperty = DependencyProperty.Register("ShowingMessage", typeof(string), 
			typeof(UIBlockingOverlay), new PropertyMetadata(string.Empty));
		public string ShowingMessage
		{
			get => (string)(GetValue(ShowingMessageProperty));
			set => SetValue(ShowingMessageProperty, value);
		}

		public static readonly DependencyProperty ShowingIconProperty = DependencyProperty.Register("ShowingIcon", typeof(ImageSource), 
			typeof(UIBlockingOverlay), new PropertyMetadata(null));
		public ImageSource ShowingIcon
		{
			get => (ImageSource)(GetValue(ShowingIconProperty));
			set => SetValue(ShowingIconProperty, value);
		}

		/// <summary>
		/// Overriding the default style key makes WPF look up the theme style keyed by
		/// UIBlockingOverlay instead of the style for the base Control.
		/// </summary>
		static UIBlockingOverlay()
		{
			//To change built-in styling to custom styling -> set target type to custom control type (instead using dot syntax with string)
			DefaultStyleKeyProperty.OverrideMetadata(typeof(UIBlockingOverlay), new FrameworkPropertyMetadata(typeof(UIBlockingOverlay)));
		}
	}
}
