using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SmartFrame.App;
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.DataPro;
using SmartFrame.Modules.DataPro.UMRR;
using Xunit;

namespace SmartFrame.Tests.DataPro_DataSync
{
    /// <summary>
    /// DataPro_DataSync created from its settings as the module manager creates it, while the
    /// Controller monitors; raw blocks and lab commands go in through its pins, the merged stream
    /// is read at its output pin. Blocks are 50 ms apart (10 MHz time stamps).
    /// </summary>
    [Collection("App")]
    public class DataSyncTests : IDisposable
    {
        readonly TDataSource<DETECTION_INPUT> blocks = new TDataSource<DETECTION_INPUT>();
        readonly TDataSource<SFCommand> commands = new TDataSource<SFCommand>();
        readonly List<DataEventArgs> output = new List<DataEventArgs>();
        readonly List<string> log = new List<string>();
        readonly Modules.DataPro.DataSync.DataPro_DataSync module;

        public DataSyncTests()
        {
            Program.IsHeadless = true;
            ErrorManager.IsHeadless = true;
            LogManager.Instance.NewLogEntry += OnLog;
            ModuleManager.Instance.LoadModuleAssemblies(Path.GetDirectoryName(typeof(Modules.DataPro.DataSync.DataPro_DataSync).Assembly.Location));
            module = (Modules.DataPro.DataSync.DataPro_DataSync)ModuleManager.Instance.CreateModule(new DataSyncSettings());
            module.InitModulePrerequisite();
            module.InitModule();
            blocks.NewDataEvent += ((DataSink)module.DataInterfaces[0]).OnNewDataEvent;
            ((DataSource)module.DataInterfaces[1]).NewDataEvent += (s, e) => { lock (output) output.Add(e); };
            commands.NewDataEvent += ((DataSink)module.DataInterfaces[2]).OnNewDataEvent;
            ControllerCore.Instance.StartMonitoring();
        }

        public void Dispose()
        {
            ControllerCore.Instance.StopReplay();
            ControllerCore.Instance.StopMonitoring();
            LogManager.Instance.NewLogEntry -= OnLog;
            module.Dispose();
        }

        void OnLog(object sender, ILogEntry entry) => log.Add(entry.Message);

        /// <summary>
        /// Sensor block of the given frame; module port blocks (0x80 set) start with the frame
        /// counter, plain blocks with zeros.
        /// </summary>
        static DETECTION_INPUT Block(uint sensorID, long frame, uint size = 12, long frequency = 10000000)
        {
            DETECTION_INPUT di = new DETECTION_INPUT { u16_datablock = new ushort[6] };
            if (BlockDescriptor.IsModulePortSelector(sensorID))
            {
                di.u16_datablock[0] = (ushort)(((frame >> 24) & 0xFF) | (((frame >> 16) & 0xFF) << 8));
                di.u16_datablock[1] = (ushort)(((frame >> 8) & 0xFF) | ((frame & 0xFF) << 8));
            }
            di.s_datablock_descriptor.sensorID = sensorID;
            di.s_datablock_descriptor.blocksize = size;
            di.s_datablock_descriptor.timestamp_frequency = frequency;
            di.s_datablock_descriptor.timestamp_value = frame * 500000;
            return di;
        }

        static string Show(DETECTION_INPUT di)
        {
            _DATABLOCK_DESCRIPTOR d = di.s_datablock_descriptor;
            if (BlockDescriptor.IsStartCycleBlock(d)) return "START " + d.sensorID.ToString("X");
            if (BlockDescriptor.IsEndCycleBlock(d)) return "END";
            if (!BlockDescriptor.IsSensorBlock(d)) return "LAB " + d.sensorID.ToString("X");
            return "S" + (d.sensorID & 0x7F) + "@" + (d.timestamp_value / 500000);
        }

        /// <summary>
        /// Waits until the given number of cycles has come out and returns the output.
        /// </summary>
        List<DETECTION_INPUT> Cycles(int count)
        {
            for (int i = 0; i < 200 && Out().Count(d => Show(d) == "END") < count; i++)
            {
                Thread.Sleep(20);
            }
            return Out();
        }

