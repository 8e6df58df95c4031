/*
 * Configures the colour legend that maps values to colours: the colour map, the low, middle and
 * high colours, value limits with optional automatic scaling, a logarithmic mode, subdivisions,
 * transparency, and where and how wide the legend is drawn. Every setter calls
 * NotifyPropertyChanged with the single name ValueLegendSettings, so listeners handle the legend
 * as a whole; only Location and LegendWidth skip the call when the value is unchanged.
 * GetObjectData writes eighteen keys, and the loading constructor reads the first twelve
 * unconditionally and the later ones only when the entry count shows they are present, using
 * higher thresholds for an AlphaGradientValueLegendSettings.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using static SmartFrame.App.Manager.HelperMethods;
using SmartFrame.App.Settings.Module.App;
using System.Runtime.Serialization;

namespace SmartFrame.App.Settings.Module.View
{
    [Serializable]
    [TypeConverter(typeof(ValueLegendSettingsConverter))]
    public class ValueLegendSettings: SmartFrame.Basic.PropertyChangedNotifierSettings, ISerializable
    {
        /// <summary>
        /// The backing fields for this property and the following colour, limit, subdivision,
        /// legend and alpha properties are declared further down with their defaults.
        /// </summary>
        [Browsable(true)]
        public ColorMaps ColorMap
        {
            get { return colorScaleType; }
            set { colorScaleType = value; NotifyPropertyChanged("ValueLegendSettings"); }
        }

        [Description("For 3-colour-scale. Choose Transparent for 2-colour-scale")]
        [Browsable(true)]
        public Color ColorMidValue
        {
            get { return colorMidValue; }
            set { colorMidValue = value; NotifyPropertyChanged("ValueLegendSettings"); }
        }

        [Browsable(true)]
        public Color ColorLowLimit
        {
            get { return colorLowLimit; }
            set { colorLowLimit = value; NotifyPropertyChanged("ValueLegendSettings"); }
        }

        [Browsable(true)]
        public Color ColorHighLimit
        {
            get { return colorHighLimit; }
            set { colorHighLimit = value; NotifyPropertyChanged("ValueLegendSettings"); }
        }

        float lowLimit;
        [Description("Value which is corresponding to the low limit color. If LogScale is set to true, value is in dB")]
        public float LowLimit
        {
            get { return lowLimit; }
            set { lowLimit = value; NotifyPropertyChanged("ValueLegendSettings"); }
        }

        [Description("Value which is corresponding to the high limit color. If LogScale is set to true, value is in dB")]
        public float HighLimit
        {
            get { return highLimit; }
            set { highLimit = value; NotifyPropertyChanged("ValueLegendSettings"); }
        }

        public byte NrLegendSubDivs
        {
            get { return nrLegendSubDivs; }
            set { nrLegendSubDivs = value; NotifyPropertyChanged("ValueLegendSettings"); }
        }

        public bool ShowLegend
        {
            get { return showLegend; }
            set { showLegend = value; NotifyPropertyChanged("ValueLegendSettings"); }
        }

        [Browsable(true)]
        public byte AlphaValue
        {
            get { return alphaValue; }
            set { alphaValue = value; NotifyPropertyChanged("ValueLegendSettings"); }
        }

        bool autoScaleLowLimit = false;
        [Browsable(true)]
        public bool AutoScaleLowLimit
        {
            get { return autoScaleLowLimit; }
            set { autoScaleLowLimit = value; NotifyPropertyChanged("ValueLegendSettings"); }
        }

        bool autoScaleHighLimit = false;
        [Browsable(true)]
        public bool AutoScaleHighLimit
        {
            get { return autoScaleHighLimit; }
            set { autoScaleHighLimit = value; NotifyPropertyChanged("ValueLegendSettings"); }
        }
        
        bool logScale = false;
        [Browsable(true)]
        public bool LogScale
        {
            get { return logScale; }
            set { logScale = value; NotifyPropertyChanged("ValueLegendSettings"); }
        }

        /// <summary>
        /// Hidden from the property grid, but still saved and loaded like the visible values.
        /// </summary>
        byte logBase = 10;
        [Browsable(false)]
        public byte LogBase
        {
            get { return logBase; }
            set { logBase = value; NotifyPropertyChanged("ValueLegendSettings"); }
        }

        byte logFactor = 10;
        [Browsable(true)]
        public byte LogFactor
        {
            get { return logFactor; }
            set { logFactor = value; NotifyPropertyChanged("ValueLegendSettings"); }
        }

        float logMinValue = -200;
        [Description(" Minimal logarithmic value if the linear value is 0 (that corresponds to logarithmic minus infinity)"),Browsable(true)]
        public float LogMinValue
        {
            get { return logMinValue; }
            set { logMinValue = value; NotifyPropertyChanged("ValueLegendSettings"); }
        }

        /// <summary>
        /// Defaults: Jet map, yellow middle, green low and red high colour, limits from 0 to 1000,
        /// eight subdivisions, legend shown, alpha 120.
        /// </summary>
        ColorMaps colorScaleType = ColorMaps.Jet;

        Color colorMidValue = Color.Yellow;

        Color colorLowLimit = Color.Green;

        Color colorHighLimit = Color.Red;

        float highLimit = 1000f;

        byte nrLegendSubDivs = 8;

        bool showLegend = true;

        byte alphaValue = 120;


        /// <summary>
        /// Defaults to (2000, 0); the setter returns early on an equal point, so assigning the same
        /// location raises no notification.
        /// </summary>
        Point location = new Point(2000, 0);
        [Description(" Location of the legend in window"), Browsable(true)]
        public Point Location
        {
            get { return location; }
            set {
                if (value == location)
                    return;
                location = value;
                NotifyPropertyChanged("ValueLegendSettings");
            }
        }

        /// <summary>
        /// Defaults to 70; like Location, assigning the same width returns before notifying.
        /// </summary>
        int legendWidth = 70;
        [Description("LegendWidth"),Browsable(true)]
        public int LegendWidth
        {
            get { return legendWidth; }
            set {
                if (legendWidth == value)
                    return;
                legendWidth = value;
                NotifyPropertyChanged("ValueLegendSettings");
            }
        }
        public ValueLegendSettings()
        {
        }

        public ValueLegendSettings(SerializationInfo info, StreamingContext context)
        {
            // All reads share one outer try whose failure is ignored, so a key missing among the
            // first twelve leaves that field and every later one at its default, with no error
            // reported.
            try
            {
                colorLowLimit = (Color)info.GetValue("ColorLowLimit", colorLowLimit.GetType());
                colorHighLimit = (Color)info.GetValue("ColorHighLimit", colorHighLimit.GetType());
                lowLimit = info.GetSingle("LowLimit");
                highLimit = info.GetSingle("HighLimit");
                nrLegendSubDivs = info.GetByte("NrLegendSubDivs");
                showLegend = info.GetBoolean("ShowLegend");
                alphaValue = info.GetByte("AlphaValue");
                autoScaleLowLimit = info.GetBoolean("AutoScaleLowLimit");
                autoScaleHighLimit = info.GetBoolean("AutoScaleHighLimit");
                logScale = info.GetBoolean("LogScale");
                colorMidValue = (Color)info.GetValue("ColorMidValue", colorMidValue.GetType());
                logBase = info.GetByte("LogBase");
                // Twelve values precede ColorMap, so a count above twelve means the map was saved;
                // for an AlphaGradientValueLegendSettings each threshold is four higher, and each
                // later key raises the threshold by one. For example, an instance of another type
                // loaded from 14 entries gets ColorMap and LogFactor, while LogMinValue stays
                // -200, location (2000, 0) and width 70.
                if ((this is AlphaGradientValueLegendSettings && info.MemberCount > 16) || (!(this is AlphaGradientValueLegendSettings) && info.MemberCount > 12))
                    colorScaleType = (ColorMaps)info.GetInt32("ColorMap");
                if ((this is AlphaGradientValueLegendSettings && info.MemberCount > 17) || (!(this is AlphaGradientValueLegendSettings) && info.MemberCount > 13))
                    logFactor = info.GetByte("LogFactor");
                if ((this is AlphaGradientValueLegendSettings && info.MemberCount > 18) || (!(this is AlphaGradientValueLegendSettings) && info.MemberCount > 14))
                    logMinValue = info.GetSingle("LogMinValue");
                if ((this is AlphaGradientValueLegendSettings && info.MemberCount > 19) || (!(this is AlphaGradientValueLegendSettings) && info.MemberCount > 15))
                {
                    try
                    {
                        // Each coordinate is read on its own, so a missing one falls back to 2000
                        // or 0 without losing the other.
                        int locX = 2000;
                        int locY = 0;
                        try
                        {
                            locX = info.GetInt32("LocationX"); 
                        }
                        catch { }
                        try
                        {
                             locY = info.GetInt32("LocationY");
                        }
                        catch { }
                        // The location is assigned before LegendWidth is read, so a missing width
                        // still keeps the loaded location.
                        location = new Point(locX, locY);
                        legendWidth = info.GetInt32("LegendWidth");
                    }
                    catch { }
                }
                 
            }
            catch
            { }
        }

        /// <summary>
        /// Writes eighteen keys in the order the constructor checks them; a key added here needs a
        /// matching MemberCount threshold there, so that older data stays readable.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ColorLowLimit", colorLowLimit, colorLowLimit.GetType());
            info.AddValue("ColorHighLimit", colorHighLimit, colorHighLimit.GetType());
            info.AddValue("LowLimit", lowLimit);
            info.AddValue("HighLimit", highLimit);
            info.AddValue("NrLegendSubDivs", nrLegendSubDivs);
            info.AddValue("ShowLegend", showLegend);
            info.AddValue("AlphaValue", alphaValue);
            info.AddValue("AutoScaleLowLimit", autoScaleLowLimit);
            info.AddValue("AutoScaleHighLimit", autoScaleHighLimit);
            info.AddValue("LogScale", logScale);
            info.AddValue("ColorMidValue", colorMidValue, colorMidValue.GetType());
            info.AddValue("LogBase", logBase);
            info.AddValue("ColorMap", colorScaleType);
            info.AddValue("LogFactor", logFactor);
            info.AddValue("LogMinValue", logMinValue);
            // The point is stored as two integers, which the constructor reads separately.
            info.AddValue("LocationX", location.X);
            info.AddValue("LocationY", location.Y);
            info.AddValue("LegendWidth", legendWidth);           
        }
    }
}
