using DentalConfig;
using DentalConfig.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace DentalGUIHelper
{
    /// <summary>
    /// _message and Message come from the base class. Every setter here raises PropertyChanged only
    /// when the value actually changes.
    /// </summary>
    public class Notification : FadingMessageContainer
    {
        public enum NotificationType : int
        {
            Error,
            Warning,
            Other
        }

        public enum NotificationFlag : int
        {
            NormalNotification,
            MajorNotification
        }

        private string      _title;
        private ImageSource _image = null;
        /// <summary>
        /// Until Id is assigned, it holds int.MaxValue.
        /// </summary>
        private int         _id = int.MaxValue;
        private NotificationType  _type = NotificationType.Other;
        private NotificationFlag  _flag = NotificationFlag.NormalNotification;
        private DateTime _timestamp;
        private bool _notificationSeen = false;
        private bool _forceShow;
        private SolverenNotificationEnvironment _solverenNotificationEnvironment;
        private List<SolverenNotificationAction> _commands;

        private string        _QRCodeContent;
        public string ConsolidationKeyword = null;

        private bool _useImageAsIcon = false;

        private bool _ignoreReadMoreMaxLineCount = false;

        /// <summary>
        /// Here the type is always Other, and there is no image, no actions and no QR content.
        /// </summary>
        public Notification(string title, string message)
        {
            this._title   = title;
            this._message = message;
            this._type = NotificationType.Other;
            _timestamp = DateTime.UtcNow;

            var solverenNotificationEnvironmentWindow = SolverenNotificationsWindow.SolverenNotificationEnvironment;
            // Here, we check that the solveren notification environment actually belongs to a loaded (or loading) project.
            // If this is not the case, we don't reference the solveren notification environment, as we are only
            //  interested in notifications which come from a loaded (or loading project), e.g. a digitalcase which
            //  is loaded and fails to generate its 3d, while the software is still loading that case.
            // If we would have a notification from a 3d generation project which we opened to view the model, and which is
            //  empty due to some versions mismatch between dental and dental IMPORTER, the problem is that the project which
            //  generated that case is NOT the loaded project. It can pop up some notification (which as well means the model
            //  fails to generate) but that is NOT linked to our main project actually. If in that case we would assume that the
            //  notification is related to our currently loaded dental project, the case 3d model would be empty and some
            //  stupid notification would pop up.
            //
            if (solverenNotificationEnvironmentWindow?.IsProjectLoadedOrLoading ?? false)
            {
                this._solverenNotificationEnvironment = SolverenNotificationsWindow.SolverenNotificationEnvironment;
            }
        }

        public Notification(string title, string message, ImageSource image, List<SolverenNotificationAction> commands, bool forceShow, string iconKeyword = "", string qrCodeContent = "")
        {
            _title = title;
            _message = message;

            // A non-blank icon keyword makes the image argument unused. Lookup order is the
            // keyword, then message + ".Icon", then title + ".Icon". If all three yield null, no
            // image is set.
            if (!string.IsNullOrWhiteSpace(iconKeyword))
            {
                _image = ConfigBase.Icon[iconKeyword] ??
                         ConfigBase.Icon[message + ".Icon"] ??
                         ConfigBase.Icon[title + ".Icon"];
            }
            else
            {
                _image = image;
            }

            // An empty keyword falls to the default case and gives NotificationType.Other.
            this._type = DefineType(iconKeyword);
            _timestamp = DateTime.UtcNow;
            _forceShow = forceShow;
            _QRCodeContent = qrCodeContent;

            var solverenNotificationEnvironmentWindow = SolverenNotificationsWindow.SolverenNotificationEnvironment;
            // Here, we check that the solveren notification environment actually belongs to a loaded (or loading) project.
            // If this is not the case, we don't reference the solveren notification environment, as we are only
            //  interested in notifications which come from a loaded (or loading project), e.g. a digitalcase which
            //  is loaded and fails to generate its 3d, while the software is still loading that case.
            // If we would have a notification from a 3d generation project which we opened to view the model, and which is
            //  empty due to some versions mismatch between dental and dental IMPORTER, the problem is that the project which
            //  generated that case is NOT the loaded project. It can pop up some notification (which as well means the model
            //  fails to generate) but that is NOT linked to our main project actually. If in that case we would assume that the
            //  notification is related to our currently loaded dental project, the case 3d model would be empty and some
            //  stupid notification would pop up.
            //
            if (solverenNotificationEnvironmentWindow?.IsProjectLoadedOrLoading ?? false)
            {
                this._solverenNotificationEnvironment = SolverenNotificationsWindow.SolverenNotificationEnvironment;
            }
            
            // A null list keeps _commands null. A non-null list is stored by reference, so later
            // changes by the caller show up here.
            if (commands != null)
            {
                _commands = commands;
            }
        }

        /// <summary>
        /// The image is used as given. The icon keyword only decides the type here and is never
        /// looked up as an icon.
        /// </summary>
        public Notification(string title, string message, ImageSource image, string consolidationKeyword, List<SolverenNotificationAction> commands, bool forceShow, string iconKeyword = "", string qrCodeContent = "")
        {
            _title = title;
            _message = message;
            _image = image;

            ConsolidationKeyword = consolidationKeyword;

            this._type = DefineType(iconKeyword);
            _timestamp = DateTime.UtcNow;
            _forceShow = forceShow;
            _QRCodeContent = qrCodeContent;

            var solverenNotificationEnvironmentWindow = SolverenNotificationsWindow.SolverenNotificationEnvironment;
            // Here, we check that the solveren notification environment actually belongs to a loaded (or loading) project.
            // If this is not the case, we don't reference the solveren notification environment, as we are only
            //  interested in notifications which come from a loaded (or loading project), e.g. a digitalcase which
            //  is loaded and fails to generate its 3d, while the software is still loading that case.
            // If we would have a notification from a 3d generation project which we opened to view the model, and which is
            //  empty due to some versions mismatch between dental and dental IMPORTER, the problem is that the project which
            //  generated that case is NOT the loaded project. It can pop up some notification (which as well means the model
            //  fails to generate) but that is NOT linked to our main project actually. If in that case we would assume that the
            //  notification is related to our currently loaded dental project, the case 3d model would be empty and some
            //  stupid notification would pop up.
            //
            if (solverenNotificationEnvironmentWindow?.IsProjectLoadedOrLoading ?? false)
            {
                this._solverenNotificationEnvironment = SolverenNotificationsWindow.SolverenNotificationEnvironment;
            }

            if (commands != null)
            {
                _commands = commands;
            }
        }

        /// <summary>
        /// This constructor takes no actions, so NotificationCommands stays null. The default QR
        /// content here is null rather than empty; both count as "no QR code" in HasQRCodeImage.
        /// </summary>
        public Notification(string title, string message, ImageSource image, NotificationFlag notificationFlag, bool isConsolidation, string consolidationKeyword, string iconKeyword, bool forceShow, string qrCodeContent = null)
        {
            _title = title;
            _message = message;
            _image = image;

            // Without isConsolidation the keyword argument is dropped and ConsolidationKeyword
            // stays null.
            if (isConsolidation)
            {
                ConsolidationKeyword = consolidationKeyword;
            }

            this._type = DefineType(iconKeyword);
            this._flag = notificationFlag;
            _forceShow = forceShow;

            // This must run after DefineType: a major notification is always an Error, whatever
            // the icon keyword says.
            if (notificationFlag ==NotificationFlag.MajorNotification)
                this._type = NotificationType.Error;

            _timestamp = DateTime.UtcNow;
            _QRCodeContent = qrCodeContent;

            var solverenNotificationEnvironmentWindow = SolverenNotificationsWindow.SolverenNotificationEnvironment;
            // Here, we check that the solveren notification environment actually belongs to a loaded (or loading) project.
            // If this is not the case, we don't reference the solveren notification environment, as we are only
            //  interested in notifications which come from a loaded (or loading project), e.g. a digitalcase which
            //  is loaded and fails to generate its 3d, while the software is still loading that case.
            // If we would have a notification from a 3d generation project which we opened to view the model, and which is
            //  empty due to some versions mismatch between dental and dental IMPORTER, the problem is that the project which
            //  generated that case is NOT the loaded project. It can pop up some notification (which as well means the model
            //  fails to generate) but that is NOT linked to our main project actually. If in that case we would assume that the
            //  notification is related to our currently loaded dental project, the case 3d model would be empty and some
            //  stupid notification would pop up.
            //
            if (solverenNotificationEnvironmentWindow?.IsProjectLoadedOrLoading ?? false)
            {
                this._solverenNotificationEnvironment = SolverenNotificationsWindow.SolverenNotificationEnvironment;
            }
        }

        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                if (_id != value)
                {
                    _id = value;
                    base.RaisePropertyChanged("Id");
                }
            }
        }

        public ImageSource Image
        {
            get
            {
                return _image;
            }
            set
            {
                if (_image != value)
                {
                    _image = value;
                    base.RaisePropertyChanged("Image");
                    // HasImage is derived from Image, so bindings on it must be notified too.
                    base.RaisePropertyChanged("HasImage");
                }
            }
        }

        public bool HasImage
        {
            get
            {
                return Image != null;
            }
        }

        public bool ForceShow
        {
            get
            {
                return _forceShow;
            }
        }

        public bool HasTitle
        {
            get
            {
                return !String.IsNullOrWhiteSpace(_title);
            }
        }

        public NotificationType MessageType
        {
            get
            {
                return _type;
            }
        }
        public NotificationFlag AdditionalFlag
        {
            get
            {
                return _flag;
            }
        }

        public string Title
        {
            get
            {
                // A whitespace-only title reads as empty, while the setter still compares and
                // stores the raw value.
                return HasTitle ? _title : string.Empty;
            }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    base.RaisePropertyChanged("Title");
                }
            }
        }
        public List<SolverenNotificationAction> NotificationCommands
        {
            get
            {
                return _commands;
            }
            set
            {
                if (_commands != value)
                {
                    _commands = value;
                    base.RaisePropertyChanged("NotificationCommands");
                }
            }
        }

        /// <summary>
        /// A null value means the default title is used. Any other value is treated as a
        /// translation key.
        /// </summary>
        private string _QRCodeTitle
        {
            get;
            set;
        }
        public string QRCodeTitle
        {
            get
            {
                // Either a missing translation or a blank one falls back to the English literal.
                if (_QRCodeTitle == null)
                {
                    string title = "";
                    if (ConfigBase.Translation.TryTranslate("SolverenNotificationQRCodeTitleDefault", out title)
                        && !string.IsNullOrWhiteSpace(title))
                    {
                        return title;
                    }
                    else
                    {
                        return "QR Code, required for technical support";
                    }
                }
                else
                {
                    return ConfigBase.Translation[_QRCodeTitle];
                }
            }
            set
            {
                _QRCodeTitle = value;
            }
        }

        public string QRCodeTitleToolTip
        {
            get
            {
                string title = null;
                // When the tooltip key has no translation, the QR content itself is looked up as a
                // translation key.
                if (ConfigBase.Translation.TryTranslate("SolverenNotificationQRCodeTitleDefault.ToolTip", out title))
                {
                    return title;
                }
                else
                {
                    return ConfigBase.Translation[_QRCodeContent];
                }
            }
        }

        public string QRCodeContent
        {
            get
            {
                return _QRCodeContent;
            }
            set
            {
                if (this._QRCodeContent != value)
                {
                    this._QRCodeContent = value;
                    // QRCodeImage and HasQRCodeImage are computed from the content, so both are
                    // announced as well.
                    RaisePropertyChanged("QRCodeContent");
                    RaisePropertyChanged("QRCodeImage");
                    RaisePropertyChanged("HasQRCodeImage");
                }
            }
        }


        private ImageSource _QRCodeImage;
        public ImageSource QRCodeImage
        {
            get
            {
                // The backing field is passed by ref, so the helper can update it. Reads always go
                // through the helper, even after the setter was used.
                return DentalConfig.Utils.QRCodeHelper.TryGenerate(_QRCodeContent, ref _QRCodeImage, "SolverenNotificationQRCodeGenerationFailed");
            }
            set
            {
                if (_QRCodeImage != value)
                {
                    _QRCodeImage = value;
                    RaisePropertyChanged("QRCodeImage");
                    RaisePropertyChanged("HasQRCodeImage");
                }
            }
        }

        public bool HasQRCodeImage
        {
            get
            {
                // The short-circuit skips QR generation entirely when the feature is disabled or
                // the content is blank.
                if (ConfigBase.ApplicationSettings.SolverenNotificationQRCodeEnabled
                    && !string.IsNullOrWhiteSpace(_QRCodeContent))
                {
                    return QRCodeImage != null;
                }
                return false;
            }
        }

        public DateTime Timestamp
        {
            get
            {
                return this._timestamp;
            }
            set
            {
                if (this._timestamp != value)
                {
                    this._timestamp = value;
                    base.RaisePropertyChanged("Timestamp");
                }
            }
        }
        public bool NotificationSeen
        {
            get
            {
                return _notificationSeen;
            }
            set
            {
                if (_notificationSeen != value)
                {
                    _notificationSeen = value;
                    base.RaisePropertyChanged("NotificationSeen");
                }
            }
        }

        public bool UseImageAsIcon
        {
            get
            {
                return this._useImageAsIcon;
            }
            set
            {
                if (this._useImageAsIcon != value)
                {
                    this._useImageAsIcon = value;
                    base.RaisePropertyChanged("UseImageAsIcon");
                }
            }
        }

        public bool IgnoreReadMoreMaxLineCount
        {
            get
            {
                return this._ignoreReadMoreMaxLineCount;
            }
            set
            {
                if (this._ignoreReadMoreMaxLineCount != value)
                {
                    this._ignoreReadMoreMaxLineCount = value;
                    base.RaisePropertyChanged("IgnoreReadMoreMaxLineCount");
                }
            }
        }

        public SolverenNotificationEnvironment SolverenNotificationEnvironment
        {
            get
            {
                return this._solverenNotificationEnvironment;
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive. Null or unknown keywords give Other.
        /// </summary>
        public static NotificationType DefineType(string iconKeyword)
        {
            switch (iconKeyword)
            {
                case "Exclamation.SolverenNotification":
                    return NotificationType.Warning;

                case "Warning.SolverenNotification":
                    return NotificationType.Warning;

                case "Error.SolverenNotification":
                    return NotificationType.Error;
                case "Hand.SolverenNotification":
                    return NotificationType.Error;
                case "Stop.SolverenNotification":
                    return NotificationType.Error;
                default:
                    return NotificationType.Other;
            }
        }

        // This function combines the content of notification "n"
        //  with the content of this notification.
        // After the call, this notification will contain:
        //  - The combined text from the two notifications if consolidationMode is normal
        //      OR
        //  - The text of notification "n" if consolidationMode is the replace-mode
        //
        public void CombineNotificationTextWith(Notification n, SolverenNotification.ConsolidationMode consolidationMode)
        {
            // Both replace modes behave the same inside this method. Any difference between them
            // is not handled here.
            bool replaceMode = 
                 consolidationMode == SolverenNotification.ConsolidationMode.Replace
                 ||
                 consolidationMode == SolverenNotification.ConsolidationMode.ReplaceInWholeHistory;

            // Handle Title-consolidation
            //
            if ( ! string.IsNullOrWhiteSpace(n._title) )
            {
                // If "this" notification has no title, we simply use the title of
                //  the new notification.
                // Else: we do not know if the title is useful or indeed just
                //  some technical gibberish text, but we do combine the titles - even
                //  if the user will not see them.
                //
                if (string.IsNullOrWhiteSpace(this._title))
                {
                    // n.Title equals n._title here, since n's title was checked to be non-blank.
                    this.Title = n.Title;
                }
                else if ( ! this._title.Contains(n._title) )
                {
                    // The substring check above is case-sensitive. If this title already contains
                    // n's title, nothing changes, even in replace mode, unlike the message step
                    // below.
                    if (replaceMode)
                    {
                        this.Title = n._title;
                    }
                    else
                    {
                        // The titles are joined with one space, e.g. "Export" and "failed" give
                        // "Export failed".
                        this.Title = this.Title + " " + n._title;
                    }
                }
            }

            // A blank message on "n" leaves this message untouched in every mode, including
            // replace.
            if (!string.IsNullOrWhiteSpace(n._message))
            {
                if (string.IsNullOrWhiteSpace(this._message))
                {
                    this.Message = n.Message;
                }
                else
                if (!this._message.Contains(n._message) || replaceMode)
                {
                    // Replace mode enters here even when the current message already contains the
                    // new one, so the text is still overwritten.
                    var currentMessage = this.Message;
                    var newMessage = n._message;
                    // This stays -1 unless prefix/postfix combining is requested, in which case it
                    // becomes 0.
                    int combinedFormstringStartInNewMessage = -1;

                    int combinedTranslatedStartInCurrentMessage = currentMessage.Length;
                    // This seems redundant, but what we need to know is where in the current message is the start of a 
                    //  maybe occurrence of a combined-formatstring in the newMessage.
                    // Thats why we simply use the length of the two strings to see where that would start in both messages
                    //  if the two followed each other.
                    // Do not mind the ", " which is handled later, thats not so important here again.
                    //
                    combinedTranslatedStartInCurrentMessage = System.Math.Min(currentMessage.Length, newMessage.Length);

                    bool messagesConsolidated = false;
                    // If the helper returns null or whitespace, messagesConsolidated stays false
                    // and the two messages are joined by a line break below.
                    if (consolidationMode == SolverenNotification.ConsolidationMode.TryToCombinePrefixPostFix)
                    {
                        combinedFormstringStartInNewMessage = 0;

                        string combined = StringListUtils.TryToCombineTheMiddleOfTwoStringsWithSamePrefixAndPostfix(currentMessage, newMessage, ", ");

                        if (!string.IsNullOrWhiteSpace(combined))
                        {
                            this.Message = combined;
                            messagesConsolidated = true;
                        }
                    }
                    else if (replaceMode)
                    {
                        this.Message = n._message;
                        messagesConsolidated = true;
                    }

                    // This is reached in any mode other than replace, and after a failed
                    // prefix/postfix combine.
                    if (!messagesConsolidated)
                    {
                        if (combinedFormstringStartInNewMessage > 0
                            &&
                            combinedFormstringStartInNewMessage < currentMessage.Length - 1
                            &&
                            combinedTranslatedStartInCurrentMessage < currentMessage.Length
                            )
                        {
                            this.Message = currentMessage.Substring(0, combinedTranslatedStartInCurrentMessage).TrimEnd(' ')
                                         + ", "
                                         + newMessage.Substring(combinedFormstringStartInNewMessage).TrimStart(' ');
                        }
                        else
                        {
                            // Example: "A" and "B" become "A", a line break, then "B". Repeated
                            // merges keep appending lines.
                            this.Message = currentMessage + Environment.NewLine + newMessage;
                        }
                    }
                }
            }

            // Also replace the QR Code content if the new notification has a date which is after the current's.
            // So if the qr code is different then use the latest one.
            //
            if (!string.IsNullOrWhiteSpace(n.QRCodeContent)
                && ( string.IsNullOrWhiteSpace(QRCodeContent) || this._timestamp < n.Timestamp)
                )
            {
                // The QR content is taken from "n" when this notification has none, or when "n" is
                // strictly newer. With equal timestamps the current content stays.
                this.QRCodeContent = n.QRCodeContent;
            }

            // This must stay after the QR step, which compares against the old timestamp; moving
            // it earlier would stop a newer notification from replacing the QR content. The
            // timestamp only ever moves forward, and an equal or older timestamp is ignored.
            if (this._timestamp < n.Timestamp)
            {
                this.Timestamp = n.Timestamp;
            }
            // Any merge marks the notification as unseen again, so the combined content is treated
            // as new.
            if (this.NotificationSeen == true)
            {
                this.NotificationSeen = false;
            }
        }
    }
}
