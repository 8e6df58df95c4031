/*
 * Packs a major and minor version into one integer as major times 100 plus minor, and tests that
 * integer against a half-open range. Extension methods read the version from an IVersionDevice or
 * a VERSION_STATUS_TAG. An invalid device or a negative Major yields 0.
 */
using System;

using SmartFrame.Basic;

namespace SmartFrame
{
  // Core Device Version Stuff
  public static class VersionUtil
  {
    /// <summary>
    /// For example, 2 and 5 give 205; the split methods below assume minor stays below 100.
    /// </summary>
    public static Int32 VersionMM(Int32 vM, Int32 vm) { return vM * 100 + vm; }
    public static Int32 MinorVersion(Int32 vMm)       { return vMm % 100; }
    public static Int32 MajorVersion(Int32 vMm)       { return vMm / 100; }

    public static Boolean IsVersion(Int32 vMm, Int32 minVersion, Int32 maxVersion = Int32.MaxValue)
    {
      // Minimum is inclusive and maximum exclusive, so IsVersion(205, 200, 300) holds but 300 does
      // not.
      return vMm >= minVersion && vMm < maxVersion;
    }

    public static Int32 VersionMM(this IVersionDevice device)
    {
      if (!device.ValidUserDevice) return 0;
      return VersionMM((Int32)device.UserIfcMajorVersion, (Int32)device.UserIfcMinorVersion);
    }

    public static Boolean IsVersion(this IVersionDevice device, Int32 minVersion, Int32 maxVersion = Int32.MaxValue)
    {
      return IsVersion(device.VersionMM(), minVersion, maxVersion);
    }

    public static VERSION_STATUS_TAG VERSION_TAG(this IVersionDevice device)
    {
      VERSION_STATUS_TAG ver = new VERSION_STATUS_TAG();
      if (device.ValidUserDevice)
      {
        ver.Major = (Int32)device.UserIfcMajorVersion;
        ver.Minor = (Int32)device.UserIfcMinorVersion;
        // Sets the two low bits of InitializedFields only when Major and Minor were filled from a
        // valid device.
        ver.InitializedFields |= 3UL;
      }
      return ver;
    }

    public static Int32 VersionMM(this VERSION_STATUS_TAG ver)
    {
      if (ver.Major < 0) return 0;
      return VersionMM(ver.Major, ver.Minor);
    }

    public static Boolean IsVersion(this VERSION_STATUS_TAG ver, Int32 minVersion, Int32 maxVersion = Int32.MaxValue)
    {
      return IsVersion(ver.VersionMM(), minVersion, maxVersion);
    }

  }
}
