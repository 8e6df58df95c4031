/*
 * Describes one message of a channel: the idents it may arrive on, an optional multiplex signal
 * mask, and the signal masks used to decode it. Matches accepts a frame by ident, or by ident +
 * MagicPortIdOffset, and then by the multiplex mask. Interprete builds a target or plain message
 * and fills it from three sources in order: payload signals, signals taken from the ident, and
 * configured constants.
 */
using SmartFrame.Basic.CANSpecUtils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace SmartFrame.Basic.CANSpec
{
    [DebuggerDisplay("{Name} - {Type}")]
    public class MessageMask
    {
        public static uint MagicPortIdOffset = 2048;    //Some 3rd party sensors send messages with ID+2048

        public string Name { get; set; }
        public string AliasName { get; set; }
        public ObjectType Type { get; set; }
        public List<uint> PossibleIdents { get; set; }
        public List<ISignalMask> SignalMasks { get; set; }
        public List<ISignalMask> IdentSignalMasks { get; set; }
        public Dictionary<string, object> ConstantSignals { get; set; }
        public ICANSpecIdentifier Identifier { get; set; }
        /// <summary>
        /// When this is null, an ident match alone makes the message match.
        /// </summary>
        public ISignalMask ModisgMask { get; set; }

        public MessageMask()
        {
            this.PossibleIdents = new List<uint> { };
            this.SignalMasks = new List<ISignalMask>();
            this.IdentSignalMasks = new List<ISignalMask>();
            this.ConstantSignals = new Dictionary<string, object>();
        }

        public bool Matches(SFDataItem data)
        {
            // A frame matches if its ident, or its ident + 2048, is in the list. For example, the
            // list holds 0x900 and the frame arrives with ident 0x100.
            if (!PossibleIdents.Contains(data.Ident) && !PossibleIdents.Contains(data.Ident + MagicPortIdOffset))
                return false;

            if (ModisgMask == null)
                return true;
            
            return ModisgMask.Matches(data.Data);
        }

        public IInterpretedMessage Interprete(SFDataItem data, ushort deviceID, DataFormat usedEndian)
        {
            InterpretedMessage message = null;
            if (Type == ObjectType.TARGET)
                message = new InterpretedTargetABA(this);
            else
                message = new InterpretedMessage(this);

            foreach (ISignalMask mask in SignalMasks)
            {
                // Skips signals whose start byte lies past the payload. For example, ValueOffset
                // 40 means byte 5, which is skipped for a 4-byte frame because 5 ≥ 4.
                if (mask.ValueOffset / 8 >= data.DataLength)
                    continue;

                if (mask.Matches(data.Data))
                    message.AddSignal(mask, data, usedEndian);
            }

            foreach (ISignalMask mask in IdentSignalMasks)
            {
                ushort targetID = deviceID;

                // For targets, the ID is taken from the ident as ident − (mask offset + identifier
                // offset × device ID). Example: ident 0x520, mask offset 0x500, identifier offset
                // 0x10, device 1 gives 0x520 − 0x510 = 0x10.
                if (Type == ObjectType.TARGET)
                {
                    var diff = Identifier.Offset * deviceID;
                    targetID = (ushort)(data.Ident - (uint)(mask.Offset + diff));
                }

                message.AddSignal(mask, targetID);
            }

            foreach (var constantSignal in ConstantSignals)
            {
                // The key is upper-cased only for the prefix test. The signal keeps the original
                // key.
                if (ParseUtil.StartsWithAny(constantSignal.Key.ToUpper(), CANSpecHelper.ModsigPrefixLookup)) continue; // skip Modsig values from CANSPec, to use the one caclulated with mask
                InterpretedSignal signal = new InterpretedSignal(constantSignal.Key, null, 0, constantSignal.Value);
                message.AddSignal(signal);
            }

            return message;
        }
    }
}
