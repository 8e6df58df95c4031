/*
 * Drives the CAN recorder through its pins and reads the .dr2 and .drx files it writes with the
 * CanFiles readers. NewSink sets the next record file name and, when asked, the .drx format. It
 * also copies every command the recorder sends out on its second pin into sent. Command hands a
 * command straight to the third pin, the command input. Tests either record through
 * CanFiles.Record or steer the recording with commands alone. They then check the file header, the
 * records or chunks, and the commands that went out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.File;
using SmartFrame.Basic;
using SmartFrame.Modules.File.CANDataSink;
using SmartFrame.Tests.File_RawDataSink;
using Xunit;
using Sink = SmartFrame.Modules.File.CANDataSink.File_CANDataSink;

namespace SmartFrame.Tests.File_CANDataSink
{
    /// <summary>
    /// File_CANDataSink recording the CAN frames and port data that reach its input pin into .dr2
    /// and .drx files, taking remote control commands on its command input.
    /// </summary>
    [Collection("App")]
    public class CANDataSinkTests : IDisposable
    {
        readonly List<SmartFrameModule> modules = new List<SmartFrameModule>();
        readonly List<SFCommand> sent = new List<SFCommand>();

        public CANDataSinkTests()
        {
            SynchronizationContext.SetSynchronizationContext(null);
        }

        public void Dispose()
        {
            modules.ForEach(m => m.Dispose());
        }

        /// <summary>
        /// Without drx the settings keep their default format, which the dr2 tests read as .dr2;
        /// passed settings are changed in place, so a test can keep editing them.
        /// </summary>
        Sink NewSink(string file, bool drx = false, CANDataSinkSettings settings = null)
        {
            settings = settings ?? new CANDataSinkSettings();
            settings.NextRecordFileName = file;
            if (drx)
            {
                settings.RecordingFileFormat = CANDataSinkSettings.FileFormat.DRX;
            }
            Sink sink = Umrr2.Create<Sink>(settings);
            modules.Add(sink);
            // The recorder reuses its command objects: keep what each one held when it was sent.
            ((DataSource)sink.DataInterfaces[1]).NewDataEvent += (s, e) =>
            {
                SFCommand command = (SFCommand)e.NewData;
                sent.Add(new SFCommand(command.Command) { Parameters = command.Parameters.ToList() });
            };
            return sink;
        }

        /// <summary>
        /// Parameters keep their .NET types, so the file info test's numbers go in as Int64.
        /// </summary>
        static void Command(Sink sink, SFCommandSwitch command, params object[] parameters)
        {
            SFCommand sfCommand = new SFCommand(command);
            sfCommand.Parameters.AddRange(parameters);
            ((DataSink)sink.DataInterfaces[2]).OnNewDataEvent(null, new DataEventArgs(sfCommand));
        }

        [Fact]
        public void Dr2_HoldsTheHostClockAndFirstTimeAndFixedRecordsWithoutCanFdFrames()
        {
            string file = Umrr2.TempFile("rec.dr2");
            // The FD frame between the two classic frames is left out of the .dr2 file, so two
            // records remain.
            CanFiles.Record(NewSink(file), new SFDataItem[]
            {
                CanFiles.Frame<CANData>(1, 0x123, 5000, 1, 2, 3),
                CanFiles.Frame<CANFDData>(2, 0x124, 6000, Enumerable.Range(0, 12).Select(i => (byte)i).ToArray()),
                CanFiles.Frame<CANData>(2, 0x7FF, 9000, 9, 8, 7, 6, 5, 4, 3, 2),
            });

            List<CanFiles.Dr2Record> records = CanFiles.ReadDr2(file, out long frequency, out long start);
            // The header holds Stopwatch.Frequency and the first frame's host time, 5000, as the
            // start.
            Assert.Equal(Stopwatch.Frequency, frequency);
            Assert.Equal(5000, start);
            Assert.Equal(new[] { 1, 2 }, records.Select(r => r.CAN));
            Assert.Equal(new uint[] { 0x123, 0x7FF }, records.Select(r => r.Ident));
            Assert.Equal(new[] { 3, 8 }, records.Select(r => r.DataLength));
            // Data is always 8 bytes, zero after DataLength: three bytes give 1, 2, 3 and five
            // zeros.
            Assert.Equal(new byte[] { 1, 2, 3, 0, 0, 0, 0, 0 }, records[0].Data);
            Assert.Equal(new long[] { 5000, 9000 }, records.Select(r => r.HostTime));
            Assert.Equal(1, records[0].ReadReturnValue);
        }

        [Fact]
        public void Drx_ChainsChunksOfCanCanFdAndPortDataAndPointsToTheLastOne()
        {
            string file = Umrr2.TempFile("rec.drx");
            // Twenty bytes, more than the 8 a .dr2 record holds, so the FD payload must survive in
            // full.
            byte[] fd = Enumerable.Range(0, 20).Select(i => (byte)i).ToArray();
            CanFiles.Record(NewSink(file, true), new SFDataItem[]
            {
                CanFiles.Frame<CANData>(1, 0x123, 5000, 1, 2, 3),
                CanFiles.Frame<CANFDData>(2, 0x124, 6000, fd),
                CanFiles.Port(1, 85, 7000, 4, 5, 6, 7, 8, 9, 10, 11, 12),
            });

            List<CanFiles.Chunk> chunks = CanFiles.ReadDrx(file, out FileDescriptor descriptor);
            Assert.Equal(0x20585244u, descriptor.FileType);
            Assert.Equal(1, descriptor.MajorVersion);
            Assert.Equal(Stopwatch.Frequency, descriptor.TimeStampFrequency);
            Assert.Equal(5000, descriptor.TimeStamp);
            // The descriptor points at the start of the last chunk, the port data.
            Assert.Equal(chunks[2].Position, descriptor.FilePositionOfLastChunk);
            // Chunk types are 1 for CAN, 2 for CAN FD and 3 for port data, the mapping ReadDrx
            // uses to choose the item it reads.
            Assert.Equal(new byte[] { 1, 2, 3 }, chunks.Select(c => c.Type));
            Assert.All(chunks, c => Assert.Equal(126, c.Magic));
            // Each chunk points back to the start of the one before it.
            Assert.Equal(new long[] { 0, chunks[1].Position - chunks[0].Position, chunks[2].Position - chunks[1].Position }, chunks.Select(c => (long)c.OffsetPreviousChunk));
            // Each chunk's payload size equals the archive length of the item read back from it.
            Assert.Equal(chunks.Select(c => c.Item.GetArchiveLength()), chunks.Select(c => c.PayloadSize));
            Assert.Equal(new long[] { 5000, 6000, 7000 }, chunks.Select(c => c.Item.HostTime));
            Assert.IsType<CANFDData>(chunks[1].Item);
            Assert.Equal(fd, chunks[1].Item.Data.Take(chunks[1].Item.DataLength));
            Assert.Equal(85u, chunks[2].Item.PortID);
            Assert.Equal(new byte[] { 4, 5, 6, 7, 8, 9, 10, 11, 12 }, chunks[2].Item.Data.Take(chunks[2].Item.DataLength));
        }

        [Fact]
        public void InitSyncOfAPlayer_GivesTheFileThePlayersClockFrequency()
        {
            string file = Umrr2.TempFile("sync.dr2");
            Sink sink = NewSink(file);
            // FileInfos carries a file name and two Int64 values; the first, 1000000, ends up as
            // the clock frequency in the .dr2 header in place of Stopwatch.Frequency.
            Command(sink, SFCommandSwitch.SendDAQData, SyncCommand.FileInfos, "played.dr2", 1000000L, 500000L);
            CanFiles.Record(sink, new[] { CanFiles.Frame<CANData>(1, 1, 500000, 1) });

            CanFiles.ReadDr2(file, out long frequency, out _);
            Assert.Equal(1000000, frequency);
        }

        [Fact]
        public void RemoteControl_NewRecordFileRecordsToTheNamedFileUntilStopRecordFile()
        {
            Sink sink = NewSink(Umrr2.TempFile("first.dr2"));
            string file = Umrr2.TempFile("remote.dr2");
            // Without a file name the command starts nothing, and the recorder stays closed.
            Command(sink, SFCommandSwitch.NEW_RECORD_FILE);
            Assert.Equal(RecordStates.Closed, sink.RecordState);

            // With a name, the command alone takes the recorder into its record loop, with no
            // PreRecord or StartRecord call.
            Command(sink, SFCommandSwitch.NEW_RECORD_FILE, file);
            Umrr2.Until(() => sink.RecordState == RecordStates.RecordLoop);
            CanFiles.Push(sink, new[] { CanFiles.Frame<CANData>(3, 0x55, 100, 7) });
            Command(sink, SFCommandSwitch.STOP_RECORD_FILE);
            Umrr2.Until(() => sink.RecordState == RecordStates.Closed);

            // The recorder announces the new file on its command output with the file name and an
            // empty string.
            SFCommand announced = sent.Single(c => c.Command == SFCommandSwitch.NEW_RECORD_FILE);
            Assert.Equal(new object[] { file, string.Empty }, announced.Parameters);
            Assert.Equal(new uint[] { 0x55 }, CanFiles.ReadDr2(file, out _, out _).Select(r => r.Ident));
        }

        [Fact]
        public void Scenario_SendsItsCommandsBeforeAndAtTheRecordStart_AnUnknownScenarioNone()
        {
            CANDataSinkSettings settings = new CANDataSinkSettings();
            // Five commands, each naming bus "2" and device "3" as text; the batches carry them as
            // the numbers 2 and 3.
            List<SMSCommandToSend> commands = Enumerable.Range(0, 5).Select(i => new SMSCommandToSend { CANNumber = "2", DeviceNumber = "3" }).ToList();
            settings.CommandsToSendByRecord = commands;
            settings.ScenariosToSendByRecord = new List<SMSScenarios>
            {
                new SMSScenarios { ScenariosName = "Debug", SendBeforeRecord = true, CommandValuesBeforeRecord = "4", SendAtRecord = true, CommandValuesAtRecord = "0;[2-3];9" },
            };
            // The scenario is picked by its name.
            settings.SendRecordCommands = "Debug";
            Sink sink = NewSink(Umrr2.TempFile("scenario.dr2"), settings: settings);
            CanFiles.Record(sink, new[] { CanFiles.Frame<CANData>(1, 1, 1, 1) });

            // Command 9 is beyond the list and left out; each goes to the bus and device it names.
            List<SFCommand> batch = sent.Where(c => c.Command == SFCommandSwitch.SendBatch).ToList();
            // The before-record value 4 is sent first, then the at-record list, where [2-3]
            // expands to 2 and 3.
            Assert.Equal(new[] { 4, 0, 2, 3 }, batch.Select(c => commands.IndexOf((SMSCommandToSend)c.Parameters[0])));
            Assert.All(batch, c => Assert.Equal(new object[] { 2, 3 }, c.Parameters.Skip(1)));

            sent.Clear();
            // A name that no scenario carries sends no batch at all.
            settings.SendRecordCommands = "Missing";
            // The second recording gets a file of its own.
            sink.FileName = Umrr2.TempFile("missing.dr2");
            CanFiles.Record(sink, new[] { CanFiles.Frame<CANData>(1, 1, 1, 1) });
            Assert.DoesNotContain(sent, c => c.Command == SFCommandSwitch.SendBatch);
        }
    }
}
