/*
 * Turns the outcome of an auto-detect run into user-facing error text. CheckForErrors passes the
 * detected sensors and TMIBs, keyed by uint, through a fixed sequence of checks, wraps every call
 * in RunCheck, and stores each returned message in its own slot of an AutoDetectValidatorResult.
 * Most checks read the ErrorStates flags and the IsActive and IsMoxa markers on the detected
 * devices. Several also look up the configured TISF settings through Master, match them to the
 * detected values, and format the findings with localized Resources strings. The checks return an
 * empty string when there is nothing to report, except CheckForAllDevicesAreDead, which returns a
 * bool.
 */
using SmartFrame.Basic;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SmartFrame.Modules.DataPro.Commander;

using SmartFrame.Modules.View.TMConfigurator;
using static SmartFrame.Modules.View.TMEMConfigurator.TestProtocolWrapperValidator;
namespace SmartFrame.Modules.View.TMEMConfigurator.AutoDetect
{
    public partial class AutoDetectValidator
    {
        /// <summary>
        /// Owning view. It supplies the settings, device and status proxies, region restrictions
        /// and the communication helper that the checks read.
        /// </summary>
        private View_TMEMConfigurator Master { get; set; }

        /// <summary>
        /// Configured TISF settings, read fresh from Master on every access. This is null when
        /// Master or its settings are null, so checks that dereference tisf depend on both being
        /// set.
        /// </summary>
        private TISFSettings tisf
        {
            get => Master?.settings?.TISF;
        }

        /// <summary>
        /// A single converter instance is reused for both the expected and the detected antenna
        /// text. Its beam must be set immediately before each ToString call.
        /// </summary>
        private SensorHMIType BeamTypeToStringConverter= new SensorHMIType();

        public AutoDetectValidator(View_TMEMConfigurator master)
        {
            Master = master;
        }

        /// <summary>
        /// Builds the complete result from one detection snapshot. Callers read the individual
        /// message properties and need not handle exceptions from the checks.
        /// </summary>
        public AutoDetectValidatorResult CheckForErrors(IDictionary<uint, DetectedSensor> detectedSensors, IDictionary<uint, DetectedTMIB> detectedTMIBs)
        {
            var result = new AutoDetectValidatorResult();

            // Each check runs on its own: an exception leaves only that check's entry at its
            // default, and the checks after it still run.
            try
            {
                result.WrongFirmwareMessage = RunCheck(() => CheckForWrongFirmware(detectedSensors, detectedTMIBs));

                result.WrongIDMessage = RunCheck(() => CheckForWrongID(detectedSensors, detectedTMIBs));

                result.WrongBusMessage = RunCheck(() => CheckForWrongBus(detectedSensors, detectedTMIBs));

                result.DuplicateBusMessage = RunCheck(() => CheckForDuplicateBus(detectedSensors));

                result.WrongAntennaMessage = RunCheck(() => CheckForWrongAntenna(detectedSensors));

                result.WrongUnitTypeMessage = RunCheck(() => CheckForWrongUnitTypes(detectedSensors, detectedTMIBs));

                result.WrongDBMMessage = RunCheck(() => CheckForWrongDBM(detectedSensors));

                result.WrongFBMessage = RunCheck(() => CheckForWrongFB(detectedSensors));
               
                result.MissingSerialMessage = RunCheck(() => CheckForMissingSerialNumber());

                result.TooManyDevicesMessage = RunCheck(() => CheckForTooManyDevices(detectedSensors.Count, detectedTMIBs.Count));

                result.DeadDevicesMessage = RunCheck(() => CheckForDeadDevices(detectedSensors, detectedTMIBs));

                result.AllDevicesAreDead = RunCheck(() => CheckForAllDevicesAreDead(detectedSensors, detectedTMIBs));

                result.NoRepliesReceivedMessage = RunCheck(() => CheckForNoRepliesReceived(detectedSensors, detectedTMIBs));

                // This check reads result after the earlier checks have filled it in. Moving it
                // above them would change which header text it picks.
                result.WrongSensorIP = RunCheck(() => CheckForWrongSensorIP(result.HasErrorsFixableByRunningNetworkSetup));

                result.HasInactiveTrackingMessage = RunCheck(() => CheckForInactiveTracking(detectedSensors));

                // withBusAndID is false here, so the incomplete-detection lines are produced
                // without bus and ID details.
                result.HasIncompleteDetectionMessage = RunCheck(() => CheckForIncompleteDetection(detectedSensors, detectedTMIBs, withBusAndID: false));

                result.HasUnsupportedFeaturesMessage = RunCheck(() => CheckForUnsupportedFeatures(detectedSensors, detectedTMIBs));
            }
            catch
            { }

            return result;
        }

