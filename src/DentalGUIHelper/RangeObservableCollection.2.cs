/*
 * Adds bulk adding and bulk replacing to an observable collection. It suppresses each per-item
 * CollectionChanged event and raises a single Reset instead, so bound views rebuild once rather
 * than once per item. PropertyChanged is not suppressed and is still raised for each item.
 */
namespace DentalGUIHelper
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;

    public class RangeObservableCollection<T> : ObservableCollection<T>
    {
        private bool _suppressNotification = false;

        /// <summary>
        /// While the flag is set, every CollectionChanged from Add and Clear is dropped.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suppressNotification)
            {
                base.OnCollectionChanged(e);
            }
        }

        /// <summary>
        /// A null list throws before any state changes. An empty list still raises one Reset.
        /// </summary>
        public void AddRange(IEnumerable<T> list)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }
            this._suppressNotification = true;

            foreach (T item in list)
            {
                Add(item);
            }
            this._suppressNotification = false;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Clearing inside the suppressed block means observers see only the final Reset, never the
        /// empty state in between.
        /// </summary>
        public void ReplaceRange(IEnumerable<T> list)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            this._suppressNotification = true;
            Clear();
            foreach (T item in list)
            {
                Add(item);
            }
            this._suppressNotification = false;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
