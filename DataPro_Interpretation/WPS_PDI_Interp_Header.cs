/*
 * Collects a sensor's hardware and firmware identity from telemetry sources and formats it for
 * display. Both classes implement IUpdateByIGetValue. Update(IGetValue, mask) either reads named
 * values chosen by mask bits, or, when the source is a device status carrying TMInterfaceInfo,
 * fills a TMINTERFACE_STATUS_TAG and hands it to Update(TMINTERFACE_STATUS_TAG), which copies only
 * fields whose InitializedFields bit is set. WPS_PDI_HW_TAG keeps generation, modification,
 * revision, serials and antenna code, and derives the beam type from the antenna. FIRMWARE_TAG
 * keeps per-digit version characters, configuration, region and application, and builds version
 * strings from them.
 */
using System;
using System.ComponentModel;



using SmartFrame;
using SmartFrame.Basic;
using SmartFrame.App.Settings;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils;
using RRStatus = SmartFrame.Basic.CANSpecUtils.RRStatus;
using SmartFrame.Modules.DataPro;
using Brand = SmartFrame.App.Properties.Brand;
using File = System.IO.File;

using CSNames = SmartFrame.Basic.CANSpecUtils.CANSpecHelper;

using SmartFrame.Util;
using System.Reflection;
using BF = System.Reflection.BindingFlags;


namespace SmartFrame.Modules.DataPro.Interpretation
{
    /// <summary>
    /// Hardware identity of one sensor, kept in public mutable fields. Successive updates overwrite
    /// only the fields they select, so values build up across calls.
    /// </summary>
    public class WPS_PDI_HW_TAG : IUpdateByIGetValue
    {

        /// <summary>
        /// должен быть заполнен когда читают TM. иначе - из файла для проигрывания
        /// 
        /// 08.07.2012 : TJA4006-2x10_65904_6.2e
        /// 1-я цифра - поколение
        /// 2-я цифра - модификация
        /// 3-я - ревизия
        /// 4-я - ошибка компиляции (ходили опции по этому поводу???)
        /// 5-я - кол-во патчей :))  
        /// </summary>
        public ushort hwGen, hwMod, hwRev;

        /// <summary>
        /// серийник самого датчика. Если требуются проверки в дальнейшем (если версия новее),
        /// то вероятно сделать отдельный тэг HWInterp_Refined : HWInterp 
        /// </summary>
        public uint hwSer;

        /// <summary>
        /// серийник DSP платы - можно сказать это версия ПО вырезанная в тэг, т.к. HWTag может существовать и без хоста. 
        /// Также есть серийник PB, который включает еще и серийники остальных плат: MCU, PwrM
        /// </summary>
        public uint dspSer;

        /// <summary>
        /// Это серийник RF-платы == хэш-функция от всех номиналов RF-платы - оказывается можно прочитать в TM
        /// PC3 ~ 0xAA0FD4FE
        /// </summary> 
        public uint hwRFSer;
        
        /// <summary>
        /// Это тип RF платы == кодирует тип используемых антенн и их конфигурацию UMRR-9 ~ 0x28 == PC3  
        /// </summary>
        public uint antenna;

        /// <summary>
        /// Computed from hwGen on every read, so it follows every change to hwGen, including a
        /// generation derived from the antenna code in the finally block of Update.
        /// </summary>
        public UnitType unitType { get { return Unit.getUnitType(hwGen); } }

        /// <summary>
        /// One static converter from antenna code to SensorBeamTypes, shared by both update paths
        /// of this class.
        /// </summary>
        internal static BeamTypeConverter beamConverter = new BeamTypeConverter();

        /// <summary>
        /// Changes only when a different antenna code arrives. Until then it keeps its default
        /// value.
        /// </summary>
        public SensorBeamTypes beamType { get; private set; }
        /// <summary>
        /// Both overloads pass the stored beamType to SensorBeamUtil with the given dBm, and with
        /// the firmware configuration in the second overload. The stored beamType is left
        /// unchanged.
        /// </summary>
        public SensorBeamTypes AdjustedBeamType(int dBm) { return SensorBeamUtil.AdjustedBeamType(beamType, dBm); }
        public SensorBeamTypes AdjustedBeamType(int dBm, int fwConfiguration)
        {
            return SensorBeamUtil.AdjustedBeamType(beamType, dBm, fwConfiguration);
        }

