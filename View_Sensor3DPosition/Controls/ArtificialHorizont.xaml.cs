/*
 * Shows a requested and a current orientation side by side, each as a 3D viewport with degree
 * readouts and coloured status flags. SetRequested and SetCurrent only store angles; SetCurrent
 * also sets the per-axis states. Nothing on screen changes until Update runs, which writes the
 * text, moves each orthographic camera and sets each yaw rotation and flag brush. Reset clears
 * both alignments, so the next Update shows "not available". The current yaw is always marked not
 * available, and its flag is hidden.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using SmartFrame.Basic;
using SmartFrame.Util;

namespace SmartFrame.Modules.View.Sensor3DPosition.Controls
{
  public partial class ArtificialHorizont : UserControl
  {
    public enum FlagStates
    {
      NOT_AVAILABLE,
      OK,
      NOT_OK,
      ACCEPTABLE
    }

    /// <summary>
    /// Null means no value has been set since the last Reset. Update then shows the not-available
    /// text and a default camera.
    /// </summary>
    private YawPitchRoll requestedAlignment { get; set; }
    private YawPitchRoll currentAlignment { get; set; }

    public FlagStates yawState { get; set; }
    public FlagStates pitchState { get; set; }
    public FlagStates rollState { get; set; }

    /// <summary>
    /// Has an entry for every FlagStates value, because Update indexes it directly. A new enum
    /// value needs a brush here, or the indexer throws KeyNotFoundException.
    /// </summary>
    public static Dictionary<FlagStates, Brush> FlagPalette = new Dictionary<FlagStates, Brush>
        {
            { FlagStates.NOT_AVAILABLE, Brushes.LightGray },
            { FlagStates.OK, Brushes.Green },
            { FlagStates.NOT_OK, Brushes.Red },
            { FlagStates.ACCEPTABLE, Brushes.Yellow }
        };

    public ArtificialHorizont()
    {
      InitializeComponent();

      lblPitch.Content = SmartFrame.Modules.View.Sensor3DPosition.Properties.Resources.str_Pitch + " [" + HMIUnitConverter.angleConverterDeg.UnitText + "]";
      lblRoll.Content = SmartFrame.Modules.View.Sensor3DPosition.Properties.Resources.str_Roll + " [" + HMIUnitConverter.angleConverterDeg.UnitText + "]";
      lblYaw.Content = SmartFrame.Modules.View.Sensor3DPosition.Properties.Resources.str_Azimuth + " [" + HMIUnitConverter.angleConverterDeg.UnitText + "]";

      // SetCurrent always marks yaw as not available, so this flag stays hidden even though Update
      // still sets its brush.
      flagYaw.Visibility = System.Windows.Visibility.Hidden;

      Reset();
      // Runs after Reset, so both sides start with the not-available text, default cameras, a 180
      // degree yaw rotation and road lines at 135.
      Update(true);
    }

    public void Reset()
    {
      requestedAlignment = null;
      currentAlignment = null;
    }

    public void SetRequested(double yaw, double pitch, double roll)
    {
      if (requestedAlignment == null)
        requestedAlignment = new YawPitchRoll();

      // The requested side has no per-axis state, so a NaN angle is shown as 0 rather than as not
      // available.
      requestedAlignment.Yaw.Deg = double.IsNaN(yaw) ? 0 : yaw;
      requestedAlignment.Pitch.Deg = double.IsNaN(pitch) ? 0 : pitch;
      requestedAlignment.Roll.Deg = double.IsNaN(roll) ? 0 : roll;
    }

    public void SetCurrent(double yaw, double pitch, double roll)
    {
      if (currentAlignment == null)
        currentAlignment = new YawPitchRoll();

      // The yaw argument is never stored, so the current yaw reading and flag always show not
      // available.
      yawState = FlagStates.NOT_AVAILABLE;

      if (double.IsNaN(pitch))
      {
        currentAlignment.Pitch.Deg = 0;
        pitchState = FlagStates.NOT_AVAILABLE;
      }
      else
      {
        currentAlignment.Pitch.Deg = pitch;
        pitchState = FlagStates.OK;
      }

      if (double.IsNaN(roll))
      {
        currentAlignment.Roll.Deg = 0;
        rollState = FlagStates.NOT_AVAILABLE;
      }
      else
      {
        currentAlignment.Roll.Deg = roll;
        rollState = FlagStates.OK;
      }
    }

    public void Update(bool requestedToo)
    {
      if (requestedToo)
      {
        if (requestedAlignment == null)
        {
          reqPitch.Text = SmartFrame.Modules.View.Sensor3DPosition.Properties.Resources.str_NotAvailable;
          reqRoll.Text = SmartFrame.Modules.View.Sensor3DPosition.Properties.Resources.str_NotAvailable;
          reqYaw.Text = SmartFrame.Modules.View.Sensor3DPosition.Properties.Resources.str_NotAvailable;
        }
        else
        {
          reqPitch.Text = HMIUnitConverter.angleConverterDeg.ConvertToString(requestedAlignment.Pitch);
          reqRoll.Text = HMIUnitConverter.angleConverterDeg.ConvertToString(requestedAlignment.Roll);
          reqYaw.Text = HMIUnitConverter.angleConverterDeg.ConvertToString(requestedAlignment.Yaw);
        }

        // A null alignment gives the default camera at (0, 0, 100).
        UpdateCameraAlignment(requestedViewport.Camera as OrthographicCamera, requestedAlignment);

        if (requestedRotation.Rotation is AxisAngleRotation3D aar_r)
          aar_r.Angle = 180 + (requestedAlignment == null ? 0 : requestedAlignment.Yaw.Deg);

        // Moves the road lines with the camera height. At zero pitch Y is 0, giving 135. At a
        // pitch of 90 degrees the mapped angle is 90, so Y is 100 and the lines start at 255.
        leftRoadBorder.Y1 = midRoad.Y1 = rightRoadBorder.Y1 = 135 + 1.2 * ((OrthographicCamera)requestedViewport.Camera).Position.Y;
      }     // end if (requestedToo)

      // This guard keeps the next three lines from reading a null currentAlignment, because each
      // of them then takes the not-available branch.
      if (currentAlignment == null)
        pitchState = rollState = yawState = FlagStates.NOT_AVAILABLE;

      currPitch.Text = (pitchState == FlagStates.NOT_AVAILABLE) ? SmartFrame.Modules.View.Sensor3DPosition.Properties.Resources.str_NotAvailable : HMIUnitConverter.angleConverterDeg.ConvertToString(currentAlignment.Pitch);
      currRoll.Text = (rollState == FlagStates.NOT_AVAILABLE) ? SmartFrame.Modules.View.Sensor3DPosition.Properties.Resources.str_NotAvailable : HMIUnitConverter.angleConverterDeg.ConvertToString(currentAlignment.Roll);
      currYaw.Text = (yawState == FlagStates.NOT_AVAILABLE) ? SmartFrame.Modules.View.Sensor3DPosition.Properties.Resources.str_NotAvailable : HMIUnitConverter.angleConverterDeg.ConvertToString(currentAlignment.Yaw);

      UpdateCameraAlignment(currentViewport.Camera as OrthographicCamera, currentAlignment);

      if (currentRotation.Rotation is AxisAngleRotation3D aar_c)
        aar_c.Angle = 180 + (currentAlignment == null ? 0 : currentAlignment.Yaw.Deg);

      // Yaw is ignored here. Both OK gives OK; either NOT_OK gives NOT_OK; otherwise either
      // NOT_AVAILABLE gives NOT_AVAILABLE, and anything left gives ACCEPTABLE.
      FlagStates stateAll = FlagStates.OK;

      if (rollState != FlagStates.OK || pitchState != FlagStates.OK)
      {
        if (rollState == FlagStates.NOT_OK || pitchState == FlagStates.NOT_OK)
          stateAll = FlagStates.NOT_OK;
        else
        {
          if (rollState == FlagStates.NOT_AVAILABLE || pitchState == FlagStates.NOT_AVAILABLE)
            stateAll = FlagStates.NOT_AVAILABLE;
          else
            stateAll = FlagStates.ACCEPTABLE;
        }
      }

      flagAll.Background = FlagPalette[stateAll];
      flagYaw.Background = FlagPalette[yawState];
      flagRoll.Background = FlagPalette[rollState];
      flagPitch.Background = FlagPalette[pitchState];
    }     // end Update()

    /// <summary>
    /// Maps roll to a display angle with the sign reversed and a steeper response near zero. 45
    /// gives -78.75, 90 gives -90, -45 gives 78.75 and 180 gives -180. Values beyond ±180 are
    /// clamped.
    /// </summary>
    private double GetAHRollAngle(double a)
    {
      if (System.Math.Abs(a) > 180)
      {
        if (a > 0)
          return 180;
        else
          return -180;
      }

      a /= 90;

      if (a > 0)
      {
        a--;
        return -90 * (1 + a * a * a);
      }
      else
      {
        a++;
        return 90 * (1 - a * a * a);
      }
    }     // end GetAHRollAngle()

    /// <summary>
    /// Maps pitch with a steeper response near zero: 45 gives 67.5, 90 gives 90, -45 gives -67.5,
    /// and 180 returns to 0. Values beyond ±180 are clamped.
    /// </summary>
    private double GetAHPitchAngle(double a)
    {
      if (System.Math.Abs(a) > 180)
      {
        if (a > 0)
          return 180;
        else
          return -180;
      }

      a /= 90;

      if (a > 0)
      {
        a--;
        return 90 * (1 - a * a);
      }
      else
      {
        a++;
        return 90 * (a * a - 1);
      }
    }     // end GetAHPitchAngle()

    /// <summary>
    /// Places the camera on a circle of radius 100 in the Y-Z plane, always looking at the origin,
    /// and sets the up vector from the mapped roll.
    /// </summary>
    private void UpdateCameraAlignment(OrthographicCamera Camera, YawPitchRoll ypr)
    {
      if (Camera == null) return;

      if (ypr == null)
      {
        Camera.Position = new Point3D(0, 0, 100);
        Camera.LookDirection = new Vector3D(0, 0, -100);
        Camera.UpDirection = new Vector3D(0, 100, 0);

        return;
      }

      var pitch = System.Math.Sin(BaseAngle.Deg2Rad(GetAHPitchAngle(ypr.Pitch.Deg)));
      var py = 100 * pitch;
      // With a pitch of 45, the mapped angle is 67.5, so the camera sits at about (0, 92.4, 38.3).
      var pz = 100 * System.Math.Cos(BaseAngle.Deg2Rad(GetAHPitchAngle(ypr.Pitch.Deg)));

      Camera.Position = new Point3D(0, py, pz);
      Camera.LookDirection = new Vector3D(0, -py, -pz);

      var roll = System.Math.Sin(BaseAngle.Deg2Rad(GetAHRollAngle(ypr.Roll.Deg)));
      var ry = 100 * roll;
      var rz = 100 * System.Math.Cos(BaseAngle.Deg2Rad(GetAHRollAngle(ypr.Roll.Deg)));

      // Past ±90 the mapped pitch swings back toward the horizon, so 135 maps to 67.5 again. The
      // up vector is negated so that the picture turns over.
      if (System.Math.Abs(ypr.Pitch.Deg) > 90)
      {
        rz *= -1;
        ry *= -1;
      }

      Camera.UpDirection = new Vector3D(-ry, rz, 0);
    }     // end UpdateCameraAlignment()
  }     // end of class ArtificialHorizont
}     // end of namespace SmartFrame.Modules.View.Sensor3DPosition.Controls
