using System.ComponentModel;
using System.Windows;

namespace CommonTool.Ui
{
    /// <summary>
    /// Encapsulate WPF window allowing it to be reused rather than creating new window repeatly
    /// </summary>
    public class RepeatUsageWindowHandle
    {
        /// <summary>
        /// Target WPF window to encaptulate
        /// </summary>
        private readonly Window window;


        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="window">Target WPF window to encaptulate</param>
        public RepeatUsageWindowHandle(Window window)
        {
            // The window is owned for the handle's lifetime; closing it from the UI only hides it.
            this.window = window;

            // when window will be closed, hide it instead
            window.Closing += new CancelEventHandler(ClosingEvent);
        }

        /// <summary>
        /// DataContext of this window, use it to adopt difference view model
        /// </summary>
        public object DataContext { get => window.DataContext; set => window.DataContext = value; }


        /// <summary>
        /// Show this window
        /// </summary>
        public void Show() => window.Show();

        /// <summary>
        /// Show this window as dialog
        /// </summary>
        public void ShowDialog() => window.ShowDialog();

        /// <summary>
        /// Really close this window for sure
        /// </summary>
        public void Close()
        {
            // The handler is detached first, otherwise Close would be cancelled and only hide the
            // window.
            window.Closing -= new CancelEventHandler(ClosingEvent);
            window.Close();
        }


        /// <summary>
        /// Event handler when window is about to close, cancel close and hide
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClosingEvent(object sender, CancelEventArgs e)
        {
            // Cancelling keeps the window object alive so Show can reopen it with its state.
            e.Cancel = true;
            window.Hide();
        }
    }
}
