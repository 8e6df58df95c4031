/*
 * Rewrites and validates parameter-call addresses (section, parameter number and two indices) so
 * that a call written for one software version can be sent to a device running another. Only
 * devices whose UserIfcID is 12 are handled; any other device gets its input back untouched or a
 * false result. The main AdjustParCallParameter uses the source version and the target's VersionMM
 * value to pick a chain of step-wise remappings (base, 0to3, 3to4, 4to5, 5to51, 51to52, 5to6),
 * then runs the check for the target version. The CheckCallParameter methods form a ladder from
 * 600 down to 200: each level decides the sections it knows, hands other sections to the level
 * below, and most levels finish with CheckCallParameterIndex500. The remapping steps change the
 * ref arguments in place, so their order matters, and a step that returns false stops the chain
 * before the check.
 */
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame;


namespace SmartFrame.Modules.DataPro.Commander
{
  /// <summary>Utility functions to handle different project versions.</summary>
  internal static class CommandVersionUtilsTMA4
  {
    /// <summary>Changes the call value if necessary.</summary>
    /// <param name="section">The section.</param>
    /// <param name="parNo">The par no.</param>
    /// <param name="v">The v.</param>
    /// <param name="from">From.</param>
    /// <param name="to">To.</param>
    /// <returns></returns>
    public static object AdjustParameterValue( int section, int parNo, object v, int from, int to, IDeviceSWInfo device )
    {
      // The cast throws InvalidCastException if device does not implement IVersionDevice; any
      // device whose UserIfcID is not 12 gets v back unchanged.
      if ( ((IVersionDevice)device).UserIfcID.Value != 12 )
      {
        return v;
      }
      // For section 2000, parameter 104 the caller's value is replaced by the boxed int 1,
      // whatever was passed in; every other address keeps v.
      if (section == 2000 && parNo == 104)
      {
        return 1;
      }
      return v;
    }

    /// <summary>Adjust the parCall dimension. 0=call ; 1=control </summary>
    /// <param name="section"></param>
    /// <param name="parNo"></param>
    /// <param name="dim"></param>
    /// <returns></returns>
    public static byte AdjustParCallDimension( int section, int parNo, byte dim, IDeviceSWInfo device  )
    {
      // Devices other than UserIfcID 12 keep the dimension they came with.
      if (((IVersionDevice)device).UserIfcID.Value != 12 ) // TMA4
      {
        return dim;
      }
      // Devices whose VersionMM value falls in the 200 to 400 band passed to IsVersion also keep
      // dim; only the remaining versions reach the section switch.
      if (VersionUtil.IsVersion(VersionUtil.VersionMM((IVersionDevice)device), 200, 400))
      {
        return dim;
      }
      // For these five sections the dimension is forced to 0 whatever was passed, and every other
      // section returns dim as given; e.g. section 2003 with dim 1 yields 0, but section 2004 with
      // dim 1 yields 1.
      switch (section)
      {
          case 2003:
          case 2008:
          case 2028:
          case 3043:
          case 5000:
            dim = 0;
            break;
      }
      return dim;
    }

