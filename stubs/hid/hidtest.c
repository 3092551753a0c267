/* Stand-in for the vendor's hidtest.dll, built as libhidtest.so off Windows: register, sensor
 * register, flash and result access on the device handed in by SetI2cIoHandle (see hiddev.h).
 * A flash write runs between UrFunc WRITE_S and WRITE_E with UrType FLASH: each Write256bData
 * programs up to 256 bytes of the data at its offset from page UrParam on; as in NOR flash,
 * programming only clears bits. Uploads of the other types (firmware, coefficients, tables) are
 * taken in and summed for their checksum. */
#include "hiddev.h"

#define UR_TYPE_FLASH 0x01
#define UR_FUNC_WRITE_S 0x01

static struct hid_device_ *io;

static unsigned char *flash_at(unsigned int offset)
{
    return offset < sizeof io->flash ? io->flash + offset : 0;
}

void SetI2cIoHandle(struct hid_device_ *i2c_io)
{
    io = i2c_io;
}

void WriteRegister(unsigned char bank, unsigned char addr, unsigned char data)
{
    if (io && io->is_open)
        io->registers[bank][addr] = data;
}

unsigned char ReadRegister(unsigned char bank, unsigned char addr)
{
    return io && io->is_open ? io->registers[bank][addr] : 0;
}

void EraseFlashFrom(unsigned short page, unsigned int size)
{
    unsigned int n, start = (unsigned int)page * HIDDEV_PAGE_SIZE;
    unsigned char *cell;

    for (n = 0; io && io->is_open && n < size && (cell = flash_at(start + n)); n++)
        *cell = 0xFF;
}

void WriteUrType(unsigned char t)
{
    if (io && io->is_open)
        io->ur_type = t;
}

void WriteUrFunc(unsigned char f)
{
    if (io && io->is_open)
        io->ur_func = f;
    if (io && io->is_open && f == UR_FUNC_WRITE_S)
        io->ur_sum = 0;
}

void WriteUrLength(unsigned int length)
{
    if (io && io->is_open)
        io->ur_length = length;
}

void WriteUrParam(unsigned short p)
{
    if (io && io->is_open)
        io->ur_param = p;
}

void Write256bData(const unsigned char *data, unsigned int datasize, unsigned int offset)
{
    unsigned int n, start;
    unsigned char *cell;

    if (!io || !io->is_open || io->ur_func != UR_FUNC_WRITE_S)
        return;
    if (io->ur_type != UR_TYPE_FLASH) {
        for (n = 0; n < 256 && offset + n < datasize; n++)
            io->ur_sum += data[offset + n];
        return;
    }
    start = (unsigned int)io->ur_param * HIDDEV_PAGE_SIZE + offset;
    for (n = 0; n < 256 && offset + n < datasize && (cell = flash_at(start + n)); n++)
        *cell &= data[offset + n];
}

/* Sum of the UrLength flash bytes from page UrParam on, or of the bytes of another upload, low
 * 16 bits. */
unsigned short ReadUrChecksum(void)
{
    unsigned int n, sum = 0, start;
    unsigned char *cell;

    if (!io || !io->is_open)
        return 0;
    if (io->ur_type != UR_TYPE_FLASH)
        return (unsigned short)io->ur_sum;
    start = (unsigned int)io->ur_param * HIDDEV_PAGE_SIZE;
    for (n = 0; n < io->ur_length && (cell = flash_at(start + n)); n++)
        sum += *cell;
    return (unsigned short)sum;
}

/* The function switch sets the chip's operating mode: the mode register, bank 0 0x10, that the
 * other bridges write directly. */
void WriteExtUrFuncSwitch(unsigned char val)
{
    if (io && io->is_open)
        io->registers[0][0x10] = val;
}

/* Sensor registers: a 16-bit address takes no bank; an 8-bit one is bank << 8 | address. Reads
 * give the value, writes 0; both give -1 with no open device. */
int WriteExtUrSensorReg16bit(unsigned short bank, unsigned short address, unsigned short val)
{
    if (!io || !io->is_open)
        return -1;
    io->sensor_registers[address] = val;
    return 0;
}

int ReadExtUrSensorReg16bit(unsigned short bank, unsigned short address)
{
    return io && io->is_open ? io->sensor_registers[address] : -1;
}

int WriteExtUrSensorReg8bit(unsigned char bank, unsigned char address, unsigned char val)
{
    if (!io || !io->is_open)
        return -1;
    io->sensor_registers[bank << 8 | address] = val;
    return 0;
}

int ReadExtUrSensorReg8bit(unsigned char bank, unsigned char address)
{
    return io && io->is_open ? io->sensor_registers[bank << 8 | address] & 0xFF : -1;
}

/* The description of the event's result (32 bytes, little-endian words: loop count, length,
 * packet size, format, T2..T5); 0, or -1 with no open device. */
int ReadExtUrOutputLength(unsigned char *buf, unsigned char isrtype)
{
    unsigned int n, words[8] = { 0, 0, 256 };

    if (!io || !io->is_open)
        return -1;
    words[0] = io->output_length != 0;
    words[1] = io->output_length;
    for (n = 0; n < 32; n++)
        buf[n] = (unsigned char)(words[n / 4] >> (8 * (n % 4)));
    return 0;
}

/* 256 bytes of the event's result from offset on (0 past its end); 0, or -1 with no open
 * device. */
int ReadExtUrOutputSRAM(unsigned char *buf, unsigned char isrtype, unsigned int offset)
{
    unsigned int n;

    if (!io || !io->is_open)
        return -1;
    for (n = 0; n < 256; n++)
        buf[n] = offset + n < io->output_length ? io->output[offset + n] : 0;
    return 0;
}
