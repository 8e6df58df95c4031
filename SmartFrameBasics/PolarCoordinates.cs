/*
 * Holds a range plus two angles kept in the -180..180° window.
 */
using System;

namespace SmartFrame.Basic {
  [Serializable()]
  public class PolarCoordinates {
    public double    Range     { get; set;}
    public Angle180180 XYRotation { get; set;}
    public Angle180180 Tilt      { get; set;}

    public PolarCoordinates()
    {
      XYRotation = new Angle180180();
      Tilt = new Angle180180();
    }

    public static PolarCoordinates CreateDeg(double range, double xyRotation = 0.0, double tilt = 0.0) {
      PolarCoordinates ret = new PolarCoordinates();

      ret.Range     = range;
      ret.XYRotation= new Angle180180(xyRotation);
      ret.Tilt      = new Angle180180(tilt);

      return ret;
    }

    /// <summary>
    /// The radians go through the Rad setter of the existing instances, so they are wrapped the
    /// same way as degrees.
    /// </summary>
    public static PolarCoordinates CreateRad(double range, double xyRotation = 0.0, double tilt = 0.0) {
      PolarCoordinates ret = new PolarCoordinates();

      ret.Range     = range;
      ret.XYRotation.Rad= xyRotation;
      ret.Tilt.Rad      = tilt;

      return ret;
    }

    /// <summary>
    /// Empty is one shared instance, and its properties are settable, so every reference to it sees
    /// any change made through it.
    /// </summary>
    public static PolarCoordinates Empty = new PolarCoordinates();
  }
}