        List<DETECTION_INPUT> Out()
        {
            lock (output) return output.Select(e => (DETECTION_INPUT)e.NewData).ToList();
        }

        /// <summary>
        /// Data comes from a pool thread, as hardware modules deliver it: the module's worker then
        /// does not run under the test's synchronization context (which waits for it to end).
        /// </summary>
        static void FromPool(Action send) => System.Threading.Tasks.Task.Run(send).Wait();

        void Feed(uint sensorID, int from, int to)
        {
            FromPool(() =>
            {
                for (int f = from; f <= to; f++)
                {
                    blocks.InsertData(Block(sensorID, f));
                }
            });
        }

        void Send(SFCommandSwitch command, params object[] parameters)
        {
            SFCommand c = new SFCommand(command);
            c.Parameters.AddRange(parameters);
            FromPool(() => commands.InsertData(c));
        }

        [Fact]
        public void BlocksOfTwoSensorsComeOutAsCyclesBetweenStartAndEndMarkers()
        {
            // Sensor 1 (plain blocks) and sensor 2 (module port blocks) alternate.
            for (int f = 1; f <= 6; f++)
            {
                Feed(0x01, f, f);
                Feed(0x82, f, f);
            }

            List<DETECTION_INPUT> result = Cycles(4);

            // A cycle goes out once more than six wait behind it: the first holds both sensors'
            // first blocks (the port sensor joined the plain sensor's cycle), the next ones one
            // block each, in the order they came.
            Assert.Equal(new[] { "START 2", "S1@1", "S2@1", "END", "START 2", "S1@2", "END", "START 4", "S2@2", "END", "START 2", "S1@3", "END" }, result.Select(Show).ToArray());
            Assert.Equal(new long[] { 500000, 1000000, 1000000, 1500000 }, result.Where(d => Show(d).StartsWith("START")).Select(d => d.s_datablock_descriptor.timestamp_value).ToArray());
            Assert.All(result.Where(d => Show(d).StartsWith("START") || Show(d) == "END"), d => Assert.Equal(DETECTION_INPUT.MessageReceiveState.DataFinishedSuccess, d.CurrentMessageReceiveState));
        }

        [Fact]
        public void APanTiltReadingIsInsertedAsLabDataThatIsFlaggedInvalidForFiveCyclesAfterAChange()
        {
            Feed(0x01, 1, 8);
            Assert.Equal(3, Cycles(1).Count);
            Send(SFCommandSwitch.PTU, 0, true, "PTU48", 10.5f, -2.25f, 0.5f, 0.25f);
            Feed(0x01, 9, 16);

            List<List<DETECTION_INPUT>> cycles = new List<List<DETECTION_INPUT>>();
            foreach (DETECTION_INPUT di in Cycles(9).Skip(3))
            {
                if (Show(di).StartsWith("START")) cycles.Add(new List<DETECTION_INPUT>());
                cycles.Last().Add(di);
            }

            // The cycle right after the change carries no lab block; the next five carry it with
            // status 0, then it is left out once and comes back valid (status 1) from then on.
            Assert.Equal(new[] { "START 2,S1@2,END", "START 1002,S1@3,LAB 1000,END", "START 1002,S1@4,LAB 1000,END", "START 1002,S1@5,LAB 1000,END",
                "START 1002,S1@6,LAB 1000,END", "START 1002,S1@7,LAB 1000,END", "START 2,S1@8,END", "START 1002,S1@9,LAB 1000,END" },
                cycles.Select(c => string.Join(",", c.Select(Show))).ToArray());
            List<DETECTION_INPUT> lab = cycles.SelectMany(c => c).Where(d => Show(d).StartsWith("LAB")).ToList();
            Assert.Equal(new short[] { 0, 0, 0, 0, 0, 1 }, lab.Select(d => (short)d.u16_datablock[3]).ToArray());
            byte[] ptu = lab[5].u16_datablock.SelectMany(BitConverter.GetBytes).ToArray();
            Assert.Equal(new object[] { 48u, (short)1, 10.5f, -2.25f, 0.5f, 0.25f },
                new object[] { lab[5].s_datablock_descriptor.blocksize, BitConverter.ToInt16(ptu, 2), BitConverter.ToSingle(ptu, 16), BitConverter.ToSingle(ptu, 20), BitConverter.ToSingle(ptu, 28), BitConverter.ToSingle(ptu, 32) });
            // The checksum makes the words of the block XOR to zero.
            Assert.All(lab, d => Assert.Equal(0, d.u16_datablock.Aggregate(0, (x, w) => x ^ w)));
        }

