/*
 * Holds one server's address, port, unit type, active flag and reachability, raises change
 * notifications for them, and keeps a list of sub-server entries in step. Setting UnitType can
 * move the port between two ranges, resizes SubServer to the count
 * TMIBSettings.MaxConnectedSubservers gives, and renumbers the sub-ports. Setting Address or Port
 * pushes the new value down to the sub-entries. For a tisf entry with port P, sub-entry i gets
 * port P + i + 1.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator.AutoDetect.Controls
{
    public class ServerEntry : INotifyPropertyChangedImpl
    {
        bool isActive = true;
        public bool IsActive { get => isActive; set { if (isActive != value) { isActive = value; NotifyPropertyChanged(nameof(IsActive)); } } }

        NetworkAddress address = new NetworkAddress("192.168.11.100");
        /// <summary>
        /// A changed address is copied to every sub-entry.
        /// </summary>
        public NetworkAddress Address { get => address; set { if (address != value) { address = value; NotifyPropertyChanged(nameof(Address)); AdjustSubServerAddress(); } } }

        ushort port = 55555;
        /// <summary>
        /// A changed port renumbers the sub-entry ports, but only for tisf.
        /// </summary>
        public ushort Port { get => port; set { if (port != value) { port = value; NotifyPropertyChanged(nameof(Port)); AdjustSubServerPort(); } } }

        UnitType unitType = UnitType.Unknown;
        public UnitType UnitType
        {
            get => unitType;
            set
            {
                if (unitType != value)
                {
                    unitType = value;
                    NotifyPropertyChanged(nameof(UnitType));
                    NotifyPropertyChanged(nameof(IsPortEditable));

                    // Example: switching to tisf with port 55560 sets Port to 4000; switching an
                    // editable-address entry away from tisf with port 4003 sets 55555. Sub-entries
                    // have IsAddressEditable false, so their ports in 4000–4008 are kept when
                    // their type changes.
                    if (UnitType.tisf == unitType && 55555 <= Port && Port <= 55570)
                    {
                        // client to main TCP port
                        Port = 4000;
                    }
                    else if (UnitType.tisf != unitType && IsAddressEditable && 4000 <= Port && Port <= 4008)
                    {
                        // reset to main TCP port (we made this assumption myself)
                        Port = 55555;
                    }

                    // The count is fixed before the ports, so the renumbering also covers entries
                    // that were just appended.
                    AdjustSubServerCount();
                    AdjustSubServerPort();
                }
            }
        }

        /// <summary>
        /// Only stored, and handed on to the sub-entries that AdjustSubServerCount creates.
        /// </summary>
        private object Settings { get; set; }

        FlagStateControl.FlagStates isReachable = FlagStateControl.FlagStates.Indeterminate;
        public FlagStateControl.FlagStates IsReachable { get => isReachable; set { if (isReachable != value) { isReachable = value; NotifyPropertyChanged(nameof(IsReachable)); } } }
        ObservableList<ServerEntry> subServer = new ObservableList<ServerEntry>();
        /// <summary>
        /// Assigning a new list raises the notification but does not resize or renumber it; that
        /// happens on the next UnitType, Address or Port change.
        /// </summary>
        public ObservableList<ServerEntry> SubServer { get => subServer; set { if (subServer != value) { subServer = value; NotifyPropertyChanged(nameof(SubServer)); } } }

        bool isAddressEditbale = true;
        public bool IsAddressEditable { get => isAddressEditbale; set { if (isAddressEditbale != value) { isAddressEditbale = value; NotifyPropertyChanged(nameof(IsAddressEditable)); } } }
        bool isPortEditable = true;
        /// <summary>
        /// Reads false for tisf and HubError whatever the stored flag is; the UnitType setter
        /// raises the notification for it.
        /// </summary>
        public bool IsPortEditable { get => isPortEditable && (UnitType.tisf != this.UnitType) && !(UnitType.HubError == this.UnitType); set { if (isPortEditable != value) { isPortEditable = value; NotifyPropertyChanged(nameof(IsPortEditable)); } } }
                
        public ServerEntry(UnitType type, object settings)
        {
            Settings = settings;
            // Passing Unknown changes nothing in the setter, so no port adjustment or sub-server
            // sizing happens.
            this.UnitType= type; // important for the port assignment
        }

        public ServerEntry(TMIBSettings tmib, object settings) : this(tmib.NetworkAddress, tmib.Port16, tmib.UnitType, settings)
        {
        }

        public ServerEntry(SensorSettings sensor, object settings) : this(sensor.NetworkAddress, sensor.Port, sensor.UnitType, settings)
        {
        }


        /// <summary>
        /// Address and Port are set while the type is still Unknown, so the UnitType assignment
        /// last sees the loaded port. Example: a stored tisf port of 55560 becomes 4000.
        /// </summary>
        private ServerEntry(NetworkAddress address, ushort port, UnitType type, object settings)
        {
            Settings = settings;
            Address = address;
            Port = port;
            UnitType = type;
        }

        private void AdjustSubServerCount()
        {
            // Entries beyond the limit are removed from the end; missing entries are appended.
            int num = TMIBSettings.MaxConnectedSubservers(UnitType);
            
            while (SubServer.Count > num)
                SubServer.RemoveAt(SubServer.Count - 1);
            while (SubServer.Count < num)
                SubServer.Add(new ServerEntry(UnitType.tisf_100, Settings) { Address = this.Address, Port = (ushort)(this.Port + SubServer.Count + 1), IsAddressEditable = false});

            foreach (var subEntry in SubServer)
            {
                // Sub-entry ports are read-only when this entry is HubError; each sub-entry's own
                // getter still applies its type rule on top of that.
                subEntry.IsPortEditable = !(UnitType == UnitType.HubError);
            }
        }

        private void AdjustSubServerAddress()
        {
            foreach (ServerEntry subEntry in SubServer)
            {
                subEntry.Address = this.Address;
            }
        }

        private void AdjustSubServerPort()
        {
            // Non-tisf entries keep whatever sub-ports they have.
            if (UnitType.tisf != this.UnitType)
            {
                return;
            }

            for (int i = 0; i < SubServer.Count; ++i)
            {
                SubServer[i].Port = (ushort)(this.Port + i + 1);
            }
        }
    }
}
