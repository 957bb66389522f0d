using System.Collections.Generic;

namespace DentalConfig.GenericLibrary;
/// <summary>
/// Contract the GenericLibraryControl reads favourites and selection through. Every member is
/// settable, so the control and its host can both write them.
/// </summary>
public interface IFavoritesControlForGenericLibraryControl
{
    /// <summary>
    /// This is the source queried by the GenericLibraryControl to check for recent favorites available
    /// </summary>
    IEnumerable<KeywordAndDisplayInformation> SourceGenericCollection { get; set; }

    KeywordAndDisplayInformation? CurrentlySelectedGenerictem { get; set; }
    string HintLabel { get; set; }
    string DownloadMoreURL { get; set; }
    string DownloadMoreLibraryTypeName { get; set; }
    bool ShowDownloadURL { get; set; }
    bool IsRestoringSelectedItem { get; set; }

    AsyncAwaitHelperBase AsyncHelper { get; set; }
}
