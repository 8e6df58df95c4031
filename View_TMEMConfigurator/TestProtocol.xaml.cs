/*
 * Runs the wizard page that tests communication with the configured sensors and TMIB units, either
 * checking a fixed set of devices or discovering them. Entering the page prepares the proxies,
 * communication helper and device manager, then subscribes to device-manager progress events.
 * Those events drive everything shown: new serials, created devices and connection changes update
 * the selection control and panels, and each validation result sets the status text, the
 * go-to-page button and whether Next is enabled. Leaving the page undoes the subscriptions,
 * applies auto-created devices and shuts the device manager down.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using SmartFrame.App.Forms.Connection;
using SmartFrame.App.Manager;
using SmartFrame.App.Manager.Helper;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.AutoDetect;
using SmartFrame.Modules.View.TMEMConfigurator.AutoDetect.Controls;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.WPF.Controls;
using SmartFrame.App.Forms.Controller;

namespace SmartFrame.Modules.View.TMEMConfigurator {
  /// <summary>
  /// Interaction logic for TestProtocol.xaml
  /// </summary>
  public partial class IWCommunicationTestProtocol : WizardPage {
    public static int TIMEDIFF = 1000;

    /// <summary>
    /// Owning configurator; every shortcut property below reads through it.
    /// </summary>
    protected View_TMEMConfigurator Master;
    private Boolean beamVisibility;
    /// <summary>
    /// Set by any validation result with errors and cleared by the next error-free one, which also
    /// forces the sensor beam rendering to reset.
    /// </summary>
    private Boolean ResetBeamrendering = false;

    public IWCommunicationTestProtocol(View_TMEMConfigurator Master) {
      this.Master = Master;
      this.InitializeComponent();
      this.KeyText = SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_IWCTest_KeyText;
      this.Title = SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_IWCTest_Title;
      this.Subtitle = SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_IWCTest_Subtitle;

      ShowHelp.ActionHook += ShowHelp_ActionHook;
      ShowHelp.ErrorHook += ShowHelp_ErrorHook;
    }


    /// <summary>
    /// Each shortcut uses null-conditional access, so it yields null if Master or any link in the
    /// chain is missing.
    /// </summary>
    private MDXTMEMControl TMEMControl => Master?.form?.MDXControl;
    private TISFSettings tisf => Master?.settings?.TISF;
    private TMIBSelectProxy TMIBSelectCtrl => Master?.TMIBProxyManager?.TMIBSelectCtrl;
    private ConnectionProxy ConnectionCtrl => Master?.TMIBProxyManager?.ConnectionCtrl;
    private DeviceManager DeviceManager => Master?.DeviceManager;
    private CommunicationHelper comHelper => Master?.communicationHelper;
    private string lastSelectedCOMPort = string.Empty;

    public override NavigationStatus Status {
      get {
        // The conditional operator binds last, so this reads (discovery mode OR active sensors
        // plus active TMIBs > 0) ? base.Status : NotReady. Example: not discovering, 0 active
        // sensors and 2 active TMIBs gives 2 > 0, so base.Status is returned.
        return tisf.IsDiscoveryMode ||
                     tisf.Sensors.Values.Where(a => a.IsActive).Count() +
                     tisf.TMIBs.Values.Where(a => a.IsActive).Count() > 0 ? base.Status : NavigationStatus.NotReady;
      }
      set {
        base.Status = value;
      }
    }

    


    public override void OnPageEnter() {
      try {
        Master.TMIBProxyManager.Init(false, false, false);

        ShowHelp.FileName = EMCONSTS.VIDEOFILENAME_TEST;
        ShowHelp.Visibility = Master.settings.ShowWizardHelp && ShowHelp.ValidHelp ? Visibility.Visible : Visibility.Collapsed;
        (this.Root as Wizard).ContextHelp += OnContextHelp;

        tisf.CheckRepairSensorsTMIBConnection();

        bool tmibUpdate = false;
        beamVisibility = Master.settings.ShowBeamOnPlane;

        // Only these three working modes set up the active devices through the communication
        // helper further down.
        switch (tisf.Configuration.workingMode) {
          case TISFConfiguration.WorkingMode.EasyMode:
          case TISFConfiguration.WorkingMode.ArterialManagement:
          case TISFConfiguration.WorkingMode.Enforcement:
            tmibUpdate = true;
            break;
        }

        TISFSettings.SynchronizeSensors(TMEMControl, tisf, false);
        Master.form.ForceInterpreterToReloadCANSpec();
        if (!tisf.IsDiscoveryMode) {
          // Proxy reset and hardware proxy creation run on a separate thread, and only for a fixed
          // (non-discovery) configuration.
          new Thread(() => {
            Master.ResetDeviceProxies();
            if (Master.settings.TISF.Sensors.Any()) {
              Master.EnsureHWProxies(Master.settings.TISF.Sensors.Keys.ToArray());
            }
          }
          ).Start();
        }

        tisf.ForceDiscovery = tisf.IsDiscoveryMode;

        // In discovery mode the manager cycles through COM devices and creates devices
        // automatically; OnPageLeave applies those devices only while AutoCreateDevices is still
        // set.
        DeviceManager.DoCycleComDevices = tisf.IsDiscoveryMode;

        DeviceManager.AutoCreateDevices = tisf.IsDiscoveryMode;
        DeviceManager.Init(!tisf.IsDiscoveryMode);
        DeviceManager.Start(2000);
        // These six subscriptions must match the six removals in OnPageLeave, or a later page
        // entry would deliver each event twice.
        DeviceManager.ValidationResult.ProgressChanged += DeviceManager_ValidationResult;
        DeviceManager.SensorSerialDetected.ProgressChanged += DeviceManager_SensorSerialDetected;
        DeviceManager.TMIBSerialDetected.ProgressChanged += DeviceManager_TMIBSerialDetected;
        DeviceManager.TMIBCreated.ProgressChanged += DeviceManager_TMIBCreated;
        DeviceManager.SensorCreated.ProgressChanged += DeviceManager_SensorCreated;
        DeviceManager.ConnectionChanged.ProgressChanged += DeviceManager_ConnectionChanged;

        if (tisf.IsDiscoveryMode) {
          DeviceManager.InitServerEntries();
        }
        AutoDetecServerControl.ServerEntries = DeviceManager.Servers;
        ServerExpander.Visibility = tisf.IsDiscoveryMode && !ProtectionHelper.Instance.IsSyvilinCustomer() ? Visibility.Visible : Visibility.Hidden;

        // The connection control, and later the panels in init, share the device manager's
        // detected-device collections rather than holding their own.
        ConnectionCtrl.DetectedSensors = DeviceManager.DetectedSensors;
        ConnectionCtrl.DetectedTMIBs = DeviceManager.DetectedTMIBs;

        // Next stays disabled until a validation result reports ok.
        this.SetWizardNextButton(false);

        ConnectionCtrl.clearSerials();
        ConnectionCtrl.RemoveOldUnkownSerials = true;

        tbIDChangeMessages.Foreground = EMCONSTS.WIZARD_TEXTCOLOR_DEFAULT;
        tbIDChangeMessages.Text = Properties.Resources.str_IWTestProtocol_WaitingForDevices;
        init();

        comHelper.CANBaudrate = CANConnectionSettings.CANBaudrates._500k;

        if (!tisf.IsDiscoveryMode) {
          comHelper.reinitAllDevices();
        }

        tbErrorReasons.Visibility = Visibility.Collapsed;
        btnGotoPage.Visibility = Visibility.Collapsed;

        if (tmibUpdate) {
          comHelper.setupActiveDevices();
        }
        // updateDevicesControls sets the CAN, RS485 and Ethernet visibility from the active
        // devices; the three assignments below run afterwards and replace those values with module
        // availability, while ShowSMSEthernet keeps its earlier value.
        updateDevicesControls();

        Controller.Instance.EnsureMonitoring();

        if (tisf.IsDiscoveryMode) {
          // In discovery mode the Ethernet and REST devices are reinitialised, the same call pair
          // that OnApplyServer makes.
          Master?.communicationHelper?.reinitDevice(CommunicationHelper.DeviceType.ETHERNET);

          Master?.communicationHelper?.reinitDevice(CommunicationHelper.DeviceType.REST);
        }
        ComSetup.ShowCAN = ModuleManager.Instance.isCANModuleAvailable();
        ComSetup.ShowRS485 = ModuleManager.Instance.isRS485ModuleAvailable();
        ComSetup.ShowEthernet = ModuleManager.Instance.isEthernetModuleAvailable();

        base.OnPageEnter();
      } catch { }
    }

    public override bool OnPageLeaving() {
      // Runs before the base check, so it happens even if the base implementation refuses to
      // leave.
      Master.EnsureHWVersionForAmbiguous();
      return base.OnPageLeaving();
    }

    public override void OnPageLeave() {
      try {
        // References to the shared detected collections are released before the device manager is
        // torn down.
        ConnectionCtrl.DetectedSensors = null;
        ConnectionCtrl.DetectedTMIBs = null;
        ConnectionCtrl.RemoveOldUnkownSerials = false;
        Master.TMIBProxyManager.Deinit();

        ComSetup.ComHelper = null;
        (this.Root as Wizard).ContextHelp -= OnContextHelp;
        tisf.ForceDiscovery = false;

        if (DeviceManager.AutoCreateDevices) {
          DeviceManager.ApplyDetectedDevices();
        }
        DeviceManager.AutoCreateDevices = false;
        DeviceManager.ValidationResult.ProgressChanged -= DeviceManager_ValidationResult;
        DeviceManager.SensorSerialDetected.ProgressChanged -= DeviceManager_SensorSerialDetected;
        DeviceManager.TMIBSerialDetected.ProgressChanged -= DeviceManager_TMIBSerialDetected;
        DeviceManager.TMIBCreated.ProgressChanged -= DeviceManager_TMIBCreated;
        DeviceManager.SensorCreated.ProgressChanged -= DeviceManager_SensorCreated;
        DeviceManager.ConnectionChanged.ProgressChanged -= DeviceManager_ConnectionChanged;
        // Cancel comes before DeInit so a running detection stops first.
        DeviceManager.Cancel();
        DeviceManager.DeInit();
        AutoDetecServerControl.ServerEntries = null;

        sensorPanel.DetectedSensors = null;
        tmibPanel.DetectedSensors = null;
        tmibPanel.DetectedTMIBs = null;
        Master.UpdateFlagsAndInfoBox();
        var wm = tisf.Configuration.workingMode;

        base.OnPageLeave();
      } catch {
      }
      finally {
        // Placed in finally, so the CAN spec reload happens even when a step above throws.
        Master.form.ForceInterpreterToReloadCANSpec();
      }
    }

    public override Boolean OnNext() {
      // In SuperEasyMode Next jumps straight to the lanes and zones page; every other mode uses
      // the default next page.
      if (tisf.Configuration.workingMode == TISFConfiguration.WorkingMode.SuperEasyMode)
        return switchTo(component => {
          return this.Root.findPageOfType(typeof(IWLanesZones));
        });
      else return base.OnNext();
    }

    /// <summary>
    /// Item1 is the bus and Item2 the serial, matching DisplayWrongBus's parameters. A serial that
    /// matches a configured sensor goes to DisplayWrongBus; any other serial is recorded as unknown
    /// in the connection control.
    /// </summary>
    private void DeviceManager_SensorSerialDetected(object sender, Tuple<int, UInt32> e) {
      var foundDevice = tisf?.Sensors.Values.FirstOrDefault(a => a.SerialNumberAsUInt32 == e.Item2);
      if (foundDevice != null) {
        DisplayWrongBus(foundDevice, e.Item1, e.Item2);
      } else {
        ConnectionCtrl.addUnknownSerial(e.Item2);
      }
    }

    /// <summary>
    /// Same handling as for sensor serials, matched against the configured TMIBs and recorded
    /// through the TMIB-specific unknown list.
    /// </summary>
    private void DeviceManager_TMIBSerialDetected(object sender, Tuple<int, UInt32> e) {
      var foundDevice = tisf?.TMIBs.Values.FirstOrDefault(a => a.SerialNumberAsUint == e.Item2);
      if (foundDevice != null) {
        DisplayWrongBus(foundDevice, e.Item1, e.Item2);
      } else {
        ConnectionCtrl.addUnknownTMIBSerial(e.Item2);
      }
    }

    private void DisplayWrongBus(object o, int bus, UInt32 serial) {
    }

    private void DeviceManager_ValidationResult(object sender, AutoDetectValidatorResult result) {
      if (result == null) {
        return;
      }

      var ok = true;
      var btnVisible = false;
      var btnEnabled = false;
      var brush = Brushes.Black;

      // Discovery mode drops messages the result marks as unwanted there; in a fixed configuration
      // an incomplete detection clears the wrong-ID message.
      if (tisf.IsDiscoveryMode) {
        result.ResetUnwantedMessagesInDiscoveryMode();
      } else {
        if (result.HasIncompleteDetection) {
          result.WrongIDMessage = string.Empty;
        }
      }

      var res = string.Empty;
      // The error branch picks one button target by priority: wrong unit type, then wrong antenna
      // (or wrong dBm or bandwidth outside internal configuration), then missing or wrong serials;
      // otherwise the button stays hidden.
      if (result.HasErrors) {
        ResetBeamrendering = true;
        brush = Brushes.Red;
        this.SetWizardNextButton(false);
        var hasMissingSerial = ConnectionCtrl.getWrongSerialNumbersCount() > 0 || result.HasWrongBus;
        if (result.HasWrongUnitType) {
          // If any detected TMIB has the wrong unit type, the button opens the topology page;
          // otherwise it opens the sensor configuration.
          if (DeviceManager.DetectedTMIBs.Values.Any(a => a.ErrorStates.HasFlag(DeviceErrorStates.WrongUnitType))) {
            btnGotoPage.TextEnabled = string.Format(Properties.Resources.str_IWTestprotocol_GotoPage, Properties.Resources.str_IWCTopology_KeyText);
            btnGotoPage.Tag = typeof(IWCommunicationTopology);
          } else {
            btnGotoPage.TextEnabled = Properties.Resources.str_AdjustConfig;
            btnGotoPage.Tag = typeof(IWSensors);
          }
          btnVisible = true;
          btnEnabled = true;
        } else if (result.HasWrongAntenna || ((result.HasWrongDBM || result.HasWrongBandwidth) && !Master.settings.InternalConfiguration)) {
          btnGotoPage.TextEnabled = Properties.Resources.str_AdjustConfig;
          btnGotoPage.Tag = typeof(IWSensors);
          btnVisible = true;
          // Shown but disabled while detection is still incomplete.
          btnEnabled = !result.HasIncompleteDetection;
        } else if (hasMissingSerial || result.HasMissingSerial) {
          if (!tisf.IsDiscoveryMode) {
            btnGotoPage.TextEnabled = string.Format(Properties.Resources.str_IWTestprotocol_GotoPage, Properties.Resources.str_IWCTopology_KeyText);
            btnGotoPage.Tag = typeof(IWCommunicationTopology);
            btnVisible = true;
            btnEnabled = true;
          } else {
            btnVisible = false;
          }
        } else {
          btnVisible = false;
        }

        res = result.ToString();
        // When every device is dead and no button applies, the error text is replaced by a neutral
        // searching or waiting message in black; discovery mode also resets the device proxies.
        if (result.HasDeadDevices && !btnVisible && result.AllDevicesAreDead) {
          if (tisf.IsDiscoveryMode) {
            Master.ResetDeviceProxies();
            res = Properties.Resources.str_IWTestProtocol_SearchingForDevices;
          } else {
            res = Properties.Resources.str_IWTestProtocol_WaitingForDevices;
          }
          
          brush = Brushes.Black;
        }
        // With an internal configuration, errors that are only wrong dBm and bandwidth still
        // enable Next. Example: internal configuration and only a wrong dBm skips the second
        // branch, hides the button and sets ok to true, so Next is enabled despite the red text.
        ok = Master.settings.InternalConfiguration ? result.HasOnlyWrongDBMAndBandwidth : false;
      } else {
        if (result.HasWrongFirmware) {
          res = result.ToString();
        }
        // Without errors, discovery mode keeps searching (and Next disabled) until at least one
        // sensor has been detected.
        if (DeviceManager.DetectedSensors.Count == 0 && tisf.IsDiscoveryMode) {
          Master.ResetDeviceProxies();
          res += Properties.Resources.str_IWTestProtocol_SearchingForDevices;
          ok = false;
        } else {
          res += Properties.Resources.str_IWTestProtocol_SensorFound;
          ok = true;
        }

        if (ResetBeamrendering) {
          ResetBeamrendering = false;
          TMEMControl.ForceSensorBeamRenderingReset();
        }
      }

      // Any COM ports still under test are appended one per line after the status text.
      if (comHelper?.COMPortTestingList != null) {
        if (comHelper?.COMPortTestingList.Count > 0) {
          res += "\n\n" + Properties.Resources.str_IWTestProtocol_TestingCOMPorts;
          foreach (string item in comHelper?.COMPortTestingList) {
            res += "\n" + item;
          }
        }
      }
      btnGotoPage.Visibility = btnVisible ? Visibility.Visible : Visibility.Collapsed;
      btnGotoPage.IsEnabled = btnEnabled;
      // The same ok value marks the sensor IDs as fixed and enables or disables Next.
      tisf.fixedSensorIDs = ok;
      this.SetWizardNextButton(ok);
      tbIDChangeMessages.Text = res;
      tbIDChangeMessages.Foreground = brush;
    }

    /// <summary>
    /// Adds the created sensor to the selection control at its X/Y position, reinitialises the 3D
    /// view and refreshes both device lists.
    /// </summary>
    private void DeviceManager_SensorCreated(object sender, Tuple<SensorSettings, DetectedSensor> e) {
      Master.TMIBProxyManager.TMIBSelectCtrl.addSensor(e.Item1.Key, new Point(e.Item1.Position.X, e.Item1.Position.Y), e.Item1.IsActive, e.Item1.HMIName);
      Master.TMIBProxyManager.TMIBSelectCtrl.initDX3D(TMEMControl);
      RefreshItemControls();
    }

    private void DeviceManager_TMIBCreated(object sender, Tuple<TMIBSettings, DetectedTMIB> e) {
      // The TMIB's DeviceID is cast to int for the selection control.
      Master.TMIBProxyManager.TMIBSelectCtrl.addTMIB(e.Item1.Key, (int)e.Item1.DeviceID, new Point(e.Item1.Position.X, e.Item1.Position.Y), e.Item1.UnitType);
      Master.TMIBProxyManager.TMIBSelectCtrl.initDX3D(TMEMControl);
      RefreshItemControls();
    }

    /// <summary>
    /// Item3 tells whether the sensor-to-TMIB connection appeared (true) or disappeared; a missing
    /// device key is passed as -1.
    /// </summary>
    private void DeviceManager_ConnectionChanged(object sender, Tuple<DetectedSensor, DetectedTMIB, Boolean> e) {
      RefreshItemControls();
      if (e.Item3) {
        TMIBSelectCtrl.addConnection(e?.Item2?.Key ?? -1, e?.Item1?.Key ?? -1);
      } else {
        TMIBSelectCtrl.removeConnection(e?.Item2?.Key ?? -1, e?.Item1?.Key ?? -1);
      }
    }

    #region Show Help

    private void OnContextHelp(object sender, EventArgs e) {
      try {
        ShowHelp.DoShowHelp();
      } catch { }
    }

    private void OnshNeverShowAgainChanged(object sender, RoutedEventArgs e) {
      // The stored setting is the inverse of the dialog's never-show-again flag.
      Master.settings.ShowWizardHelp = !ShowHelp.NeverShowAgain;
    }

    private void ShowHelp_ActionHook(object sender, EventArgs e) {
      (this.Root as Wizard).Topmost = false;
    }

    private void ShowHelp_ErrorHook(object sender, ErrorEventArgs e) {

      FileNotFoundException ex = e.GetException() as FileNotFoundException;

      // A missing help video produces a localised message naming the file; any other exception
      // passes its own message, reported as a warning.
      string hint = ex != null ? string.Format(SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_ShowHelp_VideoFileNotFound, ex.FileName) : e.GetException().Message;

      ErrorManager.Instance.HandleError(hint, SwitchLevel.Warning);
    }

    #endregion

    #region Event
    private void OnbtnGotoPageClicked(object sender, RoutedEventArgs e) {
      // Tag holds the page type chosen by the validation handler; it stays null until a result has
      // assigned one.
      if (btnGotoPage.Tag != null) {
        base.Root.requestPage(this.Root.findPageOfType(btnGotoPage.Tag as Type));
      }
    }

    #endregion



    private void updateDevicesControls() {
      ComSetup.UpdateAvailable(comHelper.COMPorts);
      comHelper.AutoDetectConnections = true;
      ComSetup.ComHelper = comHelper;
      comHelper.AutoDetectConnections = true;
      comHelper.AutoDetectStatus = string.Empty;
      // Each transport is shown when it is an active device or when discovering; manual selection
      // and the full view are likewise allowed only in discovery mode.
      ComSetup.ShowCAN = comHelper.ActiveDevices.Contains(CommunicationHelper.DeviceType.CAN) || tisf.IsDiscoveryMode;
      ComSetup.ShowRS485 = comHelper.ActiveDevices.Contains(CommunicationHelper.DeviceType.RS485) || tisf.IsDiscoveryMode;
      ComSetup.ShowEthernet = comHelper.ActiveDevices.Contains(CommunicationHelper.DeviceType.ETHERNET) || tisf.IsDiscoveryMode;
      ComSetup.ShowSMSEthernet = comHelper.ActiveDevices.Contains(CommunicationHelper.DeviceType.UDP_ETHERNET) || tisf.IsDiscoveryMode;
      ComSetup.DontShowMinimalisticView = tisf.IsDiscoveryMode;
      ComSetup.AllowManualSelection = tisf.IsDiscoveryMode;
      ComSetup.AllowManualAutoSwitch = false;
      ComSetup.ShowAutoDetectStatus = false;
    }

    /// <summary>
    /// Resets the progress bar, initialises the batch devices and binds both panels to the device
    /// manager's detected collections before the first refresh.
    /// </summary>
    private void init() {
      pbChangeID.Value = 0;
      Master.tisfBatchHelper.InitDevices();
      sensorPanel.DetectedSensors = DeviceManager.DetectedSensors;
      tmibPanel.DetectedSensors = DeviceManager.DetectedSensors;
      tmibPanel.DetectedTMIBs = DeviceManager.DetectedTMIBs;

      RefreshItemControls();
    }

    /// <summary>
    /// Refreshing the default collection views makes both item controls re-read their sources,
    /// which is how device changes reach the lists here.
    /// </summary>
    private void RefreshItemControls() {
      System.Windows.Data.CollectionViewSource.GetDefaultView(sensorPanel.icSensorView.ItemsSource).Refresh();
      System.Windows.Data.CollectionViewSource.GetDefaultView(tmibPanel.icTMIBView.ItemsSource).Refresh();
    }

    /// <summary>
    /// Reinitialises the Ethernet and REST devices so the edited server entries take effect.
    /// </summary>
    private void OnApplyServer(object sender, RoutedEventArgs e) {
      Master.communicationHelper.reinitDevice(CommunicationHelper.DeviceType.ETHERNET);
      Master.communicationHelper.reinitDevice(CommunicationHelper.DeviceType.REST);
    }

  }
}
