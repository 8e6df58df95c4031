/*
 * Decides, for devices whose UserIfcID is 8, whether a parameter call given by section, parameter
 * number and two indices is accepted by a target software version, and carries values and call
 * parameters from a source version to a target version. The public AdjustParCallParameter
 * overloads choose a path from the source and target version pair, and most paths end in
 * CheckCallParameter. CheckCallParameter picks the newest version table that matches the target.
 * Each table applies its own additions or removals and then defers to the next older table, down
 * to CommandVersionUtilsTM.CheckCallParameter4. The overloads that take a message and data type
 * forward to the index-only forms and drop those two values; all methods are static and share no
 * state.
 */
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.SMSCommand;

namespace SmartFrame.Modules.DataPro.Commander {
	internal static class CommandVersionUtilsTM11 {
		/// <summary>
		/// Returns v unchanged for any device whose UserIfcID is not 8. Otherwise it picks a helper
		/// from the source version (from) and the target version (to). A 500-range source going to
		/// a 600+ target uses the 56 helper, and a source below 500 uses the 46 or 45 helper
		/// depending on the target. A source at 600 or above, or a 500-range source with a target
		/// below 600, keeps v directly. Every helper also returns v, so the result is always the
		/// object passed in.
		/// </summary>
		public static object AdjustParameterValue(int section, int parNo, object v, int from, int to, IDeviceSWInfo device) {
			if (8 != ((IVersionDevice)device).UserIfcID.Value) {
				return v;
			}
			if (VersionUtil.IsVersion(from, 600, int.MaxValue)) {
				return v;
			}
			if (VersionUtil.IsVersion(from, 500, int.MaxValue)) {
				if (VersionUtil.IsVersion(to, 600, int.MaxValue)) {
					return AdjustParameterValue56(section, parNo, v, from, to, device);
				}
				return v;
			}
			if (VersionUtil.IsVersion(to, 600, int.MaxValue)) {
				return AdjustParameterValue46(section, parNo, v, from, to, device);
			}
			if (VersionUtil.IsVersion(to, 500, int.MaxValue)) {
				return AdjustParameterValue45(section, parNo, v, from, to, device);
			}
			return v;
		}
		
		/// <summary>
		/// The dimension byte is passed through unchanged for every input.
		/// </summary>
		public static byte AdjustParCallDimension(int section, int parNo, byte dim, IDeviceSWInfo device) {
			return dim;
		}
		
		/// <summary>
		/// Returns true when the call may be sent to the target device. The target version is read
		/// from the device through VersionMM, and from is only compared against thresholds. No
		/// helper reached here writes to the ref arguments, so section, parNo and the indices come
		/// back as passed.
		/// </summary>
		public static bool AdjustParCallParameter(ref int section, ref int parNo, ref ushort index0, ref ushort index1, int from, IDeviceSWInfo to) {
			if (8 != ((IVersionDevice)to).UserIfcID.Value) {
				return false;
			}
			int num = VersionUtil.VersionMM((IVersionDevice)to);
			// A source at 600 or above is accepted only by a 600+ target whose table accepts the
			// call, so an older target gets false. Example: from 650 with a target of 550 gives
			// false.
			if (VersionUtil.IsVersion(from, 600, int.MaxValue)) {
				return VersionUtil.IsVersion(num, 600, int.MaxValue) && CheckCallParameter(section, parNo, index0, index1, to);
			}
			if (VersionUtil.IsVersion(from, 500, int.MaxValue)) {
				if (VersionUtil.IsVersion(num, 600, int.MaxValue)) {
					return AdjustParCallParameter56(ref section, ref parNo, ref index0, ref index1, to);
				}
				// A 500-range source with a 500-range target still goes through the table check,
				// and a target below 500 gets false. Example: from 510 with a target of 450 gives
				// false.
				return VersionUtil.IsVersion(num, 500, int.MaxValue) && CheckCallParameter(section, parNo, index0, index1, to);
			}
			if (VersionUtil.IsVersion(num, 600, int.MaxValue)) {
				return AdjustParCallParameter46(ref section, ref parNo, ref index0, ref index1, to);
			}
			// A source below 500 with a target below 600 is always accepted. A target below 500
			// short-circuits to true, and the 45 helper returns true, so no table check runs.
			// Example: from 450 with a target of 520 gives true, while from 450 with a target of
			// 610 goes through the 46 helper to the table check.
			return !VersionUtil.IsVersion(num, 500, int.MaxValue) || AdjustParCallParameter45(ref section, ref parNo, ref index0, ref index1, to);
		}
		
