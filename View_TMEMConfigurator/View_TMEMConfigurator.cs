/*
 * Keeps per-device hardware proxy data for a configurator view in step with the sensors and TMIB
 * devices listed in the loaded tisf settings, using integer device keys and the SMSDeviceManager
 * inherited from the base view. When a listed sensor reports CONNECTED, a shared Delayer re-runs
 * InitHWProxies. That method takes a snapshot of version fields of active sensors on a worker
 * thread, completes their hardware data through EnsureAllHWBGW, compares the values again, and
 * raises NewHWInfo if any changed. The form then reloads its CAN specification. Prepare and
 * Replanish move a proxy through DeviceProxy status levels and pick a sensor or TMIB path by key.
 * GetRequestData maps interpretation types to status data types. HWInfoUpdateStart wires the event
 * handlers and HWInfoUpdateStop removes them.
 */
using SmartFrame.App.Settings;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.App;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.App.Module.IO;
using SmartFrame.WPF.Controls;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.TargetDraw;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Text;
using System.Windows.Forms;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Basic.CANSpec;
using SmartFrame.App.Settings.Module;
using SmartFrame.App.Settings.Module.View;
using Microsoft.DirectX;

using IGetValue = SmartFrame.Basic.CANSpec.IGetValue;
using System.Net.Http;
using static SmartFrame.Basic.SMSInterfaceUtils;
using SmartFrame.Basic.CANSpecUtils.RRStatus;
using System.Threading;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using SmartFrame.Basic.HttpClient.Interfaces;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Modules.View.DataRecorder;
using SmartFrame.App.Module;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Generics.Manager;
using SmartFrame.App.Module.HW;

namespace SmartFrame.Modules.View.TMEMConfigurator  //use this namespace to avoid name colission!!
{
    public partial class View_TMEMConfigurator : View_TargetDraw, IDeviceFoster, ISettingsLoader, IOriginator<TISFSettings>, IViewTMEMConfigurator, IModuleIdentifier, INotifyPropertyChanged, IGetSetParam, IDisposable, ICamSubscriber, ICamStatusInfoSubscriber, IWizardMaster  //this part of class is generic, that means no reference to '#if TMROAD' instructions!
    {
        /// <summary>
        /// Created lazily under delayerLock by the first connected-sensor event and then reused, so
        /// later events call Start on the same instance instead of creating another.
        /// </summary>
        private Delayer UpdateHWInfoDelayer = null;
        private SmartFrame.App.Settings.Module.View.TMConfiguratorSettings tmpImportedTMCSettings = null;
        private string tmpImportedTMCSettingsTisfFilename = null;

        private ToolStripMenuItem tsmiOpenFile;
        private ToolStripMenuItem tsmiSaveFile;
        internal ToolStripMenuItem tsmiRuler;
        internal ToolStripMenuItem tsmiAngleRuler;
        internal ToolStripMenuItem tsmiPowerMeter;
        internal ToolStripMenuItem tsmiOrientationTool;
        private ToolStripMenuItem tsmiIW;

        private RecentFilesContextMenu TISFHistoryMenu = null;
        private const string LoadTISFtsmi = "LoadTISF";
        private const string SaveTISFAstsmi = "SaveTISFAs";
        private const string ConvertTISFtsmi = "ConvertTISF";
        private const string IWtsmi = "StartIW";
        private const string TWtsmi = "StartTW";
        private const string Rulertsmi = "RulerOnOff";
        private const string AngleRulertsmi = "AngleRulerOnOff";
        private const string PowerMetertsmi = "PowerMeterOnOff";
        private const string OrientationTooltsmi = "OrientationOnOff";

        /// <summary>
        /// Null until the view's form exists, so most callers reach it through ?. and become no-ops
        /// without a form.
        /// </summary>
        internal TMEMConfiguratorForm form = null;

        internal TISFBatchHelper tisfBatchHelper;

        internal CommunicationHelper communicationHelper = null;

        internal bool Shown = false;

        internal bool initialSettingsComplete = false;

        //SmartFrame TMAS specific Settings
        internal SmartFrame.App.Settings.Module.View.TMEMConfiguratorSettings settings = null;

        //we need this status, to prevent serial port from exceptions
        private bool m_Disposed = false;

