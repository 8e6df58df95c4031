/*
 * Translates legacy section and parameter numbers of a device parameter request into the numbering
 * used by devices whose UserIfcID is 23, then validates the translated request against per-section
 * allow lists and index limits. AdjustParCallParameter is the main entry: it checks the interface
 * and version, rewrites section, parNo and indices by reference through
 * AdjustParCallParameterBase, and hands the result to CheckCallParameter110. That check falls back
 * to CheckCallParameter100 for unlisted sections and to CheckCallParameterIndex100 for index
 * limits. AdjustParCallDimension and AdjustParameterValue adjust other aspects of the same request
 * independently, keyed on the section numbers the caller passes. The class keeps no fields of its
 * own.
 */
using SmartFrame.Modules.View.SMSCommand;
using System;

namespace SmartFrame.Modules.DataPro.Commander
{
    /// <summary>
    /// Maps old section and parameter numbers onto newer equivalents for devices reporting user
    /// interface ID 23, and checks each request against the sections, parameters and index ranges
    /// listed here.
    /// </summary>
    internal static class CommandVersionUtilsTMA7
    {
        /// <summary>
        /// Only section 2000 parameter 104 is rewritten, to the constant 1, and only on interface
        /// 23; every other value is returned as given.
        /// </summary>
        public static object AdjustParameterValue(int section, int parNo, object v, int from, int to, IDeviceSWInfo device)
        {
            // The device is cast to IVersionDevice without a type check, so a device not
            // implementing it throws InvalidCastException.
            if (23 != ((IVersionDevice)device).UserIfcID.Value)
                return v;

            // The returned 1 is a boxed int whatever type v held. AdjustParCallParameterBase has
            // no case for 2000/104, so this pair is the same before and after translation and the
            // test matches either way.
            if ((section == 2000) && (parNo == 104))
                return 1;

            return v;
        }

        /// <summary>
        /// Forces the dimension to 0 for the listed sections unless the device version falls in the
        /// range checked by IsVersion(…, 100, 100).
        /// </summary>
        public static byte AdjustParCallDimension(int section, int parNo, byte dim, IDeviceSWInfo device)
        {
            // Devices on another interface keep dim, so the zeroing below applies to interface 23
            // only.
            if (23 != ((IVersionDevice)device).UserIfcID.Value)
                return dim;

            // Devices matching version 100 keep the caller's dimension unchanged.
            if (VersionUtil.IsVersion(VersionUtil.VersionMM((IVersionDevice)device), 100, 100))
                return dim;

            // These are post-mapping section numbers, so this should run on the already translated
            // section.
            switch (section)
            {
                // AdjustParCallParameterBase maps 3043 to 2003, and 5000 keeps its number except
                // for parameter 1, so a request reaches dimension 0 whether the caller passes 3043
                // or 2003. 3044, which maps to 2008, is not listed, so only the translated 2008
                // form is zeroed.
                case 2003:
                case 2008:
                case 2028:
                case 3043:
                case 5000:
                    // parNo plays no part in the choice, e.g. 2008/3 and 2008/15 both return 0.
                    dim = 0;
                    break;
            }
            return dim;
        }

        /// <summary>
        /// Message and data type are accepted for signature compatibility with the other variant
        /// but are neither read nor changed.
        /// </summary>
        public static bool AdjustParCallParameter(ref int section, ref int parNo, ref SmartFrame.Modules.View.SMSCommand.MessageType mType, ref SmartFrame.Modules.View.SMSCommand.DataTypes dType, ref UInt16 index0, ref UInt16 index1, int from, IDeviceSWInfo to)
        {
            // The ref variables are forwarded, so the caller sees the mapped section, parNo and
            // indices once this returns.
            return AdjustParCallParameter(ref section, ref parNo, ref index0, ref index1, from, to);
        }

        /// <summary>
        /// Rewrites section, parNo and indices in place, then reports whether the result is
        /// allowed. On false the ref arguments may already have been changed, so callers should not
        /// reuse them.
        /// </summary>
        public static bool AdjustParCallParameter(ref int section, ref int parNo, ref UInt16 index0, ref UInt16 index1, int from, IDeviceSWInfo to)
        {
            // Any device other than interface 23 is rejected outright, before any mapping.
            if (23 != ((IVersionDevice)to).UserIfcID.Value)
                return false;
            // Requires the device version to be at least 100 as judged by IsVersion with an open
            // upper bound.
            if (!VersionUtil.IsVersion(VersionUtil.VersionMM((IVersionDevice)to), 100, Int32.MaxValue))
                return false;

            // The check runs on the mapped numbers, so a legacy number is accepted only if its new
            // equivalent is listed in CheckCallParameter110.
            return AdjustParCallParameterBase(ref section, ref parNo, ref index0, ref index1) && CheckCallParameter110(section, parNo, index0, index1);
        }

