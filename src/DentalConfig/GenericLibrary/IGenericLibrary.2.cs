using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace DentalConfig.GenericLibrary;

/// <summary>
/// Non-generic part of a library, so callers that don't know the entry type can still load folders
/// and resolve identifiers.
/// </summary>
public interface IGenericLibraryBase
{
    KeywordAndDisplayInformation LastLoaded { get; }

    void LoadFolder(string path);
    Task LoadFolderAsync(string path);
    /// <summary>
    /// Returns a bool to report the outcome, while LoadFolder and LoadFolderAsync return none.
    /// </summary>
    bool LoadFromFile(string path);
    void ResetLibrary();

    // This method is capable of delivering objects IPartInfo and ILibraryEntryWithSignature/ILibraryEntryWithPartInfo
    // or base GenericLibraryEntry objects, but all method for using these objects is not anymore triggered by
    // getting the items, but by really using them and "casting" them to the corresponding interface.
    object GetLibraryItemFromIdentifier(string identifier);
}

/// <summary>
/// Defines the interface for a library in a generic way. 
/// Implements INotifyPropertyChanged so GUIs can use binding to this.
/// </summary>
public interface IGenericLibrary<T> : INotifyPropertyChanged, IGenericLibraryBase where T : class
{
    /// <summary>
    /// Read-only view of the entries. Add entries through AddEntries so that its duplicate and
    /// unique-key rules apply.
    /// </summary>
    IEnumerable<T> Entries { get; }

    /// <summary>
    /// Adds multiple entries at once to the library.<br/>
    /// Trying to add the same entry a second time is skipped.<br/>
    /// If an entry is not added because it already exists then nothing is logged.
    /// </summary>
    /// <param name="entriesToAdd">The entries to add.</param>
    /// <exception cref="ArgumentException">
    /// Can be thrown if both are true: <br/>
    /// 1) The <see cref="GenericLibraryBase{TImplementation}"/> is configured to have only unique entries.<br/>
    /// 2) And two entries in <paramref name="entriesToAdd"/> are different but have the same key.
    /// </exception>
    void AddEntries(IEnumerable<T> entriesToAdd);
}
