/*
 * Angles are stored in radians and also read and written in degrees, and subclasses restrict or
 * wrap the stored value into a range. NormalizedAngle does this in its Rad setter. A window
 * exactly 360° wide wraps any value into it, and a narrower window throws for values outside it.
 * Angle180180 and Angle9090 fix those windows. The static IsInInterval helpers put angle
 * differences through Angle180180 so that comparisons work across the ±180° seam, and they return
 * -1, 0 or 1.
 */
using System;

namespace SmartFrame.Basic {

  [Serializable()]
  public class BaseAngle {

    public BaseAngle()
    {
    }

    public virtual double Rad { get; set; }

    public double Deg {
      get { return Rad2Deg(Rad); }
      set { Rad = Deg2Rad(value); }
    }

    public int IsInInterval(BaseAngle Ref, double diffDeg) { return IsInInterval(Ref,diffDeg,this); }
    public int IsInInterval(BaseAngle lower, BaseAngle upper) { return IsInInterval(lower,upper,this); }

    public static double Deg2Rad(double deg) {
      return deg * Math.PI / 180.0;
    }
    public static double Rad2Deg(double x) {
      return x * 180.0 / Math.PI;
    }

    /// <summary>
    /// Builds a centre and half-width from the two bounds and then defers to the centre-based
    /// overload. Example: lower 170°, upper -170° gives upper &lt; lower, so the centre is 0 + 180
    /// = 180° and the half-width is Angle180180(-350) = 10°. A value of 175° then has delta -5° and
    /// returns 0.
    /// </summary>
    public static int IsInInterval(BaseAngle lower, BaseAngle upper, BaseAngle value) {
      double upperAngle = new Angle180180(upper.Deg).Deg;
      double lowerAngle = new Angle180180(lower.Deg).Deg;

      Angle180180 Ref = new Angle180180((lowerAngle + upperAngle) / 2.0 + (upperAngle >= lowerAngle ? 0.0 : 180.0));

      return BaseAngle.IsInInterval(Ref, new Angle180180(upperAngle - Ref.Deg).Deg, value);
    }

    /// <summary>
    /// Returns 0 inside the interval, -1 below it and 1 above it. A half-width of 180° or more
    /// covers the whole circle, and a negative one matches nothing, so 1 is returned.
    /// </summary>
    public static int IsInInterval(BaseAngle Ref, double diffDeg, BaseAngle value) {
      if(diffDeg >= 180.0) return 0;
      if(diffDeg <    0.0) return 1;

      double delta = new Angle180180(value.Deg - Ref.Deg).Deg;

      if(delta < -diffDeg) return -1;
      if(delta >  diffDeg) return 1;

      return 0;
    }

    /// <summary>
    /// Compares only the stored radians, so angles of different subclasses with equal Rad are
    /// equal, and two nulls are equal.
    /// </summary>
    public static bool operator == (BaseAngle a, BaseAngle b) { return a?.Rad == b?.Rad; }
    public static bool operator != (BaseAngle a, BaseAngle b) { return a?.Rad != b?.Rad; }

    public override bool Equals(object obj)         { return this.Rad ==  (obj as BaseAngle)?.Rad; }
    public override int  GetHashCode()              { return Rad.GetHashCode(); }
  }

  [Serializable()]
  public class Angle : BaseAngle {

    public Angle() : base()
    {
    }

    public Angle(double degrees) : base() { Deg = degrees; }
  }

  [Serializable()]
  public class NormalizedAngle : Angle {

    public NormalizedAngle() : this(0.0, 0.0, 360.0) {}
    public NormalizedAngle(double degrees) : this(degrees, 0.0, 360.0) {}
    public NormalizedAngle(double min, double max) : this(0.0, min, max) {}
    /// <summary>
    /// Min and Max must be assigned before Deg, because the Rad setter reads them to wrap or check
    /// the value.
    /// </summary>
    public NormalizedAngle(double degrees, double min, double max) : base()
    {
      Min = min; Max = max;

      Deg = degrees;
    }

    public double Min { get; set; }
    public double Max { get; set; }

    /// <summary>
    /// The range counts as full when Max - Min equals 360 according to CalcUtil.isEqual.
    /// </summary>
    private bool isFull { get { return CalcUtil.isEqual(Max - Min, 360.0); } }

    public override double Rad {
      get
      {
        return base.Rad;
      }

      // For a full range, infinite, NaN or very distant inputs (more than 1000 turns beyond a
      // bound) become the midpoint; other inputs are shifted by 2π until they fall within the
      // bounds. Example: 190° in a -180..180 window becomes -170°. Both bounds are inclusive.
      set
      {
        double upper = Deg2Rad(Max);
        double lower = Deg2Rad(Min);

        if(isFull) {
          const double PI2 = Math.PI * 2.0;

          if (double.IsInfinity(value) || double.IsNaN(value) || value > upper + 1000.0 * PI2 || value < lower - 1000.0 * PI2) value = (upper + lower) / 2.0;

          while(value > upper) value -= PI2;
          while(value < lower) value += PI2;
        }
        else if(value > upper || value < lower) throw new System.ArgumentOutOfRangeException(string.Format("Angle {0}[°] out of range <{1}:{2}>.", Rad2Deg(value), Min, Max));

        base.Rad = value;
      }
    }
  }
  
  [Serializable()]
  public class Angle180180 : NormalizedAngle
  {
    public Angle180180() : base(-180,180.0) {}
    public Angle180180(double degrees) : base(degrees,-180,180.0) {}
  }

  [Serializable()]
  public class Angle9090 : NormalizedAngle
  {
    public Angle9090() : base(-90.0,90.0) {}
    public Angle9090(double degrees) : base(degrees,-90.0,90.0) {}
  }
}
