/*
 * Forms the base record for data items: identifiers, channel number, CAN and host timestamps, and
 * a byte payload whose valid length is clamped to a per-type MaxDataLength. The payload buffer may
 * be longer than DataLength; the formatters, comparisons and copies here read only the first
 * DataLength bytes. Subclasses override Type, MaxDataLength, DataToString and the archive methods.
 * Update, Equals and GetHashCode give copy and value semantics. WriteArchive and ReadArchive
 * exchange a fixed-order binary record.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;
using System.Diagnostics;

namespace SmartFrame.Basic
{
    [DebuggerDisplay("0x{Ident.ToString(\"X3\")} - {HMIDataString}")]
    [DataContract(Namespace = "http://schemas.branetor.de/SmartFrameServices/Types")]
    public class SFDataItem : ICloneable
    {
        /// <summary>
        /// Shared, mutable format strings: two-digit uppercase hex, and the same with a leading dot
        /// for each byte after the first. Changing them changes the output of every item.
        /// </summary>
        public static string ByteFormat = "{0:X2}";
        public static string FollowByteFormat = "." + ByteFormat;

        /// <summary>
        /// Converts a tick count and its frequency into 100-nanosecond units: hostTime 3,000,000 at
        /// 1,000,000 per second gives 30,000,000. Decimal arithmetic keeps hostTime times ten
        /// million from overflowing a long, and the result is truncated toward zero. A zero
        /// frequency returns 0 instead of dividing.
        /// </summary>
        public static long GetTimeStamp(long hostTime, long hostTimeFreq)
        {
            if (hostTimeFreq == 0)
                return 0;
            return decimal.ToInt64(new decimal(hostTime) * 10000000.0M / (new decimal(hostTimeFreq)));
        }

        [SFDisplayName("Ident", typeof(SFDataItem), "SmartFrame.Basic.Properties.Resources")]
        [Browsable(true)]
        [DataMember(IsRequired = true)]
        public virtual uint Ident { get; set; }

        [SFDisplayName("IDClient", typeof(SFDataItem), "SmartFrame.Basic.Properties.Resources")]
        [Browsable(true)]
        [DataMember(IsRequired = true)]
        public virtual uint IDClient { get; set; }

        private int dataLength = 0;
        /// <summary>
        /// Setting clamps the value to 0..MaxDataLength. A missing buffer is created with at least
        /// 8 bytes, a too-small one is replaced by a larger copy, and shrinking keeps the buffer
        /// with its old bytes. Example: from null, 3 allocates 8 bytes; then 10 allocates 10 and
        /// copies the first 8.
        /// </summary>
        [SFDisplayName("DataLength", typeof(SFDataItem), "SmartFrame.Basic.Properties.Resources")]
        [Browsable(true)]
        [DataMember(IsRequired = true, Order = 0)]
        public virtual int DataLength
        {
            get
            {
                return this.dataLength;
            }
            set
            {
                this.dataLength = Math.Max(0, Math.Min(value, this.MaxDataLength));
                if (this.data == null)
                {
                    if (0 < this.dataLength) this.data = new byte[Math.Max(8, this.dataLength)];
                    return;
                }
                if (this.dataLength > this.data.Length)
                {
                    byte[] tmpData = this.data;
                    this.data = new byte[this.dataLength];
                    Buffer.BlockCopy(tmpData, 0, this.data, 0, tmpData.Length);
                }
            }
        }

        /// <summary>
        /// Backing buffer, which can be longer than dataLength; subclasses read and replace it
        /// directly.
        /// </summary>
        protected byte[] data;
        /// <summary>
        /// The getter hands out the internal buffer itself. The setter copies the array and never
        /// raises the length: with DataLength 4, a 6-byte array copies 4 bytes, while a 2-byte
        /// array cuts DataLength to 2. So DataLength must be set first, which its DataMember Order
        /// 0 ensures ahead of this Order 1. Null clears both length and buffer.
        /// </summary>
        [Browsable(false)]
        [DataMember(IsRequired = true, Order = 1)]
        public virtual byte[] Data
        {
            get
            {
                return this.data;
            }
            set
            {
                if (value == null)
                {
                    this.DataLength = 0;
                    this.data = null;
                    return;
                }

                this.DataLength = Math.Min(value.Length, this.dataLength);
                if (0 < this.DataLength) Buffer.BlockCopy(value, 0, this.data, 0, this.DataLength);
            }
        }

        [SFDisplayName("DataString", typeof(SFDataItem), "SmartFrame.Basic.Properties.Resources")]
        [ReadOnly(true)]
        [Browsable(true)]
        public string DataString
        {
            get { return this.DataToString(); }
        }

        [SFDisplayName("CANTime", typeof(SFDataItem), "SmartFrame.Basic.Properties.Resources")]
        [Browsable(true)]
        [DataMember(IsRequired = true)]
        public ulong CANTime { get; set; }

        [SFDisplayName("HostTime", typeof(SFDataItem), "SmartFrame.Basic.Properties.Resources")]
        [Browsable(true)]
        [DataMember(IsRequired = true)]
        public long HostTime { get; set; }

        [SFDisplayName("HostTimeFreq", typeof(SFDataItem), "SmartFrame.Basic.Properties.Resources")]
        [Browsable(true)]
        [DataMember(IsRequired = true)]
        public long HostTimeFreq { get; set; }

        [SFDisplayName("MaxDataLength", typeof(SFDataItem), "SmartFrame.Basic.Properties.Resources")]
        [Browsable(true)]
        [ReadOnly(true)]
        protected virtual int MaxDataLength
        {
            get { return int.MaxValue; }
        }

        [SFDisplayName("Type", typeof(SFDataItem), "SmartFrame.Basic.Properties.Resources")]
        [Browsable(true)]
        [ReadOnly(true)]
        public virtual string Type
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Host ticks in 100-ns units, or 0 while no frequency is known.
        /// </summary>
        [SFDisplayName("TimeStamp", typeof(SFDataItem), "SmartFrame.Basic.Properties.Resources")]
        [Browsable(true)]
        [ReadOnly(true)]
        public long TimeStamp
        {
            get
            {
                return SFDataItem.GetTimeStamp(this.HostTime, this.HostTimeFreq);
            }
        }

        [SFDisplayName("HMIDataString", typeof(SFDataItem), "SmartFrame.Basic.Properties.Resources")]
        [Browsable(true)]
        [ReadOnly(true)]
        public string HMIDataString
        {
            get { return this.DataToShortString(); }
        }

        /// <summary>
        /// Alias for Ident, so setting PortID also changes Ident, the hash and equality.
        /// </summary>
        [Browsable(true)]
        [DataMember(IsRequired = true)]
        public virtual uint PortID
        {
            get { return this.Ident; }
            set { this.Ident = value; }
        }

        /// <summary>
        /// The base keeps no index: it reads 0 and ignores writes, and subclasses override it with
        /// storage.
        /// </summary>
        [Browsable(true)]
        public virtual byte PortIdx
        {
            get { return 0; }
            set { }
        }


        /// <summary>
        /// Defaults are channel 1, source and destination 0xffff, FileTime -1 and ReadReturnValue
        /// 1. They also apply in the copy constructor, where Update then overwrites all but
        /// ReadReturnValue.
        /// </summary>
        [SFDisplayName("CH", typeof(SFDataItem), "SmartFrame.Basic.Properties.Resources")]
        [Browsable(true)]
        [DataMember(IsRequired = true)]
        public int CAN { get; set; } = 1;

        [SFDisplayName("IDSrc", typeof(SFDataItem), "SmartFrame.Basic.Properties.Resources")]
        [Browsable(true)]
        [DataMember(IsRequired = true)]
        public virtual ushort IDSrc { get; set; } = 0xffff;

        [SFDisplayName("IDDst", typeof(SFDataItem), "SmartFrame.Basic.Properties.Resources")]
        [Browsable(true)]
        [DataMember(IsRequired = true)]
        public virtual ushort IDDst { get; set; } = 0xffff;

        [SFDisplayName("FileTime", typeof(SFDataItem), "SmartFrame.Basic.Properties.Resources")]
        [Browsable(true)]
        [DataMember(IsRequired = true)]
        public int FileTime { get; set; } = -1;

        [Browsable(true)]
        [DataMember(IsRequired = true)]
        public virtual int ReadReturnValue { get; set; } = 1;

        /// <summary>
        /// If the frequency query fails, HostTimeFreq stays 0 and TimeStamp returns 0.
        /// </summary>
        public SFDataItem()
        {
            long qpf = 0;
            if (SystemInterops.QueryPerformanceFrequency(out qpf))
                this.HostTimeFreq = qpf;
        }

        /// <summary>
        /// Skips the frequency query; HostTimeFreq comes from other through Update.
        /// </summary>
        public SFDataItem(SFDataItem other)
        {
            this.Update(other);
        }

        /// <summary>
        /// Copies identifiers, channel and times, then the length and the valid bytes into this
        /// item's own buffer, so the two items share no array. PortIdx, ReadReturnValue and
        /// subclass fields are not copied here.
        /// </summary>
        public void Update(SFDataItem other)
        {
            this.CAN = other.CAN;
            this.Ident = other.Ident;
            this.FileTime = other.FileTime;
            this.CANTime = other.CANTime;
            this.HostTime = other.HostTime;
            this.HostTimeFreq = other.HostTimeFreq;
            this.IDSrc = other.IDSrc;
            this.IDDst = other.IDDst;
            this.IDClient = other.IDClient;

            if (other.data == null) this.DataLength = 0;
            this.DataLength = other.DataLength;
            // This type's MaxDataLength may clamp DataLength below other's length, and then only
            // that many bytes are copied.
            if (0 < this.DataLength) Buffer.BlockCopy(other.data, 0, this.data, 0, this.DataLength);
        }

        protected virtual string DataToString()
        {
            return this.DataToStringBase;
        }

        private string DataToStringBase
        {
            get
            {
                // Lengths over 80 switch to the short form with 16 visible bytes. Shorter payloads
                // print every byte, so 0A FF gives 0A.FF.
                if (0 >= this.DataLength || this.data == null) return string.Empty;
                if (80 < this.DataLength) { return this.DataToShortString(16); }
                StringBuilder sb = new StringBuilder(string.Format(ByteFormat, this.data[0]), (this.DataLength * 3) + 1);
                for (int i = 1; i < this.DataLength; i++)
                {
                    sb.AppendFormat(FollowByteFormat, this.data[i]);
                }
                return sb.ToString();
            }
        }


        /// <summary>
        /// Shows MaxVisibleBytes/2 leading bytes, an ellipsis and one fewer trailing byte. With the
        /// default 8 and 20 bytes, that is indices 0 to 3, then "...", then 17 to 19, each with its
        /// leading dot. Payloads no longer than MaxVisibleBytes print in full.
        /// </summary>
        protected virtual string DataToShortString(int MaxVisibleBytes = 8)
        {
            if (0 >= this.DataLength) return string.Empty;
            if (MaxVisibleBytes > 64) MaxVisibleBytes = 64;// limit to simplify index calculation
            if (MaxVisibleBytes >= this.DataLength) return this.DataToStringBase;
            StringBuilder sb;
            sb = new StringBuilder(string.Format(ByteFormat, this.data[0]), 5 * 5);
            for (int i = 1; i < MaxVisibleBytes / 2; i++)
                sb.AppendFormat(FollowByteFormat, this.data[i]);
            sb.Append("...");
            for (int i = this.DataLength + 1 - (MaxVisibleBytes / 2); i < this.DataLength; i++)
                sb.AppendFormat(FollowByteFormat, this.data[i]);
            return sb.ToString();
        }

        /// <summary>
        /// Lays the payload out col bytes per row, at most 32 rows, so bytes past 32 × col are not
        /// shown. Inverted prints the highest row first and each row right to left, with the row
        /// offset on the right; otherwise rows run in index order with the offset on the left.
        /// Offsets and the " #" corner appear only when the payload spans more than one row.
        /// </summary>
        public string DataToMatrixString(int columns, bool header, bool inverted = true)
        {
            if (1 > columns || 0 >= this.DataLength) return string.Empty;
            int rows = (this.DataLength + columns - 1) / columns;
            if (rows > 32) rows = 32; // maximum 32 rows
            int col = Math.Min(columns, this.DataLength);
            StringBuilder sb = new StringBuilder();

            var rowData = new string[col];
            string rowHeader = null;

            if (header)
            {
                if (col < this.DataLength)
                    rowHeader = " #";

                for (int c = 0; c < col; c++)
                {
                    rowData[c] = string.Format(ByteFormat, inverted ? col - 1 - c : c);
                }
                addRow(sb, rowData, "|", rowHeader, !inverted);
                sb.AppendLine();
                // Rule width is three characters per column plus one, plus four when the offset
                // column is shown.
                sb.AppendLine(new string('-', col * 3 + 1 + (col < this.DataLength ? 4 : 0)));
            }

            // Example: 10 bytes, 4 columns, inverted gives rows 3. The first line printed is row
            // 2: two blank cells, then bytes 9 and 8, ending in "| 08".
            for (int r = 0; r < rows; r++)
            {
                int rowIdx = inverted ? rows - 1 - r : r;
                if (rowHeader != null)
                    rowHeader = string.Format(ByteFormat, rowIdx * col);
                if (0 < r) sb.AppendLine();

                for (int c = 0; c < col; c++)
                {
                    int dataIdx = rowIdx * col + (inverted ? col - 1 - c : c);
                    // Cells past the end stay null so addRow draws them blank.
                    rowData[c] = dataIdx >= this.DataLength ? null : string.Format(ByteFormat, this.Data[dataIdx]);
                }
                addRow(sb, rowData, ".", rowHeader, !inverted);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes one line in which each cell is two characters and a blank cell is two spaces. The
        /// delimiter goes only between two filled cells, a space otherwise, so columns stay aligned
        /// around missing bytes.
        /// </summary>
        private void addRow(StringBuilder sb, string[] colData, string delimiter, string rowHeader, bool headerLeft)
        {
            if (headerLeft && rowHeader != null)
            {
                sb.Append(rowHeader);
                sb.Append(" |");
            }

            sb.Append(" ");
            sb.Append(string.IsNullOrEmpty(colData[0]) ? "  " : colData[0]);
            for (int c = 1; c < colData.Length; c++)
            {
                sb.Append((string.IsNullOrEmpty(colData[c - 1]) || string.IsNullOrEmpty(colData[c])) ? " " : delimiter);
                sb.Append(string.IsNullOrEmpty(colData[c]) ? "  " : colData[c]);
            }
            sb.Append(" ");

            if (!headerLeft && rowHeader != null)
            {
                sb.Append("| ");
                sb.Append(rowHeader);
            }
        }

        //Creates a clone of this instance.
        public virtual object Clone()
        {
            return (SFDataItem)new SFDataItem(this);
        }

        /// <summary>
        /// Mixes Type, Ident, DataLength, CAN and payload bytes, all of which Equals also compares,
        /// so equal items get equal hashes. IDSrc, IDDst and IDClient are left out.
        /// </summary>
        public override int GetHashCode()
        {
            // Uses up to the first 8 valid payload bytes, zero-padded, so the hash stays
            // consistent with Equals, which ignores bytes past DataLength.
            return this.Type.GetHashCode() ^ this.Ident.GetHashCode() ^ this.DataLength.GetHashCode() ^ (this.data == null ? 0 : BitConverter.ToUInt64(this.CopyDataWithPadding(8), 0).GetHashCode()) ^ this.CAN.GetHashCode();
        }

        /// <summary>
        /// Compares Type, Ident, IDSrc, IDDst, IDClient, DataLength and CAN, then the first
        /// DataLength bytes. Timestamps, FileTime, ReadReturnValue and buffer bytes past DataLength
        /// are ignored, and two empty payloads are equal whatever their buffers hold.
        /// </summary>
        public override bool Equals(Object obj)
        {
            var other = obj as SFDataItem;
            if (null == other || !this.Type.Equals(other.Type) || !this.Ident.Equals(other.Ident) || !this.IDSrc.Equals(other.IDSrc) || !this.IDDst.Equals(other.IDDst) || !this.IDClient.Equals(other.IDClient) || !this.DataLength.Equals(other.DataLength) || !this.CAN.Equals(other.CAN)) return false;
            if (0 >= this.DataLength) return true;
            for (int i = 0; i < this.DataLength; i++)
            {
                if (this.data[i] != other.data[i]) return false;
            }
            return true;
        }

        /// <summary>
        /// Returns a new array of outLength holding the valid bytes, then zeros: DataLength 5 into
        /// 8 gives five bytes and three zeros, and a longer payload is truncated. With dataLength 0
        /// the buffer is never read, so a null buffer causes no access.
        /// </summary>
        public byte[] CopyDataWithPadding(int outLength)
        {
            byte[] dstArr = new byte[outLength];
            for (int i = 0; i < dstArr.Length; i++)
                dstArr[i] = (i < this.dataLength && i < this.data.Length) ? this.data[i] : (byte)0;
            return dstArr;
        }

        /// <summary>
        /// Rounds up to a multiple of eight, counting 0 as one block, so 0 and 8 give 8 and 9 gives
        /// 16. The cap is MaxDataLength but never below 8. Subclass methods of this name shadow it
        /// rather than override it.
        /// </summary>
        public int GetAlignedDataLength(int length)
        {
            int alignedLength = (length / 8);
            if (((length % 8) != 0) || length == 0)
                ++alignedLength;
            return Math.Min(alignedLength * 8, Math.Max(this.MaxDataLength, 8));
        }

        /// <summary>
        /// Fixed fields (uint CANTime, int CAN, uint Ident, int length, long HostTime) take 24
        /// bytes, plus the aligned payload. An empty item needs 32 bytes, because its payload still
        /// takes one 8-byte block.
        /// </summary>
        public virtual int GetArchiveLength()
        {
            return Marshal.SizeOf<uint>((uint)this.CANTime)
                + Marshal.SizeOf<int>(this.CAN)
                + Marshal.SizeOf<uint>(this.Ident)
                + Marshal.SizeOf<int>(this.dataLength)
                + this.GetAlignedDataLength(this.dataLength)
                + Marshal.SizeOf<long>(this.HostTime);
        }

        /// <summary>
        /// Field order must match ReadArchive. CANTime is written as its low 32 bits, and
        /// HostTimeFreq is not written, so a read-back item keeps the frequency from its own
        /// constructor.
        /// </summary>
        public virtual void WriteArchive(System.IO.BinaryWriter bw)
        {
            bw.Write((uint)this.CANTime);
            bw.Write(this.CAN);
            bw.Write(this.Ident);
            bw.Write(this.dataLength);
            bw.Write(this.CopyDataWithPadding(this.GetAlignedDataLength(this.dataLength)));
            bw.Write(this.HostTime);
        }

        public virtual void ReadArchive(System.IO.BinaryReader br)
        {
            this.CANTime = br.ReadUInt32();
            this.CAN = br.ReadInt32();
            this.Ident = br.ReadUInt32();
            int length = br.ReadInt32();
            // Rejects a negative length or one above MaxDataLength before any buffer is allocated.
            // When this throws, CANTime, CAN and Ident are already overwritten.
            if (length < 0 || length > this.MaxDataLength)
                throw new System.IO.InvalidDataException("Invalid data length in archive.");
            int alignedLength = this.GetAlignedDataLength(length);
            if (alignedLength < length)
                throw new System.IO.InvalidDataException("Invalid data length in archive.");
            // On a seekable stream a too-short remainder is caught before reading; otherwise the
            // short-read check below catches it.
            if (br.BaseStream.CanSeek && alignedLength > br.BaseStream.Length - br.BaseStream.Position)
                throw new System.IO.EndOfStreamException();
            byte[] buffer = br.ReadBytes(alignedLength);
            if (buffer.Length < length)
                throw new System.IO.EndOfStreamException();
            // The fields are assigned directly, so the padded buffer is kept as read instead of
            // passing through the DataLength setter.
            this.data = buffer;
            this.dataLength = length;
            this.HostTime = br.ReadInt64();
        }

    }

}