		/// <summary>
		/// Makes the same decision as the index-only overload. mType and dType pass into the
		/// private 45, 46 and 56 overloads, which drop them.
		/// </summary>
		public static bool AdjustParCallParameter(ref int section, ref int parNo, ref MessageType mType, ref DataTypes dType, ref ushort index0, ref ushort index1, int from, IDeviceSWInfo to) {
			if (8 != ((IVersionDevice)to).UserIfcID.Value) {
				return false;
			}
			int num = VersionUtil.VersionMM((IVersionDevice)to);
			if (VersionUtil.IsVersion(from, 600, int.MaxValue)) {
				return VersionUtil.IsVersion(num, 600, int.MaxValue) && CheckCallParameter(section, parNo, index0, index1, to);
			}
			if (VersionUtil.IsVersion(from, 500, int.MaxValue)) {
				if (VersionUtil.IsVersion(num, 600, int.MaxValue)) {
					return AdjustParCallParameter56(ref section, ref parNo, ref mType, ref dType, ref index0, ref index1, to);
				}
				return VersionUtil.IsVersion(num, 500, int.MaxValue) && CheckCallParameter(section, parNo, index0, index1, to);
			}
			if (VersionUtil.IsVersion(num, 600, int.MaxValue)) {
				return AdjustParCallParameter46(ref section, ref parNo, ref mType, ref dType, ref index0, ref index1, to);
			}
			return !VersionUtil.IsVersion(num, 500, int.MaxValue) || AdjustParCallParameter45(ref section, ref parNo, ref mType, ref dType, ref index0, ref index1, to);
		}
		
		/// <summary>
		/// mType and dType are ignored, so the result always equals that of the four-argument
		/// overload.
		/// </summary>
		public static bool CheckCallParameter(int section, int parNo, MessageType mType, DataTypes dType, ushort index0, ushort index1, IDeviceSWInfo to) {
			return CheckCallParameter(section, parNo, index0, index1, to);
		}
		
		/// <summary>
		/// Tests thresholds from highest to lowest, so the newest matching table wins. For example,
		/// version 702 fails the 901, 900, 801, 800 tests, passes 701, and is decided by
		/// CheckCallParameter701. Below 500, the 400 table decides, which is the shared check in
		/// CommandVersionUtilsTM. A device whose UserIfcID is not 8 is also rejected here when
		/// reached through the Adjust paths.
		/// </summary>
		public static bool CheckCallParameter(int section, int parNo, ushort index0, ushort index1, IDeviceSWInfo to) {
			if (8 != ((IVersionDevice)to).UserIfcID.Value) {
				return false;
			}
			int num = VersionUtil.VersionMM((IVersionDevice)to);
			if (VersionUtil.IsVersion(num, 901, int.MaxValue)) {
				return CheckCallParameter901(section, parNo, index0, index1);
			}
			if (VersionUtil.IsVersion(num, 900, int.MaxValue)) {
				return CheckCallParameter900(section, parNo, index0, index1);
			}
			if (VersionUtil.IsVersion(num, 801, int.MaxValue)) {
				return CheckCallParameter801(section, parNo, index0, index1);
			}
			if (VersionUtil.IsVersion(num, 800, int.MaxValue)) {
				return CheckCallParameter800(section, parNo, index0, index1);
			}
			if (VersionUtil.IsVersion(num, 701, int.MaxValue)) {
				return CheckCallParameter701(section, parNo, index0, index1);
			}
			if (VersionUtil.IsVersion(num, 700, int.MaxValue)) {
				return CheckCallParameter700(section, parNo, index0, index1);
			}
			if (VersionUtil.IsVersion(num, 604, int.MaxValue)) {
				return CheckCallParameter604(section, parNo, index0, index1);
			}
			if (VersionUtil.IsVersion(num, 600, int.MaxValue)) {
				return CheckCallParameter600(section, parNo, index0, index1);
			}
			if (VersionUtil.IsVersion(num, 500, int.MaxValue)) {
				return CheckCallParameter500(section, parNo, index0, index1);
			}
			return CheckCallParameter400(section, parNo, index0, index1);
		}
		
		private static bool AdjustParCallParameter45(ref int section, ref int parNo, ref MessageType mType, ref DataTypes dType, ref ushort index0, ref ushort index1, IDeviceSWInfo to) {
			return AdjustParCallParameter45(ref section, ref parNo, ref index0, ref index1, to);
		}
		
