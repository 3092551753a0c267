/*
 * Event type codes. SetINTparameter writes them to R_OP_HOST_PARA as a byte, and FastLength_check
 * maps them to payload lengths. Every value fits in one byte.
 */
using Verification.ViewModels;
using CommonTool;
using System.Windows.Controls.Primitives;
using System.Drawing.Imaging;
using System.Collections.Concurrent;
using Verification.Common;
using System.Xml.Serialization;
using System.Windows.Interop;

namespace Verification.Model
{
        internal class TGEvents
        {
            //--------------------------------
            // External Defines
            //--------------------------------
            public const int NONE = 0;
            public const int READY_EVENT = 0x01;
            public const int DETECTION_EVENT = 0x02;
            public const int WATCHDOG_EVENT = 0x03;
            public const int FRAME_EVENT = 0x04;
            public const int RAW_EVENT = 0x05;
            /// <summary>
            /// MOTION_EVENT and THERMAL_ARRAY_EVENT share 0x08, so a switch on the value cannot
            /// tell them apart.
            /// </summary>
            public const int MOTION_EVENT = 0x08;
            public const int THERMAL_ARRAY_EVENT = 0x08;
            public const int FACE_RECOGNITION_EVENT = 0x10;
            public const int SEGMENTATION_EVENT = 0x20;
            public const int JPEG_EVENT = 0x40;
            public const int SKELETON_EVENT = 0x80;
            public const int FACIAL_KEYPOINT_EVENT = 0x81;
            public const int HAND_KEYPOINT_EVENT = 0x82;
            public const int SKELETON_PLUS_EVENT = 0x83;
            public const int EMBEDED_MOTION_EVENT = 0x88;
            /// <summary>
            /// In the fast read path this event is sized at 24 bytes per object plus 2, while the
            /// PPG and FACEID codes below get fixed lengths.
            /// </summary>
            public const int DETECTION_PLUS_EVENT = 0x89;
            public const int PPG0_EVENT = 0x8A;
            public const int PPG1_EVENT = 0x8B;
            public const int FACEID_EVENT = 0x90;
            public const int FACEID_NO_FACE_EVENT = 0x91;

        }
    
}
