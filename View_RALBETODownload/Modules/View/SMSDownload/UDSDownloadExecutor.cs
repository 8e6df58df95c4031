/*
 * Drives a firmware download to an ECU over UDS: requests go out as SFCommand objects through
 * RaiseNewCommand, and replies come back through ReceiveSFCommand. The receive side pushes
 * responses, negative responses and response-pending notices into a concurrent queue, and
 * WaitAndGetResponse polls that queue on the sending thread. Polling ends on a matching answer, a
 * cancel, a device timeout notice or the answer deadline. PrepareDownload sets the UDS settings
 * that the session and security step then reads, and reads ECU identity data. Download sends the
 * file in one request, and FinishDownload runs integrity and compatibility routines and then a
 * hard reset.
 */
using SmartFrame.App.Manager;
using SmartFrame.App.Module.IO;
using SmartFrame.Basic.Download;
using SmartFrame.Modules.View.SMSCommand;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;

namespace SmartFrame.Modules.View.SMSDownload
{
    /// <summary>
    /// Holds the fields of a DSP echo message; Status turns the raw status byte into a DSPStatus
    /// value.
    /// </summary>
    internal struct CanDSPEcho
    {
        public UInt32 dspMessageCount;
        public UInt32 dspBoardSerialID;
        public Byte dspCycle;
        public Byte dspSWVersion;
        public Byte dspID;
        public Byte dspStatus;

        /// <summary>
        /// A byte that matches a defined DSPStatus member is returned as that member. An undefined
        /// byte of 18 or less becomes Reserved and a higher one becomes Unknown, so an undefined 12
        /// gives Reserved and an undefined 40 gives Unknown.
        /// </summary>
        public DSPStatus Status { get {
                if (Enum.IsDefined(typeof(DSPStatus), (int)dspStatus))
                    return (DSPStatus)dspStatus;
                else
                    return (dspStatus <= 18) ? DSPStatus.Reserved : DSPStatus.Unknown;
            }
        }
    }

    class UDSDownloadExecutor : BaseDownloadExecutor
    {
        /// <summary>
        /// The request now being sent or waited on. Cancel uses it to tell the device which request
        /// to cancel, and the finally block in WaitAndGetResponse clears it.
        /// </summary>
        private SmartFrame.Basic.Protocol.UDS.ISFCommandUDSRequest CurrentRequestInProgress;
        /// <summary>
        /// Identity values read from the ECU in PrepareDownload, keyed by data identifier; a
        /// repeated identifier keeps the last value.
        /// </summary>
        private Dictionary<SmartFrame.Basic.Protocol.UDS.DataIdentifier, byte[]> ReadData { get; set; }

        /// <summary>
        /// The last data tick
        /// </summary>
        private int lastProgressTick;

        /// <summary>
        /// Set when a Timeout control arrives from the device and cleared before each new request
        /// is sent, so an old timeout cannot end the wait for a later request.
        /// </summary>
        private bool CurrentRequestTimedOut;

        public UDSDownloadExecutor(CommandHelper handler) : base(handler) {
            // The queue must exist before any command can reach ReceiveSFCommand, since every
            // response handler enqueues into it.
            ResponseBuffer = new System.Collections.Concurrent.ConcurrentQueue<SmartFrame.Basic.Protocol.UDS.ISFCommandUDSResponse>();
        }

        public override void Cancel()
        {
            // Sends a cancel control for a request that is still in flight. Because
            // WaitAndGetResponse clears CurrentRequestInProgress when it exits, no cancel is sent
            // once no wait is pending.
            base.Cancel();
            if (CurrentRequestInProgress != null)
                SendSFCommandControl(new SmartFrame.Basic.Protocol.UDS.SFCommandUDSControlCancel(null, CurrentRequestInProgress));
        }

        private SmartFrame.Basic.Protocol.UDS.SFCommandUDSControlSettings UDSSettings { get; set; }

