/*
 * Reads an S-record text file into typed records, checking each line's checksum and sorting
 * records by type: the S0 line becomes the header, S1–S3 data records are kept in file order,
 * S5/S6 count records are checked against the data records read so far, and S7–S9 set the start
 * address. The constructor runs the whole parse, so a checksum or count error is thrown from the
 * constructor. ParseLine and its helpers work on one line's hex text, using the byte count field
 * to find the address, data and checksum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SmartFrame.Basic
{
	public class SRecFile
	{
		/// <summary>
		/// "S", the type digit and the two-digit byte count: the four characters before the address
		/// field.
		/// </summary>
		private static readonly int PrefixLength = 4;
		private static readonly int ChecksumLength = 2;

		public string Filename
		{
			get; private set;
		}
		public SRecLine Header
		{
			get; private set;
		}
		public List<SRecLine> Data
		{
			get; private set;
		}
		public UInt32 StartAddress
		{
			get; private set;
		}

		public SRecFile(string filename)
        {
			Filename = filename;
			Data = new List<SRecLine>();
			ParseFile();
        }

        private void ParseFile()
		{
			var lines = File.ReadAllLines(Filename);

			// Lines that ParseLine rejects (empty, shorter than the prefix, not starting with "S")
			// are skipped silently; error messages report a 1-based line number.
			for (var ii = 0; ii < lines.Count(); ii++)
			{
				var line = ParseLine(lines[ii]);
				if(line != null)
				{
					if(!line.ChecksumMatches())
                    {
						throw new InvalidDataException($"Error reading S-Record file: Checksum error in line {ii + 1}.");
                    }

					switch (line.Type)
					{
						case SRecType.S0:
							Header = line;
							break;
						case  SRecType.S1:
						case SRecType.S2:
						case SRecType.S3:
							Data.Add(line);
							break;
						case SRecType.S5:
						case SRecType.S6:
							// Only fewer data records than the count field is an error; more
							// records than the count are accepted.
							if (Data.Count < (long)line.Address)
							{
								throw new InvalidDataException(string.Format(@"Error reading S-Record file: Not enough records found. Expected {0} - Read {1}", line.Address, Data.Count));
							}
							break;
						case SRecType.S7:
						case SRecType.S8:
						case SRecType.S9:
							StartAddress = line.Address;
							break;
						// S4 and any type digit above 9 are ignored.
						default:
							continue;
					}
				}
			}
		}

		public static SRecLine ParseLine(string line)
        {
			if(string.IsNullOrEmpty(line) || line.Length < PrefixLength || !line.StartsWith("S"))
            {
				return null;
            }

			// The type is one hex digit, so "SA" to "SF" cast to undefined enum values that
			// ParseFile ignores.
			var type = (SRecType)int.Parse(line.Substring(1, 1), System.Globalization.NumberStyles.AllowHexSpecifier);
			var width = SRecTypeToBitWidth(type);

			var byteCount = byte.Parse(line.Substring(2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
			var address = ParseAddress(line, width);
			var data = ParseData(line, width, byteCount);
			// The byte count spans address, data and checksum, so the checksum is its last two hex
			// characters: an S1 line with byte count 0x13 (19) has its checksum at 4 + 38 - 2 =
			// 40.
			var checksum = byte.Parse(line.Substring(PrefixLength + byteCount * 2 - ChecksumLength, ChecksumLength), System.Globalization.NumberStyles.AllowHexSpecifier);
			
			return new SRecLine(type, byteCount, address, width, data, checksum);
        }

		public static UInt32 ParseAddress(string line, BitWidth width)
        {
			var adrLength = CalcAdrressLength(width);

			if (string.IsNullOrEmpty(line) || line.Length < PrefixLength + adrLength)
			{
				// A line too short for the address field yields UInt32.MaxValue instead of
				// throwing.
				return UInt32.MaxValue;
			}

			return UInt32.Parse(line.Substring(PrefixLength, adrLength), System.Globalization.NumberStyles.AllowHexSpecifier);
		}

		public static byte[] ParseData(string line, BitWidth width, int byteCount)
        {
			if (string.IsNullOrEmpty(line) || line.Length < PrefixLength + byteCount * 2)
			{
				return null;
			}

			var adrLength = CalcAdrressLength(width);

			// Data length in hex characters is the byte count doubled, minus address and checksum
			// characters: for an S1 line with byte count 19, 38 - 4 - 2 = 32 characters, or 16
			// bytes.
			var end = byteCount * 2 - adrLength - ChecksumLength;
			return ParseUtil.SplitInParts(line.Substring(PrefixLength + adrLength, end), 2)
				.Select( a => byte.Parse(a, System.Globalization.NumberStyles.AllowHexSpecifier))
				.ToArray();
		}

		public static int CalcAdrressLength(BitWidth width)
        {
			// Each BitWidth value is the address field's length in hex characters, e.g. _24Bit is
			// 6 characters, 3 bytes.
			return (int)width;
		}

		public static BitWidth SRecTypeToBitWidth(SRecType type)
		{
			switch (type)
			{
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
				case SRecType.S7:
					return BitWidth._32Bit;
				// Undefined types fall back to a 16-bit address.
				default:
					return BitWidth._16Bit;
			}
		}

		public enum SRecType
		{
			S0 = 0x00,
			S1 = 0x01,
			S2 = 0x02,
			S3 = 0x03,
			S4 = 0x04,
			S5 = 0x05,
			S6 = 0x06,
			S7 = 0x07,
			S8 = 0x08,
			S9 = 0x09
		}

		public enum BitWidth
        {
			_16Bit = 0x04,
			_24Bit = 0x06,
			_32Bit = 0x08

		}

		public class SRecLine
		{
			public SRecType Type { get; private set; }
			public byte ByteCount { get; private set; }
			public UInt32 Address { get; private set; }
			public BitWidth BitWidth { get; private set; }
			public byte[] Data { get; private set; }
			public byte Checksum { get; private set; }
			
			public SRecLine(SRecType type, byte byteCount, UInt32 address, BitWidth bitwidth, byte[] data, byte checksum)
            {
				Type = type;
				ByteCount = byteCount;
				Address = address;
				BitWidth = bitwidth;
				Data = data;
				Checksum = checksum;
			}

			public bool ChecksumMatches()
            {
				// Ones' complement of the low byte of the sum of byte count, address bytes and
				// data bytes; all four address bytes are summed, and unused high bytes are zero,
				// so 16- and 24-bit addresses give the same sum.
				var calculatedChecksum = (byte)(~((UInt32)(0 + ByteCount + CalcUtil.CalcSumOfByteArray(BitConverter.GetBytes(Address)) + CalcUtil.CalcSumOfByteArray(Data)) & 0xFF));

				return calculatedChecksum == Checksum;
            }

			public override string ToString()
            {
				return string.Format("{0} 0x{1:X4} Data Count: {2} Checksum: 0x{3:X}", Type, Address, Data.Length, Checksum);
            }
		}
	}
}
