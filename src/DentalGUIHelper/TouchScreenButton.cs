/*
 * Renders a touch-screen button to a bitmap without showing it on screen. GetRenderedButton builds
 * a TouchScreenButton from the given texts and active flag, applies the application style keyed by
 * the button type, lays it out inside a Viewbox and returns what
 * ImageHelper.RenderFrameworkElement produces for it. The three dependency properties carry the
 * values that the style can bind to.
 */
using DentalConfig;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace DentalGUIHelper
{
	public class TouchScreenButton : Control
	{
		public static readonly DependencyProperty TopTextProperty = DependencyProperty.Register("TopText", typeof(string), typeof(TouchScreenButton), new PropertyMetadata(null));
		public string TopText
		{
			get => (string)(GetValue(TopTextProperty));
			set => SetValue(TopTextProperty, value);
		}

		public static readonly DependencyProperty BottomTextProperty = DependencyProperty.Register("BottomText", typeof(string), typeof(TouchScreenButton), new PropertyMetadata(null));
		public string BottomText
		{
			get => (string)(GetValue(BottomTextProperty));
			set => SetValue(BottomTextProperty, value);
		}

		public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(TouchScreenButton), new PropertyMetadata(false));
		public bool IsActive
		{
			get => (bool)(GetValue(IsActiveProperty));
			set => SetValue(IsActiveProperty, value);
		}

		public static BitmapSource GetRenderedButton(string topText, string bottomText, bool isActive, out Size controlSize)
		{
			// The style is looked up with the button type as its key. If no such style is found,
			// the method returns null and an empty Size as controlSize.
			if (Application.Current.TryFindResource(typeof(TouchScreenButton)) is Style tsbStyle)
			{
				TouchScreenButton button = new TouchScreenButton
				{
					TopText = topText,
					BottomText = bottomText,
					IsActive = isActive,
					Style = tsbStyle
				};

				Viewbox viewBox = new Viewbox();
				viewBox.Child = button;
				// Measuring with unbounded space and then arranging at the button's desired size
				// gives the button a complete layout before it is rendered. controlSize is read
				// from the Viewbox's actual size after this layout pass.
				viewBox.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
				viewBox.Arrange(new Rect(button.DesiredSize));

				controlSize = new Size(viewBox.ActualWidth, viewBox.ActualHeight);
				return ImageHelper.RenderFrameworkElement(button, null, null, true);
			}

			controlSize = new Size();
			return null;
		}
	}
}
