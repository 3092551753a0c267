/* Stand-in for the HID-I2C touch controller that 003 (DeviceHelper, through EVRAVIOLib) reaches
 * by hidapi.dll and the vendor hidtest.dll. No device is here: this is the one board both
 * stand-in libraries share, kept in memory. hidapi.c opens it; hidtest.c works on the handle. */
#ifndef HIDDEV_H
#define HIDDEV_H

#define HIDDEV_VID 0x093A
#define HIDDEV_PID 0x7685
#define HIDDEV_PAGE_SIZE 2048
#define HIDDEV_PAGES 8192
#define HIDDEV_OUTPUT_SIZE 0x10000

struct hid_device_ {
    int is_open;
    unsigned char registers[256][256];                       /* [bank][address] */
    unsigned char flash[HIDDEV_PAGES * HIDDEV_PAGE_SIZE];
    unsigned char ur_type, ur_func;                          /* Ur transfer registers */
    unsigned int ur_length;
    unsigned short ur_param;                                 /* start page of a flash write */
    unsigned int ur_sum;                                     /* bytes of other uploads, summed */
    unsigned short sensor_registers[0x10000];                /* the image sensor behind the chip */
    unsigned char output[HIDDEV_OUTPUT_SIZE];                /* result SRAM of the chip's events */
    unsigned int output_length;                              /* no firmware runs here: stays 0 */
};

#endif
