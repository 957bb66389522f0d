/*
 * ObservableCollection that can apply batch changes with a single notification. While AddRange,
 * ReplaceRange or RemoveAll runs, a flag blocks CollectionChanged for each item, and afterwards
 * one Reset is raised, or one Remove event when RemoveAll removes exactly one item and no reset is
 * forced. Count and indexer PropertyChanged events still fire for each Add because only
 * CollectionChanged is blocked. The flag is not thread-aware, so a batch and other changes must
 * not run concurrently.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace DentalGUIHelper
{
	public class RangeObservableCollection<T> : ObservableCollection<T>
	{
		private bool _suppressNotification;

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			if(!_suppressNotification)
				base.OnCollectionChanged(e);
		}

		public void AddRange(IEnumerable<T> list)
		{
			if(list == null)
				throw new ArgumentNullException("list");

			_suppressNotification = true;

			foreach(T item in list)
			{
				Add(item);
			}
			_suppressNotification = false;
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		public void ReplaceRange(IEnumerable<T> list)
		{
			if(list == null)
				throw new ArgumentNullException("list");

			_suppressNotification = true;
			Clear();
			foreach(T item in list)
			{
				Add(item);
			}
			_suppressNotification = false;
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		/// <summary>
		/// A null predicate clears the collection through Clear, which raises its own Reset, and
		/// returns a copy of all items. Otherwise the items are scanned from the end so that
		/// RemoveAt never shifts unvisited indices, and i0 ends at the lowest removed index. With
		/// alwaysEmitResetEvent false and one removal, b removed from [a, b, c] raises Remove(b,
		/// 1), while no removals raise nothing. Removed items are returned in reverse order.
		/// </summary>
		public IEnumerable<T> RemoveAll(Func<T, bool> predicate = null, bool alwaysEmitResetEvent = true)
		{
			List<T> removed;
			if (predicate == null)
			{
				removed = new List<T>(this.Items);
				this.Clear();
				return removed;
			}

			removed = new List<T>();
			int i0 = -1;
			_suppressNotification = true;
			try
			{
				for (int i = this.Items.Count - 1; i >= 0; i--)
				{
					var item = this.Items[i];
					if (predicate(item))
					{
						this.Items.RemoveAt(i);
						removed.Add(item);
						i0 = i;
					}
				}
			}
			finally
			{
				_suppressNotification = false;
				// there is no base.RemoveAll
			}
			if (removed.Count > 0)
			{
				// Removing through Items bypasses the base class notifications, so Count and the
				// indexer are announced here.
				OnPropertyChanged(new PropertyChangedEventArgs("Count"));
				OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
			}
			if (alwaysEmitResetEvent || removed.Count > 1)
			{
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			}
			else if (removed.Count == 1)
			{
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removed[0], i0));
			}
			return removed;
		}
	}
}
