/*
 * Translates parameter calls and values between device software versions, but only for devices
 * whose UserIfcID.Value is 1. It also decides whether a section, parameter and index combination
 * may be sent to a target version. The public entry points choose a helper by testing the source
 * version and the target version, from VersionUtil.VersionMM, against numeric ranges in order, and
 * the first matching range wins. The AdjustParCallParameter helpers rewrite section and parNo
 * through ref arguments and return whether the call may go ahead, often by delegating along chains
 * such as 49 → 48 → 47 → 46. The CheckCallParameter methods form a layered whitelist in which each
 * version level adds or refuses some entries and otherwise falls back to an earlier level, down to
 * CheckCallParameter600. Value adjustment changes a value on only two paths; every other path
 * returns it as given.
 */
using SmartFrame.Basic;
using SmartFrame.Modules.View.SMSCommand;
using System;
using System.Collections.Generic;
using System.Linq;


namespace SmartFrame.Modules.DataPro.Commander
{
  /// <summary>
  /// Has no instance state. Every member receives the section, parameter number and indexes
  /// explicitly, and either returns a result or rewrites them in place. The only shared data is the
  /// read-only v6_allowed table.
  /// </summary>
  static internal class CommandVersionUtilsTM
  {
    /// <summary>
    /// Returns v converted for a move from version from to version to. The source is matched
    /// against 0–500, 500–600 and 600–900. Within each of these, the target ranges are tested top
    /// to bottom. Following the helper chains, only the AdjustParameterValue45 path and the
    /// AdjustParameterValue54 path can return something other than v.
    /// </summary>
    public static object AdjustParameterValue
    (
      int section,
      int parNo,
      object v,
      int from,
      int to,
      IDeviceSWInfo device
    ) 
    {
      // Devices with any other UserIfcID.Value need no translation, so v passes straight through.
      // device is dereferenced here, so a null device throws.
      if (device.UserIfcID.Value != 1)
        return v;

      if (VersionUtil.IsVersion(from, 0, 500))
      {
        // This test comes before the 900–1000 test, so targets of 1000 and above take the 4X
        // helper. That helper follows the 48 → 47 → 46 chain and returns v.
        if (VersionUtil.IsVersion(to, 1000, int.MaxValue))
          return AdjustParameterValue4X(section, parNo, v, from, to, device);
        if (VersionUtil.IsVersion(to, 900, 1000))
          return AdjustParameterValue49(section, parNo, v, from, to, device);
        if (VersionUtil.IsVersion(to, 800,  900))
          return AdjustParameterValue48(section, parNo, v, from, to, device);
        if (VersionUtil.IsVersion(to, 700,  800))
          return AdjustParameterValue47(section, parNo, v, from, to, device);
        if (VersionUtil.IsVersion(to, 600,  700))
          return AdjustParameterValue46(section, parNo, v, from, to, device);
        // This is the only branch on this path that alters a value: AdjustParameterValue45
        // converts section 2000 parameters 53 to 55.
        if (VersionUtil.IsVersion(to, 500,  600))
          return AdjustParameterValue45(section, parNo, v, from, to, device);
        return v;
      }
      if (VersionUtil.IsVersion(from, 500, 600))
      {
        // From the 500 range, every target from 900 upward shares one helper. Its chain 59 → 58 →
        // 57 → 56 ends by returning v unchanged.
        if (VersionUtil.IsVersion(to, 900, int.MaxValue))
          return AdjustParameterValue59(section, parNo, v, from, to, device);
        if (VersionUtil.IsVersion(to, 800, 900))
          return AdjustParameterValue58(section, parNo, v, from, to, device);
        if (VersionUtil.IsVersion(to, 700, 800))
          return AdjustParameterValue57(section, parNo, v, from, to, device);
        if (VersionUtil.IsVersion(to, 600, 700))
          return AdjustParameterValue56(section, parNo, v, from, to, device);
        // A downgrade below 500 goes to AdjustParameterValue54. It converts section 3010
        // parameters 3 to 5, which are the parameters that AdjustParCallParameter45 produces from
        // section 2000 parameters 53 to 55.
        if (VersionUtil.IsVersion(to, 0, 500))
          return AdjustParameterValue54(section, parNo, v, from, to, device);
        return v;
      }
      if (VersionUtil.IsVersion(from, 600, 900))
      {
        // The 1000-and-up test runs first, so the following 900-to-int.MaxValue branch receives
        // only targets that this test rejected.
        if (VersionUtil.IsVersion(to, 1000, int.MaxValue))
          return AdjustParameterValue4X(section, parNo, v, from, to, device);
        if (VersionUtil.IsVersion(to, 900, int.MaxValue))
          return AdjustParameterValue69(section, parNo, v, from, to, device);
        if (VersionUtil.IsVersion(to, 800, 900))
          return AdjustParameterValue68(section, parNo, v, from, to, device);
        if (VersionUtil.IsVersion(to, 700, 800))
          return AdjustParameterValue67(section, parNo, v, from, to, device);
        if (VersionUtil.IsVersion(to, 500, 600))
          return AdjustParameterValue65(section, parNo, v, from, to, device);
        if (VersionUtil.IsVersion(to, 0, 500))
          return AdjustParameterValue64(section, parNo, v, from, to, device);
        return v;
      }
      // Any source that matches none of the three ranges above is not translated.
      return v;  
    }

    /// <summary>
    /// Calls to remote addresses using dim values do not work. We only have name dimensions accessible. 
    /// So, remove the offset (i.e. dim) from the val to call.
    /// </summary>
    public static byte AdjustParCallDimension(int section, int parNo, byte dim, IDeviceSWInfo device)
    {
      // Only devices with UserIfcID.Value 1 have the dimension cleared; all others keep dim.
      if (device.UserIfcID.Value != 1)
        return dim;

      // Versions inside the 500–1000 range keep dim. Only versions outside it, below or above,
      // have it cleared for the sections listed next.
      if (VersionUtil.IsVersion(VersionUtil.VersionMM(device), 500, 1000)) 
        return dim;

      // slot
      if ((section == 2003) || (section == 2028) || (section == 3043))
        dim = 0;
      else if (section == 5000)
        dim = 0;

      // Every other section returns dim as given. For example, section 2004 with dim 3 on a
      // version outside 500–1000 still returns 3.
      return dim;
    }


    /// <summary>
    /// Rewrites section, parNo and the two indexes in place for a call from version from to device
    /// to, and returns whether the rewritten call may be sent. Callers must read the ref values
    /// afterwards. Several paths change section or parNo even when they return false.
    /// </summary>
    public static bool AdjustParCallParameter
    (
      ref int section,
      ref int parNo,
      ref ushort index0,
      ref ushort index1,
      int from,
      IDeviceSWInfo to
    )
    {
      // Devices whose UserIfcID.Value is not 1 reject every call, and no ref argument is touched.
      if (to.UserIfcID.Value != 1)
        return false;

      // Computed once here and reused for every range test below.
      int toVersion = VersionUtil.VersionMM(to);
      if (VersionUtil.IsVersion(from, 0, 500))
      {
        // Source and target are in the same low range, so there is nothing to translate and the
        // call is accepted as is.
        if (VersionUtil.IsVersion(toVersion, 0, 500))
          return true;
        if (VersionUtil.IsVersion(toVersion, 500, 600))
          return AdjustParCallParameter45(ref section, ref parNo, ref index0, ref index1, to);
        if (VersionUtil.IsVersion(toVersion, 600, 700))
          return AdjustParCallParameter46(ref section, ref parNo, ref index0, ref index1, to);
        if (VersionUtil.IsVersion(toVersion, 700, 800))
          return AdjustParCallParameter47(ref section, ref parNo, ref index0, ref index1, to);
        if (VersionUtil.IsVersion(toVersion, 800, 900))
          return AdjustParCallParameter48(ref section, ref parNo, ref index0, ref index1, to);
        // Every target not matched by the earlier tests uses AdjustParCallParameter4X. It combines
        // the 48 rewrite with the AdjustParCallParameterToX renumbering.
        if (VersionUtil.IsVersion(toVersion, 900, 1000))
          return AdjustParCallParameter49(ref section, ref parNo, ref index0, ref index1, to);
        else
          return AdjustParCallParameter4X(ref section, ref parNo, ref index0, ref index1, to);
      }
      else if (VersionUtil.IsVersion(from, 500, 600))
      {
        // A move from the 500 range down to below 500 is always refused.
        if (VersionUtil.IsVersion(toVersion, 0, 500))
          return false;
        if (VersionUtil.IsVersion(toVersion, 500, 600))
          return true;
        // In this overload the four-argument 56, 57, 58, 59 and 5X helpers all return false
        // without changing anything. Their result is returned directly, so every upward move from
        // the 500 range is refused here.
        if (VersionUtil.IsVersion(toVersion, 600, 700))
          return AdjustParCallParameter56(ref section, ref parNo, ref index0, ref index1, to);
        if (VersionUtil.IsVersion(toVersion, 700, 800))
          return AdjustParCallParameter57(ref section, ref parNo, ref index0, ref index1, to);
        if (VersionUtil.IsVersion(toVersion, 800, 900))
          return AdjustParCallParameter58(ref section, ref parNo, ref index0, ref index1, to);
        if (VersionUtil.IsVersion(toVersion, 900, 1000))
          return AdjustParCallParameter59(ref section, ref parNo, ref index0, ref index1, to);
        else
          return AdjustParCallParameter5X(ref section, ref parNo, ref index0, ref index1, to);
      }
      else if (VersionUtil.IsVersion(from, 600, int.MaxValue))
      {
        // For sources from 600 up, only targets of 1000 and above are renumbered. Every other
        // target drops through to the final check with the values unchanged.
        if (VersionUtil.IsVersion(toVersion, 1000, int.MaxValue))
          return AdjustParCallParameterToX(ref section, ref parNo, ref index0, ref index1, to);
      }
      // Reached by sources of 600 and up whose target is below 1000, and by any source that
      // matched none of the ranges. Targets from 600 up are judged by the CheckCallParameter
      // whitelist; anything lower is refused.
      return VersionUtil.IsVersion(toVersion, 600, int.MaxValue) ? CheckCallParameter(section, parNo, index0, index1, to) : false;
    }

