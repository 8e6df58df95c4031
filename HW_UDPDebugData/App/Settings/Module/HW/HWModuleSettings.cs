using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using SmartFrame.App.Module;
using SmartFrame.App.Settings.Editor;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.HW;
using SmartFrame.Basic;
using SmartFrame.Modules.HW.UDPDebugData.Properties;

namespace SmartFrame.App.Settings.Module.HW
{
    /// <summary>
    /// HardwareModule Settings
    /// </summary>
    [TypeDescriptionProvider(typeof(HMITypeDescriptionProvider))]
    [Serializable]
    public class HWModuleSettings : BaseSettingsSerializable
    {
        private const string DefaultCategory = "";

        /// <summary>
        /// Port to which the device sends data
        /// </summary>
        [HMIProperty(SmartFrame.App.Settings.Module.BrowsableMode.Always, 
            typeof(UDPDebugDataSettings), DefaultCategory, 
            "PortNumber", "PortNumber")]
        public UInt16 PortNumber
        {
            get
            {
                // Stored under the key "Port", the same key name the parent's obsolete Port
                // property uses in its own list.
                return GetValue<UInt16>((ushort)4482, "Port");
            }
            set
            {
                SetValue(value, "Port");
            }
        }

        /// <summary>
        /// Defines the protocol implementation that should be used to communicate with the sensors. 
        /// </summary> 
        [HMIProperty(SmartFrame.App.Settings.Module.BrowsableMode.Always,  typeof(UDPDebugDataSettings),
                    DefaultCategory, "Protocol","ProtocolType")]
        public UDPDebugDataSettings.Protocol ProtocolType
        {
            // New client entries default to RALBETODebugData, not Auto.
            get { return (UDPDebugDataSettings.Protocol)@get("ProtocolType", UDPDebugDataSettings.Protocol.RALBETODebugData); }
            set { SetValue(value, "ProtocolType"); }
        }

        /// <summary>
        /// name of module, eg "Sensormodul Sektor 7"
        /// </summary>
        [HMIProperty(SmartFrame.App.Settings.Module.BrowsableMode.Always, typeof(UDPDebugDataSettings),
                    DefaultCategory, "ModuleName", "ModuleName")]
        public string ModuleName
        {
            get { return GetValue<String>("SensorModul", "ModuleName"); }
            set { SetValue(value, "ModuleName"); }
        }

        /// <summary>
        /// turn on/off sensor module
        /// </summary>
        [HMIProperty(SmartFrame.App.Settings.Module.BrowsableMode.Always, typeof(UDPDebugDataSettings),
                    DefaultCategory, "IsActive", "IsActive",
                    TypeConverter = typeof(LocalizedBooleanYesNoConverter))]
        public bool IsActive
        {
            get { return GetValue<bool>(true, "IsActive"); }
            set { SetValue(value, "IsActive"); }
        }

        /// <summary>
        /// size of the receive buffer in bytes; at least 2048
        /// </summary>
        [HMIProperty(SmartFrame.App.Settings.Module.BrowsableMode.Always, typeof(UDPDebugDataSettings),
                    DefaultCategory, "RXBuffer", "RXBufferSize")]
        public int RXBufferSize
        {
            // Clamped on read and on write, so values below 2048 saved before the clamp still read
            // back as 2048; the default is 8192.
            get { return Math.Max(GetValue<int>(8192, "RXBufferSize"), 2048); }
            set { SetValue(Math.Max(value, 2048), "RXBufferSize"); }
        }

        public HWModuleSettings()
        {
        }

        /// <summary>
        /// Deserialization constructor; the base class restores the stored values from the
        /// serialization info.
        /// </summary>
        public HWModuleSettings(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            :base(info, context)
        {
        }
    }

    /// <summary>
    /// Collection Editor for HW Module Settings
    /// </summary>
    public class HWModuleSettingsListCollectionEditor : CustomCollectionEditor
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="type">Collection type</param>
        public HWModuleSettingsListCollectionEditor(Type type)
            : base(type)
        {
            // The editor window title comes from the module's resource string.
            collectionFormText = Resources.cat_ModuleSettings;
        }

        protected override String GetDisplayText(object value)
        {
            HWModuleSettings hwSettings = value as HWModuleSettings;
            if (hwSettings != null)
            {
                // A list entry shows as name plus port, e.g. "SensorModul P:4482" for a new entry.
                return String.Format("{0} P:{1}", hwSettings.ModuleName, hwSettings.PortNumber);
            }
            // Fall back to default behavior
            return base.GetDisplayText(value);
        }
    }
}