        protected override bool check(DownloadFile file)
        {
            if (!base.check(file))
                return false;
            // Only files with an SRec extension pass. Anything else is reported through ThrowError
            // for the PrepareDownload step.
            if (!file.IsExtension(DownloadFile.ExtensionsSRec))
                ThrowError(DownloadSteps.PrepareDownload, Properties.Resources.str_UDS_InvalidDownloadFile);
            return true;
        }

        public override bool PrepareDownload(DownloadFile file)
        {
            if (!base.PrepareDownload(file))
                return false;

            SFCommand settingsCommand = new SFCommand(SFCommandSwitch.UDSControl);
            SmartFrame.Basic.Protocol.UDS.SFCommandUDSControlGetSettings controlUDSGetSettings = new SmartFrame.Basic.Protocol.UDS.SFCommandUDSControlGetSettings();
            settingsCommand.Parameters.Add(new SmartFrame.Basic.Protocol.UDS.SFCommandUDSControlGetSettings());
            RaiseNewCommand(settingsCommand);
            // The code reads Results right after RaiseNewCommand returns. The settings object is
            // expected at index 1, and the count check keeps the index in range.
            if (settingsCommand.Results.Count > 1 && SFCommand.SFCommandSucceeded(settingsCommand) &&
                settingsCommand.Results[1] is SmartFrame.Basic.Protocol.UDS.SFCommandUDSControlGetSettings)
            {
                controlUDSGetSettings = settingsCommand.Results[1] as SmartFrame.Basic.Protocol.UDS.SFCommandUDSControlGetSettings;
                UDSSettings = controlUDSGetSettings.Settings;
                // The settings are written back to the unit only when the implementation or the
                // request cooldown differ from what SELDATRO needs, which avoids an extra command.
                if (UDSSettings.Implementation != SmartFrame.Basic.Protocol.UDS.UDSImplementations.SELDATRO ||
                    UDSSettings.UDSTiming.RequestCooldown != SmartFrame.Basic.Protocol.UDS.SELDATROFactory.RequestCooldown)
                {
                    UDSSettings.Implementation = SmartFrame.Basic.Protocol.UDS.UDSImplementations.SELDATRO;
                    UDSSettings.UDSTiming.RequestCooldown = SmartFrame.Basic.Protocol.UDS.SELDATROFactory.RequestCooldown;
                    SmartFrame.Basic.Protocol.UDS.SFCommandUDSControlSetSettings controlSettings = new SmartFrame.Basic.Protocol.UDS.SFCommandUDSControlSetSettings(UDSSettings);
                    // The same command object is reused, so its old parameters and results are
                    // cleared first; otherwise the get-settings parameter would be sent again and
                    // stale results would be checked.
                    settingsCommand.Parameters.Clear();
                    settingsCommand.Results.Clear();
                    settingsCommand.Parameters.Add(controlSettings);
                    RaiseNewCommand(settingsCommand);
                    if (!SFCommand.SFCommandSucceeded(settingsCommand))
                        return false;
                }
                // The device must have a CAN mapping whose target address equals DeviceID, because
                // every request is later addressed to DeviceID.
                if (!controlUDSGetSettings.Settings.CANIdentMapping.Any((a) => a.TargetAddress == DeviceID))
                    ThrowError(DownloadSteps.PrepareDownload, string.Format(Properties.Resources.str_UDS_NoCANMappingDefined, DeviceID));
            }
            else
                ThrowError(DownloadSteps.PrepareDownload, Properties.Resources.str_UDS_CouldNotGetSettings);

            // Runs after the settings step because the branch taken inside depends on
            // UDSSettings.Implementation.
            if (!EnterProgrammingSessionAndSecurityAccess())
                return false;

            // Progress values grow step by step before the download: 6 and 7 for session and
            // security, 8 here, and 10 to 90 while data is transferred.
            RaiseProgressChanged(8, "Read ECU data");
            SmartFrame.Basic.Protocol.UDS.SFCommandUDSRequestReadDataByIdentifier reqReadDataById = new SmartFrame.Basic.Protocol.UDS.SFCommandUDSRequestReadDataByIdentifier();
            reqReadDataById.DataIdentifier.Add(SmartFrame.Basic.Protocol.UDS.DataIdentifier.VIN);
            reqReadDataById.DataIdentifier.Add(SmartFrame.Basic.Protocol.UDS.DataIdentifier.ECU_PartNumber);
            reqReadDataById.DataIdentifier.Add(SmartFrame.Basic.Protocol.UDS.DataIdentifier.ECU_SerialNumber);
            reqReadDataById.DataIdentifier.Add(SmartFrame.Basic.Protocol.UDS.DataIdentifier.ECUType);
            // The cast yields null for any other response type, for example an unmatched response
            // that WaitAndGetResponse returns. That null case is reported as a failure to read ECU
            // data.
            SmartFrame.Basic.Protocol.UDS.SFCommandUDSResponseReadDataByIdentifier readResponse = SendRequestAndGetResponse(DownloadSteps.PrepareDownload, reqReadDataById) as SmartFrame.Basic.Protocol.UDS.SFCommandUDSResponseReadDataByIdentifier;
            if (readResponse == null)
                throw new DownloadException(DownloadSteps.PrepareDownload, Properties.Resources.str_UDS_CouldNotReadECUData);

            ReadData = new Dictionary<SmartFrame.Basic.Protocol.UDS.DataIdentifier, byte[]>();
            StringBuilder logging = new StringBuilder(Properties.Resources.str_UDS_ECULogisticData + Environment.NewLine);
            // Each item pairs an identifier with its raw bytes. The bytes are stored and also
            // formatted for the log entry, which is written once after the loop.
            foreach (var item in readResponse.Data)
            {
                ReadData[item.Item1] = item.Item2;
                logging.AppendLine(string.Format("{0}: {1}", item.Item1, SmartFrame.Basic.Protocol.UDS.UDSFactory.FormatData(item.Item2, item.Item1, SmartFrame.Basic.Protocol.UDS.UDSImplementations.SELDATRO)));
            }
            LogFileManager.Log(logging.ToString());
            return true;
        }

