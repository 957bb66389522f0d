using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace DentalConfig.Collections;

/// <summary>
/// Collection that can add or replace many items while raising only one change notice for the whole
/// batch.
/// </summary>
public class ObservableList<T> : ObservableCollection<T>
{
    // Used to temporarily disable notifications for bulk updates (like AddRange)
    private BooleanFlag _notifySubscriber = new(true);

    public ObservableList(IEnumerable<T> enumerable) : base(enumerable)
    {
    }

    public ObservableList() : base()
    {
    }

    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
        // Only notify / call base if the flag is enabled.
        // In this way we can avoid multiple events and possible bad perfomance impacts.
        if (_notifySubscriber)
            base.OnCollectionChanged(e);
    }

    public void AddRange(IEnumerable<T> list)
    {
        if (list == null || !list.Any())
            return;

        // A single Reset notice is raised for the whole batch, which every collection view accepts.
        // The input is enumerated more than once.
        var e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);

        // Notices are off while adding. Disposal turns them back on even if Add throws.
        using (new AutoInversion(ref _notifySubscriber))
        {
            foreach (var item in list)
                Add(item);
        }

        OnCollectionChanged(e);
    }

    public void ReplaceRange(IEnumerable<T> list)
    {
        var action = NotifyCollectionChangedAction.Reset;
        // A null input counts as empty, so ReplaceRange(null) only clears the list.
        var items = list?.ToList() ?? [];
        var e = new NotifyCollectionChangedEventArgs(action);

        // Clear runs with notices on, so it raises its own Reset before the final one.
        if (Items.Any())
            Clear();

        using (new AutoInversion(ref _notifySubscriber))
        {
            foreach (var item in items)
                Add(item);
        }

        OnCollectionChanged(e);
    }

    private class BooleanFlag(bool isActive = true)
    {
        private bool _isActive = isActive;
        public void Invert() => _isActive = !_isActive;

        public static bool operator !(BooleanFlag flag) => !flag._isActive;
        public static implicit operator bool(BooleanFlag flag) => flag._isActive;
    }

    /// <summary>
    /// Each scope inverts the flag rather than setting it, so scopes must not nest.
    /// </summary>
    private class AutoInversion : IDisposable
    {
        private readonly BooleanFlag _flag;

        public AutoInversion(ref BooleanFlag flag)
        {
            _flag = flag;
            _flag.Invert();
        }

        public void Dispose()
        {
            _flag.Invert();
        }
    }
}
