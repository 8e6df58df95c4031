using SmartFrame.App.Manager;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMEMConfigurator.ControlProxies;
using SmartFrame.Modules.View.TMEMConfigurator.Helper;
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;
using SmartFrame.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Text;

using SmartFrame.Modules.View.TMConfigurator;
namespace SmartFrame.Modules.View.TMEMConfigurator
{
    /// <summary>
    /// Validates the <see cref="SensorTestProtocolWrapper"/> and <see cref="TMIBTestProtocolWrapper"/> collections
    /// after the network setup on any errors and builds an error string to inform the user about the discovered errors.
    /// </summary>
    public partial class TestProtocolWrapperValidator
    {
        #region Properties

        /// <summary>
        /// The main view.
        /// </summary>
        private View_TMEMConfigurator Master { get; set; }

        /// <summary>
        /// TISF settings.
        /// </summary>
        private TISFSettings tisf { get { return Master?.settings?.TISF; } }

        /// <summary>
        /// BeamType Converter: Converts SensorBeamTypes and uint.
        /// </summary>
        private BeamTypeConverter BeamTypeToUIntConverter { get; } = new BeamTypeConverter();

        /// <summary>
        /// Beam Type Converter: Converts SensorBeamType (Enum) and string.
        /// </summary>
        private SensorHMIType BeamTypeToStringConverter { get; } = new SensorHMITypeWithPower();

        /// <summary>
        /// Resource manager needed for the unit type helper method dor conversion of unit type to string.
        /// </summary>
        private ResourceManager RMUnitTypes { get; } = SmartFrame.Basic.LocalizationUtil.GetResourceManager(typeof(SensorBeamTypes));

        #endregion Properties

        /// <summary>
        /// Initializer.
        /// </summary>
        /// <param name="master">The main view.</param>
        public TestProtocolWrapperValidator(View_TMEMConfigurator master)
        {
            Master = master;
        }

        /// <summary>
        /// Validates the <see cref="SensorTestProtocolWrapper"/> and <see cref="TMIBTestProtocolWrapper"/> collections
        /// after the network setup on any errors and builds an error string to inform the user about the discovered errors.
        /// </summary>
        /// <param name="detectedSensors">The detected sensors.</param>
        /// <param name="detectedTMIBs">The detected TMIBs.</param>
        /// <returns>The collected error messages.</returns>
        public TestProtocolWrapperValidatorResult CheckForErrors(IDictionary<uint, SensorTestProtocolWrapper> detectedSensors, IDictionary<uint, TMIBTestProtocolWrapper> detectedTMIBs)
        {
            var result = new TestProtocolWrapperValidatorResult();

            // Each check runs on its own: an exception leaves only that check's entry at its
            // default, and the checks after it still run.
            try
            {
                // The order only matters where a later check reads the result object. Each message
                // is stored on its own property, so the caller decides how they are combined and
                // shown.
                result.WrongFirmwareMessage = RunCheck(() => CheckForWrongFirmware(detectedSensors, detectedTMIBs));
                result.WrongIDMessage = RunCheck(() => CheckForWrongID(detectedSensors, detectedTMIBs));
                result.WrongBusMessage = RunCheck(() => CheckForWrongBus(detectedSensors, detectedTMIBs));
                result.DuplicateBusMessage = RunCheck(() => CheckForDuplicateBus(detectedSensors));
                result.WrongAntennaMessage = RunCheck(() => CheckForWrongAntenna(detectedSensors));
                result.WrongUnitTypeMessage = RunCheck(() => CheckForWrongUnitTypes(detectedSensors, detectedTMIBs));
                result.WrongDBMMessage = RunCheck(() => CheckForWrongDBM(detectedSensors));
                result.WrongFBMessage = RunCheck(() => CheckForWrongFB(detectedSensors));
                result.WrongBandwidthMessage = RunCheck(() => CheckForWrongBandwidth(detectedSensors));
                result.MissingSerialMessage = RunCheck(() => CheckForMissingSerialNumber());
                result.TooManyDevicesMessage = RunCheck(() => CheckForTooManyDevices(detectedSensors.Count, detectedTMIBs.Count));
                result.DeadDevicesMessage = RunCheck(() => CheckForDeadDevices(detectedSensors, detectedTMIBs));
                // With no active devices both counts are zero and equal, so this flag is true even
                // when nothing was detected.
                result.AllDevicesAreDead = RunCheck(() => CheckForAllDevicesAreDead(detectedSensors, detectedTMIBs));
                result.NoRepliesReceivedMessage = RunCheck(() => CheckForNoRepliesReceived(detectedSensors, detectedTMIBs));
                // Runs after the checks above it have filled the result, because
                // HasErrorsFixableByRunningNetworkSetup reads their messages. Moving this line
                // earlier would change which header text is picked for wrong addresses.
                result.WrongSensorIP = RunCheck(() => CheckForWrongSensorIP(result.HasErrorsFixableByRunningNetworkSetup));
                result.HasInactiveTrackingMessage = RunCheck(() => CheckForInactiveTracking(detectedSensors));
                // Passes false so bus and ID details are left out of the incomplete-detection
                // lines shown here. External callers of the static method can choose to include
                // them.
                result.HasIncompleteDetectionMessage = RunCheck(() => CheckForIncompleteDetection(detectedSensors, detectedTMIBs, false));
                result.HasUnsupportedFeaturesMessage = RunCheck(() => CheckForUnsupportedFeatures(detectedSensors, detectedTMIBs));
            }
            catch
            {
            }


            return result;
        }

