/*
 * Builds and tears down this view's tool strip menus, switches the measuring tools on and off, and
 * keeps device helpers, global units and the replay state in step with the module settings. The
 * constructor creates the helpers and subscribes to form, main-form and module-manager events.
 * Incoming data and command events are then routed by sync type or interpretation type to status
 * handling, relay updates or output forwarding. A property change to the settings sets the dirty
 * flag that syncTypeStartReplay checks when deciding whether to offer loading the replay's
 * settings file.
 */
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generics.Manager;
using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.Modules.View.TMEMConfigurator.AutoDetect;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Xml.Serialization;

using SensorPosition = SmartFrame.Modules.View.TargetDraw.SensorPosition;
namespace SmartFrame.Modules.View.TMEMConfigurator
{
    public partial class View_TMEMConfigurator : TargetDraw.View_TargetDraw, Modules.DataPro.Commander.IDeviceFoster, ISettingsLoader, IOriginator<TISFSettings>, App.Module.IViewTMEMConfigurator, App.Module.IModuleIdentifier, INotifyPropertyChanged, App.Module.IGetSetParam, IDisposable, ICamSubscriber, ICamStatusInfoSubscriber, WPF.Controls.IWizardMaster
    {
        /// <summary>
        /// Holds the SuppressHWReinit flag that settings_PropertyChanged checks before
        /// reinitialising all devices after a topology or TISF change.
        /// </summary>
        public UndoRedoContext UndoRedoContext { get; private set; } = new UndoRedoContext();

        #region Undo-Redo-Caretaker
        public Dictionary<int, LaneAssignment> LaneAssignments { get; private set; } = new Dictionary<int, LaneAssignment>();
        #endregion Undo-Redo-Caretaker

        /// <summary>
        /// Builds a nested menu from a flat list of (type, text, level) entries, with Menu serving
        /// as both the output and the cursor: Menu.Count is the index of the next entry to read,
        /// and each pass adds one item, so the loop advances. An entry whose level is below the
        /// current level ends this recursion level. An entry with a null type is a submenu header,
        /// and the entries after it become its children. For example, with entries
        /// [(null,"A",0),(T1,"B",1),(T2,"C",1),(T3,"D",0)] and level 0: A is added to parent, then
        /// the recursion at level 1 adds B and C under A, stops at D, and the outer loop adds D to
        /// parent.
        /// </summary>
        private void addToolStrips(List<Tuple<ToolStripMenuItem, EventHandler>> Menu, ToolStripMenuItem parent, Action<Type> action, List<Tuple<Type, string, int>> menu, int level)
        {
            while (Menu.Count < menu.Count)
            {
                int idx = Menu.Count;
                var menuItem = menu[idx];
                // Returning here without consuming the entry leaves it for the caller's loop at a
                // lower level.
                if (menuItem.Item3 < level) return;
                var item = new ToolStripMenuItem();
                // A null text falls back to the resource format filled with the entry's index.
                item.Text = menuItem.Item2 ?? (string.Format(Properties.Resources.str_ContextMenuItemText, idx));
                // type is declared inside the loop, so each click handler captures its own value;
                // it stays null when parent is null.
                Type type = null;
                if (null != parent)
                {
                    parent.DropDownItems.Add(item);
                    if (null != menuItem.Item1)
                    {
                        // A submenu header has no type of its own and so takes the type of the
                        // entry that follows it, if there is one.
                        type = menuItem.Item1;
                    }
                    else if (idx < menu.Count - 1)
                    {
                        type = menu[idx + 1].Item1;
                    }
                }
                EventHandler evendHandler = (o, a) =>
                {
                    action(type);
                };
                item.Click += evendHandler;
                // The handler is stored with the item so that disposeToolWizardMenu can
                // unsubscribe exactly this delegate later.
                Menu.Add(new Tuple<ToolStripMenuItem, EventHandler>(item, evendHandler));
                //recursive call
                if (null == menuItem.Item1)
                {
                    addToolStrips(Menu, item, action, menu, level + 1);
                }
            }
        }

