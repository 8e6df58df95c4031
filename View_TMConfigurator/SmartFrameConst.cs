namespace SmartFrame.Modules.View.TMConfigurator
{
    /// <summary>
    /// Limits of the class mapping: class IDs are bits of a 16-bit mask (Unit.ValidClassID), sensor
    /// keys bits of an int mask.
    /// </summary>
    public static class SmartFrameConst
    {
        public const int MaxClasses = 16;
        public const int MaxSensors = 32;
    }
}
