namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// TISF constants the simulation page names.
    /// </summary>
    public static class MinTISFConstants
    {
        /// <summary>
        /// Virtual object classes (version 2 of SensorObjectClassMapping): bit n of a used-class
        /// mask stands for class n.
        /// </summary>
        public enum ObjectClass
        {
            Unknown = 0,
            Pedestrian = 1,
            Bicycle = 2,
            Motorbike = 3,
            Car = 4,
            CarTrailer = 5,
            Van = 6,
            SmallTruck = 7,
            LargeTruck = 8,
            LongTruck = 9,
            ArticTruck = 10,
            Bus = 11,
            SUV = 12
        }
    }
}