        private bool showLaneAssignmentTemp;
        private DataEventArgs bitStatesOutputCommandDataEventArgs;
        internal const int AddCameraFromMaster = 0;
        internal const int RemoveCameraFromMaster = 0;
        private bool inSubscriberCall;
        internal BatchBackgroundWorker BBGW;
        private const double MinMarginForStopbar = 6d;
        private const double StopBarDetectionLevel = 33d;
        private const double PedestrianDetectionLevel = 32.95;
        private const double BikeDetectionLevel = 27d;
        private const double CarDetectionLevel = 20d;
        private const double TruckDetectionLevel = 10d;
        private const double AnyDetectionLevel = 0d;
        private const double AOICheckGranularity = 1d;
        private IHttpClient RESTrequester;
        internal IWContext contextIW;
        public WindowDocker Docker;

        #region Constructors and Destructors

        #endregion Constructors and Destructors

        #region Public Properties

        /// <summary>
        /// The sensor interface comes from the valid device proxy for s.Key. When there is no
        /// HWManager or no proxy, null is passed to SensorCompleteData.Create in its place.
        /// </summary>
        internal SensorCompleteData createSensorData(SensorSettings s, ICalculatedLane calcLanes)
        {
            int key = s.Key;
            ICalculatedLane cl = calcLanes;
            DeviceProxy device = GetValidDeviceProxy(s.Key);
            return SensorCompleteData.Create(this, key, cl, device != null ? DeviceProxyUtil.TMSensor(device) : null);
        }

        /// <summary>
        /// Reads the MDXControl's per-sensor data and returns null while the form or its MDXControl
        /// is not yet created.
        /// </summary>
        internal SensorCompleteData getSensorData(int Key)
        {
            return form?.MDXControl?.getSensorData(Key);
        }

        /// <summary>
        /// Clears the MDXControl's cached data for this sensor so it is rebuilt, and does nothing
        /// without a form. ResetDeviceProxies calls it for each sensor key it refreshes.
        /// </summary>
        internal void resetSensorData(int Key)
        {
            form?.MDXControl?.resetSensorData(Key);
        }

        internal void resetSensorLoadData(int key)
        {
            form?.MDXControl?.resetSensorLoadData(key);
        }

        /// <summary>
        /// Builds a device-to-master map. Every sensor first maps to itself. Then each real TMIB
        /// maps to itself, and each of its listed sensors that exists in tisf.Sensors is
        /// overwritten to map to that TMIB. Example: sensor 3 listed under TMIB 48 ends as
        /// proxy3→proxy48, while sensor 5 under no TMIB stays proxy5→proxy5. The TMIB loop must run
        /// after the sensor loop for the overwrite to win.
        /// </summary>
        private Dictionary<IDevice, IDevice> GetDeviceMasterMapping()
        {
            Dictionary<IDevice, IDevice> mapping = new Dictionary<IDevice, IDevice>();
            // add sensors to dictionary
            foreach (SensorSettings s in tisf.Sensors.Values)
            {
                DeviceProxy device = GetValidDeviceProxy(s.Key);
                mapping[device] = device;
            }
            // add TMIBs and connected sensors to Dictionary
            foreach (TMIBSettings t in tisf.RealTMIBs)
            {
                DeviceProxy master = GetValidDeviceProxy(t.Key);
                mapping[master] = master;
                foreach (int sensorkey in t.Sensors)
                {
                    if (tisf.Sensors.ContainsKey(sensorkey))
                    {
                        mapping[GetValidDeviceProxy(sensorkey)] = master;
                    }
                }
            }
            return mapping;
        }


        /// <summary>
        /// Each call adds one more subscription to both events, so pair every call with one
        /// HWInfoUpdateStop.
        /// </summary>
        public void HWInfoUpdateStart()
        {
            NewHWInfo += HandleNewHWInfo;
            SensorStatusProxy.Execute += SensorStatusProxy_Execute;
        }

        public void HWInfoUpdateStop()
        {
            NewHWInfo -= HandleNewHWInfo; ;
            SensorStatusProxy.Execute -= SensorStatusProxy_Execute;
        }

