using System;

#nullable disable

namespace DentalConfig.SimpleUndoRedo;

/// <summary>
/// Memento source/destination
/// The origin (class to be saved) should be inherited from this class
/// source: http://de.wikipedia.org/wiki/Portal:Muster/Entwurfsmuster/Memento/C%23-Beispiel_1
/// </summary>
public class SimpleMementoOriginator : ISimpleMementoOriginator
{
	/// <summary>
	/// Holds a reference only; a mutable object changed after SetData also changes saved mementos
	/// that refer to it.
	/// </summary>
	private object value;

	/// <summary>
	/// Random per instance, so mementos can be restored only into the originator that created them.
	/// </summary>
	private Guid _MementoKey = Guid.NewGuid();

	/// <summary>
	/// Default constructor
	/// </summary>
	public SimpleMementoOriginator()
	{
	}

	/// <summary>
	/// Constructor
	/// Initialize with the object that should be saved via the memento pattern
	/// </summary>
	/// <param name="newValue"></param>
	public SimpleMementoOriginator(object newValue)
	{
		SetData(newValue);
	}

	/// <summary>
	/// Saves the state of the object
	/// </summary>
	/// <param name="newValue"></param>
	public void SetData(object newValue)
	{
		value = newValue;
	}

	/// <summary>
	/// Returns the state that is saved on calling SetData
	/// </summary>
	/// <returns></returns>
	public object GetData()
	{
		return value;
	}

	/// <summary>
	/// Returns the key under which the state is stored inside a memento
	/// </summary>
	public Guid MementoKey => _MementoKey;

	#region Methods for a memento-pattern

	/// <summary>
	/// Creates a memento from the object (current state)
	/// </summary>
	public SimpleMemento CreateMemento()
	{
		var memento = new SimpleMemento();
		StoreMemento(memento); // Store the current element property inside of the memento
		return memento;
	}

	/// <summary>
	/// Stores the state of the current object inside a memento
	/// </summary>
	public void StoreMemento(SimpleMemento memento)
	{
		// Stores the reference as is; no copy is made.
		memento.SetState(MementoKey, value);
	}

	/// <summary>
	/// Restores the state of the object from the memento
	/// </summary>
	public void RestoreMemento(SimpleMemento memento)
	{
		var value = memento.GetState(MementoKey);
		SetData(value);
	}

	#endregion
}
