/*
 * Describes the SELDATRO UDS variant to the shared factory code. Static lists name the services,
 * session types, security levels, reset types, routines, data identifiers, report types and IO
 * control parameters it accepts, and two dictionaries give record lengths and text formats for
 * some identifiers. InitRequestExecutor installs a SELDATRO-specific executor and hands it the
 * request delegate passed to the constructor. CreateService swaps in the SELDATRO transfer-exit
 * classes, tags ReadDataByIdentifier responses with this implementation, and leaves every other
 * service ID to the base factory.
 */
using System.Collections.Generic;

namespace SmartFrame.Basic.Protocol.UDS
{
    /// <summary>
    /// The SELDATRO UDS implementation: its supported services and values, its request executor
    /// with the programming-session retries, and the RequestTransferExit that carries the block
    /// CRC.
    /// </summary>
    public class SELDATROFactory : UDSFactory
    {
        /// <summary>
        /// Least time in milliseconds between a reply and the next request.
        /// </summary>
        public const int RequestCooldown = 10;

        /// <summary>
        /// Milliseconds to wait after opening the programming session before asking for the seed.
        /// </summary>
        public const int DelayBetweenSessionAndSecurity = 50;

        /// <summary>
        /// Thirteen service IDs; a request whose ID is absent here is outside what this variant is
        /// declared to support.
        /// </summary>
        public static readonly List<ServiceIDs> SELDATROSupportedServices = new List<ServiceIDs> {
            ServiceIDs.DiagnosticSessionControl,
            ServiceIDs.ECUReset,
            ServiceIDs.ReadDataByIdentifier,
            ServiceIDs.WriteDataByIdentifier,
            ServiceIDs.SecurityAccess,
            ServiceIDs.TesterPresent,
            ServiceIDs.RoutineControl,
            ServiceIDs.RequestDownload,
            ServiceIDs.TransferData,
            ServiceIDs.RequestTransferExit,
            ServiceIDs.ReadDTCInformation,
            ServiceIDs.ClearDiagnosticInformation,
            ServiceIDs.IOControlByIdentifer
        };

        public static readonly List<DiagnosticSessionTypes> SELDATROSupportedDiagnosticSessionTypes = new List<DiagnosticSessionTypes> {
            DiagnosticSessionTypes.DefaultSession,
            DiagnosticSessionTypes.ProgrammingSession,
            DiagnosticSessionTypes.ExtendedDiagnosticSession,
            DiagnosticSessionTypes.DevelopmentSession,
            DiagnosticSessionTypes.SupplierDiagnosticsSession
        };

        /// <summary>
        /// Only the SELDATRO-specific seed levels are listed; GetSecurityLevel returns one of them,
        /// SELDATROProgrammingRequestSeed, or None.
        /// </summary>
        public static readonly List<SecurityAccessTypes> SELDATROSupportedSecurityAccessLevels = new List<SecurityAccessTypes> {
            SecurityAccessTypes.SELDATRODevelopmentRequestSeed,
            SecurityAccessTypes.SELDATROProgrammingRequestSeed,
            SecurityAccessTypes.SELDATROImmobilizerRequestSeed,
            SecurityAccessTypes.SELDATROSupplierRequestSeed
        };

        public static readonly List<ResetTypes> SELDATROSupportedResetTypes = new List<ResetTypes> {
            ResetTypes.HardReset,
            ResetTypes.KeyOffOnReset,
            ResetTypes.SoftReset
        };

        public static readonly List<RoutineControlTypes> SELDATROSupportedRoutineControlTypes = new List<RoutineControlTypes> {
            RoutineControlTypes.StartRoutine,
            RoutineControlTypes.StopRoutine,
            RoutineControlTypes.RequestRoutineResults
        };

        /// <summary>
        /// The three routines used around flashing: erasing memory, then checking integrity and
        /// dependencies.
        /// </summary>
        public static readonly List<RoutineIdentifiers> SELDATROSupportedRoutineIdentifier = new List<RoutineIdentifiers> {
            RoutineIdentifiers.CheckProgrammIntegrity,
            RoutineIdentifiers.EraseMemory,
            RoutineIdentifiers.CheckProgrammingDependencies
        };

        /// <summary>
        /// ECU_PartNumber is supported but has no entry in SELDATRODataLength, unlike the other six
        /// identifiers.
        /// </summary>
        public static readonly List<DataIdentifier> SELDATROSupportedDataIdentifier = new List<DataIdentifier> {
            DataIdentifier.VIN,
            DataIdentifier.ECU_PartNumber,
            DataIdentifier.ECU_SerialNumber,
            DataIdentifier.SELDATRO_ProgrammingCounter,
            DataIdentifier.SELDATRO_SoftwareIntegrityStatus,
            DataIdentifier.SELDATRO_SoftwareCompatibilityStatus,
            DataIdentifier.SELDATRO_SoftwareValidFlag
        };