        /// <summary>
        /// Clear Tool Wizard menu, reinitialize Tool Wizard menu item list
        /// </summary>
        private void disposeToolWizardMenu()
        {
            // TWMenu holds every item created by addToolStrips, nested ones included, so each item
            // is disposed by its own iteration, even after its parent has cleared its
            // DropDownItems.
            foreach (var item in TWMenu)
            {
                DisposeMenuItem(item.Item1, item.Item2);
            }
            TWMenu.Clear();
        }

        /// <summary>
        /// Helper function to safely dispose tool strip menuitem and set the given
        /// reference to null
        /// </summary>
        /// <param name="item">menu item to dispose</param>
        private void DisposeMenuItem(ref ToolStripMenuItem item, EventHandler handler)
        {
            // Nulling the caller's field afterwards means a second call on the same field stops at
            // the null check.
            DisposeMenuItem(item, handler);
            item = null;
        }

        /// <summary>
        /// Helper function to safely dispose tool strip menuitem.
        /// </summary>
        /// <param name="item">menu item to dispose</param>
        private void DisposeMenuItem(ToolStripMenuItem item, EventHandler handler)
        {
            if (item == null) return;

            // Removes the click handler before disposing, so the handler no longer keeps this view
            // reachable from the item.
            item.Click -= handler;
            item.ShortcutKeys = Keys.None;
            item.Tag = null;
            // Only detaches the child items from this item; the children are not disposed here.
            item.DropDownItems.Clear();

            if (!item.IsDisposed)
            {
                item.Dispose();
            }
        }

        /// <summary>
        /// - Disposes all tool strip menu items
        /// - Removes tool strip menu item list
        /// </summary>
        private void MenuItemListDispose()
        {
            // Open and Save share tsmiFile_Click, which tells them apart by the item's Name.
            DisposeMenuItem(ref tsmiOpenFile, tsmiFile_Click);
            DisposeMenuItem(ref tsmiSaveFile, tsmiFile_Click);
            DisposeMenuItem(ref tsmiRuler, RulerOnOff_Click);
            DisposeMenuItem(ref tsmiAngleRuler, AngleRulerOnOff_Click);
            DisposeMenuItem(ref tsmiPowerMeter, PowerMeterOnOff_Click);
            DisposeMenuItem(ref tsmiOrientationTool, WorldOrientationToolOnOff_Click);
            DisposeMenuItem(ref tsmiIW, IWizard_Click);
            disposeToolWizardMenu();

            tsmiList.Clear();
        }

        /// <summary>
        /// ContextMenu click function, activates/deactivates the Ruler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RulerOnOff_Click(object sender, EventArgs e)
        {
            if (!(sender is System.Windows.Forms.ToolStripMenuItem menu))
                return;

            // The check state is flipped first, so Reset receives the new on/off state; the scale
            // dependency is refreshed just before that.
            menu.Checked = !menu.Checked;
            form.MDXControl.DistanceRuler.UpdateScaleInfoDependency(this);
            form.MDXControl.DistanceRuler.Reset(menu.Checked);
        }

        private void AngleRulerOnOff_Click(object sender, EventArgs e)
        {
            if (!(sender is System.Windows.Forms.ToolStripMenuItem menu))
                return;

            menu.Checked = !menu.Checked;
            form.MDXControl.AngleRuler.UpdateScaleInfoDependency(this);
            form.MDXControl.AngleRuler.Reset(menu.Checked);
        }

        private void PowerMeterOnOff_Click(object sender, EventArgs e)
        {
            if (!(sender is System.Windows.Forms.ToolStripMenuItem menu))
                return;

            menu.Checked = !menu.Checked;
            form.MDXControl.PowerMeter.UpdateScaleInfoDependency(this);
            form.MDXControl.PowerMeter.Reset(menu.Checked);
        }

        internal void WorldOrientationToolOnOff_Click(object sender, EventArgs e)
        {
            if (!(sender is System.Windows.Forms.ToolStripMenuItem menu))
                return;

            menu.Checked = !menu.Checked;
            form.MDXControl.WorldOrientationTool.UpdateScaleInfoDependency(this);
            form.MDXControl.WorldOrientationTool.Reset(menu.Checked);
        }

