using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace CommonTool.Ui
{
    /// <summary>
    /// Interaction logic for WaitingWindow.xaml
    /// </summary>
    public partial class WaitingWindow : Window
    {
        /// <summary>
        /// The default update interval
        /// </summary>
        public const int DEFAULT_UPDATE_INTERVAL_MS = 10;

        /// <summary>
        /// The default window title
        /// </summary>
        public const string DEFAULT_TITLE = "Progress";

        /// <summary>
        /// Timer to update progress bar
        /// </summary>
        private readonly DispatcherTimer timer = new DispatcherTimer();

        /// <summary>
        /// The interval in unit of milliseconds
        /// </summary>
        private readonly int updateIntervalInMs;

        /// <summary>
        /// Time of total wait in unit of milliseconds
        /// </summary>
        private readonly int totalTimeInMs;

        /// <summary>
        /// Target time to update progress bar
        /// </summary>
        private readonly DateTime targetTime;

        /// <summary>
        /// Check the operation if it's complete
        /// </summary>
        private readonly Func<bool> isComplete;

        /// <summary>
        /// Default constructor, you can specify all parameter here
        /// </summary>
        /// <param name="totalTimeInMs">Time of total wait in unit of milliseconds</param>
        /// <param name="isComplete">Check the operation if it's complete</param>
        /// <param name="updateIntervalInMs">The interval in unit of milliseconds</param>
        /// <param name="title">The window title</param>
        public WaitingWindow(int totalTimeInMs, Func<bool> isComplete, int updateIntervalInMs = DEFAULT_UPDATE_INTERVAL_MS, string title = DEFAULT_TITLE)
        {
            InitializeComponent();

            // The deadline is fixed at construction, so time spent before Show counts towards
            // progress.
            targetTime = DateTime.Now.AddMilliseconds(totalTimeInMs);
            this.totalTimeInMs = totalTimeInMs;
            this.updateIntervalInMs = updateIntervalInMs;
            this.isComplete = isComplete;
            Title = title;

            timer.Interval = TimeSpan.FromMilliseconds(updateIntervalInMs);
            timer.Tick += new EventHandler(Timer_Tick);
            // The timer runs on the UI dispatcher, so isComplete is polled on the UI thread every
            // interval.
            timer.Start();

            // when window will be closed, keep it opened forever
            Closing += WaitingWindow_Closing;
        }


        /// <summary>
        /// Event handler when window is about to close, cancel close
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WaitingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The user cannot close this window; only completion in the timer closes it.
            e.Cancel = true;
        }

        /// <summary>
        /// Event handler when timer ticks, update progress bar here
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_Tick(object sender, EventArgs e)
        {
            // occupied resoures here, release it
            if(isComplete())
            {
                // Stop and detach before Close, otherwise the close would be cancelled and ticks
                // would continue.
                timer.Stop();
                Closing -= WaitingWindow_Closing;
                Close();
            }

            // The bar fills with elapsed time, not with real progress, e.g. total 2000 ms with 500
            // ms left gives 75.
            DateTime currTime = DateTime.Now;
            // Once the deadline passes the bar stops updating, and the window stays open until
            // isComplete is true.
            if (currTime < targetTime)
            {
                double intervalMs = (targetTime - currTime).TotalMilliseconds;
                // A total time of zero never reaches this line, since the deadline is already
                // past.
                processBar.Value = Math.Min((1 - intervalMs / totalTimeInMs) * 100, 100);
            }
        }
    }
}