        /// <summary>
        /// Reacts only to SensorStatusProxy.Data events whose Property action reports the "State"
        /// property, and only when that sensor is CONNECTED and is listed in tisf.Sensors. Events
        /// that arrive while DeviceManager.IsBusy is set are dropped entirely, not deferred.
        /// </summary>
        private void SensorStatusProxy_Execute(object sender, MouseEventArgs e)
        {
            if (DeviceManager.IsBusy)
            {
                return;
            }
            if (e is SensorStatusProxy.Data)
            {
                SensorStatusProxy.Data data = (SensorStatusProxy.Data)e;
                if (data.action == SensorStatusProxy.Action.Property && data.sensor != null &&
                    data.propertyName.Equals("State"))
                {
                    SensorStatusWrapper sensor = data.sensor;
                    if (sensor.State == CommunicationState.CONNECTED && tisf.Sensors.ContainsKey(sensor.DeviceKey))
                    {
                        // The lock keeps concurrent status events from each creating their own
                        // Delayer.
                        lock (delayerLock)
                        {
                            if (UpdateHWInfoDelayer == null)
                            {
                                UpdateHWInfoDelayer = new Delayer(5000, null, _ =>
                                {
                                    // Called without a device list, so the run covers whatever
                                    // GetListOfDevices returns for null, not just the sensor that
                                    // connected.
                                    InitHWProxies();
                                });
                            }
                            UpdateHWInfoDelayer.Start();
                        }
                    }
                    
                }
            }
        }

        public event EventHandler NewHWInfo;
        /// <summary>
        /// Runs on the thread that raised NewHWInfo, which for InitHWProxies is its worker thread.
        /// It dereferences form without a null check.
        /// </summary>
        private void HandleNewHWInfo(object sender, EventArgs e)
        {
            form.ForceInterpreterToReloadCANSpec();
        }

        #endregion Public Properties

        #region Public Methods

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Forwards a CAN history command to the form's history window and ignores it when no form
        /// exists.
        /// </summary>
        private void HandleSFCommand_CANHistory(SFCommand sfCommand)
        {
            if (form != null)
            {
                form.CANHistoryWindow(sfCommand);
            }
        }

        #endregion Private Methods }

        #region Device Management

        /// <summary>
        /// Re-exposes the base manager internally. It can be null, which is why the proxy helpers
        /// below use ?. and return null or do nothing in that case.
        /// </summary>
        internal SMSDeviceManager HWManager
        {
            get { return base.HWManager; }
        }

        /// <summary>
        /// Only drops stored device data. Unlike ResetDeviceProxies it does not request the data
        /// again afterwards.
        /// </summary>
        internal void ClearDeviceProxies(ICollection<int> deviceKeys = null)
        {
            HWManager?.ResetDeviceData(deviceKeys);
        }

        /// <summary>
        /// A null array stays null, which the list overload passes on as "no specific devices".
        /// </summary>
        internal void ResetDeviceProxies(params int[] deviceKeys)
        {
            ResetDeviceProxies(deviceKeys?.ToList());
        }
        /// <summary>
        /// First clears the manager's data for the keys, then asks for valid data again for each
        /// key in the expanded list. Sensor keys also get their view-side cache reset, so the
        /// display cannot keep values from the discarded proxy.
        /// </summary>
        internal void ResetDeviceProxies(ICollection<int> deviceKeys = null)
        {
            HWManager?.ResetDeviceData(deviceKeys);
            foreach (int dkey in GetListOfDevices(deviceKeys))
            {
                HWManager?.GetValidDeviceData(this, dkey);
                if (tisf.Sensors.ContainsKey(dkey))
                {
                    resetSensorData(dkey);
                }
            }
        }

        /// <summary>
        /// A null argument means all active sensors of the current tisf. With no tisf loaded the
        /// call returns without touching any proxy.
        /// </summary>
        internal void ResetSensorProxies(ICollection<SensorSettings> sensors = null)
        {
            if (sensors == null)
            {
                sensors = tisf?.ActiveSensors;
            }
            if (sensors == null)
            {
                return;
            }
            ResetDeviceProxies(sensors.Select(s => s.Key).ToArray());
        }

        /// <summary>
        /// After the base class ensures the proxies, forces the interpreter to reload the CAN spec
        /// so that decoding follows the possibly changed device information.
        /// </summary>
        internal ICollection<int> EnsureHWProxies(ICollection<int> forDevices)
        {
            ICollection<int> result = base.EnsureHWProxies(forDevices);
            form?.ForceInterpreterToReloadCANSpec();
            return result;
        }

