/*
 * Holds the parameters of a target simulation as serializable settings: lane count and targets per
 * lane, a start index for positive speed, a port index, lane offset, width and length, speeds,
 * power, RCS, four variances, noise and a flags word. Each property reads through GetValue with
 * its own default and writes through SetValue, so the class keeps no fields of its own.
 * CompareSettings compares every one of these values, exactly for integers and within per-value
 * tolerances for floats.
 */
using System;

using System.Runtime.Serialization;
using System.ComponentModel;

using SmartFrame.App.Settings;
using SmartFrame.Basic;
using SmartFrame.Generic.TypeConverters;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    [Serializable()]
    public class TargetSimSettings : BaseSettingsSerializable, ICompareSettings<TargetSimSettings, bool>
    {
        [Browsable(false)]
        public UInt16 NofLanes
        {
            // Defaults are 5 lanes and 6 targets per lane. Both are unsigned 16-bit, so a negative
            // count cannot be stored.
            get { return GetValue<UInt16>(5); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public UInt16 NofTargetsPerLane
        {
            get { return GetValue<UInt16>(6); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Defaults to 3. With six targets per lane, targets from this index on are assumed to get
        /// positive speed.
        /// </summary>
        [Browsable(false)]
        public UInt16 MinIndexOfPositiveSpeed
        {
            get { return GetValue<UInt16>(3); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public UInt16 TargetListPortIdx
        {
            // TargetListPortIdx falls back to zero when never set and must match exactly in
            // CompareSettings.
            get { return GetValue(default(UInt16)); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public float FirstLaneOffset
        {
            // The lane geometry defaults to an offset of 15, a width of 2.5 and a length of 120.
            // CompareSettings allows differences of 0.5, 0.1 and 1.0 on these three.
            get { return GetValue<float>(15f); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public float LaneWidth
        {
            get { return GetValue<float>(2.5f); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public float LaneLength
        {
            get { return GetValue<float>(120f); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public float SpeedOuterLanes
        {
            // SpeedOuterLanes defaults to 10 and SpeedDeltaPerLane to 6. No value in this class is
            // computed from them.
            get { return GetValue<float>(10f); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public float SpeedDeltaPerLane
        {
            get { return GetValue<float>(6f); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public float Noise
        {
            // Noise and VarSpeed default to zero, unlike the other simulation values.
            get { return GetValue(default(float)); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public float Power
        {
            get { return GetValue<float>(30f); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public float RCS
        {
            // RCS defaults to 10 and is compared within 0.001, far tighter than Power's 0.1, so 10
            // against 10.01 already counts as different.
            get { return GetValue<float>(10f); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public float VarAzimuthAngle
        {
            // The angle variances default to 0.0005 and VarRange to 0.01. With a tolerance of
            // 0.000001, moving VarAzimuthAngle from 0.0005 to 0.0006 makes two settings unequal.
            get { return GetValue<float>(0.0005f); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public float VarElevationAngle
        {
            get { return GetValue<float>(0.0005f); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public float VarRange
        {
            get { return GetValue<float>(0.01f); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public float VarSpeed
        {
            // VarSpeed has the looser 0.01 tolerance, unlike the other three variances.
            get { return GetValue(default(float)); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Shown in hex through the type converter. The stored value is a plain UInt32.
        /// </summary>
        [Browsable(false)]
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        public UInt32 TargetFlags
        {
            get { return GetValue(default(UInt32)); }
            set { SetValue(value); }
        }

        #region Constructors

        public TargetSimSettings() : base() { }
        /// <summary>
        /// Only forwards the serialized data to the base constructor.
        /// </summary>
        public TargetSimSettings(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion Constructors
        #region Compare Interface

        /// <summary>
        /// Integer counts, the port index and the flags must match exactly. Floats match within
        /// tolerances scaled to their size, so the 0.0005 and 0.01 variances use 0.000001, and
        /// LaneLength uses 1.0.
        /// </summary>
        public bool CompareSettings(TargetSimSettings other)
        {
            // The exact integer checks come first, and && stops at the first mismatch, so the
            // float comparisons run only when all integers agree. For example, LaneLength 120.8
            // against 120 still matches. other must not be null.
            return (NofLanes == other.NofLanes)
                   && (NofTargetsPerLane == other.NofTargetsPerLane)
                   && (MinIndexOfPositiveSpeed == other.MinIndexOfPositiveSpeed)
                   && (TargetListPortIdx == other.TargetListPortIdx)
                   && (TargetFlags == other.TargetFlags)
                   && CalcUtil.isEqual(FirstLaneOffset, other.FirstLaneOffset, 0.5)
                   && CalcUtil.isEqual(LaneWidth, other.LaneWidth, 0.1)
                   && CalcUtil.isEqual(LaneLength, other.LaneLength, 1.0)
                   && CalcUtil.isEqual(SpeedOuterLanes, other.SpeedOuterLanes, 0.1)
                   && CalcUtil.isEqual(SpeedDeltaPerLane, other.SpeedDeltaPerLane, 0.1)
                   && CalcUtil.isEqual(Power, other.Power, 0.1)
                   && CalcUtil.isEqual(RCS, other.RCS, 0.001)
                   && CalcUtil.isEqual(VarAzimuthAngle, other.VarAzimuthAngle, 0.000001)
                   && CalcUtil.isEqual(VarElevationAngle, other.VarElevationAngle, 0.000001)
                   && CalcUtil.isEqual(VarRange, other.VarRange, 0.000001)
                   && CalcUtil.isEqual(VarSpeed, other.VarSpeed, 0.01)
                   && CalcUtil.isEqual(Noise, other.Noise, 0.1);
        }

        #endregion Compare Interface
    }
}
