/* Stand-in for hidapi.dll (with the vendor's hid_open_usage), built as libhidapi.so off Windows.
 * One device answers, HIDDEV_VID:HIDDEV_PID; it stays in memory for the life of the process, its
 * ID registers (bank 0, 0x00 low and 0x01 high) hold the product ID and its flash starts erased. */
#include <string.h>
#include "hiddev.h"

static struct hid_device_ board;
static int powered;

int hid_init(void)
{
    if (!powered) {
        memset(board.flash, 0xFF, sizeof board.flash);
        board.registers[0][0x00] = HIDDEV_PID & 0xFF;
        board.registers[0][0x01] = HIDDEV_PID >> 8;
        powered = 1;
    }
    return 0;
}

int hid_exit(void)
{
    return 0;
}

struct hid_device_ *hid_open_usage(unsigned short vendor_id, unsigned short product_id,
                                   unsigned short usage_page, unsigned short usage)
{
    if (!powered || vendor_id != HIDDEV_VID || product_id != HIDDEV_PID)
        return NULL;
    board.is_open = 1;
    return &board;
}

int hid_close(struct hid_device_ *device)
{
    if (device)
        device->is_open = 0;
    return 0;
}
