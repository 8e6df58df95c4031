/*
 * Holds one compass record: yaw, pitch, roll and tilt angles, field strength, temperature, a fit
 * error and a buffer count. MsgNameClass gives the accepted message name for each value. Clone is
 * a plain memberwise copy, which is complete because every field is a float or an int.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    public class CompassDataClass : ICloneable
    {
        /// <summary>
        /// Each Description string here is the same text as the one name MsgNameClass lists for the
        /// matching value.
        /// </summary>
        [Description("Yaw")]
        public Single fYaw;
        [Description("Pitch")]
        public Single fPitch;
        [Description("Roll")]
        public Single fRoll;
        [Description("Tilt")]
        public Single fTilt;
        /// <summary>
        /// A single value, not split into X, Y and Z axes like the accelerometer and gyro records.
        /// </summary>
        [Description("GeomagneticField")]
        public Single fGeomagneticField;
        [Description("Temperature")]
        public Single fTemperature;
        [Description("FitError")]
        public Single fFitError;
        /// <summary>
        /// The only integer field; every other field is Single.
        /// </summary>
        [Description("BufferCount")]
        public int i32BufferCount;

        /// <summary>
        /// There are no reference-type fields, so unlike the classes with nested coordinates,
        /// nothing has to be copied by hand.
        /// </summary>
        public object Clone()
        {
            CompassDataClass _MyClone = this.MemberwiseClone() as CompassDataClass;
            return _MyClone;
        }

        /// <summary>
        /// class with all variable names for the msg components
        /// </summary>
        public static class MsgNameClass
        {
            /// <summary>
            /// Temperature
            /// </summary>
            public static readonly List<string> Temperature = new List<string> { "Temperature" };
            /// <summary>
            /// BufferCount
            /// </summary>
            public static readonly List<string> BufferCount = new List<string> { "BufferCount" };
            /// <summary>
            /// Yaw
            /// </summary>
            public static readonly List<string> Yaw = new List<string> { "Yaw" };
            /// <summary>
            /// Pitch
            /// </summary>
            public static readonly List<string> Pitch = new List<string> { "Pitch" };
            /// <summary>
            /// Roll
            /// </summary>
            public static readonly List<string> Roll = new List<string> { "Roll" };
            /// <summary>
            /// Tilt
            /// </summary>
            public static readonly List<string> Tilt = new List<string> { "Tilt" };
            /// <summary>
            /// GeomagneticField
            /// </summary>
            public static readonly List<string> GeomagneticField = new List<string> { "GeomagneticField" };
            /// <summary>
            /// FitError
            /// </summary>
            public static readonly List<string> FitError = new List<string> { "FitError" };
        }
    }
}
