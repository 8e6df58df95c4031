namespace SmartFrame.Basic.CANSpecUtils.RRCommand
{
    /// <summary>
    /// Constants defined in the xml description of
    /// PSection 2048 AppTMTrackingRRFSensorServiceX
    /// </summary>
    public static class AppTMTrackingRRFSensorServiceX
    {
        /// <summary>
        /// Section id 2048; Max0 below is a count of waveforms, not a setting index.
        /// </summary>
        public const int Section = 2048;      // 2048 main type or section id

        /// <summary>number of available waveforms</summary>
        public const int Max0 = 8;    // 8

        /// <summary>Configuration data (Fronts with the configured waveform will be used to update tracks)</summary>
        public const int WaveformNumber = 0;    // 0

        /// <summary>Configuration data (Type of Antenna: 24GHz: L1B0R0, 77GHz: L0MRR)</summary>
        public const int AntennaType = 1;    // 1

        /// <summary>Configuration data (Activation of elevation measurements for some Fronts with the configured waveform will be skipped here for speed measurments)</summary>
        public const int UseElevationMeas = 2;    // 2
    }
}
