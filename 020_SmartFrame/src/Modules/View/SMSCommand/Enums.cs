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

		// Response types of UAT versions 1 to 3 under the names other versions of this enum use.
		CMD_UAT_UINT8 = WriteInt,
		CMD_UAT_INT = ReadInt,
		CMD_UAT_LONG = WriteReadInt,
		CMD_uat_coarse_position = WriteVirtualFloat,
		CMD_UAT_FLOAT = ReadVirtualFloat,
		CMD_UAT_DOUBLE = WriteReadVirtualFloat,
		CMD_UAT_UINT16 = ReadIEEE754Float,
		CMD_uat_fine_position = WriteReadIEEE754Float,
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

		// Names other versions of this enum use; the last ones are types those versions add.
		F_Int = Int,
		Integer = Int,
		F_Float = VirtualFloat,
		Float = VirtualFloat,
		Single = VirtualFloat,
		FLOAT = IEEE754Float,
		UAT_Float32 = IEEE754Float,
		Double = IEEE754Float,
		ExtendedSingle = f64,
		Char = int8,
		CHAR = int8,
		Byte = uint8,
		Short = int16,
		UINT = uint32,
		UAT_Uint32 = uint32,
		UnsignedInteger = uint32,
		Int64 = int64,
		Long = int64,
		UnsignedLong = uint64,
		Boolean = 18,
		Void = 19,
		ValueMap = 20,
		Unit = 21,
		Bus = 22,
		range = 23,
		Dec = Int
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

		// The same kinds under the names other versions of this enum use, and the kinds they add.
		SMS_GET = Status,
		SMS_GET_REPLY = ParameterRead,
		SMS_REPLY = ParameterWriteRead,
		Write = ParameterWrite,
		Read = ParameterRead,
		Get = Status,
		UAT_Get_v4 = ParameterRead,
		Read_With_Reason = 5,
		Write_With_Reason = 6,
		Signature = 7,
		UAT_Print_v4 = 8,
		UAT_Question_v4 = 9,
		SMS_SET = 10,
		SMS_SET_REPLY = 11,
		// Names the download (part 037) uses for its UAT reads and the baud rate write.
		ReadVariable = ParameterRead,
		eStructRead = ParameterRead,
		ReadRS485 = ParameterWrite,
		// Names the CAN recorder (part 021) uses: a read with indices, an action the device does not answer.
		ReadIndexed = ParameterRead,
		NoReturnMessageExpected = 12
	}

	[ResourceManagerName("SmartFrame.Modules.View.SMSCommand.Properties.Resources")]
	[TypeConverter(typeof(SFResourceEnumConverter))]
	public enum UATFormatVersions
	{
		UATv1 = 0,
		UATv2 = 1,
		UATv3 = 2,
		UATv4 = 3,

		// Names other versions of this enum use; SMS is the interface (section) format, UATv0 no version yet.
		V1 = UATv1,
		V2 = UATv2,
		V4 = UATv4,
		UV_40 = UATv4,
		SMS = 4,
		UATv0 = -1,
		V0 = UATv0,
		V3 = UATv3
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

		// The same modes under the names other versions of this enum use.
		WRITE = Write,
		WO = Write,
		READ_WRITE = WriteRead,
		RW = WriteRead,
		READ = ReadOnly,
		RO = ReadOnly,
		Read = ReadOnly,
		SignatureRequest = 3,
		Detect = 4,
		undefined = -1,
		isWrite = Write
	}
}
