/*
 * Holds the bindable status tree for CAN hardware: a card-level entry keyed by device connection,
 * a device entry holding a list of channels, and an abstract channel entry that adapter drivers
 * subclass. Every setter compares first and raises PropertyChanged only when the value really
 * changes, so bound panels refresh only on real changes and repeated flag updates stay quiet.
 * Disposal cascades downward: the card deregisters and disposes each connection and disposes its
 * device entries, each device disposes its channels, and each channel drops its timing. The
 * collections are then emptied at once when headless, or later through the WPF dispatcher when a
 * UI is bound to them. Subclasses overriding Dispose(bool) must call the base so that IsDisposed
 * ends up set.
 */
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Module.HW.CAN;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.Basic;
using System;

namespace SmartFrame.Modules.HW.CAN
{
    /// <summary>
    /// Runs an action on the WPF dispatcher. It has a method of its own, so the code around it
    /// runs headless without loading WPF (Mono has none).
    /// </summary>
    internal static class WPFDispatcher
    {
        /// <summary>
        /// NoInlining keeps this body, and with it the reference to System.Windows, from being
        /// inlined into a caller, so the JIT resolves the WPF assembly only when this method itself
        /// is first compiled.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void BeginInvoke(Action action)
        {
            // BeginInvoke queues the action and returns at once without waiting;
            // Application.Current must be non-null, which holds only while a WPF application is
            // running.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(action);
        }
    }

    /// <summary>
    /// Card-level status for the status panel, holding one device entry per connection.
    /// </summary>
    public class CANHWStatusData : INotifyPropertyChangedImpl, IDisposable
    {
        private String name = "Can Card";
        private ConnectionState state;
        /// <summary>
        /// Keyed by the device connection object, so each connection has at most one device entry;
        /// the dictionary raises change notifications for the status panel.
        /// </summary>
        private ObservableDictionary<ICANDeviceConnection, CANHWStatusDeviceData> deviceData = new ObservableDictionary<ICANDeviceConnection, CANHWStatusDeviceData>();

        public String Name
        {
            get { return name; }
            set
            {
                // Assigning the same name again is a no-op and raises no event.
                if (name != value)
                {
                    name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }
        public ConnectionState State
        {
            get { return state; }
            set
            {
                // Drivers update this with flag operations such as |= and &= ~; setting a flag
                // that is already set leaves the value equal, so no State event is raised.
                if (state != value)
                {
                    state = value;
                    NotifyPropertyChanged("State");
                }
            }
        }
        public ObservableDictionary<ICANDeviceConnection, CANHWStatusDeviceData> DeviceData
        {
            get { return deviceData; }
            set
            {
                // Reference comparison: only a different dictionary instance triggers a DeviceData
                // notification, and the old instance is neither cleared nor disposed here.
                if (this.deviceData != value)
                {
                    this.deviceData = value;
                    NotifyPropertyChanged("DeviceData");
                }
            }
        }

        #region IDisposable Support
        /// <summary>
        /// Set at the end of Dispose(bool), so a second Dispose call does nothing.
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// Each device connection is deregistered before it is disposed, so the connection manager
        /// is not left holding a disposed object.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // In the UI case the entries are only cleared later on the dispatcher, so they
                    // are all still present while this loop runs.
                    foreach (var device in DeviceData)
                    {
                        var canDevice = device.Key;
                        // A null key skips deregistration and disposal of the connection, but its
                        // status value is still disposed just below.
                        if (canDevice != null)
                        {
                            ConnectionManager.Instance.deregisterConnection(canDevice);
                            ((IDisposable)canDevice).Dispose();
                        }
                        // A null value is skipped by the null-conditional call.
                        device.Value?.Dispose();
                    }

                    // Without a UI, the dictionary is cleared straight away. Otherwise clearing is
                    // queued on the WPF dispatcher because the panel is bound to this collection,
                    // so it happens later, after Dispose returns.
                    if (SmartFrame.App.Program.IsHeadless)
                    {
                        DeviceData.Clear();
                    }
                    else
                    {
                        WPFDispatcher.BeginInvoke(new Action(() =>
                        {
                            DeviceData.Clear();
                        }));
                    }
                }

                // Set even when disposing is false, in which case nothing is released.
                disposedValue = true;
            }
        }

        /// <summary>
        /// Always passes true, so connections and device entries are released on the first call.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }

    /// <summary>
    /// Status for one adapter device and its channels.
    /// </summary>
    public class CANHWStatusDeviceData : INotifyPropertyChangedImpl, IDisposable
    {
        private String name = "N/A";
        private ObservableList<CANHWStatusChannelData> channelsData = new ObservableList<CANHWStatusChannelData>();
        private ConnectionState state;
        /// <summary>
        /// Backing field for DeviceChannelIndexOffset; 0 until a driver sets it, so the first
        /// channel then uses timing entry 0.
        /// </summary>
        private int channelIndexOffset;

