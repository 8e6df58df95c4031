/*
 * Describes one sensor channel with its bus, mounting offsets, interpretation settings, feature
 * set filter and ordered messages, and converts it into the two forms used downstream.
 * toReadSensorDefinition copies the settings into a ReadSensorDefinition and gathers each
 * message's flow element and IDs. ToInterpretationMask asks each message for its MessageMask. It
 * then sets that mask's identifier and possible idents from the channel's ID span and IDOffset.
 * Finally it fills one ident-to-device lookup that all messages of the channel share, with
 * IsUDTMessage as its fallback test.
 */
using System.Collections.Generic;
using System.Linq;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    /// <summary>
    /// NorvolinSensorDescription Interface describes a physical radar sensor.
    /// </summary>
    public class NORVOLINFileChannel
    {
        /// <summary>
        /// Sensorname from sdd.
        /// </summary>
        public string ChannelName { get; set; }

        public string ChannelAliasName { get; set; }

        /// <summary>
        /// Bus number the sensor is connected to.
        /// </summary>
        public int BusNo { get; set; }

        /// <summary>
        /// X-Position offset from global coordinate system origin.
        /// </summary>
        public float X_Offset { get; set; }

        /// <summary>
        /// Y-Position offset from global coordinate system origin.
        /// </summary>
        public float Y_Offset { get; set; }

        /// <summary>
        /// Z-Position offset from global coordinate system origin.
        /// </summary>
        public float Z_Offset { get; set; }

        /// <summary>
        /// X-Orientation offset from global coordinate system origin.
        /// X-Y-Plane: rotation along z axis
        /// </summary>
        public float X_Ori_Offset { get; set; }

        /// <summary>
        /// XZ-Orientation offset from global coordinate system origin.
        /// XZ-Plane: rotation along y axis
        /// </summary>
        public float XZ_Ori_Offset { get; set; }

        /// <summary>
        /// YZ-Otientation offset from global coordinate system origin.
        /// YZ-Plane: rotation along x axis
        /// </summary>
        public float YZ_Ori_Offset { get; set; }

        public InterpretationTypes InterpretationType { get; set; }

        public int UsageType { get; set; }

        public short InterfaceID { get; set; } = -1;

        public OperatorType FeatureSetOperator { get; set;} = OperatorType.AND;

        public List<short> FeatureSetIDs { get; set; } = new List<short>();

        /// <summary>
        /// Offset drives ToInterpretationMask: a positive value turns each ID into four idents
        /// spaced by it.
        /// </summary>
        public NORVOLINFileChannelIDOffset IDOffset { get; set; }

        public ChannelTriggerMode TriggerMode { get; set; }

        public bool Allow_Buffering { get; set; } = true;

        public List<NORVOLINFileMessage> Messages { get; set; }

        public NORVOLINFileChannel()
        {
            // Messages starts empty so the conversion methods can iterate it without a null check.
            this.Messages = new List<NORVOLINFileMessage>();
        }

        internal List<ReadMessageDefinition> getReadMessageDefinitionList()
        {
            var result = new List<ReadMessageDefinition>();
            foreach (NORVOLINFileMessage message in Messages)
            {
                result.Add(message.toReadMessageDefinition());
            }
            return result;
        }

        internal ReadSensorDefinition toReadSensorDefinition()
        {
            var result = new ReadSensorDefinition();
            result.SensorName = ChannelName;
            result.SensorAliasName = ChannelAliasName;
            result.BusNo = BusNo;
            result.XPosOffset = X_Offset;
            result.YPosOffset = Y_Offset;
            result.ZPosOffset = Z_Offset;
            result.XOrientOffset = X_Ori_Offset;
            result.XZOrientOffset = XZ_Ori_Offset;
            result.YZOrientOffset = YZ_Ori_Offset;
            result.HardCoded = (int)InterpretationType;
            result.UsageType = UsageType;
            result.InterfaceID = this.InterfaceID;
            result.FeatureSetOperator = this.FeatureSetOperator;
            result.FeatureSetIDs = this.FeatureSetIDs;
            result.AllowBuffering = this.Allow_Buffering;
            result.IDOffset = IDOffset.Offset;
            result.CopyMode = IDOffset.CopyMode;
            var possibleIDs = new List<int>();
            result.FlowControlList = new List<List<MessageFlowElement>>(Messages.Count);
            result.TriggerMode = this.TriggerMode;
            foreach (var msg in Messages)
            {
                // Each message gets its own one-element list, so FlowControlList has one entry per
                // message, in Messages order.
                var list = new List<MessageFlowElement>(1);
                list.Add(msg.toMessageFlowElement());
                result.FlowControlList.Add(list);
                // Gathers every ID once, in first-seen order; Except also drops repeats within one
                // message. Example: IDs [0x100,0x101] then [0x101,0x102] give [0x100,0x101,0x102].
                possibleIDs.AddRange(msg.IDs.Except(possibleIDs));
            }
            result.PossibleIDs = possibleIDs.Select(i => (uint)i).ToList();
            return result;
        }

        internal void merge(NORVOLINFileChannel other)
        {
            throw new System.Exception("merge not implemented yet");
        }

        public override string ToString()
        {
            return ChannelName;
        }

        public ChannelMask ToInterpretationMask(NORVOLINFileChannelIDOffset offset, CANSpecInterfaceSubType subtype, int key)
        {
            ChannelMask result = new ChannelMask(key);
            result.InterpretationType = this.InterpretationType;
            result.Name = this.ChannelName;
            result.AliasName = this.ChannelAliasName;
            result.UsageType = (UsageType)UsageType;
            // The span covers all IDs of all messages; with no IDs at all, Min throws
            // InvalidOperationException. Example: IDs from 0x500 to 0x50F give identCount 16.
            int minVal = Messages.SelectMany(a => a.IDs).Min();
            int maxVal = Messages.SelectMany(a => a.IDs).Max();
            int identCount = maxVal - minVal + 1;

            foreach (var msg in Messages)
            {
                MessageMask msgMask = msg.ToInterpretationMask(subtype);
                result.Messages.Add(msgMask);

                // If StartMessage starts out null, the first message fills it, and each later
                // message with UseAsTrigger replaces it, so the last such message wins.
                if (result.StartMessage == null || msg.UseAsTrigger)
                {
                    result.StartMessage = msgMask;
                }
                if (msgMask.Type == ObjectType.END)
                {
                    result.EndMessage = msgMask;
                }

                uint valueMask = 1;
                uint identMask = 1;
                int valuesToCheck = 1;
                bool idsInRange = msg.IDs.Any(a => CalcUtil.IsInRange(a, 0x734, 0x739));

                // TMIB, or SENSOR_0C with no ID in 0x734 to 0x739 as CalcUtil.IsInRange tests it,
                // uses the channel-wide span as ident mask. Otherwise a positive IDOffset sets the
                // value mask to the offset and the ident mask to this message's ID count, and
                // makes four idents per ID.
                if ((subtype == CANSpecInterfaceSubType.SENSOR_0C && !idsInRange) ||
                    subtype == CANSpecInterfaceSubType.TMIB)
                {
                    identMask = (uint)identCount;
                }
                else
                {
                    if (IDOffset.Offset > 0)
                    {
                        valueMask = IDOffset.Offset;
                        identMask = (uint)msg.IDs.Count;
                        valuesToCheck = 4;
                    }
                }
                // Starts from the message's first ID less the source ID offset for the
                // interpretation type; a message with no IDs throws here.
                uint ident = (uint) msg.IDs[0];
                ident -= ChannelMask.GetSourceIDOffset(InterpretationType);
                msgMask.Identifier = new NORVOLINFileIdentifier(ident, identMask, valueMask);
                // Cleared because the message's own ToInterpretationMask already added each plain
                // ID. Example refill: ID 0x200, offset 0x10 and four values give 0x200, 0x210,
                // 0x220, 0x230.
                msgMask.PossibleIdents.Clear();
                foreach (int id in msg.IDs)
                {
                    for (int i = 0; i < valuesToCheck; i++)
                    {
                        msgMask.PossibleIdents.Add((uint)id + (uint)(this.IDOffset.Offset * i));
                    }
                }

                // add lookup dictionary entries
                foreach (int deviceID in Unit.GetPossibleDeviceIDs(subtype))
                {
                    // IdentToIDLookup is shared by the whole channel, so an ident already mapped
                    // by an earlier message or device ID keeps that mapping.
                    foreach (uint messageID in msgMask.PossibleIdents)
                    {
                        if (result.IdentToIDLookup.ContainsKey(messageID))
                            continue;   // no need to check because message was already found
                        if (msgMask.Identifier.Matches(messageID, (ushort)deviceID))
                        {
                            result.IdentToIDLookup[messageID] = (ushort)deviceID;
                            continue;
                        }
                        // Fallback for UDT idents: the low byte must equal the device ID. Example:
                        // under TMIB, 0x705 has field 0x700 and low byte 5, so it maps to device
                        // 5.
                        if (IsUDTMessage(messageID, subtype))
                        {
                            if (messageID % 256 == deviceID)
                            {
                                result.IdentToIDLookup[messageID] = (ushort)deviceID;
                            }
                        }
                    }
                }
            }
            result.TriggerMode = this.TriggerMode;
            // Counts distinct signal mask keys across all TARGET messages; keys {A,B} and {B,C}
            // count 3.
            result.ExpectedSignalsPerTarget = result.Messages
                    .Where(a => a.Type == ObjectType.TARGET)
                    .SelectMany(b => b.SignalMasks)
                    .Select(c => c.Key)
                    .Distinct()
                    .Count();
            return result;
        }

        public static bool IsUDTMessage(uint ident, CANSpecInterfaceSubType subtype)
        {
            // Keeps bits 8 to 11 of the ident: 0x4A3 gives 0x400, which is UDT for ANY and
            // SENSOR_0A_F. Any other subtype is never UDT.
            uint udtFieldNr = ident & 0x0f00;
            switch (subtype)
            {
                case CANSpecInterfaceSubType.ANY:
                case CANSpecInterfaceSubType.SENSOR_0A_F:
                    return udtFieldNr == 0x400;
                case CANSpecInterfaceSubType.SENSOR_0C:
                case CANSpecInterfaceSubType.TMIB:
                    return udtFieldNr == 0x700;
            }
            return false;
        }
    }
}
