using DentalConfig.Ioc;
using System;
using System.Threading.Tasks;

namespace DentalConfig.Utils.Threading.Tasks;

/// <summary>
/// Reading t.Exception inside the continuation observes the failure, so it is never left
/// unobserved.
/// </summary>
public static class TaskExtensions
{
    /// <summary>
    /// Executes task without waiting for it to finish.
    /// </summary>
    /// <param name="context"> A simple string identifier to tell in the log where the <see cref="Forget(Task, string, ErrorReportingHandling, IErrorReportingService)"/> function was called from. </param>
    /// <param name="taskErrorHandling"> Defines the behaviour in case the task fails. See <see cref="ErrorReportingHandling"/>.</param>
    /// <param name="errorReportingService">The error reporting service used to report a failure of the task</param>
    public static IAsyncResult Forget(this Task task, string context, ErrorReportingHandling taskErrorHandling = ErrorReportingHandling.Default, IErrorReportingService errorReportingService = null)
    {
        // Uses the passed service first, then the registered one, then a new instance.
        errorReportingService ??= DependencyLocator.GetDependency<IErrorReportingService>() ?? new ErrorReportingService();
        return task.ContinueWith(t =>
        {
            if (t.IsFaulted && t.Exception != null)
            {
                // Cancellation-like failures only leave a session event and are never reported as
                // errors.
                if (ExceptionHelper.IsOperationCancelledExceptionOrSimilarCause(t.Exception, ignoreShutdownExceptions: true))
                {
                    errorReportingService.AddSessionEvent($"FireAndForgetTaskFailedDueToOperationCancelled(Context=\"{context}\", Exception=\"{ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(t.Exception)}\")");
                }
                else
                {
                    errorReportingService.AddSessionEvent(
                        $"FireAndForgetTaskFailedWithException(Context=\"{context}\", Exception=\"{ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(t.Exception)}\")");
                    // SessionEventOnly stops after the event; VisibleException shows the window;
                    // any other value reports with the window suppressed.
                    if (taskErrorHandling != ErrorReportingHandling.SessionEventOnly)
                    {
                        // Wrapped so the report names the call site given in context.
                        errorReportingService.HandleException(new Exception("FireAndForgetTaskFailedWithException(Context=\"" + context + "\")", t.Exception), suppressExceptionWindow: taskErrorHandling != ErrorReportingHandling.VisibleException);
                    }
                }
            }
        }, TaskContinuationOptions.OnlyOnFaulted);
    }
}
