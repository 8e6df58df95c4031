/*
 * Holds the settings of a 3D beam view, with typed properties whose defaults are passed to
 * GetValue, maps of PTU files per beam type and SNR surface settings per sensor ID, a cache of
 * sensor pose data, and a TISFSettings object whose property notifications are forwarded. Static
 * helpers copy sensor and bus data from TISFSettings into an MDXControl or TMConfiguratorSettings,
 * and send a sync notification once they finish. SNRSettings and ISOSNRDrawingSettings describe
 * how iso-SNR surfaces are drawn, and MeshDrawingTypes is mapped onto SurfaceRenderMode.
 */
namespace SmartFrame.App.Settings.Module.View
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using Basic;
	using SmartFrame.App.Settings.Module.Beams3D.Settings;
	using SmartFrame.Basic;
	using SmartFrame.Modules.View.Beams3D;
	using SmartFrame.Modules.View.Beams3D.MDXControl;
	using SmartFrame.Modules.View.Beams3D.Settings;
	using SmartFrame.Modules.View.TMConfigurator.Settings;
	using SmartFrame.Modules.View.TMEMConfigurator.TISF;

	[Serializable]
	public class Beams3DSettings : TMEMConfiguratorSettings
	{
		internal static bool TISFChanging = false;

		/// <summary>
		/// Backing field for TISF; the setter unregisters and registers notification forwarding on
		/// whatever object is stored here.
		/// </summary>
		private TISFSettings _tisf;

		[HMIPropertyAttribute(BrowsableMode.Always, typeof(Beams3DSettings), "Misc", "RenderSlicePlanes", "RenderSlicePlanes")]
		public bool RenderSlicePlanes
		{
			get { return this.GetValue (true); }
			set { this.SetValue (value); }
		}

		[HMIPropertyAttribute(BrowsableMode.AdvancedOnly, typeof(Beams3DSettings), "Misc", "ClippingMinLimit", "ClippingMinLimit")]
		public float ClippingMinLimit
		{
			get { return this.GetValue (-15f); }
			set { this.SetValue (value); }
		}

		[HMIPropertyAttribute(BrowsableMode.AdvancedOnly, typeof(Beams3DSettings), "Misc", "ClippingMaxLimit", "ClippingMaxLimit")]
		public float ClippingMaxLimit
		{
			get { return this.GetValue (15f); }
			set { this.SetValue (value); }
		}

		[HMIPropertyAttribute(BrowsableMode.Always, typeof(Beams3DSettings), "Misc", "ReferenceBodySettings", "ReferenceBodySettings")]
		public ReferenceBodySettings ReferenceBodySettings
		{
			get { return this.GetValue (() => new ReferenceBodySettings ()); }
			set { this.SetValue (value); }
		}

		[HMIPropertyAttribute(BrowsableMode.AdvancedOnly, typeof(Beams3DSettings), "Misc", "MaxCamHeight", "MaxCamHeight")]
		public float MaxCamHeight
		{
			get { return this.GetValue (5000f); }
			set { this.SetValue (value); }
		}

		[HMIPropertyAttribute(BrowsableMode.Always, typeof(Beams3DSettings), "Misc", "ShowViewSelector", "ShowViewSelector")]
		public override bool ShowViewSelector {
			get { return true; }
			set {}
		}

		[HMIPropertyAttribute(BrowsableMode.Always, typeof(TMConfiguratorSettings), "Object Drawing", "UsePersistenceDurationPreset", "UsePersistenceDurationPreset", TypeConverter = typeof(LocalizedBooleanYesNoConverter))]
		public override bool UsePersistenceDurationPreset
		{
			// Fixed to true like ShowViewSelector; assignments have no effect.
			get { return true; }
			set { }
		}

		[HMIPropertyAttribute(BrowsableMode.AdvancedOnly, typeof(Beams3DSettings), "LaneAssignment", "LanesColor", "LanesColor", CategorySettingsType = typeof(TMEMConfiguratorSettings))]
		public Color LanesColor
		{
			// LanesColor and the inherited LaneColor read and write the same storage, so changing
			// either one changes both.
			get { return this.LaneColor; }
			set { this.LaneColor = value; }
		}

		[HMIPropertyAttribute(BrowsableMode.Always, typeof(Beams3DSettings), "Misc", "PTUFiles", "PTUFiles")]
		public ObservableDictionary<SmartFrame.SensorBeamTypes, PTUFileSettings> PTUFiles
		{
			get { return this.GetValue (() => new ObservableDictionary<SmartFrame.SensorBeamTypes, PTUFileSettings> ()); }
			set { this.SetValue (value); }
		}

		[HMIPropertyAttribute(BrowsableMode.Always, typeof(Beams3DSettings), "Misc", "ISOSNRSettings", "ISOSNRSettings")]
		public ObservableDictionary<int, SNRSettings> ISOSNRSettings
		{
			get { return this.GetValue (() => new ObservableDictionary<int, SNRSettings> ()); }
			set { this.SetValue (value); }
		}

		[Serializable, Browsable(false)]
		public class SensorData : SmartFrame.App.Settings.Module.View.SensorData
		{
			public SensorData(SensorSettings sensor)
			{
				this.Update(sensor);
			}

			/// <summary>
			/// Copies key, type, position and angles from the sensor, but returns true only when
			/// the type, the height Z or the pitch changed. Example: a sensor that moves only in X
			/// from 1 to 2 updates Position yet returns false.
			/// </summary>
			public bool Update(SensorSettings sensor)
			{
				ID = sensor.Key;

				bool changed = false;
				changed |= Type != sensor.SensorType;
				Type = sensor.SensorType;
				// Z is compared against the old Position before the next line overwrites it;
				// reversing the two lines would make the check always find them equal.
				changed |= !CalcUtil.isEqual (Position.Z, sensor.Position.Z, CalcUtil.Tolerance);
				Position = new Microsoft.DirectX.Vector3 ((float)sensor.Position.X, (float)sensor.Position.Y, (float)sensor.Position.Z);
				Orientation.Yaw = new Angle180180 (sensor.Angle);
				// Pitch is compared before it is replaced, for the same reason as the Z check; yaw
				// changes are copied but never counted.
				changed |= !CalcUtil.isEqual (Orientation.Pitch.Deg, sensor.Elevation);
				Orientation.Pitch = new Angle180180 ((double)sensor.Elevation);

				return changed;
			}
		}

		[HMIPropertyAttribute(BrowsableMode.Always, typeof(Beams3DSettings), "Misc", "UsedSensors", "UsedSensors")]
		public ObservableDictionary<int, SensorData> UsedSensors
		{
			get { return this.GetValue (() => new ObservableDictionary<int, SensorData> ()); }
			set { this.SetValue (value); }
		}

		/// <summary>
		/// Returns null for an unknown ID instead of letting the dictionary indexer throw.
		/// </summary>
		internal SensorData GetSensorData(int sensorID)
		{
			if (!UsedSensors.ContainsKey (sensorID))
				return null;
			return UsedSensors [sensorID];
		}

		internal bool Uses3DElevationFile(SmartFrame.SensorBeamTypes type)
		{
			// All four conditions must hold: a type other than NONE, an entry for it, at least one
			// azimuth file, and a first file name that contains "3D". The match is case-sensitive,
			// so "beam_3D" passes and "beam_3d" does not.
			return (type != SmartFrame.SensorBeamTypes.NONE) && PTUFiles.ContainsKey (type) && (PTUFiles [type].AzimuthFiles.Count > 0) && PTUFiles [type].AzimuthFiles [0].Contains ("3D");
		}

		/// <summary>
		/// Returns null when no SNR settings are stored for the sensor ID.
		/// </summary>
		public SNRSettings GetSNRSettings(int sensorID)
		{
			if (!ISOSNRSettings.ContainsKey (sensorID))
				return null;
			return ISOSNRSettings [sensorID];
		}

		[Obsolete ("Do you need it -> remove obsolete status", false)]
		public Elevation3DFileReader GetPTU3DReader(int sensorID)
		{
			// An unknown sensor resolves to NONE, which Uses3DElevationFile rejects, so the method
			// returns null without reading any file.
			var sensorType = GetSensorData (sensorID)?.Type ?? SmartFrame.SensorBeamTypes.NONE;
			if (!Uses3DElevationFile (sensorType))
				return null;

			Elevation3DFileReader result = new Elevation3DFileReader ();
			// A failed read also yields null, so callers get either a reader that has loaded the
			// file or nothing at all.
			if (!result.ReadPTUFile (PTUFiles [sensorType].AzimuthFiles[0]))
				return null;
			return result;
		}

		[Browsable(false)]
		override public TISFSettings TISF
		{
			get
			{
				return this._tisf;
			}

			set
			{
				if (System.Object.Equals(this._tisf, value))
				{
					return;
				}

				// "TISFChanging" is raised before the old object is unregistered, so listeners see
				// it while the old value is still in place.
				this.NotifyPropertyChanged ("TISFChanging");
				if (this._tisf != null)
				{
					this.UnregisterForwardingPropertyNotification (this._tisf);
				}

				this._tisf = value;

				// Assigning null ends here, after the old object has been unregistered and without
				// a "TISFSettings" notification.
				if (value == null)
				{
					return;
				}

				// The change is announced before forwarding is registered on the new object.
				this.NotifyPropertyChanged ("TISFSettings");

				this.RegisterForwardingPropertyNotification (this._tisf);
			}
		}

		[Browsable(false)]
		override public bool ShowBeamOnPlane
		{
			get { return false; }
			set {}
		}

		[Browsable(false)]
		override public bool ShowSensorBeamsDiagram
		{
			get { return false; }
			set { }
		}
			
		[Browsable(false)]
		override public DisplayTypes DisplayType { get { return DisplayTypes.Beam; } }

		[Browsable(false)]
		public bool EnableDNSLookup { get; set; }
		[Browsable(false)]
		public bool FiltersPerUnit { get; set; }
		[Browsable(false)]
		public bool TargetsSymbolSettings { get; set; }
		[Browsable(false)]
		public bool ObjectAnchorPerUnit { get; set; }

		/// <summary>
		/// Calls SetDLLInfo so that the name, colour and attribute masks are in place on the
		/// settingsList present at this point.
		/// </summary>
		public Beams3DSettings () : base ()
		{
			this.SetDLLInfo ();
		}

		/// <summary>
		/// SetDLLInfo runs first; the module's settings list is then adopted and property change
		/// subscriptions are set up.
		/// </summary>
		public Beams3DSettings (ModuleSettings moduleSettings) : base ()
		{
			this.SetDLLInfo ();

			settingsList = moduleSettings.SettingsList;

			this.SubscribePropertyChangedEvents ();
		}

		/// <summary>
		/// Setting TISF to null goes through its setter, which raises "TISFChanging" and
		/// unregisters forwarding before the base class disposes.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			this.TISF = null;
			base.Dispose (disposing);
		}

		protected override void SetInterfaceInfoList ()
		{
			base.SetInterfaceInfoList ();
		}

		/// <summary>
		/// Name and ModuleRectColor are written only when the stored value is empty, so values that
		/// are already set are kept.
		/// </summary>
		protected override void SetDLLInfo ()
		{
			base.SetDLLInfo ();

			if (string.IsNullOrEmpty (settingsList ["Name"] as string))
				settingsList ["Name"] = "Beams3D";

			if ((Color)settingsList ["ModuleRectColor"] == Color.Empty)
				settingsList ["ModuleRectColor"] = Color.LightSteelBlue;

			description = "SensorSystem3D for SmartFrameViews";

			// These names are marked custom here, and the same names are also masked in the list
			// below.
			this.SetAttributeCustom ("TargetInfoFieldLists");
			this.SetAttributeCustom ("TargetsSymbolSettings");
			this.SetAttributeCustom ("EnableDNSLookup");

			// Mask properties
			this.MaskAttribute ("SensorBeamDrawingSettings");
			this.MaskAttribute ("ShowSensorBeamsDiagram");
			this.MaskAttribute ("ShowSensorBeamsLegend");
			this.MaskAttribute ("BeamsLegendLocation");
			this.MaskAttribute ("CameraColor");
			this.MaskAttribute ("CameraInactiveColor");
			this.MaskAttribute ("TWEKTSDGTableStyle");
			this.MaskAttribute ("ColorComHub_1");
			this.MaskAttribute ("ColorComHub_2");
			this.MaskAttribute ("ColorComHub_3");
			this.MaskAttribute ("ColorComHub_4");
			this.MaskAttribute ("HeatMapSettings");
			this.MaskAttribute ("DefaultTrackedObjectsColors");
			this.MaskAttribute ("DefaultDetectedTargetsColors");
			this.MaskAttribute ("AssignedLaneColor");
			this.MaskAttribute ("UnassignedLaneColor");
			this.MaskAttribute ("AssignedAuxLaneColor");
			this.MaskAttribute ("ShowLaneAssignment");
			this.MaskAttribute ("CoverageConfigurations");
			this.MaskAttribute ("EnableDNSLookup");
			this.MaskAttribute ("EnableUseBand76");
			this.MaskAttribute ("EnableUseQueueLengthApp_RR");
			this.MaskAttribute ("EnableUseTMIBv3");
			this.MaskAttribute ("EvaluateFinetuning");
			this.MaskAttribute ("AnalyzerSettings");
			this.MaskAttribute ("TISFConfiguration");
			this.MaskAttribute ("InternalConfiguration");
			this.MaskAttribute ("ZonePopulationMode");
			this.MaskAttribute ("ForceLocalCoordinates");
			this.MaskAttribute ("HeatMapSettings");
			this.MaskAttribute ("AllowRoll");
			this.MaskAttribute ("Is3DViewAllowed");
			this.MaskAttribute ("ExpandWizardContent");
			this.MaskAttribute ("IsAutoFBSelectActive");
			this.MaskAttribute ("ShowCenter");
			this.MaskAttribute ("DefObjectAnchorCrosswise");
			this.MaskAttribute ("DefObjectAnchorLengthwise");
			this.MaskAttribute ("ObjectAnchorPerUnit");
			this.MaskAttribute ("TargetDisplayStyle");
			this.MaskAttribute ("TargetObjectClasses");
			this.MaskAttribute ("TargetObjectsConfigurations");
			this.MaskAttribute ("OverlayOffsetY");
			this.MaskAttribute ("OverlayOffset_Y");
			this.MaskAttribute ("OverlayOffsetX");
			this.MaskAttribute ("OverlayOffset_X");
			this.MaskAttribute ("SensorBeamImageSettings");
			this.MaskAttribute ("TargetInfoFieldLists");
			this.MaskAttribute ("TargetsSymbolSettings");
			this.MaskAttribute ("EnableAutoMissedFramesAcquisition");
			this.MaskAttribute ("SRCProperties");
			this.MaskAttribute ("EnableAutoTimeSync");
			this.MaskAttribute ("LoadReplaySettings");
			this.MaskAttribute ("AutoSaveSettings");
			this.MaskAttribute ("SendQueryRetryInterval");
			this.MaskAttribute ("DigitsToCheck");
			this.MaskAttribute ("FiltersPerUnit");
			this.MaskAttribute ("IsSupported");
			this.MaskAttribute ("TISF.EnableDNSLookup");
		}

		/// <summary>
		/// Returns without doing anything when the control has no sensor settings for the key or
		/// tisf rejects it; otherwise it syncs and notifies with the TISF sensor as the source.
		/// </summary>
		public static void SynchronizeSensor(MDXControl control, TISFSettings tisf, int key, bool forceSensorBeamRecalc)
		{
			if (!control.Settings.SensorSettings.ContainsKey(key) || !tisf.validSensorKey(key))
				return;
			_synchronizeSensor (control, tisf, key, forceSensorBeamRecalc);
			control.NotifyPropertyChanged(tisf.Sensors [key], TISFSettings.PropertySensorSync);
		}

		/// <summary>
		/// When isUsedByTMC is set, every sensor in the control's settings is either synced or, if
		/// TISF no longer holds it, has its position entry removed by SensorNr. Otherwise positions
		/// are rebuilt by the control. Both paths end with one notification that has the control as
		/// its source.
		/// </summary>
		public static void SynchronizeSensors(MDXControl control, TISFSettings tisf, bool forceSensorBeamRecalc)
		{
			if (control.isUsedByTMC)
			{
				foreach (SpecificSensorSettings sensorSettings in control.Settings.SensorSettings.Values) 
				{
					if (!tisf.Sensors.ContainsKey (sensorSettings.Key)) 
					{
						// Removal uses SensorNr while the lookup in tisf uses Key; both come from
						// the same settings entry.
						if (control.SensorPositions.ContainsKey (sensorSettings.SensorNr))
							control.SensorPositions.Remove (sensorSettings.SensorNr);						
					}
					else
					{
						SynchronizeSensor (control, tisf, sensorSettings.Key, forceSensorBeamRecalc);
					}
				}
			}
			else
			{
				control.updateSensorsFromPositions ();
			}
			control.NotifyPropertyChanged(control, TISFSettings.PropertySensorSync);
		}

		/// <summary>
		/// Expects both dictionaries to contain the key, which SynchronizeSensor checks; the
		/// renderer's data for the sensor is invalidated before any value is copied.
		/// </summary>
		static private void _synchronizeSensor(MDXControl control, TISFSettings tisf, int key, bool forceSensorBeamRecalc)
		{
			SpecificSensorSettings settings = control.Settings.SensorSettings [key];
			SensorSettings sensor = tisf.Sensors [key];

			control.sensorRenderer.Invalidate (sensor);
			settings.SensorID = sensor.SensorID;
			settings.CoProcessorID = sensor.CoProcessorID;
			settings.BusNr = tisf.Bus (tisf.Sensors [key]);
			settings.UnitType = sensor.UnitType;
			settings.Name = sensor.HMIName;
			// Only X, Y and the yaw angle are set here; the Z height is applied last, together
			// with elevation.
			control.UpdateSensorPosition (settings.SensorNr, (float)sensor.Position.X, (float)sensor.Position.Y, sensor.Angle);
			// Alignment is reset to 0 on every sync.
			control.UpdateSensorAlignment (settings.SensorNr, 0);
			// Pads SensorDrawing with default entries until index SensorNr exists. Example: with
			// Count 2 and SensorNr 4, three entries are added at indices 2, 3 and 4.
			while (control.Settings.SensorDrawing.Count <= settings.SensorNr)
				control.Settings.SensorDrawing.Add (new SensorDrawingSettings());
			// Recalculation is forced only when the beam type differs and the force flag is set;
			// the comparison has to run before the next line overwrites the stored type.
			if (!(control.Settings.SensorDrawing [settings.SensorNr].SensorBeamType == sensor.SensorType) & forceSensorBeamRecalc)
				control.ForceRecalculateSensorBeam (settings.SensorNr, true);
			control.Settings.SensorDrawing [settings.SensorNr].SensorBeamType = sensor.SensorType;
			control.Settings.SensorDrawing [settings.SensorNr].WaveFormIndex = sensor.FrequencyBand;
			// The force flag is passed on here as well, so a height or elevation change can
			// trigger a recalculation without any change of type.
			control.UpdateSensorHeightAndElevation (settings.SensorNr, (float)sensor.Position.Z, sensor.Elevation, forceSensorBeamRecalc);
		}

		static public void SynchronizeBus(TMConfiguratorSettings settings, TISFSettings tisf)
		{
			// Iterates over sensors and then over TMIBs, so TMIB settings are updated as well.
			foreach (SensorSettings sensor in tisf.Sensors.Values) 
			{
				_synchronizeBus (settings, tisf, sensor.Key);
			}
			foreach (var tmibKey in tisf.TMIBs.Keys)
			{
				_synchronizeBus (settings, tisf, tmibKey);
			}
		}

		/// <summary>
		/// Updates one entry per key; keys that neither target dictionary contains are skipped
		/// without error.
		/// </summary>
		static private void _synchronizeBus(TMConfiguratorSettings settings, TISFSettings tisf, int key)
		{
			// If TISF holds the key as a sensor but the settings do not, the TMIB branch is still
			// tried for the same key.
			if (tisf.Sensors.ContainsKey (key) && settings.SensorSettings.ContainsKey (key))
				settings.SensorSettings [key].BusNr = tisf.Bus (tisf.Sensors [key]);
			else if (tisf.TMIBs.ContainsKey (key) && settings.TMIBSensorSettings.ContainsKey (key))
				settings.TMIBSensorSettings [key].BusNr = tisf.Bus (tisf.TMIBs [key]);
		}
	}
}

