/*
 * Per-cell record of a grid: scores, association counts, level in dB and linear form, and age kept
 * both as cycle counts and seconds.
 */
using System;
using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.UMRR
{
	#region PC_STG_CELL
	public struct PC_STG_CELL
	{
		[Description("Stat Score")]
		public UInt32		u32_stScore;
		[Description("Lifetime")]
		public UInt32		u32_lifeTimeCycles;
		[Description("Inactive")]
		public UInt32		u32_cyclesInactive;
		[Description("Level|dB")]
		public Single		f32_levelDb;
		[Description("Level")]
		public Single		f32_level;
		/// <summary>
		/// Lifetime and inactivity appear twice, as UInt32 cycle counters above and as Double
		/// seconds here.
		/// </summary>
		[Description("Lifetime|Second")]
		public Double		f64_lifeTimeSec;
		[Description("Inactive|Second")]
		public Double		f64_inactiveTimeSec;
		[Description("Nof Assoc Stat Tgts")]
		public UInt32		u32_nofAssocStTargets;
		[Description("Tot Stat Score")]
		public UInt32		u32_totStScore;
		[Description("Mov Score")]
		public UInt32		u32_mvScore;
		[Description("Nof Assoc Mov Tgts")]
		public UInt32		u32_nofAssocMvTargets;
	}
	#endregion
}
