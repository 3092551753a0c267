/*
 * Polls a list of device registers once a second on a background thread and reports their values.
 * Callers add bank and address pairs with status_monitor_add, which also lets the loop run;
 * event_set(0) pauses the loop at its next wait. Each pass takes the share lock, reads every pair
 * and raises message 5 with address and value bytes interleaved.
 */
using System.Collections.Generic;
using Verification.ViewModels;
using System.Threading;
using Verification.Common;
using System.Diagnostics;

namespace Verification.Model
{
    class StatusProcess
    {
        private Thread _monitor_thread = null;
        private PageViewModels _share;
        private List<int> banklist;
        private List<int> addresslist;
        private int _abort_flag = 0;
        private const int BANK_ADDR = 0x7f;
        private ManualResetEvent _eventwait = null;
        public event _message_handler _vm_message_handler;

        public StatusProcess(PageViewModels share)
        {
            _abort_flag = 0;
            _share = share;
            banklist = new List<int>();
            addresslist = new List<int>();
            _eventwait = new ManualResetEvent(false);
            _monitor_thread = new Thread(monitor_process);
            _monitor_thread.Name = "monitor";
            _monitor_thread.Start();

        }

        /// <summary>
        /// Duplicate pairs are allowed, and each is read on every pass; the event is reset around
        /// the additions and set afterward, so any add starts or resumes polling.
        /// </summary>
        public void status_monitor_add(int bank,int address)
        {
            event_set(0);
            banklist.Add(bank);
            addresslist.Add(address);
            event_set(1);
        }
        private void monitor_process()
        {
            uint data;

            while (true)
            {
                _eventwait.WaitOne();
                if (_abort_flag == 1) return;
                if (_share == null) continue;

                
                // With no pairs registered and the event set, the loop spins without sleeping.
                if (banklist.Count == 0)
                {
                    continue;
                }
                _share.ShareGetLock();
                // Two bytes per pair, address then value, each truncated to 8 bits: pairs (1,
                // 0x10) and (2, 0x20) give {0x10, v1, 0x20, v2}.
                byte[] _statusdataarray = new byte[banklist.Count * 2];
                for (int i = 0; i < _statusdataarray.Length; i += 2)
                {
                    _share.ShareRegisterBankSwitch((byte)(banklist[i / 2]));
                    data = _share.ShareRegisterRead((byte)(addresslist[i / 2]));
                    _statusdataarray[i] = (byte)(addresslist[i / 2]);
                    _statusdataarray[i + 1] = (byte)data;
                    System.Diagnostics.Trace.TraceInformation("bank {0}, addr{1}, val= {2}", banklist[i/2].ToString(), addresslist[i/2].ToString(), data.ToString());
                }
                _vm_message_handler(5, _statusdataarray, null);
                _share.ShareReleaseLock();
                // The 1 s sleep comes after the lock release, so the lock is free between passes.
                Thread.Sleep(1000);
            }
        }
        public void event_set(int flag)
        {
            if (flag != 0)
                _eventwait.Set();
            else
                _eventwait.Reset();
        }
        /// <summary>
        /// Releases the share lock before aborting, then repeats Abort until the thread has ended.
        /// </summary>
        public void AbortThread()
        {
            _abort_flag = 1;
            if (_monitor_thread != null)
            {
                _share.ShareReleaseLock();
                _monitor_thread.Abort();

                while (true)
                {
                    if (_monitor_thread.IsAlive)
                    {
                        _monitor_thread.Abort();
                    }
                    else
                    {
                        break;
                    }
                }
                _monitor_thread = null;
            }
        }
        public delegate void _message_handler(int type, byte[] val, DataToDraw dataToDraw);
    }
}
