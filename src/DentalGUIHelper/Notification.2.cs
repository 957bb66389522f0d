/*
 * Holds one notification for display: its title, message, optional icon, severity type, flag, UTC
 * creation time, seen state and optional action commands. The constructors fill these fields and
 * derive the severity from an icon keyword through DefineType. They also capture the notification
 * environment, but only when a project is loaded or loading. CombineNotificationTextWith merges
 * another notification's title and message into this one. Setters raise change notifications
 * through the inherited RaisePropertyChanged, and only when the value actually changes.
 */
using DentalConfig;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media;
using System.Xml.Serialization;

namespace DentalGUIHelper;

public class Notification : FadingMessageContainer
{
    private string _title;
    private ImageSource _image;
    /// <summary>
    /// Stays 0 until a caller assigns Id.
    /// </summary>
    private int _id = 0;
    private NotificationType _type;
    private NotificationFlag _flag;
    private DateTime _timestamp;
    private bool _notificationSeen;
    private bool _forceShow;
    /// <summary>
    /// Left null when no project was loaded or loading at construction; it is never reassigned
    /// afterwards.
    /// </summary>
    private readonly SolverenNotificationEnvironment _solverenNotificationEnvironment;
    private List<SolverenNotificationAction> _commands;

    /// <summary>
    /// Null unless the consolidation constructors set it.
    /// </summary>
    public string ConsolidationKeyword;//this one has to be public!

    public enum NotificationType
    {
        Error,
        Warning,
        Other
    }

    public enum NotificationFlag
    {
        NormalNotification,
        MajorNotification,
    }

    public Notification(string title, string message)
    {
        _title = title;
        _message = message;
        _type = NotificationType.Other;
        _timestamp = DateTime.UtcNow;
        // The null-conditional check treats a missing window environment the same as one without a
        // loaded project.
        if (SolverenNotificationsWindow.SolverenNotificationEnvironment?.IsProjectLoadedOrLoading == true)
        {
            _solverenNotificationEnvironment = SolverenNotificationsWindow.SolverenNotificationEnvironment;
        }
    }

    public Notification(string title, string message, ImageSource image, List<SolverenNotificationAction> commands, bool forceShow, string iconKeyword = "")
    {
        _title = title;
        _message = message;
        // With a keyword, the passed image is ignored and the icon is looked up by keyword, then
        // by message plus ".Icon", then by title plus ".Icon", stopping at the first non-null
        // result.
        if (!string.IsNullOrWhiteSpace(iconKeyword))
        {
            _image = ConfigBase.Icon[iconKeyword]
                     ?? ConfigBase.Icon[message + ".Icon"]
                     ?? ConfigBase.Icon[title + ".Icon"];
        }
        else
        {
            _image = image;
        }
        // The keyword also sets the severity, so "Error.SolverenNotification" yields Error even if
        // no icon was found.
        _type = DefineType(iconKeyword);
        _timestamp = DateTime.UtcNow;
        _forceShow = forceShow;
        if (SolverenNotificationsWindow.SolverenNotificationEnvironment?.IsProjectLoadedOrLoading == true)
        {
            _solverenNotificationEnvironment = SolverenNotificationsWindow.SolverenNotificationEnvironment;
        }

        // A null list leaves _commands null, so NotificationCommands can return null.
        if (commands != null)
        {
            _commands = commands;
        }
    }

    public Notification(string title, string message, ImageSource image, string consolidationKeyword, List<SolverenNotificationAction> commands, bool forceShow, string iconKeyword = "")
    {
        _title = title;
        _message = message;
        _image = image;
        ConsolidationKeyword = consolidationKeyword;
        _type = DefineType(iconKeyword);
        _timestamp = DateTime.UtcNow;
        _forceShow = forceShow;
        if (SolverenNotificationsWindow.SolverenNotificationEnvironment?.IsProjectLoadedOrLoading == true)
        {
            _solverenNotificationEnvironment = SolverenNotificationsWindow.SolverenNotificationEnvironment;
        }

        if (commands != null)
        {
            _commands = commands;
        }
    }