    /// <summary>Changes the call if necessary.</summary>
    /// <param name="section">The section.</param>
    /// <param name="parNo">The par no.</param>
    /// <param name="index0">The index0.</param>
    /// <param name="index1">The index1.</param>
    /// <param name="from">From.</param>
    /// <param name="to">To.</param>
    /// <returns></returns>
    public static bool AdjustParCallParameter( ref int section, ref int parNo, ref ushort index0, ref ushort index1, int from, IDeviceSWInfo to )
    {
      // Only devices with UserIfcID 12 are handled; for any other device the call is reported as
      // not adjustable and the ref arguments are left as passed.
      if ( ((IVersionDevice)to).UserIfcID.Value != 12 )
      {
        return false;
      }

      // adjust carries the result of each step; because of &&, once a step returns false the later
      // steps are skipped and the ref values stay as the failed step left them.
      bool adjust = true;
      // The target's version is read once as a VersionMM number and compared against the bands
      // below; the source version from is compared with the same IsVersion helper.
      int toVersion = VersionUtil.VersionMM((IVersionDevice)to);

      // Sources are grouped by their first match: 500 and up, then 300 and up, then everything
      // else. Within each group the open-ended target bands are tested highest first, so a 600
      // target is caught before the 502 or 501 tests, which would also accept it.
      if ( VersionUtil.IsVersion(from, 500, int.MaxValue) )
      {
        // 5 interpritation
        if (VersionUtil.IsVersion(toVersion, 600, int.MaxValue))
        {
          // A call in the 5 layout bound for 600 needs the 5.1 and 5.2 steps, bundled in
          // AdjustParCallParameter_5to6, and is then checked with the 600 rules.
          adjust = adjust && AdjustParCallParameter_5to6(ref section, ref parNo, ref index0, ref index1);
          return adjust && CheckCallParameter600(section, parNo, index0, index1);
        }
        else if (VersionUtil.IsVersion(toVersion, 500, 501))
        {
          // A 500 target takes the 5 layout as it is. The address is checked against the
          // device's own version without any conversion.
          return CheckCallParameter(section, parNo, index0, index1, to);
        }
        else if (VersionUtil.IsVersion(toVersion, 502, int.MaxValue))
        {
          // For targets that reach this band, both the 5.1 and the 5.2 steps run; the generic
          // CheckCallParameter then picks the check level from the device's own version rather
          // than a fixed one.
          adjust = adjust && AdjustParCallParameter_5to51(ref section, ref parNo, ref index0, ref index1);
          adjust = adjust && AdjustParCallParameter_51to52(ref section, ref parNo, ref index0, ref index1);
          return adjust && CheckCallParameter(section, parNo, index0, index1, to);
        }
        else if (VersionUtil.IsVersion(toVersion, 501, int.MaxValue))
        {
          // Only the 5.1 step applies here; e.g. section 2004 parameter 40 becomes 2054 parameter
          // 15 before the check.
          adjust = adjust && AdjustParCallParameter_5to51(ref section, ref parNo, ref index0, ref index1);
          return adjust && CheckCallParameter(section, parNo, index0, index1, to);
        }
      }
      else if (VersionUtil.IsVersion(from, 300, int.MaxValue))
      {
        // 4 interpritation
        if (VersionUtil.IsVersion(toVersion, 600, int.MaxValue))
        {
          // Sources in the 300 group skip the 0to3 step and its base section mapping, so old
          // section numbers such as 3017 are not rewritten on this path.
          adjust = adjust && AdjustParCallParameter_3to4(ref section, ref parNo, ref index0, ref index1);
          adjust = adjust && AdjustParCallParameter_4to5(ref section, ref parNo, ref index0, ref index1);
          adjust = adjust && AdjustParCallParameter_5to6(ref section, ref parNo, ref index0, ref index1);
          return adjust && CheckCallParameter600(section, parNo, index0, index1);
        }
        else if (VersionUtil.IsVersion(toVersion, 502, int.MaxValue))
        {
          // Steps run in version order because each one expects the layout produced by the one
          // before; e.g. 4to5 moves 2000/205 to 2031/5, and the 5.1 step only looks at section
          // 2004.
          adjust = adjust && AdjustParCallParameter_3to4(ref section, ref parNo, ref index0, ref index1);
          adjust = adjust && AdjustParCallParameter_4to5(ref section, ref parNo, ref index0, ref index1);
          adjust = adjust && AdjustParCallParameter_5to51(ref section, ref parNo, ref index0, ref index1);
          adjust = adjust && AdjustParCallParameter_51to52(ref section, ref parNo, ref index0, ref index1);
          // These branches call the fixed-level checks directly instead of CheckCallParameter, so
          // the check level follows the band matched here.
          return adjust && CheckCallParameter502(section, parNo, index0, index1);
        }
        else if (VersionUtil.IsVersion(toVersion, 501, int.MaxValue))
        {
          adjust = adjust && AdjustParCallParameter_3to4(ref section, ref parNo, ref index0, ref index1);
          adjust = adjust && AdjustParCallParameter_4to5(ref section, ref parNo, ref index0, ref index1);
          adjust = adjust && AdjustParCallParameter_5to51(ref section, ref parNo, ref index0, ref index1);
          return adjust && CheckCallParameter501(section, parNo, index0, index1);
        }
        else if (VersionUtil.IsVersion(toVersion, 500, int.MaxValue))
        {
          // A 500 target gets the 4to5 remapping, so a section 2000 entry such as 330 arrives as
          // 2004/33 before CheckCallParameter500 sees it.
          adjust = adjust && AdjustParCallParameter_3to4(ref section, ref parNo, ref index0, ref index1);
          adjust = adjust && AdjustParCallParameter_4to5(ref section, ref parNo, ref index0, ref index1);
          return adjust && CheckCallParameter500(section, parNo, index0, index1);
        }
        else if (VersionUtil.IsVersion(toVersion, 400, int.MaxValue))
        {
          // A 400-band target only needs the 3to4 step, which leaves the address as it is.
          adjust = adjust && AdjustParCallParameter_3to4(ref section, ref parNo, ref index0, ref index1);
          return adjust && CheckCallParameter400(section, parNo, index0, index1);
        }
        else if (VersionUtil.IsVersion(toVersion, 300, int.MaxValue))
        {
          // A call from the 300 group to a 300-band target needs no remapping; only the 300 rules
          // are applied.
          return CheckCallParameter300(section, parNo, index0, index1);
        }
      }
      else
      {
        // 3 interpritation
        if (VersionUtil.IsVersion(toVersion, 600, int.MaxValue))
        {
          // Calls outside the 500 and 300 groups start with AdjustParCallParameter_0to3, which
          // also applies the base section mapping; e.g. section 3017 parameter 10 becomes 2000/310
          // there, then 2004/10 in the 4to5 step.
          adjust = adjust && AdjustParCallParameter_0to3(ref section, ref parNo, ref index0, ref index1);
          adjust = adjust && AdjustParCallParameter_3to4(ref section, ref parNo, ref index0, ref index1);
          adjust = adjust && AdjustParCallParameter_4to5(ref section, ref parNo, ref index0, ref index1);
          adjust = adjust && AdjustParCallParameter_5to6(ref section, ref parNo, ref index0, ref index1);
          return adjust && CheckCallParameter600(section, parNo, index0, index1);
        }
        else if (VersionUtil.IsVersion(toVersion, 502, int.MaxValue))
        {
          adjust = adjust && AdjustParCallParameter_0to3(ref section, ref parNo, ref index0, ref index1);
          adjust = adjust && AdjustParCallParameter_3to4(ref section, ref parNo, ref index0, ref index1);
          adjust = adjust && AdjustParCallParameter_4to5(ref section, ref parNo, ref index0, ref index1);
          adjust = adjust && AdjustParCallParameter_5to51(ref section, ref parNo, ref index0, ref index1);
          adjust = adjust && AdjustParCallParameter_51to52(ref section, ref parNo, ref index0, ref index1);
          return adjust && CheckCallParameter502(section, parNo, index0, index1);
        }
        else if (VersionUtil.IsVersion(toVersion, 501, int.MaxValue))
        {
          adjust = adjust && AdjustParCallParameter_0to3(ref section, ref parNo, ref index0, ref index1);
          adjust = adjust && AdjustParCallParameter_3to4(ref section, ref parNo, ref index0, ref index1);
          adjust = adjust && AdjustParCallParameter_4to5(ref section, ref parNo, ref index0, ref index1);
          adjust = adjust && AdjustParCallParameter_5to51(ref section, ref parNo, ref index0, ref index1);
          return adjust && CheckCallParameter501(section, parNo, index0, index1);
        }
        else if (VersionUtil.IsVersion(toVersion, 500, int.MaxValue))
        {
          adjust = adjust && AdjustParCallParameter_0to3(ref section, ref parNo, ref index0, ref index1);
          adjust = adjust && AdjustParCallParameter_3to4(ref section, ref parNo, ref index0, ref index1);
          adjust = adjust && AdjustParCallParameter_4to5(ref section, ref parNo, ref index0, ref index1);
          return adjust && CheckCallParameter500(section, parNo, index0, index1);
        }
        else if (VersionUtil.IsVersion(toVersion, 400, int.MaxValue))
        {
          adjust = adjust && AdjustParCallParameter_0to3(ref section, ref parNo, ref index0, ref index1);
          adjust = adjust && AdjustParCallParameter_3to4(ref section, ref parNo, ref index0, ref index1);
          return adjust && CheckCallParameter400(section, parNo, index0, index1);
        }
        else if (VersionUtil.IsVersion(toVersion, 300, int.MaxValue))
        {
          // A 300-band target only needs the base mapping and the 0to3 rename of 2000/464 to 466.
          adjust = adjust && AdjustParCallParameter_0to3(ref section, ref parNo, ref index0, ref index1);
          return adjust && CheckCallParameter300(section, parNo, index0, index1);
        }
      }
      // Reached when none of the target bands tested for the source's group accepts the target
      // version; such calls are reported as not adjustable.
      return false;
    }

