using SmartFrame.App.Module.IO;
using SmartFrame.App.View;

namespace SmartFrame.App.Module
{
    /// <summary>
    /// Module that shows its data in a form. The module manager docks the form in the main
    /// window; UpdateView hands new data to UpdateUI on the form's thread.
    /// </summary>
    public abstract class ViewModule : IOModule
    {
        protected SmartFrameForm window;

        public ViewModule(SmartFrameForm form)
        {
            window = form;
        }

        public SmartFrameForm Window => window;

        protected abstract void UpdateUI(object sender, DataEventArgs e);

        protected void UpdateView(object sender, DataEventArgs e)
        {
            if (window == null || window.IsDisposed)
            {
                return;
            }
            if (window.InvokeRequired)
            {
                if (window.IsHandleCreated)
                {
                    window.BeginInvoke(new NewDataEventHandler(UpdateUI), sender, e);
                }
                return;
            }
            UpdateUI(sender, e);
        }
    }
}
