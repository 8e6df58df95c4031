using System.Windows.Controls;

namespace SmartFrame.App.Module.HW
{
    /// <summary>
    /// WPF element that stands for the connection state of one hardware channel in a status view;
    /// the view reacts to its mouse events (e.g. a double-click).
    /// </summary>
    public class HWConnectionState : Control
    {
    }
}
