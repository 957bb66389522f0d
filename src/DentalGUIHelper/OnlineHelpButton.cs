/*
 * Shows a help button that either opens a user manual entry through IUserManualService or starts a
 * help target built from a translated keyword, depending on the UseOfflineManual setting. The
 * keyword is Keyword when it is set, otherwise it comes from the type of the nearest enclosing
 * UserControl or Window, and it is translated through ConfigBase.Translation. UpdateVisibility
 * collapses the button when the chosen path has no translation or no usable manual. It runs on
 * Loaded and whenever Keyword is assigned. The click handler reads the setting again and repeats
 * the translation lookup at click time.
 */
using DentalConfig;
using DentalConfig.Services.Interface;
using DentalConfig.Utils;
using System;
using System.ComponentModel;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using DentalConfig.Ioc;

namespace DentalGUIHelper
{
    public class OnlineHelpButton : Button
    {
        /// <summary>
        /// Explicit keyword; when it is null, the keyword is derived from the enclosing control's
        /// type instead.
        /// </summary>
        private string _keyword;

        #region Dependency Properties

        /// <summary>
        /// The default "?" is the initial button text; later changes are copied into Content by
        /// HelpTextChangedCallback.
        /// </summary>
        public static readonly DependencyProperty HelpTextProperty =
            DependencyProperty.Register(nameof(HelpText), typeof(string), typeof(OnlineHelpButton),
                new FrameworkPropertyMetadata("?", HelpTextChangedCallback));

        public static readonly DependencyProperty UseHeaderToolTipProperty =
            DependencyProperty.Register(nameof(UseHeaderToolTip), typeof(bool), typeof(OnlineHelpButton),
                new FrameworkPropertyMetadata(false));

        #endregion


        /// <summary>
        /// Resolved once when the button is constructed, not on each click.
        /// </summary>
        internal IUserManualService UserManualManagerService { get; } = DependencyLocator.GetDependency<IUserManualService>();

        public OnlineHelpButton()
        {
            Click += OnButtonClicked;
            // The changed callback does not fire for the default value, so the initial "?" is
            // written into Content here.
            SetCurrentValue(ContentProperty, HelpText);
            // Deferred to Loaded because the parent-derived keyword needs Parent, which is null
            // during construction.
            Loaded += (s, args) => { UpdateVisibility(); };
        }

        /// <summary>
        /// True selects the manual path (PDFKeyword) in UpdateVisibility and OnButtonClicked; false
        /// selects the URL path.
        /// </summary>
        public bool OpenManual => ConfigBase.ApplicationSettings.UseOfflineManual;

        public string HelpText
        {
            get => (string)GetValue(HelpTextProperty);
            set => SetValue(HelpTextProperty, value);
        }

        public bool UseHeaderToolTip
        {
            get => (bool)GetValue(UseHeaderToolTipProperty);
            set => SetValue(UseHeaderToolTipProperty, value);
        }

        public string Keyword
        {
            get => _keyword;
            set
            {
                // Re-evaluates visibility immediately, since the new keyword may have no
                // translation.
                _keyword = value;
                UpdateVisibility();
            }
        }

        private void UpdateContent(string text) { Content = text; }

        /// <summary>
        /// Translated help target for the online path, or null when the explicit or parent-derived
        /// keyword has no translation; with no Parent, no keyword is derived.
        /// </summary>
        private string URLTranslation
        {
            get
            {
                var keyword = Keyword ?? (Parent is null ? null : GetKeywordFromParent());
                return ConfigBase.Translation.TryTranslate(keyword, out string result) ? result : null;
            }
        }

        private string PDFKeyword
        {
            get
            {
                var keyword = Keyword ?? (Parent is null ? null : GetKeywordFromParent());
                if (!string.IsNullOrWhiteSpace(keyword) && keyword.EndsWith(".OnlineHelp"))
                {
                    // Swaps the 11-character ".OnlineHelp" suffix, so
                    // "App.Views.ChartView.OnlineHelp" becomes "App.Views.ChartView.OfflineHelp"
                    // and gets its own manual entry.
                    keyword = keyword.Substring(0, keyword.Length - 11) + ".OfflineHelp";
                }
                return ConfigBase.Translation.TryTranslate(keyword, out string result) ? result : null;
            }
        }

