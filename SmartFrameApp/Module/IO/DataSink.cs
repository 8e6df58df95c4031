namespace SmartFrame.App.Module.IO
{
    /// <summary>
    /// Base for consumers that receive data from a DataSource and re-raise it as GotNewDataEvent.
    /// </summary>
    public abstract class DataSink : DataIO
    {
        /// <summary>
        /// Event which is raised if a new NodeData instance from the datasource is available.
        /// </summary>
        public event NewDataEventHandler GotNewDataEvent;

        /// <summary>
        /// Meant to be subscribed to a source's NewDataEvent. It re-raises the event with this sink
        /// as sender, so handlers see the sink, not the source.
        /// </summary>
        public void OnNewDataEvent(
            object sender,
            DataEventArgs e
            ) {
            this.GotNewDataEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Defaults to one source. Neither the count nor the maximum is checked against the other
        /// here.
        /// </summary>
        protected int maxNrDataSources = 1;
        protected int nrDataSources;

        /// <summary>
        /// Gets or sets the number of data sources.
        /// Specifies how many data sources are connected to this data sink.
        /// </summary>
        /// <value>The number of data sources.</value>
        public virtual int NrDataSources {
            get { return this.nrDataSources; }
            set { this.nrDataSources = value; }
        }

        /// <summary>
        /// Gets or sets the max nr data sources.
        /// Specifies the maximum numbers of concurrent connected input data sources
        /// </summary>
        /// <value>The max nr data sources.</value>
        public virtual int MaxNrDataSources {
            get { return this.maxNrDataSources; }
            set { this.maxNrDataSources = value; }
        }

        protected DataSource dataSourceObject = null;

        /// <summary>
        /// Gets or sets the data source object.
        /// </summary>
        /// <value>The data source object.</value>
        public virtual SmartFrame.App.Module.IO.DataSource DataSourceObject {
            get { return this.dataSourceObject; }
            set { this.dataSourceObject = value; }
        }

        /// <summary>
        /// Reads new data from its data source.
        /// </summary>
        public abstract bool GetData();
    }
}