    /// <summary>
    /// Uses the same dispatch as the four-index overload, except that VersionMM(to) is evaluated
    /// again for each test. Every version helper it calls forwards to a four-argument helper, so
    /// mType and dType are passed along but never read or changed.
    /// </summary>
    public static bool AdjustParCallParameter
    (
      ref int section,
      ref int parNo,
      ref MessageType mType,
      ref DataTypes dType,
      ref ushort index0,
      ref ushort index1,
      int from,
      IDeviceSWInfo to
    )
    {
      if (to.UserIfcID.Value != 1)
        return false;

      if (VersionUtil.IsVersion(from, 0, 500))
      {
        if (VersionUtil.IsVersion(VersionUtil.VersionMM(to), 0, 500))
          return true;
        if (VersionUtil.IsVersion(VersionUtil.VersionMM(to), 500, 600))
          return AdjustParCallParameter45(ref section, ref parNo, ref mType, ref dType, ref index0, ref index1, to);
        if (VersionUtil.IsVersion(VersionUtil.VersionMM(to), 600, 700))
          return AdjustParCallParameter46(ref section, ref parNo, ref mType, ref dType, ref index0, ref index1, to);
        if (VersionUtil.IsVersion(VersionUtil.VersionMM(to), 700, 800))
          return AdjustParCallParameter47(ref section, ref parNo, ref mType, ref dType, ref index0, ref index1, to);
        if (VersionUtil.IsVersion(VersionUtil.VersionMM(to), 800, 900))
          return AdjustParCallParameter48(ref section, ref parNo, ref mType, ref dType, ref index0, ref index1, to);
        if (VersionUtil.IsVersion(VersionUtil.VersionMM(to), 900, 1000))
          return AdjustParCallParameter49(ref section, ref parNo, ref mType, ref dType, ref index0, ref index1, to);
        return AdjustParCallParameter4X(ref section, ref parNo, ref mType, ref dType, ref index0, ref index1, to);
      }
      else if (VersionUtil.IsVersion(from, 500, 600))
      {
        if (VersionUtil.IsVersion(VersionUtil.VersionMM(to), 0, 500))
          return false;
        if (VersionUtil.IsVersion(VersionUtil.VersionMM(to), 500, 600))
          return true;
        if (VersionUtil.IsVersion(VersionUtil.VersionMM(to), 600, 700))
          return AdjustParCallParameter56(ref section, ref parNo, ref mType, ref dType, ref index0, ref index1, to);
        if (VersionUtil.IsVersion(VersionUtil.VersionMM(to), 700, 800))
          return AdjustParCallParameter57(ref section, ref parNo, ref mType, ref dType, ref index0, ref index1, to);
        if (VersionUtil.IsVersion(VersionUtil.VersionMM(to), 800, 900))
          return AdjustParCallParameter58(ref section, ref parNo, ref mType, ref dType, ref index0, ref index1, to);
        if (VersionUtil.IsVersion(VersionUtil.VersionMM(to), 900, 1000))
          return AdjustParCallParameter59(ref section, ref parNo, ref mType, ref dType, ref index0, ref index1, to);
        // The six-argument AdjustParCallParameter5X forwards to AdjustParCallParameter48. So a
        // source in the 500 range with a target of 1000 and up can be rewritten and accepted here,
        // whereas the four-index overload refuses it.
        return AdjustParCallParameter5X(ref section, ref parNo, ref mType, ref dType, ref index0, ref index1, to);
      }
      else if (VersionUtil.IsVersion(from, 600, int.MaxValue))
      {
        if (VersionUtil.IsVersion(VersionUtil.VersionMM(to), 1000, int.MaxValue))
          return AdjustParCallParameterToX(ref section, ref parNo, ref mType, ref dType, ref index0, ref index1, to);
      }
      // This is the same final whitelist fallback; the message and data types are not passed on.
      return VersionUtil.IsVersion(VersionUtil.VersionMM(to), 600, int.MaxValue) ? CheckCallParameter(section, parNo, index0, index1, to) : false;
    }

    /// <summary>
    /// Ignores mType and dType and applies the same section, parNo and index whitelist as the
    /// four-argument overload.
    /// </summary>
    public static bool CheckCallParameter
    (
      int section,
      int parNo,
      MessageType mType,
      DataTypes dType,
      ushort index0,
      ushort index1,
      IDeviceSWInfo to
    )
    {
      return CheckCallParameter(section, parNo, index0, index1, to);
    }

    /// <summary>
    /// Chooses the whitelist for the target version by range. Exact minor versions such as 600,
    /// 601, 700, 704 and 800 to 806 get their own methods. Every version not matched below 1000
    /// uses CheckCallParameter1000.
    /// </summary>
    public static bool CheckCallParameter
    (
      int section,
      int parNo,
      ushort index0,
      ushort index1,
      IDeviceSWInfo to
    )
    {
      // Uses the same UserIfcID gate as the adjust methods, so other interfaces never pass.
      if (to.UserIfcID.Value != 1)
        return false;

      int toVersion = VersionUtil.VersionMM(to);
      // Below 500 the older fixed section list applies. From 500 to 600, CheckCallParameter5
      // accepts every call.
      if (VersionUtil.IsVersion(toVersion, 0, 500)) return CheckCallParameter4(section, parNo, index0, index1);
      if (VersionUtil.IsVersion(toVersion, 500, 600)) return CheckCallParameter5(section, parNo, index0, index1);
      if (VersionUtil.IsVersion(toVersion, 600, 601)) return CheckCallParameter600(section, parNo, index0, index1);
      if (VersionUtil.IsVersion(toVersion, 601, 602)) return CheckCallParameter601(section, parNo, index0, index1);
      if (VersionUtil.IsVersion(toVersion, 602, 700)) return CheckCallParameter602(section, parNo, index0, index1);
      if (VersionUtil.IsVersion(toVersion, 700, 701)) return CheckCallParameter700(section, parNo, index0, index1);
      if (VersionUtil.IsVersion(toVersion, 701, 704)) return CheckCallParameter701(section, parNo, index0, index1);
      if (VersionUtil.IsVersion(toVersion, 704, 705)) return CheckCallParameter704(section, parNo, index0, index1);
      if (VersionUtil.IsVersion(toVersion, 705, 800)) return CheckCallParameter705(section, parNo, index0, index1);
      if (VersionUtil.IsVersion(toVersion, 800, 801)) return CheckCallParameter800(section, parNo, index0, index1);
      if (VersionUtil.IsVersion(toVersion, 801, 802)) return CheckCallParameter801(section, parNo, index0, index1);
      if (VersionUtil.IsVersion(toVersion, 802, 803)) return CheckCallParameter802(section, parNo, index0, index1);
      if (VersionUtil.IsVersion(toVersion, 803, 804)) return CheckCallParameter803(section, parNo, index0, index1);
      if (VersionUtil.IsVersion(toVersion, 804, 805)) return CheckCallParameter804(section, parNo, index0, index1);
      if (VersionUtil.IsVersion(toVersion, 805, 806)) return CheckCallParameter805(section, parNo, index0, index1);
      if (VersionUtil.IsVersion(toVersion, 806, 807)) return CheckCallParameter806(section, parNo, index0, index1);
      // This range test runs after the 806–807 test, so only versions that failed that test reach
      // CheckCallParameter807.
      if (VersionUtil.IsVersion(toVersion, 806, 900)) return CheckCallParameter807(section, parNo, index0, index1);
      if (VersionUtil.IsVersion(toVersion, 900, 1000)) return CheckCallParameter900(section, parNo, index0, index1);
      // Everything left over, which includes targets of 1000 and above, uses the newest table.
      return CheckCallParameter1000(section, parNo, index0, index1);
    }

    /// <summary>
    /// The message and data types are passed by reference but neither is read or changed. The same
    /// holds for every six-argument wrapper below.
    /// </summary>
    private static bool AdjustParCallParameter45
    (
      ref int section,
      ref int parNo,
      ref MessageType mType,
      ref DataTypes dType,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      return AdjustParCallParameter45(ref section, ref parNo, ref index0, ref index1, to);
    }

    /// <summary>
    /// Translates a call for a 500–600 target from a source below 500. Sections in the long case
    /// group pass unchanged. Section 2000 is split by parameter. Section 1000, section 214, section
    /// 3010 and any unlisted section are refused.
    /// </summary>
    private static bool AdjustParCallParameter45
    (
      ref int section,
      ref int parNo,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      switch(section)
      {
        case 1000: return false;
        case  218: 
        case  301:
        case  302:
        case  303:
        case  304:
        case  305:
        case  306:
        case  307:
        case 2003: 
        case 3016:
        case 3017:
        case 3018:
        case 3019:
        case 3042:
        case 3043:
        case 3044:
        case 3045:
        case 5000:
        case 5002: return true; 
        case 2000: 
        // Section 2000 parameters either move to section 3010, 3016 or 3000, or are kept or
        // rejected by their number.
        switch(parNo)
        {
          case   50:
          case   51:
          case   52:
          case   53:
          case   54:
          // Parameters 50 to 55 become section 3010 parameters 0 to 5. For example, 53 becomes
          // 3010/3. AdjustParameterValue45 converts the values of 53 to 55.
          case   55: section = 3010; parNo -= 50; return true;
          case  100: section = 3016; parNo = 10; return true; // Beep
          // section and parNo are rewritten even though the call is refused, so the caller sees
          // 3016/7 together with a false result.
          case  104: section = 3016; parNo =  7; return false; // Beep delta
          case  101: section = 3016; parNo =  4; return true;  // Endless
          case  105: section = 3000; parNo =  2; return true; // Key
          case  220:
          case  230:
          case  231:
          case  232:
          case  233:
          // These parameters are rejected with section and parNo left as they came.
          case  234: return false;
          case  200: 
          case  201:
          case  210:
          case  211: return true; // FluidMode
          default: return false;
        }
        // Sections 214 and 3010 are rejected in the same way as any unlisted section.
        case 214:
        case 3010:
        default: return false;
      }
    }

