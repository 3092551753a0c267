/*
 * Hosts the key point page. The constructor loads the XAML and opens a FeedImage window when the
 * fx3feed driver check returns 1. It then builds the view model from the shared page data and that
 * window, which may be null. Close shuts the view model before the feed window and clears both
 * fields, so LogEnable and further Close calls then do nothing.
 */
using System.Text;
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
using System.Windows.Interop;

using Brushes = System.Windows.Media.Brushes;
using Point = System.Drawing.Point;
using Microsoft.Win32.SafeHandles;


using System.Numerics;

namespace Verification
{
    /// <summary>
    /// PageKeyPoint.xaml 的交互逻辑
    /// </summary> 

    public partial class PageKeyPoint : Page, PageInterface
    {
        PageKeyPointViewModel _viewmodel;
        /// <summary>
        /// Set only when the fx3feed driver check returns 1; otherwise null is passed to the view
        /// model.
        /// </summary>
        FeedImage IspFeed;
        public PageKeyPoint(PageViewModels _pageshare)
        {
            InitializeComponent();

            
            if (_pageshare.CheckDriverValid("fx3feed") == 1)
            {
                IspFeed = new FeedImage(_pageshare);
                IspFeed.Show();
            }

            _viewmodel = new PageKeyPointViewModel(_pageshare, IspFeed);
            this.DataContext = _viewmodel;
        }
        public void LogEnable(uint flag)
        {
            if (_viewmodel != null) _viewmodel.Log_En(flag);
        }
        public void Close()
        {
            if (_viewmodel != null) _viewmodel.Close();
            _viewmodel = null;
            if (IspFeed != null)
            {
               IspFeed.newClose();
               IspFeed.Close();
               
            }
            IspFeed = null;
          
        }

    }
}
