/*
 * Hosts a wizard page where the user assigns sensors to TMIB units and adds, removes, loads and
 * applies those units. The page binds the TISF settings' TMIB and sensor dictionaries to its lists
 * and keeps them in step with the map through the proxy manager. OnPageEnter wires up window drag
 * handling, the proxy manager's selection event, the dictionaries and context help, and
 * OnPageLeave undoes the same wiring, so the two must be called in pairs. Load and apply work runs
 * as batches on the master's background worker, and each batch reports back through a completion
 * callback that posts a message to the dispatcher.
 */
namespace SmartFrame.Modules.View.TMEMConfigurator {
    using SmartFrame;
    using SmartFrame.Basic;
    using SmartFrame.WPF.Controls;
    using SmartFrame.WPF;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Documents;
    using System.Windows.Media;
    using System.Windows.Data;
    using System.Diagnostics;
    using SmartFrame.Modules.View.TMEMConfigurator.TISF;
    using static BatchBackgroundWorker;
    using SmartFrame.Modules.View.TMEMConfigurator.Helper;
    using SmartFrame.App.Manager;
    using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
    using System.ComponentModel;
    using System.CodeDom;

    public partial class IWTMIB : WizardPage, IDragDropAnchor {
        /// <summary>
        /// Master is the owning configurator. ProxyManager, tisf and batchHelper all read through
        /// it, so they work only until Dispose sets it to null.
        /// </summary>
        public static readonly DependencyProperty MasterProperty =
          DependencyProperty.Register("Master", typeof(View_TMEMConfigurator), typeof(IWTMIB), new PropertyMetadata(null));
        public View_TMEMConfigurator Master {
            get { return (View_TMEMConfigurator)GetValue(MasterProperty); }
            set { SetValue(MasterProperty, value); }
        }

        /// <summary>
        /// False here. The maintenance subclass returns true, which shows the load/apply grid and
        /// the matrix. It also makes Status exclude the page whenever there is no active non-radar
        /// TMIB.
        /// </summary>
        protected virtual bool isToolWizard => false;

        /// <summary>
        /// Read once from Master.form.MDXControl in the constructor and used only to answer mouse
        /// info queries.
        /// </summary>
        private MDXTMEMControl TMEMControl;

        /// <summary>
        /// Master is stored first because TMEMControl is read from it. The help hooks subscribed
        /// here are removed again in Dispose.
        /// </summary>
        public IWTMIB(View_TMEMConfigurator Master) {
            this.Master = Master;
            TMEMControl = Master.form.MDXControl;

            InitializeComponent();
            KeyText = Properties.Resources.str_IWTMIBCatalog_KeyText;
            Title = Properties.Resources.str_IWTMIB_Title;
            Subtitle = Properties.Resources.str_IWTMIB_Subtitle;
            ShowHelp.ActionHook += ShowHelp_ActionHook;
            ShowHelp.ErrorHook += ShowHelp_ErrorHook;
        }
        #region Bindung des TMIB
        /// <summary>
        /// Each of these is evaluated on every access, so it always returns the settings object the
        /// master holds at that moment.
        /// </summary>
        private TMIBProxyManager ProxyManager => Master.TMIBProxyManager;
        private TISFSettings tisf => Master.settings.TISF;
        private TISFBatchHelper batchHelper => Master.tisfBatchHelper;

        public static readonly DependencyProperty SelectedTMIBProperty =
            DependencyProperty.Register(nameof(SelectedTMIB), typeof(TMIBSettings), typeof(IWTMIB), new PropertyMetadata(null));

        public TMIBSettings SelectedTMIB {
            get { return (TMIBSettings)GetValue(SelectedTMIBProperty); }
            set { SetValue(SelectedTMIBProperty, value); }
        }

        public static readonly DependencyProperty InfoMessageProperty =
            DependencyProperty.Register(nameof(InfoMessage), typeof(string), typeof(IWTMIB), new PropertyMetadata(string.Empty));

        public string InfoMessage {
            get { return (string)GetValue(InfoMessageProperty); }
            set { SetValue(InfoMessageProperty, value); }
        }

        public static readonly DependencyProperty IsErrorProperty =
            DependencyProperty.Register(nameof(IsError), typeof(bool), typeof(IWTMIB), new PropertyMetadata(false));

        public bool IsError {
            get { return (bool)GetValue(IsErrorProperty); }
            set { SetValue(IsErrorProperty, value); }
        }

