/*
 * Records the outcome of one auto-detect validation as optional text messages, one per kind of
 * problem. Each message has a read-only flag that is true when the message is non-null and
 * non-empty. The flags, the combined checks and ToString all read the messages, so the messages
 * hold all of the error state. ResetUnwantedMessagesInDiscoveryMode clears some of the messages,
 * which also turns off their flags.
 */
using SmartFrame.Basic;
using System;
using System.Text;

namespace SmartFrame.Modules.View.TMEMConfigurator.AutoDetect
{
    public class AutoDetectValidatorResult
    {
        /// <summary>
        /// Set once, in local time, when the instance is created; setting messages later does not
        /// change it.
        /// </summary>
        public DateTime Timestamp { get; } = DateTime.Now;

        # region Error Properties

        /// <summary>
        /// Each Has flag is computed from its message on every read, so setting the message to null
        /// or string.Empty clears the flag; no separate boolean is stored.
        /// </summary>
        public bool HasWrongID => !string.IsNullOrEmpty(WrongIDMessage);

        public string WrongIDMessage { get; set; }

        public bool HasWrongBus => !string.IsNullOrEmpty(WrongBusMessage);

        public string WrongBusMessage { get; set; }

        public bool HasDuplicateBus => !string.IsNullOrEmpty(DuplicateBusMessage);

        public string DuplicateBusMessage { get; set; }

        public bool HasWrongAntenna => !string.IsNullOrEmpty(WrongAntennaMessage);

        public string WrongAntennaMessage { get; set; }

        public bool HasWrongUnitType => !string.IsNullOrEmpty(WrongUnitTypeMessage);

        public string WrongUnitTypeMessage { get; set; }

        public bool HasWrongDBM => !string.IsNullOrEmpty(WrongDBMMessage);

        public string WrongDBMMessage { get; set; }

        public bool HasWrongFB => !string.IsNullOrEmpty(WrongFBMessage);

        public string WrongFBMessage { get; set; }

        public bool HasWrongBandwidth => !string.IsNullOrEmpty(WrongBandwidthMessage);
        public string WrongBandwidthMessage { get; set; }

        public bool HasWrongFirmware => !string.IsNullOrEmpty(WrongFirmwareMessage);
        public string WrongFirmwareMessage { get; set; }

        public bool HasSerialsOnWrongBus => !string.IsNullOrEmpty(SerialsOnWrongBusMessage);

        public string SerialsOnWrongBusMessage { get; set; }

        public bool HasMissingSerial => !string.IsNullOrEmpty(MissingSerialMessage);

        public string MissingSerialMessage { get; set; }

        public bool HasTooManyDevices => !string.IsNullOrEmpty(TooManyDevicesMessage);

        public string TooManyDevicesMessage { get; set; }

        public bool HasDeadDevices => !string.IsNullOrEmpty(DeadDevicesMessage);

        public string DeadDevicesMessage { get; set; }

        /// <summary>
        /// Unlike the other flags, this one is stored directly and has no message; the combined
        /// checks and ToString do not read it.
        /// </summary>
        public bool AllDevicesAreDead { get; set; }

        public bool NoRepliesReceived => !string.IsNullOrEmpty(NoRepliesReceivedMessage);

        public string NoRepliesReceivedMessage { get; set; }

        public bool HasWrongSensorIP => !string.IsNullOrEmpty(WrongSensorIP);

        public string WrongSensorIP { get; set; }

        public bool HasInactiveTracking => !string.IsNullOrEmpty(HasInactiveTrackingMessage);

        public string HasInactiveTrackingMessage { get; set; }

        public bool HasUnsupportedFeatures => !string.IsNullOrEmpty(HasUnsupportedFeaturesMessage);

        public string HasUnsupportedFeaturesMessage { get; set; }

        public bool HasIncompleteDetection => !string.IsNullOrEmpty(HasIncompleteDetectionMessage);

        public string HasIncompleteDetectionMessage { get; set; }

