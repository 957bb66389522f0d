/*
 * Declares obsolete scan error codes, so every use draws a compiler warning. The codes are grouped
 * by thousands: 1000 for strategy, 2000s for scanner setup, 3000s for temporary STL files, then
 * I/O and external abort. Also declares a two-value Jaws enum.
 */
namespace dorlaNia
{
    [System.Obsolete]
    public enum ScanErrors
    {
        Unknown = -1,
        None = 0,
        UnsupportedStrategy = 1000,
        ScannerNotInitialized = 2000,
        ScannerInitializationFailed = 2001,
        TempSTLFileCannotRemove = 3000,
        TempSTLFileAfterScanNotFound = 3001,
        TempSTLFileAfterScanCannotCopyToDescFile = 3002,
        IO_AccessDenied = 10001,
        ExternalAbort = 20001
    }

    public enum Jaws
    {
        Upper,
        Lower
    }
}
