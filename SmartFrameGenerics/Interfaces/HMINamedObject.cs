/*
 * Mouse-event handler delegate for HMI execution, and an interface exposing a read-only HMI name.
 */
using System.Windows.Forms;
using System.Windows.Input;

namespace SmartFrame.Generic.Interfaces
{
    public delegate void HMIExecutionHandler(object sender, System.Windows.Forms.MouseEventArgs e);

    public interface HMINamedObject
    {
        string HMIName { get; }
    }
}
