/*
 * Adapts parameter values and call arguments between the interface version this side uses and the
 * version a connected device reports. The DataTypes predicates sort types into floating point,
 * signed and unsigned groups. AdjustParameterType uses those groups to pick a conversion, with
 * half-up rounding for integral targets. The remaining methods are dispatchers: they route on
 * interface ID, or on unit type for the feature level, to a per-interface helper class, and fall
 * back to the untouched input, true or 0 when no helper applies. Sending passes the local version
 * as source and the device version as target; receiving swaps them.
 */
using SmartFrame.Basic;
using SmartFrame.Modules.View.SMSCommand;
using System;

namespace SmartFrame.Modules.DataPro.Commander
{
    /// <summary>
    /// Static and without fields, so calls share no state and may come in any order; every result
    /// depends only on the arguments.
    /// </summary>
    public static class CommandVersionUtils
    {
        #region DataType Inspections

        /**
         * Tells if argument is an single or extended floating point representation
         */
        public static bool IsSingle(DataTypes type)
        {
            // VirtualFloat and f64 are the targets that AdjustParameterType converts with
            // Convert.ToSingle; any other value returns false.
            switch (type)
            {
                case DataTypes.VirtualFloat:
                case DataTypes.f64:
                    return true;
            }
            // A type outside the switch, such as any integral one, falls through to false.
            return false;
        }

        /**
         * Tells if argument is an double floating point representation
         */
        public static bool IsDouble(DataTypes type)
        {
            switch (type)
            {
                case DataTypes.IEEE754Float:
                    return true;
            }
            return false;
        }

        /**
         * Tells if argument is signed.
         */
        public static bool IsSigned(DataTypes type)
        {
            // The four listed types are the targets AdjustParameterType rounds into an Int64; a
            // type missing both here and from IsUnsigned counts as neither signed nor integral.
            switch (type)
            {
                case DataTypes.int8:
                case DataTypes.int16:
                case DataTypes.Int:
                case DataTypes.int64:
                    return true;
            }
            return false;
        }

        /**
         * Tells if argument is unsigned.
         */
        public static bool IsUnsigned(DataTypes type)
        {
            switch (type)
            {
                // Boolean is grouped with the unsigned types, so a Boolean target gets the half-up
                // rounding into UInt64: 0.7 becomes Floor(1.2) = 1, while -0.7 gives Floor(-0.2) =
                // -1, which overflows and yields the zero fallback.
                case DataTypes.Boolean:
                case DataTypes.uint8:
                case DataTypes.uint32:
                case DataTypes.uint64:
                    return true;
                default:
                    return false;
            }
        }

        /**
         * Tells if argument is integral.
         */
        public static bool IsIntegral(this DataTypes type)
        {
            // Floating point types, and any type listed in neither switch, are not integral.
            return IsSigned(type) || IsUnsigned(type);
        }

        #endregion

        #region Automotive Processor Utilities

        /**
         * A boiler plate method
         */
        public static object AdjustParameterType(object v, DataTypes fromType, DataTypes toType)
        {
            // With equal types the value passes through untouched, even if it is a string or null.
            if (fromType != toType)
            {
                // Non-null values are converted. A null, empty or whitespace string skips the
                // conversion entirely.
                if (v != null && !(v is string && string.IsNullOrWhiteSpace((string)v)))
                {
                    try
                    {
                        // The result is boxed by the conversion chosen: a float for the single
                        // targets, a double for IEEE754Float, and a ulong or long for integral
                        // targets whatever their width, so a uint8 target still yields a ulong.
                        switch (toType)
                        {
                            case DataTypes.VirtualFloat:
                            case DataTypes.f64:
                                // A string input is parsed by Convert.ToSingle with the current
                                // culture's number format.
                                return Convert.ToSingle(v);
                            case DataTypes.IEEE754Float:
                                return Convert.ToDouble(v);
                            default:
                                // Rounds half up: 2.5 becomes Floor(3.0) = 3, and 2.4 becomes
                                // Floor(2.9) = 2. A negative result makes ToUInt64 throw
                                // OverflowException, which the catch below turns into the zero
                                // fallback.
                                if (IsUnsigned(toType)) return Convert.ToUInt64(Math.Floor(Convert.ToDouble(v) + 0.5));    // traditional rounding
                                // Half up also holds for negatives: -2.5 becomes Floor(-2.0) = -2,
                                // not -3. Values beyond the Int64 range throw and fall through to
                                // the zero fallback.
                                if (IsSigned(toType)) return Convert.ToInt64(Math.Floor(Convert.ToDouble(v) + 0.5));       // traditional rounding
                                // Types that are neither floating point nor integral keep the
                                // original object unchanged.
                                return v;
                        }
                    }
                    catch { }
                }
                // Reached when the types differ but the value is null or a blank string, or its
                // conversion threw. Every branch yields a boxed double 0, whatever the target
                // type.
                return IsSigned(toType) ? (double)0 : IsUnsigned(toType) ? (double)0 : IsSingle(toType) ? (double)0 : (double)0;
            }
            return v;
        }

