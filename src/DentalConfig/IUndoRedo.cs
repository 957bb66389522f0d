/*
 * Undo and redo, each returning a bool.
 */
namespace DentalConfig {
    public interface IUndoRedo {
        bool Undo();
        bool Redo();
    }
}