        /// <summary>
        /// Always returns true; unmatched sections or parameters fall through unchanged and are
        /// left for the later check to accept or reject. Indices are passed but never altered here.
        /// </summary>
        private static bool AdjustParCallParameterBase(ref int section, ref int parNo, ref UInt16 index0, ref UInt16 index1)
        {
            // Each case rewrites section, and usually parNo, for one legacy section; only 218 and
            // 3017 call this method again, and each lands on a case (2004 or 2000) that does not
            // recurse, so depth never exceeds two calls. Otherwise mapping runs once, so a result
            // equal to another case's input is not translated further: 2000/337 ends at 2004/40,
            // while a request sent as 2004/40 becomes 2054/15.
            switch (section)
            {
                // Whether the 2020 result is accepted is decided by the 2020 list in
                // CheckCallParameter110, so 1000/344 becomes 2020/33 and passes, while 1000/341
                // stays 2020/341 and is rejected.
                case 1000:
                    section = 2020;
                    switch (parNo)
                    {
                        // Section 1000 always becomes 2020, including parameters with no case,
                        // which keep their number.
                        case 344:
                            parNo = 33;
                            break;
                        case 345:
                            parNo = 10;
                            break;
                        case 346: // no dedicated parameter available, use generic one
                            parNo = 2;
                            break;
                        case 342: // no dedicated parameter available, use generic one
                            parNo = 3;
                            break;
                        case 347: // no dedicated parameter available, use generic one
                            parNo = 8;
                            break;
                        // Listed so it keeps its number deliberately; 341 stays 341 in section
                        // 2020.
                        case 341:
                            break;
                    }
                    break;
                // Only the parameter ranges below are renumbered; a parameter with no case, such
                // as 104 or 387, keeps section 2000 and is judged by the section 2000 list.
                case 2000:
                    switch (parNo)
                    {
                        // Contiguous block shifted by offset: 200..207 becomes 2031 parameters
                        // 0..7, e.g. 205 becomes 5.
                        case 200:
                        case 201:
                        case 202:
                        case 203:
                        case 204:
                        case 205:
                        case 206:
                        case 207:
                            // With the offset, 2000/200..207 lands on 2031/0..7, all inside the
                            // 2031 allow list.
                            section = 2031;
                            parNo -= 200;
                            break;
                        // 208, 209, 212 and 213 go to 2031 parameters 9 to 12, which the 2031
                        // allow list (0 to 7 and 13 to 15) does not contain, so these requests
                        // come back false; 215 and 216 land on 14 and 15 and pass.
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
                        // 300..318 except 303 map to 2004 by subtracting 300, e.g. 317 becomes 17;
                        // 303 has its own target below.
                        case 300:
                        case 301:
                        case 302:
                        case 304:
                        case 305:
                        case 306:
                        case 307:
                        case 308:
                        case 309:
                        case 310:
                        case 311:
                        case 312:
                        case 313:
                        case 314:
                        case 315:
                        case 316:
                        case 317:
                        case 318:
                            // Results 0 to 18 skip 3, which the 2004 allow list also omits, so
                            // every parameter in this group passes the 2004 check, e.g. 2000/312
                            // becomes 2004/12.
                            section = 2004;
                            parNo -= 300;
                            break;
                        // 303, 319 and 320 map to the same targets as 440, 441 and 442.
                        case 303:
                            section = 2032;
                            parNo = 43;
                            break;
                        case 319:
                            section = 2032;
                            parNo = 44;
                            break;
                        case 320:
                            section = 2032;
                            parNo = 45;
                            break;
                        // 322 and 324 to 337 fill 2004 parameters 24 to 40 with a gap at 27 and
                        // 28; 2000/330 becomes 2004/33, which the 2004 list leaves out, so that
                        // request is rejected.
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
                        case 326:
                            section = 2004;
                            parNo = 29;
                            break;
                        case 327:
                            section = 2004;
                            parNo = 30;
                            break;
                        case 328:
                            section = 2004;
                            parNo = 31;
                            break;
                        case 329:
                            section = 2004;
                            parNo = 32;
                            break;
                        case 330:
                            section = 2004;
                            parNo = 33;
                            break;
                        case 331:
                            section = 2004;
                            parNo = 34;
                            break;
                        case 332:
                            section = 2004;
                            parNo = 35;
                            break;
                        case 333:
                            section = 2004;
                            parNo = 36;
                            break;
                        case 334:
                            section = 2004;
                            parNo = 37;
                            break;
                        case 335:
                            section = 2004;
                            parNo = 38;
                            break;
                        case 336:
                            section = 2004;
                            parNo = 39;
                            break;
                        case 337:
                            section = 2004;
                            parNo = 40;
                            break;
                        // 353 takes 2032/0, the same target as 2004/62, and the 355..378 block
                        // continues from 1; 354 has no target and stays in section 2000.
                        case 353:
                            section = 2032;
                            parNo = 0;
                            break;
                        // 355..378 map to 2032 parameters 1..24, e.g. 378 minus 354 gives 24.
                        case 355:
                        case 356:
                        case 357:
                        case 358:
                        case 359:
                        case 360:
                        case 361:
                        case 362:
                        case 363:
                        case 364:
                        case 365:
                        case 366:
                        case 367:
                        case 368:
                        case 369:
                        case 370:
                        case 371:
                        case 372:
                        case 373:
                        case 374:
                        case 375:
                        case 376:
                        case 377:
                        case 378:
                            // 2032 accepts any parNo up to 48, so each result from 1 to 24 passes.
                            section = 2032;
                            parNo -= 354;
                            break;
                        // 380..384 become 2035 parameters 0..4.
                        case 380:
                        case 381:
                        case 382:
                        case 383:
                        case 384:
                            // The 2035 check accepts parNo up to 4, exactly this range.
                            section = 2035;
                            parNo -= 380;
                            break;
                        // 2032/46 and 2032/47 are produced by no case, though the 2032 limit of 48
                        // accepts them when sent directly.
                        case 440:
                            section = 2032;
                            parNo = 43;
                            break;
                        case 441:
                            section = 2032;
                            parNo = 44;
                            break;
                        case 442:
                            section = 2032;
                            parNo = 45;
                            break;
                        // 321 fills 2032/48, the highest parameter the 2032 check allows.
                        case 321:
                            section = 2032;
                            parNo = 48;
                            break;
                        // 50..55 become 2029 parameters 0..5.
                        case 50:
                        case 51:
                        case 52:
                        case 53:
                        case 54:
                        case 55:
                            // 2029 accepts parNo up to 5, matching 50..55.
                            section = 2029;
                            parNo -= 50;
                            break;
                        // 450..460 become 2028 parameters 0..10; 461..464 continue as 2030
                        // parameters 0..3.
                        case 450:
                        case 451:
                        case 452:
                        case 453:
                        case 454:
                        case 455:
                        case 456:
                        case 457:
                        case 458:
                        case 459:
                        case 460:
                            // 2028 accepts parNo up to 10; AdjustParCallDimension also lists 2028,
                            // so these translated requests get dimension 0 whenever the IsVersion
                            // test there is false.
                            section = 2028;
                            parNo -= 450;
                            break;
                        case 461:
                        case 462:
                        case 463:
                        case 464:
                            // 461 is subtracted, not 450, so numbering restarts at 0; 2030 accepts
                            // parNo up to 4, one more than this range uses.
                            section = 2030;
                            parNo -= 461;
                            break;
                        // Explicitly left in section 2000 with their old number; only some of
                        // these appear in the section 2000 allow list, so the rest are rejected
                        // later.
                        case 210:
                        case 211:
                        case 214:
                        case 323:
                        case 338:
                        case 339:
                        case 340:
                        case 343:
                        case 348:
                        case 349:
                        case 350:
                        case 351:
                        case 354:
                        case 379:
                        case 385:
                        case 386:
                            break;
                    }
                    break;
                // Only 214/54 is translated; every other parameter keeps section 214, which
                // CheckCallParameter110 sends to CheckCallParameter100 and so rejects.
                case 214:
                    switch (parNo)
                    {
                        case 54:
                            section = 2037;
                            parNo = 0;
                            break;
                    }
                    break;
                // Shifts into the section 2000 range… rather section 2004 plus 54, then maps
                // again. For example 218/10 becomes 2004/64, which the recursion turns into
                // 2032/26. Recursion stops because 2004 does not recurse again.
                case 218:
                    section = 2004;
                    parNo += 54;
                    // The recursive call itself ends in return true, so returning its result gives
                    // the same answer as the final return below.
                    return AdjustParCallParameterBase(ref section, ref parNo, ref index0, ref index1);
                // 301, 302, 304 and 305 change only the section and keep parNo, so the target
                // sections' own limits apply, e.g. 301/1 with index0 21 and index1 5 becomes
                // 2005/1 and passes, while index0 22 fails.
                case 301:
                    section = 2005;
                    break;
                case 302:
                    section = 2006;
                    break;
                // 303/n becomes 2004/n+90; 303/0 thus becomes 2004/90 but is not mapped again to
                // 2043 since there is no recursion here.
                case 303:
                    section = 2004;
                    parNo += 90;
                    break;
                case 304:
                    section = 2009;
                    break;
                case 305:
                    section = 2007;
                    break;
                // 306 and 307 share target section 2008 with offsets 5 and 11, so 306/0..5 and
                // 307/0..4 occupy 2008 parameters 5..15.
                case 306:
                    // Both 306 and 307 then face the 2008 parNo range 0 to 15 and the default
                    // index rule (both indices 0), so 306/11 becomes 2008/16 and is rejected.
                    section = 2008;
                    parNo += 5;
                    break;
                case 307:
                    section = 2008;
                    parNo += 11;
                    break;
                // Section 2004 is remapped here when the caller passes it or when the 218 case
                // hands it on; results of the 2000 and 303 cases never reach this case.
                case 2004:
                    switch (parNo)
                    {
                        // 2004/40 moves to 2054/15, the only parameter section 2054 accepts.
                        case 40:
                            section = 2054;
                            parNo = 15;
                            break;
                        case 62:
                            section = 2032;
                            parNo = 0;
                            break;
                        // 63..80 become 2032 parameters 25..42, e.g. 63 minus 38 gives 25.
                        case 63:
                        case 64:
                        case 65:
                        case 66:
                        case 67:
                        case 68:
                        case 69:
                        case 70:
                        case 71:
                        case 72:
                        case 73:
                        case 74:
                        case 75:
                        case 76:
                        case 77:
                        case 78:
                        case 79:
                        case 80:
                            section = 2032;
                            parNo -= 38;
                            break;
                        // 2004/90 becomes 2043/0 and 2004/127 becomes 2037/0, both inside their
                        // sections' limits of up to 2 and up to 11.
                        case 90:
                            section = 2043;
                            parNo = 0;
                            break;
                        case 127:
                            section = 2037;
                            parNo = 0;
                            break;
                        // Kept as 2004 parameters 81..89; the 2004 allow list stops at 41, so
                        // these fail the later check.
                        case 81:
                        case 82:
                        case 83:
                        case 84:
                        case 85:
                        case 86:
                        case 87:
                        case 88:
                        case 89:
                            break;
                    }
                    break;
                // Section 3017 is treated as section 2000 parameters offset by 300 and mapped
                // again, e.g. 3017/5 becomes 2000/305 and then 2004/5.
                case 3017:
                    // A 3017 parameter whose sum has no 2000 case keeps section 2000, e.g.
                    // 3017/200 becomes 2000/500 and fails the section 2000 list.
                    section = 2000;
                    parNo += 300;
                    return AdjustParCallParameterBase(ref section, ref parNo, ref index0, ref index1);
                // 3018, 3019, 3043 and 3044 change only the section, so parNo passes through:
                // 3018/24 becomes 2002/24 and is accepted with index0 below 32.
                case 3018:
                    section = 2002;
                    break;
                case 3019:
                    section = 2001;
                    break;
                case 3043:
                    section = 2003;
                    break;
                case 3044:
                    section = 2008;
                    break;
                // Parameters 16 and 17 swap numbers in section 2021; other parameters pass
                // unchanged.
                case 2021:
                    // Running the mapping twice on the same variables would swap back; the 2021
                    // check accepts 0 to 19, so both swapped values pass.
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
                // Only 5000/1 moves to 6000/0; CheckCallParameter110 rejects section 6000, so this
                // request is always refused after mapping.
                case 5000:
                    if (parNo == 1)
                    {
                        section = 6000;
                        parNo = 0;
                    }
                    break;
            }
            // Sections with no case, such as 9999, also arrive here unchanged and are judged only
            // by CheckCallParameter110.
            return true;
        }

