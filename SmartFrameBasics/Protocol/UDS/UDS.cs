/*
 * Defines the UDS client contracts and the byte-valued protocol vocabulary. An IUDSRequestExecutor
 * has one method per operation; each method takes its own SmartFrame command type and returns an
 * ISFCommandUDSResponse. The executor reports status and progress through events. It holds a
 * settable IUDSFactory, which in turn exposes an executor, so the two refer to each other. The
 * factory builds services from IDs, raw bytes or commands, and it answers support, session,
 * security and data-length questions for its implementation.
 */
using System;
using System.Collections.Generic;

namespace SmartFrame.Basic.Protocol.UDS
{
  /// <summary>
  /// Receives the protocol request together with the SmartFrame command it was built from, and
  /// returns the reply, positive or negative, typed as IUDSResponse.
  /// </summary>
  public delegate IUDSResponse RequestServiceDelegate(IUDSRequest request, ISFCommandUDSRequest sfRequest);

  /// <summary>
  /// Holds the policy for one implementation: which services are supported, which security level
  /// guards a service or identifier, and how long an identifier's data is.
  /// </summary>
  public interface IUDSFactory
  {
    UDSImplementations Implementation { get; }
    IUDSRequestExecutor RequestExecutor { get; }
    IUDSService CreateService(ServiceIDs id);
    IUDSService CreateService(byte[] data);
    TService CreateService<TService>() where TService : IUDSService;
    /// <summary>
    /// Unlike the parameterless overload, this one is limited to requests, because only IUDSRequest
    /// accepts a SmartFrame command.
    /// </summary>
    TService CreateService<TService>(ISFCommandUDSRequest sfRequest) where TService : IUDSRequest;
    INegativeResponse CreateNegativeResponse(ServiceIDs requestID, NegativeResponseCodes responseCode);
    /// <summary>
    /// Together with CalcKey and CheckKey, covers both ends of the SecurityAccess seed/key
    /// exchange: issue a seed, derive a key from it, check a presented key.
    /// </summary>
    byte[] GetSeed(SecurityAccessTypes securityLevel);
    byte[] CalcKey(byte[] seed, SecurityAccessTypes accessLevel);
    bool CheckKey(byte[] key, SecurityAccessTypes accessLevel);
    SecurityAccessTypes GetSecurityLevel(ServiceIDs id);
    SecurityAccessTypes GetSecurityLevel(DataIdentifier did);
    /// <summary>
    /// Support is asked in general and per session; in UDS a service that exists may still be
    /// refused in the active session with 0x7F.
    /// </summary>
    bool IsRequestSupported(ServiceIDs id);
    bool IsRequestSupportedInSession(ServiceIDs id, DiagnosticSessionTypes session);
    /// <summary>
    /// Both validators see the request with the current session and security level, so manufacturer
    /// and supplier rules can reject it with their own code.
    /// </summary>
    INegativeResponse ValidateRequestManufacturerSpecific(IUDSRequest request, DiagnosticSessionTypes currentSession, SecurityAccessTypes securityLevel);
    INegativeResponse ValidateRequestSupplierSpecific(IUDSRequest request, DiagnosticSessionTypes currentSession, SecurityAccessTypes securityLevel);
    int GetDataLength(DataIdentifier identifier);
  }

  public interface IUDSRequestExecutor
  {
    IUDSFactory Factory { get; set; }
    TimingParameters Timing { get; set; }
    Dictionary<ushort, bool> IsRequestCanceled { get; set; }
    /// <summary>
    /// The returned response refers back to its command and carries any negative response.
    /// </summary>
    ISFCommandUDSResponse StartDiagnosticSession(SFCommandUDSRequestDiagnosticSessionControl sfRequest);
    ISFCommandUDSResponse ECUReset(SFCommandUDSRequestECUReset sfRequest);
    ISFCommandUDSResponse AccessSecurityLevel(SFCommandUDSRequestAccessSecurityLevel sfRequest);
    ISFCommandUDSResponse SendTesterPresent(SFCommandUDSRequestTesterPresent sfRequest);
    ISFCommandUDSResponse ReadDataByIdentifier(SFCommandUDSRequestReadDataByIdentifier sfRequest);
    ISFCommandUDSResponse WriteDataByIdentifier(SFCommandUDSRequestWriteDataByIdentifer sfRequest);
    ISFCommandUDSResponse RoutineControl(SFCommandUDSRequestRoutineControl sfRequest);
    ISFCommandUDSResponse DownloadData(SFCommandUDSRequestDownload sfRequest);
    ISFCommandUDSResponse ReadDTCInformation(SFCommandUDSRequestReadDTCInformation sfRequest);
    ISFCommandUDSResponse IOControlByIdentifier(SFCommandUDSRequestIOControlByIdentifier sfRequest);
    RequestServiceDelegate RequestService { get; set; }
    event EventHandler<string> StatusMessage;
    /// <summary>
    /// Progress events carry the originating command in their tuple, so a handler can tell which
    /// request they belong to.
    /// </summary>
    event EventHandler<Tuple<int, ISFCommandUDSRequest>> ProgressChanged;
    event EventHandler<Tuple<int, int, int, ISFCommandUDSRequest>> DownloadProgressChanged;
    event EventHandler<Tuple<ushort, int, bool>> SetTesterPresent;
  }

