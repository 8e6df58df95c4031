/*
 * Binds status section 2003, the largest status table here, to properties numbered from 0 to 52.
 * They cover interface and firmware versions, product identity, the target-mode module version,
 * system time, accelerometer angles, temperatures, tracking and region settings, operating and
 * safe-harbour status, RFE and DSP board identity, firmware hash words and CRC state. Many numbers
 * come from the public constants below, so other code can name a parameter without hard-coding its
 * number. Values are written by name through DeviceStatusBase.SetValue. They are read through its
 * GetValue overloads, which convert each stored value to the requested type with
 * Convert.ChangeType.
 */
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils.RRCommand;

namespace SmartFrame.Basic.CANSpecUtils.RRStatus
{
    /// <summary>
    /// Property types differ by parameter (int, uint, ushort, byte, float), so a typed read must
    /// fit the stored value. For example, reading FWConfiguration = 300 as byte throws
    /// OverflowException inside Convert.ChangeType. GetValue&lt;TValue&gt; catches it and moves on
    /// to the next name, finally returning false with the default value 0.
    /// </summary>
    [BatchSection(Section)]
    public class TMInterfaceInfo : DeviceStatusBase
    {
        public TMInterfaceInfo()
            : base()
        {
        }

        /// <summary>
        /// The interface version pair at 0 and 1 is signed int, unlike the uint firmware version
        /// fields at 2 to 7 that follow.
        /// </summary>
        [BatchParameterNumber(0, "", "ifcMajorVersion")]
        public int ifcMajorVersion { get; private set; }
        [BatchParameterNumber(1, "", "ifcMinorVersion")]
        public int ifcMinorVersion { get; private set; }


        [BatchParameterNumber(2, "", "Generation")]
        public uint Generation { get; private set; }
        [BatchParameterNumber(3, "", "MajorVersion")]
        public uint MajorVersion { get; private set; }
        [BatchParameterNumber(4, "", "MinorVersion")]
        public uint MinorVersion { get; private set; }
        [BatchParameterNumber(5, "", "PatchBaseVersion")]
        public uint PatchBaseVersion { get; private set; }
        [BatchParameterNumber(6, "", "CustomerID")]
        public uint CustomerID { get; private set; }
        [BatchParameterNumber(7, "", "BeamType")]
        public uint BeamType { get; private set; }
        /// <summary>
        /// FWConfiguration and ProductSerial take their numbers from StatusFWConfiguration (8) and
        /// StatusProductSerial (9), so attribute and constant stay in step when a number changes.
        /// </summary>
        [BatchParameterNumber(TMInterfaceInfo.StatusFWConfiguration, "", "FWConfiguration")]
        public uint FWConfiguration { get; private set; }

        /// <summary>
        /// Carries the same Sensor_Serial# label as PDIInfo.ProductSerial, which is parameter 1 of
        /// section 5000.
        /// </summary>
        [BatchParameterNumber(TMInterfaceInfo.StatusProductSerial, "Sensor_Serial#", "ProductSerial")]
        public uint ProductSerial { get; private set; }
        /// <summary>
        /// Product generation, modification high, modification low and revision occupy 10 to 13,
        /// the same order PDIInfo uses for each component.
        /// </summary>
        [BatchParameterNumber(10, "", "ProductGeneration")]
        public uint ProductGeneration { get; private set; }
        [BatchParameterNumber(11, "", "ProductModificationHigh")]
        public uint ProductModificationHigh { get; private set; }
        [BatchParameterNumber(12, "", "ProductModificationLow")]
        public uint ProductModificationLow { get; private set; }
        [BatchParameterNumber(13, "", "ProductRev")]
        public uint ProductRev { get; private set; }

