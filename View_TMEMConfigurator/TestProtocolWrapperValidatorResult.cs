/*
 * Holds one validation outcome for a protocol wrapper check as a set of message strings. Each
 * string carries one kind of problem, and a matching Has flag reads true when that string is
 * non-empty. HasErrors and the narrower summary flags combine these flags, so results are derived
 * fresh on every read. ResetUnwantedMessagesInDiscoveryMode blanks a fixed subset of messages,
 * which changes every flag built on them. ToString joins the messages into one report.
 */
namespace SmartFrame.Modules.View.TMEMConfigurator
{
    using SmartFrame.Basic;
    using System;
    using System.Linq;
    using System.Text;

    public class TestProtocolWrapperValidatorResult
    {
        /// <summary>
        /// Each Has flag has no backing field of its own: setting its message to null or empty
        /// clears the flag, and any text sets it.
        /// </summary>
        public bool HasWrongID => !string.IsNullOrEmpty(WrongIDMessage);

        public string WrongIDMessage { get; set; }

        public bool HasWrongBus => !String.IsNullOrEmpty(WrongBusMessage);

        public string WrongBusMessage
        {
            get;
            set;
        }

        public bool HasDuplicateBus => !String.IsNullOrEmpty(DuplicateBusMessage);

        public string DuplicateBusMessage
        {
            get;
            set;
        }

        public bool HasWrongAntenna => !String.IsNullOrEmpty(WrongAntennaMessage);

        public string WrongAntennaMessage
        {
            get;
            set;
        }

        public bool HasWrongUnitType => !String.IsNullOrEmpty(WrongUnitTypeMessage);

        public string WrongUnitTypeMessage
        {
            get;
            set;
        }

        public bool HasWrongDBM => !String.IsNullOrEmpty(WrongDBMMessage);

        public string WrongDBMMessage
        {
            get;
            set;
        }

        public bool HasWrongFB => !String.IsNullOrEmpty(WrongFBMessage);

        public string WrongFBMessage
        {
            get;
            set;
        }

        public bool HasWrongBandwidth => !String.IsNullOrEmpty(WrongBandwidthMessage);

        public string WrongBandwidthMessage
        {
            get;
            set;
        }

        public bool HasWrongFirmware => !String.IsNullOrEmpty(WrongFirmwareMessage);

        public string WrongFirmwareMessage
        {
            get;
            set;
        }

        public bool HasSerialsOnWrongBus => !string.IsNullOrEmpty(SerialsOnWrongBusMessage);

        public string SerialsOnWrongBusMessage
        {
            get;
            set;
        }

        public bool HasMissingSerial => !string.IsNullOrEmpty(MissingSerialMessage);

        public string MissingSerialMessage
        {
            get;
            set;
        }

        public bool HasTooManyDevices => !String.IsNullOrEmpty(TooManyDevicesMessage);

        public string TooManyDevicesMessage
        {
            get;
            set;
        }

        public bool HasDeadDevices => !String.IsNullOrEmpty(DeadDevicesMessage);

        public string DeadDevicesMessage
        {
            get;
            set;
        }

        /// <summary>
        /// AllDevicesAreDead is set directly, is not derived from a message, and is not part of
        /// HasErrors.
        /// </summary>
        public bool AllDevicesAreDead { get; set; }

        public bool NoRepliesReceived => !String.IsNullOrEmpty(NoRepliesReceivedMessage);

