using System.IO;

namespace SmartFrame.Modules.File.Video
{
    /// <summary>
    /// Writes the .vid index of a video: a header (start clock, clock frequency), one sample per
    /// frame (frame id, clock) and a footer (clock frequency, end clock), each Int64 little-endian
    /// (see VidFile). The stream stays open; its owner closes it.
    /// </summary>
    public class VidFileWriter
    {
        private readonly BinaryWriter writer;

        public VidFileWriter(Stream stream)
        {
            writer = new BinaryWriter(stream);
        }

        public void WriteStart(long startClock, long clockFrequency)
        {
            writer.Write(startClock);
            writer.Write(clockFrequency);
            writer.Flush();
        }

        public void WriteSample(long clock, long id)
        {
            writer.Write(id);
            writer.Write(clock);
            writer.Flush();
        }

        public void WriteEnd(long endClock, long clockFrequency)
        {
            writer.Write(clockFrequency);
            writer.Write(endClock);
            writer.Flush();
        }
    }
}
