using System.ComponentModel;

namespace RegTable.ViewModel
{
    /// <summary>
    /// Base for objects that tell bindings when one of their properties changes.
    /// </summary>
    public abstract class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
