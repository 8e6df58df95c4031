using System;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Reads the block descriptor's selector (sensorID) and the frame header at the start of a
    /// module port block: frame counter as 4 bytes, most significant first.
    /// </summary>
    public static class BlockDescriptor
    {
        /// <summary>
        /// Selector bit of module port blocks (the SMS debug data blocks carry 128).
        /// </summary>
        private const UInt32 ModulePortSelector = 0x80;

        public static bool IsModulePortSelector(UInt32 sensorID)
        {
            return (sensorID & ModulePortSelector) != 0;
        }

        /// <summary>
        /// Size of the descriptor as a recording stores it: Int64 timestamp, Int64 frequency,
        /// UInt32 block size, UInt32 sensor ID.
        /// </summary>
        public const int SizeOf = 24;

        /// <summary>
        /// Sensor blocks carry the sensor number in the low 7 bits of sensorID (0x80 marks module
        /// port blocks); laboratory and meta data carry their selector bits above the low byte.
        /// </summary>
        private const UInt32 SensorNumberMask = 0x7F;
        private const UInt32 AuxSelectorMask = 0xFFFFFF00;

        /// <summary>
        /// Module port blocks start with the debug port header (DEBUG_PORT_HEADER, 8 bytes):
        /// frame counter, flags, frame delay.
        /// </summary>
        private const int ModulePortHeaderSize = 8;

        /// <summary>
        /// Largest block a recording may hold (the replay's read buffer).
        /// </summary>
        private const UInt32 MaxBlockSize = 30 * 1024 * 1024;

        /// <summary>
        /// Cycle markers have frequency -1 and no data; the start marker carries the cycle's
        /// selector, the end marker selector 0.
        /// </summary>
        public static bool IsStartCycleBlock(_DATABLOCK_DESCRIPTOR d)
        {
            return d.timestamp_frequency == -1 && d.blocksize == 0 && d.sensorID != 0;
        }

        public static bool IsEndCycleBlock(_DATABLOCK_DESCRIPTOR d)
        {
            return d.timestamp_frequency == -1 && d.blocksize == 0 && d.sensorID == 0;
        }

        public static bool IsValidBlockDescriptor(_DATABLOCK_DESCRIPTOR d)
        {
            if (IsStartCycleBlock(d) || IsEndCycleBlock(d))
                return true;
            return d.timestamp_frequency >= 0 && d.blocksize > 0 && d.blocksize <= MaxBlockSize;
        }

        public static bool IsSensorBlock(_DATABLOCK_DESCRIPTOR d)
        {
            return (d.sensorID & AuxSelectorMask) == 0;
        }

        public static bool IsModulePortDescriptor(_DATABLOCK_DESCRIPTOR d)
        {
            return IsSensorBlock(d) && IsModulePortSelector(d.sensorID) && d.blocksize >= ModulePortHeaderSize;
        }

        public static UInt32 GetSensorID(_DATABLOCK_DESCRIPTOR d)
        {
            return d.sensorID & SensorNumberMask;
        }

        /// <summary>
        /// The bit a block sets in its cycle's selector: one of the low 8 bits per sensor number
        /// for sensor blocks, the sensorID itself for markers, laboratory and meta data.
        /// </summary>
        public static UInt32 GetSelector(_DATABLOCK_DESCRIPTOR d)
        {
            if (IsStartCycleBlock(d) || IsEndCycleBlock(d) || !IsSensorBlock(d))
                return d.sensorID;
            return 1u << (int)(GetSensorID(d) & 7);
        }

        /// <summary>
        /// Frame delay: byte 5 of the debug port header.
        /// </summary>
        public static byte getFrameDelay(ushort[] datablock)
        {
            return (byte)(datablock[2] >> 8);
        }

        public static byte getFrameDelay(DETECTION_INPUT di)
        {
            return getFrameDelay(di.u16_datablock);
        }

        public static UInt64 getFrameCounter(ushort[] datablock)
        {
            // Byte n of the block is the low (even n) or high (odd n) byte of word n / 2.
            UInt64 counter = 0;
            for (int n = 0; n < 4; n++)
            {
                counter = (counter << 8) | (UInt64)((datablock[n / 2] >> (8 * (n % 2))) & 0xFF);
            }
            return counter;
        }

        public static UInt64 getFrameCounter(DETECTION_INPUT di)
        {
            return getFrameCounter(di.u16_datablock);
        }

        /// <summary>
        /// The frame a module port block's data belongs to: its frame counter less its frame
        /// delay, on the counter's 32 bits.
        /// </summary>
        public static UInt64 getRefFrameCounter(DETECTION_INPUT di)
        {
            return (UInt32)(getFrameCounter(di) - getFrameDelay(di));
        }

        /// <summary>
        /// How many frames a lies after b (negative: before), on the counter's 32 bits, so the
        /// comparison holds across the wrap of the counter.
        /// </summary>
        public static int CompareFrameCounter(UInt64 a, UInt64 b)
        {
            return (int)(UInt32)(a - b);
        }
    }
}
