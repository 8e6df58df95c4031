using System.Collections.Generic;

namespace SmartFrame.Basic
{
    public static partial class SMSInterfaceUtils
    {
        #region definition classes

        /// <summary>
        /// requests are protocol specific values
        /// </summary>
        public enum RequestTypes : byte
        {
            Invalid = 0,
            Param_Set_Parameter = 1,
            Param_Get_Parameter = 2,
            Status_Get_Status = 3,
            Cmd = 4,
            Export = 5,
            Reserved_0 = 0xF8,
            Reserved_1 = 0xF9,
            Reserved_2 = 0xFA,
            Reserved_3 = 0xFB,
            Reserved_4 = 0xFC,
            Reserved_5 = 0xFD,
            Reserved_6 = 0xFE,
            Reserved_7 = 0xFF,

            // Requests other versions of this enum add.
            GetReply = 6,
            ConfigItem = 7,
            PARAMETER_WRITEREAD = 8,
            PARAMETER_WRITE_READ_AND_NOTIFY = 9
        }

        /// <summary>
        /// Values are signed bytes from the device. Their numbers are the base for the 1000 offset
        /// in GetUATResult, so they must not be renumbered.
        /// </summary>
        public enum Responses : sbyte
        {
            NoResponse = 0,
            Succes = 1,
            Err = 2,
            Err_Request = 3,  // send packet contained wrong RequestTypes type
            Err_Section = 4,
            Err_ID = 5,       // parameter ID or command ID
            Err_Protection = 6,
            Err_Min = 7,
            Err_Max = 8,
            Err_NaN = 9,
            Err_Type = 10,  // values sent to instructions have to be of correct data type
            Err_DIM = 11,
            Err_Element = 12,
            Err_Signature = 13,
            Err_AccessLevel = 14,

            // Answers other versions of this enum add.
            ValueOutOfRange = 15,
            DataTypeChanged = 16
        }

        #endregion definition classes

        /// <summary>
        /// the interfaces used by all sensor models by default are declared here
        /// files can declare ifcUndefined and/or be connected by a mapping to a specific interfaces
        /// (identifyer is not related to datastring used in CRC checksums but arbitrary..) 
        /// </summary>
        public enum InterfaceID
        {
            /// <summary>
            /// Only the identifiers listed in InterfaceParse are accepted from files. ifcUndefined,
            /// ifcTM_A1 and the alias names are not among them.
            /// </summary>
            ifcUndefined = -1,

            ifcBase = 0,

            ifcTM = 1,

            /// <summary>
            /// Same value as ifcTM, so the two cannot be told apart after parsing, and ToString may
            /// show either name.
            /// </summary>
            ifcTM_12 = 1, // TM12-18_21 100 Hz, MSE interface test HW

            ifcEOL = 2,
            ifcBootLoader = 3,
            ifcAutomotive_11 = 4,

            // Sensors running SPS 6 based software starting with MRR variants - TM12-20 100 Hz - SPS 6.0.x
            ifcAutomotive = 5,

            // Sensors running SPS 6 based software starting with MRR variants - TM12-18_21 100 Hz - SPS 6.0.x
            ifcAutomotive_11_mse = 6,

            /// <summary>
            /// Alias of ifcAutomotive (5), so it is not a separate interface.
            /// </summary>
            ifcAutomotive_96 = ifcAutomotive,
            ifcAutomotive_96_coll = 7,

            ifcTM_11 = 8, // TM11/15 ............. 40 Hz

            ifcAutomotive_9d_coll = 9,

            // ENB v1.1 Radar32 - TM11/15 192.168.11.2 192.168.11.3 port 80 + 55555
            ifcTM_A1 = 99,

            ifcAutomotive_9f_coll = 11,

            ifcTM_A4 = 12, // Cone Staffel

