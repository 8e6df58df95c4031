/*
 * Holds a camera pose as serializable settings: position, yaw, pitch and roll in degrees, field of
 * view and per-axis scaling. Values are read and written through the base class's GetValue and
 * SetValue, with defaults of (0, 0, 6), 0, -3, 0, 60 and (1, 1, 1). Update copies from another
 * ICamPosition and Equals compares within per-field tolerances, each either for all fields or for
 * the names given, where "Angles" stands for all three angles. The two AssignValue overloads serve
 * edit controls: one steps a named value up or down, the other parses text and reports whether the
 * value moved by more than a per-field threshold.
 */
using System.ComponentModel;
using SmartFrame.Basic;
using SmartFrame.App.Settings.Module;
using SmartFrame.Util;
using SmartFrame.Generics.Manager;
using System.ComponentModel.Design.Serialization;
using SmartFrame.App.Forms;
using System.Runtime.Serialization;
using System;
using System.Linq;

namespace SmartFrame.App.Settings
{
    [Serializable]
    [TypeConverter(typeof(PropertySorter))]
    [TypeDescriptionProvider(typeof(HMITypeDescriptionProvider))]
    public class CamPositionSettings : BaseSettingsSerializable, ICamPosition
    {
        /// <summary>
        /// Category argument shared by every browsable HMIProperty attribute below.
        /// </summary>
        public const string CamPositionCategory = "CameraPosition";

        /// <summary>Camera mounting height (meters)</summary>
        public static double DefMountingHeight = 6;

        /// <summary>Pitch angle (180-180 deg)</summary>
        public static double DefPitch = -3;

        /// <summary>
        /// Float so that GetValue(DefFOV) matches the float FieldOfView property; like the other
        /// defaults it is a static field, so assigning it changes the value later getters pass.
        /// </summary>
        public static float DefFOV = 60.0f;

        public CamPositionSettings() : base() { }
        /// <summary>
        /// Serialization constructor; all restoring is left to the base class.
        /// </summary>
        public CamPositionSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        [HMIProperty(BrowsableMode.Always, typeof(ICamPosition), CamPositionCategory,
                "CameraPosition", "Position",
                TypeConverter = typeof(ExpandableObjectConverter))]
        [PropertyOrder(11)]
        [RefreshProperties(RefreshProperties.All)]
        [ReadOnly(false)]
        public System.Windows.Media.Media3D.Vector3D Position
        {
            // The default is passed as a lambda, so DefMountingHeight is read each time the lambda
            // runs rather than once.
            get { return GetValue(() => { return new System.Windows.Media.Media3D.Vector3D(0, 0, DefMountingHeight); }); }
            set { SetValue(value); }
        }

        [HMIProperty(BrowsableMode.Always, typeof(ICamPosition), CamPositionCategory,
                "Yaw", "Yaw")]
        [PropertyOrder(12)]
        [RefreshProperties(RefreshProperties.All)]
        [ReadOnly(false)]
        public double Yaw
        {
            get { return GetValue(0.0); }
            set { SetValue(value); }
        }

        [HMIProperty(BrowsableMode.Always, typeof(ICamPosition), CamPositionCategory,
                "Pitch", "Pitch")]
        [PropertyOrder(13)]
        [RefreshProperties(RefreshProperties.All)]
        [ReadOnly(false)]
        public double Pitch
        {
            get { return GetValue(DefPitch); }
            set { SetValue(value); }
        }