    /// <summary>Adjust from ver 0 to ver 3</summary>
    /// <param name="section"></param>
    /// <param name="parNo"></param>
    /// <param name="index0"></param>
    /// <param name="index1"></param>
    /// <returns></returns>
    public static bool AdjustParCallParameter_0to3(ref int section, ref int parNo, ref ushort index0, ref ushort index1 )
    {
      // The base table maps old section numbers onto the 20xx layout first, so the section 2000
      // test below also sees calls that arrived as section 3017.
      bool success = AdjustParCallParameterBase(ref section, ref parNo, ref index0, ref index1);
      if (!success)
      {
        return success;
      }
      // Section 2000 accepts only zero indices here; a non-zero index0 or index1 fails the step
      // and stops the whole chain in the caller.
      if (section == 2000)
      {
        if (index0 != 0 || index1 != 0)
        {
          return false;
        }
        switch (parNo)
        {
          // Only parameter 464 is renamed; e.g. 3017/164 becomes 2000/464 in the base step and
          // 2000/466 here.
          case 464:
            parNo = 466;
            break;
        }
      }
      return true;
    }

    /// <summary>Adjust from ver 3 to ver 4 </summary>
    /// <param name="section"></param>
    /// <param name="parNo"></param>
    /// <param name="index0"></param>
    /// <param name="index1"></param>
    /// <returns></returns>
    public static bool AdjustParCallParameter_3to4(ref int section, ref int parNo, ref ushort index0, ref ushort index1 )
    {
      // Performs no remapping and accepts every call, so the chain always continues past this
      // step.
      return true;
    }