        /// <summary>
        /// Eight upper-case hex digits after "0x". For example, hwSer 76476 gives "0x00012ABC".
        /// </summary>
        public string SN { get { return String.Format("0x{0:X8}", hwSer); } }
        /// <summary>
        /// Brand-translated prefix, then generation, modification and revision as two hex digits
        /// each. For example, hwGen 17, hwMod 2, hwRev 1 give "&lt;prefix&gt;-110201".
        /// </summary>
        public string SensorModel { get { return String.Format("{3}-{0:X2}{1:X2}{2:X2}", hwGen, hwMod, hwRev, Brand.Translate("UMRR")); } }
        /// <summary>
        /// Adds the antenna code as two hex digits plus a fixed placeholder tail. For example,
        /// antenna 40 adds "-28xxxx-xxxxxx".
        /// </summary>
        public string SensorModelFull { get { return String.Format("{0}-{1:X2}xxxx-xxxxxx", SensorModel, antenna); } }

        /// <summary>
        /// Takes only the serial (bit 9), generation (bit 10) and antenna (bit 7) from the tag.
        /// hwMod, hwRev, dspSer and hwRFSer are not touched on this path.
        /// </summary>
        public void Update(TMINTERFACE_STATUS_TAG tag)
        {
            // A null tag leaves every field as it was.
            if (null == tag) return;

            if (CalcUtil.IsBitSet(tag.InitializedFields, 9))
                hwSer = tag.ProductSerial;

            if (CalcUtil.IsBitSet(tag.InitializedFields, 10))
                hwGen = Convert.ToUInt16(tag.ProductGeneration);

            // A zero antenna code never overwrites a known one. The beam type is converted again
            // only when the code really changes.
            if (CalcUtil.IsBitSet(tag.InitializedFields, 7) && antenna != tag.AntennaType && 0 != tag.AntennaType)
            {
                antenna = tag.AntennaType;
                beamType = (SensorBeamTypes)beamConverter.ConvertFrom(antenna);
            }
        }


        /// <summary>
        /// Returns an empty string on every path that completes. Mask bits select the fields: 4
        /// generation, 6 modification, 7 revision, 1 serial, 3 DSP serial, 2 RF serial, 12 antenna.
        /// The default mask selects all of them. The finally block runs after either path, and also
        /// when GetValue or Convert throws.
        /// </summary>
        public string Update(IGetValue source, ulong mask = UInt64.MaxValue)
        {
            if (null == source) return String.Empty;
            
            try
            {
                IDefinedValue<uint> val;

                // For a TMInterfaceInfo status, the mask is passed on to the temporary tag, and
                // the bit filtering of the tag path decides which fields change.
                if ((source as StatusResult<RRStatus.IDeviceStatus>)?.Parameter is RRStatus.TMInterfaceInfo)
                {
                    var tag = new TMINTERFACE_STATUS_TAG();
                    tag.Update(source, mask);
                    Update(tag);
                    return String.Empty;
                }

                val = null;

                if (CalcUtil.IsBitSet(mask, 4))
                {
                    uint oldVal = this.hwGen;
                    // Each lookup passes the current field value together with one or more names.
                    // The returned Value is stored without checking IsDefined.
                    val = source.GetValue(oldVal, "ProductGen", "HW_Generation");
                    // Convert.ToUInt16 throws OverflowException for values above 65535. The
                    // exception reaches the caller after the finally block has run.
                    this.hwGen = Convert.ToUInt16(val.Value);
                }

                if (CalcUtil.IsBitSet(mask, 6))
                {
                    uint oldVal = this.hwMod;
                    val = source.GetValue(oldVal, "ProductModLow", "HW_Modification");
                    this.hwMod = Convert.ToUInt16(val.Value);
                }

                if (CalcUtil.IsBitSet(mask, 7))
                {
                    uint oldVal = this.hwRev;
                    val = source.GetValue(oldVal, "ProductRev", "HW_Revision");
                    this.hwRev = Convert.ToUInt16(val.Value);
                }

                if (CalcUtil.IsBitSet(mask, 1))
                {
                    val = source.GetValue(hwSer, CSNames.SerialNumberLookup);
                    // Only the serial checks IsDefined. If it is not defined, the serial falls
                    // back to the ClientId of an IInterpretedChannel source, or to 0 when the
                    // source is not a channel.
                    this.hwSer = val.IsDefined ? val.Value : ((source as IInterpretedChannel)?.ClientId ?? 0);
                }

                if (CalcUtil.IsBitSet(mask, 3))
                {
                    val = source.GetValue(dspSer, "DSPSerial", "DSP_Serial#");
                    dspSer = val.Value;
                }

                if (CalcUtil.IsBitSet(mask, 2))
                {
                    val = source.GetValue(hwRFSer, "RFSerial", "RF_Serial#");
                    hwRFSer = val.Value;
                }

                if (CalcUtil.IsBitSet(mask, 12))
                {
                    val = source.GetValue(antenna, "RFBoardGen", "Antenna_Generation");
                    // The comparison is taken before the overwrite, so the beam type is converted
                    // again only on a real change of antenna code.
                    bool neq = (antenna != val.Value);
                    antenna = val.Value;
                    if (neq)
                    {
                        beamType = (SensorBeamTypes)beamConverter.ConvertFrom(antenna);
                    }
                }
                return String.Empty;
                
            }
            finally
            {
                // If an antenna code is known but hwGen is still 0, the generation is derived from
                // the antenna: 40, 42 and 43 give 12; 44 and 45 give 17; 48 gives 18; any other
                // code leaves 0. For example, antenna 44 with hwGen 0 sets hwGen to 17, so
                // unitType then resolves from 17.
                if (0 < this.antenna && 0 >= this.hwGen)
                {
                    ushort derivedGen = 0;
                    switch (this.antenna)
                    {
                        case 40:
                        case 42:
                        case 43:
                            derivedGen = 12;
                            break;
                        case 44:
                        case 45:
                            derivedGen = 17;
                            break;
                        case 48:
                            derivedGen = 18;
                            break;
                    }
                    if (0 < derivedGen)
                        this.hwGen = derivedGen;
                }
            }
        }
    }


