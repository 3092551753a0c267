/*
 * A window for choosing firmware and feature files. It builds a PageROMUpdateViewModel with a
 * reference to itself, forwards some of that view model's messages outward through
 * _vm_message_handler, and fills the view model's file names from a file dialog. newClose shuts
 * the view model down once.
 */
using System.Windows;
using Verification.ViewModels;
using System.Windows.Forms;
using System.IO;

namespace Verification.View
{
    /// <summary>
    /// ROMUpdateView.xaml の相互作用ロジック
    /// </summary>
    public partial class ROMUpdateView : Window
    {
        public delegate void _message_handler(int type, byte[] val, string str);
        public event _message_handler _vm_message_handler;

        private PageROMUpdateViewModel _viewmodel;
        public ROMUpdateView(PageViewModels _pageshare)
        {
            InitializeComponent();
            _viewmodel = new PageROMUpdateViewModel(_pageshare, this);
            _viewmodel._vm_message_handler += new PageROMUpdateViewModel._message_handler(vm_message);
            DataContext = _viewmodel;
        }

        public void vm_message(int type, byte[] val, string str)
        {
            // Only type 31 is passed on, and every other type is dropped here.
            switch (type)
            {
                default: break;
                case 31:
                    _vm_message_handler.Invoke(type, val, str);
                    break;
            }
        }
        public void newClose()
        {
            if (_viewmodel != null)
                _viewmodel.Close();
            _viewmodel = null;
        }
        public void GetFileFolder(string _str)
        {
            using (var dialog = new OpenFileDialog())
            {
                // With the name and existence checks off, a file name that does not exist yet can
                // be typed, but its folder must exist.
                dialog.ValidateNames = false;
                dialog.CheckFileExists = false;
                dialog.CheckPathExists = true;
                dialog.RestoreDirectory = true;
                dialog.Filter = ".bin | *.bin";
                dialog.FileName = "Select File.";

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Any value other than "firmware" sets FeatureName. Both paths are stored in
                    // lowercase, and cancelling the dialog leaves both unchanged.
                    if (_str == "firmware")
                        _viewmodel.FirmwareName = dialog.FileName.ToLower();
                    else
                        _viewmodel.FeatureName = dialog.FileName.ToLower();
                }
            }
        }

    }
}
