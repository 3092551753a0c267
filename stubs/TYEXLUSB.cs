// Stand-in for the board's USB definitions (TYEXLUSB) that the QSPI driver (004) names. The
// request codes are this stand-in's own; the bridge stand-in answers them. Compiled into lanberen.
namespace TYEXLUSB
{
    public enum USB_TRANSFER_DIRECTION : uint
    {
        HOST_TO_DEVICE = 0,
        DEVICE_TO_HOST = 1
    }

    public enum VEND_REQUEST : uint
    {
        VEND_REQUEST_QSPI_GET_USB_INFO = 0xA0,
        VEND_REQUEST_QSPI_GET_STATUS = 0xA1,
        VEND_REQUEST_QSPI_SET_PARAMETERS = 0xA2,
        VEND_REQUEST_SET_RESET_CONFIG = 0xA3,
        VEND_REQUEST_QSPI_INFO_REQ = 0xA4,
        VEND_REQUEST_I2C_WRITE = 0xA5
    }
}
