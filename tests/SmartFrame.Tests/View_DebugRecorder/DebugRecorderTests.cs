using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.File;
using SmartFrame.Modules.DataPro.UMRR;
using SmartFrame.Modules.View.DebugRecorder;
using SmartFrame.Tests.File_RawDataSink;
using Xunit;
using CANSink = SmartFrame.Modules.File.CANDataSink.File_CANDataSink;
using RawSink = SmartFrame.Modules.File.RawDataSink.File_RawDataSink;
using RawSource = SmartFrame.Modules.File.RawDataSource.File_RawDataSource;

namespace SmartFrame.Tests.View_DebugRecorder
{
    /// <summary>
    /// The debug recorder below its WPF screen (which Mono cannot show): the recorder rows it makes
    /// for the program's file sinks (FileRecorderCtrl, joined by the controller core as
    /// ControllerWPF does), recording with all of them at once, and the channel routing rules its
    /// replay section shows.
    /// </summary>
    [Collection("App")]
    public class DebugRecorderTests : IDisposable
    {
        readonly List<SmartFrameModule> modules = new List<SmartFrameModule>();
        readonly List<FileRecorderCtrl> rows = new List<FileRecorderCtrl>();

        public DebugRecorderTests()
        {
            SynchronizationContext.SetSynchronizationContext(null);
        }

        public void Dispose()
        {
            if (ControllerCore.Instance.Recording)
            {
                ControllerCore.Instance.StopRecording();
            }
            if (ControllerCore.Instance.Replaying)
            {
                ControllerCore.Instance.StopReplay();
            }
            rows.ForEach(r => r.Deinit());
            foreach (SmartFrameModule module in modules)
            {
                ModuleManager.Instance.Modules.Remove(module);
                module.Dispose();
            }
        }

        /// <summary>
        /// A file sink of the desktop and the row the debug recorder shows for it
        /// (ControllerWPF.ModuleAsFileRecorder).
        /// </summary>
        FileRecorderCtrl Row(SmartFrameModule sink)
        {
            modules.Add(sink);
            ModuleManager.Instance.Modules.Add(sink);
            FileRecorderCtrl row = new FileRecorderCtrl();
            Assert.True(ControllerCore.Instance.PrepareModuleAsFileRecorder(sink, row));
            row.SyncWithSink();
            rows.Add(row);
            return row;
        }

        /// <summary>
        /// The record section: the destination base name goes to every ticked recorder with its own
        /// extension (CommitDestinationFilename), Record starts them all, the rows follow their
        /// states; an unticked recorder writes nothing.
        /// </summary>
        [Fact]
        public void Record_AllTickedRecordersWriteUnderTheOneDestinationName()
        {
            string dest = Path.Combine(Path.GetDirectoryName(Umrr2.TempFile("x")), "run1");
            FileRecorderCtrl raw = Row(Umrr2.Create<RawSink>(new RawDataSinkSettings { RecorderActivated = true }));
            FileRecorderCtrl can = Row(Umrr2.Create<CANSink>(new CANDataSinkSettings { RecorderActivated = true }));
            FileRecorderCtrl off = Row(Umrr2.Create<CANSink>(new CANDataSinkSettings { RecorderActivated = true }));
            Assert.True(raw.Activated && can.Activated && off.Activated);
            // Unticked in the recorder's own settings: the row follows.
            off.FileSinkSettings.RecorderActivated = false;
            Assert.False(off.Activated);
            off.FileName = Path.Combine(Path.GetDirectoryName(dest), "other.dr2");

            foreach (FileRecorderCtrl row in rows.Where(r => r.Activated))
            {
                ((IFileBase)row).FileName = Path.ChangeExtension(dest, row.FileExtension);
            }
            ControllerCore.Instance.StartRecording();
            Umrr2.Until(() => raw.SyncAndGet(RecordStates.RecordLoop) && can.SyncAndGet(RecordStates.RecordLoop), 3000);
            Assert.False(off.SyncAndGet(RecordStates.RecordLoop));
            Assert.False(raw.NotRecording);
            ControllerCore.Instance.StopRecording();
            Umrr2.Until(() => raw.SyncAndGet(RecordStates.Closed) && can.SyncAndGet(RecordStates.Closed), 3000);

            Assert.True(raw.NotRecording && can.NotRecording);
            Assert.True(File.Exists(dest + ".umrr2"));
            Assert.True(File.Exists(dest + ".dr2"));
            Assert.False(File.Exists(off.FileName));
        }

