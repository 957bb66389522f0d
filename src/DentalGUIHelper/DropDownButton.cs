using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DentalGUIHelper;

/// <summary>
/// A lookless button that opens a popup. The template (from the theme)
/// holds the popup as PART_Popup and the opening button as PART_DropDownButton; the popup's
/// IsOpen follows IsDropDownOpen both ways.
/// </summary>
[TemplatePart(Name = PopupPartName, Type = typeof(Popup))]
[TemplatePart(Name = DropDownButtonPartName, Type = typeof(ButtonBase))]
public class DropDownButton : ContentControl
{
    public const string PopupPartName = "PART_Popup";
    public const string DropDownButtonPartName = "PART_DropDownButton";

    protected Popup? _popup;
    private ButtonBase? _dropDownButton;

    /// <summary>
    /// It binds two-way by default, so a bound source learns when the popup closes itself.
    /// </summary>
    public static readonly DependencyProperty IsDropDownOpenProperty =
        DependencyProperty.Register(nameof(IsDropDownOpen), typeof(bool), typeof(DropDownButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsDropDownOpenChanged));

    static DropDownButton()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownButton), new FrameworkPropertyMetadata(typeof(DropDownButton)));
    }

    public bool IsDropDownOpen
    {
        get => (bool)GetValue(IsDropDownOpenProperty);
        set => SetValue(IsDropDownOpenProperty, value);
    }

    public override void OnApplyTemplate()
    {
        // Detach from the previous template's parts, so a re-applied template leaves no handlers
        // on parts that are no longer shown.
        if (_popup != null)
            _popup.Closed -= Popup_Closed;
        if (_dropDownButton != null)
            _dropDownButton.Click -= DropDownButton_Click;

        base.OnApplyTemplate();

        _popup = GetTemplateChild(PopupPartName) as Popup;
        _dropDownButton = GetTemplateChild(DropDownButtonPartName) as ButtonBase;

        if (_popup != null)
        {
            _popup.Closed += Popup_Closed;
            // IsDropDownOpen may have been set before the template existed, so the new popup takes
            // its value now.
            _popup.IsOpen = IsDropDownOpen;
        }
        if (_dropDownButton != null)
            _dropDownButton.Click += DropDownButton_Click;
    }

    private void DropDownButton_Click(object sender, RoutedEventArgs e)
    {
        IsDropDownOpen = !IsDropDownOpen;
    }

    private void Popup_Closed(object sender, EventArgs e)
    {
        // the popup closes itself on a click outside (StaysOpen false)
        IsDropDownOpen = false;
    }

    private static void OnIsDropDownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // The comparison comes first. After the popup closes itself, Popup_Closed sets the
        // property to false while IsOpen is already false, so nothing more is written. Before the
        // template is applied, only the property changes.
        if (d is DropDownButton button && button._popup != null && button._popup.IsOpen != (bool)e.NewValue)
            button._popup.IsOpen = (bool)e.NewValue;
    }
}
