/*
 * Stores one gyroscope record: cycle duration, sample count, temperature, filter setting and a
 * nested X/Y/Z value object. MsgNameClass lists the accepted message names for each value. Clone
 * copies the nested object as well, so the clone and the original can be changed independently.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    public class GyroSensorDataClass : ICloneable
    {
        /// <summary>
        /// A Single, while the sample count and filter below are ints.
        /// </summary>
        [Description("CycleDuration")]
        public Single fCycleDuration;
        [Description("NumberOfSamples")]
        public int i32NumberOfSamples;
        /// <summary>
        /// MsgNameClass accepts two names for this value, "Gyro_Temperatur" and "GyroTemperature".
        /// </summary>
        [Description("Temperature")]
        public Single fTemperature;
        [Description("Filter")]
        public int i32Filter;

        /// <summary>
        /// A separate type from the accelerometer's CoordinateClass; it holds only float axis
        /// values and no calibration fields.
        /// </summary>
        public class CoordinateClass
        {
            public Single fXVal;
            public Single fYVal;
            public Single fZVal;

            /// <summary>
            /// All fields are floats, so the memberwise copy is complete.
            /// </summary>
            public CoordinateClass Clone()
            {
                return this.MemberwiseClone() as CoordinateClass;
            }
        }

        [Description("GyroValues")]
        public CoordinateClass cGyroValues = new CoordinateClass();

        public object Clone()
        {
            GyroSensorDataClass _MyClone = this.MemberwiseClone() as GyroSensorDataClass;
            // Replaces the reference copied by MemberwiseClone; without this line both objects
            // would point at the same cGyroValues.
            _MyClone.cGyroValues = this.cGyroValues.Clone();
            return _MyClone;
        }

        /// <summary>
        /// class with all variable names for the msg components
        /// </summary>
        public static class MsgNameClass
        {
            /// <summary>
            /// Cycle_Duration
            /// </summary>
            public static readonly List<string> CycleDuration = new List<string> { "Cycle_Duration", "CycleDuration" };
            /// <summary>
            /// Number_of_Samples
            /// </summary>
            public static readonly List<string> NumberOfSamples = new List<string> { "Number_of_Samples", "NumberOfSamples" };
            /// <summary>
            /// Filter
            /// </summary>
            public static readonly List<string> Filter = new List<string> { "Filter" };
            /// <summary>
            /// Gyro_Temperatur
            /// </summary>
            public static readonly List<string> Temperature = new List<string> { "Gyro_Temperatur", "GyroTemperature" };
            /// <summary>
            /// Gyro_X
            /// </summary>
            public static readonly List<string> GyroX = new List<string> { "Gyro_X" };
            /// <summary>
            /// Gyro_Y
            /// </summary>
            public static readonly List<string> GyroY = new List<string> { "Gyro_Y" };
            /// <summary>
            /// Gyro_Z
            /// </summary>
            public static readonly List<string> GyroZ = new List<string> { "Gyro_Z" };
        }
    }
}
