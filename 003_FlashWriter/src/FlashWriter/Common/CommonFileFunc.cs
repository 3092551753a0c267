/*
 * Shows a modal Windows open-file dialog and returns the chosen path, or an empty string when the
 * user cancels; the first method fixes the filter to .bin files, and the second takes the filter
 * from the caller.
 */
using System.Windows.Forms;

namespace FlashWriter.Common
{
    class CommonFileFunc
    {
        public string OpenFileBinaryDialog()
        {
            string path = "";
            using (var dialog = new OpenFileDialog())
            {
                dialog.Filter = "binary files (*.bin)|*.bin";
                dialog.FilterIndex = 0;
                dialog.RestoreDirectory = true;

                // Any result other than OK, such as Cancel, leaves path empty, so callers must
                // test for an empty string.
                if (dialog.ShowDialog() == DialogResult.OK)
                    path = dialog.FileName;
            }
            return path;
        }
        /// <summary>
        /// Same as above with a caller-supplied filter; filterIndex picks which filter starts
        /// selected, the first one unless given.
        /// </summary>
        public string OpenFileDialog(string filter, int filterIndex = 1)
        {
            string path = "";
            using (var dialog = new OpenFileDialog())
            {
                dialog.Filter = filter;
                dialog.FilterIndex = filterIndex;
                dialog.RestoreDirectory = true;

                if (dialog.ShowDialog() == DialogResult.OK)
                    path = dialog.FileName;
            }
            return path;
        }
    }
}
