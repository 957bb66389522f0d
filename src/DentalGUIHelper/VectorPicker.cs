using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace DentalGUIHelper;

/// <summary>
/// Picks a 3D vector with one ValueSlider per component (X, Y, Z; configure their ranges
/// there). Raises ValueChanged when the user changes a component or Value is set to another
/// vector.
/// </summary>
public class VectorPicker : UserControl
{
    private bool _settingValue;

    public VectorPicker()
    {
        X = CreateSlider("X");
        Y = CreateSlider("Y");
        Z = CreateSlider("Z");

        var panel = new StackPanel();
        panel.Children.Add(X);
        panel.Children.Add(Y);
        panel.Children.Add(Z);
        Content = panel;
    }

    public event VectorPickerValueChangedHandler ValueChanged;

    public ValueSlider X { get; }

    public ValueSlider Y { get; }

    public ValueSlider Z { get; }

    /// <summary>
    /// The vector; a component without a value counts as 0.
    /// </summary>
    public Vector3D Value
    {
        get => new Vector3D(X.Value ?? 0d, Y.Value ?? 0d, Z.Value ?? 0d);
        set
        {
            if (Value == value)
                return;
            _settingValue = true;
            try
            {
                X.Value = value.X;
                Y.Value = value.Y;
                Z.Value = value.Z;
            }
            finally
            {
                _settingValue = false;
            }
            ValueChanged?.Invoke(this);
        }
    }

    private ValueSlider CreateSlider(string description)
    {
        var slider = new ValueSlider { Description = description };
        slider.ValueChanged += Component_ValueChanged;
        return slider;
    }

    private void Component_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
    {
        if (!_settingValue)
            ValueChanged?.Invoke(this);
    }
}
