namespace DentalConfig.SimpleUndoRedo;

/// <summary>
/// _actualIndex is the last applied commit; -1 means nothing is left to undo.
/// </summary>
public class SimpleUndoRedo
{
	private SimpleMementoCaretaker _MementoCaretaker = new();
	private int _actualIndex = -1;

	/// <summary>
	/// Initializes the start state
	/// </summary>
	public void Initialize(SimpleMementoOriginator orig)
	{
		_MementoCaretaker.SetInitialState(orig);
	}

	/// <summary>
	/// Initializes the final state
	/// </summary>
	public void Finalize(SimpleMementoOriginator orig)
	{
		_MementoCaretaker.SetFinalState(orig);
	}

	/// <summary>
	/// Commits the current state
	/// </summary>
	public void Commit(SimpleMementoOriginator orig)
	{
		// Example: with commits 0..2 undone back to index 0, a new commit makes the index 1 and
		// drops entries 1 and 2 first.
		_actualIndex++;

		_MementoCaretaker.RemoveFinalMementosAfterIndex(_actualIndex);
		// Stores the snapshots taken earlier by Initialize and Finalize, so both must be called
		// before Commit.
		_MementoCaretaker.StoreInitialState(orig);
		_MementoCaretaker.StoreFinalState(orig);
	}

	/// <summary>
	/// Undo last change
	/// </summary>
	public bool Undo(SimpleMementoOriginator orig)
	{
		if (_actualIndex < 0)
		{
			return false;
		}

		// Get the memento from the saved states
		_MementoCaretaker.RestoreInitialState(orig, _actualIndex);
		if (_actualIndex >= 0)
		{
			_actualIndex--;
		}

		// Takes a new initial snapshot of the restored state for the next commit.
		Initialize(orig);

		return true;
	}

	/// <summary>
	/// Redo undone change
	/// </summary>
	public bool Redo(SimpleMementoOriginator orig)
	{
		if (_MementoCaretaker.MementoCount <= 0)
		{
			return false;
		}

		// Already at the newest commit, so there is nothing to redo.
		if (_actualIndex >= _MementoCaretaker.MementoCount - 1)
		{
			return false;
		}

		if (_actualIndex + 1 < _MementoCaretaker.MementoCount)
		{
			_actualIndex++;
		}

		// Get the memento from the saved states
		_MementoCaretaker.RestoreFinalState(orig, _actualIndex);

		Initialize(orig);

		return true;
	}

	/// <summary>
	/// Restores the last final state
	/// </summary>
	public bool LastFinalState(SimpleMementoOriginator orig)
	{
		if (_MementoCaretaker.MementoCount <= 0)
		{
			return false;
		}

		// Ignores _actualIndex and leaves it unchanged.
		_MementoCaretaker.RestoreFinalState(orig, _MementoCaretaker.MementoCount - 1);

		return true;
	}
}
