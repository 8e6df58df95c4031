/*
 * Fills version and hardware status tags from three kinds of source: device replies wrapped in
 * StatusResult, named-value replies, and sensor descriptors read from file. Each Update call takes
 * a 64-bit mask whose bit numbers select the fields to read. The same numbers serve as positions
 * in InitializedFields, which later steps test to see what is already known.
 * TMINTERFACE_STATUS_TAG derives product generation, firmware configuration and region from one
 * another when a reply lacks some of them. APPTM_VERSION_STATUS_TAG runs a temporary
 * TMINTERFACE_STATUS_TAG to move interface replies into the generic
 * major/minor/patch/stage/variant layout. TRK_VERSION_STATUS_TAG packs major and minor into one
 * two-digit number.
 */
using System;
using System.Linq;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using static SmartFrame.Basic.SMSInterfaceUtils;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    // new HW and SW use per device and unit type
    // general unit information version info, status FIRMWARE status
    public class GENERIC_VERSION_STATUS_TAG : VERSION_STATUS_TAG, IUpdateByIGetValue
    {
        /// <summary>
        /// Passing UInt64.MaxValue selects every field, so a plain Update reads all of them.
        /// </summary>
        public string Update(IGetValue source) { return Update(source, UInt64.MaxValue); }

        /// <summary>
        /// Bits 0, 1, 2 and 4 choose Major, Minor, Patch and Variant, and bit 3 chooses Stage. Each
        /// field is read with its own bit number and name, and the result is always the empty
        /// string.
        /// </summary>
        public virtual string Update(IGetValue source, UInt64 mask)
        {
            // based off FIRMWARE_TAG, these need to be overwritted by the devices proper version if applicable.
            if (mask.IsBitSet(0)) Major = UpdateValue(Major, source, 0, nameof(Major));
            if (mask.IsBitSet(1)) Minor = UpdateValue(Minor, source, 1, nameof(Minor));
            if (mask.IsBitSet(2)) Patch = UpdateValue(Patch, source, 2, nameof(Patch));
            if (mask.IsBitSet(4)) Variant = UpdateValue(Variant, source, 4, nameof(Variant));
            if (mask.IsBitSet(3))
            {
                // Stage is read as a byte and turned into a char, and the switch then runs on
                // whatever Stage holds after the read. Example: byte 0x74 gives 't', stored as
                // 'T'; any letter outside C, R, T and U in either case becomes '?'.
                Stage = Convert.ToChar(UpdateValue(Convert.ToByte(Stage), source, 3, nameof(Stage)));
                switch (Stage)
                {
                    case 'C':
                    case 'R':
                    case 'T':
                    case 'U':
                        // fine nothing to do
                        break;
                    case 'u':
                        Stage = 'U';        // R > C > T > U
                        break;
                    case 't':
                        Stage = 'T';        // R > C > T > U
                        break;
                    case 'c':
                        Stage = 'C';        // R > C > T > U
                        break;
                    case 'r':
                        Stage = 'R';        // R > C > T > U
                        break;
                    default:
                        Stage = '?';        // undefined
                        break;
                }
            }
            // no error
            return string.Empty;
        }
    }
    public class TMINTERFACE_STATUS_TAG : BASIS_STATUS_TAG, IUpdateByIGetValue
    {
        /// <summary>
        /// Keeps -1 until a reply defines it, a firmware tag from file supplies one, or the
        /// adjustment step in Update computes one.
        /// </summary>
        public int FWConfiguration { get; set; } = -1;
        public uint NofTrackingClasses { get; set; } = 5;
        /// <summary>
        /// Set by one of three routes: from FWConfiguration via getConfigRegion, directly from a
        /// region reply (bit 31), or from a firmware tag read from file.
        /// </summary>
        public int RegionCode { get; set; } = -1;
        
        public TMINTERFACE_STATUS_TAG() : base(33)
        {
            // The mask covers bits 0–15, 20–27, 30, 31 and 32, while bits 16–19, 28, 29 and 33
            // upward lie outside it; bits 30–32 carry NofTrackingClasses, RegionCode and
            // ApplicationID in Update.
            mask = 0x1CFF0FFFF;
            InitializedFields = 0ul.UpdateMask(~mask, mask);
        }

        public int ifcMajorVersion { get; set; }
        public int ifcMinorVersion { get; set; }

        public uint Generation { get; set; }
        public uint MajorVersion { get; set; }
        public uint MinorVersion { get; set; }
        public uint PatchBaseVersion { get; set; }
        public uint CustomerID { get; set; }
        public uint ProductSerial { get; set; }
        public uint ProductGeneration { get; set; }
        public uint SysTime_Low { get; set; }
        public uint SysTime_High { get; set; }
        public uint AntennaType { get; set; }
        public uint ProductModificationHigh { get; set; }
        public uint ProductModificationLow { get; set; }
        public uint ProductRev { get; set; }
        public int TMModVerMajor { get; set; }
        public int TMModVerMinor { get; set; }
        public int TMModVerPatch { get; set; }
        public byte TMModBuildStage { get; set; }
        public byte TMModVariant { get; set; }
        public byte ParameterCheckValid { get; set; }
        public UInt16 RFETmperature { get; set; }
        public float TXPower { get; set; }
        public UInt16 RegionCodeDirect { get; set; }
        public byte ApplicationID { get; set; }
        //HINT: TM targets and other targets may require unnessesary HW Tm interface
        public string Update(IGetValue source) { return Update(source, UInt64.MaxValue); }
        public string Update(IGetValue source, UInt64 mask)
        {
            // A null source leaves every field untouched and still reports no error.
            if (source == null) return string.Empty;
            //generic generated HW and SW response from CANIService
            var staResult = source as StatusResult<SmartFrame.Basic.CANSpecUtils.RRStatus.IDeviceStatus>;
            //device individual HW and SW response from Deserializer
            var nmValResult = source as StatusResult<NamedValues>;
            //sensor information from file
            var conDescriptor = source as Sensor;
            // The casts are tried in this order and each match returns, so a source that is a
            // StatusResult never reaches the sensor handling.
            if (staResult != null)
            {
                // Interface-info replies fill most of the tag and return from inside this block;
                // the region and configuration steps below depend on running in the order written.
                if (staResult.Parameter is SmartFrame.Basic.CANSpecUtils.RRStatus.TMInterfaceInfo)
                {
                    // Bit numbers here match the InitializedFields positions tested later, for
                    // example 7 for AntennaType and 10 for ProductGeneration.
                    if (mask.IsBitSet(0)) ifcMajorVersion = UpdateValue(ifcMajorVersion, source, 0, nameof(ifcMajorVersion));
                    if (mask.IsBitSet(1)) ifcMinorVersion = UpdateValue(ifcMinorVersion, source, 1, nameof(ifcMinorVersion));
                    if (mask.IsBitSet(2)) Generation = UpdateValue(Generation, source, 2, nameof(Generation));
                    if (mask.IsBitSet(3)) MajorVersion = UpdateValue(MajorVersion, source, 3, nameof(MajorVersion), "Major", "v_major");
                    if (mask.IsBitSet(4)) MinorVersion = UpdateValue(MinorVersion, source, 4, nameof(MinorVersion), "Minor", "v_minor");
                    if (mask.IsBitSet(5)) PatchBaseVersion = UpdateValue(PatchBaseVersion, source, 5, nameof(PatchBaseVersion), "Patch", "v_patch");
                    if (mask.IsBitSet(6)) CustomerID = UpdateValue(CustomerID, source, 6, nameof(CustomerID));
                    if (mask.IsBitSet(9)) ProductSerial = UpdateValue(ProductSerial, source, 9, SmartFrame.Basic.CANSpecUtils.CANSpecHelper.SerialNumberLookup);    
                    if (mask.IsBitSet(10)) ProductGeneration = UpdateValue(ProductGeneration, source, 10, nameof(ProductGeneration), "ProductGen", "HW_Generation");
                    if (mask.IsBitSet(11)) ProductModificationHigh = UpdateValue(ProductModificationHigh, source, 11, nameof(ProductModificationHigh));
                    if (mask.IsBitSet(12)) ProductModificationLow = UpdateValue(ProductModificationLow, source, 12, nameof(ProductModificationLow));
                    if (mask.IsBitSet(13)) ProductRev = UpdateValue(ProductRev, source, 13, nameof(ProductRev));
                    if (mask.IsBitSet(14)) TMModVerMajor = UpdateValue(TMModVerMajor, source, 14, nameof(TMModVerMajor));
                    if (mask.IsBitSet(15)) TMModVerMinor = UpdateValue(TMModVerMinor, source, 15, nameof(TMModVerMinor));
                    if (mask.IsBitSet(16)) TMModVerPatch = UpdateValue(TMModVerPatch, source, 16, nameof(TMModVerPatch));
                    if (mask.IsBitSet(17)) TMModBuildStage = UpdateValue(TMModBuildStage, source, 17, nameof(TMModBuildStage));
                    if (mask.IsBitSet(18)) TMModVariant = UpdateValue(TMModVariant, source, 18, nameof(TMModVariant));
                    if (mask.IsBitSet(20)) SysTime_Low = UpdateValue(SysTime_Low, source, 20, nameof(SysTime_Low));
                    if (mask.IsBitSet(21)) SysTime_High = UpdateValue(SysTime_High, source, 21, nameof(SysTime_High));
                    if (mask.IsBitSet(22)) ParameterCheckValid = UpdateValue(ParameterCheckValid, source, 22, nameof(ParameterCheckValid));

                    if (mask.IsBitSet(26)) RFETmperature = UpdateValue(RFETmperature, source, 26, nameof(RFETmperature));
                    if (mask.IsBitSet(27)) TXPower = UpdateValue(TXPower, source, 27, nameof(TXPower));

                    if (mask.IsBitSet(30)) NofTrackingClasses = UpdateValue(NofTrackingClasses, source, 30, nameof(NofTrackingClasses));

                    // Runs after the generation read at bit 10, so the table below fills
                    // ProductGeneration only when that flag is still clear.
                    if (mask.IsBitSet(7))
                    {
                        // The antenna type is read under the name BeamType, not under the property
                        // name.
                        AntennaType = UpdateValue(AntennaType, source, 7, "BeamType");
                        if (!InitializedFields.IsBitSet(10))
                        {
                            uint prodGen = 0;
                            // Example: AntennaType 45 gives generation 17 and 157 gives 167. Codes
                            // not listed leave prodGen at 0, so nothing is set and bit 10 stays
                            // clear.
                            switch (AntennaType)
                            {
                                case 40: case 42: case 43:  // H_BSA3x3, H_BSA6x3, H_BSA2x2
                                    prodGen = 12;
                                    break;
                                case 44: case 45: case 132: // V_BSA3x3, V_BSA6x3, V_BSA2X2
                                    prodGen = 17;
                                    break;
                                case 48: case 49:   // H_BSA_A1_A2
                                    prodGen = 18;
                                    break;
                                case 157:   // NTC40H, NTC40HM, NTC40HL, P1C, P1CPro
                                    prodGen = 167;
                                    break;
                                case 171:   // NTC50
                                    prodGen = 164;
                                    break;
                            }
                            if (0 < prodGen)
                            {
                                ProductGeneration = prodGen;
                                InitializedFields = InitializedFields.UpdateBit(10, true);
                            }
                        }
                    }
                    // Because this follows the antenna step, a generation derived there already
                    // steers the unit choice below.
                    if (mask.IsBitSet(8))
                    {
                        IDefinedValue<int> value = source.GetValue(FWConfiguration, nameof(FWConfiguration));
                        // Bits 8 and 63 follow IsDefined, so an undefined configuration clears
                        // them instead of leaving an older flag set.
                        InitializedFields = InitializedFields.UpdateBit(8, value.IsDefined).UpdateBit(63, value.IsDefined);
                        if (value.IsDefined)
                        {
                            // When the generation is unknown or not listed, the region is worked
                            // out with the NTC_4 unit code (UMRR_11).
                            int unit = Convert.ToInt32(Unit.EXPROCode.UMRR_11); // correct for Unit_NTC4
                            if (InitializedFields.IsBitSet(10))  // ProductGeneration
                            {
                                // Generations not listed, such as 12, keep the UMRR_11 default.
                                // Example: AntennaType 157 earlier gave generation 167, so the
                                // region is computed with UMRR_A7.
                                switch (ProductGeneration)
                                {
                                    case 17: unit = Convert.ToInt32(Unit.EXPROCode.UMRR_11); break;    // ET21
                                    case 18: unit = Convert.ToInt32(Unit.EXPROCode.UMRR_12); break;   // ET22
                                    case 161: unit = Convert.ToInt32(Unit.EXPROCode.UMRR_A1); break;  // ET23.3
                                    case 164: unit = Convert.ToInt32(Unit.EXPROCode.UMRR_A4); break;  // ET24 
                                    case 167: unit = Convert.ToInt32(Unit.EXPROCode.UMRR_A7); break;   // NTC40H
                                }
                            }
                            // RegionCode is recomputed every time a configuration arrives,
                            // replacing any earlier value.
                            FWConfiguration = value.Value;
                            RegionCode = Convert.ToInt32(SensorFrequencyUtil.getConfigRegion(FWConfiguration, unit));

                        }
                    }
                    // Runs after bit 8, so a region received directly replaces the one derived
                    // from FWConfiguration in the same call. The value is read under the name
                    // RegionCode.
                    if (mask.IsBitSet(31))
                    {
                        IDefinedValue<UInt16> value = source.GetValue(RegionCodeDirect, nameof(RegionCode));
                        if (value.IsDefined)
                        {
                            RegionCodeDirect = value.Value;
                            RegionCode = Convert.ToInt32(RegionCodeDirect);
                            InitializedFields = InitializedFields.UpdateBit(31, true).UpdateBit(63, true); ;
                        }
                    }
                    if (mask.IsBitSet(32)) ApplicationID = UpdateValue(ApplicationID, source, 32, nameof(ApplicationID));
                    // undefined App case
                    if (!InitializedFields.IsBitSet(31) && !InitializedFields.IsBitSet(32) && InitializedFields.IsBitSet(8))
                    {
                        InitializedFields = InitializedFields.UpdateBit(32, true).UpdateBit(31, true);
                    }
                    // adjust region according Antenna type
                    else if (InitializedFields.IsBitSet(31) && InitializedFields.IsBitSet(32) && InitializedFields.IsBitSet(10) && InitializedFields.IsBitSet(7))
                    {
                        UnitType unitType = Unit.getUnitType(ProductGeneration);
                        // A configuration is computed only when none was received (bit 8 clear)
                        // and the generation maps to a known unit type.
                        if (!unitType.Equals(UnitType.Unknown) && !InitializedFields.IsBitSet(8))
                        {
                            SensorBeamTypes beamType = (SensorBeamTypes)new SmartFrame.Util.BeamTypeConverter().ConvertFrom(AntennaType);
                            if (!beamType.Equals(SensorBeamTypes.Unknown))
                            {
                                int fwConfiguration = FWConfiguration;
                                // On success the computed configuration is stored and bit 8
                                // marked, so later calls skip this branch while bit 8 stays set.
                                if (SensorFrequencyUtil.AdjustFWConfiguration(unitType, beamType,
                                    (SensorFrequencyUtil.ConfigRegion)RegionCode, (SensorFrequencyUtil.TMApplication)ApplicationID, ref fwConfiguration))
                                {
                                    FWConfiguration = fwConfiguration;
                                    InitializedFields = InitializedFields.UpdateBit(8, true);
                                }
                            }
                        }
                    }

                    // done no error
                    return string.Empty;
                }
                else if (staResult.Parameter is SmartFrame.Basic.CANSpecUtils.RRStatus.AppTMStatus)
                {
                    // Applies only to CEM and ASSWL units; any other unit type leaves the tag
                    // unchanged.
                    UnitType unitType = staResult.DeviceInfo.UnitType;
                    if (unitType == UnitType.CEM || unitType == UnitType.ASSWL)
                    {
                        // Here mask bits 0 and 1 select the reply's major and minor version. Each
                        // is written into both the firmware version and the module version fields,
                        // using the slots 3/14 and 4/15 of the interface branch.
                        if (mask.IsBitSet(0)) { MajorVersion = UpdateValue(MajorVersion, source, 3, nameof(MajorVersion), "Major", "v_major"); TMModVerMajor = UpdateValue(TMModVerMajor, source, 14, nameof(MajorVersion), "Major", "v_major"); }
                        if (mask.IsBitSet(1)) { MinorVersion = UpdateValue(MinorVersion, source, 4, nameof(MinorVersion), "Minor", "v_minor"); TMModVerMinor = UpdateValue(TMModVerMinor, source, 15, nameof(MinorVersion), "Minor", "v_minor"); }

                        // BASIS Tm interface HW and SW Version  CEM-A: V4.1 CEM-D+ V2.0
                        if (2 <= MajorVersion && !InitializedFields.IsMaskSet(3ul)) // minimum version to lock V2.0 or newer
                        {
                            // Takes effect once: after bits 0 and 1 are marked, later replies
                            // leave the interface version alone. Example: MajorVersion 2 or above
                            // fixes the interface version at 4.1, which VersionMM and IsVersion
                            // then use.
                            InitializedFields = InitializedFields.SetMask(3ul);
                            ifcMajorVersion = 4;
                            ifcMinorVersion = 1;
                        }
                    }
                }
                else if (staResult.Parameter is SmartFrame.Basic.CANSpecUtils.RRStatus.UserInterfaceInfo)
                {
                    // In this branch bits 22–24 gate the interface ID and its version, not the
                    // fields they select in the interface branch. Without bit 22 the ID counts as
                    // undefined and nothing is read.
                    var usrIfcID = mask.IsBitSet(22) ? source.GetValue(0U, "UserIfcID") : new DefinedValue<uint>(0, false);
                    if (usrIfcID.IsDefined && (1 == usrIfcID.Value || 8 == usrIfcID.Value)) // actual version of HMI and MDF4
                    {
                        // Only IDs 1 and 8 are used. Their versions land in slots 0 and 1, the
                        // same as the interface version, through a uint round trip.
                        if (mask.IsBitSet(23)) ifcMajorVersion = (int)UpdateValue((uint)ifcMajorVersion, source, 0, "UserIfcMajorVersion");
                        if (mask.IsBitSet(24)) ifcMinorVersion = (int)UpdateValue((uint)ifcMinorVersion, source, 1, "UserIfcMinorVersion");
                    }
                }
                // done no error
                return string.Empty;
            }
            // A NamedValues reply is accepted but changes nothing.
            if (nmValResult != null)
            {
                // nothing yet Deserialzer names tbd
                return string.Empty;
            }
            if (conDescriptor != null)
            {
                // Only WPSPDI_VERSION and WPSPDI_HW descriptors are handled; any other
                // interpretation type returns with no change.
                switch ((InterpretationTypes)conDescriptor.InterpretationType)
                {
                    // Radar Sensor and WPS/PDI
                    case InterpretationTypes.WPSPDI_VERSION:
                        // A temporary FIRMWARE_TAG reads the descriptor. Its fields are copied
                        // with their flags set unconditionally, whether or not the firmware tag
                        // found them.
                        FIRMWARE_TAG fw = new FIRMWARE_TAG(); fw.Update(source, UInt64.MaxValue);
                        InitializedFields = InitializedFields.SetBit(2);    // Generation
                        Generation = Convert.ToUInt32(fw.Generation);
                        InitializedFields = InitializedFields.SetBit(3);
                        MajorVersion = Convert.ToUInt32(fw.MajorVersion);
                        InitializedFields = InitializedFields.SetBit(4);
                        MinorVersion = Convert.ToUInt32(fw.MinorVersion);
                        InitializedFields = InitializedFields.SetBit(8);    // FWConfiguration
                        FWConfiguration = fw.configuration;
                        InitializedFields = InitializedFields.UpdateBit(32, true).UpdateBit(31, true); // avoid adjustment
                        SensorFrequencyUtil.ConfigRegion confRegion = fw.SensorConfiguredForRegion;
                        // RegionCode takes the region even when it is Unknown, but bit 63 is set
                        // only for a known region.
                        if (SensorFrequencyUtil.ConfigRegion.Unknown != confRegion)
                        { // the logic says unknown is undef
                            InitializedFields = InitializedFields.SetBit(63);
                        }
                        RegionCode = (int)confRegion;
                        // The same one-time 4.1 interface version rule as in the AppTMStatus
                        // branch.
                        if (2 <= MajorVersion && !InitializedFields.IsMaskSet(3ul)) // minimum version to lock V2.0 or newer
                        {
                            InitializedFields = InitializedFields.SetMask(3ul);
                            ifcMajorVersion = 4;
                            ifcMinorVersion = 1;
                        }
                        break;
                    case InterpretationTypes.WPSPDI_HW:
                        // provide respective data
                        WPS_PDI_HW_TAG hw = new WPS_PDI_HW_TAG(); hw.Update(source, UInt64.MaxValue); 
                        InitializedFields = InitializedFields.SetBit(7);    // SensorBeamTypes
                        AntennaType = Convert.ToUInt32(hw.antenna);
                        InitializedFields = InitializedFields.SetBit(10);    // ProductGeneration - will be overwritten because emulation of Radar Sensor
                        ProductGeneration = Convert.ToUInt32(hw.hwGen);
                        // serial number becomes obsolete with V3.0
                        if (!InitializedFields.IsBitSet(9))
                        {
                            InitializedFields = InitializedFields.SetBit(9);    // ProductSerial
                            ProductSerial = Convert.ToUInt32(hw.hwSer);
                        }
                        break;
                }
            }
            // done no error
            return string.Empty;
        }


        #region SW Compatibility API
        /// <summary>
        /// Built from the interface version fields, so it reflects whichever branch last set them,
        /// including the fixed 4.1.
        /// </summary>
        public int VersionMM { get { return VersionUtil.VersionMM(ifcMajorVersion, ifcMinorVersion); } }
        /// <summary>
        /// maxVersion defaults to int.MaxValue, so a call with only minVersion checks just a lower
        /// bound; both bounds use the VersionMM form.
        /// </summary>
        public bool IsVersion(int minVersion, int maxVersion = int.MaxValue)
        {
            return VersionUtil.IsVersion(VersionMM, minVersion, maxVersion);
        }
        #endregion

        #region optimization, volatiles
        /// <summary>
        /// Clears the known flags in 0x30FB10000 (bits 16, 20-21, 23-27, 32-33), so these fields
        /// are re-read on the next update.
        /// </summary>
        public override void ResetVolatileValues() // override of BASIS_STATUS_TAG
        {
            // Bit 16 is TMModVerPatch, 20 and 21 the system time, 26 RF temperature, 27 TX power
            // and 32 ApplicationID. Every other flag, including region and configuration,
            // survives.
            InitializedFields = InitializedFields & ~0x30FB10000ul;
        }
        #endregion
    }
    public class APPTM_VERSION_STATUS_TAG : GENERIC_VERSION_STATUS_TAG
    {
        /// <summary>
        /// Chooses between the generic reading and a translation from the interface layout, based
        /// on the kind of source.
        /// </summary>
        public override string Update(IGetValue source, UInt64 mask)
        {
            if (source == null) return string.Empty;
            //generic generated HW and SW response from CANIService
            var staResult = source as StatusResult<SmartFrame.Basic.CANSpecUtils.RRStatus.IDeviceStatus>;
            // A source that is not a StatusResult, an AppTMStatus parameter, or a TRKM_HW
            // interpretation type is read with the generic layout, where mask bits 0–4 name Major,
            // Minor, Patch, Stage and Variant.
            if (staResult == null ||                                            // value from bin file
                staResult.Parameter is SmartFrame.Basic.CANSpecUtils.RRStatus.AppTMStatus ||  // from CEM-A Tm H/W Status
                       (InterpretationTypes.TRKM_HW == InterpretationTypeUtil.refInterpretationType(staResult.InterpretationType)))// TM HW Status values
            {
                return base.Update(source, mask);
            }
            else if (staResult != null && staResult.Parameter is SmartFrame.Basic.CANSpecUtils.RRStatus.TMInterfaceInfo)
            {//from BASIS interface ONLY!  Software interface, not identicall with H/W
                // A fresh tag is used so that only fields set by this reply are copied; bits 14-18
                // there become bits 0-4 here. Bits 16-18 lie outside that tag's mask and always read
                // as set, so patch, stage and variant are checked in the reply itself.
                TMINTERFACE_STATUS_TAG rrStatus = new TMINTERFACE_STATUS_TAG();
                // The caller's mask is passed on unchanged, so on this path it must use the
                // interface tag's numbering (14–18), not 0–4.
                rrStatus.Update(staResult, mask);
                if (rrStatus.InitializedFields.IsBitSet(14))
                {
                    this.InitializedFields = this.InitializedFields.SetBit(0);
                    this.Major = rrStatus.TMModVerMajor;
                }
                if (rrStatus.InitializedFields.IsBitSet(15))
                {
                    this.InitializedFields = this.InitializedFields.SetBit(1);
                    this.Minor = rrStatus.TMModVerMinor;
                }
                if (mask.IsBitSet(16) && staResult.GetValue(rrStatus.TMModVerPatch, nameof(rrStatus.TMModVerPatch)).IsDefined)
                {
                    this.InitializedFields = this.InitializedFields.SetBit(2);
                    this.Patch = rrStatus.TMModVerPatch;
                }
                if (mask.IsBitSet(17) && staResult.GetValue(rrStatus.TMModBuildStage, nameof(rrStatus.TMModBuildStage)).IsDefined)
                {
                    this.InitializedFields = this.InitializedFields.SetBit(3);
                    // Stage is copied here as a raw char, without the upper-case mapping that the
                    // base Update applies.
                    this.Stage = Convert.ToChar(rrStatus.TMModBuildStage);
                }
                if (mask.IsBitSet(18) && staResult.GetValue(rrStatus.TMModVariant, nameof(rrStatus.TMModVariant)).IsDefined)
                {
                    this.InitializedFields = this.InitializedFields.SetBit(4);
                    this.Variant = rrStatus.TMModVariant;
                }
            }
            // done no error
            return string.Empty;
        }
    }
    public class TRK_VERSION_STATUS_TAG : GENERIC_VERSION_STATUS_TAG
    {
        /// <summary>
        /// Encodes the version as Major*10+Minor, so 4.1 gives 41. It reads 0 unless bits 0 and 1
        /// are both marked and Major is not negative. The round trip holds only for Minor 0–9.
        /// </summary>
        public int TrackingModuleVersion
        {
            get
            {
                if (!InitializedFields.IsMaskSet(3ul) || 0 > Major) return 0;
                return (Major * 10) + Minor;
            }
            set
            {
                // Values below 10 clear bits 0 and 1 and store 0.0; otherwise 42, for example,
                // gives Major 4 and Minor 2.
                if (value < 10) { value = 0; InitializedFields = InitializedFields.ResetMask(3ul); }
                else { InitializedFields = InitializedFields.SetMask(3ul);  }
                Major = value / 10; Minor = value - (Major * 10);
            }
        }
        public bool SupportsTrackingV4
        {
            // True from 40 upward, for example 4.0 or 4.1; 3.9 or an unmarked version gives false.
            get { return InitializedFields.IsMaskSet(3ul) && !(TrackingModuleVersion < 40); }
        }
    }


}
