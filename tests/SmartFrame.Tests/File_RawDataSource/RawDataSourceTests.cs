/*
 * Each test records TwoSensorCycles into a temp file with File_RawDataSink, then opens it with a
 * File_RawDataSource made by NewSource. The source's handlers collect the replayed data blocks in
 * played and the commands of its second interface in commands. The tests replay to the end, jump
 * into a file, and open a file into the recent file list. They also check that GetFileInfo accepts
 * a complete recording and rejects or warns about cut or damaged ones, and how the header version
 * decides the fate of the metadata cycle. Dispose releases sinks and sources alike through
 * Umrr2.DisposeCreated.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.File;
using SmartFrame.Modules.DataPro.UMRR;
using SmartFrame.Tests.File_RawDataSink;
using Xunit;
using Sink = SmartFrame.Modules.File.RawDataSink.File_RawDataSink;
using Source = SmartFrame.Modules.File.RawDataSource.File_RawDataSource;

namespace SmartFrame.Tests.File_RawDataSource
{
    /// <summary>
    /// File_RawDataSource replaying .umrr2 recordings (made by File_RawDataSink) through its pins.
    /// </summary>
    [Collection("App")]
    public class RawDataSourceTests : System.IDisposable
    {
        public void Dispose() => Umrr2.DisposeCreated();

        /// <summary>
        /// xunit builds a new instance of the class for each test, so these lists start empty in
        /// every test.
        /// </summary>
        readonly List<DETECTION_INPUT> played = new List<DETECTION_INPUT>();
        readonly List<SFCommand> commands = new List<SFCommand>();

        /// <summary>
        /// Returns the path of a finished recording of the given number of two-sensor cycles.
        /// </summary>
        static string Recording(int cycles)
        {
            string file = Umrr2.TempFile("in.umrr2");
            Umrr2.Record(Umrr2.Create<Sink>(new RawDataSinkSettings { NextRecordFileName = file }), Umrr2.TwoSensorCycles(cycles));
            return file;
        }

        Source NewSource(string file)
        {
            // NewSource(null) is used where the file is handed over later through OpenChoosenFiles
            // or GetFileInfo.
            Source source = Umrr2.Create<Source>(new RawDataSourceSettings { FileName = file, PlayerActivated = true, ShowPlayer = true });
            ((DataSource)source.DataInterfaces[0]).NewDataEvent += (s, e) =>
            {
                // Data blocks only; cycle start and end markers carry frequency -1.
                if (e.NewData is DETECTION_INPUT block && block.s_datablock_descriptor.timestamp_frequency != -1)
                {
                    played.Add(block);
                }
            };
            ((DataSource)source.DataInterfaces[1]).NewDataEvent += (s, e) => commands.Add((SFCommand)e.NewData);
            return source;
        }

        [Fact]
        public void Replay_GivesBackTheRecordedBlocksAndAnnouncesTheFile()
        {
            string file = Recording(5);
            Source source = NewSource(file);
            source.RunToEnd();
            // Waits for all ten data blocks of the five two-sensor cycles and for the Stopped
            // state.
            Umrr2.Until(() => played.Count >= 10 && source.ReplayState == ReplayStates.Stopped);

            // Five cycles were written (the fifth was open at the stop); the metadata cycle is not
            // replayed.
            List<DETECTION_INPUT> recorded = Umrr2.TwoSensorCycles(5);
            // A fresh TwoSensorCycles(5) yields the same blocks as were recorded, so time stamps,
            // sensor IDs and payloads are compared in order.
            Assert.Equal(recorded.Select(b => b.s_datablock_descriptor.timestamp_value), played.Select(b => b.s_datablock_descriptor.timestamp_value));
            Assert.Equal(recorded.Select(b => b.s_datablock_descriptor.sensorID), played.Select(b => b.s_datablock_descriptor.sensorID));
            Assert.Equal(recorded.Select(Umrr2.Bytes), played.Select(Umrr2.Bytes));
            SFCommand fileInfos = commands.Last();
            // The FileInfos command names the file, the block frequency Freq and T0, the time
            // stamp of the first recorded block.
            Assert.Equal(new object[] { SyncCommand.FileInfos, file, Umrr2.Freq, Umrr2.T0 }, fileInfos.Parameters);
        }

        [Fact]
        public void JumpTo_WalksBackFromTheLastCycleByTheCycleSizes()
        {
            Source source = NewSource(Recording(6));
            // The recording holds cycles 0 to 5; 90 % of the file lies in the last one, and the
            // jump replays the cycle before it.
            source.JumpTo(90);
            Umrr2.Until(() => played.Count >= 2 && source.ReplayState == ReplayStates.Paused);
            // These are cycle 4's two blocks, T0 + 200000 for sensor 0 and 40000 later for sensor
            // 1, and the jump leaves the replay Paused.
            Assert.Equal(new[] { Umrr2.T0 + 4 * 50000, Umrr2.T0 + 4 * 50000 + 40000 }, played.Select(b => b.s_datablock_descriptor.timestamp_value));
        }

        [Fact]
        public void OpenedFile_IsAddedToTheRecentFiles()
        {
            string file = Recording(2);
            Source source = NewSource(null);
            Assert.True(source.OpenChoosenFiles(new[] { file }));
            // Only the file names are compared; the opened file must be the first entry of
            // RecentUMRRFiles.
            Assert.Equal(Path.GetFileName(file), Path.GetFileName(ModuleManager.Instance.FileHistory.RecentUMRRFiles.Files.First()));
        }

        [Fact]
        public void FileInfo_RejectsAFileWithoutCyclesAndATruncatedFile()
        {
            string file = Recording(3);
            byte[] bytes = File.ReadAllBytes(file);
            string headerOnly = Umrr2.TempFile("header.umrr2");
            // The header is 16 bytes (Int32 major, Int32 minor, Int64 time), so this file holds no
            // cycle.
            File.WriteAllBytes(headerOnly, bytes.Take(16).ToArray());
            string truncated = Umrr2.TempFile("cut.umrr2");
            // Cutting the last 10 bytes leaves the metadata cycle without its end.
            File.WriteAllBytes(truncated, bytes.Take(bytes.Length - 10).ToArray());
            Source source = NewSource(null);

            Assert.True(source.GetFileInfo(file));
            Assert.False(source.GetFileInfo(headerOnly));
            Assert.False(source.GetFileInfo(truncated));
        }

        [Fact]
        public void AValidRecordingOpensWithoutAWarningAndADamagedLastCycleGetsOne()
        {
            string file = Recording(3);
            var log = new List<string>();
            System.EventHandler<ILogEntry> onLog = (s, e) => log.Add(e.Message);
            LogManager.Instance.NewLogEntry += onLog;
            try
            {
                Source source = NewSource(null);
                Assert.True(source.GetFileInfo(file));
                // No message containing "cycle @" is logged for the intact file.
                Assert.Empty(log.Where(m => m.Contains("cycle @")));

                // the size of the last data block (16 bytes, before the last data cycle's size and
                // the metadata cycle) claims more bytes than the file holds
                byte[] bytes = File.ReadAllBytes(file);
                // The last 4 bytes are the metadata cycle's size, which spans from its selector
                // through that field, so bytes.Length - metaData is where the metadata cycle
                // starts.
                int metaData = System.BitConverter.ToInt32(bytes, bytes.Length - 4);
                // Going back from there 4 bytes over the last data cycle's size field, 16 over the
                // last block's payload and 8 over its sensor ID and size lands on that block's
                // size field, which is set to 1000.
                System.BitConverter.GetBytes(1000).CopyTo(bytes, bytes.Length - metaData - 4 - 16 - 8);
                string damaged = Umrr2.TempFile("damaged.umrr2");
                File.WriteAllBytes(damaged, bytes);
                source.GetFileInfo(damaged);
                Assert.Contains(log, m => m.StartsWith("Corrupted Data Block on end of last cycle @"));
            }
            finally
            {
                LogManager.Instance.NewLogEntry -= onLog;
            }
        }

        [Fact]
        public void MetaDataCycle_IsOnlyKnownFromFileVersion2()
        {
            string file = Recording(2);
            byte[] bytes = File.ReadAllBytes(file);
            // Version 1.0: the closing cycle with sensor ID 0x80000000 is replayed like data.
            bytes[0] = 1;
            File.WriteAllBytes(file, bytes);
            Source source = NewSource(file);
            source.RunToEnd();
            Umrr2.Until(() => played.Count >= 5 && source.ReplayState == ReplayStates.Stopped);
            // The two data cycles give four blocks, then the metadata block is replayed as a fifth
            // with ID 0x80000000.
            Assert.Equal(new uint[] { 0, 1, 0, 1, 0x80000000 }, played.Select(b => b.s_datablock_descriptor.sensorID));
        }
    }
}
