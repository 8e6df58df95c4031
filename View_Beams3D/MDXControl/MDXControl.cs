/*
 * Draws a Direct3D scene of sensor beams, sensor labels, lanes, polygons, zones and 2D lines on
 * top of DriveViewMDXControl. The scene is driven by a Beams3DSettings object and the TISF sensor
 * configuration it holds. Change events reach settings_PropertyChanged, which keeps several
 * structures in step: the per-sensor beam list, a cache of SNR intermediate results shared per
 * beam type, and the auxiliary renderers that feed labels and lines into stringsRaw and linesRaw.
 * Render turns those raw lists into draw calls each frame, and RenderDX3D draws owner-registered
 * DX3D objects per layer in a fixed type order. A WPF context menu toggles display flags in the
 * settings. A BackgroundWorker samples a reference body against every drawn beam and sends the
 * value grid out as a command.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using SmartFrame.App.Controls;
using SmartFrame.App.Manager;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Properties;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Generic.DX3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Generic.Interfaces.DX3D;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.Beams3D.Controls;
using SmartFrame.Modules.View.Beams3D.Settings;
using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.Modules.View.TMEMConfigurator;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.WPF.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using ArrowLineTypes = SmartFrame.Modules.View.TMConfigurator.MDXControl.ArrowLineTypes;
using Colors = System.Drawing.Color;
using DXFont = Microsoft.DirectX.Direct3D.Font;
using Line2D = SmartFrame.Modules.View.TMConfigurator.MDXControl.Line2D;
using LineTypes = SmartFrame.Modules.View.TMConfigurator.MDXControl.LineTypes;
using Point = System.Drawing.Point;
using String2D = SmartFrame.Modules.View.TMConfigurator.MDXControl.String2D;
using SWPoint = System.Windows.Point;
using Vector3 = Microsoft.DirectX.Vector3;


namespace SmartFrame.Modules.View.Beams3D.MDXControl
{
    public partial class MDXControl : DriveViewMDXControl, IWorldScreen, IDX3DRenderer, IControlDX3D, IMDXRenderer
    {
        /// <summary>
        /// WPF menu opened on right mouse up; it takes the place of the WinForms context menu that
        /// DriveViewMDXControl_Load removes.
        /// </summary>
        private ContextMenu MainContextMenu;
        /// <summary>
        /// Each item is built by ContextMenuHelper.InitCheckBoxMenu in InitializeContextMenu and
        /// nulled by the dispose helpers. m_Click tells them apart by comparing the sender with
        /// these fields by reference.
        /// </summary>
        private MenuItem cmiMainContextMenuStyle,
                         cmiSensorBeams, cmiShowObjects, cmiShowObjectsOCSpecified, cmiShowObjectsSensorSpecified, cmiShowObjectsProjected, cmiShowIDAtObjects, cmiShowSpeedAtObjects,
                         cmiShowTail, cmiShowTailDot,
                         cmiShowLanes, cmiShowRangeLines, cmiShowMeasLines, cmiShowPolygons,
                         cmiShowGrid, cmiSaveScreenToFile, cmiCopyScreenToClipboard, cmiResetView, cmiTopology;
        /// <summary>
        /// Floating WPF dialogs for the reference body and the sensor surface. Form_Shown creates
        /// them and Dispose releases them.
        /// </summary>
        WPFHostControl refBodySettings, refISOSettings;
        /// <summary>
        /// Created lazily on the first Render from the current settings and released in
        /// disposeRendering.
        /// </summary>
        ReferenceBodyDrawingData refBody;

        internal View_Beams3D Master;
        internal Beams3DForm owningForm;
        /// <summary>
        /// Null means the module lookup in isUsedByDR3 has not run yet. After the first lookup the
        /// value stays fixed.
        /// </summary>
        internal bool? usedByDR3 = null;
        /// <summary>
        /// Same lazy cache as usedByDR3, filled by isUsedByTMC.
        /// </summary>
        internal bool? usedByTMC = null;
        /// <summary>
        /// The TargetDrawSettings last passed to HandleSettingsChanged. Its events and those of its
        /// sensor drawings feed settings_PropertyChanged until it is replaced or the control is
        /// disposed.
        /// </summary>
        TargetDrawSettings masterTargetDraw = null;
        /// <summary>
        /// Typed backing field for the Settings property. Most methods dereference it directly, so
        /// it must be assigned before rendering, menu clicks or the form's Shown event.
        /// </summary>
        internal Beams3DSettings settings;
        /// <summary>
        /// Smallest and largest width and height the bird view outline may span in
        /// CalculateBirdViewOutline. minDiff also scales the wheel zoom step in SetMaxCamHeight.
        /// </summary>
        const float minDiff = 100;
        const float maxDiff = 1000;

        /// <summary>
        /// Wires the form, global unit and menu events, then builds the menu, the auxiliary
        /// renderers and the worker. The DX3D renderers and the two dialogs are built later, in the
        /// form's Shown handler. Every handler subscribed here is removed again in FormClosing.
        /// </summary>
        public MDXControl(Beams3DForm form)
        {
            InitializeComponent();
            owningForm = form;
            owningForm.FormClosing += FormClosing;
            owningForm.CANMessageReceived += CANMessageReceived;
            SettingsManager.Instance.AppSettings.GlobalUnitSettings.PropertyChanged += GlobalUnitSettings_PropertyChanged;
            InitializeContextMenu();
            // The auxiliary renderers exist before any settings are assigned. Their Update paths
            // return early while tisf is null.
            InitAuxRenderer();
            SetupBackgroundWorker();
            owningForm.Shown += Form_Shown;
        }

        /// <summary>
        /// Builds the DX3D renderers and the two floating dialogs once the form is visible. The
        /// reference body dialog reads settings.ReferenceBodySettings, so Settings must already be
        /// assigned at this point.
        /// </summary>
        private void Form_Shown(object sender, EventArgs e)
        {
            InitializeDX3DRenderer();
            refBodySettings = new WPFHostControl(owningForm, new ReferenceBodyDialog(this, settings.ReferenceBodySettings));
            refBodySettings.Header = Beams3D.Properties.Resources.hdr_RefBodyDialog;
            refBodySettings.Visible = true;
            refISOSettings = new WPFHostControl(owningForm, new SensorSurfaceDialog(this));
            refISOSettings.Header = Beams3D.Properties.Resources.hdr_IsoSettingsDialog;
            refISOSettings.Visible = true;

            // A short-lived thread waits 200 ms and then marshals back to the UI thread to place
            // both dialogs and minimize them. The IsHandleCreated check matters because
            // BeginInvoke throws when the control has no window handle.
            new System.Threading.Thread(() =>
            {
                System.Threading.Thread.Sleep(200);
                if (IsHandleCreated)
                {
                    BeginInvoke(new Action(() =>
                    {
                        // The reference body dialog is anchored at x equal to the control width, y
                        // 30. The sensor surface dialog goes to the top-left corner.
                        refBodySettings.SetLocation(new Point(Width, 30), true);
                        refISOSettings.SetLocation(new Point(0, 0), true);
                        refBodySettings.Minimized = true;
                        refISOSettings.Minimized = true;
                    }));
                }
            }).Start();
        }

        /// <summary>
        /// Removes the three handlers attached in the constructor. update(null, null) then purges
        /// and disposes every registered DX3D object of every owner.
        /// </summary>
        private void FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            owningForm.FormClosing -= FormClosing;
            owningForm.CANMessageReceived -= CANMessageReceived;
            SettingsManager.Instance.AppSettings.GlobalUnitSettings.PropertyChanged -= GlobalUnitSettings_PropertyChanged;
            update(null, null);
        }

        /// <summary>
        /// The setter first detaches from the old settings. A null value only unsubscribes and
        /// leaves the old object in the field. A non-null value must be a Beams3DSettings, because
        /// it is stored through an as-cast and then subscribed to.
        /// </summary>
        public new TMEMConfiguratorSettings Settings
        {
            get { return settings; }
            set
            {
                if (settings != null)
                    settings.PropertyChanged -= settings_PropertyChanged;

                if (value == null)
                    return;

                // Both the base class and this control receive the same object. Camera limits are
                // then derived from its MaxCamHeight before change events are observed.
                base.Settings = settings = value as Beams3DSettings;
                SetMaxCamHeight();
                settings.PropertyChanged += settings_PropertyChanged;
            }
        }

        /// <summary>
        /// Keys are the 1-based TISF sensor keys, and keys of zero or below are ignored. The beam
        /// drawing data is disposed before its entry is dropped, so its resources do not outlive
        /// the list.
        /// </summary>
        private void removeSensor(int sensorKey)
        {
            if (0 < sensorKey)
            {
                settings.UsedSensors.Remove(sensorKey);
                if (beamList.ContainsKey(sensorKey))
                {
                    beamList[sensorKey].Dispose();
                    beamList.Remove(sensorKey);
                }
            }
        }

        /// <summary>
        /// Central dispatcher for changes from the settings, the sensor drawings, the TISF sensors
        /// and the master TargetDrawSettings. The branches are tested in order and at most one
        /// runs. Every event is then re-raised to this control's own PropertyChanged subscribers.
        /// </summary>
        private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is SensorDrawingSettings)
            {
                // Only entries before the changed sensor drawing are examined, since the loop
                // stops on reaching the object itself. The first earlier entry with the same
                // SensorName supplies the 1-based key n + 1, and that TISF sensor gets the new
                // beam type. Example: the changed entry sits at index 2 and index 0 has the same
                // name, so TISF sensor 1 is updated.
                if (EventHelper.IsProperty(e, "SensorBeamType"))
                {
                    SensorDrawingSettings changedSensor = sender as SensorDrawingSettings;
                    for (int n = 0; n < Settings.SensorDrawing.Count; n++)
                    {
                        SensorDrawingSettings sensorDrawing = Settings.SensorDrawing[n];
                        if (ReferenceEquals(sensorDrawing, changedSensor))
                            break;

                        if (changedSensor.SensorName == sensorDrawing.SensorName)
                        {
                            int key = n + 1;
                            if (!tisf.validSensorKey(key))
                                break;
                            tisf.Sensors[key].SensorType = changedSensor.SensorBeamType;
                            break;
                        }
                    }
                }
            }
            else
            {
                // Senders that are not SensorSettings get -1. The removal and add branches ignore
                // that value.
                int sensorKey = (sender as SensorSettings)?.Key ?? -1;
                if (EventHelper.IsProperty(e, "IsRemoving"))
                {
                    // The renderer for the sender's exact type drops its drawing before the
                    // sensor's beam data is removed.
                    GetRenderControl(sender.GetType())?.Invalidate(sender);
                    removeSensor(sensorKey);
                }
                else if (EventHelper.IsProperty(e, "TISFChanging"))
                {
                    // Detaches from the outgoing TISF and clears the used sensors and beams. The
                    // Settings or TISFSettings branch later rebuilds them and re-attaches to the
                    // new TISF.
                    if (Settings?.TISF != null)
                        Settings.TISF.PropertyChanged -= TISF_PropertyChanged;
                    ResetConfiguration();
                }
                else if (e.PropertyName.Equals("UsePersistenceDurationPreset") || e.PropertyName.Equals("DefaultPersistenceDuration") || Settings.TailSettings.Equals(sender))
                {
                    // Also taken when the sender is the shared TailSettings object itself. While
                    // the preset is on, every sensor drawing receives a copy of the shared tail
                    // settings.
                    if (Settings.UsePersistenceDurationPreset)
                    {
                        foreach (var sensorDrawing in Settings.SensorDrawing)
                            Settings.TailSettings.CopyTo(sensorDrawing.TailSettings);
                    }
                }
                else if (EventHelper.IsProperty(e, "Settings", "TISFSettings"))
                {
                    // Full rebuild after the TISF or the settings were replaced. The steps run in
                    // order: reload the CAN spec, sync sensors, rebuild beam and auxiliary
                    // rendering, refresh the used classes, and re-add every TISF sensor through
                    // InitConfiguration. Only then is the TISF handler attached again.
                    owningForm.ForceInterpreterToReloadCANSpec();
                    Beams3DSettings.SynchronizeSensors(this, Settings.TISF, true);
                    SetUpSensorBeamRendering();
                    ResetAuxRendering();
                    Settings.InitUsedClasses();
                    InitConfiguration();
                    if (Settings?.TISF != null)
                        Settings.TISF.PropertyChanged += TISF_PropertyChanged;
                }
                else if (e.PropertyName == "MaxCamHeight")
                {
                    SetMaxCamHeight();
                }
                else if (0 < sensorKey && !settings.UsedSensors.ContainsKey(sensorKey))
                {
                    // Fallback for any other change from a SensorSettings whose key is not yet in
                    // UsedSensors. Such a sensor is added on first sight.
                    AddSensor(sender as SensorSettings);
                }
            }

            PropertyChanged?.Invoke(sender, e);
        }

        private void CANMessageReceived(object sender, IntrpretedMessageEventArgs args)
        {
            if (args?.Message == null)
                return;
        }

        /// <summary>
        /// Every item shares m_Click. The save, copy and reset items also get their base-class
        /// click handlers. cmiTopology is an expander that groups the lane, range line, measurement
        /// line and polygon toggles, and InitializeShowObjectCMI must run before cmiShowObjects is
        /// added to the menu.
        /// </summary>
        private void InitializeContextMenu()
        {
            RoutedEventHandler CMIHandler = new RoutedEventHandler(m_Click);
            MainContextMenu = new ContextMenu();
            MainContextMenu.Opened += MainContextMenu_Opened;
            MainContextMenu.Resources = EMCONSTS.ResourceDictionaryAero;
            cmiMainContextMenuStyle = ContextMenuHelper.InitCheckBoxMenu(TMEMConfigurator.Properties.Resources.cmiMainContextMenuStyle, true, CMIHandler);
            cmiShowGrid = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.cmiShowGrid, true, CMIHandler);
            cmiSensorBeams = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.ContextMenu_SensorBeams, true, CMIHandler);
            cmiShowLanes = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.cmiShowLanes, true, CMIHandler);
            cmiShowPolygons = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.ContextMenu_Polygons, true, CMIHandler);
            cmiShowMeasLines = ContextMenuHelper.InitCheckBoxMenu(TMEMConfigurator.Properties.Resources.cmiShowMeasLines, true, CMIHandler);
            cmiShowRangeLines = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.cmiShowRangeLines, true, CMIHandler);
            InitializeShowObjectCMI(CMIHandler);
            cmiSaveScreenToFile = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.cmiSaveScreenToFile, false, CMIHandler);
            cmiSaveScreenToFile.Click += base.cmiSaveScreenToFile_Click;
            cmiCopyScreenToClipboard = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.cmiCopyScreenToClipboard, false, CMIHandler);
            cmiCopyScreenToClipboard.Click += base.cmiCopyScreenToClipboard_Click;
            cmiResetView = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.cmiResetView, false, CMIHandler);
            cmiResetView.Click += base.cmiResetView_Click;
            cmiTopology = ContextMenuHelper.InitCheckBoxMenu(TMEMConfigurator.Properties.Resources.cmiIntersectionComponents, new List<Control>() { cmiShowLanes, cmiShowRangeLines, cmiShowMeasLines, cmiShowPolygons }, false, CMIHandler);
            MainContextMenu.Items.Add(cmiMainContextMenuStyle);
            MainContextMenu.Items.Add(new Separator());
            MainContextMenu.Items.Add(cmiSensorBeams);
            MainContextMenu.Items.Add(cmiShowObjects);
            MainContextMenu.Items.Add(cmiTopology);
            MainContextMenu.Items.Add(new Separator());
            MainContextMenu.Items.Add(cmiSaveScreenToFile);
            MainContextMenu.Items.Add(cmiCopyScreenToClipboard);
            MainContextMenu.Items.Add(new Separator());
            MainContextMenu.Items.Add(new Separator());
            MainContextMenu.Items.Add(cmiResetView);
        }

        /// <summary>
        /// The right button opens the WPF menu and skips the base handling. Every other button goes
        /// to the base class.
        /// </summary>
        protected override void DriveViewMDXControl_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                MainContextMenu.IsOpen = true;
                return;
            }
            base.DriveViewMDXControl_MouseUp(sender, e);
        }

        #region IDisposable and handle ContextMenuItems in Dispose

        /// <summary>
        /// Detaches m_Click, removes the item from the main menu and nulls the caller's field
        /// through ref. A second call on the same field does nothing because the field is already
        /// null.
        /// </summary>
        private void DisposeMenuItem(ref MenuItem menuItem)
        {
            if (menuItem != null)
            {
                menuItem.Click -= m_Click;

                if (MainContextMenu != null)
                    MainContextMenu.Items.Remove(menuItem);

                menuItem = null;
            }
        }

        /// <summary>
        /// The children of an expander item live in a StackPanel inside the Expander header. Each
        /// child is released through a local copy, so the fields that hold those children are not
        /// nulled here; the callers release those fields separately. Children that are not
        /// MenuItems become null and are skipped.
        /// </summary>
        private void DisposeExpanderCMI(ref MenuItem menuItem)
        {
            if (menuItem == null)
                return;

            if (menuItem.Header is Expander cmiExpander)
                if (cmiExpander.Content is StackPanel cmiSP)
                    foreach (var _item in cmiSP.Children)
                    {
                        var cmi = _item as MenuItem;
                        DisposeMenuItem(ref cmi);
                    }

            DisposeMenuItem(ref menuItem);
        }

        /// <summary>
        /// Releases the menu items in turn. Items that also carry base-class click handlers have
        /// those handlers removed before the item is dropped.
        /// </summary>
        private void ContextMenuDispose()
        {
            if (MainContextMenu != null)
                MainContextMenu.Opened -= MainContextMenu_Opened;

            DisposeMenuItem(ref cmiMainContextMenuStyle);
            DisposeMenuItem(ref cmiShowLanes);
            DisposeExpanderCMI(ref cmiTopology);
            DisposeMenuItem(ref cmiShowMeasLines);
            DisposeMenuItem(ref cmiShowRangeLines);
            DisposeMenuItem(ref cmiShowPolygons);
            DisposeMenuItem(ref cmiResetView);
            if (cmiCopyScreenToClipboard != null)
            {
                cmiCopyScreenToClipboard.Click -= base.cmiCopyScreenToClipboard_Click;
                DisposeMenuItem(ref cmiCopyScreenToClipboard);
            }

            if (cmiSaveScreenToFile != null)
            {
                cmiSaveScreenToFile.Click -= base.cmiSaveScreenToFile_Click;
                if (MainContextMenu != null)
                    MainContextMenu.Items.Remove(cmiSaveScreenToFile);
                cmiSaveScreenToFile = null;
            }
            if (cmiResetView != null)
            {
                cmiResetView.Click -= base.cmiResetView_Click;
                DisposeMenuItem(ref cmiResetView);
            }
            if (cmiShowGrid != null)
                DisposeMenuItem(ref cmiShowGrid);

            DisposeMenuItem(ref cmiSensorBeams);
            DisposeShowObjectCMI();
        }
        #endregion
        #region Initialize and dispose Show Object and Tail CMIs
        /// <summary>
        /// Sets up the four tail sliders that sit inside the tail expander item. Opacity and
        /// persistency are shown as whole percent from 0 to 100, zoom from 0 to 1 with two
        /// decimals, and duration from 0 to 20 with one decimal. The text inputs are disabled, so
        /// values change only through the sliders.
        /// </summary>
        private void InitializeShowTailCMI(RoutedEventHandler CMIHandler)
        {
            TailOpacitySlider.Slider.SmallChange = 1;
            TailOpacitySlider.Slider.LargeChange = 10;
            TailOpacitySlider.Slider.TickFrequency = TailOpacitySlider.Slider.LargeChange;
            TailOpacitySlider.ValueChanged += TailOpacity_ValueChanged;
            TailOpacitySlider.lblPrefix.MinWidth = 65;
            TailOpacitySlider.lblUnit.MinWidth = 0;
            TailOpacitySlider.tbInput.IsEnabled = false;
            TailOpacitySlider.TextConverter = new Generic.TypeConverters.FloatTypeConverter { Format = "{0:0.}" };

            TailPersistencySlider.Slider.SmallChange = 1;
            TailPersistencySlider.Slider.LargeChange = 10;
            TailPersistencySlider.Slider.TickFrequency = TailPersistencySlider.Slider.LargeChange;
            TailPersistencySlider.ValueChanged += TailPersistency_ValueChanged;
            TailPersistencySlider.lblPrefix.MinWidth = 65;
            TailPersistencySlider.lblUnit.MinWidth = 0;
            TailPersistencySlider.tbInput.IsEnabled = false;
            TailPersistencySlider.TextConverter = new Generic.TypeConverters.FloatTypeConverter { Format = "{0:0.}" };


            TailZoomSlider.Slider.SmallChange = 0.1;
            TailZoomSlider.Slider.LargeChange = 0.3;
            TailZoomSlider.Slider.TickFrequency = 0.1;
            TailZoomSlider.ValueChanged += TailZoom_ValueChanged;
            TailZoomSlider.lblPrefix.MinWidth = 65;
            TailZoomSlider.lblUnit.MinWidth = 0;
            TailZoomSlider.tbInput.IsEnabled = false;
            TailZoomSlider.TextConverter = new Generic.TypeConverters.FloatTypeConverter { Format = "{0:0.00}" };

            TailDurationSlider.Slider.SmallChange = 0.1;
            TailDurationSlider.Slider.LargeChange = 1;
            TailDurationSlider.Slider.TickFrequency = TailDurationSlider.Slider.LargeChange;
            TailDurationSlider.ValueChanged += TailDuration_ValueChanged;
            TailDurationSlider.lblPrefix.MinWidth = 65;
            TailDurationSlider.lblUnit.MinWidth = 0;
            TailDurationSlider.tbInput.IsEnabled = false;
            TailDurationSlider.TextConverter = new Generic.TypeConverters.FloatTypeConverter { Format = "{0:0.0}" };

            cmiShowTailDot = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.disp_TailForcePointObjects, true, CMIHandler);
            // The tail item groups the four sliders and the force-point toggle. It therefore has
            // to be created after all of them.
            cmiShowTail = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.ContextMenu_ShowTail, new List<Control> { TailDurationSlider, TailOpacitySlider, TailPersistencySlider, TailZoomSlider, cmiShowTailDot }, true, CMIHandler);
        }

        /// <summary>
        /// The tail items are built first because cmiShowTail is one of the children of
        /// cmiShowObjects.
        /// </summary>
        private void InitializeShowObjectCMI(RoutedEventHandler CMIHandler)
        {
            InitializeShowTailCMI(CMIHandler);
            cmiShowObjectsOCSpecified = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.ContextMenu_ShowObjects_OCSpecified, true, CMIHandler);
            cmiShowObjectsSensorSpecified = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.ContextMenu_ShowObjects_SensorSpecified, true, CMIHandler);
            cmiShowObjectsProjected = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.cmiShowObjectsProjected, true, CMIHandler);
            cmiShowIDAtObjects = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.cmiShowIDAtObjects, true, CMIHandler);
            cmiShowSpeedAtObjects = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.cmiShowSpeedAtObjects, true, CMIHandler);
            cmiShowObjects = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.ContextMenu_ShowObjects, new List<Control> { cmiShowObjectsOCSpecified, cmiShowObjectsSensorSpecified, cmiShowObjectsProjected, cmiShowTail, cmiShowIDAtObjects, cmiShowSpeedAtObjects }, true, CMIHandler);
        }
        /// <summary>
        /// Releases the object items, removes the slider handlers and then releases the tail
        /// expander and its dot toggle.
        /// </summary>
        private void DisposeShowObjectCMI()
        {
            DisposeExpanderCMI(ref cmiShowObjects);
            DisposeMenuItem(ref cmiShowObjectsOCSpecified);
            DisposeMenuItem(ref cmiShowObjectsProjected);
            DisposeMenuItem(ref cmiShowObjectsSensorSpecified);
            DisposeMenuItem(ref cmiShowSpeedAtObjects);
            DisposeMenuItem(ref cmiShowIDAtObjects);

            if (TailOpacitySlider != null)
                TailOpacitySlider.ValueChanged -= TailOpacity_ValueChanged;

            if (TailPersistencySlider != null)
                TailPersistencySlider.ValueChanged -= TailPersistency_ValueChanged;

            if (TailZoomSlider != null)
                TailZoomSlider.ValueChanged -= TailZoom_ValueChanged;

            if (TailDurationSlider != null)
                TailDurationSlider.ValueChanged -= TailDuration_ValueChanged;

            DisposeExpanderCMI(ref cmiShowTail);
            DisposeMenuItem(ref cmiShowTailDot);
        }
        /// <summary>
        /// Field initializers run before the constructor body, so these sliders exist when
        /// InitializeContextMenu configures them. The clamping in the ValueChanged handlers matches
        /// the Min and Max set here.
        /// </summary>
        private SliderWithPrefix TailDurationSlider = new SliderWithPrefix
        {
            MinWidth = 220,
            Min = 0,
            Max = 20,
            Prefix = TargetDraw.Properties.Resources.disp_TailDuration,
            Unit = string.Empty
        },
        TailOpacitySlider = new SliderWithPrefix
        {
            MinWidth = 220,
            Min = 0,
            Max = 100,
            Prefix = TargetDraw.Properties.Resources.disp_TailOpacity,
            Unit = string.Empty
        },
        TailPersistencySlider = new SliderWithPrefix
        {
            MinWidth = 220,
            Min = 0.02,
            Max = 100,
            Prefix = TargetDraw.Properties.Resources.disp_TailPersistency,
            Unit = string.Empty
        },
        TailZoomSlider = new SliderWithPrefix
        {
            MinWidth = 220,
            Min = 0,
            Max = 1,
            Prefix = TargetDraw.Properties.Resources.disp_TailZoom,
            Unit = string.Empty
        };
        #endregion

        #region TISF Related

        /// <summary>
        /// Null whenever Settings or its TISF is null. Every caller checks for that before use.
        /// </summary>
        TMEMConfigurator.TISF.TISFSettings tisf { get { return Settings?.TISF; } }
        #endregion

        #region Item Event Handler

        /// <summary>
        /// Only Reset maps to a menu item. ViewOrientation yields null, so EnableMenuItem ignores
        /// it.
        /// </summary>
        public enum menuItemID { ViewOrientation, Reset };
        private MenuItem getItem(menuItemID item)
        {
            switch (item)
            {
                case menuItemID.Reset:
                    return cmiResetView;
                default:
                    return null;
            }
        }

        public void EnableMenuItem(menuItemID item, bool enable)
        {
            MenuItem cmi = getItem(item);
            if (cmi != null)
                cmi.IsEnabled = enable;
        }

        /// <summary>
        /// Writes the clicked check state back into the settings. Each block compares the sender
        /// with one field by reference. The line-related toggles set resetLineDrawing because
        /// visibility is filtered only when SetupLineDrawing rebuilds the line cache on the next
        /// frame.
        /// </summary>
        private void m_Click(object sender, RoutedEventArgs e)
        {
            if (sender == cmiMainContextMenuStyle)
            {
                settings.ContextMenuStandardStyle = (bool)cmiMainContextMenuStyle.IsChecked;
            }

            if (sender == cmiShowGrid)
            {
                settings.ShowGrid = (bool)cmiShowGrid.IsChecked;
            }
            if (sender == cmiShowLanes)
            {
                settings.ShowLanes = (bool)cmiShowLanes.IsChecked;
                resetLineDrawing = true;
            }
            if (sender == cmiShowRangeLines)
            {
                settings.ShowRangeLines = (bool)cmiShowRangeLines.IsChecked;
                resetLineDrawing = true;
            }
            if (sender == cmiShowPolygons)
            {
                settings.ShowPolygons = (bool)cmiShowPolygons.IsChecked;
                resetLineDrawing = true;
            }
            if (sender == cmiShowMeasLines)
            {
                settings.ShowMeasLines = (bool)cmiShowMeasLines.IsChecked;
                resetLineDrawing = true;
            }
            // The two items act as an exclusive pair. Example: clicking the sensor-specified item
            // so that it reads checked sets class drawing to !true = false and flips that box to
            // false. The two lines below then set the class item to false and the sensor item to
            // true, so exactly one stays checked. Handled stops the click from routing further.
            if (sender == cmiShowObjectsOCSpecified || sender == cmiShowObjectsSensorSpecified)
            {
                if (sender == cmiShowObjectsOCSpecified)
                {
                    settings.ObjectClassDrawingSettings.ObjectClassDrawingEnabled = (bool)cmiShowObjectsOCSpecified.IsChecked;
                    // Picking class-specified drawing also turns off the persistence duration
                    // preset.
                    settings.UsePersistenceDurationPreset = false;
                }
                else
                {
                    settings.ObjectClassDrawingSettings.ObjectClassDrawingEnabled = !(bool)cmiShowObjectsSensorSpecified.IsChecked;
                    cmiShowObjectsSensorSpecified.IsChecked = !(bool)cmiShowObjectsSensorSpecified.IsChecked;
                }
                cmiShowObjectsOCSpecified.IsChecked = settings.ObjectClassDrawingSettings.ObjectClassDrawingEnabled;
                cmiShowObjectsSensorSpecified.IsChecked = !settings.ObjectClassDrawingSettings.ObjectClassDrawingEnabled;
                e.Handled = true;
            }
            if (sender == cmiShowObjectsProjected)
            {
                settings.ProjectObjects = (bool)cmiShowObjectsProjected.IsChecked;
                e.Handled = true;
            }
            if (sender == cmiSensorBeams)
            {
                settings.ShowSensorBeams = (bool)cmiSensorBeams.IsChecked;
            }
            if (sender == cmiShowTail)
            {
                settings.ShowTail = (bool)cmiShowTail.IsChecked;
            }
            if (sender == cmiShowTailDot)
            {
                settings.TailSettings.ForcePointObjects = (bool)cmiShowTailDot.IsChecked;
                // The flag is written straight into TailSettings, so the change is announced
                // explicitly on the settings with the tail settings as sender.
                Settings.NotifyPropertyChanged(Settings.TailSettings, "ForcePointObjects");
            }
            if (sender == cmiShowObjects)
            {
                settings.ShowObjects = (bool)cmiShowObjects.IsChecked;
                // The legend is rebuilt right away because its content depends on whether objects
                // are shown.
                SetupLegendRendering();
            }
            if (sender == cmiShowIDAtObjects)
            {
                // Applies the flag to every sensor drawing. When it is turned on, sensors after
                // the first copy the number font and prefix of SensorDrawing[0]. With an empty
                // list the loop body never runs, so index 0 is never read.
                settings.ShowIDAtObjects = (bool)cmiShowIDAtObjects.IsChecked;
                foreach (var sensorSettings in settings.SensorDrawing)
                {
                    sensorSettings.ObjectIDSettings.ShowNumber = settings.ShowIDAtObjects;
                    if (settings.ShowIDAtObjects && !Object.Equals(sensorSettings, settings.SensorDrawing[0]))
                    {
                        sensorSettings.ObjectIDSettings.NumberFont = settings.SensorDrawing[0].ObjectIDSettings.NumberFont;
                        sensorSettings.ObjectIDSettings.NumberPrefix = settings.SensorDrawing[0].ObjectIDSettings.NumberPrefix;
                    }
                }
            }
            if (sender == cmiShowSpeedAtObjects)
            {
                settings.ShowSpeedAtObjects = (bool)cmiShowSpeedAtObjects.IsChecked;
                settings.UsePersistenceDurationPreset = settings.UsePersistenceDurationPreset;
            }

            // In the non-standard style the menu is reopened after each click so several toggles
            // can be set in a row. The cursor is moved briefly to the menu's top-left screen
            // corner, where a WPF ContextMenu opens by default. It is then restored to where the
            // user left it.
            if (!settings.ContextMenuStandardStyle)
            {
                Point scrMousePos = System.Windows.Forms.Cursor.Position;
                System.Windows.Point menuScreenPos = MainContextMenu.PointToScreen(new System.Windows.Point(0, 0));
                System.Windows.Forms.Cursor.Position = new Point((int)menuScreenPos.X, (int)menuScreenPos.Y);
                MainContextMenu.IsOpen = true;
                System.Windows.Forms.Cursor.Position = scrMousePos;
            }
        }

        /// <summary>
        /// Shows the current settings in the check boxes before the menu opens.
        /// </summary>
        private void MainContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            if (settings == null)
                return;
            UpdateContextMenu();
        }

        /// <summary>
        /// Copies the settings into the check boxes and sliders. Opacity and persistency are stored
        /// as fractions, so they are multiplied by 100 for display. Example: 0.35 becomes 35.
        /// </summary>
        private void UpdateContextMenu()
        {
            cmiMainContextMenuStyle.IsChecked = settings.ContextMenuStandardStyle;
            cmiSensorBeams.IsChecked = settings.ShowSensorBeams;
            cmiShowObjects.IsChecked = settings.ShowObjects;
            cmiShowGrid.IsChecked = settings.ShowGrid;
            cmiShowLanes.IsChecked = settings.ShowLanes;
            cmiShowPolygons.IsChecked = settings.ShowPolygons;
            cmiShowMeasLines.IsChecked = settings.ShowMeasLines;
            cmiShowRangeLines.IsChecked = settings.ShowRangeLines;
            cmiShowObjectsOCSpecified.IsChecked = settings.ObjectClassDrawingSettings.ObjectClassDrawingEnabled;
            cmiShowObjectsSensorSpecified.IsChecked = !settings.ObjectClassDrawingSettings.ObjectClassDrawingEnabled;
            cmiShowObjectsProjected.IsChecked = settings.ProjectObjects;
            TailDurationSlider.Value = settings.TailSettings.Duration;
            TailOpacitySlider.Value = settings.TailSettings.Opacity * 100d;
            TailPersistencySlider.Value = settings.TailSettings.Persistency * 100d;
            TailZoomSlider.Value = settings.TailSettings.TailZoom;
            cmiShowTailDot.IsChecked = settings.TailSettings.ForcePointObjects;
            cmiShowTail.IsChecked = settings.ShowTail;
        }

        /// <summary>
        /// Rounds to a whole percent, clamps it to 0..100 and stores a fraction. Example: 47.6
        /// rounds to 48 and is stored as 0.48. Without a slider sender the value falls back to 80,
        /// giving 0.8.
        /// </summary>
        private void TailOpacity_ValueChanged(object sender, RoutedEventArgs e)
        {
            var value = Math.Round((sender as SliderWithPrefix)?.Value ?? 80d);
            if (0 > value)
                value = 0;
            if (100 < value)
                value = 100;
            Settings.TailSettings.Opacity = Convert.ToSingle(value / 100);
            Settings.NotifyPropertyChanged(Settings.TailSettings, "Opacity");
        }

        /// <summary>
        /// Clamps to 0..1 and then rounds to two decimals. Example: 0.456 becomes 0.46. Without a
        /// slider sender the value falls back to 1.
        /// </summary>
        private void TailZoom_ValueChanged(object sender, RoutedEventArgs e)
        {
            var value = (sender as SliderWithPrefix)?.Value ?? 1;
            if (0 > value)
                value = 0;
            if (1 < value)
                value = 1;
            value = Math.Round(value, 2);
            Settings.TailSettings.TailZoom = Convert.ToSingle(value);
            Settings.NotifyPropertyChanged(Settings.TailSettings, "TailZoom");
        }

        /// <summary>
        /// Same rounding, clamping and scaling as opacity. Example: 2.4 rounds to 2 and is stored
        /// as 0.02.
        /// </summary>
        private void TailPersistency_ValueChanged(object sender, RoutedEventArgs e)
        {
            var value = Math.Round((sender as SliderWithPrefix)?.Value ?? 2d / 100);
            if (0 > value)
                value = 0;
            if (100 < value)
                value = 100;
            Settings.TailSettings.Persistency = Convert.ToSingle(value / 100);
            Settings.NotifyPropertyChanged(Settings.TailSettings, "Persistency");
        }

        /// <summary>
        /// Clamps to 0..20 and stores the value without rounding. Example: 25 becomes 20 and 7.35
        /// stays 7.35.
        /// </summary>
        private void TailDuration_ValueChanged(object sender, RoutedEventArgs e)
        {
            var value = (sender as SliderWithPrefix)?.Value ?? 2;
            if (0 > value)
                value = 0;
            if (20 < value)
                value = 20;
            Settings.TailSettings.Duration = Convert.ToSingle(value);
            Settings.NotifyPropertyChanged(Settings.TailSettings, "Duration");
        }

        #endregion

        #region property reflection helpers
        /// <summary>
        /// Puts SensorSettings objects first, in reverse of their input order, while other items
        /// keep their order. Example: [lane, s1, s2] gives [s2, s1, lane]. Each item also has one
        /// entry removed from handledObjects. An item ends up in ocSpecToEnd, and thus last, only
        /// if handledObjects held it more than once.
        /// </summary>
        private List<object> createObjectHandleSequence(List<object> itemsOnList)
        {
            List<object> result = new List<object>();
            List<object> ocSpecToEnd = new List<object>();
            foreach (object child in itemsOnList)
            {
                if (handledObjects.Contains(child))
                    handledObjects.Remove(child);
                if (!handledObjects.Contains(child))
                {
                    if (child is TMEMConfigurator.TISF.SensorSettings)
                        result.Insert(0, child); //first
                    else
                        result.Add(child);//last
                }
                else
                    ocSpecToEnd.Add(child);
            }
            result.AddRange(ocSpecToEnd);

            return result;
        }
        /// <summary>
        /// Toggles membership: a second registration of the same object removes it again.
        /// </summary>
        private void registerObjectHandled(object o)
        {
            if (handledObjects.Contains(o))
                handledObjects.Remove(o);
            else
                handledObjects.Add(o);
        }
        #endregion

        #region ReferenceBody Calculation

        internal List<Type> objectTypesToSuppressDefaultContext = new List<Type>();

        /// <summary>
        /// Filled by registerObjectHandled and read and trimmed by createObjectHandleSequence.
        /// </summary>
        internal List<object> handledObjects = new List<object>();


        private BackgroundWorker bgw = new BackgroundWorker();
        internal SFProgressBar progressBar = new SFProgressBar();

        /// <summary>
        /// One cache entry per beam type, shared by every sensor of that type. GetRefData and
        /// UpdateRefData lock the dictionary itself while reading or filling it.
        /// </summary>
        internal Dictionary<SensorBeamTypes, SNRIntermediateResults> intermediateResults = new Dictionary<SensorBeamTypes, SNRIntermediateResults>();
        /// <summary>
        /// Keyed by the 1-based TISF sensor key, the same key used in UsedSensors and
        /// ISOSNRSettings.
        /// </summary>
        internal Dictionary<int, SNRBeamDrawingData> beamList = new Dictionary<int, SNRBeamDrawingData>();
        /// <summary>
        /// The command is reused for every send. Its parameters are cleared each time, and the
        /// event args wrapping it are created once on the first send.
        /// </summary>
        private SFCommand dataToSliceBeam2DViewCommand = new SFCommand(SFCommandSwitch.View_Beams3DTable_SetData);
        DataEventArgs dataToSliceBeam2DViewCommandDataEventArgs;



        /// <summary>
        /// The first read asks the module manager for a loaded module implementing the download
        /// view interface. The answer is then cached for the life of the control.
        /// </summary>
        internal bool isUsedByDR3 { get {
                if (!usedByDR3.HasValue)
                    usedByDR3 = ModuleManager.Instance.FindLoadedModule(typeof(App.Module.IViewSMSDownload)) != null;
                return usedByDR3.Value;
            } }
        internal bool isUsedByTMC
        {
            get
            {
                if (!usedByTMC.HasValue)
                    usedByTMC = ModuleManager.Instance.FindLoadedModule(typeof(App.Module.IViewTMEMConfigurator)) != null;
                return usedByTMC.Value;
            }
        }


        /// <summary>
        /// Progress and cancellation are both enabled. bgw_ProgressChanged and
        /// bgw_RunWorkerCompleted run back on the thread that started the worker.
        /// </summary>
        private void SetupBackgroundWorker()
        {
            bgw.WorkerReportsProgress = true;
            bgw.WorkerSupportsCancellation = true;
            bgw.DoWork += new DoWorkEventHandler(bgw_DoWork);
            bgw.ProgressChanged += new ProgressChangedEventHandler(bgw_ProgressChanged);
            bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgw_RunWorkerCompleted);
        }

        /// <summary>
        /// The bar is set to full in both outcomes. Exceptions inside DoWork are caught there, so
        /// they also end here as completed.
        /// </summary>
        private void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            progressBar.Value = 100;

            if (e.Cancelled)
            {
                progressBar.Text = "Cancelled!";
                progressBar.ForeColor = Color.PaleGoldenrod;
            }
            else
            {
                progressBar.ForeColor = Color.YellowGreen;
                progressBar.Text = "Completed!";
            }
            progressBar.Invalidate();
        }

        private void bgw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar.ForeColor = Color.YellowGreen;
            // A progress of -1 is the start signal sent by DoWork and only changes the label.
            // Other values update the bar only when they differ from its current value.
            if (e.ProgressPercentage == -1)
                progressBar.Text = "Calculate Slices";
            else
            {
                if (e.ProgressPercentage % 1 == 0 && e.ProgressPercentage != progressBar.Value)
                    progressBar.Value = e.ProgressPercentage;
            }
        }


        /// <summary>
        /// Samples a cylindrical grid around the reference body, with radii, angles and heights as
        /// the three axes. Each cell keeps the highest beam level over all drawn sensors. Example:
        /// Radius 50, MinRadius 10 and RadiusDelta 5 give 8 + 1 = 9 cylinders; angles 0..90 in
        /// steps of 1 give 91; a height of 4 with ZDelta 0.5 gives 9 levels. The grid then has 9 ×
        /// 91 × 9 cells.
        /// </summary>
        private void bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            TextWriter exportWriter = null;

            try
            {
                ReferenceBodySettings refSettings = settings.ReferenceBodySettings;
                bgw.ReportProgress(-1);

                // The height range is centred on PositionZ. Example: PositionZ 2 and Height 4 give
                // 0..4.
                float zStart = refSettings.PositionZ - refSettings.Height / 2;
                float zEnd = refSettings.PositionZ + refSettings.Height / 2;
                float bodyAngleStart = refSettings.RotationAngle + refSettings.StartAngle;
                float bodyAngleEnd = refSettings.RotationAngle + refSettings.EndAngle;
                float angleDelta = refSettings.CutSettings.AngleDelta;
                float zDelta = refSettings.CutSettings.ZDelta;

                int nCyl = (int)Math.Max(0, ((refSettings.Radius - refSettings.MinRadius) / refSettings.CutSettings.RadiusDelta)) + 1;
                int nAngle = (int)((bodyAngleEnd - bodyAngleStart) / angleDelta) + 1;
                int nZ = (int)((zEnd - zStart) / zDelta) + 1;

                float[,,] allValues2 = new float[nCyl, nAngle, nZ];

                int minIndexBasedOnCentralPoint = 0;
                StringBuilder sbDebug = new StringBuilder();
                // The export path arrives as the worker argument from
                // CalculateRefBodyIntersections. The file is opened only when an export mode is
                // selected.
                if (refSettings.CutSettings.ExportToFileMode != RefBodyCutSettings.ExportToFileModes.No)
                    exportWriter = File.CreateText(e.Argument as string);
                foreach (var sensorID in beamList.Keys)
                {
                    SNRBeamDrawingData beamDrawingData = beamList[sensorID];

                    // Sensors without intermediate results are skipped. Sensor data is fetched
                    // only if at least one surface option of the beam is drawn, so sensors with
                    // nothing drawn add nothing to the grid.
                    if (beamDrawingData.IntermediateResults == null)
                        continue;

                    SensorData sensorData = null;

                    foreach (var surfaceOption in beamDrawingData.surfaceDrawingResults.Keys)
                    {
                        if (surfaceOption.DoDraw)
                        {
                            sensorData = settings.GetSensorData(sensorID);
                            break;
                        }
                    }

                    if (sensorData == null)
                        continue;

                    // Maps world points into the sensor's beam frame: translate by the negated
                    // sensor position, then rotate about Z, Y and X by the yaw, pitch and roll
                    // angles. Pitch enters with positive sign and yaw and roll with negative sign.
                    Matrix invTrafo = Matrix.Translation(-sensorData.Position) * Matrix.RotationZ(-Convert.ToSingle(sensorData.Orientation.Yaw.Rad)) * Matrix.RotationY(Convert.ToSingle(sensorData.Orientation.Pitch.Rad)) * Matrix.RotationX(-Convert.ToSingle(sensorData.Orientation.Roll.Rad));//To beam coordinate system


                    for (int cylinderIndex = 0; cylinderIndex < nCyl; cylinderIndex++)
                    {
                        // Cancellation is checked once per cylinder. Returning here skips the
                        // send, but the finally block still closes the export file.
                        if (bgw.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }
                        // Percent done across the cylinders of the current sensor. Example: index
                        // 4 of 9 gives 400 / 9 = 44.
                        int bgwp = (int)(cylinderIndex * 100 / nCyl);
                        bgw.ReportProgress(bgwp);

                        float cylinderRadius = refSettings.MinRadius + cylinderIndex * refSettings.CutSettings.RadiusDelta;

                        for (int angleIndex = 0; angleIndex < nAngle; angleIndex++)
                        {
                            double angleRad = (bodyAngleStart + angleIndex * angleDelta) * Math.PI / 180;
                            // A point on the cylinder at the given angle, converted from degrees
                            // to radians, is offset by the body position. Its Z is then
                            // overwritten per height step, so the body's own Z is replaced by the
                            // zStart-based levels.
                            Vector3 bodyPoint = new Vector3((float)Math.Cos(angleRad), (float)Math.Sin(angleRad), 0) * cylinderRadius;

                            bodyPoint = bodyPoint + refSettings.Position;

                            for (int zIndex = 0; zIndex < nZ; zIndex++)
                            {
                                bodyPoint.Z = zStart + zIndex * zDelta;

                                //Edit this line to change the calculation for the SNR values of the sensors
                                double actValue = beamDrawingData.IntermediateResults.GetLevel(bodyPoint, invTrafo, ref minIndexBasedOnCentralPoint, 0.2f);

                                // Cells start at 0, so only positive levels are stored. Several
                                // sensors combine by taking the maximum.
                                if (actValue > allValues2[cylinderIndex, angleIndex, zIndex])
                                    allValues2[cylinderIndex, angleIndex, zIndex] = Convert.ToSingle(actValue);
                            }
                        }

                        // Each cylinder is written as a text table: a parameter line, a header
                        // every tenth angle, and one row per height from the top down. In boolean
                        // mode a cell shows X when its value is at least 10; otherwise it shows
                        // the value with two decimals.
                        if (exportWriter != null)
                        {
                            float thresholdMin = 10f;
                            bool booleanMode = refSettings.CutSettings.ExportToFileMode == RefBodyCutSettings.ExportToFileModes.Boolean;
                            sbDebug.AppendLine(String.Format("In / Out of Beam Check. Parameters: zStart:{0} | zEnd:{1} | deltaZ:{2} | angleStart:{3} | angleEnd:{4} | deltaAngle:{5} | range:{6}", zStart, zEnd, zDelta, bodyAngleStart, bodyAngleEnd, angleDelta, cylinderRadius));
                            StringBuilder sbHead = new StringBuilder("Angle°");
                            for (int angleIndex = 0; angleIndex < nAngle; angleIndex = angleIndex + 10)
                                sbHead.Append("|" + String.Format("{0,-9}", bodyAngleStart + angleIndex * angleDelta));
                            sbHead.AppendLine();
                            sbDebug.Append(sbHead);

                            for (int zIndex = nZ - 1; zIndex >= 0; zIndex--)
                            {
                                string zText = String.Format("{0,4}m ", zStart + zIndex * zDelta);
                                sbDebug.Append(zText);

                                for (int angleIndex = 0; angleIndex < nAngle; angleIndex++)
                                {
                                    if (booleanMode)
                                        sbDebug.Append(allValues2[cylinderIndex, angleIndex, zIndex] >= thresholdMin ? 'X' : ' ');
                                    else
                                        sbDebug.Append("|" + String.Format("{0,5:#0.00}", allValues2[cylinderIndex, angleIndex, zIndex]));
                                }

                                sbDebug.AppendLine(" " + zText);
                            }

                            sbDebug.AppendLine(sbHead.ToString());
                            // The text is flushed and cleared after every cylinder, so memory
                            // holds at most one table.
                            exportWriter.Write(sbDebug.ToString());
                            sbDebug.Clear();
                        }
                    }
                }
                // The first two command slots are sent as null. Only the body settings and the
                // value grid carry data.
                SendDataToSliceBeam2Diew(null, null, refSettings, allValues2);
            }
            catch (Exception ex)
            {
                // Exceptions are reported at info level and not rethrown. The worker therefore
                // finishes normally and the progress bar shows completion.
                ErrorManager.Instance.HandleException(ex, SwitchLevel.Info, true);
            }
            finally
            {
                if (exportWriter != null)
                    exportWriter.Close();
            }
        }


        /// <summary>
        /// Starts the reference body sampling. When export is on, the user picks the file first,
        /// and cancelling that dialog aborts the start. While the worker is still busy a new
        /// request is silently ignored.
        /// </summary>
        internal void CalculateRefBodyIntersections()
        {
            ReferenceBodySettings set = settings.ReferenceBodySettings;

            string savePath = string.Empty;
            if (set.CutSettings.ExportToFileMode != RefBodyCutSettings.ExportToFileModes.No)
            {
                System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                savePath = dlg.FileName;
            }

            if (!bgw.IsBusy)
                bgw.RunWorkerAsync(savePath);
        }

        /// <summary>
        /// The receiver reads the four parameters by position, so their order must stay as added
        /// here.
        /// </summary>
        private void SendDataToSliceBeam2Diew(List<List<List<List<bool>>>> allBeamsOred, List<List<List<List<float>>>> allBeamsFloatValues, ReferenceBodySettings bodySettings, float[,,] allValues2)
        {
            dataToSliceBeam2DViewCommand.Parameters.Clear();
            dataToSliceBeam2DViewCommand.Parameters.Add(allBeamsOred);
            dataToSliceBeam2DViewCommand.Parameters.Add(allBeamsFloatValues);
            dataToSliceBeam2DViewCommand.Parameters.Add(bodySettings);
            dataToSliceBeam2DViewCommand.Parameters.Add(allValues2);
            if (dataToSliceBeam2DViewCommandDataEventArgs == null)
                dataToSliceBeam2DViewCommandDataEventArgs = new DataEventArgs(dataToSliceBeam2DViewCommand);
            owningForm.CommandOutput.RaiseNewDataEvent(dataToSliceBeam2DViewCommandDataEventArgs);
        }
        #endregion

        /// <summary>
        /// NONE maps to no data. Otherwise the result for the type is created on first request
        /// under the cache lock. A failed Create is not cached, so the next request tries again.
        /// </summary>
        internal SNRIntermediateResults GetRefData(SensorBeamTypes type)
        {
            if (type == SensorBeamTypes.NONE)
                return null;

            lock (intermediateResults)
            {
                if (!intermediateResults.ContainsKey(type))
                {
                    SNRIntermediateResults res = SNRIntermediateResults.Create(type, settings);
                    if (res == null)
                        return res;
                    intermediateResults[type] = res;
                }
                return intermediateResults[type];
            }
        }

        /// <summary>
        /// An unknown sensor ID maps to NONE and therefore to null.
        /// </summary>
        internal SNRIntermediateResults GetRefData(int sensorID)
        {
            return GetRefData(settings.GetSensorData(sensorID)?.Type ?? SensorBeamTypes.NONE);
        }

        /// <summary>
        /// Refreshes the cached result in place, so every sensor sharing the type sees the update.
        /// A type not yet cached is created instead, and the return value tells whether data is now
        /// available.
        /// </summary>
        internal bool UpdateRefData(SensorBeamTypes type)
        {
            if (type == SensorBeamTypes.NONE)
                return false;

            lock (intermediateResults)
            {
                if (!intermediateResults.ContainsKey(type))
                    return GetRefData(type) != null;
                intermediateResults[type].Update(type, settings);
                return true;
            }
        }

        internal bool UpdateRefData(int sensorID)
        {
            return UpdateRefData(settings.GetSensorData(sensorID)?.Type ?? SensorBeamTypes.NONE);
        }

        /// <summary>
        /// sensorPositions is indexed by the 0-based sensor number. Only the angle changes here, so
        /// the same position is passed as both old and new to RecalculateTargets.
        /// </summary>
        private void _UpdateSensorAlignment(int sensorNr, float alignment)
        {
            if (!isValidSensorPosition(sensorNr))
                return;

            if (sensorPositions[sensorNr].XAlignmentAngle == alignment)
                return;

            var oldAngle = sensorPositions[sensorNr].XOffsetAngleRadWithAlignment;
            sensorPositions[sensorNr].XAlignmentAngle = alignment;
            var newAngle = sensorPositions[sensorNr].XOffsetAngleRadWithAlignment;

            resetSensorBeamRendering = true;
            RecalculateTargets(sensorNr, oldAngle, newAngle, sensorPositions[sensorNr].Position, sensorPositions[sensorNr].Position);
        }

        /// <summary>
        /// Applies the alignment to the sensor itself and then to every sensor in its UMMR group
        /// returned by getListOfUMMRSensors.
        /// </summary>
        internal void UpdateSensorAlignment(int sensorNr, float alignment)
        {
            if (!isValidSensorPosition(sensorNr))
                return;

            _UpdateSensorAlignment(sensorNr, alignment);
            var ummrs = getListOfUMMRSensors(sensorNr);
            if (ummrs != null)
                foreach (var sensor in ummrs)
                    _UpdateSensorAlignment(sensor, alignment);
        }

        /// <summary>
        /// Converts the elevation from degrees to radians. Example: 5° becomes about 0.0873 rad.
        /// Targets are not recalculated here, and the control repaints even when nothing changed.
        /// </summary>
        private void _UpdateSensorHeightAndElevation(int sensorNr, float height, float elevation, bool forceSensorBeamRecalc)
        {
            if (!isValidSensorPosition(sensorNr))
                return;

            float newElevation = (float)(elevation * Math.PI / 180);

            if (forceSensorBeamRecalc)
                ForceRecalculateSensorBeam(sensorNr, true);

            if (newElevation != sensorPositions[sensorNr].ElevationAngleRad || sensorPositions[sensorNr].PositionZ != height)
            {
                sensorPositions[sensorNr].ElevationAngleRad = newElevation;
                sensorPositions[sensorNr].PositionZ = height;
            }
            Invalidate();
        }

        /// <summary>
        /// Same group propagation as UpdateSensorAlignment: the sensor first, then each UMMR member
        /// with identical values.
        /// </summary>
        internal void UpdateSensorHeightAndElevation(int sensorNr, float height, float elevation, bool forceSensorBeamRecalc)
        {
            if (!isValidSensorPosition(sensorNr))
                return;

            _UpdateSensorHeightAndElevation(sensorNr, height, elevation, forceSensorBeamRecalc);
            var ummrs = getListOfUMMRSensors(sensorNr);
            if (ummrs != null)
                foreach (var sensor in ummrs)
                    _UpdateSensorHeightAndElevation(sensor, height, elevation, forceSensorBeamRecalc);
        }

        /// <summary>
        /// Resets SensorBeamRendering
        /// </summary>
        internal void ForceSensorBeamRenderingReset()
        {
            resetSensorBeamRendering = true;
        }

        /// <summary>
        /// Clears the sensor's target map and recomputes every active target from the old to the
        /// new pose under the persistence lock. The targets are re-added to the map only when
        /// optimized drawing or projection is on. Here sensorNr indexes SensorDrawing directly,
        /// unlike the 1-based keys of beamList.
        /// </summary>
        private void RecalculateTargets(int sensorNr, double oldAngle, double newAngle, Vector3 oldPos, Vector3 newPos)
        {
            ResetTargetMap(sensorNr);

            foreach (var target in sensorPositions[sensorNr].TargetsToDraw)
            {
                if (!target.IsActive)
                    continue;

                lock (persistenceListLock)
                {
                    target.Recalc(oldPos, newPos, YawPitchRoll.CreateRad(oldAngle, sensorPositions[sensorNr].ElevationAngleRad, sensorPositions[sensorNr].RollAngleRad), YawPitchRoll.CreateRad(newAngle, sensorPositions[sensorNr].ElevationAngleRad, sensorPositions[sensorNr].RollAngleRad));
                }

                if (settings.SensorDrawing[sensorNr].OptimizedDrawing || settings.ProjectObjects)
                {
                    if (settings.AutomotiveSettings.UseObjectSpeedForDrawingAngle)
                        AddTargetToMap(sensorNr, target.Translation, target.Dimensions, target.Color, target.SpeedVector);
                    else
                        AddTargetToMap(sensorNr, target.Translation, target.Dimensions, target.Color);
                }
            }
        }

        /// <summary>
        /// Raised once for each sensor whose position or angle changed, including each UMMR member.
        /// </summary>
        public event EventHandler SensorPositionChanged;

        /// <summary>
        /// Example of the nudge below: an alignment of 90 becomes 90.001. The nudged value is also
        /// the one compared against the stored angle.
        /// </summary>
        private void _UpdateSensorPosition(int sensorNr, float xPos, float yPos, float alignment)
        {
            if (!isValidSensorPosition(sensorNr))
                return;

            // don't allow equal alignment angle for "off" dirs
            if (alignment == 90 || alignment == 270)
                alignment += 0.001f;

            // make recalculation only if current settings was changed
            if (sensorPositions[sensorNr].XOffsetAngle != alignment ||
                xPos != sensorPositions[sensorNr].Position.X ||
                yPos != sensorPositions[sensorNr].Position.Y)
            {
                var oldAngle = sensorPositions[sensorNr].XOffsetAngleRad;
                sensorPositions[sensorNr].XOffsetAngle = alignment;
                var newAngle = sensorPositions[sensorNr].XOffsetAngleRad;

                resetSensorBeamRendering = true;

                var newPos = new Vector3(xPos, yPos, sensorPositions[sensorNr].Position.Z);

                // Runs before the stored position is overwritten, so the old position is still
                // available to pass in.
                RecalculateTargets(sensorNr, oldAngle, newAngle, sensorPositions[sensorNr].Position, newPos);
                sensorPositions[sensorNr].Position = newPos;
                SensorPositionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal void UpdateSensorPosition(int sensorNr, float xPos, float yPos, float alignment)
        {
            if (!isValidSensorPosition(sensorNr))
                return;

            // update general settings
            _UpdateSensorPosition(sensorNr, xPos, yPos, alignment);

            // get list of sensors that are UMMR sensors and affected by this alignment
            var ummrs = getListOfUMMRSensors(sensorNr);
            if (ummrs != null)
            {
                // update sensors that belong to ummr
                foreach (var sensor in ummrs)
                    _UpdateSensorPosition(sensor, xPos, yPos, alignment);
            }
        }

        /// <summary>
        /// The base load runs first and the WinForms menu is removed afterwards.
        /// </summary>
        protected override void DriveViewMDXControl_Load(object sender, EventArgs e)
        {
            base.DriveViewMDXControl_Load(sender, e);
            ContextMenu = null;
            disposeContextMenuStrip();//no WinForms context menu in Drive View
        }

        /// <summary>
        /// A TISF or configurator settings object only replaces the TISF. A TargetDrawSettings
        /// object becomes the new master: its automotive settings are shared by reference and its
        /// sensor drawings are cloned. Events are attached to the master's own sensor drawings, not
        /// the clones, and the TISF is replaced by an empty one.
        /// </summary>
        internal void HandleSettingsChanged(object changedSettings)
        {
            if (changedSettings is TISFSettings)
            {
                Settings.TISF = changedSettings as TISFSettings;
            }
            else if (changedSettings is TMEMConfiguratorSettings)
            {
                Settings.TISF = (changedSettings as TMEMConfiguratorSettings).TISF;
            }
            else if (changedSettings is TargetDrawSettings)
            {
                detachTargetDrawSettings(masterTargetDraw);
                masterTargetDraw = changedSettings as TargetDrawSettings;
                Settings.AutomotiveSettings = masterTargetDraw.AutomotiveSettings;
                Settings.SensorDrawing.Clear();
                for (int n = 0; n < masterTargetDraw.SensorDrawing.Count; n++)
                    Settings.SensorDrawing.Add(masterTargetDraw.SensorDrawing[n].Clone());
                attachTargetDrawSettings(masterTargetDraw);
                Settings.TISF = new TISFSettings();
            }
        }

        /// <summary>
        /// Detaching is skipped for null, so the first HandleSettingsChanged with no previous
        /// master needs no special case.
        /// </summary>
        private void detachTargetDrawSettings(TargetDrawSettings tds)
        {
            if (tds == null)
                return;

            tds.PropertyChanged -= settings_PropertyChanged;
            foreach (var sensorSettings in tds.SensorDrawing)
                sensorSettings.PropertyChanged -= settings_PropertyChanged;
        }

        private void attachTargetDrawSettings(TargetDrawSettings tds)
        {
            if (tds == null)
                return;

            tds.PropertyChanged += settings_PropertyChanged;
            foreach (var sensorSettings in tds.SensorDrawing)
                sensorSettings.PropertyChanged += settings_PropertyChanged;
        }

        /// <summary>
        /// Builds the TISF sensors from the current sensor positions. Position index n becomes key
        /// n + 1, and indices with no matching sensor drawing are skipped. Sensors with beam type
        /// NONE or usage type 10 and above are removed. Others are updated in place or created, so
        /// an existing TISF is modified before being assigned back.
        /// </summary>
        internal void updateSensorsFromPositions()
        {
            TISFSettings newTISF = Settings.TISF ?? new TISFSettings();

            foreach (var sensorID in sensorPositions.Keys.ToArray())
            {
                if (sensorID >= Settings.SensorDrawing.Count)
                    continue;

                var drawSensor = Settings.SensorDrawing[sensorID];
                int key = sensorID + 1;

                if ( (drawSensor.SensorBeamType == SensorBeamTypes.NONE ) || (drawSensor.UsageType >= 10) )
                {
                    removeSensor(key);
                }
                else
                {
                    var newSensor = newTISF.validSensorKey(key) ? newTISF.Sensors[key] : new SensorSettings { Key = key };
                    var position = sensorPositions[sensorID];
                    // The unit type is the first unit type the brand lists for the beam type, or
                    // -1 cast to UnitType when the list is empty.
                    newSensor.UnitType = (UnitType)(App.Properties.Brand.UnitTypesOfBeam(drawSensor.SensorBeamType).Any() ? (int)App.Properties.Brand.UnitTypesOfBeam(drawSensor.SensorBeamType)[0] : -1);
                    newSensor.HMIName = position.SensorName;
                    newSensor.Angle = Convert.ToSingle(position.XOffsetAngle);
                    newSensor.Position = new Point3D(position.Position.X, position.Position.Y, position.Position.Z);
                    newSensor.FrequencyBand = -1;
                    newSensor.SensorType = drawSensor.SensorBeamType;
                    newTISF.Sensors[key] = newSensor;
                }
            }
            Settings.TISF = newTISF;
        }

        /// <summary>
        /// Only polygon changes reach a renderer from here. Other TISF changes arrive through
        /// settings_PropertyChanged.
        /// </summary>
        private void TISF_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is PolygonSettings)
                polygonRenderer?.Invalidate(sender);
        }

        private void InitConfiguration()
        {
            if (tisf == null)
                return;

            foreach (var sensor in tisf.Sensors.Values)
                AddSensor(sensor);
        }

        /// <summary>
        /// UpdateRefData runs first so the type's cached results exist before SetIntermediate reads
        /// them. Existing ISO SNR settings are kept, so re-adding a sensor preserves the user's
        /// values. Beam data is stored only when Create returns an object.
        /// </summary>
        void AddSensor(SensorSettings s)
        {
            if (s == null)
                return;

            UpdateRefData(s.Key);

            settings.UsedSensors[s.Key] = new Beams3DSettings.SensorData(s);

            if (!settings.ISOSNRSettings.ContainsKey(s.Key))
                settings.ISOSNRSettings[s.Key] = new App.Settings.Module.Beams3D.Settings.SNRSettings();

            SNRBeamDrawingData drawingData = SNRBeamDrawingData.Create(s.Key, this);

            if (drawingData != null)
            {
                beamList[s.Key] = drawingData;
                drawingData.SetIntermediate(s.SensorType, GetRefData(s.Key));
            }
        }

        /// <summary>
        /// Drops the used sensors and disposes every beam. The per-type intermediate result cache
        /// is kept.
        /// </summary>
        private void ResetConfiguration()
        {
            settings.UsedSensors.Clear();
            foreach (var beam in beamList.Values)
                beam?.Dispose();
            beamList.Clear();
        }

        /// <summary>
        /// Keeps each outline span between minDiff and maxDiff, centred on the base outline.
        /// Example: X from 10 to 50 spans 40; the sum is 60, so max becomes (60 + 100) / 2 = 80 and
        /// min (60 - 100) / 2 = -20, a span of 100 around 30. Without an outline from the base
        /// class, a 500 by 500 square around the origin is used.
        /// </summary>
        protected override bool CalculateBirdViewOutline(ref PointF min, ref PointF max, int sensorID)
        {
            try
            {
                bool res = base.CalculateBirdViewOutline(ref min, ref max, sensorID);
                if (res)
                {
                    float xdelta = Math.Abs(max.X - min.X);
                    if (xdelta < minDiff)
                    {
                        min.X = min.X + max.X;
                        max.X = (min.X + minDiff) / 2;
                        min.X = (min.X - minDiff) / 2;
                    }
                    if (xdelta > maxDiff)
                    {
                        min.X = min.X + max.X;
                        max.X = (min.X + maxDiff) / 2;
                        min.X = (min.X - maxDiff) / 2;
                    }
                    float ydelta = Math.Abs(max.Y - min.Y);
                    if (ydelta < minDiff)
                    {
                        min.Y = min.Y + max.Y;
                        max.Y = (min.Y + minDiff) / 2;
                        min.Y = (min.Y - minDiff) / 2;
                    }
                    if (ydelta > maxDiff)
                    {
                        min.Y = min.Y + max.Y;
                        max.Y = (min.Y + maxDiff) / 2;
                        min.Y = (min.Y - maxDiff) / 2;
                    }
                }
                else
                {
                    min = new PointF(-250, -250);
                    max = new PointF(250, 250);
                }
                return true;
            }
            catch { }

            // Only an exception reaches this point. In every other case the method reports
            // success.
            return false;
        }

        /// <summary>
        /// Derives camera limits from MaxCamHeight. Example: 2000 gives a near plane of 10, a bird
        /// view height of 200 and a wheel zoom of 200 / 100 / 120 ≈ 0.0167.
        /// </summary>
        private void SetMaxCamHeight()
        {
            if (settings != null)
            {
                maxCamHeight = settings.MaxCamHeight;
                nearPlane = maxCamHeight / 200;
                birdviewHeight = maxCamHeight / 10;
                wheelZoom = birdviewHeight / minDiff / 120;
            }
        }

        /// <summary>
        /// Only a change of the global length unit redraws the scale.
        /// </summary>
        private void GlobalUnitSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("GlobalLengthUnit"))
                UpdateScaleDrawing();
        }

        #region Notify property changed
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises event for <see cref="INotifyPropertyChanged"/> implementation.
        /// </summary>
        /// <param name="sender">
        /// The object to send which property was changed and to which event handler was attached.
        /// </param>
        /// <param name="info">The property name.</param>
        internal void NotifyPropertyChanged(object sender, string info)
        {
            // The given sender, not this control, is passed on, so listeners see the object that
            // actually changed.
            PropertyChanged?.Invoke(sender, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Raises event for <see cref="INotifyPropertyChanged"/> implementation.
        /// </summary>
        /// <param name="info">The property name.</param>
        protected void NotifyPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
        #endregion
        /// <summary>
        /// Releases the rendering state, the master subscriptions, the worker, the progress bar,
        /// both dialogs and the beams before the designer components. The base class is disposed
        /// last in every case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                disposeRendering();
                detachTargetDrawSettings(masterTargetDraw);
                masterTargetDraw = null;
                bgw?.Dispose();
                bgw = null;
                progressBar?.Dispose();
                progressBar = null;
                refBodySettings?.Dispose();
                refBodySettings = null;
                refISOSettings?.Dispose();
                refISOSettings = null;
                ResetConfiguration();
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private IContainer components;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        #endregion
        #region ISupportD3D

        public Device Device3D { get { return device; } }

        /// <summary>
        /// Falls back to the shared global font when no template is given or no font can be made
        /// from it.
        /// </summary>
        public DXFont GetFont(System.Drawing.Font template)
        {
            if (template != null)
            {
                DXFont result = getFont(template);
                if (result == null)
                    return globalFont;
                else
                    return result;
            }
            else
            {
                return globalFont;
            }
        }

        /// <summary>
        /// Sets linear filtering, clamped addressing, source-alpha blending and no lighting for
        /// textured quads. FinalizeRenderTexture resets the sampler state afterwards, so the two
        /// calls are meant to wrap each textured draw.
        /// </summary>
        public void PrepareRenderTexture()
        {
            device.SetTexture(0, null);

            device.VertexFormat = CustomVertex.PositionTextured.Format;

            device.SetSamplerState(0, SamplerStageStates.MinFilter, (int)TextureFilter.Linear);
            device.SetSamplerState(0, SamplerStageStates.MagFilter, (int)TextureFilter.Linear);
            device.SetSamplerState(0, SamplerStageStates.AddressU, (int)TextureAddress.Clamp);
            device.SetSamplerState(0, SamplerStageStates.AddressV, (int)TextureAddress.Clamp);

            // Enable alpha blending
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.InvSourceAlpha;

            // Set up alpha blending state
            device.TextureState[0].AlphaArgument1 = TextureArgument.TextureColor;

            // Lighting is not required for rendering the geometry
            device.RenderState.Lighting = false;
        }

        /// <summary>
        /// Returns filtering and addressing to their cleared values and unbinds the texture.
        /// Blending and lighting are left as PrepareRenderTexture set them.
        /// </summary>
        public void FinalizeRenderTexture()
        {
            device.SetSamplerState(0, SamplerStageStates.MinFilter, (int)TextureFilter.None);
            device.SetSamplerState(0, SamplerStageStates.MagFilter, (int)TextureFilter.None);
            device.SetSamplerState(0, SamplerStageStates.AddressU, 0);
            device.SetSamplerState(0, SamplerStageStates.AddressV, 0);

            device.SetTexture(0, null);
        }
        #endregion
        #region Handle DX3D on Device/Rendering Level

        private DX3DLineRenderer dx3DLines;
        private DX3DTextRenderer dx3DText;
        private DX3DPolygonRenderer dx3DPolygon;
        private DX3DImageRenderer dx3DImage;
        private DX3DSpriteRenderer dx3DSprite;
        private DX3DTextWithBackgroundRenderer dx3DTextB;
        private DX3DPointRenderer dx3DPoint;

        /// <summary>
        /// Creates one renderer per kind of DX3D object and registers its Render as the engine
        /// for that kind.
        /// </summary>
        private void InitializeDX3DRenderer()
        {
            // Any earlier renderers are released first, so a second call replaces them instead of
            // stacking new ones.
            disposeDX3dRenderer();
            dx3DLines = new DX3DLineRenderer(this, this);
            dx3DText = new DX3DTextRenderer(this, this);
            dx3DPolygon = new DX3DPolygonRenderer(this, this);
            dx3DImage = new DX3DImageRenderer(this, this);
            dx3DSprite = new DX3DSpriteRenderer(this, this);
            dx3DTextB = new DX3DTextWithBackgroundRenderer(this, this);
            dx3DPoint = new DX3DPointRenderer(this, this);
            DX3D_RenderEngine[typeof(DX3DLine)] = dx3DLines.Render;
            DX3D_RenderEngine[typeof(DX3DText)] = dx3DText.Render;
            DX3D_RenderEngine[typeof(DX3DPolygon)] = dx3DPolygon.Render;
            DX3D_RenderEngine[typeof(DX3DImage)] = dx3DImage.Render;
            DX3D_RenderEngine[typeof(DX3DSprite)] = dx3DSprite.Render;
            DX3D_RenderEngine[typeof(DX3DTextWithBackground)] = dx3DTextB.Render;
            DX3D_RenderEngine[typeof(DX3DPoint)] = dx3DPoint.Render;
        }

        private void disposeDX3dRenderer()
        {
            DX3D_RenderEngine?.Clear();
            dx3DLines?.Dispose();
            dx3DLines = null;
            dx3DText?.Dispose();
            dx3DText = null;
            dx3DPolygon?.Dispose();
            dx3DPolygon = null;
            dx3DImage?.Dispose();
            dx3DImage = null;
            dx3DSprite?.Dispose();
            dx3DSprite = null;
            dx3DTextB?.Dispose();
            dx3DTextB = null;
            dx3DPoint?.Dispose();
            dx3DPoint = null;
        }

        /// <summary>
        /// Collects every owner that holds at least one DX3DImage and then clears those owners. The
        /// collection happens before any update call because update changes DX3D_Drawables, and
        /// changing a Dictionary while enumerating it throws.
        /// </summary>
        private void DX3D_OnDeviceReset()
        {
            dx3DPoint?.Dispose();

            List<IDX3DDrawable> owners = new List<IDX3DDrawable>();
            foreach (var key in DX3D_Drawables.Keys)
            {//update owner only if it owns an DX3DImage
                foreach (var item in DX3D_Drawables[key])
                {
                    if (item is DX3DImage)
                    {
                        owners.Add(key);
                        break;//this owner is already registered, check no need to search deeper
                    }
                }
            }
            foreach (var owner in owners)
                update(owner, null);
        }

        /// <summary>
        /// Marks every owner and drawn object that supports refresh as dirty, so it rebuilds at the
        /// new DPI.
        /// </summary>
        protected override void DX3D_OnDpiChanged()
        {
            base.DX3D_OnDpiChanged();
            foreach (var drawable in DX3D_Drawables.Keys)
            {
                var refreshableDrawable = drawable as IDX3DRefreshable;
                if (refreshableDrawable != null)
                    refreshableDrawable.isDirty = true;
                foreach (var item in DX3D_Drawables[drawable])
                {
                    var refreshableItem = item as IDX3DRefreshable;
                    if (refreshableItem != null)
                        refreshableItem.isDirty = true;
                }
            }
        }
        #endregion

        #region IDX3DRenderer

        public Device DX3Ddevice
        {
            get
            {
                return device;
            }
        }

        public SwapChain DX3DswapChain
        {
            get
            {
                return swapChain;
            }
        }

        /// <summary>
        /// Returns the live registered list, not a copy, or null when the owner has nothing
        /// registered.
        /// </summary>
        public List<IDX3DObject> get(IDX3DDrawable owner)
        {
            if (!DX3D_Drawables.ContainsKey(owner))
                return null;
            return DX3D_Drawables[owner];
        }

        public bool hasAny(IDX3DDrawable owner)
        {
            return DX3D_Drawables.ContainsKey(owner);
        }

        /// <summary>
        /// The display list is keyed by exact runtime type, so the object is removed from the set
        /// of its own type. Exceptions from its Dispose are swallowed.
        /// </summary>
        private void purge(IDX3DObject drawObject)
        {
            if (drawObject == null)
                return;
            Type baseType = drawObject.GetType();
            if (DX3D_DisplayList.ContainsKey(baseType))
                DX3D_DisplayList[baseType].Remove(drawObject);
            try
            {
                drawObject.Dispose();
            }
            catch { }
        }

        public void remove(IDX3DDrawable owner, IDX3DObject drawObject)
        {
            purge(drawObject);
            if (DX3D_Drawables.ContainsKey(owner))
                DX3D_Drawables[owner].Remove(drawObject);
        }

        /// <summary>
        /// A null owner with a null list purges every owner; a null owner with a list does nothing.
        /// Otherwise the owner's old objects are purged and disposed. A new list is then registered
        /// and sorted into the per-type display sets, while a null list removes the owner. Owners
        /// are copied first because the recursive calls remove entries.
        /// </summary>
        public void update(IDX3DDrawable owner, List<IDX3DObject> drawObjects)
        {
            List<IDX3DObject> currentObjects;

            //clear complete
            if (owner == null)
            {
                if (drawObjects != null)
                    return;

                List<IDX3DDrawable> owners = new List<IDX3DDrawable>();
                foreach (var key in DX3D_Drawables.Keys)
                    owners.Add(key);

                foreach (var obj in owners)
                    update(obj, null);

                return;
            }

            currentObjects = get(owner);
            if (currentObjects != null)
            {
                foreach (var obj in currentObjects)
                    purge(obj);
            }

            //draw
            if (drawObjects != null)
            {
                DX3D_Drawables[owner] = drawObjects;
                foreach (var drawObj in drawObjects)
                {
                    Type baseType = drawObj.GetType();
                    if (!DX3D_DisplayList.ContainsKey(baseType))
                        DX3D_DisplayList[baseType] = new HashSet<IDX3DObject>();
                    DX3D_DisplayList[baseType].Add(drawObj);
                }
            }
            else//invalidate
                DX3D_Drawables.Remove(owner);
        }
        #endregion

        #region 3D Rendering
        /// <summary>
        /// Images are drawn first and text last, so within each layer text ends up on top of
        /// everything else.
        /// </summary>
        static Type[] RenderingOrder = {typeof(DX3DImage), typeof(DX3DSprite), typeof(DX3DTextWithBackground), typeof(DX3DPolygon),
                                            typeof(DX3DLine), typeof(DX3DPoint), typeof(DX3DText)};

        /// <summary>
        /// Objects grouped by the owner that registered them, used for replacing or clearing one
        /// owner's objects.
        /// </summary>
        internal Dictionary<IDX3DDrawable, List<IDX3DObject>> DX3D_Drawables = new Dictionary<IDX3DDrawable, List<IDX3DObject>>();
        /// <summary>
        /// The same objects grouped by exact runtime type, which is what the renderers consume.
        /// </summary>
        internal Dictionary<Type, HashSet<IDX3DObject>> DX3D_DisplayList = new Dictionary<Type, HashSet<IDX3DObject>>();
        /// <summary>
        /// Render callback per object type, filled by InitializeDX3DRenderer.
        /// </summary>
        internal Dictionary<Type, Action<HashSet<IDX3DObject>, DX3DLayers>> DX3D_RenderEngine = new Dictionary<Type, Action<HashSet<IDX3DObject>, DX3DLayers>>();

        Microsoft.DirectX.Direct3D.Line IControlDX3D.Line3D { get { return Line3D; } }

        void IMDXRenderer.Invalidate()
        {
            Invalidate();
        }

        /// <summary>
        /// Builds ToWorld from the two screen corners and their world positions. For each layer it
        /// then clears only the Z buffer, so depth from one layer never hides the next. Only types
        /// that have both a render engine and a display list are drawn.
        /// </summary>
        internal void RenderDX3D()
        {
            SWPoint upperLeft = new System.Windows.Point(0, 0);
            SWPoint lowerRight = new System.Windows.Point(Width, Height);
            Trafo4Param locationTransformation = new Trafo4Param(upperLeft, ScreenToWorld(upperLeft), lowerRight, ScreenToWorld(lowerRight), true);
            ToWorld = locationTransformation.getDX3DMatrix();

            for (DX3DLayers i = 0; i < DX3DLayers.MaxLayer; i++)
            {
                device.Clear(ClearFlags.ZBuffer, Colors.Transparent, 1.0f, 0);

                foreach (Type baseType in RenderingOrder)
                {
                    if (DX3D_RenderEngine.ContainsKey(baseType) && DX3D_DisplayList.ContainsKey(baseType))
                        DX3D_RenderEngine[baseType]?.Invoke(DX3D_DisplayList[baseType], i);
                }
            }
        }

        /// <summary>
        /// Stays the identity matrix until the first RenderDX3D.
        /// </summary>
        public Matrix ToWorld { get; private set; } = Matrix.Identity;

        #endregion

        /// <summary>
        /// Environment.TickCount of the last paint, int.MinValue before the first one. timer_Tick
        /// compares against it.
        /// </summary>
        int LastPaintAt = int.MinValue;
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            // The repaint timer is created on the first paint and reused afterwards.
            LastPaintAt = Environment.TickCount;
            initRepaintTimer();
            if (!e.ClipRectangle.IsEmpty)
            {
                // Invalidate cannot invalidate a region, only a rectangle,
                // thus, if the clip rectangle is not empty, we repaint the whole rectangle!
                base.OnPaint(new System.Windows.Forms.PaintEventArgs(e.Graphics, new System.Drawing.Rectangle(0, 0, Width, Height)));
            }
            else
                base.OnPaint(e);
        }
        /// <summary>
        /// Order per frame: the auxiliary renderers refresh their labels and lines, then lazy
        /// resources are created, then strings, lines, the base scene, the beams and the reference
        /// body are drawn. Exceptions are swallowed, so a failed frame is dropped without leaving
        /// Render.
        /// </summary>
        protected override void Render()
        {
            updateAuxRendering();

            if (null == Line3D)//do not use property, as we do not want to instatiate a new line, if it is not need
            {
                Line3D = new Line(device);
                Line3D.Antialias = true;
            }

            if (null == globalFont)
                reinitGlobalFont();

            // The reference body is built from settings on the first frame and reused until
            // disposeRendering releases it.
            if (refBody == null)
                refBody = ReferenceBodyDrawingData.Create(settings);
            try
            {
                RenderStrings();
                RenderLines();
                base.Render();

                RenderSensorBeam3D();//sensor beam, beam map
                refBody?.Render(device, GetScaledWorld(true));

            }
            catch { }
        }

        #region AutoRenderer
        /// <summary>
        /// Updated in insertion order on every Render and invalidated together by
        /// ResetAuxRendering.
        /// </summary>
        List<RenderControl> renderControls = new List<RenderControl>();
        /// <summary>
        /// Draws each TISF sensor's HMI name at its position and keeps beams and used sensors in
        /// step when a sensor's geometry or type changes.
        /// </summary>
        internal class SensorRenderer : RenderControlBeams3D
        {
            public SensorRenderer(MDXControl master) : base(master)
            {
            }

            protected override void Dispose(bool disposing)
            {
                if (disposedValue)
                    return;

                base.Dispose(disposing);
            }

            /// <summary>
            /// Only sensors that have no label yet are drawn. The sensor collection is locked while
            /// it is enumerated.
            /// </summary>
            public override void Update()
            {
                base.Update();

                if (tisf == null)
                    return;

                lock (tisf.Sensors)
                {
                    foreach (var sensor in tisf.Sensors.Values)
                    {
                        if (!hasObject(sensor))
                            Update(sensor);
                    }
                }
            }

            /// <summary>
            /// Places an 8-point label in the sensor colour at the sensor's X and Y. The sensor is
            /// then added to StringObjects, so the next Update treats it as already drawn.
            /// </summary>
            public void Update(SensorSettings s)
            {
                List<String2D> strings = new List<String2D>();

                //sensor
                String2D sensorName = new String2D(LineTypes.Sensor, new PointF((float)s.Position.X, (float)s.Position.Y), s.HMIName, Settings.SensorColor, 8f);
                strings.Add(sensorName);

                RenderControl.UpdateStrings(s, strings);

                lock (StringObjects)
                    StringObjects.Add(s);
            }

            /// <summary>
            /// A sensor colour change or a change to the sensor collection redraws every label.
            /// Geometry or type changes resync the sensor and refresh its used-sensor data. The
            /// beam is notified only when that data actually changed, and its intermediate results
            /// are swapped only for a type change. A name change redraws just that label.
            /// </summary>
            protected override void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (tisf == null)
                    return;

                if (e.PropertyName.Equals("SensorColor") || sender is ObservableDictionary<int, SensorSettings>)
                {
                    foreach (var sensor in tisf.Sensors.Values)
                        Invalidate(sensor);
                }
                else if (sender is SensorSettings)
                {
                    SensorSettings s = sender as SensorSettings;

                    if (EventHelper.IsProperty(e, "Position", "Elevation", "Azimuth", "SensorType"))
                    {
                        Beams3DSettings.SynchronizeSensor(Control, tisf, s.Key, true);
                        Control.NotifyPropertyChanged(sender, TISFSettings.PropertySensorAttachedAndSync);

                        if (!Control.settings.UsedSensors.ContainsKey(s.Key))
                            Control.settings.UsedSensors[s.Key] = new Beams3DSettings.SensorData(s);
                        else if (Control.settings.UsedSensors[s.Key].Update(s))
                        {
                            if (Control.beamList.ContainsKey(s.Key))
                            {
                                if (EventHelper.IsProperty(e, "SensorType"))
                                    Control.beamList[s.Key].SetIntermediate(s.SensorType, Control.GetRefData(s.Key));
                                Control.beamList[s.Key].onPropertyChanged(sender, new PropertyChangedEventArgs("Sensor"));
                            }
                        }
                    }
                    else if (e.PropertyName.Equals("HMIName"))
                    {
                        InvalidateSafe(sender);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the sensor, lane, polygon and zone renderers and registers them in this order.
        /// GetRenderControl hands them out by settings type.
        /// </summary>
        private void InitAuxRenderer()
        {
            sensorRenderer = new SensorRenderer(this);
            renderControls.Add(sensorRenderer);
            lanesRenderer = new LanesRenderer(this);
            renderControls.Add(lanesRenderer);
            polygonRenderer = new TMEMConfigurator.PolygonRenderer(this);
            renderControls.Add(polygonRenderer);
            zonesRenderer = new ZonesRenderer(this);
            renderControls.Add(zonesRenderer);
        }

        internal void addRenderer(RenderControl rc)
        {
            renderControls.Add(rc);
        }

        internal void removeRenderer(RenderControl rc)
        {
            renderControls.Remove(rc);
        }
        public void updateAuxRendering()
        {
            foreach (var rc in renderControls)
                rc.Update();
        }

        /// <summary>
        /// Every renderer drops all its drawings, and the repaint makes the next Render rebuild
        /// them.
        /// </summary>
        public void ResetAuxRendering()
        {
            foreach (var rc in renderControls)
                rc.Invalidate(null);

            Invalidate();
        }

        internal SensorRenderer sensorRenderer;
        internal LanesRenderer lanesRenderer;
        internal TMEMConfigurator.PolygonRenderer polygonRenderer;
        internal ZonesRenderer zonesRenderer;
        /// <summary>
        /// Matches the exact settings type, so subclasses of these settings map to no renderer and
        /// give null.
        /// </summary>
        public RenderControl GetRenderControl(Type type)
        {
            if (typeof(TMEMConfigurator.TISF.SensorSettings) == type)
                return sensorRenderer;
            if (typeof(TMEMConfigurator.TISF.LaneSettings) == type)
                return lanesRenderer;
            if (typeof(TMEMConfigurator.TISF.PolygonSettings) == type)
                return polygonRenderer;
            if (typeof(TMEMConfigurator.TISF.ZoneSettings) == type)
                return zonesRenderer;
            return null;
        }

        /// <summary>
        /// Lanes without cars use the bike lane colour and other lanes the lane colour. Any other
        /// item, or an exception while reading the settings, gives the system text colour.
        /// </summary>
        public Colors GetItemColor(object itemSettings)
        {
            try {
                if (itemSettings is TMEMConfigurator.TISF.LaneSettings)
                    return (itemSettings as TMEMConfigurator.TISF.LaneSettings).TrafficType == TMEMConfigurator.TISF.LaneSettings.LaneTrafficType.NoCars ? Settings.BikeLaneColor : Settings.LaneColor;
            } catch { }
            return System.Drawing.SystemColors.ControlText;
        }
        #endregion

        #region Rendering of Strings
        /// <summary>
        /// One label list per owner object. Passing the same owner again replaces its labels.
        /// </summary>
        Dictionary<object, List<String2D>> stringsRaw = new Dictionary<object, List<String2D>>();

        /// <summary>
        /// Updates the strings.
        /// </summary>
        /// <param name="o">The required object.</param>
        /// <param name="stringList">The string list.</param>
        public void UpdateStrings(object o, List<String2D> stringList)
        {
            // A null list removes the owner's labels; any other list replaces them.
            lock (stringsRaw)
            {
                if (stringList == null)
                    stringsRaw.Remove(o);
                else
                    stringsRaw[o] = stringList;
            }
        }

        /// <summary>
        /// Renders the strings.
        /// </summary>
        void RenderStrings()
        {
            // The values are copied with ToList before iteration, and the dictionary stays locked
            // while the labels are drawn. Each label is projected from its world position to
            // screen space and drawn there in 2D, and labels with no usable font are skipped.
            lock (stringsRaw)
            {
                foreach (var line in stringsRaw.Values.ToList())
                {
                    foreach (var str in line)
                    {
                        if (CheckIfStringShouldBeDrawn(str))
                        {
                            DXFont disFont = getFont(str.Font);
                            if (null == disFont)
                                continue;
                            var CameraPosition = new Vector3(str.StartPoint.X, str.StartPoint.Y, 0);
                            Matrix world = Matrix.Identity;
                            world *= Matrix.Translation(CameraPosition);
                            device.Transform.World = world;
                            Vector3 v = new Vector3(0, 0, 0);
                            v.Project(device.Viewport,
                                      Projection,
                                      View,
                                      Matrix.Translation(ScaleTranslation(CameraPosition)));
                            // Projected depth of 1 or more lies on or beyond the far plane, so
                            // such labels are not drawn.
                            if (v.Z < 1.0f)
                                disFont.DrawText(null,
                                                 str.Text,
                                                 new Point((int)v.X, (int)v.Y),
                                                 str.Color);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empty text is never drawn. Otherwise the label follows the visibility flag of its line
        /// type.
        /// </summary>
        private bool CheckIfStringShouldBeDrawn(String2D stringToDraw)
        {
            if (stringToDraw.Text == string.Empty)
                return false;

            return CheckLineType(stringToDraw.LineType);
        }

        /// <summary>
        /// Maps each line type to its visibility flag and yields false while settings are null.
        /// Statistics lines need both of their flags, and unlisted types are always visible.
        /// </summary>
        private bool CheckLineType(LineTypes lineType)
        {
            if (settings == null)
                return false;

            switch (lineType)
            {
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
                case LineTypes.Camera:
                    return settings.ShowCameras;
                case LineTypes.TriggerPointRanges:
                    return settings.ShowTriggerPointRanges;
                case LineTypes.ScaleDrawing:
                    return settings.ShowScaleDrawing;
                case LineTypes.TMIB:
                    return settings.ShowTMIBDrawing;
                default:
                    return true;
            }
        }
        #endregion

        #region Rendering of Lines
        /// <summary>
        /// Raw line lists per owner object. SetupLineDrawing turns them into draw-ready lines
        /// grouped by width.
        /// </summary>
        Dictionary<object, List<Line2D>> linesRaw = new Dictionary<object, List<Line2D>>();
        private Dictionary<float, List<LineToDraw>> linesToDraw = new Dictionary<float, List<LineToDraw>>();
        /// <summary>
        /// Starts as true so the first frame builds the cache. It is set again by every UpdateLines
        /// and line-related menu click.
        /// </summary>
        private bool resetLineDrawing = true;

        /// <summary>
        /// Updates the lines.
        /// </summary>
        /// <param name="o">The required object.</param>
        /// <param name="lineList">The line list.</param>
        public void UpdateLines(object o, List<Line2D> lineList)
        {
            // A null list removes the owner's lines. Either way the cache is marked for rebuild on
            // the next frame.
            lock (linesRaw)
            {
                if (lineList == null)
                    linesRaw.Remove(o);
                else
                    linesRaw[o] = lineList;
            }
            resetLineDrawing = true;
        }

        /// <summary>
        /// Renders the lines.
        /// </summary>
        private void RenderLines()
        {
            // The cache is rebuilt only when marked. Otherwise the previously built lines are
            // drawn again.
            if (resetLineDrawing)
                SetupLineDrawing();

            if (linesToDraw.Count != 0)
                RenderLines(linesToDraw);
        }

        /// <summary>
        /// Renders the given lines.
        /// </summary>
        /// <param name="linesToDraw">The saved lines.</param>
        private void RenderLines(Dictionary<float, List<LineToDraw>> linesToDraw)
        {
            // -- need a world that does not consider z-scale drawing -- //

            Matrix renderViewMatrix = GetScaledWorld(false) * View * Projection;

            // Each width gets its own Begin/End pair because the line width can only be set
            // outside a batch. An exception stops all remaining widths for this frame, and End
            // still runs in finally.
            foreach (float width in linesToDraw.Keys)
            {
                try
                {
                    Line3D.Width = width;
                    Line3D.Begin();

                    foreach (LineToDraw line in linesToDraw[width])
                        CheckAndDrawLines(line.Points, renderViewMatrix, line.ColorWrapper.Color);
                }
                catch
                {
                    break;
                }
                finally
                {
                    Line3D.End();
                }
            }
        }

        /// <summary>
        /// Setups the line drawing.
        /// </summary>
        private void SetupLineDrawing()
        {
            // Rebuilds the draw cache from scratch while holding the raw lines lock. Each owner's
            // list is copied before iteration. Lines hidden by their type flag are dropped here,
            // which is why flag changes must mark the cache for rebuild. Lines with both an arc
            // angle and a radius become arcs.
            linesToDraw.Clear();

            lock (linesRaw)
            {
                foreach (var lines in linesRaw.Values)
                {
                    foreach (var line in new List<Line2D>(lines))
                    {
                        if (!CheckLineType(line.LineType))
                            continue;
                        List<LineToDraw> lineList;
                        if (linesToDraw.ContainsKey(line.Width))
                        {
                            lineList = linesToDraw[line.Width];
                        }
                        else
                        {
                            lineList = new List<LineToDraw>();
                            linesToDraw.Add(line.Width, lineList);
                        }

                        LineToDraw newLine;
                        if (line.ArcAngle != 0 && line.Radius != 0)
                            newLine = CreateArc(line);
                        else
                            newLine = new LineToDraw(line);
                        newLine.SensorID = line.SensorID;
                        lineList.Add(newLine);

                        // End arrows are built from the last segment and start arrows from the
                        // first. A stop line is a short bar across the end point.
                        LineToDraw arrowLeft, arrowRight, stopLine = null;
                        switch (line.ArrowLineType)
                        {
                            case ArrowLineTypes.NoArrows:
                                break;

                            case ArrowLineTypes.EndOnlyArrow:
                                arrowLeft = CreateArrow(newLine, true);
                                lineList.Add(arrowLeft);
                                break;

                            case ArrowLineTypes.StartOnlyArrow:
                                arrowRight = CreateArrow(newLine, false);
                                lineList.Add(arrowRight);
                                break;

                            case ArrowLineTypes.BothEndArrows:
                                LineToDraw arrowLeft2 = CreateArrow(newLine, true);
                                lineList.Add(arrowLeft2);
                                LineToDraw arrowRight2 = CreateArrow(newLine, false);
                                lineList.Add(arrowRight2);
                                break;

                            case ArrowLineTypes.EndOnlyStop:
                                stopLine = CreateLineStop(newLine, true);
                                lineList.Add(stopLine);
                                break;
                        }
                    }
                }
            }

            resetLineDrawing = false;
        }

        /// <summary>
        /// Builds a bar of 2 × 0.3 = 0.6 across the line's end, perpendicular to the last segment.
        /// Example: end (10, 0) and previous point (0, 0) give a slope clamped to 0.000001 and a
        /// perpendicular slope of -1,000,000, so the bar runs from about (10, 0.3) to (10, -0.3). A
        /// line with fewer than two points yields a bar of two zero points.
        /// </summary>
        private LineToDraw CreateLineStop(LineToDraw lineToAddArrow, bool isAtEnd)
        {
            LineToDraw lineToAdd = new LineToDraw();
            lineToAdd.ColorWrapper = lineToAddArrow.ColorWrapper;
            lineToAdd.Points = new Vector3[2];

            var idx = lineToAddArrow.Points.Length - 1;
            float stopline_length = 0.3f;
            {
                if (lineToAddArrow.Points.Length > 1)
                {
                    // get start and end point of the given line and check length
                    Vector3 vec2, vec1;
                    if (isAtEnd)
                    {
                        vec2 = lineToAddArrow.Points[idx];
                        vec1 = lineToAddArrow.Points[idx - 1];
                    }
                    else
                    {
                        vec2 = lineToAddArrow.Points[0];
                        vec1 = lineToAddArrow.Points[1];
                    }

                    // prevent doubles, that are equal and 
                    // may result in division by zero
                    vec2.X += 0.000001f; vec2.Y += 0.000001f;

                    Vector3 vec3 = new Vector3(vec2.X - vec1.X, vec2.Y - vec1.Y, 0);
                    float gain = (vec2.Y - vec1.Y) / (vec2.X - vec1.X);
                    // Slopes closer to zero than 0.000001 are raised to 0.000001, so the
                    // perpendicular slope -1 / gain stays finite.
                    gain = Math.Abs(gain) < 0.000001f ? 0.000001f : gain;
                    float txGain = (-1) / gain;
                    float delay = vec2.Y - txGain * vec2.X;

                    Vector3 vec5 = Vector3.Subtract(new Vector3(vec2.X + 1, txGain * (vec2.X + 1) + delay, 0), vec2);
                    // scale vector to arrow length
                    float scaleValue = stopline_length / vec5.Length();
                    vec5.Scale(scaleValue);

                    lineToAdd.Points[0] = new Vector3(vec2.X + vec5.X, vec2.Y + vec5.Y, 0);
                    lineToAdd.Points[1] = new Vector3(vec2.X - vec5.X, vec2.Y - vec5.Y, 0);
                }
            }

            lineToAdd.IgnoreForBirdViewCalculation = lineToAddArrow.IgnoreForBirdViewCalculation;

            return lineToAdd;
        }

        /// <summary>
        /// Builds a 30° arrowhead of length 1.25 as a three-point polyline: one wing, the tip, the
        /// other wing. Example: end (10, 0) and previous point (0, 0): the base point is moved back
        /// by 1.25 × cos 30° ≈ 1.0825 to (8.9175, 0), and the wings sit 1.25 × sin 30° = 0.625 to
        /// each side. With fewer than two points all three points stay at zero.
        /// </summary>
        private LineToDraw CreateArrow(LineToDraw lineToAddArrow, bool isAtEnd)
        {
            LineToDraw lineToAdd = new LineToDraw();
            lineToAdd.ColorWrapper = lineToAddArrow.ColorWrapper;
            lineToAdd.Points = new Vector3[3];

            var idx = lineToAddArrow.Points.Length - 1;
            float arrowLength = 1.25f;
            float arrowAngle = 30;
            float arrowLatitude = (float)Math.Sin(arrowAngle * Math.PI / 180) * arrowLength;
            {
                if (lineToAddArrow.Points.Length > 1)
                {
                    // get start and end point of the given line and check length
                    Vector3 vec2, vec1;
                    if (isAtEnd)
                    {
                        vec2 = lineToAddArrow.Points[idx];
                        vec1 = lineToAddArrow.Points[idx - 1];
                    }
                    else
                    {
                        vec2 = lineToAddArrow.Points[0];
                        vec1 = lineToAddArrow.Points[1];
                    }

                    // prevent doubles, that are equal and may result in division by zero
                    vec2.X += 0.000001f; vec2.Y += 0.000001f;

                    Vector3 tempVec = new Vector3(vec2.X - vec1.X, vec2.Y - vec1.Y, 0);

                    // calculation of (normal vector + support vector)
                    // see http://de.wikipedia.org/wiki/Parameterform_(Vektoralgebra)#.C3.84quivalente_Formen
                    float gain = (vec2.Y - vec1.Y) / (vec2.X - vec1.X);
                    gain = Math.Abs(gain) < 0.000001f ? 0.000001f : gain;

                    float txGain = (-1) / gain;

                    // shorten the base line to fit arrow in 
                    var lengthScaleValue = (float)(arrowLength * Math.Cos(arrowAngle * Math.PI / 180)) / tempVec.Length();
                    // Moves the arrow base back from the tip along the segment, so the wings meet
                    // the line at the arrow's full length.
                    Vector3 dir = Vector3.Scale(tempVec, lengthScaleValue);
                    Vector3 VecTipShortened = new Vector3(vec2.X - dir.X, vec2.Y - dir.Y, 0);

                    float delay = VecTipShortened.Y - txGain * VecTipShortened.X;

                    Vector3 vec5 = Vector3.Subtract(new Vector3(VecTipShortened.X + 1, txGain * (VecTipShortened.X + 1) + delay, 0), VecTipShortened);

                    // scale vector to arrow length
                    lengthScaleValue = arrowLatitude / vec5.Length();
                    vec5.Scale(lengthScaleValue);

                    lineToAdd.Points[0] = new Vector3(VecTipShortened.X + vec5.X, VecTipShortened.Y + vec5.Y, 0);
                    lineToAdd.Points[1] = new Vector3(vec2.X, vec2.Y, 0);
                    lineToAdd.Points[2] = new Vector3(VecTipShortened.X - vec5.X, VecTipShortened.Y - vec5.Y, 0);
                }
            }

            lineToAdd.IgnoreForBirdViewCalculation = lineToAddArrow.IgnoreForBirdViewCalculation;

            return lineToAdd;
        }

        /// <summary>
        /// Samples an arc around StartPoint with one point per whole degree plus two. The
        /// fractional part of the angle is dropped, so 45.7 gives 47 points. Example: ArcAngle 90
        /// and StartAngleOfArc 0 give 92 points at 0°, 1°, …, 91°. Negative angles step the angle
        /// downward instead. Z stays at zero.
        /// </summary>
        private LineToDraw CreateArc(Line2D line)
        {
            int length = (int)Math.Abs(line.ArcAngle) + 2;
            LineToDraw newLine = new LineToDraw();
            newLine.ColorWrapper = line.ColorWrapper;
            newLine.Points = new Vector3[length];

            for (int i = 0; i < length; i++)
            {

                if (line.ArcAngle < 0)
                {
                    newLine.Points[i].X = (float)(line.StartPoint.X + line.Radius * Math.Cos((-i + line.StartAngleOfArc) * Math.PI / 180));
                    newLine.Points[i].Y = (float)(line.StartPoint.Y + line.Radius * Math.Sin((-i + line.StartAngleOfArc) * Math.PI / 180));
                }
                else
                {
                    newLine.Points[i].X = (float)(line.StartPoint.X + line.Radius * Math.Cos((i + line.StartAngleOfArc) * Math.PI / 180));
                    newLine.Points[i].Y = (float)(line.StartPoint.Y + line.Radius * Math.Sin((i + line.StartAngleOfArc) * Math.PI / 180));
                }
            }

            return newLine;
        }
        #endregion

        #region Timer for Offline Rendering
        private System.Windows.Forms.Timer RepaintTimer;

        /// <summary>
        /// Created only once, on the first paint, and ticks every 200 ms.
        /// </summary>
        private void initRepaintTimer()
        {
            if (RepaintTimer != null)
                return;

            RepaintTimer = new System.Windows.Forms.Timer();
            RepaintTimer.Tick += new EventHandler(timer_Tick);
            RepaintTimer.Interval = 200;
            RepaintTimer.Start();
        }

        private void deInitRepaintTimer()
        {
            if (RepaintTimer == null)
                return;

            RepaintTimer.Stop();
            RepaintTimer.Dispose();
            RepaintTimer = null;
        }

        /// <summary>
        /// Repaints whenever no paint has happened within the last 200 ms, so the scene keeps
        /// refreshing without other triggers.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            if (ThreadUtils.TimeoutOccured(LastPaintAt, 200))
                Invalidate();
            RepaintTimer.Start();
        }
        #endregion
        /// <summary>
        /// Stops the repaint timer, releases the reference body and drops all sensor beams.
        /// </summary>
        private void disposeRendering()
        {
            deInitRepaintTimer();
            refBody?.Dispose();
            refBody = null;
            ResetConfiguration();
        }

        /// <summary>
        /// Draws the beams in the reverse of beamList's enumeration order. Min blending keeps, per
        /// colour channel, the lower of the new and existing values. Slice planes are optional and
        /// unlit; the beam surfaces are lit and carry normals. The finally block restores blending
        /// and clipping state on every path, and false is returned only after an exception.
        /// </summary>
        protected bool RenderSensorBeam3D()
        {
            try
            {
                var keys = beamList.Keys.Reverse().ToArray();
                Matrix scaledWorld = GetScaledWorld(true);
                device.RenderState.AlphaBlendEnable = true;
                device.RenderState.AlphaBlendOperation = BlendOperation.Min;
                device.RenderState.CullMode = Cull.None;

                if (settings.RenderSlicePlanes)
                {
                    device.VertexFormat = CustomVertex.PositionColored.Format;
                    foreach (var key in keys)
                        beamList[key].RenderSlice(device, scaledWorld);
                }

                device.RenderState.Lighting = true;
                device.RenderState.AlphaBlendEnable = true;
                device.RenderState.AlphaBlendOperation = BlendOperation.Min;
                device.VertexFormat = CustomVertex.PositionNormalColored.Format;
                foreach (var key in keys)
                    beamList[key].Render(device, scaledWorld);

                return true;
            }
            catch { }
            finally
            {
                device.RenderState.AlphaBlendEnable = false;
                device.RenderState.CullMode = Cull.None;
                device.RenderState.Clipping = false;
                device.ClipPlanes[0].Enabled = false;
                device.ClipPlanes[1].Enabled = false;
            }



            return false;
        }
    }
}
