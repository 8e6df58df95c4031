namespace SmartFrame.Generics.Manager
{
    /// <summary>
    /// Compression names offered for multichannel recording.
    /// </summary>
    public static class CompressionMethods
    {
        public const string H264 = "H264";
    }
}
