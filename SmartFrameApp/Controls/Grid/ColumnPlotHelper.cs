using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module.View;

namespace SmartFrame.App.Controls.Grid
{
    /// <summary>
    /// Lets the user choose grid columns whose values (one per row) go to the osci as an array
    /// plot: the first chosen column gives y, the second z (colour classes), the third x. The
    /// chirp string names a column that holds the last chirp (the sensor's sub mode) for each row.
    /// </summary>
    public class ColumnPlotHelper
    {
        private static readonly string[] roles = { "y", "z", "x" };
        private readonly DataGridControl2 grid;
        private readonly TDataSource<SFCommand> commandOutput;
        private readonly ToolStripMenuItem tsmiPlotArray = new ToolStripMenuItem("Plot columns in osci");
        private readonly Dictionary<string, List<object>> valueLists = new Dictionary<string, List<object>>();

        public ColumnPlotHelper(DataGridControl2 grid, TDataSource<SFCommand> commandOutput, string chirpString)
        {
            this.grid = grid;
            this.commandOutput = commandOutput;
            ChirpString = chirpString;
            grid.GridContextMenu.Items.Add(tsmiPlotArray);
        }

        public DataGridSelectionViewSettings Settings { get; set; }

        public string ChirpString { get; private set; }

        public int LastChirp { get; set; }

        /// <summary>
        /// Fills the menu with the grid's columns and the chirp; chosen ones are checked and show
        /// their role.
        /// </summary>
        public void cmsPlotArrayChoice_Opening(object sender, CancelEventArgs e)
        {
            tsmiPlotArray.DropDownItems.Clear();
            if (Settings == null)
            {
                return;
            }
            List<string> names = new List<string>();
            for (int i = 1; grid.GetColumnName(i) != null; i++)
            {
                names.Add(grid.GetColumnName(i));
            }
            names.Add(ChirpString);
            foreach (string name in names)
            {
                int role = Settings.ChoosenArrayPlotFields.IndexOf(name);
                ToolStripMenuItem item = new ToolStripMenuItem(role < 0 ? name : name + " (" + roles[role] + ")") { Checked = role >= 0, Tag = name };
                item.Click += PlotArrayItem_Click;
                tsmiPlotArray.DropDownItems.Add(item);
            }
        }

        private void PlotArrayItem_Click(object sender, EventArgs e)
        {
            string name = (string)((ToolStripMenuItem)sender).Tag;
            if (!Settings.ChoosenArrayPlotFields.Remove(name) && Settings.ChoosenArrayPlotFields.Count < roles.Length)
            {
                Settings.ChoosenArrayPlotFields.Add(name);
            }
            SetBackgroundColorOfPlotArrayColumns();
            if (Settings.ChoosenArrayPlotFields.Count == 0)
            {
                SendOutArrayPlotLists(false);
            }
        }

        public void SetBackgroundColorOfPlotArrayColumns()
        {
            foreach (SFDataGridColumnStyle column in Settings.DataGridControlSettings.TableStyle.Columns)
            {
                column.BackColor = Settings.ChoosenArrayPlotFields.Contains(column.MappingName) ? Color.DarkSlateBlue : Color.Empty;
            }
            grid.Invalidate();
        }

        public void ClearValueLists()
        {
            valueLists.Clear();
        }

        /// <summary>
        /// Keeps the value of a chosen column (and the chirp with the first chosen column); false
        /// when the value is no number.
        /// </summary>
        public bool AddToArrayPlotList(string name, object value)
        {
            List<string> fields = Settings.ChoosenArrayPlotFields;
            if (!fields.Contains(name))
            {
                return true;
            }
            double number;
            try
            {
                number = Convert.ToDouble(value);
            }
            catch (Exception)
            {
                return false;
            }
            ValueList(name).Add(number);
            if (fields.Contains(ChirpString) && name == fields.Find(field => field != ChirpString))
            {
                ValueList(ChirpString).Add((double)LastChirp);
            }
            return true;
        }

        /// <summary>
        /// Sends the kept values to the osci (SFCommand Start); without run the osci ends the plot.
        /// </summary>
        public void SendOutArrayPlotLists(bool run)
        {
            List<string> fields = Settings.ChoosenArrayPlotFields;
            if (commandOutput == null || (run && fields.Count == 0))
            {
                return;
            }
            SFCommand command = new SFCommand(SFCommandSwitch.Start);
            command.Parameters.Add(this);
            for (int i = 0; i < roles.Length; i++)
            {
                command.Parameters.Add(run && i < fields.Count ? ValueList(fields[i]) : new List<object>());
            }
            command.Parameters.Add(run ? fields[0] : "Stop");
            command.Parameters.Add(run && fields.Count > 1 ? fields[1] : string.Empty);
            command.Parameters.Add(run && fields.Count > 2 ? fields[2] : string.Empty);
            commandOutput.RaiseNewDataEvent(new DataEventArgs(command));
        }

        private List<object> ValueList(string name)
        {
            List<object> list;
            if (!valueLists.TryGetValue(name, out list))
            {
                list = new List<object>();
                valueLists[name] = list;
            }
            return list;
        }
    }
}
