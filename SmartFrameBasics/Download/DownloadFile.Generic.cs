using System;
using System.IO;
using System.IO.Compression;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;

namespace SmartFrame.Basic.Download
{
    /// <summary>
    /// Reads a firmware file into address blocks; the format is chosen by file extension and parse
    /// errors are thrown to the caller of Create.
    /// </summary>
    public class DownloadFile
    {
        public static readonly string[] ExtensionsXML              = { ".xml" };
        public static readonly string[] ExtensionsCBT_CBX          = { ".cbt", ".cbx" };
        public static readonly string[] ExtensionsSRec             = { ".s19", ".s28", ".s37", ".s1", ".s2", ".s3", ".sx", ".srec", ".mot" };
        public static readonly string[] ExtensionsUpdateContainer  = { ".enc" };

        #region IProperty interface
        public string Filename
        {
            get;
            private set;
        }

        public string SimpleFilename
        {
            get
            {
                return Path.GetFileName(Filename);
            }
        }

        public string Extension
        {
            get
            {
                // Lower case so matching against the lower-case tables does not depend on how the
                // file was named.
                return Path.GetExtension(Filename)?.ToLower();
            }
        }

        public virtual List<DownloadBlock> Blocks
        {
            get;
            private set;
        }

        /// <summary>
        /// Counts eight-byte messages; XML and CBX count per block, encrypted containers estimate
        /// from the file size.
        /// </summary>
        public int MessagesToSend
        {
            get;
            private set;
        }

        public string ProcessorType
        {
            get;
            private set;
        }

        public byte AddressBitWidth
        {
            get;
            protected set;
        }
        #endregion

        #region DownloadFile
        private DownloadFile() { }

        protected DownloadFile(string filename)
        {
            if (filename == null)
            {
                throw new ArgumentNullException();
            }

            if (!Path.HasExtension(filename) || !File.Exists(filename))
            {
                throw new ArgumentException("Invalid filename.");
            }

            Blocks = new List<DownloadBlock>();

            Filename = filename;
            // extensions are fixed, do not need to use the lwoer function.
            // parsing file update for file type information
            if (IsExtension( ExtensionsXML))
            {
                ParseXML();
            }
            else if (IsExtension( ExtensionsCBT_CBX))
            {
                ParseCBX();
            }
            else if (IsExtension(ExtensionsSRec))
            {
                ParseSRec();
            }
            else if (IsExtension( ExtensionsUpdateContainer))
            {
                ParseUpdateContainer();
            }
            else
            {
                throw new ArgumentException("File not supported.");
            }
        }

        /// <summary>
        /// Encrypted containers need their own type; every other extension goes through the generic
        /// constructor, which throws on unsupported ones.
        /// </summary>
        public static DownloadFile Create(string filename)
        {
            if (FileUtil.IsExtension(filename, ExtensionsUpdateContainer))
            {
                return UpdateContainerFile.Create(filename);
            }
            else
            {

                return new DownloadFile(filename);
            }
        }

        /// <summary>
        /// Virtual function is used to verify the downloaded data
        /// Devices like the COM Hub should overload this function to verify the downloaded FPGA image
        /// </summary>
        /// <returns></returns>
        public virtual string Verify() => string.Empty;

        #endregion

