/*
 * Provides a wizard page that creates, edits and removes statistics elements tied to a sensor's
 * measurement zones, built on the IWTriggers page and its selection hooks. Four
 * IWStatisticSettings panels share the page: a single-zone panel, a clone shown in the zone
 * context dialog, a combined panel for several zones that already carry elements, and one for
 * several zones without them. setupSelectedSettings decides which panel is visible, and activeSTS
 * follows that choice. A reusable newStatistics placeholder stands for the not-yet-added element:
 * Select and SelectZone bind the panels either to a stored element from tisf.Statistics or to this
 * placeholder, and AddSelection and RemoveSelection apply changes through Master and raise an
 * undo/redo commit. Batch loading runs per sensor in prefill, fill and get phases, and two
 * subclasses pin the page to tool or installation mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using SmartFrame.Basic;
using SmartFrame.WPF.Controls;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;

#nullable enable
namespace SmartFrame.Modules.View.TMEMConfigurator
{
    #region Statistics wizard page
    /// <summary>
    /// Specialises the trigger page for StatisticsSettings items; the zone list, selection keys,
    /// context dialog and tisf come from the base page and are used here through its overridable
    /// hooks.
    /// </summary>
    public class IWStatistics : IWTriggers
    {
        /// <summary>
        /// A new list is built on each access and holds only StatisticsSettings, so the base
        /// selection logic considers statistics elements and nothing else.
        /// </summary>
        protected override List<Type> typesToSelect => new() { typeof(StatisticsSettings) };

        // sStatisticsContext is a clone of the sStatistics shown in the context menu (dialog) of the DrawPanel instance
        private IWStatisticSettings? sStatisticsContext;

        // sStatistics is the regular Statistics properties panel on the right side of the wizard mask
        private IWStatisticSettings? sStatistics;

        // sStatisticsCombined is an instance of the IWStatisticSettings type where two or more Statistics elements, assigned to a single sensor, can be edited together at a time
        private IWStatisticSettings? sStatisticsCombined;

        // sStatisticsCombinedZones is an instance of the IWStatisticSettings type where you can edit multiple zones and lanes of the same sensor and set them to the same settings.
        private IWStatisticSettings? sStatisticsCombinedZones;

        // handles the currently active control
        private IWStatisticSettings? activeSTS
        {
            // Checks the panels in a fixed order (single, combined, combined zones) and returns
            // the first that is Visible; Hidden and Collapsed both count as inactive. When no zone
            // row is selected, setupSelectedSettings collapses all three, so this returns null.
            get
            {
                if (null != sStatistics && Visibility.Visible == sStatistics.Visibility)
                    return sStatistics;
                if (null != sStatisticsCombined && Visibility.Visible == sStatisticsCombined.Visibility)
                    return sStatisticsCombined;
                if (null != sStatisticsCombinedZones && Visibility.Visible == sStatisticsCombinedZones.Visibility)
                    return sStatisticsCombinedZones;
                return null;
            }
        }

        // returns sStatisticsContext if sStatistics panel is the active control
        private IWStatisticSettings? activeSTSContext => sStatistics == activeSTS ? sStatisticsContext : null;

        /// <summary>
        /// Placeholder for the element that would be added. fillExisting gives it the next free
        /// key, so "selectedItemKey == newStatistics.Key" is how the page tells that no stored
        /// element is selected and adding is possible.
        /// </summary>
        private StatisticsSettings newStatistics = new ();

        // prevents loop calls when initializing the combined view
        private bool isCombinedStatisticsSettingsHandlerEnabled = true;

        public IWStatistics(View_TMEMConfigurator Master) : base(Master) { }

        /// <summary>
        /// Builds the four panels. Only the single panel starts visible; the combined panel starts
        /// Hidden and the combined-zones panel Collapsed until setupSelectedSettings sets their
        /// visibility. The combined-zones panel gets no UndoRedo handler, so its edits do not reach
        /// CommitChange.
        /// </summary>
        protected override void InitPage()
        {
            StatisticsSensorParameter.Visibility = Visibility.Visible;
            expRPC.Visibility = Visibility.Collapsed;

            sStatisticsContext = new IWStatisticSettings(Master);
            sStatisticsContext.UndoRedo += OnSS_UndoRedo;

            sStatistics = new IWStatisticSettings(Master);
            sStatistics.UndoRedo += OnSS_UndoRedo;
            spCustomContent.Children.Add(sStatistics);

            sStatisticsCombined = new IWStatisticSettings(Master);
            sStatisticsCombined.UndoRedo += OnSS_UndoRedo;
            sStatisticsCombined.Visibility = Visibility.Hidden;
            spCustomContent.Children.Add(sStatisticsCombined);

            sStatisticsCombinedZones = new IWStatisticSettings(Master);
            sStatisticsCombinedZones.Visibility = Visibility.Collapsed;
            // Seeded with the default class mask here; UpdateSettingsForSensor later replaces it
            // with a fresh instance that carries only the sensor key.
            sStatisticsCombinedZones.StatisticsSettings = new StatisticsSettings() { VehicleClassesBits = StatisticsSettings.DefaultVehicleClassMask };
            spCustomContent.Children.Add(sStatisticsCombinedZones);

            KeyText = Properties.Resources.str_IWStatistics_KeyText;
            Title = Properties.Resources.str_IWStatistics_Title;
            Subtitle = Properties.Resources.str_IWStatistics_Subtitle;
            AddBtn.ToolTip = string.Format(Properties.Resources.IWTriggers_TT_Create, Properties.Resources.str_StatisticsElement);
            RemoveBtn.ToolTip = string.Format(Properties.Resources.IWTriggers_TT_Delete, Properties.Resources.str_StatisticsElement);
            // The report interval is limited to 0 through 3600 on both the slider and the
            // control's own bounds, so typed and dragged values share one range.
            ReportInterval.Slider.Minimum = 0;
            ReportInterval.Slider.Maximum = 3600;
            ReportInterval.Min = 0;
            ReportInterval.Max = 3600;
        }

        /// <summary>
        /// Each panel is unhooked from OnSS_UndoRedo before it is disposed, and the IsDisposed
        /// check keeps a panel from being disposed twice. The combined-zones panel is only disposed
        /// because it was never hooked. base.Dispose runs last, after every panel field has been
        /// cleared.
        /// </summary>
        public override void Dispose()
        {
            disposeInternalDependencies();
            newStatistics?.Dispose();
            newStatistics = null;

            if (null != sStatisticsContext && !sStatisticsContext.IsDisposed)
            {
                sStatisticsContext.UndoRedo -= OnSS_UndoRedo;
                sStatisticsContext.Dispose();
            }
            sStatisticsContext = null;

            if (null != sStatistics && !sStatistics.IsDisposed)
            {
                sStatistics.UndoRedo -= OnSS_UndoRedo;
                sStatistics.Dispose();
            }
            sStatistics = null;

            if (null != sStatisticsCombined && !sStatisticsCombined.IsDisposed)
            {
                sStatisticsCombined.UndoRedo -= OnSS_UndoRedo;
                sStatisticsCombined.Dispose();
            }
            sStatisticsCombined = null;

            if (null != sStatisticsCombinedZones && !sStatisticsCombinedZones.IsDisposed)
            {
                sStatisticsCombinedZones.Dispose();
            }
            sStatisticsCombinedZones = null;
            base.Dispose();
        }

        /// <summary>
        /// Forwards every panel edit to CommitChange, passing the panel that raised it as the item,
        /// an empty comparison result and the description carried by the event.
        /// </summary>
        private void OnSS_UndoRedo(object sender, UndoRedoEventArgs args) => CommitChange(sender, new CompareTISFResult(), args.Description);

        /// <summary>
        /// The statistics block button and its separator are shown only in the tool wizard. Panel
        /// visibility is set up before the status and button updates so they see the correct active
        /// panel.
        /// </summary>
        public override void OnPageEnter()
        {
            base.OnPageEnter();
            var newVisibility = isToolWizard ? Visibility.Visible : Visibility.Collapsed;
            btnStatisticsBlock.Visibility = newVisibility;
            separatorStatistics.Visibility = newVisibility;

            setupSelectedSettings();
            UpdateStatusInfo();
            UpdateTWButtonsState();
        }

        /// <summary>
        /// Places the clone panel into the context dialog and listens to its report interval. The
        /// placeholder's PropertyChanged is hooked only once the main panel exists;
        /// DeinitContextDialogPropertyHandler undoes each step.
        /// </summary>
        protected override void InitContextDialogPropertyHandler()
        {
            ZoneContextDialog!.spCustomContent.Children.Add(sStatisticsContext);
            ZoneContextDialog.ReportInterval.ValueChanged += ReportInterval_ValueChanged;
            if (null != sStatistics && null != newStatistics)
                newStatistics.PropertyChanged += PropertyChangedHandler;
        }

        protected override void DeinitContextDialogPropertyHandler()
        {
            if (null != newStatistics)
                newStatistics.PropertyChanged -= PropertyChangedHandler;
            ZoneContextDialog!.spCustomContent.Children.Remove(sStatisticsContext);
            ZoneContextDialog.ReportInterval.ValueChanged -= ReportInterval_ValueChanged;
        }

        /// <summary>
        /// Disables the visible panel and, when that panel is the single-zone one, its context
        /// clone as well.
        /// </summary>
        protected override void DisabledSettings()
        {
            if (null != activeSTS)
                activeSTS.IsEnabled = false;
            if (null != activeSTSContext)
                activeSTSContext.IsEnabled = false;
        }
        /// <summary>
        /// Mirror of DisabledSettings, which re-enables the same pair of panels.
        /// </summary>
        protected override void EnabledSettings()
        {
            if (null != activeSTS)
                activeSTS.IsEnabled = true;
            if (null != activeSTSContext)
                activeSTSContext.IsEnabled = true;
        }

        /// <summary>
        /// Re-initialises the context clone first, then copies the dialog's report interval into
        /// the page's own control, and finally re-initialises the main panel.
        /// </summary>
        protected override void UpdateFields()
        {
            sStatisticsContext?.Init();
            if (ZoneContextDialog != null)
                ReportInterval.Value = ZoneContextDialog.ReportInterval.Value;
            sStatistics?.Init();
        }

        /// <summary>
        /// Works only when selectedItemKey names a stored element. For each selected zone, the
        /// first statistics element of the current sensor is removed. The removed elements are then
        /// listed in a single undo commit, and the zone group and selection visibility are reset.
        /// </summary>
        protected override void RemoveSelection()
        {
            try
            {
                Cursor = Cursors.Wait;
                if (!tisf.validStatisticsKey(selectedItemKey))
                    return;
                var Sts = tisf.Statistics[selectedItemKey];
                List<StatisticsSettings> removedStatistics = new();
                // ToList takes a snapshot so the loop does not walk the live selection while
                // RemoveStatistics refreshes the zone list.
                foreach (var a in SelectedItemZones.ToList())
                {
                    var list = a.zone.getStatistics(tisf, SelectedSensorKey);
                    if (0 != list.Count && null != list[0])
                    {
                        removedStatistics.Add(list[0]);
                        RemoveStatistics(list[0].Key);
                    }
                }
                if(0 < removedStatistics.Count)
                {
                    var counts = string.Empty;
                    foreach(var a in removedStatistics)
                        counts += string.Concat(string.IsNullOrEmpty(counts) ? string.Empty : ", ", a.ToString());
                    Root.RaiseUndoRedoEvent(UndoRedoEventArgs.UndoRedoCommands.COMMIT, $"{WPF.Controls.Properties.Resources.str_removed} {removedStatistics.Count} [{counts}] {Properties.Resources.str_StatisticsElement}");
                }
                ResetZoneGroup();
                setSelectionVisibility();
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Adds the placeholder if it is selected, then copies the stored element's class bits and
        /// features onto every selected zone that is still unchecked. One undo commit names
        /// everything that was added, and the active panel's class check boxes are refreshed
        /// afterwards.
        /// </summary>
        protected override void AddSelection()
        {
            try
            {
                Cursor = Cursors.Wait;
                // The key is captured first because AddStatistics calls fillExisting, which
                // re-keys newStatistics and changes selectedItemKey. For example, if the
                // placeholder held key 2, key still reads 2 after the add, while the placeholder
                // has already moved on to the next free key.
                var key = selectedItemKey;

                // here we store all user added statistics elements, used for informing the user about what happened when adding them
                List<StatisticsSettings> addedStatistics = new();

                // first check for new data:
                if (selectedItemKey == newStatistics.Key)
                {
                    AddStatistics(newStatistics);
                    if (tisf.validStatisticsKey(key))
                        addedStatistics.Add(tisf.Statistics[key]);
                }

                // when selecting multiple items, selecting one for which Statistics has been set, allow to copy settings to the remaining zones
                if (0 < NumberNotAttachedZones && tisf.validStatisticsKey(key))
                {
                    var Sts = tisf.Statistics[key];

                    // second, if any zones selected, check for those zones requiring adding new data
                    foreach (var e in (from a in SensorZones.SelectedItems.OfType<ZoneItemSource>() where !a.IsChecked select a).ToList())
                    {
                        setNewStatisticsProperties(newStatistics);
                        newStatistics.VehicleClassesBits = Sts.VehicleClassesBits;
                        newStatistics.ActiveStatisticsFeatures = Sts.ActiveStatisticsFeatures;
                        newStatistics.MeasLine = e.zone.Key;
                        // The key is read before the add for the same reason as above, so the
                        // lookup that follows finds the element just stored for zone e.
                        key = newStatistics.Key;
                        AddStatistics(newStatistics);
                        if (tisf.validStatisticsKey(key))
                            addedStatistics.Add(tisf.Statistics[key]);
                    }
                    // we need to clear zone selection to force list update
                    clearZoneSelection();
                }
                SensorZones.Items.Refresh();
                if (0 < addedStatistics.Count)
                {
                    var names = string.Empty;
                    foreach (var a in addedStatistics)
                        names += string.Concat(string.IsNullOrEmpty(names) ? string.Empty : ", ", a.ToString());
                    Root.RaiseUndoRedoEvent(UndoRedoEventArgs.UndoRedoCommands.COMMIT, $"{WPF.Controls.Properties.Resources.str_New} {addedStatistics.Count} [{names}] {Properties.Resources.str_StatisticsElement}");
                }
                // after adding non existing statistics we need to update the object classes that applys to this statistics element
                // we do so by updating the maximum settings of StatisticsSettings in the Mask
                if (tisf.validStatisticsKey(selectedItemKey))
                {
                    // If the sensor has no class mapping yet, InitUsedClasses creates one before
                    // the active panel takes over the stored element's class bits. The active
                    // panel is assumed to be visible at this point.
                    var mapping = Master.settings.ClassManager!.getMapping(SelectedSensorKey);
                    if (null == mapping)
                    {
                        Master.settings.InitUsedClasses(SelectedSensorKey);
                        mapping = Master.settings.ClassManager!.getMapping(SelectedSensorKey);
                    }
                    activeSTS!.StatisticsSettings!.VehicleClassesBits = tisf.Statistics[selectedItemKey].VehicleClassesBits;
                    activeSTS.setObjectClassesCheckedState();
                }
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Picks the element to show based on how many zone rows are selected. With none, sKey's
        /// element is used only if it belongs to the selected sensor and zone and has no valid
        /// lane; otherwise the reset placeholder is shown. With one row, a key of -1 means that
        /// zone's first element. With several rows, only a description is built and sts stays null.
        /// </summary>
        protected override void Select(int sKey)
        {
            StatisticsSettings? sts = null;
            var zItems = SelectedItemZones;
            switch (zItems.Count())
            {
                case 0:
                    if (tisf.validStatisticsKey(sKey))
                        sts = tisf.Statistics[sKey];
                    if (null != sts && (sts.Sensor != SelectedSensorKey || tisf.validLaneKey(sts.Lane) || sts.MeasLine != SelectedZoneKey))
                        sts = null;
                    if (null == sts)
                    {
                        sts = newStatistics;
                        setNewStatisticsProperties(sts);
                    }
                    selectedItemKey = sts.Key;
                    break;
                case 1:
                    ZoneItemSource? z = zItems.First();
                    if (null != z && -1 == sKey)
                        sKey = z.zone.getStatistics(tisf, SelectedSensorKey)[0].Key;
                    if (tisf.validStatisticsKey(sKey))
                    {
                        sts = tisf.Statistics[sKey];
                        selectedItemKey = sKey;
                    }
                    else
                    {
                        sts = newStatistics;
                    }

                    // The combined panel gets a copy of the chosen element. Its change handler is
                    // detached and the flag cleared during the swap, so nothing is written back to
                    // the zones.
                    isCombinedStatisticsSettingsHandlerEnabled = false;
                    sStatisticsCombined!.StatisticsSettings!.PropertyChanged -= OnCombinedStatisticsSettingsChanged;
                    sStatisticsCombined.StatisticsSettings = new StatisticsSettings(sts);
                    sStatisticsCombined.StatisticsSettings!.PropertyChanged += OnCombinedStatisticsSettingsChanged;
                    isCombinedStatisticsSettingsHandlerEnabled = true;

                    break;
                default:
                    // Each zone's first element is followed by ";", so zones holding A and B give
                    // "A;B;".
                    string desc = string.Empty;
                    foreach (var z2 in zItems)
                    {
                        var sts2 = z2.zone.getStatistics(tisf, SelectedSensorKey)[0];
                        desc += sts2.ToString() + ";";
                    }
                    Description = desc;
                    break;
            }
            // With no element resolved (the multi-row case), only the buttons are refreshed and
            // the panels keep their current binding.
            if (null == sts)
            {
                UpdateButtons();
                return;
            }

            // When the placeholder was chosen, it is re-keyed and re-bound to the current sensor
            // and zone before the sensor selector follows it.
            if (sts == newStatistics)
            {
                selectedItemKey = newStatistics.Key;
                setNewStatisticsProperties(sts);
                UpdateButtons();
            }
            SensorSelectCtrl.Selected = sts.Sensor;

            UpdateStatusInfo();

            if (null != sStatistics)
            {
                // Clear nessecary to make a real change in GUI!
                sStatistics.StatisticsSettings = null;
                sStatistics.StatisticsSettings = sts;
                // The context clone is cleared and re-bound in the same way as the main panel.
                sStatisticsContext!.StatisticsSettings = null;
                sStatisticsContext.StatisticsSettings = sts;
            }
            UpdateButtons();
            TMEMControl.Invalidate();
        }

        /// <summary>
        /// Lane -1 marks an element that is bound to a zone rather than a lane; updateAddBtn
        /// requires exactly this value, and SelectZone matches stored elements by the absence of a
        /// valid lane.
        /// </summary>
        private void setNewStatisticsProperties(StatisticsSettings sts)
        {
            sts.Sensor = SelectedSensorKey;
            sts.Lane = -1;
            sts.MeasLine = SelectedZoneKey;
        }

        /// <summary>
        /// Resets the placeholder: clears its settings list, assigns the next free key computed
        /// from the stored keys and restores the default class mask. selectedItemKey becomes -1
        /// before Select runs, and a key of -1 selects the placeholder itself.
        /// </summary>
        protected override void fillExisting(int key)
        {
            newStatistics.SettingsList.Clear();
            newStatistics.Key = TISFSettings.findNextKey(tisf.Statistics.Keys);
            // select classes needed to report all classes
            newStatistics.VehicleClassesBits = StatisticsSettings.DefaultVehicleClassMask;
            selectedItemKey = -1;
            Select(-1 == key ? newStatistics.Key : key);
        }

        /// <summary>
        /// With an invalid sensor or zone, falls back to the placeholder. Otherwise it initialises
        /// the context dialog and scans every stored element for the first one on this sensor and
        /// zone without a valid lane; if none matches, the placeholder is selected.
        /// </summary>
        protected override void SelectZone(int zoneKey)
        {
            if (!tisf.validSensorKey(SelectedSensorKey) || !tisf.validZoneKey(zoneKey))
            {
                Select(newStatistics.Key);
                return;
            }
            ZoneContextDialog?.Init(SelectedZone, SelectedSensor);

            // all measure zone related statistics have to be searched through!
            foreach (var key in tisf.Statistics.Keys)
            {
                if (tisf.validStatisticsKey(key)
                    && SelectedSensorKey == tisf.Statistics[key].Sensor
                    && !tisf.validLaneKey(tisf.Statistics[key].Lane)
                    && zoneKey == tisf.Statistics[key].MeasLine)
                {
                    Select(key);
                    return;
                }
            }
            Select(newStatistics.Key);
        }

        /// <summary>
        /// The add button is hidden while the combined panel is active or a stored element is
        /// selected. For the placeholder, it is shown only when the sensor is valid, the lane is
        /// -1, the zone is valid and canAddStatistics allows it. The finally block copies the
        /// resulting visibility to the context dialog on every return path.
        /// </summary>
        protected override void updateAddBtn()
        {
            try
            {
                // de-/activate buttons and update context dialog
                if (object.Equals(activeSTS, sStatisticsCombined))
                {
                    AddBtn.Visibility = Visibility.Collapsed;
                    Description = string.Format(Properties.Resources.IW_Triggers_WarningMixedSelection, Properties.Resources.str_Statistics);
                    return;
                }
                // The sensor's data is reset and then fetched again, and the fetched object is
                // assumed to be non-null for the descriptions that follow.
                TMEMControl.resetSensorData(SelectedSensorKey);
                var stcd = TMEMControl.getSensorData(SelectedSensorKey)!;
                if (selectedItemKey != newStatistics.Key)
                {
                    AddBtn.Visibility = Visibility.Collapsed;
                    if (tisf.validStatisticsKey(selectedItemKey))
                    {
                        var sts = tisf.Statistics[selectedItemKey];
                        Description = sts.ToString() + " " + ConnectedObjects(tisf, sts.Sensor, sts.MeasLine, stcd.getSensorZone(sts.MeasLine));
                    }
                    return;
                }

                var nS = newStatistics;
                bool bEnabled = tisf.validSensorKey(nS.Sensor) && -1 == nS.Lane;
                if (bEnabled)
                {
                    bEnabled = tisf.validZoneKey(nS.MeasLine);
                    if (bEnabled)
                    {
                        // we need to get all selected zones for multi-zone selection to check wikther any of it already has statistics added
                        List< ZoneSettings> zoneList = null;
                        // The list of selected zones is built only for a multi-zone selection;
                        // with a single zone, null is passed on.
                        if(1 < SensorZones.SelectedItems.Count)
                        {
                            zoneList = new List<ZoneSettings>();
                            foreach (var itm in SensorZones.SelectedItems.OfType<ZoneItemSource>())
                                zoneList!.Add(itm.zone);
                        }
                        var answ = tisf.canAddStatistics(stcd, SelectedZone!, Master.settings.TISFConfiguration, zoneList!);
                        bEnabled = answ.Item1;
                        Description = bEnabled ? AddBtn.ToolTip as string : answ.Item2;
                    }
                    else
                    {
                        // The undefined zone's default name is built from the zone name prefix
                        // plus the suffix derived from the placeholder's MeasLine key.
                        Description = string.Format(Properties.Resources.IWTrigger_ErrorUndefinedZone, ZoneSettings.DefaultNamePrefix + App.Settings.Module.View.TMConfiguratorSettings.SuffixFromKey(nS.MeasLine));
                    }
                }
                else
                {
                    Description = string.Format(Properties.Resources.IWTrigger_ErrorUndefinedSensor, SensorSettings.DefaultNamePrefix + nS.Sensor.ToString());
                };
                AddBtn.Visibility = bEnabled ? Visibility.Visible : Visibility.Collapsed;
            }
            finally
            {
                if (null != ZoneContextDialog)
                    ZoneContextDialog.AddBtn.Visibility = AddBtn.Visibility;
            }
        }

        /// <summary>
        /// Commits against the currently selected stored element, or against null when the
        /// placeholder or an unknown key is selected.
        /// </summary>
        protected override void CommitChange(CompareTISFResult change, string UndoRedoInfo) => CommitChange(tisf.validStatisticsKey(selectedItemKey) ? tisf.Statistics[selectedItemKey] : null, change, UndoRedoInfo);

        /// <summary>
        /// The key is read first because fillExisting re-keys the placeholder when s is
        /// newStatistics. After a successful add, the new element is selected and its lane is
        /// passed to UpdateLaneAssignment.
        /// </summary>
        private void AddStatistics(StatisticsSettings s)
        {
            var key = s.Key;
            TMEMControl.resetSensorData(s.Sensor);
            Master.addStatistics(s);
            if (tisf.validStatisticsKey(key))
            {
                fillExisting(key);
                var lS = LaneOfItem(tisf.Statistics[key]);
                Master.UpdateLaneAssignment(lS, null);
            }
            SensorZones.Items.Refresh();
        }

        /// <summary>
        /// Returns false for an unknown key or a key equal to the placeholder's; in the latter
        /// case, the sensor data has already been reset. On success, a fresh placeholder is
        /// selected and the lane assignment is refreshed with null arguments.
        /// </summary>
        private bool RemoveStatistics(int key)
        {
            if (!tisf.validStatisticsKey(key))
                return false;
            TMEMControl.resetSensorData(tisf.Statistics[key].Sensor);
            if (key == newStatistics.Key)
                return false;
            Master.removeStatistics(key);
            fillExisting(-1);
            TMEMControl.resetSensorData(SelectedSensorKey);
            Master.UpdateLaneAssignment(null, null);
            SensorZones.Items.Refresh();
            return true;
        }

        protected override bool RemoveSelected(int key) => RemoveStatistics(key);

        /// <summary>
        /// Replaces the combined-zones settings with a fresh instance that carries only the new
        /// sensor key, dropping the default mask set in InitPage.
        /// </summary>
        protected override void UpdateSettingsForSensor()
        {
            base.UpdateSettingsForSensor();
            sStatisticsCombinedZones!.StatisticsSettings = new StatisticsSettings() { Sensor = SelectedSensorKey };
        }

        /// <summary>
        /// iVisibleItems counts the selected zone rows. Exactly one row shows the single panel;
        /// several rows show the combined panel when NumberSelectedItems is above zero and the
        /// combined-zones panel when it is zero; no rows collapse all three. For example, 3 rows
        /// with NumberSelectedItems 2 show the combined panel.
        /// </summary>
        protected override void setupSelectedSettings()
        {
            int iSelected = NumberSelectedItems;
            int iVisibleItems = SensorZones.SelectedItems.Count;
            if (null != sStatistics)
                sStatistics.Visibility = 1 == iVisibleItems ? Visibility.Visible : Visibility.Collapsed;
            if (null != sStatisticsCombined)
                sStatisticsCombined.Visibility = 1 < iVisibleItems && 0 < iSelected ? Visibility.Visible : Visibility.Collapsed;
            if (null != sStatisticsCombinedZones)
                sStatisticsCombinedZones.Visibility = 1 < iVisibleItems && 0 == iSelected ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Only feature and class-bit changes are copied to each selected zone's first element.
        /// Class bits are masked by the sensor's used virtual classes, or by 0 if no mapping exists
        /// even after initialisation. For example, panel bits 1011 masked with used classes 0011
        /// become 0011.
        /// </summary>
        private void OnCombinedStatisticsSettingsChanged(object sender, PropertyChangedEventArgs args)
        {
            if (!isCombinedStatisticsSettingsHandlerEnabled)
                return;

            var sts = sStatisticsCombined!.StatisticsSettings;
            var mapping = Master.settings.ClassManager!.getMapping(SelectedSensorKey);
            if (null == mapping)
            {
                Master.settings.InitUsedClasses(SelectedSensorKey);
                mapping = Master.settings.ClassManager!.getMapping(SelectedSensorKey);
            }
            int classMask = null == mapping ? 0 : mapping.UsedVirtualClasses;
            foreach (var z in SelectedItemZones)
            {
                var sts2 = z.zone.getStatistics(tisf, SelectedSensorKey)[0];
                switch (args.PropertyName)
                {
                    case nameof(StatisticsSettings.ActiveStatisticsFeatures): sts2.ActiveStatisticsFeatures = sts!.ActiveStatisticsFeatures; break;
                    case nameof(StatisticsSettings.VehicleClassesBits): sts2.VehicleClassesBits = sts!.VehicleClassesBits & classMask; break;
                }
            }
        }
        #region batch loading of settings
        /// <summary>
        /// For each sensor, reads the sensor values and then prefills lanes, zones and statistics
        /// in that order. The first exception stops the loop and its message is returned; a null
        /// context gives an empty string.
        /// </summary>
        protected override string LoadSettingsPreFillBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (null == Context)
                return string.Empty;
            var sList = Context.Sensors!;
            try
            {
                foreach (var sensor in sList)
                {
                    Master.tisfBatchHelper.loadSensorSettings_GetValues(sensor.Key);
                    Master.tisfBatchHelper.loadLaneSettings_PreFill(sensor.Key);
                    Master.tisfBatchHelper.loadMeasureZoneSettings_PreFill(sensor.Key);
                    Master.tisfBatchHelper.loadStatisticsSettings_PreFill(sensor.Key);
                }
            }
            catch (Exception eX)
            {
                return eX.Message;
            }
            return string.Empty;
        }

        /// <summary>
        /// Same per-sensor order as the prefill phase, but runs the Fill steps.
        /// </summary>
        protected override string LoadSettingsFillBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (null == Context)
                return string.Empty;
            var sList = Context.Sensors!;
            try
            {
                foreach (var sensor in sList)
                {
                    Master.tisfBatchHelper.loadSensorSettings_GetValues(sensor.Key);
                    Master.tisfBatchHelper.loadLaneSettings_Fill(sensor.Key);
                    Master.tisfBatchHelper.loadMeasureZoneSettings_Fill(sensor.Key);
                    Master.tisfBatchHelper.loadStatisticsSettings_Fill(sensor.Key);
                }
            }
            catch (Exception eX)
            {
                return eX.Message;
            }
            return string.Empty;
        }

        /// <summary>
        /// For each sensor, values are read on the calling thread, while the commit and view
        /// refresh run synchronously through Dispatcher.Invoke. Answ keeps the zone commit result
        /// of the last sensor that got that far; an exception returns its message instead.
        /// </summary>
        protected override string LoadSettingsGetBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            var Answ = string.Empty;
            if (null == Context)
                return Answ;
            var sList = Context.Sensors!;
            try
            {
                foreach (var sensor in sList)
                {
                    Master.tisfBatchHelper.loadLaneSettings_GetValues(sensor.Key);
                    Master.tisfBatchHelper.loadMeasureZoneSettings_GetValues(sensor.Key);
                    Master.tisfBatchHelper.loadStatisticsSettings_GetValues(sensor.Key);
                    Dispatcher.Invoke(() =>
                    {
                        Answ = Master.tisfBatchHelper.loadMeasureZoneSettings_CommitValues(sensor.Key);
                        Master.tisfBatchHelper.loadStatisticsSettings_CommitValues(sensor.Key);
                        // fill the view
                        setupSelectedSettings();
                        // SelectZone sets selectedItemKey, and fillExisting then resets the
                        // placeholder and re-selects that key, or selects the placeholder when the
                        // key is -1.
                        this.SelectZone(SelectedZoneKey);
                        fillExisting(selectedItemKey);
                        sStatistics!.Init();
                    });
                }
            }
            catch (Exception eX)
            {
                return eX.Message;
            }
            return Answ;
        }

        /// <summary>
        /// Combines the load button's top text and the element name with the Load All bottom text
        /// when more than one sensor was loaded, and with the Load bottom text otherwise.
        /// </summary>
        protected override string getUndoInfo(List<SensorSettings> sList) => $"{LoadBtn.TopRowText} {Properties.Resources.str_StatisticsElement} {(1 < sList.Count ? LoadAllBtn.BottomRowText : LoadBtn.BottomRowText)}";
        #endregion
    }
    // pure maintenance page
    public class IWStatistics_Maintenance : IWStatistics
    {
        /// <summary>
        /// Tool-mode variant: it shows the statistics block button, names the installation page as
        /// its buddy in installation mode, and reports NotSpecified status while in that mode.
        /// </summary>
        protected override bool isToolWizard => true;

        public override Type? Buddy(IWizardConfigMode configMode) => configMode is InstallationMode ? typeof(IWStatistics_Installation) : null;

        public IWStatistics_Maintenance(View_TMEMConfigurator Master) : base(Master) { }

        public override NavigationStatus Status => ((Root as Wizard)!.ConfigMode is InstallationMode) ? NavigationStatus.NotSpecified : base.Status;
    }
    // pure installation page
    public class IWStatistics_Installation : IWStatistics
    {
        /// <summary>
        /// Installation-mode variant: it hides the block button, names the maintenance page as its
        /// buddy in tools mode, and reports NotSpecified status while in that mode.
        /// </summary>
        protected override bool isToolWizard => false;

        public override Type? Buddy(IWizardConfigMode configMode) => configMode is ToolsMode ? typeof(IWStatistics_Maintenance) : null;

        public IWStatistics_Installation(View_TMEMConfigurator Master) : base(Master) { }

        public override NavigationStatus Status => ((Root as Wizard)!.ConfigMode is ToolsMode) ? NavigationStatus.NotSpecified : base.Status;
    }
    #endregion
}
