namespace SmartFrame.Basic.Protocol.UDS
{
    /// <summary>
    /// 0x14 - ClearDiagnosticInformation.
    /// </summary>
    public class ClearDiagnosticInformation : UDSServiceBaseRequest
            , IClearDiagnosticInformation
    {
        /// <summary>
        /// Gets the service ID.
        /// </summary>
        /// <value>The service ID.</value>
        public override ServiceIDs ServiceID => ServiceIDs.ClearDiagnosticInformation;

        /// <summary>
        /// Gets or sets the group of DTC high byte.
        /// </summary>
        /// <value>The group of DTC high byte.</value>
        public byte GroupOfDTCHighByte { get; set; }

        /// <summary>
        /// Gets or sets the group of DTC middle byte.
        /// </summary>
        /// <value>The group of DTC middle byte.</value>
        public byte GroupOfDTCMiddleByte { get; set; }

        /// <summary>
        /// Gets or sets the group of DTC low byte.
        /// </summary>
        /// <value>The group of DTC low byte.</value>
        public byte GroupOfDTCLowByte { get; set; }

        /// <summary>
        /// Creates the payload of the request and returns it.
        /// </summary>
        /// <returns>The request payload.</returns>
        public override byte[] GetData()
        {
            // Always four bytes: SID, then the three-byte DTC group, high byte first.
            return new byte[] { (byte)ServiceID, GroupOfDTCHighByte, GroupOfDTCMiddleByte, GroupOfDTCLowByte };
        }

        /// <summary>
        /// Sets the data of the request message from a UDS request message payload.
        /// </summary>
        /// <param name="source">The request message payload.</param>
        public override void SetData(byte[] source)
        {
            // The request must be exactly four bytes long; unlike the other services it allows no
            // trailing data.
            Helper.CheckSourceData(source, 4, true, this.ServiceID);
            GroupOfDTCHighByte = source[1];
            GroupOfDTCMiddleByte = source[2];
            GroupOfDTCLowByte = source[3];
        }

    }
}