        public static readonly DependencyProperty TMIBsProperty =
            DependencyProperty.Register(nameof(TMIBs), typeof(ObservableDictionary<int, TMIBSettings>), typeof(IWTMIB), new PropertyMetadata(null));

        public ObservableDictionary<int, TMIBSettings> TMIBs {
            get { return (ObservableDictionary<int, TMIBSettings>)GetValue(TMIBsProperty); }
            set { SetValue(TMIBsProperty, value); }
        }

        /// <summary>
        /// The change callback moves the PropertyChanged subscription from the old dictionary to
        /// the new one. Setting Sensors to null in OnPageLeave therefore detaches the page from the
        /// sensor dictionary.
        /// </summary>
        public static readonly DependencyProperty SensorsProperty =
            DependencyProperty.Register(nameof(Sensors), typeof(ObservableDictionary<int, SensorSettings>), typeof(IWTMIB), new PropertyMetadata(null, new PropertyChangedCallback(OnSensorsPropertyChanged)));

        private static void OnSensorsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args) {
            IWTMIB page = source as IWTMIB;
            if (page is null) {
                return;
            }

            if (args.OldValue is not null) {
                (args.OldValue as ObservableDictionary<int, SensorSettings>).PropertyChanged -= page.SensorsPropertyChanged;
            }

            if (args.NewValue is not null) {
                (args.NewValue as ObservableDictionary<int, SensorSettings>).PropertyChanged += page.SensorsPropertyChanged;
            }
        }