    private static bool AdjustParCallParameter46
    (
      ref int section,
      ref int parNo,
      ref MessageType mType,
      ref DataTypes dType,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      return AdjustParCallParameter46(ref section, ref parNo, ref index0, ref index1, to);
    }

    /// <summary>
    /// Shared translation for sources below 500 moving to targets of 600 and up, reached directly
    /// or through the 47, 48, 49 and 4X helpers. Most listed sections move to a section in the
    /// 2000s, sometimes with a parNo offset. Section 2000 keeps its numbering but only some
    /// parameters pass. Section 2003 is only validated.
    /// </summary>
    private static bool AdjustParCallParameter46
    (
      ref int section,
      ref int parNo,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      switch (section)
      {
        case 1000:
          // section is set before parNo is examined. An unmapped parameter therefore returns false
          // with section already changed to 2020.
          section = 2020; 
          switch (parNo)
          {
            // For example, parameter 345 becomes 2020/10. For targets of 1000 and up,
            // AdjustParCallParameterToX then renumbers it to 2020/3.
            case 345: parNo = 10; return true;
            case 346: parNo =  2; return true;
            case 342: parNo =  3; return true;
            case 347: parNo =  8; return true;
        }
        return false;
        case 3044: section = 2008; return true;
        case   214:
        {
          // Only parameter 54 of section 214 is carried over, to 2004/127. Any other parameter
          // breaks out of the switch and ends in return false.
          if(54 == parNo) { section = 2004; parNo = 127; return true; }
          break;
        }                     
        // Offsets shift whole parameter blocks; for example, 307/2 becomes 2008/13.
        case   307: section = 2008; parNo += 11; return true;
        case   305: section = 2007; return true;
        case   304: section = 2009; return true;
        // For example, 303/5 becomes 2004/95. AdjustParCallParameter4X relies on this result being
        // accepted.
        case   303: section = 2004; parNo += 90; return true;
        case   306: section = 2008; parNo += 5;  return true;
        case   301: section = 2005; return true;
        case   302: section = 2006; return true;
        case  3019: section = 2001; return true;
        case  3018: section = 2002; return true;
        case  3017: section = 2000; parNo += 300; return true;
        // For example, 218/0 becomes 2004/54.
        case   218: section = 2004; parNo += 54; return true;
        case   2000:
        {
          // Listed parameters are accepted or refused one by one. Unlisted ones leave the switch
          // and hit return false.
          switch(parNo)
          {
            case    10: 
            case    11: 
            case    12: 
            case    50: 
            case    51: 
            case    52: 
            case    53: 
            case    54: 
            case    55: return true;
            case   100: return true;
            case   101: return true;
            case   102: return false;
            case   103: return false;
            case   104: return true;
            case   105: return false;
            case   106: return true;
            case   107: return true;
            case   200: 
            case   201: 
            case   202: 
            case   203: 
            case   204: 
            case   205: return true;
          }
          return false;
        }
        case 2003:
          // Slot calls are not renumbered, only validated against the 600 table. For example,
          // parNo 20 is refused there, while 23 with zero indexes passes.
          return CheckCallParameter600(section, parNo, index0, index1);
      }
      // Reached by unlisted sections and by section 214 with any parNo other than 54.
      return false;
    }

    private static bool AdjustParCallParameter56
    (
      ref int section,
      ref int parNo,
      ref MessageType mType,
      ref DataTypes dType,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      return AdjustParCallParameter56(ref section, ref parNo, ref index0, ref index1, to);
    }

    private static bool AdjustParCallParameter56
    (
      ref int section,
      ref int parNo,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      // The caller returns this result directly, so every call on this path is refused with all
      // ref values unchanged. The same applies to the 57, 58, 59 and four-argument 5X helpers.
      return false; // nothing changed @ >=600, check in specialized method
    }

    private static bool AdjustParCallParameter47
    (
      ref int section,
      ref int parNo,
      ref MessageType mType,
      ref DataTypes dType,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      return AdjustParCallParameter47(ref section, ref parNo, ref index0, ref index1, to);
    }

    private static bool AdjustParCallParameter47
    (
      ref int section,
      ref int parNo,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      // Shares the 46 translation unchanged.
      return AdjustParCallParameter46(ref section, ref parNo, ref index0, ref index1, to);
    }

    private static bool AdjustParCallParameter57
    (
      ref int section,
      ref int parNo,
      ref MessageType mType,
      ref DataTypes dType,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      return AdjustParCallParameter57(ref section, ref parNo, ref index0, ref index1, to);
    }

    private static bool AdjustParCallParameter57
    (
      ref int section,
      ref int parNo,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      return false; // nothing changed @ >=600, check in specialized method
    }

    private static bool AdjustParCallParameter67
    (
      ref int section,
      ref int parNo,
      ref MessageType mType,
      ref DataTypes dType,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      return AdjustParCallParameter67(ref section, ref parNo, ref index0, ref index1, to);
    }

    private static bool AdjustParCallParameter67
    (
      ref int section,
      ref int parNo,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      // Accepts every call unchanged, as do the 68, 69, 78, 79 and 89 helpers.
      return true;
    }

    private static bool AdjustParCallParameter48
    (
      ref int section,
      ref int parNo,
      ref MessageType mType,
      ref DataTypes dType,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      return AdjustParCallParameter48(ref section, ref parNo, ref index0, ref index1, to);
    }

    private static bool AdjustParCallParameter48
    (
      ref int section,
      ref int parNo,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      // Section 2000 parameter 389 is accepted unchanged here, before the 46 translation, which
      // has no entry for it and would refuse it.
      if ((section == 2000) && (parNo == 389))
        return true; // Rswitch
    
      return AdjustParCallParameter47(ref section, ref parNo, ref index0, ref index1, to);
    }

    private static bool AdjustParCallParameter58
    (
      ref int section,
      ref int parNo,
      ref MessageType mType,
      ref DataTypes dType,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      return AdjustParCallParameter58(ref section, ref parNo, ref index0, ref index1, to);
    }

    private static bool AdjustParCallParameter58
    (
      ref int section,
      ref int parNo,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      return false; // nothing changed @ >=600, check in specialized method
    }

    private static bool AdjustParCallParameter68
    (
      ref int section,
      ref int parNo,
      ref MessageType mType,
      ref DataTypes dType,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      return AdjustParCallParameter68(ref section, ref parNo, ref index0, ref index1, to);
    }

    private static bool AdjustParCallParameter68
    (
      ref int section,
      ref int parNo,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      return true;
    }

    private static bool AdjustParCallParameter78
    (
      ref int section,
      ref int parNo,
      ref MessageType mType,
      ref DataTypes dType,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      return AdjustParCallParameter78(ref section, ref parNo, ref index0, ref index1, to);
    }

    private static bool AdjustParCallParameter78
    (
      ref int section,
      ref int parNo,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      return true;
    }

    private static bool AdjustParCallParameter49
    (
      ref int section,
      ref int parNo,
      ref MessageType mType,
      ref DataTypes dType,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      return AdjustParCallParameter49(ref section, ref parNo, ref index0, ref index1, to);
    }

    private static bool AdjustParCallParameter49
    (
      ref int section,
      ref int parNo,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      // Shares the 48 translation, including the 389 special case.
      return AdjustParCallParameter48(ref section, ref parNo, ref index0, ref index1, to);
    }

    private static bool AdjustParCallParameter59
    (
      ref int section,
      ref int parNo,
      ref MessageType mType,
      ref DataTypes dType,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      return AdjustParCallParameter59(ref section, ref parNo, ref index0, ref index1, to);
    }

    private static bool AdjustParCallParameter59
    (
      ref int section,
      ref int parNo,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      return false; // nothing changed @ >=600, check in specialized method
    }

    private static bool AdjustParCallParameter69
    (
      ref int section,
      ref int parNo,
      ref MessageType mType,
      ref DataTypes dType,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      return AdjustParCallParameter69(ref section, ref parNo, ref index0, ref index1, to);
    }

    private static bool AdjustParCallParameter69
    (
      ref int section,
      ref int parNo,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      return true;
    }

    private static bool AdjustParCallParameter79
    (
      ref int section,
      ref int parNo,
      ref MessageType mType,
      ref DataTypes dType,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      return AdjustParCallParameter79(ref section, ref parNo, ref index0, ref index1, to);
    }

    private static bool AdjustParCallParameter79
    (
      ref int section,
      ref int parNo,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      return true;
    }

    private static bool AdjustParCallParameter89
    (
      ref int section,
      ref int parNo,
      ref MessageType mType,
      ref DataTypes dType,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      return AdjustParCallParameter89(ref section, ref parNo, ref index0, ref index1, to);
    }

    private static bool AdjustParCallParameter89
    (
      ref int section,
      ref int parNo,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      return true;
    }

    private static bool AdjustParCallParameter4X
    (
      ref int section,
      ref int parNo,
      ref MessageType mType,
      ref DataTypes dType,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      return AdjustParCallParameter4X(ref section, ref parNo, ref index0, ref index1, to);
    }

