using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DentalGUIHelper;

/// <summary>
/// A lookless control of two buttons side by side. The template (from the theme) names them
/// PART_LeftButton and PART_RightButton; each may be any ButtonBase, e.g. a ToggleButton.
/// </summary>
[TemplatePart(Name = LeftButtonPartName, Type = typeof(ButtonBase))]
[TemplatePart(Name = RightButtonPartName, Type = typeof(ButtonBase))]
public class DualButton : Control
{
    public const string LeftButtonPartName = "PART_LeftButton";
    public const string RightButtonPartName = "PART_RightButton";

    static DualButton()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(DualButton), new FrameworkPropertyMetadata(typeof(DualButton)));
    }

    /// <summary>
    /// The left part of the applied template, or null before the template is applied.
    /// </summary>
    public ButtonBase LeftButton { get; private set; }

    /// <summary>
    /// The right part of the applied template, or null before the template is applied.
    /// </summary>
    public ButtonBase RightButton { get; private set; }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        LeftButton = GetTemplateChild(LeftButtonPartName) as ButtonBase;
        RightButton = GetTemplateChild(RightButtonPartName) as ButtonBase;
    }
}
