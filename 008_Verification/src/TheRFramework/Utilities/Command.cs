using System;
using CommonTool.ViewModel;

namespace TheRFramework.Utilities
{
    /// <summary>
    /// Command from a parameterless action: CommonTool's RelayCommand under the name the view
    /// models use. The command parameter is ignored and the command is always executable.
    /// </summary>
    public class Command : RelayCommand
    {
        public Command(Action execute)
            : base(execute)
        {
        }
    }
}
