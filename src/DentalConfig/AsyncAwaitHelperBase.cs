/*
 * Provides the base for helpers that run delegates as tasks, along with process-wide bookkeeping
 * of those tasks. An AsyncTaskRunningIndicator increments a static counter and registers the
 * per-task records in a shared dictionary when it is constructed. When disposed, it removes the
 * tasks that have finished and decrements the counter. The indicator that brings the count to zero
 * raises AsyncTasksFinished, with _AsyncTasksFinishedRunning set to true only while the handlers
 * run. Error reports read the same dictionary under _staticLockObject.
 */
using System.Collections.Concurrent;
using System.Diagnostics;


#pragma warning disable 4014

// ReSharper disable CheckNamespace

namespace DentalConfig;

public abstract class AsyncAwaitHelperBase
{
    #region public properties

    public abstract Task<T> callFuncAsync<T>(Func<T> func);

    public abstract Task callFuncAsync(Action func);

    public abstract Task<T[]> callFuncAsyncMultiple<T>(params Func<T>[] funcs);

    public abstract Task callFuncAsyncMultiple(params Action[] actions);

    public abstract CancellationToken? GetCancellationTokenOfLastTask();

    /// <summary>
    /// Per-task record, kept in the static dictionary from indicator construction until that
    /// indicator's Dispose finds the task finished.
    /// </summary>
    public class RunningTaskInformation
    {
        public int? TaskId;
        public int? TaskCallerId;

        // ReSharper disable once InconsistentNaming
        public CancellationTokenSource cancelationTokenSource;

        // ReSharper disable once InconsistentNaming
        public bool? cancelationTokenWasDisposed;

        // ReSharper disable once InconsistentNaming
        public AsyncTaskRunningIndicator asyncTaskRunningIndicator;

        // ReSharper disable once InconsistentNaming
        public object asyncOperationWatchDog;

        public bool? cleanupTaskWasRun;
        public bool IsExternalTask;
        public string CreaterCallStack;

        public AsyncTaskRunningIndicator AsyncTaskRunningIndicator
        {
            get
            {
                return asyncTaskRunningIndicator;
            }
            set
            {
                asyncTaskRunningIndicator = value;
            }
        }

        public DateTime StartTime = DateTime.Now;

        public RunningTaskInformation()
        {
            // Records the stack of the thread that creates this record, which identifies the code
            // that started the task.
            CreaterCallStack = Environment.StackTrace;
        }

        public override string ToString()
        {
            var s = "RunningTaskInformation: Task StartTime: " + StartTime + " ";
            if (TaskId.HasValue)
                s += "TaskId: " + TaskId.Value + " ";
            if (TaskCallerId.HasValue)
                s += "TaskCallerId: " + TaskCallerId.Value + " ";
            s += "IsExternalTask: " + IsExternalTask + " ";
            // The nullable flags print false when they were never set.
            s += "cleanupTaskWasRun: " + (cleanupTaskWasRun ?? false) + " ";
            s += "cancelationTokenWasDisposed: " + (cancelationTokenWasDisposed ?? false) + " ";
            s += "CreaterCallStack: " + CreaterCallStack;
            return s;
        }
    }

    public static event EventHandler AsyncTasksFinished;

    /// <summary>
    /// Returns a new dictionary built under the lock and holding only unfinished tasks, so callers
    /// can iterate it without holding the lock; finished tasks stay in the underlying map until
    /// their indicator is disposed.
    /// </summary>
    public static Dictionary<Task, RunningTaskInformation> TotalRunningTasksInfos
    {
        get
        {
            lock (_staticLockObject)
            {
                return _TotalRunningTasksInfos
                    .Where(kvp => IsTaskRunningOrAboutToRunOrInAWaitingState(kvp.Key))
                    .ToDictionary(i => i.Key, i => i.Value);
            }
        }
    }