            /*
             * running SPS676 - 16 and 32 Beam Array
             * UAT: TM11-49_20 (TM11-49_20_COUPLED, 50 ...), TM12-50_20 (TM12-50_20_COUPLED, 52 ...)
             * ENB: TM11-49_20 192.168.11.3  port 80/ 55555
             *      TM12-50_20 192.168.11.4 port 80/ 55555
             */
            ifcTM_A7 = 23,

            // ComHub ang SDL confguration
            ifcComHub = 65535,

            // Interfaces other versions of this enum add.
            Control = 100,
            Data = 101,
            UMWIN = 102,
            IppTest = 103,
            ComTest = 104,
            I_INTF_NONE = 200,
            I_INTF_NMT_INIT = 201,
            I_INTF_TELEMOTION = 202,
            I_INTF_TELEMOTION_EXT = 203,
            I_INTF_LSS_REMOTE = 204,
            I_INTF_APP_TESTMETHODE_APPL_LINE = 205,
            I_INTF_APP3 = 206,
            I_INTF_EXT_APP = 207,
            // Interfaces the CAN recorder sends its port data export commands to.
            CAN = 208,
            LIN_17 = 209,
            System = 210,
            TDAX_SlvA = 211,
            ETH = 212,
            // Interfaces the TMEM configurator names.
            A7MonDataSrOne = 300,
            AMV2UserIfcType = 301,
            AMV2UserIfcType_SM_UST = 302,
            AMV2UserIfcType_UST = 303,
            CCU3_Aurix = 304,
            EIB = 305,
            ESUBusWork = 306,
            FS18z = 307,
            Generic = 308,
            ID_1 = 309,
            ID_12 = 310,
            ID_23 = 311,
            ID_8 = 312,
            IOMoxa = 313,
            IR700 = 314,
            ISM1000 = 315,
            N95 = 316,
            Operational = 317,
            RDIX_SI = 318,
            RMCP2 = 319,
            RS200 = 320,
            SMSEthernet = 321,
            SMS_Basic = 322,
            SMS_MultiSensor = 323,
            SMU48UserIfcType = 324,
            SMUUserIfcType = 325,
            STi2fio = 326,
            TISFDirect = 327,
            TISFSMSSerial = 328,
            TISFSMSSerialFreq = 329,
            Target = 330,
            TemperatureHumidityTPU101 = 331,
            UAT = 332,
            UIB1000 = 333,
            UIBDEFAULT = 334,
            UMRR_0183 = 335,
            V11 = 336,
            V8 = 337,
            WIB = 338,
            XM100 = 339,
            eCO2Transmitter = 340,
            ufc1054 = 341,
            ufc1200 = 342,
            ufc1216 = 343,
            ufc1218 = 344,
            Cli = 345,
        };

        /// <summary>
        /// this interface definition solely holds version information
        /// </summary>
        public class InterfaceDefinition
        {
            /// <summary>
            /// Format versions appear to be packed as three-digit numbers. Port data requires at
            /// least 101.
            /// </summary>
            public static int MinSupportedFormatVersion = 100;
            public static int MinSupportedFormatVersion_Port = 101;  // port file status data is based on his value
            public static int MaxSupportedFormatVersion = MinSupportedFormatVersion_Port;

            public string Name { get; set; }
            public InterfaceID ID { get; set; }
            /// <summary>
            /// Both version objects are created once per definition and filled in place by
            /// InterfaceParse, so they are never null.
            /// </summary>
            public VERSION_STATUS_TAG Version { get; } = new VERSION_STATUS_TAG();
            public VERSION_STATUS_TAG FormatVersion { get; } = new VERSION_STATUS_TAG();

            public List<string> Content { get; } = new List<string>();
        }

        /// <summary>
        /// parameters, commands and status indicator are encapsulated in sections
        /// </summary>
        public class SectionDefinition : CalcSignatureIfc
        {
            public InterfaceDefinition Ifc { get; set; } = null;

            public string Name { get; set; }
            public ushort Key { get; set; }
            public string Description { get; set; }
            public string Group { get; set; } = SectionGroup_Development;
            public IList<DimensionDefinition> Dimensions { get; set; }