        /**
         * Version mapping
         * 
         * NOTE:
         * All changes that may cause incompatibilities in DataPro have to be done in this method in order to keep 
         * DataPro's behaviour clean. Direct changes in call site of SmartSensor-Interfaces (e.g. SMSInterfaceUtils) 
         * may be overwritten by machine generated interface definition files.
         */
        public static object AdjustParameterValueToSend(int section, int parNo, object v, SMSInterfaceUtils.InterfaceID ifcID, int from, IDeviceSWInfo to)
        {
            // Mapping runs only when the device reports a major interface version and its
            // major/minor differs from the version this side was built for. Otherwise the value is
            // sent unchanged.
            if (to != null && to.UserIfcMajorVersion.IsDefined && from != to.VersionMM())
            {
                // COMHub is checked before the unit family, so its mapping applies to any device
                // type, not only UMRR/RR units.
                if (SMSInterfaceUtils.InterfaceID.ifcComHub == ifcID)
                {
                    // The local version `from` is the source and the device's VersionMM is the
                    // target; the device info itself is also passed as the last argument.
                    return CommandVersionUtilsComHub.AdjustParameterValue(section, parNo, v, from, to.VersionMM(), to);
                }
                else
                if (Unit.IsFamilyUMRR_RR(to.UnitType))
                {
                    // Interface IDs not listed in this switch leave it and reach the final return
                    // v.
                    switch (ifcID)
                    {
                        case SMSInterfaceUtils.InterfaceID.Control:
                        case SMSInterfaceUtils.InterfaceID.Data:
                            // Control and Data values are sent as they are, with no version
                            // mapping.
                            return v;
                        case SMSInterfaceUtils.InterfaceID.ifcTM:
                            // Each mapping case passes section, parameter number, value and both
                            // versions; TM, EOL, BootLoader, TM_11, TM_A4 and TM_A7 each have
                            // their own helper class.
                            return CommandVersionUtilsTM.AdjustParameterValue(section, parNo, v, from, to.VersionMM(), to);
                        case SMSInterfaceUtils.InterfaceID.ifcEOL:
                            return CommandVersionUtilsEOL.AdjustParameterValue(section, parNo, v, from, to.VersionMM(), to);
                        case SMSInterfaceUtils.InterfaceID.ifcBootLoader:
                            return CommandVersionUtilsBootLoader.AdjustParameterValue(section, parNo, v, from, to.VersionMM(), to);
                        case SMSInterfaceUtils.InterfaceID.ifcAutomotive_11:
                        case SMSInterfaceUtils.InterfaceID.ifcAutomotive:
                        case SMSInterfaceUtils.InterfaceID.ifcAutomotive_11_mse:
                        case SMSInterfaceUtils.InterfaceID.ifcAutomotive_96_coll:
                            // Four automotive interface IDs share this one helper, so a change
                            // there affects all four.
                            return CommandVersionUtilsAutomotive.AdjustParameterValue(section, parNo, v, from, to.VersionMM(), to);
                        case SMSInterfaceUtils.InterfaceID.ifcTM_11:
                            return CommandVersionUtilsTM11.AdjustParameterValue(section, parNo, v, from, to.VersionMM(), to);
                        // These IDs are listed only to make the pass-through explicit; they behave
                        // like an unlisted ID.
                        case SMSInterfaceUtils.InterfaceID.UMWIN:
                        case SMSInterfaceUtils.InterfaceID.IppTest:
                        case SMSInterfaceUtils.InterfaceID.ComTest:
                            return v;
                        case SMSInterfaceUtils.InterfaceID.ifcTM_A4:
                            return CommandVersionUtilsTMA4.AdjustParameterValue(section, parNo, v, from, to.VersionMM(), to);
                        case SMSInterfaceUtils.InterfaceID.ifcTM_A7:
                            return CommandVersionUtilsTMA7.AdjustParameterValue(section, parNo, v, from, to.VersionMM(), to);
                    }
                }
            }
            // Values for unknown interfaces, or for devices outside the UMRR/RR family, reach the
            // device unchanged.
            return v;
        }

