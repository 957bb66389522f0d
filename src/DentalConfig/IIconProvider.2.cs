using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Drawing;
using welnodor;

namespace DentalConfig
{
    /// <summary>
    /// Interface, which defines the iconprovider functionalities.
    /// </summary>
    /// <remarks>This interface supplies an icon, if needed</remarks>
    public interface IIconProvider
    {
        /// <summary>
        /// The indexer returns a WPF BitmapSource, while GetBitmap returns a System.Drawing.Bitmap
        /// for the same index; BitmapWPFToBitmap converts from the first to the second.
        /// ContainsIconForIndex can be checked before lookup, and IsDictionaryInitialized tells
        /// whether Load has filled the standard dictionaries. GetBitmap leaves PNG icons unscaled
        /// unless scalePixelGraphicsAccordingToDisplayDPI is true, and dpiScaleOfScreen is
        /// optional. The one-argument LoadIconByFileName stores into the cache, so pass
        /// storeIntoCache false for short-lived images such as previews.
        /// </summary>
        System.Windows.Media.Imaging.BitmapSource this[String index] { get; }
        /// <summary>Tries to get a System.Drawing.Bitmap for the passed index</summary>
        /// <param name="index">Name of icon to find</param>
        /// <param name="scalePixelGraphicsAccordingToDisplayDPI">Defines, if PNG Icons should scale automically according to screen resolution.</param>
        /// <returns>The icon</returns>
        System.Drawing.Bitmap GetBitmap(String index, Boolean scalePixelGraphicsAccordingToDisplayDPI = false, DpiScale? dpiScaleOfScreen = null);
        /// <summary>Adds a frame to the passed bitmap</summary>
        /// <remarks>The applied color will be acknowledged for degree of correction</remarks>
        /// <param name="b">Bitmap to add the frame to</param>
        /// <param name="spacing">The space, which should keep between bitmap and frame</param>
        /// <param name="frameColor">Color of the fram</param>
        /// <param name="invertIcon">Inverting the given icon, this means 'White' becomes 'Black' and vice versa.</param>
        Bitmap AddFrameToIcon (Bitmap b, Int32 spacing, System.Drawing.Color frameColor, Boolean invertIcon);
        /// <summary>Adds a margin to the passed bitmap</summary>
        /// <param name="b">Bitmap to add the frame to</param>
        /// <param name="left">The space, which should keep between bitmap left and frame left</param>
        /// <param name="top">The space, which should keep between bitmap top and frame top</param>
        /// <param name="right">The space, which should keep between bitmap right and frame right</param>
        /// <param name="bottom">The space, which should keep between bitmap bottom and frame bottom</param>
        Bitmap AddMarginToIcon (Bitmap b, Int32 left, Int32 top, Int32 right, Int32 bottom);
        /// <summary>Colorizes the passed bitmap with a given color</summary>
        /// <param name="b">Bitmap to colorize</param>
        /// <param name="color">Color, that should be used for colorizing</param>
        Bitmap ColorizeIcon (Bitmap b, System.Drawing.Color color);
        /// <summary>Colorizes the passed bitmap with a given color</summary>
        /// <param name="b">Bitmap to colorize</param>
        /// <param name="color">Color, that should be used for colorizing</param>
        Bitmap RecolorIcon(Bitmap b, System.Drawing.Color color);
        /// <summary>Tries to get a list of bitmaps filtered by the given properties.</summary>
        /// <param name="start">begin of icon names which should match.</param>
        /// <param name="desiredWidth">icon width.</param>
        /// <param name="desiredHeight">icon height.</param>
        /// <returns>List of System.Windows.Media.Imaging.BitmapSources.</returns>
        List<BitmapSource> GetIconsStartingWith (String start, Int32 desiredWidth, Int32 desiredHeight);
        /// <summary>Check, if an icon with the passed index already exists in an "STANDARD" dictionary or environment</summary>
        /// <param name="index">Index to check</param>
        /// <returns>True, if an icon exists, otherwise false</returns>
        Boolean ContainsIconForIndex(String index);
        /// <summary>Check, if the STANDARD dictionaries are already initialized.</summary>
        /// <returns>True, if the dictionaries are loaded, otherwise false</returns>
        Boolean IsDictionaryInitialized();
        /// <summary>Loads the STANDARD icons into the service</summary>
        /// <param name="baseIconDir">Directory, where the dictionaries named DentalIconsStandard.dictionary, DentalIconssmallStandard.dictionary, DentalIconsStandardPng.dictionary and DentalIconssmallStandardPng.dictionary are located.</param>
        void Load (String baseIconDir);

        /// <summary>
        /// Overload resolution across the three AddIconResource methods: AddIconResource("a", true)
        /// binds here. AddIconResource("a", "b") binds to the (key, resourceKey, isXaml) overload
        /// with isXaml false, because the fileExtension overload has no default.
        /// AddIconResource("a", "b", null) binds to the fileExtension overload, since null cannot
        /// convert to Boolean. Adding or removing a default value on any of these can silently
        /// change which overload existing calls reach.
        /// </summary>
        void AddIconResource (String key, Boolean isXaml = false);
        /// <summary>Loads an icon by name and registers it into a given Dictionary</summary>
        /// <param name="key">Key which should be used to store icon into dictionary</param>
        /// <remarks>Referes to an exisiting XAML-Icon-Resource. If none found, then a none PNG-Icon-Resource is used. If still not found, funtion raises an Exception and returns.Making use of XAML-Icon-Resources needs a dependency to welnodor.HighQualityControls.dll.For BASIC-dictionaries, only use the basic none PNG-Icon-Resources.</remarks>
        void AddIconResource (String key, String resourceKey, Boolean isXaml = false);
        /// <summary>Loads an icon by name and registers it into a given Dictionary.</summary>
        /// <param name="key">Key which should be used to find icon.</param>
        /// <param name="resourceKey">Key which should be used to find icon in icon resource.</param>
        /// <param name="fileExtension">file extension to add.</param>
        void AddIconResource(string key, string resourceKey, string fileExtension);
        /// <summary>Loads xaml icons on demand</summary>
        void PreloadXamlIconsInBackground ();
        /// <summary>Saves the loaded XAML icons as PNG to disk</summary>
        void SaveXamlIconsAsPng ();
        /// <summary>
        /// Loads a bitmap by path and filename and saves it to cache (the path is the key inside the resource file instead of separate key)
        /// </summary>
        /// <param name="fileName">an absolute path to a .ico,.png or .xaml file</param>
        /// <returns>the loaded bitmapsource</returns>
        /// <remarks>only loads iconfont of 16 px width out of a .ico if no width is specified (necessary for jam protection)</remarks>
        BitmapSource LoadIconByFileName (String fileName);
        /// <summary>
        /// Loads a bitmap by path and filename.
        /// </summary>
        /// <param name="fileName">an absolute path to a .ico,.png or .xaml file</param>
        /// <param name="storeIntoCache">false if this icon should live only temporarily, like a preview image of a 3MF file</param>
        /// <returns>the loaded bitmapsource</returns>
        /// <remarks>only loads iconfont of 16 px width out of a .ico if no width is specified (necessary for jam protection)</remarks>
        BitmapSource LoadIconByFileName (String fileName, bool storeIntoCache, double? xamlWidth = null, double? xamlHeight = null);

        /// <summary>Converts a WPF bitmap into a System.Drawing.Bitmap.</summary>
        /// <param name="bitmap">Bitmap to convert</param>
        Bitmap BitmapWPFToBitmap (BitmapSource bitmap);
    }
}
