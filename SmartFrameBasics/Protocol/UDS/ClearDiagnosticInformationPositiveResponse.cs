namespace SmartFrame.Basic.Protocol.UDS
{
    /// <summary>
    /// Positive response for 0x14 - ClearDiagnosticInformation.
    /// </summary>
    public class ClearDiagnosticInformationPositiveResponse : UDSServiceBaseResponse
            , IClearDiagnosticInformationPositiveResponse
    {
        /// <summary>
        /// Gets the service ID.
        /// </summary>
        /// <value>The service ID.</value>
        public override ServiceIDs ServiceID => ServiceIDs.ClearDiagnosticInformationPositiveResponse;

        /// <summary>
        /// Creates the payload of the request and returns it.
        /// </summary>
        /// <returns>The request payload.</returns>
        public override byte[] GetData()
        {
            // The positive response carries only the response SID.
            return new byte[] { (byte)ServiceID };
        }

        /// <summary>
        /// Sets the data of the request message from a UDS request message payload.
        /// </summary>
        /// <param name="source">The request message payload.</param>
        public override void SetData(byte[] source)
        {
            // The response must be exactly one byte long, consisting of the SID alone.
            Helper.CheckSourceData(source, 1, true, this.ServiceID);
        }
    }
}
