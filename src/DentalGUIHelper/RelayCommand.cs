using System;
using System.Windows.Input;

namespace DentalGUIHelper
{
    public class RelayCommand : ICommand
    {
        #region Fields
        private event EventHandler _internalCanExecuteChanged;
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;
        #endregion
        #region Constructors
        /// <summary>
        /// Passes a null predicate, so CanExecute always returns true.
        /// </summary>
        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // A null action is accepted here; Execute then does nothing.
            _execute = execute;
            _canExecute = canExecute;
        }
        #endregion

        #region ICommand Members
        /// <summary>
        /// Fires when the CanExecute value changes, use this to disable or enable the assigned element.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Each handler is kept in two places: the private event lets RaiseCanExecuteChanged
            // reach it directly, and RequerySuggested lets WPF requery it on its own.
            add
            {
                _internalCanExecuteChanged += value;
                CommandManager.RequerySuggested += value;
            }
            // Removes from both places so the two subscriptions stay in step.
            remove
            {
                _internalCanExecuteChanged -= value;
                CommandManager.RequerySuggested -= value;
            }
        }
        /// <summary>
        /// Identifies if the command is in a state where its action can execute.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns>
        /// True if the command can execute, or false if the commands is paused.
        /// </returns>
        public bool CanExecute(object parameter)
        {
            if (_canExecute == null)
                return true;

            return _canExecute(parameter);
        }

        /// <summary>
        /// This is the action that gets executed when the command is clicked.
        /// </summary>
        /// <param name="parameter"></param>
        public void Execute(object parameter)
        {
            // Don't try to execute a null action!
            if (_execute != null)
                _execute(parameter);
        }
        #endregion
        /// <summary>
        /// This method manually raises the CanExecutedChanged event. A call to this method
        /// will tell the UI to requery the CanExecute event to identify if it is still available.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            // Without a predicate CanExecute never changes, so nothing is raised.
            if (_canExecute != null)
                OnCanExecuteChanged();
        }
        protected virtual void OnCanExecuteChanged()
        {
            _internalCanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
