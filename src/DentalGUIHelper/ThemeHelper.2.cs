/*
 * Attached SourceBrush property for SolidColorBrush objects. When its value changes on a brush,
 * the change callback copies the new brush's Color onto that brush, so it takes on the source's
 * colour as it is at that moment. Objects that are not a SolidColorBrush ignore the change.
 */
using System.Windows;
using System.Windows.Media;

namespace DentalGUIHelper;

public class ThemeHelper : DependencyObject
{
    public static readonly DependencyProperty SourceBrushProperty =
        DependencyProperty.RegisterAttached("SourceBrush", typeof(SolidColorBrush), typeof(ThemeHelper),
            new PropertyMetadata(SourceBrushChanged));

    public static SolidColorBrush GetSourceBrush(DependencyObject d)
    {
        return (SolidColorBrush)d.GetValue(SourceBrushProperty);
    }

    public static void SetSourceBrush(DependencyObject d, SolidColorBrush value)
    {
        d.SetValue(SolidColorBrush.ColorProperty, value.Color);
    }

    private static void SourceBrushChanged(object sender, DependencyPropertyChangedEventArgs args)
    {
        if (sender is SolidColorBrush brush) brush.Color = ((SolidColorBrush)args.NewValue).Color;
    }
}
