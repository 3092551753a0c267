using System.Windows;

namespace CommonTool.View
{
    /// <summary>
    /// An implementation of IBasicWindowService as much as we can
    /// </summary>
    public class BasicWindowService : ViewModel.IBasicWindowService
    {
        /// <summary>
        /// Returns false with path set to null when the dialog is cancelled or closed, since
        /// ShowDialog yields a nullable bool and only true means a file was picked.
        /// </summary>
        public bool GetPathFromUI(out string path)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

            if(dlg.ShowDialog() == true)
            {
                path = dlg.FileName;
                return true;
            }

            path = null;
            return false;
        }


        /// <summary>
        /// Does nothing when the directory does not exist, so no process is started for a missing
        /// path.
        /// </summary>
        public void OpenFolder(string path)
        {
            if(System.IO.Directory.Exists(path))
            {
                System.Diagnostics.Process.Start(path);
            }
        }


        public void ShowMessageBox(string msg)
        {
            MessageBox.Show(msg);
        }

        public virtual void Close()
        {
            // not implemented in basic service
            return;
        }

        /// <summary>
        /// Show open file dialog with filter and title
        /// </summary>
        /// <param name="path">Selected path, null if cancelled</param>
        /// <param name="filter">Filter of file dialog</param>
        /// <param name="title">Title of file dialog</param>
        /// <returns>True if user selected a file</returns>
        public bool ShowOpenFileDialog(out string path, string filter = "", string title = "")
        {
            // An empty filter string leaves the dialog showing every file.
            return ShowDialog(filter, out path, new Microsoft.Win32.OpenFileDialog() { Title = title });
        }

        /// <summary>
        /// Show save file dialog with filter and title
        /// </summary>
        /// <param name="path">Selected path, null if cancelled</param>
        /// <param name="filter">Filter of file dialog</param>
        /// <param name="title">Title of file dialog</param>
        /// <returns>True if user selected a file</returns>
        public bool ShowSaveFileDialog(out string path, string filter = "", string title = "")
        {
            return ShowDialog(filter, out path, new Microsoft.Win32.SaveFileDialog() { Title = title });
        }

        /// <summary>
        /// Show the given file dialog with filter
        /// </summary>
        private bool ShowDialog(string filter, out string path, Microsoft.Win32.FileDialog dialog)
        {
            // The filter is applied here rather than at construction so both the open and save
            // paths share one place for it.
            dialog.Filter = filter;

            // ShowDialog returns a nullable bool, so comparing with true treats both false and
            // null as cancel.
            if(dialog.ShowDialog() == true)
            {
                path = dialog.FileName;
                return true;
            }

            path = null;
            return false;
        }

        /// <summary>
        /// Ask user a yes/no question
        /// </summary>
        /// <param name="msg">Message to show</param>
        /// <param name="caption">Caption of message box</param>
        /// <returns>True if user answered yes</returns>
        public bool ShowYesNoConfim(string msg, string caption = "")
        {
            // Any answer other than Yes, including closing the box, counts as no.
            return MessageBox.Show(msg, caption, MessageBoxButton.YesNo) == MessageBoxResult.Yes;
        }
    }
}
