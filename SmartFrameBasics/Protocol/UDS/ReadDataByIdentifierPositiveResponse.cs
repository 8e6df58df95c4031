using System;
using System.Collections.Generic;

namespace SmartFrame.Basic.Protocol.UDS
{
    /// <summary>
    /// Positive response to 0x22: service ID, then for each identifier its two bytes (high byte
    /// first) followed by its data record.
    /// </summary>
    public class ReadDataByIdentifierPositiveResponse : UDSServiceBaseResponse, IReadDataByIdentifierPositiveResponse
    {
        public override ServiceIDs ServiceID => ServiceIDs.ReadDataByIdentifierPositiveResponse;

        public List<Tuple<DataIdentifier, byte[]>> Data { get; set; }

        public List<Tuple<ushort, byte[]>> CustomData { get; set; }

        /// <summary>
        /// Its table of record lengths splits a reply that holds several identifiers.
        /// </summary>
        public UDSImplementations Implementation { get; set; }

        public ReadDataByIdentifierPositiveResponse()
        {
            Data = new List<Tuple<DataIdentifier, byte[]>>();
            CustomData = new List<Tuple<ushort, byte[]>>();
        }

        public override byte[] GetData()
        {
            var data = new List<byte> { (byte)ServiceID };
            foreach (var item in Data)
            {
                Helper.Add(data, (ushort)item.Item1);
                data.AddRange(item.Item2 ?? new byte[0]);
            }
            foreach (var item in CustomData)
            {
                Helper.Add(data, item.Item1);
                data.AddRange(item.Item2 ?? new byte[0]);
            }
            return data.ToArray();
        }

        public override void SetData(byte[] source)
        {
            Helper.CheckSourceData(source, 3, false, ServiceID);

            var lengths = Implementation == UDSImplementations.SELDATRO ? SELDATROFactory.SELDATRODataLength : UDSFactory.DefaultDataLength;
            Data = new List<Tuple<DataIdentifier, byte[]>>();
            CustomData = new List<Tuple<ushort, byte[]>>();

            var index = 1;
            while (index + 2 <= source.Length)
            {
                var identifier = Helper.GetUInt16(source, index);
                index += 2;

                // A record whose length the table declares ends there; any other record runs to
                // the end of the reply, so a single identifier is always read whole.
                var length = source.Length - index;
                var known = Enum.IsDefined(typeof(DataIdentifier), identifier);
                if (known && lengths.ContainsKey((DataIdentifier)identifier))
                {
                    length = Math.Min(length, lengths[(DataIdentifier)identifier]);
                }

                var record = new byte[length];
                Buffer.BlockCopy(source, index, record, 0, length);
                index += length;

                if (known)
                {
                    Data.Add(new Tuple<DataIdentifier, byte[]>((DataIdentifier)identifier, record));
                }
                else
                {
                    CustomData.Add(new Tuple<ushort, byte[]>(identifier, record));
                }
            }
        }

        public override string ToString()
        {
            return string.Format("SID: 0x{0:X} - ID count: {1}", ServiceID, Data.Count + CustomData.Count);
        }
    }
}
