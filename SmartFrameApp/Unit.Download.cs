using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SmartFrame.Basic;

namespace SmartFrame
{
    /// <summary>
    /// One unit per UnitType, as the download view picks them: its name (the type's name, which
    /// the settings store), the device IDs it accepts and its family.
    /// </summary>
    public partial class Unit
    {
        /// <summary>
        /// A serial number is the unit's name followed by this, e.g. "UMRR_0C-0000".
        /// </summary>
        public const string SN_Postfix = "-0000";

        private static readonly List<Unit> units = Enum.GetValues(typeof(UnitType)).Cast<UnitType>().Distinct()
            .OrderBy(type => type != UnitType.Unknown).Select(type => new Unit(type)).ToList();

        public UnitType Type { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// Sensors take the DSP IDs 0 to 37, TMIBs the TMIB IDs; the first is the default.
        /// </summary>
        public int[] ValidIDs { get; private set; }

        private Unit(UnitType type)
        {
            Type = type;
            Name = type.ToString();
            int[] tmib = Enumerable.Range(48, 4).ToArray();
            int[] sensors = Enumerable.Range(0, 38).ToArray();
            ValidIDs = type == UnitType.Unknown ? sensors.Concat(tmib).ToArray() : (type == UnitType.TMIB || type == UnitType.TMIB_V2 || type == UnitType.TMIB_V3) ? tmib : sensors;
        }

        public static Unit getUnit(UnitType type)
        {
            return units.FirstOrDefault(u => u.Type == type) ?? units[0];
        }

        /// <summary>
        /// By name, else by type name; anything else is the unknown unit.
        /// </summary>
        public static Unit getUnit(string name)
        {
            UnitType type;
            return units.FirstOrDefault(u => u.Name == name) ?? (Enum.TryParse(name, out type) ? getUnit(type) : units[0]);
        }

        public static UnitType getUnitType(string name)
        {
            return getUnit(name).Type;
        }

        public bool isValidDeviceID(int id)
        {
            return ValidIDs.Contains(id);
        }

        /// <summary>
        /// Files address bytes, 16-bit words or 32-bit words (0: not given).
        /// </summary>
        public bool supportsBitWidth(int addressBitWidth, int deviceID)
        {
            return addressBitWidth == 0 || addressBitWidth == 8 || addressBitWidth == 16 || addressBitWidth == 32;
        }

        private List<SensorBeamTypes> validBeamTypes;

        /// <summary>
        /// The beam (reference) types the unit carries: those of its frequency table, else every
        /// beam type but Unknown and the forbidden entries.
        /// </summary>
        public List<SensorBeamTypes> ValidBeamTypes
        {
            get
            {
                return validBeamTypes ?? (validBeamTypes = (SensorFrequencyUtil.BeamTypesOf(Type) ?? Enum.GetValues(typeof(SensorBeamTypes)).Cast<SensorBeamTypes>()
                    .Where(t => t != SensorBeamTypes.Unknown && !ListOfForbiddenAntennas.Contains(t))).Distinct().ToList());
            }
        }

        public bool validBeamType(SensorBeamTypes beamType)
        {
            return ValidBeamTypes.Contains(beamType.ReferenceBeamType());
        }

        public bool IsFamilyUMRR_0C_11()
        {
            return IsFamilyUMRR_0C_11(Type);
        }

        /// <summary>
        /// The units whose name starts the serial number (the longest such name); else unknown.
        /// </summary>
        public static Unit ParseSN(string serialNumber)
        {
            return units.Where(u => u.Type != UnitType.Unknown && (serialNumber ?? string.Empty).StartsWith(u.Name)).OrderByDescending(u => u.Name.Length).FirstOrDefault() ?? units[0];
        }

        public static List<string> GetHMIUnitTypes()
        {
            return units.Select(u => u.Name).ToList();
        }

        /// <summary>
        /// The device IDs to choose from: sensors, then TMIBs (the TM configurator offers the TMIB
        /// IDs too).
        /// </summary>
        public static List<string> GetAllDevIDs(bool withTMIB)
        {
            return Enumerable.Range(0, 38).Concat(withTMIB ? Enumerable.Range(48, 4) : Enumerable.Empty<int>()).Select(id => id.ToString()).ToList();
        }

        public static void propagateUnitTypes(ComboBox comboBox)
        {
            comboBox.Items.Clear();
            comboBox.Items.AddRange(GetHMIUnitTypes().ToArray());
        }

        public static void propagateAllDevIDs(ComboBox comboBox, bool withTMIB)
        {
            comboBox.Items.Clear();
            comboBox.Items.AddRange(GetAllDevIDs(withTMIB).ToArray());
        }

        /// <summary>
        /// Units that run Unix and take update containers over FTP.
        /// </summary>
        public static bool IsFamilyUnix(UnitType type)
        {
            return type == UnitType.TMDS_UNIX || type == UnitType.TMDS_MONO_UPD_1 || type == UnitType.TMDS_MONO_UPD_2 || type == UnitType.SPIDER_BASIC;
        }

        public static bool HasCoProcessor(UnitType type)
        {
            return type == UnitType.TMIB_V2 || type == UnitType.TMIB_V3;
        }

        public static bool IsSensorID(int id)
        {
            return CalcUtil.IsInRange(id, 0, 37);
        }

        public static CoreDeviceType getCoreDeviceType(int id)
        {
            if (IsSensorID(id))
            {
                return CoreDeviceType.UMRR;
            }
            return SmartFrame.Basic.Download.DownloadDeviceTypeHelper.IsValidTMIBDeviceID(id) ? CoreDeviceType.TMIB : CoreDeviceType.Unknown;
        }
    }
}
