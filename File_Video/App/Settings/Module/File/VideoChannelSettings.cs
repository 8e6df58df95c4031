/*
 * Settings for one video input channel, which can be analog, a webcam or a streaming camera, shown
 * in a property grid and serializable. Stream details live in CustomDeviceSettings, and its type
 * decides the URL, the vendor and the similarity rules. Update copies another camera item into
 * this one, either fully or by named fields. SetBrowsableDependencies recomputes which properties
 * the grid shows or locks, and IsSimilar and IsEqual compare two channels.
 */
using AForge.Controls;
using SmartFrame.App.Forms;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.TypeConverters;
using SmartFrame.Generics.Manager;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Windows.Media.Media3D;

namespace SmartFrame.App.Settings.Module.File
{
  [Serializable]
  [TypeConverter(typeof (PropertySorter))]
  [TypeDescriptionProvider(typeof (HMITypeDescriptionProvider))]
  public class VideoChannelSettings : BaseSettingsSerializable, ISerializable, ICamItem, HMINamedObject, ICamVendor, IAnalogConnection
  {
    [HMIProperty(BrowsableMode.Always, typeof (VideoSettings), "VideoInputDevice", "Key", "Key")]
    [PropertyOrder(9)]
    [ReadOnly(true)]
    public int Key
    {
      get => GetValue<int>(0);
      set => SetValue(value);
    }

    [TypeConverter(typeof (MCDeviceNameConverter))]
    [LocalizableCategory("VideoInputDevice", typeof (VideoSettings))]
    [LocalizableDisplayName("Device", typeof (VideoSettings))]
    [LocalizableDescription("Device", typeof (VideoSettings))]
    [Browsable(true), ReadOnly(false), RefreshProperties(RefreshProperties.All)]
    [PropertyOrder(10)]
    public string DeviceName
    {
      get => GetValue(string.Empty);
      // Changing the device can switch the channel's kind, so grid visibility is recomputed on
      // every set.
      set
      {
        SetValue(value);
        SetBrowsableDependencies();
      }
    }

    [Browsable(false)]
    public string Name => DeviceDisplayName;

    [HMIProperty(BrowsableMode.Always, typeof (VideoSettings), "VideoInputDevice", "DeviceName", "DeviceDisplayName")]
    [PropertyOrder(11)]
    [RefreshProperties(RefreshProperties.All)]
    [ReadOnly(false)]
    public string DeviceDisplayName
    {
      // The custom name is stored under its own key. An empty or whitespace custom name falls back
      // to DeviceName.
      get
      {
        string customName = GetValue(string.Empty, "CustomDeviceName");
        return !string.IsNullOrWhiteSpace(customName) ? customName : DeviceName;
      }
      set
      {
        // Setting the display name to the device name stores an empty custom name, so the display
        // name keeps following DeviceName. For example, with DeviceName Cam1, setting Cam1 stores
        // empty and still reads Cam1.
        if (!string.IsNullOrWhiteSpace(value) && value.Equals(DeviceName))
          value = string.Empty;
        SetValue(value, "CustomDeviceName");
      }
    }

    [Browsable(false)]
    public string HMIName => DeviceDisplayName;

    /// <summary>
    /// The vendor comes from custom settings that implement ICamVendor. Otherwise, including when
    /// there are no custom settings, it is Unknown.
    /// </summary>
    [LocalizableCategory("VideoInputDevice", typeof (VideoSettings))]
    [LocalizableDisplayName("CameraVendor", typeof (IStreamingConnection))]
    [LocalizableDescription("CameraVendor", typeof (IStreamingConnection))]
    [Browsable(true), ReadOnly(true), RefreshProperties(RefreshProperties.All)]
    [PropertyOrder(12)]
    public CamModels Make => (CustomDeviceSettings as ICamVendor)?.Make ?? CamModels.Unknown;

    /// <summary>
    /// Works through the PropertyDialog editor. The getter returns a fixed localized label, and the
    /// setter discards the value and only recomputes grid visibility.
    /// </summary>
    [HMIProperty(BrowsableMode.Always, typeof (VideoSettings), "VideoInputDevice", "DeviceSettings", "DeviceSettings", Editor = typeof (PropertyDialog))]
    [PropertyOrder(13)]
    [ReadOnly(false)]
    public string DeviceSettings
    {
      get => global::SmartFrame.Modules.File.Video.Properties.Resources.stringSettings;
      set => SetBrowsableDependencies();
    }

