/*
 * Holds the connection settings of a network video stream: camera model, protocol, port and path.
 * Each property reads through GetValue with a default used when nothing is stored, and writes
 * through SetValue. DisplayConnection joins protocol, port and path into a preview address.
 * RefreshProperties.All on the inputs makes a property grid redraw, so the preview follows edits.
 */
using SmartFrame.App.Forms;
using SmartFrame.App.Settings.Module.File;
using SmartFrame.Generics.Manager;
using SmartFrame.Modules.File.Video;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace SmartFrame.App.Settings.Module.File
{
  [Serializable]
  [TypeConverter(typeof (PropertySorter))]
  [TypeDescriptionProvider(typeof (HMITypeDescriptionProvider))]
  public class StreamDeviceSettings : BaseSettingsSerializable
  {
    public StreamDeviceSettings()
    {
    }

    public StreamDeviceSettings(
      SerializationInfo info,
      StreamingContext context)
      : base(info, context)
    {
    }

    private const string CamModelCategory = "CamModel";
    private const string ResultCategory = "Result";

    [HMIProperty(BrowsableMode.Always, typeof (StreamSettings), "CamModel", "CamModel", "CamModel")]
    [PropertyOrder(11)]
    [RefreshProperties(RefreshProperties.All)]
    public string CamModel
    {
      // CamModel passes its name explicitly and falls back to "Unknown" when nothing is stored.
      get => GetValue("Unknown", nameof (CamModel));
      set => SetValue(value, nameof (CamModel));
    }

    [HMIProperty(BrowsableMode.Always, typeof (StreamSettings), "CamModel", "Protocol", "Protocol")]
    [ReadOnly(true)]
    [PropertyOrder(12)]
    [RefreshProperties(RefreshProperties.All)]
    public StreamingProtocols Protocol
    {
      // Protocol is read-only in the grid, so it normally keeps its rtsp default.
      get => GetValue(StreamingProtocols.rtsp);
      set => SetValue(value);
    }

    [HMIProperty(BrowsableMode.Always, typeof (StreamSettings), "CamModel", "Port", "Port")]
    [RefreshProperties(RefreshProperties.All)]
    [PropertyOrder(13)]
    public ushort Port
    {
      // 554 is the standard RTSP port.
      get => GetValue((ushort) 554);
      set => SetValue(value);
    }

    [HMIProperty(BrowsableMode.Always, typeof (StreamSettings), "CamModel", "Path", "Path")]
    [RefreshProperties(RefreshProperties.All)]
    [PropertyOrder(14)]
    public string Path
    {
      // An empty path makes the address end after the port.
      get => GetValue("h264");
      set => SetValue(value);
    }

    /// <summary>
    /// Preview of the connection address built from protocol, port and path. The host is shown as a
    /// placeholder.
    /// </summary>
    [HMIProperty(BrowsableMode.Always, typeof (StreamSettings), "Result", "DisplayConnection", "DisplayConnection")]
    [RefreshProperties(RefreshProperties.All)]
    [PropertyOrder(21)]
    public string DisplayConnection
    {
      get
      {
        // An unset (default) protocol is shown as rtsp.
        string result = (Protocol == default (StreamingProtocols) ? StreamingProtocols.rtsp : Protocol).ToString() + "://" + "<ip address>";
        // A port of 0 leaves the port part out.
        if (Port != 0)
          result = result + ":" + Port.ToString();
        if (!string.IsNullOrEmpty(Path))
        {
          // A slash is added only when the path lacks one, so "/live" and "live" both give a
          // single "/live".
          if (!Path.StartsWith("/"))
            result += "/";
          result += Path;
        }
        return result;
      }
    }

    /// <summary>
    /// Hidden from the grid; it returns CamModel unchanged.
    /// </summary>
    [Browsable(false)]
    public string DisplayName => CamModel;
  }
}
