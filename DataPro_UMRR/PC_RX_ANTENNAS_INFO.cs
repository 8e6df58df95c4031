using System.Runtime.InteropServices;

namespace SmartFrame.Modules.DataPro.UMRR
{
	#region PC_RX_COMPLEX_ANTENNA_INFO

	public struct PC_RX_COMPLEX_ANTENNA_INFO
	{
		public ushort u16_iChannelIndex; //index of the I channel		
		public ushort u16_qChannelIndex; //index of the Q channel		
	}
	#endregion

	#region PC_RX_REAL_ANTENNA_INFO
	public struct PC_RX_REAL_ANTENNA_INFO
	{
		public ushort u16_channel_index; //index of the RX channel
	}
	#endregion

	#region PC_RX_ANTENNAS_INFO

	/// <summary>
	/// The two ByValArrays cap both antenna kinds at 16 entries. The counts tell how many of those
	/// entries are filled.
	/// </summary>
	public struct PC_RX_ANTENNAS_INFO
	{
		public ushort u16_nofRxChannels;			//number of chanels (or Rx antennas), calibrated sources are not included!!
		public ushort u16_nof_rx_antennas;
		public ushort u16_nof_real_rx_antennas;			//real rx antennas (real, semi real, complex)
		public ushort u16_nof_complex_rx_antennas;			//complex rx antennas
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
		public PC_RX_REAL_ANTENNA_INFO[] as_real_antennas_info; //all real: semi-real and real
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
		public PC_RX_COMPLEX_ANTENNA_INFO[] as_complex_antennas_info; //complex ones
	}

	#endregion

}
