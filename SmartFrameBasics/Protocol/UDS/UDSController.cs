/*
 * Acts as both a UDS client and a simulated UDS server on one message stream. On the client side,
 * RequestService marks the target (bus, address) keys busy, hands the request out through
 * NewRequest, and waits for ConfirmRequest. It then blocks on per-key queues that ReceiveResponse
 * fills, applies P2, P2* and P3 timing, and ends in a response, null, or a timeout, cancel or
 * negative-response exception; SpawnRequest and SpawnSFCommandRequest run this on their own
 * threads, and the factory is built with RequestService as a delegate. On the server side,
 * ReceiveService passes incoming requests to ExecuteRequestLocal on a new thread, which validates
 * each against the current session and security level, runs a local handler and raises the reply
 * through NewResponse. Timers send tester-present requests for the client and drive
 * response-pending replies and session timeout for the server.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Timers;
using SmartFrame.Basic.Protocol.DoCAN;
using SmartFrame.Basic.Properties;
using SmartFrame.Basic.Protocol.UDS;

namespace SmartFrame.Basic.Protocol.UDS
{
    /// <summary>
    /// One instance serves as client and server at once; both sides share Factory, Timing and the
    /// event set below.
    /// </summary>
    public class UDSController : IDisposable
    {
        /// <summary>
        /// One queue per (bus, source address). RequestService creates the queue on first use and
        /// empties it before each send, so a late reply to an earlier request is not taken as the
        /// answer to the next one.
        /// </summary>
        private Dictionary<Tuple<int, ushort>, BlockingCollection<IUDSResponse>> ReceivedResponses { get; set; }

        private IUDSFactory factory;
        private TimingParameters timing;

        private static readonly SecurityAccessTypes DefaultSessionSecurityLevel;

        /// <summary>
        /// True while RequestService waits on a (bus, address). ReceiveResponse drops any reply for
        /// a key that is not true here. Request threads and the receive thread share it,
        /// ReceivedResponses and NextRequestTimestamp, so they use them under a lock on it.
        /// </summary>
        public Dictionary<Tuple<int, ushort>, bool> IsRequestInProgress { get; private set; }
        /// <summary>
        /// Absolute Environment.TickCount value per (bus, address) before which RequestService will
        /// not send the next request. For example, a suppressed request sent at tick 1000 with a P3
        /// of 50 stores 1050, and a new request at tick 1020 first sleeps 30 ms.
        /// </summary>
        public Dictionary<Tuple<int, ushort>, int> NextRequestTimestamp { get; set; }

        /// <summary>
        /// Read only for requests sent to Helper.FunctionalTargetAddress: each entry with any other
        /// TargetAddress becomes an expected responder on the request's bus, so this list must be
        /// set before such a request.
        /// </summary>
        public List<CANIdentMapping> CANIdentMapping { get; set; }

        /// <summary>
        /// Single slot shared by all request threads: ConfirmRequest writes it and
        /// WaitForRequestConfirmation reads and clears it.
        /// </summary>
        private IUDSService ConfirmedRequest;

        /// <summary>
        /// Moves the four RequestExecutor event handlers from the old factory to the new one, so a
        /// replaced factory no longer reaches this controller, and pushes the current Timing to the
        /// new executor. Setting null, as Dispose does, only detaches.
        /// </summary>
        public IUDSFactory Factory
        {
            get { return factory; }
            set
            {
                if (factory != null)
                {
                    factory.RequestExecutor.ProgressChanged -= OnProgressChanged;
                    factory.RequestExecutor.DownloadProgressChanged -= OnDownloadProgressChanged;
                    factory.RequestExecutor.StatusMessage -= OnStatusMessage;
                    factory.RequestExecutor.SetTesterPresent -= OnSetTesterPresent;
                }
                factory = value;
                if (factory != null)
                {
                    factory.RequestExecutor.ProgressChanged += OnProgressChanged;
                    factory.RequestExecutor.DownloadProgressChanged += OnDownloadProgressChanged;
                    factory.RequestExecutor.StatusMessage += OnStatusMessage;
                    factory.RequestExecutor.SetTesterPresent += OnSetTesterPresent;
                    factory.RequestExecutor.Timing = Timing;
                }
            }
        }

        /// <summary>
        /// The setter writes through to Factory.RequestExecutor, so Timing may only be set while
        /// Factory is non-null, not after Dispose.
        /// </summary>
        public TimingParameters Timing
        {
            get { return timing; }
            set
            {
                timing = value;
                Factory.RequestExecutor.Timing = timing;
            }
        }
        /// <summary>
        /// Keyed by (target address, bus), the reverse order of the (bus, address) keys used by the
        /// client dictionaries above.
        /// </summary>
        private Dictionary<Tuple<ushort, int>, System.Timers.Timer> TesterPresentTimers { get; set; } = new Dictionary<Tuple<ushort, int>, System.Timers.Timer>();

        public UDSController()
        {
            ReceivedResponses = new Dictionary<Tuple<int, ushort>, BlockingCollection<IUDSResponse>>();
            IsRequestInProgress = new Dictionary<Tuple<int, ushort>, bool>();
            NextRequestTimestamp = new Dictionary<Tuple<int, ushort>, int>();
            // Factory is assigned before the init calls, and its setter subscribes this instance
            // to the executor's events.
            Factory = new UDSFactory(RequestService);
            InitClient();
            InitServer();
        }
        /// <summary>
        /// Stops the timers of both sides first, then detaches the factory, then disposes every
        /// response queue. The controller is not meant to be used afterwards, since Timing and
        /// RequestService both dereference Factory.
        /// </summary>
        public void Dispose()
        {
            DisposeClient();
            DisposeServer();
            Factory = null;
            foreach(var split in ReceivedResponses.Values)
            {
                split.Dispose();
            }
            ReceivedResponses.Clear();
            IsRequestInProgress.Clear();
        }
        /// <summary>
        /// Called from the receive side. A reply is queued only while its (bus, source address) key
        /// is marked in progress, so replies that nobody waits for are dropped rather than piling
        /// up for later requests.
        /// </summary>
        public void ReceiveResponse(IUDSResponse response)
        {
            if (response == null)
            {
                return;
            }

            var tuple = new Tuple<int, ushort>(response.Bus, response.SourceAddress);
            lock (IsRequestInProgress)
            {
                if (IsRequestInProgress.ContainsKey(tuple) && IsRequestInProgress[tuple])
                {
                    ReceivedResponses[tuple].Add(response);
                }
            }
        }
        /// <summary>
        /// Routes inbound traffic: requests go to the local server on a new thread, and responses
        /// go to the waiting client. Any other service type is ignored.
        /// </summary>
        public void ReceiveService(IUDSService service)
        {
            if (service is IUDSRequest)
            {
                SpawnRequestLocalServer(service as IUDSRequest);
            }
            else if (service is IUDSResponse)
            {
                ReceiveResponse(service as IUDSResponse);
            }
        }
        #region Events

        public event EventHandler<IUDSRequest> NewRequest;
        public event EventHandler<IUDSResponse> NewResponse;
        public event EventHandler<Tuple<IUDSRequest, ISFCommandUDSRequest>> RequestTimeout;
        public event EventHandler<Tuple<IUDSRequest, ISFCommandUDSRequest>> RequestCanceled;
        public event EventHandler<IUDSResponse> ResponseReceived;
        public event EventHandler<Tuple<IUDSRequest, ISFCommandUDSRequest, INegativeResponse>> ResponsePending;
        public event EventHandler<ISFCommandUDSResponse> SFCommandResponseReceived;
        public event EventHandler<string> StatusMessage;
        public event EventHandler<Tuple<int, ISFCommandUDSRequest>> ProgressChanged;
        public event EventHandler<Tuple<int, int, int, ISFCommandUDSRequest>> DownloadProgressChanged;

        /// <summary>
        /// Only this and RaiseResponse skip null; the other raisers pass their arguments on
        /// unchecked.
        /// </summary>
        private void RaiseRequest(IUDSRequest request)
        {
            if (request != null)
            {
                NewRequest?.Invoke(this, request);
            }
        }
        private void RaiseResponse(IUDSResponse response)
        {
            if (response != null)
            {
                NewResponse?.Invoke(this, response);
            }
        }
        private void RaiseRequestTimeout(IUDSRequest request, ISFCommandUDSRequest sfRequest)
        {
            RequestTimeout?.Invoke(this, new Tuple<IUDSRequest, ISFCommandUDSRequest>(request, sfRequest));
        }
        private void RaiseRequestCanceled(IUDSRequest request, ISFCommandUDSRequest sfRequest)
        {
            RequestCanceled?.Invoke(this, new Tuple<IUDSRequest, ISFCommandUDSRequest>(request, sfRequest));
        }
        private void RaiseResponseReceived(IUDSResponse response)
        {
            ResponseReceived?.Invoke(this, response);
        }
        private void RaiseResponsePending(IUDSRequest request, ISFCommandUDSRequest sfRequest, INegativeResponse negativeResponse)
        {
            ResponsePending?.Invoke(this, new Tuple<IUDSRequest, ISFCommandUDSRequest, INegativeResponse>(request, sfRequest, negativeResponse));
        }
        private void RaiseSFCommandReceived(ISFCommandUDSResponse response)
        {
            SFCommandResponseReceived?.Invoke(this, response);
        }
        public void RaiseStatusMessage(string message)
        {
            StatusMessage?.Invoke(this, message);
        }
        public void RaiseProgressChanged(Tuple<int, ISFCommandUDSRequest> tuple)
        {
            ProgressChanged?.Invoke(this, tuple);
        }
        public void RaiseProgressChanged(int progress, ISFCommandUDSRequest request)
        {
            RaiseProgressChanged(new Tuple<int, ISFCommandUDSRequest>(progress, request));
        }
        private void OnStatusMessage(object sender, string e)
        {
            RaiseStatusMessage(e);
        }
        private void OnProgressChanged(object sender, Tuple<int, ISFCommandUDSRequest> e)
        {
            RaiseProgressChanged(e);
        }
        /// <summary>
        /// Forwards the executor's own sender, not this controller, unlike the other forwarded
        /// events.
        /// </summary>
        private void OnDownloadProgressChanged(object sender, Tuple<int, int, int, ISFCommandUDSRequest> e)
        {
            DownloadProgressChanged?.Invoke(sender, e);
        }
        #endregion

        private void InitClient()
        {

        }

        /// <summary>
        /// Detaches the handler before stopping each timer, so an Elapsed already queued by the
        /// timer cannot reach a disposed controller, then empties the table so
        /// StartTesterPresentTimer would build fresh timers.
        /// </summary>
        private void DisposeClient()
        {
            foreach (var timer in TesterPresentTimers)
            {
                timer.Value.Elapsed -= OnTesterPresentTimerElapsed;
                timer.Value.Stop();
                timer.Value.Dispose();
            }
            TesterPresentTimers.Clear();
        }


        /// <summary>
        /// Runs RequestService on a new foreground thread and turns each outcome into an event. A
        /// null result, from a suppressed positive response or from a node that was already busy,
        /// goes to ResponseReceived as is; a negative response is also reported through
        /// ResponseReceived.
        /// </summary>
        public void SpawnRequest(IUDSRequest request)
        {
            var thread = new Thread(() =>
            {
                try
                {
                    var response = RequestService(request, null);
                    RaiseResponseReceived(response);
                }
                catch (NegativeResponseException e)
                {
                    RaiseResponseReceived(e.NegativeResponse);
                }
                catch (RequestTimeoutException e)
                {
                    RaiseRequestTimeout(e.Request, null);
                }
                catch (RequestCanceledException e)
                {
                    RaiseRequestCanceled(e.Request, null);
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Same threading as SpawnRequest, but for high-level commands; timeouts and cancels carry
        /// the originating command so listeners can match them.
        /// </summary>
        public void SpawnSFCommandRequest(ISFCommandUDSRequest request)
        {
            var thread = new Thread(() =>
            {
                try
                {
                    HandleSFCommandRequest(request);
                }
                catch (RequestTimeoutException e)
                {
                    RaiseRequestTimeout(e.Request, request);
                }
                catch (RequestCanceledException e)
                {
                    RaiseRequestCanceled(e.Request, request);
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Only flags a cancel while the (bus, address) key is marked in progress. The flag lives
        /// in RequestExecutor.IsRequestCanceled, keyed by address alone, and is read by
        /// WaitForRequestConfirmation and by RequestService's wait loop.
        /// </summary>
        public void CancelRequest(int bus, ushort targetAddress)
        {
            var tuple = new Tuple<int, ushort>(bus, targetAddress);
            lock (IsRequestInProgress)
            {
                if (IsRequestInProgress.ContainsKey(tuple) && IsRequestInProgress[tuple])
                {
                    Factory.RequestExecutor.IsRequestCanceled[targetAddress] = true;
                }
            }
        }

        /// <summary>
        /// A request waiting in WaitForRequestConfirmation only proceeds when the service given
        /// here has the same ServiceID.
        /// </summary>
        public void ConfirmRequest(IUDSService service)
        {
            ConfirmedRequest = service;
        }

        /// <summary>
        /// Polls every 10 ms with no time limit of its own; only a matching confirmation or a
        /// cancel flag for the target address ends it. Clearing the slot afterwards stops one
        /// confirmation from releasing the next request with the same ID.
        /// </summary>
        private void WaitForRequestConfirmation(IUDSRequest request)
        {
            while ((ConfirmedRequest == null || ConfirmedRequest.ServiceID != request.ServiceID) && !Factory.RequestExecutor.IsRequestCanceled[request.TargetAddress])
            {
                Thread.Sleep(10);
            }
            ConfirmedRequest = null;
        }
        /// <summary>
        /// Sends one request and waits for its answer. It returns the matching positive response,
        /// or null when the positive response is suppressed or a target is already busy. It throws
        /// NegativeResponseException for a final negative reply, RequestCanceledException when
        /// canceled, and RequestTimeoutException when the wait runs out. Every exit after marking
        /// clears the in-progress flags again.
        /// </summary>
        public IUDSResponse RequestService(IUDSRequest request, ISFCommandUDSRequest sfRequest)
        {
            // Sleeps the whole cooldown, not the remainder: with a cooldown of 20 and the last
            // response 5 ms ago, the thread waits 20 ms.
            if (Timing.RequestCooldown > 0 && !ThreadUtils.TimeoutOccured(LastReceivedResponseTimestamp, Timing.RequestCooldown))
            {
                Thread.Sleep(Timing.RequestCooldown);
            }
            IUDSResponse response = null;

            List<ushort> expectedAddresses = new List<ushort>();
            List<Tuple<int, ushort>> expectedKeys = new List<Tuple<int, ushort>>();
            List<BlockingCollection<IUDSResponse>> concurrentsStacks = new List<BlockingCollection<IUDSResponse>>();

            // A functional request waits on every mapped node at once; a physical one waits on its
            // single target.
            if (request.TargetAddress == Helper.FunctionalTargetAddress)
            {
                foreach (var cANIdent in CANIdentMapping)
                {
                    if (cANIdent.TargetAddress != Helper.FunctionalTargetAddress)
                    {
                        expectedAddresses.Add((ushort)cANIdent.TargetAddress);
                        expectedKeys.Add(new Tuple<int, ushort>(request.Bus, (ushort)cANIdent.TargetAddress));
                    }
                }
            }
            else
            {
                expectedAddresses.Add(request.TargetAddress);
                expectedKeys.Add(new Tuple<int, ushort>(request.Bus, request.TargetAddress));
            }
            // If any target node already has a request outstanding, nothing is sent and null is
            // returned. This is the same result as a suppressed positive response.
            // The check and the marking below hold the lock together, so two requests to one node
            // cannot both pass.
            IUDSResponse valueToReceive = null;
            lock (IsRequestInProgress)
            {
                if (IsRequestInProgress.Where(a => expectedKeys.Contains(a.Key)).Any(b => b.Value == true))
                {
                    return response;
                }

                foreach (var key in expectedKeys)
                {
                    if (!ReceivedResponses.ContainsKey(key))
                    {
                        ReceivedResponses[key] = new BlockingCollection<IUDSResponse>();
                    }
                    // Drains stale replies. The last failed TryTake also leaves valueToReceive
                    // null before the wait loop.
                    while (ReceivedResponses[key].TryTake(out valueToReceive)) { }
                
                    // This sleep runs while the lock is held, so ReceiveResponse and other
                    // requests block until it ends.
                    if (NextRequestTimestamp.ContainsKey(key))
                    {
                        if (!ThreadUtils.TimeoutReached(NextRequestTimestamp[key]))
                        {
                            Thread.Sleep(NextRequestTimestamp[key] - Environment.TickCount);
                        }
                    }
                    concurrentsStacks.Add(ReceivedResponses[key]);
                    IsRequestInProgress[key] = true;
                }
            }

            // NewRequest subscribers receive the request; the flags were set before this, so a
            // reply that arrives quickly is already accepted by ReceiveResponse.
            RaiseRequest(request);
            WaitForRequestConfirmation(request);
            // Pushes back the tester-present timer for this target, because the request just sent
            // already keeps the session alive.
            ResetTesterPresentTimer(request.TargetAddress, request.Bus);

            var timestamp = Environment.TickCount;
            // P3 spacing only applies when no reply is expected; otherwise the next request may go
            // as soon as this one ends, since the key stays busy while it waits.
            int P3MaxSpan = request.TargetAddress == Helper.FunctionalTargetAddress ? Timing.P3_Client_Func : Timing.P3_Client_Phys;
            if (!request.SuppressPositiveResponse)
            {
                P3MaxSpan = 0;
            }
            lock (IsRequestInProgress)
            {
                foreach (var key in expectedKeys)
                {
                    NextRequestTimestamp[key] = timestamp + P3MaxSpan;
                }
            }
            // A timeout of 0 makes the take below a single non-blocking poll, and the loop
            // condition then stops after one pass for suppressed requests.
            int timeout = request.SuppressPositiveResponse ? 0 : Timing.P2_Client;
            do
            {
                try
                {
                    // Takes the first reply from any expected node; on timeout valueToReceive
                    // becomes null and the loop condition decides whether to wait again.
                    BlockingCollection<IUDSResponse>.TryTakeFromAny(concurrentsStacks.ToArray(), out valueToReceive, timeout);
                }
                catch
                {
                }
                if (valueToReceive != null)
                {
                    if (valueToReceive is INegativeResponse)
                    {
                        INegativeResponse negativeResponse = valueToReceive as INegativeResponse;
                        // A mismatch is only reported; the negative reply is still handled below.
                        // FreeService requests skip this check.
                        if (request.ServiceID != ServiceIDs.FreeService && request.ServiceID != negativeResponse.RequestID)
                        {
                            RaiseStatusMessage(string.Format(Resources.str_ReceivedRequestIDDoesNotMatchSendID, negativeResponse.RequestID, request.ServiceID));
                        }

                        // Response pending restarts the wait with the longer P2* time from now,
                        // e.g. from 50 ms to 5000 ms, and can repeat any number of times.
                        if (negativeResponse.ResponseCode == NegativeResponseCodes.RequestCorrectlyReceived_ResponsePending)
                        {
                            timeout = Timing.P2_Enhanced_Client;
                            timestamp = Environment.TickCount;
                            RaiseResponsePending(request, sfRequest, negativeResponse);
                        }
                        else
                        {
                            // Any other negative code ends the request: flags are cleared before
                            // the throw so the node accepts new requests.
                            lock (IsRequestInProgress)
                            {
                                foreach (var key in expectedKeys)
                                {
                                    IsRequestInProgress[key] = false;
                                }
                            }
                            throw new NegativeResponseException(string.Format(Resources.str_NegativeResponseReceivedWhileRequestingService, request.ServiceID), negativeResponse);
                        }
                    }
                    else if (expectedAddresses.Contains(valueToReceive.SourceAddress))
                    {
                        // The positive reply ID is the request ID with bit 0x40 set, e.g. 0x22
                        // becomes 0x62. FreeService accepts any reply ID from an expected node;
                        // for a functional request the first matching node wins.
                        ServiceIDs expectedID = (ServiceIDs)(byte)((byte)request.ServiceID | 0x40);
                        if (request.ServiceID == ServiceIDs.FreeService || valueToReceive.ServiceID == expectedID)
                        {
                            response = valueToReceive;
                            lock (IsRequestInProgress)
                            {
                                foreach (var key in expectedKeys)
                                {
                                    IsRequestInProgress[key] = false;
                                }
                            }
                            // Feeds the cooldown check at the start of the next call.
                            LastReceivedResponseTimestamp = Environment.TickCount;
                            return response;
                        }
                        else
                        {
                            RaiseStatusMessage(string.Format(Resources.str_ReceivedResponseIDDoesNotMatchSendID, valueToReceive.ServiceID, request.ServiceID));
                        }
                    }
                }
            } while (!ThreadUtils.TimeoutOccured(timestamp, timeout) && !request.SuppressPositiveResponse && !Factory.RequestExecutor.IsRequestCanceled[request.TargetAddress] );

            // Reached on timeout, cancel, or after the single poll of a suppressed request.
            lock (IsRequestInProgress)
            {
                foreach (var key in expectedKeys)
                {
                    IsRequestInProgress[key] = false;
                }
            }
            // The cancel flag is reset here so the next request to this address is not canceled at
            // once.
            if (Factory.RequestExecutor.IsRequestCanceled[request.TargetAddress])
            {
                Factory.RequestExecutor.IsRequestCanceled[request.TargetAddress] = false;
                throw new RequestCanceledException(request);
            }
            if (request.SuppressPositiveResponse)
            {
                return null;
            }

            throw new RequestTimeoutException(request);
        }

        /// <summary>
        /// Runs one high-level command on the calling thread, reporting progress 0 before and 100
        /// after. The first matching concrete type in the chain below decides the executor method,
        /// so a command that matches several is handled by the earliest check.
        /// </summary>
        private void HandleSFCommandRequest(ISFCommandUDSRequest request)
        {
            ISFCommandUDSResponse response = null;

            RaiseProgressChanged(0, request);
            // Clears any cancel left over from an earlier command to this address before starting.
            Factory.RequestExecutor.IsRequestCanceled[request.TargetAddress] = false;
            if (request is SFCommandUDSRequestDiagnosticSessionControl)
            {
                response = Factory.RequestExecutor.StartDiagnosticSession(request as SFCommandUDSRequestDiagnosticSessionControl);
            }
            else if (request is SFCommandUDSRequestECUReset)
            {
                response = Factory.RequestExecutor.ECUReset(request as SFCommandUDSRequestECUReset);
            }
            else if (request is SFCommandUDSRequestReadDataByIdentifier)
            {
                response = Factory.RequestExecutor.ReadDataByIdentifier(request as SFCommandUDSRequestReadDataByIdentifier);
            }
            else if (request is SFCommandUDSRequestWriteDataByIdentifer)
            {
                response = Factory.RequestExecutor.WriteDataByIdentifier(request as SFCommandUDSRequestWriteDataByIdentifer);
            }
            else if (request is SFCommandUDSRequestAccessSecurityLevel)
            {
                response = Factory.RequestExecutor.AccessSecurityLevel(request as SFCommandUDSRequestAccessSecurityLevel);
            }
            else if (request is SFCommandUDSRequestTesterPresent)
            {
                response = Factory.RequestExecutor.SendTesterPresent(request as SFCommandUDSRequestTesterPresent);
            }
            else if (request is SFCommandUDSRequestDownload)
            {
                response = Factory.RequestExecutor.DownloadData(request as SFCommandUDSRequestDownload);
            }
            else if (request is SFCommandUDSRequestRoutineControl)
            {
                response = Factory.RequestExecutor.RoutineControl(request as SFCommandUDSRequestRoutineControl);
            }
            else if (request is SFCommandUDSRequestReadDTCInformation)
            {
                response = Factory.RequestExecutor.ReadDTCInformation(request as SFCommandUDSRequestReadDTCInformation);
            }
            else if (request is SFCommandUDSRequestIOControlByIdentifier)
            {
                response = Factory.RequestExecutor.IOControlByIdentifier(request as SFCommandUDSRequestIOControlByIdentifier);
            }
            else if (request is SFCommandUDSRequestDirect)
            {
                // Sends the wrapped raw request directly with the command's addressing. A negative
                // reply is stored on directResponse instead of being thrown; timeouts and cancels
                // still propagate.
                var directRequest = request as SFCommandUDSRequestDirect;
                var directResponse = new SFCommandUDSResponseDirect(request);
                try
                {
                    Helper.CopyAddressing(directRequest, directRequest.Request);
                    directResponse.Response = RequestService(directRequest.Request, request);
                    response = directResponse;
                }
                catch (NegativeResponseException e)
                {
                    directResponse.NegativeResponse = e.NegativeResponse;
                }
            }
            else if (request is SFCommandUDSRequestSequence)
            {
                // Sub-commands run one after another on this thread, each raising its own progress
                // and result; a timeout or cancel thrown by one stops the rest. The sequence
                // itself has no response object.
                foreach (var sub in (request as SFCommandUDSRequestSequence).Sequence)
                {
                    HandleSFCommandRequest(sub);
                }
            }
            RaiseProgressChanged(100, request);
            if (response != null)
            {
                RaiseSFCommandReceived(response);
            }
        }

        /// <summary>
        /// Creates the timer for (address, bus) on first use and starts it; starting a running
        /// timer changes nothing.
        /// </summary>
        public void StartTesterPresentTimer(ushort targetAddress, int bus)
        {
            if (!TesterPresentTimers.ContainsKey(new Tuple<ushort, int>(targetAddress, bus)))
            {
                TesterPresentTimers.Add(new Tuple<ushort, int>(targetAddress, bus), CreateTesterPresentTimer());
            }
            // The timer is fetched again by scanning for the key; with no entry, FirstOrDefault
            // yields a pair with a null Value and ?. skips the call.
            TesterPresentTimers.Where(a => a.Key.Equals(new Tuple<ushort, int>(targetAddress, bus))).FirstOrDefault().Value?.Start();
        }

        /// <summary>
        /// Repeats every NonDefault_S3_Client, since a System.Timers.Timer auto-resets by default.
        /// </summary>
        private System.Timers.Timer CreateTesterPresentTimer()
        {
            var timer = new System.Timers.Timer();
            timer.Interval = TimingParameters.NonDefault_S3_Client;
            timer.Elapsed += OnTesterPresentTimerElapsed;
            return timer;
        }

        public void StopTesterPresentTimer(ushort targetAddress, int bus)
        {
            TesterPresentTimers.Where(a => a.Key.Equals(new Tuple<ushort, int>(targetAddress, bus))).FirstOrDefault().Value?.Stop();
        }

        /// <summary>
        /// On a running System.Timers.Timer, setting Interval restarts the count, so each sent
        /// request delays the next tester present by a full period.
        /// </summary>
        public void ResetTesterPresentTimer(ushort targetAddress, int bus)
        {
            var timer = TesterPresentTimers.Where(a => a.Key.Equals(new Tuple<ushort, int>(targetAddress, bus))).FirstOrDefault().Value;
            if (timer != null)
            {
                timer.Interval = TimingParameters.NonDefault_S3_Client;
            }
        }

        /// <summary>
        /// Looks up the firing timer's key to get the bus, then raises a suppressed tester-present
        /// request straight through NewRequest, without RequestService and its busy flags or
        /// confirmation wait.
        /// </summary>
        private void OnTesterPresentTimerElapsed(object sender, ElapsedEventArgs e)
        {
            var pair = TesterPresentTimers.Where(a => a.Value == sender)?.FirstOrDefault().Key;

            var request = Factory.CreateService<ITesterPresent>();
            request.TargetAddress = 0xFF;
            request.Bus = pair.Item2;
            request.SuppressPositiveResponse = true;
            RaiseRequest(request);
        }
        /// <summary>
        /// Item1 is the address, Item2 the bus, and Item3 selects start or stop.
        /// </summary>
        private void OnSetTesterPresent(object sender, Tuple<ushort, int, bool> e)
        {
            if (e.Item3)
            {
                StartTesterPresentTimer(e.Item1, e.Item2);
            }
            else
            {
                StopTesterPresentTimer(e.Item1, e.Item2);
            }
        }
        #region SERVER

        /// <summary>
        /// ResponsePendingTimer repeats while a local request runs; DiagnosticSessionTimer fires
        /// once per non-default session period.
        /// </summary>
        private System.Timers.Timer ResponsePendingTimer { get; set; }
        private System.Timers.Timer DiagnosticSessionTimer { get; set; }

        /// <summary>
        /// Environment.TickCount of the last positive response accepted by RequestService;
        /// int.MinValue before any.
        /// </summary>
        private int LastReceivedResponseTimestamp = int.MinValue;
        private int LastTesterPresentTick { get; set; }

        /// <summary>
        /// FreeService means idle. Other values make ValidateRequest answer busy, fill the
        /// RequestID of response-pending replies, and keep the session timer from expiring the
        /// session.
        /// </summary>
        public ServiceIDs CurrentServerRequestInProgress { get; private set; } = ServiceIDs.FreeService;
        public DiagnosticSessionTypes CurrentServerDiagnosticSession { get; private set; } = DiagnosticSessionTypes.DefaultSession;
        public SecurityAccessTypes CurrentServerSecurityLevel { get; private set; } = DefaultSessionSecurityLevel;
        public ushort ServerAddress { get; set; }
        public bool IsServerEnabled { get; set; } = false;

        public int MaxNumberBlockLength { get; set; } = 256;

        /// <summary>
        /// Blocks of the download in progress, in arrival order; null when no download is open.
        /// </summary>
        private List<byte[]> ReceivedData { get; set; }
        /// <summary>
        /// Values the local server returns for read requests and stores for write requests, keyed
        /// by identifier.
        /// </summary>
        private Dictionary<DataIdentifier, byte[]> ServerData { get; set; }

        /// <summary>
        /// Extra milliseconds the local server sleeps before answering each request.
        /// </summary>
        public int SimulatedServerDelay { get; set; } = 0;
        #region Server Init

        /// <summary>
        /// The response-pending timer keeps the default auto-reset so it repeats; the session timer
        /// is one-shot and is restarted by hand.
        /// </summary>
        private void InitServer()
        {
            ResponsePendingTimer = new System.Timers.Timer();
            ResponsePendingTimer.Elapsed += OnResponsePendingTimerElapsed;
            DiagnosticSessionTimer = new System.Timers.Timer();
            DiagnosticSessionTimer.Interval = TimingParameters.NonDefault_S3_Server;
            DiagnosticSessionTimer.Elapsed += OnDiagnosticSessionTimerElapsed;
            DiagnosticSessionTimer.AutoReset = false;

            ServerData = new Dictionary<DataIdentifier, byte[]>();
        }

        private void DisposeServer()
        {
            if (ResponsePendingTimer != null)
            {
                ResponsePendingTimer.Elapsed -= OnResponsePendingTimerElapsed;
                ResponsePendingTimer.Stop();
                ResponsePendingTimer.Dispose();
                ResponsePendingTimer = null;
            }

            if (DiagnosticSessionTimer != null)
            {
                DiagnosticSessionTimer.Elapsed -= OnDiagnosticSessionTimerElapsed;
                DiagnosticSessionTimer.Stop();
                DiagnosticSessionTimer.Dispose();
                DiagnosticSessionTimer = null;
            }
            ServerData.Clear();
            ReceivedData?.Clear();
        }
        #endregion

        #region Server/Client Interaction

        /// <summary>
        /// Serves one request on its own thread. The response-pending timer starts first, so that a
        /// slow handler or SimulatedServerDelay produces a pending reply after Default_P2_Server
        /// and one per Default_P2_Enhanced_Server after that, until the timer is stopped below.
        /// </summary>
        private void ExecuteRequestLocal(IUDSRequest request)
        {
            // Functional requests are answered whatever ServerAddress is; physical ones only when
            // addressed to it.
            if (IsServerEnabled == false || (request.TargetAddressType == TargetAddressTypes.Physical && request.TargetAddress != ServerAddress))
            {
                return;
            }

            IUDSResponse response = null;

            ResponsePendingTimer.Interval = TimingParameters.Default_P2_Server;
            ResponsePendingTimer.Start();

            // Validation runs before the request is marked in progress, so the busy check sees
            // only another thread's request. A null result means the request passed.
            response = ValidateRequest(request);
            CurrentServerRequestInProgress = request.ServiceID;
            if (response == null)
            {
                switch (request.ServiceID)
                {
                    case ServiceIDs.DiagnosticSessionControl:
                        response = ExcecuteDiagnosticSessionControl(request as IDiagnosticSessionControl);
                        break;
                    case ServiceIDs.ECUReset:
                        response = ExecuteECUResetLocal(request as IECUReset);
                        break;
                    case ServiceIDs.RoutineControl:
                        response = ExecuteRoutineControlLocal(request as IRoutineControl);
                        break;
                    case ServiceIDs.TesterPresent:
                        response = ExecuteTesterPresent(request as ITesterPresent);
                        break;
                    case ServiceIDs.SecurityAccess:
                        response = ExecuteSecurityAccess(request as ISecurityAccess); 
                        break;
                    case ServiceIDs.RequestDownload:
                        response = ExecuteRequestDownloadLocal(request as IRequestDownload);
                        break;
                    case ServiceIDs.TransferData:
                        response = ExecuteTransferDataLocal(request as ITransferData);
                        break;
                    case ServiceIDs.RequestTransferExit:
                        response = ExecuteRequestTransferExitLocal(request as IRequestTransferExit);
                        break;
                    case ServiceIDs.ReadDataByIdentifier:
                        response = ExecuteReadDataByIdentifierLocal(request as IReadDataByIdentifier);
                        break;
                    case ServiceIDs.WriteDataByIdentifier:
                        response = ExecuteWriteDataByIdentifierLocal(request as IWriteDataByIdentifer);
                        break;
                    default:
                        // Reached for services that passed validation but have no local handler.
                        response = Factory.CreateNegativeResponse(request.ServiceID, NegativeResponseCodes.ServiceNotSupported);
                        break;
                }
            }

            SimulateServerDelay();

            // Any answered request keeps a running diagnostic session alive for another S3 period.
            RewindDiagnosticSessionTimer();

            ResponsePendingTimer.Stop();
            CurrentServerRequestInProgress = ServiceIDs.FreeService;

            // Replies go back physically to the requester on the same bus, with the server as
            // source.
            response.MessageType = request.MessageType;
            response.SourceAddress = ServerAddress;
            response.TargetAddress = request.SourceAddress;
            response.TargetAddressType = TargetAddressTypes.Physical;
            response.Bus = request.Bus;

            // With SuppressPositiveResponse set, nothing is raised at all.
            if (response != null && !request.SuppressPositiveResponse)
            {
                RaiseResponse(response);
            }
        }

        public void SpawnRequestLocalServer(IUDSRequest request)
        {
            var thread = new Thread(() =>
            {
                ExecuteRequestLocal(request);
            });
            thread.Start();
        }

        #endregion

        #region Service Request Execution

        /// <summary>
        /// Switches session only for types the factory lists for the current Implementation. The
        /// session timer starts only for a non-default session.
        /// </summary>
        private IUDSResponse ExcecuteDiagnosticSessionControl(IDiagnosticSessionControl request)
        {
            if (request == null)
            {
                return null;
            }

            if (!UDSFactory.GetSupportedDiagnosticSessions(Factory.Implementation).Contains(request.DiagnosticSessionType))
            {
                return Factory.CreateNegativeResponse(request.ServiceID, NegativeResponseCodes.SubFunctionNotSupported);
            }

            CurrentServerDiagnosticSession = request.DiagnosticSessionType;

            var response = Factory.CreateService<IDiagnosticsSessionControlPositiveResponse>();
            response.DiagnosticSessionType = CurrentServerDiagnosticSession;
            response.P2_Server_Max = (ushort)TimingParameters.Default_P2_Server;
            // The enhanced time is sent scaled down by ten: 5000 goes out as 500.
            response.P2_Enhanced_Server_Max = (ushort)(TimingParameters.Default_P2_Enhanced_Server / 10);
            StartDiagnosticSessionTimer();
            return response;
        }

        /// <summary>
        /// An accepted reset returns the server to the default session and clears the security
        /// level to None.
        /// </summary>
        private IUDSResponse ExecuteECUResetLocal(IECUReset request)
        {
            if (request == null)
            {
                return null;
            }

            if (!UDSFactory.GetSupportedResetTypes(Factory.Implementation).Contains(request.ResetType))
            {
                return Factory.CreateNegativeResponse(request.ServiceID, NegativeResponseCodes.SubFunctionNotSupported);
            }

            CurrentServerDiagnosticSession = DiagnosticSessionTypes.DefaultSession;
            CurrentServerSecurityLevel = SecurityAccessTypes.None;
            var response = Factory.CreateService<IECUResetPositiveResponse>();
            response.ResetType = request.ResetType;
            if (request.ResetType == ResetTypes.EnableRapidPowerShutDown)
            {
                response.PowerDownTime = 0xFF;
            }

            return response;
        }

        /// <summary>
        /// Accepts only a zero subfunction, with or without the 0x80 suppress bit.
        /// </summary>
        private IUDSResponse ExecuteTesterPresent(ITesterPresent request)
        {
            if (request == null)
            {
                return null;
            }
            RaiseStatusMessage("Server: Tester Present");

            if (request.ZeroSubfunction != 0x00 && request.ZeroSubfunction != 0x80)
            {
                return Factory.CreateNegativeResponse(request.ServiceID, NegativeResponseCodes.SubFunctionNotSupported);
            }

            var response = Factory.CreateService<ITesterPresentPositiveResponse>();
            return response;
        }

        /// <summary>
        /// Odd types ask for a seed; even types send the key for the level one below. For example,
        /// type 4 checks the key against level 3 and, on success, unlocks level 3.
        /// </summary>
        private IUDSResponse ExecuteSecurityAccess(ISecurityAccess request)
        {
            if (request == null)
            {
                return null;
            }

            var response = Factory.CreateService<ISecurityAccessPositiveResponse>();
            response.SecurityAccessType = request.SecurityAccessType;
            // Asking for the level already held returns at once with a one-byte seed and no new
            // seed from the factory.
            if (request.SecurityAccessType == CurrentServerSecurityLevel)
            {
                response.SecuritySeed = new byte[1];
                return response;  
            }

            if (((byte)request.SecurityAccessType % 2) == 1)
            {
                var seed = Factory.GetSeed(request.SecurityAccessType);
                response.SecuritySeed = seed;
            }
            else
            {
                if (!Factory.CheckKey(request.SecurityAccessDataRecord, (SecurityAccessTypes)((byte)request.SecurityAccessType - 1)))
                {
                    return Factory.CreateNegativeResponse(request.ServiceID, NegativeResponseCodes.SecurityAccessDenied);

                }
                CurrentServerSecurityLevel = (SecurityAccessTypes)((byte)request.SecurityAccessType - 1);
            }
            return response;
        }

        
        /// <summary>
        /// Answers each supported identifier and skips the others, creating zero-filled data when
        /// nothing is stored or the stored length no longer matches the factory's length.
        /// Requesting one supported 4-byte identifier and one unknown identifier returns only the
        /// first, with 4 bytes.
        /// </summary>
        public IUDSResponse ExecuteReadDataByIdentifierLocal(IReadDataByIdentifier request)
        {
            if (request == null)
            {
                return null;
            }

            var response = Factory.CreateService<IReadDataByIdentifierPositiveResponse>();
            var supportedIdentifiers = UDSFactory.GetSupportedDataIndentifier(Factory.Implementation);
            foreach (var identifier in request.DataIdentifier)
            {
                if (supportedIdentifiers.Contains(identifier))
                {
                    var length = Factory.GetDataLength(identifier);
                    if (!ServerData.ContainsKey(identifier) || ServerData[identifier].Length != length)
                    {
                        ServerData[identifier] = CreateDummyData(identifier);
                    }
                    response.Data.Add(new Tuple<DataIdentifier, byte[]>(identifier, ServerData[identifier]));
                }
            }

            // Only when no requested identifier is supported does the whole request fail.
            if (response.Data.Count == 0)
            {
                return Factory.CreateNegativeResponse(request.ServiceID, NegativeResponseCodes.RequestOutOfRange);
            }
            return response;
        }

        /// <summary>
        /// The identifier's security level must equal the current one exactly; any other level is
        /// denied. Then the identifier must be supported and the record must have exactly the
        /// configured length.
        /// </summary>
        public IUDSResponse ExecuteWriteDataByIdentifierLocal(IWriteDataByIdentifer request)
        {
            if (request == null)
            {
                return null;
            }

            DataIdentifier identifier = request.DataIdentifier;
            if (Factory.GetSecurityLevel(identifier) != CurrentServerSecurityLevel)
            {
                return Factory.CreateNegativeResponse(request.ServiceID, NegativeResponseCodes.SecurityAccessDenied);
            }


            var supportedIdentifiers = UDSFactory.GetSupportedDataIndentifier(Factory.Implementation);
            var length = Factory.GetDataLength(identifier);
            if (!supportedIdentifiers.Contains(identifier) || request.DataRecord.Length != length)
            {
                return Factory.CreateNegativeResponse(request.ServiceID, NegativeResponseCodes.RequestOutOfRange);
            }

            ServerData[identifier] = request.DataRecord;
            var response = Factory.CreateService<IWriteDataByIdentifierPositiveResponse>();
            response.DataIdentifier = request.DataIdentifier;
            return response;
        }

        /// <summary>
        /// Checks run in order: subfunction, routine identifier, then the security level of the
        /// service, which must equal the current level exactly.
        /// </summary>
        private IUDSResponse ExecuteRoutineControlLocal(IRoutineControl request)
        {
            if (request == null)
            {
                return null;
            }

            if (!UDSFactory.GetSupportedRoutineControlTypes(Factory.Implementation).Contains(request.RoutineControlType))
            {
                return Factory.CreateNegativeResponse(request.ServiceID, NegativeResponseCodes.SubFunctionNotSupported);
            }

            if (!UDSFactory.GetSupportedRoutineIdentifier(Factory.Implementation).Contains(request.RoutineIdentifier))
            {
                return Factory.CreateNegativeResponse(request.ServiceID, NegativeResponseCodes.RequestOutOfRange);
            }

            if (Factory.GetSecurityLevel(request.ServiceID) != CurrentServerSecurityLevel)
            {
                return Factory.CreateNegativeResponse(request.ServiceID, NegativeResponseCodes.SecurityAccessDenied);
            }

            var response = Factory.CreateService<IRoutineControlPositiveResponse>();
            response.RoutineControlType = request.RoutineControlType;
            response.RoutineIdentifier = request.RoutineIdentifier;
            return response;
        }

        

        /// <summary>
        /// Resets the transfer state before the security check, so even a denied download discards
        /// an earlier partial transfer.
        /// </summary>
        private IUDSResponse ExecuteRequestDownloadLocal(IRequestDownload request)
        {
            if (request == null)
            {
                return null;
            }

            ReceivedData = new List<byte[]>();
            BlockSequenceCounter = 0;

            var securityLevel = Factory.GetSecurityLevel(request.ServiceID);
            if(securityLevel != SecurityAccessTypes.None && securityLevel != CurrentServerSecurityLevel)
            {
                return Factory.CreateNegativeResponse(request.ServiceID, NegativeResponseCodes.SecurityAccessDenied);
            }

            // MemorySize becomes the number of bytes TransferData must deliver before
            // RequestTransferExit is accepted.
            PendingDataCounter = (int)Helper.ConvertToUInt64(request.MemorySize);
            var maxNumberBlockLength = new byte[] { 0x01, 0x00};

            var response = Factory.CreateService<IRequestDownloadPositiveResponse>();
            Array.Copy(maxNumberBlockLength, 0,response.MaxNumberOfBlockLength, 0, maxNumberBlockLength.Length);

            return response;
        }

        /// <summary>
        /// PendingDataCounter counts announced bytes still to come. BlockSequenceCounter holds the
        /// last accepted block number, 0 right after RequestDownload.
        /// </summary>
        private int PendingDataCounter { get; set; }
        private byte BlockSequenceCounter { get; set; }
        private IUDSResponse ExecuteTransferDataLocal(ITransferData request)
        {
            if (request == null)
            {
                return null;
            }

            // Once the announced size has been fully sent, further blocks fail as out of sequence:
            // with a size of 512, two 256-byte blocks bring the counter to 0.
            if (ReceivedData == null || PendingDataCounter == 0)
            {
                return Factory.CreateNegativeResponse(request.ServiceID, NegativeResponseCodes.RequestSequenceError);
            }

            // Each block must carry the last accepted number plus one, wrapping at 256: the first
            // block is 1, and after 255 comes 0. Repeating the last block number is rejected.
            if ((BlockSequenceCounter + 1) % 256 != request.BlockSequenceCounter)
            {
                return Factory.CreateNegativeResponse(request.ServiceID, NegativeResponseCodes.WrongBlockSequenceCounter);
            }

            BlockSequenceCounter = request.BlockSequenceCounter;

            PendingDataCounter -=request.TransferRequestParameterRecord.Length;
            ReceivedData.Add(request.TransferRequestParameterRecord);

            var response = Factory.CreateService<ITransferDataPositiveResponse>();
            response.BlockSequenceCounter = request.BlockSequenceCounter;
            return response;
        }

        /// <summary>
        /// Accepted only after a download whose announced byte count is exactly used up.
        /// </summary>
        private IUDSResponse ExecuteRequestTransferExitLocal(IRequestTransferExit request)
        {
            if (request == null)
            {
                return null;
            }

            if (ReceivedData == null || PendingDataCounter != 0)
            {
                return Factory.CreateNegativeResponse(request.ServiceID, NegativeResponseCodes.RequestSequenceError);
            }


            var response = Factory.CreateService<IRequestTransferExitPositiveResponse>();

            // Only for this implementation and request type with CRCType 1, a CRC16 is computed
            // over all blocks concatenated in arrival order.
            if (Factory.Implementation == UDSImplementations.SELDATRO && request is SELDATRORequestTransferExit)
            {
                var seldatroRequest = request as SELDATRORequestTransferExit;
                if(seldatroRequest.CRCType == 0x01)
                {
                    (response as SELDATRORequestTransferExitPositiveResponse).CRCType = seldatroRequest.CRCType;
                    var seldatroResponse = response as SELDATRORequestTransferExitPositiveResponse;
                    var flat = ReceivedData.SelectMany(a => a).ToArray();
                    var blockCRCValue = CRC16.FFFF.ComputeChecksum(flat);

                    seldatroResponse.BlockCRCValue = blockCRCValue;
                }
            }
            // Closing the download makes further TransferData or exit requests fail until the next
            // RequestDownload.
            ReceivedData.Clear();
            ReceivedData = null;
            return response;
        }

        #endregion

        #region Local Server Timers

        /// <summary>
        /// Switches to the longer P2* period after the first firing, then sends a response-pending
        /// reply for the request in progress; ExecuteRequestLocal stops the timer once the real
        /// reply is ready.
        /// </summary>
        private void OnResponsePendingTimerElapsed(object sender, ElapsedEventArgs e)
        {
            ResponsePendingTimer.Interval = TimingParameters.Default_P2_Enhanced_Server;
            var response = new NegativeResponse();
            response.RequestID = CurrentServerRequestInProgress;
            response.ResponseCode = NegativeResponseCodes.RequestCorrectlyReceived_ResponsePending;
            response.SourceAddress = ServerAddress;
            RaiseResponse(response);
        }

        /// <summary>
        /// Does nothing in the default session; while a session is running it only restarts the
        /// count.
        /// </summary>
        private void StartDiagnosticSessionTimer()
        {
            if (CurrentServerDiagnosticSession == DiagnosticSessionTypes.DefaultSession)
            {
                return;
            }

            if (DiagnosticSessionTimer.Enabled)
            {
                RewindDiagnosticSessionTimer();
                return;
            }

            DiagnosticSessionTimer.Start();
        }

        /// <summary>
        /// Setting Interval on a running timer restarts its count; a stopped timer is left stopped.
        /// </summary>
        private void RewindDiagnosticSessionTimer()
        {
            if (!DiagnosticSessionTimer.Enabled)
            {
                return;
            }
            DiagnosticSessionTimer.Interval = TimingParameters.NonDefault_S3_Server;

        }

        /// <summary>
        /// Expiry during a request does not end the session; the timer is started for another
        /// period instead, and the session falls back only when the server is idle.
        /// </summary>
        private void OnDiagnosticSessionTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (CurrentServerRequestInProgress == ServiceIDs.FreeService)
            {
                CurrentServerDiagnosticSession = DiagnosticSessionTypes.DefaultSession;
                CurrentServerSecurityLevel = DefaultSessionSecurityLevel;
                RaiseStatusMessage("Server: Diagnostic session timed out.");
            }
            else
            {
                StartDiagnosticSessionTimer();
            }
        }

        #endregion

        /// <summary>
        /// Returns null when the request may run, otherwise the reply to send. Checks run in order:
        /// busy, manufacturer hook, supported service, supported in the active session, security
        /// level, then the supplier hook, whose result is returned as is.
        /// </summary>
        private INegativeResponse ValidateRequest(IUDSRequest request)
        {
            INegativeResponse negativeResponse = Factory.CreateService<INegativeResponse>();
            if (request == null || negativeResponse == null)
            {
                return null;
            }
            negativeResponse.RequestID = request.ServiceID;
            SecurityAccessTypes requiredSecurityLevel = Factory.GetSecurityLevel(request.ServiceID);
            // Another local request still running gets a busy answer; the server handles one
            // request at a time.
            if (CurrentServerRequestInProgress != ServiceIDs.FreeService)
            {
                negativeResponse.ResponseCode = NegativeResponseCodes.BusyRepeatRequest;
                return negativeResponse;
            }
            var specificResponse = Factory.ValidateRequestManufacturerSpecific(request, CurrentServerDiagnosticSession, CurrentServerSecurityLevel);
            if (specificResponse != null)
            {
                return specificResponse;
            }

            if (!Factory.IsRequestSupported(request.ServiceID))
            {
                negativeResponse.ResponseCode = NegativeResponseCodes.ServiceNotSupported;
            }
            else if (!Factory.IsRequestSupportedInSession(request.ServiceID, CurrentServerDiagnosticSession))
            {
                negativeResponse.ResponseCode = NegativeResponseCodes.ServiceNotSupportedInActiveSession;
            }
            else if (requiredSecurityLevel != SecurityAccessTypes.None && request.ServiceID != ServiceIDs.SecurityAccess && requiredSecurityLevel != CurrentServerSecurityLevel)
            {
                negativeResponse.ResponseCode = NegativeResponseCodes.SecurityAccessDenied;
            }
            else
            {
                return Factory.ValidateRequestSupplierSpecific(request, CurrentServerDiagnosticSession, CurrentServerSecurityLevel);
            }


            return negativeResponse;


        }

        private void SimulateServerDelay()
        {
            if (SimulatedServerDelay > 0)
            {
                Thread.Sleep(SimulatedServerDelay);
            }
        }

        /// <summary>
        /// Zero-filled bytes of the configured length for the identifier.
        /// </summary>
        private byte[] CreateDummyData(DataIdentifier identifier)
        {
            return new byte[Factory.GetDataLength(identifier)];
        }
        #endregion
    }
}