        private bool EnterProgrammingSessionAndSecurityAccess()
        {
            // The SELDATRO path unlocks security in one request that also handles the session,
            // with up to 100 attempts and a set delay in between. The other path opens the session
            // and unlocks security in two separate steps.
            if (UDSSettings.Implementation == SmartFrame.Basic.Protocol.UDS.UDSImplementations.SELDATRO)
            {                               
                RaiseProgressChanged(6, Properties.Resources.str_UDS_SetECUToProgrammingSessionAndSecurityAccess);
                SmartFrame.Basic.Protocol.UDS.SELDATRO.SMTCSFCommandUDSRequestAccessSecurityLevel access = new SmartFrame.Basic.Protocol.UDS.SELDATRO.SMTCSFCommandUDSRequestAccessSecurityLevel();
                access.SecurityLevel = SmartFrame.Basic.Protocol.UDS.SecurityAccessTypes.SELDATROProgrammingRequestSeed;
                access.MaxAttempts = 100;
                access.Delay = SmartFrame.Basic.Protocol.UDS.SELDATROFactory.DelayBetweenSessionAndSecurity;
                // A false result means the request could not be sent or no response came back. A
                // negative answer or a timeout already throws inside the wait.
                if (!SendRequestAndWaitForResponse(DownloadSteps.PrepareDownload, access))
                    throw new DownloadException(DownloadSteps.PrepareDownload, Properties.Resources.str_UDS_CouldNotAccessSecurityLevel);
            }
            else
            {
                RaiseProgressChanged(6, Properties.Resources.str_UDS_SetECUToProgrammingSession);
                SmartFrame.Basic.Protocol.UDS.SFCommandUDSRequestDiagnosticSessionControl reqControl = new SmartFrame.Basic.Protocol.UDS.SFCommandUDSRequestDiagnosticSessionControl();
                reqControl.SessionType = SmartFrame.Basic.Protocol.UDS.DiagnosticSessionTypes.ProgrammingSession;
                // The session is not kept alive by repeated requests in this path.
                reqControl.KeepSessionAlive = false;
                if (!SendRequestAndWaitForResponse(DownloadSteps.PrepareDownload, reqControl))
                    throw new DownloadException(DownloadSteps.PrepareDownload, Properties.Resources.str_UDS_CouldNotSetToProgrammingSession);

                RaiseProgressChanged(7, Properties.Resources.str_UDS_AccessingSecurityLevel);
                SmartFrame.Basic.Protocol.UDS.SFCommandUDSRequestAccessSecurityLevel reqSecurity = new SmartFrame.Basic.Protocol.UDS.SFCommandUDSRequestAccessSecurityLevel();
                reqSecurity.SecurityLevel = SmartFrame.Basic.Protocol.UDS.SecurityAccessTypes.SELDATROProgrammingRequestSeed;
                if (!SendRequestAndWaitForResponse(DownloadSteps.PrepareDownload, reqSecurity))
                    throw new DownloadException(DownloadSteps.PrepareDownload, Properties.Resources.str_UDS_CouldNotAccessSecurityLevel);
            }
            return true;
        }

