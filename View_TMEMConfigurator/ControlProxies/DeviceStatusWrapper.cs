/*
 * Tracks one device's connection and data-flow status for data binding, and raises a change
 * notification from each setter only when the value actually changes. Liveness is computed, not
 * stored: IsAlive asks ThreadUtils.TimeoutOccured whether LastTick is more than 1200 old, so
 * updateTick and forceAliveCheck must raise "IsAlive" themselves. updateTick stamps a new tick and
 * marks data flow OK, while forceDataFlowAndFlagTimeout marks it NOT_OK. Leaving the OK data-flow
 * state clears the firmware configuration and the configured region, so both must be set again
 * after flow resumes.
 */
using SmartFrame.Basic;
using SmartFrame.Generic.ControlProxies;
using SmartFrame.WPF.Controls;
using System;
using static SmartFrame.WPF.Controls.DataFlowStateControl;

namespace SmartFrame.Modules.View.TMEMConfigurator.ControlProxies
{
    public class DeviceStatusWrapper : SmartFrame.Basic.INotifyPropertyChangedImpl
    {
        // DeviceProtocolkey (ConnectionID)
        int devicekey = -1;
        public int DeviceKey
        {
            get { return devicekey; }
            set
            {
                if (devicekey == value) return;
                devicekey = value;
                NotifyPropertyChanged("DeviceKey");
            }
        }

        string hmiName = string.Empty;
        public string HMIName
        {
            get { return hmiName; }
            set
            {
                // The new value must not be null, because Equals is called on it rather than on
                // the stored name.
                if (!value.Equals(hmiName))
                {
                    hmiName = value;
                    NotifyPropertyChanged("HMIName");
                }
            }
        }

        // Firmware configuration
        public int FWConfiguration { get; set; }
        public SensorFrequencyUtil.ConfigRegion SensorConfiguredForRegion { get; set; } = SensorFrequencyUtil.ConfigRegion.Unknown;

        CommunicationState state = CommunicationState.ERROR;
        DataFlowStateControl.DataFlowControlStates dataFlowState = DataFlowStateControl.DataFlowControlStates.NOT_OK;
        /// <summary>
        /// Starts at int.MinValue, the lowest possible tick, until the first updateTick.
        /// </summary>
        int lastTick = -0x7fffffff - 1;
        protected static int CommunicationErrorThreashold = 500;

        public CommunicationState State
        {
            get { return state; }
            set
            {
                if (state != value)
                {
                    state = value;
                    NotifyPropertyChanged("State");
                }
            }
        }

        public DataFlowStateControl.DataFlowControlStates DataFlowState
        {
            get { return dataFlowState; }
            set
            {
                if (value != dataFlowState)
                {
                    dataFlowState = value;
                    // Any state other than OK resets the firmware data, so stale configuration is
                    // not shown for a device whose data flow has stopped.
                    if (dataFlowState != DataFlowStateControl.DataFlowControlStates.OK)
                    {
                        FWConfiguration = 0;
                        SensorConfiguredForRegion = SensorFrequencyUtil.ConfigRegion.Unknown;
                    }

                    NotifyPropertyChanged("DataFlowState");
                }
            }
        }


        public bool IsAlive
        {
            get
            {
                // Has no backing field or setter, so bindings learn of changes only through the
                // explicit "IsAlive" notifications.
                return (!ThreadUtils.TimeoutOccured(LastTick, 1200));
            }
        }

        public int LastTick
        {
            get { return lastTick; }
            set
            {
                if (lastTick != value)
                {
                    lastTick = value;
                    NotifyPropertyChanged("LastTick");
                }
            }
        }

        public void updateTick(int at)
        {
            // Stores the tick 200 ahead of the given one; for example, updateTick(10000) stores
            // 10200, which extends the window before IsAlive turns false.
            LastTick = at + 200;
            // Notifies only if the state was not already OK, and leaves FWConfiguration and the
            // region as they are.
            DataFlowState = DataFlowStateControl.DataFlowControlStates.OK;
            NotifyPropertyChanged("IsAlive");
        }

        /// <summary>
        /// Re-raises both notifications without changing any value, so views re-evaluate IsAlive as
        /// time passes.
        /// </summary>
        public void forceAliveCheck()
        {
            NotifyPropertyChanged("LastTick");
            NotifyPropertyChanged("IsAlive");
        }

        public virtual void forceDataFlowAndFlagTimeout()
        {
            DataFlowState = DataFlowStateControl.DataFlowControlStates.NOT_OK;
        }
    }
}
