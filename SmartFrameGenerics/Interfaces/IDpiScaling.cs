using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;

namespace SmartFrame.Generic.Interfaces
{
    public interface IDpiScaling
    {
        /// <summary>
        /// Factors between device-independent units and physical pixels, plus an app-wide scale.
        /// </summary>
        double DpiScalingToPixel { get; }

        double DpiScalingToUnit { get; }

        double AppScalingFactor { get; }

        Transform ToPixel { get; }

        Transform ToUnit { get; }
    }
}
