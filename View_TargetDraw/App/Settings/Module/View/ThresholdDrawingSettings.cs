/*
 * Settings for drawing a threshold line, stored through the base class's GetValue/SetValue under
 * the property names and serialised entirely by the base class. ThresholdText can hold a string, a
 * floating number or an integer class index, and getText turns whichever it holds into the label
 * shown for the threshold.
 */
using System;
using System.ComponentModel;
using System.Linq;
using SmartFrame.App.Settings;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.Serialization;
using SmartFrame.Basic;
using SmartFrame.Generic.TypeConverters;

namespace SmartFrame.App.Settings.Module.View
{
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ThresholdDrawingSettings : BaseSettingsSerializable
    {
        /// <summary>
        /// Sentinel value, and also ThresholdText's default. A floating ThresholdText within 0.1 of
        /// it makes the label show ThresholdLevel instead of the text's own number.
        /// </summary>
        public const float UseThresholdLevel = 0;

        [TypeConverter(typeof(ThresholdTextConverter))]
        [LocalizableDescription("ThresholdText", typeof(TargetDrawSettings))]
        [LocalizableDisplayName("ThresholdText", typeof(TargetDrawSettings))]
        [Browsable(true)]
        public object ThresholdText
        {
            get { return GetValue(() => (object)(UseThresholdLevel), "ThresholdText"); }
            set { SetValue(value, "ThresholdText"); }
        }

        public string getText(TargetDrawSettings settings)
        {
            if (ThresholdText is string) return ThresholdText as string;
            if (ThresholdText is float || ThresholdText is double) 
            {
                // Example with ThresholdLevel 10: 0f gives "10 dBm", -72.4 gives "-72 dBm", and
                // 20.0 gives "20 dBm".
                var v = Convert.ToDouble(ThresholdText);
                return (0.1 > System.Math.Abs(v-UseThresholdLevel) ? ThresholdLevel.ToString("F0") : v.ToString("F0")) + " dBm";
            }
            if (ThresholdText is int || ThresholdText is uint || ThresholdText is long || ThresholdText is ulong || ThresholdText is ushort || ThresholdText is short || ThresholdText is byte) 
            {
                // Integers from 0 to 15 that index an existing object class return that class's
                // name. With five classes, 3 yields the name of class 3 while 20 yields "20 dBm".
                // Integer 0 names class 0 rather than showing ThresholdLevel.
                var c = Convert.ToInt64(ThresholdText);
                if ((0 <= c) && (15 >= c) && (c < settings.ObjectClassDrawingSettings.ObjectClassDrawings.Count))
                {
                    return settings.ObjectClassDrawingSettings.ObjectClassDrawings[Convert.ToInt32(c)].ClassName;
                }
                return c.ToString() + " dBm";
            }
            // Any other content, including null, falls back to the threshold level.
            return ThresholdLevel.ToString("F0") + " dBm";
        }

        [TypeConverter(typeof(FloatTypeConverter))]
        [LocalizableDescription("ThresholdLevel", typeof(TargetDrawSettings))]
        [LocalizableDisplayName("ThresholdLevel", typeof(TargetDrawSettings))]
        [Browsable(true)]
        public float ThresholdLevel
        {
            get { return GetValue(10f, "ThresholdLevel"); }
            set { SetValue(value, "ThresholdLevel"); }
        }
        [LocalizableDescription("ThresholdColor", typeof(TargetDrawSettings))]
        [LocalizableDisplayName("ThresholdColor", typeof(TargetDrawSettings))]
        [Browsable(true)]
        public Color ThresholdColor
        {
            get { return GetValue(Color.Blue, "ThresholdColor"); }
            set { SetValue(value, "ThresholdColor"); }
        }
        [LocalizableDescription("ThresholdIsThick", typeof(TargetDrawSettings))]
        [LocalizableDisplayName("ThresholdIsThick", typeof(TargetDrawSettings))]
        [Browsable(true)]
        public bool ThresholdIsThick
        {
            get { return GetValue(() => false, "ThresholdIsThick"); }
            set { SetValue(value, "ThresholdIsThick"); }
        }

        public ThresholdDrawingSettings()
            : base()
        {
        }

        /// <summary>
        /// Reading and writing the serialised form is left wholly to the base class.
        /// </summary>
        public ThresholdDrawingSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

    }
}
