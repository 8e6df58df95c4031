/*
 * Works out radar frequency-band rules for several sensor models: defaults, validity, region
 * permission, candidate band lists and overlap pruning. Almost every public method switches on
 * UnitType (UMRR_11, UMRR_12, UMRR_9D, UMRR_A1, UMRR_A4, UMRR_A7) and hands off to a per-model
 * helper with the same suffix. Region checks share one pattern: a null or empty restriction list
 * becomes a single check with an empty region code, while a non-empty list passes only if every
 * entry passes. Band lists are first built with the empty region code and then filtered against
 * each restriction. The adjust methods prune a caller's candidate list in place, using
 * frequency-interval overlap, PRF and the mounting angle between two sensors.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartFrame
{
    public static partial class SensorFrequencyUtil
    {
        /// <summary>
        /// Maps the beam type to its reference beam type before dispatch, so variant beam types of
        /// one antenna share a single rule set. The UMRR_12 and UMRR_9D helpers take only the two
        /// band numbers. Unknown unit types return true.
        /// </summary>
        public static bool IsCompatibleFrequencyBand(UnitType type, SensorBeamTypes beamType, int newFB, int toRefFB)
        {
            // The per-model helpers take the new band first and then the reference band, which is
            // held here as oldFB.
            int oldFB = toRefFB;
            SensorBeamTypes refBeamType = SensorBeamUtil.ReferenceBeamType(beamType);
            switch (type)
            {
                case UnitType.UMRR_11:
                    return IsCompatibleFrequencyBand_11(refBeamType, newFB, oldFB);
                case UnitType.UMRR_12:
                    return IsCompatibleFrequencyBand_12(newFB, oldFB);
                case UnitType.UMRR_9D:
                    return IsCompatibleFrequencyBand_9D(newFB, oldFB);
                case UnitType.UMRR_A1:
                    return IsCompatibleFrequencyBand_A1(refBeamType, newFB, oldFB);
                case UnitType.UMRR_A4:
                    return IsCompatibleFrequencyBand_A4(refBeamType, newFB, oldFB);
                case UnitType.UMRR_A7:
                    return IsCompatibleFrequencyBand_A7(refBeamType, newFB, oldFB);
                default:
                    // new products will be compatible by default
                    return true;
            }
        }
        /// <summary>
        /// Uses the same reference-beam mapping and dispatch as IsCompatibleFrequencyBand, but
        /// calls the exchangeable-band helpers. Unknown unit types also return true here.
        /// </summary>
        public static bool IsExchangebleFrequencyBand(UnitType type, SensorBeamTypes beamType, int newFB, int toRefFB)
        {
            int oldFB = toRefFB;
            SensorBeamTypes refBeamType = SensorBeamUtil.ReferenceBeamType(beamType);
            switch (type)
            {
                case UnitType.UMRR_11:
                    return IsExchangeableFrequencyBand_11(refBeamType, newFB, oldFB);
                case UnitType.UMRR_12:
                    return IsExchangeableFrequencyBand_12(newFB, oldFB);
                case UnitType.UMRR_9D:
                    return IsExchangeableFrequencyBand_9D(newFB, oldFB);
                case UnitType.UMRR_A1:
                    return IsExchangeableFrequencyBand_A1(refBeamType, newFB, oldFB);
                case UnitType.UMRR_A4:
                    return IsExchangeableFrequencyBand_A4(refBeamType, newFB, oldFB);
                case UnitType.UMRR_A7:
                    return IsExchangeableFrequencyBand_A7(refBeamType, newFB, oldFB);
                default:
                    // new products will be compatible by default
                    return true;
            }
        }
        /// <summary>
        /// Runs in three steps: fill in a missing power, let the per-model helper replace the beam
        /// type for the given band, then apply power and software configuration through
        /// SensorBeamUtil.AdjustedBeamType.
        /// </summary>
        public static SensorBeamTypes AdjustBeamType(UnitType type, int power, int freqBand, SensorBeamTypes beamType, int swConfiguration)
        {
            if (power == 0)
            {
                // A power of 0 means none was given. It becomes 20 when beamType is already its
                // own reference type and 13 otherwise. For example, a variant whose reference type
                // differs from itself gets 13.
                power = (beamType == SensorBeamUtil.ReferenceBeamType(beamType)) ? 20 : 13;
            }
            // The per-model step runs only for volatile antenna types with a band of 0 or more. A
            // negative band, a non-volatile type or an unknown unit type keeps the beam type
            // passed in.
            if (SensorBeamUtil.VolatileAntennaType(beamType) && (freqBand >= 0))
            {
                switch (type)
                {
                    case UnitType.UMRR_11:
                        beamType = AdjustBeamType11(beamType, freqBand);
                        break;
                    case UnitType.UMRR_12:
                        beamType = AdjustBeamType12(beamType, freqBand);
                        break;
                    case UnitType.UMRR_9D:
                        beamType = AdjustBeamType9D(beamType, freqBand);
                        break;
                    case UnitType.UMRR_A1:
                        beamType = AdjustBeamTypeA1(beamType, freqBand);
                        break;
                    case UnitType.UMRR_A4:
                        beamType = AdjustBeamTypeA4(beamType, freqBand);
                        break;
                    case UnitType.UMRR_A7:
                        beamType = AdjustBeamTypeA7(beamType, freqBand);
                        break;
                    default:
                        break;
                }
            }
            // Every path reaches this call, so power and swConfiguration are applied even when no
            // per-model step changed the beam type.
            return SensorBeamUtil.AdjustedBeamType(beamType, power, swConfiguration);
        }
        /// <summary>
        /// Follows the same reference-beam dispatch as the two checks above. The default here is
        /// false, so an unknown unit type never forces a shape change.
        /// </summary>
        public static bool ForcesShapeChange(UnitType type, SensorBeamTypes beamType, int newFB, int toRefFB)
        {
            int oldFB = toRefFB;
            SensorBeamTypes refBeamType = SensorBeamUtil.ReferenceBeamType(beamType);
            switch (type)
            {
                case UnitType.UMRR_11:
                    return ForcesShapeChange_11(refBeamType, newFB, oldFB);
                case UnitType.UMRR_12:
                    return ForcesShapeChange_12(newFB, oldFB);
                case UnitType.UMRR_9D:
                    return ForcesShapeChange_9D(newFB, oldFB);
                case UnitType.UMRR_A1:
                    return ForcesShapeChange_A1(refBeamType, newFB, oldFB);
                case UnitType.UMRR_A4:
                    return ForcesShapeChange_A4(refBeamType, newFB, oldFB);
                case UnitType.UMRR_A7:
                    return ForcesShapeChange_A7(refBeamType, newFB, oldFB);
                default:
                    // new products will be compatible by default
                    return false;
            }
        }
        #region frameworks parameter
        /// <summary>
        /// Groups on FrequencySettingsRefType(beamType), not on the raw beam type. For the
        /// high-power group, a positive FWConfigID reads the first DBM entry of that framework's
        /// predefined settings, and a zero or negative ID (the -1 default) gives 13.
        /// AntennaType42_20 gives 13 and every other type gives 20.
        /// </summary>
        public static int getDefDBM(SensorBeamTypes beamType, int FWConfigID)
        {
            switch (SensorFrequencyUtil.FrequencySettingsRefType(beamType))
            {
                case SensorBeamTypes.AntennaType44_HighPower_WF1:
                case SensorBeamTypes.AntennaType45_HighPower_WF1:
                case SensorBeamTypes.AntennaType44_HighPower_WF2:
                case SensorBeamTypes.AntennaType45_HighPower_WF2:
                case SensorBeamTypes.AntennaType48_HighPower:
                case SensorBeamTypes.AntennaType48_HighPower_W1:
                case SensorBeamTypes.AntennaType48_HighPower_W2:
                case SensorBeamTypes.AntennaType48_HighPower_W6:
                case SensorBeamTypes.AntennaType48lite_HighPower_W0:
                case SensorBeamTypes.AntennaType48lite_HighPower_W1:
                case SensorBeamTypes.AntennaType44_HighPower_WF2ES:
                case SensorBeamTypes.AntennaType44_HighPower_WF2EN:
                case SensorBeamTypes.AntennaType45_HighPower_WF2ES:
                case SensorBeamTypes.AntennaType45_HighPower_WF2EN:
                case SensorBeamTypes.AntennaType44_HighPower_WF1E:
                case SensorBeamTypes.AntennaType45_HighPower_WF1E:                
                case SensorBeamTypes.AntennaType49_HighPower:
                    if (0 < FWConfigID)
                    {
                        // If getDef finds no definition for this ID and beam type, the
                        // null-conditional chain falls through to 13. When a definition exists,
                        // only the first entry of its DBMList is used.
                        return SensorFrequencyUtil.FWConfigPredefs.getDef(FWConfigID, beamType)?.DBMList[0] ?? 13;
                    }
                    else
                    {
                        return 13;
                    }
                case SensorBeamTypes.AntennaType42_20:
                    return 13;
                default:
                    return 20;
            }
        }
        /// <summary>
        /// Copies s through the UnitItem copy constructor and overwrites only DBM, PRF and FB with
        /// defaults. PRF is reset to 0. DBM and FB depend on the beam type (s.Type) and on
        /// FWConfigID.
        /// </summary>
        public static UnitItem getDefParameter(UnitItem s, List<string> regionRestrictions, int FWConfigID = -1)
        {
            UnitItem item = new UnitItem(s);
            item.DBM = getDefDBM(s.Type, FWConfigID);
            item.PRF = 0;
            item.FB = DefFB(s, FWConfigID);
            return item;
        }
        /// <summary>
        /// Sensors in the UMRR_RR family use the band number itself as the waveform. Every other
        /// family gets -1.
        /// </summary>
        public static int getWaveForm(UnitType type, SensorBeamTypes beamType, int fb)
        {
            if (!Unit.IsFamilyUMRR_RR(type))
            {
                return -1;
            }
            return fb;
        }
        /// <summary>
        /// Returns true at the first list entry with the same unit type, the same
        /// frequency-settings reference type, equal FB and PRF, and a DBM at least as high as
        /// s.DBM. For example, an entry with DBM 20 admits s at 13 but not at 25. An empty
        /// collection gives false.
        /// </summary>
        public static bool FrequencyParameterAllowed(ICollection<UnitItem> ParList, UnitItem s)
        {
            foreach (UnitItem item in ParList)
            {
                if (
                    item.UnitType == s.UnitType &&
                    FrequencySettingsRefType(item.Type) == FrequencySettingsRefType(s.Type) &&
                    s.DBM <= item.DBM &&
                    item.FB == s.FB &&
                    item.PRF == s.PRF
                    )
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
        #region frequency
        /// <summary>
        /// Takes only the unit type from item. The beam type used is the beamType argument, not
        /// item.Type.
        /// </summary>
        public static double Frequency(int FB, SensorBeamTypes beamType, UnitItem item)
        {
            return Frequency(FB, beamType, item.UnitType);
        }
        /// <summary>
        /// Unknown unit types give a frequency of 0.
        /// </summary>
        public static double Frequency(int FB, SensorBeamTypes beamType, UnitType uType)
        {
            switch (uType)
            {
                case UnitType.UMRR_11:
                    return FrequencyUMRR11(FB, beamType);
                case UnitType.UMRR_12:
                    return FrequencyUMRR12(FB, beamType);
                case UnitType.UMRR_9D:
                    return FrequencyUMRR9D(FB, beamType);
                case UnitType.UMRR_A1:
                    return FrequencyUMRRA1(FB, beamType);
                case UnitType.UMRR_A4:
                    return FrequencyUMRRA4(FB, beamType);
                case UnitType.UMRR_A7:
                    return FrequencyUMRRA7(FB, beamType);
                default:
                    return 0;
            }
        }
        /// <summary>
        /// Reads the band from item.FB, the beam type from item.Type and the model from
        /// item.UnitType.
        /// </summary>
        public static Tuple<double, double> MinMaxFrequency(UnitItem item)
        {
            return MinMaxFrequency(item.FB, item.Type, item.UnitType);
        }
        /// <summary>
        /// Item1 is the lower bound and Item2 the upper bound, which is how Overlapped reads them.
        /// Unknown unit types get the narrow interval (0.0, 0.0001). Two such items therefore count
        /// as overlapping, since 0.0 &lt; 0.0001 holds in both directions.
        /// </summary>
        public static Tuple<double, double> MinMaxFrequency(int FB, SensorBeamTypes beamType, UnitType uType)
        {
            switch (uType)
            {
                case UnitType.UMRR_11:
                    return MinMaxFrequencyUMRR11(FB, beamType);
                case UnitType.UMRR_12:
                    return MinMaxFrequencyUMRR12(FB, beamType);
                case UnitType.UMRR_9D:
                    return MinMaxFrequencyUMRR9D(FB, beamType);
                case UnitType.UMRR_A1:
                    return MinMaxFrequencyUMRRA1(FB, beamType);
                case UnitType.UMRR_A4:
                    return MinMaxFrequencyUMRRA4(FB, beamType);
                case UnitType.UMRR_A7:
                    return MinMaxFrequencyUMRRA7(FB, beamType);
                default:
                    return new Tuple<double, double>(0.0, 0.0001);
            }
        }
        #endregion
        #region DefFB
        public static int DefFB(UnitItem item, int FWConfigID = -1)
        {
            return DefFB(item.UnitType, item.Type, FWConfigID);
        }
        /// <summary>
        /// An FWConfigID of -1 (the default) is passed through unchanged to the per-model helper.
        /// Unknown unit types get band 2.
        /// </summary>
        public static int DefFB(UnitType uType, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            switch (uType)
            {
                case UnitType.UMRR_11:
                    return DefFBUMRR11(beamType, FWConfigID);
                case UnitType.UMRR_12:
                    return DefFBUMRR12(beamType, FWConfigID);
                case UnitType.UMRR_9D:
                    return DefFBUMRR9D(beamType, FWConfigID);
                case UnitType.UMRR_A1:
                    return DefFBUMRRA1(beamType, FWConfigID);
                case UnitType.UMRR_A4:
                    return DefFBUMRRA4(beamType, FWConfigID);
                case UnitType.UMRR_A7:
                    return DefFBUMRRA7(beamType, FWConfigID);
                default:
                    return 2;
            }
        }

        #endregion DefFB
        #region valid Frequency
        /// <summary>
        /// All three overloads end in FI. A band is valid exactly when its frequency index is 0 or
        /// more, so unknown unit types, whose FI is -1, are never valid.
        /// </summary>
        public static bool ValidFrequence(UnitItem item, int ID, int FWConfigID = -1)
        {
            return ValidFrequence(item.FB, item.UnitType, item.Type, ID, FWConfigID);
        }
        public static bool ValidFrequence(int FB, UnitItem item, int ID, int FWConfigID = -1)
        {
            return ValidFrequence(FB, item.UnitType, item.Type, ID, FWConfigID);
        }
        public static bool ValidFrequence(int FB, UnitType uType, SensorBeamTypes beamType, int ID, int FWConfigID = -1)
        {
            return 0 <= FI(FB, uType, beamType, ID, FWConfigID);
        }
        #endregion valid Frequency
        #region allowed and restrictions
        /// <summary>
        /// Checks the frequency index first. Only a valid band goes on to the region check, and
        /// item.isHighPower selects between the ordinary rules and the full-power rules.
        /// </summary>
        public static bool ValidFrequencySettings(UnitItem item, List<string> regionRestrictions, int ID, int FWConfigID = -1)
        {
            if (!ValidFrequence(item, ID, FWConfigID))
            {
                return false;
            }
            if (!item.isHighPower)
            {
                return Allowed(item, regionRestrictions, FWConfigID);
            }
            else
            {
                return AllowedFullPower(item, regionRestrictions, FWConfigID);
            }
        }

        public static bool Allowed(UnitItem item, List<string> regionRestrictions, int FWConfigID = -1)
        {
            return Allowed(item.FB, regionRestrictions, item, FWConfigID);
        }
        /// <summary>
        /// A null or empty list is checked once with an empty region code. Otherwise each
        /// restriction must pass on its own, and the loop stops at the first failure. For example,
        /// with two restrictions where the second rejects FB, the result is false.
        /// </summary>
        public static bool Allowed(int FB, List<string> regionRestrictions, UnitItem item, int FWConfigID = -1)
        {
            if (regionRestrictions == null || regionRestrictions.Count == 0)
            {
                return Allowed(FB, string.Empty, item, FWConfigID);
            }
            foreach (string restriction in regionRestrictions)
            {
                if (!Allowed(FB, restriction, item, FWConfigID))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Applies the same all-must-pass rule as the item-based overload, but takes the unit type
        /// and beam type directly.
        /// </summary>
        private static bool Allowed(int FB, List<string> regionRestrictions, UnitType uType, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            if (regionRestrictions == null || regionRestrictions.Count == 0)
            {
                return Allowed(FB, string.Empty, uType, beamType, FWConfigID);
            }
            foreach (string restriction in regionRestrictions)
            {
                if (!Allowed(FB, restriction, uType, beamType, FWConfigID))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool Allowed(int FB, string CC, UnitItem item, int FWConfigID = -1)
        {
            return Allowed(FB, CC, item.UnitType, item.Type, FWConfigID);
        }
        /// <summary>
        /// Unknown unit types are rejected for every region, unlike the compatibility checks, which
        /// accept them.
        /// </summary>
        private static bool Allowed(int FB, string CC, UnitType uType, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            switch (uType)
            {
                case UnitType.UMRR_11:
                    return AllowedUMRR11(FB, CC, beamType, FWConfigID);
                case UnitType.UMRR_12:
                    return AllowedUMRR12(FB, CC, beamType, FWConfigID);
                case UnitType.UMRR_9D:
                    return AllowedUMRR9D(FB, CC, beamType, FWConfigID);
                case UnitType.UMRR_A1:
                    return AllowedUMRRA1(FB, CC, beamType, FWConfigID);
                case UnitType.UMRR_A4:
                    return AllowedUMRRA4(FB, CC, beamType, FWConfigID);
                case UnitType.UMRR_A7:
                    return AllowedUMRRA7(FB, CC, beamType, FWConfigID);
                default:
                    return false;
            }
        }
        #endregion allowd and resctrictions
        #region AllowedFullPower
        public static bool AllowedFullPower(UnitItem item, List<string> regionRestrictions, int FWConfigID = -1)
        {
            return AllowedFullPower(item.FB, regionRestrictions, item, FWConfigID);
        }
        /// <summary>
        /// Follows the same empty-list and all-must-pass rules as Allowed, but against each model's
        /// full-power tables.
        /// </summary>
        public static bool AllowedFullPower(int FB, List<string> regionRestrictions, UnitItem item, int FWConfigID = -1)
        {
            if (regionRestrictions == null || regionRestrictions.Count == 0)
            {
                return AllowedFullPower(FB, string.Empty, item, FWConfigID);
            }
            foreach (string restriction in regionRestrictions)
            {
                if (!AllowedFullPower(FB, restriction, item, FWConfigID))
                {
                    return false;
                }
            }
            return true;
        }
        private static bool AllowedFullPower(int FB, List<string> regionRestrictions, UnitType uType, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            if (regionRestrictions == null || regionRestrictions.Count == 0)
            {
                return AllowedFullPower(FB, string.Empty, uType, beamType, FWConfigID);
            }
            foreach (string restriction in regionRestrictions)
            {
                if (!AllowedFullPower(FB, restriction, uType, beamType, FWConfigID))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool AllowedFullPower(int FB, string CC, UnitItem item, int FWConfigID = -1)
        {
            return AllowedFullPower(FB, CC, item.UnitType, item.Type, FWConfigID);
        }
        /// <summary>
        /// Unknown unit types are never allowed full power.
        /// </summary>
        private static bool AllowedFullPower(int FB, string CC, UnitType uType, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            switch (uType)
            {
                case UnitType.UMRR_11:
                    return AllowedFullPowerUMRR11(FB, CC, beamType, FWConfigID);
                case UnitType.UMRR_12:
                    return AllowedFullPowerUMRR12(FB, CC, beamType, FWConfigID);
                case UnitType.UMRR_9D:
                    return AllowedFullPowerUMRR9D(FB, CC, beamType, FWConfigID);
                case UnitType.UMRR_A1:
                    return AllowedFullPowerUMRRA1(FB, CC, beamType, FWConfigID);
                case UnitType.UMRR_A4:
                    return AllowedFullPowerUMRRA4(FB, CC, beamType, FWConfigID);
                case UnitType.UMRR_A7:
                    return AllowedFullPowerUMRRA7(FB, CC, beamType, FWConfigID);
                default:
                    return false;
            }
        }
        #endregion allowedFullPower
        #region AllowedLowPower
        public static bool AllowedLowPower(UnitItem item, List<string> regionRestrictions, int FWConfigID = -1)
        {
            return AllowedLowPower(item.FB, regionRestrictions, item, FWConfigID);
        }
        /// <summary>
        /// Follows the same empty-list and all-must-pass rules, ending in the single-region check
        /// below.
        /// </summary>
        public static bool AllowedLowPower(int FB, List<string> regionRestrictions, UnitItem item, int FWConfigID = -1)
        {
            if (regionRestrictions == null || regionRestrictions.Count == 0)
            {
                return AllowedLowPower(FB, string.Empty, item, FWConfigID);
            }
            foreach (string restriction in regionRestrictions)
            {
                if (!AllowedLowPower(FB, restriction, item, FWConfigID))
                {
                    return false;
                }
            }
            return true;
        }
        private static bool AllowedLowPower(int FB, List<string> regionRestrictions, UnitType uType, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            if (regionRestrictions == null || regionRestrictions.Count == 0)
            {
                return AllowedLowPower(FB, string.Empty, uType, beamType, FWConfigID);
            }
            foreach (string restriction in regionRestrictions)
            {
                if (!AllowedLowPower(FB, restriction, uType, beamType, FWConfigID))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool AllowedLowPower(int FB, string CC, UnitItem item, int FWConfigID = -1)
        {
            return AllowedLowPower(FB, CC, item.UnitType, item.Type, FWConfigID);
        }
        /// <summary>
        /// A beam type whose frequency band region counts as high-power is rejected for every
        /// region code. Any other beam type falls back to the ordinary Allowed rules.
        /// </summary>
        private static bool AllowedLowPower(int FB, string CC, UnitType uType, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            return !IsHighPowerFrequencyBand(SensorFrequencyUtil.getFrequencyBandRegion(beamType)) && Allowed(FB, CC, uType, beamType, FWConfigID);
        }
        #endregion AllowedLowPower
        #region getFreqs
        /// <summary>
        /// With restrictions, the method builds the unrestricted full-power list and then keeps
        /// each entry whose FB passes AllowedFullPower for all restrictions. Each check uses the
        /// unit type and beam type of item, not those of the candidate entry. Without restrictions,
        /// the per-model helper's collection is returned as it is.
        /// </summary>
        public static ICollection<UnitItem> getFBFullPower(List<string> restrictions, UnitItem item, int FWConfigID = -1)
        {
            if (restrictions == null || restrictions.Count == 0)
            {
                return getFBFullPower(string.Empty, item, FWConfigID);
            }
            List<UnitItem> frequs = new List<UnitItem>();
            // Building the list with the empty region code first and filtering afterwards means
            // one candidate set is tested against every restriction.
            foreach (UnitItem fitem in getFBFullPower(string.Empty, item, FWConfigID))
            {
                if (AllowedFullPower(fitem.FB, restrictions, item, FWConfigID))
                {
                    frequs.Add(fitem);
                }
            }
            return frequs;
        }
        private static ICollection<UnitItem> getFBFullPower(string CC, UnitItem item, int FWConfigID = -1)
        {
            return getFBFullPower(CC, item.UnitType, item.Type, FWConfigID);
        }
        private static ICollection<UnitItem> getFBFullPower(string CC, UnitType uType, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            switch (uType)
            {
                case UnitType.UMRR_11:
                    return getFullPowerFBUMRR11(CC, beamType, FWConfigID);
                case UnitType.UMRR_12:
                    return getFullPowerFBUMRR12(CC, beamType, FWConfigID);
                case UnitType.UMRR_9D:
                    return getFullPowerFBUMRR9D(CC, beamType, FWConfigID);
                case UnitType.UMRR_A1:
                    return getFullPowerFBUMRRA1(CC, beamType, FWConfigID);
                case UnitType.UMRR_A4:
                    return getFullPowerFBUMRRA4(CC, beamType, FWConfigID);
                case UnitType.UMRR_A7:
                    return getFullPowerFBUMRRA7(CC, beamType, FWConfigID);
                default:
                    return new List<UnitItem>();
            }
        }
        /// <summary>
        /// Follows the same build-then-filter pattern as getFBFullPower, but the filter is
        /// AllowedLowPower.
        /// </summary>
        public static ICollection<UnitItem> getFBLowPower(List<string> restrictions, UnitItem item, int FWConfigID = -1)
        {
            if (restrictions == null || restrictions.Count == 0)
            {
                return getFBLowPower(string.Empty, item, FWConfigID);
            }
            List<UnitItem> frequs = new List<UnitItem>();
            foreach (UnitItem fitem in getFBLowPower(string.Empty, item, FWConfigID))
            {
                if (AllowedLowPower(fitem.FB, restrictions, item, FWConfigID))
                {
                    frequs.Add(fitem);
                }
            }
            return frequs;
        }
        private static ICollection<UnitItem> getFBLowPower(string CC, UnitItem item, int FWConfigID = -1)
        {
            return getFBLowPower(CC, item.UnitType, item.Type, FWConfigID);
        }
        private static ICollection<UnitItem> getFBLowPower(string CC, UnitType uType, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            // Compares the raw beam type, not a reference type, against the high-power antenna
            // types listed here and AntennaType157_W0. Any match gives an empty list.
            bool lowPower = SensorBeamTypes.AntennaType44_HighPower_WF2 != beamType &&
                SensorBeamTypes.AntennaType45_HighPower_WF2 != beamType &&
                SensorBeamTypes.AntennaType48_HighPower != beamType &&
                SensorBeamTypes.AntennaType48_HighPower_W1 != beamType &&
                SensorBeamTypes.AntennaType48_HighPower_W2 != beamType &&
                SensorBeamTypes.AntennaType44_HighPower_WF2ES != beamType &&
                SensorBeamTypes.AntennaType44_HighPower_WF2EN != beamType &&
                SensorBeamTypes.AntennaType45_HighPower_WF2ES != beamType &&
                SensorBeamTypes.AntennaType45_HighPower_WF2EN != beamType &&
                SensorBeamTypes.AntennaType44_HighPower_WF1E != beamType &&
                SensorBeamTypes.AntennaType45_HighPower_WF1E != beamType &&
                SensorBeamTypes.AntennaType48_HighPower_W6 != beamType &&
                SensorBeamTypes.AntennaType48lite_HighPower_W0 != beamType &&
                SensorBeamTypes.AntennaType48lite_HighPower_W1 != beamType &&
                SensorBeamTypes.AntennaType49_HighPower != beamType &&
                SensorBeamTypes.AntennaType44_HighPower_WF1 != beamType &&
                SensorBeamTypes.AntennaType45_HighPower_WF1 != beamType &&
                SensorBeamTypes.AntennaType157_W0 != beamType;
            // Low-power candidates are the general band list from getFB, so they are filtered by
            // the ordinary region rules.
            return lowPower ? getFB(CC, uType, beamType, FWConfigID) : new List<UnitItem>();
        }

        /// <summary>
        /// Builds the unrestricted list and then keeps the entries whose FB passes Allowed for
        /// every restriction, checked against item's unit type and beam type.
        /// </summary>
        public static ICollection<UnitItem> getFB(List<string> restrictions, UnitItem item, int FWConfigID = -1)
        {
            if (restrictions == null || restrictions.Count == 0)
            {
                return getFB(string.Empty, item, FWConfigID);
            }
            List<UnitItem> frequs = new List<UnitItem>();
            foreach (UnitItem fitem in getFB(string.Empty, item, FWConfigID))
            {
                if (Allowed(fitem.FB, restrictions, item, FWConfigID))
                {
                    frequs.Add(fitem);
                }
            }
            return frequs;
        }
        private static ICollection<UnitItem> getFB(string CC, UnitItem item, int FWConfigID = -1)
        {
            return getFB(CC, item.UnitType, item.Type, FWConfigID);
        }
        private static ICollection<UnitItem> getFB(string CC, UnitType uType, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            switch (uType)
            {
                case UnitType.UMRR_11:
                    return getFBUMRR11(CC, beamType, FWConfigID);
                case UnitType.UMRR_12:
                    return getFBUMRR12(CC, beamType, FWConfigID);
                case UnitType.UMRR_9D:
                    return getFBUMRR9D(CC, beamType, FWConfigID);
                case UnitType.UMRR_A1:
                    return getFBUMRRA1(CC, beamType, FWConfigID);
                case UnitType.UMRR_A4:
                    return getFBUMRRA4(CC, beamType, FWConfigID);
                case UnitType.UMRR_A7:
                    return getFBUMRRA7(CC, beamType, FWConfigID);
                default:
                    return new List<UnitItem>();
            }
        }
        #endregion
        /// <summary>
        /// An angle counts as facing when its absolute value is below 40 or above 140. For example,
        /// -150 is facing and 90 is not. The bounds 40 and 140 are not facing, and null is never
        /// facing.
        /// </summary>
        public static bool IsFacingAngle(double? angle)
        {
            if (!angle.HasValue)
            {
                return false;
            }
            return (Math.Abs(angle.Value) < 40) ||
                (Math.Abs(angle.Value) > 140);
        }
        /// <summary>
        /// Covers only angles that IsFacingAngle rejects and whose absolute value is below 55 or
        /// above 125, giving the bands 40 to 55 and 125 to 140. For example, 40 and 50 count and 60
        /// does not. Null gives false.
        /// </summary>
        public static bool IsRoughlyFacingAngle(double? angle)
        {
            if (!angle.HasValue || IsFacingAngle(angle))
            {
                return false;
            }
            return (Math.Abs(angle.Value) < 55) ||
                (Math.Abs(angle.Value) > 125);
        }
        #region adjust
        /// <summary>
        /// Changes fbs in place and returns early, without changes, on an empty list, a null item,
        /// a null angle or different frequency band regions for the two items. Pruning then runs in
        /// three steps whose order matters. The last step sees only entries that survived overlap
        /// removal.
        /// </summary>
        public static void adjustFBListForOptimal(List<UnitItem> fbs, UnitItem forItem, UnitItem refItem, double? angle)
        {
            if (fbs == null || fbs.Count == 0)
            {
                return;
            }
            if (forItem == null || refItem == null)
            {
                return;
            }
            if (!angle.HasValue)
            {
                return;
            }
            if (SensorFrequencyUtil.getFrequencyBandRegion(forItem.Type) != SensorFrequencyUtil.getFrequencyBandRegion(refItem.Type))
            {
                return;
            }
            if (forItem.UnitType == refItem.UnitType)
            {
                // For two sensors of the same model, any candidate with exactly the reference
                // sensor's FB and PRF is dropped, whether or not the intervals are compared later.
                fbs.RemoveAll(t => t.FB == refItem.FB && t.PRF == refItem.PRF);
            }
            bool isFacing = IsFacingAngle(angle);
            // An overlapping candidate is removed when it shares the reference PRF, when the
            // sensors face each other, or when the models differ. For example, at 90 degrees, with
            // the same model and a different PRF, an overlapping candidate is kept; at 10 degrees
            // it is removed.
            fbs.RemoveAll(t => (t.PRF == refItem.PRF || isFacing || refItem.UnitType != forItem.UnitType) && Overlapped(refItem, t));
            // Candidates that share the reference PRF are dropped only when at least one candidate
            // with a different PRF remains. If every remaining candidate shares the reference PRF,
            // the list keeps them.
            if (fbs.Where(t => t.PRF != refItem.PRF).ToList().Any())
            {
                fbs.RemoveAll(t => t.PRF == refItem.PRF);
            }
        }
        /// <summary>
        /// Uses the same guards and the same exact-match removal as adjustFBListForOptimal. It
        /// never prefers a different PRF, so same-PRF candidates that don't overlap stay in the
        /// list.
        /// </summary>
        public static void adjustFBListForGood(List<UnitItem> fbs, UnitItem forItem, UnitItem refItem, double? angle)
        {
            if (fbs == null || fbs.Count == 0)
            {
                return;
            }
            if (forItem == null || refItem == null)
            {
                return;
            }
            if (!angle.HasValue)
            {
                return;
            }
            if (SensorFrequencyUtil.getFrequencyBandRegion(forItem.Type) != SensorFrequencyUtil.getFrequencyBandRegion(refItem.Type))
            {
                return;
            }
            if (forItem.UnitType == refItem.UnitType)
            {
                fbs.RemoveAll(t => t.FB == refItem.FB && t.PRF == refItem.PRF);
            }
            bool isFacing = IsFacingAngle(angle);
            // Unlike the optimal variant, a difference in model is not part of this condition.
            // That case is handled by compareInterference below.
            fbs.RemoveAll(t => (t.PRF == refItem.PRF || isFacing) &&
                    Overlapped(refItem, t));
            fbs.RemoveAll(t => compareInterference(t, forItem, refItem));
        }
        /// <summary>
        /// Returns true, meaning remove, only for a candidate that overlaps refItem and either
        /// shares its PRF or belongs to a different model than forItem. For example, an overlapping
        /// candidate with a different PRF and the same model is kept. A candidate that doesn't
        /// overlap is always kept.
        /// </summary>
        private static bool compareInterference(UnitItem t, UnitItem forItem, UnitItem refItem)
        {
            if (!Overlapped(refItem, t))
            {
                return false;
            }
            if (t.PRF == refItem.PRF)
            {
                return true;
            }
            if (refItem.UnitType == forItem.UnitType)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Applies only when s is in the UMRR_RR family, and leaves the list untouched for other
        /// families. An overlapping candidate is removed when its model differs from s or when it
        /// shares the PRF of s.
        /// </summary>
        public static void adjustFBListForFreeFB(List<UnitItem> fbs, UnitItem s)
        {
            if (fbs == null || fbs.Count == 0 || s == null)
            {
                return;
            }
            if (Unit.IsFamilyUMRR_RR(s.UnitType))
            {
                fbs.RemoveAll(t => (t.UnitType != s.UnitType || t.PRF == s.PRF) && Overlapped(s, t));
            }
        }

        #endregion
        #region FreqenceIndex
        /// <summary>
        /// Returns the per-model frequency index for the band. Unknown unit types get -1, which
        /// ValidFrequence treats as invalid.
        /// </summary>
        public static int FI(int FB, UnitType uType, SensorBeamTypes beamType, int SensorID, int FWConfigID = -1)
        {
            switch (uType)
            {
                case UnitType.UMRR_11:
                    return FI_UMRR11(FB, beamType, SensorID, FWConfigID);
                case UnitType.UMRR_12:
                    return FI_UMRR12(FB, beamType, SensorID, FWConfigID);
                case UnitType.UMRR_9D:
                    return FI_UMRR9D(FB, beamType, SensorID, FWConfigID);
                case UnitType.UMRR_A1:
                    return FI_UMRRA1(FB, beamType, SensorID, FWConfigID);
                case UnitType.UMRR_A4:
                    return FI_UMRRA4(FB, beamType, SensorID, FWConfigID);
                case UnitType.UMRR_A7:
                    return FI_UMRRA7(FB, beamType, SensorID, FWConfigID);
                default:
                    return -1;
            }
        }
        #endregion
        #region Overlapp
        /// <summary>
        /// Uses strict comparisons, so intervals that only touch at an endpoint don't overlap. For
        /// example, (1.0, 2.0) and (2.0, 3.0) give 1.0 &lt; 3.0 true but 2.0 &lt; 2.0 false, so the
        /// result is false.
        /// </summary>
        public static bool Overlapped(Tuple<double, double> f1, Tuple<double, double> f2)
        {
            return (f1.Item1 < f2.Item2) && (f2.Item1 < f1.Item2);
        }
        /// <summary>
        /// Each item's interval comes from its own FB, beam type and unit type through
        /// MinMaxFrequency. An unknown unit type therefore gets the small default interval near 0.
        /// </summary>
        public static bool Overlapped(UnitItem unit, UnitItem refUnit)
        {
            return Overlapped(MinMaxFrequency(unit), MinMaxFrequency(refUnit));
        }
        #endregion
    }
}
