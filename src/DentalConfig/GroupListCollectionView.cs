using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Data;

namespace DentalConfig
{
    /// <summary>
    /// Use as itemsource, to fix Sorted Group Names ordering for WPF GUI problems 
    /// </summary>
    public class GroupListCollectionView : ListCollectionView
    {
        public GroupListCollectionView (System.Collections.IList list) : base(list)
        {

        }

        private ReadOnlyObservableCollection<object>? _source;
        private ObservableCollection<object>? _sorted;
        private ReadOnlyObservableCollection<object>? _sortedView;

        private void OnSourceGroupsChanged(object? sender, NotifyCollectionChangedEventArgs e) => Resync();

        private void Resync()
        {
            if (_source == null || _sorted == null) return;
            _sorted.Clear();
            foreach (var g in _source.Cast<CollectionViewGroup>().OrderByDescending(o => o.Name))
                _sorted.Add(g);
        }

        /// <summary>
        /// Returns a copy sorted descending by group name, which is kept in step with later
        /// group changes. Names are compared as objects, so they must be mutually comparable, or
        /// sorting throws.
        /// </summary>
        public override ReadOnlyObservableCollection<object>? Groups
        {
            // The Groups property is read-only, so the collection can’t be replaced with an ordered one;
            // an ordered copy is returned instead.
            get
            {
                var groups = base.Groups;
                if (groups != null)
                {
                    if (!ReferenceEquals(groups, _source))
                    {
                        if (_source != null)
                            ((INotifyCollectionChanged)_source).CollectionChanged -= OnSourceGroupsChanged;
                        _source = groups;
                        _sorted = new ObservableCollection<object>();
                        _sortedView = new ReadOnlyObservableCollection<object>(_sorted);
                        ((INotifyCollectionChanged)groups).CollectionChanged += OnSourceGroupsChanged;
                        Resync();
                    }
                    return _sortedView;
                }
                return base.Groups;
            }
        }
    }
}
