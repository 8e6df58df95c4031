using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartFrame.Basic.Protocol.UDS
{
    /// <summary>
    /// Represents the default UDS implementations for basic supported services and positive response
    /// handling. The implementation is based on the  standard UDS ECU on-board diagnostic services
    /// as specified by the International Standard ISO 14229-1. 
    /// </summary>
    /// <remarks>The UDSFactory class provides static properties to declare an default UDS implementations
    /// for services and data identifiers. The supported services are defined by <see cref="DefaultSupportedServices"/>, <see cref="DefaultSupportedDiagnosticSessions"/>,
    /// <see cref="DefaultSupportedRoutineControlTypes"/>, <see cref="DefaultSupportedRoutineIdentifier"/>, <see cref="DefaultSupportedResetTypes"/>, <see cref="DefaultSupportedSecurityAccessLevels"/>, <see cref="DefaultSupportedDataIdentifer"/>,
    /// <see cref="DefaultSupportedReportTypes"/>, <see cref="DefaultSupportedIOControlParameter"/>, <see cref="DefaultDataLength"/> and <see cref="DataIdentifierFormatGeneric"/>. If the data identifier is not declared <see cref="ReadDataByIdentifier"/>and <see cref="WriteDataByIdentifier"/>
    /// will generate negative response to indicate DID is not supported. If the supported security access level is not
    /// declared, any request for seed will generate a  negative response to indicate security level is not supported.
    /// All other session, reset, routine will follow the above patten.
    /// </remarks>
    /// <seealso cref="IUDSFactory" />
    public class UDSFactory : IUDSFactory
    {
        /// <summary>
        ///  The implementation name of this UDS instance.
        /// </summary>
        /// <value>The UDS implementation.</value>
        public virtual UDSImplementations Implementation => UDSImplementations.Generic;

        /// <summary>
        ///  Supported security access type for the given UDS center implementation.
        /// </summary>
        /// <param name="implementation">The UDS center implementation</param>
        /// <returns>Security access levels supported by current implementation</returns>
        public static List<SecurityAccessTypes> GetSupportedSecurityTypes(UDSImplementations implementation)
        {
            // Any implementation other than the two handled here falls through and gets null, so
            // callers must check for null before enumerating the result.
            switch (implementation)
            {
                // The returned list is the shared static instance, so a caller that adds or
                // removes items changes the supported set for every user of this implementation.
                case UDSImplementations.Generic:
                    return DefaultSupportedSecurityAccessLevels;
                case UDSImplementations.SELDATRO:
                    return SELDATROFactory.SELDATROSupportedSecurityAccessLevels;
            }
            // Null, not an empty list, means the implementation is unknown; an empty list would
            // wrongly read as "known but supports nothing".
            return null;
        }

        /// <summary>
        ///  Supported reset type for the given UDS center implementation.
        /// </summary>
        /// <param name="implementation">The UDS center implementation</param>
        /// <returns>Reset types  supported by current implementation</returns>
        public static List<ResetTypes> GetSupportedResetTypes(UDSImplementations implementation)
        {
            switch (implementation)
            {
                case UDSImplementations.Generic:
                    return DefaultSupportedResetTypes;
                case UDSImplementations.SELDATRO:
                    return SELDATROFactory.SELDATROSupportedResetTypes;
            }
            return null;
        }

        /// <summary>
        ///  Supported routine control types for the given UDS center implementation.
        /// </summary>
        /// <param name="implementation">The UDS center implementation</param>
        /// <returns>Routine control types supported by current implementation</returns>
        public static List<RoutineControlTypes> GetSupportedRoutineControlTypes(UDSImplementations implementation)
        {
            switch (implementation)
            {
                case UDSImplementations.Generic:
                    return DefaultSupportedRoutineControlTypes;
                case UDSImplementations.SELDATRO:
                    return SELDATROFactory.SELDATROSupportedRoutineControlTypes;
            }
            return null;
        }

        /// <summary>
        ///  Supported routine identifiers for the given UDS center implementation.
        /// </summary>
        /// <param name="implementation">The UDS center implementation</param>
        /// <returns>Routine identities supported by current implementation</returns>
        public static List<RoutineIdentifiers> GetSupportedRoutineIdentifier(UDSImplementations implementation)
        {
            // Same dispatch as the other GetSupported methods; unknown implementations return
            // null.
            switch(implementation)
            {
                case UDSImplementations.Generic:
                    return  DefaultSupportedRoutineIdentifier;
                case UDSImplementations.SELDATRO:
                    return SELDATROFactory.SELDATROSupportedRoutineIdentifier;
            }
            return null;
        }

        /// <summary>
        ///  Supported services for the given UDS center implementation.
        /// </summary>
        /// <param name="implementation">The UDS center implementation</param>
        /// <returns>Services supported by current implementation</returns>
        public static List<ServiceIDs> GetSupportedServices(UDSImplementations implementation)
        {
            switch (implementation)
            {
                case UDSImplementations.Generic:
                    return DefaultSupportedServices;
                case UDSImplementations.SELDATRO:
                    return SELDATROFactory.SELDATROSupportedServices;
            }
            return null;
        }

        /// <summary>
        ///  Supported diagnostic sessions for the given UDS center implementation.
        /// </summary>
        /// <param name="implementation">The UDS center implementation</param>
        /// <returns>Diagnostic session types supported by current implementation</returns>
        public static List<DiagnosticSessionTypes> GetSupportedDiagnosticSessions(UDSImplementations implementation)
        {
            switch (implementation)
            {
                case UDSImplementations.Generic:
                    return DefaultSupportedDiagnosticSessions;
                case UDSImplementations.SELDATRO:
                    return SELDATROFactory.SELDATROSupportedDiagnosticSessionTypes;
            }
            return null;
        }

        /// <summary>
        ///  Supported data identifer for the given UDS center implementation.
        /// </summary>
        /// <param name="implementation">The UDS center implementation</param>
        /// <returns>Data identifiers supported by current implementation</returns>
        public static List<DataIdentifier> GetSupportedDataIndentifier(UDSImplementations implementation)
        {
            switch (implementation)
            {
                case UDSImplementations.Generic:
                    return DefaultSupportedDataIdentifer;
                case UDSImplementations.SELDATRO:
                    return SELDATROFactory.SELDATROSupportedDataIdentifier;
            }
            return null;
        }

        /// <summary>
        ///  Supported report types for the given UDS center implementation.
        /// </summary>
        /// <param name="implementation">The UDS center implementation</param>
        /// <returns>Report types supported by current implementation</returns>
        public static List<ReportType> GetSupportedReportTypes(UDSImplementations implementation)
        {
            switch (implementation)
            {
                case UDSImplementations.Generic:
                    return DefaultSupportedReportTypes;
                case UDSImplementations.SELDATRO:
                    return SELDATROFactory.SELDATROSupportedReportTypes;
            }
            return null;
        }

        /// <summary>
        ///  Supported IO control parameter for the given UDS center implementation.
        /// </summary>
        /// <param name="implementation">The UDS center implementation</param>
        /// <returns>IO control parameters supported by current implementation</returns>
        public static List<IOControlParameter> GetSupportedIOControlParameter(UDSImplementations implementation)
        {
            switch (implementation)
            {
                case UDSImplementations.Generic:
                    return DefaultSupportedIOControlParameter;
                case UDSImplementations.SELDATRO:
                    return SELDATROFactory.SELDATROSupportedIOControlParameter;
            }
            return null;
        }

        /// <summary>
        ///  Gets the length of the data identifier for the given UDS center implementation.
        /// </summary>
        /// <param name="implementation">The UDS center implementation</param>
        /// <param name="identifier">The data identifieds</param>
        /// <returns></returns>
        public static int GetDataLength(UDSImplementations implementation
            , DataIdentifier identifier)
        {
            // Stays null for an unknown implementation, which the check below turns into the
            // fallback length.
            Dictionary<DataIdentifier, int> lengthMap = null;

            switch (implementation)
            {
                case UDSImplementations.Generic:
                    lengthMap=DefaultDataLength;
                    break;
                case UDSImplementations.SELDATRO:
                    lengthMap = SELDATROFactory.SELDATRODataLength;
                    break;
            }

            // A data identifier missing from the map is not an error here; it silently gets the
            // fallback length below.
            if (lengthMap != null && lengthMap.ContainsKey(identifier))
            {
                return lengthMap[identifier];
            }

            // The fallback of one byte is used both for unknown implementations and for
            // identifiers without a declared length, e.g. a Generic
            // APPLICATION_DATA_IDENTIFICATION read gets length 1 while ECU_SerialNumber gets 0x11
            // (17).
            return 1;
        }
        /// <summary>
        /// Default supported UDS services.
        /// </summary>
        public static readonly List<ServiceIDs> DefaultSupportedServices = new List<ServiceIDs> {
           ServiceIDs.DiagnosticSessionControl,
           ServiceIDs.ECUReset,
           ServiceIDs.ReadDataByIdentifier,
           ServiceIDs.RequestDownload,
           ServiceIDs.RequestTransferExit,
           ServiceIDs.RoutineControl,
           ServiceIDs.SecurityAccess,
           ServiceIDs.TesterPresent,
           ServiceIDs.TransferData,
           ServiceIDs.WriteDataByIdentifier,
           ServiceIDs.ReadDTCInformation,
        };

        /// <summary>
        /// Default supported UDS diagnostic sessions.
        /// </summary>
        public static readonly List<DiagnosticSessionTypes> DefaultSupportedDiagnosticSessions = new List<DiagnosticSessionTypes> {
             DiagnosticSessionTypes.DefaultSession,
             DiagnosticSessionTypes.ProgrammingSession,
             DiagnosticSessionTypes.ExtendedDiagnosticSession,
             DiagnosticSessionTypes.OBDProgrammingSession
        };

        /// <summary>
        /// Default supported UDS center implementations.
        /// </summary>
        public static readonly List<UDSImplementations> DefaultSupportedImplementations = new List<UDSImplementations> {
            UDSImplementations.Generic,
            UDSImplementations.SELDATRO
        };

        /// <summary>
        /// Default supported UDS routine controls.
        /// </summary>
        public static readonly List<RoutineControlTypes> DefaultSupportedRoutineControlTypes = new List<RoutineControlTypes> {
            RoutineControlTypes.StartRoutine,
            RoutineControlTypes.StopRoutine,
            RoutineControlTypes.RequestRoutineResults
        };

        /// <summary>
        /// Default supported UDS routine identifier.
        /// </summary>
        public static readonly List<RoutineIdentifiers> DefaultSupportedRoutineIdentifier = new List<RoutineIdentifiers> {
           RoutineIdentifiers.CheckProgrammIntegrity,
           RoutineIdentifiers.EraseMemory,
           RoutineIdentifiers.PostTransferActivation 
        };

        /// <summary>
        /// Default supported UDS reset types.
        /// </summary>
        public static readonly List<ResetTypes> DefaultSupportedResetTypes = new List<ResetTypes> {
            ResetTypes.HardReset,
            ResetTypes.KeyOffOnReset,
            ResetTypes.SoftReset,
            ResetTypes.EnableRapidPowerShutDown,
            ResetTypes.DisableRapidPowerShutDown
        };

        /// <summary>
        /// Default supported UDS security access levels.
        /// </summary>
        public static readonly List<SecurityAccessTypes> DefaultSupportedSecurityAccessLevels = new List<SecurityAccessTypes> {
             SecurityAccessTypes.RequestSeed
        };

        /// <summary>
        /// Default supported UDS data identifier.
        /// </summary>
        public static readonly List<DataIdentifier> DefaultSupportedDataIdentifer = new List<DataIdentifier> {
            DataIdentifier.ECU_SerialNumber,
            DataIdentifier.APPLICATION_DATA_IDENTIFICATION
        };

        /// <summary>
        /// Default supported UDS report type.
        /// </summary>
        public static readonly List<ReportType> DefaultSupportedReportTypes = new List<ReportType>
        {
            ReportType.ReportNumberOfDTCByStatusMask,
            ReportType.ReportDTCByStatusMask,
            ReportType.ReportDTCSnapshotIdentification,
            ReportType.ReportDTCSnapshotRecordByDTCNumber,
            ReportType.ReportDTCStoredDataByRecordNumber,
            ReportType.ReportDTCExtDataRecordByDTCNumber,
            ReportType.ReportNumberOfDTCBySeverityMaskRecord,
            ReportType.ReportDTCBySeverityMaskRecord,
            ReportType.ReportSeverityInformationOfDTC,
            ReportType.ReportSupportedDTC,
            ReportType.ReportFirstTestFailedDTC,
            ReportType.ReportFirstConfirmedDTC,
            ReportType.ReportMostRecentTestFailedDTC,
            ReportType.ReportMostRecentConfirmedDTC,
            ReportType.ReportMirrorMemoryDTCByStatusMask,
            ReportType.ReportMirrorMemoryDTCExtDataRecordByDTCNumber,
            ReportType.ReportNumberOfMirrorMemoryDTCByStatusMask,
            ReportType.ReportNumberOfEmissionsOBDDTCByStatusMask,
            ReportType.ReportEmissionsOBDDTCByStatusMask,
            ReportType.ReportDTCFaultDetectionCounter,
            ReportType.ReportDTCWithPermanentStatus,
            ReportType.ReportDTCExtDataRecordByRecordNumber,
            ReportType.ReportUserDefMemoryDTCByStatusMask,
            ReportType.ReportUserDefMemoryDTCSnapshotRecordByDTCNumber,
            ReportType.ReportUserDefMemoryDTCExtDataRecordByDTCNumber,
            ReportType.ReportWWHOBDDTCByMaskRecord,
            ReportType.ReportWWHOBDDTCWithPermanentStatus

        };

        /// <summary>
        /// Default supported UDS IO control parameters.
        /// </summary>
        public static readonly List<IOControlParameter> DefaultSupportedIOControlParameter = new List<IOControlParameter>
        {
            IOControlParameter.ReturnControlToECU,
            IOControlParameter.ResetToDefault,
            IOControlParameter.FreezeCurrentState,
            IOControlParameter.ShortTermAdjustment
        };

        /// <summary>
        /// default  supported UDS data identifer and its length
        /// </summary>
        public static readonly Dictionary<DataIdentifier, int> DefaultDataLength = new Dictionary<DataIdentifier, int>
        {
            { DataIdentifier.ECU_SerialNumber, 0x11  }
        };

        /// <summary>
        /// default  UDS data identifer and its data format
        /// </summary>
        public static readonly Dictionary<DataIdentifier, DataFormat> DataIdentifierFormatGeneric
         = new Dictionary<DataIdentifier, DataFormat>
         {
             [DataIdentifier.ECU_SerialNumber]= DataFormat.ASCII
         };

        /// <summary>
        /// Initializes a new instance of the <see cref="UDSFactory"/> class.
        /// </summary>
        /// <param name="requestService">The request send and response receive.</param>
        public UDSFactory(RequestServiceDelegate requestService)
        {
            // This runs a virtual method from the constructor, so a derived override executes
            // before the derived constructor body has set any of its own fields.
            InitRequestExecutor(requestService);
        }

        /// <summary>
        /// Initializes the request executor.
        /// </summary>
        /// <param name="requestService">The request service</param>
        protected virtual void InitRequestExecutor(RequestServiceDelegate requestService)
        {
            // The executor gets a reference back to this factory, so it sees the overridden
            // members of any derived factory.
            RequestExecutor = new UDSRequestExceutor(this);
            RequestExecutor.RequestService = requestService;
        }

        /// <summary>
        /// Gets the request executor.
        /// </summary>
        /// <value>The request executor.</value>
        public IUDSRequestExecutor RequestExecutor { get; protected set; }

        /// <summary>
        /// Creates the service instance by type
        /// </summary>
        /// <typeparam name="TService">Specify the service type to create.</typeparam>
        /// <returns>The service requested</returns>
        public TService CreateService<TService>() where TService : IUDSService
        {
            // GetServiceID matches interfaces, so TService must be an interface or a class
            // implementing one of the known service interfaces; anything else maps to
            // NotImplemented.
            var serviceId = GetServiceID(typeof(TService));
            // If CreateService(ServiceIDs) has no case for the resolved ID it returns null, and
            // casting null to a reference TService yields null rather than throwing.
            return (TService)CreateService(serviceId);
        }


        /// <summary>
        /// Creates the request service instance by the speicifed type and initializes with SmartFrame UDS request
        /// data.
        /// </summary>
        /// <typeparam name="TService">The IUDSRequest type to create.</typeparam>
        /// <param name="sfRequest">The SmartFrame UDS request containing the initializing information.</param>
        /// <returns>The UDSRequest</returns>
        public TService CreateService<TService>(ISFCommandUDSRequest sfRequest) where TService : IUDSRequest
        {
            var req = CreateService<TService>();
            // SetData is called without a null check, so a TService that resolves to no service
            // throws NullReferenceException here.
            req.SetData(sfRequest);

            return req;
        }

        /// <summary>
        /// Creates the service instance by service identifier (SID)
        /// </summary>
        /// <param name="id">The service ID</param>
        /// <returns>The service instance</returns>
        public virtual IUDSService CreateService(ServiceIDs id)
        {
            IUDSService service = null;
            // Only these IDs produce an instance; any other ServiceIDs value, including
            // NotImplemented, leaves the result null.
            switch (id)
            {
                case ServiceIDs.DiagnosticSessionControl:
                    service = new DiagnosticSessionControl();
                    break;

                case ServiceIDs.ECUReset:
                    service = new ECUReset();
                    break;

                case ServiceIDs.SecurityAccess:
                    service = new SecurityAccess();
                    break;

                case ServiceIDs.TesterPresent:
                    service = new TesterPresent();
                    break;

                case ServiceIDs.ReadDataByIdentifier:
                    service = new ReadDataByIdentifier();
                    break;

                case ServiceIDs.WriteDataByIdentifier:
                    service = new WriteDataByIdentifier();
                    break;

                case ServiceIDs.ClearDiagnosticInformation:
                    service = new ClearDiagnosticInformation();
                    break;

                case ServiceIDs.ReadDTCInformation:
                    service = new ReadDTCInformation();
                    break;

                case ServiceIDs.IOControlByIdentifer:
                    service = new IOControlByDataIdentifier();
                    break;

                case ServiceIDs.IOControlByIdentifierPositiveResponse:
                    service = new IOControlByIdentifierPositiveResponse();
                    break;

                case ServiceIDs.RoutineControl:
                    service = new RoutineControl();
                    break;

                case ServiceIDs.RequestDownload:
                    service = new RequestDownload();
                    break;

                case ServiceIDs.TransferData:
                    service = new TransferData();
                    break;

                case ServiceIDs.RequestTransferExit:
                    service = new RequestTransferExit();
                    break;

                case ServiceIDs.DiagnosticSessionControlPositiveResponse:
                    service = new DiagnosticsSessionControlPositiveResponse();
                    break;

                case ServiceIDs.ECUResetPositiveResopnse:
                    service = new ECUResetPositiveResponse();
                    break;

                case ServiceIDs.SecurityAccessPositiveResponse:
                    service = new SecurityAccessPositiveResponse();
                    break;

                case ServiceIDs.TesterPresentPositiveResponse:
                    service = new TesterPresentPositiveResponse();
                    break;

                case ServiceIDs.ReadDataByIdentifierPositiveResponse:
                    service = new ReadDataByIdentifierPositiveResponse();
                    break;

                case ServiceIDs.WriteDataByIdentifierPositiveResponse:
                    service = new WriteDataByIdentifierPositiveResponse();
                    break;

                case ServiceIDs.ClearDiagnosticInformationPositiveResponse:
                    service = new ClearDiagnosticInformationPositiveResponse();
                    break;

                case ServiceIDs.ReadDTCInformationPositiveResponse:
                    service = new ReadDTCInformationPositveResponse();
                    break;

                case ServiceIDs.RoutineControlPositiveResponse:
                    service = new RoutineControlPositiveResponse();
                    break;

                case ServiceIDs.RequestDownloadPositiveResponse:
                    service = new RequestDownloadPositiveResponse();
                    break;

                case ServiceIDs.TransferDataPositiveResponse:
                    service = new TransferDataPositiveResponse();
                    break;

                case ServiceIDs.RequestTransferExitPositiveResponse:
                    service = new RequestTransferExitPositiveResponse();
                    break;

                case ServiceIDs.NegativeResponse:
                    service = new NegativeResponse();
                    break;
            }
            
            return service;
        }

        /// <summary>
        /// Creates the service message by parsing the byte[] data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public IUDSService CreateService(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException();
            }

            if (data.Length < 1)
            {
                throw new ArgumentException("Parameter data must be at least 1 byte long.", "data");
            }

            IUDSService service = null;

            // A first byte that matches a declared ServiceIDs value is built through the virtual
            // overload, so derived factories can substitute their own service classes.
            if (Enum.IsDefined(typeof(ServiceIDs), data[0]))
            {
                service = CreateService((ServiceIDs)data[0]);
            }
            else if ((data[0] & 0x40) == 0)
            {
                service = new UDSFreeService();
            }
            else
            {
                service = new UDSFreeServicePositiveResponse();
            }

            // A declared SID that the switch does not handle yields null, so the payload is never
            // parsed and the caller receives null.
            if (service != null)
            {
                service.SetData(data);
            }

            return service;
        }

        /// <summary>
        /// Creates the negative response for the specified request ID and error code.
        /// </summary>
        /// <param name="requestID">The request identifier.</param>
        /// <param name="responseCode">The response code.</param>
        /// <returns></returns>
        public INegativeResponse CreateNegativeResponse(ServiceIDs requestID
            , NegativeResponseCodes responseCode)
        {
            // This relies on INegativeResponse mapping to ServiceIDs.NegativeResponse in
            // GetServiceID and on CreateService building a NegativeResponse for it.
            var nRes = CreateService<INegativeResponse>();
            nRes.RequestID = requestID;
            nRes.ResponseCode = responseCode;
            return nRes;
        }

        /// <summary>
        /// Generates the seed according to the indicated security level.
        /// </summary>
        /// <param name="securityLevel">The security level required.</param>
        /// <returns></returns>
        public virtual byte[] GetSeed(SecurityAccessTypes securityLevel)
        {
            // The same fixed four bytes are returned for every security level; derived factories
            // are expected to override this together with CalcKey.
            return new byte[] { 0x11, 0x11, 0x11, 0x11 };
        }

        /// <summary>
        /// calculates or retrieves the key.
        /// </summary>
        /// <param name="seed">The seed.</param>
        /// <param name="accessLevel">The access level.</param>
        /// <returns></returns>
        public virtual byte[] CalcKey(byte[] seed, SecurityAccessTypes accessLevel)
        {
            // The seed and access level are ignored here, so CheckKey in this class accepts only
            // this one fixed byte sequence.
            return new byte[] { 0x22, 0x22, 0x22, 0x22 };
        }

        /// <summary>
        /// Checks the validity of the key with a calculated value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="accessLevel">The access level.</param>
        /// <returns></returns>
        public virtual bool CheckKey(byte[] key, SecurityAccessTypes accessLevel)
        {
            // The seed is generated again rather than taken from the earlier seed request, so the
            // check is only meaningful while GetSeed is deterministic per level.
            var seed = GetSeed(accessLevel);
            var calcKey = CalcKey(seed, accessLevel);
            // SequenceEqual throws ArgumentNullException on a null key, so callers must pass a
            // non-null array.
            return calcKey.SequenceEqual(key);
        }

        /// <summary>
        /// Determines whether the specified request ID is supported.
        /// </summary>
        /// <param name="id">The request ID</param>
        /// <returns></returns>
        public virtual bool IsRequestSupported(ServiceIDs id)
        {
            return true;
        }

        /// <summary>
        /// Determines whether the service with the specified ID is supported in the given DiagnosticSessionTypes.
        /// </summary>
        /// <param name="session">The diagnostic session.</param>
        /// <param name="id">The ID.</param>
        /// <returns></returns>
        public virtual bool IsRequestSupportedInSession(ServiceIDs id, DiagnosticSessionTypes session)
        {
            // Outside the default session every service is allowed; inside it only the listed
            // services are, e.g. ReadDTCInformation is rejected in DefaultSession but accepted in
            // ExtendedDiagnosticSession.
            return session != DiagnosticSessionTypes.DefaultSession
                || id == ServiceIDs.DiagnosticSessionControl
                || id == ServiceIDs.ECUReset
                || id == ServiceIDs.TesterPresent
                || id == ServiceIDs.ReadDataByIdentifier
                || id == ServiceIDs.WriteDataByIdentifier
                || id == ServiceIDs.RoutineControl;
        }

        /// <summary>
        /// Gets the security level.
        /// </summary>
        /// <param name="id">The service id.</param>
        /// <returns></returns>
        public virtual SecurityAccessTypes GetSecurityLevel(ServiceIDs id)
        {
            // A service allowed in the default session needs no security; any other service
            // requires the RequestSeed level.
            return this.IsRequestSupportedInSession(id, DiagnosticSessionTypes.DefaultSession) ?
                SecurityAccessTypes.None : SecurityAccessTypes.RequestSeed;
        }

        /// <summary>
        /// Gets the security level for the specified data identifier.
        /// </summary>
        /// <param name="did">The did.</param>
        /// <returns></returns>
        public virtual SecurityAccessTypes GetSecurityLevel(DataIdentifier did)
        {
            return SecurityAccessTypes.None;
        }

        /// <summary>
        /// Validates if the service is available (supported and the conditions are met).
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="currentSession">The current session.</param>
        /// <param name="securityLevel">The security level.</param>
        /// <returns>The negative response if the service is unavailable.</returns>
        public virtual INegativeResponse ValidateRequestSupplierSpecific(IUDSRequest request
            , DiagnosticSessionTypes currentSession, SecurityAccessTypes securityLevel)
        {
            return null;
        }

        /// <summary>
        /// Validates if the service is available (supported and the conditions are met) for the current ECU.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="currentSession">The current session.</param>
        /// <param name="securityLevel">The security level.</param>
        /// <returns>
        /// The negative response if the service is unavailable.
        /// </returns>
        public virtual INegativeResponse ValidateRequestManufacturerSpecific(IUDSRequest request
            , DiagnosticSessionTypes currentSession, SecurityAccessTypes securityLevel)
        {
            return null;
        }

        /// <summary>
        /// Gets the service ID according to the specified service type.
        /// </summary>
        /// <param name="t">The Type of service IUDSService</param>
        /// <returns></returns>
        public static ServiceIDs GetServiceID(Type t)
        {
            // Types that are not UDS services are reported as NotImplemented instead of throwing.
            if (!typeof(IUDSService).IsAssignableFrom(t))
            {
                return ServiceIDs.NotImplemented;
            }

            // Order matters: the first matching interface wins, so a type implementing several
            // service interfaces resolves to the earliest one checked.
            if (typeof(IDiagnosticSessionControl).IsAssignableFrom(t))
            {
                return ServiceIDs.DiagnosticSessionControl;
            }
            if (typeof(IDiagnosticsSessionControlPositiveResponse).IsAssignableFrom(t))
            {
                return ServiceIDs.DiagnosticSessionControlPositiveResponse;
            }

            if (typeof(IECUReset).IsAssignableFrom(t))
            {
                return ServiceIDs.ECUReset;
            }
            if (typeof(IECUResetPositiveResponse).IsAssignableFrom(t))
            {
                return ServiceIDs.ECUResetPositiveResopnse;
            }

            if (typeof(ITesterPresent).IsAssignableFrom(t))
            {
                return ServiceIDs.TesterPresent;
            }
            if (typeof(ITesterPresentPositiveResponse).IsAssignableFrom(t))
            {
                return ServiceIDs.TesterPresentPositiveResponse;
            }

            if (typeof(ISecurityAccess).IsAssignableFrom(t))
            {
                return ServiceIDs.SecurityAccess;
            }
            if (typeof(ISecurityAccessPositiveResponse).IsAssignableFrom(t))
            {
                return ServiceIDs.SecurityAccessPositiveResponse;
            }

            if (typeof(IReadDataByIdentifier).IsAssignableFrom(t))
            {
                return ServiceIDs.ReadDataByIdentifier;
            }
            if (typeof(IReadDataByIdentifierPositiveResponse).IsAssignableFrom(t))
            {
                return ServiceIDs.ReadDataByIdentifierPositiveResponse;
            }

            if (typeof(IWriteDataByIdentifer).IsAssignableFrom(t))
            {
                return ServiceIDs.WriteDataByIdentifier;
            }
            if (typeof(IWriteDataByIdentifierPositiveResponse).IsAssignableFrom(t))
            {
                return ServiceIDs.WriteDataByIdentifierPositiveResponse;
            }

            if (typeof(IClearDiagnosticInformation).IsAssignableFrom(t))
            {
                return ServiceIDs.ClearDiagnosticInformation;
            }
            if (typeof(IClearDiagnosticInformationPositiveResponse).IsAssignableFrom(t))
            {
                return ServiceIDs.ClearDiagnosticInformationPositiveResponse;
            }

            if (typeof(IReadDTCInformation).IsAssignableFrom(t))
            {
                return ServiceIDs.ReadDTCInformation;
            }
            if (typeof(IReadDTCInformationPositiveReponse).IsAssignableFrom(t))
            {
                return ServiceIDs.ReadDTCInformationPositiveResponse;
            }

            if (typeof(IIOControlByIdentifier).IsAssignableFrom(t))
            {
                return ServiceIDs.IOControlByIdentifer;
            }
            if (typeof(IIOControlByIdentifierPositiveResponse).IsAssignableFrom(t))
            {
                return ServiceIDs.IOControlByIdentifierPositiveResponse;
            }

            if (typeof(IRoutineControl).IsAssignableFrom(t))
            {
                return ServiceIDs.RoutineControl;
            }
            if (typeof(IRoutineControlPositiveResponse).IsAssignableFrom(t))
            {
                return ServiceIDs.RoutineControlPositiveResponse;
            }

            if (typeof(IRequestDownload).IsAssignableFrom(t))
            {
                return ServiceIDs.RequestDownload;
            }
            if (typeof(IRequestDownloadPositiveResponse).IsAssignableFrom(t))
            {
                return ServiceIDs.RequestDownloadPositiveResponse;
            }

            if (typeof(ITransferData).IsAssignableFrom(t))
            {
                return ServiceIDs.TransferData;
            }
            if (typeof(ITransferDataPositiveResponse).IsAssignableFrom(t))
            {
                return ServiceIDs.TransferDataPositiveResponse;
            }

            if (typeof(IRequestTransferExit).IsAssignableFrom(t))
            {
                return ServiceIDs.RequestTransferExit;
            }
            if (typeof(IRequestTransferExitPositiveResponse).IsAssignableFrom(t))
            {
                return ServiceIDs.RequestTransferExitPositiveResponse;
            }

            if (typeof(INegativeResponse).IsAssignableFrom(t))
            {
                return ServiceIDs.NegativeResponse;
            }

            return ServiceIDs.NotImplemented;
        }

        /// <summary>
        /// Formats the specified data according to the predefined format.
        /// </summary>
        /// <param name="data">The data to be formatted.</param>
        /// <param name="did">The DataIdentifier.</param>
        /// <param name="implementation">The UDS center implementation</param>
        /// <returns></returns>
        public static string FormatData(byte[] data, DataIdentifier did, UDSImplementations implementation)
        {
            Dictionary<DataIdentifier, DataFormat> formatMap = null;
            // Every implementation other than SELDATRO falls back to the Generic format map.
            if (implementation == UDSImplementations.SELDATRO)
            {
                formatMap = SELDATROFactory.DataIdentifierFormatSELDATRO;
            }
            else
            {
                formatMap = DataIdentifierFormatGeneric;
            }

            // A data identifier without a declared format is rendered as hexadecimal.
            DataFormat format = DataFormat.HEX;
            if(formatMap.ContainsKey(did))
            {
                format = formatMap[did];
            }

            switch(format)
            {
                case DataFormat.ASCII:
                    return ParseUtil.ByteArrayToACIIString(data);
                case DataFormat.BCD:
                    return ParseUtil.ByteArrayToBCDString(data);
                case DataFormat.Mixed:
                    if (implementation == UDSImplementations.SELDATRO)
                    {
                        return SELDATROFactory.FormatMixedDataSELDATRO(data, did);
                    }
                    return FormatMixedDataGeneric(data, did);
                case DataFormat.Custom:
                    if (implementation == UDSImplementations.SELDATRO)
                    {
                        return SELDATROFactory.FormatCustomDataSELDATRO(data, did);
                    }
                    return FormatCustomDataGeneric(data, did);
            }    
            // Also reached for HEX and for any format value the switch does not handle.
            return ParseUtil.ByteArrayToHexString(data);
        }

        /// <summary>
        /// default mixed format function for UDS
        /// </summary>
        /// <param name="data">formatted byte array</param>
        /// <param name="did">the read data ID</param>
        /// <returns></returns>
        public static string FormatMixedDataGeneric(byte[] data, DataIdentifier did)
        {
            return ParseUtil.ByteArrayToHexString(data);
        }

        /// <summary>
        /// default custom format functionfor UDS
        /// </summary>
        /// <param name="data">formatted byte array</param>
        /// <param name="did">the read data ID</param>
        /// <returns></returns>
        public static string FormatCustomDataGeneric(byte[] data, DataIdentifier did)
        {
            return ParseUtil.ByteArrayToHexString(data);
        }

        /// <summary>
        /// gets the read data range
        /// </summary>
        /// <param name="identifier">The data ID</param>
        /// <returns>the length</returns>
        public int GetDataLength(DataIdentifier identifier)
        {
            // This uses the virtual Implementation property, so a derived factory that overrides
            // it reads from its own length table.
            return GetDataLength(Implementation, identifier);
        }
    }
}
