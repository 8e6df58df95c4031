/*
 * Lets the user edit traffic lanes in a wizard page over a rendered scene. The constructor creates
 * pointer-control proxies for lane selection, lane parameters, an auxiliary lane group and
 * rectangle selection. OnPageEnter registers them, plus a lazily created add-lane proxy, with
 * TMEMControl.HMIControls, and OnPageLeave removes them again. Their Execute events run Execute*
 * methods that change LaneSettings in the TISF settings. Edits to the selected (primary) lane are
 * copied to the lanes of the auxiliary group, and a "sticky" dependency tree built from lane
 * geometry re-snaps neighbouring group lanes when widths or nodes change. Changes reach undo/redo
 * and lane assignment through CommitChange, and background batches load lane settings from, or
 * apply settings to, the active sensors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Threading;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Util;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator {
    /// <summary>
    /// Interaktionslogik för IWLanesZones.xaml
    /// </summary>
    public partial class IWLanesZones : SmartFrame.WPF.Controls.WizardPage {
        /// <summary>
        /// Placeholder lane behind the "create lane" entry. fillExistingLanes gives it the next
        /// free lane key and appends it to Selector while the lane count is below MaxLanesNumber.
        /// When selectedLane equals newLane.Key, no real lane is selected.
        /// </summary>
        LaneSettings newLane = new LaneSettings();
        /// <summary>
        /// Key of the primary lane. fillExistingLanes sets it to -1 before calling Select, so
        /// Select's same-key early return cannot skip the refresh of a rebuilt list.
        /// </summary>
        int selectedLane = -1;

        /// <summary>
        /// Created lazily in OnPageEnter and not in the constructor, so it stays null until the
        /// page is first entered. Dispose, OnPageLeave and updateAddControl check for null before
        /// using it.
        /// </summary>
        private LaneAddProxy AddLaneCtrl;
        private LaneSelectProxy LaneSelectCtrl;
        private AuxLanesProxy AuxLanesCtrl;
        private LaneParameterProxy LaneCtrl;
        private RectSelectProxy GroupSelectCtrl;
        MeasureZoneSettings _defMZS = new MeasureZoneSettings();

        /// <summary>
        /// Points of the segment selected in SegmentList, converted to the short display unit.
        /// OnPageEnter binds it to PointList, and fillPointList and updatePointData rebuild or
        /// patch it.
        /// </summary>
        ObservableList<BindablePoint> SegmentPointList = new ObservableList<BindablePoint>();
        /// <summary>
        /// One text row per lane segment, naming its predecessor and successor segments, bound to
        /// SegmentList.
        /// </summary>
        ObservableList<string> Segments = new ObservableList<string>();

        /// <summary>
        /// Mirrors rbChangeWidth. When true, width edits pass their width difference to
        /// AdjustOnDependencies so that dependent lanes change width too; when false, they pass 0
        /// and dependent lanes only re-snap their positions.
        /// </summary>
        private bool StickedLanesWidthAndShift = true;

        /// <summary>
        /// Tolerance in degrees for treating a straight lane as axis-aligned. With 5, a lane at 3°
        /// or 177° counts as horizontal and one at 88° as vertical, but 10° or 80° does not count
        /// as either.
        /// </summary>
        private const double maxAlignDiff = 5d;
        /// <summary>
        /// Opacity given to a field whose value differs between the primary lane and some group
        /// lane, so the user can see that the group does not share this value.
        /// </summary>
        private const double fieldOpacityForUnequal = 0.6;
        /// <summary>
        /// Opacity of a field when no group is active or every group lane matches the primary lane
        /// within the field's tolerance.
        /// </summary>
        private const double fieldOpacityForExclusiveOrEqual = 1d;

        private MDXTMEMControl TMEMControl;

        private View_TMEMConfigurator Master;

        /// <summary>
        /// False on this page. OnNext and UpdateTWButtonsState act only when it is true, so a
        /// subclass that overrides it gets the coverage check, the jump to the confirmation page
        /// and the load/apply buttons.
        /// </summary>
        protected virtual bool isToolWizard {
            get { return false; }
        }

        protected TISFSettings tisf {
            get { return TMEMControl?.Settings?.TISF; }
        }

        private LanesRenderer lanesRenderer {
            get { return TMEMControl?.lanesRenderer; }
        }

        private LaneSettings selectedLaneSettings {
            // Null when tisf is null, when selectedLane is the placeholder key or when the key is
            // not a current lane. Callers use that null to tell "real lane selected" apart from
            // newLane.
            get { return tisf?.validLaneKey(selectedLane) ?? false ? tisf.Lanes[selectedLane] : null; }
        }

        public App.Settings.Module.View.TMEMConfiguratorSettings.ZonePopulationModes ZoneFlag {
            // Falls back to ZoneWithAssignment when the control or its settings are not available.
            // AddLane copies zones unless the mode is Disabled.
            get { return TMEMControl?.Settings?.ZonePopulationMode ??
                App.Settings.Module.View.TMEMConfiguratorSettings.ZonePopulationModes.ZoneWithAssignment; }
        }

        /// <summary>
        /// Control that HMIControls had selected before this page took over, put back in
        /// OnPageLeave.
        /// </summary>
        private ControlProxy oldSelected;

        /// <summary>
        /// Previous LaneParameterProxy action. When a Refresh arrives, LaneControl_Execute reads it
        /// to decide whether to commit one undo step and how to label it, so a drag that sends many
        /// SetPosition events is committed once.
        /// </summary>
        private LaneParameterProxy.Data lastActionData;
        
        /// <summary>
        /// Builds the proxies and hooks their Execute events, but does not add them to HMIControls;
        /// OnPageEnter does that. Both unit inputs forward LostFocus and KeyUp to Input_LostFocus,
        /// so a typed width or length is applied on every key release as well as when focus leaves.
        /// </summary>
        public IWLanesZones(View_TMEMConfigurator Master) {
            this.Master = Master;

            TMEMControl = Master.form.MDXControl;

            InitializeComponent();

            KeyText = Properties.Resources.str_IWLanesZones_KeyText;
            Title = Properties.Resources.str_IWLanesZones_Title;
            Subtitle = Properties.Resources.str_IWLanesZones_Subtitle;
            ShowHelp.FileName = EMCONSTS.VIDEOFILENAME_LANES;
            ShowHelp.ActionHook += ShowHelp_ActionHook;
            ShowHelp.ErrorHook += ShowHelp_ErrorHook;

            LaneSelectCtrl = new LaneSelectProxy(TMEMControl);

            LaneSelectCtrl.Execute += LaneSelectControl_Execute;
            LaneSelectCtrl.Visible = true;
            LaneSelectCtrl.Active = true;
            LaneSelectCtrl.SelectedState = ControlPoint.States.SelectedIdle;
            LaneSelectCtrl.NormalState = ControlPoint.States.SelectedIdle;

            AuxLanesCtrl = new AuxLanesProxy(TMEMControl);
            AuxLanesCtrl.Visible = true;

            LaneCtrl = new LaneParameterProxy(TMEMControl);

            LaneCtrl.Execute += LaneControl_Execute;
            LaneCtrl.Visible = true;
            LaneCtrl.Active = true;

            GroupSelectCtrl = new RectSelectProxy(TMEMControl);

            GroupSelectCtrl.Execute += GroupSelectControl_Execute;
            // The rectangle selection reports only LaneSettings objects, which
            // GroupSelectControl_Execute casts back to lanes.
            GroupSelectCtrl.TypesToSelect = new List<Type>() {typeof(LaneSettings)};
            // With ImmediateMode set, the rectangle proxy reports its items as the user drags, so
            // the group changes while the rectangle is drawn.
            GroupSelectCtrl.ImmediateMode = true;

            LaneWidth.Init(string.Empty,
                SmartFrame.WPF.Controls.Properties.Resources.str_width,
                HMIUnitConverter.distanceShortConverter.UnitText);

            LaneWidth.MinWidth = 0;
            LaneWidth.Postfix.MinWidth = 18;
            LaneWidth.Input.MinWidth = 35;
            LaneWidth.Input.Width = 35;

            LaneLength.Init(string.Empty,
                SmartFrame.WPF.Controls.Properties.Resources.str_length,
                HMIUnitConverter.distanceShortConverter.UnitText);

            LaneLength.MinWidth = 0;
            LaneLength.Postfix.MinWidth = 18;
            LaneLength.Input.MinWidth = 35;
            LaneLength.Input.Width = 35;
            LaneLength.Input.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;

            LaneWidth.Input.LostFocus += Input_LostFocus;
            LaneWidth.Input.KeyUp += Input_LostFocus;

            LaneLength.Input.LostFocus += Input_LostFocus;
            LaneLength.Input.KeyUp += Input_LostFocus;

            Focusable = true;

            TMEMControl.Settings.DistanceStringDrawingSpace = 60;

            LaneBox.Header = DialogLayoutHelpers.ExpanderHeader(Properties.Resources.str_TWPolygons_CoordinatesHeader);
            StickyParameter.Header = DialogLayoutHelpers.ExpanderHeader(Properties.Resources.IW_LanesGroupOptionsHeader);

            Selector.ToolTip = string.Format(Properties.Resources.ttstr_SelectElement,
                SmartFrameConfigurator.Properties.Resources.stringLane);
            LaneName.ToolTip = string.Format(Properties.Resources.ttstr_HMIName,
                SmartFrameConfigurator.Properties.Resources.stringLane);
            AddBtn.ToolTip = string.Format(Properties.Resources.ttstr_Create,
                SmartFrameConfigurator.Properties.Resources.stringLane);
            RemoveBtn.ToolTip = string.Format(Properties.Resources.ttstr_Remove,
                SmartFrameConfigurator.Properties.Resources.stringLane);
            AddPointBtn.ToolTip = string.Format(Properties.Resources.ttstr_Create,
                SmartFrame.WPF.Controls.Properties.Resources.str_Node);
            RemovePointBtn.ToolTip = string.Format(Properties.Resources.ttstr_Remove,
                SmartFrame.WPF.Controls.Properties.Resources.str_Node);
            UnknownLane.Text = string.Format(Properties.Resources.ttstr_Create,
                SmartFrameConfigurator.Properties.Resources.stringLane);
        }


        /// <summary>
        /// Unsubscribes each handler before disposing its proxy, then sets the fields to null, so
        /// events cannot reach this page once it is torn down. It also clears the bound lists and
        /// drops the links to TMEMControl and Master before calling the base Dispose.
        /// </summary>
        public override void Dispose() {
            if (null != ShowHelp) {
                ShowHelp.ActionHook -= ShowHelp_ActionHook;
                ShowHelp.ErrorHook -= ShowHelp_ErrorHook;
                ShowHelp = null;
            }
            if (null != LaneCtrl) {
                LaneCtrl.Execute -= LaneControl_Execute;
                LaneCtrl.Dispose();
            }

            LaneCtrl = null;

            if (null != AddLaneCtrl) {
                AddLaneCtrl.Execute -= AddLaneControl_Execute;
                AddLaneCtrl.Dispose();
            }

            AddLaneCtrl = null;
            
            if (null != LaneSelectCtrl) {
                LaneSelectCtrl.Execute -= LaneSelectControl_Execute;
                LaneSelectCtrl.Dispose();
            }

            LaneSelectCtrl = null;
            AuxLanesCtrl?.Dispose();
            AuxLanesCtrl = null;

            if (null != GroupSelectCtrl) {
                GroupSelectCtrl.Execute -= GroupSelectControl_Execute;
                GroupSelectCtrl.Dispose();
            }

            GroupSelectCtrl = null;

            if (null != newLane) {
                newLane.Dispose();
            }

            newLane = null;

            if (null != _defMZS) {
                _defMZS.Dispose();
            }

            _defMZS = null;

            if (null != SegmentPointList) {
                SegmentPointList.Clear();
            }

            SegmentPointList = null;

            if (null != Segments) {
                Segments.Clear();
            }

            Segments = null;

            TMEMControl = null;
            Master = null;

            base.Dispose();
        }

        [Conditional("LOG_CTOR")]
        private void LogCtor() {
            ErrorManager.Warning(string.Format("{0}.{1} ctor({2}) from : {3}", GetType().Name, InstID, Master != null, Environment.StackTrace));
        }

        [Conditional("LOG_DISPOSE")]
        private void LogDispose() {
            ErrorManager.Warning(string.Format("{0}.{1} of Wizard.{3} disposed from : {2}", GetType().Name, InstID, Environment.StackTrace, (Root as Wizard)?.InstID ?? -1));
        }

        public int InstID = CompareUtils.GetLUID();

        /// <summary>
        /// Hover information comes from TMEMControl; this page adds nothing of its own.
        /// </summary>
        public override object getMouseInfo(System.Drawing.Point at) {
            return TMEMControl.getMouseInfo(at);
        }

        public override bool hasMouseInfo {
            get {
                return true;
            }
        }

        /* Events */

        public override void OnPageEnter() {
            // Entering the page first sets help visibility, creates the add proxy when needed and
            // registers all proxies with HMIControls, making LaneCtrl the selected control. It
            // then fills the lanes, binds the lists and subscribes to unit, key, control-property
            // and context-help events. A synthetic GlobalLengthUnit event sets the unit labels.
            // Finally it refreshes the button states, redraws and resets undo/redo so that history
            // starts at this page.
            ShowHelp.Visibility = Master.settings.ShowWizardHelp && ShowHelp.ValidHelp
                ? Visibility.Visible
                : Visibility.Collapsed;

            // The add proxy is built here once and reused on later entries, since OnPageLeave only
            // unregisters it.
            if (null == AddLaneCtrl) {
                AddLaneCtrl = new LaneAddProxy(TMEMControl);
                AddLaneCtrl.Execute += AddLaneControl_Execute;
                AddLaneCtrl.Visible = true;
                AddLaneCtrl.Active = true;
            }

            LaneCtrl.initDX3D(TMEMControl);
            TMEMControl.HMIControls.Add(LaneCtrl);

            if (null != AddLaneCtrl) {
                // Node adding is turned off in the parameter proxy whenever the add proxy exists,
                // which leaves node creation to the page buttons.
                LaneCtrl.allowAddNodes = false;
                AddLaneCtrl.initDX3D(TMEMControl);
                TMEMControl.HMIControls.Add(AddLaneCtrl);
            }
            TMEMControl.HMIControls.Add(LaneSelectCtrl);
            AuxLanesCtrl.initDX3D(TMEMControl);
            TMEMControl.HMIControls.Add(AuxLanesCtrl);

            GroupSelectCtrl.initDX3D(TMEMControl);
            TMEMControl.HMIControls.Add(GroupSelectCtrl);

            // Stored so that OnPageLeave can hand the selection back to whatever control owned it
            // before.
            oldSelected = TMEMControl.HMIControls.Selected;
            TMEMControl.HMIControls.Selected = LaneCtrl;

            // Resets field opacities using the placeholder lane and the current group before any
            // lane is selected.
            UpdateAuxFields(newLane, AuxLanesCtrl.GetLanesSettings());

            // With -1, fillExistingLanes selects the first lane in tisf.Lanes, or newLane when
            // there are no lanes.
            fillExistingLanes(-1);

            PointList.ItemsSource = SegmentPointList;
            SegmentList.ItemsSource = Segments;
            
            App.Manager.SettingsManager.Instance.AppSettings.GlobalUnitSettings.PropertyChanged += PropertyChangedHandler;
            (Root as Window).KeyDown += IWLaneZones_KeyDown;
            TMEMControl.PropertyChanged += PropertyChangedHandler;
            (Root as Wizard).ContextHelp += IWLanesZones_ContextHelp;

            // Calls the handler directly with the unit property name so that the postfix labels
            // and the displayed values match the current length unit.
            PropertyChangedHandler(null, new PropertyChangedEventArgs("GlobalLengthUnit"));

            // Restores the sticky-mode radio button from the field, because the button is not
            // bound to it.
            rbChangeWidth.IsChecked = StickedLanesWidthAndShift;

            resetBGWInfo();
            UpdateTWButtonsState();
            updateAddControl();

            // The page fills its host, so the vertical scroll bar of a ScrollViewer parent is
            // switched off.
            if (null != Parent && Parent is ScrollViewer)
            {
                (Parent as ScrollViewer).VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            }

            TMEMControl.Invalidate();

            // Clears undo/redo history so that no step can reach edits made on other pages.
            Root.RaiseUndoRedoEvent(UndoRedoEventArgs.UndoRedoCommands.RESET, "IWLanesZone OnPageEnter");

            base.OnPageEnter();
        }

        public override bool OnPageLeaving() {
            // Runs the coverage check unless the wizard is closing, then leaves the decision to
            // the base page.
            if (!Root.isClosing) Master.CheckCoverage();

            return base.OnPageLeaving();
        }
        public override void OnPageLeave() {
            // Mirrors OnPageEnter in reverse. It unsubscribes every event, restores the earlier
            // selected control, clears the lane group before the group proxy is removed, and
            // deinitialises and unregisters each proxy. It then detaches the list sources, resets
            // undo/redo and clears oldSelected.
            TMEMControl.PropertyChanged -= PropertyChangedHandler;
            (Root as Window).KeyDown -= IWLaneZones_KeyDown;
            (Root as Wizard).ContextHelp -= IWLanesZones_ContextHelp;
            
            App.Manager.SettingsManager.Instance.AppSettings.GlobalUnitSettings.PropertyChanged -= PropertyChangedHandler;

            TMEMControl.HMIControls.Selected = oldSelected;
            TMEMControl.HMIControls.Remove(LaneSelectCtrl);
            // ResetLaneGroup runs while AuxLanesCtrl is still registered, so the group proxy and
            // the sticky options are cleared before it is removed.
            ResetLaneGroup();
            AuxLanesCtrl.deInitDX3D(TMEMControl);
            TMEMControl.HMIControls.Remove(AuxLanesCtrl);

            if (null != AddLaneCtrl) {
                AddLaneCtrl.deInitDX3D(TMEMControl);
                TMEMControl.HMIControls.Remove(AddLaneCtrl);
            }

            LaneCtrl.deInitDX3D(TMEMControl);
            TMEMControl.HMIControls.Remove(LaneCtrl);

            // The rectangle proxy is reset first, so a half-drawn rectangle does not remain when
            // the page is entered again.
            GroupSelectCtrl.Reset();
            GroupSelectCtrl.deInitDX3D(TMEMControl);
            TMEMControl.HMIControls.Remove(GroupSelectCtrl);

            // Detaching the sources keeps the bound lists from being refreshed while the page is
            // not shown.
            PointList.ItemsSource = null;
            SegmentList.ItemsSource = null;

            UpdateAuxFields(newLane, AuxLanesCtrl.GetLanesSettings());

            TMEMControl.Invalidate();

            Root.RaiseUndoRedoEvent(UndoRedoEventArgs.UndoRedoCommands.RESET, "IWLanesZones OnPageLeave");

            oldSelected = null;
            base.OnPageLeave();
        }

        public override bool OnNext() {
            // In tool-wizard mode the coverage is checked and, if the confirmation page reports
            // FinishedIncomplete, that page is requested instead of the next one.
            if (isToolWizard) {
                Master.CheckCoverage();
                IWizardPage page = Root.findPageOfType(typeof(IWConfirmation));
                if (null != page && page.Status == NavigationStatus.FinishedIncomplete) {
                    return Root.requestPage(page);
                }
            }
            return base.OnNext();
        }

        /* Events for Controls */

        private void LaneSelectControl_Execute(object sender, MouseEventArgs e) {
            // Handles selection events from the lane selection proxy. The try block only records
            // what to do, in selID (lane to make primary) and addID (lane to add to the group), or
            // in the deselect flag. The finally block applies them even after an early return:
            // first the group addition with a sticky-tree rebuild, then Select, then field
            // opacities for the lane that was primary on entry, then deselection.
            LaneSelectProxy.Data data = e as LaneSelectProxy.Data;
            // Non-null only for MouseHelp queries; the MouseHelp branch fills its AuxLanes with
            // the current group keys.
            LaneSelectProxy.QuerryData queryData = data as LaneSelectProxy.QuerryData;

            if (null == data) {
                return;
            }

            resetBGWInfo();
            int selID = -1;
            int addID = -1;

            // Local copy that shadows the field of the same name. It holds the primary lane key on
            // entry so the finally block can refresh field opacities against that lane after
            // Select has run.
            int oldSelected = selectedLane;

            bool deselect = false;

            try {
                // MouseHelp does not return here. It fills the query with the group keys (or
                // clears them) and then continues through the other checks, which end at the
                // switch without a matching case.
                if (data.action == LaneSelectProxy.Action.MouseHelp) {
                    List<int> lanes = new List<int>(AuxLanesCtrl.GetLanes());
                    if (lanes.Count > 0) {
                        queryData.AuxLanes = new List<int>(lanes);
                    } else {
                        queryData.AuxLanes.Clear();
                    }
                    lanes.Clear();
                }

                // Escape only empties the group; it leaves the primary lane and the add proxy
                // alone.
                if (data.action == LaneSelectProxy.Action.Escape) {
                    if (AuxLanesCtrl.hasAny) {
                        ResetLaneGroup();
                    }
                    return;
                }

                // Every action other than Escape drops any add-lane drag in progress.
                if (null != AddLaneCtrl) {
                    AddLaneCtrl.ResetAll();
                }

                // For a key that is no longer a valid lane, only the selection proxy's entry is
                // dropped and the lane shown in Selector is selected again. For a real lane, the
                // lane is removed from the group and then from the settings.
                if (data.action == LaneSelectProxy.Action.Remove) {
                    if (!tisf.validLaneKey(data.key)) {
                        LaneSelectCtrl.DelLane(data.key);
                        selID = (Selector.SelectedItem as LaneSettings).Key;
                        return;
                    } else {
                        AuxLanesCtrl.DelLane(data.key);
                        RemoveLane(data.key);
                        return;
                    }
                }

                // Plain selection empties the group; the finally block then makes data.key the
                // primary lane.
                if (data.action == LaneSelectProxy.Action.Select) {
                    ResetLaneGroup();
                    selID = data.key;
                    return;
                }

                // All group actions below need a real primary lane. With the placeholder selected,
                // or a stale key, they are ignored, although the finally block still runs.
                if (selectedLane == newLane.Key || !tisf.validLaneKey(selectedLane)) {
                    return;
                }

                switch (data.action) {
                    // Toggles membership: a lane already in the group is removed, and any other
                    // lane except the primary is added through addID in the finally block.
                    case LaneSelectProxy.Action.SelectAux:
                        if (AuxLanesCtrl.GetLanes().Contains(data.key)) {
                            AuxLanesCtrl.DelLane(data.key);
                            return;
                        }
                        if (data.key != selectedLane) {
                            addID = data.key;
                        }
                        return;
                    // Moves the lane next to the primary. If it was in the group, it is sent back
                    // through SelectAux, which removes it from the group.
                    case LaneSelectProxy.Action.StickAux:
                        ExecuteStickLane(tisf.Lanes[selectedLane], data.key);
                        if (AuxLanesCtrl.GetLanes().Contains(data.key)) {
                            LaneSelectControl_Execute(sender, new LaneSelectProxy.Data(data) { action = LaneSelectProxy.Action.SelectAux });
                        }
                        break;
                    // Moves the lane next to the primary and then toggles its group membership
                    // through SelectAux, adding it when absent and removing it when present.
                    case LaneSelectProxy.Action.StickSelectAux:
                        ExecuteStickLane(tisf.Lanes[selectedLane], data.key);
                        LaneSelectControl_Execute(sender, new LaneSelectProxy.Data(data) { action = LaneSelectProxy.Action.SelectAux });
                        break;
                    case LaneSelectProxy.Action.NextSelectAux:
                        // When the group is not empty, the next group lane becomes primary and the
                        // old primary joins the group. Select removes the new primary from the
                        // group, so repeated presses rotate the primary through the group. The
                        // conditional picks GetNext or GetPrevious by action.
                        if (0 < AuxLanesCtrl.GetLanes()?.Count) {
                            selID = LaneSelectProxy.Action.NextSelectAux == data.action ?
                                AuxLanesCtrl.GetNext(LaneSelectCtrl.Selected) :
                                AuxLanesCtrl.GetPrevious(LaneSelectCtrl.Selected);
                            addID = LaneSelectCtrl.Selected;
                            return;
                        }
                        break;
                    case LaneSelectProxy.Action.PrevSelectAux:
                        // Same rotation as NextSelectAux. The shared conditional picks GetPrevious
                        // here because the action is PrevSelectAux.
                        if (0 < AuxLanesCtrl.GetLanes()?.Count) {
                            selID = LaneSelectProxy.Action.NextSelectAux == data.action ?
                                AuxLanesCtrl.GetNext(LaneSelectCtrl.Selected) :
                                AuxLanesCtrl.GetPrevious(LaneSelectCtrl.Selected);
                            addID = LaneSelectCtrl.Selected;
                            return;
                        }
                        break;
                    case LaneSelectProxy.Action.Deselect:
                        // Deselection is delayed to the end of the finally block, after the other
                        // refreshes.
                        deselect = true;
                        break;
                }
            } finally {
                // The group addition happens before Select, so UpdateStickyNodes already sees the
                // group that includes the former primary lane.
                if (0 <= addID) {
                    AuxLanesCtrl.AddLane(addID);
                    UpdateStickyNodes();
                }
                if (0 <= selID) Select(selID);
                // Recomputes opacities against the lane that was primary when the event arrived,
                // as long as that was a real lane.
                if (oldSelected != newLane.Key && tisf.validLaneKey(oldSelected)) {
                    UpdateAuxFields(tisf.Lanes[oldSelected], AuxLanesCtrl.GetLanesSettings());
                }
                if (deselect) {
                    Select(-1);
                }
            }
        }

        /// <summary>
        /// Handles lane editing events. Selection data is passed on to LaneSelectControl_Execute;
        /// other types are ignored. Each parameter action runs an Execute* method on the lane shown
        /// in Selector, and its result decides whether the renderers, fields and view are
        /// refreshed. When a Refresh follows a position or width change, that earlier change is
        /// committed as one undo step.
        /// </summary>
        private void LaneControl_Execute(object sender, MouseEventArgs e) {
            if (e is LaneSelectProxy.Data) {
                LaneSelectControl_Execute(sender, e);
                return;
            } else if (!(e is LaneParameterProxy.Data)) {
                return;
            }

            LaneParameterProxy.Data data = e as LaneParameterProxy.Data;

            if (null == data) {
                return;
            }

            resetBGWInfo();

            // Can be newLane; ExecuteRemove and the other Execute methods decide for themselves
            // how to treat the placeholder.
            LaneSettings ls = Selector.SelectedItem as LaneSettings;
            bool changed = true;

            switch (data.action) {
                // Refresh only rebuilds the point rows of the selected segment; the commit logic
                // below decides whether an undo step is recorded.
                case LaneParameterProxy.Action.Refresh:
                    fillPointList(ls, SegmentList.SelectedIndex);
                    break;
                case LaneParameterProxy.Action.Remove:
                    changed = ExecuteRemove(ls);
                    break;
                case LaneParameterProxy.Action.ChangeDir:
                    changed = ExecuteChangeDir(ls, data as LaneParameterProxy.LaneData);
                    break;
                case LaneParameterProxy.Action.AddLane:
                    changed = ExecuteAddLane(ls, data as LaneParameterProxy.LaneData);
                    break;
                case LaneParameterProxy.Action.SetWidthLR:
                    changed = ExecuteSetWidthLR(ls, data as LaneParameterProxy.LaneData);
                    break;
                case LaneParameterProxy.Action.SetWidth:
                    changed = ExecuteSetWidth(ls, data as LaneParameterProxy.LaneData);
                    break;

                case LaneParameterProxy.Action.AddNode:
                    changed = ExecuteAddNode(ls, data as LaneParameterProxy.SegData);
                    break;
                case LaneParameterProxy.Action.RemoveNode:
                    changed = ExecuteRemoveNode(ls, data as LaneParameterProxy.SegData);
                    break;
                case LaneParameterProxy.Action.AddSegment:
                    changed = ExecuteAddSegment(ls, data as LaneParameterProxy.SegData);
                    break;
                case LaneParameterProxy.Action.RemoveSegment:
                    changed = ExecuteRemoveSegment(ls, data as LaneParameterProxy.SegData);
                    break;

                case LaneParameterProxy.Action.SetLanePosition:
                    changed = ExecuteSetLanePosition(ls, data as LaneParameterProxy.NodeData);
                    break;

                case LaneParameterProxy.Action.SetPosition:
                    // SetPosition can arrive with data that is not NodeData; then nothing is moved
                    // and nothing is redrawn.
                    if (data is LaneParameterProxy.NodeData) {
                        changed = ExecuteSetPosition(ls, data as LaneParameterProxy.NodeData);
                    } else {
                        changed = false;
                    }
                    break;
                default:
                    break;
            }
            
            // Commit-on-Refresh: the previous action picks the label. SetLanePosition reports the
            // first node as "(x:y)" with two decimals, for example "(12.00:-4.50)". SetPosition
            // reports the moved node's key and position. SetWidth/SetWidthLR switch the type label
            // to width and show ls.Width with one decimal, for example "3.5". Any other previous
            // action commits nothing, so two Refresh events in a row give only one commit.
            if (null != lastActionData && data.action == LaneParameterProxy.Action.Refresh) {
                object change = ls;

                string actionLabelTemplate = SmartFrame.WPF.Controls.Properties.Resources.str_New + " {0} {1} " + HMIUnitConverter.distanceConverter.UnitText;

                string actionLabelType = Properties.Resources.str_Position;
                string actionLabelData = string.Empty;

                switch (lastActionData.action) {
                    case LaneParameterProxy.Action.SetLanePosition:
                        // A lane without nodes has no position to report, so no commit is made.
                        if (ls.Nodes.Count == 0) {
                            change = null;
                            break;
                        }
                        actionLabelData = "(" + ls.Nodes[0].Position.X.ToString("F2") + ":" + ls.Nodes[0].Position.Y.ToString("F2") + ")";
                        break;
                    case LaneParameterProxy.Action.SetPosition:
                        // The node is looked up by its key. If it no longer exists
                        // (LanePoint.Empty), the label cannot be built and the commit is skipped.
                        if (lastActionData is LaneParameterProxy.NodeData) {
                            int n = (lastActionData as LaneParameterProxy.NodeData).nodeKey;
                            LanePoint lp = ls.findNode(n);
                            if (!lp.Equals(LanePoint.Empty)) {
                                actionLabelData = SmartFrame.WPF.Controls.Properties.Resources.str_Node + "[" + n.ToString() + "](" + lp.Position.X.ToString("F2") + ":" + lp.Position.Y.ToString("F2") + ")";
                                break;
                            }
                        }
                        change = null;
                        break;
                    case LaneParameterProxy.Action.SetWidth:
                    case LaneParameterProxy.Action.SetWidthLR:
                        actionLabelType = SmartFrame.WPF.Controls.Properties.Resources.str_width;
                        actionLabelData = ls.Width.ToString("F1");
                        break;
                    default:
                        change = null;
                        break;
                }
                if (null != change) {
                    CommitChange(change, new CompareTISFResult() { HasEqualSensors = false }, string.Format(actionLabelTemplate, actionLabelType, actionLabelData));
                }
            }
            // Stored after the commit check, so the next Refresh sees this action, including a
            // Refresh that then prevents a second commit.
            lastActionData = data;
            
            if (changed) {
                // Zones drawn on this lane depend on its geometry, so each zone whose Lane key
                // matches is redrawn too.
                lanesRenderer.Invalidate(ls);
                foreach (ZoneSettings zs in tisf.Zones.Values) {
                    if (ls.Key == zs.Lane) {
                        TMEMControl.zonesRenderer.Invalidate(zs);
                    }
                }
            }
            if (changed) {
                fillParameter(ls);
                UpdateAuxFields(ls, AuxLanesCtrl.GetLanesSettings());
            }

            if (changed) {
                TMEMControl.Invalidate();
            }
        }

        /// <summary>
        /// Handles the add-lane proxy. Fetch selects the placeholder. Escape selects the first
        /// listed lane when nothing is selected, or otherwise clears the group. Drop turns the
        /// placeholder into a straight lane of one segment and two nodes, then adds it.
        /// </summary>
        private void AddLaneControl_Execute(object sender, MouseEventArgs e) {
            if (e is LaneAddProxy.Data) {
                resetBGWInfo();
                LaneAddProxy.Data data = e as LaneAddProxy.Data;
                switch (data.action) {
                case LaneAddProxy.Action.Idle:
                    break;

                default:
                    break;

                case LaneAddProxy.Action.Fetch:
                    Select(newLane.Key);
                    break;

                case LaneAddProxy.Action.Escape:
                    if (-1 == selectedLane) {
                        // With nothing selected, Escape falls back to the first Selector entry.
                        Selector.SelectedIndex = 0;
                        Select((Selector.SelectedItem as LaneSettings).Key);
                    } else if (AuxLanesCtrl.hasAny) {
                        ResetLaneGroup();
                    }
                    break;

                case LaneAddProxy.Action.Drop:
                    if (selectedLane == newLane.Key) {
                        // Padding the node and segment lists means indices 0 and 1 can be assigned
                        // below even for a fresh placeholder.
                        while (newLane.Nodes.Count < 2) {
                            newLane.Nodes.Add(new LanePoint());
                        }

                        if (newLane.Segments.Count == 0) {
                            newLane.Segments.Add(new LaneSegment());
                        }

                        LanePoint np;
                        np = new LanePoint();
                        np.Key = 0;
                        np.Position = PointCalc.getPointF(data.start);
                        newLane.Nodes[0] = np;
                        
                        // Only the drag direction is used; the length comes from the working-mode
                        // default. With start (0,0), end (0,5) and a default length L, the second
                        // node is placed at (0,L).
                        Vector ab = data.end - data.start;
                        ab.Normalize();

                        Point end = data.start + (ab * App.Settings.Module.View.TMEMConfiguratorSettings.getDefLaneLengthCreate(TMEMControl.Settings.TISFConfiguration.workingMode));

                        np = new LanePoint();
                        np.Key = 1;
                        np.Position = PointCalc.getPointF(end);
                        newLane.Nodes[1] = np;

                        LaneSegment seg;
                        seg = new LaneSegment();
                        // The single segment links node key 0 to node key 1, matching the keys
                        // assigned above.
                        seg[0] = 0;
                        seg[1] = 1;
                        newLane.Segments[0] = seg;

                        // Uses the overload that adds newLane itself with the default width, not
                        // the one that copies a reference lane.
                        AddLane(newLane);
                    }
                    break;
                    

                }
            }
        }

        /// <summary>
        /// For each lane inside the rectangle, decides whether to send a SelectAux toggle. The
        /// condition "in group XOR action is SelectAux" means a SelectAux rectangle toggles only
        /// lanes outside the group, adding them. A rectangle with any other action toggles only
        /// lanes already in the group, removing them. When GetLanes is null, every lane is toggled.
        /// </summary>
        private void GroupSelectControl_Execute(object sender, MouseEventArgs e) {
            RectSelectProxy.Data data = e as RectSelectProxy.Data;

            if (null == data || null == data.items) {
                return;
            }

            resetBGWInfo();

            foreach (object o in data.items) {
                LaneSelectProxy.Data oData = null;
                LaneSettings ls = o as LaneSettings;
                if (null != ls) {
                    if (null == AuxLanesCtrl.GetLanes() ||
                        AuxLanesCtrl.GetLanes().Contains(ls.Key) ^ data.action == RectSelectProxy.Action.SelectAux) {
                        oData = new LaneSelectProxy.Data(LaneSelectProxy.Action.SelectAux);
                        oData.key = ls.Key;
                    }
                }

                if (null != oData) {
                    LaneSelectControl_Execute(sender, oData);
                }
            }
        }

        /* Control actions */

        private void Select(int key) {
            // Makes key the primary lane. Repeating the current key does nothing. For a valid lane
            // it removes that lane from the group, rebuilds the sticky tree and shows the
            // parameter proxy. For any other key it empties the group and falls back to the
            // placeholder with the editing widgets hidden. Both paths end in fillData and a
            // redraw.
            if (selectedLane == key) return;

            // The create button is shown only while the lane count is below MaxLanesNumber.
            AddBtn.Visibility = tisf.Lanes.Count < TMEMControl.Settings.MaxLanesNumber
                ? Visibility.Visible
                : Visibility.Collapsed;

            LaneSelectCtrl.Selected = key;

            if (tisf.validLaneKey(key)) {
                selectedLane = key;
                // A lane cannot be both primary and in the group, so it leaves the group before
                // the sticky tree is rebuilt around it.
                AuxLanesCtrl.DelLane(key);
                UpdateStickyNodes();
                LaneCtrl.Selected = selectedLane;
                LaneCtrl.Show(true);
                RemoveBtn.Visibility = Visibility.Visible;
                LaneName.Visibility = Visibility.Visible;
                UnknownLane.Visibility = Visibility.Hidden;

                UpdateAuxFields(tisf.Lanes[key], AuxLanesCtrl.GetLanesSettings());
            } else {
                // Falling back to the placeholder empties the group, because group edits need a
                // real primary lane.
                ResetLaneGroup();
                selectedLane = newLane.Key;
                LaneCtrl.Show(false);
                LaneCtrl.Selected = selectedLane;
                RemoveBtn.Visibility = Visibility.Collapsed;
                SegmentPointList.Clear();
                PointList.Items.Refresh();
                LaneName.Visibility = Visibility.Hidden;
                UnknownLane.Visibility = Visibility.Visible;

                UpdateAuxFields(newLane, AuxLanesCtrl.GetLanesSettings());
            }

            fillData();
            TMEMControl.Invalidate();
        }

        /// <summary>
        /// Rebuilds Selector and the selection proxy from tisf.Lanes, resets newLane to the next
        /// free key with the default name, and appends the placeholder while lanes can still be
        /// added. It then selects key, or the first lane when key is negative, or the placeholder
        /// when there are no lanes.
        /// </summary>
        private void fillExistingLanes(int key) {
            LaneSelectCtrl.Reset();

            ResetLaneGroup();

            Selector.Items.Clear();
            foreach (LaneSettings ls in tisf.Lanes.Values) {
                // A negative key is replaced by the first lane's key on the first pass and kept
                // after that, so the first lane becomes the default.
                if (key < 0) key = ls.Key;
                Selector.Items.Add(ls);
                LaneSelectCtrl.AddLane(ls.Key);
            }
            
            newLane.SettingsList.Clear();
            newLane.HMIName = Properties.Resources.str_newSensorName;
            newLane.Key = TISFSettings.findNextKey(tisf.Lanes.Keys);

            SegmentPointList.Clear();
            PointList.Items.Refresh();

            if (tisf.Lanes.Count < TMEMControl.Settings.MaxLanesNumber) {
                Selector.Items.Add(newLane);
            }

            // Clearing the selection first makes Select run in full even if key equals the
            // previous primary lane.
            selectedLane = -1;

            Select(key < 0 ? newLane.Key : key);
        }

        private void Selector_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Items.Clear in fillExistingLanes raises this handler with no selected item, so a
            // null item is ignored.
            if (Selector.SelectedItem == null) return;
            Select((Selector.SelectedItem as LaneSettings).Key);
        }

        private void fillData() {
            // Shows the primary lane, or the placeholder when none is selected. It syncs Selector
            // and the name box, checks the allowed traffic directions, and commits if
            // checkUpdateTrafficDirectionTypes reports that the lane's direction had to be
            // corrected. It then fills width, length, segments and the sensor-distance warning.
            LaneSettings ls = selectedLaneSettings;
            if(ls == null) ls = newLane;

            Selector.SelectedItem = ls;

            resetBGWInfo();

            LaneName.Text = ls.HMIName;
            List<LaneSettings.LaneTrafficDirectionType> lstdt = tisf.getAllowedTrafficDirectionTypes(ls);
            if (tisf.checkUpdateTrafficDirectionTypes(ls, lstdt)) {
                CommitChange(ls, new CompareTISFResult() { HasEqualSensors = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + Properties.Resources.polygonType_Direction);
            }
            tbDirection.Tag = getTagOfDirectionType(ls.TrafficDirectionType);
            // The direction toggle is clickable only when more than one direction is allowed for
            // this lane.
            tbDirection.IsEnabled = 1 < lstdt.Count;
            tbTrafficType.IsChecked = ls.TrafficType == LaneSettings.LaneTrafficType.NoCars;
            
            fillParameter(ls);
            fillSegmentList(ls, 0);
            CheckDistance(ls);
        }

        /// <summary>
        /// For each active sensor with a device proxy, the lane nodes are converted into the sensor
        /// frame with its azimuth and position, or used as they are when global coordinates are in
        /// use. The distance of each node from the frame origin is measured, and the loop stops at
        /// the first node beyond 2047. A node at (2000, 500) lies about 2061.6 away and triggers
        /// the message. The status text is cleared first and rewritten only when some sensor
        /// reported.
        /// </summary>
        private void CheckDistance(LaneSettings ls) {
            string errorStr = string.Empty;
            setStatusInfo(errorStr);
            foreach (SensorSettings ss in Master.settings.TISF.Sensors.Values) {
                if (ss.IsActive) {
                    DeviceProxy dp = Master.GetDeviceProxy(ss.Key);
                    if (null == dp) continue;
                    // The null transform marks the global-coordinate case, which later picks the
                    // other wording of the error message.
                    Trafo4Param t = DeviceProxyUtil.UseGlobalCoordinates(ss) ?
                        null :
                        new Trafo4Param(1, ss.Azimuth, ss.Position.X, ss.Position.Y, false);

                    double d = 0;
                    foreach (LanePoint lp in ls.Nodes) {
                        Point tp;
                        if (null != t) {
                            tp = t.TargetToOrg(PointCalc.getPoint(lp.Position));
                        } else {
                            tp = PointCalc.getPoint(lp.Position);
                        }
                        d = Math.Sqrt(Math.Pow(tp.X, 2) + Math.Pow(tp.Y, 2));
                        if (d > 2047) {
                            break;
                        }
                    }
                    if (d > 2047) {
                        if (null != t) {
                            errorStr += string.Format(Properties.Resources.errStr_LaneDistanceToSensorTooFar,
                                              ss.HMIName) + " \n";
                        } else {
                            errorStr += string.Format(Properties.Resources.errStr_LaneDistanceToFocusTooFar,
                                              ls.HMIName, ss.HMIName) + " \n";
                        }
                    }
                }
            }
            if (!string.IsNullOrWhiteSpace(errorStr)) {
                setStatusInfo(string.Format(Properties.Resources.errStr_LaneDistanceCheckLanePosition, ls.HMIName) + ": \n" + errorStr);
            }
        }

        private void setStatusInfo(string text) {
            // BeginInvoke queues the update on the status control's dispatcher. The clear and the
            // set issued by CheckDistance are therefore applied in that order, after the current
            // handler returns.
            StatusInfo.Dispatcher.BeginInvoke(new Action(() => { StatusInfo.Text = text; }));
        }

        /// <summary>
        /// Length input is enabled only for a real lane with one segment of two points. The align
        /// button is enabled only when that line lies within maxAlignDiff of an axis. For p1=(0,0)
        /// and p2=(10,0.5), atan2(-0.5,-10) gives about -177.1°; its absolute value is above 175,
        /// so alignment is offered. If a lookup throws, execution falls through to disable both
        /// controls.
        /// </summary>
        private void setEnableStraightLane(LaneSettings l) {
            if (tisf.validLaneKey(l?.Key ?? -1)) {
                try {
                    LaneLength.Input.IsEnabled = l.Segments.Count == 1 && l.Segments[0].Count == 2;
                    if (LaneLength.Input.IsEnabled) {
                        Point p1 = PointCalc.getPoint(l.findNode(l.Segments[0][0]).Position);
                        Point p2 = PointCalc.getPoint(l.findNode(l.Segments[0][1]).Position);
                        double deg = Math.Abs(BaseAngle.Rad2Deg(Math.Atan2((p1.Y - p2.Y), (p1.X - p2.X))));
                        btnAlign.IsEnabled = deg < maxAlignDiff || deg > 180 - maxAlignDiff ||
                            deg < 90 + maxAlignDiff && deg > 90 - maxAlignDiff;
                    } else {
                        btnAlign.IsEnabled = false;
                    }
                    return;
                } catch { }
            }
            LaneLength.Input.IsEnabled = btnAlign.IsEnabled = false;
        }

        private void fillParameter(LaneSettings l) {
            if (null == l) {
                return;
            }
            // Width is shown in the short distance unit, length in the regular one, so the two
            // inputs can show different units.
            LaneWidth.Input.Text = HMIUnitConverter.distanceShortConverter.ConvertToString(l.Width);
            setEnableStraightLane(l);

            // The length comes from the renderer's calculated lane. If no calculated lane exists
            // yet, the previous length text stays.
            CalculatedLane cl = lanesRenderer.getCalculatedLane(l);
            if (cl != null){
                LaneLength.Input.Text = HMIUnitConverter.distanceConverter.ConvertToString(cl.getLength());
                // When the direction toggle's template contains a label named LaneLength, it shows
                // the same length text.
                System.Windows.Controls.Label ctl = (System.Windows.Controls.Label)tbDirection.Template.FindName("LaneLength", tbDirection);
                if (ctl != null)
                    ctl.Content = LaneLength.Input.Text;
            }
        }

        /// <summary>
        /// Builds one row per segment in the form "[predecessors] S-i [successors]"; segment 1 with
        /// predecessor 0 and successors 2 and 3 reads "[S-0] S-1 [S-2, S-3]". SelectedIndex is set
        /// to -1 first, so assigning selSegment at the end raises SelectionChanged and refills the
        /// point list even when the index is unchanged.
        /// </summary>
        private void fillSegmentList(LaneSettings l, int selSegment) {
            setEnableStraightLane(l);
            SegmentList.SelectedIndex = -1;
            Segments.Clear();
            List<int> prevSegments = new List<int>();
            List<int> succSegments = new List<int>();
            for (int i = 0; i < l.Segments.Count; i++) {
                l.findSegmentNeighbours(i, prevSegments, succSegments);

                StringBuilder sb = new StringBuilder("[");
                bool first = true;
                foreach (int j in prevSegments) {
                    if (!first)
                        sb.Append(", ");
                    first = false;
                    sb.Append("S-" + j.ToString());
                }
                sb.Append("] S-" + i.ToString() + " [");
                first = true;
                foreach (int j in succSegments) {
                    if (!first)
                        sb.Append(", ");
                    first = false;
                    sb.Append("S-" + j.ToString());
                }
                sb.Append("]");
                Segments.Add(sb.ToString());
            }
            SegmentList.SelectedIndex = selSegment;
        }

        /// <summary>
        /// Lists the nodes of one segment in the short unit, with two decimals for metres and none
        /// otherwise, skipping empty nodes. The add-point button is hidden at six points. The
        /// previous point selection is kept but clamped: an old index 4 with three points becomes
        /// 2, -1 becomes 0, and an empty list gives -1.
        /// </summary>
        private void fillPointList(LaneSettings l, int selSegment) {
            int oldSelected = PointList.SelectedIndex;
            SegmentPointList.Clear();
            int numDec = HMIUnitConverter.distanceShortConverter.Unit == HMIUnitConverter.LengthUnits.Metre
                ? 2
                : 0;
            if (null != l && 0 <= selSegment && l.Segments.Count > selSegment && (SegmentList.SelectedItem != null)) {
                setEnableStraightLane(l);
                LaneSegment ls = l.Segments[selSegment];
                for (int i = 0; i < ls.Count; i++) {
                    LanePoint lp = l.findNode(ls[i]);
                    if (!lp.isEmpty) {
                            SegmentPointList.Add(new BindablePoint(UnitPosition(lp.Position)) { NumberDecimals = numDec });
                    }
                }
                AddPointBtn.Visibility = ls.Count >= 6 ? Visibility.Collapsed : Visibility.Visible;
            }
            PointList.SelectedIndex = Math.Min(SegmentPointList.Count - 1, Math.Max(0, oldSelected));
            // The header is rebuilt each time so that its unit text follows a change of length
            // unit.
            LaneBox.Header = DialogLayoutHelpers.ExpanderHeader(Properties.Resources.str_TWPolygons_CoordinatesHeader + " " + HMIUnitConverter.distanceShortConverter.UnitTextEmbraced);
        }

        /// <summary>
        /// If the segment is already shown, only the changed row is replaced. Otherwise selecting
        /// the segment rebuilds the rows through SegmentList's selection handler, and the moved
        /// point is then selected.
        /// </summary>
        private void updatePointData(int selSegment, int pPos, LanePoint lp) {
            if (SegmentList.SelectedIndex == selSegment) {
                int numDec = HMIUnitConverter.distanceShortConverter.Unit == HMIUnitConverter.LengthUnits.Metre ? 2 : 0;
                SegmentPointList[pPos] = new BindablePoint(UnitPosition(lp.Position)) { NumberDecimals = numDec };
            } else {
                SegmentList.SelectedIndex = selSegment;
            }
            PointList.SelectedIndex = pPos;
        }

        /// <summary>
        /// Converts a metre position to the short display unit and rounds it to the same decimal
        /// count the rows use, so both show the same value.
        /// </summary>
        private Point UnitPosition(System.Drawing.PointF pos) {
            int numDec = HMIUnitConverter.distanceShortConverter.Unit == HMIUnitConverter.LengthUnits.Metre ? 2 : 0;
            return new System.Windows.Point(
                Math.Round(HMIUnitConverter.convertLengthValue(pos.X, HMIUnitConverter.LengthUnits.Metre, HMIUnitConverter.distanceShortConverter.Unit), numDec),
                Math.Round(HMIUnitConverter.convertLengthValue(pos.Y, HMIUnitConverter.LengthUnits.Metre, HMIUnitConverter.distanceShortConverter.Unit), numDec));
        }

        /// <summary>
        /// Sets a field to full opacity when no group is active, when the reference is the
        /// placeholder, or when every other group lane matches the reference lane. Length and width
        /// match within 0.1: 3.5 and 3.55 are equal, while 3.5 and 3.7 dim the field. A lane
        /// without a calculated length counts as equal. Segment and point lists are dimmed as soon
        /// as one other lane is in the group, because their contents are never compared.
        /// </summary>
        private void UpdateAuxField(UIElement field, LaneSettings refLane, ICollection<LaneSettings> auxLanes) {
            bool hasEqualValue = true;
            if (refLane != newLane && null != auxLanes) {
                if (field == LaneLength.Input) {
                    CalculatedLane refcl = lanesRenderer.getCalculatedLane(refLane);
                    if (null != refcl) {
                        double refLength = refcl.getLength();
                        foreach (LaneSettings ls in auxLanes) {
                            if (ls != refLane) {
                                CalculatedLane cl = lanesRenderer.getCalculatedLane(ls);

                                // Stops at the first mismatch, since one differing lane is enough
                                // to dim the field.
                                hasEqualValue = cl == null || 0.1 >= Math.Abs(refLength - cl.getLength());
                                if (!hasEqualValue) {
                                    break;
                                }
                            }
                        }
                    }
                } else {
                    foreach (LaneSettings ls in auxLanes) {
                        if (ls != refLane) {
                            if (field == LaneName) {
                                hasEqualValue = refLane.HMIName.Equals(ls.HMIName);
                            } else if (field == tbTrafficType) {
                                hasEqualValue = refLane.TrafficType.Equals(ls.TrafficType);
                            } else if (field == tbDirection) {
                                hasEqualValue = refLane.TrafficDirectionType.Equals(ls.TrafficDirectionType);
                            } else if (field == LaneWidth.Input) {
                                hasEqualValue = 0.1 >= Math.Abs(refLane.Width - ls.Width);
                            } else if (field == SegmentList) {
                                hasEqualValue = false;
                            } else if (field == PointList) {
                                hasEqualValue = false;
                            }
                            if (!hasEqualValue) {
                                break;
                            }
                        }
                    }
                }
            }
            field.Opacity = hasEqualValue ? fieldOpacityForExclusiveOrEqual : fieldOpacityForUnequal;
        }

        /// <summary>
        /// With a null reference it uses the primary lane, or the placeholder. ResetLaneGroup
        /// passes null for both arguments, which leaves every field at full opacity.
        /// </summary>
        private void UpdateAuxFields(LaneSettings refLane, ICollection<LaneSettings> auxLanes) {
            if(null == refLane)
                refLane = tisf.validLaneKey(selectedLane) ? tisf.Lanes[selectedLane] : newLane;
            
            UpdateAuxField(LaneLength.Input, refLane, auxLanes);
            UpdateAuxField(LaneName, refLane, auxLanes);
            UpdateAuxField(LaneWidth.Input, refLane, auxLanes);
            UpdateAuxField(tbTrafficType, refLane, auxLanes);
            UpdateAuxField(tbDirection, refLane, auxLanes);
            UpdateAuxField(SegmentList, refLane, auxLanes);
            UpdateAuxField(PointList, refLane, auxLanes);
            InvalidateVisual();
        }

        /// <summary>
        /// Keeps the add proxy registered only while another lane may be created. It is added then
        /// initialised when there is room, and deinitialised then removed at the limit.
        /// </summary>
        private void updateAddControl() {
            if (null == AddLaneCtrl) return;

            if (tisf.Lanes.Count < TMEMControl.Settings.MaxLanesNumber) {
                if (!TMEMControl.HMIControls.Contains(AddLaneCtrl)) {
                    TMEMControl.HMIControls.Add(AddLaneCtrl);
                    AddLaneCtrl.initDX3D(TMEMControl);
                }
            } else {
                AddLaneCtrl.deInitDX3D(TMEMControl);
                TMEMControl.HMIControls.Remove(AddLaneCtrl);
            }
        }

        private void UpdateTWButtonsState() {
            // Load and apply buttons exist only in tool-wizard mode with a wizard context. Load is
            // hidden for unregistered and restricted run-time user levels.
            if (!isToolWizard || null == Master || null == Master.contextIW) return;
            LoadAllBtn.Visibility = App.Manager.SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime == App.Settings.Module.App.SFUserLevel.Unregistered ||
                App.Manager.SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime == App.Settings.Module.App.SFUserLevel.Restricted
                ? Visibility.Collapsed
                : Visibility.Visible;
            ApplyAllBtn.Visibility = Visibility.Visible;
            CompareTISFResult result, resultS;
            // GetChanges with -1 compares the settings; apply is emphasised when the sensor-side
            // result reports that not all settings are equal.
            Master.contextIW.GetChanges(-1, out result, out resultS);
            ApplyAllBtn.Emphasized = !resultS.AreAllSettingsEqual;
        }

        private void CommitChange(CompareTISFResult change, string UndoRedoInfo) {
            // Short form that commits against the current primary lane, which is null when the
            // placeholder is selected.
            CommitChange(selectedLaneSettings, change, UndoRedoInfo);
        }

        private void CommitChange(object s, CompareTISFResult change, string UndoRedoInfo) {
            // Every commit also refreshes the tool-wizard buttons and the lane assignment. Callers
            // that commit a non-lane or null object pass null as the lane to UpdateLaneAssignment.
            Master.contextOfWizard.CommitChange(s, change, UndoRedoInfo);
            UpdateTWButtonsState();
            Master.UpdateLaneAssignment(s as LaneSettings, null);
        }

        private void LaneLength_Loaded(object sender, RoutedEventArgs e) {
            // The unit input fields are only usable once loaded, so the page content is filled at
            // that point.
            fillData();
        }

        private void LaneName_TextChanged(object sender, TextChangedEventArgs e) {
            // The name is written straight into the primary lane on each keystroke and no undo
            // step is committed here. Group lanes keep their names, and only the field's opacity
            // is updated.
            LaneSettings ls = selectedLaneSettings;
            if (null != ls) {
                resetBGWInfo();
                ls.HMIName = LaneName.Text;
                UpdateAuxFields(ls, AuxLanesCtrl.GetLanesSettings());
            }
        }
        
        private void IWLaneZones_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            // The Delete key removes the primary lane together with its group. ExecuteRemove
            // refuses the placeholder, so opacities are recomputed only after a real removal.
            resetBGWInfo();
            LaneSettings l = selectedLaneSettings;

            if(null == l) {
                l = newLane;
            }

            if(e.Key == System.Windows.Input.Key.Delete) {
                if(ExecuteRemove(l)) {
                    UpdateAuxFields(l, AuxLanesCtrl.GetLanesSettings());
                }
            }
        }
        
        private void RemoveBtn_Click(object sender, RoutedEventArgs e) {
            resetBGWInfo();
            // With the placeholder selected there is nothing to remove, so both buttons do
            // nothing.
            if (selectedLane == newLane.Key) {
                return;
            } else if (sender == RemoveBtn) {
                // The remove button deletes the primary lane and all group lanes; the placeholder
                // then becomes the reference for opacities.
                RemoveAllLanes(selectedLane);
                UpdateAuxFields(newLane, AuxLanesCtrl.GetLanesSettings());
            } else if (sender == RemovePointBtn) {
                LaneSettings ls = Selector.SelectedItem as LaneSettings;
                if (null == ls) { return; }
                if (SegmentList.SelectedIndex < 0 || PointList.SelectedIndex < 0) { return; }

                // The point button sends a RemoveNode request for the node key at the selected row
                // through LaneControl_Execute, so the usual refresh follows.
                LaneParameterProxy.SegData sd = new LaneParameterProxy.SegData(selectedLane);
                sd.segId = SegmentList.SelectedIndex;
                sd.prevNode = ls.Segments[SegmentList.SelectedIndex][PointList.SelectedIndex];
                sd.action = LaneParameterProxy.Action.RemoveNode;
                LaneControl_Execute(this, sd);
            }
        }
        
        private void Input_LostFocus(object sender, RoutedEventArgs e) {
            // Applies typed width or length to the lane shown in Selector and to its group. Width
            // is accepted only above 1.0 and is copied to every group lane. An undo step is
            // committed only when the primary lane's width changed by more than 0.01, so repeated
            // KeyUp events with the same text add no history.
            LaneSettings ls = Selector.SelectedItem as LaneSettings;
            
            if (null == ls) {
                return;
            }

            if (LaneWidth.Input.Equals(sender)) {
                double width = (double)HMIUnitConverter.distanceShortConverter.ConvertFromString(LaneWidth.Input.Text);
                if (1.0 < width) {
                    bool changed = (Math.Abs(ls.Width - width) > 0.01);
                    ls.Width = (float) width;
                    lanesRenderer.Invalidate(ls);

                    foreach (LaneSettings ls2 in AuxLanesCtrl.GetLanesSettings()) {
                        if (ls != ls2) {
                            ls2.Width = (float) width;
                            lanesRenderer.Invalidate(ls2);
                        }
                    }

                    UpdateAuxFields(ls,  AuxLanesCtrl.GetLanesSettings());
                    TMEMControl.Invalidate();
                    if (changed) {
                        CommitChange(ls, new CompareTISFResult () { HasEqualLanes = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + SmartFrame.WPF.Controls.Properties.Resources.str_width + " " + HMIUnitConverter.distanceConverter.ConvertToString(ls.Width) + " " + HMIUnitConverter.distanceConverter.UnitText);
                    };
                }
            } else if (LaneLength.Input.Equals(sender)) {
                // Length can be set only for a straight lane (one segment, two points); for other
                // lanes the input is reset to the current values.
                if (!tisf.validLaneKey(ls.Key) || ls.Segments.Count != 1 || ls.Segments[0].Count != 2) {
                    fillParameter(ls);
                    return;
                }
                
                double len = (double) HMIUnitConverter.distanceShortConverter.ConvertFromString(LaneLength.Input.Text);
                // Lengths above 0.5 move the second node along the existing direction. With
                // a=(0,0), b=(3,4) and len 10, ab has length 5, is normalised to (0.6,0.8) and
                // scaled to (6,8). Group lanes of the same shape get the same length along their
                // own direction. A commit happens only when the primary length changed by more
                // than 0.1.
                if (0.5 < len) {
                    LanePoint b = ls.findNode(ls.Segments[0][1]);
                    Point a = PointCalc.getPoint(ls.findNode(ls.Segments[0][0]).Position);
                    Vector ab = PointCalc.getPoint(b.Position) - a;
                    bool changed = (Math.Abs(ab.Length - len) > 0.1);
                    
                    ab.Normalize();

                    ab *= len;

                    LaneParameterProxy.NodeData nd = new LaneParameterProxy.NodeData(ls.Key);
                    nd.nodeKey = b.Key;
                    nd.position = (a + ab);
                    ExecuteSetPosition(ls, nd);

                    lanesRenderer.Invalidate(ls);

                    foreach (LaneSettings ls2 in AuxLanesCtrl.GetLanesSettings()) {
                        if (ls != ls2 && ls2.Segments.Count == 1) {
                            if (ls2.Segments[0].Count == 2) {
                                b = ls2.findNode(ls2.Segments[0][1]);
                                a = PointCalc.getPoint(ls2.findNode(ls2.Segments[0][0]).Position);
                                ab = PointCalc.getPoint(b.Position) - a;
                                ab.Normalize();
                                ab *= len;
                                nd = new LaneParameterProxy.NodeData(ls2.Key);
                                nd.nodeKey = b.Key;
                                nd.position = (a + ab);
                                ExecuteSetPosition(ls2, nd);
                                lanesRenderer.Invalidate(ls2);
                            }
                        }
                    }

                    UpdateAuxFields(ls, AuxLanesCtrl.GetLanesSettings());
                    TMEMControl.Invalidate();
                    if (changed) {
                        CommitChange(ls, new CompareTISFResult() { HasEqualLanes = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + SmartFrame.WPF.Controls.Properties.Resources.str_length + " " + HMIUnitConverter.distanceConverter.ConvertToString(len) + " " + HMIUnitConverter.distanceConverter.UnitText);
                    }
                } else {
                    fillParameter(ls);
                    return;
                }
            }
        }

        /// <summary>
        /// With the placeholder selected, the create button fakes a drop from the screen centre to
        /// a point 100 pixels above it, converted to world coordinates. The new lane therefore
        /// points screen-up with the default length. With a real lane selected, it asks for a
        /// parallel lane on the right without copying zones.
        /// </summary>
        private void AddBtn_Click(object sender, RoutedEventArgs e) {
            resetBGWInfo();
            if (sender == AddBtn) {
                if (selectedLane == newLane.Key) {
                    LaneAddProxy.Data data = new LaneAddProxy.Data(
                        new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));

                    Point center = new System.Windows.Point(
                        TMEMControl.Width / 2d,
                        TMEMControl.Height / 2d);

                    Point end = new System.Windows.Point(
                        center.X,
                        center.Y - 100);

                    data.start = TMEMControl.ScreenToWorld(center);
                    data.end = TMEMControl.ScreenToWorld(end);
                    data.action = LaneAddProxy.Action.Drop;

                    AddLaneControl_Execute(this, data);
                    return;
                } else {
                    LaneParameterProxy.LaneData data = new LaneParameterProxy.LaneData(selectedLane, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
                    data.action = LaneParameterProxy.Action.AddLane;
                    data.right = true;
                    data.doNotTakeOverZones = true;
                    LaneControl_Execute(this, data);
                }
            } else {
                LaneSettings ls = Selector.SelectedItem as LaneSettings;

                if (null == ls) { return; }
                if (SegmentList.SelectedIndex < 0) { return; }

                LaneSegment currLS = ls.Segments[SegmentList.SelectedIndex];
                LaneParameterProxy.SegData sd = new LaneParameterProxy.SegData(selectedLane);

                if (sender == AddPointBtn) {
                    // A segment holds at most six points, matching the limit in ExecuteAddNode.
                    if (currLS.Count >= 6) { return; }
                    if (0 > PointList.SelectedIndex) { return; }

                    int p1 = PointList.SelectedIndex;
                    int p2 = p1 + 1;

                    // At the last row, the pair shifts back one step so that both indices stay
                    // inside the segment.
                    if (p2 >= currLS.Count) {
                        p1--;
                        p2--;
                    }

                    LanePoint lp1 = ls.findNode(currLS[p1]);
                    LanePoint lp2 = ls.findNode(currLS[p2]);

                    if (lp1.isEmpty || lp2.isEmpty) { return; }

                    sd.segId = SegmentList.SelectedIndex;
                    sd.action = LaneParameterProxy.Action.AddNode;

                    Point v1 = PointCalc.getPoint(lp1.Position);
                    Point v2 = PointCalc.getPoint(lp2.Position);
                    Vector v = v2 - v1;
                    // Selecting the last point extends the segment by the same step: with points
                    // (0,0) and (10,0) and row 1 selected, the new node goes to (20,0) and is
                    // appended. Any other row inserts the midpoint before the next node; row 0
                    // gives (5,0).
                    if (PointList.SelectedIndex >= currLS.Count - 1) {
                        sd.prevNode = currLS[p2];
                        sd.nextNode = -1;
                        sd.position = v2 + v;
                    } else {
                        sd.prevNode = currLS[p1];
                        sd.nextNode = currLS[p2];
                        sd.position = v1 + v/2;
                    }

                    LaneControl_Execute(this, sd);
                }
            }
        }

        /// <summary>
        /// Maps a direction to the toggle's tag. ToEndPoint and ToEndPointBD both show "On", and
        /// any unlisted value shows "Off".
        /// </summary>
        internal static string getTagOfDirectionType(LaneSettings.LaneTrafficDirectionType type) {
            switch (type) {
                case LaneSettings.LaneTrafficDirectionType.BothDirections:
                    return "Auto";
                case LaneSettings.LaneTrafficDirectionType.ToEndPoint:
                case LaneSettings.LaneTrafficDirectionType.ToEndPointBD:
                    return "On";
                case LaneSettings.LaneTrafficDirectionType.ToStartPoint:
                default:
                     return "Off";
            }
        }

        /// <summary>
        /// Reverse mapping of tags. "On" becomes ToEndPoint, so a lane showing ToEndPointBD reads
        /// back as ToEndPoint, and unknown tags give ToStartPoint.
        /// </summary>
        internal static LaneSettings.LaneTrafficDirectionType getDirectionTypeTag(string tag) {
            switch (tag) {
                case "Auto": return LaneSettings.LaneTrafficDirectionType.BothDirections;
                case "On": return LaneSettings.LaneTrafficDirectionType.ToEndPoint;
                default: return LaneSettings.LaneTrafficDirectionType.ToStartPoint;
            }
        }

        private void tbDirection_Click(object sender, RoutedEventArgs e) {
            resetBGWInfo();

            LaneSettings l = Selector.SelectedItem as LaneSettings;
            // The next direction comes from tisf, which cycles through the types allowed for this
            // lane. The tag is updated before the equality check, so the toggle shows the result
            // even when nothing changes.
            LaneSettings.LaneTrafficDirectionType ltdt = tisf.getNextTrafficDirectionType(l);

            tbDirection.Tag = getTagOfDirectionType(ltdt);
            if (ltdt == l.TrafficDirectionType) return;

            LaneParameterProxy.LaneData data = 
                new LaneParameterProxy.LaneData(l.Key) { 
                    action = LaneParameterProxy.Action.ChangeDir, 
                    dirType = ltdt };

            // ExecuteChangeDir returns true for any non-null data, and it copies the direction to
            // the group and commits, so only the redraw remains here.
            if(!ExecuteChangeDir(l, data)) {
                return;
            }
            lanesRenderer.Invalidate(l);
            UpdateAuxFields(l, AuxLanesCtrl.GetLanesSettings());
            TMEMControl.Invalidate();
        }

        private void tb_TrafficTypeChanged(object sender, RoutedEventArgs e){
            resetBGWInfo();
            LaneSettings l = Selector.SelectedItem as LaneSettings;
            // Parsed as (TrafficType == NoCars) == IsChecked. It returns when the check box
            // already matches the lane, so fillData setting IsChecked does not cause a commit.
            if(l.TrafficType == LaneSettings.LaneTrafficType.NoCars == tbTrafficType.IsChecked.Value)
                return;
            l.TrafficType = tbTrafficType.IsChecked.Value ? LaneSettings.LaneTrafficType.NoCars : LaneSettings.LaneTrafficType.NoRestriction;
            tbTrafficType.ToolTip = tbTrafficType.IsChecked.Value ? Properties.Resources.IW_Lanes_TrafficType_BikesPedestrian_TTip : Properties.Resources.IW_Lanes_TrafficType_NoRestriction_TTip;
            lanesRenderer.Invalidate(l);
            // Group lanes are looked up by key, and keys that are no longer valid lanes are
            // skipped.
            foreach(int i in AuxLanesCtrl.GetLanes()) {
                if(tisf.validLaneKey(i)) {
                    LaneSettings l2 = tisf.Lanes[i];
                    l2.TrafficType = tbTrafficType.IsChecked.Value ? LaneSettings.LaneTrafficType.NoCars : LaneSettings.LaneTrafficType.NoRestriction;
                    lanesRenderer.Invalidate(l2);
                }
            }
            UpdateAuxFields(l, AuxLanesCtrl.GetLanesSettings());
            TMEMControl.Invalidate();
            CommitChange(l, new CompareTISFResult() { HasEqualSensors = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + Properties.Resources.str_TrafficType);
        }

        private void Align_Click(object sender, RoutedEventArgs e) {
            // Snaps a straight lane to the nearest axis by moving one node. With row 1 selected,
            // node 0 moves; otherwise node 1 moves. For a horizontal lane, the moving node takes
            // the other node's Y; for a vertical lane, the other's X. For p1=(0,0), p2=(10,0.5),
            // the angle is about 177.1°, and node 1 moves to (10,0).
            LaneSettings l = Selector.SelectedItem as LaneSettings;

            if (!tisf.validLaneKey(l?.Key ?? -1))
                return;

            if(l.Segments.Count != 1 || l.Segments[0].Count != 2) {
                return;
            }

            LanePoint lp1 = l.findNode(l.Segments[0][0]);
            LanePoint lp2 = l.findNode(l.Segments[0][1]);

            Point p1 = PointCalc.getPoint(lp1.Position);
            Point p2 = PointCalc.getPoint(lp2.Position);

            double deg = Math.Abs(BaseAngle.Rad2Deg(Math.Atan2((p1.Y - p2.Y), (p1.X - p2.X))));

            bool horizontal = deg <= maxAlignDiff ||
                                deg >= 180 - maxAlignDiff;
            
            if (!horizontal) {
                // Between the horizontal bands, only angles strictly between 85° and 95° count as
                // vertical; anything else leaves the lane unchanged.
                if (deg >= 90 + maxAlignDiff ||
                    deg <= 90 - maxAlignDiff) {
                    return;
                }
            }

            bool switchNode = PointList.SelectedIndex == 1;
            LaneParameterProxy.NodeData nd = new LaneParameterProxy.NodeData(l.Key);
            nd.nodeKey = switchNode ? lp1.Key : lp2.Key;
            nd.position = new Point((horizontal ? (switchNode ? p1.X : p2.X ) : (switchNode ? p2.X : p1.X)), (horizontal ? (switchNode ? p2.Y : p1.Y) : (switchNode ? p1.Y : p2.Y)));
            ExecuteSetPosition(l, nd);
            lanesRenderer.Invalidate(l);
            // The commit covers the primary lane and runs before the group lanes are moved. Its
            // label ends in X or Y depending on the axis.
            CommitChange(l, new CompareTISFResult() { HasEqualLanes = false }, Properties.Resources.btn_AlignLaneXY + " -> " + (horizontal ? "X" : "Y"));
            // Each straight group lane is tested against its own angle but moves the same node
            // index as the primary lane; lanes not near an axis are left alone.
            foreach (LaneSettings l2 in AuxLanesCtrl.GetLanesSettings()) {
                if (l != l2 && l2.Segments.Count == 1 ) {
                    if (l2.Segments[0].Count == 2) {
                        lp1 = l2.findNode(l2.Segments[0][0]);
                        lp2 = l2.findNode(l2.Segments[0][1]);

                        p1 = PointCalc.getPoint(lp1.Position);
                        p2 = PointCalc.getPoint(lp2.Position);

                        deg = Math.Abs(BaseAngle.Rad2Deg(Math.Atan2((p1.Y - p2.Y), (p1.X - p2.X))));

                        horizontal = deg <= maxAlignDiff ||
                                            deg >= 180 - maxAlignDiff;
                        if (horizontal || !(deg >= 90 + maxAlignDiff ||
                                            deg <= 90 - maxAlignDiff)) {
                            nd = new LaneParameterProxy.NodeData(l2.Key);
                            nd.nodeKey = switchNode ? lp1.Key : lp2.Key;
                            nd.position = new Point((horizontal ? (switchNode ? p1.X : p2.X) : (switchNode ? p2.X : p1.X)), (horizontal ? (switchNode ? p2.Y : p1.Y) : (switchNode ? p1.Y : p2.Y)));
                            ExecuteSetPosition(l2, nd);
                            lanesRenderer.Invalidate(l2);
                        }
                    }
                }
            }
            UpdateAuxFields(l, AuxLanesCtrl.GetLanesSettings());
            TMEMControl.Invalidate();
        }

        private void PropertyChangedHandler(object sender, PropertyChangedEventArgs e) {
            // A unit change updates both postfixes and refills width, length and point rows; the
            // segment handler is called with null arguments. A TISFSettings change rebuilds the
            // lane list and keeps the current selection.
            if (e.PropertyName.Equals("GlobalLengthUnit")) {
                LaneWidth.Postfix.Content = HMIUnitConverter.distanceShortConverter.UnitText;
                LaneLength.Postfix.Content = HMIUnitConverter.distanceConverter.UnitText;
                fillParameter(Selector.SelectedItem as LaneSettings);
                SegmentList_SelectionChanged(this, null);
            } else if (e.PropertyName == "TISFSettings") {
                fillExistingLanes(selectedLane);
            }
        }

        private void SegmentList_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            resetBGWInfo();
            LaneSettings ls = Selector.SelectedItem as LaneSettings;
            int selSegment = -1;
            // Without a lane or segment selection the segment buttons are collapsed. Otherwise the
            // point rows of the chosen segment are rebuilt.
            if (null == ls || 0 > SegmentList.SelectedIndex) {
                AddSegmentRightBtn.Visibility = AddSegmentLeftBtn.Visibility = RemoveSegmentBtn.Visibility = Visibility.Collapsed;
            } else {
                selSegment = SegmentList.SelectedIndex;
                fillPointList(ls, selSegment);
            }
        }

        private void nodeHighlight(object sender) {
            // Converts the selected point to screen coordinates and asks the add proxy to mark it,
            // shifted 7 pixels on both axes. Rows without a selection or with an empty node are
            // ignored.
            if (null != sender) {
                LaneSettings l = Selector.SelectedItem as LaneSettings;
                LaneSegment seg = l.Segments[SegmentList.SelectedIndex];

                Point pos = new Point();
                System.Drawing.Point sPos = new System.Drawing.Point();

                if (0 > PointList.SelectedIndex) { return; }

                int p = PointList.SelectedIndex;

                LanePoint lp = l.findNode(seg[p]);

                if (lp.isEmpty) { return; }

                pos = TMEMControl.WorldToScreen(SmartFrame.Generic.PointCalc.getPoint(lp.Position));
                sPos.X = (int) pos.X - 7;
                sPos.Y = (int) pos.Y - 7;
                
                AddLaneCtrl.ShowNodePosition(sPos);
            }
        }

        private void PointList_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            nodeHighlight(sender);
        }

        private void PointList_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            AddLaneCtrl.clearNodePosition();
        }

        private void PointList_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // A point may be removed only if it is not the first one. The last point also
            // qualifies if the segment has more than two points and the remove-segment button is
            // visible. In a four-point segment, rows 1 and 2 qualify, row 3 depends on that
            // button, and row 0 never does. The distance warning is then rechecked.
            resetBGWInfo();
            LaneSettings ls = Selector.SelectedItem as LaneSettings;
            if (null == ls || 0 > SegmentList.SelectedIndex || 0 > PointList.SelectedIndex) {
                AddPointBtn.Visibility = Visibility.Collapsed;
                RemovePointBtn.Visibility = Visibility.Collapsed;
                return;
            } else {
                AddPointBtn.Visibility = ls.Segments[SegmentList.SelectedIndex].Count >= 6 ? Visibility.Collapsed : Visibility.Visible;
                bool allowed = 0 < PointList.SelectedIndex;
                allowed &= PointList.SelectedIndex < ls.Segments[SegmentList.SelectedIndex].Count - 1
                    || (2 < ls.Segments[SegmentList.SelectedIndex].Count && RemoveSegmentBtn.Visibility == Visibility.Visible);
                
                RemovePointBtn.Visibility = allowed
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
            CheckDistance(ls);
        }

        private void StickyModeBtn_Checked(object sender, RoutedEventArgs e) {
            resetBGWInfo();
            // Updates the flag that decides whether width changes spread to dependent lanes.
            StickedLanesWidthAndShift = rbChangeWidth.IsChecked.Value;
        }

        private void IWLanesZones_ContextHelp(object sender, EventArgs e) {
            resetBGWInfo();
            // Any error from showing the help is caught and ignored.
            try {
                ShowHelp.DoShowHelp();
            } catch { }
        }

        private void OnshNeverShowAgainChanged(object sender, RoutedEventArgs e) {
            resetBGWInfo();
            // The wizard-wide help setting follows the inverse of "never show again".
            Master.settings.ShowWizardHelp = !ShowHelp.NeverShowAgain;
        }

        private void ShowHelp_ActionHook(object sender, EventArgs e) {
            (Root as Wizard).Topmost = false;
        }

        private void ShowHelp_ErrorHook(object sender, System.IO.ErrorEventArgs e) {
            // A missing video file is reported with its file name; any other error with its own
            // message. Both go out at Verbose level.
            System.IO.FileNotFoundException nf = e.GetException() as System.IO.FileNotFoundException;
            string msg = nf != null ? string.Format(Properties.Resources.str_ShowHelp_VideoFileNotFound, nf.FileName) : e.GetException().Message;
            ErrorManager.Instance.HandleError(
                 msg,
                 SwitchLevel.Verbose);
        }

        #region BGW_Block

        internal void resetBGWInfo() {
        }

        private void OnApplyBtnClicked(object sender, RoutedEventArgs e) {
            
            // Applies settings to active sensors only, and does nothing when none are active. Each
            // sensor's data is reset, the sticky options are hidden, and the batch runs the listed
            // steps in order. SaveParameterToSensorBGW is the final batch and OWCApplyBGW the
            // completion callback.
            SensorSettings[] sensors = tisf.Sensors.Values.Where(a => a.IsActive).ToArray();
            if (null == sensors || sensors.Length == 0) {
                return;
            }
            
            foreach (SensorSettings s in sensors) {
                TMEMControl.resetSensorData(s.Key);
            }
            StickyParameter.Visibility = Visibility.Collapsed;

            BGWArguments args = new BGWArguments(
                    new BGWDelegate[] { 
                        TISFBatchHelper.EnsureHWVersionBGW, 
                        TISFBatchHelper.ApplySensorPositionBGW,
                        TISFBatchHelper.LoadCheckSensorFixedParametersBGW,
                        TISFBatchHelper.ApplySensorSettingsBGW,
                        TISFBatchHelper.DeactivateDebugBGW
                    },
                    new BGWDelegateArguments(sensors)
                );
            args.OnWorkCompleted = OWCApplyBGW;
            args.OnFinalBatch = Master.tisfBatchHelper.SaveParameterToSensorBGW;
            
            // The batch dialog is owned by the wizard window and placed in the area that
            // getPlaceholder computes.
            args.Owner = Root as System.Windows.Window;
            args.DlgPosition = getPlaceholder();
            args.FunctionsInfo = new string[] { Properties.Resources.CheckHWVersionBGW, Properties.Resources.IWRelays_bgwApply_0 };
            args.FunctionsStartPercentage = new int[] { 2, 7, 10, 12, 90, 92 };

            Master.BBGW.Run(args);
        }

        private void OWCApplyBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context, string Result) {
            // An empty or whitespace result means success; then each sensor is committed with the
            // "#noUndoRedoEvent" label. Button states are refreshed on the page's dispatcher
            // thread in either case.
            if (string.IsNullOrWhiteSpace(Result) && null != Context) {
                foreach (SensorSettings ss in Context.Sensors) {
                    Master.contextIW.CommitChange(ss, null, "#noUndoRedoEvent");
                }
            }
            this.Dispatcher.Invoke(UpdateTWButtonsState);
            BatchBackgroundWorker.OnWorkCompleted(BGWInfo, SmartFrame.WPF.Controls.Properties.Resources.btnApplyText, Result);
        }

        private void OnLoadBtnClicked(object sender, RoutedEventArgs e) {
            // Loading resets the load data and reads from active sensors only. The steps check the
            // hardware version, prefill prerequisites and then prefill and fill lanes, and
            // LoadLanesSettingsGetBGW as the final batch takes the results into the settings.
            TMEMControl.resetSensorLoadData();

            // get selected sensors
            SensorSettings[] sensors = tisf.Sensors.Values.Where(a => a.IsActive).ToArray();
            if (null == sensors || sensors.Length == 0) {
                return;
            }

            StickyParameter.Visibility = Visibility.Collapsed;
            
            BGWArguments args = new BGWArguments(
                            new BGWDelegate[] { 
                                TISFBatchHelper.EnsureHWVersionBGW, 
                                TISFBatchHelper.LoadSensorSettingsPreFillPrerequisitesBGW, 
                                LoadLanesSettingsPreFillBGW, 
                                LoadLanesSettingsFillBGW
                            },
                            new BGWDelegateArguments(sensors)
                        );
            args.OnWorkCompleted = OWCLoadBGW;
            args.OnFinalBatch = LoadLanesSettingsGetBGW;

            args.Owner = Root as System.Windows.Window;
            args.DlgPosition = getPlaceholder();
            args.FunctionsInfo = new string[] { Properties.Resources.CheckHWVersionBGW, Properties.Resources.IWRelays_bgwLoad_0 };
            args.FunctionsStartPercentage = new int[] { 2, 5, 10, 50, 95 };
            
            Master.BBGW.Run(args);
        }

        /// <summary>
        /// For each sensor it gets the sensor values and prefills lane and measure-zone settings.
        /// The first exception stops the loop and its message becomes the step result; an empty
        /// string means success, also when there is no context.
        /// </summary>
        internal static string LoadLanesSettingsPreFillBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context) {
            if (null == Context) return string.Empty;

            List<SensorSettings> slist = Context.Sensors;

            try {
                foreach (SensorSettings l in slist) {
                    Master.tisfBatchHelper.loadSensorSettings_GetValues(l.Key);
                    Master.tisfBatchHelper.loadLaneSettings_PreFill(l.Key);
                    Master.tisfBatchHelper.loadMeasureZoneSettings_PreFill(l.Key);
                }
            } catch (Exception ex) {
                return ex.Message;
            }
            return string.Empty;
        }

        /// <summary>
        /// Second load stage, filling lane and measure-zone settings for each sensor. Errors are
        /// handled as in the prefill stage.
        /// </summary>
        internal static string LoadLanesSettingsFillBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context) {
            if (null == Context) return string.Empty; 

            List<SensorSettings> slist = Context.Sensors;

            try {
                foreach (SensorSettings l in slist) {
                    Master.tisfBatchHelper.loadLaneSettings_Fill(l.Key);
                    Master.tisfBatchHelper.loadMeasureZoneSettings_Fill(l.Key);
                }
            } catch (Exception ex) {
                return ex.Message;
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads the loaded lane and measure-zone values for each sensor. Exceptions are not caught
        /// here and reach the caller.
        /// </summary>
        internal static void LoadLanesSettingsGet(View_TMEMConfigurator Master, List<SensorSettings> sList) {
            foreach (SensorSettings l in sList) {
                Master.tisfBatchHelper.loadLaneSettings_GetValues(l.Key);
                Master.tisfBatchHelper.loadMeasureZoneSettings_GetValues(l.Key);
            }
        }

        /// <summary>
        /// Reads the values in the batch, then runs TakeOverLoadResults through Dispatcher.Invoke
        /// so that the page controls are updated on the UI thread; its string becomes the batch
        /// result.
        /// </summary>
        private string LoadLanesSettingsGetBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context) {
            if (null == Context) return string.Empty;

            List<SensorSettings> sList = Context.Sensors;
            LoadLanesSettingsGet(Master, sList);
            return this.Dispatcher.Invoke(new Func<List<SensorSettings>, string>(TakeOverLoadResults), new object[] { sList }) as string;
            
        }

        private void OWCLoadBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context, string Result) {
           // Shows the load outcome through the shared completion helper, using the load button
           // text.
           BatchBackgroundWorker.OnWorkCompleted(BGWInfo, SmartFrame.WPF.Controls.Properties.Resources.btnLoadText, Result);
        }
        
        private string TakeOverLoadResults(SensorSettings s) {
            // Commits the loaded lane values for one sensor and resets its display data; the
            // result is always an empty string.
            Master.tisfBatchHelper.loadLaneSettings_CommitValues(s.Key);
            TMEMControl.resetSensorData(s.Key);
            return string.Empty;
        }

        private string TakeOverLoadResults(List<SensorSettings> sList) {
            // Joins the per-sensor results with spaces and trims them, so successful sensors give
            // an empty result. It then rebuilds the lane list and records one undo step for the
            // whole load, with a null object, so no single lane is passed on for lane assignment.
            string result = string.Empty;
            foreach (SensorSettings l in sList) {
                result = result + " " + TakeOverLoadResults(l);
            }
            fillExistingLanes(selectedLane);

            CommitChange(null, new CompareTISFResult() { HasEqualSensors = false }, Properties.Resources.ctxMenu_Load + " " + Properties.Resources.ctxMenu_IWLanesZones);

            TMEMControl.Invalidate();
            return result.Trim();
        }

        private System.Windows.Rect getPlaceholder() {
            // The rectangle is computed from the page's current ActualWidth and ActualHeight, so
            // the dialog position follows the page size at the time the button is clicked.
            return new System.Windows.Rect(new System.Windows.Point(183, this.ActualHeight - 35),
                new System.Windows.Size(ActualWidth - 8, 83));
        }
        
        #endregion

        private void XYCoordinates_CoordinateChanged(object sender, EventArgs e)
        {
            // Finds the row of the edited point by reference equality against PointList.Items,
            // converts its X/Y from the short unit back to metres and moves that node. No undo
            // step is committed here.
            BindablePoint bp = (sender as XYCoordinates)?.DataContext as BindablePoint;
            if (null == bp || SegmentList.SelectedIndex < 0) {
                return;
            }
            LaneSettings l = selectedLaneSettings;
            int i = 0;
            LanePoint np;
            // The selected segment is searched; the point list shows that segment.
            while(i < l.Segments[SegmentList.SelectedIndex].Count) {
                if (i >= PointList.Items.Count) {
                    break;
                }
                np = l.findNode(l.Segments[SegmentList.SelectedIndex][i]);
                if(PointList.Items[i] == bp) {
                    LaneParameterProxy.NodeData nd = new LaneParameterProxy.NodeData(l.Key);
                    nd.nodeKey = np.Key;
                    nd.position = new Point(
                        HMIUnitConverter.convertLengthValue((sender as XYCoordinates).X, HMIUnitConverter.distanceShortConverter.Unit, HMIUnitConverter.LengthUnits.Metre),
                        HMIUnitConverter.convertLengthValue((sender as XYCoordinates).Y, HMIUnitConverter.distanceShortConverter.Unit, HMIUnitConverter.LengthUnits.Metre));
                    ExecuteSetPosition(l, nd);
                    break;
                }
                i++;
            }
        }

        private void TakeoverZones(LaneSettings ls, LaneSettings refls) {
            // Copies zones from refls to ls with the default copy type for the current working
            // mode and ZoneFlag.
            Master.TakeoverZones(ls, refls, 
                App.Settings.Module.View.TMEMConfiguratorSettings.getDefZoneCopyType(
                    TMEMControl.Settings.TISFConfiguration.workingMode,
                    ZoneFlag));
        }
        
        /// <summary>
        /// Creates a lane parallel to s under the given key. The copy gets an empty name, and its
        /// measure zones are emptied (their statistics and triggers cleared first). It is offset by
        /// one width of s, to the left when left is true. It is then added through Master. In
        /// either step, an exception is logged with the key, lane and context and thrown again.
        /// </summary>
        private void AddLane(int key, LaneSettings s, bool left, bool doNotTakeOverZones = false) {
            try {
                LaneSettings nls = new LaneSettings();
                s.CopyTo(nls);
                nls.Key = key;
                nls.HMIName = string.Empty;
                foreach (MeasureZoneSettings mzs in nls.MeasureZones.Values) {
                    mzs.Statistics.Clear();
                    mzs.Trigger.Clear();
                }
                nls.MeasureZones.Clear();

                // With width 3.5 the offset is +3.5 to the right or -3.5 to the left, so an
                // equally wide copy lies edge to edge with the source.
                ShiftToParallel(nls, left ? -s.Width : s.Width);
                
                Master.addLane(nls);
            } catch (Exception e) {
                string detail = string.Format("Execption 1 in AddLane(key:{0}, s:{1}, left: {2}) Master:{3}, tisf:{4}", key, s, left, Master, tisf);
                ErrorManager.Instance.HandleException(new Exception(detail), SwitchLevel.Info);
                throw e;
            }
            try {
                if (tisf.validLaneKey(key)) {
                    // Zones are copied from the source lane unless population is Disabled; then
                    // one undo step is committed and the new lane becomes primary.
                    if (ZoneFlag != App.Settings.Module.View.TMEMConfiguratorSettings.ZonePopulationModes.Disabled) TakeoverZones(tisf.Lanes[key], s);
                    CommitChange(tisf.Lanes[key], new CompareTISFResult() { HasEqualSensors = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + Properties.Resources.str_Lane);
                    fillExistingLanes(key);
                }
                updateAddControl();
            } catch (Exception e) {
                string detail = string.Format("Execption 2 in AddLane(key:{0}, s:{1}, left: {2}) Master:{3}, tisf:{4}", key, s, left, Master, tisf);
                ErrorManager.Instance.HandleException(new Exception(detail), SwitchLevel.Info);
                throw e;
            }
        }

        private void AddLane(LaneSettings l) {
            // Adds the placeholder itself as a real lane. A default name is cleared and the width
            // is set to 3.5. The key is read before adding, so the lane can be found and selected
            // afterwards.
            int oldkey = l.Key;
            if (l.HMIName == Properties.Resources.str_newSensorName) {
                l.HMIName = string.Empty;
            }
            l.Width = 3.5f;
            Master.addLane(l);

            if (tisf.validLaneKey(oldkey)) {
                CommitChange(tisf.Lanes[oldkey], new CompareTISFResult() { HasEqualSensors = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + Properties.Resources.str_Lane);
                fillExistingLanes(oldkey);
            }

            updateAddControl();
        }

        private void RemoveAllLanes(int selKey) {
            // Group lanes are removed without a refill or commit; the primary lane goes last with
            // refill, so the selector is rebuilt once.
            foreach (int key in AuxLanesCtrl.GetLanes()) {
                if (key != selKey) {
                    RemoveLane(key, false, true);
                }
            }
            RemoveLane(selKey, true, true);
        }

        private void RemoveLane(int key) {
            RemoveLane(key, true, false);
        }

        /// <summary>
        /// Picks the lane to select after the removal, then removes the lane. It scans Selector
        /// without its last entry, and only when more than two entries exist. Removing the first
        /// lane selects the next one; removing any later lane selects the first. For entries A, B,
        /// C and the placeholder, removing B selects A and removing A selects B. With two entries
        /// or fewer it stays -1, and fillExistingLanes picks the first remaining lane.
        /// </summary>
        private void RemoveLane(int key, bool refill, bool multipleCall) {
            int selected = -1;
            if (Selector.Items.Count > 2) {
                for (int i = 0; i < Selector.Items.Count - 1; i++) {
                    if (((LaneSettings)Selector.Items[i]).Key == key) {
                        if (0 <= selected) {
                            break;
                        } else {
                            selected = -2;
                        }
                    } else {
                        if (selected == -1) {
                            selected = ((LaneSettings)Selector.Items[i]).Key;
                        }
                        if (selected == -2) {
                            selected = ((LaneSettings)Selector.Items[i]).Key;
                            break;
                        }
                    }
                }
            }

            LaneSettings undoredo = null;
            // Uses the non-short-circuit &, so both flags are evaluated. Only a single removal
            // with refill captures the lane for undo; RemoveAllLanes commits with null.
            if (!multipleCall & refill && Master.settings.TISF.validLaneKey(key)) {
                undoredo = Master.settings.TISF.Lanes[key];
            }

            Master.removeLane(key);

            if (refill) {
                // The TISF backup is taken before the selector is rebuilt and the removal
                // committed.
                Master.settings.BackupTISF();
                fillExistingLanes(selected);
                CommitChange(undoredo, new CompareTISFResult() { HasEqualSensors = false }, SmartFrame.WPF.Controls.Properties.Resources.str_removed);
            }

            updateAddControl();
        }

        /// <summary>
        /// Moves every node sideways by factor along the normal of its segment. All segment
        /// positions are captured first, so normals are computed from the unshifted shape. The step
        /// is divided by |sin| of the angle between tangent and normal, clamped at 0.33: a right
        /// angle gives the offset factor itself, while a sine of 0.2 is raised to 0.33 and gives
        /// about 3.03 × factor. Swapped segments flip the normal.
        /// </summary>
        private void ShiftToParallel(LaneSettings s, double factor) {
            Dictionary<LaneSegment, Point[]> pointsMap = new Dictionary<LaneSegment, Point[]>();
            foreach (LaneSegment seg in s.Segments) {
                Point[] points = new Point[seg.Count];
                for (int i = 0; i < seg.Count; i++) {
                    LanePoint lp = s.findNode(seg[i]);
                    points[i] = PointCalc.getPoint(lp.Position);
                }
                pointsMap[seg] = points;
            }

            foreach (LaneSegment seg in s.Segments) {
                Point[] points = pointsMap[seg];

                for (int i = 0; i < seg.Count; i++) {
                    int n = s.findNodeNo(seg[i]);
                    Vector normal = VectorCalc.getNormalOnSegment(i, points);
                    if (seg.Swapped) {
                        normal = -normal;
                    }
                    double r = Math.Abs(Math.Sin((new Angle(Vector.AngleBetween(VectorCalc.getTangentOnSegment(i, points), normal))).Rad));
                    if (r < 0.33) {
                        r = 0.33;
                    }
                    normal *= factor / r;
                    s.Nodes[n] = new LanePoint(seg[i], PointCalc.getPointF(PointCalc.getPoint(s.Nodes[n].Position) + normal));
                }
            }
        }

        private void ShiftLane(LaneSettings s, Vector diff) {
            // Translates every node by diff; the segments are not touched.
            for (int i = 0; i < s.Nodes.Count; i++) {
                LanePoint pos = s.Nodes[i];
                s.Nodes[i] = new LanePoint(pos.Key, new System.Drawing.PointF(pos.Position.X + (float)diff.X, pos.Position.Y + (float)diff.Y));
            }
        }

        /// <summary>
        /// Applies the width change to each lane in sList except those in butFor (already adjusted)
        /// and redraws them.
        /// </summary>
        private void ChangeLaneWidth(ICollection<LaneSettings> sList, ICollection<LaneSettings> butFor, double diff, StickyNodesStructureNode.StickSide where) {
            foreach (LaneSettings ls in sList) {
                if (!butFor.Contains(ls)) {
                    ChangeLaneWidth(ls, diff, where);
                    TMEMControl.lanesRenderer.Invalidate(ls);
                }
            }
        }

        /// <summary>
        /// Adds diff to the width, clamped at 0.1. For Left or Right the centre line moves by half
        /// the change toward that side, so the opposite edge stays put: width 3 → 4 on Right shifts
        /// the centre 0.5 right, and the left edge stays 1.5 left of the old centre. Same changes
        /// only the width.
        /// </summary>
        private void ChangeLaneWidth(LaneSettings s, double diff, StickyNodesStructureNode.StickSide where) {
            float w = s.Width + (float)(diff);
            if (w < 0.1F) w = 0.1F;
            if (StickyNodesStructureNode.StickSide.Same != where) {
                double k = diff / 2;
                if (StickyNodesStructureNode.StickSide.Right != where) {
                    k = -k;
                }
                ShiftToParallel(s, k);
            }
            s.Width = w;
        }

        /// <summary>
        /// Sticky node control
        /// </summary>
        private ICollection<LaneSettings> AdjustOnDependencies(double diff, int mode) {
            List<LaneSettings> ret;
            ret = new List<LaneSettings>();
            if (null != DependentsWorkingList && null != StickyNodes) {
                foreach (LaneSettings lane in DependentsWorkingList) {
                    if (StickyNodes.ContainsKey(lane)) {
                        ret.Add(lane);
                        double ndiff = diff;
                        updateWidthDiffOnDependencies(lane, StickyNodes[lane], ref ndiff);
                        lane.Width += (float)ndiff;
                        AdjustLaneOnDependency(lane, StickyNodes[lane], mode);
                        TMEMControl.lanesRenderer.Invalidate(lane);
                    }
                }
            }
            return ret;
        }
        
        /// <summary>
        /// Re-snaps the nodes of each segment to the masters' current geometry. Positions are
        /// captured before any node moves. The last referenced point is placed first, then the
        /// first referenced point. Between them, points with two references go to the meeting point
        /// of both offset lines, and runs of single-reference points are handled as chains.
        /// </summary>
        private void AdjustLaneOnDependency(LaneSettings lane, IDictionary<LaneSettings, IDictionary<StickyNodesStructureNode.StickSide, StickyNodesStructureNode>> dependencies, int mode) {
            IDictionary<int, Point[]> segmentPoints = new Dictionary<int, Point[]>();
            for (int seg = 0; seg < lane.Segments.Count; seg++) {
                segmentPoints[seg] = getSegmentPoints(lane, seg);
            }
            for (int seg = 0; seg < lane.Segments.Count; seg++) {
                IDictionary<int, List<StickyPointReference>> sr = getSegmentReference(lane, seg, dependencies);
                LaneSegment ls = lane.Segments[seg];
                int pos = ls.Count - 1;
                for (; 0 <= pos; pos--) {
                    if (sr.ContainsKey(pos)) {
                        break;
                    }
                }
                if (0 <= pos) {
                    Point[] pset = segmentPoints[seg];
                    // Bit 2 of mode (moved end node) is passed only when this point is the
                    // segment's last; the first point below gets bit 1 only when it is point 0.
                    AdjustPoint(lane, ls, pset, pos, mode & (pos == ls.Count - 1 ? 2 : 0), sr[pos][0]);
                    pos--;
                    int spos = 0;
                    for (; spos < pos; spos++) {
                        if (sr.ContainsKey(spos)) {
                            break;
                        }
                    }
                    if (spos <= pos) {
                        AdjustPoint(lane, ls, pset, spos, mode & (spos == 0 ? 1 : 0), sr[spos][0]);
                        spos++;
                        while (spos <= pos) {
                            if (1 < sr[spos].Count) {
                                AdjustPoint(lane, ls, pset, spos, sr[spos][0], sr[spos][1]);
                                spos++;
                            } else if (1 < sr[pos].Count) {
                                AdjustPoint(lane, ls, pset, pos, sr[pos][0], sr[pos][1]);
                                pos--;
                            } else {
                                if (spos == pos) break;
                                int sChain, eChain;
                                findChain(lane, ls, sr, ref spos, ref pos, out sChain, out eChain);
                                AdjustPoints(lane, ls, pset, sChain, eChain, sr[sChain][0], sr[eChain][0]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// eChain is the next referenced index after minP, or maxP+1 when none follows, and minP
        /// moves past it. With references at 2 and 5, minP 2 and maxP 6, this gives sChain 2,
        /// eChain 5 and minP 6.
        /// </summary>
        private void findChain(LaneSettings lane, LaneSegment ls, IDictionary<int, List<StickyPointReference>> references, ref int minP, ref int maxP, out int sChain, out int eChain) {
            sChain = minP;
            eChain = minP + 1;
            while (eChain <= maxP) {
                if (references.ContainsKey(eChain)) {
                    break;
                }
                eChain++;
            }
            minP = eChain + 1;
        }

        /// <summary>
        /// Offsets the master line by distance on spr's side and places the point on it. If mode
        /// &amp; spr.mode is 1, the point keeps its original offset from the start. If it is 2, it
        /// keeps its offset from the end: the original piece of 10 grown to 12 with offOrgPN 8
        /// gives 8 + 2 = 10 from s. Otherwise the point is taken from the offset line by the
        /// single-line overload.
        /// </summary>
        private System.Windows.Point AdjustPoint(Point[] org, int segPoint, int mode, StickyPointReference spr, double distance) {
            Point s = spr.s, e = spr.e;
            AdjustPoints(ref s, ref e, distance, spr.where);
            Vector v = e - s;
            double labs = v.Length;
            v.Normalize();
            switch (mode & spr.mode) {
                case 1:
                    return s + v * spr.offOrgP;
                case 2:
                    labs -= (spr.eOrg - spr.sOrg).Length;
                    return s + v * (spr.offOrgPN + labs);
                default:
                    return AdjustPoint(org[segPoint], s, e);
            }
        }

        private void AdjustPoint(LaneSettings lane, LaneSegment ls, Point[] org, int segPoint, int mode, StickyPointReference spr) {
            int node = ls[segPoint];
            int i = lane.findNodeNo(node);
            // Centre-to-centre distance is half the sum of both widths: a master of 3.5 and a lane
            // of 3.0 are kept 3.25 apart.
            lane.Nodes[i] = new LanePoint(node, SmartFrame.Generic.PointCalc.getPointF(AdjustPoint(org, segPoint, mode, spr, (spr.width + lane.Width) / 2)));
        }

        /// <summary>
        /// A point shared by two pieces is placed using both references, each offset line computed
        /// with its own master width and side.
        /// </summary>
        private void AdjustPoint(LaneSettings lane, LaneSegment ls, Point[] org, int segPoint, StickyPointReference spr0, StickyPointReference spr1) {
            int node = ls[segPoint];
            int i = lane.findNodeNo(node);
            Point s0 = spr0.s, s1 = spr1.s, e0 = spr0.e, e1 = spr1.e;
            AdjustPoints(ref s0, ref e0, (spr0.width + lane.Width) / 2, spr0.where);
            AdjustPoints(ref s1, ref e1, (spr1.width + lane.Width) / 2, spr1.where);
            
            lane.Nodes[i] = new LanePoint(node, SmartFrame.Generic.PointCalc.getPointF(AdjustPoint(org[segPoint], 
                s0, 
                e0, 
                s1, 
                e1
                )));
        }

        /// <summary>
        /// Moves an inner chain point by a blend of the two end shifts, weighted by how far along
        /// it lies between the chain ends.
        /// </summary>
        private void AdjustPoints(LaneSettings lane, LaneSegment ls, Point[] org, int segPoint, int segPointS, Vector vS,  int segPointE, Vector vE) {
            int node = ls[segPoint];
            int i = lane.findNodeNo(node);
            
            lane.Nodes[i] = new LanePoint(node, SmartFrame.Generic.PointCalc.getPointF(AdjustPoint(org[segPoint], 
                org[segPointS], 
                vS,
                org[segPointE],
                vE)));
        }

        /// <summary>
        /// Snaps both chain ends to their references. The loop then moves points from segPointS+1
        /// through segPointE-2 by blending the two end shifts.
        /// </summary>
        private void AdjustPoints(LaneSettings lane, LaneSegment ls, Point[] org, int segPointS, int segPointE, StickyPointReference sprS, StickyPointReference sprE) {
            Point orgS = org[segPointS];
            Point orgE = org[segPointE];
            Point sS = AdjustPoint(org, segPointS, 0, sprS, (sprS.width + lane.Width) / 2);
            Point sE = AdjustPoint(org, segPointE, 0, sprE, (sprE.width + lane.Width) / 2);

            int node = ls[segPointS];
            int i = lane.findNodeNo(node);
            lane.Nodes[i] = new LanePoint(node, SmartFrame.Generic.PointCalc.getPointF(sS));

            node = ls[segPointE];
            i = lane.findNodeNo(node);
            lane.Nodes[i] = new LanePoint(node, SmartFrame.Generic.PointCalc.getPointF(sE));

            for (int segPoint = segPointS + 1; segPoint < segPointE - 1; segPoint++) {
                AdjustPoints(lane, ls, org, segPoint, segPointS, sS - orgS, segPointE, sE - orgE);
            }
        }

        /// <summary>
        /// Shifts the line s–e by dist along VectorCalc.getNormal, negated for Left; Same leaves
        /// the line unchanged.
        /// </summary>
        private void AdjustPoints(ref Point s, ref Point e, double dist, StickyNodesStructureNode.StickSide where) {
            if (StickyNodesStructureNode.StickSide.Same == where) {
                return;
            }
            if (StickyNodesStructureNode.StickSide.Right != where) {
                dist = -dist;
            }
            Vector v = e - s;
            v = VectorCalc.getNormal(v) * dist;

            e += v;
            s += v;
        }

        /// <summary>
        /// Single-line placement; the result is VectorCalc.LotPointLine for org on the line s–e.
        /// </summary>
        private Point AdjustPoint(Point org, Point s, Point e) {
            return VectorCalc.LotPointLine(org, s, e);
        }

        private Point AdjustPoint(Point org, Point s0, Point e0, Point s1, Point e1) {
            // The intersection is used only when the lines differ by more than about 5.7° (|sin| >
            // 0.1) and getLineIntersection succeeds. Otherwise the point is placed on the second
            // line alone.
            if (Math.Abs(Math.Sin((new Angle(Vector.AngleBetween(e0 - s0, e1 - s1))).Rad)) > 0.1) {
                Point ret = new Point();
                if (VectorCalc.getLineIntersection(s0, e0, s1, e1, ref ret)) {
                    return ret;
                }
            }

            return AdjustPoint(org, s1, e1);            
        }

        private void AdjustPoint(ref Point p0, ref Point p1, Point s0, Point e0, Point s1, Point e1) {
            Vector ocnextAGS = e0 - s1;
            Vector ocAGS = e1 - s1;

            if (Math.Abs(Math.Sin(new Angle(Vector.AngleBetween(ocnextAGS, ocAGS)).Rad)) > 0.1) {
                p0 = AdjustPoint(p0, s0, e0);
                p1 = AdjustPoint(p1, s1, e1);
            } else {
                Point tp0 = p0;
                Point tp1 = p1;
                Vector shift = (VectorCalc.LotPointLine(tp0, s0, e0) - tp0 + (VectorCalc.LotPointLine(tp1, s1, e1) - tp1)) / 2;
                p0 = AdjustPoint(tp0, s0, e0, tp0 + shift, tp1 + shift);
                p1 = AdjustPoint(tp1, tp0 + shift, tp1 + shift, s1, e1);
            }
        }

        private Point AdjustPoint(Point org, Point org0, Vector vShift0, Point org1, Vector vShift1) {
            // Blends the shifts by the point's factor between org0 and org1: with factor 0.25 the
            // move is 0.25·vShift1 + 0.75·vShift0.
            double factor = VectorCalc.factorPointOnSegment(org, org0, org1);
            Vector v = factor * vShift1 + (1 - factor) * vShift0;
            return org + v;
        }

        /// <summary>
        /// Moves one node and updates nodes that depend on it inside the lane. Bit 1 is set when
        /// the node is one of a segment's first two points and bit 2 when it is one of its last
        /// two. In a four-point segment, index 1 gives 1 and index 2 gives 2; a two-point segment
        /// gives 3. The row is updated, and the group is re-snapped with no width change. The
        /// method returns true even when the node is found in no segment.
        /// </summary>
        private bool ExecuteSetPosition(LaneSettings s, LaneParameterProxy.NodeData nd) {
            if (null == nd)
                return false;

            int seg = s.findSegmentFromNode(nd.nodeKey);
            int left = 0;
            if (0 <= seg) {
                LanePoint p = new LanePoint(nd.nodeKey, SmartFrame.Generic.PointCalc.getPointF(nd.position));
                s.updateDependingNodes(p, seg);
                s.updateSwappedDependencies(seg);
                for(int i = 0; i < s.Segments[seg].Count; i++) {
                    if(s.Segments[seg][i] == nd.nodeKey) {
                        if(i <= 1) left |= 1;
                        if(i >= s.Segments[seg].Count - 2) left |= 2;
                        updatePointData(seg, i, p);
                        break;
                    }
                }
                AdjustOnDependencies(0, left);
            }

            return true;
        }

        private bool ExecuteSetLanePosition(LaneSettings s, LaneParameterProxy.NodeData nd) {
            if (null == nd)
                return false;

            // Translates the primary lane and each group lane by the same vector, so the group
            // keeps its layout.
            Vector diff = nd.translation;

            ShiftLane(s, diff);
            foreach (LaneSettings l in AuxLanesCtrl.GetLanesSettings()) {
                if (s != l) {
                    ShiftLane(l, diff);
                    TMEMControl.lanesRenderer.Invalidate(l);
                }
            }
            return true;
        }
        
        /// <summary>
        /// Adds a node with a fresh key, up to six points per segment. With nextNode -1 it is
        /// appended after the last point. Otherwise the index scan goes back from the end to
        /// nextNode and InsertAt uses that index: for [5,7,9] with nextNode 7 the index is 1. The
        /// segment list is reset to force a refresh, the sticky tree is rebuilt and the change is
        /// committed.
        /// </summary>
        private bool ExecuteAddNode(LaneSettings s, LaneParameterProxy.SegData sd) {
            if (null == sd)
                return false;

            LaneSegment sg = s.Segments[sd.segId];
            int nesp = sg.Count - 1;
            if(sg.Count < 6) {
                LanePoint p = new LanePoint();
                p.Key = s.findNextNodeKey();
                p.Position = SmartFrame.Generic.PointCalc.getPointF(sd.position);
                s.Nodes.Add(p);
                if(-1 == sd.nextNode) {
                    sg[nesp + 1] = p.Key;
                } else {
                    while(nesp > 0 && sg[nesp] != sd.nextNode) nesp--;
                    sg.InsertAt(p.Key, nesp);
                }

                s.Segments[sd.segId] = sg;
            }

            SegmentList.SelectedIndex = -1;
            // Setting -1 first forces SelectionChanged, so the point rows are rebuilt even when
            // the same segment is selected again.
            SegmentList.SelectedIndex = sd.segId;
            PointList.SelectedIndex = nesp;

            UpdateStickyNodes();

            CommitChange(s, new CompareTISFResult() { HasEqualSensors = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + SmartFrame.WPF.Controls.Properties.Resources.str_Node);
            return true;
        }

        private bool ExecuteRemoveNode(LaneSettings s, LaneParameterProxy.SegData sd) {
            if (null == sd)
                return false;

            // Removes the node key from the segment. The node that then sits at the removed index
            // gets its dependencies updated and is selected. The node is also dropped from the
            // lane's node list, the sticky tree is rebuilt and the removal is committed.
            if (0 <= sd.segId) {
                LaneSegment seg = s.Segments[sd.segId];
                int prevSegPointPos = -1;
                for (int i = 0; i < seg.Count; i++) {
                    if (seg[i] == sd.prevNode) {
                        seg.RemoveAt(i);
                        prevSegPointPos = i;
                        break;
                    }
                }
                s.Segments[sd.segId] = seg;
                SegmentList.SelectedIndex = -1;
                SegmentList.SelectedIndex = sd.segId;
                if (0 <= prevSegPointPos && prevSegPointPos < seg.Count) {
                    LanePoint sp = s.findNode(seg[prevSegPointPos]);
                    if (!sp.isEmpty) {
                        s.updateDependingNodes(sp, sd.segId);
                        s.updateSwappedDependencies(sd.segId);
                    }
                    PointList.SelectedIndex = prevSegPointPos;
                }
            }
            int i2 = s.findNodeNo(sd.prevNode);
            if (0 <= i2) {
                s.Nodes.RemoveAt(i2);
            }

            UpdateStickyNodes();

            CommitChange(s, new CompareTISFResult() { HasEqualSensors = false }, SmartFrame.WPF.Controls.Properties.Resources.str_Node + " " + SmartFrame.WPF.Controls.Properties.Resources.str_removed);
            return true;
        }

        /// <summary>
        /// A lane may hold at most twelve segments. The new segment runs from sd.prevNode to a new
        /// node at sd.position. Swapped is set to "branching from the first node of segment 0" XOR
        /// the source segment's Swapped: from the first node of an unswapped segment 0 it is true;
        /// from anywhere else on an unswapped segment it is false. No undo step is committed here.
        /// </summary>
        private bool ExecuteAddSegment(LaneSettings s, LaneParameterProxy.SegData sd) {
            if (s.Segments.Count >= 12) {
                return false;
            }
            if (null == sd)
                return false;

            LanePoint p = new LanePoint();
            p.Key = s.findNextNodeKey();
            p.Position = SmartFrame.Generic.PointCalc.getPointF(sd.position);
            s.Nodes.Add(p);

            LaneSegment sg = new LaneSegment();
            sg[0] = sd.prevNode;
            sg[1] = p.Key;
            LaneSegment cSeg = s.Segments[sd.segId];
            sg.Swapped = ((sd.segId == 0 && sd.prevNode == cSeg[0]) ^ cSeg.Swapped);
            
            s.Segments.Add(sg);

            fillSegmentList(s, s.Segments.Count - 1);

            UpdateStickyNodes();

            return true;
        }

        private bool ExecuteRemoveSegment(LaneSettings s, LaneParameterProxy.SegData sd) {
            // Removing the only segment of a real lane removes the whole lane.
            if (s.Segments.Count <= 1 && s.Key != newLane.Key) {
                RemoveLane(s.Key);
                return true;
            }
            if (null == sd)
                return false;

            if (sd.segId < 0) {
                return false;
            }
            
            LaneSegment seg = s.Segments[sd.segId];

            // Deletes the segment's nodes from the end down to index 1; its first node stays, so
            // the segment it branched from keeps its point.
            for (int i = seg.Count - 1; 0 < i; i--) {
                int l = s.findNodeNo(seg[i]);
                if (0 <= l) {
                    s.Nodes.RemoveAt(l);
                }
            }
            s.Segments.RemoveAt(sd.segId);
            fillSegmentList(s, 0);

            UpdateStickyNodes();

            return true;
        }

        /// <summary>
        /// Changes width toward one side: diff is the requested width minus the current one, for
        /// example 3.0 → 3.6 on Right gives 0.6 and a centre shift of 0.3. Dependent lanes are
        /// re-snapped, taking the width change only in sticky mode. The remaining group lanes get
        /// the same diff and side, and the TISF backup is updated.
        /// </summary>
        private bool ExecuteSetWidthLR(LaneSettings s, LaneParameterProxy.LaneData ld) {
            if(null == ld)
                return false;

            double diff = ld.width - s.Width;
            StickyNodesStructureNode.StickSide where = ld.right ?
                StickyNodesStructureNode.StickSide.Right : StickyNodesStructureNode.StickSide.Left;
            ChangeLaneWidth(s, diff, where);
            
            List<LaneSettings> changed = new List<LaneSettings>() { s };
            changed.AddRange(AdjustOnDependencies(StickedLanesWidthAndShift ? diff : 0, 0));
            ChangeLaneWidth(AuxLanesCtrl.GetLanesSettings(), changed, diff, where);
            Master.settings.BackupTISF();
            
            return true;
        }
        
        private bool ExecuteSetWidth(LaneSettings s, LaneParameterProxy.LaneData ld) {
            if (null == ld)
                return false;

            // Symmetric variant: the centre line stays put while dependent lanes and the rest of
            // the group follow as in ExecuteSetWidthLR.
            double diff = ld.width - s.Width;
            StickyNodesStructureNode.StickSide where = StickyNodesStructureNode.StickSide.Same;
            s.Width += (float)diff;
            List<LaneSettings> changed = new List<LaneSettings>() { s };
            changed.AddRange(AdjustOnDependencies(StickedLanesWidthAndShift ? diff : 0, 0));
            ChangeLaneWidth(AuxLanesCtrl.GetLanesSettings(), changed, diff, where);
            Master.settings.BackupTISF();
            return true;
        }

        /// <summary>
        /// When the direction's reversed state flips, each zone on the lane is moved by its
        /// RangeAhead: Position 20 with RangeAhead 5 becomes 15 when the lane turns reversed and
        /// goes back to 20 when it turns back. If any zone moved, sensor data is reset for all
        /// sensors (-1).
        /// </summary>
        private void SetLaneDirection(LaneSettings ls, LaneSettings.LaneTrafficDirectionType newDir) {
            bool isDirChanged = false;
            if (
                LaneSettings.IsDirectionReversed(ls.TrafficDirectionType) !=
                LaneSettings.IsDirectionReversed(newDir)) {

                float normalize = LaneSettings.IsDirectionReversed(newDir) ? 1 : -1;
                foreach (ZoneSettings z in tisf.Zones.Values) {
                    if (z.Lane == ls.Key) {
                        z.Position = z.Position - normalize * z.RangeAhead;
                        isDirChanged = true;
                    }
                }
            }
            if(isDirChanged) {
                TMEMControl?.resetSensorData(-1);
            }

            ls.TrafficDirectionType = newDir;
        }
        
        private bool ExecuteChangeDir(LaneSettings s, LaneParameterProxy.LaneData ld) {
            if (null == ld)
                return false;

            SetLaneDirection(s, ld.dirType);
            tbDirection.Tag = getTagOfDirectionType(s.TrafficDirectionType);
           
            // Group lanes take the new direction if it is allowed for them, otherwise its
            // counterpart from TISFSettings.getMatching. Lanes that allow neither are skipped, and
            // one commit covers the whole group.
            foreach (LaneSettings ls in AuxLanesCtrl.GetLanesSettings()) {
                if (s != ls && ls.TrafficDirectionType != s.TrafficDirectionType) {
                    List<LaneSettings.LaneTrafficDirectionType> lstdt = tisf.getAllowedTrafficDirectionTypes(ls);
                    LaneSettings.LaneTrafficDirectionType norm = s.TrafficDirectionType;
                    if (!lstdt.Contains(norm)) {
                        norm = TISFSettings.getMatching(norm);
                        if (!lstdt.Contains(norm)) {
                            continue;
                        }
                    }
                    SetLaneDirection(ls, norm);
                    TMEMControl.lanesRenderer.Invalidate(ls);
                }
            }

            CommitChange(s, new CompareTISFResult() { HasEqualSensors = false }, SmartFrame.WPF.Controls.Properties.Resources.str_New + " " + Properties.Resources.polygonType_Direction);
            return true;
        }

        private bool ExecuteAddLane(LaneSettings s, LaneParameterProxy.LaneData ld) {
            if (null == ld)
                return false;

            // The new lane gets the next free key and is placed left when ld.right is false; it
            // then becomes the primary lane.
            int nsk = TISFSettings.findNextKey(tisf.Lanes.Keys);
            AddLane(nsk, s, !ld.right, ld.doNotTakeOverZones);
            
            Select(nsk);
            return true;
        }

        private bool ExecuteRemove(LaneSettings s) {
            // The placeholder and a null lane are refused; otherwise the lane and its group are
            // removed.
            if (null == s || s == newLane) {
                return false;
            }

            RemoveAllLanes(s.Key);

            return true;
        }
        
        private bool ExecuteStickLane(LaneSettings s, int key) {
            // Replaces o's geometry with a copy of s's nodes and segments and keeps o's own width.
            // The side comes from o's first node relative to the first two nodes of s. The copy is
            // then offset by half the summed widths, for example 3.5 and 3.0 give 3.25, negated on
            // the left side, and committed.
            if (!tisf.validLaneKey(key) || s.Key == key) {
                return false;
            }

            LaneSettings o = tisf.Lanes[key];

            LaneSettings master = s;
            Point oMP1 = PointCalc.getPoint(master.findNode(s.Segments[0][0]).Position);
            Point oMP2 = PointCalc.getPoint(master.findNode(s.Segments[0][1]).Position);
            bool right = VectorCalc.isRight(PointCalc.getPoint(o.findNode(o.Segments[0][0]).Position), oMP1, oMP2);
            
            o.Nodes = new ObservableList<LanePoint>();
            o.Segments = new ObservableList<LaneSegment>();
            foreach (LanePoint np in s.Nodes) {
                o.Nodes.Add(new LanePoint(np.Key, np.Position));
            }
            foreach (LaneSegment seg in s.Segments) {
                o.Segments.Add(new LaneSegment() { Points = seg.Points, Swapped = seg.Swapped });
            }
            
            double o2m = (s.Width + o.Width) / 2;
            if (!right) {
                o2m = -o2m;
            }

            ShiftToParallel(o, o2m);

            CommitChange(o, new CompareTISFResult { HasEqualSensors = false }, Properties.Resources.str_nestledTo + " " + s.HMIName);

            return true;
        }

        private void ResetLaneGroup() {
            // Empties the group, resets all field opacities and rebuilds, and so clears, the
            // sticky tree.
            AuxLanesCtrl.Reset();
            UpdateAuxFields(null, null);
            UpdateStickyNodes();
        }

        private void UpdateStickyNodes() {
            // The tree is built only when there is a group and a real primary lane. The primary
            // lane is taken out of the collection before the tree is built around it. The sticky
            // options are visible exactly when a tree exists.
            ICollection<LaneSettings> lanes = AuxLanesCtrl.GetLanesSettings();
            StickyNodes = null;
            DependentsWorkingList = null;
            if (0 < lanes.Count && tisf.validLaneKey(selectedLane)) {
                LaneSettings l = tisf.Lanes[selectedLane];
                lanes.Remove(l);
                StickyNodes = createDependencyTree(l, lanes);
                DependentsWorkingList = getDependencyList();
            }

            StickyParameter.Visibility = null == StickyNodes 
                ? Visibility.Collapsed 
                : Visibility.Visible;
        }

        /// <summary>
        /// Maps each dependent lane to the lanes it leans on, and for each of those, to the side
        /// (Same, Right, Left) with the matched segment pieces.
        /// </summary>
        private Dictionary<LaneSettings, IDictionary<LaneSettings, IDictionary<StickyNodesStructureNode.StickSide, StickyNodesStructureNode>>> StickyNodes;
        /// <summary>
        /// Order in which AdjustOnDependencies visits dependent lanes, built by getDependencyList.
        /// </summary>
        private ICollection<LaneSettings> DependentsWorkingList;

        /// <summary>
        /// Searches outward from Master: each lane in processed is compared with the lanes still in
        /// the work group, and a match records the dependency and queues the matched lane as a
        /// master in turn. This finds chains: if group lane A lies beside the primary lane and B
        /// only beside A, B is found when A is processed. Each slave lane's point map is consumed
        /// as pieces match, so a piece attaches to one master side at most.
        /// </summary>
        private static Dictionary<LaneSettings, IDictionary<LaneSettings, IDictionary<StickyNodesStructureNode.StickSide, StickyNodesStructureNode>>>
            createDependencyTree(LaneSettings Master, ICollection<LaneSettings> laneGroup) {

            Dictionary<LaneSettings, IDictionary<LaneSettings, IDictionary<StickyNodesStructureNode.StickSide, StickyNodesStructureNode>>>
                dependencies = new Dictionary<LaneSettings, IDictionary<LaneSettings, IDictionary<StickyNodesStructureNode.StickSide, StickyNodesStructureNode>>>();

            if (null == laneGroup || laneGroup.Count == 0 || null == Master) {
                return dependencies;
            }

            // the working group (are removed when they are handled)
            List<LaneSettings> workGroup = new List<LaneSettings>(laneGroup);

            List<LaneSettings> processed = new List<LaneSettings>() { Master };

            // calculate all lane points which have to be processed
            Dictionary<LaneSettings, HashSet<int>> pointMaps = new Dictionary<LaneSettings, HashSet<int>>();
            foreach (LaneSettings m in workGroup) {
                pointMaps[m] = getPointMap(m);
            }

            for (int mPos = 0; mPos < processed.Count; mPos++) {
                LaneSettings mLane = processed[mPos];
                if (workGroup.Contains(mLane)) {
                    workGroup.Remove(mLane);
                }

                foreach (LaneSettings sLane in workGroup) {
                    IDictionary<StickyNodesStructureNode.StickSide, StickyNodesStructureNode> matches = CheckDependency(mLane, sLane, pointMaps[sLane]);
                    if (null != matches && matches.Count > 0) {
                        if (!dependencies.ContainsKey(sLane)) {
                            dependencies[sLane] = new Dictionary<LaneSettings, IDictionary<StickyNodesStructureNode.StickSide, StickyNodesStructureNode>>();
                        }
                        dependencies[sLane][mLane] = matches;
                        if (!processed.Contains(sLane)) {
                            processed.Add(sLane);
                        }
                    }
                }
            }
            return dependencies;
        }

        /// <summary>
        /// Orders dependents so that masters come first. Lanes whose masters are not themselves
        /// dependents, such as lanes that lean only on the primary lane, go first. Dependents that
        /// also serve as masters follow once none of their own masters is still pending, and the
        /// scan restarts after each placement. Any leftovers form a cycle and are reported.
        /// Remaining lanes are appended last.
        /// </summary>
        private ICollection<LaneSettings> getDependencyList() {
            if (null == StickyNodes) {
                return null;
            }
            List<LaneSettings> tree = new List<LaneSettings>();
            List<LaneSettings> hasDependenciesInTree = new List<LaneSettings>();
            List<LaneSettings> unhandled = new List<LaneSettings>(StickyNodes.Keys);
            
            // dependency tree (bottom up)
            foreach (LaneSettings sLane in StickyNodes.Keys) {
                bool topLevel = true;
                foreach (LaneSettings mLane in StickyNodes[sLane].Keys) {
                    if (unhandled.Contains(mLane)) {
                        topLevel = false;
                        if (!hasDependenciesInTree.Contains(mLane))
                            hasDependenciesInTree.Add(mLane);
                    }
                }
                if (topLevel) {
                    tree.Add(sLane);
                }
            }
            foreach(LaneSettings ls in tree) {
                unhandled.Remove(ls);
                hasDependenciesInTree.Remove(ls);
            }
            foreach (LaneSettings ls in hasDependenciesInTree) {
                unhandled.Remove(ls);
            }

            // let's handle all lanes with just one dependency, sorting these to the end.
            for (int i = 0; i < hasDependenciesInTree.Count; i++) {
                LaneSettings ls = hasDependenciesInTree[i];
                bool first = true;

                foreach (LaneSettings dop in StickyNodes[ls].Keys) {
                    if (hasDependenciesInTree.Contains(dop)) {
                        first = false;
                        break;
                    }
                }
                if (first) {
                    if (!tree.Contains(ls))
                        tree.Add(ls);
                    hasDependenciesInTree.Remove(ls);
                    i = -1;
                }
            }

            // finding a circle: 
            if (0 < hasDependenciesInTree.Count) {
                ErrorManager.Instance.HandleException(new Exception(Properties.Resources.str_LaneWrigth_InvalidDependencyStructure), SwitchLevel.Info);
            }

            tree.AddRange(unhandled);
            return tree;
        }

        private static IDictionary<StickyNodesStructureNode.StickSide, StickyNodesStructureNode>
            CheckDependency(LaneSettings master, LaneSettings s, HashSet<int> pointMap) {
            Dictionary<StickyNodesStructureNode.StickSide, StickyNodesStructureNode> result;
            result = new Dictionary<StickyNodesStructureNode.StickSide, StickyNodesStructureNode>();
            
            try {
                double withMOffset;
                withMOffset = (master.Width + s.Width) / 2;

                // iterating all segments from slave, checking one after again, 
                for (int msCnt = 0; msCnt < s.Segments.Count; msCnt++) {
                    Point[] segSPoints = getSegmentPoints(s, msCnt);

                    for (int mmCnt = 0; mmCnt < master.Segments.Count; mmCnt++) {
                        Point[] segMPoints = getSegmentPoints(master, mmCnt);

                        CheckDependency(result, pointMap, mmCnt, segMPoints, msCnt, segSPoints, withMOffset);
                    }
                }
            } catch { }
            return result;
        }

        private static void CheckDependency(IDictionary<StickyNodesStructureNode.StickSide, StickyNodesStructureNode> result, 
            HashSet<int> pointMap, 
            int mSeg,
            Point[] mPoints,
            int sSeg,
            Point[] sPoints,
            double width) {

            // Pieces are keyed by their start point, so the segment's last point code can never
            // start one and is removed first.
            pointMap.Remove(StickyNodesStructureNode.getSegmentPointCode(sSeg, sPoints.Length - 1));
            
            // Tests the master line itself (Same), then the line offset by +width (Right), then by
            // -width (Left). It stops as soon as every piece of this slave segment has been
            // attached.
            CheckDependency(result, pointMap, StickyNodesStructureNode.StickSide.Same, mSeg, mPoints, sSeg, sPoints);
            if (!hasSegmentPoints(pointMap, sSeg, sPoints.Length)) {
                return;
            }
            Point[] lRP = VectorCalc.getParallel(mPoints, width);

            CheckDependency(result, pointMap, StickyNodesStructureNode.StickSide.Right, mSeg, lRP, sSeg, sPoints);
            if (!hasSegmentPoints(pointMap, sSeg, sPoints.Length)) {
                return;
            }

            Point[] lRPL = VectorCalc.getParallel(mPoints, -width);

            CheckDependency(result, pointMap, StickyNodesStructureNode.StickSide.Left, mSeg, lRPL, sSeg, sPoints);
        }

        private static void CheckDependency(IDictionary<StickyNodesStructureNode.StickSide, StickyNodesStructureNode> result,
            HashSet<int> pointMap,
            StickyNodesStructureNode.StickSide side,
            int mSeg,
            Point[] mPoints,
            int sSeg,
            Point[] sPoints
            ) {
            // iterating all segmentdata of current master, looking for segmentpoints from s

            for (int msPCnt = 0; msPCnt < sPoints.Length - 1; msPCnt++) {
                int key = StickyNodesStructureNode.getSegmentPointCode(sSeg, msPCnt);
                if (pointMap.Contains(key)) {
                    for (int mmPCnt = 0; mmPCnt < mPoints.Length - 1; mmPCnt++) {
                        if (CheckDependency(
                            sPoints[msPCnt], sPoints[msPCnt + 1],
                            mPoints[mmPCnt], mPoints[mmPCnt + 1])) {
                            pointMap.Remove(key);
                            if (!result.ContainsKey(side)) {
                                result[side] = new StickyNodesStructureNode() { where = side };
                            }

                            result[side].Sticky[key] = new StickyPointOriginalReference() { 
                                refCode = StickyNodesStructureNode.getSegmentPointCode(mSeg, mmPCnt),
                                s = mPoints[mmPCnt],
                                e = mPoints[mmPCnt + 1],
                                offsetP = VectorCalc.offsetPointOnSegment(sPoints[msPCnt], mPoints[mmPCnt], mPoints[mmPCnt + 1]),
                                offsetPN = VectorCalc.offsetPointOnSegment(sPoints[msPCnt + 1], mPoints[mmPCnt], mPoints[mmPCnt + 1])
                            };
                            break;
                        }
                    }
                }
            }

        }
        
        private static bool CheckDependency(Point s0, Point e0, Point s1, Point e1) {
            // Two pieces match when both slave endpoints lie within 0.3 of the master line and
            // they overlap along it: an endpoint of either piece must fall at a factor between 0
            // and 1 of the other.
            if (!VectorCalc.isOn(s0, s1, e1, 0.3) || !VectorCalc.isOn(e0, s1, e1, 0.3)) {
                return false;
            }

            Vector l1 = e1 - s1;

            double intUp = VectorCalc.factorPointOnSegment(s0, s1, l1);
            if (intUp >= 0 && intUp <= 1) {
                return true;
            }

            intUp = VectorCalc.factorPointOnSegment(e0, s1, l1);
            if (intUp >= 0 && intUp <= 1) {
                return true;
            }

            l1 = e0 - s0;
            intUp = VectorCalc.factorPointOnSegment(e1, s0, l1);
            if (intUp >= 0 && intUp <= 1) {
                return true;
            }

            intUp = VectorCalc.factorPointOnSegment(s1, s0, l1);
            return intUp >= 0 && intUp <= 1;
        }

        /// <summary>
        /// Returns the positions of a segment's nodes in order and throws, naming the lane and
        /// segment, when a node key cannot be found.
        /// </summary>
        private static Point[] getSegmentPoints(LaneSettings s, int seg) {
            LaneSegment ls = s.Segments[seg];
            Point[] ret = new Point[ls.Count];
            for (int p = 0; p < ret.Length; p++) {
                LanePoint np = s.findNode(ls[p]);
                if(np.Key < 0) {
                    throw new Exception(Properties.Resources.str_LaneWrigth_InvalidLaneSegmentDefinition + s.HMIName + Properties.Resources.str_LaneWrigth_Segment + seg.ToString());
                }
                ret[p] = PointCalc.getPoint(np.Position);
            }
            return ret;
        }

        private static bool hasSegmentPoints(HashSet<int> mask, int seg, int maxP) {
            // Reports whether any point of this segment is still waiting for a match.
            for (int i = 0; i < maxP; i++) {
                if (mask.Contains(StickyNodesStructureNode.getSegmentPointCode(seg, i))) {
                    return true;
                }
            }
            return false;
        }

        private static HashSet<int> getPointMap(LaneSettings s) {
            // Codes every point of every segment: a lane with segments of two and three points
            // gives {0, 1, 100, 101, 102}.
            HashSet<int> ret = new HashSet<int>();
            for (int i = 0; i < s.Segments.Count; i++) {
                int j = 0;
                while (j < s.Segments[i].Count) {
                    ret.Add(StickyNodesStructureNode.getSegmentPointCode(i, j));
                    j++;
                }
            }
            return ret;
        }

        /// <summary>
        /// Collects, for one segment of the lane, the references to its masters' current geometry.
        /// A piece starting at point p is recorded for both p and p+1, so an inner point shared by
        /// two matched pieces gets two references and is placed at their meeting point.
        /// </summary>
        private IDictionary<int, List<StickyPointReference>> getSegmentReference(
            LaneSettings lane,
            int seg,
            IDictionary<LaneSettings, IDictionary<StickyNodesStructureNode.StickSide, StickyNodesStructureNode>>
            dependencies) {
            Dictionary<int, List<StickyPointReference>> ret = new Dictionary<int, List<StickyPointReference>>();
            foreach (LaneSettings mslane in dependencies.Keys) {
                foreach (StickyNodesStructureNode.StickSide sTyp in dependencies[mslane].Keys) {
                    StickyNodesStructureNode sns = dependencies[mslane][sTyp];
                    foreach (int key in sns.Sticky.Keys) {
                        int ssg, ssp;
                        StickyNodesStructureNode.getSegmentPointFromCode(key, out ssg, out ssp);
                        if (seg == ssg) {
                            StickyPointReference spr = new StickyPointReference() { width = mslane.Width, where = sTyp };
                            if (getReferencePoints(mslane, sns.Sticky[key], ref spr)) {
                                if (!ret.ContainsKey(ssp)) {
                                    ret[ssp] = new List<StickyPointReference>() { spr };
                                } else {
                                    ret[ssp].Add(spr);
                                }
                                ssp++;
                                if (!ret.ContainsKey(ssp)) {
                                    ret[ssp] = new List<StickyPointReference>() { spr };
                                } else {
                                    ret[ssp].Add(spr);
                                }
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Rebuilds a reference from the master's current nodes and returns false when the stored
        /// piece or its nodes no longer exist. Mode bit 1 marks the master's first piece and bit 2
        /// its last: in a three-point segment piece 0 gives 1 and piece 1 gives 2, while a
        /// two-point segment gives 3.
        /// </summary>
        private bool getReferencePoints(LaneSettings lane, StickyPointOriginalReference spor, ref StickyPointReference spr) {
            int seg, segPoint;

            StickyNodesStructureNode.getSegmentPointFromCode(spor.refCode, out seg, out segPoint);

            if (seg >= lane.Segments.Count) {
                return false;
            }
            LaneSegment ls = lane.Segments[seg];
            if (segPoint >= ls.Count - 1) {
                return false;
            }
            
            spr.mode = (0 == segPoint ? 1 : 0) | (segPoint == ls.Count - 2 ? 2 : 0);

            LanePoint lp = lane.findNode(ls[segPoint]);
            if (lp.Key < 0) {
                return false;
            }
            spr.s = PointCalc.getPoint(lp.Position);
            lp = lane.findNode(ls[segPoint + 1]);
            if (lp.Key < 0) {
                return false;
            }
            spr.e = PointCalc.getPoint(lp.Position);

            spr.sOrg = spor.s;
            spr.eOrg = spor.e;
            spr.offOrgP = spor.offsetP;
            spr.offOrgPN = spor.offsetPN;
            return true;
        }

        /// <summary>
        /// If the lane sits on the Same side of any master, diff is replaced so the lane ends up
        /// with that master's width: master 4.0 and lane 3.5 give 0.5.
        /// </summary>
        private void updateWidthDiffOnDependencies(LaneSettings lane,
            IDictionary<LaneSettings, IDictionary<StickyNodesStructureNode.StickSide, StickyNodesStructureNode>> dependencies, 
            ref double diff) {
            foreach(LaneSettings dl in dependencies.Keys) {
                if(dependencies[dl].ContainsKey(StickyNodesStructureNode.StickSide.Same)) {
                    diff = dl.Width - lane.Width;
                    return;
                }
            }
        }

        /// <summary>
        /// Master piece and offsets as captured when the sticky tree was built. Later adjustments
        /// compare these with the master's current geometry.
        /// </summary>
        private class StickyPointOriginalReference {
            public int refCode;
            public Point s;
            public Point e;
            public double offsetP;
            public double offsetPN;
        }

        /// <summary>
        /// One side of a master with the slave pieces matched on it, keyed by the slave's
        /// segment-point code.
        /// </summary>
        private class StickyNodesStructureNode {
            public StickSide where {
                get; set;
            }
            public Dictionary<int, StickyPointOriginalReference> Sticky = new Dictionary<int, StickyPointOriginalReference>();

            public static int getSegmentPointCode(int Segment, int PointNb) {
                // Packs segment and point into one key: segment 2, point 3 gives 203, and decoding
                // 203 gives 2 and 3. It holds while point indices stay below 100, which the
                // six-point limit in ExecuteAddNode keeps.
                return 100 * Segment + PointNb;
            }

            public static void getSegmentPointFromCode(int Code, out int Segment, out int PointNb) {
                Segment = Code / 100;
                PointNb = Code - getSegmentPointCode(Segment, 0);
            }
            /// <summary>
            /// Same means the lane lies on the master line itself; Right and Left use lines offset
            /// by half the summed widths.
            /// </summary>
            public enum StickSide {
                Same = 0, Right = 1, Left = 2
            }
        }

        /// <summary>
        /// Reference used while adjusting: the master's width and side, its current piece (s, e),
        /// the original piece and offsets, and the first/last piece bits in mode.
        /// </summary>
        private class StickyPointReference {
            public double width {
                get; set;
            }

            public StickyNodesStructureNode.StickSide where {
                get; set;
            }

            public Point s;
            public Point e;
            public Point sOrg;
            public Point eOrg;
            public double offOrgP;
            public double offOrgPN;
            public int mode;
        }
    }
}
