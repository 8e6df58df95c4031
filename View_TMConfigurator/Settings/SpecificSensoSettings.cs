using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;
using SmartFrame.App.Properties;
using SmartFrame.App.Settings;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Util;

namespace SmartFrame.Modules.View.TMConfigurator.Settings
{
	/// <summary>
	/// Contains all settings related to a single sensor
	/// </summary>

	[Serializable]
	public class SpecificSensorSettings : BaseSettingsSerializable, IDevice, IBusDevice
	{
		#region fields

		static private List<UnitType> SupportedUnitTypes = Brand.ImportObject("UnitSupportedTypes") as List<UnitType>;
		
		const int CURRENT_SETTINGS_VERSION = 2;
		[System.ComponentModel.Browsable(false)]
		int SpecificSensorSettingsVersion
		{
			// Reading a missing key returns CURRENT_SETTINGS_VERSION, not an older number.
			get { return GetValue<int>(CURRENT_SETTINGS_VERSION, "SpecificSensorSettingsVersion"); }
			set { SetValue(value, "SpecificSensorSettingsVersion"); }
		}
		/// <summary>
		/// Call this after loading one from the sfsettings to update some things
		/// </summary>
		public void Update()
		{
			// This reads MeasLineSettings, LaneSettings, TriggerSettings and
			// StatisticsSetupSettings. Their getters supply defaults when a key is missing, so it
			// also runs on partly filled settings.
			AdjustTriggerSettings();
		
		}

		/// <summary>
		/// The key
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		public int Key
		{
			set { SetValue(value, "Key"); }
			get { return GetValue<int>(0, "Key"); }
		}
		/// <summary>
		/// The SensorID
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		public int SensorID
		{
			set { SetValue(value, "SensorID"); }
			get { return GetValue<int>(0, "SensorID"); }
		}

		#region IDevice implements

		/// <summary>
		/// The DeviceID
		/// </summary>
		public int DeviceID
		{
			get { 
					return SensorID; 
				}

			set { 
					SensorID = value;
				}
		}

		/// <summary>
		/// The CoprozessorID
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		public int CoProcessorID
		{
			set { SetValue(value, "CoProcessorID"); }
			//normal: GKZX-Nr + 52
			//do not change. it is used to address sensors - WKKZ no +52!
			get { 
				// The default is derived from SensorID, so SensorID 5 yields CoProcessorID 57
				// until a value is stored explicitly. Once CoProcessorID is set, later changes to
				// SensorID no longer move it.
				return GetValue<int>(SensorID + 52, "CoProcessorID"); 
				}
		}

		/// <summary>
		/// The SensorNr
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		public int SensorNr
		{
			set { SetValue(value, "SensorNr"); }
			get { return GetValue<int>(0, "SensorNr"); }
		}
		/// <summary>
		/// The BusNr
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		public int BusNr
		{
			// BusNr is kept inside SensorNetworkSettings, so replacing SensorNetworkSettings also
			// replaces the bus number.
			set { SensorNetworkSettings.BusNr=value; }
			get { return SensorNetworkSettings.BusNr; }
		}
		#endregion

		/// <summary>
		/// The ConnectedSensors list
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public List<int> ConnectedSensors
		{
			set { base.set("ConnectedSensors", value); }
			get { return base.get<List<int>>("ConnectedSensors", () => { return new List<int>(); } ); }
		}

		/// <summary>
		/// The position of the sensor
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public ClassSensorPosition SensorPosition
		{
			set { base.set("SensorPosition", value); }
			get { return base.get<ClassSensorPosition>("SensorPosition", () => { return new ClassSensorPosition(); } ); }
		}

		/// <summary>
		/// The serial number of the sensor
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public uint SerialNumber
		{
			set { SetValue(value, "SerialNumber"); }
			get { return GetValue<uint>(() => { return 0u; }, "SerialNumber"); }
		}
		
