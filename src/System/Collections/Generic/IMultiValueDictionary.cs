/*
 * Dictionary contract that maps each key to a sequence of values, declared inside
 * System.Collections.Generic. It has add and remove helpers for single values, value sequences and
 * keys; the single-item forms return bool.
 */
namespace System.Collections.Generic
{
    public interface IMultiValueDictionary<TKey, TValues> : IDictionary<TKey, IEnumerable<TValues>>
    {
        bool AddValue(TKey key, TValues value);
        void AddValues(TKey key, IEnumerable<TValues> values);
        bool RemoveKey(TKey key);
        void RemoveKeys(IEnumerable<TKey> keys);
        bool RemoveValue(TKey key, TValues value);
        void RemoveValues(TKey key, IEnumerable<TValues> values);
    }
}
