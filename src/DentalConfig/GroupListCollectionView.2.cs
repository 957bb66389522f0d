/*
 * Exposes a collection view whose Groups is a separate list sorted by group name in descending
 * order. The collection type implements ICollectionViewFactory, so WPF asks it for this view
 * instead of the default one. Each time Groups is read, the getter checks whether the base group
 * list object has changed. If it has, it unsubscribes from the old list, builds a fresh sorted
 * copy and subscribes to the new list. After that, every change to the base groups rebuilds the
 * copy through Resync.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;


namespace DentalConfig
{
	public class ObservableCollectionWithOrderedGroups<T> : ObservableCollection<T>, ICollectionViewFactory
	{
		public ICollectionView CreateView()
		{
			return new GroupListCollectionView(this);
		}
	}

	public class GroupListCollectionView : ListCollectionView
	{
		public GroupListCollectionView(IList list) : base(list) { }

		private ReadOnlyObservableCollection<object> _source;
		private ObservableCollection<object> _sorted;
		private ReadOnlyObservableCollection<object> _sortedView;

		private void OnSourceGroupsChanged(object sender, NotifyCollectionChangedEventArgs e) => Resync();

		private void Resync()
		{
			_sorted.Clear();
			// The copy is cleared and refilled rather than patched from the change arguments. LINQ
			// orderby is stable, so groups with equal names keep the source order.
			foreach (var cvg in from cvg in _source
							   orderby ((CollectionViewGroup)cvg).Name descending
							   select cvg)
				_sorted.Add(cvg);
		}

		/// <summary>
		/// Groups are sorted by name in descending order into one copy, which is sorted again
		/// whenever the groups change.
		/// </summary>
		public override System.Collections.ObjectModel.ReadOnlyObservableCollection<object> Groups
		{
			get
			{
				var groups = (ReadOnlyObservableCollection<object>)base.Groups;
				if (groups == null)
					return null;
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
		}
	}

}
