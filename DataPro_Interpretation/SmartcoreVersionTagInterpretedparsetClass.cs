/*
 * Holds the interpreted fields of a Smartcore version tag as untyped objects and turns them into a
 * name/value dictionary or into display strings. GetRelease and GetInterrimRelease build
 * dot-separated strings by passing each field to SafeAddObject. SafeAddObject writes the field's
 * name in place of a missing value, so a string is still produced when fields are null.
 * GetStartPattern instead returns an error message. Clone gives a shallow copy whose fields refer
 * to the same objects as the source.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    /// <summary>Smartcore version tag interpreted. It contain all interpreted workparameter.
    /// </summary>
    public class SmartcoreVersionTagInterpretedparsetClass : ICloneable
    {
        /// <summary>
        /// Every field is typed object, so any value can be stored; the string methods below use it
        /// only through ToString and null checks, except the start pattern, which must parse as a
        /// 16-bit signed integer.
        /// </summary>
        [Description("SmartcoreVersionTag_Start_Pattern")]
        public object SmartcoreVersionTag_Start_Pattern;
        [Description("SmartcoreVersionTag_Tag_Type")]
        public object SmartcoreVersionTag_Tag_Type;
        [Description("SmartcoreVersionTag_Release_Type")]
        public object SmartcoreVersionTag_Release_Type;
        [Description("SmartcoreVersionTag_Main_Release_Tag1")]
        public object SmartcoreVersionTag_Main_Release_Tag1;
        [Description("SmartcoreVersionTag_Main_Release_Tag2")]
        public object SmartcoreVersionTag_Main_Release_Tag2;
        [Description("SmartcoreVersionTag_Main_Release_Tag3")]
        public object SmartcoreVersionTag_Main_Release_Tag3;
        [Description("SmartcoreVersionTag_Interim_Release_Tag1")]
        public object SmartcoreVersionTag_Interim_Release_Tag1;
        [Description("SmartcoreVersionTag_Interim_Release_Tag2")]
        public object SmartcoreVersionTag_Interim_Release_Tag2;
        [Description("SmartcoreVersionTag_Expro")]
        public object SmartcoreVersionTag_Expro;
        [Description("SmartcoreVersionTag_Configuration")]
        public object SmartcoreVersionTag_Configuration;
        [Description("SmartcoreVersionTag_Compiler_Type")]
        public object SmartcoreVersionTag_Compiler_Type;
        [Description("SmartcoreVersionTag_CAN_Baudrate")]
        public object SmartcoreVersionTag_CAN_Baudrate;
        [Description("SmartcoreVersionTag_RS485_Baudrate")]
        public object SmartcoreVersionTag_RS485_Baudrate;
        [Description("SmartcoreVersionTag_Default_Interface")]
        public object SmartcoreVersionTag_Default_Interface;
        [Description("SmartcoreVersionTag_Password_Option")]
        public object SmartcoreVersionTag_Password_Option;
        [Description("SmartcoreVersionTag_POE_Option")]
        public object SmartcoreVersionTag_POE_Option;
        [Description("SmartcoreVersionTag_Start_Time")]
        public object SmartcoreVersionTag_Start_Time;
        [Description("SmartcoreVersionTag_Default_CAN_ID")]
        public object SmartcoreVersionTag_Default_CAN_ID;

        /// <summary>Get a dictionary of all interpreted parameter values
        /// </summary>
        public static Dictionary<string, object> GetValuesDictionary(SmartcoreVersionTagInterpretedparsetClass SCVerTagWorkparset)
        {
            // A null argument yields an empty dictionary, not null, so callers can enumerate the
            // result without a check.
            Dictionary<string, object> wps_value = new Dictionary<string, object>();
            if (SCVerTagWorkparset != null)
            {
                // The keys differ from the field names; consumers look values up by these 18 keys,
                // so renaming one breaks them.
                wps_value.Add("u16_start_pattern", SCVerTagWorkparset.SmartcoreVersionTag_Start_Pattern);
                wps_value.Add("u16_tag_type", SCVerTagWorkparset.SmartcoreVersionTag_Tag_Type);
                wps_value.Add("u8_release_type", SCVerTagWorkparset.SmartcoreVersionTag_Release_Type);
                wps_value.Add("u8_main_release_tag1", SCVerTagWorkparset.SmartcoreVersionTag_Main_Release_Tag1);
                wps_value.Add("u8_main_release_tag2", SCVerTagWorkparset.SmartcoreVersionTag_Main_Release_Tag2);
                wps_value.Add("u8_main_release_tag3", SCVerTagWorkparset.SmartcoreVersionTag_Main_Release_Tag3);
                wps_value.Add("u8_interim_release_tag1", SCVerTagWorkparset.SmartcoreVersionTag_Interim_Release_Tag1);
                wps_value.Add("u8_interim_release_tag2", SCVerTagWorkparset.SmartcoreVersionTag_Interim_Release_Tag2);
                wps_value.Add("u16_expro", SCVerTagWorkparset.SmartcoreVersionTag_Expro);
                wps_value.Add("u16_configuration", SCVerTagWorkparset.SmartcoreVersionTag_Configuration);
                wps_value.Add("u16_compiler_type", SCVerTagWorkparset.SmartcoreVersionTag_Compiler_Type);
                wps_value.Add("u16_can_baudrate", SCVerTagWorkparset.SmartcoreVersionTag_CAN_Baudrate);
                wps_value.Add("u16_rs485_baudrate", SCVerTagWorkparset.SmartcoreVersionTag_RS485_Baudrate);
                wps_value.Add("u16_default_interface", SCVerTagWorkparset.SmartcoreVersionTag_Default_Interface);
                wps_value.Add("u16_password_option", SCVerTagWorkparset.SmartcoreVersionTag_Password_Option);
                wps_value.Add("u16_POE_Option", SCVerTagWorkparset.SmartcoreVersionTag_POE_Option);
                wps_value.Add("u16_start_time", SCVerTagWorkparset.SmartcoreVersionTag_Start_Time);
                wps_value.Add("u16_Default_CanID", SCVerTagWorkparset.SmartcoreVersionTag_Default_CAN_ID);
            }
            return wps_value;
        }

        /// <summary>
        /// wps itself is dereferenced without a check and must not be null; on success bErrorOut is
        /// false and the number is formatted, otherwise bErrorOut is true and a message is returned
        /// in place of the number.
        /// </summary>
        public static string GetStartPattern(SmartcoreVersionTagInterpretedparsetClass wps, string strFormat, out bool bErrorOut)
        {
            bErrorOut = false;
            short temp = 0;
            // The value is parsed from its ToString text, so a boxed 1234 with strFormat "X4"
            // gives "04D2", while 40000 exceeds the Int16 range and fails.
            bErrorOut = !Int16.TryParse(wps.SmartcoreVersionTag_Start_Pattern?.ToString(), out temp);
            if (bErrorOut)
            {
                // Separates a missing value from one whose text could not be parsed, so the
                // message says which case occurred.
                if (wps.SmartcoreVersionTag_Start_Pattern == null)
                {
                    return "Start Pattern is null";
                }
                else
                {
                    return ("Start Pattern Parse failed for: " + wps.SmartcoreVersionTag_Start_Pattern?.ToString());
                }
            }
            return (temp.ToString(strFormat));
        }

        #region Static Versionstring functions

        /// <summary>
        /// Appended after every part, including the last, so formatted strings end with a dot.
        /// </summary>
        static string strTagSeparator = ".";

        /// <summary>
        /// Function to get the firmware release as dot-separated tags
        /// </summary>
        /// <returns>formatted Firmware-Release-String</returns>
        public static String GetRelease(SmartcoreVersionTagInterpretedparsetClass wps, out bool bErrorOut)
        {
            // The error flag is set from null checks before the string is built, and building
            // continues regardless; with values 1, 2, 3 and null the result is
            // "1.2.3.u8_main_release_tag3 == null." and bErrorOut is true.
            bErrorOut = wps.SmartcoreVersionTag_Release_Type == null || wps.SmartcoreVersionTag_Main_Release_Tag1 == null
                || wps.SmartcoreVersionTag_Main_Release_Tag2 == null || wps.SmartcoreVersionTag_Main_Release_Tag3 == null;
            String sRelease = String.Empty;
            // The order of these calls is the order of parts in the string; with all four set to
            // 1, 2, 3, 4 the result is "1.2.3.4.".
            SafeAddObject(ref sRelease, ref wps.SmartcoreVersionTag_Release_Type, "u8_release_type");
            SafeAddObject(ref sRelease, ref wps.SmartcoreVersionTag_Main_Release_Tag1, "u8_main_release_tag1");
            SafeAddObject(ref sRelease, ref wps.SmartcoreVersionTag_Main_Release_Tag2, "u8_main_release_tag2");
            SafeAddObject(ref sRelease, ref wps.SmartcoreVersionTag_Main_Release_Tag3, "u8_main_release_tag3");
            return sRelease;
        }

        public static String GetInterrimRelease(SmartcoreVersionTagInterpretedparsetClass wps, out bool bErrorOut)
        {
            // Same scheme as GetRelease with two parts: values 5 and 0 give "5.0." with bErrorOut
            // false.
            bErrorOut = wps.SmartcoreVersionTag_Interim_Release_Tag1 == null || wps.SmartcoreVersionTag_Interim_Release_Tag2 == null;
            String sInterrimRelease = String.Empty;
            SafeAddObject(ref sInterrimRelease, ref wps.SmartcoreVersionTag_Interim_Release_Tag1, "u8_interim_release_tag1");
            SafeAddObject(ref sInterrimRelease, ref wps.SmartcoreVersionTag_Interim_Release_Tag2, "u8_interim_release_tag2");
            return sInterrimRelease;
        }

        /// <summary>
        /// The object is passed by ref but never reassigned here; only strTemp is extended.
        /// </summary>
        private static void SafeAddObject(ref String strTemp, ref Object objTemp, String strObjName)
        {
            if (objTemp == null)
            {
                // Concatenating a null object contributes an empty string, so only the field name,
                // " == null" and the separator are appended.
                String objNull = objTemp + strObjName + " == null" + strTagSeparator;
                strTemp = strTemp + objNull;
                return;
            }
            // Non-null values are appended as their ToString text, so the output depends on
            // whatever type the caller stored in the field.
            strTemp = strTemp + objTemp + strTagSeparator;
        }

        #endregion Static Versionstring functions

        #region Clone-method
        public object Clone()
        {
            // MemberwiseClone copies the field references only, so a clone and its source point to
            // the same stored objects, and a mutable object stored in a field is shared between
            // them.
            return this.MemberwiseClone() as SmartcoreVersionTagInterpretedparsetClass;
        }
        #endregion Clone-method
    }
}
