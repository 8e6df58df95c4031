/*
 * Concrete converters over UnitType whose result depends on one unit capability: Ethernet, a
 * TCP/IP or UDP client, a TCP/IP or UDP server, or membership of the UMRR_RR family. Each one
 * delegates its test to UnitConnections or Unit and ignores the converter parameter.
 */
using System.Windows;

namespace SmartFrame.App.Settings.TypeConverters
{
    public class SupportsEthernetConverter : SupportsConverter<UnitType>
    {
        protected override bool IsSupported(UnitType value, object parameter)
        {
            return UnitConnections.SupportsEthernet(value);
        }
    }

    public class SupportClientConverter : SupportsConverter<UnitType>
    {
        protected override bool IsSupported(UnitType value, object parameter)
        {
            // Either transport is enough to count as client support.
            return UnitConnections.SupportsTCPIPClient(value)
                    || UnitConnections.SupportsUDPClient(value);
        }
    }
    public class SupportsServerConverter : SupportsConverter<UnitType>
    {
        protected override bool IsSupported(UnitType value, object parameter)
        {
            // Likewise, either a TCP/IP or a UDP server counts.
            return UnitConnections.SupportsTCPIPServer(value) 
                || UnitConnections.SupportsUDPServer(value);
        }
    }
	
	 public class IsFamilyUMRR_RRConverter : SupportsConverter<UnitType>
    {
        protected override bool IsSupported(UnitType value, object parameter)
        {
            return Unit.IsFamilyUMRR_RR(value);
        }
    }

}
