/*
 * Event data holding the selection before and after a change as arrays of nullable entries, plus a
 * settable Canceled flag.
 */
using System;

namespace DentalConfig.GenericLibrary
{
    public class IFilteredLibraryEventArgs :  EventArgs
    {
        public System.Nullable<KeywordAndDisplayInformation>[] OldSelection { get; set; }
        public System.Nullable<KeywordAndDisplayInformation>[] NewSelection { get; set; }
        public bool Canceled { get; set; }
    }
}
