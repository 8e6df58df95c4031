/*
 * Holds the settings of a serial-port hardware module as typed properties over the inherited
 * settingsList dictionary, each stored under its own property name. Most properties read through
 * GetValue with a default and write through SetValue. The others read and write settingsList
 * directly and compare before writing, so NotifyPropertyChanged fires only on a real change. The
 * ComPorts getter turns a numeric COMPort entry into a port name and otherwise falls back to the
 * first port on the machine. Both constructors run SetDLLInfo, which fills in a name and colour
 * when missing, and SetInterfaceInfoList registers one input and two outputs.
 */
using SmartFrame.Basic;
using SmartFrame.Generic.TypeConverters;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;

namespace SmartFrame.App.Settings.Module.HW
{
	[Serializable]
	public class CANRS232Settings : IOModuleSettings
	{
		/// <summary>
		/// Category names that match the literal strings passed as the third HMIProperty argument
		/// below.
		/// </summary>
		private const string MessageSendingCategory = "MessageSending";

		private const string ChannelCategory = "Channel";

		private const string SerialPortCategory = "SerialPort";

		private const string LogFileEntriesCategory = "LogFileEntries";

		/// <summary>
		/// Default the getter returns when no OutputBuffersize entry is stored.
		/// </summary>
		private const UInt16 OutputBuffersize_DefaultValue = 10;
		[HMIProperty(BrowsableMode.Always, typeof(CANRS232Settings), "MessageSending", "OutputBuffersize", "OutputBuffersize")]
		public UInt16 OutputBuffersize
		{
			get {	return GetValue<UInt16>(OutputBuffersize_DefaultValue);	}
			set	 {	SetValue(value);								  		}
		}

		private const byte ChannelNrOffset_DefaultValue = 0;
		[HMIProperty(BrowsableMode.Always, typeof(CANRS232Settings), "Channel", "ChannelNrOffset", "ChannelNrOffset")]
		public byte ChannelNrOffset
		{
			get	
			{
				return GetValue<byte>(ChannelNrOffset_DefaultValue);
			}
			set 
			{
				// CheckSettings runs before the entry is read and cast to byte, so the comparison
				// has a stored value to work on. An equal value returns early with no change
				// notification.
				CheckSettings("ChannelNrOffset", ChannelNrOffset_DefaultValue);
				if ((byte)settingsList["ChannelNrOffset"] == value)
					return; 
				settingsList["ChannelNrOffset"] = value;
				NotifyPropertyChanged("ChannelNrOffset");
			}
		}

		[HMIProperty(BrowsableMode.Always, typeof(CANRS232Settings), "SerialPort", "Baudrate", "Baudrate")]
		public RS232Timing Baudrate
		{
			get
			{
				return GetValue<RS232Timing>(RS232Timing.Baud_115200);
			}
			set
			{
				// Follows the same compare-then-notify pattern as ChannelNrOffset, with 115200
				// baud as the default.
				CheckSettings("Baudrate", RS232Timing.Baud_115200);
				if ((RS232Timing)settingsList["Baudrate"] == value)
					return;
				settingsList["Baudrate"] = value;
				NotifyPropertyChanged("Baudrate");
			}
		}

		[HMIProperty(BrowsableMode.Always, typeof(CANRS232Settings), "SerialPort", "ComPorts", "ComPorts", TypeConverter = typeof(ComPortListTypeConverter))]
		public string ComPorts
		{
			get
			{
				// When only a numeric COMPort entry exists, it is turned into a port name. The
				// text after the first three characters of each system port name is parsed, so
				// "COM3" gives 3 and matches a stored 3. If nothing matches, the entry stays
				// empty.
				if (!settingsList.ContainsKey("ComPorts") && settingsList.ContainsKey("COMPort"))
				{
					byte com = (byte)settingsList["COMPort"];
					settingsList["ComPorts"] = string.Empty;
					string[] _comPorts = SerialPort.GetPortNames();
					foreach (string port in _comPorts)
					{
						// A port name whose suffix is not a number from 0 to 255 makes
						// Convert.ToByte throw here.
						byte comPort = Convert.ToByte(port.Substring(3).Trim());
						if (comPort == com)
						{
							settingsList["ComPorts"] = port;
							break;
						}
					}
				}
				CheckSettings("ComPorts", string.Empty);
				
				// An empty entry is replaced by the first port SerialPort.GetPortNames reports,
				// and that choice is stored. With no ports present, the getter returns the empty
				// string.
				if ((string)settingsList["ComPorts"] == string.Empty)
				{
					string[] prts = SerialPort.GetPortNames();
					if (prts.Length > 0)
					{
						settingsList["ComPorts"] = prts[0];
					}
				}
				return (string)settingsList["ComPorts"];

			}
			set
			{
				// Writes directly, with no comparison and no change notification.
				settingsList["ComPorts"] = value;
			}
		}

		private const bool RTSEnabled_DefaultValue = true;
		[HMIProperty(BrowsableMode.Always, typeof(CANRS232Settings), "SerialPort", "RTSEnabled", "RTSEnabled", TypeConverter = typeof(LocalizedBooleanYesNoConverter))]
		public bool RTSEnabled
		{
			get { return GetValue<bool>(RTSEnabled_DefaultValue); }
			set
			{
				CheckSettings("RTSEnabled", RTSEnabled_DefaultValue);
				if ((bool)settingsList["RTSEnabled"] == value)
					return;
				settingsList["RTSEnabled"] = value;
				NotifyPropertyChanged("RTSEnabled");
			}
		}

