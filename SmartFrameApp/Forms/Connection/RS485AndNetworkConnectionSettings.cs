/*
 * Defines serializable connection settings for an RS485 serial link and for several network links,
 * all deriving from ConnectionSettings and carrying a bus offset. The RS485 settings hold a list
 * of port names, a baud rate, a duplex mode, an RTS flag and a list of serial-to-channel mappings;
 * the legacy single-port constructors pass their work on to the full constructor. The network
 * settings pair an address with a port and a mode, and the SMS-Ethernet settings add a multicast
 * address, a multicast port and a client ID, with the mode fixed to UDP. Each settings class's
 * typed Equals first calls the base class's Equals and then compares its own fields.
 */
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module;
using SmartFrame.Basic;
using SmartFrame.Generic.TypeConverters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;

namespace SmartFrame.App.Forms.Connection
{
  /// <summary>
  /// the settings for the rs485 connection
  /// </summary>
  [Serializable]
  [DataContract(Namespace = "http://schemas.branetor.de/SmartFrameServices/Types")]
  public class RS485ConnectionSettings : ConnectionSettings, IEquatable<RS485ConnectionSettings>
  {
    /// <summary>
    /// Each member's value equals the number in its name, so casting to int gives the rate
    /// directly; for example, (int)_921600 is 921600. The leading underscore is needed because
    /// identifiers cannot start with a digit.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ResourceEnumConverter))]
    [DataContract(Namespace = "http://schemas.branetor.de/SmartFrameServices/Types")]
    public enum RS485Baudrates
    {
      [EnumMember]
      _115200 = 115200,
      [EnumMember]
      _460800 = 460800,
      [EnumMember]
      _921600 = 921600,
      [EnumMember]
      _2000000 = 2000000,
      [EnumMember]
      _3000000 = 3000000,
      [EnumMember]
      _4000000 = 4000000,
      [EnumMember]
      _5000000 = 5000000,
      [EnumMember]
      _6000000 = 6000000
    }

    [TypeConverter(typeof(ResourceEnumConverter))]
    [DataContract(Namespace = "http://schemas.branetor.de/SmartFrameServices/Types")]
    [Serializable]
    [LocalizableDescription("DuplexMode", typeof(RS485ConnectionSettings))]
    [LocalizableDisplayName("DuplexMode", typeof(RS485ConnectionSettings))]
    public enum RS485DuplexModes
    {
      [EnumMember]
      HALF_DUPLEX_LEGACY = 0,
      /// <summary>
      /// Marked EnumMember, so it still serializes, but Browsable(false) keeps property editors
      /// from offering it.
      /// </summary>
      [EnumMember]
      [Browsable(false)]
      HALF_DUPLEX = 1,
      [EnumMember]
      FULL_DUPLEX = 2,
      [EnumMember]
      AUTO = 3,
    }

    /// <summary>
    /// Pairs one port name with its own baud rate and an active flag. ToString returns only the
    /// port name, so lists and editors show the entry by port.
    /// </summary>
    [Serializable]
    public class RS485ComPortHelper
    {
      /// <summary>
      /// Default entry: empty port name, 115200, inactive.
      /// </summary>
      public RS485ComPortHelper()
        : this("", RS485ConnectionSettings.RS485Baudrates._115200, false)
      { }

      public RS485ComPortHelper(string comPort, RS485ConnectionSettings.RS485Baudrates baud, bool settings_active)
      {
        this.baud = baud;
        this.comPort = comPort;
        this.settings_active = settings_active;
      }

      private string comPort;
      [HMIProperty(BrowsableMode.Always, typeof(RS485ConnectionSettings.RS485ComPortHelper), "Settings", "COMPort", "COMPort")]
      public string COMPort 
      {
        get { return this.comPort; }
        set { this.comPort = value; }
      }

      private RS485ConnectionSettings.RS485Baudrates baud;
      [HMIProperty(BrowsableMode.Always, typeof(RS485ConnectionSettings.RS485ComPortHelper), "Settings", "BaudRate", "BaudRate")]
      public RS485ConnectionSettings.RS485Baudrates BaudRate
      {
        get { return this.baud; }
        set { this.baud = value; }
      }

