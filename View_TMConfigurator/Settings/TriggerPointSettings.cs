/*
 * Defines the integer back-value keys of a trigger point and how one is created, copied,
 * serialized and validated. The default constructor starts with PresenceDetection, every vehicle
 * class and fixed raw offsets, and the copy constructor goes through the public properties and the
 * packed classes-and-app value. The serialization pair writes named integers and reads them back
 * only when the base reports the old format. CheckForErrors picks which min/max pairs to check
 * from the trigger app and appends a message for each bad pair through CheckValues.
 */
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.Serialization;


namespace SmartFrame.Modules.View.TMConfigurator.Settings
{
    /// <summary>
    /// this class can be used as field of another class (e.g. TargetManagementSettings) - use a 
    /// "List of TriggerPointSettings" ("List" needed for "Collection Editor")
    /// </summary>
    [Serializable]
    public partial class TriggerPointSettings : IntegerBackSettings
    {
        /// <summary>
        /// Keys of the values kept as integers in BackValueList.
        /// </summary>
        public enum BackValue
        {
            /// <summary>
            /// Each member's position gives its integer index in BackValueList;
            /// PARAM_CLASSES_TRIGGER is the packed classes-and-app value.
            /// </summary>
            PARAM_CLASSES_TRIGGER,
            PARAM_SPEED_OFFSET_MIN,
            PARAM_SPEED_OFFSET_MAX,
            PARAM_TIME_OFFSET_MIN,
            PARAM_TIME_OFFSET_MAX,
            PARAM_RANGE_OFFSET_MIN,
            PARAM_RANGE_OFFSET_MAX
        }

        public TriggerPointSettings()
        {
            PredefinedTriggerApp = PredefinedTriggerApps.PresenceDetection;

            // The Contains check keeps each class only once in the list.
            foreach (VehicleClasses vehClass in Enum.GetValues(typeof(VehicleClasses)))
            {
                if (VehicleClassesToUse.Contains(vehClass))
                    continue;
                VehicleClassesToUse.Add(vehClass);
            }
            // update bit field
            SetBackValue((int)BackValue.PARAM_CLASSES_TRIGGER, GetObjectClassAndTriggerAppBits());
            // The packed value set just above passes through the SetBackValue override into the
            // list and app; the offsets here are raw integers, which the float properties convert
            // with their scale.
            SetBackValue((int)BackValue.PARAM_SPEED_OFFSET_MIN, 0);
            SetBackValue((int)BackValue.PARAM_SPEED_OFFSET_MAX, 3000);
            SetBackValue((int)BackValue.PARAM_TIME_OFFSET_MIN, 0);
            SetBackValue((int)BackValue.PARAM_TIME_OFFSET_MAX, 0);
            SetBackValue((int)BackValue.PARAM_RANGE_OFFSET_MIN, 0);
            SetBackValue((int)BackValue.PARAM_RANGE_OFFSET_MAX, 200);

            //enabled by default
            RangeOffsetUsesMZSOffsets = true;
        }

        /// <summary>
        /// Copies relay, tone frequency, speed direction and the six offsets through their
        /// properties, then the classes and app through their packed value; EnableTone,
        /// TriggerSetting and the queue and wrong-direction values keep their defaults.
        /// </summary>
        public TriggerPointSettings(TriggerPointSettings tps)
        {
            ToneFrequency = tps.ToneFrequency;
            AssignedToRelay = tps.AssignedToRelay;
            SpeedDir = tps.SpeedDir;
            SpeedMin = tps.SpeedMin;
            SpeedMax = tps.SpeedMax;
            TimeOffsetMin = tps.TimeOffsetMin;
            TimeOffsetMax = tps.TimeOffsetMax;
            RangeOffsetMin = tps.RangeOffsetMin;
            RangeOffsetMax = tps.RangeOffsetMax;
            // Packing and decoding carries over class bits 0-15 and app values 0-7; a higher app
            // value comes back as PresenceDetection.
            BitsToVehicleClassListAndTriggerApp(tps.GetObjectClassAndTriggerAppBits());
            // Set to true rather than taken from tps.
            RangeOffsetUsesMZSOffsets = true;
        }

        #region persistence

        /// <summary>
        /// to deserialize old version
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public TriggerPointSettings(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // isOldPersistence comes from the base; when it is false, nothing further is read
            // here.
            if (isOldPersistence)
            {
                try
                {
                    // A missing or mistyped entry throws, and the empty catch ends reading at that
                    // point, keeping the values read so far.
                    AssignedToRelay = info.GetInt32("AssignedToRelay");

                    // Setting the packed value decodes it into VehicleClassesToUse and
                    // PredefinedTriggerApp through the SetBackValue override.
                    SetBackValue((int)BackValue.PARAM_CLASSES_TRIGGER, info.GetInt32("VehicleClassesToUse"));
                    SetBackValue((int)BackValue.PARAM_SPEED_OFFSET_MIN, info.GetInt32("SpeedMin"));
                    SetBackValue((int)BackValue.PARAM_SPEED_OFFSET_MAX, info.GetInt32("SpeedMax"));
                    SetBackValue((int)BackValue.PARAM_TIME_OFFSET_MIN, info.GetInt32("TimeOffsetMin"));
                    SetBackValue((int)BackValue.PARAM_TIME_OFFSET_MAX, info.GetInt32("TimeOffsetMax"));
                    SetBackValue((int)BackValue.PARAM_RANGE_OFFSET_MIN, info.GetInt32("RangeOffsetMin"));
                    SetBackValue((int)BackValue.PARAM_RANGE_OFFSET_MAX, info.GetInt32("RangeOffsetMax"));

                    // MemberCount counts every entry in info: beyond the eight names read above, a
                    // ninth entry is taken to mean SpeedDirection is present and a tenth
                    // ToneFrequency.
                    if (info.MemberCount > 8)
                        SpeedDir = info.GetInt32("SpeedDirection");

                    if (info.MemberCount > 9)
                        ToneFrequency = info.GetInt32("ToneFrequency");
                }
                catch
                {
                }
            }
        }

