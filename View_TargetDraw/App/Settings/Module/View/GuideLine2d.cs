/*
 * Describes one straight guide line in two dimensions by its start and end coordinates and a
 * colour, which is white unless set. The properties are plain field accessors with no change
 * notification; their localized attributes group the start point, the end point and the colour in
 * a property grid. Saving and loading go through ISerializable using five fixed keys.
 */
using System;

namespace SmartFrame.App.Settings.Module.View
{
    [Serializable]
    public class GuideLine2D : System.Runtime.Serialization.ISerializable
    { 
        float xStart;
        [SmartFrame.Basic.LocalizableCategory("StartingPoint", typeof(GuideLine2D))]
        [SmartFrame.Basic.LocalizableDisplayName("XStart", typeof(GuideLine2D))]
        [SmartFrame.Basic.LocalizableDescription("XStart", typeof(GuideLine2D))]
        [System.ComponentModel.Browsable(true)]
        public float XStart
        {
            get { return xStart; }
            set { xStart = value; }
        }

        float xEnd;
        [SmartFrame.Basic.LocalizableCategory("EndingPoint", typeof(GuideLine2D))]
        [SmartFrame.Basic.LocalizableDisplayName("XEnd", typeof(GuideLine2D))]
        [SmartFrame.Basic.LocalizableDescription("XEnd", typeof(GuideLine2D))]
        [System.ComponentModel.Browsable(true)]
        public float XEnd
        {
            get { return xEnd; }
            set { xEnd = value; }
        }

        float yStart;
        [SmartFrame.Basic.LocalizableCategory("StartingPoint", typeof(GuideLine2D))]
        [SmartFrame.Basic.LocalizableDisplayName("YStart", typeof(GuideLine2D))]
        [SmartFrame.Basic.LocalizableDescription("YStart", typeof(GuideLine2D))]
        [System.ComponentModel.Browsable(true)]
        public float YStart
        {
            get { return yStart; }
            set { yStart = value; }
        }

        float yEnd;
        [SmartFrame.Basic.LocalizableCategory("EndingPoint", typeof(GuideLine2D))]
        [SmartFrame.Basic.LocalizableDisplayName("YEnd", typeof(GuideLine2D))]
        [SmartFrame.Basic.LocalizableDescription("YEnd", typeof(GuideLine2D))]
        [System.ComponentModel.Browsable(true)]
        public float YEnd
        {
            get { return yEnd; }
            set { yEnd = value; }
        }

        System.Drawing.Color color = System.Drawing.Color.White;
        [SmartFrame.Basic.LocalizableCategory("GuideLineColor", typeof(GuideLine2D))]
        [SmartFrame.Basic.LocalizableDescription("GuideLineColor", typeof(GuideLine2D))]
        [SmartFrame.Basic.LocalizableDisplayName("GuideLineColor", typeof(GuideLine2D))]

        [System.ComponentModel.Browsable(true)]
        public System.Drawing.Color Color
        {
            get 
            {
                return color;
            }
            set
            {
                color = value;
            }
        }

        /// <summary>
        /// Used for normal creation; all coordinates start at 0 and the colour at white.
        /// </summary>
        public GuideLine2D()
        {
        }

        /// <summary>
        /// Reads all five keys without a fallback, so data missing any of them makes
        /// deserialization throw instead of using defaults.
        /// </summary>
        public GuideLine2D(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            xStart = info.GetSingle("XStart");
            xEnd = info.GetSingle("XEnd");
            yStart = info.GetSingle("YStart");
            yEnd = info.GetSingle("YEnd");
            // The colour is read back using the runtime type of the default value, matching the
            // type passed when it was written.
            color = (System.Drawing.Color)info.GetValue("Color", color.GetType());

        }

        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("XStart", xStart);
            info.AddValue("XEnd", xEnd);
            info.AddValue("YStart", yStart);
            info.AddValue("YEnd", yEnd);
            // The colour is stored together with its runtime type, which the constructor relies on
            // to read it back.
            info.AddValue("Color", color, color.GetType());
        }
    }
}