        /// <summary>
        /// Lists sensors flagged WrongID or WrongCoProcessorID together with TMIBs flagged WrongID,
        /// in a single comma-separated sentence. For example, sensors S1 and S2 plus TMIB T1 give
        /// "S1, S2, T1" inside str_NetworkSetupNeccessaryFor.
        /// </summary>
        private string CheckForWrongID(IDictionary<uint, DetectedSensor> detectedSensors, IDictionary<uint, DetectedTMIB> detectedTMIBs)
        {
            // Both dictionaries must be non-null. If either is null, nothing is reported, even
            // when the other one holds devices.
            if (detectedSensors == null || detectedTMIBs == null || detectedSensors.Count() + detectedTMIBs.Count() == 0)
                return string.Empty;

            var badDevices = detectedSensors.Values.Where(a => a.ErrorStates.HasFlag(DeviceErrorStates.WrongID) || a.ErrorStates.HasFlag(DeviceErrorStates.WrongCoProcessorID)).Select(b => b.Name);
            // TMIBs are only checked for WrongID. The co-processor flag is taken into account only
            // for sensors.
            badDevices = badDevices.Concat(detectedTMIBs.Values.Where(a => a.ErrorStates.HasFlag(DeviceErrorStates.WrongID)).Select(b => b.Name));

            if (badDevices.Count() == 0)
                return string.Empty;

            return string.Format(Resources.str_NetworkSetupNeccessaryFor, string.Join(", ", badDevices));
        }

        /// <summary>
        /// Collects devices reported on a bus other than the expected one. The result is three
        /// lines: a header, the comma-separated device names, and a hint to check the connections.
        /// </summary>
        private string CheckForWrongBus(IDictionary<uint, DetectedSensor> detectedSensors, IDictionary<uint, DetectedTMIB> detectedTMIBs)
        {
            if (detectedSensors == null || detectedTMIBs == null || detectedSensors.Count() + detectedTMIBs.Count() == 0)
                return string.Empty;

            var badDevices = new List<string>();

            foreach (var device in detectedSensors.Values)
            {
                // Inactive sensors are skipped. Sensors on a duplicate bus are reported by
                // CheckForDuplicateBus instead of here.
                if (!device.IsActive)
                    continue;

                if (device.ErrorStates.HasFlag(DeviceErrorStates.WrongBus) && !device.IsDuplicateBus)
                {
                    // A WrongBus sensor is not reported when its assigned TMIB is present and was
                    // detected as UnitType.NGT. It is reported when no assigned TMIB is found.
                    var asignedTMIB = detectedTMIBs.Values.FirstOrDefault(a => a.GUID.Equals(device.AssignedTMIB));
                    if (asignedTMIB == null || asignedTMIB.DetectedUnitType != UnitType.NGT)
                        badDevices.Add(device.Name);
                }
            }

            // TMIBs that also carry WrongID are left out, because CheckForWrongID already names
            // them. TMIBs are not filtered by IsActive here.
            badDevices.AddRange(detectedTMIBs.Values.Where(a => a.ErrorStates.HasFlag(DeviceErrorStates.WrongBus) && !a.ErrorStates.HasFlag(DeviceErrorStates.WrongID)).Select(b => b.Name));

            if (badDevices.Count() == 0)
                return string.Empty;

            var error = new StringBuilder();
            error.AppendLine(Resources.str_WrongBusDetected);
            error.AppendLine(string.Join(", ", badDevices));
            error.AppendLine(Resources.str_CheckConnections);

            return error.ToString();
        }

