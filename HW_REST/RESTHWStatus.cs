/*
 * Shows the status of REST hardware as one status line and passes its button clicks on to
 * listeners. Init takes a Data object, puts the single status control into the first line, hands
 * the data to it, and hooks the control's WPF Reinit and Settings buttons so their clicks are
 * raised again as plain events. Data holds the overall connection state, a name, a message and a
 * list of DeviceState entries; every setter raises PropertyChanged only when the value really
 * changes. The list can be changed straight away when headless, or through the WPF dispatcher
 * otherwise. DeviceState, RESTSensorState and ComHubState are change-notifying records for single
 * devices, sensors and hubs with their sensors.
 */
using SmartFrame.App;
using SmartFrame.App.Module.HW;
using SmartFrame.App.Forms.Connection;
using SmartFrame.Basic;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace SmartFrame.Modules.HW.REST
{
    public class RESTHWStatus : HWStatus
    {
        #region Properties

        /// <summary>
        /// A RESTHWControl, held as a plain UserControl: a field of the WPF-hosting type would keep
        /// this class from loading where there is no WPF (Mono).
        /// </summary>
        private UserControl StatusControl { get; set; }

        #endregion

        #region Public functions

        /// <summary>
        /// Rebuilds the status line from scratch on each call and binds it to the given data; the
        /// control is kept between calls, so only its StatusData is replaced.
        /// </summary>
        public void Init(Data statusData)
        {
            // Runs before the new line is added, so that the Add below yields the line read back
            // as HWStatusLines[0].
            this.Clear();
            // Fill entire line
            this.HWStatusLines.Add(new List<Control>());
            // Left line is status
            if (this.StatusControl == null)
            {
                // Created only on the first Init; later calls reuse this same instance.
                this.StatusControl = new RESTHWControl();
            }
            this.HWStatusLines[0].Add(this.StatusControl);
            ((RESTHWControl)this.StatusControl).StatusData = statusData;

            ((RESTHWControl)this.StatusControl).WPFControl.btnReinit.Click += BtnReinit_Click;
            ((RESTHWControl)this.StatusControl).WPFControl.btnSettings.Click += BtnSettings_Click;
        }
        #endregion

        #region Private functions
        #endregion

        #region Event handler
        public event EventHandler SettingsClicked;

        /// <summary>
        /// Turns the routed WPF click into a plain EventHandler call with EventArgs.Empty; the
        /// sender passed on is the WPF button, not this status object.
        /// </summary>
        private void BtnSettings_Click(object sender, RoutedEventArgs e)
        {
            SettingsClicked?.Invoke(sender, EventArgs.Empty);
        }

        public event EventHandler ReinitClicked;
        private void BtnReinit_Click(object sender, RoutedEventArgs e)
        {
            ReinitClicked?.Invoke(sender, EventArgs.Empty);
        }

        public event EventHandler HelpClicked;
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            HelpClicked?.Invoke(sender, EventArgs.Empty);
        }
        #endregion

        #region Inner classes

        /// <summary>
        /// Bindable model behind the status control; the control reads it through StatusData, and
        /// code elsewhere fills it.
        /// </summary>
        public class Data : INotifyPropertyChanged
        {
            // represents the overall state (not connected, read, fail...)
            private ConnectionState state;

            // represents the hardware name
            private string name;

            /// <summary>
            /// represents the active connections (e.g. "127.0.0.1/device, 192.168.24.56")
            /// </summary>
            private string aliveServerDescriptor;

            /// <summary>
            /// Set to an empty list by the constructor, so the Add, Remove and Clear helpers below
            /// have a list to work on from the start.
            /// </summary>
            private ObservableList<DeviceState> deviceStates;

            /// <summary>
            ///  represents the last message of the hardware, to get info what happens
            /// </summary>
            private string message;

            private bool areAnySensorsConnected;

            public ConnectionState State
			{
                get => state;
                set
                {
                    // Guard shared by every setter in this file: setting State to the value it
                    // already holds returns early and raises no PropertyChanged, so listeners see
                    // only real changes.
                    if (value == state)
                        return;
                    state = value;
                    NotifyPropertyChanged();
                }
            }

            public string Name
			{
                get => name;
                set
                {
                    if (value == name)
                        return;
                    name = value;
                    NotifyPropertyChanged();
                }
            }


            public string AliveServerDescriptor
            {
                get => aliveServerDescriptor;
                set
                {
                    if (value == aliveServerDescriptor)
                        return;
                    aliveServerDescriptor = value;
                    NotifyPropertyChanged();
                }
            }

            public ObservableList<DeviceState> DeviceStates
            {
                get => deviceStates;
                set
                {
                    // For the list this is a reference comparison: assigning the same instance
                    // again raises nothing, and adding or removing items never passes through this
                    // setter.
                    if (value == deviceStates)
                        return;
                    deviceStates = value;
                    NotifyPropertyChanged();
                }
            }

            public string Message
			{
                get => message;
                set
                {
                    if (value == message)
                        return;
                    message = value;
                    NotifyPropertyChanged();
                }
            }

            public bool AreAnySensorsConnected
            {
                get => areAnySensorsConnected;
                set
                {
                    if (value == areAnySensorsConnected)
                        return;
                    areAnySensorsConnected = value;
                    NotifyPropertyChanged();
                }
            }

            public Data()
			{
                DeviceStates = new ObservableList<DeviceState>();
            }

            #region Event Handling INotifyPropertyChanged

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// CallerMemberName fills in the calling member's name, so the Message setter raises
            /// PropertyChanged with "Message" without naming it.
            /// </summary>
            private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            #endregion

            /// <summary>
            /// Queues the action on the WPF dispatcher; dropped when there is no WPF application. A
            /// method of its own, so the headless paths run where there is no WPF (Mono).
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private static void BeginInvoke(Action action) => System.Windows.Application.Current?.Dispatcher.BeginInvoke(action);

            /// <summary>
            /// When headless, the list is changed at once on the calling thread. Otherwise the
            /// change is queued and this returns before the item is in the list, so a caller that
            /// reads DeviceStates right away may not see it yet.
            /// </summary>
            public void AddDeviceThreadSave(DeviceState device)
            {
                if (Program.IsHeadless)
                {
                    // Writes through the field rather than the property; both reach the same list.
                    this.deviceStates.Add(device);
                }
                else
                {
                    // With no current WPF Application, BeginInvoke drops the action, so the device
                    // is never added.
                    BeginInvoke(new Action(() =>
                    {
                        this.DeviceStates.Add(device);
                    }));
                }
            }
            /// <summary>
            /// Same split as the Add helper: removed at once when headless, otherwise queued on the
            /// dispatcher and done later.
            /// </summary>
            public void RemoveDeviceStateThreadSave(DeviceState device)
            {
                if (Program.IsHeadless)
                {
                    this.DeviceStates.Remove(device);
                }
                else
                {
                    BeginInvoke(new Action(() =>
                    {
                        this.DeviceStates.Remove(device);
                    }));
                }
            }
            /// <summary>
            /// Queued operations of equal priority run in the order they were queued, so an Add
            /// queued after this Clear survives it, and one queued before it is cleared.
            /// </summary>
            public void ClearDeviceStateThreadSave()
            {
                if (Program.IsHeadless)
                {
                    this.DeviceStates.Clear();
                }
                else
                {
                    BeginInvoke(new Action(() =>
                    {
                        this.DeviceStates.Clear();
                    }));
                }
            }
        }


        /// <summary>
        /// Change-notifying record for one device's connection settings and state;
        /// NotifyPropertyChanged comes from the INotifyPropertyChangedImpl base.
        /// </summary>
        public class DeviceState : INotifyPropertyChangedImpl
        {

            private ConnectionState state;
            private int bus;
            private UInt32 id;
            private int port;
            private UInt32 detectedSerialNumber;
            /// <summary>
            /// Starts as NetworkAddress.None, and the string fields below start empty rather than
            /// null.
            /// </summary>
            private NetworkAddress networkAddress = NetworkAddress.None;

            private string path = string.Empty;

            private string userName = string.Empty;

            private string password = string.Empty;

            private string unitType = string.Empty;
            public ConnectionState State
            {
                get => state;
                set
                {
                    if (value == state)
                        return;
                    state = value;
                    NotifyPropertyChanged();
                }
            }

            public int Bus
			{
                get => bus;
                set
                {
                    if (value == bus)
                        return;
                    bus = value;
                    NotifyPropertyChanged();
                }
            }
			public NetworkAddress NetworkAddress
            {
                get => networkAddress;
                set
                {
                    if (value == networkAddress)
                        return;
                    networkAddress = value;
                    NotifyPropertyChanged();
                }
            }


            public string Path
			{
				get => path;
				set
				{
					if (value == path)
						return;
					path = value;
					NotifyPropertyChanged();
				}
			}

			public string UserName
			{
				get => userName;
				set
				{
					if (value == userName)
						return;
					userName = value;
					NotifyPropertyChanged();
				}
			}

			public string Password
			{
				get => password;
				set
				{
					if (value == password)
						return;
					password = value;
					NotifyPropertyChanged();
				}
			}

            public string UnitType
            {
                get => unitType;
                set
                {
                    if (value == unitType)
                        return;
                    unitType = value;
                    NotifyPropertyChanged();
                }
            }

            /// <summary>
            /// ClientID is stored in the field named id.
            /// </summary>
            public UInt32 ClientID
            {
                get => id;
                set
                {
                    if (value == id)
                        return;
                    id = value;
                    NotifyPropertyChanged();
                }
            }

            public int Port
            {
                get => port;
                set
                {
                    if (value == port)
                        return;
                    port = value;
                    NotifyPropertyChanged();
                }
            }

            /// <summary>
            /// The same change guard as the other setters, written as an inequality check.
            /// </summary>
            public UInt32 DetectedSerialNumber
            {
                get => detectedSerialNumber;
                set
                {
                    if (this.detectedSerialNumber != value)
                    {
                        this.detectedSerialNumber = value;
                        NotifyPropertyChanged();
                    }
                }
            }   
        }

        /// <summary>
        /// Adds a SerialNumber of its own beside the inherited DetectedSerialNumber; the two are
        /// stored and notified separately.
        /// </summary>
        public class RESTSensorState : DeviceState
        {
            private UInt32 serialNumber;

            public UInt32 SerialNumber
            {
                get => serialNumber;
                set
                {
                    if (serialNumber != value)
                    {
                        serialNumber = value;
                        NotifyPropertyChanged();
                    }
                }
            }
        }

        public class ComHubState : DeviceState
        {
            private ObservableList<RESTSensorState> subSensorStates;
            /// <summary>
            /// Like the Data list, it is compared by reference, so only swapping in a different
            /// list instance raises PropertyChanged.
            /// </summary>
            public virtual ObservableList<RESTSensorState> SubSensorStates
            {
                get => subSensorStates;
                set
                {
                    if (value == subSensorStates)
                        return;
                    subSensorStates = value;
                    NotifyPropertyChanged();
                }
            }

            /// <summary>
            /// Starts every hub with an empty sensor list, set through the property, so a new
            /// ComHubState raises one PropertyChanged for SubSensorStates while it is being built.
            /// </summary>
            public ComHubState()
            {
                SubSensorStates = new ObservableList<RESTSensorState>();
            }

        }


        #endregion
    }
}
