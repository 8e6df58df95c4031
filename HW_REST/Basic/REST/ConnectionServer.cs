/*
 * Sends REST requests from raw protocol frames over HTTP and feeds the HTTP responses back to
 * registered receivers as protocol frames. SendDataRequest turns a frame into a request payload
 * through GetRequest, waits for a free slot, starts the request and records the task in
 * openRequests. A background thread started by Start runs MonitoringLoop, which takes each
 * finished task out of openRequests, rebuilds a frame with getResponse and passes it to the
 * receiver registered under that client's key. Stop clears IsActive, cancels the pending tasks and
 * joins that thread.
 */
using SmartFrame.Basic.HttpClient.Implementation;
using SmartFrame.Basic.HttpClient.Interfaces;
using SmartFrame.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IRequestPayload = SmartFrame.Basic.HttpClient.Interfaces.IRequestPayload;

namespace SmartFrame.Basic.REST
{
    public class ConnectionServer : UDTClientManager, IUATRequester, INotifyAlive, IDisposable
    {
        internal const int MaxNbOfConcurentTasks = 32;
        internal const int MaxNbOfConcurentClientTasks = 16;

        /// <summary>
        /// Created by InitRequester; used to start every request.
        /// </summary>
        IHttpClient requester;
        /// <summary>
        /// Maps each in-flight request task to its client key and its own cancellation source. It
        /// is guarded by locking the dictionary itself. An entry is removed, and its source and
        /// task disposed, either by MonitoringLoop or by cancelPendingTasks.
        /// </summary>
        Dictionary<Task<HttpResponseMessage>, Tuple<uint, CancellationTokenSource>> openRequests = new Dictionary<Task<HttpResponseMessage>, Tuple<uint, CancellationTokenSource>>();
        /// <summary>
        /// Held while a request is started and during cancelPendingTasks, so no new entry can be
        /// added while the pending ones are being cancelled.
        /// </summary>
        object requesterGate = new object();
        Thread receiving = null;

        internal static uint GetKey(IPEndPoint endPoint)
            => HMIConverter.Int2Uint(endPoint.GetHashCode(), 0);
        public bool IsActive { get; private set; } = false;
        /// <summary>
        /// Returns a copy of the keys taken under the lock, so callers can wait on or iterate the
        /// tasks without holding the lock.
        /// </summary>
        Task<HttpResponseMessage>[] activeTasks
        {
            get
            {
                lock (openRequests)
                {
                    return openRequests.Keys.ToArray();
                }
            }
        }