    [LocalizableCategory("VideoInputDevice", typeof (VideoSettings))]
    [LocalizableDisplayName("VideoInputPin", typeof (VideoSettings))]
    [LocalizableDescription("VideoInputPin", typeof (VideoSettings))]
    [Browsable(true), ReadOnly(false), RefreshProperties(RefreshProperties.All)]
    [PropertyOrder(14)]
    public VideoSettings.VideoInputPins VideoInputPin
    {
      get => GetValue(VideoSettings.VideoInputPins.SVideoIn);
      set => SetValue(value);
    }

    [Browsable(false)]
    public SmartFrame.Generics.Manager.VideoInputPins InputPin => VideoSettings.ToGlobalVideoInputPin(VideoInputPin);


    [HMIProperty(BrowsableMode.Always, typeof (VideoSettings), "VideoInputDevice", "VideoInputSize", "VideoInputSize")]
    [ReadOnly(false), RefreshProperties(RefreshProperties.All)]
    [PropertyOrder(15)]
    public VideoSettings.VideoSizeDefinition VideoInputSize
    {
      get => GetValue(VideoSettings.VideoSizeDefinition.FullSize);
      set => SetValue(value);
    }

    [Browsable(false)]
    public SmartFrame.Generics.Manager.VideoSizeDefinition Format => VideoSettings.ToGlobalVideoSizeDefinition(VideoInputSize);

    /// <summary>
    /// The runtime type of this object decides StreamingIfc, Make and Connection, so setting it
    /// recomputes grid visibility.
    /// </summary>
    [Browsable(false), ReadOnly(false), RefreshProperties(RefreshProperties.All)]
    public object CustomDeviceSettings
    {
      get => GetValue<object>((Func<object>) null);
      set
      {
        SetValue(value);
        SetBrowsableDependencies();
      }
    }

    [Browsable(false)]
    public IStreamingConnection StreamingIfc => CustomDeviceSettings as IStreamingConnection;

    /// <summary>
    /// The channel serves as its own analog interface exactly when it has no streaming interface.
    /// </summary>
    [Browsable(false)]
    public IAnalogConnection AnalogIfc => StreamingIfc == null ? this : null;

    [Browsable(false)]
    public ICamPosition PositionIfc => CameraPosition;

    [LocalizableCategory("VideoInputDevice", typeof (VideoSettings))]
    [LocalizableDisplayName("CameraPosition", typeof (IStreamingConnection))]
    [LocalizableDescription("CameraPosition", typeof (IStreamingConnection))]
    [Browsable(true), ReadOnly(false), RefreshProperties(RefreshProperties.All)]
    [PropertyOrder(18)]
    public CamPositionSettings CameraPosition
    {
      get => GetValue((CamPositionSettings) null);
      set => SetValue(value);
    }

    [LocalizableCategory("VideoInputDevice", typeof (VideoSettings))]
    [LocalizableDisplayName("SN", typeof (VideoSettings))]
    [LocalizableDescription("SN", typeof (VideoSettings))]
    [TypeConverter(typeof (UInt32HexTypeConverter))]
    [Browsable(true), ReadOnly(false), RefreshProperties(RefreshProperties.All)]
    [PropertyOrder(17)]
    public uint SN
    {
      get => GetValue(0U);
      // A nonzero serial locks the position in the grid, so each change recomputes the read-only
      // flags.
      set
      {
        SetValue(value);
        SetBrowsableDependencies();
      }
    }

    /// <summary>
    /// The URL is null without a streaming interface, and SetBrowsableDependencies then hides it.
    /// </summary>
    [LocalizableCategory("VideoInputDevice", typeof (VideoSettings))]
    [LocalizableDisplayName("URL", typeof (IStreamingConnection))]
    [LocalizableDescription("URL", typeof (IStreamingConnection))]
    [PropertyOrder(16)]
    [ReadOnly(true), RefreshProperties(RefreshProperties.All)]
    public string Connection => StreamingIfc?.Connection;

    [Browsable(false)]
    public bool IsValid => IsAnalog || IsWEBcam || CustomDeviceSettings != null;

    [Browsable(false)]
    public bool IsActive
    {
      get => GetValue(true);
      set => SetValue(value);
    }

