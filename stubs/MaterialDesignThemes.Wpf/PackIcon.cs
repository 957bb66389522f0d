// Stand-in for the MaterialDesignThemes package (not served here): PackIcon with the Kind values
// that the project's XAML uses, each drawn as a plain glyph in the Foreground brush.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
	/// <summary>The icons that the project's XAML names.</summary>
	public enum PackIconKind
	{
		Magnify,
	}

	/// <summary>A small icon chosen by Kind, 16 x 16 unless Width/Height say otherwise.</summary>
	public class PackIcon : Control
	{
		private const double DefaultSize = 16;

		public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
			nameof(Kind), typeof(PackIconKind), typeof(PackIcon),
			new FrameworkPropertyMetadata(PackIconKind.Magnify, FrameworkPropertyMetadataOptions.AffectsRender));

		static PackIcon()
		{
			ForegroundProperty.OverrideMetadata(typeof(PackIcon),
				new FrameworkPropertyMetadata(SystemColors.ControlTextBrush, FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.AffectsRender));
		}

		public PackIconKind Kind
		{
			get { return (PackIconKind)GetValue(KindProperty); }
			set { SetValue(KindProperty, value); }
		}

		protected override Size MeasureOverride(Size constraint)
		{
			return new Size(System.Math.Min(DefaultSize, constraint.Width), System.Math.Min(DefaultSize, constraint.Height));
		}

		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			return arrangeBounds;
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			double size = System.Math.Min(ActualWidth, ActualHeight);
			if (size <= 0) {
				return;
			}
			// The glyph is laid out on a 24 x 24 grid, centred and scaled to the icon's size.
			double scale = size / 24;
			drawingContext.PushTransform(new TranslateTransform((ActualWidth - size) / 2, (ActualHeight - size) / 2));
			drawingContext.PushTransform(new ScaleTransform(scale, scale));
			var pen = new Pen(Foreground, 2.5) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
			switch (Kind) {
				case PackIconKind.Magnify:
					drawingContext.DrawEllipse(null, pen, new Point(10, 10), 6, 6);
					drawingContext.DrawLine(pen, new Point(14.5, 14.5), new Point(20.5, 20.5));
					break;
			}
			drawingContext.Pop();
			drawingContext.Pop();
		}
	}
}
