using SmartFrame.Basic.CANSpecUtils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartFrame.Basic.CANSpec
{
	/// <summary>
	/// Die Klasse enthält alle Eigenschaften einer CAN-Botschaft mit den Signalen.
	/// In C# wird für das Schreiben der Dateien eine Übergangsklasse verwendet,
	/// in der auch einige Eigenschaften anders benannt sind.
	/// </summary>
	public class NORVOLINFileMessage
	{
		/// <summary>
		/// Short file message name, generated internally if not set from parent signal
		/// </summary>
		public string MessageName { get; set; }

		/// <summary>
		/// Long file message alias name, generated internally if not set from parent signal
		/// </summary>
		public string MessageAliasName { get; set; }

		/// <summary>
		/// Identifier of the message. If the message has multiple identifier
		/// entries, the identifier in the list with the lowest number is to 
		/// be considered as the base identifier.
		/// </summary>
		public List<int> IDs { get; set; } 

		/// <summary>
		/// Data format of the message (Intel or Motorola)
		/// </summary>
		public short DataFormat { get; set; }

		/// <summary>
		/// Type of the message (Measurement, Target or Control).
		/// For sensor definition files it can be seen as the version number 
		/// of the specification
		/// </summary>
		public short ObjectType { get; set; }

		/// <summary>
		/// Message number
		/// </summary>
		public int MessageNr { get; set; }

		/// <summary>
		/// Is the message a time trigger message?
		/// </summary>
		public bool UseAsTrigger { get; set; }

		/// <summary>
		/// Number of items within a list (set number of signals)
		/// </summary>
		public short ListNbItems { get; set; } = 1;

		/// <summary>
		/// set data offset (set number of bits)
		/// </summary>
		public short ListDataOffset { get; set; } 

		/// <summary>
		/// Set data shift (set number of bits)
		/// </summary>
		public short ListDataShift { get; set; }

		/// <summary>
		/// the Port-ID is used if one data item from multiple ports is to be received
		/// </summary>
		public int PortID { get; set; }

		/// <summary>
		/// the port index allows data from a specific port (out of multiple) to be received
		/// </summary>
		public int PortIdx { get; set; }

		/// <summary>
		/// List of all signals inside the message (with bit mask attributes)
		/// </summary>
		public List<NORVOLINFileSignal> Signals { get; set; }

		public NORVOLINFileMessage()
		{
			this.Signals = new List<NORVOLINFileSignal>();
			this.IDs = new List<int>();
		}

		/// <summary>
		/// Converts to a global message definition.
		/// </summary>
		/// <returns></returns>
		internal ReadMessageDefinition toReadMessageDefinition()
		{
			var message = new ReadMessageDefinition();

			message.DataFormat = DataFormat;
			message.MessageName = MessageName;
			message.MessageAliasName = MessageAliasName;
			message.MessageNr = MessageNr;
			message.ObjectType = ObjectType;
			// IDs are widened to uint; negative IDs would wrap.
			message.PossibleIDs = IDs.Select(i => (uint) i).ToList();
			message.UseAsTrigger = UseAsTrigger;
			message.ListNbItems = ListNbItems;
			message.ListDataOffset = ListDataOffset;
			message.ListDataShift = ListDataShift;
			message.PortID = PortID;
			// Convert.ToInt16 throws OverflowException if PortIdx is outside the short range.
			message.PortIdx = Convert.ToInt16(PortIdx);
			var signalList = new List<ReadSignalDefinition>();

			foreach (var fileSignal in Signals) {
				signalList.Add(fileSignal.toReadSignalDefinition());
			}

			message.SignalList = signalList;

			return message;
		}

		internal MessageFlowElement toMessageFlowElement()
		{
			return new MessageFlowElement {
				MessageName = this.MessageName,
				MessageNr = MessageNr
			};
		}

		public override string ToString()
		{
			return this.MessageName;
		}

		/// <summary>
		/// Konvertierung in eine MessageMask
		/// </summary>
		/// <param name="subtype"></param>
		/// <returns></returns>
		internal MessageMask ToInterpretationMask(CANSpecInterfaceSubType subtype)
		{
			var msg = new MessageMask();

			msg.Name = this.MessageName;
			msg.AliasName = this.MessageAliasName;
			msg.Type = (ObjectType)ObjectType;

			foreach (int ident in IDs)
			{
				msg.PossibleIdents.Add((uint)ident);
			}

			//ModSig-Maske manuell aus den Signalangaben bilden
			long ModSigBitMask = 0;
			int ModSigCompareMask = 0;
			// Stays int.MaxValue when the message has no SP_MODE signals, together with zero
			// masks; CreateModsig receives these values as given.
			int ModSigOffset = int.MaxValue;
			foreach (NORVOLINFileSignal sig in Signals.Where(a => a.DataType == DataType.SP_MODE))
			{
				// Bit index counts from byte 0 bit 0; example: StartByte 1, StartBit 2 gives 10.
				int sigStartIdx = sig.StartByte * 8 + sig.StartBit;
				// The mask covers the start bit through the end bit; example: start 10, end 13 gives
				// BitMaskInt64(4) shifted left by 10.
				long sigBitMask = OpUtil.BitMaskInt64(sig.EndByte * 8 + sig.EndBit - sigStartIdx + 1) << sigStartIdx;
				ModSigBitMask |= sigBitMask;
				// Only the low 32 bits of the shifted compare value are kept; a compare bit at
				// position 31 becomes the sign bit.
				ModSigCompareMask |= unchecked((int)((sig.ConstLong << sigStartIdx) & 0xFFFFFFFF));
				// The lowest start bit of all mode signals is used as the shared offset.
				ModSigOffset = Math.Min(ModSigOffset, sigStartIdx);
			}

			DataFormat dataFormat = (DataFormat)DataFormat;
			msg.ModisgMask = BitMaskFactory.CreateModsig(
					ModSigBitMask,
					ModSigCompareMask,
					ModSigOffset,
					dataFormat);
			// Signals are handled after the mode mask is complete because every bit mask is built
			// against it.
			foreach (NORVOLINFileSignal sig in Signals)
			{
				if (sig.SignalType == SignalType.CONST_SIG)
				{
					object val = null;
					// Floating-point constants are stored as double, other non-string constants as
					// long, and string constants as null.
					if (SignalTypeUtil.IsFPType(sig.DataType))
					{
						val = sig.ConstDouble;
					}
					else
						if (sig.DataType != DataType.SP_STRING)
					{
						val = sig.ConstLong;
					}
					// Dictionary.Add throws on a duplicate constant signal name within one
					// message.
					msg.ConstantSignals.Add(sig.SignalName, val);
					continue;
				}
				ISignalMask sigMask = BitMaskFactory.CreateBitMask(sig, ModSigBitMask, ModSigCompareMask, ModSigOffset, subtype, dataFormat);
				// Signals carried in identifier bits are kept apart from payload signals.
				if (sig.UsedIDBits)
				{
					msg.IdentSignalMasks.Add(sigMask);
				}
				else
				{
					msg.SignalMasks.Add(sigMask);
				}
			}

			return msg;
		}

		public static NORVOLINFileMessage Create(ReadMessageDefinition messageDefinition)
		{
			var message = new NORVOLINFileMessage();

			message.DataFormat = messageDefinition.DataFormat;
			message.MessageName = messageDefinition.MessageName;
			message.MessageAliasName = messageDefinition.MessageAliasName;
			message.ObjectType = messageDefinition.ObjectType;
			// Narrowing to int wraps IDs above int.MaxValue to negative values.
			message.IDs = messageDefinition.PossibleIDs.Select(i => (int)i).ToList();
			message.UseAsTrigger = messageDefinition.UseAsTrigger;
			message.ListNbItems = messageDefinition.ListNbItems;
			message.ListDataOffset = messageDefinition.ListDataOffset;
			message.ListDataShift = messageDefinition.ListDataShift;
			message.PortID = messageDefinition.PortID;
			message.PortIdx = messageDefinition.PortIdx;
			message.MessageNr = messageDefinition.MessageNr;

			foreach (ReadSignalDefinition signalDefinition in messageDefinition.SignalList) {
				message.Signals.Add(NORVOLINFileSignal.Create(signalDefinition));
			}

			return message;
		}

		public static NORVOLINFileMessage Create(MessageFlowElement mfe, List<ReadMessageDefinition> messageDefinitionList)
		{
			// Matching is by exact, case-sensitive name; the first matching definition wins and
			// null is returned if none matches.
			foreach (ReadMessageDefinition messageDefinition in messageDefinitionList)  
			{
				if (mfe.MessageName == messageDefinition.MessageName) 
				{
					return NORVOLINFileMessage.Create(messageDefinition);
				}
			}

			return null;
		}
	}

}
