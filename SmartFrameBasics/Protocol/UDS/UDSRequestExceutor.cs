/*
 * Most public methods follow one path: Factory.CreateService builds a protocol request from the
 * outer command, RequestService sends it together with that command, the reply is cast to the
 * expected positive-response interface, and its fields are copied into a command result object. A
 * NegativeResponseException is caught and stored on the result rather than thrown. Progress,
 * status text and tester-present switching leave only through the four events. Shared state is the
 * IsRequestCanceled map, checked between exchanges in security access and download, and the Timing
 * object, which session start rewrites. Most methods are virtual, so a subclass can wrap single
 * services.
 */
using SmartFrame.Basic;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartFrame.Basic.Protocol.UDS
{
    /// <summary>
    /// Runs diagnostic requests through RequestService and turns negative responses into result
    /// objects; Factory, RequestService and Timing must be set before use.
    /// </summary>
    public class UDSRequestExceutor : IUDSRequestExecutor
    {
        /// <summary>
        /// Besides building requests, the factory computes security keys and reports its
        /// Implementation, which decides whether the download checks block checksums.
        /// </summary>
        public IUDSFactory Factory { get; set; }

        /// <summary>
        /// The methods read only positive replies, so negative replies must arrive as
        /// NegativeResponseException; RequestTimeoutException is retried only inside the download.
        /// </summary>
        public RequestServiceDelegate RequestService { get; set; }

        /// <summary>
        /// StartDiagnosticSession overwrites the server and client P2 fields of this shared object
        /// after each positive session reply.
        /// </summary>
        public TimingParameters Timing { get; set; }

        /// <summary>
        /// Keyed by target address; methods index it directly, so each target needs an entry before
        /// a request runs.
        /// </summary>
        public Dictionary<ushort, bool> IsRequestCanceled { get; set; }

        /// <summary>
        /// Only the factory is taken here; the cancel map starts empty, and RequestService and
        /// Timing remain unset until assigned.
        /// </summary>
        public UDSRequestExceutor(IUDSFactory factory)
        {
            Factory = factory;
            IsRequestCanceled = new Dictionary<ushort, bool>();
        }

        public event EventHandler<string> StatusMessage;
        /// <summary>
        /// Carries a percentage and the command it belongs to.
        /// </summary>
        public event EventHandler<Tuple<int, ISFCommandUDSRequest>> ProgressChanged;
        /// <summary>
        /// Carries overall block percentage, the 1-based block number, the block count and the
        /// command.
        /// </summary>
        public event EventHandler<Tuple<int, int, int, ISFCommandUDSRequest>> DownloadProgressChanged;
        /// <summary>
        /// Carries target address, bus and an on/off flag; session start and ECU reset raise it.
        /// </summary>
        public event EventHandler<Tuple<ushort, int, bool>> SetTesterPresent;

        /// <summary>
        /// Both requests are built from the same command, so they share its addressing; only the
        /// key request's access type is overwritten here.
        /// </summary>
        public virtual ISFCommandUDSResponse AccessSecurityLevel(SFCommandUDSRequestAccessSecurityLevel sfRequest)
        {
            if (sfRequest == null)
            {
                // A null command yields null rather than a failed result object.
                return null;
            }

            // Seed Request
            var pRequestSeed = Factory.CreateService<ISecurityAccess>(sfRequest);

            // Key Request
            var pRequestKey = Factory.CreateService<ISecurityAccess>(sfRequest);
            // The key subfunction is taken as the seed subfunction plus one, so seed levels must
            // be odd values with the key value right above.
            pRequestKey.SecurityAccessType = (SecurityAccessTypes)((byte)sfRequest.SecurityLevel + 1);

            var result = new SFCommandUDSResponseSuccess(sfRequest);

            try
            {
                // Seed anfordern
                var response = RequestService(pRequestSeed, sfRequest) as ISecurityAccessPositiveResponse;
                // Half progress marks the received seed; no further progress event follows in this
                // method.
                RaiseProgressChanged(50, sfRequest);

                // Cancellation is checked only between seed and key, and the exception leaves the
                // method because only negative responses are caught.
                if (IsRequestCanceled[sfRequest.TargetAddress])
                    throw new RequestCanceledException(pRequestSeed);

                // An all-zero seed means the level is already unlocked, so no key is computed or
                // sent.
                if (Helper.ConvertToUInt64(response.SecuritySeed) == 0)
                {
                    // Bereits im entsprechenden Sicherheitsmodus. Seed wurde nicht angefordert, daher auch kein Key nötig!
                    result.Message = "Security level was already unlocked.";
                    result.Success = true;

                    return result;
                }

                // Seed erhalten, Key berechnen & senden!
                pRequestKey.SecurityAccessDataRecord = Factory.CalcKey(response.SecuritySeed, sfRequest.SecurityLevel);
                // Only a negative response is caught here; timeouts and cancellation propagate to
                // the caller.
                response = RequestService(pRequestKey, sfRequest) as ISecurityAccessPositiveResponse;

                // Reaching this line means both exchanges returned without throwing.
                result.Success = true;
            }
            catch (NegativeResponseException e)
            {
                // A negative reply to either the seed or the key request lands here, and Message
                // stays unset.
                result.NegativeResponse = e.NegativeResponse;
                result.Success = false;
            }
            return result;
        }

        /// <summary>
        /// Each block runs the sequence RequestDownload, chunked TransferData, RequestTransferExit
        /// and an optional checksum comparison. Unlike the other methods, every exception is turned
        /// into a failed result, so cancellation and exhausted retries do not propagate.
        /// </summary>
        public virtual ISFCommandUDSResponse DownloadData(SFCommandUDSRequestDownload sfRequest)
        {
            // A null command and a command without a file both return null.
            if (sfRequest?.File == null)
                return null;

            // Always holds the latest protocol request, so a cancellation exception names the
            // exchange that was in progress.
            IUDSRequest request = null;

            var result = new SFCommandUDSResponseSuccess(sfRequest);

            try
            {
                // Starting point for the duration printed after the last block.
                var ticks = Environment.TickCount;

                // Percent per block, e.g. 4 blocks give 25 each; an empty block list divides by
                // zero into infinity.
                var progressTotalBlocks = 100.0f / sfRequest.File.Blocks.Count;
                // Zero-based index of the current block, used for block progress and the status
                // message.
                var progressCurrentBlock = 0;

                // Total bytes over all blocks, the base of byte progress; blocks of 300 and 700
                // bytes give 1000.
                var progressTotal = sfRequest.File.Blocks.Sum(a => a.ByteData.Count);
                var progressCurrent = 0.0f;

                foreach (var b in sfRequest.File.Blocks)
                {
                    // Start address and size are sent big-endian; only as many bytes as the
                    // converted values hold are copied into the request fields.
                    var adr = BitConverter.GetBytes(b.StartAddress);
                    if (BitConverter.IsLittleEndian)
                        Array.Reverse(adr);

                    var bytes = b.ByteData.ToArray();

                    var pRequestDownload = Factory.CreateService<IRequestDownload>(sfRequest);
                    request = pRequestDownload;

                    // The destination arrays come from the factory-built request and must be at
                    // least as long as the converted value, otherwise BlockCopy throws.
                    Buffer.BlockCopy(adr, 0, pRequestDownload.MemoryAddress, 0, adr.Length);

                    // The length is an int, so this is always four bytes; 600 becomes 00 00 02 58
                    // after reversal.
                    var size = BitConverter.GetBytes(bytes.Length);
                    if (BitConverter.IsLittleEndian)
                        Array.Reverse(size);

                    Buffer.BlockCopy(size, 0, pRequestDownload.MemorySize, 0, size.Length);

                    var pResponse = RequestService(pRequestDownload, sfRequest) as IRequestDownloadPositiveResponse;

                    // Thrown here, it is caught by the general handler below and reported through
                    // Message.
                    if (IsRequestCanceled[sfRequest.TargetAddress])
                        throw new RequestCanceledException(request);

                    // The block length has to fit the conversion into a 32-bit count.
                    if (pResponse.MaxNumberOfBlockLength.Length > 4)
                        throw new InvalidOperationException("Cannot process MaxNumberOfBlockLength with more than 4 bytes.");

                    // Two bytes are reserved for the service byte and sequence counter, e.g.
                    // 0x0102 allows 256 data bytes per transfer.
                    var maxLength = (int)Helper.ConvertToUInt64(pResponse.MaxNumberOfBlockLength) - 2;
                    // One extra request covers the remainder, e.g. 600 bytes at 256 give 3
                    // requests of 256, 256 and 88.
                    var numRequests = bytes.Length / maxLength + 1;
                    // The index is 1-based because it serves as both chunk number and sequence
                    // counter.
                    for (var i = 1; i <= numRequests; i++)
                    {
                        var currentLength = 0;
                        // Only a RequestTimeoutException on the first two tries is retried; a
                        // third timeout, or any other exception, ends the whole download.
                        var retrys = 3;
                        for (var j = 0; j < retrys; j++)
                        {
                            try
                            {
                                var pTransferData = Factory.CreateService<ITransferData>(sfRequest);
                                request = pTransferData;
                                // With 600 bytes and maxLength 256, chunks one and two take 256
                                // and chunk three takes 600 % 256 = 88.
                                currentLength = i == numRequests ? bytes.Length % maxLength : maxLength;
                                // When the length divides evenly the last request would be empty,
                                // so it is skipped.
                                if (currentLength == 0)
                                    break;
                                // The sequence counter starts at 1 and wraps from 255 to 0.
                                pTransferData.BlockSequenceCounter = (byte)((i) % 256);
                                var present = new byte[currentLength];
                                // Chunks are read back to back; chunk three of the example starts
                                // at offset 512.
                                Buffer.BlockCopy(bytes, (i - 1) * maxLength, present, 0, currentLength);
                                pTransferData.TransferRequestParameterRecord = present;
                                RequestService(pTransferData, sfRequest);
                                if (IsRequestCanceled[sfRequest.TargetAddress])
                                    throw new RequestCanceledException(request);
                                // A send that returns leaves the retry loop after one try.
                                break;
                            }
                            catch (RequestTimeoutException) when (j < retrys - 1)
                            {
                                // The number shown counts the failed try from 1.
                                RaiseStatusMessage(String.Format("Resending TransferData request, attempt #{0}", j + 1));
                            }
                        }

                        // A skipped empty last chunk adds 0; after 512 of 1000 bytes the event
                        // reports 51.
                        progressCurrent += currentLength;
                        RaiseProgressChanged((int)((progressCurrent / progressTotal) * 100), sfRequest);
                    }

                    // Übertragung beenden
                    var pRequestTransferExit = Factory.CreateService<IRequestTransferExit>(sfRequest);
                    request = pRequestTransferExit;

                    // The exit reply is only inspected further when it is the checksum-carrying
                    // type.
                    var pRTEPositiveResponse = RequestService(pRequestTransferExit, sfRequest) as IRequestTransferExitPositiveResponse;

                    if (IsRequestCanceled[sfRequest.TargetAddress])
                        throw new RequestCanceledException(request);

                    // Only this implementation returns a checksum for the block, and a mismatch
                    // stops the whole download at that block.
                    if (Factory.Implementation == UDSImplementations.SELDATRO && pRTEPositiveResponse is SELDATRORequestTransferExitPositiveResponse)
                    {
                        var pSeldatroResponse = pRTEPositiveResponse as SELDATRORequestTransferExitPositiveResponse;

                        // The checksum covers the whole block just sent, not single transfers.
                        var crc = CRC16.FFFF.ComputeChecksum(bytes);

                        // A mismatch returns at once with Message set and NegativeResponse empty,
                        // and no later block is sent.
                        if (crc != pSeldatroResponse.BlockCRCValue)
                        {
                            result.Message = string.Format("CRCs do not match. Server: 0x{0:X} Client: 0x{1:X}", pSeldatroResponse.BlockCRCValue, crc);
                            result.Success = false;
                            return result;
                        }

                        // With four blocks, finishing block two reports 25 * 2 = 50; this event is
                        // raised only on the checksum path.
                        RaiseDownloadProgressChanged((int)(progressTotalBlocks * (progressCurrentBlock + 1)), progressCurrentBlock + 1, sfRequest.File.Blocks.Count, sfRequest);
                        RaiseStatusMessage(string.Format("Client: Block {0} of {1} successfully downloaded.", progressCurrentBlock + 1, sfRequest.File.Blocks.Count));
                    }

                    // Advances for every block, whether or not a checksum was checked.
                    progressCurrentBlock++;
                }

                // TickCount is in milliseconds, e.g. 12345 shows as 12s 345ms.
                var time = Environment.TickCount - ticks;
                RaiseStatusMessage(string.Format("Download time: {0}s {1}ms", time / 1000, time % 1000));

                // Reached only when every block passed its exchanges and any checksum check.
                result.Success = true;
            }
            catch (NegativeResponseException e)
            {
                // Negative replies from any of the download, transfer or exit requests are stored
                // as the response object.
                result.NegativeResponse = e.NegativeResponse;
                result.Success = false;
            }
            catch (Exception e)
            {
                // Cancellation, exhausted retries, an over-long block length and failed casts all
                // end here with only the exception text kept.
                result.Message = e.Message;
                result.Success = false;
            }

            return result;
        }

        /// <summary>
        /// On a positive reply the power-down time is copied and keep-alive is switched off for
        /// this target and bus.
        /// </summary>
        public virtual ISFCommandUDSResponse ECUReset(SFCommandUDSRequestECUReset sfRequest)
        {
            if (sfRequest == null)
                return null;

            var result = new SFCommandUDSResponseECUReset(sfRequest);

            var pRequest = Factory.CreateService<IECUReset>(sfRequest);

            try
            {
                // A reply of another type makes the cast null and the next line throw, which is
                // not caught here.
                var pResponse = RequestService(pRequest, sfRequest) as IECUResetPositiveResponse;

                result.PowerDownTime = pResponse.PowerDownTime;
                result.Success = true;

                // After a reset the keep-alive for this target is switched off, since the session
                // on the unit ends.
                SetTesterPresent?.Invoke(this, new Tuple<ushort, int, bool>(sfRequest.TargetAddress, sfRequest.Bus, false));
            }
            catch (NegativeResponseException e)
            {
                result.NegativeResponse = e.NegativeResponse;
                result.Success = false;
            }

            return result;
        }

        /// <summary>
        /// Results mirror the request's split: standard-identifier data and custom-identifier data
        /// are copied as separate collections.
        /// </summary>
        public virtual ISFCommandUDSResponse ReadDataByIdentifier(SFCommandUDSRequestReadDataByIdentifier sfRequest)
        {
            if (sfRequest == null)
                return null;

            var pRequest = Factory.CreateService<IReadDataByIdentifier>(sfRequest);

            var result = new SFCommandUDSResponseReadDataByIdentifier(sfRequest);

            try
            {
                var pResponse = RequestService(pRequest, sfRequest) as IReadDataByIdentifierPositiveResponse;

                result.Data = pResponse.Data;
                result.CustomData = pResponse.CustomData;
                result.Success = true;
            }
            catch (NegativeResponseException e)
            {
                result.NegativeResponse = e.NegativeResponse;
                result.Success = false;
            }

            return result;
        }

        /// <summary>
        /// On success the identifier, its custom value, the routine info and the status record are
        /// taken from the reply as they stand.
        /// </summary>
        public virtual ISFCommandUDSResponse RoutineControl(SFCommandUDSRequestRoutineControl sfRequest)
        {
            if (sfRequest == null)
                return null;

            var pRequest = Factory.CreateService<IRoutineControl>(sfRequest);

            var result = new SFCommandUDSResponseRoutineControl(sfRequest);

            try
            {
                var pResponse = RequestService(pRequest, sfRequest) as IRoutineControlPositiveResponse;

                result.Success = true;
                result.RoutineIdentifier = pResponse.RoutineIdentifier;
                result.CustomRoutineIdentifier = pResponse.CustomRoutineIdentifier;
                result.RoutineInfo = pResponse.RoutineInfo;
                result.RoutineStatusRecord = pResponse.RoutineStatusRecord;
            }
            catch (NegativeResponseException e)
            {
                result.Success = false;
                result.NegativeResponse = e.NegativeResponse;
            }

            return result;
        }

        /// <summary>
        /// A suppressed positive response sets success early, but any send that returns sets it
        /// again regardless; a negative response overrides both.
        /// </summary>
        public virtual ISFCommandUDSResponse SendTesterPresent(SFCommandUDSRequestTesterPresent sfRequest)
        {
            var pRequest = Factory.CreateService<ITesterPresent>(sfRequest);

            var result = new SFCommandUDSResponseSuccess(sfRequest);

            // With suppressed response, success is assumed up front because no answer is expected.
            if (sfRequest.SuppressPositiveResponse)
                result.Success = true;

            try
            {
                RequestService(pRequest, sfRequest);
                result.Success = true;
            }
            catch (NegativeResponseException e)
            {
                result.Success = false;
                result.NegativeResponse = e.NegativeResponse;
            }

            return result;
        }

        /// <summary>
        /// A reply that is not the session positive-response type still counts as success, but
        /// leaves Timing and tester present untouched.
        /// </summary>
        public virtual ISFCommandUDSResponse StartDiagnosticSession(SFCommandUDSRequestDiagnosticSessionControl sfRequest)
        {
            if (sfRequest == null)
                return null;

            var pRequest = Factory.CreateService<IDiagnosticSessionControl>(sfRequest);

            var result = new SFCommandUDSResponseSuccess(sfRequest);

            try
            {
                // Timing is only updated when the response carries timing values; the enhanced
                // value is multiplied by 10 before use.
                if (RequestService(pRequest, sfRequest) is IDiagnosticsSessionControlPositiveResponse pPositiveResponse)
                {
                    // Werte für P2 Timeouts setzen!
                    Timing.P2_Server = pPositiveResponse.P2_Server_Max;
                    // A received 500 becomes 5000 here, while P2_Server is used as received.
                    Timing.P2_Enhanced_Server = pPositiveResponse.P2_Enhanced_Server_Max * 10;

                    // Client timeouts are the server values plus the fixed margin Delta_P2.
                    Timing.P2_Client = Timing.P2_Server + Timing.Delta_P2;
                    // With P2_Server 50 and Delta_P2 20, the client value becomes 70.
                    Timing.P2_Enhanced_Client = Timing.P2_Enhanced_Server + Timing.Delta_P2;

                    // Keep-alive runs only for non-default sessions that ask for it; every other
                    // case turns it off.
                    if (sfRequest.KeepSessionAlive && sfRequest.SessionType != DiagnosticSessionTypes.DefaultSession)
                    {
                        SetTesterPresent?.Invoke(this, new Tuple<ushort, int, bool>(sfRequest.TargetAddress, sfRequest.Bus, true));
                    }
                    else
                    {
                        SetTesterPresent?.Invoke(this, new Tuple<ushort, int, bool>(sfRequest.TargetAddress, sfRequest.Bus, false));
                    }
                }

                result.Success = true;
            }
            catch (NegativeResponseException e)
            {
                result.Success = false;
                result.NegativeResponse = e.NegativeResponse;
            }

            return result;
        }

        /// <summary>
        /// Writes one identifier per request, standard ones first and custom ones after, and keeps
        /// going after a failed write.
        /// </summary>
        public virtual ISFCommandUDSResponse WriteDataByIdentifier(SFCommandUDSRequestWriteDataByIdentifer sfRequest)
        {
            var result = new SFCommandUDSResponseSuccess(sfRequest);

            // Both lists empty divides by zero; the resulting progress values are then
            // meaningless.
            var progresStep = 100.0f / (sfRequest.Data.Count + sfRequest.CustomData.Count);
            // Counts processed writes, failed ones included.
            var progress = 0;
            // Once set, no later successful write can make the overall result succeed.
            var failed = false;

            // Normal DIDs
            foreach (var data in sfRequest.Data)
            {
                // Each write gets its own request from the factory; the tuple's first item is the
                // identifier and the second the data record.
                var pRequest = Factory.CreateService<IWriteDataByIdentifer>(sfRequest);
                pRequest.DataIdentifier = data.Item1;
                pRequest.DataRecord = data.Item2;

                try
                {
                    RequestService(pRequest, sfRequest);
                    // Progress is reported before incrementing, so the last write reports one step
                    // short of 100.
                    RaiseProgressChanged((int)(progresStep * progress), sfRequest);
                    // Success stays false once any write has failed; the message names the last
                    // failed write.
                    result.Success = !failed;
                }
                catch (NegativeResponseException ene)
                {
                    result.Message = String.Format("Write DataIdentifier {0} failed. Reason: {1}", pRequest.DataIdentifier, ene.NegativeResponse.ToString());
                    result.Success = false;
                    failed = true;
                }

                // Counted even on failure so later reports stay aligned; four writes give steps of
                // 25 and reports of 0, 25, 50 and 75.
                progress++;
            }

            // Custom DIDs
            foreach (var data in sfRequest.CustomData)
            {
                var pRequest = Factory.CreateService<IWriteDataByIdentifer>(sfRequest);
                // Custom writes send the Custom marker with the raw value beside it, the same
                // pairing the response parser produces.
                pRequest.DataIdentifier = DataIdentifier.Custom;
                pRequest.CustomDataIdentifier = data.Item1;
                pRequest.DataRecord = data.Item2;

                try
                {
                    RequestService(pRequest, sfRequest);
                    RaiseProgressChanged((int)(progresStep * progress), sfRequest);
                    result.Success = !failed;
                }
                catch (NegativeResponseException ene)
                {
                    result.Message = String.Format("Write DataIdentifier {0} failed. Reason: {1}", pRequest.DataIdentifier, ene.NegativeResponse.ToString());
                    result.Success = false;
                    failed = true;
                }

                progress++;
            }
            // With both lists empty no write runs and Success keeps the value the result object
            // starts with.
            return result;
        }

        /// <summary>
        /// A negative reply is recorded only as Message text; NegativeResponse is not set by this
        /// method.
        /// </summary>
        public virtual ISFCommandUDSResponse ReadDTCInformation(SFCommandUDSRequestReadDTCInformation sfRequest)
        {
            var result = new SFCommandUDSResponseReadDTCInformation(sfRequest);

            var pRequest = Factory.CreateService<IReadDTCInformation>(sfRequest);

            try
            {
                var pResponse = RequestService(pRequest, sfRequest) as IReadDTCInformationPositiveReponse;

                result.ReportType = pResponse.ReportType;
                result.DTCData = pResponse.DTCData;
                result.Success = true;
            }
            catch (NegativeResponseException ene)
            {
                // The report type named is the one on the built request, not one from a reply.
                result.Message = String.Format("Read DTC information {0} failed. Reason: {1}", pRequest.ReportType, ene.NegativeResponse.ToString());
                result.Success = false;
            }

            return result;
        }

        /// <summary>
        /// Not virtual, so subclasses cannot wrap this service; the four copied fields come
        /// straight from the reply, and ControlState refers to the reply's array.
        /// </summary>
        public ISFCommandUDSResponse IOControlByIdentifier(SFCommandUDSRequestIOControlByIdentifier sfRequest)
        {
            var result = new SFCommandUDSResponseIOControlByIdentifier(sfRequest);

            var pRequest = Factory.CreateService<IIOControlByIdentifier>(sfRequest);

            try
            {
                var response = RequestService(pRequest, sfRequest) as IIOControlByIdentifierPositiveResponse;

                result.DataIdentifier = response.DataIdentifier;
                result.CustomDataIdentifer = response.CustomDataIdentifier;
                result.IOControlParameter = response.IOControlParameter;
                result.ControlState = response.ControlState;

                result.Success = true;
            }
            catch (NegativeResponseException nex)
            {
                result.Message = String.Format("IO Control by Identifier {0} failed. Reason: {1}", pRequest.DataIdentifier, nex.NegativeResponse.ToString());
                result.Success = false;
            }

            return result;
        }


        /// <summary>
        /// Raised only when someone is subscribed; subclasses report through the same events, as
        /// the retry executor does with status text.
        /// </summary>
        protected void RaiseProgressChanged(int progress, ISFCommandUDSRequest request)
        {
            ProgressChanged?.Invoke(this, new Tuple<int, ISFCommandUDSRequest>(progress, request));
        }

        /// <summary>
        /// Used only by the checksum path of the download after a block passes.
        /// </summary>
        protected void RaiseDownloadProgressChanged(int totalProgress, int currentBlock, int totalBlocks, ISFCommandUDSRequest request)
        {
            DownloadProgressChanged?.Invoke(this, new Tuple<int, int, int, ISFCommandUDSRequest>(totalProgress, currentBlock, totalBlocks, request));
        }

        /// <summary>
        /// The retry executor calls this before each attempt, and the download calls it for resends
        /// and the total duration.
        /// </summary>
        protected void RaiseStatusMessage(string message)
        {
            StatusMessage?.Invoke(this, message);
        }
    }
}
