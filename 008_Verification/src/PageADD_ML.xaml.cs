/*
 * Hosts the ADD_ML page. The constructor may open a separate FeedImage window, builds the view
 * model around that window and binds the view model as DataContext. Close shuts the view model
 * first, then the feed window, and clears both references.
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
using Microsoft.Win32.SafeHandles;



namespace Verification
{
    /// <summary>
    /// PageADD_ML.xaml 的交互逻辑
    /// </summary>
    public partial class PageADD_ML : Page, PageInterface
    {
         
        PageADD_MLViewModel _viewmodel;                                     //data block of this page



        /// <summary>
        /// Stays null unless the fx3feed driver check returns 1; it is passed to the view model
        /// either way, so the view model may receive null.
        /// </summary>
        FeedImage IspFeed;

        public PageADD_ML(PageViewModels _pageshare, UIlayerDef uIlayoutDef)      //initialization of this page
        {
            InitializeComponent();


            if (_pageshare.CheckDriverValid("fx3feed") == 1)
            {
                IspFeed = new FeedImage(_pageshare);
                IspFeed.Show();
            }
            _viewmodel = new PageADD_MLViewModel(_pageshare, uIlayoutDef, IspFeed);
            this.DataContext = _viewmodel;
        }

        public void LogEnable(uint flag)                       //use for test log  
        {
            if (_viewmodel != null) _viewmodel.Log_En(flag);
        }

        public void Close()                                   //release data block of this page
        {
            if (_viewmodel != null) _viewmodel.Close();
            _viewmodel = null;

            if (IspFeed != null)
            {
                // newClose runs before the window's own Close. Both fields are then cleared, so a
                // second Close skips the view model and the window.
                IspFeed.newClose();
                IspFeed.Close();

            }
            IspFeed = null;
        }

    }
}
