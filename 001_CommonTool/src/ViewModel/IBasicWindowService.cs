/*
 * Declares the window interactions a view model can request: opening a folder, message boxes, file
 * dialogs, yes/no confirmation and closing. It also defines the Privilege levels. The dialog
 * methods return a bool and pass the chosen path through an out parameter.
 */
using System;
using System.Resources;
using System.Windows;

namespace CommonTool.ViewModel
{
    public interface IBasicWindowService
    {
        void OpenFolder(string path);
        void ShowMessageBox(string msg);
        [Obsolete]
        bool GetPathFromUI(out string path);
        bool ShowOpenFileDialog(out string path, string filter = "", string title = "");
        bool ShowSaveFileDialog(out string path, string filter = "", string title = "");
        bool ShowYesNoConfim(string msg, string caption = "");
        void Close();
    }

    /// <summary>
    /// Values run from User as 0 to Owner as 4 in declaration order.
    /// </summary>
    public enum Privilege
    {
        User,
        SD,
        ADD,
        PSWD,
        Owner
    }
}
