/*
 * Holds frequency band tables per unit type and answers band questions over them: which rows a
 * beam type may use, the default band, a band's centre and edge frequencies, its FI value, and
 * whether moving from one FB to another is compatible, exchangeable or forces a shape change. The
 * _11 and _12 method families follow one pattern. They first ask FWConfigPredefs.getValid for the
 * firmware config, and when that returns a predef its FBList and IsAllowed checks narrow the
 * table; otherwise only the rows' own Allowed checks filter it. Full-power queries add a per-beam
 * country-code gate before any row is examined and emit items with DBM 20. A region permission map
 * holds lambdas that read the static EnableUseBand76 flag at call time, and two converters map _12
 * band numbers to and from a mode/shift pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartFrame;
using System.Collections;
using System.IO.Ports;

namespace SmartFrame
{
    public static partial class SensorFrequencyUtil
    {
        /// <summary>
        /// Beam types that IsValidBeamType11 accepts after SensorBeamUtil.ReferenceBeamType reduces
        /// the input. BeamTypesOf hands out this same array instance, not a copy, so any change
        /// made through that reference also changes validation here.
        /// </summary>
        private static SensorBeamTypes[] _beamTypes11 = new SensorBeamTypes[]
        {
            SensorBeamTypes.AntennaType44_HighPower_WF1,
            SensorBeamTypes.AntennaType44_HighPower_WF2,
            SensorBeamTypes.AntennaType44_HighPower_WF2EN,
            SensorBeamTypes.AntennaType44_HighPower_WF2ES,
            SensorBeamTypes.AntennaType45_HighPower_WF1,
            SensorBeamTypes.AntennaType45_HighPower_WF2,
            SensorBeamTypes.AntennaType45_HighPower_WF2EN,
            SensorBeamTypes.AntennaType45_HighPower_WF2ES,
            SensorBeamTypes.AntennaType132_W1,
            SensorBeamTypes.AntennaType132_W0
        };

        /// <summary>
        /// Each row ties an FB value to an FI value, a frequency range and Use flags. FB values
        /// repeat across rows; FB 4, for example, has four rows (W2, W1, W1_FCC|W0, W1_ETSI).
        /// FBTabUMRR11 therefore relies on each row's Allowed(beamType) to choose among them and
        /// takes the first match in array order, so reordering rows can change which range a beam
        /// gets. Offset expressions are plain constants: 76.9-0.3 gives a row spanning 76.6 to
        /// 77.1.
        /// </summary>
        private static FrequencyBandParameter[] _FBTabUMRR11 = new FrequencyBandParameter[] {
            new FrequencyBandParameter{ FI = 12 , FB=0 , Frequency=76.0  , MaxFrequency = 76.5 , Use=FrequencyBandUseFlags.AntennaHighPower },
            new FrequencyBandParameter{ FI = 12 , FB=1 , Frequency=76.4  , MaxFrequency = 76.9 , Use=FrequencyBandUseFlags.AntennaHighPower },
            new FrequencyBandParameter{ FI = 12 , FB=2 , Frequency=76.9  , MaxFrequency = 77.4 , Use=FrequencyBandUseFlags.AntennaHighPower },
            // =============
            new FrequencyBandParameter{ FI = 6 , FB=4 , Frequency=76.9-0.3  , MaxFrequency = 77.4-0.3 , Use=FrequencyBandUseFlags.AntennaBeamW2 },
            new FrequencyBandParameter{ FI = 6 , FB=5 , Frequency=77.36-0.3 , MaxFrequency = 77.41   , Use=FrequencyBandUseFlags.AntennaBeamW2 },
            new FrequencyBandParameter{ FI = 7 , FB=6 , Frequency=77.41-0.3 , MaxFrequency = 77.46   , Use=FrequencyBandUseFlags.AntennaBeamW2 },

            new FrequencyBandParameter{ FI = 6 , FB=4 , Frequency=76.9-0.5  , MaxFrequency = 77.4-0.3 , Use=FrequencyBandUseFlags.AntennaBeamW1 },
            new FrequencyBandParameter{ FI = 6 , FB=5 , Frequency=77.36-0.5 , MaxFrequency = 77.41   , Use=FrequencyBandUseFlags.AntennaBeamW1 },
            new FrequencyBandParameter{ FI = 7 , FB=6 , Frequency=77.41-0.5 , MaxFrequency = 77.46   , Use=FrequencyBandUseFlags.AntennaBeamW1 },

            // =============
            new FrequencyBandParameter{ FI = 6 , FB=4 , Frequency=76.5 , MaxFrequency = 77.0  , Use=FrequencyBandUseFlags.AntennaBeamW1_FCC | FrequencyBandUseFlags.AntennaBeamW0 },
            new FrequencyBandParameter{ FI = 6 , FB=5 , Frequency=77.0-0.05 , MaxFrequency = 77.0, Use=FrequencyBandUseFlags.AntennaBeamW1_FCC | FrequencyBandUseFlags.AntennaBeamW0 },
            new FrequencyBandParameter{ FI = 7 , FB=6 , Frequency=77.0 , MaxFrequency = 77.05   , Use=FrequencyBandUseFlags.AntennaBeamW1_FCC | FrequencyBandUseFlags.AntennaBeamW0 },

            new FrequencyBandParameter{ FI = 6 , FB=4 , Frequency=76.95-0.015 , MaxFrequency = 77.0-0.015, Use=FrequencyBandUseFlags.AntennaBeamW1_ETSI },
            new FrequencyBandParameter{ FI = 6 , FB=5 , Frequency=77.0-0.015 , MaxFrequency = 77.05-0.015, Use=FrequencyBandUseFlags.AntennaBeamW1_ETSI },
            new FrequencyBandParameter{ FI = 7 , FB=6 , Frequency=77.05-0.015, MaxFrequency = 77.10-0.015, Use=FrequencyBandUseFlags.AntennaBeamW1_ETSI },

            new FrequencyBandParameter{ FI = 6 , FB=7 , Frequency=77.09-0.3  , MaxFrequency = 77.10-0.3 , Use=FrequencyBandUseFlags.AntennaBeamW2 },
            new FrequencyBandParameter{ FI = 7 , FB=8 , Frequency=77.14-0.3 , MaxFrequency = 77.15 , Use=FrequencyBandUseFlags.AntennaBeamW2 },
            new FrequencyBandParameter{ FI = 7 , FB=9 , Frequency=77.19-0.3, MaxFrequency = 77.20 , Use=FrequencyBandUseFlags.AntennaBeamW2 },

            new FrequencyBandParameter{ FI = 6 , FB=7 , Frequency=77.09-0.5  , MaxFrequency = 77.10-0.3, Use=FrequencyBandUseFlags.AntennaBeamW1 },
            new FrequencyBandParameter{ FI = 7 , FB=8 , Frequency=77.14-0.5 , MaxFrequency = 77.15, Use=FrequencyBandUseFlags.AntennaBeamW1 },
            new FrequencyBandParameter{ FI = 7 , FB=9 , Frequency=77.19-0.5, MaxFrequency = 77.20, Use=FrequencyBandUseFlags.AntennaBeamW1 },

            // =============
            new FrequencyBandParameter{ FI = 6 , FB=7 , Frequency=77.09  , MaxFrequency = 77.10 , Use=FrequencyBandUseFlags.AntennaBeamW1_FCC | FrequencyBandUseFlags.AntennaBeamW0 },
            new FrequencyBandParameter{ FI = 7 , FB=8 , Frequency=77.14  , MaxFrequency = 77.15 , Use=FrequencyBandUseFlags.AntennaBeamW1_FCC | FrequencyBandUseFlags.AntennaBeamW0 },
            new FrequencyBandParameter{ FI = 7 , FB=9 , Frequency=77.19  , MaxFrequency = 77.20 , Use=FrequencyBandUseFlags.AntennaBeamW1_FCC | FrequencyBandUseFlags.AntennaBeamW0 },
        };

        /// <summary>
        /// Beam types that IsValidBeamType12 accepts after reduction by
        /// SensorBeamUtil.ReferenceBeamType. The list adds the 48, 48lite and 49 high-power types
        /// to the 44/45 types it shares with _beamTypes11.
        /// </summary>
        private static SensorBeamTypes[] _beamTypes12 = new SensorBeamTypes[]
        {
            SensorBeamTypes.AntennaType44_HighPower_WF1,
            SensorBeamTypes.AntennaType44_HighPower_WF2,
            SensorBeamTypes.AntennaType44_HighPower_WF2EN,
            SensorBeamTypes.AntennaType44_HighPower_WF2ES,
            SensorBeamTypes.AntennaType45_HighPower_WF1,
            SensorBeamTypes.AntennaType45_HighPower_WF2,
            SensorBeamTypes.AntennaType45_HighPower_WF2EN,
            SensorBeamTypes.AntennaType45_HighPower_WF2ES,
            SensorBeamTypes.AntennaType48_HighPower,
            SensorBeamTypes.AntennaType48lite_HighPower_W0,
            SensorBeamTypes.AntennaType48lite_HighPower_W1,
            SensorBeamTypes.AntennaType48_HighPower_W1,
            SensorBeamTypes.AntennaType48_HighPower_W2,
            SensorBeamTypes.AntennaType49_HighPower
        };

        /// <summary>
        /// Rows FB 0–2 carry AntennaHighPower; the F76GHzNominalMode rows cover FB 3–9, with FB 6
        /// listed first. Each FB value appears in exactly one row, so a lookup by FB depends only
        /// on whether that single row's Allowed(beamType) passes. Example: FrequencyUMRR12(1, beam)
        /// for a beam the row admits gives round((77.0 + 77.10) / 2, 2) = 77.05.
        /// </summary>
        private static FrequencyBandParameter[] _FBTabUMRR12 = new FrequencyBandParameter[] {
            new FrequencyBandParameter{ FI = 3 , FB=0 , Frequency=76.0  , MaxFrequency = 77.00  , Use=FrequencyBandUseFlags.AntennaHighPower },
            new FrequencyBandParameter{ FI = 2 , FB=1 , Frequency=77.0  , MaxFrequency = 77.10  , Use=FrequencyBandUseFlags.AntennaHighPower },
            new FrequencyBandParameter{ FI = 2 , FB=2 , Frequency=77.1  , MaxFrequency = 77.20  , Use=FrequencyBandUseFlags.AntennaHighPower },
            // ======
            new FrequencyBandParameter{ FI = 3 , FB=6 , Frequency=76.0  , MaxFrequency = 76.509 , Use=FrequencyBandUseFlags.F76GHzNominalMode },
            new FrequencyBandParameter{ FI = 2 , FB=3 , Frequency=76.5  , MaxFrequency = 77.010 , Use=FrequencyBandUseFlags.F76GHzNominalMode },
            new FrequencyBandParameter{ FI = 2 , FB=4 , Frequency=77.0  , MaxFrequency = 80.505 , Use=FrequencyBandUseFlags.F76GHzNominalMode },
            new FrequencyBandParameter{ FI = 2 , FB=5 , Frequency=80.5  , MaxFrequency = 81.000 , Use=FrequencyBandUseFlags.F76GHzNominalMode },
            new FrequencyBandParameter{ FI = 2 , FB=7 , Frequency=81.5  , MaxFrequency = 82.010 , Use=FrequencyBandUseFlags.F76GHzNominalMode },
            new FrequencyBandParameter{ FI = 3 , FB=8 , Frequency=82.0  , MaxFrequency = 82.505 , Use=FrequencyBandUseFlags.F76GHzNominalMode },
            new FrequencyBandParameter{ FI = 3 , FB=9 , Frequency=82.5  , MaxFrequency = 83.000 , Use=FrequencyBandUseFlags.F76GHzNominalMode },
        };

        /// <summary>
        /// Lists the same two beam types that the LimitForBeam lists of _FBTabUMRR9D name.
        /// </summary>
        private static SensorBeamTypes[] _beamTypes9D = new SensorBeamTypes[] { SensorBeamTypes.AntennaType31_Color_Interleaved, SensorBeamTypes.AntennaType32_Slot }; // EX color chips

        /// <summary>
        /// Mixes rows keyed by Use flags with rows that instead name beams in LimitForBeam, and
        /// several rows set only Frequency with no MaxFrequency. FB values run up to 61, and FB 4
        /// to 8 appear several times under different FI/Use pairs, so any lookup by FB here must
        /// also filter by beam or Use to pick one row.
        /// </summary>
        private static FrequencyBandParameter[] _FBTabUMRR9D = new FrequencyBandParameter[] {
            new FrequencyBandParameter{ FI = 0 , FB=0 , Frequency=76.8  , Use=FrequencyBandUseFlags.NominalShapes },
            new FrequencyBandParameter{ FI = 0 , FB=1 , Frequency=76.9  , Use=FrequencyBandUseFlags.NominalShapes },
            new FrequencyBandParameter{ FI = 0 , FB=2 , Frequency=77.0  , Use=FrequencyBandUseFlags.NominalShapes },
            // =================
            new FrequencyBandParameter{ FI = 0 , FB=4 , Frequency=76.9-0.3  ,                                         LimitForBeam = new List<SensorBeamTypes>{ SensorBeamTypes.AntennaType31_Color_Interleaved, SensorBeamTypes.AntennaType32_Slot } },
            new FrequencyBandParameter{ FI = 1 , FB=5 , Frequency=77.35-0.3 , MaxFrequency = 77.44-0.3, Use=FrequencyBandUseFlags.AntennaHighPower },
            new FrequencyBandParameter{ FI = 0 , FB=6 , Frequency=77.4-0.3  ,                                         LimitForBeam = new List<SensorBeamTypes>{ SensorBeamTypes.AntennaType31_Color_Interleaved, SensorBeamTypes.AntennaType32_Slot } },
            // =================
            new FrequencyBandParameter{ FI = 0 , FB=54 , Frequency=76.8-0.5  ,                                         LimitForBeam = new List<SensorBeamTypes>{ SensorBeamTypes.AntennaType31_Color_Interleaved, SensorBeamTypes.AntennaType32_Slot} },
            new FrequencyBandParameter{ FI = 0 , FB=55 , Frequency=76.9-0.5  , Use=FrequencyBandUseFlags.W1BeamOnly},
            new FrequencyBandParameter{ FI = 0 , FB=60 , Frequency=77.4-0.5  ,                                         LimitForBeam = new List<SensorBeamTypes>{ SensorBeamTypes.AntennaType31_Color_Interleaved, SensorBeamTypes.AntennaType32_Slot } },
            new FrequencyBandParameter{ FI = 0 , FB=61 , Frequency=77.5-0.5  , MaxFrequency = 77.64-0.5,  Use=FrequencyBandUseFlags.AntennaHighPower },

            new FrequencyBandParameter{ FI = 2 , FB= 7, Frequency=77.44-0.3 , MaxFrequency = 77.5-0.3  , Use=FrequencyBandUseFlags.AntennaHighPower },

            // =================
            new FrequencyBandParameter{ FI = 5, FB=4, Frequency=76.85-0.3  , MaxFrequency = 76.89-0.3 , Use=FrequencyBandUseFlags.AntennaBeamW2_LimitedI },
            new FrequencyBandParameter{ FI = 5, FB=5, Frequency=76.94-0.3  , MaxFrequency = 76.99-0.3 , Use=FrequencyBandUseFlags.AntennaBeamW2_LimitedI },
            new FrequencyBandParameter{ FI = 5, FB=6, Frequency=76.99-0.3  , MaxFrequency = 77.04-0.3 , Use=FrequencyBandUseFlags.AntennaBeamW2_LimitedI },

            new FrequencyBandParameter{ FI = 5, FB=6, Frequency=77.36-0.3  , MaxFrequency = 77.41-0.3 , Use=FrequencyBandUseFlags.AntennaBeamW2_LimitedII }, // UMRR-96 T48: frequency band change for Road Roam
            new FrequencyBandParameter{ FI = 5, FB=7, Frequency=77.41-0.3  , MaxFrequency = 77.46-0.3 , Use=FrequencyBandUseFlags.AntennaBeamW2_LimitedII }, // UMRR-96 T48: frequency band change for Road Roam

            new FrequencyBandParameter{ FI = 5, FB=54, Frequency=76.85-0.5  , MaxFrequency = 76.89-0.3 , Use=FrequencyBandUseFlags.AntennaBeamW1 },
            new FrequencyBandParameter{ FI = 5, FB=55, Frequency=76.94-0.5  , MaxFrequency = 76.99-0.45, Use=FrequencyBandUseFlags.AntennaBeamW1 },
            new FrequencyBandParameter{ FI = 5, FB=56, Frequency=76.99-0.5  , MaxFrequency = 77.04-0.4 , Use=FrequencyBandUseFlags.AntennaBeamW1 },

            new FrequencyBandParameter{ FI = 2, FB=7,  Frequency=77.36-0.5 , MaxFrequency = 77.41-0.3 , Use=FrequencyBandUseFlags.AntennaBeamW1 },          // UMRR-96 T48: frequency band change for Road Roam
            new FrequencyBandParameter{ FI = 2, FB=8,  Frequency=77.41-0.5 , MaxFrequency = 77.46-0.3 , Use=FrequencyBandUseFlags.AntennaBeamW1 },          // UMRR-96 T48: frequency band change for Road Roam

            // =================
            new FrequencyBandParameter{ FI = 11, FB=5, Frequency=77.003  ,  MaxFrequency = 77.057, Use=FrequencyBandUseFlags.W1BeamOnly },
            new FrequencyBandParameter{ FI = 11, FB=8, Frequency=77.133  ,  MaxFrequency = 77.187, Use=FrequencyBandUseFlags.W1BeamOnly },

            // =================
            new FrequencyBandParameter{ FI = 6, FB=4, Frequency=77.009    , MaxFrequency = 77.022  , Use=FrequencyBandUseFlags.F76GHzNominalMode},
            new FrequencyBandParameter{ FI = 6, FB=5, Frequency=77.02501  , MaxFrequency = 77.06599, Use=FrequencyBandUseFlags.F76GHzNominalMode},
            new FrequencyBandParameter{ FI = 6, FB=6, Frequency=77.06802  , MaxFrequency = 77.10598, Use=FrequencyBandUseFlags.F76GHzNominalMode},

            new FrequencyBandParameter{ FI = 6, FB=7, Frequency=77.128    , MaxFrequency = 77.141  , Use=FrequencyBandUseFlags.F76GHzNominalMode},
            new FrequencyBandParameter{ FI = 6, FB=8, Frequency=77.14501  , MaxFrequency = 77.18599, Use=FrequencyBandUseFlags.F76GHzNominalMode},
            new FrequencyBandParameter{ FI = 6, FB=9, Frequency=77.18802  , MaxFrequency = 77.22598, Use=FrequencyBandUseFlags.F76GHzNominalMode},
        };

        /// <summary>
        /// A1, A4 and A7 each map to their own array, yet all three hold only AntennaType35. Each
        /// pairs with a three-row table for FB 0–2 whose rows set neither Use flags nor
        /// LimitForBeam.
        /// </summary>
        private static SensorBeamTypes[] _beamTypesA1 = new SensorBeamTypes[] { SensorBeamTypes.AntennaType35 };

        /// <summary>
        /// Every range is 0.155 wide (78.070 - 77.915). FI alternates 7, 0, 7 across FB 0, 1, 2.
        /// </summary>
        private static FrequencyBandParameter[] _FBTabUMRRA1 = new FrequencyBandParameter[] {
            new FrequencyBandParameter{ FI = 7, FB=0,  Frequency=77.915 , MaxFrequency = 78.070},
            new FrequencyBandParameter{ FI = 0, FB=1,  Frequency=77.945 , MaxFrequency = 78.100},
            new FrequencyBandParameter{ FI = 7, FB=2,  Frequency=77.983 , MaxFrequency = 78.138},
        };

        private static SensorBeamTypes[] _beamTypesA4 = new SensorBeamTypes[] { SensorBeamTypes.AntennaType35 };

        /// <summary>
        /// Same frequency edges as _FBTabUMRR9D's A1 counterpart, _FBTabUMRRA1, but FI is 7 on all
        /// three rows.
        /// </summary>
        private static FrequencyBandParameter[] _FBTabUMRRA4 = new FrequencyBandParameter[] {
            new FrequencyBandParameter{ FI = 7, FB=0,  Frequency=77.915 , MaxFrequency = 78.070},
            new FrequencyBandParameter{ FI = 7, FB=1,  Frequency=77.945 , MaxFrequency = 78.100},
            new FrequencyBandParameter{ FI = 7, FB=2,  Frequency=77.983 , MaxFrequency = 78.138},
        };

        private static SensorBeamTypes[] _beamTypesA7 = new SensorBeamTypes[] { SensorBeamTypes.AntennaType35 };

        /// <summary>
        /// FI pattern matches _FBTabUMRRA1 (7, 0, 7). Both edges sit 0.002 lower for FB 0 and 1 and
        /// 0.010 lower for FB 2; for FB 2 that is 77.973 against 77.983.
        /// </summary>
        private static FrequencyBandParameter[] _FBTabUMRRA7 = new FrequencyBandParameter[] {
            new FrequencyBandParameter{ FI = 7, FB=0,  Frequency=77.913 , MaxFrequency = 78.068},
            new FrequencyBandParameter{ FI = 0, FB=1,  Frequency=77.943 , MaxFrequency = 78.098},
            new FrequencyBandParameter{ FI = 7, FB=2,  Frequency=77.973 , MaxFrequency = 78.128},
        };

        /// <summary>
        /// Read by the China Allowed lambda on every call rather than captured once, so assigning
        /// it at runtime changes that region's answers at once. While it is false, that lambda
        /// returns false for every beam type.
        /// </summary>
        public static bool EnableUseBand76 = false;

        /// <summary>
        /// The beam types of a unit's frequency table; null for units without one.
        /// </summary>
        internal static SensorBeamTypes[] BeamTypesOf(UnitType type)
        {
            // Matches the exact UnitType value. Any unit type not listed, including any 9-series
            // variant other than UMRR_9D, yields null.
            switch (type)
            {
                case UnitType.UMRR_11: return _beamTypes11;
                case UnitType.UMRR_12: return _beamTypes12;
                case UnitType.UMRR_9D: return _beamTypes9D;
                case UnitType.UMRR_A1: return _beamTypesA1;
                case UnitType.UMRR_A4: return _beamTypesA4;
                case UnitType.UMRR_A7: return _beamTypesA7;
                default: return null;
            }
        }


        /// <summary>
        /// Upper-case two-letter codes, the same form CC takes after ToUpper in the full-power
        /// checks of this file.
        /// </summary>
        private static List<string> EUCodes = new List<string> { "AT", "BE", "BG", "CZ", "DE", "ES", "FR", "HU", "IT", "LU", "NL", "PL", "SE", "GE", "TR", "UK", "NO", "MC", "CH", "CY", "FI", "GR", "IE", "IM", "GI", "SI", "SK", "RS", "IS", "RO", "UA", "VA", "HU", "MK", "SM", "CH" };
        //AT Austria
        //BE Belgium
        //BG Bulgaria
        //CZ Czech Republic
        //DE Germany
        //ES Spain
        //FR France
        //HU Hungary
        //IT Italy
        //LU Luxemburg
        //NL The Netherlands
        //PL Poland
        //SE Sweden
        //GE Georgia
        //TR Turkey
        //UK United Kingdom
        //NO Norway
        //MC Mocaco
        //CH Switzerland
        //CY Cyprus
        //FI Finland
        //GR Greece
        //IE Ireland
        //IM Isle of Man
        //GI Gibraltar
        //SI Slovenia
        //SK Slovakia
        //RS Serbia
        //IS Island
        //RO Rumania
        //UA Ukraina
        //VA Vatican City
        //HU Hungary
        //MK Macedonia
        //SM San Marino
        //CH Switzerland

        private static Dictionary<ConfigRegion, ConfigPermission> Permissions = new Dictionary<ConfigRegion, ConfigPermission>() {
            {  ConfigRegion.China, new ConfigPermission() { Allowed = (beamType) => {
                // beamType is matched as passed, with no ReferenceBeamType reduction, so only
                // these exact enum values reach the EnableUseBand76 answer.
                switch (beamType)
                {
                    case SensorBeamTypes.AntennaType44_HighPower_WF2:
                    case SensorBeamTypes.AntennaType45_HighPower_WF2:

                    case SensorBeamTypes.AntennaType44_HighPower_WF2ES:
                    case SensorBeamTypes.AntennaType44_HighPower_WF2EN:

                    case SensorBeamTypes.AntennaType45_HighPower_WF2ES:
                    case SensorBeamTypes.AntennaType45_HighPower_WF2EN:

                    case SensorBeamTypes.AntennaType44_HighPower_WF1:
                    case SensorBeamTypes.AntennaType44_HighPower_WF1E:
                    case SensorBeamTypes.AntennaType45_HighPower_WF1:
                    case SensorBeamTypes.AntennaType45_HighPower_WF1E:
                        // The ten stacked labels above (the WF1, WF1E, WF2, WF2ES and WF2EN
                        // variants of types 44 and 45) all share this answer.
                        return EnableUseBand76;
                }

                // Every other beam, including the 48, 48lite and 49 types, is refused for this
                // region.
                return false;
            },
            AllowedFullPower = (beamType)  => {
                 // Only AntennaType48_HighPower gets full power here. The labels listed before it
                 // return the same false as the fallback at the end.
                 switch (beamType)
                {
                    case SensorBeamTypes.AntennaType48_HighPower_W1:
                    case SensorBeamTypes.AntennaType48_HighPower_W2:
                    case SensorBeamTypes.AntennaType48_HighPower_W6:

                    case SensorBeamTypes.AntennaType48lite_HighPower_W0:
                    case SensorBeamTypes.AntennaType48lite_HighPower_W1:

                    case SensorBeamTypes.AntennaType44_HighPower_WF1:
                    case SensorBeamTypes.AntennaType44_HighPower_WF1E:

                    case SensorBeamTypes.AntennaType45_HighPower_WF1:
                    case SensorBeamTypes.AntennaType45_HighPower_WF1E:

                    case SensorBeamTypes.AntennaType44_HighPower_WF2:
                    case SensorBeamTypes.AntennaType45_HighPower_WF2:

                    case SensorBeamTypes.AntennaType44_HighPower_WF2ES:
                    case SensorBeamTypes.AntennaType44_HighPower_WF2EN:

                    case SensorBeamTypes.AntennaType45_HighPower_WF2ES:
                    case SensorBeamTypes.AntennaType45_HighPower_WF2EN:
                        return false;
                    case SensorBeamTypes.AntennaType48_HighPower:
                        return true;
                }

                return false;
            }
            } },
            {  ConfigRegion.EU, new ConfigPermission() { Allowed = (beamType) => {
                // Admits every beam type. This entry sets only Allowed; AllowedFullPower keeps
                // whatever ConfigPermission holds by default.
                return true; }}
            }
        };

        /// <summary>
        /// Not initialised here, so it holds null until other code assigns it.
        /// </summary>
        public static SensorFrequencyUtil.CCEqualityComparer CCComparer;

        #region Permission Handling


        /// <summary>
        /// Returns true when the two FBs are equal, or when both fall inside the group the beam
        /// type defines: WF2ES 4–5, WF2EN 6–7, WF2 1–3, 132_W1 0–3, 132_W0 4–5. Any other beam
        /// needs equality. Example: WF2 with ref 3 and new 1 gives true, while ref 3 and new 4
        /// gives false. beamType is compared as passed, without ReferenceBeamType.
        /// </summary>
        static bool IsCompatibleFrequencyBand_11(SensorBeamTypes beamType, int newFB, int toRefFB)
        {
            switch (beamType)
            {
                case SensorBeamTypes.AntennaType44_HighPower_WF2ES:
                case SensorBeamTypes.AntennaType45_HighPower_WF2ES:
                    return ((toRefFB >= 4 && toRefFB <= 5) && (newFB >= 4 && newFB <= 5)) || newFB == toRefFB;
                case SensorBeamTypes.AntennaType44_HighPower_WF2EN:
                case SensorBeamTypes.AntennaType45_HighPower_WF2EN:
                    return ((toRefFB >= 6 && toRefFB <= 7) && (newFB >= 6 && newFB <= 7)) || newFB == toRefFB;
                case SensorBeamTypes.AntennaType44_HighPower_WF2:
                case SensorBeamTypes.AntennaType45_HighPower_WF2:
                    return ((toRefFB >= 1 && toRefFB <= 3) && (newFB >= 1 && newFB <= 3)) || newFB == toRefFB;
                case SensorBeamTypes.AntennaType132_W1:
                    return ((toRefFB >= 0 && toRefFB <= 3) && (newFB >= 0 && newFB <= 3)) || newFB == toRefFB;
                case SensorBeamTypes.AntennaType132_W0:
                    return ((toRefFB >= 4 && toRefFB <= 5) && (newFB >= 4 && newFB <= 5)) || newFB == toRefFB;
                default:
                    return newFB == toRefFB;
            }


        }

        /// <summary>
        /// Uses wider groups than IsCompatibleFrequencyBand_11: WF2ES and WF2EN share 4–7, and
        /// 132_W0 and 132_W1 share 0–5, while WF2 defers to the compatibility rule. For each beam
        /// type every compatible pair is also exchangeable. Example: WF2EN with ref 6 and new 4 is
        /// exchangeable but not compatible.
        /// </summary>
        static bool IsExchangeableFrequencyBand_11(SensorBeamTypes beamType, int newFB, int toRefFB)
        {
            switch (beamType)
            {
                case SensorBeamTypes.AntennaType44_HighPower_WF2ES:
                case SensorBeamTypes.AntennaType44_HighPower_WF2EN:
                case SensorBeamTypes.AntennaType45_HighPower_WF2ES:
                case SensorBeamTypes.AntennaType45_HighPower_WF2EN:
                    return ((toRefFB >= 4 && toRefFB <= 7) && (newFB >= 4 && newFB <= 7)) || newFB == toRefFB;
                case SensorBeamTypes.AntennaType44_HighPower_WF2:
                case SensorBeamTypes.AntennaType45_HighPower_WF2:
                    return IsCompatibleFrequencyBand_11(beamType, newFB, toRefFB);
                case SensorBeamTypes.AntennaType132_W1:
                case SensorBeamTypes.AntennaType132_W0:
                    return ((toRefFB >= 0 && toRefFB <= 5) && (newFB >= 0 && newFB <= 5)) || newFB == toRefFB;
                default:
                    return newFB == toRefFB;
            }


        }

        /// <summary>
        /// Reducing the input to its reference beam first means derived variants of a listed type
        /// also count as valid.
        /// </summary>
        private static bool IsValidBeamType11(SensorBeamTypes beamType)
        {
            return (_beamTypes11.Contains(SensorBeamUtil.ReferenceBeamType(beamType)));
        }

        /// <summary>
        /// Builds a map from each row's FB to the beam types that row resolves to. An invalid beam
        /// type yields an empty map. Rows are not filtered by Allowed, so rows of every Use
        /// contribute, and a repeated FB appends once per row; FB 4 can collect four entries.
        /// </summary>
        static Dictionary<int, List<SensorBeamTypes>> getPossibleWFI11(SensorBeamTypes beamType)
        {
            Dictionary<int, List<SensorBeamTypes>> rV = new Dictionary<int, List<SensorBeamTypes>>();

            if (IsValidBeamType11(beamType))
            {
                foreach (var x in _FBTabUMRR11)
                {
                    var bT = SensorBeamTypes.Unknown;
                    // A row with no beam restriction, whether null or empty, applies to the
                    // requested beam as given.
                    if (x.LimitForBeam == null || !x.LimitForBeam.Any<SensorBeamTypes>())
                    {
                        bT = beamType;
                    }
                    else
                    {
                        // Takes the first listed beam that shares the requested beam's
                        // RFGenBeamType. If none matches, bT stays Unknown and the row is skipped
                        // below.
                        foreach (var b in x.LimitForBeam)
                        {
                            if (SensorBeamUtil.RFGenBeamType(beamType) == SensorBeamUtil.RFGenBeamType(b))
                            {
                                bT = b;
                                break;
                            }
                        }
                    }

                    if (bT != SensorBeamTypes.Unknown)
                    {
                        if (!rV.ContainsKey(x.FB))
                        {
                            rV[x.FB] = new List<SensorBeamTypes>();
                        }
                        rV[x.FB].Add(bT);
                    }
                }
            }
            return rV;
        }

        /// <summary>
        /// Returns the first beam stored under wfi that shares beamType's RFGenBeamType. If
        /// beamType is invalid, wfi is absent, or no entry matches, the input comes back unchanged.
        /// </summary>
        private static SensorBeamTypes AdjustBeamType11(SensorBeamTypes beamType, int wfi)
        {
            Dictionary<int, List<SensorBeamTypes>> dict = getPossibleWFI11(beamType);
            if (dict.ContainsKey(wfi))
            {
                foreach (var bT in dict[wfi])
                {
                    if (SensorBeamUtil.RFGenBeamType(beamType) == SensorBeamUtil.RFGenBeamType(bT))
                    {
                        return bT;
                    }
                }
            }
            return beamType;
        }

        /// <summary>
        /// Decides by the reference FB first and consults the beam-specific rules only for some
        /// cases. The result is true when the new FB needs a shape change.
        /// </summary>
        static bool ForcesShapeChange_11(SensorBeamTypes beamType, int newFB, int toRefFB)
        {
            switch (toRefFB)
            {
                // FB 0 stands alone here, even for 132_W1, whose compatibility group 0–3 would
                // otherwise accept moves from 0.
                case 0:
                    return newFB != 0;
                case 1:
                case 2:
                case 3:
                    // Moves inside 1–3 never force a change, whatever the beam. Any other new FB
                    // falls through to the compatibility check; for example WF2 with ref 2 and new
                    // 5 is incompatible, so it forces a change.
                    if (newFB >= 1 && newFB <= 3) return false;
                    break;
                case 6:
                case 7:
                    // For ref 6 or 7 the wider exchangeable groups apply. Example: WF2ES with ref
                    // 6 and new 4 is exchangeable (4–7), so no shape change is forced.
                    return !IsExchangeableFrequencyBand_11(beamType, newFB, toRefFB);
            }
            // Remaining refs, such as 4 or 5, force a change unless the beam's compatibility group
            // holds both FBs. Example: WF2ES with ref 4 and new 6 lies outside 4–5, so it forces a
            // change.
            return !IsCompatibleFrequencyBand_11(beamType, newFB, toRefFB);
        }

        /// <summary>
        /// Returns null when no row has this FB and admits the beam. Callers turn that null into 0,
        /// (0, 0) or -1.
        /// </summary>
        private static FrequencyBandParameter FBTabUMRR11(int fb, SensorBeamTypes beamType)
        {
            return (from a in _FBTabUMRR11
                    where a.FB == fb && a.Allowed(beamType)
                    select a).FirstOrDefault();
        }

        /// <summary>
        /// A valid predef supplies its first FBList entry. Any exception from the predef calls is
        /// swallowed and the table decides instead: the first row admitting the beam in array
        /// order, or 2 when no row does.
        /// </summary>
        private static int DefFBUMRR11(SensorBeamTypes beamType, int FWConfigID = -1)
        {
            try
            {
                if (FWConfigPredefs.IsValidConfig(FWConfigID, beamType))
                {
                    return FWConfigPredefs.getDef(FWConfigID, beamType).FBList[0];
                }
            }
            catch { }
            var ret = (from a in _FBTabUMRR11
                       where a.Allowed(beamType)
                       select a).FirstOrDefault();
            if (ret == null)
            {
                return 2;
            }
            return ret.FB;
        }

        private static double FrequencyUMRR11(int fb, SensorBeamTypes beamType)
        {
            var r = FBTabUMRR11(fb, beamType);
            // Gives the band midpoint rounded to two decimals. With a null row the lifted sum is
            // null and ?? yields 0. Example: FB 2 on the AntennaHighPower row gives (76.9 + 77.4)
            // / 2 = 77.15.
            return Math.Round((r?.Frequency + r?.MaxFrequency) / 2.0 ?? 0D, 2);
        }

        private static Tuple<double, double> MinMaxFrequencyUMRR11(int fb, SensorBeamTypes beamType)
        {
            var r = FBTabUMRR11(fb, beamType);
            // (0, 0) marks a missing row, since the table stores no zero frequencies.
            return r == null ? new Tuple<double, double>(0, 0) : new Tuple<double, double>(r.Frequency, r.MaxFrequency);
        }

        /// <summary>
        /// With a valid predef the table is bypassed: the result is 0 when FBList holds fb and -1
        /// otherwise. Exceptions there are swallowed and the table is used instead.
        /// </summary>
        private static int FI_UMRR11(int fb, SensorBeamTypes beamType, int sensorID, int FWConfigID = -1)
        {
            try
            {
                var rP = FWConfigPredefs.getValid(FWConfigID, beamType);
                if (rP != null) return rP.FBList.Contains(fb) ? 0 : -1;
            }
            catch { }
            var ret = FBTabUMRR11(fb, beamType);
            var rVal = ret?.FI ?? -1;
            // A missing row gives -1, and FI values above 10 are reported as 0. Example: the FI 12
            // rows at FB 0–2 return 0, while an FB 4 row returns 6.
            return rVal > 10 ? 0 : rVal;
        }

        /// <summary>
        /// Resolves the predef for the config ID, which may be null, and hands off to the predef
        /// overload.
        /// </summary>
        static bool isFullPowerAllowedUMRR11(string CC, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            return isFullPowerAllowedUMRR11(CC, beamType, FWConfigPredefs.getValid(FWConfigID, beamType));
        }

        static bool isFullPowerAllowedUMRR11(string CC, SensorBeamTypes beamType, FWConfigPredefs rP)
        {
            // The predef check and the country rules below both see the reference beam, not the
            // variant passed in.
            beamType = SensorBeamUtil.ReferenceBeamType(beamType);

            // The predef is queried with FB -1 and 20. If it refuses, no FB of this beam gets full
            // power, whatever the country rules say.
            if (rP != null && !rP.IsAllowed(beamType, CC, -1, 20)) return false;

            // Two arguments bind to the (string, SensorBeamTypes) overload, because C# prefers the
            // candidate that needs no default parameter over the int overload.
            return isFullPowerAllowedUMRR11(CC, beamType);
        }
        /// <summary>
        /// Country gate per reference beam. WF2 variants are refused only for CN, TW and ZH. WF1
        /// and WF1E variants are also refused for CA, US, BR and MX. Both 132 types pass for any
        /// code, and every other beam is refused. Example: ("us", WF1) becomes "US" and returns
        /// false; ("de", WF2) returns true. A null CC throws at ToUpper only on the WF1/WF2 paths.
        /// </summary>
        static bool isFullPowerAllowedUMRR11(string CC, SensorBeamTypes beamType)
        {
            switch (SensorBeamUtil.ReferenceBeamType(beamType))
            {
                case SensorBeamTypes.AntennaType44_HighPower_WF2:
                case SensorBeamTypes.AntennaType45_HighPower_WF2:

                case SensorBeamTypes.AntennaType44_HighPower_WF2ES:
                case SensorBeamTypes.AntennaType44_HighPower_WF2EN:

                case SensorBeamTypes.AntennaType45_HighPower_WF2ES:
                case SensorBeamTypes.AntennaType45_HighPower_WF2EN:
                    switch (CC.ToUpper())
                    {
                        case "CN":
                        case "TW":
                        case "ZH":
                            return false;
                    }
                    break;

                case SensorBeamTypes.AntennaType44_HighPower_WF1E:
                case SensorBeamTypes.AntennaType45_HighPower_WF1E:
                case SensorBeamTypes.AntennaType44_HighPower_WF1:
                case SensorBeamTypes.AntennaType45_HighPower_WF1:
                    switch (CC.ToUpper())
                    {
                        case "CA":
                        case "US": // fcc rules 
                        case "BR":
                        case "MX":
                        case "CN":
                        case "TW":
                        case "ZH":
                            return false;

                    }
                    break;

                case SensorBeamTypes.AntennaType132_W1:
                case SensorBeamTypes.AntennaType132_W0:
                    break;

                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns an empty list when the gate refuses. Otherwise it emits one item per permitted
        /// row and PRF index, all with DBM 20.
        /// </summary>
        static ICollection<UnitItem> getFullPowerFBUMRR11(string CC, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            List<UnitItem> rU = new List<UnitItem>();
            var rP = FWConfigPredefs.getValid(FWConfigID, beamType);

            if (isFullPowerAllowedUMRR11(CC, beamType, rP))
            {
                // With a predef, iteration follows FBList order, and each FB matches every table
                // row carrying that FB which passes all four checks. A repeated FB can therefore
                // add several rows.
                if (rP != null)
                {
                    foreach (int fb in rP.FBList)
                    {
                        foreach (FrequencyBandParameter param in _FBTabUMRR11)
                        {
                            if (fb == param.FB && rP.IsAllowedFullPower(beamType, CC, param.FB) && param.Allowed(beamType) && param.AllowedFullPower(CC))
                            {
                                // PRF takes the values 0..k-1. Example: k = 3 adds three items for
                                // this row, and k of 0 or less adds none.
                                int k = SensorBeamUtil.SensorBeamType2PRFCount(beamType);
                                for (int j = 0; j < k; j++)
                                {
                                    rU.Add(new UnitItem() { UnitType = UnitType.UMRR_11, DBM = 20, FB = param.FB, Type = beamType, PRF = j });
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (FrequencyBandParameter param in _FBTabUMRR11)
                    {
                        if (param.Allowed(beamType) && param.AllowedFullPower(CC))
                        {
                            int k = SensorBeamUtil.SensorBeamType2PRFCount(beamType);
                            for (int j = 0; j < k; j++)
                            {
                                rU.Add(new UnitItem() { UnitType = UnitType.UMRR_11, DBM = 20, FB = param.FB, Type = beamType, PRF = j });
                            }
                        }
                    }
                }
            }

            return rU;
        }

        /// <summary>
        /// Lists the items a beam may use at normal power in this country. Filtering follows
        /// getFullPowerFBUMRR11, but uses the normal-power Allowed(CC) and passes 0 to the predef
        /// where the full-power gate passes 20.
        /// </summary>
        static ICollection<UnitItem> getFBUMRR11(string CC, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            List<UnitItem> rU = new List<UnitItem>();
            // Every item gets the same DBM: 20 when getFrequencyBandRegion reports Band76GHz for
            // the beam, otherwise 13.
            var dBM = FrequencyBandRegion.Band76GHz == getFrequencyBandRegion(beamType) ? 20 : 13;

            var rP = FWConfigPredefs.getValid(FWConfigID, beamType);
            if (rP != null)
            {
                foreach (int fb in rP.FBList)
                {
                    foreach (FrequencyBandParameter param in _FBTabUMRR11)
                    {
                        if (fb == param.FB && rP.IsAllowed(beamType, CC, param.FB, 0) && param.Allowed(beamType) && param.Allowed(CC))
                        {
                            int k = SensorBeamUtil.SensorBeamType2PRFCount(beamType);
                            for (int j = 0; j < k; j++)
                            {
                                rU.Add(new UnitItem() { UnitType = UnitType.UMRR_11, DBM = dBM, FB = param.FB, Type = beamType, PRF = j });
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (FrequencyBandParameter param in _FBTabUMRR11)
                {
                    if (param.Allowed(beamType) && param.Allowed(CC))
                    {
                        int k = SensorBeamUtil.SensorBeamType2PRFCount(beamType);
                        for (int j = 0; j < k; j++)
                        {
                            rU.Add(new UnitItem() { UnitType = UnitType.UMRR_11, DBM = dBM, FB = param.FB, Type = beamType, PRF = j });
                        }
                    }
                }
            }

            return rU;
        }

        /// <summary>
        /// True when any row with this FB admits both the beam and the country, and the predef, if
        /// there is one, allows that row's FB. Rows are scanned in array order and the first match
        /// ends the loop.
        /// </summary>
        static bool AllowedUMRR11(int FB, string CC, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            var rP = FWConfigPredefs.getValid(FWConfigID, beamType);
            foreach (FrequencyBandParameter param in _FBTabUMRR11)
            {
                // Without a predef every row reaches the FB test; with one, rows whose FB it
                // refuses are skipped.
                if (rP == null || rP.IsAllowed(beamType, CC, param.FB, 0))
                {
                    if (FB == param.FB && param.Allowed(beamType) && param.Allowed(CC))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The beam/country gate runs first, so a refusal there returns false without scanning
        /// rows. The per-row checks then mirror AllowedUMRR11, using the full-power variants.
        /// </summary>
        static bool AllowedFullPowerUMRR11(int FB, string CC, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            var rP = FWConfigPredefs.getValid(FWConfigID, beamType);

            if (!isFullPowerAllowedUMRR11(CC, beamType, rP))
            {
                return false;
            }

            foreach (FrequencyBandParameter param in _FBTabUMRR11)
            {
                if (rP == null || rP.IsAllowedFullPower(beamType, CC, param.FB))
                {
                    if (FB == param.FB && param.Allowed(beamType) && param.AllowedFullPower(CC))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion


        #region MMIC 12 & 48

        /// <summary>
        /// Maps a _12 band number to a (WFMode, FShift) pair. FB 0–2 give mode 0 with shift fb+1;
        /// 3, 4, 8 and 9 get modes 1, 2, 4 and 5 with shift 0; 5 and 6 give mode 6 with shift fb-4;
        /// 7 gives (3, 3). Any other fb returns (0, 1), the same pair as FB 0. Example: fb 6 gives
        /// (6, 2).
        /// </summary>
        public static Tuple<uint, uint> FreqBand2WFModeFShift_12(int fb)
        {
            switch (fb)
            {
                case 0:
                case 1:
                case 2:
                    return new Tuple<uint, uint>(0, Convert.ToUInt32(fb + 1));
                case 3:
                    return new Tuple<uint, uint>(1, 0);
                case 4:
                    return new Tuple<uint, uint>(2, 0);
                case 5:
                case 6:
                    return new Tuple<uint, uint>(6, Convert.ToUInt32(fb - 4));
                case 7:
                    return new Tuple<uint, uint>(3, Convert.ToUInt32(fb - 4));
                case 8:
                    return new Tuple<uint, uint>(4, 0);
                case 9:
                    return new Tuple<uint, uint>(5, 0);
                default:
                    return new Tuple<uint, uint>(0, 1);
            }
        }

        /// <summary>
        /// Inverse of FreqBand2WFModeFShift_12: each pair that method produces maps back to its fb,
        /// for example (6, 1) to 5 and (3, 3) to 7. Pairs it never produces also resolve: (3, 0)
        /// gives 5, and any unmatched mode or shift ends at 0, which cannot be told apart from FB
        /// 0.
        /// </summary>
        public static int WFModeFShift2FreqBand_12(uint WFMode, uint FShift)
        {
            switch (WFMode)
            {
                case 0:
                    // FShift 0 is clamped by Math.Max to band 0 rather than -1. A shift above 3
                    // leaves the switch and returns 0.
                    if (FShift <= 3) return Math.Max(0, Convert.ToInt32(FShift) - 1);
                    break;
                case 1:
                    return 3;
                case 2:
                    return 4;
                case 3:
                    switch (FShift)
                    {
                        case 0:
                            return 5;
                        case 1:
                        case 2:
                        case 3:
                            return Convert.ToInt32(FShift) + 4;
                    }
                    break;
                case 4:
                    return 8;
                case 5:
                    return 9;
                case 6:
                    // FShift is not range-checked here: (6, 10) gives 14, and Convert.ToInt32
                    // throws OverflowException for any FShift above int.MaxValue.
                    return Convert.ToInt32(FShift) + 4;
            }

            return 0;
        }

        /// <summary>
        /// Groups 0–2 and 5–7 are mutually compatible. Every other ref, including 3, 4, 8 and 9,
        /// needs the same FB. Example: ref 1 and new 2 gives true; ref 4 and new 5 gives false.
        /// </summary>
        static bool IsCompatibleFrequencyBand_12(int newFB, int toRefFB)
        {
            switch (toRefFB)
            {
                case 0:
                case 1:
                case 2:
                    return newFB >= 0 && newFB <= 2;
                case 5:
                case 6:
                case 7:
                    return newFB >= 5 && newFB <= 7;
                case 9:
                default:
                    return newFB == toRefFB;
            }
        }

        /// <summary>
        /// A superset of IsCompatibleFrequencyBand_12: 0–3 and 4–9 form the two groups. Example:
        /// ref 3 and new 0 is exchangeable but not compatible, and ref 4 and new 9 is exchangeable.
        /// </summary>
        static bool IsExchangeableFrequencyBand_12(int newFB, int toRefFB)
        {
            switch (toRefFB)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    return newFB >= 0 && newFB <= 3;
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                    return newFB >= 4 && newFB <= 9;
                default:
                    return newFB == toRefFB;
            }
        }

        /// <summary>
        /// Like IsValidBeamType11, but against _beamTypes12.
        /// </summary>
        private static bool IsValidBeamType12(SensorBeamTypes beamType)
        {
            return (_beamTypes12.Contains(SensorBeamUtil.ReferenceBeamType(beamType)));
        }

        /// <summary>
        /// Same construction as getPossibleWFI11 over _FBTabUMRR12. Each FB appears there once, so
        /// a matching row adds one entry per FB.
        /// </summary>
        static Dictionary<int, List<SensorBeamTypes>> getPossibleWFI12(SensorBeamTypes beamType)
        {
            Dictionary<int, List<SensorBeamTypes>> rV = new Dictionary<int, List<SensorBeamTypes>>();

            if (IsValidBeamType12(beamType))
            {
                foreach (var x in _FBTabUMRR12)
                {
                    var bT = SensorBeamTypes.Unknown;
                    if (x.LimitForBeam == null || !x.LimitForBeam.Any<SensorBeamTypes>())
                    {
                        bT = beamType;
                    }
                    else
                    {
                        foreach (var b in x.LimitForBeam)
                        {
                            if (SensorBeamUtil.RFGenBeamType(beamType) == SensorBeamUtil.RFGenBeamType(b))
                            {
                                bT = b;
                                break;
                            }
                        }
                    }

                    if (bT != SensorBeamTypes.Unknown)
                    {
                        if (!rV.ContainsKey(x.FB))
                        {
                            rV[x.FB] = new List<SensorBeamTypes>();
                        }
                        rV[x.FB].Add(bT);
                    }
                }
            }
            return rV;
        }

        /// <summary>
        /// Returns the beam stored under wfi with the same RFGenBeamType, or the input unchanged
        /// when there is none.
        /// </summary>
        static SensorBeamTypes AdjustBeamType12(SensorBeamTypes beamType, int wfi)
        {
            Dictionary<int, List<SensorBeamTypes>> dict = getPossibleWFI12(beamType);
            if (dict.ContainsKey(wfi))
            {
                foreach (var bT in dict[wfi])
                {
                    if (SensorBeamUtil.RFGenBeamType(beamType) == SensorBeamUtil.RFGenBeamType(bT))
                    {
                        return bT;
                    }
                }
            }
            return beamType;
        }

        /// <summary>
        /// Unlike ForcesShapeChange_11 there is no ref-specific branching. Example: ref 5 and new 7
        /// are both in 5–7, so no change; ref 3 and new 0 forces a change even though the two are
        /// exchangeable.
        /// </summary>
        static bool ForcesShapeChange_12(int newFB, int toRefFB)
        {
            return !IsCompatibleFrequencyBand_12(newFB, toRefFB);
        }

        private static FrequencyBandParameter FBTabUMRR12(int fb, SensorBeamTypes beamType)
        {
            return (from a in _FBTabUMRR12
                    where a.FB == fb && a.Allowed(beamType)
                    select a).FirstOrDefault();
        }

        /// <summary>
        /// Same order of sources as DefFBUMRR11, but the fallback when no row admits the beam is 1
        /// instead of 2.
        /// </summary>
        private static int DefFBUMRR12(SensorBeamTypes beamType, int FWConfigID = -1)
        {
            try
            {
                if (FWConfigPredefs.IsValidConfig(FWConfigID, beamType))
                {
                    return FWConfigPredefs.getDef(FWConfigID, beamType).FBList[0];
                }
            }
            catch { }
            var ret = (from a in _FBTabUMRR12
                       where a.Allowed(beamType)
                       select a).FirstOrDefault();
            if (ret == null)
            {
                return 1;
            }
            return ret.FB;
        }

        /// <summary>
        /// Example: FB 9 on its nominal-mode row gives round((82.5 + 83.0) / 2, 2) = 82.75. A
        /// missing row gives 0.
        /// </summary>
        private static double FrequencyUMRR12(int fb, SensorBeamTypes beamType)
        {
            var r = FBTabUMRR12(fb, beamType);
            return Math.Round((r?.Frequency + r?.MaxFrequency) / 2.0 ?? 0D, 2);
        }

        private static Tuple<double, double> MinMaxFrequencyUMRR12(int fb, SensorBeamTypes beamType)
        {
            var r = FBTabUMRR12(fb, beamType);
            return r == null ? new Tuple<double, double>(0, 0) : new Tuple<double, double>(r.Frequency, r.MaxFrequency);
        }

        /// <summary>
        /// Same predef bypass as FI_UMRR11, but the table's FI is returned as is, with no folding
        /// of large values to 0.
        /// </summary>
        private static int FI_UMRR12(int fb, SensorBeamTypes beamType, int sensorID, int FWConfigID = -1)
        {
            try
            {
                var rP = FWConfigPredefs.getValid(FWConfigID, beamType);
                if (rP != null) return rP.FBList.Contains(fb) ? 0 : -1;
            }
            catch { }
            var r = FBTabUMRR12(fb, beamType);
            return r == null ? -1 : r.FI;
        }

        /// <summary>
        /// Checks in the same order as isFullPowerAllowedUMRR11: reference beam first, then the
        /// predef queried with FB -1 and 20, then the country rules.
        /// </summary>
        static bool isFullPowerAllowedUMRR12(string CC, SensorBeamTypes beamType, FWConfigPredefs rP)
        {
            beamType = SensorBeamUtil.ReferenceBeamType(beamType);

            if (rP != null && !rP.IsAllowed(beamType, CC, -1, 20)) return false;

            return isFullPowerAllowedUMRR12(CC, beamType);
        }

        /// <summary>
        /// 48_HighPower and 48lite_W0 are refused only for CN, TW and ZH. The W1, W2, W6, 48lite_W1
        /// and 49 types are also refused for CA, US, MX and BR. All other beams are refused,
        /// including the 44/45 types that _beamTypes12 lists. Example: ("mx", 48_HighPower) returns
        /// true; ("mx", 49_HighPower) returns false.
        /// </summary>
        static bool isFullPowerAllowedUMRR12(string CC, SensorBeamTypes beam)
        {
            switch (SensorBeamUtil.ReferenceBeamType(beam))
            {
                case SensorBeamTypes.AntennaType48_HighPower:
                case SensorBeamTypes.AntennaType48lite_HighPower_W0:
                    switch (CC.ToUpper())
                    {
                        case "CN":
                        case "TW":
                        case "ZH":
                            return false;
                    }
                    break;


                case SensorBeamTypes.AntennaType48_HighPower_W1:
                case SensorBeamTypes.AntennaType48_HighPower_W2:
                case SensorBeamTypes.AntennaType48_HighPower_W6:
                case SensorBeamTypes.AntennaType48lite_HighPower_W1:
                case SensorBeamTypes.AntennaType49_HighPower:
                    switch (CC.ToUpper())
                    {
                        case "CA":
                        case "US":   // FCC Rules 
                        case "MX":   // Mexico - here it does not seem to be needed
                        case "BR":   // Brasil - here it does not seem to be needed
                        case "CN":
                        case "TW":
                        case "ZH":
                            return false;
                    }
                    break;

                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Same structure as getFullPowerFBUMRR11, tagged UMRR_12. It returns an empty list when
        /// the gate refuses, otherwise DBM 20 items per permitted row and PRF index.
        /// </summary>
        static ICollection<UnitItem> getFullPowerFBUMRR12(string CC, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            List<UnitItem> rU = new List<UnitItem>();
            var rP = FWConfigPredefs.getValid(FWConfigID, beamType);

            if (isFullPowerAllowedUMRR12(CC, beamType, rP))
            {
                if (rP != null)
                {
                    foreach (int fb in rP.FBList)
                    {
                        foreach (FrequencyBandParameter param in _FBTabUMRR12)
                        {
                            if (fb == param.FB && rP.IsAllowedFullPower(beamType, CC, param.FB) && param.Allowed(beamType) && param.AllowedFullPower(CC))
                            {
                                int k = SensorBeamUtil.SensorBeamType2PRFCount(beamType);
                                for (int j = 0; j < k; j++)
                                {
                                    rU.Add(new UnitItem() { UnitType = UnitType.UMRR_12, DBM = 20, FB = param.FB, Type = beamType, PRF = j });
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (FrequencyBandParameter param in _FBTabUMRR12)
                    {
                        if (param.Allowed(beamType) && param.AllowedFullPower(CC))
                        {
                            int k = SensorBeamUtil.SensorBeamType2PRFCount(beamType);
                            for (int j = 0; j < k; j++)
                            {
                                rU.Add(new UnitItem() { UnitType = UnitType.UMRR_12, DBM = 20, FB = param.FB, Type = beamType, PRF = j });
                            }
                        }
                    }
                }
            }

            return rU;
        }

        /// <summary>
        /// Same structure as getFBUMRR11, tagged UMRR_12: DBM 20 for beams in Band76GHz and 13
        /// otherwise, with the predef queried using 0.
        /// </summary>
        static ICollection<UnitItem> getFBUMRR12(string CC, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            List<UnitItem> rU = new List<UnitItem>();
            var dBM = FrequencyBandRegion.Band76GHz == getFrequencyBandRegion(beamType) ? 20 : 13;

            var rP = FWConfigPredefs.getValid(FWConfigID, beamType);
            if (rP != null)
            {
                foreach (int fb in rP.FBList)
                {
                    foreach (FrequencyBandParameter param in _FBTabUMRR12)
                    {
                        if (fb == param.FB && rP.IsAllowed(beamType, CC, param.FB, 0) && param.Allowed(beamType) && param.Allowed(CC))
                        {
                            int k = SensorBeamUtil.SensorBeamType2PRFCount(beamType);
                            for (int j = 0; j < k; j++)
                            {
                                rU.Add(new UnitItem() { UnitType = UnitType.UMRR_12, DBM = dBM, FB = param.FB, Type = beamType, PRF = j });
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (FrequencyBandParameter param in _FBTabUMRR12)
                {
                    if (param.Allowed(beamType) && param.Allowed(CC))
                    {
                        int k = SensorBeamUtil.SensorBeamType2PRFCount(beamType);
                        for (int j = 0; j < k; j++)
                        {
                            rU.Add(new UnitItem() { UnitType = UnitType.UMRR_12, DBM = dBM, FB = param.FB, Type = beamType, PRF = j });
                        }
                    }
                }
            }

            return rU;
        }

        /// <summary>
        /// True when a row with this FB admits the beam and the country and passes any predef
        /// check. Without a predef only the row checks count.
        /// </summary>
        static bool AllowedUMRR12(int FB, string CC, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            var rP = FWConfigPredefs.getValid(FWConfigID, beamType);
            foreach (FrequencyBandParameter param in _FBTabUMRR12)
            {
                if (rP == null || rP.IsAllowed(beamType, CC, param.FB, 0))
                {
                    if (FB == param.FB && param.Allowed(beamType) && param.Allowed(CC))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The country gate comes first. After it, a row must pass the predef's full-power check
        /// when a predef exists, plus its own beam and full-power checks.
        /// </summary>
        static bool AllowedFullPowerUMRR12(int FB, string CC, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            var rP = FWConfigPredefs.getValid(FWConfigID, beamType);

            if (!isFullPowerAllowedUMRR12(CC, beamType, rP))
            {
                return false;
            }

            foreach (FrequencyBandParameter param in _FBTabUMRR12)
            {
                if (rP == null || rP.IsAllowedFullPower(beamType, CC, param.FB))
                {
                    if (FB == param.FB && param.Allowed(beamType) && param.AllowedFullPower(CC))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Only the config IDs 32 and 33 return true; every other ID, including -1, returns false.
        /// </summary>
        public static bool IsT48liteVersion(int FWConfigID)
        {
            if (FWConfigID == 32 || FWConfigID == 33)
            {
                return true;
            }
            return false;
        }

        #endregion
    }
}