		/// <summary>
		/// True if the sensor is a TM-IB Sensor (no UnitType can be defined)
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public bool isTMIBSensor
		{
			set { SetValue(value, "isTMIBSensor"); }
			get { return GetValue<bool>(false, "isTMIBSensor"); }
		}
		/// <summary>
		/// shows the type of unit
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public UnitType UnitType
		{
			get { return (UnitType)base.get("UnitType", UnitType.UMRR_ZEN_3D); }
			set { base.set("UnitType", value); }
		}
		/// <summary>
		/// shows the type of communication
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public CommunicationType CommunicationType
		{
			set { SetValue(value, "CommunicationType"); }
			get { return GetValue<CommunicationType>(() => { return CommunicationType.Sensor; }, "CommunicationType"); }
		}
		/// <summary>
		/// Name for view
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public string Name
		{
			set { SetValue(value, "Name"); }
			get
			{
				string tmp = GetValue<string>(() => { return (string)null; }, "Name");
				if (tmp == null)
				{
				   // Without a stored name, a DeviceID of 48 or above gets the fixed "TMIB-"
				   // prefix. Lower IDs get a translated prefix. Both append Key, not SensorID.
				   if (DeviceID >= 48)
					  return "TMIB-" + Key;
				   else
						tmp = Brand.Translate("UMRR") + "-" + Key; 
				}
				return tmp;
			}
		}
			
		/// <summary>
		/// Indicates if a CoProcessor is possible to connect.
		/// This mainly affects the SensorNetwork View.
		/// </summary>
		/// <value><c>true</c> if this instance is is co processor possible; otherwise, <c>false</c>.</value>
		[System.ComponentModel.Browsable(false)]
		public bool IsCoProcessorPossible
		{
			get { return isTMIBSensor || Unit.HasCoProcessor(UnitType); }
		}
		
		/// <summary>
		/// only these unit types are suppported by this software
		/// </summary>
		/// <returns>
		/// A <see cref="List{UnitType}"/>
		/// </returns>
		public static List<UnitType> getSupportedUnitTypes()
		{
			 // If the brand provides no list, the built-in list is created once and stored in the
			 // static field. All instances then share and can modify the same list object.
			 if (SupportedUnitTypes == null)
				 SupportedUnitTypes = new List<UnitType>(){UnitType.UMRR_ZEN_3D, UnitType.TMIB_ZEN, UnitType.TMIB_ZEW, UnitType.UMRR_ZEW_AMP_8, UnitType.UMRR_ZEW_50M};
			return SupportedUnitTypes;
		}
		
		#region Settings
		
		#region alignment
		[System.ComponentModel.Browsable(false)]
		public AlignmentSettingsPerSensor AlignmentSettings
		{
		   get { return base.get<AlignmentSettingsPerSensor>("AlignmentSettings", () => { return new AlignmentSettingsPerSensor(); } ); }
		   set { base.set("AlignmentSettings", value); }
		}
		#endregion

		#region Lanes
		/// <summary>
		/// Car lane settings
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public LaneSettingsPerSensor LaneSettings
		{
		   get { return base.get<LaneSettingsPerSensor>("LaneSettings", createDefaultLaneSettings); }
		   set { base.set("LaneSettings", value); }
		}
		private LaneSettingsPerSensor createDefaultLaneSettings()
		{
			LaneSettingsPerSensor ret= new LaneSettingsPerSensor();
			// The list is cleared first so that only these two lanes are the default, whatever the
			// constructor added.
			ret.LaneList.Clear();
			ret.LaneList.Add(new Lane(0, 4, 4, 220));
			ret.LaneList.Add(new Lane(0, 0, 4, 220));
			return ret;
		}
		#endregion
				
		#region measurement lines

		/// <summary>
		/// measurement lines settings
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public MeasLineSettingsPerSensor MeasLineSettings
		{
		   get { return base.get<MeasLineSettingsPerSensor>("MeasLineSettings", createDefaultMeasLineSettings); }
		   set { base.set("MeasLineSettings", value); }
		}
		private MeasLineSettingsPerSensor createDefaultMeasLineSettings()
		{
			MeasLineSettingsPerSensor mls = new MeasLineSettingsPerSensor();
			mls.SetDefaultValues();
			return mls;
		}
		#endregion

		#region PolygonSettings

		/// <summary>
		/// polygon settings
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public PolygonSettingsPerSensor PolygonSettings
		{
		   get { return base.get<PolygonSettingsPerSensor>("PolygonSettings", createDefaultPolygonSettings); }
		   set { base.set("PolygonSettings", value); }
		}
		private PolygonSettingsPerSensor createDefaultPolygonSettings()
		{
			PolygonSettingsPerSensor mls = new PolygonSettingsPerSensor();
			mls.SetDefaultValues();
			return mls;
		}
		#endregion

