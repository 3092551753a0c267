using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Verification.Common;
using Verification.Model;
using Verification.Model.Parser;
using Xunit;

namespace Verification.Tests
{
    /// <summary>
    /// The report parsers, each fed a report as the device sends it (one byte per uint, fields
    /// little-endian) and called the way ModelControl's parser thread calls it; the asserts are on
    /// what the page draws (DataToDraw) or the CSV log row.
    /// </summary>
    public class ParserTests
    {
        /// <summary>
        /// Writes value little-endian over bytes words of data from at.
        /// </summary>
        private static void Put(uint[] data, int at, long value, int bytes)
        {
            for (int i = 0; i < bytes; i++)
                data[at + i] = (uint)((value >> (8 * i)) & 0xFF);
        }

        /// <summary>
        /// The settings the parsers read, as ConfigParser holds them after loading
        /// DetectionClassConfig.xml: classes 0 to 2 and the detection-plus small-face width.
        /// </summary>
        private static ConfigParser Config()
        {
            var config = (ConfigParser)FormatterServices.GetUninitializedObject(typeof(ConfigParser));
            config._mlinfo = new List<mlinfo>
            {
                new mlinfo { id = 0, strname = "none", colorbgr = "0,0,0", showconf = "n" },
                new mlinfo { id = 1, strname = "face", colorbgr = "0,255,0", showconf = "y" },
                new mlinfo { id = 2, strname = "hand", colorbgr = "255,0,0", showconf = "y" },
            };
            config._miscsetting = new miscsetting { _mlfont = 12, _detectionplus_smallface_threshold = 20, _detectionplus_age_display = true };
            return config;
        }

        /// <summary>
        /// ModelControl's own report dispatch (mldataoutput, thermaloutput) without its device
        /// threads, which need the page's shared view model.
        /// </summary>
        private static ModelControl Control()
        {
            var control = (ModelControl)FormatterServices.GetUninitializedObject(typeof(ModelControl));
            control._configparser = Config();
            return control;
        }

        private static string Log(ICommand parser)
        {
            string log = "", file = "";
            parser.ExecuteString(ref log, ref file);
            return log;
        }

        [Fact]
        public void DetectionReportGivesTheBoxesThePageDraws()
        {
            var data = new uint[22];
            data[0] = 2;
            Put(data, 2, 300, 2); Put(data, 4, 200, 2); Put(data, 6, 40, 2); Put(data, 8, 60, 2); data[10] = 1; data[11] = 128;
            data[20] = 2;
            var draw = new DataToDraw();
            Control().mldataoutput(0, ref draw, "p", data);

            Assert.Equal(2, draw.drawTypes);
            var box = draw.regDataArray[0];
            Assert.Equal((300.0, 200.0, 40.0, 60.0, 1, 128.0), (box.X, box.Y, box.Width, box.Height, box.classtype, box.conf));
            Assert.Equal(("face", "0,255,0", 12), (box.type, box.Colorbgr, box.fontsize));
            Assert.Equal("hand", draw.regDataArray[1].type);

            // In feed mode the log names the fed file and gives the box corner; the count is on
            // the first row only.
            var feed = new DetectionDataParser(Config(), 1) { prefix = "run+img1" };
            feed.DataParse(data);
            Assert.Equal("img1,2,280,170,40,60,1,0.5\nimg1,,0,0,0,0,2,0\n", Log(feed));

            // A count the buffer cannot hold, with its 2-word header, gives no boxes.
            Assert.Equal(0, feed.DataParse(data.Take(20).ToArray()));
            data[0] = 3;
            Assert.Equal(0, feed.DataParse(data));
            Assert.Empty(feed.GetData(1));
        }

        [Fact]
        public void DetectionPlusReportGivesPoseAgeAndGenderForFacesAboveTheSmallFaceWidth()
        {
            var data = new uint[2 + 48];
            data[0] = 2;
            Put(data, 2, 100, 2); Put(data, 6, 40, 2); data[10] = 1; data[11] = 200;
            Put(data, 12, 65533, 2); Put(data, 14, 30, 2); data[18] = 25; data[19] = 1;
            Put(data, 26 + 4, 10, 2); data[26 + 8] = 1; Put(data, 26 + 12, 30, 2);
            var parser = new DetectionPlusDataParser(Config(), 0);
            Assert.Equal(2, parser.DataParse(data));

            var face = parser.GetData(1)[0];
            Assert.True(face._showdetectionplus && face._showdetectionplus_age && !face._showdetectionplus_gender);
            Assert.Equal((100.0, 40.0, -1.0, 10.0, 0.0, 25.0, 1.0), (face.X, face.Width, face.roll, face.yaw, face.pitch, face.age, face.gender));
            var small = parser.GetData(1)[1];
            Assert.False(small._showdetectionplus);
            Assert.Equal(30.0, small.yaw);
        }

