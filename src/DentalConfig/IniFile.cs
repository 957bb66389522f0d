/*
 * Loads an INI-style text file into memory and offers lookups over it. Init reads the whole file
 * and runs one multiline regex over it. Each match, an optional [name] header followed by
 * key=value lines, becomes an IniSection holding IniEntry pairs. The parsed list stays null until
 * Init succeeds, and the lookup members return null in that state. Listing section names and
 * deleting a section go straight to the file through kernel32 profile functions, not through the
 * parsed list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace DentalConfig
{
    public class IniFile
    {
        #region parsing code

        /// <summary>
        /// Each match is one section: an optional [header] line whose text lands in the Section
        /// group, then one or more lines. For each line, Key captures the lazy text up to the first
        /// '=' and Value captures the rest of that line. A line starting with '[' stops the
        /// repetition, so the next match starts a new section. Text before any header gives a match
        /// with an empty Section. Example: the lines [A], x = 1 and y=2 give Section "A" with keys
        /// "x " and "y" and values " 1" and "2". Surrounding spaces are kept.
        /// </summary>
        static readonly string pattern = @"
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

        #endregion

        #region Fields

        /// <summary>
        /// Path given to the constructor; both the text read in Init and every kernel32 call use
        /// it.
        /// </summary>
        string m_iniFile;
        /// <summary>
        /// Full text of the file as read by the last Init that got past the read.
        /// </summary>
        string m_fileContent;
        bool m_isInitialized;
        /// <summary>
        /// Null until a successful Init; Sections, DefaultSection and GetSections return null while
        /// it is.
        /// </summary>
        List<IniSection> m_sections;

        #endregion

        #region Exports

        [System.Runtime.InteropServices.DllImport("kernel32", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        static extern int GetPrivateProfileSectionNames(byte[] lpszReturnBuffer, int nSize, string lpFileName);

        [System.Runtime.InteropServices.DllImport("kernel32", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        static extern int WritePrivateProfileString(string lpApplicationName, string lpKeyName, string lpString, string lpFileName);

        [System.Runtime.InteropServices.DllImport("kernel32", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        static extern int WritePrivateProfileSection(string lpAppName, string lpString, string lpFileName);

        #endregion

        #region Constants

        /// <summary>
        /// Size in bytes of the buffer handed to GetPrivateProfileSectionNames; the whole list of
        /// names has to fit in it.
        /// </summary>
        const int MAX_BUFFER = 32768;

        #endregion

        #region Constructors Destructors

        public IniFile(string fileName)
        {
            m_iniFile = fileName;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns true and fills Sections when the file is read and parsed. On any exception it
        /// returns false with the exception in error, and the previous sections list is left as it
        /// was.
        /// </summary>
        public bool Init(out Exception error)
        {
            error = null;
            try
            {
                m_fileContent = Utils.FileUtil.ReadAllText(m_iniFile);

                // Key and Value captures of one match are numbered by position and joined on that
                // index, so the n-th key pairs with the n-th value. Each repetition of the line
                // group captures one of each.
                m_sections = (from Match m in (Regex.Matches(m_fileContent, pattern, RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace)).Cast<Match>()
                              select new IniSection(m.Groups["Section"].Value,
                                  (from cpKey in m.Groups["Key"].Captures.Cast<Capture>().Select((Capture a, int i) => new { Value = a.Value, i })
                                   join cpValue in m.Groups["Value"].Captures.Cast<Capture>().Select((Capture b, int i) => new { Value = b.Value, i }) on cpKey.i equals cpValue.i
                                   select new IniEntry(cpKey.Value, cpValue.Value))
                                  )).ToList();


                m_isInitialized = true;
            }
            catch (Exception ex)
            {
                error = ex;
                m_isInitialized = false;
            }

            return m_isInitialized;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Asks Windows for the section names straight from the file on disk, so the result
        /// reflects the current file rather than the parsed Sections. The API fills the buffer with
        /// names, each ending in a zero byte. Trimming the zeros and splitting on them yields the
        /// names, decoded as ASCII. Any exception gives null.
        /// </summary>
        public string[] SectionNames
        {
            get
            {
                try
                {
                    byte[] buffer = new byte[MAX_BUFFER];
                    GetPrivateProfileSectionNames(buffer, MAX_BUFFER, m_iniFile);
                    return Encoding.ASCII.GetString(buffer).Trim('\0').Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                }
                catch
                {
                }

                return null;
            }
        }

        public List<IniSection> Sections
        {
            get { return m_sections; }
        }

        /// <summary>
        /// The section built from lines before any [header]; its Name is empty because the Section
        /// group took no part in that match.
        /// </summary>
        public IniSection DefaultSection
        {
            get
            {
                if (m_sections == null) return null;
                return m_sections.FirstOrDefault(a => string.IsNullOrEmpty(a.Name));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The pattern is compiled on each call and matched unanchored against section names, so
        /// "Tooth" also selects "UpperTooth".
        /// </summary>
        public List<IniSection> GetSections(string searchPattern)
        {
            if (m_sections == null) return null;

            Regex pat = new Regex(searchPattern);
            return GetSections(pat);
        }

        public List<IniSection> GetSections(Regex searchPattern)
        {
            if (m_sections == null) return null;
            // An empty list means no name matched, while null means Init has not succeeded.
            return m_sections.Where(a => searchPattern.IsMatch(a.Name)).ToList();
        }

        public bool DeleteSection(string section)
        {
            // True when the kernel32 call returns nonzero. The parsed Sections list is not changed
            // by this call.
            return WritePrivateProfileSection(section, null, m_iniFile) != 0;
        }

        #endregion
    }

    /// <summary>
    /// A named section that is itself the list of its entries, so keys may repeat and the order
    /// follows the file.
    /// </summary>
    public class IniSection : List<IniEntry>
    {
        #region Public Properties

        public string Name { get; set; }

        #endregion

        #region Constructors

        /// <param name="name">Name of the section.</param>
        public IniSection(string name)
        {
            this.Name = name;
        }

        /// <param name="name">Name of the section.</param>
        /// <param name="entries">Key Value pairs</param>
        public IniSection(string name, IEnumerable<IniEntry> entries)
        {
            this.Name = name;
            // AddRange runs the deferred join built in Init, so the entries are produced here,
            // still inside Init's try block.
            this.AddRange(entries);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Value of the first entry whose key equals s exactly, compared case-sensitively, or null
        /// when no entry has that key.
        /// </summary>
        public string this[string s]
        {
            get
            {
                if (this.Count == 0)
                {
                    return null;
                }

                var entry = this.Where(a => a.Key.Equals(s)).FirstOrDefault();
                if (entry == null)
                {
                    return null;
                }

                return entry.Value;
            }
        }

        /// <summary>
        /// Works like the single-key indexer but skips the first 'from' entries, which lets a
        /// caller step through repeated keys. With entries a=1, b=2, a=3, this["a", 1] skips a=1
        /// and returns "3".
        /// </summary>
        public string this[string s, int from]
        {
            get
            {
                // A start at or past the end leaves nothing to search.
                if ((this.Count == 0) || (from >= this.Count))
                    return null;
                var entry = this.Skip(from).Where(a => a.Key.Equals(s)).FirstOrDefault();
                if (entry == null)
                {
                    return null;
                }
                return entry.Value;
            }
        }

        /// <param name="key">Key to search object</param>
        /// <returns>List of all Values of the key objects</returns>
        public List<string> GetValues(string key)
        {
            if (key == null)
                throw new ArgumentNullException("arg cannot be null");

            // Collects every value of the key in file order; the result is an empty list when the
            // key is absent.
            var values = from a in this
                    where a.Key.Equals(key)
                    select a.Value;

            return values.ToList();
        }

        /// <summary>
        /// Search by key and value
        /// </summary>
        /// <returns>Return -1 if nothing is found</returns>
        public int GetIndexOf(string key, string value)
        {
            // Zero-based position of the first entry whose key and value both match with ordinal
            // string equality.
            int indx = -1;
            int i = 0;
            foreach (IniEntry e in this)
            {
                if (e.Key == key && e.Value == value)
                {
                    indx = i;
                    break;
                }
                i++;
            }

            return indx;
        }

        #endregion
    }

    /// <summary>
    /// One key=value pair; the key and value keep any surrounding spaces the parser captured.
    /// </summary>
    public class IniEntry
    {
        #region Constructors

        public IniEntry(string key, string value)
        {
            this.Key = key;
            this.Value = value;
        }

        #endregion

        #region Properites

        public string Key { get; set; }

        public string Value { get; set; }

        #endregion

        #region Overrides

        /// <summary>
        /// Rebuilds the line form, so an entry parsed from x=1 prints back as x=1.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}={1}", Key, Value);
        }

        #endregion
    }
}