        /// <param name="info"></param>
        /// <param name="context"></param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Writes the same names that the deserializing constructor reads.
            base.GetObjectData(info, context);

            info.AddValue("AssignedToRelay", AssignedToRelay);
            // Through GetBackValue the packed value is rebuilt first, so it holds the current
            // classes and trigger app.
            info.AddValue("VehicleClassesToUse", GetBackValue((int)BackValue.PARAM_CLASSES_TRIGGER));
            info.AddValue("SpeedMin", GetBackValue((int)BackValue.PARAM_SPEED_OFFSET_MIN));
            info.AddValue("SpeedMax", GetBackValue((int)BackValue.PARAM_SPEED_OFFSET_MAX));
            info.AddValue("TimeOffsetMin", GetBackValue((int)BackValue.PARAM_TIME_OFFSET_MIN));
            info.AddValue("TimeOffsetMax", GetBackValue((int)BackValue.PARAM_TIME_OFFSET_MAX));
            info.AddValue("RangeOffsetMin", GetBackValue((int)BackValue.PARAM_RANGE_OFFSET_MIN));
            info.AddValue("RangeOffsetMax", GetBackValue((int)BackValue.PARAM_RANGE_OFFSET_MAX));
            info.AddValue("SpeedDirection", SpeedDir);
            info.AddValue("ToneFrequency", ToneFrequency);
        }

        #endregion persistence

        #region error handling

        /// <summary>
        /// Triggerpoint Settings are only saved in the gui, so we have to check, if something was forgotten
        /// </summary>
        /// <param name="errorStringTP"></param>
        /// <returns>true, if error was found</returns>
        internal bool CheckForErrors(ref string errorStringTP)
        {
            // do not show errors, if triggerpoint is not assigned to a relay
            if (AssignedToRelay == -1)
                return false;

            bool hasError = false;

            // Only the pairs relevant to the app are checked: PresenceDetection allows equal range
            // bounds, QueueLengthMeasurement does not, and apps not named here and not custom are
            // never flagged. Example: range 5 to 5 passes for PresenceDetection but is an error
            // for QueueLengthMeasurement.
            if (
                (PredefinedTriggerApp == PredefinedTriggerApps.QueueLengthMeasurement) ||
                (PredefinedTriggerApp == PredefinedTriggerApps.PresenceDetection))
            {
                // Only inputs for Range Offsets are required
                hasError |= CheckValues(SmartFrameConfigurator.Properties.Resources.stringRangeOffset, RangeOffsetMin, RangeOffsetMax, PredefinedTriggerApp != PredefinedTriggerApps.QueueLengthMeasurement, ref errorStringTP);
            }
            else if (
                (PredefinedTriggerApp == PredefinedTriggerApps.SpeedTrigger) ||
                (PredefinedTriggerApp == PredefinedTriggerApps.WrongDirection))
            {
                // Only inputs for speed are required
                hasError |= CheckValues(SmartFrameConfigurator.Properties.Resources.stringSpeed, SpeedMin, SpeedMax, false, ref errorStringTP);
            }
            else if (PredefinedTriggerApp == PredefinedTriggerApps.ETA)
            {
                // Only inputs for Time Offset are required
                hasError |= CheckValues(SmartFrameConfigurator.Properties.Resources.grpTimeOffset, TimeOffsetMin, TimeOffsetMax, false, ref errorStringTP);
            }
            else if (isCustom)
            {
                // Inputs for custom mode have to be checked all the way
                hasError |= CheckValues(SmartFrameConfigurator.Properties.Resources.stringRangeOffset, RangeOffsetMin, RangeOffsetMax, true, ref errorStringTP);
                // |= still evaluates each call after an earlier failure, so every bad pair is
                // reported.
                hasError |= CheckValues(SmartFrameConfigurator.Properties.Resources.stringSpeed, SpeedMin, SpeedMax, true, ref errorStringTP);
                hasError |= CheckValues(SmartFrameConfigurator.Properties.Resources.grpTimeOffset, TimeOffsetMin, TimeOffsetMax, true, ref errorStringTP);
            }

            return hasError;
        }
        //-----------------------------------------------------------
        private bool CheckValues(string nameString, float minValue, float maxValue, bool equalIsAllowed, ref string errorStringTP)
        {
            // With equalIsAllowed only min above max is an error; without it, min equal to max is
            // an error as well.
            if (
                ((equalIsAllowed) && (minValue > maxValue)) ||
                ((!equalIsAllowed) && (minValue >= maxValue))
                )
            {
                // Appends text of the form min<name<max plus a separator, e.g. 20<name<10 | , so
                // the caller's string grows with each failing pair.
                errorStringTP += minValue.ToString() + "<" + nameString + "<" + maxValue.ToString() + " | ";
                return true;
            }

            return false;
        }
        #endregion   error handling
    }
}
