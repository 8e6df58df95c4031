/*
 * Stand-in for the UMRR processing library (the "DataBlock DLL" that DataPro_UMRR loads by the
 * name in its DataBlockDLL setting and binds with DataBlockAPI.LoadDll). Built as UMRRDataBlock.dll
 * (a shared library under that name). It does no radar processing. Only the exports DataBlockAPI
 * binds are present, and they do this:
 * - SetData/SetRawData keep what they are given in the data area of its type, GetData,
 *   GetProcessedData* read the areas back (zeros where nothing was written), GetDataEx gives zeros.
 * - ProcessData counts the cycle: the cycle count (GetCurrentCycleCount, the return of GetData) and
 *   the cycle info at the start of the detection output (OUTPUT_CYLCE_INFO.u32_Cycle_Count, mode
 *   0). It writes its processing log (DEBUG_BUFFER_PROCESSINGLOG at the start of the plot line
 *   output): one line per block handed in since the last cycle and one for the cycle.
 * - Bus messages handed in (SetCANData, SetSFData) come out unchanged after the next ProcessData
 *   (GetCANData, GetSFData); the debug outputs stay empty. At most 1000 messages wait each way.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { PlotLineData = 0, DetectionData = 1, DetectionInputData = 6, LaboratoryData = 9, SwPortData = 10, AREAS = 12 };

#define QUEUE_SIZE 1000
#define LOG_SIZE 127
#define DESCRIPTOR_SIZE 24

typedef struct
{
    uint32_t u32_datal;
    uint32_t u32_datah;
    uint16_t u16_identifier;
    uint16_t u16_status;
    uint16_t u16_len;
    uint16_t u16_can;
    uint64_t u64_can_time;
    int64_t i64_host_time;
} UMRR_CAN_DATA;

#pragma pack(push, 1)
typedef struct
{
    uint16_t u16_rawdata_version;
    uint32_t u32_Selector;
    uint16_t u16_transfer_mode;
    uint32_t u32_buffer_size_PC;
    uint32_t u32_buffer_size_DSP;
    uint32_t u32_used_buffer_size;
    uint16_t u16_Nof_Chips;
    uint16_t u16_Nof_sensors;
    uint16_t u16_Mode;
    uint16_t u16_Sub_Mode;
    uint32_t u32_Cycle_Count;
} CYCLE_INFO_HEAD;
#pragma pack(pop)

typedef struct
{
    char ai8_text[255];
    int32_t e_notice_level;
} SINGLE_LOGMSG;

typedef struct
{
    SINGLE_LOGMSG as_logmsg[LOG_SIZE];
    uint32_t u32_nof_logmsgs;
} DEBUG_BUFFER_PROCESSINGLOG;

typedef struct
{
    UMRR_CAN_DATA can;
    int type;
    int subtype;
    uint8_t *payload;
} Message;

typedef struct
{
    Message items[QUEUE_SIZE];
    int head, count;
} Queue;

typedef struct
{
    uint8_t *area[AREAS];
    size_t areaSize[AREAS];
    uint32_t cycle;
    uint8_t descriptor[DESCRIPTOR_SIZE];
    int blocksThisCycle;
    int messagesThisCycle;
    DEBUG_BUFFER_PROCESSINGLOG log;
    Queue input, output;
} DataBlock;

static int ensureArea(DataBlock *db, int type, size_t size)
{
    if (type < 0 || type >= AREAS)
        return 0;
    if (db->areaSize[type] < size)
    {
        uint8_t *grown = realloc(db->area[type], size);
        if (!grown)
            return 0;
        memset(grown + db->areaSize[type], 0, size - db->areaSize[type]);
        db->area[type] = grown;
        db->areaSize[type] = size;
    }
    return 1;
}

static void readArea(DataBlock *db, int type, size_t offset, void *dst, size_t size)
{
    memset(dst, 0, size);
    if (type >= 0 && type < AREAS && offset < db->areaSize[type])
    {
        size_t n = db->areaSize[type] - offset;
        memcpy(dst, db->area[type] + offset, n < size ? n : size);
    }
}

static void addLog(DataBlock *db, int level, const char *text)
{
    if (db->log.u32_nof_logmsgs >= LOG_SIZE)
        return;
    SINGLE_LOGMSG *msg = &db->log.as_logmsg[db->log.u32_nof_logmsgs++];
    snprintf(msg->ai8_text, sizeof(msg->ai8_text), "%s", text);
    msg->e_notice_level = level;
}

static int push(Queue *q, const UMRR_CAN_DATA *can, int type, int subtype, const void *payload)
{
    if (q->count >= QUEUE_SIZE)
        return -1;
    Message *m = &q->items[(q->head + q->count) % QUEUE_SIZE];
    m->can = *can;
    m->type = type;
    m->subtype = subtype;
    m->payload = NULL;
    if (payload && can->u16_len > 0)
    {
        m->payload = malloc(can->u16_len);
        if (!m->payload)
            return -1;
        memcpy(m->payload, payload, can->u16_len);
    }
    q->count++;
    return 0;
}

static void drop(Queue *q)
{
    free(q->items[q->head].payload);
    q->head = (q->head + 1) % QUEUE_SIZE;
    q->count--;
}

void *DllGetObject(void)
{
    return calloc(1, sizeof(DataBlock));
}

void DllDeleteObject(void *p)
{
    DataBlock *db = p;
    for (int i = 0; i < AREAS; i++)
        free(db->area[i]);
    while (db->input.count)
        drop(&db->input);
    while (db->output.count)
        drop(&db->output);
    free(db);
}

void InitTracking(void *p)
{
    (void)p;
}

int SetupProcessing(void *p, void *setup, int size)
{
    (void)p; (void)setup; (void)size;
    return 0;
}

int GetCurrentCycleCount(void *p)
{
    return (int)((DataBlock *)p)->cycle;
}

int SetData(void *p, const void *data, int type, int offset, int size)
{
    DataBlock *db = p;
    if (offset < 0 || size < 0 || !ensureArea(db, type, (size_t)offset + size))
        return -1;
    memcpy(db->area[type] + offset, data, size);
    if (offset == 0 && size == DESCRIPTOR_SIZE)
        memcpy(db->descriptor, data, DESCRIPTOR_SIZE);
    if (offset == DESCRIPTOR_SIZE && (type == DetectionInputData || type == LaboratoryData || type == SwPortData))
    {
        /* the payload after a block descriptor: the block is complete */
        int64_t timestamp;
        uint32_t sensorID;
        char text[255];
        memcpy(&timestamp, db->descriptor, 8);
        memcpy(&sensorID, db->descriptor + 20, 4);
        snprintf(text, sizeof(text), "block sensor 0x%X, %d bytes, time %lld", sensorID, size, (long long)timestamp);
        addLog(db, 1, text);
        db->blocksThisCycle++;
    }
    return 0;
}

