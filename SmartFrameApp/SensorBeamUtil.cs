using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace SmartFrame
{
    /// <summary>
    /// Relations between the beam types, read from their names: AntennaType&lt;antenna&gt; with
    /// a power (HighPower/LowPower, _20/_13) and a waveform (W0.., WF1..) part.
    /// </summary>
    public static class SensorBeamUtil
    {
        private static readonly Regex PowerOrWaveform = new Regex(@"^(HighPower|LowPower|20|13|WF?\d\w*)$");

        private static SensorBeamTypes Named(string name, SensorBeamTypes otherwise)
        {
            SensorBeamTypes beamType;
            return Enum.TryParse(name, out beamType) ? beamType : otherwise;
        }

        /// <summary>
        /// The full power (20 dBm) type of a beam: LowPower becomes HighPower and _13 becomes
        /// _20, or loses the suffix where there is no _20 type (AntennaType29_13: AntennaType29).
        /// </summary>
        public static SensorBeamTypes ReferenceBeamType(this SensorBeamTypes beamType)
        {
            string name = beamType.ToString();
            if (name.Contains("_LowPower"))
            {
                return Named(name.Replace("_LowPower", "_HighPower"), beamType);
            }
            if (name.EndsWith("_13"))
            {
                string stem = name.Substring(0, name.Length - 3);
                return Named(stem + "_20", Named(stem, beamType));
            }
            return beamType;
        }

        /// <summary>
        /// The antenna (RF generator) of a beam, whatever power and waveform: the first beam type
        /// of the same antenna, e.g. AntennaType44_HighPower_WF2 for every AntennaType44 beam.
        /// </summary>
        public static SensorBeamTypes RFGenBeamType(this SensorBeamTypes beamType)
        {
            string antenna = Antenna(beamType);
            return Enum.GetValues(typeof(SensorBeamTypes)).Cast<SensorBeamTypes>().First(t => Antenna(t) == antenna);
        }

        private static string Antenna(SensorBeamTypes beamType)
        {
            return string.Join("_", beamType.ToString().Split('_').Where(part => !PowerOrWaveform.IsMatch(part)));
        }

        /// <summary>
        /// Beams whose shape follows the frequency band: those with a waveform in their name.
        /// </summary>
        /// <summary>
        /// A transmit power for messages, e.g. "20 dBm".
        /// </summary>
        public static string DBMasString(int dbm)
        {
            return string.Format("{0} dBm", dbm);
        }

        /// <summary>
        /// Default mounting of a sensor: the elevation and height (m) a new sensor gets, the same
        /// for every beam type (the defaults of the TMEM sensor settings).
        /// </summary>
        public static float getDefElevation(SensorBeamTypes beamType)
        {
            return -3f;
        }

        public static float getDefMountingHeight(SensorBeamTypes beamType)
        {
            return 6f;
        }

        /// <summary>
        /// True where the bandwidth is not selectable: only the UMRR-0C-11 family reports and
        /// switches its bandwidth.
        /// </summary>
        public static bool FixedBandwidth(UnitType unitType, SensorBeamTypes beamType)
        {
            return !Unit.IsFamilyUMRR_0C_11(unitType);
        }

        public static bool VolatileAntennaType(SensorBeamTypes beamType)
        {
            return beamType.ToString().Split('_').Any(part => part.StartsWith("W") && PowerOrWaveform.IsMatch(part));
        }

        /// <summary>
        /// Number of PRF sets: two (IDs 0 and 1) for the UMRR-12, -9D, -9F, -A1, -A4 and -A7
        /// antennas, one for the others.
        /// </summary>
        public static int SensorBeamType2PRFCount(this SensorBeamTypes beamType)
        {
            string antenna = Antenna(beamType);
            return new[] { "48", "49", "152", "157", "164", "169", "171", "172", "184" }
                .Any(number => antenna.StartsWith("AntennaType" + number)) ? 2 : 1;
        }

        /// <summary>
        /// The variant of a beam for a power (20 dBm full power, less: low power) and, for the
        /// type 48 W0/W1 beams, the lite firmware configurations.
        /// </summary>
        public static SensorBeamTypes AdjustedBeamType(SensorBeamTypes beamType, int power, int swConfiguration = -1)
        {
            SensorBeamTypes reference = beamType.ReferenceBeamType();
            string name = reference.ToString();
            if (SensorFrequencyUtil.IsT48liteVersion(swConfiguration))
            {
                name = name == "AntennaType48_HighPower" ? "AntennaType48lite_HighPower_W0" : name.Replace("AntennaType48_HighPower_W1", "AntennaType48lite_HighPower_W1");
            }
            if (power < 20)
            {
                name = name.Contains("_HighPower") ? name.Replace("_HighPower", "_LowPower")
                    : name.EndsWith("_20") ? name.Substring(0, name.Length - 3) + "_13" : name + "_13";
                return Named(name, Named(name.Replace("_LowPower", "_HighPower"), reference));
            }
            return Named(name, reference);
        }
    }
}