        internal static T RunCheck<T>(Func<T> check)
        {
            try { return check(); }
            catch { return default(T); }
        }

        /// <summary>
        /// Checks for sensors and TMIBS needing a new network setup because of wrong IDs or bus.
        /// </summary>
        /// <param name="detectedSensors">The detected sensros.</param>
        /// <param name="detectedTMIBs">The detected TMIBs</param>
        /// <returns>Localized error messages if any device with wrong IDs exist.</returns>
        private string CheckForWrongID(IDictionary<uint, SensorTestProtocolWrapper> detectedSensors, IDictionary<uint, TMIBTestProtocolWrapper> detectedTMIBs)
        {
            // If either collection is null, or both are empty, no message is built.
            if ((detectedSensors == null) || (detectedTMIBs == null) || (detectedSensors.Count() + detectedTMIBs.Count()) == 0)
                return string.Empty;

            // A sensor counts as having a wrong ID if either its own ID or its co-processor ID is
            // flagged. For TMIBs only the main ID flag is checked.
            var names = detectedSensors.Values.Where(a => a.ErrorStates.HasFlag(DeviceErrorStates.WrongID) || a.ErrorStates.HasFlag(DeviceErrorStates.WrongCoProcessorID)).Select(b => b.Name);
            names = names.Concat(detectedTMIBs.Values.Where(a => a.ErrorStates.HasFlag(DeviceErrorStates.WrongID)).Select(b => b.Name));

            if (names.Count() == 0)
                return string.Empty;

            return string.Format(Resources.str_NetworkSetupNeccessaryFor, string.Join(", ", names));
        }

        /// <summary>
        /// Checks for sensors and TMIBSs needing a new network setup because of wrong bus usage.
        /// </summary>
        /// <param name="detectedSensors">The detected sensros.</param>
        /// <param name="detectedTMIBs">The detected TMIBs</param>
        /// <returns>Localized error messages if any device with not connected busses exist.</returns>
        private string CheckForWrongBus(IDictionary<uint, SensorTestProtocolWrapper> detectedSensors, IDictionary<uint, TMIBTestProtocolWrapper> detectedTMIBs)
        {
            if ((detectedSensors == null) || (detectedTMIBs == null) || (detectedSensors.Count() + detectedTMIBs.Count()) == 0)
                return string.Empty;

            List<string> deviceNames = new List<string>();

            foreach (var sensorWrapper in detectedSensors.Values)
            {
                // Sensors with a duplicate bus are skipped here because CheckForDuplicateBus
                // reports them in its own message. Inactive sensors are never listed.
                if (sensorWrapper.IsActive && sensorWrapper.ErrorStates.HasFlag(DeviceErrorStates.WrongBus) && (!sensorWrapper.IsDuplicateBus))
                {
                    // Filter OptiRay as it is not important on which bus that the sensor is.
                    var tmib = detectedTMIBs.Values.FirstOrDefault(a => a.GUID.Equals(sensorWrapper.AssignedTMIB)); // When not automatic network setup there can be no wrapper for TMIB or don't know it. (first)
                    if (tmib != null && tmib.DetectedUnitType == UnitType.OptiRay)
                        continue;

                    deviceNames.Add(sensorWrapper.Name);
                }
            }
            // A TMIB that also has a wrong ID is left out here because CheckForWrongID already
            // names it for a new network setup.
            deviceNames.AddRange(detectedTMIBs.Values.Where(a => a.ErrorStates.HasFlag(DeviceErrorStates.WrongBus) && !a.ErrorStates.HasFlag(DeviceErrorStates.WrongID)).Select(b => b.Name));

            if (deviceNames.Count() == 0)
                return string.Empty;

            StringBuilder sb = new StringBuilder();
            sb.AppendLine(Resources.str_WrongBusDetected);
            sb.AppendLine(string.Join(", ", deviceNames));
            sb.AppendLine(Resources.str_CheckConnections);

            return sb.ToString();
        }

