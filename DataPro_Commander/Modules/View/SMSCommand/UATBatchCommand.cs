/*
 * Groups several SMS commands into one batch and turns the batch into outgoing data. The abstract
 * base keeps the command list, caps its size and marks the batch for UAT sending in a batch. The
 * v1-3 batch simply joins the CAN frames each command produces on its own. The v4 batch packs all
 * commands behind one shared header frame that carries the device number, the command count and a
 * CRC, and it can also build a single port 46 message. Callers fill a batch through AddCommand,
 * then call ParseToCAN or ParseToPort, and may log it with WriteToLog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using SmartFrame.App.IO;
using SmartFrame.App.Manager;
using SmartFrame.Basic;

using SmartFrame.App.Module.IO;
using SmartFrame.App.Module.IO.Protocol;
using SmartFrame.Modules.View.SMSCommand.Properties;

namespace SmartFrame.Modules.View.SMSCommand
{
    /// <summary>
    /// Helper class to convert mutliple Commands to one message
    /// </summary>
    public abstract class UATBatchCommand : SMSCommand
    {
        /// <summary>
        /// Maximum number of UATv4 commands within one UATv4BatchCommand
        /// </summary>
        public const int MaxNumberOfUATv4Commands = 32;

        /// <summary>
        /// Commands stay in the order they were added, and both ParseToCAN versions and ParseToPort
        /// walk them in that order, so this order fixes the order of the outgoing frames and
        /// instructions.
        /// </summary>
        public List<SMSCommand> Commands { get; private set; } = new List<SMSCommand>();

        /// <summary>
        /// Number of commands within the batch
        /// </summary>
        public int NumberOfCommands
        {
            get { return Commands.Count; }
        }

        /// <summary>
        /// Maximum number of commands
        /// </summary>
        public int MaxNumberOfCommands { get; private set; } = MaxNumberOfUATv4Commands;

        /// <summary>
        /// Is batch full
        /// </summary>
        public bool IsBatchFull
        {
            // Tests for equality with the limit, and AddCommand refuses once this is true, so a
            // batch filled only through AddCommand stops exactly at MaxNumberOfCommands; with a
            // limit of 0 a new batch is full at once.
            get { return NumberOfCommands == MaxNumberOfCommands; }
        }


        /// <summary>
        /// Delegate definition for signature provider
        /// </summary>
        public delegate Tuple<uint, byte, byte, ushort, ushort> GetCommandSignatueAndType(int bus, int sectionKey, int key);


        /// <summary>
        /// Logging Delegate to retrieve SectionID
        /// </summary>
        public static GetCommandSignatueAndType SignatureProvider;



        /// <summary>
        /// The 32-command UATv4 limit is the default for both subclasses, the v1-3 batch included.
        /// </summary>
        public UATBatchCommand() : this(MaxNumberOfUATv4Commands)
        {

        }

        /// <summary>
        /// The limit is taken as given, with no range check.
        /// </summary>
        public UATBatchCommand(int maxNumberOfCommands)
        {
            // Both flags are set for every batch, whichever subclass builds it.
            SendAsUAT = true;
            SendInBatch = true;

            MaxNumberOfCommands = maxNumberOfCommands;

        }
        /// <summary>
        /// Parse commands to CAN
        /// </summary>
        /// <returns></returns>
        public abstract CANData[] ParseToCAN();

        /// <summary>
        /// Parse Command to Port 46
        /// </summary>
        /// <returns></returns>
        public virtual SFDataItem ParseToPort()
        {
            // The base has no port 46 form and returns null; only the v4 batch overrides this.
            return null;
        }


        /// <summary>
        /// Add Command to batch
        /// </summary>
        /// <param name="command">Command to add</param>
        /// <exception cref="System.InvalidOperationException">Maximum number of Commands reached</exception>
        public virtual void AddCommand(SMSCommand command)
        {
            // Checked before adding, so a command that would go past the limit is rejected and the
            // list stays unchanged; a null command is not filtered here and is stored like any
            // other.
            if (IsBatchFull)
                throw new InvalidOperationException(string.Format("Maximum number ({0}) of commands reached. Cannot add more commands to this batch.", MaxNumberOfCommands));

            Commands.Add(command);
        }
    }

    /// <summary>
    /// Batch for UAT formats 1 to 3: each command keeps its own CAN frames, and the batch only
    /// joins them.
    /// </summary>
    public class UATv1_3BatchCommand : UATBatchCommand
    {
        public UATv1_3BatchCommand() : this(null, MaxNumberOfUATv4Commands)
        {
        }

        public UATv1_3BatchCommand(int maxNumberOFCommands) : this(null, maxNumberOFCommands)
        {
        }

        public UATv1_3BatchCommand(SMSCommand command) : this(command, MaxNumberOfUATv4Commands)
        {
        }

        public UATv1_3BatchCommand(SMSCommand command, int maxNumberOFCommands) : base(maxNumberOFCommands)
        {
            // With a null command the batch starts empty and UATFormatVersion is left as the base
            // set it; otherwise the batch takes this first command's version, and a UATv4 command
            // is refused.
            if (command != null)
            {
                UATFormatVersion = command.UATFormatVersion;

                if (command.UATFormatVersion == UATFormatVersions.UATv4)
                    throw new ArgumentOutOfRangeException("Only UATv1-3 Commands supported");

                AddCommand(command);
            }
        }

        /// <summary>
        /// Joins frames in command order. A command for which ParseUATCommand returns false adds
        /// nothing and does not stop the others, so two commands of three frames each, with the
        /// second failing, give three frames.
        /// </summary>
        public override CANData[] ParseToCAN()
        {
            List<CANData> data = new List<CANData>();

            foreach (var cmd in Commands)
            {
                CANData[] cmd_CAN = null;
                if (CommandUtil.ParseUATCommand(cmd, out cmd_CAN))
                {
                    data.AddRange(cmd_CAN);
                }
            }

            return data.ToArray();
        }

        /// <summary>
        /// Writes one log entry: a header line with the optional prefix, the format version and the
        /// count, then one line per command as that command formats itself with the same cmd and
        /// canNr.
        /// </summary>
        public override void WriteToLog(string prefix, string cmd, int canNr)
        {
            var log = new System.Text.StringBuilder();

            // The separator is added only when there is a prefix, so an empty or null prefix gives
            // a line that starts with "Send".
            if (!string.IsNullOrEmpty(prefix))
                prefix += ": ";

            log.AppendLine(string.Format("{0}Send {1} Batch with {2} commands:", prefix, UATFormatVersion, Commands.Count()));

            foreach (var command in Commands)
            {
                log.AppendLine(command.GetLogString(string.Empty, cmd, canNr));
            }

            LogFileManager.Log(ParseUtil.TrimEnd(log).ToString());
        }
    }

    /// <summary>
    /// Conversion of multiple UATv4 Commands to UATv4 header
    /// </summary>
    public class UATv4BatchCommand : UATBatchCommand
    {
        public UATv4BatchCommand() : this(null, MaxNumberOfUATv4Commands)
        {
        }

        public UATv4BatchCommand(int maxNumberOFCommands) : this(null, maxNumberOFCommands)
        {
        }

        public UATv4BatchCommand(SMSCommand command) : this (command, MaxNumberOfUATv4Commands)
        {
        }

        public UATv4BatchCommand(SMSCommand command, int maxNumberOFCommands) : base(maxNumberOFCommands)
        {
            if (command != null)
            {
                UATFormatVersion = command.UATFormatVersion;

                if (command.UATFormatVersion != UATFormatVersions.UATv4)
                    throw new ArgumentOutOfRangeException("Only UATv4 Commands supported");

                AddCommand(command);
            }
        }

        /// <summary>
        /// Ignores null, accepts only UATv4 commands, and requires every command to share the
        /// device and CAN number of the first, since ParseToCAN writes one device number into the
        /// shared header frame; ParAction is also taken from the first command but is not compared
        /// for later ones.
        /// </summary>
        public override void AddCommand(SMSCommand command)
        {
            if (command == null)
                return;

            if (command.UATFormatVersion != UATFormatVersions.UATv4)
                throw new ArgumentOutOfRangeException("Only UATv4 Commands supported");

            // The batch takes its addressing from the first command added, so for that command the
            // two checks below compare it with itself and pass.
            if (Commands.Count==0)
            {
                DeviceNumber = command.DeviceNumber;
                CANNumber = command.CANNumber;
                ParAction = command.ParAction;
            }

            if (command.DeviceNumber != DeviceNumber)
                throw new ArgumentOutOfRangeException("Command DeviceNumber " + command.DeviceNumber + " does not match DeviceNumber " + DeviceNumber);

            if (command.CANNumber != CANNumber)
                throw new ArgumentOutOfRangeException("Command CANNumber " + command.CANNumber + " does not match CANNumber " + CANNumber);

            // The capacity check runs last, so a command added to a full batch still reports a
            // device or CAN mismatch first.
            base.AddCommand(command);
        }

        /// <summary>
        /// Convert commands for sending over SMS
        /// </summary>
        /// <returns>CAN data array to send</returns>
        public override CANData[] ParseToCAN()
        {
            // One header frame plus two frames per command: 3 commands give 1 + 3*2 = 7 frames,
            // and command i uses frames 1+2i and 2+2i. An empty batch gives just the header with a
            // count of 0.
            CANData[] SendData_CAN = new CANData[1 + NumberOfCommands * 2];

           // InitUATMessages must set up the frames before any byte is written below; if it fails,
           // the whole batch yields null.
           if (!CommandUtil.InitUATMessages(SendData_CAN, this))
                return null;

            /* Set Common Header Data */
            SendData_CAN[0].Data[4] = CommandUtil.ParseDeviceNumber(DeviceNumber);
            // The count is cast to a byte, so it is only carried exactly while the batch holds at
            // most 255 commands.
            SendData_CAN[0].Data[5] = (byte)NumberOfCommands;

            /* List to store all data of all messages */
            List<byte> allData = new List<byte>();

            /* Add data bytes without batch specific header bytes */
            allData.AddRange(SendData_CAN[0].Data);
            // Header bytes 6 and 7 are left out of the CRC input because the checksum is written
            // into them at the end; the CRC therefore covers the other header bytes plus every
            // byte of each command frame, in frame order.
            allData.RemoveRange(6, 2);

            int i = 0;
            foreach (SMSCommand command in Commands)
            {
                // Each index is written into one byte, so values above 255 are rejected instead of
                // being cut down.
                const int MAX_UATv2_Index = 255;

                // Four value bytes are read below; a null result is reported as an invalid value
                // format for the command's Format.
                byte[] commandData = CommandUtil.getValueBytes(command);
                if (commandData == null)
                {
                    //wrong value format
                    throw new Exception(string.Format(Resources.error_InvalidValueFormat, command.Format));
                }

                byte Format = CommandUtil.getFormatByte(command);

                /* Verify UATv2 index bytes */
                if (command.UATv2Index1 > MAX_UATv2_Index)
                    throw new Exception(string.Format(Resources.error_ValueToHighBitX, 8, "UAT Array Index 1"));

                if (command.UATv2Index2 > MAX_UATv2_Index)
                    throw new Exception(string.Format(Resources.error_ValueToHighBitX, 8, "UAT Array Index 2"));

                int value;
                // The action ID and the parameter number are treated as 16-bit values and written
                // low byte first, so 0x1234 gives Data[0]=0x34 and Data[1]=0x12; each command's
                // own ParAction is used here, not the batch's.
                CommandUtil.ParseToXBitValue(command.ParAction, out value, 16, "Universal Action ID");
                int parNumber;
                CommandUtil.ParseToXBitValue(command.ParNumber, out parNumber, 16, "Parameter Number");

                // First frame of a command: action ID, message type in byte 3, parameter number in
                // bytes 4-5, then the two array indices. Byte 2 keeps whatever InitUATMessages put
                // there.
                SendData_CAN[1 + i * 2].Data[0] = (byte)(value & 0xFF);
                SendData_CAN[1 + i * 2].Data[1] = (byte)((value >> 8) & 0xFF);
                SendData_CAN[1 + i * 2].Data[3] = (byte)(command.MessageType);
                SendData_CAN[1 + i * 2].Data[4] = (byte)(parNumber & 0xFF);
                SendData_CAN[1 + i * 2].Data[5] = (byte)((parNumber >> 8) & 0xFF);
                SendData_CAN[1 + i * 2].Data[6] = (byte)(command.UATv2Index1);
                SendData_CAN[1 + i * 2].Data[7] = (byte)(command.UATv2Index2);

                /* Add DataBytes */
                allData.AddRange(SendData_CAN[1 + i * 2].Data);

                // Second frame repeats the action ID, then holds the format byte and the four
                // value bytes.
                SendData_CAN[2 + i * 2].Data[0] = (byte)(value & 0xFF);
                SendData_CAN[2 + i * 2].Data[1] = (byte)((value >> 8) & 0xFF);
                SendData_CAN[2 + i * 2].Data[3] = Format;
                SendData_CAN[2 + i * 2].Data[4] = commandData[0];
                SendData_CAN[2 + i * 2].Data[5] = commandData[1];
                SendData_CAN[2 + i * 2].Data[6] = commandData[2];
                SendData_CAN[2 + i * 2].Data[7] = commandData[3];

                /* Add DataBytes */
                allData.AddRange(SendData_CAN[2 + i * 2].Data);

                i++;
            }

            /* Calculate CRC for all data */
            var checksum = LegacyCRC.CalcCRC16(allData);

            // Written only after every command frame is in allData. The low byte goes to header
            // byte 6 and the high byte to byte 7, so 0xABCD gives 0xCD, then 0xAB.
            SendData_CAN[0].Data[6] = (byte)(checksum & 0xFF);
            checksum >>= 8;
            SendData_CAN[0].Data[7] = (byte)(checksum & 0xFF);

            return SendData_CAN;
        }

        /// <summary>
        /// Convert single commands to port 46 instructions and batch them in one InstructionBody 
        /// </summary>
        /// <returns>PortDataItem on success; null in error case</returns>
        public override SFDataItem ParseToPort()
        {
            // portData stays null until the last step, so every early return and the catch block
            // yield null.
            PortDataItem portData = null;

            // An empty batch has nothing to send.
            if (!Commands.Any())
                return portData;

            try
            {
                PortDataProtocolHeader pdp_Header = PortDataProtocolHeader.Create();
                // Header version 2.2; the same major version is passed to the body below so that
                // both agree.
                pdp_Header.MajorVersion = 2;
                pdp_Header.MinorVersion = 2;
                pdp_Header.PortID = MsgIDCodes.MsgID046;
                pdp_Header.TimeStamp = Convert.ToUInt64(RealTimeIO.HostTimeStamp);
                pdp_Header.PortIdx = 0;
                pdp_Header.BodyBigEndian = false;
                // TotalSize starts at the header length, and the body payload size is added once
                // the body exists.
                pdp_Header.TotalSize = (UInt32)pdp_Header.ExpectedHeaderLength;

                int canNr = 0;
                var instructions = new List<InstructionBody>();
                foreach (var command in Commands)
                {
                    var instruction = command.GetInstruction();
                    if(instruction != null)
                    {
                        if (SignatureProvider != null)
                        {
                            // The CAN number is looked up from the current command while canNr is
                            // still 0: for the first instruction, and again for later ones as long
                            // as CheckCAN leaves it at 0. The lookup only happens when
                            // SignatureProvider is set; otherwise the item goes out with CAN 0.
                            if (canNr == 0)
                            {
                                int canPort = 0;
                                // If CheckCAN fails and the number it gave is below
                                // VirtualChannel, the whole message is dropped and null is
                                // returned; a failed check that gives a number at or above
                                // VirtualChannel carries on.
                                if (!SmartFrame.App.Manager.ModuleManager.Instance.HWMonitor.CheckCAN(command.CANNumber, ref canNr, ref canPort) && canNr < CommunicationUtils.VirtualChannel)
                                    return portData;
                            }
                            // The instruction's section and ID are the lookup key. From the
                            // returned tuple, Item1 becomes the signature, Item2 the data type and
                            // Item3 the dimension; Item4 and Item5 are not read. A null result
                            // leaves the instruction as GetInstruction built it.
                            var result = SignatureProvider(canNr, Convert.ToInt32(instruction.Section), Convert.ToInt32(instruction.ID));

                            if (result != null)
                            {
                                // Compared before Type is overwritten; when the provider's type
                                // differs, the value is parsed again from ParValue with the new
                                // type.
                                bool dataRefreshRequired = instruction.Type != (SMSInterfaceUtils.DataTypes)result.Item2; //compare with cast, since 'DataTypes' is more a flag nature than a simple enum

                                instruction.Signature = result.Item1;
                                instruction.Type = (SMSInterfaceUtils.DataTypes)result.Item2; //convert to enum

                                instruction.Dim = (InstructionBody.Dimension)result.Item3;

                                if (dataRefreshRequired) //refresh the value, which was parsed wrong earlier, since the datatype was not available yet
                                {
                                    instruction.SetValue(command.ParValue, instruction.Type);
                                }
                            }
                        }
                        instructions.Add(instruction);
                    }
                }

                // Commands whose GetInstruction returned null are skipped; if none remain, there
                // is nothing to send.
                if (!instructions.Any())
                    return null;

                PortDataProtocolBody_046 pdp_Body = PortDataProtocolBody_046.Create(pdp_Header.MajorVersion, false, instructions);
                pdp_Header.TotalSize += Convert.ToUInt32(pdp_Body.Payload.Count);

                var pm = new ProtocolMessage(pdp_Header, pdp_Body);

                // The item is sized to the final TotalSize, which is header plus payload.
                portData = new PortDataItem(Convert.ToInt32(pdp_Header.TotalSize)) {
                Data = pm.convertToByteList(false,false).ToArray(),
                PortID = pdp_Header.PortID,
                PortIdx = pdp_Header.PortIdx,
                HostTime = RealTimeIO.HostTimeStamp,
                CANTime = pdp_Header.TimeStamp,
                CAN = canNr
                };
                return portData;
            }
            catch
            {
                // Any exception while building ends in null instead of propagating.
                return portData;
            }
        }

        /// <summary>
        /// Same log format as the v1-3 batch.
        /// </summary>
        public override void WriteToLog(string prefix, string cmd, int canNr)
        {
            var log = new System.Text.StringBuilder();

            if (!string.IsNullOrEmpty(prefix))
                prefix += ": ";

            log.AppendLine(string.Format("{0}Send {1} Batch with {2} commands:", prefix, UATFormatVersion, Commands.Count()));

            foreach (var command in Commands)
            {
                log.AppendLine(command.GetLogString(string.Empty, cmd, canNr));
            }

            LogFileManager.Log(ParseUtil.TrimEnd(log).ToString());
        }
    }
}
