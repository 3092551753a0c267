/*
 * Tests that load the program's shipped settings, scripts and binary setting files through the
 * program's own readers, and check the values they produce. The constructor makes the test output
 * folder the current directory and Dispose restores it. xUnit builds a new instance for each test,
 * so every test runs with relative paths such as "Asc" and "appconfig.xml" resolving in that
 * folder. The tests cover the ConfigParser values, that every shipped script parses, that each
 * offered mode has its scripts, the Cx3Reader byte layout for several widths, and the appconfig
 * encrypt and decrypt round trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using RegTable.Model;
using Verification.Common;
using Verification.Model;
using Xunit;

namespace Verification.Tests
{
    /// <summary>
    /// The program's settings and scripts as shipped, read by its own readers from the output
    /// folder, which is the program's working folder.
    /// </summary>
    public class ProgramConfigTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the directory from
        /// before the switch below.
        /// </summary>
        private readonly string workingFolder = Environment.CurrentDirectory;

        public ProgramConfigTests()
        {
            // The current directory is shared by the whole process, and the readers open their
            // files by relative path.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        }

        public void Dispose()
        {
            // Restoring the directory keeps later tests in the same process from inheriting the
            // output folder.
            Environment.CurrentDirectory = workingFolder;
        }

        [Fact]
        public void ConfigParserGivesTheSensorItsModeButtonsAndTheSettings()
        {
            var config = new ConfigParser();

            // Assert.Single fails unless the settings describe exactly one sensor, and returns
            // that entry.
            XmlInfoParser sensor = Assert.Single(config._sensorInfo);
            // Comparing the values as one array reports all four values together when any of them
            // differs.
            Assert.Equal(new[] { 1, 640, 480, 1 }, new[] { sensor.sensorid, sensor.sensorwidth, sensor.sensorheight, sensor.sensoraddressbytes });
            // The sensor's modes are the buttons the program shows once the sensor is found.
            Assert.Equal(config._buttoninfo.Select(b => b.identstr), sensor.sensormode.Split(','));
            Assert.Equal("Verification", config.titlename);

            miscsetting misc = config._miscsetting;
            Assert.Equal(0x33u, misc.slaveid);
            Assert.Equal(new[] { "i2c", "polling", "yuv422", "093A", "7685" },
                new[] { misc.devinterface, misc.devpolling, misc.displayinterpret, misc._hidi2c_vid, misc._hidi2c_pid });
            Assert.Equal(0, misc._iolevel);
            Assert.False(misc._usersetting_enable);
            Assert.Equal(new[] { "y", "y", "y", "y", "y" },
                new[] { misc._tabreg_sensor2_rw_show, misc._menu_fx3show, misc._func_regtable, misc._exception_show, misc._init_QSPI_show });
            Assert.Equal("SensorFX3", misc._init_SensorFX3_str);

            // The parsers index the classes by the class number the chip reports.
            Assert.Equal(new[] { 0, 1, 2 }, config._mlinfo.Select(c => c.id));
            Assert.Equal(new[] { "person", "face", "hand" }, config._mlinfo.Select(c => c.strname));
            // The list is compared as a List<int>, so its count and its order must both match.
            Assert.Equal(new List<int> { 1 }, misc._segmentation_list);
            Assert.Equal(new[] { 10, 30, 40 }, new[] { misc._mlfont, misc._detectionplus_threshold, misc._detectionplus_smallface_threshold });
            Assert.True(misc._detectionplus_age_display && misc._detectionplus_gender_display);
        }

        [Fact]
        public void EveryShippedScriptParses()
        {
            // GetFiles returns each path prefixed with "Asc" as passed in, so the expected name is
            // built the same way with Path.Combine.
            string[] scripts = Directory.GetFiles("Asc", "*.asc");
            Assert.Contains(Path.Combine("Asc", "1_Enter_Idle.asc"), scripts);
            foreach (string script in scripts)
            {
                bool parsed = false;
                // LoadString reports success through the ref flag rather than by throwing, so each
                // script is checked with the flag and a non-empty first list.
                List<string>[] list = new AscReader().LoadString(script, ref parsed);
                Assert.True(parsed, script);
                Assert.NotEmpty(list[0]);
            }
            // The path is taken from the page's own constant, so the test reads the same parameter
            // file the page loads, and that file must hold exactly one byte pair.
            Assert.True(new FaceID_FwParamLoader(ViewModels.PageFaceIDViewModel.FW_PARAM_PATH).Load(out List<Tuple<byte, byte>> param));
            Assert.Equal(Tuple.Create((byte)0x7F, (byte)0x00), Assert.Single(param));
        }

        /// <summary>
        /// The script MainViewModel.SetPageses names for each mode it opens a page for (or the
        /// page itself, where SetPageses names none), with the variants the pages switch to.
        /// </summary>
        private static readonly Dictionary<string, string> modeScripts = new Dictionary<string, string>
        {
            ["ppg"] = "PPG", ["faceid"] = "FaceID", ["hwtest"] = "Detection,ResetProcess", ["thermal+detection"] = "Thermal+Detection",
            ["classify"] = "Classify", ["ispfeed"] = "FeedImage", ["tof"] = "ToF", ["tof_continue"] = "Detection",
            ["tof_objsize"] = "ToF_ObjSize", ["addml"] = "ADDML", ["facekeypoint"] = "FaceKeyPoint,FaceKeyPoint_fx3",
            ["handkeypoint"] = "HandKeyPoint,HandKeyPoint_fx3", ["smotion+jpeg+detection+woi"] = "S-motion+JPEG+Detection+WOI",
            ["smotionwoi+jpeg+detection+woi"] = "S-motionWOI+JPEG+Detection", ["smotion+jpeg+detection+vga"] = "S-motion+JPEG+Detection+FULL",
            ["smotion+jpeg+detection"] = "S-motion+JPEG+Detection", ["jpeg+detection"] = "JPEG+Detection", ["jpeg"] = "JPEG",
            ["jpeg+single"] = "JPEG(Single)", ["smotion+jpeg"] = "S-Motion+JPEG", ["qvgajpeg+single"] = "QVGAJPEG(Single)",
            ["smotion+qvgajpeg"] = "QVGAS-Motion+JPEG", ["segmentation"] = "Segmentation", ["hpd"] = "HPD", ["image"] = "Image",
            ["detection"] = "Detection", ["smotion+detection"] = "S-motion+Detection", ["skeleton"] = "Skeleton",
            ["multisensor"] = "MultiSensor,MultiSensor_Sensor3,MultiSensor_Sensor5", ["detectionplus"] = "Detection_Plus",
            ["skeletonplus"] = "Skeleton_Plus",
        };

        [Fact]
        public void TheSettingsOfferEveryModeAndEachHasItsScript()
        {
            string[] offered = new ConfigParser()._buttoninfo.Select(b => b.identstr).ToArray();
            // Both sides are sorted, so order does not matter but duplicates still do. A button
            // without an entry in modeScripts fails, and so does an entry without a button.
            Assert.Equal(modeScripts.Keys.OrderBy(m => m), offered.OrderBy(m => m));
            // Each comma-separated name becomes a file name. For example, "hwtest" needs both
            // Asc/1_Enter_Detection.asc and Asc/1_Enter_ResetProcess.asc.
            foreach (string mode in offered)
                foreach (string script in modeScripts[mode].Split(','))
                    Assert.True(File.Exists(Path.Combine("Asc", "1_Enter_" + script + ".asc")), mode + ": " + script);
        }

        [Fact]
        public void Cx3SettingFollowsTheImageWidth()
        {
            var io = new Iodriver();
            foreach (int width in new[] { 320, 640, 1920, 800 })
            {
                io._width = width;
                // The expected line value equals the width, except at 800, where it is 640.
                int line = width == 800 ? 640 : width;
                // CX3FileSelect picks the file from io._width, so setting the width is enough to
                // change which file is read.
                byte[] setting = new Cx3Reader().Load(io.CX3FileSelect());
                // Format, lanes, PLL (prd, fbd), frs, clock dividers, mclk, line, fifo delay,
                // phy delay, bits per pixel: 17 bytes, high byte first.
                Assert.Equal(new byte[] { 0x26, 2, 1, 0, 72, 0, 1, 2, 0, 0, 0, (byte)(line >> 8), (byte)line, 0, 50, 1, 16 }, setting);
            }
            // A missing file yields null rather than an exception.
            Assert.Null(new Cx3Reader().Load("MIPI_missing.cx3"));

            // A number too large or with letters after it leaves its bytes at zero.
            string file = Path.GetTempFileName();
            // WriteAllText replaces the empty file that GetTempFileName created. Only the pllPrd
            // entry is valid, so 3 is the only nonzero byte.
            File.WriteAllText(file, "numDataLanes=300\nhResolution=64x\npllPrd=3\n");
            Assert.Equal(new byte[] { 0, 0, 3, 0 }, new Cx3Reader().Load(file));
            File.Delete(file);
        }

        /// <summary>
        /// appconfig.set is what EncryptConfig makes of appconfig.xml, and decrypts, as
        /// ConfigParser and DecryptConfig read it, back to appconfig.xml.
        /// </summary>
        [Fact]
        public void EncryptConfigMakesTheShippedSetAndDecryptConfigGivesTheXmlBack()
        {
            // The GUID in "N" form gives each run its own folder, so the copies can keep the
            // shipped file names.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string xml = Path.Combine(folder, "appconfig.xml"), set = Path.Combine(folder, "appconfig.set");
            File.Copy("appconfig.xml", xml);

            new EncoderApi().AESEncrypt(xml, set, EncoderApi.IVOption.IVOptionNoPadding);
            // The assertion holds only if encrypting the same xml with the same option gives
            // identical bytes to the shipped set file.
            Assert.Equal(File.ReadAllBytes("appconfig.set"), File.ReadAllBytes(set));

            XmlDocument decrypted = null;
            using (var memoryStream = new MemoryStream())
            {
                // The decrypted document comes back through the ref parameter, and saving it
                // overwrites the copied xml in the temporary folder.
                new EncoderApi().AESDecrypt(set, memoryStream, ref decrypted, EncoderApi.IVOption.IVOptionNoPadding);
                decrypted.Save(xml);
            }
            var shipped = new XmlDocument();
            shipped.Load("appconfig.xml");
            var saved = new XmlDocument();
            saved.Load(xml);
            // Both files are loaded into XmlDocument and only the root element's OuterXml is
            // compared, so the xml declaration and whitespace that XmlDocument drops on load do
            // not count.
            Assert.Equal(shipped.DocumentElement.OuterXml, saved.DocumentElement.OuterXml);
            // The recursive delete removes the copy, the set file and the folder itself.
            Directory.Delete(folder, true);
        }
    }
}
