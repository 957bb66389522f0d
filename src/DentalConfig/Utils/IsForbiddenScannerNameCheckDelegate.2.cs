/*
 * Checks a scanner name and also reports an optional trial-period end date.
 */
using System;

namespace DentalConfig.Utils;
public delegate bool IsForbiddenScannerNameCheckDelegate(string scannerName, out DateTime? trialPeriodEnd);
