namespace SmartFrame.Basic.Download
{
  /// <summary>
  /// Unknown is 0, the default for an unset value.
  /// </summary>
  public enum DownloadDeviceType
  {
    Unknown,
    DSP,
    TMIB,
    Copro,
    Camera,
    COMHub,
  }
}
