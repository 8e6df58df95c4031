/*
 * Assembles the frames of one multi-message channel definition into interpreted channels. Open
 * channels are keyed by bus number and device ID, so interleaved traffic from different devices
 * builds up separately. The start message closes any channel already open under its key and opens
 * a new one. Later matching frames are added to the open channel until it is complete, and then it
 * is finalized and returned. All access to the open-channel dictionary runs under one lock object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace SmartFrame.Basic.CANSpec
{
    [DebuggerDisplay("{Name}")]
    public class ChannelMask
    {
        /// <summary>
        /// Guards CurrentInterpretedChannel. FinalizeInterpretedChannel takes this lock again while
        /// Interprete already holds it, which works because C# locks are reentrant on the same
        /// thread.
        /// </summary>
        private object currentGate = new object();
        public int Key { get; private set; }
        public InterpretationTypes InterpretationType { get; set; }
        public string Name { get; set; }
        public string AliasName { get; set; }
        public List<MessageMask> Messages { get; set; }
        public MessageMask StartMessage { get; set; }
        public MessageMask EndMessage { get; set; }
        /// <summary>
        /// Maps a CAN ident to a device ID. A hit here replaces the frame's IDSrc as the device
        /// part of the channel key.
        /// </summary>
        public Dictionary<uint, ushort> IdentToIDLookup { get; set; }
        /// <summary>
        /// Holds at most one channel under construction per (CAN bus, device ID) key. An entry is
        /// added only when a start message arrives and removed only in FinalizeInterpretedChannel.
        /// </summary>
        private Dictionary<Tuple<int, ushort>, InterpretedChannel> CurrentInterpretedChannel { get; set; }
        public UsageType UsageType { get; set; }
        public int ExpectedSignalsPerTarget { get; set; }
        public ChannelTriggerMode TriggerMode { get; set; }

        public ChannelMask(int key)
        {
            this.Key = key;
            this.Messages = new List<MessageMask>();
            this.CurrentInterpretedChannel = new Dictionary<Tuple<int, ushort>, InterpretedChannel>();
            this.IdentToIDLookup = new Dictionary<uint, ushort>();
        }

        public bool Matches(SFDataItem data)
        {
            foreach (var message in Messages)
            {
                if (message.Matches(data))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a channel only when one was closed during this call, and null otherwise. Every
        /// message mask that matches the frame is processed in list order.
        /// </summary>
        public IInterpretedChannel Interprete(SFDataItem data)
        {
            IInterpretedChannel finalChannel = null;
            foreach (var message in Messages)
            {
                if (message.Matches(data))
                {
                    // The device ID comes from the exact ident, then from ident +
                    // MagicPortIdOffset, and otherwise from IDSrc. For example, ident 0x100 is
                    // missing from the lookup but 0x900 (0x100 + 2048) is present, so the ID
                    // stored under 0x900 is used.
                    ushort deviceID = data.IDSrc;
                    if (IdentToIDLookup.ContainsKey(data.Ident))
                        deviceID = IdentToIDLookup[data.Ident];
                    else if (IdentToIDLookup.ContainsKey(data.Ident + MessageMask.MagicPortIdOffset))
                        deviceID = IdentToIDLookup[data.Ident + MessageMask.MagicPortIdOffset];

                    var key = new Tuple<int, ushort>(data.CAN, deviceID);
                    lock(currentGate)
                    {
                    // A new start message first closes and returns the channel open under this
                    // key, so a channel without an end message is still emitted when the next one
                    // begins.
                    if (message == StartMessage)
                    {
                        finalChannel = this.FinalizeInterpretedChannel(key, message);
                    }

                    InterpretedChannel interpretedChannel = null;
                    // With no open channel for the key, only the start message may create one. Any
                    // other message leaves the whole loop, so frames that arrive before a start
                    // are dropped.
                    if (!CurrentInterpretedChannel.TryGetValueNotNull(key, out interpretedChannel))
                    {
                        if (message != StartMessage)
                            break;
                        interpretedChannel = InterpretedChannel.CreateInterpretedChannel(this, deviceID, data.IDDst, data.CAN, data.Ident);
                        this.CurrentInterpretedChannel[key] = interpretedChannel;
                        }
                        // For PortDataItem, byte 20 of Data is cast to DataFormat to choose the
                        // byte order of the signals. Every other item is decoded as INTEL.
                        DataFormat usedEndian = data is PortDataItem ? (DataFormat)((PortDataItem)data).Data[20] : DataFormat.INTEL;

                        var interpretedMessage = message.Interprete(data, deviceID, usedEndian);
                        interpretedChannel.AddMessage(interpretedMessage, message.Type);
                        
                        // HandleData runs after the message is added, so subclasses see every
                        // frame of the channel in arrival order.
                        interpretedChannel.HandleData(data);

                        // The start message is left out of the completion check, so the frame that
                        // opens a channel never also closes it.
                        if (message != StartMessage && IsChannelComplete(message, interpretedChannel))
                        {
                            finalChannel = this.FinalizeInterpretedChannel(key, message);
                        }
                    }
                }
            }

            return finalChannel;
        }

        /// <summary>
        /// A channel is complete in one of two ways. With no expected targets, completion comes
        /// only with the end message. Otherwise the target count must reach NrOfExpectedTargets and
        /// the last target must hold enough signals. Example: 3 expected targets, 3 present,
        /// ExpectedSignalsPerTarget 5, last target with 5 signals gives true; with 4 signals it
        /// gives false.
        /// </summary>
        private bool IsChannelComplete(MessageMask mask, InterpretedChannel channel)
        {
            if (mask == this.EndMessage && channel.NrOfExpectedTargets == 0)
                return true;

            if (channel.NrOfExpectedTargets > 0 && channel.IsTargetsComplete)
            {
                var lastTarget = channel.Targets.LastOrDefault() as IInterpretedTarget;
                if (lastTarget != null && lastTarget.Signals.Count() >= ExpectedSignalsPerTarget)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Runs FinalAnalyze and removes the channel from the open set. Returns null when nothing
        /// is open under the key.
        /// </summary>
        private IInterpretedChannel FinalizeInterpretedChannel(Tuple<int, ushort> key, MessageMask mask)
        {
            InterpretedChannel channel = null;
            lock(currentGate)
            {
            if (CurrentInterpretedChannel.TryGetValue(key, out channel))
            {
                channel.FinalAnalyze();
                CurrentInterpretedChannel.Remove(key);
            }
            }

            return channel;
        }
    }
}
