/*
 * Holds angle-correction settings and four RF serial ID parts as untyped object fields, plus a
 * list of short angle values. Clone gives the copy an angle list of its own.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;


namespace SmartFrame.Modules.DataPro.Interpretation
{
    public class ACCC : ICloneable
    {
        [Description("AngleCorrectionTable")]
        public object i16_angle_correction_table;
        [Description("AngleMaxIndex")]
        public object i16_angle_max_index;
        [Description("AngleStepWidth")]
        public object i16_angle_step_width;
        [Description("AngleZeroIndex")]
        public object i16_angle_zero_index;
        [Description("AngleMin")]
        public object i16_angle_min;
        [Description("AngleMax")]
        public object i16_angle_max;
        [Description("AngleOffset")]
        public object i16_angle_offset;
        [Description("NrOfObjects")]
        public object Nof_Obj;
        [Description("RFSerialID0")]
        public object u16_rf_serial_id_0;
        [Description("RFSerialID1")]
        public object u16_rf_serial_id_1;
        [Description("RFSerialID2")]
        public object u16_rf_serial_id_2;
        [Description("RFSerialID3")]
        public object u16_rf_serial_id_3;

        /// <summary>
        /// Starts empty, so a new instance has no angles until a caller adds them. Clone iterates
        /// this list, so setting it to null would make Clone throw.
        /// </summary>
        public List<short> Angles = new List<short>();

        public object Clone()
        {
            ACCC _MyClone     = this.MemberwiseClone() as ACCC;

            // MemberwiseClone copied only the reference to Angles, so the clone gets a fresh list
            // filled value by value. The object fields stay shared references.
            _MyClone.Angles = new List<short>();
            foreach (short _Value in this.Angles)
            {
                _MyClone.Angles.Add(_Value);
            }
            return _MyClone;
        }
    }
}
