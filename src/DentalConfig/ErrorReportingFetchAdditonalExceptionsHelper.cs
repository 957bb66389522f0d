/*
 * Contract for supplying extra exceptions to error reporting, capped by a maximum count.
 */
using System;
using System.Collections.Generic;

namespace DentalConfig
{
  public interface ErrorReportingFetchAdditonalExceptionsHelper
  {
    List<Exception> ErrorReportingFetchAdditonalExceptions (int maxExceptionsToFetch);
  }
}
