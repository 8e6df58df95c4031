/*
 * Holds the settings for a video player/recorder module, exposed in a property grid. Values live
 * in a shared settings store, read through GetValue and SetValue or the settingsList dictionary,
 * and the file sink and source settings are kept under their own keys. The object also implements
 * the camera item interfaces, so it can be compared with and filled from other camera descriptions
 * through Update, IsSimilar and findCamera. Which properties the grid shows is recomputed by
 * SetBrowsableDependencies whenever DeviceName or Compression changes. The static editor event is
 * subscribed on construction, so disposeSettings must be called to release the instance.
 */
using SmartFrame.App.Forms;
using SmartFrame.App.Settings.Editor;
using SmartFrame.App.Settings.Module;
using SmartFrame.Basic;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generics;
using SmartFrame.Generics.Manager;
using SmartFrame.Modules.File.Video;
using SmartFrame.Modules.File.Video.Settings;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms.Design;

namespace SmartFrame.App.Settings.Module.File
{
    [System.Serializable]
    [TypeConverter(typeof(PropertySorter))]
    [TypeDescriptionProvider(typeof(HMITypeDescriptionProvider))]
    public class VideoSettings : ViewSettings, IFileSinkSettings, IFileSourceSettings, ICamItem, HMINamedObject, ICamVendor, IAnalogConnection, IEditSettings
    {
        internal const string VideoInputDeviceCategory = "VideoInputDevice";
        internal const string CameraVendor = "CameraVendor";

        internal const string OnStartEdit = "OnStartEdit";
        internal const string OnAcceptEdit = "OnAcceptEdit";
        internal const string OnCancelEdit = "OnCancelEdit";
        private const string VideoOverlayCategory = "VideoOverlay";
        private const string VideoReplayCategory = "VideoReplay";

        /// <summary>
        /// Fills in defaults only where none exist: a blank Name gets a placeholder token, and an
        /// empty ModuleRectColor becomes Bisque, so values already loaded are kept.
        /// </summary>
        protected override void SetDLLInfo()
        {
            base.SetDLLInfo();
            if (string.IsNullOrWhiteSpace(this.Name))
                this.Name = "${ModuleName}";
            if ((Color)settingsList["ModuleRectColor"] == Color.Empty)
                settingsList["ModuleRectColor"] = Color.Bisque;
            description = "Player and Recorder for avi-files";
            SetAttributeCustom(nameof(FileSinkSettings));
            SetAttributeCustom(nameof(VideoSinkSettings));
            SetAttributeCustom(nameof(VideoSourceSettings));
        }

        /// <summary>
        /// Used for a new module: it gets a fixed 250×250 position and size before _Init computes
        /// which properties are visible.
        /// </summary>
        public VideoSettings() : base()
        {
            SetDLLInfo();
            Location = new Point(250, 250);
            Size = new Size(250, 250);
            _Init();
        }

        /// <summary>
        /// Takes the settings list of an existing module; _Init runs after that assignment, so
        /// visibility is worked out from the incoming values.
        /// </summary>
        public VideoSettings(ModuleSettings moduleSettings) : base()
        {
            SetDLLInfo();
            SettingsList = moduleSettings.SettingsList;
            _Init();
        }

        /// <summary>
        /// The editor event is static, so from here on this instance stays referenced by it until
        /// disposeSettings removes the handler.
        /// </summary>
        private void _Init()
        {
            CustomCollectionEditor.AcceptedWithChangedValues += CustomCollectionEditor_AcceptedWithChangedValues;
            SetBrowsableDependencies();
        }

        /// <summary>
        /// Unsubscribes before the base cleanup; skipping this would keep the instance alive and
        /// still reacting to editor events.
        /// </summary>
        public override void disposeSettings()
        {
            CustomCollectionEditor.AcceptedWithChangedValues -= CustomCollectionEditor_AcceptedWithChangedValues;
            base.disposeSettings();
        }

        /// <summary>
        /// Fires for any collection editor in the process; only the ChannelList and CameraModels
        /// names are forwarded as change notifications on this object, and other names are ignored.
        /// </summary>
        private void CustomCollectionEditor_AcceptedWithChangedValues(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ChannelList":
                case nameof(CameraModels):
                    this.NotifyPropertyChanged(e.PropertyName);
                    break;
            }
        }

