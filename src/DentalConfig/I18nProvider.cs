/*
 * Keeps one language's translations in a keyword dictionary guarded by one lock, and fills it from
 * XML files with their includes, streams, resources or lists. These are merged either overwriting
 * or keeping existing keywords. Every lookup goes through TryTranslate, which follows empty-text
 * entries to their SourceKeyword. It also saves sorted translations, diffs two providers, maps
 * language names to culture names and renders FDI tooth numbers in a notation.
 */
using System.Windows.Data;
using System.Collections.Generic;
using System;
using System.Reflection;
using System.IO;
using System.Xml.Serialization;
using System.Resources;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection.Metadata;
using System.Globalization;
using System.Linq;


namespace DentalConfig {
    /// <summary>
    /// A translation file: the translations and the files it includes (paths relative to it).
    /// </summary>
    [Serializable]
    [welnodor.GenerateXmlSerializerInclude]
    public class TranslationContainer {
        /// <summary>
        /// Both lists start empty, so code can fill a new container without null checks.
        /// </summary>
        public List<Translation> Translations = new List<Translation>();
        /// <summary>
        /// Each include path is written as an IncludeFile element and is resolved against this
        /// file's folder.
        /// </summary>
        [XmlArrayItem("IncludeFile")]
        public List<string> IncludeFiles = new List<string>();
    }

    /// <summary>
    /// The translations of the active language, by keyword. A keyword without a translation is
    /// shown as it is. A translation with an empty text and a SourceKeyword takes the text of that
    /// keyword.
    /// </summary>
    public class I18nProvider : ITranslationProvider {
        /// <summary>
        /// Ordinal comparison, so "Save" and "save" are separate entries.
        /// </summary>
        private readonly Dictionary<string, Translation> _translations = new Dictionary<string, Translation>(StringComparer.Ordinal);
        /// <summary>
        /// Guards every read and write of _translations; another provider's lock is never taken
        /// while this one is held.
        /// </summary>
        private readonly object _lock = new object();

        public string this[string index] {
            get {
                // Null and empty keywords skip the lookup, and null comes back as "", so the
                // indexer never returns null.
                if (string.IsNullOrEmpty(index)) {
                    return index ?? "";
                }
                // An entry that has neither text nor a source keyword gives "" here, not the
                // keyword.
                return TryTranslate(index, out string translation) ? translation : index;
            }
        }

        /// <summary>
        /// Example: A (empty text, source B) and B ("Open") give "Open" for A.
        /// </summary>
        public bool TryTranslate(string whatToTranslate, out string translationIfExists) {
            translationIfExists = null;
            if (whatToTranslate == null) {
                return false;
            }
            lock (_lock) {
                var keyword = whatToTranslate;
                // a chain of source keywords ends after as many steps as there are translations
                for (int i = 0; i <= _translations.Count; i++) {
                    // A missing entry at any step, including the first, yields false.
                    if (!_translations.TryGetValue(keyword, out Translation translation)) {
                        return false;
                    }
                    // Ends on an entry with text, or on one with no SourceKeyword; the latter
                    // returns true with "".
                    if (!string.IsNullOrEmpty(translation.Text) || string.IsNullOrEmpty(translation.SourceKeyword)) {
                        translationIfExists = translation.Text ?? "";
                        return true;
                    }
                    keyword = translation.SourceKeyword;
                }
            }
            // Reached only when the chain loops: with A→B→A there are two translations, so three
            // steps are taken and then it returns false.
            return false;
        }

        /// <summary>
        /// Translates first, then formats with the user's culture, so numbers follow the locale.
        /// </summary>
        public string StringFormat(string keyword, params object[] args) {
            return Format(CultureInfo.CurrentCulture, keyword, args);
        }

        /// <summary>
        /// Invariant formatting, so 1.5 never becomes 1,5.
        /// </summary>
        public string StringFormatInvariantCulture(string keyword, params object[] args) {
            return Format(CultureInfo.InvariantCulture, keyword, args);
        }

