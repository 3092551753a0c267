/*
 * Request codes written to R_OP_HOST_REQ; SentHostRequest writes one and waits for the register to
 * read zero. DataReaderClass uses REQ_DATA_INIT for the description, REQ_DATA_REQUEST and
 * REQ_FAST_DATA_REQUEST for payload chunks, and REQ_STATE_CLR to clear an event.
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
        internal class HostReq
        {
            //--------------------------------
            // External Defines
            //--------------------------------
            public const byte REQ_IDLE = 0x00;
            public const byte REQ_CNNCOEF_CHANGE = 0x01;
            public const byte REQ_CNNCOEF_PROCESS = 0x02;
            /// <summary>
            /// Sent before the 32-byte description is read from the report SRAM register.
            /// </summary>
            public const byte REQ_DATA_INIT = 0x03;
            public const byte REQ_DATA_REQUEST = 0x04;
            public const byte REQ_STATE_CLR = 0x05;
            public const byte REQ_FAST_DATA_REQUEST = 0x06;
            public const byte REQ_AE_CHANGE = 0x07;
            public const byte REQ_AE_PROCESS = 0x08;
            public const byte REQ_PREROLL_START = 0x09;
            public const byte REQ_PREROLL_STOP = 0x0A;
            public const byte REQ_SENSOR_SUSPEND = 0x0B;
            public const byte REQ_PREROLL_MOTION_DETECTION_RESTART = 0x0F;
            public const byte REQ_ELEVATOR_TRIGGER_CALIBRATION = 0x10;
        }
    
}
