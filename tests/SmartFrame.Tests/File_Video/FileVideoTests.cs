/*
 * The tests drive the video recorder and player without a real camera or window. Camera stands in
 * for capture with a frame count the test sets, and RunToSource exposes single forward, jump and
 * backward steps of the player on an AVI file. Reflection sets private player fields such as the
 * frame count and the duration. VideoFiles writes test AVI, DRX and sidecar files and reads
 * .vid/.vidx indexes back, so most tests build an index through SetVidOffset or the helper classes
 * and compare its start clock, frequency, frame IDs and clocks. Every module goes through Add, and
 * Dispose releases them and deletes the test's folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using SmartFrame.App;
using SmartFrame.App.Forms;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Settings.Module.File;
using SmartFrame.Modules.File.Video;
using SmartFrame.Modules.File.Video.Settings;
using SmartFrame.Modules.View.TargetDraw;
using Xunit;

namespace SmartFrame.Tests.File_Video
{
    /// <summary>
    /// The video module's recorder and player (VideoFileSinkModule, VideoFileSourceModule, created as
    /// File_Video creates them; File_Video itself holds WPF menus that Mono cannot load): the
    /// recorder's .vid index, the .vid/.vidx built for replay (SEI time stamps, DRX port chunks
    /// with an .sync sidecar), the playback offset and the overlay settings export.
    /// </summary>
    [Collection("App")]
    public class FileVideoTests : IDisposable
    {
        /// <summary>
        /// A fresh folder for each test instance; Dispose deletes it with all the test wrote.
        /// </summary>
        readonly string dir = VideoFiles.TempDir();
        /// <summary>
        /// Filled by Add and disposed in Dispose in creation order.
        /// </summary>
        readonly List<IDisposable> modules = new List<IDisposable>();

        /// <summary>
        /// Camera whose frame counter the test moves on.
        /// </summary>
        class Camera : VideoCaptureHandler
        {
            /// <summary>
            /// Set by the test and reported by GetTotalFramesCount; the other overrides do nothing,
            /// so no device is touched.
            /// </summary>
            public int Frames;
            public override void Init(ref int cookie) { }
            public override bool StartPreview() { return true; }
            public override void StopPreview() { }
            public override void StartRecording(bool withPreview) { }
            public override int GetTotalFramesCount() { return Frames; }
            public override void StopRecording() { }
            public override void Dispose() { }
        }

        /// <summary>
        /// Player whose replay tick the test runs as a run to a time leaves it: no real-time pacing.
        /// </summary>
        class RunToSource : VideoFileSourceModule
        {
            public RunToSource() : base(false) { }

            /// <summary>
            /// Sets runToTime, turns off real-time replay and sets fileLengthTime to int.MaxValue,
            /// then runs one PlayForwardCustom step on a fresh read stream of the AVI and returns
            /// its result.
            /// </summary>
            public bool Tick(string avi, int runTo)
            {
                runToTime = runTo;
                tempRealTimeReplay = false;
                fileLengthTime = int.MaxValue;
                using (FileStream fs = File.OpenRead(avi))
                {
                    return PlayForwardCustom(fs);
                }
            }

            /// <summary>
            /// After runToTime 0 and LastTimeStamp -1 are set, JumpToTimeSyncronCustom runs once on
            /// the AVI stream with the given percentage.
            /// </summary>
            public bool Jump(string avi, float percentage)
            {
                runToTime = 0;
                // No other source has set a sync target.
                timingHelper.LastTimeStamp = -1;
                using (FileStream fs = File.OpenRead(avi))
                {
                    return JumpToTimeSyncronCustom(fs, percentage, false);
                }
            }

            /// <summary>
            /// One PlayBackwardCustom step on a fresh stream of the AVI.
            /// </summary>
            public bool Back(string avi)
            {
                using (FileStream fs = File.OpenRead(avi))
                {
                    return PlayBackwardCustom(fs);
                }
            }
        }

        /// <summary>
        /// Sets the headless flags before the module is created and registers it for Dispose.
        /// </summary>
        T Add<T>(Func<T> create) where T : IDisposable
        {
            // The recorder's device-list worker runs until Dispose: it must not count as pending
            // work of the test's synchronization context.
            SynchronizationContext.SetSynchronizationContext(null);
            Program.IsHeadless = true;
            ErrorManager.IsHeadless = true;
            T module = create();
            modules.Add(module);
            return module;
        }

        /// <summary>
        /// Polls at most 60 times, 50 ms apart, about 3 s. Unlike Umrr2.Until it asserts nothing,
        /// so a state never reached shows up in the assertions after it.
        /// </summary>
        static void Until(Func<bool> condition)
        {
            for (int i = 0; i < 60 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            foreach (IDisposable module in modules)
            {
                module.Dispose();
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void Recording_WritesOneSamplePerNewFrameBetweenHeaderAndFooter()
        {
            var sink = Add(() => new VideoFileSinkModule(new DxVideoOverlay()));
            sink.Settings = new VideoFileSinkSettings { RecorderActivated = true };
            var camera = new Camera();
            sink.VideoRecordingHandler = camera;
            sink.FileName = Path.Combine(dir, "rec.avi");
            // The recorder starts the camera through the main window, as in the program.
            Assert.NotNull(MainForm.Instance);

            sink.StartRecord();
            Until(() => sink.RecordState == RecordStates.RecordLoop);
            // Each frame count is held for 60 ms while the record loop runs.
            foreach (int frames in new[] { 1, 2, 2, 4 })
            {
                camera.Frames = frames;
                Thread.Sleep(60);
            }
            sink.StopRecordCustom();
            Until(() => sink.RecordState == RecordStates.Closed);

            // The recorder writes its index beside the AVI as rec.vid.
            VideoFiles.Vid vid = VideoFiles.ReadVid(Path.Combine(dir, "rec.vid"));
            // Frame count 2 is seen on many loop passes but written once; 3 was never counted.
            Assert.Equal(new long[] { 1, 2, 4 }, vid.Ids);
            // Start is at most the first clock, the clocks rise strictly, and the last is at most
            // the footer clock.
            Assert.True(vid.Start <= vid.Clocks[0] && vid.Clocks[0] < vid.Clocks[1] && vid.Clocks[1] < vid.Clocks[2] && vid.Clocks[2] <= vid.FooterClock);
            // The footer repeats the header's frequency.
            Assert.Equal(vid.Frequency, vid.FooterFrequency);
        }

        [Fact]
        public void Offset_BuildsTheIndexFromTheSeiTimeStampsAndShiftsOnlyTheStartOfTheVidx()
        {
            string avi = Path.Combine(dir, "clip.avi");
            // Three frames with SEI stamps 40 ms apart at 1 MHz.
            VideoFiles.WriteAvi(avi, "H264", 7000000, 7040000, 7080000);
            var source = Add(() => new VideoFileSourceModule(false));
            source.Settings = new VideoFileSourceSettings { FileName = avi };

            // The call leaves both clip.vid and clip.vidx beside the AVI.
            source.SetVidOffset(-20);

            VideoFiles.Vid vid = VideoFiles.ReadVid(Path.Combine(dir, "clip.vid"));
            Assert.Equal(new long[] { 7000000, 1000000 }, new[] { vid.Start, vid.Frequency });
            Assert.Equal(new long[] { 1, 2, 3 }, vid.Ids);
            Assert.Equal(new long[] { 7000000, 7040000, 7080000 }, vid.Clocks);
            Assert.Equal(7080000, vid.FooterClock);
            // -20 ms at 1 MHz moves the start clock of the .vidx copy by 20000; the frames stay.
            VideoFiles.Vid vidx = VideoFiles.ReadVid(Path.Combine(dir, "clip.vidx"));
            Assert.Equal(6980000, vidx.Start);
            Assert.Equal(vid.Clocks, vidx.Clocks);
            // GetVidOffset reports 20 after a shift of -20, the opposite sign of the argument.
            Assert.Equal(20, source.GetVidOffset());

            // A second shift adds to the first; offset 0 drops the .vidx and goes back to the .vid.
            source.SetVidOffset(-30);
            // 7000000 - (20000 + 30000) = 6950000.
            Assert.Equal(6950000, VideoFiles.ReadVid(Path.Combine(dir, "clip.vidx")).Start);
            source.SetVidOffset(0);
            Assert.False(File.Exists(Path.Combine(dir, "clip.vidx")));
            Assert.Equal(0, source.GetVidOffset());
        }

        [Fact]
        public void DrxAndSyncSidecar_MapEachFrameToTheClockOfTheNextPortChunk()
        {
            string avi = Path.Combine(dir, "clip.avi");
            // Four frames without SEI stamps, so their times come only from the sidecar and the
            // DRX file.
            VideoFiles.WriteAvi(avi, "H264", null, null, null, null);
            // Video frames 250 ms after each whole second; DRX chunks on the whole seconds.
            File.WriteAllText(avi + ".sync", "[" + string.Join(",", Enumerable.Range(0, 4).Select(j =>
                "{\"frame\":" + j + ",\"ntp_unix_ts\":" + (1000250000L + j * 1000000L) + "}")) + "]");
            string drx = Path.Combine(dir, "can.drx");
            // Chunk k carries the pair (1000000000 + k·1000000, 5000000 + k·1000000).
            VideoFiles.WriteDrx(drx, Enumerable.Range(0, 5).Select(k => ((1000L + k) * 1000000L, 5000000L + k * 1000000L)).ToArray());

            Assert.True(DrxVidFileHelper.CreateVidFromDrxAvi(drx, avi, Path.Combine(dir, "clip.can.vidx")));

            VideoFiles.Vid vid = VideoFiles.ReadVid(Path.Combine(dir, "clip.can.vidx"));
            // The index starts 250 ms behind the first chunk's clock; the first frame sits there
            // and the others follow the chunk clocks 1 s apart.
            Assert.Equal(new long[] { 5250000, 1000000 }, new[] { vid.Start, vid.Frequency });
            // Frame j's sidecar stamp, 1000250000 + j·1000000, is 250000 past chunk j's first
            // value; its clock, 5250000 + j·1000000, is chunk j's second value plus the same
            // 250000.
            Assert.Equal(new long[] { 5250000, 6250000, 7250000, 8250000 }, vid.Clocks);
        }

        [Fact]
        public void RunTo_PastTheLastRecordEndsTheTickWhenTheReplayExits()
        {
            string avi = Path.Combine(dir, "run.avi");
            VideoFiles.WriteAvi(avi, "H264", 7000000, 7040000, 7080000);
            var source = Add(() => new RunToSource());
            source.Settings = new VideoFileSourceSettings { FileName = avi };
            source.SetVidOffset(0);
            // The index is open on its first record; the player knows the AVI's 3 frames in 0.12 s.
            typeof(VideoFileSourceModule).GetField("firstFrame", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(source, false);
            object player = typeof(VideoFileSourceModule).GetField("dxPlay", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(source);
            // 0.12 s for 3 frames is the 40 ms spacing of the SEI stamps.
            player.GetType().GetProperty("Duration").SetValue(player, 0.12);
            player.GetType().GetProperty("NrFramesInAVI").SetValue(player, 3L);
            source.ReplayState = ReplayStates.Exit;

            bool ticked = false;
            // runTo 10000 lies far past the last record at 80 ms. The tick runs on a background
            // thread so that a hang cannot keep the test process alive.
            var tick = new Thread(() => ticked = source.Tick(avi, 10000)) { IsBackground = true };
            tick.Start();
            // ended is true only if the tick returned within 2 s while the state was still Exit.
            bool ended = tick.Join(2000);
            // A tick still running ends once the replay is back in play.
            source.ReplayState = ReplayStates.PlayForward;
            tick.Join();

            Assert.True(ended);
            Assert.True(ticked);
        }

        [Fact]
        public void Jump_WithoutASyncTargetLeavesTheIndexOnThePlayersFrame()
        {
            string avi = Path.Combine(dir, "jump.avi");
            // Twelve frames stamped 40 ms apart from 7000000.
            VideoFiles.WriteAvi(avi, "H264", Enumerable.Range(0, 12).Select(i => (long?)(7000000 + i * 40000)).ToArray());
            var source = Add(() => new RunToSource());
            source.Settings = new VideoFileSourceSettings { FileName = avi };
            source.SetVidOffset(0);
            typeof(VideoFileSourceModule).GetField("firstFrame", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(source, false);
            object player = typeof(VideoFileSourceModule).GetField("dxPlay", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(source);
            // 0.48 s is 12 × 40 ms.
            player.GetType().GetProperty("Duration").SetValue(player, 0.48);
            player.GetType().GetProperty("NrFramesInAVI").SetValue(player, 12L);
            // The index is read up to frame 8 (280 ms) and the player stands on frame 8.
            for (int i = 0; i < 8; i++)
            {
                // Each of the 8 ticks with runTo 0 must succeed.
                Assert.True(source.Tick(avi, 0));
            }
            player.GetType().GetProperty("CurrentPosition").SetValue(player, 0.33);

            // 68.75 % of the 0.48 s duration is 0.33 s, the position the player already stands on.
            Assert.True(source.Jump(avi, 68.75f));

            // FileCurrentTime stays at frame 8's 280 ms: (8 − 1) × 40.
            Assert.Equal(280, source.FileCurrentTime);
        }

        [Fact]
        public void StepBack_AfterAResetReadsTheFirstRecordNotTheHeader()
        {
            string avi = Path.Combine(dir, "back.avi");
            VideoFiles.WriteAvi(avi, "H264", 7000000, 7040000, 7080000);
            var source = Add(() => new RunToSource());
            source.Settings = new VideoFileSourceSettings { FileName = avi };
            // The index is reset and reopened; the replay stands 80 ms into the file.
            source.SetVidOffset(0);
            // 80 ms is the third frame's offset from 7000000.
            source.FileCurrentTime = 80;

            Assert.True(source.Back(avi));

            // 0 ms is the first record's time relative to the start clock.
            Assert.Equal(0, source.FileCurrentTime);
        }

        [Fact]
        public void PlayerAndRecorderSettings_SurviveADesktopSaveAndLoad()
        {
            // The three replay flags are set on VideoSettings and read back from
            // VideoSourceSettings after the round trip; the recorder is switched off in the sink
            // settings.
            var video = new VideoSettings { PlayNTSCasPAL = true, FixLostFrames = true, SyncWithStream = true };
            video.VideoSinkSettings.RecorderActivated = false;

            var loaded = new VideoSettings(DesktopRoundTrip.SaveAndLoad(video));

            Assert.True(loaded.VideoSourceSettings.PlayNTSCasPAL);
            Assert.True(loaded.VideoSourceSettings.FixLostFrames);
            Assert.True(loaded.VideoSourceSettings.SyncWithStream);
            Assert.False(loaded.VideoSinkSettings.RecorderActivated);
            // Both settings objects are released once the checks are done.
            video.disposeSettings();
            loaded.disposeSettings();
        }

        [Fact]
        public void OverlaySettings_SurviveTheXmlExport()
        {
            var helper = new VideoOverlayHelper { FieldOfView = 33.5f, RenderLanes = true, ObjectZPosOffset = 1.25f };
            helper.CameraLocation = new Microsoft.DirectX.Vector3(1, 2, 3);
            var export = new OverlaySettingsForXMLExport(helper);
            var xml = new MemoryStream();
            // The export object's own XMLSerializer writes to memory, and the stream is rewound
            // for the read.
            export.XMLSerializer.Serialize(xml, export);
            xml.Position = 0;

            // A fresh export object's serializer reads it back.
            var loaded = (OverlaySettingsForXMLExport)new OverlaySettingsForXMLExport().XMLSerializer.Deserialize(xml);

            Assert.Equal(33.5f, loaded.VideoOverlayHelper.FieldOfView);
            Assert.True(loaded.VideoOverlayHelper.RenderLanes);
            Assert.Equal(1.25f, loaded.VideoOverlayHelper.ObjectZPosOffset);
            Assert.Equal(new Microsoft.DirectX.Vector3(1, 2, 3), loaded.VideoOverlayHelper.CameraLocation);
            // The time stamp taken at export survives as well.
            Assert.Equal(export.DateTimeTicks, loaded.DateTimeTicks);
        }

        [Fact]
        public void SeiIndex_PutsUnstampedAndBackwardFramesOnTheLastClock()
        {
            string avi = Path.Combine(dir, "gaps.avi");
            // Six frames with the stamps none, 3000, 3040, 3020 (going back), none and 3120.
            VideoFiles.WriteAvi(avi, "H264", null, 3000, 3040, 3020, null, 3120);

            Assert.True(VidFileHelper.CreateVidFromAvi(avi, Path.Combine(dir, "gaps.vid")));

            VideoFiles.Vid vid = VideoFiles.ReadVid(Path.Combine(dir, "gaps.vid"));
            Assert.Equal(3000, vid.Start);
            Assert.Equal(new long[] { 1, 2, 3, 4, 5, 6 }, vid.Ids);
            // Frame 1 has no stamp and gets the start 3000. Frame 4's 3020 is below 3040 and frame
            // 5 has none, so both take 3040; the IDs count all six frames.
            Assert.Equal(new long[] { 3000, 3000, 3040, 3040, 3040, 3120 }, vid.Clocks);
        }

        [Fact]
        public void SeiIndex_IsOnlyBuiltFromH264OrH265AviFiles()
        {
            string mjpg = Path.Combine(dir, "cam.avi");
            VideoFiles.WriteAvi(mjpg, "MJPG", 1000, 2000);
            string notRiff = Path.Combine(dir, "text.avi");
            File.WriteAllText(notRiff, "no video in here");

            Assert.False(VidFileHelper.CreateVidFromAvi(mjpg, Path.Combine(dir, "cam.vid")));
            Assert.False(VidFileHelper.CreateVidFromAvi(notRiff, Path.Combine(dir, "text.vid")));
            // The refused MJPG file leaves no index behind.
            Assert.False(File.Exists(Path.Combine(dir, "cam.vid")));
        }

        [Fact]
        public void SyncSidecar_ReplacesTheAviTimesAndDropsIncompleteEntries()
        {
            string avi = Path.Combine(dir, "side.avi");
            // The AVI's own stamps 1, 2 and 3 are meant to be replaced by the sidecar's.
            VideoFiles.WriteAvi(avi, "H264", 1, 2, 3);
            File.WriteAllText(avi + ".sync", "[{\"frame\":0,\"ntp_unix_ts\":1000},{\"frame\":1},{\"frame\":2,\"ntp_unix_ts\":4000}]");

            Assert.True(DrxVidFileHelper.CreateTSFromAvi(avi, out long frequency, out long duration, out List<long> ts));

            // Frame 1's entry has no ntp_unix_ts and is dropped, leaving the sidecar's 1000 and
            // 4000.
            Assert.Equal(new long[] { 1000, 4000 }, ts);
            // The duration checked next is (4000 − 1000) / 2 = 1500.
            Assert.Equal(1000000, frequency);
            // The span is divided by the number of samples, not by the gaps between them.
            Assert.Equal(1500, duration);
        }

        [Fact]
        public void Index_WithoutTimeStampsIsRefused_WithoutFramesHoldsHeaderAndFooter()
        {
            string vid = Path.Combine(dir, "none.vid");

            // An empty list of time stamps is refused.
            Assert.False(VidFileHelper.CreateValidVidFile(vid, 100, 1000, new List<long>()));
            // The other overload with clock 100 writes a file that holds only header and footer.
            Assert.True(VidFileHelper.CreateValidVidFile(vid, 100, 1000, 0, 400000));
            VideoFiles.Vid empty = VideoFiles.ReadVid(vid);
            Assert.Empty(empty.Ids);
            Assert.Equal(100, empty.FooterClock);
            // SetOffset on an index that does not exist returns false.
            Assert.False(VidFileHelper.SetOffset(Path.Combine(dir, "missing.vid"), 20));
        }
    }
}
