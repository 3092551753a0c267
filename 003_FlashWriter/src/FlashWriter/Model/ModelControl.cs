/*
 * Runs one flash job (single-page erase, mass erase or programming from files) on a worker thread
 * that drives a FlashFunc.FlashDrv port. The constructor starts the thread at once, but the thread
 * blocks on a manual-reset event until EventSet is called with a nonzero flag. The job runs in
 * this order: open port, BCD check, speed, hardware ID, initial codes, the chosen operation, then
 * close port. Progress goes out through flashMessageHandler as type 1, and a single final
 * PASS/FAIL or ABORT report goes out as type 0, all raised on the worker thread.
 */
using Common.ErrorFlag;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace FlashWriter.Model
{
    public class ModelControl
    {
        private Thread _controlThread;
        /// <summary>
        /// Created unsignaled; it gates the start of ControlFlow and every erase step, so clearing
        /// it pauses the job between pages.
        /// </summary>
        private ManualResetEvent _controlthreadEvent;

        /// <summary>
        /// type is 1 for progress text and 0 for the final PASS/FAIL or ABORT message; errMsg and
        /// errCode carry the error state gathered so far.
        /// </summary>
        public delegate void messageHandler(int type, string s, string errMsg, uint errCode);
        public event messageHandler flashMessageHandler;

        private FlashFunc.FlashDrv _flash = null;

        private FlashParam _param = null;

        private string errorMsg = "";

        private FlashMiscParam _miscParam = null;

        public ModelControl(FlashParam paramIn, FlashMiscParam miscParamIn)
        {
            _param = paramIn;
            _miscParam = miscParamIn;
            _controlthreadEvent = new ManualResetEvent(false);

            _controlThread = new Thread(ControlFlow);
            _controlThread.Start();
        }




        public void ControlFlow()
        {
            uint result = 0;
            uint errCode = 0;

            string msg = "";


            _controlThread.Name = "_controlThread";


            _controlthreadEvent.WaitOne();

            _flash = new FlashFunc.FlashDrv();


            if ((result = _flash.OpenPort(_miscParam._is_spi, _miscParam._slaveid)) != 0)
            {
                // The driver's own result is added to the connect mask, so the reported code keeps
                // both; with this failure no other device step runs and the final message is FAIL.
                errCode = MASK_ERR.ERROR_CONNECT + result;
                errorMsg = "|ERR OpenPort ";
            }
            else
            {

                short pval = 0;
                result = _flash.GetBcdValue(ref pval);
                if (result != 0)
                {
                    errCode += ErrorFlag.CONTROL_BCD_USB + result;
                    errorMsg += "| ERR GetBcdValue";
                    _param.toDo = 4;
                }
                else
                {
                    if (pval < 0x0300)
                    {
                        errCode += ErrorFlag.CONTROL_BCD_USB + result;
                        errorMsg += "| ERR CheckBcdValue";
                        _param.toDo = 4;
                    }

                }
                // SetSpeed's result is overwritten by the hardware-ID check on the next line, so
                // only that check decides whether a job runs.
                result = _flash.SetSpeed((uint)_miscParam._speed);
                //HW_ID check
                if ((result = _flash.CheckHWID(_miscParam._hwID)) != 0)
                {
                    errCode += MASK_ERR.ERROR_HWID + result;
                    errorMsg = "|ERR CheckHWID ";
                }
                else
                {
                    _flash.SetChipType(_miscParam._is_RealChip);
                    Stopwatch stopWatch;
                    byte[] file, file2, extra_page;
                    int last_page_size;
                    // Each job case first sends initial codes, using the driver's default set when
                    // initialCommands is null and the given list otherwise, and goes on only if
                    // that call returned 0.
                    switch (_param.toDo)
                    {
                        case FlashParam.TO_DO_ERASE_SINGLE:
                            msg = "";
                            if (_param.initialCommands == null)
                            {
                                result = _flash.WriteInitialCodes(ref msg);
                                flashMessageHandler.Invoke(1, msg, errorMsg, errCode);
                            }
                            else
                            {
                                result = _flash.WriteInitialCodes(_param.initialCommands, ref msg);
                                flashMessageHandler.Invoke(1, msg, errorMsg, errCode);
                            }
                            if (result == 0)
                            {
                                for (int i = 0; i < _param.startPageList.Count; i++)
                                {
                                    _controlthreadEvent.WaitOne();

                                    int page = _param.startPageList[i];
                                    // Pages are erased in list order, and the loop stops at the
                                    // first non-zero result; progress is still sent for the
                                    // failing page. Percent is (i+1)/count*100 truncated, e.g. 3
                                    // pages give 33, 66, 100.
                                    result = _flash.PageErase(page);
                                    string stateMessage = string.Format("Erasing page {0} - {1} %", page, ((int)(((float)(i + 1) / _param.startPageList.Count) * 100)).ToString());
                                    flashMessageHandler.Invoke(1, stateMessage, errorMsg, errCode);
                                    if (result != 0)
                                    {
                                        break;
                                    }
                                }
                            }


                            if (result != 0)
                            {
                                errCode += ErrorFlag.CONTROL_ERASE_SINGLE | result;
                                errorMsg = "|ERR EraseSingle ";
                            }
                            break;
                        case FlashParam.TO_DO_ERASE_MASS:
                            msg = "";//not used
                            if (_param.initialCommands == null)
                            {
                                result = _flash.WriteInitialCodes(ref msg);
                                flashMessageHandler.Invoke(1, msg, errorMsg, errCode);
                            }
                            else
                            {
                                result = _flash.WriteInitialCodes(_param.initialCommands, ref msg);
                                flashMessageHandler.Invoke(1, msg, errorMsg, errCode);
                            }

                            if (result == 0)
                            {
                                result = _flash.MassErase();
                            }
                            // On success errCode is set to 0, which clears any code the BCD check
                            // added; on failure the result is OR-ed with the mass-erase flag.
                            if (result == 0)
                                errCode = 0;
                            else
                            {
                                errCode += ErrorFlag.CONTROL_ERASE_MASS | result;
                                errorMsg = "|ERR EraseMass ";
                            }
                            break;
                        case FlashParam.TO_DO_PROGRAM:
                            stopWatch = new Stopwatch();
                            stopWatch.Reset();
                            stopWatch.Start();

                            file2 = null;
                            file = null;
                            // A single 2048-byte buffer is reused for every page write, so each
                            // page is copied out of the file into it before WriteSinglePage.
                            extra_page = new byte[2048];
                            last_page_size = 0;
                            msg = "";
                            if (_param.initialCommands == null)
                            {
                                result = _flash.WriteInitialCodes(ref msg);
                                flashMessageHandler.Invoke(1, msg, errorMsg, errCode);
                            }
                            else
                            {
                                result = _flash.WriteInitialCodes(_param.initialCommands, ref msg);
                                flashMessageHandler.Invoke(1, msg, errorMsg, errCode);
                            }
                            if (result == 0)
                                _flash.seti2cgelich(0);

                            if (result == 0)
                            {
                                for (int i = 0; i < _param.startPageList.Count(); i++)
                                {
                                    _controlthreadEvent.WaitOne();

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

                                    // The page count rounds up: a 5000-byte file gives 5000/2048 =
                                    // 2 with 904 bytes left over, so 3 pages. The data is then
                                    // copied into a zero-filled 6144-byte array, so copying the
                                    // last page never reads past the end.
                                    last_page_size = file.Length / 2048;
                                    if (file.Length % 2048 != 0)
                                    {
                                        last_page_size++;

                                        file2 = new byte[2048 * last_page_size];
                                        Array.Clear(file2, 0, file2.Length);
                                        Array.Copy(file, 0, file2, 0, file.Length);
                                        file = file2;
                                    }

                                    // All pages of a file are erased before any of them is
                                    // written. A non-zero result makes both inner loops skip for
                                    // every later file, though those files are still read.
                                    for (int j = 0; j < last_page_size && result == 0; j++)
                                    {
                                        _controlthreadEvent.WaitOne();
                                        result = _flash.PageErase(_param.startPageList[i] + j);
                                        string stateMessage = string.Format("Erasing page {0} - {1} %", _param.startPageList[i] + j, ((int)(((float)(j + 1) / last_page_size) * 100)).ToString());
                                        flashMessageHandler(1, stateMessage, errorMsg, errCode);

                                    }
                                    // Unlike the erase loop, this write loop has no WaitOne, so a
                                    // pause takes effect only at the next file's erase steps.
                                    for (int j = 0; j < last_page_size && result == 0; j++)
                                    {
                                        Array.Copy(file, j * 2048, extra_page, 0, 2048);
                                        result = _flash.WriteSinglePage(extra_page, 2048, _param.startPageList[i] + j);
                                        string stateMessage = string.Format("Flashing page {0} - {1} %", _param.startPageList[i] + j, ((int)(((float)(j + 1) / last_page_size) * 100)).ToString());
                                        flashMessageHandler(1, stateMessage, errorMsg, errCode);
                                    }

                                }
                            }

                            if (result != 0)
                            {
                                errCode += ErrorFlag.CONTROL_FLASH_PROGRAM + result;
                                errorMsg = "|ERR FlashProgram ";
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

                // ClosePort runs whatever the outcome once OpenPort succeeded, and its failure is
                // added to errCode rather than replacing it.
                if ((result = _flash.ClosePort()) != 0)
                {
                    errCode += ErrorFlag.CONTROL_CLOSEPORT + result;
                    errorMsg += "|Err ClosePort ";
                }

            }

            _flash = null;


            // An errCode of 0 gives "PASS (0x00000000)"; any non-zero sum gives FAIL with the code
            // shown as eight hex digits.
            string final_message = string.Format("{0} (0x{1:X8})", errCode == 0 ? "PASS" : "FAIL", errCode); ;
            flashMessageHandler(0, final_message, errorMsg, errCode);
        }
        /// <summary>
        /// A nonzero flag lets the worker run past each WaitOne; zero makes it block at the next
        /// one, so it pauses between steps and not in the middle of a driver call.
        /// </summary>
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
        /// Pauses the worker, waits 300 ms for it to reach a checkpoint, and reports ABORT as a
        /// type 0 message. It then aborts the thread repeatedly until it is no longer alive, and
        /// closes the port if the job still holds one.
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

                if (_flash != null)
                {
                    _flash.ClosePort();
                    _flash = null;
                }
            }
        }

    }
}
