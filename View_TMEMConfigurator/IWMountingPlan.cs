using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// Wizard page of the mounting plan; the installation and maintenance variants derive from it.
    /// </summary>
    public abstract class IWMountingPlan : WizardPage
    {
        protected View_TMEMConfigurator Master;

        protected abstract bool isToolWizard { get; }

        public IWMountingPlan(View_TMEMConfigurator Master)
        {
            this.Master = Master;
            KeyText = Properties.Resources.str_IWMountingPlan_KeyText;
            Title = Properties.Resources.str_IWMountingPlan_Title;
            Subtitle = Properties.Resources.str_IWMountingPlan_Subtitle;
        }

        public override void Dispose()
        {
            Master = null;
            base.Dispose();
        }
    }
}
