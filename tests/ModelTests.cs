using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Verification.Common;
using Verification.Model;
using Verification.Model.Parser;
using Xunit;

namespace Verification.Tests
{
    /// <summary>
    /// The program's models that load under Mono. ModelControl, DataReaderClass, StatusProcess,
    /// ParallelProcess, ROMUpdateModel and FX3FeedProcess hold a PageViewModels or a WPF bitmap
    /// field, so Mono cannot load them; the tests drive what those classes call, as they call it.
    /// </summary>
    public class ModelTests
    {
        /// <summary>A thermal report as ModelControl.thermaloutput receives it: one byte per word,
        /// no detections, the 64 pixels as signed 16-bit values from byte 66.</summary>
        private static uint[] ThermalReport(params short[] pixels)
        {
            var data = new uint[66 + 128 + 16];
            for (int i = 0; i < pixels.Length; i++)
            {
                data[66 + 2 * i] = (byte)pixels[i];
                data[66 + 2 * i + 1] = (byte)(pixels[i] >> 8);
            }
            return data;
        }

        /// <summary>The CSV text ThermalParser gives the log. With no detections it reads no
        /// ConfigParser (whose appconfig.set is not among the test files), so none is passed.</summary>
        private static string ThermalLog(string prefix, params short[] pixels)
        {
            var parser = new ThermalParser(null) { prefix = prefix };
            parser.DataParse(ThermalReport(pixels));
            string log = "", name = "";
            parser.ExecuteString(ref log, ref name);
            return log;
        }