		#region RelaySettings
		/// <summary>
		/// Relay settings
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public RelaySettingsPerSensor RelaySettings
		{
		   get { return base.get<RelaySettingsPerSensor>("RelaySettings", () => { return new RelaySettingsPerSensor(); }); }
		   set { base.set("RelaySettings", value); }
		}
		#endregion

		#region SensorNetworkSettings
		/// <summary>
		/// SensorNetwork settings
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public SensorNetworkSettingsPerSensor SensorNetworkSettings
		{
		   get { return base.get<SensorNetworkSettingsPerSensor>("SensorNetworkSettings", () => { return new SensorNetworkSettingsPerSensor(); } ); }
		   set { base.set("SensorNetworkSettings", value); }
		}
		#endregion

		#region StatisticsDisplaySettings
		/// <summary>
		/// Statistics Display settings per sensor
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public StatisticsDisplaySettingsPerSensor StatisticsDisplaySettings
		{
		   get { return base.get<StatisticsDisplaySettingsPerSensor>("StatisticsDisplaySettings", () => { return new StatisticsDisplaySettingsPerSensor(); } ); }
		   set { base.set("StatisticsDisplaySettings", value); }
		}
		#endregion
		
		#region StatisticsSetupSettings
		/// <summary>
		/// StatisticsSetupSettingsPerSensor
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public StatisticsSetupSettingsPerSensor StatisticsSetupSettings
		{
		   get { return base.get<StatisticsSetupSettingsPerSensor>("StatisticsSetupSettings", () => { return new StatisticsSetupSettingsPerSensor(); }); }
		   set { base.set("StatisticsSetupSettings", value); }
		}
		#endregion

		#region TriggerSettings
		/// <summary>
		/// Trigger settings per sensor
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public TriggerSettingsPerSensor TriggerSettings
		{
			get { return base.get<TriggerSettingsPerSensor>("TriggerSettings", createDefaultTriggerSettings); }
			set { base.set("TriggerSettings", value); }
		}

		private TriggerSettingsPerSensor createDefaultTriggerSettings()
		{
			TriggerSettingsPerSensor mls = new TriggerSettingsPerSensor();
			mls.SetDefaultValues();
			return mls;
		}

		private void AdjustTriggerSettings()
		{
			// At most 4 measurement lines and 8 lanes are converted, which keeps the
			// StatisticsOffsets[iML, iLane] lookup within those counts. Entries beyond either
			// limit keep their old offsets.
			for (int iML=0; iML < MeasLineSettings.MeasLineList.Count && iML < 4; iML++)
			{
				// Trigger points are created per measurement line. If fewer exist than measurement
				// lines, the remaining lines are skipped.
				if (TriggerSettings.TriggerPointSettings.Count <= iML) //cannot adjust trigger settings without swing. just return
					break;

				for (int iLane=0; iLane < LaneSettings.LaneList.Count && iLane < 8; iLane++)
				{
					// The same applies per lane. A short trigger row ends this line's lane loop,
					// and the next line is still processed.
					if (TriggerSettings.TriggerPointSettings[iML].Count <= iLane) //cannot adjust trigger settings without swing. just return
						break;
					
					var triggerSettings = TriggerSettings.TriggerPointSettings[iML][iLane];

					// Older saved triggers stored their range offsets including the per-lane
					// statistics offset. The flag marks an entry as already converted, so calling
					// Update again never subtracts the offset twice.
					if (!triggerSettings.RangeOffsetUsesMZSOffsets)
					{
						float offset = StatisticsSetupSettings.StatisticsOffsets[iML, iLane];

						// Example: with RangeOffsetMin 12.5 and a statistics offset of 2.5 for
						// this line and lane, the stored minimum becomes 10.0. Min and Max shift
						// by the same amount, so the window keeps its width.
						triggerSettings.RangeOffsetMin -= offset;
						triggerSettings.RangeOffsetMax -= offset;
						
						triggerSettings.RangeOffsetUsesMZSOffsets = true;
					}
				}
			}
		}
		#endregion
				
		#region EthernetSettings
		/// <summary>
		/// Ethernet settings
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public EthernetSettingsPerSensor EthernetSettings
		{
		   // The default Ethernet settings depend on isTMIBSensor at the moment of first access.
		   // Changing isTMIBSensor later does not rebuild settings that already exist.
		   get { return base.get<EthernetSettingsPerSensor>("EthernetSettings", () => { return new EthernetSettingsPerSensor(isTMIBSensor); }); }
		   set { base.set("EthernetSettings", value); }
		}
		#endregion
		
