/*
 * Icon contract that serves icons by string index as WPF BitmapSource or System.Drawing Bitmap. It
 * loads icons from a base directory, resources or file names, edits bitmaps with frames, margins
 * and colour, preloads XAML icons in the background, and converts WPF bitmaps to System.Drawing
 * bitmaps.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Resources;

namespace DentalConfig {
    public interface IIconProvider {
        BitmapSource this[string index] { get; }
        /// <summary>
        /// By default there is no DPI scaling, and dpiScaleOfScreen is null.
        /// </summary>
        System.Drawing.Bitmap GetBitmap(string index, bool scalePixelGraphicsAccordingToDisplayDPI = false, DpiScale? dpiScaleOfScreen = null);
        Bitmap AddFrameToIcon(Bitmap b, int spacing, System.Drawing.Color frameColor, bool invertIcon);
        Bitmap AddMarginToIcon(Bitmap b, int left, int top, int right, int bottom);
        Bitmap ColorizeIcon(Bitmap b, System.Drawing.Color color);
        Bitmap RecolorIcon(Bitmap b, System.Drawing.Color color);
        List<BitmapSource> GetIconsStartingWith(string start, int desiredWidth, int desiredHeight);
        bool ContainsIconForIndex(string index);
        bool IsDictionaryInitialized();
        void Load(string baseIconDir);
        void AddIconResource(string key, bool isXaml = false);
        void AddIconResource(string key, string resourceKey, bool isXaml = false);
        void AddIconResource(string key, string resourceKey, string fileExtension);
        void PreloadXamlIconsInBackground();
        void SaveXamlIconsAsPng();
        BitmapSource LoadIconByFileName(string fileName);
        /// <summary>
        /// Only this overload takes storeIntoCache; xamlWidth and xamlHeight default to null.
        /// </summary>
        BitmapSource LoadIconByFileName(string fileName, bool storeIntoCache, double? xamlWidth = null, double? xamlHeight = null);
        Bitmap BitmapWPFToBitmap(BitmapSource bitmap);
    }
}
