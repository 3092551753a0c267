/*
 * Hosts a PageFlash page in MainFrame and passes the connection settings straight through. The
 * shared view model goes by ref, so a view model made on the first open comes back to the caller
 * for reuse. Closing the window tells the page to abort.
 */
using Common.ErrorFlag;
using FlashWriter.View;
using FlashWriter.ViewModels;
using CyleRa.Model;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace FlashWriter
{
    /// <summary>
    /// FlashWindow.xaml 的互動邏輯
    /// </summary>
    public partial class FlashWindow : Window
    {
        PageFlash p = null;

        public FlashWindow(uint hwid, int i2cSpi, uint slaveIdIn, int speedIn, string vid, string pid, ref PageFlashViewModel pageVm)
        {
            InitializeComponent();

           if(i2cSpi == 1)
                p = new PageFlash(hwid, i2cSpi, slaveIdIn, speedIn, vid, pid, ref pageVm);
            else
                p = new PageFlash(hwid, i2cSpi, slaveIdIn, speedIn, vid, pid, ref pageVm);
            MainFrame.Navigate(p);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            p.AbortPageFlash();
        }
    }
}
