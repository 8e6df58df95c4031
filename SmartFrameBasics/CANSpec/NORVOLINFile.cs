/*
 * Reads and writes a versioned binary CAN specification made of interfaces, feature sets and
 * channels, where each channel holds messages and each message holds signals. A byte buffer goes
 * to the constructor, which hashes it with SHA-512; parseBuffer then walks it with the shared
 * Index cursor through the getNext helpers, reading fields in the same order the Write methods
 * emit them, and from version 2002 on every section, channel, message and signal sits in a
 * length-prefixed chunk. The second Create builds a new instance from sensor and message
 * definitions plus a template's interfaces, then serializes it with WriteNORVOLIN2Byte and hashes
 * those bytes. The parsed model feeds lookups such as signal bit masks keyed by CAN ID,
 * per-subtype marker tables, a data interpreter and definition lists. Wherever a channel's
 * interface ID has no entry, Interfaces[0] is used instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using SmartFrame.Basic.CANSpecUtils;

namespace SmartFrame.Basic.CANSpec
{
    public class NORVOLINFile
    {
        /// <summary>
        /// First key GetDataInterpreter hands to a channel mask; each qualifying channel takes the
        /// next integer from here.
        /// </summary>
        public static readonly int UniversalInterpreterKeyOffset = 1000;

        /// <summary>
        /// Marker value in a message header that flags a port-addressed message. When the first of
        /// three IDs is at least this value, the next two ints are read as PortID and PortIdx
        /// instead of CAN IDs, and the stored ID becomes PortID plus this offset.
        /// </summary>
        public const int MagicPortIDOffset = 0x800;

        /// <summary>
        /// Together with the two constants below, these bound the versions GetVersionStatus
        /// accepts: anything outside 2000..2100 is rejected, and 2019..2100 counts as newer than
        /// current.
        /// </summary>
        public const int MIN_SUPPORTED_VERSION = 2000;
        public const int CUR_SUPPORTED_VERSION = 2018;
        public const int MAX_SUPPORTED_VERSION = 2100;

        /// <summary>
        /// Format version read from or written as the first four bytes. Nearly every read and write
        /// step branches on it, so changing it on a loaded instance changes the layout
        /// WriteNORVOLIN2Byte produces.
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// SHA-512 digest (64 bytes) of either the raw input buffer or the bytes produced by the
        /// building Create; GetDataInterpreter passes it to the root InterpretationMask.
        /// </summary>
        public byte[] Hash { get; private set; }

        /// <summary>
        /// Channels keyed by their name after AdjustChannelName and, from version 2003, the
        /// interface prefix of AdjustNameForIfc. During parsing a repeated name is merged into the
        /// existing entry rather than added.
        /// </summary>
        public Dictionary<string, NORVOLINFileChannel> Channels { get; set; }
        /// <summary>
        /// Interfaces keyed by ID. Key 0 is the fallback for channels whose InterfaceID has no
        /// entry. After parsing at least one interface, key 0 can refer to the same object as
        /// another key, so Count and Values then include that interface twice.
        /// </summary>
        public Dictionary<short, ICANSpecInterface> Interfaces { get; set; }

        /// <summary>
        /// Feature sets keyed by ID; only present in data of version 2012 or later.
        /// </summary>
        public Dictionary<short, ICANSpecFeatureSet> FeatureSets { get; set; }

        /// <summary>
        /// Read cursor into Buffer shared by every getNext helper and chunk reader. All parse
        /// methods advance it in place, so they must run in the fixed order parseBuffer uses and
        /// cannot be interleaved.
        /// </summary>
        private int Index { get; set; }
        /// <summary>
        /// Raw bytes being parsed, or the serialized bytes of a built instance. parseBuffer sets it
        /// to null when it finishes, whether it succeeded or not.
        /// </summary>
        private byte[] Buffer { get; set; }

        /// <summary>
        /// Hashes the buffer in the constructor, then parses it; returns null when the version
        /// check fails or any read throws. The returned instance no longer holds the buffer.
        /// </summary>
        public static NORVOLINFile Create(byte[] buffer, bool useExactVersionOnly)
        {
            var file = new NORVOLINFile(buffer);
            // parseBuffer reports failure with false rather than an exception, so callers only
            // ever see null or a fully parsed file.
            return !file.parseBuffer(useExactVersionOnly) ? null : file;
        }

        /// <summary>
        /// Builds a file with the template's version from sensor definitions: each sensor becomes a
        /// channel via NORVOLINFileChannel.Create, the interfaces those channels use are copied
        /// from the template, and the result is serialized and hashed. Any exception along the way,
        /// including a missing template interface lookup or an empty interface set during writing,
        /// makes the method return null.
        /// </summary>
        public static NORVOLINFile Create(NORVOLINFile template, List<ReadSensorDefinition> sensors, List<ReadMessageDefinition> messages)
        {
            var res = new NORVOLINFile();
            try
            {
                res.Version = template.Version;
                // Collects distinct interface IDs in first-seen order, so each one is copied from
                // the template only once.
                var usedInterfaces = new List<short>();
                foreach (var sensor in sensors)
                {
                    var channel = NORVOLINFileChannel.Create(sensor, messages);
                    if (channel != null)
                    {
                        // Built channels carry no feature sets, so WriteChannelsToBytestream
                        // writes each of them exactly once instead of once per feature-set ID.
                        channel.FeatureSetIDs.Clear();
                        channel.FeatureSetOperator = OperatorType.NOP;
                        // Keeps only the channel's offset value and resets the second field, the
                        // one written after Offset as CopyMode, to 0.
                        channel.IDOffset = new NORVOLINFileChannelIDOffset(Convert.ToInt32(channel.IDOffset.Offset), 0);
                        // Keyed by channel name, so a later sensor producing the same name
                        // replaces the earlier channel.
                        res.Channels[channel.ChannelName] = channel;
                        if (!usedInterfaces.Contains(channel.InterfaceID))
                        {
                            usedInterfaces.Add(channel.InterfaceID);
                        }
                    }
                }

                // Before 2002 the format stores only a single interface type, so only interface 0
                // is copied or created.
                if (template.Version < 2002)
                {
                    res.getInterface(template, 0);
                }
                else
                {
                    foreach (var ifcId in usedInterfaces)
                    {
                        res.getInterface(template, ifcId);
                    }
                }

                // Serializes before hashing, so Hash reflects exactly the bytes SaveToFile would
                // write.
                res.Buffer = res.WriteNORVOLIN2Byte();
                // Disposes the SHA-512 instance right after use; a new one is created per call.
                using (var sha = SHA512.Create())
                {
                    res.Hash = sha.ComputeHash(res.Buffer);
                }
            }
            catch
            {
                // Discards a partly built instance so callers never receive one with missing
                // interfaces, buffer or hash.
                res = null;
            }
            return res;
        }

        /// <summary>
        /// Copies one interface from the template into this file. Returns false when the ID is
        /// already present or, for a non-zero ID, when the template lacks it; in that case nothing
        /// is added.
        /// </summary>
        private bool getInterface(NORVOLINFile template, short id)
        {
            // Prevents a second call with the same ID from replacing an interface already copied.
            if (Interfaces.ContainsKey(id))
            {
                return false;
            }
            // ID 0 is always filled, from the template when present, otherwise with a CAN/ANY
            // default, so the fallback lookups on Interfaces[0] have an entry.
            if (id == 0)
            {
                // Default base IDs are 0x400 for UDT, 0x500 for objects and 0x700 for targets;
                // GetIdentifierLookup uses BaseID_UDT to pick marker values.
                Interfaces[0] =
                    template.Interfaces.ContainsKey(id)
                        ? new NORVOLINFileInterface(template.Interfaces[0])
                        : new NORVOLINFileInterface
                        {
                            ID = 0, Type = InterfaceType.CAN, Subtype = CANSpecInterfaceSubType.ANY,
                            BaseID_UDT = 0x400, BaseID_Object = 0x500, BaseID_Target = 0x700
                        };
            }
            else
            {
                // A non-zero interface missing from the template is skipped; channels on it later
                // fall back to Interfaces[0].
                if (!template.Interfaces.ContainsKey(id))
                {
                    return false;
                }
                Interfaces[id] = new NORVOLINFileInterface(template.Interfaces[id]);
            }
            return true;
        }

        public bool Merge(NORVOLINFile other)
        {
            return false;
        }

        #region Constructors

        /// <summary>
        /// Starts with empty dictionaries and no buffer or hash; the building Create relies on
        /// these dictionaries being non-null.
        /// </summary>
        protected NORVOLINFile()
        {
            Buffer = null;
            Hash = null;
            Channels = new Dictionary<string, NORVOLINFileChannel>();
            Interfaces = new Dictionary<short, ICANSpecInterface>();
            FeatureSets = new Dictionary<short, ICANSpecFeatureSet>();
        }

        /// <summary>
        /// Chains to the parameterless constructor first so the dictionaries exist before parsing
        /// fills them.
        /// </summary>
        protected NORVOLINFile(byte[] buffer)
            : this()
        {
            Buffer = buffer;
            using (var sha = SHA512.Create())
            {
                // Hashes the whole input, including bytes parsing later skips or rejects, so two
                // files with the same bytes get the same Hash.
                Hash = sha.ComputeHash(buffer);
            }
        }
        #endregion

        #region Parsing NORVOLIN2 Data

        /// <summary>
        /// Reads a 4-byte chunk length and returns the index just past that chunk. For example,
        /// with Index at 10 and a stored length of 20, the length occupies bytes 10..13, Index
        /// becomes 14 and the result is 34. Callers reset Index to this value after parsing, which
        /// skips any trailing fields in the chunk they do not read.
        /// </summary>
        private int getChunkEndIndex()
        {
            var length = getNextInt();
            return Index + length;
        }

        /// <summary>
        /// Reads a 4-byte int at Index in the machine's byte order used by BitConverter and
        /// advances by 4. Reading past the end throws, which parseBuffer turns into false.
        /// </summary>
        private int getNextInt()
        {
            try
            {
                // The remaining getNext helpers follow the same pattern with their own widths:
                // long 8, short 2, float 4, double 8, char 2 and bool 1.
                var da = BitConverter.ToInt32(Buffer, Index);
                Index += 4;
                return da;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private long getNextLong()
        {
            try
            {
                var da = BitConverter.ToInt64(Buffer, Index);
                Index += 8;
                return da;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private short getNextShort()
        {
            try
            {
                var da = BitConverter.ToInt16(Buffer, Index);
                Index += 2;
                return da;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private float getNextFloat()
        {
            try
            {
                var da = BitConverter.ToSingle(Buffer, Index);
                Index += 4;
                return da;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private double getNextDouble()
        {
            try
            {
                var da = BitConverter.ToDouble(Buffer, Index);
                Index += 8;
                return da;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private char getNextChar()
        {
            try
            {
                var da = BitConverter.ToChar(Buffer, Index);
                Index += 2;
                return da;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private bool getNextBool()
        {
            try
            {
                // BitConverter.ToBoolean treats any non-zero byte as true, so only one byte is
                // consumed.
                var da = BitConverter.ToBoolean(Buffer, Index);
                Index += 1;
                return da;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Merges message definitions from all channels, keyed by MessageName, so when several
        /// channels yield the same name the one seen last wins.
        /// </summary>
        public List<ReadMessageDefinition> getReadMessageDefinitionList()
        {
            var list = new Dictionary<string, ReadMessageDefinition>();
            foreach (var channel in Channels.Values)
            {
                foreach (var definition in channel.getReadMessageDefinitionList())
                {
                    // Assigning by key instead of Add avoids an exception on duplicate message
                    // names.
                    list[definition.MessageName] = definition;
                }
            }
            return list.Values.ToList();
        }

        /// <summary>
        /// Converts each channel to a sensor definition and numbers them 0, 1, 2 … in the
        /// enumeration order of Channels, not by any stored number.
        /// </summary>
        public List<ReadSensorDefinition> getReadSensorDefinitionList()
        {
            var list = new List<ReadSensorDefinition>();

            var counter = 0;

            foreach (var channel in Channels.Values)
            {
                var def = channel.toReadSensorDefinition();
                // Overwrites whatever SensorNo the conversion produced with the running counter.
                def.SensorNo = counter++;
                list.Add(def);
            }
            return list;
        }

        /// <summary>
        /// Builds one root mask tied to the device mapping and this file's Hash, and adds a channel
        /// mask for each channel UseChannel accepts.
        /// </summary>
        public IDataInterpreter GetDataInterpreter(ICANSpecDeviceMapping deviceMapping)
        {
            InterpretationMask root = new InterpretationMask(deviceMapping, Hash);
            // Keys are consecutive only across accepted channels: three qualifying channels get
            // 1000, 1001 and 1002, whatever channels lie between them.
            var nextKey = UniversalInterpreterKeyOffset;
            foreach (var channel in Channels.Values)
            {
                if (UseChannel(channel))
                {
                    // Channels whose InterfaceID has no entry, such as the -1 read from files
                    // older than 2003, use interface 0's subtype.
                    var ifc = Interfaces.ContainsKey(channel.InterfaceID)
                        ? Interfaces[channel.InterfaceID]
                        : Interfaces[0];
                    ChannelMask mask = channel.ToInterpretationMask(channel.IDOffset, ifc.Subtype, nextKey++);
                    root.AddChannel(mask);
                }
            }
            return root;
        }

        /// <summary>
        /// Only the two TM_Instant_Statistic interpretation types produce channel masks; every
        /// other channel is left out of the interpreter.
        /// </summary>
        private bool UseChannel(NORVOLINFileChannel channel)
        {
            return channel.InterpretationType == InterpretationTypes.TM_Instant_Statistic_V2 || channel.InterpretationType == InterpretationTypes.TM_Instant_Statistic_V3;
        }

        #endregion

        #region Parsing new NORVOLIN format
        /// <summary>
        /// Returns -1 for versions outside 2000..2100, 1 for 2019..2100 (newer than current) and 0
        /// for 2000..2018.
        /// </summary>
        protected int GetVersionStatus()
        {
            if ((Version < MIN_SUPPORTED_VERSION) || (Version > MAX_SUPPORTED_VERSION))
            {
                return -1;
            }
            if (Version > CUR_SUPPORTED_VERSION)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Rejects unsupported versions and, when only exact versions are allowed, also newer ones.
        /// For example, version 2050 passes with useExactVersionOnly false but fails with true;
        /// version 1999 always fails.
        /// </summary>
        protected virtual bool CheckVersion(bool useExactVersionOnly)
        {
            int versionStatus = GetVersionStatus();
            if (versionStatus < 0)
            {
                return false;
            }
            // Uses the non-short-circuit & on two bools; both operands are plain values, so the
            // result equals &&.
            if ((0 < versionStatus) & useExactVersionOnly)
            {
                return false;
            }
            return true;
        }

        protected virtual void HandleException(Exception ex)
        {
        }

        /// <summary>
        /// Hook for derived classes to rename channels as they are parsed; the base version returns
        /// the name unchanged. It runs before the interface prefix is added.
        /// </summary>
        protected virtual string AdjustChannelName(string name)
        {
            return name;
        }

        /// <summary>
        /// Prefixes a name with its interface ID when the ID is positive, so names from different
        /// interfaces stay distinct; ID 3 and "Speed" give "3_Speed", while ID 0 or -1 leave the
        /// name as is.
        /// </summary>
        protected virtual string AdjustNameForIfc(string name, int ifcID)
        {
            return 0 >= ifcID
                ? name
                : String.Format("{0}_{1}", ifcID, name);
        }

        /// <summary>
        /// Bit masks for the signals matched by CANSpecHelper.SerialNumberLookup, keyed by CAN ID.
        /// </summary>
        public Dictionary<uint, ISignalMask> GetSerialBitmasks()
        {
            return GetBitmasks(CANSpecHelper.SerialNumberLookup);
        }

        /// <summary>
        /// Builds a mask for each CAN ID carrying a signal whose name or alias matches one of the
        /// given names. Channels are visited in dictionary order and the first mask stored for an
        /// ID is kept, so later channels and later matching signals in the same message never
        /// replace it.
        /// </summary>
        public Dictionary<uint, ISignalMask> GetBitmasks(params string[] names)
        {
            var bitmasks = new Dictionary<uint, ISignalMask>();
            foreach (var channel in Channels.Values)
            {
                var canInterface = Interfaces.ContainsKey(channel.InterfaceID)
                    ? Interfaces[channel.InterfaceID]
                    : Interfaces[0];
                foreach (var msg in channel.Messages)
                {
                    foreach (var msgID in msg.IDs)
                    {
                        // An ID already filled by an earlier channel or message is skipped
                        // entirely, including its other signals.
                        if (bitmasks.ContainsKey((uint)msgID))
                        {
                            continue;
                        }
                        foreach (var signal in msg.Signals)
                        {
                            if (!signal.SignalName.EqualsAny(names) && !signal.SignalAliasName.EqualsAny(names))
                            {
                                continue;
                            }

                            // A single-ID message on a channel with a positive ID offset is
                            // expanded to four IDs; otherwise only the listed ID is used.
                            var steps = ((msg.IDs.Count == 1) && (channel.IDOffset.Offset > 0))
                                ? 4
                                : 1;

                            for (uint i = 0; i < steps; i++)
                            {
                                // With message ID 0x500 and channel offset 0x10 the four IDs are
                                // 0x500, 0x510, 0x520 and 0x530.
                                var offset = i * channel.IDOffset.Offset;

                                // The first SP_MODE signal in the message is passed along to the
                                // mask factory, or null when the message has none.
                                var modeSignal = msg.Signals.FirstOrDefault(a => a.DataType == DataType.SP_MODE);

                                var id = (uint)msgID + offset;
                                // Keeps the first mask for an ID when expanded IDs overlap those
                                // of another signal or message.
                                if (!bitmasks.ContainsKey(id))
                                {
                                    bitmasks.Add(id,
                                        BitMaskFactory.CreateBitMask(signal, modeSignal, canInterface.Subtype,
                                            (DataFormat)msg.DataFormat));
                                }
                            }
                        }
                    }
                }
            }
            return bitmasks;
        }

        /// <summary>
        /// For each subtype, maps CAN IDs 0x400..0xFFF to a marker value, but only where every
        /// matching channel message on that subtype agrees on a single marker; IDs that get no
        /// marker or more than one distinct marker are left out. It finally adds fixed entries for
        /// IDs 0x430..0x433 under the subtype's default value.
        /// </summary>
        public Dictionary<CANSpecInterfaceSubType, Dictionary<uint, ushort>> GetIdentifierLookup()
        {
            var res = new Dictionary<CANSpecInterfaceSubType, Dictionary<uint, ushort>>();
            var mskToMarker = new Dictionary<uint, ushort>();

            var hasImpl = Interfaces.Values.Any(a => a.Subtype == CANSpecInterfaceSubType.SENSOR_0A_F);
            var hasGeng = hasImpl && Interfaces.Values.Any(b => b.Subtype == CANSpecInterfaceSubType.SENSOR_0C);

            // Scans 3072 IDs and for each one visits every channel and message, so the cost grows
            // with ID range times message count.
            for (uint anyCanID = 0x400; anyCanID < 0x1000; anyCanID++)
            {
                var tmpLst = new List<Tuple<CANSpecInterfaceSubType, ushort>>();
                foreach (var channel in Channels.Values)
                {
                    var canInterface = Interfaces.ContainsKey(channel.InterfaceID)
                        ? Interfaces[channel.InterfaceID]
                        : Interfaces[0];
                    foreach (var msg in channel.Messages)
                    {
                        // Without a positive channel offset the identifier is built from the first
                        // ID alone with count 1 and step 1.
                        var tmpOffset = (channel.IDOffset.Offset > 0) ? channel.IDOffset.Offset : 1;
                        var tmpIdCount = (channel.IDOffset.Offset > 0) ? msg.IDs.Count : 1;
                        var identifier = new NORVOLINFileIdentifier((uint)msg.IDs[0], (uint)tmpIdCount, (uint)tmpOffset);
                        for (ushort marker_bit = 0;
                            marker_bit < 4;
                            marker_bit++)
                        {
                            // Marker bits 0..3 are tried in turn; the match rule itself belongs to
                            // NORVOLINFileIdentifier.Matches.
                            if (identifier.Matches(anyCanID, marker_bit))
                            {
                                // IDs from BaseID_UDT+4 through BaseID_UDT+127 get the marker bit
                                // plus 0x34, others the plain bit. With BaseID_UDT 0x400, ID 0x410
                                // and marker bit 1 give 0x35, while ID 0x500 and marker bit 1 give
                                // 1.
                                var markerValue = canInterface.BaseID_UDT + 4 <= anyCanID &&
                                                  anyCanID <= canInterface.BaseID_UDT + 127
                                    ? (ushort)(marker_bit + 0x34)
                                    : marker_bit;

                                var tuple = Tuple.Create(canInterface.Subtype, markerValue);

                                if (!tmpLst.Contains(tuple))
                                {
                                    tmpLst.Add(tuple);
                                }
                            }

                            // For SENSOR_0C interfaces the loop stops after marker bit 0, so only
                            // that bit is ever tested for them.
                            if (canInterface.Subtype == CANSpecInterfaceSubType.SENSOR_0C)
                            {
                                break;
                            }
                        }
                    }
                }

                // tmpLst holds distinct (subtype, marker) pairs, so a count of exactly one means
                // all matches for this subtype agreed on one marker.
                foreach (CANSpecInterfaceSubType subtype in Enum.GetValues(typeof(CANSpecInterfaceSubType)))
                {
                    var lstValues = tmpLst.Where(a => a.Item1 == subtype).Select(b => b.Item2).ToList();
                    // Zero matches or two or more different markers leave the ID absent for that
                    // subtype.
                    if (lstValues.Count() == 1)
                    {
                        if (!res.ContainsKey(subtype))
                        {
                            res[subtype] = new Dictionary<uint, ushort>();
                        }
                        res[subtype][anyCanID] = lstValues[0];
                    }
                }
            }

            // Always runs last, so for the default subtype IDs 0x430..0x433 map to 0x30..0x33,
            // replacing any value the scan stored for them.
            for (ushort marker_bit = 0; marker_bit < 4; marker_bit++)
            {
                var msk = 0x430u + marker_bit;
                var val = (ushort)(marker_bit + 0x30);
                if (!res.ContainsKey(default(CANSpecInterfaceSubType)))
                {
                    res[default(CANSpecInterfaceSubType)] = new Dictionary<uint, ushort>();
                }
                res[default(CANSpecInterfaceSubType)][msk] = val;
            }
            return res;
        }


        /// <summary>
        /// Writes Buffer to the path and returns true; returns false when there is no buffer or the
        /// write throws, without reporting why.
        /// </summary>
        public bool SaveToFile(string path)
        {
            if (Buffer == null)
            {
                return false;
            }
            try
            {
                File.WriteAllBytes(path, Buffer);
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Emits version, then interfaces, feature sets and channels in the same order parseBuffer
        /// reads them, using the current Version for every layout decision.
        /// </summary>
        public byte[] WriteNORVOLIN2Byte()
        {
            var DataArray = new List<byte>();

            // The version is never chunk-framed, so a reader can always read it before knowing the
            // layout.
            DataArray.AddRange(BitConverter.GetBytes(Version));

            WriteInterfaces(Interfaces, Version, ref DataArray);
            WriteFeatureSets(FeatureSets, Version, ref DataArray);
            WriteChannels(Channels, Version, ref DataArray, Interfaces);

            return DataArray.ToArray();
        }

        /// <summary>
        /// Before 2002 only the first interface's type is written as a short (CAN when there are
        /// none). From 2002 the section is a chunk holding the interface count followed by one
        /// chunk per interface.
        /// </summary>
        private void WriteInterfaces(IDictionary<short, ICANSpecInterface> canInterfaces, int TargetVersion, ref List<byte> dataArray)
        {
            if (TargetVersion < 2002)
            {
                // ElementAt(0) follows dictionary enumeration order, which is what parseInterfaces
                // stores as interface 0 for these versions.
                dataArray.AddRange(BitConverter.GetBytes((short)(canInterfaces.Count == 0 ? InterfaceType.CAN : canInterfaces.ElementAt(0).Value.Type)));
                return;
            }

            var retVal = new List<byte>();
            // Count includes every key, so an interface stored under two keys is counted and
            // written twice.
            retVal.AddRange(BitConverter.GetBytes(canInterfaces.Count));
            foreach (NORVOLINFileInterface canInterface in canInterfaces.Values)
            {
                var chunk = new List<byte>();
                WriteInterface(canInterface, TargetVersion, ref chunk);
                WriteChunk(ref retVal, chunk);
            }
            WriteChunk(ref dataArray, retVal);
        }

        private void WriteInterface(NORVOLINFileInterface canInterface, int TargetVersion, ref List<byte> dataArray)
        {
            if (TargetVersion < 2002)
            {
                return;
            }

            // Field order type, ID, subtype and, after 2002, the three base IDs matches
            // parseInterface.
            dataArray.AddRange(BitConverter.GetBytes((short)canInterface.Type));
            dataArray.AddRange(BitConverter.GetBytes(canInterface.ID));
            dataArray.AddRange(BitConverter.GetBytes((short)canInterface.Subtype));
            // Version 2002 itself stores no base IDs; readers of that version fall back to the
            // interface defaults.
            if (TargetVersion > 2002)
            {
                dataArray.AddRange(BitConverter.GetBytes(canInterface.BaseID_UDT));
                dataArray.AddRange(BitConverter.GetBytes(canInterface.BaseID_Object));
                dataArray.AddRange(BitConverter.GetBytes(canInterface.BaseID_Target));
            }
        }

        /// <summary>
        /// Feature sets exist only from 2012; older versions write nothing here, matching
        /// ParseFeatureSets.
        /// </summary>
        private void WriteFeatureSets(IDictionary<short, ICANSpecFeatureSet> featureSets, int targetVersion, ref List<byte> dataArray)
        {
            if (targetVersion < 2012)
            {
                return;
            }
            var chunk = new List<byte>();
            WriteFeatureSetToBytestream(featureSets, ref chunk);
            WriteChunk(ref dataArray, chunk);

        }

        /// <summary>
        /// Writes the set count, then one chunk per set holding its ID, operator and item list.
        /// </summary>
        private void WriteFeatureSetToBytestream(IDictionary<short, ICANSpecFeatureSet> featureSets, ref List<byte> dataArray)
        {
            dataArray.AddRange(BitConverter.GetBytes(featureSets.Count));
            foreach (NORVOLINFileFeatureSet fs in featureSets.Values)
            {
                var chunk = new List<byte>();
                chunk.AddRange(BitConverter.GetBytes(fs.ID));
                chunk.AddRange(BitConverter.GetBytes((ushort)fs.Operator));
                WriteFeatureItemsToBytestream(fs.Features, ref chunk);

                WriteChunk(ref dataArray, chunk);
            }
        }

        /// <summary>
        /// Each item is a chunk of key string, value string and operator, read back by
        /// parseFeatureItem.
        /// </summary>
        private void WriteFeatureItemsToBytestream(Dictionary<string, ICANSpecFeatureSetItem> features, ref List<byte> dataArray)
        {
            dataArray.AddRange(BitConverter.GetBytes(features.Count));
            foreach (NORVOLINFileFeatureSetItem feature in features.Values)
            {
                var chunk = new List<byte>();
                WriteString(ref chunk, feature.Key);
                WriteString(ref chunk, feature.Value);
                chunk.AddRange(BitConverter.GetBytes((ushort)feature.Operator));
                WriteChunk(ref dataArray, chunk);
            }
        }

        /// <summary>
        /// From 2002 the whole channel list is wrapped in one chunk; before that it is written
        /// unframed.
        /// </summary>
        private void WriteChannels(Dictionary<string, NORVOLINFileChannel> ChannelList, int TargetVersion, ref List<byte> dataArray, IDictionary<short, ICANSpecInterface> canInterfaces)
        {
            if (TargetVersion < 2002)
            {
                WriteChannelsToBytestream(ChannelList, TargetVersion, ref dataArray, canInterfaces);
                return;
            }

            var chunk = new List<byte>();
            WriteChannelsToBytestream(ChannelList, TargetVersion, ref chunk, canInterfaces);
            WriteChunk(ref dataArray, chunk);
        }

        /// <summary>
        /// Writes a channel count and then each channel, skipping those the inline rule excludes.
        /// From 2003, a channel with feature-set IDs is written once per ID, and each ID is also
        /// used as the key for choosing the interface, falling back to the first interface.
        /// </summary>
        private void WriteChannelsToBytestream(Dictionary<string, NORVOLINFileChannel> ChannelList, int TargetVersion, ref List<byte> dataArray, IDictionary<short, ICANSpecInterface> canInterfaces)
        {
            // Remembers where the count belongs, since it is only known after skipping and
            // expanding channels.
            var idx = dataArray.Count;
            int nbChannelWritten = 0;
            foreach (var channel in ChannelList.Values)
            {
                if ((channel.UsageType == 30) && (channel.BusNo < 1)) //skip channels of usage type 30 with a bus number below 1
                    continue;

                // Throws when there are no interfaces; the building Create catches this and
                // returns null.
                var defaultInterface = canInterfaces.ElementAt(0).Value as NORVOLINFileInterface;
                if ((TargetVersion <= 2002) || (channel.FeatureSetIDs.Count == 0))
                {
                    var ifc = canInterfaces.ContainsKey(channel.InterfaceID) ? canInterfaces[channel.InterfaceID] : defaultInterface;
                    WriteChannel(channel, TargetVersion, ref dataArray, ifc);
                    nbChannelWritten++;
                }
                else
                {
                    // A channel with N feature-set IDs is written N times with identical content
                    // apart from the interface ID in its header.
                    foreach (var fsId in channel.FeatureSetIDs)
                    {
                        WriteChannel(channel, TargetVersion, ref dataArray, canInterfaces.ContainsKey(fsId) ? canInterfaces[fsId] : defaultInterface);
                        nbChannelWritten++;
                    }
                }
            }
            // Inserts the final count in front of the channel data; for pre-2002 output this
            // places it right after the interface type.
            dataArray.InsertRange(idx, BitConverter.GetBytes(nbChannelWritten));
        }

        private void WriteChannel(NORVOLINFileChannel channel, int TargetVersion, ref List<byte> dataArray, ICANSpecInterface canInterface)
        {
            if (TargetVersion < 2002)
            {
                WriteChannelToBytestream(channel, TargetVersion, ref dataArray, canInterface);
                return;
            }
            var chunk = new List<byte>();
            WriteChannelToBytestream(channel, TargetVersion, ref chunk, canInterface);
            WriteChunk(ref dataArray, chunk);
        }

        private void WriteChannelToBytestream(NORVOLINFileChannel channel, int TargetVersion, ref List<byte> dataArray, ICANSpecInterface canInterface)
        {
            WriteChannelHeader(channel, TargetVersion, ref dataArray, canInterface);
            WriteMessages(channel.Messages, TargetVersion, ref dataArray, canInterface);
        }

        /// <summary>
        /// Header fields are a chunk from 2002 on, followed by the message list, as
        /// parseChannelStub reads them.
        /// </summary>
        private void WriteChannelHeader(NORVOLINFileChannel channel, int TargetVersion, ref List<byte> dataArray, ICANSpecInterface canInterface)
        {
            if (TargetVersion < 2002)
            {
                WriteChannelHeaderChunk(channel, TargetVersion, ref dataArray, canInterface);
                return;
            }

            var chunk = new List<byte>();
            WriteChannelHeaderChunk(channel, TargetVersion, ref chunk, canInterface);
            WriteChunk(ref dataArray, chunk);
        }

        /// <summary>
        /// Fields appear in the order parseChannelHeaderStub reads them, with each later version
        /// appending more at the end.
        /// </summary>
        private void WriteChannelHeaderChunk(NORVOLINFileChannel channel, int TargetVersion, ref List<byte> dataArray, ICANSpecInterface canInterface)
        {
            WriteString(ref dataArray, channel.ChannelName);
            WriteString(ref dataArray, channel.ChannelAliasName);
            dataArray.AddRange(BitConverter.GetBytes(channel.BusNo));
            dataArray.AddRange(BitConverter.GetBytes(channel.X_Offset));
            dataArray.AddRange(BitConverter.GetBytes(channel.Y_Offset));
            dataArray.AddRange(BitConverter.GetBytes(channel.Z_Offset));
            dataArray.AddRange(BitConverter.GetBytes(channel.X_Ori_Offset));
            dataArray.AddRange(BitConverter.GetBytes((int)channel.InterpretationType));
            if (TargetVersion > 2001)
            {
                dataArray.AddRange(BitConverter.GetBytes(channel.UsageType));
            }
            if (TargetVersion > 2002)
            {
                // Writes -1 when this file has no interfaces; otherwise the interface chosen for
                // this write, not necessarily the channel's own InterfaceID.
                dataArray.AddRange(BitConverter.GetBytes(Interfaces.Count > 0 ? canInterface.ID : (short)-1));
            }

            if (TargetVersion > 2003)
            {
                dataArray.AddRange(BitConverter.GetBytes(channel.Allow_Buffering));
            }

            if (TargetVersion > 2005)
            {
                // Offset and copy mode are read back as an int and a short into
                // NORVOLINFileChannelIDOffset.
                dataArray.AddRange(BitConverter.GetBytes(channel.IDOffset.Offset));
                dataArray.AddRange(BitConverter.GetBytes((short)channel.IDOffset.CopyMode));
            }
            if (TargetVersion > 2006)
            {
                dataArray.AddRange(BitConverter.GetBytes(channel.XZ_Ori_Offset));
                dataArray.AddRange(BitConverter.GetBytes(channel.YZ_Ori_Offset));
            }
            if (TargetVersion > 2009)
            {
                dataArray.AddRange(BitConverter.GetBytes((ushort)channel.TriggerMode));
            }
            if (TargetVersion > 2011)
            {
                // Operator, count and then each feature-set ID, matching the loop in
                // parseChannelHeaderStub.
                dataArray.AddRange(BitConverter.GetBytes((ushort)channel.FeatureSetOperator));
                dataArray.AddRange(BitConverter.GetBytes(channel.FeatureSetIDs.Count));
                foreach (var fsId in channel.FeatureSetIDs)
                {
                    dataArray.AddRange(BitConverter.GetBytes(fsId));
                }
            }
        }

        private void WriteMessages(List<NORVOLINFileMessage> MessageList, int TargetVersion, ref List<byte> dataArray, ICANSpecInterface canInterface)
        {
            if (TargetVersion < 2002)
            {
                WriteMessagesToBytestream(MessageList, TargetVersion, ref dataArray, canInterface);
                return;
            }
            var chunk = new List<byte>();
            WriteMessagesToBytestream(MessageList, TargetVersion, ref chunk, canInterface);
            WriteChunk(ref dataArray, chunk);
        }

        /// <summary>
        /// Writes the message count followed by each message, chunk-framed from 2002.
        /// </summary>
        private void WriteMessagesToBytestream(List<NORVOLINFileMessage> MessageList, int TargetVersion, ref List<byte> dataArray, ICANSpecInterface canInterface)
        {
            var nMessage = MessageList.Count;
            dataArray.AddRange(BitConverter.GetBytes(nMessage));
            for (var m = 0; m < nMessage; m++)
            {
                Write_Message(MessageList[m], TargetVersion, ref dataArray, canInterface);
            }
        }

        private void Write_Message(NORVOLINFileMessage Message, int TargetVersion, ref List<byte> dataArray, ICANSpecInterface canInterface)
        {
            if (TargetVersion < 2002)
            {
                WriteMessageToBytestream(Message, TargetVersion, ref dataArray, canInterface);
                return;
            }
            var chunk = new List<byte>();
            WriteMessageToBytestream(Message, TargetVersion, ref chunk, canInterface);
            WriteChunk(ref dataArray, chunk);
        }

        private void WriteMessageToBytestream(NORVOLINFileMessage Message, int TargetVersion, ref List<byte> dataArray, ICANSpecInterface canInterface)
        {
            var baseId = WriteMessageHeader(Message, TargetVersion, ref dataArray, canInterface);
            WriteSignals(Message.Signals, TargetVersion, ref dataArray, baseId);
        }

        /// <summary>
        /// Writes the message header (chunked from 2002) and returns the base ID that WriteSignals
        /// adds to each signal's IDOffset.
        /// </summary>
        private int WriteMessageHeader(NORVOLINFileMessage Message, int TargetVersion, ref List<byte> dataArray, ICANSpecInterface canInterface)
        {
            if (TargetVersion < 2002)
            {
                return WriteMessageHeaderChunk(Message, TargetVersion, ref dataArray, canInterface);
            }

            var chunk = new List<byte>();
            var baseID =
            WriteMessageHeaderChunk(Message, TargetVersion, ref chunk, canInterface);
            WriteChunk(ref dataArray, chunk);
            return baseID;
        }

        /// <summary>
        /// Writes names, the ID list, data format, object type and, depending on version, the
        /// trigger flag and list fields; returns baseID.
        /// </summary>
        private int WriteMessageHeaderChunk(NORVOLINFileMessage Message, int TargetVersion, ref List<byte> dataArray, ICANSpecInterface canInterface)
        {
            WriteString(ref dataArray, Message.MessageName);
            WriteString(ref dataArray, Message.MessageAliasName);
            int address = Message.IDs[0];
            short nMsgRepitition = 0;
            // From 2008, a message with a positive PortID is stored as a port-addressed entry
            // instead of its ID list.
            if (TargetVersion > 2007 && Message.PortID > 0)
            {
                nMsgRepitition = 4;
            }

            int baseID = 0;
            // Writes count 3, MagicPortIDOffset, PortID and PortIdx. For PortID 5 the reader sees
            // a first ID of 0x800, reads 5 and PortIdx, and stores the single ID 0x805.
            if (nMsgRepitition == 4)
            {
                var noItems = 3;
                var msgAdr = MagicPortIDOffset;
                dataArray.AddRange(BitConverter.GetBytes(noItems));
                dataArray.AddRange(BitConverter.GetBytes(msgAdr));
                dataArray.AddRange(BitConverter.GetBytes(Message.PortID));
                dataArray.AddRange(BitConverter.GetBytes(Message.PortIdx));
            }
            else
            {
                // A plain ID list whose length happens to be 3 is read as port-addressed when its
                // first ID is 0x800 or higher.
                dataArray.AddRange(BitConverter.GetBytes(Message.IDs.Count));
                foreach (var id in Message.IDs)
                {
                    dataArray.AddRange(BitConverter.GetBytes(id));
                }
            }
            dataArray.AddRange(BitConverter.GetBytes(Message.DataFormat));
            dataArray.AddRange(BitConverter.GetBytes(Message.ObjectType));
            // Versions above 2000 carry the trigger flag, matching the reader's check of 2001 or
            // later.
            if (TargetVersion > MIN_SUPPORTED_VERSION)
            {
                dataArray.AddRange(BitConverter.GetBytes(Message.UseAsTrigger));
            }
            if (TargetVersion > 2007)
            {
                dataArray.AddRange(BitConverter.GetBytes(Message.ListNbItems));
                dataArray.AddRange(BitConverter.GetBytes(Message.ListDataOffset));
                dataArray.AddRange(BitConverter.GetBytes(Message.ListDataShift));
            }
            // baseID stays 0 on every path here, so signal IDOffsets are written unchanged.
            return baseID;
        }

        /// <summary>
        /// From 2002 the signal list is one chunk holding the count and a chunk per signal.
        /// </summary>
        private void WriteSignals(List<NORVOLINFileSignal> SignalList, int TargetVersion, ref List<byte> dataArray, int baseId)
        {
            if (TargetVersion < 2002)
            {
                WriteSignalsToBytestream(SignalList, TargetVersion, ref dataArray, baseId);
                return;
            }

            var chunk = new List<byte>();
            WriteSignalsToBytestream(SignalList, TargetVersion, ref chunk, baseId);
            WriteChunk(ref dataArray, chunk);
        }

        private void WriteSignalsToBytestream(List<NORVOLINFileSignal> SignalList, int TargetVersion, ref List<byte> dataArray, int baseId)
        {
            var nSignals = SignalList.Count;
            dataArray.AddRange(BitConverter.GetBytes(nSignals));
            for (var s = 0; s < nSignals; s++)
            {
                WriteSignal(SignalList[s], TargetVersion, ref dataArray, baseId);
            }
        }

        private void WriteSignal(NORVOLINFileSignal signal, int TargetVersion, ref List<byte> dataArray, int baseId)
        {
            if (TargetVersion < 2002)
            {
                WriteSignalToBytestream(signal, TargetVersion, ref dataArray, baseId);
                return;
            }
            var chunk = new List<byte>();
            WriteSignalToBytestream(signal, TargetVersion, ref chunk, baseId);
            WriteChunk(ref dataArray, chunk);
        }

        /// <summary>
        /// Field order mirrors parseSignalStub, with later versions appending fields at the end.
        /// </summary>
        private void WriteSignalToBytestream(NORVOLINFileSignal signal, int TargetVersion, ref List<byte> dataArray, int baseId)
        {
            WriteString(ref dataArray, signal.SignalName);
            WriteString(ref dataArray, signal.SignalAliasName);
            dataArray.AddRange(BitConverter.GetBytes((short)signal.DataType));
            dataArray.AddRange(BitConverter.GetBytes((short)signal.DataUnit));
            dataArray.AddRange(BitConverter.GetBytes(signal.EndBit));
            dataArray.AddRange(BitConverter.GetBytes(signal.EndByte));
            // Older layouts hold the constant as a float and a 32-bit int; from 2015 the full
            // double and long follow and replace these on reading.
            dataArray.AddRange(BitConverter.GetBytes(Convert.ToSingle(signal.ConstDouble)));
            // Keeps only the low 32 bits of ConstLong; unchecked prevents an overflow exception
            // for values above int.MaxValue.
            dataArray.AddRange(BitConverter.GetBytes(unchecked((int)(signal.ConstLong & 0xFFFFFFFF))));
            dataArray.AddRange(BitConverter.GetBytes(signal.Offset));
            dataArray.AddRange(BitConverter.GetBytes(signal.Resolution));
            const short signalType = 2;
            // SP_MODE signals are always written with signal type 2, whatever SignalType holds.
            if (signal.DataType == DataType.SP_MODE)
            {
                dataArray.AddRange(BitConverter.GetBytes(signalType));
            }
            else
            {
                dataArray.AddRange(BitConverter.GetBytes((short)signal.SignalType));
            }
            dataArray.AddRange(BitConverter.GetBytes(signal.StartBit));
            dataArray.AddRange(BitConverter.GetBytes(signal.StartByte));
            dataArray.AddRange(BitConverter.GetBytes(signal.UsedIDBits));
            // Adds the message base ID returned by WriteMessageHeader to the signal's own ID
            // offset.
            dataArray.AddRange(BitConverter.GetBytes(signal.IDOffset + baseId));
            if (TargetVersion > 2007)
            {
                dataArray.AddRange(BitConverter.GetBytes(signal.DataCorrection));
                dataArray.AddRange(BitConverter.GetBytes((short)signal.ListCounterUsage));
            }

            if (TargetVersion >= 2013)
            {
                dataArray.AddRange(BitConverter.GetBytes(signal.UsedHeaderBits));
            }

            // Writes the full-precision constants that readers of 2015 or later use in place of
            // the float and int written above.
            if (TargetVersion >= 2015)
            {
                dataArray.AddRange(BitConverter.GetBytes(signal.ConstDouble));
                dataArray.AddRange(BitConverter.GetBytes(signal.ConstLong));
            }
        }

        /// <summary>
        /// Prefixes a chunk with its 4-byte length so readers can jump past it via
        /// getChunkEndIndex; an empty chunk becomes just a zero length.
        /// </summary>
        private void WriteChunk(ref List<byte> dataArray, List<byte> chunk)
        {
            dataArray.AddRange(BitConverter.GetBytes(chunk.Count));
            if (chunk.Count > 0)
            {
                dataArray.AddRange(chunk);
            }
        }

        /// <summary>
        /// Writes the character count as an int, then each UTF-16 code unit as 2 bytes, the layout
        /// parseName reads back.
        /// </summary>
        private void WriteString(ref List<byte> dataArray, string Name)
        {
            var nnn = Name.Length;
            dataArray.AddRange(BitConverter.GetBytes(nnn));
            var c_arr = Name.ToCharArray();
            for (var i = 0; i < nnn; i++)
            {
                // BitConverter.GetBytes on a char produces exactly 2 bytes, which is why the
                // length is a character count, not a byte count.
                dataArray.AddRange(BitConverter.GetBytes(c_arr[i]));
            }
        }

        /// <summary>
        /// Reads version, interfaces, feature sets and channels in that fixed order, matching
        /// WriteNORVOLIN2Byte. Any exception, including a short buffer, yields false. Buffer is always
        /// released and Index reset afterwards, so SaveToFile on a parsed instance returns false.
        /// Hash was already computed in the constructor.
        /// </summary>
        protected bool parseBuffer(bool useExactVersionOnly)
        {
            try
            {
                // The version is read first and unframed, so CheckVersion can reject a file before
                // any layout decision depends on it.
                Version = getNextInt();

                if (!CheckVersion(useExactVersionOnly))
                {
                    return false;
                }

                parseInterfaces();

                ParseFeatureSets();

                parseChannels();

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                Buffer = null;
                Index = 0;
            }
        }

        /// <summary>
        /// Reads the interface section. Before 2002 it is a single short type stored as interface 0
        /// with subtype ANY; from 2002 it is a chunk with a count and per-interface chunks, and a
        /// count of 0 yields a default CAN interface 0.
        /// </summary>
        private void parseInterfaces()
        {
            if (Version < 2002)
            {
                Interfaces[0] = new NORVOLINFileInterface
                {
                    Type = (InterfaceType)getNextShort(),
                    ID = 0,
                    Subtype = CANSpecInterfaceSubType.ANY,
                };
                return;
            }
            // Reading ends by jumping to dataEnd, so any extra bytes after the interfaces in this
            // chunk are skipped.
            var dataEnd = getChunkEndIndex();
            var nInterfaces = getNextInt();
            if (nInterfaces == 0)
            {
                Interfaces[0] = new NORVOLINFileInterface
                {
                    Type = InterfaceType.CAN,
                    ID = 0,
                    Subtype = CANSpecInterfaceSubType.ANY,
                };
            }
            else
            {
                // A later interface with the same ID replaces an earlier one.
                for (var c = 0; c < nInterfaces; c++)
                {
                    var ifc = parseInterface();
                    Interfaces[ifc.ID] = ifc;
                    // The first interface read also becomes interface 0 when none has ID 0, so
                    // fallback lookups find an entry.
                    if (!Interfaces.ContainsKey(0))
                    {
                        Interfaces[0] = ifc;
                    }
                }
            }
            // The jump also covers the case where the loop did not run, such as a non-positive
            // count.
            Index = dataEnd;
        }

        /// <summary>
        /// Reads one interface chunk; base IDs exist only after 2002 and otherwise keep the
        /// object's defaults.
        /// </summary>
        private NORVOLINFileInterface parseInterface()
        {
            var end = getChunkEndIndex();
            var ifc = new NORVOLINFileInterface();
            ifc.Type = (InterfaceType)getNextShort();
            ifc.ID = getNextShort();
            ifc.Subtype = (CANSpecInterfaceSubType)getNextShort();
            if (Version > 2002)
            {
                ifc.BaseID_UDT = getNextInt();
                ifc.BaseID_Object = getNextInt();
                ifc.BaseID_Target = getNextInt();
            }
            // Skips any fields a newer writer appended inside this interface chunk.
            Index = end;
            return ifc;
        }

        /// <summary>
        /// From 2012 reads a chunk holding the set count and one chunk per feature set.
        /// </summary>
        private void ParseFeatureSets()
        {
            if (Version < 2012)
            {
                return;
            }
            var dataEnd = getChunkEndIndex();
            var nFeatures = getNextInt();
            for (var i = 0; i < nFeatures; i++)
            {
                var fs = parseFeatureSet();
                if (fs != null)
                {
                    // Sets with a repeated ID replace earlier ones.
                    FeatureSets[fs.ID] = fs;
                }
            }

            Index = dataEnd;
        }

        /// <summary>
        /// Reads one set's ID, operator and items, then moves to the end of its chunk.
        /// </summary>
        private NORVOLINFileFeatureSet parseFeatureSet()
        {
            if (Version < 2012)
            {
                return null;
            }
            var chunkEnd = getChunkEndIndex();
            var fs = new NORVOLINFileFeatureSet();
            fs.ID = getNextShort();
            fs.Operator = (OperatorType)getNextShort();

            var featureCount = getNextInt();
            for (var i = 0; i < featureCount; i++)
            {
                var item = parseFeatureItem();
                // Uses Add, so a duplicate item key throws and makes the whole parse return false.
                fs.Features.Add(item.Key, item);
            }

            Index = chunkEnd;
            return fs;
        }

        /// <summary>
        /// Reads a key, a value and an operator, skipping anything else in the item's chunk.
        /// </summary>
        private NORVOLINFileFeatureSetItem parseFeatureItem()
        {
            var chunkEnd = getChunkEndIndex();
            var item = new NORVOLINFileFeatureSetItem();
            item.Key = parseName();
            item.Value = parseName();
            item.Operator = (OperatorType)getNextShort();

            Index = chunkEnd;
            return item;
        }

        /// <summary>
        /// From 2002 the channel list is chunk-framed; earlier it follows the interface type
        /// directly.
        /// </summary>
        private void parseChannels()
        {
            if (Version < 2002)
            {
                parseChannelsStub();
                return;
            }

            var dataEnd = getChunkEndIndex();
            parseChannelsStub();
            Index = dataEnd;
        }

        /// <summary>
        /// This and the other small wrappers add chunk framing from 2002 around a stub that reads
        /// the actual fields.
        /// </summary>
        private NORVOLINFileChannel parseChannel()
        {
            if (Version < 2002)
            {
                return parseChannelStub();
            }

            var dataEnd = getChunkEndIndex();
            var channel = parseChannelStub();
            Index = dataEnd;
            return channel;
        }

        /// <summary>
        /// Wraps the header fields in their own chunk from 2002, separate from the message list
        /// that follows.
        /// </summary>
        private NORVOLINFileChannel parseChannelHeader()
        {
            if (Version < 2002)
            {
                return parseChannelHeaderStub();
            }
            var dataEnd = getChunkEndIndex();
            var channel = parseChannelHeaderStub();
            Index = dataEnd;
            return channel;
        }

        /// <summary>
        /// Reads the channel header, defaulting fields absent in older versions: UsageType 0,
        /// InterfaceID -1, buffering allowed, offset (0, 0).
        /// </summary>
        private NORVOLINFileChannel parseChannelHeaderStub()
        {
            var channel = new NORVOLINFileChannel();
            // The derived-class hook runs on the raw name before the interface prefix is added
            // below.
            channel.ChannelName = AdjustChannelName(parseName());
            channel.ChannelAliasName = parseName();
            channel.BusNo = getNextInt();
            channel.X_Offset = getNextFloat();
            channel.Y_Offset = getNextFloat();
            channel.Z_Offset = getNextFloat();
            channel.X_Ori_Offset = getNextFloat();
            channel.InterpretationType = (InterpretationTypes)getNextInt();
            // Usage type appears from 2002, matching the writer's check of versions above 2001.
            channel.UsageType = Version >= 2002 ? getNextInt() : 0;
            // The -1 used before 2003 has no interface entry, so later lookups fall back to
            // Interfaces[0].
            channel.InterfaceID = Version > 2002 ? getNextShort() : (short)-1;
            // Names are prefixed only when the ID is positive, so channels on interface 0 keep
            // their plain names.
            if (Version > 2002) channel.ChannelName = AdjustNameForIfc(channel.ChannelName, channel.InterfaceID);
            // Files before 2004 have no flag and default to buffering allowed.
            channel.Allow_Buffering = Version > 2003 ? getNextBool() : true;
            // The int and short are read in argument order, offset first then copy mode, as
            // WriteChannelHeaderChunk writes them.
            channel.IDOffset = Version > 2005 ? new NORVOLINFileChannelIDOffset(getNextInt(), getNextShort()) : new NORVOLINFileChannelIDOffset(0, 0);
            if (Version > 2006)
            {
                channel.XZ_Ori_Offset = getNextFloat();
                channel.YZ_Ori_Offset = getNextFloat();
            }
            if (Version > 2009)
            {
                channel.TriggerMode = (ChannelTriggerMode)getNextShort();
            }
            if (Version > 2011)
            {
                channel.FeatureSetOperator = (OperatorType)getNextShort();
                var fsCount = getNextInt();
                for (var i = 0; i < fsCount; i++)
                {
                    channel.FeatureSetIDs.Add(getNextShort());
                }
            }
            return channel;
        }

        /// <summary>
        /// The channel's InterfaceID is passed on so message names get the same interface prefix.
        /// </summary>
        private NORVOLINFileChannel parseChannelStub()
        {
            var channel = parseChannelHeader();
            channel.Messages = parseMessages(channel.InterfaceID);
            return channel;
        }

        /// <summary>
        /// Channels with a name already present are merged into the existing entry instead of being
        /// added again.
        /// </summary>
        private void parseChannelsStub()
        {
            var count = getNextInt();
            for (var i = 0; i < count; i++)
            {
                var channel = parseChannel();
                if (!Channels.ContainsKey(channel.ChannelName))
                {
                    Channels[channel.ChannelName] = channel;
                }
                else
                {
                    // The merge logic belongs to NORVOLINFileChannel.merge.
                    Channels[channel.ChannelName].merge(channel);
                }
            }
        }

        /// <summary>
        /// Reads the message list for one channel, chunk-framed from 2002.
        /// </summary>
        private List<NORVOLINFileMessage> parseMessages(short interfaceID)
        {
            if (Version < 2002)
            {
                return parseMessagesStub(interfaceID);
            }
            var dataEnd = getChunkEndIndex();
            var messages = parseMessagesStub(interfaceID);
            Index = dataEnd;
            return messages;
        }

        private NORVOLINFileMessage parseMessage(short interfaceID)
        {
            if (Version < 2002)
            {
                return parseMessageStub(interfaceID);
            }

            var dataEnd = getChunkEndIndex();
            var message = parseMessageStub(interfaceID);
            Index = dataEnd;
            return message;
        }

        private NORVOLINFileMessage parseMessageHeader(short interfaceID)
        {
            if (Version < 2002)
            {
                return parseMessageHeaderStub(interfaceID);
            }
            var dataEnd = getChunkEndIndex();
            var header = parseMessageHeaderStub(interfaceID);
            Index = dataEnd;
            return header;
        }

        /// <summary>
        /// Reads names, IDs and format fields. MessageNr is always set to 1, and the message name
        /// gets the interface prefix from 2003 when the interface ID is positive.
        /// </summary>
        private NORVOLINFileMessage parseMessageHeaderStub(short interfaceID)
        {
            var message = new NORVOLINFileMessage();
            message.MessageName = parseName();
            message.MessageAliasName = parseName();
            // Checks the interface ID here because AdjustNameForIfc is virtual and a derived class
            // might prefix names even for non-positive IDs.
            if (Version > 2002 && 0 < interfaceID)
            {
                message.MessageName = AdjustNameForIfc(message.MessageName, interfaceID);
            }
            message.MessageNr = 1;
            var idCount = getNextInt();
            // A count of 3 is ambiguous: it is either three CAN IDs or the port marker plus PortID
            // and PortIdx, told apart by the first value.
            if (idCount == 3)
            {
                var msgAdr = getNextInt();
                // For PortID 5 the stored ID list becomes [0x805]; a first value below 0x800 is
                // treated as the first of three plain IDs.
                if (msgAdr >= MagicPortIDOffset)
                {
                    message.PortID = getNextInt();
                    message.PortIdx = getNextInt();
                    message.IDs.Add(message.PortID + MagicPortIDOffset);
                }
                else
                {
                    message.IDs.Add(msgAdr);
                    message.IDs.Add(getNextInt());
                    message.IDs.Add(getNextInt());
                }
            }
            else
            {
                for (var i = 0; i < idCount; i++)
                {
                    var adr = getNextInt();
                    message.IDs.Add(adr);
                }
            }


            message.DataFormat = getNextShort();
            message.ObjectType = getNextShort();
            // The trigger flag exists from 2001; older files default to false.
            message.UseAsTrigger = Version >= 2001 ? getNextBool() : false;
            if (Version >= 2008)
            {
                message.ListNbItems = getNextShort();
                message.ListDataOffset = getNextShort();
                message.ListDataShift = getNextShort();
            }
            return message;
        }

        private NORVOLINFileMessage parseMessageStub(short interfaceID)
        {
            var message = parseMessageHeader(interfaceID);
            message.Signals = parseSignals();
            return message;
        }

        private List<NORVOLINFileMessage> parseMessagesStub(short interfaceID)
        {
            var count = getNextInt();
            var messages = new List<NORVOLINFileMessage>();
            for (var i = 0; i < count; i++)
            {
                messages.Add(parseMessage(interfaceID));
            }
            return messages;
        }

        private List<NORVOLINFileSignal> parseSignals()
        {
            if (Version < 2002)
            {
                return parseSignalsStub();
            }

            var dataEnd = getChunkEndIndex();
            var signals = parseSignalsStub();
            Index = dataEnd;
            return signals;
        }

        private NORVOLINFileSignal parseSignal()
        {
            if (Version < 2002)
            {
                return parseSignalStub();
            }

            var dataEnd = getChunkEndIndex();
            var signal = parseSignalStub();
            Index = dataEnd;
            return signal;
        }

        /// <summary>
        /// Reads the signal fields in writer order, defaulting those absent in older versions:
        /// DataCorrection 0, list counter DoNotUse, header bits false.
        /// </summary>
        private NORVOLINFileSignal parseSignalStub()
        {
            var signal = new NORVOLINFileSignal();
            signal.SignalName = parseName();
            signal.SignalAliasName = parseName();
            signal.DataType = (DataType)getNextShort();
            signal.DataUnit = (DataUnit)getNextShort();
            signal.EndBit = getNextShort();
            signal.EndByte = getNextShort();
            // Files from 2015 overwrite these float and int values with the double and long read
            // at the end.
            signal.ConstDouble = getNextFloat();
            // Assigns an int read, so a 32-bit constant is sign-extended into ConstLong.
            signal.ConstLong = getNextInt();
            signal.Offset = getNextFloat();
            signal.Resolution = getNextFloat();
            signal.SignalType = (SignalType)getNextShort();
            signal.StartBit = getNextShort();
            signal.StartByte = getNextShort();
            signal.UsedIDBits = getNextBool();
            signal.IDOffset = getNextInt();

            // DataCorrection and ListCounterUsage appear from 2008.
            signal.DataCorrection = Version < 2008 ? 0.0f : getNextFloat();
            signal.ListCounterUsage = Version < 2008 ? ListCounterUsageType.DoNotUse : (ListCounterUsageType)getNextShort();

            signal.UsedHeaderBits = Version >= 2013 ? getNextBool() : false;

            // These full-precision values come last, so readers of older versions never reach them
            // inside the signal chunk.
            if (Version >= 2015)
            {
                signal.ConstDouble = getNextDouble();
                signal.ConstLong = getNextLong();
            }
            return signal;
        }

        private List<NORVOLINFileSignal> parseSignalsStub()
        {
            var count = getNextInt();
            var signals = new List<NORVOLINFileSignal>();
            for (var i = 0; i < count; i++)
            {
                signals.Add(parseSignal());
            }
            return signals;
        }

        /// <summary>
        /// Reads a string of 2-byte characters prefixed by its character count. Counts above 256
        /// throw; a negative count fails when the array is created. Either failure makes
        /// parseBuffer return false.
        /// </summary>
        private string parseName()
        {
            var length = getNextInt();
            // Limits the allocation and reading a corrupt length could cause.
            if (length > 256)
            {
                throw new Exception("Invalid NORVOLIN Structure - the file is corrupted");
            }
            var characters = new char[length];
            for (var i = 0; i < length; i++)
            {
                characters[i] = getNextChar();
            }
            // Interning makes identical names share a single string instance, since the same names
            // recur across channels, messages and signals.
            return string.Intern(new string(characters));
        }
        #endregion
    }
}