        [Fact]
        public void ClassifyReportGivesTheSecondClassProbability()
        {
            var data = new uint[6];
            data[0] = 1;
            Put(data, 2, 0xFFE, 2);
            var parser = new ClassifyParser { prefix = "p" };
            parser.SetDiv(0);
            parser.DataParse(data);

            // A div of 0 scales by 2^0: logits -2 and 0 give e^2/(1+e^2) for the second class.
            Assert.Equal(new[] { 1f, 0.880797f }, parser.GetData());
            Assert.Equal("p,1,0.880797\n", Log(parser));
        }

        [Fact]
        public void ThermalReportGivesBoxesPixelTemperaturesAndTheHeadTemperature()
        {
            var data = new uint[210];
            Put(data, 0, 3650, 4); Put(data, 4, 1, 4); data[12] = 1;
            Put(data, 14, 10, 2); Put(data, 16, 12, 2); Put(data, 18, 20, 2); Put(data, 20, 24, 2); data[22] = 1; data[23] = 90;
            Put(data, 66, 400, 2); Put(data, 68, -32, 2);
            Put(data, 194, 5, 2); Put(data, 196, 6, 2);
            var control = Control();
            var draw = new DataToDraw();
            var val = new byte[256];
            control.thermaloutput(ref draw, "p", data, ref val);

            Assert.Equal(2 | 4 | 8, draw.drawTypes);
            var box = draw.regDataArray.Single();
            Assert.Equal((10.0, 12.0, 20.0, 24.0, 1, 90.0), (box.X, box.Y, box.Width, box.Height, box.classtype, box.conf));
            Assert.Equal(new[] { 25f, -2f, 0f }, draw._UIFloatArray.Take(3));
            Assert.Equal(new uint[] { 3650, 1, 5, 6 }, Enumerable.Range(0, 4).Select(i => BitConverter.ToUInt32(val, 4 * i)));

            // With no object the head temperature is dropped and its flag reads 1000.
            data[12] = 0;
            control.thermaloutput(ref draw, "p", data, ref val);
            Assert.Equal(new uint[] { 0, 1000 }, Enumerable.Range(0, 2).Select(i => BitConverter.ToUInt32(val, 4 * i)));
        }

        [Fact]
        public void ThermalHumanAndTofReportsGiveTheirBoxes()
        {
            // Thermal human: words 9 and 10 give the count (+1 when word 9 is 0), capped at the
            // boxes the buffer holds.
            var human = new uint[21];
            human[10] = 1;
            Put(human, 11, 30, 2); Put(human, 15, 16, 2); human[19] = 2; human[20] = 77;
            var draw = new DataToDraw();
            var control = Control();
            control.mldataoutput(5, ref draw, "p", human);
            Assert.Equal(2, draw.drawTypes);
            var box = draw.regDataArray.Single();
            Assert.Equal((30.0, 16.0, "hand", 77.0), (box.X, box.Width, box.type, box.conf));

            // ToF: the distance in words 0-1 goes to the page with message 17, the boxes from
            // word 6.
            var tof = new uint[16];
            Put(tof, 0, 1600, 2); tof[4] = 1;
            Put(tof, 6, 50, 2); Put(tof, 10, 32, 2); Put(tof, 12, 24, 2); tof[14] = 1;
            byte[] sent = null;
            control._vm_message_handler += (type, val, _) => { if (type == 17) sent = val; };
            draw = new DataToDraw();
            control.mldataoutput(3, ref draw, "p", tof);
            Assert.Equal(new byte[] { 0x40, 0x06 }, sent.Take(2));
            box = draw.regDataArray.Single();
            Assert.Equal((50.0, 32.0, 24.0, "face"), (box.X, box.Width, box.Height, box.type));
        }

