/*
 * Handles the end of an installation or tool wizard and the saving and loading of TISF
 * configuration files for the configurator view. When the wizard owner window closes, its handlers
 * are detached and OnWizardClosed either restores the original settings or saves to the target
 * file. The owner is then disposed and contextIW cleared. Saving and loading go through file
 * dialogs, and a loaded file replaces the current TISF settings, is added to the recent-file menu
 * and triggers a camera refresh. isWizardClosed and the helpers below it let other commands
 * require that an open wizard be closed first.
 */
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Generics;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.App;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Settings;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.WPF.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using SmartFrame.Generics.Manager;
using MessageBox = SmartFrame.WPF.Controls.MessageBox;
using SmartFrame.App.Forms;
using SmartFrame.App.Forms.Connection;
using System.ComponentModel;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using TISFSettings = SmartFrame.Modules.View.TMEMConfigurator.TISF.TISFSettings;
using SensorSettings = SmartFrame.Modules.View.TMEMConfigurator.TISF.SensorSettings;
using TMIBSettings = SmartFrame.Modules.View.TMEMConfigurator.TISF.TMIBSettings;
using System.Windows.Controls;
using System.Windows.Forms;
using StatusBatchHelper = SmartFrame.Modules.DataPro.Commander.StatusBatchHelper;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
  public partial class View_TMEMConfigurator : SmartFrame.Modules.View.TargetDraw.View_TargetDraw, IDeviceFoster, ISettingsLoader, IOriginator<TISFSettings>, IViewTMEMConfigurator, IModuleIdentifier, INotifyPropertyChanged, IGetSetParam, IDisposable, ICamSubscriber, ICamStatusInfoSubscriber, IWizardMaster
  {
    internal static string TMC_Foster = "TMC_Foster";
    /// <summary>
    /// Request templates: application, bootloader, hardware version and serial number with mask 31,
    /// plus interface status with the union of the default masks of seven TM status types.
    /// </summary>
    private static ICollection<StatusBatchHelper.RequestTemplate> DefHWTemplates = new List<StatusBatchHelper.RequestTemplate>()
    {
      new StatusBatchHelper.RequestTemplate(InterpretationTypes.ApplicationVersion, 31UL, SmartFrame.Basic.SMSInterfaceUtils.InterfaceID.ifcBase, 0),
      new StatusBatchHelper.RequestTemplate(InterpretationTypes.TMInterfaceStatus, StatusBatchHelper.GetDefaultUpdateMask(InterpretationTypes.TMLaneStatus) | StatusBatchHelper.GetDefaultUpdateMask(InterpretationTypes.TMStatisticStatus) | StatusBatchHelper.GetDefaultUpdateMask(InterpretationTypes.TMEventStatus) | StatusBatchHelper.GetDefaultUpdateMask(InterpretationTypes.TMDetectionStatus) | StatusBatchHelper.GetDefaultUpdateMask(InterpretationTypes.TMOutputStatus) | StatusBatchHelper.GetDefaultUpdateMask(InterpretationTypes.TMZoneStatus) | StatusBatchHelper.GetDefaultUpdateMask(InterpretationTypes.TMConfigStatus), SmartFrame.Basic.SMSInterfaceUtils.InterfaceID.ifcBase, 0),
      new StatusBatchHelper.RequestTemplate(InterpretationTypes.BootloaderVersion, 31UL, SmartFrame.Basic.SMSInterfaceUtils.InterfaceID.ifcBase, 0),
      new StatusBatchHelper.RequestTemplate(InterpretationTypes.SerialNumber, 31UL, SmartFrame.Basic.SMSInterfaceUtils.InterfaceID.ifcBase, 0),
      new StatusBatchHelper.RequestTemplate(InterpretationTypes.HardwareVersion, 31UL, SmartFrame.Basic.SMSInterfaceUtils.InterfaceID.ifcBase, 0)
    };
    internal static bool isViewer = false;
    private static string[] PositionFields = new string[] { "Angles", "FieldOfView", "Position", "Scaling" };
    internal static string TMC_REST = "TMC_REST";

    /// <summary>
    /// Runs on the owner window's Closing event. It stores the wizard settings, detaches itself
    /// from that window, and lets the close go ahead.
    /// </summary>
    public void OnWizardClosing(object sender, CancelEventArgs e)
    {
      if (this.contextIW?.Owner == null)
        return;
      this.UpdateWizardSettings();
      ((Window) this.contextIW.Owner).Closing -= new CancelEventHandler(this.OnWizardClosing);
      e.Cancel = false;
    }

    /// <summary>
    /// Detaches the owner's Closed and ApplicationClosing handlers before running OnWizardClosed,
    /// then clears the owner's data context and content, disposes it and clears contextIW. In the
    /// collect, wait-for-finalizers, collect sequence, the second pass reclaims objects released by
    /// finalizers.
    /// </summary>
    public void InstallationWizard_Closed(object sender, EventArgs e)
    {
      if (!(sender is Window) || this.contextIW == null)
        return;
      if (this.contextIW.Owner != null)
      {
        ((Window) this.contextIW.Owner).Closed -= new EventHandler(this.InstallationWizard_Closed);
        SmartFrame.App.Forms.MainForm.Instance.ApplicationClosing -= new MainForm.ApplicationClosingEventHandler(this.contextIW.Owner.ApplicationClosing);
      }
      this.OnWizardClosed(this.contextIW);
      this.contextIW.Owner.DataContext = null;
      ((ContentControl) this.contextIW.Owner).Content = null;
      this.contextIW.Owner.Dispose();
      this.contextIW.Owner = null;
      this.contextIW = null;
      GC.Collect();
      GC.WaitForPendingFinalizers();
      GC.Collect();
    }

    /// <summary>
    /// The tool wizard uses the same teardown as the installation wizard.
    /// </summary>
    public void ToolWizard_Closed(object sender, EventArgs e)
    {
      this.InstallationWizard_Closed(sender, e);
    }

    private void OnWizardClosed(WContext context)
    {
      if (context == null)
        return;
      try
      {
        this.DeinitDocker();
        context.Owner.SaveState -= new EventHandler(this.RequestSaveState);
        context.Owner.UndoRedo -= new UndoRedoEventHandler(this.OnUndoRedo);
        context.Owner.PageOpened -= new SmartFrame.WPF.Controls.Wizard.PageOpenedHandler(this.OnWizardPageOpened);
        context.Owner.KeyDown -= new System.Windows.Input.KeyEventHandler(this.OnWizardKeyDown);
        context.OnOwnerClose();
        this.form.Wizard_Closed((SmartFrame.WPF.Controls.Wizard) context.Owner);
        // Any backup of the target file is deleted. If the wizard reports a changed file, its
        // save-as name becomes the target.
        string targetFile = context.SaveToFile;
        if (File.Exists(SmartFrame.Modules.View.TMEMConfigurator.TISF.TISFSettings.backupFilename(targetFile)))
          File.Delete(SmartFrame.Modules.View.TMEMConfigurator.TISF.TISFSettings.backupFilename(targetFile));
        if (context.Owner.fileChanged)
          targetFile = context.Owner.saveAsFilename;
        // Without saveAtCancel, and when CheckChanges reports true, the changes are rolled back.
        // The background image is cleared, the original TISF is restored and passed through its
        // deserialization callback, cameras are refreshed, and the background is set to the
        // restored overlay image.
        if (!context.Owner.saveAtCancel)
        {
          TMEMConfiguratorSettings orgSettings = context.orgSettings;
          if (context.CheckChanges(orgSettings))
          {
            ((TargetDrawSettings) this.settings).BackGroundImageSettings.ImageFile = string.Empty;
            this.settings.TISF = orgSettings.TISF;
            ((System.Runtime.Serialization.IDeserializationCallback) this.settings.TISF).OnDeserialization(this.settings.TISF);
            this.ForceCameras();
            if (this.settings != null)
            {
              string overlayImageFile = FileUtil.GetAbsolutePath(this.settings.TISF.Location.Overlay.ImageFile);
              if (FileUtil.GetAbsolutePath(((TargetDrawSettings) this.settings).BackGroundImageSettings.ImageFile) != overlayImageFile)
                ((TargetDrawSettings) this.settings).BackGroundImageSettings.ImageFile = overlayImageFile;
            }
          }
        }
        else
        {
          // With saveAtCancel, the current TISF is written to the target and the settings keep its
          // path in relative form.
          SmartFrame.Modules.View.TMEMConfigurator.TISF.TISFSettings.Save(this.settings.TISF, targetFile);
          this.settings.TISFFile = FileUtil.RelativePath(targetFile);
        }
        this.form?.UpdateTitle();
      }
      catch
      {
      }
      finally
      {
        // Runs even when the steps above throw, since the catch discards errors. It collects
        // active CAN channels among odd buses and buses for which CheckIfCANIsSecBumper returns 0;
        // for example, an active bus 3 always qualifies and an active bus 2 only with that check
        // at 0. Status info for active sensors is then turned off on those buses, and the batch is
        // started and finalized only when that call returns true.
        IList<int> busList = new List<int>();
        foreach (uint bus in ModuleManager.Instance.HWMonitor.CANBusNumbers.ToArray())
        {
          if (bus % 2U == 1U || ModuleManager.Instance.HWMonitor.CheckIfCANIsSecBumper((int) bus) == 0)
          {
            if (ConnectionManager.Instance.IsChannelActiv((int) bus))
              busList.Add((int) bus);
          }
        }
        if (this.tisfBatchHelper?.DeaktivateSensorStatusInfo(this.tisf.Sensors.Values.Where(a => a.IsActive), busList) ?? false)
          this.BatchHelper?.StartAndFinalizeBatch();
      }
    }

    /// <summary>
    /// Prefills the save dialog from the current TISF file name and folder, and replaces the filter
    /// with the save-as filter. A failure while prefilling is ignored, so the dialog still opens.
    /// </summary>
    internal void requestSaveTISFAs()
    {
      try
      {
        SaveFileDialog saveFileDialog = new SaveFileDialog()
        {
          DefaultExt = SMSFiles.EXT_TISF,
          Filter = SmartFrame.Modules.View.TMEMConfigurator.TISF.TISFSettings.tisfFilter
        };
        try
        {
          saveFileDialog.FileName = Path.GetFileNameWithoutExtension(this.settings.TISFFile);
          saveFileDialog.Filter = SMSFiles.FILTER_SaveTISFAs;
          string directoryName = Path.GetDirectoryName(FileUtil.GetAbsolutePath(this.settings.TISFFile));
          if (Directory.Exists(directoryName))
            saveFileDialog.InitialDirectory = directoryName;
        }
        catch
        {
        }
        switch (saveFileDialog.ShowDialog())
        {
          case DialogResult.OK:
            this.contextIW?.Owner?.flushCurrentPage();
            string fileName = saveFileDialog.FileName;
            // Filter index 1, the first entry, saves as TISF and records the file as current and
            // recent only when the save succeeds. Any other index exports XML through Create_XML
            // without changing TISFFile.
            if (saveFileDialog.FilterIndex == 1)
            {
              if (!SmartFrame.Modules.View.TMEMConfigurator.TISF.TISFSettings.Save(this.settings.TISF, fileName))
                break;
              this.TISFHistoryMenu?.HistoryManager?.AddRecentFile(fileName);
              this.settings.TISFFile = fileName;
              return;
            }
            saveFileDialog.OverwritePrompt = true;
            SmartFrame.Modules.View.TMEMConfigurator.TISF.TISFSettings.Create_XML(this, this.settings.TISF, fileName);
            break;
        }
      }
      catch
      {
      }
    }

    internal void requestLoadTISF()
    {
      try
      {
        OpenFileDialog openFileDialog = new OpenFileDialog()
        {
          DefaultExt = SMSFiles.EXT_TISF,
          Filter = SmartFrame.Modules.View.TMEMConfigurator.TISF.TISFSettings.tisfFilter
        };
        if (openFileDialog.ShowDialog() != DialogResult.OK)
          return;
        this.LoadTISFFile(openFileDialog.FileName);
      }
      catch
      {
      }
    }

    /// <summary>
    /// Loads using the current TISFConfiguration, and only a successful load with a non-null result
    /// replaces TISF, its configuration and the file name. The first active sensor, if any, is sent
    /// as a TISFLoadDone change notification. ForceCameras runs whether or not the load succeeded.
    /// </summary>
    private void LoadTISFFile(string fileName)
    {
      TISFSettings settings = null;
      if (SmartFrame.Modules.View.TMEMConfigurator.TISF.TISFSettings.Load(fileName, ref settings, this.settings.TISFConfiguration) && settings != null)
      {
        this.settings.TISF = settings;
        this.settings.TISFConfiguration = settings.Configuration;
        this.settings.TISFFile = fileName;
        this.TISFHistoryMenu?.HistoryManager?.AddRecentFile(fileName);
        List<SensorSettings> activeSensors = this.settings.TISF.Sensors.Values.Where(a => a.IsActive).ToList();
        if (0 < activeSensors.Count)
          ((BaseSettings) this.settings).NotifyPropertyChanged(activeSensors[0], "TISFLoadDone");
      }
      this.ForceCameras();
    }

    /// <summary>
    /// Loads only after any open wizard has been closed, naming the open-file menu item as the
    /// requester.
    /// </summary>
    private void LoadTISFFileClosingWizard(string fileName)
    {
      if (!this.isWizardClosed(this.tsmiOpenFile.Text))
        return;
      this.LoadTISFFile(fileName);
    }

    /// <summary>
    /// Returns true at once when no wizard is open. Otherwise the owner must confirm, and
    /// closeWizard decides; it gets a message naming the requester only when whoAsk is non-empty.
    /// </summary>
    internal bool isWizardClosed(string whoAsk = null, bool allowCancel = true)
    {
      WContext contextIw = this.contextIW;
      if (contextIw == null)
        return true;
      if (!contextIw.Owner.confirmClose())
        return false;
      string wizardTitle = this.getWizardTitle();
      return closeWizard(contextIw, allowCancel, wizardTitle, string.IsNullOrEmpty(whoAsk) ? null : string.Format(Properties.Resources.sdlg_NeedToClose, whoAsk, wizardTitle));
    }

    /// <summary>
    /// Returns false when no wizard is open. Otherwise it tells the user which function is blocked
    /// by which wizard and returns true.
    /// </summary>
    internal bool isWizardActivWithMessage(string FunctionName)
    {
      string wizardTitle = this.getWizardTitle();
      if (string.IsNullOrWhiteSpace(wizardTitle))
        return false;
      MessageBox.Show((object) this.form, string.Format(Properties.Resources.MsgBoxText_CannotExecuteFuncDueToWizard, wizardTitle, FunctionName), Properties.Resources.MsgBoxText_CannotExecuteFuncDueToWizard_Caption, MessageBoxImage.Exclamation);
      return true;
    }

    /// <summary>
    /// An empty title means no wizard is open, and the installation wizard takes precedence when
    /// both flags are set.
    /// </summary>
    internal string getWizardTitle()
    {
      if (this.isInstallationWizardOpen)
        return Properties.Resources.ctxMenu_IWizardStart;
      return this.isToolWizardOpen ? Properties.Resources.ctxMenu_TWizardStart : string.Empty;
    }

    /// <summary>
    /// Records the type of the last opened page. When ExpandWizardContent is on, it then opens the
    /// expanders on the page, with ExpandingWizardContent true only during that pass.
    /// </summary>
    public void OnWizardPageOpened(IWizardPage page)
    {
      if (this.settings == null)
        return;
      this.settings.WizardLastPageType = page.GetType();
      if (!this.settings.ExpandWizardContent || !(page is ContentControl contentControl))
        return;
      this.ExpandingWizardContent = true;
      View_TMEMConfigurator.ExpandContentRecursive(contentControl.Content);
      this.ExpandingWizardContent = false;
    }

    /// <summary>
    /// Walks panel children and content-control content depth first. An Expander is itself a
    /// ContentControl, so expanders nested in it are opened before it is; expanders under other
    /// container types are not reached.
    /// </summary>
    public static void ExpandContentRecursive(object content)
    {
      if (content is System.Windows.Controls.Panel panel)
      {
        foreach (object uiElement in panel.Children)
          View_TMEMConfigurator.ExpandContentRecursive(uiElement);
      }
      else if (content is ContentControl contentControl)
        View_TMEMConfigurator.ExpandContentRecursive(contentControl.Content);
      if (!(content is Expander expander))
        return;
      expander.IsExpanded = true;
    }

    /// <summary>
    /// Property-change args that carry the changed object. Sensor and TMIB return it typed, or null
    /// when it is of another type.
    /// </summary>
    public class ObjectPropertyChangedArgs : PropertyChangedEventArgs
    {
      public object Subject { get; private set; }

      public ObjectPropertyChangedArgs(string propertyName, object o = null)
        : base(propertyName)
      {
        this.Subject = o;
      }

      public SensorSettings Sensor => this.Subject as SensorSettings;

      public TMIBSettings TMIB => this.Subject as TMIBSettings;
    }

    public enum LaneAssignment
    {
      Unassigned,
      AuxilaryOnly,
      Assigned,
    }

    /// <summary>
    /// Pairs an object with a first index and a length, all set only through the constructor.
    /// </summary>
    private class ObjectCornerDescriptor
    {
      public int first { get; private set; }

      public int length { get; private set; }

      public object subject { get; private set; }

      public ObjectCornerDescriptor(object s, int f, int l)
      {
        this.subject = s;
        this.first = f;
        this.length = l;
      }
    }
  }
}
