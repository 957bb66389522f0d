using DentalConfig.Objects;
using DentalConfig.Pages;
using DentalConfig.Utils;
using DentalConfig.Utils.RESTApi;
using System.Collections.Concurrent;

namespace DentalConfig
{
  /// <summary>
  /// Has no message or inner exception, so only the exception type tells a catcher anything.
  /// </summary>
  public class solverenWERShutdownException : Exception
  {
    public solverenWERShutdownException()
    {
    }
  }

  public class solverenWMIErrorException : Exception
  {
    /// <summary>
    /// Process-wide count shared by every instance and never reset here. It counts constructions,
    /// not throws, so an instance built but never thrown still counts.
    /// </summary>
    private static int _solverenWMIErrorExceptionCount = 0;
    
    public solverenWMIErrorException(string queryType)
      : base($"WMIErrorException(Query={queryType})")
    {
      solverenWMIErrorExceptionCountIncrease();
    }

    /// <summary>
    /// The message includes the inner exception messages as text. The inner exception is also kept
    /// as InnerException.
    /// </summary>
    public solverenWMIErrorException(string queryType, Exception innerException)
        : base($"WMIErrorException(Query={queryType}, InnerExceptionMessage={ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(innerException)})", innerException)
    {
      solverenWMIErrorExceptionCountIncrease();
    }

    /// <summary>
    /// Chains to the string constructor, so the count rises once, not twice.
    /// </summary>
    public solverenWMIErrorException()
      : this("undefined")
    {
    }

    public static int solverenWMIErrorExceptionCountIncrease()
    { 
      // Interlocked stops concurrent constructions from losing increments. It returns the new
      // value, so the first call returns 1.
      return Interlocked.Increment(ref _solverenWMIErrorExceptionCount);
    }

    public static int solverenWMIErrorExceptionCount
    {  get 
      {      
        // A plain read. An int read is never torn, but it may miss an increment made at the same
        // moment.
        return _solverenWMIErrorExceptionCount;
      } 
    }
  }

  /// <summary>
  /// Provides the traceability information regarding a specific error report
  /// </summary>
  public class ErrorReportTraceabilityMetaData
  {
    /// <remarks>
    /// Creates a new instance
    /// </remarks>
    /// <param name="now">creation date (time) of the error report, defaults to DateTime.Now</param>
    /// <param name="guid">the ErrorReportGuid, defaults to a new random guid</param>    
    public ErrorReportTraceabilityMetaData(DateTime? now = null, string? guid = null)
    {
      // Each omitted argument gets a fresh value, so two reports built without arguments get
      // different ids.
      ErrorReportGuid = guid ?? Guid.NewGuid().ToString();
      // Uses local time, not UTC. The property is nullable, but after this constructor it is set
      // unless an initializer later assigns null.
      ErrorReportNow = now ?? DateTime.Now;
    }

    /// <summary>
    /// unique identification of the error report expressed as a guid
    /// </summary>
    public string ErrorReportGuid { get; init; }

    /// <summary>
    /// timestamp of the moment, the error report was created
    /// </summary>
    public DateTime? ErrorReportNow { get; init; }
  }

  /// <summary>
  /// Holds additional data regarding a specific error report
  /// (this is used in the HandleExceptionEventArgs class)
  /// </summary>
  public class ErrorReportTraceability
  {
    public ErrorReportTraceabilityMetaData ErrorReportTraceabilityMetaData;

    /// <summary>
    /// The final error reported as a string, generated from the caught exception
    /// </summary>
    public string ErrorString;

    /// <summary>
    /// The error message extracted from the ErrorString attribute
    /// </summary>
    public string ErrorMessage;

    public bool WasHandled;

    /// <summary>
    /// Optionally forces an online error report in case of a cloud or server issue 
    /// such as an http request timeout exceeding the timeout limit, defaults to null
    /// </summary>
    public bool? ForceOnlineReportDueToCloudOrServerIssue;

    /// <remarks>
    /// Provides values for an error report traceability instance    
    /// </remarks>
    /// <param name="metaData">the unique instance of ErrorReportTraceabilityMetaData of this error report</param>
    /// <param name="errorMessage">the extracted error message from the ErrorString attribute</param>
    /// <param name="errorString">the final error reported as a string, generated from the caught exception</param>
    /// <param name="wasHandled">true if a try-catch block caught the error and is now handling it, false otherwise</param>
    public ErrorReportTraceability(ErrorReportTraceabilityMetaData metaData, string errorMessage, string errorString,  
                                    bool wasHandled, bool isWERException, bool? forceOnlineReportDueToCloudOrServerIssue = null)
    {
      ErrorReportTraceabilityMetaData = metaData;
      ErrorMessage = errorMessage;
      ErrorString = errorString;
      WasHandled = wasHandled;
      IsWERException = isWERException;
      ForceOnlineReportDueToCloudOrServerIssue = forceOnlineReportDueToCloudOrServerIssue;
    }

    public bool IsWERException;
  }
}
