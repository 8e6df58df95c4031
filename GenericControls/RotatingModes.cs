/*
 * Declares only the two rotation modes, Manual and Auto.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace SmartFrame.WPF.Controls
{
    public enum RotatingModes { Manual, Auto };
}
