/*
 * Binds the JPEG motion detection page to a view model built from the shared page data and the
 * layout definition, and opens no extra windows. LogEnable forwards log flags only while that view
 * model exists, and Close is the only place it is released.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Verification.ViewModels;
using Verification.Utilities;
using Verification.Common;
using System.Windows.Threading;
using Microsoft.Win32;
using Verification.View;
using System.Drawing;
using System.Drawing.Imaging;
using Brushes = System.Windows.Media.Brushes;
using TheRFramework.Utilities;
using System.Numerics;

namespace Verification
{
    /// <summary>
    /// PageSMotion_Detection_JPEG.xaml 的交互逻辑
    /// </summary>
    public partial class PageSMotion_Detection_JPEG : Page, PageInterface
    {
        PageSMotion_Detection_JPEG_ViewModel _viewmodel;
        public PageSMotion_Detection_JPEG(PageViewModels _pageshare, UIlayerDef uIlayerDef)
        {
            InitializeComponent();

            _viewmodel = new PageSMotion_Detection_JPEG_ViewModel(_pageshare, uIlayerDef);
            this.DataContext = _viewmodel;
        }
        public void LogEnable(uint flag)
        {
            if (_viewmodel != null) _viewmodel.Log_En(flag);
        }
        public void Close()
        {
            // Closing nulls the field, so a second Close and any later LogEnable are skipped by
            // their null checks.
            if (_viewmodel != null) _viewmodel.Close();
            _viewmodel = null;
        }

        
        private void Pb_bar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int i = 0;
            i = i + 1;
        }
    }

}
