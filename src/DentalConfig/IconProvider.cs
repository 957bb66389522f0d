/*
 * Supplies application icons by keyword as WPF BitmapSource or System.Drawing bitmaps.
 * IconProvider reads IconContainer XML dictionaries, plus any files they include, into a
 * keyword-to-Icon map; it can also register icons that come from entry-assembly resources. Each
 * Icon opens its image stream lazily, either from the file named by Image or, when
 * IconProviderImageLoadRestrictions sends it there, from a manifest resource, and it caches that
 * stream and the decoded results. XAML icons are parsed into a Viewbox-wrapped FrameworkElement
 * and rendered to bitmaps at the screens' DPI, and only on the WPF UI thread: background callers
 * are marshalled through the dispatcher with a timeout. IconProvider also recolours, frames, pads
 * and DPI-scales bitmaps, and caches icons loaded straight from a file name.
 */
using welnodor;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Printing.IndexedProperties;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

namespace DentalConfig
{
    /// <summary>
    /// One icon entry of a dictionary: only Keyword and Image are serialized, and the other fields
    /// are lazily filled caches shared by every caller of this instance.
    /// </summary>
    [Serializable]
    public class Icon
    {
        /// <summary>
        /// Lookup name; it is also the key into IconProviderImageLoadRestrictions and the resource
        /// name suffix used by GetImageStream.
        /// </summary>
        public string Keyword;
        /// <summary>
        /// Path of the image file, whose ".xaml" ending (case-insensitive) selects vector rendering
        /// over bitmap decoding; IconProvider.LoadDictionary makes relative paths absolute.
        /// </summary>
        public string Image;
        /// <summary>
        /// The opened image stream, kept open and rewound on each reuse, so a PNG BitmapImage
        /// created with CacheOption None can still read it.
        /// </summary>
        [NonSerialized, XmlIgnore]
        public Stream readStream;
        /// <summary>
        /// Parsed XAML content, always the child of a Viewbox once LoadXaml has run; a bare
        /// FrameworkElement with NaN size marks a XAML file that failed to parse.
        /// </summary>
        [NonSerialized, XmlIgnore]
        public FrameworkElement frameworkElement;
        /// <summary>
        /// Cached GDI+ bitmap built by the Bitmap getter or given through its setter.
        /// </summary>
        [NonSerialized, XmlIgnore]
        private System.Drawing.Bitmap bmp = null;
        /// <summary>
        /// Cached WPF image, also overwritten by RenderInSize with a render at a requested size.
        /// </summary>
        [NonSerialized, XmlIgnore]
        private BitmapSource bmpWPF = null;


        /// <summary>
        /// Empty strings rather than null, so the EndsWith and ContainsKey calls below do not meet
        /// null for a new Icon.
        /// </summary>
        public Icon()
        {
            Keyword = "";
            Image = "";
        }

        /// <summary>
        /// Returns the same stream on every call once it is opened; locking on the instance keeps
        /// two threads from opening it twice.
        /// </summary>
        private Stream GetImageStream()
        {
            lock (this)
            {
                // A cached stream is rewound so that each consumer reads it from the start.
                if (readStream != null)
                {
                    readStream.Seek(0, System.IO.SeekOrigin.Begin);
                    return readStream;
                }

                // Keywords absent from this dictionary always go to the file system, and
                // File.OpenRead throws when the file is missing.
                Dictionary<string, bool> loadRestrictions = IconProviderImageLoadRestrictions.LoadFromResourceNotFromFile;
                bool hasImageLoadRestriction = loadRestrictions.ContainsKey(Keyword);
                // The resource is used when the keyword is marked false, or when it is marked true
                // but the file does not exist; a keyword marked true with an existing file falls
                // through to the file.
                if (hasImageLoadRestriction && loadRestrictions[Keyword] == false || hasImageLoadRestriction && !File.Exists(Image))
                {
                    // we need to go file resource as the definition 
                    // is not allowed to be loaded from file system
                    Assembly configAssembly = Assembly.GetEntryAssembly();
                    // The resource name is the entry assembly name, a dot and the keyword, for
                    // example "App.Save" for keyword "Save", with only ".xaml" or ".png" appended.
                    string manifestPath = configAssembly.GetName().Name + "." + Keyword;
                    manifestPath += Image.ToLowerInvariant().EndsWith(".xaml") ? ".xaml" : ".png";
                    // GetManifestResourceStream returns null when no such resource exists, and the
                    // callers treat a null stream as no image.
                    readStream = configAssembly.GetManifestResourceStream(manifestPath);
                }
                else
                {
                    // The file stream stays open in readStream for the lifetime of the Icon.
                    readStream = File.OpenRead(Image);
                }

                return readStream;
            }
        }