      private bool settings_active;
      [HMIProperty(BrowsableMode.Always, typeof(RS485ConnectionSettings.RS485ComPortHelper), "Settings", "Settings_active", "Settings_active")]
      public bool Settings_active
      {
        get { return this.settings_active; }
        set { this.settings_active = value; }
      }

      public override string ToString()
      {
        return this.comPort;
      }
    }

    /// <summary>
    /// maps a certain device serial number to a channel index
    /// </summary>
    [Serializable]
    [DebuggerDisplay("Serial 0x{Serial.ToString(\"X8\")} - Channel {Channel}")]
    [TypeDescriptionProvider(typeof(HMITypeDescriptionProvider))]
    public class DeviceMapping : BaseSettingsSerializable, IEquatable<DeviceMapping>
    {
      /// <summary>
      /// Stored in the base class's value store under the key "Serial" and read back as 0 when
      /// unset. The hex converter shows it as eight hex digits.
      /// </summary>
      [HMIProperty(BrowsableMode.Always, typeof(DeviceMapping), "Settings", "Serial", "Serial", TypeConverter = typeof(UInt32HexTypeConverter))]
      [DataMember]
      public uint Serial
      {
        get
        {
          return this.GetValue<uint>(0u, "Serial");
        }
        set
        {
          this.SetValue(value, "Serial");
        }
      }

      [HMIProperty(BrowsableMode.Always, typeof(DeviceMapping), "Settings", "Channel", "Channel")]
      [DataMember]
      public int Channel
      {
        get
        {
          // Reads as 1 when nothing is stored, which matches the channel the parameterless
          // constructor passes.
          return this.GetValue<int>(1, "Channel");
        }
        set
        {
          this.SetValue(value, "Channel");
        }
      }

      public DeviceMapping()
        : this(0, 1)
      {  }

      public DeviceMapping(uint serial, int channel)
      {
        Serial = serial;
        Channel = channel;
      }

      /// <summary>
      /// Deserialization constructor that hands all restoring to the base class, which holds the
      /// values.
      /// </summary>
      public DeviceMapping(SerializationInfo info, StreamingContext context) : base(info, context)
      { }

      #region IEquatable<RS485ConnectionSettings.DeviceMapping> Member

      /// <summary>
      /// Two mappings are equal when Serial and Channel both match; nothing else is compared.
      /// </summary>
      public bool Equals(DeviceMapping other)
      {
        if (other == null) return false;
        return Serial == other.Serial && Channel == other.Channel;
      }

      #endregion

      #region Object Member

      public override bool Equals(object obj)
      {
        return Equals(obj as DeviceMapping);
      }

      public override int GetHashCode()
      {
        // Hashes an anonymous object built from the same two fields that Equals compares, so equal
        // mappings get equal hashes.
        return new { Serial, Channel }.GetHashCode();
      }

      public override string ToString()
      {
        // For example, Serial 255 and Channel 2 give "Serial 000000FF - Channel 2".
        return string.Format("Serial {0} - Channel {1}", Serial.ToString("X8"), Channel);
      }

      #endregion
    }

    public List<RS485ComPortHelper> RS485ComPortRates { get; set; }

    private List<string> comPorts;

    /// <summary>
    /// Excluded from the data contract and hidden from editors. It is only read by the COMPorts
    /// getter as a fallback.
    /// </summary>
    [Obsolete("Use COMPorts")]
    [Browsable(false)]
    [IgnoreDataMember]
    public string COMPort { get; set; }

    [Browsable(true)]
    [DataMember]
    public List<string> COMPorts
    {
      // While no list has been assigned, the getter creates a one-element list from the legacy
      // COMPort value. That way, settings that only set COMPort still yield a port list, and later
      // reads return the same list.
      get
      {
        if (comPorts == null)
        {
          comPorts = new List<string>();
          comPorts.Add(COMPort);
        }

        return comPorts;
      }
      set
      {
        comPorts = value;
      }
    }

    [Browsable(true)]
    [DataMember]
    public bool RTSEnabled { get; set; }

