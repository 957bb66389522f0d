/*
 * Lets an object expose information about the file it was loaded from.
 */
namespace DentalConfig.GenericLibrary
{
    public interface ILibraryFileLoadedFromDisk
    {
        LibraryFileLoadedFromDisk LoadedFromFileInfo { get; }
    }
}
