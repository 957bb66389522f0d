/*
 * Hosts Content together with a separate Overlay object, both rendered by the default template
 * found through the overridden style key. Once loaded, it walks its own visual tree with
 * VisualTreeConfigurator.
 */
using DentalConfig;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DentalGUIHelper
{
    /// <summary>
    /// Lets XAML child elements go into Content without a property element.
    /// </summary>
    [ContentProperty("Content")]
    public class OverlayContentControl : Control
    {
        public static readonly DependencyProperty OverlayProperty = DependencyProperty.Register("Overlay", typeof(object), typeof(OverlayContentControl));

        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(OverlayContentControl));

        public OverlayContentControl()
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                // not needed in the designer and causes several problems if done
                return;
            }
            // this delay is needed to handle dependency properties properly configured
            Loaded += OverlayContentControl_Loaded;
        }

        /// <summary>
        /// Loaded can fire again when the control is re-added to a tree, so the walk may run more
        /// than once per instance.
        /// </summary>
        private void OverlayContentControl_Loaded(object sender, RoutedEventArgs e)
        {
            // configure visual tree to hide buttons / links
            VisualTreeConfigurator.Walk(this);
        }

        static OverlayContentControl()
        {
            // Without this override the control would not pick up its theme style and so would
            // have no template to render.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OverlayContentControl),
                new FrameworkPropertyMetadata(typeof(OverlayContentControl)));
        }

        public object Overlay
        {
            get => GetValue(OverlayProperty);
            set => SetValue(OverlayProperty, value);
        }

        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }
    }
}
