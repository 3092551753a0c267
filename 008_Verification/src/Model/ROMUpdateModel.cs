/*
 * Uploads a firmware image and a coefficient file to a device through the shared view-model, using
 * one of two transports chosen once at construction. StartUpdate loads both files, checks the
 * project ID in the firmware header and wakes the worker thread through an auto-reset event, and
 * each wake runs one update cycle. The register path streams data to bank 0x0f and compares
 * software byte sums with a 16-bit hardware sum read from bank 4. The HID path sends 256-byte
 * blocks and compares its sums with a checksum the device returns. Progress goes out as message 28
 * (firmware) or 29 (coefficients) with a percent string, and each cycle ends with message 30
 * carrying a failure byte.
 */
using System;
using System.Diagnostics;
using Verification.ViewModels;
using System.Threading;
using System.IO;
namespace Verification.Model
{
    public class ROMUpdateModel
    {
        private PageViewModels _pageshare;
        private byte[] _firmwaredata;
        private byte[] _featuredata;
        private Thread _thread;
        private AutoResetEvent _upgradeflag;
        /// <summary>
        /// Bytes written since the ILM write address was last set; ILM_transmit uses it to detect
        /// the 0x10000 boundary.
        /// </summary>
        private uint _bytetransmit = 0;
        public event _message_handler _vm_message_handler;
        /// <summary>
        /// StartUpdate accepts only firmware whose header bytes 8-9, read little-endian, equal this
        /// value.
        /// </summary>
        private const uint _supportedProjectID = 0x7685;

        public ROMUpdateModel(PageViewModels pageshare)
        {
            _pageshare = pageshare;
            _upgradeflag = new AutoResetEvent(false);
            // A result of 0 from CheckDriverValid("hidi2c") selects _thread_update and any other
            // result the HID thread; the choice holds for the object's life.
            if(_pageshare.CheckDriverValid("hidi2c") == 0)
                _thread = new Thread(_thread_update);
            else
                _thread = new Thread(_thread_update_hid);
            _thread.Start();
        }
        public void StartUpdate(string _firmwarebinary,string _featurebinary)
        {
            // File.ReadAllBytes throws on a missing or unreadable file, and the exception reaches
            // the caller before the worker is woken.
            _firmwaredata = File.ReadAllBytes(_firmwarebinary);
            _featuredata = File.ReadAllBytes(_featurebinary);
            var _firmwarelentch = (int)(_firmwaredata[0] + (_firmwaredata[1] << 8) + (_firmwaredata[2] << 16) + (_firmwaredata[3] << 24));
            var _firmwarechecksum = (int)(_firmwaredata[6] + (_firmwaredata[7] << 8));
            // The project ID is little-endian: bytes 0x85 and 0x76 at offsets 8 and 9 give 0x7685.
            var _project_id = (int)(_firmwaredata[8] + (_firmwaredata[9] << 8));
            if (_project_id != _supportedProjectID)
            {
                // On a mismatch no cycle starts; only message 30 is sent, with null data and
                // "Fail".
                _vm_message_handler(30, null, "Fail");
                return;
            }
            // Set wakes the waiting worker, which reads _firmwaredata and _featuredata, so both
            // must be assigned before this call.
            _upgradeflag.Set();
        }
        /// <summary>
        /// Register-transport cycle, run inside the share lock: the coefficient upload goes first
        /// and the firmware (ILM) upload runs only if it succeeded. The failure byte is 1 for
        /// coefficients and 2 for ILM.
        /// </summary>
        private void _thread_update()
        {
            int _uploadcoefflag = 0;
            int _uploadILMflag = 0;
            string _message = "";
            // The flag array and message are set up fresh at the start of each cycle.
            byte[] _flag = new byte[1];
            Stopwatch _stopwatch = Stopwatch.StartNew();
            while (true)
            {
                _upgradeflag.WaitOne();
                _flag = new byte[1];
                _message = "";
                _stopwatch.Restart();
                // The share lock is held for the whole upload; StatusProcess takes the same lock
                // before its register reads.
                _pageshare.ShareGetLock();

                _uploadcoefflag = CNNCoefSRAMUpate(_featuredata);
                if (_uploadcoefflag != 0)
                {
                    _message = "update CNNcoef Fail\r\n";
                    _flag[0] = (byte)(1);
                }
                else
                {
                    _uploadILMflag = ILMUpdate(_firmwaredata);
                    if (_uploadILMflag != 0)
                    {
                        _message = "update ILM Fail\r\n";
                        _flag[0] += (byte)(2);
                    }
                }
                _pageshare.ShareReleaseLock();
                _stopwatch.Stop();
                System.Diagnostics.Trace.TraceInformation("time = {0}\r\n", _stopwatch.ElapsedMilliseconds.ToString());
                // Message 30 carries a one-byte failure code, 0 when both steps succeeded, and the
                // failure text, which is empty on success.
                _vm_message_handler(30, _flag, _message);
            }
        }
        /// <summary>
        /// Reads numbyte bytes little-endian from offset and advances offset past them, so
        /// consecutive calls walk a header; bytes 0x34, 0x12 with numbyte 2 give 0x1234.
        /// </summary>
        private uint DataConvert(byte[] dataIn, ref uint offset, UInt32 numbyte)
        {
            uint _ret = 0;
            uint _i = 0;
            for (_i = 0; _i < numbyte; _i++)
            {
                _ret += (uint)(dataIn[offset + _i] << (8 * (int)(_i)));
            }
            offset += numbyte;
            return _ret;
        }
        /// <summary>
        /// Declared firmware length: the first four header bytes, read little-endian.
        /// </summary>
        private uint _GetFirmwareBinaryLength(byte[] data)
        {
            uint _lentch = 0;
            uint _lentch_offset = 0;
            _lentch = this.DataConvert(data, ref _lentch_offset, 4);
            return _lentch;
        }
        /// <summary>
        /// 16-bit value at header bytes 4-5.
        /// </summary>
        private uint _GetFirmwareBinaryChecksum(byte[] data)
        {
            uint _lentch = 0;
            uint _lentch_offset = 4;
            _lentch = this.DataConvert(data, ref _lentch_offset, 2);
            return _lentch;
        }

