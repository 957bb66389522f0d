using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;


namespace DentalGUIHelper
{
	/// <summary>
	/// Drawing visual adorner that draws a text block on top of another element.
	/// The text block is by default centred horizontally within the adorned element.
	/// </summary>
	public class TextBlockAdorner : Adorner
	{
		private readonly TextBlock adornerTextBlock;

		/// <summary>
		/// Main constructor.
		/// </summary>
		/// <param name="adornedElement">Element on top of which the adorner will be drawn.</param>
		/// <param name="label">Label contents for the TextBlockAdorner.</param>
		/// <param name="labelStyle">Style to be applied to the TextBlock for TextBlockAdorner.</param>
		public TextBlockAdorner(UIElement adornedElement, string label, Style labelStyle) : base(adornedElement)
		{
			//We're using a regular TextBlock as the adorner element.
			//The adorner itself is centred horizontally within the host parent.
			adornerTextBlock = new TextBlock()
			{
				Style = labelStyle,
				Text = label
			};

			HorizontalAlignment = HorizontalAlignment.Center;
		}

		/// <inheritdoc />
		protected override Size MeasureOverride(Size constraint)
		{
			adornerTextBlock.Measure(constraint);
			// The adorner reports the adorned element's size rather than the text size, so it
			// covers the host exactly.
			return AdornedElement.DesiredSize;
		}

		/// <inheritdoc />
		protected override Size ArrangeOverride(Size finalSize)
		{
			// The TextBlock is given the full area. HorizontalAlignment set on the adorner centres
			// the adorner itself, while the text position depends on labelStyle.
			adornerTextBlock.Arrange(new Rect(finalSize));
			return finalSize;
		}

		/// <inheritdoc />
		protected override Visual GetVisualChild(int index)
		{
			//We're only handling one child.
			return adornerTextBlock;
		}

		/// <inheritdoc />
		protected override int VisualChildrenCount
		{
			//We're only handling one child.
			get { return 1; }
		}
	}
}
