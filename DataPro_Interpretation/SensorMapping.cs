/*
 * Wraps an IDevice as a CAN-spec mapping. The abstract base passes identity fields such as key,
 * bus and IDs straight through to the device and stores the subtype. The sensor mapping adds
 * read-only views of software interface, statistic module, tracking and calibration versions. Each
 * view looks up a capability interface on the device at every read, by direct cast or through an
 * IfcDispatcher, and reports an undefined value when the device offers none.
 */
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings;
using SmartFrame.Basic.CANSpec;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    public abstract class CANSpecDevice : ICANSpecBaseDeviceMapping
    {
        protected IDevice Device { get; private set; }

        public int Key => Device.Key;
        public int DeviceID => Device.DeviceID;
        public int BusNr => Device.BusNr;
        public string Name => Device.Name;
        public int CoProcessorID => Device.CoProcessorID;
        /// <summary>
        /// A coprocessor ID of zero or below counts as no coprocessor.
        /// </summary>
        public bool IsCoProcessorPossible => CoProcessorID > 0;
        public CANSpecInterfaceSubType SubType { get; private set; }
        public UnitType UnitType => Device.UnitType;
        public CommunicationType CommunicationType => Device.CommunicationType;
        public bool isTMIBSensor => false;

        public CANSpecDevice(IDevice device, CANSpecInterfaceSubType subType)
        {
            this.Device = device;
            this.SubType = subType;
        }
    }

    public class SensorMapping : CANSpecDevice, ICANSpecSensorMapping
    {
        private IDevice hwDevice { get; set; }

        /// <summary>
        /// Each capability getter tries a direct cast first, then asks an IfcDispatcher for the
        /// interface; if neither works the result is null and the properties below fall back to
        /// undefined values.
        /// </summary>
        private IDeviceSWInfo swInfo => hwDevice as IDeviceSWInfo ?? (hwDevice as IfcDispatcher)?.GetInterface<IDeviceSWInfo>();
        private ITMSensor tmSensor => hwDevice as ITMSensor ?? (hwDevice as IfcDispatcher)?.GetInterface<ITMSensor>();
        private ITrackingDevice trackingDevice => hwDevice as ITrackingDevice ?? (hwDevice as IfcDispatcher)?.GetInterface<ITrackingDevice>();
        private ICalibrationDevice calDevice => hwDevice as ICalibrationDevice ?? (hwDevice as IfcDispatcher)?.GetInterface<ICalibrationDevice>();

        /// <summary>
        /// Needs both parts defined and at least one of them positive; for example major 0 and
        /// minor 2 is valid, while 0 and 0 is not.
        /// </summary>
        public bool ValidUserDevice => 
            UserIfcMajorVersion.IsDefined && UserIfcMinorVersion.IsDefined
                                          && (0 < (int)UserIfcMajorVersion || 0 < (int)UserIfcMinorVersion);

        public bool ValidBaseDevice => 
            BaseIfcMajorVersion.IsDefined && BaseIfcMinorVersion.IsDefined
                                          && (0 < (int)BaseIfcMajorVersion || 0 < (int)BaseIfcMinorVersion);

        public IDefinedValue<int> BaseIfcMajorVersion => swInfo?.BaseIfcMajorVersion ?? DefinedValueRO<int>.notDefined;
        public IDefinedValue<int> BaseIfcMinorVersion => swInfo?.BaseIfcMinorVersion ?? DefinedValueRO<int>.notDefined;
        public IDefinedValue<int> UserIfcID => swInfo?.UserIfcID ?? DefinedValueRO<int>.notDefined;
        public IDefinedValue<int> UserIfcMajorVersion => swInfo?.UserIfcMajorVersion ?? DefinedValueRO<int>.notDefined;
        public IDefinedValue<int> UserIfcMinorVersion => swInfo?.UserIfcMinorVersion ?? DefinedValueRO<int>.notDefined;

        public IDefinedValue<int> StatisticModuleVersion => tmSensor?.StatisticModuleVersion ?? DefinedValueRO<int>.notDefined;
        /// <summary>
        /// Falls back to a new DefinedValue built on each read rather than the shared notDefined
        /// instance used for the int values.
        /// </summary>
        public IDefinedValue<bool> IsSMv2 => tmSensor?.IsSMv2 ?? new DefinedValue<bool>(false, false);
        public IDefinedValue<bool> IsSMv3 => tmSensor?.IsSMv3 ?? new DefinedValue<bool>(false, false);

        public IDefinedValue<int> TrackingVersion => trackingDevice?.TrackingVersion ?? DefinedValueRO<int>.notDefined;
        public IDefinedValue<int> SplineVersion => trackingDevice?.SplineVersion ?? DefinedValueRO<int>.notDefined;
        public IDefinedValue<int> PolygonVersion => trackingDevice?.PolygonVersion ?? DefinedValueRO<int>.notDefined;

        public IDefinedValue<int> CalType => calDevice?.CalType ?? DefinedValueRO<int>.notDefined;
        /// <summary>
        /// Only a direct cast to IProtocolUser is tried here; the IfcDispatcher lookup used by the
        /// getters above is not applied.
        /// </summary>
        public ApplicationProtocolType DataProtocol => (hwDevice as IProtocolUser)?.DataProtocol ?? ApplicationProtocolType.Undefined;

        public SensorMapping(IDevice device, CANSpecInterfaceSubType subtype) : base(device, subtype) { this.hwDevice = device; }
    }

    public class TMIBMapping : CANSpecDevice, ICANSpecTMIBMapping
    {
        public TMIBMapping(IDevice device, CANSpecInterfaceSubType subType) : base(device, subType) { }
    }
}
