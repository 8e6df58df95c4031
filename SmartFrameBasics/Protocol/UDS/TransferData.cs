/*
 * Builds and parses the bytes of the TransferData request and of its positive response, both laid
 * out as service ID, block sequence counter and a record of any length. GetData treats a null
 * record as empty, so the shortest message is two bytes. SetData takes byte 1 as the counter and
 * copies the rest into a new array, which is never null after parsing. ToString on the request
 * reports the counter and record size.
 */
using System;

namespace SmartFrame.Basic.Protocol.UDS
{
    /// <summary>
    /// 0x36 - TransferData: service ID, blockSequenceCounter, then the data of the block.
    /// </summary>
    public class TransferData : UDSServiceBaseRequest, ITransferData
    {
        public override ServiceIDs ServiceID => ServiceIDs.TransferData;

        public byte BlockSequenceCounter { get; set; }

        public byte[] TransferRequestParameterRecord { get; set; }

        public override byte[] GetData()
        {
            // With no record set, the message is just { ServiceID, BlockSequenceCounter }.
            var record = TransferRequestParameterRecord ?? new byte[0];
            var data = new byte[2 + record.Length];
            data[0] = (byte)ServiceID;
            data[1] = BlockSequenceCounter;
            Buffer.BlockCopy(record, 0, data, 2, record.Length);
            return data;
        }

        public override void SetData(byte[] source)
        {
            // The checked length of 2 covers the service ID and the counter, both read before the
            // record.
            Helper.CheckSourceData(source, 2, false, ServiceID);

            BlockSequenceCounter = source[1];
            // The record is whatever follows the counter: a 10-byte source gives an 8-byte record.
            TransferRequestParameterRecord = new byte[source.Length - 2];
            Buffer.BlockCopy(source, 2, TransferRequestParameterRecord, 0, TransferRequestParameterRecord.Length);
        }

        public override string ToString()
        {
            // A null record is reported as 0 bytes, so ToString works on a request that was never
            // filled.
            return string.Format("SID: 0x{0:X} - Block {1}, {2} bytes", ServiceID, BlockSequenceCounter, TransferRequestParameterRecord?.Length ?? 0);
        }
    }

    /// <summary>
    /// Positive response to 0x36: service ID, the echoed blockSequenceCounter, then optional data.
    /// </summary>
    public class TransferDataPositiveResponse : UDSServiceBaseResponse, ITransferDataPositiveResponse
    {
        public override ServiceIDs ServiceID => ServiceIDs.TransferDataPositiveResponse;

        public byte BlockSequenceCounter { get; set; }

        public byte[] TransferResponseParameterRecord { get; set; }

        public override byte[] GetData()
        {
            // The response may carry no data at all; a null record then gives a two-byte reply.
            var record = TransferResponseParameterRecord ?? new byte[0];
            var data = new byte[2 + record.Length];
            data[0] = (byte)ServiceID;
            data[1] = BlockSequenceCounter;
            Buffer.BlockCopy(record, 0, data, 2, record.Length);
            return data;
        }

        public override void SetData(byte[] source)
        {
            Helper.CheckSourceData(source, 2, false, ServiceID);

            BlockSequenceCounter = source[1];
            // Bytes after the echoed counter go into a new array; a 2-byte reply leaves it empty.
            TransferResponseParameterRecord = new byte[source.Length - 2];
            Buffer.BlockCopy(source, 2, TransferResponseParameterRecord, 0, TransferResponseParameterRecord.Length);
        }

        public override string ToString()
        {
            return string.Format("SID: 0x{0:X} - Block {1}", ServiceID, BlockSequenceCounter);
        }
    }
}