        public String Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }
        public ConnectionState State
        {
            get { return state; }
            set
            {
                if (state != value)
                {
                    state = value;
                    NotifyPropertyChanged("State");
                }
            }
        }
        /// <summary>
        /// Bus number of this device's first channel; channel i of the device uses timing entry
        /// offset + i.
        /// </summary>
        public int DeviceChannelIndexOffset
        {
            get { return channelIndexOffset; }
            set
            {
                if (channelIndexOffset != value)
                {
                    channelIndexOffset = value;
                    NotifyPropertyChanged("DeviceChannelIndexOffset");
                }
            }
        }
        /// <summary>
        /// CAN232 adds one entry per adapter here, and finds the send target by matching Index
        /// against the frame's CAN field.
        /// </summary>
        public ObservableList<CANHWStatusChannelData> ChannelData
        {
            get { return channelsData; }
            set
            {
                if (this.channelsData != value)
                {
                    this.channelsData = value;
                    NotifyPropertyChanged("ChannelData");
                }
            }
        }

        /// <summary>
        /// Guards DisposeChannels so the channels are disposed at most once through this device.
        /// </summary>
        private bool disposedValue = false;

        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    DisposeChannels();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        /// <summary>
        /// Channels are disposed first and then removed from the list. In the UI case the removal
        /// is queued on the dispatcher, so ChannelData can still hold disposed items for a short
        /// time.
        /// </summary>
        private void DisposeChannels()
        {
            // Each channel guards itself with IsDisposed, so a channel that was already disposed
            // elsewhere is not released twice.
            foreach (var item in ChannelData)
            {
                item.Dispose();
            }

            if (SmartFrame.App.Program.IsHeadless)
            {
                ChannelData.Clear();
                // Returning here keeps the headless path from also queuing a clear on the
                // dispatcher.
                return;
            }

            // The lambda reads the ChannelData property when it runs, so if the list is replaced
            // before then, the new list is the one cleared.
            WPFDispatcher.BeginInvoke(new Action(() =>
            {
                ChannelData.Clear();
            }));
        }
    }

    /// <summary>
    /// Base status for one CAN channel; adapter-specific subclasses add handles and callbacks.
    /// </summary>
    public abstract class CANHWStatusChannelData : INotifyPropertyChangedImpl, IDisposable
    {
        private String name = String.Empty;
        /// <summary>
        /// -1 until the constructor sets it; Index is the channel number used to route sends and is
        /// stamped on received frames.
        /// </summary>
        private int index = -1;
        /// <summary>
        /// -1 until assigned; the constructor does not set it.
        /// </summary>
        private int fullIndex = -1;
        private ConnectionState state;
        private bool isFDSupported;
        /// <summary>
        /// A null timing marks a channel created without bus timing; CAN232 puts such a channel
        /// into ERROR and skips its initialisation.
        /// </summary>
        private SmartFrame.App.Module.HW.CAN.CANTiming timing;
        /// <summary>
        /// int.MinValue means no bootloader tick has been recorded yet.
        /// </summary>
        private int lastBootloaderTick = int.MinValue;
        private int errorFrameCount = 0;
        /// <summary>
        /// Fill levels are stored as given; no setter clamps them to any range.
        /// </summary>
        private double rxFillLevel = 0d;
        private double txFillLevel = 0d;
        private double rxMaxFillLevel = 0d;
        private double txMaxFillLevel = 0d;
        // Parameter
        private bool showRXFillLevel;
        private bool showTXFillLevel;
        private bool canIdentifyChannel;
        /// <summary>
        /// Starts false; only changes through the IsIdentifying setter.
        /// </summary>
        private bool isidentifying = false;
        /// <summary>
        /// Environment.TickCount milliseconds; it wraps around, so compare it only through
        /// elapsed-time helpers and never by plain ordering.
        /// </summary>
        private int lastReceivedDataTimestamp = Environment.TickCount;

        /// <summary>
        /// Changing Index after a channel is registered changes which frames CAN232 routes to it,
        /// because lookup is by this value.
        /// </summary>
        public int Index
        {
            get { return index; }
            set
            {
                if (index != value)
                {
                    index = value;
                    NotifyPropertyChanged("Index");
                }
            }
        }
        public int FullIndex
        {
            get { return fullIndex; }
            set
            {
                if (fullIndex != value)
                {
                    fullIndex = value;
                    NotifyPropertyChanged("FullIndex");
                }
            }
        }
        public String Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }
        public ConnectionState State
        {
            get { return state; }
            set
            {
                if (state != value)
                {
                    state = value;
                    NotifyPropertyChanged("State");
                }
            }
        }
        public bool IsFDSupported
        {
            get { return isFDSupported; }
            set
            {
                if (isFDSupported != value)
                {
                    isFDSupported = value;
                    NotifyPropertyChanged("IsFDSupported");
                }
            }
        }
        public SmartFrame.App.Module.HW.CAN.CANTiming Timing
        {
            get { return this.timing; }
            set
            {
                if (this.timing != value)
                {
                    this.timing = value;
                    NotifyPropertyChanged("Timing");
                }
            }
        }
        public int LastBootloaderTick
        {
            get { return this.lastBootloaderTick; }
            set
            {
                if (this.lastBootloaderTick != value)
                {
                    this.lastBootloaderTick = value;
                    NotifyPropertyChanged("LastBootloaderTick");
                }
            }
        }
        /// <summary>
        /// Receive callbacks refresh this on every frame; CAN232's timer treats a value more than
        /// 10 s old as a no-data fault and reports an error frame.
        /// </summary>
        public int LastReceivedDataTimestamp
        {
            get { return this.lastReceivedDataTimestamp; }
            set
            {
                if (this.lastReceivedDataTimestamp != value)
                {
                    this.lastReceivedDataTimestamp = value;
                    NotifyPropertyChanged("LastReceivedDataTimestamp");
                }
            }
        }
        /// <summary>
        /// Nothing in this class increments the count; callers assign it through the setter, which
        /// notifies only on change.
        /// </summary>
        public int ErrorFrameCount 
        {
            get { return this.errorFrameCount; }
            set
            {
                if (this.errorFrameCount != value)
                {
                    this.errorFrameCount = value;
                    NotifyPropertyChanged("ErrorFrameCount");
                }
            }
        }
        public double RXFillLevel
        {
            get { return this.rxFillLevel; }
            set
            {
                if (this.rxFillLevel != value)
                {
                    this.rxFillLevel = value;
                    NotifyPropertyChanged("RXFillLevel");
                }
            }
        }
        public double TXFillLevel
        {
            get { return this.txFillLevel; }
            set
            {
                if (this.txFillLevel != value)
                {
                    this.txFillLevel = value;
                    NotifyPropertyChanged("TXFillLevel");
                }
            }
        }
        public double RXMaxFillLevel
        {
            get { return this.rxMaxFillLevel; }
            set
            {
                if (this.rxMaxFillLevel != value)
                {
                    this.rxMaxFillLevel = value;
                    NotifyPropertyChanged("RXMaxFillLevel");
                }
            }
        }
        public double TXMaxFillLevel
        {
            get { return this.txMaxFillLevel; }
            set
            {
                if (this.txMaxFillLevel != value)
                {
                    this.txMaxFillLevel = value;
                    NotifyPropertyChanged("TXMaxFillLevel");
                }
            }
        }
        public bool ShowRXFillLevel
        {
            get { return this.showRXFillLevel; }
            set
            {
                if (this.showRXFillLevel != value)
                {
                    this.showRXFillLevel = value;
                    NotifyPropertyChanged("ShowRXFillLevel");
                }
            }
        }
        public bool ShowTXFillLevel
        {
            get { return this.showTXFillLevel; }
            set
            {
                if (this.showTXFillLevel != value)
                {
                    this.showTXFillLevel = value;
                    NotifyPropertyChanged("ShowTXFillLevel");
                }
            }
        }
        public bool CanIdentifiyChannel
        {
            get { return this.canIdentifyChannel; }
            set
            {
                if (this.canIdentifyChannel != value)
                {
                    this.canIdentifyChannel = value;
                    NotifyPropertyChanged("CanIdentifiyChannel");
                }
            }
        }
        public bool IsIdentifying
        {
            get { return this.isidentifying; }
            set
            {
                if(this.isidentifying != value)
                {
                    this.isidentifying = value;
                    NotifyPropertyChanged("IsIdentifying");
                }
            }
        }

        #region Constructor

        /// <summary>
        /// Values pass through the setters, so a null timing simply leaves Timing at its null
        /// default without a notification.
        /// </summary>
        public CANHWStatusChannelData(int index, bool isFDSupported, SmartFrame.App.Module.HW.CAN.CANTiming timing)
        {
            Index = index;
            IsFDSupported = isFDSupported;
            Timing = timing;
        }

        #endregion

        #region IDisposable Support
        /// <summary>
        /// Readable by subclasses such as the Lawicel receive callback, which returns early once it
        /// is true; only Dispose(bool) sets it.
        /// </summary>
        public bool IsDisposed { get; private set; } = false; // To detect redundant calls

        /// <summary>
        /// Only the Timing reference is dropped. IsDisposed is set in both cases, so a second call
        /// does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    // Dropping Timing raises a Timing notification with null, so bound views see
                    // the channel lose its timing.
                    Timing = null;
                }
                // Set whether or not disposing is true, so a later call never releases anything
                // again.
                IsDisposed = true;
            }
        }

        /// <summary>
        /// Always passes true; subclasses hook in by overriding Dispose(bool), not this method.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
