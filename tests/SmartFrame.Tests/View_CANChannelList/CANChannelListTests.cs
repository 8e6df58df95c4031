/*
 * These tests use RadarFeed to make a View_CANChannelList and feed cycles into the interpretation
 * module. Rows are then read from the DataGrid of the view's DataGridForm. One test double-clicks
 * a channel signal and checks that a View_CANSingleValue made beside it gets a window choice for
 * that signal, filled from the last data. The other checks that the Osci menu item stays hidden
 * until an OsciAvailableCheck handler reports true, and that it then raises AddSingleValueToOsci
 * for the selected row.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SmartFrame.App.Forms.ModuleForms;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.CANSingleValue;
using SmartFrame.Tests.View_SensorTargetList;
using Xunit;

namespace SmartFrame.Tests.View_CANChannelList
{
    /// <summary>
    /// View_CANChannelList made by the module manager and joined to DataPro_Interpretation, with
    /// View_CANSingleValue beside it for the single value windows.
    /// </summary>
    [Collection("App")]
    public class CANChannelListTests : IDisposable
    {
        readonly RadarFeed feed = new RadarFeed();
        readonly Modules.View.CANChannelList.View_CANChannelList view;
        readonly DataGridForm form;

        public CANChannelListTests()
        {
            // Made anew for each test, so every test gets a fresh view and form.
            view = feed.View<Modules.View.CANChannelList.View_CANChannelList>(new CANChannelListSettings());
            form = (DataGridForm)view.Window;
        }

        public void Dispose() => feed.Dispose();

        [Fact]
        public void ChannelSignalsAndADoubleClickOpensTheirSingleValueWindow()
        {
            var single = feed.View<Modules.View.CANSingleValue.View_CANSingleValue>(new CANSingleValueSettings(), 2);
            feed.Start();
            feed.Cycle(1);
            feed.Cycle(2);
            // the controller's view update timer
            view.UpdateView();
            Assert.Equal(new[] { "Supply_Voltage 12", "Temperature 27" }, RadarFeed.Rows(form.DataGridControl, 2));

            // Row 1 is Temperature. OnDoubleClick is protected, so it is invoked by reflection, as
            // a user's double-click would raise it.
            form.DataGridControl.CurrentCell = new DataGridCell(1, 2);
            typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form.DataGridControl, new object[] { EventArgs.Empty });
            var choice = ((CANSingleValueSettings)single.Settings).CANSingleValueFormSettingsList.Single().InterpretedCANDataChoiceSettings;
            // Sensor and target are -1 because channel signals belong to no sensor or target;
            // signal 1 matches the row that was clicked.
            Assert.Equal(new[] { -1, -1, 1 }, new[] { choice.SensorID, choice.TargetID, choice.SignalID });
            // filled at once from the last data
            single.UpdateView();
            var window = single.TSMIList[0].DropDownItems.Cast<ToolStripItem>().Select(i => i.Tag).OfType<CANSingleValueForm>().Single();
            Assert.Equal("Temperature", window.Text);
            Assert.Equal("27", window.Controls.Find("lblValue", true)[0].Text);
        }

        [Fact]
        public void AChannelSignalGoesToTheOsci()
        {
            feed.Start();
            feed.Cycle(1);
            SingleValueEventArgs added = null;
            feed.Interpretation.singleValueHelper.AddSingleValueToOsci += (s, e) => added = e;
            // No OsciAvailableCheck handler has answered yet, so the item is hidden.
            Assert.False(RadarFeed.MenuItem(form.DataGridControl, "Add to Osci").Available);

            feed.Interpretation.singleValueHelper.OsciAvailableCheck += (object s, ref bool available) => available = true;
            // Row 0 is Supply_Voltage, which gives signal 0 below.
            form.DataGridControl.CurrentCell = new DataGridCell(0, 1);
            RadarFeed.MenuItem(form.DataGridControl, "Add to Osci").PerformClick();
            Assert.Equal(new[] { -1, -1, 0 }, new[] { added.SensorID, added.TargetID, added.SignalID });
        }
    }
}
