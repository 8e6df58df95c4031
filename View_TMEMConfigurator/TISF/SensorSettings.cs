/*
 * Holds the saved configuration of one sensor: its identity, mounting geometry, radio settings,
 * relay mappings, fail-safe thresholds, network endpoints and simulation options. Each property
 * reads its value from the base settings store by key, with a default, and writes it back by the
 * same key. Several setters trigger others: UnitType, SensorType and DBM changes reset or derive
 * Bandwidth, and every Bandwidth assignment revalidates FrequencyBand. Edits to position, azimuth,
 * alignment or elevation beyond small tolerances clear MountingAccepted. Relay assignments are
 * counted in SensorRelayMap and copied into two mapping matrices. CompareSettings reports which
 * kinds of difference exist between two sensors, and static helpers narrow frequency-band
 * candidates against other sensors and convert fail-safe delays.
 */
#region Using

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media.Media3D;

using SmartFrame.App.Properties;
using SmartFrame.App.Settings;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.TypeConverters;
using SmartFrame.Modules.View.TargetDraw.BeamVis;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Util;
using SmartFrame.WPF.Controls;
using Resources = SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources;

#endregion


namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    /// <summary>
    ///     Serializable Settings-Object for all saved Values
    /// </summary>
    [Serializable]
    public class SensorSettings : BaseSettingsSerializable, ICompareSettings<SensorSettings, CompareTISFResult>, HMINamedObject
    {
        #region Constructor

        public SensorSettings()
        {
        }

        /// <summary>
        /// Only delegates to the base, since every property here keeps its value through the base
        /// GetValue/SetValue calls.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// The display name is the prefix plus Key, passed through Brand.Translate; with Key 3 the
        /// untranslated text is "Sensor-3". HMIName falls back to this when no name is stored.
        /// </summary>
        public override string ToString()
        {
            return Brand.Translate(DefaultNamePrefix + Key.ToString());
        }

        #endregion

        #region ICompareSettings<SensorSettings,bool> Members

        /// <summary>
        /// Returns null for a null argument. Otherwise it returns a fresh result whose flags start
        /// at the CompareTISFResult defaults and are only cleared (HasEqual...) or raised
        /// (Needs...) here. Floating values count as equal within 0.30: elevations -3.0 and -3.2
        /// differ by 0.2 and match, while -3.0 and -3.4 do not.
        /// </summary>
        public CompareTISFResult CompareSettings(SensorSettings other)
        {
            if (null == other)
            {
                return null;
            }

            const float epsilon = 0.30f;
            var         result  = new CompareTISFResult();

            // Differences in height, elevation, power level or beam type both mark the sensors
            // unequal and request a beam reinitialisation.
            if ((Math.Abs(Elevation - other.Elevation) > epsilon)
                || (Math.Abs(Position.Z - other.Position.Z) > epsilon)
                || (DBM != other.DBM)
                || (SensorType != other.SensorType))
            {
                result.HasEqualSensors = false;

                result.NeedsBeamReinit = true;
            }

            // Every other identity, placement, radio and network field only marks the sensors
            // unequal. Position2D is compared by the length of the difference vector, so (0,0)
            // against (0.2,0.2) gives about 0.28 and still matches. MountBaseDirection is compared
            // only when both sides have a non-NaN X, because its default of NaN means no direction
            // was set.
            if ((Key != other.Key)
                || (IsActive != other.IsActive)
                || (SensorNr != other.SensorNr)
                || (SensorID != other.SensorID)
                || (CoProcessorID != other.CoProcessorID)
                || (TMIB != other.TMIB)
                || !HMIName.Equals(other.HMIName)
                || (Math.Abs(Alignment - other.Alignment) > epsilon)
                || (Math.Abs(Angle - other.Angle) > epsilon)
                || (Math.Abs(Azimuth - other.Azimuth) > epsilon)
                || (Math.Abs((Position2D - other.Position2D).Length) > epsilon)
                || (FrequencyBand != other.FrequencyBand)
                || (PRFSetID != other.PRFSetID)
                || (GeneralTargetFlag != other.GeneralTargetFlag)
                || (GeneralTrackFlag != other.GeneralTrackFlag)
                || ((!double.IsNaN(MountBaseDirection.X) && (!double.IsNaN(other.MountBaseDirection.X))) && (MountBaseDirection != other.MountBaseDirection))
                || (MountingAccepted != other.MountingAccepted)
                || (SerialNumberAsUInt32 != other.SerialNumberAsUInt32)
                || !NetworkAddress.Equals(other.NetworkAddress)
                || (ReportInterval != other.ReportInterval)
                || (UnitType != other.UnitType))
            {
                result.HasEqualSensors = false;
            }

            // SensorID and UnitType also request a CAN specification reload; both were already
            // counted as inequality above.
            if ((SensorID != other.SensorID) || (UnitType != other.UnitType))
            {
                result.NeedsCANSpecReload = true;
            }

            // A difference in either relay mapping matrix clears both the sensor and the trigger
            // equality flags.
            if ((MappingMatrixTS1.CompareSettings(other.MappingMatrixTS1) == false)
                || (MappingMatrixTS2.CompareSettings(other.MappingMatrixTS2) == false))
            {
                result.HasEqualSensors  = false;
                result.HasEqualTriggers = false;
            }

            // The relay comparison is folded in through Merge; CompareTISFResult decides how the
            // flags combine.
            result.Merge(Relays.CompareSettings(other.Relays));
            return result;
        }


        /// <summary>
        /// Deserialization constructor; the base reads the stored values.
        /// </summary>
        public SensorSettings(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion

        #region static

        /// <summary>
        /// This field is public and mutable, so reassigning it changes ToString and every HMIName
        /// default built from it.
        /// </summary>
        public static string DefaultNamePrefix = "Sensor-";


        /// <summary>
        /// Shared hex converter that SerialNumberAsUInt32 uses in both directions.
        /// </summary>
        public static UInt32HexTypeConverter SerialNoConverter = new UInt32HexTypeConverter();

        /// <summary>
        /// Used by CalcDefaultAddress as the address when no serial number is set, and as the base
        /// passed to the serial-derived calculation.
        /// </summary>
        public static NetworkAddress DefSensorIP = new NetworkAddress("192.168.11.11");

        /// <summary>
        /// Filled once at type initialisation from the brand module. The as-cast yields null when
        /// nothing is exported under that name or the object has another type.
        /// </summary>
        private static List<UnitType> SupportedUnitTypes = Brand.ImportObject("UnitSupportedTypes") as List<UnitType>;

        /// <summary>
        /// Returns the imported brand list if there is one. Otherwise it builds the five-entry
        /// fallback list once and caches it, so later calls return the same list instance.
        /// </summary>
        public static List<UnitType> getSupportedUnitTypes()
        {
            if (null == SupportedUnitTypes)
            {
                SupportedUnitTypes = new List<UnitType>
                       {
                               SmartFrame.UnitType.UMRR_0C_11_PreAdjustedAntPor,
                               SmartFrame.UnitType.UMRR_0C_11_Pro,
                               SmartFrame.UnitType.VC_TMv4,
                               SmartFrame.UnitType.VC_SMv4,
                               SmartFrame.UnitType.IMU_SMv4,
                       };
            }

            return SupportedUnitTypes; /* "UnitSupportedTypes"-Settings from Brand-Module, set to happen in Brand-Module Init() with dependency to View_TMEMConfigurator */
        }

        /// <summary>
        /// These are the bounds checked by the SensorID setter. As declared both are 0, so only 0
        /// is accepted until other code assigns new bounds.
        /// </summary>
        public static int MIN_SENSOR_ID = 0;
        public static int MAX_SENSOR_ID = 0;

        /// <summary>
        /// Added to SensorID to form the CoProcessorID default.
        /// </summary>
        public static int BASE_COPROCESSOR_ID = 52;


        /// <summary>
        /// Values for SimulationMode, whose default is Normal.
        /// </summary>
        public enum SensorOperationModes
        {
            Normal,
            Target,
            RCube,
            Filter,
        }


        /// <summary>
        /// Eight-entry defaults per lane. The SimObject*PerLane getters hand out clones, so edits
        /// never reach these arrays.
        /// </summary>
        public static readonly UInt32[] DefSimObjectClassPerLane = { 8, 4, 4, 5, 2, 6, 4, 4 };
        public static readonly float[]  DefSimObjectSpeedPerLane = { 10, 25, -25, -10, -20, -20, 20, 20 };

        /// <summary>
        /// Target relays index the MappingMatrixTS2 columns and bound the range check in
        /// getSensorRelay. Sensor relays bound FreeSensorRelay, and target relays are folded modulo
        /// this count into MappingMatrixTS1.
        /// </summary>
        public const int MaxTargetRelays = 64;
        public const int MaxSensorRelays = 16;

        #region Internal Methods

        /// <summary>
        /// Builds an empty mapping with the given column count and 16 sensor relays.
        /// AlternatingCount is a quarter of the columns: 4 for the 16-column TS1 and 16 for the
        /// 64-column TS2.
        /// </summary>
        internal static MappingMatrix createTSMapping(int columns)
        {
            return new MappingMatrix(columns, MaxSensorRelays, DefaultRelayMatrixMapping.Modulo) { AlternatingCount = columns / 4 };
        }

        #endregion

        #endregion

        #region Implementation of members of interface HMINamedObject

        /// <summary>
        /// Returns the stored name, or ToString when nothing or an empty string is stored, so the
        /// getter falls back to the translated default name.
        /// </summary>
        [Browsable(false)]
        public string HMIName
        {
            get
            {
                var val = GetValue(string.Empty, "HMIName");
                if (string.IsNullOrEmpty(val))
                {
                    return this.ToString();
                }

                return val;
            }
            set
            {
                SetValue(value, "HMIName");
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// All 64 bits set, the largest ulong; this is the default for OutputsActiveFS.
        /// </summary>
        public const ulong DefOutputsActive = 18446744073709551615U; //0xFF_FF_FF_FF_FF_FF_FF_FF;

        /// <summary>
        /// Default Z of Position, used when no position is stored.
        /// </summary>
        public const double DefaultSensorHeigth = 6d;


        /// <summary>
        /// The stored beam type is always the variant adjusted for the current DBM, and the default
        /// is the adjusted FOV_1_5. Setting the property adjusts the new value for DBM. When the
        /// result differs from the current type, the setter stores it and derives Bandwidth, and
        /// for some types the power level, from the reference beam type.
        /// </summary>
        [Browsable(false)]
        public SensorBeamTypes SensorType
        {
            get
            {
                return GetValue(SensorBeamUtil.AdjustedBeamType(SensorBeamTypes.FOV_1_5, DBM), "SensorType");
            }
            set
            {
                var oldDefType = SensorType;
                var defType    = SensorBeamUtil.AdjustedBeamType(value, DBM);

                // This equality check ends the recursion. A case below may set PowerSelector,
                // which sets DBM, and the DBM setter assigns SensorType again; the chain stops
                // once the adjusted type or the DBM value equals what is stored.
                if (oldDefType == defType)
                {
                    return;
                }

                // The type is stored before the switch, so the DBM and Bandwidth setters called
                // below already see the new type.
                SetValue(defType, "SensorType");

                // Cases are chosen by reference beam type, so every power variant of a type maps
                // to the same bandwidth. Each Bandwidth assignment also revalidates FrequencyBand
                // against the new type.
                switch (SensorBeamUtil.ReferenceBeamType(defType))
                {
                    case SensorBeamTypes.MRB_1_7:
                    case SensorBeamTypes.SRB_1_7:
                    case SensorBeamTypes.UFOV_1_7:
                        Bandwidth = Bandwidth._150MHz;
                        break;

                    case SensorBeamTypes.MRB_1_9:
                    case SensorBeamTypes.MRB_1_11:
                    case SensorBeamTypes.SRB_1_11:
                        Bandwidth = Bandwidth._300MHz;
                        break;

                    case SensorBeamTypes.MFOV_1_9:
                        Bandwidth = Bandwidth._150MHz;
                        break;

                    case SensorBeamTypes.FOV_1_5:
                    case SensorBeamTypes.FOV_2_15:
                    case SensorBeamTypes.MFOV_3_8:
                    case SensorBeamTypes.MFOV_1_8:
                    case SensorBeamTypes.MFOV_1_5:
                    case SensorBeamTypes.MFOV_2_8:
                        Bandwidth = Bandwidth._150MHz;
                        break;

                    case SensorBeamTypes.FOV_1_3:
                    case SensorBeamTypes.FOV_1_6:
                    case SensorBeamTypes.dbk_1_5_3:
                    case SensorBeamTypes.dbk_1_5_6:
                        Bandwidth = Bandwidth._300MHz;
                        break;

                    // From here on the cases also force high power; if that changes DBM, the DBM
                    // setter re-enters this setter.
                    case SensorBeamTypes.FOV_2_13:
                        PowerSelector = DBMSelection.HighPower;
                        Bandwidth     = Bandwidth._300MHz;
                        break;

                    case SensorBeamTypes.FOV_2_14:
                        PowerSelector = DBMSelection.HighPower;
                        Bandwidth     = Bandwidth._150MHz;
                        break;

                    case SensorBeamTypes.dbk_1_5_8:
                        PowerSelector = DBMSelection.HighPower;
                        Bandwidth     = Bandwidth._300MHz;
                        break;

                    case SensorBeamTypes.LUX_1_7:
                        PowerSelector = DBMSelection.HighPower;
                        Bandwidth     = Bandwidth._150MHz;
                        break;

                    case SensorBeamTypes.ftb_1_3_3:
                        PowerSelector = DBMSelection.HighPower;
                        Bandwidth     = Bandwidth._150MHz;
                        break;

                    case SensorBeamTypes.ftb_FND_3:
                        PowerSelector = DBMSelection.HighPower;
                        Bandwidth     = Bandwidth._300MHz;
                        break;

                    case SensorBeamTypes.ftb_FND_6:
                        PowerSelector = DBMSelection.HighPower;
                        Bandwidth     = Bandwidth._300MHz;
                        break;

                    case SensorBeamTypes.dbk_1_5_10:
                        PowerSelector = DBMSelection.HighPower;
                        Bandwidth     = Bandwidth._300MHz;
                        break;

                    case SensorBeamTypes.ftb_FND_10:
                        PowerSelector = DBMSelection.HighPower;
                        Bandwidth     = Bandwidth._300MHz;
                        break;

                    case SensorBeamTypes.ftb_2_2_3:
                        PowerSelector = DBMSelection.HighPower;
                        Bandwidth     = Bandwidth._150MHz;
                        break;

                    case SensorBeamTypes.ftb_3_4_3:
                        PowerSelector = DBMSelection.HighPower;
                        Bandwidth     = Bandwidth._150MHz;
                        break;

                    case SensorBeamTypes.ftb_MFOV_2_2_FND_3:
                        PowerSelector = DBMSelection.HighPower;
                        Bandwidth     = Bandwidth._300MHz;
                        break;

                    case SensorBeamTypes.ftb_MFOV_2_2_FND_6:
                        PowerSelector = DBMSelection.HighPower;
                        Bandwidth     = Bandwidth._300MHz;
                        break;

                    case SensorBeamTypes.ftb_MFOV_2_2_FND_10:
                        PowerSelector = DBMSelection.HighPower;
                        Bandwidth     = Bandwidth._300MHz;
                        break;

                    case SensorBeamTypes.ftb_MFOV_2_2_3:
                        PowerSelector = DBMSelection.HighPower;
                        Bandwidth     = Bandwidth._150MHz;
                        break;

                    case SensorBeamTypes.ftb_UFOV_2_2_3:
                        PowerSelector = DBMSelection.HighPower;
                        Bandwidth     = Bandwidth._150MHz;
                        break;

                    case SensorBeamTypes.ftb_SRB_1_3_3:
                        PowerSelector = DBMSelection.HighPower;
                        Bandwidth     = Bandwidth._300MHz;
                        break;

                    case SensorBeamTypes.ftb_SRB_1_3_6:
                        PowerSelector = DBMSelection.HighPower;
                        Bandwidth     = Bandwidth._300MHz;
                        break;

                    case SensorBeamTypes.ftb_FND_MRB_3:
                        PowerSelector = DBMSelection.HighPower;
                        Bandwidth     = Bandwidth._150MHz;
                        break;

                    case SensorBeamTypes.ftb_SRB_1_3_10:
                        PowerSelector = DBMSelection.HighPower;
                        Bandwidth     = Bandwidth._300MHz;
                        break;

                    // Types not listed keep the current bandwidth while the reference type stays
                    // the same, and fall back to Unknown when it changes.
                    default:
                        if (SensorBeamUtil.ReferenceBeamType(defType) !=
                            SensorBeamUtil.ReferenceBeamType(oldDefType))
                        {
                            Bandwidth = Bandwidth.Unknown;
                        }
                        break;
                }
            }
        }


        /// <summary>
        /// The default is UMRR_0C_11_PreAdjustedAntPor. A real change resets Bandwidth to Unknown,
        /// which through the Bandwidth setter revalidates FrequencyBand for the new unit. The
        /// setter then raises a change notification named postUnitType, after the new value is in
        /// place.
        /// </summary>
        [Browsable(false)]
        public UnitType UnitType
        {
            get
            {
                return GetValue(SmartFrame.UnitType.UMRR_0C_11_PreAdjustedAntPor, "UnitType");
            }
            set
            {
                var oldValue = UnitType;
                if (value == oldValue)
                {
                    return;
                }

                SetValue(value, "UnitType");
                Bandwidth = Bandwidth.Unknown;

                NotifyPropertyChanged("postUnitType");
            }
        }

        [Browsable(false)]
        public bool IsUMRR_0C_11 => Unit.IsFamilyUMRR_0C_11(UnitType);

        /// <summary>
        /// Builds a new UnitItem on every read, so changes made to it do not flow back into these
        /// settings.
        /// </summary>
        public UnitItem UnitItem => Sensor2UnitItem(this);

        #endregion


        /// <summary>
        /// Copies the name, short name, power, beam type, unit type, frequency band and PRF set
        /// into a UnitItem, the form the frequency-band helpers below pass to SensorFrequencyUtil.
        /// </summary>
        public static UnitItem Sensor2UnitItem(SensorSettings s)
        {
            return new UnitItem
            {
                Name     = s.HMIName, shortName = s.ToString(), DBM = s.DBM,
                Type     = s.SensorType,
                UnitType = s.UnitType,

                FB  = s.FrequencyBand,
                PRF = s.PRFSetID,
            };
        }

        #region Fields

        [Browsable(false)]
        public bool IsActive
        {
            get
            {
                return GetValue(true, "IsActive");
            }
            set
            {
                SetValue(value, "IsActive");
            }
        }


        /// <summary>
        /// Default 0. Key identifies the sensor in ToString, in the frequency-band helpers that
        /// skip the reference sensor, and in the SyncSlaveID fallback.
        /// </summary>
        [Browsable(false)]
        public int Key
        {
            get
            {
                return GetValue(0, "Key");
            }
            set
            {
                SetValue(value, "Key");
            }
        }

        [Browsable(false)]
        public int SensorNr
        {
            get
            {
                return GetValue(0, "SensorNr");
            }
            set
            {
                SetValue(value, "SensorNr");
            }
        }


        /// <summary>
        /// Values outside MIN_SENSOR_ID..MAX_SENSOR_ID throw ArgumentOutOfRangeException before
        /// anything is stored. SensorID feeds the CoProcessorID default and the frequency-band
        /// validity check.
        /// </summary>
        [Browsable(false)]
        public int SensorID
        {
            get
            {
                return GetValue(0, "SensorID");
            }
            set
            {
                if ((MIN_SENSOR_ID > value) || (MAX_SENSOR_ID < value))
                {
                    throw new ArgumentOutOfRangeException(nameof(SensorID));
                }

                SetValue(value, "SensorID");
            }
        }

        /// <summary>
        /// Offset by 52 from SensorID; with SensorID 3 this gives 55.
        /// </summary>
        public int getStellarisID()
        {
            return SensorID + 52;
        }

        [Browsable(false)]
        public int DefaultSensorID(double GeoAzimuth)
        {
            return 0;
        }


        /// <summary>
        /// Without a stored value the default is computed on each read, so it follows SensorID
        /// (SensorID 3 gives 55) until a value is set.
        /// </summary>
        [Browsable(false)]
        public int CoProcessorID
        {
            get
            {
                return GetValue(SensorID + BASE_COPROCESSOR_ID, "CoProcessorID");
            }
            set
            {
                SetValue(value, "CoProcessorID");
            }
        }

        /// <summary>
        /// A null input is stored as an empty string; any other string is trimmed first.
        /// </summary>
        [Browsable(false)]
        public string SerialNumber
        {
            get
            {
                return GetValue(string.Empty, "SerialNumber");
            }
            set
            {
                SetValue((null == value ? string.Empty : value.Trim()), "SerialNumber", "SerialNumberAsUInt32");
            }
        }

        /// <summary>
        /// Converts to and from SerialNumber through the hex converter. The setter removes any "0x"
        /// the converter writes before storing the text.
        /// </summary>
        [Browsable(false)]
        public UInt32 SerialNumberAsUInt32
        {
            get
            {
                return (UInt32)SerialNoConverter.ConvertFromString(SerialNumber);
            }
            set
            {
                SerialNumber = SerialNoConverter.ConvertToString(value).Replace("0x", string.Empty);
            }
        }

        /// <summary>
        /// A stored id up to SLOT8 is returned as is. Any larger value, including the default if
        /// AutoSlaveID lies above SLOT8, yields Key - 1, so Key 3 gives 2. Key 0, or a Key above
        /// 256, makes Convert.ToByte throw OverflowException.
        /// </summary>
        [Browsable(false)]
        public byte SyncSlaveID
        {
            get
            {
                var id = GetValue((Byte)SensorSlaveTable.AutoSlaveID, "SyncSlaveID");
                return (id <= (Byte)UMRRAppSyncSlot.SLOT8) ? id : Convert.ToByte(Key - 1);
            }

            set
            {
                SetValue(value, "SyncSlaveID");
            }
        }

        [Browsable(false)]
        public bool SyncEnable
        {
            get
            {
                return GetValue(true, "SyncEnable");
            }
            set
            {
                SetValue(value, "SyncEnable");
            }
        }

        /// <summary>
        /// The default is NaN, which LatitudeParameter treats as no valid latitude.
        /// </summary>
        [Browsable(false)]
        public Double SensorLatitude
        {
            get
            {
                return GetValue(double.NaN, "SensorLatitude");
            }
            set
            {
                SetValue(value, "SensorLatitude");
            }
        }

        /// <summary>
        /// Splits the latitude into whole degrees and the signed fraction: 48.75 gives (48, 0.75)
        /// and -12.5 gives (-12, -0.5), since Truncate cuts toward zero. NaN or a magnitude above
        /// 90 gives (0, 0).
        /// </summary>
        [Browsable(false)]
        public Tuple<int, float> LatitudeParameter
        {
            get
            {
                if ((double.IsNaN(SensorLatitude)) || (90d < Math.Abs(SensorLatitude)))
                {
                    // no valid Latitude available...
                    return new Tuple<int, float>(0, 0f);
                }

                var lat = Math.Truncate(SensorLatitude);
                return new Tuple<int, float>(Convert.ToInt32(lat), Convert.ToSingle(SensorLatitude - lat));
            }
        }

        [Browsable(false)]
        public Double SensorLongitude
        {
            get
            {
                return GetValue(double.NaN, "SensorLongitude");
            }
            set
            {
                SetValue(value, "SensorLongitude");
            }
        }

        /// <summary>
        /// Same split for longitude, with a limit of 180: 7.25 gives (7, 0.25).
        /// </summary>
        [Browsable(false)]
        public Tuple<int, float> LongitudeParameter
        {
            get
            {
                if ((double.IsNaN(SensorLongitude)) || (180d < Math.Abs(SensorLongitude)))
                {
                    // no valid Longitude available...
                    return new Tuple<int, float>(0, 0f);
                }

                var lat = Math.Truncate(SensorLongitude);
                return new Tuple<int, float>(Convert.ToInt32(lat), Convert.ToSingle(SensorLongitude - lat));
            }
        }


        [Browsable(false)]
        public int MountingType
        {
            get
            {
                return GetValue(0, "MountingType");
            }
            set
            {
                SetValue(value, "MountingType");
            }
        }

        #region Position++

        /// <summary>
        /// The default is (0, 0, 6). A move of more than 0.5 in X or Y, or more than 0.1 in Z,
        /// against the currently stored position clears MountingAccepted before the new value is
        /// stored.
        /// </summary>
        [Browsable(false)]
        public Point3D Position
        {
            get
            {
                return GetValue(new Point3D(0, 0, DefaultSensorHeigth), "Position");
            }
            set
            {
                if ((Math.Abs(Position.X - value.X) > 0.5) ||
                    (Math.Abs(Position.Y - value.Y) > 0.5) ||
                    (Math.Abs(Position.Z - value.Z) > 0.1))
                {
                    MountingAccepted = false;
                }
                SetValue(value, "Position");
            }
        }

        /// <summary>
        /// Plan position: the X and Y of Position, without the height.
        /// </summary>
        [Browsable(false)]
        public Point Position2D => new Point(Position.X, Position.Y);

        /// <summary>
        /// A change above 0.1 clears MountingAccepted; smaller adjustments keep it.
        /// </summary>
        [Browsable(false)]
        public float Azimuth
        {
            get
            {
                return GetValue(0f, "Azimuth");
            }
            set
            {
                if (Math.Abs(value - Azimuth) > 0.1)
                {
                    MountingAccepted = false;
                }

                SetValue(value, "Azimuth");
            }
        }

        [Browsable(false)]
        public float Alignment
        {
            get
            {
                return GetValue(0f, "Alignment");
            }
            set
            {
                if (Math.Abs(value - Alignment) > 0.1)
                {
                    MountingAccepted = false;
                }

                SetValue(value, "Alignment");
            }
        }

        /// <summary>
        /// The total heading is Azimuth plus Alignment, so 30 and 5 give 35. Setting it zeroes
        /// Alignment first and then puts the whole value in Azimuth: setting 40 leaves Azimuth 40
        /// and Alignment 0. Either step can clear MountingAccepted.
        /// </summary>
        [Browsable(false)]
        public float Angle
        {
            get
            {
                return Azimuth + Alignment;
            }

            set
            {
                Alignment = 0;
                Azimuth   = value;
            }
        }

        /// <summary>
        /// Default -3. A change above 0.1 clears MountingAccepted.
        /// </summary>
        [Browsable(false)]
        public float Elevation
        {
            get
            {
                return GetValue(-3f, "Elevation");
            }
            set
            {
                if (Math.Abs(value - Elevation) > 0.1)
                {
                    MountingAccepted = false;
                }
                SetValue(value, "Elevation");
            }
        }

        /// <summary>
        /// For the FOV_2_13 reference type, a stored zero reads as 180. The setter stores 0.01
        /// instead of zero for that type, so an explicit zero does not read back as 180. Zero is
        /// checked with a 0.0001 tolerance.
        /// </summary>
        [Browsable(false)]
        public float Roll
        {
            get
            {
                var roll = GetValue(0f, "Roll");
                if (roll.IsEqual(0, 0.0001f) && SensorBeamUtil.ReferenceBeamType(SensorType) == SensorBeamTypes.FOV_2_13)
                {
                    return 180f;
                }

                return roll;
            }
            set
            {
                if ((value.IsEqual(0f, 0.0001f)) && (SensorBeamUtil.ReferenceBeamType(SensorType) == SensorBeamTypes.FOV_2_13))
                {
                    value = 0.01f;
                }

                SetValue(value, "Roll");
            }
        }

        /// <summary>
        /// Stored under the key MDirection. Both coordinates are NaN by default, which means no
        /// direction has been set.
        /// </summary>
        [Browsable(false)]
        public Point MountBaseDirection
        {
            get
            {
                return GetValue(() => new Point(double.NaN, double.NaN), "MDirection");
            }
            set
            {
                SetValue(value, "MDirection");
            }
        }

        /// <summary>
        /// Default false. The geometry setters above clear it on larger changes, and nothing in
        /// this class sets it to true.
        /// </summary>
        [Browsable(false)]
        public bool MountingAccepted
        {
            get
            {
                return GetValue(false, "MountingAccepted");
            }
            set
            {
                SetValue(value, "MountingAccepted");
            }
        }

        #region validBaseDirection

        /// <summary>
        /// Returns the stored base direction when both of its coordinates are numbers, and the
        /// computed default otherwise.
        /// </summary>
        public Point getValidBaseDirection(LocationImageSettings map)
        {
            var p = MountBaseDirection;
            // ReSharper disable CompareOfFloatsByEqualityOperator
            if (!double.IsNaN(p.X) && !double.IsNaN(p.Y))
            {
                return p;
            }
            // ReSharper restore CompareOfFloatsByEqualityOperator

            return getValidBaseDirection(this, map);
        }


        /// <summary>
        /// The default direction point lies 150 units from Position2D along Angle. With Position2D
        /// (10, 20) and Angle 90 degrees the vector is (0, 150), giving (10, 170).
        /// </summary>
        public static Point getValidBaseDirection(SensorSettings s, LocationImageSettings map)
        {
            var rad = new Angle(s.Angle).Rad;

            const Double ln = 150;
            var          v2 = new Vector(Math.Cos(rad), Math.Sin(rad)) * ln;

            var p2 = s.Position2D + v2;
            return p2;
        }

        #endregion

        #endregion

        // Power-Settings

        [Browsable(false)]
        public DBMSelection PowerSelector
        {
            // Has no storage of its own: reads map DBM to a selection, and writes go through the
            // DBM setter with its normalisation and beam type update.
            get
            {
                return UnitItem.DBM2PowerSelection(DBM);
            }
            set
            {
                DBM = UnitItem.PowerSelector2DBM(value);
            }
        }

        /// <summary>
        /// Default 20. Any input is normalised to 20 when UnitItem.IsHighPower accepts it and to 13
        /// otherwise, and only a real change is stored. SensorType is then reassigned so the beam
        /// type is adjusted for the new power.
        /// </summary>
        [Browsable(false)]
        public int DBM
        {
            get
            {
                return GetValue(20, "DBM");
            }
            set
            {
                var oldDbm = DBM;
                var newDbm = UnitItem.IsHighPower(value) ? 20 : 13;

                if (oldDbm == newDbm)
                {
                    return;
                }

                SetValue(newDbm, "DBM");

                SensorType = SensorType; /* adjust power */
            }
        }

        /// <summary>
        ///     User can particpate in the frequency/channel settings
        /// </summary>
        [Browsable(false)]
        public bool UserSettings
        {
            // While on, this flag makes the UserDBM, UserFB and UserPRF getters all read true.
            // Switching it from on to off clears UserFB and UserPRF, and leaves UserDBM true only
            // when the power is low.
            get
            {
                return GetValue(() => false, "UserSettings");
            }
            set
            {
                if (!value)
                {
                    if (UserSettings)
                    {
                        UserFB   = false;
                        UserPRF  = false;
                        UserDBM = false == UnitItem.IsHighPower(DBM);
                    }
                }

                SetValue(value, "UserSettings");
            }
        }

        /// <summary>
        /// Reads the stored flag OR UserSettings, so it is true whenever UserSettings is on,
        /// whatever is stored; UserFB and UserPRF below work the same way.
        /// </summary>
        [Browsable(false)]
        public bool UserDBM
        {
            get
            {
                return GetValue(() => false, "UserDBM") || UserSettings;
            }
            set
            {
                SetValue(value, "UserDBM");
            }
        }

        [Browsable(false)]
        public bool UserFB
        {
            get
            {
                return GetValue(() => false, "UserFB") || UserSettings;
            }
            set
            {
                SetValue(value, "UserFB");
            }
        }

        [Browsable(false)]
        public bool UserPRF
        {
            get
            {
                return GetValue(() => false, "UserPRF") || UserSettings;
            }
            set
            {
                SetValue(value, "UserPRF");
            }
        }

        #region FB

        /// <summary>
        /// The default comes from getDefFB for the unit and beam type. On read, a stored band that
        /// is no longer valid for the current unit, beam type and SensorID is replaced by the
        /// default and written back, so reading can change the stored value.
        /// </summary>
        [Browsable(false)]
        public int FrequencyBand
        {
            get
            {
                var fB = GetValue(getDefFB, "FrequencyBand");
                if (!SensorFrequencyUtil.ValidFrequence(fB, UnitType, SensorType, SensorID))
                {
                    fB = getDefFB();
                    FrequencyBand = fB;
                }
                return fB;
            }

            // The setter compares against the raw stored value, not the validated getter, so an
            // invalid stored band still gets replaced. Invalid input becomes the default instead
            // of throwing.
            set
            {
                var oldFB = GetValue(getDefFB, "FrequencyBand");
                if (value == oldFB)
                {
                    return;
                }

                if (!SensorFrequencyUtil.ValidFrequence(value, UnitType, SensorType, SensorID))
                {
                    value = getDefFB();
                }

                if (value != oldFB)
                {
                    SetValue(value, "FrequencyBand");
                }
            }
        }

        private int getDefFB()
        {
            return SensorFrequencyUtil.DefFB(UnitType, SensorType);
        }

        /// <summary>
        /// Rechecks the band returned by FrequencyBand, which has already been replaced by the
        /// default when invalid; this is false only when the default band also fails validation.
        /// </summary>
        [Browsable(false)]
        public bool ValidFrequenceID
        {
            get
            {
                return SensorFrequencyUtil.ValidFrequence(FrequencyBand, UnitType, SensorType, SensorID);
            }
        }

        #endregion

        /// <summary>
        /// Default 0. Valid ids run from 0 to one below the PRF count of the current beam type:
        /// with a count of 4, ids 0 to 3 are accepted and anything else throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        [Browsable(false)]
        public int PRFSetID
        {
            get
            {
                return GetValue(() => 0, "PRFSetID");
            }
            set
            {
                var maxPRF = SensorBeamUtil.SensorBeamType2PRFCount(SensorType);

                if (0 > value || maxPRF <= value)
                {
                    throw new ArgumentOutOfRangeException(nameof(PRFSetID));
                }

                SetValue(value, "PRFSetID");
            }
        }

        /// <summary>
        /// Default Unknown. Every assignment, even of the same value, re-runs FrequencyBand
        /// validation; this is how unit, beam type and power changes reach the frequency band.
        /// </summary>
        [Browsable(false)]
        public Bandwidth Bandwidth
        {
            get
            {
                return GetValue(() => Bandwidth.Unknown, "Bandwidth");
            }
            set
            {
                var oldBW = Bandwidth;
                if (value != oldBW)
                {
                    SetValue(value, "Bandwidth");
                }

                FrequencyBand = FrequencyBand;
            }
        }

        /// <summary>
        /// Default -1, meaning not connected; isConnectedToTMIB tests for a non-negative value.
        /// </summary>
        [Browsable(false)]
        public int TMIB
        {
            get
            {
                return GetValue(-1, "TMIB");
            }
            set
            {
                SetValue(value, "TMIB");
            }
        }

        [Browsable(false)]
        public bool isConnectedToTMIB => TMIB >= 0;

        /// <summary>
        /// A fresh RelaysSettings is the default; CompareSettings merges its comparison into the
        /// result.
        /// </summary>
        [Browsable(false)]
        public RelaysSettings Relays
        {
            get
            {
                return GetValue(() => new RelaysSettings(), "Relays");
            }
            set
            {
                SetValue(value, "Relays");
            }
        }

        #region SensorRelay2TargetRelay

        /// <summary>
        /// Converts to and from MappingMatrixTS2, the 64-column matrix, and has no separate
        /// storage.
        /// </summary>
        [Browsable(false)]
        public RelayMapping RelayMappingSDLC
        {
            get
            {
                return RelayMapping.Convert(MappingMatrixTS2);
            }
            set
            {
                MappingMatrixTS2 = RelayMapping.Convert(value);
            }
        }

        /// <summary>
        /// Converts to and from MappingMatrixTS1, the 16-column matrix, and has no separate
        /// storage.
        /// </summary>
        [Browsable(false)]
        public RelayMapping RelayMappingGPIO
        {
            get
            {
                return RelayMapping.Convert(MappingMatrixTS1);
            }
            set
            {
                MappingMatrixTS1 = RelayMapping.Convert(value);
            }
        }

        /// <summary>
        /// The default is a 16-column mapping; updateMappingMatrices folds target relays into it
        /// modulo 16.
        /// </summary>
        [Browsable(false)]
        public MappingMatrix MappingMatrixTS1
        {
            get
            {
                return GetValue(() => createTSMapping(MaxSensorRelays), "MappingMatrixTS1");
            }
            set
            {
                SetValue(value, "MappingMatrixTS1");
            }
        }
        /// <summary>
        /// The default is a 64-column mapping indexed directly by target relay.
        /// </summary>
        [Browsable(false)]
        public MappingMatrix MappingMatrixTS2
        {
            get
            {
                return GetValue(() => createTSMapping(MaxTargetRelays), "MappingMatrixTS2");
            }
            set
            {
                SetValue(value, "MappingMatrixTS2");
            }
        }

        /// <summary>
        /// Keyed by sensor relay. Each value holds the assigned target relay and a count of the
        /// assignments made to that sensor relay.
        /// </summary>
        [Browsable(false)]
        public ObservableDictionary<int, Tuple<int, int>> SensorRelayMap
        {
            get
            {
                return GetValue(() => new ObservableDictionary<int, Tuple<int, int>>(), "SensorRelayMap");
            }
            set
            {
                SetValue(value, "SensorRelayMap");
            }
        }

        /// <summary>
        /// Returns the lowest sensor relay index in 0..15 that is not yet in SensorRelayMap, or -1
        /// when all 16 are taken.
        /// </summary>
        public int FreeSensorRelay
        {
            get
            {
                for (var i = 0; i < MaxSensorRelays; i++)
                {
                    if (false == SensorRelayMap.ContainsKey(i))
                    {
                        return i;
                    }
                }

                return -1;
            }
        }

        /// <summary>
        /// Returns the first sensor relay, in key enumeration order, whose entry points at
        /// targetRelay. Returns -1 when none does or when targetRelay lies outside 0..63.
        /// </summary>
        public int getSensorRelay(int targetRelay)
        {
            if (targetRelay >= 0 && targetRelay < MaxTargetRelays)
            {
                foreach (var sr in SensorRelayMap.Keys)
                {
                    if (SensorRelayMap[sr].Item1 == targetRelay)
                    {
                        return sr;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Negative inputs return -1 and change nothing. Otherwise the entry for sR is set to
        /// targetRelay with its count raised by one, or 1 when the entry is new. An existing entry
        /// is overwritten even if it pointed at another target relay. Example: add(2, 5) stores (5,
        /// 1), and a second add(2, 5) stores (5, 2).
        /// </summary>
        public int addRelayAssignment(int sR, int targetRelay)
        {
            if ((0 > targetRelay) || (0 > sR))
            {
                return -1;
            }

            // Checked before the map changes, so the matrices are rebuilt only when targetRelay
            // had no sensor relay yet.
            var isFreeTargetRelay = (0 > getSensorRelay(targetRelay));

            SensorRelayMap[sR] = new Tuple<int, int>(targetRelay, (false == SensorRelayMap.ContainsKey(sR)) ? 1 : (SensorRelayMap[sR].Item2 + 1));

            if (isFreeTargetRelay)
            {
                updateMappingMatrices();
            }

            return sR;
        }

        /// <summary>
        /// Lowers the count for sR, and removes the entry when the count is one or less: (5, 2)
        /// becomes (5, 1), and the next call removes it. Only the map changes; the matrices keep
        /// their bits until updateMappingMatrices runs.
        /// </summary>
        public int delRelayAssignment(int sR)
        {
            if (0 > sR)
            {
                return -1;
            }

            if (1 >= SensorRelayMap[sR].Item2)
            {
                SensorRelayMap.Remove(sR);
            }
            else
            {
                SensorRelayMap[sR] = new Tuple<int, int>(SensorRelayMap[sR].Item1, SensorRelayMap[sR].Item2 - 1);
            }

            return sR;
        }

        /// <summary>
        /// Bit flags, one per fail-safe condition, that are combined into the FSMode byte.
        /// </summary>
        [Serializable]
        [TypeConverter(typeof(ResourceEnumConverter))]
        [Flags]
        public enum FSModes : byte 
        { 
            Rain          = 0b_00000001, 
            Interference  = 0b_00000010, 
            Error         = 0b_00000100, 
            Critical      = 0b_00001000, 
            Blind         = 0b_00010000, 
        }

        /// <summary>
        /// Groups this sensor's triggers by the relay each is assigned to. Keys that are not valid
        /// in tisf are skipped, and each relay's list keeps the order of Triggers. A relay with no
        /// triggers gets no entry.
        /// </summary>
        internal Dictionary<int, List<TriggerSettings>> getTriggerMap(TISFSettings tisf)
        {
            var trg = new Dictionary<int, List<TriggerSettings>>();
            foreach (var key in Triggers)
            {
                if (tisf.validTriggerKey(key))
                {
                    var t      = tisf.Trigger[key];
                    var relKey = t.TriggerPointSettings.AssignedToRelay;

                    if (false == trg.ContainsKey(relKey))
                    {
                        trg[relKey] = new List<TriggerSettings> { t };
                    }
                    else
                    {
                        trg[relKey].Add(t);
                    }
                }
            }

            return trg;
        }

        /// <summary>
        /// Rebuilds both matrices from SensorRelayMap: TS2 gets cell [sR, tR] and TS1 gets cell
        /// [sR, tR mod 16]. For sR 3 and tR 37 this sets TS2[3, 37] and TS1[3, 5].
        /// </summary>
        internal void updateMappingMatrices()
        {
            MappingMatrixTS1.ClearMatrix();
            MappingMatrixTS2.ClearMatrix();

            foreach (var sR in SensorRelayMap.Keys)
            {
                var tR = SensorRelayMap[sR].Item1;

                MappingMatrixTS2[sR, tR]              = true;
                MappingMatrixTS1[sR, tR % MaxSensorRelays] = true;
            }
        }

        #endregion

        #region FS Configuration
        /// <summary>
        /// The default has every output bit set.
        /// </summary>
        [Browsable(false)]
        public ulong OutputsActiveFS
        {
            get
            {
                return GetValue(DefOutputsActive, "OutputsActiveFS");
            }
            set
            {
                SetValue(value, "OutputsActiveFS");
            }
        }

        /// <summary>
        /// Blind plus Rain, bits 4 and 0, value 17.
        /// </summary>
        public const byte DefFSMode = (byte)(FSModes.Blind | FSModes.Rain);

        [Browsable(false)]
        public byte FSMode
        {
            get
            {
                return GetValue(DefFSMode, "FSMode");
            }
            set
            {
                SetValue(value, "FSMode");
            }
        }

        /// <summary>
        /// The Min and Max constants in this region are not checked by the setters, which store any
        /// value given.
        /// </summary>
        public const ushort MaxFSHysteresis = 300;

        public const ushort DefFSHysteresis = 30;

        [Browsable(false)]
        public ushort FSHysteresis
        {
            get
            {
                return GetValue(DefFSHysteresis, "FSHysteresis");
            }
            set
            {
                SetValue(value, "FSHysteresis");
            }
        }

        public const uint MaxFSInterfaceThreshold = 1000;

        public const uint DefFSInterfaceThreshold = 300;

        [Browsable(false)]
        public uint FSInterferenceThreshold
        {
            get
            {
                return GetValue(DefFSInterfaceThreshold, "FSInterferenceThreshold");
            }
            set
            {
                SetValue(value, "FSInterferenceThreshold");
            }
        }

        public const ushort DefFSInterferenceDelay = 10;

        [Browsable(false)]
        public ushort FSInterferenceDelay
        {
            get
            {
                return GetValue(DefFSInterferenceDelay, "FSInterferenceDelay");
            }
            set
            {
                SetValue(value, "FSInterferenceDelay");
            }
        }

        public const uint DefFSBlindThreshold = 300;

        [Browsable(false)]
        public uint FSBlindThreshold
        {
            get
            {
                return GetValue(DefFSBlindThreshold, "FSBlindThreshold");
            }
            set
            {
                SetValue(value, "FSBlindThreshold");
            }
        }

        public const ushort DefFSBlindDelay = 100;

        [Browsable(false)]
        public ushort FSBlindDelay
        {
            get
            {
                return GetValue(DefFSBlindDelay, "FSBlindDelay");
            }
            set
            {
                SetValue(value, "FSBlindDelay");
            }
        }

        public const ushort MinFSRainThreshold = 0;

        public const ushort MaxFSRainThreshold = 6;

        public const ushort DefFSRainThreshold = 5;

        [Browsable(false)]
        public ushort FSRainThreshold
        {
            get
            {
                return GetValue(DefFSRainThreshold, "FSRainThreshold");
            }
            set
            {
                SetValue(value, "FSRainThreshold");
            }
        }

        public const ushort DefFSRainDelay = 100;

        [Browsable(false)]
        public ushort FSRainDelay
        {
            get
            {
                return GetValue(DefFSRainDelay, "FSRainDelay");
            }
            set
            {
                SetValue(value, "FSRainDelay");
            }
        }

        public const ushort MinFSRain2Threshold = 4;

        public const ushort MaxFSRain2Threshold = 100;

        public const ushort DefFSRain2Threshold = 30;

        [Browsable(false)]
        public ushort FSRain2Threshold
        {
            get
            {
                return GetValue(DefFSRain2Threshold, "FSRain2Threshold");
            }
            set
            {
                SetValue(value, "FSRain2Threshold");
            }
        }

        public const ushort MaxFSDelay = 10000;

        public const ushort DefFSRain2Delay = 100;

        [Browsable(false)]
        public ushort FSRain2Delay
        {
            get
            {
                return GetValue(DefFSRain2Delay, "FSRain2Delay");
            }
            set
            {
                SetValue(value, "FSRain2Delay");
            }
        }
        #endregion

        #region FailSafe
        /// <summary>
        /// Fail-safe delays are counted in cycles of 0.05 seconds.
        /// </summary>
        public const double DefaultCycleLength = 0.05;

        /// <summary>
        /// Converts cycles to seconds: 100 cycles give 5.0.
        /// </summary>
        public static double TimeDelay(ushort cycles)
        {
            return DefaultCycleLength * cycles;
        }

        /// <summary>
        /// Converts seconds to cycles: 2.5 gives 50. Times of 500 or more return 10000, which
        /// equals MaxFSDelay and 500 / 0.05. Zero or negative times return 0. Math.Round rounds
        /// midpoints to even by default.
        /// </summary>
        public static ushort CycleDelay(double time)
        {
            if (time >= 500)
            {
                return 10000;
            }

            if (time <= 0)
            {
                return 0;
            }

            return Convert.ToUInt16(Math.Round(time / DefaultCycleLength));
        }
        #endregion

        #region ConnectedToStream-Properties

        /// <summary>
        /// Read through GetRepairedValue with both key names: CalcDefaultAddress supplies the
        /// default, and RepairNetworkAddress converts stored values of other types. The setter
        /// writes under both names as well.
        /// </summary>
        [Browsable(false)]
        public NetworkAddress NetworkAddress
        {
            get
            {
                return GetRepairedValue(CalcDefaultAddress, RepairNetworkAddress, "IPAddress", "NetworkAddress");
            }
            set
            {
                SetValue(value, "NetworkAddress", "IPAddress");
            }
        }


        /// <summary>
        /// A serial of 0 gives DefSensorIP; any other serial yields an address derived from the
        /// serial, DefSensorIP and UnitType. Changing the serial number therefore changes the
        /// default address.
        /// </summary>
        private NetworkAddress CalcDefaultAddress()
        {
            if (0 == SerialNumberAsUInt32)
            {
                return DefSensorIP;
            }

            return CommunicationHelper.CalcIPAddressFromSerial(SerialNumberAsUInt32, DefSensorIP, UnitType);
        }

        /// <summary>
        /// Accepts a string, an IPAddress or a NetworkAddress. IPAddress.None and
        /// NetworkAddress.None become the calculated default, and so does any other type or null,
        /// because the is-checks fail for null.
        /// </summary>
        private NetworkAddress RepairNetworkAddress(object oldValue)
        {
            if (oldValue is string)
            {
                return new NetworkAddress(oldValue.ToString());
            }

            if (oldValue is IPAddress)
            {
                var ipAddr = oldValue as IPAddress;
                if (ipAddr.Equals(IPAddress.None))
                {
                    return CalcDefaultAddress();
                }

                return new NetworkAddress(ipAddr.ToString());
            }

            if (oldValue is NetworkAddress)
            {
                var ntAddr = oldValue as NetworkAddress;
                if (NetworkAddress.None.Equals(ntAddr))
                {
                    return CalcDefaultAddress();
                }

                return ntAddr;
            }
            return CalcDefaultAddress();
        }

        /// <summary>
        /// Default 55555; for servers it enters ClientID together with the address.
        /// </summary>
        [Browsable(false)]
        public ushort Port
        {
            get
            {
                return GetValue(() => (ushort)55555, "Port");
            }
            set
            {
                SetValue(value, "Port");
            }
        }

        [Browsable(false)]
        public UInt32 TargetDeviceID
        {
            get
            {
                return GetValue(() => (UInt32)0x01_00_00_01, "TargetDeviceID");
            }
            set
            {
                SetValue(value, "TargetDeviceID");
            }
        }

        #region ComHub-Properties

        [Browsable(false)]
        public IPAddress TargetIPAddress
        {
            // Legacy: Solange bis über GUI (oder besser) immer korrekte Werte für die Streams gesetzt werden können...
            get
            {
                return GetValue(() => SmartFrame.Util.HMIConverter.getIPAddress("192.168.11.1"), "TargetIPAddress");
            }
            set
            {
                SetValue(value, "TargetIPAddress");
            }
        }

        [Browsable(false)]
        public UInt16 TargetPort
        {
            // Legacy: Solange bis über GUI (oder besser) immer korrekte Werte für die Streams gesetzt werden können...
            get
            {
                return GetValue(() => (UInt16)60001, "TargetPort");
            }
            set
            {
                SetValue(value, "TargetPort");
            }
        }

        /// <summary>
        /// The default is a new ten-entry table. DefStreamTargets builds a new dictionary on each
        /// access, so instances never share the default.
        /// </summary>
        [Browsable(false)]
        public ObservableDictionary<int, StreamTargetsSettings> StreamsTargets
        {
            get
            {
                return GetValue(() => DefStreamTargets, "StreamsTargets");
            }
            set
            {
                SetValue(value, "StreamsTargets");
            }
        }

        /// <summary>
        /// Streams 0 to 9 with resource names. Only stream 2 is sent to the ComHub, and stream 9
        /// has an empty name.
        /// </summary>
        private static ObservableDictionary<int, StreamTargetsSettings> DefStreamTargets
        {
            get
            {
                return new ObservableDictionary<int, StreamTargetsSettings>
                {
                    { 0, new StreamTargetsSettings { Name = Resources.tm_stream0, SendToComHub = false } },
                    { 1, new StreamTargetsSettings { Name = Resources.tm_stream1, SendToComHub = false } },
                    { 2, new StreamTargetsSettings { Name = Resources.tm_stream2, SendToComHub = true } },
                    { 3, new StreamTargetsSettings { Name = Resources.tm_stream3, SendToComHub = false } },
                    { 4, new StreamTargetsSettings { Name = Resources.tm_stream4, SendToComHub = false } },
                    { 5, new StreamTargetsSettings { Name = Resources.tm_stream5, SendToComHub = false } },
                    { 6, new StreamTargetsSettings { Name = Resources.tm_stream6, SendToComHub = false } },
                    { 7, new StreamTargetsSettings { Name = Resources.tm_stream7, SendToComHub = false } },
                    { 8, new StreamTargetsSettings { Name = Resources.tm_stream8, SendToComHub = false } },
                    {
                        9, new StreamTargetsSettings { Name = "", SendToComHub = false }
                    }
                };
            }
        }

        #endregion

        #region StaticIPMapping

        /// <summary>
        /// The default is three new named maps, built on each access like the stream table.
        /// </summary>
        [Browsable(false)]
        public ObservableDictionary<int, StaticIPMap> StaticIPMapping
        {
            get
            {
                return GetValue(() => DefStaticIPMapping, "StaticIPMapping");
            }
            set
            {
                SetValue(value, "StaticIPMapping");
            }
        }


        private static ObservableDictionary<int, StaticIPMap> DefStaticIPMapping
        {
            get
            {
                return new ObservableDictionary<int, StaticIPMap>
                {
                    {
                        0, new StaticIPMap { Name = "Map 1" }
                    },
                    {
                        1, new StaticIPMap { Name = "Map 2" }
                    },
                    {
                        2, new StaticIPMap { Name = "Map 3" }
                    }
                };
            }
        }

        /// <summary>
        /// True when the table has exactly three entries and any of keys 0, 1 or 2 is active. A
        /// null table or any other count gives false.
        /// </summary>
        public bool IsStaticIPMappingActive()
        {
            if (null == StaticIPMapping || StaticIPMapping.Count != 3)
            {
                return false;
            }
            return StaticIPMapping[0].MapActive || StaticIPMapping[1].MapActive || StaticIPMapping[2].MapActive;
        }

        #endregion

        /// <summary>
        /// Servers derive the id from address and port; other devices derive it from the serial
        /// number.
        /// </summary>
        [Browsable(false)]
        public UInt32 ClientID
        {
            get
            {
                return IsServer ? NetworkUtil.Address2ID(NetworkAddress.AsIPAddress, Port) : SmartFrame.Unit.SN2ID(SerialNumberAsUInt32, SmartFrame.Unit.ClientIDTypes.UMRR);
            }
        }

        /// <summary>
        /// Zero, or any id with bit 23 (0x800000) set, is invalid: 5 passes and 0x800001 fails.
        /// </summary>
        public static bool IsValidSN(UInt32 clientID)
        {
            return (clientID > 0) && ((clientID & 0x80_00_00) != 0x80_00_00);
        }

        [Browsable(false)]
        public bool IsServer
        {
            get
            {
                return GetValue(false, "IsServer");
            }
            set
            {
                SetValue(value, "IsServer");
            }
        }

        [Browsable(false)]
        public bool IsAliveDevice
        {
            get
            {
                return GetValue(false, "IsAliveDevice");
            }
            set
            {
                SetValue(value, "IsAliveDevice");
            }
        }

        /// <summary>
        /// False only when the address equals NetworkAddress.None.
        /// </summary>
        [Browsable(false)]
        public bool isConnectedToTCPIP => !NetworkAddress.None.Equals(NetworkAddress);

        #region ConnectedToSerial-Port

        [Browsable(false)]
        public int RS485Baudrate
        {
            get
            {
                return GetValue(() => 0, "RS485Baudrate");
            }
            set
            {
                SetValue(value, "RS485Baudrate");
            }
        }

        #endregion

        #endregion

        #endregion

        #region Statistics

        /// <summary>
        /// Defaults for the simulated object layout; the per-lane arrays hold eight entries, more
        /// than the default four lanes.
        /// </summary>
        public const UInt32 DefNbSimObjectLanes = 4;

        public const UInt32 DefNbSimObjectPerLane = 5;

        /// <summary>
        /// Keys of the triggers that belong to this sensor, resolved against TISFSettings in
        /// getTriggerMap.
        /// </summary>
        [Browsable(false)]
        public ObservableList<int> Triggers
        {
            get
            {
                return GetValue(() => new ObservableList<int>(), "Triggers");
            }
            set
            {
                SetValue(value, "Triggers");
            }
        }

        [Browsable(false)]
        public ObservableList<int> Polygons
        {
            get
            {
                return GetValue(() => new ObservableList<int>(), "Polygons");
            }
            set
            {
                SetValue(value, "Polygons");
            }
        }

        [Browsable(false)]
        public ObservableList<int> Statistics
        {
            get
            {
                return GetValue(() => new ObservableList<int>(), "Statistics");
            }
            set
            {
                SetValue(value, "Statistics");
            }
        }

        [Browsable(false)]
        public UInt32 GeneralTrackFlag
        {
            get
            {
                return GetValue(PolygonSettings.DefaultInSpeedTrackFlags, "GeneralTrackFlag");
            }
            set
            {
                SetValue(value, "GeneralTrackFlag");
            }
        }

        [Browsable(false)]
        public UInt32 GeneralTargetFlag
        {
            get
            {
                return GetValue(PolygonSettings.DefaultTargetFlags, "GeneralTargetFlag");
            }
            set
            {
                SetValue(value, "GeneralTargetFlag");
            }
        }

        [Browsable(false)]
        public UInt32 GeneralTrackFlagSMv3
        {
            get
            {
                return GetValue(PolygonSettings.DefaultTrackFlagsSMv3, "GeneralTrackFlagSMv3");
            }
            set
            {
                SetValue(value, "GeneralTrackFlagSMv3");
            }
        }

        [Browsable(false)]
        public UInt32 GeneralRadarDetectionFlagSMv3
        {
            get
            {
                return GetValue(PolygonSettings.DefaultRadarDetectionFlagsSMv3, "GeneralRadarDetectionFlagSMv3");
            }
            set
            {
                SetValue(value, "GeneralRadarDetectionFlagSMv3");
            }
        }

        [Browsable(false)]
        public float ReportInterval
        {
            get
            {
                return GetValue(300f, "ReportInterval");
            }
            set
            {
                SetValue(value, "ReportInterval");
            }
        }

        /// <summary>
        /// Default 0xFFFF, which has the low 16 bits set.
        /// </summary>
        [Browsable(false)]
        public UInt32 ActiveClasses
        {
            get
            {
                return GetValue(() => (UInt32)0xFF_FF, "ActiveClasses");
            }
            set
            {
                SetValue(value, "ActiveClasses");
            }
        }

        [Browsable(false)]
        public StatisticsFeatures ActiveStatisticsFeatures
        {
            get
            {
                return GetValue(StatisticsFeatures.ALL_FEATURES, "ActiveStatisticsFeatures");
            }
            set
            {
                SetValue(value, "ActiveStatisticsFeatures");
            }
        }

        [Browsable(false)]
        public TriggerFeatures ActiveTriggerFeatures
        {
            get
            {
                return GetValue(TriggerFeatures.ALL_FEATURES, "ActiveTriggerFeatures");
            }
            set
            {
                SetValue(value, "ActiveTriggerFeatures");
            }
        }


        [Browsable(false)]
        public UInt32 NbSimObjectLanes
        {
            get
            {
                return GetValue(DefNbSimObjectLanes, "NbSimObjectLanes");
            }
            set
            {
                SetValue(value, "NbSimObjectLanes");
            }
        }

        [Browsable(false)]
        public UInt32 NbSimObjectPerLane
        {
            get
            {
                return GetValue(DefNbSimObjectPerLane, "NbSimObjectPerLane");
            }
            set
            {
                SetValue(value, "NbSimObjectPerLane");
            }
        }

        /// <summary>
        /// The default is a clone, so changing the returned default array leaves
        /// DefSimObjectClassPerLane intact.
        /// </summary>
        [Browsable(false)]
        public UInt32[] SimObjectClassPerLane
        {
            get
            {
                return GetValue(() => (UInt32[])DefSimObjectClassPerLane.Clone(), "SimObjectClassPerLane");
            }
            set
            {
                SetValue(value, "SimObjectClassPerLane");
            }
        }

        [Browsable(false)]
        public float[] SimObjectSpeedPerLane
        {
            get
            {
                return GetValue(() => (float[])DefSimObjectSpeedPerLane.Clone(), "SimObjectSpeedPerLane");
            }
            set
            {
                SetValue(value, "SimObjectSpeedPerLane");
            }
        }

        [Browsable(false)]
        public SensorOperationModes SimulationMode
        {
            get
            {
                return GetValue(SensorOperationModes.Normal, "SimulationMode");
            }
            set
            {
                SetValue(value, "SimulationMode");
            }
        }

        [Browsable(false)]
        public TargetSimSettings TargetSimulation
        {
            get
            {
                return GetValue(() => new TargetSimSettings(), "TargetSimulation");
            }
            set
            {
                SetValue(value, "TargetSimulation");
            }
        }

        [Browsable(false)]
        public RCubeSimSettings RCubeSimulation
        {
            get
            {
                return GetValue(() => new RCubeSimSettings(), "RCubeSimulation");
            }
            set
            {
                SetValue(value, "RCubeSimulation");
            }
        }

        [Browsable(false)]
        public SpeedFilterSettings FilterSettings
        {
            get
            {
                return GetValue(() => new SpeedFilterSettings(), "FilterSettings");
            }
            set
            {
                SetValue(value, "FilterSettings");
            }
        }

        [Browsable(false)]
        public EKTSDGSettings EKTSDG
        {
            get
            {
                return GetValue(() => new EKTSDGSettings(), "EKTSDG");
            }
            set
            {
                SetValue(value, "EKTSDG");
            }
        }


        /// <summary>
        /// If the unit for UnitType rejects the current beam type, this switches to the unit's
        /// first valid type through the SensorType setter, which also updates bandwidth and power.
        /// If the unit has no valid types, the value is left alone.
        /// </summary>
        public void CheckAndSetValidBeamType()
        {
            var thisUnit = Unit.getUnit(UnitType);
            if (false == thisUnit.validBeamType(SensorType))
            {
                if (0 < thisUnit.ValidBeamTypes.Count)
                {
                    SensorType = thisUnit.ValidBeamTypes[0];
                }
            }
        }


        /// <summary>
        /// Passes the mounting height, the elevation and roll converted to radians, the beam type,
        /// and the waveform for the unit, beam type and band to BeamOnPlane, together with the
        /// given plane points.
        /// </summary>
        public List<double> getPowerAtPlane(List<Point> points, float maxHeight = 1f)
        {
            return BeamOnPlane.getPowerAtPlane((float)Position.Z, (float)BaseAngle.Deg2Rad(Elevation), (float)BaseAngle.Deg2Rad(Roll)
                                                                                                , SensorType
                                                                                                , SensorFrequencyUtil.getWaveForm(UnitType, SensorType, FrequencyBand)
                                                                                                , points
                                                                                                , maxHeight);
        }

        #endregion

        #region coordinate System

        /// <summary>
        /// Moves the stored plan position into the original frame through Trafo.TargetToOrg,
        /// keeping the height. It then subtracts the transformation angle from Angle and
        /// resynchronises the sensor in TISF. With Azimuth 30, Alignment 5 and a transform angle of
        /// 10, the result is Azimuth 25 and Alignment 0. Both setters may clear MountingAccepted.
        /// Any exception returns false, and steps already done are not undone.
        /// </summary>
        internal bool AdjustForNewCoordinateSystem(MDXTMEMControl TMEMControl, Trafo4Param Trafo)
        {
            try
            {
                //Settings that are stored in site local system => need to be converted
                var p = Trafo.TargetToOrg(Position2D);
                Position =  new Point3D(p.X, p.Y, Position.Z);

                Angle -= Convert.ToSingle(Trafo.Angle);

                TISFSettings.SynchronizeSensor(TMEMControl, TMEMControl.Settings.TISF, Key, false);
            }
            catch
            {
                return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// A null or empty FBList returns false. Otherwise FBList is passed to
        /// adjustFBListForFreeFB once for every sensor whose Key differs from sRef's (-1 when sRef
        /// is null). The result says whether FBList still holds entries. A null sensors collection
        /// skips the loop.
        /// </summary>
        public static bool adjustForFreeFB(ICollection<SensorSettings> sensors, SensorSettings sRef, List<UnitItem> FBList)
        {
            if ((null == FBList) || (0 == FBList.Count))
            {
                return false;
            }

            if (null != sensors)
            {
                var refKey = (null == sRef) ? -1 : sRef.Key;

                foreach (var s in sensors)
                {
                    if (refKey != s.Key)
                    {
                        //Adjust for free FB
                        SensorFrequencyUtil.adjustFBListForFreeFB(FBList, s.UnitItem);
                    }
                }
            }

            return 0 != FBList.Count;
        }

        /// <summary>
        /// Works like adjustForFreeFB, but needs sRef when sensors is given; a null sRef then
        /// returns false. For each other sensor, the interference angle goes to
        /// adjustFBListForOptimal, or null when getInterferenceAngle rules the pair out.
        /// </summary>
        public static bool adjustForOptimalFB(ICollection<SensorSettings> sensors, SensorSettings sRef, List<UnitItem> FBList)
        {
            if ((null == FBList) || (0 == FBList.Count))
            {
                return false;
            }

            if (null != sensors)
            {
                if (null == sRef)
                {
                    return false;
                }


                foreach (var s in sensors)
                {
                    if (s.Key != sRef.Key)
                    {
                        var a = getInterferenceAngle(s, sRef);

                        SensorFrequencyUtil.adjustFBListForOptimal(FBList, sRef.UnitItem, s.UnitItem, a?.Deg);
                    }
                }
            }

            return 0 != FBList.Count;
        }

        /// <summary>
        /// Same flow as adjustForOptimalFB, using adjustFBListForGood.
        /// </summary>
        public static bool adjustForGoodFB(ICollection<SensorSettings> sensors, SensorSettings sRef, List<UnitItem> FBList)
        {
            if ((null == FBList) || (0 == FBList.Count))
            {
                return false;
            }

            if (null != sensors)
            {
                if (null == sRef)
                {
                    return false;
                }

                foreach (var s in sensors)
                {
                    if (s.Key != sRef.Key)
                    {
                        var a = getInterferenceAngle(s, sRef);

                        SensorFrequencyUtil.adjustFBListForGood(FBList, sRef.UnitItem, s.UnitItem, a?.Deg);
                    }
                }
            }

            return 0 != FBList.Count;
        }

        /// <summary>
        /// Returns the heading of s minus that of sRef, wrapped by Angle180180. Sensors more than 1
        /// unit apart return null when each lies at negative X in the other's frame. Sensors within
        /// 1 unit return null when their headings differ by more than 120 degrees. For close
        /// sensors with sRef at 10, s at 60 gives 50, and s at 170 gives null since 160 exceeds
        /// 120.
        /// </summary>
        public static Angle180180 getInterferenceAngle(SensorSettings s, SensorSettings sRef)
        {
            var a = new Angle180180(s.Angle - sRef.Angle);

            if ((sRef.Position2D - s.Position2D).Length > 1.0d)
            {
                // not onmounted sensors (placed nearby...)!?
                var p1 = TISFSettings.SensorRelPositionFromWorld(sRef, s.Position2D);
                var p2 = TISFSettings.SensorRelPositionFromWorld(s, sRef.Position2D);
                if ((p1.X < 0) && (p2.X < 0))
                {
                    return null;
                }
            }
            else if (Math.Abs(a.Deg) > 120d)
            {
                // Onmounted sensors but reversed...
                return null;
            }

            return a;
        }
    }
}
