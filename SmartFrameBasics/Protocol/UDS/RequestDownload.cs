using System;

namespace SmartFrame.Basic.Protocol.UDS
{
    /// <summary>
    /// 0x34 - RequestDownload: service ID, dataFormatIdentifier, addressAndLengthFormatIdentifier,
    /// then the memory address and the memory size, both high byte first.
    /// </summary>
    public class RequestDownload : UDSServiceBaseRequest, IRequestDownload
    {
        private byte addressAndLengthFormatIdentifier;

        public override ServiceIDs ServiceID => ServiceIDs.RequestDownload;

        /// <summary>
        /// 0x00 means neither compression nor encryption.
        /// </summary>
        public byte DataFormatIdentifier { get; set; }

        /// <summary>
        /// Setting it creates new, zeroed MemoryAddress and MemorySize arrays of the sizes its
        /// nibbles give.
        /// </summary>
        public byte AddressAndLengthFormatIdentifier
        {
            get { return addressAndLengthFormatIdentifier; }
            set
            {
                addressAndLengthFormatIdentifier = value;
                MemoryAddress = new byte[value & 0x0F];
                MemorySize = new byte[value >> 4];
            }
        }

        public byte[] MemoryAddress { get; private set; }

        public byte[] MemorySize { get; private set; }

        public RequestDownload()
        {
            // Four bytes each, enough for 32-bit addresses and sizes.
            AddressAndLengthFormatIdentifier = 0x44;
        }

        public override byte[] GetData()
        {
            var data = new byte[3 + MemoryAddress.Length + MemorySize.Length];
            data[0] = (byte)ServiceID;
            data[1] = DataFormatIdentifier;
            data[2] = AddressAndLengthFormatIdentifier;
            Buffer.BlockCopy(MemoryAddress, 0, data, 3, MemoryAddress.Length);
            Buffer.BlockCopy(MemorySize, 0, data, 3 + MemoryAddress.Length, MemorySize.Length);
            return data;
        }

        public override void SetData(byte[] source)
        {
            Helper.CheckSourceData(source, 3, false, ServiceID);

            DataFormatIdentifier = source[1];
            AddressAndLengthFormatIdentifier = source[2];

            var length = 3 + MemoryAddress.Length + MemorySize.Length;
            if (source.Length != length)
            {
                throw new IncorrectMessageLengthException(length, true, ServiceID);
            }

            Buffer.BlockCopy(source, 3, MemoryAddress, 0, MemoryAddress.Length);
            Buffer.BlockCopy(source, 3 + MemoryAddress.Length, MemorySize, 0, MemorySize.Length);
        }

        public override string ToString()
        {
            return string.Format("SID: 0x{0:X} - Address: 0x{1:X} Size: {2}", ServiceID, Helper.ConvertToUInt64(MemoryAddress), Helper.ConvertToUInt64(MemorySize));
        }
    }

    /// <summary>
    /// Positive response to 0x34: service ID, lengthFormatIdentifier, then maxNumberOfBlockLength,
    /// the longest TransferData message (service ID and counter included) the unit accepts.
    /// </summary>
    public class RequestDownloadPositiveResponse : UDSServiceBaseResponse, IRequestDownloadPositiveResponse
    {
        private byte lengthFormatIdentifier;

        public override ServiceIDs ServiceID => ServiceIDs.RequestDownloadPositiveResponse;

        /// <summary>
        /// Setting it creates a new, zeroed MaxNumberOfBlockLength of the size its high nibble
        /// gives.
        /// </summary>
        public byte LengthFormatIdentifier
        {
            get { return lengthFormatIdentifier; }
            set
            {
                lengthFormatIdentifier = value;
                MaxNumberOfBlockLength = new byte[value >> 4];
            }
        }

        public byte[] MaxNumberOfBlockLength { get; private set; }

        public RequestDownloadPositiveResponse()
        {
            // Two bytes, as the local server fills in.
            LengthFormatIdentifier = 0x20;
        }

        public override byte[] GetData()
        {
            var data = new byte[2 + MaxNumberOfBlockLength.Length];
            data[0] = (byte)ServiceID;
            data[1] = LengthFormatIdentifier;
            Buffer.BlockCopy(MaxNumberOfBlockLength, 0, data, 2, MaxNumberOfBlockLength.Length);
            return data;
        }

        public override void SetData(byte[] source)
        {
            Helper.CheckSourceData(source, 2, false, ServiceID);

            LengthFormatIdentifier = source[1];

            var length = 2 + MaxNumberOfBlockLength.Length;
            if (source.Length != length)
            {
                throw new IncorrectMessageLengthException(length, true, ServiceID);
            }

            Buffer.BlockCopy(source, 2, MaxNumberOfBlockLength, 0, MaxNumberOfBlockLength.Length);
        }

        public override string ToString()
        {
            return string.Format("SID: 0x{0:X} - MaxNumberOfBlockLength: {1}", ServiceID, Helper.ConvertToUInt64(MaxNumberOfBlockLength));
        }
    }
}
