using DentalConfig;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace DentalGUIHelper
{
    /// <summary>
    /// Static facade over one shared notification window; every Show overload funnels into the
    /// ImageSource overload, which filters, translates and hands the result to Default.
    /// </summary>
    public class SolverenNotification
    {
        ///
        /// Hashset storing the message of previous notifications in order to not show
        /// the same message again if showHelpMessages on DentalApplicationSettingsWindow is not activated.
        ///
        private static HashSet<string> _oldMessages = new HashSet<string>();

        ///
        /// Most Recent Messages ( Displayed )
        ///
        private static ObservableCollection<Notification> _oldMessagesTranslated = new ObservableCollection<Notification>();

        ///
        /// Options to decide on how to handle notification consolidation.
        /// ConsolidationMode:
        ///     NewLine                     newMessage gets appended to current message at new paragraph
        ///     TryToCombinePrefixPostFix   postfix / prefix of message get removed; newMessages are appended on the first notification
        ///
        public enum ConsolidationMode
        {
            /// <summary>
            /// Disabled is -1 so it stays apart from Default, which is 0 and is the value every
            /// ShowOrConsolidate overload passes when no mode is given.
            /// </summary>
            Disabled = -1,
            Default = 0,
            NewLine,
            TryToCombinePrefixPostFix
        }

        /// <summary>
        /// Show a notifications with the default title.
        /// Which will be either "Error", "Warning", "Question", "Success" or "Information"
        /// depending on messagetype.
        /// Also any of those messages can be looked up in the corresponding
        /// Translation file if they should be translatable beforehand.
        /// </summary>
        /// <param name="message"> The text you want to show in the popup </param>
        public static void Show(string message)
        {
            // The cast picks the (string, string) overload; a bare null would match several
            // two-argument overloads and not compile.
            Show(message, (string)null);
        }

        /// <summary>
        /// Forces to show a message. Normally, those message would not have been shown if the user
        /// disactivated these messages.
        /// </summary>
        /// <param name="message"> The text you want to show in the popup </param>
        /// <param name="forceShow"> Forces to show this message</param>
        public static void Show(string message, bool forceShow)
        {
            // The empty iconKeyword makes ConfigBase.Icon look up an empty key; when that gives no
            // image, the ImageSource overload falls back to a lookup by message and then by title.
            Show(message, null as string, string.Empty, forceShow);
        }

        /// <summary>
        /// Show a notification with a custom title instead of the standard title
        /// "Error", "Warning", "Question", "Success" or "Information".
        /// Please put the message of ths notification into the translation file
        /// to make it translatable.
        ///
        /// If you want to specify a custom title, please put it into the translation
        /// file so it's also translatable. Please create new lines if you need.
        /// </summary>
        /// <param name="message"> The text you want to show in the popup </param>
        /// <param name="title"> The title you want to show in the popup </param>
        public static void Show(string message, string title) => Show(message, title, String.Empty, false);

        /// <summary>
        /// Show a notification with custom title instead of the standard title
        /// "Error", "Warning", "Question", "Success" or "Information".
        /// Please put the message of ths notification into the translation file
        /// to make it translatable.
        ///
        /// If you want to specify a custom title, please put it into the translation
        /// file so it's also translatable. Please create new lines if you need.
        /// </summary>
        /// <param name="message"> The text you want to show in the popup </param>
        /// <param name="title"> The title you want to show in the popup </param>
        /// <param name="forceShow"> Forces to show this message</param>
        public static void Show(string message, string title, bool forceShow)
        {
            Show(message, title, String.Empty, forceShow);
        }

        /// <summary>
        /// Show a notification with custom title instead of the standard title
        /// "Error", "Warning", "Question", "Success" or "Information".
        /// Please put the message of ths notification into the translation file
        /// to make it translatable.
        ///
        /// If you want to specify a custom title, please put it into the translation
        /// file so it's also translatable. Please create new lines if you need.
        ///
        /// You can pass any ImageSource as the icon.
        ///
        /// </summary>
        /// <param name="message"> The text you want to show in the popup </param>
        /// <param name="title"> The title you want to show in the popup </param>
        /// <param name="icon"> Use a ImageSource </param>
        public static void Show(string message, string title, ImageSource icon)
        {
            Show(message, title, icon, false, "");
        }

        /// <summary>
        /// Show a notification with custom title instead of the standard title
        /// "Error", "Warning", "Question", "Success" or "Information".
        /// Please put the message of ths notification into the translation file
        /// to make it translatable.
        ///
        /// If you want to specify a custom title, please put it into the translation
        /// file so it's also translatable. Please create new lines if you need.
        ///
        /// Use this method if you want to pass a iconkeyword / name instead
        /// of an ImageSource.
        /// (If the iconkeyword isn't findable, "Error" will be used.)
        /// </summary>
        /// <param name="message"> The text you want to show in the popup </param>
        /// <param name="title"> The title you want to show in the popup </param>
        /// <param name="iconKeyword"> The keyword of the icon to look up in our Library </param>
        public static void Show(string message, string title, string iconKeyword)
        {
            Show(message, title, iconKeyword, false);
        }

        /// <summary>
        /// Show a notification with a custom title instead of the standard title
        /// "Error", "Warning", "Question", "Success" or "Information".
        /// Please put the message of ths notification into the translation file
        /// to make it translatable.
        ///
        /// If you want to specify a custom title, please put it into the translation
        /// file so it's also translatable. Please create new lines if you need.
        ///
        /// Use this method if you want to use the enum "MessageBoxImage" to
        /// determine the icon of the popup.
        /// </summary>
        /// <param name="message"> The text you want to show in the popup </param>
        /// <param name="title"> The title you want to show in the popup </param>
        /// <param name="icon"> Use of the MessageBoxImages</param>
        public static void Show(string message, string title, MessageBoxImage icon)
        {
            Show(message, title, icon, false);
        }

        /// <summary>
        /// Get the icon keyword of the icon to look up in our Library.
        /// </summary>
        protected static string MessageBoxImageToIconKeyword(MessageBoxImage icon)
        {
            string fallbackKeyword = null;
            switch (icon)
            {
                // Stop and Error share one enum value in MessageBoxImage, so this case covers
                // both; the same holds for Information/Asterisk and Warning/Exclamation below.
                case MessageBoxImage.Stop:
                    // or MessageBoxImage.Error
                    fallbackKeyword = "Error.SolverenNotification";
                    break;

                case MessageBoxImage.Information:
                    // or MessageBoxImage.Asterisk
                    fallbackKeyword = "Asterix.SolverenNotification";
                    break;

                case MessageBoxImage.Question:
                    fallbackKeyword = "Question.SolverenNotification";
                    break;

                case MessageBoxImage.Warning:
                    // or MessageBoxImage.Exclamation:
                    fallbackKeyword = "Exclamation.SolverenNotification";
                    break;

                default:
                    // Other members such as None are mapped by name, so MessageBoxImage.None
                    // becomes "None.SolverenNotification", and the icon library decides whether
                    // that key exists.
                    fallbackKeyword = icon.ToString() + ".SolverenNotification";
                    break;
            }

            return fallbackKeyword;
        }

        /// <summary>
        /// Show a notification with a custom title instead of the standard title
        /// "Error", "Warning", "Question", "Success" or "Information".
        /// Please put the message of ths notification into the translation file
        /// to make it translatable.
        ///
        /// If you want to specify a custom title, please put it into the translation
        /// file so it's also translatable. Please create new lines if you need.
        ///
        /// Use this method if you want to use the enum "MessageBoxImage" to
        /// determine the icon of the popup.
        /// </summary>
        /// <param name="message"> The text you want to show in the popup </param>
        /// <param name="title"> The title you want to show in the popup </param>
        /// <param name="icon"> Use of the MessageBoxImages</param>
        /// <param name="forceShow"> Forces to show this message</param>
        public static void Show(string message, string title, MessageBoxImage icon, bool forceShow)
        {
            string fallbackKeyword = MessageBoxImageToIconKeyword(icon);

            Show(message, title, fallbackKeyword, forceShow);
        }

        /// <summary>
        /// Show a notification with a custom title instead of the standard title
        /// "Error", "Warning", "Question", "Success" or "Information".
        /// Please put the message of ths notification into the translation file
        /// to make it translatable.
        ///
        /// If you want to specify a custom title, please put it into the translation
        /// file so it's also translatable. Please create new lines if you need.
        ///
        /// Use this method if you want to use the enum "MessageBoxImage" to
        /// determine the icon of the popup.
        /// </summary>
        /// <param name="message"> The text you want to show in the popup </param>
        /// <param name="title"> The title you want to show in the popup </param>
        /// <param name="icon"> Use of the MessageBoxImages</param>
        /// <param name="forceShow"> Forces to show this message</param>
        public static void Show(string message, string title, MessageBoxImage icon, bool forceShow, List<SolverenNotificationAction> commands)
        {
            string fallbackKeyword = MessageBoxImageToIconKeyword(icon);

            Show(message, title, fallbackKeyword, forceShow, commands);
        }

        /// <summary>
        /// Show a notification with a custom title instead of the standard title
        /// "Error", "Warning", "Question", "Success" or "Information".
        /// Please put the message of ths notification into the translation file
        /// to make it translatable.
        ///
        /// If you want to specify a custom title, please put it into the translation
        /// file so it's also translatable. Please create new lines if you need.
        ///
        /// Use this method if you want to pass a iconkeyword / name instead
        /// of an ImageSource.
        /// (If the iconkeyword isn't findable, a default-icon will be used.)
        /// </summary>
        /// <param name="message"> The text you want to show in the popup </param>
        /// <param name="title"> The title you want to show in the popup </param>
        /// <param name="iconKeyword"> The keyword of the icon to look up in our Library </param>
        /// <param name="forceShow"> Forces to show this message</param>
        public static void Show(string message, string title, string iconKeyword, bool forceShow)
        {
            // Application.Current is null outside a running WPF app, and then the call runs on the
            // calling thread.
            Dispatcher dispatcher = System.Windows.Application.Current?.Dispatcher;
            // Only the icon lookup and the window need the UI thread, so calls from other threads
            // are queued to it and this call returns straight away without waiting.
            if ((dispatcher != null) && !dispatcher.CheckAccess())
            {
                // The queued call enters this same method on the UI thread, where CheckAccess is
                // true, so it is queued only once.
                dispatcher.BeginInvoke(
                     new Action(() => { Show(message, title, iconKeyword, forceShow); }),
                     DispatcherPriority.Render
                );
                return;
            }

            // The keyword is passed on together with the resolved image, because the focus-mode
            // check below reads the keyword to tell errors and warnings from other notices.
            Show(
                message,
                title,
                ConfigBase.Icon[iconKeyword],
                forceShow,
                iconKeyword
            );
        }

        /// <summary>
        /// Show a notification with a custom title instead of the standard title
        /// "Error", "Warning", "Question", "Success" or "Information".
        /// Please put the message of ths notification into the translation file
        /// to make it translatable.
        ///
        /// If you want to specify a custom title, please put it into the translation
        /// file so it's also translatable. Please create new lines if you need.
        ///
        /// Use this method if you want to pass a iconkeyword / name instead
        /// of an ImageSource.
        /// (If the iconkeyword isn't findable, a default-icon will be used.)
        /// </summary>
        /// <param name="message"> The text you want to show in the popup </param>
        /// <param name="title"> The title you want to show in the popup </param>
        /// <param name="iconKeyword"> The keyword of the icon to look up in our Library </param>
        /// <param name="forceShow"> Forces to show this message</param>
        public static void Show(string message, string title, string iconKeyword, bool forceShow, List<SolverenNotificationAction> commands)
        {
            Dispatcher dispatcher = System.Windows.Application.Current?.Dispatcher;
            if ((dispatcher != null) && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(
                     new Action(() => { Show(message, title, iconKeyword, forceShow, commands); }),
                     DispatcherPriority.Render
                );
                return;
            }

            Show(
                message,
                title,
                ConfigBase.Icon[iconKeyword],
                forceShow,
                iconKeyword,
                commands
            );
        }

        /// <summary>
        /// Show a notification with a custom title instead of the standard title
        /// "Error", "Warning", "Question", "Success" or "Information".
        /// Please put the message of ths notification into the translation file
        /// to make it translatable.
        ///
        /// If you want to specify a custom title, please put it into the translation
        /// file so it's also translatable. Please create new lines if you need.
        ///
        /// You can pass any ImageSource as the icon.
        /// </summary>
        /// <param name="message"> The text you want to show in the popup </param>
        /// <param name="title"> The title you want to show in the popup </param>
        /// <param name="icon"> Use a Image Icon </param>
        /// <param name="forceShow"> Forces to show this message</param>
        public static void Show(string message, string title, ImageSource icon, bool forceShow, string iconKeyword = "", List<SolverenNotificationAction> commands = null)
        {
            // Default builds the window on first use and is not expected to return null, so this
            // throw is a guard only.
            if (Default == null)
            {
                throw new ArgumentException("Can't show notification because no NotificationWindow exists.");
            }

            // If the user turned help notifications off, only forced notices get through, and
            // nothing is recorded in _oldMessages, so the same message can still show once when
            // the setting is turned back on.
            if (!ConfigBase.ApplicationSettings.ShowHelpNotifications && !forceShow)
            {
                return;
            }

            // if icon was not set, search it automatically
            if (icon == null)
            {
                // The icon keys use the untranslated message and title, so this lookup must run
                // before both are translated below.
                icon = ConfigBase.Icon[message + ".Icon"] ?? ConfigBase.Icon[title + ".Icon"];
            }

            // Translate / convert title
            if (String.IsNullOrEmpty(title))
                ConfigBase.Translation.TryTranslate(message + ".Title", ref title);
            else
                title = ConfigBase.Translation[title];

            // If the message already got on the screen, don't use it again
            // except if it's forced to show it again.
            lock (_oldMessages)
            {
                // Add runs before the force check, so a forced message is recorded too, and a
                // later unforced repeat of it is suppressed.
                if (!_oldMessages.Add(message) && !forceShow)
                {
                    // Outside focus mode every unforced repeat is dropped; in focus mode a repeat
                    // is shown again only when it looks like an error or a warning.
                    if (!ConfigBase.ApplicationSettings.SolverenNotificationFocusMode)
                    {
                        return; // stop
                    }

                    // The indicator words are translated, so the match works in the user's
                    // language, and each side is lowered before matching.
                    string allStringErrorIndication = ConfigBase.Translation["Error"];
                    string allStringWarningIndication = ConfigBase.Translation["Warning"];
                    string translated = ConfigBase.Translation[message];

                    Notification.NotificationType notificationType = Notification.DefineType(iconKeyword);

                    // Sets title to an empty string when it is null, so the ToLower calls below
                    // cannot throw on it; iconKeyword has no such guard and a null keyword would
                    // throw.
                    if (string.IsNullOrWhiteSpace(title))
                    {
                        title = String.Empty;
                    }

                    // A repeat counts as serious when the translated text, title or icon keyword
                    // contains the translated "Error" or "Warning", or when the type from the
                    // keyword is Error or Warning.
                    if (!(translated.ToLower().Contains(allStringErrorIndication.ToLower()) ||
                        translated.ToLower().Contains(allStringWarningIndication.ToLower()) ||
                        title.ToLower().Contains(allStringErrorIndication.ToLower()) ||
                        title.ToLower().Contains(allStringWarningIndication.ToLower()) ||
                        iconKeyword.ToLower().Contains(allStringErrorIndication.ToLower()) ||
                        iconKeyword.ToLower().Contains(allStringWarningIndication.ToLower())
                        || notificationType == Notification.NotificationType.Error || notificationType == Notification.NotificationType.Warning
                        )
                       )
                    {
                        return; // stop
                    }
                }
            }
            // The message is translated only after the duplicate check, so _oldMessages holds
            // untranslated keys and duplicates are found by key, not by the text shown.
            message = ConfigBase.Translation[message];

            // Nothing after the duplicate check touches _oldMessages, so no lock is held while the
            // window adds the notification.
            var n = new Notification(title, message, icon, commands, forceShow, iconKeyword);
            Default.AddNotification(n);
        }

        /// <summary>
        /// Default method to handle notification consolidation.
        /// If you need more options, consider using AdvancedShow or change
        /// grouping while opening Exoplan.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="title"></param>
        /// <param name="icon"></param>
        /// <param name="consolidationKeyword"></param>
        /// <param name="consolidationMode"></param>
        public static void ShowOrConsolidate(string message, string title, MessageBoxImage icon, string consolidationKeyword = null, ConsolidationMode consolidationMode = ConsolidationMode.Default, List<SolverenNotificationAction> commands = null)
            => ShowOrConsolidate(message, title, MessageBoxImageToIconKeyword(icon), consolidationKeyword, consolidationMode, commands);

        /// <summary>
        /// Same UI-thread handoff as Show: a call from another thread is queued at Render priority
        /// and this call returns.
        /// </summary>
        public static void ShowOrConsolidate(string message, string title, string iconKeyword, string consolidationKeyword = null, ConsolidationMode consolidationMode = ConsolidationMode.Default, List<SolverenNotificationAction> commands = null)
        {
            Dispatcher dispatcher = System.Windows.Application.Current?.Dispatcher;
            if ((dispatcher != null) && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(
                     new Action(() => { ShowOrConsolidate(message, title, iconKeyword, consolidationKeyword, consolidationMode, commands); }),
                     DispatcherPriority.Render
                );
                return;
            }

            ShowOrConsolidate(
                message,
                title,
                ConfigBase.Icon[iconKeyword],
                consolidationKeyword,
                consolidationMode,
                iconKeyword,
                commands
            );
        }

        /// <summary>
        /// Consolidation skips both the help-setting check and _oldMessages, and the notification
        /// is built with the force flag set to true, so it is always handed to the window.
        /// </summary>
        public static void ShowOrConsolidate(string message, string title, ImageSource icon, string consolidationKeyword = null, ConsolidationMode consolidationMode = ConsolidationMode.Default, string iconKeyword = "", List<SolverenNotificationAction> commands = null)
        {
            if (Default == null)
            {
                throw new ArgumentException("Can't show notification because no NotificationWindow exists.");
            }

            // The grouping key falls back from the given keyword to the untranslated title and
            // then to the untranslated message, so calls without a keyword or title group only by
            // their message.
            if (String.IsNullOrWhiteSpace(consolidationKeyword))
            {
                consolidationKeyword = title;
            }

            // If keyword is not given, set translation in but in that case it'll always consolidate
            if (String.IsNullOrWhiteSpace(consolidationKeyword))
            {
                consolidationKeyword = message;
            }

            // if icon was not set, search it automatically
            icon = icon ?? ConfigBase.Icon[message + ".Icon"] ?? ConfigBase.Icon[title + ".Icon"];

            // Translate / convert title
            if (String.IsNullOrEmpty(title))
                ConfigBase.Translation.TryTranslate(message + ".Title", ref title);
            else
                title = ConfigBase.Translation[title];

            message = ConfigBase.Translation[message];

            // The key is taken before translation, so grouping does not change with the user's
            // language.
            var n = new Notification(title, message, icon, consolidationKeyword, commands, true, iconKeyword);
            Default.AddNotificationOrConsolidate(n, true, consolidationMode);
        }

        /// <summary>
        /// Advanced method to show a notification with all additional options, not obtainable with normal show methods - better use
        /// normal show method if you dont need more specialisations.
        /// </summary>
        /// <param name="message">Message which shows the user</param>
        /// <param name="title">Title of the notification to clarify for advanced users</param>
        /// <param name="icon">keyword of the SolverenNotification</param>
        /// <param name="forceShow">Whether the notification will be shown even if its the user's wish to not shown them</param>
        /// <param name="notificationFlag">Flag for additional information about how to interpret the notification</param>
        /// <param name="isConsolidation">Whether the call should declared as a consolidation (shown even if the user does not want to see),
        /// in combination with consolidationKeyword and consolidationMode you are able to define in a very detailed way how consolidations behave</param>
        /// <param name="consolidationKeyword">Only applicable in Consolidations. This is the keyword which shows if a notification has to be consolidated.
        /// This means that two notification with the same keyword will be consolidated. If it is empty, the with two notification will not be consolidated
        /// except they are indentical title and message string.</param>
        /// <param name="consolidationMode">This is a flag which has to be set up and only applicable for consolidation. It defines the behaviour of the consolidation
        /// and the way new messages should be connected to older ones.</param>
        public static void AdvancedShow(string message, string title, string iconKeyword, bool forceShow, Notification.NotificationFlag notificationFlag, bool isConsolidation, string consolidationKeyword = null, ConsolidationMode consolidationMode = ConsolidationMode.Default)
        {
            Dispatcher dispatcher = System.Windows.Application.Current?.Dispatcher;
            if ((dispatcher != null) && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(
                     new Action(() => { AdvancedShow(message, title, iconKeyword, forceShow, notificationFlag, isConsolidation, consolidationKeyword, consolidationMode); }),
                     DispatcherPriority.Render
                );
                return;
            }

            AdvancedShow(
                message,
                title,
                ConfigBase.Icon[iconKeyword],
                forceShow,
                notificationFlag,
                isConsolidation,
                consolidationKeyword,
                consolidationMode,
                iconKeyword
            );
        }

        /// <summary>
        /// This is the full implementation of the notification functionality
        /// It is not recommended to use it because other methods have overloads and work similiar
        /// Only use this if you need the native function calls
        /// The responsible part for this is the lines with '_oldMessages.Add(message)'
        /// </summary>
        /// <param name="message"> The message to be shown</param>
        /// <param name="title">the title of the Notification (will be shown in bold)</param>
        /// <param name="icon">Icon to be shown</param>
        /// <param name="forceShow">forces to show the message (even if it is an old messages)</param>
        /// <param name="notificationFlag">Provides information of how to interpret the message(f.e. Warning, Error and so on)</param>
        /// <param name="isConsolidation">Consolidatino mode allows to show the same message in one notification</param>
        /// <param name="consolidationKeyword">keyword to identify notification to be shown together </param>
        /// <param name="consolidationMode">Shows the messages in the same notification</param>
        public static void AdvancedShow(string message, string title, ImageSource icon, bool forceShow, Notification.NotificationFlag notificationFlag, bool isConsolidation, string consolidationKeyword, ConsolidationMode consolidationMode, string iconKeyword)
        {
            if (Default == null)
            {
                throw new ArgumentException("Can't show notification because no NotificationWindow exists.");
            }

            // Non-consolidating calls clear the keyword and go through the same help-setting and
            // duplicate filter as Show, but without the focus-mode exception for errors and
            // warnings.
            if (!isConsolidation)
            {
                consolidationKeyword = "";

                if (!ConfigBase.ApplicationSettings.ShowHelpNotifications && !forceShow)
                {
                    return;
                }

                lock (_oldMessages)
                {
                    // If the message already got on the screen, don't use it again
                    // except if it's forced to show it again.
                    if (!_oldMessages.Add(message) && !forceShow)
                    {
                        return; // stop
                    }
                }
            }
            else
            {
                // If consolidationKeyword is not given, set title
                if (string.IsNullOrWhiteSpace(consolidationKeyword))
                {
                    consolidationKeyword = title;
                }

                // If consolidationKeyword is not given after setting title, set message
                if (string.IsNullOrWhiteSpace(consolidationKeyword))
                {
                    consolidationKeyword = message;
                }
            }

            // Translate / convert title
            if (String.IsNullOrEmpty(title))
                ConfigBase.Translation.TryTranslate(message + ".Title", ref title);
            else
                title = ConfigBase.Translation[title];

            message = ConfigBase.Translation[message];

            // The notification flag is passed through as given and is not checked here.
            var n = new Notification(title, message, icon, notificationFlag, isConsolidation, consolidationKeyword, iconKeyword, forceShow);

            if (!isConsolidation)
            {
                Default.AddNotification(n);
            }
            else
            {
                Default.AddNotificationOrConsolidate(n, true, consolidationMode);
            }
        }

        /// <summary>
        /// Hides a notification by message and the default title.
        /// Which will be either "Error", "Warning", "Question", "Success" or "Information"
        /// depending on messagetype.
        /// Also any of those messages can be looked up in the corresponding
        /// Translation file if they should be translatable beforehand.
        /// </summary>
        /// <param name="message"> The text by which you want to hide the popup </param>
        public static void Hide(string message)
        {
            Hide(message, null);
        }

        public static void HideAll()
        {
            // Goes through Default, so if the window was closed, this first creates a new empty
            // one and then clears it.
            Default.RemoveNotificationAll();
        }

        /// <summary>
        /// Hides a notification by message and a custom title instead of the standard title
        /// "Error", "Warning", "Question", "Success" or "Information".
        /// Please put the message of ths notification into the translation file
        /// to make it translatable.
        ///
        /// If you want to specify a custom title, please put it into the translation
        /// file so it's also translatable. Please create new lines if you need.
        /// </summary>
        /// <param name="message"> The text by which you want to hide the popup </param>
        /// <param name="title"> The title by which you want to hide the popup </param>
        public static void Hide(string message, string title)
        {
            // Search Key For Title If title is empty
            if (String.IsNullOrEmpty(title))
                ConfigBase.Translation.TryTranslate(message + ".Title", ref title);
            else
                title = ConfigBase.Translation[title];

            // Removal matches on the translated message and title, so the arguments must be the
            // same untranslated keys that were passed to Show.
            message = ConfigBase.Translation[message];

            Default.RemoveNotification(message, title);
        }

        ///
        /// The SolverenNotificationWindow must be created inside GUI thread in order to use it in another thread
        /// To achieve this, we are using Lazy<T> inside Default property
        ///
        private static Lazy<SolverenNotificationsWindow> LazySolverenNotificationsWindow;

        private static readonly object _defaultWindowLock = new object();

        /// <summary>
        /// The SolverenNotification default window through thread safe lazy implementation
        /// </summary>
        public static SolverenNotificationsWindow Default
        {
            get
            {
                Dispatcher dispatcher = System.Windows.Application.Current?.Dispatcher;
                if ((dispatcher != null) && !dispatcher.CheckAccess())
                {
                    return dispatcher.Invoke(() => Default);
                }

                lock (_defaultWindowLock)
                {
                    // A closed window cannot be shown again, so when the current window is closing or
                    // closed a new Lazy is created and the next access builds a new window.
                    if (LazySolverenNotificationsWindow == null || LazySolverenNotificationsWindow.Value.IsClosingOrWasClosed)
                        LazySolverenNotificationsWindow = new Lazy<SolverenNotificationsWindow>(() => new SolverenNotificationsWindow());
                    return LazySolverenNotificationsWindow.Value;
                }
            }
        }

        /// <summary>
        /// Returns the current notifications
        /// </summary>
        /// <returns></returns>
        public static ObservableCollection<Notification> GetNotifications()
        {
            // Returns the live collection, not a copy, so callers see later changes and can change
            // it themselves.
            return _oldMessagesTranslated;
        }

        private static ObservableCollection<FrameworkElement> _importNotifications = new ObservableCollection<FrameworkElement>();

        public static ObservableCollection<FrameworkElement> ImportNotifications
        {
            get => _importNotifications;
            set => _importNotifications = value;
        }

        /// <summary>
        /// Called when a user scrolls the All Notifications List,
        /// Each Notification that gets seen is set to NotificationSeen=True
        /// </summary>
        public static void UpdateNotificationsSeenStatus()
        {
            // Each notification is reinserted at its own index and then removed, which raises
            // collection-changed events, so bound lists show the new seen state; the count stays
            // the same.
            for (var i = 0; i < _oldMessagesTranslated.Count; i++)
            {
                var notification = _oldMessagesTranslated[i];
                notification.NotificationSeen = true;
                _oldMessagesTranslated.Insert(_oldMessagesTranslated.IndexOf(_oldMessagesTranslated[i]), notification);
                _oldMessagesTranslated.Remove(_oldMessagesTranslated[i]);
            }
        }

        public static void UpdateImportNotificationsSeenStatus()
        {
            for (var i = 0; i < _importNotifications.Count; i++)
            {
                // Only tags that are Dictionary<string, object> and already hold a bool
                // "NotificationSeen" are changed; other elements are left alone.
                if (_importNotifications[i].Tag is Dictionary<string, object> tag && tag.ContainsKey("NotificationSeen") && tag["NotificationSeen"] is bool)
                {
                    tag["NotificationSeen"] = true;
                }
            }
        }

        /// <summary>
        /// Called while populating the _oldMessages Notification list in order to
        /// prevent notifications duplicates.
        /// </summary>
        /// <param name="newMessage"></param>
        /// <returns></returns>
        public static bool FindForDuplicates(Notification newMessage)
        {
            // Image is compared by reference, so equal pictures loaded from different sources do
            // not count as duplicates.
            for (var i = 0; i < _oldMessagesTranslated.Count; i++)
            {
                if (_oldMessagesTranslated[i].Title == newMessage.Title &&
                    _oldMessagesTranslated[i].Message == newMessage.Message &&
                    _oldMessagesTranslated[i].Image == newMessage.Image)
                {
                    // Removes only the first match and returns true, so the caller can add the new
                    // copy without leaving two.
                    _oldMessagesTranslated.Remove(_oldMessagesTranslated[i]);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the notification environment of the notifications window.
        /// If it changed, the change is recorded as a session event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void NotifyEnvironmentChange(object sender, SolverenNotificationEnvironment e)
        {
            var oldEnv = SolverenNotificationsWindow.SolverenNotificationEnvironment;
            // A session event is logged only when the environment actually changes; the value is
            // assigned in every case.
            if (oldEnv != e)
                DentalConfig.ErrorReporting.AddSessionEvent("SolverenNotificationEnvironmentChange(New=" + e + ", Old=" + oldEnv + ", Sender=" + sender + ")");
            SolverenNotificationsWindow.SolverenNotificationEnvironment = e;
        }
    }
}
