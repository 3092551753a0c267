/*
 * A page that creates its own PageFaceIDViewModel from the shared PageViewModels and binds to it.
 * Close passes through to that view model, and LogEnable takes a flag but does nothing.
 */
using System.Windows.Controls;
using Verification.Utilities;
using Verification.ViewModels;

namespace Verification.View
{
    /// <summary>
    /// PageFaceID.xaml の相互作用ロジック
    /// </summary>
    public partial class PageFaceID : Page, PageInterface
    {
        private readonly PageFaceIDViewModel viewModel;

        public PageFaceID(PageViewModels pageshare)
        {
            InitializeComponent();

            viewModel = new PageFaceIDViewModel(pageshare);

            DataContext = viewModel;
        }

        public void Close()
        {
            viewModel.Close();
        }
        public void LogEnable(uint flag) { }
    }
}
