/*
 * Shows a styled text label over an element as a single-child adorner, sized to the element's
 * desired size and centred horizontally.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace DentalGUIHelper
{
	public class TextBlockAdorner : Adorner
	{
		private readonly System.Windows.Controls.TextBlock adornerTextBlock;

		public TextBlockAdorner(System.Windows.UIElement adornedElement, string label, System.Windows.Style labelStyle) : base(adornedElement)
		{
			adornerTextBlock = new System.Windows.Controls.TextBlock
			{
				Style = labelStyle,
				Text = label
			};
			HorizontalAlignment = HorizontalAlignment.Center;
		}

		/// <summary>
		/// The label is measured for its own layout, but the adorner reports the adorned element's
		/// size so it covers that element.
		/// </summary>
		protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
		{
			adornerTextBlock.Measure(constraint);
			return AdornedElement.DesiredSize;
		}

		protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
		{
			adornerTextBlock.Arrange(new Rect(finalSize));
			return finalSize;
		}

		/// <summary>
		/// The index is ignored because there is exactly one child.
		/// </summary>
		protected override Visual GetVisualChild(int index) => adornerTextBlock;

		protected override int VisualChildrenCount => 1;
	}
}
