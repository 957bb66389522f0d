/*
 * Provides a help button that opens either an offline user manual or an online help page for the
 * screen it sits on. The help topic is the Keyword property, or, when that is null, a key built
 * from the type of the nearest enclosing UserControl or Window. The translation table maps that
 * key to a manual keyword or to a URL part. Visibility is recomputed on Loaded and whenever
 * Keyword changes, and it hides the button when the selected mode finds nothing to open. A click
 * makes the same mode choice and hands the result to the manual manager or to StartBrowser.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DentalConfig;
using Process = System.Diagnostics.Process;

namespace DentalGUIHelper
{
    public class OnlineHelpButton : Button
    {
        /// <summary>
        /// Defaults to ?, and the change callback copies each new value into Content.
        /// </summary>
        public static readonly DependencyProperty HelpTextProperty =
            DependencyProperty.Register("HelpText", typeof(string), typeof(OnlineHelpButton),
                new FrameworkPropertyMetadata("?", HelpTextChangedCallback));

        private string _keyword = null;

        public string HelpText
        {
            get
            {
                return (string)GetValue(HelpTextProperty);
            }

            set
            {
                SetValue(HelpTextProperty, value);
            }
        }


        public OnlineHelpButton()
            : base()
        {

            Click += OnButtonClicked;
            // Change callbacks do not run for the default value, so the initial ? is copied into
            // Content here. SetCurrentValue lets a later local value or binding of Content still
            // take effect.
            SetCurrentValue(ContentProperty, HelpText);

            Loaded += new RoutedEventHandler((object s, RoutedEventArgs args) => { UpdateVisibility(); });
        }

        /// <summary>
        /// May be null
        /// </summary>
        public string Keyword
        {
            get
            {
                return _keyword;
            }
            set
            {
                _keyword = value;
                UpdateVisibility();
            }
        }

        private void UpdateContent(string text)
        {
            Content = text;
        }

        public UserManualManager UserManualManager
        {
            get
            {
                return ConfigBase.UserManualManager;
            }
        }

        /// <summary>
        /// True only when the offline manual is enabled and a manager exists. UpdateVisibility uses
        /// it to choose between the offline and the online checks.
        /// </summary>
        public bool OpenManual
        {
            get
            {
                return (ConfigBase.ApplicationSettings.UseOfflineManual && ConfigBase.UserManualManager != null);
            }
        }

        /// <summary>
        /// Determines the translation based on this and the given keyword and the translation string reference.
        /// </summary>
        /// <returns>Translation string or null</returns>
        private String URLTranslation
        {
            get
            {
                var keyword = Keyword;
                // An explicit Keyword wins. Otherwise the key comes from the enclosing UserControl
                // or Window, or stays null while the button has no parent.
                if (keyword == null)
                {
                    keyword = this.Parent == null ? null : GetKeywordFromParent();
                }

                if (ConfigBase.Translation.TryTranslate(keyword, out string translation))
                {
                    return translation;
                }
                else
                {
                    return null;
                }
            }
        }

        private string PDFKeyword
        {
            get
            {
                var keyword = Keyword;

                if (keyword == null)
                {
                    keyword = this.Parent == null ? null : GetKeywordFromParent();
                }

                if (!string.IsNullOrWhiteSpace(keyword))
                {
                    if (keyword.EndsWith(".OnlineHelp"))
                    {
                        // Strips the 11 characters of .OnlineHelp, so Shop.Views.Editor.OnlineHelp
                        // becomes Shop.Views.Editor.OfflineHelp. Keys with any other ending are
                        // looked up unchanged.
                        keyword = keyword.Substring(0, keyword.Length - 11);
                        keyword += ".OfflineHelp";
                    }
                }

                if (ConfigBase.Translation.TryTranslate(keyword, out string translation))
                {
                    return translation;
                }
                else
                {
                    return null;
                }
            }
        }

        private void UpdateVisibility()
        {
            bool ShouldHide = false;

            if (OpenManual)
            {
                if (ConfigBase.ApplicationSettings.HideOfflineHelpButtonIfManualMissing)
                {
                    // When english is the language, only the English manual counts; for any other
                    // language, either the local or the English manual is enough.
                    if (ConfigBase.ApplicationSettings.LanguageId == "english" && !UserManualManager.IsEnglishUserManualAvailable)
                    {
                        ShouldHide = true;
                    }
                    else if (!UserManualManager.IsLocalUserManualAvailable && !UserManualManager.IsEnglishUserManualAvailable)
                    {
                        ShouldHide = true;
                    }
                }

                // The setting is a semicolon-separated list of language IDs. When a local manual
                // exists, the current language must be listed; otherwise english must be. For
                // example, german;english with french selected and a local manual present hides
                // the button.
                if (!ShouldHide && !string.IsNullOrWhiteSpace(ConfigBase.ApplicationSettings.EnableOfflineHelpButtonOnlyForTheseLanguageIDs))
                {
                    string[] enabledLanguages = ConfigBase.ApplicationSettings.EnableOfflineHelpButtonOnlyForTheseLanguageIDs.Split(';');

                    if (UserManualManager.IsLocalUserManualAvailable && !enabledLanguages.Contains(ConfigBase.ApplicationSettings.LanguageId))
                    {
                        ShouldHide = true;
                    }
                    else if (!UserManualManager.IsLocalUserManualAvailable && !enabledLanguages.Contains("english"))
                    {
                        ShouldHide = true;
                    }
                }

                // Even when a manual exists, a key without an offline-help translation hides the
                // button.
                if (string.IsNullOrWhiteSpace(PDFKeyword))
                {
                    ShouldHide = true;
                }
            }
            else if (string.IsNullOrWhiteSpace(URLTranslation))
            {
                ShouldHide = true;
            }

            // HideHelpButton hides the button regardless of the checks above.
            this.Visibility = ConfigBase.ApplicationSettings.HideHelpButton || ShouldHide ? Visibility.Collapsed : Visibility.Visible;
        }

        private void OnButtonClicked(object sender, RoutedEventArgs e)
        {

            //if we should open a manual, and the manual manager exists...
            if (UserManualManager != null && ConfigBase.ApplicationSettings.UseOfflineManual)
            {
                UserManualManager.OpenUserManual(PDFKeyword);
            }
            else
            {
                OpenHelpForURLTranslation(URLTranslation);
            }
        }

        static public void OpenHelpForURLTranslation(string URLTranslation)
        {


            // A null or empty translation skips both shortcuts and falls through to prefix plus
            // postfix.
            if (!string.IsNullOrEmpty(URLTranslation))
            {
                // A translation of / opens the prefix alone, without the postfix.
                if (URLTranslation == "/")
                {
                    StartBrowser(ConfigBase.ApplicationSettings.OnlineHelpURLPrefix);
                    return;
                }

                bool isAbsoluteUri = false;
                try
                {
                    // A well-formed absolute URI is opened as it is. The try block keeps an
                    // exception from this check from stopping the fallback below.
                    if (Uri.IsWellFormedUriString(URLTranslation, UriKind.Absolute))
                    {
                        isAbsoluteUri = true;
                    }
                }
                catch { }

                if (isAbsoluteUri)
                {
                    StartBrowser(URLTranslation);
                    return;
                }
            }


            var keyword = URLTranslation;

            // For example, with encoding on, the keyword a b becomes a+b before it is placed
            // between the prefix and the postfix.
            if (ConfigBase.ApplicationSettings.OnlineHelpURLEncodeKeyword)
            {
                keyword = System.Web.HttpUtility.UrlEncode(keyword);
            }

            StartBrowser(ConfigBase.ApplicationSettings.OnlineHelpURLPrefix + keyword + ConfigBase.ApplicationSettings.OnlineHelpURLPostfix);
        }

        /// <summary>
        /// Finds the first parent that is a UserControl or Window and returns its GetType().ToString() + ".OnlineHelp"
        /// </summary>
        private string GetKeywordFromParent()
        {
            object Parent = this.Parent;
            // Walks up the logical Parent chain through plain FrameworkElements. The loop also
            // stops at a parent that is not a FrameworkElement, and that parent's type then names
            // the key.
            while (Parent != null && ((Parent is FrameworkElement) && !(Parent is UserControl) && !(Parent is Window)))
            {
                Parent = (Parent as FrameworkElement).Parent;
            }

            if (Parent == null)
            {
                return "";
            }
            else
            {
                // GetType().ToString() yields the full type name, so a button inside a Grid in
                // Shop.Views.Editor returns Shop.Views.Editor.OnlineHelp.
                return Parent.GetType().ToString() + ".OnlineHelp";
            }
        }

        private static void StartBrowser(string target)
        {
            try
            {
                Utils.ProcessFactory.Start(target);
            }
            catch (System.ComponentModel.Win32Exception noBrowser)
            {
                // Only a Win32Exception with this error code shows its message. Other exceptions
                // of that type end here without a message, while any other exception shows its
                // message.
                if (noBrowser.ErrorCode == -2147467259)
                {
                    SolverenMessageBox.Show(noBrowser.Message);
                }
            }
            catch (Exception other)
            {
                SolverenMessageBox.Show(other.Message);
            }
        }

        private static void HelpTextChangedCallback(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (d is OnlineHelpButton helpButton)
            {
                helpButton.UpdateContent((string)e.NewValue);
            }
        }
    }
}