		#region TMIBSettings
		/// <summary>
		/// TMIB settings
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public TMIBSettings TMIBSettings
		{
		   get { return base.get<TMIBSettings>("TMIBSettings", createDefaultTMIBSettings); }
		   set { base.set("TMIBSettings", value); }
		}
		
		private TMIBSettings createDefaultTMIBSettings()
		{
			TMIBSettings ret = new TMIBSettings();
			ret.SetDefaultValues();
			return ret;
		}
		
		#endregion
		
		#region Relays
		/// <summary>
		/// The sensor GPIO relay mapping
		/// </summary>
		public RelayMapping RelayMappingGPIO
		{
		   get { return base.get<RelayMapping>("RelayMappingGPIO", () => { return createDefaultRelayMapping(16); }); }
		   set { base.set("RelayMappingGPIO", value); }
		}
		
		/// <summary>
		/// The sensor network relay mapping
		/// </summary>
		public RelayMapping RelayMappingSDLC
		{
		   get { return base.get<RelayMapping>("RelayMappingSDLC", () => { return createDefaultRelayMapping(64); }); }
		   set { base.set("RelayMappingSDLC", value); }
		}

		private RelayMapping createDefaultRelayMapping(int maxNr)
		{
			// Both mappings use 16 as the first argument and differ only in maxNr, which is 16 for
			// GPIO and 64 for SDLC. The defaults are seeded from the current SensorID.
			RelayMapping mapping = new RelayMapping(16, maxNr);
			mapping.SetDefaultData(SensorID);
			return mapping;	
		}


		
		#endregion

		#endregion

		#endregion

		#region methods
		/// <summary>
		/// SpecificSensorSettings Constructor
		/// </summary>
		public SpecificSensorSettings()
		{
		}
		/// <summary>
		/// SpecificSensorSettings - Konstruktor
		/// </summary>
		public SpecificSensorSettings(int key)
			: this()
		{
			//the sensor key/index
			Key = key;
		}
		/// <summary>
		/// file deserializing constructor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public SpecificSensorSettings(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The version is stamped just before serializing, so every saved object carries
			// CURRENT_SETTINGS_VERSION. When a stored object has no version key, the getter also
			// reports the current version.
			SpecificSensorSettingsVersion = CURRENT_SETTINGS_VERSION;
			base.GetObjectData(info, context);
		}
		/// <summary>
		/// Sets all SpecificSensorSettings for this key 
		/// </summary>
		/// <param name="o"></param>
		public void setSpecificSettings(object o)
		{
			// Only the first matching type is applied. An object of any other type, or null,
			// changes nothing.
			if (o is AlignmentSettingsPerSensor)
			{
				AlignmentSettings = (AlignmentSettingsPerSensor)o;
			}
			else if (o is LaneSettingsPerSensor)
			{
				LaneSettings = (LaneSettingsPerSensor)o;
			}
			else if (o is MeasLineSettingsPerSensor)
			{
				MeasLineSettings = (MeasLineSettingsPerSensor)o;
			}
			else if (o is PolygonSettingsPerSensor)
			{
				PolygonSettings = (PolygonSettingsPerSensor)o;
			}
			else if (o is StatisticsDisplaySettingsPerSensor)
			{
				StatisticsDisplaySettings = (StatisticsDisplaySettingsPerSensor)o;
			}
			else if (o is StatisticsSetupSettingsPerSensor)
			{
				StatisticsSetupSettings = (StatisticsSetupSettingsPerSensor)o;
			}
			else if (o is SensorNetworkSettingsPerSensor)
			{
				SensorNetworkSettings = (SensorNetworkSettingsPerSensor)o;
			}
			else if (o is RelaySettingsPerSensor)
			{
				RelaySettings = (RelaySettingsPerSensor)o;
			}
			else if (o is TriggerSettingsPerSensor)
			{
				TriggerSettings = (TriggerSettingsPerSensor)o;
			}
			else if (o is TMIBSettings)
			{
				TMIBSettings=(TMIBSettings)o;
			}
		}

