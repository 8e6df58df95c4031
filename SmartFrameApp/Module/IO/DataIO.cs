using System;

namespace SmartFrame.App.Module.IO
{
    /// <summary>
    /// Common base for data sources and sinks. It holds a name and an event for pin changes.
    /// </summary>
    public abstract class DataIO
    {
        string _name = String.Empty;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name {
            get {
                // A null or empty name falls back to the name of DataType.
                if (!String.IsNullOrEmpty(this._name)) {
                    return this._name;
                }
                return DataType.ToString();
            }
            set { this._name = value; }
        }


        /// <summary>
        /// Event which will be raised when pins are added or removed
        /// </summary>
        public event PinConnectionEventHandler PinConnectionEvent;

        public void RaisePinConnection() {
            // Pin connection events always carry DataEventArgs with null data.
            this.PinConnectionEvent?.Invoke(this, new DataEventArgs(null));
        }

        /// <summary>
        /// Gets the type of the data arrays (which is provided or required).
        /// </summary>
        /// <value>The type of the data array.</value>
        public abstract Type DataType { get; }
    }
}
