/*
 * H.264 sample parsing: SEI NAL type 6, taken from the low five header bits (0x66 gives 6).
 */
namespace AviParser
{
    public class H264SampleParser : SampleParser
    {
        public override byte SeiNalUnitType { get; } = 0x6;

        private const int NalMask = 0x1F;

        protected override byte getNalUnitType(byte nalUnitHeader)
        {
            return (byte)(NalMask & nalUnitHeader);
        }
        
    }
}
