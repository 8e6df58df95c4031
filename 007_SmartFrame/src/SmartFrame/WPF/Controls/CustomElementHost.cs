using System.Windows.Forms.Integration;

namespace SmartFrame.WPF.Controls
{
    /// <summary>
    /// Hosts a WPF element in a Windows Forms control.
    /// </summary>
    public class CustomElementHost : ElementHost
    {
    }
}
