using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SmartFrame.Modules.File.ASCDataSource
{
    /// <summary>
    /// Reads text lines from a stream forwards and backwards. Every read leaves BaseStream.Position
    /// exactly at a line boundary: after the line read forwards, at the start of the line read
    /// backwards.
    /// </summary>
    public class ExStringReader
    {
        public ExStringReader(Stream stream)
        {
            BaseStream = stream;
        }

        public Stream BaseStream { get; }

        public bool EndOfStream => BaseStream.Position >= BaseStream.Length;

        public bool StartOfStream => BaseStream.Position <= 0;

        public void PointToEnd()
        {
            BaseStream.Position = BaseStream.Length;
        }

        /// <summary>
        /// The text from the position up to the next line end, which is passed over.
        /// </summary>
        public string ReadLine()
        {
            var bytes = new List<byte>();
            int b;
            while ((b = BaseStream.ReadByte()) != -1 && b != '\n')
            {
                bytes.Add((byte)b);
            }
            return ToLine(bytes.ToArray());
        }

        /// <summary>
        /// The text from the start of the line up to the position; the position is left at the
        /// start of that line. With skipLineEnd a line end right before the position is passed
        /// over, so at the start of a line the whole line before it is read.
        /// </summary>
        public string ReadPreviousLine(bool skipLineEnd)
        {
            long end = BaseStream.Position;
            if (skipLineEnd && end > 0 && ByteAt(end - 1) == '\n')
            {
                end--;
            }
            long start = end;
            while (start > 0 && ByteAt(start - 1) != '\n')
            {
                start--;
            }
            byte[] bytes = new byte[end - start];
            BaseStream.Position = start;
            int read = 0;
            while (read < bytes.Length)
            {
                read += BaseStream.Read(bytes, read, bytes.Length - read);
            }
            BaseStream.Position = start;
            return ToLine(bytes);
        }

        private int ByteAt(long position)
        {
            BaseStream.Position = position;
            return BaseStream.ReadByte();
        }

        private static string ToLine(byte[] bytes)
        {
            return Encoding.Default.GetString(bytes).TrimEnd('\r');
        }
    }
}
