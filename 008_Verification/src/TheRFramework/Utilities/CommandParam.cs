/*
 * Wraps a typed action and an optional typed predicate as a WPF ICommand, ignoring any parameter
 * that is not of the expected type.
 */
using System;
using System.Windows.Input;

namespace TheRFramework.Utilities
{
    public class CommandParam<Parameter> : ICommand
    {
        readonly Action<Parameter> _execute;
        readonly Predicate<Parameter> _canExecute;

        public CommandParam(Action<Parameter> execute)
            : this(execute, null)
        {
        }

        public CommandParam(Action<Parameter> execute, Predicate<Parameter> canExecute)
        {
            // With a null action both fields stay null, so Execute does nothing and CanExecute
            // returns true for any parameter of the right type.
            if (execute == null)
                return;

            _execute = execute;
            _canExecute = canExecute;
        }

        public void Execute(object parameter)
        {
            // A null parameter fails the type test, so for a value type such as int nothing runs.
            if (parameter is Parameter)
                _execute?.Invoke((Parameter)parameter);
        }

        public bool CanExecute(object parameter)
        {
            if (parameter is Parameter)
                 return _canExecute == null || _canExecute((Parameter)parameter);
            return false;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
