/*
 * Provides linear undo and redo over an originator: call Initialize before a change, Finalize
 * after it, then Commit to record the pair.
 */
namespace DentalConfig.SimpleUndoRedo
{
	public class SimpleUndoRedo
	{
		private SimpleMementoCaretaker _MementoCaretaker = new SimpleMementoCaretaker();

		/// <summary>
		/// Index of the last committed change that is currently applied; -1 means all changes are
		/// undone.
		/// </summary>
		private int _actualIndex = -1;
		public void Initialize(SimpleMementoOriginator orig)
		{
			_MementoCaretaker.SetInitialState(orig);
		}

		public void Finalize(SimpleMementoOriginator orig)
		{
			_MementoCaretaker.SetFinalState(orig);
		}

		public void Commit(SimpleMementoOriginator orig)
		{
			_actualIndex++;
			// Committing after undos drops the redo entries beyond the new position before
			// appending the new pair.
			_MementoCaretaker.RemoveFinalMementosAfterIndex(_actualIndex);
			_MementoCaretaker.StoreInitialState(orig);
			_MementoCaretaker.StoreFinalState(orig);
		}

		/// <summary>
		/// Example: commits A to B and B to C; Undo restores B and then A, leaving the index at -1;
		/// Redo then restores B at index 0.
		/// </summary>
		public bool Undo(SimpleMementoOriginator orig)
		{
			if (_actualIndex < 0)
				return false;

			_MementoCaretaker.RestoreInitialState(orig, _actualIndex);
			if (_actualIndex >= 0)
				_actualIndex--;

			// Recaptures the restored value so the next Commit starts from it.
			Initialize(orig);
			return true;
		}

		public bool Redo(SimpleMementoOriginator orig)
		{
			if (_MementoCaretaker.MementoCount <= 0)
				return false;
			if (_actualIndex >= _MementoCaretaker.MementoCount - 1)
				return false;

			if (_actualIndex + 1 < _MementoCaretaker.MementoCount)
				_actualIndex++;


			_MementoCaretaker.RestoreFinalState(orig, _actualIndex);

			Initialize(orig);
			return true;
		}

		/// <summary>
		/// Restores the newest final state without moving the index, so later undo and redo still
		/// work from the old position.
		/// </summary>
		public bool LastFinalState(SimpleMementoOriginator orig)
		{
			if (_MementoCaretaker.MementoCount <= 0)
				return false;

			_MementoCaretaker.RestoreFinalState(orig,_MementoCaretaker.MementoCount-1);
			
			return true;
		}
	}
}