        /// <summary>
        /// Each call appends one Input interface entry to the list already held in settingsList.
        /// </summary>
        protected override void SetInterfaceInfoList()
        {
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
        }

        [Browsable(false)]
        public FileSinkSettings FileSinkSettings { get => VideoSinkSettings; set => VideoSinkSettings = (VideoFileSinkSettings)value; }

        [Browsable(false)]
        public FileSourceSettings FileSourceSettings { get => VideoSourceSettings; set => VideoSourceSettings = (VideoFileSourceSettings)value; }

        [Category("Recording"), Description("Videorecorder for .avi and .vid Files")]
        [Browsable(false)]
        public VideoFileSinkSettings VideoSinkSettings
        {
            get
            {
                CheckSettings(nameof(VideoSinkSettings), new VideoFileSinkSettings());
                return (VideoFileSinkSettings)settingsList[nameof(VideoSinkSettings)];
            }
            set
            {
                CheckSettings(nameof(VideoSinkSettings), new VideoFileSinkSettings());
                settingsList[nameof(VideoSinkSettings)] = value;
            }
        }

        [Category("Playing"), Description("Videoplayer for .avi Files")]
        [Browsable(false)]
        public VideoFileSourceSettings VideoSourceSettings
        {
            get
            {
                CheckSettings(nameof(VideoSourceSettings), new VideoFileSourceSettings());
                return (VideoFileSourceSettings)settingsList[nameof(VideoSourceSettings)];
            }
            set
            {
                CheckSettings(nameof(VideoSourceSettings), new VideoFileSourceSettings());
                settingsList[nameof(VideoSourceSettings)] = value;
            }
        }

        /// <summary>
        /// The numeric values must match the global VideoInputPins, because the conversions below
        /// cast by value.
        /// </summary>
        [TypeConverter(typeof(ResourceEnumConverter))]
        public enum VideoInputPins
        {
            CompositeVideoIn = 0,
            SVideoIn = 1
        }

        /// <summary>
        /// Converted to and from the global VideoSizeDefinition by numeric value, so Native (-10)
        /// maps to whatever global member has -10.
        /// </summary>
        [TypeConverter(typeof(ResourceEnumConverter))]
        public enum VideoSizeDefinition
        {
            Native = -10,
            UHD = -1,
            HD = 0,
            FullSize = 1,
            QuarterSize = 2
        }

        [HMIProperty(BrowsableMode.Always, typeof(IStreamingConnection), "CameraModel", nameof(CameraModels), nameof(CameraModels), Editor = typeof(StreamDeviceCollectionEditor)), PropertyOrder(9), RefreshProperties(RefreshProperties.All)]
        public ObservableList<SmartFrame.App.Settings.StreamDeviceSettings> CameraModels
        {
            get => GetValue(()   => new ObservableList<SmartFrame.App.Settings.StreamDeviceSettings>());
            set => SetValue(value);
        }

        /// <summary>
        /// Returns the first camera model whose Name equals the argument (ordinal, case-sensitive);
        /// a null or whitespace name returns null without scanning.
        /// </summary>
        internal SmartFrame.App.Settings.StreamDeviceSettings getModel(string name)
        {
            if (!string.IsNullOrWhiteSpace(name))
                foreach (var model in CameraModels)
                    if (name.Equals(model.Name))
                        return model;
            return null;
        }

        [HMIProperty(BrowsableMode.Always, typeof(VideoSettings), "CamModelsRtsp", nameof(CamModels), nameof(CamModels)), PropertyOrder(10), RefreshProperties(RefreshProperties.All)]
        public List<StreamDeviceSettings> CamModels
        {
            get => GetValue(()   => new List<StreamDeviceSettings>());
            set => SetValue(value);
        }

        [Browsable(false)]
        public string ForceNotifyPropertyChanged { get => ""; set => NotifyPropertyChanged(value); }

