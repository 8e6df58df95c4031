using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SmartFrame.App;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.Modules.View.TMStatisticViewer.Settings;
using SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls;
using SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls.StatBoxesViewerControl;
using Xunit;
using Viewer = SmartFrame.Modules.View.TMStatisticViewer.View_TMStatisticViewer;

namespace SmartFrame.Tests.View_TMStatisticViewer
{
    /// <summary>
    /// The statistic viewer as the module manager makes it, fed through its command pin with
    /// statistic frames of sensor 7 on bus 1 (lane 0: 12 cars of class 1 at 72 km/h, lane 1:
    /// 3 trucks of class 2 at 64 km/h), per-vehicle records and statistic boxes.
    /// </summary>
    [Collection("App")]
    public sealed class TMStatisticViewerTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        readonly TDataSource<SFCommand> commands = new TDataSource<SFCommand>();
        Viewer viewer;
        TMStatisticViewerSettings settings;

        public TMStatisticViewerTests()
        {
            Program.IsHeadless = true;
            ErrorManager.IsHeadless = true;
            LogFileManager.IsHeadless = true;
        }

        Viewer Create(TMStatisticViewerSettings desktopEntry)
        {
            // The auto export workers run until Dispose switches export off; started under xunit's
            // context, the test would wait for them before its Dispose runs.
            SynchronizationContext.SetSynchronizationContext(null);
            ModuleManager.Instance.LoadModuleAssemblies(Path.GetDirectoryName(GetType().Assembly.Location));
            viewer = (Viewer)ModuleManager.Instance.CreateModule(new ModuleSettings { SettingsList = desktopEntry.SettingsList });
            viewer.InitModulePrerequisite();
            commands.NewDataEvent += ((DataSink)viewer.DataInterfaces[0]).OnNewDataEvent;
            settings = (TMStatisticViewerSettings)viewer.Settings;
            return viewer;
        }

        public void Dispose()
        {
            if (settings != null)
            {
                // lets the auto export workers leave their loops and close their files
                settings.StatisticMessageGridSettings.AutoExportSettings.Active = false;
                settings.CountResultsViewerSettings.AutoExportSettings.Active = false;
                settings.PerVehicleGridSettings.AutoExportSettings.Active = false;
            }
            viewer?.Window.Dispose();
            viewer?.Dispose();
            Thread.Sleep(200);
            try { Directory.Delete(dir, true); } catch { }
        }

        static DataToDisplay Frame(int frameID, uint seconds, int cars, int trucks, int useKPH = 1, double carSpeed = 72.0)
        {
            var data = new object[16, 2, 1, 12];
            data[1, 0, 0, (int)StatisticItems.Volume] = cars;
            data[1, 0, 0, (int)StatisticItems.AvgSpeed] = carSpeed;
            data[2, 1, 0, (int)StatisticItems.Volume] = trucks;
            data[2, 1, 0, (int)StatisticItems.AvgSpeed] = 64.0;
            var frame = new DataToDisplay();
            frame.Update(data, 7, 1, frameID, 2, 1, useKPH, seconds, 0u, 7);
            return frame;
        }

        void Send(SFCommandSwitch command, params object[] parameters)
        {
            var cmd = new SFCommand(command);
            cmd.Parameters.AddRange(parameters);
            commands.InsertData(cmd);
        }

        T Control<T>() where T : Control => All(viewer.Window).OfType<T>().First();

        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        static List<string> Rows(Control tab, params int[] columns)
        {
            DataGridView grid = All(tab).OfType<DataGridView>().First();
            return grid.Rows.Cast<DataGridViewRow>().Select(r => string.Join(" ", columns.Select(c => r.Cells[c].Value))).ToList();
        }

