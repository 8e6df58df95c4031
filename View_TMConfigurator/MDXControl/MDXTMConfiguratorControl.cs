/*
 * Draws configurator geometry such as lanes, stop bars, measurement lines, counting zones and a
 * scale bar in a Direct3D view on top of the inherited drive view, and lets the user move line
 * ends with the mouse. Callers register 2D line and string lists per supplying control through
 * UpdateLines and UpdateStrings. SetupLineDrawing turns the lines into render-ready batches
 * grouped by width, and RenderLines and RenderStrings draw them before or after the inherited
 * scene, depending on the TMC mode. Visibility comes from flags on TMConfiguratorSettings, which
 * the context-menu items toggle; each toggle sets resetLineDrawing so the batches are rebuilt on
 * the next render. Sensor pose updates recalculate targets and are repeated for related sensors.
 * The bird-view helpers fit the camera to the bounding box of the cached lines.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Windows.Forms;
using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.Generic.Interfaces.DX3D;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using System.Linq;
using Font = Microsoft.DirectX.Direct3D.Font;
using DalraVio.Properties;
using static SmartFrame.Modules.View.TargetDraw.BeamVis.BeamOnPlane;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings.Module.App;

namespace SmartFrame.Modules.View.TMConfigurator.MDXControl
{
    /// <summary>
    /// Extends the inherited drive-view control. Geometry arrives through UpdateLines and
    /// UpdateStrings, while the settings assigned through the Settings property decide which kinds
    /// are shown and in which unit lengths are labelled.
    /// </summary>
    public class MDXTMConfiguratorControl : DriveViewMDXControl
    {
        /// <summary>
        /// Backing field for the hiding Settings property. The menu handlers, CheckLineType and
        /// both render paths read it, and of these only CheckLineType checks it for null.
        /// </summary>
        private TMConfiguratorSettings settings;

        /// <summary>
        /// Direct3D line object for the main device, created on the first Render without an
        /// overlay. While a video overlay is rendered it is swapped for the overlay's own line, and
        /// a finally block swaps it back.
        /// </summary>
        private Line line;

        /// <summary>
        /// Cache of Direct3D fonts keyed by the GDI font instance of each String2D, so each
        /// distinct font instance gets one Direct3D font instead of a new one every frame.
        /// </summary>
        private Dictionary<System.Drawing.Font, Font> dxFonts = new Dictionary<System.Drawing.Font, Font>();

        /// <summary>
        /// The cmi fields are the context-menu items this class adds. They are created in the
        /// constructor, appended to the strip each time it opens, and released in
        /// ContextMenuDispose.
        /// </summary>
        private ToolStripMenuItem cmiShowStopbars;

        private ToolStripMenuItem cmiShowLanes;

        private ToolStripMenuItem cmiShowLoops;

        private ToolStripMenuItem cmiShowMeasLines;

        private ToolStripMenuItem cmiShowCountingZones;

        private ToolStripMenuItem cmiShowRangeLines;

        /// <summary>
        /// Parent item of the persistence-preset submenu; its children are built from the
        /// PersistenceDurations enum only for non-customer user levels.
        /// </summary>
        private ToolStripMenuItem cmiShowObjectsPersistanceDuration;

        private ToolStripMenuItem cmiShowPolygons;

        private ToolStripMenuItem cmiShowStatisticRects;

        private ToolStripMenuItem cmiShowStatisticRectLines;

        private ToolStripMenuItem cmiShowRelays;

        private ToolStripMenuItem cmiShowTriggerPointRanges;

        private ToolStripMenuItem cmiShowScaleDrawing;

        /// <summary>
        /// The menu items are created here, before any settings can be assigned, because the
        /// Settings setter calls UpdateContextMenuItems, which writes Checked on each of them.
        /// </summary>
        public MDXTMConfiguratorControl()
        {
            InitializeComponent();

            InitializeConextMenu();
        }

        /// <summary>
        /// Hides the inherited Settings with the typed settings and keeps both in step, since the
        /// same instance is also assigned to base.Settings.
        /// </summary>
        public new TMConfiguratorSettings Settings
        {
            get { return settings; }
            set
            {
                // Assigning the instance that is already set returns early, so the handler is not
                // attached twice and the sensor settings are not updated again.
                if (settings == value)
                    return;

                // The outgoing settings lose this control's PropertyChanged handler and have their
                // beam image list cleared before the reference is replaced.
                if (settings != null)
                {
                    settings.PropertyChanged -= settings_PropertyChanged;
                    settings.SensorBeamImageSettings.Clear();
                }
                settings = value;
                base.Settings = settings;

                // A null value leaves the control without settings. base.Settings has already been
                // set to null above, and no menu or sensor work follows.
                if (value == null)
                    return;
                settings.PropertyChanged += settings_PropertyChanged;

                // The steps run in this order: menu check marks are synced from the new settings,
                // each sensor's settings get Update(), the customer level forces the persistence
                // preset off, and finally a fresh empty beam image list replaces the one the
                // settings held.
                UpdateContextMenuItems();
                foreach (SpecificSensorSettings sensorSettings in settings.SensorSettings.Values)
                {
                    sensorSettings.Update();
                }
                // Customer users never get the preset submenu entries (see InitializeConextMenu),
                // so the preset is also switched off in the settings they load.
                if (SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime == SFUserLevel.Customer)
                {
                    settings.UsePersistenceDurationPreset = false;  
                }
                settings.SensorBeamImageSettings = new List<SensorBeamImageSettings>();
            }
        }

        /// <summary>
        /// Reacts to settings changes by property name: a unit change relabels the background-image
        /// dialog, and a completed import resyncs the menu check marks. Other names,
        /// ObjectClassDrawingEnabled included, cause no action.
        /// </summary>
        private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ObjectClassDrawingEnabled")
            {
            }
            else if (e.PropertyName == "UnitOfLength")
            {
                updateBGIDlgUnit();
            }
            else if (e.PropertyName == "ImportCompleted")
            {
                UpdateContextMenuItems();
            }
        }

        /// <summary>
        /// Extends the inherited dialog setup so the dialog's unit labels and factors match
        /// settings.UnitOfLength as soon as the dialog exists.
        /// </summary>
        protected override void InitBGIDlg()
        {
            base.InitBGIDlg();
            updateBGIDlgUnit();
        }

        /// <summary>
        /// Pushes unit labels and conversion factors to bgiDlg, and does nothing until the dialog
        /// exists. UnitFactor converts meters to the small unit and UnitFactorBig converts
        /// kilometers to the large one: Foot gives 3.28084 ft per meter and 0.6213712 mi per km,
        /// and Meter gives 1 and 1. A unit not covered by the switch leaves empty labels and
        /// factors of 1. It reads settings without a null check, so settings must be assigned
        /// whenever the dialog exists.
        /// </summary>
        private void updateBGIDlgUnit()
        {
            if (bgiDlg == null)
                return;

            string unitString = "";
            string unitStringBig = "";
            string unitStringText = "";
            float unitFactor = 1.0f;
            float unitFactorBig = 1.0f;

            switch (settings.UnitOfLength)
            {
                case TMConfiguratorSettings.UnitsOfLength.Foot:
                    unitString = "ft";
                    unitStringBig = "mi";
                    unitStringText = "Pixel per Foot";
                    unitFactor = 3.28084f;
                    unitFactorBig = 0.6213712f;
                    break;
                case TMConfiguratorSettings.UnitsOfLength.Meter:
                    unitString = "m";
                    unitStringBig = "km";
                    unitStringText = "Pixel per Meter";
                    unitFactor = 1f;
                    unitFactorBig = 1f;
                    break;
                case TMConfiguratorSettings.UnitsOfLength.Yard:
                    unitString = "yd";
                    unitStringBig = "mi";
                    unitStringText = "Pixel per Yard";
                    unitFactor = 1.0936133f;
                    unitFactorBig = 0.6213712f;
                    break;
            }
            bgiDlg.UnitString = unitString;
            bgiDlg.UnitStringBig = unitStringBig;
            bgiDlg.UnitStringText = unitStringText;
            bgiDlg.UnitFactor = unitFactor;
            bgiDlg.UnitFactorBig = unitFactorBig;
        }

        /// <summary>
        /// Builds the menu items and wires their Click handlers but adds nothing to the strip; that
        /// happens in ContextMenuStrip_Opening. With CheckOnClick, Checked is toggled before Click
        /// is raised, so each handler reads the new state.
        /// </summary>
        private void InitializeConextMenu()
        {
            cmiShowStopbars = new ToolStripMenuItem(Resources.cmiShowStopbars);
            cmiShowStopbars.Click += cmiShowStopbars_Click;
            cmiShowStopbars.CheckOnClick = true;

            cmiShowLanes = new ToolStripMenuItem(Resources.cmiShowLanes);
            cmiShowLanes.Click += cmiShowLanes_Click;
            cmiShowLanes.CheckOnClick = true;

            cmiShowLoops = new ToolStripMenuItem("Show Loops");
            cmiShowLoops.Click += cmiShowLoops_Click;
            cmiShowLoops.CheckOnClick = true;

            cmiShowMeasLines = new ToolStripMenuItem(Resources.cmiShowMeasLines);
            cmiShowMeasLines.Click += cmiShowMeasLines_Click;
            cmiShowMeasLines.CheckOnClick = true;

            cmiShowCountingZones = new ToolStripMenuItem(Resources.cmiShowCountingZones);
            cmiShowCountingZones.Click += cmiShowCountingZones_Click;
            cmiShowCountingZones.CheckOnClick = true;

            cmiShowRangeLines = new ToolStripMenuItem(SmartFrame.Modules.View.TargetDraw.Properties.Resources.cmiShowRangeLines);
            cmiShowRangeLines.Click += cmiShowRangeLines_Click;
            cmiShowRangeLines.CheckOnClick = true;

            cmiShowPolygons = new ToolStripMenuItem(Resources.cmiShowPolygons);
            cmiShowPolygons.Click += cmiShowPolygons_Click;
            cmiShowPolygons.CheckOnClick = true;

            cmiShowObjectsPersistanceDuration = new ToolStripMenuItem("Persistence Presets");
            cmiShowObjectsPersistanceDuration.Click += cmiShowObjectsPersistanceDuration_Click;
            cmiShowObjectsPersistanceDuration.CheckOnClick = true;

            // The preset submenu is filled only for non-customer user levels; for customers the
            // parent item exists but has no children.
            if (SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime != SFUserLevel.Customer)
            {
                InitializePersistanceDurationPresetTSMI();
            }
            // The object-class and sensor-specified items are inherited. Both share one handler
            // that turns the persistence preset off, because choosing either replaces preset-based
            // drawing.
            cmiShowObjectsOCSpecified.Click += cmiShowObjectsOCSpecified_Click;
            cmiShowObjectsSensorSpecified.Click += cmiShowObjectsOCSpecified_Click;

            cmiShowStatisticRects = new ToolStripMenuItem(Resources.cmiShowStatisticRects);
            cmiShowStatisticRects.Click += cmiShowStatisticRects_Click;
            cmiShowStatisticRects.CheckOnClick = true;

            cmiShowStatisticRectLines = new ToolStripMenuItem(Resources.cmiShowStatisticRectLines);
            cmiShowStatisticRectLines.Click += cmiShowStatisticRectLines_Click;
            cmiShowStatisticRectLines.CheckOnClick = true;
            // The rect-lines item is a child of the statistic-rects item and is reachable only
            // through that submenu. CheckLineType also needs both flags set before
            // statistics-display geometry is shown.
            cmiShowStatisticRects.DropDownItems.Add(cmiShowStatisticRectLines);

            cmiShowRelays = new ToolStripMenuItem(Resources.cmiShowRelays);
            cmiShowRelays.Click += cmiShowRelays_Click;
            cmiShowRelays.CheckOnClick = true;

            cmiShowTriggerPointRanges = new ToolStripMenuItem(Resources.cmiShowTriggerPointRanges);
            cmiShowTriggerPointRanges.Click += cmiShowRelayRanges_Click;
            cmiShowTriggerPointRanges.CheckOnClick = true;

            // The speed item is inherited; it only gets a Click handler here, not a new instance.
            cmiShowSpeedAtObjects.Click += cmiShowSpeedAtObjects_Click;

            cmiShowScaleDrawing = new ToolStripMenuItem(Resources.cmiShowScaleDrawing);
            cmiShowScaleDrawing.Click += cmiShowScaleDrawing_Click;
            cmiShowScaleDrawing.CheckOnClick = true;
        }

        /// <summary>
        /// Undoes InitializeConextMenu. Each item that is still present is unhooked from its
        /// handler, removed from the strip if there is one, disposed and nulled, so a second call
        /// finds only nulls and does nothing.
        /// </summary>
        private void ContextMenuDispose()
        {
            if (cmiShowStopbars != null)
            {
                cmiShowStopbars.Click -= cmiShowStopbars_Click;
                if (ContextMenuStrip != null)
                    ContextMenuStrip.Items.Remove(cmiShowStopbars);
                cmiShowStopbars.Dispose();
                cmiShowStopbars = null;
            }

            if (cmiShowLanes != null)
            {
                cmiShowLanes.Click -= cmiShowLanes_Click;
                if (ContextMenuStrip != null)
                    ContextMenuStrip.Items.Remove(cmiShowLanes);
                cmiShowLanes.Dispose();
                cmiShowLanes = null;
            }
            if (cmiShowLoops != null)
            {
                cmiShowLoops.Click -= cmiShowLoops_Click;
                if (ContextMenuStrip != null)
                    ContextMenuStrip.Items.Remove(cmiShowLoops);
                cmiShowLoops.Dispose();
                cmiShowLoops = null;
            }

            if (cmiShowMeasLines != null)
            {
                cmiShowMeasLines.Click -= cmiShowMeasLines_Click;
                if (ContextMenuStrip != null)
                    ContextMenuStrip.Items.Remove(cmiShowMeasLines);
                cmiShowMeasLines.Dispose();
                cmiShowMeasLines = null;
            }
            if (cmiShowCountingZones != null)
            {
                cmiShowCountingZones.Click -= cmiShowCountingZones_Click;
                if (ContextMenuStrip != null)
                    ContextMenuStrip.Items.Remove(cmiShowCountingZones);
                cmiShowCountingZones.Dispose();
                cmiShowCountingZones = null;
            }
            if (cmiShowRangeLines != null)
            {
                cmiShowRangeLines.Click -= cmiShowRangeLines_Click;
                if (ContextMenuStrip != null)
                    ContextMenuStrip.Items.Remove(cmiShowRangeLines);
                cmiShowRangeLines.Dispose();
                cmiShowRangeLines = null;
            }
            if (cmiShowPolygons != null)
            {
                cmiShowPolygons.Click -= cmiShowPolygons_Click;
                if (ContextMenuStrip != null)
                    ContextMenuStrip.Items.Remove(cmiShowPolygons);
                cmiShowPolygons.Dispose();
                cmiShowPolygons = null;
            }

            // The preset children are unhooked before their parent item is disposed.
            PersistanceDurationPresetTSMIDispose();
            if (cmiShowObjectsPersistanceDuration != null)
            {
                cmiShowObjectsPersistanceDuration.Click -= cmiShowObjectsPersistanceDuration_Click;
                if (ContextMenuStrip != null)
                    ContextMenuStrip.Items.Remove(cmiShowObjectsPersistanceDuration);
                cmiShowObjectsPersistanceDuration.Dispose();
                cmiShowObjectsPersistanceDuration = null;
            }

            // The inherited object-class and sensor items are only unhooked here; they are neither
            // removed nor disposed.
            if (cmiShowObjectsOCSpecified != null)
                cmiShowObjectsOCSpecified.Click -= cmiShowObjectsOCSpecified_Click;

            if (cmiShowObjectsSensorSpecified != null)
                cmiShowObjectsSensorSpecified.Click -= cmiShowObjectsOCSpecified_Click;

            if (cmiShowStatisticRects != null)
            {
                cmiShowStatisticRects.Click -= cmiShowStatisticRects_Click;
                if (ContextMenuStrip != null)
                    ContextMenuStrip.Items.Remove(cmiShowStatisticRects);
                cmiShowStatisticRects.Dispose();
                cmiShowStatisticRects = null;
            }

            if (cmiShowStatisticRectLines != null)
            {
                cmiShowStatisticRectLines.Click -= cmiShowStatisticRectLines_Click;
                if (ContextMenuStrip != null)
                    ContextMenuStrip.Items.Remove(cmiShowStatisticRectLines);
                cmiShowStatisticRectLines.Dispose();
                cmiShowStatisticRectLines = null;
            }

            if (cmiShowRelays != null)
            {
                cmiShowRelays.Click -= cmiShowRelays_Click;
                if (ContextMenuStrip != null)
                    ContextMenuStrip.Items.Remove(cmiShowRelays);
                cmiShowRelays.Dispose();
                cmiShowRelays = null;
            }

            if (cmiShowTriggerPointRanges != null)
            {
                cmiShowTriggerPointRanges.Click -= cmiShowRelayRanges_Click;
                if (ContextMenuStrip != null)
                    ContextMenuStrip.Items.Remove(cmiShowTriggerPointRanges);
                cmiShowTriggerPointRanges.Dispose();
                cmiShowTriggerPointRanges = null;
            }

            if (cmiShowSpeedAtObjects != null)
            {
                cmiShowSpeedAtObjects.Click -= cmiShowSpeedAtObjects_Click;
                if (ContextMenuStrip != null)
                    ContextMenuStrip.Items.Remove(cmiShowSpeedAtObjects);
                cmiShowSpeedAtObjects.Dispose();
                cmiShowSpeedAtObjects = null;
            }

            if (cmiShowScaleDrawing != null)
            {
                cmiShowScaleDrawing.Click -= cmiShowScaleDrawing_Click;
                if (ContextMenuStrip != null)
                    ContextMenuStrip.Items.Remove(cmiShowScaleDrawing);
                cmiShowScaleDrawing.Dispose();
                cmiShowScaleDrawing = null;
            }
        }

        /// <summary>
        /// Detaches the preset handler from every child that is not yet disposed and empties the
        /// submenu, so InitializePersistanceDurationPresetTSMI can rebuild it without doubling
        /// handlers. It does nothing once the parent item is gone.
        /// </summary>
        private void PersistanceDurationPresetTSMIDispose()
        {
            if (cmiShowObjectsPersistanceDuration == null)
                return;

            foreach (ToolStripItem tsmi in cmiShowObjectsPersistanceDuration.DropDownItems)
            {
                if(!tsmi.IsDisposed)
                    tsmi.Click -= persistanceDurationPreset_Click;
            }
            cmiShowObjectsPersistanceDuration.DropDownItems.Clear();
        }

        /// <summary>
        /// Mirrors the settings' visibility flags into the check marks after the inherited items
        /// are synced. It needs settings and every item to be non-null; the setter calls it only
        /// after a non-null assignment, and the import notification comes only from attached
        /// settings.
        /// </summary>
        protected override void UpdateContextMenuItems()
        {
            base.UpdateContextMenuItems();
            cmiShowStopbars.Checked = settings.ShowStopbars;
            cmiShowLanes.Checked = settings.ShowLanes;
            cmiShowLoops.Checked = settings.ShowLoops;
            cmiShowMeasLines.Checked = settings.ShowMeasLines;
            cmiShowCountingZones.Checked = settings.ShowCountingZones;
            cmiShowRangeLines.Checked = settings.ShowRangeLines;
            cmiShowPolygons.Checked = settings.ShowPolygons;
            cmiShowStatisticRects.Checked = settings.ShowStatisticRects;
            cmiShowStatisticRectLines.Checked = settings.ShowStatisticRectLines;
            cmiShowRelays.Checked = settings.ShowRelays;
            cmiShowTriggerPointRanges.Checked = settings.ShowTriggerPointRanges;
            cmiShowScaleDrawing.Checked = settings.ShowScaleDrawing;
        }

        /// <summary>
        /// Each visibility handler below copies the item's new Checked state into the matching
        /// settings flag and sets resetLineDrawing. This is needed because the cached batches in
        /// linesToDraw were filtered by these flags when they were built, so they must be rebuilt
        /// on the next RenderLines.
        /// </summary>
        private void cmiShowScaleDrawing_Click(object sender, EventArgs e)
        {
            settings.ShowScaleDrawing = cmiShowScaleDrawing.Checked;
            resetLineDrawing = true;
        }

        private void cmiShowSpeedAtObjects_Click(object sender, EventArgs e)
        {
            settings.UsePersistenceDurationPreset = settings.UsePersistenceDurationPreset;
        }

        /// <summary>
        /// Handler of the trigger-point ranges item; its name differs from the item's, but it
        /// drives ShowTriggerPointRanges.
        /// </summary>
        private void cmiShowRelayRanges_Click(object sender, EventArgs e)
        {
            settings.ShowTriggerPointRanges = cmiShowTriggerPointRanges.Checked;
            resetLineDrawing = true;
        }

        /// <summary>
        /// Raised after ShowStatisticRects has been updated from the menu, passing the click's
        /// event args through unchanged.
        /// </summary>
        public event EventHandler ShowStatisticRectsClicked;

        private void cmiShowStatisticRectLines_Click(object sender, EventArgs e)
        {
            settings.ShowStatisticRectLines = cmiShowStatisticRectLines.Checked;
            resetLineDrawing = true;
        }

        private void cmiShowStatisticRects_Click(object sender, EventArgs e)
        {
            settings.ShowStatisticRects = cmiShowStatisticRects.Checked;
            if(ShowStatisticRectsClicked != null)
                ShowStatisticRectsClicked(this, e);
            resetLineDrawing = true;
        }

        private void cmiShowPolygons_Click(object sender, EventArgs e)
        {
            settings.ShowPolygons = cmiShowPolygons.Checked;
            resetLineDrawing = true;
        }

        private void cmiShowMeasLines_Click(object sender, EventArgs e)
        {
            settings.ShowMeasLines = cmiShowMeasLines.Checked;
            resetLineDrawing = true;
        }

        private void cmiShowCountingZones_Click(object sender, EventArgs e)
        {
            settings.ShowCountingZones = cmiShowCountingZones.Checked;
            resetLineDrawing = true;
        }

        private void cmiShowRangeLines_Click(object sender, EventArgs e)
        {
            settings.ShowRangeLines = cmiShowRangeLines.Checked;
            resetLineDrawing = true;
        }

        private void cmiShowLoops_Click(object sender, EventArgs e)
        {
            settings.ShowLoops = cmiShowLoops.Checked;
            resetLineDrawing = true;
        }

        private void cmiShowLanes_Click(object sender, EventArgs e)
        {
            settings.ShowLanes = cmiShowLanes.Checked;
            resetLineDrawing = true;
        }

        private void cmiShowStopbars_Click(object sender, EventArgs e)
        {
            settings.ShowStopbars = cmiShowStopbars.Checked;
            resetLineDrawing = true;
        }

        /// <summary>
        /// Shared by the object-class and sensor-specified items: picking either one switches
        /// preset-based drawing off.
        /// </summary>
        private void cmiShowObjectsOCSpecified_Click(object sender, EventArgs e)
        {
            settings.UsePersistenceDurationPreset = false;
        }
        /// <summary>
        /// These public events and their On methods let other code ask for redraws; each On method
        /// raises its event with EventArgs.Empty only when there is a subscriber.
        /// </summary>
        public event EventHandler LanesUpdateDrawingNeeded;
        public void OnLanesUpdateDrawingNeeded()
        {
            if (LanesUpdateDrawingNeeded != null)
                LanesUpdateDrawingNeeded(this, EventArgs.Empty);
        }

        public event EventHandler MeasLineUpdateDrawingNeeded;
        public void OnMeasLineUpdateDrawingNeeded()
        {
            if (MeasLineUpdateDrawingNeeded != null)
                MeasLineUpdateDrawingNeeded(this, EventArgs.Empty);
        }

        public event EventHandler CountingZonesUpdateDrawingNeeded;
        public void OnCountingZonesUpdateDrawingNeeded()
        {
            if (CountingZonesUpdateDrawingNeeded != null)
                CountingZonesUpdateDrawingNeeded(this, EventArgs.Empty);
        }

        /// <summary>
        /// Rebuilds the preset submenu with one checkable item per PersistenceDurations value. Each
        /// item is labelled with the value's integer plus " Seconds" and tagged with the enum
        /// value, which persistanceDurationPreset_Click reads back. Clearing first keeps repeated
        /// calls from duplicating items.
        /// </summary>
        private void InitializePersistanceDurationPresetTSMI()
        {
            PersistanceDurationPresetTSMIDispose();

            foreach (TMConfiguratorSettings.PersistenceDurations presetDuration in Enum.GetValues(typeof(TMConfiguratorSettings.PersistenceDurations)))
            {
                ToolStripMenuItem cmi = new ToolStripMenuItem(((int)presetDuration).ToString() + " Seconds");
                cmi.CheckOnClick = true;
                cmi.Tag = presetDuration;
                cmi.Click += persistanceDurationPreset_Click;
                cmiShowObjectsPersistanceDuration.DropDownItems.Add(cmi);
            }
        }

        private void cmiShowRelays_Click(object sender, EventArgs e)
        {
            settings.ShowRelays = cmiShowRelays.Checked;
            resetLineDrawing = true;
        }

        /// <summary>
        /// Works as a radio group. When the parent preset item is checked and the sender carries a
        /// PersistenceDurations tag, that value becomes the menu preset and only the child whose
        /// tag equals it stays checked. Clicking the already checked child unchecks it through
        /// CheckOnClick, and the loop checks it again. In any other case, such as a click while the
        /// parent is unchecked, preset drawing is switched off.
        /// </summary>
        private void persistanceDurationPreset_Click(object sender, EventArgs e)
        {
            if (cmiShowObjectsPersistanceDuration.Checked && sender is ToolStripMenuItem && ((ToolStripMenuItem)sender).Tag is TMConfiguratorSettings.PersistenceDurations)
            {
                settings.PersistenceDurationMenuPreset = (TMConfiguratorSettings.PersistenceDurations)((ToolStripMenuItem)sender).Tag;

                foreach (ToolStripMenuItem item in cmiShowObjectsPersistanceDuration.DropDownItems)
                {
                    item.Checked = (TMConfiguratorSettings.PersistenceDurations)item.Tag == settings.PersistenceDurationMenuPreset;
                }
            }
            else
            {
                settings.UsePersistenceDurationPreset = false;
            }
        }

        /// <summary>
        /// Keeps the preset parent mutually exclusive with the object-class and sensor items.
        /// Unchecking the parent restores exactly one of those two from ObjectClassDrawingEnabled:
        /// true checks the object-class item and false checks the sensor item.
        /// </summary>
        private void cmiShowObjectsPersistanceDuration_Click(object sender, EventArgs e)
        {
            if (cmiShowObjectsPersistanceDuration.Checked)
            {
                cmiShowObjectsOCSpecified.Checked = false;
                cmiShowObjectsSensorSpecified.Checked = false;
                settings.UsePersistenceDurationPreset = true;
                settings.PersistenceDurationMenuPreset = settings.PersistenceDurationMenuPreset;
            }
            else
            {
                cmiShowObjectsOCSpecified.Checked = settings.ObjectClassDrawingSettings.ObjectClassDrawingEnabled;
                cmiShowObjectsSensorSpecified.Checked = !settings.ObjectClassDrawingSettings.ObjectClassDrawingEnabled;
                settings.UsePersistenceDurationPreset = false;
            }
        }

        /// <summary>
        /// Adds this class's items after the inherited ones every time the menu opens, and rebuilds
        /// the Show Objects submenu from scratch. Reset View is removed and added again so that it
        /// ends up as the last item.
        /// </summary>
        protected override void ContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            base.ContextMenuStrip_Opening(sender, e);

            ContextMenuStrip.Items.Add(cmiShowStopbars);
            ContextMenuStrip.Items.Add(cmiShowLanes);

            ContextMenuStrip.Items.Add(cmiShowMeasLines);
            ContextMenuStrip.Items.Add(cmiShowCountingZones);
            ContextMenuStrip.Items.Add(cmiShowRangeLines);
            // Polygons are offered only when the settings report tracking generation V4 or above.
            if (settings.SupportedTrackingGeneration == TMConfiguratorSettings.SupportedTrackingGenerations.V4orAbove)
                ContextMenuStrip.Items.Add(cmiShowPolygons);
            ContextMenuStrip.Items.Add(cmiShowStatisticRects);

            cmiShowObjects.DropDownItems.Clear();
            cmiShowObjects.DropDownItems.Add(cmiShowObjectsOCSpecified);
            // At the demo app level the submenu holds only the object-class item plus the ID and
            // speed items; other levels also get the sensor, projected and persistence entries.
            if (SettingsManager.Instance.AppSettings.ModuleManagerSettings.AppLevel != SFAppType.Demo)
            {
                cmiShowObjects.DropDownItems.Add(cmiShowObjectsSensorSpecified);
                cmiShowObjects.DropDownItems.Add(cmiShowObjectsProjected);
                cmiShowObjects.DropDownItems.Add(cmiShowObjectsPersistanceDuration);

                // Reconciles check marks with the settings before the menu is shown. An active
                // preset unchecks both other modes; otherwise the preset item is unchecked only if
                // one of the other two is already checked.
                if (settings.UsePersistenceDurationPreset)
                {
                    cmiShowObjectsPersistanceDuration.Checked = true;
                    cmiShowObjectsOCSpecified.Checked = false;
                    cmiShowObjectsSensorSpecified.Checked = false;
                }
                else if (cmiShowObjectsOCSpecified.Checked || cmiShowObjectsSensorSpecified.Checked)
                {
                    cmiShowObjectsPersistanceDuration.Checked = false;
                }
            }
            cmiShowObjects.DropDownItems.Add(cmiShowIDAtObjects);

            cmiShowObjects.DropDownItems.Add(cmiShowSpeedAtObjects);
            cmiShowSpeedAtObjects.DropDownItems.Clear();
            // Re-syncs the preset children to settings.PersistenceDurationMenuPreset so the
            // submenu reflects changes made elsewhere. Every child must carry a
            // PersistenceDurations tag for this cast.
            foreach (ToolStripMenuItem tsmi in cmiShowObjectsPersistanceDuration.DropDownItems)
            {
                tsmi.Checked = (TMConfiguratorSettings.PersistenceDurations)tsmi.Tag == settings.PersistenceDurationMenuPreset;
            }

            ContextMenuStrip.Items.Add(cmiShowRelays);
            ContextMenuStrip.Items.Add(cmiShowTriggerPointRanges);

            ContextMenuStrip.Items.Remove(cmiResetView);
            ContextMenuStrip.Items.Add(cmiResetView);
        }

        /// <summary>
        /// Numpad 4, 6, 8 and 2 move the camera diagonally only at the full app level. Every key,
        /// these included, is then passed on to the inherited handler.
        /// </summary>
        protected override void DriveViewMDXControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (SettingsManager.Instance.AppSettings.ModuleManagerSettings.AppLevel == SFAppType.Full)
            {
                switch (e.KeyCode)
                {
                    case Keys.NumPad4:
                        MoveCameraDirection(CameraDirectionChange.Diagonalup_Left);
                        break;
                    case Keys.NumPad6:
                        MoveCameraDirection(CameraDirectionChange.Diagonalup_Right);
                        break;
                    case Keys.NumPad8:
                        MoveCameraDirection(CameraDirectionChange.Diagonaldown_Left);
                        break;
                    case Keys.NumPad2:
                        MoveCameraDirection(CameraDirectionChange.Diagonaldown_Right);
                        break;
                }
            }
            base.DriveViewMDXControl_KeyDown(sender, e);
        }

        /// <summary>
        /// The inherited move handler runs with the doMouseHitMeshTest flag cleared, and the flag
        /// is set again afterwards. Unless a line end is being dragged, this handler then hit-tests
        /// the cursor itself: over a line end it shows the cursor from the hns resource, and
        /// elsewhere the default cursor.
        /// </summary>
        protected override void DriveViewMDXControl_MouseMove(object sender, MouseEventArgs e)
        {
            doMouseHitMeshTest = false;
            base.DriveViewMDXControl_MouseMove(sender, e);
            doMouseHitMeshTest = true;

            if (!lineEndCurrentlySelected)
            {
                TargetToDraw lineEnd = DoMouseHitMeshTest(e);

                if (lineEnd != null)
                {
                    CursorConverter imgCursorConverter = new CursorConverter();
                    Cursor = (Cursor)imgCursorConverter.ConvertFrom(SmartFrame.App.Properties.Resources.hns);
                }
                else
                    Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Drag state. It is set by MouseDown on a hit whose ObjectClassNumber is above 0 and
        /// cleared by MouseUp; ttdLineEnd keeps the last grabbed line end and is not cleared on
        /// release.
        /// </summary>
        private bool lineEndCurrentlySelected = false;
        private TargetToDraw ttdLineEnd = null;

        /// <summary>
        /// While a line end is dragged, the mouse delta moves the grabbed target instead of the
        /// view. Its translation is projected, shifted by the deltas divided by the settings'
        /// scaling, unprojected and flattened to Z 0, and LineEndClicked is raised with selected
        /// true after every step. Without a drag, the inherited view movement runs.
        /// </summary>
        protected override void HandlePositionMouseMove(float deltaX, float deltaY)
        {
            if (lineEndCurrentlySelected && ttdLineEnd != null)
            {
                Vector3 pos = ttdLineEnd.Translation;
                pos.Project(device.Viewport, Projection, View, Matrix.Translation(ttdLineEnd.Translation));
                pos.Y += deltaX / settings.ScalingX;
                pos.X += deltaY / settings.ScalingY;

                pos.Unproject(device.Viewport, Projection, View, Matrix.Translation(ttdLineEnd.Translation));

                Vector3 point1 = new Vector3(pos.X, pos.Y, 0f);

                ttdLineEnd.Translation = point1;

                RaiseLineEndClickEvent(lineEndCurrentlySelected);
            }
            else
            {
                base.HandlePositionMouseMove(deltaX, deltaY);
            }

        }

        /// <summary>
        /// Reports the grabbed end: ObjectClassNumber is read as the line type, and ObjectNumber
        /// and HelpNumber are passed on with the current XY position, the selected flag and the
        /// mouse-down location. It needs ttdLineEnd to be set, which holds once any drag has
        /// started.
        /// </summary>
        private void RaiseLineEndClickEvent(bool isSelected)
        {
            if (LineEndClicked != null)
                LineEndClicked(this, new LineEndMovedEventArgs((LineTypes)ttdLineEnd.ObjectClassNumber, ttdLineEnd.ObjectNumber, ttdLineEnd.HelpNumber, new PointF(ttdLineEnd.Translation.X, ttdLineEnd.Translation.Y), isSelected, locationMouseDown));
        }

        /// <summary>
        /// A hit whose ObjectClassNumber is above 0 starts a line-end drag and bypasses the
        /// inherited handler. A hit with a lower number does nothing at all, and a miss goes to the
        /// inherited handler.
        /// </summary>
        protected override void DriveViewMDXControl_MouseDown(object sender, MouseEventArgs e)
        {
            TargetToDraw lineEnd = DoMouseHitMeshTest(e);
            if (lineEnd != null)
            {
                if (lineEnd.ObjectClassNumber > 0)
                {
                    locationMouseDown = e.Location;

                    mouseIsDown = true;
                    ttdLineEnd = lineEnd;
                    lineEndCurrentlySelected = true;

                    RaiseLineEndClickEvent(lineEndCurrentlySelected);
                }
            }
            else
            {
                base.DriveViewMDXControl_MouseDown(sender, e);
            }
        }

        /// <summary>
        /// Ends a drag by raising LineEndClicked once more, with selected false, before the
        /// inherited mouse-up runs.
        /// </summary>
        protected override void DriveViewMDXControl_MouseUp(object sender, MouseEventArgs e)
        {
            if (lineEndCurrentlySelected)
            {
                lineEndCurrentlySelected = false;

                RaiseLineEndClickEvent(lineEndCurrentlySelected);
            }
            base.DriveViewMDXControl_MouseUp(sender, e);
        }

        public event EventHandler<MouseEventArgs> BezierDebugLineClicked;
        /// <summary>
        /// Any subscriber to BezierDebugLineClicked takes over the double-click, and the inherited
        /// double-click behaviour then doesn't run.
        /// </summary>
        protected override void DriveViewMDXControl_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (BezierDebugLineClicked != null)
            {
                BezierDebugLineClicked(this, e);
            }
            else
            {
                base.DriveViewMDXControl_MouseDoubleClick(sender, e);
            }
        }

        public event EventHandler<LineEndMovedEventArgs> LineEndClicked;

        /// <summary>
        /// Applies the alignment only when it differs from the stored one. The angle including
        /// alignment is read before and after the change, so RecalculateTargets can rotate existing
        /// targets from the old angle to the new one while the position stays the same; beam
        /// rendering is flagged for a reset.
        /// </summary>
        private void _UpdateSensorAlignment(int sensorNr, float alignment)
        {
            if (isValidSensorPosition(sensorNr) && (sensorPositions[sensorNr].XAlignmentAngle != alignment))
            {
                double previousAngle = sensorPositions[sensorNr].XOffsetAngleRadWithAlignment;
                sensorPositions[sensorNr].XAlignmentAngle = alignment;
                double actualAngle = sensorPositions[sensorNr].XOffsetAngleRadWithAlignment;

                resetSensorBeamRendering = true;
                RecalculateTargets(sensorNr, previousAngle, actualAngle, sensorPositions[sensorNr].Position, sensorPositions[sensorNr].Position);
            }
        }

        /// <param name="alignment">degrees unit</param>
        public void UpdateSensorAlignment(int sensorNr, float alignment)
        {
            // Validates the sensor and updates it, then applies the same alignment to each sensor
            // returned by getListOfUMMRSensors; a null list means there are no related sensors.
            if (!isValidSensorPosition(sensorNr))
                return;

            _UpdateSensorAlignment(sensorNr, alignment);

            List<int> ummrSensors = getListOfUMMRSensors(sensorNr);
            if (ummrSensors != null)
            {
                foreach (int sensor in ummrSensors)
                {
                    _UpdateSensorAlignment(sensor, alignment);
                }
            }
        }

        /// <summary>
        /// Compares the requested pose with the stored one using tolerances of 0.001 rad for
        /// elevation and roll and 0.1 for height, and changes nothing within them. For example, an
        /// elevation of 10.03 degrees against a stored 10 degrees differs by about 0.0005 rad and
        /// is ignored.
        /// </summary>
        private void _UpdateSensorHeightAndElevation(int sensorNr, float height, float elevation, float roll)
        {
            if (!isValidSensorPosition(sensorNr))
                return;

            SensorPosition sp = sensorPositions[sensorNr];

            float elevationRadian = (float)BaseAngle.Deg2Rad(elevation);
            float rollRadian = (float)BaseAngle.Deg2Rad(roll);

            if (CalcUtil.isEqual(elevationRadian, sp.ElevationAngleRad, 0.001f) && CalcUtil.isEqual(rollRadian, sp.RollAngleRad, 0.001f) && CalcUtil.isEqual((double)sp.Position.Z, (double)height, 0.1))
                return;

            resetSensorBeamRendering = true;
            // Elevation is passed negated as the pitch of YawPitchRoll, with the yaw taken from
            // the offset angle including alignment. Targets are recalculated from the old pose and
            // position to the new ones before the sensor's stored values are overwritten.
            YawPitchRoll prevAngle = YawPitchRoll.CreateRad(sp.XOffsetAngleRadWithAlignment, -sp.ElevationAngleRad, sp.RollAngleRad);
            YawPitchRoll actualAnlge = YawPitchRoll.CreateRad(sp.XOffsetAngleRadWithAlignment, -elevationRadian, rollRadian);
            RecalculateTargets(sensorNr, prevAngle, actualAnlge, sp.Position, new Vector3(sp.Position.X, sp.Position.Y, height));
            sp.ElevationAngleRad = elevationRadian;
            sp.RollAngleRad = rollRadian;
            sp.PositionZ = height;

            // Unlike the alignment and position updates, this path invalidates the control itself.
            Invalidate();
        }

        public void UpdateSensorHeightAndElevation(int sensorNr, float height, float elevation, float roll)
        {
            // Propagates like UpdateSensorAlignment: this sensor first, then each related sensor
            // with the same height, elevation and roll.
            if (!isValidSensorPosition(sensorNr))
                return;

            _UpdateSensorHeightAndElevation(sensorNr, height, elevation, roll);

            List<int> ummrSensors = getListOfUMMRSensors(sensorNr);
            if (ummrSensors != null)
            {
                foreach (int sensor in ummrSensors)
                {
                    _UpdateSensorHeightAndElevation(sensor, height, elevation, roll);
                }
            }
        }

        /// <summary>
        /// Fills the beam-on-plane settings with four parallel entries per list, one per vehicle
        /// class in the order of ThresholdNames. Index i of Colors, ThickLine and AlphaPercent
        /// belongs to the i-th name, so the lists must keep equal length and order. Each list is
        /// cleared first, so repeated calls don't make it grow.
        /// </summary>
        public override void AdjustBOPSettings(BeamOnPlaneDrawingSettings bopSettings, int sensorKey)
        {
            if (bopSettings == null)
                return;
            bopSettings.LegendTitle = Resources.stringBeamOnPlaneLegendTitle;

            bopSettings.ThresholdNames.Clear();
            bopSettings.ThresholdNames.Add(SmartFrameConfigurator.Properties.Resources.stringVehicleClassesTruck);
            bopSettings.ThresholdNames.Add(SmartFrameConfigurator.Properties.Resources.stringVehicleClassesSmallCar);
            bopSettings.ThresholdNames.Add(SmartFrameConfigurator.Properties.Resources.stringVehicleClassesBike);
            bopSettings.ThresholdNames.Add(SmartFrameConfigurator.Properties.Resources.stringVehicleClassesPedestrian);

            bopSettings.Colors.Clear();
            bopSettings.Colors.Add(new byte[] { 255, 0, 0 });
            bopSettings.Colors.Add(new byte[] { 0, 0, 255 });
            bopSettings.Colors.Add(new byte[] { 255, 255, 0 });
            bopSettings.Colors.Add(new byte[] { 0, 255, 0 });

            bopSettings.ThickLine.Clear();
            bopSettings.ThickLine.Add(false);
            bopSettings.ThickLine.Add(true);
            bopSettings.ThickLine.Add(false);
            bopSettings.ThickLine.Add(false);

            bopSettings.AlphaPercent.Clear();
            bopSettings.AlphaPercent.Add(25);
            bopSettings.AlphaPercent.Add(100);
            bopSettings.AlphaPercent.Add(60);
            bopSettings.AlphaPercent.Add(60);

            // The per-sensor alpha, contour and draw-mode values are taken only when
            // SensorSettings has the key; otherwise those fields keep whatever the caller passed
            // in.
            if (Settings.SensorSettings.ContainsKey(sensorKey))
            {
                bopSettings.Alpha = (byte)Settings.SensorSettings[sensorKey].AlignmentSettings.BeamOnPlaneAlpha;
                bopSettings.DrawContours = Settings.SensorSettings[sensorKey].AlignmentSettings.BeamOnPlaneDrawContours;
                bopSettings.DrawMode = Settings.SensorSettings[sensorKey].AlignmentSettings.BeamOnPlaneDrawMode;
            }
        }

        public event EventHandler SensorPositionChanged;

        /// <param name="xPos">is in unit of lenght set in the configurator settings</param>
        /// <param name="yPos">is in unit of lenght set in the configurator settings</param>
        /// <param name="alignment">in deg</param>
        private void _UpdateSensorPosition(int sensorNr, float xPos, float yPos, float alignment)
        {
            // Exactly 90 and 270 are nudged by 0.001 degrees before use, so 90 becomes 90.001;
            // every other value passes through unchanged.
            if (isValidSensorPosition(sensorNr))
            {
                // problem, da beim sensor im Telegramm die 90 Grad mitübertragen werden ist das jetzt so umgesetzt, dass ein Grad aufaddiert werden wird
                // soll so bleiben bis es im Protokoll geändert wird, da sonst alle noch auf ein alt proto laufenden sensoren die beamberechnung kaputt ist.
                if (alignment == 90 || alignment == 270)
                    alignment = alignment + 0.001f;

                // The degree input is converted to radians before it is compared.
                double prevAlignment = sensorPositions[sensorNr].XOffsetAngleRad;

                Vector3 prevPos = sensorPositions[sensorNr].Position;

                // A change of X or Y alone is also enough to trigger the update, even when the
                // angle is unchanged.
                if ((prevAlignment != BaseAngle.Deg2Rad(alignment) ||
                    xPos != prevPos.X ||
                    yPos != prevPos.Y))
                {
                    // Storing the degree alignment first makes XOffsetAngleRad return the new
                    // angle for RecalculateTargets. The new position is stored only after the
                    // recalculation, which reads the old position from sensorPositions.
                    sensorPositions[sensorNr].XOffsetAngle = alignment;

                    double actualAlignment = sensorPositions[sensorNr].XOffsetAngleRad;

                    resetSensorBeamRendering = true;

                    // Repositioning keeps the height set earlier through
                    // UpdateSensorHeightAndElevation.
                    Vector3 actPos = new Vector3(xPos, yPos, prevPos.Z);
                    RecalculateTargets(sensorNr, prevAlignment, actualAlignment, sensorPositions[sensorNr].Position, actPos);
                    sensorPositions[sensorNr].Position = actPos;
                }
            }
        }

        /// <summary>
        /// Public trigger for SensorPositionChanged. The update methods here don't raise it, so it
        /// fires only when this method is called.
        /// </summary>
        public void RaiseSensorPositionChangedEvent()
        {
            if (SensorPositionChanged != null)
                SensorPositionChanged(this, EventArgs.Empty);
        }

        public void UpdateSensorPosition(int sensorNr, float xPos, float yPos, float alignment)
        {
            // Moves this sensor, then each related sensor, to the same X, Y and alignment.
            if (!isValidSensorPosition(sensorNr))
                return;

            _UpdateSensorPosition(sensorNr, xPos, yPos, alignment);

            List<int> ummrSensors = getListOfUMMRSensors(sensorNr);
            if (ummrSensors != null)
            {
                foreach (int sensor in ummrSensors)
                {
                    _UpdateSensorPosition(sensor, xPos, yPos, alignment);
                }
            }
        }

        /// <summary>
        /// skipID is compared with each sensor's position in the enumeration order of
        /// sensorPositions.Values, not with its key; skipID 1 spares the second sensor enumerated,
        /// and -1 flags every sensor. Flagged sensors drop their target list on the next rendering
        /// rather than right away.
        /// </summary>
        public void ClearTargets(int skipID)
        {
            int cnt = 0;
            foreach (SensorPosition sp in sensorPositions.Values)
            {
                if (cnt++ != skipID)
                    sp.ClearTargetListWithNextRendering = true;
            }
        }

        public void ClearTargets()
        {
            ClearTargets(-1);
        }

        /// <summary>
        /// Renders the main view without a video overlay.
        /// </summary>
        protected override void Render()
        {
            Render(null);
        }

        /// <summary>
        /// Draws the configurator geometry around the inherited scene. For an overlay, the
        /// overlay's own line object is swapped in, and lines and strings are drawn only when the
        /// helper asks for them; the original line is restored in finally. Any exception raised
        /// while drawing is caught and discarded.
        /// </summary>
        protected override void Render(VideoOverlayHelper videoOverlayHelper)
        {
            // Main-device resources are created lazily on the first render without an overlay; an
            // overlay render never creates them.
            if (line == null && videoOverlayHelper == null)
            {
                line = new Line(device);
                line.Antialias = true;
            }

            if (globalFont == null && videoOverlayHelper == null)
                globalFont = new Font(device, new System.Drawing.Font("Tahoma", 8f, FontStyle.Bold));

            Line originalLine = line;
            if (videoOverlayHelper != null)
            {
                if (videoOverlayLine == null)
                {
                    videoOverlayLine = new Line(videoOverlayDevice);
                    videoOverlayLine.Antialias = true;
                }
                line = videoOverlayLine;
            }


            try
            {

                // In Normal mode, geometry is drawn before the inherited scene for both main and
                // overlay renders. In other modes the main view draws it after the inherited
                // scene, while an overlay draws it only before that scene and only for the parts
                // its helper requests.
                if (settings.TMCMode == TMCModes.Normal || (videoOverlayHelper != null && videoOverlayHelper.RenderLanes))
                {
                    RenderLines();
                }

                if (settings.TMCMode == TMCModes.Normal || (videoOverlayHelper != null && videoOverlayHelper.RenderStrings))
                {
                    RenderStrings();
                }

                base.Render(videoOverlayHelper);

                if (settings.TMCMode != TMCModes.Normal && videoOverlayHelper == null)
                {
                    RenderLines();
                }

                if (settings.TMCMode != TMCModes.Normal && videoOverlayHelper == null)
                {
                    RenderStrings();
                }
            }
            catch { }
            finally
            {
                line = originalLine;
            }
        }

        /// <summary>
        /// The inherited 3D beam diagram is shown only in Normal mode.
        /// </summary>
        protected override void ShowBeam3DDiagramm(SensorDrawingSettings sensorSettings, int iSensor)
        {
            if (settings.TMCMode == TMCModes.Normal)
            {
                base.ShowBeam3DDiagramm(sensorSettings, iSensor);
            }
        }

        /// <summary>
        /// A sensor that is active by the inherited rule stays active unless its position entry has
        /// the sensor name "TMConfiguratorDummy"; a sensor without a position entry counts as
        /// active.
        /// </summary>
        public override bool isActiveSensor(int key)
        {
            if (!base.isActiveSensor(key)) return false;

            if (!sensorPositions.ContainsKey(key)) return true;

            return !"TMConfiguratorDummy".Equals(sensorPositions[key].SensorName);
        }

        /// <summary>
        /// String lists keyed by the control that supplied them; each UpdateStrings call replaces
        /// that control's whole list. The scale bar registers under this control itself.
        /// </summary>
        private Dictionary<Control, List<String2D>> stringsRaw = new Dictionary<Control, List<String2D>>();

        /// <summary>
        /// Stores the caller's list instance rather than a copy, so later changes the caller makes
        /// to it show up on the next RenderStrings. Unlike UpdateLines, it takes no lock and sets
        /// no reset flag, because strings are read afresh every frame.
        /// </summary>
        internal void UpdateStrings(Control customConfigurationControlsFLP, List<String2D> stringList)
        {
            if (stringsRaw.ContainsKey(customConfigurationControlsFLP))
                stringsRaw[customConfigurationControlsFLP] = stringList;
            else
                stringsRaw.Add(customConfigurationControlsFLP, stringList);
        }

        /// <summary>
        /// Draws every visible string from all registered lists each frame. For each one it takes
        /// or creates the cached Direct3D font, sets the world transform to the string's start
        /// point, projects the scaled start point to screen coordinates and draws the text there in
        /// the string's colour.
        /// </summary>
        private void RenderStrings()
        {
            Font textfont;

            for (int j = 0; j < stringsRaw.Values.Count; j++)
            {
                for (int i = 0; i < stringsRaw.Values.ToList()[j].Count; i++)
                {
                    String2D stringToDraw = stringsRaw.Values.ToList()[j][i];
                    if (CheckIfStringShouldBeDrawn(stringToDraw))
                    {

                        if (!dxFonts.ContainsKey(stringToDraw.Font))
                            dxFonts.Add(stringToDraw.Font, new Font(device, stringToDraw.Font));
                        textfont = dxFonts[stringToDraw.Font];

                        Vector3 translation = new Vector3(stringToDraw.StartPoint.X, stringToDraw.StartPoint.Y, 0);
                        Matrix world = Matrix.Identity;
                        world *= Matrix.Translation(translation);
                        device.Transform.World = world;

                        //calculate position
                        Vector3 linePosition = new Vector3(0, 0, 0);
                        // The scaled translation is used as the world matrix of the origin, so
                        // projecting the origin gives the string's screen position; Z holds its
                        // depth, which is tested below.
                        linePosition.Project(device.Viewport, Projection, View, Matrix.Translation(ScaleTranslation(translation)));

                        if (linePosition.Z < 1) // check if the z value is in range of 0 and 1, only than the letter is visibile
                            textfont.DrawText(null, stringToDraw.Text, new Point((int)linePosition.X, (int)linePosition.Y), stringToDraw.Color);
                    }
                }
            }
        }

        /// <summary>
        /// Empty text is never drawn; otherwise a string's visibility follows the same per-type
        /// flags as lines.
        /// </summary>
        private bool CheckIfStringShouldBeDrawn(String2D stringToDraw)
        {
            if (stringToDraw.Text == string.Empty)
                return false;
            return CheckLineType(stringToDraw.LineType);
        }

        /// <summary>
        /// Maps a geometry kind to its visibility flag, and shows nothing while settings are null.
        /// Statistics displays need both the rect and rect-line flags, and kinds that are not
        /// listed fall to the default branch and are always visible.
        /// </summary>
        private bool CheckLineType(LineTypes lineType)
        {
            if (settings == null)
            {
                return false;
            }
            switch (lineType)
            {
                case LineTypes.Stopbar:
                    return settings.ShowStopbars;
                case LineTypes.MeasLine:
                    return settings.ShowMeasLines;
                case LineTypes.RangeLine:
                    return settings.ShowRangeLines;
                case LineTypes.Loop:
                    return settings.ShowLoops;
                case LineTypes.Lane:
                    return settings.ShowLanes;
                case LineTypes.Sensor:
                    return settings.ShowSensors;
                case LineTypes.Polygon:
                    return settings.ShowPolygons;
                case LineTypes.StatisticsDisplay:
                    return settings.ShowStatisticRectLines && settings.ShowStatisticRects;
                case LineTypes.TriggerPoint:
                    return settings.ShowRelays;
                case LineTypes.TriggerPointRanges:
                    return settings.ShowTriggerPointRanges;
                case LineTypes.ScaleDrawing:
                    return settings.ShowScaleDrawing;
                case LineTypes.TMIB:
                    return settings.ShowTMIBDrawing;
                case LineTypes.CountingZone:
                    return settings.ShowCountingZones;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Raw line lists keyed by the supplying control. They are guarded by their own lock
        /// because SetupLineDrawing enumerates them while callers replace entries.
        /// </summary>
        private Dictionary<Control, List<Line2D>> linesRaw = new Dictionary<Control, List<Line2D>>();

        /// <summary>
        /// Replaces the control's list under the lock, then sets resetLineDrawing so the next
        /// RenderLines rebuilds the batches from the new data.
        /// </summary>
        internal void UpdateLines(Control customConfigurationControlsFLP, List<Line2D> lineList)
        {
            lock (linesRaw)
            {
                if (linesRaw.ContainsKey(customConfigurationControlsFLP))
                    linesRaw[customConfigurationControlsFLP] = lineList;
                else
                    linesRaw.Add(customConfigurationControlsFLP, lineList);
            }
            resetLineDrawing = true;
        }

        /// <summary>
        /// Render-ready lines grouped by width, so each width needs a single Begin/End pair with
        /// the width set once. SetupLineDrawing rebuilds them whenever resetLineDrawing is true,
        /// which is also its initial value.
        /// </summary>
        private Dictionary<float, List<LineToDraw>> linesToDraw = new Dictionary<float, List<LineToDraw>>();
        private bool resetLineDrawing = true;

        /// <summary>
        /// Rebuilds the batches first if flagged. With no batches it still issues a Begin, a
        /// transparent two-point Draw of default vectors and an End, and then returns. Otherwise
        /// the batches are drawn under the linesToDraw lock, so a concurrent rebuild or bird-view
        /// calculation can't change them mid-draw.
        /// </summary>
        private void RenderLines()
        {
            if (resetLineDrawing)
                SetupLineDrawing();

            if (linesToDraw.Count == 0)
            {
                line.Begin();
                line.Draw(new Vector2[] { new Vector2(), new Vector2() }, Color.Transparent);
                line.End();
                return;
            }

            lock (linesToDraw)
            {
                RenderLines(linesToDraw);
            }
        }

        /// <summary>
        /// Combines the scaled world, view and projection matrices once per frame and passes each
        /// line's points with that matrix to the inherited CheckAndDrawLines. An exception in one
        /// width group ends that group through finally and skips every remaining group.
        /// </summary>
        private void RenderLines(Dictionary<float, List<LineToDraw>> linesToDraw)
        {
            Matrix WorldTransformMatrix = this.GetScaledWorld(false) * View * Projection;
            foreach (var lineWidth in linesToDraw.Keys)
            {
                try
                {
                    line.Width = lineWidth;
                    line.Begin();
                    foreach (var lineToRender in linesToDraw[lineWidth])
                    {
                        this.CheckAndDrawLines(lineToRender.Points, WorldTransformMatrix, lineToRender.ColorWrapper.Color);
                    }
                }
                catch
                {
                    return;
                }
                finally
                {
                    line.End();
                }
            }
        }

        /// <summary>
        /// Rebuilds linesToDraw from linesRaw, locking linesToDraw first and then linesRaw;
        /// UpdateLines and CalculateBirdView each take only one of these locks. Lines whose kind
        /// CheckLineType hides are skipped, so a visibility change takes effect only after a
        /// rebuild.
        /// </summary>
        private void SetupLineDrawing()
        {
            lock (linesToDraw)
            {
                linesToDraw.Clear();
                lock (linesRaw)
                {
                    foreach (var linesList in linesRaw.Values)
                    {
                        // Enumerating a copy means that changes made to the caller's list after
                        // the copy is taken don't disturb this pass.
                        var linesListCopy = new List<Line2D>(linesList);
                        foreach (var line in linesListCopy)
                        {
                            if (!CheckLineType(line.LineType))
                                continue;
                            List<LineToDraw> currentLines;
                            // A line's arrows and stop marks go into the same width bucket as the
                            // line itself, so they are drawn at its width.
                            if (linesToDraw.ContainsKey(line.Width))
                            {
                                currentLines = linesToDraw[line.Width];
                            }
                            else
                            {
                                currentLines = new List<LineToDraw>();
                                linesToDraw.Add(line.Width, currentLines);
                            }

                            LineToDraw lineToAdd;
                            // A non-zero ArcAngle together with a non-zero Radius turns the line
                            // into a polyline arc around StartPoint; otherwise the LineToDraw is
                            // built from the Line2D directly.
                            if (line.ArcAngle != 0 && line.Radius != 0)
                            {
                                lineToAdd = CreateArc(line);
                            }
                            else
                            {
                                lineToAdd = new LineToDraw(line);
                            }
                            // Only the main line gets the SensorID. The arrow and stop lines keep
                            // LineToDraw's default value, which decides whether the per-sensor
                            // filter in CalculateBirdView includes them.
                            lineToAdd.SensorID = line.SensorID;
                            currentLines.Add(lineToAdd);
                            LineToDraw lineToAdd2;
                            LineToDraw lineToAdd3 = null;
                            // isAtEnd true places the arrow at the last point and false at the
                            // first, so EndOnlyArrow passes true, StartOnlyArrow passes false and
                            // BothEndArrows adds both. EndOnlyStop adds a perpendicular tick at
                            // the last point.
                            switch (line.ArrowLineType)
                            {
                                case ArrowLineTypes.NoArrows:
                                    break;
                                case ArrowLineTypes.EndOnlyArrow:
                                    lineToAdd3 = CreateArrow(lineToAdd, true);
                                    currentLines.Add(lineToAdd3);
                                    break;
                                case ArrowLineTypes.StartOnlyArrow:
                                    lineToAdd2 = this.CreateArrow(lineToAdd, false);
                                    currentLines.Add(lineToAdd2);
                                    break;
                                case ArrowLineTypes.BothEndArrows:
                                    LineToDraw lineToAddArrowStart = this.CreateArrow(lineToAdd, true);
                                    currentLines.Add(lineToAddArrowStart);
                                    LineToDraw lineToAddArrowEnd = this.CreateArrow(lineToAdd, false);
                                    currentLines.Add(lineToAddArrowEnd);
                                    break;
                                case ArrowLineTypes.EndOnlyStop:
                                    lineToAdd3 = CreateLineStop(lineToAdd, true);
                                    currentLines.Add(lineToAdd3);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            resetLineDrawing = false;
        }

        /// <summary>
        /// Creates a perpendicular stop line at the end of a line
        /// </summary>
        private LineToDraw CreateLineStop(LineToDraw lineToAddArrow, bool isAtEnd)
        {
            // The tick is a two-point segment 0.6 long, centred on the chosen end point,
            // perpendicular to the last (or first) segment and in the source line's colour. With
            // fewer than two source points, both points stay at the default zero vector.
            LineToDraw line = new LineToDraw();
            line.ColorWrapper = lineToAddArrow.ColorWrapper;
            line.Points = new Vector3[2];
            int endArray = lineToAddArrow.Points.Length - 1;
            float length = 0.3f;
            if (lineToAddArrow.Points.Length > 1)
            {
                // p1 punkt
                Vector3 point1, point2;
                if (isAtEnd)
                {
                    point1 = lineToAddArrow.Points[endArray];
                    point2 = lineToAddArrow.Points[endArray - 1];
                }
                else
                {
                    point1 = lineToAddArrow.Points[0];
                    point2 = lineToAddArrow.Points[1];
                }
                // The tiny offset keeps the slope's denominator from being exactly 0 for vertical
                // segments.
                point1.X = point1.X + 0.000001f;
                point1.Y = point1.Y + 0.000001f;

                // Worked case: for a segment from (0,0) to (10,0) with isAtEnd, point1 is about
                // (10,0) and the slope m1 is about 1e-7, which is clamped to 1e-6, so the normal
                // slope m2 is -1e6. The step (1, m2) scaled to length 0.3 is about (0,-0.3), which
                // gives tick points near (10,-0.3) and (10,0.3).
                Vector3 direction = new Vector3(point1.X - point2.X, point1.Y - point2.Y, 0);
                //scale the vector that way that a right angle is formed, while the vector still has it's length
                float m1 = (point1.Y - point2.Y) / (point1.X - point2.X);
                // Clamping slopes smaller than 1e-6 in magnitude to 1e-6 keeps -1/m1 finite for
                // near-horizontal segments.
                m1 = Math.Abs(m1) < 0.000001f ? 0.000001f : m1;
                float m2 = -1 / m1;
                float t1 = point1.Y - m2 * point1.X;

                Vector3 tempDirection2 = Vector3.Subtract(new Vector3(point1.X + 1f, m2 * (point1.X + 1f) + t1, 0), point1);
                float scale2 = length / tempDirection2.Length();
                tempDirection2.Scale(scale2);

                line.Points[0] = new Vector3(point1.X + tempDirection2.X, point1.Y + tempDirection2.Y, 0);
                line.Points[1] = new Vector3(point1.X - tempDirection2.X, point1.Y - tempDirection2.Y, 0);
            }
            line.IgnoreForBirdViewCalculation = lineToAddArrow.IgnoreForBirdViewCalculation;
            return line;
        }

        /// <summary>
        /// Builds a three-point arrowhead: one wing point, the tip at the chosen end, then the
        /// other wing. The wings sit 1.25*cos30, about 1.083, back along the segment and 1.25*sin30
        /// = 0.625 to each side, so each wing edge is 1.25 long and meets the line at 30 degrees.
        /// With fewer than two source points, all three points stay at the default zero vector.
        /// </summary>
        private LineToDraw CreateArrow(LineToDraw lineToAddArrow, bool isAtEnd)
        {
            LineToDraw line = new LineToDraw();
            line.ColorWrapper = lineToAddArrow.ColorWrapper;
            line.Points = new Vector3[3];
            int endArray = lineToAddArrow.Points.Length - 1;
            float length = 1.25f;
            float angle = 30f;
            float lineTipLength = (float)Math.Sin(angle * Math.PI / 180) * length;
            if (lineToAddArrow.Points.Length > 1)
            {
                // p1 punkt
                Vector3 point1, point2;
                if (isAtEnd)
                {
                    point1 = lineToAddArrow.Points[endArray];
                    point2 = lineToAddArrow.Points[endArray - 1];
                }
                else
                {
                    point1 = lineToAddArrow.Points[0];
                    point2 = lineToAddArrow.Points[1];
                }
                point1.X = point1.X + 0.000001f;
                point1.Y = point1.Y + 0.000001f;

                Vector3 direction = new Vector3(point1.X - point2.X, point1.Y - point2.Y, 0);
                //scale the vector that way that a right angle is formed, while the vector still has it's lenght
                float m1 = (point1.Y - point2.Y) / (point1.X - point2.X);
                m1 = Math.Abs(m1) < 0.000001f ? 0.000001f : m1;
                float m2 = -1 / m1;

                // cDirection is the segment direction rescaled to length 1.25*cos30. Subtracting
                // it from the tip gives cp1, the centre of the arrowhead's base on the line.
                float stretchCircularVectorToStretchedVector = (float)(length * Math.Cos(angle * Math.PI / 180)) / direction.Length();
                Vector3 cDirection = Vector3.Scale(direction, stretchCircularVectorToStretchedVector);

                Vector3 cp1 = new Vector3(point1.X - cDirection.X, point1.Y - cDirection.Y, 0);//the position of the triangle part
                float t1 = cp1.Y - m2 * cp1.X;

                //get now the horizontal length of the triangle
                Vector3 tempDirection = Vector3.Subtract(new Vector3(cp1.X + 1, m2 * (cp1.X + 1) + t1, 0), cp1);
                // (1, m2) points along the normal through cp1; scaling it to lineTipLength places
                // the wings 0.625 to either side of cp1.
                float scale = lineTipLength / tempDirection.Length();
                tempDirection.Scale(scale);

                line.Points[0] = new Vector3(cp1.X + tempDirection.X, cp1.Y + tempDirection.Y, 0);
                line.Points[1] = new Vector3(point1.X, point1.Y, 0);
                line.Points[2] = new Vector3(cp1.X - tempDirection.X, cp1.Y - tempDirection.Y, 0);
            }
            line.IgnoreForBirdViewCalculation = lineToAddArrow.IgnoreForBirdViewCalculation;
            return line;
        }

        /// <summary>
        /// Samples the arc around StartPoint with radius Radius at one-degree steps, starting at
        /// StartAngleOfArc and counting up for a positive ArcAngle and down for a negative one. The
        /// point count is the truncated absolute angle plus 2: ArcAngle 90 gives 92 points, and
        /// ArcAngle -45.7 gives 47 points with decreasing angles.
        /// </summary>
        private LineToDraw CreateArc(Line2D line)
        {
            int numberOfPointsInArc = (int)(Math.Abs(line.ArcAngle)) + 2;
            LineToDraw lineToRender = new LineToDraw();
            lineToRender.ColorWrapper = line.ColorWrapper;
            lineToRender.Points = new Vector3[numberOfPointsInArc];
            for (int i = 0; i < numberOfPointsInArc; i++)
            {
                if (line.ArcAngle < 0)
                {
                    lineToRender.Points[i].X = (float)(line.StartPoint.X + line.Radius * Math.Cos((-i + line.StartAngleOfArc) * Math.PI / 180));
                    lineToRender.Points[i].Y = (float)(line.StartPoint.Y + line.Radius * Math.Sin((-i + line.StartAngleOfArc) * Math.PI / 180));
                }
                else
                {
                    lineToRender.Points[i].X = (float)(line.StartPoint.X + line.Radius * Math.Cos((i + line.StartAngleOfArc) * Math.PI / 180));
                    lineToRender.Points[i].Y = (float)(line.StartPoint.Y + line.Radius * Math.Sin((i + line.StartAngleOfArc) * Math.PI / 180));
                }
            }
            return lineToRender;
        }

        /// <summary>
        /// Reused buffers for the scale bar. They are passed to UpdateLines and UpdateStrings by
        /// reference, so the control stores these same instances under its own key.
        /// </summary>
        private List<Line2D> lineList = new List<Line2D>();
        private List<String2D> stringList = new List<String2D>();
        /// <summary>
        /// Rebuilds the on-screen scale bar after the inherited update, and does nothing until the
        /// device exists. It maps screen corners to world points, converts the visible extents into
        /// the configured unit and derives unit-per-pixel scales weighted by the camera up vector.
        /// It then takes the world length of 220 pixels along each axis, rounds it down with
        /// GetFloorValue and converts it back to pixels, so each arm shows a round length.
        /// </summary>
        public override void UpdateScaleDrawing()
        {
            if (device == null)
                return;

            base.UpdateScaleDrawing();

            const int maxStringLengthInPx = 220;
            Vector3 vectorWorldStart = ScreenToWorld(0, 0);
            Vector3 vectorWorldMaxStringLengthInPx = ScreenToWorld(0, Height);
            Vector3 vectorWorldEnd = ScreenToWorld(Width, Height);
            Vector3 vectorWorldTopRight = ScreenToWorld(Width, 0);

            float x2x1Diff = vectorWorldStart.X - vectorWorldMaxStringLengthInPx.X;
            float y1y3Diff = vectorWorldMaxStringLengthInPx.Y - vectorWorldEnd.Y;

            float xDiff = vectorWorldStart.X - vectorWorldTopRight.X;
            float yDiff = vectorWorldStart.Y - vectorWorldMaxStringLengthInPx.Y;

            // Each extent mixes the two screen-edge differences by the squares of the camera up
            // vector's X and Y. With up vector (1,0,0), the X result is simply the absolute X
            // difference between the top-left and bottom-left world points.
            float viewDirectionDiffX2MaxString = (float)Math.Sqrt(this.currentView.cameraUpVector.X * x2x1Diff * this.currentView.cameraUpVector.X * x2x1Diff + this.currentView.cameraUpVector.Y * xDiff * this.currentView.cameraUpVector.Y * xDiff);
            float viewDirectionDiffY2MaxString = (float)Math.Sqrt(this.currentView.cameraUpVector.X * y1y3Diff * this.currentView.cameraUpVector.X * y1y3Diff + this.currentView.cameraUpVector.Y * yDiff * this.currentView.cameraUpVector.Y * yDiff);


            // Extents come out in meters. Foot and Yard multiply them by 3.28084 and 1.0936133 and
            // pick the matching label; any other unit keeps meters.
            string unitOfLenght = Resources.lblUnitLen_Meter;
            if (settings.UnitOfLength == TMConfiguratorSettings.UnitsOfLength.Foot)
            {
                viewDirectionDiffX2MaxString *= 3.28084f;
                viewDirectionDiffY2MaxString *= 3.28084f;
                unitOfLenght = Resources.lblUnitLen_Foot;
            }
            else if (settings.UnitOfLength == TMConfiguratorSettings.UnitsOfLength.Yard)
            {
                viewDirectionDiffX2MaxString *= 1.0936133f;
                viewDirectionDiffY2MaxString *= 1.0936133f;
                unitOfLenght = Resources.lblUnitLen_Yard;
            }

            float scaleXperPixel = (float)Math.Sqrt(this.currentView.cameraUpVector.X * viewDirectionDiffX2MaxString / this.Height * this.currentView.cameraUpVector.X * viewDirectionDiffX2MaxString / this.Height + this.currentView.cameraUpVector.Y * viewDirectionDiffX2MaxString / this.Width * this.currentView.cameraUpVector.Y * viewDirectionDiffX2MaxString / this.Width);
            float scaleYperPixel = (float)Math.Sqrt(this.currentView.cameraUpVector.X * viewDirectionDiffY2MaxString / this.Width * this.currentView.cameraUpVector.X * viewDirectionDiffY2MaxString / this.Width + this.currentView.cameraUpVector.Y * viewDirectionDiffY2MaxString / this.Height * this.currentView.cameraUpVector.Y * viewDirectionDiffY2MaxString / this.Height);

            // The bar's corner sits 30 pixels right of and 30 pixels above the control's
            // bottom-left corner.
            Point offsetFromZero = new Point(30, Height - 30);

            // Worked case: if 220 pixels span 37.4 units, GetFloorValue turns that into 30, and
            // with scaleYperPixel at 0.17 the arm becomes 30 / 0.17, about 176 pixels long.
            float YMaxStringLength = (float)Math.Sqrt(this.currentView.cameraUpVector.X * viewDirectionDiffY2MaxString * maxStringLengthInPx / this.Width * this.currentView.cameraUpVector.X * viewDirectionDiffY2MaxString * maxStringLengthInPx / this.Width + this.currentView.cameraUpVector.Y * viewDirectionDiffY2MaxString * maxStringLengthInPx / this.Height * this.currentView.cameraUpVector.Y * viewDirectionDiffY2MaxString * maxStringLengthInPx / this.Height);
            int numberOfRecursionsY = 0;
            this.GetFloorValue(YMaxStringLength, 10, ref YMaxStringLength, ref numberOfRecursionsY);

            float length = YMaxStringLength / scaleYperPixel;

            float XMaxStringLength = (float)Math.Sqrt(this.currentView.cameraUpVector.X * viewDirectionDiffX2MaxString * maxStringLengthInPx / this.Height * this.currentView.cameraUpVector.X * viewDirectionDiffX2MaxString * maxStringLengthInPx / this.Height + this.currentView.cameraUpVector.Y * viewDirectionDiffX2MaxString * maxStringLengthInPx / this.Width * this.currentView.cameraUpVector.Y * viewDirectionDiffX2MaxString * maxStringLengthInPx / this.Width);
            numberOfRecursionsY = 0;
            this.GetFloorValue(XMaxStringLength, 10, ref XMaxStringLength, ref numberOfRecursionsY);

            float high = XMaxStringLength / scaleXperPixel;

            // The corner and the two arm ends are converted back to world coordinates, high pixels
            // upward from the corner and length pixels to the right of it.
            vectorWorldStart = ScreenToWorld(offsetFromZero.X, offsetFromZero.Y - high);
            vectorWorldMaxStringLengthInPx = ScreenToWorld(offsetFromZero.X, offsetFromZero.Y);
            vectorWorldEnd = ScreenToWorld(offsetFromZero.X + length, offsetFromZero.Y);


            lineList.Clear();

            // All four segments use EndOnlyStop, so SetupLineDrawing adds a perpendicular tick at
            // the end of each. line3 and line reach halfway toward the right and upper arm ends,
            // which puts ticks at the middle of each arm when the arms run along world axes, as
            // they do with the bird view's up vector (1,0,0).
            Line2D line = new Line2D(LineTypes.ScaleDrawing, ArrowLineTypes.EndOnlyStop);
            Line2D line2 = new Line2D(LineTypes.ScaleDrawing, ArrowLineTypes.EndOnlyStop);
            Line2D line3 = new Line2D(LineTypes.ScaleDrawing, ArrowLineTypes.EndOnlyStop);
            Line2D line4 = new Line2D(LineTypes.ScaleDrawing, ArrowLineTypes.EndOnlyStop);

            line3.StartPoint = new PointF(vectorWorldMaxStringLengthInPx.X, vectorWorldMaxStringLengthInPx.Y);
            line3.EndPoint = new PointF(vectorWorldMaxStringLengthInPx.X, vectorWorldMaxStringLengthInPx.Y + (vectorWorldEnd.Y - vectorWorldMaxStringLengthInPx.Y) / 2.0f);

            line4.StartPoint = new PointF(line3.EndPoint.X, vectorWorldMaxStringLengthInPx.Y);
            line4.EndPoint = new PointF(vectorWorldEnd.X, vectorWorldEnd.Y);

            line.StartPoint = new PointF(vectorWorldMaxStringLengthInPx.X, vectorWorldMaxStringLengthInPx.Y);
            line.EndPoint = new PointF(vectorWorldMaxStringLengthInPx.X + (vectorWorldStart.X - vectorWorldMaxStringLengthInPx.X) / 2.0f, vectorWorldMaxStringLengthInPx.Y);

            line2.StartPoint = new PointF(vectorWorldMaxStringLengthInPx.X, line.EndPoint.Y);
            line2.EndPoint = new PointF(vectorWorldStart.X, vectorWorldStart.Y);

            lineList.Add(line3);
            lineList.Add(line);
            lineList.Add(line4);
            lineList.Add(line2);

            // Registering under this control makes UpdateLines reset the line cache, so the new
            // bar appears on the next RenderLines.
            UpdateLines(this, lineList);


            stringList.Clear();

            // The labels show the rounded lengths with the unit label, offset slightly from the
            // arm ends in world units.
            String2D stringLen = new String2D(LineTypes.ScaleDrawing, new PointF(line4.EndPoint.X - 0.15f, line4.EndPoint.Y + 0.2f), YMaxStringLength.ToString() + " " + unitOfLenght);
            stringList.Add(stringLen);
            String2D stringHeight = new String2D(LineTypes.ScaleDrawing, new PointF(line2.EndPoint.X - 0.05f, line2.EndPoint.Y - 0.2f), XMaxStringLength.ToString() + " " + unitOfLenght);
            stringList.Add(stringHeight);

            UpdateStrings(this, stringList);


            // Raised after each rebuild, that is, only when the device exists.
            if (CameraSetupChanged != null)
                CameraSetupChanged(this, EventArgs.Empty);
        }

        public event EventHandler CameraSetupChanged;

        /// <summary>
        /// Floors a value to a multiple of the step and truncates the result to an integer, halving
        /// the step while the result is 0. For example, 37.4 with step 10 gives 30, while 3.2 gives
        /// 0 at steps 10 and 5, then floor(1.28)*2.5 = 2.5, truncated to 2. Values below 1 always
        /// truncate to 0, so the recursion runs until the counter passes 50 and returns false with
        /// floorValue 0; callers here ignore the return value.
        /// </summary>
        private bool GetFloorValue(float valueToFloor, float floorValueStep, ref float floorValue, ref int numOfRecursions)
        {
            if (numOfRecursions++ > 50)
            {
                return false;
            }
            floorValue = (int)(Math.Floor(valueToFloor / floorValueStep) * floorValueStep);
            if (floorValue == 0)
            {
                return GetFloorValue(valueToFloor, floorValueStep / 2.0f, ref floorValue, ref numOfRecursions);
            }
            return true;
        }

        /// <summary>
        /// Switches to a top-down view aligned with one sensor; sensorID must be a key of
        /// sensorPositions. projection is the unit vector (cos a, sin a) of the sensor's offset
        /// angle and becomes the camera up vector. The current view is saved first so
        /// SetToBackupAdjustment can restore it. The camera fits the bounding box of that sensor's
        /// lines, or otherwise sits 50 units along the sensor's direction at the current height,
        /// looking straight down.
        /// </summary>
        internal void SetToBirdView(int sensorID)
        {
            PointF projection = new System.Drawing.PointF();
            // XY-Koordinatensystem
            projection.X = System.Convert.ToSingle(Math.Cos(sensorPositions[sensorID].XOffsetAngleRad) * 1 - Math.Sin(sensorPositions[sensorID].XOffsetAngleRad) * 0);
            projection.Y = System.Convert.ToSingle(Math.Cos(sensorPositions[sensorID].XOffsetAngleRad) * 0 + Math.Sin(sensorPositions[sensorID].XOffsetAngleRad) * 1);

            this.backupAdjustment = this.currentView;
            this.backupAdjustmentWasSet = true;
            const float factorAdj = 50.0f;
            float yBird = 0f, xBird = 0f, zBird = 0f;
            if (CalculateBirdView(ref xBird, ref yBird, ref zBird, sensorID))
            {
                this.currentView.cameraLocation = new Vector3(xBird, yBird, zBird);
                this.currentView.cameraDirection = new Vector3(xBird, yBird, 0);
            }
            else
            {
                this.currentView.cameraLocation = new Vector3(sensorPositions[sensorID].Position.X + (projection.X * factorAdj), sensorPositions[sensorID].Position.Y + (projection.Y * factorAdj), this.currentView.cameraLocation.Z);
                this.currentView.cameraDirection = new Vector3(sensorPositions[sensorID].Position.X + (projection.X * factorAdj), sensorPositions[sensorID].Position.Y + (projection.Y * factorAdj), 0);
            }
            this.currentView.cameraUpVector = new Vector3(projection.X, projection.Y, 0);

            this.SetUpCameraPosition();
            this.Invalidate();
        }

        /// <summary>
        /// Fits all lines from directly above with up vector (1,0,0). When CalculateBirdView fails,
        /// the inherited bird view is used and nothing here is changed.
        /// </summary>
        public override void SetToBirdView()
        {
            float yBird = 0f, xBird = 0f, zBird = 0f;
            if (CalculateBirdView(ref xBird, ref yBird, ref zBird))
            {
                this.currentView.cameraLocation = new Vector3(xBird, yBird, zBird);
                this.currentView.cameraDirection = new Vector3(xBird, yBird, 0);
                this.currentView.cameraUpVector = new Vector3(1, 0, 0);
                this.SetUpCameraPosition();
                this.Invalidate();
            }
            else
                base.SetToBirdView();
        }

        /// <summary>
        /// Collects the bounding box of every cached line point not marked
        /// IgnoreForBirdViewCalculation, limited to one sensor's lines unless sensorID is -1, and
        /// skips NaN and infinite coordinates. If CalculateBirdViewOutline accepts the box, the
        /// camera is centred over it at a height where the field of view covers the larger side
        /// plus a 20% margin.
        /// </summary>
        public bool CalculateBirdView(ref float xLocation, ref float yLocation, ref float zLocation, int sensorID)
        {
            PointF start = new PointF(float.MaxValue, float.MaxValue);
            PointF end = new PointF(float.MinValue, float.MinValue);
            int numberOfEntriesInRange = 0;
            lock (linesToDraw)
            {
                foreach (var lineWidth in linesToDraw.Keys)
                {
                    // Each bucket is copied while the lock is held, and the copy is what gets
                    // enumerated.
                    var lines = new List<LineToDraw>(linesToDraw[lineWidth]);
                    foreach (LineToDraw lineToRender in lines)
                    {
                        if (!lineToRender.IgnoreForBirdViewCalculation)
                        {
                            if (sensorID == -1 || lineToRender.SensorID == sensorID)
                            {
                                for (int i = 0; i < lineToRender.Points.Length; i++)
                                {
                                    if (
                                        float.IsNaN(lineToRender.Points[i].X) ||
                                        float.IsNaN(lineToRender.Points[i].Y) ||
                                        float.IsInfinity(lineToRender.Points[i].X) ||
                                        float.IsInfinity(lineToRender.Points[i].Y)
                                    )
                                        continue;// because for some reason it can get unnumeric, but it will be repaired
                                    if (lineToRender.Points[i].X < start.X)
                                    {
                                        start.X = lineToRender.Points[i].X;
                                    }
                                    if (lineToRender.Points[i].Y < start.Y)
                                    {
                                        start.Y = lineToRender.Points[i].Y;
                                    }
                                    if (lineToRender.Points[i].X > end.X)
                                    {
                                        end.X = lineToRender.Points[i].X;
                                    }
                                    if (lineToRender.Points[i].Y > end.Y)
                                    {
                                        end.Y = lineToRender.Points[i].Y;
                                    }
                                    numberOfEntriesInRange++;
                                }
                            }
                        }
                    }
                }
            }

            if (!CalculateBirdViewOutline(ref start, ref end, sensorID))
            {
                return false;
            }
            // add one empty frame so that not the complete intersection will be filled
            float birdViewZ = end.X - start.X;
            if (end.Y - start.Y > birdViewZ)
                birdViewZ = end.Y - start.Y;

            // Worked case: a box 100 wide and 60 deep with a field of view of pi/4 radians gives
            // 1.2*100 / (2*tan(pi/8)) = 120 / 0.828, about 145.
            zLocation = (float)(1.2 * birdViewZ / (2 * Math.Tan(fieldOfView / 2)));

            yLocation = (end.Y + start.Y) / 2;
            xLocation = (end.X + start.X) / 2;
            return true;
        }

        /// <summary>
        /// The overload without a sensor passes -1, so the lines of every sensor count.
        /// </summary>
        public override bool CalculateBirdView(ref float xLocation, ref float yLocation, ref float zLocation)
        {
            return CalculateBirdView(ref xLocation, ref yLocation, ref zLocation, -1);
        }

        /// <summary>
        /// Restores the view saved by the per-sensor SetToBirdView, if one was saved; the camera is
        /// set up and the control invalidated in either case. The saved flag is never cleared, so
        /// repeated calls restore the same view.
        /// </summary>
        internal void SetToBackupAdjustment()
        {
            if (this.backupAdjustmentWasSet)
            {
                this.currentView = this.backupAdjustment;
            }
            this.SetUpCameraPosition();
            this.Invalidate();
        }

        /// <summary>
        /// Clears the geometry lists and menus before the base disposes the device. The settings
        /// handler is detached and the reference is dropped.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Managed teardown runs in this order: geometry lists and caches are emptied, colour
            // wrappers on cached lines are dropped, menu items are released, components are
            // disposed and the settings handler is detached, all before the inherited Dispose
            // runs.
            if (disposing)
            {
                if (lineList != null)
                    lineList.Clear();
                lineList = null;
                if (stringList != null)
                    stringList.Clear();
                stringList = null;

                // The dictionaries hold the callers' own list instances rather than copies, so
                // clearing each registered list also empties it for whoever else holds it.
                foreach (List<String2D> item in stringsRaw.Values)
                {
                    item.Clear();
                }
                stringsRaw.Clear();

                foreach (List<Line2D> item in linesRaw.Values)
                {
                    item.Clear();
                }
                linesRaw.Clear();

                if (linesToDraw != null)
                {
                    foreach (List<LineToDraw> list in linesToDraw.Values)
                    {
                        foreach (LineToDraw ltd in list)
                        {
                            ltd.ColorWrapper = null;
                        }
                    }
                    linesToDraw.Clear();
                    linesToDraw = null;
                }

                if (lineList != null)
                    lineList.Clear();
                lineList = null;

                ContextMenuDispose();

                if (components != null)
                {
                    components.Dispose();
                }
                if (settings != null)
                    settings.PropertyChanged -= settings_PropertyChanged;
                settings = null;
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// View saved by the per-sensor SetToBirdView; backupAdjustmentWasSet tells
        /// SetToBackupAdjustment whether such a view exists.
        /// </summary>
        private SmartFrame.Generic.Interfaces.DX3D.CameraAdjustment backupAdjustment;
        private bool backupAdjustmentWasSet = false;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Sets font-based autoscaling and the control name while layout is suspended.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // MDXTMConfiguratorControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "MDXTMConfiguratorControl";
            this.ResumeLayout(false);

        }
    }
}
