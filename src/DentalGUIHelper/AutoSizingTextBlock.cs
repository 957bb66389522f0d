/*
 * Hosts a private TextBlock as its only visual and logical child and shrinks that child's font
 * during measuring. Each change of Text is copied into the child. Each measure pass works out one
 * font size from the text's width at FontSize, then measures the child inside the padding. Arrange
 * then places the child at the padding offset.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DentalGUIHelper;

/// <summary>
/// Shows Text on one line and lowers the font size (down to MinFontSize) until the text fits the
/// width it gets. Its FontSize is the largest size used; the other font settings pass on as set.
/// </summary>
public class AutoSizingTextBlock : Control
{
    /// <summary>
    /// The change callback copies each new Text into the inner TextBlock, and AffectsMeasure reruns
    /// MeasureOverride so the font size is worked out again.
    /// </summary>
    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(nameof(Text), typeof(string), typeof(AutoSizingTextBlock),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsMeasure,
                (d, e) => ((AutoSizingTextBlock)d)._textBlock.Text = (string)e.NewValue));

    public static readonly DependencyProperty MinFontSizeProperty =
        DependencyProperty.Register(nameof(MinFontSize), typeof(double), typeof(AutoSizingTextBlock),
            new FrameworkPropertyMetadata(6d, FrameworkPropertyMetadataOptions.AffectsMeasure));

    private readonly TextBlock _textBlock = new TextBlock();

    public AutoSizingTextBlock()
    {
        AddVisualChild(_textBlock);
        AddLogicalChild(_textBlock);
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public double MinFontSize
    {
        get => (double)GetValue(MinFontSizeProperty);
        set => SetValue(MinFontSizeProperty, value);
    }

    protected override int VisualChildrenCount => 1;

    protected override Visual GetVisualChild(int index)
    {
        if (index != 0)
            throw new ArgumentOutOfRangeException(nameof(index));
        return _textBlock;
    }

    protected override Size MeasureOverride(Size constraint)
    {
        double available = constraint.Width - Padding.Left - Padding.Right;
        double fontSize = FontSize;
        // With unbounded width or no text the font stays at FontSize.
        if (!double.IsInfinity(available) && !string.IsNullOrEmpty(Text))
        {
            var formatted = new FormattedText(Text, CultureInfo.CurrentCulture, FlowDirection,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, Brushes.Black,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);
            // Measured once at FontSize; e.g. FontSize 20, width 300 and 150 free gives 20 × 150 /
            // 300 = 10, while padding wider than the control leaves 0 free and so gives
            // MinFontSize.
            double width = formatted.WidthIncludingTrailingWhitespace;
            // the width of a text grows in step with its font size
            if (width > available && width > 0)
                fontSize = Math.Max(MinFontSize, FontSize * Math.Max(0, available) / width);
        }
        _textBlock.FontSize = fontSize;

        // Negative room is clamped to 0 so the child is never measured with a negative size; the
        // padding is added back onto the returned size.
        _textBlock.Measure(new Size(Math.Max(0, available), Math.Max(0, constraint.Height - Padding.Top - Padding.Bottom)));
        Size desired = _textBlock.DesiredSize;
        return new Size(desired.Width + Padding.Left + Padding.Right, desired.Height + Padding.Top + Padding.Bottom);
    }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        _textBlock.Arrange(new Rect(Padding.Left, Padding.Top,
            Math.Max(0, arrangeBounds.Width - Padding.Left - Padding.Right),
            Math.Max(0, arrangeBounds.Height - Padding.Top - Padding.Bottom)));
        return arrangeBounds;
    }
}
