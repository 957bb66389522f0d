namespace DentalConfig.GenericLibrary
{
    /// <summary>
    /// Base interface of the entry types held by a <see cref="GenericLibraryEntry{T}"/>.
    /// </summary>
    public interface ILibraryEntry
    {
    }
}
