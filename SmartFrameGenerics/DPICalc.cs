/*
 * Tracks the DPI of the screen that holds a WinForms control and exposes scale factors between
 * 96-DPI units and pixels. The values start at 96 DPI with a factor of 1 and change only when
 * CheckUpdate is called.
 */
using SmartFrame.Generic.Interfaces;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;

namespace SmartFrame.Generic
{
  public class DPICalc : IDpiScaling
  {
    private const double RefDPIValue = 96.0d;
    private Control control;
    private double currentDPIValue = RefDPIValue;
    private double currentAppScaleFactor = 1.0d;

    public DPICalc(Control ctrl)
    {
      this.control = ctrl;
    }

    public double DpiScalingToPixel
    {
        // At 144 DPI this gives 144 / 96 = 1.5, and DpiScalingToUnit gives the inverse, about
        // 0.667.
        get => currentDPIValue / RefDPIValue;
    }

    public double DpiScalingToUnit
    {
        get => RefDPIValue / currentDPIValue;
    }

    public double AppScalingFactor
    {
        get => currentAppScaleFactor;
    }

    public Transform ToPixel
    {
        get => new ScaleTransform(DpiScalingToPixel, DpiScalingToPixel);
    }

    public Transform ToUnit
    {
        get => new ScaleTransform(DpiScalingToUnit, DpiScalingToUnit);
    }

    /// <summary>
    /// Reads the angular DPI and returns true only when it differs from the stored value. The
    /// application factor comes from the effective DPI and is refreshed only on such a change.
    /// </summary>
    public bool CheckUpdate()
    {
      Screen screen = Screen.FromControl(this.control);
      uint screenDpiValue = screen.GetDpi(DPIUtil.DpiType.Angular);
      if (screenDpiValue == currentDPIValue)
      {
        return false;
      }

      currentAppScaleFactor = screen.GetDpi(DPIUtil.DpiType.Effective) / RefDPIValue;

      currentDPIValue = screenDpiValue;
      return true;

    }
  }
}