		//introduces an extra disposal at the right time
		public override void disposeSettings()
		{
			// The base disposal runs first, and StatisticsDisplaySettings is disposed only
			// afterwards. Disposing it earlier fires a poll request that fails on a handle already
			// disposed.
			base.disposeSettings();

			//we have listen to the StatisticsDisplaySettings having de-registered/disposed before
			//disposing this as this fires a poll request and this fails as the handle is already disposed
			if (StatisticsDisplaySettings != null)
			{
				StatisticsDisplaySettings.Dispose();
				// Setting it to null means a second call finds null and does not dispose it twice.
				// A later read may still go through the getter's default.
				StatisticsDisplaySettings = null;
			}
		}	
		
		/// <summary>
		/// short name of this instance (for generic list boxes
		/// </summary>
		/// <returns>
		/// A <see cref="String"/>
		/// </returns>
		public override string ToString()
		{
			// This follows isTMIBSensor, whereas Name follows DeviceID. For one sensor the two can
			// therefore show different prefixes.
			return (isTMIBSensor) ? "TMIB_"+Key : Brand.Translate("UMRR_")+Key;
		}
		
		
		#endregion
	}
	
	[Serializable]
	public class EthernetSettingsPerSensor : BaseSettingsSerializable
	{
		#region fields
		/// <summary>
		/// The Target IP
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public Basic.NetworkAddress TargetIP
		{
			get
			{
				// Newer data stores the address as a string. Older data may hold an IPAddress,
				// which is converted here.
				object networkAddressString = base.get("TargetIP", null);
				if(networkAddressString is string)
				{
					return new Basic.NetworkAddress((string)networkAddressString);
				}
				else
				{
					return new Basic.NetworkAddress(base.get<System.Net.IPAddress>("TargetIP", () => { return HMIConverter.getIPAddress("192.168.11.1"); }).ToString());
				}
			}
				
		
			// The target is stored as a string, so on reading the string branch is taken.
			set { base.set("TargetIP", value.ToString()); }
				
		}
		/// <summary>
		/// The Target Port
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public uint TargetPort
		{
			set { SetValue(value, "TargetPort"); }
			get { return GetValue<uint>(55555, "TargetPort"); }
		}
		/// <summary>
		/// The Device IP
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public Basic.NetworkAddress DeviceIP
		{
			get
			{
				object networkAddressString = base.get("DeviceIP", null);
				if(networkAddressString is string)
				{
					return new Basic.NetworkAddress((string)networkAddressString);
				}
				else
				{
					return new Basic.NetworkAddress(base.get<System.Net.IPAddress>("DeviceIP", () => { return HMIConverter.getIPAddress("192.168.11.100"); }).ToString());
				}
			}
			// DeviceIP is stored as a string like TargetIP. On reading it therefore takes the
			// string branch.
			set { base.set("DeviceIP", value.ToString()); }	
		}

		/// <summary>
		/// The Device Subnet
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public System.Net.IPAddress DeviceSubnet
		{
			set { base.set("DeviceSubnet", value); }
			// Subnet and gateway are stored as IPAddress objects. The defaults here are a /24 mask
			// and no gateway.
			get { return (System.Net.IPAddress)base.get("DeviceSubnet", System.Net.IPAddress.Parse("255.255.255.0")); }
			
		}
		/// <summary>
		/// The Device Gatweway
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public System.Net.IPAddress DeviceGateway
		{
			set { base.set("DeviceGateway", value); }
			get { return (System.Net.IPAddress)base.get("DeviceGateway", System.Net.IPAddress.Parse("0.0.0.0")); }
			
		}
		/// <summary>
		/// The Device is Server flag
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public bool DeviceIsServer
		{
			set { SetValue(value, "DeviceIsServer"); }
			get { return GetValue<bool>(false, "DeviceIsServer"); }
			
		}
		

		
		#endregion
		#region methods
				
		/// <summary>
		/// EthernetSettingsPerSensor - Constructor
		/// </summary>
		public EthernetSettingsPerSensor(bool isTMIB)
		{
			// A TMIB device defaults to .2 and other sensors to .1. This overrides the .100
			// fallback in the getter.
			DeviceIP = Basic.NetworkAddress.Parse(isTMIB ? "192.168.11.2" : "192.168.11.1");

		}
		/// <summary>
		/// EthernetSettingsPerSensor Constructor
		/// </summary>
		public EthernetSettingsPerSensor()
		{
			
		}
		/// <summary>
		/// deserialization constructor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public EthernetSettingsPerSensor(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
		
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}
		#endregion
	}
}
