/*
 * Binds the hardware test page to a PageHWtestViewModel built from the shared page data and the
 * layout definition. LogEnable forwards log flags while the view model exists. Close releases the
 * view model and clears the field, after which both methods do nothing.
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
    /// PageHWtest.xaml 的交互逻辑
    /// </summary>
    public partial class PageHWtest : Page, PageInterface
    {
        PageHWtestViewModel _viewmodel;
        public PageHWtest(PageViewModels _pageshare, Common.UIlayerDef uIlayerDef)
        {
            InitializeComponent();

            _viewmodel = new PageHWtestViewModel(_pageshare, uIlayerDef);
            this.DataContext = _viewmodel;
        }
        public void LogEnable(uint flag)
        {
            if (_viewmodel != null) _viewmodel.Log_En(flag);
        }
        public void Close()
        {
            // The null check covers a repeated Close, because the first call clears the field.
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
