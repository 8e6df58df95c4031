/*
 * X/Y cell index pair in a grid, each limited to 0 to 65535 by UInt16.
 */
using System;
using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.UMRR
{
	#region PC_STG_INDEX
	public struct PC_STG_INDEX
	{
		[Description("X")]
		public UInt16		u16_x;
		[Description("Y")]
		public UInt16		u16_y;
	};//PC_STG_INDEX;
	#endregion

}