        public override bool Download(DownloadFile file)
        {
            if (!base.Download(file))
                return false;

            // The whole file goes out in one request. Transfer progress arrives as Progress
            // controls, handled in HandleProgress, and those controls also push back the answer
            // deadline for this request type.
            SmartFrame.Basic.Protocol.UDS.SFCommandUDSRequestDownload download = new SmartFrame.Basic.Protocol.UDS.SFCommandUDSRequestDownload();
            download.File = file;
            if (!SendRequestAndWaitForResponse(DownloadSteps.Download, download))
                throw new DownloadException(DownloadSteps.Download, Properties.Resources.str_UDS_DownloadingDataFailed);
            return true;
        }

        public override bool FinishDownload(DownloadFile file)
        {
            RaiseProgressChanged(91, Properties.Resources.str_UDS_CheckingSoftwareIntegrity);
            // Starts the integrity-check routine on the ECU. Bits 0, 1 and 2 of the returned
            // routine info flag application, network configuration and calibration failures.
            SmartFrame.Basic.Protocol.UDS.SFCommandUDSRequestRoutineControl appIntegrityCheck = new SmartFrame.Basic.Protocol.UDS.SFCommandUDSRequestRoutineControl();
            appIntegrityCheck.ControlType = SmartFrame.Basic.Protocol.UDS.RoutineControlTypes.StartRoutine;
            appIntegrityCheck.Identifier = SmartFrame.Basic.Protocol.UDS.RoutineIdentifiers.CheckProgrammIntegrity;
            SmartFrame.Basic.Protocol.UDS.SFCommandUDSResponseRoutineControl appIntegrityCheckResponse = SendRequestAndGetResponse(DownloadSteps.FinishDownload, appIntegrityCheck) as SmartFrame.Basic.Protocol.UDS.SFCommandUDSResponseRoutineControl;
            if (appIntegrityCheckResponse == null)
                throw new DownloadException(DownloadSteps.FinishDownload, Properties.Resources.str_UDS_CouldNotGetSoftwareIntegrity);
            var data = appIntegrityCheckResponse.RoutineInfo;
            StringBuilder logging = new StringBuilder();
            logging.AppendLine(Properties.Resources.str_UDS_SoftwareIntegrityStatus);
            logging.AppendLine(string.Format(Properties.Resources.str_UDS_ApplicationSoftareIntegrity, SmartFrame.Basic.CalcUtil.IsBitSet(data, 0) ? Properties.Resources.str_UDS_failed : Properties.Resources.str_UDS_successful));
            logging.AppendLine(string.Format(Properties.Resources.str_UDS_NetworkConfigurationIntegrity, SmartFrame.Basic.CalcUtil.IsBitSet(data, 1) ? Properties.Resources.str_UDS_failed : Properties.Resources.str_UDS_successful));
            logging.AppendLine(string.Format(Properties.Resources.str_UDS_CalibrationIntegrity, SmartFrame.Basic.CalcUtil.IsBitSet(data, 2) ? Properties.Resources.str_UDS_failed : Properties.Resources.str_UDS_successful));
            // Any set bit among the lowest three aborts the download, with the status text as the
            // exception message. For example, 0x05 marks application and calibration as failed and
            // throws; in that case the text is not written to the log file.
            if ((data & 0x07) != 0)
                throw new DownloadException(DownloadSteps.FinishDownload, logging.ToString());
            LogFileManager.Log(logging.ToString());

            RaiseProgressChanged(93, Properties.Resources.str_UDS_CheckingSoftwareCompatibility);
            // Same pattern as the integrity check, but here the three bits report
            // incompatibilities and the routine checks programming dependencies.
            SmartFrame.Basic.Protocol.UDS.SFCommandUDSRequestRoutineControl appCompatibilityCheck = new SmartFrame.Basic.Protocol.UDS.SFCommandUDSRequestRoutineControl();
            appCompatibilityCheck.ControlType = SmartFrame.Basic.Protocol.UDS.RoutineControlTypes.StartRoutine;
            appCompatibilityCheck.Identifier = SmartFrame.Basic.Protocol.UDS.RoutineIdentifiers.CheckProgrammingDependencies;
            SmartFrame.Basic.Protocol.UDS.SFCommandUDSResponseRoutineControl appCompatibilityResponse = SendRequestAndGetResponse(DownloadSteps.FinishDownload, appCompatibilityCheck) as SmartFrame.Basic.Protocol.UDS.SFCommandUDSResponseRoutineControl;
            if (appCompatibilityResponse == null)
                throw new DownloadException(DownloadSteps.FinishDownload, Properties.Resources.str_UDS_CouldNotGetSoftwareCompatibility);
            var data2 = appCompatibilityResponse.RoutineInfo;            
            StringBuilder logging2 = new StringBuilder();
            logging2.AppendLine(Properties.Resources.str_UDS_SoftwareCompatibilityStatus);
            logging2.AppendLine(string.Format(Properties.Resources.str_UDS_ApplicationCompatibility, SmartFrame.Basic.CalcUtil.IsBitSet(data2, 0) ? Properties.Resources.str_UDS_incompatible : Properties.Resources.str_UDS_compatible));
            logging2.AppendLine(string.Format(Properties.Resources.str_UDS_NetworkCompatibility, SmartFrame.Basic.CalcUtil.IsBitSet(data2, 1) ? Properties.Resources.str_UDS_incompatible : Properties.Resources.str_UDS_compatible));
            logging2.AppendLine(string.Format(Properties.Resources.str_UDS_CalibrationCompatibility, SmartFrame.Basic.CalcUtil.IsBitSet(data2, 2) ? Properties.Resources.str_UDS_incompatible : Properties.Resources.str_UDS_compatible));
            if ((data2 & 0x07) != 0)
                throw new DownloadException(DownloadSteps.FinishDownload, logging2.ToString());
            LogFileManager.Log(logging2.ToString());

            RaiseProgressChanged(98, Properties.Resources.str_UDS_ResettingECU);
            SmartFrame.Basic.Protocol.UDS.SFCommandUDSRequestECUReset reqECUReset = new SmartFrame.Basic.Protocol.UDS.SFCommandUDSRequestECUReset();
            // The hard reset is the last request; the base class finishing step only runs if the
            // reset was answered.
            reqECUReset.ResetType = SmartFrame.Basic.Protocol.UDS.ResetTypes.HardReset;
            if (!SendRequestAndWaitForResponse(DownloadSteps.FinishDownload, reqECUReset))
                throw new DownloadException(DownloadSteps.FinishDownload, Properties.Resources.str_UDS_CouldNotResetECU);

            return base.FinishDownload(file);
        }