    /// <summary>
    /// Used for sources below 500 whose target lies past the 900–1000 range. Sections 218, 303,
    /// 304, 1000 and 3017 are first rewritten by AdjustParCallParameter48.
    /// AdjustParCallParameterToX then renumbers the result for the newest layout.
    /// </summary>
    private static bool AdjustParCallParameter4X
    (
      ref int section,
      ref int parNo,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      // changed records whether the first rewrite accepted the call. The ref arguments already
      // hold its output when ToX runs.
      bool changed = false;
      switch (section)
      {
        case   218:
        case   303:
        case   304:
        case  1000:
        case  3017: changed = AdjustParCallParameter48(ref section, ref parNo, ref index0, ref index1, to); 
          break;   
      }
      // The short-circuit order matters. ToX runs first on the possibly rewritten values. If it
      // refuses, an accepted first rewrite still yields true; otherwise AdjustParCallParameter48
      // runs, and it sees unchanged values because ToX changes nothing when it returns false. For
      // example, 1000/345 becomes 2020/10 and then 2020/3, returning true. 303/5 becomes 2004/95,
      // which ToX refuses, but changed makes the result true.
      return AdjustParCallParameterToX(ref section, ref parNo, ref index0, ref index1, to) || changed || AdjustParCallParameter48(ref section, ref parNo, ref index0, ref index1, to);
    }

    private static bool AdjustParCallParameter5X
    (
      ref int section,
      ref int parNo,
      ref MessageType mType,
      ref DataTypes dType,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      // Unlike the four-argument 5X overload below, this forwards to AdjustParCallParameter48, so
      // calls on this path can be rewritten and accepted.
      return AdjustParCallParameter48(ref section, ref parNo, ref index0, ref index1, to);
    }

    private static bool AdjustParCallParameter5X
    (
      ref int section,
      ref int parNo,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      return false; // nothing changed @ >=600, check in specialized method
    }

    private static bool AdjustParCallParameterToX
    (
      ref int section,
      ref int parNo,
      ref MessageType mType,
      ref DataTypes dType,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      return AdjustParCallParameterToX(ref section, ref parNo, ref index0, ref index1, to);      
    }
    
    /// <summary>
    /// Renumbers sections 2020, 2021, 2000 and 2004 into the layout that CheckCallParameter1000
    /// checks, and returns true for every mapped parameter. Unmapped parameters of those sections
    /// are validated unchanged by CheckCallParameter1000, and so are sections 2009, 2022, 2025 and
    /// 2026. Any other section is refused.
    /// </summary>
    private static bool AdjustParCallParameterToX
    (
      ref int section,
      ref int parNo,
      ref ushort index0,
      ref ushort index1,
      IDeviceSWInfo to
    )
    {
      switch (section)
      {
       case 2020:
         // The assignment keeps the section and only parNo moves. For example, 10 becomes 3 and 23
         // becomes 16, packing the scattered numbers into 0–16, and CheckCallParameter1000 accepts
         // up to 17.
         section = 2020;
         switch (parNo)
         {
           case 2: parNo = 0; return true;
           case 3: parNo = 1; return true;
           case 8: parNo = 2; return true;
           case 10: parNo = 3; return true;
           case 11: parNo = 4; return true;
           case 12: parNo = 5; return true;
           case 13: parNo = 6; return true;
           case 14: parNo = 7; return true;
           case 15: parNo = 8; return true;
           case 16: parNo = 9; return true;
           case 17: parNo = 10; return true;
           case 18: parNo = 11; return true;
           case 19: parNo = 12; return true;
           case 20: parNo = 13; return true;
           case 21: parNo = 14; return true;
           case 22: parNo = 15; return true;
           case 23: parNo = 16; return true;
           // Parameters outside the map, such as 0, 1 and 4 to 7, keep their number and are judged
           // by the 1000 whitelist.
           default: return CheckCallParameter1000(section, parNo, index0, index1);
         }
       case 2021:
         switch (parNo)
         {
           // States 0 to 15 keep their numbers and are accepted, 16 is refused, and 17 moves to
           // 18.
           case  0: // STATE_OP_MIN
           case  1: // STATE_NORMAL
           case  2: // STATE_STANDBY
           case  3: // TML_STATE_HOLD
           case  4: // TML_STATE_INSP
           case  5: // TML_STATE_EXP
           case  6: // TML_STATE_CONTINUE_LUNG_COMP
           case  7: // STATE_PRESSED
           case  8: // STATE_SENTTORESET
           case  9: // STATE_SENTTOPREPARING
           case 10: // STATE_SENTTOPRERESET
           case 11:
           case 12: // STATE_SENTTONORMAL
           case 13: // STATE_SENTTOPRENORMAL
           case 14: // TML_STATE_INITVENTILATION
           case 15: // TML_STATE_NOVENTILATION
           return true;
           case 16: // TML_STATE_EMU
           return false;
           case 17: parNo=  18; return true;
           default: return CheckCallParameter1000(section, parNo, index0, index1);
         }
       case 2000:
         // Section 2000 parameters are either packed into 2000/0–27 or moved block by block into
         // sections 2004, 2028, 2029, 2030, 2031, 2032 and 2035.
         section = 2000;
         switch (parNo)
         {
           #region AdjustIP_IP
           case    10: parNo = 0; return true;
           case    11: parNo = 1; return true;
           case    12: parNo = 2; return true;
           case    13: parNo = 3; return true;
           case    56: parNo = 4; return true;
           case    57: parNo = 5; return true;
           case    58: parNo = 6; return true;
           case    59: parNo = 7; return true;
           case    60: parNo = 8; return true;
           case   100: parNo = 9; return true;
           case   101: parNo = 10; return true;
           // No source maps to target 11. This matches CheckCallParameter1000, which accepts
           // section 2000 parameters 0–10 and 12–29 but not 11.
           case   104: parNo = 12; return true;
           case   106: parNo = 13; return true;
           case   107: parNo = 14; return true;  
           case   323: parNo = 15; return true;
           case   338: parNo = 16; return true;
           case   339: parNo = 17; return true;
           case   340: parNo = 18; return true;
           case   341: parNo = 19; return true;
           case   342: parNo = 20; return true;
           case   210: parNo = 21; return true;
           case   386: parNo = 22; return true;
           case   387: parNo = 23; return true;
           case   388: parNo = 24; return true;
           case   389: parNo = 25; return true;
           case   390: parNo = 26; return true;
           case   391: parNo = 27; return true;
           #endregion
           // ==============================================================================
           #region AdjustIP_RMON
           case   300: parNo = 0; section = 2004; return true;
           // In the RMON block, 300 to 318 keep their offset from 300; for example, 305 becomes
           // 2004/5. Parameters 321 to 337 use the individual targets shown, which leaves targets
           // 19–22 and 27–28 unused.
           case   301: parNo = 1; section = 2004; return true;
           case   302: parNo = 2; section = 2004; return true;
           case   303: parNo = 3; section = 2004; return true;
           case   304: parNo = 4; section = 2004; return true;
           case   305: parNo = 5; section = 2004; return true;
           case   306: parNo = 6; section = 2004; return true;
           case   307: parNo = 7; section = 2004; return true;
           case   308: parNo = 8; section = 2004; return true;
           case   309: parNo = 9; section = 2004; return true;
           case   310: parNo = 10; section = 2004; return true;
           case   311: parNo = 11; section = 2004; return true;
           case   312: parNo = 12; section = 2004; return true;
           case   313: parNo = 13; section = 2004; return true;
           case   314: parNo = 14; section = 2004; return true;
           case   315: parNo = 15; section = 2004; return true;
           case   316: parNo = 16; section = 2004; return true;
           case   317: parNo = 17; section = 2004; return true;
           case   318: parNo = 18; section = 2004; return true;                                                                                                     
           case   321: parNo = 23; section = 2004; return true;
           case   322: parNo = 24; section = 2004; return true;
           case   324: parNo = 25; section = 2004; return true;
           case   325: parNo = 26; section = 2004; return true;
           case   326: parNo = 29; section = 2004; return true;
           case   327: parNo = 30; section = 2004; return true;
           case   328: parNo = 31; section = 2004; return true;
           case   329: parNo = 32; section = 2004; return true;
           case   330: parNo = 33; section = 2004; return true;
           case   331: parNo = 34; section = 2004; return true;
           case   332: parNo = 35; section = 2004; return true;
           case   333: parNo = 36; section = 2004; return true;
           case   334: parNo = 37; section = 2004; return true;
           case   335: parNo = 38; section = 2004; return true;
           case   336: parNo = 39; section = 2004; return true;
           case   337: parNo = 40; section = 2004; return true;           
           #endregion
           // ==============================================================================
           #region AdjustIP_SMU                                   
           case   343: parNo = 1; section = 2028; return true;
           // The SMU block maps 343 to 352 onto 2028/1–10; for example, 352 becomes 2028/10. That
           // stays inside the 0–10 range that CheckCallParameter1000 allows for 2028.
           case   344: parNo = 2; section = 2028; return true;
           case   345: parNo = 3; section = 2028; return true;
           case   346: parNo = 4; section = 2028; return true;
           case   347: parNo = 5; section = 2028; return true;
           case   348: parNo = 6; section = 2028; return true;
           case   349: parNo = 7; section = 2028; return true;
           case   350: parNo = 8; section = 2028; return true;
           case   351: parNo = 9; section = 2028; return true;
           case   352: parNo = 10; section = 2028; return true;                      
           #endregion
           // ==============================================================================
           #region AdjustIP_SAFT
           case   50: parNo = 0; section = 2029; return true;
           // The SAFT block maps 50 to 55 onto 2029/0–5.
           case   51: parNo = 1; section = 2029; return true;
           case   52: parNo = 2; section = 2029; return true;
           case   53: parNo = 3; section = 2029; return true;
           case   54: parNo = 4; section = 2029; return true;
           case   55: parNo = 5; section = 2029; return true;
           #endregion
           // ==============================================================================
           #region AdjustIP_SMD
           case   461: parNo = 0; section = 2030; return true;
           // Parameters 461 to 465 become 2030/0–4.
           case   462: parNo = 1; section = 2030; return true;
           case   463: parNo = 2; section = 2030; return true;
           case   464: parNo = 3; section = 2030; return true;
           case   465: parNo = 4; section = 2030; return true;
           #endregion
           // ==============================================================================
           #region AdjustIP_TDCU
           case   200: parNo = 0; section = 2031; return true;
           // Parameters 200 to 209 become 2031/0–9.
           case   201: parNo = 1; section = 2031; return true;
           case   202: parNo = 2; section = 2031; return true;
           case   203: parNo = 3; section = 2031; return true;
           case   204: parNo = 4; section = 2031; return true;
           case   205: parNo = 5; section = 2031; return true;
           case   206: parNo = 6; section = 2031; return true;
           case   207: parNo = 7; section = 2031; return true;
           case   208: parNo = 8; section = 2031; return true;
           case   209: parNo = 9; section = 2031; return true;
           #endregion
           // ==============================================================================
           #region AdjustIP_TML
           case   355: parNo = 1; section = 2032; return true;
           // Parameters 355 to 378 become 2032/1–24. Parameters 319 and 320 go to 2032/44–45, and
           // 380 to 384 go to 2035/0–4.
           case   356: parNo = 2; section = 2032; return true;
           case   357: parNo = 3; section = 2032; return true;
           case   358: parNo = 4; section = 2032; return true;
           case   359: parNo = 5; section = 2032; return true;
           case   360: parNo = 6; section = 2032; return true;
           case   361: parNo = 7; section = 2032; return true;
           case   362: parNo = 8; section = 2032; return true;
           case   363: parNo = 9; section = 2032; return true;
           case   364: parNo = 10; section = 2032; return true;
           case   365: parNo = 11; section = 2032; return true;
           case   366: parNo = 12; section = 2032; return true;
           case   367: parNo = 13; section = 2032; return true;
           case   368: parNo = 14; section = 2032; return true;
           case   369: parNo = 15; section = 2032; return true;
           case   370: parNo = 16; section = 2032; return true;
           case   371: parNo = 17; section = 2032; return true;
           case   372: parNo = 18; section = 2032; return true;
           case   373: parNo = 19; section = 2032; return true;
           case   374: parNo = 20; section = 2032; return true;
           case   375: parNo = 21; section = 2032; return true;
           case   376: parNo = 22; section = 2032; return true;
           case   377: parNo = 23; section = 2032; return true;
           case   378: parNo = 24; section = 2032; return true;
           case   319: parNo = 44; section = 2032; return true;
           case   320: parNo = 45; section = 2032; return true;
           case   380: parNo = 0; section = 2035; return true;
           case   381: parNo = 1; section = 2035; return true;
           case   382: parNo = 2; section = 2035; return true;
           case   383: parNo = 3; section = 2035; return true;
           case   384: parNo = 4; section = 2035; return true;                                                       
           #endregion
           // Unmapped section 2000 parameters, such as 102, keep their number and face the 1000
           // whitelist.
           default: return CheckCallParameter1000(section, parNo, index0, index1);                                            
         }
       case 2004:
         switch (parNo)
         {
           // Section 2004 parameters move into 2004, 2032, 2036, 2037, 2038 or 2043. For example,
           // 64 to 80 become 2032/26–42.
           case   63: parNo = 12; section = 2004; return true;
           case   62: parNo = 0; section = 2032; return true;
           case   64: parNo = 26; section = 2032; return true;           
           case   65: parNo = 27; section = 2032; return true;           
           case   66: parNo = 28; section = 2032; return true;           
           case   67: parNo = 29; section = 2032; return true;           
           case   68: parNo = 30; section = 2032; return true;           
           case   69: parNo = 31; section = 2032; return true;           
           case   70: parNo = 32; section = 2032; return true;           
           case   71: parNo = 33; section = 2032; return true;           
           case   72: parNo = 34; section = 2032; return true;           
           case   73: parNo = 35; section = 2032; return true;           
           case   74: parNo = 36; section = 2032; return true;           
           case   75: parNo = 37; section = 2032; return true;                      
           case   76: parNo = 38; section = 2032; return true;           
           case   77: parNo = 39; section = 2032; return true;           
           case   78: parNo = 40; section = 2032; return true;           
           case   79: parNo = 41; section = 2032; return true;           
           case   80: parNo = 42; section = 2032; return true;  
           case   21: parNo = 0; section = 2036; return true; // APRVsynchActive,
           case   22: parNo = 1; section = 2036; return true; // SpontCap,
           case   23: parNo = 2; section = 2036; return true; // SpecAutoFlow,
           case   24: parNo = 3; section = 2036; return true; // AutoPeak,
           case   25: parNo = 4; section = 2036; return true; // ElasPI,
           case   26: parNo = 5; section = 2036; return true; // VOLUMESUPPORT
           case   27: parNo = 6; section = 2036; return true; // VOLUMESUPPORTPLUS
           case   28: parNo = 7; section = 2036; return true; // PROPSUPPORT
           case   29: parNo = 8; section = 2036; return true; // FLOWBOOST  
           case   30: parNo = 9; section = 2036; return true; // INCREMENT        
           case   20: parNo = 10; section = 2036; return true;// TML_APP_DRIVERPRESSURE

           case  127: parNo = 0; section = 2037; return true; // TML_APP_BUZZERMUTECOUNT
           // The four parameters 131 to 134 all collapse onto 2038/1, so the original parNo cannot
           // be recovered from the result.
           case  131: parNo = 1; section = 2038; return true; // POWER_FAILURE_DETECTION
           case  132: parNo = 1; section = 2038; return true; // POWER_FR_DETECTION
           case  133: parNo = 1; section = 2038; return true; // POWER_PLUGGED_DETECTION
           case  134: parNo = 1; section = 2038; return true; // POWER_LOWBATTERY_DETECTION     
           case  090: parNo = 0; section = 2043; return true; // TML_APP_PrimaryAlarm_NR
           case  091: parNo = 1; section = 2043; return true; // TML_APP_SecHighAlarm_NR
           case  092: parNo = 2; section = 2043; return true; // TML_APP_SecMedAlarm_NR

           // Unmapped section 2004 parameters are checked as they are. CheckCallParameter1000
           // accepts 2004 parameters up to 40 with zero indexes before it tries its fallbacks.
           default: return CheckCallParameter1000(section, parNo, index0, index1);                      
         }
       case 2009:
         // Parameter 8 is accepted without any index check; every other parameter goes through the
         // whitelist.
         if(8 == parNo) return true; // 2009_008 (DSTATE_DATAIN_READY_NOBAT)
         return CheckCallParameter1000(section, parNo, index0, index1);
       case 2022: return CheckCallParameter1000(section, parNo, index0, index1);
       case 2025: return CheckCallParameter1000(section, parNo, index0, index1);
       case 2026: return CheckCallParameter1000(section, parNo, index0, index1);
       // Sections not listed, including 1000, are refused without any change.
       default: return false;
      }
    }   
   
