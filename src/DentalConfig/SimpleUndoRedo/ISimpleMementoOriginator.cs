/*
 * Contract for objects in simple undo/redo. Each has a Guid key and creates, stores and restores
 * SimpleMemento snapshots.
 */
using System;

namespace DentalConfig.SimpleUndoRedo
{

    public interface ISimpleMementoOriginator
    {
        Guid MementoKey { get; }
        SimpleMemento CreateMemento();
        void StoreMemento(SimpleMemento memento);
        void RestoreMemento(SimpleMemento memento);

    }
}
