/*
 * Binds the ToF page to a PageToFViewModel created from the shared page data and the layout
 * definition, with no extra windows. LogEnable passes log flags on while the view model exists.
 * Close releases the view model and nulls the field, so afterwards both methods do nothing.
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
using Image = System.Windows.Controls.Image;
using Window = System.Windows.Window;
using System.Security.Policy;
using System.Windows.Interop;

namespace Verification
{
    /// <summary>
    /// PageToF.xaml 的交互逻辑
    /// </summary>
    public partial class PageToF : Page, PageInterface
    {
        PageToFViewModel _viewmodel;                                     //data block of this page
        public PageToF(PageViewModels _pageshare, Common.UIlayerDef uIlayoutDef)      //initialization of this page
        {
            InitializeComponent();
            _viewmodel = new PageToFViewModel(_pageshare, uIlayoutDef);
            this.DataContext = _viewmodel;
        }


        public void LogEnable(uint flag)                       //use for test log  
        {
            if (_viewmodel != null) _viewmodel.Log_En(flag);
        }

        public void Close()                                   //release data block of this page
        {
            // The null check lets Close be called more than once; only the first call reaches the
            // view model.
            if (_viewmodel != null) _viewmodel.Close();
            _viewmodel = null;
        }
    }
}
