namespace SmartFrame.Modules.View.TargetDraw
{
    /// <summary>
    /// Bounds of the usage type of a sensor channel (SensorDrawingSettings.UsageType, the CAN
    /// specification's UsageType): from Intern on a channel carries no sensor of its own.
    /// </summary>
    public static class SensorUsageTypes
    {
        public const int Invalid = (int)SmartFrame.Basic.CANSpec.UsageType.Intern;
    }
}
