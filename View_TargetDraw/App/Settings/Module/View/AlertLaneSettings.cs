/*
 * Holds the options for drawing a lane in alert state: a colour, a separate alpha byte and an
 * on/off switch. It saves and restores them through ISerializable, and each value is stored under
 * its own key name.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Drawing;
using SmartFrame.App.Manager;
using SmartFrame;
using SmartFrame.Basic;


namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Each value is matched by key name between GetObjectData and the SerializationInfo
    /// constructor, so renaming a key in only one place loses that value on load.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(AlertLaneSettingsConverter))]
    [LocalizableDescriptionAttribute("AlertLaneSettings", typeof(AutomotiveSettings))]
    public class AlertLaneSettings : ISerializable
    {
        #region definitions

        /// <summary>
        /// Field initializers run before either constructor body, so these defaults are also what
        /// remains when deserialization stops partway.
        /// </summary>
        Color alertLaneColor = Color.Orange;
        /// <summary>
        /// Kept apart from the alpha inside alertLaneColor. Any byte from 0 to 255 is accepted, and
        /// the property description reads 255 as opaque and 0 as fully transparent.
        /// </summary>
        byte alertLaneAlphaValue = 120;
        bool alertLaneActive = true;

        #endregion

        #region constructors
        /// <summary>
        /// constructor for AlertLaneSettings class
        /// </summary>
        public AlertLaneSettings()
        {
        }

        /// <summary>
        /// Casting ctor for serialization.
        /// </summary>
        public AlertLaneSettings(SerializationInfo info, StreamingContext context)
        {
            // Reading stops at the first missing or mistyped key, and the error is swallowed. For
            // example, if AlertLaneAlphaValue is absent, the colour already read is kept while the
            // alpha and the flag stay at 120 and true.
            try
            {
                alertLaneColor = (Color)info.GetValue("AlertLaneColor", alertLaneColor.GetType());
                alertLaneAlphaValue = info.GetByte("AlertLaneAlphaValue");
                alertLaneActive = info.GetBoolean("AlertLaneActive");
            }
            catch
            {
            }
        }
        #endregion


        /// <summary>
        /// Serialization method.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The write order need not match the read order, since values are looked up by name.
            info.AddValue("AlertLaneActive", alertLaneActive);
            info.AddValue("AlertLaneAlphaValue", alertLaneAlphaValue);
            info.AddValue("AlertLaneColor", alertLaneColor, alertLaneColor.GetType());
        }

        #region public properties
        /// <summary>
        /// Color of a lane in alert state
        /// </summary>
        [Description("Color of lane that is in alert state")]
        [Browsable(true)]
        public Color AlertLaneColor
        {
            get { return alertLaneColor; }
            set { alertLaneColor = value; }
        }

        /// <summary>
        /// Alpha value of a lane in alert state
        /// </summary>
        [Description("transperancy of lane that is in alert state (255: no transperancy, 0: full transperancy)")]
        [Browsable(true)]
        public byte AlertLaneAlphaValue
        {
            get { return alertLaneAlphaValue; }
            set { alertLaneAlphaValue = value; }
        }
        /// <summary>
        /// Is Lane Alert Color enabled
        /// </summary>
        [Description("Determines whether a lane holding a vehicle that causes a alert should get the color set with AlertLaneColor")]
        [Browsable(true)]
        public bool AlertLaneActive
        {
            get { return alertLaneActive; }
            set { alertLaneActive = value; }
        }
        #endregion public properties

    }
}
