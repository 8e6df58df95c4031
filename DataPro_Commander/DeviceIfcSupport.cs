using SmartFrame.Basic;
using System;
using System.Linq;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame.Basic.CANSpec;

namespace SmartFrame.Modules.DataPro.Commander
{
	/// <summary>
	/// Device interface.
	/// </summary>
	abstract public class DeviceIfcSupport : IfcDispatcher, IUpdateByStatusResult, IUpdateByIGetValue, IDevice
	{
        /// <summary>
		/// Providing the interface of an SmartFrame.Modules.DataPro.Commander.DeviceProxy.
        /// </summary>
        public DeviceProxy Device { get; private set; }

        /// <summary>
        /// Providing the interface of an SmartFrame.Modules.DataPro.Commander.DeviceProxy.
        /// </summary>
        /// Conversion from DeviceIfcSupport to DeviceProxy.
        /// <param name="ifcSupporter">Device interface to support.</param>
        /// <returns>DeviceProxy of the device interface.</returns>
        static public implicit operator DeviceProxy(DeviceIfcSupport ifcSupporter)
        {
            // A null ifcSupporter throws NullReferenceException here, so the conversion never
            // yields null for a null adapter.
            return ifcSupporter.Device;
        }

        /// <summary>
        /// Initializing an instance of Commander.DeviceIfcSupport
        /// </summary>
        /// <param name="device">DeviceProxy of an instance of the interface.</param>
        protected DeviceIfcSupport(DeviceProxy device)
        {
            this.Device = device;
        }

        #region interface IBusDevice
        ///<inheritdoc/>
        public int BusNr //As property of the instance interface IBusDevice
        {
            get { return this.Device.BusNr; }
        }

        ///<inheritdoc/>
        public CommunicationType CommunicationType
        {
            get { return this.Device.CommunicationType; }
        }

        ///<inheritdoc/>
        public int CoProcessorID
        {
            get { return this.Device.CoProcessorID; }
        }

        ///<inheritdoc/>
        public int DeviceID
        {
            get { return this.Device.DeviceID; }
        }

        ///<inheritdoc/>
        public bool IsCoProcessorPossible
        {
            get { return this.Device.IsCoProcessorPossible; }
        }

        ///<inheritdoc/>
        public bool isTMIBSensor
        {
            get { return this.Device.isTMIBSensor; }
        }

        ///<inheritdoc/>
        public int Key
        {
            get { return this.Device.Key; }
        }

        ///<inheritdoc/>
        public string Name
        {
            get { return this.Device.Name; }
        }

        ///<inheritdoc/>
        public UnitType UnitType
        {
            get { return this.Device.UnitType; }
        }

        /// <inheritdoc/>
        /// Supported interfaces of instance interface support:
        /// * IBusDevice
        /// * IDevice
        public virtual bool GetInterface<T>(out T ifc) where T : class, IBusDevice
        {
            // Matches only the exact requested type, so the adapter answers for IBusDevice and
            // IDevice itself and hands every other interface to the proxy.
            if (typeof(IBusDevice).Equals(typeof(T)) || typeof(IDevice).Equals(typeof(T)))
            {
                ifc = this as T;
                return true;
            }
            return Device.GetInterface<T>(out ifc);
        }

        /// <inheritdoc/>
        /// Ancestors are:
        /// * IBusDevice (for IDevice and IBusDevice)
        public virtual T Set<T>(T source, int ancestorDeep = 0) where T : class, IBusDevice
        {
            // Dispatch is on the type argument, so Set<IDevice> copies the IDevice fields and
            // Set<IBusDevice> the bus fields; any other type changes nothing.
            if (typeof(IDevice).Equals(typeof(T)))
            {
                return set(source as IDevice, ancestorDeep) as T;
            }
            if (typeof(IBusDevice).Equals(typeof(T)))
            {
                return set(source as IBusDevice, ancestorDeep) as T;
            }
            return this as T;
        }