        [Fact]
        public void DopplerAndGPSReadingsOpenACycleOfTheirOwnThatTheFirstSensorBlockJoins()
        {
            Send(SFCommandSwitch.DopplerGenerator, 1, true, "DG", 2, new float[] { 1.5f, 2.5f }, 24.125f);
            Send(SFCommandSwitch.GPS, (short)1, new PC_DATA_GPS_T { f64_latitude = 48.1, f64_longitude = 11.5, u16_nof_satellites = 7 });
            // Not taken: a pan-tilt reading with a wrong parameter type, a GPS reading that is not switched on, another command.
            Send(SFCommandSwitch.PTU, 1, true, "PTU48", 1.0, 2f, 0f, 0f);
            Send(SFCommandSwitch.GPS, (short)0, new PC_DATA_GPS_T());
            Send(SFCommandSwitch.SendSMS, 1);
            Feed(0x01, 1, 9);

            string[] result = Cycles(2).Select(Show).ToArray();

            // Doppler generator 1 has selector 0x20000, GPS 0x200; GPS is sent in every cycle,
            // the Doppler block from the second cycle after its change.
            Assert.Equal(new[] { "START 20200", "S1@1", "LAB 200", "END", "START 20202", "S1@2", "LAB 20000", "LAB 200", "END" }, result);
            DETECTION_INPUT gps = Out().First(d => Show(d) == "LAB 200");
            byte[] bytes = gps.u16_datablock.SelectMany(BitConverter.GetBytes).ToArray();
            Assert.Equal(new object[] { (ushort)7, 48.1, 11.5 }, new object[] { BitConverter.ToUInt16(bytes, 4), BitConverter.ToDouble(bytes, 16), BitConverter.ToDouble(bytes, 24) });
            DETECTION_INPUT dg = Out().First(d => Show(d) == "LAB 20000");
            byte[] dgBytes = dg.u16_datablock.SelectMany(BitConverter.GetBytes).ToArray();
            Assert.Equal(new object[] { 24.125, 1.5f, 2.5f, 0f }, new object[] { BitConverter.ToDouble(dgBytes, 16), BitConverter.ToSingle(dgBytes, 24), BitConverter.ToSingle(dgBytes, 28), BitConverter.ToSingle(dgBytes, 32) });
        }

        [Fact]
        public void OtherEventsPassUnchangedMarkersAndBrokenBlocksAreDroppedAndReplayIsRefused()
        {
            DataEventArgs file = new DataEventArgs("/tmp/x.raw", SyncType.NewFile);
            blocks.RaiseNewDataEvent(file);
            lock (output) Assert.Same(file, output.Single());
            lock (output) output.Clear();

            // Markers, an empty block and one of negative frequency coming in are not merged.
            blocks.InsertData(new DETECTION_INPUT { s_datablock_descriptor = new _DATABLOCK_DESCRIPTOR { sensorID = 2, timestamp_frequency = -1 } });
            blocks.InsertData(new DETECTION_INPUT { s_datablock_descriptor = new _DATABLOCK_DESCRIPTOR { sensorID = 0, timestamp_frequency = -1 } });
            blocks.InsertData(Block(0x01, 1, size: 0));
            blocks.InsertData(Block(0x01, 2, frequency: -5));
            Feed(0x01, 3, 10);
            Assert.Equal(new[] { "START 2", "S1@3", "END" }, Cycles(1).Select(Show).ToArray());

            // During a replay blocks and events are refused with a hint to remove the module.
            lock (output) output.Clear();
            ControllerCore.Instance.StartReplay();
            Feed(0x01, 11, 20);
            blocks.RaiseNewDataEvent(file);
            Thread.Sleep(300);
            Assert.Empty(Out());
            Assert.Contains("Please remove module DataPro_DataSync when you replay a data file!", log);
        }
    }
}