        const int HID_FW_UPDATE_BLOCK_SIZE = 256;
        /// <summary>
        /// HID firmware upload: declares type 2 and the length, issues function 1, streams the
        /// blocks, issues function 2, then compares the device checksum with the low 16 bits of the
        /// byte sum. Only on a match are 100% and function 3 sent. Returns 0 on success and 1 on a
        /// mismatch.
        /// </summary>
        private int ILMUpload_HIDI2C(byte[] data)
        {
            int _flag = 0;
            uint _firmwarelgth = 0;
            uint checksum = 0;
            uint calc_checksum;
            uint percent = 0;
            uint last_percent = 0;
            _firmwarelgth = _GetFirmwareBinaryLength(data);
            _pageshare.ShareHIDWriteUrType(2);
            _pageshare.ShareHIDWriteUrLength(_firmwarelgth);
            _pageshare.ShareHIDWriteUrFunc(1);

            // The first block, which holds the header, is skipped, and the loop runs up to the
            // declared length.
            for (uint _fileoffset = HID_FW_UPDATE_BLOCK_SIZE; _fileoffset < _firmwarelgth; _fileoffset += HID_FW_UPDATE_BLOCK_SIZE)
            {
                _pageshare.ShareHIDWrite256Byte(data, _firmwarelgth, _fileoffset);

                // For a declared length of 1000, blocks start at 256, 512 and 768, giving 25, 51
                // and 76 percent.
                percent = (_fileoffset * 100) / _firmwarelgth;
                // The bound on i + _fileoffset stops the sum at the declared length, so in that
                // example the last block adds only 232 bytes.
                for (int i = 0; i < HID_FW_UPDATE_BLOCK_SIZE && i + _fileoffset < _firmwarelgth; i++)
                    checksum += data[i + _fileoffset];
                if (last_percent < percent)
                {
                    last_percent = percent;
                    _vm_message_handler(28, null, percent.ToString());
                }
            }
            _pageshare.ShareHIDWriteUrFunc(2);
            calc_checksum = _pageshare.ShareHIDReadUrCheckSum();

            // The device checksum is 16-bit, so only the low 16 bits of the uint sum are compared.
            if (calc_checksum != (checksum & 0xffff))
                _flag = 1;
            else
            {
                _vm_message_handler(28, null, ((uint)100).ToString());
                _pageshare.ShareHIDWriteUrFunc(3);
            }
            return _flag;
        }
        /// <summary>
        /// Sends the ASC section as type 4. Its 16-bit size is read at offset 2056 (0x808) and its
        /// data starts at 0x820, the same file positions CNNASCUpdate reads inside the 0x800
        /// region. The ushort sum wraps at 65536, matching the 16-bit device checksum.
        /// </summary>
        private int CNNASCUpdate_HIDI2C(byte[] array)
        {
            int _flag = 0;
            uint _ascsize = 0;
            uint _ascoffset = 2056;
            uint _fileoffset = 0;
            ushort _ascchecksum = 0;
            uint _calc_checksum;
            _ascsize = this.DataConvert(array, ref _ascoffset, 2);
            byte[] _sequencedata = new byte[_ascsize];
            System.Array.Copy(array, 0x820, _sequencedata, 0, _ascsize);
            _pageshare.ShareHIDWriteUrType(4);
            _pageshare.ShareHIDWriteUrLength(_ascsize);
            _pageshare.ShareHIDWriteUrFunc(1);

            for (_fileoffset = 0; _fileoffset < _ascsize; _fileoffset += HID_FW_UPDATE_BLOCK_SIZE)
            {
                _pageshare.ShareHIDWrite256Byte(_sequencedata, _ascsize, _fileoffset);
                for (int i = 0; i < HID_FW_UPDATE_BLOCK_SIZE; i++)
                {
                    if (i+_fileoffset < _ascsize)
                        _ascchecksum += _sequencedata[i + _fileoffset];
                    else
                        break;
                }
            }
       
            _pageshare.ShareHIDWriteUrFunc(2);
            _calc_checksum = _pageshare.ShareHIDReadUrCheckSum();
            if (_calc_checksum != _ascchecksum) _flag = 1;
            return _flag;
        }
        /// <summary>
        /// Sends the checksum-address table as type 5, with the same start, block, end and compare
        /// steps as the ASC upload; size is in bytes.
        /// </summary>
        private int CNNCheckSumAddrUpdate_HIDI2C(byte[] array,uint size)
        {
            int _flag = 0;
            ushort _chksumaddrsum = 0;
            ushort _calc_chksumaddrsum = 0;
            _pageshare.ShareHIDWriteUrType(5);
            _pageshare.ShareHIDWriteUrLength(size);
            _pageshare.ShareHIDWriteUrFunc(1);

            for (uint _fileoffset = 0; _fileoffset < size; _fileoffset += HID_FW_UPDATE_BLOCK_SIZE)
            {
                _pageshare.ShareHIDWrite256Byte(array, size, _fileoffset);
                for (int i = 0; i < HID_FW_UPDATE_BLOCK_SIZE; i++)
                {
                    if(i + _fileoffset < size)
                        _chksumaddrsum += array[i + _fileoffset];
                    else
                        break;
                }
            }
            _pageshare.ShareHIDWriteUrFunc(2);
            _calc_chksumaddrsum = _pageshare.ShareHIDReadUrCheckSum();
            if (_calc_chksumaddrsum != _chksumaddrsum) _flag = 1;
            return _flag;
        }
        /// <summary>
        /// Same steps as the address table, but for the checksum-value table as type 6.
        /// </summary>
        private int CNNCheckSumValueUpdate_HIDI2C(byte[] array,uint size)
        {
            int _flag = 0;
            ushort _chksumvaluesum = 0;
            ushort _calc_chksumvalue = 0;
            _pageshare.ShareHIDWriteUrType(6);
            _pageshare.ShareHIDWriteUrLength(size);
            _pageshare.ShareHIDWriteUrFunc(1);

            for (uint _fileoffset = 0; _fileoffset < size; _fileoffset += HID_FW_UPDATE_BLOCK_SIZE)
            {
                _pageshare.ShareHIDWrite256Byte(array, size, _fileoffset);
                for (int i = 0; i < HID_FW_UPDATE_BLOCK_SIZE; i++)
                {
                    if (i + _fileoffset < size)
                        _chksumvaluesum += array[i + _fileoffset];
                    else
                        break;
                }
            }
            _pageshare.ShareHIDWriteUrFunc(2);
            _calc_chksumvalue = _pageshare.ShareHIDReadUrCheckSum();
            if (_calc_chksumvalue != _chksumvaluesum) _flag = 1;
            return _flag;
        }
        /// <summary>
        /// HID coefficient upload: parses the header, then sends the address table, the value table
        /// and the ASC section, whose failure results add into _flag. Each bank is then sent as
        /// type 3 with parameter i+1. Banks lie back to back from 0x1000, and each length entry
        /// counts 4-byte words, so entries 0x100 and 0x80 send 1024 bytes from 0x1000 and 512 bytes
        /// from 0x1400.
        /// </summary>
        private int CNNCoefSRAMUpate_HIDI2C(byte[] array)
        {
            uint _Coeflength;
            uint _Filestartoffset = 0x1000;
            ushort _addrsum = 0;
            ushort _fwchecksum = 0;
            uint[] _CoefCalCheckSumlengthArray = new uint[1];
            byte[] _CoefCheckSumAddrArray = new byte[1];
            byte[] _CoefCheckSumValueArray = new byte[1];
            uint banknum;
            uint last_percent = 0;
            int _flag = 0;
            uint _grandcoeflength = (uint)array.Length;
            byte[] _tmppacket = null;
            uint Filelastoffset = _Filestartoffset;
            _Coeflength = this.CNNCoefFileParser(array, ref _CoefCalCheckSumlengthArray, ref _CoefCheckSumAddrArray, ref _CoefCheckSumValueArray);
            // Each table holds 4 bytes per bank, hence _Coeflength * 4.
            _flag += this.CNNCheckSumAddrUpdate_HIDI2C(_CoefCheckSumAddrArray, _Coeflength * 4);
            _flag += this.CNNCheckSumValueUpdate_HIDI2C(_CoefCheckSumValueArray, _Coeflength * 4);
            _flag += this.CNNASCUpdate_HIDI2C(array);
         
            _pageshare.ShareHIDWriteUrType(3);
            for (int i = 0; i < _Coeflength; i++)
            {
                _addrsum = 0;
                _fwchecksum = 0;

                banknum = _CoefCalCheckSumlengthArray[i] * 4;

                _pageshare.ShareHIDWriteUrLength(banknum);
                _pageshare.ShareHIDWriteUrParam((ushort)(i + 1));
                _pageshare.ShareHIDWriteUrFunc(1);
                
                _tmppacket = new byte[banknum];
                System.Array.Copy(array, _Filestartoffset, _tmppacket, 0, banknum);
                for(int _blockoffset = 0;_blockoffset < banknum;_blockoffset += HID_FW_UPDATE_BLOCK_SIZE)
                {                
                    _pageshare.ShareHIDWrite256Byte(_tmppacket, banknum, (uint)_blockoffset);

                    for (int j = 0; j < HID_FW_UPDATE_BLOCK_SIZE && (_blockoffset + j) < banknum; j++)
                    {
                        _fwchecksum += _tmppacket[_blockoffset + j];
                        // Filelastoffset starts at 0x1000 and advances by one for each byte sent,
                        // so percent is measured against the whole file length, header area
                        // included.
                        Filelastoffset++;
                    }
                    uint _percent;
                    _percent = Filelastoffset * 100 / ((uint)array.Length);

                    if (last_percent < _percent)
                    {
                        last_percent = _percent;
                        _vm_message_handler(29, null, _percent.ToString());
                    }
                }
                
                _pageshare.ShareHIDWriteUrFunc(2);
                _addrsum = _pageshare.ShareHIDReadUrCheckSum();

                // A bank mismatch sets _flag to 1; the HID thread reports a coefficient failure
                // for any nonzero result.
                if (_addrsum != _fwchecksum)
                {
                    _flag = 1;
                }
                _addrsum = 0;
                _fwchecksum = 0;
                _Filestartoffset += banknum;
            }
            // 100% is reported only when no step failed.
            if(_flag == 0)
                _vm_message_handler(29, null, ((uint)100).ToString());
            return _flag;
        }
        /// <summary>
        /// HID-transport cycle: the device is rebooted through the share first, then the firmware
        /// is uploaded, then after a 1 s pause the coefficients; the failure byte is 2 for firmware
        /// and 1 for coefficients.
        /// </summary>
        private void _thread_update_hid()
        {

            int _uploadcoefflag = 1;
            int _uploadILMflag = 1;
            string _message = "";
            byte[] _flag = new byte[1];
            Stopwatch _stopwatch = Stopwatch.StartNew();
            while (true)
            {
                _upgradeflag.WaitOne();
                _stopwatch.Restart();
                _flag = new byte[1];
                _message = "";
                _pageshare.ShareGetLock();

                _pageshare.ShareHIDReboot();

                _uploadILMflag = ILMUpload_HIDI2C(_firmwaredata);
                // The coefficient upload runs only when the ILM checksum matched.
                if (_uploadILMflag != 0)
                {
                    _message = "update ILM Fail\r\n";
                    _flag[0] += (byte)(2);
                }
                else
                {
                    Thread.Sleep(1000);
                    _uploadcoefflag = CNNCoefSRAMUpate_HIDI2C(_featuredata);
                    if (_uploadcoefflag != 0)
                    {
                        _message = "update CNNcoef Fail\r\n";
                        _flag[0]++;
                    }
                }
                _pageshare.ShareReleaseLock();
                _stopwatch.Stop();
                System.Diagnostics.Trace.TraceInformation("time = {0}\r\n", _stopwatch.ElapsedMilliseconds.ToString());
                _vm_message_handler(30, _flag, _message);
            }
        }
        /// <summary>
        /// Only on the register transport does this write 0xf0 to register 0x20 of bank 0, under
        /// the share lock; on the HID transport nothing is sent. It always returns 0.
        /// </summary>
        public int StartBoot()
        {
            if (_pageshare.CheckDriverValid("hidi2c") == 0)
            {
                _pageshare.ShareGetLock();
                _pageshare.ShareRegisterBankSwitch(0);
                _pageshare.ShareRegisterWrite(0x20, 0xf0);
                _pageshare.ShareReleaseLock();
            }
            return 0;
        }
        /// <summary>
        /// Aborts the worker, whether it is waiting or mid-upload, and drops the loaded file data;
        /// always returns 0.
        /// </summary>
        public int Close()
        {
            if (_thread != null)
            {
                _thread.Abort();
                _thread = null;
            }
            _firmwaredata = null;
            _featuredata = null;
            return 0;
        }
        /// <summary>
        /// Points the ILM write window at address 0, or at 0x4000 when _over64KB is positive,
        /// writing the low byte to 0x65 and the high byte to 0x66 of bank 4 (0x4000 gives 0x00 and
        /// 0x40).
        /// </summary>
        private int ILM_update_address_set(int _over64KB)
        {
            uint _startaddr = 0;
            if(_over64KB > 0)
                _startaddr = 0x4000;
            _pageshare.ShareRegisterBankSwitch(0x04);
            _pageshare.ShareRegisterWrite(0x5b, 0x21);
            _pageshare.ShareRegisterWrite(0x30, 0x01);
            _pageshare.ShareRegisterWrite(0x65, (byte)((_startaddr) & 0xff));
            _pageshare.ShareRegisterWrite(0x66, (byte)(((_startaddr) >> 8) & 0xff));
            _pageshare.ShareRegisterWrite(0x31, 0x01);
            return 0;
        }
        private int ILM_update_start()
        {
            // Zeroing the counter together with the address makes each upload count its 0x10000
            // bytes from the start.
            _bytetransmit = 0;
            ILM_update_address_set(0);//lower 64KB
            return 0;
        }
        /// <summary>
        /// Writes up to 0x200 bytes of array from _fileoffset to bank 0x0f and adds them to
        /// _checksum. It returns the count sent, which callers subtract from their remaining length
        /// until it reaches 0.
        /// </summary>
        private uint ILM_transmit(byte[] array, uint _fileoffset, ref uint _checksum)
        {
            uint _packetsize = 0x200;
            uint _adjustsize = 0;
            uint _borderlocation = 0;
            byte[] _tmppacket = new byte[_packetsize];
            
            if (array.Length - _fileoffset > _packetsize)
                _adjustsize = _packetsize;
            else
                _adjustsize = (uint)(array.Length - _fileoffset);
            System.Array.Copy(array, _fileoffset, _tmppacket, 0, _adjustsize);
            
            // Crossing the 0x10000 mark: with _bytetransmit at 0xFF00 and a 512-byte packet,
            // 0xFF00 + 0x200 exceeds 0x10000, so the first 0x100 bytes go out before bank 4 is
            // re-pointed to 0x4000 and the counter restarts at 0.
            if (_bytetransmit + _adjustsize > 0x10000)
            {
                _borderlocation = 0x10000 - _bytetransmit;

                // With 512-byte packets the counter can land exactly on 0x10000 after 128 full
                // packets. That is not greater than the limit, so the next packet gets
                // _borderlocation 0 and nothing is written before the re-point.
                if (_borderlocation != 0)
                {
                    _pageshare.ShareRegisterBankSwitch(0x0f);
                    _pageshare.ShareRegisterBrustWrite(_tmppacket, 0, _borderlocation);
                }
                _pageshare.ShareRegisterBankSwitch(0x04);
                _pageshare.ShareRegisterWrite(0x31, 0);
                _pageshare.ShareRegisterWrite(0x65, 0);
                _pageshare.ShareRegisterWrite(0x66, 0x40);
                _pageshare.ShareRegisterWrite(0x31, 0x01);
                _bytetransmit = 0;
            }
            else
            {
                _bytetransmit += _adjustsize;
            }
            _pageshare.ShareRegisterBankSwitch(0x0f);
            _pageshare.ShareRegisterBrustWrite(_tmppacket, _borderlocation, _adjustsize);

            // The software sum covers all _adjustsize bytes of the packet, whichever side of the
            // boundary they fell on.
            for (int i = 0; i < _adjustsize; i++)
                _checksum += _tmppacket[i];
            return _adjustsize;
        }
        /// <summary>
        /// Resets the bank-4 registers written by ILM_update_address_set.
        /// </summary>
        private int ILM_update_end()
        {
            _pageshare.ShareRegisterBankSwitch(0x04);
            _pageshare.ShareRegisterWrite(0x31, 0);
            _pageshare.ShareRegisterWrite(0x5b, 0x01);
            _pageshare.ShareRegisterWrite(0x30, 0x00);
            return 0;
        }


