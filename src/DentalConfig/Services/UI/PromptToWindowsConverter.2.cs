/*
 * Translates the app's own prompt enums to WPF MessageBox enums and translates the dialog result
 * back, with one Convert overload per direction. Any value a switch does not list throws
 * ArgumentOutOfRangeException rather than falling back to a default.
 */
using System;
using System.Windows;

namespace DentalConfig.Services.UI;

internal class PromptToWindowsConverter
	: IConverter<PromptOption, MessageBoxButton>,
		IConverter<PromptImage, MessageBoxImage>,
		IConverter<MessageBoxResult, PromptResult>
{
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

	/// <summary>
	/// Several prompt images collapse onto the same WPF icon: Exclamation becomes Warning, Hand and
	/// Error both become Error, Information becomes Asterisk, and Stop becomes Hand, which WPF
	/// gives the same value as Error.
	/// </summary>
	public MessageBoxImage Convert(PromptImage value)
	{
		return value switch
		{
			PromptImage.None => MessageBoxImage.None,
			PromptImage.Warning => MessageBoxImage.Warning,
			PromptImage.Asterisk => MessageBoxImage.Asterisk,
			PromptImage.Error => MessageBoxImage.Error,
			PromptImage.Exclamation => MessageBoxImage.Warning,
			PromptImage.Hand => MessageBoxImage.Error,
			PromptImage.Information => MessageBoxImage.Asterisk,
			PromptImage.Question => MessageBoxImage.Question,
			PromptImage.Stop => MessageBoxImage.Hand,
			_ => throw new ArgumentOutOfRangeException(nameof(value), value, null)
		};
	}

	public MessageBoxButton Convert(PromptOption value)
	{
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
