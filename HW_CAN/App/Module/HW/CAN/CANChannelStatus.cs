/*
 * Holds the bindable status of one CAN channel (index, connection state, name and timing) and
 * raises a change notification through NotifyPropertyChanged with the property's name. Index and
 * Timing notify only when the value changes.
 */
using System;
using SmartFrame.Basic;
using SmartFrame.App.Forms.Connection;
using Peak.Can.Basic;

namespace SmartFrame.App.Module.HW.CAN
{
    public class CANChannelStatus : INotifyPropertyChangedImpl
    {
        /// <summary>
        /// -1 marks a channel with no index assigned yet.
        /// </summary>
        private int index = -1;
        public int Index
        {
            get
            {
                return index;
            }

            set
            {
                if(index != value)
                {
                    index = value;
                    NotifyPropertyChanged("Index");
                }
            }
        }

        private ConnectionState state;
        public ConnectionState State
        {
            get
            {
                return state;
            }
            set
            {
                // Notifies on every assignment, even when the state is unchanged, unlike Index and
                // Timing.
                state = value;
                NotifyPropertyChanged("State");
            }
        }

        private string name;
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                NotifyPropertyChanged("Name");
            }
        }

        private CANTiming timing;
        public CANTiming Timing
        {
            get
            {
                return timing;
            }
            set
            {
                // Uses != on CANTiming, so whether an equal timing suppresses the notification
                // depends on how that type defines the operator.
                if(this.timing != value)
                {
                    timing = value;
                    NotifyPropertyChanged("Timing");
                }
            }
        }

    }
}
