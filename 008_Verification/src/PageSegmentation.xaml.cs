/*
 * Runs the segmentation page. The constructor loads the XAML and opens a FeedImage window only
 * when the fx3feed driver check returns 1. It passes that window, or null, to the view model it
 * binds as DataContext. LogEnable forwards log flags to the view model until Close clears it.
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
using TheRFramework.Utilities;

using Brushes = System.Windows.Media.Brushes;



namespace Verification
{
    /// <summary>
    /// PageSegmentation.xaml 的交互逻辑
    /// </summary>

    public partial class PageSegmentation : Page, PageInterface
    {
        PageSegmentationViewModel _viewmodel;
        /// <summary>
        /// Null when the fx3feed driver check fails; otherwise the window is opened by this page
        /// and shut down only in Close.
        /// </summary>
        FeedImage feedImage;
        public PageSegmentation(PageViewModels _pageshare,UIlayerDef uIlayerDef)
        {
            InitializeComponent();


            if (_pageshare.CheckDriverValid("fx3feed") == 1)
            {
                feedImage = new FeedImage(_pageshare);
                feedImage.Show();
            }
                

            _viewmodel = new PageSegmentationViewModel(_pageshare, uIlayerDef, feedImage);
            this.DataContext = _viewmodel;
        }
        public void LogEnable(uint flag)
        {
            if (_viewmodel != null) _viewmodel.Log_En(flag);
        }
        /// <summary>
        /// Closes the view model and the feed window created in the constructor.
        /// </summary>
        public void Close()
        {
            if (_viewmodel != null) _viewmodel.Close();
            _viewmodel = null;
            if (feedImage != null)
            {
                // newClose comes before the window's Close. The field is then cleared, so repeat
                // calls skip the window.
                feedImage.newClose();
                feedImage.Close();
            }
            feedImage = null;
        }

    }
}