    #region Adjust Value

    private static object AdjustParameterValue45
    (
      int section,
      int parNo,
      object v,
      int from,
      int to,
      IDeviceSWInfo device
    )
    {
      switch (section)
      {
        case 2000: // 1.0
          switch (parNo)
          {
            case  53:
            case  54:
            case  55: return Convert.ToSingle(BaseAngle.Deg2Rad(Convert.ToDouble(v)));
          }
          return v;
        case 3010:
        default: return v;
      }
    }

    /// <summary>
    /// The reverse of AdjustParameterValue45, used when a 500–600 source moves below 500. Section
    /// 3010 parameters 3 to 5 pass through BaseAngle.Rad2Deg and are returned as float.
    /// </summary>
    private static object AdjustParameterValue54
    (
      int section,
      int parNo,
      object v,
      int from,
      int to,
      IDeviceSWInfo device
    )
    {
      // Valve Offsets
      if (section == 3010)
      {
        switch (parNo)
        {
          case 3:
          case 4:
          case 5: return Convert.ToSingle(BaseAngle.Rad2Deg(Convert.ToDouble(v)));
        }
      }
      return v;
    }

    /// <summary>
    /// Returns v unchanged. The 57, 58 and 59 value chains all end here.
    /// </summary>
    private static object AdjustParameterValue56
    (
      int section,
      int parNo,
      object v,
      int from,
      int to,
      IDeviceSWInfo device
    )
    {
      return v;
    }

    private static object AdjustParameterValue65
    (
      int section,
      int parNo,
      object v,
      int from,
      int to,
      IDeviceSWInfo device
    )
    {
      return v;
    }

    private static object AdjustParameterValue46
    (
      int section,
      int parNo,
      object v,
      int from,
      int to,
      IDeviceSWInfo device
    )
    {
      // Returns v unchanged. The 47, 48, 49 and 4X value chains all end here.
      return v;
    }

    private static object AdjustParameterValue64
    (
      int section,
      int parNo,
      object v,
      int from,
      int to,
      IDeviceSWInfo device
    )
    {
      return v;
    }

    private static object AdjustParameterValue47
    (
      int section,
      int parNo,
      object v,
      int from,
      int to,
      IDeviceSWInfo device
    )
    {
      return AdjustParameterValue46(section, parNo, v, from, to, device);
    }

    private static object AdjustParameterValue57
    (
      int section,
      int parNo,
      object v,
      int from,
      int to,
      IDeviceSWInfo device
    )
    {
      return AdjustParameterValue56(section, parNo, v, from, to, device);
    }

    private static object AdjustParameterValue67
    (
      int section,
      int parNo,
      object v,
      int from,
      int to,
      IDeviceSWInfo device
    )
    {
      // Returns v unchanged. The 68 and 69 value chains end here.
      return v;
    }

    private static object AdjustParameterValue48
    (
      int section,
      int parNo,
      object v,
      int from,
      int to,
      IDeviceSWInfo device
    )
    {
      return AdjustParameterValue47(section, parNo, v, from, to, device);
    }

