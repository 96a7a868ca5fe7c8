/*
 * Converts bytes to and from text using a 32-symbol alphabet, five bits per character, with no
 * padding. The license code uses it for machine IDs and for signature keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FlpExtractor
{
    /// <summary>RFC 4648 base32 without padding (alphabet A-Z + 2-7) for license key text.</summary>
    internal static class Base32
    {
        private const string Alpha = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        public static string Encode(byte[] data)
        {
            var sb = new StringBuilder();
            int buffer = 0, bitsLeft = 0;
            foreach (byte b in data)
            {
                // Bits accumulate most significant first, and each full 5-bit group is emitted.
                // Example: byte 0xFF gives 11111 = 31, which is '7', and leaves 3 bits.
                buffer = (buffer << 8) | b;
                bitsLeft += 8;
                while (bitsLeft >= 5)
                {
                    sb.Append(Alpha[(buffer >> (bitsLeft - 5)) & 31]);
                    bitsLeft -= 5;
                }
                // Masking keeps only the unread bits, so the int buffer never grows past 12 bits.
                buffer &= (1 << bitsLeft) - 1;
            }
            // The last partial group is left-aligned with zero bits. For the 0xFF example, 111
            // becomes 11100 = 28, which is '4', so the output is "74".
            if (bitsLeft > 0) sb.Append(Alpha[(buffer << (5 - bitsLeft)) & 31]);
            return sb.ToString();
        }

        public static byte[] Decode(string s)
        {
            var bytes = new List<byte>();
            int buffer = 0, bitsLeft = 0;
            foreach (char ch in s)
            {
                int val = Alpha.IndexOf(ch);
                // Any character outside the alphabet, including lowercase letters and the digits
                // 0, 1, 8 and 9, makes the whole result null.
                if (val < 0) return null;
                buffer = (buffer << 5) | val;
                bitsLeft += 5;
                if (bitsLeft >= 8)
                {
                    bytes.Add((byte)((buffer >> (bitsLeft - 8)) & 255));
                    bitsLeft -= 8;
                    buffer &= (1 << bitsLeft) - 1;
                }
            }
            // Leftover bits fewer than 8 are dropped, so 16 characters (80 bits) give exactly 10
            // bytes.
            return bytes.ToArray();
        }
    }
}
