/*
 * Wizard page for the configurator's results step. The constructor stores the master view, builds
 * the XAML, then fills key text, title and subtitle from localized resources. OnPageEnter only
 * defers to the base page.
 */
using SmartFrame.WPF.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    public partial class IWResults : WizardPage 
    {
        View_TMEMConfigurator Master;

        public IWResults(View_TMEMConfigurator Master)
        {
            this.Master = Master;
            // InitializeComponent comes before the text assignments, so the page's XAML content
            // exists before its captions are set.
            InitializeComponent();
            KeyText = SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_IWResults_KeyText;
            Title = SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_IWResults_Title;
            Subtitle = SmartFrame.Modules.View.TMEMConfigurator.Properties.Resources.str_IWResults_Subtitle;
        }

        public override void OnPageEnter()
        {
            base.OnPageEnter();
        }        
    }
}
