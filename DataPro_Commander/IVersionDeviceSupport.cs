using System;
using System.Reflection;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Modules.DataPro.Interpretation;
using SmartFrame;

namespace SmartFrame.Modules.DataPro.Commander
{
	/// <summary>
	/// Devices ID and revision of linked SW modules order by device IDs.
	/// </summary>
	public class IVersionDeviceSupport : DeviceIfcSupport, IVersionDevice, IDeviceSWInfo
	{
        /// <summary>
        /// Providing the interface BASEIFC_STATUS_TAG for internal member BaseIfcStatus.
        /// </summary>
        /// Conversion from IVersionDeviceSupport to BASEIFC_STATUS_TAG.
        /// <param name="ifcSupporter">Device interface to support.</param>
        /// <returns>Base interface status of the device interface.</returns>
        static public implicit operator BASEIFC_STATUS_TAG(IVersionDeviceSupport ifcSupporter)
        {
            // These conversions hand out the stored status object, so changes made through the
            // converted value show up in this adapter.
            return ifcSupporter.BaseIfcStatus;
        }

        /// <summary>
        /// Providing the interface USERIFC_STATUS_TAG for internal member UserIfcStatus.
        /// </summary>
        /// Conversion from IVersionDeviceSupport to USERIFC_STATUS_TAG.
        /// <param name="ifcSupporter">Device interface to support.</param>
        /// <returns>User interface status of the device interface.</returns>
        static public implicit operator USERIFC_STATUS_TAG(IVersionDeviceSupport ifcSupporter)
        {
            return ifcSupporter.UserIfcStatus;
        }

        /// <summary>
        /// Providing the interface SWINFO_STATUS_TAG for internal member SWInfoStatus.
        /// </summary>
        /// Conversion from IVersionDeviceSupport to SWINFO_STATUS_TAG.
        /// <param name="ifcSupporter">Device interface to support.</param>
        /// <returns>SW information status of the device interface.</returns>
        static public implicit operator SWINFO_STATUS_TAG(IVersionDeviceSupport ifcSupporter)
        {
            return ifcSupporter.SWInfoStatus;
        }

        /// <summary>
        /// Base interface status.
        /// </summary>
        /// <remarks>
        /// The base interface version denotes, which values and sensors can be interpreted and handled. Does the
        /// base interface version denote a version having more sensors/enumeration values than the sensors/enumeration
        /// values in a sensor description, then the sensors are automatically smuggled in the description.
        /// </remarks>
        public BASEIFC_STATUS_TAG BaseIfcStatus { get; set; } = new BASEIFC_STATUS_TAG();

        /// <summary>
        /// User interface status.
        /// </summary>
        /// <remarks>
        /// The user interface version denotes following the supported user/vehicle project sensors/enumeration
        /// values, which can be interpreted and handled. Does the
        /// user interface version denote a version having more sensors/enumeration values than the sensors/enumeration
        /// values in a sensor description, then the sensors are automatically smuggled in the description.
        /// </remarks>
        public USERIFC_STATUS_TAG UserIfcStatus { get; set; } = new USERIFC_STATUS_TAG();

        /// <summary>
        /// SW information status.
        /// </summary>
        /// <remarks>
        /// The interface definition of the SW information and the calibration parameters are equal.
        /// </remarks>
        public SWINFO_STATUS_TAG SWInfoStatus { get; set; } = new SWINFO_STATUS_TAG();

        /// <summary>
		/// Initializing an instance of Commander.IVersionDeviceSupport.
        /// </summary>
        /// <param name="device">DeviceProxy of an instance of the interface.</param>
        public IVersionDeviceSupport(DeviceProxy device)
            : base(device)
        {
        }

        /// <inheritdoc/>
        /// <value>
        /// True, if UserIfcMajorVersion and UserIfcMinorVersion is defined and
        /// at least one of the version numbers is greater than zero.
        /// </value>
        public bool ValidUserDevice
        {
            // Both versions must be defined, and 0.0 counts as invalid; for example 0.1 is valid,
            // 0.0 is not.
            get { return UserIfcMajorVersion.IsDefined && UserIfcMinorVersion.IsDefined &&
                    ((0 < UserIfcMajorVersion) || (0 < UserIfcMinorVersion)); }

        }