        /// <summary>
        /// Checks for sensors needing a duplicate bus on a network setup because of multiple sensros with the same antenna on one bus..
        /// No TMIBs are checked here because a duplicate bus has only sense on the sensor side..
        /// </summary>
        /// <param name="detectedSensors">The detected sensros.</param>
        /// <returns>Localized error messages if any device with not connected busses exist.</returns>
        private string CheckForDuplicateBus(IDictionary<uint, SensorTestProtocolWrapper> detectedSensors)
        {
            // When no sensor has a duplicate bus the result is empty, so the header line is never
            // shown alone.
            if ((detectedSensors == null) || (detectedSensors.Values.Count(a => a.IsDuplicateBus) == 0))
                return String.Empty;

            StringBuilder sb = new StringBuilder();

            sb.AppendLine(Resources.str_DuplicateBusDetected);

            var sensorsWithDuplicateBus = detectedSensors.Values.Where(a => a.IsDuplicateBus);

            sb.AppendLine($"- {string.Join(", ", sensorsWithDuplicateBus.Select(a => a.Name))}");

            return sb.ToString();
        }

        /// <summary>
        /// if the detected antennas differs from stored one, then generate an error message with name, serial, expected and detected hmi name.
        /// </summary>
        /// <param name="wrappers">key: deviceType, value: the detected sensors</param>
        /// <returns>Localized error messages if any sensor has an incorrect beam type.</returns>
        private string CheckForWrongAntenna(IDictionary<uint, SensorTestProtocolWrapper> wrappers)
        {
            if ((wrappers == null) || wrappers.Count() == 0)
                return string.Empty;

            var wrongAntennaWrappers = wrappers.Values.Where(a => a.ErrorStates.HasFlag(DeviceErrorStates.WrongAntenna));

            if (wrongAntennaWrappers.Count() == 0)
                return string.Empty;

            StringBuilder sbAntennaMessage = new StringBuilder();

            foreach (var wrapper in wrongAntennaWrappers)
            {
                // find Sensor object related to wrapper
                SensorSettings sensor = null;
                // Wrappers with no matching, non-null sensor entry in the settings are silently
                // skipped. If all of them are skipped, the trimmed text is empty and the method
                // returns an empty string.
                if (CollectionHelper.TryGetValueNotNull(tisf.Sensors, wrapper.Key, out sensor))
                {
                    // Only the reference beam types are compared, so an expected and a detected
                    // antenna that map to the same reference are not reported. The braced block
                    // after "continue" is not a branch body; it runs for every mismatch.
                    if (SensorBeamUtil.ReferenceBeamType(sensor.SensorType).Equals(SensorBeamUtil.ReferenceBeamType(wrapper.DetectedAntenna))) continue;
                    {
                        // The converter is shared, so its beam is set right before each ToString
                        // call to get the expected name and then the detected name.
                        BeamTypeToStringConverter.beam = sensor.SensorType;
                        var sensorBeamTypeName = BeamTypeToStringConverter.ToString();

                        BeamTypeToStringConverter.beam = wrapper.DetectedAntenna;
                        var detectedBeamTypeName = BeamTypeToStringConverter.ToString();
                        sbAntennaMessage.AppendLine(string.Format(Properties.Resources.str_CheckAntenna_error, sensor.SerialNumber, sensor.HMIName, sensorBeamTypeName, detectedBeamTypeName));
                    }
                }
            }

            string detectedAntennas = sbAntennaMessage.TrimEnd().ToString();

            if (string.IsNullOrWhiteSpace(detectedAntennas)) return string.Empty;

            // The general header is joined directly to the first device line, so any separator has
            // to come from the resource text.
            string wrongAntennaMessage = Properties.Resources.str_CheckAntenna_generalError + detectedAntennas;
            return wrongAntennaMessage;
        }

