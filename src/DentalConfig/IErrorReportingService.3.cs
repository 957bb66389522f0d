/*
 * Records session events and handles exceptions for error reporting.
 */
using System;

namespace DentalConfig
{
  public interface IErrorReportingService
  {
    void AddSessionEvent (string eventDescription);

    void HandleException (Exception exception);  
  }
}
