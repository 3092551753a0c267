/*
 * Loads the application's startup settings from several XML files into public fields, and declares
 * groups of numeric and string constants used across the namespace. The ConfigParser constructor
 * does all the loading in a fixed order. It first reads the plain APConfig.xml for the title and
 * interface settings. It then decrypts appconfig.set into memory twice, once for buttons and
 * control-panel visibility and once for sensor geometry. Last, it reads the plain detection-class
 * file. Every step writes into the one miscsetting instance created first, so later steps add to
 * it rather than replace it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Windows;
using Verification.Model;
using RegTable.Model;
namespace Verification.Common
{
    /// <summary>
    /// Holds the parsed configuration in public mutable fields. The constructor fills them all, so
    /// an instance is ready to use once construction returns. A missing required element or
    /// attribute throws out of the constructor, except for the few reads wrapped in try blocks.
    /// </summary>
    public class ConfigParser
    {
        /// <summary>
        /// One entry per Class element of the detection config, in document order.
        /// </summary>
        public List<mlinfo> _mlinfo;
        /// <summary>
        /// Sized to the number of Sensor elements in appconfig.set. It stays null until
        /// SensorInfoParser runs.
        /// </summary>
        public XmlInfoParser[] _sensorInfo;
        /// <summary>
        /// One entry per mode element of appconfig.set, in document order.
        /// </summary>
        public List<buttoninfo> _buttoninfo;
        public const int BUTTONINFO = 0;
        public const int SENSORINFO = 1;
        public const int OPENERROR = 2;
        public const int SENSORERROR = 3;
        public const int FIRMWARESTATEERROR = 4;
        public const int TITLEUPDATE = 5;
        /// <summary>
        /// Receives the window title that CommonParser builds through its ref parameter.
        /// </summary>
        public string titlename = "";
        /// <summary>
        /// Shared target for settings from APConfig.xml, appconfig.set and the detection config;
        /// each parser sets a different group of its fields.
        /// </summary>
        public miscsetting _miscsetting;
        public int _is_tp3 = 0;
        /// <summary>
        /// Set only by ExternalAlgorithm, so it stays 0 unless that method runs.
        /// </summary>
        public int _enable_external_algorithm = 0;
        public ConfigParser()
        {
            _mlinfo = new List<mlinfo>();
            _buttoninfo = new List<buttoninfo>();
            // Must exist before CommonParser runs, because CommonParser writes into it straight
            // away.
            _miscsetting = new miscsetting();
            CommonParser(ref titlename);
            // controlpanel_config and SensorInfoParser each decrypt the same file on their own and
            // share no XmlDocument.
            controlpanel_config("appconfig.set");
            SensorInfoParser("appconfig.set");            
            MLParsing();
        }
        /// <summary>
        /// Builds one XmlInfoParser per Sensor element, then attaches the Size entries to the
        /// sensor they name. The second pass needs every sensor name from the first pass, so the
        /// two loops cannot be merged without keeping that order.
        /// </summary>
        private void SensorInfoParser(string path)
        {
            XmlDocument xFile = InitConfigueXMLToRam(path);
            // The array length equals the Sensor element count, and each slot i is filled from the
            // i-th Sensor element in document order.
            _sensorInfo = new XmlInfoParser[xFile.GetElementsByTagName("Sensor").Count];
            for (int i = 0; i < _sensorInfo.Count(); i++)
            {
                XmlInfoParser info = new XmlInfoParser();
                // TryParse leaves 0 in the field when the attribute text is not an integer. A
                // missing attribute instead throws when .Value is read on null.
                int.TryParse(xFile.GetElementsByTagName("Sensor")[i].Attributes["h"].Value, out info.sensorheight);
                int.TryParse(xFile.GetElementsByTagName("Sensor")[i].Attributes["w"].Value, out info.sensorwidth);
                int.TryParse(xFile.GetElementsByTagName("Sensor")[i].Attributes["addrbytes"].Value, out info.sensoraddressbytes);
                int.TryParse(xFile.GetElementsByTagName("Sensor")[i].Attributes["type"].Value, out info.sensorid);
                info.sensorname = xFile.GetElementsByTagName("Sensor")[i].Attributes["id"].Value;
                // The sensor's id is used as a tag name: the first element with that name supplies
                // the mode from its val attribute. If no such element exists, the indexer returns
                // null and this line throws.
                info.sensormode = xFile.GetElementsByTagName(info.sensorname)[0].Attributes["val"].Value;
                _sensorInfo[i] = info;
            }
            // Each Size element whose forsensor equals a sensor's name is appended to that
            // sensor's list. For example, with sensors A and B and two Size elements marked
            // forsensor="A", A gets a two-item list and B keeps a null list.
            for (int i = 0 ; i < _sensorInfo.Count() ; i++)
            {
                for(int j=0; j < xFile.GetElementsByTagName("Size").Count ;j++)
                {
                    if (_sensorInfo[i].sensorname == xFile.GetElementsByTagName("Size")[j].Attributes["forsensor"].Value)
                    {
                        // The list is created only when the first matching Size is found, so a
                        // sensor with no matching Size keeps sepcialInfos null.
                        if (_sensorInfo[i].sepcialInfos == null)
                        {
                            _sensorInfo[i].sepcialInfos = new List<SepcialInfo>();
                        }
                        SepcialInfo si = new SepcialInfo();
                        si.mode = xFile.GetElementsByTagName("Size")[j].Attributes["identstr"].Value;
                        int.TryParse(xFile.GetElementsByTagName("Size")[j].Attributes["h"].Value, out si.specialheight);
                        int.TryParse(xFile.GetElementsByTagName("Size")[j].Attributes["w"].Value, out si.specialwidth);
                        _sensorInfo[i].sepcialInfos.Add(si);
                    }
                }
                        
            }
        }
        /// <summary>
        /// Reads the detection-class settings: one mlinfo per Class element, the label font size,
        /// the segmentation id list, the draw mode, the yaw and small-face thresholds, and the age
        /// and gender display flags.
        /// </summary>
        private void MLParsing()
        {
            XmlDocument xFile = new XmlDocument();
            string[] sid;            
            int segsid = 0;
            // The relative path resolves against the process's current working directory.
            xFile.Load("DetectionConfig\\DetectionClassConfig.xml");
            int.TryParse(xFile.GetElementsByTagName("Font")[0].Attributes["size"].Value, out _miscsetting._mlfont);
            for (int i = 0; i < xFile.GetElementsByTagName("Class").Count; i++)
            {
                mlinfo _info = new mlinfo();
                int.TryParse(xFile.GetElementsByTagName("Class")[i].Attributes["id"].Value, out _info.id);
                _info.strname = xFile.GetElementsByTagName("Class")[i].Attributes["str"].Value;
                _info.colorbgr = xFile.GetElementsByTagName("Class")[i].Attributes["colorbgr"].Value;
                _info.showconf = xFile.GetElementsByTagName("Class")[i].Attributes["showconf"].Value;
                _mlinfo.Add(_info);
            }            
            string supports = xFile.GetElementsByTagName("Support")[0].Attributes["id"].Value;
            // The id attribute is a comma-separated list. For "1,0,x,3", the token "0" parses to 0
            // and "x" fails to parse, leaving 0, so both are skipped and the list becomes [1,3].
            sid = supports.Split(',');            
            _miscsetting._segmentation_list = new List<int>();
            for (int i = 0; i < sid.Length; i++)
            {
                // segsid is overwritten on every pass, and a failed parse also sets it to 0, so no
                // value carries over from the previous token.
                int.TryParse(sid[i], out segsid);
                if (segsid != 0)
                    _miscsetting._segmentation_list.Add(segsid);
            }
            string mode = xFile.GetElementsByTagName("DrawMode")[0].Attributes["type"].Value;
            int.TryParse(mode, out _miscsetting._segmentation_drawmode);
            string threshold = xFile.GetElementsByTagName("yaw")[0].Attributes["threshold"].Value;
            int.TryParse(threshold, out _miscsetting._detectionplus_threshold);
            string smallface_threshold = xFile.GetElementsByTagName("smallface")[0].Attributes["width"].Value;
            int.TryParse(smallface_threshold, out _miscsetting._detectionplus_smallface_threshold);
            string datastr = xFile.GetElementsByTagName("age")[0].Attributes["display"].Value;
            // Only "y", in either case, turns the flag on; any other text, including "yes", turns
            // it off.
            if (datastr.ToLower() == "y")
                _miscsetting._detectionplus_age_display = true;
            else
                _miscsetting._detectionplus_age_display = false;
            // The gender flag uses the same case-insensitive "y" rule as the age flag above.
            datastr = xFile.GetElementsByTagName("gender")[0].Attributes["display"].Value;
            if (datastr.ToLower() == "y")
                _miscsetting._detectionplus_gender_display = true;
            else
                _miscsetting._detectionplus_gender_display = false;
        }        
        /// <summary>
        /// Reads the enable attribute of the first external element from ExternalConfig.xml. A
        /// missing file, element or attribute, or a load error, is caught and leaves the flag at 0;
        /// non-integer text also gives 0 through TryParse.
        /// </summary>
        private void ExternalAlgorithm()
        {
            try
            {
                XmlDocument xFile = new XmlDocument();
                xFile.Load("ExternalConfig.xml");
                
                int.TryParse(xFile.GetElementsByTagName("external")[0].Attributes["enable"].Value, out _enable_external_algorithm);
            }
            catch(Exception e)
            {
                _enable_external_algorithm = 0;
            }           
        }
        /// <summary>
        /// Decrypts an encrypted config file and returns the XmlDocument that AESDecrypt fills
        /// through its ref parameter. Any exception from that call is caught, and the method then
        /// returns whatever m_xmlDoc holds, which is null if the call never assigned it.
        /// </summary>
        private XmlDocument InitConfigueXMLToRam(string fileName)
        {
            EncoderApi encoderApi = new EncoderApi();
            XmlDocument m_xmlDoc = null;
            // The stream is passed to the decrypt call and disposed when the block exits, so the
            // returned document must not depend on it afterwards.
            using (MemoryStream encryptTerrainStream = new MemoryStream())
            {
                try
                {
                    encoderApi.AESDecrypt(fileName ,encryptTerrainStream, ref m_xmlDoc, EncoderApi.IVOption.IVOptionNoPadding);
                }
                catch (Exception ex)
                {

                }
            }                     
            return m_xmlDoc;
        }
        /// <summary>
        /// Reads the decrypted appconfig.set and sets button entries, tab, menu, function,
        /// exception and device-init visibility strings in miscsetting. The show values are stored
        /// as raw text rather than booleans.
        /// </summary>
        private void controlpanel_config(string path)
        {
            XmlDocument xFile = InitConfigueXMLToRam(path);            
            // GetElementsByTagName is queried again on every pass and every attribute read. The
            // results stay the same because the document is not changed during parsing.
            for(int i=0;i< xFile.GetElementsByTagName("mode").Count;i++)
            {
                buttoninfo _button = new buttoninfo();
                _button.showstr = xFile.GetElementsByTagName("mode")[i].Attributes["showstr"].Value;
                _button.identstr = xFile.GetElementsByTagName("mode")[i].Attributes["identstr"].Value;
                _buttoninfo.Add(_button);
            }
            for (int i = 0; i < xFile.GetElementsByTagName("tabreg").Count; i++)
            {
                // The item names are matched case-insensitively after ToLower. An unknown item is
                // ignored, and if the same item appears twice, the later element overwrites the
                // earlier value.
                if (xFile.GetElementsByTagName("tabreg")[i].Attributes["item"].Value.ToLower() == "isp_readwrite")
                    _miscsetting._tabreg_isp_rw_show = xFile.GetElementsByTagName("tabreg")[i].Attributes["show"].Value;
                else if (xFile.GetElementsByTagName("tabreg")[i].Attributes["item"].Value.ToLower() == "sensor_readwrite")
                    _miscsetting._tabreg_sensor_rw_show = xFile.GetElementsByTagName("tabreg")[i].Attributes["show"].Value;
                else if(xFile.GetElementsByTagName("tabreg")[i].Attributes["item"].Value.ToLower() == "i2c2_readwrite")
                    _miscsetting._tabreg_sensor2_rw_show = xFile.GetElementsByTagName("tabreg")[i].Attributes["show"].Value;
            }
            // These three tabs read only the first element of each name; a missing element throws
            // here.
            _miscsetting._tabdisplay_show = xFile.GetElementsByTagName("tabdisplay")[0].Attributes["show"].Value;
            _miscsetting._tabmisc_show = xFile.GetElementsByTagName("tabmisc")[0].Attributes["show"].Value;
            _miscsetting._tabwoi_show = xFile.GetElementsByTagName("tabwoi")[0].Attributes["show"].Value;
            for (int i = 0; i < xFile.GetElementsByTagName("menu").Count; i++)
            {
                if (xFile.GetElementsByTagName("menu")[i].Attributes["item"].Value.ToLower() == "interface")
                    _miscsetting._menu_interfaceshow = xFile.GetElementsByTagName("menu")[i].Attributes["show"].Value;
                else if (xFile.GetElementsByTagName("menu")[i].Attributes["item"].Value.ToLower() == "polling")
                    _miscsetting._menu_devpollingshow = xFile.GetElementsByTagName("menu")[i].Attributes["show"].Value;
                else if (xFile.GetElementsByTagName("menu")[i].Attributes["item"].Value.ToLower() == "fx3")
                    _miscsetting._menu_fx3show = xFile.GetElementsByTagName("menu")[i].Attributes["show"].Value;
            }
            // Works like the tabreg and menu loops: a case-insensitive item match, a
            // last-match-wins overwrite, and unknown items ignored.
            for (int i = 0; i < xFile.GetElementsByTagName("function").Count; i++)
            {
                if (xFile.GetElementsByTagName("function")[i].Attributes["item"].Value.ToLower() == "messagebox")
                    _miscsetting._func_messagebox = xFile.GetElementsByTagName("function")[i].Attributes["show"].Value;
                else if (xFile.GetElementsByTagName("function")[i].Attributes["item"].Value.ToLower() == "flashwindow")
                    _miscsetting._func_flashwindow = xFile.GetElementsByTagName("function")[i].Attributes["show"].Value;
                else if (xFile.GetElementsByTagName("function")[i].Attributes["item"].Value.ToLower() == "regtable")
                    _miscsetting._func_regtable = xFile.GetElementsByTagName("function")[i].Attributes["show"].Value;             
            }
            // Only this show value is lowercased before storing; the other show strings keep their
            // original case.
            _miscsetting._exception_show = xFile.GetElementsByTagName("exception")[0].Attributes["show"].Value.ToLower();

            for (int i = 0; i < xFile.GetElementsByTagName("deviceinit").Count; i++)
            {
                // Unlike the loops above, deviceinit item names are compared exactly, so "fx3"
                // does not match "FX3". Each match sets both a show string and a str string.
                if (xFile.GetElementsByTagName("deviceinit")[i].Attributes["item"].Value == "FX3")
                {
                    _miscsetting._init_FX3_show = xFile.GetElementsByTagName("deviceinit")[i].Attributes["show"].Value;
                    _miscsetting._init_FX3_str = xFile.GetElementsByTagName("deviceinit")[i].Attributes["str"].Value;
                }
                else if (xFile.GetElementsByTagName("deviceinit")[i].Attributes["item"].Value == "SensorFX3")
                {
                    _miscsetting._init_SensorFX3_show = xFile.GetElementsByTagName("deviceinit")[i].Attributes["show"].Value;
                    _miscsetting._init_SensorFX3_str = xFile.GetElementsByTagName("deviceinit")[i].Attributes["str"].Value;
                }
                else if (xFile.GetElementsByTagName("deviceinit")[i].Attributes["item"].Value == "HID")
                {
                    _miscsetting._init_HID_show = xFile.GetElementsByTagName("deviceinit")[i].Attributes["show"].Value;
                    _miscsetting._init_HID_str = xFile.GetElementsByTagName("deviceinit")[i].Attributes["str"].Value;
                }
                else if (xFile.GetElementsByTagName("deviceinit")[i].Attributes["item"].Value == "ReadPartID")
                {
                    _miscsetting._init_ReadPartID_show = xFile.GetElementsByTagName("deviceinit")[i].Attributes["show"].Value;
                    _miscsetting._init_ReadPartID_str = xFile.GetElementsByTagName("deviceinit")[i].Attributes["str"].Value;
                }
                else if (xFile.GetElementsByTagName("deviceinit")[i].Attributes["item"].Value == "QSPI")
                {
                    _miscsetting._init_QSPI_show = xFile.GetElementsByTagName("deviceinit")[i].Attributes["show"].Value;
                    _miscsetting._init_QSPI_str = xFile.GetElementsByTagName("deviceinit")[i].Attributes["str"].Value;
                }  
            }
        }
        /// <summary>
        /// Reads the plain APConfig.xml for the title, interface type and polling style, slave id,
        /// display mode, frame sizes, the IO level, and the optional HID vendor and product ids.
        /// </summary>
        private void CommonParser(ref string aptitle)
        {
            string aptitlename = "";
            string aptitlever = "";
            XmlDocument xFile = new XmlDocument();
            xFile.Load("APConfig.xml");
            aptitlename = xFile.GetElementsByTagName("title")[0].Attributes["str"].Value;
            aptitlever = xFile.GetElementsByTagName("ver")[0].Attributes["str"].Value;

            // An empty ver string leaves the title as the bare name. Otherwise the title becomes
            // the name followed by ", FW suggest = [", the ver text, and "]".
            if (aptitlever != "")
                aptitle = aptitlename + ", FW suggest = [" + aptitlever + "]";
            else
                aptitle = aptitlename;
            _miscsetting._need_append_FWversion = xFile.GetElementsByTagName("titleappendFWversion")[0].Attributes["show"].Value;
            _miscsetting.devinterface = xFile.GetElementsByTagName("interface")[0].Attributes["type"].Value;
            _miscsetting.devpolling = xFile.GetElementsByTagName("interface")[0].Attributes["style"].Value;
            string slaveid = xFile.GetElementsByTagName("interface")[0].Attributes["slaveid"].Value;
            // The slave id is expected in the form "0x..": the text after the first 'x' is parsed
            // as hex, so "0x10" gives 16. Text with no 'x' makes sid[1] out of range, and non-hex
            // digits make uint.Parse throw.
            string[] sid = slaveid.Split('x');
            _miscsetting.slaveid = uint.Parse(sid[1], System.Globalization.NumberStyles.AllowHexSpecifier);
            _miscsetting.displayinterpret = xFile.GetElementsByTagName("display")[0].Attributes["interpret"].Value;
            int.TryParse(xFile.GetElementsByTagName("framesize")[0].Attributes["iWidth"].Value, out  _miscsetting._usersetting_input_width);
            int.TryParse(xFile.GetElementsByTagName("framesize")[0].Attributes["iHeight"].Value, out  _miscsetting._usersetting_input_height);
            int.TryParse(xFile.GetElementsByTagName("framesize")[0].Attributes["oWidth"].Value, out _miscsetting._usersetting_output_width);
            int.TryParse(xFile.GetElementsByTagName("framesize")[0].Attributes["oHeight"].Value, out _miscsetting._usersetting_output_height);
            // The slaveid variable is reused here to hold the iolevel text.
            slaveid = xFile.GetElementsByTagName("notification")[0].Attributes["iolevel"].Value;
            // The comparison is case-sensitive: only exactly "low" gives 0, and any other text
            // gives 1.
            if (slaveid == "low")
                _miscsetting._iolevel = 0;
            else
                _miscsetting._iolevel = 1;
            // bool.TryParse accepts "true" or "false" in any case; any other text leaves the flag
            // false.
            bool.TryParse(xFile.GetElementsByTagName("framesize_enable")[0].Attributes["userenable"].Value, out  _miscsetting._usersetting_enable);
            // The HID ids are optional. If either element or attribute is missing, the exception
            // is swallowed, and the vendor id may already be set when the product id read fails.
            try
            {
                _miscsetting._hidi2c_vid = xFile.GetElementsByTagName("hidi2cvid")[0].Attributes["hidvid"].Value;
                _miscsetting._hidi2c_pid = xFile.GetElementsByTagName("hidi2cpid")[0].Attributes["hidpid"].Value;
            }
            catch(Exception e)
            {
                              
            }
        }
       
    }



    /// <summary>
    /// Byte codes in the VM_ series. All values are distinct, and 3, 6 and 7 are not used.
    /// </summary>
    class VMUIConst
    {
        public const byte VM_PARALLEL = 0;
        public const byte VM_ML_MACHINE = 1;
        public const byte VM_FRAMECOUNT = 2;
        public const byte VM_REPORT_RATE = 4;
        public const byte VM_STATUS_MONITOR = 5;
        public const byte VM_JPEGOUT = 8;
        public const byte VM_JPEG_PARA = 9;
        public const byte VM_THERMAL_ARRAY = 10;
        public const byte VM_DATATODRAW = 11;
        public const byte VM_JPEG_PARA_START = 12;
        public const byte VM_JPEG_PARA_STOP = 13;
        public const byte VM_FEED_CNVFAIL = 14;
        public const byte VM_FEED_BULKFAIL = 15;
        public const byte VM_FEED_VENDOR_CMDFAIL = 16;
        public const byte VM_BYTE_VALUE = 17;
        public const byte VM_LOG_VALUE = 18;
        public const byte VM_LOG_STRUPDATE = 19;
        public const byte VM_ML_SEGMENTATION = 20;
        public const byte VM_PARALLEL_MOTION = 21;
        public const byte VM_TESTSIGNAL = 22;
        public const byte VM_EXCEPTION = 23;
        public const byte VM_CAPTURE = 24;
        public const byte VM_CAPTURE_RECEIVE = 25;        
        public const byte VM_DISABLE = 26;
        public const byte VM_ALIVE = 27;
        public const byte VM_FIRMWARENAME = 28;
        public const byte VM_FEATRUENAME = 29;
        public const byte VM_UPDATEEND = 30;
        public const byte VM_Booting = 31;
    }
    /// <summary>
    /// Flag values stored in a uint. All but Enable_External_Skeleton_Plus are single bits, so they
    /// can be combined with | and tested with &amp;.
    /// </summary>
    class ModelConst
    {
        public const uint Enable_Data = 0x01;
        public const uint Enable_JPEG = 0x02;
        public const uint Enable_Interrupt = 0x04;
        public const uint Enable_FX3 = 0x08;
        public const uint Enable_External = 0x10;
        public const uint Enable_External_FaceKeyPoint = 0x20;
        public const uint Enable_External_HandKeyPoint = 0x40;
        public const uint Enable_External_Segementation = 0x80;
        public const uint Enable_External_Skeleton = 0x100;
        public const uint Enable_Faster_Protocol = 0x200;
        public const uint Enable_External_Skeleton_Plus = 0x300;
        public const uint Disable_Frame_Display = 0x400;
    }
    /// <summary>
    /// Log-control values in a uint. LogDisabled is 0, and MsgEn through JPEGEn and
    /// SkipCreateNewFile are single bits.
    /// </summary>
    class VMLogConst
    {
        public const uint LogFolderCreate = 0xFFFF;
        public const uint MsgEn = 0x02;
        public const uint ParallelEn_Event = 0x04;
        public const uint ParallelEn_Contiune = 0x08;
        public const uint JPEGEn = 0x10;
        public const uint LogDisabled = 0x0;
        public const uint SkipCreateNewFile = 0x8000;
    }
    /// <summary>
    /// JPEG event selector values; None is 0.
    /// </summary>
    class JPEGEventConst
    {
        public const int None = 0;
        public const int DumpAll = 1;
        public const int EventT4 = 16;
    }
    /// <summary>
    /// Format codes numbered from 1 to 5, so 0 matches none of them.
    /// </summary>
    class MLDataFormat
    {
        public const int ML_Normal = 1;
        public const int ML_Thermal = 2;
        public const int ML_Tof = 3;
        public const int ML_ToF_ObjectID = 4;
        public const int ML_Thermal_Human = 5;
    }
    /// <summary>
    /// Lowercase string identifiers for driver interfaces, for comparison by exact string value.
    /// </summary>
    class DriverInterface
    {
        public const string FX3LIBUSB = "fx3";
        public const string FX3QSPI = "qspi";
        public const string FX3FEED = "fx3feed";
        public const string HIDI2C = "hidi2c";
    }
    /// <summary>
    /// OPENSUCCESS is 0, and every other code is a nonzero outcome.
    /// </summary>
    class DriverErrorCode
    {
        public const int FX3OPENFAIL = 1;
        public const int DEVOPENFAIL = 2;
        public const int NODEVICE = 3;
        public const int FAILED = 4;
        public const int NONE = 5;
        public const int OPENSUCCESS = 0;
    }

    /// <summary>
    /// Integer type codes numbered 0 to 6, with NONE as 0.
    /// </summary>
    class HIDI2C_TYPE
    {
        public const int NONE = 0;
        public const int FLASH = 1;
        public const int ILM = 2;
        public const int FEATURE = 3;
        public const int FEATURE_ASC = 4;
        public const int FEATURE_CHECKSUM_ADDR = 5;
        public const int FEATURE_CHECKSUM_VAL = 6;
    }

    /// <summary>
    /// Function state codes. NONE is 0, and IDLE is 0xFF, apart from the 1 to 6 range.
    /// </summary>
    class HIDI2C_VDFFUNC
    {
        public const int NONE = 0;
        public const int WRITE_S = 1;
        public const int WRITE_E = 2;
        public const int WRITE_OK = 3;
        public const int ERASE_S = 4;
        public const int REBOOT = 5;
        public const int UART_CTRL = 6;
        public const int IDLE = 0xFF;
    }
}