        /// <summary>
        /// Reports every sensor marked IsDuplicateBus, with all names joined on one line after a "-
        /// " prefix.
        /// </summary>
        private string CheckForDuplicateBus(IDictionary<uint, DetectedSensor> detectedSensors)
        {
            if (detectedSensors == null || detectedSensors.Values.Count(a => a.IsDuplicateBus) == 0)
                return string.Empty;

            var error = new StringBuilder();
            error.AppendLine(Resources.str_DuplicateBusDetected);

            // The extra hint about suspending the undesired connection is added only in
            // SuperEasyMode. This line reads the settings through Master directly rather than
            // through tisf.
            if (Master.settings.TISF.Configuration.workingMode == TISF.TISFConfiguration.WorkingMode.SuperEasyMode)
            {
                error.AppendLine(Resources.str_SuspendUndesiredConnection);
            }

            var duplicateIDs = detectedSensors.Values.Where(a => a.IsDuplicateBus);
            error.AppendLine("- " + string.Join(", ", duplicateIDs.Select(a => a.Name)));

            return error.ToString();
        }

        /// <summary>
        /// Builds one line per sensor whose configured antenna differs from the detected one. Each
        /// line holds the serial number, the HMI name, the expected beam text and the detected beam
        /// text.
        /// </summary>
        private string CheckForWrongAntenna(IDictionary<uint, DetectedSensor> detectedSensors)
        {
            if (detectedSensors == null || detectedSensors.Count() == 0)
                return string.Empty;

            var devicesWithWrongAntenna = detectedSensors.Values.Where(a => a.ErrorStates.HasFlag(DeviceErrorStates.WrongAntenna));
            if (devicesWithWrongAntenna.Count() == 0)
                return string.Empty;

            var message = new StringBuilder();

            foreach (var sns in devicesWithWrongAntenna)
            {
                TISF.SensorSettings sensor = null;
                // The settings are looked up by the detected Key first, then by AssignedSensorKey.
                // A flagged sensor found under neither key produces no line.
                if (tisf.Sensors.TryGetValueNotNull(sns.Key, out sensor)
                    || tisf.Sensors.TryGetValueNotNull(sns.AssignedSensorKey, out sensor))
                {
                    // The two types are compared through ReferenceBeamType. A flagged sensor whose
                    // configured and detected beams map to the same reference type is dropped from
                    // the message.
                    if (!SensorBeamUtil.ReferenceBeamType(sensor.SensorType).Equals(SensorBeamUtil.ReferenceBeamType(sns.DetectedAntenna)))
                    {
                        // The converter is set and read twice in a row. Swapping these steps would
                        // print the detected text in place of the expected one.
                        BeamTypeToStringConverter.beam = sensor.SensorType;
                        var expectedAntenna = BeamTypeToStringConverter.ToString();
                        BeamTypeToStringConverter.beam = sns.DetectedAntenna;
                        var detectedAntenna = BeamTypeToStringConverter.ToString();

                        message.AppendLine(string.Format(Resources.str_CheckAntenna_error, sensor.SerialNumber, sensor.HMIName, expectedAntenna, detectedAntenna));
                    }
                }
            }

            var sensorsDetails = message.TrimEnd().ToString();
            // If every flagged sensor was skipped, the result is empty instead of a bare header.
            // The general error text is joined to the details with no separator.
            return string.IsNullOrWhiteSpace(sensorsDetails) ? string.Empty : $"{Resources.str_CheckAntenna_generalError}{sensorsDetails}";
        }