        /// <summary>
        /// The module version runs from 14 to 18. Major, minor and patch are int, while build stage
        /// and variant are byte, like the Stage and Variant bytes of VersionStatusBase.
        /// </summary>
        [BatchParameterNumber(TMInterfaceInfo.StatusTMAppVersionMajor, "", "TMModVerMajor")]
        public int TMModVerMajor { get; private set; }
        [BatchParameterNumber(TMInterfaceInfo.StatusTMAppVersionMinor, "", "TMModVerMinor")]
        public int TMModVerMinor { get; private set; }
        [BatchParameterNumber(16, "", "TMModVerPatch")]
        public int TMModVerPatch { get; private set; }
        [BatchParameterNumber(17, "", "TMModBuildStage")]
        public byte TMModBuildStage { get; private set; }
        [BatchParameterNumber(TMInterfaceInfo.StatusTMModVariant, "", "TMModVariant")]
        public byte TMModVariant { get; private set; }

        /// <summary>
        /// System time is kept as two uint halves at 20 and 21, and no property here joins them.
        /// </summary>
        [BatchParameterNumber(20, "", "SysTime_Low")]
        public uint SysTime_Low { get; private set; }
        [BatchParameterNumber(21, "", "SysTime_High")]
        public uint SysTime_High { get; private set; }
        /// <summary>
        /// ParameterCheckValid is a byte, so a GetValue&lt;bool&gt; read maps 0 to false and any
        /// other value to true through Convert.ChangeType.
        /// </summary>
        [BatchParameterNumber(22, "", "ParameterCheckValid")]
        public byte ParameterCheckValid { get; private set; }
        /// <summary>
        /// Roll, pitch and calibration status take constants 23 to 25. The pitch constant is named
        /// StatusAccPitchStatus although the property is AccPitchAngle.
        /// </summary>
        [BatchParameterNumber(TMInterfaceInfo.StatusAccRollAngle, "", "AccRollAngle")]
        public float AccRollAngle { get; private set; }
        [BatchParameterNumber(TMInterfaceInfo.StatusAccPitchStatus, "", "AccPitchAngle")]
        public float AccPitchAngle { get; private set; }
        [BatchParameterNumber(TMInterfaceInfo.StatusAccCalStatus, "", "AccCalStatus")]
        public int AccCalStatus { get; private set; }

        [BatchParameterNumber(26, "", "RFETmperature")]
        public ushort RFETmperature { get; private set; }
        /// <summary>
        /// TXPower is a float, so reading it with GetValue&lt;int&gt; rounds through
        /// Convert.ChangeType, with halves going to the even neighbour: 12.5 gives 12 and 13.5
        /// gives 14.
        /// </summary>
        [BatchParameterNumber(27, "", "TXPower")]
        public float TXPower { get; private set; }

        /// <summary>
        /// This is parameter 30 here, while AppTMStatus stores a field of the same name as a byte
        /// at parameter 5 of section 3043. One name can therefore mean different numbers and widths
        /// in different sections.
        /// </summary>
        [BatchParameterNumber(TMInterfaceInfo.StatusNofTrackingClasses, "", "NofTrackingClasses")]
        public uint NofTrackingClasses { get; private set; }

        [BatchParameterNumber(TMInterfaceInfo.StatusRegionCode, "", "RegionCode")]
        public ushort RegionCode { get; private set; }

        [BatchParameterNumber(TMInterfaceInfo.StatusApplicationID, "", "ApplicationID")]
        public byte ApplicationID { get; private set; }

        /// <summary>
        /// OperationalModeStatus is a ushort at 33, whereas TopLevelFSM.OpMode is a uint at
        /// parameter 0 of section 2201.
        /// </summary>
        [BatchParameterNumber(TMInterfaceInfo.StatusOpMode, "", "OperationalModeStatus")]
        public ushort OperationalModeStatus { get; private set; }

        /// <summary>
        /// The four safe-harbour bytes take 34 to 37. StatusSafeHarbour also equals 34, so either
        /// constant addresses byte 0.
        /// </summary>
        [BatchParameterNumber(TMInterfaceInfo.StatusSafeHarbour_0, "", "SafeHarbourStatus")]
        public byte SafeHarbourStatus { get; private set; }
        [BatchParameterNumber(TMInterfaceInfo.StatusSafeHarbour_1, "", "SafeHarbourStatus1")]
        public byte SafeHarbourStatus1 { get; private set; }
        [BatchParameterNumber(TMInterfaceInfo.StatusSafeHarbour_2, "", "SafeHarbourStatus2")]
        public byte SafeHarbourStatus2 { get; private set; }
        [BatchParameterNumber(TMInterfaceInfo.StatusSafeHarbour_3, "", "SafeHarbourStatus3")]
        public byte SafeHarbourStatus3 { get; private set; }

