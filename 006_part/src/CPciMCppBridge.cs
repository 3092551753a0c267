/*
 * Connects managed callers to an unmanaged imaging device layer through raw pointers held in
 * fields. Each PCI_LibUSB_Open overload fills any missing settings with fixed defaults and
 * forwards to the full ten-argument PCI_LibUSB_Open_NoSensorReset. On platform 1, a successful
 * open is then followed by FX3_SetSpiMode, and that call's code becomes the result. The open chain
 * treats a return of zero as success. The constructor stores the controller pointer first, and
 * Dispose or Cleanup later ends the object's life through ReleaseResources.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace lanberen {
public partial class CPciMCppBridge : IDisposable
{
private unsafe HINSTANCE__* m_hEVRAVIO_PCI;                                  // 模块句柄
private unsafe _tasSPCI_OPEN_EX* m_psPCI_Open_Ex;                      // 扩展打开参数指针
private unsafe CPlatformConsoleDlg* m_pPlatformConsoleDlg;              // 平台UI对话框指针
private unsafe IPlatformCtrl* m_pPlatformCtrl;                          // 平台控制器指针
private int m_bCreateInstance;                                             // 实例创建标志
private Guid m_gPlatformGuid;                                             // 平台设备标识符
private Guid m_gDeviceGuid;                                               // 设备标识符
private uint m_ui32ImageWidth;                                            // 图像宽度
private uint m_ui32ImageHeight;                                           // 图像高度
private uint m_ui32ImageDataSize;                                         // 图像数据大小
private uint m_ui32BitsPerPixel;                                         // 每像素位数
private int bBackupRegisterSettings;                                     // 寄存器备份标志
private int bRestoreRegisterSettings;                                    // 寄存器恢复标志

/// <summary>
/// Per-device parameter blocks kept as raw pointers; the constructor does not set them, so they
/// hold their default null until assigned.
/// </summary>
private unsafe _tagSCypressEZUSBFX2Parameters* m_psCypressEZUSBFX2Parameters;
private unsafe _tagSDCUCParameters* m_psDCUCParameters;
private unsafe _tagSMouseParameters* m_psMouseParameters;
private unsafe _tagSNIIMAQ1424Parameters* m_psNIIMAQ1424Parameters;
private unsafe _tagSOPDIParameters* m_psOPDIParameters;
private unsafe _tagSPAP7501Parameters* m_psPAP7501Parameters;
private unsafe _tagSPAP7601Parameters* m_psPAP7601Parameters;
private unsafe _tagSSerialPortParameters* m_psSerialPortParameters;
private int m_bIsConstructSuccess;                                       // 构造成功标志

    /// <summary>
    /// Casts the IntPtr to IPlatformCtrl* without a null check, so a zero handle is stored as a
    /// null pointer. The dialog pointer starts null and the construct-success flag is set to 1
    /// unconditionally.
    /// </summary>
    public unsafe CPciMCppBridge(IntPtr pPlatformCtrl)
    {
        m_pPlatformConsoleDlg = null;
        m_pPlatformCtrl = null;
        m_bCreateInstance = 0;
        m_pPlatformCtrl = (IPlatformCtrl*)(void*)pPlatformCtrl;
        m_bIsConstructSuccess = 1;
    }
    /// <summary>
    /// Runs the same release path as Dispose.
    /// </summary>
    void Cleanup()
    {
        ReleaseResources();
    }
    /// <summary>
    /// Forwards every setting, including the firmware size-check flag. Only on platform 1, and only
    /// when the open returned 0, does it apply spi_mode_D0, whose code then replaces the open's.
    /// Example: the open returns 0 on platform 1 and SetSpiMode returns 5, so the caller sees 5.
    /// </summary>
    public uint PCI_LibUSB_Open(Guid guid, uint ui32ImageWidth, uint ui32ImageHeight, uint ui32BitsPerPixel, uint platform, uint gpif_width_D8, uint spi_mode_D0, uint image_pack_num_D1, [MarshalAs(UnmanagedType.U1)] bool bHVsync_ActiveLow_DF, [MarshalAs(UnmanagedType.U1)] bool bFwCheckSize_DT)
    {
        uint errorCode;
        errorCode = PCI_LibUSB_Open_NoSensorReset(guid, ui32ImageWidth, ui32ImageHeight, ui32BitsPerPixel, platform, gpif_width_D8, spi_mode_D0, image_pack_num_D1, bHVsync_ActiveLow_DF, bFwCheckSize_DT);
        if (errorCode == 0 && platform == 1)
            errorCode = FX3_SetSpiMode(spi_mode_D0);
        return errorCode;
    }
    /// <summary>
    /// Same as the full form, with the firmware size check fixed to true.
    /// </summary>
    public uint PCI_LibUSB_Open(Guid guid, uint ui32ImageWidth, uint ui32ImageHeight, uint ui32BitsPerPixel, uint platform, uint gpif_width, uint spi_mode, uint image_pack_num, [MarshalAs(UnmanagedType.U1)] bool bHVsync_ActiveLow)
    {
        uint errorCode;
        errorCode = PCI_LibUSB_Open_NoSensorReset(guid, ui32ImageWidth, ui32ImageHeight, ui32BitsPerPixel, platform, gpif_width, spi_mode, image_pack_num, bHVsync_ActiveLow, true);
        if (errorCode == 0 && platform == 1)
            errorCode = FX3_SetSpiMode(spi_mode);
        return errorCode;
    }
    /// <summary>
    /// Also defaults hvsync active-low to false.
    /// </summary>
    public uint PCI_LibUSB_Open(Guid guid, uint ui32ImageWidth, uint ui32ImageHeight, uint ui32BitsPerPixel, uint platform, uint gpif_width, uint spi_mode, uint image_pack_num)
    {
        uint errorCode;
        errorCode = PCI_LibUSB_Open_NoSensorReset(guid, ui32ImageWidth, ui32ImageHeight, ui32BitsPerPixel, platform, gpif_width, spi_mode, image_pack_num, false, true);
        if (errorCode == 0 && platform == 1)
            errorCode = FX3_SetSpiMode(spi_mode);
        return errorCode;
    }
    /// <summary>
    /// Also defaults the image pack count to 1.
    /// </summary>
    public uint PCI_LibUSB_Open(Guid guid, uint ui32ImageWidth, uint ui32ImageHeight, uint ui32BitsPerPixel, uint platform, uint gpif_width, uint spi_mode)
    {
        uint errorCode;
        errorCode = PCI_LibUSB_Open_NoSensorReset(guid, ui32ImageWidth, ui32ImageHeight, ui32BitsPerPixel, platform, gpif_width, spi_mode, 1, false, true);
        if (errorCode == 0 && platform == 1)
            errorCode = FX3_SetSpiMode(spi_mode);
        return errorCode;
    }
    /// <summary>
    /// SPI mode defaults to 0, both for the open and for the follow-up FX3_SetSpiMode call.
    /// </summary>
    public uint PCI_LibUSB_Open(Guid guid, uint ui32ImageWidth, uint ui32ImageHeight, uint ui32BitsPerPixel, uint platform, uint gpif_width)
    {
        uint errorCode;
        errorCode = PCI_LibUSB_Open_NoSensorReset(guid, ui32ImageWidth, ui32ImageHeight, ui32BitsPerPixel, platform, gpif_width, 0, 1, false, true);
        if (errorCode == 0 && platform == 1)
            errorCode = FX3_SetSpiMode(0);
        return errorCode;
    }
    /// <summary>
    /// Shortest form: gpif width 8, SPI mode 0, pack count 1, hvsync false, size check true.
    /// Example: (guid, 640, 480, 8, 1) opens with those defaults and then sets SPI mode 0 because
    /// platform is 1. With platform 0, the open's result is returned directly.
    /// </summary>
    public uint PCI_LibUSB_Open(Guid guid, uint ui32ImageWidth, uint ui32ImageHeight, uint ui32BitsPerPixel, uint platform)
    {
        uint errorCode;
        errorCode = PCI_LibUSB_Open_NoSensorReset(guid, ui32ImageWidth, ui32ImageHeight, ui32BitsPerPixel, platform, 8, 0, 1, false, true);
        if (errorCode == 0 && platform == 1)
            errorCode = FX3_SetSpiMode(0);
        return errorCode;
    }

    /// <summary>
    /// The NoSensorReset overloads apply the same defaults as the Open family but never call
    /// FX3_SetSpiMode, so the SPI mode reaches only the open itself.
    /// </summary>
    public uint PCI_LibUSB_Open_NoSensorReset(Guid guid, uint ui32ImageWidth, uint ui32ImageHeight, uint ui32BitsPerPixel, uint platform, uint gpif_width, uint spi_mode, uint image_pack_num, [MarshalAs(UnmanagedType.U1)] bool bHVsync_ActiveLow)
    {
        return PCI_LibUSB_Open_NoSensorReset(guid, ui32ImageWidth, ui32ImageHeight, ui32BitsPerPixel, platform, gpif_width, spi_mode, image_pack_num, bHVsync_ActiveLow, true);
    }
    public uint PCI_LibUSB_Open_NoSensorReset(Guid guid, uint ui32ImageWidth, uint ui32ImageHeight, uint ui32BitsPerPixel, uint platform, uint gpif_width, uint spi_mode, uint image_pack_num)
    {
        return PCI_LibUSB_Open_NoSensorReset(guid, ui32ImageWidth, ui32ImageHeight, ui32BitsPerPixel, platform, gpif_width, spi_mode, image_pack_num, false, true);
    }
    public uint PCI_LibUSB_Open_NoSensorReset(Guid guid, uint ui32ImageWidth, uint ui32ImageHeight, uint ui32BitsPerPixel, uint platform, uint gpif_width, uint spi_mode)
    {
        return PCI_LibUSB_Open_NoSensorReset(guid, ui32ImageWidth, ui32ImageHeight, ui32BitsPerPixel, platform, gpif_width, spi_mode, 1, false, true);
    }
    public uint PCI_LibUSB_Open_NoSensorReset(Guid guid, uint ui32ImageWidth, uint ui32ImageHeight, uint ui32BitsPerPixel, uint platform, uint gpif_width)
    {
        return PCI_LibUSB_Open_NoSensorReset(guid, ui32ImageWidth, ui32ImageHeight, ui32BitsPerPixel, platform, gpif_width, 0, 1, false, true);
    }
    public uint PCI_LibUSB_Open_NoSensorReset(Guid guid, uint ui32ImageWidth, uint ui32ImageHeight, uint ui32BitsPerPixel, uint platform)
    {
        return PCI_LibUSB_Open_NoSensorReset(guid, ui32ImageWidth, ui32ImageHeight, ui32BitsPerPixel, platform, 8, 0, 1, false, true);
    }
    /// <summary>
    /// Closes through PCI_Close and returns its code unchanged.
    /// </summary>
    public uint PenMouse_Close()
    {
        return PCI_Close();
    }
    /// <summary>
    /// Returns 0 only when both FX3_SetGpif and FX3_SetSpiMode return 0, and 1 otherwise. The SPI
    /// mode is not set at all when the GPIF step fails.
    /// </summary>
    public uint FX3_SetGpif16BitAndSpiMode(uint ui32ImageWidth, uint ui32ImageHeight, uint ui32BitsPerPixel, uint ui32GpifWidth, uint ui32SPIMode, uint ui32ImagePackNum, [MarshalAs(UnmanagedType.U1)] bool hvsync_activelow, [MarshalAs(UnmanagedType.U1)] bool fwCheckSize)
    {
        uint S_OK;
        S_OK = 1;
        if (FX3_SetGpif(ui32ImageWidth, ui32ImageHeight, ui32BitsPerPixel, ui32GpifWidth, ui32ImagePackNum, hvsync_activelow, fwCheckSize) == 0)
        {
            // Maps a nonzero SPI result to 1 and zero to 0; ANDed with the starting 1, this gives
            // the SPI outcome. Example: SetSpiMode returns 7, so 1 & 1 = 1; it returns 0, so 1 & 0
            // = 0.
            S_OK = S_OK & (FX3_SetSpiMode(ui32SPIMode) != 0 ? 1u : 0);
        }
        return S_OK;
    }
    public uint ReadRegisterPCIe(uint ui32Address, ref uint ui32Data)
    {
        return 1;
    }
    /// <summary>
    /// Only stores the two GUIDs; nothing is opened or checked here.
    /// </summary>
    public void SetPlatformDeviceGUID(Guid platformGuid, Guid deviceGuid)
    {
        m_gPlatformGuid = platformGuid;
        m_gDeviceGuid = deviceGuid;
    }
    /// <summary>
    /// Both branches call ReleaseResources, so the disposing flag does not change what is released.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            ReleaseResources();
        }
        else
        {
            ReleaseResources();
        }
    }
    public void Dispose()
    {
        // Tells the runtime not to finalize this object after the explicit release.
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
}
