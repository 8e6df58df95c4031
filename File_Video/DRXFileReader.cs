/*
 * Reads a binary recording made of a file header followed by a chain of chunks, and decodes CAN
 * and port-data payloads from it. Open wraps the stream and checks the header, which is read on
 * first access and cached in _Header; a FileType of 0 marks the cache as empty. Reading the header
 * leaves the stream just past it, so SetChunkPos(0) must be called before the first ReadChunk to
 * reach the first chunk. Each ReadChunk decodes a 16-byte descriptor and then the payload type it
 * names. The static helpers then pull channel and timestamps out of a chunk.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows;
using SmartFrame.Basic;
using SmartFrame.Basic.Protocol;
using SmartFrame.App.Module.IO.Protocol;

namespace SmartFrame.Modules.File.Video
{
    public class DRXFileReader
    {
        public struct DrxChunk
        {
            public ChunkDescriptor Descriptor;
            public object Payload;
        }

        #region EntryPoints
        /// <summary>
        /// Accessing Header here reads it from offset 0. The file type must match the expected
        /// value, the major version must be 1 and the minor version 0; otherwise the reader is
        /// closed and false is returned.
        /// </summary>
        public bool Open(FileStream fs)
        {
            br = new BinaryReader(fs);
            if (Header.FileType != 0x20585244 ||
                Header.MajorVersion != 0x01 ||
                Header.MinorVersion > 0x00)
            {
                Close();
                return false;
            }
            return true;
        }

        public void Close()
        {
            // Clears the cached header field directly so the next Open reads it afresh.
            _Header.FileType = 0;
            // Closing the BinaryReader also closes the FileStream that was passed to Open.
            if (br != null) br.Close();
            br = null;
        }

        public bool SetChunkPos(long chunkIdx)
        {
            // Only index 0 is supported: it seeks to the end of the file descriptor plus the
            // header's OffsetFirstChunk. Any other index returns false without moving the stream.
            if (chunkIdx == 0)
            {
                br.BaseStream.Seek(FileDescriptor.SizeOf + Header.OffsetFirstChunk, SeekOrigin.Begin);
                return true;
            }

            return false;
        }
        #endregion

        public bool IsEOF
        {
            get
            {
                // Also true once Close has run, so a read loop that checks IsEOF stops after the
                // reader is closed.
                return br == null || br.BaseStream.Position >= br.BaseStream.Length;
            }
        }

        public FileDescriptor Header
        {
            get
            {
                // Lazy read: the first access after Open or Close seeks to 0 and fills the cache.
                if (IsHeaderEmpty(_Header)) {
                    ReadHeader(ref _Header, br);
                }

                return _Header;
            }
        }

        public bool ReadChunk(ref DrxChunk cd)
        {
            // Reads from wherever the stream currently is, so the calls must follow each other in
            // chunk order.
            return ReadChunk(ref cd, br, br.BaseStream.Position);
        }

        public static ulong TimestampFromChunk(DrxChunk cd)
        {
            // A null or unrecognised payload falls through both type checks and yields 0.
            if (cd.Payload is DrxChunkSMSPortPayload) {
                var drxChunkSMSPortPayload = (DrxChunkSMSPortPayload)cd.Payload;
                return drxChunkSMSPortPayload.TimeStamp;
            }
            if (cd.Payload is DrxChunkCanPayload) {
                var drxChunkCanPayload = (DrxChunkCanPayload)cd.Payload;
                return drxChunkCanPayload.TimeStamp;
            }
            return 0;
        }

        public static bool GetChunkInfo(DrxChunk cd, out uint channel, out UInt64 ntpTs, out UInt64 drxTs)
        {
            // For port data, ntpTs is the measurement time decoded from the payload body and drxTs
            // is the chunk's own stamp. For CAN, both outputs receive the same TimeStamp field.
            if (cd.Payload is DrxChunkSMSPortPayload) {
                var pl = (DrxChunkSMSPortPayload)cd.Payload;
                channel = pl.CH;
                ntpTs = pl.TimeStampPayload;
                drxTs = pl.TimeStamp;
                return true;
            }
            else if (cd.Payload is DrxChunkCanPayload) {
                var pl = (DrxChunkCanPayload)cd.Payload;
                channel = pl.CAN;
                ntpTs = pl.TimeStamp;
                drxTs = pl.TimeStamp;
                return true;
            }
            channel = 0;
            ntpTs = drxTs = 0;
            return false;
        }

        #region Private Stuff
        private FileDescriptor _Header;
        private System.IO.BinaryReader br;

        /// <summary>
        /// Fields in the order they are read from the file, except TimeStamp.
        /// </summary>
        public struct DrxChunkCanPayload
        {
            public uint ReturnReadValue;
            public uint CANTime;
            public uint CAN;
            public uint Ident;
            public uint DataLength;
            public byte[] Data;
            public ulong TimeStamp;
        }

        /// <summary>
        /// The fields up to Data are read in file order; TimeStampPayload and Header are worked out
        /// from Data after it is read.
        /// </summary>
        public struct DrxChunkSMSPortPayload
        {
            public ulong TimeStamp;
            public ulong TimeStampPayload;
            public uint CH;
            public uint PortID;
            public byte PortIdx;
            public byte Reserved1;
            public byte Reserved2;
            public byte Reserved3;
            public uint DataLength;
            public byte[] Data;
            public PortDataProtocolHeader Header;
        }

        /// <summary>
        /// The descriptor layout is a 4-byte previous offset, a sync byte, type, version, a
        /// reserved byte, a 4-byte payload size, 2 reserved bytes and a 2-byte payload offset. A
        /// wrong sync byte returns false with the stream just past that byte.
        /// </summary>
        private static bool ReadChunk(ref DrxChunk cd, BinaryReader br, long pos, bool withPayload = true)
        {
            if (br.BaseStream.Position != pos)
                br.BaseStream.Seek(pos, System.IO.SeekOrigin.Begin);
            cd.Descriptor.OffsetPreviousChunk = br.ReadInt32();
            cd.Descriptor.MagicSyncByte = br.ReadByte();
            if (0x7E != cd.Descriptor.MagicSyncByte)
                return false;
            cd.Descriptor.ChunkType = br.ReadByte();
            cd.Descriptor.Version = br.ReadByte();
            cd.Descriptor.Res0 = br.ReadByte();
            cd.Descriptor.PayloadSize = br.ReadInt32();
            cd.Descriptor.Reserve = br.ReadUInt16();
            cd.Descriptor.PayloadOffset = br.ReadUInt16();
            if (withPayload)
            {
                var curpos = br.BaseStream.Position;
                if (cd.Descriptor.PayloadOffset != 0)
                {
                    // PayloadOffset is counted from the end of the descriptor.
                    br.BaseStream.Seek(cd.Descriptor.PayloadOffset, System.IO.SeekOrigin.Current);
                }
                if (ReadChunkPayload(ref cd, br))
                    return true;
                // On a failed payload the stream jumps to the next chunk. With the descriptor
                // ending at 116, PayloadOffset 0 and PayloadSize 40, the next chunk starts at 156.
                // On success the stream is left where the payload reader stopped.
                br.BaseStream.Seek(curpos + cd.Descriptor.PayloadSize + cd.Descriptor.PayloadOffset, System.IO.SeekOrigin.Begin);

                return false;
            }
            else
            {
                // Header-only reads skip the offset and the payload in one seek.
                br.BaseStream.Seek(cd.Descriptor.PayloadSize + cd.Descriptor.PayloadOffset, System.IO.SeekOrigin.Current);

            }
            return true;
        }

        private bool IsHeaderEmpty(FileDescriptor fd)
        {
            return (fd.FileType == 0);
        }

        private void SetHeaderEmpty(FileDescriptor fd)
        {
            fd.FileType = 0;
        }

        /// <summary>
        /// Fields are read in the order 4, 1, 1, 2, then four 8-byte values, then 4, 2 and 2 bytes.
        /// A file shorter than that makes BinaryReader throw rather than return false.
        /// </summary>
        private static bool ReadHeader(ref FileDescriptor fd, BinaryReader br)
        {
            br.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
            fd.FileType = br.ReadUInt32();
            fd.MajorVersion = br.ReadByte();
            fd.MinorVersion = br.ReadByte();
            fd.Reserve = br.ReadUInt16();
            fd.FileTime = br.ReadInt64();
            fd.TimeStamp = br.ReadInt64();
            fd.TimeStampFrequency = br.ReadInt64();
            fd.FilePositionOfLastChunk = br.ReadInt64();
            fd.Reserve2 = br.ReadUInt32();
            fd.Reserve3 = br.ReadUInt16();
            fd.OffsetFirstChunk = br.ReadUInt16();
            return true;
        }

        private static bool ReadChunkPayload(ref DrxChunk cd, BinaryReader br)
        {
            // Types 1 and 2 are both CAN, and type 1 has a minimum data length of 8 bytes. Any
            // other type returns false, so ReadChunk then skips to the next chunk.
            switch (cd.Descriptor.ChunkType) {
                case 1:
                    return ReadChunkCANPayload(ref cd, br, 8);
                case 2:
                    return ReadChunkCANPayload(ref cd, br, 0);
                case 3:
                    return ReadChunkSMSPortPayload(ref cd, br);
            }
            return false;
        }

        private static bool ReadChunkCANPayload(ref DrxChunk cd, BinaryReader br, int minDataLength = 0)
        {
            var pl = new DrxChunkCanPayload();
            pl.ReturnReadValue = br.ReadUInt32();
            pl.CANTime = br.ReadUInt32();
            pl.CAN = br.ReadUInt32();
            pl.Ident = br.ReadUInt32();
            pl.DataLength = br.ReadUInt32();
            // Data is padded up to a multiple of 8: DataLength 5 gives 8, 9 gives 16 and 0 gives
            // 0. For type 1 the minimum then raises a length of 0 to 8.
            long paddedLen = ((long)pl.DataLength + 7) / 8 * 8;
            if (paddedLen < minDataLength)
                paddedLen = minDataLength;
            // Checked before allocating, so an oversized length fails instead of creating a huge
            // buffer.
            if (!FitsInStream(paddedLen, br))
                return false;
            var dataLen = (int)paddedLen;
            pl.Data = new byte[dataLen];
            int result = br.Read(pl.Data, 0, dataLen);
            cd.Payload = pl;
            // The payload is stored even after a short read, but false is then returned.
            return result == dataLen;
        }

        private static bool ReadChunkSMSPortPayload(ref DrxChunk cd, BinaryReader br)
        {
            var pl = new DrxChunkSMSPortPayload();
            pl.TimeStamp = br.ReadUInt64();
            pl.CH = br.ReadUInt32();
            pl.PortID = br.ReadUInt32();
            pl.PortIdx = br.ReadByte();
            pl.Reserved1 = br.ReadByte();
            pl.Reserved2 = br.ReadByte();
            pl.Reserved3 = br.ReadByte();
            pl.DataLength = br.ReadUInt32();
            // Same 8-byte padding as the CAN data, with no minimum.
            long paddedLen = ((long)pl.DataLength + 7) / 8 * 8;
            if (!FitsInStream(paddedLen, br))
                return false;
            var dataLen = (int)paddedLen;
            pl.Data = new byte[dataLen];
            int result = br.Read(pl.Data, 0, dataLen);
            // The protocol header is parsed from the data and gives the endianness that
            // ReadTSFromPortPayload uses.
            pl.Header = PortDataProtocolHeader.Create(pl.Data);
            pl.TimeStampPayload = ReadTSFromPortPayload(pl);
            cd.Payload = pl;
            return result == dataLen;
        }

        private static bool FitsInStream(long length, BinaryReader br)
        {
            // The first limit allows the cast to int that callers make; the second requires the
            // bytes to still be in the stream after the current position.
            return length <= int.MaxValue &&
                   length <= br.BaseStream.Length - br.BaseStream.Position;
        }

        private static UInt64 ReadTSFromPortPayload(DrxChunkSMSPortPayload cdp)
        {
            // Only port ID 88 carries a measurement timestamp; every other port returns 0.
            if (cdp.PortID == 88) {
                uint s, f;
                s = Helper.GetUInt32(cdp.Data, Port88DataProtocolHeader.OFFSET_TIMESTAMPOFMEASUREMENT, cdp.Header.BodyBigEndian);
                f = Helper.GetUInt32(cdp.Data, Port88DataProtocolHeader.OFFSET_TIMESTAMPOFMEASUREMENT + 4, cdp.Header.BodyBigEndian);
                // With a little-endian body the two words are swapped, so the seconds come from
                // the second word and the fraction from the first.
                if (!cdp.Header.BodyBigEndian) {
                    uint tmp = s;
                    s = f;
                    f = tmp;
                }

                return MiscTimestampConverter.ntp_timestamp_to_system_time(s, f);
            }
            return 0;
        }

        #endregion
    }
}
