/*
 * Builds the MoxaOnCell hardware status display and the data it shows. MoxaHWStatus.Init puts one
 * MoxaHWControl into the first status line, hands it a MoxaHWStatusData and turns the view's
 * settings, reinit and change-ID button clicks into plain events. MoxaHWStatusData carries the
 * overall state, name, message and a list of MoxaHWDeviceState objects, each with its own list of
 * MoxaHWSensorState objects, and every class raises PropertyChanged so the WPF controls can bind
 * to it. Changes to the device list go through the ThreadSave methods, which post the change to
 * the WPF dispatcher unless the program runs headless. MoxaHWTMIBState starts with a preset set of
 * sensor entries.
 */
using SmartFrame.App.Module.HW;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace SmartFrame.Modules.HW.MoxaOnCell
{
    /// <summary>
    /// Represents a class with required functions for reporting the hw status as required by the SmartInspect module <see cref="HWModule"/>
    /// </summary>
    public class MoxaHWStatus : HWStatus
    {
        /// <summary>
        /// Kept across Init calls, so the same control and its element host are reused instead of
        /// rebuilt. A MoxaHWControl, held as a plain UserControl: a field of the WPF-hosting type
        /// would keep this class from loading where there is no WPF (Mono).
        /// </summary>
        private System.Windows.Forms.UserControl StatusControl { get; set; }

        /// <summary>
        /// Clears the old lines and adds a new line containing a <see cref="MoxaHWControl"/> with the given parameters
        /// </summary>
        /// <param name="statusData"></param>
        public void Init(MoxaHWStatusData statusData)
        {
            Clear();
            // Init can be called repeatedly; after Clear, this adds the line that index 0 refers
            // to below, which holds only if Clear left HWStatusLines empty.
            HWStatusLines.Add(new List<System.Windows.Forms.Control>());
            // The control is created on the first call only and reused afterwards, so later calls
            // just swap in the new status data.
            if (StatusControl == null)
            {
                StatusControl = new MoxaHWControl();
            }
            // Each button handler below is removed before it is added again. Removing a handler
            // that is not attached does nothing, and removal matches the same target and method,
            // so any number of Init calls leaves exactly one subscription per button.
            HWStatusLines[0].Add(StatusControl);
            ((MoxaHWControl)StatusControl).StatusData = statusData;

            ((MoxaHWControl)StatusControl).WPFControl.btnReinit.Click -= new System.Windows.RoutedEventHandler(this.BtnReinit_Click);
            ((MoxaHWControl)StatusControl).WPFControl.btnSettings.Click -= new System.Windows.RoutedEventHandler(this.BtnSettings_Click);
            ((MoxaHWControl)StatusControl).WPFControl.btnChangeID.Click -= new System.Windows.RoutedEventHandler(this.BtnChangeID_Click);
            ((MoxaHWControl)StatusControl).WPFControl.btnReinit.Click += new System.Windows.RoutedEventHandler(this.BtnReinit_Click);
            ((MoxaHWControl)StatusControl).WPFControl.btnSettings.Click += new System.Windows.RoutedEventHandler(this.BtnSettings_Click);
            ((MoxaHWControl)StatusControl).WPFControl.btnChangeID.Click += new System.Windows.RoutedEventHandler(this.BtnChangeID_Click);
        }

        /// <summary>
        /// The three click handlers pass on the clicked button as sender with EventArgs.Empty,
        /// dropping the routed event data; with no subscriber the click is ignored.
        /// </summary>
        private void BtnSettings_Click(object sender, RoutedEventArgs e)
        {
            SettingsClicked?.Invoke(sender, EventArgs.Empty);
        }

        private void BtnReinit_Click(object sender, RoutedEventArgs e)
        {
            ReinitClicked?.Invoke(sender, EventArgs.Empty);
        }

        private void BtnChangeID_Click(object sender, RoutedEventArgs e)
        {
            ChangeIDsClicked?.Invoke(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Called whenever the Clicked
        /// </summary>
        public event EventHandler SettingsClicked;

        /// <summary>
        /// Called whenever the Clicked
        /// </summary>
        public event EventHandler ReinitClicked;

        /// <summary>
        /// Still raised by BtnChangeID_Click, because Init keeps that button wired to it.
        /// </summary>
        [Obsolete]
        public event EventHandler ChangeIDsClicked;
    }

    public class MoxaHWStatusData : INotifyPropertyChanged
    {
        private SmartFrame.App.Forms.Connection.ConnectionState state;
        private string name;
        private SmartFrame.Basic.ObservableList<MoxaHWDeviceState> deviceStates;
        private string possibilities;
        private string message;
        private bool areAnySensorsConnected;

        [Obsolete]
        private bool isTOCMode;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each setter returns early when the new value equals the stored one, so PropertyChanged
        /// fires only on a real change; strings compare by content, so setting Name to the same
        /// text twice raises one event.
        /// </summary>
        public SmartFrame.App.Forms.Connection.ConnectionState State { get => state; set { if (value == state) return; state = value; NotifyPropertyChanged(); } }
        public string Name { get => name; set { if (value == name) return; name = value; NotifyPropertyChanged(); } }
        public SmartFrame.Basic.ObservableList<MoxaHWDeviceState> DeviceStates { get => deviceStates; set { if (value == deviceStates) return; deviceStates = value; NotifyPropertyChanged(); } }
        public string Possibilities { get => possibilities; set { if (value == possibilities) return; possibilities = value; NotifyPropertyChanged(); } }
        public string Message { get => message; set { if (value == message) return; message = value; NotifyPropertyChanged(); } }
        public bool AreAnySensorsConnected { get => areAnySensorsConnected; set { if (value == areAnySensorsConnected) return; areAnySensorsConnected = value; NotifyPropertyChanged(); } }
        /// <summary>
        /// Unlike the others, IsTOCMode raises PropertyChanged on every assignment, even when the
        /// value is unchanged.
        /// </summary>
        [Obsolete] public bool IsTOCMode { get => isTOCMode; set { isTOCMode = value; NotifyPropertyChanged(); } }

        /// <summary>
        /// The device list is created here, so DeviceStates is non-null right after construction,
        /// though its setter still accepts null.
        /// </summary>
        public MoxaHWStatusData()
        {
            DeviceStates = new SmartFrame.Basic.ObservableList<MoxaHWDeviceState>();
        }

        /// <summary>
        /// Outside headless mode the add is posted to the UI dispatcher and happens later, not
        /// before this method returns; in headless mode it runs at once on the caller's thread. The
        /// remove and clear methods below follow the same pattern, so a remove posted after an add
        /// also runs after it.
        /// </summary>
        public void AddDeviceThreadSave(MoxaHWDeviceState device)
        {
            if (!App.Program.IsHeadless)
                DispatchToUI(new Action(() => { DeviceStates.Add(device); }));
            else
                DeviceStates.Add(device);
        }

        public void RemoveDeviceStateThreadSave(MoxaHWDeviceState device)
        {
            if (!App.Program.IsHeadless)
                DispatchToUI(new Action(() => { DeviceStates.Remove(device); }));
            else
                DeviceStates.Remove(device);
        }

        public void ClearDeviceStateThreadSave()
        {
            if (!App.Program.IsHeadless)
                DispatchToUI(new Action(() => { DeviceStates.Clear(); }));
            else
                DeviceStates.Clear();
        }

        /// <summary>
        /// Runs the action on the WPF dispatcher. A method of its own: where there is no WPF (Mono,
        /// headless) the callers must compile without it.
        /// </summary>
        private static void DispatchToUI(Action action)
        {
            // BeginInvoke queues the action and returns at once; if Application.Current is null
            // the action is silently dropped and the list stays unchanged.
            System.Windows.Application.Current?.Dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this with no
        /// argument.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Starts with DeviceID -1 and NetworkAddress.None; IsServer, SubType and SubSensorStates are
    /// virtual so subclasses can override them.
    /// </summary>
    public class MoxaHWDeviceState : SmartFrame.Basic.INotifyPropertyChangedImpl
    {
        private App.Forms.Connection.ConnectionState state;
        private int bus;
        private SmartFrame.Basic.NetworkAddress networkAddress = SmartFrame.Basic.NetworkAddress.None;
        private int port;
        private float dataRate;
        private float messageRate;
        private int id = -1;
        private bool isServer;

        // v17
        private SmartFrame.Basic.CANSpec.CANSpecInterfaceSubType specSubtye;

        // v17
        private uint detectedSerialNumber;
        /// <summary>
        /// The setter skips the notification when the same list instance is assigned again.
        /// </summary>
        private SmartFrame.Basic.ObservableList<MoxaHWSensorState> subSensorStates;

        /// <summary>
        /// Connection state of the device.
        /// </summary>
        public SmartFrame.App.Forms.Connection.ConnectionState State { get => state; set { if (value == state) return; state = value; NotifyPropertyChanged(); } }

        /// <summary>
        /// CAN Bus the Radar is connected to.
        /// </summary>
        public int Bus { get => bus; set { if (value == bus) return; bus = value; NotifyPropertyChanged(); } }

        public SmartFrame.Basic.NetworkAddress NetworkAddress { get => networkAddress; set { if (value == networkAddress) return; networkAddress = value; NotifyPropertyChanged(); } }

        public int Port { get => port; set { if (value == port) return; port = value; NotifyPropertyChanged(); } }

        /// <summary>
        /// DataRate of the Radar.
        /// </summary>
        public float DataRate { get => dataRate; set { if (value == dataRate) return; dataRate = value; NotifyPropertyChanged(); } }

        /// <summary>
        /// MessageRate of the Device.
        /// </summary>
        public float MessageRate { get => messageRate; set { if (messageRate != value) { messageRate = value; NotifyPropertyChanged(); } } }

        /// <summary>
        /// ID of the Radar.
        /// </summary>
        public int DeviceID { get => id; set { if (value == id) return; id = value; NotifyPropertyChanged(); } }

        /// <summary>
        /// Shows if a server is connected
        /// </summary>
        public virtual bool IsServer { get => isServer; set { if (isServer != value) { isServer = value; NotifyPropertyChanged(); } } }

        /// <summary>
        /// Shows the type of Can bus e.g. Interface
        /// </summary>
        public virtual SmartFrame.Basic.CANSpec.CANSpecInterfaceSubType SubType
        {
            get => specSubtye;
            set
            {
                if (specSubtye != value)
                {
                    specSubtye = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// shows the detected serial number of the connected module
        /// </summary>
        public uint DetectedSerialNumber
        {
            get => detectedSerialNumber;
            set
            {
                if (detectedSerialNumber != value)
                {
                    detectedSerialNumber = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public virtual SmartFrame.Basic.ObservableList<MoxaHWSensorState> SubSensorStates { get => subSensorStates; set { if (value == subSensorStates) return; subSensorStates = value; NotifyPropertyChanged(); } }

        /// <summary>
        /// Runs before any subclass constructor, so MoxaHWTMIBState can add to SubSensorStates
        /// right away.
        /// </summary>
        public MoxaHWDeviceState() : base()
        {
            SubSensorStates = new SmartFrame.Basic.ObservableList<MoxaHWSensorState>();
        }
    }

    public class MoxaHWTMIBState : MoxaHWDeviceState
    {
        public MoxaHWTMIBState() : base()
        {
            // Adds NOF_SENSORS_PER_TMIB entries, numbering SensorID from 0 and CoProcessorID from
            // 52; for example i = 2 gives SensorID 2 and CoProcessorID 54.
            for (int i = 0; i < TMIBClient.NOF_SENSORS_PER_TMIB; i++)
                SubSensorStates.Add(new MoxaHWSensorState() { SensorID = i, CoProcessorID = 52 + i });
        }
    }

    /// <summary>
    /// One sensor's status for binding; CoProcessorID and DataRateCoProcessor are virtual so a
    /// subclass can override them, and all values start at zero or the default state.
    /// </summary>
    public class MoxaHWSensorState : INotifyPropertyChanged
    {
        private App.Forms.Connection.ConnectionState state;
        private int sensorID;
        private int coProcessorID;
        private float dataRate;
        private float dataRateCoProcessor;

        // v17
        private uint serialNumber;

        public event PropertyChangedEventHandler PropertyChanged;

        public App.Forms.Connection.ConnectionState State { get => state; set { if (value == state) return; state = value; NotifyPropertyChanged(); } }
        public int SensorID { get => sensorID; set { if (value == sensorID) return; sensorID = value; NotifyPropertyChanged(); } }
        public virtual int CoProcessorID { get => coProcessorID; set { if (value == coProcessorID) return; coProcessorID = value; NotifyPropertyChanged(); } }
        public float DataRate { get => dataRate; set { if (value == dataRate) return; dataRate = value; NotifyPropertyChanged(); } }
        public virtual float DataRateCoProcessor { get => dataRateCoProcessor; set { if (value == dataRateCoProcessor) return; dataRateCoProcessor = value; NotifyPropertyChanged(); } }

        //v17
        public uint SerialNumber
        {
            get => serialNumber; set
            {
                if (serialNumber != value)
                {
                    serialNumber = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged with the calling property's name; nothing happens when no one has
        /// subscribed.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
