/*
 * Tracks a device's spline, polygon and tracking-module status in three status tags. The
 * constructor seeds these tags with defaults chosen by unit type. Update then fills them from
 * status results, passing on only the mask bits that a tag has not already marked in its
 * InitializedFields. The version properties are read-only proxies that read the tags each time
 * they are queried. Set copies versions from another ITrackingDevice and marks them initialized.
 * The mask methods route each interpretation type to its tag.
 */
using System;
using System.Reflection;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Modules.DataPro.Interpretation;

namespace SmartFrame.Modules.DataPro.Commander
{
    /// <summary>
	/// Device interface support of Split and Polygon tracking monitoring.
    /// </summary>
    public class ITrackingDeviceSupport : DeviceIfcSupport, ITrackingDevice
    {
        /// <inheritdoc/>
        /// <value>
        /// Major and minor version number combined to on number.
        /// 
        /// Examples:
        /// 
        /// * 1.0 is represented as 10
        /// * 2.1 is represented as 21
        /// </value>
        public int TrackingModuleVersion
        {
            // A negative major version reads as 0. Otherwise major and minor combine as
            // Major*10+Minor, for example Major 2 and Minor 1 give 21.
            get
            {
                if (0 > TRKVersion.Major) { return 0; };
                return TRKVersion.Major * 10 + TRKVersion.Minor;
            }
            // Values below 10, negatives included, become 0 and store Major 0 and Minor 0.
            // Otherwise the tens become Major and the remainder Minor, for example 37 gives Major
            // 3 and Minor 7. Values of 100 or more give a two-digit major, for example 123 gives
            // Major 12 and Minor 3.
            set
            {
                if (10 > value) { value = 0; };
                TRKVersion.Major = value / 10;
                TRKVersion.Minor = value - TRKVersion.Major * 10;
            }
        }
        #region Other properties
        /// <summary>
        /// Spline version tag.
        /// </summary>
        /// <remarks>
        /// Version number of Spline. In earlier versions of spline does the version number unofficially denote the
        /// activation of features.
        /// </remarks>
        public SPLINE_STATUS_TAG SplineStatus { get; set; } = new SPLINE_STATUS_TAG();

        /// <summary>
        /// Polygon version tag.
        /// </summary>
        /// <remarks>
        /// Version number of Polygon. In earlier versions of polygon does the version number unofficially denote the
        /// activation of features.
        /// </remarks>
        public POLYGON_STATUS_TAG PolygonStatus { get; set; } = new POLYGON_STATUS_TAG();

        /// <summary>
        /// TRK version tag.
        /// </summary>
        /// <remarks>
        /// Version number of tracking module.
        /// </remarks>
        public TRK_VERSION_STATUS_TAG TRKVersion { get; set; } = new TRK_VERSION_STATUS_TAG();
        #endregion Other properties

        /// <summary>
		/// Initializing an instance of Commander.ITrackingDeviceSupport.
        /// </summary>
        /// <param name="device">DeviceProxy of an instance of the interface.</param>
        public ITrackingDeviceSupport(DeviceProxy device) 
            : base(device)
        {
            // This runs after the base constructor has stored Device, which Init needs because it
            // reads Device.UnitType.
            this.Init();
        }

