/*
 * Holds the persisted settings of a traffic-sensor configurator view and extends
 * TMConfiguratorSettings with sensor, device, colour, wizard and object-class options. Most
 * properties read and write through the inherited GetValue and SetValue under a string key,
 * passing a default value or factory. Many inherited properties are overridden only to re-attach
 * HMI attributes, or to pin them to fixed values that ignore writes. A TISFSettings object stored
 * under the key "TISFSettings" is the hub of the class: range limits, region codes and TMIB
 * drawing read from it; import swaps it in; and a "TISFSettings" change notification synchronizes
 * it before listeners are told. ObjectClassManager is created in both constructors, before
 * SetDLLInfo runs, and keeps the per-sensor class mappings that the class-usage methods query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using Microsoft.Win32;
using SmartFrame;
using SmartFrame.App.Settings.Module;
using System.Globalization;
using SmartFrame.Modules.View.TMConfigurator; 
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.Basic;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.App;
using SmartFrame.Util;
using SmartFrame.Modules.View.TargetDraw;
using static SmartFrame.SensorAdjustment.Analyzer;
using SmartFrame.App;
using SmartFrame.Modules.View.TMEMConfigurator;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using Evvaro.Design;
using System.Windows.Forms;
using SmartFrame.App.Manager;
using SmartFrame.App.Manager.Helper;
using SmartFrame.Modules.View.DataRecorder;
using TMIBSettings = SmartFrame.Modules.View.TMEMConfigurator.TISF.TMIBSettings;
 
namespace SmartFrame.App.Settings.Module.View
{
	/// <summary>
	/// Both constructors create ClassManager before any class-mapping method can run. The
	/// constructor that takes ModuleSettings adopts that object's SettingsList, so both objects
	/// then work on the same stored values from that point on.
	/// </summary>
	[Serializable]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2237:MarkISerializableTypesWithSerializable", Justification = "set via DLLresource")]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Method cannot be split")]
    public class TMEMConfiguratorSettings : TMConfiguratorSettings
    {
		/// <summary>
		/// Category names passed to the HMI attributes below. They group the properties in the
		/// property editor. LaneAssignmentCat is public because attributes on overridden members
		/// also refer to it through the class name.
		/// </summary>
		private const string ConfigurationCategory = "Configuration";
		private const string SensorLimitsCategory = "Sensor limits";
		private const string catOverlay = "Overlay Extent";
		public const string LaneAssignmentCat = "LaneAssignment";
		private const string MLineColorsCategory = "MLineColors";
		private const string TriggerColorsCategory = "TriggerColors";
		private const string StatisticsCategory = "Statistics";
        private const string ComHubColorsCategory = "ComHubColors";

		/// <summary>
		/// Builds a new list on every read, so a caller that removes entries changes only its own
		/// copy. BrandedSensorTypes depends on this when it drops the band-76 housings.
		/// </summary>
		public static List<SmartFrame.SensorBeamTypes> SupportedAntennaTypes
		{
			get
			{
				return new List<SmartFrame.SensorBeamTypes>
				{
					SmartFrame.SensorBeamTypes.SFS76_SensorRadom,
					SmartFrame.SensorBeamTypes.SFS76LRR521_SensorHousing,
					SmartFrame.SensorBeamTypes.SFS77LRR521_SensorHousing,
					SmartFrame.SensorBeamTypes.SFS76PCAEGIS_AEGISHousing,
					SmartFrame.SensorBeamTypes.SFS77PCAEGIS_AEGISHousing,
					SmartFrame.SensorBeamTypes.SFS77_SensorRadom,
					SmartFrame.SensorBeamTypes.SFS05_Radom,
					SmartFrame.SensorBeamTypes.SFS05_IPHousing,
					SmartFrame.SensorBeamTypes.SFS05PCAEGIS_AEGISHousing,
					SmartFrame.SensorBeamTypes.SFS77LRR781_Radom,
					SmartFrame.SensorBeamTypes.SFS77_IPHousing,
					SmartFrame.SensorBeamTypes.SFS76_IPHousing,
					SmartFrame.SensorBeamTypes.SFS77LRR521_IPHousing,
					SmartFrame.SensorBeamTypes.SFS77LRR781_IPHousing,
					SmartFrame.SensorBeamTypes.SFS76LRR521_IPHousing,
					SmartFrame.SensorBeamTypes.SFS77LRR531_IPHousing,
					SmartFrame.SensorBeamTypes.SFS05LRR521_IPHousing,
					SmartFrame.SensorBeamTypes.SFS05LRR531_IPHousing,
					SmartFrame.SensorBeamTypes.SFS05LRR781_IPHousing,
					SmartFrame.SensorBeamTypes.SFS76LRR781_IPHousing,
					SmartFrame.SensorBeamTypes.SFS77LRR781_SensorHousing,
					SmartFrame.SensorBeamTypes.SFS05LRR781_SensorHousing,
					SmartFrame.SensorBeamTypes.SFS05LRR781_Radom,
					SmartFrame.SensorBeamTypes.SFS05LRR521_SensorHousing,
					SmartFrame.SensorBeamTypes.SFS05LRR531_SensorHousing,
					SmartFrame.SensorBeamTypes.SFS77LRR531_SensorHousing,
					SmartFrame.SensorBeamTypes.SFS76LRR781_SensorHousing,
					SmartFrame.SensorBeamTypes.SFS77LRR781_PCAEGIS_AEGISHousing,
					SmartFrame.SensorBeamTypes.SFS05LRR781_PCAEGIS_AEGISHousing,
					SmartFrame.SensorBeamTypes.SFS76LRR781_PCAEGIS_AEGISHousing
				};
			}
		}

		/// <summary>
		/// A smaller default set used for GUI selection when the brand supplies no
		/// "BeamGUISelectorTypes" list. Like SupportedAntennaTypes, it returns a new list on each
		/// call.
		/// </summary>
		public static List<SmartFrame.SensorBeamTypes> SupportedGUIAntennaTypes
		{
			get
			{
				return new List<SmartFrame.SensorBeamTypes>
				{
					SmartFrame.SensorBeamTypes.SFS76_SensorRadom,
					SmartFrame.SensorBeamTypes.SFS77_SensorRadom,
					SmartFrame.SensorBeamTypes.SFS76_IPHousing,
					SmartFrame.SensorBeamTypes.SFS77LRR521_IPHousing,
					SmartFrame.SensorBeamTypes.SFS05LRR781_IPHousing,
					SmartFrame.SensorBeamTypes.SFS05LRR781_Radom
				};
			}
		}

		/// <summary>
		/// The brand import is cast with "as", so a missing object or one of another type gives
		/// null and falls back to SupportedAntennaTypes. The lookup matches the reference beam type
		/// that SensorBeamUtil derives from the argument, not the argument itself. A variant is
		/// therefore accepted whenever its reference type is in the list.
		/// </summary>
		public static bool IsSupportedBeamType(SmartFrame.SensorBeamTypes type)
		{
			// Check for adapted list of supported Beamtypes provided by brand
			List<SmartFrame.SensorBeamTypes> supportedBeamTypes = Properties.Brand.ImportObject("BeamSelectorTypes") as List<SmartFrame.SensorBeamTypes>;
			if(supportedBeamTypes == null)
			{
				supportedBeamTypes = SupportedAntennaTypes; // take the normal ones as default
			}
		
			// we refer still to standard 76 version
			return supportedBeamTypes.Contains(SensorBeamUtil.ReferenceBeamType(type));
		}

		/// <summary>
		/// Wraps each allowed beam type in a SensorHMIType for selection lists. The brand list
		/// comes from "BeamSelectorTypes", with SupportedAntennaTypes as the fallback.
		/// </summary>
		public static List<SensorHMIType> BrandedSensorTypes
		{
			get
			{
				List<SensorHMIType> supportedBeams = new List<SensorHMIType>();
				// Check for adapted list of supported Beamtypes provided by brand
				List<SmartFrame.SensorBeamTypes> brandedList = Properties.Brand.ImportObject("BeamSelectorTypes") as List<SmartFrame.SensorBeamTypes>;
				if (brandedList == null)
				{
					brandedList = SupportedAntennaTypes; // take the normal ones as default
				}
				// While band 76 is disabled, the two IP-housing entries are removed before
				// wrapping. Remove simply returns false for an entry that is not in the list, so
				// branded lists without them pass through unchanged.
				if (!SensorFrequencyUtil.EnableUseBand76)
				{
					brandedList.Remove(SmartFrame.SensorBeamTypes.SFS76_IPHousing);
					brandedList.Remove(SmartFrame.SensorBeamTypes.SFS77_IPHousing);
				}
				foreach (SmartFrame.SensorBeamTypes beam in brandedList)
				{
					supportedBeams.Add(new SensorHMIType()
					{
						beam = beam
					});
				}
				return supportedBeams;
			}
		}

		/// <summary>
		/// Same procedure as BrandedSensorTypes, but it reads the brand key "BeamGUISelectorTypes"
		/// and falls back to the smaller SupportedGUIAntennaTypes list.
		/// </summary>
		public static List<SensorHMIType> BrandedGUISensorTypes
		{
			get
			{
				List<SensorHMIType> supportedBeams = new List<SensorHMIType>();
				// Check for adapted list of supported Beamtypes provided by brand
				List<SmartFrame.SensorBeamTypes> brandedList = Properties.Brand.ImportObject("BeamGUISelectorTypes") as List<SmartFrame.SensorBeamTypes>;
				if (brandedList == null)
				{
					brandedList = SupportedGUIAntennaTypes; // take the normal ones as default
				}
				// The band-76 filter depends on the static SensorFrequencyUtil.EnableUseBand76,
				// which only the EnableUseBand76 setter of this class assigns here.
				if (!SensorFrequencyUtil.EnableUseBand76)
				{
					brandedList.Remove(SmartFrame.SensorBeamTypes.SFS76_IPHousing);
					brandedList.Remove(SmartFrame.SensorBeamTypes.SFS77_IPHousing);
				}
                
                foreach (SmartFrame.SensorBeamTypes beam in brandedList)
				{
					supportedBeams.Add(new SensorHMIType()
					{
						beam = beam
					});
				}
				return supportedBeams;
			}
		}

		/// <summary>
		/// Builds the region codes that apply to the current installation. Example: country "de" on
		/// a US-registered system gives "DE", then "EU" if SensorFrequencyUtil reports "de" as an
		/// EU code, then "US", so the list is ["DE","EU","US"]. If anything throws, the empty catch
		/// returns whatever was collected up to that point.
		/// </summary>
		[Browsable(false)]
		public List<string> RegionRestrictions
		{
			get
			{
				List<string> rl = new List<string>();
				try {
					// An internal configuration treats the country as unknown. A missing TISF,
					// Location or CountryCode also ends as an empty string through the
					// null-conditional chain.
					string countryCode = InternalConfiguration ? string.Empty : TISF?.Location?.CountryCode?.ToUpper() ?? string.Empty;
					// "EN" is never added as a region code, even when the location reports it.
					if(!string.IsNullOrWhiteSpace(countryCode) && !countryCode.Equals("EN"))
					{
						rl.Add(countryCode);
					}
					// The EU check receives the raw CountryCode, not the upper-cased copy, so any
					// case handling is left to IsEUCountryCode.
					if (!InternalConfiguration)
					{
						if (SensorFrequencyUtil.IsEUCountryCode(TISF?.Location?.CountryCode))
						{
							rl.Add("EU");
						}
					}
					// "US" is added only when a country is known and it is not CA, MX or BR. The
					// Contains check stops a second "US" entry when the country code itself is
					// "US". An empty country code blocks this step, so an internal configuration
					// yields an empty list.
					if (ProtectionHelper.Instance.isRegisteredUS &&
						!rl.Contains("US") && 
						!string.IsNullOrWhiteSpace(countryCode) &&
						!countryCode.Equals("CA") && !countryCode.Equals("MX") && !countryCode.Equals("BR") //US values
						)
					{
						rl.Add("US");
					}
				} catch {}
				return rl;
			}
		}

		[HMIPropertyAttribute(BrowsableMode.Always, typeof(HW.MoxaOnCellSettings), "Misc", "EnableDNSLookup", "EnableDNSLookup")]
		public virtual bool EnableDNSLookup
		{
			// Reads and writes go straight to TISF. If TISF is null, reads give false and writes
			// are dropped.
			get { return TISF?.EnableDNSLookup ?? false; }
			set
			{
				if (TISF != null)
				{
					TISF.EnableDNSLookup = value;
				}
			}
		}

		[HMIProperty(BrowsableMode.AdvancedOnly, typeof(TMEMConfiguratorSettings), ConfigurationCategory, "EnableUseBand76", "EnableUseBand76")]
		public bool EnableUseBand76
		{
			// The stored flag is masked with the US registration on every read. A true value saved
			// earlier still reads as false once the system is registered for the US.
			get { return GetValue(false, "EnableUseBand76") && !ProtectionHelper.Instance.isRegisteredUS; }
			set 
			{ value &= !ProtectionHelper.Instance.isRegisteredUS;  // Must be false for US
			  SetValue(value, "EnableUseBand76");
			  SensorFrequencyUtil.EnableUseBand76 = value;
			}
		}

		[HMIProperty(BrowsableMode.AdvancedOnly, typeof(TMEMConfiguratorSettings), ConfigurationCategory, "EnableUseQueueLengthApp_RR", "EnableUseQueueLengthApp_RR")]
		public bool EnableUseQueueLengthApp_RR
		{
			get { return GetValue(false, "EnableUseQueueLengthApp_RR"); }
			set { SetValue(value, "EnableUseQueueLengthApp_RR"); }
		}

		[HMIProperty(BrowsableMode.AdvancedOnly, typeof(TMEMConfiguratorSettings), ConfigurationCategory, "EnableUseTMIBv3", "EnableUseTMIBv3")]
		public bool EnableUseTMIBv3
		{
			get { return GetValue(false, "EnableUseTMIBv3"); }
			set { SetValue(value, "EnableUseTMIBv3"); }
		}

		/// <summary>
		/// Each limit intersects two ranges: the smaller of the two maxima and the larger of the
		/// two minima. Example: a TISFConfiguration maximum of 8 and a TISF.Configuration maximum
		/// of 4 give 4. Minima of 1 and 2 give 2.
		/// </summary>
		[Browsable(false)]
		internal int MaxSensorNumber
		{ get { return Math.Min(TISFConfiguration.MaxSensorNumber, TISF.Configuration.MaxSensorNumber); } }
		[Browsable(false)]
		internal int MinSensorNumber
		{ get { return Math.Max(TISFConfiguration.MinSensorNumber, TISF.Configuration.MinSensorNumber); } }

		[HMIPropertyAttribute(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), SensorLimitsCategory, "MaxZoneDistanceFromOrigin", "MaxZoneDistanceFromOrigin")]
		public double MaxZoneDistanceFromOrigin
		{
			get { return GetValue(1000.0d, "MaxZoneDistanceFromOrigin"); }
			set { SetValue(value, "MaxZoneDistanceFromOrigin"); }
		}
		[HMIPropertyAttribute(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), SensorLimitsCategory, "MaxSensorDistanceFromOrigin", "MaxSensorDistanceFromOrigin")]
		public double MaxSensorDistanceFromOrigin
		{
			get { return GetValue(300.0d, "MaxSensorDistanceFromOrigin"); }
			set { SetValue(value, "MaxSensorDistanceFromOrigin"); }
		}
		[HMIProperty(BrowsableMode.AdvancedOnly, typeof(TMEMConfiguratorSettings), SensorLimitsCategory, "MaxSensorElevationAngle", "MaxSensorElevationAngle")]
		public double	MaxSensorElevationAngle
		{
			get { return GetValue(9.0d, "MaxSensorElevationAngle"); }
			set { SetValue(value, "MaxSensorElevationAngle"); }
		}
		[HMIProperty(BrowsableMode.AdvancedOnly, typeof(TMEMConfiguratorSettings), SensorLimitsCategory, "MinSensorElevationAngle", "MinSensorElevationAngle")] 
		public double MinSensorElevationAngle
		{
			get { return GetValue(-12.0d, "MinSensorElevationAngle"); }
			set { SetValue(value, "MinSensorElevationAngle"); }
		}
		[Browsable(false)]
		internal int MaxTMIBNumber
		{ get { return  Math.Min(TISFConfiguration.MaxTMIBNumber, TISF.Configuration.MaxTMIBNumber); } }
		[Browsable(false)]
		internal int MinTMIBNumber
		{ get { return  Math.Max(TISFConfiguration.MinTMIBNumber, TISF.Configuration.MinTMIBNumber); } }

		[Browsable(false)]
		internal int MaxLanesNumber
		{ get { return Math.Min(TISFConfiguration.MaxLanesNumber, TISF.Configuration.MaxLanesNumber); } }
		[Browsable(false)]
		internal int MinLanesNumber
		{ get { return Math.Max(TISFConfiguration.MinLanesNumber, TISF.Configuration.MinLanesNumber); } }
		[Browsable(false)]
		internal int MaxMLinesNumber
		{ 
			// The empty setter discards every write. The limit is always derived from the two
			// configurations and is never stored.
			get { return Math.Min(TISFConfiguration.MaxMLinesNumber, TISF.Configuration.MaxMLinesNumber); } 
			set { }
		}
		[Browsable(false)]
		internal int MinMLinesNumber
		{
			get { return Math.Max(TISFConfiguration.MinMLinesNumber, TISF.Configuration.MinMLinesNumber); }
			set { }
		}
		[Browsable(false)]
		internal int MaxPolygonNumber
		{ get { return Math.Min(TISFConfiguration.MaxPolygonNumber, TISF.Configuration.MaxPolygonNumber); } }
		[Browsable(false)]
		internal int MinPolygonNumber
		{ get { return Math.Max(TISFConfiguration.MinPolygonNumber, TISF.Configuration.MinPolygonNumber); } }


		/// <summary>
		/// This configuration is stored with the view settings and is distinct from
		/// TISF.Configuration. The Min/Max limit properties combine the two.
		/// </summary>
		[HMIProperty(BrowsableMode.AdvancedOnly, typeof(TMEMConfiguratorSettings), "Configuration", "TISFConfiguration", "TISFConfiguration", TypeConverter = typeof(ExpandableObjectConverter))]
		public TISFConfiguration TISFConfiguration
		{
			get { return GetValue(() => { return new SmartFrame.Modules.View.TMEMConfigurator.TISF.TISFConfiguration(); }, "TISFConfiguration"); }
			set { SetValue(value, "TISFConfiguration"); }
		}

		[HMIProperty(BrowsableMode.AdvancedOnly, typeof(TMEMConfiguratorSettings), ConfigurationCategory, "InternalConfiguration", "InternalConfiguration")]
		public bool InternalConfiguration
		{
			// The stored flag takes effect only while the runtime user level is not
			// SFConstruction. At that level the getter reports false, but the stored value stays
			// and is used again at other levels.
			get { return GetValue(() => { return false; }, "InternalConfiguration") && (SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime != SFUserLevel.SFConstruction); }
			set { SetValue(value, "InternalConfiguration"); }
		}
		
		[HMIProperty(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), "Misc", "ZonePopulationMode", "ZonePopulationMode", TypeConverter = typeof(ExpandableObjectConverter))]
		public ZonePopulationModes ZonePopulationMode
		{
			// The default mode ZoneWithAssignment makes getDefZoneConfiguration create one zone
			// with both flags set.
			get { return GetValue(() => { return ZonePopulationModes.ZoneWithAssignment; }, "ZonePopulationMode"); }
			set { SetValue(value, "ZonePopulationMode"); }
		}


		[Browsable(false)]
		public string TISFFile
		{
			// The path may be relative. BackupTISF resolves it to an absolute path, and
			// OnImportMerge rewrites it after saving an imported TISF.
			get { return GetValue(string.Empty, "TISFFile"); }
			set { SetValue(value, "TISFFile"); }
		}

		[Browsable(false)]
		public virtual TISFSettings TISF
		{
			// Stored under "TISFSettings", not under the property name. OnImportMerge,
			// OnImportCompleted and NotifyPropertyChanged all use that same key.
			get { return GetValue(() => { return new TISFSettings(); }, "TISFSettings"); }
			set { SetValue(value, "TISFSettings"); }
		}
		internal void BackupTISF()
		{
			// TISFFile is resolved through FileUtil.GetAbsolutePath before it is handed to
			// TISF.Backup.
			TISF.Backup(Basic.FileUtil.GetAbsolutePath(TISFFile));
		}

		[Browsable(false)]
		public double WizardLeft
		{
			// Wizard window position and size, stored as doubles with 100/100 as the default
			// position and 620x490 as the default size.
			get { return GetValue(100.0d, "WizardLeft"); }
			set { SetValue(value, "WizardLeft"); }
		}
		[Browsable(false)]
		public double WizardTop
		{
			get { return GetValue(100.0d, "WizardTop"); }
			set { SetValue(value, "WizardTop"); }
		}
		[Browsable(false)]
		public double WizardWidth
		{
			get { return GetValue(620.0d, "WizardWidth"); }
			set { SetValue(value, "WizardWidth"); }
		}
		[Browsable(false)]
		public double WizardHeight
		{
			get { return GetValue(490.0d, "WizardHeight"); }
			set { SetValue(value, "WizardHeight"); }
		}
		[Browsable(false)]
		public Type WizardLastMode
		{
			// The wizard reopens in the stored mode and page. The stored values are Type objects,
			// with InstallationMode and IWSensors_Installation as the first-run defaults.
			get { return GetValue(() => { return typeof(InstallationMode); }, "WizardLastMode"); }
			set { SetValue(value, "WizardLastMode"); }
		}
		[Browsable(false)]
		public Type WizardLastPageType
		{
			get { return GetValue(() => { return typeof(IWSensors_Installation); }, "WizardLastPageType"); }
			set { SetValue(value, "WizardLastPageType"); }
		}

		[Browsable(false)]
		public bool ContextMenuStandardStyle
		{
			get { return GetValue(true, "ContextMenuStandardStyle"); }
			set { SetValue(value, "ContextMenuStandardStyle"); }
		}

		[Browsable(false)]
		public bool ShowNorthArrow
		{
			get { return GetValue(true, "ShowNorthArrow"); }
			set { SetValue(value, "ShowNorthArrow"); }
		}

		[Browsable(true)]
		public bool ShowCenter
		{
			get { return GetValue(true, "ShowCenter"); }
			set { SetValue(value, "ShowCenter"); }
		}

		[Browsable(false)]
		public bool ShowWizardHelp
		{
			get { return GetValue(true, "ShowWizardHelp"); }
			set { SetValue(value, "ShowWizardHelp"); }
		}

		[Browsable(false)]
		public bool ShowMap
		{
			get { return GetValue(false, "ShowMap"); }
			set { SetValue(value, "ShowMap"); }
		}

		[HMIProperty(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), catOverlay, "OverlayOffsetY", "OverlayOffsetY")]
		public double OverlayOffsetY
		{
			// Each overlay axis has two separately stored offsets, one with an underscore in its
			// key and one without. All four start at 300.
			get { return GetValue(300.0d, "OverlayOffsetY"); }
			set { SetValue(value, "OverlayOffsetY"); }
		}

		[HMIProperty(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), catOverlay, "OverlayOffset_Y", "OverlayOffset_Y")]
		public double OverlayOffset_Y
		{
			get { return GetValue(300.0d, "OverlayOffset_Y"); }
			set { SetValue(value, "OverlayOffset_Y"); }
		}

		[HMIProperty(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), catOverlay, "OverlayOffsetX", "OverlayOffsetX")]
		public double OverlayOffsetX
		{
			get { return GetValue(300.0d, "OverlayOffsetX"); }
			set { SetValue(value, "OverlayOffsetX"); }
		}

		[HMIProperty(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), catOverlay, "OverlayOffset_X", "OverlayOffset_X")]
		public double OverlayOffset_X
		{
			get { return GetValue(300.0d, "OverlayOffset_X"); }
			set { SetValue(value, "OverlayOffset_X"); }
		}

		[Browsable(false)]
		public List<bool> SensorBeamVisible
		{
			// The list is indexed by sensor number. Missing entries are filled in as visible by
			// the two methods below.
			get { return GetValue(() => { return new List<bool>(); }, "SensorBeamVisible"); }
			set { SetValue(value, "SensorBeamVisible"); }
		}
		// support for GUI
		public bool isSensorBeamVisible(int sensorNr)
		{
			if (sensorNr < SensorBeamVisible.Count)
			{
				return SensorBeamVisible[sensorNr]; //beam visible
			}
			else
			{
				for (int i = SensorBeamVisible.Count; i <= sensorNr; i++)
				{
					SensorBeamVisible.Add(true);
				}
				return true; // beam visible
			}
			
		}
		/// <summary>
		/// Pads the list the same way so the index exists, then stores the flag. Example: with 1
		/// entry and sensorNr 2, entries 1 and 2 are added as true and entry 2 is overwritten with
		/// On. A "SensorBeamVisible" notification is raised on every call.
		/// </summary>
		public void SetSensorBeamVisible(int sensorNr, bool On)
		{
			for (int i = SensorBeamVisible.Count; i <= sensorNr; i++)
			{
				SensorBeamVisible.Add(true);
			}
			SensorBeamVisible[sensorNr] = On;
			NotifyPropertyChanged("SensorBeamVisible");
		}

		[HMIProperty(BrowsableMode.AdvancedOnly, typeof(TMEMConfiguratorSettings), "Misc", "IsAutoFBSelectActive", "IsAutoFBSelectActive")]
		public bool IsAutoFBSelectActive
		{
			get { return GetValue(true, "IsAutoFBSelectActive"); }
			set { SetValue(value, "IsAutoFBSelectActive"); }
		}


		#region Background Drawing
		[HMIProperty(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), "BackgroundDrawing", "SensorColor", "SensorColor", CategorySettingsType = typeof(TargetDrawSettings))]
		public Color SensorColor
		{
			// Default colours for background drawing of sensors and cameras. The attributes place
			// them in the TargetDrawSettings category.
			get { return GetValue(Color.Yellow, "SensorColor"); }
			set { SetValue(value, "SensorColor"); }
		}
		[HMIProperty(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), "BackgroundDrawing", "CameraColor", "CameraColor", CategorySettingsType = typeof(TargetDrawSettings))]
		public Color CameraColor
		{
			get { return GetValue(Color.Aqua, "CameraColor"); }
			set { SetValue(value, "CameraColor"); }
		}
		[HMIProperty(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), "BackgroundDrawing", "CameraInactiveColor", "CameraInactiveColor", CategorySettingsType = typeof(TargetDrawSettings))]
		public Color CameraInactiveColor
		{
			get { return GetValue(Color.Azure, "CameraInactiveColor"); }
			set { SetValue(value, "CameraInactiveColor"); }
		}
		#endregion

		#region Table Design
		[HMIProperty(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), "Misc", "TWEKTSDGTableStyle", "TWEKTSDGTableStyle")]
		public SFDataGridTableStyle TWEKTSDGTableStyle
		{
            get { return GetValue(() => { return new SFDataGridTableStyle(); }, "TWEKTSDGTableStyle"); }
			set { SetValue(value, "TWEKTSDGTableStyle"); }
		}
		#endregion

		#region Monitor
		/// <summary>
		/// Returns 60 for every working mode. The mode parameter does not affect the result.
		/// </summary>
		internal static double getDefLaneLengthCreate(TISFConfiguration.WorkingMode mode)
		{
            return 60;
        }

        /// <summary>
        /// Each tuple is (trigger app, Item2 flag, Item3 flag). ZoneOnly gives one (None, false,
        /// false). ZoneWithAssignment gives one (None, true, true) for every working mode, because
        /// the listed modes and the default branch add the same tuple. Disabled and any undefined
        /// mode value give an empty list.
        /// </summary>
        internal static List<Tuple<PredefinedTriggerApps, bool, bool>> getDefZoneConfiguration(TISFConfiguration.WorkingMode mode, ZonePopulationModes zoneFlag)
        {
			List<Tuple<PredefinedTriggerApps, bool, bool>> defZones = new List<Tuple<PredefinedTriggerApps, bool, bool>>();
			switch (zoneFlag)
			{
				case ZonePopulationModes.ZoneOnly:
					defZones.Add(new Tuple<PredefinedTriggerApps, bool, bool>(PredefinedTriggerApps.None, false, false));
					break;
				case ZonePopulationModes.ZoneWithAssignment:
					switch (mode)
					{
						case TISFConfiguration.WorkingMode.EasyMode:
						case TISFConfiguration.WorkingMode.SuperEasyMode:
						case TISFConfiguration.WorkingMode.ArterialManagement:
						case TISFConfiguration.WorkingMode.Enforcement:
							defZones.Add(new Tuple<PredefinedTriggerApps, bool, bool>(PredefinedTriggerApps.None, true, true));
							break;
						default:
							defZones.Add(new Tuple<PredefinedTriggerApps, bool, bool>(PredefinedTriggerApps.None, true, true));
							break;
					}
					break;
				case ZonePopulationModes.Disabled:
				default:
					break;
			}
			return defZones;
        }

        /// <summary>
        /// ORs the flags of all default zones. Item2 sets both the first and second results and
        /// Item3 sets the third. Example: ZoneWithAssignment gives (true, true, true), while
        /// ZoneOnly and Disabled both give (false, false, false).
        /// </summary>
        internal static Tuple<bool, bool, bool> getDefZoneCopyType(TISFConfiguration.WorkingMode mode, ZonePopulationModes zoneFlag)
        {
			bool anyDet = false;
			bool AnyLane = false;
			bool AnyAux = false;

			foreach (Tuple<PredefinedTriggerApps, bool, bool> def in getDefZoneConfiguration(mode, zoneFlag))
			{
				anyDet |= def.Item2;
				AnyAux |= def.Item3;
				AnyLane |= def.Item2;
			}
			return new Tuple<bool, bool, bool>(anyDet, AnyLane, AnyAux);
		}

		[Browsable(false)]
		public bool DistanceStringDrawingActive
		{
			// Distance labels in the drawing are on by default, with a spacing value of 25.
			get { return GetValue(true, "DistanceStringDrawingActive"); }
			set { SetValue(value, "DistanceStringDrawingActive"); }
		}

		[Browsable(false)]
		public float DistanceStringDrawingSpace
		{
			get { return GetValue(25.0f, "DistanceStringDrawingSpace"); }
			set { SetValue(value, "DistanceStringDrawingSpace"); }
		}
		#endregion

		#region Lane Assignment
		[HMIPropertyAttribute(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), LaneAssignmentCat, "AssignedLaneColor", "AssignedLaneColor")]
		public Color AssignedLaneColor
		{
			// Colours for lanes with and without an assignment and for assigned auxiliary lanes.
			// They are shown only while ShowLaneAssignment is on.
			get { return GetValue(Color.YellowGreen, "AssignedLaneColor"); }
			set { SetValue(value, "AssignedLaneColor"); }
		}
		[HMIPropertyAttribute(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), LaneAssignmentCat, "UnassignedLaneColor", "UnassignedLaneColor")]
		public Color UnassignedLaneColor
		{ 
			get { return GetValue(Color.Salmon, "UnassignedLaneColor"); }
			set { SetValue(value, "UnassignedLaneColor"); }
		}

		[HMIPropertyAttribute(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), LaneAssignmentCat, "AssignedAuxLaneColor", "AssignedAuxLaneColor")]
		public Color AssignedAuxLaneColor
		{
			get { return GetValue(Color.DimGray, "AssignedAuxLaneColor"); }
			set { SetValue(value, "AssignedAuxLaneColor"); }
		}
		[HMIPropertyAttribute(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), LaneAssignmentCat, "ShowLaneAssignment", "ShowLaneAssignment")]
		public bool ShowLaneAssignment
		{
			get { return GetValue(false, "ShowLaneAssignment"); }
			set { SetValue(value, "ShowLaneAssignment"); }
		}
		/// <summary>
		/// The override only moves the inherited lane colour into the LaneAssignment category.
		/// Reads and writes pass through to the base.
		/// </summary>
		[HMIPropertyAttribute(BrowsableMode.Always, typeof(TMConfiguratorSettings), TMEMConfiguratorSettings.LaneAssignmentCat, "LaneColor", "LaneColor", CategorySettingsType = typeof(TMEMConfiguratorSettings))]
		public override Color LaneColor
		{
			get { return base.LaneColor; }
			set { base.LaneColor = value; }
		}

		/// <summary>
		/// Same re-categorisation for the bike-lane colour. Storage stays in the base class.
		/// </summary>
		[HMIPropertyAttribute(BrowsableMode.Always, typeof(TMConfiguratorSettings), TMEMConfiguratorSettings.LaneAssignmentCat, "BikeLaneColor", "BikeLaneColor", CategorySettingsType = typeof(TMEMConfiguratorSettings))]
		public override Color BikeLaneColor
		{
			get { return base.BikeLaneColor; }
			set { base.BikeLaneColor = value; }
		}

		#endregion

		#region MLine
		[HMIPropertyAttribute(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), MLineColorsCategory, "MLineColorNotAssigned", "MLineColorNotAssigned")]
		public Color MLineColorNotAssigned
		{
			// Default colours for measuring lines by their role.
			get { return GetValue(Color.DarkGray, "MLineColorNotAssigned"); }
			set { SetValue(value, "MLineColorNotAssigned"); }
		}
		[HMIPropertyAttribute(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), MLineColorsCategory, "MLineColorStatistics", "MLineColorStatistics")]
		public Color MLineColorStatistics
		{
			get { return GetValue(Color.Aqua, "MLineColorStatistics"); }
			set { SetValue(value, "MLineColorStatistics"); }
		}
		[HMIPropertyAttribute(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), MLineColorsCategory, "MLineColorStopbar", "MLineColorStopbar")]
		public Color MLineColorStopbar
		{
			get { return GetValue(Color.Violet, "MLineColorStopbar"); }
			set { SetValue(value, "MLineColorStopbar"); }
		}
		[HMIPropertyAttribute(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), MLineColorsCategory, "MLineColorAdvanced", "MLineColorAdvanced")]
		public Color MLineColorAdvanced
		{
			get { return GetValue(Color.LightSteelBlue, "MLineColorAdvanced"); }
			set { SetValue(value, "MLineColorAdvanced"); }
		}
		[HMIPropertyAttribute(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), MLineColorsCategory, "MLineColorCombi", "MLineColorCombi")]
		public Color MLineColorCombi
		{
			get { return GetValue(Color.ForestGreen, "MLineColorCombi"); }
			set { SetValue(value, "MLineColorCombi"); }
		}
		#endregion

		#region Trigger
		[HMIPropertyAttribute(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), TriggerColorsCategory, "RelayColorActive", "RelayColorActive")]
		public Color RelayColorActive
		{
			// Colours for relay trigger states and queue-length indication.
			get { return GetValue(Color.OrangeRed, "RelayColorActive"); }
			set { SetValue(value, "RelayColorActive"); }
		}
		[HMIPropertyAttribute(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), TriggerColorsCategory, "RelayColorNotActive", "RelayColorNotActive")]
		public Color RelayColorNotActive
		{
			get { return GetValue(Color.YellowGreen, "RelayColorNotActive"); }
			set { SetValue(value, "RelayColorNotActive"); }
		}
		[HMIPropertyAttribute(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), TriggerColorsCategory, "RelayColorUnknown", "RelayColorUnknown")]
		public Color RelayColorUnknown
		{
			get { return GetValue(Color.Black, "RelayColorUnknown"); }
			set { SetValue(value, "RelayColorUnknown"); }
		}
		[HMIPropertyAttribute(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), TriggerColorsCategory, "RelayColorNotAssigned", "RelayColorNotAssigned")]
		public Color RelayColorNotAssigned
		{
			get { return GetValue(Color.White, "RelayColorNotAssigned"); }
			set { SetValue(value, "RelayColorNotAssigned"); }
		}
		[HMIPropertyAttribute(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), TriggerColorsCategory, "QueueLengthLimitColor", "QueueLengthLimitColor")]
		public Color QueueLengthLimitColor
		{
			get { return GetValue(Color.Black, "QueueLengthLimitColor"); }
			set { SetValue(value, "QueueLengthLimitColor"); }
		}
		[HMIPropertyAttribute(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), TriggerColorsCategory, "QueueLengthOKColor", "QueueLengthOKColor")]
		public Color QueueLengthOKColor
		{
			get { return GetValue(Color.Lime, "QueueLengthOKColor"); }
			set { SetValue(value, "QueueLengthOKColor"); }
		}
		[HMIPropertyAttribute(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), TriggerColorsCategory, "QueueLengthExcessColor", "QueueLengthExcessColor")]
		public Color QueueLengthExcessColor
		{
			get { return GetValue(Color.Red, "QueueLengthExcessColor"); }
			set { SetValue(value, "QueueLengthExcessColor"); }
		}
		#endregion

		#region Statistics

		/// <summary>
		/// Only the attribute changes here: the flag is shown in the Statistics category with a
		/// localized yes/no converter, and storage is left to the base.
		/// </summary>
		[HMIPropertyAttribute(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), StatisticsCategory, "EnableAutoMissedFramesAcquisition", "EnableAutoMissedFramesAcquisition", TypeConverter = typeof(LocalizedBooleanYesNoConverter))]
		public override bool EnableAutoMissedFramesAcquisition
		{
			get
			{
				return base.EnableAutoMissedFramesAcquisition;
			}
			set
			{
				base.EnableAutoMissedFramesAcquisition = value;
			}
		}
		/// <summary>
		/// Re-attaches the inherited time-sync flag under the Statistics category. Reads and writes
		/// go to the base.
		/// </summary>
		[HMIPropertyAttribute(BrowsableMode.Always, typeof(TMConfiguratorSettings), StatisticsCategory, "EnableAutoTimeSync", "EnableAutoTimeSync")]
		public override bool EnableAutoTimeSync
		{
			get
			{
				return base.EnableAutoTimeSync;
			}
			set
			{
				base.EnableAutoTimeSync = value;
			}
		}

		[HMIPropertyAttribute(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), TMEMConfiguratorSettings.StatisticsCategory, "SRCProperties", "SRCProperties")]
		public List<StatisticsRectControlSettings> SRCProperties
		{
			// One StatisticsRectControlSettings per sensor, indexed by sensor number and filled on
			// demand by getSensorSRCproperties.
			get { return GetValue(() => { return new List<StatisticsRectControlSettings>(); }, "SRCProperties"); }
			set { SetValue(value, "SRCProperties"); }
		}

		/// <summary>
		/// Pads the list with default entries until sensorNr is a valid index, writes the list back
		/// through the setter, and returns that entry. Example: with 1 entry and sensorNr 3, three
		/// defaults are added and the entry at index 3 is returned.
		/// </summary>
		internal StatisticsRectControlSettings getSensorSRCproperties(int sensorNr)
		{
			List<StatisticsRectControlSettings> allS = SRCProperties;
			if (sensorNr >= allS.Count)
			{
				while (sensorNr >= allS.Count)
				{
					allS.Add(new StatisticsRectControlSettings());
				}
				SRCProperties = allS; // should not be necassry, but anyway
			}
			return allS[sensorNr];
		}

        #endregion

        #region ComHubColors
        [HMIPropertyAttribute(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), ComHubColorsCategory, "ColorComHub_1", "ColorComHub_1")]
        public Color ColorComHub_1
        {
            // Colours for the four com hubs. getTMIBColor picks one of them by device ID.
            get { return GetValue(Color.Blue, "ColorComHub_1"); }
            set { SetValue(value, "ColorComHub_1"); }
        }
        [HMIPropertyAttribute(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), ComHubColorsCategory, "ColorComHub_2", "ColorComHub_2")]
        public Color ColorComHub_2
        {
            get { return GetValue(Color.Green, "ColorComHub_2"); }
            set { SetValue(value, "ColorComHub_2"); }
        }
        [HMIPropertyAttribute(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), ComHubColorsCategory, "ColorComHub_3", "ColorComHub_3")]
        public Color ColorComHub_3
        {
            get { return GetValue(Color.Wheat, "ColorComHub_3"); }
            set { SetValue(value, "ColorComHub_3"); }
        }
        [HMIPropertyAttribute(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), ComHubColorsCategory, "ColorComHub_4", "ColorComHub_4")]
        public Color ColorComHub_4
        {
            get { return GetValue(Color.Turquoise, "ColorComHub_4"); }
            set { SetValue(value, "ColorComHub_4"); }
        }
        #endregion

        #region TMIB
        [Browsable(false)]
		public override bool ShowTMIBDrawing
		{
			// TMIB drawing needs both the inherited flag and PossibleTMIB being true on the TISF
			// configuration. A null TISF or a null Configuration makes the comparison false.
			get { return base.ShowTMIBDrawing && TISF?.Configuration?.PossibleTMIB == true; }
		}

		/// <summary>
		/// An inactive TMIB keeps its hub colour but gets alpha 0, so it is drawn fully
		/// transparent.
		/// </summary>
		public Color getTMIBColor(TMIBSettings tmibs)
        {
			Color c = getTMIBColor(tmibs.DeviceID);
			if(!tmibs.IsActive)
            {
				return Color.FromArgb(0, c);
            }
			return c;
        }

		/// <summary>
		/// IDs 2, 3 and 4 select their own hub colour. Any other ID, including 0, 1 and values
		/// above 4, falls back to ColorComHub_1.
		/// </summary>
		public Color getTMIBColor(ushort key)
		{
			switch(key)
			{
				case 2: return ColorComHub_2;
				case 3: return ColorComHub_3;
				case 4: return ColorComHub_4;
				default: return ColorComHub_1;
			}
		}
		public System.Windows.Media.Color getTMIBMediaColor(TMIBSettings tmib)
		{
			return getTMIBMediaColor(tmib.DeviceID);
		}

		/// <summary>
		/// Converts the System.Drawing colour to a WPF colour by copying the alpha, red, green and
		/// blue bytes unchanged. Unlike the TMIBSettings overload of getTMIBColor, this path does
		/// not clear alpha for inactive devices.
		/// </summary>
		public System.Windows.Media.Color getTMIBMediaColor(ushort id)
		{
			Color c = getTMIBColor(id);
			byte a = c.A, r = c.R, g = c.G, b = c.B;
			return System.Windows.Media.Color.FromArgb(a, r, g, b);
		}

		#endregion

		#region DataRecorder
		[Browsable(false)]
		public ObservableDictionary<int, DataRecorderDevice> DataRecorderDevices
		{
			// Recorder devices keyed by an int, kept in an observable dictionary.
			get { return GetValue(() => { return new ObservableDictionary<int, DataRecorderDevice>(); }, "DataRecorderDevices"); }
			set { SetValue(value, "DataRecorderDevices"); }
		}
		#endregion

		#region Target Direction Filter
		[HMIProperty(BrowsableMode.Always, typeof(DataRecorderSettings), @"FilterSettings", @"FiltersPerUnit", @"FiltersPerUnit", Editor = typeof(GenericDictionaryEditorNoAdd<UnitType, FilterSettings>),
		CategorySettingsType = typeof(TMEMConfiguratorSettings))]
		[GenericDictionaryEditor(ValueConverterType = typeof(ExpandableObjectConverter), Title = "Filter Settings", KeyDisplayName = "UnitType", ValueDisplayName = "Filter Settings",
		KeyAttributeProviderType = typeof(ReadOnlyAttributeProvider))]
		public virtual Dictionary<UnitType, FilterSettings> FiltersPerUnit
		{
			// The default dictionary comes from FilterSettings.CreateFiltersDictionary. The NoAdd
			// editor lets users edit existing unit entries but not add new keys.
			get { return GetValue(() => { return FilterSettings.CreateFiltersDictionary(); }, "FiltersPerUnit"); }
			set { SetValue(value, "FiltersPerUnit"); }
		}

		#endregion

		#region SensorAdjustment
		[HMIPropertyAttribute(BrowsableMode.Never, typeof(TMEMConfiguratorSettings), ConfigurationCategory, "AnalyzerSettings", "AnalyzerSettings", TypeConverter = typeof(ExpandableObjectConverter))]
		public AnalyzerSettings AnalyzerSettings
		{
			// Analyzer settings are never shown in the editor (BrowsableMode.Never), but they are
			// still stored with the module.
			get { return GetValue(() => { return new AnalyzerSettings();}, "AnalyzerSettings"); }
			set { SetValue(value, "AnalyzerSettings"); }
		}
		#endregion

		[Browsable(false)]
		public bool showWizardBtn
		{
			// Visibility switches for the toolbar buttons and the sensor/TMIB flag displays. All
			// default to shown except the recorder button and the expanded flag views.
			get { return GetValue(true, "showWizardBtn"); }
			set { SetValue(value, "showWizardBtn"); }
		}

		[Browsable(false)]
		public bool showIWBtn
		{
			get { return GetValue(true, "showIWBtn"); }
			set { SetValue(value, "showIWBtn"); }
		}

		[Browsable(false)]
		public bool showTWBtn
		{
			get { return GetValue(true, "showTWBtn"); }
			set { SetValue(value, "showTWBtn"); }
		}

		[Browsable(false)]
		public bool showDRBtn
		{
			get { return GetValue(false, "showDRBtn"); }
			set { SetValue(value, "showDRBtn"); }
		}

		[Browsable(false)]
		public bool ShowFlags
		{
			get { return GetValue(true, "ShowFlags"); }
			set { SetValue(value, "ShowFlags"); }
		}

		[Browsable(false)]
		public bool ShowSensorFlags
		{
			get { return GetValue(true, "ShowSensorFlags"); }
			set { SetValue(value, "ShowSensorFlags"); }
		}

		[Browsable(false)]
		public bool ShowSensorFlagsExpanded
		{
			get { return GetValue(false, "ShowSensorFlagsExpanded"); }
			set { SetValue(value, "ShowSensorFlagsExpanded"); }
		}

		[Browsable(false)]
		public bool ShowTMIBFlags
		{
			get { return GetValue(true, "ShowTMIBFlags"); }
			set { SetValue(value, "ShowTMIBFlags"); }
		}

		[Browsable(false)]
		public bool ShowTMIBFlagsExpanded
		{
			get { return GetValue(false, "ShowTMIBFlagsExpanded"); }
			set { SetValue(value, "ShowTMIBFlagsExpanded"); }
		}
		
		#region Coverage Settings
		/// <summary>
		/// Adds a new default CoverageConfigurationSettings for every WorkingMode value that has no
		/// entry. Existing entries are kept. It returns the same dictionary it was given.
		/// </summary>
		private Dictionary<TISFConfiguration.WorkingMode, CoverageConfigurationSettings> AdjustCoverageConfigurations(Dictionary<TISFConfiguration.WorkingMode, CoverageConfigurationSettings> configuration)
		{
			foreach (TISFConfiguration.WorkingMode mode in Enum.GetValues(typeof(TISFConfiguration.WorkingMode)))
			{
				if(!configuration.ContainsKey(mode))
				{	// missing configuration, which will be adjusted afterwards
					configuration[mode] = new CoverageConfigurationSettings();
				}
			}
			return configuration;
		}

		[HMIProperty(BrowsableMode.AdvancedOnly, typeof(TMEMConfiguratorSettings), ConfigurationCategory, "CoverageConfigurations", "CoverageConfigurations", Editor = typeof(GenericDictionaryEditorNoAdd<TISFConfiguration.WorkingMode, CoverageConfigurationSettings>))]
		[GenericDictionaryEditor(Title = "Coverage Configurations", KeyDisplayName = "Working Mode", ValueDisplayName = "Configuration", DisplayTextFormat = GenericDictionaryEditorAttribute.DisplayTextFormats.KeyValue, ValueConverterType = typeof(ExpandableObjectConverter),
		KeyAttributeProviderType = typeof(Evvaro.Design.ReadOnlyAttributeProvider))]
		public Dictionary<TISFConfiguration.WorkingMode, CoverageConfigurationSettings> CoverageConfigurations
		{
			// Every read passes the stored dictionary through AdjustCoverageConfigurations.
			// Callers therefore find an entry for each defined WorkingMode.
			get { return AdjustCoverageConfigurations(GetValue(() => { return new Dictionary<TISFConfiguration.WorkingMode, CoverageConfigurationSettings>(); }, "CoverageConfigurations")); }
			set { SetValue(value, "CoverageConfigurations"); }
		}

		/// <summary>
		/// Because the getter already fills in every defined mode, the EasyMode fallback is reached
		/// only for a workingMode value outside the enum, such as an out-of-range cast integer. The
		/// EasyMode entry is created first if it is somehow missing, so the indexer does not throw.
		/// </summary>
		public  CoverageConfigurationSettings GetCoverageConfiguration(TISFConfiguration.WorkingMode workingMode)
		{
			Dictionary<TISFConfiguration.WorkingMode, CoverageConfigurationSettings> configuration = CoverageConfigurations;
			if (!configuration.ContainsKey(workingMode))
			{
				if (!configuration.ContainsKey(TISFConfiguration.WorkingMode.EasyMode))
				{	// missing configuration, which will be adjusted afterwards
					configuration[TISFConfiguration.WorkingMode.EasyMode] = new CoverageConfigurationSettings();
				}
				return configuration[TISFConfiguration.WorkingMode.EasyMode];
			}
			return configuration[workingMode];
		}
		#endregion
		#region overrides

		/// <summary>
		/// The list is renumbered only when class 3 carries its default en-US name. That marks an
		/// unchanged default class set. If class 3 is missing or renamed, the list is left as it
		/// is.
		/// </summary>
		protected override void AdjustTargetClasses(List<TargetObjectClassSettings> classSettings)
		{
			bool completeClassesDefinition = false;
			foreach (TargetObjectClassSettings item in classSettings)
			{
				if (item.Number == 3)
				{
					completeClassesDefinition = item.Name.Equals(TargetObjectClassSettings.getDefClassName(3, RegistryUtils.CULTURE_EN_US));
					break;
				}
			}
			if (!completeClassesDefinition)
			{
				return;
			}

			// The removal loop walks a copy. Removing items from classSettings while enumerating
			// classSettings itself would throw an InvalidOperationException.
			List<TargetObjectClassSettings> tmpClassSettings = new List<TargetObjectClassSettings>(classSettings);
			foreach (TargetObjectClassSettings item in tmpClassSettings)
			{
				// A class is dropped when its number, mapped through VirtualObjectClass, is not a
				// valid class ID for Unit.
				if (!Unit.ValidClassID(VirtualObjectClass(item.Number)))
				{
					classSettings.Remove(item);
				}
			}
			// The remaining classes get the mapped number. Renumbering after the removal pass
			// keeps the validity check on the old numbers.
			foreach (TargetObjectClassSettings item in classSettings)
			{
				item.AdjustNumber(VirtualObjectClass(item.Number));
			}
		}

		/// <summary>
		/// The default key -1, or any negative key, clears the mappings of all sensors. A key of
		/// zero or above clears only that sensor. A notification is raised afterwards in both
		/// cases.
		/// </summary>
		internal void RemoveUsedClasses(int SensorKey = -1)
		{
            if (0 > SensorKey)
            {
				ClassManager.RemoveObjectClassMapping();
            } 
			else
            {
				ClassManager.RemoveObjectClassMapping(SensorKey);
			}
			NotifyPropertyChanged("ObjectClassDrawingSettings");
		}

		/// <summary>
		/// Rebuilds all mappings from scratch: it clears them, adds one per sensor in TISF.Sensors,
		/// and then raises a single notification. CheckInitUsedClasses raises none itself.
		/// </summary>
		public void InitUsedClasses()
        {
			RemoveUsedClasses();
			foreach (SensorSettings s in TISF.Sensors.Values)
			{
				CheckInitUsedClasses(s);
			}
			NotifyPropertyChanged("ObjectClassDrawingSettings");
		}

		/// <summary>
		/// Returns false without touching the sensor when the mapping cannot be added or cannot be
		/// read back. On success the sensor's ActiveClasses receives the mapping's used virtual
		/// classes.
		/// </summary>
		private bool CheckInitUsedClasses(SensorSettings s, int NbOfClasses = -1)
        {
			if(!ClassManager.AddObjectClassMapping(s.Key, s.UnitType, NbOfClasses))
            {
				return false;
			}
			SensorObjectClassMapping m = ClassManager.getMapping(s.Key);
			if (m == null)
			{
				return false;
			}
			// If the value already matches, it is first set to ushort.MaxValue. The assignment
			// below then changes ActiveClasses again rather than writing an equal value.
			if (s.ActiveClasses == m.UsedVirtualClasses)
			{
				s.ActiveClasses = ushort.MaxValue;
			}
			s.ActiveClasses = m.UsedVirtualClasses;
			return true;
		}

		/// <summary>
		/// An invalid sensor key is ignored and nothing happens. A valid key forwards the sensor
		/// held by TISF together with the class count.
		/// </summary>
		internal void InitUsedClasses(int SensorKey, int NbOfClasses = -1)
		{
			if (TISF.validSensorKey(SensorKey))
            {
				InitUsedClasses(TISF.Sensors[SensorKey], NbOfClasses);
			}
		}

		internal void InitUsedClasses(SensorSettings s, int NbOfClasses = -1)
		{
			// The sensor is looked up again in TISF.Sensors by its key, so the instance held by
			// TISF is updated. A key missing from TISF.Sensors makes the indexer throw. A
			// notification follows only when the mapping was set.
			if (CheckInitUsedClasses(TISF.Sensors[s.Key], NbOfClasses))
			{
				NotifyPropertyChanged("ObjectClassDrawingSettings");
			}
		}

		public int VirtualObjectClass(SensorSettings s, int embeddedClass)
		{
			// A null sensor looks up key -1. When no mapping exists, the embedded class number is
			// returned unchanged.
			return ClassManager.getMapping(s?.Key ?? -1)?.VirtualClass(embeddedClass) ?? embeddedClass;
		}

		/// <summary>
		/// Maps through SensorObjectClassMapping.MappingToVersion1.EmbeddedClass.
		/// AdjustTargetClasses uses this mapping to renumber default classes.
		/// </summary>
		public override int VirtualObjectClass(int virtualClassVer1)
		{
			return SensorObjectClassMapping.MappingToVersion1.EmbeddedClass(virtualClassVer1);
		}
		/// <summary>
		/// Maps in the other direction through MappingToVersion1.VirtualClass.
		/// </summary>
		public override int VirtualObjectClassOld(int virtualClassCurrent)
		{
			return SensorObjectClassMapping.MappingToVersion1.VirtualClass(virtualClassCurrent);
		}

		public void UpdateClassesUsage(SensorSettings s)
        {
			// Returns without changes when the sensor is null or has no class mapping.
			SensorObjectClassMapping m = ClassManager.getMapping(s?.Key ?? -1);
			if (m == null)
			{
				return;
			}

			// Only trigger and statistics keys that TISF reports as valid are updated. Stale keys
			// in the sensor's lists are skipped, not looked up.
			foreach (int det in s.Triggers)
			{
				if (TISF.validTriggerKey(det))
				{
					TISF.Trigger[det].UpdateClassUsage(m);
				}
			}
			foreach (int det in s.Statistics)
			{
				if (TISF.validStatisticsKey(det))
				{
					TISF.Statistics[det].UpdateClassUsage(m);
				}
			}
		}

		/// <summary>
		/// Keeps only the classes that ClassManager reports as in use, keyed by class number. If
		/// two classes share a number, the later one overwrites the earlier.
		/// </summary>
		public override Dictionary<int, ObjectClassDrawing> getActiveClasses()
		{
			Dictionary<int, ObjectClassDrawing> activeClasses = new Dictionary<int, ObjectClassDrawing>();
			foreach (TargetObjectClassSettings set in TargetObjectClasses)
			{
				if (ClassManager.IsVirtualClassUsed(set.Number))
				{
					activeClasses[set.Number] = set.DrawingParameter;
				}
			}
			return activeClasses;
		}

		[HMIPropertyAttribute(BrowsableMode.AdvancedOnly, typeof(TargetDrawSettings), "Object Drawing", "UseAnchorFromSDS", "UseAnchorFromSDS")]
		public override bool UseAnchorFromSDS
		{
			get
			{
				// A read-only override with stored default false, so GetObjectAnchor uses the
				// per-unit anchors unless the stored value is true.
				return GetValue(() => { return false; }, "UseAnchorFromSDS");
			}
		}

		[HMIPropertyAttribute(BrowsableMode.AdvancedOnly, typeof(TMEMConfiguratorSettings), "Object Drawing", "ObjectAnchorPerUnit", "ObjectAnchorPerUnit", Editor = typeof(ObjectAnchorEditor), 
			CategorySettingsType = typeof(TargetDrawSettings))]
		[GenericDictionaryEditor(ValueConverterType = typeof(ExpandableObjectConverter), Title = "Anchor Definitions",KeyDisplayName = "UnitType", DisplayTextFormat=  GenericDictionaryEditorAttribute.DisplayTextFormats.KeyOnly, 
			ValueDisplayName = "Predefined Anchor", KeyAttributeProviderType = typeof(ReadOnlyAttributeProvider))]
		public Dictionary<UnitType, ObjectAnchor> ObjectAnchorPerUnit
		{
			get
			{
				// Defaults to the five FRONT anchors from
				// ObjectAnchorEditor.CreateDefaultObjectAnchor. Editing goes through that editor,
				// which offers only unit types not yet present.
				return GetValue(() => { return ObjectAnchorEditor.CreateDefaultObjectAnchor(); }, "ObjectAnchorPerUnit");
			}
			set
			{
				SetValue(value, "ObjectAnchorPerUnit");
			}
		}

		/// <summary>
		/// When per-unit anchors are active, the first sensor whose SensorNr equals nr decides the
		/// result. If its unit type has an anchor entry, that anchor is returned. Otherwise the
		/// loop stops and the base anchor applies. When no sensor matches, the base anchor applies
		/// too.
		/// </summary>
		public override Tuple<ObjectAnchorLengthwiseModes, ObjectAnchorCrosswiseModes> GetObjectAnchor(int nr)
		{
			
			if (!UseAnchorFromSDS)
			{
				foreach (SensorSettings sensor in TISF.Sensors.Values)
				{
					if (sensor.SensorNr == nr)
					{
						if (ObjectAnchorPerUnit.ContainsKey(sensor.UnitType))
						{
							return ObjectAnchorPerUnit[sensor.UnitType].Anchor;
						}
						break;
					}
				}
			}
			return base.GetObjectAnchor(nr);
		}
		#endregion

		#region Hidden overrides
		[HMIProperty(BrowsableMode.Never, typeof(TMConfiguratorSettings), "Misc", "EasyMode", "EasyMode")]
		public override bool EasyMode
		{
			// Easy mode is fixed on. The setter writes true to the base whatever value it
			// receives.
			get { return true; }
			set { base.EasyMode = true; }
		}
		[HMIProperty(BrowsableMode.Never, typeof(TMConfiguratorSettings), "Misc", "DisplayType", "DisplayType")]
		public override DisplayTypes DisplayType
		{
			// The display type is fixed to BEV, and there is no setter.
			get { return DisplayTypes.BEV; }
		}
		[HMIProperty(BrowsableMode.Never, typeof(TMConfiguratorSettings), "Misc", "ShowConfiguratorBar", "ShowConfiguratorBar")]
		public override bool ShowConfiguratorBar
		{
			get { return base.ShowConfiguratorBar; }
			set { base.EasyMode = value; }
		}
		[HMIProperty(BrowsableMode.Never, typeof(TMConfiguratorSettings), "Misc", "ShowTMIBTab", "ShowTMIBTab")]
		public override bool ShowTMIBTab
		{
			// The TMIB tab is always shown. Writes store true in the base.
			get { return true; }
			set { base.ShowTMIBTab = true; }
		}
		[HMIPropertyAttribute(BrowsableMode.Never, typeof(TargetDrawSettings), "3DBeamCalculation", "SlicePlaneZOffset", "SlicePlaneZOffset")]
		public override float SlicePlaneZOffset
		{
			// Slice-plane offset and cell grid size are fixed at 0.5. Each setter writes 0.5 to
			// the base so the stored value matches the getter.
			get { return 0.5f; }
			set { base.SlicePlaneZOffset = 0.5f; }
		}
		
		[HMIPropertyAttribute(BrowsableMode.Never, typeof(TargetDrawSettings), "3DBeamCalculation", "SlicePlaneCellGridSize", "SlicePlaneCellGridSize")]
		public override float SlicePlaneCellGridSize
		{
			get { return 0.5f; }
			set { base.SlicePlaneCellGridSize = 0.5f; }
		}
		[HMIProperty(BrowsableMode.Never, typeof(TMConfiguratorSettings), "Misc", "SupportedTrackingGeneration", "SupportedTrackingGeneration")]
		public override TMConfiguratorSettings.SupportedTrackingGenerations SupportedTrackingGeneration
		{
			// Tracking generation is fixed at V4orAbove, and writes store that same value.
			get { return TMConfiguratorSettings.SupportedTrackingGenerations.V4orAbove; }
			set { base.SupportedTrackingGeneration = TMConfiguratorSettings.SupportedTrackingGenerations.V4orAbove; }
		}
		[Browsable(false)]
		public override TMCModes TMCMode
		{
			// The TMC mode is fixed, and the empty setter discards writes.
			get { return TMCModes.ET_E1; }
			set { }
		}
		[HMIPropertyAttribute(BrowsableMode.Never, typeof(TargetDrawSettings), "Object Drawing", "RotateObjectByVelocityVector", "RotateObjectByVelocityVector")]
		public override bool RotateObjectByVelocityVector
		{
			// These drawing switches are fixed read-only values: objects rotate by velocity,
			// target classes cannot be removed, and the generic class drawing settings are off.
			get { return true; }
		}

		[Browsable(false)]
		public override bool CanRemoveTargetObjectClass
		{
			get { return false; }
		}

		[Browsable(false)]
		public override bool UseGenericClassDrawingSettings
		{
			get { return false; }
		}
		/// <summary>
		/// General import, handels the imported settings from the reflected properties list
		/// </summary>
		public override Dictionary<string, object> OnImportMerge(Dictionary<string, object> importedList)
		{
			// A null import returns null and does not report an error. Every other failure path
			// falls through to the error report below.
			if (importedList == null)
			{
				return null;
			}
			// we are prepared for import
			Dictionary<string, object> settingsList = SettingsList;
			try
			{
				TISFSettings importTISF = null;
				// Only a TISFSettings object that reports IsSupported is accepted. A missing key,
				// a value of another type and an unsupported TISF all skip to the error report.
				if (importedList.ContainsKey("TISFSettings"))
				{
					importTISF = importedList["TISFSettings"] as TISFSettings;
				}
				if (importTISF?.IsSupported == true)
				{
					// remove the TISF - its not a real configurator setting...
					importedList.Remove("TISFSettings");

					// With the TISF removed, the remaining entries are checked by building a
					// TMConfiguratorSettings from them. The imported entries replace the current
					// settings only when that object is supported.
					TMConfiguratorSettings importsettings = TISFSettings.CreateTMConfiguratorSettings(importedList);
					if(importsettings?.IsSupported == true)
					{
						settingsList = importedList;
						string importTisfFile = importedList.ContainsKey("TISFFile") ? importedList["TISFFile"] as string : null;
						// An imported list with no usable "TISFFile" entry saves the TISF as
						// "Imported.tisf". The chosen name is written back so the settings point
						// to the saved file.
						if(string.IsNullOrWhiteSpace(importTisfFile))
						{
							importTisfFile = "Imported.tisf";
						}
						importTISF.Save(importTisfFile);
						importedList["TISFFile"] = importTisfFile;
					}
					// If the imported settings were not supported, settingsList still refers to
					// SettingsList. The imported TISF is then placed into the current settings
					// while all other current values are kept.
					settingsList["TISFSettings"] = importTISF;
					return settingsList;
				}
			}
			catch
			{
			}
			// Reached for unsupported imports and for any exception in the import block. The
			// literal 2.4 is formatted with one decimal in the invariant culture, so the message
			// shows it with a dot whatever the locale. The current SettingsList is then returned.
			ErrorManager.Error(string.Format(SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.err_SETnotSupported, 2.4.ToString("F1", CultureInfo.InvariantCulture)));
			return settingsList;
		}

		public override void OnImportCompleted()
		{
			// Raising "TISFSettings" goes through the NotifyPropertyChanged override below, so the
			// imported TISF is synchronized before listeners react.
			NotifyPropertyChanged("TISFSettings");
		}

		[HMIPropertyAttribute(BrowsableMode.Never, typeof(TargetDrawSettings), "Scaling", "ScalingX", "ScalingX")]
		public override float ScalingX
		{
			// Scaling is fixed at 1 on all three axes. Each setter writes 1 to the base.
			get { return 1.0f; }
			set { base.ScalingX = 1.0f; }
		}
		[HMIPropertyAttribute(BrowsableMode.Never, typeof(TargetDrawSettings), "Scaling", "ScalingY", "ScalingY")]
		public override float ScalingY
		{
			get { return 1.0f; }
			set { base.ScalingY = 1.0f; }
		}
		[HMIPropertyAttribute(BrowsableMode.Never, typeof(TargetDrawSettings), "Scaling", "ScalingZ", "ScalingZ")]
		public override float ScalingZ
		{
			get { return 1.0f; }
			set { base.ScalingZ = 1.0f; }
		}
		[HMIPropertyAttribute(BrowsableMode.Never, typeof(TargetDrawSettings), "2DFFT", "For2DFFT", "For2DFFT", NotAllowedAppTypes = new SFAppType[] { SFAppType.Maps, SFAppType.ServerApp, SFAppType.DataPro }, CategorySettingsType = typeof(TargetDrawSettings))]
		public override bool For2DFFT
		{
			get
			{
				// 2D FFT drawing and the all-speed-bins option are fixed off, and there are no
				// setters.
				return false;
			}
		}

		[HMIPropertyAttribute(BrowsableMode.Never, typeof(TargetDrawSettings), "2DFFT", "AllSpeedBins", "AllSpeedBins", NotAllowedAppTypes = new SFAppType[] { SFAppType.Maps, SFAppType.ServerApp, SFAppType.DataPro }, CategorySettingsType = typeof(TargetDrawSettings))]
		public override bool AllSpeedBins
		{
			get
			{
				return false;
			}
		}
        #endregion

        [HMIProperty(BrowsableMode.AdvancedOnly, typeof(TMEMConfiguratorSettings), ConfigurationCategory, "EvaluateFinetuning", "EvaluateFinetuning")]
        public bool EvaluateFinetuning
        {
            get { return GetValue(false, "EvaluateFinetuning"); }
            set { SetValue(value, "EvaluateFinetuning"); }
        }
        [HMIPropertyAttribute(BrowsableMode.AdvancedOnly, typeof(TMEMConfiguratorSettings), ConfigurationCategory, "ForceLocalCoordinates", "ForceLocalCoordinates")]
		public bool ForceLocalCoordinates
		{
			// Local coordinates and the 3D view default to off and are shown only in advanced
			// mode.
			get { return GetValue(() => { return false; }, "ForceLocalCoordinates"); }
			set { SetValue(value, "ForceLocalCoordinates"); }
		}

		[HMIProperty(BrowsableMode.Always, typeof(TMEMConfiguratorSettings), "Misc", "ExpandWizardContent", "ExpandWizardContent")]
		public bool ExpandWizardContent
		{
			// Wizard content starts collapsed unless ExpandWizardContent is set.
			get { return GetValue(false, "ExpandWizardContent"); }
			set { SetValue(value, "ExpandWizardContent"); }
		}
		[HMIProperty(BrowsableMode.AdvancedOnly, typeof(TMEMConfiguratorSettings), "Misc", "Is3DViewAllowed", "Is3DViewAllowed")]
		public bool Is3DViewAllowed
		{
			get { return GetValue(() => { return false; }, "Is3DViewAllowed"); }
			set { SetValue(value, "Is3DViewAllowed"); }
		}

		/// <summary>
		/// Holds the per-sensor object-class mappings. It is created in each constructor, and every
		/// class-usage method above reads it.
		/// </summary>
		internal ObjectClassManager ClassManager;
		public TMEMConfiguratorSettings()
			: base()
		{
			// The default constructor does not call SubscribePropertyChangedEvents, unlike the
			// constructor that adopts another module's SettingsList.
			ClassManager = new ObjectClassManager();
			SetDLLInfo();
		}

		public TMEMConfiguratorSettings(ModuleSettings moduleSettings)
		{
			ClassManager = new ObjectClassManager();
			// The settings list is taken from moduleSettings before SetDLLInfo runs. The name and
			// colour checks in SetDLLInfo therefore see the adopted values.
			SettingsList = moduleSettings.SettingsList;
			SetDLLInfo();
			SubscribePropertyChangedEvents();
		}
		
		protected override void SetInterfaceInfoList()
		{
			base.SetInterfaceInfoList();
		}

		protected override void SetDLLInfo()
		{
			base.SetDLLInfo();
			// An empty name, or the inherited name "TM Configurator", is replaced by the
			// placeholder "${ModuleName}". A custom name is kept.
			if (string.IsNullOrWhiteSpace(Name) || Name == "TM Configurator")
			{
				Name = "${ModuleName}";
			}
			// Color.Empty means no colour was set, so only an unset module colour receives the
			// default.
			if (ModuleRectColor == Color.Empty)
			{
				ModuleRectColor = Color.LightSteelBlue;
			}
			Description = "User/Graphic Interface to configure Traffic Sensors and Devices";
			// Marks the beam-drawing settings as custom and passes the listed inherited property
			// paths, including nested ones written with dots, to MaskAttribute.
			SetAttributeCustom("SensorBeamDrawingSettings");
			MaskAttribute("EnableMultipleSensorSettings");
			MaskAttribute("TrackingDataDrawingSettings");
			MaskAttribute("AutoTimeSyncFormat");
			MaskAttribute("UnitOfLength");
			MaskAttribute("DBFFanSettings");
			MaskAttribute("InterpolatePoints");
			MaskAttribute("TOCMode");
			MaskAttribute("CenterToZero");
            MaskAttribute("DisplayFlipY");
            MaskAttribute("GuideLines");
			MaskAttribute("AutomotiveSettings");
			MaskAttribute("Invisible");
			MaskAttribute("DataProcessingTrigger");
			MaskAttribute("Beam3DCalcColouringSettings");
			MaskAttribute("IsCoProcessorEnabled");
			MaskAttribute("LegendSettings");
			MaskAttribute("AutoSaveSettings");
			MaskAttribute("ChangeSensorView");
			MaskAttribute("EnablePolygon0AutoProfiles");
			MaskAttribute("SaveValuesAfterSending");
			MaskAttribute("TargetInfoFieldLists");
			MaskAttribute("SensorDrawing.SensorBeamType");
			MaskAttribute("SensorDrawing.WaveFormIndex");
			
			MaskAttribute("ObjectClassDrawingSettings.ObjectClassDrawings");
			MaskAttribute("ObjectClassDrawingSettings.ObjectClassDrawingEnabled");
			MaskAttribute("ObjectClassDrawingSettings.SetCustomDrawingToDefault");
			MaskAttribute("ObjectClassDrawingSettings.UseGenericClassDrawingSettings");
			MaskAttribute("TargetObjectClasses.DrawingParameter.ClassName");
			MaskAttribute("TargetObjectClasses.DrawingParameter.ClassID");
		}

		public void SetDataBindings(Form owner, DataGridView grid)
		{	
			base.SetDataBindings(owner);
			
		}

		#region ClassNotifications
		/// <summary>
		/// Static, so one event is shared by all instances. Subscribers get notifications from any
		/// configurator settings object, with the sender passed through.
		/// </summary>
		internal static event PropertyChangedEventHandler GeneralPropertyChanged;
		internal static void NotifyGeneralPropertyChanged(object sender, string info)
        {
			// The null-conditional invoke does nothing when there are no subscribers.
			GeneralPropertyChanged?.Invoke(sender, new PropertyChangedEventArgs(info));
        }
		protected override void NotifyPropertyChanged(string info)
		{
			// A change to "TISFSettings" first calls TISFSettings.Synchronize with this object and
			// TISF. Only then does the base raise the event, so listeners see the synchronized
			// state.
			if (info == "TISFSettings")
			{
				TISFSettings.Synchronize(this, TISF, null, false);
			}
			base.NotifyPropertyChanged(info);
		}
		#endregion
		#region AnchorEdit
		/// <summary>
		/// Dictionary editor for per-unit object anchors. It also supplies the default anchor
		/// dictionary used by ObjectAnchorPerUnit.
		/// </summary>
		public class ObjectAnchorEditor : GenericDictionaryEditor<UnitType, ObjectAnchor>
		{
			/// <summary>
			/// Creates five entries, for the generic unit and four sensor unit types, each anchored
			/// lengthwise at FRONT. Other anchor fields keep ObjectAnchor's own defaults.
			/// </summary>
			public static Dictionary<UnitType, ObjectAnchor> CreateDefaultObjectAnchor()
			{
				return new Dictionary<UnitType, ObjectAnchor>()
				{
					{
						UnitType.Unit, new ObjectAnchor(){
							AnchorLengthwise = ObjectAnchorLengthwiseModes.FRONT
						}
					},
					{
						UnitType.SFS076, new ObjectAnchor(){
							AnchorLengthwise = ObjectAnchorLengthwiseModes.FRONT
						}
					},
					{
						UnitType.SFS077, new ObjectAnchor(){
							AnchorLengthwise = ObjectAnchorLengthwiseModes.FRONT
						}
					},
					{
						UnitType.SFS005, new ObjectAnchor(){
							AnchorLengthwise = ObjectAnchorLengthwiseModes.FRONT
						}
					},
					{
						UnitType.SFS005LRR, new ObjectAnchor(){
							AnchorLengthwise = ObjectAnchorLengthwiseModes.FRONT
						}
					}
				};
			}
			public ObjectAnchorEditor(Type type)
				: base(type)
			{
			}

			protected override object CreateInstance(Type itemType)
			{
				EditableKeyValuePair<UnitType, ObjectAnchor> newInstance = base.CreateInstance(itemType) as EditableKeyValuePair<UnitType, ObjectAnchor>;
				// If the edited object is not a TMEMConfiguratorSettings, the base instance is
				// returned without the key selection below.
				TMEMConfiguratorSettings settings = base.Context.Instance as TMEMConfiguratorSettings;
				if (settings == null)
				{
					return newInstance;
				}
				
				List<UnitType> allowedTypes = new List<UnitType>();
				// Collects every UnitType that is not Unknown, not in the excluded group, and not
				// yet in ObjectAnchorPerUnit. Enum order decides which of these comes first.
				foreach (UnitType actType in Enum.GetValues(typeof(UnitType)))
				{
					if (actType == UnitType.Unknown)
					{
						continue;
					}
					switch (actType)
					{
						case UnitType.TMCx:
						case UnitType.TMCx_AUT:
						case UnitType.TMCx_SWL:
						case UnitType.TMCx_OD:
						case UnitType.SFSP:
						case UnitType.SFSP_LRR:
						case UnitType.Riser:
							continue;
						default:
							if (!settings.ObjectAnchorPerUnit.ContainsKey(actType))
							{
								allowedTypes.Add(actType);
							}
							break;
					}
				}
				// The new entry takes the first free unit type and keeps the base instance's value
				// and editor attribute. When every allowed type already has an anchor, the method
				// returns null and nothing is added.
				if (allowedTypes.Any())
				{
					return new EditableKeyValuePair<UnitType, ObjectAnchor>(allowedTypes[0], newInstance.Value, newInstance.EditorAttribute);
				}
				else
				{
					return null;
				}
			}
		}
		#endregion

		/// <summary>
		/// Used by getDefZoneConfiguration to decide how many default zones are created. Disabled,
		/// and any undefined value, yields no zones.
		/// </summary>
		[TypeConverter(typeof(ResourceEnumConverter))]
		public enum ZonePopulationModes
		{
			Disabled = 0,
			ZoneOnly = 1,
			ZoneWithAssignment = 2,
		}
	}
}