    public static string GenerateErrorReportInformationAboutTotalRunningTasks()
    {
        try
        {
            // This check reads the counter without the lock, so an idle application skips locking
            // entirely.
            if (TotalAsyncTasksRunning <= 0)
                return "";
            // Waits at most 100 ms for the lock, so an error report cannot hang on a busy
            // registry; on timeout it falls through and returns an empty string.
            if (Monitor.TryEnter(_staticLockObject, 100))
            {
                try
                {
                    var runningTasksInfos =
                        _TotalRunningTasksInfos.Where(kvp => IsTaskRunningOrAboutToRunOrInAWaitingState(kvp.Key))
                            .ToDictionary(i => i.Key, i => i.Value);

                    // set a variable you can break on
                    var s = "Background Tasks are running during error! Count: " + runningTasksInfos.Count;

                    var idx = 1;
                    // TotalRunningTasksInfos takes _staticLockObject again; Monitor locks are
                    // re-entrant on the same thread, so this does not block.
                    foreach (var kvp in TotalRunningTasksInfos)
                    {
                        // Each entry appears as "#1", a newline, then the record's ToString text.
                        s += "#" + idx++ + Environment.NewLine;
                        s += kvp.Value + Environment.NewLine;
                    }

                    return s;
                }
                finally
                {
                    Monitor.Exit(_staticLockObject);
                }
            }
        }
        catch (Exception ex)
        {
            // A failure while building the report is only traced, and an empty string is returned,
            // so error handling itself does not throw.
            Trace.WriteLine("exception happened during GenerateErrorReportInformationAboutTotalRunningTasks:" + ex.Message);
        }

        return "";
    }

    public static int TotalAsyncTasksRunning
    {
        get
        {
            // AsyncTaskRunningIndicator changes this counter only with Interlocked increment and
            // decrement.
            return _TotalAsyncTasksRunning;
        }
    }

    public static bool IsTaskRunningOrAboutToRunOrInAWaitingState(Task t)
    {
        if (t == null)
            return false;
        // && binds tighter than ||, so the test reads as Running or (not canceled, not faulted and
        // not completed). For example, a task in WaitingForActivation gives true, while a task in
        // RanToCompletion has IsCompleted set and gives false.
        if (t.Status == TaskStatus.Running || !t.IsCanceled && !t.IsFaulted && !t.IsCompleted)
            return true;
        return false;
    }
    #endregion
    #region protected properties

    // 2 technical solutions:
    // 1) redirect to main thread if we are running from background thread
    //      -- this is what we need to do now
    // 2) make all code reentrant
    protected static int _TotalAsyncTasksRunning = 0;
    public static bool _AsyncTasksFinishedRunning = false;         // is true right after _TotalAsyncTasksRunning == 0 but
                                                                     // before all tasks are really finished

    public static int CustomerID = -1;
    /// <summary>
    /// Keyed by Task; Dictionary.Add throws ArgumentException if the same Task is registered twice.
    /// </summary>
    protected static Dictionary<Task, RunningTaskInformation> _TotalRunningTasksInfos = new Dictionary<Task, RunningTaskInformation>();
    /// <summary>
    /// Guards _TotalRunningTasksInfos for every read and write in this class.
    /// </summary>
    protected static object _staticLockObject = new object();    

    protected HashSet<Thread> threadsInUse = new HashSet<Thread>();
    #endregion
    #region public methods


    public class DeadlockCancelException : Exception
    {
        public DeadlockCancelException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// GetCallStacksIfEnabled returns an empty string, so the final message is the given text
        /// followed by a single space.
        /// </summary>
        public DeadlockCancelException(string message, IEnumerable<Thread> runningThreads)
            : this(message + " " + GetCallStacksIfEnabled(runningThreads))
        {
        }

        // ReSharper disable once SuggestBaseTypeForParameter
        static string GetCallStacksIfEnabled(IEnumerable<Thread> threads)
        {
            return String.Empty;
        }
    }
    #endregion
    #region AsyncTaskRunningIndicator

    /// <summary>
    /// Scopes one batch of tasks: construction counts and registers them, and Dispose unregisters
    /// the finished ones, releases the cursor holder and decrements the count.
    /// </summary>
    public class AsyncTaskRunningIndicator : IDisposable
    {
        object _lockObject = new object();
        bool _disposed;
        IDisposable _hourglass;
        Dictionary<Task, RunningTaskInformation> _taskInfos;

