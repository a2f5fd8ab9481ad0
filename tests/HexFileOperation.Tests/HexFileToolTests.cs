/*
 * xUnit tests that write small Intel HEX files into a temporary folder, load them with
 * HexFileTool, and compare BinContent, HexContent and any written .bin file with expected bytes.
 * Record builds each line and its checksum on its own. The Load helper fails a test at once if
 * loading does not succeed.
 */
using System;
using System.IO;
using System.Linq;
using HexFileOperation;
using Xunit;

namespace HexFileOperation.Tests
{
    public class HexFileToolTests : IDisposable
    {
        /// <summary>
        /// End-of-file record: no data, type 01.
        /// </summary>
        private const string EndOfFile = ":00000001FF";

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder, which
        /// Dispose deletes recursively.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("hexfiletool").FullName;

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Make a record line, its checksum worked out here apart from HexFileTool
        /// </summary>
        private static string Record(int address, byte type, params byte[] data)
        {
            // Bytes are count, address high, address low, type, then data. For example,
            // Record(0x0010, 0, 1, 2, 3, 4) gives 04 00 10 00 01 02 03 04.
            byte[] bytes = new byte[] { (byte)data.Length, (byte)(address >> 8), (byte)address, type }.Concat(data).ToArray();
            // The checksum is the low byte of the negated sum. In the example above the sum is
            // 0x1E, so the checksum is 0xE2.
            return ":" + Convert.ToHexString(bytes) + ((byte)-bytes.Sum(b => b)).ToString("X2");
        }

        private string WriteHex(string name, string newLine, params string[] records)
        {
            string path = Path.Combine(_folder, name);
            // A newline also follows the last record.
            File.WriteAllText(path, string.Join(newLine, records) + newLine);
            return path;
        }

        private string WriteTwoRecordHex(string newLine = "\r\n")
        {
            // The first record is a data record at 0x0010 with no data bytes, so it adds nothing
            // to the image.
            return WriteHex("two.hex", newLine, ":00001000F0", Record(0x0010, 0, 1, 2, 3, 4), Record(0x0018, 0, 0xAA, 0xBB), EndOfFile);
        }

        private static HexFileTool Load(string hexPath, string binPath = null, bool firstRecordAsStart = false, HexFileTool tool = null)
        {
            // An existing tool is reused when it is passed in, so a second load can be tested on
            // the same tool.
            tool ??= new HexFileTool(new HexFileToolConfiguration { RegardTheFirstSegmentAsTheStartAddressOfDestinyFile = firstRecordAsStart });
            tool.HexFilePath = hexPath;
            tool.BinFilePath = binPath;
            Assert.True(tool.LoadHexFile());
            return tool;
        }

        [Theory]
        [InlineData("\r\n")]
        [InlineData("\n")]
        public void LoadTurnsDataRecordsIntoImageFromAddressZero(string newLine)
        {
            string path = WriteTwoRecordHex(newLine);

            HexFileTool tool = Load(path);

            // The image starts at address 0, so 0x10 zero bytes come first. The gap 0x14–0x17 is
            // filled with zeros, and the image ends after 0x19, for 0x1A bytes in all.
            byte[] expected = new byte[0x10].Concat(new byte[] { 1, 2, 3, 4, 0, 0, 0, 0, 0xAA, 0xBB }).ToArray();
            Assert.Equal(expected, tool.BinContent);
            // HexContent must match the file text exactly, line endings included.
            Assert.Equal(File.ReadAllText(path), tool.HexContent);
            // No BinFilePath means no .bin file is written.
            Assert.Empty(Directory.GetFiles(_folder, "*.bin"));
        }

        [Fact]
        public void LoadWritesImageToBinFile()
        {
            string binPath = Path.Combine(_folder, "two.bin");

            HexFileTool tool = Load(WriteTwoRecordHex(), binPath);

            Assert.Equal(tool.BinContent, File.ReadAllBytes(binPath));
        }

        [Fact]
        public void FirstRecordOptionStartsImageAtFirstDataAddress()
        {
            HexFileTool tool = Load(WriteTwoRecordHex(), firstRecordAsStart: true);

            Assert.Equal(new byte[] { 1, 2, 3, 4, 0, 0, 0, 0, 0xAA, 0xBB }, tool.BinContent);
        }

        [Theory]
        [InlineData(false, 0x08000000)]
        [InlineData(true, 0x0800FFF0)]
        public void ExtendedAddressRecordsPlaceDataAtItsFullAddress(bool firstRecordAsStart, int start)
        {
            // Type 04 records set the upper 16 address bits to 0x0800, 0x0801 and 0x0803, so the
            // data sits at 0x0800FFF0, 0x08010010 and 0x08030000.
            string path = WriteHex("three.hex", "\r\n", Record(0, 4, 0x08, 0x00),
                Record(0xFFF0, 0, Enumerable.Repeat((byte)0x11, 16).ToArray()), Record(0, 4, 0x08, 0x01),
                Record(0x0010, 0, Enumerable.Repeat((byte)0x22, 16).ToArray()), Record(0, 4, 0x08, 0x03),
                Record(0x0000, 0, Enumerable.Repeat((byte)0x33, 16).ToArray()), EndOfFile);

            // Without the option the image starts at 0x08000000 and is 0x30010 bytes long. With
            // the option it starts at the first data address and is 0x20020 bytes long.
            byte[] expected = new byte[0x08030010 - start];
            // The fill offsets are full addresses minus the image start.
            Array.Fill(expected, (byte)0x11, 0x0800FFF0 - start, 16);
            Array.Fill(expected, (byte)0x22, 0x08010010 - start, 16);
            Array.Fill(expected, (byte)0x33, 0x08030000 - start, 16);
            Assert.Equal(expected, Load(path, firstRecordAsStart: firstRecordAsStart).BinContent);
        }

        [Fact]
        public void LoadingAgainGivesOnlyTheSecondFilesImage()
        {
            HexFileTool tool = Load(WriteHex("a.hex", "\r\n", Record(0, 0, 1, 2, 3, 4, 5, 6, 7, 8), EndOfFile));

            Load(WriteHex("b.hex", "\r\n", Record(0, 0, 9, 10), EndOfFile), tool: tool);

            // Only b.hex's two bytes remain, so nothing from the first 8-byte image carries over.
            Assert.Equal(new byte[] { 9, 10 }, tool.BinContent);
        }

        [Fact]
        public void BadFileOrPathReturnsFalse()
        {
            string goodRecord = Record(0x0010, 0, 1, 2, 3, 4);
            string[] paths =
            {
                WriteHex("checksum.hex", "\r\n", goodRecord[..^2] + "00", EndOfFile),
                WriteHex("colon.hex", "\r\n", goodRecord.Replace(':', '0'), EndOfFile),
                " ",
                null,
                Path.Combine(_folder, "missing.hex"),
            };

            foreach (string path in paths)
            {
                HexFileTool tool = new HexFileTool(new HexFileToolConfiguration()) { HexFilePath = path };
                // The path is passed as the message so a failure shows which case broke.
                Assert.False(tool.LoadHexFile(), path);
            }
        }
    }
}
