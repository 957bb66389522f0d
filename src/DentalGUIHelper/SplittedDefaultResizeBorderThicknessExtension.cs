using System.Windows;
using System.Windows.Markup;

namespace DentalGUIHelper;

/// <summary>
/// Gives the system's window resize border thickness, only for the chosen sides (the others 0),
/// e.g. {local:SplittedDefaultResizeBorderThickness Left}.
/// </summary>
[MarkupExtensionReturnType(typeof(Thickness))]
public class SplittedDefaultResizeBorderThicknessExtension : MarkupExtension
{
    public enum Direction
    {
        All,
        Left,
        Top,
        Right,
        Bottom
    }

    public SplittedDefaultResizeBorderThicknessExtension()
    {
    }

    public SplittedDefaultResizeBorderThicknessExtension(Direction sides)
    {
        Sides = sides;
    }

    [ConstructorArgument("sides")]
    public Direction Sides { get; set; } = Direction.All;

    /// <summary>
    /// The thickness that is split.
    /// </summary>
    protected virtual Thickness GetResizeBorderThickness() => SystemParameters.WindowResizeBorderThickness;

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        Thickness t = GetResizeBorderThickness();
        return Sides switch
        {
            Direction.Left => new Thickness(t.Left, 0, 0, 0),
            Direction.Top => new Thickness(0, t.Top, 0, 0),
            Direction.Right => new Thickness(0, 0, t.Right, 0),
            Direction.Bottom => new Thickness(0, 0, 0, t.Bottom),
            _ => t
        };
    }
}
