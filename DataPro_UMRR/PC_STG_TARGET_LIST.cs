/*
 * Target lists for the grid: each list marshals 1000 target slots inline with a 16-bit count, and
 * the outer struct holds two lists.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.UMRR
{
	#region PC_STG_TARGETS_DATA
	public struct PC_STG_TARGET_LIST_DATA
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 1000)]
		[Description("Targets")]
		public PC_STG_TARGET[]	as_stgTargets;
		[Description("Nof Targets")]
		public UInt16			u16_nofStgTargets;
	};//PC_STG_TARGET_LIST;
	#endregion

	#region PC_STG_TARGET_LISTS
	public struct PC_STG_TARGET_LISTS
	{
		/// <summary>
		/// Two lists of 1000 slots give 2000 marshalled target entries, apart from the value of
		/// u16_nofStgTargetLists.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
		[Description("Lists")]
		public PC_STG_TARGET_LIST_DATA[] as_stgTargetLists;
		[Description("Nof Lists")]
		public UInt16 u16_nofStgTargetLists;

	};//PC_STG_TARGET_LISTS;
	#endregion
}
