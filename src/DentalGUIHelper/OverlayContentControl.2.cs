/*
 * Defines a Control that carries two arbitrary objects, Content and Overlay, for its template to
 * place, with Overlay described as a square in a corner of the content. The static constructor
 * points the default style key at this type, so the control's look comes from a style keyed to it.
 * The ContentProperty attribute sends a XAML child into Content. Once loaded outside the designer,
 * the control passes itself to VisualTreeConfigurator.Walk.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DentalConfig;

namespace DentalGUIHelper
{
    /// <summary>
    /// Custom Control Library Control: OverlayContentControl.
    /// The OverlayContentControl allows for a square overlay in the corner of any Control class derivative
    /// EG Button
    /// </summary>
    [ContentProperty("Content")]
    public class OverlayContentControl : Control
    {
        public static readonly DependencyProperty OverlayProperty =
           DependencyProperty.Register("Overlay", typeof(object), typeof(OverlayContentControl), new PropertyMetadata());

        /// <summary>
        /// Declared here because Control has no Content of its own. Neither Content nor Overlay has
        /// a default value or a change callback.
        /// </summary>
        public static readonly DependencyProperty ContentProperty =
           DependencyProperty.Register("Content", typeof(object), typeof(OverlayContentControl), new PropertyMetadata());

        static OverlayContentControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OverlayContentControl),
              new FrameworkPropertyMetadata(typeof(OverlayContentControl)));
        }

        public OverlayContentControl()
        {
            // In the designer, no Loaded handler is attached, so Walk never runs there.
            if (DesignerProperties.GetIsInDesignMode(this))
            { return; }

            Loaded += OverlayContentControl_Loaded;
        }

        private void OverlayContentControl_Loaded(object sender, RoutedEventArgs e)
        {
            VisualTreeConfigurator.Walk(this);
        }

        public object Overlay
        {
            get { return GetValue(OverlayProperty); }
            set { SetValue(OverlayProperty, value); }
        }

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }
    }
}
