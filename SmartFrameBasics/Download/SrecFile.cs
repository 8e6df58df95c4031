using System;
using System.Text;
using System.Linq;
using System.IO;
using System.Collections.Generic;

namespace SmartFrame.Basic.Download
{
    /// <summary>
    /// Represents a Motorola S-Record format file, best explained at http://www.techfest.com/hardware/download/srec.htm
    /// </summary>
	public class SRecFile
	{
		//All Lines have 2 Chars for the Startsequence, 2 for the Count of bytes and 2 for the Checksum
		private static readonly int PrefixLength = 4;
		/// <summary>
		/// PrefixLength counts "S", the type digit and the two count characters; the count field
		/// covers address, data and checksum.
		/// </summary>
		private static readonly int ChecksumLength = 2;
        /// <summary>
        /// Represents the Type of a S-Record file line
        /// </summary>
		public enum SRecType
		{
			/// <summary>
			/// Enum order must stay S0..S9, because ParseLine casts the parsed type digit straight
			/// to this enum.
			/// </summary>
			S0, S1, S2, S3, S4, S5, S6, S7, S8, S9
		}
        /// <summary>
        /// Represents the number of bits used to address the data in a SRec file line
        /// The value indicates how many characters each adddress has to fill up, 2 characters equals 1 byte (8 bit).
        /// </summary>
		public enum BitWidth
		{
			/// <summary>
			/// The values are address lengths in hex characters, used directly by
			/// CalcAdrressLength.
			/// </summary>
			_16Bit = 4, _24Bit = 6, _32Bit = 8
		}
        /// <summary>
        /// Represents one line in a Motorola Srec file
        /// </summary>
		public class SRecLine
		{
            /// <summary>
            /// Gets the Type of the sRec line.
            /// </summary>
            /// <value>
            /// The type as SRecType.
            /// </value>
			public SRecType Type { get; private set; }
            /// <summary>
            /// Gets the Byte count of the sRec line.
            /// It has the same value as the length of the Data field, but its included in case a stream of SRecLines has been parsed beforehand
            /// </summary>
            /// <value>
            /// The byte count.
            /// </value>
			public byte ByteCount { get; private set; }
            /// <summary>
            /// Gets the start address of the sRec line.
            /// Note that the value depends on BitWidth and doesn't always have 32 bits
            /// </summary>
            /// <value>
            /// The address.
            /// </value>
			public uint Address { get; private set; }
            /// <summary>
            /// Gets the bit width used to address the data in this line. Depends on type.
            /// </summary>
            /// <value>
            /// The bit width.
            /// </value>
			public BitWidth BitWidth { get; private set; }
            /// <summary>
            /// Gets the the bytes of data of this line.
            /// </summary>
            /// <value>
            /// The data.
            /// </value>
			public byte[] Data { get; private set; }
            /// <summary>
            /// Gets the checksum byte of the sRecLine.
            /// </summary>
            /// <value>
            /// The checksum.
            /// </value>
			public byte Checksum { get; private set; }

			/// <summary>
			/// Initializes a new instance of the <see cref="SRecLine"/> class.
			/// </summary>
			/// <param name="type">The type.</param>
			/// <param name="byteCount">The number of data bytes.</param>
			/// <param name="address">The start address.</param>
			/// <param name="bitwidth">The bit width.</param>
			/// <param name="data">The data.</param>
			/// <param name="checksum">The checksum.</param>
			public SRecLine(SRecType type, byte byteCount, uint address, BitWidth bitwidth, byte[] data, byte checksum)
			{
				this.Type = type;
				this.ByteCount = byteCount;
				this.Address = address;
				this.BitWidth = bitwidth;
				this.Data = data;
				this.Checksum = checksum;
			}

			/// <summary>
			/// The S-record checksum is the low byte of the ones' complement of the sum of count,
			/// address and data bytes.
			/// </summary>
			public bool ChecksumMatches()
			{
				uint sum = (uint)ByteCount;
				// All four address bytes are added; for 16- and 24-bit addresses the upper bytes
				// are zero, so the sum is unchanged.
				sum += (uint)BitConverter.GetBytes(Address).CalcSumOfByteArray();
				sum += (uint)Data.CalcSumOfByteArray();

				// Example: count 0x05, address 0x0000 and data 0x01 0x02 give a sum of 0x08, so
				// the checksum must be 0xF7.
				return (byte)(~(sum) & 0x00FF) == Checksum;
			}

			public override String ToString()
			{
				return String.Format("{0} 0x{1:X4} Data Count: {2} Checksum: 0x{3:X}", Type, Address, Data.Length, Checksum);
			}
		}
        /// <summary>
        /// Initializes a new instance of the <see cref="SRecFile"/> class.
        /// </summary>
        /// <param name="filename">The filename.</param>
		public SRecFile(String filename)
		{
			this.Filename = filename;
			this.Data = new List<SRecLine>();
			this.ParseFile();
		}

        /// <summary>
        /// Gets the filename of this SRecFile
        /// </summary>
        /// <value>
        /// The filename.
        /// </value>
		public String Filename { get; private set; }
        /// <summary>
        /// Gets the SRecLine with the parsed header of the SRecFile.
        /// </summary>
        /// <value>
        /// The header.
        /// </value>
		public SRecLine Header { get; private set; }
        /// <summary>
        /// Gets a list of SRecLines with parsed Data of the SRecFile.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
		public List<SRecLine> Data { get; private set; }
        /// <summary>
        /// Gets the start address given by the termination record of the SRecFile.
        /// </summary>
        /// <value>
        /// The start address.
        /// </value>
		public uint StartAddress { get; private set; }

