/*
 * Lets the user adjust a VideoOverlayHelper's camera location and look-at point, scaling, field of
 * view, object offsets and render flags while the overlay is live. Each control handler writes its
 * value into the helper and then calls CommitChanges, which sets DirectionChangeDelta to zero and
 * raises the helper's DirectionChanged flag. On Load the form subscribes to five helper events,
 * and all of them refresh every control through UpdateControls. FormClosing removes those
 * subscriptions again. The helper must be assigned before the form loads, because Load skips all
 * setup when it is null.
 */
using Microsoft.DirectX;
using SmartFrame.App.Controls.Selectors;
using SmartFrame.Generic;
using SmartFrame.Modules.View.TargetDraw;
using System;
using System.Windows.Forms;

namespace SmartFrame.Modules.File.Video.Overlay
{
  public partial class SetupOverlayDlg : Form
  {
    /// <summary>
    /// Helper shared with the overlay renderer; every handler reads and writes through it.
    /// </summary>
    private VideoOverlayHelper videoOverlayHelper;

    public VideoOverlayHelper VideoOverlayHelper
    {
      get { return videoOverlayHelper; }
      set { videoOverlayHelper = value; }
    }

    public SetupOverlayDlg()
    {
      InitializeComponent();
      // Runs after InitializeComponent so the DPI-scaled arc sizes replace the fixed designer
      // values.
      ScaleCameraDirectionGroupBox();
    }

    private void SetupOverlayDlg_Load(object sender, EventArgs e)
    {
      if (videoOverlayHelper == null)
        return;

      // NumericUpDown defaults to a range of 0 to 100, so the range is widened before
      // UpdateControls loads camera coordinates that may be negative or large.
      nudCamPosX.Minimum = -10000;
      nudCamPosX.Maximum = 10000;
      nudCamPosY.Minimum = -10000;
      nudCamPosY.Maximum = 10000;
      nudCamPosZ.Minimum = -10000;
      nudCamPosZ.Maximum = 10000;

      // Setting both limits to the current size makes the dialog non-resizable.
      MinimumSize = this.Size;
      MaximumSize = this.Size;

      UpdateControls(this);

      // Overrides the designer's index 2, so the step width starts at the second entry of the
      // selector's value list.
      bgiPosChangeSelector.SelectedValueIndex = 1;

      // All five notifications go to one handler, so any change made elsewhere re-reads every
      // value into the controls.
      videoOverlayHelper.ForceNewRendering += new EventHandler(videoOverlayHelper_ForceNewRendering);
      videoOverlayHelper.CameraLocationChanged += new EventHandler(videoOverlayHelper_ForceNewRendering);
      videoOverlayHelper.CameraDirectionChanged += new EventHandler(videoOverlayHelper_ForceNewRendering);
      videoOverlayHelper.FieldOfViewChanged += new EventHandler(videoOverlayHelper_ForceNewRendering);
      videoOverlayHelper.ScalingChanged += new EventHandler(videoOverlayHelper_ForceNewRendering);

      LocalizeControls();
    }

    private void LocalizeControls()
    {
      Text = Properties.Resources.titleSetupOverlayDlg;
      App.Manager.HelperMethods.Instance.LocalizeControl(this);
      btnOK.Text = App.Properties.Resources.btnOK;
    }

