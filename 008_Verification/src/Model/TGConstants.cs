namespace Verification.Model
{
    /// <summary>
    /// Return codes of the report readers. Success is 0 and failures are negative, so callers
    /// test for failure with "&lt; 0" or "!= SUCCESS".
    /// </summary>
    internal class Constants
    {
        public const int SUCCESS = 0;
        public const int FAIL = -1;
        public const int CLEAR_FAIL = -2;
    }

    /// <summary>
    /// TRUE and FALSE are the values CheckDriverValid returns (1 for the driver in use, 0
    /// otherwise); SUCCESS is the 0 that the register and GPIO calls return when they work.
    /// </summary>
    internal class TGConstants
    {
        public const int SUCCESS = 0;
        public const int TRUE = 1;
        public const int FALSE = 0;
    }
}
