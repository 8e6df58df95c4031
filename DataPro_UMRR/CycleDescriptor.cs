namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// In a recording each cycle starts with a UInt32 selector and ends with a UInt32 cycle size
    /// (selector, blocks and this field), which lets a reader step back from cycle to cycle.
    /// </summary>
    public static class CycleDescriptor
    {
        public const int SizeOf = 4;
    }
}
