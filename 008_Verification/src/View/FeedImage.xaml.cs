/*
 * Hosts a window whose PageFeedImageViewModel relays messages both ways. Messages raised by the
 * view model go out through _vm_message_handler, and messages passed to vm_message_receive go into
 * the view model. Once loaded, the window's system menu is removed from its style, and newClose
 * shuts the view model down.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using Verification.Common;
using Verification.ViewModels;

namespace Verification.View
{
    /// <summary>
    /// FeedImage.xaml の相互作用ロジック
    /// </summary>
    public partial class FeedImage : Window
    {
        public delegate void _message_handler(int type, byte[] val, DataToDraw dataToDraw);
        public event _message_handler _vm_message_handler;

        private PageFeedImageViewModel _viewmodel;
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetWindowLong", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        public FeedImage(PageViewModels _pageshare)
        {
            InitializeComponent();
            Loaded += ToolWindow_Loaded;

            _viewmodel = new PageFeedImageViewModel(_pageshare);
            _viewmodel._vm_message_handler += new PageFeedImageViewModel._message_handler(vm_message);
            DataContext = _viewmodel;
        }

        public void ToolWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The native handle exists only after loading, which is why the style change runs
            // here. Clearing WS_SYSMENU removes the title-bar system menu and its close button.
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }

        public void vm_message(int type, byte[] val, DataToDraw dataToDraw)
        {
            _vm_message_handler.Invoke(type, val, dataToDraw);
        }

        public void vm_message_receive(int type, byte[] val, DataToDraw dataToDraw)
        {
            _viewmodel.vm_message(type, val, dataToDraw);
        }
        public void newClose()
        {
            if (_viewmodel != null)
                _viewmodel.Close();
            // Clearing the field makes a second newClose call do nothing.
            _viewmodel = null;
        }
    }
}
