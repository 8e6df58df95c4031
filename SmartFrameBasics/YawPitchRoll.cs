/*
 * Holds yaw, pitch and roll as three angles, each kept in the -180..180° window.
 */
using System;

namespace SmartFrame.Basic {
  [Serializable()]
  public class YawPitchRoll
  {
    public Angle180180 Yaw { get; set;}
    public Angle180180 Pitch { get; set;}
    public Angle180180 Roll { get; set;}

    public YawPitchRoll()
    {
      Yaw = new Angle180180();
      Pitch = new Angle180180();
      Roll = new Angle180180();
    }

    /// <summary>
    /// Writes the degrees with one decimal each, separated by semicolons and using the current
    /// culture's number format, for example "10.0;-5.5;0.0".
    /// </summary>
    public override string ToString()
    {
      return string.Format("{0};{1};{2}", Yaw.Deg.ToString("F1"), Pitch.Deg.ToString("F1"), Roll.Deg.ToString("F1"));
    }

    public static YawPitchRoll CreateDeg(double yaw, double pitch, double roll)
    {
      YawPitchRoll ret = new YawPitchRoll();

      ret.Yaw   = new Angle180180(yaw);
      ret.Pitch = new Angle180180(pitch);
      ret.Roll  = new Angle180180(roll);

      return ret;
    }

    /// <summary>
    /// The radians go through each angle's Rad setter, so out-of-window values are wrapped, just as
    /// in CreateDeg.
    /// </summary>
    public static YawPitchRoll CreateRad(double yaw, double pitch, double roll)
    {
      YawPitchRoll ret = new YawPitchRoll();

      ret.Yaw.Rad   = yaw;
      ret.Pitch.Rad = pitch;
      ret.Roll.Rad  = roll;

      return ret;
    }

    /// <summary>
    /// Empty is one shared instance with settable angles, so any change made through it is seen by
    /// all users.
    /// </summary>
    public static YawPitchRoll Empty = new YawPitchRoll();
  }
}
