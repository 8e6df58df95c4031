/*
 * Moves three tracking settings (the lengthwise anchor mode, the center-on-lane switch and the
 * maximum hold time) between the UI and sensor hardware by queuing UAT parameter requests into the
 * shared BatchHelper batch. Each per-sensor method looks up the sensor's send data by key and
 * picks an address and version from its interface ID, or from its unit type as a fallback. Send
 * methods queue SetUATToNVM writes, fill methods queue GetUATFromNVM reads, and get methods decode
 * the replies after the batch has run, so reads need the order fill, start batch, get. Errors
 * travel as text, each message ending in a newline so callers can concatenate them.
 */
using System;
using System.Linq;
using System.Text;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.Basic;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.DataRecorder;
using SmartFrame.Modules.View.SMSCommand;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;

namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    public partial class TISFBatchHelper : IDisposable
    {
        private const string capabilityBIUMask = "mvp-sdlc-trigger-assignment-mask";
        private SensorUpdateDataManager SensorPositionUpdater;
        private const ushort RAW_TARGETS_NATIVE = 255;

#region Sensor Tracking Settings
        /// <summary>
        /// Queues the anchor, center-on-lane and max hold time writes for every sensor in the
        /// array. It then runs a dummy batch with 500 as its wait argument to push out the last
        /// request. Returns the message of any exception thrown on the way, or an empty string.
        /// </summary>
        internal string setTrackingPar(SensorSettings[] sensors, AuxTrackingPar pars)
        {
            try
            {
                // The three writes are only queued here, and they enter the batch in the order of
                // these calls, anchor first.
                sendAnchor(sensors, pars.Anchor);
                sendCenterOnLane(sensors, pars.CenterOnLine);
                sendMaxHoldTime(sensors, pars.MaxHoldTime);
                // dummy batch to send the last request and wait for 0.5 sec
                StartAndWaitForDummyBatch(500);
            }
            catch (Exception e) { return e.Message; }
            finally { BatchHelper.ClearAllReceivedParameter(); }
            // Reached only when nothing threw; by now the finally block has already cleared the
            // received-parameter store.
            return string.Empty;
        }

        /// <summary>
        /// Reads the three tracking settings of one sensor into par. The fill calls queue read
        /// requests, the batch runs once, and the get calls then decode the replies that this batch
        /// stored. Fields of par whose branch skips the read, or reports an error, keep the values
        /// they came in with.
        /// </summary>
        internal string loadTrackingPar(SensorSettings sensor, ref AuxTrackingPar par)
        {
            try
            {
                int sKey = sensor.Key;
                StringBuilder rets = new StringBuilder();
                // =========================================================================
                #region fill par batch
                rets.Append(fillAnchor(sKey));
                rets.Append(fillCenterOnLane(sKey));
                rets.Append(fillMaxHoldTime(sKey));
                // If any fill step could not identify its sensor, the collected messages are
                // returned and the batch is never started.
                if (rets.Length > 0) return rets.ToString();
                // Runs the batch holding all the queued reads and waits for it; the replies it
                // stores are what the get calls below look up.
                BatchHelper.StartAndWaitForBatch();
                #endregion fill par batch
                // =========================================================================
                rets.Append(getAnchor(sKey, ref par.Anchor));
                rets.Append(getCenterOnLane(sKey, ref par.CenterOnLine));
                rets.Append(getMaxHoldTime(sKey, ref par.MaxHoldTime));
                // Each get writes its own ref field, so on an error par may already hold the
                // values from the gets that succeeded.
                if (rets.Length > 0) return rets.ToString();
            }
            catch (Exception e) { return e.Message; }
            finally { BatchHelper.ClearAllReceivedParameter(); }
            return string.Empty;
        }

        /// <summary>
        /// Queues the anchor write for each sensor in turn and concatenates their messages; an
        /// empty array queues nothing and yields an empty string.
        /// </summary>
        internal string sendAnchor(SensorSettings[] sensors, ObjectAnchorLengthwiseModes Anchor)
        {
            StringBuilder rets = new StringBuilder();
            foreach (SensorSettings sensor in sensors)
                rets.Append(sendAnchor(sensor.Key, Anchor));
            return rets.ToString();
        }

        /// <summary>
        /// Queues one anchor write for the sensor with key sKey. Nothing is sent here; the request
        /// waits in the batch until a batch is started, as setTrackingPar does.
        /// </summary>
        internal string sendAnchor(int sKey, ObjectAnchorLengthwiseModes Anchor)
        {
            Tuple<IDeviceSWInfo, SensorCompleteData, SensorCompleteData> sendData = TMEMControl.getHWSensorSendData(sKey);
            // The interface ID comes from the sensor's software info; when the send data is null
            // or the ID is not defined, -1 is switched on instead.
            switch ((SMSInterfaceUtils.InterfaceID)(sendData?.Item1.UserIfcID.IsDefined == true ? sendData.Item1.UserIfcID.Value : -1))
            {
                // RDIX_SI is handled here only when IsVersion reports true for 600; otherwise this
                // case does not match and the default branch classifies the sensor by unit type. A
                // device that also passes the 1000 check gets no write at all, and the call still
                // returns success.
                case SMSInterfaceUtils.InterfaceID.RDIX_SI when VersionUtil.IsVersion(sendData.Item1, 600):
                    if (VersionUtil.IsVersion(sendData.Item1, 1000)) break; // NOP
                    BatchHelper.AddUATToBatch(sendData.Item1.BusNr, sendData.Item1.DeviceID, 2004, 126, Convert.ToInt32(Anchor), SMSCommand.MessageType.SetUATToNVM, sendData.Item1, 600, SMSInterfaceUtils.InterfaceID.RDIX_SI);
                    break;
                case SMSInterfaceUtils.InterfaceID.CCU3_Aurix:
                    // CCU3_Aurix devices that pass the 500 check are likewise skipped without an
                    // error; the others get the 2004/126 write with version 200.
                    if (VersionUtil.IsVersion(sendData.Item1, 500)) break; // NOP
                    BatchHelper.AddUATToBatch(sendData.Item1.BusNr, sendData.Item1.DeviceID, 2004, 126, Convert.ToInt32(Anchor), SMSCommand.MessageType.SetUATToNVM, sendData.Item1, 200, SMSInterfaceUtils.InterfaceID.CCU3_Aurix);
                    break;
                case SMSInterfaceUtils.InterfaceID.N95:
                    // N95 has no version gate and writes address 214/14, which the unit-type
                    // fallback below reuses.
                    BatchHelper.AddUATToBatch(sendData.Item1.BusNr, sendData.Item1.DeviceID, 214, 14, Convert.ToInt32(Anchor), SMSCommand.MessageType.SetUATToNVM, sendData.Item1, 600, SMSInterfaceUtils.InterfaceID.N95);
                    break;
                // RMCP2 queues nothing for the anchor and still reports success.
                case SMSInterfaceUtils.InterfaceID.RMCP2:
                    break; // NOP
                default:
                    // Any ID not handled above, including RDIX_SI when its version check fails, is
                    // classified by unit type. With null send data the unit type is null, which
                    // takes the error branch.
                    switch (sendData?.Item1.UnitType)
                    {
                        case UnitType.TISF_Sensor:
                            // A TISF sensor is addressed as N95 with version 0, using the same
                            // 214/14 address and enum-to-int value as the N95 case.
                            BatchHelper.AddUATToBatch(sendData.Item1.BusNr, sendData.Item1.DeviceID, 214, 14, Convert.ToInt32(Anchor), SMSCommand.MessageType.SetUATToNVM, sendData.Item1, 0, SMSInterfaceUtils.InterfaceID.N95);
                            break;
                        default:
                            // The message names the sensor by the default name prefix followed by
                            // its key, for example the prefix plus 3 for key 3. It ends in a
                            // newline so several messages stack line by line.
                            return string.Format(Properties.Resources.BGW_InvalidDeviceInfo, SensorSettings.DefaultNamePrefix + sKey) + Environment.NewLine;
                    }
                    break;
            }
            return string.Empty;
        }

        /// <summary>
        /// Queues a GetUATFromNVM read of the anchor with value 0, mirroring sendAnchor branch for
        /// branch. Its branches and version checks must stay in step with getAnchor, or getAnchor
        /// would look for a reply under an address or version that was never requested.
        /// </summary>
        internal string fillAnchor(int sKey)
        {
            Tuple<IDeviceSWInfo, SensorCompleteData, SensorCompleteData> sendData = TMEMControl.getHWSensorSendData(sKey);
            switch ((SMSInterfaceUtils.InterfaceID)(sendData?.Item1.UserIfcID.IsDefined == true ? sendData.Item1.UserIfcID.Value : -1))
            {
                // The read guard uses version 600, the same as getAnchor, so an RDIX_SI sensor
                // is read through the same branch in both places.
                case SMSInterfaceUtils.InterfaceID.RDIX_SI when VersionUtil.IsVersion(sendData.Item1, 600):
                    if (VersionUtil.IsVersion(sendData.Item1, 1000)) break; // NOP
                    BatchHelper.AddUATToBatch(sendData.Item1.BusNr, sendData.Item1.DeviceID, 2004, 126, 0, SMSCommand.MessageType.GetUATFromNVM, sendData.Item1, 600, SMSInterfaceUtils.InterfaceID.RDIX_SI);
                    break;
                case SMSInterfaceUtils.InterfaceID.CCU3_Aurix:
                    if (VersionUtil.IsVersion(sendData.Item1, 500)) break; // NOP
                    BatchHelper.AddUATToBatch(sendData.Item1.BusNr, sendData.Item1.DeviceID, 2004, 126, 0, SMSCommand.MessageType.GetUATFromNVM, sendData.Item1, 200, SMSInterfaceUtils.InterfaceID.CCU3_Aurix);
                    break;
                case SMSInterfaceUtils.InterfaceID.N95:
                    BatchHelper.AddUATToBatch(sendData.Item1.BusNr, sendData.Item1.DeviceID, 214, 14, 0, SMSCommand.MessageType.GetUATFromNVM, sendData.Item1, 600, SMSInterfaceUtils.InterfaceID.N95);
                    break;
                case SMSInterfaceUtils.InterfaceID.RMCP2:
                    break; // NOP
                default:
                    switch (sendData?.Item1.UnitType)
                    {
                        case UnitType.TISF_Sensor:
                            BatchHelper.AddUATToBatch(sendData.Item1.BusNr, sendData.Item1.DeviceID, 214, 14, 0, SMSCommand.MessageType.GetUATFromNVM, sendData.Item1, 0, SMSInterfaceUtils.InterfaceID.N95);
                            break;
                        default:
                            return string.Format(Properties.Resources.BGW_InvalidDeviceInfo, SensorSettings.DefaultNamePrefix + sKey) + Environment.NewLine;
                    }
                    break;
            }
            return string.Empty;
        }

        /// <summary>
        /// Decodes the anchor reply received for sKey after the batch has run. Branches that
        /// fillAnchor skipped return success and leave Anchor untouched, so the skip conditions
        /// here must match fillAnchor's.
        /// </summary>
        internal string getAnchor(int sKey, ref ObjectAnchorLengthwiseModes Anchor)
        {
            Tuple<IDeviceSWInfo, SensorCompleteData, SensorCompleteData> sendData = TMEMControl.getHWSensorSendData(sKey);
            // Stays null unless a lookup succeeds; a failed lookup is set back to null so the
            // check below reports it.
            object value = null;
            switch ((SMSInterfaceUtils.InterfaceID)(sendData?.Item1.UserIfcID.IsDefined == true ? sendData.Item1.UserIfcID.Value : -1))
            {
                case SMSInterfaceUtils.InterfaceID.RDIX_SI when VersionUtil.IsVersion(sendData.Item1, 600):
                    if (VersionUtil.IsVersion(sendData.Item1, 1000)) return string.Empty;
                    if (!BatchHelper.GetReceivedUATParameterValue(sendData.Item1.BusNr, sendData.Item1.DeviceID, 2004, 126, ref value, 0, 0, sendData.Item1, 600, SMSInterfaceUtils.InterfaceID.RDIX_SI)) value = null;
                    break;
                case SMSInterfaceUtils.InterfaceID.CCU3_Aurix:
                    if (VersionUtil.IsVersion(sendData.Item1, 500)) return string.Empty;
                    if (!BatchHelper.GetReceivedUATParameterValue(sendData.Item1.BusNr, sendData.Item1.DeviceID, 2004, 126, ref value, 0, 0, sendData.Item1, 200, SMSInterfaceUtils.InterfaceID.CCU3_Aurix)) value = null;
                    break;
                case SMSInterfaceUtils.InterfaceID.N95:
                    if (!BatchHelper.GetReceivedUATParameterValue(sendData.Item1.BusNr, sendData.Item1.DeviceID, 214, 14, ref value, 0, 0, sendData.Item1, 600, SMSInterfaceUtils.InterfaceID.N95)) value = null;
                    break;
                case SMSInterfaceUtils.InterfaceID.RMCP2:
                    // No anchor read was queued for RMCP2, so it reports success and leaves Anchor
                    // as it was.
                    return string.Empty;
                default:
                    switch (sendData?.Item1.UnitType)
                    {
                        case UnitType.TISF_Sensor:
                            if (!BatchHelper.GetReceivedUATParameterValue(sendData.Item1.BusNr, sendData.Item1.DeviceID, 214, 14, ref value, 0, 0, sendData.Item1, 0, SMSInterfaceUtils.InterfaceID.N95)) value = null;
                            break;
                        default:
                            return string.Format(Properties.Resources.BGW_InvalidDeviceInfo, SensorSettings.DefaultNamePrefix + sKey) + Environment.NewLine;
                    }
                    break;
            }
            // A missing reply yields errInvalidReceivedParameter naming OutputPosition, followed
            // directly by the sensor name and a newline; Anchor keeps its old value.
            if (value == null)
                return string.Format(Properties.Resources.errInvalidReceivedParameter, "OutputPosition") + SensorSettings.DefaultNamePrefix + sKey + Environment.NewLine;
            // The reply is converted to int and cast to the enum, so a reply of 2 sets Anchor to
            // the member whose value is 2. No range check is made, so a number with no named
            // member still becomes an enum value.
            Anchor = (ObjectAnchorLengthwiseModes)Convert.ToInt32(value);
            return string.Empty;
        }

        /// <summary>
        /// Queues the center-on-lane switch for each sensor and concatenates the per-sensor
        /// messages.
        /// </summary>
        internal string sendCenterOnLane(SensorSettings[] sensors, bool On)
        {
            StringBuilder rets = new StringBuilder();
            foreach (SensorSettings sensor in sensors)
                rets.Append(sendCenterOnLane(sensor.Key, On));
            return rets.ToString();
        }

        /// <summary>
        /// Writes the switch as 1 for on and 0 for off. Unlike the anchor, every interface case
        /// queues a write, with no version gate beyond the RDIX_SI case guard.
        /// </summary>
        internal string sendCenterOnLane(int sKey, bool On)
        {
            Tuple<IDeviceSWInfo, SensorCompleteData, SensorCompleteData> sendData = TMEMControl.getHWSensorSendData(sKey);
            switch ((SMSInterfaceUtils.InterfaceID)(sendData?.Item1.UserIfcID.IsDefined == true ? sendData.Item1.UserIfcID.Value : -1))
            {
                case SMSInterfaceUtils.InterfaceID.RDIX_SI when VersionUtil.IsVersion(sendData.Item1, 600):
                    BatchHelper.AddUATToBatch(sendData.Item1.BusNr, sendData.Item1.DeviceID, 2004, 127, On ? 1 : 0, SMSCommand.MessageType.SetUATToNVM, sendData.Item1, 600, SMSInterfaceUtils.InterfaceID.RDIX_SI);
                    break;
                case SMSInterfaceUtils.InterfaceID.CCU3_Aurix:
                    BatchHelper.AddUATToBatch(sendData.Item1.BusNr, sendData.Item1.DeviceID, 2004, 127, On ? 1 : 0, SMSCommand.MessageType.SetUATToNVM, sendData.Item1, 200, SMSInterfaceUtils.InterfaceID.CCU3_Aurix);
                    break;
                case SMSInterfaceUtils.InterfaceID.N95:
                    BatchHelper.AddUATToBatch(sendData.Item1.BusNr, sendData.Item1.DeviceID, 214, 54, On ? 1 : 0, SMSCommand.MessageType.SetUATToNVM, sendData.Item1, 600, SMSInterfaceUtils.InterfaceID.N95);
                    break;
                case SMSInterfaceUtils.InterfaceID.RMCP2:
                    // RMCP2 uses its own address 2037/0 with version 100, and the fill and get
                    // methods use the same pair.
                    BatchHelper.AddUATToBatch(sendData.Item1.BusNr, sendData.Item1.DeviceID, 2037, 0, On ? 1 : 0, SMSCommand.MessageType.SetUATToNVM, sendData.Item1, 100, SMSInterfaceUtils.InterfaceID.RMCP2);
                    break;
                default:
                    switch (sendData?.Item1.UnitType)
                    {
                        case UnitType.TISF_Sensor:
                            BatchHelper.AddUATToBatch(sendData.Item1.BusNr, sendData.Item1.DeviceID, 214, 54, On ? 1 : 0, SMSCommand.MessageType.SetUATToNVM, sendData.Item1, 0, SMSInterfaceUtils.InterfaceID.N95);
                            break;
                        default:
                            return string.Format(Properties.Resources.BGW_InvalidDeviceInfo, SensorSettings.DefaultNamePrefix + sKey) + Environment.NewLine;
                    }
                    break;
            }
            return string.Empty;
        }

        /// <summary>
        /// Queues the read of the center-on-lane switch. Each branch uses the same address and
        /// version as sendCenterOnLane, so getCenterOnLane can find the reply.
        /// </summary>
        internal string fillCenterOnLane(int sKey)
        {
            Tuple<IDeviceSWInfo, SensorCompleteData, SensorCompleteData> sendData = TMEMControl.getHWSensorSendData(sKey);
            switch ((SMSInterfaceUtils.InterfaceID)(sendData?.Item1.UserIfcID.IsDefined == true ? sendData.Item1.UserIfcID.Value : -1))
            {
                // As with the anchor, the read threshold is 600, the same as getCenterOnLane
                // expects for RDIX_SI.
                case SMSInterfaceUtils.InterfaceID.RDIX_SI when VersionUtil.IsVersion(sendData.Item1, 600):
                    BatchHelper.AddUATToBatch(sendData.Item1.BusNr, sendData.Item1.DeviceID, 2004, 127, 0, SMSCommand.MessageType.GetUATFromNVM, sendData.Item1, 600, SMSInterfaceUtils.InterfaceID.RDIX_SI);
                    break;
                case SMSInterfaceUtils.InterfaceID.CCU3_Aurix:
                    BatchHelper.AddUATToBatch(sendData.Item1.BusNr, sendData.Item1.DeviceID, 2004, 127, 0, SMSCommand.MessageType.GetUATFromNVM, sendData.Item1, 200, SMSInterfaceUtils.InterfaceID.CCU3_Aurix);
                    break;
                case SMSInterfaceUtils.InterfaceID.N95:
                    BatchHelper.AddUATToBatch(sendData.Item1.BusNr, sendData.Item1.DeviceID, 214, 54, 0, SMSCommand.MessageType.GetUATFromNVM, sendData.Item1, 600, SMSInterfaceUtils.InterfaceID.N95);
                    break;
                case SMSInterfaceUtils.InterfaceID.RMCP2:
                    BatchHelper.AddUATToBatch(sendData.Item1.BusNr, sendData.Item1.DeviceID, 2037, 0, 0, SMSCommand.MessageType.GetUATFromNVM, sendData.Item1, 100, SMSInterfaceUtils.InterfaceID.RMCP2);
                    break;
                default:
                    switch (sendData?.Item1.UnitType)
                    {
                        case UnitType.TISF_Sensor:
                            BatchHelper.AddUATToBatch(sendData.Item1.BusNr, sendData.Item1.DeviceID, 214, 54, 0, SMSCommand.MessageType.GetUATFromNVM, sendData.Item1, 0, SMSInterfaceUtils.InterfaceID.N95);
                            break;
                        default:
                            return string.Format(Properties.Resources.BGW_InvalidDeviceInfo, SensorSettings.DefaultNamePrefix + sKey) + Environment.NewLine;
                    }
                    break;
            }
            return string.Empty;
        }

        /// <summary>
        /// Decodes the center-on-lane reply for sKey from the values stored by the last batch,
        /// using the same branches as fillCenterOnLane.
        /// </summary>
        internal string getCenterOnLane(int sKey, ref bool On)
        {
            Tuple<IDeviceSWInfo, SensorCompleteData, SensorCompleteData> sendData = TMEMControl.getHWSensorSendData(sKey);
            object value = null;
            switch ((SMSInterfaceUtils.InterfaceID)(sendData?.Item1.UserIfcID.IsDefined == true ? sendData.Item1.UserIfcID.Value : -1))
            {
                case SMSInterfaceUtils.InterfaceID.RDIX_SI when VersionUtil.IsVersion(sendData.Item1, 600):
                    if (!BatchHelper.GetReceivedUATParameterValue(sendData.Item1.BusNr, sendData.Item1.DeviceID, 2004, 127, ref value, 0, 0, sendData.Item1, 600, SMSInterfaceUtils.InterfaceID.RDIX_SI)) value = null;
                    break;
                case SMSInterfaceUtils.InterfaceID.CCU3_Aurix:
                    if (!BatchHelper.GetReceivedUATParameterValue(sendData.Item1.BusNr, sendData.Item1.DeviceID, 2004, 127, ref value, 0, 0, sendData.Item1, 200, SMSInterfaceUtils.InterfaceID.CCU3_Aurix)) value = null;
                    break;
                case SMSInterfaceUtils.InterfaceID.N95:
                    if (!BatchHelper.GetReceivedUATParameterValue(sendData.Item1.BusNr, sendData.Item1.DeviceID, 214, 54, ref value, 0, 0, sendData.Item1, 600, SMSInterfaceUtils.InterfaceID.N95)) value = null;
                    break;
                case SMSInterfaceUtils.InterfaceID.RMCP2:
                    if (!BatchHelper.GetReceivedUATParameterValue(sendData.Item1.BusNr, sendData.Item1.DeviceID, 2037, 0, ref value, 0, 0, sendData.Item1, 100, SMSInterfaceUtils.InterfaceID.RMCP2)) value = null;
                    break;
                default:
                    switch (sendData?.Item1.UnitType)
                    {
                        case UnitType.TISF_Sensor:
                            if (!BatchHelper.GetReceivedUATParameterValue(sendData.Item1.BusNr, sendData.Item1.DeviceID, 214, 54, ref value, 0, 0, sendData.Item1, 0, SMSInterfaceUtils.InterfaceID.N95)) value = null;
                            break;
                        default:
                            return string.Format(Properties.Resources.BGW_InvalidDeviceInfo, SensorSettings.DefaultNamePrefix + sKey) + Environment.NewLine;
                    }
                    break;
            }
            // On a missing reply On is left unchanged, and a message naming OutputPositionOnSpline
            // is returned.
            if (value == null)
                return string.Format(Properties.Resources.errInvalidReceivedParameter, "OutputPositionOnSpline") + SensorSettings.DefaultNamePrefix + sKey + Environment.NewLine;
            // Any nonzero reply means on: 1 or 5 set On to true, and only 0 sets it to false.
            On = Convert.ToInt32(value) != 0;
            return string.Empty;
        }

        /// <summary>
        /// Queues the max hold time for every sensor; the float is passed on with no unit
        /// conversion or range check in this code.
        /// </summary>
        internal string sendMaxHoldTime(SensorSettings[] sensors, float time)
        {
            StringBuilder rets = new StringBuilder();
            foreach (SensorSettings sensor in sensors)
                rets.Append(sendMaxHoldTime(sensor.Key, time));
            return rets.ToString();
        }

        /// <summary>
        /// Writes the hold time for one sensor, passing the float itself where the other two
        /// settings pass ints.
        /// </summary>
        internal string sendMaxHoldTime(int sKey, float time)
        {
            Tuple<IDeviceSWInfo, SensorCompleteData, SensorCompleteData> sendData = TMEMControl.getHWSensorSendData(sKey);
            switch ((SMSInterfaceUtils.InterfaceID)(sendData?.Item1.UserIfcID.IsDefined == true ? sendData.Item1.UserIfcID.Value : -1))
            {
                case SMSInterfaceUtils.InterfaceID.RDIX_SI when VersionUtil.IsVersion(sendData.Item1, 600):
                    BatchHelper.AddUATToBatch(sendData.Item1.BusNr, sendData.Item1.DeviceID, 2004, 40, time, SMSCommand.MessageType.SetUATToNVM, sendData.Item1,600, SMSInterfaceUtils.InterfaceID.RDIX_SI);
                    break;
                case SMSInterfaceUtils.InterfaceID.CCU3_Aurix:
                    BatchHelper.AddUATToBatch(sendData.Item1.BusNr, sendData.Item1.DeviceID, 2004, 40, time, SMSCommand.MessageType.SetUATToNVM, sendData.Item1, 200, SMSInterfaceUtils.InterfaceID.CCU3_Aurix);
                    break;
                case SMSInterfaceUtils.InterfaceID.N95:
                    // For N95 the address depends on the sensor's application: SRR4_TriSens uses
                    // 249/0, and any other application uses 99/15.
                    if (getSensorApplication(sKey) == SensorFrequencyUtil.TMApplication.SRR4_TriSens)
                        BatchHelper.AddUATToBatch(sendData.Item1.BusNr, sendData.Item1.DeviceID, 249, 0, time, SMSCommand.MessageType.SetUATToNVM, sendData.Item1, 600, SMSInterfaceUtils.InterfaceID.N95);
                    else
                        BatchHelper.AddUATToBatch(sendData.Item1.BusNr, sendData.Item1.DeviceID, 99, 15, time, SMSCommand.MessageType.SetUATToNVM, sendData.Item1, 600, SMSInterfaceUtils.InterfaceID.N95);
                    break;
                case SMSInterfaceUtils.InterfaceID.RMCP2:
                    // RMCP2 uses address 2054/15 with version 100.
                    BatchHelper.AddUATToBatch(sendData.Item1.BusNr, sendData.Item1.DeviceID, 2054, 15, time, SMSCommand.MessageType.SetUATToNVM, sendData.Item1, 100, SMSInterfaceUtils.InterfaceID.RMCP2);
                    break;
                default:
                    switch (sendData?.Item1.UnitType)
                    {
                        case UnitType.TISF_Sensor:
                            // The TISF fallback uses the N95 address 99/15 without asking for the
                            // application.
                            BatchHelper.AddUATToBatch(sendData.Item1.BusNr, sendData.Item1.DeviceID, 99, 15, time, SMSCommand.MessageType.SetUATToNVM, sendData.Item1, 0, SMSInterfaceUtils.InterfaceID.N95);
                            break;
                        default:
                            return string.Format(Properties.Resources.BGW_InvalidDeviceInfo, SensorSettings.DefaultNamePrefix + sKey) + Environment.NewLine;
                    }
                    break;
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads the application ID from the TM status of the sensor's device proxy and casts it to
        /// TMApplication.
        /// </summary>
        private SensorFrequencyUtil.TMApplication getSensorApplication(int key)
        {
            DeviceProxy proxy = Master.GetDeviceProxy(key);
            // Without a proxy the method returns the enum value cast from -1 instead of throwing,
            // so sendMaxHoldTime can still choose an address.
            if (ReferenceEquals(proxy, null)) return (SensorFrequencyUtil.TMApplication)(-1);
            return (SensorFrequencyUtil.TMApplication)DeviceProxyUtil.TMStatus(proxy).ApplicationID;
        }
#endregion Sensor Tracking Settings
    }
}
