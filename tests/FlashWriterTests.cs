/*
 * Runs the USB (ModelControl) and HID (ModelControl_HIDI2C) flash jobs end to end against the
 * board and checks what they leave in its register banks. Each test instance opens the board and
 * gets its own temporary folder for generated images. Dispose restores the chip ID, closes the
 * board and deletes the folder. A job is started with EventSet(1), its messages are collected
 * through flashMessageHandler, and the test waits for the type 0 message that ends it. Board
 * registers are read and written over I2C, one register per call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CyleRa.Model;
using FlashWriter.Model;
using FlashWriter.ViewModels;
using lanberen;
using Xunit;

namespace Verification.Tests
{
    /// <summary>
    /// The flash jobs drive the board every bridge shares, so they run alone.
    /// </summary>
    [CollectionDefinition(nameof(FlashWriterTests), DisableParallelization = true)]
    public class FlashWriterCollection { }

    [Collection(nameof(FlashWriterTests))]
    public class FlashWriterTests : IDisposable
    {
        /// <summary>
        /// A new folder per test instance keeps each test's generated images apart.
        /// </summary>
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        private readonly CPciMCppBridge board = new CPciMCppBridge();

        public FlashWriterTests()
        {
            board.PCI_Open(CPxiGuid.GUID_OF_LIBUSB, 30, 30, 8);
        }

        public void Dispose()
        {
            // The board's own ID back, where a test set another on purpose.
            SetHwId(0x7685);
            board.PCI_Close();
            Directory.Delete(dir, true);
        }

        private uint ReadBoard(uint address)
        {
            uint value = 0, done = 0;
            board.ReadRegisterViaI2C(address, ref value, 1, ref done);
            return value;
        }

        private void WriteBoard(uint address, uint value)
        {
            uint done = 0;
            board.WriteRegisterViaI2C(address, ref value, 1, ref done);
        }

        private uint[] ReadBank(uint bank, params uint[] addresses)
        {
            // The bank stays selected after the reads, so later ReadBoard calls see the same bank.
            WriteBoard(0x7F, bank);
            return addresses.Select(ReadBoard).ToArray();
        }

        /// <summary>The chip ID FlashDrv.CheckHWID reads from bank 0 registers 0 (low) and 1 (high).</summary>
        private void SetHwId(uint id)
        {
            // For example, 0x7680 puts 0x80 in register 0 and 0x76 in register 1. Bank 0 is
            // selected first because both registers are read from there.
            WriteBoard(0x7F, 0);
            WriteBoard(0x00, id & 0xFF);
            WriteBoard(0x01, id >> 8);
        }

        private string Bin(int length)
        {
            string path = Path.Combine(dir, $"image{length}.bin");
            // Bytes follow i * 7 + 3 cut to a byte, so i = 0, 1 and 37 give 3, 10 and 6.
            File.WriteAllBytes(path, Enumerable.Range(0, length).Select(i => (byte)(i * 7 + 3)).ToArray());
            return path;
        }

        /// <summary>
        /// The chip ID and slave the jobs are given. pid chooses the device the HID job tries to
        /// open.
        /// </summary>
        private static FlashMiscParam Misc(string pid = "7685") =>
            new FlashMiscParam { _hwID = 0x7685, _slaveid = 0x33, _speed = 400, _vid = "093A", _pid = pid };

        private class Log
        {
            public readonly List<string> lines = new List<string>();
            public readonly ManualResetEventSlim done = new ManualResetEventSlim();
            public string errMsg;

            /// <summary>
            /// Called for each job message. Texts are kept in order, errMsg holds only the latest
            /// message's error text, and type 0 releases the waiting test.
            /// </summary>
            public void Handle(int type, string s, string errMsg, uint errCode)
            {
                lines.Add(s);
                this.errMsg = errMsg;
                if (type == 0)
                    done.Set();
            }
        }

        private static Log RunUsb(FlashParam param)
        {
            var log = new Log();
            var control = new ModelControl(param, Misc());
            control.flashMessageHandler += log.Handle;
            control.EventSet(1);
            // A job that sends no type 0 message within 30 seconds fails the test here instead of
            // blocking it.
            Assert.True(log.done.Wait(TimeSpan.FromSeconds(30)));
            return log;
        }

        private static Log RunHid(FlashParam param, string pid = "7685")
        {
            var log = new Log();
            var control = new ModelControl_HIDI2C(param, Misc(pid));
            control.flashMessageHandler += log.Handle;
            control.EventSet(1);
            Assert.True(log.done.Wait(TimeSpan.FromSeconds(30)));
            return log;
        }

        private static FlashParam Program(int startPage, string path)
        {
            var param = new FlashParam { toDo = FlashParam.TO_DO_PROGRAM };
            param.AddBinary(startPage, path);
            return param;
        }

        [Fact]
        public void ProgramOverUsbErasesTheCoveredPagesThenWritesThem()
        {
            // 0x7680 still passes the ID check, unlike 0x1234 in the next test. Bank 6 register
            // 0x74 and bank 0x0F register 0x3F get nonzero values so the assertions can see the
            // job clear them.
            SetHwId(0x7680);
            WriteBoard(0x7F, 6);
            WriteBoard(0x74, 0xA5);
            WriteBoard(0x7F, 0x0F);
            WriteBoard(0x3F, 0xEE);

            // 4097 bytes from page 0x1FE (510) cover pages 510 to 512, the last holding a single
            // byte. Progress is the page's place among 3, so 1 of 3 shows 33 %. The first message
            // lists the initial commands sent before the job.
            var log = RunUsb(Program(0x1FE, Bin(2 * 2048 + 1)));

            Assert.Equal(new[]
            {
                "\n7F 00\n0B 01\n7F 04\n4F 00\n42 06\n41 02\n41 00\n4F 00\n42 98\n41 02\n41 00",
                "Erasing page 510 - 33 %", "Erasing page 511 - 66 %", "Erasing page 512 - 100 %",
                "Flashing page 510 - 33 %", "Flashing page 511 - 66 %", "Flashing page 512 - 100 %",
                "PASS (0x00000000)",
            }, log.lines);
            // Last page 0x200 programmed from bank 4 and the command left IDLE; the glitch
            // setting of bank 6 cleared; the zero padding of the last page streamed through bank 0x0F.
            Assert.Equal(4u, ReadBoard(0x7F));
            // The bank 4 readings, here and in the page erase test, fit register 0x01 holding the
            // page's low byte and 0x0A its high byte. So page 0x200 reads as 0x00 and 0x02.
            Assert.Equal(new uint[] { 0x00, 0x00, 0x02 }, ReadBank(4, 0x00, 0x01, 0x0A));
            Assert.Equal(new uint[] { 0x00 }, ReadBank(6, 0x74));
            Assert.Equal(new uint[] { 0x00 }, ReadBank(0x0F, 0x3F));
        }

        [Fact]
        public void AWrongHardwareIdOrDeviceStopsBeforeAnyWrite()
        {
            // Bank 6 is left selected with 0x74 at 0xA5, so an untouched 0xA5 afterwards shows the
            // job wrote nothing there.
            SetHwId(0x1234);
            WriteBoard(0x7F, 6);
            WriteBoard(0x74, 0xA5);
            string bin = Bin(100);

            var usb = RunUsb(Program(0, bin));
            Assert.Equal(new[] { "FAIL (0x00820000)" }, usb.lines);
            Assert.Equal("|ERR CheckHWID ", usb.errMsg);
            // The job selected bank 0 to read the ID and stopped there.
            Assert.Equal(0u, ReadBoard(0x7F));
            Assert.Equal(new uint[] { 0xA5 }, ReadBank(6, 0x74));

            // With pid 7686 the HID job cannot open its port and fails with a code of its own.
            var hid = RunHid(Program(0, bin), "7686");
            Assert.Equal(new[] { "FAIL (0x00200000)" }, hid.lines);
            Assert.Equal("|ERR HIDI2C OpenPort ", hid.errMsg);
        }

        [Fact]
        public void AMissingImageEndsTheProgramJobWithAFailOverUsbAndHid()
        {
            // The same parameters drive both jobs. Both reach FlashProgram before the missing file
            // fails them, so only their last message is compared.
            var param = Program(0, Path.Combine(dir, "missing.bin"));
            foreach (Log log in new[] { RunUsb(param), RunHid(param) })
            {
                Assert.Equal("FAIL (0x04000000)", log.lines.Last());
                Assert.Equal("|ERR FlashProgram ", log.errMsg);
            }
        }

        [Fact]
        public void PageEraseThenMassEraseOverUsbAndTheProgramStillFindsThePart()
        {
            var pages = new FlashParam { toDo = FlashParam.TO_DO_ERASE_SINGLE };
            pages.AddErasePages(3);
            // Pages are erased in the order added, each counting as 50 % of two. 0x105 is logged
            // as 261.
            pages.AddErasePages(0x105);

            var log = RunUsb(pages);
            // Skip(1) drops the initial-command message.
            Assert.Equal(new[] { "Erasing page 3 - 50 %", "Erasing page 261 - 100 %", "PASS (0x00000000)" }, log.lines.Skip(1));
            Assert.Equal(4u, ReadBoard(0x7F));
            Assert.Equal(new uint[] { 0x00, 0x05, 0x01 }, ReadBank(4, 0x00, 0x01, 0x0A));

            // ReadBank left bank 4 selected, so this zeroes bank 4 register 0x05. The 199 read
            // below must therefore come from the mass erase.
            WriteBoard(0x05, 0);
            var mass = RunUsb(new FlashParam { toDo = FlashParam.TO_DO_ERASE_MASS });
            Assert.Equal("PASS (0x00000000)", mass.lines.Last());
            Assert.Equal(4u, ReadBoard(0x7F));
            Assert.Equal(new uint[] { 0x00, 0x00, 199 }, ReadBank(4, 0x00, 0x01, 0x05));

            // 008 powers the chip on with its script, then reads the part ID from bank 0.
            var io = new Verification.Model.Iodriver();
            Assert.Equal(0, io.DeviceOpen("fx3", 640, 480, 16, 0, 0x33));
            bool parsed = false;
            io.LoadAscSetting(new Verification.Model.AscReader().LoadString(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Asc", "0_CpuOn.asc"), ref parsed));
            uint low = 0, high = 0;
            io.Register_Read(0x00, ref low);
            io.Register_Read(0x01, ref high);
            io.DeviceClose("fx3");
            // After the power-on script, 0x85 in register 0 and 0x76 in register 1 combine to
            // 0x7685, so neither erase changed the part ID.
            Assert.Equal(0x7685u, low | high << 8);
        }

        [Fact]
        public void ProgramOverHidWritesBlocksAndComparesTheChecksum()
        {
            string bin = Bin(2 * 2048 + 1);
            byte[] image = File.ReadAllBytes(bin);
            DeviceHelper hid = DeviceHelper.Instance;
            // Leave zeros in the pages first: flash programming only clears bits, so the job
            // passes only if it erases before it writes.
            Assert.True(hid.HidOpen("093A", "7685"));
            hid.HidWriteUrType(0x01);
            hid.HidWriteUrParam(40);
            hid.HidWriteUrFunc(0x01);
            // 24 writes of 256 bytes, at offsets 0 to 5888, cover 3 × 2048 = 6144 bytes, which is
            // pages 40 to 42.
            for (uint offset = 0; offset < 3 * 2048; offset += 256)
                hid.HidWrite256bData(new byte[3 * 2048], 3 * 2048, offset);
            hid.HidWriteUrFunc(0x02);
            hid.HidClose();

            var log = RunHid(Program(40, bin));
            Assert.Equal(new[]
            {
                "Erasing page 40 - 33 %", "Erasing page 41 - 66 %", "Erasing page 42 - 100 %",
                "Flashing page 41 - 66 %", "Flashing page 42 - 100 %", "PASS (0x00000000)",
            }, log.lines);

            // Each page as the device holds it: the last one is the one byte, then erased flash.
            Assert.True(hid.HidOpen("093A", "7685"));
            var sums = new List<int>();
            for (ushort page = 40; page < 43; page++)
            {
                // Each page's checksum is requested by setting the page and a length of 2048.
                hid.HidWriteUrParam(page);
                hid.HidWriteUrLength(2048);
                sums.Add(hid.HidReadUrChecksum());
            }
            hid.HidClose();
            // Sums are byte totals cut to 16 bits. image[4096] is (4096 × 7 + 3) & 0xFF = 3, so
            // the third sum is (3 + 2047 × 255) & 0xFFFF = 521988 & 0xFFFF = 0xF704.
            Assert.Equal(new[]
            {
                image.Take(2048).Sum(b => b) & 0xFFFF,
                image.Skip(2048).Take(2048).Sum(b => b) & 0xFFFF,
                (image[4096] + 2047 * 0xFF) & 0xFFFF,
            }, sums);

            // An image running past the last page does not all land: the checksum differs.
            var past = RunHid(Program(8191, bin));
            // The failing page is carried in the code's low bits. 0x04001FFF differs from
            // 0x04000000 by 0x1FFF, which is 8191.
            Assert.Equal("FAIL (0x04001FFF)", past.lines.Last());
            Assert.Equal("|ERR FlashProgram with Page = 8191", past.errMsg);
        }

        [Fact]
        public void InitialAscWithADelayRowBecomesRegisterWritesAndAWait()
        {
            // The view model loads the shipped .\Asc\Flash.asc when it starts.
            var vm = new PageFlashViewModel(0x7685, 0, 0x33, 400, "093A", "7685");
            Assert.StartsWith("=== Following initial codes will be sent at beginning ===\n\n7F 00\n0B 01\n7F 04", vm.BindFlashMessage);

            string asc = Path.Combine(dir, "init.asc");
            // A trailing // comment, leading spaces and doubled spaces are all accepted, as
            // parseOk confirms.
            File.WriteAllText(asc, "0B 5A // first\n  DL 0120\n4F  33\n");
            bool parseOk = false;
            List<string>[] rows = new AscReader().LoadString(asc, ref parseOk);
            byte[][] codes = null;
            Assert.True(parseOk);
            // Returns 0 and fills codes, which replace the job's initial commands further down.
            Assert.Equal(0, vm.AscStringListToFlashFunc(rows, ref codes));

            // A script that loads itself, or a row with no value, stops the parse at that row.
            File.WriteAllText(Path.Combine(dir, "self.asc"), "0B 01\nLD self.asc\n4F 02\n");
            // LoadString returns one list per column, addresses at [0] and values at [1]. Each
            // list holds only the rows before the stop, so just 0B here, read before the LD row.
            Assert.Equal(new[] { "0B" }, new AscReader().LoadString(dir + "\\self.asc", ref parseOk)[0]);
            Assert.False(parseOk);
            File.WriteAllText(Path.Combine(dir, "short.asc"), "0B 01\n4F\n");
            // 4F has no value, so the value column keeps only 01.
            Assert.Equal(new[] { "01" }, new AscReader().LoadString(dir + "\\short.asc", ref parseOk)[1]);
            Assert.False(parseOk);

            var param = new FlashParam { toDo = FlashParam.TO_DO_ERASE_MASS };
            param.ReplaceInitialCommands(codes);
            var watch = Stopwatch.StartNew();
            // Timed, so the wait of the delay row can be checked.
            var log = RunUsb(param);

            // The delay 0120 is read as hex and shown as 0x0120, which is 288 ms, so the minimum
            // checked below is 500 + 288 + 150 = 938 ms. 0B and 4F land in bank 0 with the new
            // values in place of the default rows.
            Assert.Equal(new[] { "\n0B 5A\nDL 0x0120\n4F 33", "PASS (0x00000000)" }, log.lines);
            Assert.Equal(new uint[] { 0x5A, 0x33 }, ReadBank(0, 0x0B, 0x4F));
            // 500 ms after the port opens, the 0x120 ms delay row, 150 ms for the mass erase.
            Assert.InRange(watch.ElapsedMilliseconds, 500 + 0x120 + 150, 30000);
        }
    }
}
