/*
 * Holds the latest known state of one sensor: its identity, orientation angles, calibration buffer
 * and fit data, and a coprocessor status word whose bits are decoded into calibration flags.
 * updateTick stamps the time of the last update, which the WPF panel checks against the
 * communication threshold. ToString builds the translated display name that HMIName exposes.
 */
using System;
using SmartFrame.App.Properties;

namespace SmartFrame.Modules.View.Sensor3DPosition
{
    public class Sensor3DPosition
    {
        public int Key { get; set; }
        public int Bus { get; set; }
        public int SensorID { get; set; }
        /// <summary>
        /// The offset is added to the sensor ID, e.g. SensorID 3 gives 3 + 0x34 = 0x37; the default
        /// SensorID of -1 gives 0x33.
        /// </summary>
        public int CoProcessorID { get { return SensorID + CONSTS.CANIDENT_COPROCESSORID; } }
        public String HMIName { get { return this.ToString(); } }

        public int BufferCount { get; set; }
        public float FitError { get; set; }
        public float Yaw { get; set; }
        public float Pitch { get; set; }
        public float Roll { get; set; }

        public int NumberOfCalibrationAttempts { get; set; }
        public int CoProcessorStatusFlags { get; set; }
        public bool HasStellaris
        {
            // Any nonzero status word counts, so a sensor whose flags were never set reports
            // false.
            get { return this.CoProcessorStatusFlags != 0; }
        }
        /// <summary>
        /// Each flag needs its own bit set, e.g. flags 0x6000 mean magnetometer and ACC calibrated
        /// but gyro not.
        /// </summary>
        public bool IsCompassCalibrated { get { return (this.CoProcessorStatusFlags & CONSTS.SYSTEM_STATUS_MAG_CALIBRATED) == CONSTS.SYSTEM_STATUS_MAG_CALIBRATED; } }
        public bool IsACCCalibrated { get { return (this.CoProcessorStatusFlags & CONSTS.SYSTEM_STATUS_ACC_CALIBRATED) == CONSTS.SYSTEM_STATUS_ACC_CALIBRATED; } }
        public bool IsGyroCalibrated { get { return (this.CoProcessorStatusFlags & CONSTS.SYSTEM_STATUS_GYRO_CALIBRATED) == CONSTS.SYSTEM_STATUS_GYRO_CALIBRATED; } }


        public Sensor3DPosition()
        {
            SensorID = -1;
        }

        public void updateTick()
        {
            LastTick = Environment.TickCount;
        }

        /// <summary>
        /// Int32.MinValue stays here until updateTick is first called.
        /// </summary>
        public Int32 LastTick { get; set; } = Int32.MinValue;

        public override string ToString()
        {
            return Brand.Translate(CONSTS.DEFAULT_NAME + Key.ToString());
        }
    }
}
