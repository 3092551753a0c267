/*
 * Code-behind for a user control that binds its grid to a register table and shows which bank the
 * selected tab stands for. When the tab selection changes, the bank number is taken from the
 * selected XML element's first attribute. If that element has no children, the following siblings
 * are searched for the first one that has children, and the tab control jumps to the index named
 * by that element's bank number. The result is written into the bank text box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RegTable.ViewModel;
using System.Timers;
using System.Xml.Linq;

namespace RegTable.View
{
    /// <summary>
    /// MainControlView.xaml 的互動邏輯
    /// </summary>
    public partial class MainControlView : UserControl
    {
        public int selectedBankInt = 0;
        public string selectedBank;

        private ViewModel.Table xmlDataSource = null;//define struct for Reg table

        public MainControlView()
        {
            xmlDataSource = new ViewModel.Table(); //Initial Struct
            InitializeComponent();
            // Bindings inside Mygrid resolve against the Table created above, so it must exist
            // before this assignment.
            this.Mygrid.DataContext = this.xmlDataSource;//Connect UI and program variable
            
        }

        private void btn_read_Click(object sender, RoutedEventArgs e)
        {
            

        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           
            var tc = sender as TabControl;//Get tabControl (sender)
            XElement xe = tc.SelectedItem as XElement;//Get select item
            // For an attribute Name="Bank3", ToString gives Name="Bank3"; stripping the quotes and
            // the Name=Bank prefix leaves 3. A first attribute with any other name leaves its
            // whole text in selectedBank.
            selectedBank = xe.FirstAttribute.ToString().Replace("\"", "");
            selectedBank = selectedBank.Replace("Name=Bank", "");
            
            if (!xe.HasElements)
            {
                bool found = false;
                XElement x = xe;
                XNode n = xe;
                // The search gives up after at most 51 siblings. Once NextNode runs out, the
                // search stops.
                for (int i = 0; i <= 50 && n != null; ++i)
                {
                    n = n.NextNode;
                    x = n as XElement;//Get next sibling of select item
                    if (x is XElement)
                    {
                        if (x.HasElements)
                        {
                            selectedBank = x.FirstAttribute.ToString().Replace("\"", "");
                            selectedBank = selectedBank.Replace("Name=Bank", "");
                            found = true;
                            break;
                        }
                    }
                }
                if (found)
                {
                    int bk = 0;
                    if (int.TryParse(selectedBank, out bk))
                    {
                        // Setting SelectedIndex raises SelectionChanged again for the newly chosen
                        // tab.
                        tc.SelectedIndex = bk - 0;
                    }
                }
            }
            this.bank_text.Text = selectedBank;
        }   
    }
}
