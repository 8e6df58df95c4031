using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SmartFrame.Tests.File_Video
{
    /// <summary>
    /// Files the video module reads and writes: AVI files with one H.264 stream whose frames carry
    /// the "Timestamp=N;" SEI (payload type 0xF0), DRX recordings of port 88 chunks, and a reader
    /// of the .vid layout: header (Int64 start clock, Int64 frequency), one (Int64 frame id,
    /// Int64 clock) per frame, footer (Int64 frequency, Int64 end clock).
    /// </summary>
    static class VideoFiles
    {
        public const long NtpToUnixSeconds = 2208988800;

        public class Vid
        {
            public long Start, Frequency, FooterFrequency, FooterClock;
            public List<long> Ids = new List<long>(), Clocks = new List<long>();
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "sf_video_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static Vid ReadVid(string file)
        {
            byte[] bytes = File.ReadAllBytes(file);
            Vid vid = new Vid { Start = BitConverter.ToInt64(bytes, 0), Frequency = BitConverter.ToInt64(bytes, 8) };
            for (int p = 16; p + 32 <= bytes.Length; p += 16)
            {
                vid.Ids.Add(BitConverter.ToInt64(bytes, p));
                vid.Clocks.Add(BitConverter.ToInt64(bytes, p + 8));
            }
            vid.FooterFrequency = BitConverter.ToInt64(bytes, bytes.Length - 16);
            vid.FooterClock = BitConverter.ToInt64(bytes, bytes.Length - 8);
            return vid;
        }

        /// <summary>
        /// An AVI with one video stream of the given handler ("H264", "MJPG"), 25 frames/s; a
        /// frame with a null time stamp has no SEI.
        /// </summary>
        public static void WriteAvi(string file, string handler, params long?[] timestamps)
        {
            var movi = new MemoryStream();
            foreach (long? ts in timestamps)
            {
                var frame = new MemoryStream();
                if (ts.HasValue)
                {
                    byte[] text = Encoding.ASCII.GetBytes("Timestamp=" + ts.Value + ";");
                    frame.Write(new byte[] { 0, 0, 0, 1, 0x06, 0xF0, (byte)text.Length }, 0, 7);
                    frame.Write(text, 0, text.Length);
                    frame.WriteByte(0x80);
                }
                frame.Write(new byte[] { 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x21, 0x7F }, 0, 10);
                Chunk(movi, "00dc", frame.ToArray());
            }

            var strh = new BinaryWriter(new MemoryStream());
            strh.Write(Encoding.ASCII.GetBytes("vids" + handler));
            strh.Write(0); strh.Write(0); strh.Write(0);        // flags, priority + language, initial frames
            strh.Write(1); strh.Write(25); strh.Write(0);       // scale, rate, start
            strh.Write(timestamps.Length); strh.Write(0); strh.Write(-1); strh.Write(0);
            strh.Write(0L);                                     // frame rectangle
            var strf = new BinaryWriter(new MemoryStream());
            strf.Write(40); strf.Write(64); strf.Write(48); strf.Write((short)1); strf.Write((short)24);
            strf.Write(Encoding.ASCII.GetBytes(handler)); strf.Write(64 * 48 * 3); strf.Write(0L); strf.Write(0L);
            var avih = new BinaryWriter(new MemoryStream());
            foreach (int v in new[] { 40000, 0, 0, 0x10, timestamps.Length, 0, 1, 0, 64, 48, 0, 0, 0, 0 })
            {
                avih.Write(v);
            }

            var strl = new MemoryStream();
            Chunk(strl, "strh", ((MemoryStream)strh.BaseStream).ToArray());
            Chunk(strl, "strf", ((MemoryStream)strf.BaseStream).ToArray());
            var hdrl = new MemoryStream();
            Chunk(hdrl, "avih", ((MemoryStream)avih.BaseStream).ToArray());
            List(hdrl, "strl", strl.ToArray());
            var body = new MemoryStream();
            List(body, "hdrl", hdrl.ToArray());
            List(body, "movi", movi.ToArray());

            using (var w = new BinaryWriter(File.Create(file)))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF"));
                w.Write((int)body.Length + 4);
                w.Write(Encoding.ASCII.GetBytes("AVI "));
                w.Write(body.ToArray());
            }
        }

        static void Chunk(Stream s, string fourCC, byte[] data)
        {
            var w = new BinaryWriter(s);
            w.Write(Encoding.ASCII.GetBytes(fourCC));
            w.Write(data.Length);
            w.Write(data);
            if ((data.Length & 1) != 0)
            {
                w.Write((byte)0);
            }
        }

        static void List(Stream s, string type, byte[] data)
        {
            var w = new BinaryWriter(s);
            w.Write(Encoding.ASCII.GetBytes("LIST"));
            w.Write(data.Length + 4);
            w.Write(Encoding.ASCII.GetBytes(type));
            w.Write(data);
        }

        /// <summary>
        /// A DRX recording (clock frequency 1 MHz) of port 88 chunks on stream 1: each pair is
        /// (measurement time in Unix microseconds, whole seconds; recording clock).
        /// </summary>
        public static void WriteDrx(string file, params (long unixMicros, long clock)[] chunks)
        {
            using (var w = new BinaryWriter(File.Create(file)))
            {
                w.Write(0x20585244u); w.Write((byte)1); w.Write((byte)0); w.Write((ushort)0);
                w.Write(0L); w.Write(chunks[0].clock); w.Write(1000000L); w.Write(0L);
                w.Write(0u); w.Write((ushort)0); w.Write((ushort)0);
                foreach (var c in chunks)
                {
                    byte[] data = new byte[40];
                    data[3] = 88;                               // port header: port ID, big endian
                    data[20] = 1;                               // body big endian
                    data[22] = 2;                               // header version 2.0
                    uint seconds = (uint)(c.unixMicros / 1000000 + NtpToUnixSeconds);
                    data[0x20] = (byte)(seconds >> 24); data[0x21] = (byte)(seconds >> 16);
                    data[0x22] = (byte)(seconds >> 8); data[0x23] = (byte)seconds;
                    // descriptor: previous offset, sync byte, type 3 (port), version, reserve,
                    // payload size, reserve, payload offset
                    w.Write(0); w.Write((byte)0x7E); w.Write((byte)3); w.Write((byte)1); w.Write((byte)0);
                    w.Write(24 + data.Length); w.Write((ushort)0); w.Write((ushort)0);
                    w.Write((ulong)c.clock); w.Write(1u); w.Write(88u);
                    w.Write(0u); w.Write((uint)data.Length);
                    w.Write(data);
                }
            }
        }
    }
}
