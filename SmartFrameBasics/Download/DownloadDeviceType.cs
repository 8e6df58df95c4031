/*
 * Values run from 0 to 12 without gaps. Unknown at 0 is the default, and TRUGRD's explicit 6
 * follows directly after COMHub.
 */
namespace SmartFrame.Basic.Download
{
  public enum DownloadDeviceType
  {
    Unknown,
    DSP,
    TMIB,
    Copro,
    Camera,
    COMHub,
    // Destinations the download view adds.
    TRUGRD = 6,
    GrDS = 7,
    TDAX = 8,
    Bumper = 9,
    Host = 10,
    File = 11,
    VirtualComDevice = 12,
  }
}
