/*
 * Holds the range-line drawing options: count, first and last position, width, colour and text
 * offset. It saves and restores them through ISerializable by key name. Each value is a plain
 * field behind a pass-through property that carries localized category, display name and
 * description attributes and is marked browsable.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Drawing;
using SmartFrame.Basic;


namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Class to hold the range lines settings for the viewing.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(RangeLinesSettingsConverter))]
    [LocalizableDescriptionAttribute("RangeLinesSettings", typeof(AutomotiveSettings))]
    public class RangeLinesSettings : ISerializable
    {
        #region definitions

        /// <summary>
        /// Defaults to 0, as does posFirstRangeLine. No relation between the count and the two
        /// positions is checked anywhere in this class.
        /// </summary>
        uint numberRangeLines;
        float posFirstRangeLine;
        float posLastRangeLine = 2.5f;
        float rangeLineWidth = 0.5f;
        Color rangeLineColor = System.Drawing.Color.White;
        /// <summary>
        /// Serialized under the key RangeLineTextOffset, not under the field name.
        /// </summary>
        float rangeTextOffset = 0.75f;            // range text offset in meter

        #endregion

        #region constructors
        /// <summary>
        /// constructor for RangeLinesSettings class
        /// </summary>
        public RangeLinesSettings()
        {
        }

        /// <summary>
        /// Casting ctor for serialization.
        /// </summary>
        public RangeLinesSettings(SerializationInfo info, StreamingContext context)
        {
            // Reads run in this order and stop silently at the first missing or mistyped key. For
            // example, with data lacking RangeLineWidth, the count and both positions are read,
            // while the width, colour and text offset keep 0.5, white and 0.75.
            try
            {
                numberRangeLines = info.GetUInt32("NumberRangeLines");
                posFirstRangeLine = info.GetSingle("PosFirstRangeLine");
                posLastRangeLine = info.GetSingle("PosLastRangeLine");
                rangeLineWidth = info.GetSingle("RangeLineWidth");
                // The colour is read back as the runtime type of the current Color default, which
                // is the same type GetObjectData writes it with.
                rangeLineColor = (Color)info.GetValue("RangeLineColor", rangeLineColor.GetType());
                rangeTextOffset = info.GetSingle("RangeLineTextOffset");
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
            // Each key must match the one read in the serialization constructor. The order here is
            // irrelevant because lookup is by name.
            info.AddValue("PosLastRangeLine", posLastRangeLine);
            info.AddValue("PosFirstRangeLine", posFirstRangeLine);
            info.AddValue("NumberRangeLines", numberRangeLines);
            info.AddValue("RangeLineWidth", rangeLineWidth);
            info.AddValue("RangeLineColor", rangeLineColor, rangeLineColor.GetType());
            info.AddValue("RangeLineTextOffset", rangeTextOffset);
        }

        #region public properties
        /// <summary>
        /// Get/Set the number range lines displayed
        /// </summary>
        [LocalizableCategoryAttribute("RangeLines", typeof(RangeLinesSettings))]
        [LocalizableDisplayNameAttribute("NumberRangeLines", typeof(RangeLinesSettings))]
        [LocalizableDescriptionAttribute("NumberRangeLines", typeof(RangeLinesSettings))]
        [Browsable(true)]
        public uint NumberRangeLines
        {
            // Any uint is stored, including 0.
            get { return numberRangeLines; }
            set { numberRangeLines = value; }
        }
        /// <summary>
        /// Get/Set the position of the first range line displayed in the spacetime display [m].
        /// </summary>
        [LocalizableCategoryAttribute("RangeLines", typeof(RangeLinesSettings))]
        [LocalizableDisplayNameAttribute("PosFirstRangeLine", typeof(RangeLinesSettings))]
        [LocalizableDescriptionAttribute("PosFirstRangeLine", typeof(RangeLinesSettings))]
        [Browsable(true)]
        public float PosFirstRangeLine
        {
            // These setters store the value as given, and nothing keeps the first position below
            // the last or the width positive.
            get { return posFirstRangeLine; }
            set { posFirstRangeLine = value; }
        }
        /// <summary>
        /// Get/Set the range position of the last Range Line
        /// </summary>
        [LocalizableCategoryAttribute("RangeLines", typeof(RangeLinesSettings))]
        [LocalizableDisplayNameAttribute("PosLastRangeLine", typeof(RangeLinesSettings))]
        [LocalizableDescriptionAttribute("PosLastRangeLine", typeof(RangeLinesSettings))]
        [Browsable(true)]
        public float PosLastRangeLine
        {
            get { return posLastRangeLine; }
            set { posLastRangeLine = value; }
        }
        /// <summary>
        /// Get/Set the range line width.
        /// </summary>
        [LocalizableCategoryAttribute("RangeLines", typeof(RangeLinesSettings))]
        [LocalizableDisplayNameAttribute("RangeLineWidth", typeof(RangeLinesSettings))]
        [LocalizableDescriptionAttribute("RangeLineWidth", typeof(RangeLinesSettings))]
        [Browsable(true)]
        public float RangeLineWidth
        {
            get { return rangeLineWidth; }
            set { rangeLineWidth = value; }
        }
        /// <summary>
        /// Range line color.
        /// </summary>
        [LocalizableCategoryAttribute("RangeLines", typeof(RangeLinesSettings))]
        [LocalizableDisplayNameAttribute("RangeLineColor", typeof(RangeLinesSettings))]
        [LocalizableDescriptionAttribute("RangeLineColor", typeof(RangeLinesSettings))]
        [Browsable(true)]
        public Color RangeLineColor
        {
            // Color is a struct, so the getter and setter pass copies.
            get { return rangeLineColor; }
            set { rangeLineColor = value; }
        }
        /// <summary>
        /// Offset between range line text and the right border of the display.
        /// </summary>
        [LocalizableCategoryAttribute("RangeLines", typeof(RangeLinesSettings))]
        [LocalizableDisplayNameAttribute("RangeLineTextOffset", typeof(RangeLinesSettings))]
        [LocalizableDescriptionAttribute("RangeLineTextOffset", typeof(RangeLinesSettings))]
        [Browsable(true)]
        public float RangeLineTextOffset
        {
            // The unit is metres, as stated on rangeTextOffset.
            get { return rangeTextOffset; }
            set { rangeTextOffset = value; }
        }
        #endregion public properties

    }
}