namespace SmartFrame.App.Settings.Module.Beams3D.Settings
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Linq;
	using System.Runtime.Serialization;
	using SmartFrame.Basic;
	using SmartFrame.Generic;
	using SmartFrame.App.Settings.Module.View;

	/// <summary>
	/// SNR surface settings for one sensor ID, as stored in Beams3DSettings.ISOSNRSettings.
	/// </summary>
	[Serializable]
	public class SNRSettings : BaseSettingsSerializable
	{
		[Serializable, TypeConverter(typeof(ResourceEnumConverter))]
		public enum MeshDrawingTypes
		{
			None = 0,
			DrawPoints = 1,
			DrawWireFrame = 2,
			DrawPointsOnly = 3,
			DrawWireFrameOnly = 4
		}
		public static IEnumerable<MeshDrawingTypes> MeshDrawingTypesValues
		{
			// Lists every enum value, None included, in declaration order.
			get { return Enum.GetValues (typeof(MeshDrawingTypes)).Cast<MeshDrawingTypes> (); }
		}

		public static IEnumerable<BeamDrawingSettings.DrawModes> DrawModeValues
		{
			// Offers only these three draw modes, not every value of DrawModes.
			get { return new[] {BeamDrawingSettings.DrawModes.None, BeamDrawingSettings.DrawModes.MaxAtAzimuthPerElevation, BeamDrawingSettings.DrawModes.MaxAtBeam}; }
		}

		public static IEnumerable<BeamDrawingSettings.RangeModes> RangeModeValues
		{
			get { return Enum.GetValues (typeof(BeamDrawingSettings.RangeModes)).Cast<BeamDrawingSettings.RangeModes> (); }
		}

		/// <summary>
		/// None and any value not listed fall through to Solid. Example: DrawWireFrame maps to
		/// WireFrameOnSolid, while DrawWireFrameOnly maps to WireFrameOnly.
		/// </summary>
		public static SurfaceRenderMode DrawingType2RenderMode(MeshDrawingTypes mdt)
		{
			switch (mdt)
			{
			case MeshDrawingTypes.DrawPoints:
				return SurfaceRenderMode.PointsOnSolid;
			case MeshDrawingTypes.DrawWireFrame:
				return SurfaceRenderMode.WireFrameOnSolid;
			case MeshDrawingTypes.DrawPointsOnly:
				return SurfaceRenderMode.PointsOnly;
			case MeshDrawingTypes.DrawWireFrameOnly:
				return SurfaceRenderMode.WireFrameOnly;
			default:
				return SurfaceRenderMode.Solid;
			}
		}

		[HMIPropertyAttribute(BrowsableMode.Always, typeof(SNRSettings), "Misc", "DrawingSettingsList", "DrawingSettingsList")]
		public ObservableList<ISOSNRDrawingSettings> DrawingSettingsList
		{
			// The default list starts with one ISOSNRDrawingSettings entry, which has DoDraw set
			// to true, rather than being empty.
			get { return this.GetValue (() => new ObservableList<ISOSNRDrawingSettings> { new ISOSNRDrawingSettings () }); }
			set { this.SetValue (value); }
		}

		[HMIPropertyAttribute(BrowsableMode.Always, typeof(SNRSettings), "Misc", "MeshDrawing", "MeshDrawing")]
		public MeshDrawingTypes MeshDrawing
		{
			get { return this.GetValue (MeshDrawingTypes.None); }
			set { this.SetValue (value); }
		}

		[HMIPropertyAttribute(BrowsableMode.Always, typeof(SNRSettings), "Misc", "MeshRenderMode", "MeshRenderMode")]
		public SurfaceRenderMode MeshRenderMode
		{
			// Read-only and derived from MeshDrawing each time it is read, so the only way to
			// change it is to set MeshDrawing.
			get { return DrawingType2RenderMode (MeshDrawing); }
		}

		[HMIPropertyAttribute(BrowsableMode.Always, typeof(SNRSettings), "Misc", "ClipAllAbove", "ClipAllAbove")]
		public float ClipAllAbove
		{
			// The default clip band runs from -10 to 10 together with ClipAllBelow; EnableClipping
			// is false by default.
			get { return this.GetValue (10f); }
			set { this.SetValue (value); }
		}

		[HMIPropertyAttribute(BrowsableMode.Always, typeof(SNRSettings), "Misc", "ClipAllBelow", "ClipAllBelow")]
		public float ClipAllBelow
		{
			get { return this.GetValue (-10f); }
			set { this.SetValue (value); }
		}

		[HMIPropertyAttribute(BrowsableMode.Always, typeof(SNRSettings), "Misc", "EnableClipping", "EnableClipping")]
		public bool EnableClipping
		{
			get { return this.GetValue (false); }
			set { this.SetValue (value); }
		}

		[HMIPropertyAttribute(BrowsableMode.Always, typeof(SNRSettings), "Misc", "EnableSWLimits", "EnableSWLimits")]
		public bool EnableSWLimits
		{
			get { return this.GetValue (true); }
			set { this.SetValue (value); }
		}

		[HMIPropertyAttribute(BrowsableMode.Always, typeof(SNRSettings), "Misc", "SliceSettings", "SliceSettings")]
		public SliceDrawingSettings SliceSettings
		{
			get { return this.GetValue (() => new SliceDrawingSettings ()); }
			set { this.SetValue (value); }
		}

		public SNRSettings() : base()
		{}

		/// <summary>
		/// Deserialization constructor that passes everything to the base class.
		/// </summary>
		public SNRSettings(SerializationInfo info, StreamingContext context) : base(info, context)
		{ }
	}

	/// <summary>
	/// One iso-SNR surface: the SNR level to draw it at (default 20), its colour (default orange),
	/// alpha (default 255, the byte maximum) and whether it is drawn.
	/// </summary>
	[Serializable]
	public class ISOSNRDrawingSettings : BaseSettingsSerializable
	{
		[HMIPropertyAttribute(BrowsableMode.Always, typeof(ISOSNRDrawingSettings), "Misc", "DrawSurfaceAtSNR", "DrawSurfaceAtSNR")]
		public float DrawSurfaceAtSNR
		{
			get { return this.GetValue (20f); }
			set { this.SetValue (value); }
		}

		[HMIPropertyAttribute(BrowsableMode.Always, typeof(ISOSNRDrawingSettings), "Misc", "SurfaceColor", "SurfaceColor")]
		public Color SurfaceColor
		{
			get { return this.GetValue (Color.Orange); }
			set { this.SetValue (value); }
		}

		[HMIPropertyAttribute(BrowsableMode.Always, typeof(ISOSNRDrawingSettings), "Misc", "AlphaValue", "AlphaValue")]
		public byte AlphaValue
		{
			get { return this.GetValue ((byte)255); }
			set { this.SetValue (value); }
		}

		[HMIPropertyAttribute(BrowsableMode.Always, typeof(ISOSNRDrawingSettings), "Misc", "DoDraw", "DoDraw")]
		public bool DoDraw
		{
			get { return this.GetValue (true); }
			set { this.SetValue (value); }
		}

		public ISOSNRDrawingSettings() : base()
		{}

		/// <summary>
		/// Deserialization constructor that passes everything to the base class.
		/// </summary>
		public ISOSNRDrawingSettings(SerializationInfo info, StreamingContext context) : base(info, context)
		{ }
	}
}