		/// <summary>
		/// Accepts unconditionally; section, parNo and the indices are left as passed.
		/// </summary>
		private static bool AdjustParCallParameter45(ref int section, ref int parNo, ref ushort index0, ref ushort index1, IDeviceSWInfo to) {
			return true;
		}
		
		private static bool AdjustParCallParameter46(ref int section, ref int parNo, ref MessageType mType, ref DataTypes dType, ref ushort index0, ref ushort index1, IDeviceSWInfo to) {
			return AdjustParCallParameter46(ref section, ref parNo, ref index0, ref index1, to);
		}
		
		/// <summary>
		/// No remapping happens here: the call is kept only if the target's own table accepts it.
		/// </summary>
		private static bool AdjustParCallParameter46(ref int section, ref int parNo, ref ushort index0, ref ushort index1, IDeviceSWInfo to) {
			return CheckCallParameter(section, parNo, index0, index1, to);
		}
		
		private static bool AdjustParCallParameter56(ref int section, ref int parNo, ref MessageType mType, ref DataTypes dType, ref ushort index0, ref ushort index1, IDeviceSWInfo to) {
			return AdjustParCallParameter56(ref section, ref parNo, ref index0, ref index1, to);
		}
		
		/// <summary>
		/// The 500-to-600 step is handled exactly like the 400-to-600 step.
		/// </summary>
		private static bool AdjustParCallParameter56(ref int section, ref int parNo, ref ushort index0, ref ushort index1, IDeviceSWInfo to) {
			return AdjustParCallParameter46(ref section, ref parNo, ref index0, ref index1, to);
		}
		
		private static object AdjustParameterValue45(int section, int parNo, object v, int from, int to, IDeviceSWInfo device) {
			return v;
		}
		
		/// <summary>
		/// The 500-to-600 value step defers to the 400-to-600 step, which keeps v.
		/// </summary>
		private static object AdjustParameterValue56(int section, int parNo, object v, int from, int to, IDeviceSWInfo device) {
			return AdjustParameterValue46(section, parNo, v, from, to, device);
		}
		
		private static object AdjustParameterValue46(int section, int parNo, object v, int from, int to, IDeviceSWInfo device) {
			return v;
		}
		
		/// <summary>
		/// This is the bottom of the table chain, where any newer table that passes a section on
		/// eventually ends.
		/// </summary>
		private static bool CheckCallParameter400(int section, int parNo, ushort index0, ushort index1) {
			return CommandVersionUtilsTM.CheckCallParameter4(section, parNo, index0, index1);
		}
		
		/// <summary>
		/// The 500 table adds no rules to the 400 table.
		/// </summary>
		private static bool CheckCallParameter500(int section, int parNo, ushort index0, ushort index1) {
			return CheckCallParameter400(section, parNo, index0, index1);
		}
		
