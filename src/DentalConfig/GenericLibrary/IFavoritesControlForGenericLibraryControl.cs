/*
 * Settable state a favorites control shares with a generic library control: the source items, the
 * current selection, the hint and download-more texts, whether the link shows, and the calling
 * async helper.
 */
namespace DentalConfig.GenericLibrary
{
    using System.Collections.Generic;

    public interface IFavoritesControlForGenericLibraryControl
    {
        IEnumerable<KeywordAndDisplayInformation> SourceGenericCollection { get; set; }

        KeywordAndDisplayInformation? CurrentlySelectedGenerictem { get; set; }

        string HintLabel { get; set; }

        string DownloadMoreURL { get; set; }

        string DownloadMoreLibraryTypeName { get; set; }

        bool ShowDownloadURL { get; set; }

        bool IsRestoringSelectedItem { get; set; }

        /// <summary>
        /// Gets or sets the calling UI instance.
        /// </summary>
        AsyncAwaitHelperBase AsyncHelper { get; set; }
    }
}
