using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartFrame
{
    public static partial class SensorFrequencyUtil
    {
        /// <summary>
        /// What a frequency band row is meant for.
        /// </summary>
        [Flags]
        private enum FrequencyBandUseFlags
        {
            F76GHzNominalMode = 1,
            NominalShapes = 2,
            AntennaHighPower = 4,
            AntennaBeamW0 = 8,
            AntennaBeamW1 = 16,
            AntennaBeamW1_FCC = 32,
            AntennaBeamW1_ETSI = 64,
            AntennaBeamW2 = 128,
            AntennaBeamW2_LimitedI = 256,
            AntennaBeamW2_LimitedII = 512,
            W1BeamOnly = 1024,
        }

        /// <summary>
        /// The region permissions are the lists InitPermissions builds; country codes compare
        /// with CCEqualityComparer.
        /// </summary>
        static SensorFrequencyUtil()
        {
            CCComparer = new CCEqualityComparer();
            Permissions = InitPermissions();
        }

        /// <summary>
        /// A firmware configuration preset: application, region, power levels (dBm), frequency
        /// bands in order of preference and the beam types it allows. The presets of each antenna
        /// family are kept in one table under their configuration number.
        /// </summary>
        private partial class FWConfigPredefs
        {
            public int ID;
            public TMApplication App;
            public ConfigRegion Region;
            public int[] DBMList;
            public int[] FBList;
            public SensorBeamTypes[] Beams;

            public static Dictionary<int, FWConfigPredefs> RRFWConfigurations24GHz;
            public static Dictionary<int, FWConfigPredefs> RRFWConfigurations76GHz;
            public static Dictionary<int, FWConfigPredefs> TDAXFWConfigurationsT48;
            public static Dictionary<int, FWConfigPredefs> TDAXFWConfigurationsT49;
            public static Dictionary<int, FWConfigPredefs> TDAXFWConfigurationsT172;
            public static Dictionary<int, FWConfigPredefs> FWConfigurationsT152;
            public static Dictionary<int, FWConfigPredefs> FWConfigurationsT184;
            public static Dictionary<int, FWConfigPredefs> FWConfigurationsT171;
            public static Dictionary<int, FWConfigPredefs> FWConfigurationsT157;

            /// <summary>
            /// The table of the antenna family of a beam type; null for beams without presets.
            /// </summary>
            private static Dictionary<int, FWConfigPredefs> Table(SensorBeamTypes beamType)
            {
                string name = beamType.ReferenceBeamType().ToString();
                if (name.StartsWith("AntennaType44_") || name.StartsWith("AntennaType45_")) return RRFWConfigurations24GHz;
                if (name.StartsWith("AntennaType132_")) return RRFWConfigurations76GHz;
                if (name.StartsWith("AntennaType48")) return TDAXFWConfigurationsT48;
                if (name.StartsWith("AntennaType49_")) return TDAXFWConfigurationsT49;
                if (name.StartsWith("AntennaType172_")) return TDAXFWConfigurationsT172;
                if (name.StartsWith("AntennaType152_")) return FWConfigurationsT152;
                if (name.StartsWith("AntennaType184_")) return FWConfigurationsT184;
                if (name.StartsWith("AntennaType171_")) return FWConfigurationsT171;
                if (name.StartsWith("AntennaType157_")) return FWConfigurationsT157;
                return null;
            }

            /// <summary>
            /// The preset FWConfigID of the beam's table; null when there is none.
            /// </summary>
            public static FWConfigPredefs getValid(int FWConfigID, SensorBeamTypes beamType)
            {
                FWConfigPredefs preset = null;
                Table(beamType)?.TryGetValue(FWConfigID, out preset);
                return preset;
            }

            /// <summary>
            /// The preset FWConfigID, else the table's preset 0 (all bands and beams of the
            /// family); null for beams without presets.
            /// </summary>
            public static FWConfigPredefs getDef(int FWConfigID, SensorBeamTypes beamType)
            {
                FWConfigPredefs preset = getValid(FWConfigID, beamType);
                if (preset == null)
                {
                    Table(beamType)?.TryGetValue(0, out preset);
                }
                return preset;
            }

            public static bool IsValidConfig(int FWConfigID, SensorBeamTypes beamType)
            {
                return getValid(FWConfigID, beamType) != null;
            }

            /// <summary>
            /// Keeps FWConfigID when its preset fits beam, region and application, else takes the
            /// first preset that does. False when none fits.
            /// </summary>
            public static bool AdjustFWConfiguration(SensorBeamTypes beamType, ConfigRegion region, TMApplication appID, ref int FWConfigID)
            {
                Func<FWConfigPredefs, bool> fits = preset => preset.Region == region && preset.App == appID && preset.Beams.Contains(beamType.ReferenceBeamType());
                FWConfigPredefs current = getValid(FWConfigID, beamType);
                if (current != null && fits(current))
                {
                    return true;
                }
                Dictionary<int, FWConfigPredefs> table = Table(beamType);
                if (table == null)
                {
                    return false;
                }
                foreach (KeyValuePair<int, FWConfigPredefs> preset in table.OrderBy(pair => pair.Key))
                {
                    if (fits(preset.Value))
                    {
                        FWConfigID = preset.Key;
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Region and application of the preset FWConfig; false when there is no such preset.
            /// </summary>
            public static bool AdjustFWConfiguration(SensorBeamTypes beamType, int FWConfig, ref ConfigRegion region, ref TMApplication appID)
            {
                FWConfigPredefs preset = getValid(FWConfig, beamType);
                if (preset == null)
                {
                    return false;
                }
                region = preset.Region;
                appID = preset.App;
                return true;
            }

            /// <summary>
            /// The preset allows the beam, the band (fb -1: any), the power (dbm 0: any) and the
            /// country CC for its region.
            /// </summary>
            public bool IsAllowed(SensorBeamTypes beamType, string CC, int fb, int dbm = 0)
            {
                return Beams.Contains(beamType.ReferenceBeamType())
                    && (fb < 0 || FBList.Contains(fb))
                    && (dbm <= 0 || DBMList.Contains(dbm))
                    && isAllowed(Region, CC);
            }

            public bool IsAllowedFullPower(SensorBeamTypes beamType, string CC, int fb)
            {
                return IsAllowed(beamType, CC, fb, 20);
            }
        }
    }
}