    [SuppressMessage("ReSharper", "StringLiteralTypo")]
    public static NotificationType DefineType(string iconKeyword)
    {
        // Matching is exact and case-sensitive. For example, "Hand.SolverenNotification" gives
        // Error, while an empty or unknown keyword gives Other.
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

    public Notification(string title, string message, ImageSource image, NotificationFlag notificationFlag, bool isConsolidation, string consolidationKeyword, string iconKeyword, bool forceShow)
    {
        _title = title;
        _message = message;
        _image = image;
        // The keyword is stored only for consolidating notifications; otherwise
        // ConsolidationKeyword stays null.
        if (isConsolidation)
        {
            ConsolidationKeyword = consolidationKeyword;
        }

        _type = DefineType(iconKeyword);
        _flag = notificationFlag;
        _forceShow = forceShow;
        // A major flag overrides the keyword, so MajorNotification with keyword
        // "Warning.SolverenNotification" still ends up as Error.
        if (notificationFlag == NotificationFlag.MajorNotification)
        {
            _type = NotificationType.Error;
        }

        _timestamp = DateTime.UtcNow;
        if (SolverenNotificationsWindow.SolverenNotificationEnvironment?.IsProjectLoadedOrLoading == true)
        {
            _solverenNotificationEnvironment = SolverenNotificationsWindow.SolverenNotificationEnvironment;
        }
    }

    public void CombineNotificationTextWith(Notification n, SolverenNotification.ConsolidationMode consolidationMode)
    {
        // Titles merge by appending with a space unless this title already contains the other one.
        // For example, "Solver" plus "Mesh" gives "Solver Mesh", and merging "Mesh" into that
        // again leaves it unchanged.
        if (!string.IsNullOrWhiteSpace(n._title))
        {
            if (string.IsNullOrWhiteSpace(_title))
            {
                Title = n.Title;
            }
            else if (!_title.Contains(n._title))
            {
                Title = Title + " " + n._title;
            }
        }

        // Messages follow the same rule: take the other message if this one is blank, and do
        // nothing if it is already contained.
        if (!string.IsNullOrWhiteSpace(n._message))
        {
            if (string.IsNullOrWhiteSpace(_message))
            {
                Message = n.Message;
            }
            else if (!_message.Contains(n._message))
            {
                string s1 = Message;
                string s2 = n._message;
                int divider = -1;
                int len1 = s1.Length;
                var _ = Math.Min(s1.Length, s2.Length);
                var combinationDone = false;
                // In prefix/postfix mode, the helper joins the differing middles with ", " when
                // both strings share a start and an end. A blank result means no combination was
                // possible.
                if (consolidationMode == SolverenNotification.ConsolidationMode.TryToCombinePrefixPostFix)
                {
                    //this represent the common prefix
                    divider = 0;
                    var messageCombination = StringListUtils.TryToCombineTheMiddleOfTwoStringsWithSamePrefixAndPostfix(s1, s2, ", ");
                    if (!string.IsNullOrWhiteSpace(messageCombination))
                    {
                        Message = messageCombination;
                        combinationDone = true;
                    }
                }

                // Without a successful combination, the fallback normally stacks both messages on
                // separate lines using Environment.NewLine.
                if (!combinationDone)
                {
                    // if a common prefix could be found, use it
                    if (divider > 0 && divider < s1.Length - 1 && len1 < s1.Length)
                    {
                        Message = s1.Substring(0, len1).TrimEnd(' ') + ", " + s2.Substring(divider).TrimStart(' ');
                    }
                    else //else put the two messages below each other
                    {
                        Message = s1 + Environment.NewLine + s2;
                    }
                }
            }
        }
    }

    public int Id
    {
        get => _id;
        set
        {
            if (_id != value)
            {
                _id = value;
                RaisePropertyChanged(nameof(Id));
            }
        }
    }

    public ImageSource Image
    {
        get => _image;
        set
        {
            if (_image != value)
            {
                _image = value;
                RaisePropertyChanged(nameof(Image));
                // HasImage is derived from Image, so bindings to it are notified as well.
                RaisePropertyChanged(nameof(HasImage));
            }
        }
    }

    public bool HasImage => Image != null;
    public bool ForceShow => _forceShow;
    public bool HasTitle => !string.IsNullOrWhiteSpace(_title);

    public NotificationType MessageType => _type;
    public NotificationFlag AdditionalFlag => _flag;

    public string Title
    {
        // A whitespace-only title reads as an empty string, matching HasTitle.
        get => HasTitle ? _title : string.Empty;
        set
        {
            if (_title != value)
            {
                _title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }
    }

    public List<SolverenNotificationAction> NotificationCommands
    {
        get => _commands;
        set
        {
            if (_commands != value)
            {
                _commands = value;
                RaisePropertyChanged(nameof(NotificationCommands));
            }
        }
    }

    /// <summary>
    /// Set once, in UTC, when the object is constructed.
    /// </summary>
    public DateTime Timestamp => _timestamp;

    public bool NotificationSeen
    {
        get => _notificationSeen;
        set
        {
            if (_notificationSeen != value)
            {
                _notificationSeen = value;
                RaisePropertyChanged(nameof(NotificationSeen));
            }
        }
    }

    public SolverenNotificationEnvironment SolverenNotificationEnvironment => _solverenNotificationEnvironment;
}
