using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TheRFramework.Utilities
{
    /// <summary>
    /// Base of the flash and program view models. RaisePropertyChanged assigns the field and
    /// always raises PropertyChanged, so assigning a property to itself refreshes its bindings.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