        /// <summary>
        /// Register firmware upload: skips the first 0x100 bytes and streams the rest through
        /// ILM_transmit, with the hardware sum armed by _checksum_start. It then compares the low
        /// 16 bits of the software sum with the value from _checksum_end and returns 1 on a
        /// mismatch. Progress counts the header: for a 0x8100-byte file, the first packet ends at
        /// 0x300, giving 2%.
        /// </summary>
        public int ILMUpdate(byte[] array)
        {
            uint _packetsize = 0x100;
            uint _firmwaredatalen;
            uint last_percent = 0;
            uint _fileoffset = 0;
            uint _percent = 0;
            uint _adjustsize = 0;
            uint _checksum = 0;
            int _hwchecksum = 0;
            uint _filechecksum = 0;
            int _flag = 0;
            _fileoffset = _packetsize;

            _firmwaredatalen = (uint)array.Length - _fileoffset; 
            
            ILM_update_start();
            this._checksum_start();
            while (_firmwaredatalen != 0)
            {
                _adjustsize = this.ILM_transmit(array, _fileoffset,ref _checksum);
                _firmwaredatalen -= _adjustsize;
                _fileoffset = _fileoffset + _adjustsize;
                _filechecksum += _checksum;
                _checksum = 0;

                _percent = (_fileoffset * 100) / ((uint)array.Length);

                if (last_percent < _percent)
                {
                    last_percent = _percent;
                    _vm_message_handler(28, null, _percent.ToString());
                }
            }
            ILM_update_end();
            _hwchecksum = this._checksum_end();
            _filechecksum = (_filechecksum & 0xffff);
            if (_filechecksum != _hwchecksum) _flag += 0x01;
            // 100% is sent even after a checksum mismatch; the return value carries the result.
            _vm_message_handler(28, null, ((uint)100).ToString());
            return _flag;
        }