        [HMIProperty(BrowsableMode.Always, typeof(ICamPosition), CamPositionCategory,
                "Roll", "Roll")]
        [PropertyOrder(14)]
        [RefreshProperties(RefreshProperties.All)]
        [ReadOnly(false)]
        public double Roll
        {
            get { return GetValue(0.0); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public YawPitchRoll Angles
        {
            get
            {
                // Built anew from the three stored doubles on every read; it has no setter, so the
                // angles can only be changed through Yaw, Pitch and Roll, and it is hidden from
                // the grid.
                return new YawPitchRoll()
                {
                    Yaw = new Angle180180(Yaw),
                    Pitch = new Angle180180(Pitch),
                    Roll = new Angle180180(Roll)
                };
            }
        }

        [HMIProperty(BrowsableMode.Always, typeof(ICamPosition), CamPositionCategory,
                "FieldOfView", "FieldOfView")]
        [PropertyOrder(15)]
        [RefreshProperties(RefreshProperties.All)]
        [ReadOnly(false)]
        public float FieldOfView
        {
            get { return GetValue(DefFOV); }
            set { SetValue(value); }
        }

        [HMIProperty(BrowsableMode.Always, typeof(ICamPosition), CamPositionCategory,
                "Scaling", "Scaling",
                TypeConverter = typeof(ExpandableObjectConverter))]
        [PropertyOrder(16)]
        [RefreshProperties(RefreshProperties.All)]
        [ReadOnly(false)]
        public System.Windows.Media.Media3D.Vector3D Scaling
        {
            get { return GetValue(() => { return new System.Windows.Media.Media3D.Vector3D(1, 1, 1); }); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Copies every field from other and returns true, or returns false and changes nothing
        /// when other is null.
        /// </summary>
        public bool Update(ICamPosition other)
        {
            if (other == null)
                return false;
            {
                Position = other.Position;
                // Angles are taken from other.Angles in degrees, not from raw properties, since
                // ICamPosition is used here only through its Angles.
                Yaw = other.Angles.Yaw.Deg;
                Pitch = other.Angles.Pitch.Deg;
                Roll = other.Angles.Roll.Deg;
                FieldOfView = other.FieldOfView;
                Scaling = other.Scaling;
                return true;
            }
        }

        /// <summary>
        /// Copies only the named fields; for example, fields of ("Angles", "Scaling") copies Yaw,
        /// Pitch, Roll and Scaling and leaves Position and FieldOfView as they are.
        /// </summary>
        public bool Update(ICamPosition other, params string[] fields)
        {
            // invalid call
            if (other == null)
                return false;
            // An empty list is a successful no-op.
            if (!fields.Any())
                return true;
            // Any exception while copying yields false, but fields assigned before it stay
            // changed.
            try
            {
                if (fields.Contains("Position"))
                    Position = other.Position;
                // "Angles" selects all three angles; names are matched exactly and
                // case-sensitively, and unknown names are ignored.
                var angles = fields.Contains("Angles");
                if (angles || fields.Contains("Yaw"))
                    Yaw = other.Angles.Yaw.Deg;
                if (angles || fields.Contains("Pitch"))
                    Pitch = other.Angles.Pitch.Deg;
                if (angles || fields.Contains("Roll"))
                    Roll = other.Angles.Roll.Deg;
                if (fields.Contains("FieldOfView"))
                    FieldOfView = other.FieldOfView;
                if (fields.Contains("Scaling"))
                    Scaling = other.Scaling;
                return true;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Requires all six fields to match within tolerance; a null other is never equal.
        /// </summary>
        public bool Equals(ICamPosition other)
        {
            if (other == null)
                return false;
            {
                // Euclidean distance; for example, positions (0, 0, 6) and (0.3, 0.3, 6) are about
                // 0.42 apart and so count as equal.
                var distDrShf = (Position - other.Position).Length;
                // Each value is compared within its own tolerance rather than exactly. Position
                // may differ by under 0.5, scaling by under 0.05, field of view by under 5, yaw
                // and roll by under 1 and pitch by under 0.2. Angles are compared as normalized
                // degrees, so 179 and -179 count as different.
                if (
                   distDrShf < 0.5 &&
                  (Scaling - other.Scaling).Length < 0.05f &&
                   Math.Abs(this.FieldOfView - other.FieldOfView) < 5.0f &&
                   Math.Abs(this.Angles.Yaw.Deg - other.Angles.Yaw.Deg) < 1 &&
                   Math.Abs(this.Angles.Pitch.Deg - other.Angles.Pitch.Deg) < 0.2f &&
                   Math.Abs(this.Angles.Roll.Deg - other.Angles.Roll.Deg) < 1
                    )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks only the named fields and stops at the first one out of tolerance, using the same
        /// limits as Equals(ICamPosition).
        /// </summary>
        public bool Equals(ICamPosition other, params string[] fields)
        {
            if (other == null)
                return false;
            // With no names there is nothing to compare, so any non-null other counts as equal.
            if (!fields.Any())
                return true;
            var angles = fields.Contains("Angles");

            if (fields.Contains("Position"))
            {
                var distDrShf = (Position - other.Position).Length;
                if (!(distDrShf < 0.5))
                    return false;
            }
            if (fields.Contains("Scaling"))
            {
                if (!((Scaling - other.Scaling).Length < 0.05f))
                    return false;
            }
            if (fields.Contains("FieldOfView"))
            {
                if (!(Math.Abs(this.FieldOfView - other.FieldOfView) < 5.0f))
                    return false;
            }
            if (angles || fields.Contains("Yaw"))
            {
                if (!(Math.Abs(this.Angles.Yaw.Deg - other.Angles.Yaw.Deg) < 1))
                    return false;
            }
            if (angles || fields.Contains("Pitch"))
            {
                if (!(Math.Abs(this.Angles.Pitch.Deg - other.Angles.Pitch.Deg) < 0.2f))
                    return false;
            }
            if (angles || fields.Contains("Roll"))
            {
                if (!(Math.Abs(this.Angles.Roll.Deg - other.Angles.Roll.Deg) < 1))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Steps one value by a fixed amount, with a larger step when bigstep is set. Position and
        /// Yaw move by 1 or 10, Scaling by 0.1 or 1, Pitch and Roll by 0.1 or 1, and FieldOfView by
        /// 0.5 or 3.
        /// </summary>
        public void AssignValue(string fieldName, bool up, bool bigstep=false)
        {
            double inc = up ? 1 : -1;
            double delta = 0;

            if (fieldName.StartsWith("Position"))
            {
                delta = (bigstep ? 10.0 : 1.0) * inc;
                // "Position" is eight characters, so Substring(9) skips one separator character:
                // "Position.Z" yields "Z". An unknown axis changes nothing, and a bare "Position"
                // makes Substring throw.
                switch (fieldName.Substring(9))
                {
                    // Vector3D is rebuilt and assigned whole so that the change passes through the
                    // setter; for example, up with bigstep on "Position.Z" turns Z = 6 into 16.
                    case "X": { Position = new System.Windows.Media.Media3D.Vector3D(Position.X + delta, Position.Y, Position.Z); break; }
                    case "Y": { Position = new System.Windows.Media.Media3D.Vector3D(Position.X, Position.Y + delta, Position.Z); break; }
                    case "Z": { Position = new System.Windows.Media.Media3D.Vector3D(Position.X, Position.Y, Position.Z + delta); break; }
                }
            }
            else if (fieldName.StartsWith("Scaling"))
            {
                delta = (bigstep ? 1.0 : 0.1) * inc;
                // "Scaling" is seven characters, so Substring(8) likewise skips one separator:
                // "Scaling.X" yields "X".
                switch (fieldName.Substring(8))
                {
                    case "X": { Scaling = new System.Windows.Media.Media3D.Vector3D(Scaling.X + delta, Scaling.Y, Scaling.Z); break; }
                    case "Y": { Scaling = new System.Windows.Media.Media3D.Vector3D(Scaling.X, Scaling.Y + delta, Scaling.Z); break; }
                    case "Z": { Scaling = new System.Windows.Media.Media3D.Vector3D(Scaling.X, Scaling.Y, Scaling.Z + delta); break; }
                }
            }
            else if (fieldName.StartsWith("Yaw"))
            {
                delta = (bigstep ? 10.0 : 1.0) * inc;
                Yaw = Yaw + delta;
            }
            else if (fieldName.StartsWith("Pitch"))
            {
                delta = (bigstep ? 1.0 : 0.1) * inc;
                Pitch = Pitch + delta;
            }
            else if (fieldName.StartsWith("Roll"))
            {
                delta = (bigstep ? 1.0 : 0.1) * inc;
                Roll = Roll + delta;
            }
            else if (fieldName.StartsWith("FieldOfView"))
            {
                delta = (bigstep ? 3.0 : 0.5) * inc;
                // The step is computed as a double and converted to float to add it to
                // FieldOfView.
                FieldOfView = FieldOfView + Convert.ToSingle(delta);
            }
        }
        /// <summary>
        /// Parses text into one field and returns true only if the value moved by more than that
        /// field's threshold, so a small edit is stored but still reports false. A field name that
        /// matches no branch changes nothing and returns false.
        /// </summary>
        public bool AssignValue(string fieldName, string strValue)
        {
            double vl = 0;
            if (fieldName.StartsWith("Position"))
            {
                var oldPos = Position;
                try
                {
                    // Position text goes through the length converter with invariant culture; if
                    // parsing or Substring throws, the position stays unchanged and the result is
                    // false.
                    vl = Convert.ToDouble(HMIUnitConverter.lengthHeightConverter.ConvertFrom(null, System.Globalization.CultureInfo.InvariantCulture, strValue));
                    switch (fieldName.Substring(9))
                    {
                        case "X": Position = new System.Windows.Media.Media3D.Vector3D(vl, Position.Y, Position.Z); break;
                        case "Y": Position = new System.Windows.Media.Media3D.Vector3D(Position.X, vl, Position.Z); break;
                        case "Z": Position = new System.Windows.Media.Media3D.Vector3D(Position.X, Position.Y, vl); break;
                    }
                }
                catch { }
                // For example, setting Z from 6 to 6.3 stores 6.3 but returns false, because 0.3
                // is not over 0.5.
                return (Position - oldPos).Length > 0.5;
            }
            else if (fieldName.StartsWith("Scaling"))
            {
                var oldSca = Scaling;
                switch (fieldName.Substring(8))
                {
                    // Each case passes the current component as the second argument; if that value
                    // comes back, the change is zero and the result is false. Unlike Position,
                    // this branch has no try, so exceptions reach the caller.
                    case "X": vl = HMIConverter.getDouble(strValue, Scaling.X); Scaling = new System.Windows.Media.Media3D.Vector3D(vl, Scaling.Y, Scaling.Z); break;
                    case "Y": vl = HMIConverter.getDouble(strValue, Scaling.Y); Scaling = new System.Windows.Media.Media3D.Vector3D(Scaling.X, vl, Scaling.Z); break;
                    case "Z": vl = HMIConverter.getDouble(strValue, Scaling.Z); Scaling = new System.Windows.Media.Media3D.Vector3D(Scaling.X, Scaling.Y, vl); break;
                }
                // Scaling reports a change only above 0.1.
                return (Scaling - oldSca).Length > 0.1;
            }
            else if (fieldName.StartsWith("Yaw"))
            {
                vl = Yaw;
                Yaw = HMIConverter.getDouble(strValue, Yaw);
                // Yaw's threshold is 0.5, Pitch's and Roll's are 0.1, and FieldOfView's is 1.
                return Math.Abs(vl - Yaw) > 0.5;
            }
            else if (fieldName.StartsWith("Pitch"))
            {
                vl = Pitch;
                Pitch = HMIConverter.getDouble(strValue, Pitch);
                return Math.Abs(vl - Pitch) > 0.1;
            }
            else if (fieldName.StartsWith("Roll"))
            {
                vl = Roll;
                Roll = HMIConverter.getDouble(strValue, Roll);
                return Math.Abs(vl - Roll) > 0.1;
            }
            else if (fieldName.StartsWith("FieldOfView"))
            {
                vl = FieldOfView;
                FieldOfView = HMIConverter.getFloat(strValue, FieldOfView);
                return Math.Abs(vl - FieldOfView) > 1;
            }

            return false;
        }

        /// <summary>
        /// Position and scaling are written with Vector3D's own formatting and the angles with
        /// YawPitchRoll's.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Camera: Pos[m]({0}) Angle[deg]({1}) Scale({2})",
                Position.ToString(),
                Angles.ToString(),
                Scaling.ToString());
        }
    }
}
