/*
 * Displays a scrolling, wrapping text box bound to the data context of the main view model's
 * current content frame, and scrolls it to the end on every tenth text change.
 */
using System.Windows;
using System.Windows.Controls;
using Verification.ViewModels;

namespace Verification.View
{
    /// <summary>
    /// MessageWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MessageWindow : Window
    {
        uint counter = 0;
        public MessageWindow(MainViewModel input)
        {
            InitializeComponent();
            DataContext = input.ContentFrame.DataContext;

            //msgtextbox に対して縦スクロールを有効にし、テキストを折り返すようにする
            this.msgtextbox.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            this.msgtextbox.TextWrapping = TextWrapping.Wrap;
            //msgtextboxに対してEnterキーおよびTabキーの入力を行えるようにする
            this.msgtextbox.AcceptsReturn = true;
            this.msgtextbox.AcceptsTab = true;
            // カーソルキーの位置を文頭から最後尾に移動する
            this.msgtextbox.SelectionStart = this.msgtextbox.Text.Length;
        }

        private void msgtextbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Example: changes 1 to 9 only count, and the 10th scrolls to the end and resets the
            // counter, so the view can lag up to nine updates behind.
            counter++;
            if (counter >= 10)
            {
                this.msgtextbox.ScrollToEnd();
                counter = 0;
            }
        }
    }
}
