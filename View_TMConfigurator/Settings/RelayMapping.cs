using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SmartFrame.App.Settings;
using SmartFrame.Basic;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.TMConfigurator.Settings
{
    /// <summary>
    /// Available relay bit positions for a sensor. Each bit corresponds to an sensor. More than 16 - use more channel banks in TMIB.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Rows = {NofRelays} Columns = {NofBits}")]
    public class RelayMapping : BaseSettingsSerializable
    {
        // Persistence via accessor
        private MappingHandler mappingHandler;
        // Persistence via accessor
        private MappingHandler currentStates;

        /// <summary>
        /// Absolute buffer data in private BaseSetting's List
        /// </summary>
        private List<List<uint>> convertedData = new List<List<uint>>();
        
            /// <summary>
            /// Each mapping word holds 32 bits, so a bit index b lies in word b / 32 at position b
            /// % 32; for example bit 40 is bit 8 of word 1.
            /// </summary>
            public readonly int NofBitsPerWord = 32;

            /// <summary>
        /// public accessor for unified data list
        /// </summary>
        [XmlIgnore]
        public MappingHandler Mapping
        {
            get
            {
                // Created lazily over the same array that mappingData returns, so writes through
                // this handler change the stored buffer directly.
                if (mappingHandler == null)
                {
                    mappingHandler = new MappingHandler(mappingData);
                }

                return mappingHandler;
            }
            set { mappingHandler = value; }
        }

        [XmlIgnore]
        public MappingHandler CurrentStates
        {
            get
            {
                if (currentStates == null)
                {
                    // A separate zero-filled buffer of the same shape as the mapping; it shares no
                    // storage with the mapping itself.
                    currentStates =  new MappingHandler(new uint[mappingData.GetLength(0), mappingData.GetLength(1)]);
                }

                return currentStates;
            }
            set { currentStates = value; }
        }

        // Persistence via accessor
        public int NofBits
        {
            get
            {
                return GetValue(0, "NofBits");
            }
            set
            {
                SetValue(value, "NofBits");
            }
        }

        // Persistence via accessor 
        public List<List<uint>> MappingData
        {
            get
            {
                // The same list instance is cleared and refilled on every read, so a list returned
                // earlier changes when the property is read again.
                convertedData.Clear();
                if (mappingData == null)
                {
                    return convertedData;
                }
                for (int i = 0; i < mappingData.GetLength(0); ++i)
                {
                    convertedData.Add(new List<uint>());
                    for (int j = 0; j < mappingData.GetLength(1); ++j)
                    {
                        convertedData[i].Add(mappingData[i, j]);
                    }
                }

                return convertedData;
            }
            set
            {
                // A null or empty list is ignored, so the existing buffer stays unchanged.
                if (value == null || value.Count == 0)
                {
                    return;
                }

                // Only the list is stored here; the array is rebuilt from it when ConvertXMLData
                // runs.
                convertedData = value;
            }
        }

        /// <summary>
        /// Conversion from Accessor data into class-save format
        /// </summary>
        internal void ConvertXMLData()
        {
            // Without list data the current array and handlers are kept.
            if (convertedData == null || convertedData.Count == 0)
            {
                return;
            }

            // The column count is taken from the first row, so every row must have at least that
            // many entries or the copy throws.
            mappingData = new uint[convertedData.Count, convertedData[0].Count];
            for (int i = 0; i < mappingData.GetLength(0); ++i)
            {
                for (int j = 0; j < mappingData.GetLength(1); j++)
                {
                    mappingData[i, j] = convertedData[i][j];
                }
            }

            // The handlers are replaced because the old ones still refer to the previous array.
            Mapping = new MappingHandler(mappingData);
            CurrentStates = new MappingHandler(new uint[mappingData.GetLength(0), mappingData.GetLength(1)]);

        }

        /// <summary>
        /// number of words per relay
        /// </summary>
        public int NofWordsPerRelay
        {
            get
            {
                if (mappingData != null)
                {
                    return mappingData.GetLength(0);
                }

                return 0;
            }
        }

        /// <summary>
        /// number of relays
        /// </summary>
        public int NofRelays
        {
            get
            {
                if (mappingData != null)
                {
                    return mappingData.GetLength(1);
                }

                return 0;
            }
        }

        /// <summary>
        /// parameterless constructor
        /// </summary>
        public RelayMapping()
        {
        }

        /// <summary>
        /// access 2-d array for i words (index 0) and j relays (index 1)
        /// </summary>
        private uint[,] mappingData
        {
            get { return (uint[,])base.get("MappingData", null); }
            set { base.set("MappingData", value); }
        }

        /// <summary>
        /// normal constructor
        /// </summary>
        /// <param name="relaysPerSensor"></param>
        /// <param name="relaysPerTMIB"></param>
        public RelayMapping(int relaysPerSensor, int relaysPerTMIB)
        {
            CreateRelayMapping(relaysPerSensor, relaysPerTMIB);
        }

        /// <summary>
        /// Creates the mapping buffer with enough words to hold all bits for each relay
        /// </summary>
        /// <param name="relaysPerSensor"></param>
        /// <param name="relaysPerTMIB"></param>
        public void CreateRelayMapping(int relaysPerSensor, int relaysPerTMIB)
        {
            // number of bits can be more or less than a relay buffer
            NofBits = relaysPerTMIB;
            // Rounds up to whole words: 16 bits gives 1 word, 32 gives 1, 33 gives 2, 64 gives 2.
            int totalWords = NofBits / NofBitsPerWord;

            // if there are not NofBitsPerWord
            if (NofBits % NofBitsPerWord != 0)
            {
                totalWords+=1;
            }

            // index 0: word (bits 0..31, bits 32..64) index 1: relay
            mappingData = new uint[totalWords, relaysPerSensor];
            // Both handlers must be rebuilt whenever the array is replaced, or they keep writing
            // to the old one.
            Mapping = new MappingHandler(mappingData);
            CurrentStates = new MappingHandler(new uint[mappingData.GetLength(0), mappingData.GetLength(1)]);
        }

        /// <summary>
        ///  shift data in one direction shifting words in the 1.st row to the 2.nd
        /// </summary>
        /// <param name="right">direction</param>
        public void ShiftData(bool right)
        {
            // Treats rows 0 and 1 of each relay column as one 64-bit value that rotates by one
            // bit, so it needs at least two words and ignores any word past the second.
            for (int i = 0; i < mappingData.GetLength(1); ++i)
            {
                // rightshift
                if (right)
                {
                    // store last element of 1.st row, shift right and append stored data
                    uint lastElem = mappingData[0, i];

                    // ShiftOut the MSB of the 2.nd row to the LSB of the first row
                    mappingData[0, i] = (mappingData[0, i] << 1) | (mappingData[1, i] >> (NofBitsPerWord - 1));

                    // shift stored data of the 1.st into the MSB of the 2.nd row
                    mappingData[1, i] = (mappingData[1, i] << 1) | (lastElem >> (NofBitsPerWord - 1));
                }
                else
                {
                    // store first element of 1.st row, shift left and append stored data
                    uint firstElem = mappingData[0, i];

                    // ShiftOut the LSB of the 2.nd row to the MSB of the first row
                    mappingData[0, i] = (mappingData[0, i] >> 1) | (mappingData[1, i] << (NofBitsPerWord - 1));

                    // shift stored data of the 1.st into the LSB of the 2.nd row
                    mappingData[1, i] = (mappingData[1, i] >> 1) | (firstElem << NofBitsPerWord-1);
                }
            }
        }

        /// <summary>
        /// Adjust default bit assignment
        /// </summary>
        public void SetDefaultData(int sensorId, bool forAssignment)
        {
            // These cases write only relay column 0 and expect at least two words, except when
            // sensorId is negative, which touches only word 0.
            if (forAssignment)
            {
                if (sensorId < 0)
                {
                    // A sensor id above 3 matches no case and leaves the data as it is.
                    mappingData[0, 0] = 0xffff;
                }
                else if (sensorId == 0)
                {
                    mappingData[0, 0] = 0xffff;
                    mappingData[1, 0] = 0x0000;
                }
                else if (sensorId == 1)
                {
                    mappingData[0, 0] = 0xffff0000;
                    mappingData[1, 0] = 0x0000;
                }
                else if (sensorId == 2)
                {
                    mappingData[0, 0] = 0x0000;
                    mappingData[1, 0] = 0xffff;
                }
                else if (sensorId == 3)
                {
                    mappingData[0, 0] = 0x0000;
                    mappingData[1, 0] = 0xffff0000;
                }
            }
            else
            {
                SetDefaultData(sensorId);
            }
        }

        /// <summary>
        /// initial data has bit0 for relay0, maximum bit31 for relay 31
        /// </summary>
        public void SetDefaultData(int sensorID)
        {
            for (var i = 0; i < mappingData.GetLength(0); ++i)
            {
                for (var j = 0; j < mappingData.GetLength(1); ++j)
                {
                    // 64 - sensors 0, 1, 2 or 3
                    if (sensorID >= 0 && NofBits > NofBitsPerWord / 2)
                    {
                        // Gives relay j bit 16 * sensorID + j of a 64-bit value, cut into 32-bit
                        // words; for example sensor 2 and relay 3 give bit 35, which is bit 3 of
                        // word 1.
                        mappingData[i, j] = (uint)(((long)1 << ((NofBitsPerWord / 2) * sensorID + j)) >> i * NofBitsPerWord &
                                                   0xffffffff);
                    }
                    // 32 - only sensor 0 and 1
                    else if (sensorID >= 0 )
                    {
                        // With 16 bits or fewer, relay j gets bit j whatever the sensor id; the
                        // long shift moves it into word 0 only while j is below 32.
                        mappingData[i, j] = (uint)(((long)1 << j) >> i * NofBitsPerWord & 0xffffffff);
                    }
                    else if (NofBits > NofBitsPerWord / 2)
                    {
                        // A negative sensor id clears every word in both branches.
                        mappingData[i, j] = 0;
                    }
                    else
                    {
                        mappingData[i, j] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Resets the whole mapping data (setting all values to 0)
        /// </summary>
        public void ClearMappingData()
        {
            for (var i = 0; i < mappingData.GetLength(0); ++i)
            {
                for (var j = 0; j < mappingData.GetLength(1); ++j)
                {
                    mappingData[i, j] = 0;
                }
            }
        }

        /// <summary>
        /// deserialisation constructor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public RelayMapping(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            try
            {
                // Values are read here only for the old format; otherwise the base constructor
                // restores them by key.
                if (isOldPersistence)
                {
                    NofBits = info.GetInt32("NofBits");

                    // If the read fails, the empty catch leaves the object without a mapping array
                    // and without handlers.
                    mappingData = info.GetValue("MappingData", typeof(uint[,])) as uint[,];

                    Mapping = new MappingHandler(mappingData);
                    CurrentStates = new MappingHandler(new uint[mappingData.GetLength(0), mappingData.GetLength(1)]);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// method for serialisation
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("MappingData", mappingData);
            info.AddValue("NofBits", NofBits);
        }

        #region converter methods

        /// <summary>
        /// conversion of control to settings class object
        /// </summary>
        /// <param name="mm"></param>
        /// <returns></returns>
        public static RelayMapping Convert(MappingMatrix mm)
        {
            // The matrix rows become the relays per sensor and the columns become the relay count,
            // which sets NofBits.
            RelayMapping toReturn = new RelayMapping(mm.Rows, mm.Columns);

            for (int i = 0; i < mm.Rows; i++)
            {
                for (int j = 0; j < mm.Columns; j++)
                {
                    // Writes through the mappingHandler field that the constructor has just set,
                    // so the new array receives the bits.
                    toReturn.mappingHandler[i, j] = mm[i, j];
                }
            }

            return toReturn;
        }
        
        /// <summary>
        /// conversion of serialised object to live control
        /// </summary>
        /// <param name="rm"></param>
        /// <returns></returns>
        public static MappingMatrix Convert(RelayMapping rm)
        {
            // The matrix is built bits by relays, but the copy below runs relays over i and bits
            // over j.
            MappingMatrix toReturn = new MappingMatrix(rm.NofBits, rm.NofRelays, DefaultRelayMatrixMapping.DIAGONAL);
            // Integer division; for example 64 bits gives 16 and 30 bits gives 7.
            toReturn.AlternatingCount = rm.NofBits / 4;
            for (int i = 0; i < rm.NofRelays; i++)
            {
                for (int j = 0; j < rm.NofBits; j++)
                {
                    toReturn[i, j] = rm.Mapping[i, j];
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Bit view on a uint[word, relay] array that the handler shares with its owner and does
        /// not copy.
        /// </summary>
        public class MappingHandler
        {
            /// <summary>
            /// reference for reading and writing from external via array property
            /// </summary>
            private uint[,] mappingData;

            public readonly int NofBitsPerWord = 32;

            /// <summary>
            /// constructor with buffer reference for class internal data buffer
            /// </summary>
            /// <param name="mappingData"></param>
            internal MappingHandler(uint[,] mappingData)
            {
                this.mappingData = mappingData;
            }

            /// <summary>
            /// read/write on a bit basis in the 2D matrix of relayIndex = 0..NofRelays-1, bitIndex=0..64
            /// </summary>
            /// <param name="relayIndex"></param>
            /// <param name="bitIndex"></param>
            /// <returns></returns>
            public bool this[int relayIndex, int bitIndex]
            {
                get
                {
                    int wordIndex = bitIndex / NofBitsPerWord;
                    bitIndex -= wordIndex * NofBitsPerWord;

                    // Unlike the word accessors, this indexer does no range check, so an index
                    // outside the array throws.
                    return ((mappingData[wordIndex, relayIndex] >> bitIndex) & 0x1) == 0x1;
                }
                set
                {
                    int wordIndex = bitIndex / NofBitsPerWord;

                    // The bit index is not reduced to its position inside the word, and a C# uint
                    // shift uses only the low 5 bits of the count, so bit 40 masks bit 8 of word
                    // 1.
                    uint bitMask = ((uint) 1) << bitIndex;

                    if (value)
                    {
                        mappingData[wordIndex, relayIndex] |= bitMask;
                    }
                    else
                    {
                        mappingData[wordIndex, relayIndex] &= ~bitMask;
                    }
                }
            }

            /// <summary>
            /// set data word if in valid range
            /// </summary>
            /// <param name="relayIndex"></param>
            /// <param name="wordIndex"></param>
            public void SetMappingDataWord(int relayIndex, int wordIndex, uint value)
            {
                // Indices out of range are silently ignored.
                if (!CheckIndices(relayIndex, wordIndex))
                {
                    return;
                }

                mappingData[wordIndex, relayIndex] = value;
            }

            /// <summary>
            /// return data reference if in valid range, otherwise 0;
            /// </summary>
            /// <param name="relayIndex"></param>
            /// <param name="wordIndex"></param>
            public uint GetMappingDataWord(int relayIndex, int wordIndex)
            {
                if (!CheckIndices(relayIndex, wordIndex))
                {
                    return 0;
                }

                return mappingData[wordIndex, relayIndex];
            }

            /// <summary>
            /// index check of 2-D indices - columns refers to the relay
            /// </summary>
            /// <param name="relayIndex"></param>
            /// <param name="wordIndex"></param>
            /// <returns></returns>
            private bool CheckIndices(int relayIndex, int wordIndex)
            {
                if (relayIndex < 0 || relayIndex >= mappingData.GetLength(1))
                {
                    return false;
                }

                if ((wordIndex < 0 || wordIndex >= mappingData.GetLength(0)))
                {
                    return false;
                }

                return true;
            }

            public void FlipBit(int relayIndex, int bitIndex)
            {
                ChangeBit(relayIndex, bitIndex, BitChange.Flip);
            }

            internal void SetBit(int relayIndex, int bitIndex)
            {
                ChangeBit(relayIndex, bitIndex, BitChange.Set);
            }

            internal void ClearBit(int relayIndex, int bitIndex)
            {
                ChangeBit(relayIndex, bitIndex, BitChange.Clear);
            }

            private void ChangeBit(int relayIndex, int bitIndex, BitChange bitChange)
            {
                int wordIndex = bitIndex / NofBitsPerWord;
                bitIndex -= wordIndex * NofBitsPerWord;

                // Only the word index is checked; the bit position is already reduced to 0..31.
                if (!CheckIndices(relayIndex, wordIndex))
                {
                    return;
                }

                switch (bitChange)
                {
                    case BitChange.Flip:
                        mappingData[wordIndex, relayIndex] ^= (uint)1 << bitIndex;
                        break;
                    case BitChange.Clear:
                        mappingData[wordIndex, relayIndex] &= ~((uint)1 << bitIndex);
                        break;
                    case BitChange.Set:
                        mappingData[wordIndex, relayIndex] |= (uint)1 << bitIndex;
                        break;
                }
            }

            private enum BitChange
            {
                /// <summary>
                /// flip bit value
                /// </summary>
                Flip,
                /// <summary>
                /// set bit value
                /// </summary>
                Set,
                /// <summary>
                /// set zero bit value
                /// </summary>
                Clear
            }

        }

        #endregion
    }
}
