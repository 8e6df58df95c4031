/*
 * Defines the fixed-layout header that precedes port data and converts between it and raw bytes.
 * Create parses a byte list or byte array through Init. The other Create overload copies an
 * existing header and sets the total size from a body. convertToByteListWithoutCRC appends the
 * fields after whatever the base header emits, in the same order as the offsets. The header-format
 * version decides which byte order governs the multi-byte fields.
 */
using SmartFrame.Basic.Protocol;
using System;
using System.Collections.Generic;

namespace SmartFrame.App.Module.IO.Protocol
{
    public class PortDataProtocolHeader : ProtocolHeader
    {
        public const byte MinHdrSupportedVersion = 1;
        public const byte MaxHdrSupportedVersion = 2;
        public const byte CurrentHdrSupportedVersion = 2;
        public const int OFFSET_PORTID = 0;
        public const int OFFSET_VMAJOR = OFFSET_PORTID + 4;
        public const int OFFSET_VMINOR = OFFSET_VMAJOR + 2;
        public const int OFFSET_TS = OFFSET_VMINOR + 2;
        /// <summary>
        /// The timestamp takes 8 bytes (4 + 4), so the size field starts at byte 16, the endian
        /// flag at 20 and the index at 21.
        /// </summary>
        public const int OFFSET_SIZE = OFFSET_TS + 4 + 4;
        public const int OFFSET_ENDIAN = OFFSET_SIZE + 4;
        public const int OFFSET_PORTIDX = OFFSET_ENDIAN + 1;
        public const int OFFSET_HDR_VMAJOR = OFFSET_PORTIDX + 1;
        public const int OFFSET_HDR_VMINOR = OFFSET_HDR_VMAJOR + 1;

        public const byte USE_BIG_ENDIAN = 1;
        public const byte USE_LITTLE_ENDIAN = 2;

        /// <summary>
        /// OFFSET_HDR_VMINOR is 23, so a header is 24 bytes.
        /// </summary>
        public const int GENERIC_PORT_EXPECTED_HDR_LENGTH = OFFSET_HDR_VMINOR + 1;

        public override byte ExpectedHeaderLength { get { return GENERIC_PORT_EXPECTED_HDR_LENGTH; } }
        public override byte StartPattern { get { return 0; } }
        public override ushort CRC { get { return 0; } }

        public virtual UInt32 PortID { get; set; }
        /// <summary>
        /// The value is stored in the base class as a byte. Its absolute value is taken first, so
        /// -3 becomes 3, and anything above 255 makes Convert.ToByte throw.
        /// </summary>
        public virtual Int16 MajorVersion { get { return base.ProtocolVersion; } set { base.ProtocolVersion = Convert.ToByte(Math.Abs(value)); } }
        public virtual Int16 MinorVersion { get; set; }
        public virtual UInt64 TimeStamp { get; set; }
        public virtual UInt32 TotalSize { get; set; }
        public virtual byte PortIdx { get; set; }
        public virtual byte HdrMajorVersion { get; set; } = CurrentHdrSupportedVersion;
        public virtual byte HdrMinorVersion { get; set; }
        public virtual bool BodyBigEndian { get; set; }

        private bool _hdrBigEndian = true;
        /// <summary>
        /// A 0.0 header format has no separate header byte order, so it reads and writes the body
        /// flag instead.
        /// </summary>
        public virtual bool HdrBigEndian { get { return IsOldHdrVersion ? BodyBigEndian : _hdrBigEndian; } set { _hdrBigEndian = value; if (IsOldHdrVersion) BodyBigEndian = value; } }

        protected bool IsOldHdrVersion { get { return HdrMajorVersion == 0 && HdrMinorVersion == 0; } }
        public ApplicationProtocolType ApplicationProtocolType { get { return ApplicationProtocolType.PortData; } }
        public byte ApplicationProtocolTypeAsByte { get { return Convert.ToByte(ApplicationProtocolType); } }

        public static PortDataProtocolHeader Create(object data = null)
        {
            try
            {
                PortDataProtocolHeader header = new PortDataProtocolHeader();
                if (data == null) return header;

                // A list or an array is parsed. Any other non-null object yields a header with
                // default values.
                if (data is List<byte>)
                    if (false == header.Init(data as List<byte>)) return null;

                if (data is byte[])
                    if (false == header.Init(data as byte[])) return null;

                return header;
            }
            catch { }
            return null;
        }

