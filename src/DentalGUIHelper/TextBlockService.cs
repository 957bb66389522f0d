using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DentalGUIHelper
{
	/// <summary>
	/// Tells whether a text block cuts its text (TextTrimming) because it does not fit its width.
	/// </summary>
	public static class TextBlockService
	{
		private static readonly DependencyPropertyKey IsTextTrimmedPropertyKey = DependencyProperty.RegisterAttachedReadOnly(
			"IsTextTrimmed", typeof(bool), typeof(TextBlockService), new FrameworkPropertyMetadata(false));

		public static readonly DependencyProperty IsTextTrimmedProperty = IsTextTrimmedPropertyKey.DependencyProperty;

		public static bool GetIsTextTrimmed(TextBlock textBlock)
		{
			return (bool)textBlock.GetValue(IsTextTrimmedProperty);
		}

		/// <summary>
		/// Measures the text again and updates IsTextTrimmed.
		/// </summary>
		public static void DoCalculateIsTextTrimmed(TextBlock textBlock)
		{
			bool isTrimmed = false;
			if (textBlock.TextTrimming != TextTrimming.None && !string.IsNullOrEmpty(textBlock.Text))
			{
				Thickness padding = textBlock.Padding;
				double availableWidth = textBlock.ActualWidth - padding.Left - padding.Right;
				double availableHeight = textBlock.ActualHeight - padding.Top - padding.Bottom;
				FormattedText formattedText = UIHelper.GetFormattedText(textBlock.Text, textBlock);
				if (textBlock.TextWrapping == TextWrapping.NoWrap)
				{
					isTrimmed = formattedText.Width > availableWidth;
				}
				else if (availableWidth > 0)
				{
					// Wrapped text is cut when its lines need more height than the block has.
					formattedText.MaxTextWidth = availableWidth;
					isTrimmed = formattedText.Height > availableHeight;
				}
			}
			textBlock.SetValue(IsTextTrimmedPropertyKey, isTrimmed);
		}
	}
}
