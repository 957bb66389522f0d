/*
 * Keeps a most-recent-first list of strings stored as values of one registry key through
 * RegistryEditorBase. The private constructor loads the existing values, ordered by natural
 * comparison of their names. Add moves or inserts an entry at the front under a lock and trims the
 * list to the size limit. Save writes the list back as HE1, HE2 and so on, which the natural
 * ordering reads back in the same order.
 */
using System.Collections.Generic;
using System.Linq;
using System;


namespace DentalConfig.Utils
{
    public class HistoryManager
    {
        private static object _creationLock = new object();
        private static IDictionary<string, HistoryManager> _cache = new Dictionary<string, HistoryManager>(StringComparer.InvariantCultureIgnoreCase);
        private List<string> _history = new List<string>();
        private object _lock = new object();

        private string _location;
        private int _historySize;

        private RegistryEditorBase _regEditor;
        
        /// <summary>
        /// Each call builds a new instance that reads the registry again; instances keep separate
        /// lists.
        /// </summary>
        public static HistoryManager Create(string location, uint historySize)
        {
            return new HistoryManager(location, historySize);
        }

        private HistoryManager(string location, uint historySize)
        {
            _location = location;
            _historySize = (int)historySize;
            _regEditor = new RegistryEditorBase(_location);
            var names = _regEditor.GetValueNames();
            if (names != null)
            {
                // Natural ordering puts HE2 before HE10, which an ordinal comparison would
                // reverse; each value's text is read with an empty-string default.
                IDictionary<string, string> histDict = new SortedDictionary<string, string>(new NaturalStringComparer());
                foreach (var name in names)
                {
                    var val = _regEditor.GetString(name, "");
                    histDict.Add(name, val);
                }
                _history.AddRange(histDict.Values);
            }
        }

        public IEnumerable<string> HistoryEntries => _history.AsReadOnly();

        public void Add(string entry2Add)
        {
            lock (_lock)
            {
                string item;
                // A case-insensitive match is removed first, so re-adding "Foo" when "foo" exists
                // moves it to the front with the new casing.
                if ((item = _history.FirstOrDefault(he => he.Equals(entry2Add, StringComparison.InvariantCultureIgnoreCase))) != null)
                {
                    _history.Remove(item);
                }

                // With a limit of 0 nothing is inserted, though a matching entry has already been
                // removed above.
                if (_historySize > 0)
                {
                    // Example: with limit 3 and list [a, b, c], Add(d) removes index 2 to give [a,
                    // b], then inserts d first to give [d, a, b].
                    while (_history.Count >= _historySize)
                    {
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
                _regEditor.ClearKey(_location);
                int ordinal = 1;
                foreach (var entry in _history)
                {
                    _regEditor.SetString($"HE{ordinal}", entry);
                    ordinal += 1;
                }
            }
        }
    }

    public sealed class NaturalStringComparer : IComparer<string>
    {
        /// <summary>
        /// Delegates to the Windows StrCmpLogicalW comparison, which compares runs of digits as
        /// numbers.
        /// </summary>
        public int Compare(string a, string b)
        {
            return SafeNativeMethods.StrCmpLogicalW(a, b);
        }
    }
}
