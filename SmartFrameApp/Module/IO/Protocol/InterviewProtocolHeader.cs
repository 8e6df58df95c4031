using SmartFrame.Basic;
using SmartFrame.Basic.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartFrame.App.Module.IO.Protocol
{
    /// <summary>
    /// Provide access to data and functionality of a single interview-message header
    /// </summary>
    public class InterviewProtocolHeader : ProtocolHeader
    {
        /// <summary>
        /// The only major version this header accepts and stores.
        /// </summary>
        public const byte DummyMajorVersion = 1;

        public const byte MinSupportedVersion = 1;
        public const byte MaxSupportedVersion = 2;

        /// <summary>
        /// Version number of the current supported protocol revision.
        /// </summary>
        public const byte CurrentSupportedVersion = 2;

        #region ProtocolHeader abstract implmenentation

        /// <summary>
        /// Expected minimal length of the Header
        /// </summary>
        public override byte ExpectedHeaderLength
        {
            get { return 2; }
        }

        /// <summary>
        /// Startpattern (not needed here)
        /// </summary>
        public override byte StartPattern
        {
            get { return 0; }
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
        public byte MajorVersion
        {
            get { return this.ProtocolVersion; }
            // The setter ignores its value and always stores DummyMajorVersion, so MajorVersion is
            // always 1.
            private set { this.ProtocolVersion = DummyMajorVersion; }
        }

        /// <summary>
        /// Minor-Version
        /// </summary>
        public byte MinorVersion { get; private set; } = DummyMajorVersion;

        #endregion Properties

        #region Computed

        /// <summary>
        /// AppProtool-Type als enumeration
        /// </summary>
        public ApplicationProtocolType ApplicationProtocolType
        {
            get { return ApplicationProtocolType.Interview; }
        }

        /// <summary>
        /// AppProtool-Type als byte
        /// </summary>
        public byte ApplicationProtocolTypeAsByte
        {
            get { return 9; }
        }

        #endregion Computed

        #region Static

        /// <summary>
        /// Create an InterviewProtocolHeader
        /// </summary>
        public static InterviewProtocolHeader Create(object data = null)
        {
            try
            {
                //create default instance
                InterviewProtocolHeader ret = new InterviewProtocolHeader();
                if (data == null)
                    return ret;

                // A tuple gives major and minor directly; a List<byte> gives the version from its
                // first two bytes.
                if ((data is Tuple<byte, byte>) && !ret.Init((data as Tuple<byte, byte>).Item1, (data as Tuple<byte, byte>).Item2))
                    return null;

                if ((data is List<byte>) && !ret.Init(data as List<byte>))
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
        protected InterviewProtocolHeader()
        {
            MajorVersion = DummyMajorVersion;
            // Minor defaults to 2, the current version, while major stays 1.
            MinorVersion = DummyMajorVersion + 1;// 2
        }

        /// <summary>
        /// init this instance by the given data
        /// </summary>
        private bool Init(List<byte> data)
        {
            if (data.Count < ExpectedHeaderLength)
                return false;

            // The version is read as a UInt16 and cut to its low byte; only 1 and 2 are accepted.
            this.MinorVersion = (byte)data.GetUInt16(0);
            this.HeaderLength = ExpectedHeaderLength;

            return ((MinorVersion >= MinSupportedVersion) && (MinorVersion <= MaxSupportedVersion));
        }

        /// <summary>
        /// init this instance by the given data
        /// </summary>
        private bool Init(byte verMajor, byte verMinor)
        {
            this.MajorVersion = verMajor;
            this.MinorVersion = verMinor;
            this.HeaderLength = ExpectedHeaderLength;

            // MajorVersion is always 1 after the setter, so this check always succeeds whatever
            // verMajor was.
            return ((MajorVersion == DummyMajorVersion) && (MajorVersion >= MinSupportedVersion) && (MajorVersion <= MaxSupportedVersion));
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
            // The version is written as minor byte then zero, two bytes matching
            // ExpectedHeaderLength, after whatever the base writes.
            var ret = base.convertToByteListWithoutCRC();
            ret.Add(this.MinorVersion);
            ret.Add(0);

            return ret;
        }

        #region string representation

        public override string ToString()
        {
            return String.Format("V {0}.{1}", this.MajorVersion, this.MinorVersion);
        }

        #endregion string representation
    }
}