        private void Init()
        {
            switch (this.Device.UnitType)
            {
                // SAT1_A receives the same defaults as the default branch, except that
                // SplineStatus.Version is not assigned here.
                case UnitType.SAT1_A:
                    SplineStatus.ValidBitmask = 0xFFFFFFFFFFFFFFFF;
                    SplineStatus.MaxNumberOfNodes = 6;
                    SplineStatus.InitializedFields = SplineStatus.InitializedFields.SetMask(21);

                    PolygonStatus.Version = 0x000;
                    PolygonStatus.MaxNumber = 16;
                    PolygonStatus.MaxNumberOfNodes = 8;
                    PolygonStatus.InitializedFields = PolygonStatus.InitializedFields.SetMask(31);

                    TRKVersion.InitializedFields = TRKVersion.InitializedFields.SetMask(28);

                    break;
                // For these unit types only the version numbers are set. Unlike the other
                // branches, no InitializedFields bits are changed, so whether these values count
                // as defined depends on the tags' own initial state.
                case UnitType.UMRR_A4:
                case UnitType.SAT_A_IDC:
                case UnitType.UMRR_A7:
                case UnitType.UMRR_A1:
                case UnitType.DataPro:
                case UnitType.RadarIPS_Lite:
                    // Through the setter, 20 stores Major 2 and Minor 0.
                    TrackingModuleVersion = 20;
                    PolygonStatus.Version = 0x002;
                    SplineStatus.Version = 2;
                    break;
                default:
                    SplineStatus.Version = 0x000;
                    SplineStatus.ValidBitmask = 0xFFFFFFFFFFFFFFFF;
                    SplineStatus.MaxNumberOfNodes = 6;
                    SplineStatus.InitializedFields = SplineStatus.InitializedFields.SetMask(21);

                    PolygonStatus.Version = 0x000;
                    PolygonStatus.MaxNumber = 16;
                    PolygonStatus.MaxNumberOfNodes = 8;
                    PolygonStatus.InitializedFields = PolygonStatus.InitializedFields.SetMask(31);

                    TRKVersion.InitializedFields = TRKVersion.InitializedFields.SetMask(28);
                    break;
            }
        }
        #region Interface ITrackingDevice

        /// <inheritdoc/>
        /// <value>
        /// Major version number combined to an int value of <see cref="TrackingModuleVersion"/>.
        /// </value>
        public IDefinedValue<int> TrackingVersion { get {
                // A new proxy is built on each read. The value is computed when the proxy is read,
                // so later changes to TRKVersion show through. It is defined only when
                // IsMaskSet(3) holds on TRKVersion.InitializedFields.
                return new DefinedValueROProxy<int>(() => { return TrackingModuleVersion; },
                                        () => { return TRKVersion.InitializedFields.IsMaskSet(3); });
            }
        }

        /// <inheritdoc/>
        /// <value>
        /// Version number of spline module software.
        /// </value>
        public IDefinedValue<int> SplineVersion
        {
            get
            {
                // This is defined once bit 0 of SplineStatus.InitializedFields is set, which set
                // does after copying a spline version.
                return new DefinedValueROProxy<int>(() => { return Convert.ToInt32(SplineStatus.Version); },
                                        () => { return SplineStatus.InitializedFields.IsBitSet(0); });
            }
        }

        /// <inheritdoc/>
        /// <value>
        /// Version number of polygon module software.
        /// </value>
        public IDefinedValue<int> PolygonVersion
        {
            get
            {
                return new DefinedValueROProxy<int>(() => { return Convert.ToInt32(PolygonStatus.Version); },
                                        () => { return PolygonStatus.InitializedFields.IsBitSet(0); });
            }
        }
        
        /// <inheritdoc/>
        /// Supported interfaces of instance interface support:
        /// * ITrackingDevice
        /// * IBusDevice
        public override bool GetInterface<T>(out T ifc)
        {
            // ITrackingDevice returns this instance. Every other type falls through to the base
            // class, which answers IBusDevice and IDevice itself and asks Device for anything
            // else.
            if (typeof(ITrackingDevice).Equals(typeof(T)))
            {
                ifc = this as T;
                return true;
            }
            return base.GetInterface<T>(out ifc);
        }