        [Fact]
        public void MotionReportGivesTheMapTheBoxesAndLogsTheMap()
        {
            var data = new uint[1816];
            data[0] = 1;
            Put(data, 4, 0x0001, 2); Put(data, 6, 0x8000, 2);
            Put(data, 1804, 1, 2);
            Put(data, 1806, 100, 2); Put(data, 1810, 40, 2); data[1814] = 1; data[1815] = 50;
            var parser = new EmbededMotionParser(Config()) { prefix = "p" };
            // A 1280x720 frame before it has a 160x90 map; this one goes back to 80x60.
            parser.DataParse(data, 1280, 720);
            int logIt = parser.DataParse(data, 640, 480);

            // A 640x480 frame has an 80x60 map, 4 bytes a cell; set cells are 255,0,255,255.
            var map = parser.GetData();
            Assert.Equal(80 * 60 * 4, map.Length);
            Assert.Equal(new byte[] { 255, 0, 255, 255, 0, 0, 0, 0 }, map.Take(8));
            Assert.Equal(255, map[31 * 4]);
            var box = parser.GetData(1).Single();
            Assert.Equal((100.0, 40.0, "face", 50.0), (box.X, box.Width, box.type, box.conf));

            // ModelControl logs the frame when DataParse returns nonzero; the log is the map.
            Assert.NotEqual(0, logIt);
            Assert.StartsWith("p\n1,32768,0,", Log(parser));

            // Without a map the boxes stay where they are and there is nothing to draw or log.
            data[0] = 0;
            parser = new EmbededMotionParser(Config());
            Assert.Equal(0, parser.DataParse(data, 640, 480));
            Assert.Null(parser.GetData());
            Assert.Single(parser.GetData(1));
        }

        [Fact]
        public void SkeletonReportShowsTheFrameAndLogsEachPersonsKeypoints()
        {
            var data = new uint[2 + 78];
            data[0] = 1;
            data[2] = 40; data[2 + 18] = 30; Put(data, 2 + 42, 65535, 2);
            var parallel = new byte[320 * 240 * 3];
            var parser = new SkeletonParser(0, 0, new PostProcess.algo_ske()) { prefix = "p" };
            parser.SaveData(data, 320, parallel);

            Assert.Same(parallel, parser.getImageData());
            // x/80 and y/60 per keypoint; v logs 1 unless it is 65535.
            Assert.StartsWith("p,N/A,0.5,0.5,1,0,0,0,0,0,1,", Log(parser));
        }

        [Fact]
        public void SkeletonPlusReportLogsEachPersonsBoxAndTwelveKeypoints()
        {
            var data = new uint[2 + 71];
            data[0] = 1;
            Put(data, 2, 100, 2); Put(data, 4, 80, 2); Put(data, 6, 40, 2); Put(data, 8, 120, 2); data[10] = 1; data[11] = 90;
            Put(data, 12, -3, 2); Put(data, 36, 50, 2); data[60] = 2; data[72] = 7;
            var parallel = new byte[320 * 240 * 3];
            var parser = new SkeletonPlusDataParser(Config(), 0, new PostProcess.algo_ske_12kp()) { prefix = "p" };
            parser.SaveData(data, 320, parallel);

            Assert.Same(parallel, parser.getImageData());
            string zeros = string.Concat(Enumerable.Repeat("0,", 11));
            Assert.Equal("p,1,100,80,40,120,1,90,-3," + zeros + "50," + zeros + "2," + zeros + "7\n", Log(parser));
        }

        [Fact]
        public void SegmentationReportGivesTheMaskAndLogsItRowByRow()
        {
            var data = new uint[150];
            data[0] = 0x05; data[149] = 0x80;
            var parallel = new byte[320 * 240 * 3];
            var parser = new SegmentationParser(0, new Segmentation.algo_seg(), new List<int> { 1 }, 0) { prefix = "p" };
            parser.SaveData(data, 320, 30, parallel, new byte[parallel.Length]);

            // The 40x30 mask, bit 0 first, is the page's filter image; set cells are 255.
            var mask = parser.getFilterImageData();
            Assert.Equal(40 * 30, mask.Length);
            Assert.Equal(new byte[] { 255, 0, 255, 0 }, mask.Take(4));
            Assert.Equal(255, mask[1199]);
            Assert.Equal(parallel.Length, parser.getImageData().Length);

            string header = "";
            parser.ExecuteStringAttribute(ref header);
            Assert.EndsWith(",row 29 - col 39,\n", header);
            string log = Log(parser);
            Assert.StartsWith("p,N/A,255,0,255,0,", log);
            Assert.EndsWith(",0,255,\n", log);
        }