    public static VideoChannelSettings Create(VideoSettings settings)
    {
      try
      {
        // A null or multichannel source yields null, as does an Update that fails or throws.
        if (settings?.IsMultichannel ?? true)
          return null;
        VideoChannelSettings videoChannelSettings = new VideoChannelSettings();
        return !videoChannelSettings.Update(settings) ? null : videoChannelSettings;
      }
      catch
      {
      }
      return null;
    }

    public VideoChannelSettings() => SetBrowsableDependencies();

    /// <summary>
    /// Restores stored values through the base class. Unlike the parameterless constructor, it does
    /// not call SetBrowsableDependencies.
    /// </summary>
    public VideoChannelSettings(
      SerializationInfo info,
      StreamingContext context)
      : base(info, context)
    {
    }

    /// <summary>
    /// Copies names, serial, format and active flag first, then stream settings, vendor, position
    /// and input pin. It returns false on a failed sub-update or any exception, and the fields
    /// already copied stay as they are.
    /// </summary>
    public bool Update(ICamItem other)
    {
      if (other == null)
        return false;
      try
      {
        DeviceName = other.DeviceName;
        DeviceDisplayName = other.HMIName;
        SN = other.SN;
        VideoInputSize = VideoSettings.ToLocalVideoSizeDefinition(other.Format);
        IsActive = other.IsActive;
        if (other.StreamingIfc != null)
        {
          // DeviceName was assigned above, so the RTSP check uses the copied name. A newly created
          // object is always StreamSettings, so the MJPEG branch applies only to settings that
          // already existed.
          if (CustomDeviceSettings == null)
            CustomDeviceSettings = new StreamSettings(CamManagerUtil.IsRTSP(DeviceName));
          if (CustomDeviceSettings is StreamSettings && !(CustomDeviceSettings as StreamSettings).Update(other.StreamingIfc))
            return false;
          if (CustomDeviceSettings is SmartFrame.Modules.File.Video.MJPEGCamConnectionSettings && !(CustomDeviceSettings as SmartFrame.Modules.File.Video.MJPEGCamConnectionSettings).Update(other.StreamingIfc))
            return false;
        }
        // The vendor is copied even without a streaming source, and is translated to the MJPEG
        // model enum for MJPEG settings.
        if (CustomDeviceSettings is StreamSettings)
          (CustomDeviceSettings as StreamSettings).Make = other.Make;
        else if (CustomDeviceSettings is SmartFrame.Modules.File.Video.MJPEGCamConnectionSettings)
          (CustomDeviceSettings as SmartFrame.Modules.File.Video.MJPEGCamConnectionSettings).CamModel = SmartFrame.Modules.File.Video.MJPEGCamConnectionSettings.MJPEGCamModelsFrom(other.Make);
        if (other.PositionIfc != null)
        {
          if (PositionIfc == null)
            CameraPosition = new CamPositionSettings();
          if (!CameraPosition.Update(other.PositionIfc))
            return false;
        }
        // The pin is copied only when the source exposes an analog interface.
        if (other.AnalogIfc != null)
          VideoInputPin = VideoSettings.ToLocalVideoInputPin(other.AnalogIfc.InputPin);
        return true;
      }
      catch
      {
      }
      return false;
    }

