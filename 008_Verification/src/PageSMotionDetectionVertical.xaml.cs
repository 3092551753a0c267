/*
 * Builds the vertical motion detection page. Unless the layout is named "idle", it loads the XAML
 * and shows a FeedImage window if the fx3feed driver check returns 1. It also shows a Splitwindow
 * for a "multisensor" layout, then hands both windows to the vertical view model, which is bound
 * as DataContext. Close tears down the view model first, then each window that was opened, and
 * nulls every field.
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
    /// PageSMotionDetectionVertical.xaml 的交互逻辑
    /// </summary>
    public partial class PageSMotionDetectionVertical : Page, PageInterface
    {
        PageSMotionDetectionViewModelVertical _viewmodel;
        FeedImage IspFeed;
        Splitwindow Splitwindow;
        public PageSMotionDetectionVertical(PageViewModels _pageshare, UIlayerDef uIlayoutDef)
        {
            // An idle layout returns before InitializeComponent and leaves every field null, so
            // later LogEnable and Close calls do nothing.
            if (uIlayoutDef.logname == "idle")
                return;
            InitializeComponent();
            
            if (_pageshare.CheckDriverValid("fx3feed") == 1)
            {
                IspFeed = new FeedImage(_pageshare);
                IspFeed.Show();
            }
           
                
            if (uIlayoutDef.logname == "multisensor")
            {
                Splitwindow = new Splitwindow();
                Splitwindow.Show();
            }
             
            _viewmodel = new PageSMotionDetectionViewModelVertical(_pageshare, uIlayoutDef, IspFeed,Splitwindow);
            this.DataContext = _viewmodel;
        }
        public void LogEnable(uint flag)
        {
            if (_viewmodel != null) _viewmodel.Log_En(flag);
        }
        public void Close()
        {
            if (_viewmodel != null) _viewmodel.Close();
            if (IspFeed != null)
            {
               IspFeed.newClose();
                IspFeed.Close();

            }
            if (Splitwindow != null)
            {
                // Each window gets newClose before its own Close, and the null checks skip windows
                // that were never opened.
                Splitwindow.newClose();
                Splitwindow.Close();

            }
            _viewmodel = null;
            IspFeed = null;
            Splitwindow = null;
        }
    }
}
