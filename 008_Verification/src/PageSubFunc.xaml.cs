/*
 * Shows the sub-function page, whose bindings resolve against the MainViewModel passed in, the
 * same instance the main window uses.
 */
using System.Windows;
using System.Windows.Controls;
using Verification.ViewModels;

namespace Verification
{
    /// <summary>
    /// PageSubFunc.xaml の相互作用ロジック
    /// </summary>
    public partial class PageSubFunc : UserControl
    {
        public PageSubFunc(int flag, MainViewModel _mainviewmodel)
        {
            InitializeComponent();
            this.DataContext = _mainviewmodel; // <-- VIEWMODEL
        }
    }
}
