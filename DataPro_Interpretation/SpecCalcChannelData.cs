namespace SmartFrame.Modules.DataPro.Interpretation
{
    /// <summary>
    ///   Wrapper for calculated phase and amplitude values.
    /// </summary>
    public struct SpecCalcChannelData
    {
        /// <summary>
        /// Each field holds one calculated value for the channel pair in its name.
        /// </summary>
        public float AmpCh0Ch1;

        public float AmpCh2Ch3;

        public float PhaCh0Ch1;
        public float PhaCh2Ch3;
        public float PhaCh2Ch0;
        public float PhaCh3Ch1;
    }
}