        /// <summary>
        /// Checks the wrong unit type.
        /// </summary>
        /// <param name="detectedSensors">The detected sensors.</param>
        /// <param name="detectedTMIBs">The detected t mi BS.</param>
        /// <returns>Localized error messages if any sensors or TMIBs has an incorrect unit type.</returns>
        private string CheckForWrongUnitTypes(IDictionary<uint, SensorTestProtocolWrapper> detectedSensors, IDictionary<uint, TMIBTestProtocolWrapper> detectedTMIBs)
        {
            StringBuilder sbUnitType = new StringBuilder();

            if (detectedSensors != null && detectedSensors.Any())
            {
                var wrongSensors = detectedSensors.Values.Where(a => a.ErrorStates.HasFlag(DeviceErrorStates.WrongUnitType));
                if (wrongSensors.Any())
                {
                    foreach (var sensor in wrongSensors)
                    {
                        // find Sensor object related to wrapper
                        SensorSettings sensorSettings = null;
                        // The serial is formatted as uppercase hex, for example 255 becomes "FF".
                        // Devices without settings are not listed.
                        if (CollectionHelper.TryGetValueNotNull(tisf.Sensors, sensor.Key, out sensorSettings))
                            sbUnitType.AppendLine(string.Format(Resources.str_IWTestProtocol_ExpectedDetected, sensor.DeviceSerial.ToString("X"), sensor.Name,
                                HelperMethods.Instance.GetLocalizedEnumValueString(sensorSettings.UnitType, RMUnitTypes), HelperMethods.Instance.GetLocalizedEnumValueString(sensor.DetectedUnitType, RMUnitTypes)));
                    }
                }
            }

            if (detectedTMIBs != null && detectedTMIBs.Any())
            {
                var wrongTMIBs = detectedTMIBs.Values.Where(a => a.ErrorStates.HasFlag(DeviceErrorStates.WrongUnitType));
                if (wrongTMIBs.Any())
                {
                    foreach (var tmib in wrongTMIBs)
                    {
                        // find TMIBSettings object related to wrapper
                        TMIBSettings tmibSettings = null;
                        if (CollectionHelper.TryGetValueNotNull(tisf.TMIBs, tmib.Key, out tmibSettings))
                            sbUnitType.AppendLine(string.Format(Resources.str_IWTestProtocol_ExpectedDetected, tmib.DeviceSerial.ToString("X"), tmib.Name,
                                HelperMethods.Instance.GetLocalizedEnumValueString(tmibSettings.UnitType, RMUnitTypes), HelperMethods.Instance.GetLocalizedEnumValueString(tmib.DetectedUnitType, RMUnitTypes)));
                    }
                }
            }

            // The length check alone decides whether there is a message, so a device flagged but
            // missing from the settings adds nothing and can leave the result empty.
            if (sbUnitType.Length == 0)
                return string.Empty;

            string unitTypeMessage = Resources.str_IWTestProtocol_WrongUnitType + sbUnitType.TrimEnd().ToString();
            return unitTypeMessage;
        }

        /// <summary>
        /// If the detected dBm value differ from configured DBM value and the region restriction config not allowed "FULL POWER OPERATION", then generates an error message with name, serial, expected and detected DBM.
        /// </summary>
        /// <param name="wrappers">key: deviceType, value: the detected sensors.</param>
        /// <returns>Localized error messages if any device has an incorrect DBM.</returns>
        private string CheckForWrongDBM(IDictionary<uint, SensorTestProtocolWrapper> wrappers)
        {
            if ((wrappers == null) || wrappers.Count == 0)
                return string.Empty;

            var wrongDbmWrappers = wrappers.Values.Where(a => a.ErrorStates.HasFlag(DeviceErrorStates.WrongDBM));

            // The filtered list replaces the original, so a sensor excused here never shows up in
            // the message, and an empty list makes the result an empty string.
            wrongDbmWrappers = AdjustWrongDBMWrappers(wrongDbmWrappers); // Some wrappers get adjustment so they do not need a error message.

            StringBuilder sb = new StringBuilder();
            if (wrongDbmWrappers.Any())
                sb.AppendLine(Resources.str_IWTestprotocol_WrongPower);

            foreach (var wrapper in wrongDbmWrappers)
                sb.AppendLine(string.Format(Properties.Resources.str_IWTestprotocol_WrongPower_expectedDetected, wrapper.DeviceSerial, wrapper.Name, DBMConverter.Instance.ConvertToString(wrapper.DBM), DBMConverter.Instance.ConvertToString(wrapper.DetectedDBM)));

            // Trimming removes the final line break, so the text ends on the last device line.
            return sb.TrimEnd().ToString();
        }

