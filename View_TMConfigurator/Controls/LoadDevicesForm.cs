/*
 * Modal dialog that either overrides all settings or imports only checked devices. The caller sets
 * Devices, shows the form, then reads DialogResult, IsMergeSelected and CheckedDevices. These stay
 * readable because the buttons hide the form rather than close it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using SmartFrame.Modules.View.TMConfigurator.Settings;

namespace SmartFrame.Modules.View.TMConfigurator.Controls
{
    public partial class LoadDevicesForm : Form
    {
        public BindingList<SpecificSensorSettings> Devices
        {
            get { return devices; }
            // Also binds the new list to the checked list box.
            set
            {
                this.devices = value;
                clbDevices.DataSource = value;
            }
        }
        public bool IsMergeSelected { get; set; }

        public IEnumerable<SpecificSensorSettings> CheckedDevices => clbDevices.CheckedItems.Cast<SpecificSensorSettings>();

        BindingList<SpecificSensorSettings> devices = new BindingList<SpecificSensorSettings>();

        public LoadDevicesForm()
        {
            IsMergeSelected = false;
            InitializeComponent();
            this.Shown += LoadDevicesForm_Shown;
        }

        /// <summary>
        /// Rebinds when the form appears; any binding error is swallowed.
        /// </summary>
        private void LoadDevicesForm_Shown(object sender, EventArgs e)
        {
            try
            {
                clbDevices.DataSource = Devices;
            }
            catch { }
        }

        private void OnbtnImportClicked(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            this.Hide();
        }

        private void OnbtnCancelClicked(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
             
            this.Hide();
        }

        /// <summary>
        /// Shared by both radio buttons, so the device list is enabled only in merge mode.
        /// </summary>
        private void OnrbCheckedChanged(object sender, EventArgs e)
        {
            clbDevices.Enabled = rbMerge.Checked;
            IsMergeSelected = rbMerge.Checked;
        }
    }
}
