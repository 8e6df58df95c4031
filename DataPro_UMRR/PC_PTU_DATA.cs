using System.ComponentModel;

namespace SmartFrame.Modules.DataPro.UMRR
{
	#region PC_PTU_DATA
	/// <summary>
	/// Pan-tilt angles in degrees, nested in every raw target record.
	/// </summary>
	public struct PC_PTU_DATA
	{
		[Description("Azimuth|DEG")]
		public float f32_azimuth;              // current azimuth angle [deg]
		[Description("Elevation|DEG")]
		public float f32_elevation;            // current elevation angle [deg]
		[Description("Azimuth error|DEG")]
		public float f32_azimuth_err;          // current azimuth error  [deg]
		[Description("Elevation error |DEG")]
		public float f32_elevation_err;        // current elevation error  [deg]
	}
	#endregion
}
