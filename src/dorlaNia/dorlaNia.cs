/*
 * Defines a jaw selector and an obsolete enum of scan error codes.
 */
using System;

namespace dorlaNia
{
    public enum Jaws
    {
        Upper, Lower
    };

    /// <summary>
    /// The error codes group by thousands: strategy at 1000, scanner setup in the 2000s and
    /// temporary STL files in the 3000s.
    /// </summary>
    [Obsolete]
    public enum ScanErrors
    {
        Unknown = -1,
        None = 0,

        // Our code

        UnsupportedStrategy = 1000,

        ScannerNotInitialized = 2000,
        ScannerInitializationFailed = 2001,

        TempSTLFileCannotRemove = 3000,
        TempSTLFileAfterScanNotFound = 3001,
        TempSTLFileAfterScanCannotCopyToDescFile = 3002,

        // They kept their old error numbers

        IO_AccessDenied = 10001,

        ExternalAbort = 20001,
    };
}
