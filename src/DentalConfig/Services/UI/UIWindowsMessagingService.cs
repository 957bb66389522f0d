/*
 * Implements the UI messaging interface over WPF-based dialogs: message boxes, multi-choice boxes,
 * notifications, usage statistics and trace assertions. App-level prompt enums are converted to
 * WPF types through ConverterService, whose converters the constructor registers, and message box
 * results come back the same way. The multi-choice overloads build MultiMessageBoxItemData lists
 * from keywords or from caption, description and icon trios before showing them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using DentalConfig.UI;
using EnumerableExtensions;

namespace DentalConfig.Services.UI
{
    public class UIWindowsMessagingService : IUIMessagingService
    {
        internal ITranslationProvider TranslationProvider { get; set; } = ConfigBase.Translation;
        /// <summary>
        /// Replacing ConverterService after construction drops the registrations made in the
        /// constructor, so a new service must already hold the three conversions used below.
        /// </summary>
        internal IConverterService ConverterService { get; set; } = new ConverterService();

        public UIWindowsMessagingService()
        {
            // Every GetConverter call below depends on these three registrations, all served by
            // PromptToWindowsConverter.
            ConverterService.AddConverter<PromptImage, MessageBoxImage, PromptToWindowsConverter>();
            ConverterService.AddConverter<PromptOption, MessageBoxButton, PromptToWindowsConverter>();
            ConverterService.AddConverter<MessageBoxResult, PromptResult, PromptToWindowsConverter>();
        }

        public void ShowMessageBox(string message, string caption)
        {
            // Uses the OK button with no icon and discards the result.
            ShowMessageBox(message, caption, PromptOption.OK, PromptImage.None);
        }

        public void SolverenNotificationShow(string message)
        {
            DentalGUIHelper.SolverenNotification.Show(message);
        }

        public void TraceAssert(bool condition, string message)
        {
            // Only a false condition reaches the message overload, which is still gated by
            // TraceAssertEnabled.
            if (!condition)
            {
                TraceAssert(message);
            }
        }

        public void StatisticsLogUsage(string message)
        {
            // Usage messages are passed straight to welnodor.Maintenance.SolverenAppInfo.
            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage(message);
        }

        public void StatisticsLogUsageWithCount(string message, uint count)
        {
            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsageWithCount(message, count);
        }

		/// <summary>
		/// To enable/disable triggering a trace if an expression from <see cref="TraceAssert"/> evaluates to false
		/// </summary>

		public static bool TraceAssertEnabled { get; set; }
		/// <summary>
		/// Evaluates the specified expression and outputs the message if the condition is false. Dependent on <see cref="TraceAssertEnabled"/>.
		/// </summary>

		public void TraceAssert(string failureDescription)
        {
            // TraceAssertEnabled is static, so one switch governs every instance, and it starts
            // false, so assertions stay silent until it is set. Trace.Assert(false, ...) always
            // fails and hands the description to the trace listeners.
            if (TraceAssertEnabled)
                Trace.Assert(false, failureDescription);
        }

        public void SolverenNotificationShow(string titleKeyword, string descriptionKeyword, PromptImage icon, bool forceShow = true)
        {
            // The description keyword is passed before the title keyword, reversing this method's
            // parameter order.
            DentalGUIHelper.SolverenNotification.Show(
                    descriptionKeyword, 
                    titleKeyword,
                    ConverterService
                        .GetConverter<PromptImage, MessageBoxImage>()
                        .Convert(icon), 
                    forceShow
                );
        }

        public int MultiMessageBoxShow(string titleKeyword, string descriptionKeyword, PromptImage icon, IEnumerable<string> selectionKeywords, bool useIconColor = true)
        {
            // An empty sequence also throws ArgumentNullException, not only a null one.
            if (selectionKeywords.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(selectionKeywords));
            }
            // The sequence is enumerated again here and in the loop, so a lazily computed sequence
            // is evaluated more than once.
            List<MultiMessageBoxItemData> listOfSelections = new(selectionKeywords.Count());

            foreach (var selectionKeyword in selectionKeywords)
            {
                // Items keep the order of the keywords, and each is built from its keyword with
                // the icon-colour flag.
                MultiMessageBoxItemData multimessageBoxItemData = MultiMessageBoxItemData.FromKeyword(selectionKeyword, useIconColor);
                listOfSelections.Add(multimessageBoxItemData);
            }

            return MultiMessageBox.Show(
                    titleKeyword, 
                    descriptionKeyword, 
                    listOfSelections,
                    ConverterService
                        .GetConverter<PromptImage, MessageBoxImage>()
                        .Convert(icon)
                );
        }

        public int MultiMessageBoxShow(string titleKeyword, string descriptionKeyword, PromptImage icon, IEnumerable<CaptionDescriptionIcon> selectionTrios, bool useIconColor = true)
	    {
		    // Same null-or-empty rule as the keyword overload.
		    if (selectionTrios.IsNullOrEmpty())
		    {
                throw new ArgumentNullException(nameof(selectionTrios));
            }
            List<MultiMessageBoxItemData> listOfSelections = new(selectionTrios.Count());

            foreach (var selectionTrio in selectionTrios)
            {
                // The caption and description keywords are translated here and the icon is looked
                // up in ConfigBase.Icon; the fourth argument is always false in this overload.
                MultiMessageBoxItemData multimessageBoxItemData 
                    = new(TranslationProvider[selectionTrio.CaptionKeyword], 
                        TranslationProvider[selectionTrio.DescriptionKeyword], 
                        ConfigBase.Icon[selectionTrio.IconKeyword],
                        false,
                        useIconColor);

                listOfSelections.Add(multimessageBoxItemData);
            }
            return MultiMessageBox.Show(
                    titleKeyword, 
                    descriptionKeyword, 
                    listOfSelections,
                    ConverterService
                        .GetConverter<PromptImage, MessageBoxImage>()
                        .Convert(icon)
                );
	    }

        public int MultiMessageBoxShow(string title, string description, List<MultiMessageBoxItemData> selections)
	    {
            // There is no null or empty check: the list goes straight through, and no icon
            // argument is given.
            return MultiMessageBox.Show(
                    title, 
                    description, 
                    selections
                );
	    }

        /// <summary>
        /// Same as the overload above, except that the icon is converted and passed; note that the
        /// icon comes before the title here.
        /// </summary>
        public int MultiMessageBoxShow(PromptImage icon, string title, string description, List<MultiMessageBoxItemData> selections)
	    {
            return MultiMessageBox.Show(
                    title, 
                    description, 
                    selections,
                    ConverterService
                        .GetConverter<PromptImage, MessageBoxImage>()
                        .Convert(icon)
                );
	    }

        public PromptResult ShowMessageBox(string messageBoxText, string caption, PromptOption button, PromptImage icon)
        {
            // The button set and icon are converted to WPF values before the call, and the WPF
            // result is converted back. An unlisted value in either direction throws
            // ArgumentOutOfRangeException from the registered converter.
            var result = SolverenMessageBox.Show(
                messageBoxText,
                caption,
                ConverterService
                    .GetConverter<PromptOption, MessageBoxButton>()
                    .Convert(button),
                ConverterService
                    .GetConverter<PromptImage, MessageBoxImage>()
                    .Convert(icon)
            );

            return ConverterService
                .GetConverter<MessageBoxResult, PromptResult>()
                .Convert(result);
        }

        public PromptResult ShowMessageBox(string messageBoxText)
        {
            // No caption, buttons or icon are passed, so SolverenMessageBox's own defaults apply.
            var result = SolverenMessageBox.Show(messageBoxText);
            return ConverterService
                .GetConverter<MessageBoxResult, PromptResult>()
                .Convert(result);
        }

    }
}
