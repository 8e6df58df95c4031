using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SmartFrame.Basic
{
	/// <summary>
	/// Class to hold the data of a new downloadable file.
	/// </summary>
	public class DownloadFile
	{
		/// <summary>
		/// Entries must be lower case with a leading dot, because they are compared ordinally
		/// against Extension, which Path.GetExtension returns with the dot and which is lower-cased
		/// here.
		/// </summary>
		public static readonly string[] ExtensionsXML = new string[] { ".xml" };
		public static readonly string[] ExtensionsCBT_CBX = new string[] { ".cbt", ".cbx" };
		public static readonly string[] ExtensionsSRec = new string[] { ".s19", ".s28", ".s37", ".s1", ".s2", ".s3", ".sx", ".srec", ".mot" };

		/// <summary>
		/// Gets the filename.
		/// </summary>
		/// <value>The filename.</value>
		public string Filename { get; private set; }
		/// <summary>
		/// Gets the extension.
		/// </summary>
		/// <value>The extension.</value>
		public string Extension
		{
			get { return Path.GetExtension(Filename)?.ToLower(); }
		}
		/// <summary>
		/// Gets the blocks.
		/// </summary>
		/// <value>The blocks.</value>
		public List<DownloadBlock> Blocks { get; private set; }
		/// <summary>
		/// Gets the messages to send.
		/// </summary>
		/// <value>The messages to send.</value>
		public int MessagesToSend { get; private set; }
		/// <summary>
		/// Gets the type of the processor.
		/// </summary>
		/// <value>The type of the processor.</value>
		public string ProcessorType { get; private set; }
		/// <summary>
		/// Gets the width of the address bit.
		/// </summary>
		/// <value>The width of the address bit.</value>
		public byte AddressBitWidth { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="DownloadFile"/> class.
		/// </summary>
		/// <param name="filename">The filename.</param>
		public DownloadFile(string filename)
		{
			if (filename == null)
				throw new ArgumentNullException();

			if (!Path.HasExtension(filename) || !File.Exists(filename))
				throw new ArgumentException("Invalid filename.");

			Blocks = new List<DownloadBlock>();

			Filename = filename;

			// The format is chosen by extension alone and the file content is never inspected. The
			// three lists share no entries, so the order of these checks does not matter.
			if (IsExtension(ExtensionsXML))
            {
				ParseXML();
            }
			else if (IsExtension(ExtensionsCBT_CBX))
            {
				ParseCBX();
            }
			else if (IsExtension(ExtensionsSRec))
			{
				ParseSRec();
			}
			else
			{
				throw new ArgumentException("File not supported.");
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DownloadFile"/> class.
		/// </summary>
		/// <param name="blocks">The blocks.</param>
		/// <param name="messagesToSend">The messages to send.</param>
		public DownloadFile(List<DownloadBlock> blocks, int messagesToSend)
		{
			// The caller's list is kept by reference rather than copied.
			Blocks = blocks;
			MessagesToSend = messagesToSend;
		}

		/// <summary>
		/// Parses the file.
		/// </summary>
		private void ParseXML()
		{
			// Any exception, including an MD5 mismatch, ends parsing and is passed on to the
			// caller of the constructor. A failed schema check returns before any block is added.
			try {
				XMLFile xf = new XMLFile();
				if (!xf.Check(Filename))
				{
					return;
				}

				XDocument xdoc = XDocument.Load(Filename);
				var packV2s = from pack in xdoc.Descendants("pack")
								select new
								{
									AddressBW = pack.Attribute("address_bitwidth").Value,
									BlockIDs = pack.Descendants("block"),
									ProcessorType = pack.Attribute("processor_type").Value,
								};

				List<string> blockIDs = new List<string>();
				ProcessorType = string.Empty;
				// Only the first pack element is read. Its block children give the ids of the
				// hexblocks to load.
				foreach (var e in packV2s)
				{
					// store information
					AddressBitWidth = byte.Parse(e.AddressBW);
					foreach (var id in e.BlockIDs)
					{
						blockIDs.Add(id.Value);
					}

					ProcessorType = e.ProcessorType;
					break;
				}

				// Hexblocks come out in document order, not in the order of the pack's block list.
				// Hexblocks whose ids are not listed are skipped.
				var query = from hexblock in xdoc.Descendants("hexblock")
							where blockIDs.Contains(hexblock.Attribute("id").Value)
							select new
							{
								Address = hexblock.Attribute("address").Value,
								Encrpytion = hexblock.Attribute("encryption").Value,
								DataLength = hexblock.Attribute("data_length").Value,
								MD5String = hexblock.Attribute("md5").Value,
								Bytes = hexblock.Value,
							};

				// This buffer is reused for every word; each pass overwrites all eight slots.
				byte[] tmp = new byte[8];
				foreach (var e in query)
				{
					DownloadBlock db = new DownloadBlock();
					db.StartAddress = UInt32.Parse(e.Address, System.Globalization.NumberStyles.AllowHexSpecifier);
					db.NumberOfEncriptedBytes = int.Parse(e.DataLength);
					db.Encryption = byte.Parse(e.Encrpytion);
					db.HasLengthInfo = db.Encryption > 0;

					// Spaces, tabs and line breaks all separate tokens, so "0A 1B\r\n2C" gives the
					// bytes 0A, 1B and 2C.
					string[] parts = e.Bytes.Replace(" ", "\t").Replace("\n", "\t").Replace("\r", "\t").Split(new char[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
					for (int i = 0; i < parts.Length; i++)
					{
						db.ByteData.Add(byte.Parse(parts[i], System.Globalization.NumberStyles.AllowHexSpecifier));
					}

					if (!XMLFile.verifyMd5Hash(db.ByteData, e.MD5String))
					{
						throw new Exception("MD5 Check failed: Block with address: 0x" + e.Address);
					}

					//no real Data Length entries in the file -> Has to count ourselves
					db.NumberOfBytes = db.ByteData.Count;

					// This packs the bytes into 64-bit words with the first byte most significant,
					// padding the last word with 0xFF. For example, the ten bytes 01..0A give
					// 0x0102030405060708 and 0x090AFFFFFFFFFFFF, and MessagesToSend grows by 2.
					for (int i = 0; i < db.ByteData.Count; )
					{
						for (int k = 0; k < 8; k++)
						{
							if (i == db.ByteData.Count)
							{
								tmp[k] = 0xFF;
							}
							else
							{
								tmp[k] = db.ByteData[i++];
							}
						}
						// BitConverter reads in host byte order. Reversing the buffer makes the
						// first file byte the high byte on a little-endian host.
						Array.Reverse(tmp);
						db.Data.Add(BitConverter.ToUInt64(tmp, 0));

						MessagesToSend++;
					}

					Blocks.Add(db);
				}
			}
			catch
			{
				throw;
			}
			finally { }
		}

		private void ParseCBX()
		{
			try 
			{
				AddressBitWidth = 16;
				var iExt = Path.GetExtension(Filename)?.ToLower();
				var isCBX = iExt.Equals(".cbx");
				// .cbx counts as encrypted too, so its blocks always get Encryption 1.
				var isCBE = iExt.Equals(".cbe") || isCBX;

				FileStream fs = File.OpenRead(Filename);
				StreamReader rd = new StreamReader(fs);
				
				char[] delimiterChars = new char[] { ' ' };
				
				// skip first line, the second line holds the start address
				string str = rd.ReadLine();
				str = rd.ReadLine();
				
				if(!str.StartsWith("$A") || !str.EndsWith(","))
				{
					throw new Exception("No start address found.");
				}

				DownloadBlock db = new DownloadBlock();
				db.Encryption = (byte)(isCBE ? 1 : 0);
				db.HasLengthInfo = isCBX;
				Blocks.Add(db);

				// This strips the "$A" and the trailing comma, so "$A8000," gives 0x8000.
				db.StartAddress = UInt32.Parse(str.Substring(2, str.Length - 3), System.Globalization.NumberStyles.AllowHexSpecifier);

				string tmp = "";

				// now comes the important part:
				while ((str = rd.ReadLine()) != null)
				{
					// new block or block-related stuff starts with $, 
					// the end is marked with a single character line or a double 0x03
					if (str.Length == 1 ||
						(str.StartsWith("$A") && str.EndsWith(",")))
					{
						// A partial word is padded with FF before the block changes, so "1234"
						// becomes "1234FFFFFFFFFFFF".
						if(tmp.Length > 0)
						{
							while (tmp.Length < 16)
							{
								tmp += "FF";
							}

							// save last value;
							db.Data.Add(UInt64.Parse(tmp, System.Globalization.NumberStyles.AllowHexSpecifier));
							MessagesToSend++;
							tmp = "";
						}

						// end encountered -> break
						if (str.Length == 1)
						{
							break;
						}
						
						db = new DownloadBlock();
						db.Encryption = (byte)(isCBE ? 1 : 0);
						db.HasLengthInfo = isCBX;
						Blocks.Add(db);

						db.StartAddress = UInt32.Parse(str.Substring(2, str.Length - 3), System.Globalization.NumberStyles.AllowHexSpecifier);
					}
					else if (str.StartsWith("%L") && str.EndsWith(","))
					{
						// block length
						db.NumberOfEncriptedBytes = int.Parse(str.Substring(2, str.Length - 3), System.Globalization.NumberStyles.AllowHexSpecifier);
					}
					else
					{
						// end?
						if (str.Contains("\u0003\u0003"))
						{
							break;
						}
						else
						{
							// data line

							// split up into parts
							string[] content = str.Split(delimiterChars);
							
							foreach (string d in content)
							{
								if (d.Length == 0)
								{
									continue;
								}
									
								tmp += d;
								// Tokens are joined as text. Only when every token is two hex
								// digits do eight tokens make exactly one word.
								if (tmp.Length == 16)
								{
									db.Data.Add(UInt64.Parse(tmp, System.Globalization.NumberStyles.AllowHexSpecifier));
									MessagesToSend++;
									tmp = "";
								}

								db.ByteData.Add(byte.Parse(d, System.Globalization.NumberStyles.AllowHexSpecifier));
								db.NumberOfBytes++;
								// Without a "%L" length (not CBX) the data bytes are counted.
								if (!db.HasLengthInfo)
								{
									db.NumberOfEncriptedBytes++;
								}
							}
						}
					}
				}

				rd.Close();
				fs.Close();
			}
			catch { throw; }
		}

		/// <summary>
		/// Parses the s rec.
		/// </summary>
		private void ParseSRec()
		{
			// A record starting exactly at the end of the current block is appended to it, and a
			// gap starts a new block. For example, a block at 0x1000 holding 16 bytes ends at
			// 0x1010: a record at 0x1010 extends it, and one at 0x1020 opens a new block. A record
			// whose address is below the current end opens a new block as well.
			var srecFile = new SRecFile(Filename);

			DownloadBlock lastBlock = null;
			foreach (var line in srecFile.Data)
			{
				DownloadBlock block = null;
				// The sum is done in ulong so that a block ending near 0xFFFFFFFF cannot wrap
				// around.
				if (lastBlock == null || (ulong)(lastBlock.StartAddress) + (ulong)lastBlock.ByteData.Count != line.Address)
				{
					block = new DownloadBlock();
					block.StartAddress = line.Address;
					Blocks.Add(block);
					lastBlock = block;
				}
				else
				{
					block = lastBlock;
				}

				block.ByteData.AddRange(line.Data);
				block.NumberOfBytes += line.Data.Length;
			}
		}

		/// <summary>
		/// Determines whether [is processor type] [the specified types].
		/// </summary>
		/// <param name="types">The types.</param>
		/// <returns><c>true</c> if [is processor type] [the specified types]; otherwise, <c>false</c>.</returns>
		public bool IsProcessorType(params string[] types)
		{
			if (types == null || string.IsNullOrEmpty(ProcessorType))
				return false;

			// The comparison is ordinal and case-sensitive.
			return types.Any(a => a.Equals(ProcessorType));
		}

		/// <summary>
		/// Determines whether [is extension] [the specified extensions].
		/// </summary>
		/// <param name="extensions">The extensions.</param>
		/// <returns><c>true</c> if [is extension] [the specified extensions]; otherwise, <c>false</c>.</returns>
		public bool IsExtension(params string[] extensions)
		{
			if (extensions == null || string.IsNullOrEmpty(Extension))
				return false;

			return extensions.Any(a => a.Equals(Extension));
		}

		/// <summary>
		/// Only XML files carry a processor type, so every other format gives Unknown. An XML type
		/// not listed here, including an empty one, maps to DSP.
		/// </summary>
		public DownloadDeviceType getDevType()
        {
			if (!IsExtension(DownloadFile.ExtensionsXML))
            {
				return DownloadDeviceType.Unknown;
			}

			if (IsProcessorType(new string[] { "LM3S9B96", "stellaris", "6" }))
			{
				return DownloadDeviceType.Copro;
			}
			else if (IsProcessorType(new string[] { "atx", "8" }))
			{
				return DownloadDeviceType.TMIB;
			}
			else
			{
				return DownloadDeviceType.DSP;
			}
		}
	}

	public enum DownloadDeviceType
    {
		Unknown = 0x00,
		DSP = 0x01,
		TMIB = 0x2,
		Copro = 0x3,
	}

	public class DownloadDeviceTypeHelper
	{
		/// <summary>
		/// Checks that the DSP device id is valid.
		/// </summary>
		/// <param name="DeviceID">The device identifier.</param>
		/// <returns></returns>
		public static Boolean IsValidDSPDeviceID(int DeviceID)
		{
			// DSP accepts every id outside 48..55, negative ones included.
			return (DeviceID < 48 || DeviceID > 55);
		}

		/// <summary>
		/// Checks that the TMIB device id is valid.
		/// </summary>
		/// <param name="DeviceID">The device identifier.</param>
		/// <returns></returns>
		public static Boolean IsValidTMIBDeviceID(int DeviceID)
		{
			// The TMIB range 48..51 lies inside the Copro range 48..55.
			return (DeviceID >= 48 && DeviceID <= 51);
		}

		/// <summary>
		/// Check that the coproc devices ids are valid
		/// </summary>
		/// <param name="DeviceID">The device identifier.</param>
		/// <returns></returns>
		public static Boolean IsValidCoproDeviceID(int DeviceID)
		{
			return (DeviceID >= 48 && DeviceID <= 55);
		}
		public static Boolean IsValidDeviceID(DownloadDeviceType dt, int DeviceID)
		{
			if (dt == DownloadDeviceType.DSP)
				return IsValidDSPDeviceID(DeviceID);
			else if (dt == DownloadDeviceType.Copro)
				return IsValidCoproDeviceID(DeviceID);
			else if (dt == DownloadDeviceType.TMIB)
				return IsValidTMIBDeviceID(DeviceID);
			// Unknown, or any undefined value, throws.
			throw new Exception("IsValidDeviceID() - unexpected type: " + dt.ToString());
		}

	}
}
