/*
 * Holds the identity data of section 5000 as 25 uint parameters, numbered 1 to 25. They are three
 * serial numbers, then generation, modification high, modification low and revision for the
 * product, DSP board, RF board, Radom and housing, then a MAC address split into two halves.
 * Values arrive through DeviceStatusBase.SetValue. They are read back with its GetValue overloads,
 * and the typed overloads report only names that were set successfully.
 */
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils.RRCommand;

namespace SmartFrame.Basic.CANSpecUtils.RRStatus
{
    [BatchSection(Section)]
    public class PDIInfo : DeviceStatusBase
    {
        public PDIInfo()
            : base()
        {
        }

        /// <summary>
        /// Eight bindings carry a non-empty second label. ProductSerial carries Sensor_Serial#, the
        /// same label TMInterfaceInfo gives its ProductSerial at parameter 9.
        /// </summary>
        [BatchParameterNumber(1, "Sensor_Serial#", "ProductSerial")]
        public uint ProductSerial { get; private set; }
        [BatchParameterNumber(2, "RF_Serial#", "RFSerial")]
        public uint RFSerial { get; private set; }
        [BatchParameterNumber(3, "DSP_Serial#", "DSPSerial")]
        public uint DSPSerial { get; private set; }
        [BatchParameterNumber(4, "HW_Generation", "ProductGen")]
        public uint ProductGen { get; private set; }
        /// <summary>
        /// ProductModHigh's label equals its property name, while its neighbours ProductGen,
        /// ProductModLow and ProductRev use HW_ labels.
        /// </summary>
        [BatchParameterNumber(5, "ProductModHigh", "ProductModHigh")]
        public uint ProductModHigh { get; private set; }
        [BatchParameterNumber(6, "HW_Modification", "ProductModLow")]
        public uint ProductModLow { get; private set; }
        [BatchParameterNumber(7, "HW_Revision", "ProductRev")]
        public uint ProductRev { get; private set; }
        /// <summary>
        /// From here each component takes four consecutive numbers in the order Gen, ModHigh,
        /// ModLow, Rev: DSP board 8 to 11, RF board 12 to 15, Radom 16 to 19, Housing 20 to 23.
        /// </summary>
        [BatchParameterNumber(8, "", "DSPBoardGen")]
        public uint DSPBoardGen { get; private set; }
        [BatchParameterNumber(9, "", "DSPBoardModHigh")]
        public uint DSPBoardModHigh { get; private set; }
        [BatchParameterNumber(10, "", "DSPBoardModLow")]
        public uint DSPBoardModLow { get; private set; }
        [BatchParameterNumber(11, "", "DSPBoardRev")]
        public uint DSPBoardRev { get; private set; }
        [BatchParameterNumber(12, "Antenna_Generation", "RFBoardGen")]
        public uint RFBoardGen { get; private set; }
        [BatchParameterNumber(13, "", "RFBoardModHigh")]
        public uint RFBoardModHigh { get; private set; }
        [BatchParameterNumber(14, "", "RFBoardModLow")]
        public uint RFBoardModLow { get; private set; }
        [BatchParameterNumber(15, "", "RFBoardRev")]
        public uint RFBoardRev { get; private set; }
        [BatchParameterNumber(16, "", "RadomGen")]
        public uint RadomGen { get; private set; }
        [BatchParameterNumber(17, "", "RadomModHigh")]
        public uint RadomModHigh { get; private set; }
        [BatchParameterNumber(18, "", "RadomModLow")]
        public uint RadomModLow { get; private set; }
        [BatchParameterNumber(19, "", "RadomRev")]
        public uint RadomRev { get; private set; }
        [BatchParameterNumber(20, "", "HousingGen")]
        public uint HousingGen { get; private set; }
        [BatchParameterNumber(21, "", "HousingModHigh")]
        public uint HousingModHigh { get; private set; }
        [BatchParameterNumber(22, "", "HousingModLow")]
        public uint HousingModLow { get; private set; }
        [BatchParameterNumber(23, "", "HousingRev")]
        public uint HousingRev { get; private set; }
        /// <summary>
        /// The MAC address is split across two uint parameters, 24 and 25, and nothing in this
        /// class combines them.
        /// </summary>
        [BatchParameterNumber(24, "", "MacAddressHigh")]
        public uint MacAddressHigh { get; private set; }
        [BatchParameterNumber(25, "", "MacAddressLow")]
        public uint MacAddressLow { get; private set; }

        public const int Section = 5000;
    }
}