        /**
         * Version mapping
         *
         * NOTE: See AdjustParameterValueToSend.
         */
        public static object AdjustParameterValueReceived(int section, int parNo, object v, SMSInterfaceUtils.InterfaceID ifcID, int to, IDeviceSWInfo from)
        {
            // The same gate as for sending, but the version is tested on the reporting device.
            if (from != null && from.UserIfcMajorVersion.IsDefined && to != from.VersionMM())
            {
                if (SMSInterfaceUtils.InterfaceID.ifcComHub == ifcID)
                {
                    // Direction is reversed here: with device version A and local version B the
                    // helper receives (A, B), while the sending path calls it with (B, A), so the
                    // same helper maps device values back to this side.
                    return CommandVersionUtilsComHub.AdjustParameterValue(section, parNo, v, from.VersionMM(), to, from);
                }
                else
                if (Unit.IsFamilyUMRR_RR(from.UnitType))
                {
                    // The unit family is taken from the reporting device `from`.
                    switch (ifcID)
                    {
                        case SMSInterfaceUtils.InterfaceID.Control:
                        case SMSInterfaceUtils.InterfaceID.Data:
                            return v;
                        case SMSInterfaceUtils.InterfaceID.ifcTM:
                            return CommandVersionUtilsTM.AdjustParameterValue(section, parNo, v, from.VersionMM(), to, from);
                        case SMSInterfaceUtils.InterfaceID.ifcEOL:
                            return CommandVersionUtilsEOL.AdjustParameterValue(section, parNo, v, from.VersionMM(), to, from);
                        case SMSInterfaceUtils.InterfaceID.ifcBootLoader:
                            return CommandVersionUtilsBootLoader.AdjustParameterValue(section, parNo, v, from.VersionMM(), to, from);
                        case SMSInterfaceUtils.InterfaceID.ifcAutomotive_11:
                        case SMSInterfaceUtils.InterfaceID.ifcAutomotive:
                        case SMSInterfaceUtils.InterfaceID.ifcAutomotive_11_mse:
                        case SMSInterfaceUtils.InterfaceID.ifcAutomotive_96_coll:
                            return CommandVersionUtilsAutomotive.AdjustParameterValue(section, parNo, v, from.VersionMM(), to, from);
                        case SMSInterfaceUtils.InterfaceID.ifcTM_11:
                            return CommandVersionUtilsTM11.AdjustParameterValue(section, parNo, v, from.VersionMM(), to, from);
                        case SMSInterfaceUtils.InterfaceID.UMWIN:
                        case SMSInterfaceUtils.InterfaceID.IppTest:
                        case SMSInterfaceUtils.InterfaceID.ComTest:
                            return v;
                        case SMSInterfaceUtils.InterfaceID.ifcTM_A4:
                            return CommandVersionUtilsTMA4.AdjustParameterValue(section, parNo, v, from.VersionMM(), to, from);
                        case SMSInterfaceUtils.InterfaceID.ifcTM_A7:
                            return CommandVersionUtilsTMA7.AdjustParameterValue(section, parNo, v, from.VersionMM(), to, from);
                    }
                }
            }
            // Null device info, an undefined major version or equal versions skip every mapping
            // and return the received value.
            return v;
        }

