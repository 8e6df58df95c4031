/*
 * Tests View_ICANDataOsci as the module manager builds it on a RadarFeed, and the StructExplorer
 * form on its own. Each test of the first class gets a fresh view whose settings object the test
 * keeps, so it can read the chosen fields and x axis the view writes back. Signals are added
 * through the interpretation's single-value helper, and array plots go in as SFCommands on the
 * view's second data interface. Results are read from the form's StructRowList value and time
 * lists. The second class drives StructExplorerForm directly with a nested object, choosing fields
 * by dotted path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using SmartFrame.App.Controls.Plot;
using SmartFrame.App.Manager;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.View.StructExplorer;
using SmartFrame.Tests.View_SensorTargetList;
using Xunit;
using ZedGraph;

namespace SmartFrame.Tests.View_ICANDataOsci
{
    /// <summary>
    /// View_ICANDataOsci made by the module manager and joined to DataPro_Interpretation: signals
    /// the grids send with "Add to osci", and array plots with z colour classes on its command pin.
    /// </summary>
    [Collection("App")]
    public class ICANDataOsciTests : IDisposable
    {
        readonly RadarFeed feed = new RadarFeed();
        /// <summary>
        /// The same instance the view runs on: later asserts on ChoosenFieldList and X_axis read
        /// what the view stored here.
        /// </summary>
        readonly ICANDataOsciSettings settings = new ICANDataOsciSettings();
        readonly Modules.View.ICANDataOsci.View_ICANDataOsci view;
        readonly StructExplorerForm form;
        /// <summary>
        /// Its events go straight to the view's command sink, so the view has handled a raised
        /// command and filled its Results before RaiseNewDataEvent returns.
        /// </summary>
        readonly TDataSource<SFCommand> commands = new TDataSource<SFCommand>();

        public ICANDataOsciTests()
        {
            view = feed.View<Modules.View.ICANDataOsci.View_ICANDataOsci>(settings);
            form = (StructExplorerForm)view.Window;
            // The command source is wired before the feed starts, so no command can reach an
            // unsubscribed pin.
            commands.NewDataEvent += ((DataSink)view.DataInterfaces[1]).OnNewDataEvent;
            feed.Start();
            feed.Cycle(1);
            // After two cycles, cycle 1 is the last complete one, so a signal added in a test
            // first samples cycle 1's values (Radar.Cycle starts at 1).
            feed.Cycle(2);
        }

        public void Dispose() => feed.Dispose();

        /// <summary>
        /// A target of -1 picks a control signal and a sensor of -1 a channel signal, as the calls
        /// in the tests below use them.
        /// </summary>
        void Add(int sensor, int target, int signal) => feed.Interpretation.singleValueHelper.RaiseAddSingleValueToOsci(sensor, target, signal);

        SFCommand Plot(object sender, double[] y, object[] z, string yField, string zField)
        {
            var command = new SFCommand(SFCommandSwitch.Start);
            // Parameter order the view reads: sender, y values, z values, an empty list, y field
            // name, z field name, empty string. The command is returned so its Results can be
            // checked.
            command.Parameters.AddRange(new object[] { sender, y.Cast<object>().ToList(), z.ToList(), new List<object>(), yField, zField, "" });
            commands.RaiseNewDataEvent(new DataEventArgs(command));
            return command;
        }

        List<double> Values(string row) => form.StructRowList[row].PlotValueList;

        [Fact]
        public void AnAddedSignalIsPlottedOverTheSecondsSinceTheViewOpened()
        {
            bool available = false;
            // The helper sets the flag through the ref parameter; staying false would mean no osci
            // answered the check.
            feed.Interpretation.singleValueHelper.RaiseOsciAvailableCheck(ref available);
            Assert.True(available);

            Add(0, 1, 1);   // range of target 1
            Add(0, -1, 1);  // cycle (a control signal)
            Add(-1, -1, 1); // temperature (a channel signal)
            // Field names follow the order the signals were added.
            Assert.Equal(new[] { "Radar.T1.Range", "Radar.Cycle", "Channel.Temperature" }, settings.ChoosenFieldList);
            feed.Cycle(3);
            feed.Cycle(4);

            // a point on adding (the last complete cycle) and one with every completed cycle after
            Assert.Equal(new[] { 20.0, 20.0, 20.0 }, Values("Radar.T1.Range"));
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, Values("Radar.Cycle"));
            // the channel signal as its last channel frame gave it (25 + cycle), sampled with them
            Assert.Equal(new[] { 27.0, 27.0, 28.0 }, Values("Channel.Temperature"));
            List<double> times = form.StructRowList["Radar.T1.Range"].PlotTimeList;
            Assert.All(times, t => Assert.InRange(t, 0, 60));
            // The x values are seconds since the view opened, so they must lie in a plausible
            // window and never go backwards.
            Assert.Equal(times.OrderBy(t => t), times);

            view.UpdateView();
            // UpdateView moves the sampled lists into the graph, one point per sampled time.
            Assert.Equal(times.Count, form.StructRowList["Radar.T1.Range"].Points);
        }

        [Fact]
        public void PlotTicksOffAndOnAndATickedSignalIsDrawn()
        {
            Add(0, -1, 1); // cycle
            var grid = (DataGridView)form.Controls.Find("gridView", true)[0];
            grid.CurrentCell = grid.Rows[0].Cells[1];
            // Adding a signal while a row is selected makes the osci rewrite the Plot cells, which
            // the click handler then reads.
            Add(0, 0, 1);  // with a row selected the osci writes the Plot cells again
            DataGridViewCell plotCell = grid.Rows[0].Cells["colChkPlot"];
            // The handler is private, so it is reached by reflection; the first click turns Plot
            // off and the second turns it back on.
            var click = typeof(StructExplorerForm).GetMethod("gridView_CellClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            foreach (bool plot in new[] { false, true })
            {
                click.Invoke(form, new object[] { grid, new DataGridViewCellEventArgs(plotCell.ColumnIndex, 0) });
                Assert.Equal(plot, form.StructRowList["Radar.Cycle"].Plot);
                plotCell.Value = plot; // the grid takes the tick
            }
            feed.Cycle(3);
            view.UpdateView();
            // the curve holds the cycle's values: 1 when added, 2 with the next completed cycle
            var scale = (Plot2DControlScale)form.Controls.Find("scalingPlot", true)[0];
            IPointList curve = scale.PlotControl.Pane.CurveList[form.StructRowList["Radar.Cycle"].GraphNumber].Points;
            // Only the cycle's own samples are drawn: 1 on adding and 2 once Cycle(3) completes
            // cycle 2.
            Assert.Equal(new[] { 1.0, 2.0 }, Enumerable.Range(0, curve.Count).Select(i => curve[i].Y));
        }

        [Fact]
        public void WithXSetToASignalTheOthersArePlottedAgainstIt()
        {
            Add(0, -1, 1); // cycle
            Add(0, 0, 1);  // range of target 0
            var grid = (DataGridView)form.Controls.Find("gridView", true)[0];
            grid.ClearSelection();
            grid.CurrentCell = grid.Rows[0].Cells[1];
            ((Button)form.Controls.Find("btnXValue", true)[0]).PerformClick();
            Assert.Equal(StructExplorerForm.XAxisPlot.Value, settings.X_axis_Plot);
            Assert.Equal("Radar.Cycle", settings.X_axis);

            feed.Cycle(3);
            feed.Cycle(4);
            Assert.All(Values("Radar.T0.Range"), v => Assert.Equal(10.0, v));
            // Only cycle values 2 and 3 appear as x, so no point taken before the switch, when x
            // was still time, is left in the list.
            Assert.Equal(new[] { 2.0, 3.0 }, form.StructRowList["Radar.T0.Range"].PlotTimeList.Distinct());
        }

        [Fact]
        public void WithXSetToAChannelSignalTheOthersArePlottedAgainstIt()
        {
            Add(-1, -1, 1); // temperature
            Add(0, 0, 1);   // range of target 0
            var grid = (DataGridView)form.Controls.Find("gridView", true)[0];
            grid.ClearSelection();
            grid.CurrentCell = grid.Rows[0].Cells[1];
            ((Button)form.Controls.Find("btnXValue", true)[0]).PerformClick();
            Assert.Equal("Channel.Temperature", settings.X_axis);

            feed.Cycle(3);
            feed.Cycle(4);
            // Temperatures 27 and 28 come from the channel frames of cycles 2 and 3.
            Assert.Equal(new[] { 27.0, 28.0 }, form.StructRowList["Radar.T0.Range"].PlotTimeList.Distinct());
        }

        [Fact]
        public void SignalsAreScaledAndUnknownOnesAreNotAdded()
        {
            Add(0, 5, 1);  // there is no target 5
            Add(7, -1, 1); // nor sensor 7
            // Unknown sensors or targets add no row and no field name.
            Assert.Empty(settings.ChoosenFieldList);

            Add(0, 1, 1);
            StructFieldRow row = form.StructRowList["Radar.T1.Range"];
            row.Division = 2;
            row.Offset = 1;
            feed.Cycle(3);
            // Scaling touches only later points: raw 20 becomes 20 × 2 + 1 = 41, while the point
            // taken on adding keeps 20 and ValueText keeps the raw "20".
            Assert.Equal(new[] { 20.0, 41.0 }, row.PlotValueList.Distinct());
            Assert.Equal("20", row.ValueText);
        }

        [Fact]
        public void ArrayPlotsFallIntoZColourClassesUntilStopped()
        {
            SFCommand command = Plot(this, new[] { 10.0, 20.0, 30.0, 40.0 }, new object[] { 0.0, 1.0, 2.0, 2.0 }, "Range", "submode");
            // One row per distinct z value, named from the z field and the value, and a true
            // result for the accepted sender.
            Assert.Equal(new object[] { true }, command.Results);
            Assert.Equal(new[] { 10.0 }, Values("submode 0"));
            Assert.Equal(new[] { 20.0 }, Values("submode 1"));
            Assert.Equal(new[] { 30.0, 40.0 }, Values("submode 2"));

            command = new SFCommand(SFCommandSwitch.Start);
            // A y field of "Stop" with empty lists ends the array plot; the result is false and
            // every class row and chosen field is removed.
            command.Parameters.AddRange(new object[] { this, new List<object>(), new List<object>(), new List<object>(), "Stop", "", "" });
            commands.RaiseNewDataEvent(new DataEventArgs(command));
            Assert.Equal(false, command.Results[0]);
            Assert.DoesNotContain(form.StructRowList.Keys, k => k.StartsWith("submode"));
            Assert.Empty(settings.ChoosenFieldList);
        }

        [Fact]
        public void ZValuesOutsideTheRangeGoToTheEndClassesOrAreHidden()
        {
            settings.NumberOfColouringClasses = 3;
            settings.ZColorMinValue = 0;
            settings.ZColorMaxValue = 10;
            // Three classes over 0..10 sit at 0, 5 and 10. z 4 falls into class 0 and z 5 into
            // class 5, while out-of-range z -3 and 12 go to the end classes.
            Plot(this, new[] { 1.0, 2.0, 3.0, 4.0 }, new object[] { -3, 4, 5, 12 }, "Range", "level");
            Assert.Equal(new[] { 1.0, 2.0 }, Values("level 0"));
            Assert.Equal(new[] { 3.0 }, Values("level 5"));
            Assert.Equal(new[] { 4.0 }, Values("level 10"));

            settings.ZColorHidePointsExceedingRange = true;
            // With hiding on, z -1 is dropped and z 7 joins class 5; earlier points stay, so class
            // 5 grows to 3, 6.
            Plot(this, new[] { 5.0, 6.0 }, new object[] { -1.0, 7.0 }, "Range", "level");
            // y and z of different length are dropped whole
            Plot(this, new[] { 8.0, 9.0 }, new object[] { 7.0 }, "Range", "level");
            Assert.Equal(new[] { 1.0, 2.0 }, Values("level 0"));
            Assert.Equal(new[] { 3.0, 6.0 }, Values("level 5"));

            // a second sender takes the plot over; the first is told so
            object other = new object();
            Plot(other, new[] { 1.0 }, new object[] { 1.0 }, "Range", "level");
            // The first sender's later plot is refused with a false result.
            Assert.Equal(new object[] { false }, Plot(this, new[] { 1.0 }, new object[] { 1.0 }, "Range", "level").Results);
        }

        [Fact]
        public void TheChosenSignalsSurviveTheDesktop()
        {
            Add(0, 1, 1);
            settings.SettingsList["Name"] = "View_StructExplorer";
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, settings);
            stream.Position = 0;
            // The binder is passed to the deserializer so it can resolve the settings types; the
            // ICANDataOsciSettings constructor is then built from the base ModuleSettings.
            var loaded = new ICANDataOsciSettings((ModuleSettings)new BinaryFormatter { Binder = new SFDeserializationBinder() }.Deserialize(stream));

            // The name is View_ICANDataOsci after loading, even though View_StructExplorer was
            // stored in the settings list.
            Assert.Equal("View_ICANDataOsci", loaded.Name);
            Assert.Equal(new[] { "Radar.T1.Range" }, loaded.ChoosenFieldList);
            StructFieldRow row = loaded.RowList["Radar.T1.Range"];
            // A chosen row keeps the sensor, target and signal IDs it was added with.
            Assert.Equal(new[] { 0, 1, 1 }, new[] { row.SensorID, row.TargetID, row.SignalID });
        }
    }

    /// <summary>
    /// The StructExplorer form on its own: fields of any object plotted by update.
    /// </summary>
    [Collection("App")]
    public class StructExplorerFormTests
    {
        public struct Inner
        {
            public float Level;
        }

        /// <summary>
        /// Holds an int, an array and a nested struct, so the tests cover plain fields, array
        /// indexes and dotted paths such as "In.Level".
        /// </summary>
        public class Block
        {
            public int Cycle;
            public double[] Peaks;
            public Inner In;
        }

        [Fact]
        public void ChosenFieldsOfAnObjectArePlottedAgainstAnotherField()
        {
            // UseInputType lets the form take its fields from the type of the object passed to
            // UpdateData.
            var settings = new StructExplorerSettings { StructType = StructExplorerSettings.UMRRDebugDataTypes.UseInputType };
            using (var form = new StructExplorerForm())
            {
                form.Settings = settings;
                form.Show();
                // The form sees an object before fields are chosen; this first object adds no
                // points, since each plot list ends up with only two entries.
                form.UpdateData(new Block { Cycle = 0, Peaks = new double[2], In = new Inner() });
                form.UpdateFieldControlList(new List<string> { "Cycle", "Peaks", "In.Level" });
                // Index 1 picks the second element: 6 and then 8.
                form.StructRowList["Peaks"].ArrayIndex = 1;
                // The plotted value is multiplied by Division: 0.5 becomes 5 and 1.5 becomes 15.
                form.StructRowList["In.Level"].Division = 10;
                settings.X_axis = "Cycle";
                settings.X_axis_Plot = StructExplorerForm.XAxisPlot.Value;

                form.UpdateData(new Block { Cycle = 1, Peaks = new[] { 5.0, 6.0 }, In = new Inner { Level = 0.5f } });
                form.UpdateData(new Block { Cycle = 2, Peaks = new[] { 7.0, 8.0 }, In = new Inner { Level = 1.5f } });

                Assert.Equal(new[] { 6.0, 8.0 }, form.StructRowList["Peaks"].PlotValueList);
                Assert.Equal(new[] { 5.0, 15.0 }, form.StructRowList["In.Level"].PlotValueList);
                Assert.Equal(new[] { 1.0, 2.0 }, form.StructRowList["In.Level"].PlotTimeList);
                form.Redraw();
                Assert.Equal(2, form.StructRowList["In.Level"].Points);

                form.UpdateData(new Block { Cycle = 3, Peaks = new[] { 9.0 }, In = new Inner() });
                // With a one-element array, index 1 is out of range and the row shows this text
                // instead of a value.
                Assert.Equal("index to high", form.StructRowList["Peaks"].ValueText);
            }
        }

        [Fact]
        public void ACurveKeepsOnlyTheLastPointsPerGraph()
        {
            // PointsPerGraph caps each curve at three points, so of five updates only cycles 3 to
            // 5 remain.
            var settings = new StructExplorerSettings { StructType = StructExplorerSettings.UMRRDebugDataTypes.UseInputType, PointsPerGraph = 3 };
            using (var form = new StructExplorerForm())
            {
                form.Settings = settings;
                form.Show();
                form.UpdateData(new Block { In = new Inner() });
                form.UpdateFieldControlList(new List<string> { "Cycle", "In.Level" });
                settings.X_axis = "Cycle";
                settings.X_axis_Plot = StructExplorerForm.XAxisPlot.Value;
                for (int cycle = 1; cycle <= 5; cycle++)
                {
                    form.UpdateData(new Block { Cycle = cycle, In = new Inner { Level = cycle * 10 } });
                }

                form.Redraw();
                Assert.Equal(new[] { 30.0, 40.0, 50.0 }, form.StructRowList["In.Level"].PlotValueList);
                Assert.Equal(new[] { 3.0, 4.0, 5.0 }, form.StructRowList["In.Level"].PlotTimeList);
                Assert.Equal(3, form.StructRowList["In.Level"].Points);
            }
        }
    }
}
