using System;
using System.Collections.Generic;

namespace DentalConfig.SimpleUndoRedo;

/// <summary>
/// A simple memento, providing a state object for a key
/// Source: http://de.wikipedia.org/wiki/Portal:Muster/Entwurfsmuster/Memento/C%23-Beispiel_1
/// </summary>
public class SimpleMemento
{
	// Holds the state of the SimpleMementoOriginator
	// Each key (the MementoKey) holds one state
	private Dictionary<Guid, object> stateList = new();

	/// <summary>
	/// Returns the state for a given key
	/// </summary>
	public object GetState(Guid key)
	{
		// Throws KeyNotFoundException for a key that was never stored.
		return stateList[key];
	}

	/// <summary>
	/// Sets the state for a given key
	/// </summary>
	public void SetState(Guid key, object newState)
	{
		stateList[key] = newState;
	}
}
