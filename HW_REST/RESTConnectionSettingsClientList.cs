/*
 * Connection settings that extend RESTConnectionSettings with a list of HMI REST server settings,
 * marked for both binary and data-contract serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SmartFrame.Basic;
using SmartFrame.App.Forms;
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Settings.Module.HW;

namespace SmartFrame.Modules.HW.REST
{
    [Serializable]
    [DataContract(Namespace = "http://schemas.branetor.de/SmartFrameServices/Types")]
    public class RESTConnectionSettingsClientList : RESTConnectionSettings
    {
        /// <summary>
        /// Serialized as part of the data contract. The inline empty list only applies to objects
        /// built through a constructor, not to ones the serializer creates.
        /// </summary>
        [DataMember]
        public  List<HMIRESTServerSettings> Clients = new List<HMIRESTServerSettings>();

        public RESTConnectionSettingsClientList() : base()
        {
            
        }

        public RESTConnectionSettingsClientList(int offset, NetworkAddress address)
            : base(offset, address, "", "", "", 80)
        {
     

        }
    }
}
