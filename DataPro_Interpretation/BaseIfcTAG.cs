using System;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils;
using SmartFrame.Basic.CANSpecUtils.RRStatus;
using RRStatus = SmartFrame.Basic.CANSpecUtils.RRStatus;


/// <summary>
/// the packed interpretation of a TMIB_BaseInterfaceInfo_232_ or TMIB_UserInterfaceInfo_235_
/// </summary>
namespace SmartFrame.Modules.DataPro.Interpretation
{
    /// <summary>
    /// Interfaces status information at sensor gateway
    /// </summary>
    public abstract class IFC_STATUS_TAG : BASIS_STATUS_TAG, IUpdateByIGetValue
    {
        /// <summary>
        /// defines prefix for device info of sensor gateway
        /// </summary>
        protected string prefix { get; private set; }

        /// <summary>
        /// defines bitOffset of initializedFields for setting initialization information.
        /// </summary>
        protected int bitOffset { get; private set; }

        /// <summary>
        /// defines type for parameter of Update
        /// </summary>
        protected Type type { get; private set; }

        /// <summary>
        /// basic interface initalization
        /// </summary>
        /// <param name="p">device prefix name</param>
        /// <param name="o">offset for iterface bitset</param>
        /// <param name="t">targetclass type for update</param>
        protected IFC_STATUS_TAG(string p, Int32 o, Type t) : base(3)
        {
            // prefix builds the field names, e.g. "Base" gives "BaseIfcID".
            prefix = p;
            // bitOffset places the three fields inside the shared query mask: Base uses bits
            // 19..21 and User uses bits 22..24, while InitializedFields always uses bits 0..2.
            bitOffset = o;
            // Only a result whose Parameter is an instance of this type updates the three fields.
            type = t;
        }

        /// <summary>
        /// interfaceID
        /// </summary>
        public UInt32 IfcID { get; set; }

        /// <summary>
        /// major version
        /// </summary>
        public UInt32 IfcMajorVersion { get; set; }

        /// <summary>
        /// minor version
        /// </summary>
        public UInt32 IfcMinorVersion { get; set; }

        /// <summary>
        /// general protocol update method.
        /// Internally calls specialised update methods.
        /// </summary>
        /// <param name="source">source message to update</param>
        /// <returns>messages as result of update</returns>
        public string Update(IGetValue source)
        {
            return Update(source, ulong.MaxValue);
        }

        /// <summary>
        /// general protocol update method.
        /// Internally calls specialised update methods.
        /// </summary>
        /// <param name="source">source message to update</param>
        /// <returns>messages as result of update</returns>
        public string Update(IGetValue source, ulong mask)
        {
            // IStatusResult is tested before Sensor, so a source implementing both is handled as a
            // status result.
            if (source is IStatusResult res)
            {
                return Update(res, mask);
            }

            if (source is Sensor sen)
            {
                return Update(sen, mask);
            }

            // Unsupported sources are reported through the returned message rather than by
            // throwing.
            return String.Format(Interpretation.Properties.Resources.err_ArgumentNotSupported, type.ToString() + ".Update(IGetValue)", source.GetType().ToString());
        }
        /// <summary>
        /// update method for specialiized sensor type argument.
        /// </summary>
        /// <param name="sensor">source message to update</param>
        /// <returns>messages as result of update</returns>
        public virtual string Update(Sensor sensor, ulong mask)
        {
            return (String.Format(Interpretation.Properties.Resources.err_ArgumentNotSupported, type.ToString() + ".Update(Sensor)", sensor.InterpretationType));
        }
        /// <summary>
        /// update method for specialiized status result interface
        /// </summary>
        /// <param name="source">source message to update</param>
        /// <param name="mask">bitement if information should be updated</param>
        /// <returns>messages as result of update</returns>

        public virtual string Update(IStatusResult source, ulong mask)
        {
            if (null == source)
                return String.Format(Interpretation.Properties.Resources.err_InvalidArgument, type.ToString() + ".Update(IStatusResult)");

            // The mask bits are tested at bitOffset, while UpdateValue is given field indices
            // 0..2, which correspond to bits 0..2 of InitializedFields.
            if (source is StatusResult<IDeviceStatus> tmRes && type.IsInstanceOfType(tmRes.Parameter))
            {
                if (CalcUtil.IsBitSet(mask, bitOffset))
                    IfcID = UpdateValue(IfcID, source, 0, prefix + "IfcID");

                if (CalcUtil.IsBitSet(mask, 1 + bitOffset))
                    IfcMajorVersion = UpdateValue(IfcMajorVersion, source, 1, prefix + "IfcMajorVersion");

                if (CalcUtil.IsBitSet(mask, 2 + bitOffset))
                    IfcMinorVersion = UpdateValue(IfcMinorVersion, source, 2, prefix + "IfcMinorVersion");
            }

            return String.Empty;
        }
        /// <summary>
        /// merges major and minor version to a common number MMMm
        /// </summary>
        public Int32 VersionMM => VersionUtil.VersionMM((int)IfcMajorVersion, (int)IfcMinorVersion);

