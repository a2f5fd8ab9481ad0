using System;

namespace ProgrammerCoreGlobalTool
{
    public static class GlobalTool
    {
        /// <summary>
        /// Convert a string of hex digit pairs to its bytes
        /// </summary>
        /// <param name="hexString">Hex digit pairs, e.g. "10002000"</param>
        /// <returns>Return the bytes; throws on an odd length or a non-hex character</returns>
        public static byte[] ConvertStringToHexArray(string hexString)
        {
            return Convert.FromHexString(hexString);
        }
    }
}
