/*
 * Attached helpers for brushes and styles. SourceBrush lets a SolidColorBrush take its color from
 * another brush, and TryApplyCustomStyle swaps in a named Style when one can be found.
 */
using System.Windows;
using System.Windows.Media;
using DentalConfig.Extensions;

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

        /// <summary>
        /// Copies only the Color of the newly assigned brush into the brush carrying the property;
        /// on any other object type the change is ignored.
        /// </summary>
        private static void SourceBrushChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender is SolidColorBrush colorBrush)
                colorBrush.Color = ((SolidColorBrush)args.NewValue).Color;
        }
        
        /// <summary>
        /// Ver.3.3.0.0: Added to be able to apply custom styles to FrameworkElements
        /// </summary>
        /// <param name="styleResourceName">Assumes that a resource Style with this key exists in Global.xaml</param>
        /// <param name="target"></param>
        public static void TryApplyCustomStyle(string styleResourceName, FrameworkElement? target)
        {
            if (styleResourceName.IsNotNullNorEmpty() &&
                target != null)
            {
                // TryFindResource searches from the target up through its resource scopes to the
                // application. A missing key, or a resource that is not a Style, leaves the
                // current style untouched.
                if (target.TryFindResource(styleResourceName) is Style style)
                    target.Style = style;
            }
        }
    }
