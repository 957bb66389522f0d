/*
 * Markup extension that builds an Image animated through ImageSequence, optionally wrapped in a
 * StackPanel with header and description text. Each ProvideValue call builds new elements.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DentalGUIHelper
{
    public class ImageSequenceExtension : MarkupExtension
	{
		public double Width { get; set; } = double.PositiveInfinity;

		public double Height { get; set; } = double.PositiveInfinity;

		public int? TimePerFrame { get; set; }

		public string Name { get; set; }

		public string Header { get; set; }

		public string DescriptionBelow { get; set; }

		public double TextMaxWidth { get; set; } = double.PositiveInfinity;

		public ImageSequenceExtension(string name)
		{
			Name = name;
		}

		public ImageSequenceExtension(string name, double width, double height): this(name)
		{
			Width = width;
			Height = height;
		}

		public ImageSequenceExtension(string name, double size) : this(name, size, size)
		{
		}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			// Width and Height cap the image through MaxWidth and MaxHeight; the infinite defaults
			// leave it unlimited.
			var img = new Image
			{
				MaxWidth = Width,
				MaxHeight = Height,
				Stretch = System.Windows.Media.Stretch.UniformToFill
			};
			// The new Image is not yet loaded, so its animation starts on Loaded, after
			// TimePerFrame below has been set.
			ImageSequence.SetName(img, Name);

			// When TimePerFrame is left null, the attached default of 1000 ms applies.
			if (TimePerFrame != null)
				ImageSequence.SetTimePerFrame(img, TimePerFrame.Value);

			var isHeaderSet = !string.IsNullOrEmpty(Header);
			var isDescBelowSet = !string.IsNullOrEmpty(DescriptionBelow);

			// With neither text set, the bare Image is returned. Otherwise header, image and
			// description stack top to bottom, with 12 and 8 units of spacing around the image.
			if (!isHeaderSet && !isDescBelowSet)
				return img;

			var stackPanel = new StackPanel();

			if (isHeaderSet)
			{
				stackPanel.Children.Add(new TextBlock
				{
					Text = Header,
					Margin = new Thickness(0, 0, 0, 12),
					MaxWidth = TextMaxWidth,
					TextWrapping = TextWrapping.Wrap,
				});
			}

			stackPanel.Children.Add(img);

			if (isDescBelowSet)
			{
				stackPanel.Children.Add(new TextBlock
				{
					Text = DescriptionBelow,
					Margin = new Thickness(0, 8, 0, 0),
					MaxWidth = TextMaxWidth,
					TextWrapping = TextWrapping.Wrap,
				});
			}

			return stackPanel;
		}
	}
}
