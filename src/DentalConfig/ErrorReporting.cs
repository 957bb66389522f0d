using DentalConfig.ApplicationMonitoring;
using DentalConfig.Utils;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.Net.Http;
using System.Text;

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

  /// <summary>
  /// Gathers what is known about the running session (metadata, session events, statistics) and
  /// turns exceptions into error reports: each report is kept in ErrorReports, traced, handed to
  /// the OnHandleException hooks and, for an unhandled exception, shown in an ErrorReportBox from
  /// which the user may send it to ReportURL or by e-mail.
  /// </summary>
  public static class ErrorReporting
  {
    /// <summary>Invariant format of the UTC time stamps in reports and notifications.</summary>
    public const string DateTimeStampStringFormat = "yyyy-MM-dd HH:mm:ss.fff";

    /// <summary>Number of session events kept in memory and shown in a report.</summary>
    private const int MaxSessionEvents = 500;

    /// <summary>UTC start of this application session.</summary>
    public static readonly DateTime StartTime = DateTime.UtcNow;

    /// <summary>Identifies this application session in every report of it.</summary>
    public static readonly string StartGuid = Guid.NewGuid().ToString();

    public static bool IsEnabled = true;
    public static string ReportURL;
    public static bool ReportURLCheckCertificate = true;
    public static string ErrorEmail;
    public static bool OnlyHandleExceptionsButDontShowWindow;
    public static bool IncludeLoadedOrUpdatedApplicationSettingValues = true;
    public static bool SendURLCheckedByDefault = true;

    /// <summary>When set, the error report box starts the e-mail as soon as it is shown.</summary>
    public static bool SBFD;

    /// <summary>Images shown in the error report box (PNG or other System.Drawing formats).</summary>
    public static Stream WarningImageStream;
    public static Stream ErrorOccuredInCurrentSessionImageStream;

    /// <summary>The QR code of the error report box: on/off, QR version, module size and the text length cap.</summary>
    public static bool QRCodeEnabled = true;
    public static int QRCodeVersion = 10;
    public static int QRCodePixelPerModule = 4;
    public static int QRCodeMaxLetters = 119;

    /// <summary>Raised for every report, so the host can add its own metadata to it.</summary>
    public static event OnHandleExceptionGatherAdditionalMetaDataHandler OnHandleExceptionGatherAdditionalMetaData;

    /// <summary>Raised for every report before it is shown; a handler may hand back an action that
    /// the error report box runs as soon as it is open (e.g. saving the user's work).</summary>
    public static event OnHandleExceptionEventHandler OnHandleException;

    public static class WindowsErrorReportingInterface
    {
      /// <summary>True while the host runs its Windows Error Reporting recovery procedure: the
      /// report box then runs its action at once instead of queueing it on the dispatcher.</summary>
      public static bool RecoveryProcedureRunning { get; set; }
    }

    private static readonly object _lock = new object();
    private static readonly ConcurrentDictionary<string, string> _metaData = new ConcurrentDictionary<string, string>();
    private static readonly LinkedList<string> _sessionEvents = new LinkedList<string>();
    private static readonly Dictionary<string, ulong> _statisticEvents = new Dictionary<string, ulong>();
    private static readonly List<ErrorReportTraceability> _errorReports = new List<ErrorReportTraceability>();
    private static readonly List<ApplicationIdleMonitorForStatistics> _idleMonitors = new List<ApplicationIdleMonitorForStatistics>();
    private static bool _initialized;
    private static string _logFileName;

    /// <summary>File that every session event is appended to; null keeps them in memory only.</summary>
    public static string LogFileName
    {
      get { return _logFileName; }
      set
      {
        lock (_lock)
        {
          _logFileName = value;
        }
        AddSessionEvent("LogFileName(" + value + ")");
      }
    }

    /// <summary>The reports of this session, oldest first (a copy).</summary>
    public static List<ErrorReportTraceability> ErrorReports
    {
      get
      {
        lock (_lock)
        {
          return new List<ErrorReportTraceability>(_errorReports);
        }
      }
    }

    /// <summary>The session events in memory, oldest first (a copy).</summary>
    public static List<string> SessionEvents
    {
      get
      {
        lock (_lock)
        {
          return _sessionEvents.ToList();
        }
      }
    }

    public static string ErrorReportHeader => Text("ErrorReportHeader");
    public static string ErrorReportSendQuestion => Text("ErrorReportSendQuestion");
    public static string ErrorOccured => Text("ErrorOccured");
    public static string ErrorAdditionalInfo => Text("ErrorAdditionalInfo");
    public static string ErrorCorruptedDataHint => Text("ErrorCorruptedDataHint");
    public static string ErrorReportOpenInExplorer => Text("ErrorReportOpenInExplorer");
    public static string ErrorReportCopyToClipboard => Text("ErrorReportCopyToClipboard");
    public static string ErrorReportEmailButton => Text("ErrorReportEmailButton");

    /// <summary>The translation of the keyword; the keyword itself when it has none, as with ConfigBase.Translation[keyword].</summary>
    private static string Text(string keyword)
    {
      try
      {
        if (ConfigBase.Translation.TryTranslate(keyword, out string translation) && !string.IsNullOrWhiteSpace(translation))
        {
          return translation;
        }
      }
      catch (Exception)
      {
        // no translation available (yet)
      }
      return keyword;
    }

    /// <summary>
    /// Called once from ConfigBase's static constructor: records the session's fixed metadata and
    /// reports exceptions that nobody caught.
    /// </summary>
    public static void OnConfigBaseInitializeErrorReporting()
    {
      lock (_lock)
      {
        if (_initialized)
        {
          return;
        }
        _initialized = true;
      }

      AddMetaData("StartGuid", StartGuid);
      AddMetaData("StartTimeUtc", StartTime.ToString(DateTimeStampStringFormat, CultureInfo.InvariantCulture));
      AddMetaData("OSVersion", Environment.OSVersion.VersionString);
      AddMetaData("CLRVersion", Environment.Version.ToString());
      AddMetaData("Is64BitProcess", Environment.Is64BitProcess ? "true" : "false");
      AddMetaData("ProcessorCount", Environment.ProcessorCount.ToString(CultureInfo.InvariantCulture));
      AddMetaData("CommandLine", Environment.CommandLine);

      AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
      {
        if (e.ExceptionObject is Exception exception)
        {
          HandleException(exception, false, e.IsTerminating ? "UnhandledExceptionIsTerminating" : "UnhandledException");
        }
      };
      TaskScheduler.UnobservedTaskException += (sender, e) =>
      {
        e.SetObserved();
        HandleException(e.Exception, true, "UnobservedTaskException");
      };
    }

    public static void AddMetaData(string key, string value)
    {
      if (key == null)
      {
        return;
      }
      _metaData[key] = value ?? "";
    }

    /// <summary>Null when the key was never added.</summary>
    public static string GetMetaData(string key)
    {
      if (key != null && _metaData.TryGetValue(key, out string value))
      {
        return value;
      }
      return null;
    }

    /// <summary>
    /// Adds a time-stamped line to the session's event log (in memory, the trace and LogFileName).
    /// </summary>
    public static void AddSessionEvent(string eventDescription)
    {
      var line = DateTime.UtcNow.ToString(DateTimeStampStringFormat, CultureInfo.InvariantCulture) + " " + eventDescription;
      string logFileName;
      lock (_lock)
      {
        _sessionEvents.AddLast(line);
        while (_sessionEvents.Count > MaxSessionEvents)
        {
          _sessionEvents.RemoveFirst();
        }
        logFileName = _logFileName;
      }

      Trace.WriteLine("SessionEvent: " + eventDescription);

      if (!string.IsNullOrWhiteSpace(logFileName))
      {
        try
        {
          lock (_sessionEvents)
          {
            File.AppendAllText(logFileName, line + Environment.NewLine);
          }
        }
        catch (Exception ex)
        {
          Trace.WriteLine("ErrorReportingLogFileWriteFailed(" + logFileName + "): " + ex.Message);
        }
      }
    }

    /// <summary>
    /// Counts a statistic event (a feature use, idle seconds, ...) for the reports of this session.
    /// </summary>
    public static void RegisterStatisticEvent(string featureName, uint count, bool alsoToSessionEventLog, bool alsoToTrace)
    {
      if (string.IsNullOrEmpty(featureName))
      {
        return;
      }
      lock (_lock)
      {
        _statisticEvents.TryGetValue(featureName, out ulong current);
        _statisticEvents[featureName] = current + count;
      }
      if (alsoToSessionEventLog)
      {
        AddSessionEvent("Statistic(" + featureName + "," + count.ToString(CultureInfo.InvariantCulture) + ")");
      }
      if (alsoToTrace)
      {
        Trace.WriteLine("Statistic(" + featureName + "," + count.ToString(CultureInfo.InvariantCulture) + ")");
      }
    }

    public static void RegisterApplicationIdleMonitorForStatistics(ApplicationIdleMonitorForStatistics monitor)
    {
      if (monitor == null)
      {
        return;
      }
      lock (_lock)
      {
        if (!_idleMonitors.Contains(monitor))
        {
          _idleMonitors.Add(monitor);
        }
      }
    }

    public static void UnregisterApplicationIdleMonitorForStatistics(ApplicationIdleMonitorForStatistics monitor)
    {
      lock (_lock)
      {
        _idleMonitors.Remove(monitor);
      }
    }

    public static void HandleException(Exception exception)
    {
      HandleException(exception, false, null);
    }

    public static void HandleException(Exception exception, bool treatAsHandled)
    {
      HandleException(exception, treatAsHandled, null);
    }

    /// <summary>
    /// Makes an error report of the exception. wasHandled: a catch block caught it and the program
    /// goes on, so the report is recorded but no window is shown (unless the setting
    /// ErrorReportingShowAllExceptions asks for it). An unhandled exception shows the error report box.
    /// </summary>
    public static void HandleException(Exception exception, bool wasHandled, string additionalInformation)
    {
      if (exception == null)
      {
        return;
      }

      var metaData = new ErrorReportTraceabilityMetaData();
      // a handler of OnHandleException may ask for the report to go online at once
      bool? forceOnline = null;
      NameValueCollection nv = null;
      string errorString = null;
      ErrorReportTraceability traceability = null;
      try
      {
        AddMetaData("ErrorReportGuid", metaData.ErrorReportGuid);
        nv = GatherReportData(metaData, wasHandled);
        errorString = BuildErrorString(exception, wasHandled, additionalInformation, metaData);

        var gather = OnHandleExceptionGatherAdditionalMetaData;
        if (gather != null)
        {
          try
          {
            gather(errorString, exception, wasHandled, forceOnline, nv);
          }
          catch (Exception ex)
          {
            Trace.WriteLine("ErrorReportingGatherAdditionalMetaDataFailed: " + ex);
          }
        }

        traceability = new ErrorReportTraceability(metaData, ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(exception), errorString, wasHandled, exception is solverenWERShutdownException, forceOnline);
        lock (_lock)
        {
          _errorReports.Add(traceability);
        }

        AddSessionEvent("HandleException(ErrorReportGuid=" + metaData.ErrorReportGuid + ", WasHandled=" + wasHandled + ", Message=\"" + traceability.ErrorMessage + "\")");
        Trace.WriteLine("ErrorReport: " + errorString);
      }
      catch (Exception ex)
      {
        // reporting must never throw into the code that reported
        Trace.WriteLine("ErrorReportingFailed: " + ex + " while reporting " + exception);
        return;
      }

      if (Debugger.IsAttached && ReadOrDefault(() => (wasHandled ? ConfigBase.ApplicationSettings.ErrorReportingDebugBreakOnHandled : ConfigBase.ApplicationSettings.ErrorReportingDebugBreak) == true, false))
      {
        Debugger.Break();
      }

      Action customSaveAction = null;
      var handlers = OnHandleException;
      if (handlers != null)
      {
        var args = new HandleExceptionEventArgs
        {
          ErrorReportTraceabilityMetaData = metaData,
          ErrorReportTraceability = traceability,
          WasHandled = wasHandled,
          ForceOnlineReportDueToCloudOrServerIssue = forceOnline,
        };
        try
        {
          handlers(exception, wasHandled, forceOnline == true, errorString, args, ref customSaveAction);
        }
        catch (Exception ex)
        {
          Trace.WriteLine("ErrorReportingOnHandleExceptionFailed: " + ex);
        }
        traceability.WasHandled = args.WasHandled;
        wasHandled = args.WasHandled;
        forceOnline = args.ForceOnlineReportDueToCloudOrServerIssue;
        traceability.ForceOnlineReportDueToCloudOrServerIssue = forceOnline;
      }

      // WMI failures are handled where they happen; from the configured count on, the first one is
      // shown anyway (as a report box or, after a delay, as a message box), and may go online
      var wmiError = FindWMIErrorException(exception);
      if (wmiError != null && TryTakeForceShowWMIError(out bool wmiAsErrorReport, out bool wmiReportOnline, out int wmiMessageBoxDelay))
      {
        if (wmiReportOnline)
        {
          forceOnline = true;
        }
        if (wmiAsErrorReport)
        {
          wasHandled = false;
        }
        else
        {
          var message = wmiError.Message;
          Task.Delay(Math.Max(0, wmiMessageBoxDelay)).ContinueWith(t => ShowWMIErrorMessageBox(message));
        }
      }

      // for unit tests the report goes to the given file (or console) and nowhere else
      var unitTestTarget = ReadOrDefault(() => ConfigBase.ApplicationSettings.ErrorReportingWriteToFileAndExitForUnitTests, null);
      if (unitTestTarget != null)
      {
        WriteReportForUnitTests(unitTestTarget, errorString, nv);
        if (!wasHandled)
        {
          Environment.Exit(1);
        }
        return;
      }

      if (forceOnline == true && IsEnabled)
      {
        var data = new NameValueCollection(nv);
        data["ErrorText"] = errorString;
        Task.Run(() => DoPostErrorInformationManuallyAsync(data, "ForceOnlineReportDueToCloudOrServerIssue"));
      }

      if (!IsEnabled || OnlyHandleExceptionsButDontShowWindow || ReadOrDefault(() => ConfigBase.HasHardShutdownStarted, false))
      {
        return;
      }

      if (!wasHandled || ReadOrDefault(() => ConfigBase.ApplicationSettings.ErrorReportingShowAllExceptions, false))
      {
        try
        {
          ShowErrorReportBox(metaData, errorString, nv, customSaveAction);
        }
        catch (Exception ex)
        {
          // e.g. no Windows Forms where the box should show: the report stays recorded
          Trace.WriteLine("ErrorReportBoxFailed: " + ex);
        }
      }
    }

    /// <summary>
    /// Posts an error report's data and the user's text to ReportURL. True when the server took it.
    /// </summary>
    public static async Task<bool> DoPostErrorInformationManuallyAsync(NameValueCollection errorData, string userText)
    {
      if (string.IsNullOrWhiteSpace(ReportURL))
      {
        AddSessionEvent("ErrorReportPostSkipped(NoReportURL)");
        return false;
      }

      var fields = new List<KeyValuePair<string, string>>();
      var data = errorData ?? GatherReportData(null, true);
      for (int i = 0; i < data.Count; i++)
      {
        fields.Add(new KeyValuePair<string, string>(data.GetKey(i) ?? "", data.Get(i) ?? ""));
      }
      fields.Add(new KeyValuePair<string, string>("UserText", userText ?? ""));
      fields.Add(new KeyValuePair<string, string>("SessionEvents", string.Join(Environment.NewLine, SessionEvents)));

      try
      {
        using (var handler = new HttpClientHandler())
        {
          if (!ReportURLCheckCertificate)
          {
            handler.ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;
          }
          using (var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(60) })
          using (var content = new FormUrlEncodedContent(fields))
          using (var response = await client.PostAsync(ReportURL, content).ConfigureAwait(false))
          {
            AddSessionEvent("ErrorReportPost(ErrorReportGuid=" + data.Get("ErrorReportGuid") + ", Status=" + (int)response.StatusCode + ")");
            return response.IsSuccessStatusCode;
          }
        }
      }
      catch (Exception ex)
      {
        AddSessionEvent("ErrorReportPostFailed(ErrorReportGuid=" + data.Get("ErrorReportGuid") + ", " + ex.Message + ")");
        return false;
      }
    }

    private static NameValueCollection GatherReportData(ErrorReportTraceabilityMetaData metaData, bool wasHandled)
    {
      var nv = new NameValueCollection();
      if (metaData != null)
      {
        nv["ErrorReportGuid"] = metaData.ErrorReportGuid;
        nv["NowTimeStampUtc"] = (metaData.ErrorReportNow ?? DateTime.Now).ToUniversalTime().ToString(DateTimeStampStringFormat, CultureInfo.InvariantCulture);
        nv["WasHandled"] = wasHandled ? "true" : "false";
      }
      nv["StartGuid"] = StartGuid;
      nv["StartTimeUtc"] = StartTime.ToString(DateTimeStampStringFormat, CultureInfo.InvariantCulture);
      foreach (var pair in _metaData.OrderBy(p => p.Key, StringComparer.Ordinal))
      {
        if (nv[pair.Key] == null)
        {
          nv[pair.Key] = pair.Value;
        }
      }

      if (IncludeLoadedOrUpdatedApplicationSettingValues)
      {
        try
        {
          AddLoadedOrUpdatedApplicationSettingValues(nv);
        }
        catch (Exception ex)
        {
          Trace.WriteLine("ErrorReportingApplicationSettingValuesFailed: " + ex.Message);
        }
      }

      lock (_lock)
      {
        foreach (var pair in _statisticEvents.OrderBy(p => p.Key, StringComparer.Ordinal))
        {
          nv["Statistic." + pair.Key] = pair.Value.ToString(CultureInfo.InvariantCulture);
        }
        foreach (var monitor in _idleMonitors)
        {
          try
          {
            var (applicationDuration, idleTime, unidleTime) = monitor.GetSnapshot();
            nv[monitor.BuildCounterName("Duration")] = ApplicationIdleMonitorForStatistics.TimeSpanToUIntSeconds_Saturated(applicationDuration).ToString(CultureInfo.InvariantCulture);
            nv[monitor.BuildCounterName("Idle")] = ApplicationIdleMonitorForStatistics.TimeSpanToUIntSeconds_Saturated(idleTime).ToString(CultureInfo.InvariantCulture);
            nv[monitor.BuildCounterName("Unidle")] = ApplicationIdleMonitorForStatistics.TimeSpanToUIntSeconds_Saturated(unidleTime).ToString(CultureInfo.InvariantCulture);
          }
          catch (Exception ex)
          {
            Trace.WriteLine("ErrorReportingIdleMonitorSnapshotFailed: " + ex.Message);
          }
        }
      }
      return nv;
    }

    /// <summary>The settings that configuration files or the command line set, with their source.</summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void AddLoadedOrUpdatedApplicationSettingValues(NameValueCollection nv)
    {
      foreach (var pair in ApplicationSettingsProviderBase.GetLoadedOrUpdatedApplicationSettingValuesToSourceAndValue().OrderBy(p => p.Key, StringComparer.Ordinal))
      {
        nv["ApplicationSetting." + pair.Key] = Convert.ToString(pair.Value.Value, CultureInfo.InvariantCulture) + " (" + pair.Value.Key + ")";
      }
    }

    private static string BuildErrorString(Exception exception, bool wasHandled, string additionalInformation, ErrorReportTraceabilityMetaData metaData)
    {
      var sb = new StringBuilder();
      sb.Append("ErrorReportGuid: ").Append(metaData.ErrorReportGuid).Append(Environment.NewLine);
      sb.Append("Time (UTC): ").Append((metaData.ErrorReportNow ?? DateTime.Now).ToUniversalTime().ToString(DateTimeStampStringFormat, CultureInfo.InvariantCulture)).Append(Environment.NewLine);
      sb.Append("StartGuid: ").Append(StartGuid).Append(Environment.NewLine);
      sb.Append("WasHandled: ").Append(wasHandled).Append(Environment.NewLine);
      sb.Append("Message: ").Append(ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(exception)).Append(Environment.NewLine);
      if (!string.IsNullOrEmpty(additionalInformation))
      {
        sb.Append("AdditionalInformation: ").Append(additionalInformation).Append(Environment.NewLine);
      }
      sb.Append(Environment.NewLine).Append(exception).Append(Environment.NewLine);

      var events = SessionEvents;
      if (events.Count > 0)
      {
        sb.Append(Environment.NewLine).Append("Session events:").Append(Environment.NewLine);
        foreach (var e in events)
        {
          sb.Append(e).Append(Environment.NewLine);
        }
      }
      return sb.ToString();
    }

    // The settings are read in lambdas of their own: code without a running ConfigBase (or without
    // WPF) then still gets its reports.
    private static T ReadOrDefault<T>(Func<T> read, T fallback)
    {
      try
      {
        return read();
      }
      catch (Exception)
      {
        return fallback;
      }
    }

    private static solverenWMIErrorException FindWMIErrorException(Exception exception)
    {
      for (var e = exception; e != null; e = e.InnerException)
      {
        if (e is solverenWMIErrorException wmiError)
        {
          return wmiError;
        }
      }
      return null;
    }

    private static bool TryTakeForceShowWMIError(out bool asErrorReport, out bool reportOnline, out int messageBoxDelay)
    {
      asErrorReport = false;
      reportOnline = false;
      messageBoxDelay = 0;
      try
      {
        return TakeForceShowWMIError(out asErrorReport, out reportOnline, out messageBoxDelay);
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// The ErrorReportingForceShowWMIErrorException* settings: on, not shown yet, and at least
    /// Count WMI errors so far. Marks it shown.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static bool TakeForceShowWMIError(out bool asErrorReport, out bool reportOnline, out int messageBoxDelay)
    {
      var settings = ConfigBase.ApplicationSettings;
      asErrorReport = settings.ErrorReportingForceShowWMIErrorExceptionAsErrorReport;
      reportOnline = settings.ErrorReportingForceShowWMIErrorExceptionReportedOnline;
      messageBoxDelay = settings.ErrorReportingForceShowWMIErrorExceptionMessageBoxDelay;
      lock (_lock)
      {
        if (!settings.ErrorReportingForceShowWMIErrorExceptionShow || settings.ErrorReportingForceShowWMIErrorExceptionShownOnce
          || solverenWMIErrorException.solverenWMIErrorExceptionCount < settings.ErrorReportingForceShowWMIErrorExceptionCount)
        {
          return false;
        }
        settings.ErrorReportingForceShowWMIErrorExceptionShownOnce = true;
        return true;
      }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void ShowWMIErrorMessageBox(string message)
    {
      try
      {
        SolverenMessageBox.Show(message, ErrorReportHeader, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
      }
      catch (Exception ex)
      {
        Trace.WriteLine("ErrorReportingWMIErrorMessageBoxFailed: " + ex);
      }
    }

    private static void WriteReportForUnitTests(string target, string errorString, NameValueCollection nv)
    {
      var sb = new StringBuilder(errorString);
      for (int i = 0; i < nv.Count; i++)
      {
        sb.Append(nv.GetKey(i)).Append(':').Append(nv.Get(i)).Append(Environment.NewLine);
      }
      var text = sb.ToString();
      try
      {
        switch (target.ToLowerInvariant())
        {
          case "stderr":
            Console.Error.WriteLine(text);
            break;
          case "true":
          case "1":
          case "stdout":
            Console.Out.WriteLine(text);
            break;
          default:
            File.AppendAllText(target, text + Environment.NewLine);
            break;
        }
      }
      catch (Exception ex)
      {
        Trace.WriteLine("ErrorReportingWriteToFileForUnitTestsFailed(" + target + "): " + ex.Message);
      }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void ShowErrorReportBox(ErrorReportTraceabilityMetaData metaData, string errorString, NameValueCollection nv, Action customSaveAction)
    {
      void show()
      {
        try
        {
          string crashReportFile = null;
          using (var box = new ErrorReportBox(metaData))
          {
            box.ErrorText = errorString;
            box.nvData = nv;
            box.SendURL = ReportURL;
            box.SendURLChecked = SendURLCheckedByDefault && !string.IsNullOrWhiteSpace(ReportURL);
            box.ActionToDoASAP = customSaveAction;
            box.UpdateErrorContent();
            box.Shown += (s, e) =>
            {
              crashReportFile = GetCrashReportFileName(metaData);
              var text = box.ErrorText;
              box.ShowWrittenCrashReportFileLocation(crashReportFile, true);
              Task.Run(() =>
              {
                try
                {
                  Directory.CreateDirectory(Path.GetDirectoryName(crashReportFile));
                  File.WriteAllText(crashReportFile, text);
                  box.ShowWrittenCrashReportFileLocation(crashReportFile, false);
                }
                catch (Exception ex)
                {
                  Trace.WriteLine("ErrorReportFileWriteFailed(" + crashReportFile + "): " + ex.Message);
                  box.ShowWrittenCrashReportFileLocation(null, false);
                }
              });
            };
            var result = box.ShowDialog();
            AddSessionEvent("ErrorReportBoxClosed(ErrorReportGuid=" + metaData.ErrorReportGuid + ", Send=" + (result == System.Windows.Forms.DialogResult.OK) + ")");
            if (result == System.Windows.Forms.DialogResult.OK)
            {
              var data = new NameValueCollection(nv);
              data["ErrorText"] = box.ErrorText;
              var userText = box.UserText;
              Task.Run(() => DoPostErrorInformationManuallyAsync(data, userText));
            }
          }
        }
        catch (Exception ex)
        {
          Trace.WriteLine("ErrorReportBoxFailed: " + ex);
        }
      }

      // the WinForms dialog needs a single threaded apartment
      if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
      {
        show();
      }
      else
      {
        var thread = new Thread(() =>
        {
          try
          {
            show();
          }
          catch (Exception ex)
          {
            Trace.WriteLine("ErrorReportBoxFailed: " + ex);
          }
        }) { IsBackground = true, Name = "ErrorReportBox" };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();
      }
    }

    /// <summary>Report files go next to LogFileName, else into the temp folder.</summary>
    private static string GetCrashReportFileName(ErrorReportTraceabilityMetaData metaData)
    {
      var dir = !string.IsNullOrWhiteSpace(LogFileName) ? Path.GetDirectoryName(Path.GetFullPath(LogFileName)) : Path.Combine(Path.GetTempPath(), "welnodor", "ErrorReports");
      var time = (metaData.ErrorReportNow ?? DateTime.Now).ToUniversalTime().ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture);
      return Path.Combine(dir, "ErrorReport-" + time + "-" + metaData.ErrorReportGuid + ".txt");
    }
  }
}