        private void tsmiFile_Click(object sender, EventArgs e)
        {
            try
            {
                if (!(sender is System.Windows.Forms.ToolStripMenuItem tsmi))
                {
                    return;
                }

                // A hidden form is activated first, so the load or save request that follows acts
                // on a visible window.
                if (form != null && form.IsHidden)
                {
                    form?.Activate();
                }

                switch (tsmi.Name)
                {
                    case LoadTISFtsmi:
                        {
                            // Loading goes ahead only once isWizardClosed, given the item's text,
                            // reports that no wizard is open.
                            if (isWizardClosed(tsmi.Text, true))
                                requestLoadTISF();
                            break;
                        }
                    case SaveTISFAstsmi:
                        {
                            requestSaveTISFAs();
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are reported as warnings here rather than propagating out of the menu
                // click.
                SmartFrame.App.Manager.ErrorManager.Instance.HandleException(ex, App.Manager.SwitchLevel.Warning);
            }
        }

        private void IWizard_Click(object sender, EventArgs e)
        { requestInstallationWizard(); }

        private void TWizard_Click(object sender, EventArgs e)
        { requestToolWizard(); }


        internal Modules.DataPro.Commander.StatusBatchHelper StatusHelper
        {
            get
            {
                // Null when HWManager is null; BatchHelper below propagates that null one level
                // further.
                return HWManager?.StatusBatch;
            }
        }

        internal Modules.DataPro.Commander.ParameterBatchHelper BatchHelper
        {
            get
            {
                return StatusHelper?.BatchHelper;
            }
        }

        internal Dictionary<short, Basic.CANSpec.ICANSpecInterface> CANSpecInterfaces { get; set; }

        private TISFSettings tisf
        {
            // Null whenever settings is null, so callers must check.
            get { return settings?.TISF; }
        }

        public override object Settings
        {
            get
            {
                return settings;
            }
            set
            {
                // The explicit cast throws for an object that is not a TMEMConfiguratorSettings. A
                // null value passes through the cast and reaches form.Settings, but it skips all
                // of the device setup below.
                base.Settings = value;
                settings = (App.Settings.Module.View.TMEMConfiguratorSettings)value;
                form.Settings = settings;

                if (settings != null)
                {
                    updateEnableUseBand76();

                    // Devices are initialised before the batch helper is configured and before the
                    // device states are reinitialised.
                    tisfBatchHelper.InitDevices();
                    if (BatchHelper != null)
                    {
                        BatchHelper.TimerInterval = settings.SendQueryRetryInterval;
                        BatchHelper.DigitsToCheck = settings.DigitsToCheck;
                        // The batch helper resolves master devices through GetDeviceMasterMapping
                        // from this point on.
                        BatchHelper.GetMasterDeviceMapping = GetDeviceMasterMapping;
                    }
                    SensorStatusProxy.reinitDeviceStates();
                    if (settings.VideoOverlayHelper != null)
                    {
                        settings.VideoOverlayHelper.hasHMI = true;
                    }
                    // Brings the background image settings and the TISF location overlay into
                    // agreement; settings.TISF is dereferenced here without a null check.
                    TISFSettings.Synchronize(settings.BackGroundImageSettings, settings.TISF.Location.Overlay);

                    // The caretaker is reset once the new settings are fully applied; during the
                    // constructor it is still null at this point.
                    if (UndoRedoCaretaker != null)
                        UndoRedoCaretaker.Reset();
                }
            }
        }

        internal Helper.FreeMessageHelper FreeMessageHelper { get; private set; }

        internal ControlProxies.SensorStatusProxy SensorStatusProxy { get; private set; }
        internal ControlProxies.TMIBProxyManager TMIBProxyManager { get; private set; }
        internal DeviceManager DeviceManager { get; private set; }

        internal bool useComHUB { get { return false; } }
        /// <summary>
        /// useComHUB is always false, so this depends only on EnableUseTMIBv3 and is false while
        /// settings is null.
        /// </summary>
        internal bool useTMIB { get { return useComHUB || (settings?.EnableUseTMIBv3 ?? false); } }

        protected override void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.settings_InvisiblePropertyChanged(sender, e);

            // Any settings property change marks the replay state dirty; syncTypeStartReplay reads
            // this flag and clears it only when settings are actually loaded.
            SettingsChangedSinceLastReplay = true;

            switch (e.PropertyName)
            {
                case "UnitOfLength":
                    // Copies the module's length unit to the global unit setting;
                    // globalLengthUnit_PropertyChanged maps the other way, so the two stay
                    // matched.
                    switch (settings.UnitOfLength)
                    {
                        case App.Settings.Module.View.TMConfiguratorSettings.UnitsOfLength.Meter:
                            SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.GlobalUnitSettings.GlobalLengthUnit = SmartFrame.App.Settings.Module.App.LengthUnit.Meter;
                            break;
                        case App.Settings.Module.View.TMConfiguratorSettings.UnitsOfLength.Foot:
                            SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.GlobalUnitSettings.GlobalLengthUnit = SmartFrame.App.Settings.Module.App.LengthUnit.Feet;
                            break;
                        case App.Settings.Module.View.TMConfiguratorSettings.UnitsOfLength.Default:
                            SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.GlobalUnitSettings.GlobalLengthUnit = SmartFrame.App.Settings.Module.App.LengthUnit.Default;
                            break;
                    }
                    break;
                case "Topology":
                case "TISFSettings":
                    {
                        // Only a TISFSettings change also refreshes the DNS lookup flag and the
                        // Band76 flag and clears the sensor and TMIB status. A Topology change
                        // skips these steps and goes straight to the device setup.
                        if (e.PropertyName == "TISFSettings")
                        {
                            updateMoxaEnableDNSLookup();
                            updateEnableUseBand76();
                            {
                                // reset Sensor Status
                                if (SensorStatusProxy != null)
                                {
                                    SensorStatusProxy.cleanSensorStatus();
                                    SensorStatusProxy.cleanTMIBStatus();
                                    tisfBatchHelper.InitDevices();
                                }
                            }
                        }
                        // Active devices are always set up again. The full hardware reinit is
                        // skipped while UndoRedoContext.SuppressHWReinit is set.
                        communicationHelper.setupActiveDevices();
                        if (!UndoRedoContext.SuppressHWReinit)
                        {
                            communicationHelper.reinitAllDevices();
                        }
                        UpdateFlagsAndInfoBox();
                        break;
                    }
                case "SendQueryRetryInterval":
                    {
                        if (BatchHelper != null)
                        {
                            BatchHelper.TimerInterval = settings.SendQueryRetryInterval;
                        }
                        break;
                    }
                case "DigitsToCheck":
                    {
                        if (BatchHelper != null)
                        {
                            BatchHelper.DigitsToCheck = settings.DigitsToCheck;
                        }
                        break;
                    }
                case "EnableDNSLookup":
                    {
                        updateMoxaEnableDNSLookup();
                        break;
                    }
                default:
                    {
                        // A change to a lane colour or to lane assignment visibility only needs
                        // the lanes to be redrawn.
                        if (EventHelper.IsProperty(e, new string[] { "UnassignedLaneColor", "AssignedAuxLaneColor", "AssignedLaneColor", "ShowLaneAssignment" }))
                        {
                            form.MDXControl.lanesRenderer.Invalidate(null);
                        }
                    }
                    break;
            }

            // TMIB property changes are passed on after the switch, whatever the property name.
            if (sender is TISF.TMIBSettings)
                SensorStatusProxy.PropagateTMIBPropertyChanged(sender as TISF.TMIBSettings, e);
        }

        private void globalLengthUnit_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to the global length unit, mapping it back onto the module's
            // UnitOfLength.
            if (e.PropertyName == nameof(SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.GlobalUnitSettings.GlobalLengthUnit))
            {
                switch (SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.GlobalUnitSettings.GlobalLengthUnit)
                {
                    case SmartFrame.App.Settings.Module.App.LengthUnit.Meter:
                        settings.UnitOfLength = App.Settings.Module.View.TMConfiguratorSettings.UnitsOfLength.Meter;
                        break;
                    case SmartFrame.App.Settings.Module.App.LengthUnit.Feet:
                        settings.UnitOfLength = App.Settings.Module.View.TMConfiguratorSettings.UnitsOfLength.Foot;
                        break;
                    case SmartFrame.App.Settings.Module.App.LengthUnit.Default:
                        settings.UnitOfLength = App.Settings.Module.View.TMConfiguratorSettings.UnitsOfLength.Default;
                        break;
                }
            }
        }

