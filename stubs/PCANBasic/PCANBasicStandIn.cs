// Stand-in for Peak's PCAN-Basic driver (PCANBasic.dll with its .NET declarations, Peak.Can.Basic).
// No PCAN adapter is attached here, so no channel is available. Channels can be attached for a run
// or a test: the environment variable PCAN_STANDIN_CHANNELS (a number) sets AttachedChannels at
// start, or a test sets it; the attached channels are PCAN_USBBUS1 on, all FD capable. Each is a
// bus of its own that carries every frame written on it back to its receive queue and signals the
// channel's receive event (a .NET wait handle, since kernel32 events do not exist under Mono).
// Written records every frame written, Initialized the bit timing each channel was set up with.
// Only the members the callers use are present.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Peak.Can.Basic
{
    [Flags]
    public enum TPCANMessageType : byte
    {
        PCAN_MESSAGE_STANDARD = 0,
        PCAN_MESSAGE_RTR = 1,
        PCAN_MESSAGE_EXTENDED = 2,
        PCAN_MESSAGE_FD = 4,
        PCAN_MESSAGE_BRS = 8,
        PCAN_MESSAGE_ERRFRAME = 16
    }

    public enum TPCANStatus
    {
        PCAN_ERROR_OK,
        PCAN_ERROR_QRCVEMPTY,
        PCAN_ERROR_ILLHW,
        PCAN_ERROR_INITIALIZE
    }

    public enum TPCANParameter
    {
        PCAN_CHANNEL_CONDITION,
        PCAN_CHANNEL_FEATURES
    }

    public static class PCANBasic
    {
        public const ushort PCAN_USBBUS1 = 0x51;
        public const uint PCAN_CHANNEL_AVAILABLE = 1;
        public const uint FEATURE_FD_CAPABLE = 1;

        /// <summary>Number of attached PCAN-USB channels, PCAN_USBBUS1 on.</summary>
        public static int AttachedChannels = int.TryParse(Environment.GetEnvironmentVariable("PCAN_STANDIN_CHANNELS"), out int count) ? count : 0;

        /// <summary>Every frame written, with its channel; classic frames carry their length as DLC.</summary>
        public static List<KeyValuePair<ushort, TPCANMsgFD>> Written { get; } = new List<KeyValuePair<ushort, TPCANMsgFD>>();

        /// <summary>Bit timing each channel was last initialized with: "BTR0BTR1=0x...." or the FD bit rate string.</summary>
        public static Dictionary<ushort, string> Initialized { get; } = new Dictionary<ushort, string>();

        private static readonly Dictionary<ushort, Queue<TPCANMsgFD>> queues = new Dictionary<ushort, Queue<TPCANMsgFD>>();
        private static readonly Dictionary<ushort, EventWaitHandle> events = new Dictionary<ushort, EventWaitHandle>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        private static bool IsAttached(ushort channel) => channel >= PCAN_USBBUS1 && channel < PCAN_USBBUS1 + AttachedChannels;

        public static TPCANStatus GetValue(ushort channel, TPCANParameter parameter, out uint value)
        {
            value = 0;
            if (IsAttached(channel))
            {
                value = parameter == TPCANParameter.PCAN_CHANNEL_CONDITION ? PCAN_CHANNEL_AVAILABLE : FEATURE_FD_CAPABLE;
            }
            return TPCANStatus.PCAN_ERROR_OK;
        }

        public static TPCANStatus Initialize(ushort channel, ushort btr0Btr1)
        {
            return Open(channel, string.Format("BTR0BTR1=0x{0:X4}", btr0Btr1));
        }

        public static TPCANStatus InitializeFD(ushort channel, string bitrateFD)
        {
            return Open(channel, bitrateFD);
        }

        private static TPCANStatus Open(ushort channel, string timing)
        {
            lock (queues)
            {
                if (!IsAttached(channel))
                {
                    return TPCANStatus.PCAN_ERROR_ILLHW;
                }
                if (queues.ContainsKey(channel))
                {
                    return TPCANStatus.PCAN_ERROR_INITIALIZE;
                }
                queues[channel] = new Queue<TPCANMsgFD>();
                Initialized[channel] = timing;
                return TPCANStatus.PCAN_ERROR_OK;
            }
        }

        public static TPCANStatus Uninitialize(ushort channel)
        {
            lock (queues)
            {
                events.Remove(channel);
                return queues.Remove(channel) ? TPCANStatus.PCAN_ERROR_OK : TPCANStatus.PCAN_ERROR_INITIALIZE;
            }
        }

        /// <summary>The handle is set whenever a frame is queued on the channel.</summary>
        public static TPCANStatus SetReceiveEvent(ushort channel, EventWaitHandle receiveEvent)
        {
            lock (queues)
            {
                if (!queues.ContainsKey(channel))
                {
                    return TPCANStatus.PCAN_ERROR_INITIALIZE;
                }
                events[channel] = receiveEvent;
                return TPCANStatus.PCAN_ERROR_OK;
            }
        }

        public static TPCANStatus Write(ushort channel, ref TPCANMsg msg)
        {
            var frame = new TPCANMsgFD { ID = msg.ID, MSGTYPE = msg.MSGTYPE, DLC = msg.LEN, DATA = new byte[64] };
            Array.Copy(msg.DATA, frame.DATA, Math.Min(msg.DATA.Length, 8));
            return WriteFD(channel, ref frame);
        }

        public static TPCANStatus WriteFD(ushort channel, ref TPCANMsgFD msg)
        {
            lock (queues)
            {
                if (!queues.ContainsKey(channel))
                {
                    return TPCANStatus.PCAN_ERROR_INITIALIZE;
                }
                Written.Add(new KeyValuePair<ushort, TPCANMsgFD>(channel, msg));
                queues[channel].Enqueue(msg);
                if (events.TryGetValue(channel, out EventWaitHandle receiveEvent))
                {
                    receiveEvent.Set();
                }
                return TPCANStatus.PCAN_ERROR_OK;
            }
        }

        public static TPCANStatus Read(ushort channel, out TPCANMsg msg, out TPCANTimestamp timestamp)
        {
            msg = new TPCANMsg { DATA = new byte[8] };
            TPCANStatus status = ReadFD(channel, out TPCANMsgFD frame, out ulong micros);
            timestamp = new TPCANTimestamp { millis = (uint)(micros / 1000), micros = (ushort)(micros % 1000) };
            if (status == TPCANStatus.PCAN_ERROR_OK)
            {
                msg.ID = frame.ID;
                msg.MSGTYPE = frame.MSGTYPE;
                msg.LEN = Math.Min(frame.DLC, (byte)8);
                Array.Copy(frame.DATA, msg.DATA, 8);
            }
            return status;
        }

        /// <summary>The timestamp is in microseconds since the driver was loaded.</summary>
        public static TPCANStatus ReadFD(ushort channel, out TPCANMsgFD msg, out ulong timestamp)
        {
            msg = new TPCANMsgFD { DATA = new byte[64] };
            timestamp = (ulong)(clock.ElapsedTicks * 1000000 / Stopwatch.Frequency);
            lock (queues)
            {
                if (!queues.TryGetValue(channel, out Queue<TPCANMsgFD> queue))
                {
                    return TPCANStatus.PCAN_ERROR_INITIALIZE;
                }
                if (queue.Count == 0)
                {
                    return TPCANStatus.PCAN_ERROR_QRCVEMPTY;
                }
                msg = queue.Dequeue();
                return TPCANStatus.PCAN_ERROR_OK;
            }
        }
    }
}
