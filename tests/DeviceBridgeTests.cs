/*
 * Tests DeviceWrapper, QSPI_SensorDriver and SOBJParam_cs directly. DeviceWrapper is checked for
 * plain, multi-byte and bit-field register access and for bank switching. QSPI_SensorDriver is
 * checked for its nibble split and combine and for the layout of a write packet. SOBJParam_cs is
 * checked for a round trip through unmanaged memory. Each test builds its own device or driver,
 * and the Board collection runs these tests one at a time alongside the other Board tests.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using DeviceWrapperLib;
using lanberen;
using QSPI_SensorClass;
using Xunit;

namespace Verification.Tests
{
    /// <summary>
    /// Tests that drive the board every bridge shares run one at a time.
    /// </summary>
    [CollectionDefinition("Board")]
    public class BoardCollection { }

    [Collection("Board")]
    public class DeviceBridgeTests
    {
        [Fact]
        public void DeviceWrapperWritesAndReadsBackRegisters()
        {
            var device = new DeviceWrapper(4);
            uint value = 0;
            // Before Open, the wrapper refuses register reads by returning false.
            Assert.False(device.ReadRegister(0x20, ref value));
            Assert.True(device.Open(30, 30, 8));

            Assert.True(device.WriteRegister(0x20, 0xA5));
            Assert.True(device.ReadRegister(0x20, ref value));
            Assert.Equal(0xA5u, value);

            var block = new uint[] { 0x04030201 };
            // The 32-bit word is spread over byte registers from 0x30 upward, lowest byte first,
            // so 0x03 lands at 0x32.
            Assert.True(device.WriteMultiRegisters(0x30, block, 4));
            Assert.True(device.ReadRegister(0x32, ref value));
            Assert.Equal(3u, value);
            // 900 bytes is the 30 by 30 frame at 8 bits that Open was given.
            Assert.True(device.ReadImage(new byte[900]));
            Assert.True(device.Close());
        }

        [Fact]
        public void DeviceWrapperChangesOnlyTheBitFieldAndSwitchesBanks()
        {
            var device = new DeviceWrapper(4);
            Assert.True(device.Open(30, 30, 8));
            Assert.True(device.WriteRegister(0x21, 0xFF));

            // The asserted values fit a field of bits 2 through 4. 0x0A keeps only its low three
            // bits, 010, so 0xFF becomes 1110 1011 (0xEB), and the same field reads back as 2.
            Assert.True(device.WritePartialRegister(0x21, 2, 4, 0x0A));
            uint value = 0;
            Assert.True(device.ReadRegister(0x21, ref value));
            Assert.Equal(0xEBu, value);
            Assert.True(device.ReadPartialRegister(0x21, 2, 4, out byte field));
            Assert.Equal(2, field);

            // Banks are selected through register 0x7F. With the wrapper built with 4, bank 3 is
            // accepted and bank 4 throws.
            Assert.True(device.SwitchBank(3));
            Assert.True(device.ReadRegister(0x7F, ref value));
            Assert.Equal(3u, value);
            Assert.Throws<InvalidOperationException>(() => device.SwitchBank(4));
            Assert.Throws<ArgumentOutOfRangeException>(() => device.ReadPartialRegister(0x21, 5, 2, out field));
        }

        [Fact]
        public void QspiSplitAndCombineRoundTrip()
        {
            var driver = new QSPI_SensorDriver(false);
            Assert.Equal(QSPI_SensorDriver.QSPI_DEVICE_STATUS_SLAVE_READY, driver.QSPI_DeviceOpen(4, 1, 8, 28, 1));

            var data = new byte[] { 0xA5, 0x3C, 0xFF, 0x00 };
            var split = new byte[data.Length * 2];
            // Each source byte becomes two output bytes: its upper nibble shifted down, then the
            // byte itself. So 0xA5 gives 0x0A, then 0xA5.
            driver.QSPI_bit_split(data, split, 4);
            // The low group keeps the upper bits; the bus reads only its low nibble.
            Assert.Equal(new byte[] { 0x0A, 0xA5, 0x03, 0x3C, 0x0F, 0xFF, 0x00, 0x00 }, split);

            var combined = new byte[data.Length];
            Assert.Equal(4u, driver.QSPI_bit_combine(split, 0, combined, 4, (uint)split.Length));
            Assert.Equal(data, combined);
            // Combining with 3 instead of the 4 used to split yields no bytes.
            Assert.Equal(0u, driver.QSPI_bit_combine(split, 0, combined, 3, (uint)split.Length));
        }

        [Fact]
        public void QspiWritePacketStartsWithItsHeader()
        {
            var driver = new QSPI_SensorDriver(false);
            Assert.Equal(QSPI_SensorDriver.QSPI_DEVICE_STATUS_SLAVE_READY, driver.QSPI_DeviceOpen(4, 1, 8, 28, 1));

            Assert.True(driver.QSPI_write(new byte[] { 0x02, 0x10 }, new byte[] { 0x5A }, 4, 1));
            // The packet is read from the driver's private buffer by reflection, because
            // QSPI_write returns only a bool.
            var packet = (byte[])typeof(QSPI_SensorDriver).GetField("bulk_out_buffer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(driver);
            // write access, 16 command bytes at width 1, 2 data bytes at width 4
            Assert.Equal(new byte[] { 0, 0, 0, 16, 2, 0, 0, 0, 0, 0, 0, 0 }, packet.Take(12));
            // At width 1 each command bit takes one byte, most significant bit first, in bit 0. So
            // 0x02 sets only the seventh of its eight bytes, giving 0x0F among 0x0E.
            Assert.Equal(new byte[] { 0x0E, 0x0E, 0x0E, 0x0E, 0x0E, 0x0E, 0x0F, 0x0E }, packet.Skip(12).Take(8));
            // The second command byte fills bytes 20 to 27. The data byte 0x5A follows at 12 + 16
            // = 28 in its two-nibble form.
            Assert.Equal(new byte[] { 0x05, 0x5A }, packet.Skip(28).Take(2));
        }

        [Fact]
        public void ObjectParametersCrossTheNativeBoundary()
        {
            var param = new SOBJParam_cs(10);
            param.center[19] = 2.5;
            param.rectBoundary[9] = new System.Drawing.Rectangle(1, 2, 3, 4);
            IntPtr native = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SOBJParam_cs)));
            try
            {
                Marshal.StructureToPtr(param, native, false);
                var back = (SOBJParam_cs)Marshal.PtrToStructure(native, typeof(SOBJParam_cs));
                // Indices 19 and 9 check that elements past the first survive the copy out and
                // back.
                Assert.Equal((2.5, 4), (back.center[19], back.rectBoundary[9].Height));
            }
            finally { Marshal.FreeHGlobal(native); }
        }
    }
}
