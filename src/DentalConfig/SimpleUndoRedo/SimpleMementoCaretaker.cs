/*
 * Keeps two parallel lists of snapshots, one taken before each change and one after.
 * SetInitialState and SetFinalState capture into pending slots, the Store methods append those
 * pending snapshots, and Restore methods write a stored snapshot back by index.
 */
namespace DentalConfig.SimpleUndoRedo
{
	using System.Collections.Generic;

	public class SimpleMementoCaretaker
	{
		private List<SimpleMemento> _initialMementoList = new List<SimpleMemento>();

		private List<SimpleMemento> _finalMementoList = new List<SimpleMemento>();

		private SimpleMemento _initialMemento;

		private SimpleMemento _finalMemento;

		public SimpleMemento InitialMemento => _initialMemento;
		public SimpleMemento FinalMemento => _finalMemento;

		public int MementoCount
		{
			get { return _finalMementoList.Count; }
		}

		/// <summary>
		/// Truncates both lists to index entries: with 5 entries and index 2, entries 0 and 1
		/// remain.
		/// </summary>
		public void RemoveFinalMementosAfterIndex(int index)
		{
			while (_initialMementoList.Count > 0 && _initialMementoList.Count > index)
			{
				_initialMementoList.RemoveAt(_initialMementoList.Count - 1);
			}
			while (_finalMementoList.Count > 0 && _finalMementoList.Count > index)
			{
				_finalMementoList.RemoveAt(_finalMementoList.Count - 1);
			}
		}
		public void SetInitialState(SimpleMementoOriginator orig)
		{
			this._initialMemento = orig.CreateMemento();
		}

		public void SetFinalState(SimpleMementoOriginator orig)
		{
			this._finalMemento = orig.CreateMemento();
		}

		/// <summary>
		/// Appends the snapshot taken by the last SetInitialState; the originator argument is not
		/// read.
		/// </summary>
		public void StoreInitialState(SimpleMementoOriginator orig)
		{
			this._initialMementoList.Add(this._initialMemento);
		}

		public void RestoreInitialState(SimpleMementoOriginator orig, int stateNumber)
		{
			orig.RestoreMemento(this._initialMementoList[stateNumber]);
		}

		public void StoreFinalState(SimpleMementoOriginator orig)
		{
			this._finalMementoList.Add(this._finalMemento);
		}

		public void RestoreFinalState(SimpleMementoOriginator orig, int stateNumber)
		{
			orig.RestoreMemento(this._finalMementoList[stateNumber]);
		}
	}
}
