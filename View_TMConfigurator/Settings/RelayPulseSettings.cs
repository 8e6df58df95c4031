/*
 * Holds the pulse timing for one relay in integer back values, in slots 2, 3, 4, 241 and 242. Each
 * slot is exposed twice: as a float in seconds scaled by timeScale, and as the raw device integer.
 * Both views of a slot read and write the same stored integer. Both also raise change notification
 * under the seconds property name, so a view bound to seconds refreshes whichever side is edited.
 * The curve type is stored separately through GetValue/SetValue. Legacy streams are read in the
 * serialization constructor, and GetObjectData writes the raw integers back under the same keys.
 */
using System;
using System.Runtime.Serialization;
using SmartFrame.App.Settings;

namespace SmartFrame.Modules.View.TMConfigurator.Settings
{
    [Serializable]
    public class RelayPulseSettings: IntegerBackSettings, IEquatable<RelayPulseSettings>
    {
        /// <summary>
        /// Seconds per device integer step, used by every float property below. It also sets their
        /// change threshold of 0.9 steps, which is 0.09 s.
        /// </summary>
        const float timeScale = 0.1f;

        /// <summary>
        /// TMIBSimulationUp and TMIBSimulationDown have the explicit values 10 and 11, so their
        /// stored numbers do not depend on the first three members.
        /// </summary>
        public enum PulseCurveTypes
        {
            SinglePulse,
            MultiPulse,
            HoldingPulse,
            TMIBSimulationUp = 10,
            TMIBSimulationDown =11
        };

