using System;
using System.Linq;

namespace DentalConfig.SimpleUndoRedo
{
    public interface ISimpleMementoOriginator
    {
        // This enables an object to know, it belongs to a specific
        // SimpleMemento. The key is read (only!) from the SimpleMemento
        // at beginning. The SimpleMemento may generate a new key, if
        // it already saw the key of this object. This is the case if
        // the object is passed to Add otwice.
        // This ensures, that all referencing methods outside this interface
        // do not need to know a key or the memento in advance. Since all
        // work goes thru the memento for this originator, it will not break.
        Guid MementoKey { get; }

        // Create memento. Memento class should not be public.
        SimpleMemento CreateMemento();
        /// <summary>
        /// Counterparts of CreateMemento. The originator saves into and reloads from a
        /// SimpleMemento tied to it by MementoKey.
        /// </summary>
        void StoreMemento(SimpleMemento memento);
        void RestoreMemento(SimpleMemento memento);
    }
}
