/*
 * Builds and parses the bytes of the RequestTransferExit request and of its positive response,
 * which share one layout: the service ID byte, then a parameter record of any length. GetData
 * writes a null record as no bytes, so an unset record gives a one-byte message. SetData copies
 * everything after the first byte into a new array, so after parsing the record is never null but
 * may be empty.
 */
using System;

namespace SmartFrame.Basic.Protocol.UDS
{
    /// <summary>
    /// 0x37 - RequestTransferExit: service ID, then an optional parameter record.
    /// </summary>
    public class RequestTransferExit : UDSServiceBaseRequest, IRequestTransferExit
    {
        public override ServiceIDs ServiceID => ServiceIDs.RequestTransferExit;

        public byte[] TransferRequestParameterRecord { get; set; }

        public override byte[] GetData()
        {
            // A null record is sent as nothing: with no record set, the result is just { ServiceID
            // }.
            var record = TransferRequestParameterRecord ?? new byte[0];
            var data = new byte[1 + record.Length];
            data[0] = (byte)ServiceID;
            Buffer.BlockCopy(record, 0, data, 1, record.Length);
            return data;
        }

        public override void SetData(byte[] source)
        {
            Helper.CheckSourceData(source, 1, false, ServiceID);

            // Every byte after the service ID belongs to the record; a 4-byte source gives a
            // 3-byte record, and a 1-byte source gives an empty one.
            TransferRequestParameterRecord = new byte[source.Length - 1];
            Buffer.BlockCopy(source, 1, TransferRequestParameterRecord, 0, TransferRequestParameterRecord.Length);
        }
    }

    /// <summary>
    /// Positive response to 0x37: service ID, then an optional parameter record.
    /// </summary>
    public class RequestTransferExitPositiveResponse : UDSServiceBaseResponse, IRequestTransferExitPositiveResponse
    {
        public override ServiceIDs ServiceID => ServiceIDs.RequestTransferExitPositiveResponse;

        public byte[] TransferResponseParameterRecord { get; set; }

        public override byte[] GetData()
        {
            // As in the request, a null record adds no bytes after the service ID.
            var record = TransferResponseParameterRecord ?? new byte[0];
            var data = new byte[1 + record.Length];
            data[0] = (byte)ServiceID;
            Buffer.BlockCopy(record, 0, data, 1, record.Length);
            return data;
        }

        public override void SetData(byte[] source)
        {
            Helper.CheckSourceData(source, 1, false, ServiceID);

            // The response record is taken the same way, so a 3-byte source yields a 2-byte
            // record.
            TransferResponseParameterRecord = new byte[source.Length - 1];
            Buffer.BlockCopy(source, 1, TransferResponseParameterRecord, 0, TransferResponseParameterRecord.Length);
        }
    }
}
