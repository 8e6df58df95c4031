namespace SmartFrame.Modules.View.SMSDownload
{
	/// <summary>
	/// Response to a request of DSP (of a Bumper) for checking the validity of a flash-block which resides in internal Bumper-RAM
	/// </summary>
	struct BumperDSPEcho
	{
		/// <summary>
		/// Committed CRC matches? 0 = Data validity error; 1 = Not OK
		/// </summary>
		public uint CRC;

		/// <summary>
		/// Data transmission: Bumper CPU -> Bumper DSP error code (Bit 23..0):
		/// Bit4  = NoToDSP = Erro code 0x00001x; MasterDataRequest must be sent (0x00011) 
		/// Bit1  = Not used
		/// Bit16 = Not used
		/// Bit12 = Not used
		/// Bit8  = Not used
		/// 
		/// Data transmission: Bumper DSP -> Bumper CPU error code (Bit 23..0):
		/// Bit4  = chksum error; the received data is false block should be send (0x00010)
		/// Bit1  = Data command is not accepted, try again
		/// Bit16 = Not used
		/// Bit12 = Not used
		/// Bit8  = Not used
		/// </summary>
		public uint BumperError;

		/// <summary>
		/// Data transmission error code: DSP -> PC (LAN Port), values:
		/// Bit4  = chksum error; the received data is false block should be send (0x00010)
		/// Bit1  = Data command is not accepted, try again
		/// Bit16 = Not used
		/// Bit12 = Not used
		/// Bit8  = Not used
		/// </summary>
		public uint EthernetError;
	}
	/// <summary>
	/// Negative values are not sent by the DSP; Reserved and Unknown are used on the host side
	/// only.
	/// </summary>
	public enum DSPStatus : int
	{
		Reserved = -2,
		Unknown = -1,

		Normal = 0,
		ReadyForDataReception = 1,
		ReceivedEndOfBlock = 2,
		FlashProcessSuccessful = 3,
		BreakInitated = 4,
		ErrorChangingID = 5,
		AppPasswordNotFoundOrWrong = 6,
		ErrorInDataBlock = 7,

		MemoryTestError = 0x10,
		ClockError = 0x11,
		PowerOn = 0xfe
	};
}
