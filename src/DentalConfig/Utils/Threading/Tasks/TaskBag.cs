using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DentalConfig.Utils.Threading.Tasks;

/// <summary>
/// Keeps a collection of tasks.
/// When a task is finished it is automatically removed from the collection.
/// </summary>
public sealed class TaskBag
{
    /// <summary>
    /// <para>
    /// Initializes a new instance of the <see cref="TaskBag"/> class.
    /// </para>
    /// <para>
    /// There is no constructor that initializes the storage with an <see cref="IEnumerable{Task}"/> as it could allow for duplicate tasks in the bag, thus causing issues in <see cref="WaitAllAsync(TimeSpan)"/>.
    /// </para>
    /// </summary>
    public TaskBag() { }
    
    /// <summary>
    /// Backing data structure that allows for negligible lookup/removal time, no duplicate items, and unlimited capacity.
    /// </summary>
    private readonly HashSet<Task> _tasks = [];

    /// <summary>
    /// Gets the number of tasks in the bag
    /// </summary>
    public int Count {
        // Finished tasks whose removal continuation has not run yet are dropped first, so only
        // unfinished tasks are counted.
        get
        {
            lock (_tasks)
            {
                _tasks.RemoveWhere(t => t.IsFaulted || t.IsCompleted || t.IsCanceled);
                return _tasks.Count;
            }
        }
    }

    /// <summary>
    /// Adds a task to the bag.
    /// </summary>
    public void Add(Task task)
    {
        // A null task is ignored.
        if (task is null)
            return;

        lock (_tasks)
        {
            // Returns on a duplicate before a second removal continuation is attached.
            if (!_tasks.Add(task))
                return; // task already added
        }

        // The continuation is registered only after the task has been added,
        // since it may run immediately if the task has already completed.
        task.ContinueWith(
            static (t, state) =>
            {
                // The lambda is static and gets the bag through state, so it captures nothing.
                var thisTaskBag = (TaskBag)state;
                return thisTaskBag.Remove(t);
            },
            state: this,
            cancellationToken: CancellationToken.None, 
            TaskContinuationOptions.DenyChildAttach | TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default
        ).ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Removes a task from the bag.
    /// </summary>
    /// <returns> True if the task has been removed successfully; False otherwise. </returns>
    /// <remarks>
    /// Tasks are removed as soon as they are finished.
    /// </remarks>
    public bool Remove(Task task)
    {
        if (task is null)
            return false;

        lock (_tasks)
        {
            return _tasks.Remove(task);
        }
    }

    /// <summary>
    /// Asynchronously waits for all tasks from the bag to complete and waits no more than the specified <paramref name="timeout"/>.
    /// </summary>
    /// <param name="timeout"> Maximum waiting time. If the timeout occurs no exception is thrown. </param>
    /// <returns>True if all tasks were finished successfully before the timeout occurred; False otherwise; Null if there are no tasks in the bag.</returns>
    public async Task<bool?> WaitAllAsync(TimeSpan timeout)
    {
        List<Task> tasks = []; // we work on local copy because new tasks may be added while waiting

        lock (_tasks)
        {
            _tasks.RemoveWhere(t => t.IsFaulted || t.IsCompleted || t.IsCanceled);
            tasks.AddRange(_tasks);
        }

        if(tasks.Count == 0) // Whenever the set is empty, .WhenAll returns a completed task, and thus this will return true.
            return null;
        
        // True means every task in the snapshot finished before the timeout, whether it succeeded,
        // faulted or was canceled; failures are not thrown here.
        var allTasks = Task.WhenAll(tasks);
        return await Task.WhenAny(allTasks, Task.Delay(timeout)).ConfigureAwait(false) == allTasks;
    }

    /// <summary>
    /// Waits for all tasks from the bag to complete and waits no more than the specified <paramref name="timeout"/>.
    /// </summary>
    /// <returns>True if all tasks were finished successfully before the timeout occurred; False otherwise; Null if there are no tasks in the bag.</returns>
    public bool? WaitAllSync(TimeSpan timeout)
    {
        // Runs on the thread pool so no continuation needs the caller's synchronization context
        // while this thread blocks, for up to the timeout.
        return Task.Run(() => WaitAllAsync(timeout)).GetAwaiter().GetResult();
    }
}