        /// <summary>
        /// Queues a device response for WaitAndGetResponse; a parameter that is not a response is
        /// ignored.
        /// </summary>
        private bool HandleSFCommandUDSResponse(SmartFrame.Basic.Protocol.UDS.ISFCommandUDSResponse response)
        {            
            if (response == null)
                return false;
            ResponseBuffer.Enqueue(response);
            return true;
        }

        /// <summary>
        /// Only negative responses are queued here. They are wrapped in an
        /// SFCommandUDSResponseSuccess with no request attached, so the wait loop sees them through
        /// their NegativeResponse.
        /// </summary>
        private bool HandleUDSResponse(SmartFrame.Basic.Protocol.UDS.IUDSResponse response)
        {
            if (response == null)
                return false;
            if (response.ServiceID == SmartFrame.Basic.Protocol.UDS.ServiceIDs.NegativeResponse)
            {
                SmartFrame.Basic.Protocol.UDS.INegativeResponse negativeResponse = response as SmartFrame.Basic.Protocol.UDS.INegativeResponse;
                SmartFrame.Basic.Protocol.UDS.SFCommandUDSResponseSuccess sfCommandResponse = new SmartFrame.Basic.Protocol.UDS.SFCommandUDSResponseSuccess(null, negativeResponse);
                ResponseBuffer.Enqueue(sfCommandResponse);
            }
            return true;
        }

