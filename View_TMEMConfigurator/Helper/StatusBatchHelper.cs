/*
 * Collects status replies from devices and matches them to pending status requests, either one
 * request at a time or as a list. GetStatus and GetStatusAsync buffer a single StatusRequest, take
 * the batch helper's synchronizer, run a request action and poll until HandleResult fills the
 * request from interpreted bus data or from the action itself, or until a timeout. UpdateRequests
 * instead queues query actions for every open request in one batch, runs it, and reads the
 * received parameters back through paired result functions, repeating in rounds. Both paths share
 * BufferedRequests, guarded by bufferLock, and the ParameterBatchHelper, whose received parameters
 * are cleared and reset before its synchronizer is released. For the UMRR_RR family, reads and
 * results are built from a status type's batch instructions filtered by a parameter bit mask;
 * other families use fixed section and parameter reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SmartFrame.App.Settings.Module.View;
using static SmartFrame.App.Settings.Module.View.TMConfiguratorSettings;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils;
using SmartFrame.Basic.CANSpecUtils.RRStatus;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Modules.View.SMSCommand;

using SmartFrame.App.Manager.Helper;

using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.View.RALBETOCommand.Batch;
namespace SmartFrame.Modules.View.TMEMConfigurator.Helper
{
    /// <summary>
    /// Results arrive in two ways: the request actions raise them through HandleResult after their
    /// own batch, and the two public Handle methods raise them from interpreted CAN messages and
    /// channels delivered by the owner.
    /// </summary>
    public class StatusBatchHelper
    {
        /// <summary>
        /// Shared by every request on this instance; its Synchronizer serializes whole requests,
        /// and its received parameter list is where UpdateRequests reads results back from.
        /// </summary>
        private ParameterBatchHelper BatchHelper
        {
            get;
            set;
        }


        /// <summary>
        /// Holds open single requests and the requests queued by UpdateRequests; every access goes
        /// through bufferLock because HandleResult runs on whatever thread delivers the result.
        /// </summary>
        private List<SmartFrame.Modules.DataPro.Interpretation.StatusRequest> BufferedRequests { get; set; } = new List<StatusRequest>();


        


        /// <summary>
        /// Set from outside after construction and left null by the constructor; only the CAN
        /// message path reads it.
        /// </summary>
        public ICANSpecMapping CANSpecMapping 
        {
            get;
            set;
        }

        /// <summary>
        /// The getter shown always returns V4orAbove, so QueryPDIData uses the 8192 bit; a subclass
        /// can override it to select the 4096 bit instead.
        /// </summary>
        protected virtual SmartFrame.App.Settings.Module.View.TMConfiguratorSettings.SupportedTrackingGenerations SupportedTrackingGeneration
        {
            get
            {
               

                    return SmartFrame.App.Settings.Module.View.TMConfiguratorSettings.SupportedTrackingGenerations.V4orAbove;
               
            }
        }




        /// <summary>
        /// Multiplies ActionSynchronizer.DefaultActionTimeout to form the total wait in GetStatus
        /// and GetStatusAsync; it is not a count of resends, which happen every 100 polling passes.
        /// </summary>
        private static readonly int MaxTries = 3;




        /// <summary>
        /// The helper is stored without a null check, so a null helper surfaces only once a request
        /// reaches BatchHelper.
        /// </summary>
        public StatusBatchHelper(ParameterBatchHelper batchHelper)
        {
            BatchHelper = batchHelper;
        }


        /// <summary>
        /// Held only for short list operations and never while calling into the batch helper, while
        /// the batch synchronizer may already be held around it; taking the two in the other order
        /// nowhere here keeps them from deadlocking each other.
        /// </summary>
        private object bufferLock = new object();

        /// <summary>
        /// Event handler for interpreted CAN frames; a null args or a null message is dropped
        /// without raising anything.
        /// </summary>
        public void HandleInterpretedCANData(object sender, CANMessageEventArgs args)
        {
            if (args?.Message != null)
            {
                // Messages of other interpretation types are ignored, since HandleResult returns
                // at once on null.
                var result = UseInterpretationType((InterpretationTypes)args.Message.InterpretationType) ? HandleStatus(args) : null;
                HandleResult(result);
            }
        }

        /// <summary>
        /// Same filter as the CAN path, but the channel's source is used as device id directly,
        /// with no CANSpecMapping lookup; e is dereferenced at once, so it must not be null.
        /// </summary>
        public void HandleInterpretedChannel(object sender, IInterpretedChannel e)
        {
            var result = UseInterpretationType(e.InterpretationType) ? HandleStatus(e) : null;
            HandleResult(result);
        }

        /// <summary>
        /// Raised for every non-null result before buffer matching, on the thread that delivered
        /// it; UpdateRequests attaches a CANMessageRequestHandler here only for the length of its
        /// call.
        /// </summary>
        public event StatusResultHandler HandleStatusResult;
        /// <summary>
        /// Single sink for results: the two Handle methods, GetResultByAttributes and the
        /// unsupported-family branches all end here, so error results can also complete a waiting
        /// GetStatus when Matches accepts them.
        /// </summary>
        private void HandleResult(IStatusResult result)
        {
            if (result == null)
                return;
            HandleStatusResult?.Invoke(result);

            // HandleStatusResult subscribers are notified before the buffer is searched, so
            // handlers added by UpdateRequests see the result even when no buffered request
            // matches it.
            lock (bufferLock)
            {
                // Only the first open request that matches gets the result; a second identical
                // request waits for the next reply.
                var openRequest = BufferedRequests.Any()? BufferedRequests.FirstOrDefault((StatusRequest a) => (a.Result == null && (result?.Matches(a) ?? false))) : null;

                // Setting Result is what ends the polling loop of the GetStatus or GetStatusAsync
                // call that buffered this request.
                if(openRequest != null)
                    openRequest.Result = result;
            }
        }


        /// <summary>
        /// Accepts the same eighteen types that GetRequestAction maps, so every accepted message
        /// has a request path; TMIfc, bootloader and module control types, which only
        /// UpdateRequests handles, never get past this filter.
        /// </summary>
        private static bool UseInterpretationType(InterpretationTypes interType)
        {
            switch (interType)
            {
                case InterpretationTypes.PDIInfo:
                case InterpretationTypes.SWInfo:
                case InterpretationTypes.SEMData:
                case InterpretationTypes.POLY_STATUS:
                case InterpretationTypes.RAT_STATUS:
                case InterpretationTypes.HWInfo:
                case InterpretationTypes.SWInfo1:
                case InterpretationTypes.AppTMVersion:
                case InterpretationTypes.TrkVersion:
                case InterpretationTypes.AppTMVersionMM:
                case InterpretationTypes.TrkVersionMM:
                case InterpretationTypes.SplinesV2Info:
                case InterpretationTypes.SplineVersion:
                case InterpretationTypes.SplineStatus_Par:
                case InterpretationTypes.PolygonInfo:
                case InterpretationTypes.PolygonVersion:
                case InterpretationTypes.PolygonParameter:
                case InterpretationTypes.PolygonStatus:
                    return true;
                default:
                    return false;
            }
        }


        /// <summary>
        /// The device id is the channel source cast to int, and the fourth constructor argument is
        /// passed as null.
        /// </summary>
        private InterpretedStatusResult HandleStatus(IInterpretedChannel channel)
        {
            // ToDictionary throws on duplicate signal names, so a channel with two signals of the
            // same name cannot be turned into a result.
            var signals = channel.Signals.ToDictionary((IInterpretedSignal a) => a.Name, (IInterpretedSignal b) => b);
            return new InterpretedStatusResult(channel.Bus, (int)channel.Source, channel.InterpretationType, null, signals);
        }

        /// <summary>
        /// The bus number comes from the message and the device id from the ident of the frame that
        /// triggered it; a duplicate control signal name makes ToDictionary throw here too, and
        /// that exception leaves HandleInterpretedCANData uncaught.
        /// </summary>
        private InterpretedStatusResult HandleStatus(CANMessageEventArgs args)
        {
            // Without a mapping the CAN frame identifier cannot be translated into a device id, so
            // the message is ignored.
            if (CANSpecMapping == null)
                return null;
            ushort id = CANSpecMapping.IdentToID(args.Data.TriggerdCANFrame.Ident);
            var signals = args.Message.ControlSignals.ToDictionary((Signal a) => a.Name, (Signal b) => (IInterpretedSignal)b);
            return new InterpretedStatusResult(args.Message.BusNr, id, (InterpretationTypes)args.Message.InterpretationType, null, signals);
        }


        /// <summary>
        /// Blocking: the calling thread sleeps in 10 ms steps, so replies delivered on that same
        /// thread could not arrive while it waits. Returns the matching result, an
        /// ErrorStatusResult on timeout or exception, or null when the type has no request action
        /// or the synchronizer is busy.
        /// </summary>
        public IStatusResult GetStatus(IDeviceSWInfo deviceInfo, InterpretationTypes interType, object caller = null)
        {
            var requestAction = GetRequestAction(interType);
            if (requestAction == null)
                return null;

            // Without a caller the helper itself is the lock key, so all caller-less requests on
            // this instance share one synchronizer slot.
            var actionLock = caller ?? this;
            // If the synchronizer cannot be entered, null is returned and no request is buffered,
            // so callers must treat null as "not attempted" rather than as a timeout.
            if (!BatchHelper.Synchronizer.Enter(actionLock))
                return null;

            // ulong.MaxValue as mask means every parameter bit of the status is wanted.
            var request = new StatusRequest(deviceInfo, interType, SmartFrame.Modules.DataPro.Commander.StatusBatchHelper.GetDefaultRequestDataType(interType), (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)deviceInfo.UserIfcID.Value, 0, ulong.MaxValue);
            try
            {
                // From here on HandleResult can see the request, so a reply that arrives before
                // the first send still fills it.
                lock (bufferLock)
                {
                    BufferedRequests.Add(request);
                }

                try
                {
                    var start = Environment.TickCount;
                    // Counts polling passes; pass 0 sends at once because 0 % 100 is 0.
                    var count = 0;
                    // Result is filled from another thread by HandleResult when a matching reply
                    // arrives, or by the request action itself, so this loop only polls and never
                    // reads the bus directly.
                    while (request.Result == null)
                    {
                        // The overall budget is MaxTries times
                        // ActionSynchronizer.DefaultActionTimeout, measured from the first loop
                        // pass, so a slow request action eats into the same budget rather than
                        // extending it.
                        if (ThreadUtils.TimeoutOccured(start, MaxTries * ActionSynchronizer.DefaultActionTimeout))
                        {
                            request.Result = new ErrorStatusResult(deviceInfo, interType, string.Format("Timeout while getting status {0} for device {1} on bus {2}.", interType, deviceInfo.DeviceID, deviceInfo.BusNr));
                                break;
                        }
                        // The request action is re-sent only every 100th pass; at 10 ms per sleep
                        // that is roughly once per second, while replies arriving in between are
                        // picked up through HandleResult.
                        if (count % 100 == 0)
                            BatchHelper.DoBatch(actionLock, () => requestAction(deviceInfo));
                        Thread.Sleep(10);
                        count++;
                    }
                }
                catch (Exception exc)
                {
                    // An exception from a request action or DoBatch becomes an ErrorStatusResult
                    // carrying its message, so GetStatus does not throw for failures inside the
                    // loop.
                    request.Result = new ErrorStatusResult(deviceInfo, interType, exc.Message);
                }
                finally
                {
                    // The batch state is cleared and reset before the synchronizer is released, so
                    // the next holder never sees parameters received for this request.
                    BatchHelper.clearReceivedParameterList();
                    BatchHelper.ResetBatch();
                    BatchHelper.Synchronizer.Exit(actionLock);
                }
            }
            finally
            {
                // The request is removed from the buffer in an outer finally so it is dropped even
                // when the batch cleanup itself throws.
                lock (bufferLock)
                {
                    BufferedRequests.Remove(request);
                }
            }

            // Past the loop Result is always set, by a reply or by an error result, so GetStatus
            // returns null only from its two early returns.
            return request.Result;
        }
        
        /// <summary>
        /// Same protocol as GetStatus, but awaits Task.Delay and DoBatchAsync instead of blocking;
        /// when the type has no request action nothing is buffered and null is returned at once.
        /// </summary>
        public async Task<IStatusResult> GetStatusAsync(IDeviceSWInfo deviceInfo, InterpretationTypes interType, object caller = null)
        {
            var requestAction = GetRequestAction(interType);
            if (requestAction == null)
                return null;

            var request = new StatusRequest(deviceInfo, interType, SmartFrame.Modules.DataPro.Commander.StatusBatchHelper.GetDefaultRequestDataType(interType), (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)deviceInfo.UserIfcID.Value, 0, ulong.MaxValue);
            lock (bufferLock)
            {
                BufferedRequests.Add(request);
            }

            // The clock starts before Enter, so time spent acquiring the synchronizer counts
            // against the timeout.
            var start = Environment.TickCount;
            var count = 0;
            var actionLock = caller ?? this;
            // Unlike GetStatus, the request is buffered before the lock attempt; if the lock is
            // not obtained the loop is skipped and null is returned after the request is removed
            // again.
            var hasLock = BatchHelper.Synchronizer.Enter(actionLock);
            try
            {
                while (request.Result == null && hasLock)
                {
                    if (ThreadUtils.TimeoutOccured(start, MaxTries * ActionSynchronizer.DefaultActionTimeout))
                    {
                        request.Result = new ErrorStatusResult(deviceInfo, interType, string.Format("Timeout while getting status {0} for device {1} on bus {2}.", interType, deviceInfo.DeviceID, deviceInfo.BusNr));
                            break;
                    }
                    if (count % 100 == 0)
                        await BatchHelper.DoBatchAsync(actionLock, () => requestAction(deviceInfo));
                    await Task.Delay(10);
                    count++;
                }
            }
            catch (Exception exc)
            {
                request.Result = new ErrorStatusResult(deviceInfo, interType, exc.Message);
            }
            finally
            {
                // Batch cleanup and Exit run only when the lock was actually taken, so a failed
                // Enter never releases a lock held by someone else.
                if (hasLock)
                {
                    BatchHelper.clearReceivedParameterList();
                    BatchHelper.ResetBatch();
                    BatchHelper.Synchronizer.Exit(actionLock);
                }
            }

            // Removal happens after the synchronizer is released, so HandleResult may still fill
            // the request in between, which only changes the value returned.
            lock (bufferLock)
            {
                BufferedRequests.Remove(request);
            }

            // Null when the lock was not taken; otherwise a reply or an ErrorStatusResult.
            return request.Result;
        }

        /// <summary>
        /// Several types share an action: PDIInfo and HWInfo both use RequestHWInfo, SWInfo and
        /// SWInfo1 use RequestSWInfo, and POLY_STATUS and RAT_STATUS reuse the polygon and spline
        /// info actions. Any other type gives null, which makes GetStatus return null before
        /// touching the synchronizer.
        /// </summary>
        private Action<IDeviceSWInfo> GetRequestAction(InterpretationTypes interType)
        {
            switch (interType)
            {
                case InterpretationTypes.PDIInfo:
                    return RequestHWInfo;
                case InterpretationTypes.SWInfo:
                    return RequestSWInfo;
                case InterpretationTypes.SEMData:
                    return RequestSensorPosition;
                case InterpretationTypes.POLY_STATUS:
                    return RequestPolygonInfoData;
                case InterpretationTypes.RAT_STATUS:
                    return RequestSplinesV2InfoData;
                case InterpretationTypes.HWInfo:
                    return RequestHWInfo;
                case InterpretationTypes.SWInfo1:
                    return RequestSWInfo;
                case InterpretationTypes.AppTMVersion:
                    return RequestAppTMVersion;
                case InterpretationTypes.TrkVersion:
                    return RequestTRKVersion;
                case InterpretationTypes.AppTMVersionMM:
                    return RequestAppTMVersionMM;
                case InterpretationTypes.TrkVersionMM:
                    return RequestTRKVersionMM;
                case InterpretationTypes.SplinesV2Info:
                    return RequestSplinesV2InfoData;
                case InterpretationTypes.SplineVersion:
                    return RequestSplineStatusVersion;
                case InterpretationTypes.SplineStatus_Par:
                    return RequestSplineStatusParam;
                case InterpretationTypes.PolygonInfo:
                    return RequestPolygonInfoData;
                case InterpretationTypes.PolygonVersion:
                    return RequestPolygonVersion;
                case InterpretationTypes.PolygonParameter:
                    return RequestPolygonParam;
                case InterpretationTypes.PolygonStatus:
                    return RequestPolygonStatus;
            }
            return null;
        }

        /// <summary>
        /// Mask 0x10de selects parameters 1 to 4, 6, 7 and 12, the same value GetUpdateMask returns
        /// for HWInfo_PDI; the result is raised with type PDIInfo whether the caller asked for
        /// PDIInfo or HWInfo.
        /// </summary>
        private void RequestHWInfo(IDeviceSWInfo deviceInfo)
        {
            // Only the UMRR_RR family is read parameter by parameter; other families fall back to
            // a firmware and serial number update on the batch helper.
            if (Unit.IsFamilyUMRR_RR(deviceInfo.UnitType))
            { GetResultByAttributes(deviceInfo, new PDIInfo(), InterpretationTypes.PDIInfo, (ulong)0x10de); }
            else
            { BatchHelper.signalSensorsToSendSerial(deviceInfo.BusNr, deviceInfo.DeviceID, true); }
        }
        /// <summary>
        /// Mask 0x1800f selects parameters 0 to 3, 15 and 16; other families get the same serial
        /// request as for hardware info.
        /// </summary>
        private void RequestSWInfo(IDeviceSWInfo deviceInfo)
        {
            if (Unit.IsFamilyUMRR_RR(deviceInfo.UnitType))
            { GetResultByAttributes(deviceInfo, new SoftwareInfo(), InterpretationTypes.SWInfo, (ulong)0x1800f); }
            else
            { BatchHelper.signalSensorsToSendSerial(deviceInfo.BusNr, deviceInfo.DeviceID, true); }
        }

        /// <summary>
        /// No HandleResult call is made here, so the position reply must arrive through the Handle
        /// methods as SEMData; the batch state is cleared in finally even when starting the output
        /// throws.
        /// </summary>
        private void RequestSensorPosition(IDeviceSWInfo deviceInfo)
        {
            try
            {
                if (Unit.IsFamilyUMRR_RR(deviceInfo.UnitType))
                { BatchHelper.startSensorPositionOutputV2(deviceInfo.BusNr, deviceInfo.DeviceID, deviceInfo, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)deviceInfo.UserIfcID.Value); }
                else
                { BatchHelper.startSensorPositionOutput(deviceInfo.BusNr, deviceInfo.DeviceID); }

                BatchHelper.StartAndWaitForBatch();
            }
            finally
            {
                BatchHelper.clearReceivedParameterList();
                BatchHelper.ResetBatch();
            }
        }

        /// <summary>
        /// For other families an error result is raised at once, so a waiting GetStatus can end
        /// immediately instead of timing out, provided Matches accepts that error result for the
        /// request.
        /// </summary>
        private void RequestSplinesV2InfoData(IDeviceSWInfo deviceInfo)
        {
            if (Unit.IsFamilyUMRR_RR(deviceInfo.UnitType))
            { GetResultByAttributes(deviceInfo, new SplineStatus(), InterpretationTypes.RAT_STATUS); }
            else
            { HandleResult(new ErrorStatusResult(deviceInfo, InterpretationTypes.RAT_STATUS, string.Format("Spline status not supported for {0}.", deviceInfo.UnitType))); }

        }
        /// <summary>
        /// Mask 0x01 reads parameter 0 only; the fallback for other families raises its error with
        /// type RAT_STATUS rather than SplineVersion, so whether it completes the request depends
        /// on Matches.
        /// </summary>
        private void RequestSplineStatusVersion(IDeviceSWInfo deviceInfo)
        {
            if (Unit.IsFamilyUMRR_RR(deviceInfo.UnitType))
            { GetResultByAttributes(deviceInfo, new SplineStatus(), InterpretationTypes.SplineVersion, (ulong)0x01); }
            else { RequestSplinesV2InfoData(deviceInfo); };
        }
        /// <summary>
        /// Mask 0x3e reads parameters 1 to 5; the fallback error for other families also carries
        /// RAT_STATUS as its type.
        /// </summary>
        private void RequestSplineStatusParam(IDeviceSWInfo deviceInfo)
        {
            if (Unit.IsFamilyUMRR_RR(deviceInfo.UnitType))
            { GetResultByAttributes(deviceInfo, new SplineStatus(), InterpretationTypes.SplineStatus_Par, (ulong)0x3e); }
            else { RequestSplinesV2InfoData(deviceInfo); };
        }

        /// <summary>
        /// For other families the error is raised with type POLY_STATUS, which the three narrower
        /// polygon requests below fall back to as well.
        /// </summary>
        private void RequestPolygonInfoData(IDeviceSWInfo deviceInfo)
        {
            if (Unit.IsFamilyUMRR_RR(deviceInfo.UnitType))
            { GetResultByAttributes(deviceInfo, new PolygonStatus(), InterpretationTypes.POLY_STATUS); }
            else
            { HandleResult(new ErrorStatusResult(deviceInfo, InterpretationTypes.POLY_STATUS, string.Format("Polygon status not supported for {0}.", deviceInfo.UnitType))); }
        }
        /// <summary>
        /// Mask 0x01 reads the version parameter 0 only.
        /// </summary>
        private void RequestPolygonVersion(IDeviceSWInfo deviceInfo)
        {
            if (Unit.IsFamilyUMRR_RR(deviceInfo.UnitType))
            { GetResultByAttributes(deviceInfo, new PolygonStatus(), InterpretationTypes.PolygonVersion, (ulong)0x01); }
            else { RequestPolygonInfoData(deviceInfo); }
        }
        /// <summary>
        /// Mask 0x06 reads parameters 1 and 2.
        /// </summary>
        private void RequestPolygonParam(IDeviceSWInfo deviceInfo)
        {
            if (Unit.IsFamilyUMRR_RR(deviceInfo.UnitType))
            { GetResultByAttributes(deviceInfo, new PolygonStatus(), InterpretationTypes.PolygonParameter, (ulong)0x06); }
            else { RequestPolygonInfoData(deviceInfo); }
        }
        /// <summary>
        /// Mask 0x18 reads parameters 3 and 4.
        /// </summary>
        private void RequestPolygonStatus(IDeviceSWInfo deviceInfo)
        {
            if (Unit.IsFamilyUMRR_RR(deviceInfo.UnitType))
            { GetResultByAttributes(deviceInfo, new PolygonStatus(), InterpretationTypes.PolygonStatus, (ulong)0x18); }
            else { RequestPolygonInfoData(deviceInfo); }
        }
        private void RequestAppTMVersion(IDeviceSWInfo deviceInfo)
        {
            // For other families nothing is sent, so GetStatus for these types only ends by
            // timeout.
            if (Unit.IsFamilyUMRR_RR(deviceInfo.UnitType))
            { GetResultByAttributes(deviceInfo, new AppTMStatus(), InterpretationTypes.AppTMVersion); }
        }
        /// <summary>
        /// Mask 0x03 limits the read to parameters 0 and 1; other families queue nothing, as with
        /// the full version request.
        /// </summary>
        private void RequestAppTMVersionMM(IDeviceSWInfo deviceInfo)
        {
            if (Unit.IsFamilyUMRR_RR(deviceInfo.UnitType))
            { GetResultByAttributes(deviceInfo, new AppTMStatus(), InterpretationTypes.AppTMVersionMM, (ulong)0x03); }
        }
        /// <summary>
        /// As with the application version, families other than UMRR_RR send nothing and can only
        /// end by timeout.
        /// </summary>
        private void RequestTRKVersion(IDeviceSWInfo deviceInfo)
        {
            if (Unit.IsFamilyUMRR_RR(deviceInfo.UnitType))
            { GetResultByAttributes(deviceInfo, new TrackingStatus(), InterpretationTypes.TrkVersion); }
        }
        private void RequestTRKVersionMM(IDeviceSWInfo deviceInfo)
        {
            if (Unit.IsFamilyUMRR_RR(deviceInfo.UnitType))
            { GetResultByAttributes(deviceInfo, new TrackingStatus(), InterpretationTypes.TrkVersionMM, (ulong)0x03); }
        }

        /// <summary>
        /// Overload with every parameter bit set, used by types that read the whole status.
        /// </summary>
        private void GetResultByAttributes(IDeviceSWInfo deviceInfo, IDeviceStatus source, InterpretationTypes interType)
        {
            GetResultByAttributes(deviceInfo, source, interType, ulong.MaxValue);
        }

        /// <summary>
        /// Queues one device batch, runs it, and turns the received values into a result for
        /// HandleResult to match; any exception becomes an error result, and the batch state is
        /// cleared in finally so the next request starts with an empty received list.
        /// </summary>
        private void GetResultByAttributes(IDeviceSWInfo deviceInfo, IDeviceStatus source, InterpretationTypes interType, ulong mask)
        {
            try
            {
                // The instruction list is taken once and used for both the query and the
                // read-back, so both use the same section and parameter numbers.
                var parameter = BatchInstruction.GetInstructions(source);
                QueryResultByAttributes(deviceInfo, interType, mask, parameter);

                // A failed batch returns without a result; the waiting loop then resends or times
                // out.
                if (!BatchHelper.StartAndWaitForBatch())
                    return;
                // The result is built only from parameters whose bit is set in the mask; any
                // missing parameter makes it null, which HandleResult ignores.
                HandleResult(GetStatusResultByAttributes(deviceInfo, interType, mask, source, parameter));
            }
            catch (Exception exc)
            {
                HandleResult(new ErrorStatusResult(deviceInfo, interType, exc.Message));
            }
            finally
            {
                BatchHelper.clearReceivedParameterList();
                BatchHelper.ResetBatch();
            }
        }

        /// <summary>
        /// Updates the results of the corresponding status requests.
        /// The method does not return until the last request is fulfilled or the specified time period elapses.
        /// </summary>
        public bool UpdateRequests(IEnumerable<StatusRequest> requests, long timeOut = 2000, long minExpectedTime = 500, long maxExpectedTime = -1, object caller = null)
        {
            // The request objects are updated in place and the sequence is enumerated again in
            // every round, so callers read results from the same objects they passed in; an empty
            // list returns true without touching the synchronizer.
            if (!requests.Any())
                return true;

            var actionLock = caller ?? this;
            // When the synchronizer is held elsewhere, false is returned at once and no request is
            // touched.
            if (!BatchHelper.Synchronizer.Enter(actionLock))
                return false;

            // The handler is attached before any query is sent, so results raised through
            // HandleStatusResult during the batch fill the caller's requests directly.
            var handler = new CANMessageRequestHandler(requests);
            HandleStatusResult += handler.ResultHandler;
            
            try
            {
                // minExpectedTime is capped at a quarter of the timeout; for example with timeOut
                // 2000 it may be at most 500 ms.
                if (minExpectedTime > timeOut / 4)
                    minExpectedTime = timeOut / 4;
                // Deadline for starting another round; a round already begun may run past it,
                // since the check comes at the end of the loop.
                var maxTime = Environment.TickCount + timeOut;

                do
                {
                    // Requests that already have a result are skipped; once none is left to send
                    // the call counts as successful.
                    if (!QueryRequests(requests))
                        return true; // no more requests
                    
                    var minTime = Environment.TickCount + minExpectedTime;
                    bool timeOutFlag;
                    // maxExpectedTime is narrowed to int for the batch call; success and
                    // timeOutFlag are checked only after results were fetched, so a batch that
                    // fails after partial answers still fills those requests.
                    var success = BatchHelper.StartAndWaitForBatchWithTimeOut((int)maxExpectedTime, out timeOutFlag);
                    // Each round lasts at least minExpectedTime, giving slow devices time to
                    // answer before results are fetched.
                    if (!ThreadUtils.TimeoutReached(minTime))
                        Thread.Sleep(Convert.ToInt32(minTime - Environment.TickCount));

                    // True here needs every request in the list to hold a result; a request whose
                    // type has neither a query action nor a result function cannot be fetched, and
                    // once all others are done the next QueryRequests sends nothing, so the call
                    // returns true with that request still open.
                    if (FetchResults(requests))
                        return true; // all requests fulfilled

                    // A failed or timed out batch ends the call at once instead of repeating until
                    // maxTime.
                    if (!success || timeOutFlag)
                        return false; // batch error or device does not respond

                } while (!ThreadUtils.TimeoutReached(maxTime));
            }
            finally
            {
                // The handler is detached first, so results arriving during cleanup no longer
                // reach the caller's requests.
                HandleStatusResult -= handler.ResultHandler;
                lock (bufferLock)
                {
                    // The whole buffer is cleared, not just these requests, so open GetStatus
                    // requests of other callers lose their buffer entry too.
                    BufferedRequests.Clear();
                }
                
                BatchHelper.clearReceivedParameterList();
                BatchHelper.ResetBatch();
                BatchHelper.Synchronizer.Exit(actionLock);
            }

            // Reached only when the deadline passes with some request still open after a round
            // that succeeded without timing out.
            return false; // not all requests fulfilled
        }

        public async Task<bool> UpdateRequestsAsync(IEnumerable<StatusRequest> requests, long timeOut = 2000, long minExpectedTime = 500, long maxExpectedTime = -1, object caller = null)
        {
            // The synchronous method runs on a thread pool thread, because it blocks with
            // Thread.Sleep.
            return await Task.Run(() => UpdateRequests(requests, timeOut, minExpectedTime, maxExpectedTime, caller));
        }

        /// <summary>
        /// Queues the reads of each open request into the helper's pending batch and buffers it, so
        /// results raised through HandleResult can complete it as well. send becomes true even when
        /// the action queued nothing, for example BootloaderStatus for a family other than UMRR_RR.
        /// The narrowing actions AND the request mask again every round, which leaves it unchanged
        /// after the first time.
        /// </summary>
        private bool QueryRequests(IEnumerable<StatusRequest> requests)
        {
            bool send = false;
            foreach (var request in requests)
            {
                if (request.Result != null)
                    continue;
                var queryAction = GetQueryAction(request.InterpretationType);
                if (queryAction == null)
                    continue;
                queryAction(request);
                lock (bufferLock)
                {
                    // A request sent again in a later round is buffered only once.
                    if (!BufferedRequests.Contains(request))
                        BufferedRequests.Add(request);
                }
                
                send = true;
            }
            return send;
        }

        /// <summary>
        /// Returns true only when every request in the list holds a result afterwards; an empty
        /// list gives true, though UpdateRequests returns earlier in that case.
        /// </summary>
        private bool FetchResults(IEnumerable<StatusRequest> requests)
        {
            bool success = true;
            foreach (var request in requests)
            {
                if (request.Result != null)
                    continue;
                // A null result function or a null answer keeps Result unset, so the request is
                // queried again in the next round.
                request.Result = GetResultFunction(request.InterpretationType)?.Invoke(request) ?? request.Result;
                success &= (request.Result != null);
            }
            return success;
        }

        /// <summary>
        /// Covers 27 types, the same set as GetResultFunction; HWInfo and PDIInfo share
        /// QueryPDIData, and SWInfo, SWInfo1 and TMIfcInfo share QueryTMIfcInfo.
        /// </summary>
        public Action<StatusRequest> GetQueryAction(InterpretationTypes interType)
        {
            switch (interType)
            {
                case InterpretationTypes.AppTMVersion:
                    return QueryAppTMVersion;
                case InterpretationTypes.TrkVersion:
                    return QueryTRKVersion;
                case InterpretationTypes.AppTMVersionMM:
                    return QueryAppTMVersionMM;
                case InterpretationTypes.TrkVersionMM:
                    return QueryTRKVersionMM;
                case InterpretationTypes.SplinesV2Info:
                    return QuerySplineInfoData;
                case InterpretationTypes.SplineVersion:
                    return QuerySplineStatusVersion;
                case InterpretationTypes.SplineStatus_Par:
                    return QuerySplineStatusParam;
                case InterpretationTypes.PolygonInfo:
                    return QueryPolygonInfoData;
                case InterpretationTypes.PolygonVersion:
                    return QueryPolygonVersion;
                case InterpretationTypes.PolygonParameter:
                    return QueryPolygonParam;
                case InterpretationTypes.PolygonStatus:
                    return QueryPolygonStatus;
                case InterpretationTypes.HWInfo:
                    return QueryPDIData;
                case InterpretationTypes.PDIInfo:
                    return QueryPDIData;
                case InterpretationTypes.SWInfo:
                    return QueryTMIfcInfo;
                case InterpretationTypes.SWInfo1:
                    return QueryTMIfcInfo;
                case InterpretationTypes.TMIfcInfo:
                    return QueryTMIfcInfo;
                case InterpretationTypes.TMIfcVer:
                    return QueryTMIfcInfo_Ver;
                case InterpretationTypes.TMIfcVerMM:
                    return QueryTMIfcInfo_VerMM;
                case InterpretationTypes.TMIfcTime:
                    return QueryTMIfcInfo_Time;
                case InterpretationTypes.TMIfcVerG:
                    return QueryTMIfcInfo_VerG;
                case InterpretationTypes.TMIfcConfig:
                    return QueryTMIfcInfo_Config;
                case InterpretationTypes.TMIfcRegion:
                    return QueryTMIfcInfo_Region;
                case InterpretationTypes.TMIfcHWType:
                    return QueryTMIfcInfo_HWType;
                case InterpretationTypes.TMIfcHWSN:
                    return QueryTMIfcInfo_HWSN;
                case InterpretationTypes.TMIfcAcc:
                    return QueryTMIfcInfo_Acc;
                case InterpretationTypes.BootloaderStatus:
                    return QueryBootloaderStatus;
                case InterpretationTypes.ModControlStatus:
                    return QueryModCtrlStatus;
            }
            return null;
        }

        /// <summary>
        /// Each type here pairs with the query action of the same type in GetQueryAction, and
        /// FetchResults relies on that pairing to read back exactly what the query queued.
        /// </summary>
        public Func<StatusRequest, IStatusResult> GetResultFunction(InterpretationTypes interType)
        {
            switch (interType)
            {
                case InterpretationTypes.AppTMVersion:
                    return GetResultAppTMVersion;
                case InterpretationTypes.TrkVersion:
                    return GetResultTRKVersion;
                case InterpretationTypes.AppTMVersionMM:
                    return GetResultAppTMVersionMM;
                case InterpretationTypes.TrkVersionMM:
                    return GetResultTRKVersionMM;
                case InterpretationTypes.SplinesV2Info:
                    return GetResultSplineInfoData;
                case InterpretationTypes.SplineVersion:
                    return GetResultSplineVersion;
                case InterpretationTypes.SplineStatus_Par:
                    return GetResultSplineParam;
                case InterpretationTypes.PolygonInfo:
                    return GetResultPolygonInfoData;
                case InterpretationTypes.PolygonVersion:
                    return GetResultPolygonVersion;
                case InterpretationTypes.PolygonParameter:
                    return GetResultPolygonParam;
                case InterpretationTypes.PolygonStatus:
                    return GetResultPolygonStatus;
                case InterpretationTypes.HWInfo:
                    return GetResultPDIData;
                case InterpretationTypes.PDIInfo:
                    return GetResultPDIData;
                case InterpretationTypes.SWInfo:
                    return GetResultTMIfcInfo;
                case InterpretationTypes.SWInfo1:
                    return GetResultTMIfcInfo;
                case InterpretationTypes.TMIfcInfo:
                    return GetResultTMIfcInfo;
                case InterpretationTypes.TMIfcVer:
                    return GetResultTMIfcInfo_Ver;
                case InterpretationTypes.TMIfcVerMM:
                    return GetResultTMIfcInfo_VerMM;
                case InterpretationTypes.TMIfcTime:
                    return GetResultTMIfcInfo_Time;
                case InterpretationTypes.TMIfcVerG:
                    return GetResultTMIfcInfo_VerG;
                case InterpretationTypes.TMIfcConfig:
                    return GetResultTMIfcInfo_Config;
                case InterpretationTypes.TMIfcRegion:
                    return GetResultTMIfcInfo_Region;
                case InterpretationTypes.TMIfcHWType:
                    return GetResultTMIfcInfo_HWType;
                case InterpretationTypes.TMIfcHWSN:
                    return GetResultTMIfcInfo_HWSN;
                case InterpretationTypes.TMIfcAcc:
                    return GetResultTMIfcInfo_Acc;
                case InterpretationTypes.BootloaderStatus:
                    return GetResultBootloaderStatus;
                case InterpretationTypes.ModControlStatus:
                    return GetResultModCtrlStatus;
            }
            return null;
        }

        /// <summary>
        /// Each mask selects the parameter bits of a status that belong to one view; for example
        /// SplineStatus_Par 0x3e selects bits 1 to 5. Types not listed return ulong.MaxValue,
        /// meaning all parameters.
        /// </summary>
        public static ulong GetUpdateMask(InterpretationTypes interType)
        {
            switch (interType)
            {
                case InterpretationTypes.AppTMVersionMM: return 0x03; 
                case InterpretationTypes.TrkVersionMM: return 0x03; 
                case InterpretationTypes.SplineVersion: return 0x01; 
                case InterpretationTypes.SplineStatus_Par: return 0x3e; 
                case InterpretationTypes.PolygonVersion: return 0x01; 
                case InterpretationTypes.PolygonParameter: return 0x06; 
                case InterpretationTypes.PolygonStatus: return 0x18;
                case InterpretationTypes.SWInfo_Ver: return 0x02;
                case InterpretationTypes.SWInfo_TinyInfo: return 0x0e;
                case InterpretationTypes.SWInfo_BsData: return 0x010;
                // 0x0f0 selects parameters 4 to 7.
                case InterpretationTypes.SWInfo_ExBootVals: return 0x0f0;
                case InterpretationTypes.SWInfo_Param1: return 0x0f00;
                case InterpretationTypes.SWInfo_Param2: return 0x01000;
                case InterpretationTypes.SWInfo_Param_GPStore: return 0x0f000;
                case InterpretationTypes.SWInfo_Param_RunTimeAppli: return 0xf0000;
                case InterpretationTypes.SWInfo_Param_GPDo: return 0x0f00000;
                case InterpretationTypes.SWInfo_BaseVersion: return 0x03000000;
                // Same value RequestHWInfo passes for the PDIInfo attributes.
                case InterpretationTypes.HWInfo_PDI: return 0x010de;
                // 0x078000 selects parameters 15 to 18, overlapping SWInfo_TinyInfoExt below in
                // parameters 15 to 17.
                case InterpretationTypes.SWInfo_Branch: return 0x078000;
                case InterpretationTypes.SWInfo_TinyInfoExt: return 0x038000;
                case InterpretationTypes.SWInfo_Param_All: return 0x07ff1;
                case InterpretationTypes.SWInfo_Param_Base: return 0x031;
                // 0x0381bf selects parameters 0 to 5, 7, 8 and 15 to 17, leaving out 6 and 9 to
                // 14.
                case InterpretationTypes.SWInfo_All: return 0x0381bf;
                case InterpretationTypes.HWInfo_Ver: return 0x04;
                case InterpretationTypes.TMIfcVer: return 0x03f;
                case InterpretationTypes.TMIfcVerMM: return 0x01b;
                case InterpretationTypes.TMIfcVerG: return 0x04;
                // TMIfcConfig and TMIfcRegion both give 0x0100, parameter 8, so the two types
                // issue identical reads.
                case InterpretationTypes.TMIfcConfig: return 0x0100;
                case InterpretationTypes.TMIfcRegion: return 0x0100;
                case InterpretationTypes.TMIfcHWSN: return 0x0200;
                case InterpretationTypes.TMIfcHWType: return 0x0400;
                case InterpretationTypes.TMIfcTime: return 0x0180000;
                // 0x0380 * 0x10000 is 0x03800000, parameters 23 to 25.
                case InterpretationTypes.TMIfcAcc: return 0x0380 * 0x10000;
                default:
                    return ulong.MaxValue;
            }
        }

        /// <summary>
        /// The masks are ORed, so requesting TMIfcHWSN and TMIfcHWType gives 0x0200 | 0x0400 =
        /// 0x0600; no types gives 0.
        /// </summary>
        public static ulong GetUpdateMask(params InterpretationTypes[] types)
        {
            ulong mask = 0;
            foreach (var type in types)
                mask |= GetUpdateMask(type);
            return mask;
        }

        /// <summary>
        /// The two checks are independent, so one request can queue both the attribute reads and
        /// the fixed read of section 0x45 parameter 0, which is also passed to
        /// DefineOptionalParameter.
        /// </summary>
        private void QueryAppTMVersion(StatusRequest sr)
        {
            if (Unit.IsFamilyUMRR_0C_11(sr.DeviceInfo.UnitType))
            { QueryResultByAttributes(sr, new AppTMStatus()); }
            if (!Unit.IsFamilyUMRR_RR(sr.DeviceInfo.UnitType))
            {
                BatchHelper.AddToBatch(sr.DeviceInfo.BusNr, sr.DeviceInfo.DeviceID, 0x45, 0, 0, ReadWriteModes.ExecuteAndReturnAnswer);
                BatchHelper.DefineOptionalParameter(0x45, 0, sr.DeviceInfo.BusNr, sr.DeviceInfo.DeviceID);
            }
        }

        private void QueryAppTMVersionMM(StatusRequest sr)
        {
            // Narrowing the mask here changes the request itself, so the later result function
            // sees the same reduced mask.
            sr.Mask &= GetUpdateMask(InterpretationTypes.AppTMVersionMM);
            QueryAppTMVersion(sr);
        }

        /// <summary>
        /// Other families read section 0xc9 parameter 0x10, the value GetResultTRKVersion later
        /// takes from the received integers.
        /// </summary>
        private void QueryTRKVersion(StatusRequest sr)
        {
            if (Unit.IsFamilyUMRR_RR(sr.DeviceInfo.UnitType))
            { QueryResultByAttributes(sr, new TrackingStatus()); }
            else
            {
                BatchHelper.AddToBatch(sr.DeviceInfo.BusNr, sr.DeviceInfo.DeviceID, 0xc9, 0x10, 0, ReadWriteModes.ExecuteAndReturnAnswer);
                BatchHelper.DefineOptionalParameter(0xc9, 0x10, sr.DeviceInfo.BusNr, sr.DeviceInfo.DeviceID);
            }
        }

        private void QueryTRKVersionMM(StatusRequest sr)
        {
            sr.Mask &= GetUpdateMask(InterpretationTypes.TrkVersionMM);
            QueryTRKVersion(sr);
        }

        /// <summary>
        /// Other families read section 0x64, the same value GetResultSplineInfoData reads back.
        /// </summary>
        private void QuerySplineInfoData(StatusRequest sr)
        {
            if (Unit.IsFamilyUMRR_RR(sr.DeviceInfo.UnitType))
            { QueryResultByAttributes(sr, new SplineStatus()); }
            else
            {
                BatchHelper.AddToBatch(sr.DeviceInfo.BusNr, sr.DeviceInfo.DeviceID, 0x64, 0, 0, ReadWriteModes.ExecuteAndReturnAnswer);
                BatchHelper.DefineOptionalParameter(0x64, 0, sr.DeviceInfo.BusNr, sr.DeviceInfo.DeviceID);
            }
        }

        private void QuerySplineStatusVersion(StatusRequest sr)
        {
            sr.Mask &= GetUpdateMask(InterpretationTypes.SplineVersion);
            QuerySplineInfoData(sr);
        }

        private void QuerySplineStatusParam(StatusRequest sr)
        {
            sr.Mask &= GetUpdateMask(InterpretationTypes.SplineStatus_Par);
            QuerySplineInfoData(sr);
        }
        /// <summary>
        /// Section 70 and the literal 070 are both decimal 70, that is 0x46, since C# has no octal
        /// literals; GetResultPolygonInfoData reads 0x46 back.
        /// </summary>
        private void QueryPolygonInfoData(StatusRequest sr)
        {
            if (Unit.IsFamilyUMRR_RR(sr.DeviceInfo.UnitType))
            { QueryResultByAttributes(sr, new PolygonStatus()); }
            else
            {
                BatchHelper.AddToBatch(sr.DeviceInfo.BusNr, sr.DeviceInfo.DeviceID, 70, 0, 0, ReadWriteModes.ExecuteAndReturnAnswer);
                BatchHelper.DefineOptionalParameter(070, 0, sr.DeviceInfo.BusNr, sr.DeviceInfo.DeviceID);
            }
        }
        private void QueryPolygonVersion(StatusRequest sr)
        {
            sr.Mask &= GetUpdateMask(InterpretationTypes.PolygonVersion);
            QueryPolygonInfoData(sr);
        }
        private void QueryPolygonParam(StatusRequest sr)
        {
            sr.Mask &= GetUpdateMask(InterpretationTypes.PolygonParameter);
            QueryPolygonInfoData(sr);
        }
        private void QueryPolygonStatus(StatusRequest sr)
        {
            sr.Mask &= GetUpdateMask(InterpretationTypes.PolygonStatus);
            QueryPolygonInfoData(sr);
        }

        private void QueryPDIData(StatusRequest sr)
        {
            if (Unit.IsFamilyUMRR_RR(sr.DeviceInfo.UnitType))
            { QueryResultByAttributes(sr, new PDIInfo()); }
            else
            {
                // The parameter mask depends on the tracking generation: 128 + 8192 = 8320 for the
                // fifth, otherwise 128 + 4096 = 4224.
                var parameterMask = 128 + (SupportedTrackingGeneration == SupportedTrackingGenerations.V4orAbove ? 8192 : 4096);
                // Section 0 parameter 40 is the same as 0x28 passed to DefineOptionalParameter;
                // with the getter shown the parameter mask is 8320, and this read uses
                // ExecuteAndReturn while the other fixed reads use ExecuteAndReturnAnswer.
                BatchHelper.AddToBatch(sr.DeviceInfo.BusNr, sr.DeviceInfo.DeviceID, 0, 40 , parameterMask , ReadWriteModes.ExecuteAndReturn);
                BatchHelper.DefineOptionalParameter(00, 0x28, sr.DeviceInfo.BusNr, sr.DeviceInfo.DeviceID);
            }
        }

        private void QuerySWInfo(StatusRequest sr)
        {
            if (Unit.IsFamilyUMRR_RR(sr.DeviceInfo.UnitType))
            {
                var parameter = BatchInstruction.GetInstructions(new SoftwareInfo());
                // The software info parameters are split into two device batches, one holding the
                // tiny info bits and one holding all others.
                var tinyInfoMask = GetUpdateMask(InterpretationTypes.SWInfo_TinyInfoExt);
                // Example: with Mask ulong.MaxValue the first batch holds parameters 15 to 17
                // (0x38000) and the second all other set bits; a part that comes out zero adds no
                // batch.
                QueryResultByAttributes(sr.DeviceInfo, sr.InterpretationType, sr.Mask & tinyInfoMask, parameter);
                QueryResultByAttributes(sr.DeviceInfo, sr.InterpretationType, sr.Mask  &~tinyInfoMask, parameter);
            }
            else
            { 
                QueryPDIData(sr);
            }
        }
        private void QueryTMIfcInfo(StatusRequest sr)
        {
            if (Unit.IsFamilyUMRR_RR(sr.DeviceInfo.UnitType))
            { QueryResultByAttributes(sr, new TMInterfaceInfo()); }
            else
            {
                BatchHelper.AddToBatch(sr.DeviceInfo.BusNr, sr.DeviceInfo.DeviceID, 0x45, 0, 0, ReadWriteModes.ExecuteAndReturnAnswer);
                BatchHelper.DefineOptionalParameter(0x45, 0, sr.DeviceInfo.BusNr, sr.DeviceInfo.DeviceID);
                // For other families the PDI data is requested as well as the interface version.
                QueryPDIData(sr);
            }
        }

        /// <summary>
        /// These wrappers AND the mask with one view's bits and then share QueryTMIfcInfo; for
        /// non-UMRR_RR families the mask does not change what is queued, since the fixed reads
        /// ignore it.
        /// </summary>
        private void QueryTMIfcInfo_Ver(StatusRequest sr)
        {
            sr.Mask &= GetUpdateMask(InterpretationTypes.TMIfcVer);
            QueryTMIfcInfo(sr);
        }

        private void QueryTMIfcInfo_VerMM(StatusRequest sr)
        {
            sr.Mask &= GetUpdateMask(InterpretationTypes.TMIfcVerMM);
            QueryTMIfcInfo(sr);
        }

        /// <summary>
        /// 0x0180000 selects parameters 19 and 20.
        /// </summary>
        private void QueryTMIfcInfo_Time(StatusRequest sr)
        {
            sr.Mask &= GetUpdateMask(InterpretationTypes.TMIfcTime);
            QueryTMIfcInfo(sr);
        }

        private void QueryTMIfcInfo_VerG(StatusRequest sr)
        {
            sr.Mask &= GetUpdateMask(InterpretationTypes.TMIfcVerG);
            QueryTMIfcInfo(sr);
        }

        private void QueryTMIfcInfo_Config(StatusRequest sr)
        {
            sr.Mask &= GetUpdateMask(InterpretationTypes.TMIfcConfig);
            QueryTMIfcInfo(sr);
        }

        private void QueryTMIfcInfo_Region(StatusRequest sr)
        {
            sr.Mask &= GetUpdateMask(InterpretationTypes.TMIfcRegion);
            QueryTMIfcInfo(sr);
        }

        private void QueryTMIfcInfo_HWType(StatusRequest sr)
        {
            sr.Mask &= GetUpdateMask(InterpretationTypes.TMIfcHWType);
            QueryTMIfcInfo(sr);
        }

        private void QueryTMIfcInfo_HWSN(StatusRequest sr)
        {
            sr.Mask &= GetUpdateMask(InterpretationTypes.TMIfcHWSN);
            QueryTMIfcInfo(sr);
        }

        private void QueryTMIfcInfo_Acc(StatusRequest sr)
        {
            sr.Mask &= GetUpdateMask(InterpretationTypes.TMIfcAcc);
            QueryTMIfcInfo(sr);
        }

        /// <summary>
        /// Only UMRR_RR queues anything; for other families QueryRequests still counts the request
        /// as sent, and GetResultBootloaderStatus returns null for it.
        /// </summary>
        private void QueryBootloaderStatus(StatusRequest request)
        {
            if (Unit.IsFamilyUMRR_RR(request.DeviceInfo.UnitType))
            {
                QueryResultByAttributes(request, new BootloaderStatus());
            }
        }
        /// <summary>
        /// Same rule as the bootloader status: other families queue nothing and get null on fetch.
        /// </summary>
        private void QueryModCtrlStatus(StatusRequest request)
        {
            if (Unit.IsFamilyUMRR_RR(request.DeviceInfo.UnitType))
            {
                QueryResultByAttributes(request, new ModControlStatus());
            }
        }
        private IStatusResult GetResultAppTMVersion(StatusRequest sr)
        {
            if (Unit.IsFamilyUMRR_RR(sr.DeviceInfo.UnitType))
            { return GetStatusResultByAttributes(sr, new AppTMStatus()); }
            // OpenRadar first tries the attribute based read and falls back to the single version
            // byte only if that fails.
            if (sr.DeviceInfo.UnitType == UnitType.OpenRadar)
            {
                var result = GetStatusResultByAttributes(sr, new AppTMStatus());
                if (result != null)
                    return result;
            }
            // The mask check after this only concerns the fixed 0x45 read, since UMRR_RR returned
            // above and OpenRadar only reaches it when its attribute read gave null.
            var value = new StatusResult<NamedValues>(sr, new NamedValues());
            // If the mask holds none of the major and minor bits, an empty result is returned
            // without reading the bus.
            if (CalcUtil.IsMaskReset(sr.Mask, GetUpdateMask(InterpretationTypes.AppTMVersionMM)))
                return value;
            // A missing value makes the function return null, which leaves the request open for
            // the next round of UpdateRequests.
            var buffer = BatchHelper.GetReceivedInt(sr.DeviceInfo.BusNr, sr.DeviceInfo.DeviceID, 0x45, 0);
            if (!buffer.HasValue)
                return null;
            // Values below 20 are taken as a bare minor version; larger ones are split into tens
            // and ones, for example 23 gives major 2 and minor 3.
            if (buffer.Value < 20)
            {
                value.Parameter.SetValue("Major", 0);
                value.Parameter.SetValue("Minor", buffer.Value);
            }
            else
            {
                var major = buffer.Value / 10;
                value.Parameter.SetValue("Major", major);
                value.Parameter.SetValue("Minor", buffer.Value - major * 10);
            }
            return value;
        }



        /// <summary>
        /// Narrows to the major and minor bits before delegating; a mask with neither bit set gives
        /// an empty result without a read.
        /// </summary>
        private IStatusResult GetResultAppTMVersionMM(StatusRequest sr)
        {
            sr.Mask &= GetUpdateMask(InterpretationTypes.AppTMVersionMM);
            return GetResultAppTMVersion(sr);
        }

        private IStatusResult GetResultTRKVersion(StatusRequest sr)
        {
            if (Unit.IsFamilyUMRR_RR(sr.DeviceInfo.UnitType))
            { return GetStatusResultByAttributes(sr, new TrackingStatus()); }
            var value = new StatusResult<NamedValues>(sr, new NamedValues());
            if (CalcUtil.IsMaskReset(sr.Mask, GetUpdateMask(InterpretationTypes.TrkVersionMM)))
                return value;
            var buffer = BatchHelper.GetReceivedInt(sr.DeviceInfo.BusNr, sr.DeviceInfo.DeviceID, 0xc9, 0x10);
            if (!buffer.HasValue)
                return null;
            // The tracking version uses a threshold of 10: 7 gives major 0 and minor 7, 15 gives
            // major 1 and minor 5.
            if (buffer.Value < 10)
            {
                value.Parameter.SetValue("Major", 0);
                value.Parameter.SetValue("Minor", buffer.Value);
            }
            else
            {
                var major = buffer.Value / 10;
                value.Parameter.SetValue("Major", major);
                value.Parameter.SetValue("Minor", buffer.Value - major * 10);
            }
            return value;
        }

        private IStatusResult GetResultTRKVersionMM(StatusRequest sr)
        {
            sr.Mask &= GetUpdateMask(InterpretationTypes.TrkVersionMM);
            return GetResultTRKVersion(sr);
        }

        private IStatusResult GetResultSplineInfoData(StatusRequest sr)
        {
            if (Unit.IsFamilyUMRR_RR(sr.DeviceInfo.UnitType))
            { return GetStatusResultByAttributes(sr, new SplineStatus()); }
            var value = new StatusResult<NamedValues>(sr, new NamedValues());
            // SplinesV2Info is not listed in GetUpdateMask, so the check is against ulong.MaxValue
            // and an empty result comes only from a mask of zero.
            if (CalcUtil.IsMaskReset(sr.Mask, GetUpdateMask(InterpretationTypes.SplinesV2Info)))
                return value;
            var buffer = BatchHelper.GetReceivedInt(sr.DeviceInfo.BusNr, sr.DeviceInfo.DeviceID, 0x64, 0);
            // A missing answer or one above 0x40 is replaced by 8 splines; all status bits are
            // reported as set and 6 control points are assumed.
            if (!buffer.HasValue || buffer.Value > 0x40)
                buffer = 8;
            value.Parameter.SetValue("MaxNumber", Convert.ToUInt32(buffer.Value));
            value.Parameter.SetValue("NumberOfValidSplines", Convert.ToUInt32(buffer.Value));
            value.Parameter.SetValue("MaxNumberOfCtrlPoints", Convert.ToUInt32(6));
            value.Parameter.SetValue("Status_0_31", uint.MaxValue);
            value.Parameter.SetValue("Status_32_63", uint.MaxValue);
            return value;
        }

        private IStatusResult GetResultSplineVersion(StatusRequest sr)
        {
            sr.Mask &= GetUpdateMask(InterpretationTypes.SplineVersion);
            return GetResultSplineInfoData(sr);
        }

        private IStatusResult GetResultSplineParam(StatusRequest sr)
        {
            sr.Mask &= GetUpdateMask(InterpretationTypes.SplineStatus_Par);
            return GetResultSplineInfoData(sr);
        }
        /// <summary>
        /// Version and the two maximum values are set even when the polygon count is missing, so
        /// for non-UMRR_RR families this never returns null, unlike the version reads.
        /// </summary>
        private IStatusResult GetResultPolygonInfoData(StatusRequest sr)
        {
            if (Unit.IsFamilyUMRR_RR(sr.DeviceInfo.UnitType))
            { return GetStatusResultByAttributes(sr, new PolygonStatus()); }
            var value = new StatusResult<NamedValues>(sr, new NamedValues());
            // PolygonInfo is not listed in GetUpdateMask either, so only a zero mask skips the
            // read.
            if (CalcUtil.IsMaskReset(sr.Mask, GetUpdateMask(InterpretationTypes.PolygonInfo)))
                return value;
            var numberOfPolygons = BatchHelper.GetReceivedInt(sr.DeviceInfo.BusNr, sr.DeviceInfo.DeviceID, 0x46, 0);

            if (numberOfPolygons.HasValue)
            {
                uint status = 0;
                // Each polygon shifts the status left by four bits and ORs in 0xff; for example
                // two polygons give 0xff0 | 0xff = 0xfff. Zero or a negative count leaves status
                // 0.
                for (int i = 0; i < numberOfPolygons.Value; i++)
                {
                    status <<= 4;
                    status |= 0x0ff;
                }
                value.Parameter.SetValue("Status_0_7", status);
                value.Parameter.SetValue("Status_8_15", 0u);
            }
            //no version parameter
            value.Parameter.SetValue("Version", 0u);
            // Non-UMRR_RR devices are reported with fixed limits of 8 polygons and 8 control
            // points.
            value.Parameter.SetValue("MaxNumber", 8u);
            value.Parameter.SetValue("MaxNumberOfCtrlPoints", 8u);
            return value;
        }

        private IStatusResult GetResultPolygonVersion(StatusRequest sr)
        {
            sr.Mask &= GetUpdateMask(InterpretationTypes.PolygonVersion);
            return GetResultPolygonInfoData(sr);
        }

        private IStatusResult GetResultPolygonParam(StatusRequest sr)
        {
            sr.Mask &= GetUpdateMask(InterpretationTypes.PolygonParameter);
            return GetResultPolygonInfoData(sr);
        }

        private IStatusResult GetResultPolygonStatus(StatusRequest sr)
        {
            sr.Mask &= GetUpdateMask(InterpretationTypes.PolygonStatus);
            return GetResultPolygonInfoData(sr);
        }

        /// <summary>
        /// Non-UMRR_RR families always get null, so FetchResults never completes a PDIInfo or
        /// HWInfo request for them even though QueryPDIData sent a read.
        /// </summary>
        private IStatusResult GetResultPDIData(StatusRequest sr)
        {
            if (Unit.IsFamilyUMRR_RR(sr.DeviceInfo.UnitType))
            { return GetStatusResultByAttributes(sr, new PDIInfo()); }
            return null;
        }

        /// <summary>
        /// Mirrors QuerySWInfo for the attribute path and returns null for other families.
        /// </summary>
        private IStatusResult GetResultSWInfo(StatusRequest sr)
        {
            if (Unit.IsFamilyUMRR_RR(sr.DeviceInfo.UnitType))
            { return GetStatusResultByAttributes(sr, new SoftwareInfo()); }
            return null;
        }

        private IStatusResult GetResultTMIfcInfo(StatusRequest sr)
        {
            if (Unit.IsFamilyUMRR_RR(sr.DeviceInfo.UnitType))
            { return GetStatusResultByAttributes(sr, new TMInterfaceInfo()); }
            // The check uses the TMIfcVerMM bits 0x1b, parameters 0, 1, 3 and 4; for example a
            // TMIfcHWSN request narrowed to 0x0200 gets an empty result without reading the bus.
            var value = new StatusResult<NamedValues>(sr, new NamedValues());
            if (CalcUtil.IsMaskReset(sr.Mask, GetUpdateMask(InterpretationTypes.TMIfcVerMM)))
                return value;
            var buffer = BatchHelper.GetReceivedInt(sr.DeviceInfo.BusNr, sr.DeviceInfo.DeviceID, 0x45, 0);
            if (!buffer.HasValue)
                return null;
            // Values below 20 are reported as the first tracking generation with major 0; larger
            // ones as the fifth generation, split so that 21 gives major 2 and minor 1.
            if (buffer.Value < 20)
            {
                value.Parameter.SetValue("Generation", (int)TrackingGenerations.First);
                value.Parameter.SetValue("MajorVersion", 0);
                value.Parameter.SetValue("MinorVersion", buffer.Value);
            }
            else
            {
                value.Parameter.SetValue("Generation", (int)TrackingGenerations.Fifth);
                var major = buffer.Value / 10;
                value.Parameter.SetValue("MajorVersion", major);
                value.Parameter.SetValue("MinorVersion", buffer.Value - major * 10);
            }
            return value;
        }

        /// <summary>
        /// Each wrapper narrows the mask to its view before delegating, and the narrowing stays on
        /// the request object.
        /// </summary>
        private IStatusResult GetResultTMIfcInfo_Ver(StatusRequest sr)
        {
            sr.Mask &= GetUpdateMask(InterpretationTypes.TMIfcVer);
            return GetResultTMIfcInfo(sr);
        }

        private IStatusResult GetResultTMIfcInfo_VerMM(StatusRequest sr)
        {
            sr.Mask &= GetUpdateMask(InterpretationTypes.TMIfcVerMM);
            return GetResultTMIfcInfo(sr);
        }

        private IStatusResult GetResultTMIfcInfo_Time(StatusRequest sr)
        {
            sr.Mask &= GetUpdateMask(InterpretationTypes.TMIfcTime);
            return GetResultTMIfcInfo(sr);
        }

        private IStatusResult GetResultTMIfcInfo_VerG(StatusRequest sr)
        {
            sr.Mask &= GetUpdateMask(InterpretationTypes.TMIfcVerG);
            return GetResultTMIfcInfo(sr);
        }

        private IStatusResult GetResultTMIfcInfo_Config(StatusRequest sr)
        {
            sr.Mask &= GetUpdateMask(InterpretationTypes.TMIfcConfig);
            return GetResultTMIfcInfo(sr);
        }

        private IStatusResult GetResultTMIfcInfo_Region(StatusRequest sr)
        {
            sr.Mask &= GetUpdateMask(InterpretationTypes.TMIfcRegion);
            return GetResultTMIfcInfo(sr);
        }

        private IStatusResult GetResultTMIfcInfo_HWType(StatusRequest sr)
        {
            sr.Mask &= GetUpdateMask(InterpretationTypes.TMIfcHWType);
            return GetResultTMIfcInfo(sr);
        }

        private IStatusResult GetResultTMIfcInfo_HWSN(StatusRequest sr)
        {
            sr.Mask &= GetUpdateMask(InterpretationTypes.TMIfcHWSN);
            return GetResultTMIfcInfo(sr);
        }


        private IStatusResult GetResultTMIfcInfo_Acc(StatusRequest request)
        {
            // Only the UMRR_RR family has accuracy data; other families get null, so such a
            // request stays open until UpdateRequests times out.
            if (Unit.IsFamilyUMRR_RR(request.DeviceInfo.UnitType))
            {
                request.Mask &= GetUpdateMask(InterpretationTypes.TMIfcAcc);
                return GetResultTMIfcInfo(request);
            }
            return null;
        }

        private IStatusResult GetResultBootloaderStatus(StatusRequest request)
        {
            if (Unit.IsFamilyUMRR_RR(request.DeviceInfo.UnitType))
            {
                return GetStatusResultByAttributes(request, new BootloaderStatus());
            }
            return null;
        }

        private IStatusResult GetResultModCtrlStatus(StatusRequest request)
        {
            if (Unit.IsFamilyUMRR_RR(request.DeviceInfo.UnitType))
            {
                return GetStatusResultByAttributes(request, new ModControlStatus());
            }
            return null;
        }


        /// <summary>
        /// Builds the instruction list from the given status object on every call.
        /// </summary>
        private void QueryResultByAttributes(StatusRequest sr, IDeviceStatus source)
        {
            QueryResultByAttributes(sr.DeviceInfo, sr.InterpretationType, sr.Mask, BatchInstruction.GetInstructions(source));
        }

        private void QueryResultByAttributes(IDeviceSWInfo deviceInfo, InterpretationTypes interType, ulong mask, List<BatchInstruction> parameter)
        {
            // A zero mask adds no device batch at all, so an empty entry is never sent.
            if (mask == 0) return;
            var deviceBatch = new DeviceBatch(deviceInfo);
            foreach (var p in parameter)
            {
                // A parameter is added only when the bit with its parameter number is set in the
                // mask.
                if (CalcUtil.IsBitSet(mask, p.Parameter))
                    deviceBatch.AddUATEntry(p.Section, p.Parameter, p.EmptyValue, ReadWriteModes.ReadOnly, false);
            }
            // The device batch is only queued here; sending happens when the caller starts the
            // batch, so several queries in one UpdateRequests round share one send.
            BatchHelper.AddDeviceBatch(deviceBatch);
        }

        private IStatusResult GetStatusResultByAttributes(StatusRequest sr, IDeviceStatus source)
        {
            return GetStatusResultByAttributes(sr.DeviceInfo, sr.InterpretationType, sr.Mask, source, BatchInstruction.GetInstructions(source));
        }

        private IStatusResult GetStatusResultByAttributes(IDeviceSWInfo deviceInfo, InterpretationTypes interType, ulong mask, IDeviceStatus source, List<BatchInstruction> parameter)
        {
            // Every caller passes a new status instance, which the result carries along with the
            // device, type and interface id.
            var value = new StatusResult<IDeviceStatus>(deviceInfo, interType, source.GetType(), (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)deviceInfo.UserIfcID.Value, 0, source);
            foreach (var p in parameter)
            {
                if (CalcUtil.IsBitSet(mask, p.Parameter))
                {
                    Object buffer = null;
                    // Any unreceived parameter discards the whole result, so partial results are
                    // never returned.
                    if (!BatchHelper.GetReceivedUATParameterValue(deviceInfo.BusNr, deviceInfo.DeviceID, p.Section, p.Parameter, ref buffer, 0, 0, deviceInfo, 0, (SmartFrame.Basic.SMSInterfaceUtils.InterfaceID)deviceInfo.UserIfcID.Value))
                        return null;
                    // Values are stored under the instruction's name, not its parameter number.
                    value.Parameter.SetValue(p.Name, buffer);
                }
            }
            return value;
        }

        /// <summary>
        /// Assigns results raised during UpdateRequests to the caller's own request list, which may
        /// hold requests that are not in the shared buffer.
        /// </summary>
        private class CANMessageRequestHandler
        {
            // ReSharper disable once ConvertToAutoProperty
            private IEnumerable<StatusRequest> Requests;

            /// <summary>
            /// Keeps a reference to the caller's sequence, not a copy, so it sees the same request
            /// objects UpdateRequests fetches into.
            /// </summary>
            public CANMessageRequestHandler(IEnumerable<StatusRequest> requests)
            {
                Requests = requests;
            }

            /// <summary>
            /// Runs on the thread that raised HandleStatusResult and takes no lock, while
            /// UpdateRequests reads and writes the same requests.
            /// </summary>
            public void ResultHandler(IStatusResult result)
            {
                if (result == null)
                    return;
                foreach (var request in Requests)
                {
                    // Each result fills at most the first open request it matches.
                    if (request.Result == null && result.Matches(request))
                    {
                        request.Result = result;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Signature of HandleStatusResult; handlers only ever receive non-null results, since
        /// HandleResult returns before raising on null.
        /// </summary>
        public delegate void StatusResultHandler(IStatusResult result);
    }
}
