/*
 * Keeps a process-wide table of device proxies by key, fills it by probing devices over the bus,
 * and keeps their interface queries complete. EnsureHWData drives the flow: incomplete keys go
 * through initDevices, which builds proxies in a working table, guesses and probes each unknown
 * device's protocol stage by stage, registers the interfaces it finds and stores the accepted
 * proxies. Later, templates become status requests that are sent as one batch outside the table
 * lock, and each result is written back to its device. During a reset, the shared resetRequired
 * list makes every loop skip the keys being removed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SmartFrame.App.Module.IO;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Modules.DataPro.Interpretation;
using RRStatus = SmartFrame.Basic.CANSpecUtils.RRStatus;

namespace SmartFrame.Modules.DataPro.Commander
{
    /// <summary>
    /// Raises PropertyChanged with the DeviceProxy type name after new proxies are stored, so
    /// listeners can reload the device table.
    /// </summary>
    public class SMSDeviceManager : INotifyPropertyChanged
    {
        /// <summary>
        /// When set, stage 0 asks telemotion units for their telemotion info.
        /// </summary>
        public static bool SupportTMIB = true;
        /// <summary>
        /// Sets BatchHelper.AllowParProtocol during probing and enables the final USER_PC stage.
        /// </summary>
        public static bool Support0C = true;

        /// <summary>
        /// Shared by every manager instance and holds the accepted proxies. Each reader and writer
        /// here locks on the dictionary itself.
        /// </summary>
        internal static Dictionary<int, DeviceProxy> HWData = new Dictionary<int, DeviceProxy>();
        /// <summary>
        /// Scratch table that each createDeviceProxies call rebuilds. Its contents are what
        /// initDevices offers to the foster, and UpdateDeviceData writes into it as well as into
        /// HWData.
        /// </summary>
        private static Dictionary<int, DeviceProxy> HWWorkingData = new Dictionary<int, DeviceProxy>();

        /// <summary>
        /// Null when no reset is running. During a reset it holds the keys being removed, and an
        /// empty collection stands for all keys.
        /// </summary>
        private static ICollection<int> resetRequired = null;
        /// <summary>
        /// Example: during ResetDeviceData() the list is empty, so ResetRequired(7) is true for any
        /// key. During a reset of {3}, only key 3 gives true. Afterwards the list is null and every
        /// key gives false.
        /// </summary>
        public static bool ResetRequired(int key) => resetRequired != null && (!resetRequired.Any() || resetRequired.Contains(key));
        /// <summary>
        /// Clears the whole table. The empty list is published before the locks are taken, so
        /// concurrent probing and query loops skip every key. The finally block sets it back to
        /// null even when clearing throws.
        /// </summary>
        public void ResetDeviceData()
        {
            try
            {
                resetRequired = new List<int>();
                lock (InitProxiesGate)
                    lock (HWData)
                        HWData?.Clear();
            }
            catch { return; }
            finally { resetRequired = null; }
        }

        /// <summary>
        /// With a key collection, only those keys are removed and only they are skipped elsewhere
        /// while the removal runs. A null collection falls back to the full reset. A call with no
        /// argument binds to the parameterless overload.
        /// </summary>
        public void ResetDeviceData(ICollection<int> deviceKeys = null)
        {
            if (deviceKeys == null)
            {
                ResetDeviceData();
                return;
            }
            try
            {
                resetRequired = deviceKeys;
                lock (InitProxiesGate)
                    lock (HWData)
                        foreach (var key in deviceKeys)
                            HWData.Remove(key);
            }
            catch { return; }
            finally { resetRequired = null; }
        }
        /// <summary>
        /// Scans the proxies in table order and returns the first one whose BusNr matches, or null
        /// when none does.
        /// </summary>
        public static DeviceProxy GetDevice(int busNr)
        {
            lock (HWData)
                foreach (var d in HWData.Values)
                    if (d.BusNr == busNr)
                        return d;
            return null;
        }
        /// <summary>
        /// Returns the stored proxy only when it is already Alive for this foster. Otherwise it
        /// starts a background thread to replenish the proxy and returns null, so the caller has to
        /// ask again later.
        /// </summary>
        public DeviceProxy GetDeviceDataThreadSafe(IDeviceFoster foster, int Key)
            => ReplanishThreadSafe(getDeviceData(Key), foster);

        /// <summary>
        /// Plain lookup; the foster argument is not used.
        /// </summary>
        public DeviceProxy GetExistingDeviceData(IDeviceFoster foster, int Key)
            => getDeviceData(Key);

        /// <summary>
        /// Returns what the foster's Replanish yields for the stored proxy. The result is null when
        /// the key is missing or the foster is null.
        /// </summary>
        public DeviceProxy GetDeviceData(IDeviceFoster foster, int Key)
        {
            var device = getDeviceData(Key);
            if (device == null) return null;
            return foster?.Replanish(new DeviceProxySetter(device));
        }
        /// <summary>
        /// Looks up or creates the proxy under the HWData lock. Any exception, such as one from a
        /// null foster, is swallowed and gives null.
        /// </summary>
        public DeviceProxy GetValidDeviceData(IDeviceFoster foster, int key)
        {
            try
            {
                lock (HWData)
                {
                    if (!HWData.ContainsKey(key))
                    {
                        // A new key is prepared by the foster and stored only when Prepare returns
                        // a proxy.
                        var proxy = foster.Prepare(new DeviceProxySetter(new DeviceProxy(key)));
                        if (proxy != null) HWData[key] = proxy;
                        return proxy;
                    }
                    // A stored proxy whose state is at least UserIfcSet is returned as is. A lower
                    // state returns the foster's Prepare result, which is not written back into
                    // the table.
                    var states = HWData[key].State(foster);
                    if (DeviceProxy.Status.UserIfcSet <= states)
                        return HWData[key];
                    return foster.Prepare(new DeviceProxySetter(HWData[key]));
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Applies the same source to the working proxy and to the stored proxy. The returned text
        /// comes from the stored one, or is empty when the key is unknown.
        /// </summary>
        public string UpdateDeviceData(int key, IGetValue source, ulong mask)
        {
            getDeviceWorkingData(key)?.Update(source);
            return getDeviceData(key)?.Update(source) ?? String.Empty;
        }

        /// <summary>
        /// Sends all status request batches. Its BatchHelper also carries the timing values that
        /// initUserIfcVersion changes.
        /// </summary>
        public readonly StatusBatchHelper StatusBatch;
        /// <summary>
        /// A null master makes UpdateHWParameter and initDevices return without doing anything.
        /// </summary>
        public SMSDeviceManager(DataPro_Commander master, StatusBatchHelper batch)
        {
            Master = master;
            StatusBatch = batch;
        }

        /// <summary>
        /// Each request maps to the device key that produced it. Its result is applied with the
        /// request's own mask, and keys that have left the table in the meantime are skipped.
        /// </summary>
        public static void UpdateRequestResults(Dictionary<int, DeviceProxy> hwData, Dictionary<StatusRequest, int> requests)
        {
            foreach (var request in requests.Keys)
            {
                int key = requests[request];
                if (hwData.ContainsKey(key))
                    hwData[key]?.Update(request.Result, request.Mask);
            }
        }
        /// <summary>
        /// Default templates used when a caller passes none: base and user-interface info, each
        /// with its default update mask, over the NMT init interface with version 100.
        /// </summary>
        static ICollection<StatusBatchHelper.RequestTemplate> defHWTemplates = new List<StatusBatchHelper.RequestTemplate>() {
                                new StatusBatchHelper.RequestTemplate(InterpretationTypes.BASE_INTERFACE_INFO,
                                        StatusBatchHelper.GetDefaultUpdateMask(InterpretationTypes.BASE_INTERFACE_INFO), SMSInterfaceUtils.InterfaceID.I_INTF_NMT_INIT, 100),
                                new StatusBatchHelper.RequestTemplate(InterpretationTypes.I_USERINTERFACE_INFO,
                                        StatusBatchHelper.GetDefaultUpdateMask(InterpretationTypes.I_USERINTERFACE_INFO), SMSInterfaceUtils.InterfaceID.I_INTF_NMT_INIT, 100)
                        };
        /// <summary>
        /// Queries only the missing parts of each device's data. A device is skipped when the
        /// foster drops it, a reset covers it, it is not in hwData, or its SW info does not mark a
        /// valid user device.
        /// </summary>
        public void UpdateHWParameter(ICollection<int> forDevices, Dictionary<int, DeviceProxy> hwData, IDeviceFoster foster = null, ICollection<StatusBatchHelper.RequestTemplate> templates = null)
        {
            if (Master == null || forDevices == null)
                return;
            try
            {
                var requests = new Dictionary<StatusRequest, int>();
                if (templates == null) templates = defHWTemplates;
                if (foster != null)
                    forDevices = foster.AdjustDeviceList(forDevices);

                lock (hwData)
                {
                    foreach (int devKey in forDevices)
                    {
                        if (ResetRequired(devKey)) continue;
                        var device = getInitializedDevice(devKey, hwData);
                        if (device != null &&
                            device.GetInterface<IDeviceSWInfo>(out var sw))
                        {
                            var templs = new List<StatusBatchHelper.RequestTemplate>();
                            foreach (var r in templates)
                            {
                                // ResetMask combines the template mask with the mask of queries
                                // already initialized for that type. A zero result means nothing
                                // is left to ask for this template.
                                var resetMask = CalcUtil.ResetMask(r.Mask, device.GetMaskOfInitializedQueries(r.Type));
                                if (resetMask > 0ul)
                                {
                                    // A template version of -1 means the device's own version. An
                                    // interface of I_INTF_NONE means the one derived from the unit
                                    // type; for example, an APPENDIX_3 unit is asked over
                                    // I_INTF_APP3.
                                    var version = r.DefinedForVersion == -1 ? sw.VersionMM() : r.DefinedForVersion;
                                    var id = r.InterfaceID != SMSInterfaceUtils.InterfaceID.I_INTF_NONE
                                                    ? r.InterfaceID
                                                    : UnitType2InterfaceId(sw.UnitType);
                                    templs.Add(new StatusBatchHelper.RequestTemplate(r.Type, resetMask, id, version));
                                }
                            }
                            var stati = StatusBatchHelper.GetRequests(foster, sw, templs);
                            // A device that produces no requests is skipped. The other devices
                            // are still queried.
                            if (stati == null || !stati.Any())
                                continue;
                            // Requests are dictionary keys, so each request object is tied to
                            // exactly one device key for the write-back.
                            foreach (var s in stati) requests[s] = devKey;
                        }
                    }
                } // lock

                // The batch is sent outside the lock, so other users of hwData are not held up
                // during the bus round trip. Results are then written back under a fresh lock.
                StatusBatch.UpdateRequests(requests.Keys);
                if (Master == null) return;

                lock (hwData)
                    UpdateRequestResults(hwData, requests);
            }
            catch { return; }
        }

        /// <summary>
        /// Maps a unit type to the interface used for its user queries. Any unit type not listed
        /// gives I_INTF_NONE.
        /// </summary>
        public static SMSInterfaceUtils.InterfaceID UnitType2InterfaceId(UnitType unitType)
        {
            return unitType switch
            {
                UnitType.S_DatabusType_APPLICATION => SMSInterfaceUtils.InterfaceID.I_INTF_TELEMOTION,
                UnitType.S_DatabusType_APP_LINE_REMOTE or UnitType.S_DatabusType_COMPID_REMOTE => SMSInterfaceUtils.InterfaceID.I_INTF_LSS_REMOTE,
                UnitType.S_DatabusType_APP_LINE => SMSInterfaceUtils.InterfaceID.I_INTF_APP_TESTMETHODE_APPL_LINE,
                UnitType.S_DatabusType_KL_15_REMOTE => SMSInterfaceUtils.InterfaceID.I_INTF_TELEMOTION_EXT,
                UnitType.S_DatabusType_APPENDIX_3 => SMSInterfaceUtils.InterfaceID.I_INTF_APP3,
                UnitType.S_DatabusType_APPENDIX_5 or UnitType.S_DatabusType_LSS_REMOTE => SMSInterfaceUtils.InterfaceID.I_INTF_EXT_APP,
                _ => SMSInterfaceUtils.InterfaceID.I_INTF_NONE
            };
        }

        /// <summary>
        /// Ensures that all required queries on initialized and alive devices are completed
        /// </summary>
        public ICollection<int> EnsureHWData(ICollection<int> forDevices, IDeviceFoster foster = null, ICollection<StatusBatchHelper.RequestTemplate> templates = null)
        {
            // Init required devices and prepare the query
            var AddData = ensureInitializedDevices(forDevices, null, foster, null);
            // This check uses the caller's templates, while the init step above always uses the
            // defaults. With extra templates, AddData can therefore be empty while toComplete is
            // not.
            var toComplete = getDevicesWithUncompleteData(forDevices, HWData, foster, templates);
            // When devices still lack their default data, the keys are returned at once, merged
            // with the template-incomplete ones and without any query.
            if (AddData != null && AddData.Any())
            {
                foreach (var key in toComplete)
                    if (!AddData.Contains(key))
                        AddData.Add(key);
                return AddData; // ready for update
            }
            // If no additional data to complete all queries, ensure that the required data is complete
            if (!toComplete.Any()) return toComplete;
            // Example: the defaults are complete for key 5 but a caller template is not, so
            // toComplete is {5}. UpdateHWParameter asks only for the missing bits, and if the
            // answer arrived the recheck returns {} and key 5 is marked Initialized.
            UpdateHWParameter(toComplete, HWData, foster, templates);
            toComplete = getDevicesWithUncompleteData(forDevices, HWData, foster, templates);
            // Each requested device whose data is now complete is marked Initialized. Keys that
            // are not in HWData are skipped.
            foreach (var key in forDevices)
            {
                if (!toComplete.Contains(key))
                    getDeviceData(key)?.Set(foster, DeviceProxy.Status.Initialized);
            }
            // The returned keys are the ones still incomplete after the update.
            return toComplete;
        }

        /// <summary>
        /// Uses the default templates and returns the keys that are still incomplete after the init
        /// attempt.
        /// </summary>
        public ICollection<int> EnsureInitializedDevices(ICollection<int> forDevices, IDeviceFoster foster = null)
            => ensureInitializedDevices(forDevices, HWData, foster, null);
        public ICollection<int> GetDevicesWithUncompleteData(ICollection<int> forDevices, IDeviceFoster foster = null, ICollection<StatusBatchHelper.RequestTemplate> templates = null)
            => getDevicesWithUncompleteData(forDevices, HWData, foster, templates);

        /// <summary>
        /// Finds the incomplete keys, builds and probes proxies only for them, then rechecks and
        /// returns what is still incomplete.
        /// </summary>
        private ICollection<int> ensureInitializedDevices(ICollection<int> forDevices, Dictionary<int, DeviceProxy> hwData, IDeviceFoster foster = null, ICollection<StatusBatchHelper.RequestTemplate> templates = null)
        {
            if (templates == null) templates = defHWTemplates;
            initDevices(getDevicesWithUncompleteData(forDevices, hwData, foster, templates), foster);
            return getDevicesWithUncompleteData(forDevices, hwData, foster, templates);
        }
        /// <summary>
        /// Returns the proxy only when it exists, the foster still accepts the key, and its SW info
        /// marks a valid user device; otherwise returns null.
        /// </summary>
        private DeviceProxy getInitializedDevice(int key, Dictionary<int, DeviceProxy> hwData, IDeviceFoster foster = null)
        {
            DeviceProxy device = hwData.ContainsKey(key) ? hwData[key] : null;
            if (device == null) return null;
            if (foster != null)
            {
                var valid = foster.AdjustDeviceList(new List<int>() { key });
                if (valid == null || !valid.Any()) return null;
            }
            if (!device.GetInterface<IDeviceSWInfo>(out var sw) || !sw.ValidUserDevice) return null;
            return device;
        }
        /// <summary>
        /// Returns each key that is missing from the table or whose initialized-query mask for some
        /// template does not cover that template's mask. The break keeps each key in the result at
        /// most once. Keys under reset are left out, and a null or emptied list gives an empty
        /// result.
        /// </summary>
        private ICollection<int> getDevicesWithUncompleteData(ICollection<int> forDevices, Dictionary<int, DeviceProxy> hwData, IDeviceFoster foster = null, ICollection<StatusBatchHelper.RequestTemplate> templates = null)
        {
            var invalidData = new List<int>();
            if (forDevices == null) return invalidData;
            // A null table means the shared HWData.
            if (hwData == null) hwData = HWData;
            lock (hwData)
            {
                if (foster != null)
                    forDevices = foster.AdjustDeviceList(forDevices);
                if (forDevices == null || !forDevices.Any()) return invalidData;
                if (templates == null) templates = defHWTemplates;

                foreach (int key in forDevices)
                {
                    if (ResetRequired(key)) continue;
                    DeviceProxy device = hwData.ContainsKey(key) ? hwData[key] : null;
                    if (device == null) // still not initialized 
                    {
                        invalidData.Add(key);
                        continue;
                    }

                    foreach (var t in templates)
                    {
                        device.GetInterface<IDeviceSWInfo>(out var sw);
                        if (!CalcUtil.IsMaskSet(device.GetMaskOfInitializedQueries(t.Type), t.Mask))
                        {
                            invalidData.Add(key);
                            break;
                        }
                    } // foreach var t in templates
                } // foreach key in forDevices
            } // lock hwData

            return invalidData;
        }

        /// <summary>
        /// Builds, probes and registers proxies for the given keys and stores the accepted ones.
        /// Holding InitProxiesGate keeps this from overlapping a reset that goes through the same
        /// gate. The gate belongs to this instance, while HWData is static.
        /// </summary>
        private void initDevices(ICollection<int> forDevices, IDeviceFoster foster)
        {
            if (Master == null) return;
            lock (InitProxiesGate)
            {
                var newProxies = createDeviceProxies(forDevices, foster);
                // The foster returns the keys to store. A null answer means every newly built
                // proxy is stored.
                var invalidKeys = foster?.UpdateHWData(newProxies);
                if (invalidKeys == null)
                    invalidKeys = newProxies.Keys.ToArray();
                try
                {
                    lock (HWData)
                    {
                        // A stored proxy replaces any existing entry for the same key. A proxy the
                        // foster did not name is left out.
                        foreach (var key in newProxies.Keys)
                            if (invalidKeys.Contains(key))
                                HWData[key] = newProxies[key];
                    }
                    // Raised with this manager as sender and the DeviceProxy type name as the
                    // property name.
                    NotifyPropertyChanged(this, typeof(DeviceProxy).Name);
                }
                catch { return; }
            }
        }

        public virtual event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The overloads differ only in the sender and in whether the property name is given,
        /// passed as event args, or filled in with the caller's member name.
        /// </summary>
        internal void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        internal void NotifyPropertyChanged(PropertyChangedEventArgs args)
            => PropertyChanged?.Invoke(this, args);
        internal void NotifyPropertyChanged(object sender, [System.Runtime.CompilerServices.CallerMemberName] string propName = null)
            => PropertyChanged?.Invoke(sender, new PropertyChangedEventArgs(propName));
        internal void NotifyPropertyChanged(object sender, PropertyChangedEventArgs args)
            => PropertyChanged?.Invoke(sender, args);
        private object InitProxiesGate = new();
        /// <summary>
        /// A null device or foster, or a device that is Alive or above, is returned directly
        /// without starting a thread.
        /// </summary>
        private DeviceProxy ReplanishThreadSafe(DeviceProxy device, IDeviceFoster foster)
        {
            if (device == null || foster == null || device.State(foster) >= DeviceProxy.Status.Alive)
                return device;
            new System.Threading.Thread(() => { foster.Replanish(new DeviceProxySetter(device)); }).Start();
            return null;
        }

        /// <summary>
        /// Returns HWWorkingData itself rather than a copy, so its contents change when the next
        /// call clears the table. The foster's Prepare is tried first, with a bare proxy as
        /// fallback. An exception stops the loop, and the partly filled table is returned.
        /// </summary>
        private Dictionary<int, DeviceProxy> createDeviceProxies(ICollection<int> forDevices, IDeviceFoster foster)
        {
            lock (HWWorkingData)
                HWWorkingData.Clear();

            if (forDevices == null) return HWWorkingData;
            try
            {
                if (foster != null)
                    forDevices = foster.AdjustDeviceList(forDevices);

                foreach (int devKey in forDevices)
                {
                    if (ResetRequired(devKey)) continue;
                    var proxy = foster != null ? foster.Prepare(new DeviceProxySetter(new DeviceProxy(devKey))) : null;
                    if (proxy == null) proxy = new DeviceProxy(devKey);
                    if (proxy != null)
                        lock (HWWorkingData)
                            HWWorkingData[devKey] = proxy;
                }

                // Probing runs before registration, so the SW info read below already holds the
                // versions found on the bus.
                initUserIfcVersion(HWWorkingData);
                foreach (var key in HWWorkingData.Keys)
                {
                    var proxy = HWWorkingData[key];
                    if (proxy.GetInterface<IDeviceSWInfo>(out var sw))
                    {
                        // A valid base device registers the NMT init interface with its base
                        // interface version. A valid user device also registers its own user
                        // interface ID with its version tag.
                        if (sw.ValidBaseDevice)
                            InterfaceCommander.Instance.RegisterDevice(proxy.BusNr, SMSInterfaceUtils.InterfaceID.I_INTF_NMT_INIT,
                                new VERSION_STATUS_TAG() { Major = sw.BaseIfcMajorVersion.Value, Minor = sw.BaseIfcMinorVersion.Value });
                        if (sw.ValidUserDevice)
                            InterfaceCommander.Instance.RegisterDevice(proxy.BusNr, (SMSInterfaceUtils.InterfaceID)sw.UserIfcID.Value, VersionUtil.VERSION_TAG(sw));
                    }
                }
            }
            catch { }
            return HWWorkingData;
        }

        /// <summary>
        /// Finds the protocol of each device whose unit type is still unknown. It guesses a type,
        /// probes, and keeps the guess only where the device then reports a valid user device.
        /// </summary>
        private void initUserIfcVersion(Dictionary<int, DeviceProxy> hwData)
        {
            try
            {
                // Short cycle and command delays and a connection threshold of one make probing of
                // silent devices fail fast. Afterwards the finally block sets fixed values of
                // 3500, 500 and 2, not the earlier ones.
                BatchHelper.ActualCycleDelay = 500;
                BatchHelper.ActualCmdDelay = 200;
                BatchHelper.AllowParProtocol = Support0C;
                ParameterBatchHelper.BadConnectionThreashold = 1;
                var proxies = new Dictionary<int, DeviceProxySetter>();
                foreach (var proxy in hwData.Values)
                {
                    // A proxy without SW info gets one object that serves as both IDeviceSWInfo
                    // and IVersionDevice, so the stages below can read its versions.
                    if (!proxy.GetInterface<IDeviceSWInfo>(out var sw))
                    {
                        var vers = new IVersionDeviceSupport(proxy);
                        proxy.AddIfc<IDeviceSWInfo>(vers);
                        proxy.AddIfc<IVersionDevice>(vers);
                    }
                    // Only devices of unit type NONE enter the guess list. The stages themselves
                    // still run over every key and skip those that are already valid.
                    if (proxy.UnitType == UnitType.S_DatabusType_NONE)
                    {
                        proxies[proxy.Key] = new DeviceProxySetter(proxy);
                        proxies[proxy.Key].UnitType = UnitType.S_DatabusType_APPENDIX_3; // suppose an CAN interface a priori
                    }
                }
                // The order is CAN first, then DLL, then port based, then USER_PC. Devices that
                // became valid are dropped after each stage, so later guesses apply only to the
                // rest.
                preCheckStage1(hwData, hwData.Keys);
                removeAllValid(proxies);
                preCheckStage0(hwData, hwData.Keys);

                removeAllValid(proxies);
                // When Master or its settings are null, the comparisons with false are false, so
                // the port-based and USER_PC guesses are skipped.
                if (Master?.settings?.BaseIfcOnly == false && Master?.settings?.PortBasedOnly == false)
                {
                    ParameterBatchHelper.BadConnectionThreashold = 2;
                    foreach (var proxy in proxies.Values)
                        proxy.UnitType = UnitType.S_DatabusType_APPLICATION; // suppose a port based interface

                    preCheckStage2(hwData, hwData.Keys);
                    removeAllValid(proxies);
                    if (Support0C)
                    {
                        foreach (var proxy in proxies.Values)
                            proxy.UnitType = UnitType.S_DatabusType_USER_PC; // suppose MM or T´NA based interface

                        // This stage gets only the keys that are still unguessed, unlike the
                        // earlier stages.
                        preCheckStage0C(hwData, proxies.Keys);
                    }
                }
                // Devices that stayed invalid have their unit type set back to NONE. Valid ones
                // keep the guessed type.
                foreach (int key in proxies.Keys.ToList())
                    if (!proxies[key].Proxy.SWInfo().ValidUserDevice)
                        proxies[key].UnitType = UnitType.S_DatabusType_NONE;
                    else proxies.Remove(key);
            }
            catch { }
            finally
            {
                BatchHelper.ActualCycleDelay = 3500;
                BatchHelper.ActualCmdDelay = 500;
                ParameterBatchHelper.BadConnectionThreashold = 2;
            }
        }

        /// <summary>
        /// The keys are copied first because entries are removed while the loop runs.
        /// </summary>
        private void removeAllValid(Dictionary<int, DeviceProxySetter> proxies)
        {
            foreach (int key in proxies.Keys.ToList())
                if (proxies[key].Proxy.SWInfo().ValidUserDevice)
                    proxies.Remove(key);
        }
        /// <summary>
        /// DLL stage, skipped when only port-based devices are allowed. Telemotion units are asked
        /// for their info only when SupportTMIB is set. Other units are asked for base and user
        /// interface info only when their type is one of the four listed or an interface possible
        /// for that type is already registered.
        /// </summary>
        private void preCheckStage0(Dictionary<int, DeviceProxy> hwData, ICollection<int> keys)
        {
            if (Master?.settings?.PortBasedOnly == true) return;
            var requests = new Dictionary<StatusRequest, int>();
            foreach (int key in keys)
            {
                if (ResetRequired(key)) continue;
                var device = hwData[key];
                IDeviceSWInfo info = DeviceProxyUtil.SWInfo(device);
                if (info.ValidUserDevice) continue;

                // Every unknown device that reaches this point is switched to the DLL protocol,
                // even when no request is then sent for it.
                InterfaceCommander.Instance.RegisterDevice(device.BusNr, ApplicationProtocolType.SMS_DLL); // choose DLL approach for unknown devices
                if (device.UnitType == UnitType.S_DatabusType_TELEMOTION)
                {
                    if (SupportTMIB) // Here its maybe risky to use DLL for devices that is not Open-TP, because cmd could be APPTM and thus dangereous
                        requests[new StatusRequest(info, InterpretationTypes.I_TELEMOTION_INFO, StatusBatchHelper.GetDefaultRequestDataType(InterpretationTypes.I_TELEMOTION_INFO), SMSInterfaceUtils.InterfaceID.I_INTF_TELEMOTION, 0)] = key;
                }
                else
                {
                    var possibleOnly = device.UnitType == UnitType.S_DatabusType_APPENDIX_3 ||
                                            device.UnitType == UnitType.S_DatabusType_APP_LINE ||
                                            device.UnitType == UnitType.S_DatabusType_COMPID_REMOTE ||
                                            device.UnitType == UnitType.S_DatabusType_KL_15_REMOTE;
                    if (!possibleOnly)
                        foreach (var id in Unit.GetPossibleIfc(device.UnitType))
                            possibleOnly |= InterfaceCommander.Instance.IsRegistered(id);
                    if (possibleOnly)
                    {
                        requests[new StatusRequest(info, InterpretationTypes.BASE_INTERFACE_INFO, typeof(RRStatus.BaseInterfaceInfo),
                                    SMSInterfaceUtils.InterfaceID.I_INTF_NMT_INIT, 100, StatusBatchHelper.GetDefaultUpdateMask(InterpretationTypes.BASE_INTERFACE_INFO))] = key;
                        requests[new StatusRequest(info, InterpretationTypes.I_USERINTERFACE_INFO, typeof(RRStatus.UserInterfaceInfo),
                                    SMSInterfaceUtils.InterfaceID.I_INTF_NMT_INIT, 100, StatusBatchHelper.GetDefaultUpdateMask(InterpretationTypes.I_USERINTERFACE_INFO))] = key;
                    }
                }
            }
            if (requests.Any())
            {
                // Waits one second through the clock, then sends with a timeout of 200 and a
                // minimum expected time of 500 before writing the results back.
                App.Settings.Module.HW.Clock.NoBlockingWaitFor(1000);
                StatusBatch.UpdateRequests(requests.Keys, timeOut: 200, minExpectedTime: 500);
                UpdateRequestResults(hwData, requests);
            }
        }
        /// <summary>
        /// CAN stage, skipped when the settings mark CAN-based only. Because initUserIfcVersion
        /// first sets unknown devices to APPENDIX_3, they all qualify here and are switched to the
        /// CANv2 protocol before base and user info are asked.
        /// </summary>
        private void preCheckStage1(Dictionary<int, DeviceProxy> hwData, ICollection<int> keys)
        {
            if (Master?.settings?.CANBasedOnly == true) return;
            var requests = new Dictionary<StatusRequest, int>();
            foreach (int key in keys)
            {
                if (ResetRequired(key)) continue;
                var device = hwData[key];
                IDeviceSWInfo info = DeviceProxyUtil.SWInfo(device);
                if (info.ValidUserDevice) continue;

                var possibleOnly = device.UnitType == UnitType.S_DatabusType_APPENDIX_3;
                if (!possibleOnly)
                    foreach (var id in Unit.GetPossibleIfc(device.UnitType))
                        possibleOnly |= InterfaceCommander.Instance.IsRegistered(id);
                if (!possibleOnly) continue; // outside application allowed CAN-IDs

                InterfaceCommander.Instance.RegisterDevice(device.BusNr, ApplicationProtocolType.SMS_CANv2); // choose CAN interface
                requests[new StatusRequest(info, InterpretationTypes.BASE_INTERFACE_INFO, typeof(RRStatus.BaseInterfaceInfo),
                            SMSInterfaceUtils.InterfaceID.I_INTF_NMT_INIT, 100, StatusBatchHelper.GetDefaultUpdateMask(InterpretationTypes.BASE_INTERFACE_INFO))] = key;
                requests[new StatusRequest(info, InterpretationTypes.I_USERINTERFACE_INFO, typeof(RRStatus.UserInterfaceInfo),
                            SMSInterfaceUtils.InterfaceID.I_INTF_NMT_INIT, 100, StatusBatchHelper.GetDefaultUpdateMask(InterpretationTypes.I_USERINTERFACE_INFO))] = key;
            }
            if (requests.Any())
            {
                // Uses the batch's default timing.
                StatusBatch.UpdateRequests(requests.Keys);
                UpdateRequestResults(hwData, requests);
            }
        }

        /// <summary>
        /// Port-based stage. Only APPLICATION devices are switched to DLL and asked for status and
        /// telemotion version info over the telemotion interface with version 0.
        /// </summary>
        private void preCheckStage2(Dictionary<int, DeviceProxy> hwData, ICollection<int> keys)
        {
            var requests = new Dictionary<StatusRequest, int>();
            foreach (int key in keys)
            {
                if (ResetRequired(key)) continue;
                var device = hwData[key];
                IDeviceSWInfo info = DeviceProxyUtil.SWInfo(device);
                if (info.ValidUserDevice) continue;

                if (UnitType.S_DatabusType_APPLICATION == device.UnitType)
                {
                    InterfaceCommander.Instance.RegisterDevice(device.BusNr, ApplicationProtocolType.SMS_DLL); // choose DLL approach for unknown devices
                    requests[new StatusRequest(info, InterpretationTypes.DPM_APP_STATUS_INFO, typeof(RRStatus.AppTMStatus),
                                SMSInterfaceUtils.InterfaceID.I_INTF_TELEMOTION, 0, StatusBatchHelper.GetDefaultUpdateMask(InterpretationTypes.DPM_APP_STATUS_INFO))] = key;
                    requests[new StatusRequest(info, InterpretationTypes.DATA_TM_VERSION_INFO, typeof(RRStatus.TMInterfaceInfo),
                                SMSInterfaceUtils.InterfaceID.I_INTF_TELEMOTION, 0, StatusBatchHelper.GetDefaultUpdateMask(InterpretationTypes.DATA_TM_VERSION_INFO))] = key;
                }
            }
            if (requests.Any())
            {
                // Blocks the calling thread for one second before sending with a timeout of 500.
                System.Threading.Thread.Sleep(1000);
                StatusBatch.UpdateRequests(requests.Keys, timeOut: 500, minExpectedTime: 500);
                UpdateRequestResults(hwData, requests);
            }
        }
        /// <summary>
        /// USER_PC stage. It asks for status info with no interface ID, version 0 and mask 3, and
        /// the batch call runs even when no request was collected.
        /// </summary>
        private void preCheckStage0C(Dictionary<int, DeviceProxy> hwData, ICollection<int> keys)
        {
            if (!Support0C) return;
            var requests = new Dictionary<StatusRequest, int>();
            foreach (int key in keys)
            {
                if (ResetRequired(key)) continue;
                var device = hwData[key];
                IDeviceSWInfo info = DeviceProxyUtil.SWInfo(device);
                if (info.ValidUserDevice) continue;

                if (UnitType.S_DatabusType_USER_PC == device.UnitType)
                {
                    requests[new StatusRequest(info, InterpretationTypes.DPM_APP_STATUS_INFO, typeof(RRStatus.AppTMStatus),
                                SMSInterfaceUtils.InterfaceID.I_INTF_NONE, 0, 3ul)] = key;
                }
            }
            StatusBatch.UpdateRequests(requests.Keys, timeOut: 200, minExpectedTime: 500);
            UpdateRequestResults(hwData, requests);
        }

        /// <summary>
        /// Returns null for an unknown key.
        /// </summary>
        private DeviceProxy getDeviceData(int Key)
        {
            lock (HWData)
                return HWData.ContainsKey(Key) ? HWData[Key] : null;
        }

        /// <summary>
        /// Null when no status batch was given.
        /// </summary>
        private ParameterBatchHelper BatchHelper => StatusBatch?.BatchHelper;
        private readonly DataPro_Commander Master;
        /// <summary>
        /// Same lookup on the working table filled by the last createDeviceProxies call.
        /// </summary>
        private DeviceProxy getDeviceWorkingData(int Key)
        {
            lock (HWWorkingData)
                return HWWorkingData.ContainsKey(Key) ? HWWorkingData[Key] : null;
        }
    }
}
