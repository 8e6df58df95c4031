/*
 * Shows the connection status of a UDP Ethernet hardware module as one status line and forwards
 * its button clicks as plain events. Init rebuilds the base status lines with a single row holding
 * one control, which is created once per instance and reused, then binds a Data object to it. Data
 * raises PropertyChanged only when a value actually changes. Its device list changes run directly
 * when headless and otherwise on the WPF dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;
using SmartFrame.App;
using SmartFrame.App.Forms;
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Module.HW;
using SmartFrame.Basic;
using SmartFrame.Modules.HW.MoxaOnCell;

namespace SmartFrame.Modules.HW.SMSEthernet
{
    public class EthUDPHWStatus : HWStatus
    {
        #region Events
        /// <summary>
        /// Raised with the WPF button as sender and EventArgs.Empty, after the routed click is
        /// turned into a plain EventHandler call.
        /// </summary>
        public event EventHandler SettingsClicked;
        public event EventHandler ReinitClicked;
        public event EventHandler HelpClicked;
        #endregion

        #region Properties
        /// <summary>
        /// An EthUDPHWControl, held as a plain UserControl: a field of the WPF-hosting type would
        /// keep this class from loading where there is no WPF (Mono).
        /// </summary>
        private System.Windows.Forms.UserControl StatusControl { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Call after the status data exists; the control shows whatever Data instance is passed,
        /// so later changes to that instance reach the view through its change notifications.
        /// </summary>
        public void Init(Data statusData)
        {
            base.Clear();
            // This new list must become HWStatusLines[0], since the control is added at index 0
            // below.
            base.HWStatusLines.Add(new List<System.Windows.Forms.Control>());

            // Created only on the first Init; later calls add the same control to the fresh line
            // instead of building a new one.
            if (StatusControl == null)
            {
                StatusControl = new EthUDPHWControl();
            }
            // The casts that follow succeed only because StatusControl is assigned nowhere but
            // above, always with an EthUDPHWControl.
            base.HWStatusLines[0].Add(StatusControl);
            ((EthUDPHWControl)StatusControl).StatusData = statusData;

            ((EthUDPHWControl)StatusControl).WPFControl.btnReinit.Click += BtnReinit_Click;
            ((EthUDPHWControl)StatusControl).WPFControl.btnSettings.Click += BtnSettings_Click;
        }

        #endregion

        #region Buttons
        private void BtnSettings_Click(object sender, RoutedEventArgs e)
        {
            SettingsClicked?.Invoke(sender, EventArgs.Empty);
        }
        private void BtnReinit_Click(object sender, RoutedEventArgs e)
        {
            ReinitClicked?.Invoke(sender, EventArgs.Empty);
        }
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            HelpClicked?.Invoke(sender, EventArgs.Empty);
        }
        #endregion

        #region Data
        /// <summary>
        /// Bindable model for the status control: each setter compares with the stored value and
        /// notifies only on a change, so setting the same value twice raises one event.
        /// </summary>
        public class Data : INotifyPropertyChanged
        {
            #region Properties
            private ConnectionState state;
            public ConnectionState State
            {
                get => state;
                set
                {
                    if (value != state)
                    {
                        state = value;
                        NotifyPropertyChanged();
                    }
                }
            }
            private string name;
            public string Name
            {
                get => name;
                set
                {
                    if (value != name)
                    {
                        name = value;
                        NotifyPropertyChanged();
                    }
                }
            }
            private string aliveServerDescriptor;
            public string AliveServerDescriptor
            {
                get => aliveServerDescriptor;
                set
                {
                    if (value != aliveServerDescriptor)
                    {
                        aliveServerDescriptor = value;
                        NotifyPropertyChanged();
                    }
                }
            }
            private string aliveMulticastDescriptor;
            public string AliveMulticastDescriptor
            {
                get => aliveMulticastDescriptor;
                set
                {
                    if (value != aliveMulticastDescriptor)
                    {
                        aliveMulticastDescriptor = value;
                        NotifyPropertyChanged();
                    }
                }
            }
            private ObservableList<DeviceState> deviceStates;

            /// <summary>
            /// Compared by reference: assigning a new list raises PropertyChanged, while adding to
            /// the current list relies on the list's own notifications.
            /// </summary>
            public ObservableList<DeviceState> DeviceStates
            {
                get => deviceStates;
                set
                {
                    if (value != deviceStates)
                    {
                        deviceStates = value;
                        NotifyPropertyChanged();
                    }
                }
            }
            private string message;
            public string Message
            {
                get => message;
                set
                {
                    if (value != message)
                    {
                        message = value;
                        NotifyPropertyChanged();
                    }
                }
            }
            private bool areAnySensorsConnected;

            public bool AreAnySensorsConnected
            {
                get => areAnySensorsConnected;
                set
                {
                    if (value != areAnySensorsConnected)
                    {
                        areAnySensorsConnected = value;
                        NotifyPropertyChanged();
                    }
                }
            }
            /// <summary>
            /// Starts with an empty list, so the ThreadSave methods never find DeviceStates null
            /// unless it is later set to null.
            /// </summary>
            public Data()
            {
                DeviceStates = new ObservableList<DeviceState>();
            }

            #endregion

            #region Functions
            /// <summary>
            /// Headless runs have no dispatcher, so the add happens at once on the calling thread;
            /// otherwise it is queued for the UI thread.
            /// </summary>
            public void AddDeviceThreadSave(DeviceState device)
            {
                if (Program.IsHeadless)
                {
                    deviceStates.Add(device);
                }
                else
                {
                    DispatchToUI(new Action(() => { DeviceStates.Add(device); }));
                }
            }
            public void RemoveDeviceStateThreadSave(DeviceState device)
            {

                if (Program.IsHeadless)
                {
                    DeviceStates.Remove(device);
                }
                else
                {
                    // Queued rather than run, so DeviceStates may still hold the device when this
                    // method returns.
                    DispatchToUI(new Action(() => { DeviceStates.Remove(device); }));
                }
            }
            public void ClearDeviceStateThreadSave()
            {
                if (Program.IsHeadless)
                {
                    DeviceStates.Clear();
                }
                else
                {
                    DispatchToUI(new Action(() => { DeviceStates.Clear(); }));
                }
            }
            /// <summary>
            /// Runs the action on the WPF dispatcher. A method of its own: where there is no WPF
            /// (Mono, headless) the callers must compile without it.
            /// </summary>
            private static void DispatchToUI(Action action)
            {
                // BeginInvoke queues the action and returns without waiting; when
                // Application.Current is null the action is never run, so the list stays
                // unchanged.
                Application.Current?.Dispatcher.BeginInvoke(action);
            }
            #endregion
            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// CallerMemberName fills in the calling setter's name, e.g. setting Name raises
            /// PropertyChanged with "Name".
            /// </summary>
            private void NotifyPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public class DeviceState : MoxaHWDeviceState
        {
            #region Properties
            /// <summary>
            /// Starts at 255 until a real ID is assigned; setting 255 again raises no notification.
            /// </summary>
            private UInt32 clientID = 255;
            public UInt32 ClientID
            {
                get => clientID;
                set
                {
                    if (value != clientID)
                    {
                        clientID = value;
                        // The name is passed explicitly with nameof, so the event carries
                        // "ClientID".
                        NotifyPropertyChanged(nameof(ClientID));
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Adds no members of its own and behaves exactly as DeviceState.
        /// </summary>
        public class TMIBState : DeviceState
        {

        }
        #endregion
    }
}
