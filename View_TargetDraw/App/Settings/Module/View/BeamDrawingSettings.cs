/*
 * Holds the user-editable settings for drawing sensor beams: alpha, draw style, range mode, plain
 * colour and a list of threshold levels. It also derives further drawing values from them. Most
 * properties read and write through the inherited GetValue/SetValue under a string key, passing
 * the fallback value or factory along. DrawContours, BeamOnPlaneDrawMode and ThresholdSettings are
 * recomputed from DrawMode and Thresholds on every read. The collection editors and
 * ThresholdTextConverter below supply the item labels and text parsing that the property grid uses
 * when these settings are edited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartFrame.App.Settings;
using Microsoft.DirectX;
using System.Drawing;
using SmartFrame.Basic;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using SmartFrame.Modules.View.TargetDraw.BeamVis;
using System.ComponentModel;



namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// ExpandableObjectConverter lets a property grid show these settings as a nested, expandable
    /// node. [Serializable] together with the (SerializationInfo, StreamingContext) constructor
    /// below lets the class go through binary serialization.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [Serializable]
    public class BeamDrawingSettings : BaseSettingsSerializable , BeamDrawingParamsIfc
    {
        /// <summary>
        /// The first five members choose how beam areas are coloured, and BeamOnPlaneDrawMode and
        /// DrawContours translate them. All members have implicit values 0–7, so inserting a member
        /// before an existing one shifts the numbers of those after it.
        /// </summary>
        public enum DrawModes
        {
            PlainAlpha,
            Thresholds,
            Rainbow,
            RainbowContours,
            Contours,
            // Modes of the beam view slice: no slice, the maximum over elevation at each
            // azimuth, the level at the beam.
            None,
            MaxAtAzimuthPerElevation,
            MaxAtBeam
        }

        /// <summary>
        /// Explicit values pin each member's number, so reordering the declarations does not change
        /// them.
        /// </summary>
        public enum RangeModes : int
        {
            DetectionOnly = 0,
            Both = 1,
            BeamOnly = 2
        }


        [LocalizableDisplayName("LegendTitle", typeof(TargetDrawSettings))]
        [LocalizableDescription("LegendTitle", typeof(TargetDrawSettings))]
        [Browsable(true)]
        public string LegendTitle
        {
            get
            {
                // The lambda yields an empty string as the fallback when GetValue uses it.
                return GetValue(() => string.Empty, "LegendTitle");
            }
            set
            {
                SetValue(value, "LegendTitle");
            }
        }


        /// <summary>
        /// Read-only alias of BeamAlpha with no storage of its own, so changing BeamAlpha changes
        /// it too.
        /// </summary>
        public byte AlphaValue
        {
            get { return BeamAlpha; }
        }


        [LocalizableDisplayName("BeamAlpha", typeof(TargetDrawSettings))]
        [LocalizableDescription("BeamAlpha", typeof(TargetDrawSettings))]
        [Browsable(true)]
        public byte BeamAlpha
        {
            get
            {
                // A byte, so the range is 0–255; the fallback is 200.
                return GetValue(() => (byte)200, "BeamAlpha");
            }
            set
            {
                SetValue(value, "BeamAlpha");
            }
        }


        [LocalizableDisplayName("DrawMode", typeof(TargetDrawSettings))]
        [LocalizableDescription("DrawMode", typeof(TargetDrawSettings))]
        [Browsable(true)]
        public DrawModes DrawMode
        {
            get
            {
                // Rainbow is the fallback, and BeamOnPlaneDrawMode maps it to JET.
                return GetValue(() => DrawModes.Rainbow, "DrawMode");
            }
            set
            {
                SetValue(value, "DrawMode");
            }
        }

        [LocalizableDisplayName("RangeMode", typeof(TargetDrawSettings))]
        [LocalizableDescription("RangeMode", typeof(TargetDrawSettings))]
        [Browsable(true)]
        public RangeModes RangeMode
        {
            get
            {
                return GetValue(() => RangeModes.Both, "RangeMode");
            }
            set
            {
                SetValue(value, "RangeMode");
            }
        }

        [LocalizableDisplayName("PlainColor", typeof(TargetDrawSettings))]
        [LocalizableDescription("PlainColor", typeof(TargetDrawSettings))]
        [Browsable(true)]
        public Color PlainColor
        {
            get
            {
                // Unlike the other properties, the fallback is passed as a ready value rather than
                // a lambda, so a different GetValue overload is used.
                return GetValue(Color.Blue, "PlainColor");
            }
            set
            {
                SetValue(value, "PlainColor");
            }
        }

        [Browsable(false)]
        public bool DrawContours
        {
            get
            {
                // RainbowContours is the only mode for which this is true while
                // BeamOnPlaneDrawMode gives JET.
                return (DrawMode == DrawModes.Contours) || (DrawMode == DrawModes.RainbowContours);
            }
        }


        [Browsable(false)]
        public BeamOnPlane.BeamOnPlaneDrawModes BeamOnPlaneDrawMode
        {
            get
            {
                // Only PlainAlpha, Contours and Thresholds get their own plane mode. Rainbow,
                // RainbowContours and the slice modes None, MaxAtAzimuthPerElevation and MaxAtBeam
                // all fall to the default and give JET, as would any DrawModes member added
                // without a case here.
                switch (DrawMode)
                {
                    case DrawModes.PlainAlpha:
                        {
                            return BeamOnPlane.BeamOnPlaneDrawModes.Plain;
                        }
                    case DrawModes.Contours:
                        {
                            return BeamOnPlane.BeamOnPlaneDrawModes.Hollow;
                        }
                    case DrawModes.Thresholds:
                        {
                            return BeamOnPlane.BeamOnPlaneDrawModes.Thresholds;
                        }
                    default:
                        {
                            return BeamOnPlane.BeamOnPlaneDrawModes.JET;
                        }
                }
            }
        }


        [Browsable(false)]
        public IList<ThresholdDrawingSettings> ThresholdSettings
        {
            get
            {
                // Builds a new list on every read, sorted ascending by ThresholdLevel. OrderBy is
                // stable, so entries with equal levels keep their order from Thresholds. Adding to
                // or removing from the returned list leaves Thresholds unchanged, but the items
                // themselves are shared.
                return Thresholds.OrderBy(o => o.ThresholdLevel).ToList();
            }
        }


        [Editor(typeof(ThresholdSettingCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [LocalizableDisplayName("Thresholds", typeof(TargetDrawSettings))]
        [LocalizableDescription("Thresholds", typeof(TargetDrawSettings))]
        [Browsable(true)]
        public ObservableList<ThresholdDrawingSettings> Thresholds
        {
            get
            {
                // DefThresholds is passed as a method group, so each call of it builds a new list
                // and no two settings objects share one default list.
                return GetValue(DefThresholds, "Thresholds");
            }
            set
            {
                SetValue(value, "Thresholds");
            }
        }

        /// <summary>
        /// Builds the four default threshold entries. The first sets only ThresholdText 4 and keeps
        /// ThresholdDrawingSettings' own level and colour. The others pair levels 20, 27 and 33
        /// with texts 3, 2 and 1, and only the level-20 entry is thick.
        /// </summary>
        public static ObservableList<ThresholdDrawingSettings> DefThresholds()
        {
            return new ObservableList<ThresholdDrawingSettings>()
            {
                            new  ThresholdDrawingSettings (){ ThresholdText =4 },
                            new  ThresholdDrawingSettings (){ ThresholdLevel =20,ThresholdText =3, ThresholdColor=Color.Red ,ThresholdIsThick =true},
                            new  ThresholdDrawingSettings (){ ThresholdLevel =27,ThresholdText =2, ThresholdColor=Color.Cyan },
                            new  ThresholdDrawingSettings (){ ThresholdLevel =33,ThresholdText =1, ThresholdColor=Color.Green }
            };
        }


        /// <summary>
        /// SNRClipping and ZPos are plain auto-properties with initializers, not entries kept
        /// through GetValue/SetValue like the settings above, and they are hidden from the property
        /// grid.
        /// </summary>
        [Browsable(false)]
        public float SNRClipping { get; set; } = 10;

        [Browsable(false)]
        public float ZPos { get; set; } = 0.5f;

        public BeamDrawingSettings()
            : base()
        {
        }

        /// <summary>
        /// Deserialization constructor; it adds nothing to what the base class restores.
        /// </summary>
        public BeamDrawingSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }


        /// <summary>
        /// Adds nothing beyond the base data, matching the deserialization constructor above.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }


        public override string ToString()
        {
            // The third placeholder is the constant 255, so default settings print as "Rainbow
            // [A=200(255)]".
            return string.Format("{0} [A={1}({2})]", DrawMode.ToString(), BeamAlpha, 255);
        }
    }



    /// <summary>
    /// Collection editor that labels each SensorBeamImageSettings item with its SensorBeamType.
    /// </summary>
    public class SensorBeamImageSettingCollectionEditor : SmartFrame.App.Settings.Editor.CustomCollectionEditor
    {
        public SensorBeamImageSettingCollectionEditor(System.Type type)
            : base(type)
        {
            this.collectionFormText = "Setup drawing of sensor beams";
        }


        protected override string GetDisplayText(object value)
        {

            // Null or any other item type falls back to the base label.
            SensorBeamImageSettings sc = value as SensorBeamImageSettings;
            if (sc != null)
            {
                return sc.SensorBeamType.ToString();
            }
            return base.GetDisplayText(value);
        }
    }

    /// <summary>
    /// Collection editor attached to Thresholds through its Editor attribute; each item is labelled
    /// by its ThresholdLevel, e.g. "27".
    /// </summary>
    public class ThresholdSettingCollectionEditor : SmartFrame.App.Settings.Editor.CustomCollectionEditor
    {
        public ThresholdSettingCollectionEditor(System.Type type)
            : base(type)
        {
            this.collectionFormText = "Setup drawing of sensor beams thresholds";
        }

        protected override string GetDisplayText(object value)
        {

            ThresholdDrawingSettings sc = value as ThresholdDrawingSettings;
            if (sc != null)
            {
                return sc.ThresholdLevel.ToString();
            }
            return base.GetDisplayText(value);
        }
    }

    /// <summary>
    /// Converts threshold text values between strings and the numeric types that
    /// HexTypeConverter.IsHexConvertable accepts. Numbers are written as non-negative whole
    /// numbers, and strings are parsed to a non-negative int or double.
    /// </summary>
    public class ThresholdTextConverter : TypeConverter
    {

        /// <summary>
        /// Shared instance for callers that convert without creating their own converter.
        /// </summary>
        public static ThresholdTextConverter Instance = new ThresholdTextConverter();
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {

            if (typeof(string).Equals(sourceType) || IsConvertable(sourceType))
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {

            if (typeof(string).Equals(destinationType) || IsConvertable(destinationType) || typeof(object).Equals(destinationType))
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);

        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {

            // Null passes through unchanged for any destination type.
            if (value == null)
                return value;

            // A string source is parsed unless the destination is string, in which case it comes
            // back as is. The destination type is not checked further, so ParseString's int,
            // double or original string is returned whatever type was asked for.
            if (typeof(string).Equals(value.GetType()))
            {
                if (!typeof(string).Equals(destinationType))
                    return ParseString((string)value, culture);
                else
                    return value as string;
            }

            // Numbers become text with no sign or fraction. A byte is printed as is. Signed and
            // unsigned integers go through Int64 and Math.Abs, so -12 gives "12". Any other
            // accepted type goes through double with F0, so -3.6 gives "4".
            if (typeof(string).Equals(destinationType) && IsConvertable(value))
            {

                Type t = value.GetType();
                if (t == typeof(byte))
                {
                    return string.Format("{0:D}", value);
                }
                else if ((t == typeof(ushort)) || (t == typeof(short)) || (t == typeof(uint)) || (t == typeof(int)) || (t == typeof(ulong)) || (t == typeof(long)))
                {
                    return string.Format("{0:D}", System.Math.Abs(System.Convert.ToInt64(value)));
                }
                else
                {
                    return string.Format("{0:F0}", System.Math.Abs(System.Convert.ToDouble(value)));
                }
            }

            // Every other case, including numeric values with a non-string destination, goes to
            // the base converter.
            return base.ConvertTo(context, culture, value, destinationType);

        }


        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {

            if (value == null)
                return value;

            // Only strings are parsed here; other sources go to the base converter.
            if (typeof(string).Equals(value.GetType()))
            {
                return ParseString((string)value, culture);
            }

            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// Tries an int and then a double on the trimmed text, accepting either only if it is zero
        /// or more. A negative result or an exception from either parser moves on to the next step.
        /// If both fail, the original untrimmed string is returned, so "-5" comes back as the
        /// string "-5".
        /// </summary>
        public static object ParseString(string value, System.Globalization.CultureInfo culture)
        {

            String trimmedValue = value.Trim();

            try
            {
                int IVal = SmartFrame.Util.HMIConverter.getValidInt(trimmedValue);
                if (IVal >= 0)
                {
                    return IVal;
                }
            }
            catch
            { }

            try
            {
                double DVal = SmartFrame.Util.HMIConverter.getValidDouble(trimmedValue);
                if (DVal >= 0)
                {
                    return DVal;
                }
            }
            catch
            { }

            return value;
        }

        public static bool IsConvertable(object value)
        {
            // Both overloads defer to HexTypeConverter.IsHexConvertable; this one needs a non-null
            // value because it calls GetType.
            return SmartFrame.Generic.TypeConverters.HexTypeConverter.IsHexConvertable(value.GetType());
        }

        public static bool IsConvertable(Type valueType)
        {
            return SmartFrame.Generic.TypeConverters.HexTypeConverter.IsHexConvertable(valueType);
        }
    }

}
