namespace SmartFrame.App.Module.IO
{
    /// <summary>
    /// Typed output pin. InsertData keeps the item in the output buffer (the newest MaxBufferSize
    /// items) and hands it to every joined sink through NewDataEvent.
    /// </summary>
    public class TDataSource<T> : DataSource
    {
        /// <summary>
        /// Name of the owning module, for log output.
        /// </summary>
        public string module = string.Empty;

        private int maxBufferSize = 100;
        private RingBuffer<T> outputBuffer;

        public TDataSource()
        {
            outputBuffer = new RingBuffer<T>(maxBufferSize);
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
                    UpdateOutputBuffer();
                }
            }
        }

        public override object OutputBuffer => outputBuffer;

        /// <summary>
        /// Rebuilds the output buffer with MaxBufferSize, keeping the newest items.
        /// </summary>
        public override void UpdateOutputBuffer()
        {
            RingBuffer<T> newBuffer = new RingBuffer<T>(maxBufferSize);
            RingBuffer<T> oldBuffer = outputBuffer;
            for (int i = 0; i < oldBuffer.BufferCount; i++)
            {
                newBuffer.add(oldBuffer.peakAt(i));
            }
            outputBuffer = newBuffer;
            oldBuffer.Dispose();
        }

        /// <summary>
        /// Publishes the item as new data; returns 1 when a joined sink answered that the item
        /// completed a frame (SyncAwnserType.NewFrame), else 0.
        /// </summary>
        public int InsertData(T data)
        {
            return InsertData(data, SyncType.NewData);
        }

        public int InsertData(T data, SyncType syncType)
        {
            outputBuffer.add(data);
            DataEventArgs e = new DataEventArgs(data, syncType);
            RaiseNewDataEvent(e);
            return e.SyncAwnser == SyncAwnserType.NewFrame ? 1 : 0;
        }
    }
}
