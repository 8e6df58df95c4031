/*
 * Collects the interpreted messages of one channel instance and exposes them as control signals
 * and targets. AddMessage sorts each message by object type. Control signals also set how many
 * targets are expected, which ChannelMask uses to decide completion. CreateInterpretedChannel
 * picks a subclass from the interpretation type. The UAT subclass folds a CRC over the payloads of
 * multiplex frames as they arrive and, in FinalAnalyze, marks targets whose CRC signal matches
 * neither computed value.
 */
using SmartFrame.Basic.CANSpecUtils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace SmartFrame.Basic.CANSpec
{
    [DebuggerDisplay("{Name}")]
    internal class InterpretedChannel : InterpretedSignalsContainerImpl, IInterpretedChannel
    {
        public int Key { get; private set; }
        public InterpretationTypes InterpretationType { get; private set; }
        public UsageType UsageType { get; private set; }
        public string Name { get; private set; }
        public string AliasName { get; private set; }
        public ushort Source { get; private set; }
        public ushort Target { get; private set; }
        public int Bus { get; private set; }
        public bool IsExpected { get; set; }
        public uint ClientId { get; set; }
        /// <summary>
        /// Stays 0 until a control signal for the number of objects arrives.
        /// </summary>
        public int NrOfExpectedTargets { get; set; }

        /// <summary>
        /// True as soon as the target count reaches the expected number. With 0 expected, it is
        /// always true.
        /// </summary>
        public bool IsTargetsComplete
        {
            get { return this.InternalTargets.Count() >= this.NrOfExpectedTargets; }
        }

        private IDictionary<String, IInterpretedSignal> ControlSignals { get; set; }

        /// <summary>
        /// Only control signals are exposed here, so the GetValue lookups on a channel never search
        /// target signals.
        /// </summary>
        public override IEnumerable<IInterpretedSignal> Signals
        {
            get { return this.ControlSignals.Values; }
        }

        private List<IInterpretedTarget> InternalTargets { get; set; }
        public IEnumerable<IInterpretedTarget> Targets
        {
            get { return this.InternalTargets; }
        }

        private IDictionary<ObjectType, List<IInterpretedMessage>> MiscMessages { get; set; }
        public InterpretedChannel(ChannelMask channelMask, ushort source, ushort target, int bus, uint canIdent)
        {
            this.Key = channelMask.Key;
            this.InterpretationType = channelMask.InterpretationType;
            this.UsageType = channelMask.UsageType;
            this.Name = channelMask.Name;
            this.AliasName = channelMask.AliasName;
            this.ControlSignals = new Dictionary<string, IInterpretedSignal>();
            this.InternalTargets = new List<IInterpretedTarget>();
            this.MiscMessages = new Dictionary<ObjectType, List<IInterpretedMessage>>();
            this.Source = source;
            this.Target = target;
            this.Bus = bus;
        }

        public void AddMessage(IInterpretedMessage message, ObjectType type)
        {
            switch (type)
            {
                case ObjectType.TARGET:
                    uint? lastTargetNr = 0;
                    for (int i = 0; i < this.Targets.Count(); i++)
                    {
                        uint? objNr = this.Targets.ElementAt(i).GetObjectNumber();
                        if (objNr.HasValue && lastTargetNr.HasValue)
                            lastTargetNr = Math.Max(lastTargetNr.Value, objNr.Value);
                    }

                    IInterpretedTarget target = message as IInterpretedTarget;
                    if (target == null)
                        break;

                    // A target whose object number is already present is merged: its signals are
                    // appended to the existing target, provided that target is an
                    // InterpretedTargetABA, and it is not added again. For example, a second
                    // target with number 2 adds to the first one, while one with no number is
                    // always appended.
                    uint? targetNr = target.GetObjectNumber();
                    if (targetNr.HasValue)
                    {
                        foreach (var t in this.Targets)
                        {
                            uint? tNr = t.GetObjectNumber();
                            if (tNr.HasValue && tNr.Equals(targetNr))
                            {
                                foreach (var signal in target.Signals)
                                {
                                    (t as InterpretedTargetABA)?.AddSignal(signal);
                                }
                                return;
                            }
                        }
                    }


                    // single target if targetNr is not known
                    this.InternalTargets.Add(target);

                    break;
                case ObjectType.CONTROL:
                    foreach (InterpretedSignal signal in message.Signals)
                    {
                        // Signals are keyed by name, so a later signal with the same name replaces
                        // the earlier one. A number-of-objects signal sets the expected target
                        // count through Convert.ToInt32, which throws if the value cannot be
                        // converted.
                        ControlSignals[signal.Name] = signal;

                        if (signal.Name.IsNumberOfObjects() || signal.AliasName.IsNumberOfObjectsAlias())
                            this.NrOfExpectedTargets = Convert.ToInt32(signal.Value);
                    }
                    break;
                default:
                    // Messages of any other type are kept in lists per type, in arrival order.
                    if (!this.MiscMessages.ContainsKey(type))
                        this.MiscMessages.Add(type, new List<IInterpretedMessage>());

                    this.MiscMessages[type].Add(message);
                    break;
            }
        }

        /// <summary>
        /// Hook called by ChannelMask after each message is added to this channel.
        /// </summary>
        public virtual void HandleData(SFDataItem data)
        { }

        /// <summary>
        /// Hook called once, when ChannelMask closes the channel.
        /// </summary>
        public virtual void FinalAnalyze()
        { }

        /// <summary>
        /// UAT v2 Response, v2 Request and v3 Response get InterpretedUATChannel, and UAT v4
        /// Response gets InterpretedUATv4Channel. Every other type gets this base class.
        /// </summary>
        public static InterpretedChannel CreateInterpretedChannel(ChannelMask channelMask, ushort source, ushort target, int bus, uint canIdent)
        {
            switch (channelMask.InterpretationType)
            {
                case InterpretationTypes.UAT_v2_Response:
                case InterpretationTypes.UAT_v2_Request:
                case InterpretationTypes.UAT_v3_Response:
                    return new InterpretedUATChannel(channelMask, source, target, bus, canIdent);
                case InterpretationTypes.UAT_v4_Response:
                    return new InterpretedUATv4Channel(channelMask, source, target, bus, canIdent);
                default:
                    return new InterpretedChannel(channelMask, source, target, bus, canIdent);
            }
        }
    }

    internal class InterpretedUATChannel : InterpretedChannel
    {
        /// <summary>
        /// Both checksums start from CRC16.FFFF.InitValue and are updated once per qualifying
        /// frame, so the result depends on frame order.
        /// </summary>
        public ushort CRC { get; private set; } = CRC16.FFFF.InitValue;
        public ushort LegacyCRC { get; private set; } = CRC16.FFFF.InitValue;
        public InterpretedUATChannel(ChannelMask channelMask, ushort source, ushort target, int bus, uint canIdent) :
            base(channelMask, source, target, bus, canIdent)
        { }

        public override void HandleData(SFDataItem data)
        {
            base.HandleData(data);

            // Items without a payload add nothing to the checksums.
            if (data?.Data == null)

                return;

            // CRC Calculation
            // only valid for multiplex messages
            const uint SZTransferMultiplexSignal = 2;
            // Only 8-byte frames count. The first two bytes, read with BitConverter, form the
            // multiplex number.
            if (data.DataLength == 8)
            {

                ushort multiplex = BitConverter.ToUInt16(data.Data, 0);

                // For a multiplex in 17001 to 17015, the 16-bit words at bytes 2, 4 and 6 are fed
                // in. For 17002, 17005 and 17010 the word at byte 4 is skipped. Example: 17005
                // contributes bytes 2–3 and 6–7, 4 bytes in all, while 17003 contributes 6 bytes.
                if (multiplex.IsInRange<ushort>(17001, 17015))
                {
                    List<ushort> newData = new List<ushort>();
                    newData.Add(BitConverter.ToUInt16(data.Data, (int)SZTransferMultiplexSignal));

                    if (!multiplex.EqualsAny<ushort>(17002,
                                 17005,
                                 17010))
                    {
                        newData.Add(BitConverter.ToUInt16(data.Data, (int)SZTransferMultiplexSignal + 2));
                    }

                    newData.Add(BitConverter.ToUInt16(data.Data, (int)SZTransferMultiplexSignal + 4));
                    List<byte> alignedNewDataFields = new List<byte>();
                    foreach (ushort value in newData)
                    {
                        // The chosen words are turned back into bytes with BitConverter.GetBytes,
                        // so the table-based CRC sees them in the same byte order in which they
                        // were read.
                        alignedNewDataFields.AddRange(BitConverter.GetBytes(value));
                    }
                    // Two variants run side by side so that a target can match either one in
                    // FinalAnalyze.
                    CRC = CRC16.FFFF.ComputeChecksum(CRC, alignedNewDataFields.ToArray());
                    LegacyCRC = SmartFrame.Basic.LegacyCRC.CalcCRC16(LegacyCRC, newData);
                }
            }

        }

        public override void FinalAnalyze()
        {
            base.FinalAnalyze();

            foreach (IInterpretedTarget target in this.Targets)
            {
                // A target without a CRC signal reads as 0. When the value equals neither
                // checksum, the target's Result signal, if present, is set to 10.
                ushort signalCRC = target.GetValue<ushort>("CRC");
                if (signalCRC != this.CRC && signalCRC != this.LegacyCRC)
                {
                    InterpretedSignal resultSignal = target.Signals.FirstOrDefault(a => a.Name == "Result") as InterpretedSignal;
                    if (resultSignal != null)
                        resultSignal.Value = 10;
                }
            }
        }

    }
}
