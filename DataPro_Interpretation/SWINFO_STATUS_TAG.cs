using System;
using SmartFrame.Basic;
using static SmartFrame.Basic.SMSInterfaceUtils;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Basic.CANSpecUtils;
using SmartFrame.Basic.CANSpecUtils.RRStatus;
using RRStatus = SmartFrame.Basic.CANSpecUtils.RRStatus;

namespace SmartFrame.Modules.DataPro.Interpretation
{
    /// <summary>
    /// Software information of a device
    /// </summary>
    public class SWINFO_STATUS_TAG : BASIS_STATUS_TAG, IUpdateByIGetValue
    {
        /// <summary>
        /// Software version digits
        /// </summary>
        public ushort[] Version { get; private set; } = new ushort[10];

        /// <summary>
        /// Base line version of the software
        /// </summary>
        public SHIFT_VERSION_STATUS_TAG BaseLineVersion { get; private set; } = new SHIFT_VERSION_STATUS_TAG(15);

        /// <summary>
        /// Nineteen tracked fields: mask bits 0..18 match the reads in Update(IStatusResult).
        /// </summary>
        public SWINFO_STATUS_TAG() : base(19)
        { }

        /// <summary>
        /// combined initialization state of this and the base line version
        /// </summary>
        public override ulong InitializedFields
        {
            // Fields count as initialized only when set in both this object and BaseLineVersion,
            // because bits 15..18 are tracked by BaseLineVersion.
            get { return base.InitializedFields & BaseLineVersion.InitializedFields; }
            set
            {
                base.InitializedFields = value;
                // Writing the value stores the same mask in both objects, so the two stay aligned.
                BaseLineVersion.InitializedFields = value;
            }
        }

        /// <summary>
        /// Bit 1.
        /// </summary>
        public ushort ProjectID { get; set; }
        /// <summary>
        /// Bit 2.
        /// </summary>
        public ushort CustomerID { get; set; }
        /// <summary>
        /// Bit 3, read from the field "AppletTypeID".
        /// </summary>
        public uint AppletID { get; set; }
        /// <summary>
        /// Bit 4, read from the field "VersionNrOfDigits".
        /// </summary>
        public ushort ValidVersionDigits { get; set; }
        /// <summary>
        /// Bit 14.
        /// </summary>
        public ushort BuildStage { get; set; }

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
            if (source is IStatusResult res)
            {
                return Update(res, mask);
            }

            if (source is Sensor sen)
            {
                return Update(sen, mask);
            }

            return String.Format(Interpretation.Properties.Resources.err_ArgumentNotSupported, typeof(SWINFO_STATUS_TAG).ToString() + ".Update(IGetValue)", source.GetType().ToString());
        }

        /// <summary>
        /// update method for specialiized sensor type argument.
        /// </summary>
        /// <param name="sensor">source message to update</param>
        /// <returns>messages as result of update</returns>
        public virtual string Update(Sensor sensor, ulong mask)
        {
            return String.Format(Interpretation.Properties.Resources.err_ArgumentNotSupported, typeof(SWINFO_STATUS_TAG).ToString() + ".Update(Sensor)", sensor.InterpretationType);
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
                return String.Format(Interpretation.Properties.Resources.err_InvalidArgument, typeof(SWINFO_STATUS_TAG).ToString() + ".Update(IStatusResult)");

            if (source is StatusResult<IDeviceStatus> swRes && typeof(RRStatus.SoftwareInfo).IsInstanceOfType(swRes.Parameter))
            {
                if (CalcUtil.IsBitSet(mask, 0))
                    Version[0] = UpdateValue(Version[0], source, 0, "Version");

                if (CalcUtil.IsBitSet(mask, 1))
                    ProjectID = UpdateValue(ProjectID, source, 1, "ProjectID");

                if (CalcUtil.IsBitSet(mask, 2))
                    CustomerID = UpdateValue(CustomerID, source, 2, "CustomerID");

                if (CalcUtil.IsBitSet(mask, 3))
                    AppletID = UpdateValue(AppletID, source, 3, "AppletTypeID");

                if (CalcUtil.IsBitSet(mask, 4))
                    ValidVersionDigits = UpdateValue(ValidVersionDigits, source, 4, "VersionNrOfDigits");

                // version digits 1..9 are stored at bits 5..13
                for (int digit = 1; digit < Version.Length; digit++)
                {
                    // Example: digit 1 uses bit 5 and digit 9 uses bit 13. Version[0] is read
                    // separately at bit 0.
                    int bit = 4 + digit;
                    if (CalcUtil.IsBitSet(mask, bit))
                        Version[digit] = UpdateValue(Version[digit], source, bit, "Version" + digit);
                }

                if (CalcUtil.IsBitSet(mask, 14))
                    BuildStage = UpdateValue(BuildStage, source, 14, "BuildStage");

                if (CalcUtil.IsBitSet(mask, 15))
                    BaseLineVersion.Major = UpdateValue(BaseLineVersion.Major, source, 15, "Major");

                if (CalcUtil.IsBitSet(mask, 16))
                    BaseLineVersion.Minor = UpdateValue(BaseLineVersion.Minor, source, 16, "Minor");

                if (CalcUtil.IsBitSet(mask, 17))
                    BaseLineVersion.Patch = UpdateValue(BaseLineVersion.Patch, source, 17, "Patch");

                if (CalcUtil.IsBitSet(mask, 18))
                {
                    // Stage travels as a byte, so Convert.ToByte throws OverflowException if the
                    // current Stage is above 255.
                    BaseLineVersion.Stage = Convert.ToChar(UpdateValue(Convert.ToByte(BaseLineVersion.Stage), source, 18, "Stage"));
                    // Only C, R, T and U are kept, with lowercase folded to uppercase. Any other
                    // value becomes '?'.
                    switch (BaseLineVersion.Stage)
                    {
                        case 'C':
                        case 'R':
                        case 'T':
                        case 'U':
                            break;

                        case 'c':
                        case 'r':
                        case 't':
                        case 'u':
                            BaseLineVersion.Stage = char.ToUpperInvariant(BaseLineVersion.Stage);
                            break;

                        default:
                            BaseLineVersion.Stage = '?';
                            break;
                    }
                }
            }

            return String.Empty;
        }
    }
}
