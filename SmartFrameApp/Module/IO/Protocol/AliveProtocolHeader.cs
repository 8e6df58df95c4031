/*
 * Builds and parses the four-byte header of Alive messages: major version, minor version and two
 * zero bytes, appended after whatever the base class writes. Create returns a default header at
 * version 3.0 when given null. Otherwise it initialises the header from a (major, minor) tuple or
 * from a byte list. It returns null when the major version falls outside 3..3, the list is shorter
 * than four bytes, or an exception occurs. MajorVersion is stored in the base ProtocolVersion.
 */
using System;
using System.Collections.Generic;

namespace SmartFrame.App.Module.IO.Protocol {
    public class AliveProtocolHeader : ProtocolHeader {
        public const byte MinSupportedVersion = 0x3;
        public const byte MaxSupportedVersion = 0x3;
        public const byte CurrentSupportedVersion = 0x3;

        public override byte ExpectedHeaderLength { get { return 0x04; } }
        public override byte StartPattern { get { return 0x00; } }
        public override ushort CRC { get => 0; }

        public byte MajorVersion { get => ProtocolVersion; private set => ProtocolVersion = value; }
        public byte MinorVersion { get; private set; }
        public ApplicationProtocolType ApplicationProtocolType {
            get { return ApplicationProtocolType.Alive; }
        }
        public byte ApplicationProtocolTypeAsByte { get { return (byte)ApplicationProtocolType; } }


        static public AliveProtocolHeader Create( object data = null ) {
            try {
                AliveProtocolHeader result = new AliveProtocolHeader();
                if ( null == data )
                    return result;
                // Input of any other type passes both checks and yields the default 3.0 header.
                if ( data is Tuple<byte,byte> && !result.Init((data as Tuple<byte,byte>).Item1,(data as Tuple<byte,byte>).Item2) )
                    return null;
                if ( data is List<byte> && !result.Init(data as List<byte>) )
                    return null;
                return result;
            }
            catch {
            }
            return null;
        }

        protected AliveProtocolHeader()
            : base() {
            MajorVersion = MaxSupportedVersion;
            MinorVersion = 0;
        }

        private bool Init(List<byte> data) {
            // The list's first two bytes are read as major and minor version, and bytes 2 and 3
            // are not read, so {3,1,0,0} gives version 3.1.
            if (data.Count < ExpectedHeaderLength)
                return false;
            MajorVersion = data[0];
            MinorVersion = data[1];
            HeaderLength = ExpectedHeaderLength;
            // The fields are set before the range check, but Create discards a header that fails
            // it.
            return (MajorVersion >= MinSupportedVersion) && (MajorVersion <= MaxSupportedVersion);
        }

        private bool Init(byte VerMajor, byte VerMinor) {
            MajorVersion = VerMajor;
            MinorVersion = VerMinor;
            HeaderLength = ExpectedHeaderLength;
            return (MajorVersion >= MinSupportedVersion) && (MajorVersion <= MaxSupportedVersion);
        }


        public override List<Byte> convertToByteListWithCRC() {
            return this.convertToByteListWithoutCRC();
        }

        public override List<Byte> convertToByteListWithoutCRC() {
            List<Byte> Result = base.convertToByteListWithoutCRC();
            Result.Add(MajorVersion);
            Result.Add(MinorVersion);
            // Two zero padding bytes fill out the four-byte header length.
            Result.Add(0);
            Result.Add(0);
            return Result;
        }

        public override string ToString() {
            return String.Format("V {0}.{1}",
								 MajorVersion,
                                 MinorVersion
                                );
        }
    }
}
