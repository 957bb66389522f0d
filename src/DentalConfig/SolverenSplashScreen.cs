using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace DentalConfig {
    /// <summary>
    /// Borderless window that shows an image from the resources of an assembly while the
    /// application starts. With a window position file it is centred on the window stored there
    /// (e.g. where the main window was last), otherwise on the screen. An educational licence adds
    /// a caption under the image. While a <see cref="TemporaryHideSplashScreenLock"/> is held the
    /// window is hidden, so dialogs shown during start-up are not covered.
    /// </summary>
    public class SolverenSplashScreen : ISolverenSplashScreen {
        private readonly Assembly _resourceAssembly;
        private readonly string _resourceName;
        private readonly bool _isEducationalLicense;
        private Window _window;
        private int _hideLockCount;

        public SolverenSplashScreen(string resourceName, bool isEducationalLicense = false)
            : this(Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly(), resourceName, isEducationalLicense) {
        }

        public SolverenSplashScreen(Assembly resourceAssembly, string resourceName, bool isEducationalLicense = false) {
            _resourceAssembly = resourceAssembly ?? throw new ArgumentNullException(nameof(resourceAssembly));
            _resourceName = resourceName ?? throw new ArgumentNullException(nameof(resourceName));
            _isEducationalLicense = isEducationalLicense;
        }

        /// <summary>
        /// A window position file (<see cref="WindowPositionToken"/> as XML), or the folder that
        /// holds "windowposition-" + <see cref="WindowPositionFileKeyword"/> + ".xml".
        /// </summary>
        public string WindowPositionFileFullPath { get; set; }

        public string WindowPositionFileKeyword { get; set; }

        public void Show(bool autoClose) {
            Show(autoClose, true);
        }

        /// <summary>
        /// With autoClose the window fades out once the dispatcher has finished loading the
        /// application. dpiScaleToScreen false shows the image pixel for pixel; true or null lets it
        /// scale with the screen's DPI as any WPF content does.
        /// </summary>
        public void Show(bool autoClose, bool topMost, bool? dpiScaleToScreen = null) {
            if (_window != null) {
                return;
            }

            BitmapSource image = LoadImage();
            var panel = new StackPanel();
            var imageElement = new Image { Source = image, Stretch = Stretch.None };
            panel.Children.Add(imageElement);
            if (_isEducationalLicense) {
                panel.Children.Add(new TextBlock {
                    Text = ConfigBase.Translation["SplashScreen.EducationalLicense"],
                    HorizontalAlignment = HorizontalAlignment.Center,
                    FontWeight = FontWeights.Bold,
                    Foreground = Brushes.White,
                    Background = Brushes.DarkRed,
                    Padding = new Thickness(8, 2, 8, 2)
                });
            }

            _window = new Window {
                Content = panel,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = topMost,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };

            if (dpiScaleToScreen == false) {
                _window.SourceInitialized += (s, e) => {
                    Matrix toDevice = PresentationSource.FromVisual(_window)?.CompositionTarget?.TransformToDevice ?? Matrix.Identity;
                    imageElement.LayoutTransform = new ScaleTransform(1 / toDevice.M11, 1 / toDevice.M22);
                };
            }

            WindowPositionToken? token = ReadWindowPosition();
            if (token.HasValue && token.Value.Width > 0 && token.Value.Height > 0) {
                _window.WindowStartupLocation = WindowStartupLocation.Manual;
                _window.Loaded += (s, e) => {
                    _window.Left = token.Value.Left + (token.Value.Width - _window.ActualWidth) / 2;
                    _window.Top = token.Value.Top + (token.Value.Height - _window.ActualHeight) / 2;
                };
            }

            if (_hideLockCount == 0) {
                _window.Show();
            }

            if (autoClose) {
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => Close(TimeSpan.FromSeconds(0.3))));
            }
        }

        public void Close() {
            Close(TimeSpan.Zero);
        }

        public void Close(TimeSpan fadeoutDuration) {
            Window window = _window;
            _window = null;
            if (window == null) {
                return;
            }
            if (fadeoutDuration <= TimeSpan.Zero || window.Visibility != Visibility.Visible) {
                window.Close();
                return;
            }
            var fade = new DoubleAnimation(0, new Duration(fadeoutDuration));
            fade.Completed += (s, e) => window.Close();
            window.BeginAnimation(UIElement.OpacityProperty, fade);
        }

        public TemporaryHideSplashScreenLock GetTemporaryHideSplashScreenLock() {
            return new TemporaryHideSplashScreenLock(this);
        }

        private BitmapSource LoadImage() {
            string fullName = _resourceAssembly.GetManifestResourceNames()
                .FirstOrDefault(n => n == _resourceName || n.EndsWith("." + _resourceName, StringComparison.OrdinalIgnoreCase));
            if (fullName == null) {
                throw new FileNotFoundException("Splash screen resource not found in " + _resourceAssembly.GetName().Name, _resourceName);
            }
            using (Stream stream = _resourceAssembly.GetManifestResourceStream(fullName)) {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }

        /// <summary>
        /// Null when no position file is set, it does not exist or it cannot be read.
        /// </summary>
        private WindowPositionToken? ReadWindowPosition() {
            string file = WindowPositionFileFullPath;
            if (string.IsNullOrEmpty(file)) {
                return null;
            }
            if (Directory.Exists(file) && !string.IsNullOrEmpty(WindowPositionFileKeyword)) {
                file = Path.Combine(file, "windowposition-" + WindowPositionFileKeyword + ".xml");
            }
            if (!File.Exists(file)) {
                return null;
            }
            try {
                using (FileStream stream = File.OpenRead(file)) {
                    return (WindowPositionToken)new XmlSerializer(typeof(WindowPositionToken)).Deserialize(stream);
                }
            }
            catch (InvalidOperationException) {
                return null;
            }
            catch (IOException) {
                return null;
            }
        }

        private void AddHideLock() {
            _hideLockCount++;
            if (_window != null) {
                _window.Visibility = Visibility.Hidden;
            }
        }

        private void ReleaseHideLock() {
            _hideLockCount--;
            if (_hideLockCount == 0 && _window != null) {
                _window.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Hides the splash screen until disposed; with several locks it shows again when the last
        /// one is disposed.
        /// </summary>
        public sealed class TemporaryHideSplashScreenLock : IDisposable {
            private SolverenSplashScreen _splashScreen;

            internal TemporaryHideSplashScreenLock(SolverenSplashScreen splashScreen) {
                _splashScreen = splashScreen;
                _splashScreen.AddHideLock();
            }

            public void Dispose() {
                _splashScreen?.ReleaseHideLock();
                _splashScreen = null;
            }
        }
    }
}