    [Browsable(true)]
    [DataMember]
    public RS485Baudrates RS485Baudrate { get; set; }

    [Browsable(true)]
    [DataMember]
    public RS485DuplexModes DuplexMode { get; set; }

    private List<DeviceMapping> mapping;

    [Browsable(true)]
    [DataMember]
    public List<DeviceMapping> Mapping
    {
      // Never returns null: if the field is null, an empty list is created and kept. Assigning
      // null just causes a fresh empty list on the next read.
      get
      {
        if (mapping == null)
        {
          mapping = new List<DeviceMapping>();
        }
        return mapping;
      }
      set
      {
        mapping = value;
      }
    }

    /// <summary>
    /// Carries no DataMember, so data contract serialization does not write it.
    /// </summary>
    [Browsable(true)]
    public bool UseSerialAsChannel { get; set; }

    /// <summary>
    /// Defaults: offset 0, 115200, a single port "COM1", RTS on, legacy half duplex, no mappings,
    /// serial-as-channel off.
    /// </summary>
    public RS485ConnectionSettings()
      : this(0, RS485Baudrates._115200, new List<string>() { "COM1" }, true, RS485DuplexModes.HALF_DUPLEX_LEGACY, new List<DeviceMapping>(), false)
    {  }

    /// <summary>
    /// Goes through the five-argument overload, which wraps the port in a one-element list.
    /// </summary>
    [Obsolete("Use COMPorts")]
    public RS485ConnectionSettings(int offset, RS485Baudrates baudrate, string port, bool rtsEnabled)
      : this(offset, baudrate, port, rtsEnabled, RS485DuplexModes.HALF_DUPLEX_LEGACY)
    {
    }

    [Obsolete("Use COMPorts")]
    public RS485ConnectionSettings(int offset, RS485Baudrates baudrate, string port, bool rtsEnabled, RS485DuplexModes duplexMode)
      : this(offset, baudrate, new List<string>(){ port }, rtsEnabled,
        duplexMode, new List<DeviceMapping>(), false)
    {  }

    /// <summary>
    /// Throws on a null mapping list. The ports are copied into a new list, so later changes to the
    /// caller's list are not seen. The mapping list is stored as passed, so the caller and these
    /// settings share it. RS485ComPortRates is left unset.
    /// </summary>
    public RS485ConnectionSettings(int offset, RS485Baudrates baudrate, List<string> ports, bool rtsEnabled, RS485DuplexModes duplexMode, List<DeviceMapping> mapping, bool useSerial)
      : base(offset)
    {
      if (mapping == null) throw new ArgumentNullException("mapping");

      this.RS485Baudrate = baudrate;
      this.COMPorts = new List<string>(ports);
      this.RTSEnabled = rtsEnabled;
      this.DuplexMode = duplexMode;
      Mapping = mapping;
      this.UseSerialAsChannel = useSerial;
    }

    /// <summary>
    /// Same steps as the previous constructor, and it also stores the given per-port rate list as
    /// passed.
    /// </summary>
    public RS485ConnectionSettings(int offset, RS485Baudrates baudrate, List<string> ports, bool rtsEnabled, RS485DuplexModes duplexMode, List<DeviceMapping> mapping, bool useSerial, List<RS485ComPortHelper> rates)
      : base(offset)
    {
      if (mapping == null) throw new ArgumentNullException("mapping");

      this.RS485Baudrate = baudrate;
      this.RS485ComPortRates = rates;
      this.COMPorts = new List<string>(ports);
      this.RTSEnabled = rtsEnabled;
      this.DuplexMode = duplexMode;
      Mapping = mapping;
      this.UseSerialAsChannel = useSerial;
    }

    #region IEquatable<RS485ConnectionSettings> Members

    /// <summary>
    /// Compares the base fields, then the port lists element by element in order, then RTS, baud
    /// rate and duplex mode, and finally the mappings in order using DeviceMapping.Equals. Order
    /// matters: ["COM1","COM2"] and ["COM2","COM1"] are not equal.
    /// </summary>
    public bool Equals(RS485ConnectionSettings other)
    {
      if (other == null) return false;
      if (object.ReferenceEquals(this, other)) return true;

      return base.Equals(other)
        && COMPorts.SequenceEqual(other.COMPorts)
        && RTSEnabled == other.RTSEnabled
        && RS485Baudrate == other.RS485Baudrate
        && DuplexMode == other.DuplexMode
        && Mapping.SequenceEqual(other.Mapping);
    }

