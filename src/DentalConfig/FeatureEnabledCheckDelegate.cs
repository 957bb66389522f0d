/*
 * Reports whether a named feature is enabled, with an optional expiry date.
 */
using System;

namespace DentalConfig
{
  public delegate bool FeatureEnabledCheckDelegate(string featureName, out DateTime? ExpiringDate);
}
