namespace SmartFrame.Modules.DataPro.Interpretation
{
    /// <summary>
    /// Status of one task, received in two messages: the first carries the low queue count and
    /// error flag 0, the second the high queue count and error flag 1.
    /// </summary>
    public class GeneralStellarisTaskStatusSingleMessageClass : System.ICloneable
    {
        public uint u32Nof_data_Queue_low = 0;
        public uint u32Nof_data_Queue_high = 0;
        public uint u32Errorflag_0 = 0;
        public uint u32Errorflag_1 = 0;
        public bool bPartMsg01Read = false;
        public bool bPartMsg02Read = false;

        public bool BMsgCompleteReceived
        {
            get { return bPartMsg01Read && bPartMsg02Read; }
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        public GeneralStellarisTaskStatusSingleMessageClass CloneSpecific()
        {
            return (GeneralStellarisTaskStatusSingleMessageClass)Clone();
        }
    }
}
