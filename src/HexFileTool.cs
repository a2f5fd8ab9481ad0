using System;
using System.IO;
using System.Linq;
using ProgrammerCoreGlobalTool;

namespace HexFileOperation
{
    public class HexFileTool
    {
        public HexFileTool(HexFileToolConfiguration configuration)
        {
            HexFileToolConfiguration = configuration;
        }

        public string HexFilePath { get; set; }

        public string HexContent { get; set; }

        public string BinFilePath { get; set; }

        public byte[] BinContent
        {
            get { return binContent; }
            private set { binContent = value; }
        }

        private long _address;

        private bool _dataEncounted;

        private byte[] binContent;

        private long _previousSegmentAddress;

        private long _startAddress;
        public HexFileToolConfiguration HexFileToolConfiguration { get; set; }

        /// <summary>
        /// Load a hex file
        /// </summary>
        /// <returns>Return whether operate succeed</returns>
        public bool LoadHexFile()
        {
            BinContent = null;
            _dataEncounted = false;
            _startAddress = 0;
            _previousSegmentAddress = 0;

            if (string.IsNullOrWhiteSpace(HexFilePath))
            {
                return false;
            }

            try
            {
                HexContent = File.ReadAllText(HexFilePath);

                if (ConvertHexContentToBinFile())
                {
                    if(BinFilePath != null)
                    {
                        // The image is written only when conversion succeeded and a bin path is
                        // set.
                        File.WriteAllBytes(BinFilePath, BinContent);
                    }
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Convert Hex content to bin file
        /// </summary>
        /// <returns>Return whether convert succeed</returns>
        private bool ConvertHexContentToBinFile()
        {
            foreach (string segment in HexContent.Split("\n"))
            {
                if (SegmentValidation(segment.Trim().Replace("\r\n", "")))
                {
                    ConvertSegmentToBin(segment.Trim().Replace("\r\n", ""));
                }
                else
                {
                    // Conversion stops at the first bad record; records before it are already in
                    // BinContent.
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Check a hex file segment is format is correct
        /// </summary>
        /// <param name="segment">Hex file segment</param>
        /// <returns>Return the segment is correct or not</returns>
        private bool SegmentValidation(string segment)
        {
            if (segment.Trim().Length == 0)
            {
                return true;
            }

            if (!segment.StartsWith(":"))
            {
                return false;
            }

            try
            {
                byte[] hexArray = GlobalTool.ConvertStringToHexArray(segment[1..]);
                byte sum = 0;

                for (int index = 0; index < hexArray.Length - 1; index++)
                {
                    sum += hexArray[index];
                }

                // A valid record's bytes, checksum included, sum to zero mod 256; the second
                // clause covers a zero sum, where 0x100 - 0 is 256 and no byte can equal it.
                return hexArray[^1] == 0x100 - sum || (hexArray[^1] == 0x0 && sum == 0);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Convert a segment in hex file to bin content
        /// </summary>
        /// <param name="segment">Hex file segment</param>
        private void ConvertSegmentToBin(string segment)
        {
            if (segment.Trim().Length == 0)
            {
                return;
            }

            byte[] hexArray = GlobalTool.ConvertStringToHexArray(segment[1..]);
            byte numberOfDataByte = hexArray[0];
            byte recordType = hexArray[3];
            byte[] content = hexArray.Skip(4).Take(numberOfDataByte).ToArray();

            if (recordType == 0)
            {
                _address = (hexArray[1] << 8) + hexArray[2];

                // Only the first data record can set the start address, since _dataEncounted stays
                // true after any data record.
                if (!_dataEncounted && HexFileToolConfiguration.RegardTheFirstSegmentAsTheStartAddressOfDestinyFile == true)
                {
                    // The first segment that contains data is regarded as the start address at destiny file
                    _startAddress = _address + _previousSegmentAddress;
                }

                if (BinContent == null)
                {
                    // If there is no data copy, create a empty array
                    BinContent = new byte[_address + _previousSegmentAddress - _startAddress + numberOfDataByte];
                }
                else if (BinContent.Length < _address + _previousSegmentAddress - _startAddress + numberOfDataByte)
                {
                    // If the destinate file data is insufficient, enlarge it to storage enough data
                    Array.Resize(ref binContent, (int)(_address + _previousSegmentAddress - _startAddress + numberOfDataByte));
                }

                // Offset is the record's 16-bit address plus the carried segment base, minus the
                // start address; e.g. base 0x10000, address 0x0010, start 0 puts the data at
                // 0x10010.
                Array.Copy(content, 0, BinContent, _address + _previousSegmentAddress - _startAddress, numberOfDataByte);
                // After this, _address points just past the record.
                _address += numberOfDataByte;
                _dataEncounted = true;
            }
            else if (recordType == 4)
            {
                // The base is the record's upper 16 address bits; one given before any data is the
                // start address at destiny file
                _previousSegmentAddress = (long)((content[0] << 8) + content[1]) << 16;
                if (!_dataEncounted)
                {
                    _startAddress = _previousSegmentAddress;
                }
            }
        }
    }

    public enum HexEndingType
    {
        BigEnding,
        LittleEnding
    }

    public class HexFileToolConfiguration
    {
        /// <summary>
        /// The first data group address will be regarded as the start address in destiny file
        /// </summary>
        public bool RegardTheFirstSegmentAsTheStartAddressOfDestinyFile { get; set; }

        public HexEndingType HexEndingType { get; set; }
    }
}