        private void updateMoxaEnableDNSLookup()
        {
            // Pushes this module's EnableDNSLookup value to every loaded module whose settings are
            // MoxaOnCellSettings.
            foreach (var module in SmartFrame.App.Manager.ModuleManager.Instance.Modules)
            {
                if (module.Settings is App.Settings.Module.HW.MoxaOnCellSettings moxaSettings)
                {
                    moxaSettings.EnableDNSLookup = settings.EnableDNSLookup;
                }
            }
        }

        internal void updateEnableUseBand76()
        {
            // Starts from the user's flag and ANDs in whether each restricted region allows the 76
            // GHz band. With the flag true and regions [allowed, not allowed], the result is
            // false. With no regions, the user's flag is used unchanged.
            var enabled = settings.EnableUseBand76;
            foreach (var region in RegionRestrictions())
            {
                enabled &= SensorFrequencyUtil.isAllowed(SensorFrequencyUtil.FrequencyBandRegion.Band76GHz, region);
            }
            SensorFrequencyUtil.EnableUseBand76 = enabled;
        }




        #region Start Replay CTRL (Image Dirty)

        /// <summary>
        /// Set after a new file is loaded and cleared when replay settings are applied; together
        /// with SettingsChangedSinceLastReplay it decides whether syncTypeStartReplay runs its
        /// checks.
        /// </summary>
        private bool NewFileLoadedSinceLastReplay { get; set; }
        private bool SettingsChangedSinceLastReplay { get; set; }
        private string CurrentFileName { get; set; }

