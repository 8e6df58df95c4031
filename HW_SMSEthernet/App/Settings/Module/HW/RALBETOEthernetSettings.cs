/*
 * Holds the settings of a hardware module that receives messages from UDP devices, shown and
 * edited in a property grid. Each property reads and writes its value through GetValue and
 * SetValue under its own key, with a default for when nothing is stored. HMIProperty and
 * PropertyOrder attributes place each property in the grid. SetDLLInfo fills module defaults and
 * then hides inherited properties that do not apply here. A nested collection editor changes which
 * MoxaAsServerSettings fields are shown or editable, depending on whether a TMC configurator
 * module is loaded and whether an entry is a client.
 */
using SmartFrame.App.Module.HW;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.App.Settings.Editor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using SmartFrame.App.Manager;
using SmartFrame.App.Forms;
using System.Windows.Forms;
using System.Drawing;
using SmartFrame.App.Settings.Module;
using SmartFrame.Forms;
using System.Linq.Expressions;
using SmartFrame.Generic;
using SmartFrame.App.Module;

namespace SmartFrame.App.Settings.Module.HW 
{
    [TypeConverter(typeof(PropertySorter))]
    [Serializable]
    public class RALBETOEthernetSettings : EthernetBaseSettings
    {
        /// <summary>
        /// Default for AliveClientID, read through a lambda in its getter; the grid shows it in hex
        /// through the UInt32HexTypeConverter on that property.
        /// </summary>
        private const UInt32 STR_DEF_ALIVE_CLIENT_ID = 0x01000001u;

        [HMIProperty(BrowsableMode.Always, typeof(RALBETOEthernetSettings), "ServerSocketSettings",
        "IPAddress", "IPAddress",
        TypeConverter = typeof(Generic.TypeConverters.IPAddressListTypeConverter))]
        [PropertyOrder(73)]
        public override string IPAddress { get { return base.IPAddress; } }
        [HMIProperty(BrowsableMode.Always, typeof(RALBETOEthernetSettings), "ServerSocketSettings",
        "UDPUATInPort", "UDPUATInPort")]
        [PropertyOrder(74)]
        public UInt16 UDPUATInPort
        {
            // 60001 is passed to GetValue as the default for the UDPUATInPort key.
            get { return GetValue<UInt16>(60001, "UDPUATInPort"); }
            set { SetValue(value, "UDPUATInPort"); }
        }

        [HMIProperty(BrowsableMode.Always, typeof(RALBETOEthernetSettings), "ServerSocketSettings",
        "AliveClientID", "AliveClientID",
        TypeConverter = typeof(Generic.TypeConverters.UInt32HexTypeConverter))]
        [PropertyOrder(70)]
        public UInt32 AliveClientID { get { return GetValue<UInt32>(() => STR_DEF_ALIVE_CLIENT_ID, "AliveClientID"); } 
            // The setter stores Unit.SN2ID(value, Master) rather than the raw value, so the getter
            // returns the converted ID, which need not equal the number that was entered.
            set { SetValue(Unit.SN2ID(value,SmartFrame.Unit.ClientIDTypes.Master), "AliveClientID"); } }
        [HMIProperty(BrowsableMode.Always, typeof(RALBETOEthernetSettings), "ServerSocketSettings",
        "AliveMulticastAddress", "AliveMulticastAddress")]
        [PropertyOrder(71)]
        public string AliveMulticastAddress
        { get { return GetValue<string>(() => SmartFrame.Basic.UDTClientManager.DefaultMulticastIP, "AliveMulticastAddress"); } set { SetValue(value, "AliveMulticastAddress"); } }
        [HMIProperty(BrowsableMode.Always, typeof(RALBETOEthernetSettings), "ServerSocketSettings",
        "AlivePort", "AlivePort")]
        [PropertyOrder(72)]
        public UInt16 AlivePort { get { return GetValue<UInt16>(60000, "AlivePort"); } set { SetValue(value, "AlivePort"); } }

