/*
 * Hosts the device initialisation window. The constructor builds a PageDeviceInitViewModel from
 * the shared page state and this window, then binds it as DataContext. Once the window is loaded,
 * its native style is edited so the title bar loses its system menu.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Verification.ViewModels;

namespace Verification.View
{
    /// <summary>
    /// DeviceInitView.xaml 的互動邏輯
    /// </summary>
    public partial class DeviceInitView : Window
    {
        private PageDeviceInitViewModel _viewmodel;

        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 524288;
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        public event _message_handler _vm_message_handler;
        public delegate void _message_handler(int type, byte[] val, string str);

        public DeviceInitView(PageViewModels _pageshare)
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(ToolWindow_Loaded);
            _viewmodel = new PageDeviceInitViewModel(_pageshare, this);
            this.DataContext = _viewmodel;
        }

        public void ToolWindow_Loaded(object sender, RoutedEventArgs e)
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            // Clears the WS_SYSMENU bit and keeps every other style bit. The native handle exists
            // only after Loaded, which is why this runs in the Loaded handler.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }
    }
}
