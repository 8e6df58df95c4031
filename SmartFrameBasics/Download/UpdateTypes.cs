/*
 * Members take implicit values 0 to 7, so T006, at 0, is the default.
 */
namespace SmartFrame.Basic.Download
{
  public enum UpdateTypes
  {
    T006,
    FULL,
    DELTA,
    FULL_SH,
    DELTA_SH,
    OMME,
    CAMERA,
    COMHUB,
  }
}