        /// <summary>
        /// Midifies the wrong dbm wrappers.
        /// Sensors are allowed to hava less power if it is allowed to do so.
        /// This means only sensors that are allowed to have less power than the default would be removed from the error
        /// message list. If other sensors have the wrong dbm too they are left in the message list.
        /// If no sensors are left the CheckForWrongDBM gets the information that there are no error and the error message
        /// to the sensors is removed.
        /// </summary>
        /// <param name="wrongWrapper">The wrappers showing a wrong dBm value.</param>
        /// <returns>the modified list wrappers</returns>
        private IEnumerable<SensorTestProtocolWrapper> AdjustWrongDBMWrappers(IEnumerable<SensorTestProtocolWrapper> wrongWrapper)
        {
            // With no wrong-power wrappers the input is returned unchanged, which skips all status
            // lookups.
            if (! wrongWrapper.Any())
                return wrongWrapper;

            var  result = new List<SensorTestProtocolWrapper>();
            // All wrappers must be checked if they had to be removed.
            // CONDITION: found sensor in tisf.Sensors AND Power parameter of sensor detected not higher than 17
            foreach (var wrapper in wrongWrapper)
            {
                // find sensor by serial of wrapper
                var sensor = tisf.Sensors.Values.FirstOrDefault(a => a.SerialNumberAsUInt32 == wrapper.DeviceSerial);
                // Only sensors found in the settings by serial and detecting at most 17 can be
                // excused. Any wrapper failing this test is dropped from the result, so it
                // produces no wrong-power line.
                if (sensor != null && wrapper.DetectedDBM <= 17)
                {
                    // SensorHWParameter can be null when Hardware Check was not executed.
                    // In this case the SCStatus
                    // is retrieved to have data Region and configuration
                    // CONDITION: A wrapper can be added only if the sensor is not allowed to operate on lower power
                    string country = String.Empty;
                    // -1 stays as the configuration only if no status source is read. Both
                    // branches below overwrite it before it is used.
                    int configuration = -1;

                    TISFBatchHelper.SensorHWParameter sHW = Master.getSensorHWData(sensor.Key);
                    if (sHW == null)
                    {
                        SensorStatusWrapper scStatus = Master.SensorStatusProxy.getSensorStatus(sensor.Key);
                        // A sensor with neither hardware data nor status cannot be judged, so it
                        // is left out of the result and raises no wrong-power message.
                        if (scStatus == null)
                            continue;
                        country = SensorFrequencyUtil.getCountryCode(scStatus.SensorConfiguredForRegion).ToUpper();
                        configuration = scStatus.FWConfiguration;
                    }
                    else
                    {
                        country = SensorFrequencyUtil.getCountryCode((SensorFrequencyUtil.ConfigRegion)(sHW.TMStatus.RegionCode)).ToUpper();
                        configuration = sHW.TMStatus.FWConfiguration;
                    }

                    // Add country if it does not exist
                    List<string> regionRestrictions = Master?.settings?.RegionRestrictions ?? new List<string>();
                    if (!string.IsNullOrEmpty(country) && !regionRestrictions.Contains(country))
                        regionRestrictions.Add(country);

                    // If the sensor is not allowes to have full power the error message
                    // should remain.
                    if (!SensorFrequencyUtil.AllowedFullPower(sensor.FrequencyBand, regionRestrictions, sensor.UnitItem, configuration))
                        result.Add(wrapper);
                }
            }

            return result;
        }

        /// <summary>
        /// if the detected FB differ from configured FB or the region restriction file, then generates an error message with name, serial, expected and detected FB.
        /// </summary>
        /// <param name="wrappers">key: deviceType, value: the detected sensors.</param>
        /// <returns>Localized error messages if any device has an incorrect Frequency Band.</returns>
        private string CheckForWrongFB(IDictionary<uint, SensorTestProtocolWrapper> wrappers)
        {
            if ((wrappers == null) || wrappers.Count() == 0)
                return string.Empty;

            var wrongFBWrappers = wrappers.Values.Where(a => a.ErrorStates.HasFlag(DeviceErrorStates.WrongFB));

            if (wrongFBWrappers.Count() == 0)
                return string.Empty;

            StringBuilder sb = new StringBuilder();
            // The header is written before any lookup, so if no flagged wrapper has a settings
            // entry the result is only the header line.
            sb.AppendLine(Resources.str_IWTestprotocol_WrongFB);

            foreach (var wrapper in wrongFBWrappers)
            {
                // find Sensor object related to wrapper
                SensorSettings sensor = null;
                if (CollectionHelper.TryGetValueNotNull(tisf.Sensors, wrapper.Key, out sensor))
                {
                    List<string> regionRestrictions = Master.RegionRestrictions(sensor);
                    // The country the sensor is currently set for is removed, along with empty
                    // entries, so the list shows only the other allowed regions.
                    // Master.RegionRestrictions is expected to return a list this method may
                    // change.
                    string cc = SensorFrequencyUtil.getCountryCode(wrapper.SoftwareInfo.SensorConfiguredForRegion);
                    regionRestrictions.Remove(cc);
                    regionRestrictions.Remove("");
                    string r = String.Join(", ", regionRestrictions);
                    string configInfo = "";
                    // add configuration information for sensors with variable configuration
                    if (-1 != wrapper.SoftwareInfo.configuration)
                    {
                        configInfo = String.Format(Resources.str_IWTestprotocol_WrongFB_DetectedInvalidConfiguration, cc);
                    }
                    sb.AppendLine(string.Format(Properties.Resources.str_IWTestprotocol_WrongFB_DetectedInvalidFB, wrapper.DeviceSerial.ToString("X"), wrapper.Name, sensor.FrequencyBand, r, configInfo));
                }
            }
            return sb.TrimEnd().ToString();
        }

