/*
 * Decides which connection types a unit type can use and picks a fallback when a requested one is
 * not available. The per-type switches and the Unit family checks form the base; Supports maps a
 * UnitConnectionType plus a server or client side onto them, and AdjustConnectionType calls
 * Supports in a fixed order of preference to rewrite a caller's choice. The only shared state read
 * is the run-time user level from the SettingsManager singleton, which can rule out virtual
 * connections.
 */
using SmartFrame.App;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings.Module.App;

namespace SmartFrame
{
  public static class UnitConnections
  {
    /// <summary>
    /// Routes by the type of the interface unit; any type other than the three listed can take no
    /// sensor.
    /// </summary>
    public static bool canConnectUnit2TMIB(UnitType tmibType, UnitType sensorType)
    {
      switch (tmibType)
      {
        case UnitType.Moxa:
          return canConnectUnit2Moxa(sensorType);
        case UnitType.TMIB_V2:
          return canConnectUnit2TMIBv2(sensorType);
        case UnitType.TMIB_V3:
          return canConnectUnit2TMIBv3(sensorType);
        default:
          return false;
      }
    }

    /// <summary>
    /// Moxa accepts the same sensors as TMIB_V2.
    /// </summary>
    public static bool canConnectUnit2Moxa(UnitType type)
    {
      return canConnectUnit2TMIBv2(type);
    }

    public static bool canConnectUnit2TMIBv2(UnitType type)
    {
      return Unit.IsFamilyUMRR_0C_11(type);
    }

    public static bool canConnectUnit2TMIBv3(UnitType type)
    {
      return Unit.IsFamilyUMRR_RR(type);
    }

    /// <summary>
    /// RS485 support is a fixed list, unlike CAN, which defers to the Unit family check.
    /// </summary>
    public static bool SupportsRS485(UnitType type)
    {
      switch (type)
      {
        case UnitType.UMRR_0C:
        case UnitType.UMRR_11:
        case UnitType.UMRR_12:
        case UnitType.UMRR_9D:
        case UnitType.UMRR_A4:
        case UnitType.UMRR_A7:
          return true;
        default:
          return false;
      }
    }

    public static bool SupportsCAN(UnitType type)
    {
      return Unit.IsFamilyUMRR_0C_11(type);
    }

    /// <summary>
    /// True when any Ethernet variant fits on either side: UDP client or server, REST, or TCP/IP
    /// client or server.
    /// </summary>
    public static bool SupportsEthernet(UnitType type)
    {
      return SupportsSMSEthernet(type) || SupportsTCPIP(type);
    }
    public static bool SupportsSMSEthernet(UnitType type)
    {
      return SupportsUDPClient(type)|| SupportsUDPServer(type) || SupportsREST(type);
    }
    
    /// <summary>
    /// On the server side REST counts as well as UDP, on the client side only UDP; for example
    /// TMIB_V3 gives true as server and false as client.
    /// </summary>
    public static bool SupportsSMSEthernet(UnitType type, bool isServer)
    {
      return isServer?
                      SupportsUDPServer(type) || SupportsREST(type)
                    : SupportsUDPClient(type)
                    ;
    }

    public static bool SupportsUDPClient(UnitType type)
    {
      switch (type)
      {
        case UnitType.UMRR_11:
        case UnitType.UMRR_12:
        case UnitType.UMRR_9D:
        case UnitType.UMRR_A4:
        case UnitType.UMRR_A7:
          return true;
        default:
          return false;
      }
    }

    public static bool SupportsUDPServer(UnitType type)
    {
      switch (type)
      {
        case UnitType.UMRR_11:
        case UnitType.UMRR_12:
        case UnitType.UMRR_96:
        case UnitType.UMRR_9F:
        case UnitType.UMRR_A1:
        case UnitType.UMRR_A4:
        case UnitType.UMRR_A7:
          return true;
        default:
          return false;
      }
    }

    public static bool SupportsTCPIP(UnitType type)
    {
      return SupportsTCPIPClient(type) || SupportsTCPIPServer(type);
    }

    public static bool SupportsTCPIP(UnitType type, bool isServer)
    {
      return isServer ?
                       SupportsTCPIPServer(type)
                    : SupportsTCPIPClient(type)
                    ;
    }

