namespace SmartFrame.Modules.DataPro.Interpretation
{
    /// <summary>Defines the indices that identify an element in the UDT array</summary>
    public struct UpdatedUDTIndices
    {
        /// <summary>The FMCW sweep number (starting at 0)</summary>
        public int ObjectNumber;

        /// <summary>The chip (IF&RF-Chip) a target was calculated from (0, 1, ...)</summary>
        public int Chip;

        /// <summary>The target number (for each IF&RF Chip, starting at 0)</summary>
        public int Target;

        /// <summary>The measuring frequency (0..1023)</summary>
        public int Freq;

        /// <summary>The channel a target was calculated for (0..3)</summary>
        public int Channel;

        /// <summary>The antenna index</summary>
        /// <remarks>Linear antenna array, 0= antenna left</remarks>
        public int Antenna;

        /// <summary>   Index of the message site for UpdatedUDT data to be written from.</summary>
        public int Message;

        /// <summary>   Byte offset of the site of the message for UpdatedUDT data to be written from.</summary>
        public int MessageOffset;
    }
}
