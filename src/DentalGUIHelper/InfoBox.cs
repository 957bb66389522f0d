using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DentalGUIHelper
{
	/// <summary>
	/// A framed line of information text (e.g. what the user still has to do before a dialog can be
	/// confirmed). It collapses while its text is empty.
	/// </summary>
	public class InfoBox : Border
	{
		public static readonly DependencyProperty TextProperty =
			DependencyProperty.Register(nameof(Text), typeof(string), typeof(InfoBox), new PropertyMetadata(null, OnTextChanged));

		private readonly TextBlock _textBlock = new TextBlock { TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };

		public InfoBox()
		{
			BorderThickness = new Thickness(1);
			BorderBrush = SystemColors.HighlightBrush;
			Background = SystemColors.InfoBrush;
			Padding = new Thickness(6, 3, 6, 3);
			Margin = new Thickness(0, 4, 0, 4);
			Child = _textBlock;
			Visibility = Visibility.Collapsed;
		}

		public string Text
		{
			get => (string)GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

		private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var box = (InfoBox)d;
			box._textBlock.Text = e.NewValue as string;
			box.Visibility = string.IsNullOrEmpty(e.NewValue as string) ? Visibility.Collapsed : Visibility.Visible;
		}
	}
}
