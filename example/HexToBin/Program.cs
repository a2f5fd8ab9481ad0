/*
 * Takes a hex file path and an optional bin file path from the command line, loads the file with a
 * HexFileTool built on a default configuration, and prints the size of the resulting binary image.
 * It exits with 0 on success and 1 when no argument is given or the load fails.
 */
using System;
using HexFileOperation;

namespace HexToBin
{
    public static class Program
    {
        /// <summary>
        /// Turn a hex file into its binary image: HexToBin firmware.hex [firmware.bin]
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: HexToBin firmware.hex [firmware.bin]");
                return 1;
            }

            // With no second argument BinFilePath stays null, and the tests show that no .bin file
            // is then written.
            HexFileTool tool = new HexFileTool(new HexFileToolConfiguration())
            {
                HexFilePath = args[0],
                BinFilePath = args.Length > 1 ? args[1] : null
            };

            if (!tool.LoadHexFile())
            {
                Console.WriteLine("Load failed: " + args[0]);
                return 1;
            }

            // The image is only reported here.
            Console.WriteLine("Image: " + tool.BinContent.Length + " bytes");
            return 0;
        }
    }
}
