/*
 * Wraps sensor settings and RS-485 COM port settings in bindable helper objects for the RS-485
 * settings wizard page, and defines the maintenance and installation variants of that page.
 * SelectedSensorHelper reads and writes the baud rate straight through to its SensorSettings,
 * while channel, port, mapping, state and selection values live in its own fields and raise change
 * notifications for binding. ActiveCOMPortHelper decides once, when it is constructed, whether a
 * port can be reset. The two page subclasses differ only in which page type Buddy pairs them with
 * for a given config mode and in how Status hides or shows them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.App.Forms.Connection;
using SmartFrame.WPF.Controls;
using SmartFrame.Modules.View.TMEMConfigurator.ContextMenus;
using Newtonsoft.Json.Linq;
using System.Windows.Markup;
namespace SmartFrame.Modules.View.TMEMConfigurator.ToolWizard
{
	/// <summary>
	/// Per-sensor row model; Settings is fixed at construction and is the only state it shares with
	/// the rest of the configurator, while every other value is kept in local fields.
	/// </summary>
	public class SelectedSensorHelper : INotifyPropertyChangedImpl
	{
		private int previousrs485baudrate;
		private string channelstr;
		private string comport;
		private string devicemapping;
		private string channelstate;
		private System.Windows.Media.Brush channelstatecolor = Brushes.Orange;
		private bool differentbaudrate;
		/// <summary>
		/// Defaults to the 115200 entry, the same rate that ActiveCOMPortHelper treats as not
		/// resetable.
		/// </summary>
		private RS485ConnectionSettings.RS485Baudrates rs485comportitem = RS485ConnectionSettings.RS485Baudrates._115200;
		private bool sensorselected;
		private bool sensorselectable;

		// Is MOXA controlled sensor?
		private bool ismoxa;

		// If Header, COM port read only and no button
		private bool isheader;

		public SelectedSensorHelper(SensorSettings s)
		{
			Settings = s;
		}

		public SensorSettings Settings { get; private set; }

		/// <summary>
		/// There is no local copy: the value is stored in Settings.RS485Baudrate, so writes change
		/// the underlying sensor settings immediately.
		/// </summary>
		public int RS485BaudRate
		{
			get
			{
				return Settings.RS485Baudrate;
			}
			set
			{
				Settings.RS485Baudrate = value;
				NotifyPropertyChanged("RS485BaudRate");
			}
		}

		/// <summary>
		/// Plain storage with no change notification, so bindings do not refresh when it is set.
		/// </summary>
		public int PreviousRS485BaudRate
		{
			get
			{
				return previousrs485baudrate;
			}
			set
			{
				previousrs485baudrate = value;
			}
		}

		/// <summary>
		/// The setter adds the prefix, so assigning "3" reads back as "CH3", and assigning that
		/// read value again would give "CHCH3".
		/// </summary>
		public string ChannelStr
		{
			get
			{
				return channelstr;
			}
			set
			{
				channelstr = "CH" + value;
				NotifyPropertyChanged("ChannelStr");
			}
		}

		/// <summary>
		/// Raises DeviceMapping rather than COMPort because DeviceMapping's getter includes the
		/// port; assigning an unchanged value raises nothing.
		/// </summary>
		public string COMPort
		{
			get
			{
				return comport;
			}
			set
			{
				if (comport != value)
				{
					comport = value;
					NotifyPropertyChanged("DeviceMapping");
				}
			}
		}

		public string HMIname
		{
			get
			{
				return Settings.HMIName;
			}
		}

		/// <summary>
		/// Puts "0x" in front of the SerialNumber text without converting it.
		/// </summary>
		public string SerialString
		{
			get
			{
				return "0x" + Settings.SerialNumber;
			}
		}

		/// <summary>
		/// The getter joins the stored mapping and the port with a space, e.g. mapping "A" and port
		/// "COM4" give "A COM4"; a null port leaves a trailing space, as in "A ".
		/// </summary>
		public string DeviceMapping
		{
			get
			{
				return devicemapping + " " + COMPort;
			}
			set
			{
				devicemapping = value;
				NotifyPropertyChanged("DeviceMapping");
			}
		}

		public string ChannelState
		{
			get
			{
				return channelstate;
			}
			set
			{
				if (channelstate != value)
				{
					channelstate = value;
					NotifyPropertyChanged("ChannelState");
				}
			}
		}

		public System.Windows.Media.Brush ChannelStateColor
		{
			get
			{
				return channelstatecolor;
			}
			set
			{
				if (channelstatecolor != value)
				{
					channelstatecolor = value;
					NotifyPropertyChanged("ChannelStateColor");
				}
			}
		}

		public bool DifferentBaudRate
		{
			get
			{
				return differentbaudrate;
			}
			set
			{
				if (differentbaudrate != value)
				{
					differentbaudrate = value;
					NotifyPropertyChanged("DifferentBaudRate");
				}
			}
		}

		public RS485ConnectionSettings.RS485Baudrates RS485ComPortItem
		{
			get
			{
				return rs485comportitem;
			}
			set
			{
				rs485comportitem = value;
				NotifyPropertyChanged("RS485ComPortItem");
			}
		}

		public bool SensorSelected
		{
			get
			{
				return sensorselected;
			}
			set
			{
				sensorselected = value;
				NotifyPropertyChanged("SensorSelected");
			}
		}

		public bool SensorSelectable
		{
			get
			{
				return sensorselectable;
			}
			set
			{
				sensorselectable = value;
				NotifyPropertyChanged("SensorSelectable");
			}
		}

		// Is MOXA controlled sensor?
		public bool IsMoxa
		{
			get
			{
				return ismoxa;
			}
			set
			{
				ismoxa = value; NotifyPropertyChanged("IsMoxa"); 
			}
		}

		// If Header, COM port read only and no button
		public bool IsHeader
		{
			get
			{
				return isheader;
			}
			set
			{
				isheader = value;
			}
		}
	}

	/// <summary>
	/// Row model for one RS-485 COM port; COMPortResetable is derived once from the port's baud
	/// rate and changes later only when it is set explicitly.
	/// </summary>
	public class ActiveCOMPortHelper : INotifyPropertyChangedImpl
	{
		private bool comportresetable;

		private bool isheader;

		public RS485ConnectionSettings.RS485ComPortHelper COMPortSetting { get; private set; }

		public ActiveCOMPortHelper(RS485ConnectionSettings.RS485ComPortHelper portSettings)
		{
			COMPortSetting = portSettings;

			// A port at any rate other than 115200 gives true, and a port at 115200 gives false.
			if (COMPortSetting.BaudRate != RS485ConnectionSettings.RS485Baudrates._115200)
			{
				COMPortResetable = true;
			}
			else
			{
				COMPortResetable = false;
			}
		}

		public bool COMPortResetable
		{
			get
			{
				return comportresetable;
			}
			set
			{
				comportresetable = value;
				NotifyPropertyChanged("COMPortResetable");
			}
		}

		// If Header, COM port read only and no button
		public bool IsHeader
		{
			get
			{
				return isheader;
			}
			set
			{
				isheader = value;
			}
		}
	}

	public class TWRS485Settings_Maintenance : TWRS485Settings
	{
		/// <summary>
		/// The paired page type for the given mode is IWCommunicationTestProtocol in
		/// InstallationMode and null in every other mode.
		/// </summary>
		public override Type Buddy(IWizardConfigMode configMode)
		{
			if (!(configMode is InstallationMode))
				return null;
			else
				return typeof(IWCommunicationTestProtocol);
		}

		public TWRS485Settings_Maintenance(View_TMEMConfigurator Master)
			: base(Master)
		{
		}

		/// <summary>
		/// Hidden whenever the wizard runs in InstallationMode, otherwise the base status applies;
		/// Root is read as the owning Wizard to get its ConfigMode.
		/// </summary>
		public override NavigationStatus Status
		{
			get
			{
				Wizard wizard = (Root as Wizard);

				if (wizard.ConfigMode is InstallationMode)
				{
					return NavigationStatus.Hidden;
				}

				return base.Status;
			}
		}
	
	}

	public class TWRS485Settings_Installation : TWRS485Settings
	{
		/// <summary>
		/// Points back to the maintenance page in ToolsMode and returns null otherwise.
		/// </summary>
		public override Type Buddy(IWizardConfigMode configMode)
		{
			if (!(configMode is ToolsMode))
				return null;
			else
				return typeof(TWRS485Settings_Maintenance);
		}

		public TWRS485Settings_Installation(View_TMEMConfigurator Master)
			: base(Master)
		{
		}

		/// <summary>
		/// Always Available, in every config mode.
		/// </summary>
		public override NavigationStatus Status
		{
			get
			{
				return NavigationStatus.Available;
			}
		}

	}
}
