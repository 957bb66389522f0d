using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DentalConfig;

/// <summary>
/// Runs work on the thread pool and awaits it. While the work runs it is registered in the shared
/// task list of AsyncAwaitHelperBase (for error reports) and the background hourglass is shown.
/// </summary>
public class AsyncAwaitHelper : AsyncAwaitHelperBase
{
    private CancellationTokenSource _lastCancellationTokenSource;

    public override async Task<T> callFuncAsync<T>(Func<T> func)
    {
        return (await callFuncAsyncMultiple(func))[0];
    }

    public override Task callFuncAsync(Action func)
    {
        return callFuncAsyncMultiple(func);
    }

    public override async Task<T[]> callFuncAsyncMultiple<T>(params Func<T>[] funcs)
    {
        var cancellationTokenSource = new CancellationTokenSource();
        Task<T>[] tasks = funcs.Select(func => Task.Run(func, cancellationTokenSource.Token)).ToArray();
        await AwaitRegistered(tasks, cancellationTokenSource);
        return tasks.Select(task => task.Result).ToArray();
    }

    public override Task callFuncAsyncMultiple(params Action[] actions)
    {
        var cancellationTokenSource = new CancellationTokenSource();
        Task[] tasks = actions.Select(action => Task.Run(action, cancellationTokenSource.Token)).ToArray();
        return AwaitRegistered(tasks, cancellationTokenSource);
    }

    /// <summary>
    /// The token of the last started call, for its work to check for cancellation.
    /// </summary>
    public override CancellationToken? GetCancellationTokenOfLastTask()
    {
        return _lastCancellationTokenSource?.Token;
    }

    private async Task AwaitRegistered(Task[] tasks, CancellationTokenSource cancellationTokenSource)
    {
        _lastCancellationTokenSource = cancellationTokenSource;
        Dictionary<Task, RunningTaskInformation> taskInfos = tasks.ToDictionary(task => task, task => new RunningTaskInformation
        {
            TaskId = task.Id,
            TaskCallerId = Task.CurrentId,
            cancelationTokenSource = cancellationTokenSource
        });
        using (new AsyncTaskRunningIndicator(true, taskInfos))
        {
            try
            {
                await Task.WhenAll(tasks);
            }
            finally
            {
                foreach (RunningTaskInformation info in taskInfos.Values)
                {
                    info.cleanupTaskWasRun = true;
                }
            }
        }
    }
}
