/*
 * Builds the main window and one MainViewModel that the window and the three pages in its frames
 * share as data context. The view model's Privilege is set at start from the first command-line
 * argument, then changed by key presses, and Escape returns it to USER. Closing the window ends
 * the whole process.
 */
using CommonTool.Tool;
using System;
using System.Windows;
using System.Windows.Input;
using Verification.Model;
using Verification.ViewModels;

namespace Verification
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        private const string LAZYMAN_PASSWORD = "LAZY";
        private const string PSWD_PASSWORD    = "PSWD";
        private const string SD_PASSWORD      = "PXI";

        private readonly PasswordChecker LasyMan_passwordChecker;
        private readonly PasswordChecker PSWD_passwordChecker;
        private readonly PasswordChecker SD_passwordChecker;
        private MainViewModel mainviewmodel;

        public MainWindow()
        {
            InitializeComponent();

            mainviewmodel = new MainViewModel();
            DataContext = mainviewmodel; // <-- VIEWMODEL

            frame1.Navigate(new PageSwitch(0, mainviewmodel));
            frame2.Navigate(new PageSubFunc(0, mainviewmodel));
            frame4.Navigate(new PageControlPanel(0, mainviewmodel));

            KeyDown += new KeyEventHandler(MainWindow_KeyDown);

            // There is one checker per keyword, and MainWindow_KeyDown passes each key press to
            // them.
            LasyMan_passwordChecker = new PasswordChecker(LAZYMAN_PASSWORD);
            PSWD_passwordChecker    = new PasswordChecker(PSWD_PASSWORD);
            SD_passwordChecker      = new PasswordChecker(SD_PASSWORD);
            
            // パスワードをコマンドラインからとる場合
            string[] commands = Environment.GetCommandLineArgs();
            // Element 0 is the program path, so an argument exists only when the length is above
            // 1. With no argument, Privilege keeps the view model's initial value.
            if (commands.Length > 1)
            {
                // コマンドに対応
                switch(commands[1])
                {
                    case LAZYMAN_PASSWORD: mainviewmodel.Privilege = Privilege.LazyMan; break;
                    case PSWD_PASSWORD:    mainviewmodel.Privilege = Privilege.PSWD;    break;
                    case SD_PASSWORD:      mainviewmodel.Privilege = Privilege.SD;      break;
                    // The match is exact and case-sensitive, and any other argument sets USER.
                    default:               mainviewmodel.Privilege = Privilege.USER;    break;
                }
            }
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Exit stops the process with code 0, so any other open windows close with it.
            Environment.Exit(0);
        }
        private void MainWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // ESCで権限をUSERに戻す
            if (e.Key == Key.Escape)
            {
                mainviewmodel.Privilege = Privilege.USER;
            }
            else if (LasyMan_passwordChecker.Check(e.Key))
            {
                mainviewmodel.Privilege = Privilege.LazyMan;
            }
            else if (PSWD_passwordChecker.Check(e.Key))
            {
                mainviewmodel.Privilege = Privilege.PSWD;
            }
            else if (SD_passwordChecker.Check(e.Key))
            {
                mainviewmodel.Privilege = Privilege.SD;
            }
        }
    }
}
