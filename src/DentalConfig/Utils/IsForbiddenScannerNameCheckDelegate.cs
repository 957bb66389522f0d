/*
 * Signature for a scanner-name check that returns a bool and passes back a nullable trial-period
 * end.
 */
using System;

namespace DentalConfig.Utils
{
    public delegate bool IsForbiddenScannerNameCheckDelegate(string scannerName, out DateTime? trialPeriodEnd);
}
