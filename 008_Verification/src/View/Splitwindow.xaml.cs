/*
 * Relays messages both ways between its PageSplitWindowViewModel and outside code. Messages raised
 * by the view model are re-raised through this window's own event, and vm_message_receive passes
 * incoming messages down to the view model. newClose shuts the view model and drops it.
 */
using System.Windows;
using Verification.ViewModels;

namespace Verification.View
{
    /// <summary>
    /// Splitwindow.xaml 的互動邏輯
    /// </summary>
    public partial class Splitwindow : Window
    {
        private PageSplitWindowViewModel _viewmodel;

        public event _message_handler _vm_message_handler;
        public delegate void _message_handler(int type, byte[] val, Common.DataToDraw dataToDraw);

        public Splitwindow()
        {
            InitializeComponent();
            _viewmodel = new PageSplitWindowViewModel();
            _viewmodel._vm_message_handler += new PageSplitWindowViewModel._message_handler(vm_message);
            this.DataContext = _viewmodel;
        }

        public void vm_message(int type, byte[] val, Common.DataToDraw dataToDraw)
        {
            _vm_message_handler.Invoke(type, val, dataToDraw);
        }

        public void vm_message_receive(int type, byte[] val, Common.DataToDraw dataToDraw)
        {
            _viewmodel.vm_message(type, val, dataToDraw);
        }

        public void newClose()
        {
            if (_viewmodel != null)
                _viewmodel.Close();
            // Cleared so that a repeated newClose skips the view model's Close.
            _viewmodel = null;
        }
    }
}
