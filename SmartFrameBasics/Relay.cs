/*
 * A relay holds a position index and a state, and it raises property-change notifications only
 * when a setter receives a different value. It can be copied field by field.
 */
using System;

namespace SmartFrame.Basic {
    /// <summary>
    /// Relay class
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Index: {Index} State: {State}")]
    public class Relay : INotifyPropertyChangedImpl, ICloneable {
        private int index;

        private RelayStates state;

        /// <summary>
        /// The parameterless form uses index -1 and the UNDEFINED state.
        /// </summary>
        public Relay()
            : this(-1, RelayStates.UNDEFINED) {
        }

        public Relay(int index)
            : this(index, RelayStates.UNDEFINED) {
        }

        public Relay(int index, RelayStates state) {
            this.index = index;
            this.state = state;
        }

        public int Index {
            get {
                return this.index;
            }

            set {
                // Assigning the current value raises no notification.
                if (value != this.index) {
                    this.index = value;
                    NotifyPropertyChanged("Index");
                }
            }
        }

        public RelayStates State {
            get {
                return state;
            }

            set {
                if (value != this.state) {
                    state = value;
                    NotifyPropertyChanged("State");
                }
            }
        }

        #region ICloneable Members

        /// <summary>
        /// Clone the instance with shallow copy.
        /// </summary>
        /// <returns>Clone instance.</returns>
        public object Clone() {
            return this.CloneSpecific();
        }

        /// <summary>
        /// MemberwiseClone copies fields directly, so the copy's index and state match the original
        /// and no notifications are raised.
        /// </summary>
        public Relay CloneSpecific() {
            return this.MemberwiseClone() as Relay;
        }
        #endregion
    }
}
