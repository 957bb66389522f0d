/*
 * Translates between the app's prompt enums and the WPF message box enums: a prompt option to a
 * button set, a prompt image to an icon, and a WPF result back to a prompt result. Each direction
 * is a switch that throws ArgumentOutOfRangeException for any value it does not list, rather than
 * falling back to a default.
 */
using System;
using System.Windows;

namespace DentalConfig.Services.UI
{
    internal class PromptToWindowsConverter : 
        IConverter<PromptOption, MessageBoxButton>,
        IConverter<PromptImage, MessageBoxImage>,
        IConverter<MessageBoxResult, PromptResult>
    {
        /// <summary>
        /// WPF's MessageBoxResult defines only None, OK, Cancel, Yes and No, so the throw is
        /// reached only by values cast from other numbers.
        /// </summary>
        public PromptResult Convert(MessageBoxResult value)
        {
            return value switch
            {
                MessageBoxResult.None => PromptResult.None,
                MessageBoxResult.OK => PromptResult.Ok,
                MessageBoxResult.Cancel => PromptResult.Cancel,
                MessageBoxResult.Yes => PromptResult.Yes,
                MessageBoxResult.No => PromptResult.No,
                _ => throw new ArgumentOutOfRangeException(nameof(value), value, null)
            };
        }

        public MessageBoxImage Convert(PromptImage value)
        {
            // Several WPF icon names share one value (Error, Hand and Stop; Warning and
            // Exclamation; Information and Asterisk), so distinct prompt images can produce the
            // same displayed icon.
            return value switch
            {
                PromptImage.None => MessageBoxImage.None,
                PromptImage.Warning => MessageBoxImage.Warning,
                PromptImage.Asterisk => MessageBoxImage.Asterisk,
                PromptImage.Error => MessageBoxImage.Error,
                PromptImage.Exclamation => MessageBoxImage.Exclamation,
                PromptImage.Hand => MessageBoxImage.Hand,
                PromptImage.Information => MessageBoxImage.Information,
                PromptImage.Question => MessageBoxImage.Question,
                PromptImage.Stop => MessageBoxImage.Stop,
                _ => throw new ArgumentOutOfRangeException(nameof(value), value, null)
            };
        }

        public MessageBoxButton Convert(PromptOption value)
        {
            // Prompt options other than these four throw instead of falling back to OK.
            return value switch
            {
                PromptOption.OK => MessageBoxButton.OK,
                PromptOption.OKCancel => MessageBoxButton.OKCancel,
                PromptOption.YesNoCancel => MessageBoxButton.YesNoCancel,
                PromptOption.YesNo => MessageBoxButton.YesNo,
                _ => throw new ArgumentOutOfRangeException(nameof(value), value, null)
            };
        }
    }
}
