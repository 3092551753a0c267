using QSPI_SensorClass;

namespace Verification.Common
{
    /// <summary>
    /// The QSPI link: SensorDriver's register, burst, GPIO, I2C speed and USB speed calls, made on
    /// a QSPI_SensorDriver, with the QSPI open, image stream and SPI clock of that driver.
    /// </summary>
    public class QSPIDriverClass : SensorDriver
    {
        private readonly QSPI_SensorDriver qspiDriver;

        public QSPIDriverClass(bool LogFile)
            : this(new QSPI_SensorDriver(LogFile))
        {
        }

        private QSPIDriverClass(QSPI_SensorDriver driver)
            : base(driver)
        {
            qspiDriver = driver;
        }

        /// <summary>
        /// Opens the device with spi_mode passed as the interface, as SensorDriver.Open does.
        /// Returns the device status: QSPI_DEVICE_STATUS_MASTER_READY or _SLAVE_READY on success,
        /// QSPI_DEVICE_STATUS_NOT_READY otherwise. pack_num is not used by this open.
        /// </summary>
        public byte Open(int width, int height, int bpp, uint usb_header_size, uint pack_num, uint spi_mode)
        {
            byte status = qspiDriver.QSPI_DeviceOpen((uint)width, (uint)height, (uint)bpp, usb_header_size, pack_num, spi_mode);
            IsOpened = qspiDriver.IsOpened;
            return status;
        }

        /// <summary>
        /// Starts the image stream on bus_width data lines; frames are then taken by ReadImage.
        /// </summary>
        public void Run(byte bus_width)
        {
            qspiDriver.sensor_spi_image_input_enable(bus_width);
        }

        /// <summary>
        /// Ends the image stream; its thread stops the bridge when it leaves.
        /// </summary>
        public new bool Stop()
        {
            qspiDriver.sensor_spi_image_input_disable();
            return true;
        }

        /// <summary>
        /// Copies the oldest complete frame into image. False when no complete frame is waiting or
        /// the frame is not length bytes long. Run must have been called first.
        /// </summary>
        public new bool ReadImage(byte[] image, uint length)
        {
            byte[] frame = null;
            int status = qspiDriver.sensor_spi_read_image(ref frame);
            if (status <= 0)
                return false;
            System.Array.Copy(frame, image, status);
            return status == length;
        }

        /// <summary>
        /// Sets the SPI clock to spi_freq MHz; burst_len is not used on QSPI.
        /// </summary>
        public new bool SendControlVenderCommand_SPI_Speed(uint burst_len, uint spi_freq)
        {
            qspiDriver.sensor_spi_clock_init((int)spi_freq * 1000);
            return true;
        }

        public void Dispose()
        {
            qspiDriver.Dispose();
        }
    }
}
