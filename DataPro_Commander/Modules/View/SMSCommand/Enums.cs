using System.ComponentModel;
using SmartFrame.Basic;

namespace SmartFrame.Modules.View.SMSCommand
{
	[ResourceManagerName("SmartFrame.Modules.View.SMSCommand.Properties.Resources")]
	[TypeConverter(typeof(SFResourceEnumConverter))]
	public enum CmdParameterTypes
	{
		UnknownParType = -1,
		WriteInt = 0,
		WriteVirtualFloat = 1,
		ReadInt = 2,
		ReadVirtualFloat = 3,
		WriteReadInt = 4,
		WriteReadVirtualFloat = 5,
		/// <summary>
		/// The values 6 and 7 are not used, so the numbering jumps from 5 to 8.
		/// </summary>
		ReadIntSecurity1G = 8,
		ReadVirtualFloatSecurity1G = 9,
		WriteIEEE754Float = 10,
		ReadIEEE754Float = 11,
		WriteReadIEEE754Float = 12,
	}

	[ResourceManagerName("SmartFrame.Modules.View.SMSCommand.Properties.Resources")]
	[TypeConverter(typeof(SFResourceEnumConverter))]
	public enum DataTypes
	{
		Int = 0,
		VirtualFloat = 1,
		IEEE754Float = 2,
		int8 = 10,
		uint8 = 11,
		int16 = 12,
		uint16 = 13,
		uint32 = 14,
		int64 = 15,
		uint64 = 16,
		f64 = 17,
		f32 = 2,
		int32 = 0,
		CommandDefault = 14,
		/// <summary>
		/// 255 marks an invalid format and sits outside the numbered range.
		/// </summary>
		invalid = 255,

		// Types of their own other versions add: Boolean, and display or meta types sent as format 0.
		Boolean = 18,
		Void = 19,
		ValueMap = 20,
		Unit = 21,
		Bus = 22,
		range = 23,
	}

	[ResourceManagerName("SmartFrame.Modules.View.SMSCommand.Properties.Resources")]
	[TypeConverter(typeof(SFResourceEnumConverter))]
	public enum MessageType
	{
		Command        = 0,
		Status         = 1,
		ParameterWrite = 2,
		ParameterRead  = 3,
		ParameterWriteRead  = 4,

		// Kinds of their own the commander uses.
		Read_With_Reason = 5,
		Write_With_Reason = 6,
		Signature = 7,
		UAT_Print_v4 = 8,
		UAT_Question_v4 = 9,
		SMS_SET = 10,
		SMS_SET_REPLY = 11,
		// Name the CAN recorder uses for an action the device does not answer.
		NoReturnMessageExpected = 12,
		// Kinds the TMEM configurator names.
		Assignment = 13,
		COMMAND = 14,
		DaemonQuery = 15,
		DaemonSetting = 16,
		EXECUTE_NORESPONSE = 17,
		G = 18,
		GET = 19,
		GET_REQUEST = 20,
		GET_RESPONSE = 21,
		GetUAT = 22,
		GetUATFromNVM = 23,
		None = 24,
		QUERY = 25,
		Query = 26,
		READ_ONLY = 27,
		READ_WRITE = 28,
		Request = 29,
		RequestParameter = 30,
		SET = 31,
		SET_AND_QUERY = 32,
		SET_REQUEST = 33,
		Set = 34,
		SetUAT = 35,
		SetUATToNVM = 36,
		TRIGGER = 37,
		TRIGGER_RESPONSE = 38,
		TYPE_16BIT = 39,
		UATGetExt = 40,
		UATRead = 41,
		UATReadAck = 42,
		UATSet = 43,
		UATSetExt = 44,
		UATWriteAck = 45,
		WriteConfiguration = 46,
		WriteToolCommand = 47,
		read = 48,
		smGet = 49,
		smSet = 50,
		write = 51
	}

	[ResourceManagerName("SmartFrame.Modules.View.SMSCommand.Properties.Resources")]
	[TypeConverter(typeof(SFResourceEnumConverter))]
	public enum UATFormatVersions
	{
		UATv1 = 0,
		UATv2 = 1,
		UATv3 = 2,
		UATv4 = 3,

		// Formats of their own: SMS is the interface (section) format, UATv0 no version yet.
		SMS = 4,
		UATv0 = -1,
	}

	[ResourceManagerName("SmartFrame.Modules.View.SMSCommand.Properties.Resources")]
	[TypeConverter(typeof(SFResourceEnumConverter))]
	public enum ReadWriteModes
	{
		/// <summary>
		/// These values are compared by name in the command handler, so renumbering them changes no
		/// logic there.
		/// </summary>
		Write = 0,
		WriteRead = 1,
		ReadOnly = 2,

		// Modes of their own the commander uses (undefined also the sequence editor).
		SignatureRequest = 3,
		Detect = 4,
		undefined = -1,
		// The TMEM configurator: execute a command and read back its result or answer.
		ExecuteAndReturn = 5,
		ExecuteAndReturnAnswer = 6
	}
}