        /// <summary>
        /// Routes device control messages. Progress updates the progress bar, response-pending is
        /// queued so the waiting loop can extend its deadline, and Timeout sets the flag that ends
        /// the current wait.
        /// </summary>
        private bool HandleUDSControl(SmartFrame.Basic.Protocol.UDS.ISFCommandUDSControl control)
        {
            if (control == null)
                return false;
            switch (control.Type)
            {
                case SmartFrame.Basic.Protocol.UDS.SFCommandUDSControlSwitch.Progress:                    
                    HandleProgress(control as SmartFrame.Basic.Protocol.UDS.SFCommandUDSControlProgress);
                    break;
                case SmartFrame.Basic.Protocol.UDS.SFCommandUDSControlSwitch.Message:                    
                    HandleMessage(control as SmartFrame.Basic.Protocol.UDS.SFCommandUDSControlMessage);
                    break;
                case SmartFrame.Basic.Protocol.UDS.SFCommandUDSControlSwitch.ResponsePending:
                    SmartFrame.Basic.Protocol.UDS.SFCommandUDSControlResponsePending controlResponsePending = control as SmartFrame.Basic.Protocol.UDS.SFCommandUDSControlResponsePending;
                    // The pending notice is turned into a queued response carrying the negative
                    // response. WaitAndGetResponse handles it like any negative response and
                    // restarts the deadline when the response code is
                    // RequestCorrectlyReceived_ResponsePending.
                    SmartFrame.Basic.Protocol.UDS.SFCommandUDSResponseSuccess sfCommandResponse = new SmartFrame.Basic.Protocol.UDS.SFCommandUDSResponseSuccess(controlResponsePending.SFRequest, controlResponsePending.NegativeResponse);
                    ResponseBuffer.Enqueue(sfCommandResponse);
                    break;
                case SmartFrame.Basic.Protocol.UDS.SFCommandUDSControlSwitch.Timeout:
                    CurrentRequestTimedOut = true;
                    break;
            }
            return true;
        }

        private void HandleProgress(SmartFrame.Basic.Protocol.UDS.SFCommandUDSControlProgress progress)
        {
            if (progress == null)
                return;

            // Block-level download progress is passed as the negated block number. Other progress
            // for a download request is scaled into 10 to 90: a Progress of 50 gives 10 + 40 = 50.
            if (progress is SmartFrame.Basic.Protocol.UDS.SFCommandUDSControlDownloadProgress)
            {
                SmartFrame.Basic.Protocol.UDS.SFCommandUDSControlDownloadProgress downloadProgress = progress as SmartFrame.Basic.Protocol.UDS.SFCommandUDSControlDownloadProgress;
                RaiseProgressChanged(-downloadProgress.CurrentBlock, null);
            }
            else
            {
                if (progress.Request is SmartFrame.Basic.Protocol.UDS.SFCommandUDSRequestDownload)
                    RaiseProgressChanged(10 + (int)(progress.Progress * 0.8), null);
            }
            // Recorded for every progress control; WaitAndGetResponse uses it to keep a download
            // request alive while progress keeps arriving.
            lastProgressTick = Environment.TickCount;
        }

