/*
 * Draws a scale bar for the 3D view, shows a map image as a textured quad behind the scene, keeps
 * the list of auxiliary renderers, picks lane colors, repaints idle views on a timer and builds
 * the WPF mouse-help panel. UpdateScaleDrawing maps screen corners to world coordinates, rounds a
 * distance with GetFloorValue and passes lines and labels to UpdateLines and UpdateStrings. Map
 * loading runs in order: SetUpMapImageRendering reads the image size into mapImageSize,
 * SetupImageStretching builds the quad from it, then the texture is stored. RenderMap draws only
 * when device, quad and texture all exist.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System;
using System.Windows.Forms;
using SmartFrame.Modules.View;
using SmartFrame.Modules.View.TMConfigurator.MDXControl;
using System.Diagnostics;
using System.ComponentModel;
using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using TMIB = SmartFrame.Modules.View.TMEMConfigurator.TISF.TMIBSettings;
using LANE = SmartFrame.Modules.View.TMEMConfigurator.TISF.LaneSettings;
using SmartFrame.Basic;
using SmartFrame.Util;
using SmartFrame.Generic.Interfaces.DX3D;
using SmartFrame.Generic.Interfaces;
using System.IO;
using System.Drawing;
using System.Collections.Generic;
using SmartFrame.App.Manager;
using SmartFrame.Forms.Docking;
using SmartFrame.WPF.Controls;
using SFProperties = SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using System.Linq;
using SmartFrame.App.View;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.Modules.View.TargetDraw.Properties;
using WPFControlResources = SmartFrame.WPF.Controls.Properties.Resources;

namespace SmartFrame.Modules.View.TMEMConfigurator {
  public partial class MDXTMEMControl : DriveViewMDXControl, IDX3DRenderer, IControlDX3D, IControlUpdateZOrder, IMDXRenderer, IWizardPageMouseInfo {

    /// <summary>
    /// Needs both the device and Settings, else nothing is redrawn and CameraSetupChanged is not
    /// raised. The corner-to-world spans are weighted by the camera up vector, converted from
    /// metres into the display unit and divided by the control size to get units per pixel. A round
    /// distance near 220 pixels then sets the arm lengths. Example with up vector (0,1), metres and
    /// a Height of 500 spanning 50 m: 0.1 m per pixel, horDist 22 floors to 20, so horMeasures is
    /// 200 pixels.
    /// </summary>
    override public void UpdateScaleDrawing() {
      //do some calculations
      if(null == device || null == Settings)
        return;

      base.UpdateScaleDrawing();

      // The four screen corners in order: top-left, bottom-left, bottom-right, top-right.
      Microsoft.DirectX.Vector3 s1w = ScreenToWorld(0, 0);
      Microsoft.DirectX.Vector3 s2w = ScreenToWorld(0, Height);
      Microsoft.DirectX.Vector3 s3w = ScreenToWorld(Width, Height);
      Microsoft.DirectX.Vector3 s4w = ScreenToWorld(Width, 0);

      float conversionX = s1w.X - s2w.X;
      float conversionY = s2w.Y - s3w.Y;
      float convCam_s1s4 = s1w.X - s4w.X;
      float convCam_s1s2 = s1w.Y - s2w.Y;
      // With up vector (0,1) only the top edge term remains, so conversion_scale_X is the world
      // span across the width; with (1,0) it is the span down the left edge.
      float conversion_scale_X = (float)Math.Sqrt(currentView.cameraUpVector.X * conversionX * currentView.cameraUpVector.X * conversionX + currentView.cameraUpVector.Y * convCam_s1s4 * currentView.cameraUpVector.Y * convCam_s1s4);
      float conversion_scale_Y = (float)Math.Sqrt(currentView.cameraUpVector.X * conversionY * currentView.cameraUpVector.X * conversionY + currentView.cameraUpVector.Y * convCam_s1s2 * currentView.cameraUpVector.Y * convCam_s1s2);

      conversion_scale_X = (float)HMIUnitConverter.convertLengthValue(conversion_scale_X, HMIUnitConverter.LengthUnits.Metre, ((ShortDistanceTypeConverter)HMIUnitConverter.distanceConverter).Unit);
      conversion_scale_Y = (float)HMIUnitConverter.convertLengthValue(conversion_scale_Y, HMIUnitConverter.LengthUnits.Metre, ((ShortDistanceTypeConverter)HMIUnitConverter.distanceConverter).Unit);

      // Units per pixel for each arm; the up vector again picks whether the width or the height
      // divides the span.
      float conv_scale_Height = (float)Math.Sqrt(currentView.cameraUpVector.X * conversion_scale_X / Height * currentView.cameraUpVector.X * conversion_scale_X / Height + currentView.cameraUpVector.Y * conversion_scale_X / Width * currentView.cameraUpVector.Y * conversion_scale_X / Width);
      float conv_scale_Width = (float)Math.Sqrt(currentView.cameraUpVector.X * conversion_scale_Y / Width * currentView.cameraUpVector.X * conversion_scale_Y / Width + currentView.cameraUpVector.Y * conversion_scale_Y / Height * currentView.cameraUpVector.Y * conversion_scale_Y / Height);
      
      // The corner of the scale sits 30 pixels in from the left and bottom edges, and 220 pixels
      // is the target arm length before rounding.
      Point start = new Point(30, Height - 30);
      int iAuxLinePosition = 220;

      float horDist = (float)Math.Sqrt(currentView.cameraUpVector.X * conversion_scale_Y * iAuxLinePosition / Width * currentView.cameraUpVector.X * conversion_scale_Y * iAuxLinePosition / Width + currentView.cameraUpVector.Y * conversion_scale_Y * iAuxLinePosition / Height * currentView.cameraUpVector.Y * conversion_scale_Y * iAuxLinePosition / Height);
      int numOfRecursions = 0;
      // The counter is reset before each call because GetFloorValue uses it as its recursion
      // limit.
      GetFloorValue(horDist, 10, ref horDist, ref numOfRecursions);
      // Turns the rounded distance back into pixels, so the arm is drawn slightly shorter than 220
      // pixels to match a round number.
      float horMeasures = horDist / (conv_scale_Width);

      float vertDist = (float)Math.Sqrt(currentView.cameraUpVector.X * conversion_scale_X * iAuxLinePosition / Height * currentView.cameraUpVector.X * conversion_scale_X * iAuxLinePosition / Height + currentView.cameraUpVector.Y * conversion_scale_X * iAuxLinePosition / Width * currentView.cameraUpVector.Y * conversion_scale_X * iAuxLinePosition / Width);
      numOfRecursions = 0;
      GetFloorValue(vertDist, 10, ref vertDist, ref numOfRecursions);
      float vertMeasures = vertDist / (conv_scale_Height);


      // Screen points of the vertical arm's top, the corner and the horizontal arm's end are
      // converted to world points, since the lines are given in world coordinates.
      Microsoft.DirectX.Vector3 start2d = ScreenToWorld(start.X, start.Y - vertMeasures);
      Microsoft.DirectX.Vector3 end2d = ScreenToWorld(start.X, start.Y);
      Microsoft.DirectX.Vector3 end2d2 = ScreenToWorld(start.X + horMeasures, start.Y);

      // Cleared so that only the four scale lines of this pass are handed to UpdateLines.
      lineList.Clear();

      Line2D unitLine1 = new Line2D(LineTypes.ScaleDrawing, ArrowLineTypes.NoArrows);
      Line2D unitLine2 = new Line2D(LineTypes.ScaleDrawing, ArrowLineTypes.NoArrows);
      Line2D unitLine3 = new Line2D(LineTypes.ScaleDrawing, ArrowLineTypes.NoArrows);
      Line2D unitLine4 = new Line2D(LineTypes.ScaleDrawing, ArrowLineTypes.NoArrows);
      // Each arm is made of two lines from the corner: one runs along a single axis to half the
      // arm's offset on that axis, the other runs straight to the arm's end. With an unrotated
      // camera the first line of the horizontal arm has zero length.
      unitLine3.StartPoint = new PointF(end2d.X, end2d.Y);
      unitLine3.EndPoint = new PointF(end2d.X, end2d.Y + (end2d2.Y - end2d.Y) / 2.0f);
      unitLine4.StartPoint = new PointF(unitLine3.EndPoint.X, end2d.Y);
      unitLine4.EndPoint = new PointF(end2d2.X, end2d2.Y);

      unitLine1.StartPoint = new PointF(end2d.X, end2d.Y);
      unitLine1.EndPoint = new PointF(end2d.X + (start2d.X - end2d.X) / 2.0f, end2d.Y);
      unitLine2.StartPoint = new PointF(end2d.X, unitLine1.EndPoint.Y);
      unitLine2.EndPoint = new PointF(start2d.X, start2d.Y);

      lineList.Add(unitLine3);
      lineList.Add(unitLine1);
      lineList.Add(unitLine4);
      lineList.Add(unitLine2);
      UpdateLines(this, lineList);

      stringList.Clear();

      // Labels are offset by fixed world amounts from the arm ends and show the rounded distance
      // followed by the converter's unit text in brackets.
      String2D scaleString1 = new String2D(LineTypes.ScaleDrawing, new PointF(unitLine4.EndPoint.X - 0.15f, unitLine4.EndPoint.Y + 0.2f), horDist.ToString() + (" [" + ((ShortDistanceTypeConverter)HMIUnitConverter.distanceConverter).UnitText + "]"));
      stringList.Add(scaleString1);
      String2D scaleString2 = new String2D(LineTypes.ScaleDrawing, new PointF(unitLine2.EndPoint.X - 0.05f, unitLine2.EndPoint.Y - 0.2f), vertDist.ToString() + (" [" + ((ShortDistanceTypeConverter)HMIUnitConverter.distanceConverter).UnitText + "]"));
      stringList.Add(scaleString2);

      UpdateStrings(this, stringList);

      // Raised after lines and strings are updated, so handlers see the new scale.
      if(CameraSetupChanged != null) {
        CameraSetupChanged(this, EventArgs.Empty);
      }
    }

    public event EventHandler CameraSetupChanged;
    /// <summary>
    /// Floors the value to a multiple of the step and truncates it to a whole number; a zero result
    /// retries with half the step. Example: 3.7 with step 10 gives 0, step 5 gives 0, step 2.5
    /// gives 2.5 which truncates to 2. Any value below 1 always truncates to 0, so the calls run on
    /// until the counter passes 50 (51 attempts) and false is returned with floorValue left at 0.
    /// </summary>
    private bool GetFloorValue(float valueToFloor, float floorValueStep, ref float floorValue, ref int numOfRecursions) {
      if(numOfRecursions++ > 50) {
        return false;
      }

      floorValue = (int)(Math.Floor(valueToFloor / floorValueStep) * floorValueStep);
      if(floorValue == 0.0) {
        return GetFloorValue(valueToFloor, floorValueStep / 2.0f, ref floorValue, ref numOfRecursions);
      }
      else {
        return true;
      }

    }

    /// <summary>
    /// Creates one renderer of each kind bound to this control; the order of renderControls is the
    /// order used by updateAuxRendering and resetAuxRendering.
    /// </summary>
    void InitAuxRenderer(){

      lanesRenderer = new LanesRenderer(this);
      renderControls.Add(lanesRenderer);

      polygonRenderer = new PolygonRenderer(this);
      renderControls.Add(polygonRenderer);

      tmibRenderer = new TMIBRenderer(this);
      renderControls.Add(tmibRenderer);

      cameraRenderer = new CameraRenderer(this);
      renderControls.Add(cameraRenderer);

      zonesRenderer = new DescriptedZonesRenderer(this);
      renderControls.Add(zonesRenderer);

      triggerRenderer = new TriggerRenderer(this);
      renderControls.Add(triggerRenderer);

      sensorRenderer = new SensorRenderer(this);
      renderControls.Add(sensorRenderer);

      statisticsRenderer = new StatisticsRenderer(this);
      renderControls.Add(statisticsRenderer);
    }

    /// <summary>
    /// Matches by exact type equality, so a subclass of a settings type gets null, as does any type
    /// not listed.
    /// </summary>
    public RenderControl GetRenderControl(Type type) {
      if(typeof(TMEMConfigurator.TISF.TriggerSettings) == type) {
        return triggerRenderer;
      }
      if(typeof(TMEMConfigurator.TISF.StatisticsSettings) == type) {
        return statisticsRenderer;
      }
      if(typeof(TMEMConfigurator.TISF.LaneSettings) == type) {
        return lanesRenderer;
      }
      else if(typeof(TMEMConfigurator.TISF.PolygonSettings) == type) {
        return polygonRenderer;
      }
      else if(typeof(TMEMConfigurator.TISF.TMIBSettings) == type) {
        return tmibRenderer;
      }
      else if(typeof(TMEMConfigurator.TISF.ZoneSettings) == type) {
        return zonesRenderer;
      }
      else if(typeof(TMEMConfigurator.TISF.SensorSettings) == type) {
        return sensorRenderer;
      }
      else if(typeof(TMEMConfigurator.TISF.CameraSettings) == type) {
        return cameraRenderer;
      }
      else {
        return null;
      }
    }

    /// <summary>
    /// Only LaneSettings get a specific color; anything else returns the system text color. A lane
    /// with no entry in LaneAssignments counts as unassigned. Any exception leaves the default
    /// color, since c is only set after the lane color is fully chosen.
    /// </summary>
    public Color GetItemColor(Object itemSettings) {
      Color c = SystemColors.ControlText;
      try {
        if(itemSettings is TMEMConfigurator.TISF.LaneSettings) {
          TMEMConfigurator.TISF.LaneSettings sett = itemSettings as TMEMConfigurator.TISF.LaneSettings;
          // NoCars lanes start from the bike lane color, all others from the normal lane color.
          Color laneColor = sett.TrafficType == TMEMConfigurator.TISF.LaneSettings.LaneTrafficType.NoCars ? Settings.BikeLaneColor : Settings.LaneColor;
          //Show assignment color if Master View has been told to do that
          if(Settings.ShowLaneAssignment || Master.ShowLaneAssignmentTemp) {
            switch((View_TMEMConfigurator.LaneAssignment)(Master.LaneAssignments.ContainsKey(sett.Key) ? Master.LaneAssignments[sett.Key] : View_TMEMConfigurator.LaneAssignment.Unassigned)) {
              case View_TMEMConfigurator.LaneAssignment.Assigned:
                laneColor = Settings.AssignedLaneColor;
                break;
              case View_TMEMConfigurator.LaneAssignment.AuxilaryOnly:
                laneColor = Settings.AssignedAuxLaneColor;
                break;
              case View_TMEMConfigurator.LaneAssignment.Unassigned:
                laneColor = Settings.UnassignedLaneColor;
                break;
            }
          }
          c = laneColor;
        }
      }
      catch {
      }
      return c;
    }

    internal void addRenderer(RenderControl rc) {
      renderControls.Add(rc);
    }
    internal void removeRenderer(RenderControl rc) {
      renderControls.Remove(rc);
    }

    /// <summary>
    /// Calls Update on each registered renderer in list order.
    /// </summary>
    public void updateAuxRendering() {
      foreach(RenderControl rD in renderControls) {
        rD.Update();
      }
    }

    /// <summary>
    /// Each renderer is invalidated with null before the control itself is invalidated.
    /// </summary>
    public void resetAuxRendering() {
      foreach(RenderControl rD in renderControls) {
        rD.Invalidate(null);
      }
      Invalidate();
    }

    #region [ RepaintTimer ]
    /// <summary>
    /// Only one timer is ever created; a second call returns while one exists. The Windows Forms
    /// timer raises Tick on the UI thread.
    /// </summary>
    void initRepaintTimer() {
      if(RepaintTimer != null) {
        return;
      }

      RepaintTimer = new System.Windows.Forms.Timer();
      RepaintTimer.Tick += timer_Tick;
      RepaintTimer.Interval = ToolTipMMoveThreshold * 10;
      RepaintTimer.Start();
    }

    /// <summary>
    /// Stops and disposes the timer and clears the field so initRepaintTimer can create a new one.
    /// </summary>
    void deInitRepaintTimer() {
      if(RepaintTimer == null) {
        return;
      }

      RepaintTimer.Stop();
      RepaintTimer.Dispose();
      RepaintTimer = null;
    }

    /// <summary>
    /// Repaints only when the last paint is older than the timer interval, so a view that is being
    /// painted anyway gets no extra Invalidate.
    /// </summary>
    void timer_Tick(object sender, EventArgs e) {
      if(ThreadUtils.TimeoutOccured(LastPaintAt, ToolTipMMoveThreshold * 10)) {
        Invalidate();
      }
      RepaintTimer.Start();
    }
    #endregion

    protected override bool isSensorBeamVisible(int iSensor) {
      return Settings.isSensorBeamVisible(iSensor);
    }

    /// <summary>
    /// The map is drawn before the base background image.
    /// </summary>
    protected override void RenderBackgroundImage() {
      RenderMap();
      base.RenderBackgroundImage(); 
    }

    #region [ Map handling ]
    /// <summary>
    /// Runs under mapImageTextureLock so the texture and quad cannot be disposed by BGRDispose
    /// while drawing.
    /// </summary>
    void RenderMap() {
      lock(mapImageTextureLock) {
        if(device == null || null == mapImageVertexBuffer || null == mapImageTexture) {
          return;
        }

        //set device to NOT use texture anymore
        device.SetTexture(0, null);

        // Texture stage 0 is already cleared here, so a hidden map leaves the device without the
        // map texture.
        if(!settings.ShowMap) {//only use backup without map showing
          return;
        }
        device.VertexFormat = VertexFormats.Position | VertexFormats.Texture1;

        Microsoft.DirectX.Matrix mOriginalWorld = Microsoft.DirectX.Matrix.Identity;

        Microsoft.DirectX.Matrix origin_move = Microsoft.DirectX.Matrix.Translation(settings.TISF.Location.Map.Position.X, settings.TISF.Location.Map.Position.Y, 0.0f);

        // Rotation is skipped when the orientation is within 0.0001 of zero. With row-vector
        // matrices the quad is rotated about its centre, moved to the map position, then scaled by
        // ScalingX and ScalingY, which also scales that position.
        if(!CalcUtil.isEqual(settings.TISF.Location.Map.Orientation, 0.0f, 0.0001f)) {
          Microsoft.DirectX.Matrix origin_rotate = Microsoft.DirectX.Matrix.RotationZ((float)(new Angle180180(settings.TISF.Location.Map.Orientation)).Rad);
          device.Transform.World = mOriginalWorld * origin_rotate * origin_move * Microsoft.DirectX.Matrix.Scaling(new Microsoft.DirectX.Vector3(settings.ScalingX, settings.ScalingY, 1.0f));
        }
        else {
          device.Transform.World = mOriginalWorld * origin_move * Microsoft.DirectX.Matrix.Scaling(new Microsoft.DirectX.Vector3(settings.ScalingX, settings.ScalingY, 1.0f));
        }

        Material oldMaterial = device.Material;
        ColorSource oldSource = device.RenderState.DiffuseMaterialSource;

        Material MapMaterial = new Material();
        // Opacity becomes the material alpha, e.g. 0.5 gives 127; Color.FromArgb throws for values
        // outside 0 to 255, so Opacity must stay between 0 and 1.
        MapMaterial.Diffuse = System.Drawing.Color.FromArgb((int)(255 * settings.TISF.Location.Map.Opacity), 255, 255, 255);
        MapMaterial.Ambient = MapMaterial.Diffuse;
        MapMaterial.Emissive = MapMaterial.Diffuse;
        device.Material = MapMaterial;

        device.RenderState.AlphaBlendEnable = true;
        device.RenderState.SourceBlend = Blend.SourceAlpha;
        device.RenderState.DestinationBlend = Blend.InvSourceAlpha;

        device.RenderState.DiffuseMaterialSource = ColorSource.Material;
        // The pixel alpha is taken from the material's diffuse alpha, not from the image, so the
        // whole map fades evenly.
        device.TextureState[0].AlphaArgument1 = TextureArgument.Diffuse;
        device.TextureState[0].AlphaOperation = TextureOperation.SelectArg1;

        device.SetTexture(0, mapImageTexture);

        device.RenderState.Lighting = true;
        device.SetStreamSource(0, mapImageVertexBuffer, 0);
        // Two triangles in a strip cover the four vertices of the quad.
        device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);

        //reset device (disable texture)
        device.SetTexture(0, null);
        // Texture, material and diffuse source are put back so later drawing is not textured or
        // tinted by the map.
        device.Material = oldMaterial;
        device.RenderState.DiffuseMaterialSource = oldSource;
      }
    }

    bool canCalc() {
      return device != null && null != settings;
    }
    /// <summary>
    /// A new image file reloads the texture, a new pixels-per-metre value rebuilds only the quad,
    /// and orientation or position changes need just a repaint because RenderMap applies them each
    /// frame.
    /// </summary>
    internal void LocationMap_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      switch(e.PropertyName) {
        case "ImageFile": //new image
          SetUpMapImageRendering();
          Invalidate();
          break;
        case "ppm":  //set new streaching
          SetupImageStretching();
          Invalidate();
          break;
        case "Orientation":
        case "Position":
          Invalidate();
          break;
      }
    }

    /// <summary>
    /// Returns until an image size is known. The image height in pixels divided by ppm gives the
    /// extent along world X and the width gives the extent along Y; e.g. 2000 by 1000 pixels at ppm
    /// 10 gives 100 along X and 200 along Y. The quad is centred on the origin at z -0.4.
    /// </summary>
    void SetupImageStretching() {
      try {
        if(!canCalc() || mapImageSize.Height <= 0 || mapImageSize.Width <= 0) {
          return;
        }
        float ppm = (float)settings.TISF.Location.Map.ppm;
        float x_ext = mapImageSize.Height / ppm;
        float y_ext = mapImageSize.Width / ppm;

        if(null != mapImageVertexBuffer) {
          mapImageVertexBuffer.Dispose();
        }

        // The old buffer is disposed first; the managed pool lets Direct3D restore the buffer
        // after a device reset.
        mapImageVertexBuffer = new VertexBuffer(typeof(CustomVertex.PositionTextured), 4, device,
          Usage.WriteOnly, VertexFormats.Position | VertexFormats.Texture1, Pool.Managed);

        CustomVertex.PositionTextured[] verts = (CustomVertex.PositionTextured[]) mapImageVertexBuffer.Lock(0, 0);
        float z = -0.4f;
        Microsoft.DirectX.Vector3 start = new Microsoft.DirectX.Vector3(-0.5f * x_ext, -0.5f * y_ext, z);

        // Vertex order 0, 1, 2, 3 fits the triangle strip in RenderMap; each corner gets its own
        // texture coordinate.
        verts[3].Position = new Microsoft.DirectX.Vector3(start.X + x_ext, (start.Y + y_ext), z);
        verts[3].Tu = 0.0f;
        verts[3].Tv = 0.0f;

        verts[2].Position = new Microsoft.DirectX.Vector3(start.X + x_ext, start.Y, z);
        verts[2].Tu = 1.0f;
        verts[2].Tv = 0.0f;

        verts[1].Position = new Microsoft.DirectX.Vector3(start.X, (start.Y + y_ext), z);
        verts[1].Tu = 0.0f;
        verts[1].Tv = 1.0f;

        verts[0].Position = start;
        verts[0].Tu = 1.0f;
        verts[0].Tv = 1.0f;

        //save vertices
        CustomVertex.PositionTextured [] mapImageVertices = (CustomVertex.PositionTextured[]) verts.Clone();

        mapImageVertexBuffer.Unlock();
      }
      catch(Exception ex) {
        ErrorManager.Instance.HandleException(ex);
      }
    }

    /// <summary>
    /// Skipped while the control or its hidden parent form is not shown.
    /// </summary>
    internal void SetUpMapImageRendering() {

      if(!Visible || Parent is SmartFrameForm && ((SmartFrameForm) Parent).IsHidden) {
        return;
      }

      Texture newTexture = null;
      try {
        lock(mapImageTextureLock) {
          // Old texture and size are cleared under the lock, so RenderMap draws no map from here
          // until a new texture is stored.
          mapImageSize.Width = mapImageSize.Height = 0;
          if(null != mapImageTexture) {
            mapImageTexture.Dispose();
            mapImageTexture = null;
          }
        }
        
        string file = FileUtil.GetAbsolutePath(settings.TISF.Location.Map.ImageFile);

        // Returning here still runs the finally block, so a missing file turns ShowMap off.
        if(!canCalc() || !File.Exists(file)) {
          return;
        }

        // Only the pixel size is read here, through the WPF decoder's first frame; the texture
        // itself is loaded from the file below.
        using(FileStream fs = File.OpenRead(file)) {
          System.Windows.Media.Imaging.BitmapDecoder decoder = System.Windows.Media.Imaging.BitmapDecoder.Create(fs, System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreColorProfile, System.Windows.Media.Imaging.BitmapCacheOption.Default);
          mapImageSize.Height = decoder.Frames[0].PixelHeight;
          mapImageSize.Width = decoder.Frames[0].PixelWidth;
        }

        try {
          int width = (int)mapImageSize.Width;
          int height = (int)mapImageSize.Height;

          int max = Math.Max(width, height);
          // Large images are shrunk by a whole-number divisor: a largest side of 2.5 times MAX_DIM
          // gives (2.5 + 1) truncated, so 3.
          int fraction = (max > MAX_DIM)? (max + MAX_DIM )/ MAX_DIM : 1;

          // Each failed load tries the next larger divisor; the loop stops once the smaller scaled
          // side would fall below 50 pixels.
          while(newTexture == null) {
            try {
              newTexture = TextureLoader.FromFile(device, file, width / fraction, height / fraction, 1, Usage.None, Format.A8R8G8B8, Pool.Managed, Filter.Linear, Filter.None, 0);
            }
            catch { }
            fraction++;

            if(50 > Math.Min(width / fraction, height / fraction)) {
              break;
            }
          }
          if(null != newTexture) {
            // Builds the quad from mapImageSize before the new texture is stored in the finally
            // block.
            SetupImageStretching();
          }
        }
        catch {
          if(null != newTexture) {
            newTexture.Dispose();
          }
          newTexture = null;
          ErrorManager.Instance.HandleError(TargetDraw.Properties.Resources.BGI_InvalidFormat, SwitchLevel.Warning);
        }
      }
      catch(Exception ex) {
        ErrorManager.Instance.HandleException(ex);
      }
      finally {
        // Without a texture the map is switched off, and the control is repainted either way.
        if(null != newTexture) {
          mapImageTexture = newTexture;
        }
        else {
          settings.ShowMap = false;
        }
        Invalidate();
      }
    }

    /// <summary>
    /// Releases the quad and the texture under the same lock RenderMap uses and nulls both fields
    /// so RenderMap returns early.
    /// </summary>
    void BGRDispose() {
      lock(mapImageTextureLock) {
        if(null != mapImageVertexBuffer) {
          mapImageVertexBuffer.Dispose();
        }
        mapImageVertexBuffer = null;
        if(null != mapImageTexture) {
          mapImageTexture.Dispose();
        }
        mapImageTexture = null;
      }
    }
    #endregion

    /// <summary>
    /// HMIControls draw on the GDI graphics after the base rendering, so they appear on top.
    /// </summary>
    protected override void Render(PaintEventArgs e) {
      base.Render(e);
      if(HMIControls != null) {
        HMIControls.draw(e.Graphics);
      }
    }

    void HMIDispose() {
      if(HMIControls != null) {
        HMIControls.Clear();
      }
      HMIControls = null;
    }
    /// <summary>
    /// Round-trips the bitmap through PNG in memory. OnLoad caching reads the stream fully in
    /// EndInit so it can be disposed, and Freeze lets the image be used from other threads.
    /// </summary>
    internal static System.Windows.Media.Imaging.BitmapImage ToBitmapImage(Bitmap bitmap) {
      using(System.IO.MemoryStream memory = new System.IO.MemoryStream()) {
        bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
        memory.Position = 0;
        var bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
        bitmapImage.BeginInit();
        bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
        bitmapImage.StreamSource = memory;
        bitmapImage.EndInit();
        bitmapImage.Freeze();
        return bitmapImage;
      }
    }


    #region IWizardPageMouseInfo Members

    public bool hasMouseInfo {
      get { return true; }
    }

    /// <summary>
    /// Merges the six help dictionaries in the order below; a key that appears again overwrites the
    /// earlier text.
    /// </summary>
    public object getMouseInfo(Point at) {
      Dictionary<string, string> helpEntries = new Dictionary<string, string>();

      #region retrieve InfoProperties from ControlProxies
      //MouseDown entries
      IDictionary<String, String> temp = HMIControls.HelpMouseDown(at);
      if(temp != null) {
        foreach(string key in temp.Keys) {
          helpEntries[key] = temp[key];
        }
      }
      //MouseMove entries
      temp = HMIControls.HelpMouseMove(at);
      if(temp != null) {
        foreach(string key in temp.Keys) {
          helpEntries[key] = temp[key];
        }
      }
      //MouseWheel entries
      temp = HMIControls.HelpMouseWheel(at);
      if(temp != null) {
        foreach(string key in temp.Keys) {
          helpEntries[key] = temp[key];
        }
      }
      //MouseClick entries
      temp = HMIControls.HelpMouseClick(at);
      if(temp != null) {
        foreach(string key in temp.Keys) {
          helpEntries[key] = temp[key];
        }
      }
      //MouseDoubleClick entries
      temp = HMIControls.HelpMouseDoubleClick(at);
      if(temp != null) {
        foreach(string key in temp.Keys) {
          helpEntries[key] = temp[key];
        }
      }
      //MouseHover entries
      temp = HMIControls.HelpMouseHover(at);
      if(temp != null) {
        foreach(string key in temp.Keys) {
          helpEntries[key] = temp[key];
        }
      }
      #endregion

      #region [ add some default entries if not defined above ]
      // Default entries for wheel, left drag and right click are added only when no collected key
      // contains the matching tokens.
      bool b_WheelEntriesMissing = true;
      bool b_DragEntriesMissing = true;
      bool b_ClickEntriesMissing = true;
      foreach(string key in helpEntries.Keys) {
        b_WheelEntriesMissing &= !key.Contains(WPFControlResources.KeyStr_MouseWheel);
        b_DragEntriesMissing &= !(key.Contains(WPFControlResources.KeyStr_MouseLeft) && key.Contains(WPFControlResources.KeyStr_Drag));
        b_ClickEntriesMissing &= !(key.Contains(WPFControlResources.KeyStr_MouseRight) && key.Contains(WPFControlResources.KeyStr_Click));
      }
      
      if(b_WheelEntriesMissing) {
        helpEntries[WPFControlResources.KeyStr_MouseWheel] = SFProperties.Resources.MHelp_Zoom;
      }
      if(b_DragEntriesMissing) {
        helpEntries[WPFControlResources.KeyStr_MouseLeft + " " + WPFControlResources.KeyStr_Drag] = SFProperties.Resources.MHelp_DragPane;
      }
      if(b_ClickEntriesMissing) {
        helpEntries[WPFControlResources.KeyStr_MouseRight + " " + WPFControlResources.KeyStr_Click] = SFProperties.Resources.MHelp_ContextMenu;
      }
      #endregion

      System.Windows.Controls.StackPanel centralElem = null;
      System.Windows.Controls.StackPanel elems = new System.Windows.Controls.StackPanel();
      double max = 0;
      foreach(string helpKey in helpEntries.Keys) {
        System.Windows.Controls.StackPanel tempLoc = new System.Windows.Controls.StackPanel();
        tempLoc.Orientation = System.Windows.Controls.Orientation.Horizontal;
        System.Windows.Controls.StackPanel loc = new System.Windows.Controls.StackPanel();
        loc.Orientation = System.Windows.Controls.Orientation.Horizontal;
        // Each key is split on spaces and each token becomes a visual through getInfoElement. The
        // width estimate adds 39 for a button and 20 otherwise; e.g. a button and a text token
        // give 59.
        List<string> cKeys = helpKey.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        double locMax = 0;
        foreach(string cKey in cKeys) {
          System.Windows.UIElement infoElement = getInfoElement(cKey, helpKey);
          if(infoElement != null) {
            loc.Children.Add(infoElement);
            locMax += infoElement is System.Windows.Controls.Button ? 39 : 20;
          }
        }
        if(max < locMax) {
          max = locMax;
        }
        // An entry with empty text has no description of its own; its keys are gathered and shown
        // in front of the next entry that has text. Empty entries at the very end are never added.
        if(string.IsNullOrEmpty(helpEntries[helpKey])) {//if we don't have info behind this key, add the entries to the central helper
          if(centralElem == null) {
            centralElem = new System.Windows.Controls.StackPanel();
          }
          centralElem.Children.Add(loc);
        }
        else {
          if(centralElem == null) {
            tempLoc.Children.Add(loc);
          }
          else {
            centralElem.Children.Add(loc);
            tempLoc.Children.Add(centralElem);
            centralElem = null;
          }
          System.Windows.Controls.TextBlock tempBlock = new System.Windows.Controls.TextBlock();
          System.Windows.Controls.Label label = new System.Windows.Controls.Label(); label.Content = "-"; label.Width = 20; label.HorizontalAlignment = System.Windows.HorizontalAlignment.Center; label.VerticalAlignment = System.Windows.VerticalAlignment.Center;
          tempLoc.Children.Add(label);
          tempBlock.Text = helpEntries[helpKey];
          tempBlock.MaxWidth = 300;
          tempBlock.Height = double.NaN;
          tempBlock.TextWrapping = System.Windows.TextWrapping.WrapWithOverflow;
          tempBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
          tempBlock.VerticalAlignment = System.Windows.VerticalAlignment.Center;
          tempBlock.FontStyle = System.Windows.FontStyles.Italic;
          tempLoc.Children.Add(tempBlock);

          elems.Children.Add(tempLoc);
        }
      }
      //fix max length of placeholder stack panel to the max of all
      foreach(System.Windows.UIElement uiel in elems.Children) {
        System.Windows.Controls.StackPanel sp = uiel as System.Windows.Controls.StackPanel;
        if(sp != null) {
          sp = sp.Children[0] as System.Windows.Controls.StackPanel;
        }
        if(sp != null) {
          sp.Width = max + 5;
        }
      }

      //add separator for exit hint
      elems.Children.Add(new System.Windows.Controls.Separator(){Height=10});
      //add exit hint
      elems.Children.Add(new System.Windows.Controls.TextBlock()
      {
        Text = SFProperties.Resources.MHelp_HowToExit_MHelp,
        MaxWidth = 300,
        Height = double.NaN,
        TextWrapping = System.Windows.TextWrapping.WrapWithOverflow,
        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
        FontStyle = System.Windows.FontStyles.Normal,
      });

      return elems;
    }
    #endregion
  }
}
