/* Stand-in: the DeVaSys usbi2cio driver, in place of the driver and its two USB-I2C adapters.
 * Each adapter masters a simulated bus of its own: 256-byte memories at 0xA0, 0xA2 ... 0xAE and
 * the SMBus block bridge at 0xF0. Built with gcc by the project's own build. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define ADAPTERS 2
#define MEMORIES 8
#define BRIDGE 0xF0

#pragma pack(push, 1)
typedef struct {
    uint8_t TransType;
    uint8_t SecondLevelDevAddr;
    uint16_t MemoryAddr;
    uint16_t Count;
    uint8_t Data[256];
} I2C_TRANS;
#pragma pack(pop)

typedef struct {
    uint8_t memory[MEMORIES][256];
    uint8_t pointer[MEMORIES];
    int bridgeArmed;
    uint8_t bridgeTarget;
    uint8_t bridgeOffset;
    uint32_t ioConfig;
    char debug[16];
} Adapter;

static Adapter adapters[ADAPTERS];

static Adapter *Get(void *handle)
{
    Adapter *adapter = (Adapter *)handle;
    return adapter >= adapters && adapter < adapters + ADAPTERS ? adapter : NULL;
}

static int Memory(uint8_t address)
{
    address &= 0xFE;
    return address >= 0xA0 && address <= 0xAE ? (address - 0xA0) / 2 : -1;
}

/* Returns 0 when no device acknowledges the address. */
static int BusWrite(Adapter *adapter, uint8_t address, const uint8_t *data, int count)
{
    int m = Memory(address), i;
    if (m >= 0) {
        if (count > 0)
            adapter->pointer[m] = data[0];
        for (i = 1; i < count; i++)
            adapter->memory[m][adapter->pointer[m]++] = data[i];
        return 1;
    }
    if ((address & 0xFE) != BRIDGE)
        return 0;
    if (count >= 3 && !(data[0] & 1)) {
        uint8_t forward[256];
        int size = data[1] < count - 3 ? data[1] : count - 3;
        forward[0] = data[2];
        memcpy(forward + 1, data + 3, size);
        BusWrite(adapter, data[0], forward, size + 1);
    } else if (count >= 3) {
        adapter->bridgeArmed = 1;
        adapter->bridgeTarget = data[0];
        adapter->bridgeOffset = data[2];
    }
    return 1;
}

/* Returns 0 when no device acknowledges the address. */
static int BusRead(Adapter *adapter, uint8_t address, uint8_t *data, int count)
{
    int m = Memory(address), i;
    if (m >= 0) {
        for (i = 0; i < count; i++)
            data[i] = adapter->memory[m][adapter->pointer[m]++];
        return 1;
    }
    if ((address & 0xFE) != BRIDGE)
        return 0;
    memset(data, 0, count);
    if (adapter->bridgeArmed && count > 0) {
        adapter->bridgeArmed = 0;
        data[0] = (uint8_t)(count - 1);
        if (BusWrite(adapter, adapter->bridgeTarget, &adapter->bridgeOffset, 1))
            BusRead(adapter, adapter->bridgeTarget, data + 1, count - 1);
    }
    return 1;
}

uint64_t DAPI_GetDriverVersion(void)
{
    return 0x0001000000000000ULL;
}

unsigned char DAPI_GetDeviceCount(const char *deviceName)
{
    return ADAPTERS;
}

/* An instance number with no adapter gives a handle that DAPI_DetectDevice rejects. */
void *DAPI_OpenDeviceInstance(const char *deviceName, int instance)
{
    return instance >= 0 && instance < ADAPTERS ? (void *)&adapters[instance] : (void *)-1;
}

void DAPI_CloseDeviceInstance(void *handle)
{
}

int DAPI_DetectDevice(void *handle)
{
    return Get(handle) != NULL;
}

int DAPI_GetSerialId(void *handle, char *serialId)
{
    Adapter *adapter = Get(handle);
    if (adapter == NULL)
        return 0;
    sprintf(serialId, "SIMDVS%04d", (int)(adapter - adapters) + 1);
    return 1;
}

/* Bits 16..19 give the adapter's IO address: 1 for the first, 2 for the second. */
int DAPI_ReadIoPorts(void *handle, int *data)
{
    Adapter *adapter = Get(handle);
    if (adapter == NULL)
        return 0;
    *data = (((int)(adapter - adapters) + 1) << 16) | 0x00FF;
    return 1;
}

unsigned char DAPI_ConfigIoPorts(void *handle, uint32_t configData)
{
    Adapter *adapter = Get(handle);
    if (adapter == NULL)
        return 0;
    adapter->ioConfig = configData;
    return 1;
}

unsigned char DAPI_GetIoConfig(void *handle, uint32_t *configData)
{
    Adapter *adapter = Get(handle);
    if (adapter == NULL)
        return 0;
    *configData = adapter->ioConfig;
    return 1;
}

/* Both transfers return the count moved, or -1 when the address is not acknowledged. */
static int Transfer(void *handle, I2C_TRANS *trans, int isRead)
{
    Adapter *adapter = Get(handle);
    int acked;
    if (adapter == NULL || trans->Count > sizeof trans->Data)
        return -1;
    acked = isRead ? BusRead(adapter, trans->SecondLevelDevAddr, trans->Data, trans->Count)
                   : BusWrite(adapter, trans->SecondLevelDevAddr, trans->Data, trans->Count);
    if (!acked) {
        snprintf(adapter->debug, sizeof adapter->debug, "NAK at 0x%02x", trans->SecondLevelDevAddr);
        return -1;
    }
    return trans->Count;
}

int DAPI_WriteI2c(void *handle, I2C_TRANS *trans)
{
    return Transfer(handle, trans, 0);
}

int DAPI_ReadI2c(void *handle, I2C_TRANS *trans)
{
    return Transfer(handle, trans, 1);
}

/* Gives the last error message, shorter than 16 characters; -1 when there is none. */
int DAPI_ReadDebugBuffer(char *debugMessage, void *handle, int maxBytes)
{
    Adapter *adapter = Get(handle);
    if (adapter == NULL || adapter->debug[0] == '\0')
        return -1;
    strcpy(debugMessage, adapter->debug);
    adapter->debug[0] = '\0';
    return (int)strlen(debugMessage);
}