        /// <summary>
        /// if the detected bandwith differ from configured bandwidth, then generates an error message with name, serial, expected and detected bandwidth.
        /// </summary>
        /// <param name="wrappers">key: deviceType, value: the detected sensors.</param>
        /// <returns>Localized error messages if any device has an incorrect bandwidth.</returns>
        private string CheckForWrongBandwidth(IDictionary<uint, SensorTestProtocolWrapper> wrappers)
        {
            if ((wrappers == null) || wrappers.Count() == 0)
                return string.Empty;

            // Inactive sensors are ignored even when they are flagged.
            var wrongBandwidthWrappers = wrappers.Values.Where(a => a.ErrorStates.HasFlag(DeviceErrorStates.WrongBandwidth) && a.IsActive);

            if (wrongBandwidthWrappers.Count() == 0)
                return string.Empty;

            // With one device the entry is joined inline with a space. With several, each entry
            // starts on a new line. The same separator is also passed to the outer format string.
            string newLineLength = wrongBandwidthWrappers.Count() == 1 ? " " : "\n";

            StringBuilder sb = new StringBuilder();
            foreach (var wrapper in wrongBandwidthWrappers)
            {
                sb.Append(newLineLength);
                // Only High and Low produce text. Any other detected bandwidth adds only the
                // separator for that device. The first argument is the detected value and the
                // second is its opposite.
                switch (wrapper.DetectedBandwidth)
                {
                    case Bandwidth._150MHz:
                        sb.Append(string.Format(Resources.str_TestBandwidthNotMatch, wrapper.Name, Resources.str_High, Resources.str_Low));
                        break;
                    case Bandwidth._75MHz:
                        sb.Append(string.Format(Resources.str_TestBandwidthNotMatch, wrapper.Name, Resources.str_Low, Resources.str_High));
                        break;
                }
            }

            return string.Format(Resources.str_IWTestProtocol_WrongBandwidth, sb.ToString(), newLineLength);
        }

        /// <summary>
        /// Checks the wrong firmware.
        /// </summary>
        /// <param name="detectedSensors">The detected sensors.</param>
        /// <param name="detectedTMIBs">The detected t mi BS.</param>
        /// <returns>Localized error messages if any sensros or TMIBs has an incorrect firmware.</returns>
        private string CheckForWrongFirmware(IDictionary<uint, SensorTestProtocolWrapper> detectedSensors, IDictionary<uint, TMIBTestProtocolWrapper> detectedTMIBs)
        {
            // Unlike most checks there is no null guard here, so null collections throw. That
            // exception is swallowed by the catch in CheckForErrors.
            var names = detectedSensors.Values.Where(a => a.ErrorStates.HasFlag(DeviceErrorStates.WrongFirmware)).Select(b => b.Name);
            names = names.Concat(detectedTMIBs.Values.Where(a => a.ErrorStates.HasFlag(DeviceErrorStates.WrongFirmware)).Select(b => b.Name));

            if (names.Count() == 0)
                return string.Empty;

            StringBuilder sb = new StringBuilder();
            sb.AppendLine(Resources.errNotCompatibleFW);
            sb.AppendLine($"- {string.Join(", ", names)}");

            return sb.ToString();
        }

