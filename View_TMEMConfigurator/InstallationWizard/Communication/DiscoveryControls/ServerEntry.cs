/*
 * Describes a network endpoint (address, port, unit type and reachability flag) with change
 * notification, plus a list of child entries that follow it. Setting Address copies the address to
 * every child. Setting Port renumbers the children as Port+1, Port+2 and so on for TISF and TISM.
 * Setting UnitType moves the port between the 55555 and 4000 default ranges and resizes the child
 * list. Children are Client entries whose address cannot be edited.
 */
using SmartFrame.Basic;
using SmartFrame.WPF.Controls.FlagStateControl;

using SmartFrame.Modules.View.TMEMConfigurator.TISF;

namespace SmartFrame.Modules.View.TMEMConfigurator.InstallationWizard.Communication.DiscoveryControls
{
    public class ServerEntry : INotifyPropertyChangedImpl
    {
        private bool isActive = true;
        public bool IsActive
        {
            get { return isActive; }
            set
            {
                if (isActive != value)
                {
                    isActive = value;
                    NotifyPropertyChanged("IsActive");
                }
            }
        }

        private NetworkAddress address = new NetworkAddress("192.168.11.2");
        public NetworkAddress Address
        {
            get { return address; }
            set
            {
                if (address != value)
                {
                    address = value;
                    NotifyPropertyChanged("Address");
                    AdjustSubServerAddress();
                }
            }
        }

        private ushort port = 55555;
        public ushort Port
        {
            get { return port; }
            set
            {
                if (port != value)
                {
                    port = value;
                    NotifyPropertyChanged("Port");
                    AdjustSubServerPort();
                }
            }
        }

        private UnitType unitType = UnitType.TISF;
        public UnitType UnitType
        {
            get { return unitType; }
            set
            {
                if (unitType != value)
                {
                    unitType = value;
                    NotifyPropertyChanged("UnitType");
                    // IsPortEditable is computed from UnitType, so it is notified here even though
                    // its own field does not change.
                    NotifyPropertyChanged("IsPortEditable");

                    // adjust port to default
                    if (UnitType.TISM == unitType
                        && 55555 <= Port && Port <= 55570)
                    {
                        Port = 4000;
                    }
                    else if (UnitType.TISM != unitType
                        && IsAddressEditable
                        && 4000 <= Port && Port <= 4008)
                    {
                        Port = 55555;
                    }

                    AdjustSubServerCount();
                    AdjustSubServerPort();
                }
            }
        }

        private FlagStateControl.FlagStates isReachable = FlagStateControl.FlagStates.Flag7;
        public FlagStateControl.FlagStates IsReachable
        {
            get { return isReachable; }
            set
            {
                if (isReachable != value)
                {
                    isReachable = value;
                    NotifyPropertyChanged("IsReachable");
                }
            }
        }

        private ObservableList<ServerEntry> subServer = new ObservableList<ServerEntry>();
        public ObservableList<ServerEntry> SubServer
        {
            get { return subServer; }
            set
            {
                if (subServer != value)
                {
                    subServer = value;
                    NotifyPropertyChanged("SubServer");
                }
            }
        }

        private bool isAddressEditbale = true;
        public bool IsAddressEditable
        {
            get { return isAddressEditbale; }
            set
            {
                if (isAddressEditbale != value)
                {
                    isAddressEditbale = value;
                    NotifyPropertyChanged("IsAddressEditable");
                }
            }
        }

        private bool isPortEditable = true;
        public bool IsPortEditable
        {
            // A TISM entry reports its port as never editable, whatever the stored flag holds.
            get { return isPortEditable && UnitType.TISM != UnitType; }
            set
            {
                if (isPortEditable != value)
                {
                    isPortEditable = value;
                    NotifyPropertyChanged("IsPortEditable");
                }
            }
        }

        public ServerEntry() { }

        public ServerEntry(TISF.TMIBSettings tmib) : this(tmib.NetworkAddress, tmib.Port, tmib.UnitType) { }

        public ServerEntry(SensorSettings sensor) : this(sensor.NetworkAddress, sensor.Port, sensor.UnitType) { }

        /// <summary>
        /// Address is set before UnitType so the sub-entries created when the type changes copy the
        /// final address. Setting UnitType to TISF (the field default) does not fire the setter, so
        /// the sub-entries are sized and numbered here explicitly afterwards.
        /// </summary>
        public ServerEntry(NetworkAddress address, ushort port, UnitType type)
        {
            Address = address;
            Port = port;
            UnitType = type;
            AdjustSubServerCount();
            AdjustSubServerPort();
        }

        #region SubServer handling

        private void AdjustSubServerCount()
        {
            // TMIBSettings.MaxConnectedSensors decides the child count, and App entries always get
            // none. Surplus children are removed from the end.
            var count = TMIBSettings.MaxConnectedSensors(UnitType);
            if (UnitType.App == UnitType)
                count = 0;

            while (SubServer.Count > count)
                SubServer.RemoveAt(SubServer.Count - 1);

            while (SubServer.Count < count)
            {
                // A child added at index i gets Port+i+1, the same numbering AdjustSubServerPort
                // uses. Example: Port 4000 and count 2 gives children on 4001 and 4002. The ushort
                // cast wraps, so Port 65535 gives 0 for the first child.
                SubServer.Add(new ServerEntry()
                {
                    UnitType = UnitType.Client,
                    Address = Address,
                    Port = (ushort)(Port + SubServer.Count + 1),
                    IsAddressEditable = false
                });
            }

            foreach (var server in SubServer)
            {
                // TISF does not need port adjustment. If the c
                // configuration is invalid, the TISF will be unreachable
                server.IsPortEditable = UnitType.TISF != UnitType;
            }
        }

        private void AdjustSubServerAddress()
        {
            foreach (var server in SubServer)
            {
                server.Address = Address;
            }
        }

        /// <summary>
        /// For unit types other than TISF and TISM, the children keep the ports they already have.
        /// </summary>
        private void AdjustSubServerPort()
        {
            if (UnitType.TISF == UnitType
                || UnitType.TISM == UnitType)
            {
                for (var i = 0; i < SubServer.Count; i++)
                {
                    SubServer[i].Port = (ushort)(Port + i + 1);
                }
            }
        }

        #endregion
    }
}
