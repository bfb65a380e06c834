/*
 * Implements WPF ICommand by calling the supplied delegates. CanExecuteChanged is routed to
 * CommandManager.RequerySuggested, so WPF re-queries CanExecute on its own triggers instead of
 * waiting for the command to raise the event.
 */
using System;
using System.Windows.Input;

namespace WinPos.Helpers
{   
    /// <summary>
    /// Команда
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        private object removePrinter;

        #region Public Constructors

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            // A null execute delegate is rejected here, so commands built through these
            // constructors can always run.
            if (execute == null)
                throw new ArgumentNullException("execute");

            this.execute = execute;
            this.canExecute = canExecute;
        }
        
        /// <summary>
        /// This constructor leaves execute null: a command built this way cannot execute.
        /// </summary>
        public RelayCommand(object removePrinter)
        {
            this.removePrinter = removePrinter;
        }

        #endregion

        #region ICommand Members

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // With no predicate, any command that has an execute delegate reports that it can run.
            return this.execute != null && (this.canExecute == null || this.canExecute(parameter));
        }

        public void Execute(object parameter)
        {
            // The null-conditional call makes Execute do nothing for commands built without a
            // delegate.
            this.execute?.Invoke(parameter);
        }

        #endregion
    }
}
