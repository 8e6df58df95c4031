namespace SmartFrame.Basic.Download
{
  /// <summary>
  /// Unknown is 0 and is the default for an unset field.
  /// </summary>
  public enum DeviceTypes
  {
    Unknown,
    // A meta file that names no device type (part 037).
    SENSOR,
    COM_HUB,
    CAMERA,
  }
}