        /// <inheritdoc/>
        /// <value>
        /// True, if BaseIfcMajorVersion and BaseIfcMinorVersion is defined and
        /// at least one of the version numbers is greater than zero.
        /// </value>
        public bool ValidBaseDevice
        {
            get { return BaseIfcMajorVersion.IsDefined && BaseIfcMinorVersion.IsDefined &&
                    ((0 < BaseIfcMajorVersion) || (0 < BaseIfcMinorVersion)); }
        }

        /// <inheritdoc/>
        /// <value>
        /// Major version number, i.e. high nibble of byte BaseVersion.
        /// </value>
        public IDefinedValue<int> BaseIfcMajorVersion
        {
            get
            {
                // Bit 1 of InitializedFields marks the major version and bit 2 the minor version
                // as received; Set uses the same bit numbers.
                return new DefinedValueROProxy<int>(() => { return (int)BaseIfcStatus.IfcMajorVersion; },
                                        () => { return BaseIfcStatus.InitializedFields.IsBitSet(1); });
            }
        }
        /// <inheritdoc/>
        /// <value>
        /// Minor version number, i.e. low nibble of byte BaseVersion.
        /// </value>
        public IDefinedValue<int> BaseIfcMinorVersion
        {
            get
            {
                return new DefinedValueROProxy<int>(() => { return (int)BaseIfcStatus.IfcMinorVersion; },
                                        () => { return BaseIfcStatus.InitializedFields.IsBitSet(2); });
            }
        }
        /// <inheritdoc/>
        /// <value>
        /// Identification number.
        /// </value>
        public IDefinedValue<int> UserIfcID
        {
            get {
                // Bit 0 of the user status marks IfcID as received.
                return new DefinedValueROProxy<int>(() => { return (int)UserIfcStatus.IfcID; },
                                        () => { return UserIfcStatus.InitializedFields.IsBitSet(0); });
            }
        }
        /// <inheritdoc/>
        /// <value>
        /// Major version number, i.e. high nibble of byte ProductVersion.
        /// </value>
        public IDefinedValue<int> UserIfcMajorVersion
        {
            get
            {
                return new DefinedValueROProxy<int>(() => { return (int)UserIfcStatus.IfcMajorVersion; },
                                        () => { return UserIfcStatus.InitializedFields.IsBitSet(1); });
            }
        }
        /// <inheritdoc/>
        /// <value>
        /// Minor version number, i.e. low nibble of byte ProductVersion.
        /// </value>
        public IDefinedValue<int> UserIfcMinorVersion
        {
            get
            {
                return new DefinedValueROProxy<int>(() => { return (int)UserIfcStatus.IfcMinorVersion; },
                                        () => { return UserIfcStatus.InitializedFields.IsBitSet(2); });
            }
        }

        /// <inheritdoc/>
        /// Supported interfaces of instance interface support:
        /// * IVersionDevice
        /// * IBusDevice
        public override bool GetInterface<T>(out T ifc)
        {
            // Only IVersionDevice is answered here; everything else falls back to the base, which
            // then tries IBusDevice, IDevice and the proxy.
            if (typeof(IVersionDevice).Equals(typeof(T)))
            {
                ifc = this as T;
                return true;
            }
            return base.GetInterface<T>(out ifc);
        }

        /// <inheritdoc/>
        /// Ancestors are:
        /// * IDevice (for IDeviceSWInfo)
        /// * IBusDevice (for IVersionDevice and for IDevice)
        public override T Set<T>(T source, int ancestorDeep = 0)
        {
            // Dispatch is on the type argument; IDeviceSWInfo copies one level more than
            // IVersionDevice.
            if (typeof(IDeviceSWInfo).Equals(typeof(T)))
            {
                return set(source as IDeviceSWInfo, ancestorDeep) as T;
            }
            if (typeof(IVersionDevice).Equals(typeof(T)))
            {
                return set(source as IVersionDevice, ancestorDeep) as T;
            }
            return this as T;
        }

        private IDeviceSWInfo set(IDeviceSWInfo source, int ancestorDeep)
        {
            // IDeviceSWInfo is treated as one level above IVersionDevice, so the depth is reduced
            // by one before copying; a depth of 0 therefore copies nothing.
            return Set<IVersionDevice>((IVersionDevice)source, ancestorDeep - 1) as IDeviceSWInfo;
        }

