/*
 * Runs a wizard page for editing the device communication topology: TMIB units, sensors and the
 * links between them, held by a TopologyManager and the configurator's TISF settings. OnPageEnter
 * subscribes to the manager, the drawing control, the proxy manager and the TMIB collection, and
 * turns on window drag-over. It also saves the ShowSensors drawing flag and turns it off.
 * OnPageLeave removes those subscriptions, applies the topology through Manager.SetupTopology,
 * reinitialises devices and restores the flag. Proxy events become TopologyManager calls, and the
 * manager's HasAnyErrors property enables or disables the Next button. Auto-detect mode runs the
 * DeviceManager and feeds the AutoDetectControl; DeinitAutoDetect reverses it. Derived pages hide
 * themselves according to the wizard's config mode.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using SmartFrame.App.Manager;
using SmartFrame.App.Manager.Helper;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.AutoDetect;
using SmartFrame.Modules.View.TMEMConfigurator.AutoDetect.Controls;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.WPF.Controls;
using EventHandler = System.EventHandler;

#endregion

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    public partial class TopologyPage : WizardPage
    {
      







        protected virtual bool isToolWizard { get { return true; } }

        /// <summary>
        /// The configurator this page reads settings, the drawing control and helpers from; it is
        /// set once in the constructor.
        /// </summary>
        private View_TMEMConfigurator Master { get; set; }

        /// <summary>
        /// Each shortcut reaches through Master with a null-conditional, so it yields null when
        /// Master is null; DeviceManager instead comes from Manager, so it is null once Dispose has
        /// cleared Manager.
        /// </summary>
        private TISFSettings tisf { get { return Master?.settings.TISF; } }
        private MDXTMEMControl TMEMControl { get { return Master?.form.MDXControl; } }
        private CommunicationHelper ComHelper { get { return Master?.communicationHelper; } }
        private TMIBProxyManager ProxyManager { get { return (Master?.TMIBProxyManager); } }
        private DeviceManager DeviceManager { get { return (Manager?.DeviceManager); } }

        /// <summary>
        /// Holds the ShowSensors value saved in OnPageEnter, so that OnPageLeave can put it back.
        /// </summary>
        private bool SetShowSensors { get; set; }

        public override NavigationStatus Status
        {
            // Hidden in SuperEasyMode unless InternalConfiguration is true; a null settings or
            // null InternalConfiguration counts as false. Example: SuperEasyMode with
            // InternalConfiguration null gives false == false, so the page is Invisible.
            get { return (Master.settings.TISFConfiguration.workingMode == TISFConfiguration.WorkingMode.SuperEasyMode && (Master?.settings?.InternalConfiguration ?? false) == false) ? NavigationStatus.Invisible : base.Status; }
        }

        public bool IsSyvilinClient
        {
            get { return ProtectionHelper.Instance.IsSyvilinCustomer(); }
        }

        /// <summary>
        /// Exposed as a dependency property so XAML can bind to it; it is created in the
        /// constructor and disposed and nulled in Dispose.
        /// </summary>
        public TopologyManager Manager
        {
            get { return (TopologyManager)GetValue(ManagerProperty); }
            set { SetValue(ManagerProperty, value); }
        }
        public static readonly DependencyProperty ManagerProperty =
            DependencyProperty.Register("Manager", typeof(TopologyManager), typeof(TopologyPage), new PropertyMetadata(null));

        public TopologyPage(View_TMEMConfigurator master)
        {
            Master = master;
            // Manager is assigned before InitializeComponent, so it already has a value when the
            // XAML content is built.
            Manager = new TopologyManager(Master);

            InitializeComponent();

            KeyText    = Properties.Resources.str_IWCTopology_KeyText;
            Title      = Properties.Resources.str_IWCTopology_Title;
            Subtitle   = Properties.Resources.str_IWCTopology_Subtitle;

            // The help control plays the topology video; its action and error hooks adjust the
            // wizard window and report load failures.
            ShowHelp.FileName = EMCONSTS.VIDEOFILENAME_TOPOLOGY;
            ShowHelp.ActionHook += ShowHelp_ActionHook;
            ShowHelp.ErrorHook += ShowHelp_ErrorHook;
        }

        public override void Dispose()
        {
            Manager?.Dispose();
            Manager = null;

            base.Dispose();
        }

        /// <summary>
        /// The finally block runs even if setup throws, so the sensor overlay is always saved and
        /// switched off once the page is entered.
        /// </summary>
        public override void OnPageEnter()
        {
            try
            {
                // allow draggin into the window
                Window window = Window.GetWindow(this);
                // Dropping is enabled on the whole window while this page is shown; OnPageLeave
                // disables it and removes the handler again.
                window.AllowDrop = true;
                window.DragOver += OnWindowDragOver;

                Manager.PropertyChanged += Manager_PropertyChanged;
                // Both sources share one handler, which reacts only to the HasAnyErrors and
                // EnableUseTMIBv3 property names.
                TMEMControl.PropertyChanged += Manager_PropertyChanged;
                // Init runs after subscribing, so any property changes it raises already reach
                // Manager_PropertyChanged.
                Manager.Init();

                // Vertical scrolling of the hosting ScrollViewer is disabled while the page is
                // shown; OnPageLeave sets it back to Auto.
                if(Parent != null && Parent is ScrollViewer) 
                {
                    (Parent as ScrollViewer).VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                }

                // The help button shows only when the settings allow wizard help and the help
                // control reports a valid help file.
                ShowHelp.Visibility = (Master.settings.ShowWizardHelp && ShowHelp.ValidHelp) ? Visibility.Visible : Visibility.Collapsed;
                (Root as Wizard).ContextHelp += OnContextHelp;

                ProxyManager.Init(true, true, true);
                // These three subscriptions are removed in OnPageLeave before ProxyManager.Deinit.
                ProxyManager.TMIBChanged += ProxyManager_TMIBChanged;
                ProxyManager.ConnectionChanged += ProxyManager_ConnectionChanged;
                ProxyManager.IsActiveChanged += ProxyManager_IsActiveChanged;
                tisf.TMIBs.CollectionChanged += TMIBs_CollectionChanged;
                
                // TMIB list visibility is computed now and again whenever the TMIB collection
                // changes.
                adjustTMIBVisibility();
                this.TopologySetup.TISF = tisf;
                TopologySetup.RefreshFilter();

                base.OnPageEnter();
            }
            finally
            {
                //This is set to true in SensorAdjustmentPage. Here we ensure that for the EM Detection Sensors are showen before this wizard gets opend and after the next page gets opend we set it back to the original state
                SetShowSensors = ((TargetDrawSettings)Master.settings).ShowSensors;

                ((TargetDrawSettings)Master.settings).ShowSensors = false;
                // Redraws the control so the sensor overlay disappears right away.
                TMEMControl.Invalidate();                
            }
        }     

        /// <summary>
        /// Runs before OnPageLeave. It clears drag/drop state, drops the context-help handler,
        /// resets the device proxies and pushes each v3 unit's settings into the sensor status
        /// proxy's com hub matrix.
        /// </summary>
        public override Boolean OnPageLeaving()
        {
            
            Manager.ResetDragDrop();

            (Root as Wizard).ContextHelp -= OnContextHelp;

            Master.ResetDeviceProxies();

            // Only TMIBv3 units get a com hub matrix update; every other unit type is skipped.
            foreach(TMIBSettings tmib in tisf.TMIBs.Values) {
                if(UnitType.TMIBv3 == tmib.UnitType) {
                    Master.SensorStatusProxy.UpdateComHubMatrix(tmib);
                }
            }

            return base.OnPageLeaving();
        }


        /// <summary>
        /// The order matters here. Handlers are removed before ProxyManager.Deinit, and the
        /// PropertyChanged handlers are removed before SetupTopology and Reset, so changes those
        /// raise no longer touch the Next button. The finally block restores ShowSensors even if a
        /// step throws.
        /// </summary>
        public override void OnPageLeave()
        {
            try
            {

                // Re-enables Next, since Manager_PropertyChanged may have disabled it while errors
                // existed.
                SetWizardNextButton(true);
                tisf.TMIBs.CollectionChanged -= TMIBs_CollectionChanged;
                ProxyManager.TMIBChanged -= ProxyManager_TMIBChanged;
                ProxyManager.ConnectionChanged -= ProxyManager_ConnectionChanged;
                ProxyManager.IsActiveChanged -= ProxyManager_IsActiveChanged;
                ProxyManager.Deinit();

                // Only needed when auto-detect is still open; DeinitAutoDetect also switches Mode
                // back to Setup.
                if (Manager.Mode == TopologyModes.AutoDetect)
                    DeinitAutoDetect();

                Manager.PropertyChanged -= Manager_PropertyChanged;
                TMEMControl.PropertyChanged -= Manager_PropertyChanged;
                // Applies the edited topology first, then clears the manager's working state.
                Manager.SetupTopology();
                Manager.Reset();
                

                // Device states are rebuilt only after the new topology has been applied.
                Master.SensorStatusProxy.reinitDeviceStates();

                if (Parent != null && Parent is ScrollViewer)
                {
                    (Parent as ScrollViewer).VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                }


                // disable dragdrop again
                Window window = Window.GetWindow(this);
                window.AllowDrop = false;
                window.DragOver -= OnWindowDragOver;
                
                // In SuperEasyMode the active devices are set up before all devices are
                // reinitialised.
                if (tisf.Configuration.workingMode == TISFConfiguration.WorkingMode.SuperEasyMode)
                {
                    ComHelper.setupActiveDevices();
                }
                ComHelper.reinitAllDevices();

                // Call this last: this may fire state changed events that disable the current wizard page
                base.OnPageLeave();
            }
            finally
            {
                // Reset it after setting the delegates (because they may call something that sets it again)
                ((TargetDrawSettings)Master.settings).ShowSensors = SetShowSensors;

                TMEMControl.Invalidate();
            }
        }

        

        
        /// <summary>
        /// When a TMIB is added or removed, the proxy's add control is refreshed and the list
        /// visibility and header are recomputed.
        /// </summary>
        private void TMIBs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {            
            ProxyManager.RefreshAddCtrl();
            adjustTMIBVisibility();
        }

        /// <summary>
        /// Item3 chooses connect or disconnect; Item2 is passed as the first argument and Item1 as
        /// the second.
        /// </summary>
        private void ProxyManager_ConnectionChanged(object sender, Tuple<int, int, bool> e)
        {
            if (e.Item3)
                Manager.Connect(e.Item2, e.Item1);
            else
                Manager.Disconnect(e.Item2, e.Item1);
        }

        /// <summary>
        /// Item1 is the unit key; Item2 true creates a unit and false removes the unit with that
        /// key.
        /// </summary>
        private void ProxyManager_TMIBChanged(object sender, Tuple<int, bool> e)
        {
            if (e.Item2)
                Manager.CreateTMIB(e.Item1); // This creates a TMIB v4+
            else
                Manager.Remove(e.Item1);
        }

        private void Manager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (EventHelper.IsProperty(e, "HasAnyErrors"))
            {
                // Example: when HasAnyErrors turns true, Next is disabled; when it turns false,
                // Next is enabled again.
                SetWizardNextButton(!Manager.HasAnyErrors);
            }
            if (EventHelper.IsProperty(e, "EnableUseTMIBv3"))
            {
                adjustTMIBVisibility();
            }
        }

        /// <summary>
        /// The proxy's active flag change is forwarded to the manager by key.
        /// </summary>
        private void ProxyManager_IsActiveChanged(object sender, Int32 key)
        {
            Manager.ToggleIsActive(key);
        }

        /// <summary>
        /// Both list controls get the same header: the TMIBs-and-Moxas text when a v3 unit is
        /// shown, otherwise the Moxas text. Example: useTMIB false with one v4 unit gives a visible
        /// list with the Moxas header.
        /// </summary>
        private void adjustTMIBVisibility()
        {
            // The TMIB list is shown when useTMIB is set and a v3 unit exists, or when any v4 unit
            // exists; it is always hidden for Syvilin customers.
            Boolean showTMIBList = Master.useTMIB && tisf.TMIBs.Values.Where(a => a.UnitType == UnitType.TMIBv3).Any();

            Boolean showV4 = tisf.TMIBs.Values.Where(a => a.UnitType == UnitType.TMIBv4).Any();

            AutoDetectControl.TMIBList.Visibility = (showTMIBList || showV4) && !ProtectionHelper.Instance.IsSyvilinCustomer() ? Visibility.Visible : Visibility.Collapsed;
            TopologySetup.TMIBList.Header = AutoDetectControl.TMIBList.Header = showTMIBList ? Properties.Resources.str_TMIBsMoxas : Properties.Resources.str_Moxas;
        }

        
        /// <summary>
        /// Mouse info is always available here and comes from the drawing control at the given
        /// point.
        /// </summary>
        public override Boolean hasMouseInfo { get { return true; } }
        public override Object getMouseInfo(System.Drawing.Point at)
        {
            return TMEMControl.getMouseInfo(at);
        }

        
        /// <summary>
        /// Lets the manager update its drag adorner with no target. Effects None means the window
        /// itself accepts no drop, and Handled stops further routing of the event.
        /// </summary>
        private void OnWindowDragOver(object sender, DragEventArgs e)
        {
            Manager.UpdateAdorner(e, null);
            
            e.Handled = true;
            e.Effects = DragDropEffects.None;
        }

        private void OnContextHelp(object sender, System.EventArgs e)
        {
            try
            {
                // Opens the help video when the wizard raises context help.
                ShowHelp.DoShowHelp();
            }
            catch { } // if shiftF1 happens when the window is already open from F1
        }

        private void OnshNeverShowAgainChanged(object sender, RoutedEventArgs e)
        {
            // The setting is the inverse of the never-show-again checkbox, so ticking it turns
            // wizard help off.
            Master.settings.ShowWizardHelp = !ShowHelp.NeverShowAgain;
        }

        private void ShowHelp_ActionHook(Object sender, EventArgs e)
        {
            ((Window)(Root as Wizard)).Topmost = false;
        }

        private void ShowHelp_ErrorHook(Object sender, ErrorEventArgs e)
        {
            var ex = e.GetException() as FileNotFoundException;
            // A missing file yields the localized not-found message with its file name; any other
            // exception reports its own message.
            var error = (ex != null) ? string.Format(Properties.Resources.str_ShowHelp_VideoFileNotFound, ex.FileName) : e.GetException().Message;

            ErrorManager.Instance.HandleError(error, SwitchLevel.Error);
        }

        /// <summary>
        /// Switches to auto-detect: forces discovery, starts the DeviceManager, subscribes to its
        /// progress and binds the detection and com setup controls. DeinitAutoDetect undoes each of
        /// these steps.
        /// </summary>
        private void OnStartAutoDetectClicked(object sender, RoutedEventArgs e)
        {
            Manager.Mode = TopologyModes.AutoDetect;

            tisf.ForceDiscovery = true;
            DeviceManager.Init(false);
            DeviceManager.DoCycleComDevices = true;
            DeviceManager.Start(2000);

            DeviceManager.ValidationResult.ProgressChanged += ValidationResult_ProgressChanged;
            DeviceManager.ConnectionChanged.ProgressChanged += ConnectionChanged_ProgressChanged;


            // The control receives the DeviceManager's detected collections and the configured
            // TISF collections, so it can show detected and planned devices side by side.
            AutoDetectControl.DetectedSensors = DeviceManager.DetectedSensors;
            AutoDetectControl.DetectedTMIBs = DeviceManager.DetectedTMIBs;
            AutoDetectControl.Sensors = tisf.Sensors;
            AutoDetectControl.TMIBs = tisf.TMIBs;
            AutoDetectControl.ErrorMessage = string.Empty;
            AutoDetectControl.IsDetectionComplete = false;
            AutoDetectControl.AllowCreateDevices = false;
            AutoDetectControl.ShowSelectionInfo = true;
            // Configures the com setup panel: available ports, the shared communication helper
            // with a cleared status, and manual port selection without manual auto-switching.
            AutoDetectControl.ComSetup.UpdateAvailable(Master.communicationHelper.COMPorts);
            AutoDetectControl.ComSetup.ComHelper = Master.communicationHelper;
            AutoDetectControl.ComSetup.ComHelper.AutoDetectStatus = string.Empty;
            AutoDetectControl.ComSetup.ComHelper.AdjustUsedHWSuspension();
            Master.communicationHelper.AutoDetectConnections = true;
            AutoDetectControl.ComSetup.AllowManualSelection = true;
            AutoDetectControl.ComSetup.AllowManualAutoSwitch = false;
            AutoDetectControl.ComSetup.DontShowMinimalisticView = true;
            AutoDetectControl.ComSetup.ShowAutoDetectStatus = true;

            adjustTMIBVisibility();
            
            // Server entries are bound before InitServerEntries fills them.
            AutoDetecServerControl.ServerEntries = DeviceManager.Servers;
            DeviceManager.InitServerEntries();
        }

        private void ConnectionChanged_ProgressChanged(Object sender, Tuple<DetectedSensor, DetectedTMIB, Boolean> e)
        {
            // The filter is refreshed only when no assigned sensor keys conflict.
            if (!DeviceManager.CheckAssignedSensorKeysForConflicts())
                AutoDetectControl.RefreshFilter();
        }
        
        private void ValidationResult_ProgressChanged(Object sender, AutoDetectValidatorResult e)
        {
            // Detection counts as complete when nothing is incomplete, at least one detected
            // sensor or TMIB is marked for planning, and no key conflicts exist. Example: one
            // planned sensor plus zero TMIBs gives 1 > 0, so it is complete unless a conflict is
            // found.
            AutoDetectControl.IsDetectionComplete = !e.HasIncompleteDetection
                                                    && DeviceManager.DetectedSensors.Values.Where(a => a.UseForPlanning).Count()
                                                    + DeviceManager.DetectedTMIBs.Values.Where(a => a.UseForPlanning).Count() > 0
                                                    && !DeviceManager.CheckAssignedSensorKeysForConflicts();

            // Builds one message from the unsupported-features text plus a line for each warning
            // case; an empty result clears the error display.
            var msg = new StringBuilder();
            msg.AppendLineIfNotEmpty(e.HasUnsupportedFeaturesMessage);

            // if somehow a sensor gets detected that is yet to be assigned you can't create the detected devices:
            if (DeviceManager.DetectedSensors.Count > 0 && tisf.Sensors.Count == 0)
                msg.AppendLine(Properties.Resources.wrn_SensorDetectedButNotConfigured);

            if (DeviceManager.DetectedTMIBs.Count > 0 && tisf.TMIBs.Count == 0)
                msg.AppendLine(Properties.Resources.wrn_TMIBDetectedButNotConfigured);

            if(DeviceManager.CheckAssignedSensorKeysForConflicts())
                msg.AppendLine(Properties.Resources.errInvalidKeyAssignment);

            AutoDetectControl.ErrorMessage = msg.ToString();
        }

        /// <summary>
        /// Applies the detected devices and refreshes the sensors. It then leaves auto-detect and
        /// rebuilds the manager through Reset and Init, so the topology reflects the new devices.
        /// </summary>
        private void OnApplyAutoDetectClicked(object sender, RoutedEventArgs e)
        {
            DeviceManager.ApplyDetectedDevices();
            Master.updateSensors(true, true);
            DeinitAutoDetect();
            Manager.Reset();
            Manager.Init();

            TMEMControl.Invalidate();
        }

        /// <summary>
        /// Reverses OnStartAutoDetectClicked: it unsubscribes, returns to Setup mode and clears
        /// forced discovery, stops the DeviceManager and unbinds every control collection.
        /// </summary>
        private void DeinitAutoDetect()
        {
            DeviceManager.ValidationResult.ProgressChanged -= ValidationResult_ProgressChanged;
            DeviceManager.ConnectionChanged.ProgressChanged -= ConnectionChanged_ProgressChanged;

            Manager.Mode = TopologyModes.Setup;
            Master.settings.TISF.ForceDiscovery = false;
            DeviceManager.AutoCreateDevices = false;
            DeviceManager.Cancel();
            DeviceManager.DeInit();

            AutoDetectControl.ComSetup.ComHelper = null;
            AutoDetectControl.DetectedSensors = null;
            AutoDetectControl.DetectedTMIBs = null;
            AutoDetectControl.Sensors = null;
            AutoDetectControl.TMIBs = null;
            AutoDetecServerControl.ServerEntries = null;

            // The UDP Ethernet device is reinitialised after detection ends.
            Master.communicationHelper.reinitDevice(CommunicationHelper.DeviceType.UDP_ETHERNET);
        }

        private void OnCancelAutoDetectClicked(object sender, RoutedEventArgs e)
        {
            DeinitAutoDetect();
        }

        /// <summary>
        /// Collects each needed device type at most once: TMIBv4 entries need ETHERNET and TMIBv3
        /// entries need REST, and other unit types add nothing. Example: two v4 entries and one v3
        /// entry reinitialise ETHERNET once and REST once.
        /// </summary>
        private void OnApplyServer(Object sender, RoutedEventArgs e)
        {
            List<CommunicationHelper.DeviceType> devices = new List<CommunicationHelper.DeviceType>();
            foreach (ServerEntry entry in AutoDetecServerControl.ServerEntries)
            {
                if(UnitType.TMIBv4 == entry.UnitType &&
                    !devices.Contains(CommunicationHelper.DeviceType.ETHERNET))
                {
                    devices.Add(CommunicationHelper.DeviceType.ETHERNET);
                }
                else if (UnitType.TMIBv3 == entry.UnitType &&
                    !devices.Contains(CommunicationHelper.DeviceType.REST))
                {
                    devices.Add(CommunicationHelper.DeviceType.REST);
                }
            }
            foreach(CommunicationHelper.DeviceType device in devices)
            {
                Master.communicationHelper.reinitDevice(device);
            }
        }
    }

    /// <summary>
    /// A variant shown outside installation mode; in InstallationMode it hides itself and names
    /// TopologyPage_Installation as its buddy page type.
    /// </summary>
    public class TopologyPage_Maintenance : TopologyPage
    {
        protected override bool isToolWizard { get { return true; } }
        
        public override Type Buddy(IWizardConfigMode configMode)
        {
            return (configMode is InstallationMode) ? typeof(TopologyPage_Installation) : null;
        }
        public TopologyPage_Maintenance(View_TMEMConfigurator master) : base(master)
        {            
        }
        public override NavigationStatus Status
        {
            get
            {
                // A wizard in InstallationMode makes this page Invisible; every other mode falls
                // back to the TopologyPage rules.
                if ((Root as Wizard).ConfigMode is InstallationMode)
                {
                    return NavigationStatus.Invisible;
                }
                else
                {
                    return base.Status;
                }
            }
        }

    }

    /// <summary>
    /// Mirrors the maintenance variant: hidden in ToolsMode, where TopologyPage_Maintenance is its
    /// buddy page type.
    /// </summary>
    public class TopologyPage_Installation : TopologyPage
    {
        protected override bool isToolWizard { get { return  false; } }

        public override Type Buddy(IWizardConfigMode configMode)
        {
            return (configMode is ToolsMode) ? typeof(TopologyPage_Maintenance) : null;
        }
        public TopologyPage_Installation(View_TMEMConfigurator master) : base(master)
        {            
        }
        public override NavigationStatus Status
        {
            get
            {
                if ((Root as Wizard).ConfigMode is ToolsMode)
                {
                    return NavigationStatus.Invisible;
                }
                else
                {
                    return base.Status;
                }                
            }
        }
    }

    /// <summary>
    /// Adds only a constructor; all behaviour and visibility come from TopologyPage.
    /// </summary>
    public class IWCommunicationTopology : TopologyPage
    {
        public IWCommunicationTopology(View_TMEMConfigurator master) : base(master) { }
    }

    /// <summary>
    /// Its buddy is TopologyPage_Installation, and it is hidden in InstallationMode the same way as
    /// its base class.
    /// </summary>
    public class IWCommunicationTopology_Maintenance : TopologyPage_Maintenance
    {        
        protected override bool isToolWizard { get { return true; } }
        public override Type Buddy(IWizardConfigMode configMode)
        {
            return (configMode is InstallationMode) ? typeof(TopologyPage_Installation) : null;
        }
        public IWCommunicationTopology_Maintenance(View_TMEMConfigurator Master) : base(Master) { }
        public override NavigationStatus Status
        {
            get
            {
                if ((Root as Wizard).ConfigMode is InstallationMode)
                {
                    return NavigationStatus.Invisible;
                }
                else
                {
                    return base.Status;
                }
            }
        }        

    }

    /// <summary>
    /// Its buddy is TopologyPage_Maintenance, and it is hidden in ToolsMode the same way as its
    /// base class.
    /// </summary>
    public class IWCommunicationTopology_Installation : TopologyPage_Installation
    {
        protected override bool isToolWizard { get { return false; } }
        public override Type Buddy(IWizardConfigMode configMode)
        {
            return (configMode is ToolsMode) ? typeof(TopologyPage_Maintenance) : null;
        }
        public IWCommunicationTopology_Installation(View_TMEMConfigurator Master) : base(Master) { }
        public override NavigationStatus Status
        {
            get
            {
                if ((Root as Wizard).ConfigMode is ToolsMode)
                {
                    return NavigationStatus.Invisible;
                }
                else
                {
                    return base.Status;
                }
            }
        }
    }
}
