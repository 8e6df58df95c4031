/*
 * Routes incoming data items to the channel definitions that can decode them and publishes each
 * completed channel. AddChannel builds an index from every possible ident to the channels that use
 * it. Interprete uses that index to find candidate channels and passes the item to each one that
 * matches. Each finished channel gets the client ID, is checked against the optional device
 * mapping to set IsExpected, and is then raised through NewInterpretedData.
 */
using SmartFrame.Basic.CANSpecUtils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartFrame.Basic.CANSpec
{
    public class InterpretationMask : IDataInterpreter
    {
        public IReadOnlyCollection<ChannelMask> Channels { get { return this.channels.AsReadOnly(); } }
        private List<ChannelMask> channels = new List<ChannelMask>();
        /// <summary>
        /// Filled only by AddChannel. Idents added to a channel's messages after it was registered
        /// are not indexed and are never routed.
        /// </summary>
        private Dictionary<uint, List<ChannelMask>> MatchingChannels = new Dictionary<uint, List<ChannelMask>>();
        public ICANSpecDeviceMapping DeviceMapping { get; private set; }

        private byte[] Hash { get; set; }
        /// <summary>
        /// Array.AsReadOnly wraps the stored array rather than copying it.
        /// </summary>
        public IReadOnlyCollection<byte> CANSpecHash { get { return Array.AsReadOnly(this.Hash); } }

        public InterpretationMask(ICANSpecDeviceMapping deviceMapping, byte[] hash)
        {
            this.DeviceMapping = deviceMapping;
            this.Hash = hash;
        }

        public event EventHandler<IInterpretedChannel> NewInterpretedData;

        public void Interprete(SFDataItem data)
        {
            // With no channels registered, every item is ignored before any lookup.
            if (MatchingChannels.Count == 0)
                return;

            // The exact ident is tried first, then ident + 2048. For example, ident 0x100 with no
            // entry falls back to the list under 0x900.
            uint identKey = data.Ident;
            if (!MatchingChannels.ContainsKey(identKey))
            {
                identKey += MessageMask.MagicPortIdOffset; // hardcoded fix for Scala Message IDs
                        if (!MatchingChannels.ContainsKey(identKey))
                return; // no msg match found, skip further steps
            }

            IInterpretedChannel interChannel = null;
            // Every candidate channel is tried, so one frame can complete several channels, and
            // each one is raised separately.
            foreach (ChannelMask channelMask in MatchingChannels[identKey])
            {
                if (channelMask.Matches(data))
                {
                    interChannel = channelMask.Interprete(data);
                    if (interChannel != null)
                    {
                        interChannel.ClientId = data.IDClient;

                        if (DeviceMapping != null)
                        {
                            // A channel counts as expected when a sensor on the same bus has the
                            // channel's source as its DeviceID or CoProcessorID.
                            ICANSpecSensorMapping isSensor = DeviceMapping.Sensors.FirstOrDefault(a => a.BusNr == interChannel.Bus && (a.DeviceID == interChannel.Source || a.CoProcessorID == interChannel.Source));
                            if (isSensor == null)
                            {
                                // Without a sensor match, the first TMIB on the bus is used.
                                // Device_ID signals holding 0xFFFF get that TMIB's DeviceID. A
                                // conversion error stops the replacement but still marks the
                                // channel as expected. With no mapping, or with no TMIB on the
                                // bus, IsExpected keeps its default of false.
                                ICANSpecTMIBMapping tmib = DeviceMapping.TMIBs.FirstOrDefault(a => a.BusNr == interChannel.Bus);
                                if (tmib != null)
                                {
                                    try
                                    {
                                        foreach (InterpretedSignal signal in interChannel.Signals)
                                        {
                                            if (signal.Name == "Device_ID" && 0xFFFF == Convert.ToInt32(signal.Value))
                                            {
                                                signal.Value = tmib.DeviceID;
                                            }
                                        }
                                    }
                                    catch { }
                                    interChannel.IsExpected = true;
                                }
                            }
                            else
                                interChannel.IsExpected = true;

                        }

                        // Handlers run synchronously on the calling thread before the next
                        // candidate channel is tried.
                        this.NewInterpretedData?.Invoke(this, interChannel);
                    }
                }
            }
        }

        /// <summary>
        /// Searches channels in the order they were added and returns the first exact ident hit.
        /// There is no +2048 retry, and -1 means no channel knows the ident.
        /// </summary>
        public int DeviceIDFromCANIdent(uint canIdent)
        {
            foreach (ChannelMask channel in this.Channels)
            {
                if (channel.IdentToIDLookup.ContainsKey(canIdent))
                    return channel.IdentToIDLookup[canIdent];
            }

            return -1;
        }

        /// <summary>
        /// Registers the channel under each ident of each of its messages. The Contains check keeps
        /// a channel listed once per ident even when several of its messages share that ident.
        /// </summary>
        public void AddChannel(ChannelMask channel)
        {
            channels.Add(channel);

            // create fast lookup list when initially adding channels

            foreach (uint ident in channel.Messages.SelectMany(a => a.PossibleIdents))
            {
                if (!MatchingChannels.ContainsKey(ident))
                    MatchingChannels.Add(ident, new List<ChannelMask>());

                if (!MatchingChannels[ident].Contains(channel))
                    MatchingChannels[ident].Add(channel);
            }
        }
    }
}
