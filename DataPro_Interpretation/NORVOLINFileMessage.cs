using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SmartFrame.App.Manager;
using SmartFrame.Basic.CANSpec;
using System;
using SmartFrame.Basic;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    public class NORVOLINFileMessage
    {
        public List<int> IDs { get; set; }

        public short DataFormat { get; set; }

        /// <summary>
        /// Object name from sdd.
        /// </summary>
        public string MessageName { get; set; }

        public string MessageAliasName { get; set; }

        public short ObjectType { get; set;}

        public int MessageNr { get; set; }

        public bool UseAsTrigger { get; set; } = false;

        /// <summary>
        /// Indicates how many list items there shall be.
        /// </summary>
        public short ListNbItems { get; set; } = 1;

        /// <summary>
        /// Indicates what offset the list items have to each other.
        /// </summary>
        public short ListDataOffset { get; set; } = 0;

        /// <summary>
        /// Indicates how the counter of the list item shall be shifted.
        /// </summary>
        public short ListDataShift { get; set; } = 0;

        /// <summary>
        /// Signal information of this object
        /// </summary>
        public List<NORVOLINFileSignal> Signals { get; set; }

        public NORVOLINFileMessage()
        {
            this.Signals = new List<NORVOLINFileSignal>();
            this.IDs = new List<int>();
        }

        internal ReadMessageDefinition toReadMessageDefinition()
        {
            var result = new ReadMessageDefinition();
            result.DataFormat = this.DataFormat;
            result.MessageName = this.MessageName;
            result.MessageAliasName = this.MessageAliasName;
            result.ObjectType = this.ObjectType;
            result.PossibleIDs = this.IDs.Select(i => (uint)i).ToList();
            result.UseAsTrigger = this.UseAsTrigger;
            result.ListNbItems = this.ListNbItems;
            result.ListDataOffset = this.ListDataOffset;
            result.ListDataShift = this.ListDataShift;
            var signals = new List<ReadSignalDefinition>();
            foreach (NORVOLINFileSignal signal in Signals)
            {
                signals.Add(signal.toReadSignalDefinition());
            }
            result.SignalList = signals;
            return result;
        }

        internal MessageFlowElement toMessageFlowElement()
        {
            return new MessageFlowElement() { MessageName = this.MessageName, MessageNr = this.MessageNr };
        }

        /// <summary>
        /// Builds the MOD mask first, because every ordinary signal mask is created relative to
        /// that mask, its constant value and its start bit.
        /// </summary>
        internal MessageMask ToInterpretationMask(CANSpecInterfaceSubType subtype)
        {
            MessageMask result = new MessageMask();
            result.Name = this.MessageName;
            result.AliasName = this.MessageAliasName;
            result.Type = (ObjectType) this.ObjectType;
            foreach (int item in this.IDs)
            {
                result.PossibleIdents.Add((uint)item);
            }

            // prepare modulo signal mask
            long modmask = 0;
            int constModValue = 0;
            // Stays Int32.MaxValue when the message has no MOD signal, and modmask and
            // constModValue then stay zero.
            int modStart = Int32.MaxValue;   // start byte of mods mask, is used to begin calculation in BitMaskFactory at this byte
            foreach (NORVOLINFileSignal signal in this.Signals.Where(a => a.DataType == DataType.MOD))
            {
                // Absolute bit position, byte times eight plus bit; for example byte 2 bit 3 gives
                // 19.
                int start = signal.StartByte * 8 + signal.StartBit;
                int end = signal.EndByte * 8 + signal.EndBit;
                // Width end - start + 1 ones shifted to start; for example bits 19 to 22 give 0xF
                // << 19.
                long sigMask = (HelperMethods.Instance.Power(2, end - start + 1) - 1) << start;
                modmask |= sigMask;
                // Const_Int is shifted as a long and only its low 32 bits are kept, so a MOD
                // constant at or beyond bit 32 adds nothing here.
                constModValue |= (int)((long)signal.Const_Int << start);
                modStart = Math.Min(modStart, start);
            }
            DataFormat dataFormat = (DataFormat)DataFormat;
            result.ModisgMask =
                BitMaskFactory.CreateModsig(modmask, constModValue,
               modStart, dataFormat);
            foreach (NORVOLINFileSignal signal in this.Signals)
            {
                // Constant signals get no bit mask; floating types store ConstFloat, STRING stores
                // null and the rest store Const_Int.
                if (signal.SignalType == SignalType.ConstantSignal)
                {
                    object signal_value = null;
                    if (signal.DataType == DataType.DOUBLE || signal.DataType == DataType.FLOAT)
                        signal_value = signal.ConstFloat;
                    else if (signal.DataType != DataType.STRING)
                        signal_value = signal.Const_Int;
                    // Dictionary Add throws if two constant signals share a name.
                    result.ConstantSignals.Add(signal.SignalName, signal_value);
                    continue;
                }
                var signalMask = BitMaskFactory.CreateBitMask(signal,modmask, constModValue,modStart, subtype, dataFormat);

                // Signals carrying ID bits go to the ident masks and are kept out of the regular
                // signal masks.
                if (signal.UsedIDBits) // add to ident dictionary instead of regular signal dictionary
                {
                    result.IdentSignalMasks.Add(signalMask);
                }
                else  {
                    result.SignalMasks.Add(signalMask);
                }
            }

            return result;
        }

        public override string ToString()
        {
            return MessageName;
        }
    }
}
