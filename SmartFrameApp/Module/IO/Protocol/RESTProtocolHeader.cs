/*
 * Parses and writes the fixed-layout header of a REST message: a four-byte start pattern, the
 * header length, major and minor version, request type, 16-bit payload size and result code, a
 * 32-bit channel and a length-prefixed UTF-8 section name. Create parses a List<byte> or byte[]
 * through Init, which validates the pattern and lengths before reading fields at the OFFSET_
 * positions. convertToByteListWithoutCRC writes the same fields in the same order and patches the
 * length byte afterwards. No CRC is used, so both serialisation methods return the same bytes.
 */
using SmartFrame.Basic;
using SmartFrame.Basic.HttpClient.Interfaces;
using SmartFrame.Basic.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SmartFrame.App.Module.IO.Protocol
{
    /// <summary>
    /// Provide access to data and functionality of a single RESTProtocol-Header
    /// </summary>
    public class RESTProtocolHeader : ProtocolHeader
    {
        public const byte MinSupportedVersion = 0;
        public const byte MaxSupportedVersion = 2;

        /// <summary>
        /// Version number of the current supported protocol revision.
        /// </summary>
        public const byte CurrentSupportedVersion = 2;

        /// <summary>
        /// Byte positions in the serialised header; the section text starting at 17 is the only
        /// variable-length part, and its byte count is stored at 16.
        /// </summary>
        public const int OFFSET_PATTERN = 0;
        public const int OFFSET_HDRSIZE = 4;
        public const int OFFSET_VMAJOR = 5;
        public const int OFFSET_VMINOR = 6;
        public const int OFFSET_REQUESTTYPE = 7;
        public const int OFFSET_PAYLOADSIZE = 8;
        public const int OFFSET_RESULT = 10;
        public const int OFFSET_CHANNEL = 12;
        public const int OFFSET_SECTION_LENGTH = 16;
        public const int OFFSET_SECTION = 17;

        static readonly byte[] startPattern = new byte[] { 0x52, 0x45, 0x53, 0x54 };

        #region ProtocolHeader abstract implmenentation

        /// <summary>
        /// Expected minimal length of this header
        /// </summary>
        public override byte ExpectedHeaderLength
        {
            // 17 is the fixed part before the section text (4+1+1+1+1+2+2+4+1 bytes), so a header
            // with an empty section is exactly 17 bytes long.
            get { return OFFSET_SECTION; }
        }

        public override byte StartPattern
        {
            get { return startPattern[0]; }
        }

        public override UInt16 CRC
        {
            get { return 0; }
        }

        #endregion ProtocolHeader abstract implmenentation

        #region Properties

        /// <summary>
        /// Major-Version
        /// </summary>
        public virtual byte MajorVersion
        {
            get { return this.ProtocolVersion; }
            set { this.ProtocolVersion = Convert.ToByte(Math.Abs(value)); }
        }

        public virtual byte MinorVersion { get; set; }

        public virtual RequestType Type { get; set; }

        /// <summary>
        /// Ergebnis-Code (200,400 etc)
        /// </summary>
        public virtual UInt16 Result { get; set; }

        public virtual Int32 Channel { get; set; }
        public virtual String Section { get; set; }

        #endregion Properties

        #region Computed

        /// <summary>
        /// AppProtool-Type als enumeration
        /// </summary>
        public ApplicationProtocolType ApplicationProtocolType
        {
            get { return ApplicationProtocolType.RESTMsg; }
        }

        /// <summary>
        /// AppProtool-Type als byte
        /// </summary>
        public byte ApplicationProtocolTypeAsByte
        {
            get { return 99; }
        }

        /// <summary>
        /// Header plus payload, e.g. 20 + 100 = 120; Convert.ToUInt16 throws OverflowException when
        /// the sum exceeds 65535.
        /// </summary>
        public UInt16 TotalSize
        {
            get { return Convert.ToUInt16(Convert.ToUInt16(HeaderLength) + PayloadLength); }
        }

        #endregion Computed

        #region Static

        /// <summary>
        /// Create a RESTProtocolHeader
        /// </summary>
        public static RESTProtocolHeader Create(object data = null)
        {
            try
            {
                //create default instance
                RESTProtocolHeader ret = new RESTProtocolHeader();
                // A null argument yields a default header with version 2.0; an argument that is
                // neither a List<byte> nor a byte[] also returns that unparsed default.
                if (data == null)
                    return ret;

                if (data is List<byte>)
                    if (!ret.Init(data as List<byte>))
                        return null;

                if (data is byte[])
                    if (!ret.Init(data as byte[]))
                        return null;

                return ret;
            }
            catch { }
            return null;
        }

        #endregion Static

        /// <summary>
        /// Default constructor
        /// </summary>
        protected RESTProtocolHeader()
        {
            MajorVersion = CurrentSupportedVersion;
            MinorVersion = 0;
        }

        /// <summary>
        /// Init this instance by the given data
        /// </summary>
        protected bool Init(List<byte> data)
        {
            return Init(data.ToArray());
        }

        /// <summary>
        /// Init this instance by the given data
        /// </summary>
        protected bool Init(byte[] data)
        {
            // Data must hold the 17 fixed bytes plus the section length stored at offset 16, and
            // must begin with the start pattern; a short array fails the first length check before
            // data[16] is read, and any exception while parsing also gives false.
            try
            {
                //sanity check start-pattern
                if ((data.Length < ExpectedHeaderLength) || (data.Length < ExpectedHeaderLength + data[OFFSET_SECTION_LENGTH]) || !IsStartPattern(data))
                    return false;

                // The length stored in the data overrides the computed one, so a header with extra
                // trailing fields still parses; e.g. section "abc" gives 17 + 3 = 20 at offset 4.
                this.HeaderLength = data[OFFSET_HDRSIZE];

                // header-length can be different for newer version.
                // so override expected length with available length
                if (data.Length < HeaderLength)
                    return false;

                this.MajorVersion = data[OFFSET_VMAJOR];
                this.MinorVersion = data[OFFSET_VMINOR];

                // 16- and 32-bit fields are read with the same false flag that
                // convertToByteListWithoutCRC uses for writing, so parsing and writing agree on
                // byte order.
                this.PayloadLength = Helper.GetUInt16(data, OFFSET_PAYLOADSIZE, false);
                this.Result = Helper.GetUInt16(data, OFFSET_RESULT, false);

                // The request-type byte is cast without a range check, so unknown values become
                // unnamed RequestType values.
                this.Type = (RequestType)data[OFFSET_REQUESTTYPE];
                this.Channel = Helper.GetInt32(data, OFFSET_CHANNEL, false);
                this.Section = Encoding.UTF8.GetString(data, OFFSET_SECTION, data[OFFSET_SECTION_LENGTH]);

                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Convert this instance to a List of bytes
        /// </summary>
        /// <returns></returns>
        public override List<byte> convertToByteListWithCRC()
        {
            return convertToByteListWithoutCRC();
        }

        /// <summary>
        /// Convert this instance to a List of bytes
        /// </summary>
        /// <returns></returns>
        public override List<byte> convertToByteListWithoutCRC()
        {
            // The HeaderLength written here is a placeholder that is overwritten once the section
            // has been appended.
            var buffer = new List<byte>(startPattern);

            buffer.Add(this.HeaderLength);
            buffer.Add(this.MajorVersion);
            buffer.Add(this.MinorVersion);
            buffer.Add((byte)Type);
            buffer.Add(this.PayloadLength, false);
            buffer.Add(this.Result, false);
            buffer.Add(this.Channel, false);
            var utf8data = Encoding.UTF8.GetBytes(this.Section ?? string.Empty);
            // Convert.ToByte throws OverflowException for a section longer than 255 UTF-8 bytes,
            // and the header-length patch below throws once the whole header exceeds 255 bytes.
            buffer.Add(Convert.ToByte(utf8data.Length));
            buffer.AddRange(utf8data);

            //correct header-length
            buffer[OFFSET_HDRSIZE] = Convert.ToByte(buffer.Count);

            //return
            return buffer;
        }

        public static bool IsSupportedVersion(byte[] data)
        {
            // Only the major version at offset 5 is checked, and the lower bound 0 always holds
            // for a byte; data shorter than 6 bytes throws IndexOutOfRangeException.
            return ((data[OFFSET_VMAJOR] >= MinSupportedVersion) && (data[OFFSET_VMAJOR] <= MaxSupportedVersion));
        }

        /// <summary>
        /// Check if the given day begins with a valild start-pattern
        /// </summary>
        public static bool IsStartPattern(byte[] data)
        {
            // A null or too-short array is rejected before any byte is indexed.
            if ((data?.Length ?? 0) < startPattern.Length)
                return false;

            return
                (data[0] == startPattern[0]) && // R
                (data[1] == startPattern[1]) && // E
                (data[2] == startPattern[2]) && // S
                (data[3] == startPattern[3]);   // T
        }

        #region string representation

        public override string ToString()
        {
            // Size shows the header length and the header-plus-payload total, e.g. "Size 20/120".
            return $"REST V {MajorVersion}.{MinorVersion} {Section} {Type} Size {HeaderLength}/{TotalSize} => {Result}";
        }

        #endregion string representation
    }
}
