/*
 * Lays out children like a wrap panel but gives every child the same size across the wrap
 * direction. Measuring records the largest child height (horizontal) or width (vertical) in
 * maxSize and stores the available size. Measure and arrange run the same placement loop: measure
 * only totals the needed size, while arrange also positions each child.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace DentalGUIHelper
{


	public class UniformWrapPanel : WrapPanel
	{
		/// <summary>
		/// This field is never reset, so it keeps the largest cross-axis size seen over all measure
		/// passes.
		/// </summary>
		private double maxSize = 0.0;
		private Size AvailableSize = Size.Empty;

		protected override Size ArrangeOverride(Size finalSize)
		{
			// Arrange places children within the size last passed to measure. It falls back to
			// finalSize only when no measure with children has happened yet.
			return DoArrangeChildren(this.AvailableSize != Size.Empty ? this.AvailableSize : finalSize, true);
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			if (this.Children.Count == 0)
			{
				return base.MeasureOverride(availableSize);
			}

			for (int i = 0; i < this.Children.Count; i++)
			{
				this.Children[i].Measure(availableSize);
				this.maxSize = Math.Max(this.maxSize, this.Orientation == Orientation.Vertical ? this.Children[i].DesiredSize.Width : this.Children[i].DesiredSize.Height);
			}

			this.AvailableSize = availableSize;

			return this.DoArrangeChildren(availableSize, false);
		}

		private Size DoArrangeChildren(Size availableSize, bool callArrangeOnChildren)
		{
			Point currentPosition = new Point();
			Size accumulativeDesiredSize = new Size();
			Size childSize = new Size();

			for (int i = 0; i < this.Children.Count; i++)
			{
				childSize.Width = this.Orientation == Orientation.Vertical ? this.maxSize : this.Children[i].DesiredSize.Width;
				childSize.Height = this.Orientation == Orientation.Horizontal ? this.maxSize : this.Children[i].DesiredSize.Height;

				// A new line starts only when the current line already holds an item, so an item
				// wider than the panel is still placed at the start of a line. Example:
				// horizontal, width 100, maxSize 20, widths 40, 40, 40. The items land at (0,0)
				// and (40,0), and because 80+40>100 the third lands at (0,20). The returned size
				// is 80 by 40.
				if (this.Orientation == Orientation.Vertical && currentPosition.Y != 0 && currentPosition.Y + childSize.Height > availableSize.Height)
				{
					currentPosition.X += this.maxSize;
					currentPosition.Y = 0;
				}
				else if (this.Orientation == Orientation.Horizontal && currentPosition.X != 0 && currentPosition.X + childSize.Width > availableSize.Width)
				{
					currentPosition.X = 0;
					currentPosition.Y += this.maxSize;
				}

				if (callArrangeOnChildren)
				{
					Rect bounds = new Rect(currentPosition, new Size(childSize.Width, childSize.Height));
					this.Children[i].Arrange(bounds);
				}

				accumulativeDesiredSize.Width = Math.Max(accumulativeDesiredSize.Width, currentPosition.X + childSize.Width);
				accumulativeDesiredSize.Height = Math.Max(accumulativeDesiredSize.Height, currentPosition.Y + childSize.Height);
				currentPosition.X += this.Orientation == Orientation.Horizontal ? childSize.Width : 0;
				currentPosition.Y += this.Orientation == Orientation.Vertical ? childSize.Height : 0;
			}

			return accumulativeDesiredSize;
		}
	}
}
