/*
 * An abstract base for background workers that keeps the configurator view and reaches its
 * communication helper through it; Dispose drops the view, so ComHelper returns null afterwards.
 */
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;

namespace SmartFrame.Modules.View.TMEMConfigurator.AutoDetect.Worker
{
    public abstract class EasyModeBackgroundWorker : BaseBackgroundWorker
    {
        protected View_TMEMConfigurator Master { get; private set; }
        protected CommunicationHelper ComHelper => Master?.communicationHelper;

        public EasyModeBackgroundWorker(View_TMEMConfigurator master)
        {
            Master = master;
        }

        protected override void Dispose(bool disposing)
        {
            Master = null;
            base.Dispose(disposing);
        }
    }
}
