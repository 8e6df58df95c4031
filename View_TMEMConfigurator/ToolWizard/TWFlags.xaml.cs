/*
 * Flags page of the tool wizard that keeps the master view and takes its key text, title and
 * subtitle from the resource strings.
 */
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.WPF.Controls;
using System.Windows.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator.ToolWizard
{
    public partial class TWFlags : WizardPage
    {
        private View_TMEMConfigurator Master;

        public TWFlags(View_TMEMConfigurator Master)
        {
            this.Master = Master;

            // The XAML content is loaded before the captions are assigned.
            InitializeComponent();
            KeyText = Properties.Resources.str_TWFlags_Key;
            Title = Properties.Resources.str_TWFlags_Title;
            Subtitle = Properties.Resources.str_TWFLags_Subtitle;
        }
    }
}
