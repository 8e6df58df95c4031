/*
 * Each test creates a File_RawDataSink through NewSink with its record file in a fresh temp
 * folder. It feeds DETECTION_INPUT blocks from a TDataSource into the sink's first data interface,
 * then reads the finished file back with Umrr2.Read to check cycles, selectors, time stamps,
 * payloads and the closing metadata cycle. A record has to go through PreRecord, PreRecordDone,
 * StartRecord, RecordLoop, the pushed blocks, StopRecord and Closed in that order: Umrr2.Record
 * does this, and the pre-buffer and continuous-record tests do it by hand. Modules go into Umrr2's
 * static list, which Dispose empties, and the App collection keeps these tests from running in
 * parallel with the other tests of that collection.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.File;
using SmartFrame.Modules.DataPro.UMRR;
using Xunit;
using Sink = SmartFrame.Modules.File.RawDataSink.File_RawDataSink;

namespace SmartFrame.Tests.File_RawDataSink
{
    /// <summary>
    /// File_RawDataSink recording raw data blocks that reach its input pin into .umrr2 files.
    /// </summary>
    [Collection("App")]
    public class RawDataSinkTests : System.IDisposable
    {
        /// <summary>
        /// xunit calls Dispose after each test, so every module a test made through Umrr2.Create is
        /// disposed before the next test starts.
        /// </summary>
        public void Dispose() => Umrr2.DisposeCreated();

        /// <summary>
        /// The name is written into the settings object passed in, which is a reference type. A
        /// caller that reuses one settings object for a second sink, as the scenario test does,
        /// therefore has its file name overwritten.
        /// </summary>
        static Sink NewSink(string file, RawDataSinkSettings settings = null)
        {
            settings = settings ?? new RawDataSinkSettings();
            settings.NextRecordFileName = file;
            return Umrr2.Create<Sink>(settings);
        }

        [Fact]
        public void Record_WritesCyclesOfBothSensorsAndClosesWithTheMetaDataCycle()
        {
            string file = Umrr2.TempFile("rec.umrr2");
            List<DETECTION_INPUT> blocks = Umrr2.TwoSensorCycles(3);
            Umrr2.Record(NewSink(file), blocks);

            List<Umrr2.Cycle> cycles = Umrr2.Read(file, out int major);
            Assert.Equal(2, major);
            // The third cycle is still open when the record stops: the stop writes it.
            Assert.Equal(4, cycles.Count);
            for (int c = 0; c < 3; c++)
            {
                // Every data cycle that holds blocks of sensors 0 and 1 carries selector 3.
                Assert.Equal(3u, cycles[c].Selector);
                // The cycle size counts from the selector to the end of the size field. That is 4
                // bytes of selector, then per block 24 header bytes (Int64 time stamp, Int64
                // frequency, UInt32 size, UInt32 sensor ID) plus 16 payload bytes for 8 words,
                // then the 4-byte size: 4 + 2 × 40 + 4 = 88.
                Assert.Equal(4 + 2 * (24 + 16) + 4, (int)cycles[c].Size);
                for (int b = 0; b < 2; b++)
                {
                    // Blocks keep the order TwoSensorCycles gave them, two per cycle, so block b
                    // of cycle c is blocks[2c + b]; its time stamp and payload bytes pass through
                    // unchanged.
                    Assert.Equal(blocks[2 * c + b].s_datablock_descriptor.timestamp_value, cycles[c].Blocks[b].TimeStamp);
                    Assert.Equal((uint)b, cycles[c].Blocks[b].SensorID);
                    Assert.Equal(Umrr2.Bytes(blocks[2 * c + b]), cycles[c].Blocks[b].Payload);
                }
            }
            Umrr2.Cycle meta = cycles[3];
            // The closing cycle is marked by 0x80000000 both as its selector and as the sensor ID
            // of its one block.
            Assert.Equal(0x80000000u, meta.Selector);
            Assert.Equal(0x80000000u, meta.Blocks.Single().SensorID);
            BinaryReader r = new BinaryReader(new MemoryStream(meta.Blocks[0].Payload));
            // The payload opens with four UInt16 words. The last of them, 20, equals the number of
            // bytes that follow: one UInt32 and two 8-byte sensor entries.
            Assert.Equal(new ushort[] { 0, 1, 0, 4 + 2 * 8 }, new[] { r.ReadUInt16(), r.ReadUInt16(), r.ReadUInt16(), r.ReadUInt16() });
            Assert.Equal(3u, r.ReadUInt32());
            // One entry per sensor: its selector, its largest frame delay and 3 bytes padding.
            uint first = r.ReadUInt32();
            // Skips the first entry's frame delay byte and its 3 padding bytes to reach the second
            // entry's selector.
            r.ReadUInt32();
            // Sensor selectors 1 and 2 together match the bits of the data cycles' selector 3.
            Assert.Equal(new uint[] { 1, 2 }, new[] { first, r.ReadUInt32() });
        }

        [Fact]
        public void ModulePortFramesStayInOneCycleAndLaboratoryDataJoinsTheOpenCycle()
        {
            string file = Umrr2.TempFile("mp.umrr2");
            // Module port blocks: frame counter 10 (big endian in the first 4 bytes), frame delay 3.
            DETECTION_INPUT frame10a = Umrr2.Input(0x80, Umrr2.T0, 0, 0x0A00, 0x0300, 0, 1, 2);
            // Same frame counter 10 as frame10a and 1000 ticks (1 ms at Freq) later, so it belongs
            // to the same frame.
            DETECTION_INPUT frame10b = Umrr2.Input(0x80, Umrr2.T0 + 1000, 0, 0x0A00, 0x0300, 0, 3, 4);
            // Sensor ID 0x1000 is the laboratory block; it arrives after both frame 10 blocks yet
            // is expected first in the cycle.
            DETECTION_INPUT ptu = Umrr2.Input(0x1000, Umrr2.T0 + 2000, 7, 7);
            // The words 0 and 0x0B00 lie in memory as the bytes 00 00 00 0B, which read big endian
            // as counter 11, so the frame changes here.
            DETECTION_INPUT frame11 = Umrr2.Input(0x80, Umrr2.T0 + 50000, 0, 0x0B00, 0x0300, 0, 5, 6);
            Umrr2.Record(NewSink(file), new[] { frame10a, frame10b, ptu, frame11 });

            List<Umrr2.Cycle> cycles = Umrr2.Read(file, out _);
            // Frame 10 with the laboratory block, frame 11 written at the stop, and the metadata
            // cycle.
            Assert.Equal(3, cycles.Count);
            // Laboratory data is written at once; the frame's blocks when the next frame begins.
            Assert.Equal(0x1001u, cycles[0].Selector);
            // The ID order shows the laboratory block was written before the held frame 10 blocks.
            Assert.Equal(new uint[] { 0x1000, 0x80, 0x80 }, cycles[0].Blocks.Select(b => b.SensorID));
            Assert.Equal(new[] { ptu, frame10a, frame10b }.Select(Umrr2.Bytes), cycles[0].Blocks.Select(b => b.Payload));
            Assert.Equal(Umrr2.Bytes(frame11), cycles[1].Blocks.Single().Payload);
            // Meta data: selector 1 of sensor 0 with its frame delay.
            byte[] meta = cycles[2].Blocks[0].Payload;
            // Offset 12 skips the four UInt16 words (8 bytes) and the UInt32 (4 bytes) to the
            // first sensor entry's selector. Byte 16, right after it, is that sensor's frame
            // delay: the 3 of the 0x0300 word.
            Assert.Equal(1u, System.BitConverter.ToUInt32(meta, 12));
            Assert.Equal(3, meta[16]);
        }

        [Fact]
        public void ASensorsFirstBlockTooShortIsDroppedAndItsLaterCyclesAreRecorded()
        {
            string file = Umrr2.TempFile("short.umrr2");
            List<DETECTION_INPUT> blocks = Umrr2.TwoSensorCycles(3);
            // A sensor 0 block with only 3 words (6 bytes), 1000 ticks before T0, is put at the
            // head of the list.
            blocks.Insert(0, Umrr2.Input(0, Umrr2.T0 - 1000, 1, 2, 3));
            Umrr2.Record(NewSink(file), blocks);

            List<Umrr2.Cycle> cycles = Umrr2.Read(file, out _);
            // There are still three data cycles and the metadata cycle, and the file starts at T0,
            // so only the short block was lost.
            Assert.Equal(new[] { 3u, 3u, 3u, 0x80000000u }, cycles.Select(c => c.Selector));
            Assert.Equal(Umrr2.T0, cycles[0].Blocks[0].TimeStamp);
        }

        /// <summary>
        /// The recorder pre-buffers while it waits for its record to start (as for a triggered
        /// record, from the monitoring state); the blocks it holds then open the file.
        /// </summary>
        [Fact]
        public void PreBuffer_BlocksReceivedBeforeTheRecordStartOpenTheFile()
        {
            string file = Umrr2.TempFile("pre.umrr2");
            Sink sink = NewSink(file, new RawDataSinkSettings { EnablePreBuffer = true, PreBufferedTime = 10 });
            TDataSource<DETECTION_INPUT> source = new TDataSource<DETECTION_INPUT>();
            TDataSink<DETECTION_INPUT> input = (TDataSink<DETECTION_INPUT>)sink.DataInterfaces[0];
            source.NewDataEvent += input.OnNewDataEvent;
            // The test puts the sink into the monitoring state directly, then waits until it
            // reports PreBuffering.
            sink.RecordState = RecordStates.Monitoring;
            Assert.True(sink.PreBufferStart());
            Umrr2.Until(() => sink.RecordState == RecordStates.PreBuffering);

            // Host clock time stamps, as hardware modules stamp their blocks.
            long t = Stopwatch.GetTimestamp();
            long cycle = Stopwatch.Frequency / 20;
            // cycle is a twentieth of a second, 50 ms. Block i comes from sensor i % 2 at t + (i /
            // 2) cycles, plus 1000 ticks for sensor 1, and its first word is i. For i = 3 that is
            // sensor 1 at t + cycle + 1000.
            DETECTION_INPUT[] blocks = Enumerable.Range(0, 6).Select(i => Umrr2.Input((uint)(i % 2), t + i / 2 * cycle + i % 2 * 1000, (ushort)i, 0, 0, 0)).ToArray();
            foreach (DETECTION_INPUT block in blocks)
            {
                // Replaces the Freq set by Umrr2.Input, so the time stamps count in Stopwatch
                // ticks.
                block.s_datablock_descriptor.timestamp_frequency = Stopwatch.Frequency;
            }
            // Blocks 0 to 2 arrive while the sink pre-buffers; blocks 3 to 5 only after the record
            // loop has started.
            Umrr2.Push(source, input, blocks.Take(3));
            Assert.True(sink.PreRecord());
            Umrr2.Until(() => sink.RecordState == RecordStates.PreRecordDone);
            sink.StartRecord();
            Umrr2.Until(() => sink.RecordState == RecordStates.RecordLoop);
            Umrr2.Push(source, input, blocks.Skip(3));
            sink.StopRecord();
            Umrr2.Until(() => sink.RecordState == RecordStates.Closed);

            List<Umrr2.Cycle> cycles = Umrr2.Read(file, out _);
            // Payload[0] is the low byte of a block's first word, which is its index i. The first
            // two cycles holding blocks 0 to 3 shows the pre-buffered blocks 0, 1 and 2 were
            // written ahead of the live ones.
            Assert.Equal(new[] { 0, 1, 2, 3 }, cycles.Take(2).SelectMany(c => c.Blocks).Select(b => (int)b.Payload[0]));
        }

        [Fact]
        public void ContinuousRecord_GoesOnInTheNextFileAtACycleBoundary()
        {
            string folder = Path.GetDirectoryName(Umrr2.TempFile("x"));
            // The first record file lies in the same folder as the continuous files, but its name
            // does not match the cont_ pattern counted below.
            Sink sink = NewSink(Path.Combine(folder, "first.umrr2"), new RawDataSinkSettings { ContinuousRecordEnabled = true, ContinuousRecordFileFolder = folder, ContinuousRecordFileName = "cont" });
            TDataSource<DETECTION_INPUT> source = new TDataSource<DETECTION_INPUT>();
            TDataSink<DETECTION_INPUT> input = (TDataSink<DETECTION_INPUT>)sink.DataInterfaces[0];
            source.NewDataEvent += input.OnNewDataEvent;
            Assert.True(sink.PreRecord());
            Umrr2.Until(() => sink.RecordState == RecordStates.PreRecordDone);
            // The next file is named after the second the record starts in: let it be another one.
            int second = System.DateTime.Now.Second;
            // Waits up to 2000 ms after PreRecordDone for the wall clock's second to change.
            Umrr2.Until(() => System.DateTime.Now.Second != second, 2000);
            sink.StartRecord();
            Umrr2.Until(() => sink.RecordState == RecordStates.RecordLoop);
            Umrr2.Push(source, input, Umrr2.TwoSensorCycles(3));
            sink.StopRecord();
            Umrr2.Until(() => sink.RecordState == RecordStates.Closed);

            // Only files matching cont_*.umrr2 are counted, sorted by name; the test expects that
            // order to be the order of recording.
            string[] files = Directory.GetFiles(folder, "cont_*.umrr2").OrderBy(f => f).ToArray();
            Assert.Equal(2, files.Length);
            List<Umrr2.Cycle> first = Umrr2.Read(files[0], out _);
            List<Umrr2.Cycle> next = Umrr2.Read(files[1], out int major);
            // The first file ends after the data cycle at T0, with its own metadata cycle.
            Assert.Equal(new[] { 3u, 0x80000000u }, first.Select(c => c.Selector));
            Assert.Equal(Umrr2.T0, first[0].Blocks[0].TimeStamp);
            // The next file carries major version 2 in its own header too.
            Assert.Equal(2, major);
            Assert.Equal(new[] { 3u, 3u, 0x80000000u }, next.Select(c => c.Selector));
            // The second file begins with the cycle at T0 + 50000, so no cycle was lost at the
            // switch.
            Assert.Equal(Umrr2.T0 + 50000, next[0].Blocks[0].TimeStamp);
        }

        [Fact]
        public void Scenario_SendsItsCommandsBeforeAndAfterTheRecord()
        {
            RawDataSinkSettings settings = new RawDataSinkSettings();
            for (int i = 0; i < 4; i++)
            {
                // Commands P0 to P3 with values "0" to "3" sit at list indexes 0 to 3.
                settings.CommandsToSendByRecord.Add(new Modules.File.RawDataSink.SMSCommandToSend { ParNumber = "P" + i, ParValue = i.ToString() });
            }
            // Before the record the scenario names index 2, the range 0 to 1 and index 9; after
            // it, index 3.
            settings.ScenariosToSendByRecord.Add(new Modules.File.RawDataSink.SMSScenarios { ScenariosName = "s", SendBeforeRecord = true, CommandValuesBeforeRecord = "2;[0-1];9", SendAfterRecord = true, CommandValuesAfterRecord = "3" });
            settings.SendRecordCommands = "s";
            Sink sink = NewSink(Umrr2.TempFile("cmd.umrr2"), settings);
            List<string> sent = new List<string>();
            ((DataSource)sink.DataInterfaces[1]).NewDataEvent += (s, e) => sent.Add((string)((SFCommand)e.NewData).Parameters[1]);

            // Set here and reset in finally, so the following App collection tests find monitoring
            // off even if the record fails.
            ControllerCore.Instance.Monitoring = true;
            try
            {
                Umrr2.Record(sink, Umrr2.TwoSensorCycles(1));
            }
            finally
            {
                ControllerCore.Instance.Monitoring = false;
            }
            // Index 9 is beyond the list and is left out.
            Assert.Equal(new[] { "P2", "P0", "P1", "P3" }, sent);

            // A scenario name that is not in the list sends nothing.
            settings.SendRecordCommands = "missing";
            sent.Clear();
            // NewSink overwrites NextRecordFileName in the shared settings, so this sink writes
            // cmd2.umrr2 with the same command list.
            Sink other = NewSink(Umrr2.TempFile("cmd2.umrr2"), settings);
            ((DataSource)other.DataInterfaces[1]).NewDataEvent += (s, e) => sent.Add("x");
            Umrr2.Record(other, Umrr2.TwoSensorCycles(1));
            // The handler adds "x" for any command on the second interface, so an empty list means
            // nothing was sent.
            Assert.Empty(sent);
        }
    }
}
