/*
 * Holds a sensor's relay setup as serializable settings: 64 assignment flags, the pulse settings
 * and the contact type, each read through GetValue with a default. getRelayAssignmentAsUInt64 and
 * createRelayAssignment convert between the flag list and a 64-bit mask. CompareSettings uses that
 * mask to compare assignments.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using SmartFrame.App.Settings;
using SmartFrame.Basic;
using SmartFrame.Modules.View.TMConfigurator.Settings;

namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    /// <summary>
    /// Relay outputs of a sensor: which of the 64 target relays it drives, their pulse form and contact type.
    /// </summary>
    [Serializable]
    public class RelaysSettings : BaseSettingsSerializable, ICompareSettings<RelaysSettings, CompareTISFResult>
    {
        public const int RelayCount = 64;

        [Browsable(false)]
        public ObservableList<bool> RelayAssignment
        {
            // With nothing stored, the default is 64 unassigned relays, built from mask 0.
            get { return GetValue(() => createRelayAssignment(0), "RelayAssignment"); }
            set { SetValue(value, "RelayAssignment"); }
        }

        [Browsable(false)]
        public RelayPulseSettings RelayPulseSettings
        {
            get { return GetValue(() => TriggerSettings.CreatePulseSettings(), "RelayPulseSettings"); }
            set { SetValue(value, "RelayPulseSettings"); }
        }

        [Browsable(false)]
        public bool IsNormallyOpen
        {
            get { return GetValue(true, "IsNormallyOpen"); }
            set { SetValue(value, "IsNormallyOpen"); }
        }

        /// <summary>
        /// Bit i of the result is set when relay i is assigned.
        /// </summary>
        public UInt64 getRelayAssignmentAsUInt64()
        {
            UInt64 mask = 0;
            // Stops at 64 or at the list's end, so a short list leaves the high bits clear and
            // entries past 64 are ignored. For example, flags set at 0 and 3 give 0x9.
            for (int i = 0; i < RelayCount && i < RelayAssignment.Count; i++)
            {
                if (RelayAssignment[i])
                    mask |= 1UL << i;
            }
            return mask;
        }

        public static ObservableList<bool> createRelayAssignment(UInt64 mask)
        {
            // The inverse of the mask: relay i is set when bit i is. 1UL keeps the shift 64-bit,
            // so bit 63 maps correctly.
            return new ObservableList<bool>(Enumerable.Range(0, RelayCount).Select(i => 0 != (mask & (1UL << i))));
        }

        public CompareTISFResult CompareSettings(RelaysSettings other)
        {
            CompareTISFResult result = new CompareTISFResult();
            // Compares masks, not lists, so lists that differ only past entry 64, or in trailing
            // unset entries, count as equal. A null other counts as different.
            if (other == null || getRelayAssignmentAsUInt64() != other.getRelayAssignmentAsUInt64()
                || IsNormallyOpen != other.IsNormallyOpen || !RelayPulseSettings.Equals(other.RelayPulseSettings))
            {
                result.HasEqualRelays = false;
            }
            return result;
        }

        public RelaysSettings() { }
        public RelaysSettings(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
