/*
 * Lets the user choose an unused sensor key (0 to 31), a sensor ID, a bus number and, optionally,
 * a mapped TMIB for a new sensor. The constructor fills both combo boxes and stores the map of IDs
 * already used on each bus. Every change of ID or bus reruns checkAssignment, which blocks Create
 * while that pair is taken. Create copies the choices into the public properties, sets
 * DialogResult to Yes and hides the form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SmartFrame.Modules.View.TMConfigurator.Controls {
    public partial class CreateNewSensorDialog : Form {
        public Int32 SensorKey { get; set; }
        public Int32 SensorID { get; set; }
        public Int32 BusNr { get; set; }
        private Dictionary<Int32, List<Int32>> IDsOnBus { get; set; }
        public List<Int32> TMIBs { get; set; }
        /// <summary>
        /// Stays -1 when the TMIB list is empty, because the combo is then disabled and its
        /// selection never changes.
        /// </summary>
        public Int32 SelectedTMIB { get; set; } = -1;

        public CreateNewSensorDialog() {
            InitializeComponent();
        }

        public CreateNewSensorDialog(Int32[] sensorKeys, Dictionary<Int32, List<Int32>> idsOnBus, List<Int32> tmibs) : this() {
            // Lists only keys absent from sensorKeys. For example, keys {0, 2} leave 1, 3, 4 and
            // so on up to 31.
            for(Int32 i = 0; i < 32; i++) {
                if(!sensorKeys.Contains(i)) {
                    this.dropDownSensorKey.Items.Add(i);
                }
            }
            this.dropDownSensorKey.SelectedIndex = 0;
            this.SensorID = 0;
            this.BusNr = 1;
            this.IDsOnBus = idsOnBus;
            this.TMIBs = tmibs;
            foreach(Int32 t in TMIBs) {
                cbMappedTMIB.Items.Add(t);
            }
            if(TMIBs.Count > 0) {
                cbMappedTMIB.SelectedIndex = 0;
            }
            else {
                cbMappedTMIB.Enabled = false;
            }
            // Runs once at startup because the starting bus 1 with ID 0 may already be in use.
            // IDsOnBus must be set before this call.
            this.checkAssignment();
        }

        private void btnCreate_Click(Object sender, EventArgs e) {
            this.SensorKey = (Int32) (this.dropDownSensorKey.SelectedItem);
            this.SensorID = (Int32) (this.nudSensorID.Value);
            this.BusNr = (Int32) (this.nudBusNr.Value);
            this.DialogResult = DialogResult.Yes;
            // Hides instead of closing, so the caller can still read the properties.
            this.Hide();
        }

        private void btnCancel_Click(Object sender, EventArgs e) {
            this.Hide();
        }

        private void CreateNewSensorDialog_FormClosing(Object sender, FormClosingEventArgs e) {
            this.Hide();
        }

        private void CreateNewSensorDialog_FormClosed(Object sender, FormClosedEventArgs e) {
        }

        private void checkAssignment() {
            // Checks for the key first, so a bus with no recorded sensors counts as free.
            if(this.IDsOnBus.ContainsKey((Int32) (this.nudBusNr.Value)) && this.IDsOnBus[(Int32) (this.nudBusNr.Value)].Contains((Int32) this.nudSensorID.Value)) {
                this.btnCreate.Enabled = false;
                this.lblError.Visible = true;
            }
            else {
                this.btnCreate.Enabled = true;
                this.lblError.Visible = false;
            }
        }

        private void nudSensorID_ValueChanged(Object sender, EventArgs e) {
            checkAssignment();
        }

        private void nudBusNr_ValueChanged(Object sender, EventArgs e) {
            checkAssignment();
        }

        private void cbMappedTMIB_Format(Object sender, ListControlConvertEventArgs e) {
            // Changes only the displayed text: item 5 shows as "TMIB_5", while SelectedItem stays
            // the integer.
            e.Value = "TMIB_" + e.ListItem;
        }

        private void cbMappedTMIB_SelectedIndexChanged(Object sender, EventArgs e) {
            this.SelectedTMIB = (Int32) cbMappedTMIB.SelectedItem;
        }
    }
}
