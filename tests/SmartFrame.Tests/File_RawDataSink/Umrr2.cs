using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using SmartFrame.App;
using SmartFrame.App.Manager;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using SmartFrame.App.Settings.Module;
using SmartFrame.Modules.DataPro.UMRR;
using Xunit;

namespace SmartFrame.Tests.File_RawDataSink
{
    /// <summary>
    /// Raw data blocks, the recorder and player modules as the module manager creates them, and a
    /// reader of the .umrr2 layout: header (Int32 major, Int32 minor, Int64 time), then cycles of
    /// a UInt32 selector, blocks (Int64 time stamp, Int64 frequency, UInt32 size, UInt32 sensor ID,
    /// payload) and a UInt32 cycle size.
    /// </summary>
    static class Umrr2
    {
        public const long Freq = 1000000;
        public const long T0 = 50000000;

        public class Block
        {
            public long TimeStamp, Frequency;
            public uint SensorID;
            public byte[] Payload;
        }

        public class Cycle
        {
            public uint Selector, Size;
            public List<Block> Blocks = new List<Block>();
        }

        public static DETECTION_INPUT Input(uint sensorID, long timeStamp, params ushort[] words)
        {
            return new DETECTION_INPUT
            {
                s_datablock_descriptor = new _DATABLOCK_DESCRIPTOR { timestamp_value = timeStamp, timestamp_frequency = Freq, blocksize = (uint)words.Length * 2, sensorID = sensorID },
                u16_datablock = words,
            };
        }

        /// <summary>
        /// Two sensors (IDs 0 and 1) per cycle, cycles 50 ms apart, 8 payload words each.
        /// </summary>
        public static List<DETECTION_INPUT> TwoSensorCycles(int cycles)
        {
            List<DETECTION_INPUT> blocks = new List<DETECTION_INPUT>();
            for (int c = 0; c < cycles; c++)
            {
                for (uint sensor = 0; sensor < 2; sensor++)
                {
                    ushort[] words = new ushort[8];
                    for (int i = 0; i < words.Length; i++)
                    {
                        words[i] = (ushort)(c * 256 + sensor * 16 + i);
                    }
                    blocks.Add(Input(sensor, T0 + c * 50000 + sensor * 40000, words));
                }
            }
            return blocks;
        }

        /// <summary>
        /// The modules Create made, for the tests' Dispose: a player's worker runs until its module goes
        /// (under xunit's context the test would wait for it, so it starts under none).
        /// </summary>
        static readonly List<SmartFrameModule> created = new List<SmartFrameModule>();

        public static T Create<T>(ModuleSettings settings) where T : SmartFrameModule
        {
            SynchronizationContext.SetSynchronizationContext(null);
            Program.IsHeadless = true;
            ErrorManager.IsHeadless = true;
            ModuleManager.Instance.LoadModuleAssemblies(Path.GetDirectoryName(typeof(Modules.File.RawDataSink.File_RawDataSink).Assembly.Location));
            T module = (T)ModuleManager.Instance.CreateModule(settings);
            created.Add(module);
            module.InitModulePrerequisite();
            module.InitModule();
            return module;
        }

        public static void DisposeCreated()
        {
            created.ForEach(m => m.Dispose());
            created.Clear();
        }

        public static void Until(Func<bool> condition, int timeoutMs = 5000)
        {
            for (int waited = 0; !condition() && waited < timeoutMs; waited += 10)
            {
                Thread.Sleep(10);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// Records the blocks through the recorder's input pin: pre-record, record, the blocks
        /// one after another as the pin delivers them, stop.
        /// </summary>
        public static void Record(FileSinkModule sink, IEnumerable<DETECTION_INPUT> blocks)
        {
            TDataSource<DETECTION_INPUT> source = new TDataSource<DETECTION_INPUT>();
            TDataSink<DETECTION_INPUT> input = (TDataSink<DETECTION_INPUT>)sink.DataInterfaces[0];
            source.NewDataEvent += input.OnNewDataEvent;
            Assert.True(sink.PreRecord());
            Until(() => sink.RecordState == RecordStates.PreRecordDone);
            sink.StartRecord();
            Until(() => sink.RecordState == RecordStates.RecordLoop);
            Push(source, input, blocks);
            sink.StopRecord();
            Until(() => sink.RecordState == RecordStates.Closed);
        }

        public static void Push(TDataSource<DETECTION_INPUT> source, TDataSink<DETECTION_INPUT> input, IEnumerable<DETECTION_INPUT> blocks)
        {
            foreach (DETECTION_INPUT block in blocks)
            {
                source.InsertData(block);
                Until(() => !input.GetData());
            }
            Thread.Sleep(50);
        }

        public static string TempFile(string name)
        {
            string path = Path.Combine(Path.GetTempPath(), "rawdata_" + Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        public static List<Cycle> Read(string path, out int major)
        {
            List<Cycle> cycles = new List<Cycle>();
            using (BinaryReader r = new BinaryReader(File.OpenRead(path)))
            {
                major = r.ReadInt32();
                r.ReadInt32();
                r.ReadInt64();
                while (r.BaseStream.Position < r.BaseStream.Length)
                {
                    long start = r.BaseStream.Position;
                    Cycle cycle = new Cycle { Selector = r.ReadUInt32() };
                    // Blocks follow until the position where the cycle size field closes the cycle.
                    while (true)
                    {
                        long pos = r.BaseStream.Position;
                        uint size = r.ReadUInt32();
                        if (pos + 4 - start == size)
                        {
                            cycle.Size = size;
                            break;
                        }
                        r.BaseStream.Position = pos;
                        Block block = new Block { TimeStamp = r.ReadInt64(), Frequency = r.ReadInt64() };
                        int blockSize = (int)r.ReadUInt32();
                        block.SensorID = r.ReadUInt32();
                        block.Payload = r.ReadBytes(blockSize);
                        cycle.Blocks.Add(block);
                    }
                    cycles.Add(cycle);
                }
            }
            return cycles;
        }

        public static byte[] Bytes(DETECTION_INPUT input)
        {
            byte[] bytes = new byte[input.s_datablock_descriptor.blocksize];
            Buffer.BlockCopy(input.u16_datablock, 0, bytes, 0, bytes.Length);
            return bytes;
        }
    }
}
