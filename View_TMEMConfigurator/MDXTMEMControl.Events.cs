/*
 * Handles the view's input events and keeps its context menu in step with the drawing settings.
 * Menu clicks all go through m_Click, which matches the sender against each entry and writes the
 * new state into `settings`, the tool proxies or the `tisf` location. UpdateContextMenu and
 * MainContextMenu_Opened copy state the other way, from settings into the check boxes and sliders.
 * Hover and right-click data from the hover proxy is ordered by createObjectHandleSequence, which
 * uses `handledObjects`, then acted on to toggle popups or statistics rects. Drag-over and drop
 * show a tooltip for wizard data read out of the drag object, and double clicks go to the HMI
 * controls before the base handler.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using SmartFrame.Generic;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.View.TMConfigurator.Controls.StatisticsDisplay;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
  public partial class MDXTMEMControl
  {
    /// <summary>
    /// The view of the configurator form: creates the tool proxies, the renderers and the
    /// context menu; the overlay boxes follow when the form is shown.
    /// </summary>
    public MDXTMEMControl(TMEMConfiguratorForm owningForm)
    {
      // The four tool proxies are assigned before the context menu is built, so the menu handlers
      // that read DistanceRuler, AngleRuler, WorldOrientationTool and PowerMeter find them set.
      this.owningForm = owningForm;
      MouseHoverProxy = new HoverSelectProxy(this);
      InfoGraphics = new InfoGraphicsProxy(this);
      DistanceRuler = new RulerProxy(this);
      AngleRuler = new AngleRulerProxy(this);
      PowerMeter = new PowerMeterProxy(this);
      WorldOrientationTool = new WorldOrientationProxy(this);
      InitAuxRenderer();
      InitializeContextMenu();
      // Form_Shown runs when the owning form is first displayed, after this constructor has
      // finished.
      owningForm.Shown += Form_Shown;
    }

    /// <summary>
    /// Shows the current settings in the check boxes m_Click writes them from.
    /// </summary>
    private void MainContextMenu_Opened(object sender, RoutedEventArgs e)
    {
      // With no settings yet, the menu opens with whatever check states it already had.
      if (this.settings == null)
        return;
      // `td` is the same object as `this.settings`, so entries read through either name reflect
      // the same values.
      TargetDrawSettings td = this.settings;
      this.cmiAlarmZone.IsChecked = td.ShowAlarmZones;
      this.cmiMainContextMenuStyle.IsChecked = this.settings.ContextMenuStandardStyle;
      this.cmiCameraRanges.IsChecked = td.ShowCameraRanges;
      this.cmiGuideLines.IsChecked = td.ShowGuideLines;
      this.cmiRadarBarriers.IsChecked = td.ShowRadarBarriers;
      this.cmiSensorBeamsLegend.IsChecked = td.ShowSensorBeamsLegend;
      this.cmiShowCrashBarriers.IsChecked = td.ShowCrashBarriers;
      this.cmiShowGrid.IsChecked = td.ShowGrid;
      this.cmiShowNorthArrow.IsChecked = this.settings.ShowNorthArrow;
      this.cmiShowXYCenter.IsChecked = this.settings.ShowCenter;
      this.cmiShowTriggerPointRanges.IsChecked = this.settings.ShowTriggerPointRanges;
      this.cmiShowLanes.IsChecked = td.ShowLanes;
      this.cmiShowRangeLines.IsChecked = td.ShowRangeLines;
      this.cmiShowPolygons.IsChecked = td.ShowPolygons;
      // The tool entries show each proxy's Active state here, whereas UpdateContextMenu uses the
      // proxies' Visible state.
      this.cmiShowRuler.IsChecked = DistanceRuler.Active;
      this.cmiShowAngleRuler.IsChecked = AngleRuler.Active;
      this.cmiShowOrientationTool.IsChecked = WorldOrientationTool.Active;
      this.cmiShowPowerMeter.IsChecked = PowerMeter.Active;
      this.cmiShowMeasLines.IsChecked = this.settings.ShowMeasLines;
      this.cmiShowRelays.IsChecked = this.settings.ShowRelays;
      this.cmiShowCameras.IsChecked = this.settings.ShowCameras;
      this.cmiMap.IsChecked = this.settings.ShowMap;
    }

    /// <summary>
    /// Shared Click handler for every menu entry, including the statistics entries created in
    /// UpdateStatRectMenu. Each block compares `sender` with one entry and copies that entry's
    /// check state into the setting or proxy it controls. The cursor block at the end runs after
    /// every click, whatever entry was matched.
    /// </summary>
    private void m_Click(object sender, RoutedEventArgs e)
    {
      // zone context menu entry
      if (sender == this.cmiAlarmZone)
        (this.settings as TargetDrawSettings).ShowAlarmZones = this.cmiAlarmZone.IsChecked;

      // main context menu toggle style entry
      if (sender == this.cmiMainContextMenuStyle)
        this.settings.ContextMenuStandardStyle = this.cmiMainContextMenuStyle.IsChecked;

      // camera observation ranges context menu entry
      if (sender == this.cmiCameraRanges)
        (this.settings as TargetDrawSettings).ShowCameraRanges = this.cmiCameraRanges.IsChecked;

      // mea line guide lines context menu entry
      if (sender == this.cmiGuideLines)
        (this.settings as TargetDrawSettings).ShowGuideLines = this.cmiGuideLines.IsChecked;

      // radar barriers context menu entry
      if (sender == this.cmiRadarBarriers)
        (this.settings as TargetDrawSettings).ShowRadarBarriers = this.cmiRadarBarriers.IsChecked;

      // sensor beam legend context menu entry
      if (sender == this.cmiSensorBeamsLegend)
        (this.settings as TargetDrawSettings).ShowSensorBeamsLegend = this.cmiSensorBeamsLegend.IsChecked;

      // crash barriers context menu entry
      if (sender == this.cmiShowCrashBarriers)
        (this.settings as TargetDrawSettings).ShowCrashBarriers = this.cmiShowCrashBarriers.IsChecked;

      // grid context menu entry
      if (sender == this.cmiShowGrid)
        (this.settings as TargetDrawSettings).ShowGrid = this.cmiShowGrid.IsChecked;

      // north arrow context menu entry
      if (sender == this.cmiShowNorthArrow)
        this.settings.ShowNorthArrow = this.cmiShowNorthArrow.IsChecked;

      // x y 0 center context menu entry
      if (sender == this.cmiShowXYCenter)
        this.settings.ShowCenter = this.cmiShowXYCenter.IsChecked;

      // trigger point ranges context menu entry
      if (sender == this.cmiShowTriggerPointRanges)
      {
        this.settings.ShowTriggerPointRanges = this.cmiShowTriggerPointRanges.IsChecked;
        // Only the line-based layers set resetLineDrawing: trigger ranges, lanes, range lines,
        // polygons, meas lines, relays, cameras and TMIBs. The other toggles leave the flag as it
        // was.
        this.resetLineDrawing = true;
      }

      // show lanes context menu entry
      if (sender == this.cmiShowLanes)
      {
        (this.settings as TargetDrawSettings).ShowLanes = this.cmiShowLanes.IsChecked;
        this.resetLineDrawing = true;
      }

      // show range lines context menu entry
      if (sender == this.cmiShowRangeLines)
      {
        (this.settings as TargetDrawSettings).ShowRangeLines = this.cmiShowRangeLines.IsChecked;
        this.resetLineDrawing = true;
      }

      // show polygons context menu entry
      if (sender == this.cmiShowPolygons)
      {
        (this.settings as TargetDrawSettings).ShowPolygons = this.cmiShowPolygons.IsChecked;
        this.resetLineDrawing = true;
      }

      // distance ruler context menu entry
      if (sender == this.cmiShowRuler)
        DistanceRuler.Reset(this.cmiShowRuler.IsChecked);

      // angle ruler context menu entry
      if (sender == this.cmiShowAngleRuler)
        AngleRuler.Reset(this.cmiShowAngleRuler.IsChecked);

      // orientation tool context menu entry
      if (sender == this.cmiShowOrientationTool)
        WorldOrientationTool.Reset(this.cmiShowOrientationTool.IsChecked);

      // power meter context menu entry
      if (sender == this.cmiShowPowerMeter)
        PowerMeter.Reset(this.cmiShowPowerMeter.IsChecked);

      // meas lines context menu entry
      if (sender == this.cmiShowMeasLines)
      {
        this.settings.ShowMeasLines = this.cmiShowMeasLines.IsChecked;
        this.resetLineDrawing = true;
      }

      // relays context menu entry
      if (sender == this.cmiShowRelays)
      {
        this.settings.ShowRelays = this.cmiShowRelays.IsChecked;
        this.resetLineDrawing = true;
      }

      // cameras context menu entry
      if (sender == this.cmiShowCameras)
      {
        this.settings.ShowCameras = this.cmiShowCameras.IsChecked;
        this.resetLineDrawing = true;
      }

      // map context menu entry
      if (sender == this.cmiMap)
      {
        this.settings.ShowMap = this.cmiMap.IsChecked;
        // Marking the routed Click handled stops it bubbling further up the WPF element tree.
        e.Handled = true;
      }

      // overlay context menu entry
      if (sender == this.cmiOverlay)
      {
        (this.settings as TargetDrawSettings).BackGroundImageSettings.ShowImage = this.cmiOverlay.IsChecked;
        e.Handled = true;
      }

      // show objects context menu OC specific entry --> changes with
      // cmiShowObjectsSensorSpecified
      if (sender == cmiShowObjectsOCSpecified
        || sender == cmiShowObjectsSensorSpecified)
      {
        if (sender == cmiShowObjectsOCSpecified)
        {
          (settings as TargetDrawSettings).ObjectClassDrawingSettings.ObjectClassDrawingEnabled = cmiShowObjectsOCSpecified.IsChecked;
          // Only the OC branch clears UsePersistenceDurationPreset; the sensor branch leaves it
          // unchanged.
          settings.UsePersistenceDurationPreset = false;
        }
        else
        {
          (settings as TargetDrawSettings).ObjectClassDrawingSettings.ObjectClassDrawingEnabled = !cmiShowObjectsSensorSpecified.IsChecked;
          cmiShowObjectsSensorSpecified.IsChecked = !cmiShowObjectsSensorSpecified.IsChecked;
        }
        cmiShowObjectsOCSpecified.IsChecked = (settings as TargetDrawSettings).ObjectClassDrawingSettings.ObjectClassDrawingEnabled;
        cmiShowObjectsSensorSpecified.IsChecked = !(settings as TargetDrawSettings).ObjectClassDrawingSettings.ObjectClassDrawingEnabled;
        e.Handled = true;
      }


      // show objects context menu entry
      if (sender == this.cmiShowObjectsProjected)
      {
        (this.settings as TargetDrawSettings).ProjectObjects = this.cmiShowObjectsProjected.IsChecked;
        e.Handled = true;
      }

      // background context menu entry
      if (sender == this.cmiBackground)
        (this.settings as TargetDrawSettings).BackGroundImageSettings.ShowImage
          = this.settings.ShowMap = this.cmiBackground.IsChecked;

      // sensor beam context menu entry
      if (sender == this.cmiSensorBeams)
        (this.settings as TargetDrawSettings).ShowSensorBeams = this.cmiSensorBeams.IsChecked;

      // show objects context menu entry
      if (sender == this.cmiShowObjects)
      {
        (this.settings as TargetDrawSettings).ShowObjects = this.cmiShowObjects.IsChecked;
        // The legend setup is run again after ShowObjects changes, so the legend is built with the
        // new value.
        SetupLegendRendering();
      }

      // show object tails context menu entry
      if (sender == this.cmiShowTail)
        (this.settings as TargetDrawSettings).ShowTail = this.cmiShowTail.IsChecked;

      // object tail dots context menu entry
      if (sender == this.cmiShowTailDot)
        this.settings.TailSettings.ForcePointObjects = this.cmiShowTailDot.IsChecked;

      // show object IDs context menu entry
      if (sender == this.cmiShowIDAtObjects)
      {
        (this.settings as TargetDrawSettings).ShowIDAtObjects = cmiShowIDAtObjects.IsChecked;
        // The global ID flag is copied to every sensor's drawing settings. When IDs are switched
        // on, each sensor after the first also takes the first sensor's font and prefix, so all
        // IDs match it. Switching IDs off leaves fonts and prefixes untouched. With no sensors,
        // the loop does nothing and SensorDrawing[0] is never read.
        foreach (SensorDrawingSettings ds in (this.settings as TargetDrawSettings).SensorDrawing)
        {
          ds.ObjectIDSettings.ShowNumber = (this.settings as TargetDrawSettings).ShowIDAtObjects;
          if ((this.settings as TargetDrawSettings).ShowIDAtObjects && !Object.Equals(ds, (this.settings as TargetDrawSettings).SensorDrawing[0]))
          {
            ds.ObjectIDSettings.NumberFont = (this.settings as TargetDrawSettings).SensorDrawing[0].ObjectIDSettings.NumberFont;
            ds.ObjectIDSettings.NumberPrefix = (this.settings as TargetDrawSettings).SensorDrawing[0].ObjectIDSettings.NumberPrefix;
          }
        }
      }

      // show object speed context menu entry
      if (sender == this.cmiShowSpeedAtObjects)
      {
        (this.settings as TargetDrawSettings).ShowSpeedAtObjects = this.cmiShowSpeedAtObjects.IsChecked;
        this.settings.UsePersistenceDurationPreset = this.settings.UsePersistenceDurationPreset;
      }

      // show stat rects
      if (sender == this.cmiShowStatisticRects)
      {
        this.settings.ShowStatisticRects = this.cmiShowStatisticRects.IsChecked;
        // Turning the master switch on reapplies each entry's own check state to its display rect,
        // and entries without a rect are skipped. Turning it off leaves the individual Visible
        // flags as they were.
        if (this.settings.ShowStatisticRects)
        {
          foreach (var pair in this.cmiStatRectVisibility)
          {
            var statDisplay = statisticsRenderer.GetStatistcsDisplayRect(pair.Key);
            if (statDisplay != null)
            {
              statDisplay.Visible = pair.Value.IsChecked;
            }
          }
        }
      }

      // show tmib drawing context menu entry
      if (sender == this.cmiShowTMIBs)
      {
        this.settings.ShowTMIBDrawing = this.cmiShowTMIBs.IsChecked;
        this.resetLineDrawing = true;
      }


      // sensor beam context menu entries
      for (int i = 0; i < 8; i++)
      {
        // Don't execute the remaining for sensors, that do not exist.
        // Otherwise Settings.SetSensorBeamVisible will do this repeatedly.
        if (sender == this.cmiBeamVisibility[i])
        {
          if (!this.tisf.validSensorKey(i + 1)) { break; }
          Settings.SetSensorBeamVisible(tisf.Sensors[i+1].SensorNr, this.cmiBeamVisibility[i].IsChecked);
          break;
        }
      }

      // stat rect visibility context menu entries
      foreach(var pair in this.cmiStatRectVisibility)
      {
        // Checking one statistics entry shows its rect and also turns on the master
        // ShowStatisticRects flag and its check box. Unchecking an entry only hides that one rect.
        // An entry whose rect is missing changes nothing.
        if (sender == pair.Value)
        {
          bool enabled = pair.Value.IsChecked;
          var statdisp = statisticsRenderer.GetStatistcsDisplayRect(pair.Key);
          if (statdisp == null) { break; }
          statdisp.Visible = enabled;
          if (enabled == false)
          {
            break;
          }
          this.settings.ShowStatisticRects = this.cmiShowStatisticRects.IsChecked = true;
          break;
        }
      }

      // does the conext menu be shown at the cursor position, or as defined by the system setup
      if (!this.settings.ContextMenuStandardStyle)
      {
        // In the non-standard style, the menu is reopened at its own top-left corner by briefly
        // moving the cursor there and then putting it back. For example, if the menu's top-left is
        // at screen point (400.7, 300.2), the cursor goes to (400, 300), because the int casts
        // truncate.
        System.Drawing.Point saveLocation = Cursor.Position;
        System.Windows.Point mp = this.MainContextMenu.PointToScreen(new System.Windows.Point(0, 0));
        Cursor.Position = new System.Drawing.Point((int)mp.X, (int)mp.Y);
        this.MainContextMenu.IsOpen = true;
        Cursor.Position = saveLocation;
      }
    }

    /// <summary>
    /// Refreshes every menu entry, slider and visibility from settings and `tisf`. Opacities stored
    /// as fractions are shown as percentages; for example, a map opacity of 0.35 sets the slider to
    /// 35. Finally it rebuilds the statistics entries and hides the map and overlay entries when
    /// they have no image.
    /// </summary>
    private void UpdateContextMenu()
    {
      // main context menu toggle style entry
      this.cmiMainContextMenuStyle.IsChecked = this.settings.ContextMenuStandardStyle;

      // context menu beam entry
      this.cmiSensorBeams.IsChecked = (this.settings as TargetDrawSettings).ShowSensorBeams;

      // context menu background entry
      this.cmiBackground.IsChecked = ((settings as TargetDrawSettings).BackGroundImageSettings.ShowImage
        || this.settings.ShowMap);

      // context menu show objects entry
      this.cmiShowObjects.IsChecked = (this.settings as TargetDrawSettings).ShowObjects;

      // show object IDs context menu entry
      this.cmiShowIDAtObjects.IsChecked = (this.settings as TargetDrawSettings).ShowIDAtObjects;

      // show object speed context menu entry
      this.cmiShowSpeedAtObjects.IsChecked = (this.settings as TargetDrawSettings).ShowSpeedAtObjects;

      // zone context menu entry
      this.cmiAlarmZone.IsChecked = (this.settings as TargetDrawSettings).ShowAlarmZones;

      // camera observation ranges context menu entry
      this.cmiCameraRanges.IsChecked = (this.settings as TargetDrawSettings).ShowCameraRanges;

      // measline guide lines context menu entry
      this.cmiGuideLines.IsChecked = (this.settings as TargetDrawSettings).ShowGuideLines;

      // radar barriers context menu entry
      this.cmiRadarBarriers.IsChecked = (this.settings as TargetDrawSettings).ShowRadarBarriers;

      // sensor beam legend context menu entry
      this.cmiSensorBeamsLegend.IsChecked = (this.settings as TargetDrawSettings).ShowSensorBeamsLegend;

      // crash barriers context menu entry
      this.cmiShowCrashBarriers.IsChecked = (this.settings as TargetDrawSettings).ShowCrashBarriers;

      // grid context menu entry
      this.cmiShowGrid.IsChecked = (this.settings as TargetDrawSettings).ShowGrid;

      // north arrow context menu entry
      this.cmiShowNorthArrow.IsChecked = this.settings.ShowNorthArrow;

      // x y 0 center context menu entry
      this.cmiShowXYCenter.IsChecked = this.settings.ShowCenter;

      // trigger point ranges context menu entry
      this.cmiShowTriggerPointRanges.IsChecked = this.settings.ShowTriggerPointRanges;

      // show lanes context menu entry
      this.cmiShowLanes.IsChecked = (this.settings as TargetDrawSettings).ShowLanes;

      // show range lines context menu entry
      this.cmiShowRangeLines.IsChecked = (this.settings as TargetDrawSettings).ShowRangeLines;

      // show polygons context menu entry
      this.cmiShowPolygons.IsChecked = (this.settings as TargetDrawSettings).ShowPolygons;

      // distance ruler context menu entry
      this.cmiShowRuler.IsChecked = DistanceRuler.Visible;

      // angle ruler context menu entry
      this.cmiShowAngleRuler.IsChecked = AngleRuler.Visible;

      // orientation tool context menu entry
      this.cmiShowOrientationTool.IsChecked = WorldOrientationTool.Visible;

      // power meter context menu entry
      this.cmiShowPowerMeter.IsChecked = PowerMeter.Visible;

      // meas lines context menu entry
      this.cmiShowMeasLines.IsChecked = this.settings.ShowMeasLines;

      // stat rects context menu entry
      this.cmiShowStatisticRects.IsChecked = this.settings.ShowStatisticRects;

      // relays context menu entry
      this.cmiShowRelays.IsChecked = this.settings.ShowRelays;

      // cameras context menu entry
      this.cmiShowCameras.IsChecked = this.settings.ShowCameras;

      // context menu map entries
      this.cmiMap.IsChecked = this.settings.ShowMap;
      (this.cmiMap.Header as SlideControl).Slider.Value = this.tisf.Location.Map.Opacity * 100;
      // Cross working mode labels the slider with the map text; every other mode uses the
      // background key text.
      if (this.tisf.Configuration.workingMode == TISF.TISFConfiguration.WorkingMode.Cross)
        (this.cmiMap.Header as SlideControl).Prefix.Content = Properties.Resources.str_Map + " " + Properties.Resources.str_Opacity + ":";
      else
        (this.cmiMap.Header as SlideControl).Prefix.Content = Properties.Resources.str_IWBackground_KeyText + " " + Properties.Resources.str_Opacity + ":";

      // context menu overlay entries
      this.cmiOverlay.IsChecked = (this.settings as TargetDrawSettings).BackGroundImageSettings.ShowImage;
      (this.cmiOverlay.Header as SlideControl).Slider.Value = this.tisf.Location.Overlay.Opacity * 100;

      // context menu tmib drawing entry
      this.cmiShowTMIBs.IsChecked = this.settings.ShowTMIBDrawing;

      //OC or specific sensor run
      this.cmiShowObjectsOCSpecified.IsChecked
        = (this.settings as TargetDrawSettings).ObjectClassDrawingSettings.ObjectClassDrawingEnabled;
      // The sensor-specified entry is always the inverse of the OC entry, matching the pairing
      // rule in m_Click.
      this.cmiShowObjectsSensorSpecified.IsChecked
          = !(this.settings as TargetDrawSettings).ObjectClassDrawingSettings.ObjectClassDrawingEnabled;

      // context menu show objects projected entry
      this.cmiShowObjectsProjected.IsChecked = (this.settings as TargetDrawSettings).ProjectObjects;

      // context menu show trigger pt. range entry
      this.cmiShowTriggerPointRanges.IsChecked = this.settings.ShowTriggerPointRanges;

      // context menu beam visibility entries
      for (int i = 0; i < 8; i++)
        this.cmiBeamVisibility[i].IsChecked = this.tisf.validSensorKey(i + 1)
          ? Settings.isSensorBeamVisible(this.tisf.Sensors[i + 1].SensorNr) : false;

      // context menu stat rect visibility entries
      UpdateStatRectMenu();

      // An overlay or map with a null or empty image file has its entry collapsed, so it cannot be
      // toggled.
      this.cmiOverlay.Visibility = String.IsNullOrEmpty(this.tisf.Location.Overlay.ImageFile) ? Visibility.Collapsed : Visibility.Visible;
      this.cmiMap.Visibility = String.IsNullOrEmpty(this.tisf.Location.Map.ImageFile) ? Visibility.Collapsed : Visibility.Visible;

      // show tail entries
      TailDurationSlider.Value = this.settings.TailSettings.Duration;
      // Opacity and persistency are stored as fractions and shown ×100, while duration and zoom
      // are shown as stored. This mirrors the divisions in the Tail*_ValueChanged handlers.
      TailOpacitySlider.Value = this.settings.TailSettings.Opacity * 100;
      TailPersistencySlider.Value = this.settings.TailSettings.Persistency * 100;
      TailZoomSlider.Value = this.settings.TailSettings.TailZoom;
      cmiShowTailDot.IsChecked = this.settings.TailSettings.ForcePointObjects;
      cmiShowTail.IsChecked = (this.settings as TargetDrawSettings).ShowTail;

    }

    /// <summary>
    /// Reconciles the statistics entries with the statistics currently in `tisf`, matching them by
    /// the StatisticsSettings instance. It first removes entries for vanished or invalid
    /// statistics, then creates entries for new ones, and finally refills the expander's panel from
    /// the dictionary.
    /// </summary>
    private void UpdateStatRectMenu()
    {
      // Removals are collected first and applied after the loop, because removing from the
      // dictionary while enumerating its Keys would throw InvalidOperationException.
      List<StatisticsSettings> removables = new List<StatisticsSettings>();

      // Collect statistics items, that no longer exist in the tisf
      foreach(StatisticsSettings statItemInMenu in this.cmiStatRectVisibility.Keys)
      {
        // invalid keys will not match any item instalce, always rebuild invalide entries
        if (!this.tisf.validStatisticsKey(statItemInMenu.Key)
          || !this.tisf.Statistics.Values.Contains(statItemInMenu))
        {
          removables.Add(statItemInMenu);
        }
      }

      // remove vanished statistic items from menu
      foreach(StatisticsSettings removableKey in removables)
      {
        this.cmiStatRectVisibility.Remove(removableKey);
      }

      // add missing statistics items to the menu
      RoutedEventHandler handler = new RoutedEventHandler(this.m_Click);
      foreach(StatisticsSettings setting in this.tisf.Statistics.Values)
      {
        if (!this.cmiStatRectVisibility.ContainsKey(setting))
        {
          // When no sensor data is found, `data` is null and int.MinValue is passed as the zone.
          SensorCompleteData data = this.getSensorData(setting.Sensor);
          this.cmiStatRectVisibility[setting] = ContextMenuHelper.InitCheckBoxMenu(
            $"{setting} " + View_TMEMConfigurator.ConnectedObjects(this.settings.TISF, setting.Sensor,
            setting.Lane, setting.MeasLine, data?.getSensorZone(setting.MeasLine) ?? int.MinValue), true, handler);
        }
      }

      // If the header is not an Expander, or its content is not a StackPanel, the dictionary is
      // still updated but no menu items are shown.
      if (!(this.cmiShowStatisticRects.Header is Expander expander))
        return;

      if (!(expander.Content is StackPanel stackPanel))
        return;

      // The panel is cleared and refilled so removed entries disappear and the order follows the
      // dictionary.
      stackPanel.Children.Clear();
      foreach (System.Windows.Controls.MenuItem item in this.cmiStatRectVisibility.Values)
      {
        stackPanel.Children.Add(item);
      }
    }

    /// <summary>
    /// The selected index is cast directly to DrawModes, so the combo box's item order must match
    /// the enum's value order.
    /// </summary>
    private void BeamDrawingMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      (this.Settings as TargetDrawSettings).SensorBeamDrawingSettings.DrawMode
        = (BeamDrawingSettings.DrawModes)this.BeamDrawingMode.SelectedIndex;
    }

    private void BeamOpacity_ValueChanged(object sender, RoutedEventArgs e)
    {
      // The slider value is floored and clamped to the 0–255 byte range; for example, 137.8
      // becomes an alpha of 137. A sender that is not a SliderWithPrefix gives 200.
      double value = System.Math.Floor((sender as SliderWithPrefix)?.Value ?? 200);
      if (0 > value) value = 0;
      if (255 < value) value = 255;
      (this.Settings as TargetDrawSettings).SensorBeamDrawingSettings.BeamAlpha = System.Convert.ToByte(value);
    }

    private void TailOpacity_ValueChanged(object sender, RoutedEventArgs e)
    {
      // The percent value is rounded (Math.Round rounds halves to even), clamped to 0–100 and
      // stored as a fraction; for example, 42.6 → 43 → 0.43.
      double value = System.Math.Round((sender as SliderWithPrefix)?.Value ?? 80);
      if (0 > value) value = 0;
      if (100 < value) value = 100;
      this.Settings.TailSettings.Opacity = System.Convert.ToSingle(value / 100);
    }

    private void TailZoom_ValueChanged(object sender, RoutedEventArgs e)
    {
      // The value is clamped to 0–1 before rounding to two decimals; for example, 0.456 → 0.46,
      // and 1.3 → 1.
      double value = (sender as SliderWithPrefix)?.Value ?? 1;
      if (0 > value) value = 0;
      if (1 < value) value = 1;
      value = System.Math.Round(value, 2);
      this.Settings.TailSettings.TailZoom = System.Convert.ToSingle(value);
    }

    private void TailPersistency_ValueChanged(object sender, RoutedEventArgs e)
    {
      // The percent value is rounded, clamped to 0–100 and stored as a fraction; for example, 7.4
      // → 7 → 0.07.
      double value = System.Math.Round((sender as SliderWithPrefix)?.Value ?? 0.02);
      if (0 > value) value = 0;
      if (100 < value) value = 100;
      this.Settings.TailSettings.Persistency = System.Convert.ToSingle(value / 100);
    }

    private void TailDuration_ValueChanged(object sender, RoutedEventArgs e)
    {
      // The duration is clamped to 0–20 and stored unrounded; for example, 25 → 20.
      double value = (sender as SliderWithPrefix)?.Value ?? 2;
      if (0 > value) value = 0;
      if (20 < value) value = 20;
      this.Settings.TailSettings.Duration = System.Convert.ToSingle(value);
    }

    private void MapSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
    {
      // The slider shows percent; for example, 60 stores a map opacity of 0.6. Only the map
      // location changes here.
      this.tisf.Location.Map.Opacity = (float)((sender as System.Windows.Controls.Slider).Value / 100);
    }

    private void OverlaySlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
    {
      // The overlay opacity is written to the location and also copied into the background image
      // settings, keeping the two equal.
      this.tisf.Location.Overlay.Opacity = (float)((sender as System.Windows.Controls.Slider).Value / 100);
      (this.Settings as TargetDrawSettings).BackGroundImageSettings.Opacity = this.tisf.Location.Overlay.Opacity;
    }




    // Formerly it was intended that once a reaction was handeled, the remaining
    // action of higher priority controls is prohibitted. As some information objects like
    // measzones could be behind sensors, this is a too general approach.
    // We need semantic distinctions here.
    List<Object> handledObjects = new List<object>();


    /// <summary>
    /// Acts only on HoverSelectProxy.Data carrying at least one item. A hover shows a tooltip for
    /// all items at the cursor. A context request walks the ordered items and acts on the first
    /// sensor, TMIB, camera or measure zone with statistics. Any branch that matches that kind of
    /// item ends the loop with `break`, even when it changes nothing.
    /// </summary>
    private void MouseHoverProxy_Execute(object sender, System.Windows.Forms.MouseEventArgs e)
    {
      HoverSelectProxy.Data mouseData = e as HoverSelectProxy.Data;
      if (mouseData == null) return;

      if (mouseData.items.Count == 0) return;      

      if (mouseData.action == HoverSelectProxy.Action.Hover)
      {
        this.ShowToolTip(mouseData.items, e.Location);
        mouseData.reaction = HoverSelectProxy.Action.Handled;
      }
      else if (mouseData.action == HoverSelectProxy.Action.ShowContext)
      {
        // The client point is converted to a screen point so popups open where the user clicked.
        System.Windows.Point pt = PointCalc.getPoint(this.PointToScreen(e.Location));
        List<Object> itemSequence = createObjectHandleSequence(mouseData.items);
        foreach (Object entry in itemSequence)
        {         
          Type mouseDataItemType = entry.GetType();
          // GetType gives the exact runtime type, so only these exact barrier types are skipped;
          // subclasses would not match.
          if (objectTypesToSuppressDefaultContext.Contains(mouseDataItemType))
          {
            continue;
          }
          else if (entry is SensorSettings)
          {
            // If this sensor's popup is already visible, the loop ends without any renderer call
            // or handled mark.
            if (this.sensorRenderer.GetPopupVisibility(entry as SensorSettings)) break;
            this.sensorRenderer.SwapPopup(entry as SensorSettings, pt);
            registerObjectHandled(entry);
            mouseData.reaction = HoverSelectProxy.Action.Handled;
            break;
          }
          else if (entry is TMIBSettings)
          {
            TMIBSettings tmib = entry as TMIBSettings;
            if (this.tmibRenderer.GetPopupVisibility(tmib)) break;
            // A Moxa TMIB ends the loop with no popup.
            if (tmib.IsMoxa) break;
            this.tmibRenderer.SwapPopup(tmib, pt);
            registerObjectHandled(entry);
            mouseData.reaction = HoverSelectProxy.Action.Handled;
            break;
          }
          else if (entry is CameraSettings)
          {
            CameraSettings cam = entry as CameraSettings;
            if (this.cameraRenderer.GetPopupVisibility(cam)) break;
            this.cameraRenderer.SwapPopup(cam, pt);
            registerObjectHandled(entry);
            mouseData.reaction = HoverSelectProxy.Action.Handled;
            break;
          }
          else if (entry is MeasureZoneSettings)
          {
            MeasureZoneSettings measZone = entry as MeasureZoneSettings;
            // Only the zone's first statistics key is used. A zone without valid statistics falls
            // through, and the loop moves on to the next item.
            if (measZone.canStatistics && measZone.Statistics.Count > 0 && this.tisf.validStatisticsKey(measZone.Statistics[0]))
            {
              StatisticsSettings stat = this.tisf.Statistics[measZone.Statistics[0]];
              StatisticsDisplayRectControl statRect = this.statisticsRenderer.GetStatistcsDisplayRect(stat);
              if (statRect != null)
              {
                // Style, columns and rows are refreshed only before the rect is shown, not when it
                // is hidden. Sensor number 0 is passed when the statistic's sensor key is invalid.
                if (!statRect.Visible)
                {
                  this.statisticsRenderer.UpdateStyle(statRect, this.tisf.validSensorKey(stat.Sensor) ? this.tisf.Sensors[stat.Sensor].SensorNr : 0);
                  this.statisticsRenderer.UpdateColumnsAndRows(statRect, stat, (this.Settings as TargetDrawSettings).GetTargetObjectClassDescription());
                }
                statRect.Visible = !statRect.Visible;
                this.statisticsRenderer.Invalidate(this.tisf.Statistics[measZone.Statistics[0]]);
                this.Invalidate();
              }
              registerObjectHandled(entry);
              mouseData.reaction = HoverSelectProxy.Action.Handled;
              break;
            }
          }
        }
      }
    }

    /// <summary>
    /// These barrier types get no default context action from MouseHoverProxy_Execute.
    /// </summary>
    internal List<Type> objectTypesToSuppressDefaultContext =
      new List<Type> (
      new Type[] { typeof(CrashTestBarrierSettings), typeof(RadarBarrierSettings) });

    /// <summary>
    /// Orders the items under the cursor so that sensors not yet handled come first (each inserted
    /// at the front, so reversed among themselves), then other unhandled items in their original
    /// order, then items already handled. An item whose popup is no longer visible is dropped from
    /// handledObjects first. Example: [camA, s1, s2, zone] with nothing handled gives [s2, s1,
    /// camA, zone]; with camA handled and its popup open, it gives [s2, s1, zone, camA].
    /// </summary>
    private List<Object> createObjectHandleSequence(List<Object> itemsOnList)
    {
      List<Object> items = new List<object>();           
      List<Object> handledDisplayStuff = new List<object>();
      foreach (Object entry in itemsOnList)
      {
        bool popUpVisible = false;
        if (entry is CameraSettings)
        {
          popUpVisible = this.cameraRenderer.GetPopupVisibility(entry as CameraSettings);
        }
        if (entry is SensorSettings)
        {
          popUpVisible = this.sensorRenderer.GetPopupVisibility(entry as SensorSettings);
        }
        if (entry is TMIBSettings)
        {
          popUpVisible = this.tmibRenderer.GetPopupVisibility(entry as TMIBSettings);
        }
        // Only cameras, sensors and TMIBs report popup visibility. Any other handled item, such as
        // a measure zone, has popUpVisible false and is removed here, so it is always ordered as
        // unhandled.
        if (!popUpVisible && handledObjects.Contains(entry))
        {
          handledObjects.Remove(entry);
        }
        if (!handledObjects.Contains(entry))
        {
          if (entry is SensorSettings)
          {
            items.Insert(0, entry);
            continue;
          }
          else
          {
            items.Add(entry);
            continue;
          }
        }
        handledDisplayStuff.Add(entry);        
      }
      items.AddRange(handledDisplayStuff);
      return items;
    }

    /// <summary>
    /// Toggles membership: the first call marks an object handled, and the next call for the same
    /// object clears the mark.
    /// </summary>
    private void registerObjectHandled(Object o)
    {
      if (this.handledObjects.Contains(o))
      {
        this.handledObjects.Remove(o);
      }
      else
      {
        this.handledObjects.Add(o);
      }
    }



    protected override void DriveViewMDXControl_Load(object sender, EventArgs e)
    {
      // The base load runs first; then the inherited WinForms context menu and strip are removed,
      // so only the WPF menu remains. The hover proxy is then registered and selected as the
      // active HMI control.
      base.DriveViewMDXControl_Load(sender, e);
      this.ContextMenu = null;
      this.disposeContextMenuStrip();
      this.HMIControls.Add(this.MouseHoverProxy);
      this.HMIControls.Selected = this.MouseHoverProxy;
    }

    private void MDXTMEMControl_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
    {
      // Drop coordinates arrive in screen space and are converted to client coordinates for the
      // tooltip.
      this.ShowToolTip(this.getWizardMouseInfoIfc(e),
      this.PointToClient(new System.Drawing.Point(e.X, e.Y)));
    }

    private void MDXTMEMControl_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
    {
      // The drag is accepted as copy or move only when the data yields wizard info that has mouse
      // info. Otherwise the effect is None and no tooltip is shown.
      if (this.getWizardMouseInfoIfc(e)?.hasMouseInfo ?? false)
      {
        e.Effect = System.Windows.Forms.DragDropEffects.Copy | System.Windows.Forms.DragDropEffects.Move;
        this.ShowToolTip(this.getWizardMouseInfoIfc(e), this.PointToClient(new System.Drawing.Point(e.X, e.Y)));
      }
      else
      {
        e.Effect = System.Windows.Forms.DragDropEffects.None;
        return;
      }
    }

    private IWizardPageMouseInfo getWizardMouseInfoIfc(System.Windows.Forms.DragEventArgs e)
    {

      //this is a dirty way to access a propertie of an private member of an public sealed class :-(
      var innerObject = e.Data.GetType().GetField("innerData", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(e.Data);
      // Reflection reads a non-public `innerData` field two levels deep to reach the WPF
      // DataObject held inside the WinForms drag data.
      var innerInnerDataObject = innerObject.GetType().GetField("innerData", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(innerObject) as System.Windows.DataObject;

      // Null is returned when the inner object is not a WPF DataObject or the drag carries no
      // formats.
      if (innerInnerDataObject == null) { return null; }
      string[] structures = e.Data.GetFormats();
      if (structures.Length == 0) { return null; }
      // Only the first reported format is tried; data in that format that does not implement
      // IWizardPageMouseInfo gives null.
      return innerInnerDataObject.GetData(structures[0]) as IWizardPageMouseInfo;
    }


    protected override void DriveViewMDXControl_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
    {
      // The HMI controls get the double click first; the base handler runs only when none of them
      // reports it handled.
      if (this.HMIControls.HandleMouseDoubleClick(e))
      {
        return;
      }
      base.DriveViewMDXControl_MouseDoubleClick(sender, e);
    }
  }
}
