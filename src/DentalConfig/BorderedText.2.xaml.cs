/*
 * A UserControl that shows the same text in two parts defined in its XAML: labelNumber, and
 * labelNumberBorder, which also has a stroke. Text and each font property write to both parts and
 * read back from labelNumber. StrokeThickness and LabelBorderColor reach only labelNumberBorder.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DentalConfig
{
    /// <summary>
    /// Interaction logic for BorderedText.xaml
    /// </summary>
    public partial class BorderedText : UserControl
    {
        #region dependency properties 

        /// <summary>
        /// Registered without metadata, so it has a null default and no change callback.
        /// </summary>
        [System.ComponentModel.Bindable(true), System.ComponentModel.Category("Appearance")]
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(String), typeof(BorderedText));

        /// <summary>
        /// Registered without metadata; as the type is Double, its default is 0.0.
        /// </summary>
        [System.ComponentModel.Bindable(true), System.ComponentModel.Category("Appearance")]
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(Double), typeof(BorderedText));

        [System.ComponentModel.Bindable(true), System.ComponentModel.Category("Appearance")]
        [Localizability(LocalizationCategory.Font)]
        [System.ComponentModel.TypeConverter(typeof(FontFamilyConverter))]
        public FontFamily FontFamily 
        {
            // Getters read labelNumber only, so they match labelNumberBorder only while both parts
            // were last set through these setters.
            get => labelNumber.FontFamily; 
            set 
            {
                labelNumber.FontFamily = value;
                labelNumberBorder.FontFamily = value;
            } 
        }

        [System.ComponentModel.Bindable(true), System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.TypeConverter(typeof(FontSizeConverter))]
        [Localizability(LocalizationCategory.None)]
        public double FontSize 
        {
            get => labelNumber.FontSize;
            set 
            {
                labelNumber.FontSize = value;
                labelNumberBorder.FontSize = value;
            } 
        }

        [System.ComponentModel.Bindable(true), System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.TypeConverter(typeof(FontStretchConverter))]
        public FontStretch FontStretch 
        { 
            get => labelNumber.FontStretch;
            set 
            {
                labelNumber.FontStretch = value;
                labelNumberBorder.FontStretch = value;
            } 
        }

        [System.ComponentModel.Bindable(true), System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.TypeConverter(typeof(FontStyleConverter))]
        public FontStyle FontStyle 
        { 
            get => labelNumber.FontStyle;
            set 
            {
                labelNumber.FontStyle = value;
                labelNumberBorder.FontStyle = value;
            } 
        }

        [System.ComponentModel.Bindable(true), System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.TypeConverter(typeof(FontWeightConverter))]
        public FontWeight FontWeight 
        { 
            get => labelNumber.FontWeight; 
            set 
            {
                labelNumber.FontWeight = value;
                labelNumberBorder.FontWeight = value;
            } 
        }

        public string Text
        {
            // Each new value goes to both parts, so they show the same string whenever it is set
            // here.
            get => labelNumber.Text;
            set 
            {
                labelNumber.Text = value;
                labelNumberBorder.Text = value;
            }
        }

        public double StrokeThickness
        { 
            // Only labelNumberBorder has a stroke, so this property and LabelBorderColor leave
            // labelNumber untouched.
            get => labelNumberBorder.StrokeThickness; 
            set => labelNumberBorder.StrokeThickness = value; 
        }

        public Brush LabelBorderColor
        { 
            get => labelNumberBorder.Stroke; 
            set => labelNumberBorder.Stroke = value; 
        }

        #endregion

        public BorderedText()
        {
            InitializeComponent();
            // Bindings inside the XAML resolve against this control's own properties. Any
            // DataContext from outside is no longer inherited by this control or its children.
            DataContext = this;
        }
    }
}
