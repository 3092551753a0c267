using System.Collections.Generic;

namespace Verification.Common
{
    /// <summary>
    /// Settings read from APConfig.xml, appconfig.set and DetectionClassConfig.xml. The show
    /// strings hold the attribute text as written ("y" shows the item).
    /// </summary>
    public class miscsetting
    {
        public string devinterface;
        public string devpolling;
        public uint slaveid;
        public string displayinterpret;
        public string _need_append_FWversion;
        public int _usersetting_input_width;
        public int _usersetting_input_height;
        public int _usersetting_output_width;
        public int _usersetting_output_height;
        public bool _usersetting_enable;
        /// <summary>
        /// Interrupt level that means "event pending": 0 for "low", else 1.
        /// </summary>
        public int _iolevel;
        public string _hidi2c_vid;
        public string _hidi2c_pid;

        public string _tabreg_isp_rw_show;
        public string _tabreg_sensor_rw_show;
        public string _tabreg_sensor2_rw_show;
        public string _tabdisplay_show;
        public string _tabmisc_show;
        public string _tabwoi_show;
        public string _menu_interfaceshow;
        public string _menu_devpollingshow;
        public string _menu_fx3show;
        public string _func_messagebox;
        public string _func_flashwindow;
        public string _func_regtable;
        /// <summary>
        /// Lower-cased when read.
        /// </summary>
        public string _exception_show;
        public string _init_FX3_show;
        public string _init_FX3_str;
        public string _init_SensorFX3_show;
        public string _init_SensorFX3_str;
        public string _init_HID_show;
        public string _init_HID_str;
        public string _init_ReadPartID_show;
        public string _init_ReadPartID_str;
        public string _init_QSPI_show;
        public string _init_QSPI_str;

        public int _mlfont;
        public List<int> _segmentation_list;
        public int _segmentation_drawmode;
        public int _detectionplus_threshold;
        public int _detectionplus_smallface_threshold;
        public bool _detectionplus_age_display;
        public bool _detectionplus_gender_display;
    }

    /// <summary>
    /// One mode button: the caption and the mode name it selects.
    /// </summary>
    public class buttoninfo
    {
        public string showstr;
        public string identstr;
    }

    /// <summary>
    /// One detection class: id, caption, "b,g,r" colour text and whether to show confidence.
    /// </summary>
    public class mlinfo
    {
        public int id;
        public string strname;
        public string colorbgr;
        public string showconf;
    }

    /// <summary>
    /// One Sensor element: its size, register address width, id read from register 0x75, name
    /// and mode, and the special sizes listed for it (null when there are none).
    /// </summary>
    public class XmlInfoParser
    {
        public int sensorheight;
        public int sensorwidth;
        public int sensoraddressbytes;
        public int sensorid;
        public string sensorname;
        public string sensormode;
        public List<SepcialInfo> sepcialInfos;
    }

    /// <summary>
    /// One Size element: the frame size used for one mode of a sensor.
    /// </summary>
    public class SepcialInfo
    {
        public string mode;
        public int specialheight;
        public int specialwidth;
    }
}