        /// <summary>
        /// GDI+ form of the icon: XAML icons are rendered through BitmapWPF and converted, and
        /// other images are decoded directly from the stream.
        /// </summary>
        public System.Drawing.Bitmap Bitmap
        {
            get
            {
                // A null result, from a missing stream or a failed render, is not cached, so the
                // next access tries again.
                if (bmp == null)
                {
                    Stream readStream = GetImageStream();
                    if (readStream != null)
                    {
                        // XAML cannot be decoded by GDI+, so it goes through a WPF render and a
                        // PNG round trip.
                        if (Image.ToLowerInvariant().EndsWith(".xaml"))
                        {
                            BitmapSource wpfSource = BitmapWPF;
                            if (wpfSource != null)
                            {
                                bmp = BitmapWPFToBitmap(wpfSource);
                            }
                        }
                        else
                        {
                            // GDI+ decodes the shared stream here, which GetImageStream rewound to
                            // its start.
                            bmp = new System.Drawing.Bitmap(readStream);
                        }
                    }
                }
                return bmp;
            }
            // Replaces the cached bitmap without touching the WPF cache or the stream.
            set
            {
                bmp = value;
            }
        }

        /// <summary>
        /// Converts by encoding the source to PNG in memory and decoding that PNG with GDI+,
        /// keeping the alpha channel of the WPF image.
        /// </summary>
        public static System.Drawing.Bitmap BitmapWPFToBitmap(BitmapSource bitmap)
        {
            // In order to work correctly all tools with hover effect need a BMP as source, but WPF UI framework only supplies
            // bitmap images and icons as BitmapSource directly (i.e as WPF BitmapImage object)
            BitmapEncoder bitmapEncoder = new PngBitmapEncoder();
            System.Drawing.Bitmap bmp = null;
            using (MemoryStream memStream = new MemoryStream())
            {
                // BitmapFrame.Create wraps the source as the single frame the PNG encoder needs.
                bitmapEncoder.Frames.Add(BitmapFrame.Create(bitmap));
                bitmapEncoder.Save(memStream);
                // The outer Bitmap copies the pixels, so the returned bitmap no longer depends on
                // memStream, which is disposed when the using block ends.
                bmp = new System.Drawing.Bitmap(new System.Drawing.Bitmap(memStream));
            }
            return bmp;
        }

        /// For improved quality/performance in some cases we can render in the requested dimensions 
        /// see ToolItemHarmonizationController.SetToolStripSize for more details
        public void RenderInSize(double width, double height)
        {
            // The render replaces the cached WPF image, so later BitmapWPF and first Bitmap reads
            // return this size; a null render clears the cache and BitmapWPF then renders at the
            // natural size.
            this.bmpWPF = RenderXamlIcon(width, height);
        }

        /// <summary>
        /// WPF BmpImage works only in the UI application thread.
        /// Be carefull when accessing this property on a different thread.
        /// It might leed to exception in some scenarios.
        /// </summary>
        public BitmapSource BitmapWPF
        {
            get
            {
                // Computed once per Icon and then reused; a null result is not cached and is
                // retried on the next access.
                if (bmpWPF == null)
                {
                    Stream readStream = GetImageStream();
                    if (readStream != null)
                    {
                        // XAML icons are rendered at their own Width and Height, which may marshal
                        // to the UI thread.
                        if (Image.ToLowerInvariant().EndsWith(".xaml"))
                        {
                            bmpWPF = RenderXamlIcon();
                        }
                        else
                        {
                            // Without RenderInSize, raster images are decoded from the shared
                            // stream.
                            BitmapImage src = new BitmapImage();
                            src.BeginInit();
                            // CacheOption None defers decoding to the stream, which stays alive in
                            // readStream.
                            src.CacheOption = BitmapCacheOption.None;
                            src.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                            src.StreamSource = readStream;
                            src.EndInit();

                            // Freezing makes the image usable from threads other than the one that
                            // created it.
                            if (src.CanFreeze)
                            {
                                src.Freeze();
                            }

                            bmpWPF = src;
                        }
                    }
                }
                return bmpWPF;
            }
        }

        /// <summary>
        /// Gives the target DPI (from SolverenSystemHelper.GetDPISettingsMaximumOfAllScreens) and
        /// the 96 DPI WPF reference that RenderXamlIcon divides by to get pixel sizes.
        /// </summary>
        public static void GetRenderXamlIconGlobalDPIValues(out double dpiX, out double dpiY, out double DPIX_DefaultScaling, out double DPIY_DefaultScaling)
        {
            // 96 is the DPI of one WPF device-independent unit per pixel.
            DPIX_DefaultScaling = 96.0;
            DPIY_DefaultScaling = 96.0;

            SolverenSystemHelper.GetDPISettingsMaximumOfAllScreens(out dpiX, out dpiY);
        }
        