        /// <summary>
        /// Same transfer as ILMUpdate, but from offset 0 and with no progress messages; here the
        /// hardware sum is read before ILM_update_end.
        /// </summary>
        public int FeatureParaUpdateViaILM(byte[] array)
        {
            uint _packetsize = 0x200;
            uint _firmwaredatalen;
            uint _fileoffset = 0;
            int _hwchecksum = 0;
            uint _adjustsize = 0;
            uint _checksum = 0;
            uint _filechecksum = 0;
            byte[] _tmppacket = new byte[_packetsize];
            int _flag = 0;
            _firmwaredatalen = (uint)array.Length;
            
            ILM_update_start();
            this._checksum_start();
            while (_firmwaredatalen != 0)
            {
                _adjustsize = this.ILM_transmit(array, _fileoffset,ref _checksum);
                _firmwaredatalen -= _adjustsize;
                _fileoffset = _fileoffset + _adjustsize;
                _filechecksum += _checksum;
                _checksum = 0;
            }
            _hwchecksum = this._checksum_end();
            _filechecksum = (_filechecksum & 0xffff);
            if (_filechecksum != _hwchecksum) _flag += 0x01;
            ILM_update_end();
            return _flag;
        }
        /// <summary>
        /// Performs length/4 reads (a length of 10 gives 2). Each read writes addroffset to bank 3
        /// registers 0x15 (high) and 0x14 (low), writes 3 then 0 to 0x0E, and traces bank 8
        /// registers 0x48-0x4B. Always returns 0.
        /// </summary>
        public int _ILMReadBack(uint addroffset, uint length)
        {
            uint _readbackdata = 0;
            uint _readbackdata2 = 0;
            uint _readbackdata3 = 0;
            uint _readbackdata4 = 0;
            //set up read step to 4bytes
            _pageshare.ShareRegisterBankSwitch(6);
            _pageshare.ShareRegisterWrite(0x5e, (byte)(0x20));
            _pageshare.ShareRegisterBankSwitch(8);
            _pageshare.ShareRegisterWrite(0x3c, (byte)(0x30));


            for (uint i = 0; i < (length / 4);i++ )
            {
                _pageshare.ShareRegisterBankSwitch(3);
                _pageshare.ShareRegisterWrite(0x15, (byte)((addroffset >> 8) & 0xff));
                _pageshare.ShareRegisterWrite(0x14, (byte)((addroffset) & 0xff));
                _pageshare.ShareRegisterWrite(0x0E, (byte)(0x03));
                _pageshare.ShareRegisterWrite(0x0E, (byte)(0x00));
                _pageshare.ShareRegisterBankSwitch(8);
                _readbackdata = this._pageshare.ShareRegisterRead(0x48);
                _readbackdata2 = this._pageshare.ShareRegisterRead(0x49);
                _readbackdata3 = this._pageshare.ShareRegisterRead(0x4A);
                _readbackdata4 = this._pageshare.ShareRegisterRead(0x4B);
                Trace.TraceInformation("{0}, {1}, {2}, {3}, {4}\r\n", i.ToString(), _readbackdata.ToString(), _readbackdata2.ToString(), _readbackdata3.ToString(), _readbackdata4.ToString());
            }
            return 0;
        }
        /// <summary>
        /// Returns the bank count from header bytes 8-9, read little-endian.
        /// </summary>
        private uint CNNCoefHeaderParser(byte[] _headerbuf)
        {
            uint _CoefBankOffset;
            uint _percent;
            uint _coefNum;
            _coefNum = _headerbuf[0x08] + ((uint)_headerbuf[0x09] << 8);
            _CoefBankOffset = _headerbuf[0x0A] + ((uint)_headerbuf[0x0B] << 8);
            _percent = _headerbuf[0x0C] + ((uint)_headerbuf[0x0D] << 8);
            return _coefNum;
        }
        /// <summary>
        /// Writes 2, 0, 1 to register 0x2D of bank 4; it must run before the data whose sum
        /// _checksum_end returns.
        /// </summary>
        private int _checksum_start()
        {
            _pageshare.ShareRegisterBankSwitch(0x04);
            _pageshare.ShareRegisterWrite(0x2D,2);
            _pageshare.ShareRegisterWrite(0x2D, 0);
            _pageshare.ShareRegisterWrite(0x2D, 1);
            return 0;
        }
        /// <summary>
        /// Combines bank 4 registers 0x2E (low) and 0x2F (high): 0x34 and 0x12 give 0x1234.
        /// </summary>
        private int _checksum_end()
        {
            uint _hw_low_checksum = 0;
            uint _hw_high_checksum = 0;
            _pageshare.ShareRegisterBankSwitch(0x04);
            _hw_low_checksum = _pageshare.ShareRegisterRead(0x2E);
            _hw_high_checksum = _pageshare.ShareRegisterRead(0x2F);
            _hw_high_checksum = (_hw_high_checksum << 8) + _hw_low_checksum;
            return (int)_hw_high_checksum;
        }