        /**
         * Version mapping
         *
         * NOTE: See AdjustParameterValueToSend.
         */
        public static bool AdjustParCallParameter(ref int section, ref int parNo, ref ushort index0, ref ushort index1, SMSInterfaceUtils.InterfaceID ifcID, int from, IDeviceSWInfo to)
        {
            // The gate matches AdjustParameterValueToSend, so the call arguments and the value
            // itself are mapped under the same condition.
            if (to != null && to.UserIfcMajorVersion.IsDefined && from != to.VersionMM())
            {
                if (SMSInterfaceUtils.InterfaceID.ifcComHub == ifcID)
                {
                    // section, parNo and both indices are passed by reference, so the helper can
                    // rewrite them in place for the caller; its bool result is returned unchanged.
                    return CommandVersionUtilsComHub.AdjustParCallParameter(ref section, ref parNo, ref index0, ref index1, from, to);
                }
                else
                if (Unit.IsFamilyUMRR_RR(to.UnitType))
                {
                    switch (ifcID)
                    {
                        case SMSInterfaceUtils.InterfaceID.Control:
                        case SMSInterfaceUtils.InterfaceID.Data:
                            // Control and Data calls are left unchanged. `break` leads to the
                            // final `return true`.
                            break;
                        case SMSInterfaceUtils.InterfaceID.ifcTM:
                            return CommandVersionUtilsTM.AdjustParCallParameter(ref section, ref parNo, ref index0, ref index1, from, to);
                        case SMSInterfaceUtils.InterfaceID.ifcEOL:
                            return CommandVersionUtilsEOL.AdjustParCallParameter(ref section, ref parNo, ref index0, ref index1, from, to);
                        case SMSInterfaceUtils.InterfaceID.ifcBootLoader:
                            return CommandVersionUtilsBootLoader.AdjustParCallParameter(ref section, ref parNo, ref index0, ref index1, from, to);
                        case SMSInterfaceUtils.InterfaceID.ifcAutomotive_11:
                        case SMSInterfaceUtils.InterfaceID.ifcAutomotive:
                        case SMSInterfaceUtils.InterfaceID.ifcAutomotive_11_mse:
                        case SMSInterfaceUtils.InterfaceID.ifcAutomotive_96_coll:
                            return CommandVersionUtilsAutomotive.AdjustParCallParameter(ref section, ref parNo, ref index0, ref index1, from, to);
                        case SMSInterfaceUtils.InterfaceID.ifcTM_11:
                            return CommandVersionUtilsTM11.AdjustParCallParameter(ref section, ref parNo, ref index0, ref index1, from, to);
                        case SMSInterfaceUtils.InterfaceID.UMWIN:
                        case SMSInterfaceUtils.InterfaceID.IppTest:
                        case SMSInterfaceUtils.InterfaceID.ComTest:
                            break;
                        case SMSInterfaceUtils.InterfaceID.ifcTM_A4:
                            return CommandVersionUtilsTMA4.AdjustParCallParameter(ref section, ref parNo, ref index0, ref index1, from, to);
                        case SMSInterfaceUtils.InterfaceID.ifcTM_A7:
                            return CommandVersionUtilsTMA7.AdjustParCallParameter(ref section, ref parNo, ref index0, ref index1, from, to);
                    }
                }
            }
            // True is returned with all arguments unchanged whenever no helper is called.
            return true;
        }

