/*
 * Tests View_SensorStatus fed by a RadarFeed, which builds DataPro_Interpretation from a generated
 * CAN specification and docks the view in the main window. The view is joined before feed.Start,
 * because starting the interpretation loads the specification and announces it to the views
 * already joined. Each test then pushes radar cycles as CAN frames and reads the grid's rows or
 * context menu. Dispose closes the windows and deletes the feed's temporary directory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SmartFrame.App.Forms.ModuleForms;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Tests.View_SensorTargetList;
using Xunit;

namespace SmartFrame.Tests.View_SensorStatus
{
    /// <summary>
    /// View_SensorStatus made by the module manager and joined to DataPro_Interpretation.
    /// </summary>
    [Collection("App")]
    public class SensorStatusTests : IDisposable
    {
        readonly RadarFeed feed = new RadarFeed();
        readonly DataGridSelectionForm form;

        public SensorStatusTests()
        {
            form = (DataGridSelectionForm)feed.View<Modules.View.SensorStatus.View_SensorStatus>(new SensorStatusSettings()).Window;
            feed.Start();
        }

        public void Dispose() => feed.Dispose();

        [Fact]
        public void StatusSignalsOfTheSelectedSensorShowADashUntilReceived()
        {
            Assert.Equal(new[] { "Radar" }, form.ChooseDataSourceList.Items.Cast<string>());
            // Rows with 2 cells gives each row's signal name and value; a dash stands where no
            // value has arrived yet.
            Assert.Equal(new[] { "Object_Number_Of_Objects -", "Cycle -", "Sensor_SubMode -", "Error_Flags -" }, RadarFeed.Rows(form.DataGridControl, 2));

            feed.Cycle(1);
            feed.Cycle(2);
            // the health message never came
            Assert.Equal(new[] { "Object_Number_Of_Objects 2", "Cycle 1", "Sensor_SubMode 3", "Error_Flags -" }, RadarFeed.Rows(form.DataGridControl, 2));
        }

        [Fact]
        public void DataFromTheReplayThreadIsWrittenOnTheWindowsThread()
        {
            var target = (DynColDataGridSelectionForm)feed.View<Modules.View.SensorTargetList.View_SensorTargetList>(new SensorTargetListSettings()).Window;
            // Start runs again so the view joined after the first start also gets the
            // specification.
            feed.Start();
            var writers = new List<int>();
            foreach (DataGridForm grid in new DataGridForm[] { form, target })
            {
                ((DataTable)grid.DataGridControl.DataSource).RowChanged += (s, e) => writers.Add(Thread.CurrentThread.ManagedThreadId);
            }
            // Frames are pushed from another thread; Join and then DoEvents let any writes queued
            // to the window thread run before the rows are read.
            var replay = new Thread(() => { feed.Cycle(1); feed.Cycle(2); });
            replay.Start();
            replay.Join();
            Application.DoEvents();

            Assert.Equal("Cycle 1", RadarFeed.Rows(form.DataGridControl, 2)[1]);
            // Target 0's range 0x03E8 = 1000 × 0.01 gives 10 m, and its speed 0x000A = 10 × 0.1
            // gives 1 m/s; target 1's 0xFFF6 = -10 gives -1 m/s.
            Assert.Equal(new[] { "0 10 1 80", "1 20 -1 90" }, RadarFeed.Rows(target.DataGridControl));
            Assert.Equal(new[] { Thread.CurrentThread.ManagedThreadId }, writers.Distinct());
        }

        [Fact]
        public void AStatusSignalGoesToTheOsciOnlyWhenOneIsThere()
        {
            feed.Cycle(1);
            feed.Cycle(2);
            SingleValueEventArgs added = null;
            feed.Interpretation.singleValueHelper.AddSingleValueToOsci += (s, e) => added = e;
            // No OsciAvailableCheck handler has been added yet, so the item stays unavailable.
            Assert.False(RadarFeed.MenuItem(form.DataGridControl, "Add to Osci").Available);

            feed.Interpretation.singleValueHelper.OsciAvailableCheck += (object s, ref bool available) => available = true;
            ToolStripItem item = RadarFeed.MenuItem(form.DataGridControl, "Add to Osci");
            Assert.True(item.Available);
            // Row 1 holds the Cycle signal, so the event names sensor 0, no target (-1) and signal
            // 1.
            form.DataGridControl.CurrentCell = new DataGridCell(1, 2);
            item.PerformClick();
            Assert.Equal(new[] { 0, -1, 1 }, new[] { added.SensorID, added.TargetID, added.SignalID });
        }
    }
}