        /// <summary>
        /// Lists sensors and TMIBs flagged WrongUnitType that have matching settings. Each line
        /// shows the serial in hex, the name, the configured unit type and the detected unit type.
        /// </summary>
        private string CheckForWrongUnitTypes(IDictionary<uint, DetectedSensor> detectedSensors, IDictionary<uint, DetectedTMIB> detectedTMIBs)
        {
            var message = new StringBuilder();
            if (detectedSensors != null && detectedSensors.Any())
            {
                var sensorsWithWrongUnitType = detectedSensors.Values.Where(a => a.ErrorStates.HasFlag(DeviceErrorStates.WrongUnitType));
                if (sensorsWithWrongUnitType.Any())
                {
                    foreach (var sns in sensorsWithWrongUnitType)
                    {
                        TISF.SensorSettings sensor = null;
                        if (tisf.Sensors.TryGetValueNotNull( sns.Key, out sensor))
                        {
                            // The serial is formatted with "X", so a serial of 255 appears as
                            // "FF".
                            message.AppendLine(string.Format(Resources.str_IWTestProtocol_ExpectedDetected, sns.DeviceSerial.ToString("X"), sns.Name
                                                            , sensor.UnitType.GetLocalizedString()
                                                            , sns.DetectedUnitType.GetLocalizedString()));
                        }
                    }
                }
            }

            if (detectedTMIBs != null && detectedTMIBs.Any())
            {
                var tmiWithWrongUnitType = detectedTMIBs.Values.Where(a => a.ErrorStates.HasFlag(DeviceErrorStates.WrongUnitType));
                if (tmiWithWrongUnitType.Any())
                {
                    foreach (var tmib in tmiWithWrongUnitType)
                    {
                        TMIBSettings tm = null;
                        if (tisf.TMIBs.TryGetValueNotNull(tmib.Key, out tm))
                        {
                            message.AppendLine(string.Format(Resources.str_IWTestProtocol_ExpectedDetected, tmib.DeviceSerial.ToString("X"), tmib.Name
                                                           , tm.UnitType.GetLocalizedString()
                                                           , tmib.DetectedUnitType.GetLocalizedString()));
                        }
                    }
                }
            }

            // If flagged devices exist but none of them has matching settings, the message stays
            // empty and no header is returned.
            if (message.Length == 0)
                return string.Empty;

            return Resources.str_IWTestProtocol_WrongUnitType + message.TrimEnd().ToString();
        }

        /// <summary>
        /// Reports wrong transmit power only for the sensors that AdjustWrongDBM keeps. The header
        /// is added only when at least one sensor remains, and the serial is printed in decimal.
        /// </summary>
        private string CheckForWrongDBM(IDictionary<uint, DetectedSensor> detectedSensors)
        {
            if (detectedSensors == null || detectedSensors.Count == 0)
                return string.Empty;

            var sensors = detectedSensors.Values.Where(a => a.ErrorStates.HasFlag(DeviceErrorStates.WrongDBM));

            sensors = AdjustWrongDBM(sensors);

            var message = new StringBuilder();
            if (sensors.Any())
                message.AppendLine(Resources.str_IWTestprotocol_WrongPower);

            foreach (var sensor in sensors)
            {
                message.AppendLine(string.Format(Resources.str_IWTestprotocol_WrongPower_expectedDetected, sensor.DeviceSerial, sensor.Name, DBMConverter.Instance.ConvertToString(sensor.DBM), DBMConverter.Instance.ConvertToString(sensor.DetectedDBM)));
            }
            return message.TrimEnd().ToString();
        }

