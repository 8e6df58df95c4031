/*
 * Holds 600 special-target slots inline when marshalled, with u16_nof_tgts stored beside them
 * apart from that capacity.
 */
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
	public struct PC_SPEZIAL_TARGET_LIST
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 600)]
		public PC_SPEZIAL_TARGET[] as_spezial_tgt;
		public ushort u16_nof_tgts;
		public float f_sensor_pos_azimuth;
		public float f_sensor_pos_y;
		public ushort u16_inverse_angle;
	};
}
