/*
 * Lets the user pick a C# script file, wraps its text in a class named Main, compiles it with the
 * CSScript evaluator and calls its TestScript method on a background task. Text the script sends
 * through the API print events, and any exception from the run, is appended to the console text
 * box on the UI thread. The print handlers stay attached only for the duration of one run.
 */
using CSScriptLib;
using Microsoft.Win32;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Verification.Model.TestScript;

namespace Verification.View
{
    /// <summary>
    /// Interaction logic for TestScriptWindow.xaml
    /// </summary>
    public partial class TestScriptWindow : Window
    {
        public TestScriptWindow()
        {
            InitializeComponent();
        }

        private void SelectScriptBtnClick(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();

            dialog.Filter = "C# script (*.cs)|*.cs|All file (*.*)|*.*";
            if (dialog.ShowDialog() == true)
            {
                scriptPathTextBox.Text = dialog.FileName;
            }
        }
        private void ClearConsoleBtnClick(object sender, RoutedEventArgs e)
        {
            consoleTextBox.Text = string.Empty;
        }
        private async void RunBtnClick(object sender, RoutedEventArgs e)
        {
            string scriptPath = scriptPathTextBox.Text;

            // A missing file or a failed read shows a message box and returns before anything is
            // compiled.
            if (File.Exists(scriptPath) == false)
            {
                MessageBox.Show($"{scriptPath} not found");
                return;
            }

            string code;

            try
            {
                code = File.ReadAllText(scriptPath);
            }
            catch
            {
                MessageBox.Show($"Fail to load {scriptPath}");
                return;
            }

            // Running off the UI thread keeps the window responsive, which is why every console
            // update goes through Dispatcher.Invoke.
            await Task.Factory.StartNew(() => RunInternal0(code));
        }

        private void RunInternal0(string code)
        {
            try
            {
                API.PrintEvent += API_PrintEvent;
                API.PrintlnEvent += API_PrintlnEvent;

                RunInternal1(code);
            }
            catch (Exception ex)
            {
                this.Dispatcher.Invoke(() => consoleTextBox.Text += ex.ToString());
            }
            finally
            {
                // Detaching in finally stops handlers from piling up across runs, which would
                // print each message once per earlier run.
                API.PrintEvent -= API_PrintEvent;
                API.PrintlnEvent -= API_PrintlnEvent;
            }
        }

        private void RunInternal1(string code)
        {
            {
                // 전후 처리 코드
                string[] testScriptBefore =
                {
                    $"using Verification.Model.TestScript;",
                    $"public class Main {{",
                };
                // The loaded script must hold only class members, including a TestScript method,
                // and no outer class or closing brace of its own.
                string testScriptAfter = "}";
                // 전후 처리 코드를 덧붙인다
                code = string.Join(Environment.NewLine, testScriptBefore) + code + testScriptAfter;
            }

            // Because main is dynamic, a missing TestScript method fails only at call time, and
            // RunInternal0 catches and prints that error.
            dynamic main = CSScript.Evaluator.LoadCode(code);
            main.TestScript();
        }

        private void API_PrintEvent(string msg)
        {
            this.Dispatcher.Invoke(() => consoleTextBox.Text += msg);
        }

        private void API_PrintlnEvent(string msg)
        {
            this.Dispatcher.Invoke(() => consoleTextBox.Text += msg + Environment.NewLine);
        }
    }
}
