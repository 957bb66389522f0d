/*
 * Static entry points that route notification requests from anywhere in the application to a
 * single shared notifications window. The public overloads turn a MessageBoxImage into an icon
 * keyword and that keyword into an ImageSource, and move calls from other threads onto the WPF
 * dispatcher. They end in one of three workers: Show, ShowOrConsolidate and AdvancedShow. These
 * apply the shutdown and settings checks, drop repeated messages, translate title and message,
 * build a Notification and pass it to the window returned by Default. All state is static and
 * shared by every caller: the set of raw messages already shown, the history and import
 * collections, and the lazily rebuilt window. The file also builds the query-string payload used
 * for QR codes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using DentalConfig;
using static DentalConfig.AppHelper;
using static DentalConfig.ErrorReporting;
namespace DentalGUIHelper
{
    public class SolverenNotification
    {
        /// <summary>
        /// Holds the untranslated message keys already passed to Show or AdvancedShow, so a repeat
        /// can be recognised; it is only touched inside lock blocks because the ImageSource
        /// overloads can be called off the UI thread.
        /// </summary>
        private static HashSet<string> _oldMessages = new HashSet<string>();
        /// <summary>
        /// The one collection behind both HistoryWindowNotificationCollection and GetNotifications;
        /// PreviousNotificationWithSameContentExists searches it and UpdateNotificationsSeenStatus
        /// rewrites it.
        /// </summary>
        private static ObservableCollection<Notification> _oldMessagesTranslated = new ObservableCollection<Notification>();
        /// <summary>
        /// Replaced with a fresh Lazy by the Default getter whenever the current window is closing
        /// or closed, so the window itself is only built on first access to Value.
        /// </summary>
        private static Lazy<SolverenNotificationsWindow> LazySolverenNotificationsWindow;
        /// <summary>
        /// Guards the check-and-replace of LazySolverenNotificationsWindow in Default.
        /// </summary>
        private static readonly object _defaultWindowLock = new object();
        /// <summary>
        /// Elements whose Tag may be a Dictionary&lt;string, object&gt; holding a bool
        /// "NotificationSeen" entry, which UpdateImportNotificationsSeenStatus sets.
        /// </summary>
        private static ObservableCollection<FrameworkElement> _importNotifications = new ObservableCollection<FrameworkElement>();

        /// <summary>
        /// Shows a NotificationWindow with teh given text and no title.
        /// </summary>
        /// <param name="message">The message of the notification</param>
        public static void Show(string message)
        {
            Show(message, null, string.Empty, false);
        }

        /// <summary>
        /// Passing forceShow true bypasses the ShowHelpNotifications setting and the repeat check
        /// in the final Show.
        /// </summary>
        public static void Show(string message, bool forceShow)
        {
            Show(message, null, string.Empty, forceShow);
        }

        /// <summary>
        /// Shows a NotificationWindow with teh given text and title.
        /// </summary>
        /// <param name="message">The message of the notification</param>
        /// <param name="title">The title of the notification</param>
        public static void Show(string message, string title)
        {
            Show(message, title, string.Empty, false);
        }

        public static void Show(string message, string title, bool forceShow)
        {
            Show(message, title, string.Empty, forceShow);
        }

        /// <summary>
        /// Shows a NotificationWindow with teh given title and the given icon.
        /// </summary>
        /// <param name="message">The message of the notification</param>
        /// <param name="title">The title of the notification</param>
        /// <param name="icon">The icon of the notification</param>
        public static void Show(string message, string title, ImageSource icon)
        {
            Show(message, title, icon, false, "", null, null);
        }

        /// <summary>
        /// Shows a NotificationWindow with teh given title and the icon of the given keyword.
        /// </summary>
        /// <param name="message">The message of the notification</param>
        /// <param name="title">The title of the notification</param>
        public static void Show(string message, string title, string iconKeyword)
        {
            Show(message, title, iconKeyword, false);
        }

        /// <summary>
        /// Shows a NotificationWindow with teh given title and icon.
        /// </summary>
        /// <param name="message">The message of the notification</param>
        /// <param name="title">The title of the notification</param>
        /// <param name="icon">the Icon of the notification shoul be the type of MessageBoxImage</param>

        public static void Show(string message, string title, MessageBoxImage icon)
        {
            Show(message, title, icon, false);
        }

        /// <summary>
        /// Maps a MessageBoxImage to an icon key in ConfigBase.Icon with the suffix
        /// ".SolverenNotification". Hand and Stop share Error's value, Exclamation shares Warning's,
        /// and Asterisk shares Information's, so those aliases land on the same keys. Any other
        /// value uses its enum name: None gives "None.SolverenNotification".
        /// </summary>
        public static string MessageBoxImageToIconKeyword(MessageBoxImage icon)
        {

            string iconKeyword = null;

            switch (icon)
            {
                case MessageBoxImage.Error:
                    iconKeyword = "Error" + ".SolverenNotification";
                    break;
                // Warning and Exclamation are the same enum value, as are Information and
                // Asterisk, so Enum.ToString could return either name; the explicit cases pin one
                // key for each pair.
                case MessageBoxImage.Warning:
                    iconKeyword = "Exclamation" + ".SolverenNotification";
                    break;
                case MessageBoxImage.Question:
                    iconKeyword = "Question" + ".SolverenNotification";
                    break;
                case MessageBoxImage.Information:
                    iconKeyword = "Asterix" + ".SolverenNotification";
                    break;
                default:
                    iconKeyword = icon.ToString() + ".SolverenNotification";
                    break;
            }

            return iconKeyword;
        }

        /// <summary>
        /// Converts the MessageBoxImage to its keyword first, so the keyword also reaches the
        /// Notification and the repeat check.
        /// </summary>
        public static void Show(string message, string title, MessageBoxImage icon, bool forceShow)
        {
            var iconKeyword = MessageBoxImageToIconKeyword(icon);

            Show(message, title, iconKeyword, forceShow);
        }

        /// <summary>
        /// Same conversion as above, but keeps the command list and optional QR content.
        /// </summary>
        public static void Show(string message, string title, MessageBoxImage icon, bool forceShow, List<SolverenNotificationAction> commands, string qRCodeContent = null)
        {
            var iconKeyword = MessageBoxImageToIconKeyword(icon);

            Show(message, title, iconKeyword, forceShow, commands, qRCodeContent);
        }

        /// <summary>
        /// When called from a thread without dispatcher access, the call is queued with BeginInvoke
        /// at Render priority and returns at once; any exception, such as the missing-window
        /// ArgumentException, then surfaces on the UI thread rather than in the caller.
        /// </summary>
        public static void Show(string message, string title, string iconKeyword, bool forceShow)
        {
            System.Windows.Threading.Dispatcher dispatcher = System.Windows.Application.Current?.Dispatcher;

            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() =>
                {
                    Show(message, title, iconKeyword, forceShow);
                }), System.Windows.Threading.DispatcherPriority.Render);

                return;
            }

            // The keyword is passed as well as the resolved image, because the final Show uses it
            // for the QR payload and to classify the notification as Error or Warning.
            Show(message, title, ConfigBase.Icon[iconKeyword], forceShow, iconKeyword, null, null);
        }

        /// <summary>
        /// Same dispatcher hand-off as the overload above, keeping commands and QR content through
        /// the re-invocation.
        /// </summary>
        public static void Show(string message, string title, string iconKeyword, bool forceShow, List<SolverenNotificationAction> commands, string qRCodeContent = null)
        {
            System.Windows.Threading.Dispatcher dispatcher = System.Windows.Application.Current?.Dispatcher;

            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() =>
                {
                    Show(message, title, iconKeyword, forceShow, commands, qRCodeContent);
                }), System.Windows.Threading.DispatcherPriority.Render);

                return;
            }

            Show(message, title, ConfigBase.Icon[iconKeyword], forceShow, iconKeyword, commands, qRCodeContent);
        }

        /// <summary>
        /// Plain keyword-less entry: the image is shown normally rather than as the large image,
        /// and the read-more line limit stays active.
        /// </summary>
        public static void Show(string message, string title, ImageSource icon, bool forceShow, string iconKeyword = "", List<SolverenNotificationAction> commands = null, string qRCodeContent = null)
        {
            Show(message, title, icon, forceShow, iconKeyword, false, commands, qRCodeContent, false);
        }

        /// <summary>
        /// Sets useImageAsIcon and passes a null keyword, so the QR payload gets no NI field and
        /// the repeat check's keyword tests come out false.
        /// </summary>
        public static void ShowWithImage(string message, string title, ImageSource icon, bool forceShow)
        {
            Show(message, title, icon, forceShow, null, true, null, null, false);
        }

        /// <summary>
        /// Shows a NotificationWindow with teh given title and icon.
        /// </summary>
        /// <param name="message">The message of the notification</param>
        /// <param name="title">The title of the notification</param>
        /// <param name="icon">The icon of the notification.</param>
        /// <param name="iconKeyword">The iconKeyword</param>

        public static void Show(string message, string title, ImageSource icon, bool forceShow, string iconKeyword, bool useImageAsIcon, List<SolverenNotificationAction> commands, string qRCodeContent, bool ignoreReadMoreMaxLine = false)
        {
            // Checked first so nothing, not even the window getter, runs once a hard shutdown has
            // begun; the call is only traced.
            if (ConfigBase.HasHardShutdownStarted)
            {
                Trace.WriteLine($"SolverenNotificationShowIgnoredDueToHardShutdownStarted(Message: {message}, Title: {title})");
                return;
            }

            // Reading Default also creates the window on first use or after the previous one
            // closed.
            if (Default == null)
            {
                throw new ArgumentException("Can't show notification because no NotificationWindow exists.");
            }

            // Suppressed here before the repeat check, so a message dropped by this setting is not
            // recorded in _oldMessages and can still appear later once the setting is on.
            if (!ConfigBase.ApplicationSettings.ShowHelpNotifications && !forceShow)
            {
                return;
            }

            // The QR payload is built from the untranslated message and title, because translation
            // happens further down.
            if (ConfigBase.ApplicationSettings.SolverenNotificationQRAlwaysShow && string.IsNullOrWhiteSpace(qRCodeContent))
            {
                qRCodeContent = QRCodeGenerateSolverenNotificationQRAlwaysShow(message, title, iconKeyword);
            }

            // The fallback lookups use the raw keys: for message "CaseSaved" the first key tried
            // is "CaseSaved.Icon", then the untranslated title plus ".Icon".
            if (icon == null)
                icon = ConfigBase.Icon[message + ".Icon"] ?? ConfigBase.Icon[title + ".Icon"];

            // An empty title is looked up under the message key plus ".Title"; a given title is
            // treated as a translation key itself.
            if (string.IsNullOrEmpty(title))
            {
                ConfigBase.Translation.TryTranslate(message + ".Title", out title);
            }
            else
            {
                title = ConfigBase.Translation[title];
            }

            // HashSet is not thread-safe, and this overload can be reached directly from any
            // thread.
            lock (_oldMessages)
            {
                // Add runs before forceShow is tested, so forced messages are recorded too. A
                // message is a repeat only if the same raw key was seen before and the call is not
                // forced.
                if (!_oldMessages.Add(message) && !forceShow)
                {
                    // Outside focus mode every unforced repeat is dropped; in focus mode it
                    // survives only if it looks like an error or warning.
                    if (!ConfigBase.ApplicationSettings.SolverenNotificationFocusMode)
                        return;

                    // The words "Error" and "Warning" are translated so that the test below
                    // matches text in the user's language, compared case-insensitively under the
                    // current culture.
                    string errorTranslated = ConfigBase.Translation["Error"];
                    string warningTranslated = ConfigBase.Translation["Warning"];
                    string messegeTranslated = ConfigBase.Translation[message];
                    // The keyword also gives a type, so an Error or Warning keyword lets a repeat
                    // through even when no translated word appears in the text.
                    Notification.NotificationType type = Notification.DefineType(iconKeyword);

                    // Replaced with an empty string so the Contains calls below cannot fail on a
                    // title that TryTranslate left null.
                    if (string.IsNullOrWhiteSpace(title))
                    {
                        title = string.Empty;
                    }

                    /*If Notification is an Error/Warning, then it even is shown, if map already contains the expression */
                    if ((!(messegeTranslated.Contains(errorTranslated, StringComparison.CurrentCultureIgnoreCase) ||
                           messegeTranslated.Contains(warningTranslated, StringComparison.CurrentCultureIgnoreCase))) &&
                        (!(title.Contains(errorTranslated, StringComparison.CurrentCultureIgnoreCase) ||
                           title.Contains(warningTranslated, StringComparison.CurrentCultureIgnoreCase))) &&
                        (!((iconKeyword?.Contains(errorTranslated, StringComparison.CurrentCultureIgnoreCase) ?? false) ||
                           (iconKeyword?.Contains(warningTranslated, StringComparison.CurrentCultureIgnoreCase) ?? false))) &&
                        type != Notification.NotificationType.Error &&
                        type != Notification.NotificationType.Warning)
                        return;
                }
            }

            // Translated only after the repeat check, which keeps _oldMessages keyed by raw
            // message keys rather than by language-specific text.
            message = ConfigBase.Translation[message];

            Notification note = new Notification(title, message, icon, commands, forceShow, iconKeyword, qRCodeContent);
            note.UseImageAsIcon = useImageAsIcon;
            note.IgnoreReadMoreMaxLineCount = ignoreReadMoreMaxLine;

            // The window owns display from here; this method keeps no reference to the note.
            Default.AddNotification(note);
        }

        /// <summary>
        /// Converts the MessageBoxImage to its keyword and forwards, keeping the consolidation
        /// arguments.
        /// </summary>
        public static void ShowOrConsolidate(string message, string title, MessageBoxImage icon, string consolidationKeyword = null, ConsolidationMode consolidationMode = ConsolidationMode.Default, List<SolverenNotificationAction> commands = null)
        {
            var iconKeyword = MessageBoxImageToIconKeyword(icon);

            ShowOrConsolidate(message, title, iconKeyword, consolidationKeyword, consolidationMode, commands);
        }

        /// <summary>
        /// Queued onto the dispatcher in the same way as Show when called from another thread, with
        /// every argument carried through.
        /// </summary>
        public static void ShowOrConsolidate(string message, string title, string iconKeyword, string consolidationKeyword = null, ConsolidationMode consolidationMode = ConsolidationMode.Default, List<SolverenNotificationAction> commands = null, string qRCodeContent = null, bool ignoreReadMoreMaxLine = false)
        {
            System.Windows.Threading.Dispatcher dispatcher = System.Windows.Application.Current?.Dispatcher;

            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() =>
                {
                    ShowOrConsolidate(message, title, iconKeyword, consolidationKeyword, consolidationMode, commands, qRCodeContent, ignoreReadMoreMaxLine);
                }), System.Windows.Threading.DispatcherPriority.Render);

                return;
            }

            // The keyword goes along with the resolved image so the Notification keeps its
            // category.
            ShowOrConsolidate(message, title, ConfigBase.Icon[iconKeyword], consolidationKeyword, consolidationMode, iconKeyword, commands, qRCodeContent, ignoreReadMoreMaxLine);
        }

        /// <summary>
        /// Unlike Show, this path has no ShowHelpNotifications check, no repeat check and no
        /// automatic QR payload, and it always builds the note with forceShow set to true.
        /// </summary>
        public static void ShowOrConsolidate(string message, string title, ImageSource icon, string consolidationKeyword = null, ConsolidationMode consolidationMode = ConsolidationMode.Default, string iconKeyword = "", List<SolverenNotificationAction> commands = null, string qRCodeContent = null, bool ignoreReadMoreMaxLine = false)
        {
            if (ConfigBase.HasHardShutdownStarted)
            {
                Trace.WriteLine($"SolverenNotificationShowOrConsolidateIgnoredDueToHardShutdownStarted(Message: {message}, Title: {title}, ConsolidationKeyword: {consolidationKeyword}, IconKeyword: {iconKeyword})");
                return;
            }

            if (Default == null)
            {
                throw new ArgumentException("Can't show notification because no NotificationWindow exists.");
            }

            // Grouping key falls back from the explicit keyword to the raw title, then to the raw
            // message: with a null keyword and title "Export" the key is "Export".
            if (string.IsNullOrWhiteSpace(consolidationKeyword))
            {
                consolidationKeyword = title;
            }

            if (string.IsNullOrWhiteSpace(consolidationKeyword))
            {
                consolidationKeyword = message;
            }

            // Same icon fallback chain as Show, written with null-coalescing.
            icon = icon ?? ConfigBase.Icon[message + ".Icon"] ?? ConfigBase.Icon[title + ".Icon"];

            if (string.IsNullOrEmpty(title))
            {
                ConfigBase.Translation.TryTranslate(message + ".Title", out title);
            }
            else
            {
                title = ConfigBase.Translation[title];
            }

            message = ConfigBase.Translation[message];

            var note = new Notification(title, message, icon, consolidationKeyword, commands, true, iconKeyword, qRCodeContent);
            note.IgnoreReadMoreMaxLineCount = ignoreReadMoreMaxLine;

            // The window decides whether to merge the note with an existing one according to the
            // given ConsolidationMode.
            Default.AddNotificationOrConsolidate(note, true, consolidationMode);
        }

        /// <summary>
        /// Dispatcher hand-off as in the other keyword overloads, then resolves the icon from the
        /// keyword.
        /// </summary>
        public static void AdvancedShow(string message, string title, string iconKeyword, bool forceShow, Notification.NotificationFlag notificationFlag, bool isConsolidation, string consolidationKeyword = null, ConsolidationMode consolidationMode = ConsolidationMode.Default, string qRCodeContent = null)
        {
            System.Windows.Threading.Dispatcher dispatcher = System.Windows.Application.Current?.Dispatcher;

            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() =>
                {
                    AdvancedShow(message, title, iconKeyword, forceShow, notificationFlag, isConsolidation, consolidationKeyword, consolidationMode, qRCodeContent);
                }), System.Windows.Threading.DispatcherPriority.Render);

                return;
            }

            AdvancedShow(message, title, ConfigBase.Icon[iconKeyword], forceShow, notificationFlag, isConsolidation, consolidationKeyword, consolidationMode, iconKeyword, qRCodeContent);
        }

        /// <param name="iconKeyword">Keyword for the icon as well as for the category.</param>
        public static void AdvancedShow(string message, string title, ImageSource icon, bool forceShow, Notification.NotificationFlag notificationFlag, bool isConsolidation, string consolidationKeyword, ConsolidationMode consolidationMode, string iconKeyword, string qRCodeContent = null)
        {
            // Shutdown is checked first here too, before any setting or window access.
            if (ConfigBase.HasHardShutdownStarted)
            {
                Trace.WriteLine($"SolverenNotificationAdvancedShowIgnoredDueToHardShutdownStarted(Message: {message}, Title: {title}, ConsolidationKeyword: {consolidationKeyword}, IconKeyword: {iconKeyword})");
                return;
            }

            if (Default == null)
            {
                throw new ArgumentException("Can't show notification because no NotificationWindow exists.");
            }

            // The QR payload is generated for both consolidated and separate notes when the
            // always-show setting is on.
            if (ConfigBase.ApplicationSettings.SolverenNotificationQRAlwaysShow && string.IsNullOrWhiteSpace(qRCodeContent))
            {
                qRCodeContent = QRCodeGenerateSolverenNotificationQRAlwaysShow(message, title, iconKeyword);
            }

            // A separate note ignores any consolidation keyword and goes through the
            // help-notification setting and the repeat check. Unlike Show, there is no focus-mode
            // exception for errors or warnings.
            if (!isConsolidation)
            {
                consolidationKeyword = "";

                if (!ConfigBase.ApplicationSettings.ShowHelpNotifications && !forceShow)
                {
                    return;
                }

                lock (_oldMessages)
                {
                    if (!_oldMessages.Add(message) && !forceShow)
                        return;
                }
            }
            else
            {
                // Consolidated notes skip those checks and use the same key fallback as
                // ShowOrConsolidate: explicit keyword, then title, then message.
                if (string.IsNullOrWhiteSpace(consolidationKeyword))
                {
                    consolidationKeyword = title;
                }

                if (string.IsNullOrWhiteSpace(consolidationKeyword))
                {
                    consolidationKeyword = message;
                }
            }

            if (string.IsNullOrEmpty(title))
            {
                ConfigBase.Translation.TryTranslate(message + ".Title", out title);
            }
            else
            {
                title = ConfigBase.Translation[title];
            }

            message = ConfigBase.Translation[message];

            // The flag and consolidation state travel on the note itself, unlike in the other two
            // workers.
            Notification note = new Notification(title, message, icon, notificationFlag, isConsolidation, consolidationKeyword, iconKeyword, forceShow, qRCodeContent);

            // The branch mirrors the one above: separate notes are added directly, consolidated
            // ones may merge.
            if (!isConsolidation)
            {
                Default.AddNotification(note);
            }
            else
            {
                Default.AddNotificationOrConsolidate(note, true, consolidationMode);
            }
        }

        /// <summary>
        /// Hides all NotificationWindows that are showing the specified message
        /// </summary>
        public static void Hide(string message)
        {
            // A null title makes the lookup use the message key plus ".Title", as Show does for a
            // missing title.
            Hide(message, null);
        }

        public static void HideAll()
        {
            // Goes through Default, so if no window is open this creates a new, empty one first.
            Default.RemoveNotificationAll();
        }

        /// <summary>
        /// Hides all NotificationWindows that are showing the specified message and notification
        /// </summary>
        public static void Hide(string message, string title)
        {
            // Title and message are translated exactly as Show translates them, because the window
            // matches on the displayed, translated text.
            if (string.IsNullOrEmpty(title))
            {
                ConfigBase.Translation.TryTranslate(message + ".Title", out title);
            }
            else
            {
                title = ConfigBase.Translation[title];
            }

            message = ConfigBase.Translation[message];

            Default.RemoveNotification(message, title);
        }

        /// <summary>
        /// Callers off the UI thread block on a synchronous Invoke that re-enters this getter on
        /// the dispatcher thread, so the window is always created and returned there.
        /// </summary>
        public static SolverenNotificationsWindow Default
        {
            get
            {
                System.Windows.Threading.Dispatcher dispatcher = System.Windows.Application.Current?.Dispatcher;

                if (dispatcher != null && !dispatcher.CheckAccess())
                {
                    return dispatcher.Invoke(() => Default);
                }

                lock (_defaultWindowLock)
                {
                    // A window that is closing or already closed is never handed out; a new Lazy
                    // is installed so the next Value builds a fresh window.
                    if (LazySolverenNotificationsWindow == null || LazySolverenNotificationsWindow.Value.IsClosingOrWasClosed)
                        LazySolverenNotificationsWindow = new Lazy<SolverenNotificationsWindow>(() => new SolverenNotificationsWindow());
                    return LazySolverenNotificationsWindow.Value;
                }
            }
        }

        /// <summary>
        /// Returns the same instance as GetNotifications, so changes made through either are seen
        /// by both.
        /// </summary>
        public static ObservableCollection<Notification> HistoryWindowNotificationCollection
        { get { return _oldMessagesTranslated; } }

        /// <summary>
        /// Returns the current notifications
        /// </summary>
        /// <returns></returns>
        public static ObservableCollection<Notification> GetNotifications()
        {
            return _oldMessagesTranslated;
        }

        /// <summary>
        /// The setter swaps the instance that UpdateImportNotificationsSeenStatus walks; the getter
        /// returns whatever was last set.
        /// </summary>
        public static ObservableCollection<FrameworkElement> ImportNotifications
        {
            get { return _importNotifications; }
            set { _importNotifications = value; }
        }

        /// <summary>
        /// Each pass marks the item as seen, inserts it at the position of the current element and
        /// then removes the element now at index i by value. With items [A, B] and i = 0, the
        /// insert briefly makes three entries and the remove brings the count back to two, raising
        /// change notifications for that position.
        /// </summary>
        public static void UpdateNotificationsSeenStatus()
        {
            for (int i = 0; i < _oldMessagesTranslated.Count; i++)
            {
                var tempNote = _oldMessagesTranslated[i];
                tempNote.NotificationSeen = true;
                _oldMessagesTranslated.Insert(_oldMessagesTranslated.IndexOf(_oldMessagesTranslated[i]), tempNote);
                _oldMessagesTranslated.Remove(_oldMessagesTranslated[i]);
            }
        }

        /// <summary>
        /// Only tags that are Dictionary&lt;string, object&gt; and already hold a bool under
        /// "NotificationSeen" are changed; other tags and other value types are left as they are,
        /// and no key is added.
        /// </summary>
        public static void UpdateImportNotificationsSeenStatus()
        {
            for (int i = 0; i < _importNotifications.Count; i++)
            {
                var tag = _importNotifications[i].Tag as Dictionary<string, object>;
                if (tag != null && tag.ContainsKey("NotificationSeen") && tag["NotificationSeen"] is bool)
                    tag["NotificationSeen"] = true;
            }
        }

        /// <summary>
        /// Disabled is -1 and Default is 0; the rest count on implicitly, so NewLine is 1,
        /// TryToCombinePrefixPostFix 2, Replace 3 and ReplaceInWholeHistory 4.
        /// </summary>
        public enum ConsolidationMode
        {
            /// <summary>
            /// No consolidation allowed, show notification independently
            /// </summary>
            Disabled = -1,

            /// <summary>
            /// Prefers <see cref="TryToCombinePrefixPostFix"/>
            /// </summary>
            Default = 0,

            /// <summary>
            /// Adds a little space by using a new line
            /// </summary>
            NewLine,

            /// <summary>
            /// Tries to combine the two texts that are given by changing the prefix or postfix.
            /// </summary>
            TryToCombinePrefixPostFix,

            /// <summary>
            /// Replaces the text of the notification that are the same visible previous notification of the active queue.
            /// </summary>
            Replace,

            /// <summary>
            /// Replaces the text of the notification that are the same in the visible or hidden past of all notifications that are marked as 'NotificationSeen = false'.
            /// </summary>
            /// <remarks>
            /// This may be used for summaries, for example, "85 tooth files exported."
            /// </remarks>
            ReplaceInWholeHistory
        }

        /// <summary>
        /// Linear scan of the history comparing title, message, image, consolidation keyword and
        /// environment with ==. It stops at the first match, removing only that one when asked, and
        /// returns false for an empty history.
        /// </summary>
        public static bool PreviousNotificationWithSameContentExists(Notification newNotification, bool removeThisNotificationIfFound = false)
        {
            for (int i = 0; i < _oldMessagesTranslated.Count; i++)
            {
                if (_oldMessagesTranslated[i].Title == newNotification.Title &&
                        _oldMessagesTranslated[i].Message == newNotification.Message &&
                        _oldMessagesTranslated[i].Image == newNotification.Image &&
                        _oldMessagesTranslated[i].ConsolidationKeyword == newNotification.ConsolidationKeyword &&
                        _oldMessagesTranslated[i].SolverenNotificationEnvironment == newNotification.SolverenNotificationEnvironment) // Notifications should be the same and should have the same Environment (e.g. CaseLoaded or ProjectManager...)
                {
                    if (removeThisNotificationIfFound)
                    {
                        _oldMessagesTranslated.Remove(_oldMessagesTranslated[i]);
                    }
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// The session event is logged only when the new environment differs from the stored one,
        /// with null sender or environment printed as empty text. The static environment on the
        /// window is assigned in every case.
        /// </summary>
        public static void NotifyEnvironmentChange(object sender, SolverenNotificationEnvironment e)
        {
            SolverenNotificationEnvironment oldEnv = SolverenNotificationsWindow.SolverenNotificationEnvironment;
            if (oldEnv != e)
            {
                ErrorReporting.AddSessionEvent("SolverenNotificationEnvironmentChange" +
                    "(New=" + e?.ToString() + ", " +
                    "Old=" + oldEnv?.ToString() + ", " +
                    "Sender=" + sender?.ToString() + ")");
            }
            SolverenNotificationsWindow.SolverenNotificationEnvironment = e;
        }

        /// <summary>
        /// Builds one string of "&amp;key=value" pairs after a fixed prefix, with no leading "?";
        /// each field is appended only when its source is present.
        /// </summary>
        public static string QRCodeGenerateSolverenNotificationQRAlwaysShow(string message, string title, string iconKeyword, IDictionary<string, string> furtherInfoInfix = null)
        {
            // StartTime, StartGuid and GetMetaData come from the statically imported AppHelper and
            // ErrorReporting classes.
            DateTime tempSessionStartTime = StartTime;
            string tempSessionStartGuid = StartGuid;

            string tempActiveReportGuid = ErrorReporting.GetMetaData("ErrorReportGuid");
            DateTime tempActiveReportTime = DateTime.Now;

            // GetEntryAssembly can return null, for example when the process was not started from
            // a managed executable, so the calling assembly is used instead.
            Assembly tempExe = Assembly.GetEntryAssembly() != null ? Assembly.GetEntryAssembly() : Assembly.GetCallingAssembly();
            // Name and version joined by a space; HttpUtility.UrlEncode later turns that space
            // into "+" in the EX field.
            string tempExeVersion = tempExe.GetName().Name + " " + tempExe.GetName().Version;
            string tempReport =
                "welnodorNotification" +
                $"&ER={tempActiveReportGuid}" +
                $"&ERT={tempActiveReportTime.ToUniversalTime().ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture)}" +
                $"&S={tempSessionStartGuid}" +
                $"&ST={tempSessionStartTime.ToUniversalTime().ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture)}" +
                $"&EX={HttpUtility.UrlEncode(tempExeVersion)}";

            string tempLoginStatus = GetMetaData("WebPortalClient.LoginStatus");
            string tempLoginUserHash = GetMetaData("WebPortalClient.LoginUserHash");
            // With no current user hash, the last known hash is used instead, and the status is
            // then forced to "false" so the payload shows the user was not logged in.
            if (String.IsNullOrWhiteSpace(tempLoginUserHash))
            {
                // In normal online user mode, when license client to server negotiation does not work, 
                // "WebPortalClient.LoginUserHash" is null since no user was reported.
                // However, if previously logged-in users stil have some tokens, they would be reused, 
                // but based on the metadata "WebPortalClient.LoginUserHash" is null and
                // the user is sounded as not determined...
                // However still, there is the last one used... It has to be used. The user would work with it ...
                tempLoginUserHash = GetMetaData("WebPortalClient.LoginUserHashLast");
                if (!String.IsNullOrWhiteSpace(tempLoginUserHash))
                {
                    tempLoginStatus = "false";
                }
            }

            if (!String.IsNullOrWhiteSpace(tempLoginUserHash))
            {
                // Only "true" in any letter case maps to "1"; null, "false" or any other text maps
                // to "0". Neither LH nor LS is added when no hash is found.
                if (tempLoginStatus?.ToLowerInvariant() == "true") tempLoginStatus = "1"; else tempLoginStatus = "0";
                tempReport += $"&LH={tempLoginUserHash}";
                tempReport += $"&LS={tempLoginStatus}";
            }

            {
                // The branch is added only when it is not already part of the executable version
                // text and _BuildInfo_CheckForReleaseBranch(false) returns false.
                string branch = _BuildInfo_GetBranchName();
                if (!String.IsNullOrWhiteSpace(branch))
                {
                    if (!tempExeVersion.Contains(branch) && !_BuildInfo_CheckForReleaseBranch(false))
                    {
                        tempReport += $"&BR={HttpUtility.UrlEncode(branch)}";
                    }
                }
            }

            if (!String.IsNullOrWhiteSpace(ConfigBase.ApplicationSettings.VendorProductName))
            {
                tempReport += $"&PN={HttpUtility.UrlEncode(ConfigBase.ApplicationSettings.VendorProductName)}";
            }

            if (furtherInfoInfix != null)
            {
                foreach (var info in furtherInfoInfix)
                {
                    // Keys are inserted as they stand, so each must be non-blank and unchanged by
                    // UrlEncode; otherwise an ArgumentException stops the whole build. Values are
                    // always encoded.
                    if (String.IsNullOrWhiteSpace(info.Key) || HttpUtility.UrlEncode(info.Key) != info.Key) throw new ArgumentException($"Keys must be compatible to URLS, but {info.Key} is not");
                    tempReport += $"&{info.Key}={HttpUtility.UrlEncode(info.Value)}";
                }
            }

            // Title, icon keyword and message go last, each encoded and each skipped when blank;
            // Show passes them still untranslated.
            if (!String.IsNullOrWhiteSpace(title))
            {
                tempReport += $"&NT={HttpUtility.UrlEncode(title)}";
            }

            if (!String.IsNullOrWhiteSpace(iconKeyword))
            {
                tempReport += $"&NI={HttpUtility.UrlEncode(iconKeyword)}";
            }

            if (!String.IsNullOrWhiteSpace(message))
            {
                tempReport += $"&NM={HttpUtility.UrlEncode(message)}";
            }
            return tempReport;
        }

    }  // end of class SolverenNotification
}
