/*
 * Handles the commands this configurator view receives as data events and writes its answers back
 * into each command's Results list. The commands cover recording, replay sync, download-parameter
 * lookup and device lists filtered by activity or type. It also exposes an RTC-sync parameter,
 * region and frequency checks for sensors, and undo/redo that swaps the whole TISF settings object
 * through mementos. The undo/redo methods pass extra memento content between them through shared
 * UndoRedoContext fields. Adding and removing sensors updates tisf, settings, the status proxy,
 * device proxies and topology together under a lock on tisf.Sensors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml.Serialization;
using Newtonsoft.Json;
using SmartFrame.App;
using SmartFrame.App.Forms;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings;
using SmartFrame.Basic;
using SmartFrame.Basic.Download;
using SmartFrame.Generics;
using SmartFrame.Generics.Manager;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Modules.View.TMConfigurator;
using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.WPF.Controls;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Modules.View.TMConfigurator.Settings;
using TMIBSettings = SmartFrame.Modules.View.TMEMConfigurator.TISF.TMIBSettings;


namespace SmartFrame.Modules.View.TMEMConfigurator {
   public partial class View_TMEMConfigurator : View_TargetDraw, IDeviceFoster, ISettingsLoader, IOriginator<TISFSettings>, IViewTMEMConfigurator, IModuleIdentifier, INotifyPropertyChanged, IGetSetParam, IDisposable, ICamSubscriber, ICamStatusInfoSubscriber, SmartFrame.WPF.Controls.IWizardMaster {
      
      #region Communication

      /// <summary>
      /// Only SFCommand payloads are handled and everything else is ignored. The command object is
      /// both the request and the reply: handlers read Parameters and add their answers to Results
      /// for the sender to read.
      /// </summary>
      private void syncTypeNewData(DataEventArgs e) {
         if (e.NewData is SFCommand) {
            SFCommand command = (SFCommand)e.NewData;
            switch (command.Command) {
               case SFCommandSwitch.RecordData:
                  StartRecording(command);
                  break;
               case SFCommandSwitch.Sync:
                  DoSyncCommand(command);
                  break;
               case SFCommandSwitch.RequestSMSDownloadParameters:
                  HandleRequestSMSDownloadParamters(command);
                  break;
               case SFCommandSwitch.RequestDevices:
                  // HandleRequestDeviceParameter reads Results[0] and Results[1], so it must run
                  // after the handler that may fill them.
                  CommandHandler.HandleRequestDevices(command, settings);
                  HandleRequestDeviceParameter(command);
                  break;
               case SFCommandSwitch.IsWizardStillOpen:
                  bool close = isWizardClosed(Properties.Resources.sdlg_StartDownload, true);
                  command.Results.Add(close);
                  break;
               case SFCommandSwitch.ResetDeviceProxies:
                  // The proxies are reset and then ensured again in that order, and then the CAN
                  // spec is reloaded if a form exists.
                  ResetDeviceProxies(null);
                  EnsureHWProxies(null);
                  form?.ForceInterpreterToReloadCANSpec();
                  break;
               case SFCommandSwitch.BatchSMSCommand:
                  CommanderUtil.SendBatchSMSCommand(BatchHelper, command);
                  break;
            }
         }
      }
      //RequestDeviceParameter_Type:SensorsOnly_ActiveOnly
      private void HandleRequestDeviceParameter(SFCommand sfCommand)
      {
         //Return, if no results are present
         if (2 > sfCommand.Results.Count
             || !(sfCommand.Results[0] is bool)
             || !(bool)sfCommand.Results[0]) {
            // This returns unless Results has at least two entries and the first is a true bool.
            // An early return here also skips appending the download servers below.
            return;
         }

         // The device list must be in Results[1]. The filters below remove items from that list in
         // place, so the sender sees the filtered list.
         if (!(sfCommand.Results[1] is IList<IDevice>)) {
            return;
         }
         
         // Handle optional parameters
         var parameterCount = sfCommand?.Parameters?.Count;
         // A null Parameters list gives a null count, which GetValueOrDefault turns into 0, so no
         // filtering happens.
         if (parameterCount.GetValueOrDefault() != 0) {
            var devices = (IList<IDevice>)sfCommand.Results[1]; 
            // Both filters can be requested in one command. They only remove items, so their order
            // does not change the outcome.
            foreach (RequestDevicesParameter parameter in sfCommand.Parameters) {
               switch (parameter) {
                  case RequestDevicesParameter.ActiveOnly:
                     HandleRequestDeviceParameter_ActiveOnly(devices);
                     break;
                  case RequestDevicesParameter.SensorsOnly:
                     HandleRequestDeviceParameter_SensorsOnly(devices);
                     break;
               }
            }
         }
         
         // Track download servers
         var downloadServers = settings.TISF.getActiveDownloadServers();
         // The servers are appended after whatever Results already holds. A null result adds
         // nothing.
         if (downloadServers != null) {
            sfCommand.Results.Add(downloadServers);
         }
      }
      
      private void HandleRequestDeviceParameter_ActiveOnly(IList<IDevice> devices)
      {
         // The loop walks backwards so RemoveAt never shifts an item that has not been checked
         // yet. For example, removing index 3 of 5 leaves indices 0 to 2 in place.
         for (int i = (devices.Count - 1); i >= 0; i--)
         {
            // TMIB devices are checked against tisf.TMIBs and all other devices against
            // tisf.Sensors. A device whose key is found in neither is dropped.
            if (devices[i].isTMIBSensor)
            {
               if (!IsTMIBActive(((IBusDevice)devices[i]).Key))
               {
                  devices.RemoveAt(i);
               }
            }
            else
            {
               if (!IsSensorActive(((IBusDevice)devices[i]).Key))
               {
                  devices.RemoveAt(i);
               }
            }
         }
      }
      
      private bool IsSensorActive(int sensorKey)
      {
          // Scans the values and compares each entry's Key rather than indexing the dictionary by
          // sensorKey. It returns false when no entry matches, so unknown keys count as inactive.
          foreach(var sensorKeyIdx in tisf.Sensors.Keys)
          {
              var tmpSensor = tisf.Sensors[sensorKeyIdx];

              if (sensorKey == tmpSensor.Key)
              {
                  return tmpSensor.IsActive;
              }
          }

          return false;
      }
      
      private bool IsTMIBActive(int tmibKey)
      {
          // Same scan as IsSensorActive, applied to the TMIB collection.
          foreach(var tmibKeyIdx in tisf.TMIBs.Keys)
          {
              var tmpTMIB = tisf.TMIBs[tmibKeyIdx];

              if (tmibKey == tmpTMIB.Key)
              {
                  return tmpTMIB.IsActive;
              }
          }

          return false;
      }
      
      /// <summary>
      /// Keeps every device except TMIB sensors, walking backwards for the same reason as the
      /// active-only filter.
      /// </summary>
      private void HandleRequestDeviceParameter_SensorsOnly(IList<IDevice> devices) {
         for (int i = (devices.Count - 1); i >= 0; i--) {
            if (devices[i].isTMIBSensor) {
               devices.RemoveAt(i);
           }
         }
      }

      public bool SetParam(string key,object value) {
         // Only this key is understood, and only with an int value. A negative int syncs all
         // active devices, and anything else returns false.
         if (key == "controller.syncRTC") {
            if (!(value is int))
               return false;
            return SyncRTC((int)value);
         }
         return false;
      }

      public bool GetParam(string key, ref object value) {
         if (key == "controller.syncRTC") {
            // Reading this key always yields -1, the "all devices" value accepted by SetParam.
            value = -1;
            return true;
         }
         return false;
      }
      private void StartRecording(SFCommand sfCommand) {
         // The first parameter must be a string path. Any exception from resolving the path or
         // from saving is swallowed, so a failed recording save is silent.
         if (sfCommand.Parameters.Count > 0 && sfCommand.Parameters[0] is string) {
            try {
               string fullFilenameToUse = Path.GetFullPath((string)sfCommand.Parameters[0]);
               if (String.IsNullOrWhiteSpace(fullFilenameToUse)) {
                  return;
               }
               // The extension is stripped because SaveRecordingEnvironment appends its own. For
               // example, C:\rec\run1.dat becomes C:\rec\run1.
               string filename = Path.Combine(Path.GetDirectoryName(fullFilenameToUse), Path.GetFileNameWithoutExtension(fullFilenameToUse));
               if (!String.IsNullOrWhiteSpace(filename)) {
                  SaveRecordingEnvironment(filename);
               }
            }
            catch {
            }
         }
      }
      internal bool SaveCurrentTISF(string fileNameTISF) {
         // Returns false only when the TISF itself fails to save. Failures while copying the
         // images are not reflected in the result.
         if (!settings.TISF.Save(fileNameTISF)) {
            return false;
         }
         string directory = Path.GetDirectoryName(fileNameTISF);
         // Save dependent images
         if (!settings.TISF.Location.Map.excludeBitmapData) {
            saveTISFDependant(settings.TISF.Location.Map.ImageFile, directory);
         }
         if (!settings.TISF.Location.Overlay.excludeBitmapData) {
            saveTISFDependant(settings.TISF.Location.Overlay.ImageFile, directory);
         }
         return true;
      }
      private void saveTISFDependant(string file, string destDirectory) {
         if (String.IsNullOrEmpty(file)) {
            return;
         }
         // The image path is resolved relative to settings.TISFFile. File.Copy is called without
         // the overwrite flag, so a file of the same name already in the target directory makes it
         // throw.
         var fileNameWholePath = FileUtil.GetExistingFileName(file,
            settings.TISFFile);
         if (File.Exists(fileNameWholePath)) {
            File.Copy(fileNameWholePath, destDirectory + Path.DirectorySeparatorChar + Path.GetFileName(fileNameWholePath));
         }
      }
      /// <summary>
      /// Saves the recording settings. The extensions are always added.
      /// </summary>
      /// <param name="filename">The full filename for the recording.</param>
      internal void SaveRecordingEnvironment(string filename) {
         // The current TISFFile is kept and restored in the finally block, so the live setting
         // does not stay pointed at the recording after saving, even when a save throws.
         string oldtisf=settings.TISFFile;
         string fileNameTISF = filename + SMSFiles.EXT_TISF;
         string fileNameNORVOLIN = filename + SMSFiles.EXT_NORVOLIN;
         // Only the bare file name is stored, for example "run1" plus the TISF extension for
         // C:\rec\run1. Calls inside the try block see this temporary value.
         settings.TISFFile=Path.GetFileName(fileNameTISF);
         try {
         // The NORVOLIN file is written only when an interpreter with a manipulated NORVOLIN exists.
         form.registeredCANInterpreter?.LastManipulatedNORVOLINFile?.SaveToFile(fileNameNORVOLIN);
         // The bool from SaveCurrentTISF is ignored here. The desktop and SET files are written
         // regardless.
         SaveCurrentTISF(fileNameTISF);
         MainForm.Instance.SaveSettingsThreadSave(filename + SMSFiles.EXT_DESKTOP);
         form.SaveToBinary(filename + SMSFiles.EXT_SET);
         } finally {
         settings.TISFFile=oldtisf;
         }
      }
      
      /// <summary>
      /// Syncs the RTCs of the active sensors in the current configuration.
      /// </summary>
      private bool SyncRTC(int key) {
         ICollection<SensorSettings> sensors;
         // A negative key selects all active sensors. A known key selects that sensor whether or
         // not it is active, and an unknown key gives an empty list.
         if (key < 0) {
            sensors = tisf.ActiveSensors;
         }
         else if (tisf.Sensors.ContainsKey(key)) {
            sensors = new SensorSettings[]{ tisf.Sensors[key] };
         }
         else {
            sensors = new List<SensorSettings>();
         }
         // TMIBs are filtered by activity and by key in the same way. For key 3, that means sensor
         // 3 plus an active TMIB whose Key is 3.
         var tmibs = tisf.RealTMIBs.Where((tmib) => tmib.IsActive && (key < 0 || tmib.Key == key)).ToList();
         return IWMAssCompleteInstallation.syncRTC(this, null, sensors, tmibs, 0);
      }

      /// <summary>
      /// Tries to trigger the 'Do Synchronize' function, if a new file was loaded since the last replay.
      /// </summary>
      private void DoSyncCommand(SFCommand sfCommand) {
         // The parameters must contain StartReplay and carry the file name at index 1. The flag is
         // raised only when that name differs from the one last stored.
         if (sfCommand.Parameters.Contains(SyncCommand.StartReplay) && CurrentFileName != (string)sfCommand.Parameters[1]) {
            this.NewFileLoadedSinceLastReplay = true;
            this.CurrentFileName = (string)sfCommand.Parameters[1];
         }
      }
      private void HandleRequestSMSDownloadParamters(SFCommand sfCommand) {
         // Results is always rewritten as [success, message] and then, when exactly three
         // parameters were given, [communicationType, sensorType, tmibType]. message stays empty
         // in every path shown.
         bool success = false;
         string message = string.Empty;
         List<object> returnValues = new List<object>();
         if (sfCommand.Parameters.Count == 3) {
            // Parameters that are not strings are treated as empty strings.
            string sType = sfCommand.Parameters[0] is string ? (string)sfCommand.Parameters[0] : string.Empty;
            string sRS485ID = sfCommand.Parameters[1] is string ? (string)sfCommand.Parameters[1] : string.Empty;
            string sCanID = sfCommand.Parameters[2] is string ? (string)sfCommand.Parameters[2] : string.Empty;

            UnitType type = Unit.getUnitType(sType);
            // An empty RS485 ID is read as 0.
            int RS485ID = sRS485ID.Equals(string.Empty) ? 0 : ParseUtil.getNo(sRS485ID);
            int CanID = 0;
            // initialize default value.
            CommunicationType communicationType = CommunicationType.UNDEFINED;
            UnitType sensorType = UnitType.NonSpecified;
            UnitType tmibType = UnitType.NonSpecified;

            // A "CAN" prefix is removed, so "CAN12" becomes "12". If parsing then fails, success
            // stays false, but the three default values are still added.
            if (!sCanID.Equals(string.Empty) && sCanID.Contains("CAN"))
               sCanID = sCanID.Replace("CAN", string.Empty);

            if (Int32.TryParse(sCanID, out CanID)) {
               // IDs at or above BASE_COPROCESSOR_ID are shifted down by that base, so
               // BASE_COPROCESSOR_ID + 2 is looked up as 2.
               if (RS485ID >= SensorSettings.BASE_COPROCESSOR_ID)
                  RS485ID -= SensorSettings.BASE_COPROCESSOR_ID;

               // A sensor match is tried first, and a TMIB with the same IDs is used only when no
               // sensor matches.
               SensorSettings sensor = settings.TISF.Sensor(RS485ID, CanID, false);
               if (sensor != null) {
                  communicationType = (CommunicationType)settings.TISF.Topology.SensorToDeviceMapping[sensor.Key];
                  sensorType = sensor.UnitType;
                  success = true;
                  // A TMIB value of -1 or an unknown TMIB key leaves tmibType as NonSpecified.
                  if (sensor.TMIB != -1 && settings.TISF.TMIBs.ContainsKey(sensor.TMIB)) {
                     tmibType = settings.TISF.TMIBs[sensor.TMIB].UnitType;
                  }
               }
               else {
                  TMIBSettings tmib = settings.TISF.TMIB(RS485ID, CanID);
                  if (tmib != null) {
                     // A TMIB match reports RS485 and places the TMIB's unit type in the
                     // sensorType slot, while tmibType stays NonSpecified.
                     communicationType = CommunicationType.RS485;
                     sensorType = tmib.UnitType;
                     success = true;
                  }
               }
            }

            returnValues.Add(communicationType);
            returnValues.Add(sensorType);
            returnValues.Add(tmibType);
         }
         sfCommand.Results.Clear();
         sfCommand.Results.Add(success);
         sfCommand.Results.Add(message);
         sfCommand.Results.AddRange(returnValues);
      }
      #endregion
      #region Regions
      /// <summary>
      /// Gets the list of regions from the settings, extended by the region of the given sensor.
      /// </summary>
      /// <param name="s">The sensor to add restricted regions for.</param>
      internal List<string> RegionRestrictions(SensorSettings s = null) {
         // A null settings object yields a fresh empty list. The sensor's region is appended to
         // the returned list.
         var retval = this.settings?.RegionRestrictions ?? new List<string>();
         if (s != null)
            AddRegionRestrictions(retval, s);
             
         return retval;
      }
      
      /// <summary>
      /// Adds the required region restriction code, sensor configuration. Sensor needs to be set, !!!MUST BE electrically conected!!!.
      /// </summary>
      internal void AddRegionRestrictions(List<string> Restrictions, SensorSettings s)
      {
         SensorFrequencyUtil.ConfigRegion confReg = SensorFrequencyUtil.ConfigRegion.Unknown;
         // confReg is still Unknown at this point, so the ternary always takes the code read from
         // the device proxy. Any exception from that read is swallowed and leaves confReg Unknown.
         try {
            if (tisf.validSensorKey(s.Key))
               confReg = SensorFrequencyUtil.ConfigRegion.Unknown == confReg ?  (SensorFrequencyUtil.ConfigRegion)getSensorRegionCode(s) : confReg;
         }  catch {
         }
         // Falls back to the region stored in the sensor status proxy, and then to Unknown if no
         // status exists.
         if (SensorFrequencyUtil.ConfigRegion.Unknown == confReg) {
            confReg = SensorStatusProxy.getSensorStatus(s.Key)?.SensorConfiguredForRegion ?? SensorFrequencyUtil.ConfigRegion.Unknown;
         }
         // The country code is uppercased and added only once. An empty code adds nothing.
         var retCode = SensorFrequencyUtil.getCountryCode(confReg).ToUpper();
         if (!String.IsNullOrEmpty(retCode) && !Restrictions.Contains(retCode))
            Restrictions.Add(retCode);
      }
      
      internal bool validFrequencySettings(int key,List<string> regionRestrictions, int FWConfigID = -1) {
         // An invalid key is never allowed. A FWConfigID of -1 means the configuration is read
         // from the device, which itself yields -1 when no proxy or status exists.
         if (!tisf.validSensorKey(key)) return false;
         var s = tisf.Sensors[key];
         if (-1 == FWConfigID) FWConfigID = getSensorConfiguration(s);
         // Sensors whose DBM value counts as high power are checked against the full-power rules.
         // All other sensors use the normal rules.
         if (UnitItem.IsHighPower(s.DBM))
            return SensorFrequencyUtil.AllowedFullPower(s.FrequencyBand , regionRestrictions, s.UnitItem, FWConfigID);
         else
            return SensorFrequencyUtil.Allowed(s.FrequencyBand, regionRestrictions, s.UnitItem, FWConfigID);
      }
      
      internal int getSensorConfiguration(SensorSettings s) {
         // Returns -1 when there is no valid device proxy or it reports no status.
         return GetValidDeviceProxy(s.Key)?.TMStatus()?.FWConfiguration ?? -1;
      }
      
      internal int getSensorRegionCode(SensorSettings s) {
         // Returns -1 when there is no valid device proxy or it reports no status. The caller
         // casts this value to ConfigRegion.
         return GetValidDeviceProxy(s.Key)?.TMStatus()?.RegionCode ?? -1;
      }
      #endregion
       
      #region forced drawing
       /// <summary>
       /// Runs the base redraw first and then the form's mandatory redraw, if a form exists.
       /// </summary>
       protected override void RedrawCustom() {
          base.RedrawCustom();
          form?.ObligatoryRedraw();
       }
      #endregion
      #region DataReceive

      protected override void CheckForForcingUpdate(DataEventArgs e) {
         // Forces an update for every received event while the window is not locked. The event
         // arguments are not inspected.
         ForceDoUpdate = !window.Locked;
      }

      #endregion
      
      #region Undo/Redo
      /// <summary>
      /// Gets or sets the undo redo caretaker.
      /// </summary>
      /// <value>The undo redo caretaker.</value>
      private Caretaker<TISFSettings> UndoRedoCaretaker { get; set; }
      
      /// <summary>
      /// Sets the target object state.
      /// </summary>
      /// <param name="memento">The memento that contains the target state.</param>
      /// <returns>A memento that contains the overwritten state.</returns>
      public IMemento<TISFSettings> SetState(IMemento<TISFSettings> memento) {
         try {
            // Trace with Current=A, Next=X: this sets Next=A, and CreateMemento then makes
            // Current=A and clears Next. So the returned old memento carries A, and the line after
            // the swap sets Current to the target's content.
            UndoRedoContext.NextAdditionalContent = UndoRedoContext.CurrentAdditionalContent;
            IMemento<TISFSettings> oldMemento = CreateMemento();
            var tisfMemento = memento as TISFMemento;
            // OnUndoRedo returns early while this flag is set, so commands raised during the state
            // swap are ignored.
            UndoRedoContext.IsPerformingUndoRedo = true;
            // The difference is computed between the outgoing and incoming settings before the
            // incoming state replaces the current one.
            UndoRedoContext.Result = settings.TISF.CompareSettings(memento.State);
            UndoRedoContext.CurrentAdditionalContent = tisfMemento?.AdditionalContent;
            settings.TISF = memento.State;
            UndoRedoContext.IsPerformingUndoRedo = false;
            return oldMemento;
         } catch (Exception e) {
            ErrorManager.Instance.HandleException("Error while performing Undo/Redo.", e, SwitchLevel.Off, true);
            // A failed swap is reported and returns null instead of a memento.
            return null;
         }
      }
      /// <summary>
      /// Creates a memento of the conficurations target object.
      /// </summary>
      /// <returns>A memento containing the objects state.</returns>
      /// 
      public IMemento<TISFSettings> CreateMemento() {
         // The pending content is consumed exactly once: it becomes current and Next is cleared,
         // so a later memento does not reuse it.
         UndoRedoContext.CurrentAdditionalContent = UndoRedoContext.NextAdditionalContent;
         UndoRedoContext.NextAdditionalContent = null;
         return new TISFMemento(settings.TISF, UndoRedoContext.CurrentAdditionalContent);
      }
      /// <summary>
      /// Creates a memento of the configurations target object.
      /// </summary>
      /// <param name="memento">The generic memento object to create the memento object from.</param>
      /// <returns>An object containing the objects state.</returns>
      public IMemento<TISFSettings> CreateMemento(IMemento<TISFSettings> memento) {
         // A TISFMemento is copied as a TISFMemento so its additional content survives. Any other
         // memento becomes a plain Memento.
         return memento is TISFMemento
            ? new TISFMemento(memento as TISFMemento)
            : new Memento<TISFSettings>(memento);
      }
      internal void OnUndoRedo(object sender, UndoRedoEventArgs args) {
         if (args == null) {
            return;
         }
         try {
            // Ignores commands while SetState is swapping state.
            if (UndoRedoContext.IsPerformingUndoRedo) {
               // do nothing while Undo/Redo
               return;
            }
            // Nothing happens without a caretaker. Unknown commands return before the buttons are
            // refreshed.
            if (UndoRedoCaretaker != null) {
               switch (args.Command) {
                  case UndoRedoEventArgs.UndoRedoCommands.UNDO:
                     UndoRedoCaretaker.Undo();
                     break;
                  case UndoRedoEventArgs.UndoRedoCommands.UNDO_MULTIPLE:
                     UndoRedoCaretaker.UndoMultiple(args.Steps);
                     break;
                  case UndoRedoEventArgs.UndoRedoCommands.REDO:
                     UndoRedoCaretaker.Redo();
                     break;
                  case UndoRedoEventArgs.UndoRedoCommands.REDO_MULTIPLE:
                     UndoRedoCaretaker.RedoMultiple(args.Steps);
                     break;
                  case UndoRedoEventArgs.UndoRedoCommands.COMMIT:
                     UndoRedoCaretaker.Commit(args.Description);
                     break;
                  case UndoRedoEventArgs.UndoRedoCommands.RESET:
                     UndoRedoCaretaker.Reset();
                     break;
                  case UndoRedoEventArgs.UndoRedoCommands.ROLLBACK:
                     UndoRedoCaretaker.Rollback();
                     break;
                  default:
                     return;
               }
               // The wizard's buttons are refreshed after every command that was dispatched.
               UpdateWizardUndoRedoButtons();
            }
         } catch (UndoRedoException ex) {
            // Undo/redo errors are reported without a message. Any other exception is reported
            // with the command name.
            ErrorManager.Instance.HandleException(ex, SwitchLevel.Off);
         } catch (Exception ex) {
            ErrorManager.Instance.HandleException(string.Format("Unexpected exception executing Undo/Redo command {0}", args.Command), ex, SwitchLevel.Off, true);
         }
      }
      private void UpdateWizardUndoRedoButtons() {
         // contextIW is copied to a local so the lambda uses one stable reference.
         // Dispatcher.Invoke runs the update on the owner's dispatcher thread and waits for it.
         WContext context = contextIW;
         if (context != null && UndoRedoCaretaker != null)
            context.Owner.Dispatcher.Invoke(new Action(() => context.Owner.updateUndoRedoButtons(
               UndoRedoCaretaker.UndoCount, UndoRedoCaretaker.RedoCount,
               UndoRedoCaretaker.UndoDescription, UndoRedoCaretaker.RedoDescription,
               UndoRedoCaretaker.UndoDescriptionAll, UndoRedoCaretaker.RedoDescriptionAll)));
      }
      #endregion

      #region Wizard
      /// <summary>
      /// Intentionally empty: wizard key presses are ignored by this view.
      /// </summary>
      public void OnWizardKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {

      }
      #endregion
      public event NewDataEventHandler ForwardDataEvent;

      /// <summary>
      /// The public event forwards subscriptions to the private _propertyChanged field, which the
      /// NotifyPropertyChanged overloads raise.
      /// </summary>
      public virtual event PropertyChangedEventHandler PropertyChanged
      {
          add { _propertyChanged += value; }
          remove { _propertyChanged -= value; }
      }

      /// <summary>
      /// CallerMemberName fills propName with the calling member's name when none is passed.
      /// </summary>
      internal void NotifyPropertyChanged(
         [CallerMemberName] string propName = null) {
         _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
      }

      internal void NotifyPropertyChanged(PropertyChangedEventArgs args) {
         _propertyChanged?.Invoke(this, args);
      }

      /// <summary>
      /// Raises the event with a caller-supplied sender instead of this view.
      /// </summary>
      internal void NotifyPropertyChanged(object sender, 
         [CallerMemberName] string propName = null) {
         _propertyChanged?.Invoke(sender, new PropertyChangedEventArgs(propName));
      }

      internal void NotifyPropertyChanged(object sender, PropertyChangedEventArgs args) {
         _propertyChanged?.Invoke(sender, args);
      }
      public void UpdateFromHWModule(string module) {
         // Any module name containing "HW_RS485" triggers the update. A missing helper makes it a
         // no-op.
         if (module.Contains("HW_RS485")) {
            communicationHelper?.UpdateRS485SettingsFromHW();
         }
      }

      public bool GetHWSuspensionStatus(string module) {
         try {
            // Returns false when there is no helper, for other modules, or when reading the helper
            // throws.
            if (communicationHelper != null && module.Contains("HW_RS485")) {
               return communicationHelper.UseRS485;
            }
         } catch {
         }
         return false;
      }

      /// <summary>
      /// Finalizes an instance of the <see cref="View_TMEMConfigurator"/> class.
      /// </summary>
      ~View_TMEMConfigurator() {
         // The finalizer passes false, so only the disposed flag is set and no managed objects are
         // touched.
         Dispose(false);
      }
      private event PropertyChangedEventHandler _propertyChanged;

      
      public override void Dispose() {
         Dispose(true);
         // The finalizer is suppressed because full disposal has already run.
         GC.SuppressFinalize(this);
      }

      private void Dispose(bool disposing) {
         // m_Disposed makes repeated calls no-ops.
         if (!m_Disposed) {
            if (disposing) {
               DisposeRESTRequester();
               // Handlers are removed from the singletons because their events hold references to
               // this view and would otherwise keep calling it after disposal.
               ModuleManager.Instance.PropertyChanged-=new PropertyChangedEventHandler(ModuleManager_PropertyChanged);
               CamManager.Instance.Unregister(this);
               HWInfoUpdateStop();
               TISFHistoryMenu?.Dispose();
               TISFHistoryMenu = null;
               communicationHelper?.Dispose();
               communicationHelper = null;
               SensorStatusProxy?.Dispose();
               SensorStatusProxy = null;
               DeviceManager?.Dispose();
               DeviceManager = null;
               DisposeBGW();
               if (settings != null) {
                  settings.PropertyChanged -= this.settings_PropertyChanged;
               }
               if (BatchHelper != null) {
                  // The mapping delegate is cleared before the batch helper is disposed.
                  BatchHelper.GetMasterDeviceMapping=null;
                  BatchHelper.Dispose();
               }
               tisfBatchHelper?.Dispose();
               tisfBatchHelper = null;
               if (form != null) {
                  form.FormClosing -= this.FormClosing;
                  form.CANMessageReceived -= this.CANMessageReceived;
               }
               FreeMessageHelper?.Dispose();
               FreeMessageHelper = null;
               MainForm.Instance.Resize -= new EventHandler(MainForm_Resize);
               MainForm.Instance.canExecuteFunctionEvent -= new EventHandler(canExecuteFunctionEvent_Handler);
               MenuItemListDispose();
               base.Dispose();
               if (form != null) {
                  // The form is detached from this view and releases its objects before it is
                  // disposed. This happens after base.Dispose.
                  form.Master = null;
                  form.ReleaseObjects();
                  form.Dispose();
                  form = null;
               }
               settings?.Dispose();
               settings = null;
               window = null;
               UndoRedoCaretaker?.Dispose();
               UndoRedoCaretaker = null;
               PageSync?.Dispose();
               PageSync = null;
            }
            m_Disposed = true;
         }
      }

      /// <summary>
      /// Removes the specified sensor from the configuration.
      /// </summary>
      /// <param name="Key">The sensor key.</param>
      public void removeSensor(int Key) {
         // Locking tisf.Sensors serializes this with addSensor. Removal is refused for an unknown
         // key, or when the count is at or below MinSensorNumber, for example one sensor with a
         // minimum of 1.
         lock (tisf.Sensors) {
            if (!tisf.validSensorKey(Key) || tisf.Sensors.Count <= settings.MinSensorNumber) {
               return;
            }
            SensorSettings s = tisf.Sensors[Key];
            // Listeners are notified while the sensor is still present in all collections.
            tisf.NotifyPropertyChanged(s,"IsRemoving");
            // The beam list and SensorNr are captured before updateSensors renumbers the sensors.
            List<bool> beamVisibleValues = settings.SensorBeamVisible;
            int SensorNr = s.SensorNr;
            // Remove Key
            if (tisf.validTMIBKey(s.TMIB)) {
              // Detaches the sensor from its owning TMIB when that TMIB exists.
              tisf.TMIBs[s.TMIB].Sensors.Remove(Key);  
            }
            tisf.Sensors.Remove(Key);
            ResetDeviceProxies(new[]{Key});
            // Triggers and statistics owned by the sensor are removed. Polygons only drop their
            // reference to it.
            foreach (int triggerKey in s.Triggers) {
               removeTrigger(triggerKey);
            }
            foreach (int statisticsKey in s.Statistics) {
               removeStatistics(statisticsKey);
            }
            foreach (int polygonKey in s.Polygons) {
               if (tisf.validPolygonKey(polygonKey)) {
                  tisf.Polygons[polygonKey].Sensors.Remove(Key);
               }
            }
            SensorStatusProxy.removeSensorStatus(Key);
            settings.SensorSettings.Remove(Key);
            settings.RemoveUsedClasses(Key);
            updateSensors(true,true); // includes CanSpec reload for select HW Driver
            // Shifts visibility flags left from the removed index. For [a,b,c,d] with SensorNr 1,
            // the result is [a,c,d,d]; the length stays the same.
            for (; SensorNr < beamVisibleValues.Count - 1; SensorNr++) {
               beamVisibleValues[SensorNr] = beamVisibleValues[SensorNr + 1];
            }
            settings.SensorBeamVisible = beamVisibleValues;
            tisf.Topology.SensorToDeviceMapping.Remove(Key);
            // The backup is taken after every collection has been updated.
            settings.BackupTISF();
            UpdateFlagsAndInfoBox();
         }
      }
      /// <summary>
      /// Adds the specified sensor to the configuration.
      /// </summary>
      /// <param name="sensorData">The sensor settings.</param>
      /// /// <param name="reloadCanSpec">unless false, uses the passed sensor as an additional CAN Spec element.</param>
      public void addSensor(SensorSettings sensorData, bool reloadCanSpec = true) {
         lock (tisf.Sensors) {
            // Refuses a key that already exists, or any addition once the count reaches
            // MaxSensorNumber.
            if (tisf.validSensorKey(sensorData.Key) || tisf.Sensors.Count >=
                settings.MaxSensorNumber) {
               return;
            }

            SensorSettings s = new SensorSettings();
            try {
               // Stores a copy made through CopyTo rather than sensorData itself.
               sensorData.CopyTo(s);
               tisf.Sensors[sensorData.Key] = s;
               tisf.fixedSensorIDs = false;
               SpecificSensorSettings spSettingsTM =
                  settings.SensorSettings.ContainsKey(sensorData.Key) ? settings.SensorSettings[sensorData.Key] : new SpecificSensorSettings(sensorData.Key);
               spSettingsTM.SensorID = sensorData.SensorID;
               spSettingsTM.BusNr = tisf.Bus(sensorData);
               // The connection mapping is added only when both the bus number and the sensor ID
               // are non-negative.
               if (0 <= spSettingsTM.BusNr && 0 <= sensorData.SensorID)
                  SmartFrame.App.Forms.Connection.ConnectionManager.Instance.addSensorToMapping(spSettingsTM.BusNr,spSettingsTM.SensorID);
               spSettingsTM.UnitType = sensorData.UnitType;
               // DetectedUnitType for sensors is determined elsewhere (in Driver and/or MCU) and should not be overwritten
               settings.SensorSettings[spSettingsTM.Key] = spSettingsTM;
               settings.InitUsedClasses(s);
               SensorStatusProxy.addSensorStatus(s);
               updateSensors(true, reloadCanSpec);
               // New sensors are mapped to RS485 by default.
               tisf.Topology.SensorToDeviceMapping[s.Key] = CommunicationHelper.DeviceType.RS485;
               UpdateFlagsAndInfoBox();
               ResetDeviceProxies(new[]{s.Key});
               tisf.NotifyPropertyChanged(s, "IsNew");
               settings.BackupTISF();
            }
            catch {
               // Any exception in the steps above is reported as one generic error and is not
               // rethrown.
               ErrorManager.Error("Creating new Sensor failed");
            }
         }
      }
      /// <summary>
      /// Updates the order index of the sensors and updates the internal state of the program correspondingly.
      /// </summary>
      public void updateSensors() {
         // Renumbers the sensors and reloads the CAN spec without rebuilding the beam rendering.
         updateSensors(false,true);
      }
      /// <summary>
      /// Updates the order index of the sensors and updates the internal state of the program correspondingly.
      /// </summary>
      /// 
      public void updateSensors(bool updateBeams,bool reloadCANSpec = true) {
         if (reloadCANSpec) {
            // The CAN spec is reloaded before the sensor numbers are copied.
            form.ForceInterpreterToReloadCANSpec();
         }
         foreach (SensorSettings s in tisf.Sensors.Values)  {
            // Copies SensorNr from the MDX control's settings. Sensors missing there keep their
            // current number.
            if (form.MDXControl.Settings.SensorSettings.ContainsKey(s.Key)) {
               s.SensorNr = form.MDXControl.Settings.SensorSettings[s.Key].SensorNr;
            }
         }
         if (updateBeams) {
            form.MDXControl.SetUpSensorBeamRendering();
         }
      }
   }
}