        #region Private Data Handler
        void ParseXML()
        {
            try
            {
                var checker = new XMLFile();

                if (!checker.Check(this.Filename))
                {
                    return;
                }

                // xml files uses a custom data package format. Parse the file internally.
                var doc = XDocument.Load(Filename);

                // Only the first pack is read; its block list selects which hexblocks below are
                // loaded.
                var result = from pack in doc.Descendants("pack")
                             select new
                             {
                                 AddressBW = pack.Attribute("address_bitwidth").Value,
                                 BlockIDs = pack.Descendants("block"),
                                 ProcessorType = pack.Attribute("processor_type").Value
                             };

                var blockIDs = new List<string>();
                ProcessorType = string.Empty;

                foreach (var elem in result)
                {
                    AddressBitWidth = byte.Parse(elem.AddressBW);
                    foreach (var blockelem in elem.BlockIDs)
                    {
                        blockIDs.Add(blockelem.Value);
                    }
                    ProcessorType = elem.ProcessorType;
                    break; //description says that only one pack element exists in each file.
                }

                var result2 = (from results in doc.Descendants("hexblock")
                               where blockIDs.Contains(results.Attribute("id").Value)
                               select new
                               {
                                   Address   = results.Attribute("address").Value,
                                   Encrpytion= results.Attribute("encryption").Value,
                                   DataLength= results.Attribute("data_length").Value,
                                   MD5String = results.Attribute("md5").Value,
                                   Bytes     = results.Value
                               });
                // One buffer reused for every eight-byte group.
                byte[] tmp8 = new byte[8];
                foreach (var elem in result2)
                {
                    var block = new DownloadBlock();
                    block.StartAddress = UInt32.Parse(elem.Address, NumberStyles.AllowHexSpecifier);
                    block.NumberOfEncriptedBytes = int.Parse(elem.DataLength);
                    block.Encryption = byte.Parse(elem.Encrpytion);
                    block.HasLengthInfo = (block.Encryption > 0);

                    // All whitespace becomes tabs so any mix of spaces and line breaks splits into
                    // single hex byte tokens.
                    String[] subs = elem.Bytes.Replace(" ", "\t").Replace("\n", "\t").Replace("\r", "\t").Split(new char[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                    int j;
                    for (j = 0; j < subs.Length; j++)
                    {
                        block.ByteData.Add(Byte.Parse(subs[j], NumberStyles.AllowHexSpecifier));
                    }

                    // The hash is checked over the parsed bytes, so a mismatch aborts the whole
                    // file and reaches the caller through the catch below.
                    if( !XMLFile.verifyMd5Hash(block.ByteData, elem.MD5String ))
                    {
                        throw new Exception("MD5 Check failed: Block with address: 0x"+elem.Address);
                    }

                    block.NumberOfBytes = block.ByteData.Count;

                    // Groups bytes by eight, padding the last group with 0xFF. Example: 10 bytes
                    // give two values, the second holding 2 data bytes and 6 padding bytes.
                    for (j = 0; j < block.ByteData.Count;)
                    {
                        for (int i = 0; i < 8; i++)
                        {
                            if (j == block.ByteData.Count)
                            {
                                tmp8[i] = 0xFF;
                            }
                            else
                            {
                                tmp8[i] = block.ByteData[j++];
                            }
                        }
                        // Reversing makes BitConverter on little-endian hosts put the first file
                        // byte in the most significant position.
                        Array.Reverse(tmp8);  // Big Endian convert to intel byte order
                        block.Data.Add(BitConverter.ToUInt64(tmp8, 0));
                        MessagesToSend++;
                    }
                    Blocks.Add(block);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reads a text format where "$A...," starts a block at a hex address, "%L...," sets the
        /// encrypted length, a one-character line or ETX ETX ends the data, and other lines hold
        /// hex bytes.
        /// </summary>
        void ParseCBX()
        {
            var fs = default(FileStream);
            var sr = default(StreamReader);
            try
            {
                var ext = Path.GetExtension(Filename)?.ToLower();
                var cbxFile = ext.Equals(".cbx");
                // ".cbe" is never routed here, so only ".cbx" marks a file encrypted.
                bool encryptedFile = (ext.Equals(".cbe") || cbxFile);

                AddressBitWidth = 16;

                fs = File.OpenRead(Filename);
                sr = new StreamReader(fs);

                char[] separator = { ' ' };

                string strLine;
                DownloadBlock block;
                string strTmp = "";
                // The first line is skipped; the second must hold the start address.
                strLine = sr.ReadLine();
                strLine = sr.ReadLine();

                if (!strLine.StartsWith("$A") || !strLine.EndsWith(","))
                {
                    throw new Exception("No start address found.");
                }

                block = new DownloadBlock();
                block.Encryption = (byte)(encryptedFile ? 1 : 0);
                block.HasLengthInfo = cbxFile;
                Blocks.Add(block);

                // Drops the "$A" prefix and trailing comma. Example: "$A8000," gives 0x8000.
                block.StartAddress = UInt32.Parse(strLine.Substring(2, strLine.Length - 3), NumberStyles.AllowHexSpecifier); //first block starts with $A

                do
                {
                    strLine = sr.ReadLine();
                    if ((strLine.Length == 1) || (strLine.StartsWith("$A") && strLine.EndsWith(",")))
                    {
                        if (strTmp.Length > 0)
                        {
                            // Pads a partial group with FF bytes on the right before a new block
                            // or the end, like the XML path.
                            while (strTmp.Length < 16)
                            {
                                strTmp += "FF";
                            }
                            block.Data.Add(UInt64.Parse(strTmp, NumberStyles.AllowHexSpecifier));
                            MessagesToSend++;
                            strTmp = "";
                        }
                        if (strLine.Length == 1)
                        {
                            break;
                        }
                        block = new DownloadBlock();
                        block.Encryption = (byte)(encryptedFile ? 1 : 0);
                        block.HasLengthInfo = cbxFile;
                        Blocks.Add(block);
                        block.StartAddress = UInt32.Parse(strLine.Substring(2, strLine.Length - 3), NumberStyles.AllowHexSpecifier);
                    }
                    else if (strLine.StartsWith("%L") && strLine.EndsWith(","))
                    {
                        // The declared length; data bytes are not added to it (see below).
                        block.NumberOfEncriptedBytes = int.Parse(strLine.Substring(2, strLine.Length - 3), NumberStyles.AllowHexSpecifier);
                    }
                    else if (strLine.Contains("\u0003\u0003")) /* end of <ETX><ETX> */
                    {
                        break; // this is the final <ETX><ETX> character
                    }
                    else
                    {
                        String[] subs = strLine.Split(separator);
                        int j;

                        for (j = 0; j < subs.Length; j++)
                        {
                            if (subs[j].Length == 0)
                                continue;

                            strTmp += subs[j];
                            // Assumes two-digit tokens; sixteen hex digits form one eight-byte
                            // value.
                            if (strTmp.Length == 16)
                            {
                                block.Data.Add(UInt64.Parse(strTmp, NumberStyles.AllowHexSpecifier));
                                MessagesToSend++;
                                strTmp = "";
                            }
                            block.ByteData.Add(Byte.Parse(subs[j], NumberStyles.AllowHexSpecifier));
                            block.NumberOfBytes++;
                            if (!block.HasLengthInfo)
                                block.NumberOfEncriptedBytes++;
                        }
                    }
                } while (true);
            }
            catch
            {
                throw;
            }
            finally
            {
                sr?.Close();
                fs?.Close();
            }
        }

        void ParseSRec()
        {
            var file = new SRecFile(Filename);
            var currentBlock = default(DownloadBlock);

            foreach (var line in file.Data)
            {
                DownloadBlock block = null;

                // Starts a new block at a gap and at an overlapping or earlier address; only an
                // adjacent address is appended to the current block.
                if (currentBlock == null ||                                    // no block exists
                    (currentBlock.StartAddress + currentBlock.ByteData.Count) != line.Address)  // no adjacent memory address
                {
                    block = new DownloadBlock();

                    block.StartAddress = line.Address;
                    Blocks.Add(block);

                    currentBlock = block;
                }
                else
                {
                    block = currentBlock;
                }

                block.ByteData.AddRange(line.Data);
                block.NumberOfBytes += line.Data.Length;
            }
            // Eight bytes go in one message, as for the other formats.
            MessagesToSend = Blocks.Sum(b => (b.ByteData.Count + 7) / 8);
        }

        void ParseUpdateContainer()
        {
            // only valid type encrypted files are PCAN encrypted .enc
            using (var fs = File.OpenRead(Filename))
            {
                // number of messages is estimated from the file size (not known inside the file)
                if (fs != null)
                {
                    // Rounds up to whole eight-byte messages. Example: a 17-byte file gives 3.
                    MessagesToSend = Convert.ToInt32((fs.Length+7)/8);
                }
            }
        }
#endregion

        #region Helper function

        // compares this processors string to any supplied processor strings
        // processor types: value "PROCESSOR_TYPE", in DSPs this is the ASCII encoded name, in COMhub the device number.
        // to avoid unnecessary string handling, this one fct needs to get all supported parameters.
        public bool IsProcessorType(params string[] types) // example: new string[] {"LM3S9B96", "stellaris", "6"})
        {
            // A file without a processor type never matches.
            if ((types == null) ||
                String.IsNullOrEmpty(this.ProcessorType))
            {
                return false;
            }

            /*
             * Example reference 1: https://blog.jetbrains.com/dotnet/2012/06/25/linq-to-objects-under-the-hood/
             * Example reference 2: http://fsharpforfunandprofit.com/posts/lazy-tips-1/
             * 
             * > The default in LINQ: Execute While Enumerating
             * > LINQ queries are processed (i.e. evaluated, executed) during enumeration.
             * > This is the standard behavior of any LINQ query.
             * > Each result element is processed exactly once.
             * 
             * Description: Using the linq query methods without ToList() let to cascade/LINK loops.
             * Each object in the list is checked if the 
             * processType is part of the supplied parameter array.
             * When the function does only need to know if any supplied parameter is part of that function;
             * it is enought to break this loop once any parameter matches.
             * The smartest function is Any. Any returns true when any of the provided elements match the 
             * Func fct (in this case Func fct : a => a.Equals(this.ProcessorType)
             * and Any stops as soon as any listitemz matches 
             * (in comaprsion to more classical concept that stops AFTER list is created)
             */
            return types.Any(a => a.Equals(this.ProcessorType));
        }

        public bool IsExtension(params string[] extensions)
        {
            return FileUtil.IsExtension(Extension, extensions);
        }

        /// <summary>
        /// Only XML files carry a processor type; processor names fall through to DSP when nothing
        /// else matches, and other formats give Unknown.
        /// </summary>
        public virtual DownloadDeviceType getDevType()
        {
            DownloadDeviceType type = DownloadDeviceType.Unknown;

            if (IsExtension(ExtensionsXML))
            {
                if (IsProcessorType( "LM3S9B96", "stellaris", "6"))
                {
                    type = DownloadDeviceType.Copro;
                }
                else if (IsProcessorType("atx", "8"))
                {
                    type = DownloadDeviceType.TMIB;
                }
                else
                {
                    type = DownloadDeviceType.DSP;
                }
            }
            return type;
        }
        #endregion
    }
}
