/*
 * Plain property bag holding one device slot's clock, serial number, address and firmware values;
 * TMIBRenderer fills these slots and forwards them to popups and Execute subscribers.
 */
using System;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    class DataToDisplayInTMIBInfoRect
    {
        public DateTime RTC { get; set; }
        public UInt32 SerialNr { get; set; }
        public String IP { get; set; }
        public string FWVersion { get; set; }
        public string IPSDLC { get; set; }
        public string IPForSDLC { get; set; }
        public string SubnetSDLC { get; set; }
        public string GatewaySDLC { get; set; }
    }
}
