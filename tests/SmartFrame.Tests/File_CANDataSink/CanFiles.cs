/*
 * Builds CAN and port items, records them through the recorder's input pin, and parses the two
 * file layouts back into plain records and chunks for the recorder tests. Frame and Port fill
 * items from byte lists. Record walks the recorder through its states, and Push feeds items one at
 * a time. ReadDr2 and ReadDrx each read with a BinaryReader until the stream position reaches the
 * file length.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.Basic;
using SmartFrame.Tests.File_RawDataSink;
using Xunit;

namespace SmartFrame.Tests.File_CANDataSink
{
    /// <summary>
    /// CAN frames, the CAN recorder driven through its pins, and readers of the two layouts it
    /// writes: .dr2 (Int64 clock frequency, Int64 start time, then 40-byte records) and .drx (a
    /// 48-byte FileDescriptor, then chunks of a 16-byte ChunkDescriptor and the item's archive).
    /// </summary>
    static class CanFiles
    {
        /// <summary>
        /// One 40-byte .dr2 record; the UInt32 after the return value and the Int32 after the data
        /// are not kept.
        /// </summary>
        public class Dr2Record
        {
            public int ReadReturnValue, CAN, DataLength;
            public uint Ident;
            public byte[] Data;
            public long HostTime;
        }

        /// <summary>
        /// One .drx chunk: its file position, its header fields and the item its archive was read
        /// into.
        /// </summary>
        public class Chunk
        {
            public long Position;
            public int OffsetPreviousChunk, PayloadSize;
            public byte Magic, Type, Version;
            public SFDataItem Item;
        }

        /// <summary>
        /// The type argument picks the item class; every frame built here has ReadReturnValue 1,
        /// the value the .dr2 test finds. The data is copied into the frame's own Data array, so it
        /// must fit there.
        /// </summary>
        public static T Frame<T>(int can, uint ident, long hostTime, params byte[] data) where T : CANData, new()
        {
            T frame = new T { CAN = can, Ident = ident, HostTime = hostTime, ReadReturnValue = 1 };
            frame.DataLength = data.Length;
            data.CopyTo(frame.Data, 0);
            return frame;
        }

        public static PortDataItem Port(int can, uint portID, long hostTime, params byte[] data)
        {
            // The port item is made for exactly the data's length.
            PortDataItem port = new PortDataItem(data.Length) { CAN = can, PortID = portID, HostTime = hostTime };
            data.CopyTo(port.Data, 0);
            return port;
        }

        /// <summary>
        /// Pre-record, record, the items one after another as the input pin delivers them, stop.
        /// </summary>
        public static void Record(FileSinkModule sink, IEnumerable<SFDataItem> items)
        {
            // Each call waits for the state it leads to before the next call is made.
            Assert.True(sink.PreRecord());
            Umrr2.Until(() => sink.RecordState == RecordStates.PreRecordDone);
            sink.StartRecord();
            Umrr2.Until(() => sink.RecordState == RecordStates.RecordLoop);
            Push(sink, items);
            sink.StopRecord();
            Umrr2.Until(() => sink.RecordState == RecordStates.Closed);
        }

        public static void Push(FileSinkModule sink, IEnumerable<SFDataItem> items)
        {
            // Pin 0 is the input; a fresh source wired to its OnNewDataEvent delivers the items.
            TDataSink<SFDataItem> input = (TDataSink<SFDataItem>)sink.DataInterfaces[0];
            TDataSource<SFDataItem> source = new TDataSource<SFDataItem>();
            source.NewDataEvent += input.OnNewDataEvent;
            foreach (SFDataItem item in items)
            {
                source.InsertData(item);
                // Polls until GetData on the input returns false before the next item goes in;
                // Until fails the test after 5 s.
                Umrr2.Until(() => !input.GetData());
            }
            // A final 50 ms pause follows the last item.
            Thread.Sleep(50);
        }

        public static List<Dr2Record> ReadDr2(string path, out long frequency, out long start)
        {
            List<Dr2Record> records = new List<Dr2Record>();
            using (BinaryReader r = new BinaryReader(File.OpenRead(path)))
            {
                // A 16-byte header: the clock frequency, then the start time.
                frequency = r.ReadInt64();
                start = r.ReadInt64();
                // Records follow to the end of the file; a record cut short makes BinaryReader
                // throw.
                while (r.BaseStream.Position < r.BaseStream.Length)
                {
                    Dr2Record record = new Dr2Record { ReadReturnValue = r.ReadInt32() };
                    r.ReadUInt32();
                    record.CAN = r.ReadInt32();
                    record.Ident = r.ReadUInt32();
                    record.DataLength = r.ReadInt32();
                    record.Data = r.ReadBytes(8);
                    // The Int32 after the data must be zero in every record.
                    Assert.Equal(0, r.ReadInt32());
                    record.HostTime = r.ReadInt64();
                    records.Add(record);
                }
            }
            return records;
        }

        public static List<Chunk> ReadDrx(string path, out FileDescriptor descriptor)
        {
            List<Chunk> chunks = new List<Chunk>();
            using (BinaryReader r = new BinaryReader(File.OpenRead(path)))
            {
                // A UInt32, two bytes, a UInt16 and four Int64 values are read, 40 bytes in all.
                descriptor = new FileDescriptor
                {
                    FileType = r.ReadUInt32(), MajorVersion = r.ReadByte(), MinorVersion = r.ReadByte(), Reserve = r.ReadUInt16(),
                    FileTime = r.ReadInt64(), TimeStamp = r.ReadInt64(), TimeStampFrequency = r.ReadInt64(), FilePositionOfLastChunk = r.ReadInt64(),
                };
                // The reader then moves to FileDescriptor.SizeOf, past anything the descriptor
                // holds beyond those 40 bytes.
                r.BaseStream.Position = FileDescriptor.SizeOf;
                while (r.BaseStream.Position < r.BaseStream.Length)
                {
                    // The 16-byte chunk header: an Int32 back offset, three bytes, a skipped byte,
                    // an Int32 payload size, a skipped UInt16 and a UInt16 payload offset.
                    Chunk chunk = new Chunk { Position = r.BaseStream.Position, OffsetPreviousChunk = r.ReadInt32(), Magic = r.ReadByte(), Type = r.ReadByte(), Version = r.ReadByte() };
                    r.ReadByte();
                    chunk.PayloadSize = r.ReadInt32();
                    r.ReadUInt16();
                    int payloadOffset = r.ReadUInt16();
                    // The payload offset counts from the end of the header; with 0, the archive
                    // starts right after it.
                    r.BaseStream.Position += payloadOffset;
                    // Types 1 and 2 map to CAN and CAN FD items, and every other type to a port
                    // item.
                    chunk.Item = chunk.Type == 1 ? new CANData(0) : chunk.Type == 2 ? new CANFDData(0) : (SFDataItem)new PortDataItem();
                    // The next chunk is read from where ReadArchive stops, so PayloadSize is only
                    // reported and never used to move on.
                    chunk.Item.ReadArchive(r);
                    chunks.Add(chunk);
                }
            }
            return chunks;
        }
    }
}
