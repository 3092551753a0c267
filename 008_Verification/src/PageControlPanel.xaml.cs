/*
 * Shows the control panel bound to the shared view model and, on creation, selects the first tab
 * whose entry in cp_Tab_visible is Visible.
 */
using System.Windows;
using System.Windows.Controls;
using Verification.ViewModels;

namespace Verification
{
    /// <summary>
    /// PageControlPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class PageControlPanel : UserControl
    {
        public PageControlPanel(int flag, MainViewModel _mainviewmodel)
        {
            InitializeComponent();
            this.DataContext = _mainviewmodel; // <-- VIEWMODEL

            for (int i = 0; i < _mainviewmodel.ControlPanel.cp_Tab_visible.Length; i++)
            {
                if (_mainviewmodel.ControlPanel.cp_Tab_visible[i] == Visibility.Visible)
                {
                    // Example: for {Collapsed, Visible, Visible, Collapsed} the loop stops at
                    // index 1 and selects tabitem_display. A visible index above 3 also stops the
                    // loop but selects no tab.
                    switch (i)
                    {
                        case 0: tabitem_register.IsSelected = true; break;
                        case 1: tabitem_display.IsSelected = true; break;
                        case 2: tabitem_misc.IsSelected = true; break;
                        case 3: tabitem_woi.IsSelected = true; break;
                    }
                    break;
                }
            }
        }
    }
}
