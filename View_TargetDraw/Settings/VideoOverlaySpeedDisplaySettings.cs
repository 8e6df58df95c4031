/*
 * Holds the options for the speed box drawn beside each tracked target and saves them in two
 * forms: XML through the public properties, and binary through the ISerializable constructor and
 * GetObjectData. The parameterless constructor sets the drawing defaults, while the binary
 * constructor reads entries in the same order GetObjectData writes them and uses the entry count
 * to accept shorter, older records. Runtime playback state (monitoring, replay, file start and
 * offset) is set from outside, kept out of both stored forms, and combined by GetDateTimeString
 * into the timestamp text shown in the box.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SmartFrame.App.Manager.Helper;
using SmartFrame.Basic;

namespace SmartFrame.Modules.View.TargetDraw.Settings
{
    /// <summary>
    /// Settings for the speed box drawn next to each target. Binary serialization uses the older
    /// Rect* key names; XML uses the property names.
    /// </summary>
    [Serializable]
    public class VideoOverlaySpeedDisplaySettings : ISerializable
    {
        [LocalizableCategory("General", typeof(VideoOverlaySpeedDisplaySettings))]
        [LocalizableDescription("Enabled", typeof(VideoOverlaySpeedDisplaySettings))]
        [LocalizableDisplayName("Enabled", typeof(VideoOverlaySpeedDisplaySettings))]
        public bool Enabled { get; set; }
        [LocalizableCategory("Appearance", typeof(VideoOverlaySpeedDisplaySettings))]
        [LocalizableDescription("BoxToTargetOffset", typeof(VideoOverlaySpeedDisplaySettings))]
        [LocalizableDisplayName("BoxToTargetOffset", typeof(VideoOverlaySpeedDisplaySettings))]
        public Size BoxToTargetOffset { get; set; }
        [LocalizableCategory("Appearance", typeof(VideoOverlaySpeedDisplaySettings))]
        [LocalizableDescription("BoxSize", typeof(VideoOverlaySpeedDisplaySettings))]
        [LocalizableDisplayName("BoxSize", typeof(VideoOverlaySpeedDisplaySettings))]
        public Size BoxSize { get; set; }
        [LocalizableCategory("Appearance", typeof(VideoOverlaySpeedDisplaySettings))]
        [LocalizableDescription("Font", typeof(VideoOverlaySpeedDisplaySettings))]
        [LocalizableDisplayName("Font", typeof(VideoOverlaySpeedDisplaySettings))]
        [XmlIgnore]
        public Font Font { get; set; }
        /// <summary>
        /// Font is not XML-serializable, so it travels as a string through this hidden property.
        /// </summary>
        [Browsable(false)]
        [XmlElement("FontValue")]
        public string SerializeFontAttribute
        { 
            get
            {
                // XmlSerializer calls this getter when writing, so the XML holds whatever string
                // FontXmlConverter produces for the current Font.
                return FontXmlConverter.ConvertToString(Font);
            }
            set
            {
                // On load the setter replaces Font outright, overwriting the constructor's default
                // font.
                Font = FontXmlConverter.ConvertToFont(value);
            }
        }

        [LocalizableCategory("Appearance", typeof(VideoOverlaySpeedDisplaySettings))]
        [LocalizableDescription("BoxColor", typeof(VideoOverlaySpeedDisplaySettings))]
        [LocalizableDisplayName("BoxColor", typeof(VideoOverlaySpeedDisplaySettings))]
        [XmlElement(Type=typeof(XmlColor))]
        public Color BoxColor { get; set; }
        [LocalizableCategory("Appearance", typeof(VideoOverlaySpeedDisplaySettings))]
        [LocalizableDescription("SpeedInLimitColor", typeof(VideoOverlaySpeedDisplaySettings))]
        [LocalizableDisplayName("SpeedInLimitColor", typeof(VideoOverlaySpeedDisplaySettings))]
        [XmlElement(Type = typeof(XmlColor))]
        public Color SpeedInLimitColor { get; set; }
        [LocalizableCategory("Appearance", typeof(VideoOverlaySpeedDisplaySettings))]
        [LocalizableDescription("SpeedAboveLimitColor", typeof(VideoOverlaySpeedDisplaySettings))]
        [LocalizableDisplayName("SpeedAboveLimitColor", typeof(VideoOverlaySpeedDisplaySettings))]
        [XmlElement(Type = typeof(XmlColor))]
        public Color SpeedAboveLimitColor { get; set; }
        [LocalizableCategory("General", typeof(VideoOverlaySpeedDisplaySettings))]
        [LocalizableDescription("SpeedLimit", typeof(VideoOverlaySpeedDisplaySettings))]
        [LocalizableDisplayName("SpeedLimit", typeof(VideoOverlaySpeedDisplaySettings))]
        public float SpeedLimit { get; set; }
        [LocalizableCategory("Customization", typeof(VideoOverlaySpeedDisplaySettings))]
        [LocalizableDescription("CustomString", typeof(VideoOverlaySpeedDisplaySettings))]
        [LocalizableDisplayName("CustomString", typeof(VideoOverlaySpeedDisplaySettings))]
        public string CustomString { get; set; }
        [LocalizableCategory("General", typeof(VideoOverlaySpeedDisplaySettings))]
        [LocalizableDescription("MinSpeed", typeof(VideoOverlaySpeedDisplaySettings))]
        [LocalizableDisplayName("MinSpeed", typeof(VideoOverlaySpeedDisplaySettings))]
        public float MinSpeed { get; set; }
        [LocalizableCategory("General", typeof(VideoOverlaySpeedDisplaySettings))]
        [LocalizableDescription("ShowDistance", typeof(VideoOverlaySpeedDisplaySettings))]
        [LocalizableDisplayName("ShowDistance", typeof(VideoOverlaySpeedDisplaySettings))]
        public bool ShowDistance { get; set; }
        /// <summary>
        /// This and the three runtime properties below are hidden from the property grid and from
        /// XML, and GetObjectData does not write them, so they must be set again after every load.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public bool IsMonitoring { get; set; }
        [XmlIgnore]
        [Browsable(false)]
        public bool IsReplaying { get; set; }
        [XmlIgnore]
        [Browsable(false)]
        public DateTime FileStartDateTime { get; set; }
        [XmlIgnore]
        [Browsable(false)]
        public int CurrentFileTime { get; set; }
        /// <summary>
        /// While monitoring, shows wall-clock time. During replay, shows file start plus the
        /// playback offset in milliseconds. With no file start set, returns an empty string.
        /// </summary>
        public string GetDateTimeString()
        {
            DateTime now;
            // Monitoring takes precedence: if IsMonitoring is true, file start and offset are
            // ignored even when set. IsReplaying is not read here.
            if (IsMonitoring)
            {
                now = DateTime.Now;
            }
            else if (FileStartDateTime.Ticks > 0)
            {
                // Example: a file starting at 12:00:00 with CurrentFileTime 90500 shows 12:01:30.
                now = FileStartDateTime.AddMilliseconds(CurrentFileTime);
            }
            else
            {
                return string.Empty;
            }
            // Both parts use the current culture's short date and long time patterns, so the text
            // differs between machines with different regional settings.
            var dt = now.ToShortDateString() + " " + now.ToLongTimeString();
            return dt;
        }

        /// <summary>
        /// Fields not set here keep their type defaults: Enabled and ShowDistance false, MinSpeed
        /// 0.
        /// </summary>
        public VideoOverlaySpeedDisplaySettings()
        {
            this.BoxToTargetOffset = new Size(50, 50);
            BoxSize = new Size(130, 45);
            // The Font constructor takes this size in points, so the default is 24-point bold
            // generic sans serif.
            Font = new Font(FontFamily.GenericSansSerif, 24, FontStyle.Bold);
            this.BoxColor = Color.DarkGreen;
            this.SpeedInLimitColor = Color.Black;
            this.SpeedAboveLimitColor = Color.Red;
            SpeedLimit = 100;
            SetDefaultCustomString();
        }
        private void SetDefaultCustomString()
        {
            // Used both for new instances and as the fallback when binary data lacks a usable
            // CustomString.
            this.CustomString = "vendor.example";
        }

        /// <summary>
        /// Data written before CustomString or MinSpeed existed is detected by MemberCount. Any
        /// other read failure stops loading and keeps the values read so far. ShowDistance is not
        /// stored here.
        /// </summary>
        public VideoOverlaySpeedDisplaySettings(SerializationInfo info, StreamingContext context)
        {
            // This constructor does not run the parameterless one, so if the outer catch fires,
            // every property not yet reached keeps its type default: null Font, empty Size,
            // Color.Empty, SpeedLimit 0, and null CustomString, because SetDefaultCustomString is
            // only reached after SpeedLimit.
            try
            {
                this.Enabled = info.GetBoolean("Enabled");
                // The key is RectOffset, not the property name; renaming it would break reading of
                // stored data.
                this.BoxToTargetOffset = (Size)info.GetValue("RectOffset", typeof(Size));
                this.BoxSize = (Size)info.GetValue("RectSize", typeof(Size));
                this.Font = (Font)info.GetValue("Font", typeof(Font));
                this.BoxColor = (Color)info.GetValue("RectColor", typeof(Color));
                this.SpeedInLimitColor = (Color)info.GetValue("SpeedInLimitColor", typeof(Color));
                this.SpeedAboveLimitColor = (Color)info.GetValue("SpeedAboveLimitColor", typeof(Color));
                this.SpeedLimit = info.GetSingle("SpeedLimit");
                // More than 8 members means CustomString was written; otherwise the default is
                // used.
                if (info.MemberCount > 8)
                {
                    // This inner try keeps a bad CustomString entry from reaching the outer catch,
                    // so MinSpeed is still read afterward.
                    try
                    {
                        this.CustomString = info.GetString("CustomString");
                    }
                    catch
                    {
                        SetDefaultCustomString();
                    }
                }
                else
                {
                    SetDefaultCustomString();
                }
                // More than 9 members means MinSpeed was written; otherwise it stays 0.
                if (info.MemberCount > 9)
                {
                    // No inner try here: a failed MinSpeed read goes to the outer catch, which
                    // leaves MinSpeed at 0 while keeping everything read before it.
                    this.MinSpeed = info.GetSingle("MinSpeed");
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Writes 10 entries; the key names must stay as they are for older stored data to load.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Entry order and count must match the thresholds in the reading constructor, which is
            // why CustomString and MinSpeed come last.
            info.AddValue("Enabled", Enabled);
            info.AddValue("RectOffset", this.BoxToTargetOffset, typeof(Size));
            info.AddValue("RectSize", this.BoxSize, typeof(Size));
            info.AddValue("Font", this.Font, typeof(Font));
            info.AddValue("RectColor", this.BoxColor);
            info.AddValue("SpeedInLimitColor", this.SpeedInLimitColor);
            info.AddValue("SpeedAboveLimitColor", this.SpeedAboveLimitColor);
            info.AddValue("SpeedLimit", this.SpeedLimit);
            info.AddValue("CustomString", this.CustomString);
            // ShowDistance and the runtime playback properties are not written, so after a binary
            // round trip ShowDistance is always false.
            info.AddValue("MinSpeed", this.MinSpeed);
        }
    }
}
