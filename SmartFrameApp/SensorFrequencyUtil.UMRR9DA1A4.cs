/*
 * Answers frequency-band questions for three sensor families, UMRR_9D, UMRR_A1 and UMRR_A4, each
 * from its own static band table (_FBTabUMRR9D, _FBTabUMRRA1, _FBTabUMRRA4) and its own set of
 * valid beam types. The methods answer several kinds of question: which bands may be swapped or
 * kept without a shape change, the default band, centre and min/max frequency and index, and which
 * bands a country code allows at 20 dBm and at full power. Most methods first ask FWConfigPredefs
 * for a valid entry for the config ID and beam. When one exists, its FBList narrows the table and
 * decides the order of results; otherwise the table alone is used. The config-based lookups that
 * run inside try blocks fall back silently to the table when they throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartFrame
{
    public static partial class SensorFrequencyUtil
    {
        #region [UMRR_9D]
        /// <summary>
        /// Bands 0 to 2 form one group and 5 to 7 another; any two bands in the same group are
        /// compatible. Any other pair is compatible only when equal. For example, new 1 with ref 2
        /// gives true, and new 3 with ref 2 falls out of the switch and gives false.
        /// </summary>
        private static bool IsCompatibleFrequencyBand_9D(int newFB, int toRefFB)
        {
            switch (toRefFB)
            {
                case 0:
                case 1:
                case 2:
                    if (newFB >= 0 && newFB <= 2)
                    {
                        return true;
                    }
                    break;
                case 5:
                case 6:
                case 7:
                    if ((newFB >= 5) && (newFB <= 7))
                    {
                        return true;
                    }
                    break;
            }
            // A reference band outside both groups, such as 3 or 4, reaches this line directly, so
            // only the identical band matches.
            return (newFB == toRefFB);
        }

        /// <summary>
        /// Uses wider groups than IsCompatibleFrequencyBand_9D: 0 to 3 and 5 to 8. So new 3 with
        /// ref 0 is exchangeable but not compatible, and ForcesShapeChange_9D reports true for that
        /// pair. Band 4 matches only itself.
        /// </summary>
        private static bool IsExchangeableFrequencyBand_9D(int newFB, int toRefFB)
        {
            switch (toRefFB)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    if (newFB >= 0 && newFB <= 3)
                    {
                        return true;
                    }
                    break;
                case 5:
                case 6:
                case 7:
                case 8:
                    if ((newFB >= 5) && (newFB <= 8))
                    {
                        return true;
                    }
                    break;
            }
            return (newFB == toRefFB);
        }

        /// <summary>
        /// The beam is first mapped to its reference beam type, so variants of a listed beam also
        /// count as valid.
        /// </summary>
        private static bool IsValidBeamType9D(SensorBeamTypes beamType)
        {
            return _beamTypes9D.Contains(SensorBeamUtil.ReferenceBeamType(beamType));
        }

        //WFI -> beamType
        private static Dictionary<int, List<SensorBeamTypes>> getPossibleWFI9D(SensorBeamTypes beamType)
        {
            var dic = new Dictionary<int, List<SensorBeamTypes>>();
            // An invalid beam returns an empty map, which makes AdjustBeamType9D hand back its
            // input unchanged.
            if (IsValidBeamType9D(beamType))
            {
                // Table order decides the order of each list. Several entries with the same FB
                // append to the same list, and repeats are kept.
                foreach (var p in _FBTabUMRR9D)
                {
                    var b = SensorBeamTypes.Unknown;
                    // An entry with no beam limit accepts the caller's beam as is. A limited entry
                    // takes the first listed beam whose RFGen beam type equals the caller's. If
                    // none matches, b stays Unknown and the entry is skipped.
                    if (p.LimitForBeam == null || (!p.LimitForBeam.Any()))
                    {
                        b = beamType;
                    }
                    else
                    {
                        foreach (var v in p.LimitForBeam)
                        {
                            if (SensorBeamUtil.RFGenBeamType(beamType) == SensorBeamUtil.RFGenBeamType(v))
                            {
                                b = v;
                                break;
                            }
                        }
                    }
                    if (b != SensorBeamTypes.Unknown)
                    {
                        if (!dic.ContainsKey(p.FB)) dic[p.FB] = new List<SensorBeamTypes>();
                        dic[p.FB].Add(b);
                    }
                }
            }
            return dic;
        }

        /// <summary>
        /// Treats wfi as a band key into the map from getPossibleWFI9D. Every candidate there
        /// already shares the caller's RFGen beam type, so in practice the first entry for the key
        /// is returned. When the key is absent, the input beam comes back unchanged.
        /// </summary>
        private static SensorBeamTypes AdjustBeamType9D(SensorBeamTypes beamType, int wfi)
        {
            var dic = getPossibleWFI9D(beamType);
            if (dic.ContainsKey(wfi))
            {
                foreach (var cand in dic[wfi])
                {
                    if (SensorBeamUtil.RFGenBeamType(beamType) == SensorBeamUtil.RFGenBeamType(cand))
                    {
                        return cand;
                    }
                }
            }
            return beamType;
        }
        
        /// <summary>
        /// True exactly when the bands lie outside a shared compatibility group. For example, new 6
        /// with ref 5 gives false, and new 2 with ref 5 gives true.
        /// </summary>
        private static bool ForcesShapeChange_9D(int newFB, int toRefFB)
        {
            return (!IsCompatibleFrequencyBand_9D(newFB, toRefFB));
        }

        /// <summary>
        /// Returns the first table entry that has the band and allows the beam, or null when none
        /// does. The methods below treat null as the not-found case.
        /// </summary>
        private static SensorFrequencyUtil.FrequencyBandParameter FBTabUMRR9D(int fb, SensorBeamTypes beamType)
        {
            return _FBTabUMRR9D.FirstOrDefault(a => a.FB == fb && a.Allowed(beamType));
        }

        /// <summary>
        /// FWConfigID defaults to -1. Whether that value matches any config depends on
        /// FWConfigPredefs.
        /// </summary>
        private static int DefFBUMRR9D(SensorBeamTypes beamType, int FWConfigID = -1)
        {
            try
            {
                // A valid config supplies its first listed band as the default. If getDef or the
                // index throws, for example on an empty FBList, the exception is swallowed and the
                // table is used instead.
                if (FWConfigPredefs.IsValidConfig(FWConfigID, beamType))
                {
                    return FWConfigPredefs.getDef(FWConfigID, beamType).FBList[0];
                }
            }
            catch { }

            // Without a config, the default is the first band in table order that allows the beam.
            var r = _FBTabUMRR9D.FirstOrDefault(a => a.Allowed(beamType));
            if (r == null)
            {
                // No table entry allows this beam, so band 1 is returned as a fixed fallback.
                return 1;
            }
            return r.FB;
        }
        /// <summary>
        /// Returns the midpoint of the band's lower and upper frequency, rounded to two decimals,
        /// or 0 when no entry matches.
        /// </summary>
        private static double FrequencyUMRR9D(int fb, SensorBeamTypes beamType)
        {
            var p = FBTabUMRR9D(fb, beamType);
            // The null-conditional chain makes the whole sum null when p is null, and ?? turns
            // that into 0. For example, with Frequency 76 and MaxFrequency 77 the result is 76.5.
            return Math.Round((p?.Frequency + p?.MaxFrequency) / 2 ?? 0, 2);
        }

        /// <summary>
        /// Both bounds are 0 when the band is not allowed for the beam, so callers cannot tell a
        /// missing band from a real 0 to 0 range.
        /// </summary>
        private static Tuple<double, double> MinMaxFrequencyUMRR9D(int fb, SensorBeamTypes beamType)
        {
            var p = FBTabUMRR9D(fb, beamType);
            if (p == null)
            {
                return new Tuple<double, double>(0, 0);
            }
            return new Tuple<double, double>(p.Frequency, p.MaxFrequency);
        }

        /// <summary>
        /// Returns the table's FI for the band, or -1 when it is not found. When a config exists,
        /// the result is 0 if the config lists the band and -1 if not, and the table FI is ignored.
        /// </summary>
        private static int FI_UMRR9D(int fb, SensorBeamTypes beamType, int sensorID, int FWConfigID = -1)
        {
            try
            {
                var rP = FWConfigPredefs.getValid(FWConfigID, beamType);
                if (rP != null)
                {
                    // Contains decides only membership, so a config band has index 0 even when the
                    // table would give a different FI.
                    return rP.FBList.Contains(fb) ? 0 : -1;
                }
            }
            catch  { }
            // This is reached when no config was found or the config lookup threw.
            var p = FBTabUMRR9D(fb, beamType);
            if (p == null)
            {
                return -1;
            }
            return p.FI;
        }

        /// <summary>
        /// A valid config bypasses the country and beam checks entirely. Only with rP null do those
        /// checks decide.
        /// </summary>
        private static bool isFullPowerAllowedUMRR9D(string CC, SensorBeamTypes beamType, FWConfigPredefs rP)
        {
            return rP != null || isFullPowerAllowedUMRR9D(CC, beamType);
        }

        /// <summary>
        /// Fails for beams outside the 9D set. Otherwise full power is refused for the listed
        /// country codes and allowed for every other code.
        /// </summary>
        private static bool isFullPowerAllowedUMRR9D(string CC, SensorBeamTypes beam)
        {
            if (IsValidBeamType9D(beam) == false)
            {
                return false;
            }

            // ToUpper makes the match case-insensitive, so "us" is refused like "US". CC must not
            // be null, because calling ToUpper on null throws NullReferenceException.
            switch (CC.ToUpper())
            {
                case "CA":
                case "US":
                case "MX":
                case "BR":
                case "CN":
                case "TW":
                case "ZH":
                    return false;
                default:
                    return true;
            }
        }


        /// <summary>
        /// Builds one UnitItem per allowed band and per PRF index, all at 20 dBm. For example, two
        /// qualifying bands and a PRF count of 2 give four items: each band once with PRF 0 and
        /// once with PRF 1.
        /// </summary>
        private static ICollection<UnitItem> getFullPowerFBUMRR9D(string CC, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            var targets = new List<UnitItem>();
            var rP = FWConfigPredefs.getValid(FWConfigID, beamType);
            // With a config, the output follows FBList order, and a band listed twice in FBList
            // yields its items twice. Each table entry must pass the config's full-power check,
            // the beam check and its own country check.
            if (rP != null)
            {
                foreach (var fb in rP.FBList)
                {
                    foreach (var p in _FBTabUMRR9D)
                    {
                        if (fb == p.FB && rP.IsAllowedFullPower(beamType, CC, p.FB) && p.Allowed(beamType) && p.AllowedFullPower(CC))
                        {
                            // The PRF count depends only on the beam, so every qualifying band
                            // gets the same number of items.
                            var prfCount = SensorBeamUtil.SensorBeamType2PRFCount(beamType);
                            for (var prfIdx = 0; prfIdx < prfCount; prfIdx++)
                            {
                                targets.Add(new UnitItem() { UnitType = UnitType.UMRR_9D, DBM = 20, FB = p.FB, Type = beamType, PRF = prfIdx });
                            }
                        }
                    }
                }
            }
            else if (isFullPowerAllowedUMRR9D(CC, beamType, rP))
            {
                // This branch runs only when rP is null. The gate above therefore reduces to the
                // country and beam check, and the items follow table order.
                foreach (var p in _FBTabUMRR9D)
                {
                    if (p.Allowed(beamType) && p.AllowedFullPower(CC))
                    {
                        var prfCount = SensorBeamUtil.SensorBeamType2PRFCount(beamType);
                        for (var prfIdx = 0; prfIdx < prfCount; prfIdx++)
                        {
                            targets.Add(new UnitItem() { UnitType = UnitType.UMRR_9D, DBM = 20, FB = p.FB, Type = beamType, PRF = prfIdx });
                        }
                    }
                }
            }
            return targets;
        }

        /// <summary>
        /// Works like getFullPowerFBUMRR9D, but it tests ordinary permission through IsAllowed and
        /// Allowed(CC) instead of the full-power checks. The fallback has no country list gate. The
        /// inner braces only scope rP.
        /// </summary>
        private static ICollection<UnitItem> getFBUMRR9D(string CC, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            var targets = new List<UnitItem>();
            const int dbm = 20;
            {
                var rP = FWConfigPredefs.getValid(FWConfigID, beamType);
                if (rP != null)
                {
                    foreach (var fb in rP.FBList)
                    {
                        foreach (var p in _FBTabUMRR9D)
                        {
                            // The trailing 0 is passed to the config's IsAllowed unchanged. The
                            // same argument appears in AllowedUMRR9D, so both methods apply the
                            // same config rule.
                            if ((fb == p.FB) && (rP.IsAllowed(beamType, CC, p.FB, 0)) 
                                && p.Allowed(beamType) && p.Allowed(CC))
                            {
                                var prfCount = SensorBeamUtil.SensorBeamType2PRFCount(beamType);
                                for (int prfIdx = 0; prfIdx < prfCount; prfIdx++)
                                {
                                    targets.Add(new UnitItem() { UnitType = UnitType.UMRR_9D, DBM = dbm, FB = p.FB, Type = beamType, PRF = prfIdx });
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With no config, every table entry that allows the beam and the country
                    // contributes, in table order.
                    foreach (var p in _FBTabUMRR9D)
                    {
                        if (p.Allowed(beamType) && p.Allowed(CC))
                        {
                            var prfCount = SensorBeamUtil.SensorBeamType2PRFCount(beamType);
                            for (int prfIdx = 0; prfIdx < prfCount; prfIdx++)
                            {
                                targets.Add(new UnitItem() { UnitType = UnitType.UMRR_9D, DBM = dbm, FB = p.FB, Type = beamType, PRF = prfIdx });
                            }
                        }
                    }
                }
            }
            return targets;
        }

        /// <summary>
        /// Returns true as soon as a table entry with the requested band allows the beam and the
        /// country. With a config, that entry must also pass the config's IsAllowed. With an empty
        /// table or no match the result is false.
        /// </summary>
        private static bool AllowedUMRR9D(int FB, string CC, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            var rP = FWConfigPredefs.getValid(FWConfigID, beamType);
            foreach (var p in _FBTabUMRR9D)
            {
                if ((rP == null) || (rP.IsAllowed(beamType, CC, p.FB, 0)))
                {
                    if (p.FB == FB && p.Allowed(beamType) && p.Allowed(CC))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Combines the gate from isFullPowerAllowedUMRR9D with a per-entry search. The gate can
        /// refuse only when no config exists, because a config makes it pass.
        /// </summary>
        private static bool AllowedFullPowerUMRR9D(int FB, string CC, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            var rP = FWConfigPredefs.getValid(FWConfigID, beamType);
            if (!isFullPowerAllowedUMRR9D(CC, beamType, rP))
            {
                return false;
            }
            foreach (var p in _FBTabUMRR9D)
            {
                // The config's full-power check is applied to every entry's band, and the loop
                // then looks for the requested band among those that pass.
                if ((rP == null) || ((rP.IsAllowedFullPower(beamType, CC, p.FB))))
                {
                    if (p.FB == FB && p.Allowed(beamType) && p.AllowedFullPower(CC))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region [UMRR_A1]
        /// <summary>
        /// For AntennaType184_W0 with both bands 0 the answer is true. Every other pair needs equal
        /// bands, so A1 has no multi-band compatibility group.
        /// </summary>
        private static bool IsCompatibleFrequencyBand_A1(SensorBeamTypes beamType, int newFB, int toRefFB)
        {
            if ((beamType == SensorBeamTypes.AntennaType184_W0) && (toRefFB == 0) && (newFB == 0))
            {
                return true;
            }
            return (newFB == toRefFB);
        }

        /// <summary>
        /// True for both bands 0 or any equal pair. The beam argument is not consulted.
        /// </summary>
        private static bool IsExchangeableFrequencyBand_A1(SensorBeamTypes beamType, int newFB, int toRefFB)
        {
            if ((toRefFB == 0) && (newFB == 0))
            {
                return true;
            }
            return (newFB == toRefFB);
        }

        /// <summary>
        /// Mirrors IsValidBeamType9D against the A1 beam set, so A1 methods that check validity
        /// reject beams outside it.
        /// </summary>
        private static bool IsValidBeamTypeA1(SensorBeamTypes beamType)
        {
            return _beamTypesA1.Contains(SensorBeamUtil.ReferenceBeamType(beamType));
        }

        //WFI -> beamType
        private static Dictionary<int, List<SensorBeamTypes>> getPossibleWFIA1(SensorBeamTypes beamType)
        {
            // Same mapping as getPossibleWFI9D, built from the A1 table. An invalid beam gives an
            // empty map.
            var dic = new Dictionary<int, List<SensorBeamTypes>>();
            if (IsValidBeamTypeA1(beamType))
            {
                foreach (var p in _FBTabUMRRA1)
                {
                    var b = SensorBeamTypes.Unknown;
                    if (p.LimitForBeam == null || (!p.LimitForBeam.Any()))
                    {
                        b = beamType;
                    }
                    else
                    {
                        foreach (var v in p.LimitForBeam)
                        {
                            if (SensorBeamUtil.RFGenBeamType(beamType) == SensorBeamUtil.RFGenBeamType(v))
                            {
                                b = v;
                                break;
                            }
                        }
                    }
                    if (b != SensorBeamTypes.Unknown)
                    {
                        if (!dic.ContainsKey(p.FB)) dic[p.FB] = new List<SensorBeamTypes>();
                        dic[p.FB].Add(b);
                    }
                }
            }
            return dic;
        }

        /// <summary>
        /// As in the 9D version, a present key returns its first candidate and an absent key
        /// returns the input beam.
        /// </summary>
        private static SensorBeamTypes AdjustBeamTypeA1(SensorBeamTypes beamType, int wfi)
        {
            var dic = getPossibleWFIA1(beamType);
            if (dic.ContainsKey(wfi))
            {
                foreach (var cand in dic[wfi])
                {
                    if (SensorBeamUtil.RFGenBeamType(beamType) == SensorBeamUtil.RFGenBeamType(cand))
                    {
                        return cand;
                    }
                }
            }
            return beamType;
        }

        /// <summary>
        /// Because compatibility needs equal bands apart from the 184_W0 case, any band change
        /// reports a shape change here.
        /// </summary>
        private static bool ForcesShapeChange_A1(SensorBeamTypes beamType, int newFB, int toRefFB)
        {
            return (!IsCompatibleFrequencyBand_A1(beamType, newFB, toRefFB));
        }

        /// <summary>
        /// Table lookup used by the A1 frequency and index methods, and null on no match.
        /// </summary>
        private static SensorFrequencyUtil.FrequencyBandParameter FBTabUMRRA1(int fb, SensorBeamTypes beamType)
        {
            return _FBTabUMRRA1.FirstOrDefault(a => a.FB == fb && a.Allowed(beamType));
        }

        /// <summary>
        /// Same order as DefFBUMRR9D: the first band of a valid config, then the first A1 table
        /// entry that allows the beam, then 1.
        /// </summary>
        private static int DefFBUMRRA1(SensorBeamTypes beamType, int FWConfigID = -1)
        {
            try
            {
                if (FWConfigPredefs.IsValidConfig(FWConfigID, beamType))
                {
                    return FWConfigPredefs.getDef(FWConfigID, beamType).FBList[0];
                }
            }
            catch { }

            var r = _FBTabUMRRA1.FirstOrDefault(a => a.Allowed(beamType));
            if (r == null)
            {
                return 1;
            }
            return r.FB;
        }
        /// <summary>
        /// The midpoint of the band's bounds, rounded to two decimals, and 0 when the band is not
        /// allowed for the beam.
        /// </summary>
        private static double FrequencyUMRRA1(int fb, SensorBeamTypes beamType)
        {
            var p = FBTabUMRRA1(fb, beamType);
            return Math.Round((p?.Frequency + p?.MaxFrequency) / 2 ?? 0, 2);
        }

        /// <summary>
        /// Returns (0, 0) when no A1 entry matches the band and beam.
        /// </summary>
        private static Tuple<double, double> MinMaxFrequencyUMRRA1(int fb, SensorBeamTypes beamType)
        {
            var p = FBTabUMRRA1(fb, beamType);
            if (p == null)
            {
                return new Tuple<double, double>(0, 0);
            }
            return new Tuple<double, double>(p.Frequency, p.MaxFrequency);
        }

        /// <summary>
        /// A config turns the result into 0 or -1 by membership; otherwise it is the table FI, or
        /// -1 when not found.
        /// </summary>
        private static int FI_UMRRA1(int fb, SensorBeamTypes beamType, int sensorID, int FWConfigID = -1)
        {
            try
            {
                var rP = FWConfigPredefs.getValid(FWConfigID, beamType);
                if (rP != null)
                {
                    return rP.FBList.Contains(fb) ? 0 : -1;
                }
            }
            catch  { }
            var p = FBTabUMRRA1(fb, beamType);
            if (p == null)
            {
                return -1;
            }
            return p.FI;
        }

        /// <summary>
        /// Any non-null config allows full power regardless of country.
        /// </summary>
        private static bool isFullPowerAllowedUMRRA1(string CC, SensorBeamTypes beamType, FWConfigPredefs rP)
        {
            return rP != null || isFullPowerAllowedUMRRA1(CC, beamType);
        }

        /// <summary>
        /// Same rule as the 9D overload, but validity is checked against the A1 beam set.
        /// </summary>
        private static bool isFullPowerAllowedUMRRA1(string CC, SensorBeamTypes beam)
        {
            if (IsValidBeamTypeA1(beam) == false)
            {
                return false;
            }

            switch (CC.ToUpper())
            {
                case "CA":
                case "US":
                case "MX":
                case "BR":
                case "CN":
                case "TW":
                case "ZH":
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Mirrors getFullPowerFBUMRR9D over the A1 table. The items carry UnitType.UMRR_A1 at 20
        /// dBm, one per band and PRF index.
        /// </summary>
        private static ICollection<UnitItem> getFullPowerFBUMRRA1(string CC, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            var targets = new List<UnitItem>();
            var rP = FWConfigPredefs.getValid(FWConfigID, beamType);
            if (rP != null)
            {
                foreach (var fb in rP.FBList)
                {
                    foreach (var p in _FBTabUMRRA1)
                    {
                        if (fb == p.FB && rP.IsAllowedFullPower(beamType, CC, p.FB) && p.Allowed(beamType) && p.AllowedFullPower(CC))
                        {
                            var prfCount = SensorBeamUtil.SensorBeamType2PRFCount(beamType);
                            for (var prfIdx = 0; prfIdx < prfCount; prfIdx++)
                            {
                                targets.Add(new UnitItem() { UnitType = UnitType.UMRR_A1, DBM = 20, FB = p.FB, Type = beamType, PRF = prfIdx });
                            }
                        }
                    }
                }
            }
            else if (isFullPowerAllowedUMRRA1(CC, beamType, rP))
            {
                foreach (var p in _FBTabUMRRA1)
                {
                    if (p.Allowed(beamType) && p.AllowedFullPower(CC))
                    {
                        var prfCount = SensorBeamUtil.SensorBeamType2PRFCount(beamType);
                        for (var prfIdx = 0; prfIdx < prfCount; prfIdx++)
                        {
                            targets.Add(new UnitItem() { UnitType = UnitType.UMRR_A1, DBM = 20, FB = p.FB, Type = beamType, PRF = prfIdx });
                        }
                    }
                }
            }
            return targets;
        }

        /// <summary>
        /// Mirrors getFBUMRR9D for A1. FBList order applies with a config and table order without
        /// one, and each band expands into one item per PRF index.
        /// </summary>
        private static ICollection<UnitItem> getFBUMRRA1(string CC, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            var targets = new List<UnitItem>();
            const int dbm = 20;
            {
                var rP = FWConfigPredefs.getValid(FWConfigID, beamType);
                if (rP != null)
                {
                    foreach (var fb in rP.FBList)
                    {
                        foreach (var p in _FBTabUMRRA1)
                        {
                            if ((fb == p.FB) && (rP.IsAllowed(beamType, CC, p.FB, 0)) 
                                && p.Allowed(beamType) && p.Allowed(CC))
                            {
                                var prfCount = SensorBeamUtil.SensorBeamType2PRFCount(beamType);
                                for (int prfIdx = 0; prfIdx < prfCount; prfIdx++)
                                {
                                    targets.Add(new UnitItem() { UnitType = UnitType.UMRR_A1, DBM = dbm, FB = p.FB, Type = beamType, PRF = prfIdx });
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (var p in _FBTabUMRRA1)
                    {
                        if (p.Allowed(beamType) && p.Allowed(CC))
                        {
                            var prfCount = SensorBeamUtil.SensorBeamType2PRFCount(beamType);
                            for (int prfIdx = 0; prfIdx < prfCount; prfIdx++)
                            {
                                targets.Add(new UnitItem() { UnitType = UnitType.UMRR_A1, DBM = dbm, FB = p.FB, Type = beamType, PRF = prfIdx });
                            }
                        }
                    }
                }
            }
            return targets;
        }

        /// <summary>
        /// True when an A1 entry with the requested band allows the beam and the country and passes
        /// the config's IsAllowed if a config exists.
        /// </summary>
        private static bool AllowedUMRRA1(int FB, string CC, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            var rP = FWConfigPredefs.getValid(FWConfigID, beamType);
            foreach (var p in _FBTabUMRRA1)
            {
                if ((rP == null) || (rP.IsAllowed(beamType, CC, p.FB, 0)))
                {
                    if (p.FB == FB && p.Allowed(beamType) && p.Allowed(CC))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The country gate applies only without a config. After it, the first A1 entry with the
        /// band that passes the beam, country and config full-power checks gives true.
        /// </summary>
        private static bool AllowedFullPowerUMRRA1(int FB, string CC, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            var rP = FWConfigPredefs.getValid(FWConfigID, beamType);
            if (!isFullPowerAllowedUMRRA1(CC, beamType, rP))
            {
                return false;
            }
            foreach (var p in _FBTabUMRRA1)
            {
                if ((rP == null) || ((rP.IsAllowedFullPower(beamType, CC, p.FB))))
                {
                    if (p.FB == FB && p.Allowed(beamType) && p.AllowedFullPower(CC))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region [UMRR_A4]
        /// <summary>
        /// Groups are chosen per antenna: W0 uses bands 0 to 1, W1 2 to 5, W2 6 to 9 and W3 10 to
        /// 11, each with its 79GHz twin. For example, W1 with new 3 and ref 5 is compatible, while
        /// W1 with new 6 and ref 5 is not.
        /// </summary>
        private static bool IsCompatibleFrequencyBand_A4(SensorBeamTypes beamType, int newFB, int toRefFB)
        {
            switch (beamType)
            {
                case SensorBeamTypes.AntennaType171_W0:
                case SensorBeamTypes.AntennaType171_W0_79GHz:
                    {
                        // Both bands must lie in the group. A reference inside the range with a
                        // new band outside it falls through to the equality test.
                        if ((toRefFB >= 0) && (toRefFB <= 1) && (newFB >= 0) && (newFB <= 1))
                        {
                            return true;
                        }
                    }
                    break;

                case SensorBeamTypes.AntennaType171_W1:
                case SensorBeamTypes.AntennaType171_W1_79GHz:
                    {
                        if ((toRefFB >= 2) && (toRefFB <= 5) && (newFB >= 2) && (newFB <= 5))
                        {
                            return true;
                        }
                    }
                    break;

                case SensorBeamTypes.AntennaType171_W2:
                case SensorBeamTypes.AntennaType171_W2_79GHz:
                    {
                        if ((toRefFB >= 6) && (toRefFB <= 9) && (newFB >= 6) && (newFB <= 9))
                        {
                            return true;
                        }
                    }
                    break;

                case SensorBeamTypes.AntennaType171_W3:
                case SensorBeamTypes.AntennaType171_W3_79GHz:
                    {
                        if ((toRefFB >= 10) && (toRefFB <= 11) && (newFB >= 10) && (newFB <= 11))
                        {
                            return true;
                        }
                    }
                    break;

                // W4 has no group, so only identical bands are compatible, the same as the final
                // fallback.
                case SensorBeamTypes.AntennaType171_W4:
                case SensorBeamTypes.AntennaType171_W4_79GHz:
                    {
                        if (newFB == toRefFB)
                        {
                            return true;
                        }
                    }
                    break;
            }
            // Beams not listed in the switch, and pairs outside their beam's group, are compatible
            // only when the bands are equal.
            return (newFB == toRefFB);
        }

        /// <summary>
        /// Any two bands in 0 to 12 are exchangeable, whatever the beam. Outside that range only
        /// equal bands are.
        /// </summary>
        private static bool IsExchangeableFrequencyBand_A4(SensorBeamTypes beamType, int newFB, int toRefFB)
        {
            // For example, new 11 with ref 0 is exchangeable, yet for W0 it is not compatible, so
            // ForcesShapeChange_A4 reports true.
            if ((toRefFB >= 0) && (toRefFB <= 12) && (newFB >= 0) && (newFB <= 12))
            {
                return true;
            }
            return (newFB == toRefFB);
        }

        /// <summary>
        /// Validity uses the reference beam type, so the 79GHz variants count as valid when their
        /// reference beam is in the A4 set.
        /// </summary>
        private static bool IsValidBeamTypeA4(SensorBeamTypes beamType)
        {
            return _beamTypesA4.Contains(SensorBeamUtil.ReferenceBeamType(beamType));
        }

        //WFI -> beamType
        private static Dictionary<int, List<SensorBeamTypes>> getPossibleWFIA4(SensorBeamTypes beamType)
        {
            // Builds the band-to-beam map from the A4 table in the same way as the 9D and A1
            // versions.
            var dic = new Dictionary<int, List<SensorBeamTypes>>();
            if (IsValidBeamTypeA4(beamType))
            {
                foreach (var p in _FBTabUMRRA4)
                {
                    var b = SensorBeamTypes.Unknown;
                    if (p.LimitForBeam == null || (!p.LimitForBeam.Any()))
                    {
                        b = beamType;
                    }
                    else
                    {
                        foreach (var v in p.LimitForBeam)
                        {
                            if (SensorBeamUtil.RFGenBeamType(beamType) == SensorBeamUtil.RFGenBeamType(v))
                            {
                                b = v;
                                break;
                            }
                        }
                    }
                    if (b != SensorBeamTypes.Unknown)
                    {
                        if (!dic.ContainsKey(p.FB)) dic[p.FB] = new List<SensorBeamTypes>();
                        dic[p.FB].Add(b);
                    }
                }
            }
            return dic;
        }

        /// <summary>
        /// Returns the first beam listed for the key, which already shares the input's RFGen type,
        /// or the input when the key is absent.
        /// </summary>
        private static SensorBeamTypes AdjustBeamTypeA4(SensorBeamTypes beamType, int wfi)
        {
            var dic = getPossibleWFIA4(beamType);
            if (dic.ContainsKey(wfi))
            {
                foreach (var cand in dic[wfi])
                {
                    if (SensorBeamUtil.RFGenBeamType(beamType) == SensorBeamUtil.RFGenBeamType(cand))
                    {
                        return cand;
                    }
                }
            }
            return beamType;
        }

        /// <summary>
        /// The answer depends on the beam. The same pair of bands can need a shape change for one
        /// antenna type and not for another.
        /// </summary>
        private static bool ForcesShapeChange_A4(SensorBeamTypes beamType, int newFB, int toRefFB)
        {
            return (!IsCompatibleFrequencyBand_A4(beamType, newFB, toRefFB));
        }

        /// <summary>
        /// Finds the first A4 entry with the band that allows the beam, or null.
        /// </summary>
        private static SensorFrequencyUtil.FrequencyBandParameter FBTabUMRRA4(int fb, SensorBeamTypes beamType)
        {
            return _FBTabUMRRA4.FirstOrDefault(a => a.FB == fb && a.Allowed(beamType));
        }

        /// <summary>
        /// The default band comes from a valid config's first entry, else the first A4 entry
        /// allowing the beam, else 1. Exceptions from the config path are swallowed.
        /// </summary>
        private static int DefFBUMRRA4(SensorBeamTypes beamType, int FWConfigID = -1)
        {
            try
            {
                if (FWConfigPredefs.IsValidConfig(FWConfigID, beamType))
                {
                    return FWConfigPredefs.getDef(FWConfigID, beamType).FBList[0];
                }
            }
            catch { }

            var r = _FBTabUMRRA4.FirstOrDefault(a => a.Allowed(beamType));
            if (r == null)
            {
                return 1;
            }
            return r.FB;
        }
        /// <summary>
        /// Returns the rounded midpoint of the band limits, and 0 when FBTabUMRRA4 finds nothing.
        /// </summary>
        private static double FrequencyUMRRA4(int fb, SensorBeamTypes beamType)
        {
            var p = FBTabUMRRA4(fb, beamType);
            return Math.Round((p?.Frequency + p?.MaxFrequency) / 2 ?? 0, 2);
        }

        /// <summary>
        /// Returns the raw lower and upper bounds, or (0, 0) for an unknown band and beam pair.
        /// </summary>
        private static Tuple<double, double> MinMaxFrequencyUMRRA4(int fb, SensorBeamTypes beamType)
        {
            var p = FBTabUMRRA4(fb, beamType);
            if (p == null)
            {
                return new Tuple<double, double>(0, 0);
            }
            return new Tuple<double, double>(p.Frequency, p.MaxFrequency);
        }

        /// <summary>
        /// Returns 0 or -1 by the config's band membership when a config exists, otherwise the A4
        /// table FI or -1.
        /// </summary>
        private static int FI_UMRRA4(int fb, SensorBeamTypes beamType, int sensorID, int FWConfigID = -1)
        {
            try
            {
                var rP = FWConfigPredefs.getValid(FWConfigID, beamType);
                if (rP != null)
                {
                    return rP.FBList.Contains(fb) ? 0 : -1;
                }
            }
            catch  { }
            var p = FBTabUMRRA4(fb, beamType);
            if (p == null)
            {
                return -1;
            }
            return p.FI;
        }

        /// <summary>
        /// Any non-null config allows full power. Otherwise the result comes from the country and
        /// beam overload below.
        /// </summary>
        private static bool isFullPowerAllowedUMRRA4(string CC, SensorBeamTypes beamType, FWConfigPredefs rP)
        {
            return rP != null || isFullPowerAllowedUMRRA4(CC, beamType);
        }

        /// <summary>
        /// Beams outside the A4 set are refused before the country is looked at.
        /// </summary>
        private static bool isFullPowerAllowedUMRRA4(string CC, SensorBeamTypes beam)
        {
            if (IsValidBeamTypeA4(beam) == false)
            {
                return false;
            }

            // The same country codes as in the 9D and A1 checks are refused, case-insensitively. A
            // null CC throws here.
            switch (CC.ToUpper())
            {
                case "CA":
                case "US":
                case "MX":
                case "BR":
                case "CN":
                case "TW":
                case "ZH":
                    return false;

                default:
                    return true;
            }
        }
        #endregion

    }
}
