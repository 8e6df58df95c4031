/*
 * Holds the display options for drawn numbers: whether they are shown, plus their color, font and
 * prefix. These are saved and restored by name through ISerializable. Also declares a font
 * converter that reports no conversion to any destination type.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.Serialization;
using SmartFrame.Basic;
using System.Text;

namespace SmartFrame.App.Settings.Module.View
{
    [Serializable()]
    [TypeConverter(typeof(NumberDrawingSettingsConverter))]
    [LocalizableDescription("NumberDrawingSettings", typeof(NumberDrawingSettings))]
    public class NumberDrawingSettings : ISerializable
    {
		public NumberDrawingSettings()
		{
		}
        /// <summary>
        /// Reads the four values under the names that GetObjectData writes; the initializers run
        /// first and supply the types for GetValue. Any failure is swallowed, so once a name is
        /// missing or unreadable, that value and all later ones keep their defaults.
        /// </summary>
        public NumberDrawingSettings(SerializationInfo info, StreamingContext context)
        {
            try
            {
                showNumber = info.GetBoolean("ShowNumber");
                numberColor = (Color)info.GetValue("NumberColor", numberColor.GetType());
                numberFont = (Font)info.GetValue("NumberFont", numberFont.GetType());
                numberPrefix = info.GetString("NumberPrefix");
            }
            catch { };
        }

        #region Number

        private bool showNumber = false;

        /// <summary>
        /// The description and display-name lookups for these properties use SensorDrawingSettings
        /// as their type, not this class.
        /// </summary>
        [LocalizableDescription("ShowNumber", typeof(SensorDrawingSettings))]
        [LocalizableDisplayName("ShowNumber", typeof(SensorDrawingSettings))]
        [TypeConverter(typeof(SmartFrame.Basic.LocalizedBooleanYesNoConverter))]
        public bool ShowNumber
        {
            get { return showNumber; }
            set { showNumber = value; }
        }

        private Color numberColor = Color.DarkKhaki;
        [LocalizableDescription("NumberColor", typeof(SensorDrawingSettings))]
        [LocalizableDisplayName("NumberColor", typeof(SensorDrawingSettings))]
        public Color NumberColor
        {
            get { return numberColor; }
            set { numberColor = value; }
        }

        
        [Localizable(true)]
        private Font numberFont = new Font (new FontFamily("Verdana"), 12, FontStyle.Regular);
        [Localizable(true)]
        [LocalizableDescription("NumberFont", typeof(SensorDrawingSettings))]
        [LocalizableDisplayName("NumberFont", typeof(SensorDrawingSettings))]
        public Font NumberFont
        {
            get { return numberFont; }
            set { numberFont = value; }
        }

        private string numberPrefix = "";
        [LocalizableDescription("NumberPrefix", typeof(SensorDrawingSettings))]
        [LocalizableDisplayName("NumberPrefix", typeof(SensorDrawingSettings))]
        public string NumberPrefix
        {
            get { return numberPrefix; }
            set { numberPrefix = value; }
        }

        /// <summary>
        /// Color and font are written with their runtime types, and the deserialization constructor
        /// reads them back with the types of its defaults.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ShowNumber", showNumber);
            info.AddValue("NumberColor", numberColor, numberColor.GetType());
            info.AddValue("NumberFont", numberFont, numberFont.GetType());
            info.AddValue("NumberPrefix", numberPrefix);
        }

        #endregion


        #region ISerializable Members
        #endregion

    }
    /// <summary>
    /// CanConvertTo returns false for every destination type, including string, which the base
    /// FontConverter would otherwise report as supported.
    /// </summary>
    public class CustomFontConverter : FontConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return false;
        }

    }    
}
