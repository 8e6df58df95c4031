/*
 * A wizard page that, while shown, fills the location name from the loaded settings file, starts
 * the proxy manager and hides sensors in the 3D view. On leave it stops the proxy manager and
 * restores the sensor setting saved on entry. In tools mode it always reports Passed and names a
 * maintenance page, chosen by working mode, as its buddy.
 */
using System.Windows;
using System.Windows.Controls;
using SmartFrame.Modules.View.TMEMConfigurator.ToolWizard;
using SmartFrame.WPF.Controls;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
	/// <summary>
	/// Interaction logic for IWCommunicationCheckList.xaml
	/// </summary>
	public partial class IWCommunicationCheckList : WizardPage
	{
		private View_TMEMConfigurator Master;
		public IWCommunicationCheckList(View_TMEMConfigurator Master)
		{
			this.Master = Master;

			InitializeComponent();

			KeyText = TMEMConfigurator.Properties.Resources.str_IWCCheckList_KeyText;
			Title = TMEMConfigurator.Properties.Resources.str_IWCCheckList_Title;
			Subtitle = TMEMConfigurator.Properties.Resources.str_IWCCheckList_Subtitle;
		}

		public override System.Type Buddy(IWizardConfigMode configMode)
		{
			if (configMode is ToolsMode)
			{
				// Railway maps to the topology maintenance page; Road and any other working mode
				// fall through to the Ethernet maintenance page.
				switch (Master.contextIW.EMWorkingMode)
				{
					case TISF.TISFConfiguration.WorkingMode.Railway:
						return typeof(IWCommunicationTopology_Maintenance);
					
					default:
					case TISF.TISFConfiguration.WorkingMode.Road:
						return typeof(ToolWizard.TWEthernet_Maintenance);
				}
			}
			return null;
		}
		public override NavigationStatus Status
		{
			get
			{
				Wizard wizard = Root as Wizard;
				// Root must be a Wizard here, because the cast result is used without a null
				// check.
				if (wizard.ConfigMode is ToolsMode)
					return NavigationStatus.Passed;
				return base.Status;
			}
		}
		public override void OnPageEnter()
		{
			try
			{
				LocationName.Init(Master.settings.TISFFile, Master.settings.TISF.Location.Description);
				Master.TMIBProxyManager.Init(false, false, false);
				base.OnPageEnter();
			}
			finally
			{
				// Runs even when initialization throws, so the sensor setting is always saved
				// before it is hidden and OnPageLeave can restore it.
				setShowSensors = Master.settings.ShowSensors;
				Master.settings.ShowSensors = false;
				Master.form.MDXControl.Invalidate();
			}
		}
		public override void OnPageLeave()
		{
			try
			{
				Master.TMIBProxyManager.Deinit();
				base.OnPageLeave();
			}
			finally
			{
				// Restores the value saved in OnPageEnter, then redraws so the view shows it
				// again.
				Master.settings.ShowSensors = setShowSensors;
				Master.form.MDXControl.Invalidate();
			}
		}

		bool setShowSensors = true;
	}
}
