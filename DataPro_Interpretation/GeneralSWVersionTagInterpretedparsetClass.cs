/*
 * Holds one parsed software version tag as untyped fields and turns them into dictionaries and
 * dotted text. GetValuesDictionary exposes every field by its own name, while GetStartPattern,
 * GetRelease and GetInterrimRelease format subsets of them and report missing or unparsable values
 * through an out flag. GetRelease and GetInterrimRelease both build their text through
 * SafeAddObject, which puts a named null marker in place of any missing part. The formatting
 * methods read the instance passed in, and its fields are not changed by them.
 */
using System;
using System.Collections.Generic;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    public class GeneralSWVersionTagInterpretedparsetClass : ICloneable
    {
        /// <summary>
        /// Builds a name-to-value map of the 14 fields, using keys that match the field names. A
        /// null argument gives back an empty dictionary instead of failing.
        /// </summary>
        public static Dictionary<string,object> GetValuesDictionary(GeneralSWVersionTagInterpretedparsetClass SwVerTagWorkparset)
        {
            Dictionary<string, object> dicTemp = new Dictionary<string, object>();
            if (SwVerTagWorkparset != null)
            {
                dicTemp.Add("u16_start_pattern", SwVerTagWorkparset.u16_start_pattern);
                dicTemp.Add("u16_tag_type", SwVerTagWorkparset.u16_tag_type);
                dicTemp.Add("u8_release_type", SwVerTagWorkparset.u8_release_type);
                dicTemp.Add("u8_main_release_tag1", SwVerTagWorkparset.u8_main_release_tag1);
                dicTemp.Add("u8_main_release_tag2", SwVerTagWorkparset.u8_main_release_tag2);
                dicTemp.Add("u8_main_release_tag3", SwVerTagWorkparset.u8_main_release_tag3);
                dicTemp.Add("u8_interim_release_tag1", SwVerTagWorkparset.u8_interim_release_tag1);
                dicTemp.Add("u8_interim_release_tag2", SwVerTagWorkparset.u8_interim_release_tag2);
                dicTemp.Add("u16_customer_id", SwVerTagWorkparset.u16_customer_id);
                dicTemp.Add("u16_application", SwVerTagWorkparset.u16_application);
                dicTemp.Add("u16_expro", SwVerTagWorkparset.u16_expro);
                dicTemp.Add("u16_configuration", SwVerTagWorkparset.u16_configuration);
                dicTemp.Add("u16_compiler_type", SwVerTagWorkparset.u16_compiler_type);
                dicTemp.Add("u16_software_type", SwVerTagWorkparset.u16_software_type);
            }
            return dicTemp;
        }
        public static string GetStartPattern
                                      (GeneralSWVersionTagInterpretedparsetClass wps
                                    , string strFormat
                                    , out bool bErrorOut)
        {
            bErrorOut = false;
            Int16 i16Temp = 0;
            // The value is turned to text and parsed as a signed 16-bit number, so only values
            // from -32768 to 32767 succeed. A null field gives null text, which makes the parse
            // fail.
            bErrorOut = !Int16.TryParse(wps.u16_start_pattern?.ToString(), out i16Temp);
            if (bErrorOut)
            {
                // Tells a missing value apart from one that is present but not parsable. Either
                // way the message is returned in place of a formatted number.
                if (wps.u16_start_pattern == null)
                {
                    return "Start Pattern is null";
                }
                else
                {
                    return "Start Pattern Parse failed for: " + wps.u16_start_pattern?.ToString();
                }
            }
            else
            {
                // strFormat is a standard .NET numeric format string, so "X4" turns 255 into
                // "00FF".
                return i16Temp.ToString(strFormat);
            }
        }

        public static string GetRelease(GeneralSWVersionTagInterpretedparsetClass wps, out bool bErrorOut)
        {
            String strTemp = String.Empty;
            // The error flag is set before the string is built, and it is true if any one of the
            // four parts is null. The string is still built in full either way.
            bErrorOut = wps.u8_release_type == null || wps.u8_main_release_tag1 == null
                        || wps.u8_main_release_tag2 == null || wps.u8_main_release_tag3 == null;
            // The four parts are always appended in this order, and each is followed by the
            // separator, so 1, 2, 3, 4 gives "1.2.3.4." with a trailing dot. If tag1 is null the
            // result is "1.u8_main_release_tag1 == null.3.4.".
            SafeAddObject(ref strTemp, ref wps.u8_release_type, "u8_release_type");
            SafeAddObject(ref strTemp, ref wps.u8_main_release_tag1, "u8_main_release_tag1");
            SafeAddObject(ref strTemp, ref wps.u8_main_release_tag2, "u8_main_release_tag2");
            SafeAddObject(ref strTemp, ref wps.u8_main_release_tag3, "u8_main_release_tag3");
            return strTemp;
        }
        public static string GetInterrimRelease(GeneralSWVersionTagInterpretedparsetClass wps, out bool bErrorOut)
        {
            String strTemp = String.Empty;
            // Works like GetRelease but covers only the two interim tags, so 5 and 6 give "5.6.".
            bErrorOut = wps.u8_interim_release_tag1 == null || wps.u8_interim_release_tag2 == null;
            SafeAddObject(ref strTemp, ref wps.u8_interim_release_tag1, "u8_interim_release_tag1");
            SafeAddObject(ref strTemp, ref wps.u8_interim_release_tag2, "u8_interim_release_tag2");
            return strTemp;
        }

        /// <summary>
        /// Appends a non-null value followed by the separator to strTemp. The field is passed by
        /// ref.
        /// </summary>
        private static void SafeAddObject(ref String strTemp
                                        , ref Object objTemp
                                        , String strObjName)
        {
            // Writing a named null marker keeps every part in its place in the dotted string, so a
            // caller can still see which part was missing.
            if (objTemp == null)
            {
                strTemp += strObjName + " == null" + strTagSeparator;
            }
            else
            {
                strTemp += objTemp.ToString() + strTagSeparator;
            }
        }

        public Object Clone()
        {
            // MemberwiseClone makes a shallow copy, so the clone's fields refer to the same boxed
            // values or objects as the original's.
            return MemberwiseClone() as GeneralSWVersionTagInterpretedparsetClass;
        }

        [System.ComponentModel.Description("u16_start_pattern")]
        public Object u16_start_pattern;
        [System.ComponentModel.Description("u16_tag_type")]
        public Object u16_tag_type;
        [System.ComponentModel.Description("u8_release_type")]
        public Object u8_release_type;
        [System.ComponentModel.Description("u8_main_release_tag1")]
        public Object u8_main_release_tag1;
        [System.ComponentModel.Description("u8_main_release_tag2")]
        public Object u8_main_release_tag2;
        [System.ComponentModel.Description("u8_main_release_tag3")]
        public Object u8_main_release_tag3;
        [System.ComponentModel.Description("u8_interim_release_tag1")]
        public Object u8_interim_release_tag1;
        [System.ComponentModel.Description("u8_interim_release_tag2")]
        public Object u8_interim_release_tag2;
        [System.ComponentModel.Description("u16_customer_id")]
        public Object u16_customer_id;
        [System.ComponentModel.Description("u16_application")]
        public Object u16_application;
        [System.ComponentModel.Description("u16_expro")]
        public Object u16_expro;
        [System.ComponentModel.Description("u16_configuration")]
        public Object u16_configuration;
        [System.ComponentModel.Description("u16_compiler_type")]
        public Object u16_compiler_type;
        [System.ComponentModel.Description("u16_software_type")]
        public Object u16_software_type;
        /// <summary>
        /// This separator is shared by all instances and is appended after every part by
        /// SafeAddObject.
        /// </summary>
        private static String strTagSeparator = ".";
    }
}
