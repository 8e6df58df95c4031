/*
 * Unknown is the first member and so equals 0, the default of any uninitialized field of this
 * type.
 */
namespace SmartFrame.Basic.Download
{
  public enum DeviceTypes
  {
    Unknown,
    SENSOR,
    COM_HUB,
    CAMERA,
  }
}