    /// <summary>
    /// Copies only the named fields, and an empty list means a full Update. Names match
    /// case-sensitively, and Name selects both names. Stream settings are never created here, while
    /// a missing position is created and gets the same field list. For example, {"SN", "InputPin"}
    /// on an analog source copies the serial and the pin.
    /// </summary>
    public bool Update(ICamItem other, params string[] fields)
    {
      if (other == null)
        return false;
      if (!fields.Any())
        return Update(other);
      try
      {
        if (fields.Contains("DeviceName") || fields.Contains("Name"))
          DeviceName = other.DeviceName;
        if (fields.Contains("HMIName") || fields.Contains("Name"))
          DeviceDisplayName = other.HMIName;
        if (fields.Contains("SN"))
          SN = other.SN;
        if (fields.Contains("Format"))
          VideoInputSize = VideoSettings.ToLocalVideoSizeDefinition(other.Format);
        // The vendor is written onto whatever custom settings already exist, before the stream
        // sub-update.
        if (fields.Contains("Make"))
        {
          if (CustomDeviceSettings is StreamSettings)
            (CustomDeviceSettings as StreamSettings).Make = other.Make;
          else if (CustomDeviceSettings is SmartFrame.Modules.File.Video.MJPEGCamConnectionSettings)
            (CustomDeviceSettings as SmartFrame.Modules.File.Video.MJPEGCamConnectionSettings).CamModel = SmartFrame.Modules.File.Video.MJPEGCamConnectionSettings.MJPEGCamModelsFrom(other.Make);
        }
        if (other.StreamingIfc != null && CustomDeviceSettings is StreamSettings && !(CustomDeviceSettings as StreamSettings).Update(other.StreamingIfc, fields))
          return false;
        if (other.PositionIfc != null)
        {
          if (PositionIfc == null)
            CameraPosition = new CamPositionSettings();
          if (!CameraPosition.Update(other.PositionIfc, fields))
            return false;
        }
        if (other.AnalogIfc != null && fields.Contains("InputPin"))
          VideoInputPin = VideoSettings.ToLocalVideoInputPin(other.AnalogIfc.InputPin);
        return true;
      }
      catch
      {
      }
      return false;
    }
    internal bool IsAnalog => CamManagerUtil.IsAnalog(this);
    internal bool IsRTSP => CamManagerUtil.IsRTSP(this);
    internal bool IsMJPEGCam => CamManagerUtil.IsMJPEGCam(this);
    internal bool IsWEBcam => CamManagerUtil.IsWEBcam(this);

    /// <summary>
    /// Attributes are set by type, not by instance, so the collection editor reapplies them for
    /// each selected channel. A nonzero serial locks the position and its pose fields. The pin
    /// shows only for analog channels, the position only when set, the URL only with a streaming
    /// interface, and the vendor only when the custom settings implement ICamVendor. Vector3D
    /// lengths are always hidden.
    /// </summary>
    internal void SetBrowsableDependencies()
    {
      PropertyUtil.SetReadOnlyAttrribute(typeof (VideoChannelSettings), nameof (CameraPosition), SN != 0U);
      PropertyUtil.SetBrowsableAttrribute(typeof (VideoChannelSettings), "VideoInputPin", IsAnalog);
      PropertyUtil.SetBrowsableAttrribute(typeof (VideoChannelSettings), nameof (CameraPosition), CameraPosition != null);
      PropertyUtil.SetBrowsableAttrribute(typeof (VideoChannelSettings), "Connection", StreamingIfc != null);
      PropertyUtil.SetBrowsableAttrribute(typeof (VideoChannelSettings), "Make", CustomDeviceSettings is ICamVendor);
      PropertyUtil.SetReadOnlyAttrribute(typeof (CamPositionSettings), new string[6]
      {
        "Position",
        "Yaw",
        "Pitch",
        "Roll",
        "FieldOfView",
        "Scaling"
      }, SN != 0U);
      PropertyUtil.SetBrowsableAttrribute(typeof (Vector3D), new string[2]
      {
        "Length",
        "LengthSquared"
      }, false);
    }

    /// <summary>
    /// Format, serial and device name must match, followed by a type check. Streams compare their
    /// streaming interfaces, a webcam needs another webcam, and an analog channel needs an analog,
    /// non-webcam peer with the same pin. Position is compared only when checkPosition is set and
    /// this channel has one.
    /// </summary>
    internal bool IsSimilar(VideoChannelSettings vcs, bool checkPosition = true)
    {
      if (vcs == null || Format != vcs.Format || SN != vcs.SN || !DeviceName.Equals(vcs.DeviceName))
        return false;
      if (IsRTSP || IsMJPEGCam)
      {
        if (!CamManagerUtil.IsSimilar(StreamingIfc, vcs.StreamingIfc))
          return false;
      }
      else if (IsWEBcam)
      {
        if (!vcs.IsWEBcam || DeviceName != vcs.DeviceName)
          return false;
      }
      else if (IsAnalog && (vcs.AnalogIfc == null || vcs.IsWEBcam || !InputPin.Equals(vcs.InputPin)))
        return false;
      return !checkPosition || CameraPosition == null || CameraPosition.Equals((ICamPosition) vcs.CameraPosition);
    }

    /// <summary>
    /// This is IsSimilar including position, plus equal display names.
    /// </summary>
    internal bool IsEqual(VideoChannelSettings vcs)
    {
      return Name.Equals(vcs.Name) && IsSimilar(vcs, true);
    }
  }
}