        public AsyncTaskRunningIndicator(bool? useBackgroundHourGlassHolder, Dictionary<Task, RunningTaskInformation> taskInfos)
        {
            // The counter is raised first, so it already includes this indicator when the checks
            // below run.
            Interlocked.Increment(ref AsyncAwaitHelperBase._TotalAsyncTasksRunning);

            // A CustomerID of 0 escalates to Trace.Assert; any other value only writes a trace
            // line. The flag is true only while AsyncTasksFinished handlers run, so this catches
            // tasks started from inside those handlers.
            if (AsyncAwaitHelperBase.CustomerID == 0)
            {
                Trace.Assert(!AsyncAwaitHelperBase._AsyncTasksFinishedRunning, "starting async task while not yet finished cleaning up. This should never happen if all tasks are started from the main thread.");
            }
            else
            {
                if (AsyncAwaitHelperBase._AsyncTasksFinishedRunning)
                    Trace.WriteLine("starting async task while not yet finished cleaning up. This should never happen if all tasks are started from the main thread.");
            }

            // For example, a second indicator created while the first is alive raises the count to
            // 2 and logs "2 async tasks are running simultaneously."
            if (AsyncAwaitHelperBase._TotalAsyncTasksRunning > 1)
                Trace.WriteLine(AsyncAwaitHelperBase._TotalAsyncTasksRunning +
                                  " async tasks are running simultaneously.");

            // A null argument shows no cursor; true selects the background hourglass holder and
            // false the normal one.
            if (useBackgroundHourGlassHolder != null)
            {
                if (useBackgroundHourGlassHolder.Value)
                {
                    _hourglass = new DentalGUIHelper.BackgroundHourGlassHolder();
                }
                else
                {
                    _hourglass = new DentalGUIHelper.HourGlassHolder();
                }
            }


            // --- update static array of running tasks ---
            _taskInfos = taskInfos;

            lock (AsyncAwaitHelperBase._staticLockObject)
            {
                // The Add below throws on a Task that is already registered; entries added earlier
                // in the loop stay registered, and the counter has already been raised.
                if (taskInfos != null)
                {
                    foreach (var kvp in taskInfos)
                    {
                        kvp.Value.asyncTaskRunningIndicator = this;
                        AsyncAwaitHelperBase._TotalRunningTasksInfos.Add(kvp.Key, kvp.Value);
                    }
                }
            }
        }

        public void Dispose()
        {
            // The flag is set under a per-instance lock, so repeated or concurrent Dispose calls
            // do the cleanup only once.
            lock (_lockObject)
            {
                if (_disposed)
                    return;
                _disposed = true;
            }

            // --- update static array of running tasks ---
            if (_taskInfos != null)
            {
                lock (AsyncAwaitHelperBase._staticLockObject)
                {
                    foreach (var kvp in _taskInfos)
                    {
                        // Only tasks that have finished are unregistered; a task still pending
                        // keeps its entry, so it stays visible in reports, and with CustomerID 0
                        // the debugger breaks here.
                        if (!AsyncAwaitHelperBase.IsTaskRunningOrAboutToRunOrInAWaitingState(kvp.Key))
                        {
                            AsyncAwaitHelperBase._TotalRunningTasksInfos.Remove(kvp.Key);
                        }
                        else
                        {
                            Trace.WriteLine("AsyncAwaitHelper: WARNING AsyncTaskRunningIndicator was disposed for a task " +
                                            kvp.Key.Id + "  that is running or will going to be run soon.");

                            if (AsyncAwaitHelperBase.CustomerID == 0)
                                Debugger.Break();
                        }
                    }
                }
            }


            if (_hourglass != null)
            {
                _hourglass.Dispose();
                _hourglass = null;
            }

            // Only the Dispose that reaches zero raises the event; with two live indicators, the
            // first Dispose goes from 2 to 1 silently and the second goes from 1 to 0 and fires.
            if (Interlocked.Decrement(ref AsyncAwaitHelperBase._TotalAsyncTasksRunning) == 0)
            {
                try
                {
                    // The flag stays true only while the handlers run, so any indicator created
                    // inside them trips the constructor check; finally resets it even if a handler
                    // throws, and that exception then leaves Dispose.
                    AsyncAwaitHelperBase._AsyncTasksFinishedRunning = true;
                    AsyncAwaitHelperBase.AsyncTasksFinished?.Invoke(this, EventArgs.Empty);
                }
                finally
                {
                    AsyncAwaitHelperBase._AsyncTasksFinishedRunning = false;
                }
            }
        }
    }
    #endregion
}


// ReSharper restore CheckNamespace