        internal void InitHWProxies(params int[] forDevices)
        {
            InitHWProxies(forDevices?.ToList());
        }
        /// <summary>
        /// Returns at once without a HWManager or when the expanded device list is empty. Otherwise
        /// the work runs on a new thread and this call returns before it finishes.
        /// </summary>
        internal void InitHWProxies(ICollection<int> forDevices = null)
        {
            if (HWManager == null)
            {
                return;
            }

            // These are static flags on SMSDeviceManager, so clearing them here affects every user
            // of that class, not just this view.
            SMSDeviceManager.Support0C = false;
            SMSDeviceManager.SupportTMIB = false;
            forDevices = GetListOfDevices(forDevices);

            if (!forDevices.Any())
            {
                return;
            }

            // InitHWParThreadGate serializes overlapping runs, so a second call waits for the
            // first before it takes its own snapshot.
            Thread initParThread = new Thread(() =>
            {
                bool broadcast = false;
                lock (InitHWParThreadGate)
                {
                    try
                    {
                        // All arrays are indexed in parallel with forDevices.ElementAt(count).
                        // Context slots stay null for keys that are inactive or listed in neither
                        // Sensors nor TMIBs.
                        object[] Context = new object[forDevices.Count];

                        int[] sensorFWConfigurations = new int[forDevices.Count];
                        int[] sensorInterfaceIDs = new int[forDevices.Count];
                        int[] sensorInterfaceVersions = new int[forDevices.Count];
                        int[] sensorTrackingStatusVersions = new int[forDevices.Count];
                        int[] sensorStatisticModuleVersions = new int[forDevices.Count];
                        uint[] sensorSplineStatusVersions = new uint[forDevices.Count];
                        uint[] sensorPolygonStatusVersions = new uint[forDevices.Count];

                        for (int count = 0; count < Context.Length; count++)
                        {
                            Context[count] = null;
                            int keycount = forDevices.ElementAt(count);
                            if (tisf?.Sensors.ContainsKey(keycount) == true)
                            {
                                SensorSettings s = tisf.Sensors[keycount];
                                if (s.IsActive)
                                {
                                    Context[count] = s;
                                    DeviceProxy device = HWManager.GetDeviceData(this, keycount);
                                    // With no device, FWConfiguration defaults to -1 and the other
                                    // fields to 0. The comparison loop uses the same defaults, so
                                    // a device missing both before and after does not count as a
                                    // change.
                                    sensorFWConfigurations[count] = device != null ? DeviceProxyUtil.TMStatus(device).FWConfiguration : -1;
                                    sensorStatisticModuleVersions[count] = device != null ? DeviceProxyUtil.TMSensor(device).StatisticModuleVersion.Value : 0;
                                    sensorInterfaceIDs[count] = device != null ? SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.SWInfo(device).UserIfcID.Value : 0;
                                    sensorInterfaceVersions[count] = VersionUtil.VersionMM(device != null ? SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.SWInfo(device).UserIfcMajorVersion.Value : 0, device != null ? SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.SWInfo(device).UserIfcMinorVersion.Value : 0);
                                    sensorTrackingStatusVersions[count] = device != null ? VersionUtil.VersionMM((VERSION_STATUS_TAG)SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.TRKVersion(device)) : 0;
                                    sensorSplineStatusVersions[count] = device != null ? SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.SplineStatus(device).Version : 0;
                                    sensorPolygonStatusVersions[count] = device != null ? SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.PolygonStatus(device).Version : 0;
                                }
                            }
                            else if (tisf?.TMIBs.ContainsKey(keycount) == true)
                            {
                                TMIBSettings t = tisf.TMIBs[keycount];
                                if (t.IsActive)
                                {
                                    Context[count] = t;
                                }
                            }
                        }
                        // Completes hardware data for the devices gathered in Context. The error
                        // text it returns is not used here, so failures show only as unchanged
                        // values in the comparison below.
                        EnsureAllHWBGW(this, new BGWDelegateArguments(Context));
                        //Senseor HMI update
                        for (int count = 0; count < sensorFWConfigurations.Length; count++)
                        {
                            int keycount = forDevices.ElementAt(count);
                            if (tisf?.Sensors.ContainsKey(keycount) == true)
                            {
                                SensorSettings s = tisf.Sensors[keycount];
                                if (s.IsActive)
                                {
                                    DeviceProxy device = HWManager.GetDeviceData(this, keycount);
                                    // A changed FWConfiguration also notifies the MDXControl for
                                    // that specific sensor. The other fields only set broadcast.
                                    // Example: a spline status version of 0 before, because there
                                    // was no device yet, and 3 after makes broadcast true.
                                    if (sensorFWConfigurations[count] != (device != null ? DeviceProxyUtil.TMStatus(device).FWConfiguration : -1))
                                    {
                                        broadcast = true;
                                        form?.MDXControl?.NotifyPropertyChanged(s, "FWConfiguration");
                                    }
                                    broadcast |= sensorStatisticModuleVersions[count] != (device != null ? DeviceProxyUtil.TMSensor(device).StatisticModuleVersion.Value : 0);
                                    broadcast |= sensorInterfaceIDs[count] != (device != null ? SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.SWInfo(device).UserIfcID.Value : 0);
                                    broadcast |= sensorInterfaceVersions[count] != VersionUtil.VersionMM(device != null ? SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.SWInfo(device).UserIfcMajorVersion.Value : 0, device != null ? SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.SWInfo(device).UserIfcMinorVersion.Value : 0);
                                    broadcast |= sensorTrackingStatusVersions[count] != (device != null ? VersionUtil.VersionMM((VERSION_STATUS_TAG)SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.TRKVersion(device)) : 0);
                                    broadcast |= sensorSplineStatusVersions[count] != (device != null ? SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.SplineStatus(device).Version : 0);
                                    broadcast |= sensorPolygonStatusVersions[count] != (device != null ? SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.PolygonStatus(device).Version : 0);
                                }
                            }
                        }
                    }
                    catch
                    {
                        // ignored
                    }
                }
                // Raised outside the lock so handlers do not hold the gate, and only while a tisf
                // is still loaded.
                if (broadcast && tisf != null)
                {
                    NewHWInfo?.Invoke(this, EventArgs.Empty);
                }
            });
            initParThread.Start();
        }

