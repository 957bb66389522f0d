using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DentalGUIHelper;

/// <summary>
/// A colour picker made of labelled sliders beside a colour preview (ColorPickerRGB,
/// ColorPickerHSL). Alpha is kept from the colour that is set. Setting Color always raises
/// OnColorChanged, as does every move of a slider by the user.
/// </summary>
public abstract class ColorPickerSliderBase : UserControl, IColorPicker
{
    private readonly Border _preview = new Border { Width = 48, Height = 48, Focusable = true, Margin = new Thickness(0, 0, 8, 0) };
    private readonly Rectangle _frame = new Rectangle { Stroke = Brushes.Black, StrokeThickness = 1, IsHitTestVisible = false };
    private Color _color = Colors.Black;
    private bool _updatingSliders;

    public event ColorPickerColorChangedHandler OnColorChanged;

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

    /// <summary>
    /// Sets the sliders to a colour.
    /// </summary>
    protected abstract void ColorToSliders(Color color);

    /// <summary>
    /// The colour the sliders stand for, with the given alpha.
    /// </summary>
    protected abstract Color SlidersToColor(byte alpha);

    protected Slider CreateSlider(double maximum, double smallChange, double largeChange, bool snapToWholeNumbers)
    {
        var slider = new Slider
        {
            Minimum = 0,
            Maximum = maximum,
            SmallChange = smallChange,
            LargeChange = largeChange,
            IsSnapToTickEnabled = snapToWholeNumbers,
            TickFrequency = 1,
            VerticalAlignment = VerticalAlignment.Center
        };
        slider.ValueChanged += Slider_ValueChanged;
        return slider;
    }

    /// <summary>
    /// Lays out the preview and one row per labelled slider, then shows the current colour.
    /// </summary>
    protected void BuildLayout(params (string Label, Slider Slider)[] rows)
    {
        var sliders = new Grid();
        sliders.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        sliders.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 120 });
        for (int row = 0; row < rows.Length; row++)
        {
            sliders.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var text = new TextBlock { Text = rows[row].Label, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) };
            Grid.SetRow(text, row);
            Grid.SetRow(rows[row].Slider, row);
            Grid.SetColumn(rows[row].Slider, 1);
            sliders.Children.Add(text);
            sliders.Children.Add(rows[row].Slider);
        }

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

    private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (_updatingSliders)
            return;
        _color = SlidersToColor(_color.A);
        _preview.Background = new SolidColorBrush(_color);
        OnColorChanged?.Invoke(this, _color);
    }

    private void UpdateSliders()
    {
        _updatingSliders = true;
        try
        {
            ColorToSliders(_color);
        }
        finally
        {
            _updatingSliders = false;
        }
        _preview.Background = new SolidColorBrush(_color);
    }
}
