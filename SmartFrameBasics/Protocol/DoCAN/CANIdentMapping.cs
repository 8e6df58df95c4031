/*
 * Holds one mapping between a CAN identifier and its source, target and remote addresses and
 * message type, and raises a property change notification on every assignment.
 */
using System;

namespace SmartFrame.Basic.Protocol.DoCAN
{
    [Serializable]
    public class CANIdentMapping : INotifyPropertyChangedImpl
    {

        /// <summary>
        /// Stays Diagnostics when the parameterless constructor is used and the property is never
        /// assigned.
        /// </summary>
        private MessageTypes _messageType = MessageTypes.Diagnostics;
        private byte _sourceAddress;
        private byte _targetAddress;
        private byte _remoteAddress;
        private uint _canIdent;

        public MessageTypes MessageType
        {
            get
            {
                return _messageType;
            }
            set
            {
                // Each setter notifies even when the value is unchanged, since nothing compares
                // the old and new values first.
                _messageType = value;
                NotifyPropertyChanged(nameof(MessageType));
            }
        }

        public byte SourceAddress
        {
            get
            {
                return _sourceAddress;
            }
            set
            {
                _sourceAddress = value;
                NotifyPropertyChanged(nameof(SourceAddress));
            }
        }

        public byte TargetAddress
        {
            get
            {
                return _targetAddress;
            }
            set
            {
                _targetAddress = value;
                NotifyPropertyChanged(nameof(TargetAddress));
            }
        }

        public byte RemoteAddress
        {
            get
            {
                return _remoteAddress;
            }
            set
            {
                _remoteAddress = value;
                NotifyPropertyChanged(nameof(RemoteAddress));
            }
        }

        public uint CANIdent
        {
            get
            {
                return _canIdent;
            }
            set
            {
                _canIdent = value;
                NotifyPropertyChanged(nameof(CANIdent));
            }
        }

        public CANIdentMapping()
        {

        }

        /// <summary>
        /// The shorter form fills in remote address 0x00 and Diagnostics.
        /// </summary>
        public CANIdentMapping(uint canIdent, byte sourceAddress, byte targetAddress)
            : this(canIdent, sourceAddress, targetAddress, 0x00, MessageTypes.Diagnostics)
        {

        }

        public CANIdentMapping(uint canIdent, byte sourceAddress, byte targetAddress, byte remoteAddress, MessageTypes messagetype)
        {
            // Assigning through the properties rather than the fields means five change
            // notifications fire during construction, before any outside handler can be attached.
            CANIdent = canIdent;
            SourceAddress = sourceAddress;
            TargetAddress = targetAddress;
            RemoteAddress = remoteAddress;
            MessageType = messagetype;
        }
    }
}
