using System.Windows.Data;
using System.Collections.Generic;
using System;
using System.Reflection;
using System.IO;
using System.Xml.Serialization;
using System.Resources;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection.Metadata;


namespace DentalConfig {
    [Serializable]
    public struct Translation {
        public string Culture;
        public string Keyword;
        public string Content;
    }

    /// <summary>
    /// Because it is an IValueConverter, a provider can serve directly as a binding converter.
    /// </summary>
    public interface ITranslationProvider : System.Windows.Data.IValueConverter {
        /// <summary>
        /// ref: translationIfExists must be assigned before the call.
        /// </summary>
        bool TryTranslate(string whatToTranslate, ref string translationIfExists);
        void Load(string filename);
        void Load(string filename, bool ignoreIncludes);
        void SerializeToFile(string filename);
        I18nProvider GetAddedTranslations(I18nProvider newProvider, bool ignoreEmptyTranslations = false);
        void LoadFromResource(string resourceKey, Assembly fromThisAssemblyInsteadOfEntryAssembly = null);
        void LoadFromStream(Stream stream);
        void LoadAdditionalFileWithoutOverwritingExistingKeywords(string filename, bool ignoreIncludes);
        /// <summary>
        /// params: callers may pass any number of candidates, including none.
        /// </summary>
        string GetBestTranslationOrLast(params string[] tryStringsToTranslate);
        bool SetTranslationKeyword(string keyword, string content, bool overwriteIfExists);
        void AddTranslationsManually(List<Translation> value);
        List<string> AllKeywordListInAnyOrder { get; }
        Dictionary<string, string> CultureNameForLanguageSetting { get; }
        string this[string index] { get; }
        string StringFormat(string keyword, params object[] args);
        string StringFormatInvariantCulture(string keyword, params object[] args);
    }
}
