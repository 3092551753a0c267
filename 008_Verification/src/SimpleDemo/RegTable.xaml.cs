/*
 * Opens a register table window whose reads and writes go through the shared page data. The
 * constructor installs this window's read, burst read and write methods as static DevWrapper
 * handlers. It also installs the caller's before and after callbacks and a keyword getter there.
 * Because these handlers are static, the latest RegTB replaces those of any earlier one.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RegTable.Model;
using Verification.ViewModels;
using System.Diagnostics;
using System.ComponentModel;
using System.Threading;

namespace SimpleDemo
{
    /// <summary>
    /// RegTB.xaml 的交互逻辑
    /// </summary>
    public partial class RegTB : Window
    {
        PageViewModels _p;
        /// <summary>
        /// Reads one register, narrowing the address to a byte, so 0x105 reads register 0x05. The
        /// result goes out through Val, and the return value is always 0.
        /// </summary>
        int Rd(int Addr, ref int Val)
        {
            uint e = 0;

            e = _p.ShareRegisterRead((byte)Addr);
            Val = (int)e;
            return 0;
        }
        int RdBurst(int Addr, int Length, ref int[] ValBurst)
        {
            uint[] u = new uint[ValBurst.Length];
            // Fills ValBurst from consecutive addresses starting at Addr, taking the count from
            // the array's length.
            for (int i = 0; i < ValBurst.Length; i++) ValBurst[i] = (int)_p.ShareRegisterRead((byte)(Addr + i));            
            return 0;
        }
        int Wt(int Addr, int Val)
        {
            // Both address and value are narrowed to bytes, so a value of 0x1FF writes 0xFF.
            _p.ShareRegisterWrite((byte)Addr, (byte)Val);

            return 0;
        }
        public void ResetRdWt(ref Verification.Model.Iodriver driver)
        {            
        }
        void BeforeFromDevice()
        {
            Trace.TraceInformation("Before update from device. {0}",Thread.CurrentThread.Name);
        }
        void AfterFromDevice()
        {
            Trace.TraceInformation("After update from device.");
        }
        string keyword = "";
        string GetKeyword()
        {
            return keyword;
        }
        public RegTB(PageViewModels p, Action beforeFromDev, Action afterFromDev,string keywordIn)
        {
            _p = p;

            DevWrapper.DevReadHandler = Rd;
            DevWrapper.DevReadBurstHandler = RdBurst;
            DevWrapper.DevWriteHandler = Wt;
            // Assigning null before += drops any delegates left by earlier windows, leaving only
            // these callbacks.
            DevWrapper.BeforeFromDviceHandler = null;
            DevWrapper.BeforeFromDviceHandler += beforeFromDev;
            DevWrapper.AfterFromDviceHandler = null;
            DevWrapper.AfterFromDviceHandler += afterFromDev;
            DevWrapper.GetKeywordHandler = null;
            DevWrapper.GetKeywordHandler += GetKeyword;

            keyword = keywordIn;

            // Closing the main window shuts down the whole application, taking this window with
            // it.
            Application.Current.MainWindow.Closing += new System.ComponentModel.CancelEventHandler(MyMainWindow_Closing);
            InitializeComponent();
        }              
      void MyMainWindow_Closing(object sender, CancelEventArgs e)
      {
         
            Application.Current.Shutdown();
      }

        void Window_Closing(object sender, CancelEventArgs e)
        {

        }
    }
}