int SetRawData(void *p, const void *data, int size)
{
    return SetData(p, data, DetectionInputData, 0, size);
}

int GetData(void *p, void *dst, int type, int offset, int size)
{
    DataBlock *db = p;
    if (offset < 0 || size < 0)
        return -1;
    readArea(db, type, (size_t)offset, dst, (size_t)size);
    return (int)db->cycle;
}

int GetDataEx(void *p, void *dst, int type, int structureID, int *indices, int indicesCount, int valuesCount, int bytesCount)
{
    (void)p; (void)type; (void)structureID; (void)indices; (void)indicesCount; (void)valuesCount;
    memset(dst, 0, bytesCount);
    return 0;
}

int ProcessData(void *p, int operationMode)
{
    DataBlock *db = p;
    char text[255];
    CYCLE_INFO_HEAD head;
    db->cycle++;
    if (!ensureArea(db, DetectionData, sizeof(head)) || !ensureArea(db, PlotLineData, sizeof(db->log)))
        return -1;
    memcpy(&head, db->area[DetectionData], sizeof(head));
    head.u16_Mode = 0;
    head.u32_Cycle_Count = db->cycle;
    memcpy(db->area[DetectionData], &head, sizeof(head));

    db->messagesThisCycle = 0;
    while (db->input.count && db->output.count < QUEUE_SIZE)
    {
        Message *m = &db->input.items[db->input.head];
        db->output.items[(db->output.head + db->output.count++) % QUEUE_SIZE] = *m;
        m->payload = NULL;
        db->input.head = (db->input.head + 1) % QUEUE_SIZE;
        db->input.count--;
        db->messagesThisCycle++;
    }
    snprintf(text, sizeof(text), "cycle %u, trigger mode %d: %d block(s), %d bus message(s), no processing",
             db->cycle, operationMode, db->blocksThisCycle, db->messagesThisCycle);
    addLog(db, 1, text);
    memcpy(db->area[PlotLineData], &db->log, sizeof(db->log));
    memset(&db->log, 0, sizeof(db->log));
    db->blocksThisCycle = 0;
    return 0;
}

static int getOutput(DataBlock *db, int type, void *dst, int size)
{
    if (dst && size > 0)
        readArea(db, type, 0, dst, (size_t)size);
    return 0;
}

int GetProcessedData(void *p, void *dst, int size) { return getOutput(p, DetectionData, dst, size); }
int GetProcessedDataPLL(void *p, void *dst, int size) { return getOutput(p, 3, dst, size); }
int GetProcessedDataTracking(void *p, void *dst, int size) { return getOutput(p, 2, dst, size); }
int GetProcessedDataPlotLines(void *p, void *dst, int size) { return getOutput(p, PlotLineData, dst, size); }

int SetCANData(void *p, const UMRR_CAN_DATA *can)
{
    return push(&((DataBlock *)p)->input, can, 0, 0, NULL);
}

int SetSFData(void *p, const UMRR_CAN_DATA *can, int type, int subtype, const void *payload)
{
    return push(&((DataBlock *)p)->input, can, type, subtype, payload);
}

int GetCANData(void *p, UMRR_CAN_DATA *can)
{
    DataBlock *db = p;
    while (db->output.count && db->output.items[db->output.head].type != 0)
        drop(&db->output); /* not a classic CAN message: this interface cannot carry it */
    if (!db->output.count)
        return -1;
    *can = db->output.items[db->output.head].can;
    drop(&db->output);
    return 0;
}

int GetCANData_debug(void *p, UMRR_CAN_DATA *can)
{
    (void)p; (void)can;
    return -1;
}

int GetSFData(void *p, UMRR_CAN_DATA *can, int *type, int *subtype, void *payload, int payloadSize)
{
    DataBlock *db = p;
    if (!db->output.count)
        return -1;
    Message *m = &db->output.items[db->output.head];
    *can = m->can;
    *type = m->type;
    *subtype = m->subtype;
    if (m->payload)
    {
        if (m->can.u16_len > payloadSize)
            return -2;
        memcpy(payload, m->payload, m->can.u16_len);
    }
    drop(&db->output);
    return 0;
}

int GetSFData_debug(void *p, UMRR_CAN_DATA *can, int *type, int *subtype, void *payload, int payloadSize)
{
    (void)p; (void)can; (void)type; (void)subtype; (void)payload; (void)payloadSize;
    return -1;
}
