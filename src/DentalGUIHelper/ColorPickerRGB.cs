/*
 * Maps the colour's red, green and blue bytes straight onto three sliders and back, keeping the
 * alpha handed in.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace DentalGUIHelper;

/// <summary>
/// Picks a colour with red, green and blue sliders (0 to 255) beside a preview.
/// </summary>
public class ColorPickerRGB : ColorPickerSliderBase
{
    public ColorPickerRGB()
    {
        // Snapping to ticks of 1 keeps the values whole.
        R = CreateSlider(255, 1, 16, true);
        G = CreateSlider(255, 1, 16, true);
        B = CreateSlider(255, 1, 16, true);
        BuildLayout(("R", R), ("G", G), ("B", B));
    }

    public Slider R { get; }

    public Slider G { get; }

    public Slider B { get; }

    protected override void ColorToSliders(Color color)
    {
        R.Value = color.R;
        G.Value = color.G;
        B.Value = color.B;
    }

    protected override Color SlidersToColor(byte alpha)
    {
        // Rounded before the byte cast, so any fractional slider value gives the nearest byte.
        return Color.FromArgb(alpha, (byte)Math.Round(R.Value), (byte)Math.Round(G.Value), (byte)Math.Round(B.Value));
    }
}
