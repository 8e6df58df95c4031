/*
 * Holds a device's originally read values: a sensor variant and a TMIB variant share an attempt
 * counter and a fixed threshold, and each value starts as a DefinedValue built from 0.
 */
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;

//NOTE: needs to be public to be acessible in the modal dialog
namespace SmartFrame.Modules.View.TMEMConfigurator
{
    public abstract class OriginalDeviceValues
    {
        /// <summary>
        /// Static, so one value of 3 is shared by every sensor and TMIB instance.
        /// </summary>
        public static readonly int AttemptsThreashold = 3;

        public int Attempts { get; set; } = 0;

        /// <summary>
        /// Protected, so only derived classes can call it.
        /// </summary>
        protected OriginalDeviceValues() { }
    }

    public class OriginalSensorValues : OriginalDeviceValues
    {
        public DefinedValue<int> WPS { get; set; } = new DefinedValue<int>(0);

        public DefinedValue<int> TrackingActive { get; set; } = new DefinedValue<int>(0);

        public DefinedValue<int> CoProStatus { get; set; } = new DefinedValue<int>(0);
    }

    public class OriginalTMIBValues : OriginalDeviceValues
    {
        public DefinedValue<int> SensorOutput { get; set; } = new DefinedValue<int>(0);

        public DefinedValue<int> SensorCount { get; set; } = new DefinedValue<int>(0);
    }
}
