/*
 * Base library contract: load a folder, blocking or as a Task, load one file reporting success as
 * a bool, reset, and look up an item by identifier.
 */
namespace DentalConfig.GenericLibrary
{
    using System.Threading.Tasks;

    /// <summary>
    /// Base interface for generic libraries.
    /// </summary>
    public interface IGenericLibraryBase
    {
        KeywordAndDisplayInformation LastLoaded { get; }

        void LoadFolder(string path);

        Task LoadFolderAsync(string path);

        bool LoadFromFile(string path);

        void ResetLibrary();

        object GetLibraryItemFromIdentifier(string identifier);
    }
}
