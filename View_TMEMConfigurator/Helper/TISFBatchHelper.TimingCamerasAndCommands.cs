/*
 * Builds and reads per-sensor UAT messages for the max hold time and min cycle duration
 * parameters, queues restart, statistics-reset, save-state and default-state commands, and talks
 * to IP cameras through SMSIPCamProxy. Each sensor method looks up the sensor's hardware record by
 * key and switches on its user interface ID and version check to choose the parameter pair, the
 * number passed after the device record, and the interface for AddUATToBatch or
 * GetReceivedUATParameterValue. Reading a value takes three steps in order: a fill method queues a
 * QUERY, the batch is run, and the matching get method pulls the received value and converts it.
 * Device and parameter errors come back as text lines ending in a newline, so results for many
 * sensors can be concatenated.
 */
using SmartFrame.App.Manager;
using static SmartFrame.Basic.SMSInterfaceUtils;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System;
using System.Text;
using System.Threading;

namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    public partial class TISFBatchHelper : IDisposable
    {
        /// <summary>
        /// Создаёт и добавляет в пакет сообщение UAT команды на чтение максимального времени удержания модулей слежения сенсора
        /// </summary>
        /// <param name="sKey">Ключ сенсора</param>
        /// <returns>Сообщение об ошибке в случае невалидной информации об устройстве</returns>
        internal string fillMaxHoldTime(int sKey)
        {
            // The lookup result is dereferenced with ?. in the switch expression and in the
            // default branch's unit-type test.
            var d = TMEMControl.getHWSensorSendData(sKey);
            // When d is null or the ID is undefined, the expression yields -1 instead of throwing,
            // so the switch still gets a value.
            switch ((InterfaceID)(d?.Item1.UserIfcID.IsDefined == true ? d.Item1.UserIfcID.Value : -1))
            {
                // Because of the when guard, a TISFDirect device that fails the 600 to
                // int.MaxValue check falls to default. There it is queried as SMSEthernet with 0
                // if its unit type is TMEM2; otherwise the invalid-device message is returned.
                case InterfaceID.TISFDirect when VersionUtil.IsVersion(d.Item1, 600, int.MaxValue):
                    BatchHelper.AddUATToBatch(d.Item1.BusNr, d.Item1.DeviceID, 2004, 40, 0f, MessageType.QUERY,
                        d.Item1, 600, InterfaceID.TISFDirect);
                    break;
                // Serial TISF devices need no version guard and pass 200. The frequency variant
                // further down uses pair (2054, 15) with 100 instead of (2004, 40).
                case InterfaceID.TISFSMSSerial:
                    BatchHelper.AddUATToBatch(d.Item1.BusNr, d.Item1.DeviceID, 2004, 40, 0f, MessageType.QUERY,
                        d.Item1, 200, InterfaceID.TISFSMSSerial);
                    break;
                case InterfaceID.TISFSMSSerialFreq:
                    BatchHelper.AddUATToBatch(d.Item1.BusNr, d.Item1.DeviceID, 2054, 15, 0f, MessageType.QUERY,
                        d.Item1, 100, InterfaceID.TISFSMSSerialFreq);
                    break;
                case InterfaceID.SMSEthernet:
                    // Ethernet sensors choose the pair by application: TM500SENSOR queries (249,
                    // 0) and any other application queries (99, 15). getMaxHoldTime must make the
                    // same choice to find the reply.
                    if (SensorFrequencyUtil.TMApplication.TM500SENSOR == getSensorApplication(sKey))
                    {
                        BatchHelper.AddUATToBatch(d.Item1.BusNr, d.Item1.DeviceID, 249, 0, 0f, MessageType.QUERY,
                            d.Item1, 600, InterfaceID.SMSEthernet);
                    }
                    else
                    {
                        BatchHelper.AddUATToBatch(d.Item1.BusNr, d.Item1.DeviceID, 99, 15, 0f, MessageType.QUERY,
                        d.Item1, 600, InterfaceID.SMSEthernet);
                    }
                    break;
                default:
                    // The ?. keeps a null lookup result from throwing here. null == TMEM2 is
                    // false, so such a sensor gets the invalid-device message.
                    if (d?.Item1.UnitType == UnitType.TMEM2)
                    {
                        if (SensorFrequencyUtil.TMApplication.TM500SENSOR == getSensorApplication(sKey))
                        {
                            // TMEM2 units without a handled interface ID are addressed as
                            // SMSEthernet but pass 0 where the SMSEthernet case passes 600.
                            BatchHelper.AddUATToBatch(d.Item1.BusNr, d.Item1.DeviceID, 249, 0, 0f, MessageType.QUERY,
                                d.Item1, 0, InterfaceID.SMSEthernet);
                        }
                        else
                        {
                            BatchHelper.AddUATToBatch(d.Item1.BusNr, d.Item1.DeviceID, 99, 15, 0f, MessageType.QUERY,
                                d.Item1, 0, InterfaceID.SMSEthernet);
                        }
                    }
                    else
                    {
                        // Worked example: for key 7 this returns BGW_InvalidDeviceInfo formatted
                        // with DefaultNamePrefix followed by "7", plus a newline. Nothing is
                        // queued for that sensor.
                        return String.Format(Properties.Resources.BGW_InvalidDeviceInfo, SensorSettings.DefaultNamePrefix + sKey.ToString()) +
                            Environment.NewLine;
                    }
                    break;
            }
            // An empty result means exactly one query was queued for this sensor.
            return string.Empty;
        }

        /// <summary>
        /// Парсит время максимального удержания из принятых в результате выполнения пакета сообщений
        /// </summary>
        /// <param name="sKey">Ключ сенсора для которого выполняется обновление</param>
        /// <returns>В случае невалидной информации об устройстве возвращает сообщение об ошибке, 
        /// в случае невалидности принятого после выполнения пакета параметра - сообщение об ошибке,
        /// в остальных случаях значение максимального времени удержания записывается в ссылочный параметр вызвавшего метода</returns>
        internal string getMaxHoldTime(int sKey, ref float time)
        {
            var d = TMEMControl.getHWSensorSendData(sKey);
            object data = null;
            switch ((InterfaceID)(d?.Item1.UserIfcID.IsDefined == true ? d.Item1.UserIfcID.Value : -1))
            {
                // Each branch here mirrors the matching branch of fillMaxHoldTime in pair, number
                // and interface. Keep both methods in step when changing either one.
                case InterfaceID.TISFDirect when VersionUtil.IsVersion(d.Item1, 600, int.MaxValue):
                    if (!BatchHelper.GetReceivedUATParameterValue(d.Item1.BusNr, d.Item1.DeviceID, 2004, 40, ref data,
                        0, 0, d.Item1, 600, InterfaceID.TISFDirect))
                    {
                        // A false return discards whatever the call may have written into data, so
                        // only a successful read reaches the conversion below.
                        data = null;
                    }
                    break;
                case InterfaceID.TISFSMSSerial:
                    if (!BatchHelper.GetReceivedUATParameterValue(d.Item1.BusNr, d.Item1.DeviceID, 2004, 40, ref data,
                            0, 0, d.Item1, 200, InterfaceID.TISFSMSSerial))
                    {
                        data = null;
                    }
                    break;
                case InterfaceID.TISFSMSSerialFreq:
                    if (!BatchHelper.GetReceivedUATParameterValue(d.Item1.BusNr, d.Item1.DeviceID, 2054, 15, ref data,
                            0, 0, d.Item1, 100, InterfaceID.TISFSMSSerialFreq))
                    {
                        data = null;
                    }
                    break;
                // This case reads with version 600 and picks its pair by sensor application, like
                // the SMSEthernet case in fillMaxHoldTime.
                case InterfaceID.SMSEthernet:
                    if (SensorFrequencyUtil.TMApplication.TM500SENSOR == getSensorApplication(sKey))
                    {
                        if (!BatchHelper.GetReceivedUATParameterValue(d.Item1.BusNr, d.Item1.DeviceID, 249,
                            0, ref data, 0, 0, d.Item1, 600, InterfaceID.SMSEthernet))
                        {
                            data = null;
                        }
                    }
                    else if (!BatchHelper.GetReceivedUATParameterValue(d.Item1.BusNr, d.Item1.DeviceID, 99, 15, ref data,
                            0, 0, d.Item1, 600, InterfaceID.SMSEthernet))
                    {
                        data = null;
                    }
                    break;
                default:
                    // As in fillMaxHoldTime, a null lookup result or a non-TMEM2 unit ends in the
                    // invalid-device message without reading anything.
                    if (d?.Item1.UnitType == UnitType.TMEM2)
                    {
                        if (SensorFrequencyUtil.TMApplication.TM500SENSOR == getSensorApplication(sKey))
                        {
                            if (!BatchHelper.GetReceivedUATParameterValue(d.Item1.BusNr, d.Item1.DeviceID, 249,
                                0, ref data, 0, 0, d.Item1, 0, InterfaceID.SMSEthernet))
                            {
                                data = null;
                            }
                        }
                        else if (!BatchHelper.GetReceivedUATParameterValue(d.Item1.BusNr, d.Item1.DeviceID, 99, 15, ref data,
                            0, 0, d.Item1, 0, InterfaceID.SMSEthernet))
                        {
                            data = null;
                        }
                    }
                    else
                    {
                        return String.Format(Properties.Resources.BGW_InvalidDeviceInfo, SensorSettings.DefaultNamePrefix + sKey.ToString()) +
                            Environment.NewLine;
                    }
                    break;
            }
            // data is still null after a failed read. Example for key 3:
            // errInvalidReceivedParameter formatted with "MaxHoldTime", then DefaultNamePrefix,
            // "3" and a newline. The ref parameter time is left unchanged on every error path.
            if (data == null)
            {
                return String.Format(Properties.Resources.errInvalidReceivedParameter, "MaxHoldTime") +
                    SensorSettings.DefaultNamePrefix + sKey.ToString() + Environment.NewLine;
            }
            // Convert.ToSingle accepts any IConvertible value and throws if the received object
            // cannot be converted.
            time = Convert.ToSingle(data);
            return string.Empty;
        }

        /// <summary>
        /// Queues a set-and-query of the min cycle duration for every sensor and runs a dummy batch
        /// only if no sensor reported an error.
        /// </summary>
        internal string sendMinCycleDuration(SensorSettings[] sensors, ushort time)
        {
            try
            {
                StringBuilder res = new StringBuilder();
                foreach (var item in sensors)
                {
                    // Each per-sensor call returns either an empty string or one error line, so
                    // res collects one line per failing sensor.
                    res.Append(sendMinCycleDuration(item.Key, time));
                }
                // An empty array also passes this check, so the dummy batch runs even though this
                // method queued nothing.
                if (string.IsNullOrWhiteSpace(res.ToString()))
                {
                    this.StartAndWaitForDummyBatch(500);
                }
                return res.ToString();
            }
            catch (Exception e)
            {
                // A null array, or any exception from queuing or running, ends here, and its
                // message becomes the result.
                return e.Message;
            }
            finally
            {
                // Runs on every path, including the return from the catch block.
                this.BatchHelper.ClearAllReceivedParameter();
            }
        }

        /// <summary>
        /// Reads one sensor's min cycle duration: queue the query, run the batch, then read the
        /// reply into par. The order matters because getMinCycleDuration reads values received by
        /// the batch.
        /// </summary>
        internal string loadMinCycleDuration(SensorSettings sensor, ref ushort par)
        {
            try
            {
                int sKey = sensor.Key;
                string fillRes = this.fillMinCycleDuration(sKey);
                // Returns before running the batch when the device record is invalid; par then
                // keeps its incoming value.
                if (!string.IsNullOrWhiteSpace(fillRes))
                {
                    return fillRes;
                }
                // Runs the batch and waits, so the reply is available before the read below.
                this.BatchHelper.StartAndWaitForBatch();
                return this.getMinCycleDuration(sKey, ref par);
            }
            catch (Exception e)
            {
                // Exceptions such as an OverflowException from Convert.ToUInt16 in
                // getMinCycleDuration are turned into their message here.
                return e.Message;
            }
            finally
            {
                // Clearing happens on early returns, on success and after a caught exception
                // alike.
                this.BatchHelper.ClearAllReceivedParameter();
            }
        }

        /// <summary>
        /// Queues a SET_AND_QUERY that writes time to pair (2000, 106). Every branch uses the same
        /// pair and differs only in the number and interface passed.
        /// </summary>
        internal string sendMinCycleDuration(int sKey, ushort time)
        {
            var d = TMEMControl.getHWSensorSendData(sKey);
            switch ((InterfaceID)(d?.Item1.UserIfcID.IsDefined == true ? d.Item1.UserIfcID.Value : -1))
            {
                // The stacked labels share one call, and casting the device's own ID picks
                // TISFDirect or SMSEthernet. A device of either interface that fails the version
                // guard falls to default, where only a TMEM2 unit is still sent, with 0 and
                // SMSEthernet.
                case InterfaceID.TISFDirect when VersionUtil.IsVersion(d.Item1, 600, int.MaxValue):
                case InterfaceID.SMSEthernet when VersionUtil.IsVersion(d.Item1, 600, int.MaxValue):
                    BatchHelper.AddUATToBatch(d.Item1.BusNr, d.Item1.DeviceID, 2000, 106, time,
                        MessageType.SET_AND_QUERY, d.Item1, 600, (InterfaceID)d.Item1.UserIfcID.Value);
                    break;
                case InterfaceID.TISFSMSSerial:
                    BatchHelper.AddUATToBatch(d.Item1.BusNr, d.Item1.DeviceID, 2000, 106, time,
                        MessageType.SET_AND_QUERY, d.Item1, 200, InterfaceID.TISFSMSSerial);
                    break;
                case InterfaceID.TISFSMSSerialFreq:
                    BatchHelper.AddUATToBatch(d.Item1.BusNr, d.Item1.DeviceID, 2000, 106, time,
                        MessageType.SET_AND_QUERY, d.Item1, 100, InterfaceID.TISFSMSSerialFreq);
                    break;
                default:
                    // A null lookup result compares unequal to TMEM2 here, so it gets the
                    // invalid-device line below.
                    if (d?.Item1.UnitType == UnitType.TMEM2)
                    {
                        BatchHelper.AddUATToBatch(d.Item1.BusNr, d.Item1.DeviceID, 2000, 106, time,
                        MessageType.SET_AND_QUERY, d.Item1, 0, InterfaceID.SMSEthernet);
                    }
                    else
                    {
                        return String.Format(Properties.Resources.BGW_InvalidDeviceInfo, SensorSettings.DefaultNamePrefix + sKey.ToString()) +
                            Environment.NewLine;
                    }
                    break;
            }
            return string.Empty;
        }

        /// <summary>
        /// Query counterpart of sendMinCycleDuration(int): same pair, branches and guards, but with
        /// value 0 and QUERY. It must stay aligned with getMinCycleDuration so the reply can be
        /// found.
        /// </summary>
        internal string fillMinCycleDuration(int sKey)
        {
            var d = TMEMControl.getHWSensorSendData(sKey);
            switch ((InterfaceID)(d?.Item1.UserIfcID.IsDefined == true ? d.Item1.UserIfcID.Value : -1))
            {
                case InterfaceID.TISFDirect when VersionUtil.IsVersion(d.Item1, 600, int.MaxValue):
                case InterfaceID.SMSEthernet when VersionUtil.IsVersion(d.Item1, 600, int.MaxValue):
                    BatchHelper.AddUATToBatch(d.Item1.BusNr, d.Item1.DeviceID, 2000, 106, 0, MessageType.QUERY,
                        d.Item1, 600, (InterfaceID)d.Item1.UserIfcID.Value);
                    break;
                case InterfaceID.TISFSMSSerial:
                    BatchHelper.AddUATToBatch(d.Item1.BusNr, d.Item1.DeviceID, 2000, 106, 0, MessageType.QUERY,
                        d.Item1, 200, InterfaceID.TISFSMSSerial);
                    break;
                case InterfaceID.TISFSMSSerialFreq:
                    BatchHelper.AddUATToBatch(d.Item1.BusNr, d.Item1.DeviceID, 2000, 106, 0, MessageType.QUERY,
                        d.Item1, 100, InterfaceID.TISFSMSSerialFreq);
                    break;
                default:
                    if (d?.Item1.UnitType == UnitType.TMEM2)
                    {
                        BatchHelper.AddUATToBatch(d.Item1.BusNr, d.Item1.DeviceID, 2000, 106, 0, MessageType.QUERY,
                        d.Item1, 0, InterfaceID.SMSEthernet);
                    }
                    else
                    {
                        return String.Format(Properties.Resources.BGW_InvalidDeviceInfo, SensorSettings.DefaultNamePrefix + sKey.ToString()) +
                            Environment.NewLine;
                    }
                    break;
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads the received (2000, 106) value after the batch has run. It returns an
        /// invalid-device or invalid-parameter line, or an empty string after writing time.
        /// </summary>
        internal string getMinCycleDuration(int sKey, ref ushort time)
        {
            var d = TMEMControl.getHWSensorSendData(sKey);
            object data = null;
            switch ((InterfaceID)(d?.Item1.UserIfcID.IsDefined == true ? d.Item1.UserIfcID.Value : -1))
            {
                // An SMSEthernet device that fails this guard is read in the default branch with
                // 0, matching how fillMinCycleDuration queued it.
                case InterfaceID.TISFDirect when VersionUtil.IsVersion(d.Item1, 600, int.MaxValue):
                case InterfaceID.SMSEthernet when VersionUtil.IsVersion(d.Item1, 600, int.MaxValue):
                    if (!BatchHelper.GetReceivedUATParameterValue(d.Item1.BusNr, d.Item1.DeviceID, 2000, 106, ref data,
                        0, 0, d.Item1, 600, (InterfaceID)d.Item1.UserIfcID.Value))
                    {
                        // A false return resets data, so a failed read reports an invalid
                        // parameter instead of converting stale content.
                        data = null;
                    }
                    break;
                case InterfaceID.TISFSMSSerial:
                    if (!BatchHelper.GetReceivedUATParameterValue(d.Item1.BusNr, d.Item1.DeviceID, 2000, 106, ref data,
                            0, 0, d.Item1, 200, InterfaceID.TISFSMSSerial))
                    {
                        data = null;
                    }
                    break;
                case InterfaceID.TISFSMSSerialFreq:
                    if (!BatchHelper.GetReceivedUATParameterValue(d.Item1.BusNr, d.Item1.DeviceID, 2000, 106, ref data,
                            0, 0, d.Item1, 100, InterfaceID.TISFSMSSerialFreq))
                    {
                        data = null;
                    }
                    break;
                default:
                    if (d?.Item1.UnitType == UnitType.TMEM2)
                    {
                        if (!BatchHelper.GetReceivedUATParameterValue(d.Item1.BusNr, d.Item1.DeviceID, 2000, 106, ref data,
                            0, 0, d.Item1, 0, InterfaceID.SMSEthernet))
                        {
                            data = null;
                        }
                    }
                    else
                    {
                        return String.Format(Properties.Resources.BGW_InvalidDeviceInfo, SensorSettings.DefaultNamePrefix + sKey.ToString()) +
                            Environment.NewLine;
                    }
                    break;
            }
            if (data == null)
            {
                return String.Format(Properties.Resources.errInvalidReceivedParameter, "MinCycleDuration") +
                    SensorSettings.DefaultNamePrefix + sKey.ToString() + Environment.NewLine;
            }
            // Convert.ToUInt16 throws OverflowException for values outside 0 to 65535, for example
            // 70000, and FormatException for non-numeric strings. time is written only on success.
            time = Convert.ToUInt16(data);
            return string.Empty;
        }

        /// <summary>
        ///  Setting the IP on the camera (physical change of its IP from the device to the specified IP)
        /// </summary>
        /// <param name="Master">The configurator view</param>
        /// <param name="context">BGW Context</param>
        /// <returns> Error Messages </returns>
        public string sendIPToCameras(View_TMEMConfigurator Master, BGWDelegateArguments context)
        {
            // args is read only inside the branch that changes an IP, where it supplies the new
            // subnet and gateway.
            EthernetBGWDelegateArguments args = context as EthernetBGWDelegateArguments;

            foreach (var item in context.BatchDevices)
            {
                // Only camera wrappers are handled; other batch devices are skipped.
                if (item is CameraEthernetWrapper cam)
                {
                    // The proxy targets the camera's current address from its settings, not the
                    // new one.
                    SMSIPCamProxy sP = SMSIPCamProxy.Create(cam.Settings.NetworkAddress.Addr);


                    // A non-empty IPv4Address in the network reply is taken as proof that the
                    // camera answers at its current address.
                    if (!String.IsNullOrWhiteSpace(SMSIPCamProxy.GetParamValue(sP.RequestNetwork(), "IPv4Address")))
                    {
                        // Sends the new address together with the global new subnet and gateway.
                        sP.RequestNetwork(SMSIPCamProxy.CreateArgumentIPChange(cam.NetworkAddressNew.Addr, args.globalEthernetSettings.SubnetNew.ToString(), args.globalEthernetSettings.GatewayNew.ToString()));
                        // Waits 2500 through the platform clock before moving on to the next
                        // camera.
                        SmartFrame.App.Settings.Module.HW.Clock.NoBlockingWaitFor(2500);
                    }
                    else
                    {
                        // Unreachable cameras are reported at Info level and skipped. The return
                        // value stays empty in either case.
                        ErrorManager.Instance.HandleError(cam.Settings.HMIName + " : No Connection to Camera !", SwitchLevel.Info);
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Checking for a match between an IP camera on the device with a new IP
        /// </summary>
        /// <param name="cew">cam struct</param>
        /// <returns>Approval</returns>
        public string checkNewIPCameras(CameraEthernetWrapper cew)
        {
            // The proxy points at the new address, so a matching IPv4Address reply comes from the
            // camera at its new IP.
            SMSIPCamProxy sP = SMSIPCamProxy.Create(cew.NetworkAddressNew.Addr);
            bool IsApproved = false;
            string app = string.Empty;
            // Makes up to 10 tries, each after a 250 ms sleep, so at most about 2.5 s of sleeping.
            // For example, a match on the third try returns after 750 ms of sleeps.
            for (int t = 0; t < 10 && !IsApproved; t++)
            {
                Thread.Sleep(250);
                // check if the ip in the camera is the new ip!
                if (SMSIPCamProxy.GetParamValue(sP.RequestNetwork(), "IPv4Address") == cew.NetworkAddressNew.Addr)
                {
                    IsApproved = true;
                    app = "IP Approved";
                }
            }

            // Returns "IP Approved" on a match and an empty string otherwise. The calling thread
            // is blocked for the whole loop.
            return app;
        }

        public string getCameraFirmwareVersion(CameraSettings cs)
        {
            SMSIPCamProxy sP = SMSIPCamProxy.Create(cs.NetworkAddress.Addr);
            // The timeout is set before the request so that it applies to RequestPersistence.
            sP.RequestTimeOut = 100;
            // Stores the fwvs entry on the settings object as a side effect and then returns that
            // same value.
            cs.FirmwareVersion = SMSIPCamProxy.GetPersistenceParameter("fwvs", sP.RequestPersistence());
            return cs.FirmwareVersion;
        }

        /// <summary>
        /// The SensorSettings overloads convert sensors to keys through getKeys and delegate to the
        /// int[] overloads. The variants without Direct only add messages to the batch and leave
        /// running it to the caller.
        /// </summary>
        internal void CommandRestart(SensorSettings[] sensors)
        {
            this.CommandRestart(this.getKeys(sensors));
        }

        internal void CommandRestartDirect(SensorSettings[] sensors)
        {
            this.CommandRestartDirect(this.getKeys(sensors));
        }

        /// <summary>
        /// The Direct variants queue the command and then call StartAndWaitForDummyBatch with 250.
        /// The save-state variant passes 500 instead.
        /// </summary>
        internal void CommandRestartDirect(int[] sensorKeys)
        {
            this.CommandRestart(sensorKeys);
            this.StartAndWaitForDummyBatch(250);
        }

        internal void CommandResetStatistics(SensorSettings[] sensors)
        {
            this.CommandResetStatistics(this.getKeys(sensors));
        }

        internal void CommandResetStatisticsDirect(SensorSettings[] sensors)
        {
            this.CommandResetStatisticsDirect(this.getKeys(sensors));
        }

        internal void CommandResetStatisticsDirect(int[] sensorKeys)
        {
            this.CommandResetStatistics(sensorKeys);
            this.StartAndWaitForDummyBatch(250);
        }

        internal void CommandSaveState(SensorSettings[] sensors)
        {
            this.CommandSaveState(this.getKeys(sensors));
        }

        internal void CommandSaveStateDirect(SensorSettings[] sensors)
        {
            this.CommandSaveStateDirect(this.getKeys(sensors));
        }

        internal void CommandSaveStateDirect(int[] sensorKeys)
        {
            this.CommandSaveState(sensorKeys);
            this.StartAndWaitForDummyBatch(500);
        }

        internal void CommandDefState(SensorSettings[] sensors)
        {
            this.CommandDefState(this.getKeys(sensors));
        }

        internal void CommandDefStateDirect(SensorSettings[] sensors)
        {
            this.CommandDefStateDirect(this.getKeys(sensors));
        }

        internal void CommandDefStateDirect(int[] sensorKeys)
        {
            this.CommandDefState(sensorKeys);
            this.StartAndWaitForDummyBatch(250);
        }

        /// <summary>
        /// Queues one restart command per key. Keys whose Master, proxy or SWInfo is null are
        /// skipped without any report.
        /// </summary>
        internal void CommandRestart(int[] sensorKeys)
        {
            foreach (var key in sensorKeys)
            {
                var sDevice = Master?.GetDeviceProxy(key)?.SWInfo();
                if (sDevice == null)
                {
                    continue;
                }
                // Unlike the parameter methods, this uses SWInfo from the device proxy instead of
                // getHWSensorSendData.
                switch ((InterfaceID)(sDevice.UserIfcID.IsDefined ? sDevice.UserIfcID.Value : -1))
                {
                    case InterfaceID.TISFDirect:
                        // The version check sits inside the case, so a TISFDirect device that
                        // fails it gets nothing queued rather than falling to another branch.
                        if (VersionUtil.IsVersion(sDevice, 600, int.MaxValue))
                        {
                            this.BatchHelper.AddUATToBatch(sDevice.BusNr, sDevice.DeviceID
                                                                       , 2020, 3
                                                                       , 0
                                                                       , MessageType.COMMAND
                                                                       , sDevice
                                                                       , 600
                                                                       , InterfaceID.TISFDirect);
                        }
                        break;
                    case InterfaceID.TISFSMSSerial:
                        this.BatchHelper.AddUATToBatch(sDevice.BusNr, sDevice.DeviceID
                                                                   , 2020, 3
                                                                   , 0
                                                                   , MessageType.COMMAND
                                                                   , sDevice
                                                                   , 200
                                                                   , InterfaceID.TISFSMSSerial);
                        break;
                    case InterfaceID.TISFSMSSerialFreq:
                        this.BatchHelper.AddUATToBatch(sDevice.BusNr, sDevice.DeviceID
                                                                   , 2020, 3
                                                                   , 0
                                                                   , MessageType.COMMAND
                                                                   , sDevice
                                                                   , 100
                                                                   , InterfaceID.TISFSMSSerialFreq);
                        break;
                    // Ethernet devices use pair (1000, 342) with 0 instead of (2020, 3).
                    case InterfaceID.SMSEthernet:
                        this.BatchHelper.AddUATToBatch(sDevice.BusNr, sDevice.DeviceID
                                                                   , 1000, 342
                                                                   , 0
                                                                   , MessageType.COMMAND
                                                                   , sDevice
                                                                   , 0
                                                                   , InterfaceID.SMSEthernet);
                        break;
                    // Interfaces without a label here queue nothing and report nothing.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as CommandRestart, using pair (2020, 10) for the TISF
        /// interfaces and (1000, 349) with 600 for SMSEthernet.
        /// </summary>
        internal void CommandResetStatistics(int[] sensorKeys)
        {
            foreach (var key in sensorKeys)
            {
                var sDevice = Master?.GetDeviceProxy(key)?.SWInfo();
                if (sDevice == null)
                {
                    continue;
                }
                // There is no TISFSMSSerialFreq label, so those devices reach default and get no
                // reset message.
                switch ((InterfaceID)(sDevice.UserIfcID.IsDefined ? sDevice.UserIfcID.Value : -1))
                {
                    case InterfaceID.TISFDirect:
                        if (VersionUtil.IsVersion(sDevice, 600, int.MaxValue))
                        {
                            this.BatchHelper.AddUATToBatch(sDevice.BusNr, sDevice.DeviceID
                                                                       , 2020, 10
                                                                       , 0
                                                                       , MessageType.COMMAND
                                                                       , sDevice
                                                                       , 600
                                                                       , InterfaceID.TISFDirect);
                        }
                        break;
                    case InterfaceID.TISFSMSSerial:
                        this.BatchHelper.AddUATToBatch(sDevice.BusNr, sDevice.DeviceID
                                                                   , 2020, 10
                                                                   , 0
                                                                   , MessageType.COMMAND
                                                                   , sDevice
                                                                   , 200
                                                                   , InterfaceID.TISFSMSSerial);
                        break;
                    case InterfaceID.SMSEthernet:
                        this.BatchHelper.AddUATToBatch(sDevice.BusNr, sDevice.DeviceID
                                                                   , 1000, 349
                                                                   , 0
                                                                   , MessageType.COMMAND
                                                                   , sDevice
                                                                   , 600
                                                                   , InterfaceID.SMSEthernet);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Passes each device's SWInfo to saveParametersInDeviceV2 with no interface switch here. A
        /// null Master or proxy skips the key.
        /// </summary>
        internal void CommandSaveState(int[] sensorKeys)
        {
            foreach (var key in sensorKeys)
            {
                var device = Master?.GetDeviceProxy(key);
                if (device != null)
                {
                    this.saveParametersInDeviceV2(device.SWInfo());
                }
            }
        }
    }
}
