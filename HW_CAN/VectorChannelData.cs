/*
 * Per-channel state for the Vector CAN driver: the driver port and notification handles, the
 * receive thread, the channel configuration whose channelMask addresses every driver call, and the
 * granted permission mask. Each setter raises NotifyPropertyChanged only when the value actually
 * changes. IsCancelled is the flag the receive loop polls, and disposing the object sets it.
 */
using vxlapi_NET;
using SmartFrame.App.Module.HW.CAN;
using System.Threading;

namespace SmartFrame.Modules.HW.CAN
{
    public class VectorChannelData : CANHWStatusChannelData
    {
        /// <summary>
        /// Port handle from XL_OpenPort; every transmit, receive and configuration call for this
        /// channel goes through it.
        /// </summary>
        private int portHandle;
        public int PortHandle
        {
            get { return portHandle; }
            set
            {
                if (portHandle != value)
                {
                    portHandle = value;
                    NotifyPropertyChanged(nameof(PortHandle));
                }
            }
        }

        /// <summary>
        /// Notification handle that RXThread waits on; it signals when the port's receive queue is
        /// not empty.
        /// </summary>
        private int eventHandle;
        public int EventHandle
        {
            get { return eventHandle; }
            set
            {
                if (eventHandle != value)
                {
                    eventHandle = value;
                    NotifyPropertyChanged(nameof(EventHandle));
                }
            }
        }

        private Thread rxThread;
        public Thread RXThread
        {
            get { return rxThread; }
            set
            {
                if (rxThread != value)
                {
                    rxThread = value;
                    NotifyPropertyChanged(nameof(RXThread));
                }
            }
        }

        /// <summary>
        /// Polled by RXThread and the receive methods; once set, their loops and reads stop.
        /// </summary>
        private bool isCancelled;
        public bool IsCancelled
        {
            get { return isCancelled; }
            set
            {
                if (isCancelled != value)
                {
                    isCancelled = value;
                    NotifyPropertyChanged(nameof(IsCancelled));
                }
            }
        }

        /// <summary>
        /// Stored from the driver configuration when the port is opened; its channelMask selects
        /// the channel in every driver call.
        /// </summary>
        private XLClass.xl_channel_config channelConfig;
        public XLClass.xl_channel_config ChannelConfig
        {
            get { return channelConfig; }
            set
            {
                if (channelConfig != value)
                {
                    channelConfig = value;
                    NotifyPropertyChanged(nameof(ChannelConfig));
                }
            }
        }

        /// <summary>
        /// Mask returned by XL_OpenPort telling which channels this application got init access to.
        /// </summary>
        private ulong permissionMask;
        public ulong PermissionMask
        {
            get { return permissionMask; }
            set
            {
                if (permissionMask != value)
                {
                    permissionMask = value;
                    NotifyPropertyChanged(nameof(PermissionMask));
                }
            }
        }

        /// <summary>
        /// accessMask is not kept; the mask is read from ChannelConfig instead.
        /// </summary>
        public VectorChannelData(int index, ulong accessMask, bool isFDSupported, App.Module.HW.CAN.CANTiming timing) : base(index, isFDSupported, timing)
        {
        }

        /// <summary>
        /// Disposing for the first time also sets IsCancelled, so the receive thread ends even if
        /// only Dispose is called.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed & disposing)
            {
                IsCancelled = true;
            }
            base.Dispose(disposing);
        }
    }
}
