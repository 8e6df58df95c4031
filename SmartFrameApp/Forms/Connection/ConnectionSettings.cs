/*
 * Holds serializable connection settings, compared by value: the base type carries a bus offset,
 * and the CAN type adds a bit rate that must also match for two settings to be equal.
 */
namespace SmartFrame.App.Forms.Connection
{
    #region

    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    #endregion

    #region Common
    [Serializable]
    [DataContract(Namespace = "http://schemas.branetor.de/SmartFrameServices/Types")]

    public class ConnectionSettings : IEquatable<ConnectionSettings>
    {
        #region Public Properties

        [Browsable(true)]
        [DataMember]
        public int BusOffset { get; set; }
        #endregion

        public ConnectionSettings()
        {

        }
        public ConnectionSettings(int offset)
        {
            BusOffset = offset;
        }

        public bool Equals(ConnectionSettings other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return BusOffset == other.BusOffset;
        }

    }

    #endregion

    #region CAN

    [Serializable]
    public class CANConnectionSettings : ConnectionSettings, IEquatable<CANConnectionSettings>
    {
        #region Public Enumerations

        [Serializable]
        public enum CANBaudrates : uint
        {
            /// <summary>
            /// Each value is the bit rate in bits per second; for example, _250k is 250 * 1000 =
            /// 250000.
            /// </summary>
            _10k = 10 * 1000,
            _100k = 100 * 1000,
            _125k = 125 * 1000,
            _250k = 250 * 1000,
            _500k = 500 * 1000,
            _800k = 800 * 1000,
            _1000k = 1000 * 1000
        }

        #endregion

        #region Public Properties

        public CANBaudrates CANBaudrate { get; set; }
        #endregion

        /// <summary>
        /// Defaults to bus offset 0 at 250000 bit/s.
        /// </summary>
        public CANConnectionSettings()
            :this( 0, CANBaudrates._250k)
        {
            
        }
        public CANConnectionSettings(int offset, CANBaudrates baudrate)
            :base( offset)
        {
            CANBaudrate = baudrate;
        }

        public bool Equals(CANConnectionSettings other)
        {
            if (other == null) { return false; }
            if (ReferenceEquals(this, other)) return true;
            // Equal only when both the bit rate and the base's bus offset match.
            return CANBaudrate == other.CANBaudrate && base.Equals(other);
        }
    }

    #endregion
}
