/*
 * Walks an AVI RIFF file to collect, for each H.264 or H.265 video stream, a per-sample timestamp
 * carried as text in SEI user data. AnalyzeTS checks the file type and hands top-level elements to
 * ProcessMainChunk and ProcessMainlList, which route "hdrl" and "movi" lists to their own
 * handlers. Each "strl" list in hdrl fills CurrentChunks and, when it has a supported strh and a
 * strf, becomes a VideoStreamData keyed "ixNN" by stream position. In movi, "ixNN" index chunks
 * and mapped sample chunks reach that same entry, and HandleSample appends one timestamp per
 * sample. The handlers share MainRiff, ExpectedChunks, CurrentChunks and StreamCount, so they
 * depend on the nesting order of the walk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using static AviParser.AviParserHelper;

namespace AviParser
{
    public class AviRiffParser : RiffParser
    {

        #region Internal use for VideoStreamData
        private const byte AVI_INDEX_OF_INDEXES = 0x00; // when each entry in aIndex array points to an index chunk
        private const byte AVI_INDEX_OF_CHUNKS = 0x01; // when each entry in aIndex array points to a chunk in the file
        private const byte AVI_INDEX_IS_DATA = 0x80;
        /// <summary>
        /// Index subtype that, with index type AVI_INDEX_OF_CHUNKS, selects the field layout with a
        /// second offset in each entry.
        /// </summary>
        private const byte AVI_INDEX_2FIELD = 0x01;
        #endregion
        #region Internal use of Avi Chunks

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AviMainHeader
        {
            /// <summary>
            /// fcc and cb stay at their defaults, because Bytes2AviMainHeader reads only the
            /// payload that follows the chunk id and size.
            /// </summary>
            public FourCC fcc;
            public UInt32 cb;
            public UInt32 dwMicroSecPerFrame;
            public UInt32 dwMaxBytesPerSec;
            public UInt32 dwPaddingGranularity;
            public UInt32 dwFlags;
            public UInt32 dwTotalFrames;
            public UInt32 dwInitialFrames;
            public UInt32 dwStreams;
            public UInt32 dwSuggestedBufferSize;
            public UInt32 dwWidth;
            public UInt32 dwHeight;
            /// <summary>
            /// The four reserved fields are not read and remain zero.
            /// </summary>
            public UInt32 dwReserved0;
            public UInt32 dwReserved1;
            public UInt32 dwReserved2;
            public UInt32 dwReserved3;
        }
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AviStrhChunk
        {
            /// <summary>
            /// Filled from the first eight payload bytes; strmFormatFCC later selects the
            /// SampleParser.
            /// </summary>
            public FourCC strmTypeFCC;
            public FourCC strmFormatFCC;
            public UInt32 dwFlags;
            public UInt16 wPriority;
            public UInt16 wLanguage;
            public UInt32 dwInitialFrames;
            public UInt32 dwScale;
            public UInt32 dwRate; /* dwRate / dwScale == samples/second */
            public UInt32 dwStart;
            public UInt32 dwLength; /* In units above... */
            public UInt32 dwSuggestedBufferSize;
            public UInt32 dwQuality;
            public UInt32 dwSampleSize;
            /// <summary>
            /// dwTop through dwRight are not read by Bytes2AviStrhchunk and remain zero.
            /// </summary>
            public UInt32 dwTop;
            public UInt32 dwLeft;
            public UInt32 dwBottom;
            public UInt32 dwRight;
        }
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AviStrfChunk
        {
            public UInt32 biSize;
            public Int32 biWidth;
            public Int32 biHeight;
            public UInt16 biPlanes;
            public UInt16 biBitCount;
            public UInt32 biCompresion;
            public UInt32 biSizeImage;
            public Int32 biXPelsPerMeter;
            public Int32 biYPelsPerMeter;
            public UInt32 biClrUsed;
            public UInt32 biClrImportant;
        };
        /// <summary>
        /// Maps sample chunk ids of streams 00 to 03 (both "dc" and "db" suffixes) to the "ixNN"
        /// key under which that stream's VideoStreamData is stored. Samples of higher-numbered
        /// streams have no entry and are skipped.
        /// </summary>
        static private Dictionary<string, string> _moviTypeConvertTable = new Dictionary<string, string>
        {
            { "00dc","ix00"},{ "00db","ix00"},{ "01dc","ix01"},{ "01db","ix01"},
            { "02dc","ix02"},{ "02db","ix02"},{ "03dc","ix03"},{ "03db","ix03"},
        };

        static private string MoviTypeConvert(string type)
        {
            // An unknown type yields an empty string, which is never a stream key, so the later
            // lookup misses.
            if (false == _moviTypeConvertTable.ContainsKey(type))
            {
                return string.Empty;
            }
            return _moviTypeConvertTable[type];
        }

        /// <summary>
        /// Common header of the ODML index chunks, filled from the first 12 bytes by
        /// AviIndxChunkFactory.
        /// </summary>
        public class AvilIndxChunkHead
        {
            public UInt16 wLongsPerEntry;
            public byte bIndexSubType;
            public byte bIndexType;
            public uint nEntriesInUse;
            public UInt32 dwChunkId;
        }
        // begin_tag ODML_INDX_CHUNKS
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AviStandardIndxChunkEntry
        {
            public UInt32 dwOffset;
            public UInt32 dwSize;
            /// <summary>
            /// Derived from bit 31 of the size as read, not stored as its own field.
            /// </summary>
            public bool bIsKeyframe;
        }
        public class AviStandardIndxChunk : AvilIndxChunkHead
        {
            public ulong qwBaseOffset;
            public UInt32 dwReserved3;
            /// <summary>
            /// Holds only as many entries as fit in the chunk data, even when nEntriesInUse claims
            /// more.
            /// </summary>
            public AviStandardIndxChunkEntry[] aIndex;
        }
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AviFieldChunkEntry
        {
            public UInt32 dwOffset;
            public UInt32 dwSize;
            public UInt32 dwOffsetField2;
            public bool bIsKeyframe;
        }
        public class AviFieldIndxChunk : AvilIndxChunkHead
        {
            public ulong qwBaseOffset;
            public UInt32 dwReserved3;
            public AviFieldChunkEntry[] aIndex;
        }
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct AviSuperIndxChunkEntry
        {
            /// <summary>
            /// Read as two little-endian 32-bit halves, low half first.
            /// </summary>
            public ulong qwOffset;
            public UInt32 dwSize;
            public UInt32 dwDuration;
        }
        public class AviSuperIndxChunk : AvilIndxChunkHead
        {
            public AvilIndxChunkHead Head;
            public UInt32 dwReserved1;
            public UInt32 dwReserved2;
            public UInt32 dwReserved3;
            public AviSuperIndxChunkEntry[] aIndex;
        }
        // end_tag
        class VideoStreamData
        {
            public AviStrhChunk Strh = default(AviStrhChunk);
            public AviStrfChunk Strf = default(AviStrfChunk);
            public AvilIndxChunkHead Indx = null;
            public List<AvilIndxChunkHead> IxList = null;
            /// <summary>
            /// One entry per HandleSample call that returns normally; 0 marks a sample without a
            /// parsable timestamp.
            /// </summary>
            public List<UInt64> Timestamps = null;
            /// <summary>
            /// Created on the first sample, from the stream's format code.
            /// </summary>
            private SampleParser parser = null;

            public VideoStreamData(AviStrhChunk strh, AviStrfChunk strf, AvilIndxChunkHead indx)
            {
                this.Strh = strh;
                this.Strf = strf;
                this.Indx = indx;
                this.IxList = new List<AvilIndxChunkHead>();
                this.Timestamps = new List<UInt64>();
            }
            /// <summary>
            /// Looks for an SEI NAL unit whose message of payload type 0xF0 holds text
            /// "Timestamp=&lt;digits&gt;;" and records the number. Each normal return adds exactly
            /// one entry, either the parsed value or 0, so Timestamps keeps the order of the
            /// samples.
            /// </summary>
            public bool HandleSample(byte[] inBytes, int length)
            {
                if (null == this.parser)
                {
                    // Create yields null only for formats other than H264 and H265, and a stream
                    // gets a VideoStreamData only after SupportStreamFomat accepted its strh, so
                    // the parser here is not null.
                    this.parser = SampleParser.Create(Strh.strmFormatFCC.ToString());
                }
                byte seiType = this.parser.SeiNalUnitType;
                byte uuidType = 0xF0;
                // read sample
                for (int i = 0; i < length;)
                {
                    // p is the index of the NAL header byte that follows a 00 00 00 01 start code,
                    // or negative when no further SEI NAL unit exists.
                    int p = parser.FindNAL(inBytes, i, length, seiType);
                    if (0 > p)
                    {
                        break;
                    }
                    // A positive q is the index of the matching payload type byte; zero or a
                    // negative value means this NAL unit has no such message.
                    int q = parser.FindSei(inBytes, p, length, uuidType);
                    if (0 < q)
                    {
                        // Example: bytes F0 11 followed by "Timestamp=123456;" give that 17-char
                        // string, then "123456;", then "123456", which parses to 123456.
                        var s = SEI2String(inBytes, q, length);
                        if (s.StartsWith("Timestamp="))
                        {
                            s = s.Substring("Timestamp=".Length);
                            s = s.Substring(0, s.IndexOf(";"));
                            UInt64 timestamp;
                            if (UInt64.TryParse(s, out timestamp))
                            {
                                this.Timestamps.Add(timestamp);
                                return true;
                            }
                        }
                        // Resumes the NAL search at the SEI message just examined, so the next
                        // FindNAL call starts past the current NAL header.
                        i = q;
                    }
                    else
                    {
                        // no valid uuid found go to next NAL AU
                        i -= (q + 1);
                    }
                }
                this.Timestamps.Add(0);
                return false;
            }

            /// <summary>
            /// Reads one length byte after the payload type byte, then converts that many following
            /// bytes one by one to chars; a length byte of 0x11 yields 17 chars. The bytes up to
            /// offset + 1 + length must lie inside the array.
            /// </summary>
            static string SEI2String(byte[] inBytes, int offset, int length)
            {
                string ret = "";
                offset = offset + 1; /* skip the already read uuid type(sei) */

                int userDataLength = inBytes[offset];
                /* now processing the next bytes */
                offset++;
                for (int i = 0; i < userDataLength; i++)
                {
                    ret = ret + string.Format("{0}", Convert.ToChar(inBytes[offset + i]));
                }
                return ret;
            }
        }
        #endregion
        /// <summary>
        /// Chooses the index class from byte 3 (index type) and byte 2 (subtype); for example, a
        /// header 04 00 00 01 gives a standard chunk index with wLongsPerEntry 4. Other index types
        /// return null, and Bytes2AviOdmlIndxChunk then returns null too.
        /// </summary>
        static private AvilIndxChunkHead AviIndxChunkFactory(byte[] inBytes, int inLength)
        {
            byte bIndexSubType = inBytes[2];
            byte bIndexType = inBytes[3];
            AvilIndxChunkHead ret;
            switch (bIndexType)
            {
                case AVI_INDEX_OF_INDEXES:
                    {
                        ret = new AviSuperIndxChunk();
                        break;
                    }
                case AVI_INDEX_OF_CHUNKS:
                    {
                        if (AVI_INDEX_2FIELD == bIndexSubType)
                        {
                            ret = new AviFieldIndxChunk();
                        }
                        else
                        {
                            ret = new AviStandardIndxChunk();
                        }
                        break;
                    }
                default:
                    return null;
            }
            // The header holds wLongsPerEntry at offset 0, entry count at 4 and chunk id at 8.
            ret.wLongsPerEntry = Bytes2UInt16(inBytes, 0);
            ret.bIndexSubType = bIndexSubType;
            ret.bIndexType = bIndexType;
            ret.nEntriesInUse = Bytes2UInt(inBytes, 4);
            ret.dwChunkId = Bytes2UInt(inBytes, 8);
            return ret;
        }
        /// <summary>
        /// Parses the avih payload as ten consecutive 32-bit fields at offsets 0 to 36, so the data
        /// must be at least 40 bytes long.
        /// </summary>
        public static AviMainHeader Bytes2AviMainHeader(byte[] inBytes, int inLength)
        {
            return new AviMainHeader
            {
                dwMicroSecPerFrame = Bytes2UInt(inBytes),
                dwMaxBytesPerSec = Bytes2UInt(inBytes, 4),
                dwPaddingGranularity = Bytes2UInt(inBytes, 8),
                dwFlags = Bytes2UInt(inBytes, 12),
                dwTotalFrames = Bytes2UInt(inBytes, 16),
                dwInitialFrames = Bytes2UInt(inBytes, 20),
                dwStreams = Bytes2UInt(inBytes, 24),
                dwSuggestedBufferSize = Bytes2UInt(inBytes, 28),
                dwWidth = Bytes2UInt(inBytes, 32),
                dwHeight = Bytes2UInt(inBytes, 36),
            };
        }
        /// <summary>
        /// Expects a payload of at least 48 bytes: two four-character codes at 0 and 4, two 16-bit
        /// fields at 12 and 14, and 32-bit fields up to offset 44.
        /// </summary>
        public static AviStrhChunk Bytes2AviStrhchunk(byte[] inBytes, int inLength)
        {
            return new AviStrhChunk
            {
                strmTypeFCC = new FourCC(inBytes),
                strmFormatFCC = new FourCC(inBytes, 4),
                dwFlags = Bytes2UInt(inBytes, 8),
                wPriority = Bytes2UInt16(inBytes, 12),
                wLanguage = Bytes2UInt16(inBytes, 14),
                dwInitialFrames = Bytes2UInt(inBytes, 16),
                dwScale = Bytes2UInt(inBytes, 20),
                dwRate = Bytes2UInt(inBytes, 24),
                dwStart = Bytes2UInt(inBytes, 28),
                dwLength = Bytes2UInt(inBytes, 32),
                dwSuggestedBufferSize = Bytes2UInt(inBytes, 36),
                dwQuality = Bytes2UInt(inBytes, 40),
                dwSampleSize = Bytes2UInt(inBytes, 44),
            };
        }
        /// <summary>
        /// Reads a 40-byte payload; width, height and the two pixels-per-meter fields use
        /// Bytes2Int, so they keep their sign.
        /// </summary>
        public static AviStrfChunk Bytes2AviStrfChunk(byte[] inBytes, int inLength)
        {
            return new AviStrfChunk
            {
                biSize = Bytes2UInt(inBytes),
                biWidth = Bytes2Int(inBytes, 4),
                biHeight = Bytes2Int(inBytes, 8),
                biPlanes = Bytes2UInt16(inBytes, 12),
                biBitCount = Bytes2UInt16(inBytes, 14),
                biCompresion = Bytes2UInt(inBytes, 16),
                biSizeImage = Bytes2UInt(inBytes, 20),
                biXPelsPerMeter = Bytes2Int(inBytes, 24),
                biYPelsPerMeter = Bytes2Int(inBytes, 28),
                biClrUsed = Bytes2UInt(inBytes, 32),
                biClrImportant = Bytes2UInt(inBytes, 36),
            };
        }
        /// <summary>
        /// Fills the subtype-specific fields after the 12-byte header. Bytes 12 to 23 hold either a
        /// base offset and a reserved word or three reserved words, so entries always start at
        /// offset 24. The count is capped by EntriesInChunk, and the method returns null when the
        /// factory does.
        /// </summary>
        public static AvilIndxChunkHead Bytes2AviOdmlIndxChunk(byte[] inBytes, int inLength)
        {
            AvilIndxChunkHead ret = AviIndxChunkFactory(inBytes, inLength);
            int p = 24;
            if (ret is AviStandardIndxChunk)
            {
                var indx = ret as AviStandardIndxChunk;
                indx.qwBaseOffset = Bytes2UInt64(inBytes, 12);
                indx.dwReserved3 = Bytes2UInt(inBytes, 20);
                // Standard entries are 8 bytes each: an offset and then a size.
                int count = EntriesInChunk(ret.nEntriesInUse, inBytes, inLength, p, 8);
                indx.aIndex = new AviStandardIndxChunkEntry[count];
                for (int i = 0; i < count; i++)
                {
                    AviStandardIndxChunkEntry ei = default(AviStandardIndxChunkEntry);
                    ei.dwOffset = Bytes2UInt(inBytes, p);
                    p += 4;
                    ei.dwSize = Bytes2UInt(inBytes, p);
                    p += 4;
                    // A set bit 31 marks a non-key frame and is masked off, so a size of
                    // 0x80001000 becomes a non-key entry of 0x1000 bytes.
                    ei.bIsKeyframe = IsKeyFrame(ei.dwSize);
                    if (false == ei.bIsKeyframe)
                    {
                        ei.dwSize &= 0x7FFFFFFF;
                    }
                    indx.aIndex[i] = ei;
                }
            }
            else if (ret is AviFieldIndxChunk)
            {
                var indx = ret as AviFieldIndxChunk;
                indx.qwBaseOffset = Bytes2UInt64(inBytes, 12);
                indx.dwReserved3 = Bytes2UInt(inBytes, 20);
                // Field entries are 12 bytes: an offset, a size, and the offset of the second
                // field.
                int count = EntriesInChunk(ret.nEntriesInUse, inBytes, inLength, p, 12);
                indx.aIndex = new AviFieldChunkEntry[count];
                for (int i = 0; i < count; i++)
                {
                    AviFieldChunkEntry ei = default(AviFieldChunkEntry);
                    ei.dwOffset = Bytes2UInt(inBytes, p);
                    p += 4;
                    ei.dwSize = Bytes2UInt(inBytes, p);
                    p += 4;
                    ei.dwOffsetField2 = Bytes2UInt(inBytes, p);
                    p += 4;
                    ei.bIsKeyframe = IsKeyFrame(ei.dwSize);
                    if (false == ei.bIsKeyframe)
                    {
                        ei.dwSize &= 0x7FFFFFFF;
                    }
                    indx.aIndex[i] = ei;
                }
            }
            else if (ret is AviSuperIndxChunk)
            {
                var indx = ret as AviSuperIndxChunk;
                indx.dwReserved1 = Bytes2UInt(inBytes, 12);
                indx.dwReserved2 = Bytes2UInt(inBytes, 16);
                indx.dwReserved3 = Bytes2UInt(inBytes, 20);
                // Super index entries are 16 bytes: a 64-bit offset, a size and a duration.
                int count = EntriesInChunk(ret.nEntriesInUse, inBytes, inLength, p, 16);
                indx.aIndex = new AviSuperIndxChunkEntry[count];
                for (int i = 0; i < count; i++)
                {
                    AviSuperIndxChunkEntry ei;
                    ei.qwOffset = Bytes2UInt64(inBytes, p);
                    p += 8;
                    ei.dwSize = Bytes2UInt(inBytes, p);
                    p += 4;
                    ei.dwDuration = Bytes2UInt(inBytes, p);
                    p += 4;
                    indx.aIndex[i] = ei;
                }
            }
            return ret;
        }
        /// <summary>
        /// Limits the entry count to what fits between offset and the smaller of inLength and the
        /// array length. For example, inLength 100, offset 24 and entrySize 8 allow 76 / 8 = 9
        /// entries, so an nEntriesInUse of 20 yields 9. A negative remainder is clamped to zero.
        /// </summary>
        private static int EntriesInChunk(uint nEntriesInUse, byte[] inBytes, int inLength, int offset, int entrySize)
        {
            long dataLength = Math.Min((long)inLength, (long)inBytes.Length);
            long available = Math.Max(0L, dataLength - offset) / entrySize;
            return (int)Math.Min((long)nEntriesInUse, available);
        }
        public static void Dump(string msg)
        {
        }
        public static void DumpLine(string msg)
        {
        }

        /// <summary>
        /// Formats a zero-based stream number as a two-digit key, for example 1 gives "ix01", which
        /// matches both the table values and the movi index chunk ids.
        /// </summary>
        static private string Idx2Chunk(int indxId)
        {
            return string.Format("ix{0:d2}", indxId);
        }
        /// <summary>
        /// Only video streams ("vids") in H264 or H265 format are accepted, because only those have
        /// a SampleParser.
        /// </summary>
        static bool SupportStreamFomat(string strmTypeFCC, string strmFormatFCC)
        {
            return ((strmTypeFCC.Equals("vids")) &&
                (strmFormatFCC.Equals("H264") || strmFormatFCC.Equals("H265")));

        }
        /// <summary>
        /// A keyframe is an entry whose size has bit 31 clear.
        /// </summary>
        static bool IsKeyFrame(UInt32 dwSize)
        {
            return (0 == (0x80000000 & dwSize));
        }
        /// <summary>
        /// One tuple per recorded stream: 1000000, the frame duration in microseconds, and that
        /// stream's timestamps in sample order.
        /// </summary>
        public List<Tuple<long, long, List<long>>> VideoStreamInfos;
        /// <summary>
        /// Keyed by "ixNN", so both index chunks and mapped sample chunks from movi can find their
        /// stream.
        /// </summary>
        Dictionary<string, VideoStreamData> VideoStreams;
        /// <summary>
        /// Counts every strl list, supported or not, so a stream's key reflects its position in the
        /// header.
        /// </summary>
        int StreamCount = 0;
        AviMainHeader AviHeader;
        /// <summary>
        /// Type of the top-level list being walked; it is null outside a list.
        /// </summary>
        string MainRiff = null;
        /// <summary>
        /// The chunk types the current strl still accepts. It is set on entering a strl, set to
        /// null once an unsupported strh is seen, and null outside a strl.
        /// </summary>
        List<string> ExpectedChunks = null;
        List<string> ExpectedStreamChunks = new List<string>{
                "strh", "strf", "indx"
        };
        List<string> ExpectedOdmlChunks = new List<string> {
                "odml",
        };
        List<string> ExpectedMoviChunks = new List<string>
        {
        };
        /// <summary>
        /// Parsed chunks of the current strl, keyed by chunk type; replaced for each strl and set
        /// to null after it.
        /// </summary>
        Dictionary<string, object> CurrentChunks = new Dictionary<string, object>();

        /// <summary>
        /// Returns true once the walk and the summary finish; it returns false when the file type
        /// is not "AVI " or an exception reaches this method. The finally block closes the file on
        /// every path, including the early return.
        /// </summary>
        public bool AnalyzeTS(string aviFilename)
        {
            try
            {
                OpenFile(aviFilename);
                int Length = DataSize;
                string type = RiffParser.FromFourCC(FileType);
                if (type != "AVI ")
                {
                    return false;
                }
                // Resets the state from any earlier run, because the handlers add to these
                // collections.
                MainRiff = null;
                VideoStreamInfos = new List<Tuple<long, long, List<long>>>();
                VideoStreams = new Dictionary<string, VideoStreamData>();
                StreamCount = 0;
                RiffParser.ProcessChunkElement pcd = new RiffParser.ProcessChunkElement(this.ProcessMainChunk);
                RiffParser.ProcessListElement pld = new RiffParser.ProcessListElement(this.ProcessMainlList);
                // The loop ends when ReadElement has used up Length or returns false.
                while (Length > 0)
                {
                    Dump(type + " (" + Length.ToString() + "): ");
                    if (false == ReadElement(ref Length, pcd, pld))
                    {
                        break;
                    }
                }
                foreach (var x in VideoStreams)
                {
                    long clock = 1000000;
                    // dwRate / dwScale is samples per second, so for example scale 1 and rate 25
                    // give 1000000 * 1 / 25 = 40000. A zero dwRate throws here, and the catch
                    // makes the method return false.
                    long duration = clock * x.Value.Strh.dwScale / x.Value.Strh.dwRate;
                    List<long> timestamps = new List<long>();
                    foreach (var i in x.Value.Timestamps)
                    {
                        // Convert.ToInt64 throws for values above long.MaxValue, which likewise
                        // ends in a false result.
                        timestamps.Add(Convert.ToInt64(i));
                    }
                    VideoStreamInfos.Add(new Tuple<long, long, List<long>>(clock, duration, timestamps));
                }
                return null != VideoStreamInfos;
            }
            catch (Exception ex)
            {
            }
            finally
            {
                CloseFile();
            }
            return false;
        }

        /// <summary>
        /// Sends the contents of "hdrl" and "movi" to their own handler pairs. MainRiff holds the
        /// list type only while its contents are walked.
        /// </summary>
        protected void ProcessMainlList(RiffParser rp, int FourCC, int length)
        {
            MainRiff = RiffParser.FromFourCC(FourCC);
            DumpLine(string.Format("Found main list element type: '{0}'  length: {1}", MainRiff, length));
            RiffParser.ProcessChunkElement pcd;
            RiffParser.ProcessListElement pld;
            switch (MainRiff)
            {
                case "hdrl":
                    {
                        pcd = new RiffParser.ProcessChunkElement(this.ProcessHdrlChunk);
                        pld = new RiffParser.ProcessListElement(this.ProcessHdrlList);
                        break;
                    }
                case "movi":
                    {
                        pcd = new RiffParser.ProcessChunkElement(this.ProcessMoviChunk);
                        pld = new RiffParser.ProcessListElement(this.ProcessMoviList);
                        break;
                    }
                default:
                    // Lists other than hdrl and movi get no handlers, and none of their data is
                    // read here.
                    MainRiff = null;
                    return;
            }
            try
            {
                while (length > 0)
                {
                    Dump(MainRiff + " (" + length.ToString() + "): ");
                    if (false == rp.ReadElement(ref length, pcd, pld))
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Problem: " + ex.ToString());
            }
            MainRiff = null;
        }
        /// <summary>
        /// Parses "avih" into AviHeader; every other chunk type, including "idx1", is skipped
        /// whole. ProcessHdrlChunk also sends hdrl's own chunks here.
        /// </summary>
        protected void ProcessMainChunk(RiffParser rp, int FourCC,
            int length, int paddedLength)
        {
            string type = RiffParser.FromFourCC(FourCC);
            DumpLine("Found main chunk element of type \"" + type + "\" and length "
                + length.ToString());
            switch (type)
            {
                case "avih":
                    {
                        // The buffer is sized to the padded length, but only the unpadded length
                        // is read. Subtracting the bytes read leaves SkipData with just the rest:
                        // for example, length 55 and padded 56 read 55 bytes and skip 1.
                        byte[] data = new byte[paddedLength];
                        int l = rp.ReadData(data, 0, length);
                        AviHeader = Bytes2AviMainHeader(data, l);
                        paddedLength -= l;
                        break;
                    }
                case "idx1":
                    {
                        break;
                    }
            }
            rp.SkipData(paddedLength);
        }

        /// <summary>
        /// Only "strl" lists are walked; each one that has a strh and a strf becomes a
        /// VideoStreamData. Other lists are skipped by their length.
        /// </summary>
        protected void ProcessHdrlList(RiffParser rp, int FourCC, int length)
        {
            string riff = RiffParser.FromFourCC(FourCC);
            DumpLine(string.Format("Found list element type: '{0}'  length: {1}", riff, length));
            RiffParser.ProcessChunkElement pcd;
            RiffParser.ProcessListElement pld;

            switch (riff)
            {
                case "strl":
                    {
                        ExpectedChunks = ExpectedStreamChunks;
                        pcd = new RiffParser.ProcessChunkElement(this.ProcessHdrlStrmChunk);
                        pld = new RiffParser.ProcessListElement(this.ProcessHdrlStrmList);
                        // The count goes up before the stream is checked, so an unsupported stream
                        // still uses up its number.
                        StreamCount++;
                        break;
                    }
                default:
                    {
                        rp.SkipData(length);
                        return;
                    }
            }
            // Each strl starts with an empty set, so chunks from one stream never combine with
            // another stream's.
            CurrentChunks = new Dictionary<string, object>();

            try
            {
                while (length > 0)
                {
                    Dump(riff + " (" + length.ToString() + "): ");
                    if (false == rp.ReadElement(ref length, pcd, pld))
                    {
                        break;
                    }
                }
                // strh and strf are required and indx is optional; a missing indx, or one whose
                // type was not recognized, becomes a null Indx.
                if (("strl" == riff) && CurrentChunks.ContainsKey("strh") && CurrentChunks.ContainsKey("strf"))
                {
                    // The first strl gives "ix00", the second "ix01", and so on.
                    var chunk = Idx2Chunk(StreamCount - 1);
                    VideoStreamData v 
                        = new VideoStreamData((AviStrhChunk)CurrentChunks["strh"], (AviStrfChunk)CurrentChunks["strf"]
                            , CurrentChunks.ContainsKey("indx")? (AvilIndxChunkHead)CurrentChunks["indx"]: null);
                    VideoStreams.Add(chunk, v);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Problem: " + ex.ToString());
            }
            // Clearing both makes ProcessHdrlStrmChunk ignore any chunk that arrives outside a
            // strl.
            ExpectedChunks = null;
            CurrentChunks = null;
        }
        protected void ProcessHdrlChunk(RiffParser rp, int FourCC,
            int length, int paddedLength)
        {
            ProcessMainChunk(rp, FourCC, length, paddedLength);
        }
        /// <summary>
        /// Nested lists inside a strl are only logged; this handler reads none of their data.
        /// </summary>
        protected void ProcessHdrlStrmList(RiffParser rp, int FourCC, int length)
        {
            string riff = RiffParser.FromFourCC(FourCC);
            DumpLine(string.Format("Ignore header-list in element type: '{0}'  length: {1}", riff, length));
        }
        /// <summary>
        /// Parses strh, strf and indx when the current strl still expects them, then skips whatever
        /// part of the chunk was not read.
        /// </summary>
        protected void ProcessHdrlStrmChunk(RiffParser rp, int FourCC,
            int length, int paddedLength)
        {
            string type = RiffParser.FromFourCC(FourCC);
            DumpLine("Found chunk element of type \"" + type + "\" and length "
                + length.ToString());
            // A null ExpectedChunks gives -1, so the chunk is not parsed and is skipped whole.
            if (-1 < (ExpectedChunks?.IndexOf(type) ?? -1))
            {
                switch (type)
                {
                    case "strh":
                        byte[] data = new byte[paddedLength];
                        int dataLength = rp.ReadData(data, 0, length);
                        var o1 = Bytes2AviStrhchunk(data, dataLength);
                        if (SupportStreamFomat(o1.strmTypeFCC.ToString(), o1.strmFormatFCC.ToString()))
                        {
                            // Parses the same bytes again, so the stored value equals o1.
                            CurrentChunks.Add(type, Bytes2AviStrhchunk(data, dataLength));
                        }
                        else
                        {
                            /* we didn't process following elements of this strl */
                            ExpectedChunks = null;
                        }
                        paddedLength -= dataLength;
                        break;
                    case "strf":
                        data = new byte[paddedLength];
                        dataLength = rp.ReadData(data, 0, length);
                        CurrentChunks.Add(type, Bytes2AviStrfChunk(data, dataLength));
                        paddedLength -= dataLength;
                        break;
                    case "indx":
                        data = new byte[paddedLength];
                        dataLength = rp.ReadData(data, 0, length);
                        // May store null for an unknown index type; the cast in ProcessHdrlList
                        // accepts null.
                        CurrentChunks.Add(type, Bytes2AviOdmlIndxChunk(data, dataLength));
                        paddedLength -= dataLength;
                        break;
                }
            }
            rp.SkipData(paddedLength);
        }
        /// <summary>
        /// Nested lists inside movi are only logged; this handler reads none of their data.
        /// </summary>
        protected void ProcessMoviList(RiffParser rp, int FourCC, int length)
        {
            string riff = RiffParser.FromFourCC(FourCC);
            DumpLine(string.Format("Ignore header-list in element type: '{0}'  length: {1}", riff, length));
        }
        /// <summary>
        /// Adds "ixNN" index chunks to the stream with that key and sends sample chunks to
        /// HandleSample. Chunks of unrecorded streams or unmapped types are skipped whole.
        /// </summary>
        protected void ProcessMoviChunk(RiffParser rp, int FourCC, int length, int paddedLength)
        {
            string type = RiffParser.FromFourCC(FourCC);
            DumpLine("Found chunk element of type \"" + type + "\" and length "
                + length.ToString());
            byte[] data;
            // Index chunk ids already have the stream key form, so they are looked up without
            // conversion.
            if (type.StartsWith("ix"))
            {
                if (VideoStreams.ContainsKey(type))
                {
                    data = new byte[paddedLength];
                    int l = rp.ReadData(data, 0, length);
                    VideoStreams[type].IxList.Add(Bytes2AviOdmlIndxChunk(data, l));
                    paddedLength -= l;
                }
            }
            else
            {
                // For example, "01dc" maps to "ix01", while "01wb" maps to an empty string and
                // matches no stream.
                string _Type = MoviTypeConvert(type);
                if (VideoStreams.ContainsKey(_Type))
                {
                    data = new byte[paddedLength];
                    int l = rp.ReadData(data, 0, length);
                    // Appends exactly one timestamp for this sample, either a parsed value or 0.
                    VideoStreams[_Type].HandleSample(data, l);
                    paddedLength -= l;
                }
            }
            rp.SkipData(paddedLength);
        }
    }
}
