/*
 * Builds a .vid clock file for an AVI recording by mapping each AVI frame timestamp onto the
 * timing of a DRX recording. CreateTSFromDrx reads the DRX file into ascending (Key, Value) pairs
 * taken from one stream. CreateTSFromAvi supplies the frame timestamps either from a JSON .sync
 * sidecar or from the AVI itself. CreateVidFromDrxAvi then walks the frames against the pairs and
 * hands the result to VidFileHelper.CreateValidVidFile. Every public method reports failure,
 * including exceptions, as false rather than throwing.
 */
using Newtonsoft.Json;
using SmartFrame.Modules.File;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SmartFrame.Modules.File.Video
{
    public static class DrxVidFileHelper
    {
        /// <summary>
        /// Returns false if either source fails to load or any step throws, for example the foreach
        /// below on a null aviTimes list.
        /// </summary>
        public static bool CreateVidFromDrxAvi(string drxFilename, string aviFilename, string vidFilename) {
            try { 
                bool drxValid = CreateTSFromDrx(drxFilename, out long drxClock, out long drxFrequency, out List<KeyValuePair<ulong, ulong>> ntp2ts);
                if(false == drxValid) {
                    return false;
                }

                bool aviValid = CreateTSFromAvi(aviFilename, out long aviFrequency, out long aviDuration, out List<long> aviTimes);
                if(false == aviValid) {
                    return false;
                }
                // Holds the first positive AVI timestamp; later it becomes the running maximum in
                // the frame loop.
                long aviMaxTS = 0;
                for(int i = 0; null!=aviTimes && i<aviTimes.Count; i++) {
                    if(0<aviTimes[i]) {
                        aviMaxTS = aviTimes[i];
                        break;
                    }
                }
                // Takes Key and Value of the first pair whose Value is positive; both stay 0 if
                // there is none.
                long drxTS=0,drxNTP=0;
                for(int i=0;null!=ntp2ts && i<ntp2ts.Count;i++) {
                    if(0<ntp2ts[i].Value) {
                        drxTS = (long)ntp2ts[i].Key;
                        drxNTP = (long)ntp2ts[i].Value;
                        break;
                    }
                }
                // The start clock is that Value shifted by the distance between its Key and the
                // first AVI timestamp, read as microseconds and scaled to the DRX frequency.
                // Example: Key 5,000,000, first AVI timestamp 3,000,000 and frequency 90,000 give
                // a difference of 2,000,000, which is 180,000 ticks, so the start lands 180,000
                // below the Value.
                long vidStartClock = drxNTP;
                if (drxTS > aviMaxTS) {
                    long tdiff = drxTS - aviMaxTS;
                    vidStartClock -= us2Clock(tdiff, drxFrequency);
                } else { 
                    long tdiff = aviMaxTS - drxTS;
                    vidStartClock += us2Clock(tdiff, drxFrequency);
                }
                int startOffset = 0;
                List<long> ts = new List<long>();
                long last_drxNTP = 0;
                // Each frame adds exactly one entry to ts, so ts stays index-aligned with aviTimes
                // and the .vid sample ids follow AVI frame order.
                foreach(long aviTS in aviTimes) {
                    long drxNtp;
                    // Only a timestamp above the running maximum triggers a new lookup; a repeated
                    // or earlier one reuses the last mapped value. Before anything has been mapped
                    // (last_drxNTP still 0), such frames are looked up at the current maximum
                    // instead.
                    if(aviTS > aviMaxTS) {
                        drxNtp = aviTS;
                        aviMaxTS = aviTS;
                    } else { 
                        drxNtp = aviMaxTS;
                        if(0 != last_drxNTP) {
                            ts.Add(last_drxNTP);
                            continue;
                        }
                    }

                    // Finds the first pair whose Key exceeds the target and takes its Value; 0 is
                    // added when no such pair remains. Because Keys ascend strictly and targets
                    // never decrease, the scan resumes at startOffset instead of index 0, keeping
                    // the total work linear.
                    long curDRXNTP = 0;
                    for (int i = startOffset; i < ntp2ts.Count; i++) {
                        if ((long)ntp2ts[i].Key > drxNtp) {
                            startOffset = i;
                            curDRXNTP = (long)ntp2ts[i].Value;
                            break;
                        }
                    }
                    ts.Add(curDRXNTP);
                    // A zero result does not replace the last mapped value, so later repeated
                    // frames still reuse the last nonzero one.
                    if (0 != curDRXNTP) {
                        last_drxNTP = curDRXNTP;
                    }
                }
                VidFileHelper.CreateValidVidFile(vidFilename, vidStartClock, drxFrequency, ts);
                return true;
            } catch(Exception exp) {

            }
            return false;
        }

        /// <summary>
        /// Converts a microsecond difference to ticks of the given clock, truncating toward zero;
        /// 1,500 us at 90,000 Hz gives 135.
        /// </summary>
        private static long us2Clock(long usDiff,long destClockFrequency) {
            return (usDiff * destClockFrequency) / 1000000;
        }

        /// <summary>
        /// The sidecar at aviFilename + ".sync" takes priority; otherwise the first video stream
        /// reported by AviRiffParser supplies frequency, duration and timestamps, and false is
        /// returned when parsing fails or no video stream is found.
        /// </summary>
        public static bool CreateTSFromAvi(string aviFilename, out long clockFrequency,out long duration, out List<long> ts) {
            string sync_filename = aviFilename + ".sync";
            if (System.IO.File.Exists(sync_filename)) {
                return CreateTSFromAviSync(sync_filename, out clockFrequency, out duration, out ts);
            }
            clockFrequency = 0;
            duration = 0;
            ts = null;
            try {
                AviParser.AviRiffParser avi = new AviParser.AviRiffParser();
                if(false == avi.AnalyzeTS(aviFilename)) {
                    return false;
                }
                if(0 == avi.VideoStreamInfos.Count) {
                    return false;
                }
                clockFrequency = avi.VideoStreamInfos[0].Item1;
                duration = avi.VideoStreamInfos[0].Item2;
                ts = avi.VideoStreamInfos[0].Item3;
                return true;
            } catch(Exception exp) {

            }
            return false;
        }

        private static bool CreateTSFromAviSync(string aviSyncFile, out long clockFrequency, out long duration, out List<long> ts) {
            clockFrequency = 0;
            duration = 0;
            ts = null;
            try {
                // LoadAviSync returns null on a read or parse error; the property access on null
                // then throws into the catch, giving false.
                AviSyncList list = LoadAviSync(aviSyncFile);
                clockFrequency = list.SampleClock;
                duration = list.SampleDuration;
                ts = list.Timestamps;
                return true;
            }catch(Exception exp) { }
            return false;
        }


        /// <summary>
        /// One sync entry: a frame number and its timestamp, read from the frame and ntp_unix_ts
        /// values of a parsed JSON object.
        /// </summary>
        private class AviSyncTS{ 
            public int frame { get; set; }
            public long ntp_unix_ts { get; set; }

            /// <summary>
            /// Returns false when either field is missing or not convertible, which lets the caller
            /// drop that entry.
            /// </summary>
            public bool Deserialize(object obj) {
                try { 
                    dynamic json = obj;
                    frame = (int)Convert.ToInt32(json.frame.Value);
                    ntp_unix_ts = (long)Convert.ToInt64(json.ntp_unix_ts.Value);
                    return true;
                } catch(Exception exp) {}
                return false;
            }
        }
        private class AviSyncList {
            public List<AviSyncTS> sync_sample { get; set; } = new List<AviSyncTS>();

            /// <summary>
            /// Timestamps are treated as ticks of a 1,000,000 Hz clock; an empty list reports 1
            /// instead.
            /// </summary>
            public long SampleClock {
                get {
                    if(1 > sync_sample.Count) {
                        return 1;
                    }
                    return 1000000;
                }
            }
            /// <summary>
            /// Mean spacing, computed as the span from first to last timestamp divided by the
            /// sample count; samples at 0, 40,000 and 80,000 give 80,000 / 3 = 26,666.
            /// </summary>
            public long SampleDuration { get {
                    if (1 > sync_sample.Count) {
                        return 1;
                    }
                    return (sync_sample[sync_sample.Count-1].ntp_unix_ts - sync_sample[0].ntp_unix_ts) / sync_sample.Count;
                }
            }
            /// <summary>
            /// Cache built from sync_sample on first read; setting it to null forces a rebuild on
            /// the next read.
            /// </summary>
            private List<long> _Timestamps = null;
            public List<long> Timestamps {
                get {
                    if (null == _Timestamps) {
                        _Timestamps = new List<long>();
                        foreach (var item in sync_sample) {
                            _Timestamps.Add(item.ntp_unix_ts);
                        }
                    }
                    return _Timestamps;
                }
                internal set { _Timestamps = value; }
            }

            /// <summary>
            /// Clears the cache, then enumerates the parsed JSON root and keeps only entries that
            /// deserialize; invalid entries are skipped without failing the list.
            /// </summary>
            public bool Deserialize(object obj) {
                try {
                    Timestamps = null;
                    dynamic json = obj;
                    foreach (dynamic item in json) {
                        AviSyncTS sync = new AviSyncTS();
                        if (sync.Deserialize(item)) {
                            sync_sample.Add(sync);
                        }
                    }
                    return true;
                } catch(Exception exp) { }
                    return false;
            }

        }

        /// <summary>
        /// Parses the whole file with Newtonsoft.Json into a dynamic token tree; the list is
        /// returned regardless of what Deserialize reports.
        /// </summary>
        private static AviSyncList LoadAviSync(string path) {
            try {
                dynamic json = JsonConvert.DeserializeObject<object>(System.IO.File.ReadAllText(path));
                AviSyncList list = new AviSyncList();
                list.Deserialize(json);
                return list;
            } catch(Exception exp) { 
            }
            return null;
        }

        /// <summary>
        /// Collects (Key, Value) pairs from the DRX chunks, Key and Value being the second and
        /// third outputs of DRXFileReader.GetChunkInfo, and reports the header's TimeStamp and
        /// TimeStampFrequency as clock and clockFrequency. Any chunk read failure or exception
        /// returns false with ntp2ts left null.
        /// </summary>
        public static bool CreateTSFromDrx(string filename,out long clock,out long clockFrequency,out List<KeyValuePair<ulong,ulong>> ntp2ts) {
            clock = 0;
            clockFrequency = 1;
            ntp2ts = null;
            try { 
                List<KeyValuePair<UInt64, UInt64>> list = new List<KeyValuePair<UInt64, UInt64>>();
                UInt64 lastNTP = 0;
                int skipCount = 0;
                UInt32 videoStreamID = 0;
                using (System.IO.FileStream stream=new System.IO.FileStream(filename,System.IO.FileMode.Open,System.IO.FileAccess.Read,System.IO.FileShare.Read)) { 
                    DRXFileReader reader = new DRXFileReader();
                    bool t = reader.Open(stream);
                    if (false == t) {
                        return false;
                    }
                    reader.SetChunkPos(0);
                    var header = reader.Header;
                    clock = reader.Header.TimeStamp;
                    clockFrequency = (long)reader.Header.TimeStampFrequency;
                    while (false == reader.IsEOF) {
                        DRXFileReader.DrxChunk chunk = new DRXFileReader.DrxChunk();
                        if (false == reader.ReadChunk(ref chunk)) {
                            return false;
                        }
                        UInt32 streamID;UInt64 ntp;UInt64 ts;
                        bool isValid = DRXFileReader.GetChunkInfo(chunk, out streamID, out ntp, out ts);
                        if (isValid) {
                            // The first valid chunk with a nonzero stream id fixes the stream;
                            // chunks from other streams are skipped.
                            if (0 == videoStreamID && 0 != streamID) {
                                videoStreamID = streamID;
                            }
                            if (videoStreamID == streamID) {
                                // Keeping only strictly increasing Keys gives the ascending order
                                // that the resumable lookup in CreateVidFromDrxAvi depends on;
                                // repeats and regressions are counted in skipCount.
                                if (lastNTP < ntp) {
                                    lastNTP = ntp;
                                    list.Add(new KeyValuePair<ulong, ulong>(ntp, ts));
                                } else { 
                                    skipCount++;
                                }
                            } else { 
                                skipCount++;
                            }
                        } else { 
                            skipCount++;
                        }
                    }
                }
                ntp2ts = list;
                return true;
            }catch(Exception exp) {
            }
            return false;
        }
    }
}
