/*
 * Maps a height to a colour overlay using a dictionary from height levels to an opacity and a
 * colour. A height between two levels gets the opacity interpolated linearly and the two colours
 * passed to ColorUtil.LERP, while heights outside the levels take the nearest end level. The Color
 * overload applies the resulting weight and colour to an object's own colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Drawing;
using System.ComponentModel;
using Evvaro.Design;
using System.Drawing.Design;
using SmartFrame.Generic.Util;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// HeightDrawingFilter is a dictionary of HeightDrawingParameter that defines limits between areas of different overwite colors.
    /// </summary>
    [Serializable]
    public class HeightDrawingFilter : BaseSettingsSerializable
    {
        [Browsable(true)]
        [Editor(typeof(GenericDictionaryEditor<float, HeightDrawingParameter>), typeof(UITypeEditor))]
        [GenericDictionaryEditor(ValueConverterType = typeof(ExpandableObjectConverter),
               Title = "Height Filter Definition",
               KeyDisplayName = "Level",
               DisplayTextFormat = GenericDictionaryEditorAttribute.DisplayTextFormats.KeyValue,
               ValueDisplayName = "Filter Overwrite Color")]
        [Description("Definitions of color for object color merge")]
        [DisplayName("Height Limits")]
        public Dictionary<float, HeightDrawingParameter> HeightLimits
        {
            // CreateDefault is the factory handed to the base GetValue for the default dictionary.
            get { return GetValue<Dictionary<float, HeightDrawingParameter>>(() => { return CreateDefault(); }); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Gives this object an empty display text.
        /// </summary>
        public override string ToString()
        {
            return string.Empty;
        }


        /// <summary>
        /// The default opacity is 255 and the default colour is red. Levels -0.5 and 15.1 keep
        /// opacity 255, and levels 0.2 and 15.0 have opacity 0. So heights up to -0.5 and from 15.1
        /// get full weight, 0.2 to 15.0 gets none, and the gaps ramp between them.
        /// </summary>
        public static Dictionary<float, HeightDrawingParameter> CreateDefault()
        {
            return new Dictionary<float, HeightDrawingParameter>() {
                { -0.5f, new HeightDrawingParameter() },
                { 0.2f, new HeightDrawingParameter() { Opacity = 0 }},
                { 15.0f, new HeightDrawingParameter() { Opacity = 0 }},
                { 15.1f, new HeightDrawingParameter() }
                };
        }

        /// <summary>
        /// A single level with opacity 0, so GetColor returns weight 0 for every height.
        /// </summary>
        public static Dictionary<float, HeightDrawingParameter> CreateTransparent()
        {
            return new Dictionary<float, HeightDrawingParameter>() {
                { 0.0f, new HeightDrawingParameter() { Opacity = 0 } }
                };
        }

        /// <summary>
        /// Returns the blend weight (opacity scaled to 0..1) and the filter colour for height h.
        /// Levels are taken in ascending order of their keys, whatever order they were added in.
        /// </summary>
        public Tuple<float, Color> GetColor(float h, bool interpolatedAlpha = true)
        {
            if (!HeightLimits.Any()) { return new Tuple<float, Color>(0, Color.Black); }

            var firstHeightEntry = HeightLimits.ElementAt(0);
            // With one level, its values apply at every height. This is the only place
            // ElementAt(0) is used, and here dictionary order cannot matter.
            if (1 == HeightLimits.Count) { return new Tuple<float, Color>((float)firstHeightEntry.Value.Opacity / 255, firstHeightEntry.Value.OverwriteColor); }

            // The keys are copied and sorted because dictionary enumeration order is not key
            // order.
            var lLEvels = new List<float>(HeightLimits.Keys);
            lLEvels.Sort();

            var lower = lLEvels[0];
            if (h <= lower) { return new Tuple<float, Color>(((float)HeightLimits[lower].Opacity) / 255, HeightLimits[lower].OverwriteColor); }

            var higher = lLEvels[lLEvels.Count - 1];
            if (h >= higher) { return new Tuple<float, Color>(((float)HeightLimits[higher].Opacity) / 255, HeightLimits[higher].OverwriteColor); }

            var i = 0;
            // h lies strictly inside the level range here, so both loops assign at least once.
            // They leave lower as the largest level not above h and higher as the smallest level
            // not below h.
            while (i < lLEvels.Count && h >= lLEvels[i])
            {
                lower = lLEvels[i++];
            }

            var j = lLEvels.Count - 1;
            while (j > 0 && h <= lLEvels[j])
            {
                higher = lLEvels[j--];
            }
            // The two are equal only when h is exactly a level, which also prevents a division by
            // zero below.
            if (lower == higher) { return new Tuple<float, Color>(((float)HeightLimits[lower].Opacity) / 255, HeightLimits[lower].OverwriteColor); }


            // Example with the default levels and h = 0: bview = 0.5 / 0.7 ≈ 0.714, opacity = 255
            // + 0.714 × (0 − 255) ≈ 72.9, and the weight is about 0.286. The byte difference is
            // promoted to int, so a falling opacity gives a negative step instead of wrapping.
            var bview = (h - lower) / (higher - lower);
            return new Tuple<float, Color>(((float)HeightLimits[lower].Opacity + bview * (HeightLimits[higher].Opacity - HeightLimits[lower].Opacity)) / 255, ColorUtil.LERP(HeightLimits[lower].OverwriteColor, HeightLimits[higher].OverwriteColor, bview, interpolatedAlpha));

        }
        public Color GetColor(Color c, float h, bool interpolatedAlpha = true)
        {
            var t = GetColor(h, interpolatedAlpha);
            // A weight below 0.05 means an opacity of 12 or less out of 255, and then c is
            // returned unchanged. Otherwise c, the filter colour and the weight go to
            // ColorUtil.LERP.
            if (t.Item1 >= 0.05f)
                return ColorUtil.LERP(c, t.Item2, t.Item1, interpolatedAlpha);
            return c;
        }

        public HeightDrawingFilter() : base() { }
        public HeightDrawingFilter(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }



    /// <summary>
    /// HeightDrawingParameter defines color mapping in the spacetime NRE Infrastructure
    /// </summary>
    [Serializable]
    public class HeightDrawingParameter : BaseSettingsSerializable
    {
        /// <summary>
        /// Alpha channel value, that is the opacity.
        /// </summary>
        [Category("Color Filter")]
        [Description("Opacity of filter color for merge with object own color. As LERP of value at region limits.")]
        [DisplayName("Opacity")]
        [Browsable(true)]
        public byte Opacity
        {
            // Defaults to 255. GetColor divides this value by 255 to get a weight from 0 to 1.
            get { return GetValue<byte>(() => { return 255; }); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Color Value, that is the filter color.
        /// </summary>
        [Category("Color Filter")]
        [Description("Filter color for merge with object own color. As LERP of value at region limits.")]
        [DisplayName("Color")]
        [Browsable(true)]
        public Color OverwriteColor
        {
            get { return GetValue<Color>(() => { return Color.Red; }); }
            set { SetValue(value); }
        }

        public override string ToString()
        {
            // Integer division truncates the percentage: an opacity of 120 gives 12000 / 255 =
            // 47%.
            return string.Format("{1} Alpha {0}%", Opacity * 100 / 255, OverwriteColor.ToString());
        }

        public HeightDrawingParameter() : base() { }
        public HeightDrawingParameter(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
