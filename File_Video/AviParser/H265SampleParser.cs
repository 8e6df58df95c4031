/*
 * H.265 sample parsing: two-byte NAL headers, with the type in bits 1–6 of the first byte (0x50
 * gives 0x28).
 */
namespace AviParser
{
    public class H265SampleParser : SampleParser
    {
        public override byte SeiNalUnitType { get; } = 0x28;

        private const int NalMask = 0x7E;

        protected override int NalHeaderLength { get { return 2; } }

        protected override byte getNalUnitType(byte nalUnitHeader)
        {
            return (byte)((nalUnitHeader & NalMask) >> 1);
        }
    }
}
