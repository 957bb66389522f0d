using welnodor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

namespace DentalConfig
{
  /// <summary>Interface, which defines all languageservice functionalities.</summary>
  /// <remarks>The translationprovider can be used to support I18n for a developed userinterface,and is autoloaded on startup time in CAD, NestingControl, DB and SolverenViewer3D.</remarks>
  public interface ITranslationProvider 
    : IValueConverter
   {
    /// <summary>Direct access to translationstrings via its key (the indexer).</summary>
    /// <param name="index">Key</param>
    /// <returns>Value, which is the translationstring for current active language.</returns>
    String this [String index] { get; }
    /// <summary>First, searches the string for translation. Second, formats the given arguments into the translation string. Uses the current thread culture to format argument, which means '{0:0.2}' as argument '1.23456' in the culture of 'de-DE' string will be output as '1,23'.</summary>
    /// <param name="keyword">translation key of regular expression</param>
    /// <param name="args">list of arguments</param>
    /// <returns>translated formatted string</returns>
    String StringFormat (String keyword, params object[] args);

    /// <summary>
    /// Like StringFormat, but arguments use the invariant culture, so '{0:0.00}' with 1.23456 gives
    /// '1.23' in every culture, including de-DE.
    /// </summary>
    String StringFormatInvariantCulture (String keyword, params Object[] args);

    /// <summary>
    /// False, with translationIfExists null, when the keyword has no translation.
    /// </summary>
    bool TryTranslate (string whatToTranslate, out string translationIfExists);

    void Load (String filename);

    void Load (String filename, Boolean ignoreIncludes);

    void SerializeToFile (String filename);

    I18nProvider GetAddedTranslations (I18nProvider newProvider, Boolean ignoreEmptyTranslations = false);

    void LoadFromResource (String resourceKey, Assembly fromThisAssemblyInsteadOfEntryAssembly = null);

    void LoadFromStream (Stream stream);

    /// <summary>
    /// Unlike Load, keywords that already exist win over those in the added file.
    /// </summary>
    void LoadAdditionalFileWithoutOverwritingExistingKeywords (String filename, Boolean ignoreIncludes);

    String GetBestTranslationOrLast (params String[] tryStringsToTranslate);

    /// <summary>
    /// With overwriteIfExists false, an existing keyword keeps its content.
    /// </summary>
    Boolean SetTranslationKeyword (String keyword, String content, Boolean overwriteIfExists);

    void AddTranslationsManually (List<Translation> value);

    /// <summary>
    /// The order is not guaranteed, as the name states, so sort the list before comparing or
    /// displaying it.
    /// </summary>
    List<String> AllKeywordListInAnyOrder { get; }

    /// <summary>
    /// Culture name (e.g. "de") for a LanguageId setting (e.g. "german").
    /// </summary>
    Dictionary<String, String> CultureNameForLanguageSetting { get; }
  }
}