    /// <summary>
    /// Firmware version state. Each version digit is a single character, with UnknownValue marking
    /// a digit not read yet. The state also holds the configuration, the expro code, an optional
    /// explicit region, application and beam type, and the SMVersion number.
    /// </summary>
    public class FIRMWARE_TAG : IUpdateByIGetValue
    {
        /// <summary>
        /// Turns a TMApplication value into the display text used by fwConfig.
        /// </summary>
        private static System.ComponentModel.TypeConverter TMAppConverter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(SensorFrequencyUtil.TMApplication));

        /// <summary>
        /// IsInitialized compares the digit characters against this value, and setInitialized
        /// replaces it with DefaultTag.
        /// </summary>
        private static char UnknownValue = '?'; // при записи в PEB ставится в Tx = '0'
        public static char DefaultTag = '0';

        /// <summary>
        /// ifc_version - всегда актуален, шьется в initPB
        /// exproENG не обязателен, т.к. это better value
        /// 
        /// change history:
        /// #13 2014/02/10 UPD unreogn. char -> DefaultTag 1PEB compatiblity 
        /// </summary>

        public char release_tag1 = UnknownValue, release_tag2 = UnknownValue;
        /// <summary>
        /// The three main_release characters and the two release characters form the release number
        /// "ABC.DE" that ReleaseTag parses. The four ifc characters form the interface version
        /// "AB.CD".
        /// </summary>
        public char main_release_tag1 = UnknownValue, main_release_tag2 = UnknownValue, main_release_tag3 = UnknownValue;
        public char ifc_version_tag0 = UnknownValue, ifc_version_tag1 = UnknownValue, ifc_version_tag2 = UnknownValue, ifc_version_tag3 = UnknownValue;
        public string user_ifc_version_tag = UnknownValue.ToString(); // not required
        /// <summary>
        /// Combined with the configuration to derive region, default beam and application id. Reset
        /// sets it to 0. It is set from the product generation on the tag path, or from the "EXPRO"
        /// value.
        /// </summary>
        public int expro;

        /// <summary>
        /// The integer part is the major version and the fraction times 100 is the minor version.
        /// For example, 2.05 means major 2, minor 5.
        /// </summary>
        public double SMVersion { get; set; } = 1;
        /// <summary>
        /// -1 means unknown. originalConfiguration keeps the value as read, so fwConfig can show
        /// both values after AdjustFWConfiguration changes configuration.
        /// </summary>
        public int configuration = -1;
        int originalConfiguration = -1;
        public int patch = -1;

