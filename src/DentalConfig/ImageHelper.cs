/*
 * Converts images between GDI+ bitmaps, WPF bitmap sources, streams and byte arrays, changes their
 * resolution or size, and renders XAML vector resources from loaded assemblies into bitmaps. The
 * XAML path runs from a resource stream through LoadResourceXaml, which parses the markup and puts
 * the element inside a Viewbox. RenderFrameworkElement then resizes that Viewbox and draws it into
 * a frozen RenderTargetBitmap, which BitmapWPFToBitmapSource can re-encode into a BitmapImage.
 * Assemblies are found only among those already loaded, through GetLoadedAssembly. Most
 * conversions pass through an in-memory PNG or BMP encoding, and many failures are traced or
 * swallowed and return null rather than throwing. The icon helpers read prerendered icons from
 * ConfigBase.Icon and the accepted image extensions from the application settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Text.RegularExpressions;
using Point = System.Drawing.Point;
using Image = System.Drawing.Image;
using Size = System.Windows.Size;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using static DentalConfig.MathUtils.MathExtensions;

namespace DentalConfig
{
    public static class ImageHelper
    {
        /// <summary>
        /// If you need more precision... only use datatypes other than float. 8-)
        /// 
        /// </summary>
        public const float MmPerInch = 25.4f;

        /// <summary>
        /// Pixels per inch are pixels per millimetre times 25.4, e.g. 11.811 px/mm gives about 300
        /// DPI.
        /// </summary>
        public static float GetDpiFromPixelPerMm(float pixelPerMm)
        {
            return pixelPerMm * ImageHelper.MmPerInch;
        }

        /// <summary>
        /// Inverse of GetDpiFromPixelPerMm: 300 DPI divided by 25.4 gives about 11.811 pixels per
        /// millimetre.
        /// </summary>
        public static float GetPixelPerMmFromDpi(float dpi)
        {
            return dpi / ImageHelper.MmPerInch;
        }


        public static (float DpiX, float DpiY) GetResolution(Image image)
        {
            // A null image yields (0, 0) instead of throwing, so callers must treat zero as "no
            // image".
            if (image == null) return (0, 0);
            return (image.HorizontalResolution, image.VerticalResolution);
        }
        public static Image SetResolution(Image image, float dpiX, float dpiY)
        {
            // Only Bitmap instances can take a new resolution; any other Image is handed back
            // untouched, and the same instance is returned so the call can be chained.
            if (image is Bitmap bmp) bmp.SetResolution(dpiX, dpiY);
            return image;
        }

        /// <summary>
        /// Draws the source, stretched to exactly nWidth by nHeight regardless of its aspect ratio,
        /// into a new Bitmap and stamps the given DPI on it; the source image is neither changed
        /// nor disposed.
        /// </summary>
        public static Image ChangeResolution(Image image, int nWidth, int nHeight, float dpiX, float dpiY)
        {
            Bitmap resized = new Bitmap(nWidth, nHeight);
            // DrawImage with three points maps the source's upper-left, upper-right and lower-left
            // corners to these targets, which stretches the image over the whole new bitmap.
            Point[] destPoints = { new(0, 0), new(nWidth, 0), new(0, nHeight) };

            using (Graphics graphics = Graphics.FromImage(resized)) graphics.DrawImage(image, destPoints);

            resized.SetResolution(dpiX, dpiY);

            return resized;
        }

        /// <summary>
        /// Returns all images from an .net assembly as <see cref="BitmapSource"/>. 
        /// </summary>
        public static Dictionary<string, BitmapSource> GetAllAssemblyImages(string resourceAssembly, bool fullNameToShortName = true, Regex regex = null)
        {
            // Only assemblies already loaded into the current AppDomain are searched; an unknown
            // name yields an empty dictionary.
            Assembly assembly = GetLoadedAssembly(resourceAssembly);

            Dictionary<string, BitmapSource> icons = new();

            if (assembly == null) return icons;

            // Any exception ends the whole scan and is only traced, so the caller gets whatever
            // images were collected up to that point.
            try
            {
                foreach (string resourcesName in assembly.GetManifestResourceNames())
                {
                    // Compiled resource containers appear as manifest resources whose names
                    // contain ".resources"; plain embedded files are skipped here.
                    if (resourcesName.ToLowerInvariant().Contains(".resources"))
                    {
                        // ResourceManager needs the base name without the ".resources" suffix; the
                        // set is read for the current culture, falling back to parent cultures.
                        ResourceManager resourceManager = new ResourceManager(resourcesName.Replace(".resources", ""), assembly);
                        ResourceSet resourceSet = resourceManager.GetResourceSet(CultureInfo.CurrentCulture, createIfNotExists: true, tryParents: true);
                        IDictionaryEnumerator enumerator = resourceSet.GetEnumerator();

                        while (enumerator.MoveNext())
                        {
                            // With no regex every entry is considered; otherwise the entry key
                            // must match it.
                            if (regex == null || regex.IsMatch(enumerator.Key.ToString()))
                            {
                                string shortName = resourcesName;
                                // Only keys ending in one of the configured image extensions are
                                // used; shortName becomes the key's file name without extension,
                                // e.g. "icons/save.png" gives "save".
                                if (ResourceStringContainsImage(enumerator.Key.ToString(), out shortName))
                                {
                                    // For non-XAML keys, entries whose value is not a stream
                                    // decode to null and are dropped by the null check below.
                                    Stream s = enumerator.Value as Stream;

                                    // Keys ending in .xaml are parsed and rendered as vector
                                    // drawings; all other image keys are decoded as raster data.
                                    BitmapSource bIcon = enumerator.Key.ToString().ToLowerInvariant().EndsWith(".xaml")
                                        ? BitmapSourceFromXaml(s)
                                        : BitmapSourceFromStream(s);

                                    // The dictionary indexer overwrites, so a later entry with the
                                    // same key replaces an earlier one, e.g. two "save.png"
                                    // entries in different containers.
                                    if (bIcon != null)
                                        icons[fullNameToShortName ? shortName : resourcesName] = bIcon;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
            }

            return icons;
        }

        public static BitmapSource BitmapSourceFromXaml(string resourceString, string resourceAssembly, double? width = null, double? height = null)
        {
            BitmapSource icon = null;

            // Only resource names ending in .xaml, in any case, are rendered; anything else
            // returns null. The rendered bitmap is then re-encoded through PNG into a BitmapImage.
            if (resourceString.ToLowerInvariant().EndsWith(".xaml"))
            {
                icon = RenderXamlResourceIcon(resourceString, resourceAssembly, width, height);
                icon = BitmapWPFToBitmapSource(icon);
            }
            return icon;
        }

        /// <summary>
        /// Same conversion as the overload above, but from an already open stream; LoadResourceXaml
        /// copies the stream and does not close it.
        /// </summary>
        public static BitmapSource BitmapSourceFromXaml(Stream stream, double? width = null, double? height = null)
            => BitmapWPFToBitmapSource(RenderXamlResourceIcon(stream, width, height));

        /// <summary>
        /// Returns the frozen RenderTargetBitmap itself without the PNG round trip, or null when
        /// loading or rendering fails.
        /// </summary>
        public static BitmapSource BitmapWPFSourceFromXaml(Stream stream, double? width = null, double? height = null)
            => RenderXamlResourceIcon(stream, width, height);

        /// <summary>
        /// Checks the configured extensions in list order and stops at the first case-insensitive
        /// suffix match; shortString stays null when nothing matches.
        /// </summary>
        private static bool ResourceStringContainsImage(string resourceString, out string shortString)
        {
            bool result = false;
            shortString = null;

            foreach (string ext in ConfigBase.ApplicationSettings.ResourceImageExtensions)
            {
                if (resourceString.EndsWith(ext, StringComparison.InvariantCultureIgnoreCase))
                {
                    result = true;
                    shortString = Path.GetFileNameWithoutExtension(resourceString);
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// OnLoad decodes the whole stream during EndInit, so the caller may close the stream
        /// afterwards; a null stream yields null.
        /// </summary>
        public static BitmapImage BitmapSourceFromStream(Stream stream)
        {
            if (stream == null) return null;

            BitmapImage bitmapimage = new BitmapImage();
            bitmapimage.BeginInit();
            bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapimage.StreamSource = stream;
            bitmapimage.EndInit();

            return bitmapimage;
        }

        /// <summary>
        /// Converts a <see cref="BitmapSource"/> to a more usable <see cref="BitmapImage"/>.
        /// </summary>
        /// <param name="bitmap"></param>
        public static BitmapSource BitmapWPFToBitmapSource(BitmapSource bitmap)
        {
            BitmapImage bitmapimage = new BitmapImage();

            try
            {
                // Encoding to PNG in memory and decoding again turns any BitmapSource, such as a
                // RenderTargetBitmap, into a BitmapImage.
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));

                using (MemoryStream stream = new MemoryStream())
                {
                    encoder.Save(stream);
                    stream.Seek(0, SeekOrigin.Begin);
                    bitmapimage.BeginInit();
                    // OnLoad makes EndInit read all pixels at once, which is needed because the
                    // memory stream is disposed when the using block ends.
                    bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapimage.StreamSource = stream;
                    bitmapimage.EndInit();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
            }

            return bitmapimage;
        }

        /// <summary>
        /// Converts a <see cref="BitmapSource"/> to an more usable Bitmap.
        /// </summary>
        public static Bitmap BitmapWPFToBitmap(BitmapSource bitmap)
        {
            // The PNG round trip carries the alpha channel over from WPF to GDI+.
            BitmapEncoder enc = new PngBitmapEncoder();

            Bitmap bmpRes = null;
            try
            {
                using (var stream = new MemoryStream())
                {
                    enc.Frames.Add(BitmapFrame.Create(bitmap));
                    enc.Save(stream);


                    // A GDI+ Bitmap built from a stream keeps depending on it; copying it into a
                    // second Bitmap detaches the result from the memory stream disposed right
                    // after.
                    Bitmap streamBitmap = new Bitmap(stream);
                    bmpRes = new Bitmap(streamBitmap);
                }
            }
            catch (Exception e)
            {
                // On failure only the message is traced and null is returned.
                Trace.WriteLine(e.Message);
            }
            return bmpRes;
        }

        /// <summary>
        /// Converts a <see cref="Bitmap"/> to an more usable <see cref="BitmapSource"/>.
        /// </summary>
        public static BitmapSource ImageToWPFBitmap(Image img)
        {
            // The image is written as BMP into memory; OnLoad lets the method return inside the
            // using block even though the stream is disposed on exit.
            using (var memoryStream = new MemoryStream())
            {
                img.Save(memoryStream, ImageFormat.Bmp);
                memoryStream.Seek(0, SeekOrigin.Begin);

                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = memoryStream;
                bitmap.EndInit();

                return bitmap;
            }
        }
        static Stream GetImageResourceStream(string resourceString, string resourceAssembly)
        {
            // Returns null when the assembly is not loaded; GetManifestResourceStream also returns
            // null for an unknown name, which must be the full manifest name including its
            // namespace prefix.
            Stream stream = null;
            Assembly assembly = GetLoadedAssembly(resourceAssembly);

            if (assembly != null)
                stream = assembly.GetManifestResourceStream(resourceString);

            return stream;
        }

        public static Image GetImageFromStream(Stream stream)
        {
            try
            {
                // Copying the decoded image into a fresh Bitmap frees the result from the source
                // stream, which GDI+ otherwise keeps in use; the temporary image is disposed by
                // the using.
                using (Image image = Image.FromStream(stream))
                {
                    Bitmap sourceBitmap = image as Bitmap;
                    Bitmap bitmap = new Bitmap(image.Width, image.Height, image.PixelFormat);
                    // Graphics.FromImage cannot draw onto indexed pixel formats, so indexed images
                    // are copied byte by byte and their palette is carried over instead.
                    if (IsImageIndexed(image) && sourceBitmap != null)
                    {
                        Rectangle rect = new Rectangle(0, 0, image.Width, image.Height);
                        BitmapData sourceData = sourceBitmap.LockBits(rect, ImageLockMode.ReadOnly, image.PixelFormat);
                        BitmapData bitmapData = bitmap.LockBits(rect, ImageLockMode.WriteOnly, image.PixelFormat);
                        IntPtr source = sourceData.Scan0;
                        IntPtr destination = bitmapData.Scan0;
                        // Stride times height covers every scan line including row padding; both
                        // bitmaps share size and pixel format, so their strides match.
                        byte[] valuesToCopy = new byte[sourceData.Stride * image.Height];
                        Marshal.Copy(source, valuesToCopy, 0, valuesToCopy.Length);
                        Marshal.Copy(valuesToCopy, 0, destination, valuesToCopy.Length);
                        sourceBitmap.UnlockBits(sourceData);
                        bitmap.UnlockBits(bitmapData);
                        // The palette is assigned as a whole; without it the copied index bytes
                        // would point at the new bitmap's default colours.
                        bitmap.Palette = sourceBitmap.Palette;
                    }
                    else
                    {
                        using (Graphics graphics = Graphics.FromImage(bitmap))
                        {
                            graphics.DrawImage(image, 0, 0);
                        }
                    }

                    return bitmap;
                }
            }
            catch
            {
                // Any failure, including an undecodable stream, gives null.
                return null;
            }
        }

        private static bool IsImageIndexed(Image image)
        {
            switch (image.PixelFormat)
            {
                case PixelFormat.Format1bppIndexed:
                case PixelFormat.Format4bppIndexed:
                case PixelFormat.Format8bppIndexed:
                // PixelFormat.Indexed is the bare flag value, listed so that an image reporting
                // only the flag also counts as indexed.
                case PixelFormat.Indexed:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Compares the simple assembly name case-insensitively against already loaded assemblies;
        /// it never loads an assembly and returns the first match or null.
        /// </summary>
        public static Assembly GetLoadedAssembly(string resourceAssembly)
        {
            try
            {
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (a.GetName().Name.Equals(resourceAssembly, StringComparison.InvariantCultureIgnoreCase))
                        return a;
                }

                return null;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
            }

            return null;
        }

        public static FrameworkElement LoadResourceXaml(Stream stream)
        {
            FrameworkElement element = null;

            // The whole input is copied into memory first so XamlReader reads from a stream
            // positioned at zero; the caller keeps ownership of the input stream.
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                ms.Seek(0, SeekOrigin.Begin);

                try
                {
                    element = XamlReader.Load(ms) as FrameworkElement;
                }
                catch (Exception e)
                {
                    // Parse errors are reported without rethrowing and replaced by an empty
                    // FrameworkElement whose Width and Height are NaN, so RenderFrameworkElement
                    // later returns null for it.
                    ErrorReporting.HandleException(new Exception("Error loading Xaml resource: ", e), false);
                    element = new FrameworkElement();
                }
            }

            // Either branch leaves the returned element with a Viewbox as its Parent: a root
            // Viewbox yields its child, otherwise a new Viewbox is created only to adopt the
            // element. RenderFrameworkElement depends on that Viewbox parent.
            if (element is Viewbox)
                element = ((Viewbox)element).Child as FrameworkElement;
            else
                new Viewbox() { Child = element };

            return element;
        }

        public static BitmapSource RenderXamlResourceIcon(string resourceString, string resourceAssembly, double? width = null, double? height = null)
        {
            BitmapSource icon;
            // The resource stream is disposed after rendering; a missing assembly or resource
            // gives a null stream, and the render then returns null.
            using (var stream = GetImageResourceStream(resourceString, resourceAssembly))
            {
                icon = RenderXamlResourceIcon(stream, width, height);
            }

            return icon;
        }

        public static BitmapSource RenderXamlResourceIcon(Stream stream, double? width = null, double? height = null)
        {
            // Any failure while loading or rendering is traced and turned into null.
            try
            {
                return RenderFrameworkElement(LoadResourceXaml(stream), width, height, true);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                return null;
            }
        }

        public static BitmapSource RenderFrameworkElement(FrameworkElement frameworkElement, double? width = null, double? height = null, bool dpiAware = true)
        {
            BitmapSource icon;
            try
            {
                // The element needs explicit, non-NaN Width and Height and a Viewbox parent;
                // without them null is returned, the missing parent through the catch below.
                if (frameworkElement == null || double.IsNaN(frameworkElement.Width) || double.IsNaN(frameworkElement.Height)) return null;

                var desiredSize = new Size(frameworkElement.Width, frameworkElement.Height);
                // The element is first laid out at its own design size; the Viewbox then scales
                // that layout to the requested size.
                frameworkElement.Measure(desiredSize);
                frameworkElement.Arrange(new Rect(desiredSize));

                double targetDPIX = 96;
                double targetDPIY = 96;

                // With dpiAware the bitmap ends up rendered at 300 DPI; otherwise at 96 DPI, where
                // one device-independent unit is one pixel.
                if (dpiAware)
                {
                    SolverenSystemHelper.GetDPISettingsMaximumOfAllScreens(out targetDPIX, out targetDPIY);
                    targetDPIX = 300;
                    targetDPIY = 300;
                }

                // A single given dimension derives the other from the element's aspect ratio, e.g.
                // a 24 by 16 element asked for height 32 gets width 48.
                if (width == null && height != null)
                {
                    width = frameworkElement.Width * height / frameworkElement.Height;
                }
                else if (width != null && height == null)
                {
                    height = frameworkElement.Height * width / frameworkElement.Width;
                }

                // With neither dimension given the element's own size is used; with both given,
                // Stretch.Fill below may distort the drawing.
                var scaledFrameworkElementWidth = width == null ? frameworkElement.Width : width.Value;
                var scaledFrameworkElementHeight = height == null ? frameworkElement.Height : height.Value;

                var vb = frameworkElement.Parent as Viewbox;
                vb.Width = scaledFrameworkElementWidth;
                vb.Height = scaledFrameworkElementHeight;
                vb.Stretch = Stretch.Fill;

                // Invalidating makes the Viewbox redo its layout with the new size even if it had
                // been measured before.
                vb.InvalidateArrange();
                vb.InvalidateMeasure();
                vb.InvalidateVisual();

                vb.Measure(new Size(scaledFrameworkElementWidth, scaledFrameworkElementHeight));
                vb.Arrange(new Rect(new Size(scaledFrameworkElementWidth, scaledFrameworkElementHeight)));

                // Device-independent units become pixels by DPI/96, truncated, e.g. 48 by 32 at
                // 300 DPI gives 150 by 100 pixels.
                var width_px = (int)(scaledFrameworkElementWidth * targetDPIX / 96);
                var height_px = (int)(scaledFrameworkElementHeight * targetDPIY / 96);

                var rtb = new RenderTargetBitmap(width_px, height_px, targetDPIX, targetDPIY, PixelFormats.Pbgra32);
                rtb.Render(vb);

                // Freezing makes the bitmap read-only so it can be used from threads other than
                // the one that rendered it.
                rtb.Freeze();
                icon = rtb;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                icon = null;
            }
            return icon;
        }

        public static BitmapImage ToBitmapSource(this Bitmap source)
        {
            var bitSrc = new BitmapImage();

            // The PNG stream is not disposed because the BitmapImage, created without OnLoad
            // caching, keeps it as its source; PreservePixelFormat keeps the stored pixel format
            // instead of converting it.
            var ms = new MemoryStream();
            source.Save(ms, ImageFormat.Png);
            ms.Seek(0, SeekOrigin.Begin);

            bitSrc.BeginInit();
            bitSrc.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
            bitSrc.StreamSource = ms;
            bitSrc.EndInit();

            // Freezing is done only when allowed, making the image shareable across threads.
            if (bitSrc.CanFreeze) bitSrc.Freeze();

            return bitSrc;
        }

        static public BitmapImage ImageToBitmapImage(Image image)
        {
            // ImageConverter serializes the image to a byte array that backs the new BitmapImage;
            // the result is neither cached on load nor frozen.
            ImageConverter imageConverter = new ImageConverter();

            var ms = new MemoryStream((byte[])imageConverter.ConvertTo(image, typeof(byte[])));

            var bitSrc = new BitmapImage();

            bitSrc.BeginInit();
            bitSrc.StreamSource = ms;
            bitSrc.EndInit();

            return bitSrc;
        }

        public static Bitmap ToWinFormsBitmap(this BitmapImage source)
        {
            Bitmap bitmap;
            // Only a BitmapImage created from a stream can be turned back; others, e.g. ones
            // loaded from a URI, yield a blank 10 by 10 placeholder. The GDI+ bitmap reads from
            // the same StreamSource object.
            if (source.StreamSource == null)
            {
                bitmap = new Bitmap(10, 10);
            }
            else
            {
                bitmap = new Bitmap(source.StreamSource);
            }

            return bitmap;
        }

        public static bool SaveAsPNG(this BitmapSource bitmap, string fileName)
        {
            try
            {
                // FileMode.Create overwrites an existing file; any error from the file system or
                // the encoder is swallowed and reported as false.
                using (FileStream stream = new FileStream(fileName, FileMode.Create))
                {
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                    encoder.Save(stream);
                }

                return true;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Converts a <see cref="BitmapSource"/> to a <see cref="byte[]"/>.
        /// </summary>
        public static byte[] ToByteArray(this BitmapSource image)
        {
            // A null image and any encoding error both yield null; otherwise the bytes form a
            // complete PNG file.
            if (image != null)
            {
                try
                {
                    BitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(image));

                    using var mstream = new MemoryStream();
                    encoder.Save(mstream);

                    return mstream.ToArray();
                }
                catch { }
            }

            return null;
        }

        /// <summary>
        /// Converts a <see cref="byte[]"/> to a <see cref="BitmapSource"/>.
        /// </summary>
        public static BitmapSource FromByteArray(byte[] imageData)
        {
            // Only PNG data decodes; other formats, corrupt data and a null array give null.
            // OnLoad reads the frame fully before the stream is disposed, and only the first frame
            // is returned.
            if (imageData != null)
            {
                try
                {
                    using var mstream = new MemoryStream(imageData);

                    return new PngBitmapDecoder(mstream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
                }
                catch { }
            }

            return null;
        }

        /// <summary>
        /// Resize the image to new dimensions.
        /// </summary>
        /// <param name="image">The image to resize.</param>
        /// <param name="width">The width to resize to.</param>
        /// <param name="height">The height to resize to.</param>
        /// <returns>The resized image.</returns>
        public static Bitmap ResizeImage(Image image, int width, int height, bool disposeOriginal = true)
        {
            // The result has exactly width by height pixels regardless of the source aspect ratio,
            // and keeps the source's DPI.
            var destRect = new Rectangle(0, 0, width, height);
            var destImage = new Bitmap(width, height);

            destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (Graphics g = Graphics.FromImage(destImage))
            {
                // SourceCopy replaces destination pixels, alpha included, instead of blending
                // them.
                g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;


                using (var wrapMode = new ImageAttributes())
                {
                    // TileFlipXY mirrors the source at its edges during interpolation, which
                    // avoids a faded seam along the border of the scaled image.
                    wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                    g.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
                }
            }

            // By default the source is disposed, so the caller must not use it after this call.
            if (disposeOriginal) image.Dispose();

            return destImage;
        }

        public static Bitmap ResizeImage(Image image, int newHeightKeepWidthRelative)
        {
            var newHeight = newHeightKeepWidthRelative;
            // Width follows the aspect ratio, rounded: 400 by 300 at new height 150 gives width
            // 200. The called overload's default disposeOriginal disposes the source.
            var newWidth = Math.Round(image.Width * ((double)newHeight / image.Height));

            return ResizeImage(image, (int)newWidth, newHeight);
        }

        /// <summary>
        /// Scales an <see cref="Image"/> by the ratio of 96 DPI to the given resolution and sets its resolution to the given one.
        /// </summary>
        [Obsolete]
        public static Bitmap ResizeImageAndApplyReverseDPIResolution(Image image, float dpi_x, float dpi_y, int height, int? in_width = null)
        {
            float baseDPI_x = 96f;
            float baseDPI_y = 96f;

            // Each axis is scaled by 96/DPI after fitting to the height: a 200 by 100 image with
            // height 50 at 192 DPI has ratio 0.5 and width 100, and ends as 50 by 25 pixels tagged
            // with 192 DPI.
            float scale_x = baseDPI_x / dpi_x;
            float scale_y = baseDPI_y / dpi_y;

            double ratio = (double)height / image.Height;
            // An explicit in_width overrides the width derived from the height ratio.
            var width = in_width == null ? (int)(image.Width * ratio) : in_width.Value;

            int destWidth = (int)Math.Round(scale_x * width);
            int destHeight = (int)Math.Round(scale_y * height);

            Rectangle destRect = new Rectangle(0, 0, destWidth, destHeight);
            Bitmap destImage = new Bitmap(destWidth, destHeight);
            destImage.SetResolution(dpi_x, dpi_y);

            using (Graphics g = Graphics.FromImage(destImage))
            {
                g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;


                using (var wrapMode = new ImageAttributes())
                {
                    wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                    g.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
                }
            }

            // Unlike ResizeImage, the source image is not disposed here.
            return destImage;
        }

        /// <summary>
        /// Converts a <see cref="Image"/> to a <see cref="BitmapImage"/>.
        /// </summary>
        public static BitmapImage ConvertToWpfImage(Image img)
        {
            // The BMP encoding is left in a memory stream that the Stream overload rewinds; null
            // input gives null.
            if (img == null) return null;

            var ms = new MemoryStream();
            img.Save(ms, ImageFormat.Bmp);

            return ConvertToWpfImage(ms);
        }

        public static BitmapImage ConvertToWpfImage(byte[] array, int? decodePixelWidth = null)
        {
            // Only under a debugger does a null array throw this descriptive exception; otherwise
            // the MemoryStream constructor rejects it with ArgumentNullException.
            if (Debugger.IsAttached && array == null) throw new Exception("Image to convert to WPF was null.");
            return ConvertToWpfImage(new MemoryStream(array), decodePixelWidth);
        }

        public static BitmapImage ConvertToWpfImage(Stream ms, int? decodePixelWidth = null)
        {
            // The stream must be seekable because it is rewound to the start; OnLoad reads it
            // completely in EndInit. DecodePixelWidth decodes straight to that width, and WPF
            // scales the height proportionally when only the width is set.
            ms.Position = 0;
            BitmapImage bitmapimage = new BitmapImage();
            bitmapimage.BeginInit();
            bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapimage.StreamSource = ms;
            if(decodePixelWidth != null)
                bitmapimage.DecodePixelWidth = (int)decodePixelWidth;
            bitmapimage.EndInit();

            return bitmapimage;
        }

        public static byte[] ImageToByteArray(Image image)
        {
            using (var ms = new MemoryStream())
            {
                // The output is PNG whatever the source format, so it can be fed to FromByteArray
                // or ByteArrayToImage.
                image.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Converts a <see cref="byte[]"/> to an <see cref="Image"/>.
        /// </summary>
        public static Image ByteArrayToImage(byte[] array)
        {
            // GDI+ images built from a stream depend on that stream, so it is left open for the
            // lifetime of the returned image.
            var ms = new MemoryStream(array);
            return Image.FromStream(ms);
        }

        /// <summary>
        /// Crops any colored border within an image.
        /// </summary>
        public static Image CropColorBorderInImage(Image image, int numberOfAssumptionsHorizontal, int? numberOfAssumptionsVertical = null)
        {
            var width = image.Width;
            var height = image.Height;

            // When no vertical count is given, the same sample count is used in both directions.
            if (numberOfAssumptionsVertical == null)
                numberOfAssumptionsVertical = numberOfAssumptionsHorizontal;

            numberOfAssumptionsHorizontal = numberOfAssumptionsHorizontal.Clamp(2, height);
            numberOfAssumptionsVertical = numberOfAssumptionsVertical.Value.Clamp(2, width);

            // Per sampled line, the y_lookout flags record whether the previous pixel matched the
            // border colour and the x_lookout flags whether an edge was already found; start scans
            // from left or top, end from right or bottom.
            bool trigger_y_lookout_start = true, trigger_y_lookout_end = true;
            bool trigger_x_lookout_start = false, trigger_x_lookout_end = false;
            // Bounds are left, top, right, bottom, seeded with extreme values so the first found
            // edge always wins and later samples can only widen the crop.
            int[] cropBounds = { int.MaxValue, int.MaxValue, int.MinValue, int.MinValue };

            // This copy is only read; the crop below draws from the original image.
            Bitmap bmp = new Bitmap(image);
            var data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, bmp.PixelFormat);

            IntPtr ptr = data.Scan0;
            // colorAt indexes rows by stride and pixels by four bytes, so the locked data must use
            // a 32-bit pixel format.
            int dataWidth = Math.Abs(data.Stride);
            int bytes = dataWidth * bmp.Height;
            byte[] rgbValues = new byte[bytes];
            Marshal.Copy(ptr, rgbValues, 0, bytes);
            bmp.UnlockBits(data);

            Func<int, int, int> colorAt = (x, y) =>
            {
                var index = (y * dataWidth) + (x * 4);
                // Packs the four stored bytes into one int; only equality with borderColor is
                // tested, so the byte order does not matter.
                return rgbValues[index] | rgbValues[index + 1] << 8 | rgbValues[index + 2] << 16 | rgbValues[index + 3] << 24;
            };

            // The top-left pixel defines the border colour; a pixel counts as border only when all
            // four bytes equal it.
            int borderColor = colorAt(0, 0);
            // Samples rows at height/n*k for k = 1..n-1, e.g. height 100 and n 4 gives rows 25, 50
            // and 75; each row is walked from both ends at once.
            for (int assumption = 1; assumption < numberOfAssumptionsHorizontal; assumption++)
            {
                for (int x = 0; x < width; x++)
                {
                    var startMatchesBorder = (borderColor == colorAt(x, height / numberOfAssumptionsHorizontal * assumption));
                    var endMatchesBorder = (borderColor == colorAt(width - x - 1, height / numberOfAssumptionsHorizontal * assumption));

                    //Color start border.
                    if (trigger_y_lookout_start && !startMatchesBorder && !trigger_x_lookout_start)
                    {
                        #region set lookout x

                        if (cropBounds[0] > x)
                        {
                            cropBounds[0] = x;
                        }

                        trigger_x_lookout_start = true;

                        #endregion
                    }

                    //Color end border.
                    if (trigger_y_lookout_end && !endMatchesBorder && !trigger_x_lookout_end)
                    {
                        #region set lookout x2

                        // The right bound is exclusive: with width 100 and a 10 pixel border, the
                        // first non-border pixel from the right is column 89 and the bound becomes
                        // 90. At x = 0 the bound stored is width - 1.
                        if (cropBounds[2] < width - x)
                        {
                            cropBounds[2] = x != 0 ? width - x : width - x - 1;
                        }

                        trigger_x_lookout_end = true;

                        #endregion
                    }

                    //No border found anymore.
                    if (trigger_x_lookout_start && trigger_x_lookout_end)
                    {
                        // Once both edges of this row are found, the rest of the row is skipped.
                        break;
                    }

                    trigger_y_lookout_start = startMatchesBorder;
                    trigger_y_lookout_end = endMatchesBorder;
                }

                // The flags are reset so each sample row is judged on its own.
                trigger_y_lookout_start = true;
                trigger_y_lookout_end = true;
                trigger_x_lookout_start = false;
                trigger_x_lookout_end = false;
            }
            // The same search along sample columns at width/n*k finds the top and bottom bounds,
            // the bottom one exclusive like the right one.
            for (int assumption = 1; assumption < numberOfAssumptionsVertical; assumption++)
            {
                for (int y = 0; y < height; y++)
                {
                    var startMatchesBorder = (borderColor == colorAt(width / numberOfAssumptionsVertical.Value * assumption, y));
                    var endMatchesBorder = (borderColor == colorAt(width / numberOfAssumptionsVertical.Value * assumption, height - y - 1));

                    //Color start border.
                    if (trigger_y_lookout_start && !startMatchesBorder && !trigger_x_lookout_start)
                    {
                        #region set lookout y

                        if (cropBounds[1] > y)
                        {
                            cropBounds[1] = y;
                        }

                        trigger_x_lookout_start = true;

                        #endregion
                    }

                    //Color end border.
                    if (trigger_y_lookout_end && !endMatchesBorder && !trigger_x_lookout_end)
                    {
                        #region set lookout y2

                        if (cropBounds[3] < height - y)
                        {
                            cropBounds[3] = y != 0 ? height - y : height - y - 1;
                        }

                        trigger_x_lookout_end = true;

                        #endregion
                    }

                    //No border found anymore.
                    if (trigger_x_lookout_start && trigger_x_lookout_end)
                    {
                        break;
                    }

                    trigger_y_lookout_start = startMatchesBorder;
                    trigger_y_lookout_end = endMatchesBorder;
                }

                trigger_y_lookout_start = true;
                trigger_y_lookout_end = true;
                trigger_x_lookout_start = false;
                trigger_x_lookout_end = false;
            }

            // A sample line holding only border colour contributes nothing, so the crop spans the
            // widest content extent found across all samples.
            var destRect = new Rectangle(cropBounds[0], cropBounds[1], cropBounds[2] - cropBounds[0], cropBounds[3] - cropBounds[1]);
            var destImage = new Bitmap(destRect.Size.Width, destRect.Size.Height);

            using (Graphics g = Graphics.FromImage(destImage))
            {
                // Copies the destRect region of the original image to the origin of a new bitmap
                // of that size.
                g.DrawImage(image, new Rectangle(new Point(0, 0), destRect.Size), destRect, GraphicsUnit.Pixel);
            }

            return destImage;
        }

        /// <summary>
        /// Renders a vector Xaml icon as <see cref="BitmapSource"/>.
        /// </summary>
        /// <param name="key">The key of the icon.</param>
        /// <param name="size">The size. Must be a size within the resource key. (128x128)</param>
        /// <param name="color">The color.</param>
        public static BitmapSource GetScaledAndColoredXamlIcon(string key, int size, System.Drawing.Color color)
        {
            Bitmap bm = GetScaledAndColoredXamlIconAsBitmap(key, size, color);
            // GetHbitmap creates a GDI bitmap handle that the garbage collector does not release;
            // the finally deletes it and disposes the intermediate Bitmap even when the conversion
            // throws.
            IntPtr hBitmap = bm.GetHbitmap();

            BitmapSource bitmapSource;
            try
            {
                // BitmapSizeOptions fixes the WPF result to the Bitmap's pixel size.
                bitmapSource =
                Imaging.CreateBitmapSourceFromHBitmap(
                hBitmap,
                IntPtr.Zero,
                System.Windows.Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromWidthAndHeight(bm.Width, bm.Height));
            }
            finally
            {
                DeleteObject(hBitmap);
                bm.Dispose();
            }

            return bitmapSource;
        }

        /// <summary>
        /// Releases the GDI handle made by GetHbitmap; the native call returns false when the
        /// handle was not valid.
        /// </summary>
        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Renders a vector Xaml icon as <see cref="Bitmap"/> and recolors it.
        /// </summary>
        /// <param name="key">The key of the icon.</param>
        /// <param name="size">The size. Must be a size within the resource key. (128x128)</param>
        /// <param name="color">The color.</param>
        public static Bitmap GetScaledAndColoredXamlIconAsBitmap(string key, int size, System.Drawing.Color color)
        {
            // Keys containing no 'x' get a size suffix, e.g. "save" with 128 becomes
            // "save_128x128"; a key containing an 'x' anywhere is used as is.
            var unsuffixedKey = key;
            if (!key.Contains('x'))
                key += $"_{size}x{size}";

            // A null result for the sized key leads to the uncoloured fallback at the end of the
            // method.
            BitmapSource source = ConfigBase.Icon[key];

            if (source != null)
            {
                var bitmap = ImageHelper.BitmapWPFToBitmap(source);

                for (int x = 0; x < bitmap.Width; x++)
                {
                    for (int y = 0; y < bitmap.Height; y++)
                    {
                        System.Drawing.Color pixel = bitmap.GetPixel(x, y);

                        // Only pure black and pure white pixels are repainted with the colour
                        // while keeping their alpha; anti-aliased grey edges keep their colour.
                        // GetPixel and SetPixel work one pixel at a time, so the cost grows with
                        // the pixel count.
                        if ((pixel.R == 0 && pixel.G == 0 && pixel.B == 0) ||
                            (pixel.R == 255 && pixel.G == 255 && pixel.B == 255))
                        {
                            bitmap.SetPixel(x, y, System.Drawing.Color.FromArgb(pixel.A, color));
                        }
                    }
                }

                return bitmap;
            }

            // Without the sized icon, the unsuffixed key's icon is converted without recolouring.
            return ImageHelper.BitmapWPFToBitmap(ConfigBase.Icon[unsuffixedKey]);
        }

        /// <summary>
        /// Renders a vector Xaml icon as <see cref="Bitmap"/>.
        /// </summary>
        /// <param name="key">The key of the icon.</param>
        /// <param name="size">The size. Must be a size within the resource key. (128x128)</param>
        public static Bitmap GetScaledXamlIconAsBitmap(string key, int size)
        {
            // Same suffix rule as GetScaledAndColoredXamlIconAsBitmap, but with no colouring and
            // no fallback: a missing sized icon gives null.
            if (!key.Contains('x'))
                key += $"_{size}x{size}";

            BitmapSource source = ConfigBase.Icon[key];

            if (source != null)
            {
                return ImageHelper.BitmapWPFToBitmap(source);
            }

            return null;
        }
    }
}
