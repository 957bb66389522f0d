using System;
using System.Collections.Generic;

namespace DentalConfig.GenericLibrary
{
    /// <summary>
    /// This is an interface we should use when navigation the Library through a filtering
    /// </summary>
    public interface IFilteredLibrary
    {
        /// <summary>
        /// The library this filter navigates. The name, type and subtype lists, the selections and
        /// LibraryObjectType all refer to entries of this library.
        /// </summary>
        IGenericLibraryBase LibraryToFilter { get; }

        /// <summary>
        /// Basic Creation from current state when switching e.g. to an abutment
        /// </summary>
        IEnumerable<KeywordAndDisplayInformation> LibraryNames { get; }

        /// <summary>
        /// Types offered under the current selection. This is the middle of the library, type and
        /// subtype levels that SelectedLibrary, SelectedType and SelectedSubType follow.
        /// </summary>
        IEnumerable<KeywordAndDisplayInformation> CurrentTypes { get; }

        /// <summary>
        /// Subtypes offered under the current type, the lowest level. The list is get-only, so
        /// change the selection through SelectedSubType.
        /// </summary>
        IEnumerable<KeywordAndDisplayInformation> CurrentSubtypes { get; }

        /// <summary>
        /// Setting the name will not invoke the Normalize-Methods
        /// </summary>
        KeywordAndDisplayInformation? SelectedLibrary { get; set; }

        /// <summary>
        /// True if during a multiselection the Selections are different and an individual case has to be checked further
        /// Setting the value to true will not "normalize" (well, it currently does not even have a normalize method)
        /// </summary>
        bool IsMixedSelection { get; set; }

        /// <summary>
        /// True if during a multiselection not all selections are a existing objects
        /// Well, it is only true if all items have different keywords, but this will be a normal "IsMixedSelection"
        /// So it is true if corrupt objects are selected like "none" or maybe "ADK_" + GUID with no library entry existing
        /// Setting the value to true will not "normalize" (well, it currently does not even have a normalize method)
        /// </summary>
        bool SelectedNonExistingValues { get; }

        /// <summary>
        /// Setting the value will not invoke the Normalize-Methods
        /// </summary>
        KeywordAndDisplayInformation? SelectedType { get; set; }

        /// <summary>
        /// Setting the value will not invoke the Normalize-Methods
        /// </summary>
        KeywordAndDisplayInformation? SelectedSubType { get; set; }

        /// <summary>
        /// Null if no GenericLibrary Object is assigned
        /// Setting the value will not "normalize" (see <see cref="SelectedLibrary" /> for more information)
        /// In multi selection mode the "First" selected value is returned. The order is not guaranteed!
        /// </summary>
        /// <remarks>
        /// When SelectedObject is changed this method does quite a bit of work. Set <see cref="SelectionChangedAndEventsProcessed"/> always if you want to be 100% sure
        /// that the this is first finished
        /// </remarks>
        object SelectedObject { get; set; }

        /// <summary>
        /// List of selected objects. There can be more than one object returned when multi-select is enabled.
        /// </summary>
        IList<object> SelectedObjects { get; }

        /// <summary>
        /// Return the expected Object Type of this source library
        /// </summary>
        Type LibraryObjectType { get; }

        /// <summary>
        /// Select next Object of the Library based on the current object
        /// </summary>
        /// <param name="numLevelsSelectedFromCode">Defines how many levels should always be selected from code</param>
        /// <param name="numLevelsUserSelectable">Defines how many levels need to be set, -1 == to the bottom</param>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        void SelectNext(int numLevelsSelectedFromCode = 0, int numLevelsUserSelectable = -1);

        /// <summary>
        /// Select previous Object of the Library based on the current object
        /// </summary>
        /// <param name="numLevelsSelectedFromCode">Defines how many levels should always be selected from code</param>
        /// <param name="numLevelsUserSelectable">Defines how many levels need to be set, -1 == to the bottom</param>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        void SelectPrevious(int numLevelsSelectedFromCode = 0, int numLevelsUserSelectable = -1);

        /// <summary>
        /// Set current selected Values
        /// This can be used when the Selection is restored e.g. from 
        /// storing the current Identifier to be valid over a comlplete
        /// reboot
        /// </summary>
        /// <param name="identifier"></param>
        void SelectBasedOnIdentifier(string identifier);

        /// <summary>
        /// This method starts at the library root selecting the first library it finds with a given identifier
        /// </summary>
        /// <param name="identifier">Complete Identifier as described by "LibraryEntryIdentifier" in the filtering interfaces</param>
        void SelectPreviousLibraryLevelBasedOnIdentifier(string identifier);

        /// <summary>
        /// Reconstruct the Identifier from the current selection
        /// Needed e.g. to store current selection for restore
        /// </summary>
        /// <returns></returns>
        string ReconstructIdentifierFromSelection();

        /// <summary>
        /// SelectionChanged Event Wich also passes Information from AllDataBase which "eventType" is "PreviewChange"
        /// </summary>
        event EventHandler<IFilteredLibraryEventArgs> SelectionChanged;

        /// <summary>
        /// Same as <see cref="SelectionChanged"/> but gets raised when all events (especially messaging events) are processed
        /// </summary>
        event EventHandler<IFilteredLibraryEventArgs> SelectionChangedAndEventsProcessed;
    }
}
