/*
 * Moves data between raw byte frames and framework data items in both directions. A consume thread
 * takes frames from the RX ring buffer and checks each one as a REST header plus body. It converts
 * each accepted frame with ConvertRESTMsg and passes the results to ReceiveFrameworkData.
 * SendFrameworkData turns an item into REST messages through ConvertSFDataData and queues their
 * bytes, which a send thread passes to SendToHardware. Both threads share the cancel flag, the
 * buffers and the counters: startOperating must run before data moves, and stopOperating or
 * Dispose ends them, aborting any that outlast two seconds.
 */
using SmartFrame.App.Manager;
using SmartFrame.App.Module.IO.Protocol;
using SmartFrame.Basic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace SmartFrame.App.Module.IO
{
    public class RESTProtocolAdapter : IProtocolAdapter<byte[], byte[], SFDataItem>, IDisposable
    {

        /// <summary>
        /// No CRC check is made here, so both CRC counters always report zero.
        /// </summary>
        public uint RXHeaderCRCErrorCount { get { return 0; } }

        public uint RXBodyCRCErrorCount { get { return 0; } }

        /// <summary>
        /// RX errors are the conversion failures counted by HandleMessage.
        /// </summary>
        public uint RXErrorMessages { get { return RXCANDataErrorCount; } }

        public uint RXCANDataErrorCount { get; private set; }

        public uint RXValidMessages { get; private set; }

        public uint RXErrorRatio { get { return RS485LegacyProtocolAdapter.calcErrorRatio(RXErrorMessages, RXValidMessages); } }

        public uint TXErrorMessages { get; private set; }

        public uint TXValidMessages { get; private set; }

        public uint TXErrorRatio { get { return RS485LegacyProtocolAdapter.calcErrorRatio(TXErrorMessages, TXValidMessages); } }

        /// <summary>
        /// Each RX element is a whole frame, not a byte, so one buffered element is enough for
        /// sync().
        /// </summary>
        public int BytesNeededForSync { get { return 1; } }

        /// <summary>
        /// Each element is one complete frame. It is null when built with a non-positive size, and
        /// WaitForMsg then returns null at once.
        /// </summary>
        public RingBuffer<byte[]> RXBuffer { get; set; }

        public int TXBufferCount { get { return TXBuffer?.BufferCount ?? 0; } }

        public int TXBufferSize { get { return TXBuffer?.BufferSize ?? 0; } }

        public ReceiveDataDelegate<SFDataItem> ReceiveFrameworkData { get; set; }

        public SendDataDelegate<byte[]> SendToHardware { get; set; }

        /// <summary>
        /// A null or empty list from this converter is counted as an RX error, not as a valid
        /// message.
        /// </summary>
        public delegate List<SFDataItem> REST2SFData(RESTProtocolMessage msg);

        public REST2SFData ConvertRESTMsg { get; set; }

        /// <summary>
        /// One framework item may yield several REST messages, each queued as its own frame.
        /// </summary>
        public delegate List<RESTProtocolMessage> SFData2REST(SFDataItem sfData);

        public SFData2REST ConvertSFDataData { get; set; }

        private RingBuffer<byte[]> TXBuffer { get; set; }

        /// <summary>
        /// If set to true, cease processing asap
        /// </summary>
        private bool cancel { get; set; }

        private Thread ConsumeThread { get; set; }

        private Thread TXThread { get; set; }

        private int LastRXTimestamp { get; set; } = int.MinValue;

        /// <summary>
        /// Starts at 1 and is overwritten by the version of each accepted header.
        /// </summary>
        public byte ProtocolVersion { get; private set; } = 1;

        /// <summary>
        /// Stamped onto every parsed header; stays -1 until a caller sets it.
        /// </summary>
        public int Channel { get; set; } = -1;

        public class RESTProtocolMessage : ProtocolMessage
        {

            /// <summary>
            /// Returns null when the base header is not a RESTProtocolHeader.
            /// </summary>
            public new RESTProtocolHeader Header { get => base.Header as RESTProtocolHeader; set => base.Header = value; }

            public static RESTProtocolMessage Create(RESTDataItem item)
            {
                RESTProtocolHeader header = RESTProtocolHeader.Create(item.Data);

                if (null == header)
                    return null;

                // The body is built from the bytes that follow HeaderLength.
                IProtocolBody body = RESTProtocolBody.Create(item.Data.Skip((int)header.HeaderLength));

                return RESTProtocolMessage.Create(header, body);
            }

            public static RESTProtocolMessage Create(ProtocolHeader header, IProtocolBody body)
            {
                // Returns null instead of throwing when either part is not a REST type.
                if (false == (header is RESTProtocolHeader) || false == (body is RESTProtocolBody))
                    return null;

                return new RESTProtocolMessage(header as RESTProtocolHeader, body as RESTProtocolBody);
            }

            internal RESTProtocolMessage(RESTProtocolHeader header, RESTProtocolBody body)
            {
                Header = header;
                Body = body;
            }
        }

        /// <summary>
        /// Serializes start and stop. startOperating calls stopOperating while holding it, which
        /// works because C# locks are reentrant.
        /// </summary>
        private object startstopGate = new object();

        public RESTProtocolAdapter(int rxBufferSize, int txBufferSize)
        {
            // A non-positive size leaves that buffer null. Every use goes through ?., so that
            // direction just does nothing.
            TXBuffer = 0 < txBufferSize ? new RingBuffer<byte[]>(txBufferSize) : null;
            RXBuffer = 0 < rxBufferSize ? new RingBuffer<byte[]>(rxBufferSize) : null;
        }

        /// <summary>
        /// The adapter takes ownership of these buffers: Dispose disposes them.
        /// </summary>
        public RESTProtocolAdapter(RingBuffer<byte[]> rxBuffer, RingBuffer<byte[]> txBuffer)
        {
            RXBuffer = rxBuffer;
            TXBuffer = txBuffer;
        }

        public void Dispose()
        {
            // The threads are stopped before the buffers are disposed, so no thread is left
            // waiting on a disposed buffer.
            stopOperating();

            Thread.Yield();

            TXBuffer?.Dispose();
            TXBuffer = null;

            RXBuffer?.Dispose();
            RXBuffer = null;

            SendToHardware = null;
            ReceiveFrameworkData = null;
        }

        /// <summary>
        /// Blocks until a frame exists, then scans from the oldest and returns the first valid one.
        /// msgToPurge counts every frame examined, including the returned one. For example, frames
        /// [bad pattern, valid] give msgToPurge 2 and the second frame's message; if every frame is
        /// invalid, it returns null with msgToPurge equal to the count.
        /// </summary>
        private RESTProtocolMessage WaitForMsg(out int msgToPurge)
        {
            msgToPurge = 0;

            if (null == RXBuffer)
                return null;

            // Also returns when cancel is set or the buffer is disposed, so the scan may find
            // nothing.
            waitForRXBufferCount(1);

            try
            {

                // If RXBuffer becomes null during Dispose, the lifted comparison is false and the
                // loop ends.
                while (msgToPurge < RXBuffer?.BufferCount)
                {
                    // Reads without removing; frames are removed only by the caller's purge.
                    byte[] stuff = RXBuffer?.peakAt(msgToPurge);

                    if (null != stuff)
                    {
                        // str is set only on rejection. The finally block logs it even on
                        // continue, so each rejected frame writes one error entry.
                        var str = string.Empty;

                        try
                        {
                            if (false == RESTProtocolHeader.IsStartPattern(stuff))
                            {
                                str = string.Format("Invalid REST Header pattern for: {0}", string.Join(",", stuff.Take(4).Select(x => x.ToString("X2"))));
                                ++msgToPurge;
                                continue;
                            }

                            if (false == RESTProtocolHeader.IsSupportedVersion(stuff) && !cancel)
                            {
                                str = string.Format("Unknown REST Protocol Version: {0}.{1}", stuff[5], stuff[6]);
                                ++msgToPurge;
                                continue;
                            }

                            RESTProtocolHeader header = RESTProtocolHeader.Create(stuff);
                            if (null == header)
                            {
                                str = string.Format("Header invalid REST Header for: {0}", string.Join(",", stuff.Take(17).Select(x => x.ToString("X2"))));
                                ++msgToPurge;
                                continue;
                            }

                            ProtocolVersion = header.ProtocolVersion;
                            header.Channel = Channel;

                            // The body is sliced from the frame at HeaderLength.
                            RESTProtocolBody body = RESTProtocolBody.Create(stuff.Skip((int)header.HeaderLength));

                            // A length mismatch rejects the frame, for example a header claiming
                            // 10 payload bytes when only 8 follow.
                            if (body.Payload.Count != header.PayloadLength)
                            {
                                str = string.Format("Invalid REST Payload for: Header <{0}>", header.ToString());
                                ++msgToPurge;
                                continue;
                            }

                            // The accepted frame is counted too, so the caller purges it along
                            // with the rejected ones before it.
                            ++msgToPurge;

                            return RESTProtocolMessage.Create(header, body);
                        }
                        finally
                        {
                            if (false == string.IsNullOrWhiteSpace(str))
                                LogFileManager.Instance.WriteToLogFile(str, SwitchLevel.Error, true);
                        }
                    }
                    // A null slot is skipped and still counted for purging.
                    ++msgToPurge;
                }
            }
            catch
            {
                // The frame that failed to parse is counted too, so it gets purged with the rest.
                ++msgToPurge;
            }
            return null;
        }

        /// <summary>
        /// Only RESTMsg bodies are converted. A null message or body maps to Undefined and counts
        /// as an RX error. The valid count rises once per message, not per item, and delivery stops
        /// as soon as cancel is set partway through the list.
        /// </summary>
        private void HandleMessage(RESTProtocolMessage msg)
        {
            List<SFDataItem> FrameworkMsgs = ApplicationProtocolType.RESTMsg == (msg?.Body?.ApplicationProtocolType ?? ApplicationProtocolType.Undefined)
                ? ConvertRESTMsg?.Invoke(msg)
                : null;

            if (null == FrameworkMsgs || 0 == FrameworkMsgs.Count)
            {
                RXCANDataErrorCount++;
                return;
            }

            RXValidMessages++;

            if (null != ReceiveFrameworkData)
                foreach (SFDataItem item in FrameworkMsgs)
                    if (!cancel)
                        ReceiveFrameworkData?.Invoke(item);
        }

        /// <summary>
        /// Purging comes before handling, so examined frames leave the buffer before the callbacks
        /// run. A ThreadAbortException from stopOperating ends the thread quietly.
        /// </summary>
        private void consumeData()
        {
            try
            {
                while (!cancel)
                {
                    int msgToPurge;
                    RESTProtocolMessage msg = WaitForMsg(out msgToPurge);
                    RXBuffer?.purge(msgToPurge);
                    if (null != msg)
                        HandleMessage(msg);
                }
            }
            catch (ThreadAbortException)
            {
            }
        }

        /// <summary>
        /// Only queues bytes; the send thread transmits them. If TXBuffer is null, the frames are
        /// dropped.
        /// </summary>
        public void SendFrameworkData(SFDataItem data)
        {
            if (null == data)
                return;

            List<RESTProtocolMessage> messages = ConvertSFDataData?.Invoke(data);

            if (null!= messages)
                foreach (RESTProtocolMessage msg in messages)
                    TXBuffer?.add(msg.convertToByteList(false, false).ToArray());
        }

        /// <summary>
        /// take yields null when the queue is empty, and the loop then blocks until new data. A
        /// missing SendToHardware counts as a TX error.
        /// </summary>
        private void sendData()
        {
            try
            {
                while (!cancel)
                {
                    byte[] buffer = TXBuffer?.take();

                    bool noReceiveData = ThreadUtils.TimeoutOccured(LastRXTimestamp, 20);

                    if (null == buffer)
                        TXBuffer?.WaitForNewData();
                    else if (!(SendToHardware?.Invoke(buffer) ?? false))
                        TXErrorMessages++;
                    else
                        TXValidMessages++;
                }
            }
            catch (ThreadAbortException)
            {
            }
        }

        /// <summary>
        /// Loops because a wakeup may add no data, for example the SignalNewData calls made on
        /// start and stop.
        /// </summary>
        private void waitForBufferCount<T>(RingBuffer<T> buffer, int count)
        {
            while (!cancel && null != buffer && !buffer.IsDisposed && buffer.BufferCount < count)
                buffer.WaitForNewData();
        }

        private void waitForTXBufferCount(int count)
        {
            waitForBufferCount(TXBuffer, count);
        }

        private void waitForRXBufferCount(int count)
        {
            waitForBufferCount(RXBuffer, count);
        }

        /// <summary>
        /// Ends any running threads and wakes blocked waiters first. cancel must be cleared before
        /// the threads start, or they would exit at once; reset also drops old frames and counters.
        /// </summary>
        public void startOperating()
        {
            lock (startstopGate)
            {
                stopOperating();

                RXBuffer?.SignalNewData();
                TXBuffer?.SignalNewData();

                cancel = false;

                reset();

                ConsumeThread = new Thread(consumeData) { Name = "REST Consume Thread" };
                ConsumeThread.Start();

                TXThread = new Thread(sendData) { Name = "REST Send Thread" };
                TXThread.Start();
            }
        }

        /// <summary>
        /// Sets cancel, then every 10 ms resets and signals both buffers to wake blocked threads,
        /// for up to 2000 ms. Threads still alive after that are aborted.
        /// </summary>
        public void stopOperating()
        {
           lock (startstopGate)
            {
                cancel = true;

                long abortTime = Environment.TickCount + 2000; // 2 seconds to abort all threads
                while (((ConsumeThread?.IsAlive ?? false) || (TXThread?.IsAlive ?? false)) && Environment.TickCount < abortTime)
                {
                    cancel = true;

                    reset();

                    RXBuffer?.SignalNewData();
                    TXBuffer?.SignalNewData();

                    Thread.Sleep(10);
                }

                // Walk the threads and terminate each one
                if (ConsumeThread?.IsAlive ?? false)
                    ConsumeThread.Abort();

                if (TXThread?.IsAlive ?? false)
                    TXThread.Abort();

                // Clearing the references lets startOperating create fresh threads.
                ConsumeThread = TXThread = null;
            }
        }

        /// <summary>
        /// Discards both queues along with all counters.
        /// </summary>
        public void reset()
        {
            RXBuffer?.clear();
            RXCANDataErrorCount = 0;
            RXValidMessages = 0;

            TXBuffer?.clear();
            TXErrorMessages = TXValidMessages = 0;
        }

        /// <summary>
        /// False when RXBuffer is null, because null &gt;= 1 evaluates to false.
        /// </summary>
        public bool sync()
        {
            return RXBuffer?.BufferCount >= BytesNeededForSync;
        }

        /// <summary>
        /// Drops pending outgoing frames; the counters are left unchanged.
        /// </summary>
        public void clearTXBuffer()
        {
            TXBuffer?.clear();
        }
    }
}
