/*
 * Holds a port-data payload laid out as an 8-byte header followed by fixed-size instruction
 * records, and keeps a parsed InstructionBody list in step with those bytes. Create either
 * serialises given instructions behind a header stamped from a shared sequence counter, or parses
 * records out of a byte list or array at an optional offset. UpdateForSend asks a caller-supplied
 * lookup for each instruction's signature, data type and dimension and patches both bytes and
 * objects through SetDim, SetSignature and AdjustValue. ParseToCAN turns the instructions into
 * 8-byte CAN messages: a header with count and CRC, then two per instruction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartFrame.Basic;
using SmartFrame.Basic.Protocol;

namespace SmartFrame.App.Module.IO.Protocol
{
    public class PortDataProtocolBody_046 : PortDataProtocolBody
    {
        /// <summary>
        /// Lookup used by UpdateForSend: it receives bus, section and ID and fills signature, data
        /// type and dimension through its ref arguments; returning false leaves that instruction
        /// unchanged.
        /// </summary>
        public delegate bool GetInstructionValues(int BusNr, UInt16 SectionKey, UInt16 ID, ref UInt32 signature, ref Byte data_type, ref Byte dim);

        private List<InstructionBody> instructions = new List<InstructionBody>();

        public const byte MinSupportedVersion = 2;
        public const byte MaxSupportedVersion = 2;
        public const byte CurrentSupportedVersion = 2;

        public const byte MinSupportedVersion2Minor = 2;

        /// <summary>
        /// Starts at a random non-negative value and is shared by all instances; every read of
        /// SequenceCounter advances it.
        /// </summary>
        private static UInt32 sequenceCounter = (UInt32)new Random().Next();
        private static object sequenceCounterGate = new object();
        public static UInt32 SequenceCounter
        {
            get
            {
                lock (sequenceCounterGate)
                {
                    // Keeps returned values between 1 and UInt32.MaxValue - 1: once the counter
                    // has reached UInt32.MaxValue - 1 it restarts at 0, and the increment returns
                    // 1.
                    if (sequenceCounter >= UInt32.MaxValue - 1)
                        sequenceCounter = 0;
                    sequenceCounter++;
                    return sequenceCounter;
                }
            }
        }

        public InstructionBody[] Instructions { get { return instructions.ToArray(); } }

        public override string ToString()
        {
            return string.Format(" PayloadLength: {0} NofInstructions: {1}",
                                 Payload.Count,
                                 instructions.Count());
        }

        private PortDataProtocolBody_046()
            : base()
        {
        }

        public bool UpdateForSend(int BusNr, GetInstructionValues func, bool useBigEndian = false)
        {
            // No instructions means nothing to patch and returns false; otherwise true is returned
            // even when the lookup or a patch fails for single instructions.
            if (!instructions.Any()) return false;
            for (int i = 0; i < instructions.Count; i++)
            {
                var s = GetSection(i);
                var id = GetID(i);

                UInt32 sig = 0;
                Byte t = 0;
                Byte dim = 0;
                // Short-circuit order matters: the dimension is written first, the signature only
                // if that succeeded, and the value is re-encoded only when both are in place.
                if (func(BusNr, s, id, ref sig, ref t, ref dim)
                    && SetDim(CurrentSupportedVersion, dim, i)
                    && SetSignature(CurrentSupportedVersion, sig, i, useBigEndian))
                {
                    AdjustValue(CurrentSupportedVersion, i, (SMSInterfaceUtils.DataTypes)t, useBigEndian);
                }
            }

            return true;
        }

        public static PortDataProtocolBody_046 Create(short MajorVersion, bool useBigEndian = false, object data = null)
        {
            // A size of 0 marks an unsupported major version and stops before any instance is
            // built.
            int itemSize = InstructionBody.ExpectedSize(MajorVersion);
            if (itemSize == 0)
                return null;

            var res = new PortDataProtocolBody_046();
            try
            {
                if(data is IEnumerable<InstructionBody>)
                {
                    var input = data as IEnumerable<InstructionBody>;
                    var cnt = input.Count();
                    if (0 < cnt)
                        res.instructions.AddRange(input);

                    // Header is the instruction count in byte 0 and three zero bytes, then the
                    // sequence counter; Convert.ToByte throws above 255 instructions, which the
                    // catch turns into null.
                    res.Payload = new List<byte>() { 
                                            Convert.ToByte(input.Count()),
                                            0, 0, 0, 
                        };
                    Helper.Add(res.Payload, SequenceCounter, useBigEndian);

                    // Records follow the header in input order, matching the 8 + idx * size
                    // offsets used by SetDim, SetSignature and AdjustValue.
                    foreach (var item in input)
                        item.AddPayload(res.Payload, useBigEndian);

                    return res;
                }

                List<Byte> numbers = null;
                Byte[] original = null;
                int offset = 0;
                // Accepts a byte list or array, alone (offset 0) or in a Tuple with a start
                // offset; any other type, null included, leaves both null and the instance is
                // returned with no instructions.
                if(data is List<Byte>)
                    numbers = data as List<Byte>;
                else if(data is Byte[])
                    original = data as Byte[];
                else if (data is Tuple<Byte[], int>)
                {
                    var t = data as Tuple<Byte[], int>;
                    original = t.Item1;
                    offset = t.Item2;
                }
                else if(data is Tuple<List<Byte>, int>)
                {
                    var t = data as Tuple<List<Byte>, int>;
                    numbers = t.Item1;
                    offset = t.Item2;
                }

                // The count byte sits at the start offset; an offset outside the buffer throws and
                // ends in null.
                Byte InstructionCounter = numbers != null ? numbers[offset] : 
                                          original != null ? original[offset] : (Byte)0;

                if (numbers != null)
                {
                    // Requires the header plus every record after the offset; e.g. if records were
                    // 24 bytes, 3 instructions at offset 10 need at least 3*24+10+8 = 90 bytes.
                    if (numbers.Count < InstructionCounter * itemSize + offset + 8)
                        return null;

                    // Only header and records are copied, so bytes after the last record are not
                    // part of Payload.
                    res.Payload = new List<byte>(numbers.GetRange(offset, InstructionCounter * itemSize + 8));

                    offset += 8;

                    while (0 < InstructionCounter)
                    {
                        // Records are parsed from just past the header, one record size apart; any
                        // record that fails to parse rejects the whole body.
                        var item = InstructionBody.Create(MajorVersion, useBigEndian, new Tuple<List<Byte>, int>(numbers, offset));
                        if (item == null) return null;
                        res.instructions.Add(item);
                        InstructionCounter--;
                        offset += itemSize;
                    }
                }

                if (original != null)
                {
                    if (original.Length < InstructionCounter * itemSize + offset + 8)
                        return null;

                    // At offset 0 the whole array becomes the payload, trailing bytes included; at
                    // other offsets only header and records are taken.
                    if (offset == 0)
                        res.Payload = original.ToList();
                    else
                        res.Payload = new List<byte>(original.ToList().GetRange(offset, InstructionCounter * itemSize + 8));

                    offset += 8;

                    while (0 < InstructionCounter)
                    {
                        var item = InstructionBody.Create(MajorVersion, useBigEndian, new Tuple<Byte[], int>(original, offset));
                        if (item == null) return null;
                        res.instructions.Add(item);
                        InstructionCounter--;
                        offset += itemSize;
                    }
                }

                return res;
            }
            catch { }

            return null;
        }

        public bool SetDim(short MajorVersion, Byte dim, int idx)
        {
            if (0 > idx || instructions.Count <= idx) return false;
            // Holds the byte offset of record idx in Payload: the 8-byte header plus idx records.
            int instructionSize = 8 + idx * InstructionBody.ExpectedSize(MajorVersion);
            // The whole record must lie inside Payload before anything is written.
            if (Payload.Count < instructionSize + InstructionBody.ExpectedSize(MajorVersion))
                return false;

            if (!InstructionBody.SetDim(MajorVersion, dim, Payload, instructionSize))
                return false;

            // The instruction object is updated only after the payload write succeeded, keeping
            // bytes and objects in step.
            instructions[idx].Dim = (InstructionBody.Dimension)dim;
            return true;
        }

        public bool SetSignature(short MajorVersion, UInt32 Signature, int idx, bool useBigEndian = false)
        {
            if (0 > idx || instructions.Count <= idx) return false;
            int instructionSize = 8 + idx * InstructionBody.ExpectedSize(MajorVersion);
            if (Payload.Count < instructionSize + InstructionBody.ExpectedSize(MajorVersion))
                return false;

            if (!InstructionBody.SetSignature(MajorVersion, Signature, Payload, instructionSize, useBigEndian))
                return false;

            instructions[idx].Signature = Signature;
            return true;
        }

        public bool AdjustValue(short MajorVersion, int idx, SMSInterfaceUtils.DataTypes type, bool useBigEndian = false)
        {
            if (0 > idx || instructions.Count <= idx) return false;
            int instructionSize = 8 + idx * InstructionBody.ExpectedSize(MajorVersion);
            if (Payload.Count < instructionSize + InstructionBody.ExpectedSize(MajorVersion))
                return false;

            // A differing data type is applied by converting the current value with SetValue,
            // which must report DataTypeChanged; otherwise nothing is written and false is
            // returned.
            if(type != instructions[idx].Type && SMSInterfaceUtils.Responses.DataTypeChanged != instructions[idx].SetValue(instructions[idx].Value, type, useBigEndian))
                return false;
                
            var value = instructions[idx].getValueBytes(useBigEndian);

            // The 8 value bytes occupy record offsets 16 to 23; for idx 1 and record size S they
            // land at Payload indexes 24 + S to 31 + S.
            Payload[instructionSize + 16] = value[0];
            Payload[instructionSize + 16 + 1] = value[1];
            Payload[instructionSize + 16 + 2] = value[2];
            Payload[instructionSize + 16 + 3] = value[3];
            Payload[instructionSize + 16 + 4] = value[4];
            Payload[instructionSize + 16 + 5] = value[5];
            Payload[instructionSize + 16 + 6] = value[6];
            Payload[instructionSize + 16 + 7] = value[7];

            return true;
        }

        public UInt16 GetSection(int idx)
        {
            if (0 <= idx && instructions.Count > idx)
                return instructions[idx].Section;
            return 0xFFFF;
        }

        public UInt16 GetID(int idx)
        {
            if (0 <= idx && instructions.Count > idx)
                return instructions[idx].ID;
            return 0xFFFF;
        }

        public CANData[] ParseToCAN(int BusNr)
        {
            int toto = 0;
            // A failed bus check is ignored when BusNr, which CheckCAN may change through ref, is
            // 555 or more.
            if (!App.Manager.ModuleManager.Instance.HWMonitor.CheckCAN(BusNr.ToString(), ref BusNr, ref toto) && 555 > BusNr)
                return null;

            int instructionCount = instructions.Count;
            if (0 == instructionCount)
                return null;

            // One header message plus two per instruction; e.g. 3 instructions give 7 messages,
            // instruction k using messages 2k+1 and 2k+2.
            var res = new CANData[1 + instructionCount * 2];
            if (!InitUATMessages(res, BusNr))
                return null;

            res[0].Data[4] = (Byte)0;
            res[0].Data[5] = (Byte)instructionCount;

            // CRC input begins with header bytes 0 to 5; bytes 6 and 7 are left out because they
            // receive the CRC itself.
            var temp = new List<byte>();
            temp.AddRange(res[0].Data);
            temp.RemoveRange(6, 2);

            int cnt = 0;
            foreach (var instr in instructions)
            {
                int offset = cnt * 2 + 1;
                int refer = 0xff;
                // Each array index goes into one CAN byte, so values above 0xFF abort the
                // conversion with an exception instead of being truncated.
                if (instr.idx0 > refer)
                    throw new Exception(string.Format(global::SmartFrame.App.Properties.Resources.error_ValueToHighBitX,
                                                    8,
                                                    "UAT Array Index 1"));
                if (instr.idx1 > refer)
                    throw new Exception(string.Format(global::SmartFrame.App.Properties.Resources.error_ValueToHighBitX,
                                                    8,
                                                    "UAT Array Index 2"));

                //First Message: Read/Write
                res[offset].Data[0] = (Byte)((instr.Section >> 0) & 0xFF);
                res[offset].Data[1] = (Byte)((instr.Section >> 8) & 0xFF);

                // Only these four request types map to a code; any other throws, and exceptions
                // here propagate to the caller of ParseToCAN.
                if (instr.Request == SMSInterfaceUtils.RequestTypes.Param_Get_Parameter)
                    res[offset].Data[3] = 4;
                else if (instr.Request == SMSInterfaceUtils.RequestTypes.Status_Get_Status)
                    res[offset].Data[3] = 3;
                else if (instr.Request == SMSInterfaceUtils.RequestTypes.Param_Set_Parameter)
                    res[offset].Data[3] = 1;
                else if (instr.Request == SMSInterfaceUtils.RequestTypes.Cmd)
                    res[offset].Data[3] = 0;
                else
                    throw new Exception(string.Format(Properties.Resources.error_InstructionCannotBeSentViaUAT, instr.Request.ToString()));

                res[offset].Data[4] = (Byte)((instr.ID >> 0) & 0xFF);
                res[offset].Data[5] = (Byte)((instr.ID >> 8) & 0xFF);

                res[offset].Data[6] = (Byte)(instr.idx0);
                res[offset].Data[7] = (Byte)(instr.idx1);

                // Added after every byte is filled, including the message index set in
                // InitUATMessages, so the CRC covers the final content.
                temp.AddRange(res[offset].Data);

                offset++;

                //Second Message: SectionKey / Type / Value
                res[offset].Data[0] = (Byte)((instr.Section >> 0) & 0xFF);
                res[offset].Data[1] = (Byte)((instr.Section >> 8) & 0xFF);
                res[offset].Data[3] = (byte)instr.Type;
                Buffer.BlockCopy(instr.getUATValueBytes(), 0, res[offset].Data, 4, 4);

                temp.AddRange(res[offset].Data);

                cnt++;
            }

            var crc = LegacyCRC.CalcCRC16(temp);
            // The CRC is stored low byte first in header bytes 6 and 7.
            res[0].Data[6] = (Byte)((0xFF) & (crc));
            crc = (UInt16)((crc) >> 8);
            res[0].Data[7] = (Byte)((0xFF) & (crc));

            return res;
        }

        public override List<byte> convertToByteListWithCRC()
        {
            return convertToByteListWithoutCRC();
        }

        private bool InitUATMessages(CANData[] messages, int canNr)
        {
            // Reads instruction 0, so the list must not be empty, which ParseToCAN checks first.
            var firstInstruction = instructions[0];

            for (int i = 0; i < messages.Length; i++)
            {
                messages[i] = new CANData();
                messages[i].Ident = 0x3fb;
                messages[i].CAN = canNr;
                messages[i].DataLength = 8;
                // Byte 2 of every message holds its position in the sequence.
                messages[i].Data[2] = (Byte)i;
            }

            messages[0].Data[0] = (Byte)((firstInstruction.Section >> 0) & 0xFF);
            messages[0].Data[1] = (Byte)((firstInstruction.Section >> 8) & 0xFF);

            messages[messages.Length - 1].CanMessageType = CANMessageType.UATLastMessage;
            messages[messages.Length - 1].ForceSendingPause = false;

            //First Message: StartFlag
            messages[0].Data[3] = 4;

            return true;
        }

    }
}
