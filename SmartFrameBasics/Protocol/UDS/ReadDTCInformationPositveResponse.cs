using System;

namespace SmartFrame.Basic.Protocol.UDS
{
    /// <summary>
    /// Positive response for 0x19 - ReadDTCInformation.
    /// </summary>
    public class ReadDTCInformationPositveResponse : UDSServiceBaseResponse
            , IReadDTCInformationPositiveReponse
    {
        /// <summary>
        /// Gets the service ID.
        /// </summary>
        /// <value>The service ID.</value>
        public override ServiceIDs ServiceID => ServiceIDs.ReadDTCInformationPositiveResponse;

        /// <summary>
        /// Gets or sets the report type of diagnostic trouble codes (DTCs) reporting.
        /// This parameter is used by the request message to specify the subfunction of the ReadDTCInformation.
        /// </summary>
        /// <value>The report type.</value>
        public ReportType ReportType { get; set; }

        /// <summary>
        /// Gets or sets the DTC data required by different ReportType. 
        /// The DTC information is defined in each ReportType request/response message.
        /// </summary>
        /// <value>The DTC data.</value>
        /// <remarks>
        /// DTC status mask byte : Bit 7 1 = warningIndicatorRequestedState
        /// 1 = SNA(e) active
        /// Bit 6 1 = ‘current DTC’ state active
        /// 1 = SNA(f) active
        /// Bit 5 1 =  ‘pending DTC’ state
        /// 1 = SNA(g) active
        /// Bit 4 1 = ‘bit 4’: 1 = SNA(f) active
        /// 1 = SNA(g) active
        /// Bit 3 1 = ‘bit 3’: ‘confirmed DTC’ state active
        /// 1 = SNA(g) active
        /// Bit 2 1 =  ‘freeze frame’ state
        /// 1 = SNA(g) active
        /// Bit 1 1 = ‘test not completed since last clear’ active
        /// 1 = SNA(g) active
        /// Bit 0 1 = ‘test failed since last clear’ active
        /// 1 = SNA(g) active
        /// fault detection counter: positive value indicates preconfirmed dtc
        /// FFh means preconfirmed dtc
        /// 01 to FEh increments up to the preconfirmed dtc confirmation threshold
        /// 0xFF for DTC Mask.
        /// </remarks>
        public byte[] DTCData { get; set; }

        /// <summary>
        /// Creates the payload of the request and returns it.
        /// </summary>
        /// <returns>The request payload.</returns>
        public override byte[] GetData()
        {
            // Same layout as the request: the response SID, the report type, then DTCData
            // verbatim.
            byte[] payload = new byte[2 + (DTCData?.Length ?? 0)];
            payload[0] = (byte)ServiceID;
            payload[1] = (byte)ReportType;

            if (DTCData != null && DTCData.Length > 0)
            {
                Buffer.BlockCopy(DTCData, 0, payload, 2, DTCData.Length);
            }

            return payload;
        }

        /// <summary>
        /// Sets the data of the request message from a UDS request message payload.
        /// </summary>
        /// <param name="source">The request message payload.</param>
        public override void SetData(byte[] source)
        {
            Helper.CheckSourceData(source, 2, false, this.ServiceID);

            ReportType = (ReportType)source[1];

            // A two-byte response leaves any previous DTCData in place.
            if (source.Length > 2)
            {
                int iLen = source.Length - 2;
                DTCData = new byte[iLen];
                Buffer.BlockCopy(source, 2, this.DTCData, 0, iLen);
            }
        }
    }
}