    private static object AdjustParameterValue58
    (
      int section,
      int parNo,
      object v,
      int from,
      int to,
      IDeviceSWInfo device
    )
    {
      return AdjustParameterValue57(section, parNo, v, from, to, device);
    }

    private static object AdjustParameterValue68
    (
      int section,
      int parNo,
      object v,
      int from,
      int to,
      IDeviceSWInfo device
    )
    {
      return AdjustParameterValue67(section, parNo, v, from, to, device);
    }

    private static object AdjustParameterValue78
    (
      int section,
      int parNo,
      object v,
      int from,
      int to,
      IDeviceSWInfo device
    ) 
    {
      // no changes applied
      return v;
    }       

    private static object AdjustParameterValue49
    (
      int section,
      int parNo,
      object v,
      int from,
      int to,
      IDeviceSWInfo device
    )
    {
      return AdjustParameterValue48(section, parNo, v, from, to, device);        
    }

    private static object AdjustParameterValue59
    (
      int section,
      int parNo,
      object v,
      int from,
      int to,
      IDeviceSWInfo device
    )
    {
      return AdjustParameterValue58(section, parNo, v, from, to, device);
    }

    private static object AdjustParameterValue69
    (
      int section,
      int parNo,
      object v,
      int from,
      int to,
      IDeviceSWInfo device
    )
    {
      return AdjustParameterValue68(section, parNo, v, from, to, device);      
    } 

    private static object AdjustParameterValue79
    (
      int section,
      int parNo,
      object v,
      int from,
      int to,
      IDeviceSWInfo device
    ) 
    {
      return AdjustParameterValue78(section, parNo, v, from, to, device);
    }

    private static object AdjustParameterValue89
    (
      int section,
      int parNo,
      object v,
      int from,
      int to,
      IDeviceSWInfo device
    )
    {
      // no changes applied
      return v;
    }

    /// <summary>
    /// For targets of 1000 and up, values follow the 48 chain, so no conversion is applied.
    /// </summary>
    private static object AdjustParameterValue4X
    (
      int section,
      int parNo,
      object v,
      int from,
      int to,
      IDeviceSWInfo device
    )
    {
      return AdjustParameterValue48(section, parNo, v, from, to, device);
    }
    #endregion