        private IVersionDevice set(IVersionDevice source, int ancestorDeep)
        {
            if (0 > ancestorDeep)
            {
                return this;
            }
            else if (0 < ancestorDeep)
            {
                // The ancestor level reaches IDevice, which with a further level reaches
                // IBusDevice.
                base.Set<IDevice>(source as IDevice, ancestorDeep - 1);
            }

            // Only defined values are copied, and each copy sets the matching bit so the field
            // reads as defined and later replies do not overwrite it.
            if (source.BaseIfcMajorVersion.IsDefined)
            {
                BaseIfcStatus.IfcMajorVersion = Convert.ToUInt32(source.BaseIfcMajorVersion);
                BaseIfcStatus.InitializedFields = BaseIfcStatus.InitializedFields.UpdateBit( 1 ,true);
            }
            if (source.BaseIfcMinorVersion.IsDefined)
            {
                BaseIfcStatus.IfcMinorVersion = Convert.ToUInt32(source.BaseIfcMinorVersion);
                BaseIfcStatus.InitializedFields = BaseIfcStatus.InitializedFields.UpdateBit( 2 ,true);
            }
            if (source.UserIfcID.IsDefined)
            {
                UserIfcStatus.IfcID = Convert.ToUInt32(source.UserIfcID);
                UserIfcStatus.InitializedFields = UserIfcStatus.InitializedFields.UpdateBit( 0 ,true);
            }
            if (source.UserIfcMajorVersion.IsDefined)
            {
                UserIfcStatus.IfcMajorVersion = Convert.ToUInt32(source.UserIfcMajorVersion);
                UserIfcStatus.InitializedFields = UserIfcStatus.InitializedFields.UpdateBit( 1 ,true);
            }
            if (source.UserIfcMinorVersion.IsDefined)
            {
                UserIfcStatus.IfcMinorVersion = Convert.ToUInt32(source.UserIfcMinorVersion);
                UserIfcStatus.InitializedFields = UserIfcStatus.InitializedFields.UpdateBit( 2 ,true);
            }
            return this;
        }

        /// <inheritdoc/>
        /// <remarks>
        /// Updating options are:
        /// * IFC_STATUS_TAG (base and user interface version),
        /// * SWINFO_STATUS_TAG
        /// </remarks>
        public override string Update(IStatusResult result, ulong mask)
        {
            if (result == null)
            {
                // A null result returns an error text instead of throwing.
                return String.Format(Properties.Resources.err_InvalidArgument, GetType().Name + ".Update()");
            }
            InterpretationTypes resultType = ((IStatus)result).InterpretationType.refInterpretationType();
            switch (resultType)
            {
                case InterpretationTypes.BASE_INTERFACE_INFO:
                    // Queries already answered are removed from the mask, so a repeated reply does
                    // not overwrite known values.
                    return BaseIfcStatus.Update(result, (mask & ~GetMaskOfInitializedQueries(resultType)));
                case InterpretationTypes.IFCVERS:
                    String res= UserIfcStatus.Update(result, (mask & ~GetMaskOfInitializedQueries(resultType)));
                    // The user interface ID selects the unit type: 1 DataPro, 99 UMRR_A1, 12
                    // UMRR_A4, 23 UMRR_A7; any other ID leaves the unit type unchanged.
                    if (UserIfcStatus.IfcID == 1 && Device.UnitType != UnitType.DataPro)
                    {
                        Device.UnitType = UnitType.DataPro;
                    }
                    if (UserIfcStatus.IfcID == 99 && Device.UnitType != UnitType.UMRR_A1)
                    {
                        Device.UnitType = UnitType.UMRR_A1;
                    }
                    if (UserIfcStatus.IfcID == 12 && Device.UnitType != UnitType.UMRR_A4)
                    {
                        Device.UnitType = UnitType.UMRR_A4;
                    }
                    if (UserIfcStatus.IfcID == 23 && Device.UnitType != UnitType.UMRR_A7)
                    {
                        Device.UnitType = UnitType.UMRR_A7;
                    }
                    return res;
                case InterpretationTypes.STRCALCUSERIFCVERS:
                    // This reply carries both user and base interface versions; the full mask is
                    // passed here, so already known fields may be overwritten, and error texts of
                    // both updates are concatenated.
                    String resIfcVers = UserIfcStatus.Update(result, mask) + BaseIfcStatus.Update(result, mask);
                    if (UserIfcStatus.IfcID == 1)
                    {
                        Device.UnitType = UnitType.DataPro;
                    }
                    if (UserIfcStatus.IfcID == 99)
                    {
                        Device.UnitType = UnitType.UMRR_A1;
                    }
                    if (UserIfcStatus.IfcID == 12)
                    {
                        Device.UnitType = UnitType.UMRR_A4;
                    }
                    if (UserIfcStatus.IfcID == 23)
                    {
                        Device.UnitType = UnitType.UMRR_A7;
                    }
                    return resIfcVers;
                case InterpretationTypes.CALVERS:
                    // The calibration version reply updates both status objects with the
                    // unfiltered mask and sets no unit type.
                    return UserIfcStatus.Update(result, mask) + BaseIfcStatus.Update(result, mask);
                case InterpretationTypes.SWINFO:
                    return SWInfoStatus.Update(result, mask);

                default:
                    return base.Update(result, mask);
            }
        }

