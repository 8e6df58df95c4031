/*
 * Holds the settings of the beam view's reference body and of its intersection calculation as two
 * serialisable classes, the second reached from the first through CutSettings. Each property reads
 * its value through GetValue, handing it a literal of its type, and stores it through SetValue,
 * both from BaseSettingsSerializable. The HMIProperty attribute lists each property under "Misc"
 * with its own name. Each class has a parameterless constructor and a SerializationInfo one that
 * passes the stored data on to the base class.
 */
namespace SmartFrame.Modules.View.Beams3D.Settings
{
    using System;
    using System.Drawing;
    using System.Runtime.Serialization;
    using Microsoft.DirectX;
    using SmartFrame.App.Settings;
    using SmartFrame.App.Settings.Module;

    /// <summary>
    /// Reference body of the beam view: a ring segment (radius range, angle range, height) at a
    /// position, drawn by ReferenceBodySurface and cut into cells by the intersection calculation.
    /// </summary>
    [Serializable]
    public class ReferenceBodySettings : BaseSettingsSerializable
    {
        [HMIPropertyAttribute(BrowsableMode.Always, typeof(ReferenceBodySettings), "Misc", "RenderingEnabled", "RenderingEnabled")]
        public bool RenderingEnabled
        {
            get { return GetValue(false); }
            set { SetValue(value); }
        }

        [HMIPropertyAttribute(BrowsableMode.Always, typeof(ReferenceBodySettings), "Misc", "PositionX", "PositionX")]
        public float PositionX
        {
            get { return GetValue(0f); }
            set { SetValue(value); }
        }

