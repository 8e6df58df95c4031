/*
 * Builds and parses the bytes of WriteDataByIdentifier and of its positive response: service ID, a
 * two-byte identifier high byte first, and for the request a data record. An identifier the
 * DataIdentifier enum defines is stored as that value; any other becomes DataIdentifier.Custom
 * with the raw number in CustomDataIdentifier. GetData reverses this, writing CustomDataIdentifier
 * only when DataIdentifier is Custom, so both properties must be set together when writing an
 * unknown identifier. ToString shows either the enum name or the raw number in hex.
 */
using System;

namespace SmartFrame.Basic.Protocol.UDS
{
    /// <summary>
    /// 0x2E - WriteDataByIdentifier: service ID, two-byte identifier (high byte first), then the
    /// data record.
    /// </summary>
    public class WriteDataByIdentifier : UDSServiceBaseRequest, IWriteDataByIdentifer
    {
        public override ServiceIDs ServiceID => ServiceIDs.WriteDataByIdentifier;

        public DataIdentifier DataIdentifier { get; set; }

        public ushort CustomDataIdentifier { get; set; }

        public byte[] DataRecord { get; set; }

        public override byte[] GetData()
        {
            var record = DataRecord ?? new byte[0];
            // Three header bytes (service ID and identifier) are always written; a null record
            // adds nothing after them.
            var data = new byte[3 + record.Length];
            data[0] = (byte)ServiceID;
            // For Custom, the raw number is sent instead of the enum value: CustomDataIdentifier
            // 0xF1A0 becomes bytes 0xF1, 0xA0 at positions 1 and 2.
            Helper.Set(data, 1, DataIdentifier != DataIdentifier.Custom ? (ushort)DataIdentifier : CustomDataIdentifier);
            Buffer.BlockCopy(record, 0, data, 3, record.Length);
            return data;
        }

        public override void SetData(byte[] source)
        {
            // At least one record byte must follow the identifier.
            Helper.CheckSourceData(source, 4, false, ServiceID);

            // Reads bytes 1 and 2, high byte first, matching how GetData wrote them.
            var identifier = Helper.GetUInt16(source, 1);
            if (Enum.IsDefined(typeof(DataIdentifier), identifier))
            {
                // CustomDataIdentifier is left as it was here; it is ignored while DataIdentifier
                // is not Custom.
                DataIdentifier = (DataIdentifier)identifier;
            }
            else
            {
                DataIdentifier = DataIdentifier.Custom;
                CustomDataIdentifier = identifier;
            }

            // The record is everything after the identifier; a 5-byte source gives a 2-byte
            // record.
            DataRecord = new byte[source.Length - 3];
            Buffer.BlockCopy(source, 3, DataRecord, 0, DataRecord.Length);
        }

        public override string ToString()
        {
            // An unknown identifier is printed as four hex digits, e.g. 0xF1A0 as "F1A0".
            return string.Format("SID: 0x{0:X} - {1}", ServiceID, DataIdentifier != DataIdentifier.Custom ? DataIdentifier.ToString() : CustomDataIdentifier.ToString("X4"));
        }
    }

    /// <summary>
    /// Positive response to 0x2E: service ID and the identifier that was written.
    /// </summary>
    public class WriteDataByIdentifierPositiveResponse : UDSServiceBaseResponse, IWriteDataByIdentifierPositiveResponse
    {
        public override ServiceIDs ServiceID => ServiceIDs.WriteDataByIdentifierPositiveResponse;

        public DataIdentifier DataIdentifier { get; set; }

        public ushort CustomDataIdentifier { get; set; }

        public override byte[] GetData()
        {
            // The reply is always exactly three bytes, with no record after the identifier.
            var data = new byte[3];
            data[0] = (byte)ServiceID;
            Helper.Set(data, 1, DataIdentifier != DataIdentifier.Custom ? (ushort)DataIdentifier : CustomDataIdentifier);
            return data;
        }

        public override void SetData(byte[] source)
        {
            // Unlike the request, the flag here is true and the length is exactly the three bytes
            // GetData writes.
            Helper.CheckSourceData(source, 3, true, ServiceID);

            var identifier = Helper.GetUInt16(source, 1);
            if (Enum.IsDefined(typeof(DataIdentifier), identifier))
            {
                DataIdentifier = (DataIdentifier)identifier;
            }
            else
            {
                DataIdentifier = DataIdentifier.Custom;
                // Same mapping as the request: unknown numbers are kept raw under
                // DataIdentifier.Custom.
                CustomDataIdentifier = identifier;
            }
        }

        public override string ToString()
        {
            return string.Format("SID: 0x{0:X} - {1}", ServiceID, DataIdentifier != DataIdentifier.Custom ? DataIdentifier.ToString() : CustomDataIdentifier.ToString("X4"));
        }
    }
}
