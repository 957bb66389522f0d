/*
 * User-facing messaging contract covering message boxes, notifications, multi-choice prompts,
 * assertion tracing and usage statistics, plus the prompt enums those calls use.
 */
using System.Collections.Generic;
using DentalConfig.UI;

namespace DentalConfig.Services.UI
{
	public interface IUIMessagingService
	{
		void TraceAssert(string failureDescription);
		void SolverenNotificationShow(string titleKeyword, string descriptionKeyword, PromptImage icon, bool forceShow = true);
		/// <summary>
		/// The overloads take choices as keyword strings, caption-description-icon trios or item
		/// data, and each returns an int result.
		/// </summary>
		int MultiMessageBoxShow(string titleKeyword, string descriptionKeyword, PromptImage icon, IEnumerable<string> selectionKeywords, bool useIconColor = true);
		int MultiMessageBoxShow(string titleKeyword, string descriptionKeyword, PromptImage icon, IEnumerable<CaptionDescriptionIcon> selectionTrios, bool useIconColor = true);
		int MultiMessageBoxShow(string title, string description, List<MultiMessageBoxItemData> selections);

		/// <summary>
		/// The buttons come from PromptOption, and the answer comes back as a PromptResult.
		/// </summary>
		PromptResult ShowMessageBox(string messageBoxText, string caption, PromptOption option, PromptImage icon);
		/// <summary>
		/// Manual Title is prefilled with designer control operated with This DXPlugin (or {DXPluginName})
		/// </summary>
		/// <param name="messageBoxText"></param>
		/// <returns></returns>
		PromptResult ShowMessageBox(string messageBoxText);
		void ShowMessageBox(string message, string caption);
		void SolverenNotificationShow(string message);

		/// <summary>
		/// Conditional form of TraceAssert that takes a condition alongside the message.
		/// </summary>
		void TraceAssert(bool condition, string message);

		void StatisticsLogUsage(string message);

		string GetExceptionMessageIncludingInnerExceptions(System.Exception exc);

		/// <summary>
		/// Like StatisticsLogUsage, but with an explicit event count.
		/// </summary>
		void StatisticsLogUsageWithCount(string message, uint count);
	}


	public enum PromptImage
	{
		None,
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
		OK,
		OKCancel,
		YesNoCancel,
		YesNo
	}

	/// <summary>
	/// None is zero, the value of an unset PromptResult.
	/// </summary>
	public enum PromptResult
	{
		None,
		Ok,
		Cancel,
		Yes,
		No
	}
}
