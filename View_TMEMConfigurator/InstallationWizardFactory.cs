/*
 * Builds and shows the installation wizard window for a View_TMEMConfigurator owner. It connects
 * the window's events to handlers on that owner and on a fresh IWContext, and restores the
 * window's size and position from the owner's settings. Create stores the new context on the owner
 * before the window is built, so the window setup, the handlers and the error cleanup can all
 * reach it. GoToPage and its two helpers choose which page to open, either from a remembered page
 * type or from a CompletenessStages value, by searching the wizard's page tree. getMenu returns
 * the ordered menu entries for one of two working modes; some entries depend on a protection check
 * or on an internal flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using SmartFrame.App.Forms;
using SmartFrame.App.Manager;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.WPF.Controls;
using SmartFrame.Modules.View.TMEMConfigurator.InstallationWizard;
using static SmartFrame.Modules.View.TMEMConfigurator.TISF.TISFSettings;
using SmartFrame.App.Manager.Helper;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using SmartFrame.Modules.View.TMEMConfigurator.ToolWizard;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using static SmartFrame.Modules.View.TMEMConfigurator.TISF.TISFConfiguration;
using Type = System.Type;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
  /// <summary>
  /// Holds no state of its own. Every method works only through its arguments, the owner's members
  /// and the static MainForm and ProtectionHelper instances.
  /// </summary>
  internal static class InstallationWizardFactory
  {
    /// <summary>
    /// Shortcut for starting a new configuration: New work mode, forDefMode false, no file name and
    /// no preselected config mode.
    /// </summary>
    public static Wizard Create(
      View_TMEMConfigurator Master) => InstallationWizardFactory.Create(Master, WContext.WorkModes.New, false, null);

    /// <summary>
    /// Returns the shown wizard. If any step throws, it returns null after the error is reported
    /// and whatever was already set up is closed. When wizardMode is given, it is passed to
    /// SelectConfigMode only after both config modes have been added.
    /// </summary>
    public static Wizard Create(
      View_TMEMConfigurator Master,
      WContext.WorkModes defMode,
      bool forDefMode,
      string fileName,
      Type wizardMode = null)
    {
      // Declared outside the try so that the catch block can tell whether the window had already
      // been constructed when the exception occurred.
      Wizard master = null;
      try
      {
        // The device manager is reset first, before any context or window exists.
        Master.DeviceManager.ResetAtWizardStart();
        // Replaces any previous context on the owner. The Owner assignment, the
        // ConfigurationChanged and CheckChanges subscriptions below and the catch block all read
        // Master.contextIW, so this assignment must come before them.
        Master.contextIW = new IWContext(Master, defMode, forDefMode, fileName);
        master = new Wizard(Resources.str_IWizard_Title, Master);
        // The owner's form is told about the new window before its modes, handlers and geometry
        // are set.
        Master.form.Wizard_Created(master);
        master.Owner = Master.contextIW.Owner;
        // The two config modes are registered in this order. SelectConfigMode below can only
        // choose a mode after it has been added.
        master.AddConfigMode(new InstallationMode());
        master.AddConfigMode(new ToolsMode());
        if (null != wizardMode)
          master.SelectConfigMode(wizardMode);
        master.Closing += new CancelEventHandler(Master.OnWizardClosing);
        master.Closed += new System.EventHandler(Master.InstallationWizard_Closed);
        master.SaveState += new System.EventHandler(Master.RequestSaveState);
        master.ConfigurationChanged += new System.Windows.Controls.SelectionChangedEventHandler(Master.contextIW.ConfigurationChangedHandler);
        master.CheckChanges += new Wizard.CheckChangesHandler(Master.contextIW.CheckChanges);
        master.UndoRedo += new UndoRedoEventHandler(Master.OnUndoRedo);
        master.KeyDown += new System.Windows.Input.KeyEventHandler(Master.OnWizardKeyDown);
        // Subscribing adds a delegate that points at this window to the main form's event. The
        // main form therefore holds a reference to the window for as long as the subscription
        // stays.
        MainForm.Instance.ApplicationClosing += new MainForm.ApplicationClosingEventHandler(master.ApplicationClosing);
        master.PageOpened += new Wizard.PageOpenedHandler(Master.OnWizardPageOpened);
        // Geometry comes from the owner's saved settings. MinWidth is set afterwards and WPF gives
        // it precedence over Width, so a saved width of 450 opens the window 600 units wide.
        master.Height = Master.settings.WizardHeight;
        master.Width = Master.settings.WizardWidth;
        master.Left = Master.settings.WizardLeft;
        master.Top = Master.settings.WizardTop;
        master.MinWidth = 600.0;
        // A WPF window shown modelessly from a Windows Forms application needs this call to get
        // keyboard input such as text entry and tab navigation.
        ElementHost.EnableModelessKeyboardInterop(master);
        // Makes the form's native handle the Win32 owner, so the wizard stays above the form and
        // is hidden with it when the form is minimized.
        new WindowInteropHelper(master).Owner = Master.form.Handle;
        master.updateButtons();
        master.setOwner(Master.form);
        // The cast gives null the static type ICollection<int>, which decides the overload if
        // several could accept null.
        Master.ResetDeviceProxies((ICollection<int>) null);
        Master.TMIBProxyManager.ConnectionCtrl.RemoveOldUnkownSerials = true;
        // Raises a StateUpdate undo/redo event tagged "Wizard" by hand, with the new window as
        // sender. The owner's undo/redo handling therefore runs once before the window is shown,
        // on the same handler that the UndoRedo subscription uses later.
        Master.OnUndoRedo(master, new UndoRedoEventArgs(UndoRedoEventArgs.UndoRedoCommands.StateUpdate, "Wizard"));
        // Show is modeless and returns at once, so Create returns while the window stays open.
        // Closing is then handled by the Closing and Closed subscriptions.
        master.Show();
        return master;
      }
      catch (System.Exception ex)
      {
        // Any exception during setup, including one thrown by Show, is reported with the
        // wizard-initialisation error text, and Create then returns null.
        ErrorManager.Exception(ex, Resources.str_IWCatalog_ErrorInitWizard);
        // If the window exists, its own close() is called. If only a context exists, the owner's
        // Closed handler is called directly, with Master as sender and null event args.
        if (master != null)
          master.close();
        else if (Master.contextIW != null)
          Master.InstallationWizard_Closed(Master, null);
      }
      return null;
    }

    /// <summary>
    /// Prefers the page of lastPageType and falls back to the page that getPageType maps from cs.
    /// If neither search finds a page, requestPage is called with null. Every exception is caught
    /// and ignored, including the NullReferenceException from a null iW or a null Root, so the
    /// method never throws.
    /// </summary>
    public static void GoToPage(IWizard iW, CompletenessStages cs, Type lastPageType)
    {
      IWizardPage iWizardPage = null;
      try
      {
        iWizardPage = InstallationWizardFactory.findPageOfType(iW, lastPageType);
        if (iWizardPage == null)
          iWizardPage = InstallationWizardFactory.findPageOfType(iW, InstallationWizardFactory.getPageType(cs));
        // A found page whose status is Editing or Locked is skipped in favour of what its getNext
        // returns, with the page passed to itself. Example: cs = SensorsNotDefined and no page of
        // lastPageType, so the IWSensors page is found; if it is Editing, its next page is
        // requested instead.
        if (iWizardPage != null && (iWizardPage.Status == NavigationStatus.Editing || iWizardPage.Status == NavigationStatus.Locked))
          iWizardPage = iWizardPage.getNext(iWizardPage);
        iW.requestPage(iWizardPage);
      }
      catch
      {
      }
    }

    /// <summary>
    /// Searches from the wizard's root page. A null Root throws here; only GoToPage catches that.
    /// </summary>
    public static IWizardPage findPageOfType(IWizard iW, Type t)
    {
      return iW.Root.findPageOfType(t);
    }

    /// <summary>
    /// CoverageNotChecked and StatisticNotDefined both map to IWStatistics. Any value not listed,
    /// including a value added to the enum later, falls through to IWLanesZones.
    /// </summary>
    public static System.Type getPageType(CompletenessStages cs)
    {
      switch (cs)
      {
        case CompletenessStages.CoverageNotChecked:
          return typeof (IWStatistics);
        case CompletenessStages.LocationNotDefined:
          return typeof (IWMap);
        case CompletenessStages.OverlayNotDefined:
          return typeof (IWOverlay);
        case CompletenessStages.SensorsNotDefined:
          return typeof (IWSensors);
        case CompletenessStages.StatisticNotDefined:
          return typeof (IWStatistics);
        case CompletenessStages.TriggerNotDefined:
          return typeof (IWTriggers);
        case CompletenessStages.MountingPlanNotAdjusted:
          return typeof (IWMountingPlan);
        case CompletenessStages.ConnectionsNotDefined:
          return typeof (IWServerConfigInfo);
        case CompletenessStages.DeviceIDsNotAssigned:
          return typeof (IWCommunicationTestProtocol);
        case CompletenessStages.SensorsNotTuned:
          return typeof (IWMAssCompleteInstallation);
        default:
          return typeof (IWLanesZones);
      }
    }

    /// <summary>
    /// Only SuperEasyMode gets its own list; every other WorkingMode value gets the easy-mode list.
    /// internalMode is passed to both builders, but only the super-easy builder reads it.
    /// </summary>
    public static System.Collections.Generic.List<MenuDscr> getMenu(WorkingMode mode, bool internalMode = false)
    {
      return (mode == WorkingMode.SuperEasyMode) ? getMenuSuperEasyMode(internalMode) : getMenuEasyMode(internalMode);
    }

    /// <summary>
    /// Entries are added in display order. An entry without a page type, and IWIntroduction, gets 0
    /// as its integer; each page after it gets 1. internalMode is not read here.
    /// </summary>
    private static System.Collections.Generic.List<MenuDscr> getMenuEasyMode(bool internalMode = false)
    {
      System.Collections.Generic.List<MenuDscr> menuDscrList = new System.Collections.Generic.List<MenuDscr>();
      menuDscrList.Add(new MenuDscr(typeof (IWIntroduction), Resources.str_IWIntroduction_KeyText, 0, false));
      menuDscrList.Add(new MenuDscr(Resources.str_IWSitePlanCatalog_KeyText, 0, false));
      menuDscrList.Add(new MenuDscr(typeof (IWMap_Installation), Resources.str_IWConfiguration_KeyText, 1, false));
      menuDscrList.Add(new MenuDscr(typeof (IWOverlay_Installation), Resources.str_IWOverlay_KeyText, 1, false));
      menuDscrList.Add(new MenuDscr(typeof (IWLanesZones_Installation), Resources.str_IWLanesZones_KeyText, 1, false));
      menuDscrList.Add(new MenuDscr(typeof (IWZones_Installation), Resources.str_IWZones_KeyText, 1, false));
      menuDscrList.Add(new MenuDscr(typeof (IWSensors_Installation), Resources.str_IWSensors_KeyText, 1, false));
      menuDscrList.Add(new MenuDscr(typeof (IWTMIB_Installation), Resources.str_TWTMIB_Key, 1, false));
      menuDscrList.Add(new MenuDscr(typeof (IWTriggers_Installation), Resources.str_IWTriggers_KeyText, 1, false));
      menuDscrList.Add(new MenuDscr(typeof (IWStatistics_Installation), Resources.str_IWStatistics_KeyText, 1, false));
      menuDscrList.Add(new MenuDscr(typeof (IWConfirmation_Installation), Resources.str_IWCoverage_KeyText, 1, false));
      menuDscrList.Add(new MenuDscr(typeof (IWMountingPlan_Installation), Resources.str_IWMountingPlan_KeyText, 1, false));
      menuDscrList.Add(new MenuDscr(Resources.str_IWCommunicationCatalog_KeyText, 0, false));
      // These pages are left out when IsSyvilinCustomer returns true. The surrounding entries are
      // added either way, so each group keeps its header even when some of its pages are hidden.
      if (!ProtectionHelper.Instance.IsSyvilinCustomer())
        menuDscrList.Add(new MenuDscr(typeof (IWServerConfigInfo), Resources.str_IWServerConfigInfo_KeyText, 1, false));
      menuDscrList.Add(new MenuDscr(typeof(IWCommunicationTopology_Installation), Resources.str_IWCTopology_KeyText, 1, false));
      menuDscrList.Add(new MenuDscr(typeof (IWCommunicationTestProtocol_Installation), Resources.str_IWCTest_KeyText, 1, false));
      menuDscrList.Add(new MenuDscr(Resources.str_IWMountingAssCatalog_KeyText, 0, false));
      menuDscrList.Add(new MenuDscr(typeof (IWMAssSensorValidation_Installation), Resources.str_IWMAssSensorValidation_Key, 1, false));
      menuDscrList.Add(new MenuDscr(typeof (IWMAssFinetuning), Resources.str_IWMADataRecording_KeyText, 1, false));
      menuDscrList.Add(new MenuDscr(typeof (IWMAssCompleteInstallation_Installation), Resources.str_IWMAssCompleteInstallation_Key, 1, false));
      // From this header to the end of the list, the last argument is true; every entry before it
      // passes false.
      menuDscrList.Add(new MenuDscr(Resources.str_TWEnvironmentCatalog_KeyText, 0, true));
      menuDscrList.Add(new MenuDscr(typeof (IWLanesZones_Maintenance), Resources.ctxMenu_IWLanesZones, 1, true));
      menuDscrList.Add(new MenuDscr(typeof (IWZones_Maintenance), Resources.str_IWZones_KeyText, 1, true));
      // Each protected block calls the check again instead of storing its result. It is called six
      // times per build, and the list stays consistent only if every call returns the same answer.
      if (!ProtectionHelper.Instance.IsSyvilinCustomer())
      {
        menuDscrList.Add(new MenuDscr(typeof (TWPolygones_Maintenance), Resources.ctxMenu_TWPolygons, 1, true));
        menuDscrList.Add(new MenuDscr(typeof (IWMountingPlan_Maintenance), Resources.ctxMenu_IWMountingAss, 1, true));
        menuDscrList.Add(new MenuDscr(typeof (IWOverlay_Maintenance), Resources.str_IWBackground_KeyText, 1, true));
        menuDscrList.Add(new MenuDscr(typeof (TWCoordinateSystem_Maintenance), Resources.ctxMenu_TWCoordSystem, 1, true));
      }
      menuDscrList.Add(new MenuDscr(Resources.str_TWSensorsCatalog_KeyText, 0, true));
      menuDscrList.Add(new MenuDscr(typeof (IWSensors_Maintenance), Resources.ctxMenu_IWSensors, 1, true));
      menuDscrList.Add(new MenuDscr(typeof (IWRelays_Maintenance), Resources.ctxMenu_TWRelays, 1, true));
      menuDscrList.Add(new MenuDscr(typeof (IWTriggers_Maintenance), Resources.ctxMenu_IWTriggers, 1, true));
      menuDscrList.Add(new MenuDscr(typeof (IWStatistics_Maintenance), Resources.ctxMenu_IWStatistics, 1, true));
      menuDscrList.Add(new MenuDscr(typeof (IWMAssSensorValidation_Maintenance), Resources.ctxMenu_IWSensorValidation, 1, true));
      menuDscrList.Add(new MenuDscr(typeof (TWParameters_Maintenance), Resources.ctxMenu_TWParameters, 1, true));
      menuDscrList.Add(new MenuDscr(typeof (TWEKTSDG_Maintenance), Resources.ctxMenu_TWEKTSDG, 1, true));
      menuDscrList.Add(new MenuDscr(Resources.str_TWCommunicationCatalog_KeyText, 0, true));
      menuDscrList.Add(new MenuDscr(typeof(IWCommunicationTopology_Maintenance), Resources.ctxMenu_IWTopology, 1, true));
      // When the check returns true, this communication group keeps only topology and Ethernet.
      if (!ProtectionHelper.Instance.IsSyvilinCustomer())
        menuDscrList.Add(new MenuDscr(typeof (TWCommunication_Maintenance), Resources.ctxMenu_TWCommunication, 1, true));
      menuDscrList.Add(new MenuDscr(typeof (TWEthernet_Maintenance), Resources.ctxMenu_TWEthernet, 1, true));
      if (!ProtectionHelper.Instance.IsSyvilinCustomer())
        menuDscrList.Add(new MenuDscr(typeof (TWRS485Settings_Maintenance), Resources.str_TWRS485Settings_Title, 1, true));
      menuDscrList.Add(new MenuDscr(Resources.str_TWAncillaryCatalog_KeyText, 0, true));
      menuDscrList.Add(new MenuDscr(typeof (TWSimulation_Maintenance), Resources.ctxMenu_TWSimulation, 1, true));
      // Cameras appear only in this list; the super-easy list has no camera entry.
      if (!ProtectionHelper.Instance.IsSyvilinCustomer())
        menuDscrList.Add(new MenuDscr(typeof (TWCameras_Maintenance), Resources.ctxMenu_Cameras, 1, true));
      menuDscrList.Add(new MenuDscr(typeof(IWTMIB_Maintenance), Resources.str_TWTMIB_Key, 1, true));
      if (!ProtectionHelper.Instance.IsSyvilinCustomer())
      {
        menuDscrList.Add(new MenuDscr(typeof (TWDebugRecorder_Maintenance), Resources.ctxMenu_DebugRecorderStart, 1, true));
        menuDscrList.Add(new MenuDscr(typeof (TWRTC_Maintenance), Resources.ctxMenu_IWRTC, 1, true));
      }
      // Closes the ancillary group in both lists, reusing the coverage text from the installation
      // side.
      menuDscrList.Add(new MenuDscr(typeof (IWConfirmation_Maintenance), Resources.str_IWCoverage_KeyText, 1, true));
      return menuDscrList;
    }

    /// <summary>
    /// Places the communication group right after the introduction and before the site plan. There
    /// are no protection checks here, so every listed maintenance page is always included, while
    /// RS485 and camera entries are absent. The last argument turns true at the environment header,
    /// as in the easy-mode list.
    /// </summary>
    private static System.Collections.Generic.List<MenuDscr> getMenuSuperEasyMode(bool internalMode = false)
    {
      System.Collections.Generic.List<MenuDscr> menuDscrList = new System.Collections.Generic.List<MenuDscr>();
      menuDscrList.Add(new MenuDscr(typeof (IWIntroduction), Resources.str_IWIntroduction_KeyText, 0, false));
      menuDscrList.Add(new MenuDscr(Resources.str_IWCommunicationCatalog_KeyText, 0, false));
      menuDscrList.Add(new MenuDscr(typeof (IWServerConfigInfo), Resources.str_IWServerConfigInfo_KeyText, 1, false));
      // With internalMode false, the installation communication group holds only server
      // configuration and the test protocol.
      if (internalMode)
        menuDscrList.Add(new MenuDscr(typeof(IWCommunicationTopology_Installation), Resources.str_IWCTopology_KeyText, 1, false));
      menuDscrList.Add(new MenuDscr(typeof (IWCommunicationTestProtocol_Installation), Resources.str_IWCTest_KeyText, 1, false));
      menuDscrList.Add(new MenuDscr(Resources.str_IWSitePlanCatalog_KeyText, 0, false));
      menuDscrList.Add(new MenuDscr(typeof (IWMap_Installation), Resources.str_IWConfiguration_KeyText, 1, false));
      menuDscrList.Add(new MenuDscr(typeof (IWOverlay_Installation), Resources.str_IWOverlay_KeyText, 1, false));
      menuDscrList.Add(new MenuDscr(typeof (IWLanesZones_Installation), Resources.str_IWLanesZones_KeyText, 1, false));
      menuDscrList.Add(new MenuDscr(typeof (IWZones_Installation), Resources.str_IWZones_KeyText, 1, false));
      menuDscrList.Add(new MenuDscr(typeof (IWSensors_Installation), Resources.str_IWSensors_KeyText, 1, false));
      menuDscrList.Add(new MenuDscr(typeof (IWTMIB_Installation), Resources.str_TWTMIB_Key, 1, false));
      menuDscrList.Add(new MenuDscr(typeof (IWTriggers_Installation), Resources.str_IWTriggers_KeyText, 1, false));
      menuDscrList.Add(new MenuDscr(typeof (IWStatistics_Installation), Resources.str_IWStatistics_KeyText, 1, false));
        menuDscrList.Add(new MenuDscr(typeof (IWConfirmation_Installation), Resources.str_IWCoverage_KeyText, 1, false));
      menuDscrList.Add(new MenuDscr(typeof (IWMountingPlan_Installation), Resources.str_IWMountingPlan_KeyText, 1, false));
      menuDscrList.Add(new MenuDscr(Resources.str_IWMountingAssCatalog_KeyText, 0, false));
      menuDscrList.Add(new MenuDscr(typeof (IWMAssSensorValidation_Installation), Resources.str_IWMAssSensorValidation_Key, 1, false));
      menuDscrList.Add(new MenuDscr(typeof (IWMAssFinetuning), Resources.str_IWMADataRecording_KeyText, 1, false));
      menuDscrList.Add(new MenuDscr(typeof (IWMAssCompleteInstallation_Installation), Resources.str_IWMAssCompleteInstallation_Key, 1, false));
      menuDscrList.Add(new MenuDscr(Resources.str_TWEnvironmentCatalog_KeyText, 0, true));
      menuDscrList.Add(new MenuDscr(typeof (IWLanesZones_Maintenance), Resources.ctxMenu_IWLanesZones, 1, true));
      menuDscrList.Add(new MenuDscr(typeof (IWZones_Maintenance), Resources.str_IWZones_KeyText, 1, true));
      menuDscrList.Add(new MenuDscr(typeof (TWPolygones_Maintenance), Resources.ctxMenu_TWPolygons, 1, true));
      menuDscrList.Add(new MenuDscr(typeof (IWMountingPlan_Maintenance), Resources.ctxMenu_IWMountingAss, 1, true));
      menuDscrList.Add(new MenuDscr(typeof (IWOverlay_Maintenance), Resources.str_IWBackground_KeyText, 1, true));
      menuDscrList.Add(new MenuDscr(typeof (TWCoordinateSystem_Maintenance), Resources.ctxMenu_TWCoordSystem, 1, true));
      menuDscrList.Add(new MenuDscr(Resources.str_TWSensorsCatalog_KeyText, 0, true));
      menuDscrList.Add(new MenuDscr(typeof (IWSensors_Maintenance), Resources.ctxMenu_IWSensors, 1, true));
      menuDscrList.Add(new MenuDscr(typeof (IWRelays_Maintenance), Resources.ctxMenu_TWRelays, 1, true));
      menuDscrList.Add(new MenuDscr(typeof (IWTriggers_Maintenance), Resources.ctxMenu_IWTriggers, 1, true));
      menuDscrList.Add(new MenuDscr(typeof (IWStatistics_Maintenance), Resources.ctxMenu_IWStatistics, 1, true));
      menuDscrList.Add(new MenuDscr(typeof (IWMAssSensorValidation_Maintenance), Resources.ctxMenu_IWSensorValidation, 1, true));
      menuDscrList.Add(new MenuDscr(typeof (TWParameters_Maintenance), Resources.ctxMenu_TWParameters, 1, true));
      menuDscrList.Add(new MenuDscr(typeof (TWEKTSDG_Maintenance), Resources.ctxMenu_TWEKTSDG, 1, true));
      menuDscrList.Add(new MenuDscr(Resources.str_TWCommunicationCatalog_KeyText, 0, true));
      menuDscrList.Add(new MenuDscr(typeof(IWCommunicationTopology_Maintenance), Resources.ctxMenu_IWTopology, 1, true));
      menuDscrList.Add(new MenuDscr(typeof (TWCommunication_Maintenance), Resources.ctxMenu_TWCommunication, 1, true));
      menuDscrList.Add(new MenuDscr(typeof (TWEthernet_Maintenance), Resources.ctxMenu_TWEthernet, 1, true));
      menuDscrList.Add(new MenuDscr(Resources.str_TWAncillaryCatalog_KeyText, 0, true));
      // Listed first in its group here, before simulation; the easy-mode list places it after
      // simulation and cameras.
      menuDscrList.Add(new MenuDscr(typeof (IWTMIB_Maintenance), Resources.str_TWTMIB_Key, 1, true));
      menuDscrList.Add(new MenuDscr(typeof (TWSimulation_Maintenance), Resources.ctxMenu_TWSimulation, 1, true));
      menuDscrList.Add(new MenuDscr(typeof (TWDebugRecorder_Maintenance), Resources.ctxMenu_DebugRecorderStart, 1, true));
      menuDscrList.Add(new MenuDscr(typeof (TWRTC_Maintenance), Resources.ctxMenu_IWRTC, 1, true));
      menuDscrList.Add(new MenuDscr(typeof (IWConfirmation_Maintenance), Resources.str_IWCoverage_KeyText, 1, true));
      return menuDscrList;
    }
  }
}