        /// <summary>
        /// WPF BmpImage works only in the UI application thread.
        /// Be carefull when accessing this property on a different thread.
        /// It might leed to exception in some scenarios.
        /// </summary>
        public BitmapSource RenderXamlIcon(double? width = null, double? height = null)
        {
            // Once a hard shutdown has started, nothing is rendered and callers get null.
            if (ConfigBase.HasHardShutdownStarted)
                return null;
            
            // Rendering needs the UI thread: a caller on any other thread is answered through a
            // synchronous dispatcher call on the UI thread.
            if (Application.Current != null && Application.Current.Dispatcher != null && !Application.Current.Dispatcher.CheckAccess())
            {
                // we need invoke for WPF rendering because redering is forbidden in background threads
                int timeout = ConfigBase.ApplicationSettings.IconProviderRenderXamlIconBackgroundThreadTimeoutSeconds;
                // A negative configured timeout switches background rendering off: the call is
                // traced and returns null.
                if (timeout < 0)
                {
                    System.Diagnostics.Trace.WriteLine("IconProviderWarning: RenderXamlIcon failed due to run on background thread for Keyword=" + this.Keyword );
                    return null;
                }
                // The nested call runs on the UI thread at Send priority and waits at most the
                // configured number of seconds; any exception from the dispatch itself is traced
                // and gives null.
                try
                {
                    // we need UI thread because WPF allows no rendering from background threads
                    return Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Failures inside the marshalled render are reported and give null instead
                        // of travelling back through Invoke.
                        try
                        {
                            return RenderXamlIcon(width, height);
                        }
                        catch(Exception ex)
                        {
                            ErrorReporting.HandleException( new Exception( "RenderXamlIcon crashed when invoked on main thread from background thread", ex ), true);
                            return null;
                        }
                    },
                    System.Windows.Threading.DispatcherPriority.Send,
                    new System.Threading.CancellationToken(),
                    TimeSpan.FromSeconds(timeout));
                }
                catch(Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("IconProviderWarning: RenderXamlIcon failed due to run on background thread for Keyword=" + this.Keyword + " with exception:" + ex);
                    return null;
                }
            }
            else
            {
                try
                {
                    // The instance lock serializes parsing and rendering of this Icon and is
                    // reentrant for the GetImageStream call inside LoadXaml.
                    lock (this)
                    {
                        DateTime tsStart = DateTime.Now;
                        bool freshLoad = false;
                        // XAML is parsed only once, and later renders reuse the element and only
                        // change the Viewbox size.
                        if (frameworkElement == null)
                        {
                            freshLoad = true;

                            if (ConfigBase.ApplicationSettings.IconLoadBenchmark)
                            {
                                System.Diagnostics.Trace.WriteLine( "Loading non-cached XAML icon: " + this.Keyword);
                            }

                            LoadXaml();
                        }

                        // A root without explicit Width and Height, or the placeholder left by a
                        // failed parse, has NaN size and cannot be rendered, so null is returned.
                        if (frameworkElement == null || Double.IsNaN(frameworkElement.Width) || Double.IsNaN(frameworkElement.Height) )
                        {
                            return null;
                        }

                        DateTime tsStartRender = DateTime.Now;
                        // The content is laid out at its own declared size before the Viewbox
                        // scales it.
                        Size size = new Size(frameworkElement.Width, frameworkElement.Height);
                        frameworkElement.Measure(size);
                        frameworkElement.Arrange(new Rect(size));

                        tsStartRender = DateTime.Now;
                        // LoadXaml always leaves the element inside a Viewbox, which is the visual
                        // actually rendered.
                        System.Windows.Controls.Viewbox viewBox = frameworkElement.Parent as System.Windows.Controls.Viewbox;

                        double dpiX = 0, dpiY = 0, DPIX_DefaultScaling = 0, DPIY_DefaultScaling = 0;

                        GetRenderXamlIconGlobalDPIValues(out dpiX, out dpiY, out DPIX_DefaultScaling, out DPIY_DefaultScaling);
                        
                        // The requested size falls back to the element's own size; for example, a
                        // 32x32 request on a 24x24 element uses 32x32.
                        double widthMinSize = width == null ? frameworkElement.Width : width.Value;
                        double heightMinSize = height == null ? frameworkElement.Height : height.Value;
                        viewBox.Width = widthMinSize;
                        viewBox.Height = heightMinSize;
                        // Stretch.Fill scales each axis separately, so a request with a different
                        // aspect ratio distorts the icon.
                        viewBox.Stretch = Stretch.Fill;
                        viewBox.InvalidateArrange();
                        viewBox.InvalidateMeasure();
                        viewBox.InvalidateVisual();
                        viewBox.Measure(new Size(widthMinSize, heightMinSize));
                        viewBox.Arrange(new Rect(new Size(widthMinSize, heightMinSize)));

                        // Pixel size follows the DPI: 32 DIPs at 144 DPI gives 32 * 144 / 96 = 48
                        // pixels, and the fraction is truncated.
                        int widthScaled = (int)(widthMinSize * dpiX / DPIX_DefaultScaling);
                        int heightScaled = (int)(heightMinSize * dpiY / DPIY_DefaultScaling);

                        tsStartRender = DateTime.Now;

                        // Rendering at the screen DPI into the scaled pixel count keeps the icon's
                        // logical size while giving a sharper image on high-DPI screens.
                        RenderTargetBitmap rtb = new RenderTargetBitmap(/*width: */widthScaled, /*height: */heightScaled, /*dpiX: */dpiX, /*dpiY: */dpiY, PixelFormats.Pbgra32);
                        rtb.Render(viewBox);

                        // we need to share this bmp between different threads we need to freeze it
                        rtb.Freeze();

                        if (ConfigBase.ApplicationSettings.IconLoadBenchmark)
                        {
                            if (freshLoad)
                            {
                                System.Diagnostics.Trace.WriteLine("IconProvider: Rendered icon from new XAML: " + Keyword + " time=" + (DateTime.Now - tsStart).TotalMilliseconds + " rt=" + (DateTime.Now - tsStartRender).TotalMilliseconds);
                            }
                            else
                            {
                                System.Diagnostics.Trace.WriteLine("IconProvider: Re-Renderered icon from existing XAML: " + Keyword + " time=" + (DateTime.Now - tsStart).TotalMilliseconds + " rt=" + (DateTime.Now - tsStartRender).TotalMilliseconds);

                            }
                        }

                        return rtb;
                    }
                }
                catch
                {
                    // Any rendering failure on the UI thread is swallowed and reported to the
                    // caller as a null image.
                    return null;
                }
            }
        }

        /// <summary>
        /// Parses the image stream as XAML into frameworkElement, wrapped in a Viewbox, and must
        /// run on the UI thread; RenderXamlIcon and PreloadXamlIconsInBackground call it.
        /// </summary>
        public void LoadXaml()
        {
            // During a hard shutdown nothing is parsed, and frameworkElement stays as it was.
            if (ConfigBase.HasHardShutdownStarted)
                return;

            // It throws rather than marshalling, so callers must dispatch to the UI thread
            // themselves, as RenderXamlIcon and PreloadXamlIconsInBackground do.
            if (Application.Current != null && Application.Current.Dispatcher != null && !Application.Current.Dispatcher.CheckAccess())
                throw new Exception("LoadXaml cannot be called in background thread due to WPF restrictions. Calling code should make sure that this does not happen e.g. by using Invoke with a timeout on the Main UI thread");

            DateTime tsStart = DateTime.Now;

            if (ConfigBase.ApplicationSettings.IconLoadBenchmark)
            {
                System.Diagnostics.Trace.Write("IconProvider: LoadXaml ... " + Keyword);
            }

            // XamlReader reads from a private in-memory copy, so the shared readStream only needs
            // to be rewound and read once here.
            using (MemoryStream stream = new MemoryStream())
            {
                GetImageStream().CopyTo(stream);
                stream.Seek(0, SeekOrigin.Begin);
                DateTime tsXamlLoadStart = DateTime.Now;

                try
                {
                    // A root that is not a FrameworkElement gives null here, and RenderXamlIcon
                    // then returns null.
                    frameworkElement = System.Windows.Markup.XamlReader.Load(stream) as FrameworkElement;
                }
                catch (Exception ex)
                {
                    ErrorReporting.HandleException(new Exception("Error loading Xaml Keyword=" + this.Keyword, ex), false);
                    // The placeholder has NaN Width and Height, so RenderXamlIcon returns null
                    // without parsing the broken XAML again on each call.
                    frameworkElement = new FrameworkElement();
                }
            }
            // A Viewbox root is unwrapped so that frameworkElement is its child and the existing
            // Viewbox is that child's Parent.
            if (frameworkElement is System.Windows.Controls.Viewbox)
            {
                frameworkElement = ((System.Windows.Controls.Viewbox)frameworkElement).Child as FrameworkElement;
            }
            else
            {
                // Any other root is placed in a new Viewbox, reached later only through
                // frameworkElement.Parent.
                System.Windows.Controls.Viewbox viewBox = new System.Windows.Controls.Viewbox();
                viewBox.Child = frameworkElement;
            }

            if (ConfigBase.ApplicationSettings.IconLoadBenchmark)
            {
                System.Diagnostics.Trace.WriteLine(" ... time=" + (DateTime.Now - tsStart).TotalMilliseconds);
            }
        }
    }

    /// <summary>
    /// Root of a dictionary XML file: its icons, plus other dictionary files to load first.
    /// </summary>
    [Serializable]
    [welnodor.GenerateXmlSerializerInclude]
    public class IconContainer
    {
        /// <summary>
        /// Entries whose Keyword is null or empty, and null entries, are skipped by LoadDictionary.
        /// </summary>
        public List<Icon> Icons = new List<Icon>();
        /// <summary>
        /// Each include is written as an IncludeFile element and resolved relative to the including
        /// file's directory.
        /// </summary>
        [XmlArrayItem("IncludeFile")]
        public List<string> IncludeFiles = new List<string>();
    }

    /// <summary>
    /// Keywords whose image comes from the entry assembly's resources: false always loads the
    /// resource, true loads the file and falls back to the resource when the file is missing.
    /// </summary>
    public static class IconProviderImageLoadRestrictions
    {
        /// <summary>
        /// Keyed by Icon.Keyword with ordinal comparison; AddIconResource writes entries under a
        /// lock, and Icon.GetImageStream reads them.
        /// </summary>
        public static Dictionary<string, bool> LoadFromResourceNotFromFile = new Dictionary<string, bool>();
    }

    /// <summary>
    /// The icons of the application by keyword, loaded from the icon dictionaries (IconContainer
    /// XML files) of the icon directory, from resources and from single files.
    /// </summary>
    public class IconProvider : IIconProvider
    {
        /// <summary>The dictionaries that Load reads from the icon directory, in this order.</summary>
        public static readonly string[] StandardDictionaryFileNames = { "DentalIconsStandard.dictionary", "DentalIconssmallStandard.dictionary", "DentalIconsStandardPng.dictionary", "DentalIconssmallStandardPng.dictionary" };

        /// <summary>
        /// Case-sensitive keyword map; every access locks on the dictionary itself, and later
        /// registrations replace earlier ones.
        /// </summary>
        private readonly Dictionary<string, Icon> _icons = new Dictionary<string, Icon>(StringComparer.Ordinal);
        /// <summary>
        /// Cache of LoadIconByFileName results, keyed case-insensitively by file name plus any
        /// requested XAML size.
        /// </summary>
        private readonly Dictionary<string, BitmapSource> _fileIcons = new Dictionary<string, BitmapSource>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Set by Load once it has gone through the standard names, even when none of the files
        /// exist.
        /// </summary>
        private bool _dictionaryInitialized;

        /// <summary>Null when there is no icon for the index or it cannot be loaded.</summary>
        public BitmapSource this[string index]
        {
            // Failures while loading the image are traced and turned into null, so the indexer
            // throws for no known keyword.
            get
            {
                var icon = GetIcon(index);
                if (icon == null)
                {
                    return null;
                }
                try
                {
                    return icon.BitmapWPF;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("IconProviderWarning: loading icon " + index + " failed: " + ex.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// A null keyword returns null rather than throwing from the dictionary lookup.
        /// </summary>
        private Icon GetIcon(string index)
        {
            if (index == null)
            {
                return null;
            }
            lock (_icons)
            {
                return _icons.TryGetValue(index, out Icon icon) ? icon : null;
            }
        }

        /// <summary>
        /// Returns the icon's cached GDI+ bitmap, or a new scaled copy when DPI scaling is asked
        /// for and applies to a raster image.
        /// </summary>
        public System.Drawing.Bitmap GetBitmap(string index, bool scalePixelGraphicsAccordingToDisplayDPI = false, DpiScale? dpiScaleOfScreen = null)
        {
            var icon = GetIcon(index);
            if (icon == null)
            {
                return null;
            }
            System.Drawing.Bitmap bitmap;
            try
            {
                bitmap = icon.Bitmap;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("IconProviderWarning: loading bitmap " + index + " failed: " + ex.Message);
                return null;
            }
            // XAML icons are rendered at screen resolution already
            if (bitmap == null || !scalePixelGraphicsAccordingToDisplayDPI || icon.Image.ToLowerInvariant().EndsWith(".xaml"))
            {
                return bitmap;
            }
            // An explicit screen scale wins; otherwise the largest DPI of all screens is turned
            // into a factor against 96.
            double scaleX, scaleY;
            if (dpiScaleOfScreen.HasValue)
            {
                scaleX = dpiScaleOfScreen.Value.DpiScaleX;
                scaleY = dpiScaleOfScreen.Value.DpiScaleY;
            }
            else
            {
                SolverenSystemHelper.GetDPISettingsMaximumOfAllScreens(out double dpiX, out double dpiY);
                scaleX = dpiX / 96.0;
                scaleY = dpiY / 96.0;
            }
            // Factors within 0.01 of 1 return the original bitmap without copying.
            if (Math.Abs(scaleX - 1.0) < 0.01 && Math.Abs(scaleY - 1.0) < 0.01)
            {
                return bitmap;
            }
            // For example, a 16x16 icon at scale 1.5 becomes 24x24; sizes are rounded and never
            // drop below 1 pixel.
            var scaled = new System.Drawing.Bitmap(Math.Max(1, (int)Math.Round(bitmap.Width * scaleX)), Math.Max(1, (int)Math.Round(bitmap.Height * scaleY)));
            using (var g = System.Drawing.Graphics.FromImage(scaled))
            {
                // High-quality bicubic interpolation smooths the enlarged raster image.
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.DrawImage(bitmap, 0, 0, scaled.Width, scaled.Height);
            }
            return scaled;
        }

        /// <summary>
        /// A one pixel frame of frameColor around the icon, spacing pixels away from it; invertIcon
        /// inverts the icon's colours (white becomes black).
        /// </summary>
        public System.Drawing.Bitmap AddFrameToIcon(System.Drawing.Bitmap b, int spacing, System.Drawing.Color frameColor, bool invertIcon)
        {
            // A null input gives null, and every other input gets a new bitmap, never the one
            // passed in.
            if (b == null)
            {
                return null;
            }
            // Inversion keeps alpha and flips each colour channel, for example (255, 200, 0)
            // becomes (0, 55, 255).
            var icon = invertIcon ? MapPixels(b, c => System.Drawing.Color.FromArgb(c.A, 255 - c.R, 255 - c.G, 255 - c.B)) : b;
            // The result adds the spacing and one frame pixel on each side: a 16x16 icon with
            // spacing 2 gives 22x22.
            var result = new System.Drawing.Bitmap(b.Width + 2 * spacing + 2, b.Height + 2 * spacing + 2);
            using (var g = System.Drawing.Graphics.FromImage(result))
            using (var pen = new System.Drawing.Pen(frameColor, 1))
            {
                // The icon sits inside the frame line and the spacing, at offset spacing + 1.
                g.DrawImage(icon, spacing + 1, spacing + 1, b.Width, b.Height);
                // Width - 1 and Height - 1 keep the one-pixel rectangle inside the bitmap's last
                // row and column.
                g.DrawRectangle(pen, 0, 0, result.Width - 1, result.Height - 1);
            }
            return result;
        }

        /// <summary>
        /// Pads the icon with transparent margins; negative margins crop it, and the result is
        /// never smaller than 1x1.
        /// </summary>
        public System.Drawing.Bitmap AddMarginToIcon(System.Drawing.Bitmap b, int left, int top, int right, int bottom)
        {
            if (b == null)
            {
                return null;
            }
            // For example, 16x16 with margins 2, 0, 2, 0 gives 20x16 with the icon drawn at x = 2.
            var result = new System.Drawing.Bitmap(Math.Max(1, b.Width + left + right), Math.Max(1, b.Height + top + bottom));
            using (var g = System.Drawing.Graphics.FromImage(result))
            {
                g.DrawImage(b, left, top, b.Width, b.Height);
            }
            return result;
        }

        /// <summary>Tints the icon: each pixel gets the colour, scaled by the pixel's brightness.</summary>
        public System.Drawing.Bitmap ColorizeIcon(System.Drawing.Bitmap b, System.Drawing.Color color)
        {
            if (b == null)
            {
                return null;
            }
            return MapPixels(b, c =>
            {
                // Brightness uses the weights 0.299, 0.587 and 0.114 for red, green and blue:
                // white gives 1 and black gives 0.
                double brightness = (0.299 * c.R + 0.587 * c.G + 0.114 * c.B) / 255.0;
                return System.Drawing.Color.FromArgb(c.A, (int)(color.R * brightness), (int)(color.G * brightness), (int)(color.B * brightness));
            });
        }

        /// <summary>Paints every pixel in the colour, keeping the icon's transparency.</summary>
        public System.Drawing.Bitmap RecolorIcon(System.Drawing.Bitmap b, System.Drawing.Color color)
        {
            if (b == null)
            {
                return null;
            }
            // The colour's alpha scales the pixel's alpha: an opaque pixel with a colour alpha of
            // 128 gets alpha 128, and a transparent pixel stays transparent.
            return MapPixels(b, c => System.Drawing.Color.FromArgb(c.A * color.A / 255, color.R, color.G, color.B));
        }

        /// <summary>
        /// Applies the map to every pixel into a new 32-bit ARGB bitmap of the same size, using
        /// per-pixel GetPixel and SetPixel calls.
        /// </summary>
        private static System.Drawing.Bitmap MapPixels(System.Drawing.Bitmap b, Func<System.Drawing.Color, System.Drawing.Color> map)
        {
            var result = new System.Drawing.Bitmap(b.Width, b.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            for (int y = 0; y < b.Height; y++)
            {
                for (int x = 0; x < b.Width; x++)
                {
                    result.SetPixel(x, y, map(b.GetPixel(x, y)));
                }
            }
            return result;
        }

        /// <summary>
        /// Returns images for all keywords with the given ordinal prefix, or for all icons when
        /// start is null, in ordinal keyword order.
        /// </summary>
        public List<BitmapSource> GetIconsStartingWith(string start, int desiredWidth, int desiredHeight)
        {
            List<Icon> icons;
            lock (_icons)
            {
                // The matching icons are copied under the lock so that slow rendering happens
                // outside it.
                icons = _icons.Where(p => start == null || p.Key.StartsWith(start, StringComparison.Ordinal)).OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Value).ToList();
            }
            var result = new List<BitmapSource>();
            foreach (var icon in icons)
            {
                try
                {
                    // XAML icons are rendered fresh at the desired size when both dimensions are
                    // positive; other images use the cached BitmapWPF at their natural size.
                    var bitmap = icon.Image.ToLowerInvariant().EndsWith(".xaml") && desiredWidth > 0 && desiredHeight > 0 ? icon.RenderXamlIcon(desiredWidth, desiredHeight) : icon.BitmapWPF;
                    if (bitmap != null)
                    {
                        result.Add(bitmap);
                    }
                }
                catch (Exception ex)
                {
                    // An icon that fails is traced and left out, so the list can be shorter than
                    // the number of matches.
                    Trace.WriteLine("IconProviderWarning: loading icon " + icon.Keyword + " failed: " + ex.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// True only for a registered keyword, whether or not its image can actually be loaded.
        /// </summary>
        public bool ContainsIconForIndex(string index)
        {
            return GetIcon(index) != null;
        }

        /// <summary>
        /// Tells whether Load has finished; icons added with AddIconResource alone leave it false.
        /// </summary>
        public bool IsDictionaryInitialized()
        {
            return _dictionaryInitialized;
        }

        /// <summary>
        /// Reads the standard dictionaries of the directory (later ones override earlier keywords).
        /// Image paths are relative to the dictionary that names them.
        /// </summary>
        public void Load(string baseIconDir)
        {
            // Each standard name is tried in turn; later files replace keywords from earlier ones
            // because _icons is assigned by key.
            foreach (var name in StandardDictionaryFileNames)
            {
                var file = Path.Combine(baseIconDir, name);
                if (File.Exists(file))
                {
                    // Each top-level dictionary gets a new visited set, so a file included by two
                    // standard dictionaries is read once for each.
                    LoadDictionary(file, new HashSet<string>(StringComparer.OrdinalIgnoreCase));
                }
                else
                {
                    Trace.WriteLine("IconProviderWarning: icon dictionary missing: " + file);
                }
            }
            // Set even when files were missing or a load failed part way, but an exception from
            // LoadDictionary skips it.
            _dictionaryInitialized = true;
        }

        /// <summary>
        /// Reads one dictionary file, its includes first and then its own icons, into _icons;
        /// loadedFiles holds absolute paths already read.
        /// </summary>
        private void LoadDictionary(string file, HashSet<string> loadedFiles)
        {
            var fullName = Path.GetFullPath(file);
            // A file already in the set is skipped, which ends include cycles and avoids reading a
            // file twice in one tree.
            if (!loadedFiles.Add(fullName))
            {
                return;
            }
            IconContainer container;
            using (Stream stream = File.OpenRead(fullName))
            {
                // The serializer comes from ConfigBase, and a malformed file throws out of Load.
                container = (IconContainer)ConfigBase.GetXmlSerializer(typeof(IconContainer)).Deserialize(stream);
            }
            var dir = Path.GetDirectoryName(fullName);
            // Includes are loaded before this file's own icons, so an icon defined here replaces
            // one with the same keyword from an include.
            foreach (var include in container.IncludeFiles.Where(f => !string.IsNullOrWhiteSpace(f)))
            {
                LoadDictionary(Path.Combine(dir, include), loadedFiles);
            }
            lock (_icons)
            {
                // Null entries and entries without a keyword are ignored.
                foreach (var icon in container.Icons.Where(i => i != null && !string.IsNullOrEmpty(i.Keyword)))
                {
                    // Relative image paths become paths next to this dictionary, for example
                    // "icons\save.xaml" in C:\cfg gives "C:\cfg\icons\save.xaml".
                    if (!string.IsNullOrEmpty(icon.Image) && !Path.IsPathRooted(icon.Image))
                    {
                        icon.Image = Path.Combine(dir, icon.Image);
                    }
                    // The Icon object from the file is stored itself, and so is the instance whose
                    // stream and renders are cached later.
                    _icons[icon.Keyword] = icon;
                }
            }
        }

        /// <summary>
        /// The resource has the same name as the key.
        /// </summary>
        public void AddIconResource(string key, bool isXaml = false)
        {
            AddIconResource(key, key, isXaml);
        }

        /// <summary>
        /// The bool chooses between ".xaml" and ".png".
        /// </summary>
        public void AddIconResource(string key, string resourceKey, bool isXaml = false)
        {
            AddIconResource(key, resourceKey, isXaml ? ".xaml" : ".png");
        }

        /// <summary>
        /// The icon is the entry assembly's resource "&lt;assembly name&gt;.&lt;resourceKey&gt;" with the extension.
        /// </summary>
        public void AddIconResource(string key, string resourceKey, string fileExtension)
        {
            // The extension is normalized: null or empty gives ".png", and "png" becomes ".png".
            var extension = string.IsNullOrEmpty(fileExtension) ? ".png" : (fileExtension.StartsWith(".") ? fileExtension : "." + fileExtension);
            lock (IconProviderImageLoadRestrictions.LoadFromResourceNotFromFile)
            {
                // False makes GetImageStream always read the manifest resource for this keyword
                // and never the file system.
                IconProviderImageLoadRestrictions.LoadFromResourceNotFromFile[resourceKey] = false;
            }
            lock (_icons)
            {
                // The icon's Keyword is the resource key and not the lookup key, because
                // GetImageStream uses Keyword for the restriction entry and the resource name; an
                // extension other than ".xaml" loads the ".png" resource.
                _icons[key] = new Icon { Keyword = resourceKey, Image = resourceKey + extension };
            }
        }

        /// <summary>
        /// Distinct compares Icon references, so an Icon stored under several keywords is returned
        /// once.
        /// </summary>
        private List<Icon> XamlIcons()
        {
            lock (_icons)
            {
                return _icons.Values.Where(i => i.Image != null && i.Image.ToLowerInvariant().EndsWith(".xaml")).Distinct().ToList();
            }
        }

        /// <summary>
        /// Parses the XAML icons one by one when the UI thread is idle, so their first use is fast.
        /// </summary>
        public void PreloadXamlIconsInBackground()
        {
            // Without a WPF Application the dispatcher of the calling thread is used, which runs
            // the work only if that thread pumps its dispatcher.
            var dispatcher = Application.Current != null ? Application.Current.Dispatcher : System.Windows.Threading.Dispatcher.CurrentDispatcher;
            foreach (var icon in XamlIcons())
            {
                // Each icon is queued on its own at ApplicationIdle priority, so the UI handles
                // input between parses.
                dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() =>
                {
                    try
                    {
                        // Icons that a render has already parsed are skipped.
                        if (icon.frameworkElement == null)
                        {
                            icon.LoadXaml();
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("IconProviderWarning: preloading " + icon.Keyword + " failed: " + ex.Message);
                    }
                }));
            }
        }

        /// <summary>Writes each XAML icon, rendered, as a PNG file next to its XAML file.</summary>
        public void SaveXamlIconsAsPng()
        {
            // Only XAML icons are written, and ones whose render gives null are skipped.
            foreach (var icon in XamlIcons())
            {
                try
                {
                    var bitmap = icon.BitmapWPF;
                    if (bitmap == null)
                    {
                        continue;
                    }
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                    // The PNG path replaces the extension of the XAML path, for example
                    // "save.xaml" becomes "save.png", and an existing file is overwritten.
                    using (var stream = File.Create(Path.ChangeExtension(icon.Image, ".png")))
                    {
                        encoder.Save(stream);
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("IconProviderWarning: saving " + icon.Keyword + " as PNG failed: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Loads with caching on and no XAML size.
        /// </summary>
        public BitmapSource LoadIconByFileName(string fileName)
        {
            return LoadIconByFileName(fileName, true);
        }

        /// <summary>
        /// Loads an image straight from a path, bypassing the keyword map, and returns a frozen
        /// image.
        /// </summary>
        public BitmapSource LoadIconByFileName(string fileName, bool storeIntoCache, double? xamlWidth = null, double? xamlHeight = null)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            // The key carries the requested size for XAML renders, for example "a.xaml#32x32", or
            // "a.xaml#32x" when only the width is given.
            var cacheKey = fileName + (xamlWidth.HasValue || xamlHeight.HasValue ? "#" + xamlWidth + "x" + xamlHeight : "");
            lock (_fileIcons)
            {
                if (_fileIcons.TryGetValue(cacheKey, out BitmapSource cached))
                {
                    return cached;
                }
            }

            BitmapSource result;
            // Even with storeIntoCache false, an earlier cached result is still returned.
            var extension = Path.GetExtension(fileName).ToLowerInvariant();
            if (extension == ".xaml")
            {
                // A temporary Icon with the path as keyword renders the XAML once; its parsed
                // element is not kept afterwards.
                result = new Icon { Keyword = fileName, Image = fileName }.RenderXamlIcon(xamlWidth, xamlHeight);
            }
            else
            {
                using (var stream = File.OpenRead(fileName))
                {
                    // OnLoad decodes everything before the stream is disposed at the end of the
                    // using block.
                    var decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                    // an .ico holds several sizes: the one of the requested width, else 16 px
                    int width = (int)Math.Round(xamlWidth ?? 16);
                    // The frame whose pixel width is nearest the requested width wins (16 when
                    // none is given); ties keep the first frame in file order.
                    BitmapFrame frame = decoder.Frames.OrderBy(f => Math.Abs(f.PixelWidth - width)).First();
                    // Only .ico files use the size match, and all other formats return their first
                    // frame.
                    if (extension != ".ico")
                    {
                        frame = decoder.Frames[0];
                    }
                    result = frame;
                }
            }
            // Freezing lets the cached image be handed to any thread.
            if (result != null && result.CanFreeze && !result.IsFrozen)
            {
                result.Freeze();
            }
            // A null result is never cached, so a failed XAML render is retried on the next call.
            if (storeIntoCache && result != null)
            {
                lock (_fileIcons)
                {
                    _fileIcons[cacheKey] = result;
                }
            }
            return result;
        }

        /// <summary>
        /// Instance entry point to the PNG round trip in Icon.BitmapWPFToBitmap.
        /// </summary>
        public System.Drawing.Bitmap BitmapWPFToBitmap(BitmapSource bitmap)
        {
            return Icon.BitmapWPFToBitmap(bitmap);
        }
    }
}