        /// <summary>
        /// The replay section: the source name goes to the player row and its source opens the
        /// file (CommitSourceFilename), Play starts every ticked player, the row shows when its
        /// player is done (what CheckSourceRestart waits for to stop or loop).
        /// </summary>
        [Fact]
        public void Replay_ThePlayerRowStartsItsSourceAndShowsWhenItIsDone()
        {
            string file = Umrr2.TempFile("run.umrr2");
            RawSink sink = Umrr2.Create<RawSink>(new RawDataSinkSettings { NextRecordFileName = file });
            modules.Add(sink);
            Umrr2.Record(sink, Umrr2.TwoSensorCycles(4));
            RawSource source = Umrr2.Create<RawSource>(new RawDataSourceSettings { PlayerActivated = true });
            modules.Add(source);
            ModuleManager.Instance.Modules.Add(source);
            int played = 0;
            ((DataSource)source.DataInterfaces[0]).NewDataEvent += (s, e) =>
            {
                if (e.NewData is DETECTION_INPUT block && block.s_datablock_descriptor.timestamp_frequency != -1)
                {
                    Interlocked.Increment(ref played);
                }
            };
            FilePlayerCtrl row = new FilePlayerCtrl();
            Assert.True(ControllerCore.Instance.PrepareModuleAsFilePlayer(source, row));
            row.SyncWithSource();
            Assert.True(row.Activated);

            row.FileName = file;
            Assert.True(((IFileSource)row.FileSourceModule).OpenChoosenFiles(new[] { file }));
            ControllerCore.Instance.StartReplay();
            try
            {
                // Four cycles of two sensors were written (the fourth was open at the stop).
                Umrr2.Until(() => { row.SyncWithSource(); return played == 8 && !ReplayStateHelper.IsPlaying(row.ReplayState); }, 3000);
                Assert.False(ReplayStateHelper.IsError(row.ReplayState));
            }
            finally
            {
                row.Deinit();
            }
        }

        /// <summary>
        /// Routing display of the replay section: none, 1:1, one exact channel.
        /// </summary>
        [Fact]
        public void ChannelRouting_IsToldApartAsTheReplaySectionShowsIt()
        {
            List<Tuple<int, int>> R(params int[] pairs) => Enumerable.Range(0, pairs.Length / 2).Select(i => Tuple.Create(pairs[2 * i], pairs[2 * i + 1])).ToList();

            Assert.True(CANChannelRoutingHelper.NoRouting(R()));
            // Sources below 0 route nothing.
            Assert.True(CANChannelRoutingHelper.NoRouting(R(-1, 0, -1, 1)));
            Assert.False(CANChannelRoutingHelper.NoRouting(R(-1, 0, 1, 1)));

            Assert.True(CANChannelRoutingHelper.Is1By1Routing(R(0, 0, 1, 1)));
            Assert.False(CANChannelRoutingHelper.Is1By1Routing(R(0, 0, 1, 2)));

            Assert.True(CANChannelRoutingHelper.IsExactMapping(R(2, 2)));
            Assert.False(CANChannelRoutingHelper.IsExactMapping(R(-1, -1)));
            Assert.False(CANChannelRoutingHelper.IsExactMapping(R(0, 0, 1, 1)));
        }
    }

    static class RowExtensions
    {
        /// <summary>
        /// The row takes its recorder's state as the debug recorder's sync does.
        /// </summary>
        public static bool SyncAndGet(this FileRecorderCtrl row, RecordStates state)
        {
            row.SyncWithSink();
            return row.RecordState == state;
        }
    }
}
