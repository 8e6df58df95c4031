/*
 * Stores one accelerometer record: a temperature and a nested object with X, Y and Z float values
 * and integer calibration fields. Clone also copies that nested object. MsgNameClass gives the
 * list of message names each value may appear under.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    public class AccSensorDataClass : ICloneable
    {
        [Description("Temperature")]
        public Single fTemperature;

        /// <summary>
        /// Every field is a value type, so its MemberwiseClone yields a fully separate copy.
        /// </summary>
        public class CoordinateClass
        {
            public Single fXVal;
            public Single fYVal;
            public Single fZVal;

            public int i32CalibX;
            public int i32CalibY;
            public int i32CalibZ;

            public CoordinateClass Clone()
            {
                return this.MemberwiseClone() as CoordinateClass;
            }
        }

        [Description("AccSensorData")]
        public CoordinateClass cAccValues = new CoordinateClass();

        public object Clone()
        {
            AccSensorDataClass _MyClone = this.MemberwiseClone() as AccSensorDataClass;
            // Without this line the clone would share the coordinate object with the original, and
            // changing an axis on one would change it on the other.
            _MyClone.cAccValues = this.cAccValues.Clone();
            return _MyClone;
        }

        /// <summary>
        /// class with all variable names for the msg components
        /// </summary>
        public static class MsgNameClass
        {
            /// <summary>
            /// ACC_Temperatur
            /// </summary>
            public static readonly List<string> Temperature = new List<string> { "ACC_Temperatur", "Temperature" };
            /// <summary>
            /// ACC_X
            /// </summary>
            public static readonly List<string> AccX = new List<string> { "ACC_X" };
            /// <summary>
            /// ACC_Y
            /// </summary>
            public static readonly List<string> AccY = new List<string> { "ACC_Y" };
            /// <summary>
            /// ACC_Z
            /// </summary>
            public static readonly List<string> AccZ = new List<string> { "ACC_Z" };


            /// <summary>
            /// Each calibrated axis has a single accepted name, while Temperature accepts two.
            /// </summary>
            public static readonly List<string> XCalib = new List<string> { "x_calibrated" };
            public static readonly List<string> YCalib = new List<string> { "y_calibrated" };
            public static readonly List<string> ZCalib = new List<string> { "z_calibrated" };
        }
    }
}