        /// <summary>
        /// Returns null instead of a half-built instance. If either init step fails or throws, the
        /// new object is disposed first.
        /// </summary>
        public static ConnectionServer Create()
        {
            ConnectionServer ret = null;
            try
            {
                ret = new ConnectionServer();
                if (!ret.InitReceiver() || !ret.InitRequester())
                {
                    ret.Dispose();
                    return null;
                }
            }
            catch { ret?.Dispose(); ret = null; }
            return ret;
        }
        public static string httpBase => "http://";
        public static string GetUrl(IPEndPoint to, string path, string section)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return string.Format("{0}{1}/{2}", httpBase, to.Address.ToString(), section);
            }
            return string.Format("{0}{1}/{2}/{3}", httpBase, to.Address.ToString(), path, section);
        }
        /// <summary>
        /// Parses the header from the start of data and the body from the bytes after HeaderLength.
        /// A failed header cast or any exception while building the message yields null.
        /// </summary>
        public static IRequestPayload GetRequest(byte[] data, int nbBytes, App.Forms.Connection.IRESTClient client)
        {
            App.Module.IO.Protocol.RESTProtocolHeader h = App.Module.IO.Protocol.RESTProtocolHeader.Create(data) as App.Module.IO.Protocol.RESTProtocolHeader;
            if (null == h) { return null; }
            try
            {
                App.Module.IO.RESTProtocolAdapter.RESTProtocolMessage m =
                    App.Module.IO.RESTProtocolAdapter.RESTProtocolMessage.Create(
                        h, App.Module.IO.Protocol.RESTProtocolBody.Create(data.Skip(h.HeaderLength)));
                return GetRequest(m, client);
            }
            catch { }
            return null;
        }
        public static IRequestPayload GetRequest(App.Module.IO.RESTProtocolAdapter.RESTProtocolMessage msg, App.Forms.Connection.IRESTClient client)
        {
            if (null == msg?.Header) { return null; }
            var body = msg.Body as App.Module.IO.Protocol.RESTProtocolBody;
            // Rejects a frame whose header declares more payload bytes than the body actually
            // holds.
            if (null == body || msg.Header.PayloadLength > body.Payload.Count) { return null; }

            // Port 0 is used because GetUrl reads only the address.
            IPEndPoint where = new IPEndPoint(client.NetworkAddress.AsIPAddress, 0);

            RequestPayload reqPayload;
            try
            {
                reqPayload = new RequestPayload
                {
                    Url = GetUrl(where, client.Path, msg.Header.Section),
                    RequestType = msg.Header.Type,
                    ContentJson = body.Content,
                    Headers = new RequestHeaders()
                };
                var authorization = BasicAuthorization.Create(client.UserName, client.Password);
                // When BasicAuthorization.Create returns null, an empty Authorization value is
                // sent.
                reqPayload.Headers.Authorization = authorization?.Text ?? string.Empty;
                reqPayload.Headers.UserAgent = new CurlAgent().Text;
                reqPayload.Headers.CustomHeaders = new List<KeyValuePair<string, string>>();
            }
            catch { reqPayload = null; }

            return reqPayload;
        }
        /// <summary>
        /// Returns 0 when the server is inactive, has no requester, or context is not an
        /// IRESTClientConnection. Otherwise it returns nbBytes, even if no request could be built
        /// or starting it threw. The call blocks, polling every 50 ms, until both the per-client
        /// and the global limits leave room.
        /// </summary>
        public int SendDataRequest(byte[] data, int nbBytes, object context)
        {
            if (!IsActive || null == requester || !(context is App.Forms.Connection.IRESTClientConnection client)) { return 0; }
            uint uniqueKey = Modules.HW.REST.RESTClient.GetKey(client.NetworkAddress.AsIPAddress);

            // only n concurent requests
            while (IsActive)
            {
                lock (openRequests)
                {
                    // Cancelled entries are not counted. A client with 16 live requests waits
                    // here, while other clients are not held by this check.
                    if (openRequests.Values.Count(rD => rD.Item1 == uniqueKey && !rD.Item2.IsCancellationRequested) < MaxNbOfConcurentClientTasks) { break; }
                }
                Thread.Sleep(50);
            }

            try
            {
                lock (requesterGate)
                {
                    // The global wait runs inside requesterGate, so only one sender at a time can
                    // be waiting for one of the 32 slots or starting a request.
                    while (IsActive && activeTasks.Length >= MaxNbOfConcurentTasks) { Thread.Sleep(50); }
                    IRequestPayload requestPayload = IsActive ? GetRequest(data, nbBytes, client) : null;
                    if (null != requestPayload)
                    {
                        var tokenSource = new CancellationTokenSource();
                        var newTask = requester?.ExecuteAsync(requestPayload, tokenSource.Token);
                        if (null != newTask)
                        {
                            lock (openRequests)
                            {
                                openRequests[newTask] = new Tuple<uint, CancellationTokenSource>(uniqueKey, tokenSource);
                            }
                        }
                    }
                }
            }
            catch { }
            return nbBytes;
        }
        public bool Notify(AliveDataItem aliveDevice)
        {
            // Looks up the receiver registered under the endpoint's key. It returns false when
            // none is registered.
            return ((INotifyAlive)base.GetRegistered(GetKey(aliveDevice.ServerEndPoint)))?.Notify(aliveDevice) ?? false;
        }

        bool InitRequester()
        {
            try
            {
                requester = HttpClientManager.CreateClient(24);
                // A request that takes longer than 4 seconds is subject to this timeout.
                requester.TimeOut = TimeSpan.FromSeconds(4);
                return true;
            }
            catch { }
            return false;
        }
        bool InitReceiver()
        {
            try
            {
                return true;
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Rebuilds a protocol frame from an HTTP response. The section is the request path without
        /// its leading slash, so "/api/status" becomes "api/status". Result carries the numeric
        /// status code, for example 200. Convert.ToUInt16 throws for content over 65535 bytes, and
        /// MonitoringLoop's catch then drops that response.
        /// </summary>
        byte[] getResponse(HttpResponseMessage response)
        {
            if (null == response) { return null; }
            HttpRequestMessage request = response.RequestMessage;
            string path = request.RequestUri.AbsolutePath;
            if (path.Length < 1) { return null; }
            
            // Reads the content synchronously; this runs on the monitoring thread.
            App.Module.IO.Protocol.RESTProtocolBody body = App.Module.IO.Protocol.RESTProtocolBody.Create(response.Content.ReadAsByteArrayAsync().Result) as App.Module.IO.Protocol.RESTProtocolBody;
            App.Module.IO.Protocol.RESTProtocolHeader header = App.Module.IO.Protocol.RESTProtocolHeader.Create(null) as App.Module.IO.Protocol.RESTProtocolHeader;
            header.MajorVersion = 2;
            header.Result = Convert.ToUInt16(response.StatusCode);
            header.Type = HttpClientManager.TypeOfMethod(request.Method);
            header.Section = path.Substring(1);
            header.PayloadLength = Convert.ToUInt16(body.Content.Length);
            return App.Module.IO.RESTProtocolAdapter.RESTProtocolMessage.Create(header, body).convertToByteListWithoutCRC()?.ToArray();
        }

        void StartMonitoring(object state)
        {
            (state as ConnectionServer)?.MonitoringLoop();
        }
        /// <summary>
        /// Runs until IsActive is cleared. Each pass waits up to 50 ms on a snapshot of the tasks;
        /// -1 means none finished, and the loop tries again.
        /// </summary>
        void MonitoringLoop()
        {
            while (IsActive)
            {
                try
                {
                    var tasks = activeTasks;
                    int finished = Task.WaitAny(tasks, TimeSpan.FromMilliseconds(50));
                    if (0 > finished) { continue; }

                    IUDTReceiver receiver = null;
                    byte[] response = null;
                    lock (openRequests)
                    {
                        Task<HttpResponseMessage> currentTask = tasks[finished];
                        // The task may already have been removed by cancelPendingTasks between the
                        // snapshot and this lock.
                        if (!openRequests.ContainsKey(currentTask)) { continue; }
                        try
                        {
                            // The result is read only from tasks that were neither cancelled nor
                            // faulted. Other tasks are just cleaned up in the finally block.
                            if (!(currentTask.IsCanceled || currentTask.IsFaulted))
                            {
                                response = getResponse(currentTask.Result);
                                receiver = GetRegistered(openRequests[currentTask].Item1);
                            }
                        }
                        catch { }
                        finally { openRequests[currentTask].Item2?.Dispose(); openRequests.Remove(currentTask); currentTask?.Dispose(); }
                    }
                    // The receiver is called outside the lock, so its handling does not block
                    // senders or cancellation.
                    if (null != response && null != receiver)
                    {
                        receiver.UDTDataReceived(response);
                    }
                }
                catch { }
                finally { Thread.Sleep(1); }
            }
        }

        /// <summary>
        /// Calls Stop first, so a restart never leaves an older monitoring thread running. IsActive
        /// is set before the thread starts, because MonitoringLoop exits as soon as it sees it
        /// false.
        /// </summary>
        public bool Start()
        {
            try
            {
                Stop();
                IsActive = true;
                receiving = new Thread(StartMonitoring);
                receiving.Start(this);
                NotifyClientsActivState();
                return true;
            }
            catch { }
            return false;
        }
        /// <summary>
        /// IsActive is cleared before cancelling, so sender wait loops and MonitoringLoop stop.
        /// Join then waits for the monitoring thread to finish its current pass.
        /// </summary>
        public void Stop()
        {
            NotifyClientsNonActivState();
            IsActive = false;
            cancelPendingTasks();
            receiving?.Join(); receiving = null;
        }
        /// <summary>
        /// Completed tasks are removed at once, and the rest get their tokens cancelled. WaitAll
        /// then waits for all of them, and the AggregateException thrown for cancelled or faulted
        /// tasks is discarded. Finally every remaining source and task is disposed and the map is
        /// cleared.
        /// </summary>
        void cancelPendingTasks()
        {
            lock (requesterGate)
            {
                if (0 == activeTasks.Length) { return; }
                lock (openRequests)
                {
                    foreach (var task in openRequests.Keys.ToArray())
                    {
                        if (task.IsCompleted)
                        {
                            openRequests[task].Item2?.Dispose();
                            openRequests.Remove(task);
                            task.Dispose();
                        }
                        else if (!openRequests[task].Item2?.IsCancellationRequested ?? false)
                        {
                            openRequests[task].Item2?.Cancel();
                        }
                    }
                    var tasks = activeTasks;
                    try { Task.WaitAll(tasks); } catch (AggregateException) { }
                    foreach (var task in openRequests.Keys)
                    {
                        openRequests[task].Item2?.Dispose();
                        task.Dispose();
                    }
                    openRequests.Clear();
                }
            }

        }

        bool disposedValue = false;
        /// <summary>
        /// The disposedValue flag makes repeated calls do nothing. The requester is disposed only
        /// when disposing is true, but it is set to null in either case.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                Stop();
                try { if (disposing) { requester?.Dispose(); } } catch { }
                requester = null;
                base.Dispose();
                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