		/// <summary>
		/// Any section not named in this switch is rejected outright, so older rules are reached
		/// only for the listed sections. Most sections here require both indices to be zero and set
		/// an upper bound on parNo.
		/// </summary>
		private static bool CheckCallParameter600(int section, int parNo, ushort index0, ushort index1) {
			// A negative parNo is rejected before any section lookup, and every newer table
			// repeats this guard before its own rules.
			if (0 > parNo) {
				return false;
			}
			switch (section) {
				case 201:
					// Section 201 accepts parNo 0 to 24 except 12.
					return index0 == 0 && index1 == 0 && parNo <= 24 && parNo != 12;
				case 99:
					return index0 == 0 && index1 == 0 && parNo <= 19;
				case 250:
					return index0 == 0 && index1 == 0 && parNo <= 10;
				case 3050:
					return index0 == 0 && index1 == 0 && parNo <= 10;
				case 3073:
					return index0 == 0 && index1 == 0 && parNo <= 0;
				case 224:
					return index0 == 0 && index1 == 0 && parNo <= 4;
				case 249:
					return index0 == 0 && index1 == 0 && parNo <= 18 && parNo != 2;
				case 246:
					return index0 == 0 && index1 == 0 && parNo <= 26 && parNo != 21;
				case 218:
					if (index0 != 0 || index1 != 0) {
						return false;
					}
					// Section 218 adds parNo 0, 6 and 7, and any other parNo must pass the older
					// table.
					if (parNo == 0 || (6 <= parNo && parNo <= 7)) {
						return true;
					}
					return CheckCallParameter500(section, parNo, index0, index1);
				case 1000:
					if (index0 != 0 || index1 != 0) {
						return false;
					}
					if (parNo == 1 || parNo == 307 || parNo == 340 || parNo == 348 || parNo == 349) {
						return true;
					}
					return CheckCallParameter500(section, parNo, index0, index1);
				case 211:
					// The unsigned casts exclude ranges: (uint)(parNo - 28) > 2 is false only for
					// 28 to 30, because a smaller parNo wraps to a huge unsigned value. Section
					// 211 thus accepts 0 to 96 except 28–30, 50–53 and 58. For example, parNo 29
					// gives 1, which is not above 2, so it is rejected, while 27 wraps and passes.
					if (index0 == 0 && index1 == 0 && parNo <= 96 && (uint)(parNo - 28) > 2u && (uint)(parNo - 50) > 3u) {
						return parNo != 58;
					}
					return false;
				case 2003:
					if (index0 != 0 || index1 != 0) {
						return false;
					}
					// Section 2003 accepts every non-negative parNo with zero indices except 14–18
					// and 33–37, without consulting older tables.
					if (14 <= parNo && parNo <= 18) {
						return false;
					}
					if (33 <= parNo && parNo <= 37) {
						return false;
					}
					return true;
				case 2000:
					if (index0 != 0 || index1 != 0) {
						return false;
					}
					if (parNo == 389) {
						return false;
					}
					return CheckCallParameter500(section, parNo, index0, index1);
				case 3052:
					if (index0 != 0 || index1 != 0) {
						return false;
					}
					if (parNo == 2) {
						return true;
					}
					return CheckCallParameter500(section, parNo, index0, index1);
				// C# matches case labels by value, so a default placed before the list still
				// handles only sections that are named nowhere in the switch.
				default:
					return false;
				case 214:
				case 301:
				case 302:
				case 303:
				case 304:
				case 305:
				case 306:
				case 307:
				case 3017:
				case 3018:
				case 3019:
				case 3042:
				case 3043:
				case 3044:
					// These sections add no rules at 600 and are decided entirely by the older
					// table.
					return CheckCallParameter500(section, parNo, index0, index1);
			}
		}
		
		/// <summary>
		/// The new sections 2100 to 2024 are decided here with no fallback. For 1000 and 2000, this
		/// table only adds accepted parameters and otherwise breaks out to the 600 table, as does
		/// every section it does not name.
		/// </summary>
		private static bool CheckCallParameter604(int section, int parNo, ushort index0, ushort index1) {
			if (0 > parNo) {
				return false;
			}
			switch (section) {
				case 2100:
					return index0 == 0 && index1 == 0 && parNo == 0;
				case 2101:
					return index0 == 0 && index1 == 0 && parNo >= 1 && parNo <= 3;
				case 2200:
					return index0 == 0 && index1 == 0 && parNo == 0;
				case 2201:
					return index0 == 0 && index1 == 0 && parNo >= 0 && parNo <= 1;
				case 2004:
					return index0 == 0 && index1 == 0 && parNo >= 0 && parNo <= 1;
				case 2020:
					// Sections 2020 and 2024 are the only indexed ones here: index0 may be 0 to 7,
					// and index1 must be 0.
					return index0 < 8 && index1 == 0 && parNo == 1;
				case 2021:
					return index0 == 0 && index1 == 0 && parNo >= 1 && parNo <= 3;
				case 2023:
					return index0 == 0 && index1 == 0 && parNo >= 0 && parNo <= 4;
				case 2022:
					if (index0 == 0 && index1 == 0) {
						// Section 2022 accepts parNo 1 and 6 to 10.
						if (1 != parNo) {
							if (6 <= parNo) {
								return parNo <= 10;
							}
							return false;
						}
						return true;
					}
					return false;
				case 2024:
					return index0 < 8 && index1 == 0 && parNo >= 0 && parNo <= 1;
				case 1000:
					// (uint)(parNo - 350) <= 1 holds for 350 and 351, so the separate 350 test
					// adds nothing.
					if (index0 == 0 && index1 == 0 && (350 == parNo || (uint)(parNo - 350) <= 1u)) {
						return true;
					}
					break;
				case 2000:
					if (index0 == 0 && index1 == 0) {
						switch (parNo) {
							case 110:
							case 311:
							case 387:
								return true;
						}
					}
					break;
			}
			return CheckCallParameter600(section, parNo, index0, index1);
		}
		