        [HMIProperty(BrowsableMode.Always, typeof(VideoSettings), VideoInputDeviceCategory, "Device", nameof(DeviceName), TypeConverter = typeof(DeviceNameConverter)), PropertyOrder(11), RefreshProperties(RefreshProperties.All), ReadOnly(false)]
        public string DeviceName
        {
            get => GetValue("Multichannel");
            // After storing the device, visibility of the device-dependent properties is
            // recomputed.
            set { SetValue(value); SetBrowsableDependencies(); }
        }
        /// <summary>
        /// Placeholder property: the getter returns a fixed resource string and the setter discards
        /// input, so it only provides a row with the PropertyDialog editor.
        /// </summary>
        [LocalizableCategory(VideoInputDeviceCategory, typeof(VideoSettings)), LocalizableDisplayName(nameof(DeviceSettings), typeof(VideoSettings)), LocalizableDescription(nameof(DeviceSettings), typeof(VideoSettings)), Editor(typeof(PropertyDialog), typeof(UITypeEditor)), Browsable(true), RefreshProperties(RefreshProperties.All), PropertyOrder(12), ReadOnly(false)]
        public string DeviceSettings
        {
            get => SmartFrame.Modules.File.Video.Properties.Resources.stringSettings;
            set { }
        }
        [LocalizableCategory(VideoInputDeviceCategory, typeof(VideoSettings)), LocalizableDisplayName(nameof(auxVideoChannels), typeof(VideoSettings)), LocalizableDescription(nameof(auxVideoChannels), typeof(VideoSettings)), Editor(typeof(VideoChannelCollectionEditor), typeof(UITypeEditor)), Browsable(true), RefreshProperties(RefreshProperties.All), PropertyOrder(13)]
        public List<VideoChannelSettings> auxVideoChannels
        {
            get => GetValue(() => new List<VideoChannelSettings>());
            set => SetValue(value);
        }

        [Browsable(false)]
        public List<VideoChannelSettings> inactiveCameras
        {
            get => GetValue(() => new List<VideoChannelSettings>());
            set => SetValue(value);
        }

        [HMIProperty(BrowsableMode.Always, typeof(VideoSettings), VideoInputDeviceCategory, nameof(Compression), nameof(Compression), TypeConverter = typeof(CompressionNameConverter)), RefreshProperties(RefreshProperties.All), PropertyOrder(14), ReadOnly(false)]
        public string Compression
        {
            get => GetValue("ffdshow video encoder");
            // PropertyDialog.CompressionName is set from the getter after SetValue, so it receives
            // the stored value; visibility is then recomputed because CompressionSettings depends
            // on it.
            set { SetValue(value); PropertyDialog.CompressionName = Compression; SetBrowsableDependencies(); }
        }
        [LocalizableCategory(VideoInputDeviceCategory, typeof(VideoSettings)), LocalizableDisplayName(nameof(CompressionSettings), typeof(VideoSettings)), LocalizableDescription(nameof(CompressionSettings), typeof(VideoSettings)), Editor(typeof(PropertyDialog), typeof(UITypeEditor)), Browsable(true), RefreshProperties(RefreshProperties.All), PropertyOrder(15), ReadOnly(false)]
        public string CompressionSettings
        {
            get => SmartFrame.Modules.File.Video.Properties.Resources.stringSettings;
            set { }
        }

        [LocalizableCategory(VideoInputDeviceCategory, typeof(VideoSettings)), LocalizableDisplayName(nameof(CapturePinSettings), typeof(VideoSettings)), LocalizableDescription(nameof(CapturePinSettings), typeof(VideoSettings)), Editor(typeof(PropertyDialog), typeof(UITypeEditor)), Browsable(true), RefreshProperties(RefreshProperties.All), PropertyOrder(16), ReadOnly(false)]
        public string CapturePinSettings
        {
            get => SmartFrame.Modules.File.Video.Properties.Resources.stringSettings;
            set { }
        }

        [LocalizableCategory(VideoInputDeviceCategory, typeof(VideoSettings)), LocalizableDisplayName(nameof(VideoInputPin), typeof(VideoSettings)), LocalizableDescription(nameof(VideoInputPin), typeof(VideoSettings)), Browsable(true), RefreshProperties(RefreshProperties.All), PropertyOrder(17)]
        public VideoInputPins VideoInputPin
        {
            get => GetValue(VideoInputPins.CompositeVideoIn);
            set => SetValue(value);
        }

