/*
 * Adapts delegates to WPF's ICommand: both constructors store an Action<object> and an optional
 * Func<bool> guard, Execute forwards to that action, and CanExecute consults the guard.
 */
using System;
using System.Windows.Input;

namespace CommonTool.ViewModel
{
    // Common implement of ICommand
    public class RelayCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        private Action<object> action;
        private Func<bool> canExecute;

        public RelayCommand(Action action, Func<bool> canExecute = null)
        {
            // The parameterless action is wrapped so Execute can pass the command parameter either
            // way; here it is discarded.
            this.action = o => {
                action.Invoke();
            };
            this.canExecute = canExecute;
        }

        public RelayCommand(Action<object> action, Func<bool> canExecute = null)
        {
            this.action = action;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // A null guard makes the command always executable; the parameter plays no part in
            // this check.
            if (canExecute == null) { return true; }
            return canExecute();
        }

        public void Execute(object parameter)
        {
            action(parameter);
        }

        /// <summary>
        /// Notify to WPF that update the can execute status
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            if(CanExecuteChanged != null)
            {
                CanExecuteChanged(this, new EventArgs());
            }
        }
    }
}
