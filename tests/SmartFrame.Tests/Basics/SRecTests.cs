using System;
using System.IO;
using System.Linq;
using SmartFrame.Basic.Download;
using Xunit;

namespace SmartFrame.Tests.Basics
{
    public class SRecTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose() => Directory.Delete(dir, true);

        string Write(params string[] lines)
        {
            string path = Path.Combine(dir, "firmware.srec");
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void ReadsFirmwareIntoContiguousBlocks()
        {
            // The record at 0x1004 continues the block that ends there, and 0x2000 starts a new
            // block. The S5 record counts the three data records.
            var file = DownloadFile.Create(Write("S00600004844521B", "S1071000DEADBEEFB0", "S10510040102E3", "S1062000AABBCCA8", "S5030003F9", "S9031000EC"));

            Assert.Equal(new uint[] { 0x1000, 0x2000 }, file.Blocks.Select(b => b.StartAddress));
            Assert.Equal(new byte[] { 0xDE, 0xAD, 0xBE, 0xEF, 0x01, 0x02 }, file.Blocks[0].ByteData);
            Assert.Equal(new byte[] { 0xAA, 0xBB, 0xCC }, file.Blocks[1].ByteData);
            Assert.Equal(6, file.Blocks[0].NumberOfBytes);
        }

        [Theory]
        [InlineData("S1071000DEADBEEFB1")]
        [InlineData("S1071000DEADBEEFB0", "S5030004F8")]
        public void RejectsBadChecksumsAndMissingRecords(params string[] lines)
        {
            Assert.Throws<InvalidDataException>(() => DownloadFile.Create(Write(lines)));
        }

        [Fact]
        public void RecordsBelowTheBlockEndStartTheirOwnBlock()
        {
            // Blocks keep file order. A record below the current block's end is not merged into
            // it.
            var file = DownloadFile.Create(Write("S10510040102E3", "S1071000DEADBEEFB0", "S9031000EC"));

            Assert.Equal(new uint[] { 0x1004, 0x1000 }, file.Blocks.Select(b => b.StartAddress));
            Assert.Equal(new byte[] { 0x01, 0x02 }, file.Blocks[0].ByteData);
            Assert.Equal(new byte[] { 0xDE, 0xAD, 0xBE, 0xEF }, file.Blocks[1].ByteData);
        }
    }
}
