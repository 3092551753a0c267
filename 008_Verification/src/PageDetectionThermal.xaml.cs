/*
 * Binds the thermal detection page to a view model created from the shared page data. Log flags
 * and closing are routed to that view model.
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





namespace Verification
{
    /// <summary>
    /// PageDetectionThermal.xaml 的交互逻辑
    /// </summary>
    public partial class PageDetectionThermal : Page, PageInterface
    {
        PageDetectionThermalViewModel _viewmodel;
        public PageDetectionThermal(PageViewModels _pageshare)
        {
            InitializeComponent();
          
            _viewmodel = new PageDetectionThermalViewModel(_pageshare);
            this.DataContext = _viewmodel;
        }
        public void LogEnable(uint flag)
        {
            if (_viewmodel != null) _viewmodel.Log_En(flag);
        }
        public void Close()
        {
            // The reference is kept after closing, so a later LogEnable or Close still calls into
            // this same view model.
            if (_viewmodel != null) _viewmodel.Close();
         
        }

    }
}
