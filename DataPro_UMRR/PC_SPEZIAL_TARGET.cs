/*
 * Fixed layout of one special target: status and type codes, azimuth, range, speed, dB levels and
 * an x/y position.
 */
namespace SmartFrame.Modules.DataPro.UMRR
{
	#region PC_SPEZIAL_TARGET
	public struct PC_SPEZIAL_TARGET
	{
		public ushort u16_status;
		public ushort u16_type;
		public ushort u16_del_type;
		public float f_az_angle;
		public float f_range;
		public float f_speed;
		public float f_abs_level_db;
		public float f_threshold_db;
		public float f_pos_x;
		public float f_pos_y;
	}
	#endregion
}
