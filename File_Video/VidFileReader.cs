using System.IO;

namespace SmartFrame.Modules.File.Video
{
    /// <summary>
    /// Reads the .vid index that VidFileWriter writes: header, samples, footer (see VidFile).
    /// </summary>
    public class VidFileReader
    {
        private readonly Stream stream;
        private readonly BinaryReader reader;

        public VidFileReader(Stream stream)
        {
            this.stream = stream;
            reader = new BinaryReader(stream);
        }

        /// <summary>
        /// Length of the index file in bytes.
        /// </summary>
        public long Length => stream.Length;

        public long SampleCount => System.Math.Max(0, (Length - VidFile.HeaderSize - VidFile.FooterSize) / VidFile.SampleSize);

        /// <summary>
        /// Reads the start clock and the clock frequency; the stream is then at the first sample.
        /// </summary>
        public void ReadHeader(ref long startClock, ref long clockFrequency)
        {
            stream.Position = 0;
            startClock = reader.ReadInt64();
            clockFrequency = reader.ReadInt64();
        }

        /// <summary>
        /// True when no sample is left in front of the footer.
        /// </summary>
        public bool IsEOS => stream.Position + VidFile.SampleSize > Length - VidFile.FooterSize;
    }
}
