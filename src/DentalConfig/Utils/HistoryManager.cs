/*
 * Keeps a most-recent-first list of strings that persists as values of one registry key. The
 * constructor reads every value name under the location, sorts the names in natural order so that
 * HE2 precedes HE10, and loads the values in that order. Add changes only the in-memory list,
 * under a per-instance lock. Save clears the key and rewrites the list as HE1..HEn, which the
 * natural sort restores on the next load. Create always builds a new instance that rereads the
 * registry.
 */
#pragma warning disable IDE0079 // Entferne unnötige Unterdrückung
#pragma warning disable CA1715 // Identifiers should have correct prefix 
#pragma warning disable CS1570
#pragma warning disable CS1573
#pragma warning disable CS1591
#pragma warning disable CS1584
#pragma warning disable CS1658
#pragma warning disable CS1710
#pragma warning disable CA1062 // Externally visible method must validate parameters of a reference type before using them
#pragma warning disable format
#pragma warning disable IDE0050 // Convert to tuple
#pragma warning disable IDE0270 // Null-Prüfung vereinfachen

using System.Linq;

namespace DentalConfig.Utils
{
    /// <summary>
    /// keeps a history of entries in the registry
    /// </summary>
    public class HistoryManager
    {
        static object _creationLock = new object();

        static IDictionary<string, HistoryManager> _cache = new Dictionary<string, HistoryManager>(StringComparer.InvariantCultureIgnoreCase);

        private string _location;
        private int _historySize;
        private RegistryEditorBase _regEditor;
        /// <summary>
        /// This is a read-only wrapper over the live list, not a snapshot, so it reflects later Add
        /// calls.
        /// </summary>
        public IEnumerable<string> HistoryEntries
        {
            get { return _history.AsReadOnly(); }
        }
        private List<string> _history = new List<string>();

        private object _lock = new object();

        //load from registry
        private HistoryManager(string location, uint historySize)
        {
            _location = location;
            _historySize = (int)historySize;
            _regEditor = new RegistryEditorBase(_location);
            // A null result, such as when the key cannot be read, leaves the history empty.
            string[] vNames = _regEditor.GetValueNames();
            if (vNames != null)
            {
                // The values are ordered by their names, not their contents. Save numbers them
                // HE1, HE2, … so that HE10 sorts after HE9 rather than after HE1.
                IDictionary<string, string> sorted = new SortedDictionary<string, string>(new NaturalStringComparer());
                //load into sortedDictionary. Sorting happens automatically with the Natural String Sorter
                foreach (string vName in vNames)
                {
                    // A value that cannot be read as a string is loaded as an empty entry.
                    string value = _regEditor.GetString(vName, "");
                    sorted.Add(vName, value);
                }

                //Take over from sortedDictionary to history list
                _history.AddRange(sorted.Values);
            }
        }

        public static HistoryManager Create(string location, uint historySize) //loads from registry for location
        {
            return new HistoryManager(location, historySize);
        }

        /// <summary>
        /// in memory adding, does not save.
        /// </summary>
        public void Add(string entry2Add)
        {
            lock (_lock)
            {
                string removeMe;
                // Duplicates are matched case-insensitively and removed, so re-adding an entry
                // moves it to the front with the new casing.
                if ((removeMe = _history.FirstOrDefault(he => { return he.Equals(entry2Add, StringComparison.InvariantCultureIgnoreCase); })) != null)
                {
                    _history.Remove(removeMe); //removes duplicates
                }

                // With a history size of 0, nothing is inserted, but a matching entry has still
                // been removed above.
                if (_historySize > 0)
                {
                    // Entries are trimmed from the end until one slot is free. For example, with
                    // size 3 and [a,b,c], adding d removes index 2, giving [a,b], and the insert
                    // then gives [d,a,b].
                    while (_history.Count >= _historySize)
                    { //reduce size
                        _history.RemoveAt(_historySize - 1);
                    }

                    _history.Insert(0, entry2Add);
                }
            }
        }

        public void Save()
        {
            lock (_lock)
            {
                // The key is cleared first so that entries dropped from the list do not survive as
                // stale values with higher numbers.
                _regEditor.ClearKey(_location);
                // Numbering starts at 1 and follows list order, so HE1 is always the most recent
                // entry.
                int i = 1;
                foreach (string cur in _history)
                {
                    _regEditor.SetString("HE" + (i).ToString(), cur);
                    i++;
                }
            }
        }
    }

    /// <summary>
    /// A IComparer to sort strings containing numbers alphanumerically.
    /// </summary>
    /// <example>1, 2, 100 instead of 1, 100, 2</example>
    public sealed class NaturalStringComparer : IComparer<string>
    {
        /// <summary>
        /// Compare method to sort strings containing numbers alphanumerically.
        /// </summary>
        public int Compare(string a, string b)
        {
            // The comparison is delegated to the Windows StrCmpLogicalW function, which compares
            // runs of digits by numeric value and ignores case.
            return SafeNativeMethods.StrCmpLogicalW(a, b);
        }
    }
}

#pragma warning restore IDE0270 // Null-Prüfung vereinfachen
#pragma warning restore IDE0050 // Convert to tuple
#pragma warning restore format
#pragma warning restore CA1062 // Externally visible method must validate parameters of a reference type before using them
#pragma warning restore CS1710 // Der Bezeichner "XYZ " wird für eine XML-Kommentarliste mehr als einmal angegeben.
#pragma warning restore CS1658 // Warnung auch bei den folgenden Fehlern: {1}: {0}
#pragma warning restore CS1584 // SYNTAXFEHLER IN XML-VERWEIS
#pragma warning restore CS1591 // Der im XML-Kommentar für "XYZ" fehlende Typ "XYZ" oder der aufgelöste Typparameter "XYZ"
#pragma warning restore CS1573 // Für den Parameter "XYZ" ist in der XML-Kommentarsyntax kein passender Parameter vorhanden.
#pragma warning restore CS1570 //  XML-Kommentar weist Fehler vom XML-Format auf: "XYZ"
#pragma warning restore IDE0079 // Entferne unnötige Unterdrückung
#pragma warning restore CA1715 // Identifiers should have correct prefix 
