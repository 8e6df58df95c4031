/*
 * Holds the UDPDebugData module's settings in the inherited settingsList dictionary, keyed by
 * strings, with each property reading its entry or falling back to a default and writing straight
 * back to the dictionary. ClientDefs holds one HWModuleSettings per sending client, edited through
 * HWModuleSettingsListCollectionEditor. Both constructors call SetDLLInfo and subscribe to the
 * static CustomCollectionEditor.MyPropertyValueChanged event, and disposeSettings removes that
 * subscription. Edits to an HWModuleSettings item, the Port setter and the ValidIPAddress setter
 * each raise a change notification named "IPAddress".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using SmartFrame.Basic;
using SmartFrame.Generic.TypeConverters;
using SmartFrame.Modules.HW.UDPDebugData.Properties;
using SmartFrame.App.Settings.Module;
using System.Drawing;
using System.Windows.Forms;
using System.Windows;
using SmartFrame.App.Settings.Editor;
using System.Net;
using System.Windows.Media;


namespace SmartFrame.App.Settings.Module.HW
{
    /// <summary>
    /// Moldule Settings of UDPDebugData Module
    /// </summary>
    [Serializable]
    public class UDPDebugDataSettings : IOModuleSettings
    {
        private const string ConnectionCategory = "Connection";

        [Category("Connection")]
        [Description("Port to which the device sends data.(Destination-Port")] 
        [Browsable(false)]
        [Obsolete]
        public UInt16 Port
        {
            get
            {
                // The stored value is unboxed straight to UInt16 on the next line, so the entry
                // must hold a UInt16. The default is cast to UInt16 for that reason; a boxed int
                // under this key would make the cast throw.
                CheckSettings("Port", (UInt16)4482);
                return (UInt16)settingsList["Port" ];
            }
            set
            {
                CheckSettings("Port", (UInt16)4482);
                settingsList["Port"] = value;
                // The notification is raised for "IPAddress" rather than "Port".
                NotifyPropertyChanged("IPAddress");
            }
        }

        [HMIProperty(SmartFrame.App.Settings.Module.BrowsableMode.Always, typeof(UDPDebugDataSettings),
            "Connection", "ModuleSettings", "ClientDefs",
            Editor = typeof(HWModuleSettingsListCollectionEditor))]
        public List<HWModuleSettings> ClientDefs
        {
            // The default is given as a lambda that builds a new empty list each time it is
            // invoked.
            get { return @get<List<HWModuleSettings>>("ClientDefs", () => new List<HWModuleSettings>()); }
            set { @set("ClientDefs", value); }
        }

        [Browsable(true)]
        [TypeConverter(typeof(IPAddressListTypeConverter))]
        [DisplayName("IP Address")]
        [Description("Choose IP Address for the network interface to the sensors.(Host-IP)")]
        [Category("Connection")]
        public string ValidIPAddress
        {
            get
            {
                // find first host address without a zone index for connecting module
                string ipAddress = GetValue<String>(String.Empty, "IPAddress_Host");
                // An address containing '%' carries an IPv6 zone index, so a stored value like
                // that is dropped and a new host address is searched for.
                if (ipAddress.Contains("%"))
                    ipAddress = String.Empty;
                if (!string.IsNullOrEmpty(ipAddress))
                    return ipAddress;
                for (int ind = 0; ind < Dns.GetHostAddresses(Dns.GetHostName()).Length; ind++)
                {
                    ipAddress = Dns.GetHostAddresses(Dns.GetHostName())[ind].ToString();
                    if (!ipAddress.Contains("%"))
                        break;
                    else
                        ipAddress = String.Empty;
                }
                // The result is written directly into the dictionary, bypassing SetValue, so no
                // change notification is raised. Later reads return it without a DNS lookup,
                // unless it is empty.
                settingsList["IPAddress_Host"] = ipAddress;
                return ipAddress;
            }
            set
            {
                SetValue(value, "IPAddress_Host");
                NotifyPropertyChanged("IPAddress");
            }
        }

        [DisplayName("Max Data Gap")]
        [Description("The maximal time period to wait until breaking data acquisition if any of connection does not deliver data")]
        [Category("Connection")]
        [Browsable(true)]
        public int TimeOutToBreak
        {
            get
            {
                CheckSettings("TimeOutToBreak", 2000);
                // Convert.ToInt32 accepts any convertible numeric type stored under this key, but
                // it throws if the value does not fit in an int.
                return Convert.ToInt32(settingsList["TimeOutToBreak"]);
            }
            set
            {
                // Unlike the two buffer setters below, this setter raises no change notification.
                settingsList["TimeOutToBreak"] = value;
            }
        }

        [DisplayName("Max Size")]
        [Description("Defines maximal size of single data frame")]
        [Category("Buffer Management")]
        [Browsable(true)]
        public int DefaultBufferSize
        {
            get
            {
                CheckSettings("DefaultBufferSize", 6294672);
                return Convert.ToInt32(settingsList["DefaultBufferSize"]);
            }
            set
            {
                settingsList["DefaultBufferSize"] = value;
                NotifyPropertyChanged("DefaultBufferSize");
            }
        }

        [DisplayName("Max Number")]
        [Description("Defines maximal number of buffer used to maintain data processing")]
        [Category("Buffer Management")]
        [Browsable(true)]
        public int MaxBufferNb
        {
            get
            {
                CheckSettings("MaxBufferNb", 10);
                return Convert.ToInt32(settingsList["MaxBufferNb"]);
            }
            set
            {
                settingsList["MaxBufferNb"] = value;
                NotifyPropertyChanged("MaxBufferNb");
            }
        }

        /// <summary>
        /// Generic Constructor to initiate base object
        /// </summary>
        public UDPDebugDataSettings()
        {
            SetDLLInfo();
            // Only this constructor sets the processing trigger; the constructor that takes
            // ModuleSettings leaves it untouched.
            this.DataProcessingTrigger = SmartFrame.App.Module.UpdateViewBy.NewDataEvent;

            // The event is static, so it keeps a reference to this instance until disposeSettings
            // removes the handler. Each constructed instance adds its own handler.
            CustomCollectionEditor.MyPropertyValueChanged += new CustomCollectionEditor.MyPropertyValueChangedEventHandler(CustomCollectionEditor_MyPropertyValueChanged);
        }

        /// <summary>
        /// Generic Constructor to initiate base object
        /// </summary>
        /// <param name="moduleSettings"></param>
        public UDPDebugDataSettings(ModuleSettings moduleSettings)
        {
            SetDLLInfo();
            // SetDLLInfo has already run by this point, and from here on reads and writes go to
            // the list taken from moduleSettings.
            this.settingsList = moduleSettings.SettingsList;

           
            CustomCollectionEditor.MyPropertyValueChanged += new CustomCollectionEditor.MyPropertyValueChangedEventHandler(CustomCollectionEditor_MyPropertyValueChanged);
        }

        /// <summary>
        /// Releases the resources uses by this Settings Class Instance
        /// </summary>
        public override void disposeSettings()
        {
            // A newly created delegate still removes the earlier subscription, because delegate
            // equality compares the target object and the method.
            CustomCollectionEditor.MyPropertyValueChanged -= new CustomCollectionEditor.MyPropertyValueChangedEventHandler(CustomCollectionEditor_MyPropertyValueChanged);
            base.disposeSettings();
        }

        private void CustomCollectionEditor_MyPropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            
            // if a HWModuleSetting changed the Mpde.IPAdress has to be recalculated therefore call the notifyPropertyChanged funtion
            // this has to be implemented for the UI, but works also witout the UI implementation
            if (e.ChangedItem.PropertyDescriptor.ComponentType.Name == "HWModuleSettings")
            {
                NotifyPropertyChanged("IPAddress");
            }
        }

        /// <summary>
        /// Assigns infos about the module to appropriate properties.
        /// </summary>
        protected override void SetDLLInfo()
        {
            base.SetDLLInfo();
            this.description = "UDPDebugData";
            // The "as String" cast yields null for a missing or non-string entry, so in either
            // case the default name is stored.
            if (String.IsNullOrEmpty(settingsList["Name"] as String))
                settingsList["Name"] = "HW_UDPDebugData";
            // The entry is unboxed to Color, and GreenYellow is assigned only when the stored
            // color equals Color.Empty.
            if ((System.Drawing.Color)settingsList["ModuleRectColor"] == System.Drawing.Color.Empty)
            {
                settingsList["ModuleRectColor"] = System.Drawing.Color.GreenYellow;
            }
            this.moduleType = "HW";
        }

        /// <summary>
        /// Creates a list of interface information objects that represents the datainterfaces of this module
        /// and assigns them to the appropriate properties
        /// </summary>
        protected override void SetInterfaceInfoList()
        {
            //Add new Data-Output interface info
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(
                    DataInterfaceInfo.InterfaceType.Output));
        }

        /// <summary>
        /// Protocol for data acquisiton
        /// </summary>
        [ResourceManagerName("SmartFrame.Modules.HW.UDPDebugData.Properties.Resources")]
        [TypeConverter(typeof(ResourceEnumConverter))]
        public enum Protocol
        {
            /// <summary>
            /// Automatic choice of protocol version
            /// </summary>
            Auto = -1,
            /// <summary>
            /// v1 of protocol
            /// </summary>
            SFDebug = 0,
            /// <summary>
            /// v2 of protocol
            /// </summary>
            SFDebugV2 = 2,
            /// <summary>
            /// The enum values are explicit and skip 1, so a protocol stored as a number maps by
            /// these values, not by declaration order.
            /// </summary>
            RALBETODebugData = 3
        }
    }
}
