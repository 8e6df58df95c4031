/*
 * Drives the .asc replay module against small logs written to temporary files and checks the
 * frames, times and states it reports. Each test writes a log with Asc, creates the player through
 * NewSource, then steers it with RunToEnd, JumpTo, Step or a command. After each step it waits
 * with Umrr2.Until for both a frame count and a replay state. Frames from the output pin collect
 * in played, and the values of data sync events collect in fileTimes. Dispose releases every
 * player made here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.File;
using SmartFrame.Tests.File_RawDataSink;
using Xunit;
using Source = SmartFrame.Modules.File.ASCDataSource.File_ASCDataSource;

namespace SmartFrame.Tests.File_ASCDataSource
{
    /// <summary>
    /// File_ASCDataSource replaying ASCII CAN logs (.asc) through its output pin.
    /// </summary>
    [Collection("App")]
    public class ASCDataSourceTests : IDisposable
    {
        /// <summary>
        /// The {0} slot takes "absolute" or "relative"; with relative, each line's time is added to
        /// the times before it, as the relative test's host times show.
        /// </summary>
        const string Header = "date Sun Dec 13 10:00:00.000 am 2026\nbase hex  timestamps {0}\ninternal events logged\nBegin Triggerblock\n   0.000000 Start of measurement\n";

        readonly List<SmartFrameModule> modules = new List<SmartFrameModule>();
        readonly List<CANData> played = new List<CANData>();
        readonly List<long> fileTimes = new List<long>();

        public ASCDataSourceTests()
        {
            // Each test starts without a synchronization context; NewSource clears it once more
            // after the player is created and before the handler is attached.
            SynchronizationContext.SetSynchronizationContext(null);
        }

        public void Dispose()
        {
            modules.ForEach(m => m.Dispose());
        }

        static string Asc(string timestamps, params string[] lines)
        {
            string file = Umrr2.TempFile("log.asc");
            // Lines are joined with \n after the header's start-of-measurement line and closed by
            // the block end line.
            File.WriteAllText(file, string.Format(Header, timestamps) + string.Join("\n", lines) + "\nEnd TriggerBlock\n");
            return file;
        }

        Source NewSource(string file)
        {
            Source source = Umrr2.Create<Source>(new ASCDataSourceSettings { FileName = file, RealTimeReplay = false });
            modules.Add(source);
            SynchronizationContext.SetSynchronizationContext(null);
            ((DataSource)source.DataInterfaces[0]).NewDataEvent += (s, e) =>
            {
                // CANFDData frames pass this test too, so played keeps classic and FD frames in
                // file order; the first test checks their exact types.
                if (e.NewData is CANData frame)
                {
                    // Each frame completes a frame of the module behind, so a step is one frame.
                    played.Add(frame);
                    e.SyncAwnser = SyncAwnserType.NewFrame;
                }
                else if (e.SyncType == SyncType.Data)
                {
                    // Other data events carry the time since the first frame in microseconds: in
                    // the first test, 0.750000 s minus 0.500000 s gives 250000.
                    fileTimes.Add(Convert.ToInt64(e.NewData));
                }
            };
            return source;
        }

        /// <summary>
        /// A classic frame on bus 1, an FD frame with 12 data bytes on bus 2, an error frame, then
        /// a classic frame on bus 1; the error frame never reaches played.
        /// </summary>
        static readonly string[] ThreeFrames =
        {
            "   0.500000 1  123             Rx   d 3 01 02 03",
            "   0.750000 CANFD   2 Rx        1A4                                   1 0 c 12 01 02 03 04 05 06 07 08 09 0a 0b 0c",
            "   0.900000 2  ErrorFrame",
            "   1.250000 1  7FF             Rx   d 2 10 20",
        };

        [Fact]
        public void Replay_GivesClassicAndFdFramesWithTheirTimesSinceTheFirst()
        {
            Source source = NewSource(Asc("absolute", ThreeFrames));
            source.RunToEnd();
            Umrr2.Until(() => played.Count >= 3 && source.ReplayState == ReplayStates.Stopped);

            Assert.Equal(new[] { typeof(CANData), typeof(CANFDData), typeof(CANData) }, played.Select(f => f.GetType()));
            Assert.Equal(new[] { 1, 2, 1 }, played.Select(f => f.CAN));
            Assert.Equal(new uint[] { 0x123, 0x1A4, 0x7FF }, played.Select(f => f.Ident));
            Assert.Equal(new[] { 3, 12, 2 }, played.Select(f => f.DataLength));
            Assert.Equal(Enumerable.Range(1, 12).Select(i => (byte)i), played[1].Data.Take(12));
            // HostTime is the line's time in microseconds, so 0.500000 s gives 500000; FileTime is
            // milliseconds since the first frame, so 1.250000 minus 0.500000 gives 750, which is
            // also FileLengthTime.
            Assert.Equal(new long[] { 500000, 750000, 1250000 }, played.Select(f => f.HostTime));
            Assert.Equal(new[] { 0, 250, 750 }, played.Select(f => f.FileTime));
            Assert.Equal(new long[] { 0, 250000, 750000 }, fileTimes.Take(3));
            Assert.Equal(750, source.FileLengthTime);
        }

        [Fact]
        public void RelativeTimes_AddUpFromTheFrameAJumpLandsOn()
        {
            string file = Asc("relative",
                "   0.500000 1  101             Rx   d 1 01",
                "   0.250000 1  102             Rx   d 1 02",
                "   0.500000 1  103             Rx   d 1 03",
                "   0.100000 1  104             Rx   d 1 04");
            Source source = NewSource(file);

            // A jump into the middle of the third frame's line replays the second frame, then the
            // replay goes on from there.
            string text = File.ReadAllText(file);
            // JumpTo takes a percentage of the file length: the index of the third frame's data
            // times 100 over the text length, rounded up so it lands inside that line.
            source.JumpTo((int)Math.Ceiling(text.IndexOf("Rx   d 1 03") * 100.0 / text.Length));
            Umrr2.Until(() => played.Count >= 1 && source.ReplayState == ReplayStates.Paused);
            source.RunToEnd();
            Umrr2.Until(() => played.Count >= 3 && source.ReplayState == ReplayStates.Stopped);
            Assert.Equal(new uint[] { 0x102, 0x103, 0x104 }, played.Select(f => f.Ident));
            // Relative times still add up from the start of the file after the jump: 0.5 plus 0.25
            // gives 750000 for the second frame, then 1250000 and 1350000; FileLengthTime is 1.35
            // minus 0.5 seconds, 850 ms.
            Assert.Equal(new long[] { 750000, 1250000, 1350000 }, played.Select(f => f.HostTime));
            Assert.Equal(850, source.FileLengthTime);
        }

        [Fact]
        public void JumpTo_TheStartReplaysFromTheFirstFrame()
        {
            Source source = NewSource(Asc("absolute", ThreeFrames));
            // A jump to 0 plays one frame, the first, and leaves the player paused.
            source.JumpTo(0);
            Umrr2.Until(() => played.Count >= 1 && source.ReplayState == ReplayStates.Paused);
            Assert.Equal(new uint[] { 0x123 }, played.Select(f => f.Ident));
        }

        [Fact]
        public void Steps_GoOneFrameForwardAndBack()
        {
            Source source = NewSource(Asc("absolute", ThreeFrames));
            foreach (int step in new[] { 1, 2 })
            {
                Assert.True(source.Step(true));
                Umrr2.Until(() => played.Count == step && source.ReplayState == ReplayStates.Paused);
            }
            // Stepping back from after the second frame replays the first, so played ends with
            // 0x123, 0x1A4, 0x123.
            Assert.True(source.Step(false));
            Umrr2.Until(() => played.Count == 3 && source.ReplayState == ReplayStates.Paused);
            Assert.Equal(new uint[] { 0x123, 0x1A4, 0x123 }, played.Select(f => f.Ident));
        }

        [Fact]
        public void PlayFilesCommand_PlaysTheFilesOneAfterAnother()
        {
            // Each file holds one frame, so the order of the idents shows the order of the files.
            string first = Asc("absolute", ThreeFrames[0]);
            string second = Asc("absolute", ThreeFrames[3]);
            Source source = NewSource(first);
            // A plain Play command is answered with false and a PlayFilesCommand with true;
            // StartReplay makes the list play at once.
            Assert.False(source.ReceiveCommand(new SFCommand(SFCommandSwitch.Play)));
            Assert.True(source.ReceiveCommand(new PlayFilesCommand { Filenames = new[] { first, second }, StartReplay = true }));
            Umrr2.Until(() => played.Count >= 2 && source.ReplayState == ReplayStates.Stopped);
            Assert.Equal(new uint[] { 0x123, 0x7FF }, played.Select(f => f.Ident));
        }

        [Fact]
        public void FileInfo_RejectsAShortFileAndOneWithoutFrames()
        {
            string tiny = Umrr2.TempFile("tiny.asc");
            File.WriteAllText(tiny, "base hex\n");
            // A player with no file, used only to query file info.
            Source source = NewSource(null);
            Assert.False(source.GetFileInfo(tiny));
            // A log whose only line is an error frame is refused like the file holding nothing but
            // a base line; the three-frame log is accepted.
            Assert.False(source.GetFileInfo(Asc("absolute", "   0.900000 2  ErrorFrame")));
            Assert.True(source.GetFileInfo(Asc("absolute", ThreeFrames)));
        }
    }
}
