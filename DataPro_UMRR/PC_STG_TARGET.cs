/*
 * Lays out one stationary grid target for marshalling, field by field: a flat cell index, a
 * structured cell index, two Cartesian positions, a fixed block of per-sensor properties and the
 * cell record. Field order is the binary layout.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.UMRR
{
	#region PC_STG_TARGET
	/// <summary>
	/// Stationary grid target. The 16 sensor entries line up with PC_STG_GRID.as_stgSensor by
	/// index.
	/// </summary>
	public struct PC_STG_TARGET
	{
		[Description("Tot Cell Idx")]
		public UInt32					u32_stgCellIndex;
		[Description("Cell Idx")]
		public PC_STG_INDEX				s_stgCellIndex;
		[Description("STG CS")]
		public PC_CS_POS_CART			s_stgCsPos;
		[Description("Vehicle CS")]
		public PC_CS_POS_CART			s_vehicleCsPpos;
		/// <summary>
		/// Must hold exactly 16 elements when marshalled. A shorter array fails and a longer one is
		/// cut off.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
		[Description("Sensor")]
		public PC_STG_TARGET_UMRR[]		as_tgtSensorProps;
		[Description("Cell")]
		public PC_STG_CELL				s_stgCell;
	};//PC_STG_TARGET;
	#endregion

	#region PC_STG_TARGET_UMRR

	/// <summary>
	/// Per-sensor view of one grid target: Cartesian and spherical position plus a speed.
	/// </summary>
	public struct PC_STG_TARGET_UMRR
	{
		[Description("CS")]
		public PC_CS_POS_CART				s_posCart;
		[Description("Sph")]
		public PC_CS_POS_SPH_AZEL_DEG		s_posSph;
		[Description("Speed|MeterPerSecond")]
		public Single						f32_speed;
	};
	#endregion

}