        [HMIProperty(BrowsableMode.Always, typeof(RALBETOEthernetSettings), "MoxaAsServerSettingsList",
            "MoxaConnectionSettingsList", "MoxaConnectionSettingsList",
            Editor = typeof(UDPMoxaAsServerSettingsListCollectionEditor))]
        [PropertyOrder(80)]
        public override List<MoxaAsServerSettings> MoxaConnectionSettingsList { get { return base.MoxaConnectionSettingsList; } set { base.MoxaConnectionSettingsList = value; } }

        #region *** disabled/readonly ***
        [HMIProperty(BrowsableMode.Always, typeof(MoxaOnCellSettings), "ServerSocketSettings",
            "EnableDNSLookup", "EnableDNSLookup",
            CategorySettingsType = typeof(RALBETOEthernetSettings)),]
        public override bool EnableDNSLookup { get { return base.EnableDNSLookup; } set { base.EnableDNSLookup = value; } }
        [HMIProperty(BrowsableMode.Always, typeof(RALBETOEthernetSettings), "ServerSocketSettings",
                "EnableMaxPacket", "EnableMaxPacket",
                 CategorySettingsType = typeof(RALBETOEthernetSettings))]
        public bool EnableMaxPacket { get { return GetValue<bool>(false, "EnableMaxPacket"); } set { SetValue(value, "EnableMaxPacket"); } }
        #endregion
        /// <summary>
        /// Always reads 0 and drops any value written; SetCustomNotBrowsableAttributes also hides
        /// it from the grid.
        /// </summary>
        public override int ConnectionTimeout
        {
            get { return 0; }
            set { /* is not used, udp connection timeout is not valid*/ }
        }
        #region *** constructors & initialization ***

        public RALBETOEthernetSettings() { }
        public RALBETOEthernetSettings(ModuleSettings moduleSettings) : base(moduleSettings) { }


        protected override void SetDLLInfo()
        {
            // The base runs first, so the defaults below are applied on top of whatever the base
            // set, and the masks are applied last.
            base.SetDLLInfo();
            moduleType = "HW";
            // Only an empty or whitespace name is replaced with the ${ModuleName} placeholder, so
            // a name the user already set is kept.
            if (string.IsNullOrWhiteSpace(settingsList["Name"] as string))
            {
                settingsList["Name"] = "${ModuleName}";
            }
            // A colour equal to Color.Empty counts as unset and becomes GreenYellow.
            if ((Color)settingsList["ModuleRectColor"] == Color.Empty)
            {
                settingsList["ModuleRectColor"] = Color.GreenYellow;
            }

            description = "Receive Messages from UDP devices";

            SetCustomNotBrowsableAttributes();

        }

        /// <summary>
        /// Hides properties from the grid by name, including nested list entries written as
        /// List.Property, such as the Mode of each MoxaConnectionSettingsList item; the base is
        /// called last so its own masks are added to these.
        /// </summary>
        protected override void SetCustomNotBrowsableAttributes()
        {
            MaskAttribute("DuplexMode");
            MaskAttribute("Mode");
            MaskAttribute("CANSpecSubTypeSensors");
            MaskAttribute("ConnectionTimeout");
            MaskAttribute("MoxaConnectionSettingsList.Mode");
            MaskAttribute("MoxaConnectionSettingsList.DuplexMode");
            MaskAttribute("MoxaConnectionSettingsList.DeviceSerial");

            MaskAttribute("TRACKED_OBJECTS_HEADER_ID0");
            MaskAttribute("TRACKED_OBJECTS_HEADER_ID_RANGE");
            MaskAttribute("TRACKED_OBJECTS_ID0");
            MaskAttribute("TRACKED_OBJECTS_ID_OFFSET");
            MaskAttribute("TRACKED_OBJECTS_ID_RANGE");

            MaskAttribute("SMARTCORE_ID0");
            MaskAttribute("SMARTCORE_ID_OFFSET");

            MaskAttribute("DETECTED_TARGETS_ID0");
            MaskAttribute("DETECTED_TARGETS_ID_OFFSET");
            MaskAttribute("DETECTED_TARGETS_ID_RANGE");

            MaskAttribute("INSTANT_STATISTICS_ID0");
            MaskAttribute("INSTANT_STATISTICS_OFFSET");

            MaskAttribute("STATISTICS_ID0");
            MaskAttribute("STATISTICS_ID_OFFSET");
            MaskAttribute("STATISTICS_ID_RANGE");

            MaskAttribute("UDT_ID0");
            MaskAttribute("UDT_ID_RANGE");
            MaskAttribute("UDT_ID_OFFSET");
            MaskAttribute("MAX_NR_IDS");
            base.SetCustomNotBrowsableAttributes();
        }