        /// <summary>
        /// Declaration order is not number order here: the CRC value uses StatusTMCRC (52), and the
        /// done flag below uses StatusCRCDone (51).
        /// </summary>
        [BatchParameterNumber(TMInterfaceInfo.StatusTMCRC, "", "TMAppCRCValue")]
        public ushort TMAppCRCValue { get; private set; }
        [BatchParameterNumber(TMInterfaceInfo.StatusCRCDone, "", "StatusCRC")]
        public byte StatusCRC { get; private set; }

        /// <summary>
        /// From 38 on, the constants drop the Status prefix while the properties add a Status
        /// suffix, as with DSPTemp binding DSPTempStatus.
        /// </summary>
        [BatchParameterNumber(DSPTemp, "", "DSPTempStatus")]
        public ushort DSPTempStatus { get; private set; }

        /// <summary>
        /// The RFE and DSP boards each take four ushort parameters in the order Generation,
        /// ModificationHigh, ModificationLow, Revision: RFE 39 to 42, DSP 43 to 46.
        /// </summary>
        [BatchParameterNumber(RFEGeneration, "", "RFEGenerationStatus")]
        public ushort RFEGenerationStatus { get; private set; }

        [BatchParameterNumber(RFEModificationHigh, "", "RFEModificationHighStatus")]
        public ushort RFEModificationHighStatus { get; private set; }

        [BatchParameterNumber(RFEModificationLow, "", "RFEModificationLowStatus")]
        public ushort RFEModificationLowStatus { get; private set; }

        [BatchParameterNumber(RFERevision, "", "RFERevisionStatus")]
        public ushort RFERevisionStatus { get; private set; }

        [BatchParameterNumber(DSPGeneration, "", "DSPGenerationStatus")]
        public ushort DSPGenerationStatus { get; private set; }

        [BatchParameterNumber(DSPModificationHigh, "", "DSPModificationHighStatus")]
        public ushort DSPModificationHighStatus { get; private set; }

        [BatchParameterNumber(DSPModificationLow, "", "DSPModificationLowStatus")]
        public ushort DSPModificationLowStatus { get; private set; }

        [BatchParameterNumber(DSPRevision, "", "DSPRevisionStatus")]
        public ushort DSPRevisionStatus { get; private set; }


        /// <summary>
        /// Four uint firmware-hash words follow at 47 to 50, each held as a separate property.
        /// </summary>
        [BatchParameterNumber(FirmwareHashStatus0, "", "FirmwareHashStatus0Status")]
        public uint FirmwareHashStatus0Status { get; private set; }

        [BatchParameterNumber(FirmwareHashStatus1, "", "FirmwareHashStatus1Status")]
        public uint FirmwareHashStatus1Status { get; private set; }

        [BatchParameterNumber(FirmwareHashStatus2, "", "FirmwareHashStatus2Status")]
        public uint FirmwareHashStatus2Status { get; private set; }

        [BatchParameterNumber(FirmwareHashStatus3, "", "FirmwareHashStatus3Status")]
        public uint FirmwareHashStatus3Status { get; private set; }

        /// <summary>
        /// Being const, it can serve as the BatchSection attribute argument above, since C#
        /// attribute arguments must be compile-time constants.
        /// </summary>
        public const int Section = 2003;

        /// <summary>
        /// FW configuration.
        /// </summary>
        public const int StatusFWConfiguration = 8;

        /// <summary>
        /// Product serial number.
        /// </summary>
        public const int StatusProductSerial = 9;

        /// <summary>
        /// Targetmode version major.
        /// </summary>
        public const int StatusTMAppVersionMajor = 14;

        /// <summary>
        /// Targetmode version minor.
        /// </summary>
        public const int StatusTMAppVersionMinor = 15;

        /// <summary>
        /// Modification Variant.
        /// </summary>
        public const int StatusTMModVariant = 18;

