namespace DentalConfig.GenericLibrary
{
    using System;
    using System.Collections.Generic;

    using DentalConfig.Services;

    /// <summary>
    /// Interface for a library that is filtered hierarchically into a list of library names, a list of types, a list of subtypes
    /// and a current object.
    /// </summary>
    public interface IFilteredLibrary
    {
        /// <summary>
        /// Gets the library to filter.
        /// </summary>
        IGenericLibraryBase LibraryToFilter { get; }

        /// <summary>
        /// Gets the library names.
        /// </summary>
        IEnumerable<KeywordAndDisplayInformation> LibraryNames { get; }

        /// <summary>
        /// Gets the current types.
        /// </summary>
        IEnumerable<KeywordAndDisplayInformation> CurrentTypes { get; }

        /// <summary>
        /// Gets the current subtypes.
        /// </summary>
        IEnumerable<KeywordAndDisplayInformation> CurrentSubtypes { get; }

        /// <summary>
        /// Gets or sets the selected library.
        /// </summary>
        KeywordAndDisplayInformation? SelectedLibrary { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the selection is a mixed selection.
        /// </summary>
        bool IsMixedSelection { get; set; }

        /// <summary>
        /// Gets a value indicating whether non existing values are selected.
        /// </summary>
        bool SelectedNonExistingValues { get; }

        /// <summary>
        /// Gets or sets the selected type.
        /// </summary>
        KeywordAndDisplayInformation? SelectedType { get; set; }

        /// <summary>
        /// Gets or sets the selected subtype.
        /// </summary>
        KeywordAndDisplayInformation? SelectedSubType { get; set; }

        /// <summary>
        /// Gets or sets the selected object.
        /// </summary>
        object SelectedObject { get; set; }

        /// <summary>
        /// Multi-selection counterpart of SelectedObject. The property has no setter, so callers
        /// change the selection by editing this list's contents, not by assigning a new list.
        /// </summary>
        IList<object> SelectedObjects { get; }

        /// <summary>
        /// Gets the type of the library object.
        /// </summary>
        Type LibraryObjectType { get; }

        /// <summary>
        /// Selects the next.
        /// </summary>
        /// <param name="numLevelsSelectedFromCode">The number of already selected levels.</param>
        /// <param name="numLevelsUserSelectable">The number of levels the user can actually select.</param>
        void SelectNext(int numLevelsSelectedFromCode = 0, int numLevelsUserSelectable = -1);

        /// <summary>
        /// Selects the previous.
        /// </summary>
        /// <param name="numLevelsSelectedFromCode">The number of already selected levels.</param>
        /// <param name="numLevelsUserSelectable">The number of levels the user can actually select.</param>
        void SelectPrevious(int numLevelsSelectedFromCode = 0, int numLevelsUserSelectable = -1);

        /// <summary>
        /// Select an object from the library using its identifier. Objects that are in nested hierarchies will be found, too.
        /// </summary>
        /// <param name="identifier">The identifier to search and select for.</param>
        void SelectBasedOnIdentifier(string identifier);

        /// <summary>
        /// Selects the previous library level based on final object's identifier.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        void SelectPreviousLibraryLevelBasedOnIdentifier(string identifier);

        /// <summary>
        /// Reconstructs the identifier based on currently selected items.
        /// </summary>
        /// <returns>The new identifier.</returns>
        string ReconstructIdentifierFromSelection();

        /// <summary>
        /// Occurs when selection starts to changes.
        /// </summary>
        event EventHandler<IFilteredLibraryEventArgs> SelectionChanged;

        /// <summary>
        /// Occurs when selection has been changed *and* all final events have been processed.
        /// </summary>
        event EventHandler<IFilteredLibraryEventArgs> SelectionChangedAndEventsProcessed;
    }
}
