using Common.ErrorFlag;

namespace FlashWriter.Model
{
    /// <summary>
    /// Control error codes the flash controls report; the values are ErrorFlag's, so HandleMessage
    /// shows its "check connection" hint for both.
    /// </summary>
    public static class MASK_ERR
    {
        public const uint ERROR_CONNECT = ErrorFlag.CONTROL_OPENPORT;
        public const uint ERROR_HWID = ErrorFlag.CONTROL_CHECK_HWID;
    }
}