        #endregion Start Replay CTRL (Image Dirty)

        private object delayerLock = new object();
        internal object InitHWParThreadGate = new object();

        /// <summary>
        /// Tool wizard menu items paired with their click handlers, filled by addToolStrips and
        /// emptied by disposeToolWizardMenu.
        /// </summary>
        private List<Tuple<ToolStripMenuItem, EventHandler>> TWMenu = new List<Tuple<ToolStripMenuItem, EventHandler>>();

        internal Basic.ActionSynchronizer PageSync { get; private set; } = new Basic.ActionSynchronizer();

        private App.Module.IO.SFCommand bitStatesOutputCommand = new App.Module.IO.SFCommand(App.Module.IO.SFCommandSwitch.BitStateOutput);

        private object RESTrequesterGate = new object();

        /// <summary>
        /// The base receives a new form, which is then read back from window as the typed form. The
        /// helpers are created with this view as their owner before any event subscriptions. The
        /// sensor status proxy starts inactive and hidden but is already added to the HMI controls.
        /// The caretaker is created only after the proxies exist.
        /// </summary>
        public View_TMEMConfigurator() : base(new TMEMConfiguratorForm())
        {
            this.form = (TMEMConfiguratorForm)this.window;
            // Marks in the global module manager settings that a configurator view exists.
            App.Manager.SettingsManager.Instance.AppSettings.ModuleManagerSettings.TMConfiguratorDetected = true;

            tisfBatchHelper = new TISFBatchHelper(this);

            this.form.Master = this;

            FreeMessageHelper = new Helper.FreeMessageHelper(commandOutput);
            communicationHelper = new Helper.CommunicationHelper(this);

            SensorStatusProxy = new ControlProxies.SensorStatusProxy(this);
            SensorStatusProxy.Active = false;
            SensorStatusProxy.Visible = false;
            TMIBProxyManager = new ControlProxies.TMIBProxyManager(this);
            DeviceManager = new AutoDetect.DeviceManager(this);

            form.MDXControl.HMIControls.Add(SensorStatusProxy);
            HWInfoUpdateStart();

            CheckSetViewerMode();
            UndoRedoCaretaker = new Caretaker<TISFSettings>(this);
            InitializeBGW();

            ((System.Windows.Forms.Form)window).FormClosing += FormClosing;

            form.CANMessageReceived += CANMessageReceived;

            ((System.Windows.Forms.Form)SmartFrame.App.Forms.MainForm.Instance).Resize += MainForm_Resize;

            App.Forms.MainForm.Instance.canExecuteFunctionEvent += canExecuteFunctionEvent_Handler;

            App.Manager.ModuleManager.Instance.PropertyChanged += ModuleManager_PropertyChanged;
        }

        public override bool InitModule()
        {
            // The base result is returned unchanged; registration with the statistics viewer
            // happens whether or not base initialisation succeeded.
            bool result = base.InitModule();

            RegisterAtTMStatisticsViewer();

            return result;
        }

