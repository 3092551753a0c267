/*
 * Shows a text box bound to the data context of the main view model's content frame, and keeps it
 * scrolled towards the newest text.
 */
using System.Windows;
using System.Windows.Controls;
using Verification.ViewModels;

namespace Verification.View
{
    /// <summary>
    /// TestView.xaml 的互動邏輯
    /// </summary>
    public partial class TestView : Window
    {
        int counter = 0;
        public TestView(MainViewModel input)
        {
            InitializeComponent();
            this.DataContext = input.ContentFrame.DataContext;

            testbox.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            testbox.TextWrapping = TextWrapping.Wrap;
            testbox.AcceptsReturn = true;
            testbox.AcceptsTab = true;
            testbox.SelectionStart = testbox.Text.Length;
        }

        private void testbox_change(object sender, TextChangedEventArgs e)
        {
            counter++;
            // Scrolls only on every tenth change: the first nine return early, and the tenth
            // scrolls to the end and resets the count.
            if (counter < 10)
                return;

            testbox.ScrollToEnd();
            counter = 0;
        }
    }
}