        /// <summary>
        /// After sending the table, writes its entry count to bank 0 registers 0x23 (low byte) and
        /// 0x24 (high byte) and 0xf7 to register 0x20, then waits 100 ms; only the low 16 bits of
        /// size reach the device.
        /// </summary>
        private int CNNCheckSumAddrUpdate(int size, byte[] array)
        {
            int _flag = 0;
            _flag = FeatureParaUpdateViaILM(array);
            _pageshare.ShareRegisterBankSwitch(0x00);
            _pageshare.ShareRegisterWrite(0x23, (byte)(size & 0xff));
            _pageshare.ShareRegisterWrite(0x24, (byte)((size >> 8) & 0xff));
            _pageshare.ShareRegisterWrite(0x20, 0xf7);
            Thread.Sleep(100);
            return _flag;
        }
        /// <summary>
        /// Same steps as CNNCheckSumAddrUpdate, but writes 0xf8 to register 0x20.
        /// </summary>
        private int CNNCheckSumValueUpdate(int size, byte[] array)
        {
            int _flag = 0;
            _flag = FeatureParaUpdateViaILM(array);
            _pageshare.ShareRegisterBankSwitch(0x00);
            _pageshare.ShareRegisterWrite(0x23, (byte)(size & 0xff));
            _pageshare.ShareRegisterWrite(0x24, (byte)((size >> 8) & 0xff));
            _pageshare.ShareRegisterWrite(0x20, 0xf8);
            Thread.Sleep(100);
            return _flag;
        }
        /// <summary>
        /// Works on the 0x800-byte region copied from file offset 0x800: a 32-bit size at region
        /// bytes 8-11 and data from region offset 0x20, which are file offsets 0x808 and 0x820.
        /// Array.Copy throws if the size exceeds the 0x7E0 bytes left in the region. It then writes
        /// 0xf5 to register 0x20.
        /// </summary>
        private int CNNASCUpdate(byte[] array)
        {
            int _flag = 0;
            int _ascsize = 0;

            _ascsize = array[8] + (array[9] << 8) + (array[10] << 16) + (array[11] << 24);
            byte[] _sequencedata = new byte[_ascsize];
            System.Array.Copy(array, 0x20, _sequencedata, 0, _ascsize);
            _flag = FeatureParaUpdateViaILM(_sequencedata);
            _pageshare.ShareRegisterBankSwitch(0x00);

            _pageshare.ShareRegisterWrite(0x23, (byte)(_ascsize & 0xff));
            _pageshare.ShareRegisterWrite(0x24, (byte)((_ascsize >> 8) & 0xff));
            _pageshare.ShareRegisterWrite(0x20, 0xf5);
            Thread.Sleep(100);
            return _flag;
        }
        /// <summary>
        /// Header layout: the bank count sits at bytes 8-9. From 0xC0 come one 32-bit little-endian
        /// word count per bank, then count*4 bytes of checksum addresses, then count*4 bytes of
        /// checksum values. For 3 banks the lengths sit at 0xC0-0xCB, the addresses at 0xCC-0xD7
        /// and the values at 0xD8-0xE3. The three ref arrays are replaced, so the callers'
        /// placeholder arrays are discarded.
        /// </summary>
        public uint CNNCoefFileParser(byte[] array, ref uint[] _CoeflengthArray, ref byte[] _CoefCheckSumAddrArray, ref byte[] _CoefCheckSumValueArray)
        {
            uint _Coeflength;
            int _fileoffset = 0;
            _Coeflength = CNNCoefHeaderParser(array);
            _fileoffset += 0xC0;
            _CoeflengthArray = new uint[_Coeflength];
            for (int i = 0; i < _Coeflength; i++)
            {
                _CoeflengthArray[i] = (uint)(array[_fileoffset]) + ((uint)array[_fileoffset + 1] << 8) + ((uint)(array[_fileoffset + 2]) << 16) + ((uint)array[_fileoffset + 3] << 24);
                _fileoffset += 4;
            }
            _CoefCheckSumAddrArray = new byte[_Coeflength * 4];
            for (int i = 0; i < _CoefCheckSumAddrArray.Length; i++)
            {
                _CoefCheckSumAddrArray[i] = array[_fileoffset];
                _fileoffset++;
            }
            _CoefCheckSumValueArray = new byte[_Coeflength * 4];
            for (int i = 0; i < _CoefCheckSumValueArray.Length; i++)
            {
                _CoefCheckSumValueArray[i] = array[_fileoffset];
                _fileoffset++;
            }
            return _Coeflength;
        }
        /// <summary>
        /// Register coefficient upload: _flag counts failures across the two tables, the ASC
        /// section and each bank, and _thread_update treats any nonzero total as failure.
        /// </summary>
        public int CNNCoefSRAMUpate(byte[] array)
        {
            uint _packetsize = 0x200;
            uint _Coeflength;
            uint _Filestartoffset = 0x1000;
            uint _adjustsize = 0;
            uint banknum;
            uint _percent = 0;
            uint[] _CoefCalCheckSumlengthArray = new uint[1];
            byte[] _CoefCheckSumAddrArray = new byte[1];
            byte[] _CoefCheckSumValueArray = new byte[1];
            byte[] _firstregion = new byte[0x800];
            byte[] _firstregion_ASC = new byte[0x800];
            byte[] _tmppacket = new byte[_packetsize];
            int _flag = 0;
            uint _grandcoeflength = (uint)array.Length - 0x1000;

            uint last_percent = 0;

            _Coeflength = this.CNNCoefFileParser(array, ref _CoefCalCheckSumlengthArray, ref _CoefCheckSumAddrArray, ref _CoefCheckSumValueArray);

            // Length/4 is the bank count, which is written to the device as the table's entry
            // count.
            _flag += this.CNNCheckSumAddrUpdate(_CoefCheckSumAddrArray.Length / 4, _CoefCheckSumAddrArray);
            _flag += this.CNNCheckSumValueUpdate(_CoefCheckSumValueArray.Length / 4, _CoefCheckSumValueArray);

            System.Array.Copy(array, 0x800, _firstregion, 0, 0x800);

            _flag += this.CNNASCUpdate(_firstregion);

            _pageshare.ShareRegisterBankSwitch(4);
            _pageshare.ShareRegisterWrite(0x31, 0);
            // For each bank, bank 4 register 0x30 is set to 3 and register 0x40 to the 1-based
            // bank index, and the hardware sum is armed. The bank then streams to bank 0x0f in
            // 512-byte packets from the running file offset.
            for (int i = 0; i < _Coeflength; i++)
            {
                _pageshare.ShareRegisterBankSwitch(4);
                _pageshare.ShareRegisterWrite(0x30, 0x03);
                _pageshare.ShareRegisterWrite(0x40, (byte)(i + 1));
                _checksum_start();
                banknum = _CoefCalCheckSumlengthArray[i] * 4;
                uint _checksum = 0;
                _pageshare.ShareRegisterBankSwitch(0x0f);
                while (banknum != 0)
                {
                    if (banknum > _packetsize) _adjustsize = _packetsize;
                    else _adjustsize = banknum;
                    System.Array.Copy(array, _Filestartoffset, _tmppacket, 0, _adjustsize);
                    _pageshare.ShareRegisterBrustWrite(_tmppacket, 0, _adjustsize);
                    for (int j = 0; j < _adjustsize; j++)
                        _checksum = _checksum + _tmppacket[j];
                    banknum -= _adjustsize;
                    _Filestartoffset += _adjustsize;
                    
                    _percent = _Filestartoffset * 100 / _grandcoeflength;
                    if (last_percent < _percent)
                    {
                        last_percent = _percent;
                        _vm_message_handler(29, null, _percent.ToString());
                    }
                }
                _pageshare.ShareRegisterBankSwitch(4);
                _pageshare.ShareRegisterWrite(0x30, 0x00);
                _checksum = (_checksum & 0xffff);
                int _hwchecksum = 0;

                _hwchecksum = this._checksum_end();
                // Each bank whose low 16-bit sum differs adds one failure.
                if (_hwchecksum != _checksum)
                {
                    _flag++;
                }
            }
            
            // After all banks, 0xf9 is written to register 0x20 of bank 0, and 100% is reported
            // whatever _flag holds.
            _pageshare.ShareRegisterBankSwitch(0x00);
            _pageshare.ShareRegisterWrite(0x20, 0xf9);
            _vm_message_handler(29, null, ((uint)100).ToString());
            return _flag;
        }
        /// <summary>
        /// Takes a type code, an optional byte payload and an optional text.
        /// </summary>
        public delegate void _message_handler(int type, byte[] val, string str);
    }
}