        private static void CheckSetViewerMode()
        {
        }

        /// <summary>
        /// Runs before certain main form functions execute. Changing the language or loading a
        /// desktop is blocked by throwing when a wizard is still open, since the void handler can
        /// report a veto to the raiser only through an exception. Saving the desktop is not
        /// checked.
        /// </summary>
        private void canExecuteFunctionEvent_Handler(object sender, EventArgs e)
        {
            if (!(sender is System.Windows.Forms.ToolStripMenuItem tsmi))
            {
                return;
            }

            switch (tsmi.Name)
            {
                case "tsmiSaveDesktop":
                    break;
                case "tsmiSettingsMenuLanguage":
                case "tsmiLoadDesktop":
                    {
                        if (!isWizardClosed(Properties.Resources.sdlg_LoadDesktop, true))
                        {
                            throw new Exception();
                        }
                        break;
                    }
                default:
                    break;
            }
        }

        private void MainForm_Resize(object sender, EventArgs e)
        {
            // Nothing to do until the installation wizard context and its owner window exist.
            if (contextIW == null || contextIW.Owner == null)
                return;

            // The wizard's owner window is hidden while the main form is minimised and shown again
            // on any other window state.
            if (SmartFrame.App.Forms.MainForm.Instance.WindowState == FormWindowState.Minimized)
            {
                contextIW.Owner.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                if (contextIW.Owner.Visibility != System.Windows.Visibility.Visible)
                {
                    contextIW.Owner.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        private void ModuleManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Registers with CamManager each time the module manager reports the Running state.
            if (e.PropertyName == nameof(App.Manager.ModuleManager.Instance.State) && App.Manager.ModuleManager.Instance.State == App.Manager.ModuleManager.AppState.Running)
            {
                try
                {
                    // inSubscriberCall is set during registration and reset in finally, even when
                    // registration throws. Such a failure is ignored.
                    inSubscriberCall = true;
                    CamManager.Instance.Register(this);
                }
                catch
                {
                    //no interop available
                }
                finally
                {
                    inSubscriberCall = false;
                }
            }
        }

        private void FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only the closing of this module's own form closes the installation wizard.
            if (sender == form)
            {
                closeIWizard();
            }
        }

        protected override void Form_Shown(object sender, EventArgs e)
        {
            // When the form is shown, the current settings are announced again.
            this.NotifySettingsChanged(this.Settings);
        }

        public override void UpdateWindowSettings()
        {
            base.UpdateWindowSettings();

            UpdateWizardSettings();
        }

        void CANMessageReceived(object sender, Modules.DataPro.Interpretation.IntrpretedMessageEventArgs args)
        {
            if (args?.Message == null)
                return;

            try
            {
                // Classification data is sent on as per-vehicle counts; TF and AD data drive
                // UpdateRelaysV2, SC data drives UpdateRelays, and other types are ignored. All
                // exceptions are swallowed.
                switch ((InterpretationTypes)args.Message.InterpretationType)
                {
                    case InterpretationTypes.VS_ClassificationData_Message:
                        {
                            SendPerVehicleCountData(args.Message);
                            break;
                        }
                    case InterpretationTypes.TF_Data_Message:
                    case InterpretationTypes.AD_Data_Message:
                        {
                            UpdateRelaysV2(args.Message);
                            break;
                        }
                    case InterpretationTypes.SC_Data_Message:
                        {
                            UpdateRelays(args.Message);
                            break;
                        }
                }
            }
            catch { }
        }

        protected override void dataInterface_GotNewDataEvent(object sender, App.Module.IO.DataEventArgs e)
        {
            // Interface definitions register the CAN interpreter first, and the resulting mapping
            // is copied to the status helper before the base class handles the event.
            if (e.SyncType == App.Module.SyncType.IFDefinitions)
            {
                form.RegisterCANInterpreter(e.NewData);
                if (StatusHelper != null)
                {
                    StatusHelper.CANSpecMapping = form.CANSpecMapping;
                }
            }

            base.dataInterface_GotNewDataEvent(sender, e);

            // These type checks are independent, so a payload matching several of them is handled
            // by each.
            if (e.NewData is IInterpretedChannel)
            {
                HandleInterpretedChannel(e.NewData as IInterpretedChannel);
            }

            if ((e.NewData is Modules.DataPro.Interpretation.IntrpretedMessageEventArgs))
            {
                HandleInterpretedCANData(e.NewData as Modules.DataPro.Interpretation.IntrpretedMessageEventArgs);
            }

            if (e.NewData is Basic.CANSpec.InterpretedCANData)
            {
                // Raw interpreted CAN data is wrapped so that it takes the same path as
                // interpreted message arguments.
                HandleInterpretedCANData(new Modules.DataPro.Interpretation.IntrpretedMessageEventArgs(e.NewData as Basic.CANSpec.InterpretedCANData));
            }

            switch (e.SyncType)
            {
                case App.Module.SyncType.NewData:
                case App.Module.SyncType.TICANData:
                    {
                        commandOutput.RaiseNewDataEvent(e);
                        break;
                    }
                // The end of a replay file is only forwarded through ForwardDataEvent.
                case App.Module.SyncType.FileEnd:
                    {
                        syncTypeEndFile(sender, e);
                        break;
                    }
            }
        }

        public event EventHandler<IInterpretedChannel> NewInterpretedChannel;

        private void HandleInterpretedChannel(IInterpretedChannel interChannel)
        {
            if (interChannel == null)
                return;

            NewInterpretedChannel?.Invoke(this, interChannel);
        }

        private void HandleInterpretedCANData(Modules.DataPro.Interpretation.IntrpretedMessageEventArgs args)
        {
            StatusHelper?.HandleInterpretedCANData(this, args);
        }


        protected override void commandInput_GotNewDataEvent(object sender, App.Module.IO.DataEventArgs e)
        {
            // The base handles the command first; exceptions from the dispatch below are reported
            // as warnings.
            base.commandInput_GotNewDataEvent(sender, e);
            try
            {
                switch (e.SyncType)
                {
                    case App.Module.SyncType.StartReplay:
                        {
                            syncTypeStartReplay(sender, e);
                            break;
                        }
                    case App.Module.SyncType.NewData:
                        {
                            syncTypeNewData(e);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                App.Manager.ErrorManager.Instance.HandleException(ex, App.Manager.SwitchLevel.Warning);
            }
        }

        private void syncTypeStartReplay(object sender, App.Module.IO.DataEventArgs e)
        {
            // Does nothing unless a new file was loaded or settings changed since the last applied
            // replay settings.
            if (NewFileLoadedSinceLastReplay || SettingsChangedSinceLastReplay)
            {
                TMConfigurator.LoadReplaySettingsDlg confirmDlg = new TMConfigurator.LoadReplaySettingsDlg();
                if (e.NewData is string)
                {
                    // The settings file path is derived from the replayed file's path by swapping
                    // the extension; the TISF path then uses the same base name.
                    var filePath = DriveRecFiles.ReplaceExtensionDR((string)e.NewData, SMSFiles.EXT_SET);

                    if (filePath != null && System.IO.File.Exists(filePath))
                    {
                        var tisfFilePath = SmartFrame.Basic.FileUtil.GetCompleteFileNameWithoutExtension(filePath) + SMSFiles.EXT_TISF;

                        if (tisfFilePath != null && System.IO.File.Exists(tisfFilePath))
                        {
                            // nothing to do if tisfFilePath is the same as settings.TISFFile
                            var currentFile = FileUtil.RelativePath(System.IO.Directory.GetCurrentDirectory(), tisfFilePath);

                            // TISFFile is compared as a path relative to the current directory. On
                            // a match, or when every setting compares equal, the method returns
                            // without asking, and both dirty flags stay set.
                            if (settings.TISFFile == currentFile)
                            {
                                // no change
                                return;
                            }

                            // compare settings
                            CompareTISFResult compareResult = settings.TISF.CompareSettings(currentFile);
                            if (compareResult != null && compareResult.AreAllSettingsEqual == true)
                            {
                                // no change
                                return;
                            }
                        }

                        bool loadSettings = false;

                        // Ask shows the dialog, and DontShowAgain turns the answer into AlwaysLoad
                        // or AlwaysIgnore. Any other mode loads only when set to AlwaysLoad.
                        if (settings.LoadReplaySettings == App.Settings.Module.View.TMConfiguratorSettings.ReplaySettingsControlTypes.Ask)
                        {
                            var result = confirmDlg.ShowDialog();
                            loadSettings = result == DialogResult.Yes;

                            if (confirmDlg.DontShowAgain)
                                settings.LoadReplaySettings = loadSettings ? App.Settings.Module.View.TMConfiguratorSettings.ReplaySettingsControlTypes.AlwaysLoad : App.Settings.Module.View.TMConfiguratorSettings.ReplaySettingsControlTypes.AlwaysIgnore;
                        }
                        else
                            loadSettings = (settings.LoadReplaySettings == App.Settings.Module.View.TMConfiguratorSettings.ReplaySettingsControlTypes.AlwaysLoad);

                        if (loadSettings)
                        {
                            EnsureLoadSettings(filePath);

                            NewFileLoadedSinceLastReplay = false;
                            SettingsChangedSinceLastReplay = false;
                            
                            // After loading, the overlay helper is hooked to forced re-rendering
                            // and published on the command output as a VideoOverlayHelper event.
                            settings.VideoOverlayHelper.ForceNewRendering += base.videoOverlayHelper_ForceNewRendering;
                                   
                            App.Module.IO.DataEventArgs args = new App.Module.IO.DataEventArgs(settings.VideoOverlayHelper);
                            args.SyncType = App.Module.SyncType.VideoOverlayHelper;
                            commandOutput.RaiseNewDataEvent(args);
                        }
                    }
                }
            }
        }

        internal void PublishSensorPositions(Dictionary<int, SensorPosition> sensorPositions, List<bool> useGlobalCoordinates)
        {
            try
            { 
                // The parameters go in a fixed order, the positions and then the global coordinate
                // flags. Any failure while raising the command is swallowed.
                App.Module.IO.SFCommand command = new App.Module.IO.SFCommand(App.Module.IO.SFCommandSwitch.CHANGE_SENSOR_POSITION);
                command.Parameters.Add(sensorPositions);
                command.Parameters.Add(useGlobalCoordinates);
                commandOutput.RaiseNewDataEvent(new App.Module.IO.DataEventArgs(command));
            }
            catch { }
        }

        private void syncTypeEndFile(object sender, App.Module.IO.DataEventArgs e)
        {
            ForwardDataEvent?.Invoke(sender, e);
        }

        protected override List<List<InterpretationTypes>> createNeededInterpretationTypes()
        {
            // Adds to the base's per-index lists rather than replacing them, padding with empty
            // lists up to the needed index.
            List<List<InterpretationTypes>> neededIFTypes = base.createNeededInterpretationTypes();

            // Index 0 receives the TMIB message types when any real TMIBs exist, and the sensor
            // types go to the next free index. With both present, the TMIB types land at 0 and the
            // sensor types at 1; with no TMIBs, the sensor types land at 0.
            var iTMIB = 0;
            if (settings.TISF.RealTMIBs.Count() > 0)
            {
                while (neededIFTypes.Count <= iTMIB) neededIFTypes.Add(new List<InterpretationTypes>());
                neededIFTypes[iTMIB].Add(InterpretationTypes.StationConfigurationMessage);
                neededIFTypes[iTMIB].Add(InterpretationTypes.TriggerPointsStatus);
                iTMIB++;
            }

            if (settings.TISF.Sensors.Values.Count > 0)
            {
                while (neededIFTypes.Count <= iTMIB) neededIFTypes.Add(new List<InterpretationTypes>());
                neededIFTypes[iTMIB].Add(InterpretationTypes.TFStatusMessage);
                neededIFTypes[iTMIB].Add(InterpretationTypes.TFStatus);
                neededIFTypes[iTMIB].Add(InterpretationTypes.EchoLevelMessage);
                neededIFTypes[iTMIB].Add(InterpretationTypes.EchoLevel);
                neededIFTypes[iTMIB].Add(InterpretationTypes.TF_Data_Message);
                neededIFTypes[iTMIB].Add(InterpretationTypes.AD_Data_Message);
                neededIFTypes[iTMIB].Add(InterpretationTypes.StationConfigurationMessage);
                neededIFTypes[iTMIB].Add(InterpretationTypes.TriggerPointsStatus);
            }
            return neededIFTypes;
        }
    }
}