    public static bool SupportsTCPIPClient(UnitType type)
    {
      switch (type)
      {
        case UnitType.UMRR_0C:
        case UnitType.TMIB_V2:
        case UnitType.Moxa:
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// The server list matches the client list, so for these types TCP/IP works on either side.
    /// </summary>
    public static bool SupportsTCPIPServer(UnitType type)
    {
      switch (type)
      {
        case UnitType.UMRR_0C:
        case UnitType.TMIB_V2:
        case UnitType.Moxa:
          return true;
        default:
          return false;
      }
    }

    public static bool SupportsREST(UnitType type)
    {
      switch (type)
      {
        case UnitType.TMIB_V3:
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// Picks by priority REST, then UDP, then TCP/IP, checking both sides; for example UMRR_0C has
    /// neither REST nor UDP but has TCP/IP, so the result is ETHERNET.
    /// </summary>
    public static UnitConnectionType GetDefEthernetConnectionType(UnitType type)
    {
      if (SupportsREST(type))
        return UnitConnectionType.REST;
      if (SupportsSMSEthernet(type))
        return UnitConnectionType.UDP_ETHERNET;
      if (SupportsTCPIP(type))
        return UnitConnectionType.ETHERNET;
      return UnitConnectionType.UNDEFINED;
    }

    /// <summary>
    /// Checks the requested side first and, if nothing fits, falls back to the side-agnostic
    /// overload; for example UMRR_96 as client has no UDP client and no TCP/IP, so the fallback
    /// finds its UDP server and returns UDP_ETHERNET.
    /// </summary>
    public static UnitConnectionType GetDefEthernetConnectionType(UnitType type, bool isServer)
    {
      if (isServer)
      {
        if (SupportsREST(type))
          return UnitConnectionType.REST;
      }
      if (SupportsSMSEthernet(type, isServer))
        return UnitConnectionType.UDP_ETHERNET;
      if (SupportsTCPIP(type, isServer))
        return UnitConnectionType.ETHERNET;
      return GetDefEthernetConnectionType(type);
    }

    public static bool SupportsVirtual(UnitType type)
    {
      switch (type)
      {
        case UnitType.UMRR_0C:
        case UnitType.UMRR_11:
        case UnitType.UMRR_12:
        case UnitType.UMRR_9D:
        case UnitType.UMRR_A1:
        case UnitType.UMRR_A4:
        case UnitType.UMRR_A7:
          return true;
        default:
          return false;
      }
    }

    public static bool Supports(UnitType type, UnitConnectionType devType, bool isServer)
    {
      switch (devType)
      {
        case UnitConnectionType.VIRTUAL:
          {
            // Customer user levels never get virtual connections, whatever the unit type.
            var instance = SettingsManager.Instance.AppSettings;
            if(instance.ModuleManagerSettings.UserLevelRunTime == SFUserLevel.TM_Customer ||
              instance.ModuleManagerSettings.UserLevelRunTime == SFUserLevel.TM_Customer_ETMDemo) // tmCustomer or tmCustomerDemo
            {
              return false;
            }
            else
            {
              return SupportsVirtual(type);
            }
          }
        case UnitConnectionType.CAN:
          return SupportsCAN(type);
        case UnitConnectionType.RS485:
          return SupportsRS485(type);
        case UnitConnectionType.UDP_ETHERNET:
          return SupportsSMSEthernet(type, isServer);
        case UnitConnectionType.ETHERNET:
          return SupportsTCPIP(type, isServer);
        case UnitConnectionType.REST:
          return isServer ? SupportsREST(type) : false;
        // UNDEFINED and any value not named in the enum count as supported.
        default:
          return true;
      }
    }

    /// <summary>
    /// Returns false without touching the refs when the current choice is already supported, or
    /// when nothing fits; otherwise sets both refs to the first fit and returns true.
    /// </summary>
    public static bool AdjustConnectionType(UnitType type, ref UnitConnectionType devType, ref bool isServer)
    {
      if (Supports(type, devType, isServer))
        return false;
      // Non-Ethernet and UDP choices first try TCP/IP as server, then as client; an unsupported
      // TCP/IP choice tries the other side.
      switch (devType)
      {
        case UnitConnectionType.CAN:
        case UnitConnectionType.RS485:
        case UnitConnectionType.VIRTUAL:
        case UnitConnectionType.UDP_ETHERNET:
          if (Supports(type, UnitConnectionType.ETHERNET, true))
          {
            devType = UnitConnectionType.ETHERNET;
            isServer = true;
            return true;
          }
          else if (Supports(type, UnitConnectionType.ETHERNET, false))
          {
            devType = UnitConnectionType.ETHERNET;
            isServer = false;
            return true;
          }
          break;
        case UnitConnectionType.ETHERNET:
          if (Supports(type, UnitConnectionType.ETHERNET, !isServer))
          {
            devType = UnitConnectionType.ETHERNET;
            isServer = !isServer;
            return true;
          }
          break;
      }
      // Last resort order: REST server, UDP client, RS485, CAN, virtual. For example UMRR_11 asked
      // for ETHERNET as server has no TCP/IP on either side, so it ends as a UDP_ETHERNET client.
      if(Supports(type, UnitConnectionType.REST, true))
      {
        devType = UnitConnectionType.REST;
        isServer = true;
        return true;
      }
      if (Supports(type, UnitConnectionType.UDP_ETHERNET, false))
      {
        devType = UnitConnectionType.UDP_ETHERNET;
        isServer = false;
        return true;
      }
      if (Supports(type, UnitConnectionType.RS485, false))
      {
        devType = UnitConnectionType.RS485;
        isServer = false;
        return true;
      }
      if (Supports(type, UnitConnectionType.CAN, false))
      {
        devType = UnitConnectionType.CAN;
        isServer = false;
        return true;
      }
      if (Supports(type, UnitConnectionType.VIRTUAL, false))
      {
        devType = UnitConnectionType.VIRTUAL;
        isServer = false;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Explicit numbers keep each name's value fixed; UNDEFINED is 0, the enum's default value.
    /// </summary>
    public enum UnitConnectionType
    {
      UNDEFINED = 0,
      CAN = 1,
      RS485 = 2,
      ETHERNET = 3,
      VIRTUAL = 4,
      UDP_ETHERNET = 5,
      REST = 6,
    }
  }
}