            /// <summary>
            /// Covers name, key and the number of dimensions, but not their names or sizes.
            /// GetDimensionSignature covers those. For example, Name "radar", Key 3 and two
            /// dimensions hash the string "radar32".
            /// </summary>
            public uint GetSignature()
            {
                return CRC32.ComputeChecksum(Name + Key.ToString() + (Dimensions?.Count ?? 0).ToString());
            }

            /// <summary>
            /// Commands sign their section without the dimension count, so adding dimensions does
            /// not change command signatures.
            /// </summary>
            public uint GetSignatureCmd()
            {
                return CRC32.ComputeChecksum(Name + Key.ToString());
            }

            /// <summary>
            /// checksum of all dimensions
            /// </summary>
            public uint GetDimensionSignature()
            {
                // Zero means no dimensions, and it is not a CRC of an empty string.
                if ((Dimensions?.Count ?? 0) == 0)
                {
                    return 0;
                }

                var str = Dimensions[0].Name + Dimensions[0].Elements.ToString();
                for (int i = 1; i < Dimensions?.Count; i++)
                {
                    str += Dimensions[i].Name + Dimensions[i].Elements.ToString();
                }
                return CRC32.ComputeChecksum(str);
            }

            /// <summary>
            /// Decimal strings are concatenated, not summed, so 12 and 345 give "12345".
            /// </summary>
            public string GetSignatureString()
            {
                return GetSignature().ToString() + GetDimensionSignature().ToString();
            }
        }

        /// <summary>
        /// dimensions are used for inidividualization, see 9.3.2
        /// </summary>
        public class DimensionDefinition
        {
            public string Name { get; set; }
            public ushort Elements { get; set; }
            public string Description { get; set; }
        }

        /// <summary>
        /// base class for instructions, common fields
        /// </summary>
        public abstract class BaseInstructionDefinition : CalcSignatureIfc
        {
            public SectionDefinition Section { get; set; }

            public string Name { get; set; }
            public ushort ID { get; set; }
            public string Description { get; set; }
            public bool IsPublic { get; set; } = false;

            public bool IsREST { get; set; } = false;
            public string RESTFormat { get; set; }
            public Dictionary<int, List<List<int>>> RESTStatusCodeMapping { get; set; }

            protected BaseInstructionDefinition()
            {
            }

            /// <summary>
            /// The base class returns 0, so only subclasses that override it produce a real
            /// checksum.
            /// </summary>
            public virtual uint GetSignature()
            {
                return 0;
            }
        }

        /// <summary>
        /// the command class contains a minimal description of a command instruction and extendable access level and argument information
        /// </summary>
        public class CommandDefinition : BaseInstructionDefinition
        {
            /// <summary>
            /// the access level of the command, minimum requested level to execute command
            /// </summary>
            public ushort Access { get; set; }

            public string Argument { get; set; } = string.Empty;

            public long Min { get; set; } = 0;
            public long Max { get; set; }

            public override uint GetSignature()
            {
                // Section must be set, otherwise this throws. Min, Max and Access are not part of
                // the signature.
                return CRC32.ComputeChecksum(Name + ID.ToString() + Argument + Section.GetSignatureCmd().ToString());
            }
        }

        /// <summary>
        /// parameter instructions are a more advanced version of command instructions that do store the (mandatory) parameter value
        /// </summary>
        public class ValuedParamDefinition : BaseInstructionDefinition
        {
            /// <summary>
            /// Static, so a signature can be computed from raw fields without building a
            /// definition. It includes the full section signature string, dimensions included.
            /// Access, IsPersistent and Min/Max are left out.
            /// </summary>
            public static uint GetSignature(string name, ushort id, string type, SectionDefinition section)
            {
                return CRC32.ComputeChecksum(name + id.ToString() + type + section.GetSignatureString());
            }

            public string Type { get; set; }
            public string Access { get; set; }
            public bool IsPersistent { get; set; } = false;