        /// <summary>
        /// Returns an empty string when tisf, Context or the status batch helper is missing, or
        /// when no sensor is left. Otherwise it returns "\n" followed by " " plus each HMIName, for
        /// example "\n S1 S2". The keys EnsureHWData returns replace the Context's sensor
        /// collection in place, so the caller's Context is changed too.
        /// </summary>
        internal string getNotVerifiedDevices(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (tisf == null || Context == null)
            {
                return string.Empty;
            }
            ParameterBatchHelper batchHelper = StatusHelper?.BatchHelper;
            if (batchHelper == null)
            {
                return string.Empty;
            }
            int percentage = batchHelper.EndPercentage;
            // Collapses the helper's percentage range to its start while EnsureHWData runs. The
            // finally block restores the saved end value even if the call throws.
            batchHelper.EndPercentage = batchHelper.StartPercentage;

            ICollection<SensorSettings> sensors = Context.Sensors;
            try
            {
                ICollection<int> keys = new List<int>();
                foreach (SensorSettings s in sensors)
                {
                    keys.Add(s.Key);
                }
                keys = HWManager.EnsureHWData(keys, this, DefHWTemplates);
                sensors.Clear();
                foreach (int key in keys)
                {
                    if (tisf?.Sensors.ContainsKey(key) == true)
                    {
                        sensors.Add(tisf.Sensors[key]);
                    }
                }
            }
            catch
            {

            }
            finally
            {
                if (batchHelper != null)
                {
                    batchHelper.EndPercentage = percentage;
                }
                // Always tells the MDXControl that proxies were updated, whether or not the update
                // succeeded.
                form?.MDXControl?.NotifyPropertyChanged(this, "HWProxiesUpdate");
            }

            if (sensors == null || !sensors.Any())
            {
                return string.Empty;
            }
            StringBuilder failedSensorNames = new StringBuilder("\n");
            foreach (SensorSettings s in sensors)
            {
                failedSensorNames.Append(" " + s.HMIName);
            }
            return failedSensorNames.ToString();
        }

        /// <summary>
        /// Wraps the same sensor list in the incomplete-hardware message. An empty string means
        /// nothing is left unverified.
        /// </summary>
        internal string EnsureAllHWBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            string result = getNotVerifiedDevices(Master, Context);
            if (!string.IsNullOrWhiteSpace(result))
            {
                return string.Format(Resources.NotCompleteHWBGWError, result);
            }
            return string.Empty;
        }