    #endregion
  }

  /// <summary>
  /// the settings for the moxa on cell (GPRS) connection
  /// </summary>
  [Serializable]
  [DataContract(Namespace = "http://schemas.branetor.de/SmartFrameServices/Types")]
  public class MoxaOnCellConnectionSettings : ConnectionSettings, IEquatable<MoxaOnCellConnectionSettings>
  {
    /// <summary>
    /// The explicit contract name gives this nested enum its own name in serialized data. The
    /// client settings class below reuses it.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://schemas.branetor.de/SmartFrameServices/Types", Name = "ModesMoxaOnCellSettings")]
    public enum Modes
    {
      [EnumMember]
      NORMAL = 0,
      [EnumMember]
      TMIB = 1,
      [EnumMember]
      UMRR = 2,
      [EnumMember]
      TMIBv2 = 3,
      [EnumMember]
      UDP = 4,
      // Proxy modes the TMEM configurator sets.
      [EnumMember]
      Undefined = 5,
      [EnumMember]
      Alone = 6,
      [EnumMember]
      Mixed = 7,
      [EnumMember]
      NoProxy = 8,
      [EnumMember]
      Slave = 9,
      [EnumMember]
      TCPClient = 10,
    }

    private NetworkAddress networkAddress;

    [DataMember]
    public NetworkAddress NetworkAddress
    {
      // When no address has been set, each read returns a new default address, so callers never
      // get null from the getter.
      get
      {
        return networkAddress ?? new NetworkAddress("192.168.11.1");
      }
      set
      {
        networkAddress = value;
      }
    }

    [DataMember]
    public uint Port { get; set; }

    [DataMember]
    public Modes Mode { get; set; }

    /// <summary>
    /// Defaults: offset 0, the default address, port 55555, mode TMIBv2.
    /// </summary>
    public MoxaOnCellConnectionSettings()
      : this(0, NetworkAddress.Parse("192.168.11.1"), 55555, Modes.TMIBv2)
    { }

    public MoxaOnCellConnectionSettings(int offset, NetworkAddress address, uint port, Modes mode)
      : base(offset)
    {
      NetworkAddress = address;
      Port = port;
      Mode = mode;
    }

    #region IEquatable<MoxaOnCellConnectionSettings> Members

    public bool Equals(MoxaOnCellConnectionSettings other)
    {
      if (other == null) return false;
      if (object.ReferenceEquals(this, other)) return true;

      // Checks in order, stopping at the first mismatch: base fields, then address, then port,
      // then mode.
      if (base.Equals(other))
      {
        if ((null == NetworkAddress && null == other.NetworkAddress || NetworkAddress.Equals(other.NetworkAddress)))
        {
          if (Port == other.Port)
          {
            return Mode == other.Mode;
          }
        }
      }
      return false;
    }
    #endregion
  }

  /// <summary>
  /// the settings for the moxa onboard access point
  /// </summary>
  [Serializable]
  public class MoxaClientConnectionSettings : ConnectionSettings, IEquatable<MoxaClientConnectionSettings>
  {
    /// <summary>
    /// This class has no data contract, so these are plain auto-properties. DetectedSerial is not
    /// set by any constructor and stays 0 until assigned.
    /// </summary>
    public NetworkAddress NetworkAddress { get; set; }

    public int DeviceID { get; set; }

    public uint DetectedSerial { get; set; }

    public MoxaOnCellConnectionSettings.Modes Mode { get; set; }

    public MoxaClientConnectionSettings() : this(0, NetworkAddress.Parse("192.168.11.1"), -1, MoxaOnCellConnectionSettings.Modes.UMRR) { }

