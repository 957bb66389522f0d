/*
 * Undo and redo steps, each returning a boolean result.
 */
namespace DentalConfig
{
    public interface IUndoRedo
    {
        bool Undo();
        bool Redo();
    }
}
