/*
 * Converts a hex string, with spaces allowed, into bytes, two digits per byte.
 */
using System;

namespace WinPos.Helpers
{
    public static class HexString
    {
        public static byte[] ToBytes(string hexString)
        {
            hexString = hexString.Replace(" ", string.Empty);
            // "0A FF" becomes "0AFF", giving {0x0A, 0xFF}; an odd trailing digit is dropped.
            byte[] arr = new byte[hexString.Length >> 1];

            for (int i = 0; i < hexString.Length >> 1; ++i)
            {
                arr[i] = Convert.ToByte(hexString.Substring(i << 1, 2), 16);
            }

            return arr;
        }

    }
}
