/*
 * DeviceProxy stands for one bus device: it holds the device's identity fields, a separate Status
 * for each foster, and a table of extra interface objects keyed by type. Callers reach those
 * objects through GetInterface. They push status results or values into every object through the
 * two Update methods, and they copy fields in through Set, which either copies the proxy's own
 * fields or hands the copy to a registered object. SetUserIfcStatus moves a proxy from Defined to
 * UserIfcSet for one foster, first registering a version-query object when the unit type allows
 * it. DeviceProxySetter exposes the proxy's internal setters as an IDevice, and DeviceProxyUtil
 * looks up registered interfaces while tolerating null.
 */
using System;
using System.Collections.Generic;

using SmartFrame;
using SmartFrame.Basic.CANSpec;
using SmartFrame.App.Module.IO;
using SmartFrame.Modules.DataPro.Interpretation;


namespace SmartFrame.Modules.DataPro.Commander
{
    public class DeviceProxy : IfcDispatcher, IUpdateByStatusResult, IUpdateByIGetValue, IDevice {
        /// <summary>
        /// Each foster keeps its own value from this enum in the fosters table, and a foster with
        /// no entry reads as Undefined.
        /// </summary>
        public enum Status : int { Undefined = 0, Defined = 10, UserIfcSet=20, Prepared = 30, Initialized = 50, Alive = 40,
            // Levels the target view steps its proxies through; READY stops replenishing.
 LIMITED = 15,
            // The download view: a proxy it created and has still to define, and one
            // it replenished.
            Created = 5};

