using System.Windows.Forms;
using SmartFrame.App.Settings.Module.View;

namespace SmartFrame.Modules.View.TMStatisticViewer.TMStatisticViewerControls
{
    /// <summary>
    /// Base of the viewer's tab controls: a row of control groups at the top (flpControls) and the
    /// viewer settings shared by all tabs.
    /// </summary>
    public class TMStatViewControl : UserControl
    {
        protected TMStatisticViewerSettings settings;
        protected FlowLayoutPanel flpControls;

        public TMStatViewControl()
        {
            flpControls = new FlowLayoutPanel();
            flpControls.Dock = DockStyle.Top;
            flpControls.AutoSize = true;
            flpControls.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            flpControls.Name = "flpControls";
            Controls.Add(flpControls);
        }

        public virtual void SetSettings(TMStatisticViewerSettings settings)
        {
            this.settings = settings;
        }

        public virtual void ClearData()
        {
        }
    }
}
