/*
 * Like CommandHandler, but Execute expects a TextBox as its parameter, reads its text as a bank
 * number, stores it in selectBank and passes it to the action.
 */
using System;
using System.Windows.Input;
using System.Windows.Controls;

namespace RegTable.ViewModel
{
    public class CommandHandler2 : ICommand
    {

        private Action<int> _action;
        private Func<bool> _canExecute;
        public int selectBank = 0;
        
        //construtor
        public CommandHandler2(Action<int> action, Func<bool> canExecute)
        {
            _action = action;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute();
        }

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
            TextBox tb = parameter as TextBox;
            // The text is parsed as decimal into a 16-bit integer, so "7" gives 7, and text that
            // is not a number in that range throws.
            int _b = Convert.ToInt16(tb.Text, 10);
            selectBank = _b;
            _action(selectBank);
        }
    }
}
