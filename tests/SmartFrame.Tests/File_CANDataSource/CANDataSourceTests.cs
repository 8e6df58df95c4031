/*
 * Replays recordings through File_CANDataSource and checks what leaves its two output pins. Data
 * items on pin 0 land in played together with the stopwatch time they arrived. Other Data syncs on
 * that pin give fileTimes, and commands on pin 1 are collected in commands. Recordings come either
 * from a File_CANDataSink writing DRX or from WriteDr2, which writes a .dr2 file byte by byte. The
 * tests run a replay, read file infos, call the private one-step-back method, or answer a device
 * request for auto-routing, and every module created is disposed after its test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.File;
using SmartFrame.Basic;
using SmartFrame.Tests.File_CANDataSink;
using SmartFrame.Tests.File_RawDataSink;
using Xunit;
using Sink = SmartFrame.Modules.File.CANDataSink.File_CANDataSink;
using Source = SmartFrame.Modules.File.CANDataSource.File_CANDataSource;

namespace SmartFrame.Tests.File_CANDataSource
{
    /// <summary>
    /// File_CANDataSource replaying .dr2 and .drx recordings into CAN, CAN FD and port data.
    /// </summary>
    [Collection("App")]
    public class CANDataSourceTests : IDisposable
    {
        readonly List<SmartFrameModule> modules = new List<SmartFrameModule>();
        readonly List<SFDataItem> played = new List<SFDataItem>();
        readonly List<long> fileTimes = new List<long>();
        readonly List<SFCommand> commands = new List<SFCommand>();
        /// <summary>
        /// Started just before a replay, so playedAt holds milliseconds since the start of that
        /// replay.
        /// </summary>
        readonly Stopwatch clock = new Stopwatch();
        readonly List<long> playedAt = new List<long>();

        public CANDataSourceTests()
        {
            // The test thread's synchronization context is cleared before any module is created.
            SynchronizationContext.SetSynchronizationContext(null);
        }

        public void Dispose()
        {
            modules.ForEach(m => m.Dispose());
        }

        /// <summary>
        /// The file may be null for tests that pass files to GetFileInfo or OpenChoosenFiles later.
        /// </summary>
        Source NewSource(string file, CANDataSourceSettings settings = null)
        {
            settings = settings ?? new CANDataSourceSettings();
            settings.FileName = file;
            Source source = Umrr2.Create<Source>(settings);
            modules.Add(source);
            ((DataSource)source.DataInterfaces[0]).NewDataEvent += (s, e) =>
            {
                if (e.NewData is SFDataItem item)
                {
                    played.Add(item);
                    playedAt.Add(clock.ElapsedMilliseconds);
                }
                else if (e.SyncType == SyncType.Data)
                {
                    // Non-item Data syncs carry a file time, read as a long.
                    fileTimes.Add(Convert.ToInt64(e.NewData));
                }
            };
            ((DataSource)source.DataInterfaces[1]).NewDataEvent += (s, e) =>
            {
                // The file name goes out on this pin as well.
                if (e.NewData is SFCommand command)
                {
                    commands.Add(command);
                }
            };
            return source;
        }

        /// <summary>
        /// Layout: frequency, then start time as 8-byte values, then one record per host time. Each
        /// record carries channel i+1, identifier 0x100+i, eight data bytes starting with i, and
        /// finally the host time.
        /// </summary>
        internal static string WriteDr2(long frequency, long start, params long[] hostTimes)
        {
            string file = Umrr2.TempFile("hand.dr2");
            using (BinaryWriter w = new BinaryWriter(File.Create(file)))
            {
                w.Write(frequency);
                w.Write(start);
                for (int i = 0; i < hostTimes.Length; i++)
                {
                    w.Write(1);
                    w.Write(0u);
                    // Channels are numbered 1, 2, 3 and so on, in record order.
                    w.Write(i + 1);
                    w.Write((uint)(0x100 + i));
                    w.Write(1);
                    w.Write(new byte[] { (byte)i, 0, 0, 0, 0, 0, 0, 0 });
                    w.Write(0);
                    w.Write(hostTimes[i]);
                }
            }
            return file;
        }

        [Fact]
        public void Replay_GivesBackTheRecordedCanCanFdAndPortDataInTheirTime()
        {
            string file = Umrr2.TempFile("rec.drx");
            Sink sink = Umrr2.Create<Sink>(new CANDataSinkSettings { NextRecordFileName = file, RecordingFileFormat = CANDataSinkSettings.FileFormat.DRX });
            modules.Add(sink);
            SFCommand sync = new SFCommand(SFCommandSwitch.SendDAQData);
            // The sink gets file infos with frequency 1000000 and start 0 on pin 2 before anything
            // is recorded.
            sync.Parameters.AddRange(new object[] { SyncCommand.FileInfos, "asc", 1000000L, 0L });
            ((DataSink)sink.DataInterfaces[2]).OnNewDataEvent(null, new DataEventArgs(sync));
            byte[] fd = Enumerable.Range(0, 16).Select(i => (byte)i).ToArray();
            CanFiles.Record(sink, new SFDataItem[]
            {
                CanFiles.Frame<CANData>(1, 0x123, 500000, 1, 2, 3),
                CanFiles.Frame<CANFDData>(2, 0x124, 750000, fd),
                CanFiles.Port(1, 85, 1250000, 4, 5),
            });

            Source source = NewSource(file);
            clock.Start();
            source.StartReplay();
            Umrr2.Until(() => played.Count >= 3 && source.ReplayState == ReplayStates.Stopped);

            Assert.Equal(new[] { typeof(CANData), typeof(CANFDData), typeof(PortDataItem) }, played.Select(i => i.GetType()));
            Assert.Equal(new[] { 1, 2, 1 }, played.Select(i => i.CAN));
            Assert.Equal(new uint[] { 0x123, 0x124 }, played.Take(2).Select(i => i.Ident));
            Assert.Equal(85u, played[2].PortID);
            Assert.Equal(fd, played[1].Data.Take(played[1].DataLength));
            // Host times come back as recorded.
            Assert.Equal(new long[] { 500000, 750000, 1250000 }, played.Select(i => i.HostTime));
            // File times in microseconds since the first frame; the last frame comes no sooner
            // than its time after the start.
            Assert.Equal(new long[] { 0, 250000, 750000 }, fileTimes.Take(3));
            // 750000 µs is 750 ms after the replay start; 3000 ms leaves room for a slow machine.
            Assert.InRange(playedAt[2], 750, 3000);
            SFCommand infos = commands.First(c => c.Parameters.Count == 4);
            // The start reported on replay is the first frame's time, 500000, not the 0 the sink
            // was given; the name is the replayed file.
            Assert.Equal(new object[] { SyncCommand.FileInfos, file, 1000000L, 500000L }, infos.Parameters);
        }

        [Fact]
        public void FileInfo_BeginsAtAFirstFrameLaterThanTheHeaderAndRejectsBadFiles()
        {
            // Frames run from 1500000 to 4000000 at 1 MHz: (4000000-1500000)/1000000 = 2.5 s =
            // 2500 ms. Measuring from the header start 1000000 would give 3000.
            string file = WriteDr2(1000000, 1000000, 1500000, 2000000, 4000000);
            Source source = NewSource(null);
            Assert.True(source.GetFileInfo(file));
            Assert.Equal(2500, source.FileLengthTime);

            // A zero frequency is refused.
            string noFrequency = WriteDr2(0, 0, 1);
            string noFrame = Umrr2.TempFile("empty.dr2");
            // A 16-byte header followed only by zero bytes.
            File.WriteAllBytes(noFrame, new byte[16 + 39]);
            string newerDrx = Umrr2.TempFile("newer.drx");
            byte[] descriptor = new byte[FileDescriptor.SizeOf];
            BitConverter.GetBytes(0x20585244u).CopyTo(descriptor, 0);
            descriptor[4] = 1;
            descriptor[5] = 1;
            File.WriteAllBytes(newerDrx, descriptor);
            Assert.False(source.GetFileInfo(noFrequency));
            Assert.False(source.GetFileInfo(noFrame));
            Assert.False(source.GetFileInfo(newerDrx));
        }

        [Fact]
        public void AStepBackPlaysThePreviousMessageOnce()
        {
            string file = WriteDr2(1000000, 0, 10, 20, 30);
            Source source = NewSource(null);
            Assert.True(source.GetFileInfo(file));
            using (FileStream fs = File.OpenRead(file))
            {
                // Starting at the end of the file, one step back plays only the second of the
                // three frames, 0x101, not the last frame 0x102.
                fs.Position = fs.Length;
                // The method is not public, so it is called through reflection with the open
                // stream.
                Assert.True((bool)typeof(Source).GetMethod("PlayBackwardCustom", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(source, new object[] { fs }));
            }

            Assert.Equal(new uint[] { 0x101 }, played.Select(i => i.Ident));
        }

        /// <summary>
        /// A device that only differs by its bus number; everything else is fixed.
        /// </summary>
        class Bus : IDevice
        {
            public Bus(int busNr) { BusNr = busNr; }
            public string Name => "Bus" + BusNr;
            public int Key => BusNr;
            public int DeviceID => 0;
            public int BusNr { get; }
            public int CoProcessorID => 0;
            public UnitType UnitType => UnitType.Mars;
            public CommunicationType CommunicationType => default(CommunicationType);
            public bool IsCoProcessorPossible => false;
            public bool isTMIBSensor => false;
        }

        [Fact]
        public void AutoRouting_PutsTheRecordedChannelsOnTheFreeBusesAndKeepsTheRestWhenNoneIsLeft()
        {
            string file = WriteDr2(1000000, 0, 10, 20, 30, 40);
            Source source = NewSource(null, new CANDataSourceSettings { AutoRouter = AutoRouteMode.On });
            ((DataSource)source.DataInterfaces[1]).NewDataEvent += (s, e) =>
            {
                if (e.NewData is SFCommand request && request.Command == SFCommandSwitch.RequestDevices)
                {
                    // Answers the module's device request in place: success, with buses 1 and 7.
                    request.Results = new List<object> { true, new List<IDevice> { new Bus(1), new Bus(7) } };
                }
            };
            // The recorded channels are 1, 2, 3 and 4: channel 1 keeps its bus, 2 takes the free
            // bus 7, 3 and 4 find none and stay.
            Assert.True(source.OpenChoosenFiles(new[] { file }));
            source.RunToEnd();
            Umrr2.Until(() => played.Count >= 4 && source.ReplayState == ReplayStates.Stopped);
            // Recorded channel 1 keeps bus 1 and channel 2 moves to the free bus 7; 3 and 4 keep
            // their channels.
            Assert.Equal(new[] { 1, 7, 3, 4 }, played.Select(i => i.CAN));
        }
    }
}
