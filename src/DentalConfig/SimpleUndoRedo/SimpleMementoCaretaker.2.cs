using System.Collections.Generic;

namespace DentalConfig.SimpleUndoRedo;

/// <summary>
/// Keeps parallel lists of initial and final snapshots; index i in both lists belongs to the same
/// commit.
/// </summary>
public class SimpleMementoCaretaker
{
	private SimpleMemento _initialMemento;
	private SimpleMemento _finalMemento;

	public SimpleMemento InitialMemento => _initialMemento;
	public SimpleMemento FinalMemento => _finalMemento;

	public int MementoCount => _finalMementoList.Count;

	// Takes care about the mementos
	private List<SimpleMemento> _initialMementoList = new();
	private List<SimpleMemento> _finalMementoList = new();

	/// <summary>
	/// Deletes all final mementos stored after the requested index
	/// </summary>
	/// <param name="index">The last memento to keep</param>
	public void RemoveFinalMementosAfterIndex(int index)
	{
		// Keeps the first index entries, dropping redo history past the new commit position.
		while (_initialMementoList.Count > 0 && _initialMementoList.Count > index)
		{
			_initialMementoList.RemoveAt(_initialMementoList.Count - 1);
		}

		while (_finalMementoList.Count > 0 && _finalMementoList.Count > index)
		{
			_finalMementoList.RemoveAt(_finalMementoList.Count - 1);
		}
	}

	/// <summary>
	/// Sets the initial state of a memento
	/// This state is saved immediately afterwards (in a list)
	/// </summary>
	public void SetInitialState(SimpleMementoOriginator orig)
	{
		// Only keeps the snapshot; nothing goes into the list until StoreInitialState.
		_initialMemento = orig.CreateMemento();
	}

	/// <summary>
	/// Sets the final state of a memento
	/// This state is saved immediately afterwards (in a list)
	/// </summary>
	public void SetFinalState(SimpleMementoOriginator orig)
	{
		_finalMemento = orig.CreateMemento();
	}

	public void StoreInitialState(SimpleMementoOriginator orig)
	{
		// Adds the last snapshot from SetInitialState, not the current state of orig; it is null
		// if that was never called.
		_initialMementoList.Add(_initialMemento);
	}

	public void RestoreInitialState(SimpleMementoOriginator orig, int stateNumber)
	{
		// Choose state
		var memento = _initialMementoList[stateNumber];

		// Set state
		orig.RestoreMemento(memento);
	}

	/// <summary>
	/// Saved the "final memento" in a list
	/// </summary>
	public void StoreFinalState(SimpleMementoOriginator orig)
	{
		// Adds the last snapshot from SetFinalState; orig is not read.
		_finalMementoList.Add(_finalMemento);
	}

	/// <summary>
	/// Restores a final memento by index in the saved list
	/// </summary>
	public void RestoreFinalState(SimpleMementoOriginator orig, int stateNumber)
	{
		// Choose state
		var memento = _finalMementoList[stateNumber];

		// Set state
		orig.RestoreMemento(memento);
	}
}
