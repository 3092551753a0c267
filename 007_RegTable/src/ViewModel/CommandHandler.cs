/*
 * Adapts a parameterless action and a can-execute test to WPF's ICommand; Execute and CanExecute
 * both ignore their parameter.
 */
using System;
using System.Windows.Input;

namespace RegTable.ViewModel
{
    public class CommandHandler : ICommand
    {

        private Action _action;
        private Func<bool> _canExecute;
        //construtor
        public CommandHandler(Action action, Func<bool> canExecute)
        {
            _action = action;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute();
        }

        /// <summary>
        /// Handlers are forwarded to CommandManager.RequerySuggested, so WPF asks CanExecute again
        /// on its own input and focus changes instead of the command raising the event.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }

        public void Execute(object parameter)
        {
            _action();
        }
    }
}
