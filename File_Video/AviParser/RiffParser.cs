using System;
using System.IO;

namespace AviParser
{
    /// <summary>
    /// Walks the elements of a RIFF file (e.g. an AVI). Each element is a four character code and a
    /// little-endian length; a "LIST" element holds a list type and further elements. The handlers
    /// may read part of an element or none of it: ReadElement always goes on behind the element.
    /// </summary>
    public class RiffParser
    {
        public delegate void ProcessChunkElement(RiffParser rp, int FourCC, int length, int paddedLength);

        public delegate void ProcessListElement(RiffParser rp, int FourCC, int length);

        private static readonly int RIFF = ToFourCC("RIFF");
        private static readonly int LIST = ToFourCC("LIST");

        private FileStream stream;
        private BinaryReader reader;

        /// <summary>
        /// Bytes of the RIFF element behind its form type.
        /// </summary>
        public int DataSize { get; private set; }

        /// <summary>
        /// Form type of the file, e.g. "AVI ".
        /// </summary>
        public int FileType { get; private set; }

        public void OpenFile(string filename)
        {
            CloseFile();
            stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
            reader = new BinaryReader(stream);
            if (stream.Length < 12 || reader.ReadInt32() != RIFF)
            {
                CloseFile();
                throw new RiffParserException("Not a RIFF file: " + filename);
            }
            DataSize = reader.ReadInt32() - 4;
            FileType = reader.ReadInt32();
        }

        public void CloseFile()
        {
            if (reader != null)
            {
                reader.Close();
            }
            reader = null;
            stream = null;
        }

        /// <summary>
        /// Reads the next element and hands it to chunk or list. bytesleft is lowered by the whole
        /// element. False at the end of the data or when the element does not fit in it.
        /// </summary>
        public bool ReadElement(ref int bytesleft, ProcessChunkElement chunk, ProcessListElement list)
        {
            if (bytesleft < 8 || stream.Length - stream.Position < 8)
            {
                return false;
            }
            int fourCC = reader.ReadInt32();
            int length = reader.ReadInt32();
            int paddedLength = length + (length & 1);
            long end = stream.Position + paddedLength;
            if (length < 0 || paddedLength + 8 > bytesleft || end > stream.Length + 1)
            {
                return false;
            }
            if (fourCC == LIST && length >= 4)
            {
                int listType = reader.ReadInt32();
                list?.Invoke(this, listType, paddedLength - 4);
            }
            else
            {
                chunk?.Invoke(this, fourCC, length, paddedLength);
            }
            stream.Position = Math.Min(end, stream.Length);
            bytesleft -= paddedLength + 8;
            return true;
        }

        /// <summary>
        /// Reads up to length bytes of the current element; returns how many were read.
        /// </summary>
        public int ReadData(byte[] data, int offset, int length)
        {
            return reader.Read(data, offset, length);
        }

        public void SkipData(int skipBytes)
        {
            if (skipBytes > 0)
            {
                stream.Seek(skipBytes, SeekOrigin.Current);
            }
        }

        public static string FromFourCC(int FourCC)
        {
            char[] chars = new char[4];
            for (int i = 0; i < 4; i++)
            {
                chars[i] = (char)((FourCC >> (8 * i)) & 0xFF);
            }
            return new string(chars);
        }

        private static int ToFourCC(string FourCC)
        {
            return FourCC[0] | FourCC[1] << 8 | FourCC[2] << 16 | FourCC[3] << 24;
        }
    }
}
