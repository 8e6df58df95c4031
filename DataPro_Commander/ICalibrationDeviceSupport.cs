/*
 * Keeps a calibration type for a device alongside the bus data held by DeviceIfcSupport. The value
 * changes only when set copies a defined CalType from another ICalibrationDevice. Until then, the
 * mask methods report a KURVLESEN mask with bit 0 clear.
 */
using System;
using System.Reflection;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Modules.DataPro.Interpretation;

namespace SmartFrame.Modules.DataPro.Commander
{
    /// <summary>
	/// Monitoring support of calibration data.
    /// </summary>
    public class ICalibrationDeviceSupport : DeviceIfcSupport, ICalibrationDevice
    {
        #region Member variables

        /// <summary>
        /// CalType hands this field out as IDefinedValue&lt;int&gt;. Inside this class it is
        /// changed only by set, and only when the source value is defined.
        /// </summary>
        private DefinedValue<int> calType = new DefinedValue<int>(0, true);
        #endregion

        /// <summary>
		/// Initializing an instance of Commander.ICalibrationDeviceSupport.
        /// </summary>
        /// <param name="device">DeviceProxy of an instance of the interface.</param>
        public ICalibrationDeviceSupport(DeviceProxy device) : base(device)
        {
        }

        #region interface ICalibrationDevice

        /// <inheritdoc/>
        /// <value>
        /// Explanations see <see cref="Interpretation.CALTYPE_KURVE_STATUS_TAG.CalType"/>.
        /// </value>
        public IDefinedValue<int> CalType
        {
            get {
                return calType;
            }
        }

        /// <inheritdoc/>
        /// Supported interfaces of instance interface support:
        /// * ICalibrationDevice
        /// * IBusDevice
        public override bool GetInterface<T>(out T ifc)
        {
            if (typeof(ICalibrationDevice).Equals(typeof(T)))
            {
                ifc = this as T;
                return true;
            }
            return base.GetInterface<T>(out ifc);
        }

        /// <inheritdoc/>
        /// Ancestors are:
        /// * IBusDevice (for ICalibrationDevice and IBusDevice)
        public override T Set<T>(T source, int ancestorDeep = 0)
        {
            // Only ICalibrationDevice is dispatched here; any other type argument returns this
            // without copying anything.
            if (typeof(ICalibrationDevice).Equals(typeof(T)))
            {
                return set(source as ICalibrationDevice, ancestorDeep) as T;
            }
            return this as T;
        }
        private ICalibrationDevice set(ICalibrationDevice source , int ancestorDeep)
        {
            // An ancestorDeep below zero changes nothing. Above zero, the bus fields are copied
            // first at one level shallower, so 1 copies the bus fields and then CalType, while 0
            // copies CalType alone.
            if (0 > ancestorDeep)
            {
                return this;
            }
            else if (0 < ancestorDeep)
            {
                base.Set<IBusDevice>((IBusDevice)source, ancestorDeep - 1);
            }
            if (source.CalType.IsDefined)
            {
                calType.Set(source.CalType);
            }
            return this;
        }

        override public ulong GetMaskOfInitializedQueries(InterpretationTypes type)
        {
            // Every interpretation type other than KURVLESEN reports 0.
            if (type != InterpretationTypes.KURVLESEN)
            {
                return 0;
            }
            // An undefined CalType gives a mask with bit 0 clear; once CalType is defined, every
            // bit is set.
            if (!this.CalType.IsDefined)
            {
                return 0xFFFFFFFFFFFFFFE;
            }
            return 0xFFFFFFFFFFFFFFFF;
        }

        public override ulong GetMaskOfInitializedFields(InterpretationTypes type)
        {
            {
                // Fields and queries share one mask here, so both methods always agree.
                return GetMaskOfInitializedQueries(type);
            }
        }
        #endregion Interface ICalibrationDevice
    }
}
