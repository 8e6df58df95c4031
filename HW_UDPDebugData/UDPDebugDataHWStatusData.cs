/*
 * Aggregates the status of a UDP debug data source for display: connection state, name, address,
 * counters, a message and a list of per-device states. Each setter raises PropertyChanged, the
 * counters Cycles, CurrentFrameNb and DataRate only when the value changes. The device list is
 * changed through methods that post the change to the WPF dispatcher, so producers on other
 * threads can add, remove or clear entries while the view binds to the list on the UI thread.
 */
using SmartFrame.Basic;
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using SmartFrame.App.Forms.Connection;

namespace SmartFrame.Modules.HW.UDPDebugData
{
    public class UDPDebugDataHWStatusData : INotifyPropertyChanged
    {
        private ConnectionState state;
        private int cycles;
        private long currentFrameNb;
        private long totalBytes;
        private double dataRate;
        private ObservableList<UDPDebugDataHWDeviceState> deviceStates;
        private string name = string.Empty;
        private IPAddress ipAddress = IPAddress.None;
        private string message = string.Empty;

        public UDPDebugDataHWStatusData()
        {
            // Created here, so DeviceStates is not null until a caller assigns null through the
            // setter.
            DeviceStates = new ObservableList<UDPDebugDataHWDeviceState>();
        }

        public ConnectionState State
        {
            get => state;
            set { state = value; NotifyPropertyChanged(); }
        }
        public string Name
        {
            get => name;
            set { name = value; NotifyPropertyChanged(); }
        }
        public IPAddress IPAddress
        {
            get => ipAddress;
            set { ipAddress = value; NotifyPropertyChanged(); }
        }
        public int Cycles
        {
            get => cycles;
            set { if (cycles != value) { cycles = value; NotifyPropertyChanged(); } }
        }
        public long CurrentFrameNb
        {
            get => currentFrameNb;
            set { if (currentFrameNb != value) { currentFrameNb = value; NotifyPropertyChanged(); } }
        }
        public long TotalBytes
        {
            get => totalBytes;
            // Always raises PropertyChanged, so every assignment refreshes the bound text.
            set { totalBytes = value; NotifyPropertyChanged(); }
        }
        public double DataRate
        {
            get => dataRate;
            set { if (dataRate != value) { dataRate = value; NotifyPropertyChanged(); } }
        }
        public ObservableList<UDPDebugDataHWDeviceState> DeviceStates
        {
            get => deviceStates;
            set { deviceStates = value; NotifyPropertyChanged(); }
        }
        public string Message
        {
            get => message;
            set { message = value; NotifyPropertyChanged(); }
        }
        public void StartAcquisition()
        {
            TotalBytes = 0;
            DataRate = 0;
            Cycles = 0;
            // Set to -1 instead of 0; since the setter compares first, this notifies unless the
            // value already was -1.
            CurrentFrameNb = -1;
            // Writes the field directly, so no PropertyChanged is raised for Message and a bound
            // view keeps the old text until the next assignment through the setter.
            this.message = string.Empty;
        }
        public void AddDeviceThreadSave(UDPDebugDataHWDeviceState device)
        {
            // BeginInvoke queues the add and returns at once, so the item is not yet in the list
            // when the call returns; with no current WPF application the call does nothing.
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                DeviceStates.Add(device);
            }));
        }
        public void RemoveDeviceStateThreadSave(UDPDebugDataHWDeviceState device)
        {
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                DeviceStates.Remove(device);
            }));
        }
        public void ClearDeviceStateThreadSave()
        {
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                DeviceStates.Clear();
            }));
        }
        // The calling member's name will be used as the parameter.
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Null-conditional invoke: with no subscriber nothing happens.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;

    }
}
