/*
 * Base view model that adds a command binding collection, created by InitializeCommandBindings,
 * and a static helper asking CommandManager to re-evaluate command availability.
 */
using System.Windows.Input;

namespace RegTable.ViewModel
{
    public abstract class ViewModelBase : NotificationObject
    {
        public CommandBindingCollection CommandBindings { get; protected set; }

        protected virtual void InitializeCommandBindings()
        {
            CommandBindings = new CommandBindingCollection();
        }

        public static void InvalidateCommandRequerySuggested()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
