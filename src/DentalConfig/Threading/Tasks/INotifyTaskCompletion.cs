using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace DentalConfig.Threading.Tasks
{
    /// <summary>
    /// Non-generic base of <see cref="INotifyTaskCompletion{TResult}"/>, for bindings that do not know the result type.
    /// </summary>
    public interface INotifyTaskCompletion : INotifyPropertyChanged
    {
    }

    /// <summary>
    /// Interface for NotifyTaskCompletion, so that you can specifiy <see cref="NotifyTaskCompletion{TResult}"/>
    /// as DataContext and DependencyPropertys.
    /// </summary>
    /// <typeparam name="TResult">the same Type as in <see cref="NotifyTaskCompletion{TResult}"/>.</typeparam>
    public interface INotifyTaskCompletion<TResult> : INotifyTaskCompletion
    {
        /// <summary>
        /// Gets the task.
        /// </summary>
        Task<TResult> Task { get; }
        /// <summary>
        /// Gets the task result. Return value is unpredictable if the task has not completed successful.
        /// </summary>
        TResult Result { get; }
    }
}
