using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
	#region PC_TARGET_RXANT_DATA
	/// <summary>
	/// Doppler FFT values of one RX antenna. The labels give degrees while the field comments give
	/// radians for the phases.
	/// </summary>
	public struct PC_TARGET_RXANT_DATA
	{
		[Description("RealVFFTuncorr|||Real part of the complex Doppler FFT value (uncorrected)")]
		public float             f32_vfftUncorrReal;       // Real part of the complex Doppler FFT value (uncorrected)
		[Description("ImagVFFTuncorr|||Imaginary part of the complex Doppler FFT value (uncorrected)")]
		public float             f32_vfftUncorrImag;       // Imaginary Part of the complex Doppler FFT value (uncorrected)
		[Description("phiVFFTuncorr|Deg||Phase of the complex Doppler FFT value (uncorrected)")]
		public float             f32_VfftUncorrPhase;      // Phase[rad] of the complex Doppler FFT value (uncorrected)
		/// <summary>
		/// The difference is taken against the next antenna, P[i+1] minus P[i], so the last antenna
		/// has no partner of its own. Wrapping is not visible here.
		/// </summary>
		[Description("dPhiVFFTuncorr|Deg||Difference phase between two adjacent RX antennas (P[i+1]-P[i]) of the complex Doppler FFT value (uncorrected)")]
		public float             f32_VfftUncorrDiffPhase;  // Difference Phase[rad] between two adjacent RX antennas (P[i+1]-P[i]) of the complex Doppler FFT value (uncorrected)
		[Description("AbsVFFTuncorr|||Absolute value of the complex Doppler FFT value (uncorrected)")]
		public float             f32_vfftUncorrAbsVal;     // Absolute value of the complex Doppler FFT value (uncorrected)
		[Description("AbsVFFTuncorr|dB||Absolute value of the complex Doppler FFT value (uncorrected)")]
		public float             f32_vfftUncorrAbsValDb;   // Absolute value [Db]of the complex Doppler FFT value (uncorrected)
		/// <summary>
		/// A ratio A[i+1]/A[i], for example 2/4 = 0.5, which is about -6 dB as an amplitude ratio.
		/// </summary>
		[Description("AbsRatioVFFTuncorr|||Ratio of the absolute values between two adjacent RX antennas (A[i+1]/A[i]) of the complex Doppler FFT value (uncorrected)")]
		public float             f32_vfftUncorrAbsValRatio;  // Ratio of the absolute values between two adjacent RX antennas (A[i+1]/A[i]) of the complex Doppler FFT value (uncorrected)
		[Description("AbsRatioVFFTuncorr|dB||Ratio of the absolute values between two adjacent RX antennas (A[i+1]/A[i]) of the complex Doppler FFT value (uncorrected)")]
		public float             f32_vfftUncorrAbsValRatioDb;// Ratio of the absolute values[Db] between two adjacent RX antennas (A[i+1]/A[i]) of the complex Doppler FFT value (uncorrected)
	}
	#endregion

	#region PC_TARGET_SEQ_DATA
	/// <summary>
	/// One sequence block with exactly 12 antenna entries.
	/// </summary>
	public struct PC_TARGET_SEQ_DATA
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
		[Description("RxAnt")]
		public PC_TARGET_RXANT_DATA[]	as_rxAntData;
	}
	#endregion
}
