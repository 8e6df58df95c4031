/*
 * Settings for a view module that downloads cbt and cbe files to an SMS device, with most values
 * stored by property name in the inherited settingsList through GetValue and SetValue. The
 * constructors call SetDLLInfo to fill blank defaults and register custom attributes, and
 * SetInterfaceInfoList declares the module's data ports. The timeout and block-size properties can
 * be read or written together as one DownloadParameter, and a per-device matrix is built from a
 * stored DownloadParameterMatrix entry. adjustSettingsinSF works out the J2SC and UAT flags from
 * the device, unit type and CAN channel kind.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Net;

using SmartFrame.App;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.App;


using SmartFrame.App.Properties;
using SmartFrame.Basic;
using SmartFrame.Modules.View.SMSDownload;

using Evvaro.Design;
using SmartFrame.Modules.View.RALBETODownload;

namespace SmartFrame.App.Settings.Module.View
{
    /// <summary>
    /// Serializable, and the access-control attribute lists ADMIN, Customer, Supplier and None as
    /// user levels that are not allowed.
    /// </summary>
    [Serializable]
    [SFPropertyAccessControl(NotAllowedUserLevels = new SFUserLevel[] { SFUserLevel.ADMIN, SFUserLevel.Customer, SFUserLevel.Supplier, SFUserLevel.None })]
    public class SMSDownloadSettings : ViewSettings
    {
        #region categories

        /// <summary> Category: File info </summary>
        private const string FileToDownloadCategory = "FileToDownload";
        /// <summary> Category: timeout values </summary>
        public const string DownloadTimeoutsCategory = "DownloadTimeouts";
        /// <summary> Category: CAN channel settings </summary>
        private const string DownloadTargetCategory = "Download target";
        /// <summary> Default category for standard properties </summary>
        public const string DefaultCategory = "";

        // Unlike the other properties, UseOlderVersionOfSmartcore is held in this plain field
        // rather than in settingsList, so replacing SettingsList in the copy constructor does not
        // change it.
        private bool useOlderVersionOfSmartcore; 

        #endregion

        #region SmartcoresettingsCategory

        /// <summary> Category: Smartcore settings </summary>
        public const string SmartcoresettingsCategory = "Smartcore settings";

        #endregion

        #region public constructors

        /// <summary> Standard constructor </summary>
        public SMSDownloadSettings()
            : base()
        {
            // SetDLLInfo runs first, so the fixed Location and Size written next overwrite any
            // value it may have put there.
            SetDLLInfo();
            settingsList["Location"] = new System.Drawing.Point(10, 150);
            settingsList["Size"] = new System.Drawing.Size(350, 300);
        }

        // There is no explicit base call here, so the parameterless base constructor runs
        // implicitly before this body.
        public SMSDownloadSettings(ModuleSettings moduleSettings)
        {
            // Defaults are filled into the fresh list before it is swapped out, so description is
            // computed from the Name of the fresh list, not from the adopted one.
            SetDLLInfo();
            // Adopts the other module's settings dictionary as a whole instead of copying single
            // entries.
            SettingsList = moduleSettings.SettingsList;
        }

        #endregion

        #region module settings overrides

        // Appends five entries to the existing list in the order Input, Output, Input, Output,
        // Input. The list must already be stored under InterfaceInfoList as a
        // List<DataInterfaceInfo>, or the cast throws.
        protected override void SetInterfaceInfoList()
        {
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"])
                .Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"])
                .Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"])
                .Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"])
                .Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"])
                .Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
        }

        // Base defaults are set first; after that, only blank values are filled in, so settings
        // that were already stored are kept.
        protected override void SetDLLInfo()
        {
            base.SetDLLInfo();

            // Standardprogrammierung nur in den Modulen!
            // Dem Modul einen Namen zuweisen
            if (string.IsNullOrWhiteSpace(settingsList["Name"] as string))
            {
                // Written only when the stored name is null, empty or whitespace; the literal is
                // kept exactly as given.
                settingsList["Name"] = "${ModuleName}";
            }
            // Modulfarbe zuweisen, falls noch nicht getan
            if ((System.Drawing.Color)settingsList["ModuleRectColor"] == System.Drawing.Color.Empty)
            {
                // The cast unboxes the stored value, so ModuleRectColor must already hold a Color;
                // only Color.Empty is replaced.
                settingsList["ModuleRectColor"] = System.Drawing.Color.LightSteelBlue;
            }
            // Kurzbeschreibung des Moduls in ModuleBrowser
            description = SmartFrame.App.Properties.Brand.Translate(Name) + " downloads cbt and cbe files to a SMS device";

            // Attribute, die diesem Modul zugewiesen werden können (Propertyaccess usw...)
            SetAttributeCustom(nameof(FilePath));
            // FlashTimeOut, AnswerTimeOut, BlockEndTestTimeOut, CanChannelAvailableTimeOut,
            // BlockSize and the target properties are not registered here, only the ones listed in
            // this block.
            SetAttributeCustom(nameof(StampMessages));
            SetAttributeCustom(nameof(NoStartBlockResends));
            SetAttributeCustom(nameof(StartBlockResendWaitInterval));
            SetAttributeCustom(nameof(AllowBlockSplitting));
            SetAttributeCustom(nameof(TMIBFlashModeCommandViaUAT));
            SetAttributeCustom(nameof(UnitTypeSelActive));
            SetAttributeCustom(nameof(SetTempID0));
            SetAttributeCustom(nameof(IsParameterRequestAllowed));
            SetAttributeCustom(nameof(DeviceDownloadParameter));
            SetAttributeCustom(nameof(LogDebugInfos));
        }

        #endregion

        #region FileToDownloadCategory properties
        // The getter falls back to an empty string, so callers get "" rather than null when no
        // path is stored.
        [HMIProperty(BrowsableMode.Always, typeof(SMSDownloadSettings),
            FileToDownloadCategory, nameof(FilePath), nameof(FilePath))]
        public string FilePath
        {
            get { return GetValue<string>(string.Empty); }
            set { SetValue(value); }
        }
        #endregion

        #region Communication and Timeout Parameters

        [HMIProperty(BrowsableMode.Always, typeof(SMSDownloadSettings),
            DownloadTimeoutsCategory, nameof(IsParameterRequestAllowed), nameof(IsParameterRequestAllowed))]
        public bool IsParameterRequestAllowed
        {
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }

        // Eight sizes that double from 256 up to 32768; each member's numeric value equals the
        // number in its name.
        [TypeConverter(typeof(ResourceEnumConverter))]
        public enum BlockSizes : int
        {
            BS_256 = 256,
            BS_512 = 512,
            BS_1024 = 1024,
            BS_2048 = 2048,
            BS_4096 = 4096,
            BS_8192 = 8192,
            BS_16384 = 16384,
            BS_32768 = 32768
        }

        /// <summary>
        ///     Get or set the block size.
        /// </summary>
        [HMIProperty(BrowsableMode.Always, typeof(SMSDownloadSettings),
            DownloadTimeoutsCategory, nameof(BlockSize), nameof(BlockSize))]
        public BlockSizes BlockSize
        {
            // BS_4096 is used when no block size is stored.
            get { return GetValue<BlockSizes>(BlockSizes.BS_4096); }
            set { SetValue(value); }
        }

        /// <summary> 
        /// Get or set the flash timeout
        ///    (Default = 30)
        /// </summary>
        [HMIProperty(BrowsableMode.Always, typeof(SMSDownloadSettings),
            DownloadTimeoutsCategory, nameof(FlashTimeOut), nameof(FlashTimeOut))]
        public ushort FlashTimeOut
        {
            get { return GetValue<ushort>(30); }
            set { SetValue(value); }
        }

        /// <summary> 
        /// Get or set the answer timeout.
        ///     (Default = 4s)
        /// </summary>
        [HMIProperty(BrowsableMode.Always, typeof(SMSDownloadSettings),
            DownloadTimeoutsCategory, nameof(AnswerTimeOut), nameof(AnswerTimeOut))]
        public ushort AnswerTimeOut
        {
            get { return GetValue<ushort>(4); }
            set { SetValue(value); }
        }

        /// <summary> 
        /// Get or set the end test timeout
        ///    (Default = 30)
        /// </summary>
        [HMIProperty(BrowsableMode.Always, typeof(SMSDownloadSettings),
            DownloadTimeoutsCategory, nameof(BlockEndTestTimeOut), nameof(BlockEndTestTimeOut))]
        public ushort BlockEndTestTimeOut
        {
            get { return GetValue<ushort>(30); }
            set { SetValue(value); }
        }

        /// <summary> 
        /// Get or set the "wait for can channel available" timeout
        ///    (Default = 3)
        /// Time which CAN settings provider waits for available CAN channel (e.g. SDC and MultiUnitDevices).
        /// After timeout elapsed download will be interrupted. 
        /// e.g. only one download can be started with SDC or device URB since only one can be reserved there
        /// </summary>
        [HMIProperty(BrowsableMode.Always, typeof(SMSDownloadSettings),
            DownloadTimeoutsCategory, nameof(CanChannelAvailableTimeOut), nameof(CanChannelAvailableTimeOut))]
        public ushort CanChannelAvailableTimeOut
        {
            get { return GetValue<ushort>(3); }
            set { SetValue(value); }
        }

        // The getter builds a new object on each call, so changing the returned instance does not
        // change these settings; it has to be assigned back through the setter.
        [Browsable(false)]
        public DownloadParameter DownloadParamters
        {
            get
            {
                return
                    new DownloadParameter
                    {
                        BlockSize = BlockSize,
                        BlockEndTestTimeOut = BlockEndTestTimeOut,
                        AnswerTimeOut = AnswerTimeOut,
                        CanChannelAvailableTimeOut = CanChannelAvailableTimeOut,
                        FlashTimeOut = FlashTimeOut
                    };
            }
            set
            {
                // A null assignment is ignored and leaves all five values as they are.
                if (value == null)
                {
                    return;
                }

                // Each value goes through its own property setter, so all five are stored as
                // separate settingsList entries.
                BlockSize = value.BlockSize;
                BlockEndTestTimeOut = value.BlockEndTestTimeOut;
                AnswerTimeOut = value.AnswerTimeOut;
                CanChannelAvailableTimeOut = value.CanChannelAvailableTimeOut;
                FlashTimeOut = value.FlashTimeOut;
            }
        }

        // Reads the stored DownloadParameterMatrix entry, keyed by communication type and unit
        // type, passing null when no such entry is stored. The factory method turns it into the
        // unit type and download path keyed matrix used as the default.
        private Dictionary<Tuple<UnitType, DownloadPath>, DownloadParameter> CreateDefaultDeviceDownloadParameter()
        {
            return DownloadParameter.CreateDefaultDownloadParameterMatrix(
                GetValue<Dictionary<Tuple<CommunicationType, UnitType>, DownloadParameter>>(() => { return null; }, "DownloadParameterMatrix"));
        }

        // The editor has no add function and keys are made read-only by the attribute provider, so
        // only parameters of existing combinations can be edited.
        [HMIProperty(BrowsableMode.Always, typeof(SMSDownloadSettings), DownloadTimeoutsCategory, nameof(DeviceDownloadParameter), nameof(DeviceDownloadParameter),
            Editor = typeof(GenericDictionaryEditorNoAdd<Tuple<UnitType, DownloadPath>, DownloadParameter>))]
        [GenericDictionaryEditor(Title = "Download Parameter Matrix",
            KeyDisplayName = "Combination",
            ValueDisplayName = "Parameter",
            KeyAttributeProviderType = typeof(ReadOnlyAttributeProvider),
            ValueConverterType = typeof(ExpandableObjectConverter),
            DisplayTextFormat = (GenericDictionaryEditorAttribute.DisplayTextFormats)1)]
        public Dictionary<Tuple<UnitType, DownloadPath>, DownloadParameter> DeviceDownloadParameter
        {
            get
            {
                // Passes the default factory and the matrix update method to GetUpdatedValue,
                // under the property's own name as key.
                return GetUpdatedValue(CreateDefaultDeviceDownloadParameter, DownloadParameter.UpdateDownloadParameterMatrix,
                    nameof(DeviceDownloadParameter));
            }
            set { SetValue(value); }
        }

        [Browsable(true)]
        public bool AllowBlockSplitting
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        [Browsable(true)]
        public bool TMIBFlashModeCommandViaUAT
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }
        #endregion

        #region DownloadTargetCategory properties

        // Hidden from the property grid; CAN1 is returned when no channel is stored.
        [Category(DownloadTargetCategory)]
        [Description("Number of CAN Channel to which target is connected")]
        [Browsable(false)]
        public string CANChannelNr
        {
            get { return GetValue<string>("CAN1"); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public string CANSelectedItem { get; set; }

        [Category(DownloadTargetCategory)]
        [Description("Device ID of the target")]
        [Browsable(false)]
        public string DeviceID
        {
            get
            {
                // A stored value of Bumper is returned as TrackingController; any other value,
                // including the default "0", is returned unchanged.
                string deviceId = GetValue<string>("0");
                if (deviceId.Equals("Bumper"))
                {
                    // not nice
                    return "TrackingController";
                }
                else
                {
                    return deviceId;
                }
            }
            set { SetValue(value); }
        }
        [Category(DownloadTargetCategory)]
        [Description("Type of the target")]
        [Browsable(false)]
        public string UnitType
        {
            // Inside this class UnitType refers to this string property, so the enum has to be
            // written as SmartFrame.UnitType. The default is the name of the QB unit.
            get { return GetValue(Unit.getUnit(SmartFrame.UnitType.QB).Name); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public NetworkAddress DeviceAddress
        {
            // The lambda builds a new NetworkAddress with IPAddress.None, so the default is not
            // shared between settings objects.
            get { return GetValue<NetworkAddress>(() => { return new NetworkAddress(IPAddress.None); }); }
            set { SetValue(value); }
        }

        [Category(DownloadTargetCategory)]
        [Description("Jump to SmartCore")]
        [Browsable(false)]
        public bool J2SC
        {
            // J2SC defaults to true and UAT to false; adjustSettingsinSF may overwrite both.
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        [Category(DownloadTargetCategory)]
        [Description("Use UAT command mode")]
        [Browsable(false)]
        public bool UAT
        {
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }
        #endregion

        #region DefaultCategory properties

        [Browsable(true)]
        public bool StampMessages
        {
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }

        [Browsable(true)]
        public int NoStartBlockResends
        {
            // One start-block resend is used by default, with a wait interval of 0.
            get { return GetValue<int>(1); }
            set { SetValue(value); }
        }

        [Browsable(true)]
        public int StartBlockResendWaitInterval
        {
            get { return GetValue<int>(0); }
            set { SetValue(value); }
        }

        [HMIProperty(BrowsableMode.Always, typeof(SMSDownloadSettings),
            DefaultCategory, nameof(UnitTypeSelActive), nameof(UnitTypeSelActive))]
        public bool UnitTypeSelActive
        {
            get { return GetValue<bool>(true); }
            set { SetValue(value); }
        }

        [HMIProperty(BrowsableMode.Always, typeof(SMSDownloadSettings),
            DefaultCategory, nameof(SetTempID0), nameof(SetTempID0))]
        public bool SetTempID0
        {
            get { return GetValue<bool>(false); }
            set { SetValue(value); }
        }
        #endregion
        #region SetSmartcoresettingsCategory properties
        [HMIProperty(BrowsableMode.Always, typeof(SMSDownloadSettings),
                             SmartcoresettingsCategory, nameof(UseOlderVersionOfSmartcore), nameof(UseOlderVersionOfSmartcore))]
        public bool UseOlderVersionOfSmartcore
        {
            get { return useOlderVersionOfSmartcore; }
            set { useOlderVersionOfSmartcore = value; }
        }
        #endregion
        #region Debuginfos
        [Browsable(false)]
        public bool LogDebugInfos
        {
            // Uses the factory form of GetValue; the default is false.
            get { return GetValue(() => { return false; }); }
            set { SetValue(value); }
        }

        #endregion

        #region methods

        // UnitType is fixed first, because the unit looked up from it decides the branches below.
        // J2SC is settled before UAT, because the UAT result in the default branch depends on
        // J2SC.
        internal void adjustSettingsinSF()
        {
            Unit unit = Unit.getUnit(SmartFrame.UnitType.TrackingController);
            // Compares with the name of the TrackingController unit, which is read through the
            // DeviceID getter and its Bumper mapping.
            if (DeviceID == unit.Name)
            {
                UnitType = unit.Name;
            }
            // Looks the unit up again, by the name now stored in UnitType.
            unit = Unit.getUnit(UnitType);

            // For CAN over Ethernet, both flags are cleared only for a known unit type; with an
            // unknown unit they stay as stored, and the later branches are not checked.
            if (View_RALBETODownload.isCANviaEthernet(CANChannelNr))
            {
                // Unknown is the only unit type that keeps J2SC and UAT unchanged in this branch.
                if (unit.Type != SmartFrame.UnitType.Unknown)
                {
                    J2SC = false; //bumper oder Gateway flashen
                    UAT = false;
                }
            }
            else if (View_RALBETODownload.isCANviaRS485(CANChannelNr) && unit.IsFamilyUMRR_0C_11())
            {
                // Taken only for CAN over RS485 with a unit of the UMRR_0C_11 family; an RS485
                // channel with any other unit goes to the default branch.
                J2SC = false; //Direktflash mit Standardbluetoothverbindung
                UAT = false;
            }
            else //Standardfall
            {
                //in SF grundsätzlich jump to smartcore immer aktivieren, es sei denn: unit ist unbekannt
                J2SC |= unit.Type != SmartFrame.UnitType.Unknown;

                //Kommando über UAT
                //unterstützt J2SC
                //unterstützt TMIB
                //unterstützt DeviceCommunication
                UAT &= J2SC && TMIBFlashModeCommandViaUAT && View_RALBETODownload.usesUATMode(DeviceID);
            }
        }

        #endregion
    }
}
