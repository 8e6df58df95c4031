using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SmartFrame.Basic
{

    /// <summary>
    /// Logs data in a human readable form using the hex byte.
    /// </summary>
    public class HexLogger : IDisposable
    {

        /// <summary>
        /// The filename in which the data is written
        /// </summary>
        public string Filename { get; private set; }

        /// <summary>
        /// The pinned filestream
        /// </summary>
        private FileStream Stream { get; set; }

        /// <summary>
        /// The Binary streamwriter
        /// </summary>
        private BinaryWriter Writer { get; set; }

        /// <summary>
        /// Built once per process; every entry packs the two hex characters of one byte value.
        /// </summary>
        private static readonly uint[] hexCharLookup = CreateLookup();
        

        /// <summary>
        /// Creates a look up table to speed up the conversion of bytes to strings
        /// </summary>
        /// <returns>the look-up table</returns>
        private static uint[] CreateLookup()
        {
            var result = new uint[256];

            for (var i = 0; i < 256; i++)
            {
                var s = i.ToString("X2");
                // The first character sits in the low 16 bits and the second in the high 16 bits,
                // e.g. 0xAB gives 'A' + ('B' << 16).
                result[i] = ((uint)s[0]) + ((uint)s[1] << 16);
            }
            return result;
        }

        /// <summary>
        /// Creates a new HexLogger
        /// </summary>
        /// <param name="filename">the filename to write to</param>
        public HexLogger(string filename)
        {
            Filename = filename;
            // OpenOrCreate does not truncate, so an existing file is written over from its start
            // and any longer old tail remains.
            Stream = new FileStream(filename, FileMode.OpenOrCreate);
            // BinaryWriter.Write(byte[]) writes the bytes as they are, with no length prefix, so
            // the file holds plain ASCII hex.
            Writer = new BinaryWriter(Stream, Encoding.ASCII);
        }

        /// <summary>
        /// Writes the given byte array
        /// </summary>
        /// <param name="data">the array to write</param>
        public void Write(byte[] data)
        {
            var hex = ByteArrayToHex(data, false);
            this.Writer.Write(hex);
        }
        
        /// <summary>
        /// Writes the given byte array and appends a new line
        /// </summary>
        /// <param name="data">the array to write</param>
        public void WriteLine(byte[] data)
        {
            var hex = ByteArrayToHex(data, true);
            this.Writer.Write(hex);
        }

        /// <summary>
        /// Writes the data without preprocessing it
        /// </summary>
        /// <param name="data">the byte array to write</param>
        public void WriteRaw(byte[] data)
        {
            this.Writer.Write(data);
        }
        
        /// <summary>
        /// Converts the given byte array to hex
        /// </summary>
        /// <param name="data">the array to convert</param>
        /// <param name="withLineEnding">if true, adds a line ending</param>
        /// <returns>a byte array that contains the hex-data</returns>
        public static byte[] ByteArrayToHex(IEnumerable<byte> data, bool withLineEnding)
        {
            // 2 hex chars + 1 space = 3 bytes
            var count = data.Count();
            var result = new byte[count * 3+ (withLineEnding ? (count == 0 ? 2 : 1) : 0)];

            var counter = 0;
            foreach (var b in data)
            {
                var val = hexCharLookup[b];
                result[3 * counter] = (byte)val;
                result[3 * counter + 1] = (byte)(val >> 16);
                result[3 * counter + 2] = (byte)' ';
                counter++;
            }
            if (withLineEnding)
            {
                // The line ending takes only one extra byte, so '\r' overwrites the trailing space
                // after the last byte; with empty data the array has two bytes and holds only the
                // line ending.
                result[result.Length - 2] = (byte)'\r';
                result[result.Length - 1] = (byte)'\n';
            }
            return result;
        }

        #region IDisposable Support
        /// <summary>
        /// Closes the given stream and writes the data
        /// </summary>
        public void Dispose()
        {
            Stream.Close();
            Writer.Close();
            Stream.Dispose();
            Writer.Dispose();
        }
#endregion
    }
}
