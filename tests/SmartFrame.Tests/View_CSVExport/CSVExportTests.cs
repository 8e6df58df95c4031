/*
 * Runs View_CSVExport against live and replayed radar data, then checks the CSV and header files
 * it writes, its UDP stream, and when it starts and stops. Frames sent through Push go into the
 * interpretation, whose output 3 feeds the export's input 0. That same input also takes file-name
 * commands from the player source, standing in for a replay. Each test sets the export settings
 * and calls Start to create and show the export window, then toggles its export check box around a
 * series of radar cycles. Dispose stops any replay on the controller singleton and deletes the
 * temporary folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Tests.View_SensorTargetList;
using Xunit;

namespace SmartFrame.Tests.View_CSVExport
{
    /// <summary>
    /// View_CSVExport made by the module manager from desktop settings and joined to the command
    /// pin of DataPro_Interpretation, which sends it the loaded specification and the interpreted
    /// data; frames go into the interpretation with their host time (1 tick = 1 ms).
    /// </summary>
    [Collection("App")]
    public class CSVExportTests : IDisposable
    {
        readonly RadarFeed feed = new RadarFeed();
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        readonly TDataSource<SFDataItem> frames = new TDataSource<SFDataItem>();
        readonly TDataSource<SFCommand> player = new TDataSource<SFCommand>();
        /// <summary>
        /// With a semicolon separator, a header and a sensor-number column, each line reads
        /// time;sensor number;signals, ending in a separator.
        /// </summary>
        readonly CSVExportSettings own = new CSVExportSettings { DefaultCSVSeparator = ";", IncludeHeader = true, IncludeSensorNo = true };
        readonly System.Collections.Generic.List<ILogEntry> log = new System.Collections.Generic.List<ILogEntry>();
        Form form;
        Modules.View.CSVExport.View_CSVExport view;

        public CSVExportTests()
        {
            // Selecting only the sensor Radar and the channel Supply_Voltage gives the eleven
            // columns the header lists: time, sensor number, eight radar signals and the voltage.
            own.SensorGridEntries.Add("Radar", true);
            own.ChannelGridEntries.Add("Supply_Voltage", true);
            // Frames reach the interpretation from construction on; the export sees its output
            // only once Start joins them.
            frames.NewDataEvent += ((DataSink)feed.Interpretation.DataInterfaces[0]).OnNewDataEvent;
            LogManager.Instance.NewLogEntry += OnLog;
        }

        public void Dispose()
        {
            LogManager.Instance.NewLogEntry -= OnLog;
            // Stops the replay on the shared controller so a replay test does not leave the next
            // test in replay mode.
            ControllerCore.Instance.StopReplay();
            feed.Dispose();
            Directory.Delete(dir, true);
        }

        void OnLog(object sender, ILogEntry entry) => log.Add(entry);

        void Start()
        {
            // The interpretation's output 3 and the player both feed the export's input 0. The
            // window is shown before any test toggles its check box.
            view = (Modules.View.CSVExport.View_CSVExport)feed.Create(own);
            RadarFeed.Join(feed.Interpretation, 3, view, 0);
            player.NewDataEvent += ((DataSink)view.DataInterfaces[0]).OnNewDataEvent;
            view.InitModule();
            form = view.Window;
            form.Show();
            feed.Start();
        }

        /// <summary>
        /// Toggling this check box starts and stops an export; the control name is used as it
        /// stands.
        /// </summary>
        CheckBox ExportActive => (CheckBox)form.Controls["chkExportActiv"];

        /// <summary>
        /// HostTimeFreq 1000 makes one host tick one millisecond, so a host time of 2000 is written
        /// as time 2000.
        /// </summary>
        void Push(long hostTime, uint ident, params byte[] data) =>
            frames.RaiseNewDataEvent(new DataEventArgs(new SFDataItem { CAN = 1, Ident = ident, DataLength = data.Length, Data = data, HostTime = hostTime, HostTimeFreq = 1000 }, SyncType.NewData));

        /// <summary>
        /// Status (two targets), target 0 (10 m, 1 m/s, 80 %), target 1 (20 m, -1 m/s, 90 %), channel (12 V).
        /// </summary>
        void Cycle(long hostTime, byte cycle)
        {
            // Range 0x03E8 = 1000 and 0x07D0 = 2000 give 10 m and 20 m at 0.01 m. Speed 0x000A =
            // 10 and 0xFFF6 = -10 give 1 and -1 m/s, and channel 0x04B0 = 1200 gives 12 V.
            Push(hostTime, 0x500, 2, cycle, 0, 3);
            Push(hostTime, 0x510, 0, 0xE8, 0x03, 0x0A, 0x00, 80);
            Push(hostTime, 0x510, 1, 0xD0, 0x07, 0xF6, 0xFF, 90);
            Push(hostTime, 0x400, 0xB0, 0x04, 27);
        }

        void Play(string file)
        {
            // Names the file being replayed; with FileExport set, the export builds its output
            // names from it.
            var command = new SFCommand(SFCommandSwitch.SetDR2FileName);
            command.Parameters.Add(file);
            player.RaiseNewDataEvent(new DataEventArgs(command));
        }

        [Fact]
        public void LiveDataIsWrittenToATimedFileWithItsHeaderAndStreamedToTheAddress()
        {
            // Binding to port 0 lets the system pick a free port, which is then read back into
            // DataStreamingPort.
            using (UdpClient receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // With FileExport off, output goes into AutomaticFilenameFolder under FileName
                // plus a suffix, hence the live_*.csv pattern, and the header goes to a .txt of
                // the same name.
                own.FileExport = false;
                own.AutomaticFilenameFolder = dir;
                own.FileName = "live";
                own.DataStreamingEnabled = true;
                own.DataStreamingAddress = "127.0.0.1";
                own.DataStreamingPort = ((IPEndPoint)receiver.Client.LocalEndPoint).Port;
                Start();
                ExportActive.Checked = true;
                Cycle(1000, 1);
                Cycle(2000, 2);
                Cycle(3000, 3);
                ExportActive.Checked = false;

                string csv = Directory.GetFiles(dir, "live_*.csv").Single();
                Assert.Equal("1. Time [ms], 2. Sensorno., 3. Object_Number_Of_Objects, 4. Cycle, 5. Sensor_SubMode, 6. Error_Flags, 7. Object_Number, 8. Range, 9. Speed, 10. Probability, 11. Supply_Voltage, \n; Sensors:\nRadar",
                    File.ReadAllText(Path.ChangeExtension(csv, ".txt")));
                string[] lines = File.ReadAllLines(csv);
                // a sensor's data goes out when its next cycle begins
                Assert.Contains("2000;0;2;2;3;0;-1;-1;-1;-1;12;", lines);
                // At time 2000 come cycle 2's control line, with -1 in every target column, and
                // one line per target. Eleven separators on every line means each line ends with
                // one.
                Assert.Contains("2000;0;2;2;3;0;1;20;-1;90;12;", lines);
                Assert.All(lines, l => Assert.Equal(11, l.Split(';').Length - 1));

                IPEndPoint from = null;
                receiver.Client.ReceiveTimeout = 2000;
                // The first CSV line also goes out as a single UDP datagram ending with the
                // platform line break; the 2 s timeout keeps a missing datagram from hanging the
                // test.
                Assert.Equal(lines[0] + Environment.NewLine, Encoding.UTF8.GetString(receiver.Receive(ref from)));
            }
        }

        [Fact]
        public void AReplayedFileIsExportedToNumberedFilesBesideItUntilTheReplayStops()
        {
            // FileExport on puts the output beside the replayed file, numbered run_01, run_02 and
            // so on.
            own.FileExport = true;
            Start();
            string replayed = Path.Combine(dir, "run.dr2");
            Play(replayed);
            Controller.Instance.Settings.RepeatReplay = true;
            // Checked before any replay runs, the export writes no file and clears RepeatReplay.
            ExportActive.Checked = true;
            Assert.Empty(Directory.GetFiles(dir));
            Assert.False(Controller.Instance.Settings.RepeatReplay);

            // Each file name sent during the replay opens the next numbered file. Cycles 1 and 2
            // follow the first name and cycle 3 the second, so cycle 2's lines, handed on when
            // cycle 3 begins, land in run_02.
            ControllerCore.Instance.StartReplay();
            Play(replayed);
            Cycle(1000, 1);
            Cycle(2000, 2);
            Play(replayed);
            Cycle(3000, 3);
            // Calls the controller's private stop handler through reflection, as the stop button
            // would; afterwards the export is off and RepeatReplay is back on.
            typeof(Controller).GetMethod("btnStopReplay_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Controller.Instance, new object[] { null, null });

            Assert.False(ExportActive.Checked);
            Assert.True(Controller.Instance.Settings.RepeatReplay);
            Assert.Equal(new[] { "run_01.csv", "run_01.txt", "run_02.csv", "run_02.txt" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
            // the control line of the first data set of a file is left out, its targets are not
            string[] first = File.ReadAllLines(Path.Combine(dir, "run_01.csv"));
            Assert.DoesNotContain("1000;0;2;1;3;0;-1;-1;-1;-1;12;", first);
            Assert.Contains("1000;0;2;1;3;0;1;20;-1;90;12;", first);
            string[] second = File.ReadAllLines(Path.Combine(dir, "run_02.csv"));
            Assert.Equal(new[] { "2000;0;2;2;3;0;0;10;1;80;12;", "2000;0;2;2;3;0;1;20;-1;90;12;" }, second.Where(l => l.StartsWith("2000;")));
        }

        /// <summary>
        /// The CAN player replays a .dr2 (1 kHz clock) of three radar cycles; its command pin
        /// hands the file's name to the export.
        /// </summary>
        [Fact]
        public void TheCANPlayerHandsItsReplayedFileToTheExport()
        {
            own.FileExport = true;
            Start();
            string replayed = Path.Combine(dir, "run.dr2");
            using (BinaryWriter w = new BinaryWriter(File.Create(replayed)))
            {
                w.Write(1000L);
                w.Write(1000L);
                foreach (long time in new long[] { 1000, 2000, 3000 })
                    foreach (byte[] frame in new[] { new byte[] { 0x00, 0x05, 2, 1, 0, 3 }, new byte[] { 0x10, 0x05, 1, 0xD0, 0x07, 0xF6, 0xFF, 90 }, new byte[] { 0x00, 0x04, 0xB0, 0x04, 27 } })
                    {
                        // Each record holds some ints, the ident read little-endian from the
                        // array's first two bytes (0x0500, 0x0510, 0x0400), the data length, eight
                        // data bytes padded with zeros, and the time in ms.
                        w.Write(1); w.Write(0u); w.Write(1); w.Write((uint)BitConverter.ToUInt16(frame, 0)); w.Write(frame.Length - 2);
                        w.Write(frame.Skip(2).Concat(new byte[8]).Take(8).ToArray()); w.Write(0); w.Write(time);
                    }
            }
            // The player's output 0 feeds the interpretation, and its output 1, the command pin,
            // feeds the export.
            var source = (Modules.File.CANDataSource.File_CANDataSource)feed.Create(new App.Settings.Module.File.CANDataSourceSettings { FileName = replayed });
            RadarFeed.Join(source, 0, feed.Interpretation, 0);
            RadarFeed.Join(source, 1, view, 0);
            ExportActive.Checked = true;

            // the player's worker runs until the module is disposed; xunit's context would wait for it
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            source.StartReplay();
            // Polls at most 100 × 50 ms = 5 s for the replay to stop, then stops it through the
            // controller so the export ends.
            for (int wait = 0; wait < 100 && source.ReplayState != ReplayStates.Stopped; wait++)
                System.Threading.Thread.Sleep(50);
            typeof(Controller).GetMethod("btnStopReplay_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Controller.Instance, new object[] { null, null });

            string[] lines = File.ReadAllLines(Path.Combine(dir, "run_01.csv"));
            Assert.Contains("2000;0;2;1;3;0;1;20;-1;90;12;", lines);
            // after the first data set the control line is written beside the channel line
            Assert.Equal(2, lines.Count(l => l == "2000;0;2;1;3;0;-1;-1;-1;-1;12;"));
        }

        [Fact]
        public void SamplesCloserThanTheWindowAndSamplesWithoutHostTimeAreDropped()
        {
            // ResetCANTime makes the first written time 0, so 5000 becomes 0 and 5200 becomes 200.
            own.FileExport = false;
            own.AutomaticFilenameFolder = dir;
            own.IncludeHeader = false;
            own.ResetCANTime = true;
            Start();
            ExportActive.Checked = true;
            Cycle(5000, 1);
            Cycle(5150, 2);
            Cycle(5200, 3);
            // A host time of 0 counts as a sample without host time.
            Cycle(0, 4);
            Cycle(5400, 5);
            ExportActive.Checked = false;

            string[] lines = File.ReadAllLines(Directory.GetFiles(dir, "*.csv").Single());
            // target lines, zero based and without control columns: cycle 2 (150 ms after cycle 1)
            // and cycle 4 (no host time) are left out
            Assert.Equal(new[] { "0", "0", "200", "200" }, lines.Where(l => l.Split(';')[2] != "-1").Select(l => l.Split(';')[0]));
        }

        [Fact]
        public void AFolderThatCannotBeWrittenIsReportedAndTheExportStops()
        {
            own.FileExport = false;
            // This folder does not exist, and the export must report it rather than create it.
            own.AutomaticFilenameFolder = Path.Combine(dir, "missing");
            Start();
            ExportActive.Checked = true;
            Cycle(1000, 1);

            // The error names the folder, and the check box is cleared again.
            Assert.Contains(log, l => l.Level == SwitchLevel.Error && l.Message.Contains("missing"));
            Assert.False(ExportActive.Checked);
            Assert.False(Directory.Exists(own.AutomaticFilenameFolder));
        }
    }
}