        /** 
         * Version mapping
         *
         * NOTE: See AdjustParameterValueToSend.
         */
        public static bool AdjustParCallParameter(ref int section, ref int parNo, ref MessageType mType, ref DataTypes dType, ref ushort index0, ref ushort index1, SMSInterfaceUtils.InterfaceID ifcID, int from, IDeviceSWInfo to)
        {
            // Same gate and routing as the four-index overload; message type and data type are
            // also passed by reference, so a helper can change them together with section and
            // parameter number.
            if (to != null && to.UserIfcMajorVersion.IsDefined && from != to.VersionMM())
            {
                if (SMSInterfaceUtils.InterfaceID.ifcComHub == ifcID)
                {
                    return CommandVersionUtilsComHub.AdjustParCallParameter(ref section, ref parNo, ref mType, ref dType, ref index0, ref index1, from, to);
                }
                else
                if (Unit.IsFamilyUMRR_RR(to.UnitType))
                {
                    switch (ifcID)
                    {
                        case SMSInterfaceUtils.InterfaceID.Control:
                        case SMSInterfaceUtils.InterfaceID.Data:
                            break;
                        case SMSInterfaceUtils.InterfaceID.ifcTM:
                            return CommandVersionUtilsTM.AdjustParCallParameter(ref section, ref parNo, ref mType, ref dType, ref index0, ref index1, from, to);
                        case SMSInterfaceUtils.InterfaceID.ifcEOL:
                            return CommandVersionUtilsEOL.AdjustParCallParameter(ref section, ref parNo, ref mType, ref dType, ref index0, ref index1, from, to);
                        case SMSInterfaceUtils.InterfaceID.ifcBootLoader:
                            return CommandVersionUtilsBootLoader.AdjustParCallParameter(ref section, ref parNo, ref mType, ref dType, ref index0, ref index1, from, to);
                        case SMSInterfaceUtils.InterfaceID.ifcAutomotive_11:
                        case SMSInterfaceUtils.InterfaceID.ifcAutomotive:
                        case SMSInterfaceUtils.InterfaceID.ifcAutomotive_11_mse:
                        case SMSInterfaceUtils.InterfaceID.ifcAutomotive_96_coll:
                            return CommandVersionUtilsAutomotive.AdjustParCallParameter(ref section, ref parNo, ref mType, ref dType, ref index0, ref index1, from, to);
                        case SMSInterfaceUtils.InterfaceID.ifcTM_11:
                            return CommandVersionUtilsTM11.AdjustParCallParameter(ref section, ref parNo, ref mType, ref dType, ref index0, ref index1, from, to);
                        case SMSInterfaceUtils.InterfaceID.UMWIN:
                        case SMSInterfaceUtils.InterfaceID.IppTest:
                        case SMSInterfaceUtils.InterfaceID.ComTest:
                            break;
                        case SMSInterfaceUtils.InterfaceID.ifcTM_A4:
                            return CommandVersionUtilsTMA4.AdjustParCallParameter(ref section, ref parNo, ref mType, ref dType, ref index0, ref index1, from, to);
                        case SMSInterfaceUtils.InterfaceID.ifcTM_A7:
                            return CommandVersionUtilsTMA7.AdjustParCallParameter(ref section, ref parNo, ref mType, ref dType, ref index0, ref index1, from, to);
                    }
                }
            }
            // As in the other overload, true with the reference arguments untouched when no helper
            // runs.
            return true;
        }

        /**
         * Version mapping
         * 
         * NOTE: See AdjustParameterValueToSend.
         */
        public static byte AdjustParCallDimension(int section, int parNo, byte dim, SMSInterfaceUtils.InterfaceID ifcID, IDeviceSWInfo to)
        {
            // Unlike the other mappings there is no version comparison and no COMHub branch: once
            // a major version is defined, the TM helpers are consulted even when both sides share
            // a version.
            if (to != null && to.UserIfcMajorVersion.IsDefined)
            {
                if (Unit.IsFamilyUMRR_RR(to.UnitType))
                {
                    // Only the four TM interface IDs have a dimension mapping; every other ID
                    // returns dim as given.
                    switch (ifcID)
                    {
                        case SMSInterfaceUtils.InterfaceID.ifcTM:
                            return CommandVersionUtilsTM.AdjustParCallDimension(section, parNo, dim, to);
                        case SMSInterfaceUtils.InterfaceID.ifcTM_11:
                            return CommandVersionUtilsTM11.AdjustParCallDimension(section, parNo, dim, to);
                        case SMSInterfaceUtils.InterfaceID.ifcTM_A4:
                            return CommandVersionUtilsTMA4.AdjustParCallDimension(section, parNo, dim, to);
                        case SMSInterfaceUtils.InterfaceID.ifcTM_A7:
                            return CommandVersionUtilsTMA7.AdjustParCallDimension(section, parNo, dim, to);
                    }
                }
            }
            return dim;
        }

