/*
 * Defines the fixed codes used when reading and writing identified UDS data: the format a record's
 * bytes are read in, the known data identifiers, the diagnostic session types and the IO control
 * options. These values are matched against or sent as protocol bytes, so renumbering any of them
 * changes what goes on the wire.
 */
namespace SmartFrame.Basic.Protocol.UDS
{
  public enum DataFormat
  {
    HEX = 0x00,
    BCD = 0x01,
    ASCII = 0x02,
    Mixed = 0x03,
    Custom = 0x04
  }

  /// <summary>
  /// Custom 0xFFFF means the value is taken from the matching CustomDataIdentifier field instead.
  /// </summary>
  public enum DataIdentifier : ushort
  {
    VIN = 0xF190,
    SVIF = 0xF100,
    PIF_PointerCurrentBlock = 0xF110,
    NIF_FactoryData = 0xF120,
    NIF_CurrentData = 0xF121,
    ECU_BootloaderSoftwareReferenceNumber = 0xF183,
    ECU_PartNumber = 0xF187,
    SystemSupplierIdentifier = 0xF18A,
    ECU_ManufactureData = 0xF18B,
    ECU_SerialNumber = 0xF18C,
    ECU_HardwareNumber = 0xF191,
    SupplierECUHardwareReferenceNumber = 0xF192,
    SupplierECUSoftwareReferenceNumber = 0xF194,
    ConfigurationTraceablilityField = 0xF198,
    ECU_ApplicationSoftwareNumber = 0xF1A0,
    ECU_CalibrationSoftwareNumber = 0xF1A1,
    ECU_NCFReferenceNumber = 0xF1A2,
    ECU_IndexInformation = 0xF1A5,
    VehicleFeatureInformation = 0xF1A8,
    ECU_ConfigurationFileNumber = 0xF1A9,
    ECU_ProgrammingProcessFileNumber = 0xF1AA,
    ECU_SecondaryApplicationSoftwareNumber = 0xF1B5,
    /// <summary>
    /// The SELDATRO identifiers form a block from 0xAFFC to 0xAFFF, apart from the 0xF1xx range
    /// that most others use.
    /// </summary>
    SELDATRO_ProgrammingCounter = 0xAFFC,
    SELDATRO_SoftwareIntegrityStatus = 0xAFFD,
    SELDATRO_SoftwareCompatibilityStatus = 0xAFFE,
    SELDATRO_SoftwareValidFlag = 0xAFFF,
    LED_Control = 0xD002,
    Custom = 0xFFFF,
    APPLICATION_DATA_IDENTIFICATION = 0xF182,
    ECUType = 0xF197
  }

  /// <summary>
  /// 0x01 to 0x04 are standard sessions; 0x40 and 0x60 are specific to the manufacturer and
  /// supplier.
  /// </summary>
  public enum DiagnosticSessionTypes : byte
  {
    DefaultSession = 0x01,
    ProgrammingSession = 0x02,
    ExtendedDiagnosticSession = 0x03,
    SafetySystemDiagnosticSession = 0x04,

    DevelopmentSession = 0x40,
    SupplierDiagnosticsSession = 0x60,
    /// <summary>
    /// Declared after the 0x40 and 0x60 values; its place in the list does not change its value.
    /// </summary>
    OBDProgrammingSession = 0x05
  }

  /// <summary>
  /// Each value is the control option byte of an IOControlByIdentifier request.
  /// </summary>
  public enum IOControlParameter : byte
  {
    ReturnControlToECU = 0x00,
    ResetToDefault = 0x01,
    FreezeCurrentState = 0x02,
    ShortTermAdjustment = 0x03
  }

}
