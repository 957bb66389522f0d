using DentalConfig.UI;
using DentalConfig.Utils;
using DentalGUIHelper;
using EnumerableExtensions;
using welnodor.Maintenance;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace DentalConfig.Services.UI {
  /// <summary>
  /// Adapts the platform-neutral prompt types to WPF message boxes and forwards notifications,
  /// asserts and usage statistics to the shared helpers.
  /// </summary>
  public class UIWindowsMessagingService : IUIMessagingService {
    internal ITranslationProvider TranslationProvider { get; set; } = ConfigBase.Translation;
    internal IConverterService ConverterService { get; set; } = new ConverterService();

    public UIWindowsMessagingService() {
      // All three converter pairs are registered here, so every GetConverter call below depends on
      // this constructor having run; a new prompt type needs its own registration first.
      ConverterService.AddConverter<PromptImage, MessageBoxImage, PromptToWindowsConverter>();
      ConverterService.AddConverter<PromptOption, MessageBoxButton, PromptToWindowsConverter>();
      // The direction is reversed on purpose for this pair: the dialog result comes back as a
      // MessageBoxResult and is turned into a PromptResult for the caller.
      ConverterService.AddConverter<MessageBoxResult, PromptResult, PromptToWindowsConverter>();
    }

    /// <summary>
    /// Shows the message box.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="caption">The caption.</param>
    public void ShowMessageBox(string message, string caption) {
      ShowMessageBox(message, caption, PromptOption.OK, PromptImage.None);
    }

    /// <summary>
    /// Solveren the notification show.
    /// </summary>
    /// <param name="message">The message.</param>
    public void SolverenNotificationShow(string message) {
      SolverenNotification.Show(message);
    }

    /// <summary>
    /// Traces the assert.
    /// </summary>
    /// <param name="condition">if condition if <c>true</c> the message will not be displayed.</param>
    /// <param name="message">The message.</param>
    public void TraceAssert(bool condition, string message) {
      // The message is raised only when the condition is false, and even then only if
      // TraceAssertEnabled is set.
      if (!condition) {
        TraceAssert(message);
      }
    }

    /// <summary>
    /// Statistics Log Usage
    /// </summary>
    /// <param name="message">The message to log.</param>
    public void StatisticsLogUsage(string message) {
      SolverenAppInfo.StatisticsLogUsage(message);
    }

    /// <summary>
    /// Gets the exception message including inner exceptions.
    /// </summary>
    /// <param name="exc">The exc.</param>
    /// <returns></returns>
    public string GetExceptionMessageIncludingInnerExceptions(Exception exc) {
      return ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(exc);
    }

    /// <summary>
    /// Statistics Log Usage with count
    /// </summary>
    /// <param name="message">The message to log.</param>
    /// <param name="count">Number of times the usage occured..</param>
    public void StatisticsLogUsageWithCount(string message, uint count) {
      SolverenAppInfo.StatisticsLogUsageWithCount(message, count);
    }

    /// <summary>
    /// Gets or sets a value indicating whether [trace assert enabled].
    /// </summary>
    /// <value><c>true</c> if [trace assert enabled]; otherwise, <c>false</c>.</value>
    public static bool TraceAssertEnabled { get; set; }

    /// <summary>
    /// Traces the assert.
    /// </summary>
    /// <param name="failureDescription">The failure description.</param>
    public void TraceAssert(string failureDescription) {
      // TraceAssertEnabled is static, so switching it affects every instance of this service at
      // once.
      if (TraceAssertEnabled) {
        // Passing false always fails the assert, so the failure description is reported whenever
        // asserts are enabled.
        Trace.Assert(false, failureDescription);
      }
    }

    /// <summary>
    /// Shows a message box with description and icon.
    /// </summary>
    /// <param name="titleKeyword">The title keyword.</param>
    /// <param name="descriptionKeyword">The description keyword.</param>
    /// <param name="icon">The icon.</param>
    /// <param name="forceShow">Determines if the notification should be forced to be shown, if the current context doesn't allow to show the notification</param>
    public void SolverenNotificationShow(string titleKeyword, string descriptionKeyword, PromptImage icon, bool forceShow = true) {
      // The description keyword comes first and the title second here, the reverse of this
      // method's own parameter order.
      SolverenNotification.Show(descriptionKeyword, titleKeyword,
        ConverterService.GetConverter<PromptImage, MessageBoxImage>().Convert(icon), forceShow);
    }

    /// <summary>
    /// Shows a message box dialog where the user can select his choice out of a list of keywords.
    /// The given keywords will be used as title and description for the multimessagebox dialog.
    /// The IconColor given to the dialog will be taken from the first item in the selection list.
    /// </summary>
    /// <param name="titleKeyword">The title keyword.</param>
    /// <param name="descriptionKeyword">The description keyword.</param>
    /// <param name="icon">The icon.</param>
    /// <param name="selectionKeywords">The selection keywords of the actual selection items.</param>
    /// <param name="useIconColor">Indicates if the icons in the MessageBox shall use the IconColor.
    /// If false the icons will be displayed in their original icon design.</param>
    /// <returns></returns>
    /// <exception cref="System.ArgumentNullException">selectionKeywords</exception>
    public int MultiMessageBoxShow(string titleKeyword, string descriptionKeyword, PromptImage icon, IEnumerable<string> selectionKeywords, bool useIconColor = true) {
      // An empty sequence is rejected with ArgumentNullException as well, not only a null one,
      // because the dialog needs at least one choice.
      if (selectionKeywords.IsNullOrEmpty()) {
        throw new ArgumentNullException(nameof(selectionKeywords));
      }

      // Count() may enumerate the sequence once before the loop enumerates it again, so a lazy
      // source is read twice.
      List<MultiMessageBoxItemData> mmbData = new List<MultiMessageBoxItemData>(selectionKeywords.Count());
      foreach (string keyword in selectionKeywords) {
        MultiMessageBoxItemData dataEntryToAdd = MultiMessageBoxItemData.FromKeyword(keyword, useIconColor);
        mmbData.Add(dataEntryToAdd);
      }

      return MultiMessageBox.Show(titleKeyword, descriptionKeyword, mmbData, ConverterService.GetConverter<PromptImage, MessageBoxImage>().Convert(icon));
    }

    /// <summary>
    ///   Shows a message box dialog where the user can select his choice out of a list of selection trios.
    ///   The given keywords will be used as title and description for the multimessagebox dialog.
    ///   The IconColor given to the dialog will be taken from the first item in the selection list.
    ///   If IconColor is unwanted, use <see cref="MultiMessageBox.Show(string, string, SourceType, List{MultiMessageBoxItemData}, MessageBoxImage, double)" />
    /// </summary>
    /// <param name="titleKeyword">The title keyword.</param>
    /// <param name="descriptionKeyword">The description keyword.</param>
    /// <param name="icon">The icon.</param>
    /// <param name="selectionTrios">The selection trios.</param>
    /// <param name="useIconColor">
    ///   Indicates if the icons in the MessageBox shall use the IconColor.
    ///   If false the icons will be displayed in their original icon design.
    /// </param>
    /// <returns></returns>
    /// <exception cref="System.ArgumentNullException">selectionTrios</exception>
    public int MultiMessageBoxShow(string titleKeyword, string descriptionKeyword, PromptImage icon, IEnumerable<CaptionDescriptionIcon> selectionTrios, bool useIconColor = true) {
      if (selectionTrios.IsNullOrEmpty()) {
        throw new ArgumentNullException(nameof(selectionTrios));
      }

      List<MultiMessageBoxItemData> mmbData = new List<MultiMessageBoxItemData>(selectionTrios.Count());
      foreach (CaptionDescriptionIcon selectionTrio in selectionTrios) {
        // A trio is rejected as soon as any of its three keywords is null or whitespace, so the
        // dialog is never built from partial entries.
        if (selectionTrio.HasAtLeastOneNullOrWhiteSpaceKeyword) {
          throw new ArgumentNullException(nameof(selectionTrio));
        }

        // Caption and description go through translation and the icon through the icon table, so
        // the trio must hold keywords, not display text.
        MultiMessageBoxItemData dataEntryToAdd = new MultiMessageBoxItemData(
          TranslationProvider[selectionTrio.CaptionKeyword],
          TranslationProvider[selectionTrio.DescriptionKeyword],
          ConfigBase.Icon[selectionTrio.IconKeyword],
          false,
          useIconColor);
        mmbData.Add(dataEntryToAdd);
      }

      return MultiMessageBox.Show(titleKeyword, descriptionKeyword, mmbData, ConverterService.GetConverter<PromptImage, MessageBoxImage>().Convert(icon));
    }

    /// <summary>
    /// Shows a message box dialog where the user can select his choice out of a list of selection trios.
    /// The given keywords will be used as title and description for the multimessagebox dialog.
    /// The IconColor given to the dialog will be taken from the first item in the selection list.
    /// If IconColor is unwanted, use <see cref="MultiMessageBox.Show(string, string, SourceType, List{MultiMessageBoxItemData}, MessageBoxImage, double)"/>
    /// </summary>
    /// <param name="title">The title text.</param>
    /// <param name="description">The description text.</param>
    /// <param name="selections">The selection trios.</param>
    /// <returns></returns>
    public int MultiMessageBoxShow(string title, string description, List<MultiMessageBoxItemData> selections) {
      // This overload takes ready-made items and text, does no validation and passes no icon.
      return MultiMessageBox.Show(title, description, selections);
    }

    public PromptResult ShowMessageBox(string messageBoxText, string caption, PromptOption button, PromptImage icon) {
      // The button and icon are converted to WPF types, shown, and the WPF result is converted
      // back so callers never handle WPF enums.
      return ConverterService.GetConverter<MessageBoxResult, PromptResult>().Convert(SolverenMessageBox.Show(messageBoxText, caption, ConverterService.GetConverter<PromptOption, MessageBoxButton>().Convert(button), ConverterService.GetConverter<PromptImage, MessageBoxImage>().Convert(icon)));
    }

    public PromptResult ShowMessageBox(string messageBoxText) {
      return ConverterService.GetConverter<MessageBoxResult, PromptResult>().Convert(SolverenMessageBox.Show(messageBoxText));
    }
  }
}
