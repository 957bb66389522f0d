using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DentalGUIHelper;

/// <summary>
/// Picks a colour with red, green and blue sliders (0 to 255) beside a preview. Alpha is kept
/// from the colour that is set. Setting Color always raises OnColorChanged, as does every move
/// of a slider.
/// </summary>
public class ColorPickerRGB : UserControl, IColorPicker
{
    private readonly Border _preview = new Border { Width = 48, Height = 48, Focusable = true, Margin = new Thickness(0, 0, 8, 0) };
    private readonly Rectangle _frame = new Rectangle { Stroke = Brushes.Black, StrokeThickness = 1, IsHitTestVisible = false };
    private Color _color = Colors.Black;
    private bool _updatingSliders;

    public ColorPickerRGB()
    {
        R = CreateSlider();
        G = CreateSlider();
        B = CreateSlider();

        var sliders = new Grid();
        sliders.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        sliders.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 120 });
        AddRow(sliders, 0, "R", R);
        AddRow(sliders, 1, "G", G);
        AddRow(sliders, 2, "B", B);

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

    public Slider R { get; }

    public Slider G { get; }

    public Slider B { get; }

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

    private Slider CreateSlider()
    {
        var slider = new Slider { Minimum = 0, Maximum = 255, SmallChange = 1, LargeChange = 16, IsSnapToTickEnabled = true, TickFrequency = 1, VerticalAlignment = VerticalAlignment.Center };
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
        _color = Color.FromArgb(_color.A, (byte)Math.Round(R.Value), (byte)Math.Round(G.Value), (byte)Math.Round(B.Value));
        _preview.Background = new SolidColorBrush(_color);
        OnColorChanged?.Invoke(this, _color);
    }

    private void UpdateSliders()
    {
        _updatingSliders = true;
        try
        {
            R.Value = _color.R;
            G.Value = _color.G;
            B.Value = _color.B;
        }
        finally
        {
            _updatingSliders = false;
        }
        _preview.Background = new SolidColorBrush(_color);
    }
}
