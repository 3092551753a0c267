/*
 * Sets up the motion detection page from a layout definition. An "idle" layout leaves the page
 * empty. Otherwise the XAML is loaded, a FeedImage window opens when the fx3feed driver check
 * returns 1, and a Splitwindow opens for the "multisensor" layout. Both windows, null or not, go
 * to the view model, which becomes the DataContext. Close shuts the view model, then each open
 * window, and clears all three fields.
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
    /// PageSMotionDetection.xaml 的交互逻辑
    /// </summary>
    public partial class PageSMotionDetection : Page, PageInterface
    {
        PageSMotionDetectionViewModel _viewmodel;
        FeedImage IspFeed;
        Splitwindow Splitwindow;
        public PageSMotionDetection(PageViewModels _pageshare, UIlayerDef uIlayoutDef)
        {
            // Returning here skips InitializeComponent and the view model, so LogEnable and Close
            // on an idle page find nothing to act on.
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
             
            _viewmodel = new PageSMotionDetectionViewModel(_pageshare, uIlayoutDef, IspFeed,Splitwindow);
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
                Splitwindow.newClose();
                Splitwindow.Close();

            }
            _viewmodel = null;
            IspFeed = null;
            Splitwindow = null;
        }

    }
}