        /// <summary>
        /// Same check as EnsureAllHWBGW, worded as a connection-verification error.
        /// </summary>
        internal string VerifyConnection(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            string result = getNotVerifiedDevices(Master, Context);
            if (!string.IsNullOrWhiteSpace(result))
            {
                return string.Format(Resources.err_CannotVerifyConnection, result);
            }
            return string.Empty;
        }

        /// <summary>
        /// Requires a loaded tisf, since it is read without a null check. It narrows active sensor
        /// keys to those the manager still reports as incomplete, then to those whose status proxy
        /// is alive, and re-initializes only those. Without a HWManager the list is empty.
        /// </summary>
        internal void EnsureHWVersionForAmbiguous()
        {
            // specified sensors might not exist. Must not assume that existence.
            List<int> uncompleated = new List<int>(tisf.Sensors.Keys.Where((key) => tisf.Sensors[key].IsActive));
            List<int> updateSensors = new List<int>();
            foreach (int key in HWManager?.GetDevicesWithUncompleteData(uncompleated) ?? Enumerable.Empty<int>())
            {
                if (SensorStatusProxy.getSensorStatus(key)?.IsAlive == true)
                {
                    updateSensors.Add(key);
                }
            }
            InitHWProxies(updateSensors);
        }
        /// <summary>
        /// returns null if no hw manager is set
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        internal DeviceProxy GetExistingDeviceProxy(int key)
        {
            return HWManager?.GetExistingDeviceData(this, key);
        }
        /// <summary>
        /// returns null if no hw manager is set
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        internal DeviceProxy GetValidDeviceProxy(int key)
        {
            return HWManager?.GetValidDeviceData(this, key);
        }
        /// <summary>
        /// returns null if no hw manager is set
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        internal DeviceProxy GetDeviceProxy(int key)
        {
            return HWManager?.GetDeviceData(this, key);
        }

        /// <summary>
        /// returns null if no hw manager is set
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        internal DeviceProxy GetDeviceProxyThreadSafe(int key)
        {
            return HWManager?.GetDeviceDataThreadSafe(this, key);
        }

        /// <summary>
        /// ifc starts as null. The method returns false when there is no manager, no proxy, or the
        /// proxy lacks interface T.
        /// </summary>
        internal bool GetDeviceProxy<T>(out T ifc, int key) where T : class, IBusDevice
        {
            ifc = default(T);
            return GetDeviceProxy(key)?.GetInterface<T>(out ifc) ?? false;
        }

        /// <summary>
        /// Returns null when the manager or the proxy is missing. Otherwise it returns the proxy's
        /// software info via DeviceProxyUtil.
        /// </summary>
        internal IDeviceSWInfo GetSensorSWInfo(int key)
        {
            SMSDeviceManager manager = HWManager;
            if (manager == null)
            {
                return null;
            }

            DeviceProxy device = manager.GetDeviceData(this, key);
            if (device == null)
            {
                return null;
            }
          return SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.SWInfo(device);
        }


        /// <summary>
        /// Same null rules as GetSensorSWInfo, but returns the proxy's sensor interface.
        /// </summary>
        internal ITMSensor GetSensorProxy(int key)
        {
            SMSDeviceManager manager = HWManager;
            if (manager == null)
            {
                return null;
            }

            DeviceProxy device = manager.GetDeviceData(this, key);
            if (device == null)
            {
                return null;
            }
            return DeviceProxyUtil.TMSensor(device);
        }

        /// <summary>
        /// Same null rules, returning the TMIB device interface of the proxy.
        /// </summary>
        internal ITMIBDevice GetTMIBProxy(int key)
        {
            SMSDeviceManager manager = HWManager;
            if (manager == null)
            {
                return null;
            }

            DeviceProxy device = manager.GetDeviceData(this, key);
            if (device == null)
            {
                return null;
            }
            return DeviceProxyUtil.TMIBDevice(device);
        }