        /// <summary>
        /// Checks for missing serial numbers.
        /// </summary>
        /// <returns>Localized error message if a configured device is presented without serial number (happens if the configuration was found defective).</returns>
        private string CheckForMissingSerialNumber()
        {
            // In discovery mode the configured devices are not checked for serials.
            if (tisf.IsDiscoveryMode)
                return String.Empty;

            StringBuilder sb = new StringBuilder();

            var missingSensorSerials = tisf.Sensors.Values.Where(a => a.IsActive && (a.SerialNumberAsUInt32 == 0)).Select(b => b.HMIName);
            // Moxa TMIBs are exempt and only active devices are listed. A serial of 0 counts as
            // missing.
            var missingTMIBSerials = tisf.TMIBs.Values.Where(a => !a.IsMoxa && a.IsActive && (a.SerialNumberAsUInt32 == 0)).Select(b => b.HMIName);

            if (missingSensorSerials.Count() + missingTMIBSerials.Count() > 0)
            {
                sb.Append(string.Format(Resources.str_SerialNotSetFor, string.Join(", ", missingSensorSerials.Concat(missingTMIBSerials))));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Checks for too many devices with same beam type.
        /// </summary>
        /// <param name="detectedSensorCount">The detected sensor count.</param>
        /// <param name="detectedTMIBCount">The detected TMIB count.</param>
        /// <returns>Localized error message</returns>
        private string CheckForTooManyDevices(int detectedSensorCount, int detectedTMIBCount)
        {
            StringBuilder sb = new StringBuilder();

            // Only a count strictly greater than the configured maximum is reported, so exactly
            // the maximum passes.
            if (detectedSensorCount > Master.settings.TISFConfiguration.MaxSensorNumber)
            {
                sb.AppendLine(Resources.str_TooManySensorsDetected);
            }

            if (detectedTMIBCount > Master.settings.TISFConfiguration.MaxTMIBNumber)
            {
                sb.AppendLine(Resources.str_TooManyTMIBsDetected);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Checks for dead devices.
        /// </summary>
        /// <param name="detectedSensors">The detected sensros.</param>
        /// <param name="detectedTMIBs">The detected TMIBs.</param>
        /// <returns>Localized error message indicating a missing response.</returns>
        private string CheckForDeadDevices(IDictionary<uint, SensorTestProtocolWrapper> detectedSensors, IDictionary<uint, TMIBTestProtocolWrapper> detectedTMIBs)
        {
            StringBuilder sb = new StringBuilder();

            // Moxa TMIBs are never reported as dead. Sensor names and TMIB names go on separate
            // lines, and an empty group adds no line.
            var deadSensors = detectedSensors.Values.Where(a => a.IsActive && (a.ErrorStates.HasFlag(DeviceErrorStates.IsDead)));
            var deadTMIBs = detectedTMIBs.Values.Where(a => !a.IsMoxa && a.IsActive && (a.ErrorStates.HasFlag(DeviceErrorStates.IsDead)));

            if (deadSensors.Count() + deadTMIBs.Count() > 0)
            {
                sb.AppendLine(Resources.str_NoMessagesReceivedFromDevices);
                sb.AppendLineIfNotEmpty(string.Join(", ", deadSensors.Select(a => a.Name)));
                sb.AppendLineIfNotEmpty(string.Join(", ", deadTMIBs.Select(a => a.Name)));
            }

            return sb.ToString();
        }

        /// <summary>
        /// CheckForNoRepliesReceived
        /// </summary>
        /// <param name="detectedSensors">The detected sensors.</param>
        /// <param name="detectedTMIBs">The detected TMIBs.</param>
        /// <returns>Localized message naming the devices whose replies were not received.</returns>
        /// <remarks>
        /// It is a special case when the device is not dead but can't deliver its information because of pipe waits. 
        /// In this case we can't fix it by changing cables or something else so the message is a slightly different.
        /// </remarks>
        private string CheckForNoRepliesReceived(IDictionary<uint, SensorTestProtocolWrapper> detectedSensors, IDictionary<uint, TMIBTestProtocolWrapper> detectedTMIBs)
        {
            StringBuilder sb = new StringBuilder();

            // Devices already flagged dead are excluded so they appear only in the dead-device
            // message, and the connection hint is not given twice.
            var pipeWaitSensors = detectedSensors.Values.Where(a => a.IsActive && (!a.ErrorStates.HasFlag(DeviceErrorStates.IsDead)) && (a.ErrorStates.HasFlag(DeviceErrorStates.NoReplyReceived)));
            var pipeWaitTMIBs = detectedTMIBs.Values.Where(a => !a.IsMoxa && (a.IsActive) && (!a.ErrorStates.HasFlag(DeviceErrorStates.IsDead)) && (a.ErrorStates.HasFlag(DeviceErrorStates.NoReplyReceived)));

            if (pipeWaitSensors.Any() || pipeWaitTMIBs.Any())
            {
                sb.AppendLine(Resources.str_BadConnectionDetected);
                sb.AppendLineIfNotEmpty(string.Join(", ", pipeWaitSensors.Select(a => a.Name)));
                sb.AppendLineIfNotEmpty(string.Join(", ", pipeWaitTMIBs.Select(a => a.Name)));
                sb.AppendLine(Resources.str_ResponsesTakeTooLong);
                sb.AppendLine(Resources.str_CheckConnectionWiring);
            }

            return sb.ToString();
        }
        /// <summary>
        /// Checks for all devices are dead.
        /// </summary>
        /// <param name="detectedSensors">The detected sensros.</param>
        /// <param name="detectedTMIBs">The detected TMIBs.</param>
        /// <returns>True if all detected devices are dead.</returns>
        private bool CheckForAllDevicesAreDead(IDictionary<uint, SensorTestProtocolWrapper> detectedSensors, IDictionary<uint, TMIBTestProtocolWrapper> detectedTMIBs)
        {
            int countActiveDevice = detectedSensors.Values.Count(a => a.IsActive) + detectedTMIBs.Values.Count(a => a.IsActive && !a.IsMoxa);
            return detectedSensors.Values.Count(a => a.IsActive && (a.ErrorStates.HasFlag(DeviceErrorStates.IsDead))) + detectedTMIBs.Values.Count(a => a.IsActive && !a.IsMoxa && (a.ErrorStates.HasFlag(DeviceErrorStates.IsDead))) == countActiveDevice;
        }

        /// <summary>
        /// Check for wrongly configured lan interfaces in TMIB.
        /// </summary>
        /// <param name="tryNetworkSetupOnError">When true, running the network setup is offered as an option if wrong IPs are found.</param>
        /// <returns>Localized message listing the TMIBs and sensors with wrong addresses.</returns>
        private string CheckForWrongSensorIP(bool tryNetworkSetupOnError)
        {
            StringBuilder sb = new StringBuilder();

            try
            {
                // A null helper gives null and counts as no wrong addresses. Exceptions while
                // collecting the list are swallowed, which can leave a partial message.
                bool? wrongIPs = Master?.communicationHelper?.HaveAnySensorsAtTMIBv2WrongIP();
                if (wrongIPs == true)
                {
                    sb.AppendLine(tryNetworkSetupOnError ? Resources.str_IWTestProtocol_WrongTargetIPTMIBv2 : Resources.str_WrongSensorNetworkAddress);

                    var tmib2wrongIP = Master.communicationHelper.SensorsAtTMIBv2WrongIP();
                    foreach (string tmibGUID in tmib2wrongIP.Keys)
                    {
                        foreach (string sensorGUID in tmib2wrongIP[tmibGUID])
                        {
                            // Each line pairs a TMIB GUID with one sensor GUID that has the wrong
                            // address, indented by two spaces.
                            sb.AppendLine("  " + tmibGUID + " <= " + sensorGUID);
                        }
                    }
                }
            }
            catch { }

            return sb.ToString();
        }
        /// <summary>
        /// Checks for inactive tracking in sensors.
        /// </summary>
        /// <param name="detectedSensors">The detected sensors.</param>
        /// <returns>Localized message string with sensor names, if any sensor shows a deactivated tracking.</returns>
        private string CheckForInactiveTracking(IDictionary<uint, SensorTestProtocolWrapper> detectedSensors)
        {
            StringBuilder sb = new StringBuilder();

            // Active state is not checked here, so inactive sensors with the flag are listed too.
            // The names end without a line break.
            var inactiveTrackingSensors = detectedSensors.Values.Where(a => a.ErrorStates.HasFlag(DeviceErrorStates.TrackingInactive));
            if (inactiveTrackingSensors.Any())
            {
                sb.AppendLine(Resources.str_ActivatingTrackingFor);
                sb.Append(string.Join(", ", inactiveTrackingSensors.Select(a => a.Name)));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Lists the active sensors and TMIBs flagged with features this program does not support.
        /// </summary>
        private string CheckForUnsupportedFeatures(IDictionary<uint, SensorTestProtocolWrapper> detectedSensors, IDictionary<uint, TMIBTestProtocolWrapper> detectedTMIBs)
        {
            StringBuilder sb = new StringBuilder();

            var sensors = detectedSensors.Values.Where(a => a.IsActive && a.ErrorStates.HasFlag(DeviceErrorStates.UnsupportedFeatures));
            var tmibs = detectedTMIBs.Values.Where(a => a.IsActive && a.ErrorStates.HasFlag(DeviceErrorStates.UnsupportedFeatures));

            if (sensors.Any() || tmibs.Any())
            {
                sb.AppendLine(Resources.str_UnsupportedFeaturesDetected);
                sb.AppendLineIfNotEmpty(string.Join(", ", sensors.Select(a => a.Name)));
                sb.AppendLineIfNotEmpty(string.Join(", ", tmibs.Select(a => a.Name)));
            }

            return sb.ToString();
        }

        #region Extern called

        /// <summary>
        /// Checks for incomplete detections.
        /// </summary>
        /// <param name="detectedSensors">The detected sensors.</param>
        /// <param name="detectedTMIBs">The detected tmibs.</param>
        /// <param name="withBusAndID">with bus and id.</param>
        /// <returns>Localized message string with names of sensors that did not pass all required requests.</returns>
        public static string CheckForIncompleteDetection(IDictionary<uint, SensorTestProtocolWrapper> detectedSensors, IDictionary<uint, TMIBTestProtocolWrapper> detectedTMIBs, bool withBusAndID)
        {
            StringBuilder sb = new StringBuilder();

            // The outer test counts Moxa TMIBs but the loop skips them, so a result holding only
            // Moxa TMIBs leaves the builder empty and no header is added.
            if (detectedSensors.Values.Any(a => a.IsActive && !a.IsDetectionComplete) || detectedTMIBs.Values.Any(a => a.IsActive && !a.IsDetectionComplete))
            {
                // Entries are sorted by key so the output order stays stable between runs.
                foreach (var sensor in detectedSensors.Values.OrderBy(a => a.Key))
                {
                    if (sensor.IsActive && !sensor.IsDetectionComplete)
                        sb.AppendLine(sensor.GetIncompleteDetectionString(true, withBusAndID));
                }

                foreach (var tmib in detectedTMIBs.Values.OrderBy(a => a.Key))
                {
                    if (tmib.IsActive && !tmib.IsDetectionComplete && !tmib.IsMoxa)
                        sb.AppendLine(tmib.GetIncompleteDetectionString(true, withBusAndID));
                }
                // The header is inserted only when some line has real text, so blank lines alone
                // never produce a headed message.
                if (sb.TrimEnd().Length > 0)
                    sb.Insert(0, Resources.str_FetchingRequiredParameterFor + Environment.NewLine);
            }

            return sb.ToString();
        }

        #endregion Extern called
    }
}
