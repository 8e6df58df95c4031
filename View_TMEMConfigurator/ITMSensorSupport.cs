/*
 * Exposes a tracking device as ITMSensor by keeping two status records, the application version
 * and the interface status, and deriving statistics-module version flags from the version record.
 * Incoming status results are routed to those records by interpretation type, and other types go
 * to the base class. Bit 0 of the version record's InitializedFields marks the version as known;
 * StatisticModuleVersion, IsSMv2 and IsSMv3 are defined only while it is set. Init runs in the
 * constructor and, by unit type, either seeds the version or sets bits in both InitializedFields
 * masks.
 */
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Generics;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.DataPro.Interpretation;
using System;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
  public class ITMSensorSupport : ITrackingDeviceSupport, ITMSensor, ITrackingDevice, IBusDevice, IDeviceProxy
  {
    /// <summary>
    /// Process-wide switch read by DeviceProxyUtil.UseGlobalCoordinates; setting it true makes that
    /// method return false for every SensorSettings.
    /// </summary>
    public static bool forceLocalCoordinates = false;

    private int SMVersion2StartVersion
    {
      get
      {
        return 20;
      }
    }

    /// <summary>
    /// Threshold for IsSMv3 in the Major*10+Minor encoding: 100 for 3D sensors and 50 for every
    /// other unit type.
    /// </summary>
    private int SMVersion3StartVersion
    {
      get
      {
        switch (this.Device.UnitType)
        {
          case UnitType.Sensor_3D:
            return 100;
          default:
            return 50;
        }
      }
    }

    /// <summary>
    /// Encodes the version as Major*10+Minor, e.g. Major 2 and Minor 3 read as 23, and a negative
    /// Major reads as 0. The setter splits the value back, so 37 stores Major 3 and Minor 7, while
    /// anything below 20 is stored as Major 0 and Minor 0.
    /// </summary>
    public int StatisticsModuleVersion
    {
      get => this.AppTMVersion.Major < 0 ? 0 : this.AppTMVersion.Major * 10 + this.AppTMVersion.Minor;
      set
      {
        if (value < 20)
          value = 0;
        this.AppTMVersion.Major = value / 10;
        this.AppTMVersion.Minor = value - this.AppTMVersion.Major * 10;
      }
    }

    public TMINTERFACE_STATUS_TAG TMStatus { get; set; } = new TMINTERFACE_STATUS_TAG();

    public APPTM_VERSION_STATUS_TAG AppTMVersion { get; } = new APPTM_VERSION_STATUS_TAG();

    public ITMSensorSupport(DeviceProxy device)
      : base(device)
    {
      this.Init();
    }

    /// <summary>
    /// The listed unit types start at version 20, which equals the v2 threshold. Setting the
    /// version does not set bit 0, so it still counts as undefined. Every other unit type instead
    /// gets bits set in both InitializedFields masks.
    /// </summary>
    private void Init()
    {
      switch (this.Device.UnitType)
      {
        case UnitType.Sensor_3D:
        case UnitType.Sensor_abcde:
        case UnitType.Sensor_45de:
        case UnitType.UBB_V1:
        case UnitType.UBB_V3:
        case UnitType.Sensor_Galileo:
          this.StatisticsModuleVersion = 20;
          break;
        default:
          this.AppTMVersion.InitializedFields = CalcUtil.SetMask(this.AppTMVersion.InitializedFields, 28UL);
          this.TMStatus.InitializedFields = CalcUtil.SetMask(this.TMStatus.InitializedFields, 39UL);
          break;
      }
    }

    /// <summary>
    /// Each call builds a new read-only proxy whose getter and defined check run lazily. Later
    /// updates to AppTMVersion therefore show through a value that was returned earlier.
    /// </summary>
    public IDefinedValue<int> StatisticModuleVersion
    {
      get
      {
        Func<int> getter = () => this.StatisticsModuleVersion;
        Func<bool> hasValue = () => CalcUtil.IsBitSet(this.AppTMVersion.InitializedFields, 0);
        return new DefinedValueROProxy<int>(getter, hasValue);
      }
    }

    public IDefinedValue<bool> IsSMv2
    {
      get
      {
        Func<bool> getter = () => this.StatisticsModuleVersion >= this.SMVersion2StartVersion;
        Func<bool> hasValue = () => CalcUtil.IsBitSet(this.AppTMVersion.InitializedFields, 0);
        return new DefinedValueROProxy<bool>(getter, hasValue);
      }
    }

    public IDefinedValue<bool> IsSMv3
    {
      get
      {
        Func<bool> getter = () => this.StatisticsModuleVersion >= this.SMVersion3StartVersion;
        Func<bool> hasValue = () => CalcUtil.IsBitSet(this.AppTMVersion.InitializedFields, 0);
        return new DefinedValueROProxy<bool>(getter, hasValue);
      }
    }

    /// <summary>
    /// Answers ITMSensor requests with this object itself; every other interface type is resolved
    /// by the base class.
    /// </summary>
    public override bool GetInterface<T>(out T ifc)
    {
      if (typeof (ITMSensor).Equals(typeof (T)))
      {
        ifc = this as T;
        return true;
      }
      return base.GetInterface<T>(out ifc);
    }

    public override T Set<T>(T source, int ancestorDeep = 0)
    {
      // Only a source passed as ITMSensor is copied; anything else returns
      // this unchanged.
      return typeof (ITMSensor).Equals(typeof (T)) ? this.set(source as ITMSensor, ancestorDeep) as T : this as T;
    }

    /// <summary>
    /// A negative depth copies nothing, and a positive depth first copies the ITrackingDevice part
    /// with the depth reduced by one. The version is copied only when the source defines it, and
    /// bit 0 is then set so this object reports it as defined too.
    /// </summary>
    private ITMSensor set(ITMSensor source, int ancestorDeep)
    {
      if (0 > ancestorDeep)
        return this;
      if (0 < ancestorDeep)
        this.Set<ITrackingDevice>(source, ancestorDeep - 1);
      if (source.StatisticModuleVersion.IsDefined)
      {
        this.StatisticsModuleVersion = (int) source.StatisticModuleVersion;
        this.AppTMVersion.InitializedFields = CalcUtil.UpdateBit(this.AppTMVersion.InitializedFields, 0, true);
      }
      return this;
    }

    /// <summary>
    /// A null result yields a formatted error string instead of an exception. ApplicationVersion
    /// results update only the version fields not yet initialized, while TMInterfaceStatus results
    /// skip the initialized fields of the status record instead. The strings returned by both
    /// updates are concatenated.
    /// </summary>
    public override string Update(IStatusResult result, ulong mask)
    {
      if (result == null)
        return string.Format(SmartFrame.Modules.DataPro.Commander.Properties.Resources.err_InvalidArgument, this.GetType().Name + ".Update()");
      switch (InterpretationTypeUtil.refInterpretationType(result.InterpretationType))
      {
        case InterpretationTypes.ApplicationVersion:
          return this.AppTMVersion.Update(result, mask & ~this.AppTMVersion.InitializedFields) + this.TMStatus.Update(result, mask);
        case InterpretationTypes.InstallationStatus:
          return this.TMStatus.Update(result, mask);
        case InterpretationTypes.TMInterfaceStatus:
          return this.AppTMVersion.Update(result, mask) + this.TMStatus.Update(result, mask & ~this.TMStatus.InitializedFields);
        default:
          return base.Update(result, mask);
      }
    }

    /// <summary>
    /// Miscellaneous and event messages from the sensor feed only the interface status record.
    /// </summary>
    protected override string Update(Sensor sensor, ulong mask)
    {
      if (sensor == null)
        return string.Format(SmartFrame.Modules.DataPro.Commander.Properties.Resources.err_InvalidArgument, this.GetType().Name + ".Update(Sensor)");
      switch ((InterpretationTypes) (short) sensor.InterpretationType)
      {
        case InterpretationTypes.Miscellaneous:
          return this.TMStatus.Update(sensor, mask);
        case InterpretationTypes.EventMsg:
          return this.TMStatus.Update(sensor, mask);
        default:
          return base.Update(sensor, mask);
      }
    }

    /// <summary>
    /// Reports the query mask of the record that owns the given type, and falls back to the base
    /// class for any other type.
    /// </summary>
    public override ulong GetMaskOfInitializedQueries(InterpretationTypes type)
    {
      if (type != InterpretationTypes.ApplicationVersion)
      {
        if (type == InterpretationTypes.TMInterfaceStatus)
          return this.TMStatus.GetMaskOfInitializedQueries();
      }
      else
        return this.AppTMVersion.GetMaskOfInitializedQueries();
      return base.GetMaskOfInitializedQueries(type);
    }

    public override ulong GetMaskOfInitializedFields(InterpretationTypes type)
    {
      if (type != InterpretationTypes.ApplicationVersion)
      {
        if (type == InterpretationTypes.TMInterfaceStatus)
          return this.TMStatus.InitializedFields;
      }
      else
        return this.AppTMVersion.InitializedFields;
      return base.GetMaskOfInitializedFields(type);
    }
  }
}
