using System.Windows;
using System.Windows.Markup;
using System.Windows.Shell;

namespace DentalGUIHelper;

/// <summary>
/// Like SplittedDefaultResizeBorderThicknessExtension, but with the resize border of the
/// application's main window where its WindowChrome sets one.
/// </summary>
[MarkupExtensionReturnType(typeof(Thickness))]
public class SplittedMainWindowResizeBorderThicknessExtension : SplittedDefaultResizeBorderThicknessExtension
{
    public SplittedMainWindowResizeBorderThicknessExtension()
    {
    }

    public SplittedMainWindowResizeBorderThicknessExtension(Direction sides)
        : base(sides)
    {
    }

    protected override Thickness GetResizeBorderThickness()
    {
        Window mainWindow = Application.Current?.Dispatcher.CheckAccess() == true ? Application.Current.MainWindow : null;
        if (mainWindow != null && WindowChrome.GetWindowChrome(mainWindow) is { } chrome)
            return chrome.ResizeBorderThickness;
        return base.GetResizeBorderThickness();
    }
}
