/*
 * Checks the sensor target list view as the module manager builds it on a RadarFeed. The
 * constructor asks the feed for the view with default settings, takes its window as the selection
 * form and only then starts the feed. Each test pushes numbered cycles through the feed and reads
 * the grid back, or clicks its context menu items by name. xUnit makes a new instance per test, so
 * every test starts with its own feed, view and form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SmartFrame.App.Forms.ModuleForms;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.DataPro.Interpretation;
using Xunit;

namespace SmartFrame.Tests.View_SensorTargetList
{
    /// <summary>
    /// View_SensorTargetList made by the module manager and joined to DataPro_Interpretation.
    /// </summary>
    [Collection("App")]
    public class SensorTargetListTests : IDisposable
    {
        /// <summary>
        /// Shared by the view, the form and every cycle; disposed after each test.
        /// </summary>
        readonly RadarFeed feed = new RadarFeed();
        readonly Modules.View.SensorTargetList.View_SensorTargetList view;
        readonly DynColDataGridSelectionForm form;

        public SensorTargetListTests()
        {
            view = feed.View<Modules.View.SensorTargetList.View_SensorTargetList>(new SensorTargetListSettings());
            // The cast throws InvalidCastException if the view's window is of any other form type.
            form = (DynColDataGridSelectionForm)view.Window;
            feed.Start();
        }

        public void Dispose() => feed.Dispose();

        [Fact]
        public void ARowPerTargetAndAColumnPerSignalUntilReset()
        {
            // Two cycles pass before the grid is read; the expected rows are the ones present
            // after both.
            feed.Cycle(1);
            feed.Cycle(2);
            // Indexes 1 to 4 skip grid column 0, which holds no signal.
            Assert.Equal(new[] { "Object_Number", "Range", "Speed", "Probability" }, Enumerable.Range(1, 4).Select(form.DataGridControl.GetColumnName));
            Assert.Equal(new[] { "0 10 1 80", "1 20 -1 90" }, RadarFeed.Rows(form.DataGridControl));

            // a shorter list leaves no rows of the longer one
            feed.Cycle(3, targets: 1);
            // Cycles 3 and 4 carry one target, so the second target's row must disappear, not keep
            // its old values.
            feed.Cycle(4, targets: 1);
            Assert.Equal(new[] { "0 10 1 80" }, RadarFeed.Rows(form.DataGridControl));

            // After the reset click the grid is empty, and one default cycle is expected to fill
            // only the first target's row.
            RadarFeed.MenuItem(form.DataGridControl, "resetValuesTSMI").PerformClick();
            Assert.Empty(RadarFeed.Rows(form.DataGridControl));
            feed.Cycle(5);
            Assert.Equal(new[] { "0 10 1 80" }, RadarFeed.Rows(form.DataGridControl));
        }

        [Fact]
        public void ACellGoesToTheOsciAndChosenColumnsAsArrayPlot()
        {
            var commands = new List<SFCommand>();
            ((TDataSource<SFCommand>)view.DataInterfaces[1]).NewDataEvent += (s, e) => commands.Add((SFCommand)e.NewData);
            SingleValueEventArgs added = null;
            feed.Interpretation.singleValueHelper.AddSingleValueToOsci += (s, e) => added = e;
            // The ref flag is set so that the osci counts as available when the menu item asks.
            feed.Interpretation.singleValueHelper.OsciAvailableCheck += (object s, ref bool available) => available = true;
            feed.Cycle(1);
            feed.Cycle(2);

            // the first grid column holds no signal: cell (1, 3) is signal 2 of target 1
            form.DataGridControl.CurrentCell = new DataGridCell(1, 3);
            RadarFeed.MenuItem(form.DataGridControl, "Add cell value to osci").PerformClick();
            // Cell (1, 3) is row 1 and grid column 3, giving sensor 0, target 1, signal 2.
            Assert.Equal(new[] { 0, 1, 2 }, new[] { added.SensorID, added.TargetID, added.SignalID });

            // y: Range, z: the chirp (sub mode) of each target
            var plot = (ToolStripMenuItem)RadarFeed.MenuItem(form.DataGridControl, "Plot columns in osci");
            // Range is chosen first and becomes the y column; submode, chosen next, becomes z.
            plot.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Range").PerformClick();
            RadarFeed.MenuItem(form.DataGridControl, "Plot columns in osci");
            plot.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "submode").PerformClick();
            feed.Cycle(3);
            SFCommand command = commands.Last();
            Assert.Equal(SFCommandSwitch.Start, command.Command);
            // Parameters 1 to 3 hold one value per target for each column: Range gives 10 and 20,
            // submode 3 and 3, and the third list stays empty because no third column is chosen.
            Assert.Equal(new object[] { 10.0, 20.0 }, (List<object>)command.Parameters[1]);
            Assert.Equal(new object[] { 3.0, 3.0 }, (List<object>)command.Parameters[2]);
            Assert.Empty((List<object>)command.Parameters[3]);
            Assert.Equal(new object[] { "Range", "submode", "" }, command.Parameters.Skip(4));

            // no column chosen any more: the osci is told to stop
            RadarFeed.MenuItem(form.DataGridControl, "Plot columns in osci");
            // Once chosen, the entries carry their axis, such as "(y)", and clicking them again
            // clears the choice.
            plot.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Range (y)").PerformClick();
            RadarFeed.MenuItem(form.DataGridControl, "Plot columns in osci");
            plot.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "submode (y)").PerformClick();
            Assert.Equal("Stop", commands.Last().Parameters[4]);
        }
    }
}