        /// <inheritdoc/>
        /// <remarks>
        /// Updating using routines of used interfaces
        /// * IFC_STATUS_TAG (base and user interface version),
        /// </remarks>
        override protected string Update(Sensor sensor, ulong mask)
        {
            // The sensor interpretation type is cast through short, so only its low 16 bits select
            // the case.
            InterpretationTypes resultType = (InterpretationTypes)(short)sensor.InterpretationType;
            switch (resultType)
            {
                case InterpretationTypes.IFC_VERS:
                    return UserIfcStatus.Update(sensor, mask) + BaseIfcStatus.Update(sensor, mask);

                default:
                    // The default case sits before FXD_FMT_STR, but case order does not matter in
                    // a C# switch; FXD_FMT_STR still reaches the base, which returns no error.
                    return string.Format(Properties.Resources.err_ArgumentNotSupported, GetType().Name.ToString() + ".Update(Sensor)", resultType.ToString());
                case InterpretationTypes.FXD_FMT_STR:
                    return base.Update(sensor, mask);
            }
        }
        #region Implementation (Private Methods)

        /// <inheritdoc/>
        /// <remarks>
		/// * INTPRETATION_TYPE_BASISVERS: query BASIS_STATUS_TAG.BaseIfcStatus.
		/// * INTPRETATION_TYPE_IFCVERS: query BASIS_STATUS_TAG.UserIfcStatus.
		/// * InterpretationTypes.SWINFO: query SWInfoStatus.
		/// </remarks>
        public override ulong GetMaskOfInitializedQueries(InterpretationTypes type)
        {
            switch (type)
            {
                case InterpretationTypes.BASE_INTERFACE_INFO:
                    return BaseIfcStatus.GetMaskOfInitializedQueries();
                case InterpretationTypes.IFCVERS:
                    return UserIfcStatus.GetMaskOfInitializedQueries();
                case InterpretationTypes.SWINFO:
                    return SWInfoStatus.GetMaskOfInitializedQueries();
                default:
                    // Types not served by this adapter report no initialized queries or fields, so
                    // callers treat them as all open.
                    return 0;
            }
        }

        /// <inheritdoc/>
        /// <remarks>
        /// The used versions depend on the interpretation type.
		/// * INTPRETATION_TYPE_BASISVERS: BASIS_STATUS_TAG.BaseIfcStatus.
		/// * INTPRETATION_TYPE_IFCVERS: BASIS_STATUS_TAG.UserIfcStatus.
		/// * InterpretationTypes.SWINFO: SWInfoStatus.
		/// </remarks>
        public override ulong GetMaskOfInitializedFields(InterpretationTypes type)
        {
            switch (type)
            {
                case InterpretationTypes.BASE_INTERFACE_INFO:
                    return BaseIfcStatus.InitializedFields;
                case InterpretationTypes.IFCVERS:
                    return UserIfcStatus.InitializedFields;
                case InterpretationTypes.SWINFO:
                    return SWInfoStatus.InitializedFields;
                default:
                    return 0;
            }
        }
        #endregion
    }
}