    /// <summary>Adjust from ver 4 to ver 5 </summary>
    /// <param name="section"></param>
    /// <param name="parNo"></param>
    /// <param name="index0"></param>
    /// <param name="index1"></param>
    /// <returns></returns>
    public static bool AdjustParCallParameter_4to5(ref int section, ref int parNo, ref ushort index0, ref ushort index1)
    {
      // Moves entries of sections 214, 2000 and 2004 into other sections and renames entries in
      // 2021 and 5000. Indices are never changed, and every call is accepted, including ones that
      // no case matches.
      switch (section)
      {
        case 214:
          if (parNo == 54)
          {
            section = 2037;
            parNo = 0;
          }
          break;
        case 2000:
          switch (parNo)
          {
            // These single entries are mapped one by one because they lie outside the offset
            // ranges handled in default.
            case 208:
              section = 2031;
              parNo = 9;
              break;
            case 209:
              section = 2031;
              parNo = 10;
              break;
            case 212:
              section = 2031;
              parNo = 11;
              break;
            case 213:
              section = 2031;
              parNo = 12;
              break;
            case 215:
              section = 2031;
              parNo = 14;
              break;
            case 216:
              section = 2031;
              parNo = 15;
              break;
            // Both 303 and 440 become 2032/43; because explicit cases are matched before default,
            // 303 never reaches the 300 to 318 range below.
            case 303:
            case 440:
              section = 2032;
              parNo = 43;
              break;
            case 319:
            case 441:
              section = 2032;
              parNo = 44;
              break;
            case 320:
            case 442:
              section = 2032;
              parNo = 45;
              break;
            case 321:
              section = 2032;
              parNo = 48;
              break;
            case 322:
              section = 2004;
              parNo = 24;
              break;
            case 324:
              section = 2004;
              parNo = 25;
              break;
            case 325:
              section = 2004;
              parNo = 26;
              break;
            case 353:
              section = 2032;
              parNo = 0;
              break;
            default:
              // Each range moves by a fixed offset into a new section: 52 becomes 2029/2, 205
              // becomes 2031/5, 330 becomes 2004/33 (330 minus 297) and 360 becomes 2032/6.
              // Numbers outside every range, such as 466, stay in section 2000 unchanged.
              if (parNo >= 50 && parNo <= 55)
              {
                section = 2029;
                parNo -= 50;
              }
              else if (parNo >= 200 && parNo <= 207)
              {
                section = 2031;
                parNo -= 200;
              }
              else if (parNo >= 300 && parNo <= 318)
              {
                section = 2004;
                parNo -= 300;
              }
              else if (parNo >= 326 && parNo <= 337)
              {
                section = 2004;
                parNo -= 297;
              }
              else if (parNo >= 355 && parNo <= 378)
              {
                section = 2032;
                parNo -= 354;
              }
              else if (parNo >= 380 && parNo <= 384)
              {
                section = 2035;
                parNo -= 380;
              }
              else if (parNo >= 450 && parNo <= 460)
              {
                section = 2028;
                parNo -= 450;
              }
              else if (parNo >= 461 && parNo <= 464)
              {
                section = 2030;
                parNo -= 461;
              }
              break;
          }
          break;
        case 2004:
          // Within 2004, parameter 40 goes to 2054/15, the same move the 5.1 step makes. Parameter
          // 62 and the range 63 to 80 go to 2032, so 63 becomes 2032/25, while 90 and 127 go to
          // their own sections at parameter 0.
          if (parNo == 40)
          {
            section = 2054;
            parNo = 15;
          }
          else if (parNo == 62)
          {
            section = 2032;
            parNo = 0;
          }
          else if (parNo >= 63 && parNo <= 80)
          {
            section = 2032;
            parNo -= 38;
          }
          else if (parNo == 90)
          {
            section = 2043;
            parNo = 0;
          }
          else if (parNo == 127)
          {
            section = 2037;
            parNo = 0;
          }
          break;
        case 2021:
          // Parameters 16 and 17 swap numbers; the switch assigns only once per call, so the swap
          // is not undone.
          switch (parNo)
          {
            case 16:
              parNo = 17;
              break;
            case 17:
              parNo = 16;
              break;
          }
          break;
        // Only parameter 1 of section 5000 moves, to 6000/0; other 5000 parameters keep their
        // address.
        case 5000:
          if (parNo == 1)
          {
            section = 6000;
            parNo = 0;
          }
          break;
      }
      return true;
    }

    /// <summary>Adjust from ver 5 to ver 5.1 </summary>
    /// <param name="section"></param>
    /// <param name="parNo"></param>
    /// <param name="index0"></param>
    /// <param name="index1"></param>
    /// <returns></returns>
    public static bool AdjustParCallParameter_5to51(ref int section, ref int parNo, ref ushort index0, ref ushort index1)
    {
      // Only section 2004 parameter 40 changes, to 2054/15; every call, changed or not, is
      // accepted.
      if (section == 2004)
      {
        if (parNo == 40)
        {
          section = 2054;
          parNo = 15;
        }
        return true;
      }
      return true;
    }

    /// <summary>Adjust from ver 5.1 to ver 5.2 </summary>
    /// <param name="section"></param>
    /// <param name="parNo"></param>
    /// <param name="index0"></param>
    /// <param name="index1"></param>
    /// <returns></returns>
    public static bool AdjustParCallParameter_51to52(ref int section, ref int parNo, ref ushort index0, ref ushort index1 )
    {
      // Performs no remapping and accepts every call.
      return true;
    }

    /// <summary>Adjust from ver 5 to ver 6.0 </summary>
    /// <param name="section"></param>
    /// <param name="parNo"></param>
    /// <param name="index0"></param>
    /// <param name="index1"></param>
    /// <returns></returns>
    public static bool AdjustParCallParameter_5to6(ref int section, ref int parNo, ref ushort index0, ref ushort index1)
    {
      // Runs the 5.1 and 5.2 steps in order; && skips the second if the first returns false.
      return AdjustParCallParameter_5to51(ref section, ref parNo, ref index0, ref index1) && AdjustParCallParameter_51to52(ref section, ref parNo, ref index0, ref index1);
    }


    /// <summary>Changes the call if necessary.</summary>
    /// <param name="section">The section.</param>
    /// <param name="parNo">The par no.</param>
    /// <param name="mType">Message type.</param>
    /// <param name="dType">Data type.</param>
    /// <param name="index0">The index0.</param>
    /// <param name="index1">The index1.</param>
    /// <returns></returns>
    public static bool AdjustParCallParameter( ref int section, ref int parNo, ref MessageType mType, ref DataTypes dType, ref ushort index0, ref ushort index1, int from, IDeviceSWInfo to )
    {
      // mType and dType are taken by ref but left as passed; only the address and indices are
      // adjusted, by the four-index overload.
      return AdjustParCallParameter(ref section, ref parNo, ref index0, ref index1, from, to);
    }