        /// <summary>
        /// The export file of the name pattern once it holds the given number of lines (polled up
        /// to 3 s; the export writes from its own worker).
        /// </summary>
        string[] Export(string pattern, int lines)
        {
            string[] content = new string[0];
            for (int i = 0; i < 30 && content.Length < lines; i++)
            {
                Thread.Sleep(100);
                string file = Directory.GetFiles(dir, pattern).FirstOrDefault();
                if (file != null)
                {
                    using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                        content = reader.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            return content;
        }

        /// <summary>
        /// A viewer saved in a desktop with auto export on lists each valid class of a frame as one
        /// message, newest frame on top, and writes the same lines to its CSV file (split by bus and
        /// device).
        /// </summary>
        [Fact]
        public void StatisticMessagesAreListedAndExportedFromADesktop()
        {
            var entry = new TMStatisticViewerSettings();
            entry.StatisticMessageGridSettings.AutoExportSettings.StoringFolder = dir;
            entry.StatisticMessageGridSettings.AutoExportSettings.Active = true;
            Create(new TMStatisticViewerSettings(DesktopRoundTrip.SaveAndLoad(entry)));

            Send(SFCommandSwitch.TMCStatisticFrame, Frame(100, 1700000000, 12, 3));
            Send(SFCommandSwitch.TMCStatisticFrame, Frame(101, 1700000060, 10, 5));

            int[] cols = { (int)StatMsgGridColumns.FrameID, (int)StatMsgGridColumns.L, (int)StatMsgGridColumns.Class, (int)StatMsgGridColumns.Volume, (int)StatMsgGridColumns.AvgSpeedMS };
            Assert.Equal(new[] { "101 0 1 10 20.0", "101 1 2 5 17.8", "100 0 1 12 20.0", "100 1 2 3 17.8" }, Rows(Control<StatMessageViewerControl>(), cols));

            string[] csv = Export("TMStatMessages_AutoExport_*.csv", 5);
            Assert.Equal(5, csv.Length);
            Assert.StartsWith("UMRRID; BusNo; FrameID; Time; Message; ML; L; Class; ", csv[0]);
            Assert.StartsWith("7; 1; 100; ", csv[1]);
            Assert.Contains("; 0; 0; 0; 1; ", csv[1]);
            Assert.EndsWith("; 72; 20.0; 72.0; ; 12; ; @; 1; ", csv[1]);
            Assert.StartsWith("7; 1; 101; ", csv[4]);
            Assert.EndsWith("; 64; 17.8; 64.0; ; 5; ; @; 2; ", csv[4]);
            Assert.Contains("_BusNo_1_DeviceID_7", Directory.GetFiles(dir, "TMStatMessages_*").Single());
        }

        /// <summary>
        /// The frame's unit flag decides what its native speeds are: negative m/s, 1 km/h, any
        /// other value mph; the m/s column and the unit column (km/h) are converted from it.
        /// </summary>
        [Fact]
        public void NativeSpeedsAreConvertedByTheFramesUnit()
        {
            Create(new TMStatisticViewerSettings());

            Send(SFCommandSwitch.TMCStatisticFrame, Frame(1, 1700000000, 1, 0, useKPH: -1, carSpeed: 20.0));
            Send(SFCommandSwitch.TMCStatisticFrame, Frame(2, 1700000060, 1, 0, useKPH: 0, carSpeed: 50.0));
            Send(SFCommandSwitch.TMCStatisticFrame, Frame(3, 1700000120, 1, 0, useKPH: 1, carSpeed: 90.0));

            int[] cols = { (int)StatMsgGridColumns.FrameID, (int)StatMsgGridColumns.Class, (int)StatMsgGridColumns.AvgSpeed, (int)StatMsgGridColumns.AvgSpeedMS, (int)StatMsgGridColumns.AvgSpeedUnitSpeed };
            List<string> cars = Rows(Control<StatMessageViewerControl>(), cols).Where(r => r.Split(' ')[1] == "1").ToList();
            Assert.Equal(new[] { "3 1 90 25.0 90.0", "2 1 50 22.4 80.5", "1 1 20 20.0 72.0" }, cars);
        }

        /// <summary>
        /// Counting results add up per sensor, line, lane and class over the frames; every frame
        /// is kept as an interval block below the separator and exported as such.
        /// </summary>
        [Fact]
        public void CountsAccumulateAndIntervalsAreExported()
        {
            var entry = new TMStatisticViewerSettings();
            entry.CountResultsViewerSettings.AutoExportSettings.StoringFolder = dir;
            entry.CountResultsViewerSettings.AutoExportSettings.Active = true;
            Create(entry);

            Send(SFCommandSwitch.TMCStatisticFrame, Frame(100, 1700000000, 12, 3));
            Send(SFCommandSwitch.TMCStatisticFrame, Frame(101, 1700000060, 10, 5));

            int[] cols = { (int)CountResultsGridColumns.UMRRID, (int)CountResultsGridColumns.L, (int)CountResultsGridColumns.Class1, (int)CountResultsGridColumns.Class2, (int)CountResultsGridColumns.Overall };
            List<string> rows = Rows(Control<CountResultsViewerControl>(), cols);
            Assert.Equal(new[] { "7 0 22  22", "7 1  8 8", "    " }, rows.Take(3));
            Assert.Equal(new[] { "7 0 10  10", "7 1  5 5", "7 0 12  12", "7 1  3 3" }, rows.Skip(3));

            string[] csv = Export("TMResultMessages_AutoExport_*.csv", 5);
            Assert.Equal(5, csv.Length);
            Assert.EndsWith("; 0; 0; @; ; 12; ; ; ; ; ; ; 12; ", csv[1]);
            Assert.EndsWith("; 0; 1; @; ; ; 5; ; ; ; ; ; 5; ", csv[4]);
        }

        /// <summary>
        /// Per-vehicle records show newest first; a record without the optional bus, heading, lane,
        /// length and key gets bus 0 ("?"), no heading and the sensor as key; both are exported
        /// (one file per bus).
        /// </summary>
        [Fact]
        public void PerVehicleRecordsAreShownAndExported()
        {
            var entry = new TMStatisticViewerSettings();
            entry.PerVehicleGridSettings.AutoExportSettings.StoringFolder = dir;
            entry.PerVehicleGridSettings.AutoExportSettings.Active = true;
            Create(entry);

            Send(SFCommandSwitch.TrafficManagement_HandlePerVehicleCountData, 7, 250, 1700000005, 1, 42, 0, 0, 1, 72.5f, 1, 1.5f, 1, 4.6f, 7);
            Send(SFCommandSwitch.TrafficManagement_HandlePerVehicleCountData, 7, 750, 1700000012, 3, 44, 0, 0, 1, 90.0f);
            // speed not a float: the record is dropped
            Send(SFCommandSwitch.TrafficManagement_HandlePerVehicleCountData, 7, 800, 1700000013, 4, 45, 0, 0, 1, 90.0);

            int[] cols = { (int)PerVehicleCountGridColumns.BusNo, (int)PerVehicleCountGridColumns.ObjectID, (int)PerVehicleCountGridColumns.Speed, (int)PerVehicleCountGridColumns.UnitSpeed, (int)PerVehicleCountGridColumns.ObjectLength };
            var control = Control<PerVehicleCountViewControl>();
            List<string> rows = new List<string>();
            for (int i = 0; i < 30 && rows.Count < 2; i++)
            {
                Thread.Sleep(100);
                // the rows are added from the export's worker: a read that meets an insert is repeated
                try { rows = Rows(control, cols); } catch (InvalidOperationException) { }
            }
            Assert.Equal(new[] { "? 44 90 90.0 NaN", "1 42 72.5 72.5 4.6" }, rows);

            string[] bus1 = Export("PerVehicle_AutoExport_*_BusNo_1_DeviceID_7.csv", 2);
            Assert.Equal(2, bus1.Length);
            Assert.StartsWith("7; 1; 250; 1700000005; ", bus1[1]);
            Assert.EndsWith("; 1; 42; 0; 1; 1; 72.5; 72.5; 1.5; 0; 4.6; 1; ", bus1[1]);
            string[] bus0 = Export("PerVehicle_AutoExport_*_BusNo_0_DeviceID_7.csv", 2);
            Assert.EndsWith("; 3; 44; 0; ; 1; 90; 90.0; ?; 0; NaN; 1; ", bus0[1]);
        }

        /// <summary>
        /// The statistic boxes the configurator sends go on one tab per lane, per sensor or all on
        /// one tab, as the layout setting says.
        /// </summary>
        [Fact]
        public void StatisticBoxesFollowTheTabLayout()
        {
            Create(new TMStatisticViewerSettings());
            var sensor = new SpecificSensorSettings(0) { Key = 7, SensorID = 7 };
            var row = new List<StatisticsDisplayRectControl>();
            for (int lane = 0; lane < 2; lane++)
            {
                var box = StatisticsDisplayRectControl.Create();
                box.UpdateLaneAndMeasLine(lane, 0, lane + 1, 1, 7, "");
                row.Add(box);
            }
            sensor.StatisticsDisplaySettings.TMStatViewerStatRectlist = new List<List<StatisticsDisplayRectControl>> { row };
            commands.RaiseNewDataEvent(new DataEventArgs(new Dictionary<int, SpecificSensorSettings> { { 7, sensor } }));

            TabControl tabs = All(Control<StatBoxesViewerControl>()).OfType<TabControl>().First();
            Func<string> layout = () => string.Join(",", tabs.TabPages.Cast<TabPage>().Select(t => t.Text + ":" + All(t).OfType<StatisticsDisplayRectControl>().Count()));
            Assert.Equal("Lane 1:1,Lane 2:1", layout());

            settings.StatBoxesViewerSettings.StatisticBoxesTabLayout = StatBoxesViewerSettings.StatisticBoxesTabLayoutTypes.OneTabPerSensor;
            Assert.Equal("Sensor 7:2", layout());

            settings.StatBoxesViewerSettings.StatisticBoxesTabLayout = StatBoxesViewerSettings.StatisticBoxesTabLayoutTypes.AllOnOne;
            Assert.Equal("All on one:2", layout());
        }
    }
}