        public string NoRepliesReceivedMessage
        {
            get;
            set;
        }
        /// <summary>
        /// WrongSensorIP is itself the message text, so HasWrongSensorIP follows its emptiness like
        /// the other pairs.
        /// </summary>
        public bool HasWrongSensorIP => !string.IsNullOrEmpty(WrongSensorIP);
        public string WrongSensorIP { get; set; }
        public bool HasInactiveTracking => !string.IsNullOrEmpty(HasInactiveTrackingMessage);
        public string HasInactiveTrackingMessage { get; set; }
        public bool HasUnsupportedFeatures => !string.IsNullOrEmpty(HasUnsupportedFeaturesMessage);
        public string HasUnsupportedFeaturesMessage { get; set; }
        public bool HasIncompleteDetection => !string.IsNullOrEmpty(HasIncompleteDetectionMessage);
        public string HasIncompleteDetectionMessage { get; set; }
        /// <summary>
        /// HasErrors ORs seventeen flags. HasWrongFirmware and AllDevicesAreDead are not among
        /// them, so a result with only a firmware message reads HasErrors false.
        /// </summary>
        public bool HasErrors => HasWrongID || HasWrongBus || HasDuplicateBus || HasWrongAntenna || HasWrongUnitType
            || HasWrongDBM || HasWrongFB || HasWrongBandwidth || HasSerialsOnWrongBus || HasMissingSerial
            || HasTooManyDevices || HasDeadDevices || NoRepliesReceived || HasWrongSensorIP || HasInactiveTracking
            || HasUnsupportedFeatures || HasIncompleteDetection;
        /// <summary>
        /// Checks whether the only wrong information sent from the protocolwrapper is the DBM and the 
        /// Bandwidth (which are likely to be wrong if a device has been factoryreset and the firmware does not 
        /// match the settings in the CF file.
        /// </summary>
        public bool HasOnlyWrongDBMAndBandwidth => (HasWrongDBM || HasWrongBandwidth) &&
            !(HasWrongID || HasWrongBus || HasDuplicateBus || HasWrongAntenna || HasWrongUnitType || HasWrongFB ||
            HasSerialsOnWrongBus || HasMissingSerial || HasTooManyDevices || HasDeadDevices
            || HasWrongSensorIP || HasInactiveTracking || HasUnsupportedFeatures || HasIncompleteDetection);
        /// <summary>
        /// Example: only WrongFirmwareMessage set gives true here while HasErrors stays false.
        /// Adding a DeadDevicesMessage leaves this flag true because that message is not part of
        /// it.
        /// </summary>
        public bool HasErrorsFixableByRunningNetworkSetup => HasWrongFirmware || HasWrongSensorIP || HasIncompleteDetection;
        /// <summary>
        /// Timestamp is set once when the object is created and has no setter, so it records when
        /// the result was built.
        /// </summary>
        public DateTime Timestamp { get; } = DateTime.Now;

        /// <summary>
        /// Nine messages are blanked here. Duplicate bus, firmware, too many devices, dead devices,
        /// no replies, sensor IP, tracking, unsupported features and incomplete detection keep
        /// their text. Example: with only WrongBusMessage and DeadDevicesMessage set, HasErrors
        /// stays true after the call because of the dead devices, but HasWrongBus becomes false.
        /// </summary>
        public void ResetUnwantedMessagesInDiscoveryMode()
        {
            WrongIDMessage = string.Empty;
            WrongBusMessage = string.Empty;
            WrongAntennaMessage = string.Empty;
            WrongUnitTypeMessage = string.Empty;
            WrongDBMMessage = string.Empty;
            WrongFBMessage = string.Empty;
            WrongBandwidthMessage = string.Empty;
            SerialsOnWrongBusMessage = string.Empty;
            MissingSerialMessage = string.Empty;
        }
        /// <summary>
        /// The report lists messages in a fixed order that follows the property declarations, one
        /// AppendLineIfNotEmpty call per message, firmware included.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLineIfNotEmpty(WrongIDMessage);
            sb.AppendLineIfNotEmpty(WrongBusMessage);
            sb.AppendLineIfNotEmpty(DuplicateBusMessage);
            sb.AppendLineIfNotEmpty(WrongAntennaMessage);
            sb.AppendLineIfNotEmpty(WrongUnitTypeMessage);
            sb.AppendLineIfNotEmpty(WrongDBMMessage);
            sb.AppendLineIfNotEmpty(WrongFBMessage);
            sb.AppendLineIfNotEmpty(WrongBandwidthMessage);
            sb.AppendLineIfNotEmpty(WrongFirmwareMessage);
            sb.AppendLineIfNotEmpty(SerialsOnWrongBusMessage);
            sb.AppendLineIfNotEmpty(MissingSerialMessage);
            sb.AppendLineIfNotEmpty(TooManyDevicesMessage);
            sb.AppendLineIfNotEmpty(DeadDevicesMessage);
            sb.AppendLineIfNotEmpty(NoRepliesReceivedMessage);
            sb.AppendLineIfNotEmpty(WrongSensorIP);
            sb.AppendLineIfNotEmpty(HasInactiveTrackingMessage);
            sb.AppendLineIfNotEmpty(HasUnsupportedFeaturesMessage);
            sb.AppendLineIfNotEmpty(HasIncompleteDetectionMessage);
            // With every message empty or null, the result is whatever the builder holds after
            // those eighteen calls.
            return sb.ToString();
        }
    }
}
