using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils.RRStatus;
using System;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    /// <summary>
    /// Interprets infos about TMIB_ 
    /// </summary>
    public class TMIB_STATUS_TAG : IUpdateByIGetValue
    {
        /// <summary>
        /// 64 Relay Input on TMIB
        /// </summary>
        public const int TMIBV2_64RelayInputVersion = 920;
        /// <summary>
        /// the minimal version of a TMIB1
        /// </summary>
        public const int MIN_TMIBv1Version = (2 * 1000);
        /// <summary>
        /// Minimal firmware version supporting server mode
        /// </summary>
        public const int TMIBV2_ServerModeVersion = 1189;
        /// <summary>
        /// First firmware version of the 0C range supporting server mode
        /// </summary>
        public const int TMIBV2_ServerModeVersion0C = 820;
        /// <summary>
        /// Width of the 0C firmware range in the same scale as FirmwareVersion; it is not read
        /// anywhere in this class.
        /// </summary>
        public const int TMIBV2_Version0CRange = 50;
        /// <summary>
        /// Properietary: Constructs by Update.
        /// </summary>
        public TMIB_STATUS_TAG()
        { }

        /// <summary>
        /// Serial number
        /// </summary>
        public int SerialNb { get; set; }

        /// <summary>
        /// tmib ID
        /// </summary>
        public int tmibID { get; set; } = -1;

        /// <summary>
        /// Firmware version of the attached Tracking sensor gateway
        /// </summary>
        public float FWVersion { get; set; }

        /// <summary>
        /// Temperature in C
        /// </summary>
        public float Temperature { get; set; }
        /// <summary>
        /// Version of the analyzer module from the TMIB.
        /// </summary>
        public int ATXVer { get; set; }
        /// <summary>
        /// Additional status information of tmib
        /// </summary>
        public UInt32 status_Flags { get; set; }
        /// <summary>
        /// Error state if not zero
        /// </summary>
        public UInt32 error_Flags { get; set; }
        /// <summary>
        /// Number of connected sensors
        /// </summary>
        public int noOfConnectedSensors { get; set; }
        /// <summary>
        /// Number of assigned sensors.
        /// </summary>
        public int noOfAsignedSensors { get; set; }
        /// <summary>
        /// Run time since last power-off
        /// </summary>
        public UInt32 Runtime { get; set; }
        /// <summary>
        /// Odometer in seconds of continous runtime
        /// </summary>
        public UInt32 Lifetime { get; set; }
        /// <summary>
        /// gets the current RTC at TMIB
        /// </summary>
        public DateTime RTC { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Set only once an Update call has actually received status flags, so a zero status_Flags
        /// can be told apart from one that was never reported.
        /// </summary>
        public bool statusSet { get; set; }
        /// <summary>
        /// Set only once an Update call has received error flags, so a zero error_Flags is not
        /// mistaken for a reported "no error".
        /// </summary>
        public bool errorSet { get; set; }

        /// <summary>
        /// TrkSgwFWVersion as local FWVersion
        /// </summary>
        public int FirmwareVersion => Convert.ToInt32(Math.Floor(1000.0 * FWVersion + 0.5));

        /// <summary>
        /// Merges another tag into this one, copying only fields that hold a real value. The
        /// "absent" markers it skips are the ones Update(IGetValue) writes: -1 for ints, 0 for
        /// FWVersion, UInt32.MaxValue for runtimes and DateTime.MinValue for RTC.
        /// </summary>
        public void Update(ref TMIB_STATUS_TAG other)
        {
            // Does not use the IGetValue interface, to compare
            if (-1 != other.tmibID)
                tmibID = other.tmibID;

            // SerialNb defaults to 0, not -1, so a tag that never went through Update(IGetValue)
            // still overwrites the serial number with 0.
            if (-1 != other.SerialNb)
                SerialNb = other.SerialNb;

            // A firmware version of exactly 0 counts as not reported and is never copied.
            if (0f != other.FWVersion)
                FWVersion = other.FWVersion;

            if (-1 != other.ATXVer)
                ATXVer = other.ATXVer;

            // The flags are only copied when the other tag received them, because 0 is a valid
            // flag value and cannot mark absence.
            if (other.errorSet)
            {
                error_Flags = other.error_Flags;
                errorSet = true;
            }
            if (other.statusSet)
            {
                status_Flags = other.status_Flags;
                statusSet = true;
            }

            if (-1 != other.noOfConnectedSensors)
                noOfConnectedSensors = other.noOfConnectedSensors;

            if (-1 != other.noOfAsignedSensors)
                noOfAsignedSensors = other.noOfAsignedSensors;

            if (UInt32.MaxValue != other.Runtime)
                Runtime = other.Runtime;

            if (UInt32.MaxValue != other.Lifetime)
                Lifetime = other.Lifetime;

            // Any RTC later than DateTime.MinValue counts as received.
            if (other.RTC > DateTime.MinValue)
                RTC = other.RTC;
        }

        /// <summary>
        /// Reads every field from the source on each call and writes absence markers for missing
        /// values, so the result is suited to merging through Update(ref). The mask is ignored, and
        /// the method always returns an empty string.
        /// </summary>
        public string Update(IGetValue source, ulong mask = ulong.MaxValue)
        {
            // The second name passed to GetValue is an alternative field name for the same value.
            tmibID = Convert.ToInt32(source.GetValue("TMIB_ID", "TMIB_ID") ?? -1);
            SerialNb = Convert.ToInt32(source.GetValue("TMIB_Product_Number", "Product_Number") ?? -1);
            // A missing firmware version becomes 0, and GetUnitType maps 0 to UnitType.Unknown.
            FWVersion = Convert.ToSingle(source.GetValue("Firmware_Version") ?? 0f);
            ATXVer = Convert.ToInt32(source.GetValue("SW_Version_ATX") ?? -1);
            int year = Convert.ToInt32(source.GetValue("Year") ?? -1);
            // Month, day and hour have no fallback, so a missing value converts to 0; month and
            // day then fail the validity check below.
            int month = Convert.ToInt32(source.GetValue("Month"));
            int day = Convert.ToInt32(source.GetValue("Day"));
            int hour = Convert.ToInt32(source.GetValue("Hour"));
            int minute = Convert.ToInt32(source.GetValue("Minute") ?? -1);
            // Second is read but RTC is always built with 0 seconds, so the clock resolution is
            // one minute.
            int second = Convert.ToInt32(source.GetValue("Second") ?? -1);
            // Accepts two-digit years 70..149 or full years from 1970. A two-digit year is counted
            // from 1900, so 99 becomes 1999.
            if (((70 <= year) && (year < 150)) || (1970 <= year))
            {
                if (year < 150)
                    year += 1900;
                // Only lower bounds are checked. An out-of-range value such as month 13 makes the
                // DateTime constructor throw ArgumentOutOfRangeException.
                if ((0 < month)
                  && (0 < day)
                  && (0 <= hour)
                  && (0 <= minute)
                  )
                    RTC = new DateTime(year, month, day, hour, minute, 0, DateTimeKind.Utc);
            }
            // -1 marks a missing count, so Update(ref) keeps the previous value.
            noOfConnectedSensors = Convert.ToInt32(source.GetValue("TMIB_Nof_Connected_UMRR", "Nof_Connected_UMRR") ?? -1);
            noOfAsignedSensors = Convert.ToInt32(source.GetValue("TMIB_Nof_Assigned_UMRR", "Nof_Assigned_UMRR") ?? -1);

            // UInt32.MaxValue marks a missing runtime, so a real value of 0xFFFFFFFF could never
            // be stored.
            Runtime = Convert.ToUInt32(source.GetValue("Runtime") ?? UInt32.MaxValue);
            Lifetime = Convert.ToUInt32(source.GetValue("Lifetime") ?? UInt32.MaxValue);

            // The flags are assigned only when present; if they are missing, the previous values
            // and their Set markers stay as they were.
            var o = source.GetValue("Error_Flag");
            if (null != o)
            {
                error_Flags = Convert.ToUInt32(o);
                errorSet = true;
            }
            o = source.GetValue("Status_Flags");
            if (null != o)
            {
                status_Flags = Convert.ToUInt32(o);
                statusSet = true;
            }

            return string.Empty;
        }
        /// <summary>
        /// Check if TMIB is a version providing 64 relay inputs
        /// </summary>
        /// <param name="firmwareVersion">tested firmware version</param>
        public static bool IsRelay64Version(int firmwareVersion) => firmwareVersion.IsInRange(TMIBV2_64RelayInputVersion, 1999) || IsInternalTMIBFirmwareVersion(firmwareVersion);

        /// <summary>
        /// Check if any of the previous 64 relay input version is set
        /// </summary>
        public bool isRelay64Version => IsRelay64Version(FirmwareVersion);

        /// <summary>
        /// Check if TMIB is a internal, developer software without supporting FW Versions
        /// </summary>
        /// <param name="firmwareVersion">tested firmware version</param>
        public static bool IsInternalTMIBFirmwareVersion(int firmwareVersion) => firmwareVersion < 0;

        /// <summary>
        /// Check if TMIB is a internal, developer software without supporting FW Versions
        /// </summary>
        public bool IsInternalFirmwareVersion => IsInternalTMIBFirmwareVersion(FirmwareVersion);

        /// <summary>
        /// Check if any of the TMIBv2 Server Mode versions is set
        /// </summary>
        public bool supportsServerMode() => SupportsServerMode(FirmwareVersion);

        /// <summary>
        /// Check if any of the TMIBv2 Server Mode versions is set
        /// </summary>
        public static bool SupportsServerMode(int firmwareVersion) => (firmwareVersion.IsInRange(TMIBV2_ServerModeVersion0C, 870) 
                                                                        || TMIBV2_ServerModeVersion <= firmwareVersion)
                                                                      || IsInternalTMIBFirmwareVersion(firmwareVersion);

        /// <summary>
        /// Gets the supported sensor types as string
        /// </summary>
        /// <returns>the supported sensor types.</returns>
        public string GetSupportedSensorInfo()
        {
            // The minimum firmware "3.15" is fixed text and is not derived from the version
            // constants.
            return UnitType.UMRR_0A.ToString()
                + " " + Properties.Resources.str_and + Environment.NewLine
                + string.Format(Properties.Resources.str_WithMinimumFWVersion, UnitType.UMRR_0C, "3.15");
        }

        /// <summary>
        /// Maps firmware to gateway type. 0 means unknown; values from 2000 (firmware 2.000) upward
        /// are v2 (TMIB_V2); anything else is v1, including negative internal versions.
        /// </summary>
        public static UnitType GetUnitType(int firmwareVersion)
        {
            if (0 == firmwareVersion)
                return UnitType.Unknown;

            if (TMIB_STATUS_TAG.MIN_TMIBv1Version <= firmwareVersion)
                return UnitType.TMIB_V2;

            return UnitType.TMIB;
        }

        /// <summary>
        /// Gets the TMIB Type as UMRR
        /// </summary>
        public UnitType UnitType => GetUnitType(FirmwareVersion);

        /// <summary>
        /// Uses this tag's own unit type and firmware version, so FWVersion must be received before
        /// this gives a meaningful answer.
        /// </summary>
        public bool IsCompatibleToSensor(UnitType sensorType, bool isSensorSM2) => IsCompatibleToSensor(UnitType, sensorType, FirmwareVersion, isSensorSM2);

        /// <summary>
        /// Checks in order: the type pairing must be allowed; internal (negative) or unknown (below
        /// 100, i.e. under 0.100) firmware accepts any sensor; otherwise the 64-relay range decides
        /// SM2 support.
        /// </summary>
        public static bool IsCompatibleToSensor(UnitType tmibType, UnitType sensorType, int tmibFirmware, bool isSensorSM2)
        {
            // Check if general type match
            if (!UnitConnections.canConnectUnit2TMIB(tmibType, sensorType))
                return false;

            // Allow any sensor with Internal FW
            if (IsInternalTMIBFirmwareVersion(tmibFirmware))
                return true;

            // Allow any sensor with Unknown FW
            if (tmibFirmware < 100)
                return true;

            // Example: FWVersion 0.95 gives FirmwareVersion 950, which is in 920..1999. That
            // accepts SM2 sensors and UMRR_RR family sensors, and rejects other SM1 sensors.
            if (IsRelay64Version(tmibFirmware))
            {
                // Check if SM1 with old firmware
                return (isSensorSM2 || (Unit.IsFamilyUMRR_RR(sensorType)));
            }
            else
            {
                // No SM2 support with Firmware V-2
                return (!isSensorSM2);
            }
        }
    }
}
