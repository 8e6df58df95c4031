using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
    /// <summary>
    /// 2D FFT detection output (DetectionData2DFFT area); its spectra are read with GetDataEx.
    /// Holds the receive antenna info of each virtual sensor and beam.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DETECTION_OUTPUT_2DFFT
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public PC_RX_ANTENNAS_INFO[] as_RxAntInfo;
    }
}
