// Stand-in for the Lawicel CANUSB driver (canusbdrv.dll with its .NET declarations, Lawicel.CANUSB).
// No CANUSB adapter is attached here, so none is found. Adapters can be attached for a run or a
// test: the environment variable CANUSB_STANDIN_ADAPTERS (serial numbers separated by ';') fills
// Adapters at start, or a test fills it. An attached adapter is a bus of its own that carries each
// frame written on it back to the receive callback set for it; Written records every frame written
// and Opened the bit rate each adapter was last opened with. Only the members the callers use are
// present.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lawicel
{
    public static class CANUSB
    {
        public struct CANMsg
        {
            public uint id;
            public uint timestamp;
            public byte len;
            public ulong data;
        }

        public struct CANMsgCallback
        {
            public uint id;
            public uint timestamp;
            public byte len;
            public ulong data;
        }

        public delegate void CANMsgCallbackDef(ref CANMsgCallback msg);

        /// <summary>Serial numbers of the attached adapters.</summary>
        public static List<string> Adapters { get; } = (Environment.GetEnvironmentVariable("CANUSB_STANDIN_ADAPTERS") ?? "")
            .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();

        /// <summary>Every frame written, with the serial number of its adapter.</summary>
        public static List<KeyValuePair<string, CANMsg>> Written { get; } = new List<KeyValuePair<string, CANMsg>>();

        /// <summary>Bit rate text (kbit/s) each adapter was last opened with.</summary>
        public static Dictionary<string, string> Opened { get; } = new Dictionary<string, string>();

        private static readonly Dictionary<uint, string> handles = new Dictionary<uint, string>();
        private static readonly Dictionary<uint, CANMsgCallbackDef> callbacks = new Dictionary<uint, CANMsgCallbackDef>();
        private static uint lastHandle;
        private static int nextAdapter;

        /// <summary>Returns the number of attached adapters and writes the first serial number.</summary>
        public static int canusb_getFirstAdapter(StringBuilder serial, int size)
        {
            lock (handles)
            {
                nextAdapter = 0;
                return canusb_getNextAdapter(serial, size) > 0 ? Adapters.Count : 0;
            }
        }

        public static int canusb_getNextAdapter(StringBuilder serial, int size)
        {
            lock (handles)
            {
                if (nextAdapter >= Adapters.Count)
                {
                    return -1;
                }
                serial.Append(Adapters[nextAdapter++]);
                return 1;
            }
        }

        /// <summary>Returns a handle above 0, or 0 when the adapter is not attached or already open.</summary>
        public static uint canusb_Open(string serial, string bitrate, uint acceptanceCode, uint acceptanceMask, uint flags)
        {
            lock (handles)
            {
                if (!Adapters.Contains(serial) || handles.ContainsValue(serial))
                {
                    return 0;
                }
                handles[++lastHandle] = serial;
                Opened[serial] = bitrate;
                return lastHandle;
            }
        }

        public static int canusb_setReceiveCallBack(uint handle, CANMsgCallbackDef callback)
        {
            lock (handles)
            {
                if (!handles.ContainsKey(handle))
                {
                    return -1;
                }
                callbacks[handle] = callback;
                return 1;
            }
        }

        /// <summary>Returns 1 when the frame was written, -1 for a handle that is not open.</summary>
        public static int canusb_Write(uint handle, ref CANMsg msg)
        {
            CANMsgCallbackDef callback;
            lock (handles)
            {
                if (!handles.ContainsKey(handle))
                {
                    return -1;
                }
                Written.Add(new KeyValuePair<string, CANMsg>(handles[handle], msg));
                callbacks.TryGetValue(handle, out callback);
            }

            var received = new CANMsgCallback { id = msg.id, timestamp = msg.timestamp, len = msg.len, data = msg.data };
            callback?.Invoke(ref received);
            return 1;
        }

        public static int canusb_Close(uint handle)
        {
            lock (handles)
            {
                if (!handles.Remove(handle))
                {
                    return -1;
                }
                callbacks.Remove(handle);
                return 1;
            }
        }
    }
}
