namespace System.Collections.Generic
{
	/// <summary>
	/// This defines a dictionary, which is one-to-many, by intuition most obviously a
	/// Dictionary&lt;K, List&lt;V>>. Trying to add a key, which has already been added before
	/// throws an exception. This is to avoid mistakes but has the advantage, that it avoids
	/// any performance degradation.
	/// </summary>
	public interface IMultiValueDictionary<TKey, TValues>
		: IDictionary<TKey, IEnumerable<TValues>>
	{
		/// <summary>
		/// Extend an existing key through AddValue or AddValues. As the summary says, adding a key
		/// a second time throws.
		/// </summary>
		bool AddValue(TKey key, TValues value);
		void AddValues(TKey key, IEnumerable<TValues> values);
		bool RemoveKey(TKey key);
		void RemoveKeys(IEnumerable<TKey> keys);
		bool RemoveValue(TKey key, TValues value);
		void RemoveValues(TKey key, IEnumerable<TValues> values);
	}
}
