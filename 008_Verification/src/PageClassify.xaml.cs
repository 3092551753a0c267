/*
 * Binds the classification page to a PageClassifyViewModel built from the shared page data, with
 * no extra windows. LogEnable forwards flags to the view model. Close releases the view model and
 * nulls the field, so later LogEnable or Close calls do nothing.
 */
using System.Windows;
using System.Windows.Controls;
using Verification.ViewModels;
using Verification.Utilities;
using Verification.Common;
using Verification.Model;
using System.Windows.Threading;
using Microsoft.Win32;
using Verification.View;

namespace Verification
{
    /// <summary>
    /// PageClassify.xaml 的交互逻辑
    /// </summary>
    public partial class PageClassify : Page, PageInterface
    {
        PageClassifyViewModel _viewmodel;
        public PageClassify(PageViewModels _pageshare)
        {
            InitializeComponent();
            _viewmodel = new PageClassifyViewModel(_pageshare);
            this.DataContext = _viewmodel;
        }
        public void Close()
        {
            if (_viewmodel != null) _viewmodel.Close();
            _viewmodel = null;
        }
        public void LogEnable(uint flag)
        {
            if (_viewmodel != null) _viewmodel.Log_En(flag);
        }
    }
}
