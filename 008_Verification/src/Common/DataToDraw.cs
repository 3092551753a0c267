using System.Collections.Generic;
using static Verification.Common.CommonDrawFunc;

namespace Verification.Common
{
    /// <summary>
    /// One result handed from the model to a page with a message. drawTypes says which parts are
    /// filled, one bit each: 0x01 the main image, 0x02 the boxes, 0x08 the classify values, and
    /// 0x10, 0x20, 0x40 the three sub images.
    /// </summary>
    public class DataToDraw
    {
        public int drawTypes;
        /// <summary>
        /// Main image, 3 bytes per pixel in B, G, R order.
        /// </summary>
        public byte[] _UIBGRArray;
        public byte[] _SubUI_BGRArray;
        public byte[] _SubUI_BGRArray2;
        public byte[] _SubUI_BGRArray3;
        public float[] _UIFloatArray;
        public List<FrameItem> regDataArray;
        /// <summary>
        /// Log enable bits carried by the log message (18).
        /// </summary>
        public int logval;
        /// <summary>
        /// Log file prefix carried by the user-prefix message (19).
        /// </summary>
        public string str;
    }
}