        /// <summary>
        /// Narrows the WrongDBM-flagged sensors to the ones whose power is still not acceptable. A
        /// sensor is kept only if its settings are found by serial number, its DetectedDBM is at
        /// most 17, its region can be resolved, and AllowedFullPowerInSet returns false.
        /// </summary>
        private IEnumerable<DetectedSensor> AdjustWrongDBM(IEnumerable<DetectedSensor> detectedSensors)
        {
            if (!detectedSensors.Any())
                return detectedSensors;

            var result = new List<DetectedSensor>();

            foreach (var detectedSensor in detectedSensors)
            {
                var sensor = tisf.Sensors.Values.FirstOrDefault(a => a.SerialNumberAsUInt32 == detectedSensor.DeviceSerial);
                if (sensor != null)
                {
                    // Sensors detected above 17 are dropped. For example, a sensor detected at 20
                    // is not reported, while one detected at 17 goes on to the region test.
                    if (detectedSensor.DetectedDBM <= 17)
                    {
                        string currentRegion = string.Empty;
                        int configuration = -1;
                        var deviceProxy = Master.GetDeviceProxy(sensor.Key);
                        // The region and firmware configuration come from the device proxy's TM
                        // status when one exists, and otherwise from SensorStatusProxy. If neither
                        // source has data, the sensor is skipped.
                        var sensorSettings = deviceProxy == null ? null : DeviceProxyUtil.TMStatus(deviceProxy);
                        if (sensorSettings == null)
                        {
                            var sensorStatus = Master.SensorStatusProxy.getSensorStatus(sensor.Key);
                            if (sensorStatus == null)
                                continue;

                            currentRegion = SensorFrequencyUtil.getCountryCode(sensorStatus.SensorConfiguredForRegion).ToUpper();
                            configuration = sensorStatus.FWConfiguration;
                        }
                        else
                        {
                            currentRegion = SensorFrequencyUtil.getCountryCode((SensorFrequencyUtil.ConfigRegion)sensorSettings.RegionCode).ToUpper();
                            configuration = sensorSettings.FWConfiguration;
                        }
                            

                        // The sensor's current region is added to the configured restrictions, so
                        // AllowedFullPowerInSet judges the band against both the current region
                        // and the configured ones.
                        var regionRestrictions = Master?.settings?.RegionRestrictions ?? new List<string>();
                        if (!String.IsNullOrEmpty(currentRegion) && !regionRestrictions.Contains(currentRegion))
                        {
                            regionRestrictions.Add(currentRegion);
                        }
                        if (!tisf.AllowedFullPowerInSet(sensor.FrequencyBand, regionRestrictions, sensor.UnitItem, configuration))
                        {
                            result.Add(detectedSensor);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The header line is always written once a WrongFB flag is found. Sensors without matching
        /// settings add no detail line, so the result can be the header alone.
        /// </summary>
        private string CheckForWrongFB(IDictionary<uint, DetectedSensor> detectedSensors)
        {
            if (detectedSensors == null || detectedSensors.Count() == 0)
                return string.Empty;

            var devicesWithWrongFB = detectedSensors.Values.Where(a => a.ErrorStates.HasFlag(DeviceErrorStates.WrongFB));
            if (devicesWithWrongFB.Count() == 0)
                return string.Empty;

            var message = new StringBuilder();
            message.AppendLine(Resources.str_IWTestprotocol_WrongFB);

            foreach (var sns in devicesWithWrongFB)
            {
                TISF.SensorSettings sensor = null;
                if (tisf.Sensors.TryGetValueNotNull(sns.Key, out sensor))
                {
                    // The expected regions are the sensor's restrictions minus its current region
                    // and minus empty codes. For example, restrictions AA, BB and "" with current
                    // region AA print "BB".
                    var regionRestrictions = Master.RegionRestrictions(sensor);
                    var currentRegionCode = SensorFrequencyUtil.getCountryCode(sns.SoftwareInfo.SensorConfiguredForRegion);
                    regionRestrictions.Remove(currentRegionCode);
                    regionRestrictions.Remove("");
                    string expectedRegion = string.Join(", ", regionRestrictions);
                    string extraInformation = "";
                    // The invalid-configuration note is added only when the reported configuration
                    // is not -1.
                    if (-1 != sns.SoftwareInfo.configuration)
                    {
                        extraInformation = string.Format(Resources.str_IWTestprotocol_WrongFB_DetectedInvalidConfiguration, currentRegionCode);
                    }

                    message.AppendLine(string.Format(Resources.str_IWTestprotocol_WrongFB_DetectedInvalidFB, sns.DeviceSerial.ToString("X"), sns.Name, sensor.FrequencyBand, expectedRegion, extraInformation));
                }
            }

            return message.TrimEnd().ToString();
        }

        /// <summary>
        /// Lists sensors and TMIBs flagged WrongFirmware under the incompatible-firmware header.
        /// Unlike the other checks, this one has no null guard on the dictionaries.
        /// </summary>
        private string CheckForWrongFirmware(IDictionary<uint, DetectedSensor> detectedSensors, IDictionary<uint, DetectedTMIB> detectedTMIBs)
        {
            var badDevices = detectedSensors.Values.Where(a => a.ErrorStates.HasFlag(DeviceErrorStates.WrongFirmware)).Select(b => b.Name);
            badDevices = badDevices.Concat(detectedTMIBs.Values.Where(a => a.ErrorStates.HasFlag(DeviceErrorStates.WrongFirmware)).Select(b => b.Name));

            if (badDevices.Count() == 0)
                return string.Empty;

            var error = new StringBuilder();
            error.AppendLine(Resources.errNotCompatibleFW);
            error.AppendLine("- " + string.Join(", ", badDevices));
            return error.ToString();
        }

        private string CheckForSerialsOnWrongBus(IDictionary<uint, DetectedSensor> detectedSensors, IDictionary<uint, DetectedTMIB> detectedTMIBs)
        {
            var message = new StringBuilder();
            var errorFound = false;

            foreach (var sensorSettings in tisf.Sensors.Values)
            {
                if (detectedSensors.ContainsKey(sensorSettings.SerialNumberAsUInt32))
                {
                    if (tisf.Bus(sensorSettings) != detectedSensors[sensorSettings.SerialNumberAsUInt32].DetectedBus)
                    {
                        errorFound = true;
                        break;
                    }
                }
            }

            if (!errorFound)
            {
                foreach (var tmibSettings in tisf.TMIBs.Values)
                {
                    if (detectedTMIBs.ContainsKey(tmibSettings.SerialNumberAsUint))
                    {
                        if (tisf.Bus(tmibSettings) != detectedTMIBs[tmibSettings.SerialNumberAsUint].DetectedBus)
                        {
                            errorFound = true;
                            break;
                        }
                    }
                }
            }

            return message.ToString();
        }

        /// <summary>
        /// Names the active configured devices whose serial number is still 0. Moxa TMIBs are
        /// excluded, and the whole check is skipped in discovery mode. The names are the HMI names
        /// from the settings, not the detected names.
        /// </summary>
        private string CheckForMissingSerialNumber()
        {
            if (tisf.IsDiscoveryMode)
                return string.Empty;

            var message = new StringBuilder();

            var missingSerialSensor = tisf.Sensors.Values.Where(a => a.IsActive && a.SerialNumberAsUInt32 == 0u).Select(b => b.HMIName);
            var missingSerialTMIB = tisf.TMIBs.Values.Where(a => !a.IsMoxa && a.IsActive && a.SerialNumberAsUint == 0u).Select(b => b.HMIName);

            if(missingSerialSensor.Count() + missingSerialTMIB.Count() > 0)
            {
                // Uses Append, not AppendLine, so this message has no trailing line break.
                message.Append(String.Format(Resources.str_SerialNotSetFor, String.Join(", ", missingSerialSensor.Concat(missingSerialTMIB))));
            }

            return message.ToString();
        }

        /// <summary>
        /// Compares the detected counts with the configured maximums using a strict greater-than.
        /// With MaxSensorNumber at 8, eight sensors pass and nine add the warning.
        /// </summary>
        private string CheckForTooManyDevices(int detectedSensorCount, int detectedTMIBCount)
        {
            var message = new StringBuilder();
            if (detectedSensorCount > Master.settings.TISFConfiguration.MaxSensorNumber)
                message.AppendLine(Resources.str_TooManySensorsDetected);

            if (detectedTMIBCount > Master.settings.TISFConfiguration.MaxTMIBNumber)
                message.AppendLine(Resources.str_TooManyTMIBsDetected);

            return message.ToString();
        }

        /// <summary>
        /// Reports active devices flagged IsDead, excluding Moxa TMIBs. Sensor names and TMIB names
        /// are written as two separate groups below one header.
        /// </summary>
        private string CheckForDeadDevices(IDictionary<uint, DetectedSensor> detectedSensors, IDictionary<uint, DetectedTMIB> detectedTMIBs)
        {
            var message = new StringBuilder();
            var deadSensors = detectedSensors.Values.Where(a => a.IsActive && a.ErrorStates.HasFlag(DeviceErrorStates.IsDead));
            var deadTMIBs = detectedTMIBs.Values.Where(a => !a.IsMoxa && a.IsActive && a.ErrorStates.HasFlag(DeviceErrorStates.IsDead));

            if (deadSensors.Count() + deadTMIBs.Count() > 0)
            {
                message.AppendLine(Resources.str_NoMessagesReceivedFromDevices);

                message.AppendLineIfNotEmpty(string.Join(", ", deadSensors.Select(a => a.Name)));
                message.AppendLineIfNotEmpty(string.Join(", ", deadTMIBs.Select(a => a.Name)));
            }

            return message.ToString();
        }

        /// <summary>
        /// Devices that are also flagged IsDead are excluded, so a device appears in either the
        /// dead list or this bad-connection list, not in both.
        /// </summary>
        private string CheckForNoRepliesReceived(IDictionary<uint, DetectedSensor> detectedSensors, IDictionary<uint, DetectedTMIB> detectedTMIBs)
        {
            var message = new StringBuilder();

            var withoutReplySensors = detectedSensors.Values.Where(a => a.IsActive && !a.ErrorStates.HasFlag(DeviceErrorStates.IsDead) && a.ErrorStates.HasFlag(DeviceErrorStates.NoReplyReceived));
            var withoutReplyTMIBs = detectedTMIBs.Values.Where(a => !a.IsMoxa && a.IsActive && !a.ErrorStates.HasFlag(DeviceErrorStates.IsDead) && a.ErrorStates.HasFlag(DeviceErrorStates.NoReplyReceived));

            if (withoutReplySensors.Any() || withoutReplyTMIBs.Any())
            {
                message.AppendLine(Resources.str_BadConnectionDetected);

                message.AppendLineIfNotEmpty(string.Join(", ", withoutReplySensors.Select(a => a.Name)));
                message.AppendLineIfNotEmpty(string.Join(", ", withoutReplyTMIBs.Select(a => a.Name)));

                message.AppendLine(Resources.str_ResponsesTakeTooLong);

                message.AppendLine(Resources.str_CheckConnectionWiring);
            }

            return message.ToString();
        }

        /// <summary>
        /// True when the number of active devices equals the number of active dead ones, with Moxa
        /// TMIBs left out of both counts. Three active sensors and one active non-Moxa TMIB, all
        /// dead, give 4 == 4, which is true. With no active devices, 0 == 0 also gives true.
        /// </summary>
        private bool CheckForAllDevicesAreDead(IDictionary<uint, DetectedSensor> detectedSensors, IDictionary<uint, DetectedTMIB> detectedTMIBs)
        {
            int activeDevices = detectedSensors.Values.Count(a => a.IsActive) + detectedTMIBs.Values.Count(a => a.IsActive && !a.IsMoxa);
            int deadDevices = detectedSensors.Values.Count(a => a.IsActive && a.ErrorStates.HasFlag(DeviceErrorStates.IsDead)) +
                                detectedTMIBs.Values.Count(a => a.IsActive && !a.IsMoxa && a.ErrorStates.HasFlag(DeviceErrorStates.IsDead));

            return deadDevices == activeDevices;
        }

        /// <summary>
        /// The flag picks the header: the TMIBv2 target-IP text when it is true, the general
        /// wrong-network-address text when it is false. If Master or its communication helper is
        /// null, the ?? false makes the message empty.
        /// </summary>
        private string CheckForWrongSensorIP(bool tryNetworkSetupOnError)
        {
            var message = new StringBuilder();

            try
            {
                if (Master?.communicationHelper?.HaveAnySensorsAtTMIBv2WrongIP() ?? false)
                {
                    message.AppendLine(tryNetworkSetupOnError
                                       ? Resources.str_IWTestProtocol_WrongTargetIPTMIBv2
                                       : Resources.str_WrongSensorNetworkAddress);

                    var sensorIPs = Master.communicationHelper.SensorsAtTMIBv2WrongIP();
                    foreach (var sensorKey in sensorIPs.Keys)
                    {
                        foreach (var ip in sensorIPs[sensorKey])
                        {
                            // Writes one indented line per sensor key and wrong IP pair, so a
                            // sensor with two wrong IPs appears twice.
                            message.AppendLine("  " + sensorKey + " <= " + ip);
                        }
                    }
                }
            }
            catch
            {
            }

            return message.ToString();
        }

        /// <summary>
        /// Does not filter by IsActive, so inactive sensors flagged TrackingInactive are listed
        /// too. The names follow the header on one line with no trailing break.
        /// </summary>
        private string CheckForInactiveTracking(IDictionary<uint, DetectedSensor> detectedSensors)
        {
            var message = new StringBuilder();

            var sensorsWithInactiveTracking = detectedSensors.Values.Where(a => a.ErrorStates.HasFlag(DeviceErrorStates.TrackingInactive));
            if (sensorsWithInactiveTracking.Any())
            {
                message.AppendLine(Resources.str_ActivatingTrackingFor);
                message.Append(string.Join(", ", sensorsWithInactiveTracking.Select(a => a.Name)));
            }

            return message.ToString();
        }

        /// <summary>
        /// Lists the active sensors and TMIBs flagged with features this program does not support.
        /// </summary>
        private string CheckForUnsupportedFeatures(IDictionary<uint, DetectedSensor> detectedSensors, IDictionary<uint, DetectedTMIB> detectedTMIBs)
        {
            StringBuilder sb = new StringBuilder();

            var sensors = detectedSensors.Values.Where(a => a.IsActive && a.ErrorStates.HasFlag(DeviceErrorStates.UnsupportedFeatures));
            // TMIBs are not filtered by IsMoxa here, unlike in the dead-device and no-reply
            // checks.
            var tmibs = detectedTMIBs.Values.Where(a => a.IsActive && a.ErrorStates.HasFlag(DeviceErrorStates.UnsupportedFeatures));

            if (sensors.Any() || tmibs.Any())
            {
                sb.AppendLine(Resources.str_UnsupportedFeaturesDetected);
                sb.AppendLineIfNotEmpty(string.Join(", ", sensors.Select(a => a.Name)));
                sb.AppendLineIfNotEmpty(string.Join(", ", tmibs.Select(a => a.Name)));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Static, so it works without Master or TISF settings. withBusAndID is passed through to
        /// every device's GetIncompleteDetectionString.
        /// </summary>
        public static string CheckForIncompleteDetection(IDictionary<uint, DetectedSensor> detectedSensors, IDictionary<uint, DetectedTMIB> detectedTMIBs, bool withBusAndID)
        {
            var message = new StringBuilder();

            // The gate looks only at devices used for planning. Once it opens, every active
            // incomplete sensor is listed in Key order, including those not used for planning.
            if (detectedSensors.Values.Any(a => a.IsActive && a.UseForPlanning && !a.IsDetectionComplete))
            {
                foreach (var device in detectedSensors.Values.OrderBy(a => a.Key))
                {
                    if (device.IsActive && !device.IsDetectionComplete)
                        message.AppendLine(device.GetIncompleteDetectionString(true, withBusAndID));
                }
            }

            if (detectedTMIBs.Values.Any(a => a.IsActive && a.UseForPlanning && !a.IsDetectionComplete))
            {
                foreach (var device in detectedTMIBs.Values.OrderBy(a => a.Key))
                {
                    // Moxa TMIBs are left out of the listing but still count toward opening the
                    // gate above.
                    if (device.IsActive && !device.IsDetectionComplete && !device.IsMoxa)
                        message.AppendLine(device.GetIncompleteDetectionString(true, withBusAndID));
                }
            }

            // The fetching header is prepended only when at least one non-blank line was
            // collected.
            if (message.TrimEnd().Length != 0)
                message.Insert(0, Resources.str_FetchingRequiredParameterFor + Environment.NewLine);

            return message.ToString();
        }
    }
}
