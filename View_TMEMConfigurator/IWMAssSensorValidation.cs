/*
 * Runs a wizard page that shows each sensor's compass and orientation status and can start or stop
 * a compass calibration. On entry it snapshots beam visibility, fills the sensor combo and starts
 * a background loop. That loop polls the selected sensor's status every TIMEDIFF ms, decides
 * whether calibration is possible, and posts UI updates through the Dispatcher. The calibrate
 * button and the loop share calibrationInProgress, which also blocks leaving the page.
 * selectionLock guards reads of the selected sensor. On leave the loop is cancelled, compass
 * output for the sensor is switched off, beam visibility is restored and the validation result is
 * stored.
 */
using SmartFrame.App.Forms.Controller;
using SmartFrame.App.Manager;
using SmartFrame.Basic;
using SmartFrame.Modules.DataPro.Commander;
using static SmartFrame.Modules.View.Sensor3DPosition.Controls.ArtificialHorizont;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Modules.View.SMSCommand;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SmartFrame.Generic;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
	public partial class IWMAssSensorValidation : WizardPage
	{
		#region Private members

		/// <summary>
		/// Interval in milliseconds between worker passes; it is also the pause between stopping
		/// and saving a finished calibration.
		/// </summary>
		const int TIMEDIFF = 100;

		View_TMEMConfigurator Master;
		MDXTMEMControl TMEMControl;
		Wizard wizard;
		SensorStatusProxy SensorStatusProxy;
		/// <summary>
		/// Written only by OnSensorSelect under selectionLock; the calibrate handler and
		/// setView_Reset read it under the same lock.
		/// </summary>
		SensorSettings selectedSensor = null;
		/// <summary>
		/// Refreshed by the worker on each pass that gets a sensor status; it decides when a
		/// running calibration is treated as finished.
		/// </summary>
		bool isSelectedSensorCalibrated = false;
		bool isCalibrationPossible = false;
		/// <summary>
		/// Set true by the button handler 3 s after starting and cleared by the worker or the
		/// button; while true, OnPageLeaving refuses to leave.
		/// </summary>
		bool calibrationInProgress = false;

		// these shorthands may cause a NullReferenceException on timing changes, especcially the BatchHelper. ensure not null before using!
		TISFSettings tisf { get { return TMEMControl?.Settings?.TISF; } }
		ParameterBatchHelper BatchHelper { get { return Master?.BatchHelper; } }
		TISFBatchHelper tisfBatchHelper { get { return Master?.tisfBatchHelper; } }

		/// <summary>
		/// The loop in worker_doWork runs only while its sender is this field, so replacing or
		/// nulling the field ends an older loop.
		/// </summary>
		private BackgroundWorker worker = new BackgroundWorker();
		private object selectionLock = new object();
		/// <summary>
		/// Copy of the beam visibility flags taken on entry and restored on leave, because
		/// OnSensorSelect shows only the selected sensor's beam.
		/// </summary>
		private List<bool> orgSensorVisibility = new List<bool>();
		#endregion Private members

		#region Properties

		/// <summary>
		/// Because this is false, the worker's error text always comes from the no-calibration
		/// branch, and init is never called with Visible here.
		/// </summary>
		public bool IsCalibrationVisible
		{
			get
			{
				return false;
			}
		}

		#endregion Properties

		#region Lifecycle


		/// <summary>
		/// Wires the worker and the help events, then calls init with Collapsed so the page starts
		/// with validation titles and the calibration-only controls hidden.
		/// </summary>
		public IWMAssSensorValidation(View_TMEMConfigurator Master)
		{
			InitializeComponent();

			this.Master = Master;
			TMEMControl = Master.form.MDXControl;
			SensorStatusProxy = Master.SensorStatusProxy;

			worker.DoWork += new DoWorkEventHandler(worker_doWork);
			worker.WorkerSupportsCancellation = true;

			dpcDeviceStatus.CalibrateButtonClicked += OnCalibrateButtonPressed;
			ShowHelp.FileName = EMCONSTS.VIDEOFILENAME_ELEVATION_ROLL;
			ShowHelp.ActionHook += ShowHelp_ActionHook;
			ShowHelp.ErrorHook += ShowHelp_ErrorHook;

			init(Visibility.Collapsed);
		}

        /// <summary>
        /// Switches the calibration-only controls together and picks the compass-calibration texts
        /// for Visible, or the sensor-validation texts for any other value.
        /// </summary>
        void init(Visibility visibility)
        {
			dpcDeviceStatus.setCalibrationVisibility(visibility);
			expInfoText.Visibility = visibility;
			lblCount.Visibility = visibility;
			tbCount.Visibility = visibility;
			lblfitErrorActual.Visibility = visibility;
			tbfitErrorActual.Visibility = visibility;

			grpDetails.Visibility = visibility;

			if (visibility == Visibility.Visible)
			{
				KeyText = Properties.Resources.str_IWMAssCompassCalibration_Key;
				Title = Properties.Resources.str_IWMAssCompassCalibration_Title; ;
				Subtitle = Properties.Resources.str_IWMAssCompassCalibration_Subtitle;
			}
			else
			{
				KeyText = Properties.Resources.str_IWMAssSensorValidation_Key;
				Title = Properties.Resources.str_IWMAssSensorValidation_Title; ;
				Subtitle = Properties.Resources.str_IWMAssSensorValidation_Subtitle;
			}

		}
		
		public override void Dispose()
		{
			ShowHelp.ActionHook -= ShowHelp_ActionHook;
			ShowHelp.ErrorHook -= ShowHelp_ErrorHook;

			if (worker != null)
			{
				worker.DoWork -= new DoWorkEventHandler(worker_doWork);
				worker.Dispose();
				worker = null;
			}
		}

		/// <summary>
		/// The order matters here. The beam snapshot is taken before OnSensorSelect changes the
		/// beams. SelectedIndex 0 is set before SelectedItem is read. With no sensors, SelectedItem
		/// is null, so every beam stays visible and the worker just hides the compass panel.
		/// </summary>
		public override void OnPageEnter()
		{
			orgSensorVisibility = new List<bool>(TMEMControl.Settings.SensorBeamVisible);

			// Ensure that the Sensor are visible:
			SensorStatusProxy.Visible = true;
			SensorStatusProxy.reinitSensorStatus();
			SensorStatusProxy.initDX3D(Master.form.MDXControl);

			cbDevices.ItemsSource = tisf.Sensors.Values;
			cbDevices.SelectedIndex = 0;
			cbDevices.Items.Refresh();

			Master.tisfBatchHelper.InitDevices();

			Controller.Instance.EnsureMonitoring();

			ShowHelp.Visibility = (Master.settings.ShowWizardHelp && ShowHelp.ValidHelp) ? Visibility.Visible : Visibility.Collapsed;
			(Root as Wizard).ContextHelp += OnContextHelp;

			OnSensorSelect((SensorSettings)cbDevices.SelectedItem);
			// CancelAsync on leave only requests a stop, so a loop from the previous visit may
			// still be running. A fresh worker is then created, and the old loop exits because its
			// sender no longer matches.
			if (worker.IsBusy)
			{
				worker = new BackgroundWorker();
				worker.DoWork += new DoWorkEventHandler(worker_doWork);
				worker.WorkerSupportsCancellation = true;
			}
			worker.RunWorkerAsync();
			// Set after the worker starts, so setWizardButtons does nothing until this assignment.
			wizard = Root as Wizard;

			base.OnPageEnter();
		}

		public override bool OnPageLeaving()
		{
			return (!calibrationInProgress) && base.OnPageLeaving();
		}

		/// <summary>
		/// OnSensorSelect(null) switches off compass output for the current sensor and marks its
		/// availability undefined. The saved visibility list then replaces whatever beam flags the
		/// selection left.
		/// </summary>
		public override void OnPageLeave()
		{
			SensorStatusProxy.Visible = false;
			SensorStatusProxy.deInitDX3D(Master.form.MDXControl);
			(Root as Wizard).ContextHelp -= OnContextHelp;

			worker.CancelAsync();
			OnSensorSelect(null);
			// The page counts as validated only if the proxy reports every sensor compass as
			// calibrated.
			tisf.SensorsValidated = SensorStatusProxy.areAllSensorCompassesCalibrated();
			TMEMControl.Settings.SensorBeamVisible = orgSensorVisibility;
			base.OnPageLeave();
		}

		#endregion Lifecycle

		#region Private methods

		/// <summary>
		/// Runs off the UI thread. The combo selection is read with a synchronous Invoke so the
		/// pass works on a definite sensor, while most display changes are queued with BeginInvoke.
		/// </summary>
		void worker_doWork(object sender, DoWorkEventArgs args)
		{

			// Makes resource strings looked up on this thread use the application's language.
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(SettingsManager.Instance.AppSettings.Language);

            // A null worker (after Dispose) or a replaced one counts as cancelled and ends the loop.
            while (sender == worker && !((BackgroundWorker)sender).CancellationPending)
			{
				Controller.Instance.EnsureMonitoring();

				SensorSettings sensor = null;
				cbDevices.Dispatcher.Invoke(() =>
				{
					lock (selectionLock)
					{
						sensor = (SensorSettings)cbDevices.SelectedItem;
					}
				});

				if (sensor != null)
				{
					// If no status is returned, the sensor counts as alive but every compass flag
					// stays false, so calibration is not possible on this pass.
					SensorStatusWrapper sensorStatus = SensorStatusProxy.getSensorStatus(sensor.Key);
					bool isSensorAlive = true; // optimistic
					bool isACCCalibrated = false;
					bool isCompassAlive = false;
					bool isCompassImplemented = false;
					TriState isCompassModulAvailable = TriState.UNDEFINED;

					//  isAlive is updated automatically by the SensorStatusProxy

					if (sensorStatus != null) // always true otherwise
					{
						isSensorAlive = sensorStatus.IsAlive;
						isSelectedSensorCalibrated = sensorStatus.IsCompassCalibrated;
						isACCCalibrated = sensorStatus.IsACCCalibrated;
						isCompassAlive = sensorStatus.IsCompassAlive;
						isCompassImplemented = true;

						// The availability query is only sent while the state is UNDEFINED, so
						// after one definite answer it is not repeated every pass.
						validateCompassModulAvailable(sensor, sensorStatus);
						if(sensorStatus.IsCompassModulAvailable != TriState.UNDEFINED)
						{
							this.Dispatcher.BeginInvoke(new Action(() => setView_updateCompassActual(sensorStatus)));
						}
						isCompassModulAvailable = sensorStatus.IsCompassModulAvailable;
					}

					// The panel also stays visible for a dead sensor, which shows its
					// communication toggle unchecked instead of the not-supported text.
					setCompassVisible((isCompassModulAvailable == TriState.TRUE) || (!isSensorAlive));

					// On lost communication any running calibration is stopped. Availability is
					// also reset to UNDEFINED, so the module is queried again once the sensor
					// answers.
					if (isSensorAlive == false)
					{
						dpcDeviceStatus.Dispatcher.BeginInvoke(new Action(() =>
						{
							dpcDeviceStatus.tlCommunication.IsChecked = false;
						}));

						if (calibrationInProgress)
						{
							calibrationInProgress = false;
							stopCalibration(tisf.Bus(sensor), sensor.SensorID + EMCONSTS.COPROCESSOR_BASEID);
							this.Dispatcher.BeginInvoke(new Action(() => setView_StopCalibration()));
						}
						invalidateCompassModulAvailable(sensor, sensorStatus);

						isCalibrationPossible = false; // no communication via radio -> no compass access
					}
					else
					{
						dpcDeviceStatus.Dispatcher.BeginInvoke(new Action(() =>
						{
							dpcDeviceStatus.tlCommunication.IsChecked = true;
						}));

						// All four must hold; for example, a live compass on a sensor whose
						// accelerometer is not calibrated keeps the button disabled.
						isCalibrationPossible = isCompassImplemented &&
							isACCCalibrated &&
							isCompassAlive &&
							(isCompassModulAvailable == TriState.TRUE);
					}

					dpcDeviceStatus.Dispatcher.BeginInvoke(new Action(() =>
					{
						dpcDeviceStatus.btnCalibrateCompass.IsEnabled = isCalibrationPossible;
					}));

					if (isCalibrationPossible)
					{
						dpcDeviceStatus.okCompassCalibration.Dispatcher.BeginInvoke(new Action(() =>
						{
							dpcDeviceStatus.okCompassCalibration.CurrentState = (isSelectedSensorCalibrated == true ? LabelStates.OK : LabelStates.NOT_AVAILABLE);
						}));
					}
					else
					{
						this.Dispatcher.BeginInvoke(new Action(() => setView_Reset()));
					}

					// The sensor now reports the compass calibrated during a run: the run is
					// stopped, the code waits TIMEDIFF ms, then saves.
					if (isSelectedSensorCalibrated && calibrationInProgress)
					{
						calibrationInProgress = false;
						stopCalibration(tisf.Bus(sensor), sensor.SensorID + EMCONSTS.COPROCESSOR_BASEID);
						Thread.Sleep(TIMEDIFF);
						saveCalibration(tisf.Bus(sensor), sensor.SensorID + EMCONSTS.COPROCESSOR_BASEID);
						this.Dispatcher.BeginInvoke(new Action(() => setView_StopCalibration()));
					}

					string str_Errormessage = String.Empty;

					// A run that fills 90 buffer entries without the sensor reporting calibration
					// is stopped and marked as failed.
					if (isSelectedSensorCalibrated == false && calibrationInProgress && sensorStatus.BufferCount >= 90)
					{
						calibrationInProgress = false;
						stopCalibration(tisf.Bus(sensor), sensor.SensorID + EMCONSTS.COPROCESSOR_BASEID);
						this.Dispatcher.BeginInvoke(new Action(() => setView_StopCalibration()));
						str_Errormessage = Properties.Resources.str_IWMAssSensorValidation_CalibrationFailed;
					}

					// With calibration hidden, the message is chosen as follows: no confirmed
					// compass module gives the no-support text, a module without accelerometer
					// calibration gives the accelerometer text, and anything else clears the
					// message.
					var errorMessage = String.Empty;
					if (isCalibrationPossible && IsCalibrationVisible) // calibration expected ?
					{
						errorMessage = ( isCompassImplemented  && isSelectedSensorCalibrated == false && calibrationInProgress == false) ? Properties.Resources.str_IWMAssSensorValidation_CompassNotCalibrated : String.Empty;

						if (isSelectedSensorCalibrated == false && calibrationInProgress == false && sensorStatus.NumberOfCalibrationAttempts > 0)
						{
							errorMessage = str_Errormessage;
						}
					}
					else // no calibration possible 
					{
						if (isCompassImplemented)
						{
							if (isCompassModulAvailable != TriState.TRUE)
								errorMessage = Properties.Resources.str_IWTopology_NoSupportForAziElevRoll;
							else if (isACCCalibrated == false)
								errorMessage = Properties.Resources.str_IWMAssSensorValidation_ACCNotCalibrated;
						}
					}

					tbErrorMessage.Dispatcher.BeginInvoke(new Action(() =>
					{
						tbErrorMessage.Text = errorMessage;
					}));

				}
				else
				{
					setCompassVisible(false);
				}

				Thread.Sleep(TIMEDIFF);
			}
		}

		/// <summary>
		/// Selection changes go through OnSensorSelect, which switches compass output from the old
		/// sensor to the new one and resets the view.
		/// </summary>
		private void OncbDevicesSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.Dispatcher.Invoke(() => OnSensorSelect((SensorSettings)cbDevices.SelectedItem));
		}

		/// <summary>
		/// Toggles calibration for the selected sensor. Bus and coprocessor ID are read under the
		/// lock, and the action is taken only for bus 1 or above. For example, SensorID 2 targets
		/// coprocessor 2 + COPROCESSOR_BASEID.
		/// </summary>
		private void OnCalibrateButtonPressed(object sender, RoutedEventArgs e)
		{
            int calibratedBus = -1;
            int calibratedStellaris = -1;

            lock (selectionLock)
			{
				if (selectedSensor == null) return;

                calibratedBus = tisf.Bus(selectedSensor);
                calibratedStellaris = selectedSensor.SensorID + EMCONSTS.COPROCESSOR_BASEID;
            }

            if (calibratedBus >= 1 && calibratedStellaris >= EMCONSTS.COPROCESSOR_BASEID)
			{
				if (calibrationInProgress)
				{
					calibrationInProgress = false;
					this.Dispatcher.Invoke(() => setView_StopCalibration());
					stopCalibration(calibratedBus, calibratedStellaris);
				}
				else
				{
					lock (selectionLock)
					{
						SensorStatusWrapper sensorStatus = SensorStatusProxy.getSensorStatus(selectedSensor.Key);
						// Counts start attempts per sensor; the worker uses a count above zero to
						// decide whether the failure text applies.
						if (sensorStatus != null) sensorStatus.NumberOfCalibrationAttempts++;

					}
                    startCalibration(calibratedBus, calibratedStellaris);
                    this.Dispatcher.BeginInvoke(new Action(() => setView_StartCalibration()));

					// calibrationInProgress is set only after this 3000 ms wait. Until then the
					// worker's completion and buffer-count checks do not act on the new run.
					System.Threading.Thread.Sleep(3000);
                    calibrationInProgress = true;
				}
			}
		}

		/// <summary>
		/// Queries the module only while its state is UNDEFINED, and turns on compass message
		/// output when the answer is TRUE.
		/// </summary>
		private void validateCompassModulAvailable(SensorSettings sensor, SensorStatusWrapper sensorStatus)
		{
			if (sensorStatus == null)
				return;

			if (sensorStatus.IsCompassModulAvailable == TriState.UNDEFINED)
			{
				sensorStatus.IsCompassModulAvailable = checkCompassAvailability(sensor, sensorStatus);
				if (sensorStatus.IsCompassModulAvailable == TriState.TRUE)
				{
					SensorStatusProxy.enableCompassMessageOutput(sensor);
				}
			}
		}

		/// <summary>
		/// Turns output off only if it was turned on, then returns the state to UNDEFINED so the
		/// next validate call queries again.
		/// </summary>
		private void invalidateCompassModulAvailable(SensorSettings sensor, SensorStatusWrapper sensorStatus)
		{
			if (sensorStatus == null)
				return;

			if (sensorStatus.IsCompassModulAvailable == TriState.TRUE)
			{
				SensorStatusProxy.disableCompassMessageOutput(sensor);
			}
			sensorStatus.IsCompassModulAvailable = TriState.UNDEFINED;
		}

		/// <summary>
		/// Uses a synchronous Invoke, so a worker pass waits here for the UI thread. Hidden rather
		/// than Collapsed keeps the layout from shifting.
		/// </summary>
		private void setCompassVisible(bool On)
		{
			this.Dispatcher.Invoke(new Action(() =>
			{
				dpcDeviceStatus.Visibility = (On ? Visibility.Visible : Visibility.Hidden);
				txtCompassNotSupported.Visibility = (On ? Visibility.Hidden : Visibility.Visible);
			}));
		}

		/// <summary>
		/// Locks the sensor choice and all wizard navigation while a run is active, and turns the
		/// calibrate button into a cancel button.
		/// </summary>
		private void setView_StartCalibration()
		{
			cbDevices.IsEnabled = false;
			dpcDeviceStatus.btnCalibrateCompass.Content = Properties.Resources.str_IWMAss_CancelCalibration;
			dpcDeviceStatus.pbCompassCalibration.Visibility = Visibility.Visible;
			setWizardButtons(false);
		}

		private void setView_StopCalibration()
		{
			cbDevices.IsEnabled = true;
			dpcDeviceStatus.btnCalibrateCompass.Content = Properties.Resources.str_IWMAssCalCompass;
			dpcDeviceStatus.pbCompassCalibration.Visibility = Visibility.Hidden;
			setWizardButtons(true);
		}

		private void setWizardButtons(bool enable)
		{
			if (wizard == null) return;
			wizard.nextButton.IsEnabled = enable;
			wizard.backButton.IsEnabled = enable;
			wizard.cancelButton.IsEnabled = enable;
			wizard.finishButton.IsEnabled = enable;
		}

		/// <summary>
		/// Only the magnitude counts: 0 gives OK, -1 or 1 gives ACCEPTABLE, and 2 or -3 gives
		/// NOT_OK.
		/// </summary>
		private FlagStates getFlag(int State)
		{
			switch (Math.Abs(State))
			{
				case 0: return FlagStates.OK;
				case 1: return FlagStates.ACCEPTABLE;
				default: return FlagStates.NOT_OK;
			}
		}

		/// <summary>
		/// Only the buffer count is shown until the accelerometer is calibrated. Progress is the
		/// float ratio to MAX_BUFFERCOUNT times 100, truncated, so half of MAX_BUFFERCOUNT shows
		/// 50; a calibrated compass shows 100 and the fit error.
		/// </summary>
		private void setView_updateCompassActual(SensorStatusWrapper sensorStatus)
		{
			tbCount.Text = sensorStatus.BufferCount.ToString();

			if (sensorStatus.IsACCCalibrated == true)
			{
				dpcDeviceStatus.ArtHorizont.SetCurrent(sensorStatus.AzimuthActual.Deg, sensorStatus.ElevationActual.Deg, sensorStatus.RollActual.Deg);
				dpcDeviceStatus.ArtHorizont.rollState = getFlag(sensorStatus.checkRoll(sensorStatus.RollActual));
				dpcDeviceStatus.ArtHorizont.pitchState = getFlag(sensorStatus.checkElevation(sensorStatus.ElevationActual));
				dpcDeviceStatus.ArtHorizont.yawState = getFlag(sensorStatus.checkAzimuth(sensorStatus.AzimuthActual));
				dpcDeviceStatus.ArtHorizont.Update(false);
				if (sensorStatus.IsCompassCalibrated == true)
				{
					dpcDeviceStatus.Progress = 100;
					tbfitErrorActual.Text = String.Format(EMCONSTS.FORMATSTRING_FLOAT_2DECIMALS, sensorStatus.FitError);
				}
				else
				{
					dpcDeviceStatus.Progress = (int)((float)sensorStatus.BufferCount / EMCONSTS.MAX_BUFFERCOUNT * 100);
					tbfitErrorActual.Text = Properties.Resources.str_NotAvailable;
				}
			}

		}

		/// <summary>
		/// Releases the old sensor's compass output before claiming the new one's. It shows only
		/// the selected beam, or all beams for null, and resets the view after releasing the lock.
		/// </summary>
		private void OnSensorSelect(SensorSettings cbDevicesSelectedItem)
		{

			lock (selectionLock)
			{
				if (selectedSensor != null)
				{
					SensorStatusWrapper sensorStatus = SensorStatusProxy.getSensorStatus(selectedSensor.Key);
					invalidateCompassModulAvailable(selectedSensor, sensorStatus);
				}

				selectedSensor = cbDevicesSelectedItem;
				if (selectedSensor != null)
				{
					SensorStatusWrapper sensorStatus = SensorStatusProxy.getSensorStatus(selectedSensor.Key);
					validateCompassModulAvailable(selectedSensor, sensorStatus);
				}

				foreach (SensorSettings sensor in tisf.Sensors.Values)
					TMEMControl.Settings.SetSensorBeamVisible(sensor.SensorNr, selectedSensor == null || sensor == selectedSensor);
			}
			setView_Reset();
			
		}

		/// <summary>
		/// Clears live values and shows the selected sensor's configured angle, elevation and roll
		/// as the requested attitude on the horizon.
		/// </summary>
		private void setView_Reset()
		{
			dpcDeviceStatus.btnCalibrateCompass.IsEnabled = false;
			dpcDeviceStatus.Progress = 0;

			dpcDeviceStatus.ArtHorizont.Reset();

			lock (selectionLock)
			{
				if (selectedSensor != null)
					dpcDeviceStatus.ArtHorizont.SetRequested(selectedSensor.Angle, selectedSensor.Elevation, selectedSensor.Roll);
			}
			dpcDeviceStatus.ArtHorizont.Update(true);
			dpcDeviceStatus.okCompassCalibration.CurrentState = LabelStates.NOT_AVAILABLE;

			tbCount.Text = Properties.Resources.str_NotAvailable;
			tbfitErrorActual.Text = Properties.Resources.str_NotAvailable;
		}

		private void startCalibration(int busNr, int stellarisID)
        {
        }

		private void stopCalibration(int busNr, int stellarisID)
        {
        }

		private void saveCalibration(int busNr, int stellarisID)
        {
        }

		private TriState checkCompassAvailability(SensorSettings sensor, SensorStatusWrapper sensorStatus)
		{
			return checkCompassAvailability(sensor);
		}

		/// <summary>
		/// Returns TRUE when the query succeeds and FALSE when the reply text contains
		/// ActionInvalid. It returns UNDEFINED when tisf, the device proxy, its software info or
		/// the batch helper is missing, or when an exception occurs.
		/// </summary>
		private TriState checkCompassAvailability(SensorSettings sensor)
		{
			TriState result = TriState.UNDEFINED;

            int bus = tisf?.Bus(sensor) ?? 555; // dirty hack -> not -1
            // The 555 fallback covers a null tisf; the result then stays UNDEFINED, and the worker
            // asks again on a later pass.
            if (bus == 555)
				return result;

			try
			{
				IDeviceSWInfo deviceSWInfo = Master.GetValidDeviceProxy(sensor.Key)?.SWInfo();
				if (deviceSWInfo == null)
					return result;

                object UATResult = null;
                if (BatchHelper?.SendSingleUATQuery(bus, sensor.SensorID, 2003, 25, 0, MessageType.G, ref UATResult, 0, 0, deviceSWInfo, 0, (SMSInterfaceUtils.InterfaceID)deviceSWInfo.UserIfcID.Value) ?? false)
				{
					result = TriState.TRUE;
				}
				else if (UATResult != null && ((string)UATResult).IndexOf("ActionInvalid") >= 0)
				{
					result = TriState.FALSE;
				}
			}
			catch { }

			return result;
		}
		#endregion Private methods

		#region EventHandlers

		/// <summary>
		/// Any failure to show help is ignored so the wizard's help request cannot throw.
		/// </summary>
		void OnContextHelp(object sender, EventArgs e)
		{
			try { ShowHelp.DoShowHelp(); } catch { }
		}

		private void OnshNeverShowAgainChanged(object sender, RoutedEventArgs e)
		{
			Master.settings.ShowWizardHelp = !ShowHelp.NeverShowAgain;
		}

		/// <summary>
		/// Clears Topmost on the wizard window when the help action fires.
		/// </summary>
		void ShowHelp_ActionHook(object sender, EventArgs e)
		{
			(Root as Wizard).Topmost = false;
		}

		/// <summary>
		/// A missing video file is reported with its file name; other errors are reported with
		/// their message. Both go to the error manager as warnings.
		/// </summary>
		void ShowHelp_ErrorHook(object sender, System.IO.ErrorEventArgs e)
		{
			System.IO.FileNotFoundException fnNotFound = e.GetException() as System.IO.FileNotFoundException;
			string str = (fnNotFound != null) ?
				String.Format(SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_ShowHelp_VideoFileNotFound, fnNotFound.FileName) : e.GetException().Message;
			SmartFrame.App.Manager.ErrorManager.Instance.HandleError(str, SmartFrame.App.Manager.SwitchLevel.Warning);
		}

		#endregion EventHandlers
	}

	/// <summary>
	/// In installation mode this tools variant maps to the installation variant and always allows
	/// navigation; otherwise the base status applies.
	/// </summary>
	public class IWMAssSensorValidation_Maintenance : IWMAssSensorValidation
	{
		public override Type Buddy(SmartFrame.WPF.Controls.IWizardConfigMode configMode)
		{
			if (configMode is InstallationMode) return typeof(IWMAssSensorValidation_Installation);
			return null;
		}

		public IWMAssSensorValidation_Maintenance(View_TMEMConfigurator Master) : base(Master) { }

		public override SmartFrame.WPF.Controls.NavigationStatus Status
		{
			get
			{
				if ((Root as Wizard).ConfigMode is InstallationMode) return SmartFrame.WPF.Controls.NavigationStatus.ok;
				return base.Status;
			}
		}
	}
}
