/*
 * Defines the tail-drawing options, storing each one through the inherited GetValue and SetValue
 * calls with a fallback value. Loading from a stream is left to the base deserialization
 * constructor. Setters clamp or normalize input before storing it. IsOn derives from four
 * thresholds whether a tail is drawn, and Description turns the stored values into a short display
 * text.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using SmartFrame.Basic;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Tail settings tool
    /// </summary>
    [Serializable]
    public class TailDrawingSettings : BaseSettingsSerializable
    {
        #region Properties

        private const string nameDuration = "TailDuration";
        [LocalizableDisplayName(nameDuration, typeof(TailDrawingSettings))]
        [LocalizableDescription(nameDuration, typeof(TailDrawingSettings))]
        [Browsable(true)]
        public float Duration
        {
            get { return GetValue<float>(0.0f); }
            set { SetValue(value); }
        }

        private const string namePersistency = "TailPersistency";
        [LocalizableDisplayName(namePersistency, typeof(TailDrawingSettings))]
        [LocalizableDescription(namePersistency, typeof(TailDrawingSettings))]
        [Browsable(true)]
        public float Persistency
        {
            get { return GetValue<float>(0.02f); }
            set
            {
                // The value is clamped into 0..1, so 1.5 stores 1 and -0.2 stores 0; Opacity below
                // follows the same rule.
                if (0.0f > value)
                    value = 0.0f;
                if (1.0f < value)
                    value = 1.0f;

                SetValue(value);
            }
        }

        private const string nameOpacity = "TailOpacity";
        [LocalizableDisplayName(nameOpacity, typeof(TailDrawingSettings))]
        [LocalizableDescription(nameOpacity, typeof(TailDrawingSettings))]
        [Browsable(true)]
        public float Opacity
        {
            get { return GetValue<float>(0.5f); }
            set
            {
                if (0.0f > value)
                    value = 0.0f;
                if (1.0f < value)
                    value = 1.0f;
                SetValue(value);
            }
        }

        private const string nameZoom = "TailZoom";
        [LocalizableDisplayName(nameZoom, typeof (TailDrawingSettings))]
        [LocalizableDescription(nameZoom, typeof (TailDrawingSettings))]
        [Browsable(true)]
        public float TailZoom
        {
            get { return GetValue(1.0f, nameZoom); }
            // The absolute value is stored, so -2 becomes 2; unlike the other properties, the key
            // is passed explicitly.
            set { SetValue(Math.Abs(value), nameZoom); }
        }

        private const string nameForcePointObjects = "TailForcePointObjects";
        [LocalizableDisplayName(nameForcePointObjects, typeof(TailDrawingSettings))]
        [LocalizableDescription(nameForcePointObjects, typeof(TailDrawingSettings))]
        [TypeConverter(typeof(LocalizedBooleanYesNoConverter))]
        [Browsable(true)]
        public bool ForcePointObjects
        {
            get { return GetValue(false); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool IsOn
        {
            get
            {
                // Each threshold must be strictly exceeded, so an opacity of exactly 0.05 or a
                // duration of exactly 0.2 still counts as off.
                return ((Opacity > 0.05f) && (Duration > 0.2f) && (Persistency > 0.01f) && (TailZoom > 0.01f));
            }
        }

        [Browsable(false)]
        public string Description
        {
            get
            {
                if (!IsOn)
                    return SmartFrame.App.Properties.Resources.enum_SwitchLevel_Off;

                // Shows the duration in milliseconds, then the start and end opacity as percents.
                // For example, 0.5 s, opacity 0.5 and persistency 0.02 give "500ms (50% -> 1%)",
                // since the end value is 0.5 × 0.02 × 100 = 1.
                return string.Format("{0}ms ({1}% -> {2}%)", Math.Round(Duration * 1000), Math.Round(Opacity*100), Math.Round(Opacity*Persistency*100));
            }
        }
        #endregion

        #region constructors
        public TailDrawingSettings()
        {
        }

        /// <summary>
        /// All loading is left to the base class constructor.
        /// </summary>
        public TailDrawingSettings(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        #endregion
    }
}
