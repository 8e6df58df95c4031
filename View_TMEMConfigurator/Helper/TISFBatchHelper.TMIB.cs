/*
 * Queues batched device-parameter messages and reads back their answers for per-zone sensor
 * statistics and for TMIB devices that are ComHubs. It also provides the static and instance
 * background-worker entry points that drive these steps across a list of TMIBs. Loading runs in
 * phases: PreFill, Fill and GetValues queue messages into the shared BatchHelper, and CommitValues
 * reads the received answers back into the `tisf` settings. The TMIB load phases raise
 * BatchHelper.TimerInterval to 5000, and LoadTMIBSettingsGetBGW or LoadComHubIDGetBGW puts it back
 * to the configured retry interval. Applying ComHub settings sends relay-to-sensor assignments as
 * JSON over a REST request instead of through the batch.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using SmartFrame.Basic;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.View.TargetDraw;
using SmartFrame.Modules.View.TMConfigurator;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Modules.View.DataRecorder;
using SmartFrame.Modules.View.RALBETOCommand.Batch;

namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    public partial class TISFBatchHelper : IDisposable
    {
        /// <summary>
        /// Sensor-level statistics settings are always passed to sendSensorStatisticsSettingsV2
        /// first, even when SWInfo is null. Per-zone entries are queued only when the sensor has
        /// statistics and a device proxy exists. Each zone gets two Set entries in one DeviceBatch:
        /// parameter 12 carries the vehicle classes and parameter 13 carries the feature bits. The
        /// finished batch is then handed to BatchHelper.
        /// </summary>
        public void sendStatisticsSettingsV2(SensorCompleteData scd) 
        {
            SensorSettings ss = scd.sensorSettings;
            IDeviceSWInfo SWInfo = Master.GetDeviceProxy(ss.Key)?.SWInfo();
            sendSensorStatisticsSettingsV2(SWInfo, scd);
            if (ss.Statistics.Count == 0)
                return;

            // The class mapping is built on demand. If none exists, InitUsedClasses runs and the
            // lookup is repeated. The mapping may still be null, and then the vehicle classes are
            // sent as 0.
            SensorObjectClassMapping sensorMap = Master.settings.ClassManager.getMapping(ss.Key);
            if (sensorMap == null)
            {
                Master.settings.InitUsedClasses(ss.Key);
                sensorMap = Master.settings.ClassManager.getMapping(ss.Key);
            }

            // This time-sync check runs before the SWInfo null check, so it happens even when the
            // device proxy is missing.
            Master.form.MDXControl.statisticsRenderer.CheckTimeSyncBGW(Master, new BGWDelegateArguments(ss));

            if (SWInfo == null)
                return;

            DeviceBatch batch = new DeviceBatch(SWInfo);
            // The zone's list position i is used as the UAT index. Entries that are not
            // ZoneSettings are skipped, but i still advances, so the indices stay aligned with
            // list positions.
            for (int i = 0; i < scd.ZoneSettings.Count; i++)
            {
                ZoneSettings zs = scd.ZoneSettings[i] as ZoneSettings;
                if (zs == null)
                    continue;

                StatisticsSettings stats = scd.getStatistics(tisf, -1, i);
                // Only the low six feature bits are sent, and missing statistics count as NONE.
                // Example: a value of 0x4B is masked with 0x3F to give 0x0B.
                ushort features = Convert.ToUInt16((StatisticsFeatures)(0x3F & (int)(stats?.ActiveStatisticsFeatures ?? StatisticsFeatures.NONE)));

                // The vehicle class bits are converted to the device-side representation through
                // the sensor's mapping. Convert.ToUInt16 throws OverflowException if the bits are
                // negative or above 65535.
                ushort vehClasses = sensorMap != null
                    ? sensorMap.EmbeddedMap(Convert.ToUInt16(stats?.VehicleClassesBits ?? 0))
                    : (ushort)0;

                // UserIfcID is read with .Value, so it must have a value here. Both entries go to
                // the same interface.
                batch.AddUATEntry(0xBCA, 12, vehClasses, MessageType.Set, (ushort)i, 0, false, 0, (SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
                batch.AddUATEntry(0xBCA, 13, features, MessageType.Set, (ushort)i, 0, false, 0, (SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
            }

            BatchHelper.AddDeviceBatch(batch);
        }

        public void loadStatisticsSettingsV2_PreFill(SensorCompleteData scd)
        {
        }
        /// <summary>
        /// The Fill phase only forwards to the sensor-level loader. No per-zone statistics messages
        /// are queued here.
        /// </summary>
        public void loadStatisticsSettingsV2_Fill(SensorCompleteData scd) 
        {
            SensorSettings ss = scd.sensorSettings;
            IDeviceSWInfo SWInfo = Master.GetDeviceProxy(ss.Key)?.SWInfo();
            loadSensorStatisticsSettingsV2_Fill(SWInfo, scd);
        }
        /// <summary>
        /// After the sensor-level queries, Query entries for parameters 12 and 13 are queued for
        /// every zone. This is skipped when the sensor has no active features, which is the same
        /// condition under which loadStatisticsSettingsV2_CommitValues returns early, so the two
        /// stay paired.
        /// </summary>
        public void loadStatisticsSettingsV2_GetValues(SensorCompleteData scd) 
        {
            SensorSettings ss = scd.sensorSettings;
            IDeviceSWInfo SWInfo = Master.GetDeviceProxy(ss.Key)?.SWInfo();
            loadSensorStatisticsSettingsV2_GetValues(SWInfo, scd);

            if (ss.ActiveStatisticsFeatures == StatisticsFeatures.NONE)
                return;

            if (SWInfo == null)
                return;

            DeviceBatch batch = new DeviceBatch(SWInfo);
            for (int i = 0; i < scd.ZoneSettings.Count; i++)
            {
                ZoneSettings zs = scd.ZoneSettings[i] as ZoneSettings;
                if (zs == null)
                    continue;
                
                batch.AddUATEntry(0xBCA, 12, 0, MessageType.Query, (ushort)i, 0, false, 0, (SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
                batch.AddUATEntry(0xBCA, 13, 0, MessageType.Query, (ushort)i, 0, false, 0, (SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value);
            }
            BatchHelper.AddDeviceBatch(batch);
        }
        /// <summary>
        /// The feature and class answers received for each zone are decoded and then used to update
        /// `tisf.Statistics`. An entry may be added, removed or updated. Gating uses the current
        /// sensor data `scd`, while the zones are taken from the loaded data `scdLoad`.
        /// </summary>
        public void loadStatisticsSettingsV2_CommitValues(SensorCompleteData scd, SensorCompleteData scdLoad) 
        {
            SensorSettings ss = scd.sensorSettings;
            if (ss.ActiveStatisticsFeatures == StatisticsFeatures.NONE)
                return;

            IDeviceSWInfo SWInfo = Master.GetDeviceProxy(ss.Key)?.SWInfo();
            if (SWInfo == null)
                return;

            // The same `val` holds both answers in turn. Parameter 13 is read and converted before
            // parameter 12 overwrites it.
            object val = 0;
            SensorObjectClassMapping sensorMap = Master.settings.ClassManager.getMapping(ss.Key);
            if (sensorMap == null)
            {
                Master.settings.InitUsedClasses(ss.Key);
                sensorMap = Master.settings.ClassManager.getMapping(ss.Key);
            }

            for (int i = 0; i < scdLoad.ZoneSettings.Count; i++)
            {
                ZoneSettings zs = scdLoad.ZoneSettings[i] as ZoneSettings;
                if (zs == null)
                    continue;

                // If no answer was received for parameter 13, the result is 63, meaning all six
                // feature bits are set. A received value is decoded through
                // StatisticsSettings.getFeatures.
                StatisticsFeatures features = (StatisticsFeatures)(BatchHelper.GetReceivedUATParameterValue(SWInfo.BusNr, SWInfo.DeviceID, 0xBCA, 13, ref val, (ushort)i, 0, SWInfo, 0, (SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value) ? (int)StatisticsSettings.getFeatures(Convert.ToInt32(val)) : 63);
                // If no answer was received for parameter 12, DefaultVehicleClassMask is used. A
                // received value is first narrowed to ushort, so values above 65535 throw.
                Int32 vehClasses = BatchHelper.GetReceivedUATParameterValue(SWInfo.BusNr, SWInfo.DeviceID, 0xBCA, 12, ref val, (ushort)i, 0, SWInfo, 0, (SMSInterfaceUtils.InterfaceID)SWInfo.UserIfcID.Value) ? Convert.ToInt32(Convert.ToUInt16(val)) : StatisticsSettings.DefaultVehicleClassMask;

                // de-embed vehicle classes according to the mapping
                vehClasses = sensorMap?.VirtualMap(Convert.ToUInt16(vehClasses)) ?? vehClasses;

                // Takes the first valid statistics key in this zone that belongs to this sensor.
                // Zones can also list statistics of other sensors, and those are ignored.
                StatisticsSettings stat = null;
                foreach (int key in zs.Statistics)
                {
                    if (tisf.validStatisticsKey(key) && tisf.Statistics[key].Sensor == ss.Key)
                    {
                        stat = tisf.Statistics[key];
                        break;
                    }
                }

                // If no entry exists and the received features are nonzero, a new entry is
                // created. It takes the next free key and is bound to this sensor and zone, with
                // Lane set to -1 for the whole zone.
                if (stat == null)
                {
                    if (features != 0)
                    {
                        stat = new StatisticsSettings();
                        stat.VehicleClassesBits = vehClasses;
                        stat.ActiveStatisticsFeatures = features;

                        stat.Key = TISFSettings.findNextKey(tisf.Statistics.Keys);
                        stat.Sensor = ss.Key;
                        stat.MeasLine = zs.Key;
                        stat.Lane = -1;

                        Master.addStatistics(stat);
                    }
                }
                else
                {
                    // A received feature value of zero removes the existing entry. Any other value
                    // overwrites both fields of that entry.
                    if (features == 0)
                        Master.removeStatistics(stat.Key);
                    else
                    {
                        // Received classes replace the existing bits.
                        // For example, existing 0x0005 and received 0x0012 give 0x0012.
                        stat.VehicleClassesBits = vehClasses;
                        stat.ActiveStatisticsFeatures = features;
                    }
                }
            }
        }

        /// <summary>
        /// Raises the batch timer interval to 5000 before queueing anything. It then prefills each
        /// TMIB in order and stops at the first non-empty error text. The interval stays raised
        /// until LoadTMIBSettingsGetBGW restores it. A null context returns no error.
        /// </summary>
        public static string LoadTMIBSettingsPreFIllBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null)
                return string.Empty;

            List<TISF.TMIBSettings> tmibs = Context.TMIBs;

            Master.tisfBatchHelper.BatchHelper.TimerInterval = 5000;
            foreach (var tmib in tmibs)
            {
                string ret = Master.tisfBatchHelper.loadTMIBSettings_PreFill(tmib.Key);
                if (!string.IsNullOrEmpty(ret))
                    return ret;
            }

            return string.Empty;
        }

        /// <summary>
        /// Runs the Fill phase for each TMIB and returns the first error text it meets. The timer
        /// interval is left unchanged.
        /// </summary>
        public static string LoadTMIBSettingsFillBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null)
                return string.Empty;

            List<TISF.TMIBSettings> tmibs = Context.TMIBs;

            foreach (var tmib in tmibs)
            {
                string ret = Master.tisfBatchHelper.LoadTMIBSettings_Fill(tmib.Key);
                if (!string.IsNullOrEmpty(ret))
                    return ret;
            }

            return string.Empty;
        }

        /// <summary>
        /// The finally block restores the configured retry interval even when a TMIB returns an
        /// error early or an exception escapes.
        /// </summary>
        public static string LoadTMIBSettingsGetBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null)
                return string.Empty;

            List<TISF.TMIBSettings> tmibs = Context.TMIBs;

            try
            {
                foreach (var tmib in tmibs)
                {
                    string ret = Master.tisfBatchHelper.LoadTMIBSettings_GetValues(tmib.Key);
                    if (!string.IsNullOrEmpty(ret))
                        return ret;
                }
            }
            finally
            {
                Master.tisfBatchHelper.BatchHelper.TimerInterval = (double)Master.settings.SendQueryRetryInterval;
            }
            return string.Empty;
        }

        /// <summary>
        /// Only ComHubs get a client-ID Status entry queued. Other TMIBs are skipped without error,
        /// unlike the settings loaders, so this method always returns an empty string.
        /// </summary>
        public static string LoadComHubIDFillBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null)
                return string.Empty;

            List<TISF.TMIBSettings> tmibs = Context.TMIBs;

            Master.tisfBatchHelper.BatchHelper.TimerInterval = 5000;
            foreach (var tmib in tmibs)
            {
                if (tmib.IsComHub)
                {
                    Master.tisfBatchHelper.createComHubLoadClientID_Fill(tmib);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Copies any received client IDs into the ComHub settings and then restores the retry
        /// interval. This happens after the loop, not in a finally block.
        /// </summary>
        public static string LoadComHubIDGetBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null)
                return string.Empty;

            List<TISF.TMIBSettings> tmibs = Context.TMIBs;

            foreach (var tmib in tmibs)
            {
                if (tmib.IsComHub)
                {
                    Master.tisfBatchHelper.loadComHubClientID_GetValues(tmib);
                }
            }
            Master.tisfBatchHelper.BatchHelper.TimerInterval = (double)Master.settings.SendQueryRetryInterval;
            return string.Empty;
        }
        #region Used for eth param

        /// <summary>
        /// An unknown key produces an error that names the device with the default prefix followed
        /// by the key. A non-ComHub produces an error with its HMI name. Otherwise the call is
        /// forwarded to the ComHub path.
        /// </summary>
        private string loadTMIBSettings_PreFill(int TMIBKey)
        {
            if (!tisf.TMIBs.ContainsKey(TMIBKey))
                return string.Format(Resources.BGW_InvalidDeviceInfo, TISF.TMIBSettings.DefaultNamePrefix + TMIBKey.ToString());

            TISF.TMIBSettings tmib = tisf.TMIBs[TMIBKey];
            if (!tmib.IsComHub)
                return string.Format(Resources.BGW_InvalidDeviceInfo, tmib.HMIName);

            return loadComHubSettings_PreFill(tmib);
        }

        /// <summary>
        /// Any non-null TMIB status is accepted by validateTMIBStatus. After that, the address
        /// queries are queued.
        /// </summary>
        private string loadComHubSettings_PreFill(TISF.TMIBSettings tmib)
        {
            if (!validateTMIBStatus(Master.SensorStatusProxy.getTMIBStatus(tmib.Key)))
                return string.Format(Resources.BGW_InvalidDeviceInfo, tmib.HMIName);

            createComHubLoadEthernetBatch_PreFill(tmib);
            return string.Empty;
        }


        /// <summary>
        /// Mirrors loadTMIBSettings_PreFill, with the same key and ComHub checks, but forwards to
        /// the Fill step.
        /// </summary>
        public string LoadTMIBSettings_Fill(int TMIBKey)
        {
            if (!tisf.TMIBs.ContainsKey(TMIBKey))
                return string.Format(Resources.BGW_InvalidDeviceInfo, TISF.TMIBSettings.DefaultNamePrefix + TMIBKey.ToString());

            TISF.TMIBSettings tmib = tisf.TMIBs[TMIBKey];
            if (!tmib.IsComHub)
                return string.Format(Resources.BGW_InvalidDeviceInfo, tmib.HMIName);

            return loadComHubSettings_Fill(tmib);
        }

        private string loadComHubSettings_Fill(TISF.TMIBSettings tmib)
        {
            if (!validateTMIBStatus(Master.SensorStatusProxy.getTMIBStatus(tmib.Key)) || !tmib.IsComHub)
                return string.Format(Resources.BGW_InvalidDeviceInfo, tmib.HMIName);

            createComHubLoadEthernetBatch_Fill(tmib);
            return string.Empty;
        }


        /// <summary>
        /// Mirrors the key and ComHub checks, then reads the received values.
        /// </summary>
        public string LoadTMIBSettings_GetValues(int TMIBKey)
        {
            if (!tisf.TMIBs.ContainsKey(TMIBKey))
                return string.Format(Resources.BGW_InvalidDeviceInfo, TISF.TMIBSettings.DefaultNamePrefix + TMIBKey.ToString());

            TISF.TMIBSettings tmib = tisf.TMIBs[TMIBKey];
            if (!tmib.IsComHub)
                return string.Format(Resources.BGW_InvalidDeviceInfo, tmib.HMIName);

            return loadComHubSettings_GetValues(tmib);
        }

        /// <summary>
        /// Reads the Ethernet values first and then the client ID. Failed conversions of the client
        /// ID are ignored inside loadComHubClientID_GetValues.
        /// </summary>
        private string loadComHubSettings_GetValues(TISF.TMIBSettings tmib)
        {
            if (!validateTMIBStatus(Master.SensorStatusProxy.getTMIBStatus(tmib.Key)))
                return string.Format(Resources.BGW_InvalidDeviceInfo, tmib.HMIName);

            loadComHubEthernetBatch_GetValues(tmib);
            loadComHubClientID_GetValues(tmib);
            return string.Empty;
        }

        private static bool validateTMIBStatus(TMIBStatusWrapper tmibStatus)
        {
            return tmibStatus != null;
        }
        #endregion


        #region Used for applying settings

        /// <summary>
        /// Sends the settings of each TMIB in list order and stops at the first error text. Devices
        /// later in the list are then not sent.
        /// </summary>
        public static string ApplyTMIBSettingsBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null)
                return string.Empty;

            List<TISF.TMIBSettings> tmibs = Context.TMIBs;

            foreach (var tmib in tmibs)
            {
                string ret = Master.tisfBatchHelper.SendTMIBSettings(tmib.Key);
                if (!string.IsNullOrEmpty(ret))
                    return ret;
            }

            return string.Empty;
        }

        public string SendTMIBSettings(int TMIBKey)
        {
            if (!tisf.TMIBs.ContainsKey(TMIBKey))
                return string.Format(Resources.BGW_InvalidDeviceInfo, TISF.TMIBSettings.DefaultNamePrefix + TMIBKey.ToString());

            TISF.TMIBSettings tmib = tisf.TMIBs[TMIBKey];
            if (!tmib.IsComHub) 
                return string.Format(Resources.BGW_InvalidDeviceInfo, tmib.HMIName);

            return sendComHubSettings(tmib);
        }      

        /// <summary>
        /// Every valid sensor with at least one defined relay becomes one entity. Its client_id is
        /// the sensor serial formatted as "0x" plus eight uppercase hex digits, and its trigger
        /// mask lists the positions of the set relay bits. Example: serial 0x1A2B with map 0x5
        /// gives "0x00001A2B" and [0, 2]. Each such sensor also gets sendSensorAuxTargetDeviceID.
        /// </summary>
        private string sendComHubSettings(TISF.TMIBSettings tmib)
        {
            if (!validateTMIBStatus(Master.SensorStatusProxy.getTMIBStatus(tmib.Key)))
                return string.Format(Resources.BGW_InvalidDeviceInfo, tmib.HMIName);

            #region Assign Serial number to relays
            comHubOutputMapping settings = new comHubOutputMapping();
            foreach (int sensorKey in tmib.Sensors)
            {
                if (tisf.validSensorKey(sensorKey))
                {
                    ulong map = tisf.getSensorDefinedRelays(tisf.Sensors[sensorKey]);
                    if (map != 0)
                    {
                        entity ent = new entity() { client_id = string.Format("0x{0:X08}", tisf.Sensors[sensorKey].SerialNumberAsUInt32) };
                        // Checks all 64 bit positions of the ulong relay map.
                        for (int i = 0; i < 64; i++)
                        {
                            if (CalcUtil.IsBitSet(map, i))
                                ent.trigger_assignment_mask.Add((UInt32)i);
                        }

                        settings.entities.Add(ent);
                        sendSensorAuxTargetDeviceID(sensorKey);
                    }
                }
            }
            #endregion

            // A null response, a non-OK status and success are reported separately. On failure the
            // returned text includes the HTTP status and the response body.
            Tuple<HttpStatusCode, string> ret = Master.RESTRequest(tmib, capabilityBIUMask, JsonConvert.SerializeObject(settings));

            if (ret == null)
                return string.Format(Resources.BGW_NoRESTResponse, tmib.HMIName);

            if (HttpClientManager.IsOK(ret.Item1))
                return string.Empty;

            return string.Format(Resources.BGW_RESTError, tmib.HMIName, ret.Item1, ret.Item2);
        }

        #endregion

        internal string SetTMIBFlagsBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            BGWTMIBFlags TMIBFlags = Context as BGWTMIBFlags;
            if (TMIBFlags == null)
                return string.Empty;

            List<TISF.TMIBSettings> tmibs = Context.TMIBs;

            foreach (var tmib in Context.TMIBs)
            {
                if (tmib.IsComHub)
                {
                }
            }
            return string.Empty;
        }
        internal string ReadTMIBFlagsBGWQuery(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            BGWTMIBFlags TMIBFlags = Context as BGWTMIBFlags;
            if (TMIBFlags == null)
                return string.Empty;

            List<TISF.TMIBSettings> tmibs = Context.TMIBs;

            foreach (var tmib in Context.TMIBs)
            {
                if (tmib.IsComHub)
                {
                }
            }
            return string.Empty;
        }
        internal string ReadTMIBFlagsBGWGetValues(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            BGWTMIBFlags TMIBFlags = Context as BGWTMIBFlags;
            if (TMIBFlags == null)
                return string.Empty;

            List<TISF.TMIBSettings> tmibs = Context.TMIBs;

            foreach (var tmib in Context.TMIBs)
            {
                if (tmib != null && tmib.IsComHub)
                {
                    break;
                }
            }
            
            return string.Empty;
        }

        /// <summary>
        /// Looks up the hardware info from `tisf` and passes it to the overload below. A null tmib
        /// leads to a null argument, which that overload ignores.
        /// </summary>
        internal void createComHubLoadClientID_Fill(TISF.TMIBSettings tmib)
        {
            createComHubLoadClientID_Fill(tmib?.getHWInfo(tisf));
        }


        private void createComHubLoadClientID_Fill(IDeviceSWInfo SWInfo)
        {
            if (SWInfo == null)
                return;

            // Queues a Status message for parameter 60030 index 1, the client ID, and registers it
            // with DefineOptionalParameter.
            BatchHelper.AddUATToBatch(SWInfo.BusNr, 0x00, 60030, 0x1, 0x00, MessageType.Status, SWInfo, 100, SMSInterfaceUtils.InterfaceID.ifcUndefined);  // ClientID 
            BatchHelper.DefineOptionalParameter(SWInfo.BusNr, 0x00, 60030, 0x1);
        }


        /// <summary>
        /// ClientID is assigned only when an answer was received. Any conversion exception is
        /// swallowed, so the previous ClientID stays in place.
        /// </summary>
        internal void loadComHubClientID_GetValues(TISF.TMIBSettings tmib)
        {
            DeviceHWInfo HWInfo = tmib?.getHWInfo(tisf);
            if (HWInfo == null)
                return;

            try
            {
                object val = null;
                /* IP-60030.1 - ClientID*/
                if (BatchHelper.GetReceivedUATParameterValue(HWInfo.BusNr, 0x00, 60030, 0x1, ref val, 0, 0, HWInfo, 100, SMSInterfaceUtils.InterfaceID.ifcUndefined))
                    tmib.ClientID = (UInt32)Convert.ToUInt32(val);
            }
            catch
            {
            }
        }

        private void createComHubLoadEthernetBatch_PreFill(TISF.TMIBSettings tmib)
        {
            createComHubLoadEthernetBatch_PreFill(tmib?.getHWInfo(tisf));
        }

        private void createComHubLoadEthernetBatch_PreFill(IDeviceSWInfo SWInfo)
        {
            if (SWInfo == null)
                return;

            // Queues queries for parameter 60000 indices 0, 1 and 2. These are the same parameters
            // that createTMIBEthernetBatch sets to address, subnet and gateway.
            BatchHelper.AddUATToBatch(SWInfo.BusNr, 0x00, 60000, 0x0, 0x00, MessageType.Query, SWInfo, 100, SMSInterfaceUtils.InterfaceID.ifcUndefined);
            BatchHelper.AddUATToBatch(SWInfo.BusNr, 0x00, 60000, 0x1, 0x00, MessageType.Query, SWInfo, 100, SMSInterfaceUtils.InterfaceID.ifcUndefined);
            BatchHelper.AddUATToBatch(SWInfo.BusNr, 0x00, 60000, 0x2, 0x00, MessageType.Query, SWInfo, 100, SMSInterfaceUtils.InterfaceID.ifcUndefined);
        }
        private void createComHubLoadEthernetBatch_Fill(TISF.TMIBSettings tmib)
        {
        }

        private void loadComHubEthernetBatch_GetValues(TISF.TMIBSettings tmib)
        {
        }

        /// <summary>
        /// Returns without queueing anything if verifyEthernetAddress yields null, the key is
        /// unknown, or no hardware info exists. Otherwise it raises the timer interval to 5000 and
        /// queues the client-ID Status read. It then queues Sets of the new address, subnet and
        /// gateway, converted with IPToUInt, to 60000 indices 0 to 2, and registers those three
        /// parameters with DefineOptionalParameter.
        /// </summary>
        private void createTMIBEthernetBatch(ComHubEthernetWrapper wrapper, GlobalEthernetSettings ges)
        {
            IPAddress newAddress = verifyEthernetAddress(wrapper, ges);
            if (newAddress == null)
                return;

            if (!tisf.TMIBs.ContainsKey(wrapper.Key))
                return;

            DeviceHWInfo HWInfo = tisf.TMIBs[wrapper.Key]?.getHWInfo(tisf);
            if (HWInfo == null)
                return;

            Master.tisfBatchHelper.BatchHelper.TimerInterval = 5000;
            BatchHelper.AddUATToBatch(HWInfo.BusNr, 0x00, 60030, 0x1, 0x00, MessageType.Status, HWInfo, 100, SMSInterfaceUtils.InterfaceID.ifcUndefined);
            BatchHelper.AddUATToBatch(HWInfo.BusNr, 0x00, 60000, 0x0, wrapper.NetworkAddressNew.AsIPAddress.IPToUInt(), MessageType.Set, HWInfo, 100, SMSInterfaceUtils.InterfaceID.ifcUndefined);
            BatchHelper.AddUATToBatch(HWInfo.BusNr, 0x00, 60000, 0x1, ges.SubnetNew.IPToUInt(), MessageType.Set, HWInfo, 100, SMSInterfaceUtils.InterfaceID.ifcUndefined);
            BatchHelper.AddUATToBatch(HWInfo.BusNr, 0x00, 60000, 0x2, ges.GatewayNew.IPToUInt(), MessageType.Set, HWInfo, 100, SMSInterfaceUtils.InterfaceID.ifcUndefined);

            BatchHelper.DefineOptionalParameter(HWInfo.BusNr, 0x00, 60000, 0x0);
            BatchHelper.DefineOptionalParameter(HWInfo.BusNr, 0x00, 60000, 0x1);
            BatchHelper.DefineOptionalParameter(HWInfo.BusNr, 0x00, 60000, 0x2);
        }
        #region Used for eth param
        private void createSDLCEthernetBatch(ComHubEthernetWrapper wrapper, GlobalEthernetSettings ges)
        {
        }
        #endregion

        internal string SendSDLCEthernetParametersBGW(View_TMEMConfigurator Master, BGWDelegateArguments context)
        {
            return string.Empty;
        }

        /// <summary>
        /// Waits only if at least one listed key is a valid ComHub. The &amp;&amp; checks
        /// validTMIBKey before indexing the dictionary. Without bgwArguments, the predicate is
        /// always false, so the wait runs for the full 60000 timeout. With bgwArguments, a
        /// ComHubRebootContext carries the batch progress range. Any exception is returned as its
        /// message text.
        /// </summary>
        internal string WaitComHubRebootBGW(View_TMEMConfigurator Master, BGWDelegateArguments context)
        {
            try
            {
                bool needsReboot = false;
                foreach (var tmibKey in context.TMIBKeys)
                {
                    needsReboot |= tisf.validTMIBKey(tmibKey) && tisf.TMIBs[tmibKey].IsComHub;
                }

                if (needsReboot)
                {
                    BGWArguments ClosestSense = (context as EthernetBGWDelegateArguments)?.bgwArguments;
                    if (ClosestSense == null)
                    { 
                        HMIUtil.FriendlyWaitFor(() => { return false; }, 60000);
                    }
                    else
                    {
                        HMIUtil.FriendlyWaitFor(new ComHubRebootContext() { context = ClosestSense, startPercentage = BatchHelper.StartPercentage, endPercentage = BatchHelper.EndPercentage }, 60000);
                    }                    
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }

            return string.Empty;
        }


        /// <summary>
        /// Trigger settings are sent only for SMv2 sensors. For any other sensor, or when no sensor
        /// data exists, nothing is queued.
        /// </summary>
        public void sendTriggerSettings(int sensorKey)
        {
            SensorCompleteData scd = Master.IsSMv2(sensorKey) ? TMEMControl.getSensorData(sensorKey) : null;
            if (scd == null)
                return;
            sendTriggerSettingsV2(scd);
        }

        /// <summary>
        /// The load phases use the sensor's load data and do nothing for sensors that are not SMv2.
        /// </summary>
        public void loadTriggerSettings_PreFill(int sensorKey)
        {
            SensorCompleteData scd = Master.IsSMv2(sensorKey) ? TMEMControl.getSensorLoadData(sensorKey) : null;
            if (scd == null)
                return;
            loadTriggerSettingsV2_PreFill(scd);
        }
        public void loadTriggerSettings_Fill(int sensorKey)
        {
            SensorCompleteData scd = Master.IsSMv2(sensorKey) ? TMEMControl.getSensorLoadData(sensorKey) : null;
            if (scd == null)
                return;
            loadTriggerSettingsV2_Fill(scd);
        }
        public void loadTriggerSettings_GetValues(int sensorKey)
        {
            SensorCompleteData scd = Master.IsSMv2(sensorKey) ? TMEMControl.getSensorLoadData(sensorKey) : null;
            if (scd == null)
                return;
            loadTriggerSettingsV2_GetValues(scd);
        }
        /// <summary>
        /// Needs both the current data and the load data. The load data is looked up only when the
        /// current data exists, and an empty string is returned when either one is missing.
        /// </summary>
        public string loadTriggerSettings_CommitValues(int sensorKey)
        {
            SensorCompleteData scd = Master.IsSMv2(sensorKey) ? TMEMControl.getSensorData(sensorKey) : null;
            SensorCompleteData scdLoad = scd != null ? TMEMControl.getSensorLoadData(sensorKey) : null;
            if (scdLoad == null)
                return string.Empty;
            return loadTriggerSettingsV2_CommitValues(scd, scdLoad);
        }
    }
}