    /// <summary>Adjust the parCall.</summary>
    /// <param name="section"></param>
    /// <param name="parNo"></param>
    /// <param name="index0"></param>
    /// <param name="index1"></param>
    /// <returns></returns>
    static bool AdjustParCallParameterBase(ref int section, ref int parNo, ref ushort index0, ref ushort index1 )
    {
      // Maps older section numbers to 20xx sections, sometimes shifting the parameter number by a
      // fixed offset. Indices are not touched, sections not listed pass through unchanged, and the
      // method returns true in every case.
      switch (section)
      {
        // Section 1000 becomes 2020 and a few parameters are renumbered, e.g. 344 to 33; 341 and
        // any unlisted number keep their value.
        case 1000:
          section = 2020;
          switch (parNo)
          {
            default:
              break;
            case 341:
              break;
            case 344:
              parNo = 33;
              break;
            case 345:
              parNo = 10;
              break;
            case 346:
              parNo = 2;
              break;
            case 342:
              parNo = 3;
              break;
            case 347:
              parNo = 8;
              break;
          }
          break;
        case 3044:
          section = 2008;
          break;
        case 307:
          section = 2008;
          // Offsets shift the parameter number along with the section, e.g. 307/2 becomes 2008/13,
          // 303/1 becomes 2004/91 and 218/0 becomes 2004/54.
          parNo = parNo + 11;
          break;
        case 305:
          section = 2007;
          break;
        case 304:
          section = 2009;
          break;
        case 303:
          section = 2004;
          parNo = parNo + 90;
          break;
        case 306:
          section = 2008;
          parNo = parNo + 5;
          break;
        case 301:
          section = 2005;
          break;
        case 302:
          section = 2006;
          break;
        case 3019:
          section = 2001;
          break;
        case 3018:
          section = 2002;
          break;
        case 3017:
          section = 2000;
          // 3017 feeds section 2000 at an offset of 300, so 3017/10 becomes 2000/310, which later
          // steps may move again.
          parNo = parNo + 300;
          break;
        case 218:
          section = 2004;
          parNo = parNo + 54;
          break;
      }
      return true;
    }


