/*
 * Presents the static ErrorReporting calls through the IErrorReportingService interface, passing
 * each session event and exception through unchanged.
 */
using System;

namespace DentalConfig;

public class ErrorReportingService : IErrorReportingService
{
    public void AddSessionEvent(string eventDescription)
    {
        ErrorReporting.AddSessionEvent(eventDescription);
    }

    public void HandleException(Exception exception)
    {
        ErrorReporting.HandleException(exception);
    }
}
