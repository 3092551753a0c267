/*
 * A page that builds a PagePPGViewModel from the shared PageViewModels and binds to it. Close
 * forwards to that view model so it shuts down with the page, and LogEnable has an empty body.
 */
using System.Windows.Controls;
using Verification.Common;
using Verification.Utilities;
using Verification.ViewModels;

namespace Verification.View
{
    /// <summary>
    /// PagePPG.xaml の相互作用ロジック
    /// </summary>
    public partial class PagePPG : Page, PageInterface
    {
        private readonly PagePPGViewModel viewModel;
        public PagePPG(PageViewModels _pageshare, UIlayerDef uIlayerDef)
        {
            InitializeComponent();

            viewModel = new PagePPGViewModel(_pageshare);

            DataContext = viewModel;
        }

        public void LogEnable(uint flag) { }

        public void Close()
        {
            viewModel.Close();
        }
    }
}
