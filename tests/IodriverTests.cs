/*
 * Drives Iodriver through the fx3, qspi, hidi2c and fx3feed device types and checks the results by
 * reading the board directly over I2C. The constructor moves the working directory to the output
 * folder, so relative paths such as Asc\0_CpuOn.asc resolve. Dispose closes the board and restores
 * the folder. The fx3 sensor-register test needs SensorFirmware running to answer Iodriver's
 * handshake. Other tests cover .asc scripts, the power-on script against the configured sensors,
 * and a compiled test script calling through API.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CSScriptLib;
using lanberen;
using Verification.Common;
using Verification.Model;
using Verification.Model.TestScript;
using Xunit;

namespace Verification.Tests
{
    /// <summary>
    /// The program's device layer (Iodriver) over the bridge and HID stand-ins, as the program's
    /// pages use it, run in the output folder where the program's scripts and settings are.
    /// </summary>
    [Collection("Board")]
    public class IodriverTests : IDisposable
    {
        private readonly string workingFolder = Environment.CurrentDirectory;
        private readonly CPciMCppBridge board = new CPciMCppBridge();

        public IodriverTests()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // Opened beside Iodriver so the tests can read and set registers directly.
            board.PCI_Open(CPxiGuid.GUID_OF_LIBUSB, 1, 1, 8);
        }

        public void Dispose()
        {
            board.PCI_Close();
            Environment.CurrentDirectory = workingFolder;
        }

        private uint Board(uint address)
        {
            uint value = 0, done = 0;
            board.ReadRegisterViaI2C(address, ref value, 1, ref done);
            return value;
        }

        private void Board(uint address, uint value)
        {
            uint done = 0;
            board.WriteRegisterViaI2C(address, ref value, 1, ref done);
        }

        /// <summary>
        /// DeviceOpen returns 0 on success. Every test uses the same 640 by 480 frame, and slave
        /// 0x33 unless told otherwise.
        /// </summary>
        private static Iodriver Open(string type, uint slaveId = 0x33)
        {
            var io = new Iodriver();
            io.SetDevPIDVID("093A", "7685");
            Assert.Equal(0, io.DeviceOpen(type, 640, 480, 16, 0, slaveId));
            return io;
        }

        /// <summary>
        /// Plays the chip's firmware for the sensor handshake: on a read or write trigger in 0x20
        /// it moves a value between 0x26/0x25 and the sensor register whose address bytes are in
        /// 0x23 (low) and 0x24, then clears the trigger.
        /// </summary>
        private Thread SensorFirmware(Dictionary<uint, uint> sensor, CancellationToken stop)
        {
            // A thread of its own: the pool may be busy with other tests past the driver's wait.
            var thread = new Thread(() =>
            {
                while (!stop.IsCancellationRequested)
                {
                    // 0x23 is the low byte of the key and 0x24 the high byte. So the 8-bit write
                    // of bank 3, address 0x12 is stored under 0x1203.
                    uint trigger = Board(0x20), key = Board(0x23) | Board(0x24) << 8;
                    if (trigger == 0x0D || trigger == 0x11)
                        Board(0x26, sensor.TryGetValue(key, out uint value) ? value : 0);
                    if (trigger == 0x0E || trigger == 0x12)
                        sensor[key] = Board(0x25);
                    // Any nonzero trigger is cleared, whether it was recognised or not.
                    if (trigger != 0)
                        Board(0x20, 0);
                    Thread.Sleep(1);
                }
            }) { IsBackground = true };
            // As a background thread it cannot keep the test process alive if Join is never
            // reached.
            thread.Start();
            return thread;
        }

        [Fact]
        public void Fx3RegistersBanksAndSensorRegisters()
        {
            Iodriver io = Open("fx3");
            Assert.Equal(1u, io._IsOpened);
            Assert.Equal(0, io.Register_Write(0x30, 0xA5));
            uint value = 0;
            Assert.Equal(0, io.Register_Read(0x30, ref value));
            Assert.Equal(0xA5u, value);
            io.RegisterBankSwitch(2);
            Assert.Equal(2u, Board(0x7F));

            var sensor = new Dictionary<uint, uint>();
            using (var stop = new CancellationTokenSource())
            {
                Thread firmware = SensorFirmware(sensor, stop.Token);
                // In 8-bit mode the first argument, 3, goes to 0x23 and the address 0x12 goes to
                // 0x24, as the key check after the thread stops confirms.
                Assert.Equal(0, io.Register_Sensor_Write(3, 0x12, 0x34));
                Assert.Equal(0, io.Register_Sensor_Read(3, 0x12, ref value));
                Assert.Equal(0x34u, value);
                // 16-bit addresses go low byte first and take no bank.
                io._addr_bits = 2;
                // With bank 7 dropped, the value is stored under key 0x1234 itself.
                Assert.Equal(0, io.Register_Sensor_Write(7, 0x1234, 0x56));
                Assert.Equal(0x56u, sensor[0x1234]);
                // In 16-bit mode address 0x12 is key 0x0012, which was never written, so the
                // firmware answers 0.
                Assert.Equal(0, io.Register_Sensor2_Read(0, 0x12, ref value));
                Assert.Equal(0u, value);
                // Cancel and Join stop the thread touching the board or the dictionary before the
                // dictionary check and the close.
                stop.Cancel();
                firmware.Join();
            }
            Assert.Equal(0x34u, sensor[0x3 | 0x12 << 8]);

            io.DeviceClose("fx3");
            Assert.Equal(0u, io._IsOpened);
            // After close, register access returns 1 instead of 0.
            Assert.Equal(1, io.Register_Read(0x30, ref value));
        }

        [Fact]
        public void QspiOpensAsSlaveAndReachesTheRegisters()
        {
            Iodriver io = Open("qspi");
            Assert.Equal(1, io.IsDriverValid("qspi"));
            // The write shows up at 0x31 on the same board the fx3 test uses.
            Assert.Equal(0, io.Register_Write(0x31, 0x5A));
            Assert.Equal(0x5Au, Board(0x31));
            uint value = 0;
            Assert.Equal(0, io.Register_Read(0x31, ref value));
            Assert.Equal(0x5Au, value);
            io.DeviceClose("qspi");
            Assert.Equal(0, io.IsDriverValid("qspi"));
        }

        [Fact]
        public void HidI2cKeepsBanksSensorRegistersAndTakesTheModeSwitch()
        {
            Iodriver io = Open("hidi2c");
            // The HID path keeps each bank apart. 0x40 written in bank 3 reads differently in bank
            // 0 and matches again back in bank 3.
            io.RegisterBankSwitch(3);
            io.Register_Write(0x40, 0x5A);
            uint value = 0;
            io.RegisterBankSwitch(0);
            io.Register_Read(0x40, ref value);
            Assert.NotEqual(0x5Au, value);
            io.RegisterBankSwitch(3);
            io.Register_Read(0x40, ref value);
            Assert.Equal(0x5Au, value);

            Assert.Equal(0, io.Register_Sensor_Write(2, 0x10, 0xAB));
            // Here Register_Sensor_Read returns the value read, 0xAB, where the fx3 test saw 0.
            Assert.Equal(0xAB, io.Register_Sensor_Read(2, 0x10, ref value));
            Assert.Equal(0xABu, value);
            io._addr_bits = 2;
            // With 2-byte addressing a 16-bit value, 0xBEEF, also round-trips.
            Assert.Equal(0, io.Register_Sensor_Write(0, 0x1234, 0xBEEF));
            Assert.Equal(0xBEEF, io.Register_Sensor_Read(0, 0x1234, ref value));

            // A script's write to 0x10 is the HID mode switch; it lands in bank 0's mode register.
            io.LoadAscSetting(new[] { new List<string> { "10" }, new List<string> { "05" }, new List<string> { "" } });
            // The columns hold one row: address 10, value 05 and an empty mask. Afterwards 0x10
            // reads 5 and the maximum length reported is 256.
            io.Register_Read(0x10, ref value);
            Assert.Equal(5u, value);
            Assert.Equal(256u, io._GetMaxLens());

            io.DeviceClose("hidi2c");
            Assert.Equal(0u, io._IsOpened);
        }

        [Fact]
        public void Fx3FeedOpensWithoutTheRegisterLock()
        {
            Iodriver io = Open("fx3feed");
            // The feed type opens but leaves _IsOpened at 0.
            Assert.Equal(0u, io._IsOpened);
            Assert.Equal(1, io.IsDriverValid("fx3feed"));
            io.DeviceClose("fx3feed");
            Assert.Equal(0, io.IsDriverValid("fx3feed"));
        }

        [Fact]
        public void AscScriptAppliesMasksBanksAndDelays()
        {
            string script = Path.GetTempFileName();
            // The script mixes a comment row, a masked write, a bank switch, a tab-indented row
            // with a trailing comment, and a 5 ms delay.
            File.WriteAllText(script, "// masked write\n50 03  [mask]0F\n7F 02\n\t41 77 // in bank 2\nDL 5\n");
            Iodriver io = Open("fx3");
            // Bank 0 and 0x50 = 0x5A are set first so that the mask's effect shows.
            Board(0x7F, 0);
            Board(0x50, 0x5A);
            bool parsed = false;
            List<string>[] list = new AscReader().LoadString(script, ref parsed);
            Assert.True(parsed);
            Assert.Equal(0, io.LoadAscSetting(list));
            // The mask 0x0F replaces only the low nibble: (0x5A & 0xF0) | 0x03 = 0x53. Bank 0 is
            // selected again after the script, so bank 2 is chosen by hand to find 0x77 in 0x41.
            Assert.Equal(0u, Board(0x7F));
            Assert.Equal(0x53u, Board(0x50));
            Board(0x7F, 2);
            Assert.Equal(0x77u, Board(0x41));
            io.DeviceClose("fx3");

            // A script that loads itself, or a row with no value, stops the parse at that row.
            string self = Guid.NewGuid().ToString("N") + ".asc";
            File.WriteAllText(Path.Combine(Path.GetTempPath(), self), "50 03\nLD " + self + "\n41 02\n");
            // Only 50, read before the LD row, is kept in the address column.
            Assert.Equal(new[] { "50" }, new AscReader().LoadString(Path.GetTempPath() + "\\" + self, ref parsed)[0]);
            Assert.False(parsed);
            File.Delete(Path.Combine(Path.GetTempPath(), self));
            File.WriteAllText(script, "50 03\n41\n");
            // 41 has no value, so the value column ends at 03.
            Assert.Equal(new[] { "03" }, new AscReader().LoadString(script, ref parsed)[1]);
            Assert.False(parsed);
            File.Delete(script);
        }

        /// <summary>
        /// PowerOnFlow runs 0_CpuOn.asc; OpenPortAfterROM then finds the sensor whose type is in
        /// register 0x75 among those appconfig describes.
        /// </summary>
        [Fact]
        public void PowerOnScriptSelectsTheConfiguredSensor()
        {
            Iodriver io = Open("fx3");
            // Zeroed first so that the sensor type found must come from the script.
            Board(0x75, 0);
            bool parsed = false;
            io.LoadAscSetting(new AscReader().LoadString(@"Asc\0_CpuOn.asc", ref parsed));
            uint id = 0;
            io.Register_Read(0x75, ref id);
            // The value read must match a sensorid among the sensors ConfigParser lists.
            Assert.Contains(new ConfigParser()._sensorInfo, sensor => sensor.sensorid == id);
            io.DeviceClose("fx3");
        }

        [Fact]
        public void TestScriptReadsAndWritesRegistersThroughTheApi()
        {
            Iodriver io = Open("fx3");
            // As PageViewModels hands the device to the API.
            API.Init(address => { uint r = 0; io.Register_Read(address, ref r); return (byte)r; },
                (address, data) => io.Register_Write(address, data), () => io.getMonitorlock(0), io.releaseMonitorLock);
            // 0x30 holds 0x41, so the script should write 0x41 + 1 = 0x42 to 0x31.
            Board(0x30, 0x41);
            var printed = new List<string>();
            Action<string> println = printed.Add;
            API.PrintlnEvent += println;

            // As TestScriptWindow wraps and runs the user's script.
            string code = "using Verification.Model.TestScript;" + Environment.NewLine + "public class Main {"
                + "public void TestScript() { API.Lock(); API.WriteRegister(0x31, (byte)(API.ReadRegister(0x30) + 1)); API.Unlock(); API.Println(\"done\"); }"
                + "}";
            // LoadCode compiles the class and returns an instance of Main, whose TestScript is
            // then called by reflection.
            object main = CSScript.Evaluator.LoadCode(code);
            main.GetType().GetMethod("TestScript").Invoke(main, null);
            // API is static, so the handler is removed before any later test can print into this
            // list.
            API.PrintlnEvent -= println;

            Assert.Equal(0x42u, Board(0x31));
            Assert.Equal(new[] { "done" }, printed);
            io.DeviceClose("fx3");
        }
    }
}
