/*
 * Finds SEI NAL units and their messages inside a sample's bytes. Create picks a format-specific
 * subclass, which supplies the SEI NAL type, the header length and the rule for extracting the
 * type; the base defaults are 0, 1 and 0.
 */
namespace AviParser
{
    public class SampleParser
    {
        public virtual byte SeiNalUnitType { get { return 0; } }

        protected virtual int NalHeaderLength { get { return 1; } }

        public static SampleParser Create(string strmFormat)
        {
            switch (strmFormat)
            {
                case "H264":
                    return new H264SampleParser();
                case "H265":
                    return new H265SampleParser();
                default:
                    return null;
            }
        }
        protected virtual byte getNalUnitType(byte nalUnitHeader)
        {
            return 0;
        }
        /// <summary>
        /// Scans for a four-byte 00 00 00 01 start code and returns the index of the header byte
        /// after it when the type matches. Start codes with other types are jumped over by 5 bytes,
        /// and the method returns -1 when none remains before length - 5.
        /// </summary>
        public int FindNAL(byte[] inBytes, int offset, int length, byte nalUnitType)
        {
            int i = offset;
            while (i < length - 5)
            {
                if (0 == inBytes[i] && 0 == inBytes[i + 1] && 0 == inBytes[i + 2] && 0x01 == inBytes[i + 3])
                {
                    if (nalUnitType == getNalUnitType(inBytes[i + 4]))
                    {
                        return i + 4;
                    }
                    i += 5;
                }
                else
                {
                    i++;
                }
            }
            return -1;
        }
        public int FindSei(byte[] inBytes, int offset, int length, byte seiType)
        {
            /* skip the already read NAL header */
            offset = offset + NalHeaderLength;
            // Each step takes inBytes[i] as a one-byte payload type and inBytes[i + 1] as a
            // one-byte size, then jumps size + 2. For example, type 05 with size 0x10 at 11 moves
            // to 29.
            for (int i = offset; i < length - 2; i = i + (inBytes[i + 1] + 2))
            {
                if ((0x80 == inBytes[i]) && (0x00 == inBytes[i + 1]))
                {
                    // A 0x80 byte followed by 0x00 ends the messages and gives a negative result.
                    return -(i + 1);
                }
                if (seiType == inBytes[i])
                {
                    /* then the sei type go first */
                    return i;
                }
            }
            // Running past the data also gives a negative result, -length.
            return -length;
        }
    }
}