        private IDevice set(IDevice source, int ancestorDeep)
        {
            // A negative depth copies nothing; a positive depth first copies one ancestor level
            // and then the own fields, so depth 1 copies IBusDevice and IDevice fields.
            if (0 > ancestorDeep)
            {
                return this;
            }
            else if (0 < ancestorDeep)
            {
                // This ancestor call copies the bus fields.
                set(source as IBusDevice, ancestorDeep - 1);
            }
            // Each setter writes through to the same Device, so the values are visible through
            // every adapter sharing that proxy.
            DeviceProxySetter deviceSetter = new DeviceProxySetter(Device);
            deviceSetter.UnitType = source.UnitType;
            deviceSetter.CommunicationType = source.CommunicationType;
            deviceSetter.IsCoProcessorPossible = source.IsCoProcessorPossible;
            deviceSetter.isTMIBSensor = source.isTMIBSensor;
            return this;
        }

        /// <summary>
        /// IBusDevice is the root, so ancestorDeep is not used here beyond the negative check.
        /// </summary>
        private IBusDevice set(IBusDevice source, int ancestorDeep)
        {
            if (0 > ancestorDeep)
            {
                return this;
            }
            DeviceProxySetter deviceSetter = new DeviceProxySetter(Device);

            deviceSetter.BusNr = source.BusNr;
            deviceSetter.Name = source.Name;
            deviceSetter.DeviceID = source.DeviceID;

            // BusNr is written a second time with the same value; the result equals a single
            // write.
            deviceSetter.BusNr = source.BusNr;
            deviceSetter.CoProcessorID = source.CoProcessorID;
            return this;
        }
        #endregion IBusDevice

        #region interface IUpdateByStatusResult

        /// <inheritdoc/>
        /// In base interface nothing is defined. Therefor nothing is updated.
        /// Derived interfaces will overwrite this routine with useful content.
        public virtual string Update( IStatusResult result, ulong mask)
        {
            // Returns an empty string, meaning no error, so derived classes can fall back here for
            // types they do not handle.
            return string.Empty;
        }
        #endregion IUpdateByStatusResult

        #region interface IUpdateByIGetValue

        /// <inheritdoc/>
        /// Calling the derived routine <see cref="Update(IStatusResult, ulong)"/> or
        /// <see cref="Update(Sensor, ulong)"/> depending on the type of the paramater source.
        /// If source is neither of correct interface IStatusResult nor of correct class Sensor an
        /// error message is created.
        public string Update(IGetValue source, ulong mask)
        {
            // IStatusResult is tested first, so a source that is both an IStatusResult and a
            // Sensor goes to the status path.
            if (source is IStatusResult)
            {
                return this.Update(source as IStatusResult, mask);
            }
            if (source is Sensor)
            {
                return this.Update(source as Sensor, mask);
            }
            else
            {
                // A null source fails both tests and throws NullReferenceException at GetType
                // rather than returning a message.
                return String.Format("{0}: Not supported argument type {1}", "SensorHWParameter.Update(IGetValue)", source.GetType().ToString());
            }
        }

        /// <summary>
        /// Update values by information stored in parameter sensor.
        /// 
        /// The routine is called by the routines on interface IUpdateByIGetValue.
        /// The purpose of this routine is to store the information of sensor into the
        /// member variables of this. The base interface implementation does nothing
        /// so that calls to derived implementations be NOPs. The hiding semantic of the implementation
        /// of the interface guaranties that the result of a call to a routine of the
        /// interface is. But a subtile bug stays. If the routine calls a base routine
        /// the call are doubled.
        /// </summary>
        /// <param name="sensor">Sensor containing data of message.</param>
        /// <param name="mask">Mask sensor data to be used to update internal states.</param>
        /// <returns>String with error messages.</returns>
        virtual protected string Update(Sensor sensor, ulong mask)
        {
            return string.Empty;
        }
        #endregion
        /// <summary>
        /// Both masks are bit sets per interpretation type, one bit per query or field; a set bit
        /// means that part is already known.
        /// </summary>
        public abstract ulong GetMaskOfInitializedQueries(InterpretationTypes type);

        public abstract ulong GetMaskOfInitializedFields(InterpretationTypes type);
    }
}
