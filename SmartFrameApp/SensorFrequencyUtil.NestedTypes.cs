/*
 * Holds the helper types that SensorFrequencyUtil uses to decide whether a frequency band may be
 * used. The check depends on the country codes, the beam type and whether full power is allowed.
 * It also defines a country-code comparer that treats blank codes as a global wildcard, and enums
 * for regions, bands and traffic applications. FrequencyBandParameter's AllowedFullPower builds on
 * its Allowed check, so a forbidden band is never reported as allowed at full power.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartFrame.Basic;

namespace SmartFrame
{
    public static partial class SensorFrequencyUtil
    {
        private class FrequencyBandParameter
        {
            /// <summary>
            /// The checks compare ForbiddenIn and Limit13In to this list by reference. A field
            /// counts as "everywhere" only when it holds this exact instance; a separate list
            /// containing "*" is treated as an ordinary code list.
            /// </summary>
            public static List<string> Everywhere = new List<string>() { "*" };

            public int FB;
            public double Frequency;
            public double MaxFrequency;
            public int FI;
            public List<string> ForbiddenIn = null;
            public List<string> Limit13In = null;
            public List<SensorBeamTypes> LimitForBeam = null;
            public FrequencyBandUseFlags Use;

            /// <summary>
            /// A null or empty restriction list falls back to the global check alone. Otherwise
            /// every code must pass, so ["DE","US"] fails if ForbiddenIn contains "US".
            /// </summary>
            public bool Allowed(List<string> regionRestrictions)
            {
                if (regionRestrictions == null || regionRestrictions.Count == 0)
                    return ForbiddenIn != Everywhere;

                foreach (var cc in regionRestrictions)
                    if (!Allowed(cc))
                        return false;
                return true;
            }

            public bool Allowed(string CC)
            {
                // The code is upper-cased before the lookup, so entries in ForbiddenIn only match
                // if they are stored in upper case.
                if (!string.IsNullOrEmpty(CC))
                    return ForbiddenIn != Everywhere && !ForbiddenIn.Contains(CC.ToUpper());
                else
                    return ForbiddenIn != Everywhere;
            }

            public bool AllowedFullPower(List<string> regionRestrictions)
            {
                if (regionRestrictions == null || regionRestrictions.Count == 0)
                    return ForbiddenIn != Everywhere && Limit13In != Everywhere;

                foreach (var cc in regionRestrictions)
                    if (!AllowedFullPower(cc))
                        return false;
                return true;
            }

            public bool AllowedFullPower(string CC)
            {
                // Full power is tested only after the plain permission check passes, so a code
                // listed in ForbiddenIn returns false before Limit13In is consulted.
                if (Allowed(CC))
                {
                    if (!string.IsNullOrEmpty(CC))
                        return Limit13In != Everywhere && !Limit13In.Contains(CC.ToUpper());
                    else
                        return Limit13In != Everywhere;
                }
                return false;
            }

            public bool Allowed(SensorBeamTypes beamType)
            {
                // A null or empty LimitForBeam means the band has no beam restriction. Otherwise
                // the beam type's FrequencySettingsRefType value must appear in the list.
                return LimitForBeam == null || LimitForBeam.Count == 0 || LimitForBeam.Contains(FrequencySettingsRefType(beamType));
            }
        }

        private class ConfigPermission
        {
            public List<string> CCWhiteList = new List<string>();
            public List<string> CCBlackList = new List<string>();
            public Func<SensorBeamTypes, bool> Allowed;
            public Func<SensorBeamTypes, bool> AllowedFullPower;
        }

        public class CCEqualityComparer : IEqualityComparer<string>
        {
            /// <summary>
            /// A blank code on either side matches any code.
            /// </summary>
            public bool Equals(string s1, string s2)
            {
                // if s1==null || s2==null then it should meet the equal condition true
                // as global setting
                if (string.IsNullOrWhiteSpace(s1) || string.IsNullOrWhiteSpace(s2)) return true;
                return s1.Equals(s2, StringComparison.InvariantCultureIgnoreCase);
            }

            public int GetHashCode(string s)
            {
                // All blank strings hash to 0, and other strings are hashed with the same
                // invariant case-insensitive rule that Equals uses, so "us" and "US" produce the
                // same hash.
                return string.IsNullOrWhiteSpace(s) ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(s);
            }
        }

        public enum ConfigRegion
        {
            Unknown = -1,
            EU = 0,
            China = 1,
            US = 2,
            Turkey = 3,
            Canada = 5,
        }
        public enum FrequencyBandRegion
        {
            /// <summary>
            /// Each value equals the band's frequency in GHz, as given in the member name.
            /// </summary>
            Band24GHz = 24,
            Band60GHz = 60,
            Band76GHz = 76,
        }
        [System.ComponentModel.TypeConverter(typeof(ResourceEnumConverter))]
        public enum TMApplication
        {
            Unknown = -1,
            /// <summary>
            /// Short and long names share the same value, so they are interchangeable when values
            /// are compared. .NET does not define which of the shared names a value formats back
            /// to.
            /// </summary>
            IS = 0, Intersection=0,
            HW = 1, Highway =1,
            Enf = 2, SpeedEnf=2,
            RedLightEnf = 3,
            SB = 4, StopBar =4,
            IS_4D = 5, Intersection_4D = 5,
            HW_4D = 6, Highway_4D =6,
            Enf_4D = 7, SpeedEnf_4D = 7,
            RedLightEnf_4D = 8,
            // Sensor applications the TMEM configurator treats apart.
            SRR4_TriSens = 9,
            TM500SENSOR = 10,
        }

    }
}
