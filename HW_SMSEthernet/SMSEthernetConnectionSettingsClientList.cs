/*
 * Connection settings that extend the base SMS Ethernet settings with a list of client entries of
 * type MoxaAsServerSettings. Through DataMember, the list is included in data-contract
 * serialization along with the inherited settings.
 */
using SmartFrame.App.Settings.Module.HW;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SmartFrame.Modules.HW.SMSEthernet
{
    [Serializable]
    [DataContract(Namespace = "http://schemas.branetor.de/SmartFrameServices/Types")]
    public class SMSEthernetConnectionSettingsClientList : SmartFrame.App.Forms.Connection.SMSEthernetConnectionSettings
    {
        /// <summary>
        /// The initializer gives new instances an empty list, but DataContractSerializer runs
        /// neither initializers nor constructors, so Clients stays null when the data lacks it.
        /// </summary>
        [DataMember]
        public List<MoxaAsServerSettings> Clients = new List<MoxaAsServerSettings>();

        public SMSEthernetConnectionSettingsClientList()
        {
        }

        /// <summary>
        /// Passes every argument to the base class and leaves Clients empty.
        /// </summary>
        public SMSEthernetConnectionSettingsClientList(
            int offset,
            SmartFrame.Basic.NetworkAddress multicastIP, uint multicastPort, uint clientID,
            SmartFrame.Basic.NetworkAddress address, uint port)
            : base(offset, multicastIP, multicastPort, clientID, address, port)
        {
        }
    }
}
