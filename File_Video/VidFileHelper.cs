/*
 * Writes .vid files through VidFileWriter in a fixed order: WriteStart with the start clock and
 * frequency, one WriteSample per frame with a 1-based id, then WriteEnd with the last sample
 * clock. Samples come either from a timestamp list, shifted so the first lands at the start clock,
 * or from a constant frame duration. The header can be read back, and its start clock rewritten in
 * place to apply an offset.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SmartFrame.Modules.File.Video
{
    public static class VidFileHelper
    {
        /// <summary>
        /// The first positive AVI timestamp becomes the start clock, and the first video stream's
        /// frequency is used as the clock frequency.
        /// </summary>
        public static bool CreateVidFromAvi(string aviFilename, string vidFilename) {
            try { 
                AviParser.AviRiffParser avi = new AviParser.AviRiffParser();
                bool t = avi.AnalyzeTS(aviFilename);
                if (false == t) {
                    return false;
                }
                if (0 == avi.VideoStreamInfos.Count) {
                    return false;
                }
                long firstTS=0;
                List<long> timestamps = avi.VideoStreamInfos[0].Item3; 
                if(null != timestamps) {
                    for(int i=0;i<timestamps.Count;i++) {
                        if(0<timestamps[i]) {
                            firstTS=timestamps[i];
                            break;
                        }
                    }
                }
                CreateValidVidFile(vidFilename, firstTS,avi.VideoStreamInfos[0].Item1, timestamps);
                avi.VideoStreamInfos = null;
                return true;
            }catch(Exception exp) { }
            return false;
        }

        /// <summary>
        /// frameDuration is scaled by clockFrequency / 10,000,000, so it is read in 100 ns units:
        /// 400,000 at 90,000 Hz puts frame 1 at 3,600 ticks after the start. With frameCount 0 the
        /// end clock equals the start clock.
        /// </summary>
        public static bool CreateValidVidFile(string vidFilename, long startClock, long clockFrequency, long frameCount, long frameDuration) {
            try {
                using (System.IO.FileStream stream = System.IO.File.Create(vidFilename)) {
                    VidFileWriter vidWriter = new VidFileWriter(stream);
                    vidWriter.WriteStart(startClock, clockFrequency);
                    double pos=0;
                    for (long index = 0;index<frameCount;index++) {
                        pos = (double)index * frameDuration * clockFrequency / (double)10000000;
                        vidWriter.WriteSample(startClock + (long)pos, index+1);
                    }
                    vidWriter.WriteEnd(startClock+(long)pos, clockFrequency);
                    vidWriter = null;
                    return true;
                }
            }catch { }
            return false;
        }
        /// <summary>
        /// Each sample is startClock plus its timestamp's distance from the first one, raised to
        /// the previous sample when it would go back, and never below startClock. A zero first
        /// timestamp is replaced by startClock, so start 1,000 with [0, 1,500, 1,400] writes 1,000,
        /// 1,500 and 1,500. An empty or null list throws at timestamps[0] and returns false.
        /// </summary>
        public static bool CreateValidVidFile(string vidFilename, long startClock, long clockFrequency, List<long> timestamps) {
            try {
                using (System.IO.FileStream stream = System.IO.File.Create(vidFilename)) {
                    VidFileWriter vidWriter = new VidFileWriter(stream);
                    vidWriter.WriteStart(startClock, clockFrequency);
                    long firstTS = timestamps[0];
                    if (0 == firstTS) {
                        firstTS = startClock;
                    }
                    long endTS = 0;
                    long lastSavedTS = startClock;
                    for(int i=0;i<timestamps.Count;i++) {
                        endTS = startClock + (timestamps[i] - firstTS);
                        if(lastSavedTS>endTS) {
                            endTS = lastSavedTS;
                        }
                        vidWriter.WriteSample(endTS, i + 1);
                        lastSavedTS = endTS;
                    }
                    vidWriter.WriteEnd(endTS, clockFrequency);
                    vidWriter = null;
                    return true;
                }
            } catch { }
            return false;
        }

        /// <summary>
        /// Reads the first two little-endian Int64 values of the header; on failure the outputs
        /// keep 0 and 10,000,000.
        /// </summary>
        public static bool ReadClockAndFrequency(string vidFilename,out long startClock,out long clockFrequency) {
            startClock = 0;
            clockFrequency = 10000000;
            try { 
                using(System.IO.FileStream stream = System.IO.File.OpenRead(vidFilename)) {
                    using(System.IO.BinaryReader reader = new BinaryReader(stream)) {
                        startClock = reader.ReadInt64();
                        clockFrequency = reader.ReadInt64();
                        return true;
                    }
                }
            } catch { }
            return false;
        }

        /// <summary>
        /// Converts the millisecond offset to ticks with rounding, so 250 ms at 90,000 Hz adds
        /// 22,500. Only the first 8 bytes are overwritten: OpenWrite neither truncates nor moves
        /// past the start, so the frequency and samples stay as they were.
        /// </summary>
        public static bool SetOffset(string vidFilename, long offsetInMS) {
            if(ReadClockAndFrequency(vidFilename, out long startClock, out long clockFrequency)) {
                try { 
                    long newStart = startClock + (long)Math.Round((double)offsetInMS * clockFrequency / 1000.0);
                    using (System.IO.FileStream stream = System.IO.File.OpenWrite(vidFilename)) {
                        using(BinaryWriter writer = new BinaryWriter(stream)) {
                            writer.Write(newStart);
                            writer.BaseStream.Position = writer.BaseStream.Length;
                            return true;
                        }
                    }
                }catch { }
            }
            return false;
        }
    }
}
