/*
 * Drives a wizard page where the user attaches triggers to zones covered by one chosen sensor and
 * edits their settings, both through WPF lists and through picking proxies in the 3D control.
 * Choosing a sensor rebuilds the zone rows. Choosing rows loads either a stored trigger or the
 * shared unsaved template newTrigger into one of three IWTriggerPointSettings editors, and the row
 * count and checked state decide which editor is visible. The proxies are built once in the
 * constructor, attached in OnPageEnter and detached in OnPageLeave, so those two calls must stay
 * paired. Edits are committed through CommitChange to the wizard context, while Load and Apply run
 * step chains on Master.BBGW whose completion handlers turn the editor checks back on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SmartFrame.Basic;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// Interaktionslogik für IWTriggers.xaml
    /// </summary>
    public partial class IWTriggers : SmartFrame.WPF.Controls.WizardPage
    {
        /// <summary>
        /// Picks sensors in the 3D view. SelectedSensorKey reads its Selected value, so it must be
        /// kept in step with the combo box, which OnSensorSelectionChanged does by writing the key
        /// back into it.
        /// </summary>
        protected ControlProxies.SensorSelectProxy SensorSelectCtrl = null;
        /// <summary>
        /// Holds only the zones inside the selected sensor's beam, refilled by UpdateForSensor; its
        /// Selected value is what SelectedZoneKey and SelectedZone read.
        /// </summary>
        protected ControlProxies.ZoneSelectProxy ZoneSelectCtrl = null;
        /// <summary>
        /// Holds every zone outside the current beam, so a click on such a zone can still open the
        /// context dialog even though the zone has no row in the list.
        /// </summary>
        protected ControlProxies.ZoneSelectProxy ZoneSelectContextDialogCtrl = null;
        /// <summary>
        /// Draws the secondary rows of a multi-selection; ZoneRangeCtrl_Execute applies each drag
        /// to every zone it holds as well as to the dragged zone, and setSelectionVisibility keeps
        /// it equal to the selected rows minus the primary one.
        /// </summary>
        protected ControlProxies.AuxZonesProxy AuxZonesCtrl = null;
        /// <summary>
        /// Reports zone drags, width changes, removal and Refresh from the 3D view; while the page
        /// is shown it is the selected handler of the control.
        /// </summary>
        protected ControlProxies.ZoneParameterProxy ZoneRangeCtrl = null;
        /// <summary>
        /// Rectangle selection in the 3D view, limited to typesToSelect and set to immediate mode
        /// in the constructor; its SelectAux action adds zones to the selection, other actions
        /// remove them.
        /// </summary>
        internal ControlProxies.RectSelectProxy GroupSelectCtrl;

        /// <summary>
        /// The control's selected handler before OnPageEnter replaced it with ZoneRangeCtrl;
        /// OnPageLeave puts it back and clears this field.
        /// </summary>
        private Generic.ControlProxies.ControlProxy oldSelected = null;

        /// <summary>
        /// Owning view; the constructor reads the 3D control from it, and trigger storage, coverage
        /// checks and batch runs all go through it.
        /// </summary>
        internal View_TMEMConfigurator Master;
        /// <summary>
        /// Set from Master.form.MDXControl in the constructor and nulled in Dispose; tisf reads the
        /// settings through it, so nearly every member needs it set.
        /// </summary>
        internal MDXTMEMControl TMEMControl;

        /// <summary>
        /// Non-null only while the context dialog is open. Description, StatusField and
        /// updateAddBtn copy their text and Add button state into it when it exists.
        /// </summary>
        protected Context.MZoneContextDialog ZoneContextDialog = null;

        /// <summary>
        /// Unsaved template for a new trigger. fillExisting resets it and gives it the next free
        /// key, so selectedItemKey equal to newTrigger.Key means no stored trigger is selected;
        /// AddTrigger stores it and AddSelection reuses it once per extra zone.
        /// </summary>
        private TISF.TriggerSettings newTrigger = new TISF.TriggerSettings();

        /// <summary>
        /// Twin of the single-zone editor that lives inside the context dialog; Select loads it
        /// with the same trigger as tpsTrigger, and activeTPSContext hands it out only while
        /// tpsTrigger is the visible editor.
        /// </summary>
        private IWTriggerPointSettings tpsTriggerContext = null;
        /// <summary>
        /// Editor shown when exactly one row is selected; Select attaches
        /// OnCombinedTriggerSettingsChanged to its TriggerSettings so edits can fan out to other
        /// checked zones.
        /// </summary>
        private IWTriggerPointSettings tpsTrigger = null;
        /// <summary>
        /// Editor shown for several rows with at least one checked zone; it works on a copy of the
        /// common settings, and its relay mapping is disabled in InitPage.
        /// </summary>
        private IWTriggerPointSettings tpsCombined = null;
        /// <summary>
        /// Editor shown for several rows with no checked zone; it edits the current trigger's or
        /// template's TriggerPointSettings directly and validates relay capacity in
        /// SafeOnCombinedMeasureZoneSettingsChanged.
        /// </summary>
        private IWTriggerPointSettings tpsCombinedZones = null;

        /// <summary>
        /// Per-zone values kept across calls and passed by reference into tisf.UpdateETAforUS, so
        /// results from earlier updates stay available to later ones for both the zone and the
        /// sensor overload.
        /// </summary>
        private Dictionary<int, Dictionary<TMEMConfigurator.TISF.ZoneSettings, double>> USETA = new Dictionary<int, Dictionary<TMEMConfigurator.TISF.ZoneSettings, double>>();

        /// <summary>
        /// Key of the trigger the editors show, or newTrigger.Key for the template; fillExisting
        /// sets it to -1 before Select assigns the final value.
        /// </summary>
        protected int selectedItemKey = -1;
        /// <summary>
        /// Sensors whose beam covers at least one zone, ordered by key so that its indices match
        /// the combo box rows; InitSensorSelection replaces it with a new list.
        /// </summary>
        protected List<TMEMConfigurator.TISF.SensorSettings> SensorList = new List<TMEMConfigurator.TISF.SensorSettings>();
        /// <summary>
        /// One row per zone in the selected sensor's beam; UpdateForSensor rebuilds it, and Dispose
        /// clears it and sets it to null.
        /// </summary>
        protected ObservableList<ZoneItemSource> SensorZoneList = new ObservableList<ZoneItemSource>();
        /// <summary>
        /// Last drag reported by ZoneRangeCtrl; a Refresh action reads it to commit that drag as
        /// one undo step, and it is replaced at the end of each handled event.
        /// </summary>
        private ControlProxies.ZoneParameterProxy.Data lastActionData;
        /// <summary>
        /// Set for the duration of AddSelection so a relay mapping change raised while adding does
        /// not start a second add.
        /// </summary>
        private bool isInAddSelection = false;

        /// <summary>
        /// False on this page; a derived page returning true shows the relay pulse expander, lets
        /// Next jump to the confirmation page and updates the Apply button emphasis.
        /// </summary>
        protected virtual bool isToolWizard { get { return false; } }
        /// <summary>
        /// Types the rectangle selection accepts; here only TriggerSettings, and a new list is
        /// built on each read.
        /// </summary>
        protected virtual List<Type> typesToSelect
          {
              get
              {
                  // Only TriggerSettings objects are accepted here; GroupSelectCtrl_Execute then
                  // works only with the ZoneSettings items among those it receives.
                  return new List<Type> { typeof(SmartFrame.Modules.View.TMEMConfigurator.TISF.TriggerSettings) };
              }
          }

        /// <summary>
        /// True only when KeyText equals the trigger page key text set in InitPage; a page that
        /// sets another KeyText gets the statistics help video.
        /// </summary>
        private bool isTriggerPage { get { return SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_IWTriggers_KeyText.Equals(KeyText); } }
        internal bool forTriggers { get { return !(this is IWStatistics); } }

        /// <summary>
        /// Null when either the control or its settings are missing; most members read it without a
        /// check, so they rely on both being set.
        /// </summary>
        protected TISF.TISFSettings tisf { get { return TMEMControl?.Settings?.TISF; } }
        internal int SelectedSensorKey
        {
            // Reads the 3D picker, not the combo box.
            get { return SensorSelectCtrl.Selected; }
        }
        internal TISF.SensorSettings SelectedSensor
        {
            get
            {
                // Returns null for an invalid key, for example before any sensor has been picked.
                if (!tisf.validSensorKey(SelectedSensorKey))
                {
                    return null;
                }
                return tisf.Sensors[SelectedSensorKey];
            }
        }
        protected int SelectedZoneKey
        {
            // Reads the zone picker, which OnZoneSelectionChanged updates from the primary row.
            get { return ZoneSelectCtrl.Selected; }
        }
        internal TISF.ZoneSettings SelectedZone
        {
            get
            {
                // Returns null when the picker holds no valid zone key, for example when the list
                // is empty.
                if (!tisf.validZoneKey(SelectedZoneKey))
                {
                    return null;
                }
                return tisf.Zones[SelectedZoneKey];
            }
        }
        /// <summary>
        /// Only one of the three editors is normally visible (see setupSelectedSettings), so the
        /// order here matters only while visibilities are being switched; null means no editor is
        /// visible, and callers must allow for that.
        /// </summary>
        private IWTriggerPointSettings activeTPS
        {
            // Checks the single editor first, then the mixed one, then the zone one.
            get
            {
                if (tpsTrigger != null && tpsTrigger.Visibility == Visibility.Visible)
                {
                    return tpsTrigger;
                }
                if (tpsCombined != null && tpsCombined.Visibility == Visibility.Visible)
                {
                    return tpsCombined;
                }
                if (tpsCombinedZones != null && tpsCombinedZones.Visibility == Visibility.Visible)
                {
                    return tpsCombinedZones;
                }
                return null;
            }
        }
        /// <summary>
        /// The context-dialog editor mirrors only the single-zone editor; while a combined editor
        /// is active, it returns null so that relay and enable updates skip the dialog.
        /// </summary>
        private IWTriggerPointSettings activeTPSContext
        {
            // Compares with activeTPS, so a null activeTPS also gives null here unless tpsTrigger
            // is null too.
            get
            {
                if (tpsTrigger != activeTPS)
                {
                    return null;
                }
                return tpsTriggerContext;
            }
        }
        /// <summary>
        /// Selected items that are checked. Selected items that are not checked are counted by
        /// NumberNotAttachedZones as the difference, e.g. 5 selected with 2 checked gives 2 here
        /// and 3 there.
        /// </summary>
        protected IEnumerable<ZoneItemSource> SelectedItemZones
        {
            // Recomputed on every read from the list's current selection, so callers always see
            // the live state.
            get { return SensorZones.SelectedItems.OfType<ZoneItemSource>().Where(a => a.IsChecked); }
        }
        protected int NumberSelectedItems
        {
            // Enumerates SelectedItemZones again on each read; for example three selected rows
            // with one checked give 1.
            get { return SelectedItemZones.Count(); }
        }
        protected int NumberNotAttachedZones
        {
            // Example: four selected rows with one checked give 4 - 1 = 3 zones without a trigger
            // for this sensor.
            get { return SensorZones.SelectedItems.Count - NumberSelectedItems; }
        }
        /// <summary>
        /// Copy of the control's beam visibility taken in OnPageEnter, because
        /// OnSensorSelectionChanged shows only one beam; OnPageLeave assigns it back.
        /// </summary>
        private List<bool> orgSensorVisibility = new List<bool>();
        /// <summary>
        /// Cleared while editors are reloaded, while ETA updates rewrite apps and during a batch
        /// load, so that change handlers neither copy values to other triggers nor commit them.
        /// </summary>
        private bool isCombinedTriggerSettingsHandlerEnabled = true;
        /// <summary>
        /// Write-only text for the info box; a null or whitespace value is shown as empty text with
        /// no tool tip.
        /// </summary>
        protected string Description
        {
            set
            {
                ItemInfo.Text = string.IsNullOrWhiteSpace(value) ? string.Empty : value;
                // The tool tip is taken from the stored text so that long text can be read when
                // the box clips it.
                ItemInfo.ToolTip = string.IsNullOrWhiteSpace(ItemInfo.Text) ? null : ItemInfo.Text;

                // The open dialog mirrors the page's info box text and tool tip.
                if(ZoneContextDialog != null)
                {
                    ZoneContextDialog.ItemInfo.Text = ItemInfo.Text;
                    ZoneContextDialog.ItemInfo.ToolTip = ItemInfo.ToolTip;
                }
            }
        }

        /// <summary>
        /// Item1 is the visible status text and Item2 its tool tip; a pair of nulls clears both, as
        /// UpdateStatusInfo does when nothing is wrong.
        /// </summary>
        protected Tuple<string, string> StatusField
        {
            set
            {
                // The tool tip is set before the text; both fall back to null or empty for blank
                // input.
                StatusInfo.ToolTip = string.IsNullOrWhiteSpace(value.Item2) ? null : value.Item2;
                StatusInfo.Text = string.IsNullOrWhiteSpace(value.Item1) ? string.Empty : value.Item1;

                // The open dialog mirrors the page's status line.
                if(ZoneContextDialog != null)
                {
                    ZoneContextDialog.StatusInfo.ToolTip = StatusInfo.ToolTip;
                    ZoneContextDialog.StatusInfo.Text = StatusInfo.Text;
                }

            }
        }

        /// <summary>
        /// Order matters: Master and TMEMControl must be set before InitPage, because InitPage
        /// passes TMEMControl to each IWTriggerPointSettings, and InitializeComponent must run
        /// first so the named elements used there exist.
        /// </summary>
        public IWTriggers(View_TMEMConfigurator Master)
        {
            this.Master = Master;
            TMEMControl = Master.form.MDXControl;
            InitializeComponent();
            InitPage();
            // The help video depends on whether this is the trigger page or a derived statistics
            // page, decided from the KeyText InitPage set.
            ShowHelp.FileName = isTriggerPage ? SmartFrame.Modules.View.TMEMConfigurator.Helper.EMCONSTS.VIDEOFILENAME_TRIGGERS : SmartFrame.Modules.View.TMEMConfigurator.Helper.EMCONSTS.VIDEOFILENAME_STATISTICS;
            ShowHelp.ActionHook += ShowHelp_ActionHook;
            ShowHelp.ErrorHook += ShowHelp_ErrorHook;
            // The proxies are created here but are only attached to the 3D control in OnPageEnter
            // and detached again in OnPageLeave, so they can be reused across page visits.
            SensorSelectCtrl = new ControlProxies.SensorSelectProxy(TMEMControl) { SelectOnly = true, AutoUpdate = false };
            // Sensor picks in 3D go to SensorSelectCtrl_Execute, which moves the combo box
            // selection.
            SensorSelectCtrl.Execute += SensorSelectCtrl_Execute;
            SensorSelectCtrl.Visible = true;
            SensorSelectCtrl.Active = true;
            // Main zone picker: the selected zone is drawn red and other covered zones orange.
            ZoneSelectCtrl = new ControlProxies.ZoneSelectProxy(TMEMControl) { SelectedState = Generic.ControlProxies.ControlPoint.States.Red, NormalState = Generic.ControlProxies.ControlPoint.States.Orange };
            // Picks on covered zones go to ZoneSelectCtrl_Execute.
            ZoneSelectCtrl.Execute += ZoneSelectCtrl_Execute;
            ZoneSelectCtrl.Visible = true;
            ZoneSelectCtrl.Active = true;
            // Picker for zones the current sensor does not cover (filled in UpdateForSensor). Both
            // its states are red, and it only reacts to the context-dialog action.
            ZoneSelectContextDialogCtrl = new ControlProxies.ZoneSelectProxy(TMEMControl) { SelectedState = Generic.ControlProxies.ControlPoint.States.Red, NormalState = Generic.ControlProxies.ControlPoint.States.Red };
            // Picks on uncovered zones go to a handler that only passes on the context dialog
            // action.
            ZoneSelectContextDialogCtrl.Execute += ZoneSelectContextDialogCtrl_Execute;
            ZoneSelectContextDialogCtrl.Visible = true;
            ZoneSelectContextDialogCtrl.Active = true;
            // Secondary zones of a multi-selection are drawn light blue; this proxy has no Execute
            // handler.
            AuxZonesCtrl = new ControlProxies.AuxZonesProxy(TMEMControl) { NormalState = Generic.ControlProxies.ControlPoint.States.LightBlue };
            AuxZonesCtrl.Visible = true;
            ZoneRangeCtrl = new ControlProxies.ZoneParameterProxy(TMEMControl);
            // Drags and Refresh from the 3D view go to ZoneRangeCtrl_Execute.
            ZoneRangeCtrl.Execute += ZoneRangeCtrl_Execute;
            ZoneRangeCtrl.Visible = true;
            ZoneRangeCtrl.Active = true;
            GroupSelectCtrl = new ControlProxies.RectSelectProxy(TMEMControl);
            // Rectangle selections go to GroupSelectCtrl_Execute.
            GroupSelectCtrl.Execute += GroupSelectCtrl_Execute;
            GroupSelectCtrl.TypesToSelect = typesToSelect;
            GroupSelectCtrl.ImmediateMode = true;
            // Both lists stay empty until OnPageEnter fills them through InitSensorSelection and
            // the selection handlers.
            this.SensorSelector.ItemsSource = null;
            SensorZones.ItemsSource = null;
            // The relay pulse control commits through the two-argument CommitChange, which uses
            // the trigger in selectedItemKey.
            RPC.CommitChange = CommitChange;
        }

        /// <summary>
        /// Virtual so that derived pages (for example IWStatistics) can set their own texts and
        /// editors. Four editors are built: one shown inside the context dialog, one for a single
        /// zone, one for a mixed multi-selection and one for a multi-selection without checked
        /// zones.
        /// </summary>
        protected virtual void InitPage()
        {
            // KeyText is set first; isTriggerPage compares against it when the constructor picks
            // the help video.
            KeyText = SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_IWTriggers_KeyText;
            Title = SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_IWTriggers_Title;
            Subtitle = SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_IWTriggers_Subtitle;
            // Sensor statistics parameters are not used on the trigger page.
            StatisticsSensorParameter.Visibility = Visibility.Collapsed;
            // The relay pulse expander appears only in the tool wizard.
            expRPC.Visibility = isToolWizard ? Visibility.Visible : Visibility.Collapsed;
            // The context editor gets undo and relay mapping handlers but is not added to the
            // page; InitContextDialogPropertyHandler places it inside the dialog.
            tpsTriggerContext = new IWTriggerPointSettings(TMEMControl, isToolWizard);
            tpsTriggerContext.UndoRedo += OnTPS_UndoRedo;
            tpsTriggerContext.rmRelay.MappingChanged += rmRelay_MappingChanged;
            // All editors write into the page's ItemInfo box.
            tpsTriggerContext.ItemInfo = ItemInfo;
            tpsTrigger = new IWTriggerPointSettings(TMEMControl, isToolWizard);
            tpsTrigger.UndoRedo += OnTPS_UndoRedo;
            tpsTrigger.rmRelay.MappingChanged += rmRelay_MappingChanged;
            tpsTrigger.ItemInfo = ItemInfo;
            // The single editor is the only one visible at first; setupSelectedSettings switches
            // visibility later.
            spCustomContent.Children.Add(tpsTrigger);
            tpsCombined = new IWTriggerPointSettings(TMEMControl, isToolWizard);
            tpsCombined.Visibility = Visibility.Collapsed;
            // The mixed-selection editor cannot change relay mapping, because each selected zone
            // keeps its own relay.
            tpsCombined.rmRelay.IsEnabled = false;
            // Range slider checks stay off on the mixed editor.
            tpsCombined.IsRangeSliderCheckEnabled = false;
            tpsCombined.UndoRedo += OnTPS_UndoRedo;
            tpsCombined.ItemInfo = ItemInfo;
            spCustomContent.Children.Add(tpsCombined);
            // No UndoRedo handler is attached here, so edits in this editor do not reach
            // OnTPS_UndoRedo; relay mapping changes are still handled.
            tpsCombinedZones = new IWTriggerPointSettings(TMEMControl, isToolWizard);
            tpsCombinedZones.Visibility = Visibility.Collapsed;
            tpsCombinedZones.rmRelay.MappingChanged += rmRelay_MappingChanged;
            // Range slider checks stay off on this editor too.
            tpsCombinedZones.IsRangeSliderCheckEnabled = false;
            tpsCombinedZones.ItemInfo = ItemInfo;
            spCustomContent.Children.Add(tpsCombinedZones);
            // The tool tips name outputs as the item that Add creates and Remove deletes.
            AddBtn.ToolTip = string.Format(SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.IWTriggers_TT_Create, SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_Output);
            RemoveBtn.ToolTip = string.Format(SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.IWTriggers_TT_Delete, SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_Output);
        }

        /// <summary>
        /// Detaches list handlers and data sources first, so that clearing them does not fire
        /// selection logic on a page that is being torn down.
        /// </summary>
        protected void disposeInternalDependencies()
        {
            // The selection handler goes first, so clearing the item sources below cannot start
            // zone selection work.
            SensorZones.SelectionChanged -= OnZoneSelectionChanged;
            ClearMeasLineSelection.Click -= OnbtnResetSelectionClicked;
            // Dropped here; OnPageLeave is what puts the old handler back into the control.
            oldSelected = null;
            SensorZones.ItemsSource = null;
            SensorSelector.ItemsSource = null;
            // Closes the dialog and takes the context editor out of it.
            CloseContextDialog();
        }

        /// <summary>
        /// Every Execute handler is unhooked before the proxy is disposed, and fields are nulled
        /// afterwards so that a second Dispose skips the released parts.
        /// </summary>
        public override void Dispose()
        {
            // List handlers and the dialog are released before the proxies they feed.
            disposeInternalDependencies();

            if (ZoneSelectCtrl != null)
            {
                ZoneSelectCtrl.Execute -= ZoneSelectCtrl_Execute;
                ZoneSelectCtrl.Dispose();
            }
            ZoneSelectCtrl = null;

            if (ZoneSelectContextDialogCtrl != null)
            {
                ZoneSelectContextDialogCtrl.Execute -= ZoneSelectContextDialogCtrl_Execute;
                ZoneSelectContextDialogCtrl.Dispose();
            }
            ZoneSelectContextDialogCtrl = null;

            // This proxy has no Execute handler, so it is disposed directly.
            AuxZonesCtrl?.Dispose();
            AuxZonesCtrl = null;

            if (SensorSelectCtrl != null)
            {
                SensorSelectCtrl.Execute -= SensorSelectCtrl_Execute;
                SensorSelectCtrl.Dispose();
            }
            SensorSelectCtrl = null;

            if (ZoneRangeCtrl != null)
            {
                ZoneRangeCtrl.Execute -= ZoneRangeCtrl_Execute;
                ZoneRangeCtrl.Dispose();
            }
            ZoneRangeCtrl = null;

            if (GroupSelectCtrl != null)
            {
                GroupSelectCtrl.Execute -= GroupSelectCtrl_Execute;
                GroupSelectCtrl.Dispose();
            }
            GroupSelectCtrl = null;


            // The rows each hold a reference to this page, so the list is emptied before the field
            // is dropped.
            SensorZoneList?.Clear();
            SensorZoneList = null;

            // The template is disposed last among the data objects, after the rows that could
            // still point at it.
            newTrigger?.Dispose();
            newTrigger = null;

            // The PropertyChanged handler was attached to the current TriggerSettings in Select
            // and must be removed from that object, because the settings object outlives this
            // page.
            if (tpsTrigger != null && !tpsTrigger.IsDisposed)
            {
                // The handler is attached only when TriggerSettings was set, so the null check
                // matches that.
                if (tpsTrigger.TriggerSettings != null)
                {
                    tpsTrigger.TriggerSettings.PropertyChanged -= OnCombinedTriggerSettingsChanged;
                }
                tpsTrigger.UndoRedo -= OnTPS_UndoRedo;
                tpsTrigger.Dispose();
            }
            tpsTrigger = null;

            if (tpsTriggerContext != null && !tpsTriggerContext.IsDisposed)
            {
                tpsTriggerContext.UndoRedo -= OnTPS_UndoRedo;
                tpsTriggerContext.Dispose();
            }
            tpsTriggerContext = null;

            if (tpsCombined != null && !tpsCombined.IsDisposed)
            {
                tpsCombined.UndoRedo -= OnTPS_UndoRedo;
                tpsCombined.Dispose();
            }
            tpsCombined = null;

            // Only disposal is needed here, since InitPage attached no UndoRedo handler to this
            // editor.
            if (tpsCombinedZones != null && !tpsCombinedZones.IsDisposed)
            {
                tpsCombinedZones.Dispose();
            }
            tpsCombinedZones = null;

            // Nulled after every member that uses them has been released, and before base.Dispose.
            TMEMControl = null;
            Master = null;
            base.Dispose();
        }

        /// <summary>
        /// The page is dropped from navigation when the configuration does not support triggers or
        /// statistics for this page, or when there is no sensor, no zone, or no sensor whose beam
        /// covers a zone.
        /// </summary>
        public override SmartFrame.WPF.Controls.NavigationStatus Status
        {
            get
            {
                // forTriggers is false only for IWStatistics, so that page checks
                // supportStatistics instead.
                if ((forTriggers && !tisf.Configuration.supportTrigger) || (!forTriggers && !tisf.Configuration.supportStatistics) ||
                    tisf.Sensors.Count == 0 || tisf.Zones.Count == 0 || getValidSensors().Count == 0)
                {
                    // VisitedDropped takes the page out of navigation; in every other case the
                    // stored base status is returned.
                    return SmartFrame.WPF.Controls.NavigationStatus.VisitedDropped;
                }
                return base.Status;
            }
            set
            {
                // The setter stores the value even when the getter would report the page as
                // dropped.
                base.Status = value;
            }
        }

        public override object getMouseInfo(System.Drawing.Point at)
        {
            // Mouse info comes from the 3D control for the given point.
            return TMEMControl.getMouseInfo(at);
        }

        public override bool hasMouseInfo
        {
            get
            {
                // True so the wizard asks this page for mouse info.
                return true;
            }
        }

        /// <summary>
        /// Setup order: beam visibility is saved so that OnPageLeave can restore it; invalid
        /// assignments are removed before the sensor list is built, so deleted triggers never
        /// appear; the proxies are registered with the 3D control afterwards.
        /// </summary>
        public override void OnPageEnter()
        {
            // The base class is entered first, before any page state is built.
            base.OnPageEnter();
            // A new list is made, so beam changes made on the page do not alter the saved copy.
            orgSensorVisibility = new List<bool>(TMEMControl.Settings.SensorBeamVisible);
            // Help is shown only when the user has not turned it off and the help file is valid.
            ShowHelp.Visibility = Master.settings.ShowWizardHelp && ShowHelp.ValidHelp ? Visibility.Visible : Visibility.Collapsed;
            (Root as SmartFrame.WPF.Controls.Wizard).ContextHelp += IWTrigger_ContextHelp;
            (Root as SmartFrame.WPF.Controls.Wizard).UndoRedo += IWTriggers_UndoRedo;
            // Both the 3D control and the global unit settings feed PropertyChangedHandler;
            // OnPageLeave removes both handlers.
            Master.form.MDXControl.PropertyChanged += PropertyChangedHandler;
            SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.GlobalUnitSettings.PropertyChanged += PropertyChangedHandler;
            // Vertical scrolling of the hosting viewer is turned off while the page is shown and
            // set back to Auto on leave.
            if (Parent != null && Parent is System.Windows.Controls.ScrollViewer)
            {
                (Parent as System.Windows.Controls.ScrollViewer).VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Disabled;
            }
            // Deletes triggers and statistics whose zone is not visible to their sensor, before
            // any of them are listed.
            CheckRemoveInvalidZoneAssignment();
            // Fills the sensor combo and picker; selecting index 0 there builds the zone rows.
            InitSensorSelection();
            // Rebuilds the new-trigger template and selects it, or the trigger remembered from the
            // last visit.
            fillExisting(selectedItemKey);
            // Loads the editors for the zone the picker holds after the rows were built.
            SelectZone(SelectedZoneKey);
            UpdateTWButtonsState();

            // Each proxy is initialised against the control before it is added to its handler
            // list; OnPageLeave does the reverse for the same pairs.
            ZoneSelectContextDialogCtrl.initDX3D(TMEMControl);
            Master.form.MDXControl.HMIControls.Add(ZoneSelectContextDialogCtrl);
            ZoneSelectCtrl.initDX3D(TMEMControl);
            Master.form.MDXControl.HMIControls.Add(ZoneSelectCtrl);
            SensorSelectCtrl.initDX3D(TMEMControl);
            Master.form.MDXControl.HMIControls.Add(SensorSelectCtrl);
            AuxZonesCtrl.initDX3D(TMEMControl);
            TMEMControl.HMIControls.Add(AuxZonesCtrl);
            ZoneRangeCtrl.initDX3D(TMEMControl);
            Master.form.MDXControl.HMIControls.Add(ZoneRangeCtrl);
            // Zone and measure zone objects are put on the suppression list while the page is
            // shown, so the control's default context menu is not used for them.
            TMEMControl.objectTypesToSuppressDefaultContext.Add(typeof(SmartFrame.Modules.View.TMEMConfigurator.TISF.ZoneSettings));
            TMEMControl.objectTypesToSuppressDefaultContext.Add(typeof(SmartFrame.Modules.View.TMEMConfigurator.TISF.MeasureZoneSettings));
            GroupSelectCtrl.initDX3D(TMEMControl);
            TMEMControl.HMIControls.Add(GroupSelectCtrl);
            // ZoneRangeCtrl becomes the active 3D handler while the page is shown. The previous
            // handler is stored and put back in OnPageLeave.
            oldSelected = Master.form.MDXControl.HMIControls.Selected;
            // ZoneRangeCtrl receives the 3D input from here on.
            Master.form.MDXControl.HMIControls.Selected = ZoneRangeCtrl;
            ZoneRangeCtrl.Show(true);
            if (Root != null && Root is UIElement)
            { // hook up keyboard events, since keyboard are focussed on root after changing property grid
                (Root as UIElement).KeyDown += OnRootKeyDown;
                (Root as UIElement).KeyUp += OnRootKeyUp;
            }
            // An Ignore command labelled with the page type marks the page entry without
            // committing a change.
            Root.RaiseUndoRedoEvent(SmartFrame.Basic.UndoRedoEventArgs.UndoRedoCommands.Ignore, 
                string.Format("{0} OnPageEnter",(this is IWStatistics) ? "IWStatistics" : "IWTriggers"));
            // Without a zone argument this refreshes the values for every zone.
            UpdateETAforUS();
        }

        /// <summary>
        /// Colours a list row like its zone in the 3D view; rows that do not hold
        /// MeasureZoneSettings keep the default colour.
        /// </summary>
        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            // Only list rows are coloured; other senders are ignored.
            if (!(sender is System.Windows.Controls.ListViewItem))
            {
                return;
            }
            System.Windows.Controls.ListViewItem item = sender as System.Windows.Controls.ListViewItem;
            if ((item.Content as TISF.MeasureZoneSettings) == null)
            {
                return;
            }
            // The GDI colour's alpha is dropped; FromRgb builds an opaque brush from the red,
            // green and blue parts.
            System.Drawing.Color GDIcolor = (item.Content as TISF.MeasureZoneSettings).getColor(TMEMControl.Settings);
            item.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(GDIcolor.R, GDIcolor.G, GDIcolor.B));
        }

        /// <summary>
        /// Any of these undo commands may change trigger assignments, so the zone rows are
        /// refreshed to redraw their checked state.
        /// </summary>
        private void IWTriggers_UndoRedo(object sender, SmartFrame.Basic.UndoRedoEventArgs args)
        {
            // Rows show checked state from the triggers, so any of these commands can change what
            // they should display.
            switch (args.Command)
            {
                case SmartFrame.Basic.UndoRedoEventArgs.UndoRedoCommands.No:
                case SmartFrame.Basic.UndoRedoEventArgs.UndoRedoCommands.UNDO:
                case SmartFrame.Basic.UndoRedoEventArgs.UndoRedoCommands.REDO:
                case SmartFrame.Basic.UndoRedoEventArgs.UndoRedoCommands.Remove:
                case SmartFrame.Basic.UndoRedoEventArgs.UndoRedoCommands.Ignore:
                case SmartFrame.Basic.UndoRedoEventArgs.UndoRedoCommands.COMMIT:
                    SensorZones?.Items.Refresh();
                    break;
                // Other commands leave the rows unchanged.
                default:
                    break;
            }
        }

        /// <summary>
        /// Undoes OnPageEnter step by step: proxies are detached, suppressed context types are
        /// removed, the prior 3D handler and the scroll mode are restored, and the sensor beam
        /// visibility saved on entry is put back.
        /// </summary>
        public override void OnPageLeave()
        {
            // Same handler Select attaches, removed so the trigger stops feeding this page while
            // it is hidden.
            if (tpsTrigger?.TriggerSettings != null)
            {
                tpsTrigger.TriggerSettings.PropertyChanged -= OnCombinedTriggerSettingsChanged;
            }
            // Lifts the context menu suppression added on entry.
            TMEMControl.objectTypesToSuppressDefaultContext.Remove(typeof(SmartFrame.Modules.View.TMEMConfigurator.TISF.ZoneSettings));
            TMEMControl.objectTypesToSuppressDefaultContext.Remove(typeof(SmartFrame.Modules.View.TMEMConfigurator.TISF.MeasureZoneSettings));
            // Hides the range handles before the proxy is detached.
            ZoneRangeCtrl.Show(false);
            ZoneSelectContextDialogCtrl.deInitDX3D(TMEMControl);
            Master.form.MDXControl.HMIControls.Remove(ZoneSelectContextDialogCtrl);
            ZoneSelectCtrl.deInitDX3D(TMEMControl);
            Master.form.MDXControl.HMIControls.Remove(ZoneSelectCtrl);
            AuxZonesCtrl.deInitDX3D(TMEMControl);
            TMEMControl.HMIControls.Remove(AuxZonesCtrl);
            SensorSelectCtrl.deInitDX3D(TMEMControl);
            Master.form.MDXControl.HMIControls.Remove(SensorSelectCtrl);
            ZoneRangeCtrl.deInitDX3D(TMEMControl);
            Master.form.MDXControl.HMIControls.Remove(ZoneRangeCtrl);
            // Reset clears the rectangle's state before it is detached.
            GroupSelectCtrl.Reset();
            GroupSelectCtrl.deInitDX3D(TMEMControl);
            TMEMControl.HMIControls.Remove(GroupSelectCtrl);
            // The picker is emptied; InitSensorSelection refills it on the next visit.
            SensorSelectCtrl.Reset();
            this.SensorSelector.ItemsSource = null;
            // Puts back the handler saved on entry, then drops the reference.
            Master.form.MDXControl.HMIControls.Selected = oldSelected;
            oldSelected = null;
            if (Parent != null && Parent is System.Windows.Controls.ScrollViewer)
            {
                (Parent as System.Windows.Controls.ScrollViewer).VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto;
            }
            SmartFrame.App.Manager.SettingsManager.Instance.AppSettings.GlobalUnitSettings.PropertyChanged -= PropertyChangedHandler;
            Master.form.MDXControl.PropertyChanged -= PropertyChangedHandler;
            (Root as SmartFrame.WPF.Controls.Wizard).ContextHelp -= IWTrigger_ContextHelp;
            (Root as SmartFrame.WPF.Controls.Wizard).UndoRedo -= IWTriggers_UndoRedo;
            if (Root != null && Root is UIElement)
            { // unhook keyboard events
                (Root as UIElement).KeyDown -= OnRootKeyDown;
                (Root as UIElement).KeyUp -= OnRootKeyUp;
            }
            // Gives the relay pulse control a fresh, unattached settings object so it no longer
            // edits the last trigger.
            RPC.RelaySettings = null;
            // A new settings object stands in, so the control no longer edits the last trigger's
            // pulse settings.
            RPC.RelayPulseSettings = new SmartFrame.Modules.View.TMConfigurator.Settings.RelayPulseSettings();
            // Ignore command labelled with the page type, matching the one raised on entry.
            Root.RaiseUndoRedoEvent(SmartFrame.Basic.UndoRedoEventArgs.UndoRedoCommands.Ignore,
                string.Format("{0} OnPageLeave", (this is IWStatistics) ? "IWStatistics" : "IWTriggers"));
            // Undoes the single-beam view that OnSensorSelectionChanged set, using the list saved
            // on entry.
            TMEMControl.Settings.SensorBeamVisible = orgSensorVisibility;
            TMEMControl.Invalidate();
            base.OnPageLeave();
        }

        /// <summary>
        /// The context dialog is closed on every leave. The coverage check is skipped while the
        /// whole wizard is closing.
        /// </summary>
        public override bool OnPageLeaving()
        {
            // The dialog would otherwise stay open over the next page.
            CloseContextDialog();
            if (!Root.isClosing)
            {
                Master.CheckCoverage();
            }
            // The base result decides whether leaving may go ahead.
            return base.OnPageLeaving();
        }

        /// <summary>
        /// In the tool wizard, Next jumps straight to an already visited confirmation page instead
        /// of stepping through the pages in between.
        /// </summary>
        public override bool OnNext()
        {
            if (isToolWizard)
            {
                // Coverage is checked here too, since this path may skip OnPageLeaving on the
                // pages in between.
                Master.CheckCoverage();
                var iwc = Root.findPageOfType(typeof(IWConfirmation));
                if (iwc != null && iwc.Status == NavigationStatus.Visited)
                {
                    // The result of the page request is returned as the result of Next.
                    return Root.requestPage(iwc);
                }
            }
            // Default stepping when not in the tool wizard or when the confirmation page was not
            // visited.
            return base.OnNext();
        }

        /// <summary>
        /// Only sensors whose beam covers at least one zone are offered. Selecting index 0 fires
        /// OnSensorSelectionChanged, which builds the zone list.
        /// </summary>
        private void InitSensorSelection()
        {
            // The combo's source is dropped before the list it shows is replaced.
            this.SensorSelector.ItemsSource = null;
            SensorList.Clear();
            // A new list is built and stored, so the combo is pointed at it afterwards.
            SensorList = getValidSensors();
            // The picker is reset and given exactly the keys in SensorList, so 3D picks can only
            // name sensors the combo shows.
            SensorSelectCtrl.Reset();
            foreach (var item in SensorList)
            {
                SensorSelectCtrl.AddSensor(item.Key);
            }
            this.SensorSelector.ItemsSource = SensorList;
            this.SensorSelector.Items.Refresh();
            // Triggers OnSensorSelectionChanged, which sets the beams, buttons and zone rows.
            this.SensorSelector.SelectedIndex = 0;
        }

        /// <summary>
        /// A sensor clicked in 3D is mapped to its combo box index by key. A key that is not in the
        /// list leaves the selection unchanged.
        /// </summary>
        private void SensorSelectCtrl_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Events from other sources or of other types are ignored.
            var data = e as ControlProxies.SensorSelectProxy.Data;
            if (data == null)
            {
                return;
            }
            switch (data.action)
            {
                case ControlProxies.SensorSelectProxy.Action.Select:
                    for (int i = 0; i < SensorSelector.Items.Count; i++)
                    {
                        // A row that is not SensorSettings is compared as -1.
                        if (data.key == ((SensorSelector.Items[i] as TMEMConfigurator.TISF.SensorSettings)?.Key ?? -1))
                        {
                            this.SensorSelector.SelectedIndex = i;
                            break;
                        }
                    }
                    break;
                // Other picker actions have no effect on this page.
                default:
                    break;
            }
        }

        /// <summary>
        /// Subjects[0] must be a zone and MasterObject a sensor. Any exception abandons the dialog
        /// without a message, and the menu is closed in every case.
        /// </summary>
        public void OpenContextDialog(System.Windows.Controls.ContextMenu menu, object MasterObject, List<object> Subjects, System.Drawing.Point At)
        {
            // Only one dialog exists at a time.
            if (ZoneContextDialog != null)
            {
                CloseContextDialog();
            }
            try
            {
                // The 3D tool tip is hidden so it does not overlap the dialog.
                TMEMControl.HideToolTip();

                TMEMConfigurator.TISF.SensorSettings sensor = MasterObject as TMEMConfigurator.TISF.SensorSettings;
                TMEMConfigurator.TISF.ZoneSettings zone = Subjects[0] as TMEMConfigurator.TISF.ZoneSettings;

                // Changing the combo or list selection runs the normal selection handlers, so the
                // dialog opens on the same sensor and zone as the page.
                if (sensor.Key != SelectedSensorKey)
                {
                    // Matched with Equals against the valid sensors; if none matches, the combo
                    // keeps its selection.
                    for (int i = 0; i < SensorList.Count; ++i)
                    {
                        if (SensorList[i].Equals(sensor))
                        {
                            this.SensorSelector.SelectedIndex = i;
                            break;
                        }
                    }
                }

                // Matched by zone key against the current rows; after a sensor change these are
                // the rows of the new sensor.
                if (zone.Key != SelectedZoneKey)
                {
                    for (int j = 0; j < SensorZoneList.Count; ++j)
                    {
                        // If the zone has no row, the list selection stays as it is.
                        if (SensorZoneList[j].zone.Key == zone.Key)
                        {
                            SensorZones.SelectedIndex = j;
                            break;
                        }

                    }
                }

                // The mouse position is read before the dialog is created, so the dialog opens
                // next to where the menu was used.
                var pt = SmartFrame.WPF.Controls.MouseUtils.GetMousePosition(null);

                // Setup order: the owner is set before Init; the property handler is installed
                // before the zone and sensor are passed in; Description is re-sent so that the new
                // dialog picks up the current info text.
                ZoneContextDialog = new Context.MZoneContextDialog();
                // The control is set as the dialog's owner before Init.
                SmartFrame.WPF.Controls.AppHelpers.setOwner(ZoneContextDialog, TMEMControl);
                ZoneContextDialog.Init(this);
                InitContextDialogPropertyHandler();
                // Passes the clicked zone and sensor into the dialog.
                ZoneContextDialog.Init(zone, sensor);
                // The dialog's Add button runs the page's add logic, and CloseContextDialog
                // removes this handler again.
                ZoneContextDialog.AddBtn.Click += AddBtnCD_Click;
                // Re-sent so the new dialog receives the current info text through the Description
                // setter.
                Description = ItemInfo.Text;
                // Mouse pixels are scaled to device-independent units; the dialog is placed 30
                // units below the cursor.
                ZoneContextDialog.Left = pt.X * TMEMControl.DpiScalingToUnit;
                // Example: with a scale of 1.0 and the cursor at (400, 300), the dialog's top left
                // is at (400, 330).
                ZoneContextDialog.Top = pt.Y * TMEMControl.DpiScalingToUnit + 30;
                ZoneContextDialog.Show();
                return;
            }
            catch
            {
                // Any failure ends silently; the dialog field may then hold a half-built dialog
                // that the next CloseContextDialog clears.
                return;
            }
            finally
            {
                // Closes the menu that called this method, whether or not the dialog opened.
                if (menu != null)
                {
                    menu.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// The finally block closes and drops the dialog even when unhooking throws, so a later
        /// OpenContextDialog always starts clean.
        /// </summary>
        public void CloseContextDialog()
        {
            // Nothing to do when no dialog is open.
            if (ZoneContextDialog == null)
            {
                return;
            }
            try
            {
                // Handlers are removed first, while the dialog is still alive.
                ZoneContextDialog.AddBtn.Click -= AddBtnCD_Click;
                DeinitContextDialogPropertyHandler();
                return;
            }
            catch
            {
                return;
            }
            finally
            {
                // Deinit runs before Close, and the field is cleared last so later calls see no
                // dialog.
                ZoneContextDialog.Deinit();
                ZoneContextDialog.Close();
                ZoneContextDialog = null;
            }
        }

        /// <summary>
        /// tpsTriggerContext is moved into the dialog here and taken out again in
        /// DeinitContextDialogPropertyHandler. A control can only have one parent, so these two
        /// calls must stay paired.
        /// </summary>
        protected virtual void InitContextDialogPropertyHandler()
        {
            // The context editor becomes part of the dialog's content.
            ZoneContextDialog.spCustomContent.Children.Add(tpsTriggerContext);
            // The template's changes reach PropertyChangedHandler only while the dialog is open,
            // and only when the single editor exists.
            if (tpsTrigger != null && newTrigger != null)
            {
                newTrigger.PropertyChanged += PropertyChangedHandler;
            }
        }

        /// <summary>
        /// Takes the context editor out of the dialog and detaches the template's handler, the
        /// reverse of InitContextDialogPropertyHandler.
        /// </summary>
        protected virtual void DeinitContextDialogPropertyHandler()
        {
            ZoneContextDialog.spCustomContent.Children.Remove(tpsTriggerContext);
            if (newTrigger != null)
            {
                newTrigger.PropertyChanged -= PropertyChangedHandler;
            }
        }

        /// <summary>
        /// Handles picks in the 3D view for covered zones. data.reaction is set only for actions
        /// that were handled; the ignored ones return early.
        /// </summary>
        private void ZoneSelectCtrl_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Events of other types are ignored.
            var data = e as ControlProxies.ZoneSelectProxy.Data;
            if (data == null)
            {
                return;
            }
            // Null unless the event carries query data; only the MouseHelp branch uses it.
            var mouseLocData = data as ControlProxies.ZoneSelectProxy.QuerryData;
            switch (data.action)
            {
                case ControlProxies.ZoneSelectProxy.Action.MouseHelp:
                    // Asks the proxy to show mouse help. Only the query data subclass carries
                    // Trigger.
                    mouseLocData.Trigger = true;
                    break;
                case ControlProxies.ZoneSelectProxy.Action.Remove:
                    // Removes the triggers of the checked selected rows.
                    RemoveSelection();
                    break;
                case ControlProxies.ZoneSelectProxy.Action.Escape:
                    // Escape with several rows selected moves to the first unchecked zone, or to
                    // row 0 if every zone is checked. With one row it reselects the current zone
                    // to refresh the editors.
                    bool useFirst = (this.SensorZones.SelectedItems.Count > 1);
                    // Keeps only the primary row selected.
                    clearZoneSelection();
                    if (useFirst)
                    {
                        for (int i = 0; i < SensorZoneList.Count; ++i)
                        {
                            if (!SensorZoneList[i].IsChecked)
                            {
                                this.SensorZones.SelectedIndex = i;
                                return;
                            }

                        }
                        // Every row is checked, so row 0 is used.
                        this.SensorZones.SelectedIndex = 0;
                    }
                    else
                    {
                        // One row: reselecting reloads its editors.
                        SelectZone(SelectedZoneKey);
                    }
                    break;
                case ControlProxies.ZoneSelectProxy.Action.ContextDialog:
                    // Clicking a zone that no sensor covers shows a status message instead of a
                    // menu.
                    if (tisf.validZoneKey(data.key))
                    {
                        // Secondary rows are dropped before the menu opens, so the dialog deals
                        // with a single zone.
                        clearZoneSelection();
                        // Every sensor whose beam covers the zone, in dictionary order.
                        List<Object> SubObj = new List<Object>(getValidSensors(tisf.Zones[data.key]));
                        if (SubObj == null || SubObj.Count == 0)
                        {
                            // HMIName of the zone is filled into the message; no tool tip is set.
                            StatusField = new Tuple<string, string>(string.Format(Properties.Resources.IW_NotCoveredZone, tisf.Zones[data.key].HMIName), null);
                        }
                        else
                        {
                            // OpenContextDialog is passed as the callback, with the zone as the
                            // only subject; it expects one of the listed sensors as the master
                            // object.
                            TMEMControl.CreateDialogContextMenu(SubObj, new List<Object>() { tisf.Zones[data.key] }, OpenContextDialog, data.Location);
                        }
                    }
                    break;
                // Selects the clicked zone as the only row; row 0 is used when the key is not
                // listed for this sensor.
                case ControlProxies.ZoneSelectProxy.Action.Select:
                    // The clicked zone replaces the whole selection.
                    clearZoneSelection();
                    for (int i = 0; i < SensorZoneList.Count; ++i)
                    {
                        if (SensorZoneList[i].zone.Key == data.key)
                        {
                            this.SensorZones.SelectedIndex = i;
                            return;
                        }
                    }
                    this.SensorZones.SelectedIndex = 0;
                    break;

                // Toggles a zone in the multi-selection without changing the primary row.
                case ControlProxies.ZoneSelectProxy.Action.SelectAux:
                    ZoneItemSource zone = getZoneItemSource(data.key);
                    // A zone without a row for this sensor cannot join the multi-selection.
                    if (zone == null) return;
                    if (!SensorZones.SelectedItems.Contains(zone))
                    {
                        this.SensorZones.SelectedItems.Add(zone);
                    }
                    else
                    {
                        this.SensorZones.SelectedItems.Remove(zone);
                    }
                    // Brings the auxiliary group, the buttons and the visible editor in line with
                    // the new selection.
                    setSelectionVisibility();
                    break;

                case ControlProxies.ZoneSelectProxy.Action.NextSelectAux:
                case ControlProxies.ZoneSelectProxy.Action.PrevSelectAux:
                case ControlProxies.ZoneSelectProxy.Action.Idle:
                default:
                    // Returning here leaves data.reaction unset, so these actions count as not
                    // handled.
                    return;
            }
            // Tells the proxy which action was handled.
            data.reaction = data.action;
        }

        /// <summary>
        /// Zones that the current sensor does not cover may only open the context dialog; selection
        /// actions are ignored.
        /// </summary>
        private void ZoneSelectContextDialogCtrl_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Events of other types are ignored.
            var data = e as ControlProxies.ZoneSelectProxy.Data;
            if (data == null)
            {
                return;
            }
            switch (data.action)
            {
                case ControlProxies.ZoneSelectProxy.Action.ContextDialog:
                    // Forwarded to the main handler, which works from data.key alone and does not
                    // need the zone to have a row.
                    ZoneSelectCtrl_Execute(sender, e);
                    break;
                case ControlProxies.ZoneSelectProxy.Action.Select:
                case ControlProxies.ZoneSelectProxy.Action.Escape:
                case ControlProxies.ZoneSelectProxy.Action.SelectAux:
                case ControlProxies.ZoneSelectProxy.Action.NextSelectAux:
                case ControlProxies.ZoneSelectProxy.Action.PrevSelectAux:
                case ControlProxies.ZoneSelectProxy.Action.Remove:
                case ControlProxies.ZoneSelectProxy.Action.Idle:
                    // Uncovered zones cannot be selected or removed from here.
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Applies a drag in the 3D view to the dragged zone and to every zone in the auxiliary
        /// group, so a multi-selection moves together. lastActionData is updated at the end, so
        /// Refresh commits the edit that came before it.
        /// </summary>
        private void ZoneRangeCtrl_Execute(object sender, System.Windows.Forms.MouseEventArgs arg)
        {
            // Events of other types are ignored.
            var data = (arg as ControlProxies.ZoneParameterProxy.Data);
            if (data == null)
            {
                return;
            }

            // Null for an invalid key; the geometry cases return on null, while Refresh looks up
            // its own zone.
            TISF.ZoneSettings affectedZone = tisf.validZoneKey(data.key) ? tisf.Zones[data.key] : null;

            // Each cast gives null unless the event is that subclass; a case reads only the one it
            // needs.
            ControlProxies.ZoneParameterProxy.NodeData nde = (arg as ControlProxies.ZoneParameterProxy.NodeData);
            ControlProxies.ZoneParameterProxy.ZoneData zda = (arg as ControlProxies.ZoneParameterProxy.ZoneData);
            ControlProxies.ZoneParameterProxy.QuerryData qda = (arg as ControlProxies.ZoneParameterProxy.QuerryData);

            switch (data.action)
            {
                case ControlProxies.ZoneParameterProxy.Action.MouseHelp:
                    // Asks the proxy to show mouse help.
                    qda.Trigger = true;
                    break;

                case ControlProxies.ZoneParameterProxy.Action.AddNode:
                case ControlProxies.ZoneParameterProxy.Action.RemoveNode:
                    // Node edits are not handled; returning also skips updating lastActionData, so
                    // the next Refresh still commits the drag before them.
                    return;

                case ControlProxies.ZoneParameterProxy.Action.Remove:
                    // Same removal as the Remove action of the zone picker.
                    RemoveSelection();
                    break;

                // Free-style zones only (no valid lane): every node moves by the same translation.
                // Auxiliary zones that are on lanes are skipped.
                case ControlProxies.ZoneParameterProxy.Action.SetPosition:
                case ControlProxies.ZoneParameterProxy.Action.SetZonePosition:
                    // Lane zones move through the lane actions instead.
                    if (affectedZone == null || nde == null || tisf.validLaneKey(affectedZone.Lane))
                    {
                        return;
                    }
                    var translation = nde.translation;
                    for (int i = 0; i < affectedZone.PointList.Count; i++)
                    {
                        // Each point is converted, shifted and converted back; for example (1, 2)
                        // with translation (3, 0) becomes (4, 2).
                        affectedZone.PointList[i] = Generic.PointCalc.getPointF(Generic.PointCalc.getPoint(affectedZone.PointList[i]) + translation);
                    }
                    foreach (TISF.ZoneSettings item in AuxZonesCtrl.GetZonesSettings())
                    {
                        if (!tisf.validLaneKey(item.Lane))
                        {
                            for (int i = 0; i < item.PointList.Count; i++)
                            {
                                item.PointList[i] = Generic.PointCalc.getPointF(Generic.PointCalc.getPoint(item.PointList[i]) + translation);
                            }
                        }
                    }
                    break;

                // Lane zones only. Node 0 moves the start point; any other node moves the far end.
                // The sign is +1 on a reversed lane and -1 otherwise.
                case ControlProxies.ZoneParameterProxy.Action.SetPositionOnLane:
                    if (affectedZone == null || nde == null || !tisf.validLaneKey(affectedZone.Lane))
                    {
                        return;
                    }
                    // Only X is used, as the distance along the lane.
                    float position = Convert.ToSingle(nde.position.X);
                    // Moving the start keeps the far end in place. Example (not reversed):
                    // Position 10 to 12 changes RangeAhead by +2, so -5 becomes -3.
                    if (nde.nodeKey == 0)
                    {
                        // Auxiliary lane zones follow the same start-point change; their Position
                        // change is computed from affectedZone.Position before it is overwritten
                        // below.
                        foreach (var item in AuxZonesCtrl.GetZonesSettings())
                        {
                            if (tisf.validLaneKey(item.Lane))
                            {
                                item.RangeAhead -= (position - affectedZone.Position) * ((tisf.Lanes[item.Lane].DirectionReversed) ? 1 : -1);
                                item.Position += position - affectedZone.Position;
                            }
                        }
                        // RangeAhead is updated before Position because it uses the old Position;
                        // in the other order the change would be zero.
                        affectedZone.RangeAhead -= (position - affectedZone.Position) * ((tisf.Lanes[affectedZone.Lane].DirectionReversed) ? 1 : -1);
                        affectedZone.Position = position;
                    }
                    else
                    {
                        // Shift is the change in RangeAhead that puts the far end at the dragged
                        // node. Example (not reversed): Position 10, RangeAhead -5, drag to 18
                        // gives Shift = 8*(-1) - (-5) = -3, so RangeAhead becomes -8, shown as
                        // range 8.
                        float Shift = (position - affectedZone.Position) * (tisf.Lanes[affectedZone.Lane].DirectionReversed ? 1 : -1) - affectedZone.RangeAhead;
                        // Every auxiliary lane zone takes the same Shift rather than a value
                        // computed from its own start.
                        foreach (var item in AuxZonesCtrl.GetZonesSettings())
                        {
                            if (tisf.validLaneKey(item.Lane))
                            {
                                item.RangeAhead += Shift;
                            }
                        }
                        affectedZone.RangeAhead += Shift;
                    }
                    break;

                // Moves the whole lane zone along the lane; its range is unchanged.
                case ControlProxies.ZoneParameterProxy.Action.SetZonePositionOnLane:
                    // Only zones on a valid lane can slide along one.
                    if (affectedZone == null || nde == null || !tisf.validLaneKey(affectedZone.Lane))
                    {
                        return;
                    }
                    // The X part of the translation is the distance moved along the lane.
                    float laneShift = Convert.ToSingle(nde.translation.X);
                    affectedZone.Position += laneShift;

                    foreach (var item in AuxZonesCtrl.GetZonesSettings())
                    {
                        if (tisf.validLaneKey(item.Lane))
                        {
                            item.Position += laneShift;
                        }
                    }
                    break;

                // Auxiliary zones change by the same width delta and are limited to at least 0.1,
                // e.g. a 0.5 wide zone with delta -1 becomes 0.1.
                case ControlProxies.ZoneParameterProxy.Action.SetWidth:
                    // Works for lane zones and free zones alike.
                    if (affectedZone == null || zda == null)
                    {
                        return;
                    }
                    float newZoneWidth = Convert.ToSingle(zda.width);
                    // Taken against getWidth, the same width fillZoneInfo displays, rather than
                    // the stored Width.
                    float widthDelta = newZoneWidth - affectedZone.getWidth(tisf);

                    foreach (var item in AuxZonesCtrl.GetZonesSettings())
                    {
                        float f = item.getWidth(tisf) + widthDelta;
                        item.Width = f <= 0 ? 0.1f : f;
                    }
                    // The dragged zone takes the reported width as it is.
                    affectedZone.Width = newZoneWidth;
                    break;
                // Free-style zones only. The zone shifts sideways by half of the width change,
                // toward the dragged side, so the opposite edge stays put. Example: width 4 to 6
                // dragged on the right shifts the zone 1 to the right.
                case ControlProxies.ZoneParameterProxy.Action.SetWidthLR:
                    // Lane zones use SetWidth instead.
                    if (affectedZone == null || zda == null || tisf.validLaneKey(affectedZone.Lane))
                    {
                        return;
                    }
                    // Measured against the stored Width; the 0.1 floor applies only to the new
                    // width, not to the shift.
                    double value = zda.width - affectedZone.Width;
                    float f2 = affectedZone.Width + (float)value;
                    if (f2 < 0.1f)
                    {
                        f2 = 0.1f;
                    }
                    var translation2 = value / 2;
                    if (!zda.right)
                    {
                        // A drag on the left edge moves the zone the other way, e.g. width 4 to 6
                        // on the left shifts it by -1.
                        translation2 = -translation2;
                    }
                    // Shifts the zone sideways before its width is replaced.
                    InstallationWizard.IWZones.ShiftToParallel(affectedZone, translation2);
                    affectedZone.Width = f2;
                    break;
                // Refresh commits the previous drag as one undo step and builds the undo text from
                // that action.
                case ControlProxies.ZoneParameterProxy.Action.Refresh:
                    // Null before the first handled drag, in which case nothing is committed.
                    if (lastActionData != null)
                    {
                        // The zone is looked up from the stored drag, not from the Refresh event.
                        affectedZone = tisf.validZoneKey(lastActionData.key) ? tisf.Zones[lastActionData.key] : null;
                        if (affectedZone != null)
                        {
                            object cmObject = affectedZone;
                            // {0} takes the property name and {1} its value, followed by the
                            // distance unit text.
                            string snStandard = SmartFrame.WPF.Controls.Properties.Resources.str_New + " {0} {1} " + SmartFrame.Util.HMIUnitConverter.distanceConverter.UnitText;
                            string snPart1 = SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_Position;
                            string snPart2 = string.Empty;
                            switch (lastActionData.action)
                            {
                                case ControlProxies.ZoneParameterProxy.Action.SetPositionOnLane:
                                case ControlProxies.ZoneParameterProxy.Action.SetZonePositionOnLane:
                                    nde = (lastActionData as ControlProxies.ZoneParameterProxy.NodeData);
                                    if (nde != null)
                                    {
                                        snPart2 = SmartFrame.WPF.Controls.Properties.Resources.str_Node + "[" + nde.nodeKey.ToString() + "](" + nde.position.X.ToString("F2") + ":" + nde.position.Y.ToString("F2") + ")";
                                    }
                                    else
                                    {
                                        cmObject = null;
                                    }
                                    // Lane moves update the ETA values for this zone.
                                    UpdateETAforUS(affectedZone);
                                    break;
                                // After a free move, the zone is attached to the first lane that
                                // contains the drop point. Lanes whose geometry cannot be computed
                                // are skipped.
                                case ControlProxies.ZoneParameterProxy.Action.SetZonePosition:
                                    // A zone without points cannot be attached or reported, so
                                    // nothing is committed.
                                    if (affectedZone.PointList.Count == 0)
                                    {
                                        cmObject = null;
                                        break;
                                    }
                                    nde = (lastActionData as ControlProxies.ZoneParameterProxy.NodeData);
                                    int newLaneKey = -1;
                                    // Lanes are tried in key order; the first lane that contains
                                    // the drop point is taken.
                                    foreach (int key in tisf.Lanes.Keys)
                                    {
                                        try
                                        {
                                            // Asks the lane renderer for the computed lane shape
                                            // and tests the drop point against it.
                                            if (!TMEMControl.lanesRenderer.getCalculatedLane(TMEMControl.Settings.TISF.Lanes[key]).isPointOnLane(nde.position))
                                            {
                                                continue;
                                            }
                                            newLaneKey = key;
                                            break;
                                        }
                                        catch
                                        { }
                                    }
                                    // If attaching fails, the zone stays free and its first node
                                    // is reported.
                                    if (tisf.validLaneKey(newLaneKey) && TMEMConfigurator.TISF.TISFSettings.AttachZone(affectedZone, tisf.Lanes[newLaneKey]))
                                    {
                                        // Attached: the drop point is reported.
                                        snPart2 = "(" + nde.position.X.ToString("F2") + ":" + nde.position.Y.ToString("F2") + ")";
                                    }
                                    else
                                    {
                                        snPart2 = "(" + affectedZone.PointList[0].X.ToString("F2") + ":" + affectedZone.PointList[0].Y.ToString("F2") + ")";
                                        // Only a zone that stays free gets an ETA update here.
                                        UpdateETAforUS(affectedZone);
                                    }
                                    break;
                                case ControlProxies.ZoneParameterProxy.Action.SetPosition:
                                    nde = (lastActionData as ControlProxies.ZoneParameterProxy.NodeData);
                                    if (nde != null)
                                    {
                                        snPart2 = SmartFrame.WPF.Controls.Properties.Resources.str_Node + "[" + nde.nodeKey.ToString() + "](" + nde.position.X.ToString("F2") + ":" + nde.position.Y.ToString("F2") + ")";
                                    }
                                    else
                                    {
                                        cmObject = null;
                                    }
                                    break;
                                case ControlProxies.ZoneParameterProxy.Action.SetWidth:
                                case ControlProxies.ZoneParameterProxy.Action.SetWidthLR:
                                    snPart1 = SmartFrame.WPF.Controls.Properties.Resources.str_width;
                                    // One decimal, e.g. 2.5.
                                    snPart2 = affectedZone.Width.ToString("F1");
                                    break;
                                default:
                                    // Other actions are not committed.
                                    cmObject = null;
                                    break;
                            }
                            if (cmObject != null)
                            {
                                // HasEqualMeasureZones = false marks zone geometry as changed for
                                // the compare.
                                CommitChange(cmObject, new TMEMConfigurator.TISF.CompareTISFResult() { HasEqualMeasureZones = false }, string.Format(snStandard, snPart1, snPart2));
                            }
                        }
                    }
                    break;
                default:
                    break;
            }

            // Saved last, so the Refresh case above sees the drag before this event.
            lastActionData = data;
            TMEMControl.zonesRenderer.Invalidate(affectedZone);
            // Shows the new numbers; nothing happens for a null zone.
            fillZoneInfo(affectedZone);
            // Redraws the scene with the changed geometry.
            TMEMControl.Invalidate();
        }

        /// <summary>
        /// On Select, the current primary row is kept if the rectangle contains it; otherwise the
        /// first zone found becomes primary, and other earlier selections are dropped. Every other
        /// action deselects the zones in the rectangle except the primary row.
        /// </summary>
        private void GroupSelectCtrl_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            var data = e as ControlProxies.RectSelectProxy.Data;
            // Events without items are ignored.
            if (data == null || data.items == null)
            {
                return;
            }
            if (data.action == ControlProxies.RectSelectProxy.Action.SelectAux)
            {
                // selected becomes the primary row if the rectangle contains it; first is the
                // first zone in the rectangle that has a row.
                ZoneItemSource selected = null, first = null;
                foreach (object item in data.items)
                {
                    var zone = item as TMEMConfigurator.TISF.ZoneSettings;
                    if (zone != null)
                    {
                        var zoneItem = getZoneItemSource(zone.Key);
                        if (zoneItem != null)
                        {
                            if (first == null)
                            {
                                first = zoneItem;
                            }
                            if (zoneItem == SensorZones.SelectedItem)
                            {
                                selected = zoneItem;
                            }
                        }
                    }
                }
                if (selected == null)
                {
                    if (first != null)
                    {
                        // Setting SelectedItem makes first the only selected row.
                        SensorZones.SelectedItem = first;
                    }
                }
                else
                {
                    // Walks backwards so removing an entry does not skip the next one.
                    for (int i = SensorZones.SelectedItems.Count - 1; i >= 0; i--)
                    {
                        var zoneItem = SensorZones.SelectedItems[i] as ZoneItemSource;
                        if (zoneItem != null && zoneItem != selected)
                        {
                            SensorZones.SelectedItems.Remove(zoneItem);
                        }
                    }
                }
            }
            // Adds or removes each zone in the rectangle that has a row.
            foreach (object item in data.items)
            {
                var zone = item as TMEMConfigurator.TISF.ZoneSettings;
                if (zone != null)
                {
                    var zoneItem = getZoneItemSource(zone.Key);
                    if (zoneItem != null)
                    {
                        if (data.action == ControlProxies.RectSelectProxy.Action.SelectAux)
                        {
                            if (!SensorZones.SelectedItems.Contains(zoneItem))
                            {
                                SensorZones.SelectedItems.Add(zoneItem);
                            }
                        }
                        else if (zoneItem != SensorZones.SelectedItem)
                        {
                            // The primary row is never removed this way.
                            SensorZones.SelectedItems.Remove(zoneItem);
                        }
                    }
                }
            }
            // Redraws the auxiliary group and picks the editor for the new selection.
            setSelectionVisibility();
        }

        /// <summary>
        /// Linear search over all rows by zone key; null when the zone has no row for the current
        /// sensor.
        /// </summary>
        private ZoneItemSource getZoneItemSource(int zKey)
        {
            foreach (ZoneItemSource item in SensorZoneList)
            {
                if (item.zone.Key == zKey)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches only the selected rows, unlike getZoneItemSource.
        /// </summary>
        private ZoneItemSource getSelectedZoneItemSource(int zKey)
        {
            // Only selected rows are searched.
            foreach (ZoneItemSource item in SensorZones.SelectedItems.OfType<ZoneItemSource>())
            {
                if (item.zone.Key == zKey)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Master.addTrigger may reject the trigger; only an accepted key rebuilds the template,
        /// updates the reference lane and updates the traffic direction types.
        /// </summary>
        private void AddTrigger(TISF.TriggerSettings ts)
        {
            // Saved first, because AddTrigger's fillExisting gives newTrigger a new key once the
            // trigger is stored.
            int oldKey = ts.Key;
            Master.addTrigger(ts);
            // A valid key after the call means Master stored the trigger under it.
            if (tisf.validTriggerKey(oldKey))
            {
                // Rebuilds the template and selects the stored trigger.
                fillExisting(oldKey);
                // Read back from storage, because ts may be the template that fillExisting has
                // just reset.
                ts = tisf.Trigger[oldKey];
                TISF.LaneSettings ReferenceLane = LaneOfItem(ts);
                // Traffic direction types and lane assignments are updated against the trigger's
                // reference lane.
                tisf.checkUpdateTrafficDirectionTypes(ReferenceLane);
                Master.UpdateLaneAssignment(ReferenceLane, null);
            }
            // Redraws the checked state of the rows, whether or not the trigger was stored.
            SensorZones.Items.Refresh();
        }

        /// <summary>
        /// After removal, the template is rebuilt and lane assignments are recomputed for all lanes
        /// (null).
        /// </summary>
        private bool RemoveTrigger(int key)
        {
            // False for a key that is not stored, with nothing changed.
            if (!tisf.validTriggerKey(key))
            {
                return false;
            }

            Master.removeTrigger(key);
            // -1 selects the template again.
            fillExisting(-1);
            Master.UpdateLaneAssignment(null, null);
            SensorZones.Items.Refresh();
            return true;
        }

        /// <summary>
        /// Overridable removal of a single item; here it removes a trigger.
        /// </summary>
        protected virtual bool RemoveSelected(int key)
        {
            return RemoveTrigger(key);
        }

        /// <summary>
        /// Resets the shared template newTrigger: next free key, all vehicle class bits, app trap1.
        /// Then key, or the template when key is -1, is selected.
        /// </summary>
        protected virtual void fillExisting(int key)
        {
            // Earlier entries are cleared so the template starts empty.
            newTrigger.SettingsList.Clear();
            // The key comes from findNextKey over the stored trigger keys.
            newTrigger.Key = TISF.TISFSettings.findNextKey(tisf.Trigger.Keys);
            // All 16 bits set, meaning every vehicle class is switched on.
            newTrigger.TriggerPointSettings.VehicleClassesBits = ushort.MaxValue;
            newTrigger.TriggerPointSettings.PredefinedTriggerApp = SmartFrame.Modules.View.TMConfigurator.Settings.PredefinedTriggerApps.ETA;
            // Reads the bits back and expands them into the class list and the trigger app.
            newTrigger.TriggerPointSettings.BitsToVehicleClassListAndTriggerApp(newTrigger.TriggerPointSettings.GetObjectClassAndTriggerAppBits());
            //default: prevent statistics on static object class type
            newTrigger.TriggerPointSettings.VehicleClassesToUse.Remove(SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay.VehicleClasses.staticObjects);
            // Repeated after the removal so that the derived app and bit state follows the edited
            // class list.
            newTrigger.TriggerPointSettings.BitsToVehicleClassListAndTriggerApp(newTrigger.TriggerPointSettings.GetObjectClassAndTriggerAppBits());
            // Reset so that Select sets the key from the trigger it actually shows.
            selectedItemKey = -1;
            // -1 selects the template by its new key.
            Select((-1 == key) ? newTrigger.Key : key);
        }

        /// <summary>
        /// Lane zones show position and range along the lane. Free zones show the first node and
        /// the node count (number of points minus 1). Width source is shown only when the lane
        /// zone's own width is 0.
        /// </summary>
        private void fillZoneInfo(TISF.ZoneSettings zs)
        {
            // Nothing is shown for a null zone.
            if (zs == null)
            {
                return;
            }
            ZoneInfo.Header = zs.HMIName;
            // Width uses the short distance format.
            txtWidth.Text = SmartFrame.Util.HMIUnitConverter.distanceShortConverter.ConvertToString(zs.getWidth(tisf));
            if (tisf.validLaneKey(zs.Lane))
            {
                FreeStyle.Visibility = Visibility.Collapsed;
                ParentLane.Visibility = Visibility.Visible;
                spAt.Visibility = Visibility.Visible;
                ParentLane.ToolTip = tisf.Lanes[zs.Lane].HMIName;
                Position.Text = SmartFrame.Util.HMIUnitConverter.distanceConverter.ConvertToString(zs.Position);
                // RangeAhead is stored with the opposite sign of the range shown to the user.
                Range.Text = SmartFrame.Util.HMIUnitConverter.lengthHeightConverter.ConvertToString(-zs.RangeAhead);
                // Shown when the stored width is 0, meaning the width comes from elsewhere.
                lbWidthSource.Visibility = (zs.Width == 0) ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                ParentLane.Visibility = Visibility.Collapsed;
                spAt.Visibility = Visibility.Collapsed;
                lbWidthSource.Visibility = Visibility.Collapsed;
                FreeStyle.Visibility = Visibility.Visible;
                // A free zone must have at least one point, since the first point is read.
                txtX.Text = SmartFrame.Util.HMIUnitConverter.distanceConverter.ConvertToString(zs.PointList[0].X);
                txtY.Text = SmartFrame.Util.HMIUnitConverter.distanceConverter.ConvertToString(zs.PointList[0].Y);
                // Example: 4 points make 3 nodes.
                NbNodes.Text = (zs.PointList.Count - 1).ToString();
                // Plural label from 3 points up, that is 2 nodes or more.
                txtNodes.Content = (zs.PointList.Count > 2) ? SmartFrame.WPF.Controls.Properties.Resources.str_Nodes : SmartFrame.WPF.Controls.Properties.Resources.str_Node;
            }
            // No editor may be visible, in which case nothing is updated.
            activeTPS?.UpdateRangeHeadingOffset();
            activeTPS?.UpdateSpeedAndQueueLimits();
            lbUnits.Content = SmartFrame.Util.HMIUnitConverter.distanceConverter.UnitText;
            lbWidthUnits.Content = SmartFrame.Util.HMIUnitConverter.distanceShortConverter.UnitText;
        }

        /// <summary>
        /// Refreshes the tool wizard buttons and writes the sensor name under Load and Apply.
        /// </summary>
        protected void fillButtons(TISF.SensorSettings s)
        {
            UpdateTWButtonsState();
            LoadBtn.BottomRowText = s.HMIName;
            ApplyBtn.BottomRowText = s.HMIName;
        }

        /// <summary>
        /// Precedence: too many lines or segments on any sensor, then uncovered zones, then clear.
        /// Sensor data is reset first so the flags are recomputed.
        /// </summary>
        protected virtual void UpdateStatusInfo()
        {
            // Nothing to check without settings.
            if (tisf == null)
            {
                return;
            }
            string Msg = string.Empty;
            bool tooManyMLines = false;
            bool tooManySegments = false;
            foreach (int k in tisf.Sensors.Keys)
            {
                // Reset before reading so the flags are computed fresh.
                TMEMControl.resetSensorData(k);
                var Scd = TMEMControl.getSensorData(k);
                if (Scd == null)
                {
                    continue;
                }
                // One sensor with too many lines or segments is enough to show the warning.
                tooManyMLines |= Scd.tooManyMLines;
                tooManySegments |= Scd.tooManySegments;
                if (Scd.tooManyMLines || Scd.tooManySegments)
                {
                    // Each offending sensor's name goes on its own line of the tool tip.
                    Msg += Scd.sensorSettings.HMIName + "\n";
                }
            }
            if (tooManyMLines || tooManySegments)
            {
                StatusField = new Tuple<string, string>(Properties.Resources.IWTrigger_WarningTooManyMLines, String.Format(Properties.Resources.IWTrigger_WarningTooManyMLinesTTip, Msg));
            }
            else
            {
                List<TISF.ZoneSettings> nz = tisf.NotCoveredZones(-1, Master);
                // Each uncovered zone's name is listed on its own line.
                if (nz.Count > 0)
                {
                    string str = string.Empty;
                    foreach (TISF.ZoneSettings item in nz)
                    {
                        str += item.HMIName + "\n";
                    }
                    StatusField = new Tuple<string, string>(Properties.Resources.IW_Triggers_WarningNotCoveredZones, String.Format(Properties.Resources.IW_Triggers_WarningNotCoveredZonesTTip, str));
                }
                else
                {
                    TMEMControl.getSensorData(SelectedSensorKey);
                    // No problem found: text and tool tip are cleared.
                    StatusField = new Tuple<string, string>(null, null);
                }
            }
            // Without ETA support the info box is hidden; with it, the box stays as
            // HandleChangedTrigger last set it.
            if (!MDXTMEMControl.US_ETA)
            {
                BGWInfo.Visibility = Visibility.Collapsed;
            }
        }

        /*
        * update relay settings and statistics with current sensor connection
        */
        protected virtual void UpdateSettingsForSensor()
        {
            // The statistics page has no relays to update.
            if (!forTriggers)
            {
                return;
            }
            // The local copy avoids evaluating the visibility chain several times.
            var activeTPS = this.activeTPS;
            // Skipped while no editor is visible.
            if (activeTPS != null)
            {
                // Every relay is offered.
                activeTPS.AvailableRelays = getAvailableRelays(null);
                // Relays already used by the sensor's triggers.
                var result = getUsedRelays(SelectedSensor);
                if (activeTPS.TriggerPointSettings != null)
                {
                    // The trigger's own relay is removed from the used mask, so it can keep that
                    // relay.
                    result = CalcUtil.ResetBit(result, activeTPS.TriggerPointSettings.AssignedToRelay);
                }
                // Example: used mask 0b1010 with the trigger on relay 3 becomes 0b0010.
                activeTPS.UsedRelays = result;
                // The context editor is updated only while it mirrors the single editor.
                if (activeTPSContext != null)
                {
                    this.tpsTriggerContext.AvailableRelays = getAvailableRelays(null);
                    this.tpsTriggerContext.UsedRelays = result;
                }
            }
            if (MDXTMEMControl.US_ETA)
            {
                // ETA values are refreshed for the sensor's triggers.
                UpdateETAforUS(SelectedSensor);
            }
        }

        /// <summary>
        /// Rebuilds the zone list from scratch. Zones are ordered by key; zones the beam misses go
        /// to the context-dialog picker.
        /// </summary>
        private void UpdateForSensor()
        {
            var activeSensor = this.SelectedSensor;
            if (activeSensor == null)
            {
                // No valid sensor: the relay pulse expander is hidden and the rows are not
                // rebuilt.
                expRPC.Visibility = Visibility.Collapsed;
                return;
            }
            // The report interval slider shows the sensor's value.
            ReportInterval.Value = (double)activeSensor.ReportInterval;
            // The source is detached and the pickers reset, so rows and zones of the previous
            // sensor are gone.
            SensorZones.ItemsSource = null;
            SensorZoneList.Clear();
            ResetZoneGroup();
            ZoneSelectCtrl.Reset();
            ZoneSelectContextDialogCtrl.Reset();
            // Only the zone keys of the beam's dictionary are used, sorted by zone key.
            var zones = tisf.ZonesOfSensorBeam(activeSensor, Master).Keys.OrderBy(a => a.Key);
            foreach (var item in zones)
            {
                // Each row keeps a reference to this page.
                SensorZoneList.Add(new ZoneItemSource(this, item));
                ZoneSelectCtrl.AddZone(item.Key);
            }
            // Zones outside the beam go to the context dialog picker only.
            foreach (TISF.ZoneSettings item in tisf.Zones.Values)
            {
                if (!zones.Contains(item))
                {
                    ZoneSelectContextDialogCtrl.AddZone(item.Key);
                }
            }
            // The rows are attached again after they were rebuilt.
            SensorZones.ItemsSource = SensorZoneList;
            // The sort description is added only once, because the list view keeps it across
            // rebuilds.
            if (SensorZones.Items.SortDescriptions.Count == 0)
            {
                SensorZones.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("SortKey", System.ComponentModel.ListSortDirection.Ascending));
            }
            // Applies the sort to the new rows.
            SensorZones.Items.Refresh();
            // Selecting row 0 fires OnZoneSelectionChanged, which loads the editors.
            SensorZones.SelectedIndex = 0;
            if (isToolWizard && forTriggers)
            {
                // In the tool wizard, the relay pulse expander is shown for the new sensor, with
                // no relay settings yet.
                expRPC.Visibility = Visibility.Visible;
                RPC.RelaySettings = null;
            }

            // Relays and ETA follow the new sensor.
            UpdateSettingsForSensor();
        }

        /// <summary>
        /// Clears the auxiliary group of a multi-selection.
        /// </summary>
        protected void ResetZoneGroup()
        {
            AuxZonesCtrl.Reset();
        }

        /// <summary>
        /// Zero checked zones: the trigger is used only if it belongs to this sensor and zone and
        /// has no lane, otherwise the template is used. One: that zone's first trigger. Several:
        /// tKey or the template, with all triggers listed in Description.
        /// </summary>
        protected virtual void Select(int tKey)
        {
            // tsCurr is what the editors show; tsCommon is set only for one checked zone and feeds
            // the mixed editor.
            TISF.TriggerSettings tsCurr = null;
            TISF.TriggerSettings tsCommon = null;
            // Enumerated again on each use, so counts follow the live selection.
            var all = SelectedItemZones;
            switch (all.Count())
            {
                case 0:
                    if (tisf.validTriggerKey(tKey))
                    {
                        tsCurr = tisf.Trigger[tKey];
                    }
                    if (tsCurr != null)
                    {
                        // A trigger for another sensor, on a lane or for another zone is not shown
                        // for this zone.
                        if (tsCurr.Sensor != SelectedSensorKey || tisf.validLaneKey(tsCurr.Lane) || tsCurr.MeasLine != SelectedZoneKey)
                        {
                            tsCurr = null;
                        }
                    }
                    if (tsCurr == null)
                    {
                        tsCurr = newTrigger;
                        // The template is bound to the current sensor and zone.
                        setNewTriggerProperties(tsCurr);
                    }
                    // Either the stored trigger's key or the template's key.
                    selectedItemKey = tsCurr.Key;
                    break;
                case 1:
                    ZoneItemSource zisCommon = all.First();
                    if (zisCommon != null && tKey == -1)
                    {
                        // With exactly one checked zone, that zone has a trigger for the sensor,
                        // so index 0 exists.
                        tKey = zisCommon.zone.getTrigger(tisf, SelectedSensorKey)[0].Key;
                    }
                    // A key that is not stored falls back to the template.
                    if (tisf.validTriggerKey(tKey))
                    {
                        tsCurr = tisf.Trigger[tKey];
                        selectedItemKey = tKey;
                    }
                    else
                    {
                        tsCurr = newTrigger;
                        setNewTriggerProperties(tsCurr);
                    }
                    // Only this case fills tsCommon.
                    tsCommon = tsCurr;
                    break;
                default:
                    if (tisf.validTriggerKey(tKey))
                    {
                        tsCurr = tisf.Trigger[tKey];
                        selectedItemKey = tKey;
                    }
                    else
                    {
                        // The template is bound to the primary zone.
                        tsCurr = newTrigger;
                        setNewTriggerProperties(tsCurr);
                    }
                    string ds = string.Empty;
                    foreach (ZoneItemSource item in all)
                    {
                        // Index 0 assumes each checked row has a trigger for this sensor.
                        TISF.TriggerSettings ts = item.zone.getTrigger(tisf, SelectedSensorKey)[0];
                        ds += ts.ToString() + ";";
                    }
                    // Each checked zone's first trigger text is listed, each followed by a
                    // semicolon.
                    Description = ds;
                    break;
            }

            if (isToolWizard && forTriggers)
            {
                expRPC.Visibility = Visibility.Visible;
                // The expander header names the shown trigger.
                expRPC.Header = SmartFrame.WPF.Controls.DialogLayoutHelpers.ExpanderHeader(String.Format(Properties.Resources.RPC_ExtenderHeader_Trigger, tsCurr.ToString()));
                this.RPC.RelaySettings = null;
                // The relay pulse control edits the shown trigger's pulse settings.
                this.RPC.RelayPulseSettings = tsCurr.RelayPulseSettings;
                expRPC.InvalidateVisual();
            }

            // Buttons are updated here and again below, once selectedItemKey is final for the
            // template.
            UpdateButtons();

            // The mixed editor gets a copy of the settings, so its edits reach the real triggers
            // only through OnCombinedTriggerSettingsChanged. The handler flag stays off while it
            // loads.
            if (tpsCombined != null && tsCommon != null)
            {
                // Off while the copy is loaded, so setting values does not fan out.
                isCombinedTriggerSettingsHandlerEnabled = false;
                tpsCombined.TriggerPointSettings.PropertyChanged -= OnCombinedTriggerSettingsChanged;
                tpsCombined.TriggerPointSettings = new SmartFrame.Modules.View.TMConfigurator.Settings.TriggerPointSettings(tsCommon.TriggerPointSettings);
                // The handler is attached only after the copy is loaded.
                tpsCombined.TriggerPointSettings.PropertyChanged += OnCombinedTriggerSettingsChanged;
                tpsCombined.AvailableRelays = getAvailableRelays(null);
                tpsCombined.UsedRelays = getUsedRelays(tsCommon);
                int sensorKey = tpsCombined.TriggerSettings?.Sensor ?? -1;
                // Adjusts to the trigger's own sensor when that is valid, else to the page's
                // sensor.
                tpsCombined.AdjustForSensor(tisf.validSensorKey(sensorKey) ? sensorKey : SelectedSensorKey);
                // Back on once loading is done.
                isCombinedTriggerSettingsHandlerEnabled = true;
            }
            if (tpsCombinedZones != null)
            {
                // The handler is removed from the old settings before new ones are assigned.
                if (tpsCombinedZones?.TriggerPointSettings != null)
                {
                    tpsCombinedZones.TriggerPointSettings.PropertyChanged -= OnCombinedMeasureZoneSettingsChanged;
                }
                // Setting null first makes the editor reload even when the same object is assigned
                // again.
                tpsCombinedZones.TriggerPointSettings = null;
                // No settings are attached when nothing is shown.
                if (tsCurr != null) //force refresh
                {
                    tpsCombinedZones.TriggerPointSettings = tsCurr.TriggerPointSettings;
                    tpsCombinedZones.TriggerPointSettings.PropertyChanged += OnCombinedMeasureZoneSettingsChanged;
                }
                tpsCombinedZones.tbTriggerSetting.Visibility = Visibility.Visible;
                tpsCombinedZones.AvailableRelays = getAvailableRelays(null);
                // Relays used by the sensor's other triggers.
                tpsCombinedZones.UsedRelays = getUsedRelays(tsCurr);
                int sensorKey = tpsCombinedZones.TriggerSettings?.Sensor ?? -1;
                tpsCombinedZones.AdjustForSensor(tisf.validSensorKey(sensorKey) ? sensorKey : SelectedSensorKey);
            }


            // ETA is refreshed only for exactly one checked zone on a trigger page.
            if (MDXTMEMControl.US_ETA && forTriggers && 1 == NumberSelectedItems)
            {
                UpdateETAforUS(SelectedSensor);
            }
            // The single editors are left untouched when nothing is shown.
            if (tsCurr == null)
            {
                return;
            }
            if (tsCurr == newTrigger)
            {
                // The template's key counts as selected.
                selectedItemKey = newTrigger.Key;
            }
            // Buttons now see the final key.
            UpdateButtons();

            if (tpsTrigger != null)
            {
                // The range check stays off while objects are swapped, so the partial state does
                // not trigger validation.
                tpsTrigger.IsRangeSliderCheckEnabled = false;
                tpsTrigger.TriggerPointSettings = null;
                if (tpsTrigger.TriggerSettings != null)
                {
                    tpsTrigger.TriggerSettings.PropertyChanged -= OnCombinedTriggerSettingsChanged;
                }
                // A trigger without a valid sensor is given the current one before it is shown.
                if (!tisf.validSensorKey(tsCurr.Sensor))
                {
                    // The trigger takes the page's sensor before it is shown.
                    tsCurr.Sensor = SelectedSensorKey;
                }
                // The trigger is set before its point settings, and its change handler is moved
                // onto it.
                tpsTrigger.TriggerSettings = tsCurr;
                if (tpsTrigger.TriggerSettings != null)
                {
                    tpsTrigger.TriggerSettings.PropertyChanged += OnCombinedTriggerSettingsChanged;
                }
                // With at most one unchecked selected row, the template gets fresh settings set to
                // defMultipleRelaySettingMode before it is shown.
                if (tsCurr == newTrigger && 1 >= NumberNotAttachedZones)
                { // hack for default setting allTriggerSameRelay
                    tsCurr.TriggerPointSettings = TISF.TriggerSettings.CreateTPS();
                    tsCurr.TriggerPointSettings.TriggerSetting = defMultipleRelaySettingMode;
                }
                // The editor shows the trigger's current point settings.
                tpsTrigger.TriggerPointSettings = tsCurr.TriggerPointSettings;
                tpsTrigger.AvailableRelays = getAvailableRelays(tsCurr);
                tpsTrigger.UsedRelays = getUsedRelays(tsCurr);
                // Checks back on once the editor holds a full trigger.
                tpsTrigger.IsRangeSliderCheckEnabled = true;
                tpsTriggerContext.IsRangeSliderCheckEnabled = false;
                // The context editor is loaded the same way: checks off, settings cleared, trigger
                // and its settings set, relays computed, checks back on.
                tpsTriggerContext.TriggerPointSettings = null;
                tpsTriggerContext.TriggerSettings = tsCurr;
                tpsTriggerContext.TriggerPointSettings = tsCurr.TriggerPointSettings;
                tpsTriggerContext.AvailableRelays = getAvailableRelays(tsCurr);
                tpsTriggerContext.UsedRelays = getUsedRelays(tsCurr);
                tpsTriggerContext.IsRangeSliderCheckEnabled = true;
            }
            // Enables or disables editing for this trigger.
            adjustTriggerPointSettingsCtrl(tsCurr);
            // The status line follows the new state.
            UpdateStatusInfo();
            TMEMControl.Invalidate();
        }

        /// <summary>
        /// The relay setting mode for a new template with at most one unchecked row.
        /// </summary>
        private string defMultipleRelaySettingMode
        {
            get { return SmartFrame.Modules.View.TMConfigurator.Settings.TriggerPointSettings.AllTriggerSameRelay; }
        }

        /// <summary>
        /// Zone overload; a null refZone covers every zone.
        /// </summary>
        private void UpdateETAforUS(TMEMConfigurator.TISF.ZoneSettings refZone = null)
        {
            if (!MDXTMEMControl.US_ETA)
            {
                return;
            }
            // USETA keeps earlier results between calls.
            var changedTriggers = tisf.UpdateETAforUS(Master, USETA, refZone);
            HandleChangedTrigger(changedTriggers, refZone);
        }

        /// <summary>
        /// Sensor overload; refreshes the triggers of one sensor.
        /// </summary>
        private void UpdateETAforUS(TMEMConfigurator.TISF.SensorSettings sensor)
        {
            if (!MDXTMEMControl.US_ETA)
            {
                return;
            }
            // No zone is passed on, so the visible editor's app is not switched.
            var changedTriggers = tisf.UpdateETAforUS(Master, (TISF.SensorSettings)sensor, USETA);
            HandleChangedTrigger(changedTriggers);
        }

        /// <summary>
        /// Rewrites the trigger app of each changed trigger and shows a message listing them.
        /// </summary>
        private void HandleChangedTrigger(List<TISF.TriggerSettings> changedTrigger, TISF.ZoneSettings refZone = null)
        {
            // A null list leaves the info box unchanged.
            if (changedTrigger == null)
            {
                return;
            }
            // Handlers pause so the app changes do not fan out to other triggers.
            isCombinedTriggerSettingsHandlerEnabled = false;
            foreach (var item in changedTrigger)
            {
                // Every trigger changed by the ETA update is forced to trap1. The visible editor
                // is switched only when the trigger belongs to the reference zone; change handlers
                // are paused meanwhile.
                item.TriggerPointSettings.PredefinedTriggerApp = SmartFrame.Modules.View.TMConfigurator.Settings.PredefinedTriggerApps.ETA; //ETA for uS
                if (refZone?.Trigger.Contains(item.Key) == true)
                {
                    activeTPS?.SelectApp(SmartFrame.Modules.View.TMConfigurator.Settings.PredefinedTriggerApps.ETA);
                }
            }
            isCombinedTriggerSettingsHandlerEnabled = true;

            // The changed triggers are joined with commas into the message.
            string information = string.Format(Properties.Resources.str_SetToForTrigger, IWTriggerPointSettings.ETA, IWTriggerPointSettings.PRESENCE_DETECTION, string.Join(", ", changedTrigger));
            // Marshalled to the UI thread. An empty list hides the box.
            BGWInfo.Dispatcher.BeginInvoke(new Action(() =>
            {
                bool hide = (changedTrigger.Count == 0);
                BGWInfo.Visibility = hide ? Visibility.Collapsed : Visibility.Visible;
                BGWInfo.Text = information;
                // A non-empty list is shown in red.
                BGWInfo.Foreground = hide ? System.Windows.Media.Brushes.Black : System.Windows.Media.Brushes.Red;
            }));
        }

        /// <summary>
        /// Deferred so the check runs after the editor has finished its change.
        /// </summary>
        private void OnCombinedMeasureZoneSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            BGWInfo.Dispatcher.BeginInvoke(new Action(() =>
            {
                SafeOnCombinedMeasureZoneSettingsChanged(sender, args);
            }));
        }

        /// <summary>
        /// Checks whether the relays can hold one trigger per selected zone. FromStartRelay uses
        /// consecutive relays, e.g. 3 zones starting at relay 62 exceeds 64 - 3 = 61.
        /// NotAssignedOnly needs that many relays not mapped elsewhere.
        /// </summary>
        private void SafeOnCombinedMeasureZoneSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Nothing to check without the editor.
            if (tpsCombinedZones == null)
            {
                return;
            }
            // Checks are off while validating.
            tpsCombinedZones.IsRangeSliderCheckEnabled = false;
            var tps = tpsCombinedZones.TriggerPointSettings;
            bool valid = true;

            // -1 means no relay is chosen; that is invalid but raises no warning.
            if (tps.AssignedToRelay == -1)
            {
                valid = false;
            }
            else
            {
                // One relay is needed for each unchecked selected row.
                int numberOfUncheckedZones = NumberNotAttachedZones;
                if (tpsCombinedZones.TriggerPointSettings.TriggerSetting == SmartFrame.Modules.View.TMConfigurator.Settings.TriggerPointSettings.FromStartRelay)
                {
                    if (tps.AssignedToRelay > 64 - numberOfUncheckedZones)
                    {
                        // The warning is raised at once, and buttons are updated before returning.
                        SmartFrame.App.Manager.ErrorManager.Instance.HandleError(SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_errRelaySelection, SmartFrame.App.Manager.SwitchLevel.Warning);
                        valid = false;
                        UpdateButtons();
                        return;
                    }
                }
                else if (tpsCombinedZones.TriggerPointSettings.TriggerSetting == SmartFrame.Modules.View.TMConfigurator.Settings.TriggerPointSettings.FromStartRelayNotAssignedOnly)
                {
                    int freeRelays = 0;
                    // Counts relays not mapped elsewhere; example: 5 unchecked rows with 4 free
                    // relays is invalid.
                    for (int i = 0; i < 64; ++i)
                    {
                        // The 64 relays are held as a 4 x 16 matrix: row i / 16, column i % 16.
                        if (!tpsCombinedZones.rmRelay.Matrix.Matrix[i / 16][i % 16].MappedElsewhere)
                        {
                            ++freeRelays;
                        }
                    }
                    if (numberOfUncheckedZones > freeRelays)
                    {
                        valid = false;
                    }
                }
            }

            // The warning is raised only when a relay was chosen.
            if (!valid && tps.AssignedToRelay != -1)
            {
                SmartFrame.App.Manager.ErrorManager.Instance.HandleError(SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_errRelaySelection, SmartFrame.App.Manager.SwitchLevel.Warning);
            }

            // Buttons follow the result, and checks are turned back on.
            UpdateButtons();
            tpsCombinedZones.IsRangeSliderCheckEnabled = true;
        }

        /// <summary>
        /// Binds the template to the current sensor and zone, without a lane. Remove is hidden
        /// because the template is not stored yet.
        /// </summary>
        private void setNewTriggerProperties(TISF.TriggerSettings ts)
        {
            // The template takes the current sensor and zone and no lane.
            ts.Sensor = SelectedSensorKey;
            ts.Lane = -1;
            ts.MeasLine = SelectedZoneKey;
            RemoveBtn.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Add first, then Remove.
        /// </summary>
        protected void UpdateButtons()
        {
            updateAddBtn();
            updateRemoveBtn();
        }

        /// <summary>
        /// The finally block keeps the dialog's Add button in step on every exit.
        /// </summary>
        protected virtual void updateAddBtn()
        {
            try
            {
                // Triggers cannot be added to a mixed selection.
                if (object.Equals(activeTPS, tpsCombined))
                {
                    // The mixed editor shows this warning in place of an Add button.
                    AddBtn.Visibility = Visibility.Collapsed;
                    Description = string.Format(Properties.Resources.IW_Triggers_WarningMixedSelection, SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_Trigger);
                    return;
                }
                // Reset and read so canAddTrigger sees current sensor data.
                TMEMControl.resetSensorData(SelectedSensorKey);
                var Scd = TMEMControl.getSensorData(SelectedSensorKey);
                // A stored trigger is selected: no Add button, and its description with connection
                // is shown.
                if (selectedItemKey != newTrigger.Key)
                {
                    AddBtn.Visibility = Visibility.Collapsed;
                    if (tisf.validTriggerKey(selectedItemKey))
                    {
                        var ts = tisf.Trigger[selectedItemKey];
                        // The text ends with ConnectedObjects, for example "(S1<->Z2[3])".
                        Description = ts.ToString() + " " + ConnectedObjects(tisf, ts.Sensor, ts.MeasLine, Scd.getSensorZone(ts.MeasLine));
                    }
                    return;
                }
                TMEMConfigurator.TISF.TriggerSettings newTs = newTrigger;
                // The template needs a valid sensor and no lane.
                bool btnEnabled = tisf.validSensorKey(newTs.Sensor) && -1 == newTs.Lane;
                if (btnEnabled)
                {
                    btnEnabled = tisf.validZoneKey(newTs.MeasLine);
                    if (btnEnabled)
                    {
                        List<TISF.ZoneSettings> zonesSelected = null;
                        // The zone list is passed only for a multi-selection, so canAddTrigger can
                        // check all of them.
                        if (1 < SensorZones.SelectedItems.Count)
                        {
                            zonesSelected = new List<TISF.ZoneSettings>();
                            foreach (ZoneItemSource item in SensorZones.SelectedItems.OfType<ZoneItemSource>())
                            {
                                zonesSelected.Add(item.zone);
                            }
                        }
                        // Item1 says whether adding is allowed; Item2 is the reason shown when it
                        // is not.
                        var can = tisf.canAddTrigger(Scd, SelectedZone, newTs.TriggerPointSettings.AssignedToRelay, Master.settings.TISFConfiguration, zonesSelected);
                        btnEnabled = can.Item1;
                        Description = btnEnabled ? SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_SelectZoneAndCreateOutput : can.Item2;
                    }
                    else
                    {
                        // Names the zone by default prefix plus its key suffix.
                        Description = string.Format(SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.IWTrigger_ErrorUndefinedZone, TMEMConfigurator.TISF.ZoneSettings.DefaultNamePrefix + SmartFrame.App.Settings.Module.View.TMConfiguratorSettings.SuffixFromKey(newTs.MeasLine));
                    }
                }
                else
                {
                    // Names the sensor by default prefix plus its key.
                    Description = string.Format(SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.IWTrigger_ErrorUndefinedSensor, TMEMConfigurator.TISF.SensorSettings.DefaultNamePrefix + newTs.Sensor.ToString());
                }
                // The button is hidden rather than disabled when adding is not allowed.
                AddBtn.Visibility = btnEnabled ? Visibility.Visible : Visibility.Collapsed;
            }
            finally
            {
                // The dialog's Add button always mirrors the page's, including on early return.
                if (ZoneContextDialog != null)
                {
                    ZoneContextDialog.AddBtn.Visibility = AddBtn.Visibility;
                }
            }
        }

        protected virtual void updateRemoveBtn()
        {
            // Shown when at least one selected row is checked.
            RemoveBtn.Visibility = (NumberSelectedItems == 0) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// All 64 bits set whatever trigger is passed.
        /// </summary>
        private ulong getAvailableRelays(TISF.TriggerSettings ts)
        {
            return ~0ul;
        }

        private void rmRelay_MappingChanged(object sender, RoutedEventArgs arg)
        {
            // Events from other sources or with no visible editor are ignored.
            var btn = arg.OriginalSource as SmartFrame.WPF.Controls.MappingWrapper;
            if (btn == null || activeTPS == null)
            {
                return;
            }
            // Mapping a relay on a trigger that is not yet stored adds it at once; unmapping adds
            // nothing.
            if (activeTPS.TriggerSettings == null || !tisf.validTriggerKey(activeTPS.TriggerSettings.Key))
            { // a new trigger
                if (btn.Mapped)
                {
                    AddSelection();
                }
            }
            // The Add button follows the new mapping.
            updateAddBtn();
        }

        /// <summary>
        /// Bit n is set for each relay 0..63 used by the sensor's other triggers. The trigger
        /// itself is left out; values outside 0..63 are skipped because a 64-bit mask cannot hold
        /// them.
        /// </summary>
        private ulong getUsedRelays(TISF.TriggerSettings ts)
        {
            // Null falls back to the selected sensor with no trigger left out.
            if (ts == null)
            {
                return getUsedRelays(SelectedSensor);
            }
            ulong relays = 0;
            if (!tisf.validSensorKey(ts.Sensor))
            {
                // A trigger without a valid sensor uses no relays.
                return relays;
            }

            foreach (int item in tisf.Sensors[ts.Sensor].Triggers)
            {
                if (item == ts.Key || !tisf.validTriggerKey(item))
                {
                    continue;
                }
                var next = tisf.Trigger[item];
                int n = next.TriggerPointSettings.AssignedToRelay;
                // Only relays 0 to 63 fit in the mask.
                if (n >= 64 || n < 0)
                {
                    continue;
                }
                // Example: triggers on relays 0 and 5 give 0b100001, which is 33.
                relays |= (1ul << n);
            }
            return relays;
        }

        /// <summary>
        /// Like the trigger overload but includes every trigger of the sensor.
        /// </summary>
        private ulong getUsedRelays(TISF.SensorSettings s)
        {
            ulong relays = 0;
            if (s == null)
            {
                return relays;
            }
            foreach (var item in s.Triggers)
            {
                if (!tisf.validTriggerKey(item))
                {
                    continue;
                }
                var next = tisf.Trigger[item];
                int n = next.TriggerPointSettings.AssignedToRelay;
                if (n >= 64 || n < 0)
                {
                    continue;
                }
                relays |= (1ul << n);
            }
            return relays;
        }

        /// <summary>
        /// Editing is allowed only for a zone trigger with a valid sensor and zone and no lane. An
        /// unsaved trigger starts on app trap1.
        /// </summary>
        private void adjustTriggerPointSettingsCtrl(TMEMConfigurator.TISF.TriggerSettings ts)
        {
            // Triggers on lanes or without valid sensor and zone cannot be edited here.
            if (ts == null || !tisf.validSensorKey(ts.Sensor) || tisf.validLaneKey(ts.Lane) || !tisf.validZoneKey(ts.MeasLine))
            {
                DisabledSettings();
                return;
            }
            if (!tisf.validTriggerKey(ts.Key))
            {
                // A trigger not yet stored starts on the ETA app in both editors.
                tpsTrigger.SelectApp(SmartFrame.Modules.View.TMConfigurator.Settings.PredefinedTriggerApps.ETA);
                tpsTriggerContext.SelectApp(SmartFrame.Modules.View.TMConfigurator.Settings.PredefinedTriggerApps.ETA);
            }
            // Editing is turned on for the shown trigger.
            EnabledSettings();
        }

        /// <summary>
        /// Finds a lane for a trigger or a statistics item: its own lane when valid, otherwise its
        /// zone's reference lane; null for other items or without a control.
        /// </summary>
        protected TISF.LaneSettings LaneOfItem(object item)
        {
            if (TMEMControl == null)
            {
                return null;
            }
            int lKey = -1;
            int zKey = -1;
            TISF.TriggerSettings ts = item as TISF.TriggerSettings;
            if (ts != null)
            {
                lKey = ts.Lane;
                zKey = ts.MeasLine;
            }
            else
            {
                TISF.StatisticsSettings ss = item as TISF.StatisticsSettings;
                if (ss == null)
                {
                    return null;
                }
                lKey = ss.Lane;
                zKey = ss.MeasLine;
            }
            if (tisf.validLaneKey(lKey))
            {
                return tisf.Lanes[lKey];
            }
            if (!tisf.validZoneKey(zKey))
            {
                return null;
            }
            return tisf.getReferenceLane(tisf.Zones[zKey]);
        }

        /// <summary>
        /// Tool wizard only. Apply is emphasised when the sensor differs from the device state;
        /// Apply All is shown only with two or more sensors.
        /// </summary>
        protected void UpdateTWButtonsState()
        {
            // Only the tool wizard with a context has these buttons.
            if (!isToolWizard || Master == null || Master.contextIW == null)
            {
                return;
            }
            // Hidden rather than Collapsed, so the layout keeps the button's space with one
            // sensor.
            var visWithTwoSensors = (1 < tisf.Sensors.Count) ? System.Windows.Visibility.Visible : Visibility.Hidden;
            ApplyBtn.Visibility = System.Windows.Visibility.Visible;
            ApplyAllBtn.Visibility = visWithTwoSensors;
            TISF.CompareTISFResult cSensor, changes;
            // One comparison for the selected sensor and one over all sensors.
            Master.contextIW.GetChanges(SelectedSensorKey, out cSensor, out changes);
            // Emphasis marks settings that differ from the device.
            ApplyBtn.Emphasized = !cSensor.AreAllSettingsEqual;
            ApplyAllBtn.Emphasized = !changes.AreAllSettingsEqual;
        }

        /// <summary>
        /// The trigger is null when selectedItemKey is not stored, for example the template.
        /// </summary>
        protected virtual void CommitChange(TISF.CompareTISFResult change, string UndoRedoInfo)
        {
            CommitChange(tisf.validTriggerKey(selectedItemKey) ? tisf.Trigger[selectedItemKey] : null, change, UndoRedoInfo);
        }

        /// <summary>
        /// Relay pulse settings have no owner reference, so the owner is found by equality: first
        /// the sensor, then any trigger.
        /// </summary>
        protected void CommitChange(object s, TISF.CompareTISFResult change, string UndoRedoInfo)
        {
            var rps = s as SmartFrame.Modules.View.TMConfigurator.Settings.RelayPulseSettings;
            if (rps != null)
            { // RelayPulseControl needs special care
                // Reads SelectedSensor, so a sensor must be selected.
                if (SelectedSensor.Relays.RelayPulseSettings.Equals(rps))
                {
                    CommitChange(SelectedSensor, new TMEMConfigurator.TISF.CompareTISFResult() { HasEqualSensors = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + expRPC.Header?.ToString());
                }
                else
                {
                    // The first trigger whose pulse settings equal rps is committed.
                    foreach (var item in tisf.Trigger.Values)
                    {
                        if (item.RelayPulseSettings.Equals(rps))
                        {
                            CommitChange(item, new TMEMConfigurator.TISF.CompareTISFResult() { HasEqualTriggers = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + expRPC.Header?.ToString());
                            break;
                        }
                    }
                }
                // Pulse settings are never passed on as they are.
                return;
            }
            // The wizard context records the change and its undo text.
            Master.contextOfWizard.CommitChange(s, change, UndoRedoInfo);
            // May run off the UI thread after batch work.
            Dispatcher.Invoke(UpdateTWButtonsState);
        }

        /// <summary>
        /// Edits to the unsaved template are not committed. Combined-editor edits are committed
        /// only while the handler flag is on.
        /// </summary>
        private void OnTPS_UndoRedo(object sender, UndoRedoEventArgs args)
        {
            // Edits from other senders skip the checks below.
            var tps = sender as IWTriggerPointSettings;
            if (tps != null)
            {
                // Template edits are not stored, so there is nothing to commit.
                if (newTrigger != null && (tps.TriggerPointSettings == newTrigger.TriggerPointSettings))
                {
                    return;
                }
                // Single and context editors commit at once.
                if (!tps.Equals(tpsCombined))
                {
                    CommitChange(new TISF.CompareTISFResult(), args.Description);
                    return;
                }
            }
            // The mixed editor commits only while its handler flag is on.
            if (isCombinedTriggerSettingsHandlerEnabled)
            {
                CommitChange(new TISF.CompareTISFResult(), args.Description);
            }
        }

        private void OnSensorSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clears the info box of the last batch run.
            ResetInfo();
            // Falls back to the first valid sensor when the combo is empty.
            var activeSensors = SensorSelector.SelectedItem as TMEMConfigurator.TISF.SensorSettings ?? SensorList[0];
            if (activeSensors == null)
            {
                // No sensor: button texts and tool tips are emptied and the statistics box is
                // disabled.
                LoadBtn.BottomRowText = string.Empty;
                ApplyBtn.BottomRowText = string.Empty;
                LoadBtn.ToolTip = string.Empty;
                ApplyBtn.ToolTip = string.Empty;
                ApplyAllBtn.ToolTip = string.Empty;
                LoadAllBtn.ToolTip = string.Empty;
                StatisticsSensorParameter.Header = SmartFrame.WPF.Controls.DialogLayoutHelpers.ExpanderHeader(Properties.Resources.TWSensor_StatisticsBoxHeader);
                StatisticsSensorParameter.IsEnabled = false;
            }
            else
            {
                // Keeps the 3D picker in step with the combo, since SelectedSensorKey reads the
                // picker.
                SensorSelectCtrl.Selected = activeSensors.Key;
                LoadBtn.BottomRowText = activeSensors.HMIName;
                ApplyBtn.BottomRowText = activeSensors.HMIName;
                // Tool tips name the sensor, the zones and the page's KeyText.
                ApplyBtn.ToolTip = string.Format(Properties.Resources.str_TWType_btnApply_tt, activeSensors.HMIName, SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_Zones, KeyText);
                LoadBtn.ToolTip = string.Format(Properties.Resources.str_TWType_btnLoad_tt, activeSensors.HMIName, SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_Zones);
                ApplyAllBtn.ToolTip = string.Format(Properties.Resources.str_TWType_btnApplyAll_tt, SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_Zones);
                LoadAllBtn.ToolTip = string.Format(Properties.Resources.str_TWType_btnLoadAll_tt, SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_Zones);
                StatisticsSensorParameter.Header = SmartFrame.WPF.Controls.DialogLayoutHelpers.ExpanderHeader(activeSensors.HMIName + ": " + Properties.Resources.TWSensor_StatisticsBoxHeader);
                StatisticsSensorParameter.IsEnabled = true;
            }

            // Only the selected sensor's beam is drawn.
            foreach (TMEMConfigurator.TISF.SensorSettings item in tisf.Sensors.Values)
            {
                // Only the active sensor's beam is visible.
                TMEMControl.Settings.SetSensorBeamVisible(item.SensorNr, item == activeSensors);
            }

            TMEMControl.Invalidate();
            UpdateTWButtonsState();
            // An open dialog follows the new sensor.
            ZoneContextDialog?.Init(SelectedZone, SelectedSensor);
            // Rebuilds the zone rows for the new sensor.
            UpdateForSensor();
        }

        /// <summary>
        /// Reloads the editors for the current zone.
        /// </summary>
        private void displayCurrentlySelectedTriggerPointSettings()
        {
            SelectZone(SelectedZoneKey);
        }

        /// <summary>
        /// With an invalid sensor or zone, the template is shown. Otherwise the first trigger for
        /// this sensor and zone without a lane is used.
        /// </summary>
        protected virtual void SelectZone(int zoneKey)
        {
            if (!tisf.validSensorKey(SelectedSensorKey))
            {
                // No valid sensor: the relay pulse expander is hidden.
                expRPC.Visibility = Visibility.Collapsed;
                Select(newTrigger.Key);
                return;
            }

            if (!tisf.validZoneKey(zoneKey))
            {
                Select(newTrigger.Key);
                return;
            }

            // An open dialog follows the zone.
            ZoneContextDialog?.Init(SelectedZone, SelectedSensor);
            foreach (int item in tisf.Trigger.Keys)
            {
                // The first matching key in dictionary order is shown.
                if (!tisf.validTriggerKey(item) || SelectedSensorKey != tisf.Trigger[item].Sensor || tisf.validLaneKey(tisf.Trigger[item].Lane) || zoneKey != tisf.Trigger[item].MeasLine)
                {
                    continue;
                }
                Select(item);
                return;
            }
            // No trigger fits, so the template is shown.
            Select(newTrigger.Key);
        }

        protected virtual void OnbtnResetSelectionClicked(object sender, RoutedEventArgs e)
        {
            // Only a real button clears secondary rows.
            if (sender is Button)
            {
                clearZoneSelection();
            }
            // Row 0 must exist here.
            SelectZone(SensorZoneList[0].zone.Key);
            // Clears the info text.
            Description = null;
        }

        /// <summary>
        /// The dialog's Add button runs the page's add logic and then closes the dialog window.
        /// </summary>
        protected void AddBtnCD_Click(object sender, RoutedEventArgs e)
        {
            AddBtn_Click(sender, e);
            ZoneContextDialog.Close();
        }

        private void AddBtn_Click(object sender, RoutedEventArgs e)
        {
            // Ignores clicks while the page's Add button is hidden or disabled, which also covers
            // the dialog's mirrored button.
            if (!AddBtn.IsEnabled || AddBtn.Visibility != System.Windows.Visibility.Visible)
            {
                return;
            }
            AddSelection();
        }

        private void RemoveBtn_Click(object sender, RoutedEventArgs e)
        {
            // Ignores clicks while Remove is hidden or disabled.
            if (!RemoveBtn.IsEnabled || RemoveBtn.Visibility != System.Windows.Visibility.Visible)
            {
                return;
            }
            RemoveSelection();
        }

        /// <summary>
        /// The flag blocks reentry from the relay mapping event raised while adding. Adding saves
        /// the template, then copies its settings to one new trigger for each unchecked selected
        /// zone.
        /// </summary>
        protected virtual void AddSelection()
        {
            if (isInAddSelection)
            {
                return;
            }
            try
            {
                isInAddSelection = true;
                // Wait cursor until finally puts the arrow back.
                this.Cursor = System.Windows.Input.Cursors.Wait;
                int currentSensor = selectedItemKey;
                List<TISF.TriggerSettings> changedTrigger = new List<TISF.TriggerSettings>();
                // Only the template is stored here; a stored trigger is used as it is.
                if (selectedItemKey == newTrigger.Key)
                { // add trigger with outputs 
                    // AddTrigger rebuilds the template, so currentSensor holds the key of the
                    // saved trigger.
                    AddTrigger(newTrigger);
                    if (tisf.validTriggerKey(currentSensor))
                    {
                        // The stored trigger goes into the undo text.
                        changedTrigger.Add(tisf.Trigger[currentSensor]);
                    }
                }

                // Extra triggers are made only if the first trigger exists and some selected rows
                // are unchecked.
                if (0 < NumberNotAttachedZones && tisf.validTriggerKey(currentSensor))
                { // add missing triggers of selection
                    var ts = tisf.Trigger[currentSensor];
                    // Copied into a list, since adding triggers refreshes the rows.
                    var zones2add = SensorZones.SelectedItems.OfType<ZoneItemSource>().Where(a => !a.IsChecked).ToList();
                    int relayNumber = ts.TriggerPointSettings.AssignedToRelay;
                    foreach (var item in zones2add)
                    {
                        if (ts.TriggerPointSettings.TriggerSetting == SmartFrame.Modules.View.TMConfigurator.Settings.TriggerPointSettings.FromStartRelay)
                        {
                            // FromStartRelay uses consecutive relays: from 10, two more zones get
                            // 11 and 12.
                            ++relayNumber;
                        }
                        else if (ts.TriggerPointSettings.TriggerSetting == SmartFrame.Modules.View.TMConfigurator.Settings.TriggerPointSettings.FromStartRelayNotAssignedOnly)
                        {
                            ++relayNumber;
                            // NotAssignedOnly skips relays mapped elsewhere. Leaving from here
                            // still resets the cursor and flag in finally.
                            while (relayNumber >= 64 || activeTPS.rmRelay.Matrix.Matrix[relayNumber / 16][relayNumber % 16].MappedElsewhere)
                            {
                                // Example: from 10 with 11 mapped elsewhere, the next zone gets
                                // 12.
                                ++relayNumber;
                                if (relayNumber > 64)
                                {
                                    return;
                                }
                            }
                        }

                        // The template is rebound, takes the first trigger's settings and pulse
                        // settings, and is then moved to this zone and relay.
                        setNewTriggerProperties(newTrigger);
                        ts.TriggerPointSettings.CopyTo(newTrigger.TriggerPointSettings);
                        ts.RelayPulseSettings.CopyTo(newTrigger.RelayPulseSettings);
                        newTrigger.MeasLine = item.zone.Key;
                        newTrigger.TriggerPointSettings.AssignedToRelay = relayNumber;

                        // Saved before AddTrigger gives the template a new key.
                        int key = newTrigger.Key;
                        AddTrigger(newTrigger);
                        if (tisf.validTriggerKey(key))
                        {
                            changedTrigger.Add(tisf.Trigger[key]);
                        }
                    }
                    // Secondary rows are dropped once their triggers exist.
                    clearZoneSelection();
                }
                // One commit covers every added trigger, listing each one, e.g. count 2 for two
                // triggers.
                if (0 < changedTrigger.Count)
                {
                    string str = string.Empty;
                    foreach (TISF.TriggerSettings item in changedTrigger)
                    {
                        str += (string.IsNullOrEmpty(str) ? string.Empty : ", ") + item;
                    }
                    Root.RaiseUndoRedoEvent(SmartFrame.Basic.UndoRedoEventArgs.UndoRedoCommands.COMMIT,
                        string.Format("{0} {1} [{3}] {2}", SmartFrame.WPF.Controls.Properties.Resources.str_New, changedTrigger.Count, SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_TriggerElement, str));
                }
                // The rows show their new checked state.
                SensorZones.Items.Refresh();
                // Reloads the editors for the primary zone, which now has a trigger.
                SelectZone(SelectedZoneKey);
                setSelectionVisibility();
            }
            finally
            {
                // Runs on every exit, including the early return when relays run out.
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                isInAddSelection = false;
            }
        }

        protected virtual void RemoveSelection()
        {
            try
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                // Only runs while a stored trigger is shown.
                if (!tisf.validTriggerKey(selectedItemKey))
                {
                    return;
                }

                List<TISF.TriggerSettings> changedTrigger = new List<TISF.TriggerSettings>();
                // ToList is needed because removing triggers refreshes the list while it is being
                // iterated.
                foreach (ZoneItemSource item in SelectedItemZones.ToList())
                {
                    // Only each checked row's first trigger for this sensor is removed.
                    var tl = item.zone.getTrigger(tisf, SelectedSensorKey);
                    if (tl.Count == 0 || tl[0] == null)
                    {
                        continue;
                    }
                    changedTrigger.Add(tl[0]);
                    RemoveTrigger(tl[0].Key);
                }

                // One commit covers every removed trigger.
                if (0 < changedTrigger.Count)
                {
                    string str = string.Empty;
                    foreach (TISF.TriggerSettings item in changedTrigger)
                    {
                        str += (string.IsNullOrEmpty(str) ? string.Empty : ", ") + item;
                    }
                    Root.RaiseUndoRedoEvent(SmartFrame.Basic.UndoRedoEventArgs.UndoRedoCommands.COMMIT,
                        string.Format("{0} {1} [{3}] {2}", SmartFrame.WPF.Controls.Properties.Resources.str_removed, changedTrigger.Count, SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_TriggerElement, str));
                }

                // The auxiliary group is cleared after removal.
                ResetZoneGroup();
                setSelectionVisibility();
            }
            finally
            {
                // Arrow cursor on every exit.
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Disables the visible editor and, while it mirrors the single editor, the context editor
        /// too.
        /// </summary>
        protected virtual void DisabledSettings()
        {
            if (activeTPS != null)
            {
                activeTPS.IsEnabled = false;
            }
            if (activeTPSContext != null)
            {
                activeTPSContext.IsEnabled = false;
            }
        }
        /// <summary>
        /// Enables the visible editor and, while it mirrors the single editor, the context editor
        /// too.
        /// </summary>
        protected virtual void EnabledSettings()
        {
            if (activeTPS != null)
            {
                activeTPS.IsEnabled = true;
            }
            if (activeTPSContext != null)
            {
                activeTPSContext.IsEnabled = true;
            }
        }

        /// <summary>
        /// An empty selection is replaced with row 0; the next change event does the update.
        /// </summary>
        protected virtual void OnZoneSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marked handled so the event goes no further.
            e.Handled = true;
            if (SensorZones.SelectedItem == null)
            {
                // The next change event does the update.
                SensorZones.SelectedIndex = 0;
                return;
            }
            // The primary row decides the zone.
            var zone = (SensorZones.SelectedItem as ZoneItemSource).zone;
            // Both 3D proxies follow the primary row.
            ZoneSelectCtrl.Selected = zone.Key;
            ZoneRangeCtrl.Selected = zone.Key;
            fillZoneInfo(zone);
            // Visibility is set before SelectZone, so activeTPS is the right editor when it loads.
            setSelectionVisibility();
            SelectZone(zone.Key);
            e.Handled = true;
        }

        /// <summary>
        /// Handles unit changes, whole settings replacement, colour changes and edits to settings
        /// objects.
        /// </summary>
        public virtual void PropertyChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Unit change: labels, zone info, the dialog and every editor are refreshed.
            if (e.PropertyName.Equals("GlobalLengthUnit"))
            {
                lbUnits.Content = SmartFrame.Util.HMIUnitConverter.distanceConverter.UnitText;
                ZoneContextDialog?.Init(SelectedZone, SelectedSensor);
                fillZoneInfo(SelectedZone);
                lbWidthUnits.Content = SmartFrame.Util.HMIUnitConverter.distanceShortConverter.UnitText;
                tpsTriggerContext?.PropertyChangedHandler(sender, e);
                tpsTrigger?.PropertyChangedHandler(sender, e);
                tpsCombined?.PropertyChangedHandler(sender, e);
                tpsCombinedZones?.PropertyChangedHandler(sender, e);
            }
            else if (e.PropertyName.Equals("TISFSettings"))
            {
                // After whole settings are replaced, the editors, sensor view and template are
                // rebuilt.
                setupSelectedSettings();
                // OnSensorSelectionChanged does not read its event argument, so null is passed.
                OnSensorSelectionChanged(sender, null);
                // Rebuilds the template and reselects the trigger shown before.
                fillExisting(selectedItemKey);
            }

            if (sender is SmartFrame.App.Settings.Module.View.TMEMConfiguratorSettings)
            {
                if ("MLineColorStatistics" == e.PropertyName ||
                    "MLineColorStopbar" == e.PropertyName ||
                    "MLineColorAdvanced" == e.PropertyName ||
                    "MLineColorCombi" == e.PropertyName)
                {
                    // Colour change: every zone is redrawn.
                    foreach (var item in tisf.Zones.Values)
                    {
                        TMEMControl.zonesRenderer.Invalidate(item);
                    }
                }
            }
            else if (sender is SmartFrame.Modules.View.TMConfigurator.Settings.TriggerPointSettings ||
                sender is TMEMConfigurator.TISF.TriggerSettings ||
                sender is TMEMConfigurator.TISF.SensorSettings ||
                sender is TMEMConfigurator.TISF.MeasureZoneSettings ||
                sender is TISF.StatisticsSettings ||
                sender is SmartFrame.Modules.View.TMConfigurator.Settings.RelayPulseSettings
                )
            {
                // Deferred because the sender is still in the middle of its change.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    UpdateStatusInfo();
                    UpdateFields();
                }));
            }
        }

        /// <summary>
        /// Only the single and context editors are refreshed.
        /// </summary>
        protected virtual void UpdateFields()
        {
            tpsTriggerContext?.UpdateFields();
            tpsTrigger?.UpdateFields();
        }

        /// <summary>
        /// Ignored while loading or when no stored trigger is selected. The work is deferred to the
        /// UI queue.
        /// </summary>
        private void OnCombinedTriggerSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Ignored while loading or when no stored trigger is shown.
            if (!isCombinedTriggerSettingsHandlerEnabled || !tisf.Trigger.ContainsKey(selectedItemKey))
            {
                return;
            }
            BGWInfo.Dispatcher.BeginInvoke(new Action(() =>
            {
                SafeOnCombinedTriggerSettingsChanged(sender, args);
            }));
        }

        /// <summary>
        /// Copies one changed value from the edited trigger to each checked zone's trigger.
        /// </summary>
        private void SafeOnCombinedTriggerSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Checked again, because the trigger may be removed before the queued call runs.
            if (!tisf.Trigger.ContainsKey(selectedItemKey))
            {
                return;
            }
            var activeTrigger = tisf.Trigger[selectedItemKey];
            // Null when the sender is pulse settings; pulse property names match none of the cases
            // in the second switch, so tps is not read then.
            var tps = sender as SmartFrame.Modules.View.TMConfigurator.Settings.TriggerPointSettings;
            // Copies the edited value to every checked zone's trigger; lane triggers are left
            // alone.
            foreach (var item in SelectedItemZones)
            {
                // Index 0 assumes each checked row has a trigger for this sensor.
                var cts = item.zone.getTrigger(tisf, SelectedSensorKey)[0];
                if (tisf.Lanes.ContainsKey(cts.Lane))
                { // ignore lane triggers
                    continue;
                }
                var otps = cts.TriggerPointSettings;


                switch (args.PropertyName)
                {
                    // Pulse fields are copied only when the sender is the pulse settings of the
                    // edited trigger, so the trigger itself is not copied onto.
                    case "PulseCurveType":
                        // Copied only when the sender is the edited trigger's pulse settings, and
                        // the edited trigger is not copied onto itself.
                        if (tpsTrigger.TriggerSettings != null && tpsTrigger.TriggerSettings.RelayPulseSettings.Equals(sender) && !cts.Equals(tpsTrigger.TriggerSettings))
                        {
                            cts.RelayPulseSettings.PulseCurveType = tpsTrigger.TriggerSettings.RelayPulseSettings.PulseCurveType;
                            CommitChange(cts.RelayPulseSettings, new TMEMConfigurator.TISF.CompareTISFResult(), string.Empty);
                        }
                        break;
                    case "PulseDelay":
                        if (tpsTrigger.TriggerSettings != null && tpsTrigger.TriggerSettings.RelayPulseSettings.Equals(sender) && !cts.Equals(tpsTrigger.TriggerSettings))
                        {
                            cts.RelayPulseSettings.PulseDelay = tpsTrigger.TriggerSettings.RelayPulseSettings.PulseDelay;
                            CommitChange(cts.RelayPulseSettings, new TMEMConfigurator.TISF.CompareTISFResult(), string.Empty);
                        }
                        break;
                    case "PulsePeriod":
                        if (tpsTrigger.TriggerSettings != null && tpsTrigger.TriggerSettings.RelayPulseSettings.Equals(sender) && !cts.Equals(tpsTrigger.TriggerSettings))
                        {
                            cts.RelayPulseSettings.PulsePeriod = tpsTrigger.TriggerSettings.RelayPulseSettings.PulsePeriod;
                            CommitChange(cts.RelayPulseSettings, new TMEMConfigurator.TISF.CompareTISFResult(), string.Empty);
                        }
                        break;
                    case "PulseDuration":
                        if (tpsTrigger.TriggerSettings != null && tpsTrigger.TriggerSettings.RelayPulseSettings.Equals(sender) && !cts.Equals(tpsTrigger.TriggerSettings))
                        {
                            cts.RelayPulseSettings.PulseDuration = tpsTrigger.TriggerSettings.RelayPulseSettings.PulseDuration;
                            CommitChange(cts.RelayPulseSettings, new TMEMConfigurator.TISF.CompareTISFResult(), string.Empty);
                        }
                        break;
                    case "Extension":
                        if (tpsTrigger.TriggerSettings != null && tpsTrigger.TriggerSettings.RelayPulseSettings.Equals(sender) && !cts.Equals(tpsTrigger.TriggerSettings))
                        {
                            cts.RelayPulseSettings.Extension = tpsTrigger.TriggerSettings.RelayPulseSettings.Extension;
                            CommitChange(cts.RelayPulseSettings, new TMEMConfigurator.TISF.CompareTISFResult(), string.Empty);
                        }
                        break;
                    case "Delay":
                        if (tpsTrigger.TriggerSettings != null && tpsTrigger.TriggerSettings.RelayPulseSettings.Equals(sender) && !cts.Equals(tpsTrigger.TriggerSettings))
                        {
                            cts.RelayPulseSettings.Delay = tpsTrigger.TriggerSettings.RelayPulseSettings.Delay;
                            CommitChange(cts.RelayPulseSettings, new TMEMConfigurator.TISF.CompareTISFResult(), string.Empty);
                        }
                        break;
                }


                // Point settings fields are copied only when a sender exists.
                if (sender != null)
                {
                    switch (args.PropertyName)
                    {
                        case "PredefinedTriggerApps":
                            // The trigger app is copied over.
                            otps.PredefinedTriggerApp = tps.PredefinedTriggerApp;
                            break;
                        case "AssignedToRelay":
                            otps.AssignedToRelay = tps.AssignedToRelay;
                            break;
                        case "SpeedDir":
                            otps.SpeedDir = tps.SpeedDir;
                            break;
                        case "SpeedMin":
                            otps.SpeedMin = tps.SpeedMin;
                            // Keeps min <= max: a new min of 50 with max 40 raises max to 50.
                            otps.SpeedMax = Math.Max(otps.SpeedMax, otps.SpeedMin);
                            break;
                        case "SpeedMax":
                            otps.SpeedMax = tps.SpeedMax;
                            // Keeps min at or below max, e.g. a new max of 30 with min 40 lowers
                            // min to 30.
                            otps.SpeedMin = Math.Min(otps.SpeedMax, otps.SpeedMin);
                            break;
                        case "TimeOffsetMin":
                            otps.TimeOffsetMin = tps.TimeOffsetMin;
                            // A new min of 5 with max 3 raises max to 5.
                            otps.TimeOffsetMax = Math.Max(otps.TimeOffsetMax, otps.TimeOffsetMin);
                            break;
                        case "TimeOffsetMax":
                            otps.TimeOffsetMax = tps.TimeOffsetMax;
                            // A new max of 2 with min 4 lowers min to 2.
                            otps.TimeOffsetMin = Math.Min(otps.TimeOffsetMax, otps.TimeOffsetMin);
                            break;
                        case "VehicleClassesToUse":
                            otps.VehicleClassesToUse = tps.VehicleClassesToUse;
                            break;
                        case "VehicleClassesBits":
                            otps.VehicleClassesBits = tps.VehicleClassesBits;
                            break;
                        default:
                            break;
                    }
                }
            }

            // The mixed editor's relays follow the edited trigger.
            tpsCombined.AvailableRelays = getAvailableRelays(activeTrigger);
            tpsCombined.UsedRelays = getUsedRelays(activeTrigger);
        }

        /// <summary>
        /// Keys arrive at the wizard root. Ctrl changes group display, and Delete removes the
        /// selected triggers.
        /// </summary>
        protected void OnRootKeyDown(object source, System.Windows.Input.KeyEventArgs e)
        {
            // Ctrl changes the group display.
            if (e.Key == System.Windows.Input.Key.LeftCtrl || e.Key == System.Windows.Input.Key.RightCtrl)
            {
                setSelectionVisibility();
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Delete)
            {
                // Delete removes the triggers of the checked selected rows.
                RemoveSelection();
                e.Handled = true;
            }
            else
            {
                // Other keys go to the page's own key handling.
                base.OnKeyDown(e);
            }
        }

        protected void OnRootKeyUp(object source, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.LeftCtrl || e.Key == System.Windows.Input.Key.RightCtrl)
            {
                // Releasing Ctrl updates the group display again.
                setSelectionVisibility();
                e.Handled = true;
            }
            else
            {
                // Other keys go to the page's own key handling.
                base.OnKeyUp(e);
            }
        }
        
        private void btnSync_Click(object sender, RoutedEventArgs e)
        {
            var activeSensors = SelectedSensor;
            // Only active sensors can be synced.
            if (activeSensors == null || !activeSensors.IsActive)
            {
                return;
            }
            // Checks the hardware version first, then time sync, for active sensors only.
            var a = new BGWArguments(
                new BGWDelegate[] {
                    Helper.TISFBatchHelper.EnsureHWVersionBGW,
                    TMEMControl.statisticsRenderer.CheckTimeSyncBGW,
                },
                new BGWDelegateArguments(activeSensors)
                );
            // Completion shows the result in the info box.
            a.OnWorkCompleted = OWCSyncStatisticsBGW;
            a.Owner = Root as Window;
            a.DlgPosition = getPlaceholder(sender);
            a.FunctionsInfo = new string[]
            {
                Properties.Resources.CheckHWVersionBGW,
                Properties.Resources.TW_SyncRTCsInfo + ": " +activeSensors.HMIName
            };
            a.FunctionsStartPercentage = new int[] { 2, 20, 92 };
            // Runs the steps in the background.
            Master.BBGW.Run(a);
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            var activeSensors = SelectedSensor;
            // Only active sensors can be reset.
            if (activeSensors == null || !activeSensors.IsActive)
            {
                return;
            }
            var a = new BGWArguments(
                new BGWDelegate[] {
                    Helper.TISFBatchHelper.EnsureHWVersionBGW,
                TMEMControl.statisticsRenderer.ResetStatisticsModuleBGW
                },
                new BGWDelegateArguments(activeSensors));
            // Completion shows the result in the info box.
            a.OnWorkCompleted = OWCResetStatisticsBGW;
            a.FunctionsStartPercentage = new int[] { 2, 20, 92 };
            Master.BBGW.Run(a);
        }

        private void IWTrigger_ContextHelp(object sender, EventArgs e)
        {
            try
            {
                // Help failures are ignored.
                ShowHelp.DoShowHelp();
            }
            catch
            {
                return;
            }
        }

        private void OnshNeverShowAgainChanged(object sender, RoutedEventArgs e)
        {
            // The setting stores the opposite of the checkbox.
            Master.settings.ShowWizardHelp = !ShowHelp.NeverShowAgain;
        }

        /// <summary>
        /// The wizard stops being topmost, so the help player can appear above it.
        /// </summary>
        private void ShowHelp_ActionHook(object sender, EventArgs e)
        {
            (Root as SmartFrame.WPF.Controls.Wizard).Topmost = false;
        }

        private void ShowHelp_ErrorHook(object sender, System.IO.ErrorEventArgs e)
        {
            // A missing file names the file; other errors show the exception message.
            var fnfEx = e.GetException() as System.IO.FileNotFoundException;
            string msg = (fnfEx != null) ? String.Format(Properties.Resources.str_ShowHelp_VideoFileNotFound, fnfEx.FileName) : e.GetException().Message;
            SmartFrame.App.Manager.ErrorManager.Instance.HandleError(msg, SmartFrame.App.Manager.SwitchLevel.Warning);
        }

        /// <summary>
        /// Ordered by key so that the combo and the sensor list indices match.
        /// </summary>
        protected List<TISF.SensorSettings> getValidSensors()
        {
            // Sensors are checked in key order.
            var result = new List<TISF.SensorSettings>();
            foreach (var item in tisf.Sensors.Values.OrderBy(a => a.Key))
            {
                // check if zones are covered by this sensor
                if (0 < tisf.ZonesOfSensorBeam(item, Master).Count)
                {
                    // Added only when the beam covers at least one zone.
                    result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// Sensors whose beam covers the given zone, in dictionary order, unlike the sorted
        /// overload.
        /// </summary>
        protected List<TISF.SensorSettings> getValidSensors(TISF.ZoneSettings zs)
        {
            var result = new List<TISF.SensorSettings>();
            foreach (var item in tisf.Sensors.Values)
            {
                // check if zones are covered by this sensor
                if (tisf.ZonesOfSensorBeam(item, Master).ContainsKey(zs))
                {
                    result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// The handler is detached while rows are removed, so no intermediate selection loads the
        /// editors; the primary row stays.
        /// </summary>
        protected void clearZoneSelection()
        {
            // Detached so that removing rows does not reload the editors.
            SensorZones.SelectionChanged -= OnZoneSelectionChanged;
            var selected = SensorZones.SelectedItem as ZoneItemSource;
            // Copied into a list because rows are removed during the loop.
            foreach (ZoneItemSource to2del in SensorZones.SelectedItems.OfType<ZoneItemSource>().ToList())
            {
                if (to2del != selected)
                {
                    this.SensorZones.SelectedItems.Remove(to2del);
                }
            }
            // Reattached after the rows were removed.
            SensorZones.SelectionChanged += OnZoneSelectionChanged;
            // The group is cleared only when it has zones.
            if (AuxZonesCtrl.hasAny)
            {
                ResetZoneGroup();
            }
        }

        /// <summary>
        /// Fewer than two rows clears the group. Then every selected zone except the primary is
        /// added, and zones no longer selected are dropped.
        /// </summary>
        protected void setSelectionVisibility()
        {
            // Fewer than two rows leave no secondary zones.
            if (this.SensorZones.SelectedItems.Count < 2)
            {
                ResetZoneGroup();
            }
            foreach (ZoneItemSource item in SensorZones.SelectedItems.OfType<ZoneItemSource>())
            {
                // Every selected zone except the primary joins the group.
                if (SelectedZoneKey != item.zone.Key)
                {
                    AuxZonesCtrl.AddZone(item.zone.Key);
                }
            }
            foreach (int zKey in AuxZonesCtrl.GetZones())
            {
                // Zones no longer selected leave the group.
                if (getSelectedZoneItemSource(zKey) == null)
                {
                    AuxZonesCtrl.DelZone(zKey);
                }
            }
            // Buttons and visible editor follow the selection.
            UpdateButtons();
            setupSelectedSettings();
        }

        /// <summary>
        /// Visibility: one row shows the single editor; several rows with checked zones show the
        /// mixed editor; several rows with none checked show the zone editor.
        /// </summary>
        protected virtual void setupSelectedSettings()
        {
            // Example: 3 rows with 0 checked show the zone editor, 3 with 1 checked the mixed
            // editor, and no rows show no editor.
            int num = NumberSelectedItems;
            int numSensorZones = SensorZones.SelectedItems.Count;
            if (tpsTrigger != null)
            {
                tpsTrigger.Visibility = (1 == numSensorZones) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
            if (tpsCombined != null)
            {
                tpsCombined.Visibility = (1 < numSensorZones && 0 < num) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
            if (tpsCombinedZones != null)
            {
                tpsCombinedZones.Visibility = (1 < numSensorZones && 0 == num) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }

        /*
         * helper to show connected zones
         */
        static internal string ConnectedObjects(TMEMConfigurator.TISF.TISFSettings TISF, int sensor, int zone, int sensorZone)
        {
            // Builds text such as "(S1<->Z2[3])". The sensor and zone names appear only when their
            // keys are valid; int.MinValue omits the bracket part, and a negative value shows
            // "[-]".
            System.Text.StringBuilder result = new System.Text.StringBuilder("(");
            if (TISF.validSensorKey(sensor))
            {
                result.Append(TISF.Sensors[sensor].HMIName);
                result.Append("<");
            }
            // The dash is always written, so with neither key valid and sensorZone -1 the text is
            // "(-[-])".
            result.Append("-");
            if (TISF.validZoneKey(zone))
            {
                result.Append(">");
                result.Append(TISF.Zones[zone].HMIName);
            }
            if (int.MinValue < sensorZone)
            {
                result.Append("[");
                result.Append(0 <= sensorZone ? sensorZone.ToString() : "-");
                result.Append("]");
            }
            result.Append(")");
            return result.ToString();
        }

        /// <summary>
        /// Null resets BGWInfo through the same method: empty text, hidden and black.
        /// </summary>
        void ResetInfo(TextBox info = null)
        {
            if (info != null)
            {
                info.Text = string.Empty;
                info.Visibility = Visibility.Hidden;
                info.Foreground = System.Windows.Media.Brushes.Black;
            }
            else
            {
                ResetInfo(BGWInfo);
            }
        }

        protected void ReportInterval_ValueChanged(object sender, RoutedEventArgs e)
        {
            // Only the statistics page edits the report interval.
            if (forTriggers)
            {
                return;
            }
            ResetInfo();
            var activeSensor = SelectedSensor;
            if (activeSensor == null)
            {
                return;
            }
            // The dialog's slider is used while the dialog is open.
            float v = Convert.ToSingle((ZoneContextDialog != null) ? ZoneContextDialog.ReportInterval.Value : ReportInterval.Value);
            // Slider changes below 0.2 are ignored so that small jitter does not create undo
            // steps.
            if (Math.Abs(activeSensor.ReportInterval - v) < 0.2)
            {
                // Example: 5.0 to 5.1 is ignored, 5.0 to 5.3 is committed.
                return;
            }
            // The value is stored, then committed as a sensor statistics change.
            activeSensor.ReportInterval = v;
            CommitChange(SelectedSensor, new TMEMConfigurator.TISF.CompareTISFResult() { HasEqualSensorStatisticsSettings = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + Properties.Resources.TWSensor_StatisticsBoxHeader);
        }

        /// <summary>
        /// ToList is needed because removal changes the dictionaries. Entries whose sensor cannot
        /// see the zone, or that have no sensor data, are removed.
        /// </summary>
        private void CheckRemoveInvalidZoneAssignment()
        {
            // Copied into a list, since removal changes the dictionary.
            foreach (TMEMConfigurator.TISF.TriggerSettings item in tisf.Trigger.Values.ToList())
            {
                var sensorData = TMEMControl.getSensorData(item.Sensor);
                // Missing sensor data counts as -1; any value below 0 removes the trigger.
                if ((sensorData?.getSensorZone(item.MeasLine) ?? -1) < 0)
                {
                    Master.removeTrigger(item.Key);
                }
            }
            foreach (TMEMConfigurator.TISF.StatisticsSettings item in tisf.Statistics.Values.ToList())
            {
                var sensorData = TMEMControl.getSensorData(item.Sensor);
                if ((sensorData?.getSensorZone(item.MeasLine) ?? -1) < 0)
                {
                    // Statistics entries follow the same rule.
                    Master.removeStatistics(item.Key);
                }
            }
        }

        private void OnLoadBtnClicked(object sender, RoutedEventArgs e)
        {
            // LoadAll means every active sensor; otherwise the selected one.
            var sensors = GetSensorsForBatch(sender == LoadAllBtn);
            if (sensors == null || sensors.Length == 0)
            {
                return;
            }
            // Clears old load data before the chain reads the devices again.
            TMEMControl.resetSensorLoadData();
            BGWDelegate[] bgwChain = new BGWDelegate[]
            {
                Helper.TISFBatchHelper.EnsureHWVersionBGW,
                Helper.TISFBatchHelper.LoadSensorSettingsPreFillPrerequisitesBGW,
                LoadSettingsPreFillBGW,
                LoadSettingsFillBGW
            };
            // The array is passed as an object array for the argument constructor.
            object[] objSensors = sensors;
            // Chain steps run in order, then the final batch.
            var a = new BGWArguments(bgwChain, new BGWDelegateArguments(objSensors));
            a.OnWorkCompleted = OWCLoadBGW;
            // LoadSettingsGetBGW runs after the chain.
            a.OnFinalBatch = LoadSettingsGetBGW;
            a.Owner = Root as Window;
            // The progress dialog is placed at the bottom of the page.
            a.DlgPosition = getPlaceholder();
            a.FunctionsInfo = new string[]
            {
                Properties.Resources.CheckHWVersionBGW,
                Properties.Resources.IWRelays_bgwLoad_0
            };
            // Progress percentage at which each step starts, with one entry per chain step plus
            // the final batch.
            a.FunctionsStartPercentage = new int[] { 2, 5, 10, 15, 90 };
            Master.BBGW.Run(a);
        }

        /// <summary>
        /// First pass over the sensors; an exception ends it and its message is returned, while
        /// empty means success.
        /// </summary>
        protected virtual string LoadSettingsPreFillBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null)
            {
                return string.Empty;
            }

            var sensorList = Context.Sensors;
            try
            {
                foreach (var item in sensorList)
                {
                    // Reads values, then prefills zones and triggers for each sensor.
                    Master.tisfBatchHelper.loadSensorSettings_GetValues(item.Key);
                    Master.tisfBatchHelper.loadMeasureZoneSettings_PreFill(item.Key);
                    Master.tisfBatchHelper.loadTriggerSettings_PreFill(item.Key);
                }

            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return string.Empty;
        }

        /// <summary>
        /// Second pass, filling zones and triggers; an exception message is returned, while empty
        /// means success.
        /// </summary>
        protected virtual string LoadSettingsFillBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null)
            {
                return string.Empty;
            }

            var sensorList = Context.Sensors;
            try
            {
                foreach (var item in sensorList)
                {
                    Master.tisfBatchHelper.loadSensorSettings_GetValues(item.Key);
                    Master.tisfBatchHelper.loadMeasureZoneSettings_Fill(item.Key);
                    Master.tisfBatchHelper.loadTriggerSettings_Fill(item.Key);
                }

            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return string.Empty;
        }

        /// <summary>
        /// Runs on the worker. Values are read there, and commits run on the UI thread through
        /// Invoke. Handlers stay off until OWCLoadBGW turns them on again.
        /// </summary>
        protected virtual string LoadSettingsGetBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            string result = string.Empty;
            if (Context == null)
            {
                return result;
            }
            // Sensor positions are not updated by this load, though all positions are handled.
            Master.tisfBatchHelper.DoUpdateSensorPosition = false;
            Master.tisfBatchHelper.SensorPostionsToHandle = Helper.TISFBatchHelper.SensorPostionsFlags.All;
            foreach (var item in Context.Sensors)
            {
                // Reads zone and trigger values for every sensor first.
                Master.tisfBatchHelper.loadMeasureZoneSettings_GetValues(item.Key);
                Master.tisfBatchHelper.loadTriggerSettings_GetValues(item.Key);
            }

            // Checks and handlers stay off until OWCLoadBGW turns them back on.
            tpsTrigger.IsRangeSliderCheckEnabled = false;
            tpsTriggerContext.IsRangeSliderCheckEnabled = false;
            isCombinedTriggerSettingsHandlerEnabled = false;

            foreach (var item in Context.Sensors)
            {
                TISF.SensorSettings sensor = item;
                // Load and sensor data are read on the worker.
                Master.form.MDXControl.getSensorLoadData(sensor.Key);
                Master.form.MDXControl.getSensorData(sensor.Key);
                BGWInfo.Dispatcher.Invoke(new Action(() =>
                {
                    // Commits run on the UI thread through Invoke.
                    result = Master.tisfBatchHelper.loadMeasureZoneSettings_CommitValues(sensor.Key);
                    if (!string.IsNullOrEmpty(result))
                    {
                        result += Environment.NewLine;
                    }
                    result += Master.tisfBatchHelper.loadTriggerSettings_CommitValues(sensor.Key);
                    // Refreshes editors and selection after each sensor's commit.
                    setupSelectedSettings();
                    SelectZone(SelectedZoneKey);
                    fillExisting(selectedItemKey);
                    tpsTrigger.UpdateControls();
                    tpsTriggerContext.UpdateControls();
                }));
            }
            return result;
        }

        /// <summary>
        /// Load button top text, the element name, then the LoadAll or Load bottom text depending
        /// on the count.
        /// </summary>
        protected virtual string getUndoInfo(List<TMEMConfigurator.TISF.SensorSettings> sList)
        {
            return LoadBtn.TopRowText + " " + SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_TriggerElement + " " +
                    ((1 < sList.Count) ? LoadAllBtn.BottomRowText : LoadBtn.BottomRowText);
        }

        private void OWCLoadBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context, string Result)
        {
            if (Context != null)
            {
                // Read on the UI thread because it uses button texts.
                string undoInfo = BGWInfo.Dispatcher.Invoke(new Func<List<TMEMConfigurator.TISF.SensorSettings>, string>(getUndoInfo), Context.Sensors) as string;
                // One sensor is committed with its undo text; several produce a single undo entry.
                if (Context.Sensors.Count == 1)
                {
                    // One sensor: committed with its undo text.
                    CommitChange(Context.Sensors[0], new TMEMConfigurator.TISF.CompareTISFResult(), undoInfo);
                }
                else
                {
                    // Several sensors: one COMMIT undo entry.
                    Root.RaiseUndoRedoEvent(SmartFrame.Basic.UndoRedoEventArgs.UndoRedoCommands.COMMIT, undoInfo);
                }
            }
            // Shows the load result in the info box.
            BatchBackgroundWorker.OnWorkCompleted(BGWInfo, SmartFrame.WPF.Controls.Properties.Resources.btnLoadText, Result);
            // Only the trigger page turns checks back on.
            if (forTriggers)
            {
                tpsTrigger.IsRangeSliderCheckEnabled = true;
                tpsTriggerContext.IsRangeSliderCheckEnabled = true;
                isCombinedTriggerSettingsHandlerEnabled = true;
            }
        }

        /// <summary>
        /// Example: a 600 by 400 page gives a rectangle at (183, 367) sized 592 by 83.
        /// </summary>
        private Rect getPlaceholder(object sender)
        {
            return new Rect(new Point(183, this.ActualHeight - 33), new Size(this.ActualWidth - 8, 83));
        }

        // statistics
        private void OWCLoadStatisticsBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context, string Result)
        {
            // Several sensors each commit with the no-undo marker, followed by one COMMIT.
            if (Context != null)
            {
                TMEMConfigurator.TISF.InvertedCompareTISFResult changed = new TMEMConfigurator.TISF.InvertedCompareTISFResult() { HasEqualSensorStatisticsSettings = false };
                string undoInfo = SmartFrame.WPF.Controls.Properties.Resources.btnLoadText + " " + SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.TWSensor_StatisticsBoxHeader;
                if (Context.Sensors.Count == 1)
                {
                    CommitChange(Context.Sensors[0], changed, undoInfo);
                }
                else
                {
                    foreach (TMEMConfigurator.TISF.SensorSettings sensor in Context.Sensors)
                    {
                        CommitChange(sensor, changed, "#noUndoRedoEvent");
                    }
                    Root.RaiseUndoRedoEvent(SmartFrame.Basic.UndoRedoEventArgs.UndoRedoCommands.COMMIT, undoInfo);
                }
            }
            BatchBackgroundWorker.OnWorkCompleted(BGWInfo, SmartFrame.WPF.Controls.Properties.Resources.btnLoadText, Result);
        }

        private void OWCApplyStatisticsBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context, string Result)
        {
            // Commits only after a run with no error text.
            if (string.IsNullOrWhiteSpace(Result) && Context != null)
            {
                foreach (TMEMConfigurator.TISF.SensorSettings sensor in Context.Sensors)
                {
                    CommitChange(sensor, new TMEMConfigurator.TISF.InvertedCompareTISFResult() { HasEqualSensorStatisticsSettings = false }, "#noUndoRedoEvent");
                }
            }
            BatchBackgroundWorker.OnWorkCompleted(BGWInfo, SmartFrame.WPF.Controls.Properties.Resources.btnApplyText, Result);
        }

        private void OWCSyncStatisticsBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context, string Result)
        {
            // Shows the sync result in the info box.
            BatchBackgroundWorker.OnWorkCompleted(BGWInfo, Properties.Resources.btnSyncStatisticsModule_Text, Result);
        }

        private void OWCResetStatisticsBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context, string Result)
        {
            // Shows the reset result in the info box.
            BatchBackgroundWorker.OnWorkCompleted(BGWInfo, Properties.Resources.btnResetStatisticsModule_Text, Result);
        }

        private void OnApplyBtnClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // ApplyAll means every active sensor; otherwise the selected one.
                TMEMConfigurator.TISF.SensorSettings[] sensors = GetSensorsForBatch(sender == ApplyAllBtn);
                if (sensors == null || !sensors.Any())
                {
                    return;
                }

                foreach (var item in sensors)
                {
                    // Relays are fitted to the connection before devices are collected; sensor
                    // data is then reset so that it is recomputed.
                    TMEMControl.getSensorData(item.Key)?.adjustRelaysToConnection(tisf);
                }

                // Devices are collected after relays were fitted to the connection.
                var objSensors = tisf.GetDevicesForSensors(sensors);

                foreach (var item in sensors)
                {
                    // Sensor data is reset so it is recomputed.
                    TMEMControl.resetSensorData(item.Key);
                }

                BGWArguments a = new BGWArguments(
                    new BGWDelegate[]
                    {
                        Helper.TISFBatchHelper.EnsureHWVersionBGW,
                        Helper.TISFBatchHelper.LoadComHubIDFillBGW,
                        Helper.TISFBatchHelper.LoadComHubIDGetBGW,
                        Helper.TISFBatchHelper.ApplySensorPositionBGW,
                        Helper.TISFBatchHelper.LoadCheckSensorFixedParametersBGW,
                        Helper.TISFBatchHelper.ApplySensorSettingsBGW,
                        Helper.TISFBatchHelper.ApplyTMIBSettingsBGW,
                        Helper.TISFBatchHelper.DeactivateDebugBGW
                    },
                    new BGWDelegateArguments(
                        objSensors
                        )
                );
                a.OnWorkCompleted = OWCApplyBGW;
                // Saving to the devices is the final batch.
                a.OnFinalBatch = Helper.TISFBatchHelper.SaveParameterToDevicesBGW;
                a.Owner = Root as Window;
                a.DlgPosition = getPlaceholder();
                a.FunctionsInfo = new string[]
                {
                    Properties.Resources.CheckHWVersionBGW,
                    Properties.Resources.str_QueryTMIB,
                    Properties.Resources.str_QueryTMIB,
                    Properties.Resources.IWRelays_bgwApply_0
                };
                a.FunctionsStartPercentage = new int[] { 2, 5, 6, 7, 10, 12, 80, 92, 97 };
                // Runs the steps in the background; failures while setting up are ignored.
                Master.BBGW.Run(a);
            }
            catch
            {
            }
        }

        protected virtual void OWCApplyBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context, string Result)
        {
            // Commits only after a run with no error text.
            if (string.IsNullOrWhiteSpace(Result) && Context != null)
            {
                foreach (var item in Context.Sensors)
                {
                    Master.contextIW.CommitChange(item, null, "#noUndoRedoEvent");
                }
            }
            // Buttons are refreshed on the UI thread.
            Dispatcher.Invoke(UpdateTWButtonsState);
            // Shows the apply result in the info box.
            BatchBackgroundWorker.OnWorkCompleted(BGWInfo, SmartFrame.WPF.Controls.Properties.Resources.btnApplyText, Result);
        }

        /// <summary>
        /// All means active sensors only. Single means the selected sensor, even if inactive; null
        /// when none is selected.
        /// </summary>
        private TMEMConfigurator.TISF.SensorSettings[] GetSensorsForBatch(bool all)
        {
            if (all)
            {
                // Inactive sensors are left out.
                return tisf.Sensors.Values.Where(a => a.IsActive).ToArray();
            }
            int key = SelectedSensorKey;
            // An unknown key gives null.
            if (tisf.Sensors.ContainsKey(key))
            {
                TMEMConfigurator.TISF.SensorSettings sensor = tisf.Sensors[key];
                if (sensor != null)
                {
                    return new TMEMConfigurator.TISF.SensorSettings[] { sensor };
                }
            }
            return null;
        }

        /// <summary>
        /// Same as the sender overload but 35 above the bottom, e.g. (183, 365) on a page 400 high.
        /// </summary>
        private Rect getPlaceholder()
        {
            return new Rect(new Point(183, this.ActualHeight - 35), new Size(this.ActualWidth - 8, 83));
        }
    }
}
