/*
 * Hashes a byte array, or a string's UTF-8 bytes, to a 32-bit value that depends on a seed.
 * ComputeHash runs 16-byte stripes through four accumulators with Round and merges them. It then
 * adds the length, folds in leftover 4-byte words and single bytes, and ends with a
 * shift-xor-multiply mix. All arithmetic wraps modulo 2^32 under C#'s default unchecked context,
 * and no state is kept between calls.
 */
using System;
using System.Text;

namespace DaldeLio
{
    /// <summary>
    /// Computes 32-bit xxHash values for byte arrays and strings.
    /// </summary>
    public static class xxHash32
    {
        private const uint PRIME32_1 = 2654435761u;
        private const uint PRIME32_2 = 2246822519u;
        private const uint PRIME32_3 = 3266489917u;
        private const uint PRIME32_4 = 668265263u;
        private const uint PRIME32_5 = 374761393u;

        public static uint ComputeHash(byte[] data, uint seed = 0u)
        {
            int length = data.Length;
            int offset = 0;
            uint hash;

            // Inputs under 16 bytes skip the stripe loop and start from seed plus PRIME32_5. For
            // example, 20 bytes give one stripe, then one 4-byte word at offset 16, and no single
            // bytes.
            if (length >= 16)
            {
                // Four parallel accumulators over 16-byte stripes
                uint acc1 = seed + PRIME32_1 + PRIME32_2;
                uint acc2 = seed + PRIME32_2;
                uint acc3 = seed;
                uint acc4 = seed - PRIME32_1;

                while (offset <= length - 16)
                {
                    acc1 = Round(acc1, BitConverter.ToUInt32(data, offset));
                    acc2 = Round(acc2, BitConverter.ToUInt32(data, offset + 4));
                    acc3 = Round(acc3, BitConverter.ToUInt32(data, offset + 8));
                    acc4 = Round(acc4, BitConverter.ToUInt32(data, offset + 12));
                    offset += 16;
                }

                hash = RotateLeft(acc1, 1) + RotateLeft(acc2, 7) + RotateLeft(acc3, 12) + RotateLeft(acc4, 18);
            }
            else
            {
                hash = seed + PRIME32_5;
            }

            // The total input length is mixed in here, not just the length of the tail left after
            // the stripes.
            hash += (uint)length;

            // Remaining 4-byte blocks
            while (offset <= length - 4)
            {
                hash += BitConverter.ToUInt32(data, offset) * PRIME32_3;
                hash = RotateLeft(hash, 17) * PRIME32_4;
                offset += 4;
            }

            // Remaining single bytes
            while (offset < length)
            {
                hash += data[offset] * PRIME32_5;
                hash = RotateLeft(hash, 11) * PRIME32_1;
                offset++;
            }

            // Final avalanche
            hash ^= hash >> 15;
            hash *= PRIME32_2;
            hash ^= hash >> 13;
            hash *= PRIME32_3;
            hash ^= hash >> 16;

            return hash;
        }

        private static uint Round(uint acc, uint input)
        {
            acc += input * PRIME32_2;
            acc = RotateLeft(acc, 13);
            acc *= PRIME32_1;
            return acc;
        }

        private static uint RotateLeft(uint value, int count)
        {
            // Callers pass shift counts from 1 to 18, so the right shift stays between 14 and 31
            // bits.
            return (value << count) | (value >> (32 - count));
        }

        /// <summary>
        /// A null string throws from Encoding.GetBytes before any hashing is done.
        /// </summary>
        public static uint ComputeHash(string input, uint seed = 0u)
        {
            return ComputeHash(Encoding.UTF8.GetBytes(input), seed);
        }
    }
}
