using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
	#region PC_PRETRACK_GUARDRAIL
	/// <summary>
	/// Structure for guardrail estimation
	/// </summary>
	public struct PC_PRETRACK_GUARDRAIL
	{
		/// <summary>
		/// present, active, notDetected and certain are 16-bit flags, not bool, so that the
		/// marshalled size stays at two bytes each.
		/// </summary>
		public short present;
		/// <summary>
		/// 1 if guardrail is active (max range to guardrail estimation range reached)
		/// </summary>
		public short active;
		/// <summary>
		/// 1 if no guardrail is detected
		/// </summary>
		public short notDetected;
		public short nofdetections;
		/// <summary>
		/// ctr for updated range gates
		/// </summary>
		public short i16_counter;
		public short certain;
		/// <summary>
		/// lateral offset
		/// </summary>
		public float y_off;
		/// <summary>
		/// angle of estimated line
		/// </summary>
		public float beta;
		/// <summary>
		/// const offset
		/// </summary>
		public float c0;
		/// <summary>
		/// slope
		/// </summary>
		public float c1;
		/// <summary>
		/// Exactly 16 floats are marshalled, which fits a 4x4 matrix stored flat. The array must be
		/// allocated with 16 elements before marshalling.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
		public float[] P; 
		public float f_length;
		/// <summary>
		/// Both index arrays hold 8000 entries each, so they make up most of the struct size. The
		/// two arrays line up by position: entry i of ai16_sensor belongs to entry i of
		/// rtarget_index.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8000)]
		public short[] rtarget_index;   //max MAX_TGT_LISTE_SIZE targed_indices
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8000)]
		public short[] ai16_sensor;     //max MAX_TGT_LISTE_SIZE possible values for the origin of the target, 0 for mono, 1 & 2 for ego sensors respectively
	}
	#endregion
}