    /// <summary>
    /// Sets BusOffset directly after the base's parameterless constructor has run, instead of
    /// passing the offset to a base constructor.
    /// </summary>
    public MoxaClientConnectionSettings(int offset, NetworkAddress networkAddress, int deviceID, MoxaOnCellConnectionSettings.Modes mode = MoxaOnCellConnectionSettings.Modes.UMRR)
    {
      BusOffset = offset;
      NetworkAddress = networkAddress;
      DeviceID = deviceID;
      Mode = mode;
    }

    public override string ToString()
    {
      // A DeviceID of -1 is shown as "?". For example, ID 3 gives "ID3 - " followed by the
      // address, while -1 gives "ID? - " followed by the address.
      return string.Format("ID{0} - {1}", DeviceID != -1 ? DeviceID.ToString() : "?", NetworkAddress);
    }

    #region IEquatable<MoxaClientConnectionSettings> Members

    public bool Equals(MoxaClientConnectionSettings other)
    {
      if (other == null) return false;
      if (object.ReferenceEquals(this, other)) return true;

      // Equality covers the base fields, then the network address, then DeviceID.
      if (base.Equals(other))
      {
        if ((null == NetworkAddress && null == other.NetworkAddress || NetworkAddress.Equals(other.NetworkAddress)))
        {
          return DeviceID == other.DeviceID;
        }
      }
      return false;
    }
    #endregion
  }

  /// <summary>
  /// the settings for the sms-ethernet connection
  /// </summary>
  [Serializable]
  [DataContract(Namespace = "http://schemas.branetor.de/SmartFrameServices/Types")]
  public class SMSEthernetConnectionSettings : MoxaOnCellConnectionSettings, IEquatable<SMSEthernetConnectionSettings>
  {
    private NetworkAddress mcIP;

    [DataMember]
    public NetworkAddress MultiCastAddress
    {
      get
      {
        // Like the inherited address, the getter falls back to a new default multicast address
        // whenever the field is null.
        return mcIP ?? new NetworkAddress("239.144.0.0");
      }
      set
      {
        mcIP = value;
      }
    }
    /// <summary>
    /// The initializers give the same defaults that the parameterless constructor assigns again
    /// after the base constructor returns.
    /// </summary>
    [DataMember]
    public uint MulticastPort { get; set; } = 60000u;

    [DataMember]
    [TypeConverter(typeof(UInt32HexTypeConverter))]
    public uint ClientID { get; set; } = 0x01000001u;

    /// <summary>
    /// Passes port 60001 and UDP mode to the base. The multicast defaults are then set explicitly.
    /// </summary>
    public SMSEthernetConnectionSettings()
      : base(0, NetworkAddress.Parse("192.168.11.1"), 60001, MoxaOnCellConnectionSettings.Modes.UDP)
    {
      MultiCastAddress = NetworkAddress.Parse("239.144.0.0");
      MulticastPort = 60000;
      ClientID = 0x01000001;
    }

    /// <summary>
    /// The mode is always UDP here; the caller chooses only the offsets, addresses, ports and
    /// client ID.
    /// </summary>
    public SMSEthernetConnectionSettings(int offset, NetworkAddress multicastIP, uint multicastPort, uint clientID,
      NetworkAddress address, uint port)
      : base(offset, address, port, MoxaOnCellConnectionSettings.Modes.UDP)
    {
      MultiCastAddress = multicastIP;
      MulticastPort = multicastPort;
      ClientID = clientID;
    }

    #region IEquatable<SMSEthernetConnectionSettings> Members

    /// <summary>
    /// returns true if other object is equal to this one.
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public bool Equals(SMSEthernetConnectionSettings other)
    {
      if (other == null) return false;
      if (object.ReferenceEquals(this, other)) return true;

      // base.Equals resolves to the inherited typed overload, so address, port and mode are
      // compared first. The multicast address, multicast port and client ID are checked only after
      // those match.
      if (base.Equals(other))
      {
        if ((null == MultiCastAddress && null == other.MultiCastAddress || MultiCastAddress.Equals(other.MultiCastAddress)))
        {
          if (MulticastPort == other.MulticastPort)
          {
            return ClientID == other.ClientID;
          }
        }
      }

      return false;
    }
    #endregion
  }
}
