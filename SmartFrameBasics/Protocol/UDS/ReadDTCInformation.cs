using System;

namespace SmartFrame.Basic.Protocol.UDS
{
    /// <summary>
    /// 0x19 - ReadDTCInformation.
    /// </summary>
    /// <remarks>
    /// This service shall allow a client to read the number or list of DTCs that match an out 
    /// of a list of user defined status mask in the server(s).The service shall provide the capability to read all 
    /// logged DTCs and their statuses, read only those logged DTCs that match a specified status mask, to read the 
    ///number of DTCs, and to retrieve DTC snapshot data if available.
    /// </remarks>
    public class ReadDTCInformation : UDSServiceBaseRequest
            , IReadDTCInformation
    {
        /// <summary>
        /// Gets the service ID.
        /// </summary>
        /// <value>The service ID.</value>
        public override ServiceIDs ServiceID => ServiceIDs.ReadDTCInformation;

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
            // The payload is the SID, the report type byte, then DTCData verbatim; with null or
            // empty DTCData it is exactly two bytes.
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
            // At least two bytes are required, the SID and the report type.
            Helper.CheckSourceData(source, 2, false, this.ServiceID);

            ReportType = (ReportType) source[1];

            // If only two bytes arrive, DTCData is left unchanged rather than cleared, so a reused
            // instance keeps its previous DTC data.
            if (source.Length > 2)
            {
                int iLen = source.Length - 2;
                DTCData = new byte[iLen];
                Buffer.BlockCopy(source, 2, this.DTCData, 0, iLen);
            }

        }

        /// <summary>
        /// Sets the data to send to the server from a SmartFrame command.
        /// </summary>
        /// <param name="sfRequest">The request from SmartFrame.</param>
        public override void SetData(ISFCommandUDSRequest sfRequest)
        {
            base.SetData(sfRequest);
            // Only a SFCommandUDSRequestReadDTCInformation supplies a report type and DTC data;
            // any other request type leaves them unchanged.
            var rdbi = sfRequest as SFCommandUDSRequestReadDTCInformation;
            if (rdbi != null)
            {
                ReportType = rdbi.ReportType;
                DTCData = rdbi.DTCData;
            }
        }
    }
}