    #region check Parameter
    /// <summary>
    /// Checks, whether the given parameter can be applied to a device with a certain software version.
    /// </summary>
    internal static bool CheckCallParameter4(int section, int parNo, ushort index0, ushort index1)
    {
      // Negative parameter numbers are refused for every section.
      if (0 > parNo) return false;

      switch (section)
      {
        case 2003: 
          // Slot parameters 14 to 18 and 31 to 37 are refused. Every other non-negative slot
          // parameter passes, whatever the indexes.
          if (parNo >= 14 && parNo <= 18) return false;
          if (parNo >= 31 && parNo <= 37) return false;
          return true;
        // These sections pass for any non-negative parNo. The index arguments are never read in
        // this method.
        case  214:
        case  218:
        case  301:
        case  302:
        case  303:
        case  304:
        case  305:
        case  306:
        case  307:
        case 1000:
        case 2000:
        case 3016:
        case 3017:
        case 3018:
        case 3019:
        case 3042:
        case 3043:
        case 3044:
        case 3045:
        case 5000:
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// Has a single key, 2020, and is read with the indexer only inside case 2020, so the lookup
    /// cannot miss. CheckCallParameter600 accepts exactly these parameters, and
    /// CheckCallParameter700 adds 15 to 22.
    /// </summary>
    private static Dictionary<int, int[]> v6_allowed = new Dictionary<int, int[]> 
    {
	    { 2020, new int[] { 2, 3, 8, 10, 11, 12, 13, 14 } }
    };

    /// <summary>
    /// Accepts every section, parameter and index combination.
    /// </summary>
    private static bool CheckCallParameter5(int section, int parNo, ushort index0, ushort index1)
    {
      // "safe for all".
      return true;
    }

    /// <summary>
    /// The base whitelist that every later level falls back to. ret starts false and is set only
    /// for listed ranges, so unlisted sections, including 2010 to 2019, are refused.
    /// </summary>
    private static bool CheckCallParameter600
    (
      int section,
      int parNo,
      ushort index0,
      ushort index1
    )
    {
      bool ret = false;
      if (0 > parNo) return ret;

      switch (section)
      {
        #region Slot
        case 2003:  
          // Slot calls need both indexes zero. Outside the excluded ranges, parameters up to 37
          // pass. For example, 20 is refused, 23 passes and 38 is refused.
          if (0 != index0 || 0 != index1) return false;
          if (parNo >  9 && parNo < 14) break; // digitals
          if (parNo > 18 && parNo < 23) break; // analogs
          if (parNo > 25 && parNo < 30) break; // programSlots
          if (parNo <= 37) ret = true; // special slot params.
          break;
        #endregion
        case 2000: 
          // Parameters 0–9, 13–49, 56–99, 102, 105, 108–199 and 206–299 are refused, and the rest
          // up to 337 pass. For example, 11 and 106 pass, but 150 and 338 do not.
          if (0 != index0 || 0 != index1) return false;
          if (parNo < 10) break;
          if (parNo > 12 && parNo < 50) break; // int8
          if (parNo > 55 && parNo < 100) break; // short16
          if (parNo == 102 || parNo == 105) break; // int32
          if (parNo > 107 && parNo < 200) break; // UInt32 (Emergency/Connected)
          if (parNo > 205 && parNo < 300) break; // UInt32 (Fluid: Empty/Blocked)
          if (parNo <= 337) ret = true; // UInt32 (Alarm: Alarming/Occurred)          
          break;
        #region Handshake Mode
        case 3042:
          ret = true; break;
        #endregion
        case 2001:
        {
          // index0 must be below 128; index1 is not checked for this section.
          ret = (0 <= parNo && parNo <= 1) && (index0 < 128);
          break;
        }
        #region RMON
        case 2004:
        {
          // The refused RMON ranges are 2–19, 31–39, 46–59, 81–89 and 93–119. Other values up to
          // 127 pass, whatever the indexes; for example, 95 is refused and 43 passes.
          if (parNo >  1 && parNo <  20) break;
          if (parNo > 30 && parNo <  40) break;
          if (parNo > 45 && parNo <  60) break;
          if (parNo > 80 && parNo <  90) break;
          if (parNo > 92 && parNo < 120) break;
          if (parNo <= 127) ret = true;
          break;
        }
        #endregion
        #region DUMMY
        case 2005:
        {
          // Both index bounds must hold together with the parameter range.
          ret = (0 <= parNo && parNo <= 1) && (index0 < 22) && (index1 < 6);
          break;
        }
        #endregion
        #region DUMMY
        case 2006:
        {
          ret = (0 <= parNo && parNo <= 6) && (index0 < 22);
          break;
        }
        #endregion
        #region DUMMY
        case 2007:
        {
          ret = (0 <= parNo && parNo <= 1) && (index0 < 16) && (index1 < 8);
          break;
        }
        #endregion
        #region SSU2 (Identical!)
        case 2009:
        {
          ret = (0 <= parNo && parNo <= 9) && (index0 < 16);
          break;
        }
        #endregion
        #region BIU2
        case 2002:
        {
          ret = (0 <= parNo && parNo <= 20) && (index0 < 32);
          break;
        }
        #endregion
        #region CPU2
        case 2008:
        {
          // Indexes are ignored for this section.
          ret = parNo >= 0 && parNo <= 15; 
          break;
        }
        #endregion
        case 2020:
          // Membership in v6_allowed decides; for example, 10 passes and 9 does not.
          ret = v6_allowed[section].Contains(parNo);
          break;
        #region LifePhaseUnit
        case 2021:
          // The upper bound of 11 is raised to 15 by CheckCallParameter601 and to 16 by
          // CheckCallParameter602.
          ret = parNo >= 0 && parNo <= 11;  
          break;
        #endregion
        #region VentilationUnit
        // These cases leave ret false. The sections are therefore refused at 600 and at every
        // level that reaches here without its own entry for them.
        case 2010:
        {
          //Nothing changed for 2.0 - 4.3;
          break;
        }
        #endregion
        #region OperationalHoursUnit
        case 2011:
        {
          //Nothing changed for 2.0 - 4.3;
          break;
        }
        #endregion
        #region AlarmUnit
        case 2012:
        {
          //Nothing changed for 2.0 - 4.3;
          break;
        }
        #endregion
        #region SQI1
        case 2013:
        {
          //Nothing changed for 2.0 - 4.3;
          break;
        }
        #endregion
        #region PatientUnit
        case 2014:
        {
          //Nothing changed for 2.0 - 4.3;
          break;
        }
        #endregion
        #region SwitchUnit
        case 2015:
        {
          //Nothing changed for 2.0 - 4.3;
          break;
        }
        #endregion
        #region SAU2
        case 2016:
        {
          //Nothing changed for 2.0 - 4.3;
          break;
        }
        #endregion
        #region RSU2
        case 2017:
        {
          //Nothing changed for 2.0 - 4.3;
          break;
        }
        #endregion
        #region HwPT
        case 2018:
        {
          //Nothing changed for 2.0 - 4.3;
          break;
        }
        #endregion
        #region SwKeyUnit
        case 2019:
        {
          //Nothing changed for 2.0 - 4.3;
          break;
        }
        #endregion

      }
      return ret;
    }

    /// <summary>
    /// Only widens section 2021. Every other section follows the 600 rule.
    /// </summary>
    private static bool CheckCallParameter601
    (
      int section,
      int parNo,
      ushort index0,
      ushort index1
    )
    {
      bool ret = false;
      switch (section)
      {
        case 2021: // TML_LF_STATE
          ret = (0 <= parNo && parNo <= 15); break;
        default:
          ret = CheckCallParameter600(section, parNo, index0, index1); break;
      }

      return ret;
    }

    /// <summary>
    /// Allows section 2021 up to 16. Later levels fall back here rather than to 601.
    /// </summary>
    private static bool CheckCallParameter602
    (
      int section,
      int parNo,
      ushort index0,
      ushort index1
    )
    {
      bool ret = false;
      switch (section)
      {
        case 2021: // TML_LF_STATE
          ret = (0 <= parNo && parNo <= 16); break;
        default:
          ret = CheckCallParameter600(section, parNo, index0, index1); break;
      }

      return ret;
    }
    /// <summary>
    /// The first level that knows sections 2022 and 2023. Other sections defer to
    /// CheckCallParameter602.
    /// </summary>
    private static bool CheckCallParameter700
    (
      int section,
      int parNo,
      ushort index0,
      ushort index1
    )
    {
      bool ret = false;
      switch (section)
      {
        // && binds tighter than ||, so the 15–22 range and the v6_allowed lookup are alternatives.
        case 2020: ret = parNo > 14 && parNo <= 22 || v6_allowed[section].Contains(parNo); break;
        #region TecNetBreath_Info (InfoBreathSensor)
        case 2022:
        {
          ret = 0 <= parNo && parNo <= 1 && index0 < 8;
          break;
        }
        #endregion
        #region InfoLowFlow
        case 2023:
        {
          ret = 0 <= parNo && parNo <= 1;
          break;
        }
        #endregion
        #region Slot
        case 2003:  
          // Parameters 35 to 37 pass for any index here, whereas CheckCallParameter600 demands
          // zero indexes for slot calls.
          if (35 <= parNo && parNo <= 37) ret = true;
          else ret = CheckCallParameter602(section, parNo, index0, index1);
          break;
        #endregion
        #region Parameter
        case 2000: 
        {
          // Adds 13, 56 to 60 and 353, and opens 338 to 378. Other parameters use the 602 rule.
          // Parameter 13 was refused at 600.
          if  (parNo == 13 || (56 <= parNo && parNo <= 60) || parNo == 353) ret = true;                              // int8
          else ret = ((337 < parNo && parNo <= 378) || CheckCallParameter602(section, parNo, index0, index1));  // UInt32 (Alarm: Alarming/Occurred)
          break;
        }
        #endregion
        default: ret = CheckCallParameter602(section, parNo, index0, index1); break;
      }
      return ret;
    }

    private static bool CheckCallParameter701
    (
      int section,
      int parNo,
      ushort index0,
      ushort index1
    )
    {
      // Adds section 2000 parameter 385 on top of the 700 rules.
      if (section == 2000 && parNo == 385) return true;
      return CheckCallParameter700(section, parNo, index0, index1);
    }

    private static bool CheckCallParameter704
    (
      int section,
      int parNo,
      ushort index0,
      ushort index1
    )
    {
      // Each case here only adds entries. A false ret still falls back to 701, so this level never
      // refuses a call that 701 accepts.
      bool ret = false;
      switch (section)
      {
        case 2020:
          ret = (parNo == 23); break;
        case 2004:
          ret = (128 <= parNo && parNo <= 134); break;
        #region Filter
        case 2025:
          // Section 2025 first appears at this level, which matches AdjustVersionFeatureLevel
          // returning 704 for it.
          ret = (parNo <= 6 && index0 < 3);
          break;
        #endregion
        default:  break;
      }
      return ret || CheckCallParameter701(section, parNo, index0, index1);
    }

    private static bool CheckCallParameter705
    (
      int section,
      int parNo,
      ushort index0,
      ushort index1
    )
    {
      bool ret = false;
      switch (section)
      {
        case 2000:
          ret = (387 <= parNo && parNo <= 388); break;

        default: break;
      }
      // Adds section 2000 parameters 387 and 388, then falls back to 704.
      return ret || CheckCallParameter704(section, parNo, index0, index1);
    }

    /// <summary>
    /// Besides adding parameters, this level refuses two that earlier levels allowed: the early
    /// returns for 2000/107 and 2004/43 skip the fallback. Otherwise it falls back to
    /// CheckCallParameter704.
    /// </summary>
    private static bool CheckCallParameter800
    (
      int section,
      int parNo,
      ushort index0,
      ushort index1
    )
    {
      bool ret = false;
      switch (section)
      {
        case 2024:
          ret = ((index0 < 8) && (index1 == 0) && (0 <= parNo && parNo <= 1)); break;
        #region Parameter
        case 2000: 
        {
          switch(parNo)
          {
            // Refused here and therefore also at 801 to 805. CheckCallParameter806 accepts it
            // again before this code is reached.
            case 107:
              return false;
            case 206:
            case 207:
            case 380:
            case 381:
            case 382:
            case 383:
            case 384:
            case 386:
            case 389:
              ret = true;
              break;
          }
          break;
        }
        #endregion
        case 2004:
        {
          if (43 == parNo) return false;
          if (135 == parNo) ret = true;
          break;
        }
        #region Filter
        case 2025:
        {
          if ((7 == parNo || 8 == parNo) && index0 < 3)
            ret = true;
          break;
        }
        #endregion
        case 2003:
        {
          if (parNo >= 38 && parNo <= 50) ret = true;
          break;
        }
        #region ErrorLog
        // The ErrorLog sections add nothing here and fall through to the 704 rules.
        case 2001:
        case 2002:
          break;
        #endregion
      }
      return ret || CheckCallParameter704(section, parNo, index0, index1);
    }

    private static bool CheckCallParameter801
    (
      int section,
      int parNo,
      ushort index0,
      ushort index1
    )
    {
      // From this level on, several cases return false early on non-zero indexes. For that
      // section, this also skips the whole fallback chain.
      bool ret = false;
      switch (section)
      {
        #region Parameter
        case 2000:
        {
          if (index0 > 0 || index1 > 0) return false;

          if (390 == parNo || 208 == parNo) ret = true;  
          break;
        }
        #endregion
        case 2025:
        {
          // Allows index0 up to 3, while the 704 and 800 entries for this section need index0
          // below 3.
          if (index0 > 3 || index1 > 0) return false;

          if (9 == parNo) ret = true;  
          break;
        }
        case 2026:
        {
          if (index0 > 3 || index1 > 0) return false;

          // Section 2026 is introduced here, with parameters up to 2.
          if (2 >= parNo) ret = true;
          break;
        }
      }

      return ret || CheckCallParameter800(section, parNo, index0, index1);
    }

    private static bool CheckCallParameter802
    (
      int section,
      int parNo,
      ushort index0,
      ushort index1
    )
    {
      bool ret = false;
      switch (section)
      {
        #region Parameter
        case 2000:
        {
          if (index0 > 0 || index1 > 0)
            return false;

          // Adds parameters 209 and 391 when both indexes are zero.
          if (209 == parNo || 391 == parNo) ret = true; break; 
        }
        #endregion
        case 2004:
        {
          if (index0 > 0 || index1 > 0)
            return false;

          // Adds RMON parameters 140 to 146.
          if (140 <= parNo && parNo <= 146) ret = true; break;
        }

        default: break;
      }

      return ret || CheckCallParameter801(section, parNo, index0, index1);
    }

    private static bool CheckCallParameter803
    (
      int section,
      int parNo,
      ushort index0,
      ushort index1
    )
    {
      // Makes no changes at this level and defers to 802; CheckCallParameter804 in turn defers
      // here.
      return CheckCallParameter802(section, parNo, index0, index1);
    }

    private static bool CheckCallParameter804
    (
      int section,
      int parNo,
      ushort index0,
      ushort index1
    )
    {
      return CheckCallParameter803(section, parNo, index0, index1);
    }

    private static bool CheckCallParameter805
    (
      int section,
      int parNo,
      ushort index0,
      ushort index1
    )
    {
      bool ret = false;
      // Section 6000 appears here, with parameters 0 to 2 and zero indexes.
      if (section == 6000)
      {
        if (index0 > 0 || index1 > 0) return false;

        if (0 <= parNo && parNo <= 2) ret = true; // no_device / no_treatment / no_state_machine
      }
      return ret || CheckCallParameter804(section, parNo, index0, index1);
    }

    private static bool CheckCallParameter806
    (
      int section,
      int parNo,
      ushort index0,
      ushort index1
    )
    {
      bool ret = false;
      switch (section)
      {
        #region TecNetAlarm
        case 2003:  
        {
          // Adds slot parameters 19 and 60 to 63. A non-zero index refuses any slot call here
          // without trying the fallback.
          if (index0 > 0 || index1 > 0) return false;

          if (19 == parNo) ret = true;
          if (60 <= parNo && parNo <= 63) ret = true;
          break; 
        }
        #endregion
        #region TecNetLogan_waveform
        case 2020:
        {
          // Adds section 2020 parameter 36.
          if (index0 > 0 || index1 > 0) return false;

          //Next Waveform (alarm)
          if (36 == parNo) ret = true; 
          break;
        }
        #endregion
        case 2000:
        {
          if (index0 > 0 || index1 > 0) return false;

          // Accepts 107 again, which CheckCallParameter800 refuses. Also adds 461 to 465, the
          // source range that AdjustParCallParameterToX moves to section 2030.
          if (107 == parNo) ret = true;
          if (461 <= parNo && parNo <= 465) ret = true;
          break;
        }
        #region RMON
        case 2004:
          if (index0 > 0 || index1 > 0) return false;

          if (150 <= parNo && parNo <= 154) ret = true;
          break;

        #endregion
        // No additions for these sections; they fall through to 805.
        case 2001:
        case 2002:
          break;
        default: break;
      }

      return ret || CheckCallParameter805(section, parNo, index0, index1);
    }

    private static bool CheckCallParameter807
    (
      int section,
      int parNo,
      ushort index0,
      ushort index1
    )
    {
      // Gives the same answers as 806.
      return CheckCallParameter806(section, parNo, index0, index1);
    }

    private static bool CheckCallParameter900
    (
      int section,
      int parNo,
      ushort index0,
      ushort index1
    )
    {
      // Falls back to CheckCallParameter805, not 806, so the entries that 806 adds are not part of
      // this level.
      bool ret = false;
      switch (section)
      {
        case 2000:  
        {
          if (index0 > 0 || index1 > 0) return false;

          //cmd_WY150_SMALL  (0x0162)
          if (0x0162 == parNo) ret = true;
          if (0x01D2 <= parNo && parNo <= 0x01FC) ret = true;
          break; 
        }
        case 3018:
        {
          // index0 may go up to 32 here, but index1 must be zero.
          if (index0 > 32 || index1 > 0) return false;

          if (21 == parNo || 22 == parNo) ret = true;
          break;
        }
        case 2021:
        {
          if (index0 > 0 || index1 > 0) return false;

          if (17 == parNo) ret = true;
          break; 
        }
        case 2025:
        {
          if (index0 > 3 || index1 > 0) return false;

          if (10 == parNo) ret = true;
          break; 
        }
      }

      return ret || CheckCallParameter805(section, parNo, index0, index1);      
    }

    /// <summary>
    /// The newest whitelist, used for targets of 1000 and up and as the check inside
    /// AdjustParCallParameterToX. Most sections demand zero indexes and an upper parNo bound. On a
    /// miss it falls back to CheckCallParameter807, and from there to every older level.
    /// </summary>
    private static bool CheckCallParameter1000
    (
      int section,
      int parNo,
      ushort index0,
      ushort index1
    )
    {
      bool ret = false;
      switch (section)
      {
        #region cmd_TML_VENTILATION
        case 2020:
        {
          if (0 != index0 || 0 != index1) { return false; }

          if (parNo <= 17) ret = true;
          break;
        }
        #endregion
        #region cmd_TML_INTERFACEPARA
        case 2000:
        {
          if (0 != index0 || 0 != index1) { return false; }

          // Accepts 0–10 and 12–29, the range that the ToX mapping produces for section 2000.
          if (parNo <= 10) ret = true;
          if (12 <= parNo && parNo <= 29) ret = true;
          break;
        }
        #endregion
        #region cmd_TML_GRAPHDATAFRAMEOUT
        case 2001:
        {
          // Both indexes are bounded: index0 below 128 and index1 below 8.
          ret = (0 <= parNo && parNo <= 1) && (index0 < 128) && (index1 < 8);
          break;
        }
        #endregion
        #region cmd_TML_ERROR
        case 2002:
        {
          // index0 may reach 128 here, because the test is 128 < index0. index1 must be zero.
          if (128 < index0 || 0 != index1) { return false; }

          if (parNo <= 24) ret = true;
          break;
        }
        #endregion
        #region cmd_TML_INFO
        case 2004:
        {
          if (0 != index0 || 0 != index1) { return false; }

          if (parNo <= 40) ret = true;
          break;
        }
        #endregion
        #region cmd_TML_POWERFAIL_CONTROL
        case 2009:
        {
          // This case never sets ret. It only refuses bad indexes and parameter 9, and leaves
          // acceptance to the older levels.
          if (16 < index0 || 0 != index1) { return false; }
          if (9 == parNo) return false;
          break;
        }
        #endregion
        #region cmd_TML_SMU_CALIBRATION
        case 2028:
        {
          if (0 != index0 || 0 != index1) { return false; }
          if (parNo <= 10) ret = true;
          break;
        }
        #endregion
        #region cmd_TML_SAFT_SENSORSETTINGS
        case 2029:
        {
          if (0 != index0 || 0 != index1) { return false; }
          if (parNo <= 5) ret = true;
          break;
        }
        #endregion
        #region cmd_TML_SMD_SENSORSETTINGS
        case 2030:
        {
          if (0 != index0 || 0 != index1) { return false; }
          if (parNo <= 4) ret = true;
          break;
        }
        #endregion
        #region cmd_TML_TDCU_TYPE_ID
        case 2031:
        {
          if (0 != index0 || 0 != index1) { return false; }
          if (parNo <= 9) ret = true;
          break;
        }
        #endregion
        #region cmd_TML_VENTILATION_INFO
        case 2032:
        {
          if (0 != index0 || 0 != index1) { return false; }
          // Accepts up to 48, which covers the 0–45 targets that ToX writes into 2032.
          if (parNo <= 48) ret = true;
          break;
        }
        #endregion
        #region cmd_TML_FLOWINFO
        case 2033:
        {
          if (128 < index0 || 0 != index1) { return false; }
          if (parNo <= 7) ret = true;
          break;
        }
        #endregion
        #region cmd_TML_CO2INFO
        case 2034:
        {
          if (128 < index0 || 0 != index1) { return false; }
          if (parNo <= 1) ret = true;
          break;
        }
        #endregion
        #region cmd_TML_CPU_BATTERY_INFO
        case 2035:
        {
          if (0 != index0 || 0 != index1) { return false; }
          if (parNo <= 4) ret = true;
          break;
        }
        #endregion
        #region cmd_TML_ALARMSTATUS
        case 2036:
        {
          if (0 != index0 || 0 != index1) { return false; }
          // Accepts up to 13, which covers the ToX targets 0 to 10 for this section.
          if (parNo <= 13) ret = true;
          break;
        }
        #endregion
        #region cmd_TML_VMUX_CALIBRATION_INFO
        case 2037:
        {
          if (0 != index0 || 0 != index1) { return false; }
          if (parNo <= 8) ret = true;
          break;
        }
        #endregion
        #region cmd_TML_BIU_PCMON_SET
        case 2038:
        {
          if (0 != index0 || 0 != index1) { return false; }
          if (parNo <= 24) ret = true;
          break;
        }
        #endregion
        #region cmd_TML_SWITCHINFO
        case 2040:
        {
          if (0 != index0 || 0 != index1) { return false; }
          if (parNo == 2) ret = true;
          break;
        }
        #endregion
        #region cmd_TML_ALARMSTATUS_REMOTE
        case 2041:
        {
          if (0 != index0 || 0 != index1) { return false; }
          if (parNo <= 48) ret = true;
          break;
        }
        #endregion
        #region cmd_TML_WF_TYPE
        case 2042:
        {
          if (0 != index0 || 0 != index1) { return false; }
          if (parNo <= 1) ret = true;
          break;
        }
        #endregion
        #region cmd_TML_ALARMTYPE
        case 2043:
        {
          if (0 != index0 || 0 != index1) { return false; }
          // Accepts 0 to 2, the three targets that ToX maps from 2004 parameters 90 to 92.
          if (parNo <= 2) ret = true;
          break;
        }
        #endregion
        #region cmd_TML_SENSORUNITINFO
        case 2044:
        {
          if (0 != index0 || 0 != index1) { return false; }
          if (parNo <= 4) ret = true;
          break;
        }
        #endregion
        #region cmd_TML_VENTPARABORDER
        case 2045:
        {
          if (0 != index0 || 0 != index1) { return false; }
          if (parNo <= 26) ret = true;
          break;
        }
        #endregion
        #region cmd_TML_VMUX_RAMP_VALVECONTROLINFO
        case 2046:
        {
          if (0 != index0 || 0 != index1) { return false; }
          if (parNo <= 8) ret = true;
          break;
        }
        #endregion
        #region cmd_TML_FLOWSENSORTYPE
        case 2047:
        {
          if (0 != index0 || 0 != index1) { return false; }
          if (parNo <= 3) ret = true;
          break;
        }
        #endregion
        case 2048:
        {
          if (8 < index0 || 0 != index1) { return false; }
          if (parNo <= 2) ret = true;
          break;
        }
        #region cmd_TML_VMUXLOOP
        case 2049:
        {
          if (0 != index0 || 0 != index1) { return false; }
          if (parNo <= 10) ret = true;
          break;
        }
        #endregion
        #region cmd_TML_TRIANGLE
        case 2050:
        {
          if (0 != index0 || 0 != index1) { return false; }
          if (parNo <= 4) ret = true;
          break;
        }
        #endregion
        #region PulseVIS
        case 2051:
        {
          if (0 != index0 || 0 != index1) { return false; }
          if (parNo <= 75) ret = true;
          break;
        }
        #endregion
        #region TecNetInternalPara
        case 2053:
        {
          if (0 != index0 || 0 != index1) { return false; }
          if (parNo <= 10) ret = true;
          break;
        }
        #endregion
        #region GraphicOutput
        case 2054:
        {
          if (0 != index0 || 0 != index1) { return false; }
          if (parNo <= 31) ret = true;
          break;
        }
        #endregion
        #region External all
        case 2055:
        {
          if (0 != index0 || 0 != index1) { return false; }
          if (parNo <= 2) ret = true;
          break;
        }       
        #endregion
        case 2003:
        {
          // As with 2009, slot calls are only filtered here. Zero indexes and a parNo up to 50
          // still depend on the older levels for acceptance.
          if (0 != index0 || 0 != index1) { return false; }
          if (parNo > 50) return false;
          break;
        }
        #region cmd_TML_VENTPARALAYOUT
        case 2039:
        {
          if (0 != index0 || 0 != index1) { return false; }
          if (parNo <= 3) ret = true;
          break;
        }
        #endregion
      }
      // A true ret short-circuits the fallback. A false ret runs the whole chain down to
      // CheckCallParameter600.
      return ret || CheckCallParameter807(section, parNo, index0, index1);
    }
    /// <summary>
    /// Returns 704 for section 2025, the first CheckCallParameter level that accepts it, and 500
    /// for every other section.
    /// </summary>
    public static int AdjustVersionFeatureLevel(int section)
    {
      if (section == 2025) return 704;
      return 500;
    }
    #endregion
  }
}
