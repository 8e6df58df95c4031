/*
 * Checks firmware loading through DownloadFile.Create and, for the XML and CBX formats, also
 * through the SmartFrame.Basic.DownloadFile constructor, expecting both to agree. The S-record
 * tests assert how records become blocks and which files are refused. The XML tests need the
 * schema beside the assemblies, so WriteXml writes one that accepts any content if none exists,
 * and Dispose removes it only when this instance wrote it. Each instance works in a fresh
 * temporary directory that Dispose deletes.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using SmartFrame.Basic.Download;
using Xunit;

namespace SmartFrame.Tests.Basics
{
    public class SRecTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        /// <summary>
        /// The schema the program installs beside its assemblies; here one that accepts any
        /// content, so the blocks' own checks decide.
        /// </summary>
        readonly string schema = Path.Combine(Path.GetDirectoryName(typeof(XMLFile).Assembly.Location), "xml_download_file_shema.xsd");
        /// <summary>
        /// Set only when this instance created the schema, so a schema that was already there is
        /// left in place.
        /// </summary>
        bool schemaWritten;

        public void Dispose()
        {
            Directory.Delete(dir, true);
            if (schemaWritten)
                File.Delete(schema);
        }

        string Write(params string[] lines)
        {
            string path = Path.Combine(dir, "firmware.srec");
            File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>
        /// An XML file with the blocks DE AD BE EF at 0x1000 and 01 02 at 0x2000, the second
        /// carrying the given MD5.
        /// </summary>
        string WriteXml(string secondMd5)
        {
            if (!File.Exists(schema))
            {
                File.WriteAllText(schema, "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:element name=\"download\"><xs:complexType><xs:sequence><xs:any processContents=\"skip\" minOccurs=\"0\" maxOccurs=\"unbounded\"/></xs:sequence></xs:complexType></xs:element></xs:schema>");
                schemaWritten = true;
            }
            string path = Path.Combine(dir, "firmware.xml");
            File.WriteAllText(path,
                "<download><pack address_bitwidth=\"32\" processor_type=\"dsp\"><block>1</block><block>2</block></pack>" +
                $"<hexblock id=\"1\" address=\"1000\" encryption=\"0\" data_length=\"4\" md5=\"{Md5(0xDE, 0xAD, 0xBE, 0xEF)}\">DE AD BE EF</hexblock>" +
                $"<hexblock id=\"2\" address=\"2000\" encryption=\"0\" data_length=\"2\" md5=\"{secondMd5}\">01 02</hexblock></download>");
            return path;
        }

        /// <summary>
        /// Gives uppercase hex with the dashes removed, the form written into the md5 attribute.
        /// </summary>
        static string Md5(params byte[] data) => BitConverter.ToString(MD5.Create().ComputeHash(data)).Replace("-", "");

        [Fact]
        public void XmlFirmwareWithABlockFailingItsMD5IsRefused()
        {
            // The hexblock addresses are hex, so "1000" and "2000" give 0x1000 and 0x2000.
            Assert.Equal(new uint[] { 0x1000, 0x2000 }, DownloadFile.Create(WriteXml(Md5(0x01, 0x02))).Blocks.Select(b => b.StartAddress));
            Assert.Equal(2, new SmartFrame.Basic.DownloadFile(WriteXml(Md5(0x01, 0x02))).Blocks.Count);

            // Data 01 02 checked against the MD5 of 01 03 must fail; Assert.Throws demands exactly
            // the type Exception, not a subclass.
            Assert.StartsWith("MD5 Check failed", Assert.Throws<Exception>(() => DownloadFile.Create(WriteXml(Md5(0x01, 0x03)))).Message);
            Assert.StartsWith("MD5 Check failed", Assert.Throws<Exception>(() => new SmartFrame.Basic.DownloadFile(WriteXml(Md5(0x01, 0x03)))).Message);
        }

        [Fact]
        public void CbxFirmwareWithoutAStartAddressIsRefused()
        {
            string path = Path.Combine(dir, "firmware.cbx");
            // Unlike the next test, there is no "$A8000," line, and both loaders refuse the file
            // with the same message.
            File.WriteAllLines(path, new[] { "CBX", "DE AD BE EF", "\u0003\u0003" });

            Assert.Equal("No start address found.", Assert.Throws<Exception>(() => DownloadFile.Create(path)).Message);
            Assert.Equal("No start address found.", Assert.Throws<Exception>(() => new SmartFrame.Basic.DownloadFile(path)).Message);
        }

        [Fact]
        public void CbxBlockKeepsItsDeclaredLength()
        {
            string path = Path.Combine(dir, "firmware.cbx");
            // The "%L3," line declares three bytes while four follow, and the block keeps the
            // declared 3.
            File.WriteAllLines(path, new[] { "CBX", "$A8000,", "%L3,", "DE AD BE EF", "\u0003\u0003" });

            Assert.Equal(3, DownloadFile.Create(path).Blocks.Single().NumberOfEncriptedBytes);
            Assert.Equal(3, new SmartFrame.Basic.DownloadFile(path).Blocks.Single().NumberOfEncriptedBytes);
        }

        [Fact]
        public void ReadsFirmwareIntoContiguousBlocks()
        {
            // A checksum is the ones' complement of the low byte of the byte sum:
            // 07+10+00+DE+AD+BE+EF is 0x34F, so B0. The S5 record counts the three data records,
            // and S9 names 0x1000.
            var file = DownloadFile.Create(Write("S00600004844521B", "S1071000DEADBEEFB0", "S10510040102E3", "S1062000AABBCCA8", "S5030003F9", "S9031000EC"));

            // 0x1004 equals 0x1000 + 4, so it continues the first block; 0x2000 leaves a gap and
            // opens a second one.
            Assert.Equal(new uint[] { 0x1000, 0x2000 }, file.Blocks.Select(b => b.StartAddress));
            Assert.Equal(new byte[] { 0xDE, 0xAD, 0xBE, 0xEF, 0x01, 0x02 }, file.Blocks[0].ByteData);
            Assert.Equal(new byte[] { 0xAA, 0xBB, 0xCC }, file.Blocks[1].ByteData);
            Assert.Equal(6, file.Blocks[0].NumberOfBytes);
        }

        /// <summary>
        /// The first line carries checksum B1 where B0 is correct; in the second case the S5 record
        /// declares four data records while only one is present.
        /// </summary>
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
            // 0x1000 lies below the end of the open block that starts at 0x1004, so it is not
            // merged backwards, and the blocks keep file order.
            var file = DownloadFile.Create(Write("S10510040102E3", "S1071000DEADBEEFB0", "S9031000EC"));

            Assert.Equal(new uint[] { 0x1004, 0x1000 }, file.Blocks.Select(b => b.StartAddress));
            Assert.Equal(new byte[] { 0x01, 0x02 }, file.Blocks[0].ByteData);
            Assert.Equal(new byte[] { 0xDE, 0xAD, 0xBE, 0xEF }, file.Blocks[1].ByteData);
        }
    }
}
