/*
 * Cell edge lengths in metres along x and y, per the Description units.
 */
using System;
using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.UMRR
{
	#region PC_STG_SIZE
	public struct PC_STG_SIZE
	{
		[Description("X|Meter")]
		public Single		f32_x;
		[Description("Y|Meter")]
		public Single		f32_y;
	};//PC_STG_SIZE;
	#endregion
}
