namespace Verification.Common
{
    /// <summary>
    /// The VMUIConst message codes under the names the segmentation page switches on, and the
    /// ModelControl and log flag bits it sets.
    /// </summary>
    public static class CommonFunc
    {
        /// <summary>
        /// ModelControl flag: take the event data (ModelConst.Enable_Data).
        /// </summary>
        public const int EN_BIT0_Command = 1 << 0;
        /// <summary>
        /// ModelControl flag: the fast report protocol that also brings the firmware version
        /// (ModelConst.Enable_Faster_Protocol).
        /// </summary>
        public const int EN_BIT9_FirmwareVersion = 1 << 9;
        /// <summary>
        /// Log flag: the message log (VMLogConst.MsgEn).
        /// </summary>
        public const int EN_BIT1_EnRtc = 1 << 1;
        /// <summary>
        /// Log flag: the parallel data log (VMLogConst.ParallelEn_Contiune).
        /// </summary>
        public const int EN_BIT3_EnParallelData = 1 << 3;

        public const int TypeParallelImageReady = VMUIConst.VM_ML_SEGMENTATION;
        public const int TypeNumberImageReady = VMUIConst.VM_FRAMECOUNT;
        public const int TypeNumberReportDataReady = VMUIConst.VM_REPORT_RATE;
        public const int TypelogReady = VMUIConst.VM_LOG_VALUE;
        public const int TypeuserprefixReady = VMUIConst.VM_LOG_STRUPDATE;
        public const int TypeFirmwareVersion = VMUIConst.VM_EXCEPTION;
        /// <summary>
        /// The page switches the device to the idle script on it, as on VM_DISABLE elsewhere.
        /// </summary>
        public const int TypeFaceReady = VMUIConst.VM_DISABLE;
        public const int TypeBoundingBoxesReady = VMUIConst.VM_DATATODRAW;
        /// <summary>
        /// The key-point results come as VM_DATATODRAW; these three are the report event ids of
        /// the skeleton, face and hand parsers, which no message uses, so the page's empty cases
        /// stay apart from the others.
        /// </summary>
        public const int TypeSkeletonReady = 0x80;
        public const int TypeFaceImageReady = 0x81;
        public const int TypeHandkpReady = 0x82;
    }

    /// <summary>
    /// The VMUIConst message codes and draw-type bits under the names the vertical S-motion page
    /// switches on.
    /// </summary>
    public static class drawapi
    {
        public const int SM_PARALLEL_DRAW = VMUIConst.VM_PARALLEL;
        public const int SM_FRAMECOUNT = VMUIConst.VM_FRAMECOUNT;
        public const int SM_REPORTRATE = VMUIConst.VM_REPORT_RATE;
        public const int SM_EVENTFLAG = VMUIConst.VM_STATUS_MONITOR;
        public const int SM_DETECTION_DRAW = VMUIConst.VM_DATATODRAW;
        public const int SHOW_EXTERNAL_MESSAGE = VMUIConst.VM_LOG_VALUE;
        public const int USER_PREFIX = VMUIConst.VM_LOG_STRUPDATE;
        /// <summary>
        /// The log-name message, forwarded to the feed window with SHOW_EXTERNAL_MESSAGE.
        /// </summary>
        public const int INTERNAL_MESSAGE = VMUIConst.VM_LOG_STRUPDATE;
        public const int SM_SEGMENTATION_DRAW = VMUIConst.VM_ML_SEGMENTATION;
        public const int SM_PARALEL_SPECIAL_FORMAT_DRAW = VMUIConst.VM_PARALLEL_MOTION;
        public const int MESSAGE_REPORT = VMUIConst.VM_EXCEPTION;
        /// <summary>
        /// Sent by the split window with the sensor number.
        /// </summary>
        public const int SWITCH_MULTISENSOR = VMUIConst.VM_CAPTURE;
        /// <summary>
        /// Detections handed to the split window, with the sensor number in place of the payload.
        /// </summary>
        public const int SM_DETECTION_MULTISENSOR = VMUIConst.VM_CAPTURE_RECEIVE;
        public const int SWITCH_ASC_TO_IDLE = VMUIConst.VM_DISABLE;

        /// <summary>
        /// Bits of DataToDraw.drawTypes.
        /// </summary>
        public enum drawTypes
        {
            DETECTION = 0x01,
            REG = 0x02,
        }
    }

    /// <summary>
    /// The VMUIConst message codes under the names the classify page switches on.
    /// </summary>
    public static class NotifyCommand
    {
        public const int UpdateParallelFrame = VMUIConst.VM_PARALLEL;
        public const int NotifyFrameComplete = VMUIConst.VM_FRAMECOUNT;
        public const int NotifyFrameReport = VMUIConst.VM_REPORT_RATE;
        /// <summary>
        /// The status poll: register and value pairs, the user threshold in byte 1.
        /// </summary>
        public const int NotifyFrameCnkSize = VMUIConst.VM_STATUS_MONITOR;
        public const int DrawClassify = VMUIConst.VM_DATATODRAW;
        public const int NotifyMessage = VMUIConst.VM_LOG_STRUPDATE;
        public const int NotifyKeyIPVersion = VMUIConst.VM_EXCEPTION;
        public const int NotifyStopStream = VMUIConst.VM_DISABLE;
    }

    /// <summary>
    /// Flags for ModelControl.subevent_set: 0 pauses the frame, status and control loops, any
    /// other value resumes them.
    /// </summary>
    public static class subevent
    {
        /// <summary>
        /// Pauses the loops while the reset scripts run; the mode switch that follows restarts
        /// them.
        /// </summary>
        public const int ref_frame = 0;
    }
}
