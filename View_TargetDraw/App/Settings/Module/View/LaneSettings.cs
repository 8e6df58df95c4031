/*
 * Holds the lane-drawing options shown in a property grid and carries them through binary
 * serialization. LaneSettings keeps its dimension, stripe and colour values in fields, but its
 * stripe speed coefficient lives inside a LaneCalcValues object. That object also collects curve
 * coefficients and speed, and signals any change through ValuesChanged. Serialization writes each
 * setting, plus the nested range-line and alert-lane settings, into one flat SerializationInfo,
 * and the reading constructor pulls them back by the same keys. LaneSettingsConverter makes the
 * object expandable in the grid and sums it up by its lane count.
 */
using System;
using System.ComponentModel;
using SmartFrame.Basic;
using System.Runtime.Serialization;
using System.Drawing;
using SmartFrame.Modules.View.TargetDraw.Properties;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Lane settings tool
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(LaneSettingsConverter))]
    [LocalizableDescription("LaneSettings", typeof(AutomotiveSettings))]
    public class LaneSettings: ISerializable
    {
        #region Properties

        /// <summary>
        /// One category key is shared by all the dimension properties below, so they carry the same
        /// category attribute.
        /// </summary>
        private const string catLaneDimensions = "LaneDimensions";
        [LocalizableCategory(catLaneDimensions, typeof(LaneSettings))]
        [LocalizableDisplayName("LaneWidth", typeof(LaneSettings))]
        [LocalizableDescription("LaneWidth", typeof(LaneSettings))]        
        [Browsable(true)]
        public float LaneWidth
        {
            get { return laneWidth; }
            set { laneWidth = value; }
        }
        private float laneWidth = 3.5f;

        [LocalizableCategory(catLaneDimensions, typeof(LaneSettings))]
        [LocalizableDisplayName("LaneEnd", typeof(LaneSettings))]
        [LocalizableDescription("LaneEnd", typeof(LaneSettings))]
        [Browsable(true)]
        public float LaneEnd
        {
            get { return laneEnd; }
            set { laneEnd = value; }
        }
        private float laneEnd = 100.0f;

        private bool fixedLaneLength = false;
        [LocalizableCategory(catLaneDimensions, typeof(LaneSettings))]
        [LocalizableDisplayName("FixedLaneLength", typeof(LaneSettings))]
        [LocalizableDescription("FixedLaneLength", typeof(LaneSettings))]
        [TypeConverter(typeof(LocalizedBooleanConverter))]
        [Browsable(true)]
        public bool FixedLaneLength
        {
            get { return fixedLaneLength; }
            set { fixedLaneLength = value; }
        }

        float laneStart = 0;
        [LocalizableCategory(catLaneDimensions, typeof(LaneSettings))]
        [LocalizableDisplayName("LaneStart", typeof(LaneSettings))]
        [LocalizableDescription("LaneStart", typeof(LaneSettings))]
        [Browsable(true)]
        public float LaneStart
        {
            get { return laneStart; }
            set { laneStart = value; }
        }

        uint numberOfLanes = 0;
        [LocalizableCategory(catLaneDimensions, typeof(LaneSettings))]
        [LocalizableDisplayName("NumberOfLanes", typeof(LaneSettings))]
        [LocalizableDescription("NumberOfLanes", typeof(LaneSettings))]
        [Browsable(true)]
        public uint NumberOfLanes
        {
            get { return numberOfLanes; }
            set { numberOfLanes = value; }
        }

        uint numberOfSegments = 30;
        [LocalizableCategory(catLaneDimensions, typeof(LaneSettings))]
        [LocalizableDisplayName("NumberOfSegments", typeof(LaneSettings))]
        [LocalizableDescription("NumberOfSegments", typeof(LaneSettings))]
        [Browsable(true)]
        public uint NumberOfSegments
        {
            get { return numberOfSegments; }
            set
            {
                // Values outside 2 to 500 are dropped without an error, so setting 1 or 600 leaves
                // the previous count (30 by default) in place.
                if ((value >= 2) && (value <= 500))
                    numberOfSegments = value;
            }
        }

        private const string catLaneColor = "LaneColor";
        [LocalizableCategory(catLaneColor, typeof(LaneSettings))]
        [LocalizableDisplayName("LaneColor", typeof(LaneSettings))]
        [LocalizableDescription("LaneColor", typeof(LaneSettings))]
        [Browsable(true)]
        public Color LaneColor { get; set; } = Color.White;

        float stripeLength = 3.5f;
        private const string catStripeDrawing = "StripeDrawing";
        [LocalizableCategory(catStripeDrawing, typeof(LaneSettings))]
        [LocalizableDisplayName("StripeLength", typeof(LaneSettings))]
        [LocalizableDescription("StripeLength", typeof(LaneSettings))]
        [Browsable(true)]
        public float StripeLength
        {
            get { return stripeLength; }
            set { stripeLength = value; }
        }

        float stripeWidth = 1.75f;
        [LocalizableCategory(catStripeDrawing, typeof(LaneSettings))]
        [LocalizableDisplayName("StripeWidth", typeof(LaneSettings))]
        [LocalizableDescription("StripeWidth", typeof(LaneSettings))]
        [Browsable(true)]
        public float StripeWidth
        {
            get { return stripeWidth; }
            set { stripeWidth = value; }
        }

        float stripeGapLength = 2.5f;
        [LocalizableCategory(catStripeDrawing, typeof(LaneSettings))]
        [LocalizableDisplayName("StripeGapLength", typeof(LaneSettings))]
        [LocalizableDescription("StripeGapLength", typeof(LaneSettings))]
        [Browsable(true)]
        public float StripeGapLength
        {
            get { return stripeGapLength; }
            set { stripeGapLength = value; }
        }

        [LocalizableCategory(catStripeDrawing, typeof(LaneSettings))]
        [LocalizableDisplayName("StripeSpeedCoeff", typeof(LaneSettings))]
        [LocalizableDescription("StripeSpeedCoeff", typeof(LaneSettings))]
        [Browsable(true)]
        public float StripeSpeedCoeff
        {
            // There is no backing field here: the coefficient is the wrap-around limit SpeedMaxSum
            // of the held LaneCalcValues. Changing it therefore raises that object's ValuesChanged
            // flag whenever the value differs.
            get { return laneCalcValues.SpeedMaxSum; }
            set { laneCalcValues.SpeedMaxSum = value; }
        }

        /// <summary>
        /// Replacing this object through the setter also changes what StripeSpeedCoeff reads and
        /// writes, since that property forwards here.
        /// </summary>
        private LaneCalcValues laneCalcValues = new LaneCalcValues();
        [Browsable(false)]
        public LaneCalcValues LaneCalcValues
        {
            get { return laneCalcValues; }
            set { laneCalcValues = value; }
        }

        private const string catRangeLines = "RangeLines";
        RangeLinesSettings rangeLinesSettings = new RangeLinesSettings();
        [LocalizableCategory(catRangeLines, typeof(LaneSettings))]
        [Browsable(true)]
        public RangeLinesSettings RangeLinesSettings
        {
            get { return rangeLinesSettings; }
            set { rangeLinesSettings = value; }
        }

        AlertLaneSettings alertLaneSettings = new AlertLaneSettings();
        [Browsable(true)]
        public AlertLaneSettings AlertLaneSettings
        {
            get { return alertLaneSettings; }
            set { alertLaneSettings = value; }
        }

        #endregion

        #region constructors
        public LaneSettings()
        {
            // Field initializers have already run, so the calc object exists and receives the
            // default width of 3.5.
            laneCalcValues.LaneWidth = laneWidth;
        }

        public LaneSettings(SerializationInfo info, StreamingContext context)
        {
            // Any failing read, such as a missing key or one of another type, is swallowed by the
            // empty catch. Fields read before the failure keep the stored values and the rest keep
            // their initializer defaults, so the order of the reads decides what survives.
            try
            {

                laneEnd = info.GetSingle("LaneEnd");
                laneStart = info.GetSingle("LaneStart");
                laneWidth = info.GetSingle("LaneWidth");
                // The width is copied right after reading so the calc object matches the stored
                // width, as in the default constructor.
                laneCalcValues.LaneWidth = laneWidth;
                numberOfLanes = info.GetUInt32("NumberOfLanes");
                fixedLaneLength = info.GetBoolean("FixedLaneLength");

                stripeWidth = info.GetSingle("StripeWidth");
                stripeLength = info.GetSingle("StripeLength");
                // This value is stored under the property name, but it lands in the calc object's
                // SpeedMaxSum, which has no field of its own in this class.
                laneCalcValues.SpeedMaxSum = info.GetSingle("StripeSpeedCoeff");
                stripeGapLength = info.GetSingle("StripeGapLength");
                numberOfSegments = info.GetUInt32("NumberOfSegments");
                // The colour sits under the category constant, whose text equals the property
                // name. LaneColor still holds White at this point, so GetType supplies Color as
                // the requested type.
                LaneColor = (Color) info.GetValue(catLaneColor, LaneColor.GetType());

                // The nested settings read from the same flat SerializationInfo, so their keys
                // must differ from the ones used here. Because they come last, a failure inside
                // them leaves every value above already loaded and keeps the nested objects at
                // their initializer defaults.
                rangeLinesSettings = new RangeLinesSettings(info, context);
                alertLaneSettings = new AlertLaneSettings(info, context);

            }
            catch { }

        }
        #endregion

        /// <summary>
        /// Writes each field under the key the reading constructor uses. The nested settings append
        /// into the same info object, and SerializationInfo throws on a repeated name, so no key
        /// may be used twice across the three.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("LaneWidth", laneWidth);
            info.AddValue("LaneStart", laneStart);
            info.AddValue("LaneEnd", laneEnd);
            info.AddValue("NumberOfLanes", numberOfLanes);
            info.AddValue("FixedLaneLength", fixedLaneLength);
            info.AddValue("StripeWidth", stripeWidth);
            info.AddValue("StripeLength", stripeLength);
            info.AddValue("StripeGapLength", stripeGapLength);
            info.AddValue("StripeSpeedCoeff", laneCalcValues.SpeedMaxSum);
            info.AddValue(catLaneColor, LaneColor, LaneColor.GetType());
            info.AddValue("NumberOfSegments", numberOfSegments);
            rangeLinesSettings.GetObjectData(info, context);
            alertLaneSettings.GetObjectData(info, context);
        }
    }

    /// <summary>
    /// Holds runtime inputs for lane drawing: width, three curve coefficients, a curve length and a
    /// wrapped speed sum. Each setter raises ValuesChanged only when the value actually differs, so
    /// repeated writes of the same value leave the flag as it was. YawRate is the exception: it
    /// never touches the flag.
    /// </summary>
    public class LaneCalcValues
    {
        float laneWidth = 0;
        float curveRadius1 = 0;
        float curveRadius2 = 0;
        float curveRadius3 = 0;
        float curveRadiusLength = 0;
        float speed = 0;

        /// <summary>
        /// This is the wrap limit for speedSum; it stays 300 unless set through StripeSpeedCoeff or
        /// deserialization.
        /// </summary>
        float speedMaxSum = 300;
        float speedSum = 0;

        public float LaneWidth
        {
            set
            {
                if (laneWidth != value)
                {
                    laneWidth = value;
                    ValuesChanged = true;
                }
            }
            get { return laneWidth; }
        }
        public float CurveRadius1
        {
            set
            {
                if (curveRadius1 != value)
                {
                    curveRadius1 = value;
                    ValuesChanged = true;
                }
            }
            get { return curveRadius1; }
        }
        public float CurveRadius2
        {
            set
            {
                if (curveRadius2 != value)
                {
                    curveRadius2 = value;
                    ValuesChanged = true;
                }
            }
            get { return curveRadius2; }
        }
        public float CurveRadius3
        {
            set
            {
                if (curveRadius3 != value)
                {
                    curveRadius3 = value;
                    ValuesChanged = true;
                }
            }
            get { return curveRadius3; }
        }
        public float CurveRadiusLength
        {
            set
            {
                if (curveRadiusLength != value)
                {
                    curveRadiusLength = value;
                    ValuesChanged = true;
                }
            }
            get { return curveRadiusLength; }
        }
        public float SpeedMaxSum
        {
            set
            {
                if (speedMaxSum != value)
                {
                    speedMaxSum = value;
                    ValuesChanged = true;
                }
            }
            get { return speedMaxSum; }
        }
        public float Speed
        {
            set
            {
                // A repeated equal speed is ignored, so the sum advances once per change of value,
                // not once per call.
                if (Speed != value)
                {
                    speed = value;

                    speedSum += speed;
                    // The sum wraps by one subtraction: with the limit 300 and a sum of 290, a
                    // speed of 20 gives 310 and then 10.
                    if (speedSum > speedMaxSum)
                        speedSum -= speedMaxSum;

                    ValuesChanged = true;
                }
            }
            get { return speed; }
        }
        public float YawRate { get; set; }

        public bool ValuesChanged { get; set; }

        /// <summary>
        /// Resets speed, its sum and all curve values and lowers the flag, but keeps laneWidth,
        /// speedMaxSum and YawRate.
        /// </summary>
        internal void ClearValues()
        {
            speedSum = 0;
            speed = 0;
            curveRadius1 = 0;
            curveRadius2 = 0;
            curveRadius3 = 0;
            curveRadiusLength = 0;
            ValuesChanged = false;
        }

        internal float CalcXOffsetFromSpeed(float stripeLength, float gapLength)
        {
            // Scales one stripe-plus-gap period by how far the sum has run toward its limit:
            // stripe 3.5 and gap 2.5 with a sum of 150 of 300 give 6 × 0.5 = 3. A limit of zero
            // makes the float division return infinity or NaN instead of throwing.
            return (stripeLength + gapLength) * speedSum / speedMaxSum;
        }

        internal float CalcYFromRadius(float xValue)
        {
            // This is a cubic in Horner form, R1·x + R2·x² + R3·x³, with no constant term, so y is
            // 0 at x 0. For R1 0.1, R2 0.01, R3 0 and x 10 the result is (0.1 + 0.01·10)·10 = 2.
            // CurveRadiusLength plays no part here.
            return (CurveRadius1 + (CurveRadius2 + CurveRadius3 * xValue) * xValue) * xValue;
        }
    }


    /// <summary>
    /// Lets the property grid expand LaneSettings into its properties while showing a one-line
    /// summary for the collapsed row.
    /// </summary>
    public class LaneSettingsConverter : ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Conversion to LaneSettings is reported as possible; any other target falls back to
            // the base rules.
            if (destinationType == typeof(LaneSettings))
                return true;

            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is LaneSettings)
            {
                LaneSettings tool = (LaneSettings)value;
                // The summary is the localized lane-count label, a colon and the count, so 3 lanes
                // show as the label followed by ": 3"; no other setting appears.
                return Resources.disp_NumberOfLanes + ": " + tool.NumberOfLanes.ToString();
                
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
