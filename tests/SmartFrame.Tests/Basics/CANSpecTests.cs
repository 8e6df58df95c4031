/*
 * Checks the CAN spec file end to end. A spec is built in memory from message, signal and sensor
 * definitions, saved, and loaded back from its bytes. Its interpreter is then fed raw frames, and
 * the decoded values, source device and version limits are asserted; one test checks a signal mask
 * alone and one the interface info instructions. Each test instance gets its own temporary
 * directory, made when the field is set and deleted with its contents in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils;
using Xunit;

namespace SmartFrame.Tests.Basics
{
    public class CANSpecTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>
        /// The template a spec is built from; the program takes it from a loaded file.
        /// </summary>
        class Template : NORVOLINFile
        {
            /// <summary>
            /// Stamps the created spec with the given version, so tests can build files newer than
            /// the supported one.
            /// </summary>
            public Template(int version) { Version = version; }
        }

        /// <summary>
        /// Writes a statistic channel on ident 0x600 whose two pages, told apart by bit 0 of byte 0,
        /// are the start and the end of the channel, and returns the saved file's path.
        /// </summary>
        string WriteSpec(int version, uint idOffset = 0)
        {
            // Head is page 0, with Count in bytes 1 and 2 and Speed in bytes 3 and 4 (offset 1000,
            // resolution 0.1); Tail is page 1, with a signed Level in bytes 1 and 2. Both use
            // ident 0x600, so only the page value in byte 0 tells them apart.
            var head = Message("Head", Mode(0), Signal("Count", DataType.SP_UINTEGER, 1, 2), Signal("Speed", DataType.SP_UINTEGER, 3, 4, 1000f, 0.1f));
            var tail = Message("Tail", Mode(1), Signal("Level", DataType.SP_INT16, 1, 2));
            // The flow control names the two pages in order, Head then Tail, and the tests expect
            // a single channel once both frames are in.
            var sensor = new ReadSensorDefinition
            {
                SensorName = "Stat", SensorAliasName = "Statistic", HardCoded = (int)InterpretationTypes.TM_Instant_Statistic_V2, InterfaceID = 0, IDOffset = idOffset,
                FeatureSetIDs = new List<short>(),
                FlowControlList = new List<List<MessageFlowElement>> { new List<MessageFlowElement> { new MessageFlowElement { MessageName = "Head" } }, new List<MessageFlowElement> { new MessageFlowElement { MessageName = "Tail" } } },
            };
            string path = Path.Combine(dir, "spec.norvolin");
            // Asserting the save result stops a failed save here, at its cause, rather than at the
            // later load.
            Assert.True(NORVOLINFile.Create(new Template(version), new List<ReadSensorDefinition> { sensor }, new List<ReadMessageDefinition> { head, tail }).SaveToFile(path));
            return path;
        }

        static ReadMessageDefinition Message(string name, params ReadSignalDefinition[] signals) =>
            new ReadMessageDefinition { MessageName = name, MessageAliasName = name, PossibleIDs = new List<uint> { 0x600 }, ObjectType = (short)ObjectType.CONTROL, SignalList = signals.ToList() };

        static ReadSignalDefinition Signal(string name, DataType type, short startByte, short endByte, float offset = 0f, float resolution = 1f) =>
            new ReadSignalDefinition { SignalName = name, SignalAliasName = name, DataType = type, StartByte = startByte, EndByte = endByte, EndBit = 7, Offset = offset, Resolution = resolution };

        static ReadSignalDefinition Mode(long page) =>
            new ReadSignalDefinition { SignalName = "MODSIG_Page", SignalAliasName = "", DataType = DataType.SP_MODE, LongConstant = page, Resolution = 1f };

        /// <summary>
        /// Frames default to ident 0x600, the one the messages declare; DataLength follows the
        /// number of bytes given.
        /// </summary>
        static SFDataItem Frame(params byte[] data) => new SFDataItem { Ident = 0x600, DataLength = data.Length, Data = data };

        /// <summary>
        /// With an ID offset of 0x10 the channel on 0x600 is also sent on 0x610, 0x620 and 0x630,
        /// one ident per device; frames on 0x620 belong to device 2.
        /// </summary>
        [Fact]
        public void AnIdentMultiplexedByTheIDOffsetGivesItsDevice()
        {
            var interpreter = NORVOLINFile.Create(File.ReadAllBytes(WriteSpec(NORVOLINFile.CUR_SUPPORTED_VERSION, 0x10)), true).GetDataInterpreter(null);
            var channels = new List<IInterpretedChannel>();
            interpreter.NewInterpretedData += (s, c) => channels.Add(c);

            // These are the same two pages as in the decoding test, moved onto 0x620. 0x620 minus
            // 0x600 is 0x20, two steps of the 0x10 offset, which gives device 2.
            foreach (var frame in new[] { Frame(0x00, 0x34, 0x12, 0xE2, 0x04, 0, 0, 0), Frame(0x01, 0xD4, 0xFE, 0, 0, 0, 0, 0) })
            {
                frame.Ident = 0x620;
                interpreter.Interprete(frame);
            }

            Assert.Equal((ushort)2, channels.Single().Source);
        }

        /// <summary>
        /// Each field of the section 2003 table is read from its own parameter, so the last word
        /// of the firmware hash and the CRC value do not come from one answer.
        /// </summary>
        [Fact]
        public void EachInterfaceInfoFieldReadsItsOwnParameter()
        {
            var parameters = BatchInstruction.GetInstructions(new SmartFrame.Basic.CANSpecUtils.RRStatus.TMInterfaceInfo());

            // Keeps only the parameters claimed by more than one field and renders each with its
            // field names, so a failing assert lists the clashing fields.
            Assert.Empty(parameters.GroupBy(p => p.Parameter).Where(g => g.Count() > 1).Select(g => g.Key + ": " + string.Join(", ", g.Select(p => p.Name))));
        }

        [Fact]
        public void DecodesFramesWithASavedSpec()
        {
            var interpreter = NORVOLINFile.Create(File.ReadAllBytes(WriteSpec(NORVOLINFile.CUR_SUPPORTED_VERSION)), true).GetDataInterpreter(null);
            var channels = new List<IInterpretedChannel>();
            interpreter.NewInterpretedData += (s, c) => channels.Add(c);

            // Read little-endian, 34 12 gives Count 0x1234, and E2 04 gives 1250 for Speed; (1250
            // − 1000) × 0.1 is 25.
            interpreter.Interprete(Frame(0x00, 0x34, 0x12, 0xE2, 0x04, 0, 0, 0));
            // This is the tail page: D4 FE is 0xFED4, which as a signed 16-bit value is −300.
            interpreter.Interprete(Frame(0x01, 0xD4, 0xFE, 0, 0, 0, 0, 0));

            var channel = channels.Single();
            Assert.Equal("Stat", channel.Name);
            Assert.Equal(0x1234u, channel.GetValue("Count"));
            Assert.Equal(25f, (float)channel.GetValue("Speed"), 3);
            Assert.Equal((short)-300, channel.GetValue("Level"));
        }

        [Fact]
        public void LoadsNewerVersionsWhenNotExactButNoneOutOfRange()
        {
            // A spec one version above the current one still loads; one above the maximum makes
            // Create return null rather than throw.
            byte[] newer = File.ReadAllBytes(WriteSpec(NORVOLINFile.CUR_SUPPORTED_VERSION + 1));
            Assert.Equal("Stat", NORVOLINFile.Create(newer, false).Channels.Single().Key);

            Assert.Null(NORVOLINFile.Create(File.ReadAllBytes(WriteSpec(NORVOLINFile.MAX_SUPPORTED_VERSION + 1)), false));
        }

        [Fact]
        public void SerialMaskChecksAModsigPastByteZeroAndReadsAValueStartingInsideAByte()
        {
            // Here the page sits in byte 1 with constant 2, not in byte 0 as in WriteSpec, and
            // Serial starts at bit 4 of byte 2.
            var page = new ReadSignalDefinition { SignalName = "MODSIG_Page", SignalAliasName = "", DataType = DataType.SP_MODE, StartByte = 1, EndByte = 1, EndBit = 7, LongConstant = 2, Resolution = 1f };
            var serial = new ReadSignalDefinition { SignalName = "Serial", SignalAliasName = "Serial", DataType = DataType.SP_UINT16, StartByte = 2, StartBit = 4, EndByte = 4, EndBit = 3, Resolution = 1f };
            var sensor = new ReadSensorDefinition
            {
                SensorName = "Info", SensorAliasName = "Info", HardCoded = (int)InterpretationTypes.TM_Instant_Statistic_V2, InterfaceID = 0,
                FeatureSetIDs = new List<short>(),
                FlowControlList = new List<List<MessageFlowElement>> { new List<MessageFlowElement> { new MessageFlowElement { MessageName = "Info" } } },
            };
            var spec = NORVOLINFile.Create(new Template(NORVOLINFile.CUR_SUPPORTED_VERSION), new List<ReadSensorDefinition> { sensor }, new List<ReadMessageDefinition> { Message("Info", page, serial) });

            // The masks are keyed by ident, and this message declares only 0x600.
            ISignalMask mask = spec.GetBitmasks("Serial")[0x600];

            // Byte 1 holds the page; 0x1234 sits in bits 20 to 35.
            Assert.False(mask.Matches(new byte[] { 0, 3, 0x40, 0x23, 0x01, 0, 0, 0 }));
            Assert.True(mask.Matches(new byte[] { 0, 2, 0x40, 0x23, 0x01, 0, 0, 0 }));
            // Bytes 2 to 4 read little-endian give 0x012340; dropping the low four bits leaves
            // 0x1234.
            Assert.Equal((ushort)0x1234, mask.GetValue(new byte[] { 0, 2, 0x40, 0x23, 0x01, 0, 0, 0 }));
        }
    }
}
