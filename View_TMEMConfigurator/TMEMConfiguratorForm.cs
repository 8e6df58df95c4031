/*
 * Hosts a configurator view that swaps the base drive view for its own MDX renderer. When first
 * shown, it loads the TISF configuration that belongs to the loaded desktop file, then starts the
 * installation wizard on the UI thread after a short delay. Interpreted CAN data passes through
 * UpdateSensorList and FillSensorPositionList. These rewrite per-sensor drawing settings and
 * sensor numbers, then force beam recalculation where beam types or positions changed. The Master
 * view and the settings object are shared with the renderer, so both setters push their value into
 * it whenever it exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SmartFrame.App.Forms;
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.App;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Generic.DX3D;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Modules.View.TMConfigurator;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.WPF.Controls;
using SensorPosition = SmartFrame.Modules.View.TargetDraw.SensorPosition;

namespace SmartFrame.Modules.View.TMEMConfigurator
{

#pragma warning disable IDE0067
	public class TMEMConfiguratorForm : TargetDrawForm
	{
		/// <summary>
		/// Created in the constructor, where it replaces driveViewControl. Dispose sets it back to
		/// null, which is why the setters check it first.
		/// </summary>
		internal MDXTMEMControl MDXControl = null;

		private View_TMEMConfigurator _Master;

		private TMEMConfiguratorSettings settings = null;

		internal CANDataInterpretation registeredCANInterpreter;

		private IContainer components;

		/// <summary>
		/// Setting Master also hands the same view to the renderer, so both objects work against
		/// one master view.
		/// </summary>
		internal View_TMEMConfigurator Master
		{
			get
			{
				return _Master;
			}
			set
			{
				this._Master = value;
				if ( MDXControl != null )
					MDXControl.Master = ( _Master == null ) ? null : _Master;
			}
		}

		/// <summary>
		/// Both helpers come from Master and are null while Master is unset, so callers use
		/// null-conditional access.
		/// </summary>
		private TISFBatchHelper tisfBatchHelper { get { return Master?.tisfBatchHelper; } }

		private ParameterBatchHelper BatchHelper { get { return Master?.BatchHelper; } }

		/// <summary>
		/// The old settings object is unhooked from PropertyChanged and its bindings before being
		/// replaced, so it can no longer drive this form. A non-null value of another type throws
		/// on the cast. A null value only detaches the old settings.
		/// </summary>
		public object Settings
		{
			get
			{
				return this.settings;
			}
			set
			{
				if ( settings != null )
				{
					settings.PropertyChanged -= settings_PropertyChanged;
					settings.ResetDataBindings( this );
				}
				this.settings = (TMEMConfiguratorSettings)value;
				if ( MDXControl != null )
					MDXControl.Settings = this.settings;

				if ( this.settings != null )
				{
					settings.SetDataBindings( this );
					this.settings.ResetDataBindings( this, new List<string>() { "Text" } );
					settings.PropertyChanged += settings_PropertyChanged;
				}
			}
		}

		private void settings_PropertyChanged( object sender , PropertyChangedEventArgs e )
		{
			if ( settings == null )
				return;

			// Only these two properties feed the title text, which UpdateTitle builds from the
			// TISF file path and the location description.
			if ( e.PropertyName == "Name" || e.PropertyName == "TISFFile" )
			{
				UpdateTitle();
			}

		}

		public TMEMConfiguratorForm()
		{
			InitializeComponent();
			// Layout stays suspended while the control tree is swapped, and resumes once the
			// renderer is in place.
			base.SuspendLayout();

			// Add TM Renderer on top of DriveView
			MDXControl = new MDXTMEMControl( this );
			this.MDXControl.AutoSize = true;
			this.MDXControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.MDXControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.MDXControl.BackgroundColor = System.Drawing.Color.Black;
			this.MDXControl.Location = new System.Drawing.Point( 0 , 0 );
			this.MDXControl.Name = "tmMDXConfigControl";
			this.MDXControl.Settings = null;
			// The new renderer takes the size of the drive view it replaces.
			this.MDXControl.Size = this.driveViewControl.Size;

			this.MDXControl.TabIndex = 0;

			// The original drive view is removed and every remaining child that is not a
			// DriveViewMDXControl is hidden. The new renderer is added only after this loop, so it
			// stays visible.
			Controls.Remove( driveViewControl );
			for ( var i = 0 ; i < Controls.Count ; i++ )
			{
				if ( !( Controls[i] is DriveViewMDXControl ) )
				{
					Controls[i].Visible = false;
				}
			}

			this.Controls.Add( this.MDXControl );

			// Index 0 puts the renderer at the front of the z-order.
			this.Controls.SetChildIndex( this.MDXControl , 0 );
			// Assigning the base field makes the inherited drawing code work against the new
			// renderer instead of the removed control.
			this.driveViewControl = MDXControl;
			base.ResumeLayout( false );

			overWriteSensorOrientation = true;
			hideAllSensorsInSensorPositionList = true;

		}

		public override void Initialize()
		{
			base.Initialize();
		}

		internal void ReleaseObjects()
		{
		}


		/// <summary>
		/// Raised by the wizard; it minimizes the application's main window rather than this form.
		/// </summary>
		private void OnMinimizeWizard( object sender , EventArgs e )
		{
			SmartFrame.App.Forms.MainForm.Instance.WindowState = FormWindowState.Minimized;
		}

		/// <summary>
		/// Hides context-menu items from the top down until it reaches the first "Save As" or
		/// settings item; that item and all items after it stay visible. For example, with items
		/// [A, B, Save As, C], only A and B are hidden.
		/// </summary>
		public void Wizard_Created( Wizard w )
		{
			if ( w != null )
			{
				w.MinimizeWizard += OnMinimizeWizard;
			}
			for ( var i = 0 ; i < cmsForm.Items.Count ; i++ )
			{
				var tsi = cmsForm.Items[i];
				if ( tsi.Text == Resources.ctxMenu_SaveAs || tsi.Text == SmartFrame.App.Properties.Resources.SmartFrameForm_ContextMenu_Settings )
					break;
				tsi.Visible = false;
			}
		}

		/// <summary>
		/// Undoes Wizard_Created by showing every context-menu item again. It then gives focus back
		/// to the renderer so keyboard input reaches it.
		/// </summary>
		public void Wizard_Closed( Wizard w )
		{
			if ( w != null )
			{
				w.MinimizeWizard -= OnMinimizeWizard;
			}
			for ( var i = 0 ; i < cmsForm.Items.Count ; i++ )
			{
				var tsi = cmsForm.Items[i];
				tsi.Visible = true;
			}
			if ( MDXControl != null )
			{
				MDXControl.Focus();
				MDXControl.Select();
			}
		}

		protected override void OnLoad( EventArgs e )
		{
			postponeBGIRendering = true; // background image creation under managed DX is Problemaric at this stage
			// Any exception from the base load is swallowed. The finally block always clears the
			// postpone flag and sets the main window's minimum size to 250 by 300.
			try
			{
				base.OnLoad( e );
			}
			catch
			{
				// this is meant to get rid of fonsole error when Desktop is reopened ...

			}
			finally
			{
				postponeBGIRendering = false;
				SmartFrame.App.Forms.MainForm.Instance.MinimumSize = new Size( 250 , 300 );
			}
		}

		protected override void OnShown( EventArgs e )
		{
			base.OnShown( e );

			// for starters, replace the DTSF file ending by *.TISF and if it does not exist, re-use the existing DTSF path 
			var tisfFile = SMSFiles.ReplaceEnding( SettingsManager.Instance.LoadDesktopFilePath , Path.GetExtension( SettingsManager.Instance.LoadDesktopFilePath ) , SMSFiles.EXT_TISF );
			// Fallback lookup: the settings' TISFFile is resolved to an absolute path and checked
			// against the desktop file path.
			if ( string.IsNullOrEmpty( tisfFile ) || !File.Exists( tisfFile ) )
				tisfFile = FileUtil.GetExistingFileName( FileUtil.GetAbsolutePath( Master.settings.TISFFile ) , SettingsManager.Instance.LoadDesktopFilePath );
			if ( string.IsNullOrEmpty( tisfFile ) || !File.Exists( tisfFile ) )
			{
				// no TISF file associated with the DTSF gile  => super-easy mode (configuration not possible ...)
				Master.initialSettingsComplete = true;
				// With no TISF file, the wizard's last mode is reset to installation mode along
				// with the super-easy working mode.
				Master.settings.WizardLastMode = typeof(InstallationMode);
				Master.settings.TISFConfiguration.workingMode = TISFConfiguration.WorkingMode.SuperEasyMode;
			}
			else
			{
				Master.settings.TISFFile = tisfFile;
				TISFSettings newTISFSettings = null;
				// If loading fails, the file name is cleared and a fresh TISFSettings is used
				// below. In both cases, TISFConfiguration is then taken from whichever TISF object
				// is current.
				if ( !TISFSettings.Load( Master.settings.TISFFile , ref newTISFSettings , Master.settings.TISFConfiguration ) )
				{
					newTISFSettings = null;
					Master.settings.TISFFile = string.Empty;
				}

				if ( newTISFSettings != null )
				{
					if ( Master.settings.TISF == null || newTISFSettings.CompareSettings( Master.settings.TISF ).AreAllSettingsEqual == false )
					{
						// avoid GUI update if loading would be unnecessary here ...
						Master.settings.TISF = newTISFSettings;
					}
				}
				else
				{
					Master.settings.TISF = new TISFSettings();
				}
				Master.settings.TISFConfiguration = Master.settings.TISF.Configuration;

				// The background image is cleared here; startWizard sets it again from the TISF
				// overlay image.
				Master.settings.BackGroundImageSettings.ImageFile = string.Empty;
			}
			Master.Shown = true;

			SmartFrame.App.Forms.Controller.Controller.Instance.EnsureMonitoring();
			// A background thread waits 2 seconds and then posts startWizard to the UI thread with
			// BeginInvoke, so OnShown returns at once and the wizard starts later.
			new Thread( () =>
			{
				Thread.Sleep( 2000 ); // sleep until the loaded data is received via Ethernet/UDP
				BeginInvoke( new Action( startWizard ) );
			} ).Start();
			// Choosing a view position is turned off for this form.
			cmbChooseViewPos.Enabled = false;
		}

		private void startWizard()
		{
			try
			{
				// Set before any wizard check, so later code treats initial settings as done even
				// when no wizard is shown.
				Master.initialSettingsComplete = true;

				// A wizard opens only in non-viewer mode when the TISF configuration is not
				// complete.
				if ( !View_TMEMConfigurator.isViewer && !Master.settings.TISF.isComplete )
				{
					// show the last dialog again ...
					var lastMode = Master.settings.WizardLastMode;
					var lastPageType = Master.settings.WizardLastPageType;
					var configFileName = FileUtil.GetExistingFileName( FileUtil.GetAbsolutePath( Master.settings.TISFFile ) , SettingsManager.Instance.LoadDesktopFilePath );
					WContext.WorkModes wizardMode = WContext.WorkModes.Select;
					bool validConfig = true;
					// If the configuration file is missing, the wizard starts in New mode. The
					// saved mode and page are dropped, so it does not resume into pages of a
					// configuration that cannot be loaded.
					if ( string.IsNullOrEmpty( configFileName ) || !File.Exists( configFileName ) )
					{
						// ok, try new mode
						configFileName = string.Empty;
						wizardMode = WContext.WorkModes.New;
						validConfig = false;
						lastPageType = null;
						lastMode = null;
					}
					// The factory may return null. In that case no backup is made and the wizard
					// does not resume a mode or page.
					Wizard w = InstallationWizardFactory.Create( Master , wizardMode , validConfig , configFileName , lastMode );
					if ( w != null )
					{
						w.Closed += W_Closed;

						// backup
						if ( File.Exists( Master.settings.TISFFile ) )
							Master.settings.TISF.Backup( Master.settings.TISFFile );

						// Resumes the last session: mode first, then the page of the saved type
						// looked up from the wizard's root.
						if ( null != lastMode )
							w.SelectConfigMode( lastMode );
						if ( null != lastPageType )
							w.requestPage( w.Root.findPageOfType( lastPageType ) );
					}
				}
			}
			finally
			{
				// Whether or not the wizard starts, the background image is made to follow the
				// TISF overlay image. The two are compared as absolute paths, so an unchanged path
				// is not reassigned.
				var overlayFile = FileUtil.GetAbsolutePath( Master.settings.TISF.Location.Overlay.ImageFile );
				if ( FileUtil.GetAbsolutePath( Master.settings.BackGroundImageSettings.ImageFile ) != overlayFile )
					Master.settings.BackGroundImageSettings.ImageFile = overlayFile;
			}
			// These calls run after the finally block. If the wizard setup throws, the exception
			// passes through the finally block and the docker and title are not updated.
			Master.InitDocker();

			UpdateTitle();
		}

		private void W_Closed( object sender , EventArgs e )
		{
			// The first collection queues finalizers, the wait lets them run, and the second
			// collection reclaims objects that were freed only by those finalizers.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
		}

		/// <summary>
		/// Builds the title from the branded name, then ": file [directory]" when a TISF file is
		/// set, then ": description". For example, TISFFile "C:\sites\a.tisf" with description
		/// "North" gives "&lt;name&gt;: a [C:\sites]: North". A bare "a.tisf" shows the directory
		/// as ".\".
		/// </summary>
		public void UpdateTitle()
		{
			var txt = Resources.TMEMConfigurator;
			txt = SmartFrame.App.Properties.Brand.Translate( txt );
			// A description containing this fixed text is cleared before it can reach the title.
			if ( Master.settings.TISF.Location.Description?.Contains( "Null Mercy" ) ?? false )
			{
				Master.settings.TISF.Location.Description = string.Empty;
			}
			if ( !string.IsNullOrEmpty( Master.settings.TISFFile ) )
			{
				txt += ": " + Path.GetFileNameWithoutExtension( Master.settings.TISFFile );

				var path = Path.GetDirectoryName( Master.settings.TISFFile );
				if ( string.IsNullOrEmpty( path ) )
					path = @".\";
				txt += @" [" + path + "]";
			}
			else
			{
				// With no TISF file, the description is cleared as well, so the title shows only
				// the branded name.
				Master.settings.TISF.Location.Description = string.Empty;
			}

			if ( !string.IsNullOrEmpty( Master.settings.TISF.Location.Description ) )
			{
				txt += ": " + Master.settings.TISF.Location.Description;
			}
			SetTitle( txt );
		}

		protected override bool ProcessTabKey( bool forward )
		{
			var mCtrl = driveViewControl as MDXTMEMControl;
			// Tab is first offered to the renderer's HMI controls as a tab key press. If they
			// handle it, the normal focus move is skipped.
			if ( mCtrl != null && mCtrl.HMIControls.HandleKeyPress( new KeyPressEventArgs( '\t' ) ) )
				return true;

			return base.ProcessTabKey( forward );
		}

		internal void ObligatoryRedraw()
		{
			// Updates the batch progress bar only while it is visible; it does nothing when
			// Master, the helper or the bar is absent.
			if ( BatchHelper?.ProgressBar?.Visible == true )
				BatchHelper.UpdateProgressBar();
		}

		public override void DoRedraw( VideoOverlayHelper videoOverlayHelper )
		{
			// Redraw requests may arrive from threads other than the UI thread, so they go through
			// the thread-safe path.
			DoRedrawThreadSafe( videoOverlayHelper );

		}

		private delegate void DoRedrawInvoked( VideoOverlayHelper videoOverlayHelper );

		private void DoRedrawThreadSafe( VideoOverlayHelper videoOverlayHelper )
		{
			// Off the UI thread, the call is re-posted with BeginInvoke and the caller does not
			// wait for the redraw.
			if ( InvokeRequired )
				BeginInvoke( new DoRedrawInvoked( DoRedrawThreadSafe ) , videoOverlayHelper );
			else
			{
				// The base redraw needs a window handle, so it is skipped before the handle is
				// created.
				if ( IsHandleCreated )
					base.DoRedraw( videoOverlayHelper );
				// The statistics renderer is refreshed only when IsActivateTab is false.
				if ( !IsActivateTab )
					MDXControl.statisticsRenderer.Update();
			}
		}

		protected override void adjustObjectDraw()
		{
			// At Installer run-time user level, object projection is forced on whenever it is
			// found off.
			if ( SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime == SFUserLevel.Installer && !settings.ProjectObjects )
			{
				settings.ProjectObjects = true;
			}
		}

		protected override void AdjustTargetClass( TargetToDraw t , int objectClass , int SensorNr )
		{
			// A valid class ID is mapped through the TISF sensor whose SensorNr matches;
			// FirstOrDefault passes null when no sensor matches.
			if ( Unit.ValidClassID( objectClass ) )
				t.ObjectClassNumber = settings.VirtualObjectClass( settings.TISF.Sensors.Values.Where( a => a.SensorNr == SensorNr ).FirstOrDefault() , objectClass );
			else
			{
				// For any other class, the base derives a class from the target length, which is
				// then mapped. A negative mapped value, such as -1, is clamped to class 0.
				base.AdjustTargetClassByLength( t , objectClass );
				var tclass = settings.VirtualObjectClass( t.ObjectClassNumber );
				t.ObjectClassNumber = ( 0 > tclass ) ? 0 : tclass;
			}
		}

		protected override void FillSensorPositionList( InterpretedCANData interpretedCANData )
		{
			// Beam types and sensor positions are captured before the base refresh so they can be
			// compared with the new values afterwards.
			List<SensorBeamTypes> oldSensorBeamTypes = new List<SensorBeamTypes>();
			List<SensorPosition> oldSensorPositions = new List<SensorPosition>();
			foreach ( SensorDrawingSettings setting in settings.SensorDrawing )
			{
				oldSensorBeamTypes.Add( setting.SensorBeamType );
			}
			foreach ( SensorPosition sensorPosition in MDXControl.SensorPositions.Values )
			{
				oldSensorPositions.Add( sensorPosition );
			}

			var icd = interpretedCANData.Clone() as InterpretedCANData;
			base.FillSensorPositionList( icd );

			// evaluate SensorNr-Info from CANSpec mapping
			for ( int i = icd.SensorList.Count - 1 ; i >= 0 ; i-- )
			{
				Sensor sensor = icd.SensorList[i];
				if ( sensor.UsageType < 10 )
				{
					var key = settings.getSensorKey( sensor.SensorName );
					if ( settings.SensorSettings.ContainsKey( key ) )
					{
						settings.SensorSettings[key].SensorNr = (int)sensor.SensorNr;
					}
					if ( settings.TISF.validSensorKey( key ) )
						settings.TISF.Sensors[key].SensorNr = (int)sensor.SensorNr;
				}
			}
			updateBumperSettingsList();
			// After the drawing settings are rebuilt, sensors and TMIBs are synchronized into the
			// TISF. The sensor sync passes false so the TISF is not saved.
			TISFSettings.SynchronizeSensors( MDXControl , MDXControl.Settings.TISF , false ); // do not save TISF after CAN-scan ...
			TISFSettings.SynchronizeTMIBs( MDXControl.Settings , MDXControl.Settings.TISF );

			// Beam types are compared index by index, and a missing entry counts as NONE. For
			// example, with 3 old and 4 new entries, index 3 compares NONE with the new type and
			// is recalculated unless that type is also NONE.
			for ( int i = 0 ; i < Math.Max( oldSensorBeamTypes.Count , settings.SensorDrawing.Count ) ; i++ )
			{
				var t1 = oldSensorBeamTypes.Count > i ? oldSensorBeamTypes[i] : SensorBeamTypes.NONE;
				var t2 = settings.SensorDrawing.Count > i ? settings.SensorDrawing[i].SensorBeamType : SensorBeamTypes.NONE;
				if ( t2 != t1 )
				{
					MDXControl.ForceRecalculateSensorBeam( i , true );
				}
			}
			// A sensor's beam is recalculated when its index is missing on either side, or when
			// the two positions differ for beam drawing.
			for ( int i = 0 ; i < Math.Max( oldSensorPositions.Count , MDXControl.SensorPositions.Count ) ; i++ )
			{
				SensorPosition sp0 = oldSensorPositions.Count > i ? oldSensorPositions[i] : null;
				SensorPosition sp1 = MDXControl.SensorPositions.ContainsKey( i ) ? MDXControl.SensorPositions[i] : null;
				if ( sp1 == null || sp0 == null || !sp1.EqualsForBeamDrawing( sp0 ) )
				{
					MDXControl.ForceRecalculateSensorBeam( i , true );
				}
			}

		}

		private void updateBumperSettingsList()
		{
			// Every beam is reset to NONE with angle 0 first. Only drawing entries that a sensor
			// setting points to are then reconfigured.
			foreach ( SensorDrawingSettings setting in settings.SensorDrawing )
			{
				setting.SensorBeamType = SensorBeamTypes.NONE;
				setting.BeamAngle = 0;
			}
			foreach ( SpecificSensorSettings sensorSettings in settings.SensorSettings.Values )
			{
				// Sensor numbers at or beyond the drawing list count are skipped, so a sensor
				// without a drawing slot keeps the reset values.
				if ( sensorSettings.SensorNr < settings.SensorDrawing.Count )
				{
					SensorDrawingSettings sensorDrawingSettings = settings.SensorDrawing[sensorSettings.SensorNr];
					sensorDrawingSettings.ForceDrawingObjectsAsPointObjects = false;
					if ( settings.UsePersistenceDurationPreset )
						settings.TailSettings.CopyTo( sensorDrawingSettings.TailSettings );
					if ( sensorDrawingSettings.CustomNumberSettings != null )
						sensorDrawingSettings.CustomNumberSettings.ShowNumber = settings.ShowSpeedAtObjects;
				}
			}
			// The renderer is told about the changed settings once the whole list has been
			// updated.
			MDXControl.HandleNewFileEvent();
		}

		protected override void HandleUMRRSensor( int iSensor , Sensor sensor )
		{
			// After the base handling, this sensor kind is drawn with no beam, number or name,
			// only its velocity vector. Its orientation comes from the sensor's X orientation
			// offset.
			base.HandleUMRRSensor( iSensor , sensor );
			settings.SensorDrawing[iSensor].BeamAngle = 0;
			settings.SensorDrawing[iSensor].BeamLength = 0;
			settings.SensorDrawing[iSensor].SensorBeamType = SensorBeamTypes.NONE;
			settings.SensorDrawing[iSensor].ShowSensorNumber = false;
			settings.SensorDrawing[iSensor].ShowSensorName = false;
			settings.SensorDrawing[iSensor].ShowVelocityVector = true;
			settings.SensorDrawing[iSensor].SensorNumberSettings.ShowNumber = false;
			settings.SensorDrawing[iSensor].CustomNumberSettings.ShowNumber = false;

			settings.SensorDrawing[iSensor].CustomSensorOrientation = sensor.Position.XOrientOffset;
			settings.addNewSensor( iSensor , sensor , false ); // add to settings if not present
		}

		protected override void HandleBumper( int iSensor , Sensor sensor )
		{
			base.HandleBumper( iSensor , sensor );
			settings.SensorDrawing[iSensor].DrawTargets = true;
			settings.SensorDrawing[iSensor].SensorNumberSettings.ShowNumber = false;
			settings.SensorDrawing[iSensor].ShowVelocityVector = true;
			settings.SensorDrawing[iSensor].ShowSensorName = false;
			{
				// normal case; new motion signature or not signature
				if ( !settings.SensorSettings.Any() )
				{
					settings.SensorDrawing[iSensor].BeamAngle = 30;
					settings.SensorDrawing[iSensor].BeamLength = 30;
					settings.SensorDrawing[iSensor].ShowSensorNumber = true;
				}
				else
				{
					settings.SensorDrawing[iSensor].ShowSensorNumber = false;
				}
			}
			// A fresh number setting replaces any existing one. It takes the target color and
			// object-number font and shows speed according to ShowSpeedAtObjects.
			settings.SensorDrawing[iSensor].CustomNumberSettings = new NumberDrawingSettings();
			settings.SensorDrawing[iSensor].CustomNumberSettings.NumberColor = settings.SensorDrawing[iSensor].TargetColor;
			settings.SensorDrawing[iSensor].CustomNumberSettings.ShowNumber = settings.ShowSpeedAtObjects;
			settings.SensorDrawing[iSensor].CustomNumberSettings.NumberFont = settings.SensorDrawing[iSensor].ObjectNumberSettings.NumberFont;
			settings.SensorDrawing[iSensor].SensorBeamType = SensorBeamTypes.NONE;
			settings.addNewSensor( iSensor , sensor , false ); // add to settings if not present
		}

		private void ResetSensorName( int iSensor )
		{
			settings.SensorDrawing[iSensor].SensorName = string.Empty;
		}

		protected override void HandleMiscSensor( int iSensor , Sensor sensor )
		{
			// Miscellaneous sensors are drawn with nothing: no targets, beam, vector, number or
			// name. The sensor name is also cleared.
			base.HandleMiscSensor( iSensor , sensor );
			settings.SensorDrawing[iSensor].SensorNumberSettings.ShowNumber = false;
			settings.SensorDrawing[iSensor].ShowVelocityVector = false;
			settings.SensorDrawing[iSensor].BeamLength = 0;
			settings.SensorDrawing[iSensor].DrawTargets = false;
			settings.SensorDrawing[iSensor].SensorBeamType = SensorBeamTypes.NONE;
			settings.SensorDrawing[iSensor].ShowSensorName = false;
			settings.SensorDrawing[iSensor].ShowSensorNumber = false;
			ResetSensorName( iSensor );
		}

		/// <summary>
		/// Raised for every message when checkSensorNumber is true, before the interpretation-type
		/// filter below.
		/// </summary>
		public event CANMessageReceivedEvent CANMessageReceived;

		public override void UpdateSensorList( InterpretedCANData interpretedCANData , bool checkSensorNumber )
		{
			// The interpretation type of the triggered sensor decides the path: status-type
			// messages listed here stop after the event, and all other types go on to the base
			// drawing update. This reads SensorList at TriggeredSensorID.
			if ( checkSensorNumber ) // distinct CANSpec Editor call from new sensor data ...
			{
				CANMessageReceived?.Invoke( this , new IntrpretedMessageEventArgs( interpretedCANData ) );
				switch ( (InterpretationTypes)(short)interpretedCANData.SensorList[interpretedCANData.TriggeredSensorID].InterpretationType )
				{
				case InterpretationTypes.FrameTriggering:
				case InterpretationTypes.IIDMirror:
				case InterpretationTypes.MRRObject:
				case InterpretationTypes.MRRObject2:
				case InterpretationTypes.MRRObject3:
				case InterpretationTypes.MRRObject4:
				case InterpretationTypes.MRRObject5:
				case InterpretationTypes.MRRObject6:
				case InterpretationTypes.MRRObjectDetection:
				case InterpretationTypes.MRRObjectDetection2:
				case InterpretationTypes.MRRSignalStatus:
				case InterpretationTypes.PiezoLevelMonitoring:
				case InterpretationTypes.PiezoSensorStatus:
				case InterpretationTypes.PiezoSigStatus:
				case InterpretationTypes.ProprietaryByte:
				case InterpretationTypes.TemperatureValue:
				case InterpretationTypes.Title:
				case InterpretationTypes.TMC:
				case InterpretationTypes.TMCSensorValue:
				case InterpretationTypes.TriggerBits:
				case InterpretationTypes.SensorErrorCode:
				case InterpretationTypes.SensorErrorCodeList:

				case InterpretationTypes.BulkSpeed:
				case InterpretationTypes.STRWA:
				case InterpretationTypes.Miscellaneous:
					break; // nothing related to drawing (but a status message; see callback above ...)

				default:
					{
						base.UpdateSensorList( interpretedCANData , checkSensorNumber );
						break;
					}
				}
			}
			else
				base.UpdateSensorList( interpretedCANData , checkSensorNumber ); // call base-class since function redefined ...
		}

		protected override bool SensorUsesGlobalCoordinates( int sensorNr )
		{
			// Sensors with a drawn position but no TISF sensor for their ID count as using global
			// coordinates. Otherwise DeviceProxyUtil decides from the TISF sensor settings.
			if ( driveViewControl != null && driveViewControl.SensorPositions.ContainsKey( sensorNr ) )
			{
				var sid = driveViewControl.SensorPositions[sensorNr].UMMRID;
				SensorSettings sset = settings.TISF.validSensorKey( sid ) ? settings.TISF.Sensors[sid] : null;
				if ( sset == null )
				{
					return true;
				}
				return DeviceProxyUtil.UseGlobalCoordinates( sset );
			}

			// fallback ...
			return base.SensorUsesGlobalCoordinates( sensorNr );
		}

		internal void ForceInterpreterToReloadCANSpec()
		{
			// Only sets a flag on the registered interpreter's settings, and only when both the
			// interpreter and its settings exist.
			if ( registeredCANInterpreter?.Settings != null )
				registeredCANInterpreter.Settings.ForceReloadCANSpec = true;
		}

		/// <summary>
		/// The program holds no CAN history window, so the command is not answered here.
		/// </summary>
		internal void CANHistoryWindow(SmartFrame.App.Module.IO.SFCommand sfCommand)
		{
		}

		public ICANSpecMapping CANSpecMapping { get; private set; }

		/// <summary>
		/// Arguments that are not a CANDataInterpretation are ignored. Handlers are removed before
		/// being added, so registering the same interpreter again does not attach them twice.
		/// </summary>
		internal void RegisterCANInterpreter( object p )
		{
			var ci = p as CANDataInterpretation;
			if ( ci == null )
			{
				return;
			}

			registeredCANInterpreter = ci;
			// All callbacks are cleared before being set again, so none from an earlier
			// registration survives if setup stops partway.
			registeredCANInterpreter.PreviewCANSpec = null;
			registeredCANInterpreter.GetDeviceMapping = null;
			registeredCANInterpreter.GetCopyModesOverrides = null;

			ci.DoManipulateGenericSensorSettings -= canInterpreter_DoManipulateGenericSensorSettings;
			ci.DoManipulateFrameTriggeringSensors -= canInterpreter_DoManipulateFrameTriggeringSensors;

			ci.DoManipulateGenericSensorSettings += canInterpreter_DoManipulateGenericSensorSettings;
			ci.DoManipulateFrameTriggeringSensors += canInterpreter_DoManipulateFrameTriggeringSensors;
			ci.PreviewCANSpec = PreviewCANSpec;

			registeredCANInterpreter.GetDeviceMapping = canInterpreter_GetDeviceMapping;
			registeredCANInterpreter.GetCopyModesOverrides = canInterpreter_GetCopyModesOverrides;

			// The identifier mapping is fetched last, after every hook is in place.
			CANSpecMapping = registeredCANInterpreter.GetCANSpecIdentifierMapping();
		}

		/// <summary>
		/// Static, so one manipulator serves every form instance.
		/// </summary>
		private static CANDataInterpreterManipulator canInterpreter_Manipulator = new CANDataInterpreterManipulator();

		private void canInterpreter_DoManipulateGenericSensorSettings( object sender , EventArgs e )
		{
			canInterpreter_Manipulator.DoManipulateGenericSensorSettings( sender as CANDataInterpretation , settings );
			var ci = sender as CANDataInterpretation;
			// Besides manipulating settings, this handler publishes the interpreter's interfaces
			// to Master.
			if ( ci != null )
				Master.CANSpecInterfaces = ci.Interfaces;
		}

		private void canInterpreter_DoManipulateFrameTriggeringSensors( object sender , EventArgs e )
		{
			canInterpreter_Manipulator.DoManipulateFrameTriggeringSensors( sender as CANDataInterpretation , settings );
		}

		private void PreviewCANSpec( InterpretedCANData canSpec )
		{
			Master.checkCANSpec( canSpec );
		}

		private ICANSpecDeviceMapping canInterpreter_GetDeviceMapping()
		{
			return GetDeviceMapping();
		}

		private Dictionary<InterpretationTypes , CANSpecCopyModes> canInterpreter_GetCopyModesOverrides()
		{
			return canInterpreter_Manipulator.GetCopyModesOverrides( settings );
		}

		private ICANSpecDeviceMapping GetDeviceMapping()
		{
			// Each TISF sensor is mapped as an object-list device through Master's device proxy
			// for its key. TMIB sensors are mapped as object lists for one unit type and as IIDI
			// for all others.
			var result = new DeviceMapping();

			foreach ( SensorSettings s in settings.TISF.Sensors.Values )
			{
				var devType = CANSpecInterfaceSubType.ObjectLists;
				result.AddSensorMapping( Master.GetValidDeviceProxy( s.Key ) , devType );

			}

			foreach ( SpecificSensorSettings s in settings.TMIBSensorSettings.Values )
			{
				result.AddTMIBMapping( s , ( s.UnitType == UnitType.Conti ) ? CANSpecInterfaceSubType.ObjectLists : CANSpecInterfaceSubType.IIDI );

			}
			return result;
		}

		private delegate void SaveToBinaryCallback( string path );

		internal void SaveToBinary( string path )
		{
			// Invoke blocks, so a caller off the UI thread waits until the settings have been
			// saved on the UI thread.
			if ( InvokeRequired )
				Invoke( new SaveToBinaryCallback( SaveToBinary ) , path );
			else
				settings.SaveToBinary( path );
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				// The renderer is disposed, removed and set to null, so the Master and Settings
				// setters stop forwarding to it.
				if ( MDXControl != null )
				{
					MDXControl.Dispose();
					Controls.Remove( MDXControl );
					MDXControl = null;
				}
				if ( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// TMEMCForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F , 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CloseButton = false;
			this.CloseButtonVisible = false;
			this.Name = "TMEMCForm";
			this.Text = "TMEMCForm";
			this.ResumeLayout( false );
		}
		#endregion
	}
}
