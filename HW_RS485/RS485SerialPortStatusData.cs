/*
 * Holds the observable status of one RS485 serial channel: connection state, channel and device
 * indices, port name, baudrate, transfer rates, message counters, transmit buffer figures and
 * device serial. Each setter stores the new value and raises a change notification only when it
 * differs from the current one, so bindings refresh without repeats. The State setter also clears
 * DeviceSerial when the new state carries the ERROR flag.
 */
using SmartFrame.App.Forms.Connection;
using SmartFrame.Basic;

namespace SmartFrame.Modules.HW.RS485
{
    public class RS485SerialPortStatusData :INotifyPropertyChangedImpl
    {
        /// <summary>
        /// Holds the enum's zero value until State is first assigned.
        /// </summary>
        private ConnectionState state;
        public ConnectionState State 
        { 
            get
            {
                return state;
            }
            set
            {
                // The ERROR check sits inside this change test, so assigning an ERROR state that
                // is already current does not clear DeviceSerial again; a serial written while in
                // that state survives the repeated assignment.
                if(state != value)
                {
                    state = value;
                    // State is announced before DeviceSerial is cleared, so a handler reacting to
                    // State still reads the old serial, and the DeviceSerial notification follows.
                    // HasFlag matches any combined state that includes the ERROR bit, not only
                    // ERROR alone.
                    NotifyPropertyChanged(nameof(State));

                    //reset device serial when device is not communicating
                    if(state.HasFlag(ConnectionState.ERROR)) 
                        DeviceSerial = 0;
                }
            }
        }

        private int channelIndex;
        public int ChannelIndex
        {
            get
            {
                return channelIndex;
            }
            set
            {
                if (channelIndex != value)
                {
                    channelIndex = value;
                    NotifyPropertyChanged(nameof(ChannelIndex));
                }
            }
        }

        private int deviceIndex;
        public int DeviceIndex
        {
            get
            {
                return deviceIndex;
            }
            set
            {
                if (deviceIndex != value)
                {
                    deviceIndex = value;  
                    NotifyPropertyChanged(nameof(DeviceIndex));
                }
            }
        }

        /// <summary>
        /// Starts empty rather than null; because strings compare by value, a later null assignment
        /// counts as a change and notifies.
        /// </summary>
        private string comPort = string.Empty;
        public string COMPort
        {
            get
            {
                return comPort;
            }
            set
            {
                if (comPort != value)
                {
                    comPort = value;
                    NotifyPropertyChanged(nameof(COMPort));
                }
            }
        }

        /// <summary>
        /// Stays at the _115200 member until a caller assigns another baudrate.
        /// </summary>
        private RS485ConnectionSettings.RS485Baudrates baudrate = RS485ConnectionSettings.RS485Baudrates._115200;
        public RS485ConnectionSettings.RS485Baudrates Baudrate
        {
            get
            {
                return baudrate;
            }
            set
            {
                if (baudrate != value)
                {
                    baudrate = value;
                    NotifyPropertyChanged(nameof(Baudrate));
                }
            }
        }

        private double rxRate;
        public double RXRate
        {
            get
            {
                return rxRate;
            }
            set
            {
                // Exact floating-point comparison: any tiny difference notifies, and since NaN
                // never equals itself, assigning NaN again notifies every time.
                if (rxRate != value)
                {
                    rxRate = value;
                    NotifyPropertyChanged(nameof(RXRate));
                }
            }
        }

        private double txRate;
        public double TXRate
        {
            get
            {
                return txRate;
            }
            set
            {
                // Same exact comparison and NaN behaviour as RXRate.
                if (txRate != value)
                {
                    txRate = value;
                    NotifyPropertyChanged(nameof(TXRate));
                }
            }
        }

        /// <summary>
        /// The message counters are uint, so each ranges from 0 to 4,294,967,295.
        /// </summary>
        private uint rxValidMessages;
        public uint RXValidMessages
        {
            get
            {
                return rxValidMessages;
            }
            set
            {
                if (rxValidMessages != value)
                {
                    rxValidMessages = value;
                    NotifyPropertyChanged(nameof(RXValidMessages));
                }
            }
        }

        private uint txValidMessages;
        public uint TXValidMessages
        {
            get
            {
                return txValidMessages;
            }
            set
            {
                if (txValidMessages != value)
                {
                    txValidMessages = value;
                    NotifyPropertyChanged(nameof(TXValidMessages));
                }
            }
        }

        private uint rxErrorMessages;
        public uint RXErrorMessages
        {
            get
            {
                return rxErrorMessages;
            }
            set
            {
                if (rxErrorMessages != value)
                {
                    rxErrorMessages = value;
                    NotifyPropertyChanged(nameof(RXErrorMessages));
                }
            }
        }

        private uint txErrorMessages;
        public uint TXErrorMessages
        {
            get
            {
                return txErrorMessages;
            }
            set
            {
                if (txErrorMessages != value)
                {
                    txErrorMessages = value;
                    NotifyPropertyChanged(nameof(TXErrorMessages));
                }
            }
        }

        /// <summary>
        /// TXBufferCount and TXBufferSize are set independently; nothing here keeps the count
        /// within the size.
        /// </summary>
        private int txbufferCount;
        public int TXBufferCount
        {
            get
            {
                return txbufferCount;
            }
            set
            {
                if (txbufferCount != value)
                {
                    txbufferCount = value;
                    NotifyPropertyChanged(nameof(TXBufferCount));
                }
            }
        }

        private int txBufferSize;
        public int TXBufferSize
        {
            get
            {
                return txBufferSize;
            }
            set
            {
                if (txBufferSize != value)
                {
                    txBufferSize = value;
                    NotifyPropertyChanged(nameof(TXBufferSize));
                }
            }
        }

        /// <summary>
        /// 0 is what the State setter writes on entering an ERROR state.
        /// </summary>
        private uint deviceSerial;
        /// <summary>
        /// The State setter writes 0 through this property, so an ERROR transition notifies for
        /// DeviceSerial only when the serial was nonzero, for example 12345 becoming 0.
        /// </summary>
        public uint DeviceSerial
        {
            get
            {
                return deviceSerial;
            }
            set
            {
                if(deviceSerial != value)
                {
                    deviceSerial = value;
                    NotifyPropertyChanged(nameof(DeviceSerial));
                }
            }
        }


    }
}