        /// <summary>
        /// Plain casts in both directions; values with no matching member pass through unchanged.
        /// </summary>
        internal static VideoInputPins ToLocalVideoInputPin(SmartFrame.Generics.Manager.VideoInputPins global) => (VideoInputPins)global;
        internal static SmartFrame.Generics.Manager.VideoInputPins ToGlobalVideoInputPin(VideoInputPins local) => (SmartFrame.Generics.Manager.VideoInputPins)local;

        [HMIProperty(BrowsableMode.Always, typeof(VideoSettings), VideoInputDeviceCategory, nameof(VideoInputSize), nameof(VideoInputSize)), PropertyOrder(18)]
        public VideoSizeDefinition VideoInputSize
        {
            get => GetValue(VideoSizeDefinition.HD);
            set => SetValue(value);
        }

        internal static VideoSizeDefinition ToLocalVideoSizeDefinition(SmartFrame.Generics.Manager.VideoSizeDefinition global) => (VideoSizeDefinition)global;
        internal static SmartFrame.Generics.Manager.VideoSizeDefinition ToGlobalVideoSizeDefinition(VideoSizeDefinition local) => (SmartFrame.Generics.Manager.VideoSizeDefinition)local;

        [HMIProperty(BrowsableMode.Always, typeof(VideoSettings), VideoOverlayCategory, nameof(VideoOverlayEnabled), nameof(VideoOverlayEnabled), TypeConverter = typeof(LocalizedBooleanYesNoConverter)), PropertyOrder(21)]
        public bool VideoOverlayEnabled
        {
            get => GetValue(false);
            set => SetValue(value);
        }

        [HMIProperty(BrowsableMode.Always, typeof(VideoSettings), VideoReplayCategory, nameof(PlayNTSCasPAL), nameof(PlayNTSCasPAL), TypeConverter = typeof(LocalizedBooleanYesNoConverter)), PropertyOrder(31)]
        public bool PlayNTSCasPAL
        {
            get => GetValue(false);
            // The value is also written into VideoSourceSettings so playback sees it; the getter
            // reads only this object's store, so a direct change in VideoSourceSettings is not
            // reflected here.
            set { SetValue(value); VideoSourceSettings.PlayNTSCasPAL = value; }
        }

        [HMIProperty(BrowsableMode.Always, typeof(VideoSettings), VideoReplayCategory, nameof(FixLostFrames), nameof(FixLostFrames), TypeConverter = typeof(LocalizedBooleanYesNoConverter)), PropertyOrder(32)]
        public bool FixLostFrames
        {
            get => GetValue(false);
            set { SetValue(value); VideoSourceSettings.FixLostFrames = value; }
        }

        [HMIProperty(BrowsableMode.Always, typeof(VideoSettings), VideoReplayCategory, nameof(SyncWithStream), nameof(SyncWithStream), TypeConverter = typeof(LocalizedBooleanYesNoConverter)), PropertyOrder(33)]
        public bool SyncWithStream
        {
            get => GetValue(false);
            set { SetValue(value); VideoSourceSettings.SyncWithStream = value; }
        }

        [Browsable(false)]
        public MJPEGCamConnectionSettings MJPEGCamConnectionSettings
        {
            get => GetValue(() => new MJPEGCamConnectionSettings());
            set => SetValue(value);
        }

        /// <summary>
        /// Defaults to null; Update and IsSimilar treat null as no position.
        /// </summary>
        [Browsable(false)]
        public CamPositionSettings CameraPosition
        {
            get => GetValue((CamPositionSettings)null);
            set => SetValue(value);
        }

