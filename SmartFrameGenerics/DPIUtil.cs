/*
 * Adds an extension method on the WinForms Screen that asks Windows for a monitor's DPI through
 * native User32 and Shcore calls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace SmartFrame.Generic
{
  public static class DPIUtil
  {
    /// <summary>
    /// The member order gives Effective 0, Angular 1 and Raw 2, and these values are passed
    /// straight to GetDpiForMonitor.
    /// </summary>
    public enum DpiType
    {
      Effective,
      Angular,
      Raw
    }

    [DllImport("User32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr MonitorFromPoint([In] System.Drawing.Point pt, [In] uint dwFlags);

    [DllImport("Shcore.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr GetDpiForMonitor([In] IntPtr hmonitor, [In] DpiType dpiType, out uint dpiX, out uint dpiY);

    /// <summary>
    /// Finds the monitor from a point one pixel inside the screen's top-left corner and returns
    /// only the horizontal DPI. The vertical value is discarded.
    /// </summary>
    public static uint GetDpi(this Screen screen, DpiType dpiType)
    {
        uint dpi, _ = 0;
        GetDpiForMonitor(MonitorFromPoint(new System.Drawing.Point(screen.Bounds.Left+1, screen.Bounds.Top+1), 2), dpiType, out dpi, out _);
        return dpi;
    }
  }
}
