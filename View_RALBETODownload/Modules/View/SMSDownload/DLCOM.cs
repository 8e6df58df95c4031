namespace SmartFrame.Modules.View.SMSDownload
{
	/// <summary>
	/// Download handling (OC) opcodes
	/// </summary>
	enum DLCOM
		{
		// for calculating protocol checksums:
		NotCryptedParNo		= SendAddressAct,
		/// <summary>
		/// NotCryptedParNo aliases SendAddressAct, so both have the value 0.
		/// </summary>
		CryptedParNo		= 1,

		SendAddressAct		= 0,
		DSPToLoadSequAct	= 3,
		DSPDoFlashAct		= 4,
		DSPToDLModeAct		= 6,
		BlockEndAct			= 7,
		BreakDLAct			= 8,

		SendAddressPar			= 16,
		BlockEndPar				= 17,
		/// <summary>
		/// Alternative block-end parameter code.
		/// </summary>
		BlockEndPar_V043		= 18,
		}
}
