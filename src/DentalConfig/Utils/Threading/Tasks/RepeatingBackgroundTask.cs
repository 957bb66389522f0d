using System;
using System.Threading;
using System.Threading.Tasks;

namespace DentalConfig.Utils.Threading.Tasks;

/// <summary>
/// Provides functionality to start and stop a managed, repeating, background task.
/// Note that the task is run on a separate thread, and therefore
/// should not modify resources such as UI elements without the dispatcher
/// </summary>
public abstract class RepeatingBackgroundTask : IDisposable
{
    #region Properties

    // Defines the amount of time to delay the task start, and the time between task starts.
    public TimeSpan DueTime { get; private set; }
    public TimeSpan Interval { get; private set; }

    //Defines whether the background tasks has started or not.
    public bool IsRunning { get { return _taskExecutionStatus == TaskExecutionStatus.Running; } }
    public bool IsRunningOrScheduledToRun { get { return _taskExecutionStatus == TaskExecutionStatus.Starting || _taskExecutionStatus == TaskExecutionStatus.Running; } }

    // Defines the current status of the background task - should never be invalid if using the methods below.
    private class TaskExecutionStatus
    {
        /// <summary>
        /// Ints so Interlocked can switch them atomically: Start moves Idle to Starting,
        /// RunTimerAsync moves Starting to Running, StopAsync moves Running through Stopping to
        /// Idle, and a work failure moves to Idle.
        /// </summary>
        public static readonly int Idle = 0;
        public static readonly int Starting = 1;
        public static readonly int Running = 2;
        public static readonly int Stopping = 3; 
    }
    /// <summary>
    /// Lets only one schedule change run at a time.
    /// </summary>
    private class TaskScheduleStatus
    {
        public static readonly int Idle = 0;
        public static readonly int Adjusting = 1;
    }

    #endregion

    #region Fields

    // Defines the inner task that runs in the background.
    private Task _timerTask;

    // Cancellation object for the background task coroutine.
    private CancellationTokenSource _cts;
    private int _taskExecutionStatus;
    private int _taskScheduleStatus;

    // Reports if the background task has already been disposed.
    private bool? _isDisposed;
    #endregion

    #region Abstract methods  

    /// <summary>
    /// Awaited before the next tick is awaited; a run longer than Interval makes the next tick
    /// complete at once, with missed ticks merged into one.
    /// </summary>
    protected abstract Task DoWorkAsync(TimeSpan interval, CancellationToken cancellationToken);

    #endregion

    #region Constructors
    /// <summary>
    /// Only stores the schedule; nothing runs until Start.
    /// </summary>
    public RepeatingBackgroundTask(TimeSpan dueTime, TimeSpan interval)
    {
        DueTime = dueTime;
        Interval = interval;
        _taskExecutionStatus = TaskExecutionStatus.Idle;
        _taskScheduleStatus = TaskScheduleStatus.Idle;
    }
    #endregion

    #region Control functions
    /// <summary>
    /// Starts the background task with an optional due time and optional interval
    /// </summary>
    /// <param name="dueTime">The amount of time to wait after the background task starts to start the task (time from Start to first task run)</param>
    /// <param name="interval">The amount of time to wait between each background task run (time from each task start to next)</param>
    public void Start(TimeSpan? dueTime = null, TimeSpan? interval = null)
    {
        // Only the Idle to Starting switch proceeds; calls made while Starting, Running or
        // Stopping do nothing and their dueTime and interval are ignored.
        if (Interlocked.CompareExchange(ref _taskExecutionStatus, TaskExecutionStatus.Starting, TaskExecutionStatus.Idle) == TaskExecutionStatus.Idle)
        {
            // Create the task's cancellation token and cancellation delegate.
            _cts = new CancellationTokenSource();

            // Keep the current DueTime and Interval when no new value is provided
            DueTime = dueTime ?? DueTime;
            // Set before StartNew because the lambda reads the properties. StartNew with an async
            // lambda yields Task<Task>; Unwrap returns the whole loop, so StopAsync waits for the
            // loop and not just its first await.
            Interval = interval ?? Interval;

            // Start the timer coroutine on a long-running thread
            _timerTask = Task.Factory.StartNew(() => RunTimerAsync(DueTime, Interval, _cts.Token), TaskCreationOptions.LongRunning).Unwrap();
        }
    }

    /// <summary>
    /// Stops the background task.
    /// Note that if the task is currently executing, it will wait until finished.
    /// </summary>
    /// <returns>Task that will return when the task has stopped.</returns>
    public async Task StopAsync()
    {
        // Acts only from Running; a call made while still Starting does nothing.
        if (Interlocked.CompareExchange(ref _taskExecutionStatus, TaskExecutionStatus.Stopping, TaskExecutionStatus.Running) == TaskExecutionStatus.Running)
        {
            _cts.Cancel();
            // Finishes once the current DoWorkAsync returns; cancellation is swallowed inside
            // RunTimerAsync, so this await does not throw for it.
            await _timerTask;
            _cts.Dispose();
            _timerTask.Dispose();
            _timerTask = null;
        
            // Atomically switch to idle as the timer is now stopped (this sets IsRunning=false).
            Interlocked.Exchange(ref _taskExecutionStatus, TaskExecutionStatus.Idle);
        }
    }