        /// <summary>
        /// Unknown in these backing fields makes the matching property derive a value from
        /// configuration and expro on every read.
        /// </summary>
        SensorFrequencyUtil.ConfigRegion region = SensorFrequencyUtil.ConfigRegion.Unknown;
        SensorFrequencyUtil.TMApplication appID = SensorFrequencyUtil.TMApplication.Unknown;
        SensorBeamTypes beamType = SensorBeamTypes.Unknown;

        /// <summary>
        /// For example, SMVersion 2.05, digits '1','1','7','0','3' and patch 4 give "[v2.05]
        /// 1.17.03 4". The patch is left out while it is -1. The version number uses the current
        /// culture's decimal separator.
        /// </summary>
        private string fwVersionPrefix { get { return string.Format("[v{0:0.00}] {1}.{2}{3}.{4}{5}", SMVersion, main_release_tag1, main_release_tag2, main_release_tag3, release_tag1, release_tag2) + (-1 < patch ? string.Format(" {0}", patch) : string.Empty); } }
        /// <summary>
        /// Builds " - &lt;application&gt;", then the region only when its numeric value is
        /// positive, then "[cfg]", or "[cfg#original]" when the two differ. For example, cfg 5 with
        /// original 3 gives " [5#3]".
        /// </summary>
        static string fwConfig(SensorFrequencyUtil.ConfigRegion region, SensorFrequencyUtil.TMApplication appID, int cfg, int originalCfg)
        {
            var app = " - " + TMAppConverter.ConvertToString(appID);
            if (0 < (int)region) app += string.Format(" {0}", region);
            app += cfg == originalCfg ? string.Format(" [{0}]",cfg) : string.Format(" [{0}#{1}]", cfg, originalCfg);
            return app;
        }
        /// <summary>
        /// The configuration is shown only when there is no patch and the configuration is known.
        /// The region, possibly derived, is added when its value is positive.
        /// </summary>
        public string fwVersion { get { return fwVersionPrefix + (0 > patch && -1 < configuration ? string.Format(" {0}", configuration) : string.Empty) + (0 < (int)this.SensorConfiguredForRegion ? string.Format(" {0}", SensorConfiguredForRegion) : string.Empty); } }
        /// <summary>
        /// Only the five listed unit types get the longer form. If application or region is
        /// unknown, AdjustData may fill them through ref; when it returns true the full form is
        /// returned, otherwise the code falls through to fwVersion. If both are known,
        /// AdjustFWConfiguration may rewrite the configuration field itself, and that change
        /// persists in the object.
        /// </summary>
        public string FWVersion(UnitType type, SensorBeamTypes beamType = SensorBeamTypes.Unknown)
        {
            switch (type)
            {
                case UnitType.UMRR_A1:
                case UnitType.UMRR_11:
                case UnitType.UMRR_12:
                case UnitType.UMRR_A4:
                case UnitType.UMRR_A7:
                    {
                        var region = SensorConfiguredForRegion;
                        var appID = AppID;
                        if (SensorFrequencyUtil.TMApplication.Unknown == appID || SensorFrequencyUtil.ConfigRegion.Unknown == region)
                        {
                            if (SensorFrequencyUtil.AdjustData(type, beamType, configuration, ref region, ref appID)) return fwVersionPrefix + fwConfig(region, appID, configuration, originalConfiguration);
                        }
                        else
                        {
                            SensorFrequencyUtil.AdjustFWConfiguration(type, beamType, SensorConfiguredForRegion, AppID, ref configuration);
                            return fwVersionPrefix + fwConfig(region, appID, configuration, originalConfiguration);
                        }
                        break;
                    }
            }
            return fwVersion;
        }

        public bool IsSMV2 { get { return 2 <= this.SMVersion; } }

