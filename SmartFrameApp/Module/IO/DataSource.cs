namespace SmartFrame.App.Module.IO
{
    /// <summary>
    /// Base for producers that publish new data to subscribers through NewDataEvent.
    /// </summary>
    public abstract class DataSource : DataIO
    {
        /// <summary>
        /// The event, which indicates, that new data is available.
        /// </summary>
        public event NewDataEventHandler NewDataEvent;

        /// <summary>
        /// Raises the new data event.
        /// </summary>
        public void RaiseNewDataEvent(DataEventArgs e) {
            this.NewDataEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the new data event e.
        /// </summary>
        public void RaiseNewDataEvent(DataEventArgs e, object newData) {
            // Sets NewData on the caller's own args instance before raising, so anyone holding
            // that instance sees the new value.
            e.NewData = newData;
            this.RaiseNewDataEvent(e);
        }

        /// <summary>
        /// Gets the output buffer.
        /// </summary>
        /// <value>The output buffer.</value>
        public abstract object OutputBuffer { get; }

        /// <summary>
        /// Updates the output buffer.
        /// </summary>
        public abstract void UpdateOutputBuffer();
    }
}
