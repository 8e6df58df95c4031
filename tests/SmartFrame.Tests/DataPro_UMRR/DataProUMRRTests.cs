/*
 * Drives DataPro_UMRR through its four pins and checks what comes out. Raw detection blocks and
 * CAN frames are pushed from two shared feeds. Subscribers count processing runs (each
 * DataBlockAPI item on pin 1), keep a clone of every CAN output item from pin 3, and collect every
 * log message. Start creates the module through ModuleManager, runs both init calls, then applies
 * the settings and library path before wiring the pins. The tests insert data, wait on the run
 * counter, and compare the CAN output and the processing lines of the log. The run counter is
 * raised with Interlocked and the lists are read and written under locks, because the pin and log
 * handlers update them while the test thread reads them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using SmartFrame.App;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.DataPro;
using SmartFrame.Basic;
using SmartFrame.Modules.DataPro.UMRR;
using Xunit;

namespace SmartFrame.Tests.DataPro_UMRR
{
    /// <summary>
    /// DataPro_UMRR created as the module manager creates it, headless, with the processing library
    /// stand-in (UMRRDataBlock.dll beside the module) named in its DataBlockDLL setting. Raw blocks
    /// and CAN frames go in through its pins; its CAN output, its detection output and the
    /// library's processing log (written to the log by the module) are read.
    /// </summary>
    [Collection("App")]
    public class DataProUMRRTests : IDisposable
    {
        /// <summary>
        /// The directory of the DataPro_UMRR assembly; module assemblies are loaded from it, and
        /// the library and its temporary copies are looked for there.
        /// </summary>
        static readonly string Folder = Path.GetDirectoryName(typeof(Modules.DataPro.UMRR.DataPro_UMRR).Assembly.Location);
        /// <summary>
        /// The library path each module gets unless a test passes another one to Start.
        /// </summary>
        static readonly string Library = Path.Combine(Folder, "UMRRDataBlock.dll");

        /// <summary>
        /// Every module a test starts, so that Dispose can release all of them when the test ends.
        /// </summary>
        readonly List<Modules.DataPro.UMRR.DataPro_UMRR> modules = new List<Modules.DataPro.UMRR.DataPro_UMRR>();
        /// <summary>
        /// Every started module subscribes its pin 0 to this one feed, so with two modules a single
        /// insert reaches both.
        /// </summary>
        readonly TDataSource<DETECTION_INPUT> blocks = new TDataSource<DETECTION_INPUT>();
        /// <summary>
        /// Shared in the same way, feeding pin 2 of every started module.
        /// </summary>
        readonly TDataSource<SFDataItem> frames = new TDataSource<SFDataItem>();
        /// <summary>
        /// Holds a clone of each item that comes out of pin 3, from any started module.
        /// </summary>
        readonly List<SFDataItem> canOut = new List<SFDataItem>();
        /// <summary>
        /// Guarded by a lock because the log handler adds to it while the test reads it.
        /// </summary>
        readonly List<string> log = new List<string>();
        /// <summary>
        /// Counts DataBlockAPI items on pin 1 across all started modules: one per processing run.
        /// </summary>
        int runs;

        public DataProUMRRTests()
        {
            // Both headless flags are set before any module assembly is loaded or module created.
            Program.IsHeadless = true;
            ErrorManager.IsHeadless = true;
            LogManager.Instance.NewLogEntry += OnLog;
            // The module assemblies are loaded from Folder before any test calls CreateModule.
            ModuleManager.Instance.LoadModuleAssemblies(Folder);
        }

        public void Dispose()
        {
            // LogManager.Instance outlives this test instance, so the handler is removed;
            // otherwise later tests would keep adding to this list.
            LogManager.Instance.NewLogEntry -= OnLog;
            modules.ForEach(m => m.Dispose());
        }

        void OnLog(object sender, ILogEntry entry)
        {
            lock (log) log.Add(entry.Message);
        }

        /// <summary>
        /// Steps run in this order: create, record for disposal, init the prerequisites, init, then
        /// change the settings. DataBlockDLL is set after setup, so a test's setup cannot replace
        /// the library path. Pin indexes are 0 raw blocks in, 1 processing output, 2 CAN in and 3
        /// CAN out.
        /// </summary>
        Modules.DataPro.UMRR.DataPro_UMRR Start(Action<UMRRSettings> setup, string library = null)
        {
            var module = (Modules.DataPro.UMRR.DataPro_UMRR)ModuleManager.Instance.CreateModule(new UMRRSettings());
            // Added before initialisation, so the module is disposed even if a later step throws.
            modules.Add(module);
            module.InitModulePrerequisite();
            module.InitModule();
            UMRRSettings settings = (UMRRSettings)module.Settings;
            // Cleared before the path is set; the path given here is always the absolute one built
            // from Folder or passed in.
            settings.RelativeDLLPath = false;
            setup(settings);
            // A null library means the default UMRRDataBlock.dll beside the module.
            settings.DataBlockDLL = library ?? Library;
            blocks.NewDataEvent += ((DataSink)module.DataInterfaces[0]).OnNewDataEvent;
            ((DataSource)module.DataInterfaces[1]).NewDataEvent += (s, e) => { if (e.NewData is DataBlockAPI) Interlocked.Increment(ref runs); };
            frames.NewDataEvent += ((DataSink)module.DataInterfaces[2]).OnNewDataEvent;
            ((DataSource)module.DataInterfaces[3]).NewDataEvent += (s, e) => { lock (canOut) canOut.Add((SFDataItem)((SFDataItem)e.NewData).Clone()); };
            return module;
        }

        /// <summary>
        /// CAN-only processing, triggered by the given trigger (added to the module's trigger list).
        /// </summary>
        Modules.DataPro.UMRR.DataPro_UMRR StartCAN(CANTriggerSettings trigger, bool sendSync = false)
        {
            // Switches the module to CAN-triggered processing, optionally with a sync frame before
            // each run.
            return Start(s =>
            {
                s.ProcessTriggerMode = UMRRSettings.ProcessTriggerModes.CANData;
                s.SendSyncBeforeProcessing = sendSync;
                s.CANTriggerSettingsList.CANTriggerSettingsList.Add(trigger);
                // Selects the trigger by its name, so the name must be the one of the trigger just
                // added to the list.
                s.CANTriggerSettings = trigger.TriggerSettingsName;
            });
        }

        /// <summary>
        /// With HostTimeFreq 1000, hostTime counts milliseconds, and FileTime is whole seconds: a
        /// host time of 3000 gives FileTime 3. Only the given bytes are copied; the rest of
        /// frame.Data stays as created.
        /// </summary>
        static CANData Frame(int bus, uint ident, long hostTime, params byte[] data)
        {
            CANData frame = new CANData { DataLength = data.Length, CAN = bus, Ident = ident, HostTime = hostTime, HostTimeFreq = 1000, FileTime = (int)hostTime / 1000 };
            Array.Copy(data, frame.Data, data.Length);
            return frame;
        }

        void WaitForRuns(int count)
        {
            // Polls every 20 ms for at most 150 rounds (3 s) until the count is reached. The extra
            // 100 ms afterwards lets any unexpected further run arrive, so the equality check
            // catches it.
            for (int i = 0; i < 150 && runs < count; i++)
            {
                Thread.Sleep(20);
            }
            Thread.Sleep(100);
            Assert.Equal(count, runs);
        }

        List<SFDataItem> Out()
        {
            // Returns a snapshot copy, so callers can enumerate it while output keeps coming in.
            lock (canOut) return canOut.ToList();
        }

        List<string> Log(string start)
        {
            // Keeps messages that contain start and cuts each one to begin at it, dropping any
            // prefix the log adds.
            lock (log) return log.Where(l => l.Contains(start)).Select(l => l.Substring(l.IndexOf(start))).ToList();
        }

        /// <summary>
        /// The library's processing log as the module writes it ("mm:ss.fff, " and the text).
        /// </summary>
        List<string> Processing()
        {
            // Keeps only lines that open with a time such as "01:02.345, " followed by "block " or
            // "cycle ". Substring(11) removes that 11-character prefix.
            lock (log) return log.Where(l => Regex.IsMatch(l, @"^\d\d:\d\d\.\d\d\d, (block|cycle) ")).Select(l => l.Substring(11)).ToList();
        }

        /// <summary>
        /// For example, bus 1, identifier 0x100 and host time 3000 give "1:100@3000".
        /// </summary>
        static string Show(SFDataItem f) => f.CAN + ":" + f.Ident.ToString("X") + "@" + f.HostTime;

        [Fact]
        public void CANFramesAreBufferedUntilTheTriggerFrameAndComeOutOfTheLibraryWithTheTriggerTime()
        {
            // A trigger on identifier 0x400 with no mode bits: any 0x400 frame triggers.
            StartCAN(new CANTriggerSettings("T", "0x400"));

            frames.InsertData(Frame(1, 0x100, 1000, 1));
            frames.InsertData(Frame(2, 0x101, 2000, 2));
            // Frames before the first trigger frame are only buffered; no run starts.
            Assert.Equal(0, runs);
            frames.InsertData(Frame(1, 0x400, 3000));
            WaitForRuns(1);
            frames.InsertData(Frame(1, 0x102, 4000));
            frames.InsertData(Frame(1, 0x400, 5000));
            WaitForRuns(2);

            // Each run hands the frames before its trigger to the library (the trigger frame opens
            // the next run); what comes out carries the trigger's host and file time and the
            // frequency of the run's first frame.
            Assert.Equal(new[] { "1:100@3000", "2:101@3000", "1:400@5000", "1:102@5000" }, Out().Select(Show));
            // The trigger host times 3000 and 5000, divided by 1000 in Frame, give file times 3
            // and 5.
            Assert.Equal(new[] { 3, 3, 5, 5 }, Out().Select(f => f.FileTime));
            Assert.All(Out(), f => Assert.Equal(1000, f.HostTimeFreq));
            // The payload bytes 1 and 2 of the first two frames pass through the library
            // unchanged.
            Assert.Equal(new[] { 1, 2 }, Out().Select(f => (int)f.Data[0]).Take(2));
            // CAN triggering shows as trigger mode 1. Run 1 gets 0x100 and 0x101, and run 2 gets
            // the earlier trigger 0x400 and 0x102: two bus messages each.
            Assert.Equal(new[] { "cycle 1, trigger mode 1: 0 block(s), 2 bus message(s), no processing", "cycle 2, trigger mode 1: 0 block(s), 2 bus message(s), no processing" }, Processing());
        }

        [Fact]
        public void OnlyAFrameOfTheTriggerChannelIdentifierAndModeBitsTriggers()
        {
            // Bits 12 to 19 (byte 1 bit 4 to byte 2 bit 3) must hold 0xBC, on channel 2.
            StartCAN(new CANTriggerSettings("M", "0x500", 0xBC, 4, 3, 1, 2) { CANChannelNr = 2 });

            frames.InsertData(Frame(1, 0x500, 1000, 0, 0xC0, 0x0B));    // other channel
            frames.InsertData(Frame(2, 0x501, 2000, 0, 0xC0, 0x0B));    // other identifier
            frames.InsertData(Frame(2, 0x500, 3000, 0, 0xD0, 0x0B));    // other mode value
            frames.InsertData(Frame(2, 0x500, 4000, 0, 0xC0));          // mode field beyond the data
            // Gives any wrongly triggered run time to show up before zero runs is asserted.
            Thread.Sleep(200);
            Assert.Equal(0, runs);
            // The high nibble C of byte 1 and the low nibble B of byte 2 give 0xBC; byte 0 and the
            // nibbles 0xF and 0xA are ignored.
            frames.InsertData(Frame(2, 0x500, 5000, 0x0F, 0xCF, 0xAB)); // bits around the field do not count
            WaitForRuns(1);

            // None of the four earlier frames triggered, so all are buffered, including the one on
            // channel 1. They come out stamped with the trigger time 5000.
            Assert.Equal(new[] { "1:500@5000", "2:501@5000", "2:500@5000", "2:500@5000" }, Out().Select(Show));
        }

        [Fact]
        public void TrackingParametersGoToTheLibraryAsFrames1010OnBus555WithTheNextRun()
        {
            var module = StartCAN(new CANTriggerSettings("T", "0x400"));

            // 0x12345678 is 305419896 in decimal, the value the log line below reports.
            Assert.True(module.ReceiveCommand(new TrackingCommand { Number = 12, Action = 3, Value = 0x12345678 }));
            Assert.True(module.ReceiveCommand(new TrackingCommand { Number = 7, Action = 1, Value = 2.5f }));
            Assert.True(module.ReceiveCommand(new TrackingCommand { Number = 9, Action = 2, Value = 1.5 }));
            // A command with a null value is refused.
            Assert.False(module.ReceiveCommand(new TrackingCommand { Number = 1, Value = null }));
            // Anything that is not a TrackingCommand is refused.
            Assert.False(module.ReceiveCommand("no tracking command"));
            frames.InsertData(Frame(1, 0x100, 1000));
            frames.InsertData(Frame(1, 0x400, 2000));
            WaitForRuns(1);

            // Commands follow the buffered frames: push, number, value type (0 Int32, 1 Float16
            // SMS), action, then the value little-endian; other value types go as the integer 0.
            List<SFDataItem> output = Out();
            // Identifier 0x3F2 is 1010 in decimal. The three accepted commands follow the single
            // buffered frame, in the order they were received.
            Assert.Equal(new[] { "1:100@2000", "555:3F2@2000", "555:3F2@2000", "555:3F2@2000" }, output.Select(Show));
            // Push 0, number 12, value type 0 (Int32), action 3, then 0x12345678 low byte first.
            Assert.Equal(new byte[] { 0, 12, 0, 3, 0x78, 0x56, 0x34, 0x12 }, output[1].Data.Take(8));
            // 2.5f converted by CalcUtil to its Float16 SMS form, compared byte by byte with the
            // lowest byte first.
            int half = CalcUtil.Float2FloatSMS(2.5f);
            Assert.Equal(new byte[] { 0, 7, 1, 1, (byte)half, (byte)(half >> 8), (byte)(half >> 16), (byte)(half >> 24) }, output[2].Data.Take(8));
            // The double 1.5 is neither an integer nor a float, so it goes as type 0 with value 0.
            Assert.Equal(new byte[] { 0, 9, 0, 2, 0, 0, 0, 0 }, output[3].Data.Take(8));
            Assert.Single(Log("Tracking_Par_OK"), l => l.Contains("Parameter received: 12 with Action 3 to value 305419896"));
        }

        [Fact]
        public void WithSyncBeforeProcessingEachRunStartsWithThe2FFFrameTheLibraryGaveLast()
        {
            StartCAN(new CANTriggerSettings("T", "0x400"), sendSync: true);

            // A 0x2FF frame with the bytes 7, 8 goes in before the first trigger.
            frames.InsertData(Frame(1, 0x2FF, 1000, 7, 8));
            frames.InsertData(Frame(1, 0x400, 2000));
            WaitForRuns(1);
            frames.InsertData(Frame(1, 0x400, 3000));
            WaitForRuns(2);

            // The first run starts with an empty 0x2FF; the 0x2FF the library gives back is kept
            // and opens the next run, both stamped with their run's trigger time.
            List<SFDataItem> output = Out();
            Assert.Equal(new[] { "1:2FF@2000", "1:2FF@3000", "1:400@3000" }, output.Select(Show));
            // The first run's sync frame has zero bytes. The second carries 7, 8 from the 0x2FF
            // fed in before the first trigger, which does not come out in run 1 itself.
            Assert.Equal(new byte[] { 0, 0 }, output[0].Data.Take(2));
            Assert.Equal(new byte[] { 7, 8 }, output[1].Data.Take(2));
        }

        /// <summary>
        /// Raw block: plain sensor block, or module port block (selector 0x80) whose data starts
        /// with the debug port header (frame counter, most significant byte first; frame delay).
        /// </summary>
        static DETECTION_INPUT Block(uint sensorID, long time, uint frame = 0, byte delay = 0)
        {
            // Eight 16-bit words, matching the blocksize of 16 bytes set below.
            DETECTION_INPUT di = new DETECTION_INPUT { u16_datablock = new ushort[8] };
            // Words 0 and 1 hold the frame counter so that, on a little-endian machine, the bytes
            // in memory run from most to least significant. Frame 12 gives the bytes 0, 0, 0, 12,
            // that is, word 1 = 0x0C00.
            di.u16_datablock[0] = (ushort)((frame >> 24) | ((frame >> 16) & 0xFF) << 8);
            di.u16_datablock[1] = (ushort)(((frame >> 8) & 0xFF) | (frame & 0xFF) << 8);
            // The delay lands in byte 5, the high byte of word 2.
            di.u16_datablock[2] = (ushort)(delay << 8);
            di.s_datablock_descriptor.sensorID = sensorID;
            di.s_datablock_descriptor.blocksize = 16;
            di.s_datablock_descriptor.timestamp_frequency = 1000;
            di.s_datablock_descriptor.timestamp_value = time;
            return di;
        }

        [Fact]
        public void RawBlocksOfTheModulesSensorGoToTheLibraryOneRunPerBlockWithTheNewestLabData()
        {
            // With Probe2, sensor 1 is processed and sensor 0 is not, as the processing log below
            // shows.
            Start(s => s.Probe = UMRRSettings.ProbeIDs.Probe2);

            blocks.InsertData(Block(1, 10));
            blocks.InsertData(Block(0, 20));        // other sensor
            blocks.InsertData(Block(0x100, 30));    // laboratory data
            blocks.InsertData(Block(0x100, 40));
            // An empty block of sensor 2 with a timestamp frequency of -1; it leaves no line in
            // the processing log.
            blocks.InsertData(new DETECTION_INPUT { s_datablock_descriptor = new _DATABLOCK_DESCRIPTOR { sensorID = 2, timestamp_frequency = -1 } });
            blocks.InsertData(Block(1, 50));
            // Block 50 releases block 10 together with the newest laboratory block (time 40).
            // Block 60 then releases block 50, again with laboratory block 40, which is still
            // kept.
            WaitForRuns(1);
            blocks.InsertData(Block(1, 60));
            WaitForRuns(2);

            // A block is processed when the next block of the sensor comes in.
            Assert.Equal(new[]
            {
                "block sensor 0x1, 16 bytes, time 10", "block sensor 0x100, 16 bytes, time 40", "cycle 1, trigger mode 0: 2 block(s), 0 bus message(s), no processing",
                "block sensor 0x1, 16 bytes, time 50", "block sensor 0x100, 16 bytes, time 40", "cycle 2, trigger mode 0: 2 block(s), 0 bus message(s), no processing",
            }, Processing());
        }

        [Fact]
        public void ModulePortBlocksAreCollectedPerFrameFromTheMinimalDelayAndProcessedOnceAFrameBeyondTheMaximalDelayComes()
        {
            // Blocks count when their delay is at least 1, and a frame is processed once a frame
            // more than 2 beyond it arrives.
            Start(s => { s.MaxFrameDelay = 2; s.MinFrameDelay = 1; });

            blocks.InsertData(Block(0x80, 1, frame: 10, delay: 0));    // below the minimal delay
            blocks.InsertData(Block(0x80, 2, frame: 12, delay: 2));    // no frame yet: only the minimal delay starts one
            blocks.InsertData(Block(0x81, 3, frame: 11, delay: 1));    // other sensor
            blocks.InsertData(Block(0x80, 4, frame: 11, delay: 1));    // frame 10
            blocks.InsertData(Block(0x80, 5, frame: 12, delay: 2));    // frame 10
            blocks.InsertData(Block(0x80, 6, frame: 13, delay: 2));    // frame 11, within the maximal delay
            Thread.Sleep(200);
            Assert.Equal(0, runs);
            // Each block's frame is its counter minus its delay: 11-1 = 10, 12-2 = 10, 13-2 = 11,
            // 14-1 = 13. Frame 13 is 3 past frame 10, beyond the maximum of 2.
            blocks.InsertData(Block(0x80, 7, frame: 14, delay: 1));    // frame 13: three frames on
            WaitForRuns(1);

            // Only frame 10's two blocks (times 4 and 5) are in the run; the frame 11 block (time
            // 6) is not.
            Assert.Equal(new[] { "block sensor 0x80, 16 bytes, time 4", "block sensor 0x80, 16 bytes, time 5", "cycle 1, trigger mode 0: 2 block(s), 0 bus message(s), no processing" }, Processing());
        }

        [Fact]
        public void TwoModulesNamingTheSameLibraryEachLoadAnOwnCopyThatGoesWithTheModule()
        {
            var first = StartCAN(new CANTriggerSettings("T", "0x400"));
            var second = StartCAN(new CANTriggerSettings("T", "0x400"));
            // Listed right after both modules started and before any data, to capture the copy
            // made at start.
            string[] copies = Directory.GetFiles(Folder, "UMRRDataBlock_temp_*.dll");

            frames.InsertData(Frame(1, 0x100, 1000));
            frames.InsertData(Frame(1, 0x400, 2000));
            WaitForRuns(2);

            // The second module loads a copy of the library file under its own name.
            Assert.Single(copies);
            // Both modules receive the same frames through the shared feeds, so each outputs 0x100
            // once.
            Assert.Equal(new[] { "1:100@2000", "1:100@2000" }, Out().Select(Show));
            Assert.Equal(2, Processing().Count(l => l.StartsWith("cycle 1,")));
            second.Dispose();
            modules.Remove(second);
            // Disposing the module that owns the copy deletes the copy's file.
            Assert.False(File.Exists(copies[0]));
        }

        [Fact]
        public void AMissingLibraryIsReportedAndNothingIsProcessed()
        {
            // Points the module at a library file that does not exist.
            Start(s => s.ProcessTriggerMode = UMRRSettings.ProcessTriggerModes.CANData, Path.Combine(Folder, "NoSuchDataBlock.dll"));

            frames.InsertData(Frame(1, 0x100, 1000));
            frames.InsertData(Frame(1, 0x2FF, 2000));
            Thread.Sleep(300);

            Assert.Equal(0, runs);
            Assert.Empty(Out());
            // The message names the missing file, with the wording the module writes.
            Assert.Contains(Log("Could not load"), l => l.Contains("NoSuchDataBlock.dll") && l.Contains("doesn't exists"));
        }

        [Fact]
        public void AnExtendedTargetListBlockBringsItsTargetsInlineEachAtItsOwnOffset()
        {
            // Size and f_range offset come from the marshalled layout, so the buffer matches what
            // PtrToStructure reads.
            int size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(PC_DET_EXT_TARGET));
            int range = (int)System.Runtime.InteropServices.Marshal.OffsetOf(typeof(PC_DET_EXT_TARGET), "f_range");
            // Room for 800 targets: target 1 gets range 12.5, target 799 gets 40, and target 0
            // stays zero.
            byte[] block = new byte[800 * size];
            BitConverter.GetBytes(12.5f).CopyTo(block, size + range);
            BitConverter.GetBytes(40f).CopyTo(block, 799 * size + range);
            // Pinned so that the address handed to PtrToStructure stays valid; the finally block
            // frees the pin whatever the asserts do.
            var handle = System.Runtime.InteropServices.GCHandle.Alloc(block, System.Runtime.InteropServices.GCHandleType.Pinned);
            try
            {
                var list = System.Runtime.InteropServices.Marshal.PtrToStructure<PC_DET_EXT_TARGET_LIST>(handle.AddrOfPinnedObject());
                Assert.Equal(800, list.as_ext_target.Length);
                Assert.Equal(new[] { 0f, 12.5f, 40f }, new[] { list.as_ext_target[0].f_range, list.as_ext_target[1].f_range, list.as_ext_target[799].f_range });
            }
            finally
            {
                handle.Free();
            }
        }

        [Theory]
        [InlineData(typeof(PC_FSK_ANT_DATA))]
        [InlineData(typeof(PC_FMSK_ANT_DATA))]
        public void TheAntennaIQErrorsAreLabelledAsWhatTheyHold(Type antennaData)
        {
            // Reads the DescriptionAttribute of the named field; a missing attribute makes the
            // cast yield null, and the test fails on .Description.
            string Label(string field) => ((System.ComponentModel.DescriptionAttribute)Attribute.GetCustomAttribute(antennaData.GetField(field), typeof(System.ComponentModel.DescriptionAttribute))).Description;
            Assert.Equal("IQ Amp Error", Label("f_amperror_antenna"));
            // The part after "|" is kept as part of the label.
            Assert.Equal("IQ Phase Error|Deg", Label("f_phaseerror_antenna_deg"));
        }
    }
}
