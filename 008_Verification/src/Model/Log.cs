/*
 * Writes queued log items from a background thread into a timestamped folder under a Log directory
 * next to the executable. QueueLogData accepts items only while event_set holds a nonzero flag,
 * and the same call lets the thread run or blocks it on a ManualResetEvent. For each item the
 * thread appends its CSV row, putting the header in front of the first row of each new file. It
 * then writes any JPEG bytes and RGB bitmap the item supplies. create_new_floder sets LogPath,
 * which every output path is combined with, and AbortThread ends the thread.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using Verification.Common;
using Verification.ViewModels;


namespace Verification.Model
{
    public class Log
    {

        ConcurrentQueue<ICommand> m_logData = new ConcurrentQueue<ICommand>();

        Thread _logThread;
        public string LogPath = "";
        private string LogRoot = "";

        private String _filename = null;
        uint _runflag = 0x0;
        private int _width;
        private int _height;
        ManualResetEvent _eventwait;
        /// <summary>
        /// 10485760 bytes is 10 MiB. A file that grows past this is renamed and a fresh one is
        /// started.
        /// </summary>
        const uint limitation = 10485760;//for log.csv size,10MB
        private int _abort_flag = 0;
        public Log(int width, int height)
        {
            LogInit();
            _eventwait = new ManualResetEvent(false);
            _logThread = new Thread(logflow);
            _logThread.Name = "Log";
            _logThread.Start();
            _width = width;
            _height = height;
        }
        /// <summary>
        /// A nonzero flag opens the gate, so the thread runs and the queue accepts items; zero
        /// closes both.
        /// </summary>
        public void event_set(string name, uint flag)
        {
            if (flag != 0x0)
            {


                _eventwait.Set();
            }
            else
            {


                _eventwait.Reset();
            }

            _runflag = flag;
        }
        /// <summary>
        /// Clearing _filename makes the next header-style row start a new file with its header.
        /// </summary>
        public void create_new_mllogfile()
        {

            _filename = null;
        }
        public void create_new_floder(string name)
        {
            // The folder name is the current time as yyyyMMdd-HH-mm-ss, followed by "_" and name.
            string ReportFilePath = DateTime.Now.ToString("yyyyMMdd-HH-mm-ss");

            LogPath = LogRoot + "\\" + ReportFilePath + "_" + name;
            Directory.CreateDirectory(LogPath);






        }

        private void logflow()
        {

            string outFileName = "";
            string LogString = "";
            byte[] SaveImageResult = null;
            byte[] SaveRgbResult = null;
            int status = TGConstants.FALSE;
            _filename = null;

            ICommand item = null;
            string attribute = "";
            while (true)
            {
                _eventwait.WaitOne();
                // The abort flag is checked each time the wait returns.
                if (_abort_flag == 1) return;
                if (DequeueLogData(ref item) == TGConstants.SUCCESS)
                {
                    status = item.ExecuteString(ref LogString, ref outFileName);
                    if (status == TGConstants.SUCCESS)
                    {



                        attribute = "";
                        status = item.ExecuteStringAttribute(ref attribute);
                        // A header status of 1 sends the row to the item's own file without a
                        // header. Any other status routes the row into _filename. The first such
                        // row after a reset creates that file from the item's name, with the
                        // header in front. Later rows go to the same file whatever name later
                        // items give.
                        switch (status)
                        {
                            case 1:
                                AppendLog(outFileName, LogString);
                                break;
                            default:
                                //create new file for every "launch"
                                if (_filename == null)
                                {
                                    _filename = outFileName;
                                    attribute += LogString;
                                    AppendLog(_filename, attribute);


                                }
                                else
                                {

                                    AppendLog(_filename, LogString);


                                }
                                break;
                        }

                    }
                    // Exceptions from writing images are swallowed, so a failed save does not stop
                    // the thread.
                    try
                    {
                    status = item.ExecuteJpeg(ref SaveImageResult, ref outFileName);
                    if (status == TGConstants.SUCCESS)
                    {

                        File.WriteAllBytes(Path.Combine(LogPath, outFileName), SaveImageResult);
                    }
                    status = item.ExecuteRgb(ref SaveRgbResult, ref outFileName);
                    if (status == TGConstants.SUCCESS)
                    {
                        // An RGB buffer whose size differs from width * height * 3 is saved as a
                        // 320 by 240 bitmap.
                        if (!(SaveRgbResult.Length == (_width * _height * 3)))
                            SaveBitmap(Path.Combine(LogPath, outFileName), SaveRgbResult, 320, 240);
                        else
                            SaveBitmap(Path.Combine(LogPath, outFileName), SaveRgbResult, _width, _height);

                    }
                    }
                    catch
                    {

                    }
                    item = null;
                }
                else
                {
                    // Sleeps 1 ms while the gate is open but the queue is empty, instead of
                    // spinning.
                    Thread.Sleep(1);
                }

            }

        }

        /// <summary>
        /// After each append the stream length is compared with the limit. A file over 10 MiB is
        /// renamed to name_backup.csv and _filename is cleared, so the next row starts a new file
        /// with a header. Errors are swallowed.
        /// </summary>
        public void AppendLog(string fileName, string logString)
        {


            bool splitflag = false;

            try
            {
                using (StreamWriter sw = File.AppendText(Path.Combine(LogPath, fileName)))
                {
                    sw.Write(logString);
                    if (sw.BaseStream.Length > limitation)
                    {
                        splitflag = true;
                    }
                    sw.Close();
                }
                if (splitflag)
                {
                    string filepath = "";

                    filepath = Path.Combine(LogPath, Path.GetFileNameWithoutExtension(fileName)) + "_backup.csv";

                    File.Move(Path.Combine(LogPath, fileName), filepath);
                    _filename = null;




                }
            }
            catch
            {

            }

        }
        /// <summary>
        /// Items arriving while _runflag is zero are dropped, not held.
        /// </summary>
        public void QueueLogData(ICommand obj)
        {

            if (m_logData != null)
            {
                if (_runflag != 0x0)
                    m_logData.Enqueue(obj);
            }
        }
        /// <summary>
        /// Returns 0 when an item was taken and -1 when the queue was empty.
        /// </summary>
        public int DequeueLogData(ref ICommand obj)
        {


            bool isSuccessful = false;
            int status = -1;
            if (m_logData != null)
            {
                isSuccessful = m_logData.TryDequeue(out obj);
                if (isSuccessful)
                    status += 1;
            }

            return status;
        }

        /// <summary>
        /// Does nothing if the file already exists.
        /// </summary>
        private void SaveBitmap(string filename, byte[] bgr_bytes, int bgr_width, int bgr_height)
        {
            if (!File.Exists(filename))
            {
                using (Bitmap bmp = new Bitmap(bgr_width, bgr_height, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
                {
                    BitmapData bmp_data = bmp.LockBits(new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.WriteOnly, bmp.PixelFormat);
                    IntPtr bmp_ptr = bmp_data.Scan0;
                    // Rows are copied one by one, since each bitmap row is padded to a multiple of
                    // 4 bytes.
                    int rowBytes = bgr_width * 3;
                    // Stops at the first row the source cannot fill completely. Format24bppRgb
                    // stores blue, green, red in memory, so BGR input copies without reordering.
                    for (int r = 0; r < bgr_height && (r + 1) * rowBytes <= bgr_bytes.Length; r++)
                        System.Runtime.InteropServices.Marshal.Copy(bgr_bytes, r * rowBytes, IntPtr.Add(bmp_ptr, r * bmp_data.Stride), rowBytes);
                    bmp.UnlockBits(bmp_data);
                    bmp.Save(filename, System.Drawing.Imaging.ImageFormat.Bmp);
                }
            }


        }

        private void LogInit()
        {
            string sPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            LogRoot = sPath + "\\Log";
            Directory.CreateDirectory(LogRoot);
        }
        /// <summary>
        /// Sets the abort flag first, so the loop returns if it wakes, then calls Thread.Abort
        /// repeatedly until the thread is no longer alive.
        /// </summary>
        public void AbortThread()
        {
            _abort_flag = 1;
            if (_logThread != null)
            {
                _logThread.Abort();
                while (true)
                {
                    if (_logThread.IsAlive)
                    {
                        _logThread.Abort();
                    }
                    else
                    {
                        break;
                    }

                }
                _logThread = null;
            }
        }


    }
}
