/*
 * A UserControl that shows the same text through two inner elements from its XAML, labelNumber and
 * labelNumberBorder. Font and text setters write to both so the two stay matched, while stroke
 * thickness and stroke brush reach only labelNumberBorder. The font and text properties hide the
 * inherited ones with new, so a caller holding the control as a UserControl or Control sets the
 * base properties instead of the inner elements.
 */
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DentalConfig
{
	public partial class BorderedText : UserControl
	{
		/// <summary>
		/// Getters read only labelNumber. They agree with labelNumberBorder as long as the values
		/// are changed through these setters.
		/// </summary>
		[Bindable(true), Category("Appearance"), Localizability(LocalizationCategory.Font), TypeConverter(typeof(FontFamilyConverter))]
		public new FontFamily FontFamily
		{
			get { return labelNumber.FontFamily; }
			set { labelNumber.FontFamily = value; labelNumberBorder.FontFamily = value; }
		}
		[Bindable(true), Category("Appearance"), TypeConverter(typeof(FontSizeConverter)), Localizability(LocalizationCategory.None)]
		public new double FontSize
		{
			get { return labelNumber.FontSize; }
			set { labelNumber.FontSize = value; labelNumberBorder.FontSize = value; }
		}
		[Bindable(true), Category("Appearance"), TypeConverter(typeof(FontStretchConverter))]
		public new FontStretch FontStretch
		{
			get { return labelNumber.FontStretch; }
			set { labelNumber.FontStretch = value; labelNumberBorder.FontStretch = value; }
		}

		[Bindable(true), Category("Appearance"), TypeConverter(typeof(FontStyleConverter))]
		public new FontStyle FontStyle
		{
			get { return labelNumber.FontStyle; }
			set { labelNumber.FontStyle = value; labelNumberBorder.FontStyle = value; }
		}
		[Bindable(true), Category("Appearance"), TypeConverter(typeof(FontWeightConverter))]
		public new FontWeight FontWeight
		{
			get { return labelNumber.FontWeight; }
			set { labelNumber.FontWeight = value; labelNumberBorder.FontWeight = value; }
		}

		[Bindable(true), Category("Appearance")]
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(BorderedText));
		public new string Text
		{
			get { return labelNumber.Text; }
			set { labelNumber.Text = value; labelNumberBorder.Text = value; }
		}

		[Bindable(true), Category("Appearance")]
		public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(BorderedText));
		/// <summary>
		/// Affects only labelNumberBorder. labelNumber has no stroke.
		/// </summary>
		public double StrokeThickness
		{
			get { return labelNumberBorder.StrokeThickness; }
			set { labelNumberBorder.StrokeThickness = value; }
		}

		public Brush LabelBorderColor
		{
			get { return labelNumberBorder.Stroke; }
			set { labelNumberBorder.Stroke = value; }
		}

		public BorderedText()
		{
			InitializeComponent();
			// Lets the control's own XAML bind to these properties. Bindings placed on a
			// BorderedText instance without an explicit source then resolve against the control,
			// not an outer DataContext.
			this.DataContext = this;
		}
	}

}