    /// <summary>
    /// Picks the check level from the device's VersionMM value, using bounded bands from 600 down
    /// to 300, and falls back to the 200 rules when no band matches. Devices other than UserIfcID
    /// 12 are always rejected.
    /// </summary>
    public static bool CheckCallParameter( int section, int parNo, ushort index0, ushort index1, IDeviceSWInfo to)
    {
      if (((IVersionDevice)to).UserIfcID.Value != 12) // TMA4
      {
        return false;
      }
      int toVersion = VersionUtil.VersionMM((IVersionDevice)to);
      if (VersionUtil.IsVersion(toVersion, 600, int.MaxValue))
      {
        return CheckCallParameter600(section, parNo, index0, index1);
      }
      else if (VersionUtil.IsVersion(toVersion, 502, 600))
      {
        return CheckCallParameter502(section, parNo, index0, index1);
      }
      else if (VersionUtil.IsVersion(toVersion, 501, 502))
      {
        return CheckCallParameter501(section, parNo, index0, index1);
      }
      else if (VersionUtil.IsVersion(toVersion, 500, 501))
      {
        return CheckCallParameter500(section, parNo, index0, index1);
      }
      else if (VersionUtil.IsVersion(toVersion, 400, 500))
      {
        return CheckCallParameter400(section, parNo, index0, index1);
      }
      else if (VersionUtil.IsVersion(toVersion, 300, 400))
      {
        return CheckCallParameter300(section, parNo, index0, index1);
      }
      return CheckCallParameter200(section, parNo, index0, index1);
    }
    /// <summary>
    /// Base level of the check ladder: it names every address accepted for the 200 layout and
    /// rejects any section it does not list. Most sections require both indices to be zero, while
    /// the indexed sections bound index0 and sometimes index1.
    /// </summary>
    public static bool CheckCallParameter200( int section, int parNo, ushort index0, ushort index1 )
    {
      switch (section)
      {
        case 2000:
          if (index0 != 0 || index1 != 0)
          {
            return false;
          }
          if ((parNo >= 10) && (parNo <= 13))
          {
            return true;
          }
          if ((parNo >= 50) && (parNo <= 55))
          {
            return true;
          }
          switch (parNo)
          {
            case 100:
            case 101:
            case 103:
            case 104:
            case 210:
            case 211:
            case 401:
            case 402:
              return true;
          }
          if ((parNo >= 106) && (parNo <= 110))
          {
            return true;
          }
          if ((parNo >= 200) && (parNo <= 207))
          {
            return true;
          }
          if ((parNo >= 300) && (parNo <= 337))
          {
            return true;
          }
          if (parNo == 353)
          {
            return true;
          }
          if ((parNo >= 355) && (parNo <= 363))
          {
            return true;
          }
          if ((parNo >= 380) && (parNo <= 387))
          {
            return true;
          }
          if ((parNo >= 450) && (parNo <= 464))
          {
            return true ;
          }
          return false;
        case 2001:
          // For 2001 and 2002 only index0 is bounded and index1 is not checked; e.g. 2001 accepts
          // parameter 1 with index0 127 but not 128.
          return (parNo >= 0) && (parNo <= 1) && (index0 < 128);
        case 2002:
          return (parNo >= 0) && (parNo <= 20) && (index0 < 32);
        case 2004:
          if (index0 != 0 || index1 != 0)
          {
            return false;
          }
          if (parNo == 0 || parNo == 1)
          {
            return true;
          }
          if ((parNo >= 20) && (parNo <= 30))
          {
            return true;
          }
          if ( ( parNo >= 40 && parNo <= 42 ) || ( parNo >= 44 && parNo <= 45 ) )
          {
            return true ;
          }
          if ((parNo >= 60) && (parNo <= 80))
          {
            return true;
          }
          if ((parNo == 90) || (parNo == 91) || (parNo == 92))
          {
            return true;
          }
          if ((parNo >= 120) && (parNo <= 130))
          {
            return true;
          }
          if (parNo == 135)
          {
            return true;
          }
          return false;
        case 2005 :
          // 2005 and 2007 bound both indices; 2006 and 2009 bound only index0.
          return (parNo >= 0) && (parNo <= 1) && (index0 < 22) && (index1 < 6);
        case 2006 :
          return (parNo >= 0) && (parNo <= 6) && (index0 < 22);
        case 2007 :
          return (parNo >= 0) && (parNo <= 1) && (index0 < 16) && (index1 < 8);
        case 2009 :
          return (parNo >= 0) && (parNo <= 9) && (index0 < 16);
        case 2021 :
          if (index0 != 0 || index1 != 0)
          {
            return false;
          }
          return ((parNo >= 0) && (parNo <= 19));
        case 2022 :
          // With the limit written first, this accepts index0 from 0 to 8 inclusive, unlike the
          // strict < tests above.
          if ((8 < index0) || (index1 != 0))
          {
            return false;
          }
          return (parNo == 0) || (parNo == 1);
        case 2023 :
          if (index0 != 0 || index1 != 0)
          {
            return false;
          }
          if ((parNo == 0) || (parNo == 1))
          {
            return true;
          }
          return ((parNo >= 7) && (parNo <= 10));
        case 2024 :
          if ((8 < index0) || (index1 != 0))
          {
            return false;
          }
          return (parNo == 0) || (parNo == 1);
        case 2025 :
          if ((3 < index0) || (index1 != 0))
          {
            return false;
          }
          return (parNo >= 0) && (parNo <= 10);
        case 2003:
          if (index0 != 0 || index1 != 0)
          {
            return false;
          }
          if ((parNo >= 0) && (parNo <= 9))
          {
            return true;
          }
          if ((parNo >= 14) && (parNo <= 18))
          {
            return true;
          }
          if ((parNo >= 20) && (parNo <= 25))
          {
            return true;
          }
          if (parNo == 27)
          {
            return true;
          }
          if ((parNo >= 30) && (parNo <= 33))
          {
            return true;
          }
          if ((parNo >= 39) && (parNo <= 46))
          {
            return true;
          }
          if ((parNo >= 50) && (parNo <= 53))
          {
            return true;
          }
          if ((parNo >= 60) && (parNo <= 65))
          {
            return true;
          }
          return false;
        case 2020:
          if (index0 != 0 || index1 != 0)
          {
            return false;
          }
          if ((parNo == 2) || (parNo == 3) || (parNo == 8) || (parNo == 10) || (parNo == 11))
          {
            return true;
          }
          if ((parNo >= 19) && (parNo <= 24))
          {
            return true;
          }
          return ((parNo >= 30) && (parNo <= 36));
        case 2008:
          if (index0 != 0 || index1 != 0)
          {
            return false;
          }
          return true;
        // Section 3042 is accepted for any parameter and any index.
        case 3042:
          return true;
        case 6000:
          if (index0 != 0 || index1 != 0)
          {
            return false;
          }
          return (parNo >= 0) && (parNo <= 2);
      }
      // Any section not named in the switch, such as 2028 or 5000, is rejected at this level.
      return false;
    }
    /// <summary>
    /// Adds parameters 212 and 213 of section 2000, with zero indices, to the 200 rules; everything
    /// else is decided by CheckCallParameter200.
    /// </summary>
    public static bool CheckCallParameter201(int section, int parNo, ushort index0, ushort index1)
    {
      if (section == 2000 && (index0 == 0 && index1 == 0) && (parNo == 212 || parNo == 213))
        return true;
      return CheckCallParameter200(section, parNo, index0, index1);
    }

    /// <summary>
    /// Extends the 201 rules: section 2000 gains a list of parameters, 2003 loses 64 and 65, 2025
    /// gains 11 to 15, and 6000 is rejected outright. Cases that break out of the switch, and all
    /// other sections, fall through to the 201 and then the 200 rules.
    /// </summary>
    public static bool CheckCallParameter300(int section, int parNo, ushort index0, ushort index1 )
    {
      switch (section)
      {
        case 2000:
          if (index0 != 0 || index1 != 0)
          {
            return false;
          }
          switch (parNo)
          {
            case 56:
            case 57:
            case 208:
            case 214:
            case 215:
            case 216:
            case 220:
            case 463:
            case 464:
            case 465:
            case 466:
              return true;
          }
          break;
        case 2003:
          if (index0 != 0 || index1 != 0)
          {
            return false;
          }
          if (parNo == 64 || parNo == 65)
          {
            return false;
          }
          break;
        case 2025:
          if (3 < index0 || index1 != 0)
          {
            return false;
          }
          if (parNo >= 11 && parNo <= 15)
          {
            return true;
          }
          break;
        case 6000:
          return false;
      }
      return CheckCallParameter201(section, parNo, index0, index1);
    }