        /// <summary>
        /// Checks only the five release characters. The interface version characters do not count.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return (main_release_tag1 != UnknownValue &&
                    main_release_tag2 != UnknownValue &&
                    main_release_tag3 != UnknownValue &&
                    release_tag1 != UnknownValue &&
                    release_tag2 != UnknownValue);
            }
        }

        public double ReleaseTag
        {
            get
            {
                if (IsInitialized)
                {
                    return Convert.ToDouble(String.Format("{0}{1}{2}.{3}{4}", main_release_tag1, main_release_tag2, main_release_tag3, release_tag1, release_tag2), System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    return double.MaxValue;
                }
            }
        }

        /// <summary>
        /// Once one digit is written, every digit still unknown becomes DefaultTag. For example,
        /// setting only Generation to 1 gives "100.00", so IsInitialized turns true and ReleaseTag
        /// can parse.
        /// </summary>
        private void setInitialized()
        {
            ///////////////////////////////////////////////////////////////
            // иначе если часть с пометкой "?" не изменяется показывает !!!

            if (main_release_tag1 == UnknownValue) main_release_tag1 = DefaultTag;
            if (main_release_tag2 == UnknownValue) main_release_tag2 = DefaultTag;
            if (main_release_tag3 == UnknownValue) main_release_tag3 = DefaultTag;
            if (release_tag1 == UnknownValue) release_tag1 = DefaultTag;
            if (release_tag2 == UnknownValue) release_tag2 = DefaultTag;
            ////////////////////////////////////////////////////////////////
            if (ifc_version_tag0 == UnknownValue) ifc_version_tag0 = DefaultTag;
            if (ifc_version_tag1 == UnknownValue) ifc_version_tag1 = DefaultTag;
            if (ifc_version_tag2 == UnknownValue) ifc_version_tag2 = DefaultTag;
            if (ifc_version_tag3 == UnknownValue) ifc_version_tag3 = DefaultTag;
            ////////////////////////////////////////////////////////////////
            if (user_ifc_version_tag == UnknownValue.ToString()) user_ifc_version_tag = UnknownValue.ToString();
        }

        /// <summary>
        /// For example, interface digits '0','3','1','2' and user id "1" give "v03.12 - ID1".
        /// </summary>
        public string IFCVersion()
        {
            return string.Format("v{0}{1}.{2}{3} - ID{4}", ifc_version_tag0, ifc_version_tag1, ifc_version_tag2, ifc_version_tag3, user_ifc_version_tag);
        }

        /// <summary>
        /// Write-only. The value is clamped to 0..99 and split into tens (tag0) and units (tag1),
        /// so 123 becomes 99, giving 9 and 9. Unlike the release setters, it does not call
        /// setInitialized.
        /// </summary>
        public int IfcMajorVersion
        {
            set
            {
                int prepared = Math.Max(0, Math.Min(value, 99));
                ifc_version_tag1 = HMIConverter.ToHMIChar(prepared % 10);
                ifc_version_tag0 = HMIConverter.ToHMIChar(prepared / 10);
            }
        }

        public int IfcMinorVersion
        {
            set
            {
                int prepared = Math.Max(0, Math.Min(value, 99));
                ifc_version_tag3 = HMIConverter.ToHMIChar(prepared % 10);
                ifc_version_tag2 = HMIConverter.ToHMIChar(prepared / 10);
            }
        }
        /// <summary>
        /// Stored as decimal text, which IFCVersion shows after "ID".
        /// </summary>
        public int UserIfcVersion
        {
            set { user_ifc_version_tag = value.ToString(); }
        }

        /// <summary>
        /// Get returns the hundreds of ReleaseTag: 117.03 gives 1, and the result is 0 when not
        /// initialized. Set clamps the value to 0..9, writes only main_release_tag1, then fills the
        /// other unknown digits.
        /// </summary>
        public int Generation
        {
            get
            {
                if (ReleaseTag < double.MaxValue)
                {
                    return Convert.ToInt32(Math.Floor(ReleaseTag / 100));
                }
                else
                {
                    return 0;
                }

            }
            set
            {
                main_release_tag1 = HMIConverter.ToHMIChar(Math.Max(0, Math.Min(value, 9)));
                setInitialized();

            }
        }
        /// <summary>
        /// Get subtracts the hundreds and floors: 117.03 minus 100 gives 17. Set clamps the value
        /// to 0..99 into main_release_tag2 (tens) and main_release_tag3 (units).
        /// </summary>
        public int MajorVersion
        {
            get
            {
                if (ReleaseTag < double.MaxValue)
                {
                    return Convert.ToInt32(Math.Floor(ReleaseTag - 100 * Generation));
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                int prepared = Math.Max(0, Math.Min(value, 99));
                main_release_tag3 = HMIConverter.ToHMIChar(prepared % 10);
                main_release_tag2 = HMIConverter.ToHMIChar(prepared / 10);
                setInitialized();
            }
        }
        /// <summary>
        /// The fraction of 117.03 times 100 is close to 3. Convert.ToInt32 rounds to the nearest
        /// integer, which gives exactly 3 despite binary error. Set writes tens and units into
        /// release_tag1 and release_tag2.
        /// </summary>
        public int MinorVersion
        {
            get
            {
                if (ReleaseTag < double.MaxValue)
                {
                    return Convert.ToInt32((ReleaseTag - Math.Floor(ReleaseTag)) * 100);
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                int prepared = Math.Max(0, Math.Min(value, 99));
                release_tag2 = HMIConverter.ToHMIChar(prepared % 10);
                release_tag1 = HMIConverter.ToHMIChar(prepared / 10);
                setInitialized();
            }
        }

        /// <summary>
        /// An explicit region wins. Otherwise the result is Unknown while the configuration is -1,
        /// and derived from configuration and expro on each read.
        /// </summary>
        public SensorFrequencyUtil.ConfigRegion SensorConfiguredForRegion
        {
            get
            {
                if (SensorFrequencyUtil.ConfigRegion.Unknown != region) return region;
                if (-1 == configuration) return SensorFrequencyUtil.ConfigRegion.Unknown;
                return SensorFrequencyUtil.getConfigRegion(configuration, expro);
            }
            set { region = value; }
        }
        /// <summary>
        /// Falls back to the default beam for the current expro code while no beam type is stored.
        /// </summary>
        public SensorBeamTypes BeamType
        {
            get
            {
                return (SensorBeamTypes.Unknown != beamType) ? this.beamType : SensorFrequencyUtil.getDefBeam(expro);
            }
            set { beamType = value; }
        }
        /// <summary>
        /// Derived from configuration and expro while no application id is stored.
        /// </summary>
        public SensorFrequencyUtil.TMApplication AppID
        {
            get { return (SensorFrequencyUtil.TMApplication.Unknown == appID) ? SensorFrequencyUtil.getAppID(this.configuration, expro) : appID; }
            set { appID = value; }
        }

        /// <summary>
        /// When swInfo or its UserIfcID is null, the user interface version becomes 1.
        /// </summary>
        public void Update(TMINTERFACE_STATUS_TAG tag, IDeviceSWInfo swInfo)
        {
            Update(tag);
            IDefinedValue<int> userLib = swInfo?.UserIfcID;
            UserIfcVersion = userLib != null ? (int)userLib : 1;
        }
        /// <summary>
        /// Order matters. expro is set from the product generation before bit 8 derives the region
        /// from it. Bits 31 and 32 then override region and application. Last, the configuration is
        /// adjusted only if both backing fields are known.
        /// </summary>
        public void Update(TMINTERFACE_STATUS_TAG tag)
        {
            if (null == tag)
                return;

            if (CalcUtil.IsBitSet(tag.InitializedFields, 0))
                IfcMajorVersion = Convert.ToInt32(tag.ifcMajorVersion);

            if (CalcUtil.IsBitSet(tag.InitializedFields, 1))
                IfcMinorVersion = Convert.ToInt32(tag.ifcMinorVersion);

            if (CalcUtil.IsBitSet(tag.InitializedFields, 2))
                Generation = Convert.ToInt32(tag.Generation);

            if (CalcUtil.IsBitSet(tag.InitializedFields, 3))
                MajorVersion = Convert.ToInt32(tag.MajorVersion);

            if (CalcUtil.IsBitSet(tag.InitializedFields, 4))
                MinorVersion = Convert.ToInt32(tag.MinorVersion);

            if (CalcUtil.IsBitSet(tag.InitializedFields, 5))
                patch = Convert.ToInt32(tag.PatchBaseVersion);


            // Without bit 10, generation 17 is assumed and expro takes the UMRR_11 code. A
            // generation not listed below leaves expro unchanged.
            ushort productGeneration = 17;
            if (CalcUtil.IsBitSet(tag.InitializedFields, 10))
                productGeneration = Convert.ToUInt16(tag.ProductGeneration);

            switch (productGeneration)
            {
                case 17:
                    expro = Convert.ToInt32(Unit.EXPROCode.UMRR_11);
                    break;
                case 18:
                    expro = Convert.ToInt32(Unit.EXPROCode.UMRR_12);
                    break;
                case 161:
                    expro = Convert.ToInt32(Unit.EXPROCode.UMRR_A1);
                    break;
                case 164:
                    expro = Convert.ToInt32(Unit.EXPROCode.UMRR_A4);
                    break;
                case 167:
                    expro = Convert.ToInt32(Unit.EXPROCode.UMRR_A7);
                    break;
            }

            if (CalcUtil.IsBitSet(tag.InitializedFields, 7))
                BeamType = (SensorBeamTypes)new BeamTypeConverter().ConvertFrom(tag.AntennaType);

            if (CalcUtil.IsBitSet(tag.InitializedFields, 8)) // может и не приходить?
            {
                // Both are set to the raw value before any adjustment further down, so fwConfig
                // can show what changed.
                configuration = Convert.ToInt32(tag.FWConfiguration); originalConfiguration = configuration;
                // Stores the derived region in the backing field. From then on the getter returns
                // it without deriving again, unless the result was Unknown.
                SensorConfiguredForRegion = SensorFrequencyUtil.getConfigRegion(configuration, expro);
            }
            if (CalcUtil.IsBitSet(tag.InitializedFields, 31))
                SensorConfiguredForRegion = (SensorFrequencyUtil.ConfigRegion)tag.RegionCode;

            if (CalcUtil.IsBitSet(tag.InitializedFields, 32))
                AppID = (SensorFrequencyUtil.TMApplication)tag.ApplicationID;

            // Tests the backing fields, not the deriving properties, so a derived region or
            // application alone does not trigger the adjustment.
            if (SensorFrequencyUtil.TMApplication.Unknown != appID && SensorFrequencyUtil.ConfigRegion.Unknown != region && CalcUtil.IsBitSet(tag.InitializedFields, 10))
            {
                UnitType u = Unit.getUnitType(tag.ProductGeneration);
                if (UnitType.Unknown != u)
                    SensorFrequencyUtil.AdjustFWConfiguration(u, BeamType, SensorConfiguredForRegion, AppID, ref configuration);
            }

            // Bit 14 replaces the integer part and keeps the fraction. Bit 15 replaces the
            // fraction and keeps the integer part. For example, 1.00 with major 2 and minor 5
            // becomes 2.05.
            if (CalcUtil.IsBitSet(tag.InitializedFields, 14))
            {
                SMVersion -= Math.Floor(SMVersion);
                SMVersion += Convert.ToDouble(tag.TMModVerMajor);
            }

            if (CalcUtil.IsBitSet(tag.InitializedFields, 15))
            {
                SMVersion = Math.Floor(SMVersion) + tag.TMModVerMinor / 100.0;
            }
        }

        /// <summary>
        /// Handles three kinds of source. A NamedValues status sets only the SM minor version. Any
        /// other non-status source resets the fields selected by the mask and reads digits and
        /// configuration. A device status source goes to the tag path or the application version.
        /// Returns an empty string on every path that completes.
        /// </summary>
        public string Update(IGetValue source, ulong mask = UInt64.MaxValue)
        {
            if (null == source) return String.Empty;

            IDefinedValue<uint> valUI = null;
            IDefinedValue<int> valI = null;

            var status = source as StatusResult<RRStatus.IDeviceStatus>;
            if (null == status)
            {
                if (source is StatusResult<NamedValues> nv)
                {
                    const int id = 2;
                    // 2 is passed as the value argument of this lookup, where the other lookups
                    // pass the current field value. No Reset runs on this path.
                    valI = source.GetValue(id, "MinorVersion", "Minor");
                    if (valI.IsDefined)
                    {
                        SMVersion = Math.Floor(SMVersion) + valI.Value / 100.0;
                    }
                    setInitialized();
                    return String.Empty;
                }


                // Resetting first means a digit selected by the mask but not defined in the source
                // reads as unknown, instead of keeping an earlier digit.
                Reset(mask);

                IDefinedValue<char> valCC = null;

                if (CalcUtil.IsBitSet(mask, 15))
                {
                    valCC = source.GetValue(main_release_tag1, "Main_Release_Tag1");
                    if (valCC.IsDefined)
                        main_release_tag1 = valCC.Value;
                }

                if (CalcUtil.IsBitSet(mask, 16))
                {
                    valCC = source.GetValue(main_release_tag2, "Main_Release_Tag2");
                    if (valCC.IsDefined)
                        main_release_tag2 = valCC.Value;
                }

                if (CalcUtil.IsBitSet(mask, 17))
                {
                    valCC = source.GetValue(main_release_tag3, "Main_Release_Tag3");
                    if (valCC.IsDefined)
                        main_release_tag3 = valCC.Value;
                }

                if (CalcUtil.IsBitSet(mask, 0))
                {
                    valCC = source.GetValue(release_tag1, "Interim_Release_Tag1");
                    if (valCC.IsDefined)
                        release_tag1 = valCC.Value;
                }

                if (CalcUtil.IsBitSet(mask, 1))
                {
                    valCC = source.GetValue(release_tag2, "Interim_Release_Tag2");
                    if (valCC.IsDefined)
                        release_tag2 = valCC.Value;
                }

                if (CalcUtil.IsBitSet(mask, 2))
                {
                    // Stored without checking IsDefined, and originalConfiguration follows it.
                    valI = source.GetValue(configuration, "CustomerID", "Configuration");
                    this.configuration = valI.Value;
                    originalConfiguration = configuration;
                }

                if (CalcUtil.IsBitSet(mask, 3))
                {
                    // Convert.ToUInt32 throws OverflowException if expro is negative.
                    var oldVal = Convert.ToUInt32(this.expro);
                    valUI = source.GetValue(oldVal, "EXPRO");
                    expro = Convert.ToInt32(valUI.Value);
                }
                return String.Empty;
            }

            // Any device status source raises SMVersion to at least 2, so IsSMV2 becomes true. A
            // value such as 1.05 becomes exactly 2.
            if (2 > this.SMVersion) this.SMVersion = 2;

            if (status.Parameter is RRStatus.TMInterfaceInfo)
            {
                var tag = new TMINTERFACE_STATUS_TAG();
                tag.Update(source, mask);
                Update(tag);
                return String.Empty;
            }

            // Uses the same integer and fraction scheme as bits 14 and 15 of the tag path.
            if (status.Parameter is RRStatus.AppTMStatus) // from device/TMInterface
            {
                var tag = new APPTM_VERSION_STATUS_TAG();
                tag.Update(source);

                if (CalcUtil.IsBitSet(tag.InitializedFields, 0))
                {
                    SMVersion -= Math.Floor(SMVersion);
                    SMVersion += Convert.ToDouble(tag.Major);
                }

                if (CalcUtil.IsBitSet(tag.InitializedFields, 1))
                {
                    SMVersion = Math.Floor(SMVersion) + tag.Minor / 100.0;
                }
                return String.Empty;
            }
            // Any other status parameter changes nothing beyond the SMVersion floor set above.
            return String.Empty;
        }

        /// <summary>
        /// Interface tags 1 to 3 and the user tag are always reset. The full mask resets all five
        /// release digits, sets configuration and originalConfiguration to -1 and expro to 0. A
        /// partial mask clears only the fields whose bits it sets, using the same bit numbers as
        /// the reads in Update.
        /// </summary>
        private void Reset(ulong mask = UInt64.MaxValue)
        {
            ifc_version_tag1 = ifc_version_tag2 = ifc_version_tag3 = UnknownValue; // вернуть от и до
            user_ifc_version_tag = UnknownValue.ToString();
            if (ulong.MaxValue == mask)
            {
                release_tag1 = release_tag2 = main_release_tag1 = main_release_tag2 = main_release_tag3 = UnknownValue;
                configuration = -1; originalConfiguration = configuration;
                expro = 0;
                return;
            }

            if (CalcUtil.IsBitSet(mask, 0))
                release_tag1 = UnknownValue;

            if (CalcUtil.IsBitSet(mask, 1))
                release_tag2 = UnknownValue;

            if (CalcUtil.IsBitSet(mask, 2))
            {
                configuration = -1; originalConfiguration = configuration;
            }

            if (CalcUtil.IsBitSet(mask, 3))
                expro = 0;

            if (CalcUtil.IsBitSet(mask, 15))
                main_release_tag1 = UnknownValue;

            if (CalcUtil.IsBitSet(mask, 16))
                main_release_tag2 = UnknownValue;

            if (CalcUtil.IsBitSet(mask, 17))
                main_release_tag3 = UnknownValue;

        }

        /// <summary>
        /// Sets SMVersion to 1, the same value as its initializer.
        /// </summary>
        public FIRMWARE_TAG()
        {
            SMVersion = 1;
        }
    }//FIRMWARE_TAG
}