        [Fact]
        public void FaceKeypointReportGivesTheFaceBoxAndLogsTheNormalisedKeypoints()
        {
            var data = new uint[468];
            data[0] = 1;
            // A zero-wide region: cropping it would need WPF's WriteableBitmap, which Mono lacks.
            Put(data, 134, 50, 2); Put(data, 136, 60, 2); Put(data, 138, 50, 2); Put(data, 140, 100, 2);
            Put(data, 196, 2560, 2); Put(data, 198, -256, 2);
            var parser = new FaceKeypointParser(Config(), 0, 320, 240, new PostProcess.algo_fkp()) { prefix = "p" };
            parser.SaveData(data, 320, new byte[320 * 240 * 3]);

            // The box is the region's centre and size; keypoints log as coord / 2^8.
            var box = parser.GetData(1).Single();
            Assert.Equal((50.0, 80.0, 0.0, 40.0, "face", "no"), (box.X, box.Y, box.Width, box.Height, box.type, box.showconf));
            Assert.StartsWith("p,N/A,10,-1,0,", Log(parser));

            // A report not marked valid adds no box.
            data[0] = 0;
            parser = new FaceKeypointParser(Config(), 0, 320, 240, null);
            parser.SaveData(data, 320, new byte[320 * 240 * 3]);
            Assert.Empty(parser.GetData(1));
        }

        [Fact]
        public void HandKeypointReportGivesTheHandBoxAndLogsTheNormalisedKeypoints()
        {
            var data = new uint[364];
            data[0] = 1;
            Put(data, 130, 10, 2); Put(data, 132, 20, 2); Put(data, 134, 10, 2); Put(data, 136, 60, 2);
            Put(data, 232, 256, 2); Put(data, 234, -128, 2);
            var parser = new HandKeypointParser(Config(), 0, 320, 240, new PostProcess.algo_hkp()) { prefix = "p" };
            parser.SaveData(data, 320, new byte[320 * 240 * 3]);

            // Keypoints log as coord / 2^8.
            var box = parser.GetData(1).Single();
            Assert.Equal((10.0, 40.0, 0.0, 40.0, "hand"), (box.X, box.Y, box.Width, box.Height, box.type));
            Assert.StartsWith("p,N/A,1,-0.5,0,", Log(parser));
        }

        [Fact]
        public void PpgReportsGiveTheLightSums()
        {
            var data = new uint[8];
            Put(data, 0, 0x12345678, 4); Put(data, 4, 0x4321, 4);
            byte[] bytes = Array.ConvertAll(data, w => (byte)w);

            Assert.Equal(0x12345678u, new PPG0Parser(bytes).output.ySum);
            var ppg1 = new PPG1Parser(bytes);
            Assert.Equal((0x12345678u, 0x4321u), (ppg1.on_ySum, ppg1.off_ySum));
            Assert.Equal("305419896,17185\n", Log(ppg1));
        }

        [Fact]
        public void FaceIdReportGivesResultsFaceAndMaxIdWithOrWithoutTheAlignedCrop()
        {
            var data = new uint[310];
            Put(data, 0, 0xBEEF, 2);
            Put(data, 256, 100, 2); Put(data, 264, -5, 2); Put(data, 256 + 48, 7, 2); Put(data, 306, 3, 4);
            var output = new FaceIDParser(Array.ConvertAll(data, w => (byte)w), false).output;
            Assert.Equal((0xBEEF, 100, -5, 7, 3), ((int)output.fr_result[0], (int)output.faceid.x, (int)output.faceid.roll, (int)output.faceid.keypoint_y[6], output.maxid));

            // With the crop, 32768 bytes of YUV come first.
            var crop = new uint[32768].Concat(data).ToArray();
            crop[0] = 0x11;
            var parser = new FaceIDParser(Array.ConvertAll(crop, w => (byte)w), true);
            Assert.Equal((0x11, 3), (parser.output.yuv[0], parser.output.maxid));
            Assert.EndsWith(",100,0,0,0,-5,0,0,0,0,0,0,3\n", Log(parser));
        }

        [Fact]
        public void RawAndParallelFramesGoToTheLogAsImages()
        {
            var raw = new RawParser { prefix = "p" };
            byte[] image = null;
            string file = "";
            Assert.Equal(1, raw.ExecuteRgb(ref image, ref file));

            raw.setrgbimage(new uint[] { 0x110, 0x22 });
            Assert.Equal(0, raw.ExecuteJpeg(ref image, ref file));
            Assert.Equal(new byte[] { 0x10, 0x22 }, image);
            Assert.Equal("p.raw", file);
            Assert.Equal(0, raw.ExecuteRgb(ref image, ref file));
            Assert.Equal(new byte[] { 0x10, 0x10, 0x10, 0x22, 0x22, 0x22 }, image);
            Assert.Equal("p.bmp", file);

            var frame = new byte[] { 1, 2, 3 };
            var parallel = new ParallelParser { prefix = "p_parallel" };
            parallel.setrgbimage(frame);
            Assert.Equal(0, parallel.ExecuteRgb(ref image, ref file));
            Assert.Equal((frame, "p_parallel.bmp"), (image, file));
        }
    }
}