        /// <inheritdoc/>
        /// Ancestors are:
        /// * IBusDevice (for ITrackingDevice and IBusDevice)
        public override T Set<T>(T source, int ancestorDeep = 0)
        {
            // Any type argument other than ITrackingDevice returns this without copying. Bus
            // fields are therefore copied only through a positive ancestorDeep.
            if (typeof(ITrackingDevice).Equals(typeof(T)))
            {
                return set(source as ITrackingDevice, ancestorDeep) as T;
            }
            return this as T;
        }
        private ITrackingDevice set(ITrackingDevice source, int ancestorDeep)
        {
            // An ancestorDeep below zero changes nothing. Above zero, the bus fields are copied
            // first through the base class at one level shallower, so 1 copies the bus fields and
            // then the versions.
            if (0 > ancestorDeep)
            {
                return this;
            }
            else if (0 < ancestorDeep)
            {
                base.Set<IBusDevice>((IBusDevice)source, ancestorDeep - 1);
            }
            // Each of the three values is copied only when the source defines it, and bit 0 of the
            // matching tag's InitializedFields is then set. A source version of 21 therefore
            // arrives here as Major 2 and Minor 1.
            if (source.TrackingVersion.IsDefined)
            {
                TrackingModuleVersion = source.TrackingVersion;
                TRKVersion.InitializedFields = TRKVersion.InitializedFields.UpdateBit( 0, true);
            }
            if (source.SplineVersion.IsDefined)
            {
                SplineStatus.Version = Convert.ToUInt32(source.SplineVersion);
                SplineStatus.InitializedFields = SplineStatus.InitializedFields.UpdateBit( 0 ,true);
            }
            if (source.PolygonVersion.IsDefined)
            {
                PolygonStatus.Version = Convert.ToUInt32(source.PolygonVersion);
                PolygonStatus.InitializedFields = PolygonStatus.InitializedFields.UpdateBit( 0 ,true);
            }
            return this;
        }

        /// <inheritdoc/>
        /// <param name="result"><inheritdoc/>
        /// Possible results are:
        /// * SPLINE_STATUS_TAG (ITrackingDevice.SplineVersion, ITrackingDevice.MaxSplineNodes, 
        /// ITrackingDevice.SplineMethod, ITrackingDevice.MinWeightPoints)
        /// * POLYGON_STATUS_TAG (ITrackingDevice.PolygonVersion, ITrackingDevice.PolygonNumber, ITrackingDevice.PolygonNodes)
        /// * TRK_VERSION_STATUS_TAG (ITrackingDevice.TrackingVersion)
        /// </param>
        public override string Update(IStatusResult result, ulong mask)
        {
            // A null result yields an error string instead of an exception.
            if (result == null)
            {
                return String.Format(Properties.Resources.err_InvalidArgument, GetType().Name + ".Update()");
            }
            // The result is also read as IStatus, and its interpretation type selects which tag
            // receives it.
            InterpretationTypes resultType = ((IStatus)result).InterpretationType.refInterpretationType();
            switch (resultType)
            {
                case InterpretationTypes.SPLINE:
                    // Bits already marked in InitializedFields are removed from the mask, so
                    // fields that are already known are not overwritten. For example, mask 0b111
                    // with InitializedFields 0b001 passes 0b110.
                    return SplineStatus.Update(result, (mask & ~SplineStatus.InitializedFields));

                case InterpretationTypes.POLYGONS:
                    return PolygonStatus.Update(result, (mask & ~PolygonStatus.InitializedFields));

                case InterpretationTypes.TRKVERS:
                    return TRKVersion.Update(result, (mask & ~TRKVersion.InitializedFields));

                // Results of other types are ignored and report no error.
                default:
                    return string.Empty; ;
            }
        }
        override public ulong GetMaskOfInitializedQueries(InterpretationTypes type)
        {
            // Each supported type is delegated to its tag's own query mask; any other type reports
            // 0.
            switch (type)
            {
                case InterpretationTypes.SPLINE:
                    return SplineStatus.GetMaskOfInitializedQueries();
                case InterpretationTypes.POLYGONS:
                    return PolygonStatus.GetMaskOfInitializedQueries();
                case InterpretationTypes.TRKVERS:
                    return TRKVersion.GetMaskOfInitializedQueries();
                default:
                    return 0;
            }
        }

        public override ulong GetMaskOfInitializedFields(InterpretationTypes type)
        {
            // This returns the tag's InitializedFields itself, the same value Update subtracts
            // from the incoming mask.
            switch (type)
            {
                case InterpretationTypes.SPLINE:
                    return SplineStatus.InitializedFields;
                case InterpretationTypes.POLYGONS:
                    return PolygonStatus.InitializedFields;
                case InterpretationTypes.TRKVERS:
                    return TRKVersion.InitializedFields;
                default:
                    return 0;
            }
        }
        #endregion Interface ITrackingDevice


    }
}
