using System.Windows;

namespace DentalConfig
{
  /// <summary>
  /// Holds event handling properties of a reported exception
  /// </summary>
  public class HandleExceptionEventArgs : EventArgs
  {
    public ErrorReportTraceabilityMetaData ErrorReportTraceabilityMetaData;

    /// <summary>
    /// Nullable, unlike the metadata field, so handlers must check for null before using it.
    /// </summary>
    public ErrorReportTraceability? ErrorReportTraceability;

    public bool WasHandled;

    /// <summary>
    /// Optionally forces an online error report in case of a cloud or server issue 
    /// such as an http request timeout exceeding the timeout limit, defaults to null
    /// </summary>
    public bool? ForceOnlineReportDueToCloudOrServerIssue;
  }

  /// <summary>
  /// Holds no state. Every call goes to the static ErrorReporting, so all instances share the same
  /// reporter.
  /// </summary>
  public class ErrorReportingService : IErrorReportingService
  {
    public void AddSessionEvent(string eventDescription)
    {
      ErrorReporting.AddSessionEvent(eventDescription);
    }

    public void HandleException(Exception exception)
    {
      // This overload always reports the exception as unhandled.
      ErrorReporting.HandleException(exception, false);
    }

    public void HandleException(Exception exception, bool wasHandled, string additionalInformation)
    {
      ErrorReporting.HandleException(exception, wasHandled, additionalInformation);
    }

    /// <summary>
    /// A report without a window is the one of a handled exception.
    /// </summary>
    public void HandleException(Exception exception, bool suppressExceptionWindow)
    {
      ErrorReporting.HandleException(exception, suppressExceptionWindow);
    }

    public string GetMetaData(string key)
    {
      return ErrorReporting.GetMetaData(key);
    }
  }
}
