/*
 * Holds a pair of anchor modes, one lengthwise and one crosswise, as a serializable settings
 * object that the property grid shows through the HMI type descriptor provider. Each mode is read
 * and written through the base class value store. Anchor returns both modes as one pair, and
 * ToString turns both into localized text.
 */
namespace SmartFrame.App.Settings.Module.View
{
    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    using SmartFrame.Basic;

    [Serializable]
    [TypeDescriptionProvider(typeof(SmartFrame.App.Settings.Module.HMITypeDescriptionProvider))]
    public class ObjectAnchor : BaseSettingsSerializable
    {
        [HMIProperty(SmartFrame.App.Settings.Module.BrowsableMode.Always, typeof(SensorDrawingSettings), "Misc", "AnchorCrosswise", "ObjectAnchorCrosswise")]
        public SmartFrame.App.Settings.Module.View.ObjectAnchorCrosswiseModes AnchorCrosswise
        {
            // The lambda supplies SENSORSIDE as the default crosswise mode.
            get { return GetValue(() => SmartFrame.App.Settings.Module.View.ObjectAnchorCrosswiseModes.SENSORSIDE); }
            set { SetValue(value, "AnchorCrosswise"); }
        }

        [HMIProperty(SmartFrame.App.Settings.Module.BrowsableMode.Always, typeof(SensorDrawingSettings), "Misc", "AnchorLengthwise", "ObjectAnchorLengthwise")]
        public SmartFrame.App.Settings.Module.View.ObjectAnchorLengthwiseModes AnchorLengthwise
        {
            // The lambda supplies FRONT as the default lengthwise mode.
            get { return GetValue(() => SmartFrame.App.Settings.Module.View.ObjectAnchorLengthwiseModes.FRONT); }
            set { SetValue(value, "AnchorLengthwise"); }
        }

        [Browsable(false)]
        public Tuple<SmartFrame.App.Settings.Module.View.ObjectAnchorLengthwiseModes, SmartFrame.App.Settings.Module.View.ObjectAnchorCrosswiseModes> Anchor
        {
            // Builds a new Tuple on every read, with the lengthwise mode as Item1 and the
            // crosswise mode as Item2.
            get { return new Tuple<SmartFrame.App.Settings.Module.View.ObjectAnchorLengthwiseModes, SmartFrame.App.Settings.Module.View.ObjectAnchorCrosswiseModes>(AnchorLengthwise, AnchorCrosswise); }
        }

        public ObjectAnchor()
            : base()
        {
        }

        /// <summary>
        /// Deserialization constructor; all state is restored by the base class.
        /// </summary>
        public ObjectAnchor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override string ToString()
        {
            // With the defaults this yields "L: " plus the resource text for FRONT, then two
            // spaces, then "C: " plus the resource text for SENSORSIDE.
            return string.Format("L: {0}  C: {1}", new ResourceEnumConverter(typeof(SmartFrame.App.Settings.Module.View.ObjectAnchorLengthwiseModes)).ConvertToString(AnchorLengthwise), new ResourceEnumConverter(typeof(SmartFrame.App.Settings.Module.View.ObjectAnchorCrosswiseModes)).ConvertToString(AnchorCrosswise));
        }
    }
}
