/*
 * Provides the two variants of the complete-installation wizard step: one used in tools mode and
 * one used during installation. Each variant's Buddy names the page type that takes its place when
 * the wizard switches config mode. The tools variant always allows navigation. The installation
 * variant uses the base status except when the wizard is in tools mode.
 */
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
	public class IWMAssCompleteInstallation_Maintenance : IWMAssCompleteInstallation
	{
		/// <summary>
		/// Marks this variant as the tools-wizard page; the installation variant returns false.
		/// </summary>
		protected override bool isToolWizard { get { return true; } }

		public override Type Buddy(SmartFrame.WPF.Controls.IWizardConfigMode configMode)
		{
			// Only installation mode has a counterpart; for any other mode there is no page to
			// swap in.
			if (configMode is InstallationMode) return typeof(IWMAssCompleteInstallation_Installation);
			return null;
		}

		public IWMAssCompleteInstallation_Maintenance(View_TMEMConfigurator Master) : base(Master) { }

		public override SmartFrame.WPF.Controls.NavigationStatus Status
		{
			get { return SmartFrame.WPF.Controls.NavigationStatus.ok; }
		}
	}

	public class IWMAssCompleteInstallation_Installation : IWMAssCompleteInstallation
	{
		protected override bool isToolWizard { get { return false; } }

		public override Type Buddy(SmartFrame.WPF.Controls.IWizardConfigMode configMode)
		{
			// In tools mode this page maps to the relays maintenance page, not to its own
			// maintenance twin.
			if (configMode is ToolsMode) return typeof(IWRelays_Maintenance);
			return null;
		}

		public IWMAssCompleteInstallation_Installation(View_TMEMConfigurator Master) : base(Master) { }

		public override SmartFrame.WPF.Controls.NavigationStatus Status
		{
			get
			{
				// Outside tools mode the base decides; in tools mode navigation is always allowed.
				if (!((Root as SmartFrame.WPF.Controls.Wizard).ConfigMode is ToolsMode)) return base.Status;
				return SmartFrame.WPF.Controls.NavigationStatus.ok;
			}
		}
	}
}
