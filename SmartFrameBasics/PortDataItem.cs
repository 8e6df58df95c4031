/*
 * Represents a port-addressed payload of up to 2 MiB. PortID is the base Ident, and PortIdx is
 * stored here because the base always reports 0. Copying and equality extend the base logic with
 * PortIdx. The payload text lists bytes from last to first. The archive record holds HostTime,
 * CAN, PortID, PortIdx, three zero bytes, DataLength and the payload padded to a multiple of
 * eight, and ReadArchive consumes exactly that order.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Diagnostics;

namespace SmartFrame.Basic
{
    [DebuggerDisplay("0x{PortID.ToString(\"X4\")}.{PortIdx.ToString(\"X1\")} - {HMIDataString}")]
    public class PortDataItem : SFDataItem
    {

        [SFDisplayName("PortID", typeof(PortDataItem), "SmartFrame.Basic.Properties.Resources")]
        [Browsable(true)]
        public override uint PortID
        {
            get { return base.PortID; }
            set { base.PortID = value; }
        }

        [Browsable(false)]
        public override uint Ident
        {
            get { return base.Ident; }
        }

        [SFDisplayName("PortIdx", typeof(PortDataItem), "SmartFrame.Basic.Properties.Resources")]
        [Browsable(true)]
        public override byte PortIdx { get; set; }

        protected override int MaxDataLength
        {
            get { return (2 * 1024 * 1024); }
        }

        public override string Type
        {
            get { return "Port"; }
        }

        //for the sake of hiding base
        [Browsable(false)]
        public override int ReadReturnValue
        {
            get { return base.ReadReturnValue; }
        }

        public PortDataItem() : this(0)
        { }

        public PortDataItem(int dataLength)
        {
            this.DataLength = dataLength;
        }

        /// <summary>
        /// Since inData is typed PortDataItem, this calls the overload below, so PortIdx is copied
        /// along with the base fields and bytes.
        /// </summary>
        public PortDataItem(PortDataItem inData) : this(inData.DataLength)
        {
            this.Update(inData);
        }

        public void Update(PortDataItem other)
        {
            base.Update(other);
            this.PortIdx = other.PortIdx;
        }

        protected override string DataToString()
        {
            // Returns empty for a zero or oversized length. Otherwise bytes 01 02 03 print as
            // 03.02.01: the last byte comes first, with no leading dot.
            if (0 >= this.DataLength || this.DataLength > this.MaxDataLength) return string.Empty;
            StringBuilder sb = new StringBuilder(25);
            for (int i = this.DataLength - 1; i >= 0; i--)
                sb.AppendFormat(i < this.DataLength - 1 ? FollowByteFormat : ByteFormat, this.data[i]);//Little Endian
            return sb.ToString();
        }

        //Creates a clone of this instance.
        public override object Clone()
        {
            return new PortDataItem(this);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(Object obj)
        {
            var other = obj as PortDataItem;
            // PortIdx must match before the base comparison runs. The base hash leaves PortIdx
            // out, so items differing only there may hash alike.
            if (null != other && this.PortIdx.Equals(other.PortIdx)) return base.Equals(obj);
            return false;
        }

        /// <summary>
        /// Header fields take 8 + 4 + 4 + 1 + 3 + 4 = 24 bytes, plus the aligned payload. A 5-byte
        /// payload gives 24 + 8 = 32, which is what WriteArchive emits.
        /// </summary>
        public override int GetArchiveLength()
        {
            return Marshal.SizeOf<long>(this.HostTime)
                + Marshal.SizeOf<int>(this.CAN)
                + Marshal.SizeOf<UInt32>(this.Ident)
                + Marshal.SizeOf<byte>(this.PortIdx)
                + (3 * Marshal.SizeOf(typeof(byte)))
                + Marshal.SizeOf<int>(this.DataLength)
                + this.GetAlignedDataLength(this.DataLength) * Marshal.SizeOf(typeof(byte));
        }

        /// <summary>
        /// Rounds up to a multiple of eight and caps at 2 MiB. Unlike the base version, 0 stays 0,
        /// so an empty item writes no payload bytes.
        /// </summary>
        public int GetAlignedDataLength(int length)
        {
            return Math.Min((length + 7) / 8 * 8, this.MaxDataLength);
        }

        public override void WriteArchive(System.IO.BinaryWriter bw)
        {
            bw.Write(this.HostTime);
            bw.Write(this.CAN);
            bw.Write(this.PortID);
            bw.Write(this.PortIdx);
            bw.Write((Byte)0);
            bw.Write((Byte)0);
            bw.Write((Byte)0);
            bw.Write(this.DataLength);
            bw.Write(this.CopyDataWithPadding(this.GetAlignedDataLength(this.DataLength)));
        }

        public override void ReadArchive(System.IO.BinaryReader br)
        {
            this.HostTime = br.ReadInt64();
            this.CAN = br.ReadInt32();
            this.PortID = br.ReadUInt32();
            this.PortIdx = br.ReadByte();
            br.ReadByte();
            br.ReadByte();
            br.ReadByte();
            var tmpLength = br.ReadInt32();
            // The buffer is assigned before DataLength so the setter keeps it. The setter only
            // enlarges the buffer when the stream returned fewer bytes than the stored length.
            this.data = br.ReadBytes(this.GetAlignedDataLength(tmpLength));
            this.DataLength = tmpLength;
        }
    }

}
