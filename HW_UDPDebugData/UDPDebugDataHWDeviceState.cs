/*
 * Holds the live counters and connection details of one UDP device and raises change notifications
 * for bindings. Counter setters notify only when the value changes, while State, IPAddress and
 * Port notify on every assignment; StartAcquisition zeroes the counters before a new run.
 */
using SmartFrame.Basic;
using System.Net;

namespace SmartFrame.Modules.HW.UDPDebugData
{
    public class UDPDebugDataHWDeviceState : INotifyPropertyChangedImpl
    {
        private SmartFrame.App.Forms.Connection.ConnectionState state;
        private long totalBytes;
        private long lostPackets;
        private double dataRate;
        private long timeBetweenMessages;
        private int cycles;

        public string ModuleName { get; set; }
        /// <summary>
        /// Computed on each read from Port and ModuleName, e.g. Port 5000 and ModuleName "Cam" give
        /// "P:5000 Cam".
        /// </summary>
        public string HMIModuleName => $"P:{Port} {ModuleName}";
        public SmartFrame.App.Forms.Connection.ConnectionState State
        {
            get => state;
            set { state = value; NotifyPropertyChanged(); }
        }
        /// <summary>
        /// Starts as IPAddress.None rather than null, so readers get an address before one is
        /// assigned.
        /// </summary>
        private System.Net.IPAddress ipAddress = IPAddress.None;
        public System.Net.IPAddress IPAddress
        {
            get => ipAddress;
            set { ipAddress = value; NotifyPropertyChanged(); }
        }
        private int port;

        public int Port
        {
            get => port;
            set { port = value; NotifyPropertyChanged(); }
        }

        public long TotalBytes
        {
            get => totalBytes;
            // The comparison is taken before the store, so assigning the current value raises
            // nothing.
            set { var changed = (totalBytes != value); totalBytes = value; if (changed) NotifyPropertyChanged(); }
        }
        public long LostPackets
        {
            get => lostPackets;
            set { var changed = (lostPackets != value); lostPackets = value; if (changed) NotifyPropertyChanged(); }
        }
        public double DataRate
        {
            get => dataRate;
            set { var changed = (dataRate != value); dataRate = value; if (changed) NotifyPropertyChanged(); }
        }
        public long TimeBetweenMessages
        {
            get => timeBetweenMessages;
            set { var changed = (timeBetweenMessages != value); timeBetweenMessages = value; if (changed) NotifyPropertyChanged(); }
        }
        public int Cycles
        {
            get => cycles;
            set { var changed = (cycles != value); cycles = value; if (changed) NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Goes through the setters, so only counters that were nonzero raise PropertyChanged;
        /// State, address, port and name are kept.
        /// </summary>
        public void StartAcquisition()
        {
            TotalBytes = 0;
            LostPackets = 0;
            DataRate = 0;
            Cycles = 0;
            TimeBetweenMessages = 0;
        }
    }
}