        public static readonly List<ReportType> SELDATROSupportedReportTypes = new List<ReportType> {
            ReportType.ReportNumberOfDTCByStatusMask,
            ReportType.ReportDTCByStatusMask,
            ReportType.ReportSupportedDTC
        };

        public static readonly List<IOControlParameter> SELDATROSupportedIOControlParameter = new List<IOControlParameter> {
            IOControlParameter.ReturnControlToECU,
            IOControlParameter.ShortTermAdjustment
        };

        /// <summary>
        /// Record lengths in bytes; a VIN has 17 characters.
        /// </summary>
        public static readonly Dictionary<DataIdentifier, int> SELDATRODataLength = new Dictionary<DataIdentifier, int> {
            { DataIdentifier.VIN, 17 },
            { DataIdentifier.ECU_SerialNumber, 0x11 },
            { DataIdentifier.SELDATRO_ProgrammingCounter, 2 },
            { DataIdentifier.SELDATRO_SoftwareIntegrityStatus, 1 },
            { DataIdentifier.SELDATRO_SoftwareCompatibilityStatus, 1 },
            { DataIdentifier.SELDATRO_SoftwareValidFlag, 1 }
        };

        /// <summary>
        /// Only these three identifiers are marked ASCII; the others have no entry here.
        /// </summary>
        public static readonly Dictionary<DataIdentifier, DataFormat> DataIdentifierFormatSELDATRO = new Dictionary<DataIdentifier, DataFormat> {
            [DataIdentifier.VIN] = DataFormat.ASCII,
            [DataIdentifier.ECU_PartNumber] = DataFormat.ASCII,
            [DataIdentifier.ECU_SerialNumber] = DataFormat.ASCII
        };

        /// <summary>
        /// This value is also copied into each ReadDataByIdentifierPositiveResponse that
        /// CreateService builds.
        /// </summary>
        public override UDSImplementations Implementation => UDSImplementations.SELDATRO;

        public SELDATROFactory(RequestServiceDelegate requestService)
            : base(requestService)
        {
        }

        protected override void InitRequestExecutor(RequestServiceDelegate requestService)
        {
            // The executor gets this factory in its constructor; the delegate is assigned only
            // afterwards.
            RequestExecutor = new SELDATRORequestExecutor(this);
            RequestExecutor.RequestService = requestService;
        }

        /// <summary>
        /// Services outside the default session need the programming security level.
        /// </summary>
        public override SecurityAccessTypes GetSecurityLevel(ServiceIDs id)
        {
            // A service that IsRequestSupportedInSession allows in DefaultSession needs no
            // security access; any other service gets the programming level, including one allowed
            // only in the extended or supplier session.
            return this.IsRequestSupportedInSession(id, DiagnosticSessionTypes.DefaultSession) ?
                SecurityAccessTypes.None : SecurityAccessTypes.SELDATROProgrammingRequestSeed;
        }

        public override IUDSService CreateService(ServiceIDs id)
        {
            // Only these three IDs get SELDATRO handling; the request side of ReadDataByIdentifier
            // still comes from the base factory.
            switch (id)
            {
                case ServiceIDs.RequestTransferExit:
                    // Its CRCType starts as 0x01, so a freshly created exit request asks the unit
                    // for the block CRC.
                    return new SELDATRORequestTransferExit();
                case ServiceIDs.RequestTransferExitPositiveResponse:
                    // Parses the CRC type and, when the record has three or more bytes, the
                    // two-byte block CRC.
                    return new SELDATRORequestTransferExitPositiveResponse();
                case ServiceIDs.ReadDataByIdentifierPositiveResponse:
                    // The response is tagged with SELDATRO so that it knows which implementation's
                    // rules apply to it.
                    return new ReadDataByIdentifierPositiveResponse() { Implementation = Implementation };
            }
            // Every other ID, the plain RequestTransferExit request included, is built by the base
            // factory.
            return base.CreateService(id);
        }

        public static string FormatMixedDataSELDATRO(byte[] data, DataIdentifier did)
        {
            // The identifier is ignored; the data is only rendered as hex.
            return ParseUtil.ByteArrayToHexString(data);
        }

        public static string FormatCustomDataSELDATRO(byte[] data, DataIdentifier did)
        {
            // Same output as FormatMixedDataSELDATRO: the identifier is ignored and the bytes come
            // out as hex.
            return ParseUtil.ByteArrayToHexString(data);
        }
    }
}
