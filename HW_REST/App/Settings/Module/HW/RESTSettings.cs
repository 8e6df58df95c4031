/*
 * Holds the module-level settings of the REST hardware module. These are the host address it binds
 * to, a list of per-server HMIRESTServerSettings entries, three timeout values and a channel
 * number offset. Every value goes through the inherited GetValue/SetValue storage under a string
 * key. Both constructors run SetDLLInfo and then subscribe to static CustomCollectionEditor
 * events, so edits made in any collection editor come back as property-change notifications on
 * this object. The nested editor labels list entries by channel, address and path, and refreshes
 * its grid after each edit.
 */
using Microsoft.Win32;
using SmartFrame.App.Controls;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Editor;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.Generic.TypeConverters;
using SmartFrame.Modules.HW.REST;
using SmartFrame.Modules.HW.REST.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SmartFrame.App.Manager;
using SmartFrame.Basic.CANSpec;
using SFGen = SmartFrame.Generic;

namespace SmartFrame.App.Settings.Module.HW
{
    [TypeConverter(typeof(SmartFrame.App.Forms.PropertySorter))]
    [Serializable]
    public class RESTSettings : IOModuleSettings
    {
        protected const string ServerSocketSettingsCategory = "ServerSocketSettings";
        protected const string SettingsListCategory = "RESTServerSettingsList";
        private const string ChannelCategory = "Channel";

        /// <summary>
        /// Registers two output/input pairs, with output and input alternating, so the list ends
        /// with four interfaces.
        /// </summary>
        protected override void SetInterfaceInfoList()
        {
            InterfaceInfoList.Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
            InterfaceInfoList.Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
            InterfaceInfoList.Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
            InterfaceInfoList.Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
        }

