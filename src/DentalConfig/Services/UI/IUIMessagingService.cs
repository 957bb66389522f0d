/*
 * Defines the UI messaging contract: message boxes, notifications, multi-choice dialogs, assertion
 * tracing and usage statistics. PromptImage, PromptOption and PromptResult are its own vocabulary
 * for icons, button sets and answers, so callers need not use WPF types. Each of these enums has a
 * zero member as its default: None for images and results, OK for options.
 */
using DentalConfig.UI;
using System.Collections.Generic;

namespace DentalConfig.Services.UI
{
    public enum PromptImage
    {
        None = 0,
        Warning,
        Asterisk,
        Error,
        Exclamation,
        Hand,
        Information,
        Question,
        Stop
    }

    public enum PromptOption
    {
        OK = 0,
        OKCancel,
        YesNoCancel,
        YesNo
    }

    public enum PromptResult
    {
        None = 0,
        Ok,
        Cancel,
        Yes,
        No
    }

    public interface IUIMessagingService
    {
        void TraceAssert(string failureDescription);
        void SolverenNotificationShow(string titleKeyword, string descriptionKeyword, PromptImage icon, bool forceShow = true);
        /// <summary>
        /// The keyword overloads differ only in how choices are given: plain keywords, or
        /// caption/description/icon trios. Both return an int, not a PromptResult.
        /// </summary>
        int MultiMessageBoxShow(
            string titleKeyword,
            string descriptionKeyword,
            PromptImage icon,
            IEnumerable<string> selectionKeywords,
            bool useIconColor = true);
        int MultiMessageBoxShow(
            string titleKeyword,
            string descriptionKeyword,
            PromptImage icon,
            IEnumerable<CaptionDescriptionIcon> selectionTrios,
            bool useIconColor = true);
        /// <summary>
        /// These two overloads take title and description as plain text instead of keywords, plus
        /// prepared item data. They differ only in whether an icon is given.
        /// </summary>
        int MultiMessageBoxShow(string title, string description, List<MultiMessageBoxItemData> selections);
        int MultiMessageBoxShow(PromptImage icon, string title, string description, List<MultiMessageBoxItemData> selections);
        PromptResult ShowMessageBox(string messageBoxText, string caption, PromptOption option, PromptImage icon);
        PromptResult ShowMessageBox(string messageBoxText);
        void ShowMessageBox(string message, string caption);
        void SolverenNotificationShow(
            string message);
        void TraceAssert(bool condition, string message);
        void StatisticsLogUsage(string message);
        /// <summary>
        /// Same as StatisticsLogUsage with an added count. The count is unsigned, so a negative
        /// count cannot be passed.
        /// </summary>
        void StatisticsLogUsageWithCount(string message, uint count);
    }
}
