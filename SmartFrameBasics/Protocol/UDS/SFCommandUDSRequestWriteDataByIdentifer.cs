/*
 * A command to write data identifiers. Data pairs known identifiers with the bytes to write, and
 * CustomData pairs raw ushort identifiers with theirs. Both lists start empty and can only be
 * filled, not replaced.
 */
using System;
using System.Collections.Generic;

namespace SmartFrame.Basic.Protocol.UDS
{
    public class SFCommandUDSRequestWriteDataByIdentifer : SFCommandUDSRequestBase
    {
        public List<Tuple<DataIdentifier, byte[]>> Data { get; private set; }

        public List<Tuple<ushort, byte[]>> CustomData { get; private set; }

        public SFCommandUDSRequestWriteDataByIdentifer()
            : base()
        {
            Data = new List<Tuple<DataIdentifier, byte[]>>();
            CustomData = new List<Tuple<ushort, byte[]>>();
        }

        public override string ToString()
        {
            return "Write Data by Identifer";
        }
    }
}