  public interface IUDSRequest : IUDSService, IGetData<byte[]>, ISetData<byte[]>, IUDSAddressing<ushort>, ISetData<ISFCommandUDSRequest>
  {
    /// <summary>
    /// In UDS this is the top bit (0x80) of the sub-function byte. When it is set, the server sends
    /// no positive reply, but negative replies still arrive.
    /// </summary>
    bool SuppressPositiveResponse { get; set; }
  }
  

  /// <summary>
  /// Base of every reply the unit sends, positive or negative.
  /// </summary>
  public interface IUDSResponse : IUDSService
  {
  }

  public enum NegativeResponseCodes : byte
  {
    /// <summary>
    /// 0x00 is not a code that UDS sends; here it stands for no negative response.
    /// </summary>
    PositiveResponse = 0x00,
    ServiceNotSupported = 0x11,
    SubFunctionNotSupported = 0x12,
    IncorrectMessageLengthOrInvalidFormat = 0x13,
    ResponseTooLong = 0x14,
    BusyRepeatRequest = 0x21,
    ConditionsNotCorrect = 0x22,
    RequestSequenceError = 0x24,
    NoResponseFromSubnetComponent = 0x25,
    FailurePreventsExecutionOfRequestedAction = 0x26,
    RequestOutOfRange = 0x31,
    SecurityAccessDenied = 0x33,
    InvalidKey = 0x35,
    ExeededNumberOfAttemps = 0x36,
    RequiredTimeDelayNotExpired = 0x37,
    UploadDownloadNotAccepted = 0x70,
    TransferDataSuspended = 0x71,
    GeneralProgrammingFailure = 0x72,
    WrongBlockSequenceCounter = 0x73,
    /// <summary>
    /// Not a failure: in UDS the server is still working, and the tester keeps waiting for the real
    /// reply, up to the enhanced P2 limit.
    /// </summary>
    RequestCorrectlyReceived_ResponsePending = 0x78,
    SubFunctionNotSupportedInActiveSession = 0x7E,
    ServiceNotSupportedInActiveSession = 0x7F,
    RPMTooHigh = 0x81,
    RPMTooLow = 0x82,
    EngineIsRunning = 0x83,
    EngineIsNotRunning = 0x84,
    EngineRuntimeTooLow = 0x85,
    TemperatureTooHigh = 0x86,
    TemperatureTooLow = 0x87,
    VehicleSpeedTooHigh = 0x88,
    VehicleSpeedTooLow = 0x89,
    PedalTooHigh = 0x8A,
    PedalTooLow = 0x8B,
    TransmissionRangeNotInNeutral = 0x8C,
    TransmissionRangeNotInGear = 0x8D,
    BrakeSwitchNotClosed = 0x8F,
    ShifterLeverNotInPark = 0x90,
    TorqueConverterClutchLocked = 0x91,
    VoltageTooHigh = 0x92,
    VoltageTooLow = 0x93
  }

  /// <summary>
  /// The values are the ReadDTCInformation sub-function bytes. Unlike the other enums here it is
  /// int-backed, and its numbering jumps from 0x19 to 0x42.
  /// </summary>
  public enum ReportType : int
  {
    ReportNumberOfDTCByStatusMask = 0x01,
    ReportDTCByStatusMask = 0x02,
    ReportDTCSnapshotIdentification = 0x03,
    ReportDTCSnapshotRecordByDTCNumber = 0x04,
    ReportDTCStoredDataByRecordNumber = 0x05,
    ReportDTCExtDataRecordByDTCNumber = 0x06,
    ReportNumberOfDTCBySeverityMaskRecord = 0x07,
    ReportDTCBySeverityMaskRecord = 0x08,
    ReportSeverityInformationOfDTC = 0x09,
    ReportSupportedDTC = 0x0A,
    ReportFirstTestFailedDTC = 0x0B,
    ReportFirstConfirmedDTC = 0x0C,
    ReportMostRecentTestFailedDTC = 0x0D,
    ReportMostRecentConfirmedDTC = 0x0E,
    ReportMirrorMemoryDTCByStatusMask = 0x0F,
    ReportMirrorMemoryDTCExtDataRecordByDTCNumber = 0x10,
    ReportNumberOfMirrorMemoryDTCByStatusMask = 0x11,
    ReportNumberOfEmissionsOBDDTCByStatusMask = 0x12,
    ReportEmissionsOBDDTCByStatusMask = 0x13,
    ReportDTCFaultDetectionCounter = 0x14,
    ReportDTCWithPermanentStatus = 0x15,
    ReportDTCExtDataRecordByRecordNumber = 0x16,
    ReportUserDefMemoryDTCByStatusMask = 0x17,
    ReportUserDefMemoryDTCSnapshotRecordByDTCNumber = 0x18,
    ReportUserDefMemoryDTCExtDataRecordByDTCNumber = 0x19,
    ReportWWHOBDDTCByMaskRecord = 0x42,
    ReportWWHOBDDTCWithPermanentStatus = 0x55
  }

