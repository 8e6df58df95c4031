/*
 * Holds one negative response and converts it to and from its three-byte form: service ID, refused
 * request ID and response code.
 */
using SmartFrame.Basic.Properties;

namespace SmartFrame.Basic.Protocol.UDS
{
    /// <summary>
    /// Negative response: 0x7F, the ID of the refused request, then the response code.
    /// </summary>
    public class NegativeResponse : UDSServiceBaseResponse, INegativeResponse
    {
        public override ServiceIDs ServiceID => ServiceIDs.NegativeResponse;

        public ServiceIDs RequestID { get; set; }

        public NegativeResponseCodes ResponseCode { get; set; }

        public override byte[] GetData()
        {
            return new byte[] { (byte)ServiceID, (byte)RequestID, (byte)ResponseCode };
        }

        public override void SetData(byte[] source)
        {
            Helper.CheckSourceData(source, 3, true, this.ServiceID);
            RequestID = (ServiceIDs)source[1];
            // The bytes are cast to the enums without checking, so a code without a named member
            // keeps its numeric value.
            ResponseCode = (NegativeResponseCodes)source[2];
        }

        public override string ToString()
        {
            return string.Format(Resources.str_NegativeResponseInfo, string.Format("{0} - {1}", RequestID, ResponseCode));
        }
    }
}
