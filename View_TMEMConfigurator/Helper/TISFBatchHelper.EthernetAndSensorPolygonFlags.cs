/*
 * Reads Ethernet parameters already received by the batch into SensorSettings, runs the send, save
 * and restart steps of an Ethernet change as background-worker methods, logs network changes,
 * handles the request, write and read cycle of the polygon flags, and pushes sensor positions. The
 * reading and polygon methods share BatchHelper. The _Fill and send methods only queue UAT
 * entries, and the _GetValues methods later look up the answers by the same parameter group, index
 * and version. Each background-worker method returns an empty string on success and the exception
 * message on failure, and progress text goes to the shared log file through writeLog. Static
 * helpers turn a 32-bit parameter value into an IP address.
 */
using SmartFrame.App.Manager;
using SmartFrame.Basic;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using static SmartFrame.Basic.SMSInterfaceUtils;
using SmartFrame.Modules.DataPro.Interpretation;

namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    public partial class TISFBatchHelper : IDisposable
    {
        #region readParameterEthernetBatch
        /// <summary>
        /// Copies values the batch has already received into s; nothing is requested here.
        /// Bus-level entries (device 0, group 2000) give the network address (231) and the port
        /// (232). The target ID, target IP and target port are read only when needsTargetDeviceID
        /// says so, using the device's own ID and, for the target address and port, version 801.
        /// Each field is set only when its own lookup succeeds, so a missing answer leaves the
        /// earlier value in s.
        /// </summary>
        private void loadEthernetBatchRR_11_GetValues(IDeviceSWInfo SWInfo, SensorSettings s)
        {
            // Shared by every lookup below; each assignment is made only when its own lookup
            // returns true.
            Object res = null;
            // The zero before InterfaceID.IOMoxa is the fromVersion argument, as the named form in
            // the 600 reader shows. setNetworkAddressFromResult swallows conversion errors, so a
            // bad value keeps the old address.
            if (BatchHelper.GetReceivedUATParameterValue(SWInfo.BusNr, 0, 2000, 231, ref res, 0, 0, SWInfo, 0, InterfaceID.IOMoxa))
            {
                setNetworkAddressFromResult(s, res);
            }

            if (BatchHelper.GetReceivedUATParameterValue(SWInfo.BusNr, 0, 2000, 232, ref res, 0, 0, SWInfo, 0, InterfaceID.IOMoxa))
            {
                // A value outside 0..65535 makes Convert.ToUInt16 throw out of this method, since
                // nothing here catches it.
                s.Port = Convert.ToUInt16(res);
            }

            if (this.needsTargetDeviceID(SWInfo))
            {
                if (BatchHelper.GetReceivedUATParameterValue(SWInfo.BusNr, SWInfo.DeviceID, 2000, 220, ref res, 0, 0, SWInfo, 0, InterfaceID.IOMoxa))
                {
                    s.TargetDeviceID = Convert.ToUInt32(res);
                }

                // The target IP arrives as a 32-bit value, and IPFromResult reverses its bytes
                // into network order.
                if (BatchHelper.GetReceivedUATParameterValue(SWInfo.BusNr, SWInfo.DeviceID, 2026, 1 /*IP address*/, ref res, 0, 0, SWInfo, 801, InterfaceID.IOMoxa))
                {
                    s.TargetIPAddress = IPFromResult(res);
                }

                if (BatchHelper.GetReceivedUATParameterValue(SWInfo.BusNr, SWInfo.DeviceID, 2026, 2 /*port*/, ref res, 0, 0, SWInfo, 801, InterfaceID.IOMoxa))
                {
                    s.TargetPort = Convert.ToUInt16(res);
                }
            }
        }

        /// <summary>
        /// Builds the device address from four single-byte parameters of group 2021, with the octet
        /// at index 0 first and the one at index 3 last. Version and interface default to 600 over
        /// UAT and switch to 200 over ESUBusWork when the device's user interface is ESUBusWork.
        /// The address is written only if all four reads succeed. Any exception, such as a value
        /// above 255 in Convert.ToByte, is swallowed, and s keeps its address.
        /// </summary>
        private void loadEthernetBatchRR_12v600_A4_GetValues(IDeviceSWInfo SWInfo, SensorSettings s)
        {

            bool statusOK = true;
            try
            {
                int userIfcId = 600; // esu 600
                InterfaceID interfaceID = InterfaceID.UAT;

                if ((int)InterfaceID.ESUBusWork == (int)SWInfo.UserIfcID)
                {
                    userIfcId = 200; // esu 200
                    interfaceID = InterfaceID.ESUBusWork;
                }
                object resBit = null;
                Byte [] IPAddByte = new byte[4];
                // The non-short-circuit & still makes the later lookups after a failure. Once
                // statusOK is false it stays false, so no later octet is stored and no address is
                // built.
                statusOK = statusOK & BatchHelper.GetReceivedUATParameterValue(SWInfo.BusNr, 0, 2021, 0, ref resBit, 0, 0, SWInfo,
                    fromVersion: userIfcId, ifcID: interfaceID);
                if (statusOK)
                {
                    IPAddByte[0] = Convert.ToByte( resBit);
                }

                statusOK = statusOK & BatchHelper.GetReceivedUATParameterValue(SWInfo.BusNr, 0, 2021, 1, ref resBit, 0, 0, SWInfo,
                    fromVersion: userIfcId, ifcID: interfaceID);
                if (statusOK)
                {
                    IPAddByte[1] = Convert.ToByte( resBit);
                }

                statusOK = statusOK & BatchHelper.GetReceivedUATParameterValue(SWInfo.BusNr, 0, 2021, 2, ref resBit, 0, 0, SWInfo,
                    fromVersion: userIfcId, ifcID: interfaceID);
                if (statusOK)
                {
                    IPAddByte[2] = Convert.ToByte( resBit);
                }

                statusOK = statusOK & BatchHelper.GetReceivedUATParameterValue(SWInfo.BusNr, 0, 2021, 3, ref resBit, 0, 0, SWInfo,
                    fromVersion: userIfcId, ifcID: interfaceID);
                if (statusOK)
                {
                    IPAddByte[3] = Convert.ToByte( resBit);
                }

                if (statusOK)
                {
                    // The array is in network order, so received octets 10, 0, 0, 5 give 10.0.0.5.
                    s.NetworkAddress = new NetworkAddress(new IPAddress(IPAddByte));
                }
            }
            catch
            {
                // don't do anything
            }
        }

        /// <summary>
        /// Version 601 reads the same parameters as 600, so it reuses that reader, and the 602
        /// reader builds on this one.
        /// </summary>
        private void loadEthernetBatchRR_12v601_A4_GetValues(IDeviceSWInfo SWInfo, SensorSettings s)
        {
            loadEthernetBatchRR_12v600_A4_GetValues(SWInfo, s);
        }

        /// <summary>
        /// Reads everything the 601 reader does, then reads the target device ID at index 16 of
        /// group 2021. The version and interface pair is worked out again with the same rule as in
        /// the 600 reader because the extra lookup needs it.
        /// </summary>
        private void loadEthernetBatchRR_12v602_A4_GetValues(IDeviceSWInfo SWInfo, SensorSettings s)
        {
            int userIfcId = 600; // esu 600
            InterfaceID interfaceID = InterfaceID.UAT;

            if ((int)InterfaceID.ESUBusWork == (int)SWInfo.UserIfcID)
            {
                userIfcId = 200; // esu 200
                interfaceID = InterfaceID.ESUBusWork;
            }

            loadEthernetBatchRR_12v601_A4_GetValues(SWInfo, s);

            object res = null;
            // Unlike the octet reads, a conversion error here is not caught and leaves the method.
            if (BatchHelper.GetReceivedUATParameterValue(SWInfo.BusNr, 0, 2021, 16/*indx*/, ref res, 0, 0, SWInfo, userIfcId, interfaceID))
            {
                s.TargetDeviceID = Convert.ToUInt32(res);
            }
        }
        #endregion

        #region sendEthernetParameterBatch

        /// <summary>
        /// Background-worker step that queues the Ethernet settings of each wrapper through
        /// createEthernetBatch, using the shared global settings. It returns an empty string on
        /// success or when the context is not EthernetBGWDelegateArguments. The first exception
        /// stops the loop, so later wrappers are not processed, and its message is returned.
        /// </summary>
        internal string SendEthernetParametersBGW(View_TMEMConfigurator Master, BGWDelegateArguments context)
        {
            EthernetBGWDelegateArguments args = context as EthernetBGWDelegateArguments;
            if (args == null) return String.Empty;

            writeLog(Properties.Resources.str_TWEthernet_SendingEthernetSettings);

            try
            {
                foreach (EthernetWrapper w in args.wrapperList)
                {
                    createEthernetBatch(w, args.globalEthernetSettings);
                }

            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            return String.Empty;
        }
        #endregion

        #region saveEthernetParameterBatch
        /// <summary>
        /// Background-worker step that saves parameters via saveParameterInSensor(key, false) for
        /// each sensor wrapper whose key is valid in the TISF data. Camera and other wrappers are
        /// passed over. It uses the same return convention as SendEthernetParametersBGW.
        /// </summary>
        internal string SaveEthernetParametersBGW(View_TMEMConfigurator Master, BGWDelegateArguments context)
        {
            EthernetBGWDelegateArguments args = context as EthernetBGWDelegateArguments;
            if (args == null) return String.Empty;


            writeLog(Properties.Resources.str_TWEthernet_SavingEthernetSettings);


            // A fixed 300 ms pause comes before the first save request.
            System.Threading.Thread.Sleep(300);
            try
            {
                foreach (EthernetWrapper w in args.wrapperList)
                {
                    if (w is SensorEthernetWrapper && tisf.validSensorKey(w.Key))
                    {
                        saveParameterInSensor(w.Key, false);
                    }
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            return String.Empty;
        }

        #endregion

        #region resetDevicesEthernet
        /// <summary>
        /// Background-worker step that restarts the Ethernet devices of the batch, waits for them,
        /// reconnects and then looks for cameras at their new addresses. It returns an empty string
        /// when the context or tisf is null, and also on success. On an exception the pending batch
        /// is reset and the message is returned.
        /// </summary>
        internal string ResetEthernetDevicesBGW(View_TMEMConfigurator Master, BGWDelegateArguments Context)
        {
            if (Context == null || tisf == null) return String.Empty;

            // Cast is deferred, so an element that is not an EthernetWrapper throws only when a
            // loop below enumerates it. That happens inside the try, so the batch is reset. The
            // sequence is walked twice, once for restarts and once for cameras.
            IEnumerable<EthernetWrapper> cast = Context.BatchDevices.Cast<EthernetWrapper>();


            System.Threading.Thread.Sleep(2000);

            double progress = BatchHelper.StartPercentage;
            writeLog(Properties.Resources.str_TWEthernet_RestartingDevices);

            try
            {

                int deviceDelay = 0;
                // The command and the wait depend on the sensor's interface, checked in this
                // order. UAT in the 600 to int.MaxValue range gets group 2020 index 3 and 30 s.
                // ESUBusWork gets the same command and 15 s. IOMoxa gets group 1000 index 342 and
                // 15 s. Sensors matching none of these, or lacking a proxy or SW info, are
                // skipped. Cameras queue nothing but need at least 10 s.
                foreach (EthernetWrapper w in cast)
                {
                    if (w is SensorEthernetWrapper)
                    {
                        if (tisf.validSensorKey(w.Key))
                        {

                            DeviceProxy proxy = Master.GetDeviceProxy(w.Key);
                            // A null proxy for an unknown key makes swInfo null, so the sensor is
                            // skipped instead of failing.
                            IDeviceSWInfo swInfo = proxy == null ? null : proxy.SWInfo();

                            if (swInfo == null) continue;

                            // ESU#508 - System settings - Execute restart
                            // ESU#600 - ESU control - Execute restart
                            if (View_TMEMConfigurator.CheckSensorHWData(proxy, InterfaceID.UAT, 600, int.MaxValue))
                            {
                                // Only the largest delay is kept, because all devices restart in
                                // parallel within one batch.
                                deviceDelay = Math.Max(deviceDelay, 30000);
                                // This only adds the entry; all queued restarts go out together
                                // when StartAndWaitForBatch runs below.
                                BatchHelper.AddUATToBatch(swInfo.BusNr, swInfo.DeviceID, 2020, 3,
                                    UInt32.MaxValue,
                                    MessageType.WriteToolCommand,
                                    0, 0, swInfo, 0, InterfaceID.UAT);
                            }
                            else if (View_TMEMConfigurator.CheckSensorHWData(proxy, InterfaceID.ESUBusWork))
                            {
                                deviceDelay = Math.Max(deviceDelay, 15000);
                                BatchHelper.AddUATToBatch(swInfo.BusNr, swInfo.DeviceID, 2020, 3,
                                    UInt32.MaxValue,
                                    MessageType.WriteToolCommand,
                                    0, 0, swInfo, 0, InterfaceID.ESUBusWork);

                            }
                            else if (View_TMEMConfigurator.CheckSensorHWData(proxy, InterfaceID.IOMoxa))
                            {
                                deviceDelay = Math.Max(deviceDelay, 15000);

                                BatchHelper.AddUATToBatch(swInfo.BusNr, swInfo.DeviceID, 1000, 342,
                                    UInt32.MaxValue,
                                    MessageType.WriteToolCommand,
                                    0, 0, swInfo, 0, InterfaceID.IOMoxa);
                            }
                        }
                    }
                    else if (w is CameraEthernetWrapper)
                    {
                        deviceDelay = Math.Max(deviceDelay, 10000);
                    }
                }

                // The wait loop spreads progress from StartPercentage+1 up to the old
                // EndPercentage in 40ths. The step size is taken before EndPercentage is lowered.
                // For Start 10 and End 90, currProgress is 11 and each step is 79/40 = 1.975.
                int currProgress = BatchHelper.StartPercentage + 1;
                double nrOfIncrements = (BatchHelper.EndPercentage - currProgress) / 40.0;
                if (deviceDelay > 0)
                {
                    // When there is something to wait for, the batch's end percentage becomes
                    // currProgress, which leaves the rest of the range to the wait loop.
                    BatchHelper.EndPercentage = currProgress;
                }

                // Splits the longest wait into 40 slices: 30000 ms gives 750 ms per slice. Integer
                // division drops any remainder, so 10001 ms gives 250.
                deviceDelay = deviceDelay / 40;

                BatchHelper.StartAndWaitForBatch();
                // The loop runs for i = 1 to 39, so it sleeps 39 times: 39 × 750 = 29250 ms in the
                // 30 s case. With deviceDelay 0 (no restart queued and no camera) it does not
                // wait. For Start 10 and End 90 the last report is ceil(11 + 1.975×39) =
                // ceil(88.025) = 89.
                for (int i = 1; i < 40 && deviceDelay > 0; ++i)
                {
                    System.Threading.Thread.Sleep(deviceDelay);
                    BatchHelper.Executor.ReportProgress(Convert.ToInt32(Math.Ceiling(currProgress + nrOfIncrements * i)));
                }

                // The UDP Ethernet link is reinitialised after the restarts and given 2 s before
                // cameras are contacted.
                Master.communicationHelper.reinitDevice(CommunicationHelper.DeviceType.UDP_ETHERNET);
                System.Threading.Thread.Sleep(2000);

                // Only cameras are checked here. A non-empty result from checkNewIPCameras means
                // the camera answered at its new address. That address then becomes both its
                // stored and its current address, and its firmware version is read. Otherwise a
                // warning is logged and the addresses stay unchanged.
                foreach (EthernetWrapper w in cast)
                {
                    if (w is CameraEthernetWrapper)
                    {
                        CameraEthernetWrapper camWrapper = (CameraEthernetWrapper)w;
                        if (checkNewIPCameras((CameraEthernetWrapper)w) != String.Empty)
                        {
                            ErrorManager.Error(camWrapper.Settings.HMIName + " : Camera found - " + camWrapper.NetworkAddressNew.Addr, SwitchLevel.Info);

                            camWrapper.Settings.NetworkAddress = new NetworkAddress(camWrapper.NetworkAddressNew.Addr);
                            camWrapper.NetworkAddressCurrent = new NetworkAddress(camWrapper.NetworkAddressNew.Addr);
                            getCameraFirmwareVersion(camWrapper.Settings);
                        }
                        else
                        {
                            ErrorManager.Warning(camWrapper.Settings.HMIName + " : Camera not found - " + camWrapper.NetworkAddressNew.Addr);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BatchHelper.ResetBatch();
                return ex.Message;
            }


            return String.Empty;
        }

        /// <summary>
        /// Writes a separate text file for one network change, named with the str_logNetworkChanges
        /// prefix, a yyyyMMdd_HHmmss stamp, the name and the TISF file name without extension, in
        /// the directory of the main log file. Each resource line is a format string filled with
        /// one value: old and new target IP and port, the new device IP, and old and new gateway. A
        /// last line states server or client. The StreamWriter path constructor overwrites an
        /// existing file of the same name.
        /// </summary>
        private void LogNetworkSettings_2G(String name, int deviceID, GlobalEthernetSettings ges, IPAddress newIP, bool isServer)
        {
            // Every part except the year is padded to two digits (month 3 becomes "03"), so the
            // names sort in time order.
            String pad_year = DateTime.Now.Year.ToString();
            String pad_month = DateTime.Now.Month.ToString("D2");
            String pad_day = DateTime.Now.Day.ToString("D2");
            String pad_hour = DateTime.Now.Hour.ToString("D2");
            String pad_min = DateTime.Now.Minute.ToString("D2");
            String pad_sec = DateTime.Now.Second.ToString("D2");

            // create log name
            String logFile = pad_year + pad_month + pad_day + "_" + pad_hour + pad_min + pad_sec + "_" + name + "_" + System.IO.Path.GetFileNameWithoutExtension(Master.settings.TISFFile);

            System.IO.StreamWriter sw = new System.IO.StreamWriter(System.IO.Path.GetDirectoryName(LogFileManager.Instance.LogFileName) +
                "\\" + Properties.Resources.str_logNetworkChanges + "_" + logFile + ".txt");
            sw.WriteLine(Properties.Resources.str_TWEthernet_SensorID, deviceID);
            sw.WriteLine(Properties.Resources.str_TWEthernet_SensorName, name);
            sw.WriteLine(Properties.Resources.str_TWEthernet_TargetIPOld, ges.TargetNetworkAddressCurrent);
            sw.WriteLine(Properties.Resources.str_TWEthernet_TargetIPNew, ges.TargetNetworkAddressNew);
            sw.WriteLine(Properties.Resources.str_TWEthernet_TargetPortOld, ges.TargetPortCurrent);
            sw.WriteLine(Properties.Resources.str_TWEthernet_TargetPortNew, ges.TargetPortNew);
            sw.WriteLine(Properties.Resources.str_TWEthernet_DeviceIPNew, newIP);
            sw.WriteLine(Properties.Resources.str_TWEthernet_DeviceGatewayOld, ges.GatewayCurrent);
            sw.WriteLine(Properties.Resources.str_TWEthernet_DeviceGatewayNew, ges.GatewayNew);

            sw.Write("Device: " + (isServer ? "Server" : "Client") + " " + Environment.NewLine);
            sw.Flush();
            sw.Close();
        }

        /// <summary>
        /// Writes one summary line to the main log using logFormat_2G. The arguments fill
        /// placeholders {0} to {13} in the order listed, so that format must keep this order.
        /// </summary>
        private static void writeLogSendParamters_2G(string deviceName, int deviceID, int busNr,
            NetworkAddress oldIP, NetworkAddress newIP, IPAddress oldSubnet, IPAddress newSubnet, IPAddress oldGateway, IPAddress newGateway,
            NetworkAddress oldTargetIP, NetworkAddress newTargetIP, UInt32 oldTargetPort, UInt32 newTargetPort, bool deviceIsServer
            )
        {
            writeLog(String.Format(logFormat_2G, deviceName, deviceID, busNr, oldIP, 
                newIP, 
                oldSubnet, newSubnet, oldGateway, newGateway,
                oldTargetIP, newTargetIP, 
                oldTargetPort, newTargetPort,
                deviceIsServer));

        }

        /// <summary>
        /// RR variant of the change file, with the same naming and location. It records the new IP,
        /// port and target ID and the gateway change, and its last line gives a fixed UDP mode
        /// instead of server or client.
        /// </summary>
        private void LogNetworkSettings_RR(String name, int deviceID, GlobalEthernetSettings ges, IPAddress newIP, UInt32 newPort, UInt32 newTargetID)
        {
            String pad_year = DateTime.Now.Year.ToString();
            String pad_month = DateTime.Now.Month.ToString("D2");
            String pad_day = DateTime.Now.Day.ToString("D2");
            String pad_hour = DateTime.Now.Hour.ToString("D2");
            String pad_min = DateTime.Now.Minute.ToString("D2");
            String pad_sec = DateTime.Now.Second.ToString("D2");

            String logFile = pad_year + pad_month + pad_day + "_" + pad_hour + pad_min + pad_sec + "_" + name + "_" + System.IO.Path.GetFileNameWithoutExtension(Master.settings.TISFFile);

            System.IO.StreamWriter sw = new System.IO.StreamWriter(System.IO.Path.GetDirectoryName(LogFileManager.Instance.LogFileName) +
                "\\" + Properties.Resources.str_logNetworkChanges + "_" + logFile + ".txt");
            sw.WriteLine(Properties.Resources.str_TWEthernet_SensorID, deviceID);
            sw.WriteLine(Properties.Resources.str_TWEthernet_SensorName, name);
            sw.WriteLine(Properties.Resources.str_TWEthernet_DeviceIPNew, newIP);
            sw.WriteLine(Properties.Resources.str_TWEthernet_PortNew, newPort);
            sw.WriteLine(Properties.Resources.str_TWEthernet_TargetIDNew, newTargetID);
            sw.WriteLine(Properties.Resources.str_TWEthernet_DeviceGatewayOld, ges.GatewayCurrent);
            sw.WriteLine(Properties.Resources.str_TWEthernet_DeviceGatewayNew, ges.GatewayNew);

            sw.Write(Properties.Resources.str_Device + ": " + Properties.Resources.str_ethMode_UDP + Environment.NewLine);
            sw.Flush();
            sw.Close();
        }

        /// <summary>
        /// Arguments reach logFormat_RR in an order different from the parameters. {3}/{4} are the
        /// addresses, {5}/{6} the subnets, {7}/{8} the gateways, {9}/{10} the ports and {11}/{12}
        /// the target IDs.
        /// </summary>
        private static void writeLogSendParamters_RR(string deviceName, int deviceID, int busNr,
            NetworkAddress oldIP, NetworkAddress newIP, uint oldPort, uint newPort, uint oldTargetID, uint newTargetID,
            IPAddress oldSubnet, IPAddress newSubnet, IPAddress oldGateway, IPAddress newGateway)
        {
            writeLog(String.Format(logFormat_RR, deviceName, deviceID, busNr,
                oldIP, newIP, oldSubnet, newSubnet, oldGateway, newGateway,
                oldPort, newPort, oldTargetID, newTargetID));

        }

        /// <summary>
        /// Every message from this part of the class goes to the shared log file at Info level.
        /// </summary>
        private static void writeLog(string logMessage)
        {
            LogFileManager.Instance.WriteToLogFile(logMessage, SwitchLevel.Info);
        }

        #endregion

        #region helpers

        /// <summary>
        /// A null sensor gives false. For the three listed unit types the sensor's version must lie
        /// between MinVerMM and int.MaxValue. Every other unit type gives true without a version
        /// check.
        /// </summary>
        private bool needsVersionedFeatures(IDeviceSWInfo sensor, int MinVerMM)
        {
            if (sensor == null) return false;

            switch (sensor.UnitType)
            {
                // no update for VDS
                // no update for ESU200
                // no update for ASU200
                case UnitType.VacuumSuctionSensor:
                case UnitType.TMEMInterface_A:
                case UnitType.AirBagSensor_ETH:

                    return VersionUtil.IsVersion(sensor, MinVerMM, int.MaxValue);
                default:
                    break;
            }
            return true;
        }

        private IPAddress verifyEthernetAddress(EthernetWrapper wrapper, GlobalEthernetSettings ges)
        {
            IPAddress newEthernetAddres = ges.TargetNetworkAddressNew.AsIPAddress;

            if (IPAddress.Broadcast.Equals(newEthernetAddres))
            {
                String msg = String.Format(Properties.Resources.err_InvalidTargetIP,
                        newEthernetAddres, wrapper.DeviceName);
                LogFileManager.Instance.WriteToLogFile(msg, SwitchLevel.Warning);
                return null;
            }

            IPAddress source = null;

            // Because && short-circuits, the gateway lookup runs only when the target lookup
            // fails, so source holds the result of the last lookup made.
            if (!NetworkUtil.HostName2IPAddressInSubnetOfTarget(wrapper.NetworkAddressNew, ges.TargetNetworkAddressNew.AsIPAddress, ges.SubnetNew, out source)
                && !NetworkUtil.HostName2IPAddressInSubnetOfTarget(wrapper.NetworkAddressNew, ges.GatewayNew, ges.SubnetNew, out source))
            {
                //not in the range, fail the operation
                String msg = String.Format(Properties.Resources.err_InvalidSourceIPInSubnet,
                    wrapper.NetworkAddressNew, ges.TargetNetworkAddressNew.AsIPAddress, wrapper.DeviceName);
                LogFileManager.Instance.WriteToLogFile(msg, SwitchLevel.Warning);
                return null;
            }
            return source;
        }


        /// <summary>
        /// Turns a 32-bit parameter value into an address with the most significant byte first. On
        /// a little-endian machine BitConverter puts the low byte first, and reversing restores
        /// network order. For example, 0xC0A80001 gives 01 00 A8 C0, which reversed is C0 A8 00 01,
        /// i.e. 192.168.0.1. A value that is neither Int32 nor UInt32, including null, becomes
        /// 0.0.0.0.
        /// </summary>
        internal static NetworkAddress NetworkAddressFromResult(object value)
        {

            Byte[] binIP = null;
            if (value is Int32) { binIP = BitConverter.GetBytes(Convert.ToInt32(value)); }
            else if (value is UInt32) { binIP = BitConverter.GetBytes(Convert.ToUInt32(value)); }
            else binIP = new Byte[4];
            Array.Reverse(binIP);

            return new NetworkAddress(new IPAddress(binIP));
        }

        /// <summary>
        /// If the conversion throws, s.NetworkAddress keeps its earlier value.
        /// </summary>
        private void setNetworkAddressFromResult(SensorSettings s, object value)
        {
            try
            {
                s.NetworkAddress = NetworkAddressFromResult(value);
            }
            catch //ignore all errors and use default
            {
            }
        }

        /// <summary>
        /// Same byte conversion as NetworkAddressFromResult but returns the bare IPAddress; values
        /// that are not 32-bit integers give 0.0.0.0.
        /// </summary>
        internal static IPAddress IPFromResult(object value)
        {

            Byte[] binIP = null;
            if (value is Int32) { binIP = BitConverter.GetBytes(Convert.ToInt32(value)); }
            else if (value is UInt32) { binIP = BitConverter.GetBytes(Convert.ToUInt32(value)); }
            else binIP = new Byte[4];
            Array.Reverse(binIP);

            return new IPAddress(binIP);
        }
        #endregion


        #region radarSSMT + radarTTMT batch

        /// <summary>
        /// copies the polygon settings from Wrapper object into the Device options object (on both branches of firmware 3.*)
        /// </summary>
        /// <param name="sensorKey">exactly as if in Master.TISF.Sensors[sensorKey]</param>
        public void sendSensorPolygonSettings(int sensorKey, uint maskTrackFlags = uint.MaxValue, uint maskTargetFlags = uint.MaxValue)
        {
            // Unknown keys do nothing. The masks are ANDed into the stored flags: the default
            // uint.MaxValue sends them unchanged, while a mask of 0x0000FFFF sends only the low 16
            // bits. SMv3 devices get group 2043 (1 track flags, 2 radar detection flags) at
            // version 1000. Other devices get group 303 (1 track, 2 target) at version 0, but only
            // when they report polygon V2 support; otherwise nothing is queued.
            if (!tisf.Sensors.ContainsKey(sensorKey)) return;

            DeviceProxy proxy = Master.GetDeviceProxy(sensorKey);
            bool useWithSMv3 = false;
            // IsSMv3 takes a missing proxy as SMv3; swInfo is then null and the check below
            // returns.
            if (proxy.IsSMv3())
            {
                useWithSMv3 = true;
            }
            IDeviceSWInfo swInfo = proxy == null ? null : proxy.SWInfo();

            if (swInfo == null)
            {
                return;
            }

            SensorSettings settings = tisf.Sensors[sensorKey];

            if (useWithSMv3)
            {
                // UserIfcID.Value needs the nullable to hold a value. The entries are only queued
                // and are sent when the batch runs.
                BatchHelper.AddUATToBatch(swInfo.BusNr, swInfo.DeviceID, 2043, 1,
                    settings.GeneralTrackFlagSMv3 & maskTrackFlags, MessageType.WriteConfiguration, swInfo, 1000, (InterfaceID)swInfo.UserIfcID.Value);
                BatchHelper.AddUATToBatch(swInfo.BusNr, swInfo.DeviceID, 2043, 2,
                    settings.GeneralRadarDetectionFlagSMv3 & maskTargetFlags, MessageType.WriteConfiguration, swInfo, 1000, (InterfaceID)swInfo.UserIfcID.Value);
            }
            else
            {
                // The ?. chain treats a null proxy or a null polygon status as lacking V2 support.
                if (proxy?.PolygonStatus()?.SupportsPolygonsV2 == true)
                {
                    // general radar settings
                    BatchHelper.AddUATToBatch(swInfo.BusNr, swInfo.DeviceID, 303, 1,
                        settings.GeneralTrackFlag & maskTrackFlags, MessageType.WriteConfiguration, swInfo, 0, (InterfaceID)swInfo.UserIfcID.Value);
                    BatchHelper.AddUATToBatch(swInfo.BusNr, swInfo.DeviceID, 303, 2,
                        settings.GeneralTargetFlag & maskTargetFlags, MessageType.WriteConfiguration, swInfo, 0, (InterfaceID)swInfo.UserIfcID.Value);
                }
            }

            return;
        }

        /// <summary>
        /// requests the polygon flag settings from the device
        /// </summary>
        /// <param name="sensorKey">exactly as if in Master.TISF.Sensors[sensorKey]</param>
        public void loadSensorPolygonSettings_Fill(int sensorKey)
        {
            // Queues read requests (value 0) for the same group, index and version pairs that
            // sendSensorPolygonSettings writes, so that loadSensorPolygonSettings_GetValues can
            // look up the answers. A device that is neither SMv3 nor V2-capable gets no request.
            if (!tisf.Sensors.ContainsKey(sensorKey)) return;

            DeviceProxy proxy = Master.GetDeviceProxy(sensorKey);
            bool useWithSMv3 = false;
            if (proxy.IsSMv3())
            {
                useWithSMv3 = true;
            }
            IDeviceSWInfo swInfo = proxy == null ? null : proxy.SWInfo();

            if (swInfo == null)
            {
                return;
            }

            SensorSettings settings = tisf.Sensors[sensorKey];

            if (useWithSMv3)
            {
                BatchHelper.AddUATToBatch(swInfo.BusNr, swInfo.DeviceID, 2043, 1,
                    0, MessageType.RequestParameter, swInfo, 1000, (InterfaceID)swInfo.UserIfcID.Value);
                BatchHelper.AddUATToBatch(swInfo.BusNr, swInfo.DeviceID, 2043, 2,
                    0, MessageType.RequestParameter, swInfo, 1000, (InterfaceID)swInfo.UserIfcID.Value);
            }
            else
            {
                if (proxy?.PolygonStatus()?.SupportsPolygonsV2 == true)
                {
                    BatchHelper.AddUATToBatch(swInfo.BusNr, swInfo.DeviceID, 303, 1,
                        0, MessageType.RequestParameter, swInfo, 0, (InterfaceID)swInfo.UserIfcID.Value);
                    BatchHelper.AddUATToBatch(swInfo.BusNr, swInfo.DeviceID, 303, 2,
                        0, MessageType.RequestParameter, swInfo, 0, (InterfaceID)swInfo.UserIfcID.Value);
                }
            }

            return;
        }



        /// <summary>
        /// copies the received polygon flag values into the sensor settings
        /// </summary>
        /// <param name="sensorKey">exactly as if in Master.TISF.Sensors[sensorKey]</param>
        public void loadSensorPolygonSettings_GetValues(int sensorKey)
        {
            // Reads the received polygon flags into the sensor settings. A missing answer is
            // replaced by the matching PolygonSettings default rather than keeping the old value.
            // After one family of flags is read, PolygonVersionConverter is called in the
            // direction that matches the device's format. A device that is neither SMv3 nor
            // V2-capable leaves the settings untouched.
            if (!tisf.Sensors.ContainsKey(sensorKey)) return;

            DeviceProxy proxy = Master.GetDeviceProxy(sensorKey);
            bool useWithSMv3 = false;
            if (proxy.IsSMv3())
            {
                useWithSMv3 = true;
            }
            IDeviceSWInfo swInfo = proxy == null ? null : proxy.SWInfo();

            if (swInfo == null)
            {
                return;
            }

            SensorSettings settings = tisf.Sensors[sensorKey];

            // Reused for both reads, but each assignment tests the haveValue of its own lookup.
            object valueReceived = 0;
            bool haveValue;

            // The SMv3 test wins: a device that is both SMv3 and V2-capable goes to the SMv3
            // branch.
            if (proxy?.PolygonStatus()?.SupportsPolygonsV2 == true && !useWithSMv3)
            {
                haveValue =
                    BatchHelper.GetReceivedUATParameterValue(swInfo.BusNr, swInfo.DeviceID, 303, 1, ref valueReceived, 0, 0, swInfo,
                        fromVersion: 0, ifcID: (InterfaceID)swInfo.UserIfcID.Value);
                settings.GeneralTrackFlag = haveValue ? Convert.ToUInt32(valueReceived) : PolygonSettings.DefaultInSpeedTrackFlags;
                haveValue =
                    BatchHelper.GetReceivedUATParameterValue(swInfo.BusNr, swInfo.DeviceID, 303, 2, ref valueReceived, 0, 0, swInfo,
                        fromVersion: 0, ifcID: (InterfaceID)swInfo.UserIfcID.Value);
                settings.GeneralTargetFlag = haveValue ? Convert.ToUInt32(valueReceived) : PolygonSettings.DefaultTargetFlags;

                PolygonVersionConverter.ConvertFlagsToSMv3(settings);
            }
            else if (useWithSMv3)
            {
                haveValue =
                    BatchHelper.GetReceivedUATParameterValue(swInfo.BusNr, swInfo.DeviceID,
                    2043, 1,
                        ref valueReceived, 0, 0, swInfo,
                        fromVersion: 1000, ifcID: (InterfaceID)swInfo.UserIfcID.Value);
                settings.GeneralTrackFlagSMv3 = haveValue ? Convert.ToUInt32(valueReceived) : PolygonSettings.DefaultTrackFlagsSMv3;
                haveValue =
                    BatchHelper.GetReceivedUATParameterValue(swInfo.BusNr, swInfo.DeviceID, 
                    2043, 2, 
                        ref valueReceived, 0, 0, swInfo,
                        fromVersion: 1000, ifcID: (InterfaceID)swInfo.UserIfcID.Value);
                settings.GeneralRadarDetectionFlagSMv3 = haveValue ? Convert.ToUInt32(valueReceived) : PolygonSettings.DefaultRadarDetectionFlagsSMv3;
                PolygonVersionConverter.ConvertFlagsFromSMv3(settings);
            }
            return;

        }
        #endregion

        #region Sensor3DPosition

        /// <summary>
        /// Passes the sensor's position, angle and elevation to the position updater. Invalid keys,
        /// null settings and sensors not using global coordinates are ignored. The updater is
        /// created with Master on first use and kept in SensorPositionUpdater for later calls.
        /// Angle and elevation are converted to float for it.
        /// </summary>
        public void UpdateSensorPosition(int sensorKey)
        {
            if (!tisf.validSensorKey(sensorKey)) return;
            SensorSettings settings = tisf.Sensors[sensorKey];
            bool ignoreDueToSensorUpdateDisabled = settings == null || !settings.UseGlobalCoordinates();
            if (ignoreDueToSensorUpdateDisabled) return;
            if (SensorPositionUpdater == null) SensorPositionUpdater = new SensorUpdateDataManager(Master);
            // The same dictionary entry as settings, looked up again.
            SensorSettings sensor = tisf.Sensors[sensorKey];
            SensorPositionUpdater.UpdateSensorPosition(sensor.Key, sensor.Position, Convert.ToSingle(sensor.Angle), Convert.ToSingle(sensor.Elevation));
        }


        #endregion
    }
}