        /// <summary>
        /// Returns the first IPv4 address among the local host's DNS addresses, even when IPv6
        /// entries come before it. The last line runs only when the host has no IPv4 address, and
        /// then converts the first entry to IPv4 form.
        /// </summary>
        private System.Net.IPAddress getHostIP()
        {
            System.Net.IPAddress[] entries = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName());
            foreach (System.Net.IPAddress ip in entries)
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    return ip;
                }
            }
            return entries[0].MapToIPv4();
        }

        [HMIProperty(BrowsableMode.Always, typeof(RESTSettings), ServerSocketSettingsCategory, "IPAddress", "IPAddress", TypeConverter = typeof(IPAddressListTypeConverter))]
        public virtual string IPAddress
        {
            // Stored under "IPAddress_Host", which keeps it apart from the per-server "IPAddress"
            // key. The fallback is given as a delegate that resolves the host address.
            get { return GetValue(() => { return getHostIP().ToString(); }, "IPAddress_Host"); }
            set { SetValue(value, "IPAddress_Host"); }
        }

        [Browsable(false)]
        public System.Net.IPAddress SFServerIP
        {
            // Parses the IPAddress string and returns IPAddress.None when it is not a valid
            // address. The setter ignores assignments, so this always follows IPAddress.
            get
            {
                System.Net.IPAddress ip;
                if (System.Net.IPAddress.TryParse(IPAddress, out ip))
                {
                    return ip;
                }
                return System.Net.IPAddress.None;
            }
            set
            {

            }
        }


        [HMIProperty(BrowsableMode.Always, typeof(RESTSettings), SettingsListCategory, "ClientConnectionSettingsList", "ClientConnectionSettingsList", CategorySettingsType = typeof(RESTSettings), Editor = typeof(RESTSettingsListCollectionEditor))]
        [Browsable(true)]
        public virtual List<HMIRESTServerSettings> ClientConnectionSettingsList
        {
            // Falls back to a new empty list supplied by a delegate. The grid edits it with
            // RESTSettingsListCollectionEditor.
            get { return GetValue(() => { return new List<HMIRESTServerSettings>(); }, "ClientConnectionSettingsList"); }
            set { SetValue(value, "ClientConnectionSettingsList"); }
        }

        [HMIProperty(BrowsableMode.Always, typeof(RESTSettings), SettingsListCategory, "ConnectionTimeout", "ConnectionTimeout", CategorySettingsType = typeof(RESTSettings))]
        public int ConnectionTimeout
        {
            // Falls back to 15. SetCustomNotBrowsableAttributes masks this property, so it is not
            // shown.
            get { return GetValue(15, "ConnectionTimeout"); }
            set { SetValue(value, "ConnectionTimeout"); }
        }

        [HMIProperty(BrowsableMode.Always, typeof(RESTSettings), SettingsListCategory, "LiveCheckTimeout", "LiveCheckTimeout", CategorySettingsType = typeof(RESTSettings))]
        public int LiveCheckTimeout
        {
            // Falls back to 3000 when not stored.
            get { return GetValue(3000, "LiveCheckTimeout"); }
            set { SetValue(value, "LiveCheckTimeout"); }
        }

        [HMIProperty(BrowsableMode.Always, typeof(RESTSettings), SettingsListCategory, "TimeoutToRemoveClients", "TimeoutToRemoveClients", CategorySettingsType = typeof(RESTSettings))]
        [Browsable(true)]
        public int TimeoutToRemoveClients
        {
            // Falls back to 30000 when not stored.
            get { return GetValue(30000, "TimeoutToRemoveClients"); }
            set { SetValue(value, "TimeoutToRemoveClients"); }
        }

        /// <summary>
        /// Handles edits from any CustomCollectionEditor, because the event is static. A change
        /// inside a component whose type is named "ConnectionSettingsListList" is reported under
        /// that name. Any other change is reported under the edited property's own name.
        /// </summary>
        private void CustomCollectionEditor_MyPropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            if (e.ChangedItem.PropertyDescriptor.ComponentType.Name == "ConnectionSettingsListList")
            {
                NotifyPropertyChanged("ConnectionSettingsListList");
                return;
            }
            NotifyPropertyChanged(e.ChangedItem.PropertyDescriptor.Name);
        }

        /// <summary>
        /// Collection editor for ClientConnectionSettingsList. Its grid is refreshed whenever an
        /// HMIRESTServerSettings entry is selected or edited.
        /// </summary>
        public class RESTSettingsListCollectionEditor : CustomCollectionEditor
        {
            public RESTSettingsListCollectionEditor(Type type) : base(type)
            {
                // Sets the editor window title from the module's resources.
                collectionFormText = Resources.stringRESTServerSetttingsList;
            }

            /// <summary>
            /// Labels HMIRESTServerSettings items as "CH &lt;channel&gt; - &lt;address&gt;
            /// &lt;path&gt;". For example, channel 2 with path "api" gives "CH 2 - &lt;address&gt;
            /// api". Any other item type keeps the base text.
            /// </summary>
            protected override string GetDisplayText(object value)
            {
                var item = value as HMIRESTServerSettings;
                if (item == null)
                {
                    return base.GetDisplayText(value);

                }

                return $"CH {item.Channel} - {item.NetworkAddress} {item.Path}";
            }

            protected override void propertyGrid_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
            {
                base.propertyGrid_PropertyValueChanged(sender, e);
                // The base handler runs first, and then the grid is re-read so it shows the stored
                // values after the edit.
                updatePropertyGrid(sender as PropertyGrid);
            }

            protected override void propertyGrid_SelectedObjectChanged(object sender, EventArgs e)
            {
                base.propertyGrid_SelectedObjectChanged(sender, e);
                updatePropertyGrid(sender as PropertyGrid);
            }

            /// <summary>
            /// Does nothing when the sender is not a PropertyGrid or when its selection is not a
            /// server entry.
            /// </summary>
            private void updatePropertyGrid(PropertyGrid pg)
            {
                if (pg == null)
                {
                    return;
                }
                if (pg.SelectedObject is HMIRESTServerSettings)
                {
                    pg.Refresh();
                }

            }

        }

        /// <summary>
        /// Falls back to 0. The setter raises a change notification itself after storing the value.
        /// </summary>
        [HMIProperty(BrowsableMode.Always, typeof(RESTSettings), ChannelCategory, "ChannelNrOffset", "ChannelNrOffset", CategorySettingsType = typeof(HMIRESTServerSettings))]
        public byte ChannelNrOffset
        {
            get { return GetValue((byte)0, "ChannelNrOffset"); }
            set
            {
                SetValue(value, "ChannelNrOffset");
                NotifyPropertyChanged(nameof(ChannelNrOffset));
            }
        }

        [Browsable(false)]
        public ICANSpecMapping CANSpecIDMapping { get; set; }

        /// <summary>
        /// Raises a change notification for the list only when the editor's edited type equals the
        /// list's runtime type, List&lt;HMIRESTServerSettings&gt;. Reading
        /// ClientConnectionSettingsList here goes through its getter and fallback.
        /// </summary>
        private void CustomCollectionEditor_CollectionEditorAction(object sender, Tuple<Type, CollectionEditorActions> e)
        {
            if (e.Item1 == ClientConnectionSettingsList.GetType())
            {
                NotifyPropertyChanged(nameof(ClientConnectionSettingsList));
            }
        }

        /// <summary>
        /// SetDLLInfo fills module defaults before the static editor events are subscribed.
        /// </summary>
        public RESTSettings() : base()
        {
            SetDLLInfo();
            CustomCollectionEditor.MyPropertyValueChanged += CustomCollectionEditor_MyPropertyValueChanged;
            CustomCollectionEditor.CollectionEditorAction += CustomCollectionEditor_CollectionEditorAction;
        }

        /// <summary>
        /// Takes over the SettingsList of the given module after SetDLLInfo has run on this
        /// instance.
        /// </summary>
        public RESTSettings(ModuleSettings moduleSettings) : base()
        {
            SetDLLInfo();
            this.SettingsList = moduleSettings.SettingsList;
            CustomCollectionEditor.MyPropertyValueChanged += CustomCollectionEditor_MyPropertyValueChanged;
            CustomCollectionEditor.CollectionEditorAction += CustomCollectionEditor_CollectionEditorAction;
        }



        /// <summary>
        /// Calls the base first, then sets module type "HW" and the description. The name
        /// placeholder "${ModuleName}" is written only when the stored name is blank, and
        /// GreenYellow only when the stored colour is Color.Empty. It finishes by masking hidden
        /// properties.
        /// </summary>
        protected override void SetDLLInfo()
        {
            base.SetDLLInfo();
            moduleType = "HW";
            if (string.IsNullOrWhiteSpace(settingsList["Name"] as string))
            {
                settingsList["Name"] = "${ModuleName}";
            }
            if (((Color)settingsList["ModuleRectColor"]).IsEmpty)
            {
                settingsList["ModuleRectColor"] = Color.GreenYellow;
            }
            description = "Receive Messages from UDP devices";
            SetCustomNotBrowsableAttributes();
        }

        /// <summary>
        /// Hides ConnectionTimeout through MaskAttribute.
        /// </summary>
        protected void SetCustomNotBrowsableAttributes()
        {
            MaskAttribute(nameof(ConnectionTimeout));
        }
    }
}
