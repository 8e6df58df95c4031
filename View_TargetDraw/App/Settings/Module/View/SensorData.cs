/*
 * Describes a sensor's placement and beam type for the target-drawing view, together with the
 * settings used to render its beam image. SensorData is filled from drawing settings and a sensor
 * position through Update, which reports whether a large enough change occurred. Its CompareTo
 * treats two sensors as the same only when every field agrees within fixed tolerances.
 * SensorBeamImageSettings keeps the beam geometry and four alpha levels, raises an event when
 * either group changes, and serialises itself through ISerializable with a reader that tolerates
 * data lacking newer members.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.Modules.View.TargetDraw.BeamVis;
using System.Drawing.Design;
using Evvaro.Design;

namespace SmartFrame.App.Settings.Module.View
{
    #region Sensor
    [Serializable]
    [Browsable(false)]
    public class SensorData : IComparable<SensorData>
    {
        public int ID { get; protected set; }
        public SmartFrame.SensorBeamTypes Type { get; set; }
        
        public Vector3 Position { get; set; }
        /// <summary>
        /// Projects the position onto the X/Y plane for the horizontal distance check in CompareTo.
        /// </summary>
        private Vector2 position2D { get { return new Vector2(Position.X, Position.Y); } }

        /// <summary>
        /// Initialised here so that Update can read Orientation.Pitch before assigning it, and the
        /// copy constructor can set Yaw and Pitch.
        /// </summary>
        public YawPitchRoll Orientation { get; set; } = new YawPitchRoll();
        
        protected SensorData()
        {}

        public SensorData(SensorData other)
        {
            ID = other.ID;
            Type = other.Type;
            Position = other.Position;
            Orientation.Yaw = other.Orientation.Yaw;
            Orientation.Pitch = other.Orientation.Pitch;
        }

        public SensorData(int sensorNumber, SensorDrawingSettings sds, SensorPosition position)
        {
            Update(sensorNumber, sds, position);
        }

        public bool Update(int sensorNumber, SensorDrawingSettings sds, SensorPosition position)
        {
            // Every field is overwritten, but the return value reflects only beam type, height and
            // pitch, so a change in yaw or X/Y position alone returns false. Each comparison runs
            // before the field it checks is replaced.
            ID = sensorNumber;
            int result = 0;
            var t = sds.SensorBeamType;
            // The beam type may be adjusted for the waveform index before it is compared, so the
            // stored Type is the adjusted one.
            AntennaConfiguration.AdjustBeamType(ref t, sds.WaveFormIndex); 
            result |= Type != t ? 1 : 0; 
            Type = t;
            // Height counts as changed only beyond 0.1. An old Z of 2.0 against a new 2.05 leaves
            // result at 0, while against 2.2 it sets result.
            result |= 0.1 < System.Math.Abs(Position.Z - position.Position.Z) ? 1 : 0;
            Position = position.Position;
            // Pitch is compared in degrees against the new elevation converted from radians, with
            // the same 0.1 threshold.
            result |= 0.1 < System.Math.Abs(Orientation.Pitch.Deg - BaseAngle.Rad2Deg(position.ElevationAngleRad)) ? 1 : 0;
            Orientation.Yaw.Rad = position.XOffsetAngleRadWithAlignment;
            Orientation.Pitch.Rad = position.ElevationAngleRad;
            return 0 != result;
        }

        /// <summary>
        /// Returns 0 only when all fields match within tolerance; otherwise the order comes from ID,
        /// and two sensors with the same ID but different setup compare as 1 (not equal).
        /// </summary>
        public int CompareTo(SensorData other)
        {
            if (   (this.ID == other.ID) 
                && (this.Type == other.Type)
                && CalcUtil.isEqual(this.Orientation.Yaw.Deg, other.Orientation.Yaw.Deg, 0.5) // Direction within +0.5 degrees
                && CalcUtil.isEqual(this.Orientation.Pitch.Deg, other.Orientation.Pitch.Deg, 0.1) // Elevation within 0.1 degrees,
                && 1 > System.Math.Abs((this.position2D - other.position2D).Length()) // Horizontal position within 1 meter,
                && CalcUtil.isEqual(this.Position.Z, other.Position.Z, 0.1) // Height above surface within 0.1 meter,
               )
            { 
                return 0;
            }
            // Example: IDs 2 and 5 give a negative value whatever the setup. Two sensors with ID 3
            // whose heights differ by 0.5 give 1.
            return ID == other.ID ? 1 : ID.CompareTo(other.ID);
        }
    }

    [Serializable]
    public class SensorBeamImageSettings : ISerializable
    {
        private float beamLength = 100;
        private float beamWidth = 50;
        private float beamAngle;

        public float BeamLength
        {
            get { return beamLength; }
            set { beamLength = value; RaiseBeamOutlineChangedEvent(); }
        }
        public float BeamWidth
        {
            get { return beamWidth; }
            set { beamWidth = value; RaiseBeamOutlineChangedEvent(); }
        }
        [ReadOnly(true)]
        public float BeamAngle
        {
            get 
            {
                // A stored non-zero angle wins. With 0, the angle is derived as twice atan2(width,
                // length) in degrees, rounded to a whole number: the defaults 50 and 100 give 2 ×
                // 26.57 = 53.13, so 53. Setting 0 returns to the derived value.
                if (0 != beamAngle) return beamAngle;
                return Convert.ToSingle(Convert.ToInt32(BaseAngle.Rad2Deg(2 * Math.Atan2(BeamWidth, BeamLength))));
            }
            set { beamAngle = value; RaiseBeamOutlineChangedEvent(); }
        }

        /// <summary>
        /// The alpha levels default to the falling sequence 245, 120, 40, 15, and their setters
        /// raise AlphaValuesChanged. Beam length, width and angle raise BeamOutlineChanged instead.
        /// </summary>
        private byte alphaStartValue = 245;
        public byte AlphaStartValue
        {
            get { return alphaStartValue; }
            set { alphaStartValue = value; RaiseAlphaValuesChangedEvent(); }
        }
        private byte alphaMidValue1 = 120;
        public byte AlphaMidValue1
        {
            get { return alphaMidValue1; }
            set { alphaMidValue1 = value; RaiseAlphaValuesChangedEvent(); }
        }
        private byte alphaMidValue2 = 40;
        public byte AlphaMidValue2
        {
            get { return alphaMidValue2; }
            set { alphaMidValue2 = value; RaiseAlphaValuesChangedEvent(); }
        }
        private byte alphaEndValue = 15;
        public byte AlphaEndValue
        {
            get { return alphaEndValue; }
            set { alphaEndValue = value; RaiseAlphaValuesChangedEvent(); }
        }

        public float CorrectionAngle { get; set; }
        public SmartFrame.SensorBeamTypes SensorBeamType { get; set; }

        public event System.EventHandler BeamOutlineChanged;
        public event System.EventHandler AlphaValuesChanged;

        #region Constructors
        public SensorBeamImageSettings()
        {
            
        }

        public SensorBeamImageSettings(SmartFrame.SensorBeamTypes sbt)
        {
            SensorBeamType = sbt;
            var p = AntennaConfiguration.GetAntennaParameters(sbt);
            // The backing fields are written directly, so no outline event is raised during
            // construction.
            beamLength = (float)p.BeamLength;
            beamWidth = (float)p.BeamWidth;
            SetDefaultAngle(sbt);
        }

        void SetDefaultAngle(SmartFrame.SensorBeamTypes sbt)
        {
            CorrectionAngle = GetDefaultAngle(sbt);
        }
        float GetDefaultAngle(SmartFrame.SensorBeamTypes sbt)
        {
            // Every branch returns 0, so the correction angle defaults to 0 for any beam type.
            switch(sbt)
            {
                case SmartFrame.SensorBeamTypes.MDX2DChannel:
                    return 0;
                case SmartFrame.SensorBeamTypes.MDX2DRampPreSum:
                    return 0;
                default:
                    return 0;
            }
        }        
        #endregion //Constructors            

        #region Serialization        
        public SensorBeamImageSettings(SerializationInfo info, StreamingContext context)
        {
            // Members are read one by one inside a single try. If any read throws, the empty catch
            // leaves that field and all later ones at their initial values. Example: data without
            // AlphaMidValue2 keeps 40 there, and CorrectionAngle stays 0.
            try
            {
                beamLength = info.GetSingle("BeamLength");
                beamWidth = info.GetSingle("BeamWidth");
                alphaStartValue = info.GetByte("AlphaStartValue");
                // The key AlphaMidValue maps to alphaMidValue1, matching what GetObjectData
                // writes.
                alphaMidValue1 = info.GetByte("AlphaMidValue");
                alphaEndValue = info.GetByte("AlphaEndValue");                
                SensorBeamType = SmartFrame.App.Settings.BaseSettingsSerializable.get<SmartFrame.SensorBeamTypes>
                                    (info, "SensorBeamType", SmartFrame.SensorBeamTypes.Unknown);
                // added in version 0.38.8603.29253
                alphaMidValue2 = info.GetByte("AlphaMidValue2"); // exception if not available
                // GetObjectData writes eight members, so more than seven means CorrectionAngle is
                // present. With seven, the beam type's default angle is used.
                if (7 < info.MemberCount)
                {
                    CorrectionAngle = SmartFrame.App.Settings.BaseSettingsSerializable.get<float>(info, "CorrectionAngle", () => GetDefaultAngle(SensorBeamType));
                }
                else
                {
                    SetDefaultAngle(SensorBeamType);
                }
            }
            catch { };
        }
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // BeamAngle is not written, so a deserialised object has beamAngle 0 and derives its
            // angle from length and width.
            info.AddValue("SensorBeamType", SensorBeamType);
            info.AddValue("BeamLength", beamLength);
            info.AddValue("BeamWidth", beamWidth);
            info.AddValue("AlphaStartValue", alphaStartValue);
            info.AddValue("AlphaMidValue", alphaMidValue1);
            info.AddValue("AlphaEndValue", alphaEndValue);
            info.AddValue("AlphaMidValue2", alphaMidValue2); // added in version 0.38.8603.29253
            info.AddValue("CorrectionAngle", this.CorrectionAngle);
        }
        #endregion //Serialization    

        private void RaiseBeamOutlineChangedEvent() { if (BeamOutlineChanged != null) BeamOutlineChanged(this, EventArgs.Empty); }
        private void RaiseAlphaValuesChangedEvent() { if (AlphaValuesChanged != null) AlphaValuesChanged(this, EventArgs.Empty); }

    }
    #endregion
}
