namespace DentalConfig.GenericLibrary
{
    /// <summary>
    /// This interface provides write-only, internal access to the LocalPath and
    /// IsLoaded property of the base GenericLibraryEntry class. 
    /// </summary>
    public interface ILibraryFileLoadedFromDisk
    {
        /// <summary>
        /// Contains the source of this Entry if it was loaded from a file
        /// </summary>
        /// <remarks>
        /// This field should not be used to test if the object is
        /// loaded. This should better be done with the IsLoaded
        /// property.
        /// </remarks>
        LibraryFileLoadedFromDisk LoadedFromFileInfo { get; }
    }
}