        /// <summary>
        /// Only a change to a sensor's TMIB property refreshes the default view over icSensors'
        /// items, which reapplies any filter or sort on that view.
        /// </summary>
        private void SensorsPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.IsProperty(nameof(SensorSettings.TMIB))) {
                CollectionViewSource.GetDefaultView(icSensors.ItemsSource).Refresh();
            }
        }

        public ObservableDictionary<int, SensorSettings> Sensors {
            get { return (ObservableDictionary<int, SensorSettings>)GetValue(SensorsProperty); }
            set { SetValue(SensorsProperty, value); }
        }

        /// <summary>
        /// Unsubscribes the help hooks added in the constructor and clears Master before the base
        /// class disposes.
        /// </summary>
        public override void Dispose() {
            ShowHelp.ActionHook -= ShowHelp_ActionHook;
            ShowHelp.ErrorHook -= ShowHelp_ErrorHook;
            Master = null;
            base.Dispose();
        }

        /// <summary>
        /// Example: PossibleTMIB, useComHUB and EnableUseTMIBv3 are all true, and TMIBs holds one
        /// active radar unit and one inactive TMIB. The count of active non-radar units is then 0,
        /// so the page is excluded unless it is not the tool wizard, Master.useTMIB is true and the
        /// working mode is ArterialManagement.
        /// </summary>
        public override NavigationStatus Status {
            get {
                if(!tisf.Configuration.PossibleTMIB || !Master.useComHUB || !Master.settings.EnableUseTMIBv3) {
                    return NavigationStatus.Excluded;
                }
                if (tisf.TMIBs.Values.Count(a => a.UnitType != UnitType.Radar && a.IsActive) == 0) {
                    if (isToolWizard || !Master.useTMIB || tisf.Configuration.workingMode != TISF.TISFConfiguration.WorkingMode.ArterialManagement) {
                        return NavigationStatus.Excluded;
                    }
                }
                return base.Status;
            }
            set => base.Status = value;
        }

        /// <summary>
        /// Mouse info is delegated entirely to the MDX control; hasMouseInfo returns true to go
        /// with it.
        /// </summary>
        public override object getMouseInfo(System.Drawing.Point at) {
            return TMEMControl.getMouseInfo(at);
        }

        public bool ShowMatrix
        {
            get { return (bool)GetValue(ShowMatrixProperty); }
            set { SetValue(ShowMatrixProperty, value); }
        }

        /// <summary>
        /// The default of true never reaches the user, because OnPageEnter overwrites ShowMatrix
        /// with isToolWizard.
        /// </summary>
        public static readonly DependencyProperty ShowMatrixProperty =
            DependencyProperty.Register(nameof(ShowMatrix), typeof(bool), typeof(IWTMIB), new PropertyMetadata(true));

        public override bool hasMouseInfo => true;

        /// <summary>
        /// Window.GetWindow must return a window here, so the page has to be in a window's visual
        /// tree when entered. The window-level DragOver handler added here is removed in
        /// OnPageLeave. The sensor view is refreshed last, after Sensors and TMIBs point at the
        /// current dictionaries.
        /// </summary>
        public override void OnPageEnter() {
            base.OnPageEnter();
            var window = Window.GetWindow(this);
            window.AllowDrop = true;
            window.DragOver += OnWindowDragOver;
            ProxyManager.SelectionChanged += ProxyManager_SelectionChanged;
            ProxyManager.Init(true, Master.useTMIB, false);
            Sensors = tisf.Sensors;
            TMIBs = tisf.TMIBs;
            // Vertical scrolling of the hosting ScrollViewer is disabled while this page is shown
            // and set back to Auto in OnPageLeave.
            if (Parent is not null && Parent is ScrollViewer) {
                (Parent as ScrollViewer).VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            }
            LoadApplyGrid.Visibility = isToolWizard ? Visibility.Visible : Visibility.Collapsed;
            ShowMatrix = isToolWizard;
            // Help is visible only when the settings allow wizard help and ShowHelp reports valid
            // help content.
            ShowHelp.Visibility = (Master.settings.ShowWizardHelp && ShowHelp.ValidHelp) ? Visibility.Visible : Visibility.Collapsed;
            ((Root as Wizard)).ContextHelp += OnContextHelp;
            UpdateBtnState();
            CollectionViewSource.GetDefaultView(icSensors.ItemsSource).Refresh();
        }

        /// <summary>
        /// tisf.TMIBs enumerates key/value pairs, so this finds the pair whose key matches the
        /// proxy's TMIB. If none matches, it yields a default pair with key 0 and a null value. The
        /// list's items are such pairs, which matches the cast in OnSelectedTMIBChanged.
        /// </summary>
        private void ProxyManager_SelectionChanged(object sender, TMIBSettings tmib) {
            var setting = tisf.TMIBs.FirstOrDefault(a => a.Key == tmib.Key);
            lwTMIBs.SelectedItem = setting;
        }

        /// <summary>
        /// Clears the device proxies for a fixed key list, then, if any TMIBs exist, resets proxies
        /// for all current TMIB keys, before letting the base class decide whether leaving is
        /// allowed.
        /// </summary>
        public override bool OnPageLeaving() {
            Master.ClearDeviceProxies(new List<int>() { 48, 49, 50, 51 });
            if (tisf?.TMIBs.Any() is true) {
                Master.ResetDeviceProxies(tisf.TMIBs.Keys.ToList());
            }
            return base.OnPageLeaving();
        }

        /// <summary>
        /// Reverses OnPageEnter: removes drag handling and drag state, and nulls TMIBs and Sensors.
        /// Nulling Sensors unsubscribes from the sensor dictionary through
        /// OnSensorsPropertyChanged. It then restores scrolling, deinitializes the proxy manager
        /// and unhooks context help.
        /// </summary>
        public override void OnPageLeave() {
            var window = Window.GetWindow(this);
            window.AllowDrop = false;
            window.DragOver -= OnWindowDragOver;
            if (DraggedElement != null) {
                DraggedElement = null;
            }
            if (Adorner != null) {
                Adorner = null;
            }
            TMIBs = null;
            Sensors = null;
            if (Parent is not null && Parent is ScrollViewer) {
                (Parent as ScrollViewer).VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            }
            ProxyManager.SelectionChanged -= ProxyManager_SelectionChanged;
            ProxyManager.Deinit();
            base.OnPageLeave();
            ((Root as Wizard)).ContextHelp -= OnContextHelp;
        }

        private void ResetInfo() {
            SetInfo(string.Empty, false);
        }

        private void SetInfo(string text, bool success) {
            SetInfo(new(text, success));
        }

        /// <summary>
        /// The update is posted with BeginInvoke, so completion callbacks from batch runs can call
        /// it. The success flag is inverted into IsError; ResetInfo, which passes false, therefore
        /// yields an empty message with IsError set to true.
        /// </summary>
        private void SetInfo(Tuple<string, bool> info) {
            Dispatcher.BeginInvoke(new Action(() => {
                InfoMessage = info.Item1;
                IsError = !info.Item2;
            }));
        }

        /// <summary>
        /// Example with MinTMIBNumber 1 and MaxTMIBNumber 4: two TMIBs in ArterialManagement mode
        /// show both buttons, and four TMIBs hide Add. Remove is hidden in every other working mode
        /// regardless of the count.
        /// </summary>
        private void UpdateBtnState() {
            RemoveBtn.Visibility = tisf.TMIBs.Count > Master.settings.MinTMIBNumber && tisf.Configuration.workingMode == TISF.TISFConfiguration.WorkingMode.ArterialManagement ? Visibility.Visible : Visibility.Collapsed;
            AddBtn.Visibility = tisf.TMIBs.Count < Master.settings.MaxTMIBNumber ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Any exception thrown while showing help is swallowed, so a help failure cannot break the
        /// wizard.
        /// </summary>
        private void OnContextHelp(object sender, EventArgs e) {
            try {
                ShowHelp.DoShowHelp();
            } catch {
                // keine Exception zulassen
            }
        }

        /// <summary>
        /// The setting stores the inverse of the checkbox: ticking "never show again" turns wizard
        /// help off.
        /// </summary>
        private void OnshNeverShowAgainChanged(object sender, RoutedEventArgs e) {
            Master.settings.ShowWizardHelp = !ShowHelp.NeverShowAgain;
        }

        private void ShowHelp_ActionHook(object sender, EventArgs e) {
            (Root as Wizard).Topmost = false;
        }

        /// <summary>
        /// A missing file produces the formatted not-found message with its file name; any other
        /// exception contributes its own Message. Both are reported at Error level.
        /// </summary>
        private void ShowHelp_ErrorHook(object sender, System.IO.ErrorEventArgs e) {
            var videoMissing = e.GetException() as System.IO.FileNotFoundException;
            var message = videoMissing is not null ? string.Format(Properties.Resources.str_ShowHelp_VideoFileNotFound, videoMissing.FileName) : e.GetException().Message;
            ErrorManager.Instance.HandleError(message, SwitchLevel.Error);
        }

        #endregion
        #region Laden

        /// <summary>
        /// Both buttons clear the info line first and act only when a TMIB is selected. They wrap
        /// it in a one-element array that becomes the batch argument.
        /// </summary>
        private void LoadBtn_Click(object sender, RoutedEventArgs e) {
            ResetInfo();

            var setting = SelectedTMIB;
            if (setting != null) {
                Load(new object[] { setting });
            }
        }

        private void ApplyBtn_Click(object sender, RoutedEventArgs e) {
            ResetInfo();

            var setting = SelectedTMIB;
            if (setting != null) {
                Apply(new object[] { setting });
            }
        }

        /// <summary>
        /// Before the batch starts, relays are adjusted for every active sensor whose sensor data
        /// the control returns; sensors without data are skipped by the null-conditional call. The
        /// batch then runs the two ComHub ID steps and finally the apply step, in that order.
        /// </summary>
        private void Apply(object[] tmibs) {
            foreach (var key in tisf.Sensors.Values) {
                if (key.IsActive) {
                    Master.form.MDXControl.getSensorData(key.Key)?.adjustRelaysToConnection(tisf);
                }
            }
            var Args = new BGWArguments(new BGWDelegate[] {
                TISFBatchHelper.LoadComHubIDFillBGW,
                TISFBatchHelper.LoadComHubIDGetBGW,
                TISFBatchHelper.ApplyTMIBSettingsBGW
            }, new BGWDelegateArguments(tmibs));
            Args.OnWorkCompleted = OWCApplyBGW;
            Args.Owner = Root as Window;
            Args.DlgPosition = getPlaceholder();
            Args.FunctionsInfo = new string[] {
                Properties.Resources.str_QueryTMIB,
                Properties.Resources.IWRelays_bgwApply_0
            };
            Args.FunctionsStartPercentage = new int[] {
                5,  //init
                8,  //queryComHubId
                90  //applyTMIB
            };
            Master.BBGW.Run(Args);
        }

        /// <summary>
        /// Runs the pre-fill and fill steps, then LoadTMIBSettingsGetBGW as the final batch.
        /// OWCLoadBGW reports the result once the work completes.
        /// </summary>
        private void Load(object[] tmibs) {
            var Args = new BGWArguments(new BGWDelegate[] {
                TISFBatchHelper.LoadTMIBSettingsPreFIllBGW,
                TISFBatchHelper.LoadTMIBSettingsFillBGW,
            }, new BGWDelegateArguments(tmibs));
            Args.OnFinalBatch = TISFBatchHelper.LoadTMIBSettingsGetBGW;
            Args.OnWorkCompleted = OWCLoadBGW;
            Args.FunctionsInfo = new string[] {
                Properties.Resources.str_QueryTMIB
            };
            Args.FunctionsStartPercentage = new int[] {
                5,  //init
                20, //readBackMode0
                80
            };
            Args.Owner = Root as Window;
            Args.DlgPosition = getPlaceholder();
            Master.BBGW.Run(Args);
        }


        /// <summary>
        /// Each completion callback turns a button caption and the batch result into a
        /// message/success pair through OnWorkCompleted and passes it to SetInfo.
        /// </summary>
        private void OWCLoadBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context, string Result) {
            SetInfo(OnWorkCompleted(SmartFrame.WPF.Controls.Properties.Resources.btnLoadText, Result));
        }
        private void OWCApplyBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context, string Result) {
            SetInfo(OnWorkCompleted(SmartFrame.WPF.Controls.Properties.Resources.btnApplyText, Result));
        }

        private void OWCResetBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context, string Result) {
            SetInfo(OnWorkCompleted(Properties.Resources.TW_TMIB_ResetTMIB, Result));
        }

        /// <summary>
        /// Example: with ActualWidth 800 and ActualHeight 600, the dialog rectangle starts at (183,
        /// 567) and measures 792 by 83.
        /// </summary>
        private Rect getPlaceholder() {
            return new Rect(new Point(183, this.ActualHeight - 33), new Size(this.ActualWidth - 8, 83));
        }
        #endregion

        /// <summary>
        /// SelectionChanged is a bubbling routed event, so only events raised by lwTMIBs itself are
        /// handled. An empty AddedItems clears SelectedTMIB without updating the buttons.
        /// </summary>
        private void OnSelectedTMIBChanged(object sender, SelectionChangedEventArgs e) {
            if (e.OriginalSource == lwTMIBs) {
                if (e.AddedItems.Count == 0) {
                    SelectedTMIB = null;
                    return;
                }

                KeyValuePair<int, TMIBSettings> setting = (KeyValuePair<int, TMIBSettings>)e.AddedItems[0];
                SelectedTMIB = setting.Value;
                UpdateBtnState();
                e.Handled = true;
            }
        }

        /// <summary>
        /// With nothing selected, -1 is passed to RemoveTMIB.
        /// </summary>
        private void RemoveBtn_Click(object sender, RoutedEventArgs e) {
            ProxyManager.RemoveTMIB(SelectedTMIB?.Key ?? -1);
            UpdateBtnState();
        }

        /// <summary>
        /// Does nothing unless TMIB v3 is enabled. The new TMIB proxy is created at the origin
        /// point, and selecting its list entry runs OnSelectedTMIBChanged, which sets SelectedTMIB.
        /// </summary>
        private void AddBtn_Click(object sender, RoutedEventArgs e) {
            if (!Master.settings.EnableUseTMIBv3) {
                return;
            }
            var prx = ProxyManager.CreateNewTMIB(new Point(), UnitType.TMIB);
            var setting = tisf.TMIBs.FirstOrDefault(a => a.Key == prx.Key);
            lwTMIBs.SelectedItem = setting;
            UpdateBtnState();
        }

        /// <summary>
        /// A sensor is listed when its TMIB key is not valid or the unit it names is a radar.
        /// Example: a sensor on key 3 where unit 3 is a TMIB is hidden, and the same sensor is
        /// shown if unit 3 is a radar. Without TISF settings, only sensors whose key is zero or
        /// below are shown.
        /// </summary>
        private void OnSensorSourceFilter(object sender, FilterEventArgs e) {
            if (!(e.Item is KeyValuePair<int, SensorSettings>)) {
                return;
            }
            var sensorSettings = (KeyValuePair<int, SensorSettings>)e.Item;
            if (tisf is null) {
                e.Accepted = sensorSettings.Value.TMIB <= 0;
                return;
            }
            e.Accepted = !tisf.validTMIBKey(sensorSettings.Value.TMIB);
            if (!e.Accepted) { // gültig -> prüfe Radar
                e.Accepted |= tisf.TMIBs[sensorSettings.Value.TMIB].UnitType == UnitType.Radar;
            }
        }

        /// <summary>
        /// Any existing link is removed from both the proxy control and the master before a new one
        /// is made, so a sensor moves between units instead of being linked twice. With Connect
        /// false, the handler only disconnects.
        /// </summary>
        private void OnConnectionChanged(object source, SmartFrame.Modules.View.TMEMConfigurator.InstallationWizard.ConnectionChangedEventArgs args) {
            if (args.Sensor.TMIB != -1) {
                ProxyManager.TMIBSelectCtrl.removeConnection(args.Sensor.TMIB, args.Sensor.Key);
                Master.disconnectTMIBFromSensor(args.Sensor.TMIB, args.Sensor.Key);
            }
            if (args.Connect) {
                Master.connectTMIBWithSensor(args.TMIB.Key, args.Sensor.Key);
                ProxyManager.TMIBSelectCtrl.addConnection(args.TMIB.Key, args.Sensor.Key);
            }
        }

        /// <summary>
        /// Moxa units are hidden. Items of any other type keep the default acceptance.
        /// </summary>
        private void OnTMIBSourceFilter(object sender, FilterEventArgs e) {
            if (e.Item is KeyValuePair<int, TMIBSettings>) {
                KeyValuePair<int, TMIBSettings> tmibSettings = (KeyValuePair<int, TMIBSettings>)e.Item;
                e.Accepted = !tmibSettings.Value.IsMoxa;
            }
        }
        #region DragDrop SepSensors
        /// <summary>
        /// Both are cleared in OnPageLeave. OnWindowDragOver moves the adorner only when both are
        /// set.
        /// </summary>
        public DragDropAdorner Adorner { get; set; }
        public UIElement DraggedElement { get; set; }

        /// <summary>
        /// Effects is always None here, so a drop anywhere outside the separate-sensors area is
        /// refused. For a sensor or TMIB payload the adorner is updated with an empty string; for
        /// any other payload it gets the position only.
        /// </summary>
        private void OnWindowDragOver(object sender, DragEventArgs e) {
            if (Adorner != null && DraggedElement != null) {
                var sensor = e.Data.GetData(typeof(SensorSettings)) as SensorSettings;
                bool known = false;
                if (sensor is not null) {
                    known = true;
                } else {
                    var tmib = e.Data.GetData(typeof(TMIBSettings)) as TMIBSettings;
                    if(tmib is not null) {
                        known = true;
                    }
                }
                if (known) {
                    Adorner.Update(e.GetPosition(DraggedElement), string.Empty);
                } else {
                    Adorner.Update(e.GetPosition(DraggedElement));
                }
            }
            e.Handled = true;
            e.Effects = DragDropEffects.None;
        }

        /// <summary>
        /// Only a SensorSettings payload is accepted, with a Move effect; every other payload keeps
        /// None.
        /// </summary>
        private void OnSeparateSensorsDragOver(object sender, DragEventArgs e) {
            var sensor = e.Data.GetData(typeof(SensorSettings)) as SensorSettings;
            e.Effects = DragDropEffects.None;
            e.Handled = true;
            if (sensor is null) {
                return;
            }
            if (DraggedElement != null) {
                Adorner?.Update(e.GetPosition(DraggedElement));
            }
            e.Effects = DragDropEffects.Move;
        }
        /// <summary>
        /// Dropping a linked sensor here unlinks it from its TMIB in both the proxy control and the
        /// master. A sensor already on -1 leaves the event unhandled.
        /// </summary>
        private void OnSeparateSensorsDrop(object sender, DragEventArgs e) {
            var sensor = e.Data.GetData(typeof(SensorSettings)) as SensorSettings;
            if (sensor.TMIB != -1) {
                ProxyManager.TMIBSelectCtrl.removeConnection(sensor.TMIB, sensor.Key);
                Master.disconnectTMIBFromSensor(sensor.TMIB, sensor.Key);
                e.Handled = true;
            }
        }
        #endregion
    }

    /// <summary>
    /// Runs the page as the tool wizard, so the load/apply grid and matrix are shown. Buddy maps
    /// installation mode to IWTMIB_Installation and returns null for any other mode. Status
    /// excludes the page while the wizard is in installation mode and otherwise applies the base
    /// rules.
    /// </summary>
    public class IWTMIB_Maintenance : IWTMIB {
        protected override bool isToolWizard => true;

        public override Type Buddy(IWizardConfigMode configMode) {
            if (configMode is InstallationMode) {
                return typeof(IWTMIB_Installation);
            }            
            return null;
        }

        public IWTMIB_Maintenance(View_TMEMConfigurator Master) : base(Master) {
        }


        public override NavigationStatus Status {
            get {
                if ((Root as Wizard).ConfigMode is InstallationMode) {
                    return NavigationStatus.Excluded;
                }
                return base.Status;
            }
        }
    }

}