  public enum ResetTypes : byte
  {
    HardReset = 0x01,
    KeyOffOnReset = 0x02,
    SoftReset = 0x03,
    EnableRapidPowerShutDown = 0x04,
    DisableRapidPowerShutDown = 0x05
  }

  public enum RoutineControlTypes : byte
  {
    StartRoutine = 0x01,
    StopRoutine = 0x02,
    RequestRoutineResults = 0x03
  }

  public enum RoutineIdentifiers : ushort
  {
    CheckProgrammIntegrity = 0xDFFF,
    DeployLoopRoutineID = 0xE200,
    JumpToEOL = 0xFFF0,
    EraseMemory = 0xFF00,
    CheckProgrammingDependencies = 0xFF01,
    EraseMirrorMemoryDTCs = 0xFF02,
    Custom = 0xFFFF,
    PostTransferActivation = 0xFF03
  }

  /// <summary>
  /// Request-seed levels are odd, and each send-key is one higher: 0x05 asks for a programming seed
  /// and 0x06 answers it with the key. None (0x00) is not a valid sub-function.
  /// </summary>
  public enum SecurityAccessTypes : byte
  {
    None = 0x00,
    RequestSeed = 0x01,
    SendKey = 0x02,
    SELDATRODevelopmentRequestSeed = 0x03,
    SELDATROProgrammingRequestSeed = 0x05,
    SELDATROImmobilizerRequestSeed = 0x09,
    SELDATRODevelopmentSendKey = 0x04,
    SELDATROProgrammingSendKey = 0x06,
    SELDATROImmobilizerSendKey = 0x0A,
    SELDATROSupplierRequestSeed = 0x61,
    SELDATROSupplierSendKy = 0x62
  }

  /// <summary>
  /// A positive reply's ID is the request's ID plus PositiveResponseMask 0x40: ReadDataByIdentifier
  /// 0x22 becomes 0x62, and TesterPresent 0x3E becomes 0x7E. Every negative reply uses 0x7F
  /// instead.
  /// </summary>
  public enum ServiceIDs : byte
  {
    NotImplemented = 0x00,
    /// <summary>
    /// Shares 0x00 with NotImplemented, so formatting or parsing 0 cannot tell the two apart.
    /// </summary>
    None = 0x00,
    FreeService = 0x01,
    DiagnosticSessionControl = 0x10,
    ECUReset = 0x11,
    SecurityAccess = 0x27,
    CommunicationControl = 0x28,
    TesterPresent = 0x3E,
    AccessTimingParameter = 0x83,
    SecuredDataTransmission = 0x84,
    ControlDTCSettings = 0x85,
    ResponseOnEvent = 0x86,
    LinkControl = 0x87,
    ReadDataByIdentifier = 0x22,
    ReadMemoryByAddress = 0x23,
    ReadScalingDataByIdentifier = 0x24,
    ReadDataByPeriodicIdentifer = 0x2A,
    DynamicallyDefineDataIdentifier = 0x2C,
    WriteDataByIdentifier = 0x2E,
    WriteMemoryByAddress = 0x3D,
    ClearDiagnosticInformation = 0x14,
    ReadDTCInformation = 0x19,
    IOControlByIdentifer = 0x2F,
    RoutineControl = 0x31,
    RequestDownload = 0x34,
    RequestUpload = 0x35,
    TransferData = 0x36,
    RequestTransferExit = 0x37,
    RequestFileTransfer = 0x38,
    FreeServicePositiveResponse = 0x41,
    DiagnosticSessionControlPositiveResponse = 0x50,
    ECUResetPositiveResopnse = 0x51,
    SecurityAccessPositiveResponse = 0x67,
    TesterPresentPositiveResponse = 0x7E,
    ReadDataByIdentifierPositiveResponse = 0x62,
    WriteDataByIdentifierPositiveResponse = 0x6E,
    ClearDiagnosticInformationPositiveResponse = 0x54,
    ReadDTCInformationPositiveResponse = 0x59,
    IOControlByIdentifierPositiveResponse = 0x6F,
    RoutineControlPositiveResponse = 0x71,
    RequestDownloadPositiveResponse = 0x74,
    TransferDataPositiveResponse = 0x76,
    RequestTransferExitPositiveResponse = 0x77,
    NegativeResponse = 0x7F,
    PositiveResponseMask = 0x40
  }

  public enum UDSImplementations : int
  {
    Generic = 0x00,
    SELDATRO = 0x01
  }

}
