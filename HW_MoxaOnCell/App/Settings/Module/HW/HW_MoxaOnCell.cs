/*
 * Defines the settings objects and the property-grid collection editors for a Moxa module.
 * MoxaOnCellSettings adds a listening Port to the Ethernet base settings and fills in a default
 * name and colour in SetDLLInfo. CANSpecIdentifierSettings holds CAN identifier bases, offsets and
 * ranges, and DeviceMapping pairs a serial number with a bus. Each property reads from and writes
 * to a store keyed by its own name through GetValue/SetValue, and the getter returns the given
 * default when nothing is stored. The two editors label list items, and the server-list editor
 * re-applies read-only and visibility attributes whenever the selected item or one of its values
 * changes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using SmartFrame.App;
using SmartFrame.App.Module;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Editor;
using SmartFrame.Basic;
using SmartFrame.Generic.TypeConverters;
using SmartFrame.Modules.HW.MoxaOnCell.Properties;

namespace SmartFrame.App.Settings.Module.HW
{
    [Serializable]
    public class MoxaOnCellSettings : EthernetBaseSettings
    {
        /// <summary>
        /// Hidden from the property grid, so it is never shown or edited there.
        /// </summary>
        [Browsable(false)]
        public IViewTMEMConfigurator configurator;
        /// <summary>
        /// Returns 55555 until a port is stored under the key "Port".
        /// </summary>
        [HMIProperty(BrowsableMode.Always, typeof(MoxaOnCellSettings), "ServerSocketSettings", "Port", "Port")]
        public ushort Port { get => GetValue<ushort>(55555, "Port"); set => SetValue(value, "Port"); }

        public MoxaOnCellSettings()
        {
        }

        /// <summary>
        /// Wraps existing module settings through the base constructor.
        /// </summary>
        public MoxaOnCellSettings(ModuleSettings moduleSettings) : base(moduleSettings) { }

        protected override void SetDLLInfo()
        {
            // The base runs first so that settingsList already holds the Name and ModuleRectColor
            // entries that the checks below read.
            base.SetDLLInfo();

            this.moduleType = "HW";
            // The `as string` cast gives null for a missing or non-string value, which counts as
            // blank, so only names that are absent or blank get the placeholder and names the user
            // entered are kept.
            if (String.IsNullOrWhiteSpace(this.settingsList["Name"] as string))
                this.settingsList["Name"] = "${str_MoxaTCP}";
            // The colour is replaced only while it is still Color.Empty, so a colour that was
            // chosen before is not overwritten.
            if ((Color)this.settingsList["ModuleRectColor"] == Color.Empty)
                this.settingsList["ModuleRectColor"] = Color.GreenYellow;

            description = "Receive CAN Messages from TCP to RS485 devices";
            SetCustomNotBrowsableAttributes();
            // Runs after the not-browsable attributes are set, in the same SetDLLInfo pass.
            MaskAttribute("MoxaConnectionSettingsList.ClientID");
        }
    }


    /// <summary>
    /// Edits a collection of MoxaAsServerSettings and keeps the grid's read-only and visibility
    /// flags in step with each item's IsClient value.
    /// </summary>
    public class MoxaAsServerSettingsListCollectionEditor : CustomCollectionEditor
    {
        public MoxaAsServerSettingsListCollectionEditor(Type type)
         : base(type)
        {
            this.collectionFormText = Resources.stringMoxaServerSetttingsList;
        }

        /// <summary>
        /// Labels each MoxaAsServerSettings item with its DeviceSerial in hex. Any other object
        /// falls back to the base label.
        /// </summary>
        protected override string GetDisplayText(object value)
        {
            var mAsServerSettings = value as MoxaAsServerSettings;
            if (mAsServerSettings == null)
                return base.GetDisplayText(value);
            return HexTypeConverter.Instance.ConvertToString(mAsServerSettings.DeviceSerial);
        }

        /// <summary>
        /// The base handler runs first, then the attributes are re-evaluated, so toggling IsClient
        /// changes the grid at once.
        /// </summary>
        protected override void propertyGrid_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            base.propertyGrid_PropertyValueChanged(sender, e);
            updatePropertyGrid(sender as PropertyGrid);
        }


        /// <summary>
        /// Selecting another item re-applies the attributes for that item's IsClient value.
        /// </summary>
        protected override void propertyGrid_SelectedObjectChanged(object sender, EventArgs e)
        {
            base.propertyGrid_SelectedObjectChanged(sender, e);
            updatePropertyGrid(sender as PropertyGrid);
        }

        protected virtual void updatePropertyGrid(PropertyGrid pg)
        {
            // pg is null when the sender is not a PropertyGrid, and then nothing changes.
            if (pg == null)
                return;


            var mAsServerSettings = pg.SelectedObject as MoxaAsServerSettings;
            if(mAsServerSettings != null)
            {
                // With IsClient true, Port and NetworkAddress become read-only. With it false,
                // they become editable again.
                PropertyUtil.SetReadOnlyAttrribute(typeof(MoxaAsServerSettings), new string[]
                {
                    "Port", "NetworkAddress"
                }, mAsServerSettings.IsClient);
                // CANSpecSubType and ClientID are shown only while IsClient is true. Both helpers
                // receive the type rather than the instance.
                PropertyUtil.SetBrowsableAttrribute(typeof(MoxaAsServerSettings), new string[]
                {
                    "CANSpecSubType", "ClientID"
                }, mAsServerSettings.IsClient);
                // Redraws the grid so the changed attributes appear.
                pg.Refresh();
            }
        }
    }

    /// <summary>
    /// Groups CAN identifier settings. The UInt32HexTypeConverter on each property shows and parses
    /// it as hex.
    /// </summary>
    [Serializable]
    public class CANSpecIdentifierSettings : BaseSettingsSerializable
    {
        /// <summary>
        /// gets or sets TRACKED_OBJECTS_HEADER_ID0
        /// </summary>
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        public uint TRACKED_OBJECTS_HEADER_ID0 { get => GetValue(0x500u, "TRACKED_OBJECTS_HEADER_ID0"); set => SetValue(value, "TRACKED_OBJECTS_HEADER_ID0"); }

        /// <summary>
        /// gets or sets TRACKED_OBJECTS_HEADER_ID_RANGE
        /// </summary>
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        public uint TRACKED_OBJECTS_HEADER_ID_RANGE { get => GetValue(2u, "TRACKED_OBJECTS_HEADER_ID_RANGE"); set => SetValue(value, "TRACKED_OBJECTS_HEADER_ID_RANGE"); }

        /// <summary>
        /// gets or sets TRACKED_OBJECTS_ID0
        /// </summary>
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        public uint TRACKED_OBJECTS_ID0 { get => GetValue(0x510u, "TRACKED_OBJECTS_ID0"); set => @set("TRACKED_OBJECTS_ID0", value); }
        /// <summary>
        /// gets or sets TRACKED_OBJECTS_ID_OFFSET
        /// </summary>
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        public uint TRACKED_OBJECTS_ID_OFFSET { get => GetValue(0x80u, "TRACKED_OBJECTS_ID_OFFSET"); set => SetValue(value, "TRACKED_OBJECTS_ID_OFFSET"); }
        /// <summary>
        /// gets or sets TRACKED_OBJECTS_ID_RANGE
        /// </summary>
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        public uint TRACKED_OBJECTS_ID_RANGE { get => GetValue(30u, "TRACKED_OBJECTS_ID_RANGE"); set => SetValue(value, "TRACKED_OBJECTS_ID_RANGE"); }


        #region SC_STATUS
        /// <summary>
        /// gets or sets SMARTCORE_ID0
        /// </summary>
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        public uint SMARTCORE_ID0 { get => GetValue(0x320u, "SMARTCORE_ID0"); set => SetValue(value, "SMARTCORE_ID0"); }
        /// <summary>
        /// gets or sets SMARTCORE_ID_OFFSET
        /// </summary>
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        public uint SMARTCORE_ID_OFFSET { get => GetValue(1u, "SMARTCORE_ID_OFFSET"); set => SetValue(value, "SMARTCORE_ID_OFFSET"); }
        #endregion

        /// <summary>
        /// gets or sets DETECTED_TARGETS_ID0
        /// </summary>
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        public uint DETECTED_TARGETS_ID0 { get => GetValue(0x700u, "DETECTED_TARGETS_ID0"); set => SetValue(value, "DETECTED_TARGETS_ID0"); }
        /// <summary>
        /// gets or sets DETECTED_TARGETS_ID_OFFSET
        /// </summary>
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        public uint DETECTED_TARGETS_ID_OFFSET { get => GetValue(32u, "DETECTED_TARGETS_ID_OFFSET"); set => SetValue(value, "DETECTED_TARGETS_ID_OFFSET"); }
        /// <summary>
        /// gets or sets DETECTED_TARGETS_ID_RANGE
        /// </summary>
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        public uint DETECTED_TARGETS_ID_RANGE { get => GetValue(32u, "DETECTED_TARGETS_ID_RANGE"); set => SetValue(value, "DETECTED_TARGETS_ID_RANGE"); }

        /// <summary>
        /// gets or sets INSTANT_STATISTICS_ID0
        /// </summary>
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        public uint INSTANT_STATISTICS_ID0 { get => GetValue(0x782u, "INSTANT_STATISTICS_ID0"); set => SetValue(value, "INSTANT_STATISTICS_ID0"); }
        /// <summary>
        /// gets or sets INSTANT_STATISTICS_OFFSET
        /// </summary>
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        public uint INSTANT_STATISTICS_OFFSET { get => GetValue(8u, "INSTANT_STATISTICS_OFFSET"); set => SetValue(value, "INSTANT_STATISTICS_OFFSET"); }

        /// <summary>
        /// gets or sets STATISTICS_ID0
        /// </summary>
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        public uint STATISTICS_ID0 { get => GetValue(0x780u, "STATISTICS_ID0"); set => SetValue(value, "STATISTICS_ID0"); }
        /// <summary>
        /// gets or sets STATISTICS_ID_OFFSET
        /// </summary>
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        public uint STATISTICS_ID_OFFSET { get => GetValue(8u, "STATISTICS_ID_OFFSET"); set => SetValue(value, "STATISTICS_ID_OFFSET"); }
        /// <summary>
        /// gets or sets STATISTICS_ID_RANGE
        /// </summary>
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        public uint STATISTICS_ID_RANGE { get => GetValue(5u, "STATISTICS_ID_RANGE"); set => SetValue(value, "STATISTICS_ID_RANGE"); }

        /// <summary>
        /// gets or sets UDT_ID0
        /// </summary>
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        public uint UDT_ID0
        {
            // Defaults to 0x400 when unset.
            get => GetValue(0x400u, "UDT_ID0");
            set
            {
                // The new value is stored before DETECTED_TARGETS_ID0 is adjusted.
                SetValue(value, "UDT_ID0");
                // 0x400 and 0x700 are the defaults of UDT_ID0 and DETECTED_TARGETS_ID0. Setting
                // UDT_ID0 to either one moves DETECTED_TARGETS_ID0 to the other: 0x400 gives
                // 0x700, and 0x700 gives 0x400. Any other value leaves DETECTED_TARGETS_ID0
                // unchanged.
                if(value == 0x400)
                {
                    this.DETECTED_TARGETS_ID0 = 0x700;
                }
                else if(value == 0x700)
                {
                    this.DETECTED_TARGETS_ID0 = 0x400;
                }
            }
        }
        /// <summary>
        /// gets or sets UDT_ID_RANGE
        /// </summary>
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        public uint UDT_ID_RANGE
        {
            // Defaults to 0x100 when unset.
            get => GetValue(0x100u, "UDT_ID_RANGE");
            set
            {
                SetValue(value, "UDT_ID_RANGE");
            }
        }
        /// <summary>
        /// gets or sets UDT_ID_OFFSET
        /// </summary>
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        public uint UDT_ID_OFFSET
        {
            // Defaults to 1 when unset.
            get => GetValue(1u, "UDT_ID_OFFSET");
            set
            {
                SetValue(value, "UDT_ID_OFFSET");
            }
        }

        /// <summary>
        /// gets or sets MAX_NR_IDS
        /// </summary>
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        public uint MAX_NR_IDS { get => GetValue(4u, "MAX_NR_IDS"); set => SetValue(value, "MAX_NR_IDS"); }

        public CANSpecIdentifierSettings()
        {
        }

        /// <summary>
        /// Restores the stored values through the base class's serialization constructor.
        /// </summary>
        public CANSpecIdentifierSettings(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

    }

    /// <summary>
    /// Links a device serial number to a bus number. DeviceMappingEditor edits a list of these.
    /// </summary>
    [Serializable]
    public class DeviceMapping : BaseSettingsSerializable
    {
        /// <summary>
        /// gets or sets serialnumber.
        /// </summary>
        [Browsable(true)]
        [LocalizableDescription(typeof(DeviceMapping), "SerialNumber")]
        [LocalizableDisplayName(typeof(DeviceMapping), "SerialNumber")]
        [TypeConverter(typeof(UInt32HexTypeConverter))]
        public uint SerialNumber
        {
            // Defaults to 0 when unset.
            get => GetValue(0u, "SerialNumber");
            set => SetValue(value, "SerialNumber");
        }

        /// <summary>
        /// gets or sets Bus.
        /// </summary>
        [Browsable(true)]
        [LocalizableDescription(typeof(DeviceMapping), "Bus")]
        [LocalizableDisplayName(typeof(DeviceMapping), "Bus")]
        public int Bus
        {
            // Defaults to -1 when unset, through a factory rather than a literal.
            get => GetValue(() => -1, "Bus");
            set => SetValue(value, "Bus");
        }

        public DeviceMapping() : base()
        {
        }

        /// <summary>
        /// Restores the stored values through the base class's serialization constructor.
        /// </summary>
        public DeviceMapping(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Collection editor whose items are labelled by serial number and bus.
    /// </summary>
    public class DeviceMappingEditor:CustomCollectionEditor
    {
        /// <summary>
        /// A single converter per editor formats every serial number it labels.
        /// </summary>
        SmartFrame.Generic.TypeConverters.UInt32HexTypeConverter converter = new SmartFrame.Generic.TypeConverters.UInt32HexTypeConverter();

        public DeviceMappingEditor(Type type)
         : base(type)
        {
            this.collectionFormText = "Device mapping Editor";
        }

        /// <summary>
        /// A DeviceMapping is labelled as its serial number in hex, then " - ", then the bus. A new
        /// entry, for example, shows the hex form of 0 followed by " - -1".
        /// </summary>
        protected override string GetDisplayText(object value)
        {
            var identifier = value as DeviceMapping;
            if (identifier != null)
                return string.Format("{0} - {1}", this.converter.ConvertToString(identifier.SerialNumber), identifier.Bus);
            // Objects that are not DeviceMapping keep the base label.
            return base.GetDisplayText(value);
        }
    }
}
