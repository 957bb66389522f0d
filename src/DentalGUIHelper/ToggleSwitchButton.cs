/*
 * A ToggleButton carrying three text labels, one per check state, that a template can bind to; the
 * defaults are "On", "Off" and "-". The TemplatePart attribute declares a ContentControl, named by
 * PART_Description, that the template is expected to supply.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DentalGUIHelper
{
    [TemplatePart(Name = PART_Description, Type = typeof(System.Windows.Controls.ContentControl))]
    public class ToggleSwitchButton : ToggleButton
    {
        private const string PART_Description = "Description";
        public static readonly DependencyProperty OnLabelProperty =
        DependencyProperty.Register("OnLabel", typeof(string), typeof(ToggleSwitchButton), new PropertyMetadata("On"));

        public string OnLabel
        {
            get { return (string)GetValue(OnLabelProperty); }
            set { SetValue(OnLabelProperty, value); }
        }

        public static readonly DependencyProperty OffLabelProperty =
        DependencyProperty.Register("OffLabel", typeof(string), typeof(ToggleSwitchButton), new PropertyMetadata("Off"));

        public string OffLabel
        {
            get { return (string)GetValue(OffLabelProperty); }
            set { SetValue(OffLabelProperty, value); }
        }

        public static readonly DependencyProperty IndeterminantLabelProperty =
        DependencyProperty.Register("IndeterminantLabel", typeof(string), typeof(ToggleSwitchButton), new PropertyMetadata("-"));

        public string IndeterminantLabel
        {
            get { return (string)GetValue(IndeterminantLabelProperty); }
            set { SetValue(IndeterminantLabelProperty, value); }
        }

        static ToggleSwitchButton()
        {
            // Pointing the default style key at this type makes WPF look up a theme style keyed by
            // ToggleSwitchButton instead of reusing the plain ToggleButton style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToggleSwitchButton), new FrameworkPropertyMetadata(typeof(ToggleSwitchButton)));
        }
    }
}
