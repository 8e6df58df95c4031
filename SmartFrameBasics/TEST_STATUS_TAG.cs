using SmartFrame.Basic.CANSpec;
using System;

namespace SmartFrame.Basic
{
    /// <remarks>
    /// This is a reduced version of the Basis' STATUS_TAG.
    /// This implementation offers two dummies and members to support 
    /// code generation via T4.
    /// </remarks>
    public class BASIS_STATUS_TAG
    {
        private ulong initializedFields;

        /// <summary>
        /// masks initialized fields
        /// </summary>
        /// <remarks>
        /// For typical status tags usually only 32 bits (for errors) and 64 bits (for 
        /// warnings and informations) are used. The initial implementation relied
        /// on the independance of more than 64 bits, i.e. two different initialized
        /// variables could be set e.g. to the 30th bit (or the masks were probably
        /// carefully chosen). In AD knwoledgebase, the masks are now limited to avoid
        /// invalid setting of variables.
        /// 
        /// Hence, any initialization of this tag have to respect these limits.
        /// </remarks>
        protected ulong mask;

        /// <summary>
        /// masks all initliazed fields
        /// </summary>
        public virtual ulong InitializedFields
        {
            get => initializedFields;
            // Bits outside the mask are always forced to 1, so only this tag's own bits can read
            // as uninitialized. A bit set outside the mask has no effect.
            set => initializedFields = value & mask | ~mask;
        }

        /// <param name="nofFields">number of (caring) members to distinguish handling</param>
        protected BASIS_STATUS_TAG(int nofFields)
        {
            // With 5 fields the mask is 0x1F. C# uses only the low six bits of a shift count, so
            // nofFields 0 gives 64-0=64, which shifts by 0 and yields a full mask. Meaningful
            // values are 1 to 64.
            mask = ulong.MaxValue >> (64 - nofFields);
            initializedFields = CalcUtil.UpdateMask(0, ~mask, mask);
        }

        protected VType UpdateValue<VType>(VType value, IGetValue source, int bit, params string[] names)
            where VType : IConvertible
        {
            // If the source has no defined value, the old value is kept and no bit is set.
            IDefinedValue<VType> result = source.GetValue(value, names);
            if (!result.IsDefined) { return value; }
            InitializedFields = CalcUtil.UpdateBit(InitializedFields, bit, true);
            return result.Value;
        }

        /// <summary>
        /// resets all volatile values
        /// </summary>
        public virtual void ResetVolatileValues()
        {
        }

        /// <summary>
        /// encodes initialized values in a bit mask
        /// </summary>
        public virtual ulong GetMaskOfInitializedQueries() => InitializedFields;
    }

    public class VERSION_STATUS_TAG : BASIS_STATUS_TAG
    {
        public int Major { get; set; } = -1;

        /// <summary>
        /// stage of releases
        /// D for dev, A for alpha, B for beta, P for prerelease, R for final, U for unreleased
        /// </summary>
        public char Stage { get; set; } = 'U';

        /// <summary>
        /// Five bits, one for each of Major, Stage, Minor, Patch and Variant.
        /// </summary>
        public VERSION_STATUS_TAG() : base(5) { }

        public int Minor { get; set; }

        public int Patch { get; set; }

        public byte Variant { get; set; }
    }

    public class SHIFT_VERSION_STATUS_TAG : VERSION_STATUS_TAG
    {
        public SHIFT_VERSION_STATUS_TAG(int shift)
        {
            // Shifting moves this tag's bits up so several tags can share one mask. For example,
            // shift 5 turns 0x1F into 0x3E0. Bits pushed past bit 63 are lost.
            this.mask <<= shift;
            // This must follow the shift, because the base constructor applied the unshifted mask.
            this.InitializedFields = CalcUtil.UpdateMask(0, ~mask, mask);
        }
    }
}
