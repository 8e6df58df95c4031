/*
 * Grid dimensions as 16-bit x and y counts plus a 32-bit total that can pass 65535.
 */
using System;
using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.UMRR
{
	#region PC_STG_NOF_ELEMS
	public struct PC_STG_NOF_ELEMS
	{
		[Description("X")]
		public UInt16		u16_x;
		[Description("Y")]
		public UInt16		u16_y;
		[Description("Total")]
		public UInt32		u32_tot;
	};//PC_STG_NOF_ELEMS;
	#endregion
}