        public static PortDataProtocolHeader Create(PortDataProtocolHeader other, IProtocolBody body)
        {
            try
            {
                PortDataProtocolHeader result = new PortDataProtocolHeader();
                result.MajorVersion = other.MajorVersion;
                result.MinorVersion = other.MinorVersion;
                result.PortID = other.PortID;
                result.TimeStamp = other.TimeStamp;
                result.PortIdx = other.PortIdx;
                result.BodyBigEndian = other.BodyBigEndian;
                result.HdrMajorVersion = other.HdrMajorVersion;
                result.HdrMinorVersion = other.HdrMinorVersion;
                // This is set after the header version so the 0.0 rule in HdrBigEndian applies the
                // same way as it did on the source header.
                result.HdrBigEndian = other.HdrBigEndian;
                // A null body or payload converts to 0. For example, a 100-byte payload gives 24 +
                // 100 = 124.
                result.TotalSize = result.ExpectedHeaderLength + Convert.ToUInt32(body?.Payload?.Count);

                return result;
            }
            catch { }
            return null;
        }

        protected PortDataProtocolHeader()
        {
            // New headers default to format 2.0, so they are not treated as the 0.0 format.
            HdrMajorVersion = CurrentHdrSupportedVersion;
            HdrMinorVersion = 0;
        }

        protected bool Init(List<byte> data)
        {
            try
            {
                if (data.Count < ExpectedHeaderLength) return false;
                // Both version bytes are read first, because HdrBigEndian depends on them when the
                // multi-byte fields are decoded.
                HdrMajorVersion = data[OFFSET_HDR_VMAJOR];
                HdrMinorVersion = data[OFFSET_HDR_VMINOR];
                // Format 0.0 is accepted. Otherwise a header major version above 2, such as 3,
                // fails the parse, and Create then returns null.
                if (!IsOldHdrVersion && HdrMajorVersion > CurrentHdrSupportedVersion) return false;

                // A flag of 0 or 1 means big-endian body. A flag of 2 or more means little-endian
                // body. This must run before the reads below, since 0.0 headers take their byte
                // order from it.
                BodyBigEndian = data[OFFSET_ENDIAN] < USE_LITTLE_ENDIAN;
                PortIdx = data[OFFSET_PORTIDX];
                PortID = Helper.GetUInt32(data, OFFSET_PORTID, HdrBigEndian);
                MajorVersion = Helper.GetInt16(data, OFFSET_VMAJOR, HdrBigEndian);
                MinorVersion = Helper.GetInt16(data, OFFSET_VMINOR, HdrBigEndian);
                TimeStamp = Helper.GetUInt64(data, OFFSET_TS, HdrBigEndian);
                TotalSize = Helper.GetUInt32(data, OFFSET_SIZE, HdrBigEndian);
                HeaderLength = ExpectedHeaderLength;

                return true;
            }
            catch { }
            return false;
        }

        protected bool Init(byte[] data)
        {
            try
            {
                if (data.Length < ExpectedHeaderLength) return false;
                HdrMajorVersion = data[OFFSET_HDR_VMAJOR];
                HdrMinorVersion = data[OFFSET_HDR_VMINOR];
                if (!IsOldHdrVersion && HdrMajorVersion > CurrentHdrSupportedVersion) return false;

                BodyBigEndian = data[OFFSET_ENDIAN] < USE_LITTLE_ENDIAN;
                PortIdx = data[OFFSET_PORTIDX];
                PortID = Helper.GetUInt32(data, OFFSET_PORTID, HdrBigEndian);
                MajorVersion = Helper.GetInt16(data, OFFSET_VMAJOR, HdrBigEndian);
                MinorVersion = Helper.GetInt16(data, OFFSET_VMINOR, HdrBigEndian);
                TimeStamp = Helper.GetUInt64(data, OFFSET_TS, HdrBigEndian);
                TotalSize = Helper.GetUInt32(data, OFFSET_SIZE, HdrBigEndian);
                HeaderLength = ExpectedHeaderLength;

                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// No CRC bytes are added; the CRC property always reports 0.
        /// </summary>
        public override List<byte> convertToByteListWithCRC()
        {
            return convertToByteListWithoutCRC();
        }

        public override List<byte> convertToByteListWithoutCRC()
        {
            List<byte> res = base.convertToByteListWithoutCRC();
            res.Add(PortID, HdrBigEndian);
            res.Add(MajorVersion, HdrBigEndian);
            res.Add(MinorVersion, HdrBigEndian);
            res.Add(TimeStamp, HdrBigEndian);
            res.Add(TotalSize, HdrBigEndian);
            // Only these four one-byte fields bypass the header byte order.
            res.Add(BodyBigEndian ? USE_BIG_ENDIAN : USE_LITTLE_ENDIAN);
            res.Add(PortIdx);
            res.Add(HdrMajorVersion);
            res.Add(HdrMinorVersion);

            return res;
        }

        public override string ToString()
        {
            // The format argument indices differ from the display order. PortID is shown in hex,
            // for example "Port 0x1A[0] V 2.0 Size 124 @ …".
            return string.Format("Port 0x{2:X}[{3}] V {0}.{1} Size {4} @ {5}", MajorVersion, MinorVersion, PortID, PortIdx, TotalSize, TimeStamp);
        }
    }
}
