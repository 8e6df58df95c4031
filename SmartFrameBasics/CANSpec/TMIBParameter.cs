/*
 * Holds the numeric codes used to address TMIB parameters: action codes that select a parameter
 * group, count limits, status flag bits and per-group parameter numbers. A parameter number only
 * has meaning together with its action, because values repeat across groups. For example, 0x04 is
 * BaudrateCh0, TargetPort and NEMATS2_SensorTriggerMask_Low. Everything here is a compile-time
 * constant or a static list, so there is no state and no call order.
 */
using System;
using System.Collections.Generic;

namespace SmartFrame.Basic.CANSpec
{
	public static class TMIBParameter
	{
		/// <summary>
		/// Action codes form the first item of every (action, parameter) pair, such as Common =
		/// 0x0109.
		/// </summary>
		public static class Action
		{
			public const int Control = 0x0104;
			public const int RTC = 0x0107;
			public const int Ethernet = 0x0108;
			public const int Common = 0x0109;
			public const int RelayMap = 0x010A;
			public const int Settings = 0x010B;
			public const int SensorOutput = 0x0110;
		}
		public static class Limits
		{
			/// <summary>
			/// The v2 and v3 sensor limits evaluate to 12, three times the 4 of
			/// MaxNofSensorsPerTMIB.
			/// </summary>
			public const int MaxNofTMIBs = 4;
			public const int MaxNofRelayOutputGPIO = 16;
			public const int MaxNofRelayOutputSDLC = 64;
			public const int MaxNofSensorsPerTMIB = 4;
			public const int MaxNofSensorsPerTMIBv2 = 4 * 3;
			public const int MaxNofSensorsPerTMIBv3 = 4 * 3;
		}
		public static class Values
		{
			/// <summary>
			/// The flags from FlagsStatus up are single bits, meant to be combined with OR and
			/// tested with AND. FlagsBase, FlagsBaseExt, FlagsRecorder and FlagsDefault are
			/// combinations.
			/// </summary>
			public const int DeviceIDOffset = 0x30;//48
			public const int FlagsNone = 0x00;
			public const int FlagsStatus = 0x01;
			public const int FlagsTime = 0x02;
			public const int FlagsFWVersion = 0x04;
			public const int FlagsSN = 0x08;
			public const int FlagsTemperature = 0x10;
			public const int FlagsEthernetStatus = 0x20;
			public const int FlagsTaskStatus = 0x80;
			public const int FlagsDataRecorderStatus = 0x1000;
			/// <summary>
			/// Evaluates to 0x01 | 0x02 | 0x04 | 0x08 = 0x0F. FlagsRecorder below is 0x0F | 0x10 |
			/// 0x1000 = 0x101F.
			/// </summary>
			public const int FlagsBase = TMIBParameter.Values.FlagsStatus | TMIBParameter.Values.FlagsTime | TMIBParameter.Values.FlagsFWVersion | TMIBParameter.Values.FlagsSN;
			public const int FlagsBaseExt = 0xF0;
			public const int FlagsRecorder = 0x101F;
			public const int FlagsDefault = 0xDFF;
		}
		/// <summary>
		/// Each tuple is (action code, parameter number). A lookup has to match both items, since
		/// Tuple equality compares its components. The entries name constants declared further
		/// down, which C# allows because they are constants.
		/// </summary>
		public static readonly List<Tuple<int, int>> ForbiddenTMIBV2Parameter = new List<Tuple<int, int>>
		{
			new Tuple<int, int>(Action.Common, TargetIPAdrress),
			new Tuple<int, int>(Action.Common, SubnetMask),
			new Tuple<int, int>(Action.Common, Gateway),
			new Tuple<int, int>(Action.Common, ServerMode),
			new Tuple<int, int>(Action.Common, EthernetUserInterface),
			new Tuple<int, int>(Action.Common, EthernetSensorTargetIPAddress),
			new Tuple<int, int>(Action.Common, 0x106),
			new Tuple<int, int>(Action.Common, 0x206),
			new Tuple<int, int>(Action.Common, 0x306),
			new Tuple<int, int>(Action.Common, ResetUMRRAutodetection),
			new Tuple<int, int>(Action.Control, InterfaceConfigure),
			new Tuple<int, int>(Action.Settings, BaudrateCh0),
			new Tuple<int, int>(Action.Settings, TransmitmodeCh0),
		};

		//[Control]
		public const int StatusOutputFlags = 0x25;

		//[RelayMap]
		public const int RelayMapSDLC = 0x00;
		public const int RelayMapGPIO = 0x01;

		//[SensorOutput]
		public const int SensorSerialMapping = 0x02;

		//[Settings]
		public const int BaudrateCh0 = 0x04;
		public const int InvertGPIO = 0x09;
		/// <summary>
		/// Code that uses the obsolete names compiles with a warning that points to the
		/// replacement. The replacement values differ (0x08 versus 0x10, 0x0A versus 0x11), so
		/// switching names changes the number used.
		/// </summary>
		[Obsolete("Use EnableGPIOOutput")]
		public const int ActivateNemaTS1 = 0x08;
		[Obsolete("Use EnableSDLCUpdate")]
		public const int ActivateNemaTS2 = 0x0A;
		public const int ActivateBIUID08 = 0x0B;
		public const int EnableGPIOOutput = 0x10;
		public const int EnableSDLCUpdate = 0x11;
		public const int NEMATS1_SensorTriggerMask = 0x03;
		public const int NEMATS2_SensorTriggerMask_Low = 0x04;
		public const int NEMATS2_SensorTriggerMask_High = 0x05;
		public const int RelayAssignmentSDLCID08 = 0x12;
		public const int RelayAssignmentSDLCID09 = 0x13;
		public const int RelayAssignmentSDLCID10 = 0x14;
		public const int RelayAssignmentSDLCID11 = 0x15;
		public const int RelayAssignmentGPIO = 0x16;
		public const int TransmitmodeCh0 = 0x17;
		public const int TransmitmodeCh1 = 0x18;
		public const int TransmitmodeCh2 = 0x19;
		public const int TransmitmodeCh3 = 0x1A;
		public const int SaveToEEPROM = 0x1E;

		//[Common]
		public const int IPAdrress = 0x0;
		public const int TargetIPAdrress = 0x1;
		public const int SubnetMask = 0x2;
		public const int Gateway = 0x3;
		public const int TargetPort = 0x4;
		public const int ServerMode = 0x6;
		public const int EthernetUserInterface = 0x8;
		public const int EthernetSensorTargetIPAddress = 0x9;
		public const int EthernetSensorSubnetMask = 0xA;
		public const int EthernetSensorGateway = 0xB;
		public const int EthernetSensorPort = 0xC;
		public const int EthernetSensorMode = 0xD;
		public const int EthernetSensorInterface = 0xE;
		
		public const int NofUMRR = 0x00;
		public const int DeviceID = 0x01;


		//[Control]
		public const int InterfaceConfigure = 0x20;

		//[RTC]
		public const int RTCSecond = 0x00;
		public const int SetRTC = 0x28;

		//[Settings]
		public const int ResetStellares = 0x00;
		public const int ResetATXMega = 0x01;
		public const int ResetUMRRAutodetection = 0x15;
		public const int ResetEEPROM = 0x23;

		public const int LEDDisplayPage = 0x1C;
		public const int LEDDisplayPageUpdate = 0x1D;

		public const int Activation = 0x0;
	}
}
