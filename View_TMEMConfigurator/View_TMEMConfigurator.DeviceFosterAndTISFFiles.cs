/*
 * Turns the loaded `tisf` settings into device proxies for sensors and TMIB units, batches status
 * requests for sensor fields that are not yet initialized, and runs the load, create and import
 * flow for TISF settings files. `EnsureValidSettings` chooses or creates a file through dialogs
 * and loads it into a `settingsToUse` reference. `Commit` then applies that result to `settings`
 * and `contextIW`. Imports of .set files go through `importSetFile`, which first looks for
 * embedded or sibling TISF data and otherwise converts TMC settings. Converted TMC data waits in
 * `tmpImportedTMCSettings` until `convertTMCSettings` merges it after the new settings are in
 * place. `Prepare` clears that pending state before a new round.
 */
using SmartFrame.Basic;
using SmartFrame.Generics.Manager;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.DataPro.Interpretation;
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.IO;
using SmartFrame.App.Settings;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Forms;
using SmartFrame.WPF.Controls;
using SmartFrame.App.Manager;

using Microsoft.Win32;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using System.Threading;
using SmartFrame.Basic.CANSpec;
using InterfaceID = SmartFrame.Basic.SMSInterfaceUtils.InterfaceID;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
    public partial class View_TMEMConfigurator
    {
        #region IDeviceFoster

        /// <summary>
        /// A caller-supplied collection is returned as is. Otherwise the result lists all sensor
        /// keys followed by all TMIB keys from `tisf`, or is empty when `tisf` is null. The two key
        /// lists are concatenated, so a key present in both appears twice.
        /// </summary>
        internal System.Collections.Generic.ICollection<int> GetListOfDevices(System.Collections.Generic.ICollection<int> forDevices = null)
        {
            if (forDevices != null)
            {
                return forDevices;
            }
            List<int> result = new List<int>();
            if (tisf != null)
            {
                result.AddRange(tisf.Sensors.Keys.ToList());
                result.AddRange(tisf.TMIBs.Keys.ToList());
            }
            return result;
        }

        /// <summary>
        /// Keys are classified by range. A key from 48 to 51 is active only if `tisf` holds a TMIB
        /// under it that is marked active. Any other key of 10 or more counts as active without a
        /// lookup. Keys below 10 are looked up among the sensors. Example: 50 goes to the TMIB
        /// check, 20 returns true, and 3 goes to the sensor check.
        /// </summary>
        private bool IsActiveDevice(int key)
        {
            if (key >= 48 && key < 52)
            {
                return (tisf?.TMIBs.ContainsKey(key) == true && tisf.TMIBs[key].IsActive);
            }
            // This test must follow the TMIB range check, or keys 48 to 51 would always come back
            // active.
            if (key >= 10)
            {
                return true;
            }
            return (tisf?.Sensors.ContainsKey(key) == true && tisf.Sensors[key].IsActive);
        }

        #region Sensor/TrackingDevice

        /// <summary>
        /// Copies type, ID, bus, name, communication type and co-processor ID from the sensor
        /// settings with the setter's key. If no such sensor exists, the setter gets an unknown
        /// unit type, device ID 0 and a bus number equal to the key, and its name and communication
        /// type stay untouched. Either way the bus is registered for the TMEM protocol before the
        /// proxy is returned.
        /// </summary>
        private DeviceProxy DefineSensor(DeviceProxySetter setter)
        {
            TISF.SensorSettings device = tisf?.Sensors.ContainsKey(setter.Key) == true ? tisf.Sensors[setter.Key] : null;
            if (device != null)
            {
                setter.UnitType = device.UnitType;
                setter.DeviceID = device.SensorID;
                setter.BusNr = tisf.Bus(device);
                setter.isTMIBSensor = false;
                setter.Name = device.HMIName;
                setter.IsCoProcessorPossible = false;
                setter.CommunicationType = (CommunicationType)tisf.Topology.getSensorDevType(device.Key);
                setter.CoProcessorID = device.CoProcessorID;
            }
            else
            {
                setter.UnitType = UnitType.Unknown;
                setter.DeviceID = 0;
                setter.BusNr = setter.Key;
                setter.isTMIBSensor = false;
                setter.IsCoProcessorPossible = false;
            }
            InterfaceCommander.Instance.RegisterDevice(setter.BusNr, ApplicationProtocolType.TMEM);
            return setter.Proxy;
        }

        /// <summary>
        /// Gives the proxy an `ITMSensor`, wrapping it in `ITMSensorSupport` when none is attached.
        /// When the proxy has no tracking-device interface, that same sensor object is also
        /// attached as `ITrackingDevice`, so both interfaces share one instance.
        /// </summary>
        private DeviceProxy PrepareSensor(DeviceProxySetter setter)
        {
            if (!setter.Proxy.GetInterface(out ITMSensor itm))
            {
                itm = new ITMSensorSupport(setter.Proxy);
                setter.Proxy.AddIfc<ITMSensor>(itm);
            }
            if (!setter.Proxy.GetInterface(out ITrackingDevice itd))
            {
                if (itd == null)
                {
                    itd = itm;
                }
                setter.Proxy.AddIfc<ITrackingDevice>(itd);
            }
            return setter.Proxy;
        }

        /// <summary>
        /// For every selected sensor that is SMv2 or whose SMv2 state is still undefined, builds
        /// requests for the tracking version and spline status fields not yet initialized. Each
        /// request is mapped to its sensor key. All requests go out in one batch with a value of
        /// 500 passed to `StatusHelper`, and the results are written back into `hwData`. Any
        /// exception ends the pass silently through the empty catch.
        /// </summary>
        private void updateSensorTrackingVersion(Dictionary<int, DeviceProxy> hwData, ICollection<int> forSensors)
        {
            try
            {
                Dictionary<StatusRequest, int> requests = new Dictionary<StatusRequest, int>();
                if (forSensors == null)
                {
                    // A null selection means all sensors known to `tisf`. If `tisf` itself is
                    // null, the exception is swallowed below.
                    forSensors = tisf.Sensors.Keys;
                }
                foreach (int key in forSensors)
                {
                    SmartFrame.ITMSensor sensor = null;
                    // Every key in `forSensors` must exist in `hwData`. A missing key makes the
                    // indexer throw, which abandons the remaining sensors. A null proxy under a
                    // key is only skipped.
                    if (hwData[key]?.GetInterface(out sensor) == true)
                    {
                        // An undefined `IsSMv2` is treated like true, so sensors are queried
                        // before their generation is known.
                        if (sensor.IsSMv2.IsDefined == false || sensor.IsSMv2)
                        {
                            var itmsensor = sensor as ITMSensorSupport;
                            if (itmsensor != null && hwData[key].GetInterface(out IDeviceSWInfo info))
                            {
                                var templates = new List<StatusBatchHelper.RequestTemplate>();
                                // A zero mask skips this template. If both masks are zero, the
                                // template list is empty and `GetRequests` decides whether
                                // anything is produced.
                                ulong mask = CalcUtil.ResetMask(3, itmsensor.TRKVersion.InitializedFields);
                                if (mask != 0)
                                {
                                    templates.Add(new StatusBatchHelper.RequestTemplate(InterpretationTypes.SM_TRK_Version, mask, (SMSInterfaceUtils.InterfaceID)info.UserIfcID.Value, 0));
                                }
                                mask = CalcUtil.ResetMask(1, itmsensor.SplineStatus.InitializedFields);
                                if (mask != 0)
                                {
                                    templates.Add(new StatusBatchHelper.RequestTemplate(InterpretationTypes.SM_SplStatus, mask, (SMSInterfaceUtils.InterfaceID)info.UserIfcID.Value, 0));
                                }
                                var statusrequests = StatusBatchHelper.GetRequests(this, info, templates);
                                // A null or empty result means this sensor contributes no request.
                                if (statusrequests == null || !statusrequests.Any())
                                {
                                    continue;
                                }
                                foreach (var r in statusrequests)
                                {
                                    // The dictionary is keyed by request, so a request that two
                                    // sensors share ends up mapped to the later sensor's key.
                                    requests[r] = key;
                                }
                            }
                        }
                    }
                }
                // When `StatusHelper` is null nothing is sent, but the result transfer below still
                // runs with the unsent requests.
                StatusHelper?.UpdateRequests(requests.Keys, 500);
                // Locking `hwData` serializes writing the results with any other code that locks
                // the same dictionary.
                lock (hwData)
                {
                    SMSDeviceManager.UpdateRequestResults(hwData, requests);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Works like the tracking version update but asks only for polygon status via
        /// `SM_UPER_Status`. It returns at once when `hwData` is null or empty, which the tracking
        /// version update does not check.
        /// </summary>
        private void updatePolygonVersion(Dictionary<int, DeviceProxy> hwData, ICollection<int> forSensors)
        {
            if (hwData == null || !hwData.Any())
            {
                return;
            }
            try
            {
                Dictionary<StatusRequest, int> requests = new Dictionary<StatusRequest, int>();
                if (forSensors == null)
                {
                    forSensors = tisf.Sensors.Keys;
                }
                foreach (int key in forSensors)
                {
                    SmartFrame.ITMSensor sensor = null;
                    if (hwData[key]?.GetInterface(out sensor) == true)
                    {
                        if (sensor.IsSMv2.IsDefined == false || sensor.IsSMv2)
                        {
                            var itmsensor = sensor as ITMSensorSupport;
                            if (itmsensor!= null && hwData[key].GetInterface(out IDeviceSWInfo info))
                            {
                                ulong mask = CalcUtil.ResetMask(1, itmsensor.PolygonStatus.InitializedFields);
                                // A zero mask means no polygon field is outstanding, so the sensor
                                // is skipped before any request is built.
                                if (mask == 0)
                                {
                                    continue;
                                }
                                var statusrequests = StatusBatchHelper.GetRequests(this, info, new StatusBatchHelper.RequestTemplate[]
                                    {
                                        new StatusBatchHelper.RequestTemplate(InterpretationTypes.SM_UPER_Status, mask, (SMSInterfaceUtils.InterfaceID)info.UserIfcID.Value, 0)
                                    });
                                if (statusrequests == null || !statusrequests.Any())
                                {
                                    continue;
                                }
                                foreach (var r in statusrequests)
                                {
                                    requests[r] = key;
                                }
                            }
                        }
                    }
                }
                StatusHelper?.UpdateRequests(requests.Keys, 500);
                lock (hwData)
                {
                    SMSDeviceManager.UpdateRequestResults(hwData, requests);
                }
            }
            catch
            {
            }
        }

        #endregion
        #region TMIB

        /// <summary>
        /// Unlike `DefineSensor`, returns null when the key is not a TMIB in `tisf`, so unknown
        /// keys get no proxy. The bus is registered twice: once for the TMIB protocol and once for
        /// the base interface with version 2.0.
        /// </summary>
        private DeviceProxy DefineTMIB(DeviceProxySetter setter)
        {
            TISF.TMIBSettings device = tisf?.TMIBs.ContainsKey(setter.Key) == true ? tisf.TMIBs[setter.Key] : null;
            if (device == null)
            {
                return null;
            }

            setter.UnitType = device.UnitType;
            setter.DeviceID = (int)device.DeviceID;
            setter.BusNr = tisf.Bus(device);
            setter.isTMIBSensor = true;
            setter.Name = device.HMIName;
            setter.IsCoProcessorPossible = false;
            setter.CommunicationType = (CommunicationType)tisf.Topology.getTMIBDevType(device);

            InterfaceCommander.Instance.RegisterDevice(setter.BusNr, ApplicationProtocolType.TMIB);
            InterfaceCommander.Instance.RegisterDevice(setter.BusNr, InterfaceID.ifcBase, new VERSION_STATUS_TAG { Major = 2, Minor = 0 });
            return setter.Proxy;
        }

        /// <summary>
        /// Attaches an `ITMIBDeviceSupport` wrapper only when the proxy has no `ITMIBDevice` yet,
        /// so repeated calls keep the first instance.
        /// </summary>
        private DeviceProxy PrepareTMIB(DeviceProxySetter setter)
        {
            if (!setter.Proxy.GetInterface(out ITMIBDevice _))
            {
                setter.Proxy.AddIfc<ITMIBDevice>(new ITMIBDeviceSupport(setter.Proxy));
            }
            return setter.Proxy;
        }

        /// <summary>
        /// Prepares the proxy, then keeps it only if it passes `CheckTMIBHWData`; otherwise the
        /// result is null.
        /// </summary>
        private DeviceProxy ReplanishTMIB(DeviceProxySetter setter)
        {
            if (!CheckTMIBHWData(PrepareTMIB(setter)))
            {
                return null;
            }

            return setter.Proxy; 
        }

        /// <summary>
        /// True only when the proxy exposes `ITMIBDevice` with a defined firmware version whose
        /// float value is above zero. An undefined or zero version counts as missing hardware data.
        /// </summary>
        private bool CheckTMIBHWData(DeviceProxy device)
        {
            ITMIBDevice itmib = null;
            if (device?.GetInterface(out itmib) != true)
            {
                return false;
            }
            return itmib != null && itmib.FWVersion.IsDefined && 0 < (float)itmib.FWVersion;
        }
        #endregion
        #endregion
        #region FileName

        /// <summary>
        /// The absolute path is resolved anew on each read, so it follows the current base
        /// directory.
        /// </summary>
        internal static string DefQuickConnectProject { get { return FileUtil.GetAbsolutePath("QuickConnect.tisf", true); } }
        #endregion

        /// <summary>
        /// Drops any TMC import left pending from an earlier attempt, so a later `Commit` does not
        /// convert stale data.
        /// </summary>
        public bool Prepare()
        {
            tmpImportedTMCSettings = null;
            tmpImportedTMCSettingsTisfFilename = null;
            return true;
        }

        /// <summary>
        /// Fails only when there is no `contextIW`. New settings that differ from the current ones,
        /// or arrive when none are set, replace the TISF and its configuration, and the background
        /// image follows the overlay image path. The method then records the file name relative,
        /// refreshes the title, converts any pending TMC import, marks the context as started in
        /// the given mode and initializes the configuration.
        /// </summary>
        public bool Commit(WContext.WorkModes workMode, SmartFrame.Modules.View.TMEMConfigurator.TISF.TISFSettings settingsToUse)
        {
            if (contextIW == null)
            {
                return false;
            }
            if (settingsToUse != null)
            {
                if (settings.TISF == null || !settingsToUse.CompareSettings(settings.TISF).AreAllSettingsEqual)
                {
                    // When the view is visible, the background image is cleared first. The
                    // comparison below then sets it to the overlay path unless both resolve to the
                    // same path.
                    if (Shown)
                    {
                        settings.BackGroundImageSettings.ImageFile = string.Empty;
                    }
                    settings.TISF = settingsToUse;
                    settings.TISFConfiguration = settingsToUse.Configuration;

                    var fullPath = FileUtil.GetAbsolutePath(settings.TISF.Location.Overlay.ImageFile);
                    if (FileUtil.GetAbsolutePath(settings.BackGroundImageSettings.ImageFile) != fullPath)
                    {
                        settings.BackGroundImageSettings.ImageFile = fullPath;
                    }
                }
                // The working mode is copied even when the settings compared equal and were not
                // replaced.
                contextIW.EMWorkingMode = settingsToUse.Configuration.workingMode;
            }
            settings.TISFFile = FileUtil.RelativePath(contextIW.SaveToFile);
            form.UpdateTitle();
            // Conversion runs only when a TMC import is pending. A failure only raises a warning
            // and the commit still completes.
            if (tmpImportedTMCSettings != null && !convertTMCSettings())
            {
                ErrorManager.Instance.HandleError(Properties.Resources.str_IW_WM_Convert_CouldNotConvertSettings, SwitchLevel.Warning);
            }
            contextIW.orgSettings = settings;
            contextIW.Started = true;
            contextIW.WorkMode = workMode;
            settings.TISFConfiguration.Init();
            // The new thread only posts `ForceCameras` with `BeginInvoke`, so the call runs on the
            // form's thread after `Commit` has returned.
            new System.Threading.Thread(new System.Threading.ThreadStart(() => { form.BeginInvoke((Action)ForceCameras); })).Start();
            return true;
        }

        /// <summary>
        /// Resolves a settings file for the work mode and loads it into `settingsToUse`, returning
        /// whether that reference ends up non-null. With no saved file yet, Select mode asks for a
        /// file, sending .set files to the importer and loading anything else, while other modes
        /// create a new file. With a saved file, Select mode reloads it and asks for another on
        /// failure, while other modes create again from that path. Exceptions are swallowed, and
        /// the finally block adds any resulting file to the recent history.
        /// </summary>
        public bool EnsureValidSettings(WContext.WorkModes mode, SmartFrame.Modules.View.TMEMConfigurator.TISF.TISFConfiguration.WorkingMode modeEM, string fileSelectorInputText, ref TISF.TISFSettings settingsToUse)
        {
            tmpImportedTMCSettings = null;
            // Measuring in SuperEasyMode ignores the user's input text and always uses the
            // QuickConnect project path.
            if (WContext.WorkModes.Meas == mode && TISF.TISFConfiguration.WorkingMode.SuperEasyMode == (TISF.TISFConfiguration.WorkingMode)modeEM)
            {
                fileSelectorInputText = DefQuickConnectProject;
            }
            try
            {
                if (string.IsNullOrEmpty(contextIW.SaveToFile))
                {
                    if (mode == WContext.WorkModes.Select)
                    {
                        string sNewFileName = getValidFileName(fileSelectorInputText);
                        if (string.IsNullOrWhiteSpace(sNewFileName) || !File.Exists(sNewFileName))
                        {
                            return false;
                        }
                        // The extension is lowercased before the comparison with `EXT_SET`.
                        if (SMSFiles.EXT_SET.Equals(Path.GetExtension(sNewFileName).ToLower()))
                        {
                            if (!importSetFile(sNewFileName, ref settingsToUse))
                            {
                                return false;
                            }
                        }
                        else
                        {
                            // A failed load leaves `SaveToFile` null, so the next call again
                            // starts from the no-file branch.
                            contextIW.SaveToFile = TISF.TISFSettings.Load(sNewFileName, ref settingsToUse, settings.TISFConfiguration) ? sNewFileName : null;
                        }
                    }
                    else
                    {
                        contextIW.SaveToFile = createTISFName(fileSelectorInputText, (TISF.TISFConfiguration.WorkingMode)modeEM, ref settingsToUse);
                    }
                }
                else if (mode == WContext.WorkModes.Select)
                {
                    // If the remembered file no longer loads, the user picks another TISF file.
                    // The outcome then rests only on `settingsToUse`.
                    if (!TISF.TISFSettings.Load(contextIW.SaveToFile, ref settingsToUse, settings.TISFConfiguration))
                    {
                        contextIW.SaveToFile = getTISFName(fileSelectorInputText, ref settingsToUse);
                        TISF.TISFSettings.Load(contextIW.SaveToFile, ref settingsToUse, settings.TISFConfiguration);
                    }
                }
                else
                {
                    // In SuperEasyMode the QuickConnect path replaces the current file name. Since
                    // `createTISFName` shows no dialog in that mode, the file is recreated there
                    // directly.
                    contextIW.SaveToFile = createTISFName(TISF.TISFConfiguration.WorkingMode.SuperEasyMode == (TISF.TISFConfiguration.WorkingMode)modeEM ? DefQuickConnectProject : contextIW.SaveToFile, (TISF.TISFConfiguration.WorkingMode)modeEM, ref settingsToUse);
                }
            }
            catch
            {
            }
            finally
            {
                if (!string.IsNullOrEmpty(contextIW.SaveToFile))
                {
                    TISFHistoryMenu?.HistoryManager?.AddRecentFile(contextIW.SaveToFile);
                }
            }
            return settingsToUse != null;
        }

        /// <summary>
        /// Loads a settings file from outside the wizard. An open wizard is first closed with
        /// save-on-cancel and no prompt. The file is imported, and on the UI thread the settings
        /// are swapped, the TISF file name is recorded, the import events are raised, rendering is
        /// reset and pending TMC data is converted. Afterwards the map rendering is rebuilt, the
        /// configuration initialized and the TISF saved. A wizard that was closed is reopened
        /// afterwards.
        /// </summary>
        public bool EnsureLoadSettings(string fileToLoad)
        {
            Wizard wizwin = contextIW?.Owner;
            bool isWizardwin = wizwin != null;
            if (wizwin != null)
            {
                Window.Invoke(new MethodInvoker(() => { wizwin.saveAtCancel = true; wizwin.askForSave = false; wizwin.close(); }));
            }
            var settingsToUse = settings.TISF;
            if (importSetFile(fileToLoad, ref settingsToUse))
            {
                // `Invoke` blocks until the swap has run, so the rendering setup and save below
                // see the new settings.
                Window.Invoke(new MethodInvoker(() =>
                {
                    settings.TISF = (TISF.TISFSettings)settingsToUse;
                    settings.TISFConfiguration = settingsToUse.Configuration;
                    // The file name is set only when the import produced or found a sibling TISF
                    // file. Otherwise `TISFFile` keeps its earlier value.
                    if (!string.IsNullOrWhiteSpace(tmpImportedTMCSettingsTisfFilename))
                    {
                        settings.TISFFile = FileUtil.RelativePath(tmpImportedTMCSettingsTisfFilename);
                    }
                    settings.OnImportCompleted();
                    settings.OnImportFinalized();
                    form.MDXControl.resetAuxRendering();
                    if (!convertTMCSettings())
                    {
                        ErrorManager.Instance.HandleError(Properties.Resources.str_IW_WM_Convert_CouldNotConvertSettings, SwitchLevel.Warning);
                    }
                }));
                form.MDXControl.SetUpMapImageRendering();
                form.MDXControl.Invalidate();
                settings.TISFConfiguration.Init();
                settings.TISF.Save(settings.TISFFile);
                if (isWizardwin)
                {
                    // The wizard is reopened through `BeginInvoke`, so it appears only after this
                    // method has returned true.
                    Window.BeginInvoke(new MethodInvoker(() => { requestInstallationWizard(false); }));
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears the pending import state, then tries the embedded or sibling TISF route first.
        /// The TMC conversion runs only if that fails, because of the short-circuit `&amp;&amp;`.
        /// When both fail, an error is reported and false is returned.
        /// </summary>
        private bool importSetFile(string fileToLoad, ref TISF.TISFSettings settingsToUse)
        {
            tmpImportedTMCSettings = null;
            tmpImportedTMCSettingsTisfFilename = null;
            if (!importTISFFromSettings(fileToLoad, ref settingsToUse) && !importTMCSettings(fileToLoad, ref settingsToUse))
            {
                ErrorManager.Instance.HandleError(Properties.Resources.str_IW_WM_Convert_CouldNotLoadSettings + Environment.NewLine + Properties.Resources.str_IW_WM_Convert_InvalidOrOldSettings, SwitchLevel.Error);
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Builds the sibling name from the file's base name, e.g. plant.set gives plant plus
        /// `EXT_TISF`. If that file exists, it is loaded and remembered. Otherwise the settings
        /// dictionary is read, and the user is asked for a file when the name is blank or missing.
        /// A supported `TISFSettings` entry in it is saved to the sibling path and loaded back. The
        /// wait indicator is started and always ended in finally.
        /// </summary>
        private bool importTISFFromSettings(string filename, ref TISF.TISFSettings settingsToUse)
        {
            try
            {
                StartWait();
                string tisfFilename = FileUtil.GetCompleteFileNameWithoutExtension(filename) + SMSFiles.EXT_TISF;
                if (!string.IsNullOrWhiteSpace(tisfFilename) && File.Exists(tisfFilename))
                {
                    bool res = TISF.TISFSettings.Load(tisfFilename, ref settingsToUse, settings.TISFConfiguration);
                    if (contextIW != null)
                    {
                        contextIW.SaveToFile = res ? tisfFilename : null;
                    }
                    // Remembered even when the load fails, so `EnsureLoadSettings` can still
                    // record it as the TISF file.
                    tmpImportedTMCSettingsTisfFilename = tisfFilename;
                    return res;
                }
                var settingsDict = string.IsNullOrWhiteSpace(filename) || !File.Exists(filename) ? PropertyEditor.AskLoadDictionaryFromFile(filename, null) as Dictionary<string, object> : PropertyEditor.LoadDictionaryFromFile(filename, null) as Dictionary<string, object>;
                TISF.TISFSettings loadedSettings = null;
                if (settingsDict != null && settingsDict.ContainsKey("TISFSettings"))
                {
                    loadedSettings = settingsDict["TISFSettings"] as TISF.TISFSettings;
                }
                // Only a supported embedded TISF is used. Anything else falls through to false,
                // leaving the TMC route to `importSetFile`.
                if (loadedSettings?.IsSupported == true)
                {
                    if (loadedSettings.Save(tisfFilename) == false)
                    {
                        return false;
                    }
                    bool res = TISF.TISFSettings.Load(tisfFilename, ref settingsToUse, this.settings.TISFConfiguration);
                    if (contextIW != null)
                    {
                        contextIW.SaveToFile = res ? tisfFilename : null;
                    }
                    return true;
                }
            }
            catch
            {
            }
            finally
            {
                EndWait();
            }
            return false;
        }

        /// <summary>
        /// Reads the settings dictionary, asking the user when the name is blank or missing, and
        /// converts it into pending TMC settings. Unsupported results return false. A fresh empty
        /// TISF is created beside the source in EasyMode without a template, and the converted data
        /// stays pending until `convertTMCSettings` merges it. On an exception both pending fields
        /// are cleared.
        /// </summary>
        private bool importTMCSettings(string filename, ref TISF.TISFSettings settingsToUse)
        {
            try
            {
                StartWait();
                Dictionary<string, object> settingsDict = string.IsNullOrWhiteSpace(filename) || !File.Exists(filename) ? PropertyEditor.AskLoadDictionaryFromFile(filename, null) as Dictionary<string, object> : PropertyEditor.LoadDictionaryFromFile(filename, null) as Dictionary<string, object>;
                if (settingsDict != null)
                {
                    tmpImportedTMCSettings = TISF.TISFSettings.CreateTMConfiguratorSettings(settingsDict);
                }
                if (tmpImportedTMCSettings?.IsSupported != true)
                {
                    return false;
                }
                tmpImportedTMCSettingsTisfFilename = FileUtil.GetCompleteFileNameWithoutExtension(filename) + SMSFiles.EXT_TISF;
                bool res = createTISF(tmpImportedTMCSettingsTisfFilename, Modules.View.TMEMConfigurator.TISF.TISFConfiguration.WorkingMode.EasyMode, true, ref settingsToUse);
                if (contextIW != null)
                {
                    contextIW.SaveToFile = res ? tmpImportedTMCSettingsTisfFilename : null;
                }
                return res;
            }
            catch
            {
                tmpImportedTMCSettings = null;
                tmpImportedTMCSettingsTisfFilename = null;
            }
            finally
            {
                EndWait();
            }
            return false;
        }

        /// <summary>
        /// Shows a save dialog preset to the given path, except in SuperEasyMode, which uses the
        /// path directly. Cancelling returns the original path without creating anything. Otherwise
        /// a new file is created at the chosen name, and null is returned if that fails.
        /// </summary>
        private string createTISFName(string path, TISF.TISFConfiguration.WorkingMode mode, ref TISF.TISFSettings settingsToUse)
        {

            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Title = SmartFrame.WPF.Controls.Properties.Resources.SaveTISFFileDialog_Title;
            dlg.FileName = path;
            dlg.DefaultExt = SMSFiles.EXT_TISF;
            dlg.Filter = SmartFrame.Modules.View.TMEMConfigurator.TISF.TISFSettings.tisfFilter;
            if (TISF.TISFConfiguration.WorkingMode.SuperEasyMode != mode)
            {
                bool? result = dlg.ShowDialog();
                // Only an explicit false counts as cancel; a null dialog result proceeds to create
                // the file.
                if (result == false)
                {
                    return path;
                }
            }
            if (!createTISF(dlg.FileName, mode, false, ref settingsToUse))
            {
                return null;
            }
            return dlg.FileName;
        }

        /// <summary>
        /// With `ignoreTemplate` the settings start empty. Otherwise the template named after the
        /// mode is loaded, e.g. EasyMode plus `EXT_TISF_TEMPLATE`, falling back to the Default
        /// template and then to empty settings. A loaded template has its map image, longitude,
        /// latitude and ppm reset. The configuration is always replaced for the mode before saving,
        /// and a failed save sets `settingsToUse` to null.
        /// </summary>
        private bool createTISF(string path, TISF.TISFConfiguration.WorkingMode mode, bool ignoreTemplate, ref TISF.TISFSettings settingsToUse)
        {
            if (ignoreTemplate)
            {
                settingsToUse = new TISF.TISFSettings();
            }
            else
            {
                string templatePath = FileUtil.GetExistingFileName(FileUtil.GetAbsolutePath(mode.ToString() + SMSFiles.EXT_TISF_TEMPLATE), SettingsManager.Instance.LoadDesktopFilePath);
                if (!File.Exists(templatePath))
                {
                    templatePath = FileUtil.GetExistingFileName(FileUtil.GetAbsolutePath("Default" + SMSFiles.EXT_TISF_TEMPLATE), SettingsManager.Instance.LoadDesktopFilePath);
                }
                if (!TISF.TISFSettings.Load(templatePath, ref settingsToUse, settings.TISFConfiguration))
                {
                    settingsToUse = new TISF.TISFSettings();
                }
                else
                {
                    settingsToUse.Location.Map.ImageFile = string.Empty;
                    settingsToUse.Location.Longitude = 0.0d;
                    settingsToUse.Location.Latitude = 0.0d;
                    settingsToUse.Location.Map.ppm = 0;
                }
            }
            settingsToUse.Configuration = TISF.TISFConfiguration.create(mode);
            if (TISF.TISFSettings.Save(settingsToUse, path))
            {
                return true;
            }
            settingsToUse = null;
            return false;
        }

        /// <summary>
        /// Offers TISF and .set files together. Cancelling returns null, which makes
        /// `EnsureValidSettings` fail.
        /// </summary>
        private string getValidFileName(string path)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Title = SmartFrame.WPF.Controls.Properties.Resources.OpenExistingTISFDialog_Title;
            dlg.FileName = path;
            dlg.Multiselect = false;
            dlg.Filter = SmartFrame.Modules.View.TMEMConfigurator.TISF.TISFSettings.tisfFilter + "|" + SmartFrame.Modules.View.TMEMConfigurator.TISF.TISFSettings.setFilter;
            bool? result = dlg.ShowDialog();
            if (result == false)
            {
                return null;
            }
            return dlg.FileName;
        }

        /// <summary>
        /// Offers only TISF files and loads the choice straight into `settingsToUse`. Null means
        /// the user cancelled or the load failed.
        /// </summary>
        private string getTISFName(string path, ref SmartFrame.Modules.View.TMEMConfigurator.TISF.TISFSettings settingsToUse)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Title = SmartFrame.WPF.Controls.Properties.Resources.OpenExistingTISFDialog_Title;
            dlg.FileName = path;
            dlg.Multiselect = false;
            dlg.Filter = SmartFrame.Modules.View.TMEMConfigurator.TISF.TISFSettings.tisfFilter;
            bool? result = dlg.ShowDialog();
            if (result == false)
            {
                return null;
            }
            if (!SmartFrame.Modules.View.TMEMConfigurator.TISF.TISFSettings.Load(dlg.FileName, ref settingsToUse, settings.TISFConfiguration))
            {
                return null;
            }
            return dlg.FileName;
        }

        /// <summary>
        /// Needs supported pending TMC settings. The pending data is merged into the current TISF,
        /// that TISF is pushed into the overall settings, then sensors and map rendering are
        /// refreshed and the pending data cleared. Once past the first check the method returns
        /// true, and an exception inside leaves the pending data set.
        /// </summary>
        private bool convertTMCSettings()
        {
            if (!(tmpImportedTMCSettings?.IsSupported ?? false))
            {
                return false;
            }
            try
            {
                StartWait();
                // The order matters: the imported data must reach the TISF before the second
                // synchronization copies the TISF into the overall settings.
                TISF.TISFSettings.Synchronize(settings.TISF, tmpImportedTMCSettings, form.MDXControl);
                TISF.TISFSettings.Synchronize(settings, settings.TISF, form.MDXControl, false);
                updateSensors();
                form.MDXControl.SetUpMapImageRendering();
                tmpImportedTMCSettings = null;
            }
            catch
            {
            }
            finally
            {
                EndWait();
            }
            return true;
        }

        /// <summary>
        /// Posts `AppHelpers.StartWait` to the window's thread without waiting, so callers pair it
        /// with `EndWait` in a finally block.
        /// </summary>
        private void StartWait()
        {
            Window.BeginInvoke(new MethodInvoker(() => { AppHelpers.StartWait(); }));
        }

        /// <summary>
        /// Also posted asynchronously, so it runs after the `StartWait` posted earlier from the
        /// same thread.
        /// </summary>
        private void EndWait()
        {
            Window.BeginInvoke(new MethodInvoker(() => { AppHelpers.EndWait(); }));
        }
        #region UI
        /// <summary>
        /// Depth-first search that checks the item itself before its children and matches the text
        /// exactly, case included. Only `ToolStripMenuItem` children are searched, and the first
        /// match in menu order wins. A null parent or blank text returns null.
        /// </summary>
        internal ToolStripMenuItem findMenu(String Text, ToolStripMenuItem parent)
        {
            if (parent == null || string.IsNullOrWhiteSpace(Text))
            {
                return null;
            }
            if (Text.Equals(parent.Text))
            {
                return parent;
            }
            if (parent.DropDownItems != null)
            {
                foreach (ToolStripMenuItem child in parent.DropDownItems.OfType<ToolStripMenuItem>())
                {
                    ToolStripMenuItem res = findMenu(Text, child);
                    if (res != null)
                    {
                        return res;
                    }
                }
            }
            return null;
        }

        #endregion
    }
}
