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
		invalid = 255
	}

	[ResourceManagerName("SmartFrame.Modules.View.SMSCommand.Properties.Resources")]
	[TypeConverter(typeof(SFResourceEnumConverter))]
	public enum MessageType
	{
		Command        = 0,
		Status         = 1,
		ParameterWrite = 2,
		ParameterRead  = 3,
		ParameterWriteRead  = 4
	}

	[ResourceManagerName("SmartFrame.Modules.View.SMSCommand.Properties.Resources")]
	[TypeConverter(typeof(SFResourceEnumConverter))]
	public enum UATFormatVersions
	{
		UATv1 = 0,
		UATv2 = 1,
		UATv3 = 2,
		UATv4 = 3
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
		ReadOnly = 2
	}
}