        /// <summary>
        /// Collection editor for MoxaConnectionSettingsList; the item fields it shows depend on
        /// IsTMC and on each item's IsClient flag.
        /// </summary>
        public class UDPMoxaAsServerSettingsListCollectionEditor : MoxaAsServerSettingsListCollectionEditor
        {
            /// <summary>
            /// Starts as true, but the constructor always overwrites it from the loaded modules.
            /// </summary>
            private bool IsTMC = true;
            public UDPMoxaAsServerSettingsListCollectionEditor(Type type) : base(type)
            {
                collectionFormText = SmartFrame.Modules.HW.SMSEthernet.Properties.Resources.stringMoxaServerSetttingsList;
                // TMC mode means a module implementing IViewTMEMConfigurator is loaded, and
                // IsClient is browsable only in that mode. The attribute is changed on the
                // MoxaAsServerSettings type, so it applies to every item, not to a single
                // instance.
                IsTMC = ModuleManager.Instance.FindLoadedModule(typeof(SmartFrame.App.Module.IViewTMEMConfigurator)) != null;
                Basic.PropertyUtil.SetBrowsableAttrribute(typeof(MoxaAsServerSettings), new string[] { nameof(MoxaAsServerSettings.IsClient) }, IsTMC);
            }

            /// <summary>
            /// List captions: without TMC an item shows its channel and network address, for
            /// example CH 2 followed by the address; with TMC it shows the client ID in hex.
            /// Objects of other types get the base text.
            /// </summary>
            protected override string GetDisplayText(object value)
            {
                if (!(value is MoxaAsServerSettings moxasett)) { return base.GetDisplayText(value); }
                if (!IsTMC) { return string.Format("CH {0}   {1}   ", moxasett.Channel, moxasett.NetworkAddress); }
                return $"ID: {Generic.TypeConverters.HexFullTypeConverter.Instance.ConvertToString(moxasett.ClientID)}";
            }

            /// <summary>
            /// Runs for the item selected in the grid. Without TMC the item is forced to be a
            /// server. A client item gets Port and NetworkAddress read-only and shows
            /// CANSpecSubType, ClientID and Mode. A server item hides those three fields and keeps
            /// its address editable. Refresh redraws the grid so the changed attributes take
            /// effect.
            /// </summary>
            protected override void updatePropertyGrid(PropertyGrid pg)
            {
                if (pg == null) return;
                if (pg.SelectedObject is MoxaAsServerSettings settings)
                {
                    if (!IsTMC) { settings.IsClient = false; }
                    Basic.PropertyUtil.SetReadOnlyAttrribute(typeof(MoxaAsServerSettings), new string[] { nameof(MoxaAsServerSettings.Port), nameof(MoxaAsServerSettings.NetworkAddress) }, settings.IsClient);
                    Basic.PropertyUtil.SetBrowsableAttrribute(typeof(MoxaAsServerSettings), new string[] { nameof(MoxaAsServerSettings.CANSpecSubType), nameof(MoxaAsServerSettings.ClientID), nameof(MoxaAsServerSettings.Mode) }, settings.IsClient);
                    pg.Refresh();
                }
            }
        }
        #endregion

    }
}
