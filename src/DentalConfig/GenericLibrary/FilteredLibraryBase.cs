/*
 * Keeps a per-level selection array for a generic library and derives from it the values offered
 * on each level, the selected entry and the selected objects. The level setters, SelectedObject,
 * stepping and the identifier methods all go through ApplySelection, which builds a new array,
 * offers it to SelectionChanged handlers and then commits it. Edits that callers make directly to
 * SelectedObjects go through SelectedObjectsCollectionChanged instead, and the
 * _updatingSelectedObjects flag keeps the two paths from re-entering each other. Subclasses supply
 * only the number of levels and what an entry holds on each.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using DentalConfig.GenericLibrary;

namespace DentalConfig.DatabaseAccess
{
    /// <summary>
    /// Filters the entries of a library level by level: level 0 is the library name, level 1 the
    /// type, level 2 the subtype, down to <see cref="MaxLevel"/>. Each entry tells its value on a
    /// level through <see cref="DisplayInformationOfLevel"/>. Every change of the selection first
    /// raises SelectionChanged (a handler may cancel it), then PropertyChanged, then
    /// SelectionChangedAndEventsProcessed. An identifier is the keywords of an entry's levels
    /// joined by '_', unless the library itself resolves it.
    /// </summary>
    public abstract class FilteredLibraryBase<T> : IFilteredLibrary, INotifyPropertyChanged where T : class
    {
        private const string IdentifierSeparator = "_";

        /// <summary>
        /// Holds MaxLevel + 1 slots, one for each level from 0 to MaxLevel, where null means the
        /// level is unselected. Each change assigns a new array here rather than writing into this
        /// one.
        /// </summary>
        private KeywordAndDisplayInformation?[] _selection;
        private readonly ObservableCollection<object> _selectedObjects = new ObservableCollection<object>();
        /// <summary>
        /// Set while ApplySelection rewrites _selectedObjects, so that the collection handler does
        /// not derive a second selection from the entry ApplySelection has just added.
        /// </summary>
        private bool _updatingSelectedObjects;
        private bool _isMixedSelection;
        private bool _selectedNonExistingValues;

        protected FilteredLibraryBase(IGenericLibrary<T> libraryToFilter, int maxLevel)
        {
            Library = libraryToFilter;
            MaxLevel = maxLevel;
            // A MaxLevel of 2 gives three slots: library, type and subtype.
            _selection = new KeywordAndDisplayInformation?[maxLevel + 1];
            // This handler catches the edits that callers make through SelectedObjects.
            _selectedObjects.CollectionChanged += SelectedObjectsCollectionChanged;
            if (libraryToFilter != null)
            {
                // A change in the library raises PropertyChanged with a null name, which tells
                // bindings that every property may have changed, so the value lists are read
                // again.
                libraryToFilter.PropertyChanged += (s, e) => RaisePropertyChanged(null);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<IFilteredLibraryEventArgs> SelectionChanged;

        public event EventHandler<IFilteredLibraryEventArgs> SelectionChangedAndEventsProcessed;

        protected int MaxLevel { get; }

        protected IGenericLibrary<T> Library { get; }

        /// <summary>
        /// The value of an entry on a level; null when the entry has none there.
        /// </summary>
        protected abstract KeywordAndDisplayInformation? DisplayInformationOfLevel(T s, int level);

        public IGenericLibraryBase LibraryToFilter => Library;

        public Type LibraryObjectType => typeof(T);

        /// <summary>
        /// A null library reads as empty, so every query below also works without one.
        /// </summary>
        private IEnumerable<T> Entries => Library?.Entries ?? Enumerable.Empty<T>();

        public IEnumerable<KeywordAndDisplayInformation> LibraryNames => ValuesOfLevel(0);

        public IEnumerable<KeywordAndDisplayInformation> CurrentTypes => ValuesOfLevel(1);

        public IEnumerable<KeywordAndDisplayInformation> CurrentSubtypes => ValuesOfLevel(2);

        public KeywordAndDisplayInformation? SelectedLibrary
        {
            get => SelectionOfLevel(0);
            set => SelectLevel(0, value);
        }

        public KeywordAndDisplayInformation? SelectedType
        {
            get => SelectionOfLevel(1);
            set => SelectLevel(1, value);
        }

        public KeywordAndDisplayInformation? SelectedSubType
        {
            get => SelectionOfLevel(2);
            set => SelectLevel(2, value);
        }

        public bool IsMixedSelection
        {
            get => _isMixedSelection;
            // ApplySelection and the collection handler set _isMixedSelection directly, bypassing
            // this setter.
            set { _isMixedSelection = value; RaisePropertyChanged(nameof(IsMixedSelection)); }
        }

        public bool SelectedNonExistingValues => _selectedNonExistingValues;

        /// <summary>
        /// The first of <see cref="SelectedObjects"/>, or null.
        /// </summary>
        public object SelectedObject
        {
            get => _selectedObjects.FirstOrDefault();
            set
            {
                // Any value that is not a T, null included, clears every level and selects
                // nothing. A T selects all of its levels, and the library is not checked for
                // holding it.
                T entry = value as T;
                ApplySelection(entry == null ? new KeywordAndDisplayInformation?[MaxLevel + 1] : LevelsOf(entry), entry);
            }
        }

        public IList<object> SelectedObjects => _selectedObjects;

        public void SelectNext(int numLevelsSelectedFromCode = 0, int numLevelsUserSelectable = -1)
        {
            Step(+1, numLevelsSelectedFromCode, numLevelsUserSelectable);
        }

        public void SelectPrevious(int numLevelsSelectedFromCode = 0, int numLevelsUserSelectable = -1)
        {
            Step(-1, numLevelsSelectedFromCode, numLevelsUserSelectable);
        }

        public void SelectBasedOnIdentifier(string identifier)
        {
            T entry = FindByIdentifier(identifier);
            if (entry == null)
            {
                // The selection is cleared first and the flag is set afterwards, because
                // ApplySelection resets the flag. A null or empty identifier clears the selection
                // without setting the flag.
                ApplySelection(new KeywordAndDisplayInformation?[MaxLevel + 1], null);
                _selectedNonExistingValues = !string.IsNullOrEmpty(identifier);
                RaisePropertyChanged(nameof(SelectedNonExistingValues));
                return;
            }
            SelectedObject = entry;
        }

        public void SelectPreviousLibraryLevelBasedOnIdentifier(string identifier)
        {
            T entry = FindByIdentifier(identifier);
            if (entry == null)
            {
                // An unknown identifier leaves the selection as it is.
                return;
            }
            KeywordAndDisplayInformation?[] levels = LevelsOf(entry);
            // Clearing the deepest level that has a value selects the entry's parent group: an
            // entry with levels A, B, C leaves A and B selected and no object selected.
            int deepest = Array.FindLastIndex(levels, l => l.HasValue);
            if (deepest >= 0)
            {
                levels[deepest] = null;
            }
            ApplySelection(levels, null);
        }

        public string ReconstructIdentifierFromSelection()
        {
            T entry = SelectedObject as T;
            return entry == null ? null : IdentifierOf(entry);
        }

        private string IdentifierOf(T entry)
        {
            // Unset levels are skipped, so an entry with the values A, null, C gives "A_C".
            return string.Join(IdentifierSeparator, LevelsOf(entry).Where(l => l.HasValue).Select(l => l.Value.Keyword));
        }

        private T FindByIdentifier(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return null;
            }
            // The library's own lookup wins. Only when it returns nothing of type T are all
            // entries scanned for one whose joined keywords equal the identifier, and the scan
            // builds the levels of every entry it checks.
            return Library?.GetLibraryItemFromIdentifier(identifier) as T
                ?? Entries.FirstOrDefault(e => IdentifierOf(e) == identifier);
        }

        private KeywordAndDisplayInformation? SelectionOfLevel(int level)
        {
            // A level past MaxLevel reads as unselected, so a library with MaxLevel 1 answers null
            // for SelectedSubType.
            return level <= MaxLevel ? _selection[level] : null;
        }

        private KeywordAndDisplayInformation?[] LevelsOf(T entry)
        {
            return Enumerable.Range(0, MaxLevel + 1).Select(l => DisplayInformationOfLevel(entry, l)).ToArray();
        }

        /// <summary>
        /// True when the entry has the selected value on every selected level above depth.
        /// </summary>
        private bool MatchesAbove(T entry, KeywordAndDisplayInformation?[] selection, int depth)
        {
            // A level with no selection matches anything, so when nothing is selected every entry
            // passes.
            for (int level = 0; level < depth && level <= MaxLevel; level++)
            {
                if (selection[level].HasValue && DisplayInformationOfLevel(entry, level) != selection[level])
                {
                    return false;
                }
            }
            return true;
        }

        private IEnumerable<KeywordAndDisplayInformation> ValuesOfLevel(int level)
        {
            if (level > MaxLevel)
            {
                return Enumerable.Empty<KeywordAndDisplayInformation>();
            }
            // Only entries that agree with the selection above this level count, so the types
            // offered narrow to the selected library. Distinct relies on the struct's equality,
            // and ToList builds the result at once.
            return Entries.Where(e => MatchesAbove(e, _selection, level))
                .Select(e => DisplayInformationOfLevel(e, level))
                .Where(v => v.HasValue)
                .Select(v => v.Value)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Sets one level and clears the deeper ones. The object is selected when exactly one
        /// entry has the new selection on every level it has a value on.
        /// </summary>
        private void SelectLevel(int level, KeywordAndDisplayInformation? value)
        {
            if (level > MaxLevel)
            {
                return;
            }
            var selection = new KeywordAndDisplayInformation?[MaxLevel + 1];
            // The levels above keep their values, this level takes the new one and every deeper
            // level stays null: with A, B, C selected, setting level 1 to D gives A, D, null.
            Array.Copy(_selection, selection, level);
            selection[level] = value;
            // An entry matches only if its level values equal the new selection exactly, nulls
            // included, so an entry that has a value deeper than the selection does not match.
            // Take(2) is enough to tell one match from several.
            List<T> complete = Entries.Where(e => LevelsOf(e).SequenceEqual(selection)).Take(2).ToList();
            ApplySelection(selection, complete.Count == 1 ? complete[0] : null);
        }

        private void Step(int direction, int numLevelsSelectedFromCode, int numLevelsUserSelectable)
        {
            // numLevelsSelectedFromCode is the number of top levels that stay fixed.
            // numLevelsUserSelectable limits how deep a step goes, and -1 means down to the last
            // level.
            if (numLevelsSelectedFromCode < 0 || numLevelsSelectedFromCode > MaxLevel + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(numLevelsSelectedFromCode));
            }
            if (numLevelsUserSelectable < -1)
            {
                throw new ArgumentOutOfRangeException(nameof(numLevelsUserSelectable));
            }
            // depth is the number of levels a step sets. With MaxLevel 2, one fixed level and one
            // user-selectable level give Min(3, 1 + 1) = 2, so stepping moves between
            // library-and-type pairs within the selected library.
            int depth = numLevelsUserSelectable < 0 ? MaxLevel + 1 : Math.Min(MaxLevel + 1, numLevelsSelectedFromCode + numLevelsUserSelectable);
            // Each distinct value path down to depth is one step, in the order of the library.
            List<KeywordAndDisplayInformation?[]> paths = Entries
                .Where(e => MatchesAbove(e, _selection, numLevelsSelectedFromCode))
                .Select(e => LevelsOf(e).Take(depth).ToArray())
                .GroupBy(p => string.Join("\u0001", p.Select(v => v?.Keyword)))
                .Select(g => g.First())
                .ToList();
            // When no entry agrees with the fixed levels, the selection stays as it is.
            if (paths.Count == 0)
            {
                return;
            }
            KeywordAndDisplayInformation?[] current = _selection.Take(depth).ToArray();
            int index = paths.FindIndex(p => p.SequenceEqual(current));
            // Stepping wraps around at both ends. If the current selection is none of the paths, a
            // forward step starts at the first path and a backward step at the last. With 3 paths
            // and index 2, a step of +1 gives (2 + 1 + 3) % 3 = 0.
            int next = index < 0 ? (direction > 0 ? 0 : paths.Count - 1) : (index + direction + paths.Count) % paths.Count;
            var selection = new KeywordAndDisplayInformation?[MaxLevel + 1];
            Array.Copy(paths[next], selection, depth);
            // An object is selected only when the step sets every level. A shallower step leaves
            // the deeper levels empty and selects no object.
            T entry = depth == MaxLevel + 1 ? Entries.FirstOrDefault(e => LevelsOf(e).SequenceEqual(selection)) : null;
            ApplySelection(selection, entry);
        }

        private void ApplySelection(KeywordAndDisplayInformation?[] selection, T entry)
        {
            // Handlers get a clone of the old selection. NewSelection is the very array that
            // becomes _selection, so a handler that writes into it changes what is committed.
            var args = new IFilteredLibraryEventArgs { OldSelection = (KeywordAndDisplayInformation?[])_selection.Clone(), NewSelection = selection };
            SelectionChanged?.Invoke(this, args);
            // Setting Canceled in a SelectionChanged handler stops the change before any state is
            // touched, and no later event is raised.
            if (args.Canceled)
            {
                return;
            }
            _selection = selection;
            _updatingSelectedObjects = true;
            try
            {
                _selectedObjects.Clear();
                if (entry != null)
                {
                    _selectedObjects.Add(entry);
                }
            }
            finally
            {
                _updatingSelectedObjects = false;
            }
            // A selection made here is never mixed and never non-existing. A caller that needs the
            // flag must set it after this returns, as SelectBasedOnIdentifier does.
            _isMixedSelection = false;
            _selectedNonExistingValues = false;
            // The null name refreshes every bound property at once, the level values and lists
            // included, before the last event tells listeners that all of this is done.
            RaisePropertyChanged(null);
            SelectionChangedAndEventsProcessed?.Invoke(this, args);
        }

        /// <summary>
        /// A selection of several objects keeps the levels they share; where they differ the level
        /// is cleared and the selection is mixed. An object that is not in the library counts as a
        /// non-existing value.
        /// </summary>
        private void SelectedObjectsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_updatingSelectedObjects)
            {
                return;
            }
            // Only the selected objects that the library holds shape the levels. When none of them
            // is in the library, every level stays null.
            var entries = new HashSet<T>(Entries);
            List<T> known = _selectedObjects.OfType<T>().Where(entries.Contains).ToList();
            var selection = new KeywordAndDisplayInformation?[MaxLevel + 1];
            bool mixed = false;
            // Levels are read from the top down, and the loop stops at the first level on which
            // the objects disagree, so every deeper level stays null: objects with A/B/C and A/D/C
            // give A, null, null and a mixed selection.
            for (int level = 0; level <= MaxLevel && known.Count > 0; level++)
            {
                List<KeywordAndDisplayInformation?> values = known.Select(k => DisplayInformationOfLevel(k, level)).Distinct().ToList();
                if (values.Count > 1)
                {
                    mixed = true;
                    break;
                }
                selection[level] = values[0];
            }
            var args = new IFilteredLibraryEventArgs { OldSelection = (KeywordAndDisplayInformation?[])_selection.Clone(), NewSelection = selection };
            SelectionChanged?.Invoke(this, args);
            _selection = selection;
            _isMixedSelection = mixed;
            // True when any selected object is missing from the library, for example two objects
            // of which one is not in it.
            _selectedNonExistingValues = known.Count < _selectedObjects.Count;
            RaisePropertyChanged(null);
            SelectionChangedAndEventsProcessed?.Invoke(this, args);
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
