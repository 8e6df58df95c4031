namespace SmartFrame.Basic.CANSpec
{
    /// <summary>
    /// Value type describing where a signal sits in the frame and how its raw value is scaled.
    /// </summary>
    public struct ReadSignalDefinition
    {
        /// <summary>
        /// Signal Name
        /// </summary>
        public string SignalName;

        /// <summary>
        /// Signal Alias Name
        /// </summary>
        public string SignalAliasName;

        /// <summary>
        /// Signal Type
        /// </summary>
        public SignalType SignalType;

        /// <summary>
        /// Signal Data Type
        /// </summary>
        public DataType DataType;

        /// <summary>
        /// Signal Physical Unit
        /// </summary>
        public DataUnit DataUnit;

        /// <summary>
        /// CAN Ident Bits are used
        /// </summary>
        public bool UseIDBits;

        /// <summary>
        /// CAN Header Bits of first Datansignal are used
        /// </summary>
        public bool UseHeaderBits;

        /// <summary>
        /// Start Byte
        /// </summary>
        public short StartByte;

        /// <summary>
        /// EndByte
        /// </summary>
        public short EndByte;

        /// <summary>
        /// StartBit
        /// </summary>
        public short StartBit;

        /// <summary>
        /// EndBit
        /// </summary>
        public short EndBit;

        /// <summary>
        /// Resolution
        /// </summary>
        public float Resolution;

        /// <summary>
        /// DataCorrection
        /// </summary>
        public float DataCorrection;

        /// <summary>
        /// ListCounterUsage
        /// </summary>
        public ListCounterUsageType ListCounterUsage;

        /// <summary>
        /// Offset
        /// </summary>
        public float Offset;

        /// <summary>
        /// Constant value for a signal whose value is fixed rather than read from the frame.
        /// </summary>
        public long LongConstant;
        public double DoubleConstant;

        /// <summary>
        /// Returns the name only, so lists of signals are readable in the debugger.
        /// </summary>
        public override string ToString()
        {
            return this.SignalName;
        }


    }
}
