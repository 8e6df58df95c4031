/*
 * Builds and tears down the right-click menu of MDXTMEMControl. InitializeContextMenu creates the
 * display, background, beam, object, topology and tool items and hooks each one to the shared
 * m_Click handler. ContextMenuHelper groups some of these items into expander submenus, and the
 * top-level items are added to MainContextMenu in a fixed order. Several items must exist before
 * the submenu that lists them is built, so creation order matters. ContextMenuDispose unhooks
 * handlers, removes items from the menu and nulls the fields, so later calls and EnableMenuItem
 * find null and skip them. The beam and tail sliders get their step sizes, display formats and
 * ValueChanged handlers here too.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SmartFrame.Generic.Interfaces.DX3D;
using SmartFrame.WPF.Controls;
using SmartFrame.App.Manager;
using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using sf = SmartFrame.App.Settings.Module;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    public partial class MDXTMEMControl : DriveViewMDXControl, IMDXRenderer
    {
        ////////////////////////////////////////////////////////////////
        //
        //              C O N T E X T   M E N U
        //
        ////////////////////////////////////////////////////////////////


        private void InitializeContextMenu()
        {
            // MainContextMenu is created first because the Opened hook and all the Items.Add calls
            // below work on this instance.
            MainContextMenu = new ContextMenu();
            MainContextMenu.Opened += MainContextMenu_Opened;
            MainContextMenu.Resources = EMCONSTS.ResourceDictionaryAero;

            // Every item is made through ContextMenuHelper.InitCheckBoxMenu with the same m_Click
            // handler, so one handler serves all of them. The boolean argument is true for the
            // display items and false for the action items further down.
            cmiMainContextMenuStyle = ContextMenuHelper.InitCheckBoxMenu(Properties.Resources.cmiMainContextMenuStyle, true, m_Click);

            //Settings
            cmiShowGrid = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.cmiShowGrid, true, m_Click);
            cmiShowNorthArrow = ContextMenuHelper.InitCheckBoxMenu(Properties.Resources.cmiShowNorthArrow, true, m_Click);
            // cmiShowGrid, created above, must exist before InitializeBackgroundCMI runs, because
            // that method lists it in the background submenu. The north arrow and XY center items
            // likewise must exist before the cmiTopology submenu is built below.
            cmiShowXYCenter = ContextMenuHelper.InitCheckBoxMenu(Properties.Resources.cmiShowXYCenter, true, m_Click);

            //Background
            InitializeBackgroundCMI(m_Click);

            //Sensor environment
            cmiAlarmZone = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.ContextMenu_AlarmZones, true, m_Click);
            // Guidelines, alarm zones, camera ranges and radar barriers are added straight to the
            // top level of the menu below.
            cmiCameraRanges = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.ContextMenu_CameraRanges, true, m_Click);
            cmiGuideLines = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.ContextMenu_Guidelines, true, m_Click);
            cmiRadarBarriers = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.ContextMenu_RadarBarriers, true, m_Click);

            //Beams
            cmiBeamVisibility = new MenuItem[8];
            // The eight beam items are created with empty headers and kept in a fixed array of
            // eight before InitializeBeamCMI runs. That method, and DisposeBeamCMI, loop over
            // indices 0 to 7 of this array, so changing the count means changing each of those
            // loops.
            for (int i = 0; i < 8; i++)
                cmiBeamVisibility[i] = ContextMenuHelper.InitCheckBoxMenu("", true, m_Click);
            InitializeBeamCMI(m_Click);

            //Topology
            cmiShowCrashBarriers = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.cmiShowCrashBarriers, true, m_Click);
            // Crash barriers go on the top level. The lane, range line, polygon, measuring line,
            // statistic rect, relay, camera, trigger point and TMIB items are reachable only
            // through the cmiTopology submenu assembled below.
            cmiShowLanes = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.cmiShowLanes, true, m_Click);
            cmiShowRangeLines = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.cmiShowRangeLines, true, m_Click);
            cmiShowPolygons = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.ContextMenu_Polygons, true, m_Click);
            cmiShowMeasLines = ContextMenuHelper.InitCheckBoxMenu(Properties.Resources.cmiShowMeasLines, true, m_Click);
            // cmiShowStatisticRects uses the list overload but with an empty list, so no children
            // are attached here.
            cmiShowStatisticRects = ContextMenuHelper.InitCheckBoxMenu(Properties.Resources.cmiShowStatisticRects, new List<Control>(), true, m_Click);
            cmiShowRelays = ContextMenuHelper.InitCheckBoxMenu(Properties.Resources.cmiShowRelays, true, m_Click);
            cmiShowCameras = ContextMenuHelper.InitCheckBoxMenu(Properties.Resources.cmiShowCameras, true, m_Click);
            cmiShowTriggerPointRanges = ContextMenuHelper.InitCheckBoxMenu(Properties.Resources.cmiShowTriggerPointRanges, true, m_Click);
            cmiShowTMIBs = ContextMenuHelper.InitCheckBoxMenu(Properties.Resources.infoBox_showTMIBs, true, m_Click);

            //Objects
            InitializeShowObjectCMI(m_Click);

            //Others
            cmiSaveScreenToFile = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.cmiSaveScreenToFile, false, m_Click);
            // The action items get their own Click handler besides m_Click, so a click on them
            // runs both. They are created with false where the display items use true.
            cmiSaveScreenToFile.Click += cmiSaveScreenToFile_Click;
            cmiCopyScreenToClipboard = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.cmiCopyScreenToClipboard, false, m_Click);
            cmiCopyScreenToClipboard.Click += cmiCopyScreenToClipboard_Click;
            cmiResetView = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.cmiResetView, false, m_Click);
            cmiResetView.Click    += cmiResetView_Click;

            //Intersection cmiTopology
            cmiTopology = ContextMenuHelper.InitCheckBoxMenu(Properties.Resources.cmiIntersectionComponents, new List<Control>() { cmiShowNorthArrow, cmiShowXYCenter, new Separator(),
                        cmiShowLanes, cmiShowRangeLines, cmiShowMeasLines, cmiShowStatisticRects, cmiShowCameras, cmiShowTriggerPointRanges, cmiShowRelays, cmiShowPolygons, cmiShowTMIBs}, false, m_Click);

            //TISF
            cmiShowRuler            = ContextMenuHelper.InitCheckBoxMenu(Properties.Resources.cmi_ShowRuler, true, m_Click);
            // The ruler, angle ruler and orientation tool items are placed on the top level by the
            // Items.Add calls below.
            cmiShowOrientationTool  = ContextMenuHelper.InitCheckBoxMenu(Properties.Resources.cmi_ShowOrientationTool, true, m_Click);
            cmiShowAngleRuler       = ContextMenuHelper.InitCheckBoxMenu(Properties.Resources.cmi_ShowAngleRuler, true, m_Click);
            cmiShowPowerMeter       = ContextMenuHelper.InitCheckBoxMenu(Properties.Resources.cmi_ShowPowerMeter, true, m_Click);

            // The order of these Add calls is the order the user sees. Separators split the menu
            // into display items, screenshot actions, rulers, and view orientation/reset.
            MainContextMenu.Items.Add(cmiMainContextMenuStyle);
            MainContextMenu.Items.Add(new Separator());
            // cmiSensorBeams, cmiBackground and cmiShowObjects are assigned inside the
            // Initialize...CMI helpers called above, so these adds must stay after those calls.
            MainContextMenu.Items.Add(cmiSensorBeams);
            MainContextMenu.Items.Add(cmiGuideLines);
            MainContextMenu.Items.Add(cmiAlarmZone);
            MainContextMenu.Items.Add(cmiCameraRanges);
            MainContextMenu.Items.Add(cmiRadarBarriers);

            MainContextMenu.Items.Add(cmiBackground);
            MainContextMenu.Items.Add(cmiShowObjects);
            MainContextMenu.Items.Add(cmiShowCrashBarriers);

            MainContextMenu.Items.Add(cmiTopology);

            MainContextMenu.Items.Add(new Separator());
            MainContextMenu.Items.Add(cmiSaveScreenToFile);
            MainContextMenu.Items.Add(cmiCopyScreenToClipboard);

            MainContextMenu.Items.Add(new Separator());
            MainContextMenu.Items.Add(cmiShowRuler);            
            MainContextMenu.Items.Add(cmiShowAngleRuler);

            MainContextMenu.Items.Add(new Separator());
            MainContextMenu.Items.Add(cmiShowOrientationTool);
            MainContextMenu.Items.Add(cmiResetView);
        }

        /// <summary>
        /// Unhooks m_Click, removes the item from the top level of MainContextMenu and sets the
        /// caller's reference to null. A null reference is skipped, so a second call on the same
        /// field does nothing.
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
        /// When the header is an Expander holding a StackPanel, each MenuItem child goes through
        /// DisposeMenuItem, and then the item itself does. Non-MenuItem children such as sliders or
        /// separators become null through "as" and are skipped. Children pass through a local
        /// variable, so only that local is nulled and the fields that hold them keep their values.
        /// For any other header, this behaves exactly like DisposeMenuItem.
        /// </summary>
        private void DisposeExpanderCMI(ref MenuItem menuItem)
        {
            if (menuItem == null)
                return;
            Expander expand = menuItem.Header as Expander;
            if (expand != null)
            {
                StackPanel stack = expand.Content as StackPanel;
                if (stack != null)
                {
                    foreach (var o in stack.Children)
                    {
                        MenuItem item = o as MenuItem;
                        DisposeMenuItem(ref item);
                    }
                }
            }
            DisposeMenuItem(ref menuItem);
        }

        private void ContextMenuDispose()
        {
            // Opened is unhooked before the items are released, so the menu no longer calls
            // MainContextMenu_Opened after this point.
            if (MainContextMenu != null)
                MainContextMenu.Opened -= MainContextMenu_Opened;            
            DisposeMenuItem(ref cmiMainContextMenuStyle);            

            //Topology CMI
            DisposeMenuItem(ref cmiShowLanes);
            // cmiShowLanes is released before its parent submenu. Each call touches only its own
            // reference and the top-level Items, so this order has no effect on the result.
            DisposeExpanderCMI(ref cmiTopology);
            DisposeMenuItem(ref cmiShowMeasLines);
            DisposeMenuItem(ref cmiShowRangeLines);
            DisposeMenuItem(ref cmiShowPolygons);
            DisposeMenuItem(ref cmiShowStatisticRects);
            DisposeMenuItem(ref cmiShowRelays);
            DisposeMenuItem(ref cmiShowCameras);
            DisposeMenuItem(ref cmiShowTriggerPointRanges);

            DisposeMenuItem(ref cmiResetView);

            DisposeMenuItem(ref cmiGuideLines);
            DisposeMenuItem(ref cmiAlarmZone);
            DisposeMenuItem(ref cmiCameraRanges);
            DisposeMenuItem(ref cmiRadarBarriers);
            DisposeMenuItem(ref cmiShowCrashBarriers);
            
            DisposeMenuItem(ref cmiShowXYCenter);
            DisposeMenuItem(ref cmiShowRuler);
            DisposeMenuItem(ref cmiShowAngleRuler);
            DisposeMenuItem(ref cmiShowPowerMeter);

            DisposeMenuItem(ref cmiShowOrientationTool);
            DisposeMenuItem(ref cmiShowTMIBs);
            DisposeMenuItem(ref cmiShowNorthArrow);

            // For the action items, their own Click handler is removed before DisposeMenuItem
            // removes m_Click and nulls the field.
            if (cmiCopyScreenToClipboard != null)
            {
                cmiCopyScreenToClipboard.Click -= cmiCopyScreenToClipboard_Click;
                DisposeMenuItem(ref cmiCopyScreenToClipboard);
            }
            // cmiSaveScreenToFile has its own handler unhooked, is removed from the top-level menu
            // and has its field nulled inline.
            if (cmiSaveScreenToFile != null)
            {
                cmiSaveScreenToFile.Click -= cmiSaveScreenToFile_Click;
                if (MainContextMenu != null)
                    MainContextMenu.Items.Remove(cmiSaveScreenToFile);
                cmiSaveScreenToFile = null;
            }
            if (cmiResetView != null)
            {
                cmiResetView.Click -= cmiResetView_Click;
                DisposeMenuItem(ref cmiResetView);
            }

            //Background
            DisposeBackgroundCMI();

            //Beam CMI
            DisposeBeamCMI();
  
            //Object CMI
            DisposeShowObjectCMI();
        }

        //Background
        private void InitializeBackgroundCMI(RoutedEventHandler CMIHandler)
        {
            // The map and overlay opacity sliders are SlideControls labelled from resource strings
            // and initialised with a second argument of 80. Their CurrValue part is disabled, and
            // their ValueChanged events go to dedicated handlers rather than m_Click.
            SlideControl map = new SlideControl();
            map.Init(Properties.Resources.str_Map + " " + Properties.Resources.str_Opacity + ":", 80);
            map.CurrValue.IsEnabled = false;
            map.Slider.ValueChanged += MapSlider_ValueChanged;
            // A negative right margin of 55 lets the control extend 55 units past the right edge
            // of its layout slot.
            map.Margin = new System.Windows.Thickness(0, 0, -55, 0);

            SlideControl overlay = new SlideControl();
            overlay.Init(Properties.Resources.str_Overlay + " " + Properties.Resources.str_Opacity + ":", 80);
            overlay.CurrValue.IsEnabled = false;
            overlay.Slider.ValueChanged += OverlaySlider_ValueChanged;
            overlay.Margin = new System.Windows.Thickness(0, 0, -55, 0);

            // Each slide control becomes the header of its own menu item, so the item, with its
            // m_Click hook, wraps the slider.
            cmiMap = ContextMenuHelper.InitCheckBoxMenu(map, true, CMIHandler);            
            cmiOverlay = ContextMenuHelper.InitCheckBoxMenu(overlay, true, CMIHandler);

            // cmiShowGrid joins map and overlay in this submenu, which is why
            // InitializeContextMenu creates it before calling this method.
            cmiBackground = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.ContextMenu_BGImage, new List<Control>()
            {
                cmiMap,
                cmiOverlay,
                cmiShowGrid
            }, true, CMIHandler);
        }
        /// <summary>
        /// The submenu is released first. cmiMap, cmiOverlay and cmiShowGrid are then released by
        /// field, because DisposeExpanderCMI only nulled local copies of them.
        /// </summary>
        private void DisposeBackgroundCMI()
        {
            DisposeExpanderCMI(ref cmiBackground);
            DisposeMenuItem(ref cmiMap);
            DisposeMenuItem(ref cmiOverlay);
            DisposeMenuItem(ref cmiShowGrid);
        }

        //Beams
        private void InitializeBeamCMI(RoutedEventHandler CMIHandler)
        {
            // The legend item heads the sensor beams submenu built below.
            cmiSensorBeamsLegend = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.disp_ShowLegend, true, CMIHandler);

            // Arrow keys and page steps both move beam opacity by 1, with ticks every 20. The
            // format {0:0.} shows the value without decimals, so 37.6 is shown as 38.
            BeamOpacitySlider.Slider.SmallChange = BeamOpacitySlider.Slider.LargeChange = 1;
            BeamOpacitySlider.Slider.TickFrequency = 20;
            BeamOpacitySlider.ValueChanged += BeamOpacity_ValueChanged;
            BeamOpacitySlider.lblUnit.MinWidth = 0;
            // The text input of the beam opacity slider is collapsed, hiding it from the submenu.
            BeamOpacitySlider.tbInput.Visibility = System.Windows.Visibility.Collapsed;
            BeamOpacitySlider.TextConverter = new Generic.TypeConverters.FloatTypeConverter() { Format = "{0:0.}" };

            // BeamDrawingMode selection changes go to their own handler. The control itself is
            // placed in the beam submenu below.
            BeamDrawingMode.SelectionChanged += BeamDrawingMode_SelectionChanged;

            // Submenu order is legend, opacity slider, drawing mode, then beam items 0 to 7 from
            // cmiBeamVisibility.
            List<Control> subMenus = new List<Control>();
            subMenus.Add(cmiSensorBeamsLegend);
            subMenus.Add(BeamOpacitySlider);
            subMenus.Add(BeamDrawingMode);
            for (int i = 0; i < 8; i++)
                subMenus.Add(cmiBeamVisibility[i]);
            cmiSensorBeams = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.ContextMenu_SensorBeams, subMenus, true, CMIHandler);
        }
        /// <summary>
        /// The opacity handler is unhooked before anything is released. The beam items and the
        /// legend are released by field after the submenu, because DisposeExpanderCMI nulls only
        /// local copies of children.
        /// </summary>
        private void DisposeBeamCMI()
        {
            BeamOpacitySlider.ValueChanged -= BeamOpacity_ValueChanged;
            DisposeExpanderCMI(ref cmiSensorBeams);
            for (int i = 0; i < 8; i++)
                DisposeMenuItem(ref cmiBeamVisibility[i]);
            DisposeMenuItem(ref cmiSensorBeamsLegend);
        }

        //Object
        private void InitializeShowTailCMI(RoutedEventHandler CMIHandler)
        {
            // Tail opacity and persistency both step by 1 on arrow keys and 10 on page steps, with
            // ticks every 10 (their LargeChange), and show whole numbers through {0:0.}.
            TailOpacitySlider.Slider.SmallChange = 1;
            TailOpacitySlider.Slider.LargeChange = 10;
            TailOpacitySlider.Slider.TickFrequency = TailOpacitySlider.Slider.LargeChange;
            TailOpacitySlider.ValueChanged += TailOpacity_ValueChanged;
            TailOpacitySlider.lblPrefix.MinWidth = 65;
            TailOpacitySlider.lblUnit.MinWidth = 0;
            // The text input is disabled on each of the four tail sliders.
            TailOpacitySlider.tbInput.IsEnabled = false;
            TailOpacitySlider.TextConverter = new Generic.TypeConverters.FloatTypeConverter() { Format = "{0:0.}" };

            TailPersistencySlider.Slider.SmallChange = 1;
            TailPersistencySlider.Slider.LargeChange = 10;
            TailPersistencySlider.Slider.TickFrequency = TailPersistencySlider.Slider.LargeChange;
            TailPersistencySlider.ValueChanged += TailPersistency_ValueChanged;
            TailPersistencySlider.lblPrefix.MinWidth = 65;
            TailPersistencySlider.lblUnit.MinWidth = 0;
            TailPersistencySlider.tbInput.IsEnabled = false;
            TailPersistencySlider.TextConverter = new Generic.TypeConverters.FloatTypeConverter() { Format = "{0:0.}" };

            // Tail zoom steps by 0.1, pages by 0.3 and ticks every 0.1. It shows two decimals, so
            // 1.234 is shown as 1.23.
            TailZoomSlider.Slider.SmallChange = 0.1;
            TailZoomSlider.Slider.LargeChange = 0.3;
            TailZoomSlider.Slider.TickFrequency = TailZoomSlider.Slider.SmallChange;
            TailZoomSlider.ValueChanged += TailZoom_ValueChanged;
            TailZoomSlider.lblPrefix.MinWidth = 65;
            TailZoomSlider.lblUnit.MinWidth = 0;
            TailZoomSlider.tbInput.IsEnabled = false;
            TailZoomSlider.TextConverter = new Generic.TypeConverters.FloatTypeConverter() { Format = "{0:0.00}" };

            // Tail duration steps by 0.1, pages by 1.0 and ticks every 1.0, and shows one decimal,
            // so 2.46 is shown as 2.5.
            TailDurationSlider.Slider.SmallChange = 0.1;
            TailDurationSlider.Slider.LargeChange = 1.0;
            TailDurationSlider.Slider.TickFrequency = TailDurationSlider.Slider.LargeChange;
            TailDurationSlider.ValueChanged += TailDuration_ValueChanged;
            TailDurationSlider.lblPrefix.MinWidth = 65;
            TailDurationSlider.lblUnit.MinWidth = 0;
            TailDurationSlider.tbInput.IsEnabled = false;
            TailDurationSlider.TextConverter = new Generic.TypeConverters.FloatTypeConverter() { Format = "{0:0.0}" };

            cmiShowTailDot = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.disp_TailForcePointObjects, true, CMIHandler);

            // The four sliders and the dot item are children of cmiShowTail, which
            // InitializeShowObjectCMI then nests inside cmiShowObjects, giving two levels of
            // expander.
            cmiShowTail = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.ContextMenu_ShowTail,new List<Control>(){TailDurationSlider, 
                TailOpacitySlider, TailPersistencySlider, TailZoomSlider, cmiShowTailDot}, true, CMIHandler);            
        }

        private void InitializeShowObjectCMI(RoutedEventHandler CMIHandler)
        {
            // The tail submenu must be built first, because cmiShowTail is listed in the object
            // submenu below.
            InitializeShowTailCMI(CMIHandler);

            cmiShowIDAtObjects = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.cmiShowIDAtObjects, true, CMIHandler);
            cmiShowSpeedAtObjects = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.cmiShowSpeedAtObjects, true, CMIHandler);
            cmiShowObjectsOCSpecified = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.ContextMenu_ShowObjects_OCSpecified, true, CMIHandler);
            cmiShowObjectsSensorSpecified = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.ContextMenu_ShowObjects_SensorSpecified, true, CMIHandler);
            cmiShowObjectsProjected = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.cmiShowObjectsProjected, true, CMIHandler);
            // The projected-objects item is collapsed when the run-time user level is Sales and
            // visible for every other level. It stays in the submenu either way.
            cmiShowObjectsProjected.Visibility = SettingsManager.Instance.AppSettings.ModuleManagerSettings.UserLevelRunTime != sf.App.SFUserLevel.Sales
                ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            cmiShowObjects = ContextMenuHelper.InitCheckBoxMenu(TargetDraw.Properties.Resources.ContextMenu_ShowObjects, new List<Control>()
            {
                cmiShowObjectsOCSpecified,
                cmiShowObjectsSensorSpecified,
                cmiShowObjectsProjected,
                cmiShowTail,
                cmiShowIDAtObjects,
                cmiShowSpeedAtObjects
            }, true, CMIHandler);            
        }

        /// <summary>
        /// cmiShowSpeedAtObjects has a plain header, so DisposeExpanderCMI treats it like
        /// DisposeMenuItem. The object children are released by field after cmiShowObjects, because
        /// the expander pass nulls only local copies.
        /// </summary>
        private void DisposeShowObjectCMI()
        {
            DisposeExpanderCMI(ref cmiShowSpeedAtObjects);
            DisposeExpanderCMI(ref cmiShowObjects);
            DisposeMenuItem(ref cmiShowIDAtObjects);
            DisposeMenuItem(ref cmiShowObjectsOCSpecified);
            DisposeMenuItem(ref cmiShowObjectsProjected);
            DisposeMenuItem(ref cmiShowObjectsSensorSpecified);

            // The tail slider handlers are unhooked before cmiShowTail and its dot item are
            // released.
            TailOpacitySlider.ValueChanged -= TailOpacity_ValueChanged;
            TailPersistencySlider.ValueChanged -= TailPersistency_ValueChanged;

            TailZoomSlider.ValueChanged -= TailZoom_ValueChanged;
            TailDurationSlider.ValueChanged -= TailDuration_ValueChanged;

            DisposeExpanderCMI(ref cmiShowTail);
            DisposeMenuItem(ref cmiShowTailDot);
        }
        #region

        /// <summary>
        /// Returns null when Settings is null, so callers must handle a null TISFSettings.
        /// </summary>
        private TISFSettings tisf
        {
            get { return this.Settings?.TISF; }
        }

        /// <summary>
        /// Only ViewOrientation and Reset map to menu items. Any other ID gives null, and so does a
        /// mapped ID once ContextMenuDispose has nulled its field.
        /// </summary>
        private MenuItem getItem(menuItemID item)
        {
            switch (item)
            {
                case menuItemID.ViewOrientation:
                    return cmiShowOrientationTool;
                case menuItemID.Reset:
                    return cmiResetView;
                default:
                    return null;
            }
        }
        /// <summary>
        /// A null result from getItem is skipped, so enabling an unmapped or already released item
        /// does nothing instead of throwing.
        /// </summary>
        public void EnableMenuItem(menuItemID item, bool enable)
        {
            MenuItem mnu = getItem(item);
            if (mnu != null)
                mnu.IsEnabled = enable;
        }
        #endregion
    }
}
