/*
 * Wraps a device's TMIB status record so other code can query it through ITMIBDevice, copy values
 * in from another ITMIBDevice, and learn which TMIB status queries are already satisfied. The
 * TMIBStatus object is the shared state: the value proxies read it on each access, set writes into
 * it, and the mask methods check its FWVersion.
 */
using SmartFrame.Basic.CANSpec;
using SmartFrame.Generics;
using SmartFrame.Modules.DataPro.Commander;
using SmartFrame.Modules.DataPro.Interpretation;

namespace SmartFrame.Modules.View.TMEMConfigurator
{
  public class ITMIBDeviceSupport : DeviceIfcSupport, ITMIBDevice, IBusDevice, IDeviceProxy
  {
    /// <summary>
    /// The proxies below read this.TMIBStatus at each access, so assigning a new status object
    /// changes what proxies already handed out return.
    /// </summary>
    public TMIB_STATUS_TAG TMIBStatus { get; set; } = new TMIB_STATUS_TAG();

    public ITMIBDeviceSupport(DeviceProxy device)
      : base(device)
    {
    }

    /// <summary>
    /// Converting a null supporter throws a NullReferenceException, since the property is read
    /// without a check.
    /// </summary>
    public static implicit operator TMIB_STATUS_TAG(ITMIBDeviceSupport ifcSupporter)
    {
      return ifcSupporter.TMIBStatus;
    }

    public IDefinedValue<float> FWVersion
    {
      get
      {
        // FWVersion is used as the definedness test here and in the properties below: while it is
        // 0, none of them is defined.
        return (IDefinedValue<float>) new DefinedValueROProxy<float>((System.Func<float>) (() => this.TMIBStatus.FWVersion), (System.Func<bool>) (() => (double) this.TMIBStatus.FWVersion != 0.0));
      }
    }

    public IDefinedValue<int> SerialNb
    {
      get
      {
        return (IDefinedValue<int>) new DefinedValueROProxy<int>((System.Func<int>) (() => this.TMIBStatus.SerialNb), (System.Func<bool>) (() => (double) this.TMIBStatus.FWVersion != 0.0));
      }
    }

    public IDefinedValue<int> ATXVer
    {
      get
      {
        return (IDefinedValue<int>) new DefinedValueROProxy<int>((System.Func<int>) (() => this.TMIBStatus.ATXVer), (System.Func<bool>) (() => (double) this.TMIBStatus.FWVersion != 0.0));
      }
    }

    public IDefinedValue<int> FirmwareVersion
    {
      get
      {
        return (IDefinedValue<int>) new DefinedValueROProxy<int>((System.Func<int>) (() => this.TMIBStatus.FirmwareVersion), (System.Func<bool>) (() => (double) this.TMIBStatus.FWVersion != 0.0));
      }
    }

    public override bool GetInterface<T>(out T ifc)
    {
      // Only a request for exactly ITMIBDevice is answered here; other interface types go to the
      // base class.
      if (typeof (ITMIBDevice).Equals(typeof (T)))
      {
        ifc = this as T;
        return true;
      }
      return base.GetInterface<T>(out ifc);
    }

    public override T Set<T>(T source, int ancestorDeep = 0)
    {
      // Copying happens only when T is exactly ITMIBDevice; any other T returns this unchanged.
      return typeof (ITMIBDevice).Equals(typeof (T)) ? this.set(source as ITMIBDevice, ancestorDeep) as T : this as T;
    }

    private ITMIBDevice set(ITMIBDevice source, int ancestorDeep)
    {
      if (0 > ancestorDeep)
        return (ITMIBDevice) this;
      // For example, ancestorDeep 1 first copies the IBusDevice level with depth 0, then the TMIB
      // fields below.
      if (0 < ancestorDeep)
        this.Set<IBusDevice>((IBusDevice) source, ancestorDeep - 1);
      // Only FWVersion and SerialNb are copied, and each one only when the source reports it
      // defined, so an undefined source value leaves the current field as it is.
      if (source.FWVersion.IsDefined)
        this.TMIBStatus.FWVersion = (float) source.FWVersion;
      if (source.SerialNb.IsDefined)
        this.TMIBStatus.SerialNb = (int) source.SerialNb;
      return (ITMIBDevice) this;
    }

    public override ulong GetMaskOfInitializedQueries(InterpretationTypes type)
    {
      // Only TMIBStatus queries are tracked; every other type reports nothing initialized.
      if (InterpretationTypes.TMIBStatus != type)
        return 0;
      // While FWVersion is still 0, a partial mask is reported, so the rest of the status is
      // requested again.
      return (double) this.TMIBStatus.FWVersion == 0.0 ? 1152921504606846960UL : ulong.MaxValue;
    }

    /// <summary>
    /// Fields and queries share one mask for this device.
    /// </summary>
    public override ulong GetMaskOfInitializedFields(InterpretationTypes type)
    {
      return this.GetMaskOfInitializedQueries(type);
    }
  }
}
