using System.Windows;

namespace DentalGUIHelper;

/// <summary>
/// Attached settings of tool windows. PropagateMenuAndCloseHotkeyToRoot: a tool window without
/// title bar hands Alt+F4 and Alt+Space to the topmost window of its owner chain instead of to its
/// direct owner.
/// </summary>
public static class ToolWindowBehavior
{
    public static readonly DependencyProperty PropagateMenuAndCloseHotkeyToRootProperty =
        DependencyProperty.RegisterAttached("PropagateMenuAndCloseHotkeyToRoot", typeof(bool), typeof(ToolWindowBehavior),
            new PropertyMetadata(false));

    public static bool GetPropagateMenuAndCloseHotkeyToRoot(DependencyObject obj) => (bool)obj.GetValue(PropagateMenuAndCloseHotkeyToRootProperty);

    public static void SetPropagateMenuAndCloseHotkeyToRoot(DependencyObject obj, bool value) => obj.SetValue(PropagateMenuAndCloseHotkeyToRootProperty, value);
}
