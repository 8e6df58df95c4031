namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// Return codes of the processing library's data exchange calls.
    /// </summary>
    public static class BlockConstants
    {
        public enum BLOCK_ERROR
        {
            BLOCK_ERR_NONE = 0
        }
    }
}