        private string Format(CultureInfo culture, string keyword, object[] args) {
            var format = this[keyword];
            // Without arguments, the text is returned unformatted, so literal braces stay as
            // written.
            if (args == null || args.Length == 0) {
                return format;
            }
            try {
                // For example, "Saved {0} files" with 3 gives "Saved 3 files".
                return string.Format(culture, format, args);
            } catch (FormatException) {
                // a translation with broken placeholders still shows its text
                return format;
            }
        }

        public void Load(string filename) {
            Load(filename, false);
        }

        /// <summary>
        /// Each call starts a fresh visited set, so a file read by an earlier call is read again.
        /// </summary>
        public void Load(string filename, bool ignoreIncludes) {
            LoadFile(filename, ignoreIncludes, true, new HashSet<string>(StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Existing keywords are kept for this file and for all its includes, since the flag is
        /// passed down.
        /// </summary>
        public void LoadAdditionalFileWithoutOverwritingExistingKeywords(string filename, bool ignoreIncludes) {
            LoadFile(filename, ignoreIncludes, false, new HashSet<string>(StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The included files are read first, so the including file's own translations win.
        /// </summary>
        private void LoadFile(string filename, bool ignoreIncludes, bool overwriteExisting, HashSet<string> loadedFiles) {
            // Full paths are compared case-insensitively, so a file reached twice loads once,
            // which also ends include cycles.
            var fullName = Path.GetFullPath(filename);
            if (!loadedFiles.Add(fullName)) {
                return;
            }
            TranslationContainer container;
            // Nothing catches File.OpenRead, so a missing include stops the load after earlier
            // files were already merged.
            using (Stream stream = File.OpenRead(fullName)) {
                container = Deserialize(stream);
            }
            // ignoreIncludes applies only to the top file; nested loads pass false.
            if (!ignoreIncludes && container.IncludeFiles != null) {
                foreach (var include in container.IncludeFiles.Where(f => !string.IsNullOrWhiteSpace(f))) {
                    LoadFile(Path.Combine(Path.GetDirectoryName(fullName), include), false, overwriteExisting, loadedFiles);
                }
            }
            // With overwrite on, this file replaces its includes' entries; with it off, entries
            // from the includes are kept.
            Merge(container.Translations, overwriteExisting);
        }

        public void LoadFromStream(Stream stream) {
            // IncludeFiles are ignored for streams, and entries overwrite.
            Merge(Deserialize(stream).Translations, true);
        }

        public void LoadFromResource(string resourceKey, Assembly fromThisAssemblyInsteadOfEntryAssembly = null) {
            // GetEntryAssembly can return null when there is no managed entry point, so the
            // calling assembly is used then.
            var assembly = fromThisAssemblyInsteadOfEntryAssembly ?? Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
            // Exact name first; otherwise the first name ending in "." plus the key, ignoring
            // case, so "de.xml" finds "App.Lang.de.xml".
            var resourceName = assembly.GetManifestResourceNames().FirstOrDefault(n => n == resourceKey)
                ?? assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("." + resourceKey, StringComparison.OrdinalIgnoreCase));
            if (resourceName == null) {
                throw new FileNotFoundException("Translation resource " + resourceKey + " not found in " + assembly.GetName().Name);
            }
            using (var stream = assembly.GetManifestResourceStream(resourceName)) {
                LoadFromStream(stream);
            }
        }

        public void SerializeToFile(string filename) {
            var container = new TranslationContainer();
            lock (_lock) {
                // Sorted under the lock so the same set always saves identically, and the file is
                // written outside the lock.
                container.Translations.AddRange(_translations.Values.OrderBy(t => t.Keyword, StringComparer.Ordinal));
            }
            using (Stream stream = File.Create(filename)) {
                ConfigBase.GetXmlSerializer(typeof(TranslationContainer)).Serialize(stream, container);
            }
        }

        /// <summary>
        /// The translations of newProvider whose keywords this provider does not have.
        /// </summary>
        public I18nProvider GetAddedTranslations(I18nProvider newProvider, bool ignoreEmptyTranslations = false) {
            var added = new I18nProvider();
            if (newProvider == null) {
                return added;
            }
            List<Translation> candidates;
            // The other provider's lock is released before this one is taken, so the two are never
            // held together.
            lock (newProvider._lock) {
                candidates = newProvider._translations.Values.ToList();
            }
            lock (_lock) {
                candidates = candidates.Where(t => !_translations.ContainsKey(t.Keyword)).ToList();
            }
            if (ignoreEmptyTranslations) {
                // This also drops entries that rely only on a SourceKeyword.
                candidates = candidates.Where(t => !string.IsNullOrEmpty(t.Text)).ToList();
            }
            // Merge stores the same Translation objects, so the result shares them with
            // newProvider.
            added.Merge(candidates, true);
            return added;
        }

        /// <summary>
        /// The first candidate that has a non-empty translation, translated; else the last candidate.
        /// </summary>
        public string GetBestTranslationOrLast(params string[] tryStringsToTranslate) {
            if (tryStringsToTranslate == null || tryStringsToTranslate.Length == 0) {
                return "";
            }
            foreach (var candidate in tryStringsToTranslate) {
                // Empty translations are passed over. For example, with ("Tip.Save", "Save") where
                // only Save has "Speichern", that text is returned; if neither has one, "Save" is
                // returned as given.
                if (TryTranslate(candidate, out string translation) && !string.IsNullOrEmpty(translation)) {
                    return translation;
                }
            }
            return tryStringsToTranslate[tryStringsToTranslate.Length - 1];
        }

        public bool SetTranslationKeyword(string keyword, string content, bool overwriteIfExists) {
            // A null keyword is refused, and null content is stored as "".
            if (keyword == null) {
                return false;
            }
            lock (_lock) {
                // Returns false only for an existing keyword without overwrite; otherwise a new
                // Translation replaces any entry.
                if (!overwriteIfExists && _translations.ContainsKey(keyword)) {
                    return false;
                }
                _translations[keyword] = new Translation(keyword, content ?? "");
                return true;
            }
        }

        public void AddTranslationsManually(List<Translation> value) {
            // Overwrites; a null list and null entries are skipped.
            Merge(value, true);
        }

        public List<string> AllKeywordListInAnyOrder {
            get {
                lock (_lock) {
                    // Returns a copy, so callers cannot alter the dictionary.
                    return _translations.Keys.ToList();
                }
            }
        }

        Dictionary<string, string> ITranslationProvider.CultureNameForLanguageSetting {
            get {
                return CultureNameForLanguageSetting;
            }
        }

        private static TranslationContainer Deserialize(Stream stream) {
            // A null result becomes an empty container.
            return (TranslationContainer)ConfigBase.GetXmlSerializer(typeof(TranslationContainer)).Deserialize(stream) ?? new TranslationContainer();
        }

        private void Merge(IEnumerable<Translation> translations, bool overwriteExisting) {
            if (translations == null) {
                return;
            }
            lock (_lock) {
                foreach (var translation in translations) {
                    if (translation == null || translation.Keyword == null) {
                        continue;
                    }
                    // When a keyword repeats in one list, the last copy wins with overwrite and
                    // the first copy wins without it.
                    if (overwriteExisting || !_translations.ContainsKey(translation.Keyword)) {
                        _translations[translation.Keyword] = translation;
                    }
                }
            }
        }

        /// <summary>
        /// Binding use: a string value (or else the converter parameter) is taken as the keyword.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // A string value takes precedence over the parameter; if neither is a string, the
            // value is returned unchanged.
            var keyword = value as string ?? parameter as string;
            return keyword == null ? value : this[keyword];
        }

        /// <summary>
        /// The keyword whose translation is the value; the value itself when there is none.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            var text = value as string;
            if (text == null) {
                return value;
            }
            lock (_lock) {
                // A linear scan for exact text; when several keywords share it, the match depends
                // on dictionary order.
                return _translations.Values.FirstOrDefault(t => t.Text == text)?.Keyword ?? text;
            }
        }

        /// <summary>
        /// Built on first read without a lock, so two first reads may each build a map.
        /// </summary>
        private static Dictionary<string, string> _CultureNameForLanguageSetting;

        /// <summary>
        /// LanguageId settings are the English names of the languages ("english", "german", ...);
        /// each maps to the name of its neutral culture ("en", "de", ...).
        /// </summary>
        public static Dictionary<string, string> CultureNameForLanguageSetting {
            get {
                if (_CultureNameForLanguageSetting == null) {
                    // Case-insensitive, so "German" and "german" find the same name.
                    var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var culture in CultureInfo.GetCultures(CultureTypes.NeutralCultures)) {
                        // Skips the invariant culture, whose Name is empty, and keeps the first
                        // culture for a repeated English name.
                        if (!string.IsNullOrEmpty(culture.Name) && !map.ContainsKey(culture.EnglishName)) {
                            map[culture.EnglishName] = culture.Name;
                        }
                    }
                    _CultureNameForLanguageSetting = map;
                }
                return _CultureNameForLanguageSetting;
            }
        }

        /// <summary>
        /// The tooth's name in the notation of the settings, from its FDI number (11-48 permanent,
        /// 51-85 deciduous). Numbers outside these are shown as they are.
        /// </summary>
        public static string GetToothNumberForDisplay(int fdiNumber) {
            return GetToothNumberForDisplay(fdiNumber, ConfigBase.ApplicationSettings.DentalNotation);
        }

        public static string GetToothNumberForDisplay(int fdiNumber, DentalNotation notation) {
            // Example: 36 gives quadrant 3, position 6 (permanent), and 75 gives 7 and 5
            // (deciduous). Numbers such as 19, 59, 123 and negatives match neither and are
            // returned as digits.
            int quadrant = fdiNumber / 10;
            int position = fdiNumber % 10;
            bool deciduous = quadrant >= 5 && quadrant <= 8 && position >= 1 && position <= 5;
            bool permanent = quadrant >= 1 && quadrant <= 4 && position >= 1 && position <= 8;
            if (!deciduous && !permanent) {
                return fdiNumber.ToString(CultureInfo.InvariantCulture);
            }
            // quadrants: 1 upper right, 2 upper left, 3 lower left, 4 lower right (5-8 alike)
            int q = deciduous ? quadrant - 4 : quadrant;
            // Deciduous quadrants 5 to 8 become 1 to 4, and positions become A to E; for example,
            // 63 gives quadrant 2 and "C".
            string positionText = deciduous ? ((char)('A' + position - 1)).ToString() : position.ToString(CultureInfo.InvariantCulture);
            switch (notation) {
                case DentalNotation.UniversalNumberingSystem:
                    // Example: 55 gives index 0, A; 61 gives 5, F; 75 gives 10, K; 85 gives 19, T.
                    if (deciduous) {
                        // A (upper right second molar) to T (lower right second molar)
                        int index = q == 1 ? 5 - position : q == 2 ? 5 + position - 1 : q == 3 ? 14 - (position - 1) : 15 + position - 1;
                        return ((char)('A' + index)).ToString();
                    } else {
                        // 1 (upper right third molar) to 32 (lower right third molar)
                        int number = q == 1 ? 9 - position : q == 2 ? 8 + position : q == 3 ? 25 - position : 24 + position;
                        // Example: 18 gives 1, 21 gives 9, 38 gives 17, 48 gives 32.
                        return number.ToString(CultureInfo.InvariantCulture);
                    }
                case DentalNotation.Palmer:
                    // Example: 14 gives "4┘", 21 gives "└1", 53 gives "C┘".
                    return q == 1 ? positionText + "\u2518" : q == 2 ? "\u2514" + positionText : q == 3 ? "\u250C" + positionText : positionText + "\u2510";
                case DentalNotation.PalmerDigital:
                    // Example: 36 gives "LL6", and 85 gives "LRE".
                    return (q == 1 ? "UR" : q == 2 ? "UL" : q == 3 ? "LL" : "LR") + positionText;
                default:
                    // FDITwoDigit, and any other value, returns the plain number.
                    return fdiNumber.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
