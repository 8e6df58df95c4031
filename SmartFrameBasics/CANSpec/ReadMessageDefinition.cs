using System.Collections.Generic;


namespace SmartFrame.Basic.CANSpec
{
    /// <summary>
    /// Plain value type describing one readable message as loaded from the spec; copying it copies
    /// the list references, not the lists.
    /// </summary>
    public struct ReadMessageDefinition
    {
        /// <summary>
        /// Message Name
        /// </summary>
        public string MessageName;

        /// <summary>
        /// Message Alias Name
        /// </summary>
        public string MessageAliasName;
        /// <summary>
        /// Possible IDs
        /// </summary>
        public List<uint> PossibleIDs;

        /// <summary>
        /// Data Format
        /// </summary>
        public short DataFormat;

        /// <summary>
        /// Type
        /// </summary>
        public short ObjectType;

        /// <summary>
        /// Use Message as Trigger
        /// </summary>
        public bool UseAsTrigger;

        /// <summary>
        /// ListNbItems
        /// </summary>
        public short ListNbItems { get; set; }

        /// <summary>
        /// List Data Offset
        /// </summary>
        public short ListDataOffset { get; set; }

        /// <summary>
        /// List Data Shift
        /// </summary>
        public short ListDataShift { get; set; }

        /// <summary>
        /// PortID Tx
        /// </summary>
        public int PortID { get; set; }

        /// <summary>
        /// PortIdx
        /// </summary>
        public short PortIdx { get; set; }

        /// <summary>
        /// Message Nr
        /// </summary>
        public int MessageNr { get; set; }

        /// <summary>
        /// Decoding rules for each signal carried by this message.
        /// </summary>
        public List<ReadSignalDefinition> SignalList;
        /// <summary>
        /// Returns the name only, so debugger views and lists show which message this is.
        /// </summary>
        public override string ToString()
        {
            return this.MessageName;
        }
    }
}