        private static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 500 && !done(); i++)
                Thread.Sleep(10);
        }

        [Fact]
        public void ThermalPixelsAreSixteenthsOfADegreeLoggedEightToARow()
        {
            var parser = new ThermalParser(null) { prefix = "t" };
            parser.DataParse(ThermalReport(400, -32, 16, 0, 0, 0, 0, 0, 8 * 16));

            Assert.Equal(new float[] { 25, -2, 1, 0, 0, 0, 0, 0, 8 }, parser.GetData().Take(9));
            string log = "", name = "";
            Assert.Equal(0, parser.ExecuteString(ref log, ref name));
            Assert.Equal("t.csv", name);
            string[] rows = log.Split(new[] { "\r\n" }, StringSplitOptions.None);
            Assert.Equal(9, rows.Length);
            Assert.Equal("\n25,-2,1,0,0,0,0,0,", rows[0]);
            Assert.Equal("8,0,0,0,0,0,0,0,", rows[1]);
            Assert.Equal("", rows[8]);
        }

        [Fact]
        public void LogWritesOneCsvPerLaunchAndTheRawFrameWithItsBitmap()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            // Log's root lies beside the host process (under Mono, the mono binary) and its folder
            // name is joined with '\', which GDI+ cannot resolve; the test names the folder instead
            // of create_new_floder.
            var log = new Log(4, 2) { LogPath = dir };
            try
            {
                // As ModelControl.log_start switching the CSV bit on: new file, then run.
                log.create_new_mllogfile();
                log.event_set("thermal", 0x2);
                log.QueueLogData(new ThermalParser(null) { prefix = "a" });
                var raw = new RawParser { prefix = "r" };
                raw.setrgbimage(new uint[] { 0, 10, 20, 30, 40, 50, 60, 0x1FF });
                log.QueueLogData(raw);

                string bmp = Path.Combine(dir, "r.bmp");
                WaitFor(() => File.Exists(bmp));

                // Switching the CSV bit again starts a new file holding only the new launch.
                log.create_new_mllogfile();
                log.QueueLogData(new ThermalParser(null) { prefix = "b" });
                log.QueueLogData(new ThermalParser(null) { prefix = "c" });
                string expected = ThermalLog("b") + ThermalLog("c");
                string csv = Path.Combine(dir, "b.csv");
                WaitFor(() => File.Exists(csv) && File.ReadAllText(csv).Length >= expected.Length);
                Assert.Equal(expected, File.ReadAllText(csv));
                Assert.False(File.Exists(Path.Combine(dir, "c.csv")));

                Assert.Equal(ThermalLog("a"), File.ReadAllText(Path.Combine(dir, "a.csv")));
                Assert.Equal(new byte[] { 0, 10, 20, 30, 40, 50, 60, 0xFF }, File.ReadAllBytes(Path.Combine(dir, "r.raw")));
                using (var image = new Bitmap(new MemoryStream(File.ReadAllBytes(bmp))))
                {
                    Assert.Equal(new Size(4, 2), image.Size);
                    Assert.Equal(Color.FromArgb(50, 50, 50), image.GetPixel(1, 1));
                }

                // Paused, nothing is queued.
                log.event_set("thermal", 0);
                log.create_new_mllogfile();
                log.QueueLogData(new ThermalParser(null) { prefix = "d" });
                log.event_set("thermal", 0x2);
                Thread.Sleep(100);
                Assert.False(File.Exists(Path.Combine(dir, "d.csv")));
            }
            finally
            {
                log.AbortThread();
                Directory.Delete(dir, true);
                // The empty root the constructor made beside the host process.
                string root = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "Log");
                if (Directory.Exists(root) && !Directory.EnumerateFileSystemEntries(root).Any())
                    Directory.Delete(root);
            }
        }

        [Fact]
        public void FaceIdCropTurnsFromYCbYCrIntoBgr()
        {
            // A face ID report with the aligned crop: 128 x 128 pixels, Y Cb Y Cr, then the results.
            var data = new byte[FaceIDEventOutput.SIZE];
            for (int i = 0; i < FaceIDEventOutput.FACE_CROP_YUV_SIZE; i += 4)
            {
                data[i] = 150; data[i + 1] = 178; data[i + 2] = 60; data[i + 3] = 98;
            }
            var parser = new FaceIDParser(data, true);

            byte[] bgr = Verification.Model.ColorConverter.ConvertYUYVToBGR(parser.output.yuv, 128, 128);

            // Y 150 and 60 with Cb +50 and Cr -30: B = Y + 1.772 Cb, G = Y - 0.344 Cb - 0.714 Cr,
            // R = Y + 1.402 Cr, truncated.
            Assert.Equal(Enumerable.Repeat(new byte[] { 238, 154, 107, 148, 64, 17 }, 128 * 64).SelectMany(b => b), bgr);
        }

        [Fact]
        public void ParallelFramesTurnIntoBgrForBothImageTypes()
        {
            // As ParallelProcess.TranslateColorSpace calls them, on a PixelProcess sized by the
            // driver's frame (through reflection: the tests compile no unsafe code).
            var pixels = new PixelProcess(4, 4);
            void Convert(string method, byte[] input, byte[] output)
            {
                GCHandle hIn = GCHandle.Alloc(input, GCHandleType.Pinned), hOut = GCHandle.Alloc(output, GCHandleType.Pinned);
                try { typeof(PixelProcess).GetMethod(method).Invoke(pixels, new object[] { hIn.AddrOfPinnedObject(), hOut.AddrOfPinnedObject() }); }
                finally { hIn.Free(); hOut.Free(); }
            }

            // Image type 2 (YUV 4:2:2): Cb Y Cr Y.
            byte[] yuv = Enumerable.Repeat(new byte[] { 178, 150, 98, 60 }, 8).SelectMany(b => b).ToArray();
            var bgr = new byte[4 * 4 * 3];
            Convert(nameof(PixelProcess.CbY_CrY_8Bits_To_BGR_24Bits), yuv, bgr);
            Assert.Equal(Enumerable.Repeat(new byte[] { 238, 154, 107, 148, 64, 17 }, 8).SelectMany(b => b), bgr);

            // Image type 0 (Bayer): even rows B G, odd rows G R; every pixel gets all three.
            var bayer = new byte[]
            {
                10, 20, 10, 20,
                20, 30, 20, 30,
                10, 20, 10, 20,
                20, 30, 20, 30,
            };
            Convert(nameof(PixelProcess.BG_GR_8Bits_To_BGR_24Bits_3Lines), bayer, bgr);
            Assert.Equal(Enumerable.Repeat(new byte[] { 10, 20, 30 }, 16).SelectMany(b => b), bgr);
        }

        [Fact]
        public void RateCalculatorGivesCountsFirstThenRatesPerSecond()
        {
            var texts = new List<string>();
            RateCalculator rate = null;
            rate = new RateCalculator(text =>
            {
                lock (texts) texts.Add(text);
                for (int i = 0; i < 2; i++)
                    rate.NotifyFrameUpdated();
            });
            for (int i = 0; i < 3; i++)
                rate.NotifyFrameUpdated();
            rate.NotifyReportUpdated();
            rate.Run();
            WaitFor(() => { lock (texts) return texts.Count >= 2; });
            rate.Dispose();

            Assert.Equal("Frame Rate: " + 3.0.ToString("F1") + " ,Report Rate: " + 1.0.ToString("F1") + " ,TimeElaps :1", texts[0]);
            // Then rates over the measured interval (timer-dependent), from counts reset at each tick.
            Assert.EndsWith(" ,Report Rate: " + 0.0.ToString("F1") + " ,TimeElaps :2", texts[1]);
        }
    }
}
