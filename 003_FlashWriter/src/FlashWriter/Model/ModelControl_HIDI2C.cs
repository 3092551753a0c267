/*
 * Does the same erase and program jobs as the port-based controller, but over a HID-to-I2C bridge
 * through DeviceHelper. Programming uses register writes and an upload sequence of type, length,
 * start page, start function, 256-byte data blocks, checksum read and end function. The worker
 * thread started by the constructor waits on a manual-reset event for EventSet(nonzero), and it
 * checks that event only once, at the start. Exceptions other than thread abort are caught and
 * folded into errCode, and the HID device is closed before the final PASS/FAIL report.
 */
using Common.ErrorFlag;
using System;
using CyleRa.Model;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace FlashWriter.Model
{
    public class ModelControl_HIDI2C
    {
        public string _vid = "093A";
        public string _pid = "7685";

        //Fw Ururui type
        private byte TYPE_FLASH = 0x01;
        /// <summary>
        /// Function codes sent through HidWriteUrFunc: the first opens an upload before the data
        /// blocks, the second closes it after the checksum read; TYPE_FLASH is the type sent first.
        /// </summary>
        private byte FUNC_WRITE_S = 0x01;
        private byte FUNC_WRITE_E = 0x02;

        private Thread _controlThread;
        private ManualResetEvent _controlthreadEvent;

        private FlashMiscParam _miscParam = null;

        private DeviceHelper deviceHelper = null;

        public delegate void messageHandler(int type, string s, string errMsg, uint errCode);
        public event messageHandler flashMessageHandler;

        private FlashParam _param = null;

        private string errorMsg = "";

        public ModelControl_HIDI2C(FlashParam paramIn, FlashMiscParam miscParamIn)
        {
            _miscParam = miscParamIn;
            _param = paramIn;

            _controlthreadEvent = new ManualResetEvent(false);

            _controlThread = new Thread(ControlFlow);
            _controlThread.Start();
        }

        /// <summary>
        /// Returns 0 when register 0x01 as the high byte and register 0x00 as the low byte combine
        /// to 0x7685, e.g. 0x76 and 0x85; returns 1 otherwise, or when no device helper is set.
        /// </summary>
        private int CheckHWID()
        {
            //HW ID check using Register - READ key 0x00, 0x01
            uint Reg_000 = 0;
            uint Reg_001 = 0;
            int retVal = 1;
            if (deviceHelper != null)
            {
                deviceHelper.HidReadReg(0, 0x00, ref Reg_000);
                deviceHelper.HidReadReg(0, 0x01, ref Reg_001);

                if ((Reg_001 << 8) + Reg_000 == 0x7685)
                    retVal = 0;
                else
                    retVal = 1;
            }
            return retVal;
        }
        public void ControlFlow()
        {
            uint errCode = 0;

            string msg = "";
            // Both the erase and the program jobs work in 2048-byte pages.
            UInt32 nPage_size = 2048; // 2K

            _controlThread.Name = "_controlThread";
            // This is the only wait on the start event; once released, the job runs to its end
            // with no further pause points.
            _controlthreadEvent.WaitOne();

            if (deviceHelper == null)
                deviceHelper = DeviceHelper.Instance;


            // HidOpen takes the VID and PID from the misc parameters; a failed open skips all
            // device work and HidClose.
            if (deviceHelper.HidOpen(_miscParam._vid, _miscParam._pid) == false)
            {
                errCode = MASK_ERR.ERROR_CONNECT;
                errorMsg = "|ERR HIDI2C OpenPort ";
            }
            else
            {
                //Chip select E0A0h bit[0]=1 
                //0x100 is writen to the RAM and I2C generate a stop command
                try
                {
                // The two register writes and the ID check sit inside the try, so a device
                // exception here ends the job with a reported error.
                deviceHelper.HidWriteReg(0x03, 0x73, 0x0C);
                // Pre1Code Absent
                deviceHelper.HidWriteReg(0x00, 0x20, 0xE4);
                

                if (CheckHWID() != 0)
                {
                    errCode += MASK_ERR.ERROR_HWID + errCode;
                    errorMsg = "|ERR CheckHWID ";
                }
                else
                {
                    Stopwatch stopWatch;
                    byte[] file;
                    switch (_param.toDo)
                    {
                        case FlashParam.TO_DO_ERASE_SINGLE:
                            msg = "";

                            for (int i = 0; i < _param.startPageList.Count; i++)
                            {
                                ushort page = (ushort)_param.startPageList[i];
                                // Each page erase is followed by a fixed delay, 200 ms when
                                // _is_RealChip is 1 and 150 ms otherwise; the erase call's result
                                // is not read, so progress is reported for every page.
                                deviceHelper.HidEraseFlash(page, nPage_size);

                                if (_miscParam._is_RealChip == 1)
                                {
                                    Thread.Sleep(200);
                                }
                                else
                                {
                                    Thread.Sleep(150);
                                }

                                string stateMessage = string.Format("Erasing page {0} - {1} %", page, ((int)(((float)(i + 1) / _param.startPageList.Count) * 100)).ToString());
                                flashMessageHandler(1, stateMessage, errorMsg, 1);

                            }
                            break;
                        // Mass erase sends nothing to the device here, so it reports PASS if the
                        // earlier steps succeeded.
                        case FlashParam.TO_DO_ERASE_MASS:
                            msg = "";//not used
                            break;
                        case FlashParam.TO_DO_PROGRAM:
                            stopWatch = new Stopwatch();
                            stopWatch.Reset();
                            stopWatch.Start();

                            int get_checksum = 0;
                            int checksum = 0;
                            int page_size;
                            int page_num = 0;

                            msg = "";
                            for (int i = 0; i < _param.startPageList.Count(); i++)
                            {
                                try
                                {
                                    file = File.ReadAllBytes(_param.pathList[i]);
                                }
                                catch (Exception)
                                {
                                    errCode += ErrorFlag.CONTROL_FLASH_PROGRAM;
                                    errorMsg = "|ERR FlashProgram ";
                                    break;
                                }
                                page_num = _param.startPageList[i];

                                // The page count rounds up, e.g. 5000 bytes give 2 full pages plus
                                // 904 bytes, so 3 pages are erased; the file is not padded, and
                                // its exact length is sent as the upload length.
                                page_size = (file.Length / ((int)nPage_size));
                                if (file.Length % ((int)nPage_size) != 0) page_size++;

                                for (int j = 0; j < page_size; j++)
                                {
                                    deviceHelper.HidEraseFlash((ushort)(j + page_num), nPage_size);
                                    string stateMessage = string.Format("Erasing page {0} - {1} %", (j + page_num), ((int)(((float)(j + 1) / page_size) * 100)).ToString());
                                    flashMessageHandler(1, stateMessage, errorMsg, 1);
                                }

                                // The upload header goes out in this order: type, byte length,
                                // start page, then the write-start function; the data blocks
                                // follow.
                                deviceHelper.HidWriteUrType(TYPE_FLASH);
                                deviceHelper.HidWriteUrLength((uint)file.Length);

                                deviceHelper.HidWriteUrParam((ushort)page_num);//0x00 = Program Memory, Starting Flash Page, 0x01 = EEPROM Memory and  etc...
                                deviceHelper.HidWriteUrFunc(FUNC_WRITE_S);

                                checksum = 0;
                                get_checksum = 0;

                                var loopCnt = 0;

                                // The file is sent in 256-byte steps by offset; the local checksum
                                // is a plain sum of each step's bytes, with the last step cut
                                // short at the end of the file.
                                for (int j = 0; j < file.Length; j += 256)
                                {
                                    for (int k = 0; (k < 256 && j + k < file.Length); k++)
                                    {
                                        checksum += file[j + k];
                                    }

                                    deviceHelper.HidWrite256bData(file, (UInt32)file.Length, (UInt32)j);

                                    loopCnt++;
                                    // Eight 256-byte blocks make one 2048-byte page, so progress
                                    // is sent once per page, e.g. loopCnt 8 with page_size 3
                                    // reports page page_num+1 at 66 %.
                                    if (loopCnt % 8 == 0)
                                    {
                                        string stateMessage = string.Format("Flashing page {0} - {1} %", (page_num + loopCnt / 8),
                                            ((int)(((float)((loopCnt / 8) + 1) / (page_size)) * 100)).ToString());
                                        flashMessageHandler(1, stateMessage, errorMsg, errCode);
                                    }
                                }

                                // The device's checksum is read before the end function is sent; a
                                // mismatch with the low 16 bits of the local sum stops the
                                // remaining files.
                                get_checksum = deviceHelper.HidReadUrChecksum();
                                deviceHelper.HidWriteUrFunc(FUNC_WRITE_E);
                                if (get_checksum != (checksum & 0xFFFF))
                                    break;
                            }
                            // This compares the device checksum of the first mismatching file, or
                            // of the last file, against the low 16 bits of its byte sum.
                            if (get_checksum != (checksum & 0xFFFF))
                            {
                                // The starting page of the failing file is added to the flag and
                                // named in the message.
                                errCode += (uint)(ErrorFlag.CONTROL_FLASH_PROGRAM + page_num);
                                errorMsg = "|ERR FlashProgram with Page = " + page_num.ToString();
                            }

                            stopWatch.Stop();

                            Trace.TraceInformation("{0} ms", stopWatch.ElapsedMilliseconds);
                            break;
                        case FlashParam.FLASH_CRCATP:
                            break;
                        default:
                            break;

                    }
                }

                }
                catch (ThreadAbortException)
                {
                    // Rethrown so that AbortThread's Thread.Abort ends the worker instead of
                    // turning into a reported error.
                    throw;
                }
                catch (Exception ex)
                {
                    // Other exceptions count as a connect error only if no code was set yet, and
                    // their message is appended.
                    if (errCode == 0) errCode = MASK_ERR.ERROR_CONNECT;
                    errorMsg += "|ERR " + ex.Message;
                }

                // Reached both after normal completion and after a caught exception, so an opened
                // device is closed before the final report.
                deviceHelper.HidClose();

            }

            deviceHelper = null;


            // An errCode of 0 gives "PASS (0x00000000)"; any other value gives FAIL with eight hex
            // digits.
            string final_message = string.Format("{0} (0x{1:X8})", errCode == 0 ? "PASS" : "FAIL", errCode); ;
            flashMessageHandler(0, final_message, errorMsg, errCode);
        }
        public void EventSet(int flag)
        {
            if (flag != 0)
            {
                _controlthreadEvent.Set();


            }
            else
            {
                _controlthreadEvent.Reset();
            }
        }
        /// <summary>
        /// Because the worker waits only once, the pause here holds it back only if the job has not
        /// started; otherwise Thread.Abort interrupts it mid-transfer, and the HID handle is closed
        /// if deviceHelper is still set.
        /// </summary>
        public void AbortThread()
        {


            EventSet(0);
            Thread.Sleep(300);

            flashMessageHandler(0, "ABORT", errorMsg, 0);


            if (_controlThread != null)
            {
                _controlThread.Abort();
                while (true)
                {
                    if (_controlThread.IsAlive)
                    {
                        _controlThread.Abort();
                    }
                    else
                    {
                        break;
                    }
                }
                _controlThread = null;

                if (deviceHelper != null)
                {
                    deviceHelper.HidClose();
                    deviceHelper = null;
                }
            }
        }
    }
}