        /// <summary>
        /// Copies device name, name, size, streaming, position and analog pin from another camera.
        /// Any exception is swallowed and gives false, but assignments made before it stay applied.
        /// For example, if other has a position and this has none, a new CamPositionSettings is
        /// created first and then filled; a false from its Update stops the copy.
        /// </summary>
        public bool Update(ICamItem other)
        {
            if(other == null)
                return false;

            try
            {
                DeviceName = other.HMIName;
                Name = other.Name;
                VideoInputSize = ToLocalVideoSizeDefinition(other.Format);

                // The result of this first call is not checked; only the StreamingIfc update below
                // can abort.
                MJPEGCamConnectionSettings.Update(other);
                if (other.StreamingIfc != null)
                    if (!MJPEGCamConnectionSettings.Update(other.StreamingIfc))
                        return false;
                if(other.PositionIfc != null)
                {
                    if (PositionIfc == null)
                        CameraPosition = new CamPositionSettings();
                    if (!CameraPosition.Update(other.PositionIfc))
                        return false;
                }
                if (other.AnalogIfc != null)
                    VideoInputPin = ToLocalVideoInputPin(other.AnalogIfc.InputPin);
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Like Update(other) but copies only the named fields; an empty list falls back to a full
        /// Update. Streaming and position updates run whenever those interfaces exist, with the
        /// field list passed on to decide what they copy. For example, fields = {"Name"} sets Name,
        /// skips device, format, make and pin, and still calls the nested updates.
        /// </summary>
        public bool Update(ICamItem other, params string[] fields)
        {
            if (other == null)
                return false;

            if (!fields.Any())
                return Update(other);

            try
            {
                // Fields are matched against this class's own member names (HMIName, Name, Format,
                // Make, InputPin), not against the properties they feed.
                if (fields.Contains(nameof(HMIName)))
                    DeviceName = other.HMIName;
                if (fields.Contains(nameof(Name)))
                    Name = other.Name;
                if (fields.Contains(nameof(Format)))
                    VideoInputSize = ToLocalVideoSizeDefinition(other.Format);

                if (fields.Contains(nameof(Make))) MJPEGCamConnectionSettings.Update(other);
                if (other.StreamingIfc != null && !MJPEGCamConnectionSettings.Update(other.StreamingIfc, fields)) return false;
                if (other.PositionIfc != null)
                {
                    if (PositionIfc == null) CameraPosition = new CamPositionSettings();
                    if (!CameraPosition.Update(other.PositionIfc, fields)) return false;
                }

                if (other.AnalogIfc != null && fields.Contains(nameof(InputPin)))
                    VideoInputPin = ToLocalVideoInputPin(other.AnalogIfc.InputPin);
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// In multichannel mode the first auxiliary channel is the camera, or null if there is
        /// none; otherwise a matching channel is searched and this object stands in when none
        /// matches.
        /// </summary>
        internal ICamItem getCamera()
        {
            if(IsMultichannel)
            {
                if (!auxVideoChannels.Any())
                    return null;
                return auxVideoChannels[0];
            }
            return findCamera() ?? this;
        }

        /// <summary>
        /// Active channels are searched before inactive ones, so a camera present in both lists
        /// resolves to the active entry.
        /// </summary>
        internal ICamItem findCamera()
        {
            foreach (var vcs in auxVideoChannels)
                if (IsSimilar(vcs))
                    return vcs;
            foreach (var vcs in inactiveCameras)
                if (IsSimilar(vcs))
                    return vcs;
            return null;
        }

        /// <summary>
        /// This object's own Key (1 by default) is checked last, so a channel with the same key
        /// wins.
        /// </summary>
        internal ICamItem findCamera(int key)
        {
            foreach (var vcs in auxVideoChannels)
                if (vcs.Key == key)
                    return vcs;
            foreach (var vcs in inactiveCameras)
                if (vcs.Key == key)
                    return vcs;
            if (Key == key)
                return this;
            return null;
        }

        /// <summary>
        /// Only the first branch matching this object's kind is applied, in the order streaming,
        /// webcam, analog; if none applies, only the position is compared.
        /// </summary>
        internal bool IsSimilar(VideoChannelSettings vcs)
        {
            if (this.IsRTSP || this.IsMJPEGCam)
            {
                if (!CamManagerUtil.IsSimilar(this.MJPEGCamConnectionSettings, vcs.StreamingIfc))
                    return false;
            }
            else if (this.IsWEBCAM)
            {
                if (!vcs.IsWEBcam || this.DeviceName != vcs.DeviceName)
                    return false;
            }
            else if (this.IsAnalog)
            {
                if (vcs.AnalogIfc == null || vcs.IsWEBcam || !this.InputPin.Equals(vcs.InputPin))
                    return false;
            }

            // The position is compared only when this object has one, so with a null
            // CameraPosition any channel passing the kind check counts as similar.
            if (CameraPosition != null && !this.CameraPosition.Equals(vcs.CameraPosition))
                return false;
            return true;
        }

        /// <summary>
        /// Changes browsable attributes registered for the VideoSettings type, not for one
        /// instance. DeviceSettings and auxVideoChannels show in opposite cases depending on
        /// multichannel mode, CompressionSettings hides when Compression equals the resource text
        /// for no compression, and the capture pin properties show only for analog input.
        /// </summary>
        private void SetBrowsableDependencies()
        {
            PropertyUtil.SetBrowsableAttrribute(typeof(VideoSettings), nameof(DeviceSettings), !IsMultichannel);
            PropertyUtil.SetBrowsableAttrribute(typeof(VideoSettings), nameof(auxVideoChannels), IsMultichannel);
            PropertyUtil.SetBrowsableAttrribute(typeof(VideoSettings), nameof(CompressionSettings), !SmartFrame.Modules.File.Video.Properties.Resources.disp_CompressionNone.Equals(Compression));
            PropertyUtil.SetBrowsableAttrribute(typeof(VideoSettings), new string[] { nameof(CapturePinSettings), nameof(VideoInputPin) }, IsAnalog);
        }

        internal bool IsMultichannel { get => CamManagerUtil.IsMultichannel(this); }
        internal bool IsAnalog { get => CamManagerUtil.IsAnalog(this); }
        internal bool IsRTSP { get => CamManagerUtil.IsRTSP(this); }
        internal bool IsMJPEGCam { get => CamManagerUtil.IsMJPEGCam(this); }
        internal bool IsWEBCAM { get => CamManagerUtil.IsWEBcam(this); }

        /// <summary>
        /// Edit start and end are signalled as property change notifications using the constant
        /// names, so listeners need no separate event.
        /// </summary>
        public void OnEditEntry()
        {
            NotifyPropertyChanged(OnStartEdit);
        }

        /// <summary>
        /// A true flag sends OnAcceptEdit, a false one OnCancelEdit.
        /// </summary>
        public void OnEditFinalized(bool settingsChanged)
        {
            NotifyPropertyChanged(settingsChanged ? OnAcceptEdit : OnCancelEdit);
        }
        [Browsable(false)] public int Key { get; set; } = 1;
        [Browsable(false)] public string HMIName => DeviceName;
        [Browsable(false)] public CamModels Make => MJPEGCamConnectionSettings.CamModels(MJPEGCamConnectionSettings.CamModel);
        [Browsable(false)] public uint SN => 0;
        [Browsable(false)] public SmartFrame.Generics.Manager.VideoSizeDefinition Format => ToGlobalVideoSizeDefinition(VideoInputSize);
        /// <summary>
        /// Valid if any of the four kinds matches; IsActive simply mirrors this.
        /// </summary>
        [Browsable(false)] public bool IsValid => IsAnalog || IsWEBCAM || IsRTSP || IsMJPEGCam;
        [Browsable(false)] public bool IsActive => IsValid;
        /// <summary>
        /// A streaming interface is exposed only for RTSP or MJPEG cameras; other kinds return
        /// null, which makes Update and IsSimilar skip streaming.
        /// </summary>
        [Browsable(false)] public IStreamingConnection StreamingIfc => (IsRTSP || IsMJPEGCam) ? MJPEGCamConnectionSettings : null;
        [Browsable(false)] public ICamPosition PositionIfc => CameraPosition;
        /// <summary>
        /// In analog mode the object itself serves as the analog interface, so InputPin below is
        /// what callers read.
        /// </summary>
        [Browsable(false)] public IAnalogConnection AnalogIfc => IsAnalog ? this : null;
        [Browsable(false)] public SmartFrame.Generics.Manager.VideoInputPins InputPin => ToGlobalVideoInputPin(VideoInputPin);
    }
}
