using System.Collections.Generic;

namespace SmartFrame.App.Module.IO
{
    /// <summary>
    /// Typed input pin. Every item of type T that a joined source publishes is kept in the input
    /// buffer (the newest MaxBufferSize items) before GotNewDataEvent reaches the module.
    /// </summary>
    public class TDataSink<T> : DataSink
    {
        /// <summary>
        /// Name of the owning module, for log output.
        /// </summary>
        public string module = string.Empty;

        private int maxBufferSize = 100;
        private RingBuffer<T> inputBuffer;
        private readonly List<DataSource> dataSources = new List<DataSource>();

        public TDataSink()
        {
            inputBuffer = new RingBuffer<T>(maxBufferSize);
            GotNewDataEvent += StoreNewData;
        }

        public override System.Type DataType => typeof(T);

        public int MaxBufferSize
        {
            get { return maxBufferSize; }
            set
            {
                if (maxBufferSize != value)
                {
                    maxBufferSize = value;
                    RingBuffer<T> oldBuffer = inputBuffer;
                    inputBuffer = new RingBuffer<T>(value);
                    oldBuffer.Dispose();
                }
            }
        }

        /// <summary>
        /// Setting a source records it, so DisconnectDataSourceObjects can part all of them.
        /// </summary>
        public override DataSource DataSourceObject
        {
            get { return base.DataSourceObject; }
            set
            {
                base.DataSourceObject = value;
                lock (dataSources)
                {
                    if (value != null && !dataSources.Contains(value))
                    {
                        dataSources.Add(value);
                        NrDataSources = dataSources.Count;
                    }
                }
            }
        }

        private void StoreNewData(object sender, DataEventArgs e)
        {
            if (e.NewData is T)
            {
                inputBuffer.add((T)e.NewData);
            }
        }

        /// <summary>
        /// True while received items are waiting in the input buffer.
        /// </summary>
        public override bool GetData()
        {
            return inputBuffer.BufferCount > 0;
        }

        public void ClearBuffer()
        {
            inputBuffer.clear();
        }

        /// <summary>
        /// Takes the oldest received item out of the input buffer; false when none is waiting
        /// (with wait, after waiting up to 100 ms for one).
        /// </summary>
        public bool ProvideData(ref T data, bool wait = false)
        {
            if (wait && inputBuffer.BufferCount == 0)
            {
                inputBuffer.WaitForNewData();
            }
            if (inputBuffer.BufferCount == 0)
            {
                return false;
            }
            data = inputBuffer.take();
            return true;
        }

        /// <summary>
        /// Parts this sink from every source it was joined to.
        /// </summary>
        public void DisconnectDataSourceObjects()
        {
            List<DataSource> sources;
            lock (dataSources)
            {
                sources = new List<DataSource>(dataSources);
                dataSources.Clear();
            }
            foreach (DataSource source in sources)
            {
                source.NewDataEvent -= OnNewDataEvent;
                source.RaisePinConnection();
            }
            base.DataSourceObject = null;
            NrDataSources = 0;
            RaisePinConnection();
        }
    }
}
