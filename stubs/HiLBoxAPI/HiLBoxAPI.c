/*
 * Stand-in for HiLBoxAPI.dll, the driver of the HiLBox (hardware-in-the-loop box), built as
 * libHiLBoxAPI.so for Mono. No box is found unless the environment variable HILBOX_STANDIN_BOX
 * names the one address that answers ("127.0.0.1:30"). That box sends every CAN frame written
 * on channel 1 or 2 back on the same channel, once the channel has a baud rate and after the
 * send delay; it has no radar data. Only the exports HW_HiLBox calls are present.
 */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <stdint.h>

#define QUEUE_SIZE 1024

typedef struct
{
    uint32_t TimeStampHigh;
    uint32_t TimeStampLow;
    int32_t CANNr;
    uint32_t TimeStamp;
    uint32_t Identifier;
    int32_t Length;
    uint8_t Data[8];
} HilBoxCANFrame;

typedef struct
{
    pthread_mutex_t lock;
    int connected;
    uint32_t canBaudrate[2];
    uint32_t sciBaudrate[2];
    uint32_t serialProtocol[2];
    uint32_t delayMs;
    uint64_t nextSendTime;
    HilBoxCANFrame frames[QUEUE_SIZE];
    uint64_t readyTime[QUEUE_SIZE];
    int head, count;
    char lastError[256];
} Box;

/* Monotonic host time in 100 ns steps (the clock of Mono's Stopwatch). */
static uint64_t now100ns(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint64_t)ts.tv_sec * 10000000u + (uint64_t)ts.tv_nsec / 100u;
}

static int fail(Box *box, int code, const char *text)
{
    snprintf(box->lastError, sizeof box->lastError, "%s", text);
    return code;
}

static int checkChannel(Box *box, uint32_t channel)
{
    if (!box->connected)
        return fail(box, -1, "Not connected to HiLBox");
    if (channel < 1 || channel > 2)
        return fail(box, -1, "Invalid channel");
    return 0;
}

void *DllGetObject(void)
{
    Box *box = calloc(1, sizeof(Box));
    if (box != NULL)
        pthread_mutex_init(&box->lock, NULL);
    return box;
}

int Connect(Box *box, const char *ipAddress, uint16_t port)
{
    char address[128];
    const char *attached = getenv("HILBOX_STANDIN_BOX");
    snprintf(address, sizeof address, "%s:%u", ipAddress ? ipAddress : "", port);
    pthread_mutex_lock(&box->lock);
    int result = 0;
    if (attached == NULL || strcmp(attached, address) != 0)
    {
        snprintf(box->lastError, sizeof box->lastError, "No HiLBox found at %s", address);
        result = -1;
    }
    else
    {
        box->connected = 1;
        box->head = box->count = 0;
        box->lastError[0] = 0;
    }
    pthread_mutex_unlock(&box->lock);
    return result;
}

int Disconnect(Box *box)
{
    pthread_mutex_lock(&box->lock);
    box->connected = 0;
    pthread_mutex_unlock(&box->lock);
    return 0;
}

int GetConnectionState(Box *box)
{
    return box->connected ? 0 : 1;
}

int StartDataAquisition(Box *box)
{
    pthread_mutex_lock(&box->lock);
    int result = box->connected ? 0 : fail(box, -1, "Not connected to HiLBox");
    pthread_mutex_unlock(&box->lock);
    return result;
}

int StopDataAquisition(Box *box)
{
    return StartDataAquisition(box);
}

int GetLastErrorString(Box *box, const char **text)
{
    *text = box->lastError;
    return 1;
}

int SetCANBaudrate(Box *box, uint32_t channel, uint32_t baudrate)
{
    pthread_mutex_lock(&box->lock);
    int result = checkChannel(box, channel);
    if (result == 0)
        box->canBaudrate[channel - 1] = baudrate;
    pthread_mutex_unlock(&box->lock);
    return result;
}

int SetSCIBaudrate(Box *box, uint32_t channel, uint32_t baudrate)
{
    pthread_mutex_lock(&box->lock);
    int result = checkChannel(box, channel);
    if (result == 0)
        box->sciBaudrate[channel - 1] = baudrate;
    pthread_mutex_unlock(&box->lock);
    return result;
}

int SetSerialProtocolEx(Box *box, uint32_t channel, uint32_t protocol)
{
    pthread_mutex_lock(&box->lock);
    int result = checkChannel(box, channel);
    if (result == 0)
        box->serialProtocol[channel - 1] = protocol;
    pthread_mutex_unlock(&box->lock);
    return result;
}

int SendDelay(Box *box, uint32_t delayMs)
{
    pthread_mutex_lock(&box->lock);
    int result = box->connected ? 0 : fail(box, -1, "Not connected to HiLBox");
    if (result == 0)
        box->delayMs = delayMs;
    pthread_mutex_unlock(&box->lock);
    return result;
}

int SendCANDataFrame(Box *box, uint32_t timestamp, uint32_t can, uint32_t ident, uint32_t length, const uint8_t *data)
{
    pthread_mutex_lock(&box->lock);
    int result = checkChannel(box, can);
    if (result == 0 && box->canBaudrate[can - 1] == 0)
        result = fail(box, -1, "CAN channel has no baud rate");
    if (result == 0 && length > 8)
        result = fail(box, -1, "Invalid data length");
    if (result == 0 && box->count == QUEUE_SIZE)
        result = fail(box, -1, "Send queue full");
    if (result == 0)
    {
        /* The frame leaves the box the set delay after the one before it. */
        uint64_t now = now100ns();
        uint64_t sendTime = box->nextSendTime > now ? box->nextSendTime : now;
        box->nextSendTime = sendTime + (uint64_t)box->delayMs * 10000u;
        int slot = (box->head + box->count) % QUEUE_SIZE;
        HilBoxCANFrame *frame = &box->frames[slot];
        memset(frame, 0, sizeof *frame);
        frame->TimeStampHigh = (uint32_t)(sendTime >> 32);
        frame->TimeStampLow = (uint32_t)sendTime;
        frame->CANNr = (int32_t)can - 1;
        frame->TimeStamp = timestamp;
        frame->Identifier = ident;
        frame->Length = (int32_t)length;
        if (data != NULL)
            memcpy(frame->Data, data, length);
        box->readyTime[slot] = sendTime;
        box->count++;
    }
    pthread_mutex_unlock(&box->lock);
    return result;
}

int GetCANData(Box *box, HilBoxCANFrame *frame)
{
    pthread_mutex_lock(&box->lock);
    int result = 1;
    if (!box->connected)
        result = fail(box, -1, "Not connected to HiLBox");
    else if (box->count > 0 && box->readyTime[box->head] <= now100ns())
    {
        *frame = box->frames[box->head];
        box->head = (box->head + 1) % QUEUE_SIZE;
        box->count--;
        result = 0;
    }
    pthread_mutex_unlock(&box->lock);
    return result;
}

int GetUMRRData(Box *box, void *data, int offset, int size)
{
    /* No sensor is attached to the serial channels: there is never a data block. */
    return box->connected ? 1 : fail(box, -1, "Not connected to HiLBox");
}
