using DentalConfig;

using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DentalGUIHelper
{
    /// <summary>
    /// Command whose action returns a Task. When concurrent executions are disallowed, a running
    /// execution makes CanExecute return false and further calls return without running the action.
    /// </summary>
    public class RelayCommandAsync : ICommandAsync
    {
        #region Fields
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the AsyncCommand class.
        /// </summary>
        /// <param name="execute">The execution logic. This can't be null.</param>
        public RelayCommandAsync(Func<object, Task> execute) : this(execute, null, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the AsyncCommand class.
        /// </summary>
        /// <param name="execute">The execution logic. This can't be null.</param>
        /// <param name="canExecute">The execution status logic. Can be null.</param>
        public RelayCommandAsync(Func<object, Task> execute, Predicate<object> canExecute)
            : this(execute, canExecute, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the AsyncCommand class.
        /// </summary>
        /// <param name="execute">The execution logic. This can't be null.</param>
        /// <param name="canExecute">The execution status logic. Can be null.</param>
        /// <param name="allowConcurrentExecutions">Specifies if the command may be executed concurrently.</param>
        public RelayCommandAsync(Func<object, Task> execute, Predicate<object> canExecute, bool allowConcurrentExecutions)
        {
            // Unlike RelayCommand, a null action is rejected at construction.
            _execute = execute ?? throw new ArgumentNullException("execute");

            _canExecute = canExecute;
            _allowConcurrentExecutions = allowConcurrentExecutions;
        }
        #endregion

        private readonly Func<object, Task> _execute;
        private readonly Predicate<object> _canExecute;
        private readonly bool _allowConcurrentExecutions;
        private event EventHandler _internalCanExecuteChanged;
        /// <summary>
        /// Number of executions in flight, changed only through Interlocked so increments from
        /// overlapping executions are not lost.
        /// </summary>
        private volatile int _isExecutingCount;
        #endregion
        #region Properties
        public bool IsExecuting { get => _isExecutingCount > 0; }
        #endregion
        #region Methods
        #region ICommand Members

        /// <summary>
        /// Fires when the CanExecute value changes, use this to disable or enable the assigned element.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                _internalCanExecuteChanged += value;
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                _internalCanExecuteChanged -= value;
                CommandManager.RequerySuggested -= value;
            }
        }

        //Raises _canExecute delegate and returns false if command is disabled due to _allowConcurrentExecutions == false.
        public bool CanExecute(object parameter)
        {
            if (!_allowConcurrentExecutions && IsExecuting)
                return false;

            return _canExecute == null || _canExecute(parameter);
        }

        //Increments concurrent execution count and raises CanExecutedChanged event if neccessary.
        private bool IncrementExecutionCount()
        {
            // Returns true when this call may run the action: always when concurrency is allowed,
            // otherwise only for the call that moved the count from 0 to 1. A second caller that
            // got past the IsExecuting check sees 2 and skips the action, yet its decrement still
            // runs when the using block ends.
            int currentReferenceCount = Interlocked.Increment(ref _isExecutingCount);

            // CanExecute depends on the count only when concurrency is disallowed, so the event is
            // raised only on the first entry.
            if (!_allowConcurrentExecutions && currentReferenceCount == 1)
                RaiseCanExecuteChanged();

            return currentReferenceCount == 1 || _allowConcurrentExecutions;
        }

        //Decrements concurrent execution count and raises CanExecutedChanged event if neccessary.
        private void DecrementExecutionCount()
        {
            var currentReferenceCount = Interlocked.Decrement(ref _isExecutingCount);

            // Raised when the last execution finishes, so bound controls are enabled again.
            if (!_allowConcurrentExecutions && currentReferenceCount == 0)
                RaiseCanExecuteChanged();
        }

        //Executes the command asynchronously. 
        //Due to async void this function will return as soon as it reaches the first await expression.
        public async void Execute(object parameter)
        {
            // Exceptions from the action are rethrown on the calling synchronization context,
            // since async void has no Task to hold them.
            await ExecuteAsync(parameter);
        }

        /// <summary>
        /// Raises the CanExecuteChanged event, making it possible to update button disabled and enabled state.
        /// Note, this only will occour if the CanExecute condition exists.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            // With no predicate nothing is raised here, even when the concurrency gate changes
            // CanExecute; bound controls then update only on WPF's own requery.
            if (_canExecute != null)
                _internalCanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        /// <summary>
        /// Executes the command asynchronously. This method will await until execution has proceeded to the first await expression.
        /// If exceptions occour during the invoked methods, these will bee thrown in every case except if the method is unawaited an only invoked through a command binding.
        /// Them the <see cref=" System.Threading.Tasks.TaskScheduler.UnobservedTaskException"/> event will be raised.
        /// </summary>
        /// <returns>A task object that can used to chain continue tasks to execute.</returns>
        /// <param name="parameter">Invocation parameter.</param>
        public async Task ExecuteAsync(object parameter)
        {
            // _execute is validated against null in the construcotor.
            ArgumentNullException.ThrowIfNull(_execute, nameof(_execute));

            // If concurrent executions are disabled, abort this call if we are already executing.
            if (!_allowConcurrentExecutions && IsExecuting)
                return;

            // The decrement is tied to disposal, and the increment happens inside the block, so
            // every increment is paired with a decrement whether the action completes, throws or
            // is skipped.
            using (new DisposableAction(DecrementExecutionCount, null))
            {
                // Increment and decrement execution count automatically by creating disposable object.
                if (IncrementExecutionCount())
                    await _execute(parameter);
            }
        }
    }
    #endregion
}
