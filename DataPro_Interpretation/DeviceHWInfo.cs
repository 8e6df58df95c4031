/*
 * Holds the identity and interface version data of one device on a bus. The constructor fixes the
 * key, bus number, device ID, co-processor ID and unit type. The version, calibration,
 * communication type and name properties start as not defined or empty and are assigned by callers
 * afterwards. The derived flags are computed on each read from these properties only.
 */
using SmartFrame.Basic;
using SmartFrame.App.Settings;
using SmartFrame.Basic.CANSpec;

namespace SmartFrame.Modules.DataPro.Interpretation {
  public class DeviceHWInfo : IDeviceSWInfo, IVersionDevice, IBusDevice, IDevice, ITMSensor, ITrackingDevice, ICalibrationDevice {
    public int Key { get; private set; } = -1;
    public int BusNr { get; private set; } = -1;
    public int DeviceID { get; private set; } = -1;
    public int CoProcessorID { get; private set; } = -1;

    /// <summary>
    /// A co-processor ID of -1, the default, means no co-processor, so this reads false until the
    /// constructor passes another value.
    /// </summary>
    public bool IsCoProcessorPossible { get => -1 != CoProcessorID; }

    public bool isTMIBSensor => DeviceID.IsInRange(48, 51);

    public UnitType UnitType { get; private set; } = UnitType.Unknown;

    /// <summary>
    /// Both versions must be defined and not both zero: major 0 with minor 0 gives false, while
    /// major 0 with minor 3 gives true. The same rule applies to the base device below.
    /// </summary>
    public bool ValidUserDevice => UserIfcMajorVersion.IsDefined && UserIfcMinorVersion.IsDefined && (UserIfcMajorVersion > 0 || UserIfcMinorVersion > 0);
    public bool ValidBaseDevice => BaseIfcMajorVersion.IsDefined && BaseIfcMinorVersion.IsDefined && (BaseIfcMajorVersion > 0 || BaseIfcMinorVersion > 0);

    /// <summary>
    /// Both flags always report not defined for this type, whatever the versions hold.
    /// </summary>
    public IDefinedValue<bool> IsSMv2 => DefinedValueRO<bool>.notDefined;
    public IDefinedValue<bool> IsSMv3 => DefinedValueRO<bool>.notDefined;

    public IDefinedValue<int> BaseIfcMajorVersion { get; set; } = DefinedValueRO<int>.notDefined;
    public IDefinedValue<int> BaseIfcMinorVersion { get; set; } = DefinedValueRO<int>.notDefined;
    public IDefinedValue<int> UserIfcID { get; set; } = DefinedValueRO<int>.notDefined;
    public IDefinedValue<int> UserIfcMajorVersion { get; set; } = DefinedValueRO<int>.notDefined;
    public IDefinedValue<int> UserIfcMinorVersion { get; set; } = DefinedValueRO<int>.notDefined;
    public IDefinedValue<int> PolygonVersion { get; set; } = DefinedValueRO<int>.notDefined;
    public IDefinedValue<int> SplineVersion { get; set; } = DefinedValueRO<int>.notDefined;
    public IDefinedValue<int> StatisticModuleVersion { get; set; } = DefinedValueRO<int>.notDefined;
    public IDefinedValue<int> TrackingVersion { get; set; } = DefinedValueRO<int>.notDefined;
    public IDefinedValue<int> CalType { get; set; } = DefinedValueRO<int>.notDefined;
    public CommunicationType CommunicationType { get; set; }
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Only the identity values are taken here; the version properties keep their not defined
    /// defaults until their setters are called.
    /// </summary>
    public DeviceHWInfo(int key, int bus, int id, int coProID, UnitType unitType) {
      Key = key;
      BusNr = bus;
      DeviceID = id;
      CoProcessorID = coProID;
      UnitType = unitType;
    }
  }
}