            public override uint GetSignature()
            {
                return GetSignature(Name, ID, Type, Section);
            }
        }

        /// <summary>
        /// the param class contains the most detailed description of an instruction
        /// </summary>
        public class ParamDefinition : ValuedParamDefinition
        {
            public long Min { get; set; }
            public long Max { get; set; }
        }

        /// <summary>
        /// the status class is slightly reduced again
        /// </summary>
        public class StatusDefinition : ValuedParamDefinition
        {
            /// <summary>
            /// Defaults to true, matching the parser, which changes it only when "zero" is present.
            /// </summary>
            public bool IsZero { get; set; } = true;
        }

        /// <summary>
        /// interface to be implemented by all types that can auto calculate their signature (crc32 checksum calculated from a string based on names and type information)
        /// </summary>
        public interface CalcSignatureIfc
        {
            uint GetSignature();
        }

        public enum UATResultCode
        {
            OK = 0,
            Unknown = 1,
            ParameterInvalid = 2,
            ActionInvalid = 3,
            VersionInvalid = 4,
            CRCError = 5,
            UATIndexInvalid = 6,
            TypeInvalid = 7,
            IDInvalid = 8,
            DimensionInvalid = 9,
            CRCErrorSF = 10,
            ParameteterValueInvalid_NaN = 11,
            ParameteterValueInvalid_TooSmall = 12,
            ParameteterValueInvalid_TooBig = 13,
            ParameteterValueInvalid_OutOfBounds = 14,
            ParameterIsReadProtected = 15,
            ParamterIsWriteProtected = 16,
            IncompletePacket = 17,
            InvalidDataType = 18,
            Timeout = 19,
            BufferOverrun = 20,
            PacketError = 21,
            AccessLevel = 22,
            ExecutionError = 23,
            CANIdetifier = 24,
            CANPayloadSize = 25,

            /// <summary>
            /// These three must equal 1000 plus the matching Responses value (0, 13 and 6), because
            /// GetUATResult computes them arithmetically.
            /// </summary>
            InstrErr_NoResponse = 1000,
            InstrErr_Signature = 1013,
            InstrErr_Protection = 1006,

            // Codes other versions of this enum add: None (no answer yet) and the Exception codes.
            None = -1,
            Exception_Processing = 26,
            Exception_InvalidReceiver = 27,
            Exception_Blocked = 28,
            Exception_ResourceBusy = 29
        }

        public enum UATDataTypes : byte
        {
            /// <summary>
            /// Int doubles as int32, so a signed 32-bit value maps to 0 and never to a separate
            /// code.
            /// </summary>
            Int = 0,
            VirtualFloat = 1,
            IEEE754Float = 2,
            int8 = 10,
            uint8 = 11,
            int16 = 12,
            uint16 = 13,
            uint32 = 14,
            int64 = 15,
            uint64 = 16,
            f64 = 17,
            f32 = IEEE754Float,
            int32 = Int,
            invalid = 0xFF,

            // Types other versions of this enum add.
            DoubleAsFloat = 18,
            fine_position = 19,
            coarse_position = 20,
            sensor_autoAdjust_limit = 21,
            StartSubMode = 22,
            SetupFinished = 23,
            ExecuteUpdate = 24
        }

        public enum DataTypes : byte
        {
            INSTR_I8 = 0b00000001,
            INSTR_U8 = 0b00000010,
            INSTR_I16 = 0b00000011,
            INSTR_U16 = 0b00000100,
            INSTR_I32 = 0b00000101,
            INSTR_U32 = 0b00000110,
            INSTR_F32 = 0b00000111,
            /// <summary>
            /// Values 8 to 14 are unused. The 64-bit and f64 codes match the UATDataTypes numbers
            /// 15 to 17.
            /// </summary>
            INSTR_I64 = 15,
            INSTR_U64 = 16,
            INSTR_F64 = 17
        }
    }
}