        /// <summary>
        /// Entries are keyed by the type argument given to AddIfc, not by the object's runtime
        /// type. One object can sit under several keys, and Values then yields it once per key.
        /// </summary>
        private Dictionary<Type, object> supportedIfc = new Dictionary<Type,object>();
        public UnitType UnitType { get; internal set; } = UnitType.Unknown;
        internal DeviceProxy(int key) {
            this.Key = key;
        }
        /// <summary>
        /// Triggers setting interface IVersionDevice
        /// </summary>
        /// <param name="This"></param>
        /// <param name="foster"></param>
        /// <returns></returns>
        public static DeviceProxy SetUserIfcStatus(DeviceProxy This, IDeviceFoster foster) {
            // A null proxy reads as Undefined and returns null before anything is dereferenced.
            // Created, LIMITED and Alive match no case, so they fall through and are handled like
            // Defined.
            var status = This?.State(foster) ?? Status.Undefined;
            switch (status) {
                case Status.UserIfcSet:
                case Status.Prepared:
                case Status.Initialized: // Handshake has been performed => It is too late to add newly supported interfaces ....
                    return This;
                case Status.Defined:
                    break;
                case Status.Undefined: // Don' know nature of sensor e.g. Ultra.LDM or aero ultra
                    return null; 
            }
            // When the unit type does not support user interfaces, nothing is registered, but the
            // foster's status still advances to UserIfcSet.
            if (Unit.SupportsUserIfc(This.UnitType)) { 
                // A new query object is built if either key is missing. AddIfc keeps any existing
                // entry, so if IDeviceSWInfo is already present, only IVersionDevice gets the new
                // object.
                if (!This.supportedIfc.ContainsKey(typeof(IDeviceSWInfo)) || !This.supportedIfc.ContainsKey(typeof(IVersionDevice))) {
                    var deviceQuery = new IVersionDeviceSupport(This);  
                    This.AddIfc<IDeviceSWInfo>(deviceQuery);
                    This.AddIfc<IVersionDevice>(deviceQuery);
                }
            } 
            This.Set(foster, Status.UserIfcSet);
            return This;
        }
        /// <summary>
        /// The first registration for a type wins. A second AddIfc with the same T leaves the table
        /// unchanged and returns false.
        /// </summary>
        public bool AddIfc<T>(T ifc) where T : class, IBusDevice{ 
            Type key = typeof(T); 
            if (supportedIfc.ContainsKey(key))
                return false;
            supportedIfc[key] = ifc; 
            return true;
        }
        public int    Key { get; private set; }
        public int    BusNr { get; internal set; }
        public string Name { get; internal set; }
        public CommunicationType CommunicationType { get; internal set; }
        public int    CoProcessorID { get; internal set; }
        public int DeviceID { get; internal set; }
        public bool   IsCoProcessorPossible { get; internal set; }
        public bool   isTMIBSensor { get; internal set; }
        // IUpdateByIGetValue, IUpdateByStatusResult
        public string Update(IStatusResult statusResult, ulong mask) {
            string result = string.Empty;
            foreach(var obj in this.supportedIfc.Values) {
                var query = obj as IUpdateByStatusResult;
                if (query != null)
                    result += query.Update(statusResult, mask);
            }
            return result;
        }
        // IUpdateByIGetValue, IUpdateByStatusResult
        public string Update(IGetValue source, ulong mask = ulong.MaxValue) {
            string result = string.Empty; 
            foreach(var obj in this.supportedIfc.Values) {
                var query = obj as IUpdateByIGetValue;
                if (query != null)
                    result += query.Update(source, mask);
            } 
            return result;
        }
        public DeviceProxy Device { get => this; }
        /// <summary>
        /// Asking for IBusDevice or IDevice returns the proxy itself. Any other T needs an exact
        /// key match, so a base or derived interface of a registered type is not found.
        /// </summary>
        public bool GetInterface<T>(out T ifc) where T : class, IBusDevice {
            if (typeof(IBusDevice).Equals(typeof(T)) || typeof(IDevice).Equals(typeof(T))) {
                ifc = this as T;
                return true;
            }
            foreach (var item in this.supportedIfc.Keys) {
                if(item != null && item.Equals(typeof(T))) {
                    ifc = this.supportedIfc[item] as T;
                    return true;
                }
            } 
            ifc = default(T);
            return false;
        }
        public T Set<T>(T source, int ancestorDeep = 0) where T:class,IBusDevice {
            // The type argument selects the copy: IDevice and IBusDevice copy the proxy's own
            // fields; any other type is handed to the
            // registered interface.
            if (typeof(IDevice).Equals(typeof(T))) {
                return set(source as IDevice, ancestorDeep) as T;
            }
            if (typeof(IBusDevice).Equals(typeof(T))) {
               return set(source as IBusDevice, ancestorDeep) as T;
            }
            T ifc;
            if (!this.GetInterface<T>(out ifc))
                return default(T);
            // For any other T, the registered object does the copy through its IDeviceProxy.Set,
            // and an unregistered T returns null.
            IDeviceProxy deviceProxy = ifc as IDeviceProxy;
            return deviceProxy.Set<T>(source, ancestorDeep);
        }
        /// <summary>
        /// A negative ancestorDeep copies nothing, and zero copies only these four fields. With
        /// ancestorDeep 1, the bus path runs first with 0, because only a negative depth stops it,
        /// so Name, BusNr, DeviceID and CoProcessorID are copied too.
        /// </summary>
        IDevice set(IDevice source, int ancestorDeep) {
            if (0 > ancestorDeep)
                return this;
            if (0 < ancestorDeep)
                this.Set<IBusDevice>(source as IBusDevice, ancestorDeep - 1);
            
            this.UnitType = source.UnitType;
            this.CommunicationType = source.CommunicationType;
            this.IsCoProcessorPossible = source.IsCoProcessorPossible;
            this.isTMIBSensor = source.isTMIBSensor; 
            return this;
        }
        /// <summary>
        /// Key is never copied; it stays the value given to the constructor.
        /// </summary>
        IBusDevice set(IBusDevice source, int ancestorDeep) {
            if (0 > ancestorDeep)
                return this;
            this.BusNr  = source.BusNr;
            this.Name = source.Name;
            this.DeviceID = source.DeviceID;
            BusNr = source.BusNr;
            this.CoProcessorID = source.CoProcessorID;
            return this;
        }
        /// <summary>
        /// The protocol is looked up again on every read from the current BusNr, so it follows any
        /// later change to BusNr.
        /// </summary>
        public ApplicationProtocolType DataProtocol { get => InterfaceCommander.Instance.GetProtocol(this.BusNr); } 
        System.Collections.Generic.Dictionary<IDeviceFoster, Status> fosters = new System.Collections.Generic.Dictionary<IDeviceFoster,Status>(); 
        /// <summary>
        /// Overwrites any earlier status for this foster without checking which transition is being
        /// made.
        /// </summary>
        public void   Set(IDeviceFoster foster, Status status) { 
            fosters[foster] = status;
        }
        public Status State(IDeviceFoster foster) { 
            if (!this.fosters.ContainsKey(foster))
                return Status.Undefined;
            return this.fosters[foster];
        }
        /// <summary>
        /// ORs together the masks of every registered DeviceIfcSupport. For example, 0x3 from one
        /// object and 0x4 from another give 0x7. Once every bit is set, no further OR can change
        /// the result, so the loop returns early.
        /// </summary>
        public ulong GetMaskOfInitializedQueries(InterpretationTypes type) {
            ulong result = 0UL;
            foreach (var item in this.supportedIfc.Values) { 
                if (item is DeviceIfcSupport deviceIfcSupport) {
                    result |= deviceIfcSupport.GetMaskOfInitializedQueries(type);
                    if (result == ulong.MaxValue)
                        return result;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Holds a reference to the proxy, so each write through this setter lands on the proxy itself.
    /// Key stays read-only.
    /// </summary>
    public class DeviceProxySetter : IDevice {
        private readonly DeviceProxy proxy;
        public DeviceProxySetter(DeviceProxy device) {
            proxy = device;
        }
        public DeviceProxy Proxy { get => proxy; }
        // IBusDevice
        public int Key { get => proxy.Key; }
        public int BusNr { get => proxy.BusNr; set => proxy.BusNr = value; }
        /// <summary> Implements IDevice </summary>
        public UnitType UnitType { get => proxy.UnitType; set => proxy.UnitType = value; }
        public string Name { get => proxy.Name; set => proxy.Name = value; }
        public int CoProcessorID { get => proxy.CoProcessorID; set => proxy.CoProcessorID = value; }
        public int DeviceID { get => proxy.DeviceID; set => proxy.DeviceID = value; }
        public bool isTMIBSensor { get => proxy.isTMIBSensor; set => proxy.isTMIBSensor = value; }
        public bool IsCoProcessorPossible { get => proxy.IsCoProcessorPossible; set => proxy.IsCoProcessorPossible = value; }
        public CommunicationType CommunicationType { get => proxy.CommunicationType; set => proxy.CommunicationType = value; }
        public void Set(IDeviceFoster foster, DeviceProxy.Status status) {
            proxy.Set(foster, status);
        }
        public DeviceProxy.Status State(IDeviceFoster foster) {
            return proxy.State(foster);
        }
    }


    public static class DeviceProxyUtil {
        public static IDeviceSWInfo SWInfo(this DeviceProxy sensor) {
            IDeviceSWInfo ifc = null;
            // A null sensor makes the conditional call yield null, and comparing with true turns
            // that into false, so the method returns null.
            return
                sensor?.GetInterface<IDeviceSWInfo>(out ifc) == true
                ? ifc: null;
        }

        public static ITrackingDevice TrackingDevice(this DeviceProxy sensor) {
            ITrackingDevice ifc = null;
            return
                sensor?.GetInterface<ITrackingDevice>(out ifc) == true
                ? ifc : null;
        }

        public static SPLINE_STATUS_TAG SplineStatus(this DeviceProxy sensor) {
            // Yields null when the sensor is null, has no ITrackingDevice registered, or that
            // object is not an ITrackingDeviceSupport. PolygonStatus and TRKVersion below follow
            // the same chain.
            return (sensor?.TrackingDevice() as ITrackingDeviceSupport)?.SplineStatus;
        }
        public static POLYGON_STATUS_TAG PolygonStatus(this DeviceProxy sensor) {
            return (sensor?.TrackingDevice() as ITrackingDeviceSupport)?.PolygonStatus;
        }
        public static TRK_VERSION_STATUS_TAG TRKVersion(this DeviceProxy sensor) {
            return (sensor?.TrackingDevice() as ITrackingDeviceSupport)?.TRKVersion;
        }
        public static SWINFO_STATUS_TAG SWInfoStatus(this DeviceProxy sensor) {
            // Yields null unless the registered IDeviceSWInfo object is an IVersionDeviceSupport,
            // the type that SetUserIfcStatus registers.
            return (sensor?.SWInfo() as IVersionDeviceSupport)?.SWInfoStatus;
        }
    }

}