        /// <summary>
        /// True when any listed flag is set. HasWrongFirmware is not listed, so a result whose only
        /// message is WrongFirmwareMessage gives false here while ToString still returns that text.
        /// </summary>
        public bool HasErrors => HasWrongID || HasWrongBus || HasDuplicateBus || HasWrongAntenna || HasWrongUnitType || HasWrongDBM || HasWrongFB || HasWrongBandwidth ||
                                 HasSerialsOnWrongBus || HasMissingSerial || HasTooManyDevices || HasDeadDevices || NoRepliesReceived || HasWrongSensorIP ||
                                 HasInactiveTracking || HasUnsupportedFeatures || HasIncompleteDetection;

        /// <summary>
        /// True only when DBM or bandwidth is flagged and every other listed flag is clear.
        /// Example: with only WrongDBMMessage set this is true; adding DuplicateBusMessage makes it
        /// false. NoRepliesReceived and HasWrongFirmware are not checked.
        /// </summary>
        public bool HasOnlyWrongDBMAndBandwidth => (HasWrongDBM || HasWrongBandwidth) && !HasWrongID && !HasWrongBus && !HasDuplicateBus && !HasWrongAntenna && !HasWrongUnitType && !HasWrongFB &&
                                                    !HasSerialsOnWrongBus && !HasMissingSerial && !HasTooManyDevices && !HasDeadDevices && !HasWrongSensorIP && !HasInactiveTracking && !HasUnsupportedFeatures && !HasIncompleteDetection;

        /// <summary>
        /// True when any one of the three is set, whatever the other flags are; unlike HasErrors,
        /// it counts HasWrongFirmware.
        /// </summary>
        public bool HasErrorsFixableByRunningNetworkSetup => HasWrongFirmware || HasWrongSensorIP || HasIncompleteDetection;

        # endregion Error Properties

        # region Public Methods

        /// <summary>
        /// Clears nine messages. The duplicate-bus, firmware, too-many-devices, dead-device,
        /// no-reply, sensor IP, tracking, unsupported-feature and incomplete-detection messages are
        /// kept, as is AllDevicesAreDead, so HasErrors can still be true afterwards.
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

        # endregion Public Methods

        # region overrides

        /// <summary>
        /// Passes every message, including WrongFirmwareMessage, to AppendLineIfNotEmpty in a fixed
        /// order, so the returned text follows this order rather than the order in which the
        /// messages were set.
        /// </summary>
        public override string ToString()
        {
            var strBld = new StringBuilder();

            strBld.AppendLineIfNotEmpty(WrongIDMessage);
            strBld.AppendLineIfNotEmpty(WrongBusMessage);
            strBld.AppendLineIfNotEmpty(DuplicateBusMessage);
            strBld.AppendLineIfNotEmpty(WrongAntennaMessage);
            strBld.AppendLineIfNotEmpty(WrongUnitTypeMessage);
            strBld.AppendLineIfNotEmpty(WrongDBMMessage);
            strBld.AppendLineIfNotEmpty(WrongFBMessage);
            strBld.AppendLineIfNotEmpty(WrongBandwidthMessage);
            strBld.AppendLineIfNotEmpty(WrongFirmwareMessage);
            strBld.AppendLineIfNotEmpty(SerialsOnWrongBusMessage);
            strBld.AppendLineIfNotEmpty(MissingSerialMessage);
            strBld.AppendLineIfNotEmpty(TooManyDevicesMessage);
            strBld.AppendLineIfNotEmpty(DeadDevicesMessage);
            strBld.AppendLineIfNotEmpty(NoRepliesReceivedMessage);
            strBld.AppendLineIfNotEmpty(WrongSensorIP);
            strBld.AppendLineIfNotEmpty(HasInactiveTrackingMessage);
            strBld.AppendLineIfNotEmpty(HasUnsupportedFeaturesMessage);
            strBld.AppendLineIfNotEmpty(HasIncompleteDetectionMessage);

            return strBld.ToString();
        }

        # endregion overrides
    }
}