        /// <summary>
        /// Configuration number.
        /// </summary>
        public const int StatusTMConfigNumber = 19;

        /// <summary>
        /// Accelerometer roll angle.
        /// </summary>
        public const int StatusAccRollAngle = 23;

        /// <summary>
        /// Accelerometer pitch angle.
        /// </summary>
        public const int StatusAccPitchStatus = 24;

        /// <summary>
        /// Accelerometer calibration status.
        /// </summary>
        public const int StatusAccCalStatus = 25;

        /// <summary>
        /// Number of active tracking classes.
        /// </summary>
        public const int StatusNofTrackingClasses = 30;

        /// <summary>
        /// Region code.
        /// </summary>
        public const int StatusRegionCode = 31;

        /// <summary>
        /// Application ID status.
        /// </summary>
        public const int StatusApplicationID = 32;

        /// <summary>
        /// Operational mode.
        /// </summary>
        public const int StatusOpMode = 33;

        /// <summary>
        /// Safe harbour status
        /// </summary>
        public const int StatusSafeHarbour = 34;
        /// <summary>
        /// Safe Harbour status byte 0.
        /// </summary>
        public const int StatusSafeHarbour_0 = 34;
        /// <summary>
        /// Safe harbour status byte 1.
        /// </summary>
        public const int StatusSafeHarbour_1 = 35;
        /// <summary>
        /// Safe harbour status byte 2.
        /// </summary>
        public const int StatusSafeHarbour_2 = 36;
        /// <summary>
        /// Safe harbour status byte 3.
        /// </summary>
        public const int StatusSafeHarbour_3 = 37;

        /// <summary>
        /// DSP board temperature.
        /// </summary>
        public const int DSPTemp = 38;
        /// <summary>
        /// RFE generation.
        /// </summary>
        public const int RFEGeneration = 39;
        /// <summary>
        /// RFE modification high.
        /// </summary>
        public const int RFEModificationHigh = 40;
        /// <summary>
        /// RFE modification low.
        /// </summary>
        public const int RFEModificationLow = 41;
        /// <summary>
        /// RFE revision.
        /// </summary>
        public const int RFERevision = 42;
        /// <summary>
        /// DSP generation.
        /// </summary>
        public const int DSPGeneration = 43;
        /// <summary>
        /// DSP modification high.
        /// </summary>
        public const int DSPModificationHigh = 44;
        /// <summary>
        /// DSP modification low.
        /// </summary>
        public const int DSPModificationLow = 45;
        /// <summary>
        /// DSP revision.
        /// </summary>
        public const int DSPRevision = 46;

        /// <summary>
        /// Firmware hash status 0.
        /// </summary>
        public const int FirmwareHashStatus0 = 47;

        /// <summary>
        /// Firmware hash status 1.
        /// </summary>
        public const int FirmwareHashStatus1 = 48;
        
        /// <summary>
        /// Firmware hash status 2.
        /// </summary>
        public const int FirmwareHashStatus2 = 49;

        /// <summary>
        /// Firmware hash status 3.
        /// </summary>
        public const int FirmwareHashStatus3 = 50;

        /// <summary>
        /// Targetmode CRC.
        /// </summary>
        public const int StatusTMCRC = 52;

        /// <summary>
        /// CRC calculation finished.
        /// </summary>
        public const int StatusCRCDone = 51;
        public const int StatusRecordingSoftware = 53;

        /// <summary>
        /// The orientation constants occupy 60 to 65, outside the 0 to 53 range above.
        /// </summary>
        public const int DetectOrientationPitch = 60;
        public const int DetectOrientationRoll = 61;
        public const int OrientationFaultPitch = 62;
        public const int OrientationFaultRoll = 63;
        public const int OrientationFPitchRef = 64;
        public const int OrientationFRollRef = 65;

        /// <summary>
        /// RegionCodeBit has the value 63, the same as OrientationFaultRoll. It is not the
        /// parameter number of RegionCode, which is StatusRegionCode (31).
        /// </summary>
        public const int RegionCodeBit = 63;
    }
}
