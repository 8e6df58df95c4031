using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using SmartFrame.App;
using SmartFrame.App.Manager;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.View.TMConfigurator.Controls;
using SmartFrame.Modules.View.TMConfigurator.Controls.Lanes;
using SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using Xunit;

namespace SmartFrame.Tests.View_TMConfigurator
{
    /// <summary>
    /// The traffic configurator's data model: its settings in a desktop, lane curves,
    /// the missed statistic frames and the sensor labels. Its view cannot be created under Mono
    /// (DirectX control), so these run on the settings and helpers the view works with.
    /// </summary>
    [Collection("App")]
    public class TMConfiguratorTests
    {
        public TMConfiguratorTests()
        {
            Program.IsHeadless = true;
            ErrorManager.IsHeadless = true;
            LogFileManager.IsHeadless = true;
        }

        /// <summary>
        /// A sensor with two lanes is saved in a desktop and rebuilt from the desktop entry as the
        /// module manager does (through the ModuleSettings constructor).
        /// </summary>
        [Fact]
        public void ASensorWithTwoLanesComesBackFromASavedDesktop()
        {
            var settings = new TMConfiguratorSettings();
            var sensor = new SpecificSensorSettings(0) { SensorID = 3, BusNr = 2 };
            sensor.LaneSettings.LaneList.Clear();
            sensor.LaneSettings.LaneList.Add(new Lane(5, 1.5f, 3.5f, 120));
            sensor.LaneSettings.LaneList.Add(new Lane(5, 5f, 3.75f, 80));
            settings.SensorSettings.Add(0, sensor);

            var restored = new TMConfiguratorSettings(DesktopRoundTrip.SaveAndLoad(settings));
            var back = restored.SensorSettings[0];
            Assert.Equal(new[] { 3, 2 }, new[] { back.SensorID, back.BusNr });
            Assert.Equal(new[] { 1.5f, 5f }, back.LaneSettings.LaneList.Select(l => l.YPos));
            Assert.Equal(new[] { 120f, 80f }, back.LaneSettings.LaneList.Select(l => l.Length));
            Assert.Equal(@"\View_TMConfigurator.dll", restored.AssemblyName);
        }

        /// <summary>
        /// Settings of the other configurator (a TISF list) are refused on import.
        /// </summary>
        [Fact]
        public void ImportingSettingsOfTheOtherConfiguratorIsRefused()
        {
            var settings = new TMConfiguratorSettings();
            Assert.Throws<InvalidOperationException>(() =>
                settings.OnImportMerge(new Dictionary<string, object> { { "TISFSettings", null } }));
        }

        /// <summary>
        /// Sensor keys are labelled A..Z, then AA..; 0 is "@", negative keys get a "#".
        /// </summary>
        [Fact]
        public void SensorKeysAreLabelledLikeSpreadsheetColumns()
        {
            Assert.Equal(new[] { "@", "A", "Z", "AA", "AZ", "BA", "#B" },
                new[] { 0, 1, 26, 27, 52, 53, -2 }.Select(TMConfiguratorSettings.SuffixFromKey));
        }

        /// <summary>
        /// Live frames 10 and 14 leave 11 to 13 missing; they are requested in turn, then the one
        /// requested longest ago again; an archived 12 clears it. A restart (lower ID) is no gap.
        /// </summary>
        [Fact]
        public void AGapInLiveStatisticFramesIsRequestedUntilTheArchivedFramesArrive()
        {
            using (var handler = new MissedStatisticFrameHandler())
            {
                var perSensor = handler[3, 1];
                Assert.Same(perSensor, handler[3, 1]);
                perSensor.HandleReceivedStatisticFrame(10, false, DateTime.UtcNow);
                perSensor.HandleReceivedStatisticFrame(14, false, DateTime.UtcNow);

                Assert.True(perSensor.CheckForFramesToAquire());
                Assert.Equal(new[] { 11, 12, 13 }, new[] { perSensor.GetFrameIDToAquire(), perSensor.GetFrameIDToAquire(), perSensor.GetFrameIDToAquire() });

                perSensor.HandleReceivedStatisticFrame(12, true, DateTime.UtcNow);
                perSensor.HandleReceivedStatisticFrame(99, true, DateTime.UtcNow);
                perSensor.HandleReceivedStatisticFrame(11, true, DateTime.UtcNow);
                Assert.Equal(13, perSensor.GetFrameIDToAquire());
                perSensor.HandleReceivedStatisticFrame(13, true, DateTime.UtcNow);
                Assert.False(perSensor.CheckForFramesToAquire());
                Assert.Equal(-1, perSensor.GetFrameIDToAquire());

                perSensor.HandleReceivedStatisticFrame(2, false, DateTime.UtcNow);
                perSensor.HandleReceivedStatisticFrame(3, false, DateTime.UtcNow);
                Assert.False(perSensor.CheckForFramesToAquire());
            }
        }

