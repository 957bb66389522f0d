/*
 * Turns a string into outline geometry that WPF's Shape base class fills with Fill and outlines
 * with Stroke. Setting the text or any of the five font properties runs OnTextChanged, which
 * rebuilds the cached geometry in CreateTextGeometry. DefiningGeometry hands that cache to Shape
 * for both measuring and rendering. The font properties join TextElement's own, so they can take
 * their values from ancestor elements.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DentalConfig
{
	/// <summary>
	/// Draws a text as a shape, so that it can be filled and outlined with a stroke (see
	/// BorderedText, which lays an outlined copy beneath a filled one).
	/// </summary>
	public class TextPath : Shape
	{
		/// <summary>
		/// The empty default keeps the geometry empty until a text is set, since the callback runs
		/// only when a value changes.
		/// </summary>
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextPath),
			new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender, OnTextChanged));
		/// <summary>
		/// The fields hold TextElement's property objects themselves, so setting one of these
		/// properties on a parent element also reaches this shape.
		/// </summary>
		public static readonly DependencyProperty FontFamilyProperty = TextElementProperty(System.Windows.Documents.TextElement.FontFamilyProperty);
		public static readonly DependencyProperty FontSizeProperty = TextElementProperty(System.Windows.Documents.TextElement.FontSizeProperty);
		public static readonly DependencyProperty FontStretchProperty = TextElementProperty(System.Windows.Documents.TextElement.FontStretchProperty);
		public static readonly DependencyProperty FontStyleProperty = TextElementProperty(System.Windows.Documents.TextElement.FontStyleProperty);
		public static readonly DependencyProperty FontWeightProperty = TextElementProperty(System.Windows.Documents.TextElement.FontWeightProperty);

		/// <summary>
		/// Empty until the first change, so a shape that never gets a text draws nothing and
		/// measures as zero.
		/// </summary>
		private Geometry _textGeometry = Geometry.Empty;

		static TextPath()
		{
			// Without a fill the text would be invisible; it is black unless set otherwise.
			FillProperty.OverrideMetadata(typeof(TextPath), new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender));
		}

		private static DependencyProperty TextElementProperty(DependencyProperty property)
		{
			// The default is copied from TextElement's own metadata, and the flags make a new font
			// re-measure and redraw the shape just as a new text does.
			return property.AddOwner(typeof(TextPath), new FrameworkPropertyMetadata(property.DefaultMetadata.DefaultValue,
				FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.Inherits, OnTextChanged));
		}

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public FontFamily FontFamily
		{
			get { return (FontFamily)GetValue(FontFamilyProperty); }
			set { SetValue(FontFamilyProperty, value); }
		}

		public double FontSize
		{
			get { return (double)GetValue(FontSizeProperty); }
			set { SetValue(FontSizeProperty, value); }
		}

		public FontStretch FontStretch
		{
			get { return (FontStretch)GetValue(FontStretchProperty); }
			set { SetValue(FontStretchProperty, value); }
		}

		public FontStyle FontStyle
		{
			get { return (FontStyle)GetValue(FontStyleProperty); }
			set { SetValue(FontStyleProperty, value); }
		}

		public FontWeight FontWeight
		{
			get { return (FontWeight)GetValue(FontWeightProperty); }
			set { SetValue(FontWeightProperty, value); }
		}

		/// <summary>
		/// Shape uses this for its size and its drawing, so it must be rebuilt before the next
		/// layout pass after any change.
		/// </summary>
		protected override Geometry DefiningGeometry
		{
			get { return _textGeometry; }
		}

		/// <summary>
		/// Shared by all six properties; it rebuilds the geometry from the current values of every
		/// one of them, not only the one that changed.
		/// </summary>
		private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((TextPath)d).CreateTextGeometry();
		}

		private void CreateTextGeometry()
		{
			if (string.IsNullOrEmpty(Text))
			{
				_textGeometry = Geometry.Empty;
				return;
			}
			// The brush only satisfies the constructor, because only the outline is kept and the
			// colour comes from Fill. PixelsPerDip makes the glyph shapes match the monitor's DPI.
			var formattedText = new FormattedText(Text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
				new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
			// Building at (0, 0) puts the text's top-left corner at the shape's own origin.
			_textGeometry = formattedText.BuildGeometry(new Point(0, 0));
		}
	}
}
