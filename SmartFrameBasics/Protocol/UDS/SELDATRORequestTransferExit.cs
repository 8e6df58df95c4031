namespace SmartFrame.Basic.Protocol.UDS
{
    /// <summary>
    /// SELDATRO RequestTransferExit: service ID, then the CRC type. With CRC type 0x01 the unit
    /// answers with the CRC-16 (start value 0xFFFF) of the block it received.
    /// </summary>
    public class SELDATRORequestTransferExit : RequestTransferExit
    {
        public byte CRCType { get; set; } = 0x01;

        public override byte[] GetData()
        {
            return new byte[] { (byte)ServiceID, CRCType };
        }

        public override void SetData(byte[] source)
        {
            base.SetData(source);
            CRCType = TransferRequestParameterRecord.Length > 0 ? TransferRequestParameterRecord[0] : (byte)0x00;
        }
    }

    /// <summary>
    /// SELDATRO positive response to RequestTransferExit: service ID, CRC type and, for CRC type
    /// 0x01, the block CRC high byte first.
    /// </summary>
    public class SELDATRORequestTransferExitPositiveResponse : RequestTransferExitPositiveResponse
    {
        public byte CRCType { get; set; }

        public ushort BlockCRCValue { get; set; }

        public override byte[] GetData()
        {
            if (CRCType != 0x01)
            {
                return new byte[] { (byte)ServiceID, CRCType };
            }
            var data = new byte[4];
            data[0] = (byte)ServiceID;
            data[1] = CRCType;
            Helper.Set(data, 2, BlockCRCValue);
            return data;
        }

        public override void SetData(byte[] source)
        {
            base.SetData(source);
            var record = TransferResponseParameterRecord;
            CRCType = record.Length > 0 ? record[0] : (byte)0x00;
            if (record.Length >= 3)
            {
                BlockCRCValue = Helper.GetUInt16(record, 1);
            }
        }

        public override string ToString()
        {
            return string.Format("SID: 0x{0:X} - CRC type {1}, CRC 0x{2:X4}", ServiceID, CRCType, BlockCRCValue);
        }
    }
}
