/*
 * Loads an INI-style text file into named sections of key/value entries and answers lookups on
 * them. Init reads the whole file once and parses it with a multiline regex. Sections,
 * DefaultSection and GetSections only read that parsed list, so they give null until Init has
 * parsed the file. SectionNames and DeleteSection instead call the Win32 private-profile functions
 * on the file path, so they act on the file on disk, and a deletion does not show in Sections
 * until Init runs again. IniSection is a list of IniEntry pairs that keeps file order and allows
 * repeated keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using DentalConfig.Utils;

namespace DentalConfig
{
    public class IniFile
    {
        /// <summary>
        /// Path used both by FileUtil.ReadAllText in Init and by every Win32 call.
        /// </summary>
        private string m_iniFile;
        private string m_fileContent;
        private bool m_isInitialized;

        private List<IniSection> m_sections;

        /// <summary>
        /// Size in bytes of the buffer SectionNames hands to GetPrivateProfileSectionNames.
        /// </summary>
        private const int MAX_BUFFER = 32768;

        /// <summary>
        /// One match is an optional [Section] header followed by one or more Key=Value lines. Key
        /// and Value are repeated groups, so a match holds all pairs of one section as two parallel
        /// capture lists. Pairs before the first header form a match whose Section group is empty.
        /// </summary>
        private static readonly string pattern = @"
                                ^                           # Beginning of the line
                                (((?:\[)                     # Section Start (optional)
                                 (?<Section>[^\]]*)         # Actual Section text into Section Group
                                 (?:\]))?                     # Section End then EOL/EOB (optional)
                                 (?:[\r\n]{0,}|\Z))         # Match but don't capture the CRLF or EOB
                                 (                          # Begin capture groups (Key Value Pairs)
                                   (?!\[)                    # Stop capture groups if a [ is found; new section
                                   (?<Key>[^=]*?)            # Any text before the =, matched few as possible
                                   (?:=)                     # Get the = now
                                   (?<Value>[^\r\n]*)        # Get everything that is not an Line Changes
                                   (?:[\r\n]{0,4})           # MBDC \r\n
                                  )+                        # End Capture groups";

        #region Init
        [DllImport("kernel32", CharSet = CharSet.Ansi)]
        private static extern int GetPrivateProfileSectionNames(byte[] lpszReturnBuffer, int nSize,
            string lpFileName);

        [DllImport("kernel32", CharSet = CharSet.Ansi)]
        private static extern int WritePrivateProfileString(string lpApplicationName, string lpKeyName,
            string lpString, string lpFileName);

        [DllImport("kernel32", CharSet = CharSet.Ansi)]
        private static extern int WritePrivateProfileSection(string lpAppName, string lpString, string lpFileName);

        public IniFile(string fileName)
        {
            this.m_iniFile = fileName;
        }

        public bool Init(out Exception error)
        {
            error = null;

            try
            {
                m_fileContent = FileUtil.ReadAllText(m_iniFile);

                // Key and Value captures are numbered in order and joined on that number, so the
                // n-th key pairs with the n-th value, and each match becomes one IniSection.
                // Example: "[A]\nx=1\ny=2" gives section A with entries x=1 and y=2.
                m_sections = Regex.Matches(m_fileContent, pattern, RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace).Cast<Match>()
                    .Select(m => new IniSection(m.Groups["Section"].Value, m.Groups["Key"].Captures.Cast<Capture>()
                            .Select((a, i) => new { Value = a.Value, i }).Join(
                                m.Groups["Value"].Captures.Cast<Capture>()
                                    .Select((b, i) => new { Value = b.Value, i }), cpKey => cpKey.i, cpValue => cpValue.i,
                                (cpKey, cpValue) => new IniEntry(cpKey.Value, cpValue.Value)).ToList()))
                    .ToList();
                m_isInitialized = true;
            }
            catch (Exception ex)
            {
                // On failure the exception is handed back and the instance is marked
                // uninitialized; m_sections keeps whatever it held before, since it is only
                // assigned after parsing succeeds.
                error = ex;
                m_isInitialized = false;
            }

            return m_isInitialized;
        }

        public string[] SectionNames
        {
            get
            {
                try
                {
                    var buff = new byte[MAX_BUFFER];
                    GetPrivateProfileSectionNames(buff, MAX_BUFFER, m_iniFile);
                    // The buffer comes back as names separated by NUL bytes. Trimming the trailing
                    // NULs and splitting on '\0' (the single default char of new char[1]) yields
                    // the names, and empty entries are dropped.
                    return Encoding.ASCII.GetString(buff).Trim('\0')
                        .Split(new char[1], StringSplitOptions.RemoveEmptyEntries);
                }
                catch
                {
                }

                // Any exception yields null rather than an empty array.
                return null;
            }
        }
        #endregion


        public List<IniSection> Sections => m_sections;

        /// <summary>
        /// The section holding entries that come before any [header]; null when there is none or
        /// the file has not been parsed.
        /// </summary>
        public IniSection DefaultSection => m_sections?.FirstOrDefault(a => string.IsNullOrEmpty(a.Name));


        #region Access data
        public List<IniSection> GetSections(string searchPattern)
        {
            if (m_sections == null)
            {
                return null;
            }

            // The pattern is compiled on every call, and IsMatch finds it anywhere in the name, so
            // anchor with ^ and $ to match whole names.
            var regex = new Regex(searchPattern);
            return GetSections(regex);
        }

        public List<IniSection> GetSections(Regex searchPattern)
        {
            if (m_sections == null)
            {
                return null;
            }

            return m_sections.Where(a => searchPattern.IsMatch(a.Name)).ToList();
        }
        #endregion


        #region Delete data

        public bool DeleteSection(string section)
        {
            // True when the Win32 call reports success (nonzero); the parsed Sections list is left
            // as it was.
            return WritePrivateProfileSection(section, null, m_iniFile) != 0;
        }
        #endregion
    }

    /// <summary>
    /// Ordered entries under one name, with an empty name for the default section. Duplicate keys
    /// are kept, which is why the lookups below take a start index or return all values.
    /// </summary>
    public class IniSection : List<IniEntry>
    {
        #region Init

        public string Name { get; set; }

        public IniSection(string name)
        {
            Name = name;
        }

        public IniSection(string name, IEnumerable<IniEntry> entries)
        {
            Name = name;
            AddRange(entries);
        }

        #endregion

        #region Access data

        /// <summary>
        /// Both indexers compare keys with case-sensitive string.Equals and return the value of the
        /// first hit, or null. The second one skips the first 'from' entries, so passing the
        /// position after a hit finds the next entry with the same key; a from at or past Count
        /// gives null.
        /// </summary>
        public string this[string s] => Count == 0 ? null : (this.FirstOrDefault(a => a.Key.Equals(s)))?.Value;
        public string this[string s, int from] => Count == 0 || from >= Count
            ? null
            : (this.Skip(from).FirstOrDefault(a => a.Key.Equals(s)))?.Value;

        public List<string> GetValues(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("arg cannot be null");
            }

            // All values for the key in file order; an empty list when the key is absent.
            return (from a in this where a.Key.Equals(key) select a.Value).ToList();
        }

        /// <summary>
        /// Zero-based position of the first entry whose key and value both equal the arguments, or
        /// -1 when none does.
        /// </summary>
        public int GetIndexOf(string key, string value)
        {
            int retVal = -1;
            int counter = 0;
            foreach (var entry in this)
            {
                if (entry.Key == key && entry.Value == value)
                {
                    return counter;
                }

                counter++;
            }

            return retVal;
        }

        #endregion
    }

    public class IniEntry
    {
        #region Init

        public string Key { get; set; }

        public string Value { get; set; }

        public IniEntry(string key, string value)
        {
            Key = key;
            Value = value;
        }

        /// <summary>
        /// Renders the entry in file syntax, e.g. key Port with value 80 gives Port=80.
        /// </summary>
        public override string ToString()
        {
            return Key + "=" + Value;
        }

        #endregion
    }
}