        /// <summary>
        /// Checks without mapping; unlike AdjustParCallParameter it does not test the device
        /// version.
        /// </summary>
        public static bool CheckCallParameter(int section, int parNo, UInt16 index0, UInt16 index1, IDeviceSWInfo to)
        {
            // A device on another interface gets false even for sections that
            // CheckCallParameter110 would accept.
            if (23 != ((IVersionDevice)to).UserIfcID.Value)
                return false;

            // No mapping runs, so callers must pass translated numbers; a legacy pair such as
            // 3018/5 reaches the default branch and is rejected.
            return CheckCallParameter110(section, parNo, index0, index1);
        }

        /// <summary>
        /// Fallback for sections not listed in CheckCallParameter110; it always rejects.
        /// </summary>
        public static bool CheckCallParameter100(int section, int parNo, UInt16 index0, UInt16 index1)
        {
            // The outcome does not depend on any argument.
            return false;
        }

        /// <summary>
        /// Accepts a mapped request only if its section and parameter are listed; sections that
        /// break out of the switch still need to pass the index check in
        /// CheckCallParameterIndex100.
        /// </summary>
        public static bool CheckCallParameter110(int section, int parNo, UInt16 index0, UInt16 index1)
        {
            // Each case either returns a verdict or breaks to the index check at the end, so a
            // parameter that passes its list can still fail there, e.g. 2000/104 with index0 1
            // hits the default index rule and is rejected.
            switch (section)
            {
                // 220 and 387 have no case in AdjustParCallParameterBase and reach this list
                // unchanged; of the numbers the mapping lists without renumbering, only 323, 385
                // and 386 appear here.
                case 2000:
                    switch (parNo)
                    {
                        case 10:
                        case 11:
                        case 12:
                        case 13:
                        case 56:
                        case 57:
                        case 100:
                        case 101:
                        case 104:
                        case 106:
                        case 107:
                        case 110:
                        case 120:
                        case 121:
                        case 122:
                        case 123:
                        case 220:
                        case 323:
                        case 385:
                        case 386:
                        case 387:
                            break;
                        default:
                            return false;
                    }
                    break;
                case 2001:
                    // These sections return directly, so their own index limits replace the ones
                    // in CheckCallParameterIndex100, e.g. section 2001 accepts index0 up to 127
                    // with any index1.
                    if (0 <= parNo && parNo <= 1 && index0 < 128)
                        return true;
                    return false;
                case 2002:
                    if (0 <= parNo && parNo <= 24 && index0 < 32)
                        return true;
                    return false;
                // 2003 is the translation of 3043 and keeps parNo, so 3043/19 becomes 2003/19 and
                // fails, while 3043/20 passes; accepted pairs then need both indices 0.
                case 2003:
                    switch (parNo)
                    {
                        case 0:
                        case 1:
                        case 2:
                        case 3:
                        case 4:
                        case 5:
                        case 6:
                        case 7:
                        case 8:
                        case 9:
                        case 14:
                        case 15:
                        case 16:
                        case 17:
                        case 18:
                        case 20:
                        case 21:
                        case 22:
                        case 23:
                        case 24:
                        case 25:
                        case 27:
                        case 30:
                        case 31:
                        case 32:
                        case 33:
                        case 39:
                        case 40:
                        case 41:
                        case 42:
                        case 43:
                        case 44:
                        case 45:
                        case 46:
                        case 51:
                        case 52:
                        case 53:
                        case 100:
                            break;
                        default:
                            return false;
                    }
                    break;
                // 3, 19 to 23 and 33 are missing, and the list stops at 41, so any 303/n with n
                // from 0 upwards becomes 2004/90 or higher and fails.
                case 2004:
                    switch (parNo)
                    {
                        case 0:
                        case 1:
                        case 2:
                        case 4:
                        case 5:
                        case 6:
                        case 7:
                        case 8:
                        case 9:
                        case 10:
                        case 11:
                        case 12:
                        case 13:
                        case 14:
                        case 15:
                        case 16:
                        case 17:
                        case 18:
                        case 24:
                        case 25:
                        case 26:
                        case 27:
                        case 28:
                        case 29:
                        case 30:
                        case 31:
                        case 32:
                        case 34:
                        case 35:
                        case 36:
                        case 37:
                        case 38:
                        case 39:
                        case 40:
                        case 41:
                            break;
                        default:
                            return false;
                    }
                    break;
                case 2005:
                    if ((0 <= parNo) && (parNo <= 1) && (index0 < 22) && (index1 < 6))
                        return true;
                    return false;
                case 2006:
                    // This direct return ignores index1, so 2006/3 with index0 0 and index1 9
                    // passes.
                    if (0 <= parNo && parNo <= 6 && index0 < 22)
                        return true;
                    return false;
                case 2007:
                    // 2007 (from 305) bounds both indices here; index0 15 with index1 7 is the
                    // largest accepted pair.
                    if ((0 <= parNo) && (parNo <= 1) && (index0 < 16) && (index1 < 8))
                        return true;
                    return false;
                case 2008:
                    // 2008 (from 306, 307 and 3044) then needs index0 and index1 both 0 through
                    // the default index rule.
                    if (parNo < 0 || parNo > 15)
                        return false;
                    break;
                case 2009:
                    // 2009 (from 304) then allows index0 up to 16 inclusive with index1 0 in
                    // CheckCallParameterIndex100.
                    if (parNo < 0 || parNo > 8)
                        return false;
                    break;
                case 2020:
                    // The nested switch amounts to one list: 2, 3, 8, 10, 11, 19, 20, 22 to 24 and
                    // 30 to 37; anything else returns false.
                    switch (parNo)
                    {
                        case 2:
                        case 3:
                            break;
                        default:
                            switch (parNo)
                            {
                                case 8:
                                case 10:
                                case 11:
                                case 19:
                                case 20:
                                case 22:
                                case 23:
                                case 24:
                                case 30:
                                case 31:
                                case 32:
                                case 33:
                                case 34:
                                case 35:
                                case 36:
                                case 37:
                                    break;
                                default:
                                    return false;
                            }
                            break;
                    }
                    break;
                case 2021:
                    // Covers both swapped parameters 16 and 17; indices must then both be 0.
                    if (parNo < 0 || parNo > 19)
                        return false;
                    break;
                case 2022:
                    // Index0 may be 0..8 inclusive and index1 must be 0.
                    if (8 < index0 || 0 != index1)
                        return false;
                    if (parNo == 0 || parNo == 1)
                        return true;
                    return false;
                case 2023:
                    if (0 != index0 || 0 != index1)
                        return false; // invalid indices: has no indexed parameters
                    if (parNo == 0 || parNo == 1 || (7 <= parNo && parNo <= 10))
                        return true;
                    return false;
                case 2024:
                    if (8 < index0 || 0 != index1)
                        return false;
                    if (parNo == 0 || parNo == 1)
                        return true;
                    return false;
                case 2025:
                    // CheckCallParameterIndex100 then requires index0 below 3 with index1 0, so
                    // 2025/20 with index0 2 passes and with index0 3 fails.
                    switch (parNo)
                    {
                        case 0:
                        case 1:
                        case 2:
                        case 3:
                        case 4:
                        case 5:
                        case 6:
                        case 7:
                        case 8:
                        case 10:
                        case 11:
                        case 12:
                        case 13:
                        case 14:
                        case 15:
                        case 20:
                            break;
                        default:
                            return false;
                    }
                    break;
                case 2026:
                    // parNo is signed, so negative parameter numbers also pass these
                    // upper-bound-only checks.
                    if (parNo <= 2)
                        break;
                    return false;
                case 2028:
                    if (!(parNo <= 10))
                        return false;
                    break;
                case 2029:
                    if (!(parNo <= 5))
                        return false;
                    break;
                case 2030:
                    if (!(parNo <= 4))
                        return false;
                    break;
                case 2031:
                    // Listed out of order, but equal to 0 to 7 and 13 to 15; no mapping case
                    // produces 2031/13, so it arrives only when sent directly.
                    switch (parNo)
                    {
                        case 13:
                        case 15:
                        case 14:
                        case 0:
                        case 1:
                        case 2:
                        case 3:
                        case 4:
                        case 5:
                        case 6:
                        case 7:
                            break;
                        default:
                            return false;
                    }
                    break;
                case 2032:
                    // All 2032 results of the 2000 and 2004 mappings fall between 0 and 48 and
                    // then need both indices 0.
                    if (!(parNo <= 48))
                        return false;
                    break;
                case 2033:
                    if (!(parNo <= 7))
                        return false;
                    break;
                case 2034:
                    if (!(parNo <= 1))
                        return false;
                    break;
                case 2035:
                    if (!(parNo <= 4))
                        return false;
                    break;
                case 2036:
                    if (!(parNo <= 15))
                        return false;
                    break;
                case 2037:
                    if (!(parNo <= 11))
                        return false;
                    break;
                case 2038:
                    // Sections written out with return false give the same answer the default
                    // branch would give through CheckCallParameter100.
                    return false;
                case 2039:
                    if (!(parNo <= 3))
                        return false;
                    break;
                case 2040:
                case 2041:
                case 2042:
                    return false;
                case 2043:
                    if (!(parNo <= 2))
                        return false;
                    break;
                case 2044:
                case 2045:
                case 2046:
                    return false;
                case 2047:
                    // Only parameters 2 and 3 pass; no case in AdjustParCallParameterBase produces
                    // section 2047.
                    switch (parNo)
                    {
                        case 2:
                        case 3:
                            break;
                        default:
                            return false;
                    }
                    break;
                case 2048:
                case 2049:
                case 2050:
                case 2051:
                case 2052:
                case 2053:
                    return false;
                case 2054:
                    // Only 2054/15, the target of 2004/40, passes.
                    if (!(parNo == 15))
                        return false;
                    break;
                case 2055:
                case 2056:
                    return false;
                case 3042:
                    // Section 3042 is accepted for any parameter and index.
                    return true;
                case 6000:
                    return false;
                case 5000:
                    // Sections 5000 and 9999 accept any parameter but only with both indices 0.
                    break;
                case 9999:
                    break;
                default:
                    // Any section not listed above ends here and is rejected, including legacy
                    // numbers such as 1000 or 3017 passed without mapping.
                    return CheckCallParameter100(section, parNo, index0, index1);
            }

            // Only cases that break reach this, so each pair they accept must also meet the index
            // limits of its section.
            return CheckCallParameterIndex100(section, parNo, index0, index1);
        }

