/*
 * Tests the firmware-download and telegram helpers directly, without a master. HexParser reads
 * text built by TestHex through the Parse helper, and CommBuffer_t judges raw answer bytes.
 * Request_t is signalled before it is waited on, and CRC is checked for its residue property.
 * BlobT writes a binary file out as hex, which Parse reads back with checking off. Only
 * BlobRoundTripsThroughHex touches the file system, in a fresh temp directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolvoTra.Common.FirmwareDownload;
using SolvoTra.SerialInterface;
using Xunit;

namespace SolvoTra.Tests.Core
{
    public class CommunicationCoreTests
    {
        /// <summary>
        /// Wraps the text as ASCII in a stream so HexParser reads it as it would a file.
        /// withoutChecking is passed straight through, and the refusal tests below expect a bad
        /// image to come back as an exception from ParseHexFile.
        /// </summary>
        static HexParser Parse(string hex, bool withoutChecking = false)
        {
            var parser = new HexParser();
            parser.ParseHexFile(new StreamReader(new MemoryStream(System.Text.Encoding.ASCII.GetBytes(hex))), withoutChecking);
            return parser;
        }

        [Fact]
        public void HexParserReadsAMasterImage()
        {
            var image = Parse(TestHex.MasterImage());
            Assert.True(image.Valid);
            Assert.Equal(HexParser.E_FIRMWARETYPE_t.E_IOL4PMASTER, image.FirmwareType);
            // 123 comes from the ASCII digits '1', '2', '3' that TestHex puts at the start of row
            // 0, and "V1.0" comes from row 2.
            Assert.Equal(123, image.FirmwareRevision);
            Assert.Equal("V1.0", image.FirmwareMasterRevision);
            Assert.Equal(4, image.DataRows.Count);
            // Four 16-byte rows give 64 bytes.
            Assert.Equal(64u, image.Size);
        }

        [Fact]
        public void HexParserRefusesBrokenImages()
        {
            var lines = TestHex.MasterImage().Split(Environment.NewLine);
            var badChecksum = lines.ToArray();
            // Row 1's real checksum is 0xA4: 0x10 count + 0x10 address low byte + 0x3C end word =
            // 0x5C, and 0x100 - 0x5C = 0xA4. So "00" fails the line check.
            badChecksum[1] = badChecksum[1].Substring(0, badChecksum[1].Length - 2) + "00";
            Assert.Throws<ArgumentException>(() => Parse(string.Join(Environment.NewLine, badChecksum)));
            // a changed data word breaks the image CRC, with a correct line checksum
            var row = new byte[16]; row[0] = 0x55;
            var badCrc = lines.ToArray();
            // Rewriting row 3 also zeroes bytes 12..15, where MasterImage stored the XOR
            // complement word.
            badCrc[3] = TestHex.Line(0x30, 0, row);
            Assert.Throws<ArgumentException>(() => Parse(string.Join(Environment.NewLine, badCrc)));
            // a record cut after its type is refused by the record class too
            Assert.ThrowsAny<Exception>(() => new HEXData(lines[3].Substring(0, 9)));
        }

        [Theory]
        [InlineData(new byte[] { 0x05, 0x04, 0x11, 0x10 }, true)]
        [InlineData(new byte[] { 0x05, 0x04, 0x11, 0x11 }, false)]   // wrong checksum
        [InlineData(new byte[] { 0x05, 0x06, 0x11, 0x10 }, false)]   // incomplete
        [InlineData(new byte[] { 0x00, 0x00, 0x00, 0x00 }, false)]   // no length
        public void CommBufferChecksAnswerFraming(byte[] answer, bool accepted)
        {
            // Each row ends in the XOR of the bytes before it, e.g. 0x05 ^ 0x04 ^ 0x11 = 0x10.
            // Byte 1 gives the length, so 0x06 claims six bytes where only four arrived.
            var buffer = new CommBuffer_t { isAnswerReceived = true };
            buffer.answerBuffer.AddRange(answer);
            Assert.Equal(accepted, buffer.crcCheck());
        }

        [Fact]
        public void CommBufferReadsExtendedLength()
        {
            var telegram = new byte[300];
            // With byte 1 at 0x01, bytes 2..3 carry the length high byte first: 0x012C = 300,
            // which numOfBytes must report.
            telegram[0] = 0x0B; telegram[1] = 0x01; telegram[2] = 0x01; telegram[3] = 0x2C;
            for (int i = 4; i < 299; i++) telegram[i] = (byte)i;
            // The last byte is the XOR of all 299 bytes before it, the same rule the short cases
            // follow.
            telegram[299] = telegram.Take(299).Aggregate((byte)0, (a, b) => (byte)(a ^ b));
            var buffer = new CommBuffer_t { isAnswerReceived = true };
            buffer.answerBuffer.AddRange(telegram);
            Assert.True(buffer.crcCheck());
            Assert.Equal(300, buffer.numOfBytes);
        }

        [Fact]
        public void AnAnswerThatCameBeforeTheWaitIsNotLost()
        {
            var request = new Request_t(new byte[] { 0x0C, 0x04, 0x01, 0x09 }, true, 1000);
            // Set runs before Wait, so Wait must see the already-signalled state instead of
            // blocking for a later signal.
            request.Set();
            Assert.True(request.Wait());
        }

        [Fact]
        public void CrcOfDataWithItsCrcAppendedIsConstant()
        {
            // Appends the CRC's bytes to the data in BitConverter order and takes the CRC again.
            // The assert below expects the same value for two unrelated inputs.
            uint Residue(byte[] data)
            {
                var list = data.ToList();
                list.AddRange(BitConverter.GetBytes(CRC.CalculateCRC(data.ToList())));
                return CRC.CalculateCRC(list);
            }
            Assert.NotEqual(CRC.CalculateCRC(new List<byte> { 1, 2, 3 }), CRC.CalculateCRC(new List<byte> { 1, 2, 4 }));
            Assert.Equal(Residue(new byte[] { 1, 2, 3 }), Residue(new byte[] { 0xAA, 0x55, 0x00, 0xFF, 0x10 }));
        }

        [Fact]
        public void BlobRoundTripsThroughHex()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            // The 37 bytes of i*7, wrapped to a byte, give a length that is not a multiple of 16.
            var data = Enumerable.Range(0, 37).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(Path.Combine(dir, "image.bin"), data);
            var blob = new BlobT(new System.Xml.XmlDocument { InnerXml = "<BLOB fileName=\"image.bin\"/>" }.DocumentElement);
            // ParseData resolves the element's fileName against the given directory and fills
            // BlobData.
            blob.ParseData(dir);
            Assert.Equal(data, blob.BlobData);
            blob.SaveBLOBData(Path.Combine(dir, "image.hex"));
            // The hex is read back with checking off, and the rows' bytes, joined in order, must
            // give the original data.
            var parsed = Parse(File.ReadAllText(Path.Combine(dir, "image.hex")), true);
            Assert.Equal(data, parsed.DataRows.SelectMany(r => r.Databytes));
        }
    }
}
