/*
 * Typed variant of the task-completion notifier that exposes the underlying Task and its Result.
 */
using System.Threading.Tasks;

namespace DentalConfig.Threading.Tasks
{
    // Base interface to bind WindowsBase-independent
    public interface INotifyTaskCompletion<TResult> : INotifyTaskCompletion
    {
        Task<TResult> Task { get; }
        TResult Result { get; }
    }
}
