/*
 * Keeps seven values as serializable settings: a moving-target flag and six floats for position,
 * two borders, speed, level and noise. Each property reads through the base class's GetValue with
 * its own default and writes through SetValue, so the class holds no fields of its own.
 * CompareSettings tests two instances for equality, exactly on the flag and within tolerances on
 * the floats.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;

using SmartFrame.Basic;
using SmartFrame.App.Settings;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    [Serializable()]
    public class RCubeSimSettings : BaseSettingsSerializable, ICompareSettings<RCubeSimSettings, bool>
    {
        [Browsable(false)]
        public bool IsMovingTarget
        {
            get { return GetValue(default(bool)); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public float XPosition
        {
            get { return GetValue<float>(30f); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public float FirstBorder
        {
            // The two borders default to 5 and 100 and are stored independently of each other.
            get { return GetValue<float>(5f); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public float SecondBorder
        {
            get { return GetValue<float>(100f); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public float Speed
        {
            get { return GetValue<float>(5f); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public float Level
        {
            get { return GetValue<float>(30f); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public float Noise
        {
            // The default is negative, unlike the other defaults in this class.
            get { return GetValue<float>(-10f); }
            set { SetValue(value); }
        }

        #region Constructors

        public RCubeSimSettings() : base() { }

        /// <summary>
        /// Only forwards the serialized data to the base constructor and adds no handling of its
        /// own.
        /// </summary>
        public RCubeSimSettings(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion Constructors

        #region Compare Interface

        /// <summary>
        /// Floats are compared within a tolerance, because an exact comparison could fail on
        /// rounding noise. The borders allow 0.5 and the other values allow 0.1.
        /// </summary>
        public bool CompareSettings(RCubeSimSettings other)
        {
            // For example, FirstBorder 5.3 against 5.0 differs by 0.3 and still matches, while
            // Speed 5.3 against 5.0 does not. other is read without a null check, so it must not
            // be null.
            return (IsMovingTarget == other.IsMovingTarget)
                   && CalcUtil.isEqual(XPosition, other.XPosition, 0.1)
                   && CalcUtil.isEqual(FirstBorder, other.FirstBorder, 0.5)
                   && CalcUtil.isEqual(SecondBorder, other.SecondBorder, 0.5)
                   && CalcUtil.isEqual(Speed, other.Speed, 0.1)
                   && CalcUtil.isEqual(Level, other.Level, 0.1)
                   && CalcUtil.isEqual(Noise, other.Noise, 0.1);
        }

        #endregion Compare Interface
    }
}
