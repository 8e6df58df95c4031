/*
 * Answers frequency-band questions for radar beam types: which bands and power levels a beam type
 * may use for a country code, the centre and edge frequencies of a band, and which country codes
 * and regions are compatible. The band lookups query a static band table (_FBTabUMRRA4 or
 * _FBTabUMRRA7) together with the predefined firmware configuration that FWConfigPredefs.getValid
 * returns for a configuration ID and beam type. When such a configuration exists, its FBList and
 * its own allow checks narrow the table results; when it does not, only the table entry checks and
 * the country rules apply. Region permissions live in the shared static Permissions dictionary,
 * which isAllowed reads and AddPermissions extends, while InitPermissions builds the default set.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using SmartFrame.App.Manager.Helper;
using System.Collections;
using SmartFrame.Basic;

namespace SmartFrame
{
    //static class that holds beam type dependent frequency information
    //description of complete set of relevant UMRR-11 params can be found in doc "UMRR-11_FrequencyRange_and_Transmitter_Power.doc"
    public static partial class SensorFrequencyUtil
    {
        #region twolevel legacy with exceptions
        /// <summary>
        /// Lists every full-power unit option for an A4 sensor: one UnitItem at 20 dBm for each
        /// allowed band and each PRF index of the beam type. With a predefined configuration, the
        /// bands come in FBList order and each must pass both the configuration and the table
        /// checks. A band repeated in FBList, or matching several table rows, adds its items more
        /// than once. A band with three PRF indices yields three items.
        /// </summary>
        private static ICollection<UnitItem> getFullPowerFBUMRRA4(string CC, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            var units = new List<UnitItem>();

            ////if the given antenna has predfined SettingsBeamTypes then return
            var fw = FWConfigPredefs.getValid(FWConfigID, beamType);
            if (fw != null)
            {
                foreach(var i in fw.FBList)
                    foreach (var fb in _FBTabUMRRA4)
                        if (i == fb.FB && fw.IsAllowedFullPower(beamType, CC, fb.FB) && fb.Allowed(beamType) && fb.AllowedFullPower(CC))
                            for (int prfi = 0, max = beamType.SensorBeamType2PRFCount(); prfi < max; prfi++)
                                units.Add(new UnitItem {UnitType = UnitType.UMRR_A4, DBM = 20, FB = fb.FB, Type = beamType, PRF = prfi });
            }
            else
            {
                // No predefined configuration was found here, so fw is null and the helper sees
                // only the country and beam type.
                if (isFullPowerAllowedUMRRA4(CC, beamType, fw))
	                foreach (var fb in _FBTabUMRRA4)
                        if (fb.Allowed(beamType) && fb.AllowedFullPower(CC))
                            for (int prfi = 0, max = beamType.SensorBeamType2PRFCount(); prfi < max; prfi++)
                                units.Add(new UnitItem { UnitType = UnitType.UMRR_A4, DBM = 20, FB = fb.FB, Type = beamType, PRF = prfi });
            }
            return units;
        }

        /// <summary>
        /// Same shape as getFullPowerFBUMRRA4, but it uses the normal allow checks (IsAllowed,
        /// Allowed(CC)) instead of the full-power ones. The items it builds still carry DBM = 20
        /// from the local max.
        /// </summary>
        private static ICollection<UnitItem> getFBUMRRA4(string CC, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            var units = new List<UnitItem>();
            var max = 20;
            ////if the given antenna has predfined SettingsBeamTypes then return
            var fw = FWConfigPredefs.getValid(FWConfigID, beamType);
            if (fw != null)
            {
                foreach (var i in fw.FBList)
                    foreach (var fb in _FBTabUMRRA4)
                        if (i == fb.FB && fw.IsAllowed(beamType, CC, fb.FB) && fb.Allowed(beamType) && fb.Allowed(CC))
                            for (int prfi = 0, max2 = beamType.SensorBeamType2PRFCount(); prfi < max2; prfi++)
                                units.Add(new UnitItem { UnitType = UnitType.UMRR_A4, DBM = max, FB = fb.FB, Type = beamType, PRF = prfi });
            }
            else
            {
                foreach (var fb in _FBTabUMRRA4)
                    if (fb.Allowed(beamType) && fb.Allowed(CC))
                        for (int prfi = 0, max2 = beamType.SensorBeamType2PRFCount(); prfi < max2; prfi++)
                            units.Add(new UnitItem { UnitType = UnitType.UMRR_A4, DBM = max, FB = fb.FB, Type = beamType, PRF = prfi });
            }
            return units;
        }

        /// <summary>
        /// Returns true at the first table row that matches the band, beam type and country. When a
        /// predefined configuration exists, each row must also be allowed by that configuration for
        /// its own band.
        /// </summary>
        private static bool AllowedUMRRA4(int FB, string CC, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            var fw = FWConfigPredefs.getValid(FWConfigID, beamType);
            foreach (var fb in _FBTabUMRRA4)
                if (fw == null || fw.IsAllowed(beamType, CC, fb.FB))
                    if (fb.FB == FB && fb.Allowed(beamType) && fb.Allowed(CC))
                        return true;
            return false;
        }

        /// <summary>
        /// Full-power counterpart of AllowedUMRRA4: the country/beam pre-check must pass first,
        /// then a table row with the requested band must pass the full-power checks.
        /// </summary>
        private static bool AllowedFullPowerUMRRA4(int FB, string CC, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            var fw = FWConfigPredefs.getValid(FWConfigID, beamType);
            //if its not allowed at all then return false..
            if (!isFullPowerAllowedUMRRA4(CC, beamType, fw))
                return false;

            ////..otherwise check existing fb-table
            foreach (var fb in _FBTabUMRRA4)
                if (fw == null || fw.IsAllowedFullPower(beamType, CC, fb.FB))       //if the given configuration is predfined, then return..
                    if (fb.FB == FB && fb.Allowed(beamType) && fb.AllowedFullPower(CC))
                        return true;
            return false;
        }
        #endregion
        #region A7 extension - A48_76GHz/A44_22GHz compatibility


        /// <summary>
        /// Returns true exactly when the two bands are equal. The AntennaType157_W0 branch covers
        /// the case where both bands are 0.
        /// </summary>
        private static bool IsCompatibleFrequencyBand_A7(SensorBeamTypes beamType, int newFB, int toRefFB) 
        {
	        if (beamType == SensorBeamTypes.AntennaType157_W0 && toRefFB == 0 && newFB == 0)
		        return true;
	        return newFB == toRefFB;
        }

        /// <summary>
        /// Like IsCompatibleFrequencyBand_A7 but with no beam-type condition: equal bands,
        /// including both being 0, are exchangeable.
        /// </summary>
        private static bool IsExchangeableFrequencyBand_A7(SensorBeamTypes beamType, int newFB, int toRefFB) 
        {
	        if (toRefFB == 0 && newFB == 0)
		        return true;
	        return newFB == toRefFB;
        }

        /// <summary>
        /// Membership is tested on the reference beam type, so variants of an A7 beam count as
        /// valid whenever their reference type is in _beamTypesA7.
        /// </summary>
        private static bool IsValidBeamTypeA7(SensorBeamTypes beamType) 
        {
	        return _beamTypesA7.Contains(beamType.ReferenceBeamType());
        }

        /// <summary>
        /// A band change forces a shape change whenever the new band differs from the reference
        /// band, for example newFB 2 against toRefFB 1.
        /// </summary>
        private static bool ForcesShapeChange_A7(SensorBeamTypes beamType, int newFB, int toRefFB) 
        {
	        return !IsCompatibleFrequencyBand_A7(beamType, newFB, toRefFB);
        }

        /// <summary>
        /// Returns a reference to the frequency parameters of an given beam type. Note that a given frequency band may be assigned to various beam types
        /// </summary>
        /// <param name="fb"></param>
        /// <param name="beamType"></param>
        /// <returns></returns>
        private static FrequencyBandParameter FBTabUMRRA7(int fb, SensorBeamTypes beamType)
        {
            // Returns null when no row has this band for this beam. Callers such as
            // FrequencyUMRRA7 and MinMaxFrequencyUMRRA7 turn that null into 0 values.
            return _FBTabUMRRA7.FirstOrDefault(a => a.FB == fb && a.Allowed(beamType));
        }

        private static int DefFBUMRRA7(SensorBeamTypes beamType, int FWConfigID = -1)
        {
            // The first band of a valid predefined configuration wins. Any exception here, such as
            // indexing an empty FBList, is swallowed and the table fallback below is used.
            try
            {
                if (FWConfigPredefs.IsValidConfig(FWConfigID, beamType))
                    return FWConfigPredefs.getDef(FWConfigID, beamType).FBList[0];
            }
            catch { }
            var x = _FBTabUMRRA7.FirstOrDefault(a => a.Allowed(beamType));
            // No table row allows this beam type, so band 1 is returned as the default.
            if (x == null)
                return 1;
            return x.FB;
        }

        private static Double FrequencyUMRRA7(int fb, SensorBeamTypes beamType)
        {
            var x = FBTabUMRRA7(fb, beamType);
            var min = x?.Frequency;
            var max = x?.MaxFrequency;
            // The centre frequency is the midpoint of the band edges, rounded to two decimals:
            // edges 24.05 and 24.25 give 24.15. A missing table row makes the sum null, which
            // becomes 0.
            return Math.Round(((min + max)/2) ?? 0, 2);
        }

        private static Tuple<double, double> MinMaxFrequencyUMRRA7(int fb, SensorBeamTypes beamType)
        {
            var x = FBTabUMRRA7(fb, beamType);
            // (0, 0) marks an unknown band and beam combination.
            return x == null ? new Tuple<double, double>(0, 0) : new Tuple<double, double>(x.Frequency, x.MaxFrequency);
        }

        private static int FI_UMRRA7(int fb, SensorBeamTypes beamType, int sensorID, int FWConfigID = -1)
        {
            try
            {
                // With a predefined configuration the table FI is not consulted: the result is 0
                // if the configuration lists the band and -1 otherwise. Exceptions fall through to
                // the table lookup.
                var fw = FWConfigPredefs.getValid(FWConfigID, beamType);
                if (fw != null)
                    return fw.FBList.Contains(fb) ? 0 : -1;
            }
            catch { }
            var x = FBTabUMRRA7(fb, beamType);
            // -1 signals that the table has no row for this band and beam type.
            return x == null ? -1 : x.FI;
        }

        private static bool isFullPowerAllowedUMRRA7(string CC, SensorBeamTypes beamType, FWConfigPredefs rP)
        {
            // Any predefined configuration grants full power without looking at the country code.
            // Only a null configuration goes on to the country and beam rules.
            return rP != null || isFullPowerAllowedUMRRA7(CC, beamType);
        }

        private static bool isFullPowerAllowedUMRRA7(string CC, SensorBeamTypes beam)
        {
            // Beam types outside the A7 set never get full power.
            if (!IsValidBeamTypeA7(beam))
                return false;

            // The listed country codes deny full power. Every other code, including an empty
            // string, allows it.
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
        /// A7 version of getFullPowerFBUMRRA4: the same two paths and one 20 dBm UnitItem per
        /// allowed band and PRF index, tagged UnitType.UMRR_A7.
        /// </summary>
        private static ICollection<UnitItem> getFullPowerFBUMRRA7(string CC, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            var units = new List<UnitItem>();

            ////if the given antenna has predfined SettingsBeamTypes then return
            var fw = FWConfigPredefs.getValid(FWConfigID, beamType);
            if (fw != null)
            {
                foreach (var i in fw.FBList)
                    foreach (var fb in _FBTabUMRRA7)
                        if (i == fb.FB && fw.IsAllowedFullPower(beamType, CC, fb.FB) && fb.Allowed(beamType) && fb.AllowedFullPower(CC))
                            for (int prfi = 0, max = beamType.SensorBeamType2PRFCount(); prfi < max; prfi++)
                                units.Add(new UnitItem {UnitType = UnitType.UMRR_A7, DBM = 20, FB = fb.FB, Type = beamType, PRF = prfi });
            }
            else
            {
                // fw is null on this path, so this call reduces to the country and beam check of
                // the two-argument overload.
                if (isFullPowerAllowedUMRRA7(CC, beamType, fw))
	                foreach (var fb in _FBTabUMRRA7)
                        if (fb.Allowed(beamType) && fb.AllowedFullPower(CC))
                            for (int prfi = 0, max = beamType.SensorBeamType2PRFCount(); prfi < max; prfi++)
                                units.Add(new UnitItem { UnitType = UnitType.UMRR_A7, DBM = 20, FB = fb.FB, Type = beamType, PRF = prfi });
            }
            return units;
        }

        /// <summary>
        /// A7 list of normally allowed bands. It is built like getFullPowerFBUMRRA7 but uses the
        /// IsAllowed and Allowed(CC) checks, and each item carries DBM = 20.
        /// </summary>
        private static ICollection<UnitItem> getFBUMRRA7(string CC, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            var units = new List<UnitItem>();
            var max = 20;
            ////if the given antenna has predfined SettingsBeamTypes then return
            var fw = FWConfigPredefs.getValid(FWConfigID, beamType);
            if (fw != null)
            {
                foreach (var i in fw.FBList)
                    foreach (var fb in _FBTabUMRRA7)
                        if (i == fb.FB && fw.IsAllowed(beamType, CC, fb.FB) && fb.Allowed(beamType) && fb.Allowed(CC))
                            for (int prfi = 0, max2 = beamType.SensorBeamType2PRFCount(); prfi < max2; prfi++)
                                units.Add(new UnitItem { UnitType = UnitType.UMRR_A7, DBM = max, FB = fb.FB, Type = beamType, PRF = prfi });
            }
            else
            {
                foreach (var fb in _FBTabUMRRA7)
                    if (fb.Allowed(beamType) && fb.Allowed(CC))
                        for (int prfi = 0, max2 = beamType.SensorBeamType2PRFCount(); prfi < max2; prfi++)
                            units.Add(new UnitItem { UnitType = UnitType.UMRR_A7, DBM = max, FB = fb.FB, Type = beamType, PRF = prfi });
            }
            return units;
        }

        /// <summary>
        /// The first table row that passes the configuration filter (if any) and matches band, beam
        /// type and country returns true; otherwise the result is false.
        /// </summary>
        private static bool AllowedUMRRA7(int FB, string CC, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            var fw = FWConfigPredefs.getValid(FWConfigID, beamType);
            foreach (var fb in _FBTabUMRRA7)
                if (fw == null || fw.IsAllowed(beamType, CC, fb.FB))
                    if (fb.FB == FB && fb.Allowed(beamType) && fb.Allowed(CC))
                        return true;
            return false;
        }

        /// <summary>
        /// Because isFullPowerAllowedUMRRA7 is true for any predefined configuration, that path is
        /// decided by the configuration and table checks in the loop.
        /// </summary>
        private static bool AllowedFullPowerUMRRA7(int FB, string CC, SensorBeamTypes beamType, int FWConfigID = -1)
        {
            var fw = FWConfigPredefs.getValid(FWConfigID, beamType);
            //if its not allowed at all then return false..
            if (!isFullPowerAllowedUMRRA7(CC, beamType, fw))
                return false;

            ////..otherwise check existing fb-table
            foreach (var fb in _FBTabUMRRA7)
	            if(fw == null || fw.IsAllowedFullPower(beamType, CC, fb.FB))       //if the given configuration is predfined, then return..
                    if (fb.FB == FB && fb.Allowed(beamType) && fb.AllowedFullPower(CC))
                        return true;

            return false;
        }

        #endregion
        #region A4/A7 legacy
        /// <summary>
        /// Maps each A7 band to the beam types that can use it. A row without LimitForBeam
        /// contributes the requested beam itself. A limited row contributes its first limit whose
        /// RF generator type matches the requested beam's RF generator type. Rows with neither are
        /// skipped. Beam types outside the A7 set get an empty dictionary.
        /// </summary>
        private static Dictionary<int, List<SensorBeamTypes>> getPossibleWFIA7(SensorBeamTypes beamType)
        {
            var res = new Dictionary<int, List<SensorBeamTypes>>();
            if (IsValidBeamTypeA7(beamType))
                foreach (var x in _FBTabUMRRA7)
                {
                    SensorBeamTypes fb = SensorBeamTypes.Unknown;
                    if (x.LimitForBeam == null || !x.LimitForBeam.Any())
                        fb = beamType;
                    else
                        foreach (var k in x.LimitForBeam)
                            if (beamType.RFGenBeamType() == k.RFGenBeamType())
                            {
                                fb = k;
                                break;
                            }
                    // Unknown means the row's beam limits exclude this beam's RF generator type,
                    // so the band is left out.
                    if (fb != SensorBeamTypes.Unknown)
                    {
                        // Several table rows may share a band number, so their beam types are
                        // collected in one list.
                        if (!res.ContainsKey(x.FB))
                            res[x.FB] = new List<SensorBeamTypes>();
                        res[x.FB].Add(fb);
                    }
                }
            return res;
        }

        /// <summary>
        /// Swaps the beam type for the variant that band wfi requires. The variant is the first
        /// candidate sharing the RF generator type. If the band has no entry, the beam type comes
        /// back unchanged.
        /// </summary>
        private static SensorBeamTypes AdjustBeamTypeA7(SensorBeamTypes beamType, int wfi)
        {
            var res = getPossibleWFIA7(beamType);
            if (res.ContainsKey(wfi))
                foreach (var x in res[wfi])
                    if (beamType.RFGenBeamType() == x.RFGenBeamType())
                        return x;
            return beamType;
        }
        #endregion

        /// <summary>
        /// The mapping uses the reference beam type. Anything not listed, including unknown beam
        /// types, is treated as 24 GHz.
        /// </summary>
        public static FrequencyBandRegion getFrequencyBandRegion(SensorBeamTypes beamType)
        {
            switch(beamType.ReferenceBeamType())
            {
                case SensorBeamTypes.AntennaType48_HighPower:
                case SensorBeamTypes.AntennaType48_HighPowerPlus:
                case SensorBeamTypes.AntennaType152_W1:
                case SensorBeamTypes.AntennaType164_W0:
                case SensorBeamTypes.AntennaType164_W1:
                case SensorBeamTypes.AntennaType169_W0:
                case SensorBeamTypes.AntennaType150:
                case SensorBeamTypes.AntennaType45_HighPower_WF2:
                case SensorBeamTypes.AntennaType41R_20:
                case SensorBeamTypes.AntennaType43_20:
                case SensorBeamTypes.AntennaType41L_20:
                case SensorBeamTypes.AntennaType38_20:
                case SensorBeamTypes.AntennaType45x_20:
                case SensorBeamTypes.AntennaType39_20:
                case SensorBeamTypes.AntennaType42_20:
                case SensorBeamTypes.AntennaType164_MR_W1:
                case SensorBeamTypes.AntennaType169_mrr_W0:
                case SensorBeamTypes.AntennaType169_MR_W0:
                case SensorBeamTypes.AntennaType171_MR_SPEED:
                case SensorBeamTypes.AntennaType171_MR_DUAL:
                case SensorBeamTypes.AntennaType171_MR_W1:
                case SensorBeamTypes.AntennaType184_W0:
                case SensorBeamTypes.AntennaType184_W1:
                case SensorBeamTypes.AntennaType171_W1: 
                case SensorBeamTypes.AntennaType171_W0:
                case SensorBeamTypes.AntennaType146:
                case SensorBeamTypes.AntennaType46:
                case SensorBeamTypes.AntennaType146_Straight:
                    return FrequencyBandRegion.Band76GHz;
                case SensorBeamTypes.AntennaType157_W0:
                    return FrequencyBandRegion.Band60GHz;
                default:
                    return FrequencyBandRegion.Band24GHz;
            }
        }

        /// <summary>
        /// The 76 GHz and 60 GHz regions count as high-power bands; 24 GHz does not.
        /// </summary>
        public static bool IsHighPowerFrequencyBand(FrequencyBandRegion fbr)
        {
            return FrequencyBandRegion.Band76GHz == fbr || FrequencyBandRegion.Band60GHz == fbr;
        }

        public static bool IsEUCountryCode(string cc)
        {
            // Null, empty or whitespace codes are never EU.
            if (string.IsNullOrWhiteSpace(cc))
                return false;
            ////remove the alternative codes from EU...
            try
            {
                // Only the first two letters are compared, so "de-at" is tested as "DE". A
                // one-character code makes Substring throw and yields false.
                cc = cc.Substring(0, 2).ToUpper();
            }
            catch (Exception)
            {
                return false;
            }
            // The pseudo-code "EU" counts as EU itself. All other codes depend on the EUCodes
            // list.
            if (cc == "EU")
                return true;
            return EUCodes.Contains(cc.ToUpper());
        }

        /// <summary>
        /// Checks if country codes are compatible,
        /// CC = FWConfigPredefs.CountryCode (allowed usage for sensor hardware)
        /// cc = Current Target Country Code (has to be not in conflict with)
        /// </summary>
        /// <param name="cc"></param>
        /// <param name="CC"></param>
        /// <returns></returns>
        public static bool EqualsWhiteListCode(string cc, string CC)
        {
            // Blank, null or one-character codes on either side are treated as compatible.
            if (string.IsNullOrWhiteSpace(cc) || string.IsNullOrWhiteSpace(CC))
                return true;            ////undefined means no restrictions
            ////use uppercase
            try 
            {
                CC = CC.Substring(0, 2).ToUpper();
            }
            catch (Exception)
            {
                return true;
            }
            try
            {
                cc = cc.Substring(0, 2).ToUpper();
            }
            catch (Exception)
            {
                return true;
            }
            // Identical two-letter prefixes always match, including TR with TR.
            if (cc == CC)
                return true;
            
            //Special case, does cover all except US and China
            if (IsEUCountryCode(cc))
            {
                switch (CC)
                {
                    //if sensor is configured for europe, all other european countries are allowed but not USA, Canada, Mexico, Brazil,
                    //Turky, China, Taiwan or Hong Kong
                    case "TR": //turkey
                    case "BR": //brazil
                    case "US": //usa
                    case "CA": //canada
                    case "MX": //mexico
                    case "CN": //china
                    case "ZH": //hongkong
                    case "TW": //taiwan
                        return false;
                    default:
                        return true;
                }
            }

            // The groups are one-way: cc "US" accepts CC "CA", but cc "CA" does not accept CC
            // "US". Turkey matches only itself, which the equality check above already handled.
            switch (cc)
            {
                ////CN or HK or TW -> CN or HK or TW
                case "TW":
                case "CN":
                case "ZH":
                    if (CC.Equals("CN") || CC.Equals("ZH") || CC.Equals("TW"))
                        return true;
                    break;
                ////US, CA, MX or BR -> US, CA, MX or BR
                case "US":
                    if (CC.Equals("US") || CC.Equals("CA") || CC.Equals("MX") || CC.Equals("BR"))
                        return true;
                    break;
                ////CA or MX or BR -> CA or MX or BR
                case "CA":
                    if (CC.Equals("CA") || CC.Equals("MX") || CC.Equals("BR"))
                        return true;
                    break;
                ////Turkey cannot be harmonized with anything
                case "TR":
                    break;
                // Any other target code is compatible only with a hardware code that is itself EU.
                default:
                    ////anything else -> EU
                    return IsEUCountryCode(CC);
            }
            return false;
        }
        #region new structure basem on Expro and Region
        
        public static string getCountryCode(ConfigRegion cR)
        {
            switch (cR)
            {
                case ConfigRegion.China:
                    return "CN";
                case ConfigRegion.US:
                    return "US";
                case ConfigRegion.Turkey:
                    return "TR";
                case ConfigRegion.Canada:
                    return "CA";
                case ConfigRegion.EU:
                    return "EU";
                default:
                    // Unlisted regions resolve from the registration state: "US" when the
                    // protection helper reports a US registration, otherwise an empty code.
                    return ProtectionHelper.Instance.isRegisteredUS ? "US" : "";
            }
        }

        public static ConfigRegion getConfigRegion(int SWConfiguration, int SWExpro)
        {
            // Configuration IDs of 0 or below have no region.
            if (0 >= SWConfiguration) 
                return ConfigRegion.Unknown;

            var val = 0;
            var expro = Unit.EXPROCode.Unknown;
            try
            {
                // An integer cast to an enum keeps its value even when no member matches. Such
                // values fall to the end of the switch.
                expro = (Unit.EXPROCode)SWExpro;
            }
            catch { }

            switch(expro)
            {
                case Unit.EXPROCode.UMRR_11:
                    return FWConfigPredefs.getDef(SWConfiguration, SensorBeamTypes.AntennaType44_HighPower_WF2).Region;
                case Unit.EXPROCode.UMRR_12:
                    return FWConfigPredefs.getDef(SWConfiguration, SensorBeamTypes.AntennaType48_HighPower).Region;
                case Unit.EXPROCode.UMRR_A1:
                    return FWConfigPredefs.getDef(SWConfiguration, SensorBeamTypes.AntennaType184_W0).Region;
                case Unit.EXPROCode.UMRR_A4:
                    return FWConfigPredefs.getDef(SWConfiguration, SensorBeamTypes.AntennaType171_W0).Region;
                case Unit.EXPROCode.UMRR_A7:
                    return FWConfigPredefs.getDef(SWConfiguration, SensorBeamTypes.AntennaType157_W0).Region;
            }
            // val is still 0 here, so any other EXPRO code returns the ConfigRegion whose
            // underlying value is 0.
            return (0 > val || 5 < val) ? ConfigRegion.Unknown : (ConfigRegion)val;
        }

        public static TMApplication getAppID(int SWConfiguration, int SWExpro)
        {
            // Unlike getConfigRegion, configuration ID 0 passes this check; only negative IDs
            // return Unknown.
            if (0 > SWConfiguration)
                return TMApplication.Unknown;

            var expro = Unit.EXPROCode.Unknown;
            try
            {
                expro = (Unit.EXPROCode)SWExpro;
            }
            catch { }

            // Only the two families below have application IDs. Every other EXPRO code returns
            // Unknown.
            switch (expro)
            {
                //return A11-Application
                case Unit.EXPROCode.UMRR_11: 
                    return FWConfigPredefs.getDef(SWConfiguration, SensorBeamTypes.AntennaType44_HighPower_WF2).App;
                //return A12-Application
                case Unit.EXPROCode.UMRR_12:
                    return FWConfigPredefs.getDef(SWConfiguration, SensorBeamTypes.AntennaType48_HighPower).App;
            }
            return TMApplication.Unknown;
        }

        public static SensorBeamTypes getDefBeam(int SWExpro)
        {
            var expro = Unit.EXPROCode.Unknown;
            try
            {
                expro = (Unit.EXPROCode)SWExpro;
            }
            catch { }
            // Default beams exist only for these two EXPRO codes; the rest map to Unknown.
            switch(expro)
            {
                case Unit.EXPROCode.UMRR_11:
                    return SensorBeamTypes.AntennaType44_HighPower_WF2;
                case Unit.EXPROCode.UMRR_12:
                    return SensorBeamTypes.AntennaType48_HighPower;
                default:
                    return SensorBeamTypes.Unknown;
            }
        }

        private static Dictionary<ConfigRegion, ConfigPermission> InitPermissions()
        {
            // Every known region starts with an empty permission entry, so the lists below can be
            // indexed directly.
            var P = new Dictionary<ConfigRegion, ConfigPermission> {
                { ConfigRegion.Unknown, new ConfigPermission()},
                { ConfigRegion.Turkey, new ConfigPermission()},
                { ConfigRegion.EU, new ConfigPermission()},
                { ConfigRegion.US, new ConfigPermission()},
                { ConfigRegion.Canada, new ConfigPermission()},
                { ConfigRegion.China, new ConfigPermission()}
            };

            P[ConfigRegion.Unknown].CCWhiteList.Add("");
            P[ConfigRegion.Turkey].CCWhiteList.Add("");
            // Turkey's blacklist must be filled before the EU and China entries copy it. AddRange
            // copies the entries present at that moment, so later additions to Turkey do not reach
            // them.
            P[ConfigRegion.Turkey].CCBlackList.AddRange(new string[] { "US", "CA", "MX", "BR", "AE" });

            P[ConfigRegion.EU].CCWhiteList.Add("");
            // The EU blocks everything Turkey blocks, plus Turkey itself.
            P[ConfigRegion.EU].CCBlackList.AddRange(P[ConfigRegion.Turkey].CCBlackList);
            P[ConfigRegion.EU].CCBlackList.AddRange(new string[] { "TR" });

            // US and Canada rely on their whitelists alone and have no blacklist entries.
            P[ConfigRegion.US].CCWhiteList.AddRange(new string[] { "US", "CA", "MX", "BR" });

            P[ConfigRegion.Canada].CCWhiteList.AddRange(new string[] { "CA", "MX", "BR" });

            P[ConfigRegion.China].CCWhiteList.Add("");
            // China gets the same blacklist as the EU: Turkey's list plus TR.
            P[ConfigRegion.China].CCBlackList.AddRange(P[ConfigRegion.Turkey].CCBlackList);
            P[ConfigRegion.China].CCBlackList.Add("TR");

            return P;
        }

        /// <summary>
        /// Adds entries to the shared Permissions dictionary and creates the region entry first if
        /// it is missing. Entries are appended without removing duplicates, which does not change
        /// later Contains checks. Null or empty lists leave the entry untouched.
        /// </summary>
        private static void AddPermissions(ConfigRegion region, List<string> whiteList, List<string> blackList = null)
        {
            if (!Permissions.ContainsKey(region))
                Permissions[region] = new ConfigPermission();

            if (whiteList != null && whiteList.Any())
                Permissions[region].CCWhiteList.AddRange(whiteList);
            if (blackList != null && blackList.Any())
                Permissions[region].CCBlackList.AddRange(blackList);
        }

        public static bool isAllowed(ConfigRegion region, string CC) 
        {
            // An unknown region is rejected before the blank-code rule, so a blank code with a
            // missing region still returns false.
            if (!Permissions.ContainsKey(region))
                return false;

            if (string.IsNullOrWhiteSpace(CC))       ////undefined means no restrictions
                return true;
            
            // A code must be whitelisted and not blacklisted; both checks use CCComparer rather
            // than plain string equality.
            return Permissions[region].CCWhiteList.Contains(CC, CCComparer) && !Permissions[region].CCBlackList.Contains(CC, CCComparer);
        }

        public static bool isAllowed(FrequencyBandRegion fbr, string CC) {
            // 24 GHz bands are allowed everywhere. Other bands are refused only for the US, CA, MX
            // and BR codes, compared in upper case.
            if (FrequencyBandRegion.Band24GHz == fbr)
                return true;
            return !(new string[] { "US", "CA", "MX", "BR" }.Contains(CC.ToUpper()));
        }

        public static bool isFCC(List<string> restrictions)
        {
            if (restrictions == null)
                return false;

            // The match is exact and case-sensitive, so "us" does not count. An empty list returns
            // false.
            return restrictions.Any(new string[] { "US", "CA", "MX", "BR" }.Contains);
        }

        #endregion
        #region pre configurations needed for frequency
        public static SensorBeamTypes FrequencySettingsRefType(SensorBeamTypes beam)
        {
            // Variants are reduced to their reference type first, so the grouping below only needs
            // to list reference types.
            beam = beam.ReferenceBeamType();
            // Beam types that share frequency settings map to one representative, for example
            // AntennaType39_20 to AntennaType42_20. Unlisted types stand for themselves.
            switch (beam)
            {
                case SensorBeamTypes.AntennaType29:
                case SensorBeamTypes.AntennaType30:
                case SensorBeamTypes.AntennaType31:
                case SensorBeamTypes.AntennaType32:
                case SensorBeamTypes.AntennaType32_13:
                case SensorBeamTypes.AntennaType29plus:
                case SensorBeamTypes.AntennaType32plus:
                    return SensorBeamTypes.AntennaType29;
                case SensorBeamTypes.AntennaType38_20:
                case SensorBeamTypes.AntennaType39_20:
                case SensorBeamTypes.AntennaType43_20:
                    return SensorBeamTypes.AntennaType42_20;
                case SensorBeamTypes.AntennaType45x_20:
                    return SensorBeamTypes.AntennaType45_HighPower_WF2;
                case SensorBeamTypes.AntennaType41R_20:
                case SensorBeamTypes.AntennaType41L_20:
                    return SensorBeamTypes.AntennaType41R_20;
                case SensorBeamTypes.AntennaType146:
                case SensorBeamTypes.AntennaType146_Straight:
                case SensorBeamTypes.AntennaType46:
                    return SensorBeamTypes.AntennaType146;
                default:
                    return beam;
            }
        }

        private static SensorBeamTypes EnsureBeamType(UnitType type, SensorBeamTypes beamType)
        {
            // An Unknown beam is replaced by the default beam of the unit type. Unit types without
            // a default here fall through and return the reference type of Unknown.
            if (SensorBeamTypes.Unknown.Equals(beamType))
                switch (type)
                {
                    case UnitType.UMRR_11: return SensorBeamTypes.AntennaType44_HighPower_WF2;
                    case UnitType.UMRR_12: return SensorBeamTypes.AntennaType48_HighPower;
                    case UnitType.UMRR_9D: return SensorBeamTypes.AntennaType152_W1;
                    case UnitType.UMRR_A1: return SensorBeamTypes.AntennaType184_W0;
                    case UnitType.UMRR_A4: return SensorBeamTypes.AntennaType171_W1;
                    case UnitType.UMRR_A7: return SensorBeamTypes.AntennaType157_W0;
                    case UnitType.UMRR_9F: return SensorBeamTypes.AntennaType169_W0;
                }  
            return beamType.ReferenceBeamType();
        }

        public static bool AllowedBeamType(SensorBeamTypes beamType, int FWConfigID = -1)
        {
            // Without a predefined configuration every beam type is accepted; otherwise its
            // reference type must be among the configuration's Beams.
            var fw = FWConfigPredefs.getValid(FWConfigID, beamType);
            //if no predefined sensor configuration does exists, its allowed
            if (fw == null)
                return true;
            return fw.Beams.Contains(beamType.ReferenceBeamType());
        }
        
        /// <summary>
        /// Adjust the configuration to the existing configurations
        /// </summary>
        /// <param name="type"></param>
        /// <param name="beamType"></param>
        /// <param name="region"></param>
        /// <param name="appID"></param>
        /// <param name="FWConfigID">Configuration-ID</param>
        /// <returns></returns>
        public static bool AdjustFWConfiguration(UnitType type, SensorBeamTypes beamType, ConfigRegion region, TMApplication appID, ref int FWConfigID)
        {
            // Only UMRR_RR family units have firmware configurations to adjust. For other units
            // the method returns false and FWConfigID is left as it was.
            if (!Unit.IsFamilyUMRR_RR(type))
                return false;
            return FWConfigPredefs.AdjustFWConfiguration(EnsureBeamType(type, beamType), region, appID, ref FWConfigID);
        }
        /// <summary>
        /// Adjust the configuration data in min. the sensor gets new info about Beamtype, Region and Applicatoin are changed - but NOT Frequency Band
        /// </summary>
        /// <param name="type"></param>
        /// <param name="beamType"></param>
        /// <param name="FWConfig"></param>
        /// <param name="region"></param>
        /// <param name="appID"></param>
        /// <returns></returns>
        public static bool AdjustData(UnitType type, SensorBeamTypes beamType, int FWConfig, ref ConfigRegion region, ref TMApplication appID)
        {
            // Non-family units return false and leave region and appID untouched. Otherwise the
            // beam type is normalised by EnsureBeamType before the lookup.
            if (!Unit.IsFamilyUMRR_RR(type))
                return false;
            return FWConfigPredefs.AdjustFWConfiguration(EnsureBeamType(type, beamType), FWConfig, ref region, ref appID);
        }
        #endregion
    }
}
