/*
 * Hosts the Direct3D drive view for the configurator and ties it to settings, CAN traffic and the
 * on-screen tools. When the owning form is shown, the control builds its popup and pan/zoom hosts,
 * initializes the renderer and registers the measuring tools; closing and disposal undo this.
 * Interpreted CAN messages are routed by interpretation type to the statistics, trigger and sensor
 * renderers. Assigning Settings rewires change subscriptions and replays change events, and
 * settings_PropertyChanged rebuilds sensors, beams and map rendering from them. Sensor moves,
 * rotations and elevation changes go through sensorPositions, are applied to the linked sensors
 * from getListOfUMMRSensors, and reposition existing targets.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using SmartFrame.Basic;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.App.Manager;
using SmartFrame.Generic;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.WPF.Controls;
using SmartFrame.Modules.View.TargetDraw;

using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.ContextMenus;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;

using SmartFrame.Generic.Interfaces.DX3D;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Generics.Manager;
using GMap.NET.ObjectModel;
using WPFHostControl = SmartFrame.Modules.View.TMEMConfigurator.ContextMenus.WPFHostControl;

#pragma warning disable 0169 // discretion : warning CS0169: The field is never used

namespace SmartFrame.Modules.View.TMEMConfigurator
{
	/*!
	 * \brief MDX Renderer control
	 *
	 * DriveView is an interface for displaying detection information on a track or a map. Additionally, the user can interact with the visualization via GUI elements, 
	 * e.g. provide input from a given JSON file, change the colour scheme, change the font size, etc. 
         * The DrivewView input comes from the CAN EventHandler. 
         * 
         * This class provides the MDX renderer. 
	 */
	public partial class MDXTMEMControl : DriveViewMDXControl, IDX3DRenderer, IControlDX3D, IControlUpdateZOrder, IMDXRenderer, IWizardPageMouseInfo
	{
		#region form handling
		/// <summary>
		/// Builds the overlays only once the form is shown. The flags popup is anchored at the
		/// control's width and height (its bottom-right corner), and the pan/zoom host is owned by
		/// owningForm, with its Move handler keeping the overlay z-order. The renderer is set up
		/// before any tool calls initDX3D. Each tool is then activated, made visible and reset
		/// before it joins HMIControls.
		/// </summary>
		private void Form_Shown(object sender, EventArgs e)
		{
			FlagsAndInfoBox = new MainPopupControl(this);
			FlagsAndInfoBoxWrapper = new WPFHostControl(this, FlagsAndInfoBox);
			FlagsAndInfoBoxWrapper.Header = global::SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.FlagsAndInfoBoxHeader;
			FlagsAndInfoBoxWrapper.Visible = true;
			FlagsAndInfoBoxWrapper.SetLocation(new Point(Size.Width, Size.Height), false);

			PanZoomBox = new PanZoomControl(this);
			PanZoomBoxWrapper = new HostControl(owningForm, PanZoomBox);
			PanZoomBoxWrapper.Visible = true;
			PanZoomBoxWrapper.Move += OnPanZoomBoxMove;
			PanZoomBoxWrapper.UpdateLocation();

			InitializeDX3DRenderer();

			InfoGraphics.initDX3D(this);
			DistanceRuler.Active = true;
			DistanceRuler.Visible = true;
			DistanceRuler.initDX3D(this);
			DistanceRuler.Reset(false);
			AngleRuler.Active = true;
			AngleRuler.Visible = true;
			AngleRuler.initDX3D(this);
			AngleRuler.Reset(false);
			PowerMeter.Active = true;
			PowerMeter.Visible = true;
			PowerMeter.initDX3D(this);
			PowerMeter.Reset(false);
			WorldOrientationTool.Active = true;
			WorldOrientationTool.Visible = true;
			WorldOrientationTool.initDX3D(this);
			WorldOrientationTool.Reset(false);

			// HMIControls receives the tools in this order. InfoGraphics is initialized but,
			// unlike the others, is not activated or reset here.
			HMIControls.Add(WorldOrientationTool);
			HMIControls.Add(PowerMeter);
			HMIControls.Add(DistanceRuler);
			HMIControls.Add(AngleRuler);
			HMIControls.Add(InfoGraphics);

			// Drag and drop is enabled only after the tools exist, so a drop handled by this
			// control meets an initialized scene.
			AllowDrop = true;
			DragOver += new DragEventHandler(MDXTMEMControl_DragOver);
			DragDrop += new DragEventHandler(MDXTMEMControl_DragDrop);
		}

		/// <summary>
		/// Detaches this handler and the CAN and global-unit handlers, so neither the closing form
		/// nor the application-wide settings call back into the control. It then empties
		/// HMIControls, releases each tool's DX3D resources and calls update(null, null) as the
		/// last step.
		/// </summary>
		private void FormClosing(object sender, FormClosingEventArgs e)
		{
			owningForm.FormClosing -= FormClosing;
			owningForm.CANMessageReceived -= CANMessageReceived;
			SettingsManager.Instance.AppSettings.GlobalUnitSettings.PropertyChanged -= GlobalUnitSettings_PropertyChanged;
			HMIControls.Clear();
			CompassUpdater.Instance.Reset();
			InfoGraphics.deInitDX3D(this);
			DistanceRuler.deInitDX3D(this);
			AngleRuler.deInitDX3D(this);
			WorldOrientationTool.deInitDX3D(this);
			PowerMeter.deInitDX3D(this);
			update(null, null);
		}

		/// <summary>
		/// A null event or message is ignored. Every exception thrown while dispatching is
		/// swallowed, so one bad frame does not stop later frames. Interpretation types not listed
		/// below are dropped.
		/// </summary>
		private void CANMessageReceived(object sender, IntrpretedMessageEventArgs args)
		{
			if (args?.Message == null)
			{
				return;
			}
			try
			{
				// True when no triggering frame is attached or its FileTime is anything other than
				// -1. For example, a frame with FileTime -1 yields false, and that flag is passed
				// to the statistics handlers.
				var ARSActualAvailable = args.Data.TriggerdCANFrame == null || args.Data.TriggerdCANFrame.FileTime != -1;//=refresh frame
				switch (args.Message.InterpretationType)
				{
					// Statistics and Statistics_v7 take the same handler and differ only in the
					// zone-count field name, "u6_nof_zones" versus "u8_nof_zones".
					case (int)InterpretationTypes.Statistics:
						statisticsRenderer.HandleStatisticsFrameV2V3(args.Message, ARSActualAvailable, "u6_nof_zones", "u4_nof_classes");
                        break;
                    case (int)InterpretationTypes.Statistics_v7:
						statisticsRenderer.HandleStatisticsFrameV2V3(args.Message, ARSActualAvailable, "u8_nof_zones", "u4_nof_classes");
						break;
					// The extended V4 and V5 statistics only feed the trigger renderer's queues.
					case (int)InterpretationTypes.StatisticsExtV4:
					case (int)InterpretationTypes.StatisticsExtV5:
						triggerRenderer.UpdateQueues(args.Message);
						break;
					// StatsMSG3V6 runs the periodic statistics path first and then the same
					// instant-statistics sequence as InstantStatistics. That sequence reads
					// TriggerdCANFrame.Ident.
					case (int)InterpretationTypes.StatsMSG3V6:
						statisticsRenderer.HandleStatisticsFrameV2V3(args.Message, ARSActualAvailable, "u8_nof_zones", "u4_nof_classes");
						sensorRenderer.HandleInstantStatistics(args.Message, args.Data.TriggerdCANFrame.Ident);
						statisticsRenderer.HandleInstantStatisticsFrameV2V3(args.Message);
						sensorRenderer.UpdateInfoRects(args.Message);
						break;
					case (int)InterpretationTypes.InstantStatistics:
						sensorRenderer.HandleInstantStatistics(args.Message, args.Data.TriggerdCANFrame.Ident);
						statisticsRenderer.HandleInstantStatisticsFrameV2V3(args.Message);
						sensorRenderer.UpdateInfoRects(args.Message);
						break;
					case (int)InterpretationTypes.SensorInfo:
					case (int)InterpretationTypes.SensorInfoExt:
						sensorRenderer.UpdateInfoRects(args.Message);
						break;
					case (int)InterpretationTypes.TrackedObject_v7:
                        sensorRenderer.HandleTrackedObjects(args.Message, args.Data.TriggerdCANFrame.Ident);
                        break;
				}
			}
			catch
			{
				// ignore or log exceptions (but not with debugger due to performance issues due to logging!)
			}
		}
		#endregion
		#region Settings
		/// <summary>
		/// A null value is ignored, so the current settings cannot be cleared through this setter.
		/// The old instance is unsubscribed and its video overlay unregistered before the swap. The
		/// new one gets forceLocalCoordinates copied before device proxies are cleared. Replaying
		/// "Settings" and then "ImageFile" rebuilds the view as if those properties had changed.
		/// The overlay is registered last.
		/// </summary>
		public TMEMConfiguratorSettings Settings
		{
			get
			{
				return settings;
			}
			set
			{
				if (value == null)
					return;
				if (settings != null)
				{
					settings.TISF.Location.Map.PropertyChanged -= LocationMap_PropertyChanged;
					settings.PropertyChanged -= settings_PropertyChanged;
					settings.UnSubscribePropertyChangedEvents();

					CamManager.Instance.Unregister(settings.VideoOverlayHelper);
				}
				settings = value;
				base.Settings = settings;

				if (settings != null)
				{
					ITMSensorSupport.forceLocalCoordinates = settings.ForceLocalCoordinates;

					Master?.ClearDeviceProxies();
					ResetSensorBeamConfiguration();

					settings.PropertyChanged += settings_PropertyChanged;
					settings.TISF.Location.Map.PropertyChanged += LocationMap_PropertyChanged;
					settings.SubscribePropertyChangedEvents();

					// Trigger settings Changed
					settings_PropertyChanged(this, new PropertyChangedEventArgs("Settings"));
					settings_PropertyChanged(this, new PropertyChangedEventArgs("ImageFile"));

					CamManager.Instance.Register(settings.VideoOverlayHelper);
				}
				NotifyPropertyChanged("Settings");

			}
		}

		/// <summary>
		/// Only the first matching branch runs. Whichever branch runs, the original sender and
		/// arguments are forwarded to this control's PropertyChanged subscribers at the end.
		/// </summary>
		private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// standard code
			if (e.IsProperty("IsRemoving"))
			{
				this.GetRenderControl(sender.GetType())?.Invalidate(sender);
			}
			else if (e.IsProperty(nameof(Settings), nameof(TISF.TISFSettings)))
			{
				// A full rebuild: sensor data and device proxies are dropped, and the interpreter
				// reloads its CAN spec unless undo/redo suppresses it. Sensors are then
				// synchronized with the TISF settings, and only after that are beams, the map,
				// auxiliary drawing, hardware proxies and lane assignment set up again.
				resetSensorData();
				Master.ClearDeviceProxies();

				if ((owningForm != null) && !owningForm.Master.UndoRedoContext.SuppressCANSpecReload)
					owningForm.ForceInterpreterToReloadCANSpec();

				TISF.TISFSettings.SynchronizeSensors(this, settings.TISF, true);

				SetUpSensorBeamRendering();
				// The map image is rebuilt only while the master is shown or its initial settings
				// are incomplete, and only when undo/redo is not suppressing map
				// re-initialization.
				if ((Master.Shown || !Master.initialSettingsComplete) && !owningForm.Master.UndoRedoContext.SuppressMapReinit)
					SetUpMapImageRendering();
				resetAuxRendering();
				Master.InitHWProxies(null);
				Master.UpdateLaneAssignment(null, null);
				Settings.InitUsedClasses();
				// Listeners receive the whole settings object for a "Settings" change and only the
				// TISF part for a TISF change.
				Master.NotifySettingsChanged(e.IsProperty(nameof(Settings)) ? (object)Settings : Settings.TISF);
			}
			else if (e.PropertyName.Equals("ForceLocalCoordinates"))
			{
				ITMSensorSupport.forceLocalCoordinates = settings.ForceLocalCoordinates;
				Master.ResetDeviceProxies();
			}
			else if (e.PropertyName.Equals("UsePersistenceDurationPreset") || e.PropertyName.Equals("DefaultPersistenceDuration") || Settings.TailSettings.Equals(sender))
			{
				// With the preset on, the global tail settings overwrite every sensor's tail
				// settings. With it off, per-sensor tail settings stay untouched.
				if (Settings.UsePersistenceDurationPreset)
				{
					foreach (SensorDrawingSettings s in Settings.SensorDrawing)
					{
						Settings.TailSettings.CopyTo(s.TailSettings);
					}
				}
			}
			else if (e.PropertyName.Equals("Opacity") && !(sender is TailDrawingSettings))
			{
				this.Invalidate();
			}
			else if (sender is TMEMConfigurator.TISF.SensorSettings)
			{
				// for sensors: make sure classes are properly enabled
				var s = sender as TMEMConfigurator.TISF.SensorSettings;
				// Class activation updates class usage. A unit-type change reinitializes that
				// sensor's classes and its relays, and a TMIB change redoes only the relays. DBM
				// and Bandwidth resynchronize just this sensor's key.
				switch (e.PropertyName)
				{
					case "ActiveClasses":
						Settings.UpdateClassesUsage(s);
						break;
					case "postUnitType":
						// update graphics style in view
						Settings.InitUsedClasses(s);
						adjustRelaysToConnection(s.Key);
						break;
					case nameof(TMEMConfigurator.TISF.SensorSettings.TMIB):
						adjustRelaysToConnection(s.Key);
						break;
					case nameof(TMEMConfigurator.TISF.SensorSettings.DBM):
					case nameof(TMEMConfigurator.TISF.SensorSettings.Bandwidth):
						TMEMConfigurator.TISF.TISFSettings.SynchronizeSensor(this, settings.TISF, s.Key, true);
						break;
				}
			}
			else if (sender is TMEMConfigurator.TISF.TMIBSettings && e.IsProperty(nameof(TMEMConfigurator.TISF.TMIBSettings.NemaTS2Active)))
			{
				foreach (var s in (sender as TMEMConfigurator.TISF.TMIBSettings).Sensors)
				{
					adjustRelaysToConnection(s);
				}
			}
			else if (e.PropertyName.Equals("ShowCameras"))
			{
				resetLineDrawing = true;
			}

            PropertyChanged?.Invoke(sender, e);
		}

		/// <summary>
		/// An invalid key does nothing. The sensor's data is reset before the relays are adjusted,
		/// and the adjustment is skipped when getSensorData returns null.
		/// </summary>
		private void adjustRelaysToConnection(int sKey)
		{
			if (Settings.TISF.validSensorKey(sKey))
			{
				resetSensorData(sKey);
				getSensorData(sKey)?.adjustRelaysToConnection(Settings.TISF);
			}
		}

		/// <summary>
		/// Only a change of the global length unit redraws the scale. Other unit changes are
		/// ignored here.
		/// </summary>
		private void GlobalUnitSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals(nameof(GlobalUnitSettings.GlobalLengthUnit)))
			{
				UpdateScaleDrawing();
			}
		}
		#endregion
		#region NotifyProperty
		/// <summary>
		/// The NonSerialized field attribute keeps the event's subscribers out of serialization.
		/// </summary>
		[field: NonSerialized()]
		public event PropertyChangedEventHandler PropertyChanged;

		internal void NotifyPropertyChanged(object sender, string info)
		{
			PropertyChanged?.Invoke(sender, new PropertyChangedEventArgs(info));
		}

		protected void NotifyPropertyChanged(string info)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
		}
		#endregion

		#region Sensor update

		/// <summary>
		/// Returns early when the alignment is unchanged. The aligned offset angle is read before
		/// and after the assignment so targets can be rotated from the old pose to the new one.
		/// Both position arguments are the same because the sensor does not move.
		/// </summary>
		private void _UpdateSensorAlignment(int sensorNr, float alignment)
		{
			if (!isValidSensorPosition(sensorNr)) return;
			if (sensorPositions[sensorNr].XAlignmentAngle == alignment) return;
			double oldAngle = sensorPositions[sensorNr].XOffsetAngleRadWithAlignment;
			sensorPositions[sensorNr].XAlignmentAngle = alignment;
			double newAngle = sensorPositions[sensorNr].XOffsetAngleRadWithAlignment;

			// ensure DrawingResolutionScaling
			resetSensorBeamRendering = true;
			// redo targets
			RecalculateTargets(sensorNr, oldAngle, newAngle, sensorPositions[sensorNr].Position, sensorPositions[sensorNr].Position);
		}

		/// <summary>
		/// Applies the alignment to the given sensor and then to each sensor in
		/// getListOfUMMRSensors. A null list means there are no linked sensors.
		/// </summary>
		internal void UpdateSensorAlignment(int sensorNr, float alignment)
		{
			if (!isValidSensorPosition(sensorNr)) return;

			_UpdateSensorAlignment(sensorNr, alignment);
			List<int> list = getListOfUMMRSensors(sensorNr);
			if (list != null)
			{
				foreach (int i in list)
				{
					_UpdateSensorAlignment(i, alignment);
				}
			}
		}


		private void _UpdateSensorHeightAndElevation(int sensorNr, float height, float elevation, bool forceSensorBeamRecalc)
		{
			if (!isValidSensorPosition(sensorNr)) return;

			// Elevation arrives in degrees and is stored in radians. For example, 30 becomes about
			// 0.5236.
			float inRad = (float)(elevation * Math.PI / 180.0);

			// make sure recalc will take place on next refresh
			if (forceSensorBeamRecalc)
				ForceRecalculateSensorBeam(sensorNr);
			// set new elevation
			if ((inRad != sensorPositions[sensorNr].ElevationAngleRad) || (sensorPositions[sensorNr].PositionZ != height))
			{
				sensorPositions[sensorNr].ElevationAngleRad = inRad;
				sensorPositions[sensorNr].PositionZ = height;
			}

			// Repaints even when height and elevation were unchanged, so a forced beam
			// recalculation becomes visible.
			this.Invalidate();
		}

		/// <summary>
		/// Applies the same height, elevation and recalculation flag to the sensor and to each
		/// linked sensor from getListOfUMMRSensors.
		/// </summary>
		internal void UpdateSensorHeightAndElevation(int sensorNr, float height, float elevation, bool forceSensorBeamRecalc)
		{
			if (!isValidSensorPosition(sensorNr)) return;

			_UpdateSensorHeightAndElevation(sensorNr, height, elevation, forceSensorBeamRecalc);
			List<int> list = getListOfUMMRSensors(sensorNr);
			if (list != null)
			{
				foreach (int i in list)
				{
					_UpdateSensorHeightAndElevation(i, height, elevation, forceSensorBeamRecalc);
				}
			}
		}

		/// <summary>
		/// Builds a flag list indexed by sensor key, padding gaps with false. With keys 0 and 3,
		/// for example, the list has four entries and indexes 1 and 2 stay false. A sensor whose
		/// UMMRID is not a valid settings key is published as using global coordinates.
		/// </summary>
		internal void PublishSensorPositions()
        {
			var GlobalCoordinateUsage = new List<bool>();
			foreach(var sKey in SensorPositions.Keys)
            {
				while (GlobalCoordinateUsage.Count <= sKey)
					GlobalCoordinateUsage.Add(false);

				SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorSettings s = settings.TISF.validSensorKey(SensorPositions[sKey].UMMRID) ? settings.TISF.Sensors[SensorPositions[sKey].UMMRID] : null;
				GlobalCoordinateUsage[sKey] = (s != null) ? DeviceProxyUtil.UseGlobalCoordinates(s) : true;
			}
			Master.PublishSensorPositions(SensorPositions, GlobalCoordinateUsage);
        }

		/// <summary>
		/// Only sets the flag, so the beam rendering is rebuilt on a later render pass rather than
		/// immediately.
		/// </summary>
		internal void ForceSensorBeamRenderingReset()
		{
			resetSensorBeamRendering = true;
		}

		/*!
		 * \brief Targets need to be repositioned when the sensor is moved.
		 */
		private void RecalculateTargets(int sensorNr, double oldAngle, double newAngle, Vector3 oldPos, Vector3 newPos)
		{
			ResetTargetMap(sensorNr);
			foreach (var target in sensorPositions[sensorNr].TargetsToDraw)
			{
				if (target.IsActive)
				{
					lock (persistenceListLock)
					{
						target.Recalc(oldPos, newPos, YawPitchRoll.CreateRad(oldAngle, sensorPositions[sensorNr].ElevationAngleRad, sensorPositions[sensorNr].RollAngleRad), YawPitchRoll.CreateRad(newAngle, sensorPositions[sensorNr].ElevationAngleRad, sensorPositions[sensorNr].RollAngleRad));
					}
					if ((settings.SensorDrawing[sensorNr].OptimizedDrawing) || (settings.ProjectObjects))
					{
						if (settings.AutomotiveSettings.UseObjectSpeedForDrawingAngle)
						{
							AddTargetToMap(sensorNr, target.Translation, target.Dimensions, target.Color, target.SpeedVector);
						}
						else
						{
							AddTargetToMap(sensorNr, target.Translation, target.Dimensions, target.Color);
						}
					}
				}
			}
		}
		public event EventHandler SensorPositionChanged;

		private void _UpdateSensorPosition(int sensorNr, float xPos, float yPos, float alignment)
		{
			if (!isValidSensorPosition(sensorNr)) return;
			// An alignment of exactly 90 or 270 is nudged by 0.001 degrees before it is compared
			// or stored.
			if ((alignment == 90) || (alignment == 270)) { alignment += 0.001f; } // fix wired bug, dunno where it is coming from :(		
			// Nothing happens unless the angle, X or Y differs. Z is always kept from the current
			// position.
			if ((sensorPositions[sensorNr].XOffsetAngle != alignment) || (xPos != sensorPositions[sensorNr].Position.X) || (yPos != sensorPositions[sensorNr].Position.Y))
			{
				double oldAngle = sensorPositions[sensorNr].XOffsetAngleRad;
				sensorPositions[sensorNr].XOffsetAngle = alignment;
				double newAngle = sensorPositions[sensorNr].XOffsetAngleRad;

				// ensure DrawingResolutionScaling
				resetSensorBeamRendering = true;
				// redo targets
				Vector3 newPosition = new Vector3(xPos, yPos, sensorPositions[sensorNr].Position.Z);
				// Targets are recalculated while Position still holds the old location, and only
				// afterwards is the new position stored and SensorPositionChanged raised.
				RecalculateTargets(sensorNr, oldAngle, newAngle, sensorPositions[sensorNr].Position, newPosition);
				// set new position
				sensorPositions[sensorNr].Position = newPosition;
				if (SensorPositionChanged != null)
				{
					SensorPositionChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Moves the given sensor and then each sensor in getListOfUMMRSensors, using the same X, Y
		/// and alignment.
		/// </summary>
		internal void UpdateSensorPosition(int sensorNr, float xPos, float yPos, float alignment)
		{
			if (!isValidSensorPosition(sensorNr))
				return;

			_UpdateSensorPosition(sensorNr, xPos, yPos, alignment);
			List<int> list = getListOfUMMRSensors(sensorNr);
			if (list == null)
				return;
			foreach (int i in list)
			{
				_UpdateSensorPosition(i, xPos, yPos, alignment);
			}
		}
		#endregion
		#region Target clearing
		/// <summary>
		/// Clearing is deferred: each sensor is only flagged to drop its targets on its next
		/// render. Passing -1, as the overload below does, matches no index, so every sensor is
		/// flagged.
		/// </summary>
		internal void ClearTargets(int skipID)
		{
			// keep sensors without new position if there was a move before
			for (int i = 0; i < sensorPositions.Count; i++)
			{
				if (i != skipID)
				{
					sensorPositions[i].ClearTargetListWithNextRendering = true;
				}
			}
		}

		internal void ClearTargets()
		{
			ClearTargets(-1);
		}
		#endregion

		#region queueLengthApp
		internal bool CanSetQueueLengthApp(int sKey)
		{
			if (!Settings.TISF.validSensorKey(sKey))
				return false;
			return CanSetQueueLengthApp(Settings.TISF.Sensors[sKey]);
		}

		/// <summary>
		/// A null sensor returns false. Only the listed FSK unit types can use the queue-length
		/// app, and then only when EnableUseQueueLengthApp_RR is set.
		/// </summary>
		internal bool CanSetQueueLengthApp(Modules.View.TMEMConfigurator.TISF.SensorSettings s)
		{
			if (s == null)
				return false;
			switch (s.UnitType)
			{
				case UnitType.SCR_RADAR_RCC_Fsk: // deprecated
				case UnitType.SCR_RADAR_RCC_Fsk_UMRR: // deprecated
				case UnitType.TMIB_RR_Fsk:
				case UnitType.MACH_Fsk:
				case UnitType.MACH200_Fsk:
				case UnitType.UMRR_Fsk: return settings.EnableUseQueueLengthApp_RR;
				default: return false;
			}
		}
		#endregion

		protected override bool Is3DViewAllowed
		{
			get
			{
				return settings.Is3DViewAllowed;
			}
		}

		internal Vector3 CurrentViewOrientation
		{
			get
			{
				return currentView.cameraUpVector;
			}
		}

		/// <summary>
		/// The angle of the camera up vector in the XY plane. For example, (1,0,0) gives 0 and
		/// (0,1,0) gives π/2.
		/// </summary>
		internal double CurrentViewOrientationAngle
		{
			get
			{
				return Math.Atan2(CurrentViewOrientation.Y, CurrentViewOrientation.X);
			}
		}

		/// <summary>
		/// The current view is stored before switching, so SetToBackupAdjustment can return to it.
		/// </summary>
		public override void SetToBirdView(double angle, Vector3 location, float offset = 50)
		{
			backupAdjustment = currentView;
			backupAdjustmentWasSet = true;
			base.SetToBirdView(angle, location, offset);
		}

		/// <summary>
		/// Whatever is brought to front last ends up on top. That is the order: the pan/zoom box,
		/// then the flags box, then every GMapElementHost on the parent form.
		/// </summary>
		public void UpdateControlsZOrder()
		{
			if (PanZoomBoxWrapper != null)
				PanZoomBoxWrapper.BringToFront();
			if (FlagsAndInfoBoxWrapper != null)
				FlagsAndInfoBoxWrapper.BringToFront();
			foreach (Control ctrl in this.ParentForm.Controls)
			{
				if (ctrl is GMapElementHost) ctrl.BringToFront();
			}
		}

		private void OnPanZoomBoxMove(object sender, EventArgs e)
		{
			UpdateControlsZOrder();
		}

		private void ResetSensorBeamConfiguration()
		{
			settings.SensorBeamImageSettings.Clear();
		}


		/// <summary>
		/// Centers each axis on its midpoint and clamps its span to between minDiff and maxDiff.
		/// For example, if min.X = 0, max.X = 10 and minDiff were 20, the sum 10 gives max.X = 15
		/// and min.X = -5. If the base calculation fails, a 100 by 100 square around the origin is
		/// used. An exception returns false.
		/// </summary>
		protected override bool CalculateBirdViewOutline(ref PointF min, ref PointF max, int sensorID)
		{
			try
			{
				if (base.CalculateBirdViewOutline(ref min, ref max, sensorID))
				{
					float diff = Math.Abs(max.X - min.X);
					if (diff < minDiff) { min.X += max.X; max.X = (min.X + minDiff) / 2; min.X = (min.X - minDiff) / 2; }
					if (diff > maxDiff) { min.X += max.X; max.X = (min.X + maxDiff) / 2; min.X = (min.X - maxDiff) / 2; }
					diff = Math.Abs(max.Y - min.Y);
					if (diff < minDiff) { min.Y += max.Y; max.Y = (min.Y + minDiff) / 2; min.Y = (min.Y - minDiff) / 2; }
					if (diff > maxDiff) { min.Y += max.Y; max.Y = (min.Y + maxDiff) / 2; min.Y = (min.Y - maxDiff) / 2; }
				}
				else
				{
					min = new PointF(-50, -50);
					max = new PointF(50, 50);
				}
				return true;
			}
			catch { }
			return false;
		}

		/// <summary>
		/// Turns off the orientation tool through its own click handler when it is checked. The
		/// computed altitude is doubled, and the camera looks straight down at (X, Y, 0) with +X as
		/// up. If no outline can be computed, the base bird view is used.
		/// </summary>
		public override void SetToBirdView()
		{
			if (owningForm.Master.tsmiOrientationTool.Checked)
			{
				owningForm.Master.WorldOrientationToolOnOff_Click(owningForm.Master.tsmiOrientationTool, new EventArgs());
			}
			float X = 0, Y = 0, altitude = 0;
			if (CalculateBirdView(ref X, ref Y, ref altitude))
			{
				altitude *= 2;
				currentView.cameraLocation = new Vector3(X, Y, altitude);
				currentView.cameraDirection = new Vector3(X, Y, 0);
				currentView.cameraUpVector = new Vector3(1, 0, 0);
				SetUpCameraPosition();
				this.Invalidate();
			}
			else
				base.SetToBirdView();
		}

		/// <summary>
		/// If no backup was ever stored, the current view is kept and the camera is only re-applied
		/// and repainted.
		/// </summary>
		internal void SetToBackupAdjustment()
		{
			if (backupAdjustmentWasSet)
				currentView = backupAdjustment;
			SetUpCameraPosition();
			this.Invalidate();
		}

		/// <summary>
		/// Event handlers are detached before their providers are disposed. Each tool releases its
		/// DX3D resources before it is disposed, and update(null, null) runs before
		/// RendererDispose. The references are then nulled so later calls see no stale objects.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				ContextMenuDispose();

				if (virtualHoverProvider != null)
				{
					virtualHoverProvider.MouseHover -= DriveViewMDXControl_MouseHover;
					virtualHoverProvider.Dispose();
					virtualHoverProvider = null;
				}
				if (MouseHoverProxy != null)
				{
					MouseHoverProxy.Execute -= MouseHoverProxy_Execute;
					MouseHoverProxy.Dispose();
					MouseHoverProxy = null;
				}
				FlagsAndInfoBox = null;
				FlagsAndInfoBoxWrapper?.Dispose();
				FlagsAndInfoBoxWrapper = null;
				if (PanZoomBoxWrapper != null)
					PanZoomBoxWrapper.Move -= OnPanZoomBoxMove;
				PanZoomBoxWrapper?.Dispose();
				PanZoomBoxWrapper = null;
				WorldOrientationTool?.deInitDX3D(this);
				WorldOrientationTool?.Dispose();
				WorldOrientationTool = null;
				AngleRuler?.deInitDX3D(this);
				AngleRuler?.Dispose();
				AngleRuler = null;
				PowerMeter?.deInitDX3D(this);
				PowerMeter?.Dispose();
				PowerMeter = null;
				DistanceRuler?.deInitDX3D(this);
				DistanceRuler?.Dispose();
				DistanceRuler = null;
				InfoGraphics?.deInitDX3D(this);
				InfoGraphics?.Dispose();
				InfoGraphics = null;
				update(null, null);
				RendererDispose();
				DisposeToolTip();
				owningForm = null;
				Master = null;
				components?.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer-style layout setup: font-based autoscaling and the control's name.
		/// </summary>
		private void InitializeComponent()
		{
			SuspendLayout();
			// 
			// MDXControl
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			Name = "MDXTMConfiguratorControl";
			ResumeLayout(false);

		}
	}
}
