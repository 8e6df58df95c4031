using SmartFrame.Basic;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace SmartFrame.App.Manager.Helper
{
    /// <summary>
    /// Utility class for SMS command and parameter batching.
    /// </summary>
    public class ParameterBatchHelperUtils
    {
        /// <summary> Default timeout for a batch, milliseconds. </summary>
        public static readonly int DefaultTimeout = 5 * 1000;

        /// <summary> The default maximum number of commands in a UATv4 batch. </summary>
        /// <remarks> Strongly recommended in range 1...20. Must not be 0. </remarks>
        private static int defaultMaxNumberOfUATv4Commands = 10;

        /// <summary>
        /// Gets/Sets the default maximum number of commands in a UATv4 batch.
        /// </summary>
        public static int DefaultMaxNumberOfUATv4Commands
        {
            // Clamped on both read and write, so the value is always between 1 and 20. Example:
            // setting 0 stores 1, and setting 50 stores 20.
            get { return Math.Min(20, Math.Max(1, defaultMaxNumberOfUATv4Commands)); }
            set { defaultMaxNumberOfUATv4Commands = Math.Min(20, Math.Max(1, value)); }
        }

        public static int ConvertUATVersionEnum2Int(UATFormatVersions UATv)
        {
            int UATvInt;
            int nrCANMessages;
            ConvertUATVersionEnum2Int(UATv, out UATvInt, out nrCANMessages);
            return UATvInt;
        }

        public static void ConvertUATVersionEnum2Int(UATFormatVersions UATv, out int UATvInt, out int nrCANMessages)
        {
            // Version 1 and unknown values both map to 1 with two CAN messages. Version 2 uses 3
            // messages, version 3 uses 4 and version 4 uses 3.
            switch (UATv)
            {
                case UATFormatVersions.UATv2:
                    UATvInt = 2;
                    nrCANMessages = 3;
                    break;
                case UATFormatVersions.UATv3:
                    UATvInt = 3;
                    nrCANMessages = 4;
                    break;
                case UATFormatVersions.UATv4:
                    UATvInt = 4;
                    nrCANMessages = 3;
                    break;
                case UATFormatVersions.UATv1:
                default:
                    UATvInt = 1;
                    nrCANMessages = 2;
                    break;
            }
        }

        public static UATFormatVersions ConvertUATVersionInt2Enum(int UATvInt)
        {
            UATFormatVersions UATv;
            int nrCANMessages;
            ConvertUATVersionInt2Enum(UATvInt, out UATv, out nrCANMessages);
            return UATv;
        }

        public static void ConvertUATVersionInt2Enum(int UATvInt, out UATFormatVersions UATv, out int nrCANMessages)
        {
            // Any number other than 2, 3 or 4 falls back to UATv1, so UATVersionAsEnum never
            // reports an invalid version.
            switch (UATvInt)
            {
                case 2:
                    UATv = UATFormatVersions.UATv2;
                    nrCANMessages = 3;
                    break;
                case 3:
                    UATv = UATFormatVersions.UATv3;
                    nrCANMessages = 4;
                    break;
                case 4:
                    UATv = UATFormatVersions.UATv4;
                    nrCANMessages = 3;
                    break;
                case 1:
                default:
                    UATv = UATFormatVersions.UATv1;
                    nrCANMessages = 2;
                    break;
            }
        }

        /// <summary>
        /// Decode the command parameter type.
        /// </summary>
        /// <param name="parType"></param>
        /// <param name="rwMode"></param>
        /// <param name="parDataType"></param>
        public static void DecodeParameterType(int parType, ref ReadWriteModes rwMode, ref DataTypes parDataType)
        {
            CmdParameterTypes type;
            try
            {
                // An enum cast never throws, so an undefined number passes through unchanged and
                // DecodeParameterType leaves rwMode and parDataType as they were.
                type = (CmdParameterTypes)parType;
            }
            catch
            {
                type = CmdParameterTypes.ReadInt;
            }
            DecodeParameterType(type, ref rwMode, ref parDataType);
        }

        /// <summary>
        /// Decodes the command parameter type.
        /// </summary>
        /// <param name="parType">Command parameter type.</param>
        /// <param name="rwMode">OUT. The messages R/W mode.</param>
        /// <param name="parDataType">OUT. The order: int, > virtual float, < ieee745 float.</param>
        public static void DecodeParameterType(CmdParameterTypes parType, ref ReadWriteModes rwMode, ref DataTypes parDataType)
        {
            // Types without a case, such as UnknownParType, leave both ref arguments unchanged.
            // That is why they are ref and not out.
            switch (parType)
            {
                case CmdParameterTypes.WriteInt:
                    rwMode = ReadWriteModes.Write;
                    parDataType = DataTypes.Int;
                    break;
                case CmdParameterTypes.WriteVirtualFloat:
                    rwMode = ReadWriteModes.Write;
                    parDataType = DataTypes.VirtualFloat;
                    break;
                case CmdParameterTypes.WriteIEEE754Float:
                    rwMode = ReadWriteModes.Write;
                    parDataType = DataTypes.IEEE754Float;
                    break;
                case CmdParameterTypes.ReadInt:
                    rwMode = ReadWriteModes.ReadOnly;
                    parDataType = DataTypes.Int;
                    break;
                case CmdParameterTypes.ReadVirtualFloat:
                    rwMode = ReadWriteModes.ReadOnly;
                    parDataType = DataTypes.VirtualFloat;
                    break;
                case CmdParameterTypes.ReadIEEE754Float:
                    rwMode = ReadWriteModes.ReadOnly;
                    parDataType = DataTypes.IEEE754Float;
                    break;
                case CmdParameterTypes.ReadIntSecurity1G:
                    rwMode = ReadWriteModes.ReadOnly;
                    parDataType = DataTypes.Int;
                    break;
                case CmdParameterTypes.ReadVirtualFloatSecurity1G:
                    rwMode = ReadWriteModes.ReadOnly;
                    parDataType = DataTypes.VirtualFloat;
                    break;
                case CmdParameterTypes.WriteReadInt:
                    rwMode = ReadWriteModes.WriteRead;
                    parDataType = DataTypes.Int;
                    break;
                case CmdParameterTypes.WriteReadVirtualFloat:
                    rwMode = ReadWriteModes.WriteRead;
                    parDataType = DataTypes.VirtualFloat;
                    break;
                case CmdParameterTypes.WriteReadIEEE754Float:
                    rwMode = ReadWriteModes.WriteRead;
                    parDataType = DataTypes.IEEE754Float;
                    break;
            }
        }
        public const string NotFoundString = "not found";
        protected const string WrongCRC = "wrong CRC";
        protected const string unknownTypeString = "unknown type";

        /// <summary>
        /// String definitions.
        /// </summary>
        public static string strCAN { get { return ParameterBatchHelperUtils.CANString; } }
        public const string CANString = "CAN";
        /// <summary>
        /// Macro definitions.
        /// </summary>
        public const string BusMacro = "$" + CANString;
        public const string SensorIDMacro = "$SENSORID";
        public const string CoProcIDMacro = "$COPROCID";
        public const string TMIBMacro = "$TMIB";
        public const string NoMatchMacro = "$SKIP_IT";
        private const string responseErr = "response <{0}>";

        public const int POS_ACTION_MAGICNUMBER = 255;
        public const int POS_PARNR_MAGICNUMBER = 255;
        public const int POS_PARTYPE_MAGICOFFSET = 32;

        #region static methods

        /// <summary>
        /// Return the command bus string based an the bus number.
        /// </summary>
        /// <param name="BusNr">Bus number 1-3.</param>
        /// <returns>String such as "CAN2".</returns>
        public static string Bus(int BusNr)
        {
            return ParameterBatchHelperUtils.strCAN + BusNr.ToString();
        }

        /// <summary>
        /// Resolve the bus number according to the given definition.
        /// </summary>
        /// <param name="definition">E.g. "CAN2" or "$CAN".</param>
        /// <param name="busNo">For use with "$CAN".</param>
        /// <returns>The bus number to use.</returns>
        public static int getBusNo(string definition, int busNo)
        {
            if (string.IsNullOrWhiteSpace(definition))
                return 1;
            string def = definition.ToUpper();
            // "$CAN" anywhere in the definition selects the caller's bus. Otherwise the digits are
            // parsed, and results below 1 become bus 1.
            if (def.Contains(ParameterBatchHelperUtils.BusMacro))
                return busNo;
            busNo = ParseUtil.getNo(def);
            if (1 > busNo)
                busNo = 1;
            return busNo;
        }

        /// <summary>
        /// Resolve the device ID according to the given definition.
        /// </summary>
        /// <param name="definition">E.g. "TMIB3" or "$TMIB".</param>
        /// <param name="id">For use with "$SENSORID" or "$TMIB"</param>
        /// <returns>The device ID to use.</returns>
        public static int getDevID(string definition, int id)
        {
            if (string.IsNullOrWhiteSpace(definition))
                return 0;
            string def = definition.ToUpper();
            // "$SENSORID" or "$TMIB" anywhere in the definition returns the caller's id.
            // "$COPROCID" must match exactly and only applies when id is a sensor ID, in which
            // case the id is offset by 52.
            if (def.Contains(ParameterBatchHelperUtils.SensorIDMacro)
                || def.Contains(ParameterBatchHelperUtils.TMIBMacro))
                return id;
            if (ParameterBatchHelperUtils.CoProcIDMacro.Equals(def) && Unit.IsSensorID(id))
                return id + 52;
            id = ParseUtil.getNo(def);
            // A parsed id below 0 becomes 0.
            if (0 > id)
                id = 0;
            return id;
        }

        /// <summary>
        /// Converts the parameter value of a command so it is ready to use with NetExecutor message generation.
        /// </summary>
        /// <param name="commandToSend">Command to send.</param>
        /// <returns>The converted parameter value.</returns>
        public static object getParValue(SMSCommand commandToSend)
        {
            object value;
            switch (commandToSend.Format)
            {
                case DataTypes.Int:
                    // could have 32bit signed/unsigned
                    long lNumeric = HelperMethods.Instance.ParseToInt64(commandToSend.ParValue);
                    // Accepts the full 32-bit unsigned range. Values above int.MaxValue are
                    // reinterpreted bitwise as a negative int, so 4294967295 becomes -1. Anything
                    // above uint.MaxValue throws.
                    if (lNumeric > uint.MaxValue)
                        throw new System.Exception();
                    if (lNumeric > int.MaxValue)
                        value = BitConverter.ToInt32(BitConverter.GetBytes(lNumeric), 0);
                    else
                        value = (int)lNumeric;
                    break;
                case DataTypes.VirtualFloat:
                    float lVfNumeric = HMIConverter.getFloat(commandToSend.ParValue);
                    // A virtual float is limited to plus or minus 2048 and sent as an int scaled
                    // by 1,000,000, rounded half away from zero. Example: 1.2345675 gives 1234568,
                    // and -0.0000005 gives -1. At 2048 the scaled value 2,048,000,000 still fits
                    // in an int.
                    if (Math.Abs(lVfNumeric) > 2048.0f)
                        throw new System.Exception();
                    int tempValue;
                    if (lVfNumeric < 0.0f)
                        tempValue = (int)((lVfNumeric * 1000000.0) - 0.5);
                    else
                        tempValue = (int)((lVfNumeric * 1000000.0) + 0.5);
                    value = tempValue;
                    break;
                case DataTypes.IEEE754Float:
                    value = HMIConverter.getFloat(commandToSend.ParValue);
                    break;
                default:
                    value = null;
                    break;
            }
            return value;
        }

        public static object CreateUATID(int deviceID, int busNr, int action, int parNr, int result, int uatVersion,
            ushort index1, ushort index2, ushort index3, ushort index4,
            ushort index5, ushort index6, ushort index7, ushort index8)
        {
            return UATResponse.Create(deviceID, busNr, action, parNr, result, uatVersion,
                index1, index2, index3, index4, index5, index6, index7, index8);
        }
        #endregion

        #region Utility methods for making batches

        /// <summary>
        /// Class that stores a UAT response.
        /// </summary>
        public class UATResponse : UATParameterQueryToSend, IEquatable<UATResponse>
        {
            public static UATResponse CreateReceived(int deviceID,
                                                     int busNr,
                                                     int action,
                                                     int parNr,
                                                     int parType,
                                                     int parIntValue,
                                                     float parFloatValue,
                                                     int result,
                                                     int crc,
                                                     int uatVersion,
                                                     ushort index1,
                                                     ushort index2,
                                                     ushort index3,
                                                     ushort index4,
                                                     ushort index5,
                                                     ushort index6,
                                                     ushort index7,
                                                     ushort index8)
            {
                // Log
                if (LogCmdRead)
                {
                    switch (uatVersion)
                    {
                        case 1:
                        case 2:
                        case 3:
                        case 4:
                            LogFileManager.Log(
                                string.Format("UATv{0} received:      ", uatVersion)
                                + Bus(busNr).PadLeft(6) + ", Dev" + deviceID.ToString().PadLeft(3)
                                + ", Act" + action.ToString().PadLeft(5) + ", Par" + parNr.ToString().PadLeft(4)
                                + ", Value" + GetValueString(parIntValue, parFloatValue)
                                + ", CRC " + crc + ", Result " + result
                                + ParameterBatchHelperUtils.GetUATIndexString(uatVersion, index1, index2, index3, index4, index5, index6, index7, index8)
                                );
                            break;
                        default:
                            LogFileManager.Instance.WriteToLogFile("Unknown UAT Version!: " + uatVersion, SwitchLevel.Error);
                            break;
                    }
                }
                return Create(deviceID, busNr, action, parNr, result, uatVersion,
                    index1, index2, index3, index4, index5, index6, index7, index8);
            }

            public static UATResponse Create(int deviceID,
                                             int busNr,
                                             int action,
                                             int parNr,
                                             int result,
                                             int uatVersion,
                                             ushort index1,
                                             ushort index2,
                                             ushort index3,
                                             ushort index4,
                                             ushort index5,
                                             ushort index6,
                                             ushort index7,
                                             ushort index8)
            {
                UATResponse com = null;
                // Only versions 1 to 4 are built. Any other version returns null, so callers must
                // check for it.
                switch (uatVersion)
                {
                    case 1:
                        com = new UATResponse(deviceID, busNr, action, parNr, result);
                        break;
                    case 2:
                        com = new UATResponse(deviceID, busNr, action, parNr, result, index1, index2, index3, index4);
                        break;
                    case 3:
                        com = new UATResponse(deviceID, busNr, action, parNr, result, index1, index2, index3, index4, index5, index6, index7, index8);
                        break;
                    case 4:
                        com = new UATResponse(deviceID, busNr, action, parNr, result, index1, index2);
                        break;
                }
                return com;
            }

            public UATResultCode Result { get; private set; } = UATResultCode.Unknown;

            private UATResponse(int deviceID, int busNr, int action, int parNr, int result)
                : base(action, parNr, null, ReadWriteModes.ReadOnly, DataTypes.Int, null, busNr, null, deviceID, false)
            {
                SetResult(result);
            }
            private UATResponse(int deviceID, int busNr, int action, int parNr, int result,
                ushort index1, ushort index2, ushort index3, ushort index4)
: base(action, parNr, null, ReadWriteModes.ReadOnly, DataTypes.Int, null, busNr, null, deviceID, false,
index1, index2, index3, index4)
            {
                SetResult(result);
            }
            private UATResponse(int deviceID, int busNr, int action, int parNr, int result,
                ushort index1, ushort index2, ushort index3, ushort index4,
                ushort index5, ushort index6, ushort index7, ushort index8)
: base(action, parNr, null, ReadWriteModes.ReadOnly, DataTypes.Int, null, busNr, null, deviceID, false,
index1, index2, index3, index4, index5, index6, index7, index8)
            {
                SetResult(result);
            }
            /// <summary>
            /// The version 4 response passes through the MessageType constructor with
            /// ParameterRead, which sets NoReadBack to false and the mode to ReadOnly, like the
            /// other response constructors.
            /// </summary>
            private UATResponse(int deviceID, int busNr, int action, int parNr, int result,
                ushort index1, ushort index2)
                : base(action, parNr, null, MessageType.ParameterRead, DataTypes.Int, null, busNr, null, deviceID, index1, index2)
            {
                SetResult(result);
            }

            public object ResponseValue(int parType, int parIntValue, float parFloatValue)
            {
                switch (Result)
                {
                    case UATResultCode.OK:
                        switch (UATVersion)
                        {
                            // Version 4 uses plain type codes: 0 returns the int value, and 1 or 2
                            // return the float value. Any other code falls through to "unknown
                            // type".
                            case 4: //Actually no type data in response. For Set it is unknown what type was sent, for Get the Check operation requires type. Requested value was sent earlier.
                                switch (parType)
                                {
                                    case 0:
                                        return parIntValue;
                                    case 1:
                                    case 2:
                                        return parFloatValue;
                                }
                                break;
                            default:
                                // Versions below 4 decode the type through CmdParameterTypes.
                                // Undefined or write-only types fall through to "unknown type".
                                switch (LegacyTypeFromInt(parType))
                                {
                                    case CmdParameterTypes.ReadInt:
                                    case CmdParameterTypes.WriteReadInt:
                                    case CmdParameterTypes.ReadIntSecurity1G:
                                        return parIntValue;
                                    case CmdParameterTypes.ReadVirtualFloat:
                                    case CmdParameterTypes.WriteReadVirtualFloat:
                                    case CmdParameterTypes.ReadVirtualFloatSecurity1G:
                                    case CmdParameterTypes.ReadIEEE754Float:
                                    case CmdParameterTypes.WriteReadIEEE754Float:
                                        return parFloatValue;
                                }
                                break;
                        }
                        return unknownTypeString;
                    case UATResultCode.CRCError:
                    case UATResultCode.CRCErrorSF:
                        return WrongCRC;
                    default:
                        return string.Format(responseErr, Result);
                }
            }

            public bool RetryReasonable { get { return !ResultIsFinal(Result); } }

            /// <summary>
            /// Returns true only for InvalidDataType, Timeout, AccessLevel and every code without a
            /// case, and false for OK, Unknown, CRC, packet, overrun and execution errors.
            /// RetryReasonable is the negation, so OK also counts as retryable.
            /// </summary>
            public static bool ResultIsFinal(UATResultCode result)
            {
                switch (result)
                {
                    case UATResultCode.OK:
                    case UATResultCode.Unknown:
                    case UATResultCode.CRCError:
                    case UATResultCode.CRCErrorSF:
                    case UATResultCode.IncompletePacket:
                    case UATResultCode.BufferOverrun:
                    case UATResultCode.PacketError:
                    case UATResultCode.ExecutionError:
                        return false;
                    case UATResultCode.InvalidDataType:
                    case UATResultCode.Timeout:
                    case UATResultCode.AccessLevel:
                    default:
                        return true;
                }
            }

            private void SetResult(int value)
            {
                Result = ResultCodeFromInt(value);
            }

            private static UATResultCode ResultCodeFromInt(int c)
            {
                // Codes outside the enum become Unknown instead of an undefined enum value.
                if (!Enum.IsDefined(typeof(UATResultCode), c))
                {
                    // value is out of range
                    return UATResultCode.Unknown;
                }
                return (UATResultCode)c;
            }

            private static CmdParameterTypes LegacyTypeFromInt(int t)
            {
                if (!Enum.IsDefined(typeof(CmdParameterTypes), t))
                {
                    // value is out of range
                    return CmdParameterTypes.UnknownParType;
                }
                return (CmdParameterTypes)t;
            }

            /// <summary>
            /// Equals dispatches to the base UATParameterQueryToSend.Equals, so a response compares
            /// by version, action, bus, device, parameter number, free CAN flags and the indices
            /// used by its version.
            /// </summary>
            bool IEquatable<UATResponse>.Equals(UATResponse other)
            {
                return this.Equals(other);
            }

            public override int GetHashCode()
            {
                // The fields are XORed according to the UAT version, mirroring the fields Equals
                // compares for that version, so equal responses always hash alike. Version 4 mixes
                // in only indices 1 and 2.
                int hash = DeviceID ^ BusNr ^ Action ^ ParNr ^ UATVersion;
                if (UATVersion > 1)
                {
                    hash ^= UATv2Index1 ^ UATv2Index2;
                    if (UATVersion < 4)
                        hash ^= UATv2Index3 ^ UATv2Index4;
                }
                // Indices 5 to 8 are mixed in only for versions 2 and 3. Version 2 leaves them at
                // zero, so XORing them changes nothing there.
                if (CalcUtil.IsInRange(UATVersion, 2, 3))
                    hash ^= UATv3Index5 ^ UATv3Index6 ^ UATv3Index7 ^ UATv3Index8;
                return hash;
            }
        }

        /// <summary>
        /// Class that stores a UAT send/receive parameter command.
        /// </summary>
        public class UATParameterQueryToSend : ParameterQueryToSend, IEquatable<UATParameterQueryToSend>
        {
            public UATFormatVersions UATVersionAsEnum
            {
                get => ParameterBatchHelperUtils.ConvertUATVersionInt2Enum(UATVersion);
                set => UATVersion = ParameterBatchHelperUtils.ConvertUATVersionEnum2Int(value);
            }

            public int UATVersion { get; set; }
            public ushort UATv2Index1 { get; set; }
            public ushort UATv2Index2 { get; set; }
            public ushort UATv2Index3 { get; set; }
            public ushort UATv2Index4 { get; set; }
            public ushort UATv3Index5 { get; set; }
            public ushort UATv3Index6 { get; set; }
            public ushort UATv3Index7 { get; set; }
            public ushort UATv3Index8 { get; set; }
            public bool FreeCAN { get; set; }
            public bool FreeCANFD { get; set; }
            public MessageType MessageType { get; set; }
            public byte[] FDData;

            #region CACS Methods
            public UATParameterQueryToSend(int action, int parNr, object value, ReadWriteModes rwMode, DataTypes parDataType, string busString, int busNr, string deviceString, int deviceID,
                bool noReadBack)
                : base(action, parNr, value, rwMode, parDataType, busString, busNr, deviceString, deviceID, noReadBack)
            {
                UATVersion = 1;
            }

            public UATParameterQueryToSend(int action, int parNr, object value, ReadWriteModes rwMode, DataTypes parDataType,
                string busString, int busNr, string deviceString, int deviceID, bool noReadBack,
                ushort index1,
                ushort index2,
                ushort index3,
                ushort index4)
                : base(action, parNr, value, rwMode, parDataType, busString, busNr, deviceString, deviceID, noReadBack)
            {
                UATVersion = 2;
                UATv2Index1 = index1;
                UATv2Index2 = index2;
                UATv2Index3 = index3;
                UATv2Index4 = index4;
            }

            public UATParameterQueryToSend(int action, int parNr, object value, ReadWriteModes rwMode, DataTypes parDataType,
                string busString, int busNr, string deviceString, int deviceID, bool noReadBack,
                ushort index1, ushort index2, ushort index3, ushort index4, ushort index5, ushort index6, ushort index7, ushort index8)
                : base(action, parNr, value, rwMode, parDataType, busString, busNr, deviceString, deviceID, noReadBack)
            {
                UATVersion = 3;
                UATv2Index1 = index1;
                UATv2Index2 = index2;
                UATv2Index3 = index3;
                UATv2Index4 = index4;
                UATv3Index5 = index5;
                UATv3Index6 = index6;
                UATv3Index7 = index7;
                UATv3Index8 = index8;
            }
            #endregion

            #region FreeCAN methods
            /// <summary>
            /// Used to add a Free CAN / FD message packet to a batch.
            /// </summary>
            /// <param name="ident">Identifier of the message [1,2048]</param>
            /// <param name="busString">String name of the bus that the command will go out on</param>
            /// <param name="busNr">The int number of the bus that the command will go out on</param>
            /// <param name="deviceString">String name of the device recieving the commmand</param>
            /// <param name="deviceID">The int ID of the device recieving the commmand</param>
            /// <param name="d">The Figerprint to be sent in the commamd, this contains the number of bytes to be sent [0,64]</param>
            public UATParameterQueryToSend(int ident, string busString, int busNr, string deviceString, int deviceID, params byte[] d)
                : base(65535, 255, ident, ReadWriteModes.Write, DataTypes.Int, busString, busNr, deviceString, deviceID, true)
            {
                // Treat the free can message as a UAT v3 message to reuse the sending protocol
                UATVersion = 3;

                UATv2Index1 = 0;
                UATv2Index2 = 0;
                UATv2Index3 = 0;
                UATv2Index4 = 0;
                UATv3Index5 = 0;
                UATv3Index6 = 0;
                UATv3Index7 = 0;
                UATv3Index8 = 0;

                if (d.Length > 0)
                {
                    FDData = new byte[d.Length];
                    Buffer.BlockCopy(d, 0, FDData, 0, d.Length);
                    // Up to 8 data bytes go as a classic free CAN frame, more as CAN FD. With no
                    // data bytes, FDData stays null and neither flag is set.
                    FreeCAN = (8 >= d.Length);
                    FreeCANFD = !FreeCAN;
                    // Adds 1 at bit 48, just above the 16-bit bus field, so a free CAN query gets
                    // a QueryID distinct from a normal query with the same action, parameter,
                    // device and bus.
                    QueryID += 1L << 48;
                }
            }
            #endregion

            #region UATv4 specific methods
            /// <summary>
            /// Constructs a new UAT v4 command.
            /// The read/write mode is set based on the message type.
            /// </summary>
            /// <param name="action">Action</param>
            /// <param name="parNr">Parameter number</param>
            /// <param name="value">Value</param>
            /// <param name="messageType">The type of UAT v4 message</param>
            /// <param name="parDataType">Parameter data type</param>
            /// <param name="busString">Bus string</param>
            /// <param name="busNr">Bus ID</param>
            /// <param name="deviceString">Device string</param>
            /// <param name="deviceID">Device ID</param>
            /// <param name="index1">First UAT v4 index</param>
            /// <param name="index2">Second UAT v4 index</param>
            public UATParameterQueryToSend(
                int action, int parNr, object value,
                MessageType messageType,
                DataTypes parDataType,
                string busString, int busNr, string deviceString, int deviceID,
                ushort index1, ushort index2)
            : base(action, parNr, value, ToRWMode(messageType), parDataType, busString, busNr, deviceString, deviceID, ToNoReadBack(messageType))
            {
                UATVersion = 4;
                UATv2Index1 = index1;
                UATv2Index2 = index2;

                MessageType = messageType;
            }


            /// <summary>
            /// Indices must be present and have to match.
            /// Message data must be equal to the parameter value.
            /// </summary>
            /// <param name="other"></param>
            /// <returns></returns>
            public bool Equals(UATParameterQueryToSend other)
            {
                // Value is not compared, so two queries that differ only in value count as equal.
                // AddQuery relies on this through List.Contains.
                if (UATVersion != other.UATVersion
                    || Action != other.Action
                    || BusNr != other.BusNr
                    || DeviceID != other.DeviceID
                    || ParNr != other.ParNr
                    || FreeCAN != other.FreeCAN
                    || FreeCANFD != other.FreeCANFD)
                    return false;
                // Versions 2 and 3 compare indices 1 to 4, version 3 also compares 5 to 8, and
                // version 4 compares only 1 and 2. Version 1 compares no indices.
                if (UATVersion == 2 || UATVersion == 3)
                {
                    if (UATv2Index1 != other.UATv2Index1
                        || UATv2Index2 != other.UATv2Index2
                        || UATv2Index3 != other.UATv2Index3
                        || UATv2Index4 != other.UATv2Index4)
                        return false;
                }
                if (UATVersion == 3)
                {
                    if (UATv3Index5 != other.UATv3Index5
                        || UATv3Index6 != other.UATv3Index6
                        || UATv3Index7 != other.UATv3Index7
                        || UATv3Index8 != other.UATv3Index8)
                        return false;
                }
                if (UATVersion == 4)
                {
                    if (UATv2Index1 != other.UATv2Index1
                        || UATv2Index2 != other.UATv2Index2)
                        return false;
                }
                return true;
            }
            #endregion

            public string GetUATMessageType()
            {
                if (ParameterBatchHelperUtils.ConvertUATVersionInt2Enum(UATVersion) != UATFormatVersions.UATv4)
                {
                    // Read/Write
                    return CommandUtil.RWString(ReadWriteMode);
                }
                else
                {
                    // Command/ParameterRW/ParameterR/ParameterW/Status
                    return CommandUtil.MessageTypeString(MessageType);
                }
            }

            public override SMSCommand ToCommand(bool sendInBatchMode, bool forceSendingPause)
            {
                SMSCommand com = base.ToCommand(sendInBatchMode, forceSendingPause);
                com.UATFormatVersion = ParameterBatchHelperUtils.ConvertUATVersionInt2Enum(UATVersion);
                com.UATv2Index1 = UATv2Index1;
                com.UATv2Index2 = UATv2Index2;
                com.UATv2Index3 = UATv2Index3;
                com.UATv2Index4 = UATv2Index4;
                com.UATv3Index5 = UATv3Index5;
                com.UATv3Index6 = UATv3Index6;
                com.UATv3Index7 = UATv3Index7;
                com.UATv3Index8 = UATv3Index8;
                com.SendAsUAT = true;
                com.MessageType = MessageType;

                // FDData is only copied when a free CAN flag is set. com.FDData must already hold
                // at least Length bytes.
                if (FDData != null && ((FreeCAN || FreeCANFD)))
                {
                    com.SendAsFD = FreeCANFD;
                    com.SendAsFree = FreeCAN;
                    com.Length = FDData.Length;
                    Buffer.BlockCopy(FDData, 0, com.FDData, 0, com.Length);
                }

                // Passing -1 here re-derives the parameter type after the format and mode have
                // been set. This call also follows the base call, so it runs again after the UAT
                // fields are set.
                com.SetCommandParameterType(-1);
                return com;
            }

            public override string GetLogString()
            {
                if (FreeCANFD || FreeCAN)
                {
                    int ID = Convert.ToInt32(Value);
                    string Type = FreeCANFD ? "FD  " : "Free";

                    StringBuilder sb = new StringBuilder(
                        string.Format("{0} send ({1}): {2}, Dev{3}, Ident 0x{4}",
                                      Type,
                                      CommandUtil.RWString(ReadWriteModes.Write),
                                      BusString.PadLeft(6),
                                      DeviceString.PadLeft(3),
                                      ID.ToString("X4")));

                    if (FDData != null)
                    {
                        sb.Append(string.Format(", Len{0} [{1}",
                                                FDData.Length.ToString().PadLeft(3),
                                                FDData[0].ToString("X2")));
                        for (int i = 1; i < FDData.Length; ++i)
                        {
                            sb.Append(string.Format(", {0}", FDData[i].ToString("X2")));
                        }
                    }
                    sb.Append("]");
                    return sb.ToString();
                }
                else
                {
                    return string.Format(
                        "UATv{0} send ({1}):{2}, Dev{3}, Act{4}, Par{5}, Value{6} {7}, Attempt {8} {9}",
                        UATVersion,
                        GetUATMessageType(),
                        BusString.PadLeft(6),
                        DeviceString.PadLeft(3),
                        Action.ToString().PadLeft(5), ParNr.ToString().PadLeft(4),
                        GetValueString(Value),
                        GetUATIndexString(UATVersion),
                        SendAttemptsCount,
                        IsOptional ? ", Optional" : string.Empty);
                }
            }

            public string GetUATIndexString(int UATVersion)
            {
                return ParameterBatchHelperUtils.GetUATIndexString(UATVersion, UATv2Index1, UATv2Index2,
                    UATv2Index3, UATv2Index4, UATv3Index5, UATv3Index6, UATv3Index7, UATv3Index8);
            }

            #region UAT v4 helper methods

            /// <summary>
            /// Returns the final R/W mode for a UAT v4 message type.
            /// </summary>
            /// <param name="type"></param>
            /// <returns></returns>
            public static ReadWriteModes ToRWMode(MessageType type)
            {
                switch (type)
                {
                    case MessageType.Command:
                    case MessageType.ParameterWrite:
                        // Write
                        return ReadWriteModes.Write;
                    case MessageType.Status:
                    case MessageType.ParameterRead:
                        return ReadWriteModes.ReadOnly;
                    case MessageType.ParameterWriteRead:
                        return ReadWriteModes.WriteRead;
                    default:
                        // Unrecognized message types are treated as writes. ToNoReadBack likewise
                        // returns true for them, so they are never read back.
                        return ReadWriteModes.Write;
                }
            }

            /// <summary>
            /// Returns the NoReadBack value for a UAT v4 message type.
            /// </summary>
            /// <param name="type"></param>
            /// <returns></returns>
            public static bool ToNoReadBack(MessageType type)
            {
                switch (type)
                {
                    case MessageType.ParameterRead:
                    case MessageType.ParameterWriteRead:
                    case MessageType.Status:
                        return false;
                    case MessageType.Command:
                    case MessageType.ParameterWrite:
                    default:
                        return true;
                }
            }

            /// <summary>
            /// Gets the generic UAT v4 message type from the legacy R/W mode.
            /// </summary>
            /// <param name="mode"></param>
            /// <returns></returns>
            public static MessageType ToMessageType(ReadWriteModes mode)
            {
                switch (mode)
                {
                    case ReadWriteModes.Write:
                        return MessageType.ParameterWrite;
                    case ReadWriteModes.WriteRead:
                        return MessageType.ParameterWriteRead;
                    case ReadWriteModes.ReadOnly:
                    default:
                        return MessageType.ParameterRead;
                }
            }
            #endregion

            public static DataTypes GetDataType(object value, bool isUAT)
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                // Integral types up to 32 bits map to Int. A long value hits the throw below.
                if (value is int || value is uint || value is ushort || value is short || value is char || value is byte)
                    return DataTypes.Int;
                if (value is float || value is double)
                {
                    // Floats are sent as VirtualFloat outside UAT and as IEEE754 floats in UAT.
                    if (!isUAT)
                        return DataTypes.VirtualFloat;
                    else
                        return DataTypes.IEEE754Float;
                }
                throw new InvalidOperationException("Invalid value type.");
            }
        }
        #endregion

        #region Locking class
        /// <summary>
        /// Helper class that lets you lock a batch for sequential sending.
        /// </summary>
        public class BatchLock : IDisposable
        {
            public object Master { get; private set; }
            public object Owner { get; private set; }

            // Lock object required to ensure synchronization to prevent race conditions
            // between multiple envrionment threads.
            private object internalLock = new object();

            public bool IsLocked { get { return Owner != null; } }


            /// <summary>
            /// Creates a new lock object to handle sending in sequential mode.
            /// </summary>
            /// <param name="master">The object which holds the lock.</param>
            public BatchLock(object master)
            {
                Master = master;
            }

            /// <summary>
            /// Try to lock the batch for sequential sending.
            /// </summary>
            /// <param name="caller">Object calling for the lock.</param>
            /// <returns>True if locked until Release() is called.</returns>
            public bool TryLock(object caller)
            {
                // Synchronization block to prevent race condition.
                lock (internalLock)
                {
                    // Re-locking by the current owner succeeds, so TryLock is reentrant for the
                    // same caller.
                    if (IsLocked && !HasLock(caller))
                        return false;

                    Owner = caller;
                    return true;
                }
            }

            /// <summary>
            /// Try to release a lock previously obtained by TryLock().
            /// If the locking object called this method, it will release the lock.
            /// </summary>
            /// <param name="caller">Object calling for release.</param>
            /// <returns>True if release was successful, false otherwise.</returns>
            public bool Release(object caller)
            {
                // Synchronization block to prevent race condition.
                lock (internalLock)
                {
                    if (!HasLock(caller))
                        return false;

                    Owner = null;
                    return true;
                }
            }

            /// <summary>
            /// Checks if the given object has the lock.
            /// </summary>
            /// <param name="caller">Object to check.</param>
            /// <returns>True if object has the lock, false otherwise.</returns>
            public bool HasLock(object caller)
            {
                // Synchronization block to prevent race condition.
                lock (internalLock)
                    return Owner == caller;
            }

            /// <summary>
            /// Dispose pattern. This releases all references to the master and caller objects.
            /// </summary>
            public void Dispose()
            {
                Master = null;
                // Owner is cleared without taking internalLock.
                Owner = null;
            }

            /// <summary>
            /// Gets a string representation of this lock.
            /// If debugging, we want to know which objects hold this lock.
            /// </summary>
            /// <returns>A descriptive string.</returns>
            public override string ToString()
            {
                // Master is dereferenced directly, so calling this after Dispose throws. Owner may
                // be null.
                return string.Format("Master: [{0} Owner: [{1}]]", Master.ToString(), Owner?.ToString());
            }
        }
        #endregion

        #region Base batch class
            #region CACS batch fields and methods

            /// <summary>
            /// Returns a string which specifies the UATIndex numbers used.
            /// </summary>
            /// <param name="UATVersion"></param>
            /// <returns></returns>
            public static string GetUATIndexString(int UATVersion, int i1 = 0, int i2 = 0,
                            int i3 = 0, int i4 = 0, int i5 = 0, int i6 = 0, int i7 = 0, int i8 = 0)
            {
                switch (UATVersion)
                {
                    case 2:
                        return string.Format(
                            " [{0}, {1}, {2}, {3}]", i1.ToString().PadLeft(4), i2.ToString().PadLeft(4),
                            i3.ToString().PadLeft(4), i4.ToString().PadLeft(4));
                    case 3:
                        return string.Format(
                            " [{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}]", i1.ToString().PadLeft(4),
                            i2.ToString().PadLeft(4), i3.ToString().PadLeft(4), i4.ToString().PadLeft(4),
                            i5.ToString().PadLeft(4), i6.ToString().PadLeft(4), i7.ToString().PadLeft(4),
                            i8.ToString().PadLeft(4));
                    case 4:
                        return string.Format(
                            " [{0}, {1}]", i1.ToString().PadLeft(4), i2.ToString().PadLeft(4));
                    case 1:
                    default:
                        return string.Empty;
                }
            }

            private static string getValueString(long intValue, float floatValue)
            {
                return intValue.ToString().PadLeft(8) + " | " + floatValue.ToString("F3").PadLeft(10);
            }

            public static string GetValueString(object value)
            {
                // Convert.ToInt64 throws for values that are not convertible, such as null or a
                // dictionary.
                return  (value is float || value is double ? " float" : " int  ")
                        + getValueString(Convert.ToInt64(value), Convert.ToSingle(value));
            }

            public static string GetValueString(long intValue, float floatValue)
            {
                return " any  " + getValueString(intValue, floatValue);
            }
            #endregion

            #region Other CACS methods
            public static bool LogCmdSend = false;
            public static bool LogCmdRead = false;
            public static bool LogCmdAdd = false;

            /// <summary>
            /// Meant for taking the number of receivers (commands) out of the original data structure.
            /// </summary>
            /// <param name="set">Dictionary of sensor ids and ordered list of bus nrs and whether to activate or not.</param>
            /// <returns>Dictionary containing sensor ids and a list of bus numbers that are true for receiving command.</returns>
            public static IDictionary<int, IList<int>> getCommandReceiverDevices(IDictionary<int, List<Tuple<int, int, bool>>> set)
            {
                var commands = new Dictionary<int, IList<int>>();
                if(set != null)
                {
                    foreach(var deviceList in set.Values)
                    {
                        foreach(var entry in deviceList)
                        {
                            if(entry.Item3) //only add if checkbox was true
                            {
                                // Device ids are collected across all outer keys. A bus number
                                // appears twice if it is enabled twice.
                                if(!commands.ContainsKey(entry.Item1))
                                {
                                    commands[entry.Item1] = new List<int>();
                                }
                                commands[entry.Item1].Add(entry.Item2); //adding BUS here
                            }
                        }
                    }
                }
                return commands;
            }

            /// <summary>
            /// Meant to skip devices that exist on disabled buses.
            /// </summary>
            /// <param name="defDevices">Original list which contains devices on all buses. Bus ids start at 1. Bus id 555 is used to indicate all.</param>
            /// <param name="activeBuses">List of currently active buses.</param>
            /// <returns>List of device ids that are on active buses and with bus nrs.</returns>
            public static IList<Tuple<int, int, int>> getAvailableDevices(IList<Tuple<int, int, int>> defDevices, IList<int> activeBuses)
            {
                IList<Tuple<int, int, int>> devices = new List<Tuple<int, int, int>>();
                if(defDevices != null && activeBuses != null)
                {
                    foreach(var entry in defDevices)
                    {
                        if(activeBuses.Contains(entry.Item2))
                        {
                            devices.Add(entry);
                        }
                    }
                }
                // When no device is on an active bus, a single placeholder is returned: device 0,
                // on bus 1 if bus 1 is active or the list is empty, otherwise on the first active
                // bus.
                if(devices.Count == 0) {
                    int deviceId = 1;
                    if(activeBuses != null && !activeBuses.Contains(deviceId) && 0 < activeBuses.Count) {
                        deviceId = activeBuses[0];
                    }
                    devices.Add(new Tuple<int, int, int>(0, deviceId, 0));
                }

                return devices;
            }

            /// <summary>
            /// Meant to generate a complete list of devices that are reachable (including youngest QRF state).
            /// </summary>
            /// <param name="orgList">Original list which contains all possible devices not taking youngest QRF states into account.</param>
            /// <param name="devices">List of device ids and their bus nrs.</param>
            /// <returns>Dictionary of sensor ids and an ordered list of bus nrs and enabled state (true==on).</returns>
            public static IDictionary<int, List<Tuple<int, int, bool>>> getAdjustSendCommandsReceiver(IDictionary<int, List<Tuple<int, int, bool>>> orgList, IList<Tuple<int, int, int>> devices)
            {
                var sendCommandReceiver = new Dictionary<int, List<Tuple<int, int, bool>>>();
                if (devices != null)
                {
                    foreach (var pair in devices)
                    {
                        if (!sendCommandReceiver.ContainsKey(pair.Item1))
                        {
                            sendCommandReceiver[pair.Item1] = new List<Tuple<int, int, bool>>();
                        }

                        // Put new ones in as active
                        bool enable = GetEnableStateForBusIdPairFromOrgList(orgList, pair);

                        sendCommandReceiver[pair.Item1].Add(
                            new Tuple<int, int, bool>(pair.Item2, pair.Item3, enable));
                    }
                }
                return sendCommandReceiver;
            }

            private static bool GetEnableStateForBusIdPairFromOrgList(IDictionary<int, List<Tuple<int, int, bool>>> orgList, Tuple<int, int, int> device)
            {
                // orgList must not be null. Entries match on both tuple fields, and devices not
                // found default to enabled.
                if (orgList.ContainsKey(device.Item1))
                {
                    foreach (var pair in orgList[device.Item1])
                    {
                        if (pair.Item1 == device.Item2 && pair.Item2 == device.Item3)
                        {
                            return pair.Item3;
                        }
                    }
                }

                // default
                return true;
            }
            #endregion
        #endregion

        #region Parameter batching
        /// <summary>
        /// Base class for parameter batching.
        /// </summary>
        /// <typeparam name="TQuery"></typeparam>
        public abstract class ParameterBatchToSend<TQuery> where TQuery : ParameterQueryToSend
        {
            /// <summary>
            /// Flag that indicates if this batch should be sent sequential.
            /// </summary>
            public bool SendSequential { get { return Lock != null; } }

            /// <summary>
            /// Lock object for sequential sending.
            /// </summary>
            public BatchLock Lock { get; set; }

            #region Locking methods
            /// <summary>
            /// Checks if we have a lock for this batch.
            /// </summary>
            public bool HasLock { get { return Lock != null && Lock.HasLock(this); } }

            /// <summary>
            /// Try to lock the batch.
            /// Must be locked for sequential sending.
            /// </summary>
            /// <returns>True if the batch is locked, false if not.</returns>
            public bool TryLock()
            {
                // Can only lock if the batch as any queries left.
                return (NrOfQueries > 0 && Lock.TryLock(this));
            }

            /// <summary>
            /// Release lock for this batch.
            /// </summary>
            /// <returns>True if the lock is released, false if not.</returns>
            public bool Release()
            {
                return Lock.Release(this);
            }
            #endregion

            #region Props and fields
            /// <summary>
            /// Gets the bus number for this batch.
            /// </summary>
            public int BusNr { get { return Key.Item1; } }

            /// <summary>
            /// Gets the device ID for this batch.
            /// </summary>
            public int DeviceID { get { return Key.Item2; } }

            /// <summary>
            /// Key for this batch object. This is used for the dictionary inside clsSensor.
            /// </summary>
            public Tuple<int, int> Key { get; private set; }

            /// <summary>
            /// Gets all commands as a list.
            /// </summary>
            protected List<TQuery> Queries { get; private set; } = new List<TQuery>();

            /// <summary>
            /// Gets the number of commands in this batch.
            /// </summary>
            public int NrOfQueries { get { return Queries.Count; } }

            /// <summary>
            /// Flag that indicates if sending failed for this batch.
            /// This depends on SendingErrFlag in BatchSend().
            /// Query retry count.
            /// </summary>
            public bool SendingFailed { get; set; } = false;
            #endregion

            #region Constructors

            public ParameterBatchToSend(int bus, int deviceID)
            {
                Key = CreateKey(bus, deviceID);
            }

            public ParameterBatchToSend(TQuery query)
            {
                Key = CreateKey(query);
                AddQuery(query);
            }

            public ParameterBatchToSend(Tuple<int, int> key)
            {
                this.Key = key;
            }

            public static Tuple<int, int> CreateKey(int bus, int deviceID)
            {
                return new Tuple<int, int>(bus, deviceID);
            }

            public static Tuple<int, int> CreateKey(TQuery query)
            {
                // A null query falls back to bus 1 and device 0, although AddQuery then rejects a
                // null query.
                return new Tuple<int, int>((query as ParameterQueryToSend)?.BusNr ?? 1,
                                            (query as ParameterQueryToSend)?.DeviceID ?? 0);
            }
            #endregion

            /// <summary>
            /// Add a query.
            /// 
            /// Indicate success with the return flag.
            /// Since writing and reading values in the same batch is legal,
            /// drop a command only if all values are equal.
            /// </summary>
            /// <param name="query"></param>
            /// <returns>True if success, false otherwise.</returns>
            public virtual bool AddQuery(TQuery query)
            {
                if (query == null)
                    return false;
                // A query for another device or bus is an error, not a soft failure. A null or
                // duplicate query returns false instead.
                if (query.DeviceID != DeviceID)
                    throw new ArgumentOutOfRangeException($"DeviceID is not {DeviceID}");
                if (query.BusNr != BusNr)
                    throw new ArgumentOutOfRangeException($"Bus is not {BusNr}");

                // Add query
                if (!Queries.Contains(query))
                {
                    Queries.Add(query);
                    return true;
                }
                return false; // This command already exists
            }

            /// <summary>
            /// Removes the query from this batch.
            /// </summary>
            /// <param name="query"></param>
            public void RemoveQuery(TQuery query)
            {
                if (query == null)
                    return;

                // Remove query
                if (Queries.Contains(query))
                {
                    Queries.Remove(query);
                }
            }

            /// <summary>
            /// Gets a query by response.
            /// </summary>
            /// <param name="response">Response to use.</param>
            /// <returns>Found query or null.</returns>
            public virtual ParameterQueryToSend GetQuery(UATResponse response)
            {
                if (response == null)
                    return null;
                return GetQuery(response.Action, response.ParNr);
            }

            /// <summary>
            /// Gets a query by action and parameter number.
            /// </summary>
            /// <param name="action">Action number.</param>
            /// <param name="parNr">Parameter number.</param>
            /// <returns>Found query or null.</returns>
            public virtual ParameterQueryToSend GetQuery(int action, int parNr)
            {
                return Queries.FirstOrDefault(a => a.Action == action && a.ParNr == parNr);
            }

            /// <summary>
            /// Remove no read back queries from this batch if they have been sent once.
            /// </summary>
            public void RemoveNoReadBackQueries()
            {
                // Remove all NoReadBack messages that have been sent once.
                Predicate<TQuery> noReadBackP = new Predicate<TQuery>(a => a.NoReadBack && a.SendAttemptsCount > 0);
                Queries.RemoveAll(noReadBackP);
            }

            /// <summary>
            /// Remove optional queries from this batch after a certain number of missed responses.
            /// </summary>
            public void RemoveOptionalQueries(int threashold = 3)
            {
                // Remove all IsOptional messages that exceeeded the optionalParCmdsResendCount
                Predicate<TQuery> optionalP = new Predicate<TQuery>(a => a.IsOptional && a.SendAttemptsCount >= threashold);
                Queries.RemoveAll(optionalP);

                // Here we always try to release our lock in case we are completely empty now.
                if (NrOfQueries == 0 && HasLock)
                {
                    // Release our lock to ensure further queries can move on.
                    Release();
                    // During this sleep, probably the next query will try and aquire the lock.
                    Thread.Sleep(50);
                }
            }

            /// <summary>
            /// Removes all queries from this batch.
            /// Releases the batch lock.
            /// </summary>
            public void Clear()
            {
                Queries.Clear();
                // Release is only attempted while holding the lock, because Lock may be null when
                // sending is not sequential.
                if (HasLock)
                    Release();
            }

            /// <summary>
            /// Creates a command queue from all queries in this batch.
            /// </summary>
            /// <param name="sendInBatchMode"></param>
            /// <param name="maxNumberOfCommandsPerBatch"></param>
            /// <returns></returns>
            public virtual Queue<Tuple<SMSCommand, List<ParameterQueryToSend>>> CreateCommandQueue(bool sendInBatchMode, int maxNumberOfCommandsPerBatch)
            {
                return new Queue<Tuple<SMSCommand, List<ParameterQueryToSend>>>();
            }

            /// <summary>
            /// Gets all pending queries as a dictionary. This is convenient for analysis.
            /// Key = Pending count, Value = List of queries.
            /// </summary>
            public Dictionary<int, IEnumerable<TQuery>> PendingQueries
            {
                get
                {
                    // Get pending queries as a dictionary.
                    return Queries.GroupBy(a => a.SendAttemptsCount).ToDictionary(a => a.Key, b => b.AsEnumerable());
                }
            }
        }
#endregion

        #region UAT batches
        /// <summary>
        /// Base class for UAT batching.
        /// </summary>
        public abstract class UATBatchToSend : ParameterBatchToSend<UATParameterQueryToSend>
        {
            public virtual UATFormatVersions UATVersion { get; private set; }
            public int PendingCommands { get; set; }
            public long LockedUntil { get; set; }

            #region Constructors
            public UATBatchToSend(int bus, int deviceID, UATFormatVersions version)
                : base(bus, deviceID) { UATVersion = version; }
            public UATBatchToSend(UATParameterQueryToSend query)
                : base(query) { UATVersion = ParameterBatchHelperUtils.ConvertUATVersionInt2Enum(query.UATVersion); }
            #endregion

            public virtual void WriteToLog()
            {
                StringBuilder sb = new StringBuilder();
                if (this is UATBatchToSend) //type check should always succeed
                {
                    UATBatchToSend b = (UATBatchToSend)this;
                    sb.AppendLine(string.Format("{0} Batch with {1} queries to Bus: {2} Device: {3}", b.UATVersion, NrOfQueries, BusNr, DeviceID));
                }
                else
                {
                    sb.AppendLine(string.Format("Parameter Batch with {0} queries to Bus: {1} Device: {2}", NrOfQueries, BusNr, DeviceID));
                }

                foreach (var item in Queries)
                {
                    sb.AppendLine(item.GetLogString());
                }
                LogFileManager.Log(sb.TrimEnd().ToString());
            }

            public override string ToString()
            {
                return string.Format("Bus: {0} ID: {1} {2}", BusNr, DeviceID, UATVersion);
            }
        }
        #endregion

        /// <summary>
        /// Class that stores UAT v1 to v3 parameter commands
        /// to be sent to a device on the same bus.
        /// </summary>
        public class UATv1_3BatchToSend : UATBatchToSend
        {
            public override UATFormatVersions UATVersion { get {
                // The version follows the first query, and an empty batch reports UATv1. The
                // version is not checked across queries, beyond rejecting version 4.
                return Queries.FirstOrDefault()?.UATVersionAsEnum ?? UATFormatVersions.UATv1;
                }
            }

            #region Constructors
            public UATv1_3BatchToSend(int bus, int deviceID) : base(bus, deviceID, UATFormatVersions.UATv1) { }
            public UATv1_3BatchToSend(UATParameterQueryToSend query) : this(query.BusNr, query.DeviceID) { AddQuery(query); }
            #endregion

            public override bool AddQuery(UATParameterQueryToSend query)
            {
                if (ParameterBatchHelperUtils.ConvertUATVersionInt2Enum(query.UATVersion) == UATFormatVersions.UATv4)
                    throw new ArgumentException("UATv4 not supported");
                return base.AddQuery(query);
            }

            public override Queue<Tuple<SMSCommand, List<ParameterQueryToSend>>> CreateCommandQueue(bool sendInBatchMode, int maxNumberOfCommandsPerBatch)
            {
                Queue <Tuple<SMSCommand, List<ParameterQueryToSend>>> ret = base.CreateCommandQueue(sendInBatchMode, maxNumberOfCommandsPerBatch);
                Tuple<SMSCommand, List<ParameterQueryToSend>> iCom = null;
                UATBatchCommand cc = null;
                foreach (var query in Queries)
                {
                    // A new batch command starts whenever the current one is full. Each queue
                    // entry pairs the batch command with the queries it carries, in insertion
                    // order.
                    if (cc == null || cc.IsBatchFull)
                    {
                        // Only the first command of each group uses the caller's batch-mode flag.
                        // Later commands are always built with batch mode on.
                        cc = new UATv1_3BatchCommand(
                            query.ToCommand(sendInBatchMode, query.ReadWriteMode == ReadWriteModes.Write),
                                maxNumberOfCommandsPerBatch);
                        iCom = new Tuple<SMSCommand, List<ParameterQueryToSend>>(cc, new List<ParameterQueryToSend>());
                        ret.Enqueue(iCom);
                    }
                    else
                    {
                        cc.AddCommand(query.ToCommand(true, query.ReadWriteMode == ReadWriteModes.Write));
                    }
                    iCom.Item2.Add(query);
                }
                return ret;
            }
        }
        #region UATv4 batch
        /// <summary>
        /// Class that stores UAT v4 parameter commands
        /// to be sent to a device on the same bus.
        /// </summary>
        public class UATv4BatchToSend : UATBatchToSend
        {

            #region Constructors
            public UATv4BatchToSend(int bus, int deviceID) : base(bus, deviceID, UATFormatVersions.UATv4) { }
            public UATv4BatchToSend(UATParameterQueryToSend query) : this(query.BusNr, query.DeviceID) { AddQuery(query); }
            #endregion

            public override bool AddQuery(UATParameterQueryToSend query)
            {
                if (ParameterBatchHelperUtils.ConvertUATVersionInt2Enum(query.UATVersion) != UATVersion)
                    throw new ArgumentOutOfRangeException($"Query is not {UATVersion}.");
                return base.AddQuery(query);
            }

            /// <summary>
            /// Compares Action and first two indices only.
            /// </summary>
            public override ParameterQueryToSend GetQuery(UATResponse response)
            {
                if (response == null)
                    return null;
                // Matches on action, parameter number and the first two indices, because version 4
                // queries for the same parameter differ only by index.
                return Queries.FirstOrDefault(
                    a => a?.Action == response.Action
                    && a?.ParNr == response.ParNr
                    && a?.UATv2Index1 == response.UATv2Index1
                    && a?.UATv2Index2 == response.UATv2Index2
                    );
            }

            /// <summary>
            /// Creates a command queue from all queries in this batch.
            /// </summary>
            /// <param name="sendInBatchMode">True to send in sequence mode.</param>
            /// <param name="maxNumberOfCommands">Max number of commands per UATBatchToSend command (SMSCommand).</param>
            /// <returns>Queue of commands.</returns>
            public override Queue<Tuple<SMSCommand, List<ParameterQueryToSend>>> CreateCommandQueue(bool sendInBatchMode, int maxNumberOfCommands)
            {
                Queue<Tuple<SMSCommand, List<ParameterQueryToSend>>> ret = base.CreateCommandQueue(sendInBatchMode, maxNumberOfCommands);
                Tuple<SMSCommand, List<ParameterQueryToSend>> iCom = null;
                UATv4BatchCommand cc = null;
                foreach (var query in Queries)
                {
                    if (cc == null || cc.IsBatchFull)
                    {
                        cc = new UATv4BatchCommand(query.ToCommand(sendInBatchMode, false), maxNumberOfCommands);
                        iCom = new Tuple<SMSCommand, List<ParameterQueryToSend>>(cc, new List<ParameterQueryToSend>());
                        ret.Enqueue(iCom);
                    }
                    else
                    {
                        cc.AddCommand(query.ToCommand(true, false));
                    }
                    iCom.Item2.Add(query);
                }
                return ret;
            }
        }
        #endregion


        /// <summary>
        /// Class that stores parameter commands to be sent to a devices device position.
        /// </summary>
        public class PositionQueryToSend : ParameterQueryToSend
        {
            private Dictionary<SensorPositionSetupValues, float> settingsToSet;


            public PositionQueryToSend(ReadWriteModes rwMode, string busString, int busNr, string deviceString, int deviceID, bool noReadBack)
                : base(255, 255, null, rwMode, DataTypes.IEEE754Float, busString, busNr, deviceString, deviceID, noReadBack)
            {
                settingsToSet = new Dictionary<SensorPositionSetupValues, float>();
                Value = settingsToSet;
            }


            public void SetPositionValue(SensorPositionSetupValues valueType, float value)
            {
                if (!settingsToSet.ContainsKey(valueType))
                    settingsToSet.Add(valueType, value);
                else
                    settingsToSet[valueType] = value;
            }
        }

        /// <summary>
        /// Class that stores a parameter command.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("Action: {Action} ParNr: {ParNr} Value: {Value} - DeviceID: {DeviceID} Bus: {BusString}" )]
        public class ParameterQueryToSend
        {
            #region ID Methods

            public static void GetActionAndParNrFromQueryID(long queryID, out int action, out int parNr, out int deviceID, out int busNr)
            {
                // Inverse of GetQueryID: bus from bits 32-47, device from bits 24-31, action from
                // bits 8-23, parameter number from bits 0-7. Example: 0x0000_0002_0515_0A07 gives
                // bus 2, device 5, action 0x150A, parNr 7.
                busNr = (int)(queryID >> POS_PARTYPE_MAGICOFFSET & 0xFFFF);
                deviceID = (int)(queryID >> 24 & 0xFF);
                action = (int)(queryID >> 8 & 0xFFFF);
                parNr = (int)(queryID & 0xFF);
            }
            public static long GetQueryID(int action, int parNr, int deviceID, int busNr)
            {
                // Packs bus, device, action and parameter number into one long. Example: bus 2,
                // device 5, action 10, parNr 7 gives (2 << 32) + (5 << 24) + (10 << 8) + 7. The
                // fields are added, not masked, so an action above 0xFFFF, a parNr above 0xFF or a
                // device above 0xFF spills into the next field.
                return ((long)busNr << ParameterBatchHelperUtils.POS_PARTYPE_MAGICOFFSET)
                    + ((long)deviceID << 24) + (action << 8) + parNr;
            }
            public bool CheckQueryID(int action, int parNr, int deviceID, int busNr)
            {
                long checkAgainst = 0;
                // With device 255, the stored device ID is used in the check, so any deviceID
                // argument matches.
                if (DeviceID == 255)
                {
                    checkAgainst = GetQueryID(
                        action, parNr,
                        255, busNr);
                }
                else
                {
                    checkAgainst = GetQueryID(
                        action, parNr, deviceID, busNr);
                }
                return checkAgainst == QueryID;
            }
            #endregion

            public int FirstSendTick { get; set; } = int.MinValue;

            public ParameterQueryToSend(int action, int parNr, object value, ReadWriteModes rwMode, DataTypes parDataType,
                string busString, int busNr, string deviceString, int deviceID, bool noReadBack)
            {
                Action = action;
                ParNr = parNr;
                Value = value;
                ReadWriteMode = rwMode;
                DataType = parDataType;
                BusString = busString;
                BusNr = busNr;
                DeviceString = deviceString;
                NoReadBack = noReadBack;
                DeviceID = deviceID;

                // helper
                QueryID = ParameterBatchHelperUtils.ParameterQueryToSend.GetQueryID(Action, ParNr, DeviceID, busNr);
            }

            public long QueryID { get; set; }
            public int Action { get; set; }
            public int ParNr { get; set; }
            public object Value { get; set; }
            public string BusString { get; set; }
            public string DeviceString { get; set; }
            public ReadWriteModes ReadWriteMode { get; set; }
            public DataTypes DataType { get; set; }
            public bool NoReadBack { get; set; }
            public int DeviceID { get; set; }
            public int BusNr { get; set; }
            public bool IsOptional { get; set; }
            public int SendAttemptsCount { get; set; }

            public virtual SMSCommand ToCommand(bool sendInBatchMode, bool forceSendingPause)
            {
                SMSCommand com = new SMSCommand();
                com.SendAsUAT = false;
                // Bus "CAN555" is sent as "virtual". Elsewhere 555 stands for all buses.
                com.CANNumber = BusString == "CAN555" ? "virtual" : BusString;
                com.DeviceNumber = DeviceString;
                com.ParAction = Action.ToString();
                com.ParNumber = ParNr.ToString();
                com.ParReadWrite = ReadWriteMode;
                com.SendInBatch = sendInBatchMode;
                com.ForceSendingPause = forceSendingPause;
                // Position queries carry a dictionary value and leave ParValue unset. Any other
                // null Value throws here.
                if((Value as Dictionary<SensorPositionSetupValues, float>) == null)
                {
                    com.ParValue = Value.ToString();
                }
                com.Format = DataType;
                com.SetCommandParameterType(-1);
                return com;
            }

            public void WriteToLog()
            {
                LogFileManager.Log(GetLogString());
            }

            public virtual string GetLogString()
            {
                string valueString = string.Empty;
                // Action 255 and parameter 255 with a dictionary value identify a position query.
                // Its settings are logged as name:value pairs.
                if(Action == 255 && ParNr == 255 && Value is Dictionary<SensorPositionSetupValues, float>)
                {
                    valueString += " ";
                    Dictionary<SensorPositionSetupValues, float> values = Value as Dictionary<SensorPositionSetupValues, float>;
                    foreach(var key in values.Keys)
                    {
                        valueString += key.ToString() + ":" + values[key].ToString("F2") + "|";
                    }
                }
                else
                {
                    valueString = GetValueString(Value);
                }
                return "Param send (" + CommandUtil.RWString(ReadWriteMode) + "):"
                    + BusString.PadLeft(6) + ", Dev" + DeviceString.PadLeft(3)
                    + ", Act" + Action.ToString().PadLeft(5) + ", Par" + ParNr.ToString().PadLeft(4)
                    + ", Value" + valueString
                    + ", Attempt " + SendAttemptsCount
                    + (IsOptional ? ", Optional" : string.Empty);
            }

            public static void WriteToLog(string prefix, IEnumerable<ParameterQueryToSend> queries)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(string.Format("{0}: Send batch with {1} commands", prefix, queries.Count()));
                foreach (var item in queries)
                    sb.AppendLine(string.Empty.PadLeft(27) + item.GetLogString());
                LogManager.Log(sb.TrimEnd().ToString());
            }
        }

        /// <summary>
        /// Documentation in: UAT v3.7.3 Obsah.pdf, pg 13
        /// </summary>
        public enum UATResultCode
        {
            OK, Unknown, ParameterInvalid, ActionInvalid, VersionInvalid,
            CRCError, UATIndexInvalid, TypeInvalid, IDInvalid, DimensionInvalid, CRCErrorSF,
            ParameteterValueInvalid_NaN, ParameteterValueInvalid_TooSmall, ParameteterValueInvalid_TooBig,
            ParameteterValueInvalid_OutOfBounds, ParameterIsReadProtected, ParamterIsWriteProtected,
            IncompletePacket, InvalidDataType, Timeout, BufferOverrun, PacketError, AccessLevel,
            ExecutionError, CANIdetifier, CANPayloadSize
        }
    }
}