        /// <summary>
        /// Compares against the merged MMMm number from VersionMM; the upper bound defaults to
        /// having no limit.
        /// </summary>
        public bool IsVersion(int minVersion, int maxVersion = int.MaxValue) => VersionUtil.IsVersion(VersionMM, minVersion, maxVersion);
        /// <summary>
        /// Indicates if received IFC information is valid
        /// </summary>
        public bool Valid => CalcUtil.IsMaskSet(InitializedFields, 0b111UL) && (0U < IfcMajorVersion || 0U < IfcMinorVersion);

        /// <summary>
        /// Converts the internal information to bitmask, which defines the received packets.
        /// </summary>
        public override ulong GetMaskOfInitializedQueries()
        {
            // Starting from all ones means bits outside this interface's three stay requested;
            // only this interface's own bits reflect what has been received.
            var mask = ulong.MaxValue;

            CalcUtil.UpdateBit(ref mask, bitOffset, CalcUtil.IsBitSet(InitializedFields, 0));
            CalcUtil.UpdateBit(ref mask, 1 + bitOffset, CalcUtil.IsBitSet(InitializedFields, 1));
            CalcUtil.UpdateBit(ref mask, 2 + bitOffset, CalcUtil.IsBitSet(InitializedFields, 2));

            return mask;
        }
    }
    /// <summary>
    /// Base interface status
    /// </summary>
    public class BASEIFC_STATUS_TAG : IFC_STATUS_TAG
    {
        /// <summary>
        /// basic interface initalization
        /// </summary>
        public BASEIFC_STATUS_TAG() : base("Base", 19, typeof(RRStatus.BaseInterfaceInfo))
        {
            // The base interface ID counts as received from construction, so only the two version
            // fields can still be pending.
            InitializedFields = CalcUtil.SetBit(InitializedFields, 0);
        }