		private const ushort TimeOutBetweenRepetitions_DefaultValue = 700;
		[HMIProperty(BrowsableMode.Always, typeof(CANRS232Settings), "MessageSending", "TimeOutBetweenRepetitions", "TimeOutBetweenRepetitions")]
		public UInt16 TimeOutBetweenRepetitions
		{
			get	{	return GetValue<UInt16>(TimeOutBetweenRepetitions_DefaultValue);	}
			set	 {	SetValue(value);								  					}
		}

		private const UInt16 DownloadDelay_DefaultValue = 50;
		[HMIProperty(BrowsableMode.AdvancedOnly, typeof(CANRS232Settings), "MessageSending", "DownloadDelay", "DownloadDelay")]
		public UInt16 DownloadDelay
		{
			get { return GetValue<UInt16>(DownloadDelay_DefaultValue); }
			set { SetValue(value); }
		}

		private const int BlockLength_DefaultValue = 140;
		[HMIProperty(BrowsableMode.Always, typeof(CANRS232Settings), "MessageSending", "BlockLength", "BlockLength")]
		public int BlockLength
		{
			get { return GetValue<int>(BlockLength_DefaultValue); }
			set { SetValue(value); }
		}

		private const UInt16 NrOfRepetition_DefaultValue = 5;
		[HMIProperty(BrowsableMode.Always, typeof(CANRS232Settings), "MessageSending", "NrOfRepetition", "NrOfRepetition")]
		public UInt16 NrOfRepetition
		{
			get	{	return GetValue<UInt16>(NrOfRepetition_DefaultValue);	}
			set	 {	SetValue(value);								  		}
		}

		private const bool WriteRecvBytesToLogFile_DefaultValue = false;
		[HMIProperty(BrowsableMode.Always, typeof(CANRS232Settings), "LogFileEntries", "WriteRecvBytesToLogFile", "WriteRecvBytesToLogFile")]
		public bool WriteRecvBytesToLogFile
		{
			get { return GetValue<bool>(WriteRecvBytesToLogFile_DefaultValue); } 
			set	{ SetValue(value); }
		}

		/// <summary>
		/// Uses the standard ComponentModel attributes rather than HMIProperty. Like RepeaterMode,
		/// its setter stores the value without a change notification.
		/// </summary>
		[System.ComponentModel.Category("Sniffer Mode")]
		[System.ComponentModel.Description("Start/End pattern of messages send from pc to sensor are interpreted.")]
		[System.ComponentModel.Browsable(true)]
		public bool ReceiveSentMessages
		{
			get { CheckSettings("ReceiveSentMessages", false); return (bool)settingsList["ReceiveSentMessages"]; }
			set { CheckSettings("ReceiveSentMessages", false); settingsList["ReceiveSentMessages"] = value; }
		}

		[System.ComponentModel.Category("Repeater Mode")]
		[System.ComponentModel.Description("Start/End pattern of messages to send are equal to the sensors patterns. No reply check is done.")]
		[System.ComponentModel.Browsable(true)]
		public bool RepeaterMode
		{
			get { CheckSettings("RepeaterMode", false); return (bool)settingsList["RepeaterMode"]; }
			set { CheckSettings("RepeaterMode", false); settingsList["RepeaterMode"] = value; }
		}
		public CANRS232Settings()
		{
			SetDLLInfo();
		}

		public CANRS232Settings(ModuleSettings moduleSettings)
		{
			// SetDLLInfo runs before the passed SettingsList is assigned.
			SetDLLInfo();
			SettingsList = moduleSettings.SettingsList;
		}

		protected override void SetDLLInfo()
		{
			base.SetDLLInfo();
			moduleType = "HW";
            // A missing or blank name gets the placeholder text and an empty colour gets
            // LightSkyBlue, so values already set are kept.
            if (string.IsNullOrWhiteSpace(settingsList["Name"] as string))
            {
                settingsList["Name"] = "${string_HWRS485}";
			}
			if ((Color)settingsList["ModuleRectColor"] == Color.Empty)
			{
				settingsList["ModuleRectColor"] = Color.LightSkyBlue;
			}
			description = "CANRS232 HW API";
			SetAttributeCustom("ReceiveSentMessages");
			SetAttributeCustom("WriteRecvBytesToLogFile");
			SetAttributeCustom("RepeaterMode");
		}

		/// <summary>
		/// Appends one input interface and then two output interfaces to the stored
		/// InterfaceInfoList.
		/// </summary>
		protected override void SetInterfaceInfoList()
		{
			((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));
			((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
			((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));
		}

		/// <summary>
		/// Each member's value equals its baud rate, so casting Baud_57600 to int yields 57600.
		/// </summary>
		public enum RS232Timing
		{
			Baud_19200 = 19200,
			Baud_28800 = 28800,
			Baud_57600 = 57600,
			Baud_86400 = 86400,
			Baud_115200 = 115200,
			Baud_230400 = 230400,
			Baud_460800 = 460800,
			Baud_921600 = 921600
		}
	}
}