		/// <summary>
		/// Section 2003 re-allows parNo 14 to 18, which the 600 table rejects, and section 3043 is
		/// removed. Example: with section 2003, parNo 16 and zero indices, target 702 gives true,
		/// while target 650 goes through 604 to 600 and gives false.
		/// </summary>
		private static bool CheckCallParameter700(int section, int parNo, ushort index0, ushort index1) {
			if (0 > parNo) {
				return false;
			}
			if (section != 2003) {
				if (section == 3043) {
					return false;
				}
			} else {
				// For section 2003, nonzero indices are rejected here. Any other parNo falls to
				// the 604 table, which passes section 2003 on to the 600 table.
				if (index0 != 0 || index1 != 0) {
					return false;
				}
				if (14 <= parNo && parNo <= 18) {
					return true;
				}
			}
			return CheckCallParameter604(section, parNo, index0, index1);
		}
		
		private static bool CheckCallParameter701(int section, int parNo, ushort index0, ushort index1) {
			if (0 > parNo) {
				return false;
			}
			// Sections 250 and 3052 are removed from 701 onward.
			if (section == 250 || section == 3052) {
				return false;
			}
			return CheckCallParameter700(section, parNo, index0, index1);
		}
		
		/// <summary>
		/// The 800 table is identical to the 701 table.
		/// </summary>
		private static bool CheckCallParameter800(int section, int parNo, ushort index0, ushort index1) {
			return CheckCallParameter701(section, parNo, index0, index1);
		}
		
		private static bool CheckCallParameter801(int section, int parNo, ushort index0, ushort index1) {
			if (0 > parNo) {
				return false;
			}
			// (uint)(parNo - 207) <= 2 means parNo 207 to 209, so section 2000 gains those and
			// 221.
			if (section == 2000 && index0 == 0 && index1 == 0 && ((uint)(parNo - 207) <= 2u || parNo == 221)) {
				return true;
			}
			return CheckCallParameter800(section, parNo, index0, index1);
		}
		
		/// <summary>
		/// Each case here only adds accepted parameters. Anything not matched falls to 801 and down
		/// the chain, where an unmatched 2025 or 2026 call ends at the 600 default and is rejected.
		/// </summary>
		private static bool CheckCallParameter900(int section, int parNo, ushort index0, ushort index1) {
			if (0 > parNo) {
				return false;
			}
			switch (section) {
				case 1000:
					if (index0 == 0 && index1 == 0 && 36 == parNo) {
						return true;
					}
					break;
				case 2000:
					if (index0 == 0 && index1 == 0 && 461 <= parNo && parNo <= 465) {
						return true;
					}
					break;
				case 2003:
					if (index0 == 0 && index1 == 0 && 60 <= parNo && parNo <= 63) {
						return true;
					}
					break;
				case 2004:
					if (index0 == 0 && index1 == 0 && (150 == parNo || parNo == 151)) {
						return true;
					}
					break;
				case 2022:
					if (index0 == 0 && index1 == 0 && 2 <= parNo && parNo <= 5) {
						return true;
					}
					break;
				case 2026:
					// Section 2026 accepts any index0, and since parNo is already non-negative,
					// the accepted parNo values are 0 to 2.
					if (index1 == 0 && parNo <= 2) {
						return true;
					}
					break;
				case 2025:
					// Section 2025 allows index0 0 to 2 and parNo 0 to 10 except 7 and 8.
					if (index0 < 3 && index1 == 0 && parNo <= 10 && parNo != 7 && parNo != 8) {
						return true;
					}
					break;
			}
			return CheckCallParameter801(section, parNo, index0, index1);
		}
		
		private static bool CheckCallParameter901(int section, int parNo, ushort index0, ushort index1) {
			if (0 > parNo) {
				return false;
			}
			// The 901 table adds parNo 111 and 112 to section 2000.
			if (section == 2000 && index0 == 0 && index1 == 0 && (parNo == 111 || parNo == 112)) {
				return true;
			}
			return CheckCallParameter900(section, parNo, index0, index1);
		}
		
		/// <summary>
		/// Returns 801 for section 2026 and 300 for every other section, including unknown ones.
		/// </summary>
		public static int AdjustVersionFeatureLevel(int section) {
			if (section != 2026) {
				return 300;
			}
			return 801;
		}
	}
}
