using SmartFrame.Basic.CANSpecUtils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartFrame.Basic.CANSpec
{
	/// <summary>
	/// Die Klasse enthält alle Eigenschaften eines Sensors/Kanals mit seinen Botschaften.
	/// In C# wird für das Schreiben der Dateien eine Übergangsklasse verwendet, 
	/// in der auch einige Eigenschaften anders benannt sind.
	/// </summary>
	public class NORVOLINFileChannel
	{
		/// <summary>
		/// Short file channel name, generated internally if not set from parent signal.
		/// </summary> 
		public string ChannelName { get; set; }

		/// <summary>
		/// Long file channel name, generated internally if not set from parent signal.
		/// </summary>
		public string ChannelAliasName { get; set; }

		/// <summary>
		/// Bus number
		/// </summary>
		public int BusNo { get; set; }


		/// <summary>
		/// Channel XOffset
		/// </summary>
		public float X_Offset
		{ get; set; }

		/// <summary>
		/// Channel YOffset
		/// </summary>
		public float Y_Offset
		{ get; set; }

		/// <summary>
		/// Channel ZOffset
		/// </summary>
		public float Z_Offset
		{ get; set; }

		/// <summary>
		/// Channel XOrientisationOffset
		/// </summary>
		public float X_Ori_Offset
		{ get; set; }

		/// <summary>
		/// Channel XZOrientisationOffset
		/// </summary>
		public float XZ_Ori_Offset
		{ get; set; }

		/// <summary>
		/// Channel YZOrientisationOffset
		/// </summary>
		public float YZ_Ori_Offset
		{ get; set; }

		/// <summary>
		/// Hardcoded value for channel and its messages
		/// </summary>
		public InterpretationTypes InterpretationType
		{ get; set; }

		/// <summary>
		/// Uage Type of the channel (ObjMeas Channel, ...)
		/// </summary>
		public int UsageType { get; set; }

		/// <summary>
		/// Interface ID of the parsed channel
		/// </summary>
		public short InterfaceID { get; set; } = -1;

		/// <summary>
		/// Operator applied to filter signals with a specific ID (see FeatureSetIDs)
		/// </summary>
		public OperatorType FeatureSetOperator { get; set; } = OperatorType.And;

		/// <summary>
		/// List of Feature Set IDs applied for filter signals (see FeatureSetOperator)
		/// </summary>
		public List<short> FeatureSetIDs { get; set; } = new List<short>();

		/// <summary>
		/// Allow pre-buffering by scheduler?
		/// </summary>
		public bool Allow_Buffering { get; set; } = true;

		/// <summary>
		/// Message ID Offset for contigiuos block reads
		/// </summary>
		public NORVOLINFileChannelIDOffset IDOffset { get; set; }

		/// <summary>
		/// Channel Trigger Mode
		/// </summary>
		public ChannelTriggerMode TriggerMode { get; set; }

		/// <summary>
		/// Messages are kept in file order; ToInterpretationMask lets a later trigger message
		/// replace the start message, so the order decides which one wins.
		/// </summary>
		public List<NORVOLINFileMessage> Messages { get; set; }

		public NORVOLINFileChannel()
		{
			Messages = new List<NORVOLINFileMessage>();
		}

		/// <summary>
		/// Messageliste als readMessageDefinition zurückgeben
		/// </summary>
		/// <returns></returns>
		/// 
		public List<ReadMessageDefinition> getReadMessageDefinitionList()
		{
			// Returns one definition per message in file order; an empty message list gives an
			// empty list.
			List<ReadMessageDefinition> list = new List<ReadMessageDefinition>();

			foreach (var message in Messages) {
				list.Add(message.toReadMessageDefinition());
			}
			return list;
		}

		/// <summary>
		/// Konvertieren des Channel in globale Channeldefinition um
		/// diese über den Dienst schreiben zu können.
		/// </summary>
		/// <returns></returns>
		public ReadSensorDefinition toReadSensorDefinition()
		{
			ReadSensorDefinition sensor = new ReadSensorDefinition();

			sensor.SensorName = ChannelName;
			sensor.SensorAliasName = ChannelAliasName;
			sensor.BusNo = BusNo;
			sensor.XPosOffset = X_Offset;
			sensor.YPosOffset = Y_Offset;
			sensor.ZPosOffset = Z_Offset;
			sensor.XOrientOffset = X_Ori_Offset;
			sensor.XZOrientOffset = XZ_Ori_Offset;
			sensor.YZOrientOffset = YZ_Ori_Offset;
			sensor.HardCoded = (short)InterpretationType;
			sensor.UsageType = UsageType;
			sensor.InterfaceID = InterfaceID;
			sensor.FeatureSetOperator = FeatureSetOperator;
			sensor.FeatureSetIDs = FeatureSetIDs;
			sensor.AllowBuffering = Allow_Buffering;
			// IDOffset is dereferenced without a null check, so it must be set (Create always sets
			// it) before conversion.
			sensor.IDOffset = IDOffset.Offset;
			sensor.CopyMode = IDOffset.CopyMode;

			List<int> possibleIDList = new List<int>();
			// Each flow-control entry holds exactly one message; Create reads these lists back and
			// relies on one element per entry.
			sensor.FlowControlList = new List<List<MessageFlowElement>>(Messages.Count);
			sensor.TriggerMode = TriggerMode;

			//SensorMessages in FlowControlList hängen
			foreach (NORVOLINFileMessage message in Messages) {
				var mfe = new List<MessageFlowElement>(1);
				mfe.Add(message.toMessageFlowElement());
				sensor.FlowControlList.Add(mfe);
				// Except keeps PossibleIDs free of duplicates across messages while preserving
				// first-seen order; duplicates within one message's IDs are also collapsed by
				// Except.
				possibleIDList.AddRange(message.IDs.Except(possibleIDList));
			}

			// IDs are stored as int in the file but as uint in the definition; a negative ID would
			// wrap to a large unsigned value.
			sensor.PossibleIDs = possibleIDList.Select(i => (uint)i).ToList();

			return sensor;
		}

		public void merge(NORVOLINFileChannel other)
		{
			throw new Exception("merge not implemented yet");
		}

		public override string ToString()
		{
			return this.ChannelName;
		}

		/// <summary>
		/// Umrechnen in eine ChannelMask
		/// </summary>
		/// <returns></returns>
		public ChannelMask ToInterpretationMask(NORVOLINFileChannelIDOffset offset, CANSpecInterfaceSubType subtype, int key)
		{
			// The key is passed straight to the mask; the IdentToIDLookup filled below is shared
			// by all messages of this channel.
			var chan = new ChannelMask(key);

			chan.InterpretationType = InterpretationType;
			chan.Name = ChannelName;
			chan.AliasName = ChannelAliasName;
			chan.UsageType = (UsageType)UsageType;

			// Min and Max throw on an empty sequence, so the channel needs at least one message
			// with at least one ID. Example: IDs 0x700..0x70F give range_total_ids 16.
			int minIdx = Messages.SelectMany(a => a.IDs).Min();
			int maxIdx = Messages.SelectMany(a => a.IDs).Max();
			int range_total_ids = maxIdx - minIdx + 1;

			foreach (var message in Messages)
			{
				var msg = message.ToInterpretationMask(subtype);
				chan.Messages.Add(msg);

				// The first message becomes the start message unless a later one is flagged
				// UseAsTrigger; with several flagged messages the last one wins.
				if (chan.StartMessage == null || message.UseAsTrigger)
				{
					chan.StartMessage = msg;
				}

				// With several CONTROL messages the last one becomes the end message.
				if (msg.Type == ObjectType.CONTROL)
				{
					chan.EndMessage = msg;
				}

				uint msgOffset = 1;  // special offset of identifiers (only available for sensor-defintions 0x9 and up)
				uint range_consecutive_ids = 1;
				int possibleIDsStep = 1;
				// An ID in 0x734..0x739 inclusive marks the message as carrying an object number
				// and keeps SENSOR_0C off the whole-range path.
				bool objNoIsSet = message.IDs.Any(a => CalcUtil.IsInRange<int>(a, 0x734, 0x739));
				// These subtypes cover the channel's full ID span from one identifier instead of a
				// per-message count.
				if (((subtype == CANSpecInterfaceSubType.SENSOR_0C) && (!objNoIsSet)) || (subtype == CANSpecInterfaceSubType.SENSOR_11))
				{
					// IDs for consecutive SP3 messages are calculated manually 
					range_consecutive_ids = (uint)range_total_ids;
				}
				else if (IDOffset.Offset > 0)
				{
					// multiplex message - 'iDMimimum' is considered to be the current ID of real multiplexing ( = messageNr)
					msgOffset = IDOffset.Offset; 
					// With a multiplex offset, each listed ID is expanded into 4 idents spaced by
					// Offset; example: ID 0x400 with Offset 0x10 gives 0x400, 0x410, 0x420, 0x430.
					range_consecutive_ids = (uint) message.IDs.Count;
					possibleIDsStep = 4;
				}

				// The first listed ID is used as the base, so IDs[0] must be the lowest per the
				// IDs property contract, and IDs must not be empty.
				uint baseID = (uint)message.IDs[0];
				msg.Identifier = new NORVOLINFileIdentifier(baseID, range_consecutive_ids, msgOffset);

				// Replaces the idents copied in by the message conversion with the expanded set.
				msg.PossibleIdents.Clear();
				foreach (var id in message.IDs)
				{
					for (int i = 0; i < possibleIDsStep; i++)
					{
						// With possibleIDsStep 1 only i = 0 runs, so the ident equals the ID
						// whatever Offset is.
						msg.PossibleIdents.Add((uint)id + (uint)(i * IDOffset.Offset));
					}
				}

				// idx is the ident's step within the possibleIDsStep idents expanded from its ID,
				// so 0x400, 0x410, 0x420, 0x430 get 0, 1, 2, 3; without an offset it stays 0.
				int pos = 0;
				foreach (uint pi in msg.PossibleIdents)
				{
					int idx = pos++ % possibleIDsStep;
					// The first message that claims an ident keeps it; later messages never
					// override the lookup.
					if (chan.IdentToIDLookup.ContainsKey(pi))
						continue;

					// ident always matchable, looking for correct id
					if (msg.Identifier.Matches(pi, (ushort)idx))
					{
						chan.IdentToIDLookup[pi] = (ushort)idx;
						continue;
					}


					// UDT message are used for all target signals and do not have an identifier assigned
					if (IsUDTMessage(pi, subtype))
					{
						// A UDT ident is mapped only when its low byte equals idx; example: with
						// idx 0, 0x700 is mapped and 0x701 is not.
						if ((pi & 0xFF) == idx)
						{
							chan.IdentToIDLookup[pi] = (ushort)idx;
						}
					}
				}
			}

			chan.TriggerMode = TriggerMode;
			// Counts distinct signal keys across all TARGET messages, so a signal repeated in
			// several target messages is counted once.
			chan.ExpectedSignalsPerTarget = chan.Messages.Where(a => a.Type == ObjectType.TARGET).SelectMany(b => b.SignalMasks).Select(c => c.Key).Distinct().Count();

			return chan;
		}

		public static NORVOLINFileChannel Create(ReadSensorDefinition channelDefinition, List<ReadMessageDefinition> messageDefinitionList)
		{
			var channel = new NORVOLINFileChannel();

			channel.ChannelName = channelDefinition.SensorName;
			channel.ChannelAliasName = channelDefinition.SensorAliasName;
			channel.BusNo = channelDefinition.BusNo;
			channel.X_Offset = channelDefinition.XPosOffset;
			channel.Y_Offset = channelDefinition.YPosOffset;
			channel.Z_Offset = channelDefinition.ZPosOffset;
			channel.X_Ori_Offset = channelDefinition.XOrientOffset;
			channel.XZ_Ori_Offset = channelDefinition.XZOrientOffset;
			channel.YZ_Ori_Offset = channelDefinition.YZOrientOffset;
			channel.InterpretationType = (InterpretationTypes)channelDefinition.HardCoded;
			channel.UsageType = channelDefinition.UsageType;
			channel.InterfaceID = channelDefinition.InterfaceID;
			channel.FeatureSetOperator = channelDefinition.FeatureSetOperator;
			// Copies the feature set list so the channel does not share it with the definition,
			// unlike toReadSensorDefinition which hands over its own list.
			channel.FeatureSetIDs = new List<short>(channelDefinition.FeatureSetIDs);
			channel.Allow_Buffering = channelDefinition.AllowBuffering;
			// Convert.ToInt32 throws OverflowException for offsets above int.MaxValue; a negative
			// value then wraps in the uint cast of NORVOLINFileChannelIDOffset.
			channel.IDOffset = new NORVOLINFileChannelIDOffset(Convert.ToInt32(channelDefinition.IDOffset), (short)channelDefinition.CopyMode);
			channel.TriggerMode = channelDefinition.TriggerMode;

			foreach (List<MessageFlowElement> mfeList in channelDefinition.FlowControlList) {
				// Only one element per flow-control entry is expected; more would still each be
				// added as a separate message.
				foreach (MessageFlowElement mfe in mfeList)   // Anzahl FCEs im Frame immer '1' sonst Problem
				{
					NORVOLINFileMessage msg = NORVOLINFileMessage.Create(mfe, messageDefinitionList);
					// Flow elements without a matching message definition by name are dropped
					// silently.
					if (msg != null) {
						channel.Messages.Add(msg);
					}
				}
			}

			return channel;
		}

		/// <summary>
		/// Only bits 8..11 of the ident are compared. Example: 0x4A3 &amp; 0xF00 is 0x400, a UDT
		/// ident for SENSOR_07 and SENSOR_09; unlisted subtypes never count as UDT.
		/// </summary>
		public static bool IsUDTMessage(uint ident, CANSpecInterfaceSubType subtype)
		{
			// get pure ident
			uint ident_only = ident & 0xF00;
			switch (subtype) {
				case CANSpecInterfaceSubType.SENSOR_07:
				case CANSpecInterfaceSubType.SENSOR_09:
					return (ident_only == 0x400);
				case CANSpecInterfaceSubType.SENSOR_0C:
				case CANSpecInterfaceSubType.SENSOR_11:
					return (ident_only == 0x700);		
			}
			return false;
		}
	}

	/// <summary>
	/// Offset für aufeinanderfolgende Botschaften (Multiplot-Bereiche).
	/// </summary>
	public class NORVOLINFileChannelIDOffset
	{
		/// <summary>
		/// Messageoffset for Objectmeasurement messages (multiple data transmitted over one sensor ident)
		/// </summary>
		public uint Offset { get; private set;  }

		/// <summary>
		/// Copy Message-ID to a range?
		/// </summary>
		public CANSpecCopyModes CopyMode { get; private set;  }

		public NORVOLINFileChannelIDOffset(int offset, short copyMode) 
		{
			// A negative int wraps to a large uint here.
			this.Offset = (uint)offset;
			this.CopyMode = (CANSpecCopyModes)copyMode;
		}
	}
}