        [HMIPropertyAttribute(BrowsableMode.Always, typeof(ReferenceBodySettings), "Misc", "PositionY", "PositionY")]
        public float PositionY
        {
            get { return GetValue(0f); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Height of the body's centre; the body reaches Height / 2 above and below it.
        /// </summary>
        [HMIPropertyAttribute(BrowsableMode.Always, typeof(ReferenceBodySettings), "Misc", "PositionZ", "PositionZ")]
        public float PositionZ
        {
            // With the literals PositionZ 1 and Height 2, the body reaches from z = 0 to z = 2.
            get { return GetValue(1f); }
            set { SetValue(value); }
        }

        public Vector3 Position
        {
            // Built new on each read and read-only; a change goes through PositionX, PositionY and
            // PositionZ.
            get { return new Vector3(PositionX, PositionY, PositionZ); }
        }

        [HMIPropertyAttribute(BrowsableMode.Always, typeof(ReferenceBodySettings), "Misc", "Height", "Height")]
        public float Height
        {
            get { return GetValue(2f); }
            set { SetValue(value); }
        }

        [HMIPropertyAttribute(BrowsableMode.Always, typeof(ReferenceBodySettings), "Misc", "Radius", "Radius")]
        public float Radius
        {
            get { return GetValue(50f); }
            set { SetValue(value); }
        }

        [HMIPropertyAttribute(BrowsableMode.Always, typeof(ReferenceBodySettings), "Misc", "MinRadius", "MinRadius")]
        public float MinRadius
        {
            get { return GetValue(10f); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Without it the surface takes 0.8 of Radius as the inner radius.
        /// </summary>
        [HMIPropertyAttribute(BrowsableMode.Always, typeof(ReferenceBodySettings), "Misc", "UseMinRadius", "UseMinRadius")]
        public bool UseMinRadius
        {
            // With UseMinRadius off, Radius 50 gives an inner radius of 40, a ring 10 wide instead
            // of the 40 that MinRadius 10 gives.
            get { return GetValue(true); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Angles in degrees, relative to RotationAngle.
        /// </summary>
        [HMIPropertyAttribute(BrowsableMode.Always, typeof(ReferenceBodySettings), "Misc", "StartAngle", "StartAngle")]
        public float StartAngle
        {
            get { return GetValue(-45f); }
            set { SetValue(value); }
        }

        [HMIPropertyAttribute(BrowsableMode.Always, typeof(ReferenceBodySettings), "Misc", "EndAngle", "EndAngle")]
        public float EndAngle
        {
            // The literals -45 and 45 give a segment of 90 degrees centred on RotationAngle, which
            // AngleDelta 1 splits into 90 steps.
            get { return GetValue(45f); }
            set { SetValue(value); }
        }

        [HMIPropertyAttribute(BrowsableMode.Always, typeof(ReferenceBodySettings), "Misc", "RotationAngle", "RotationAngle")]
        public float RotationAngle
        {
            get { return GetValue(0f); }
            set { SetValue(value); }
        }

        [HMIPropertyAttribute(BrowsableMode.Always, typeof(ReferenceBodySettings), "Misc", "Color", "Color")]
        public Color Color
        {
            get { return GetValue(Color.LightSkyBlue); }
            set { SetValue(value); }
        }

        [HMIPropertyAttribute(BrowsableMode.Always, typeof(ReferenceBodySettings), "Misc", "AlphaValue", "AlphaValue")]
        public byte AlphaValue
        {
            // The type argument is needed: GetValue(128) would infer int from the literal, not
            // byte.
            get { return GetValue<byte>(128); }
            set { SetValue(value); }
        }

        [HMIPropertyAttribute(BrowsableMode.Always, typeof(ReferenceBodySettings), "Misc", "CutSettings", "CutSettings")]
        public RefBodyCutSettings CutSettings
        {
            // A lambda, so a RefBodyCutSettings is built only when GetValue invokes it, not on
            // every read.
            get { return GetValue(() => new RefBodyCutSettings()); }
            set { SetValue(value); }
        }

        public ReferenceBodySettings() : base()
        {}

        /// <summary>
        /// Constructor with the shape binary deserialisation looks for on an ISerializable type;
        /// the stored values go on to the base class.
        /// </summary>
        public ReferenceBodySettings(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }

    /// <summary>
    /// Step sizes of the intersection calculation over the reference body and what it writes to
    /// a file.
    /// </summary>
    [Serializable]
    public class RefBodyCutSettings : BaseSettingsSerializable
    {
        /// <summary>
        /// Same order as the file mode combo box of ReferenceBodyDialog.
        /// </summary>
        public enum ExportToFileModes
        {
            /// <summary>
            /// The numbers are explicit so each member keeps its value, and with it its combo box
            /// position, even if members are reordered.
            /// </summary>
            No = 0,
            Boolean = 1,
            Values = 2
        }

        [HMIPropertyAttribute(BrowsableMode.Always, typeof(RefBodyCutSettings), "Misc", "AngleDelta", "AngleDelta")]
        public float AngleDelta
        {
            get { return GetValue(1f); }
            set { SetValue(value); }
        }

        [HMIPropertyAttribute(BrowsableMode.Always, typeof(RefBodyCutSettings), "Misc", "RadiusDelta", "RadiusDelta")]
        public float RadiusDelta
        {
            // With Radius 50 and MinRadius 10 the ring spans 40 in radius, which RadiusDelta 10
            // splits into 4 steps.
            get { return GetValue(10f); }
            set { SetValue(value); }
        }

        [HMIPropertyAttribute(BrowsableMode.Always, typeof(RefBodyCutSettings), "Misc", "ZDelta", "ZDelta")]
        public float ZDelta
        {
            // ZDelta 0.5 over the Height literal 2 gives 4 steps in z.
            get { return GetValue(0.5f); }
            set { SetValue(value); }
        }

        [HMIPropertyAttribute(BrowsableMode.Always, typeof(RefBodyCutSettings), "Misc", "ExportToFileMode", "ExportToFileMode")]
        public ExportToFileModes ExportToFileMode
        {
            get { return GetValue(ExportToFileModes.No); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Parameterless constructor for new settings; the CutSettings lambda builds through it.
        /// </summary>
        public RefBodyCutSettings() : base()
        {}

        public RefBodyCutSettings(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }
}