        /// <summary>
        /// A bent lane's curve: its length follows the control points and positions along it lie
        /// between them; fewer than four points keep the curve unset.
        /// </summary>
        [Fact]
        public void ALaneCurveIsMeasuredAndWalkedAlongItsControlPoints()
        {
            var lane = new BezierLane();
            lane.setPoints(new List<PointF> { new PointF(0, 0), new PointF(10, 0) });
            Assert.Equal(0, lane.Length);
            System.Windows.Point p;
            System.Windows.Vector normal;
            Assert.False(lane.getPointAt(1, out p, out normal));

            lane.setPoints(new List<PointF> { new PointF(0, 0), new PointF(10, 0), new PointF(20, 0), new PointF(30, 0) });
            Assert.InRange(lane.Length, 29.9, 30.1);
            Assert.True(lane.getPointAt(lane.Length / 2, out p, out normal));
            Assert.InRange(p.X, 14.5, 15.5);
            Assert.InRange(p.Y, -0.01, 0.01);
            Assert.True(lane.getPointAt(lane.Length, out p, out normal));
            Assert.InRange(p.X, 29.9, 30.1);
        }

        /// <summary>
        /// A statistics table shows a class in the column after its value; a class past the
        /// table's last column is left out, and the shown classes keep their columns.
        /// </summary>
        [Fact]
        public void AVehicleClassPastTheLastColumnIsLeftOutOfTheStatisticsTable()
        {
            using (var rect = new StatisticsDisplayRectControl())
            {
                var grid = (System.Windows.Forms.DataGridView)typeof(StatisticsDisplayRectControl).GetField("gridStatistics", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(rect);
                rect.UpdateColumnsAndRows(new List<VehicleClasses> { VehicleClasses.Bike, (VehicleClasses)grid.ColumnCount },
                    new List<StatisticItems> { StatisticItems.Vehicles, StatisticItems.Volume },
                    new Dictionary<StatisticItems, string> { { StatisticItems.Vehicles, "Vehicles" }, { StatisticItems.Volume, "Volume" } },
                    new SmartFrame.Basic.ItemSetDescription<int>());
                Assert.Equal(VehicleClasses.Bike, grid.Columns[3].Tag);
                Assert.Equal(new[] { 0, 3 }, grid.Columns.Cast<System.Windows.Forms.DataGridViewColumn>().Where(c => c.Visible).Select(c => c.Index));
            }
        }

        /// <summary>
        /// Before a load or send batch the selection bar asks each sensor for its statistics
        /// module version (action 69, parameter 0) on the view's command output, as the form wires
        /// it; only a sensor answering 6 or more is then asked for its tracking module version
        /// (201/16). Sensors 3 and 4 on the virtual bus (555, the bus that needs no adapter) answer
        /// 7 and 5.
        /// </summary>
        [Fact]
        public void OnlySensorsWithANewStatisticsModuleAreAskedForTheirTrackingModule()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            var sent = new System.Collections.Concurrent.ConcurrentQueue<SMSCommand>();
            var output = new TDataSource<SFCommand>();
            output.NewDataEvent += (s, e) =>
            {
                var command = e.NewData as SFCommand;
                if (command != null && command.Command == SFCommandSwitch.SendSMS)
                {
                    sent.Enqueue((SMSCommand)command.Parameters[0]);
                    command.Results.Add(true);
                }
            };
            var helper = new ParameterBatchHelper { CommandOutput = output, TimerInterval = 50 };
            var sensors = new List<SpecificSensorSettings>
            {
                new SpecificSensorSettings(1) { SensorID = 3, BusNr = 555 },
                new SpecificSensorSettings(2) { SensorID = 4, BusNr = 555 },
            };
            using (var selection = new ConfigurationSelectionControl { ParameterBatchHelper = helper })
            {
                try
                {
                    Assert.True(selection.FillQueryStatisticsModuleVersion(helper, sensors));
                    Assert.True(helper.StartBatch(true));
                    Assert.True(WaitFor(() => sent.Count >= 2), "nothing sent");
                    Assert.Equal(new[] { "virtual/3 69/0", "virtual/4 69/0" }, sent.Take(2).Select(c => c.CANNumber + "/" + c.DeviceNumber + " " + c.ParAction + "/" + c.ParNumber));
                    Assert.All(sent, c => Assert.Equal(ReadWriteModes.ReadOnly, c.ParReadWrite));

                    // the answers (type 2: integer) as the form hands them over from the interpreted responses
                    helper.ParameterReceived(555, 3, 69, 0, 2, 7, 0f, 1);
                    helper.ParameterReceived(555, 4, 69, 0, 2, 5, 0f, 1);
                    Assert.True(WaitFor(() => !helper.IsActive), "batch still waits");
                    while (sent.TryDequeue(out _)) { }

                    Assert.True(selection.FillQueryTrackingModuleVersion(helper, sensors));
                    Assert.Equal(new[] { 7, 5 }, new[] { selection.getSensorHWData(1).StatisticsModuleVersion, selection.getSensorHWData(2).StatisticsModuleVersion });
                    Assert.True(helper.StartBatch(true));
                    Assert.True(WaitFor(() => sent.Count >= 1));
                    Thread.Sleep(200);
                    Assert.Equal(new[] { "virtual/3 201/16" }, sent.Select(c => c.CANNumber + "/" + c.DeviceNumber + " " + c.ParAction + "/" + c.ParNumber).Distinct());
                }
                finally
                {
                    helper.ResetBatch();
                    helper.Dispose();
                }
            }
        }

        static bool WaitFor(Func<bool> condition)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!condition() && clock.ElapsedMilliseconds < 3000)
            {
                Thread.Sleep(20);
            }
            return condition();
        }
    }
}