    /// <summary>
    /// Mirrors the helper's current state into every control; the catch swallows any failure,
    /// leaving the remaining controls unchanged. Setting a checkbox to a different state raises
    /// CheckedChanged, which writes the same flag back and commits.
    /// </summary>
    private void UpdateControls(object sender)
    {
      try
      {
        // The text box is rewritten unless it is the sender itself. The value is converted from
        // radians to degrees with one decimal, for example 0.7854 becomes 45.0.
        if (txtFieldOfView != sender)
          txtFieldOfView.Text = Math.Round(videoOverlayHelper.FieldOfView * 180.0f / (float)Math.PI, 1).ToString();

        float x, y, z;
        videoOverlayHelper.GetLocation(out x, out y, out z);           
        App.Manager.HelperMethods.UpdateNUDValue(nudCamPosX, (float)Math.Round(x, 2), nudCamPosZ_ValueChanged);
        App.Manager.HelperMethods.UpdateNUDValue(nudCamPosY, (float)Math.Round(y, 2), nudCamPosZ_ValueChanged);
        App.Manager.HelperMethods.UpdateNUDValue(nudCamPosZ, (float)Math.Round(z, 2), nudCamPosZ_ValueChanged);

        chkRenderLanes.Checked = videoOverlayHelper.RenderLanes;
        chkRenderStrings.Checked = videoOverlayHelper.RenderStrings;
        chkRenderGuideLines.Checked = videoOverlayHelper.RenderGuideLines;

        // Scaling
        videoOverlayHelper.GetScaling(out x, out y, out z);
        App.Manager.HelperMethods.UpdateNUDValue(nudScalingX, (float)Math.Round(x, 2), nudCamPosZ_ValueChanged);
        App.Manager.HelperMethods.UpdateNUDValue(nudScalingY, (float)Math.Round(y, 2), nudCamPosZ_ValueChanged);
        App.Manager.HelperMethods.UpdateNUDValue(nudScalingZ, (float)Math.Round(z, 2), nudCamPosZ_ValueChanged);

        // Object Position Mapping
        App.Manager.HelperMethods.UpdateNUDValue(nudObjectZPos, (float)Math.Round(videoOverlayHelper.ObjectZPosOffset, 2), nudObjectZPos_ValueChanged);
        App.Manager.HelperMethods.UpdateNUDValue(nudObjZoomFactor, (float)Math.Round(videoOverlayHelper.ObjectScalingFactor, 2), nudObjZoomFactor_ValueChanged);
      }
      catch { }
    }

    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);
    }

    private void videoOverlayHelper_ForceNewRendering(object sender, EventArgs e)
    {
      UpdateControls(sender);
    }

    private void btnDirection_Click(object sender, EventArgs e)
    {
      if (videoOverlayHelper == null)
        return;

      // CameraDirection is a look-at point, not a vector. S and N tilt by minus and plus delta
      // degrees, while W and E turn about Z by plus and minus delta degrees.
      float delta = bgiPosChangeSelector.SelectedValue;
      bool changed = false;

      if (sender == arcBtnS)
      {
        videoOverlayHelper.CameraDirectionChange = DriveViewMDXControl.CameraDirectionChange.LookDown;

        ChangeDirection(-delta, true);
        changed = true;
      }
      else if (sender == arcBtnN)
      {
        videoOverlayHelper.CameraDirectionChange = DriveViewMDXControl.CameraDirectionChange.LookUp;

        ChangeDirection(delta, true);
        changed = true;
      }
      else if (sender == arcBtnW)
      {
        videoOverlayHelper.CameraDirectionChange = DriveViewMDXControl.CameraDirectionChange.TurnRight;

        ChangeDirection(delta, false);
        changed = true;
      }
      else if (sender == arcBtnE)
      {
        videoOverlayHelper.CameraDirectionChange = DriveViewMDXControl.CameraDirectionChange.TurnLeft;

        ChangeDirection(-delta, false);
        changed = true;
      }

      if (changed)
        videoOverlayHelper.DirectionChanged = true;
    }

    private void ChangeDirection(float angle, bool elevation)
    {
      // Rotates the view vector from location to look-at point, so its length and the camera
      // location stay fixed.
      float Rad = (float)SmartFrame.Basic.BaseAngle.Deg2Rad(angle);
      Vector3 Dir = videoOverlayHelper.CameraDirection - videoOverlayHelper.CameraLocation;

      if (elevation)
      {
        // For elevation the vector is first turned about Z by minus its yaw so that it lies in the
        // XZ plane. It is then rotated about Y and turned back with the inverse matrix, so the
        // heading is unchanged.
        Matrix m = new Matrix();
        double yaw = Math.Atan2(Dir.Y, Dir.X);
        m.RotateZ((float)-yaw);
        Dir.TransformCoordinate(m);
        Matrix m2 = new Matrix();
        m2.RotateY(Rad);
        Dir.TransformCoordinate(m2);
        m.Invert();
        Dir.TransformCoordinate(m);
      }
      else
      {
        Matrix m = new Matrix();
        m.RotateZ(Rad);
        Dir.TransformCoordinate(m);
      }

      // Rounding to 5 decimals removes float residue. For example, turning (1,0,0) by 90° gives a
      // cosine near -4e-8, which becomes 0, so the result is (0,1,0).
      videoOverlayHelper.CameraDirection = Round(videoOverlayHelper.CameraLocation + Dir, 5);
    }

    private Vector3 Round(Vector3 v, int decimals)
    {
      v.X = (float)Math.Round(v.X, decimals);
      v.Y = (float)Math.Round(v.Y, decimals);
      v.Z = (float)Math.Round(v.Z, decimals);
      return v;
    }

    private void btnZoom_Click(object sender, EventArgs e)
    {
    }

    private void txtFieldOfView_TextChanged(object sender, EventArgs e)
    {
      if (videoOverlayHelper == null)
        return;

      // Parsing uses the current culture. Text that cannot be parsed, or that gives a value of
      // zero or less, is ignored, so partially typed input changes nothing.
      if (float.TryParse(txtFieldOfView.Text, out float fov))
      {
        fov = (float)(fov * Math.PI) / 180f;

        if (fov > 0)
        {
          videoOverlayHelper.FieldOfView = fov;
          CommitChanges();
        }
      }
    }

    private void btnSetToDefault_Click(object sender, EventArgs e)
    {
      videoOverlayHelper.SetToDefault();
      CommitChanges();
    }

    /// <summary>
    /// Shared by all three position boxes. It moves the look-at point by the same offset as the
    /// location so the viewing direction is kept. For example, with location Z 2, a new box value
    /// of 3 and look-at z 0, z becomes 0 - (2 - 3) = 1.
    /// </summary>
    private void nudCamPosZ_ValueChanged(object sender, EventArgs e)
    {
      float x = videoOverlayHelper.CameraDirection.X;
      float y = videoOverlayHelper.CameraDirection.Y;
      float z = videoOverlayHelper.CameraDirection.Z;

      if (sender == nudCamPosZ)
        z -= videoOverlayHelper.CameraLocation.Z - (float)nudCamPosZ.Value;
      else if (sender == nudCamPosY)
        y -= videoOverlayHelper.CameraLocation.Y - (float)nudCamPosY.Value;
      else if (sender == nudCamPosX)
        x -= videoOverlayHelper.CameraLocation.X - (float)nudCamPosX.Value;

      // While the look-at point changes, this handler is detached. This keeps UpdateControls from
      // refilling the boxes from the old location before SetLocation runs, if the setter raises
      // the event.
      videoOverlayHelper.CameraDirectionChanged -= new EventHandler(videoOverlayHelper_ForceNewRendering);
      videoOverlayHelper.CameraDirection = new Vector3(x, y, z);
      videoOverlayHelper.CameraDirectionChanged += new EventHandler(videoOverlayHelper_ForceNewRendering);

      videoOverlayHelper.SetLocation((float)nudCamPosX.Value, (float)nudCamPosY.Value, (float)nudCamPosZ.Value);

      CommitChanges();
    }

    private void SetupOverlayDlg_FormClosing(object sender, FormClosingEventArgs e)
    {
      if (videoOverlayHelper == null)
        return;

      // Removal works with new delegate instances because delegates with the same target and
      // method compare equal.
      videoOverlayHelper.ForceNewRendering -= new EventHandler(videoOverlayHelper_ForceNewRendering);
      videoOverlayHelper.CameraLocationChanged -= new EventHandler(videoOverlayHelper_ForceNewRendering);
      videoOverlayHelper.CameraDirectionChanged -= new EventHandler(videoOverlayHelper_ForceNewRendering);
      videoOverlayHelper.FieldOfViewChanged -= new EventHandler(videoOverlayHelper_ForceNewRendering);
      videoOverlayHelper.ScalingChanged -= new EventHandler(videoOverlayHelper_ForceNewRendering);
    }

    /// <summary>
    /// Only three checkboxes map to helper flags. The MeasLines and TriggerZones boxes also reach
    /// this handler and change no flag, but they still commit.
    /// </summary>
    private void chkRenderLineItems_CheckedChanged(object sender, EventArgs e)
    {
      if (sender == chkRenderLanes)
        videoOverlayHelper.RenderLanes = chkRenderLanes.Checked;

      if (sender == chkRenderGuideLines)
        videoOverlayHelper.RenderGuideLines = chkRenderGuideLines.Checked;     

      if (sender == chkRenderStrings)
        videoOverlayHelper.RenderStrings = chkRenderStrings.Checked;

      CommitChanges();
    }

    private void nudScaling_ValueChanged(object sender, EventArgs e)
    {
      videoOverlayHelper.SetScaling((float)nudScalingX.Value, (float)nudScalingY.Value, (float)nudScalingZ.Value);
      CommitChanges();
    }

    private void nudObjZoomFactor_ValueChanged(object sender, EventArgs e)
    {
      videoOverlayHelper.ObjectScalingFactor = (float)nudObjZoomFactor.Value;
      CommitChanges();
    }

    private void nudObjectZPos_ValueChanged(object sender, EventArgs e)
    {
      videoOverlayHelper.ObjectZPosOffset = (float)nudObjectZPos.Value;
      CommitChanges();
    }

    private void btnOK_Click(object sender, EventArgs e)
    {
      Close();
    }

    private void CommitChanges()
    {
      // DirectionChangeDelta is reset to zero before the changed flag is raised for the renderer.
      videoOverlayHelper.DirectionChangeDelta = 0;
      videoOverlayHelper.DirectionChanged = true;
    }

    /// <summary>
    /// Multiplies the designer's arc geometry by the application scaling factor. For example, at a
    /// factor of 1.5 the circle diameter becomes 135 and the gap angle 4.5.
    /// </summary>
    private void ScaleCameraDirectionGroupBox()
    {
      DPICalc dpi = new DPICalc(this);
      dpi.CheckUpdate();
      double appScalingFactor = dpi.AppScalingFactor;
      foreach (var anyControl in grpCameraDirection.Controls)
      {
        ArcButton aBtn = anyControl as ArcButton;
        if (aBtn != null)
        {
          aBtn.CircleDiameter = 90f * (float)appScalingFactor;
          aBtn.GapAngle = 3f * (float)appScalingFactor;
          aBtn.InnerRingWidth = 16f * (float)appScalingFactor;
          aBtn.OuterRingWidth = 20f * (float)appScalingFactor;
          aBtn.SymbolHeight = 8f * (float)appScalingFactor;
          aBtn.SymbolWidth = 10f * (float)appScalingFactor;
        }
      }
    }
  }
}