        private void HandleMessage(SmartFrame.Basic.Protocol.UDS.SFCommandUDSControlMessage message)
        {
        }

        private bool SendSFCommandRequest(SmartFrame.Basic.Protocol.UDS.ISFCommandUDSRequest request)
        {
            // Every request is aimed at DeviceID on the current bus. The request is recorded and
            // the timeout flag reset before sending, so replies and cancels refer to this request.
            request.TargetAddress = (ushort)DeviceID;
            request.Bus = this.Bus;
            CurrentRequestInProgress = request;
            CurrentRequestTimedOut = false;
            SFCommand command = new SFCommand(SFCommandSwitch.UDSRequest);
            command.Parameters.Add(request);
            RaiseNewCommand(command);
            return SFCommand.SFCommandSucceeded(command);
        }

        private bool SendSFCommandControl(SmartFrame.Basic.Protocol.UDS.ISFCommandUDSControl control)
        {
            SFCommand command = new SFCommand(SFCommandSwitch.UDSControl);
            command.Parameters.Add(control);
            RaiseNewCommand(command);
            return SFCommand.SFCommandSucceeded(command);
        }

        /// <summary>
        /// Written by the receive handlers and drained by WaitAndGetResponse on the sending thread,
        /// which is why a concurrent queue is used.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentQueue<SmartFrame.Basic.Protocol.UDS.ISFCommandUDSResponse> ResponseBuffer { get; set; }

        /// <summary>
        /// Polls the response queue about every millisecond until a result is found, the run is
        /// cancelled, the deadline passes or the device reports a timeout. AnswerTimeOut is in
        /// seconds, so a value of 5 gives a 5000 ms deadline from the start of the wait.
        /// </summary>
        public SmartFrame.Basic.Protocol.UDS.ISFCommandUDSResponse WaitAndGetResponse(DownloadSteps step, SmartFrame.Basic.Protocol.UDS.ISFCommandUDSRequest request)
        {
            int timeOut = DownloadParametersToUse.AnswerTimeOut * 1000;
            int timeTarget = Environment.TickCount + timeOut;
            try
            {
                while (!IsCanceled && !Basic.ThreadUtils.TimeoutReached(timeTarget) && !CurrentRequestTimedOut)
                {
                    SmartFrame.Basic.Protocol.UDS.ISFCommandUDSResponse response = null;
                    if (ResponseBuffer.TryDequeue(out response))
                    {
                        // A response-pending code restarts the full deadline and keeps waiting;
                        // any other negative response code ends the step with an exception.
                        if (response.NegativeResponse != null)
                        {
                            if (response.NegativeResponse.ResponseCode == SmartFrame.Basic.Protocol.UDS.NegativeResponseCodes.RequestCorrectlyReceived_ResponsePending)
                            {
                                timeTarget = Environment.TickCount + DownloadParametersToUse.AnswerTimeOut * 1000;
                                continue;
                            }
                            else
                                throw new DownloadException(step, string.Format(Properties.Resources.str_UDS_NegativeResponseReceived, response.NegativeResponse));
                        }
                        else if (response is SmartFrame.Basic.Protocol.UDS.SFCommandUDSResponseSuccess && response.Request == request)
                        {
                            SmartFrame.Basic.Protocol.UDS.SFCommandUDSResponseSuccess sfResponse = response as SmartFrame.Basic.Protocol.UDS.SFCommandUDSResponseSuccess;
                            if (!sfResponse.Success)
                                throw new DownloadException(step, sfResponse.Message);
                            return response;
                        }
                        else
                            return response;
                    }
                    Thread.Sleep(1);
                    // For download requests the deadline never falls below the last progress time
                    // plus the timeout. A long transfer only times out once progress has been
                    // silent for a whole timeout period.
                    if (request is SmartFrame.Basic.Protocol.UDS.SFCommandUDSRequestDownload)
                        timeTarget = Math.Max(timeTarget, lastProgressTick + timeOut);
                }
                // Reaching this point without a timeout means the run was cancelled, and the
                // method returns null.
                if (Basic.ThreadUtils.TimeoutReached(timeTarget) || CurrentRequestTimedOut)
                    throw new TimeoutException(string.Format(Properties.Resources.str_UDS_NoResponseReceived, request));
            }
            finally
            {
                // Runs on return and on every exception, so Cancel never targets a request whose
                // wait has already ended.
                CurrentRequestInProgress = null;
            }
            return null;
        }

