/*
 * Holds one value and a per-instance Guid, and saves or restores that value through mementos keyed
 * by the Guid.
 */
namespace DentalConfig.SimpleUndoRedo
{
	using System;

	public class SimpleMementoOriginator : ISimpleMementoOriginator
	{
		private object value;

		/// <summary>
		/// Generated once per instance, so only mementos made by this instance can be restored into
		/// it.
		/// </summary>
		private Guid _MementoKey = Guid.NewGuid();

		public SimpleMementoOriginator()
		{
		}

		public SimpleMementoOriginator(object newValue)
		{
			SetData(newValue);
		}

		public void SetData(object newValue)
		{
			this.value = newValue;
		}

		public object GetData()
		{
			return this.value;
		}

		public Guid MementoKey { get { return _MementoKey; } }

		public SimpleMemento CreateMemento()
		{
			SimpleMemento Memento = new SimpleMemento();

			this.StoreMemento(Memento);

			return Memento;
		}

		public void StoreMemento(SimpleMemento memento)
		{
			// The reference is stored as is; no copy of the object is made here.
			memento.SetState(this.MementoKey, this.value);
		}

		public void RestoreMemento(SimpleMemento memento)
		{
			object newValue;
			// A memento created by a different originator lacks this key and the lookup throws.
			newValue = memento.GetState(this.MementoKey);
			this.SetData(newValue);
		}
	}
}