        /// <summary>
        /// Index limits per section; any section not listed here accepts only index0 = 0 and index1
        /// = 0.
        /// </summary>
        public static bool CheckCallParameterIndex100(int section, int parNo, UInt16 index0, UInt16 index1)
        {
            // index0 and index1 are unsigned, so each comparison bounds them from above only, and
            // the 0 <= index0 test for 2034 always holds.
            switch (section)
            {
                case 2001:
                    if (index0 < 32 && index1 < 8)
                        return true;
                    break;
                case 2002:
                    // Uses <= for these limits, so 2002 and 2034 accept index0 up to 128, and 2009
                    // and 2048 up to 16 and 8.
                    if (index0 <= 128 && index1 == 0)
                        return true;
                    break;
                case 2005:
                    if (index0 < 22 && index1 < 6)
                        return true;
                    break;
                case 2006:
                    if (index0 < 22 && index1 == 0)
                        return true;
                    break;
                case 2009:
                    if (index0 <= 16 && index1 == 0)
                        return true;
                    break;
                case 2025:
                    // 2025 and 2026 share the same limit: index0 0 to 2 with index1 0.
                    if (index0 < 3 && index1 == 0)
                        return true;
                    break;
                case 2026:
                    if (index0 < 3 && index1 == 0)
                        return true;
                    break;
                case 2033:
                    // 2033, with parNo up to 7, allows index0 0 to 31.
                    if ((index0 < 32) && (index1 == 0))
                        return true;
                    break;
                case 2034:
                    if ((0 <= index0 && index0 <= 128) && (0 == index1))
                        return true;
                    break;
                case 2048:
                    if (8 >= index0 && 0 == index1)
                    {
                        return true;
                    }
                    break;
                default:
                    // Every section without a case here, including 2000, 2003, 2004, 2008, 5000
                    // and 9999, accepts only the unindexed form.
                    if (index0 == 0 && index1 == 0)
                        return true;
                    break;
            }
            // A failed test breaks to here, so a section's own limit never falls back to the
            // default rule, e.g. 2025 with index0 0 and index1 1 returns false.
            return false;
        }

        /// <summary>
        /// Returns feature level 100 for every section.
        /// </summary>
        public static int AdjustVersionFeatureLevel(int section)
        {
            // section is never read, so 2000 and 9999 both get 100.
            return 100;
        }
    }
}