        /// <summary>
        /// Same null rules, returning the TMIB status tag of the proxy.
        /// </summary>
        internal TMIB_STATUS_TAG GetTMIBStatus(int key)
        {
            SMSDeviceManager manager = HWManager;
            if (manager == null)
            {
                return null;
            }

            DeviceProxy device = manager.GetDeviceData(this, key);
            if (device == null)
            {
                return null;
            }
            return DeviceProxyUtil.TMIBStatus(device);
        }

        /// <summary>
        /// Passes the source and mask to the manager and returns its result string, or null when
        /// there is no HWManager.
        /// </summary>
        internal string Update(int key, IGetValue source, ulong mask)
        {
            return HWManager?.UpdateDeviceData(key, source, mask);
        }

        #endregion Device Management

        #region SmartFrame.Modules.DataPro.Commander.IDeviceFoster implementation
        /// <summary>
        /// A key with no proxy, including the case of no manager, counts as SMv2.
        /// </summary>
        internal bool IsSMv2(int key)
        {
            DeviceProxy device = GetDeviceProxy(key);
            if (device == null)
            {
                return true;
            }

            return DeviceProxyUtil.IsSMv2(device);
        }

        /// <summary>
        /// The hardware data of a sensor; null until the hardware check has read its region.
        /// </summary>
        internal TISFBatchHelper.SensorHWParameter getSensorHWData(int key)
        {
            var status = GetDeviceProxy(key).TMStatus();
            // Wraps the status only when it exists and bit 63 of its InitializedFields is set.
            // Otherwise it returns null.
            return status != null && status.InitializedFields.IsBitSet(63) ? new TISFBatchHelper.SensorHWParameter { TMStatus = status } : null;
        }

        /// <summary>
        /// Requires an interface match and then the range check of SWInfo.IsVersion. maxVersion
        /// defaults to int.MaxValue, so omitting it leaves the range open at the top.
        /// </summary>
        internal static bool CheckSensorHWData(DeviceProxy device, InterfaceID ifcID, int minVersion, int maxVersion = int.MaxValue)
        {
            return CheckSensorHWData(device, ifcID) && SmartFrame.Modules.DataPro.Commander.DeviceProxyUtil.SWInfo(device)?.IsVersion(minVersion, maxVersion) == true;
        }

        /// <summary>
        /// Returns false when there is no device or no IVersionDevice interface. It returns true
        /// only for a valid user device with a defined interface ID equal to one of ifcIDs. An
        /// empty ifcIDs list therefore always gives false.
        /// </summary>
        internal static bool CheckSensorHWData(DeviceProxy device, params InterfaceID[] ifcIDs)
        {
            IVersionDevice sensorVersion;
            if (device?.GetInterface(out sensorVersion) != true)
            {
                return false;
            }
            return sensorVersion?.ValidUserDevice == true && sensorVersion.UserIfcID.IsDefined
                && ifcIDs.Where(ifcID => sensorVersion.UserIfcID.Value == (int)ifcID).Any();
        }

        /// <summary>
        /// Relies on the ordering of DeviceProxy.Status values. A proxy already at Defined or above
        /// is returned unchanged. Keys 48 through 51 take the TMIB path and every other key the
        /// sensor path. Below Alive the proxy is first defined and marked Alive. If
        /// SetUserIfcStatus yields null, the preparation step is skipped and null is returned.
        /// Otherwise the result of the Prepare step replaces the proxy and is marked Defined.
        /// </summary>
        public override DeviceProxy Prepare(DeviceProxySetter setter)
        {
            if (DeviceProxy.Status.Defined <= setter.State(this))
            {
                return setter.Proxy;
            }
            bool isTMIB = setter.Key >= 48 && setter.Key < 52;

            DeviceProxy proxy = setter.Proxy;
            if (DeviceProxy.Status.Alive > setter.State(this))
            {
                proxy = isTMIB ?  DefineTMIB(setter) : DefineSensor(setter);
                proxy?.Set(this, DeviceProxy.Status.Alive);
            }
            proxy = DeviceProxy.SetUserIfcStatus(proxy, this);
            if (proxy != null)
            {
                proxy = isTMIB ? PrepareTMIB(setter) : PrepareSensor(setter);
            }
            proxy?.Set(this, DeviceProxy.Status.Defined);
            return proxy;
        }

