namespace SmartFrame.Basic.CANSpecUtils.RESTInterface
{
    /// <summary>
    /// Enum for restInterface protocol versions with additional features/parameter sections
    /// </summary>
    public static class VersionedFeatures
    {
        /// <summary>
        /// Initial REST interface Version
        /// </summary>
        public const int MinVersionComHub = 100;            // V100
    }
}
