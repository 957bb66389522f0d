using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DentalGUIHelper;

/// <summary>
/// Picks a colour by hue (0 to 360 degrees), saturation and lightness (0 to 1) beside a preview.
/// Alpha is kept from the colour that is set. Setting Color always raises OnColorChanged, as does
/// every move of a slider.
/// </summary>
public class ColorPickerHSL : UserControl, IColorPicker
{
    private readonly Border _preview = new Border { Width = 48, Height = 48, Focusable = true, Margin = new Thickness(0, 0, 8, 0) };
    private readonly Rectangle _frame = new Rectangle { Stroke = Brushes.Black, StrokeThickness = 1, IsHitTestVisible = false };
    private Color _color = Colors.Black;
    private bool _updatingSliders;

    public ColorPickerHSL()
    {
        H = CreateSlider(360, 1, 15);
        S = CreateSlider(1, 0.01, 0.1);
        L = CreateSlider(1, 0.01, 0.1);

        var sliders = new Grid();
        sliders.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        sliders.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 120 });
        AddRow(sliders, 0, "H", H);
        AddRow(sliders, 1, "S", S);
        AddRow(sliders, 2, "L", L);

        var previewHost = new Grid();
        previewHost.Children.Add(_preview);
        previewHost.Children.Add(_frame);
        _frame.Margin = _preview.Margin;

        var panel = new DockPanel();
        DockPanel.SetDock(previewHost, Dock.Left);
        panel.Children.Add(previewHost);
        panel.Children.Add(sliders);
        Content = panel;

        UpdateSliders();
    }

    public event ColorPickerColorChangedHandler OnColorChanged;

    /// <summary>
    /// Hue in degrees, 0 to 360.
    /// </summary>
    public Slider H { get; }

    /// <summary>
    /// Saturation, 0 to 1.
    /// </summary>
    public Slider S { get; }

    /// <summary>
    /// Lightness, 0 to 1.
    /// </summary>
    public Slider L { get; }

    /// <summary>
    /// The colour preview, which takes the keyboard focus away from text boxes.
    /// </summary>
    public IInputElement C => _preview;

    public Color Color
    {
        get => _color;
        set
        {
            _color = value;
            UpdateSliders();
            OnColorChanged?.Invoke(this, _color);
        }
    }

    /// <summary>
    /// Visibility of the frame around the preview.
    /// </summary>
    public Visibility ColorFrameVisibility
    {
        get => _frame.Visibility;
        set => _frame.Visibility = value;
    }

    private Slider CreateSlider(double maximum, double smallChange, double largeChange)
    {
        var slider = new Slider { Minimum = 0, Maximum = maximum, SmallChange = smallChange, LargeChange = largeChange, VerticalAlignment = VerticalAlignment.Center };
        slider.ValueChanged += Slider_ValueChanged;
        return slider;
    }

    private static void AddRow(Grid grid, int row, string label, Slider slider)
    {
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        var text = new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) };
        Grid.SetRow(text, row);
        Grid.SetRow(slider, row);
        Grid.SetColumn(slider, 1);
        grid.Children.Add(text);
        grid.Children.Add(slider);
    }

    private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (_updatingSliders)
            return;
        _color = FromHsl(_color.A, H.Value, S.Value, L.Value);
        _preview.Background = new SolidColorBrush(_color);
        OnColorChanged?.Invoke(this, _color);
    }

    private void UpdateSliders()
    {
        ToHsl(_color, out double h, out double s, out double l);
        _updatingSliders = true;
        try
        {
            H.Value = h;
            S.Value = s;
            L.Value = l;
        }
        finally
        {
            _updatingSliders = false;
        }
        _preview.Background = new SolidColorBrush(_color);
    }

    private static void ToHsl(Color c, out double h, out double s, out double l)
    {
        double r = c.R / 255d, g = c.G / 255d, b = c.B / 255d;
        double max = Math.Max(r, Math.Max(g, b));
        double min = Math.Min(r, Math.Min(g, b));
        double d = max - min;
        l = (max + min) / 2;
        if (d == 0)
        {
            h = 0;
            s = 0;
            return;
        }
        s = d / (1 - Math.Abs(2 * l - 1));
        if (max == r)
            h = 60 * (((g - b) / d) % 6);
        else if (max == g)
            h = 60 * ((b - r) / d + 2);
        else
            h = 60 * ((r - g) / d + 4);
        if (h < 0)
            h += 360;
    }

    private static Color FromHsl(byte a, double h, double s, double l)
    {
        double c = (1 - Math.Abs(2 * l - 1)) * s;
        double hp = (h % 360) / 60;
        double x = c * (1 - Math.Abs(hp % 2 - 1));
        double r = 0, g = 0, b = 0;
        if (hp < 1) { r = c; g = x; }
        else if (hp < 2) { r = x; g = c; }
        else if (hp < 3) { g = c; b = x; }
        else if (hp < 4) { g = x; b = c; }
        else if (hp < 5) { r = x; b = c; }
        else { r = c; b = x; }
        double m = l - c / 2;
        return Color.FromArgb(a, ToByte(r + m), ToByte(g + m), ToByte(b + m));
    }

    private static byte ToByte(double v) => (byte)Math.Round(Math.Clamp(v, 0, 1) * 255);
}