        /// <summary>
        /// A proxy already at Alive or above is returned unchanged. Otherwise it goes through
        /// Prepare. Keys below 48 then run PrepareSensor again and all other keys ReplanishTMIB, so
        /// this split differs from the 48–51 range Prepare uses.
        /// </summary>
        public override DeviceProxy Replanish(DeviceProxySetter setter)
        {
            if (DeviceProxy.Status.Alive <= setter.State(this))
            {
                return setter.Proxy;
            }

            DeviceProxy proxy = Prepare(setter);
            if (proxy != null)
            {
                proxy = setter.Key < 48 ? PrepareSensor(setter) : ReplanishTMIB(setter);
            }

            if (proxy != null)
            {
                // Pushes the single replenished proxy to UpdateHWData on a new thread. The proxy
                // is returned without waiting for that update.
                Thread Thread = new Thread(() =>
                {
                    UpdateHWData(new Dictionary<int, DeviceProxy> { { setter.Key, proxy } });
                });

                Thread.Start();
            }

            return proxy;
        }

        /// <summary>
        /// Returns the devices unchanged as a new list, with no filtering or reordering.
        /// </summary>
        public override ICollection<int> AdjustDeviceList(IEnumerable<int> devices)
        {
            return devices.ToList();
        }

        /// <summary>
        /// Selects by VersionMM of the software info, which is 0 when swInfo is null. Example: 612
        /// goes to V6, 540 to V5, and 420 or no info to V4. V5 and V6 both delegate to V4, so every
        /// version currently gets the same mapping.
        /// </summary>
        public override Type GetRequestData(IDeviceSWInfo swInfo, InterpretationTypes type, ref int bit)
        {
            int version = swInfo != null ? VersionUtil.VersionMM(swInfo) : 0;
            if (VersionUtil.IsVersion(version, 600, int.MaxValue))
            {
                return GetRequestDataV6(swInfo, type, ref bit);
            }
            if (VersionUtil.IsVersion(version, 500, int.MaxValue))
            {
                return GetRequestDataV5(swInfo, type, ref bit);
            }
            return GetRequestDataV4(swInfo, type, ref bit);
        }
        private Type GetRequestDataV4(IDeviceSWInfo swInfo, InterpretationTypes type, ref int bit)
        {
            // The type is normalized by refInterpretationType before matching. Unlisted types
            // return null, and bit is never changed.
            switch (InterpretationTypeUtil.refInterpretationType(type))
            {
                #region standard - device diagnostic
                case InterpretationTypes.APP_TSStatus:
                    {
                        return typeof(AppTMStatus);
                    }
                case InterpretationTypes.TrackingStatus:
                    {
                        return typeof(TrackingStatus);
                    }
                case InterpretationTypes.SensorSplineStatus:
                    {
                        return typeof(SplineStatus);
                    }
                case InterpretationTypes.SensorPolygonStatus:
                    {
                        return typeof(PolygonStatus);
                    }
                case InterpretationTypes.SensorPDIStatus:
                    {
                        return typeof(PDIInfo);
                    }
                // Both RDI status variants map to the same data type.
                case InterpretationTypes.SensorCompleteRDIStatus:
                case InterpretationTypes.SensorCompleteRDIStatus2:
                    {
                        return typeof(TMInterfaceInfo);
                    }
                case InterpretationTypes.BootStatus:
                    {
                        return typeof(BootloaderStatus);
                    }
                case InterpretationTypes.ModControlStatus:
                    {
                        return typeof(ModControlStatus);
                    }
                case InterpretationTypes.BaseIfcStatus:
                    {
                        return typeof(BaseInterfaceInfo);
                    }
                case InterpretationTypes.UserIfcStatus:
                    {
                        return typeof(UserInterfaceInfo);
                    }
                    #endregion
            }
            return null;
        }
        private Type GetRequestDataV5(IDeviceSWInfo swInfo, InterpretationTypes type, ref int bit)
        {
            return GetRequestDataV4(swInfo, type, ref bit);
        }
        private Type GetRequestDataV6(IDeviceSWInfo swInfo, InterpretationTypes type, ref int bit)
        {
            return GetRequestDataV4(swInfo, type, ref bit);
        }
        #endregion

        #region Remote command handling
        /// <summary>
        /// Overrides with an empty body, so a NewCANSpec remote command is ignored in this view and
        /// the base handling is not called.
        /// </summary>
        protected override void HandleSFCommand_NewCANSPec(SFCommand sfCommand)
        {
        }
        #endregion
    }
}