        public PulseCurveTypes PulseCurveType
        {
            get { return GetValue(() => PulseCurveTypes.SinglePulse); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Relay activation time in seconds
        /// </summary>
        public float PulseDuration
        {
            get { return GetFloatFromInt(2, timeScale); }
            set
            {
                // A new value is stored only if it differs from the current one by more than 0.09
                // s. Starting from 1.0, setting 1.05 is ignored and setting 1.1 is saved.
                // Differences smaller than one step therefore neither rewrite slot 2 nor raise a
                // notification.
                if (Math.Abs(PulseDuration - value) > timeScale * 0.9f)
                {
                    SaveFloatAsInt(value, timeScale, 2);
                    NotifyPropertyChanged("PulseDuration");
                }
            }
        }
        /// <summary>
        /// Length of a complete pulse period in seconds
        /// </summary>
        public float PulsePeriod
        {
            get { return GetFloatFromInt(3, timeScale); }
            set
            {
                if (Math.Abs(PulsePeriod - value) > timeScale * 0.9f)
                {
                    SaveFloatAsInt(value, timeScale, 3);
                    NotifyPropertyChanged("PulsePeriod");
                }
            }
        }
        /// <summary>
        /// Absence time of a relay between two relay pulses
        /// </summary>
        public float PulseDelay
        {
            get { return GetFloatFromInt(4, timeScale); }
            set
            {
                if (Math.Abs(PulseDelay - value) > timeScale * 0.9f)
                {
                    SaveFloatAsInt(value, timeScale, 4);
                    NotifyPropertyChanged("PulseDelay");
                }
            }
        }

        /// <summary>
        /// Relay Activation between eventmark in seconds.
        /// </summary>
        public float Delay
        {
            // Slot 241 is written to and read from the stream under the key PulsePeriodBeginning,
            // not Delay.
            get { return GetFloatFromInt(241, timeScale); }
            set
            {
                if (Math.Abs(Delay - value) > timeScale * 0.9f)
                {
                    SaveFloatAsInt(value, timeScale, 241);
                    NotifyPropertyChanged("Delay");
                }
            }
        }
        /// <summary>
        /// Relay Activation after eventmark in seconds.
        /// </summary>
        public float Extension
        {
            // Slot 242 is written to and read from the stream under the key PulseExtension.
            get { return GetFloatFromInt(242, timeScale); }
            set
            {
                if (Math.Abs(Extension - value) > timeScale * 0.9f)
                {
                    SaveFloatAsInt(value, timeScale, 242);
                    NotifyPropertyChanged("Extension");
                }
            }
        }

        /// <summary>
        /// Raw integer in slot 2, the same value PulseDuration scales. Any change to the integer is
        /// stored. The notification uses "PulseDuration", so views bound to the seconds value
        /// update too.
        /// </summary>
        public int DevicePulseDuration
        {
            get { return GetBackValue(2); }
            set
            {
                if (Math.Abs(DevicePulseDuration - value) > 0)
                {
                    SetBackValue(2, value);
                    NotifyPropertyChanged("PulseDuration");
                }
            }
        }

        public int DevicePulsePeriod
        {
            get { return GetBackValue(3); }
            set
            {
                if (Math.Abs(DevicePulsePeriod - value) > 0)
                {
                    SetBackValue(3, value);
                    NotifyPropertyChanged("PulsePeriod");
                }
            }
        }

        public int DevicePulseDelay
        {
            get { return GetBackValue(4); }
            set
            {
                if (Math.Abs(DevicePulseDelay - value) > 0)
                {
                    SetBackValue(4, value);
                    NotifyPropertyChanged("PulseDelay");
                }
            }
        }

        public int DeviceDelay
        {
            get { return GetBackValue(241); }
            set
            {
                if (Math.Abs(DeviceDelay - value) > 0)
                {
                    SetBackValue(241, value);
                    NotifyPropertyChanged("Delay");
                }
            }
        }

        public int DeviceExtension
        {
            get { return GetBackValue(242); }
            set
            {
                if (Math.Abs(DeviceExtension - value) > 0)
                {
                    SetBackValue(242, value);
                    NotifyPropertyChanged("Extension");
                }
            }
        }

        /// <summary>
        /// Sets the curve type explicitly. The slots are left to whatever the base class provides.
        /// </summary>
        public RelayPulseSettings()
        {
            PulseCurveType = PulseCurveTypes.SinglePulse;
        }

        /// <summary>
        /// The parameterless constructor runs first, so the curve type is SinglePulse. Only the
        /// pulse duration is taken from the arguments.
        /// </summary>
        public RelayPulseSettings(float relayHoldTimeIntervall, bool isActive)
            : this()
        {
            PulseDuration = relayHoldTimeIntervall;
        }

        public RelayPulseSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Any exception while reading is swallowed. Values read before it stay in place, and
            // the rest keep their defaults.
            try
            {
                // isOldPersistence comes from the base class. Only then are the legacy keys read,
                // as raw integers written straight into the slots.
                if (isOldPersistence)
                {
                    PulseCurveType = (PulseCurveTypes)info.GetValue("PulseCurveType", typeof(PulseCurveTypes));
                    SetBackValue(2, info.GetInt32("PulseDuration"));
                    SetBackValue(3, info.GetInt32("PulsePeriod"));
                    SetBackValue(4, info.GetInt32("PulseDelay"));
                    // PulsePeriodBeginning and PulseExtension are read only when the stream holds
                    // more than four entries. Otherwise slots 241 and 242 keep their defaults.
                    if (info.MemberCount > 4) //compatible with old versions
                    {
                        SetBackValue(241, info.GetInt32("PulsePeriodBeginning"));
                        SetBackValue(242, info.GetInt32("PulseExtension"));
                    }
                }
            }
            catch
            {
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // Writes the raw integers, not seconds, under the same keys the serialization
            // constructor reads.
            info.AddValue("PulseCurveType", PulseCurveType, typeof(PulseCurveTypes));
            info.AddValue("PulseDuration", GetBackValue(2));
            info.AddValue("PulsePeriod", GetBackValue(3));
            info.AddValue("PulseDelay", GetBackValue(4));

            info.AddValue("PulsePeriodBeginning", GetBackValue(241));
            info.AddValue("PulseExtension", GetBackValue(242));
        }

        /// <summary>
        /// Equal based on the integer representation only!
        /// </summary>
        public bool Equals(RelayPulseSettings other)
        {
            // Compares the five integer slots and the curve type. The float properties are not
            // compared themselves.
            return
                GetBackValue(2) == other.GetBackValue(2) &&
                GetBackValue(3) == other.GetBackValue(3) &&
                GetBackValue(4) == other.GetBackValue(4) &&
                GetBackValue(241) == other.GetBackValue(241) &&
                GetBackValue(242) == other.GetBackValue(242) &&
                PulseCurveType == other.PulseCurveType;
        }
    }
}