    /// <summary>
    /// Adds 2025 parameter 20 and accepts section 5000 for any parameter with index0 up to 3 and
    /// index1 zero; everything else goes to the 300 rules.
    /// </summary>
    public static bool CheckCallParameter400( int section, int parNo, ushort index0, ushort index1 )
    {
      switch (section)
      {
        case 2025:
          if ((3 < index0) || (index1 != 0))
          {
            return false;
          }
          if (parNo == 20)
          {
            return true;
          }
          break;
        case 5000:
          if ((3 < index0) || (index1 != 0))
          {
            return false;
          }
          return true;
      }
      return CheckCallParameter300(section, parNo, index0, index1);
    }

    /// <summary>
    /// Check level for the 5 layout: listed sections are decided here and then pass
    /// CheckCallParameterIndex500, while unlisted sections go down to the 400 rules. Each case
    /// either returns false, sets check from an upper parameter bound, or breaks to accept the
    /// parameter so that only the index limits remain.
    /// </summary>
    public static bool CheckCallParameter500(int section, int parNo, ushort index0, ushort index1)
    {
      bool check = true;
      switch (section)
      {
        case 2000:
          // Section 2000 accepts only 10 to 13, 56, 57, 100, 101, 104 and 106 to 110, then 220 and
          // 323, plus 385 to 387 and 466. For example 205 is rejected, since 4to5 has already
          // moved it to 2031/5.
          if (parNo <= 110)
          {
            if ((parNo >= 10 && parNo <= 13) ||
                (parNo >= 56 && parNo <= 57))
            {
              break;
            }
            switch (parNo)
            {
              case 100:
              case 101:
              case 104:
              case 106:
              case 107:
              case 108:
              case 109:
              case 110:
                break;
              default:
                return false;
            }
          }
          else if (parNo <= 323)
          {
            switch (parNo)
            {
              case 220:
              case 323:
                break;
              default:
                return false;
            }
          }
          else if (parNo >= 385 && parNo <= 387)
          {
          }
          else if (parNo == 466)
          {
          }
          else
          {
            return false;
          }
          break;
        case 2002:
          if (parNo < 0 || 24 < parNo)
          {
            return false;
          }
          break;
        case 2003:
          // Section 2003 keeps the 200 list except parameter 50 and 60 to 65.
          if ((parNo >= 0 && parNo <= 9) ||
              (parNo >= 14 && parNo <= 18) ||
              (parNo >= 20 && parNo <= 25) ||
              (parNo == 27) ||
              (parNo >= 30 && parNo <= 33) ||
              (parNo >= 39 && parNo <= 46) ||
              (parNo >= 51 && parNo <= 53))
          {
            break;
          }
          return false;
        case 2004:
          if (parNo < 0 || 40 < parNo)
          {
            return false;
          }
          break;
        case 2008:
          if (parNo < 0 || 15 < parNo)
          {
            return false;
          }
          break;
        case 2009:
          if (parNo < 0 || 8 < parNo)
          {
            return false;
          }
          break;
        case 2021:
          if (parNo < 0 || 19 < parNo)
          {
            return false;
          }
          break;
        case 2025:
          if (parNo == 9)
          {
            return false;
          }
          break;
        case 2028:
          // The sections from here on are limited only by a maximum parameter number; e.g. 2028
          // accepts up to 10, matching the 450 to 460 range that 4to5 maps into it.
          check = 10 >= parNo;
          break;
        case 2029:
          check = 5 >= parNo;
          break;
        case 2030:
          check = 4 >= parNo;
          break;
        case 2031:
          check = 9 >= parNo;
          break;
        case 2032:
          check = 48 >= parNo;
          break;
        case 2033:
          check = 7 >= parNo;
          break;
        case 2034:
          check = 1 >= parNo;
          break;
        case 2035:
          check = 4 >= parNo;
          break;
        case 2036:
          check = 15 >= parNo;
          break;
        case 2037:
          check = 11 >= parNo;
          break;
        // Sections 2038, 2040 to 2042 and 2044 to 2056 except 2048 are rejected at this level
        // whatever the parameter.
        case 2038:
          return false;
        case 2039:
          check = 3 >= parNo;
          break;
        case 2040:
        case 2041:
        case 2042:
          return false;
        case 2043:
          check = 2 >= parNo;
          break;
        case 2044:
        case 2045:
        case 2046:
        case 2047:
        case 2049:
        case 2050:
        case 2051:
        case 2052:
        case 2053:
        case 2054:
        case 2055:
        case 2056:
          return false;
        case 2020:
        case 2026:
        // 2020, 2026 and 9999 accept any parameter, leaving only the index limits.
        case 9999:
          break;
        default:
          // Unlisted sections such as 2001, 2005 or 5000 are decided by the 400 rules alone,
          // without CheckCallParameterIndex500.
          return CheckCallParameter400(section, parNo, index0, index1);
      }
      // check is set false only by the upper-bound cases; the index limits then apply to every
      // section that reached this line.
      return ( check && CheckCallParameterIndex500( section , parNo, index0 , index1 ) );
    }

