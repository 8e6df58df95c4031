using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
	/// <summary>
	/// Struct for complex number rep with f32 values
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct PC_COMPLEX_DATA
	{
		/// <summary>
		/// Real part first, then imaginary, 8 bytes per value.
		/// </summary>
		public float f32_re;
		public float f32_im;
	}
}