        /// <summary>
        /// Resends the request after a timeout, waiting 500 ms between tries. With attempts = 3,
        /// timeouts on tries 0 and 1 are caught and the request is sent again, while a timeout on
        /// try 2 is passed to the caller. Zero attempts returns false without sending, and a failed
        /// send returns false at once.
        /// </summary>
        public bool SendRequestAndWaitForResponse(DownloadSteps step, SmartFrame.Basic.Protocol.UDS.ISFCommandUDSRequest request, int attempts)
        {
            for(int i = 0; i<attempts; i++)
            {
                try
                {
                    if (!SendSFCommandRequest(request))
                        return false;
                    if (WaitAndGetResponse(step, request) != null)
                        return true;
                }
                catch(TimeoutException) when(i < attempts-1)
                {
                    Thread.Sleep(500);
                }
            }
            return false;
        }

        /// <summary>
        /// Single-try version: it sends once and reports whether any response came back. Timeouts
        /// and negative answers are thrown from the wait.
        /// </summary>
        public bool SendRequestAndWaitForResponse(DownloadSteps step, SmartFrame.Basic.Protocol.UDS.ISFCommandUDSRequest request)
        {
            if (!SendSFCommandRequest(request))
                return false;
            return WaitForResponse(step, request);
        }

        private bool WaitForResponse(DownloadSteps step, SmartFrame.Basic.Protocol.UDS.ISFCommandUDSRequest request)
        {
            return WaitAndGetResponse(step, request)!=null;
        }

        /// <summary>
        /// Like the single-try send, but it returns the response so callers can cast it to the
        /// expected type; the result is null if the send fails.
        /// </summary>
        public SmartFrame.Basic.Protocol.UDS.ISFCommandUDSResponse SendRequestAndGetResponse(DownloadSteps step, SmartFrame.Basic.Protocol.UDS.ISFCommandUDSRequest request)
        {
            if (!SendSFCommandRequest(request))
                return null;
            return WaitAndGetResponse(step, request);
        }

        /// <summary>
        /// Only UDS response and control commands are handled, and only their first parameter is
        /// examined. Each handler casts with as, so a parameter of the wrong type is ignored by
        /// that handler.
        /// </summary>
        public override void ReceiveSFCommand(SFCommand command)
        {
            if ((command == null) || ((command.Command != SFCommandSwitch.UDSControl) && (command.Command != SFCommandSwitch.UDSResponse)))
                return;
            switch (command.Command)
            {
                case SFCommandSwitch.UDSResponse:
                    HandleSFCommandUDSResponse(command.Parameters[0] as SmartFrame.Basic.Protocol.UDS.ISFCommandUDSResponse);
                    HandleUDSResponse(command.Parameters[0] as SmartFrame.Basic.Protocol.UDS.IUDSResponse);
                    break;
                case SFCommandSwitch.UDSControl:
                    HandleUDSControl(command.Parameters[0] as SmartFrame.Basic.Protocol.UDS.ISFCommandUDSControl);
                    break;
            }
        }
    }
}
