using CommunityToolkit.Mvvm.ComponentModel;

namespace CommonTool.ViewModel
{
    /// <summary>
    /// Base of the view models; SetProperty(ref field, value) assigns and raises PropertyChanged
    /// when the value changes.
    /// </summary>
    public abstract class ViewModelBase : ObservableObject
    {
    }
}
