using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using SmartFrame.Basic;

namespace SmartFrame.Modules.View.DataRecorder
{
    /// <summary>
    /// One DataRecorderDevicePanel per recorder and the number of commands waiting to be sent. The
    /// panels' DataRecorderCommand events bubble up through this control.
    /// </summary>
    public partial class DevicesControl : UserControl, IDisposable
    {
        private ObservableDictionary<int, DataRecorderDevice> devices;
        private int outputQueueCount;
        private bool isCustomFilterEnabled = true;

        public DevicesControl()
        {
            InitializeComponent();
            OutputQueueCount = 0;
        }

        public event DataRecorderCommandEventHandler DataRecorderCommand
        {
            add { AddHandler(DataRecorderDevicePanel.DataRecorderCommandEvent, value); }
            remove { RemoveHandler(DataRecorderDevicePanel.DataRecorderCommandEvent, value); }
        }

        /// <summary>
        /// May be set from any thread; the panels are rebuilt on the dispatcher.
        /// </summary>
        public ObservableDictionary<int, DataRecorderDevice> Devices
        {
            get { return devices; }
            set
            {
                devices = value;
                List<DataRecorderDevice> list = value == null ? new List<DataRecorderDevice>() : value.Values.ToList();
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    spDevices.Children.Clear();
                    foreach (DataRecorderDevice device in list)
                        spDevices.Children.Add(new DataRecorderDevicePanel { DataRecorderDevice = device, IsCustomFilterEnabled = isCustomFilterEnabled });
                }));
            }
        }

        public int OutputQueueCount
        {
            get { return outputQueueCount; }
            set
            {
                outputQueueCount = value;
                tbOutputQueueCount.Text = Properties.Resources.OutputQueueLabel + ": " + value;
            }
        }

        /// <summary>
        /// Whether the panels show the custom message filter; may be set from any thread.
        /// </summary>
        public bool IsCustomFilterEnabled
        {
            get { return isCustomFilterEnabled; }
            set
            {
                isCustomFilterEnabled = value;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    foreach (DataRecorderDevicePanel panel in spDevices.Children.OfType<DataRecorderDevicePanel>())
                        panel.IsCustomFilterEnabled = value;
                }));
            }
        }

        public void Dispose()
        {
            devices = null;
            spDevices.Children.Clear();
        }
    }
}