        /**
         * Version mapping
         *
         * NOTE: See AdjustParameterValueToSend.
         */
        public static bool CheckCallParameter(int section, int parNo, ushort index0, ushort index1, SMSInterfaceUtils.InterfaceID ifcID, IDeviceSWInfo to)
        {
            // Only a null check gates validation; neither the major version nor a version
            // difference is tested, so the helper sees every call for a known device.
            if (to != null)
            {
                // COMHub is validated for any unit type, as in the other mappings.
                if (SMSInterfaceUtils.InterfaceID.ifcComHub == ifcID)
                {
                    return CommandVersionUtilsComHub.CheckCallParameter(section, parNo, index0, index1, to);
                }
                else
                if (Unit.IsFamilyUMRR_RR(to.UnitType))
                {
                    switch (ifcID)
                    {
                        // Control, Data and the test IDs skip validation and reach the final true.
                        case SMSInterfaceUtils.InterfaceID.Control:
                        case SMSInterfaceUtils.InterfaceID.Data:
                            break;
                        case SMSInterfaceUtils.InterfaceID.ifcTM:
                            return CommandVersionUtilsTM.CheckCallParameter(section, parNo, index0, index1, to);
                        case SMSInterfaceUtils.InterfaceID.ifcEOL:
                            return CommandVersionUtilsEOL.CheckCallParameter(section, parNo, index0, index1, to);
                        case SMSInterfaceUtils.InterfaceID.ifcBootLoader:
                            return CommandVersionUtilsBootLoader.CheckCallParameter(section, parNo, index0, index1, to);
                        case SMSInterfaceUtils.InterfaceID.ifcAutomotive_11:
                        case SMSInterfaceUtils.InterfaceID.ifcAutomotive:
                        case SMSInterfaceUtils.InterfaceID.ifcAutomotive_11_mse:
                        case SMSInterfaceUtils.InterfaceID.ifcAutomotive_96_coll:
                            return CommandVersionUtilsAutomotive.CheckCallParameter(section, parNo, index0, index1, to);
                        case SMSInterfaceUtils.InterfaceID.ifcTM_11:
                            return CommandVersionUtilsTM11.CheckCallParameter(section, parNo, index0, index1, to);
                        case SMSInterfaceUtils.InterfaceID.UMWIN:
                        case SMSInterfaceUtils.InterfaceID.IppTest:
                        case SMSInterfaceUtils.InterfaceID.ComTest:
                            break;
                        case SMSInterfaceUtils.InterfaceID.ifcTM_A4:
                            return CommandVersionUtilsTMA4.CheckCallParameter(section, parNo, index0, index1, to);
                        case SMSInterfaceUtils.InterfaceID.ifcTM_A7:
                            return CommandVersionUtilsTMA7.CheckCallParameter(section, parNo, index0, index1, to);
                    }
                }
            }
            // Null device info, units outside the UMRR/RR family and unlisted IDs all count as
            // valid.
            return true;
        }

        #endregion

        #region Enhanced Parameter

        /**
         * Returns DataPro's version feature level
         */
        public static int AdjustVersionFeatureLevel(UnitType unitType, int section)
        {
            // Selected by unit type rather than interface ID, with section passed on; the
            // automotive, EOL, BootLoader and COMHub helpers are not consulted here.
            switch (unitType)
            {
                case UnitType.UMRR_11:
                    return CommandVersionUtilsTM11.AdjustVersionFeatureLevel(section);
                case UnitType.TM5_uRR:
                    return CommandVersionUtilsTM.AdjustVersionFeatureLevel(section);
                case UnitType.UMRR_A4:
                    return CommandVersionUtilsTMA4.AdjustVersionFeatureLevel(section);
                case UnitType.UMRR_A7:
                    return CommandVersionUtilsTMA7.AdjustVersionFeatureLevel(section);
            }
            // Any other unit type gets feature level 0.
            return 0;
        }
        #endregion
    }
}
