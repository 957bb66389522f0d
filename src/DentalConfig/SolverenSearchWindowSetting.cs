/*
 * Holds settable options for colouring, framing and inverting menu icons and drop-down menus, with
 * defaults for frame colour count, frame width, dark-theme contrast, image caching and a grey
 * drop-down background.
 */
using System.Drawing;
using System.Windows;

namespace DentalConfig;

public class SolverenSearchWindowSetting
{
    public bool ColorizeMenuIconFrames { get; set; }
    public bool ColorizeMenuIcons { get; set; }
    public bool RecolorMenuIcons { get; set; }
    public bool InvertIconsInMenu { get; set; }
    public int MenuIconFrameColorCount { get; set; } = 8;
    public int MenuIconFrameWidth { get; set; } = 2;
    public double MenuColorsDarkThemeTargetContrast { get; set; } = 2.0f;
    public bool MenuItemImageUseCache { get; set; } = true;
    public bool MenuItemDropdownPostponeTranslationAndStyle { get; set; } = true;
    public Color ToolStripDropDownBackground { get; set; } = Color.Gray;

    /// <summary>
    /// Has no default, so it stays null until a caller assigns the screen's DPI scale.
    /// </summary>
    public DpiScale? DpiScaleOfScreen { get; set; }
}
