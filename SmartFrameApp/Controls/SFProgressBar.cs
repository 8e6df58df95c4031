using System.Windows.Forms;

namespace SmartFrame.App.Controls
{
    /// <summary>
    /// Progress bar that batch helpers fill from their worker threads.
    /// </summary>
    public class SFProgressBar : ProgressBar
    {
    }
}