        /// <summary>
        /// specialised access to Sensor information for v2 support
        /// </summary>
        /// <param name="sensor">Base interface status source</param>
        /// <param name="mask">TMIB hidden information flags</param>
        public override string Update(Sensor sensor, ulong mask)
        {
            // TM_Info devices report no base interface version, so any version field still missing
            // is filled with 0 and marked received.
            if (InterpretationTypes.TM_Info == (InterpretationTypes)sensor.InterpretationType)
            { // Default devices
                if (!CalcUtil.IsBitSet(InitializedFields, 1))
                {
                    IfcMajorVersion = 0;
                    InitializedFields = CalcUtil.SetBit(InitializedFields, 1);
                }
                if (!CalcUtil.IsBitSet(InitializedFields, 2))
                {
                    IfcMinorVersion = 0;
                    InitializedFields = CalcUtil.SetBit(InitializedFields, 2);
                }
                return string.Empty;
            }

            return base.Update(sensor, mask);
        }
        /// <summary>
        /// specialised access to Status information for v2 support
        /// </summary>
        /// <param name="source">Base interface status source</param>
        /// <param name="mask">TMIB hidden information flags</param>
        public override string Update(IStatusResult source, ulong mask)
        {
            if (source is StatusResult<IDeviceStatus> tmRes)
            {
                if (tmRes.Parameter is RRStatus.TMInterfaceInfo
                 || tmRes.Parameter is RRStatus.AppTMStatus)
                {
                    // Here the mask is tested at bits 0 and 1, not at bitOffset.
                    if (!CalcUtil.IsBitSet(InitializedFields, 1) && CalcUtil.IsBitSet(mask, 0))
                    {
                        IfcMajorVersion = 0;
                        InitializedFields = CalcUtil.SetBit(InitializedFields, 1);
                    }
                    if (!CalcUtil.IsBitSet(InitializedFields, 2) && CalcUtil.IsBitSet(mask, 1))
                    {
                        IfcMinorVersion = 0;
                        InitializedFields = CalcUtil.SetBit(InitializedFields, 2);
                    }

                    return string.Empty;
                }
            }
            return base.Update(source, mask);
        }
    }
    /// <summary>
    /// User interface status
    /// </summary>
    public class USERIFC_STATUS_TAG : IFC_STATUS_TAG
    {
        /// <summary>
        /// The user interface uses mask bits 22..24 and RRStatus.UserInterfaceInfo results.
        /// </summary>
        public USERIFC_STATUS_TAG() : base("User", 22, typeof(RRStatus.UserInterfaceInfo))
        { }
        public override string Update(Sensor sensor, ulong mask)
        {
            // Default values for TM_Info devices: interface 8, version 3.0. Fields already
            // received are never overwritten.
            if (InterpretationTypes.TM_Info == (InterpretationTypes)sensor.InterpretationType)
            { // Default devices
                if (!CalcUtil.IsBitSet(InitializedFields, 0))
                {
                    IfcID = 8;
                    InitializedFields = CalcUtil.SetBit(InitializedFields, 0);
                }

                if (!CalcUtil.IsBitSet(InitializedFields, 1))
                {
                    IfcMajorVersion = 3;
                    InitializedFields = CalcUtil.SetBit(InitializedFields, 1);
                }
                if (!CalcUtil.IsBitSet(InitializedFields, 2))
                {
                    IfcMinorVersion = 0;
                    InitializedFields = CalcUtil.SetBit(InitializedFields, 2);
                }
                return string.Empty;
            }

            return base.Update(sensor, mask);
        }
        public override string Update(IStatusResult source, ulong mask)
        {
            if (source is StatusResult<IDeviceStatus> tmRes)
            {
                // TMInterfaceInfo carries the user interface version at field indices 1 and 2.
                // Mask bit 7 enables deriving IfcID from the beam type.
                if (tmRes.Parameter is TMInterfaceInfo)
                {
                    if (CalcUtil.IsBitSet(mask, 0))
                        IfcMajorVersion = UpdateValue(IfcMajorVersion, source, 1, "ifcMajorVersion");

                    if (CalcUtil.IsBitSet(mask, 1))
                        IfcMinorVersion = UpdateValue(IfcMinorVersion, source, 2, "ifcMinorVersion");

                    // If bit 7 is requested but no BeamType value is available, control falls
                    // through to the else branch.
                    if (CalcUtil.IsBitSet(mask, 7)
                     && source.GetValue<int>(out int beamType, "BeamType"))
                    { //deprecated
                        switch (beamType)
                        {	//TM and User-Ifc
                            case 0x2C:  //short
                            case 0x2D:  //long
                            case 0x84:  //interBSW
                                IfcID = 8;
                                break;


                            //TM Ifc
                            case 0x30:
                            case 0x31:
                                IfcID = 1;
                                break;


                            //User Ifc
                            case 0x9D:
                                IfcID = 23;
                                break;

                            //Omega Block
                            case 0xAB:
                                IfcID = 12;
                                break;
                        }
                        // An unknown beam type leaves IfcID unchanged, so the ID only counts as
                        // received if it already held a nonzero value.
                        if (0U < IfcID)
                            InitializedFields = CalcUtil.UpdateBit(InitializedFields, 0, true);
                    }
                    else if (CalcUtil.IsBitSet(mask, 0) || CalcUtil.IsBitSet(mask, 1))//deprecated
                    {
                        // The return value of UpdateValue is discarded here, yet the ID bit is
                        // still marked as received.
                        UpdateValue(IfcMajorVersion, source, 1, "ifcMajorVersion");
                        InitializedFields = CalcUtil.UpdateBit(InitializedFields, 0, true);
                    }

                    return string.Empty;
                }

                // Default values for an AppTMStatus with valid parameters: interface 8, version
                // 4.0. Fields already received are kept.
                if ((tmRes.Parameter as RRStatus.AppTMStatus)?.hasValidParameter == true)
                {
                    if (!CalcUtil.IsBitSet(InitializedFields, 0))
                    {
                        IfcID = 8;
                        InitializedFields = CalcUtil.SetBit(InitializedFields, 0);
                    }
                    if (!CalcUtil.IsBitSet(InitializedFields, 1))
                    {
                        IfcMajorVersion = 4;
                        InitializedFields = CalcUtil.SetBit(InitializedFields, 1);
                    }
                    if (!CalcUtil.IsBitSet(InitializedFields, 2))
                    {
                        IfcMinorVersion = 0;
                        InitializedFields = CalcUtil.SetBit(InitializedFields, 2);
                    }
                    return string.Empty;
                }
            }


            return base.Update(source, mask);
        }
    }
}