    /// <summary>
    /// Ability to change the current repeating task interval and wait
    /// </summary>
    /// <param name="dueTime">The amount of time to wait after the background task starts to start the task (time from Start to first task run). Will keep the previously set value if left null</param>
    /// <param name="interval">The amount of time to wait between each background task run (time from each task start to next). Will keep the previously set value if left null</param>
    public Task RestartWithAdjustedScheduleAsnyc(TimeSpan dueTime)
    {
        return RestartWithAdjustedScheduleAsnyc(dueTime, null);
    }
    public async Task RestartWithAdjustedScheduleAsnyc(TimeSpan? dueTime, TimeSpan? interval)
    {
        // With neither value given there is nothing to change, and the state is left untouched.
        if ((dueTime == null) && (interval == null))
            return;
    
        // Ensure only a single flow goes thorugh to restart/change the schedule
        // Other actions will be cancelled while the schedule (timer) is being changed
        if (Interlocked.CompareExchange(ref _taskScheduleStatus, TaskScheduleStatus.Adjusting, TaskScheduleStatus.Idle) == TaskScheduleStatus.Idle)
        {
            // A concurrent call arriving while another is Adjusting returns at once without
            // changing the schedule.
            int currentExecutionStatus;
            do
            {
                currentExecutionStatus = Volatile.Read(ref _taskExecutionStatus);

                // If the timer is currently running, it needs to be effectively cancelled before being restarted with the new settings/schedule
                if (currentExecutionStatus == TaskExecutionStatus.Running)
                {
                    // Stop the currently running timer, and start it with the new settings/schedule - will leave it in the "Running" state
                    await StopAsync();
                    this.Start(dueTime, interval);
                    // Publishes Running right away instead of waiting for RunTimerAsync to do it.
                    int restartedStatus = Interlocked.CompareExchange(ref _taskExecutionStatus, TaskExecutionStatus.Running, TaskExecutionStatus.Starting);
                    // If another stop got in between, Start had nothing to do; go round again.
                    if (restartedStatus != TaskExecutionStatus.Starting && restartedStatus != TaskExecutionStatus.Running)
                        currentExecutionStatus = TaskExecutionStatus.Stopping;
                }

                // If the timer isn't currently running, start it with the new settings/schedule - will leave it in the "Running" state
                else if (currentExecutionStatus == TaskExecutionStatus.Idle)
                {
                    // Leaves the state at Starting, which ends the loop.
                    this.Start(dueTime, interval);
                }

                // If the task is currently starting or stopping, we should just spin around until it changes
                else
                {
                    // Don't want to just busy loop the CPU while waiting for the start/stop routines to kick in
                    // just to wait/spin around it tiny amount until they finish, so we'll check whether we can continue the adjustments after 10ms
                    await Task.Delay(10);
                }

            } while (currentExecutionStatus == TaskExecutionStatus.Stopping || currentExecutionStatus == TaskExecutionStatus.Starting);

            // Atomically switch back to idle to indicate adjustments finished
            Interlocked.Exchange(ref _taskScheduleStatus, TaskScheduleStatus.Idle);
        }
    }
    #endregion

    #region Inner Timer thread 

    /// <summary>
    /// Example: with dueTime 5 s and interval 1 min, work starts at about 5 s, 65 s and 125 s, as
    /// long as each run takes less than a minute. A dueTime of zero starts the first run at once. A
    /// zero or negative interval makes the PeriodicTimer constructor throw, which ends in Idle.
    /// Cancellation leaves the state for StopAsync to reset. Any other exception sets Idle so Start
    /// can run again; it is neither rethrown nor reported.
    /// </summary>
    private async Task RunTimerAsync(TimeSpan dueTime, TimeSpan interval, CancellationToken cancellationToken)
    {
        try
        {
            // Publish running state once the scheduler has dispatched this coroutine
            Interlocked.Exchange(ref _taskExecutionStatus, TaskExecutionStatus.Running);

            // If a due time is set, wait that amount of time first.
            if (dueTime != TimeSpan.Zero)
                await Task.Delay(dueTime, cancellationToken);

            // If the task is no longer cancelled after waiting for due time, enter our default repeat loop.
            if (!cancellationToken.IsCancellationRequested)
            {
                // The first work run happens immediately; the timer paces the following runs.
                using PeriodicTimer timer = new(interval);

                //Repeat loop runs until asked to stop running.
                do
                {
                    // Run the work and wait for it to complete before waiting for the next tick
                    await DoWorkAsync(interval, cancellationToken);

                    // Ensure we've not been cancelled again before waiting for the next tick
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        // Wait asynchronously for the next tick in the repeating timer or a cancellation to end the loop.
                        if (!await timer.WaitForNextTickAsync(cancellationToken))
                            break;
                    }
                } while (!cancellationToken.IsCancellationRequested);
            }
        }
        catch (TaskCanceledException) when (cancellationToken.IsCancellationRequested) { }    // Swallow any task cancelled exceptions,
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested) { } // Swallow operation cancelled,
        catch (Exception)
        {
            // publish Idle state
            Interlocked.Exchange(ref _taskExecutionStatus, TaskExecutionStatus.Idle);
        }
    }
    #endregion

    #region Disposable
    /// <summary>
    /// Dispose function - will cancel the timer/repeating task if running.
    /// </summary>
    public void Dispose()
    {
        // null means never disposed, false means disposing, true means done; a second call does
        // nothing.
        if (_isDisposed == null)
        {
            _isDisposed = false;
            try
            {
                _cts?.Cancel();
            }
            catch (ObjectDisposedException) { }
            _isDisposed = true;
        }
    }
    #endregion
}
