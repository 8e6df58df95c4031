/*
 * A value type holding five Int64 positions and timestamps plus five raw byte arrays for one file,
 * with only a constructor that fills every field.
 */
using System;

namespace SmartFrame.Modules.View.FileSplitter
{
    public struct File
    {
        public Int64 LastChunkPostion;
        public Int64 FirstTimeStamp;   
        public Int64 LastTimeStamp;     
        public Int64 StartPos;
        public Int64 EndPos;
        /// <summary>
        /// Since File is a struct, copying it copies these array references rather than the arrays,
        /// so every copy shares the same byte contents.
        /// </summary>
        public byte[] FileDescriptor;
        public byte[] HeaderTimeStamp;
        public byte[] TimingClockFrequency;
        public byte[] MetadDataBlok;
        public byte[] MetadDataBlokCycleDiscriptor;

        /// <summary>
        /// Parameter order differs from field order, with positions before timestamps and
        /// lastChunkPostion last among the Int64s; arrays are stored as passed, not cloned.
        /// </summary>
        public File(byte[] fileDescriptor, Int64 startPos, Int64 endPos, 
                    Int64 firstTimeStamp, Int64 lastTimeStamp, Int64 lastChunkPostion,
                    byte[] headerTimeStamp, byte[] timeClockFrequency, byte[] metadDataBlok,
                    byte[] metadDataBlokCycleDiscriptor)
        {
            this.LastChunkPostion = lastChunkPostion;
            this.FirstTimeStamp = firstTimeStamp;
            this.LastTimeStamp = lastTimeStamp;
            this.FileDescriptor = fileDescriptor;
            this.StartPos = startPos;
            this.EndPos = endPos;
            this.HeaderTimeStamp = headerTimeStamp;
            this.TimingClockFrequency = timeClockFrequency;
            this.MetadDataBlok = metadDataBlok;
            this.MetadDataBlokCycleDiscriptor = metadDataBlokCycleDiscriptor;
        }     
    }
}
