/*
 * Exercises the static ErrorReporting service: handled and unhandled reports, the metadata and
 * statistic counters gathered into them, an idle monitor's counters, session-event logging, and
 * posting report data over HTTP. Its state is global and lasts across tests, so keys and texts
 * carry a SharedClassesTests prefix and reports are found with Last and a unique text. ReportData
 * subscribes to the gather event for one HandleException call only and returns the collection
 * built for its own exception.
 */
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using DentalConfig.ApplicationMonitoring;
using DentalConfig.Services.ApplicationMonitoring;
using Xunit;

namespace DentalConfig.Tests;

public class SharedClassesTests
{
    [Fact]
    public void AHandledReportCarriesItsGuidTheSessionMetadataAndStatistics()
    {
        ErrorReporting.AddMetaData("SharedClassesTests.Key", "value");
        // Counts registered for one feature add up: 2 and 3 appear as "5" under the Statistic.
        // prefix.
        ErrorReporting.RegisterStatisticEvent("SharedClassesTests.Feature", 2, false, false);
        ErrorReporting.RegisterStatisticEvent("SharedClassesTests.Feature", 3, false, false);
        var gathered = ReportData(new InvalidOperationException("outer", new IOException("inner")), "extra info");

        var report = ErrorReporting.ErrorReports.Last(r => r.ErrorString.Contains("extra info"));
        var guid = report.ErrorReportTraceabilityMetaData.ErrorReportGuid;
        Assert.True(report.WasHandled);
        Assert.Contains("inner", report.ErrorMessage);
        // Handling a report also stores its guid as session metadata, so the gather handler and
        // later lookups see the same value.
        Assert.Equal(guid, ErrorReporting.GetMetaData("ErrorReportGuid"));
        Assert.Equal(guid, gathered["ErrorReportGuid"]);
        Assert.Equal(ErrorReporting.StartGuid, gathered["StartGuid"]);
        Assert.Equal("value", gathered["SharedClassesTests.Key"]);
        Assert.Equal("5", gathered["Statistic.SharedClassesTests.Feature"]);
        Assert.Null(ErrorReporting.GetMetaData("SharedClassesTests.NeverAdded"));
    }

    /// <summary>
    /// The stub gives fixed answers and a settable idle time, so the test controls what the monitor
    /// reports.
    /// </summary>
    private class IdleService : IApplicationIdleMonitorService
    {
        public bool? AppActivated => true;
        public TimeSpan UnidleTimeOverall { get; set; }
        public TimeSpan IdleTimeOverall { get; set; }
        public uint? CurrentUserInputIdleTimeInMilliseconds => 0;
    }

    private class StatisticsService : IApplicationStatisticsService
    {
        public int StatisticsLogUsage(string FeatureName) => 0;
        public int StatisticsLogUsageWithCount(string FeatureName, uint count) => 0;
    }

    private static NameValueCollection ReportData(Exception exception, string additionalInformation)
    {
        NameValueCollection gathered = null;
        // The handler keeps only the collection built for this exception and ignores reports
        // raised elsewhere while it is subscribed.
        OnHandleExceptionGatherAdditionalMetaDataHandler gather = (text, exc, wasHandled, force, nv) =>
        {
            if (exc == exception) gathered = nv;
        };
        ErrorReporting.OnHandleExceptionGatherAdditionalMetaData += gather;
        try
        {
            ErrorReporting.HandleException(exception, true, additionalInformation);
        }
        finally
        {
            // The event is static, so unsubscribing in finally keeps this handler out of later
            // tests' reports.
            ErrorReporting.OnHandleExceptionGatherAdditionalMetaData -= gather;
        }
        return gathered;
    }

    [Fact]
    public void AnIdleMonitorRegisteredForStatisticsIsInTheReportsUntilItIsDisposed()
    {
        var idle = new IdleService();
        var monitor = new ApplicationIdleMonitorForStatistics("SharedClassesTestsMonitor", null, true, idle, new StatisticsService());
        idle.IdleTimeOverall = TimeSpan.FromSeconds(30);
        // This is the key under which the monitor's idle time shows in report metadata; 30 seconds
        // appears as "30".
        var idleKey = monitor.BuildCounterName("Idle");

        Assert.Equal("30", ReportData(new Exception("SharedClassesTests report data"), null)[idleKey]);
        // Disposing without emitting takes the monitor out of report gathering, so the key
        // disappears.
        monitor.DisposeWithoutEmitting();
        Assert.Null(ReportData(new Exception("SharedClassesTests report data"), null)[idleKey]);
    }

    [Fact]
    public void AnUnhandledExceptionIsRecordedWhereNoReportBoxCanShow()
    {
        // Passed only the exception, the report is recorded as unhandled.
        ErrorReporting.HandleException(new InvalidOperationException("SharedClassesTests unhandled"));

        var report = ErrorReporting.ErrorReports.Last(r => r.ErrorMessage.Contains("SharedClassesTests unhandled"));
        Assert.False(report.WasHandled);
    }

    [Fact]
    public void SessionEventsGoToTheLogFile()
    {
        var file = Path.GetTempFileName();
        ErrorReporting.LogFileName = file;
        try
        {
            ErrorReporting.AddSessionEvent("SharedClassesTests event");
        }
        finally
        {
            // LogFileName is global, so it is reset even if logging throws.
            ErrorReporting.LogFileName = null;
        }

        Assert.Contains("SharedClassesTests event", File.ReadAllText(file));
        // The in-memory entry ends with the event text; whatever comes before it is not checked.
        Assert.Contains(ErrorReporting.SessionEvents, e => e.EndsWith("SharedClassesTests event"));
    }

    [Fact]
    public async Task APostedReportReachesTheReportUrlAndAServerErrorIsAFailure()
    {
        // Binding to port 0 lets the OS choose a free port, which is then released for
        // HttpListener to claim.
        var listenerSocket = new TcpListener(IPAddress.Loopback, 0);
        listenerSocket.Start();
        int port = ((IPEndPoint)listenerSocket.LocalEndpoint).Port;
        listenerSocket.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://localhost:{port}/");
        listener.Start();
        var previousUrl = ErrorReporting.ReportURL;
        ErrorReporting.ReportURL = $"http://localhost:{port}/";
        try
        {
            var data = new NameValueCollection { ["ErrorReportGuid"] = "guid-1" };
            string body = null;
            // The server answers the first post with 200 and records its body, then answers the
            // second with 500. The two calls below rely on that order.
            var serve = Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                body = new StreamReader(context.Request.InputStream).ReadToEnd();
                context.Response.StatusCode = 200;
                context.Response.Close();
                context = await listener.GetContextAsync();
                context.Response.StatusCode = 500;
                context.Response.Close();
            });

            Assert.True(await ErrorReporting.DoPostErrorInformationManuallyAsync(data, "user text"));
            Assert.False(await ErrorReporting.DoPostErrorInformationManuallyAsync(data, "user text"));
            await serve;
            // The body is form-encoded as key=value pairs, with the space in the user text sent as
            // +.
            Assert.Contains("ErrorReportGuid=guid-1", body);
            Assert.Contains("UserText=user+text", body);

            ErrorReporting.ReportURL = null;
            Assert.False(await ErrorReporting.DoPostErrorInformationManuallyAsync(data, "user text"));
        }
        finally
        {
            ErrorReporting.ReportURL = previousUrl;
        }
    }
}
