using System;
using System.Windows.Input;

namespace FlashWriter.Utilities
{
    /// <summary>
    /// Simple ICommand that can be bound in XAML
    /// </summary>
    public class CommandParam<Parameter> : ICommand
    {
        #region Fields

        private readonly Action<Parameter> _execute = null;
        private readonly Predicate<Parameter> _canExecute = null;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Constructor of CommandParam
        /// </summary>
        /// <param name="execute">execute action</param>
        public CommandParam(Action<Parameter> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Constructor of CommandParam
        /// </summary>
        /// <param name="execute">execute action</param>
        /// <param name="canExecute">can execute action</param>
        public CommandParam(Action<Parameter> execute, Predicate<Parameter> canExecute)
        {
            // A null execute leaves the command inert: Execute does nothing and CanExecute depends
            // only on the predicate.
            if (execute == null)
            {
                return;
            }

            _execute = execute;
            _canExecute = canExecute;
        }

        #endregion Constructors

        #region ICommand Members

        /// <summary>
        /// Execute the command.
        /// </summary>
        /// <param name="parameter">The parameter of command (object)</param>
        public void Execute(object parameter)
        {
            // A parameter of the wrong type, or null when Parameter is a reference type, is
            // ignored rather than cast.
            if (parameter is Parameter)
            {
                _execute?.Invoke((Parameter)parameter);
            }
        }

        /// <summary>
        /// Whether the command can be executed
        /// </summary>
        /// <param name="parameter">The parameter of command (object)</param>
        /// <returns>command can be executed?</returns>
        public bool CanExecute(object parameter)
        {
            // Returns false for a parameter of another type, which disables the bound control.
            if (parameter is Parameter)
            {
                return _canExecute == null || _canExecute((Parameter)parameter);
            }

            return false;
        }

        /// <summary>
        /// Event handler of Whether the command can be executed
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                // Forwarding to RequerySuggested lets WPF re-query CanExecute on input changes
                // without raising the event manually.
                CommandManager.RequerySuggested += value;
            }

            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }

        #endregion ICommand Members
    }
}
