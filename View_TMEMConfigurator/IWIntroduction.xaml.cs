/*
 * Drives the wizard's first page, where the user either selects an existing settings file or
 * starts a new one, and picks the working mode through radio buttons. OnPageEnter resets state and
 * restores the choices from Master.contextIW. OnPageLeaving validates the choice through the
 * settings loader and rolls the context back when it refuses. OnPageLeave commits the mode and any
 * loaded settings. The PageChanging handler may redirect the navigation target based on how
 * complete the settings are. The settingsToUse cache is shared by all of these; it is cleared on
 * entering the page and on a search click so the next check reloads.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SmartFrame.WPF.Controls;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System.IO;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.App.Manager;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
	public partial class IWIntroduction : WizardPage
	{
		/// <summary>
		/// Re-entry guard: while the PageChanging handler calls requestPage, any nested
		/// PageChanging event passes straight through instead of redirecting again.
		/// </summary>
		bool isInChanging = false;
		View_TMEMConfigurator Master;
		/// <summary>
		/// Settings returned by the loader; while non-null, ensureValidSettings skips the loader,
		/// and the value is passed to Commit when leaving.
		/// </summary>
		TISFSettings settingsToUse = null;

		public IWIntroduction(View_TMEMConfigurator Master)
		{
			this.Master = Master;
			this.InitializeComponent();
			this.KeyText = Properties.Resources.str_IWIntroduction_KeyText;
			this.Title = Properties.Resources.str_IWIntroduction_Title;
			this.Subtitle = Properties.Resources.str_IWIntroduction_Subtitle;
			this.fileSelector.Init(FileUtil.RelativePath(Master.settings.TISFFile), null);
			this.fileSelector.searchButton.Click += searchButton_Click;
			ShowHelp.FileName = EMCONSTS.VIDEOFILENAME_INTRODUCTION;
			ShowHelp.ActionHook += new EventHandler(ShowHelp_ActionHook);
			ShowHelp.ErrorHook += new System.IO.ErrorEventHandler(ShowHelp_ErrorHook);
		}

		public override void Dispose()
		{
			// Removing a newly created delegate works because delegate equality compares target
			// and method.
			ShowHelp.ActionHook -= new EventHandler(ShowHelp_ActionHook);
			ShowHelp.ErrorHook -= new System.IO.ErrorEventHandler(ShowHelp_ErrorHook);
			this.fileSelector.searchButton.Click -= searchButton_Click;
			Master = null;
			base.Dispose();
		}

		/// <summary>
		/// Clears SaveToFile and the cache so ensureValidSettings asks the loader again using the
		/// current input; on success, shows the resulting file as a relative path and advances.
		/// </summary>
		void searchButton_Click(object sender, RoutedEventArgs e)
		{
			Master.contextIW.SaveToFile = string.Empty;
			settingsToUse = null;
			if (ensureValidSettings())
			{
				fileSelector.Input.Text = FileUtil.RelativePath(Master.contextIW.SaveToFile);
                OnNext();
			}
		}

		public override NavigationStatus Status
		{
			get
			{
				if ((base.Status == NavigationStatus.Completed) && (Master.contextIW != null) && (Master.contextIW.Started))
				{
					return NavigationStatus.Started; //allow to stay on the next button
				}
				return base.Status;
			}
		}

		public override void OnPageEnter()
		{
			Master.contextIW.Started = false;
			Root.isFirstPage = true;
			settingsToUse = null;
			(Master as ISettingsLoader).Prepare();
			ShowHelp.Visibility = Master.settings.ShowWizardHelp && ShowHelp.ValidHelp ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
			(Root as Wizard).ContextHelp += OnContextHelp;
			(Root as Wizard).PageChanging += IWIntroduction_PageChanging;
			rbiSel.IsChecked = Master.contextIW.WorkMode == WContext.WorkModes.Select;
			rbiNew.IsChecked = Master.contextIW.WorkMode == WContext.WorkModes.New;
			base.OnPageEnter();
			fileSelector.Input.Text = string.IsNullOrEmpty(Master.contextIW.SaveToFile) ? string.Empty : FileUtil.RelativePath(Master.contextIW.SaveToFile);
			// In Select mode with no file in the context, falls back to the file stored in the
			// settings.
			if ((Master.contextIW.WorkMode == WContext.WorkModes.Select) && String.IsNullOrEmpty(fileSelector.Input.Text))
			{
				fileSelector.Input.Text = FileUtil.RelativePath(Master.settings.TISFFile);
			}
			// In forDefMode the page list is rebuilt for the loaded settings' mode, then the
			// wizard jumps to a page chosen from their completeness and the last page type.
			if (Master.contextIW.forDefMode)
			{
				selectModeMenu(this);
				InstallationWizardFactory.GoToPage(Root, GetCompletnessForPageSelection(Master.settings.TISF), Master.settings.WizardLastPageType);
			}
		}

		/// <summary>
		/// Rebuilds the page list for the current working mode while keeping this page instance at
		/// index 0. If index 0 is not of this page's type, the rebuilt list is left as
		/// SetConfiguration produced it.
		/// </summary>
		void selectModeMenu(IWizardPage pageToKeep)
		{
			Wizard root = Root as Wizard;
			if (root != null)
			{
				if ((pageToKeep != null) && (root.Descendants[0].GetType() == pageToKeep.GetType()))
				{
					root.Descendants.RemoveAt(0);
				}
				else
				{
					pageToKeep = null;
				}
				root.SetConfiguration((int)(Master.contextIW.forDefMode ? Master.settings.TISF.Configuration.workingMode : Master.contextIW.EMWorkingMode));
				if (pageToKeep != null)
				{
					// Any page of the same type that the rebuild placed first is disposed and
					// replaced by the kept instance before the pages are re-initialised.
					if (root.Descendants[0].GetType() == pageToKeep.GetType())
					{
						root.Descendants[0].Dispose();
						root.Descendants.RemoveAt(0);
					}
					root.Descendants.Insert(0, pageToKeep);
					root.InitDescendants();
				}
			}
		}

		/// <summary>
		/// In SuperEasyMode, every stage from LocationNotDefined through MountingPlanNotAdjusted
		/// maps to LanesNotDefined; for example, SensorsNotDefined becomes LanesNotDefined. Other
		/// modes and stages are returned unchanged.
		/// </summary>
		TISFSettings.CompletenessStages GetCompletnessForPageSelection(TISFSettings tisf)
		{
			TISFSettings.CompletenessStages completenesStage = tisf.Completeness;
			if (tisf.Configuration.workingMode == TISFConfiguration.WorkingMode.SuperEasyMode)
			{
				switch (completenesStage)
				{
					case TISFSettings.CompletenessStages.LocationNotDefined:
					case TISFSettings.CompletenessStages.OverlayNotDefined:
					case TISFSettings.CompletenessStages.SensorsNotDefined:
					case TISFSettings.CompletenessStages.CoverageNotChecked:
					case TISFSettings.CompletenessStages.MountingPlanNotAdjusted:
						return TISFSettings.CompletenessStages.LanesNotDefined;
				}
			}

			return completenesStage;
		}

		public override void OnPageLeave()
		{
			Root.isFirstPage = false;
			(Root as Wizard).ContextHelp -= OnContextHelp;
			(Root as Wizard).PageChanging -= IWIntroduction_PageChanging;
			if (rbiNew.IsChecked.Value)
			{
				Master.settings.TISFConfiguration.workingMode = TISFConfiguration.WorkingMode.EasyMode; //new mode accept EasyMode config
			}
			// The base leave runs before Commit, which receives the chosen work mode and the
			// cached settings (possibly null).
			base.OnPageLeave();
			(Master as ISettingsLoader).Commit(getMode(), settingsToUse);
		}

		public override bool OnPageLeaving()
		{
			bool canMove = false;
			try
			{
				// The chosen mode and absolute path are written into the context before
				// validation, because the loader reads them; the originals are kept for rollback.
				TISFConfiguration.WorkingMode originalEmMode = Master.contextIW.EMWorkingMode;
				string originalSaveToFile = Master.contextIW.SaveToFile;
				Master.contextIW.EMWorkingMode = this.getEMMode();
				Master.contextIW.SaveToFile = FileUtil.GetAbsolutePath(fileSelector.Input.Text);
				IWizard root = Root;
				// Validation is needed only when the app is not shutting down and askForSave or
				// saveAtCancel is set; base.OnPageLeaving must also agree.
				canMove = (root.isAppDown || !(root.askForSave || root.saveAtCancel) || this.ensureValidSettings()) && base.OnPageLeaving();
				if (!canMove)
				{
					Master.contextIW.EMWorkingMode = originalEmMode;
					Master.contextIW.SaveToFile = originalSaveToFile;
				}
			}
			catch
			{
				// After an exception, canMove stays false and both the file and the cache are
				// cleared.
				Master.contextIW.SaveToFile = null;
				settingsToUse = null;
			}
			finally
			{
				// The page list is rebuilt whether or not the move succeeds; the buttons are
				// refreshed only when staying on this page.
				selectModeMenu(this);
				if (!canMove)
				{
					(Root as Wizard)?.updateButtons();
				}
			}
			return canMove;
		}

		bool IWIntroduction_PageChanging(object sender, Wizard.PageChangingEventArgs e)
		{
			// Returning true lets the requested change proceed; false means this handler has
			// already requested another page.
			if (isInChanging || (Master.contextIW == null) || Master.contextIW.forDefMode || (e.SourcePage != this))
			{
				return true;
			}

			bool superEasyMode = false;
			if (Master.contextIW.EMWorkingMode == TISFConfiguration.WorkingMode.SuperEasyMode)
			{
				superEasyMode = true;
			}
			TISFSettings tisfUse = (settingsToUse != null) ? settingsToUse : Master.settings.TISF;
			if (superEasyMode)
			{
				IWizardPage page = getNext(this);
				if ((page != null) && page.Equals(e.TargetPage))
				{
					// In SuperEasyMode, a plain step to the next page is allowed when there are no
					// sensors or the first sensor has a blank serial number.
					if ((tisfUse.Sensors.Count == 0) || string.IsNullOrWhiteSpace(tisfUse.Sensors.Values.First().SerialNumber))
					{
						return true;
					}
				}
			}
			TISFSettings.CompletenessStages completeness = GetCompletnessForPageSelection(tisfUse);
			// The default redirect target is the SensorsNotDefined page when the mode value is 0,
			// and otherwise the OverlayNotDefined page.
			Type pageType = InstallationWizardFactory.getPageType((int)Master.contextIW.EMWorkingMode == 0 ? TISFSettings.CompletenessStages.SensorsNotDefined : TISFSettings.CompletenessStages.OverlayNotDefined);
			if (completeness == TISFSettings.CompletenessStages.LocationNotDefined)
			{
				return true;
			}
			if (completeness == TISFSettings.CompletenessStages.OverlayNotDefined)
			{
				pageType = InstallationWizardFactory.getPageType(completeness);
			}
			if (pageType == e.TargetPage.GetType())
			{
				return true;
			}
			try
			{
				this.isInChanging = true;
				IWizardPage pageWankerConstruction = Root.findPageOfType(pageType);
				// Falls back to the next page when the target page is absent or not completed.
				if ((pageWankerConstruction == null) || (pageWankerConstruction.Status != NavigationStatus.Completed))
				{
					pageWankerConstruction = getNext(this);
				}
				Root.requestPage(pageWankerConstruction);
			}
			finally
			{
				this.isInChanging = false;
			}
			// Cancels the original change, since requestPage has already been issued.
			return false;
		}

		public override bool canFinalize
		{
			get { return false; }
		}

		WContext.WorkModes getMode()
		{
			return rbiSel.IsChecked.Value ? WContext.WorkModes.Select : WContext.WorkModes.New;
		}

		/// <summary>
		/// rbiNewSEM takes precedence over rbiNew; with neither checked, the context's current mode
		/// is kept.
		/// </summary>
		TISFConfiguration.WorkingMode getEMMode()
		{
			if (rbiNewSEM.IsChecked.Value)
			{
				return TISFConfiguration.WorkingMode.SuperEasyMode;
			}
			if (rbiNew.IsChecked.Value)
			{
				return TISFConfiguration.WorkingMode.EasyMode;
			}
			return Master.contextIW.EMWorkingMode;
		}

		/// <summary>
		/// With a cached result, only its working mode is adopted. Otherwise the loader gets the
		/// mode, EM mode and raw input text, and may fill settingsToUse and SaveToFile. Success
		/// with null settings still counts as failure.
		/// </summary>
		bool ensureValidSettings()
		{
			if (settingsToUse != null)
			{
				Master.contextIW.EMWorkingMode = settingsToUse.Configuration.workingMode;
				return true;
			}
			if (!(Master as ISettingsLoader).EnsureValidSettings(getMode(), getEMMode(), fileSelector.Input.Text, ref settingsToUse))
			{
				return false;
			}
			// Shows the context's SaveToFile as it is, without the relative conversion used on
			// search.
			fileSelector.Input.Text = Master.contextIW.SaveToFile;
			if (settingsToUse == null)
			{
				return false;
			}
			Master.contextIW.EMWorkingMode = settingsToUse.Configuration.workingMode;
			return true;
		}

		void OnContextHelp(object sender, EventArgs e)
		{
			try
			{
				// Any exception from showing the help is swallowed, so context help cannot break
				// the wizard.
				ShowHelp.DoShowHelp(); //Show the help
			}
			catch (Exception)
			{
			}
		}

		private void OnshNeverShowAgainChanged(object sender, RoutedEventArgs e)
		{
			// Help stays enabled while the never-show-again box is unchecked.
			Master.settings.ShowWizardHelp = !ShowHelp.NeverShowAgain;
		}

		void ShowHelp_ActionHook(object sender, EventArgs e)
		{
			(Root as Wizard).Topmost = false;
		}

		void ShowHelp_ErrorHook(object sender, System.IO.ErrorEventArgs e)
		{
			// A missing video file produces a message naming the file; any other error uses its
			// own message. Both are reported as warnings.
			FileNotFoundException specException = e.GetException() as FileNotFoundException;
			string message = specException != null ? String.Format(Properties.Resources.str_ShowHelp_VideoFileNotFound, specException.FileName) : e.GetException().Message;
			SmartFrame.App.Manager.ErrorManager.Instance.HandleError(message, SwitchLevel.Warning);
		}
	}
}