        /// <summary>
        /// Throws on the first checksum mismatch; lines that ParseLine rejects as too short or not
        /// starting with "S" are skipped silently.
        /// </summary>
        private void ParseFile()
        {
            var lines = File.ReadAllLines(Filename);
            for (int i = 0; i < lines.Count(); i++ )
            {
                SRecLine sl = ParseLine(lines[i]);
                if (sl != null)
                {
                    if (!sl.ChecksumMatches())
                        throw new System.IO.InvalidDataException($"Error reading S-Record file: Checksum error in line {i + 1}.");
                    switch (sl.Type)
                    {
                        case SRecType.S0:
                            this.Header = sl;
                            break;
                        case SRecType.S1:
                        case SRecType.S2:
                        case SRecType.S3:
                            this.Data.Add(sl);
                            break;
                        case SRecType.S5:
                        case SRecType.S6:
                            // For S5 and S6, the address field holds the expected record count,
                            // checked against the data records read so far.
                            if (this.Data.Count < sl.Address)
                                throw new InvalidDataException($"Error reading S-Record file: Not enough records found. Expected {sl.Address} - Read {this.Data.Count}");
                            break;
                        case SRecType.S7:
                        case SRecType.S8:
                        case SRecType.S9:
                            // The last termination record wins if several are present.
                            this.StartAddress = sl.Address;
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Parses a null terminated line of an S-Record file and returns a SRecLine,
        /// You need to check the type of the line via the returned obect, since this function doesn't do that anymore.
        /// This will normally return a line if S0 through S9
        /// Only exception is when line is null, empty or too short, those will yield null
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public static SRecLine ParseLine(String line)
        {
            if (String.IsNullOrEmpty(line) || line.Length < PrefixLength || !line.StartsWith("S"))
            {
                return null;
            }
            // A single hex digit; values above 9 do not match a defined SRecType and map to 16-bit
            // width by default.
            var type = int.Parse(line.Substring(1,1), System.Globalization.NumberStyles.AllowHexSpecifier);
            var width = SRecTypeToBitWidth((SRecType)type);

            var bytes = byte.Parse(line.Substring(2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            var address = ParseAddress(line, width);
            var data = ParseData(line, width, bytes);
            // The checksum is the last two characters of the counted part: at offset 4 + 2*count -
            // 2.
            var checksum = byte.Parse(line.Substring(PrefixLength + (bytes * 2) - ChecksumLength, ChecksumLength), System.Globalization.NumberStyles.AllowHexSpecifier);
            return new SRecLine((SRecType)type, bytes, address, width, data, checksum);
        }
        /// <summary>
        /// Parse the address of an SRecFile line according to the bitWidth
        /// </summary>
        /// <param name="line"></param>
        /// <param name="width"></param>
        /// <returns></returns>
        public static uint ParseAddress(String line, BitWidth width)
        {
            var addrLength = CalcAdrressLength(width);
            if (String.IsNullOrEmpty(line) || line.Length < (PrefixLength + addrLength))
            {
                // Returns UInt32.MaxValue as a marker when the line is too short to hold the
                // address.
                return UInt32.MaxValue;
            }
            return uint.Parse(line.Substring(PrefixLength, addrLength), System.Globalization.NumberStyles.AllowHexSpecifier);
        }

        /// <summary>
        /// Parses the data of an SRecfile line
        /// </summary>
        /// <param name="line"></param>
        /// <param name="width"></param>
        /// <param name="byteCount"></param>
        /// <returns></returns>
        public static byte[] ParseData(String line, BitWidth width, int byteCount)
        {
            // Returns null when the line is too short; ChecksumMatches would then throw on Data.
            if (String.IsNullOrEmpty(line) || line.Length < (PrefixLength + (byteCount * 2)))
            {
                return null;
            }
            var addrLength = CalcAdrressLength(width);
            // Example: S1 with count 0x13 gives 38 - 4 - 2 = 32 hex characters, or 16 data bytes.
            var dataLength = (byteCount * 2) - addrLength - ChecksumLength;

            return line.Substring(PrefixLength + addrLength, dataLength).SplitInParts(2).Select((s) => { return byte.Parse(s, System.Globalization.NumberStyles.AllowHexSpecifier); }).ToArray();
        }

        public static int CalcAdrressLength(BitWidth width)
        {
            return (int)width;
        }

        public static BitWidth SRecTypeToBitWidth(SRecType type)
        {
            switch (type)
            {
                // S7 carries a 32-bit start address and S8 a 24-bit one, which matches S3 and S2.
                case SRecType.S7:
                    return BitWidth._32Bit;
                case SRecType.S0:
                case SRecType.S1:
                case SRecType.S5:
                case SRecType.S9:
                    return BitWidth._16Bit;
                case SRecType.S2:
                case SRecType.S6:
                case SRecType.S8:
                    return BitWidth._24Bit;
                case SRecType.S3:
                    return BitWidth._32Bit;
                default:
                    return BitWidth._16Bit;
            }
        }
    }
}
