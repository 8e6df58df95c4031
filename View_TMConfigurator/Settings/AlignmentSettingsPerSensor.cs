/*
 * Holds one sensor's mounting values (alignment, height, elevation, roll) and its beam display
 * choices, each kept in the base class value store through GetValue and SetValue with a default
 * given in the getter. A new object starts empty and reads those defaults. The serialization
 * constructor fills values only when the base reports the old format. GetObjectData writes the
 * values by the same names the old loader reads.
 */
using SmartFrame.App.Settings;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using SmartFrame.Modules.View.TargetDraw;

namespace SmartFrame.Modules.View.TMConfigurator.Settings
{
    /// <summary>
    /// Per-sensor mounting and beam display settings; the getter defaults apply whenever a value
    /// was never set or loaded.
    /// </summary>
    [Serializable]
    public class AlignmentSettingsPerSensor : BaseSettingsSerializable
    {
        [Browsable(false)]
        public float Alignment
        {
            get { return GetValue<float>(0); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public int SensorHeight
        {
            get { return GetValue<int>(0); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Kept next to the integer SensorHeight; the old loader uses the integer value as this
        /// one's fallback.
        /// </summary>
        [Browsable(false)]
        public float SensorHeightF
        {
            get { return GetValue<float>(0); }
            set { SetValue(value); }
        }


        [Browsable(false)]
        public SensorBeamTypes AntennaType
        {
            get { return GetValue<SensorBeamTypes>(SensorBeamTypes.Beam4545); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public float Elevation
        {
            get { return GetValue<float>(0); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public float Roll
        {
            get { return GetValue<float>(0); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Unlike the other properties, this one has no Browsable(false), so property grids show
        /// it.
        /// </summary>
        public bool CalcBeam3D
        {
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }


        [Browsable(false)]
        public int BeamOnPlaneAlpha
        {
            get { return GetValue<int>(64); }
            set { SetValue(value);  }
        }

        [Browsable(false)]
        public bool BeamOnPlaneDrawContours
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public TargetDraw.BeamVis.BeamOnPlane.BeamOnPlaneDrawModes BeamOnPlaneDrawMode
        {
            get { return GetValue<TargetDraw.BeamVis.BeamOnPlane.BeamOnPlaneDrawModes>(TargetDraw.BeamVis.BeamOnPlane.BeamOnPlaneDrawModes.Plain); }
            set { SetValue(value);  }
        }


        public AlignmentSettingsPerSensor()
        {
        }

        #region old deserialisation
        public AlignmentSettingsPerSensor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Any exception ends loading at that field, and nothing is reported. Fields set before
            // it keep their loaded values, and the rest keep the getter defaults.
            try
            {
                // Old saved files are read field by field, and the MemberCount checks let files
                // written before later fields existed load with defaults.
                if (isOldPersistence)
                {
                    #region old field loading
                    // Read without a fallback, so a file lacking Alignment drops into the catch
                    // and loads nothing.
                    this.Alignment = info.GetSingle("Alignment");
                    if (info.MemberCount > 1)
                        this.SensorHeight = get<int>(info, "SensorHeight", 0);
                    if (info.MemberCount > 2)
                        this.AntennaType = get(info, "AntennaType", SensorBeamTypes.Beam4545);
                    // Example: with a MemberCount of 4, the checks for more than 1, 2 and 3 pass
                    // and those for more than 4 and 5 fail. SensorHeightF and CalcBeam3D then keep
                    // their defaults.
                    if (info.MemberCount > 3)
                        this.Elevation = get<float>(info, "Elevation", 0f);
                    // The fallback is the SensorHeight set just above, so this line must stay
                    // after it. For example, a loaded height of 5 gives a fallback of 5.0.
                    if (info.MemberCount > 4)
                        this.SensorHeightF = get(info, "SensorHeightF", (float)SensorHeight);
                    if (info.MemberCount > 5)
                        this.CalcBeam3D = get(info, "CalcBeam3D", false);
                    #endregion
                }
            }
            catch
            {
            }
            
        }
        #endregion
        /// <summary>
        /// Writes every property by name, including the BeamOnPlane values the old-format loader
        /// never reads back.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base entries are added first, before this class's named values.
            base.GetObjectData(info, context);
            info.AddValue("Alignment", Alignment);           
            info.AddValue("SensorHeight", SensorHeight);
            info.AddValue("AntennaType", AntennaType);
            info.AddValue("Elevation", Elevation);
            info.AddValue("SensorHeightF", SensorHeightF);
            info.AddValue("CalcBeam3D", CalcBeam3D);
            
            info.AddValue("BeamOnPlaneAlpha", BeamOnPlaneAlpha);
            info.AddValue("BeamOnPlaneDrawContours", BeamOnPlaneDrawContours);
            info.AddValue("BeamOnPlaneDrawMode", BeamOnPlaneDrawMode);
        }
    }
}