        private void UpdateVisibility()
        {
            // Setting this flag to true collapses the button.
            bool hide = false;
            if (OpenManual)
            {
                // For English, only the English manual counts; for other languages, either the
                // local or the English manual is enough to keep the button.
                if (ConfigBase.ApplicationSettings.HideOfflineHelpButtonIfManualMissing)
                {
                    if ((ConfigBase.ApplicationSettings.LanguageId == "english") && (!UserManualManagerService.IsEnglishUserManualAvailable))
                    {
                        hide = true;
                    }
                    else if ((!UserManualManagerService.IsLocalUserManualAvailable) && (!UserManualManagerService.IsEnglishUserManualAvailable))
                    {
                        hide = true;
                    }
                }
                // Optional semicolon-separated allow list, e.g. "german;english". With a local
                // manual, the current LanguageId must be listed; without one, the English manual
                // is the fallback, so "english" must be listed.
                if (!hide && !string.IsNullOrWhiteSpace(ConfigBase.ApplicationSettings.EnableOfflineHelpButtonOnlyForTheseLanguageIDs))
                {
                    var allowedLanguageIdValues = ConfigBase.ApplicationSettings.EnableOfflineHelpButtonOnlyForTheseLanguageIDs.Split(';');
                    if ((UserManualManagerService.IsLocalUserManualAvailable) && (!allowedLanguageIdValues.Contains(ConfigBase.ApplicationSettings.LanguageId)))
                    {
                        hide = true;
                    }
                    else if ((!UserManualManagerService.IsLocalUserManualAvailable) && (!allowedLanguageIdValues.Contains("english")))
                    {
                        hide = true;
                    }
                }
                // Even when a manual is available, the button stays hidden unless the offline
                // keyword has a translation.
                if (string.IsNullOrWhiteSpace(PDFKeyword))
                {
                    hide = true;
                }
            }
            else
            {
                if (string.IsNullOrWhiteSpace(URLTranslation))
                {
                    hide = true;
                }
            }
            // HideHelpButton collapses the button regardless of the checks above.
            Visibility = ConfigBase.ApplicationSettings.HideHelpButton ||
                         hide
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        private void OnButtonClicked(object sender, RoutedEventArgs e)
        {
            // Reads the setting again at click time rather than relying on the visibility computed
            // earlier.
            if (ConfigBase.ApplicationSettings.UseOfflineManual == true)
            {
                UserManualManagerService.OpenUserManual(PDFKeyword);
            }
            else
            {
                OpenHelpForURLTranslation(URLTranslation);
            }
        }

        /// <summary>
        /// Null or empty input skips the special cases and opens prefix plus postfix only; "/"
        /// opens the bare prefix; a well-formed absolute URI is opened unchanged.
        /// </summary>
        public static void OpenHelpForURLTranslation(string URLTranslation)
        {
            if (!string.IsNullOrEmpty(URLTranslation))
            {
                if (URLTranslation == "/")
                {
                    StartBrowser(ConfigBase.ApplicationSettings.OnlineHelpURLPrefix);
                    return;
                }

                // Any exception from the well-formedness check is swallowed, and the value is then
                // treated as relative.
                bool isAbsoluteUri = false;
                try
                {
                    if (Uri.IsWellFormedUriString(URLTranslation, UriKind.Absolute))
                    {
                        isAbsoluteUri = true;
                    }
                }
                catch
                {
                }
                if (isAbsoluteUri)
                {
                    StartBrowser(URLTranslation);
                    return;
                }
            }
            // Relative keywords are wrapped in prefix and postfix; with encoding on, "topics/a b"
            // first becomes "topics%2fa+b".
            var help = URLTranslation;
            if (ConfigBase.ApplicationSettings.OnlineHelpURLEncodeKeyword)
            {
                help = HttpUtility.UrlEncode(help);
            }
            StartBrowser(ConfigBase.ApplicationSettings.OnlineHelpURLPrefix + help + ConfigBase.ApplicationSettings.OnlineHelpURLPostfix);
        }

        private string GetKeywordFromParent()
        {
            var parent = Parent;
            // Climbs the logical Parent chain, stopping at the first UserControl or Window, at a
            // parent that is not a FrameworkElement, or at the top.
            while (parent is not null && parent is FrameworkElement && !(parent is UserControl || parent is Window))
            {
                parent = (parent as FrameworkElement).Parent;
            }
            if (parent is null)
            {
                // No container was found, so the keyword is empty and is passed to TryTranslate as
                // such.
                return "";
            }
            // Full type name including the namespace, e.g. a view class MyApp.Views.PatientView
            // yields "MyApp.Views.PatientView.OnlineHelp".
            return parent.GetType().ToString() + ".OnlineHelp";
        }

        private static void StartBrowser(string target)
        {
            try
            {
                // The target is handed to ProcessFactory.Start, and its return value is discarded.
                _ = ProcessFactory.Start(target);
            }
            catch (Win32Exception ex)
            {
                // Only Win32Exceptions with this ErrorCode are shown to the user; other
                // Win32Exceptions are swallowed, while any other exception type is shown.
                if (ex.ErrorCode == -2147467259)
                {
                    SolverenMessageBox.Show(ex.Message);
                }
            }
            catch (Exception ex)
            {
                SolverenMessageBox.Show(ex.Message);
            }
        }

        private static void HelpTextChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Casts NewValue to string, so a null HelpText clears Content.
            if (d is OnlineHelpButton onlineHelpButton)
                onlineHelpButton.UpdateContent((string)e.NewValue);
        }
    }
}