    /// <summary>
    /// Adjusts the 500 rules for 5.1: some addresses are added and return true at once, some are
    /// removed, and the listed sections otherwise accept any parameter subject to the index limits.
    /// Unlisted sections go to CheckCallParameter500.
    /// </summary>
    public static bool CheckCallParameter501( int section , int parNo, ushort index0, ushort index1 )
    {
      bool check = true ;
      switch ( section )
      {
        case 2004 :
          // 2004 parameters 19 to 23 are dropped and 41 is added; other 2004 parameters pass on
          // the index check alone, without the 500 bound of 40.
          if ( ( parNo >= 19 ) && ( parNo <= 23 ) )
          {
            return false ;
          }

          if (parNo == 41)
          {
            return true;
          }
          break ;
        case 2020:
          if (parNo == 37)
          {
            return true;
          }
          break;
        case 2031:
           // 2031 loses 9 to 12, the numbers that 4to5 assigns to old 2000 parameters 208, 209,
           // 212 and 213.
           if ( ( parNo >= 9 ) && ( parNo <= 12 ) )
          {
             return false ;
          }
          break;
        case 2047 :
          if ( ( parNo == 2 ) || ( parNo == 3 ) )
          {
             return true;
          }
          break;
        case 2054 :
          // 2054/15 is where the 5.1 step moves 2004/40, so it is accepted here even though
          // CheckCallParameter500 rejects section 2054.
          if ( parNo == 15 )
          {
             return true;
          }
          break;
        case 9999 :
          break;
        default :
          return CheckCallParameter500(section, parNo, index0, index1);
     }
      return (check && CheckCallParameterIndex500( section , parNo, index0 , index1 ) );
    }

    /// <summary>
    /// Adds 2023 parameters 11 and 12 and rejects section 2051; other 2023 parameters and 9999 pass
    /// on the index check alone, and every other section goes to the 501 rules.
    /// </summary>
    public static bool CheckCallParameter502( int section, int parNo, ushort index0, ushort index1 )
    {
      bool check = true ;
      switch (section)
      {
        case 2023:
          if ( ( parNo >= 11 ) && ( parNo <= 12 ) )
          {
             return true ;
          }
          break ;
        case 2051:
          return false ;
        case 9999:
          break ;
        default :
          return CheckCallParameter501(section, parNo, index0, index1);
     }
      return (check && CheckCallParameterIndex500( section , parNo, index0 , index1 ) );
    }

    /// <summary>
    /// Top level: section 2000 loses 108, 109 and 466 and gains 120 to 123, and section 2004 loses
    /// 3 and 33 but otherwise accepts any parameter subject to the index limits. Other sections go
    /// to the 502 rules.
    /// </summary>
    public static bool CheckCallParameter600(int section, int parNo, ushort index0, ushort index1)
    {
      bool check = true;
      switch (section)
      {
        case 2000:
          if ((parNo >= 108 && parNo <= 109) || parNo == 466)
          {
            return false;
          }
          if (parNo >= 120 && parNo <= 123)
          {
            break;
          }
          // Remaining 2000 parameters are decided further down the ladder, ending in the 500 list
          // for section 2000.
          return CheckCallParameter502(section, parNo, index0, index1);
        case 2004:
          if (parNo == 3 || parNo == 33)
          {
            return false;
          }
          break;
        case 9999:
          break;
        default:
          return CheckCallParameter502(section, parNo, index0, index1);
      }
      return (check && CheckCallParameterIndex600(section, parNo, index0, index1));
    }

    /// <summary>
    /// Index limits shared by the 5 layout and later levels; any section not listed must have
    /// index0 and index1 both zero. Comparisons differ in strictness: 2001 allows index0 0 to 31,
    /// while 2002 allows 0 to 128.
    /// </summary>
    public static bool CheckCallParameterIndex500(int section, int parNo, ushort index0, ushort index1)
    {
      switch (section)
      {
        case 2001:
          if ((32 <= index0) || (8 <= index1))
          {
            return false ;
          }
          break;
        case 2002 :
          if ((128 < index0) || (index1 != 0))
          {
            return false;
          }
          break;
        case 2005:
          if ((22 <= index0) || (6 <= index1))
          {
            return false;
          }
          break;
        case 2006:
          if ((22 <= index0) || (index1 != 0))
          {
            return false;
          }
          break;
        case 2009:
          if ((16 < index0) || (index1 != 0))
          {
            return false;
          }
          break;
        case 2025:
          // 2025 and 2026 allow index0 0 to 2, tighter than the limit of 3 at the older levels, so
          // a 2025 call with index0 3 passes CheckCallParameter400 but fails here.
          if (index0 >= 3 || index1 != 0)
          {
            return false;
          }
          break;
        case 2026:
          if (index0 >= 3 || index1 != 0)
          {
            return false;
          }
          break;
        case 2033 :
          if ( ( 32 <= index0 ) || ( index1 != 0 ) )
          {
            return false ;
          }
          break;
        case 2034 :
          if ( ( 128 < index0 ) || ( index1 != 0 ) )
          {
            return false ;
          }
          break;
        case 2048 :
          if ( ( 8 < index0 ) || ( index1 != 0 ) )
          {
            return false ;
          }
          break;
        default:
          if ((index0 != 0) || (index1 != 0))
          {
            return false ;
          }
          break;
      }
      return true;
    }
    /// <summary>
    /// Uses the same limits as the 500 level.
    /// </summary>
    public static bool CheckCallParameterIndex600( int section, int parNo, ushort index0, ushort index1 )
    {
      return CheckCallParameterIndex500(section, parNo, index0, index1 );
    }

    /// <summary>
    /// Returns 500 for section 2026 and 200 for any other section.
    /// </summary>
    public static int AdjustVersionFeatureLevel(int section)
    {
      return section == 2026 ? 500 : 200;
    }
  }
}
