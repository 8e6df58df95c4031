using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.Xml.Serialization;
using System.ComponentModel;
using SmartFrame.Basic;

namespace SmartFrame.App.Settings.Module.HW
{
	/// <summary>
	/// Settings class LANSettings derives from IOModuleSettings
	/// </summary>
	[Serializable]
	public class LANSettings : IOModuleSettings
	{
		#region constants
		const string ServerSocketSettingsCategory = @"ServerSocketSettings";
		const string ChannelCategory = @"Channel";
        const string DownloadTimingCategory = @"DownloadTiming";

        #endregion

		#region properties
		
		/// <summary>
        /// Gets or sets the port of the server socket
		/// </summary>
		[HMIProperty(default(BrowsableMode), typeof(LANSettings), ServerSocketSettingsCategory, "Port", "Port")]
		public UInt16 Port
		{
			// Defaults to TCP port 48555 when no value is stored; the server socket binds this
			// port on all local IPv4 addresses.
			get { return (UInt16)GetValue((UInt16)48555, "Port"); }
			set { SetValue(value, "Port"); }
		}

        /// <summary>
        /// Gets or sets maximum number of LAN connections that should be accepted
        /// </summary>
        [HMIProperty(default(BrowsableMode), typeof(LANSettings), ServerSocketSettingsCategory, "MaxConnections", "MaxConnections")]
        public UInt16 MaxConnections
        {
            // Defaults to 8 when no value is stored. The accept loop in the module does not read
            // this value, so more clients than this can still be added.
            get { return (UInt16)GetValue((UInt16)8, "MaxConnections"); }
            set { SetValue(value, "MaxConnections"); }
        }

		/// <summary>
        /// Gets or sets the offset that is added to the channel numbers
		/// </summary>
		[HMIProperty(default(BrowsableMode), typeof(LANSettings), ChannelCategory, "ChannelNrOffset", "ChannelNrOffset")]
		public byte ChannelNrOffset
		{
			// Added to every channel number the module hands out. With offset 0, Numbering gives
			// CH1, CH2 and so on, and AllOnOne gives CH1. With offset 4 they become CH5, CH6 and
			// so on, and CH5.
			get { return (byte)GetValue((byte)0, "ChannelNrOffset"); }
			set { SetValue(value, "ChannelNrOffset"); }
		}

        /// <summary>
        /// Different options to assign a name for each CAN source.
        /// </summary>
        [TypeConverter(typeof(ResourceEnumConverter))]
        public enum CANChannelNumberings
        {
            /// <summary>
            /// The channel number is the client's position in the list plus one plus
            /// ChannelNrOffset. The list is kept ordered by the last IP address byte.
            /// </summary>
            Numbering = 0,              //!< All other sources are numbered 
            UseIP,                  //!< Use the IP address of the other sources (192.168.0.x -> CAN bus x)
            AllOnOne                  //!< All clients are connected with the same CAN bus
        }

        /// <summary>
        /// Gets or sets how the channel numbers are assigned to the clients
        /// </summary>
        [HMIProperty(default(BrowsableMode), typeof(LANSettings), ChannelCategory, "CANChannelNumbering", "CANChannelNumbering")]
        public CANChannelNumberings CANChannelNumbering
        {
            // Defaults to AllOnOne when no value is stored, so every client shares channel 1 +
            // ChannelNrOffset.
            get { return (CANChannelNumberings)GetValue(CANChannelNumberings.AllOnOne, "CANChannelNumbering"); }
            set { SetValue(value, "CANChannelNumbering"); }
        }

        /// <summary>
        /// Every WaitEveryXMessages a short delay is inserted when sending messages to clients. 
        /// This avoids filling the socket buffer on the client and losing messages there.
        /// </summary>
        [HMIProperty(default(BrowsableMode), typeof(LANSettings), DownloadTimingCategory, "WaitEveryXMessages", "WaitEveryXMessages")]
        public UInt16 WaitEveryXMessages
        {
            // Defaults to 10 when no value is stored. The setter also raises a change for
            // DownloadTimingCategory, and the module reacts to that name by pushing both timing
            // values to every connected client.
            get { return (UInt16)GetValue((UInt16)10, "WaitEveryXMessages"); }
            set { SetValue(value, "WaitEveryXMessages", DownloadTimingCategory); }
        }

		/// <summary>
        /// A short delay that is inserted every WaitEveryXMessages when sending messages to clients.
		/// </summary>
		[HMIProperty(default(BrowsableMode), typeof(LANSettings), DownloadTimingCategory, "WaitingPeriod", "WaitingPeriod")]
		public UInt16 WaitingPeriod
		{
			// Defaults to 7 when no value is stored. It is forwarded to each client interface
			// together with WaitEveryXMessages whenever DownloadTiming changes.
			get { return (UInt16)GetValue((UInt16)7, "WaitingPeriod"); }
			set { SetValue(value, "WaitingPeriod", DownloadTimingCategory); }
		}  
  		#endregion
  
		#region constructors

		/// <summary>
		/// The blank constructor calls the SetDLLInfo function, which sets the moduleType and the Name property
		/// afterwards, the ModuleSettings are stored in the ModuleSettings list
		/// </summary>
		public LANSettings()
            : base()
		{
            SetDLLInfo();
        }

        public LANSettings(ModuleSettings moduleSettings)
        {
            SetDLLInfo();
            // Shares the settings dictionary of the given module settings instead of copying it,
            // so changes made here are visible through both objects.
            SettingsList = moduleSettings.SettingsList;
        }

		/// <summary>
        /// The SetDLLInfo function sets the moduleType and the Name property
		/// </summary>
		protected override void SetDLLInfo()
		{
			base.SetDLLInfo();
			moduleType = "HW";							//name separator

            // Fills in the name only when none is stored, so a name loaded from saved settings is
            // kept.
            if (string.IsNullOrWhiteSpace(settingsList["Name"] as string))
            {
                // This is a resource placeholder that is resolved to the localized module name for
                // display.
                settingsList["Name"] = @"${string_HWLAN}";                      //the actual name of the DLL, displayed to the user
            }

			// Color.Empty means that no color has been stored yet. Any other stored color is left
			// unchanged.
			if ((Color)settingsList["ModuleRectColor"] == Color.Empty)
			{
                settingsList["ModuleRectColor"] = Color.GreenYellow;	//default color of the module rectangle in the PipelineEditor
			}

            description = "Receive CAN Messages over LAN and WLAN";                 //about
		}

		
        /// <summary>
        /// Add CAN input and output interface by default
        /// </summary>
        protected override void SetInterfaceInfoList()
		{
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Output));              //Add one CAN interface
            ((List<DataInterfaceInfo>)settingsList["InterfaceInfoList"]).Add(new DataInterfaceInfo(DataInterfaceInfo.InterfaceType.Input));              //Add one CAN interface
		}

        #endregion
    }
}
